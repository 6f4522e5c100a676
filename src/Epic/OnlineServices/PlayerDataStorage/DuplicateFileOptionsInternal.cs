/*
 * Marshals DuplicateFileOptions into a sequential, 8-byte-packed struct: Set writes version 1 and
 * converts the user id and both filenames into pointers, and Dispose releases all three.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DuplicateFileOptionsInternal : ISettable<DuplicateFileOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private IntPtr m_SourceFilename;
		private IntPtr m_DestinationFilename;

		public void Set(ref DuplicateFileOptions other)
		{
			// Releases the three pointers from an earlier Set before refilling them.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.SourceFilename, ref m_SourceFilename);
			Helper.Set(other.DestinationFilename, ref m_DestinationFilename);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_SourceFilename);
			Helper.Dispose(ref m_DestinationFilename);
		}
	}
}
