/*
 * Holds the member ID pointer for copying member info. Set writes version 1 and converts the ID,
 * and Dispose passes that pointer to Helper.Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyMemberInfoOptionsInternal : ISettable<LobbyDetailsCopyMemberInfoOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_MemberId;

		public void Set(ref LobbyDetailsCopyMemberInfoOptions other)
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
