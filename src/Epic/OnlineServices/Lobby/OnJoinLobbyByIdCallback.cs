/*
 * Join-by-id completion has a Cdecl delegate that takes the internal struct and a public delegate
 * that takes the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnJoinLobbyByIdCallbackInternal(ref JoinLobbyByIdCallbackInfoInternal data);

	public delegate void OnJoinLobbyByIdCallback(ref JoinLobbyByIdCallbackInfo data);
}
