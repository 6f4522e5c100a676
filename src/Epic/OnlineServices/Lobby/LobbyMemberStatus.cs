/*
 * Holds member status as a 32-bit int numbered 0 through 6 in order, so Banned is 6.
 */
namespace Epic.OnlineServices.Lobby
{
	public enum LobbyMemberStatus : int
	{
		Joined = 0,
		Left,
		Disconnected,
		Kicked,
		Promoted,
		Closed,
		Banned
	}
}
