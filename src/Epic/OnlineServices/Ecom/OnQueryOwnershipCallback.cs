/*
 * Ownership query completion has a Cdecl delegate on the internal struct and a public delegate on
 * the public struct, both by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryOwnershipCallbackInternal(ref QueryOwnershipCallbackInfoInternal data);

	public delegate void OnQueryOwnershipCallback(ref QueryOwnershipCallbackInfo data);
}
