/*
 * Native-layout mirror of P2P packet queue statistics, packed sequentially at 8 bytes so the six
 * 64-bit counters line up with what native code fills in. Get copies each counter unchanged into a
 * managed PacketQueueInfo.
 */
namespace Epic.OnlineServices.P2P
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct PacketQueueInfoInternal : IGettable<PacketQueueInfo>
	{
		/// <summary>
		/// Field order defines the native layout, so these must not be reordered.
		/// </summary>
		private ulong IncomingPacketQueueMaxSizeBytes;

		private ulong IncomingPacketQueueCurrentSizeBytes;

		private ulong IncomingPacketQueueCurrentPacketCount;

		private ulong OutgoingPacketQueueMaxSizeBytes;

		private ulong OutgoingPacketQueueCurrentSizeBytes;

		private ulong OutgoingPacketQueueCurrentPacketCount;

		public void Get(out PacketQueueInfo output)
		{
			output = new PacketQueueInfo();
			output.IncomingPacketQueueMaxSizeBytes = IncomingPacketQueueMaxSizeBytes;
			output.IncomingPacketQueueCurrentSizeBytes = IncomingPacketQueueCurrentSizeBytes;
			output.IncomingPacketQueueCurrentPacketCount = IncomingPacketQueueCurrentPacketCount;
			output.OutgoingPacketQueueMaxSizeBytes = OutgoingPacketQueueMaxSizeBytes;
			output.OutgoingPacketQueueCurrentSizeBytes = OutgoingPacketQueueCurrentSizeBytes;
			output.OutgoingPacketQueueCurrentPacketCount = OutgoingPacketQueueCurrentPacketCount;
		}
	}
}
