/*
 * Managed result of a join-room-token query: the Result, the caller's clientData, the room name
 * and room token, and two participant counts. QueryJoinRoomTokenCompleteCallbackInfoInternal.Get
 * fills every field.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct QueryJoinRoomTokenCompleteCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private Utf8String m_RoomName;
		private Utf8String m_RoomToken;
		/// <summary>
		/// Both counts are unsigned 32-bit values, copied unchanged from the native struct.
		/// </summary>
		private uint m_ParticipantCount;
		private uint m_MaxParticipants;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}
			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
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

		public Utf8String RoomToken
		{
			get
			{
				return m_RoomToken;
			}
			set
			{
				m_RoomToken = value;
			}
		}

		public uint ParticipantCount
		{
			get
			{
				return m_ParticipantCount;
			}
			set
			{
				m_ParticipantCount = value;
			}
		}

		public uint MaxParticipants
		{
			get
			{
				return m_MaxParticipants;
			}
			set
			{
				m_MaxParticipants = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Returns ResultCode wrapped in a nullable; the value is always present.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
