/*
 * Sequential native mirror of IsUserInSessionOptions. Set writes version 1, then converts
 * SessionName and TargetUserId into two pointer fields through Helper, and Dispose releases both
 * of them.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct IsUserInSessionOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.IsUserInSessionOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private global::System.IntPtr m_SessionName;

		private global::System.IntPtr m_TargetUserId;

		public void Set(ref global::Epic.OnlineServices.Sessions.IsUserInSessionOptions other)
		{
			// Disposing first lets the same struct be Set again without losing track of pointers
			// written by the previous call.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.SessionName, ref m_SessionName);
			Helper.Set(other.TargetUserId, ref m_TargetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_SessionName);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
