/*
 * Entitlement query completion has a Cdecl native-callable delegate on the internal struct and a
 * public one on the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryEntitlementsCallbackInternal(ref QueryEntitlementsCallbackInfoInternal data);

	public delegate void OnQueryEntitlementsCallback(ref QueryEntitlementsCallbackInfo data);
}
