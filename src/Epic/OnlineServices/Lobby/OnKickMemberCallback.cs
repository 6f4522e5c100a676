/*
 * Member kick completion has a Cdecl delegate over the internal struct and a public delegate over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnKickMemberCallbackInternal(ref KickMemberCallbackInfoInternal data);

	public delegate void OnKickMemberCallback(ref KickMemberCallbackInfo data);
}
