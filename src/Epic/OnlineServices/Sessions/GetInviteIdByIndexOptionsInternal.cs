/*
 * Sequential native mirror of GetInviteIdByIndexOptions. Set clears any earlier pointer, writes
 * version 1, converts LocalUserId through Helper and copies Index unchanged.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct GetInviteIdByIndexOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.GetInviteIdByIndexOptions>, System.IDisposable
	{
		private int m_ApiVersion;

		private global::System.IntPtr m_LocalUserId;

		private uint m_Index;

		public void Set(ref global::Epic.OnlineServices.Sessions.GetInviteIdByIndexOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_Index = other.Index;
		}

		/// <summary>
		/// Only m_LocalUserId is released, because m_Index is a value copy that owns nothing.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
