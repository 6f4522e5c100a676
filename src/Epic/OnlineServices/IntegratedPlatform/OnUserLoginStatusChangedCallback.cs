/*
 * Login-status changes use a Cdecl delegate over the internal struct for native marshaling and a
 * public delegate over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnUserLoginStatusChangedCallbackInternal(ref UserLoginStatusChangedCallbackInfoInternal data);

	public delegate void OnUserLoginStatusChangedCallback(ref UserLoginStatusChangedCallbackInfo data);
}
