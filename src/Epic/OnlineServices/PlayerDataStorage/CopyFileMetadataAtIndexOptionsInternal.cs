/*
 * Converts CopyFileMetadataAtIndexOptions into a sequential, 8-byte-packed struct for native
 * calls, holding version 1, the user id pointer and the index.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CopyFileMetadataAtIndexOptionsInternal : ISettable<CopyFileMetadataAtIndexOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;

		private uint m_Index;

		public void Set(ref CopyFileMetadataAtIndexOptions other)
		{
			// Hands any user id pointer from an earlier Set to Helper.Dispose before refilling.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_Index = other.Index;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
