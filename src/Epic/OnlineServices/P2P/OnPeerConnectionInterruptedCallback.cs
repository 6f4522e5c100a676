/*
 * Interrupted peer connections use a Cdecl delegate that takes the internal struct by reference
 * and a public delegate that takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnPeerConnectionInterruptedCallbackInternal(ref OnPeerConnectionInterruptedInfoInternal data);

	public delegate void OnPeerConnectionInterruptedCallback(ref OnPeerConnectionInterruptedInfo data);
}
