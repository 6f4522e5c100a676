/*
 * Sequential native mirror of JoinSessionOptions, stamped with version 2 rather than 1. Set clears
 * earlier pointers, then converts the name, session details and user id into pointers and the bool
 * into an int flag, all through Helper.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct JoinSessionOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.JoinSessionOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private global::System.IntPtr m_SessionName;

		private global::System.IntPtr m_SessionInfo;

		private global::System.IntPtr m_LocalUserId;

		/// <summary>
		/// Holds the bool as an int in the marshalled layout; Helper.Set writes it, and Dispose
		/// skips it because it owns nothing.
		/// </summary>
		private int m_PresenceEnabled;

		public void Set(ref global::Epic.OnlineServices.Sessions.JoinSessionOptions other)
		{
			Dispose();
			m_ApiVersion = 2;
			Helper.Set(other.SessionName, ref m_SessionName);
			Helper.Set(other.SessionInfo, ref m_SessionInfo);
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.PresenceEnabled, ref m_PresenceEnabled);
		}

		/// <summary>
		/// Releases the three pointer fields; the version and presence ints need no release.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_SessionName);
			Helper.Dispose(ref m_SessionInfo);
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
