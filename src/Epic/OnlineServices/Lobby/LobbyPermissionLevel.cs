/*
 * Holds the permission level as a 32-bit int: Public 0, InviteOnly 1, Restricted 2.
 */
namespace Epic.OnlineServices.Lobby
{
	public enum LobbyPermissionLevel : int
	{
		Public = 0,
		InviteOnly,
		Restricted
	}
}
