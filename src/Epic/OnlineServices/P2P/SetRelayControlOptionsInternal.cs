/*
 * Marshaling form of SetRelayControlOptions: Set disposes first, stamps API version 1 and copies
 * the RelayControl value unchanged; Dispose has nothing to release.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SetRelayControlOptionsInternal : ISettable<SetRelayControlOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private RelayControl m_RelayControl;

		public void Set(ref SetRelayControlOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			m_RelayControl = other.RelayControl;
		}

		public void Dispose()
		{
		}
	}
}
