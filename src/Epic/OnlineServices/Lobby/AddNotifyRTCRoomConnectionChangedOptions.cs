/*
 * Holds the room name and local user id that AddNotifyRTCRoomConnectionChangedOptionsInternal.Set
 * turns into native pointers.
 */
namespace Epic.OnlineServices.Lobby
{
	public struct AddNotifyRTCRoomConnectionChangedOptions
	{
		private Utf8String m_RoomName;
		private ProductUserId m_LocalUserId;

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
	}
}
