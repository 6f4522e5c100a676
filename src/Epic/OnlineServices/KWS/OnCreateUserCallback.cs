/*
 * User creation completion has a Cdecl delegate over the internal struct and a public delegate
 * over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnCreateUserCallbackInternal(ref CreateUserCallbackInfoInternal data);

	public delegate void OnCreateUserCallback(ref CreateUserCallbackInfo data);
}
