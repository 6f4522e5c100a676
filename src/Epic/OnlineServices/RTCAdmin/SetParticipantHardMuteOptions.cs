/*
 * Managed input for setting a hard mute: the room name, the target ProductUserId, and the HardMute
 * flag to apply to that user.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct SetParticipantHardMuteOptions
	{
		private Utf8String m_RoomName;
		private ProductUserId m_TargetUserId;
		/// <summary>
		/// A plain bool here; SetParticipantHardMuteOptionsInternal stores it in an int field.
		/// </summary>
		private bool m_HardMute;

		public Utf8String RoomName
		{
			get
			{
				return m_RoomName;
			}
			set
			{
				m_RoomName = value;
			}
		}

		public ProductUserId TargetUserId
		{
			get
			{
				return m_TargetUserId;
			}
			set
			{
				m_TargetUserId = value;
			}
		}

		public bool HardMute
		{
			get
			{
				return m_HardMute;
			}
			set
			{
				m_HardMute = value;
			}
		}
	}
}
