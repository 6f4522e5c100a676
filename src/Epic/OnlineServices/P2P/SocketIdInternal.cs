/*
 * Marshaling form of a P2P socket id that holds the name inline as a fixed 33-byte buffer; Get and
 * Set convert between it and the managed string through Utf8String and Helper.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SocketIdInternal : IGettable<SocketId>, ISettable<SocketId>, System.IDisposable
	{
		private int m_ApiVersion;

		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
		private byte[] m_SocketName;

		public void Get(out SocketId output)
		{
			output = new SocketId();
			Helper.Get(m_SocketName, out Utf8String to);
			output.SocketName = (string)to;
		}

		public void Set(ref SocketId other)
		{
			Dispose();
			m_ApiVersion = 1;
			// The length 33 passed here matches the SizeConst declared on m_SocketName.
			Helper.Set((Utf8String)other.SocketName, ref m_SocketName, 33);
		}

		public void Dispose()
		{
		}
	}
}
