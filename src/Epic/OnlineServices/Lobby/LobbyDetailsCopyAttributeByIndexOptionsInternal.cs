/*
 * Mirrors the options for copying a lobby attribute by index into a sequentially laid-out struct.
 * Set writes version 1 and copies the index unchanged.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyAttributeByIndexOptionsInternal : ISettable<LobbyDetailsCopyAttributeByIndexOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_AttributeIndex;

		public void Set(ref LobbyDetailsCopyAttributeByIndexOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			m_AttributeIndex = other.AttributeIndex;
		}

		public void Dispose()
		{
		}
	}
}
