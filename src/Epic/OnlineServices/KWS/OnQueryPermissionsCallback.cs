/*
 * Permission query completion uses a Cdecl delegate over the internal struct and a public one over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryPermissionsCallbackInternal(ref QueryPermissionsCallbackInfoInternal data);

	public delegate void OnQueryPermissionsCallback(ref QueryPermissionsCallbackInfo data);
}
