/*
 * Native-layout form of KickOptions. Set fills it with RTCAdminInterface.KickApiVersion and
 * pointers for the room name and the target id. RTCAdminInterface.Kick disposes it as soon as the
 * native call returns.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct KickOptionsInternal : ISettable<KickOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_RoomName;
		private System.IntPtr m_TargetUserId;

		public void Set(ref KickOptions other)
		{
			Dispose();

			m_ApiVersion = RTCAdminInterface.KickApiVersion;
			Helper.Set(other.RoomName, ref m_RoomName);
			Helper.Set((Handle)other.TargetUserId, ref m_TargetUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
