/*
 * Entitlement-token query results use a Cdecl delegate that takes the internal struct by reference
 * and a public delegate that takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryEntitlementTokenCallbackInternal(ref QueryEntitlementTokenCallbackInfoInternal data);

	public delegate void OnQueryEntitlementTokenCallback(ref QueryEntitlementTokenCallbackInfo data);
}
