/*
 * Holds the establishment kind as a 32-bit int: NewConnection 0, Reconnection 1.
 */
namespace Epic.OnlineServices.P2P
{
	public enum ConnectionEstablishedType : int
	{
		NewConnection = 0,
		Reconnection
	}
}
