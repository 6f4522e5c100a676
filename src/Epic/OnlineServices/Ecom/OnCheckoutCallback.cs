/*
 * Checkout results use a Cdecl delegate over the internal struct and a public delegate over the
 * public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCheckoutCallbackInternal(ref CheckoutCallbackInfoInternal data);

	public delegate void OnCheckoutCallback(ref CheckoutCallbackInfo data);
}
