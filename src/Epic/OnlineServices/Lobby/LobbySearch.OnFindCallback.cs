/*
 * Lobby search completion uses a Cdecl delegate on the internal find struct and a public delegate
 * on the public struct.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Lobby
{
	[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
	internal delegate void LobbySearchOnFindCallbackInternal(ref LobbySearchFindCallbackInfoInternal data);

	public delegate void LobbySearchOnFindCallback(ref LobbySearchFindCallbackInfo data);
}
