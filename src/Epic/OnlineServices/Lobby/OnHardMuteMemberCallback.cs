/*
 * Hard-mute completion uses a Cdecl delegate over the internal struct and a public delegate over
 * the public struct, both by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnHardMuteMemberCallbackInternal(ref HardMuteMemberCallbackInfoInternal data);

	public delegate void OnHardMuteMemberCallback(ref HardMuteMemberCallbackInfo data);
}
