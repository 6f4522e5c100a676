/*
 * Holds the local account id passed to UIInterface.ShowFriends. A default instance holds a null
 * id.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	public struct ShowFriendsOptions
	{
		private EpicAccountId m_LocalUserId;
		public readonly EpicAccountId GetLocalUserId()
		{
			return m_LocalUserId;
		}
		public void SetLocalUserId(EpicAccountId value)
		{
			m_LocalUserId = value;
		}
	}
}
