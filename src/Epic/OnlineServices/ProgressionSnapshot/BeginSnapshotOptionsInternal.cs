/*
 * Native-layout form of BeginSnapshotOptions. Set releases any earlier pointer, casts the user id
 * to Handle and stores it as a pointer through Helper.Set.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	internal struct BeginSnapshotOptionsInternal : ISettable<BeginSnapshotOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;

		public void Set(ref BeginSnapshotOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
