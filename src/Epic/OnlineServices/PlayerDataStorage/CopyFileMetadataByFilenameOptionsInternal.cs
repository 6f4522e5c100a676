/*
 * Marshals CopyFileMetadataByFilenameOptions into a sequential, 8-byte-packed struct: Set writes
 * version 1 and turns the user id and filename into pointers, and Dispose releases both.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CopyFileMetadataByFilenameOptionsInternal : ISettable<CopyFileMetadataByFilenameOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private IntPtr m_Filename;

		public void Set(ref CopyFileMetadataByFilenameOptions other)
		{
			// Pointers left by an earlier Set are released first.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.Filename, ref m_Filename);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_Filename);
		}
	}
}
