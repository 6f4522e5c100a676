/*
 * Lobby invite sending uses a Cdecl delegate on the internal struct and a public delegate on the
 * public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnSendInviteCallbackInternal(ref SendInviteCallbackInfoInternal data);

	public delegate void OnSendInviteCallback(ref SendInviteCallbackInfo data);
}
