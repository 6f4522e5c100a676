/*
 * Holds the member ID and the attribute key as two pointers, both converted through Helper.Set
 * after Dispose clears the previous pair.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct LobbyDetailsCopyMemberAttributeByKeyOptionsInternal : ISettable<LobbyDetailsCopyMemberAttributeByKeyOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_MemberId;
		private IntPtr m_AttributeKey;

		public void Set(ref LobbyDetailsCopyMemberAttributeByKeyOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.MemberId, ref m_MemberId);
			Helper.Set(other.AttributeKey, ref m_AttributeKey);
		}

		/// <summary>
		/// A pointer written by Set is handed to Helper.Dispose only by this method, whether called
		/// directly or from the next Set.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_MemberId);
			Helper.Dispose(ref m_AttributeKey);
		}
	}
}
