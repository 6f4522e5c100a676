/*
 * Lobby update completion has a Cdecl delegate over the internal struct and a public delegate over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnUpdateLobbyCallbackInternal(ref UpdateLobbyCallbackInfoInternal data);

	public delegate void OnUpdateLobbyCallback(ref UpdateLobbyCallbackInfo data);
}
