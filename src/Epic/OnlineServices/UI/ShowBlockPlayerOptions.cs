/*
 * Holds the local and target account ids for UIInterface.ShowBlockPlayer as managed EpicAccountId
 * references. ShowBlockPlayerOptionsInternal.Set turns them into native pointers.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct ShowBlockPlayerOptions
	{
		private EpicAccountId m_LocalUserId;
		private EpicAccountId m_TargetUserId;

		public readonly EpicAccountId GetLocalUserId()
		{
			return m_LocalUserId;
		}

		public void SetLocalUserId(EpicAccountId value)
		{
			m_LocalUserId = value;
		}

		public readonly EpicAccountId GetTargetUserId()
		{
			return m_TargetUserId;
		}

		public void SetTargetUserId(EpicAccountId value)
		{
			m_TargetUserId = value;
		}
	}
}
