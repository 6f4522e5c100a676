/*
 * Holds the relay policy as a 32-bit int: NoRelay 0, AllowRelays 1, ForceRelays 2.
 */
namespace Epic.OnlineServices.P2P
{
	public enum RelayControl : int
	{
		NoRelay = 0,
		AllowRelays,
		ForceRelays
	}
}
