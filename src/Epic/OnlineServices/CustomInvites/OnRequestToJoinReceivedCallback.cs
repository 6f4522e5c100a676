/*
 * For received join requests, the internal delegate is marshaled with the Cdecl convention and the
 * public delegate takes the public struct by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRequestToJoinReceivedCallbackInternal(ref RequestToJoinReceivedCallbackInfoInternal data);

	public delegate void OnRequestToJoinReceivedCallback(ref RequestToJoinReceivedCallbackInfo data);
}
