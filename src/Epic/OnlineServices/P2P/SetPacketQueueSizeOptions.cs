/*
 * Byte limits requested for the incoming and outgoing P2P packet queues.
 */
namespace Epic.OnlineServices.P2P
{
	public struct SetPacketQueueSizeOptions
	{
		public ulong IncomingMaxSizeBytes { get; set; }

		public ulong OutgoingMaxSizeBytes { get; set; }
	}
}
