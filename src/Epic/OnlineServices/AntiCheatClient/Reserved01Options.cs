/*
 * Turns an empty options struct into a native struct whose only content is API version 1, which
 * Set writes.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.AntiCheatClient
{
	public struct Reserved01Options
	{
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct Reserved01OptionsInternal : ISettable<Reserved01Options>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref Reserved01Options other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
