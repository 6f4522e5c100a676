/*
 * Holds the member ID pointer. Set runs Dispose before converting, so on repeated Set calls the
 * old pointer goes to Helper.Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsGetMemberAttributeCountOptionsInternal : ISettable<LobbyDetailsGetMemberAttributeCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_MemberId;

		public void Set(ref LobbyDetailsGetMemberAttributeCountOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.MemberId, ref m_MemberId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_MemberId);
		}
	}
}
