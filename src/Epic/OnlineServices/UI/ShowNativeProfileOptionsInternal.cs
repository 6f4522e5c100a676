/*
 * Native copy of ShowNativeProfileOptions. Set writes version 1 and stores both ids as pointers
 * via Helper.Set. Dispose hands both pointers to Helper.Dispose.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct ShowNativeProfileOptionsInternal : ISettable<ShowNativeProfileOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_TargetUserId;

		public void Set(ref ShowNativeProfileOptions other)
		{
			// Calling Dispose first means a reused instance passes its old pointers to
			// Helper.Dispose before Set replaces them.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.GetLocalUserId(), ref m_LocalUserId);
			Helper.Set(other.GetTargetUserId(), ref m_TargetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
