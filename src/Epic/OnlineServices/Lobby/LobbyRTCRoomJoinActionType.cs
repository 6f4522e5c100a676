/*
 * Holds the room action as a 32-bit int: Join is 0 and Leave is 1.
 */
namespace Epic.OnlineServices.Lobby
{
	public enum LobbyRTCRoomJoinActionType : int
	{
		Join = 0,
		Leave
	}
}
