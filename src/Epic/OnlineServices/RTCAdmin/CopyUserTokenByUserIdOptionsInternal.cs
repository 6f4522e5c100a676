/*
 * Native-layout options for copying a user token by user id. Set stamps
 * RTCAdminInterface.CopyUserTokenByUserIdApiVersion, stores the id as a pointer and copies
 * TokenIndex unchanged. Dispose releases only that pointer.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct CopyUserTokenByUserIdOptionsInternal : ISettable<CopyUserTokenByUserIdOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private uint m_TokenIndex;

		public void Set(ref CopyUserTokenByUserIdOptions other)
		{
			Dispose();

			m_ApiVersion = RTCAdminInterface.CopyUserTokenByUserIdApiVersion;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_TokenIndex = other.TokenIndex;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
