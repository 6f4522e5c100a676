/*
 * Packs a member ID pointer and an attribute index. Set calls Dispose first, so a member pointer
 * from an earlier Set goes to Helper.Dispose before it is replaced. The index is copied unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyMemberAttributeByIndexOptionsInternal : ISettable<LobbyDetailsCopyMemberAttributeByIndexOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_MemberId;
		private uint m_AttributeIndex;

		public void Set(ref LobbyDetailsCopyMemberAttributeByIndexOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.MemberId, ref m_MemberId);
			m_AttributeIndex = other.AttributeIndex;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_MemberId);
		}
	}
}
