/*
 * Native options for adding a leave-lobby-requested notification; they carry no data beyond the
 * API version, which Set makes 1.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AddNotifyLeaveLobbyRequestedOptionsInternal : ISettable<AddNotifyLeaveLobbyRequestedOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref AddNotifyLeaveLobbyRequestedOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
