/*
 * Declares the Cdecl function-pointer delegate and the public delegate for rejecting a request to
 * join; each receives its info struct by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRejectRequestToJoinCallbackInternal(ref RejectRequestToJoinCallbackInfoInternal data);

	public delegate void OnRejectRequestToJoinCallback(ref RejectRequestToJoinCallbackInfo data);
}
