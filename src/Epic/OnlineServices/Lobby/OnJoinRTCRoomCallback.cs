/*
 * RTC room join completion uses a Cdecl delegate over the internal struct and a public delegate
 * over the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnJoinRTCRoomCallbackInternal(ref JoinRTCRoomCallbackInfoInternal data);

	public delegate void OnJoinRTCRoomCallback(ref JoinRTCRoomCallbackInfo data);
}
