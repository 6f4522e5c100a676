/*
 * Marshals DeleteCacheOptions into a native-layout struct holding version 1 and the user id
 * pointer, which Dispose releases.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DeleteCacheOptionsInternal : ISettable<DeleteCacheOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;

		public void Set(ref DeleteCacheOptions other)
		{
			// Releases any pointer from an earlier Set.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
