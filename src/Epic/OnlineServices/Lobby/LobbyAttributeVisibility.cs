/*
 * Holds attribute visibility as a 32-bit int: Public is 0 and Private is 1.
 */
namespace Epic.OnlineServices.Lobby
{
	public enum LobbyAttributeVisibility : int
	{
		Public = 0,
		Private
	}
}
