/*
 * Native-layout form of QueryJoinRoomTokenOptions. Set stamps
 * RTCAdminInterface.QueryJoinRoomTokenApiVersion and stores the ids and strings as pointers.
 * Dispose passes each pointer back to Helper.Dispose.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct QueryJoinRoomTokenOptionsInternal : ISettable<QueryJoinRoomTokenOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_RoomName;
		private System.IntPtr m_TargetUserIds;
		private uint m_TargetUserIdsCount;
		private System.IntPtr m_RoomId;

		public void Set(ref QueryJoinRoomTokenOptions other)
		{
			Dispose();

			m_ApiVersion = RTCAdminInterface.QueryJoinRoomTokenApiVersion;
			Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
			// The array goes to the generic ProductUserId overload, which fills both
			// m_TargetUserIds and m_TargetUserIdsCount in one call.
			Helper.Set<ProductUserId>(other.TargetUserIds, ref m_TargetUserIds, out m_TargetUserIdsCount, false);
			Helper.Set(other.RoomId, ref m_RoomId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
			// The count field is not touched here; only the pointers are released.
			Helper.Dispose(ref m_TargetUserIds);
			Helper.Dispose(ref m_RoomId);
		}
	}
}
