using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices.AntiCheatCommon;

namespace Epic.OnlineServices.AntiCheatClient
{
	/// <summary>
	/// Structure containing information about the peer to register
	/// </summary>
	public struct RegisterPeerOptions
	{
		/// <summary>
		/// User provided value that will be used to identify the game client to the AntiCheat server. This value can only be used when registering one peer, for multiple peer registrations each call to RegisterPeer must use a unique handle value
		/// </summary>
		public IntPtr PeerHandle { get; set; }
		/// <summary>
		/// The type of client this peer is
		/// </summary>
		public AntiCheatCommonClientType ClientType { get; set; }
		/// <summary>
		/// The platform the client is executing on
		/// </summary>
		public AntiCheatCommonClientPlatform ClientPlatform { get; set; }
		/// <summary>
		/// Registration flags
		/// </summary>
		public uint Flags { get; set; }
		/// <summary>
		/// Name of the client
		/// </summary>
		public Utf8String ClientName { get; set; }
		/// <summary>
		/// Version of the client
		/// </summary>
		public Utf8String ClientVersion { get; set; }
		/// <summary>
		/// Product user id of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RegisterPeerOptionsInternal : ISettable<RegisterPeerOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		/// <summary>
		/// A caller-chosen opaque value, copied as-is and never freed here. Each registered peer
		/// needs a distinct value.
		/// </summary>
		private IntPtr m_PeerHandle;
		private AntiCheatCommonClientType m_ClientType;
		private AntiCheatCommonClientPlatform m_ClientPlatform;
		private uint m_Flags;
		private IntPtr m_ClientName;
		private IntPtr m_ClientVersion;
		private IntPtr m_LocalUserId;

		public void Set(ref RegisterPeerOptions other)
		{
			Dispose();
			// This struct uses version 3, unlike the version 1 used by the sibling options
			// structs, because its layout has more fields.
			m_ApiVersion = 3;
			m_PeerHandle = other.PeerHandle;
			m_ClientType = other.ClientType;
			m_ClientPlatform = other.ClientPlatform;
			m_Flags = other.Flags;
			// The name, version and user id are turned into unmanaged pointers that this struct
			// owns until Dispose.
			Helper.Set(other.ClientName, ref m_ClientName);
			Helper.Set(other.ClientVersion, ref m_ClientVersion);
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		/// <summary>
		/// Frees only the three pointers allocated in Set. The peer handle belongs to the caller.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_ClientName);
			Helper.Dispose(ref m_ClientVersion);
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
