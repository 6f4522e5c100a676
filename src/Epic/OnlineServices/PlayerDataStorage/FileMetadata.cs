/*
 * Describes one stored file and converts it from native form: Get copies the size and metadata
 * version, turns the name and MD5 pointers into Utf8String, and turns the 64-bit time into a
 * nullable DateTimeOffset.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct FileMetadata
	{
		public uint ApiVersion { get; set; }

		public Utf8String Filename { get; set; }

		public Utf8String Md5Hash { get; set; }

		public DateTimeOffset? LastModifiedTime { get; set; }

		public uint FileSizeBytes { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct FileMetadataInternal : IGettable<FileMetadata>
	{
		/// <summary>
		/// m_ApiVersion is the struct's own version and is not copied; ApiVersion comes from
		/// m_MetadataApiVersion.
		/// </summary>
		private int m_ApiVersion;
		private uint m_MetadataApiVersion;
		private IntPtr m_Filename;
		private IntPtr m_Md5Hash;
		private long m_LastModifiedTime;
		private uint m_FileSizeBytes;

		public void Get(out FileMetadata output)
		{
			output = default(FileMetadata);
			output.ApiVersion = m_MetadataApiVersion;
			Helper.Get(m_Filename, out Utf8String garbageFilename);
			output.Filename = garbageFilename;
			Helper.Get(m_Md5Hash, out Utf8String garbageMd5Hash);
			output.Md5Hash = garbageMd5Hash;
			Helper.Get(m_LastModifiedTime, out DateTimeOffset? garbageLastModifiedTime);
			output.LastModifiedTime = garbageLastModifiedTime;
			output.FileSizeBytes = m_FileSizeBytes;
		}
	}
}
