/*
 * Holds the NAT type as a 32-bit int: Unknown 0, Open 1, Moderate 2, Strict 3.
 */
namespace Epic.OnlineServices.P2P
{
	public enum NATType : int
	{
		Unknown = 0,
		Open,
		Moderate,
		Strict
	}
}
