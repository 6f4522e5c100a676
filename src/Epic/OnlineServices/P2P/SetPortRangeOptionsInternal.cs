/*
 * Marshaling form of SetPortRangeOptions that stores the range as a start port plus how many
 * further ports may be tried.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.P2P
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct SetPortRangeOptionsInternal : ISettable<SetPortRangeOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private ushort m_Port;

		private ushort m_MaxAdditionalPortsToTry;

		public void Set(ref SetPortRangeOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			m_Port = other.MinPort;
			// MinPort 7777 and MaxPort 7780 give 3; the subtraction is done in int and cast back,
			// so a MaxPort below MinPort wraps, e.g. 10 and 20 give 65526.
			m_MaxAdditionalPortsToTry = (ushort)(other.MaxPort - other.MinPort);
		}

		public void Dispose()
		{
		}
	}
}
