/*
 * Entitlement redemption completion has a Cdecl delegate that receives the internal struct by
 * reference and a public delegate that receives the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRedeemEntitlementsCallbackInternal(ref RedeemEntitlementsCallbackInfoInternal data);

	public delegate void OnRedeemEntitlementsCallback(ref RedeemEntitlementsCallbackInfo data);
}
