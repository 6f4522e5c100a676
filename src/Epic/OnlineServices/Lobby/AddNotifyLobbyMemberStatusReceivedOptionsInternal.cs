/*
 * Native options for adding a lobby-member-status notification; only the API version is carried,
 * and Set fixes it at 1 each call.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AddNotifyLobbyMemberStatusReceivedOptionsInternal : ISettable<AddNotifyLobbyMemberStatusReceivedOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyLobbyMemberStatusReceivedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
