/*
 * Send-invite completion has a Cdecl native-callable delegate on the internal struct and a public
 * delegate on the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnSendCustomInviteCallbackInternal(ref SendCustomInviteCallbackInfoInternal data);

	public delegate void OnSendCustomInviteCallback(ref SendCustomInviteCallbackInfo data);
}
