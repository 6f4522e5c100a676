/*
 * Invite query completion uses a Cdecl delegate over the internal struct and a public delegate
 * over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryInvitesCallbackInternal(ref QueryInvitesCallbackInfoInternal data);

	public delegate void OnQueryInvitesCallback(ref QueryInvitesCallbackInfo data);
}
