/*
 * Sequential native mirror of QueryInvitesOptions. Set disposes any earlier pointer, writes
 * version 1 and converts LocalUserId into m_LocalUserId through Helper, and Dispose releases that
 * pointer.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct QueryInvitesOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.QueryInvitesOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private global::System.IntPtr m_LocalUserId;

		public void Set(ref global::Epic.OnlineServices.Sessions.QueryInvitesOptions other)
		{
			// Disposing first keeps a reused struct from overwriting a pointer that an earlier Set
			// created.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
