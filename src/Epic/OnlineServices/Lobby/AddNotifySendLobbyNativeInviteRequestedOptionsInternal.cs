/*
 * Native options for adding a send-native-invite-requested notification; only the API version is
 * carried, and Set fixes it at 1.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AddNotifySendLobbyNativeInviteRequestedOptionsInternal : ISettable<AddNotifySendLobbyNativeInviteRequestedOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifySendLobbyNativeInviteRequestedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
