/*
 * Holds the network state as a 32-bit int: Unavailable 0, Available 1, Limited 2.
 */
namespace Epic.OnlineServices.Platform
{
	public enum NetworkStatus : int
	{
		Unavailable = 0,
		Available,
		Limited
	}
}
