using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing the message data received from a remote client.
	/// </summary>
	public struct ReceiveMessageFromPeerOptions
	{
		/// <summary>
		/// Opaque pointer that is used to identify which game client this data came from, this is the same value that was provided with <see cref="RegisterPeerOptions.PeerHandle" />
		/// </summary>
		public IntPtr PeerHandle { get; set; }
		/// <summary>
		/// Binary data that was sent from a remote client
		/// </summary>
		public ArraySegment<byte> Data { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ReceiveMessageFromPeerOptionsInternal : ISettable<ReceiveMessageFromPeerOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		/// <summary>
		/// Passed through unchanged; it must match the handle that was given when the peer was
		/// registered.
		/// </summary>
		private IntPtr m_PeerHandle;
		private uint m_DataLengthBytes;
		/// <summary>
		/// Unlike ProtectMessageOptions, the pointer comes after the length here. Each struct
		/// mirrors its own native layout.
		/// </summary>
		private IntPtr m_Data;

		public void Set(ref ReceiveMessageFromPeerOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			m_PeerHandle = other.PeerHandle;
			// Copies the bytes into unmanaged memory. Dispose frees that copy.
			Helper.Set(other.Data, ref m_Data, out m_DataLengthBytes);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_Data);
		}
	}
}
