/*
 * Holds a lobby id and local user id that CopyLobbyDetailsHandleOptionsInternal.Set turns into
 * native pointers.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct CopyLobbyDetailsHandleOptions
	{
		private Utf8String m_LobbyId;
		private ProductUserId m_LocalUserId;

		public Utf8String LobbyId
		{
			get
			{
				return m_LobbyId;
			}

			set
			{
				m_LobbyId = value;
			}
		}

		public ProductUserId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}

			set
			{
				m_LocalUserId = value;
			}
		}
	}
}
