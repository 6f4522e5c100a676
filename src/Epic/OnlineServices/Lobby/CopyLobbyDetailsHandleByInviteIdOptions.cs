/*
 * Holds the invite id that CopyLobbyDetailsHandleByInviteIdOptionsInternal.Set copies into a
 * native pointer.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct CopyLobbyDetailsHandleByInviteIdOptions
	{
		private Utf8String m_InviteId;

		public Utf8String InviteId
		{
			get
			{
				return m_InviteId;
			}

			set
			{
				m_InviteId = value;
			}
		}
	}
}
