/*
 * Copies the member index into an 8-byte-packed sequential struct behind the version field. The
 * index is passed on as given, with no range check here.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsGetMemberByIndexOptionsInternal : ISettable<LobbyDetailsGetMemberByIndexOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_MemberIndex;

		public void Set(ref LobbyDetailsGetMemberByIndexOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			m_MemberIndex = other.MemberIndex;
		}

		public void Dispose()
		{
		}
	}
}
