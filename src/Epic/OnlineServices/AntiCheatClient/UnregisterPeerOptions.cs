using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing information about the peer to be removed
	/// </summary>
	public struct UnregisterPeerOptions
	{
		/// <summary>
		/// The peer handle used when registering the peer
		/// </summary>
		public System.IntPtr PeerHandle { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UnregisterPeerOptionsInternal : ISettable<UnregisterPeerOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_PeerHandle;

		public void Set(ref UnregisterPeerOptions other)
		{
			Dispose();
			// Only the handle is copied. Nothing is allocated, so Dispose has nothing to free.
			m_ApiVersion = 1;
			m_PeerHandle = other.PeerHandle;
		}

		public void Dispose()
		{
		}
	}
}
