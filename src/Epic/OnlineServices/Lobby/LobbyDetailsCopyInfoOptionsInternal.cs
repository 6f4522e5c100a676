/*
 * Carries only a version field, which Set always writes as 1. Dispose has nothing to release.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyInfoOptionsInternal : ISettable<LobbyDetailsCopyInfoOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref LobbyDetailsCopyInfoOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
