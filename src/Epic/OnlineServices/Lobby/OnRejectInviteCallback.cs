/*
 * Lobby invite rejection has a Cdecl delegate over the internal struct and a public delegate over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRejectInviteCallbackInternal(ref RejectInviteCallbackInfoInternal data);

	public delegate void OnRejectInviteCallback(ref RejectInviteCallbackInfo data);
}
