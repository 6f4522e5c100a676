/*
 * Converts the room name and local user id to native pointers with Helper.Set; Set calls Dispose
 * first, so pointers from an earlier Set reach Helper.Dispose before being overwritten.
 */
using System;

namespace Epic.OnlineServices.Lobby
{
	internal struct AddNotifyRTCRoomConnectionChangedOptionsInternal : ISettable<AddNotifyRTCRoomConnectionChangedOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_RoomName;
		private IntPtr m_LocalUserId;

		public void Set(ref AddNotifyRTCRoomConnectionChangedOptions other)
		{
			Dispose();

			// Version 2 here, where the other notify options in this namespace use 1.
			m_ApiVersion = 2;
			Helper.Set(other.RoomName, ref m_RoomName);
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
