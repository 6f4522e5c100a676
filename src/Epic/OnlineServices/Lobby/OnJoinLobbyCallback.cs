/*
 * Lobby join completion has a Cdecl delegate on the internal struct and a public delegate on the
 * public struct, both by reference.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnJoinLobbyCallbackInternal(ref JoinLobbyCallbackInfoInternal data);

	public delegate void OnJoinLobbyCallback(ref JoinLobbyCallbackInfo data);
}
