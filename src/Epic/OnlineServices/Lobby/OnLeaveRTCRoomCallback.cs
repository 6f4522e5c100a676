/*
 * RTC room leave completion has a Cdecl delegate on the internal struct and a public delegate on
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLeaveRTCRoomCallbackInternal(ref LeaveRTCRoomCallbackInfoInternal data);

	public delegate void OnLeaveRTCRoomCallback(ref LeaveRTCRoomCallbackInfo data);
}
