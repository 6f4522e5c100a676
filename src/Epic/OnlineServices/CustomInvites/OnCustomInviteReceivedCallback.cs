/*
 * Received custom invites use the same pairing: the internal Cdecl delegate is marshaled as a
 * function pointer, and the public one takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCustomInviteReceivedCallbackInternal(ref OnCustomInviteReceivedCallbackInfoInternal data);

	public delegate void OnCustomInviteReceivedCallback(ref OnCustomInviteReceivedCallbackInfo data);
}
