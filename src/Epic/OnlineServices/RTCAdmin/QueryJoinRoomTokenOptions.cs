/*
 * Managed input for requesting room join tokens: the local user making the request, a room name,
 * an array of target users and a room id. QueryJoinRoomTokenOptionsInternal.Set converts all four.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct QueryJoinRoomTokenOptions
	{
		private ProductUserId m_LocalUserId;
		private Utf8String m_RoomName;
		/// <summary>
		/// The array is converted by QueryJoinRoomTokenOptionsInternal.Set into one pointer plus an
		/// element count.
		/// </summary>
		private ProductUserId[] m_TargetUserIds;
		private Utf8String m_RoomId;

		public ProductUserId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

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

		public ProductUserId[] TargetUserIds
		{
			get
			{
				return m_TargetUserIds;
			}
			set
			{
				m_TargetUserIds = value;
			}
		}

		public Utf8String RoomId
		{
			get
			{
				return m_RoomId;
			}
			set
			{
				m_RoomId = value;
			}
		}
	}
}
