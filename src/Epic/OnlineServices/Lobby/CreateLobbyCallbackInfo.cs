/*
 * Managed result of a create-lobby call: result code, the caller's client data object and the new
 * lobby id, exposed through ICallbackInfo.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct CreateLobbyCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private Utf8String m_LobbyId;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}

			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}

			set
			{
				m_ClientData = value;
			}
		}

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

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Wraps ResultCode in a nullable; this struct never returns null from it.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
