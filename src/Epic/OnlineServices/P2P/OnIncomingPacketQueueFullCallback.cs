/*
 * Full incoming packet queue notifications use a Cdecl delegate over the internal struct and a
 * public delegate over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnIncomingPacketQueueFullCallbackInternal(ref OnIncomingPacketQueueFullInfoInternal data);

	public delegate void OnIncomingPacketQueueFullCallback(ref OnIncomingPacketQueueFullInfo data);
}
