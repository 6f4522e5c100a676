/*
 * Marshaling form of SetPacketQueueSizeOptions: Set runs Dispose first, then writes API version 1
 * and copies both byte limits unchanged. Field order is the layout native code reads, so it must
 * not be rearranged.
 */
namespace Epic.OnlineServices.P2P
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct SetPacketQueueSizeOptionsInternal : ISettable<SetPacketQueueSizeOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private ulong m_IncomingPacketQueueMaxSizeBytes;

		private ulong m_OutgoingPacketQueueMaxSizeBytes;

		public void Set(ref SetPacketQueueSizeOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			m_IncomingPacketQueueMaxSizeBytes = other.IncomingMaxSizeBytes;
			m_OutgoingPacketQueueMaxSizeBytes = other.OutgoingMaxSizeBytes;
		}

		public void Dispose()
		{
		}
	}
}
