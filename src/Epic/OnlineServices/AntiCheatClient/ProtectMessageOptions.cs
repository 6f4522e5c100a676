using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing the message data to encrypt.
	/// </summary>
	public struct ProtectMessageOptions
	{
		/// <summary>
		/// The source buffer of data to encrypt
		/// </summary>
		public ArraySegment<byte> Data { get; set; }
		/// <summary>
		/// Flags passed along with the data
		/// </summary>
		public uint Flags { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ProtectMessageOptionsInternal : ISettable<ProtectMessageOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		/// <summary>
		/// The length is placed before the pointer to match the native field order.
		/// </summary>
		private uint m_DataLengthBytes;
		private IntPtr m_Data;
		private uint m_Flags;

		public void Set(ref ProtectMessageOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			// Copies the segment into unmanaged memory and records its length. The memory stays
			// allocated until Dispose.
			Helper.Set(other.Data, ref m_Data, out m_DataLengthBytes);
			m_Flags = other.Flags;
		}

		public void Dispose()
		{
			// Frees the unmanaged copy of the data. Run it after the native call returns, never
			// before.
			Helper.Dispose(ref m_Data);
		}
	}
}
