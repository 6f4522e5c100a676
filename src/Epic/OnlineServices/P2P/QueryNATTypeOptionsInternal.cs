/*
 * Marshaling form of QueryNATTypeOptions, which has no data: Set only stamps API version 1 and
 * Dispose has nothing to release.
 */
namespace Epic.OnlineServices.P2P
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct QueryNATTypeOptionsInternal : ISettable<QueryNATTypeOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref QueryNATTypeOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
}
