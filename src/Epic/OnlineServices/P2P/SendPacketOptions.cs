/*
 * Caller-side settings for sending one P2P packet; the payload is an ArraySegment so a slice of a
 * larger buffer can be sent, and SocketId may be null.
 */
namespace Epic.OnlineServices.P2P
{
	public struct SendPacketOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public ProductUserId RemoteUserId { get; set; }

		public SocketId? SocketId { get; set; }

		public byte Channel { get; set; }

		public System.ArraySegment<byte> Data { get; set; }

		public bool AllowDelayedDelivery { get; set; }

		public PacketReliability Reliability { get; set; }

		public bool DisableAutoAccept { get; set; }
	}
}
