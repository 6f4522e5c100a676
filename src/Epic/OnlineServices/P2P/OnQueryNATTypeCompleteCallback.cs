/*
 * NAT type query completion has a Cdecl delegate over the internal struct and a public delegate
 * over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryNATTypeCompleteCallbackInternal(ref OnQueryNATTypeCompleteInfoInternal data);

	public delegate void OnQueryNATTypeCompleteCallback(ref OnQueryNATTypeCompleteInfo data);
}
