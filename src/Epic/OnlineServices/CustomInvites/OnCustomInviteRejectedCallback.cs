/*
 * Rejected-invite callbacks have a Cdecl delegate over the internal struct for native marshaling
 * and a public delegate over the public info struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCustomInviteRejectedCallbackInternal(ref CustomInviteRejectedCallbackInfoInternal data);

	public delegate void OnCustomInviteRejectedCallback(ref CustomInviteRejectedCallbackInfo data);
}
