/*
 * Carries only a version field. Set reads nothing from its argument and always writes version 1.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsGetLobbyOwnerOptionsInternal : ISettable<LobbyDetailsGetLobbyOwnerOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref LobbyDetailsGetLobbyOwnerOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
