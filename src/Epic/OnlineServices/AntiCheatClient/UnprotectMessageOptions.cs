using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing the message data to decrypt.
	/// </summary>
	public struct UnprotectMessageOptions
	{
		/// <summary>
		/// The source buffer of data to decrypt
		/// </summary>
		public ArraySegment<byte> Data { get; set; }
		/// <summary>
		/// Flags passed along with the data
		/// </summary>
		public uint Flags { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UnprotectMessageOptionsInternal : ISettable<UnprotectMessageOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_DataLengthBytes;
		private IntPtr m_Data;
		private uint m_Flags;

		public void Set(ref UnprotectMessageOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.Data, ref m_Data, out m_DataLengthBytes);
			m_Flags = other.Flags;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Data);
		}
	}
}
