/*
 * Send-request-to-join completion has a Cdecl delegate over the internal struct and a public
 * delegate over the public struct, both by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnSendRequestToJoinCallbackInternal(ref SendRequestToJoinCallbackInfoInternal data);

	public delegate void OnSendRequestToJoinCallback(ref SendRequestToJoinCallbackInfo data);
}
