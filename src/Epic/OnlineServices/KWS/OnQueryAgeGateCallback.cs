/*
 * Age-gate query completion has a Cdecl delegate on the internal struct and a public delegate on
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnQueryAgeGateCallbackInternal(ref QueryAgeGateCallbackInfoInternal data);

	public delegate void OnQueryAgeGateCallback(ref QueryAgeGateCallbackInfo data);
}
