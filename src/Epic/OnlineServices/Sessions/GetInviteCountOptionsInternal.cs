/*
 * Sequential native mirror of GetInviteCountOptions. Set disposes any earlier pointer, writes
 * version 1 and converts LocalUserId into m_LocalUserId via Helper, and Dispose releases that
 * pointer.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct GetInviteCountOptionsInternal : ISettable<global::Epic.OnlineServices.Sessions.GetInviteCountOptions>, System.IDisposable
	{
		/// <summary>
		/// Field order is the marshalled layout under LayoutKind.Sequential, so reordering or
		/// inserting fields shifts every offset native code reads.
		/// </summary>
		private int m_ApiVersion;

		private global::System.IntPtr m_LocalUserId;

		public void Set(ref global::Epic.OnlineServices.Sessions.GetInviteCountOptions other)
		{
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
