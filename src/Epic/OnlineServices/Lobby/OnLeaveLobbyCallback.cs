/*
 * Lobby leave completion uses a Cdecl delegate on the internal struct and a public delegate on the
 * public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLeaveLobbyCallbackInternal(ref LeaveLobbyCallbackInfoInternal data);

	public delegate void OnLeaveLobbyCallback(ref LeaveLobbyCallbackInfo data);
}
