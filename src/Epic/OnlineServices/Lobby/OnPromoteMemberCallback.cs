/*
 * Member promotion completion has a Cdecl delegate on the internal struct and a public delegate on
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnPromoteMemberCallbackInternal(ref PromoteMemberCallbackInfoInternal data);

	public delegate void OnPromoteMemberCallback(ref PromoteMemberCallbackInfo data);
}
