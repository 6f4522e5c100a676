/*
 * Holds the connection path as a 32-bit int: Unknown 0, Direct 1, Relayed 2.
 */
namespace Epic.OnlineServices.P2P
{
	public enum NetworkConnectionType : int
	{
		Unknown = 0,
		Direct,
		Relayed
	}
}
