/*
 * Native-layout mirror of AddProgressionOptions. Set copies the snapshot id directly and passes
 * both strings to Helper.Set, which writes them into pointer fields. Dispose hands those two
 * pointers back to Helper.Dispose.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	internal struct AddProgressionOptionsInternal : ISettable<AddProgressionOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_SnapshotId;
		private System.IntPtr m_ProgressionKey;
		private System.IntPtr m_ProgressionValue;

		public void Set(ref AddProgressionOptions other)
		{
			// Pointers left from an earlier Set go through Helper.Dispose here, before Set
			// overwrites them.
			Dispose();

			m_ApiVersion = 1;
			m_SnapshotId = other.SnapshotId;
			Helper.Set(other.ProgressionKey, ref m_ProgressionKey);
			Helper.Set(other.ProgressionValue, ref m_ProgressionValue);
		}

		/// <summary>
		/// Only the pointer fields need releasing; m_SnapshotId and m_ApiVersion are plain values.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_ProgressionKey);
			Helper.Dispose(ref m_ProgressionValue);
		}
	}
}
