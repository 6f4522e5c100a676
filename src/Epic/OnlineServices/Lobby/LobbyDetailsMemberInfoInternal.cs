/*
 * Converts a native member record into LobbyDetailsMemberInfo. The ID pointer goes through
 * Helper.Get, the slot index is copied unchanged, and the int owner flag becomes a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsMemberInfoInternal : IGettable<LobbyDetailsMemberInfo>
	{
		private int m_ApiVersion;
		private IntPtr m_MemberId;
		private uint m_SlotIndex;
		private int m_IsOwner;

		public void Get(out LobbyDetailsMemberInfo output)
		{
			output = default;
			ProductUserId funcResultMemberId;
			Helper.Get(m_MemberId, out funcResultMemberId);
			output.MemberId = funcResultMemberId;
			output.SlotIndex = m_SlotIndex;
			bool funcResultIsOwner;
			Helper.Get(m_IsOwner, out funcResultIsOwner);
			output.IsOwner = funcResultIsOwner;
		}
	}
}
