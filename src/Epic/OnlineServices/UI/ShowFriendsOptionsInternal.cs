/*
 * Native copy of ShowFriendsOptions. Set writes version 1 and stores the id as a pointer via
 * Helper.Set. Dispose releases it through Helper.Dispose.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct ShowFriendsOptionsInternal : ISettable<ShowFriendsOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		public void Set(ref ShowFriendsOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
