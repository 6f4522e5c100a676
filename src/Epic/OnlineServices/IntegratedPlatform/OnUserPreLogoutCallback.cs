/*
 * Pre-logout callbacks return a decision: both the Cdecl internal delegate and the public delegate
 * return IntegratedPlatformPreLogoutAction, which is marshaled as its underlying int.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate IntegratedPlatformPreLogoutAction OnUserPreLogoutCallbackInternal(ref UserPreLogoutCallbackInfoInternal data);

	public delegate IntegratedPlatformPreLogoutAction OnUserPreLogoutCallback(ref UserPreLogoutCallbackInfo data);
}
