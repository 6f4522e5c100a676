/*
 * Native form of the create-lobby result: Get copies the result code and converts the client data
 * pointer into an object and the lobby id pointer into a Utf8String.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct CreateLobbyCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreateLobbyCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LobbyId;

		/// <summary>
		/// Returns the raw client data pointer unconverted, as ICallbackInfoInternal requires.
		/// </summary>
		public IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out CreateLobbyCallbackInfo other)
		{
			other = default(CreateLobbyCallbackInfo);
			other.ResultCode = m_ResultCode;
			object clientDataExternal;
			Helper.Get(m_ClientData, out clientDataExternal);
			other.ClientData = clientDataExternal;
			Utf8String lobbyIdExternal;
			Helper.Get(m_LobbyId, out lobbyIdExternal);
			other.LobbyId = lobbyIdExternal;
		}
	}
}
