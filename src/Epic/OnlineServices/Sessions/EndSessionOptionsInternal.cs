/*
 * Mirrors EndSessionOptions in a sequential native layout. Set first calls Dispose to release any
 * pointer left by an earlier Set, stores version 1, then converts SessionName into m_SessionName
 * through Helper.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct EndSessionOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.EndSessionOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private global::System.IntPtr m_SessionName;

		public void Set(ref global::Epic.OnlineServices.Sessions.EndSessionOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.SessionName, ref m_SessionName);
		}

		/// <summary>
		/// Only the one pointer field is handed back to Helper; m_ApiVersion is a plain int with
		/// nothing to release.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_SessionName);
		}
	}
}
