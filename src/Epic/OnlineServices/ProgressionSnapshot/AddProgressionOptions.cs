/*
 * Holds the managed input for adding one progression entry to a snapshot: a snapshot id, plus a
 * key and a value as Utf8String. AddProgressionOptionsInternal.Set reads these properties to build
 * the native form.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct AddProgressionOptions
	{
		private uint m_SnapshotId;
		private Utf8String m_ProgressionKey;
		private Utf8String m_ProgressionValue;

		public uint SnapshotId
		{
			get
			{
				return m_SnapshotId;
			}
			set
			{
				m_SnapshotId = value;
			}
		}

		public Utf8String ProgressionKey
		{
			get
			{
				return m_ProgressionKey;
			}
			set
			{
				m_ProgressionKey = value;
			}
		}

		public Utf8String ProgressionValue
		{
			get
			{
				return m_ProgressionValue;
			}
			set
			{
				m_ProgressionValue = value;
			}
		}
	}
}
