/*
 * Managed input for a kick: a room name and a target ProductUserId. KickOptionsInternal.Set turns
 * both into native pointers.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct KickOptions
	{
		private Utf8String m_RoomName;
		private ProductUserId m_TargetUserId;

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
	}
}
