/*
 * Accepted join requests get two signatures: a Cdecl delegate over the internal struct and a
 * public one over the managed struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRequestToJoinAcceptedCallbackInternal(ref OnRequestToJoinAcceptedCallbackInfoInternal data);

	public delegate void OnRequestToJoinAcceptedCallback(ref OnRequestToJoinAcceptedCallbackInfo data);
}
