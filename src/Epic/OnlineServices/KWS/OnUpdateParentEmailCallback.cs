/*
 * Parent-email update completion uses a Cdecl delegate on the internal struct and a public
 * delegate on the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnUpdateParentEmailCallbackInternal(ref UpdateParentEmailCallbackInfoInternal data);

	public delegate void OnUpdateParentEmailCallback(ref UpdateParentEmailCallbackInfo data);
}
