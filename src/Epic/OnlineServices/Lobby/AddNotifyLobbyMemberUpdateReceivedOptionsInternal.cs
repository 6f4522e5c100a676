/*
 * Native options for adding a lobby-member-update notification; Set writes API version 1, and
 * Dispose holds nothing to release.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AddNotifyLobbyMemberUpdateReceivedOptionsInternal : ISettable<AddNotifyLobbyMemberUpdateReceivedOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyLobbyMemberUpdateReceivedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
