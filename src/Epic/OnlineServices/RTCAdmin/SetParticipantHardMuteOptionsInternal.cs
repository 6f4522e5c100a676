/*
 * Native-layout form of SetParticipantHardMuteOptions. Set stamps the hard-mute API version and
 * writes the room name and target id as pointers. The flag goes into an int through Helper.Set.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct SetParticipantHardMuteOptionsInternal : ISettable<SetParticipantHardMuteOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_RoomName;
		private System.IntPtr m_TargetUserId;
		/// <summary>
		/// Holds the converted flag; Dispose skips it because it holds no pointer.
		/// </summary>
		private int m_HardMute;

		public void Set(ref SetParticipantHardMuteOptions other)
		{
			Dispose();

			m_ApiVersion = RTCAdminInterface.SetParticipantHardMuteApiVersion;
			Helper.Set(other.RoomName, ref m_RoomName);
			Helper.Set((Handle)other.TargetUserId, ref m_TargetUserId);
			Helper.Set(other.HardMute, ref m_HardMute);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_TargetUserId);
		}
	}
}
