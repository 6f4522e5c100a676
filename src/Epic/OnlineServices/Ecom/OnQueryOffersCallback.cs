/*
 * Offer query completion uses a Cdecl delegate over the internal struct and a public delegate over
 * the public info struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryOffersCallbackInternal(ref QueryOffersCallbackInfoInternal data);

	public delegate void OnQueryOffersCallback(ref QueryOffersCallbackInfo data);
}
