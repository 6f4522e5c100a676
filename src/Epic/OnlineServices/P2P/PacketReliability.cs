/*
 * Holds the reliability mode as a 32-bit int: Unreliable 0, ReliableUnordered 1, ReliableOrdered
 * 2.
 */
namespace Epic.OnlineServices.P2P
{
	public enum PacketReliability : int
	{
		Unreliable = 0,
		ReliableUnordered,
		ReliableOrdered
	}
}
