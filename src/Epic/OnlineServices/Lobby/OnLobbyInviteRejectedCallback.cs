/*
 * Rejected lobby invites use a Cdecl delegate over the internal struct and a public delegate over
 * the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void OnLobbyInviteRejectedCallbackInternal(ref LobbyInviteRejectedCallbackInfoInternal data);

	public delegate void OnLobbyInviteRejectedCallback(ref LobbyInviteRejectedCallbackInfo data);
}
