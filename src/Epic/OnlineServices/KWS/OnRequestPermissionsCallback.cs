/*
 * Permission request completion has a Cdecl delegate over the internal struct and a public
 * delegate over the public struct, both by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnRequestPermissionsCallbackInternal(ref RequestPermissionsCallbackInfoInternal data);

	public delegate void OnRequestPermissionsCallback(ref RequestPermissionsCallbackInfo data);
}
