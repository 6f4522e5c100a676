/*
 * Carries only the version field. Set writes 1, and Dispose has nothing to release.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsGetMemberCountOptionsInternal : ISettable<LobbyDetailsGetMemberCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref LobbyDetailsGetMemberCountOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
