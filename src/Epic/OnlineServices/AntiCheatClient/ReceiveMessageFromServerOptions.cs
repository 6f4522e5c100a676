using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing MessageData received from a AntiCheat server.
	/// </summary>
	public struct ReceiveMessageFromServerOptions
	{
		/// <summary>
		/// Binary data received from the AntiCheat server
		/// </summary>
		public ArraySegment<byte> Data { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ReceiveMessageFromServerOptionsInternal : ISettable<ReceiveMessageFromServerOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private uint m_DataLengthBytes;
		/// <summary>
		/// Holds unmanaged memory allocated in Set, which stays live until Dispose.
		/// </summary>
		private IntPtr m_Data;

		public void Set(ref ReceiveMessageFromServerOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			// Allocates a native copy of the server message along with its byte length.
			Helper.Set(other.Data, ref m_Data, out m_DataLengthBytes);
		}

		public void Dispose()
		{
			// Must run after the native call has consumed the message.
			Helper.Dispose(ref m_Data);
		}
	}
}
