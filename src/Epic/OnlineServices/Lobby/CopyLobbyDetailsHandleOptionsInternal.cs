/*
 * Converts the lobby id and local user id to native pointers at API version 1; Set calls Dispose
 * first, so pointers from an earlier Set reach Helper.Dispose before being overwritten.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct CopyLobbyDetailsHandleOptionsInternal : ISettable<CopyLobbyDetailsHandleOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LobbyId;
		private IntPtr m_LocalUserId;

		public void Set(ref CopyLobbyDetailsHandleOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LobbyId, ref m_LobbyId);
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LobbyId);
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
