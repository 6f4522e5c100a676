/*
 * Native-layout token query result. Get converts it field by field into
 * QueryJoinRoomTokenCompleteCallbackInfo: the client data and string pointers go through
 * Helper.Get overloads, while the Result and counts are copied as they are.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct QueryJoinRoomTokenCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryJoinRoomTokenCompleteCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_RoomName;
		private System.IntPtr m_RoomToken;
		private uint m_ParticipantCount;
		private uint m_MaxParticipants;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out QueryJoinRoomTokenCompleteCallbackInfo output)
		{
			output = new QueryJoinRoomTokenCompleteCallbackInfo();
			output.ResultCode = m_ResultCode;
			object ClientDataPublic;
			// The client data pointer becomes the caller's object; the two string pointers below
			// become Utf8String values through the string overload.
			Helper.Get(m_ClientData, out ClientDataPublic);
			output.ClientData = ClientDataPublic;
			Utf8String RoomNamePublic;
			Helper.Get(m_RoomName, out RoomNamePublic);
			output.RoomName = RoomNamePublic;
			Utf8String RoomTokenPublic;
			Helper.Get(m_RoomToken, out RoomTokenPublic);
			output.RoomToken = RoomTokenPublic;
			// The counts hold no pointers, so they are assigned directly.
			output.ParticipantCount = m_ParticipantCount;
			output.MaxParticipants = m_MaxParticipants;
		}
	}
}
