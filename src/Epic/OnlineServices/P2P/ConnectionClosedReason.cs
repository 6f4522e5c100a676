/*
 * Holds close reasons as a 32-bit int, from Unknown at 0 counting up to Aborted at 11.
 */
namespace Epic.OnlineServices.P2P
{
	public enum ConnectionClosedReason : int
	{
		Unknown = 0,
		ClosedByUser,
		ClosedByPeer,
		TimedOut,
		NegotiationFailed,
		ConnectionIdle,
		TooManyConnections,
		InvalidData,
		InvalidMessage,
		ClosedByRelay,
		Reset,
		Aborted
	}
}
