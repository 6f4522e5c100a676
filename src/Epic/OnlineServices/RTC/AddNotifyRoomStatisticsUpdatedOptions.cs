/*
 * Turns the public local user and room name for statistics notifications into an internal struct
 * with a version number and two pointers. Set fills them and Dispose releases them.
 */
using System;

namespace Epic.OnlineServices.RTC
{
	public struct AddNotifyRoomStatisticsUpdatedOptions
	{
		#region Properties

		/// <summary>
		/// ProductUserId of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Name of the room to register notification events for
		/// </summary>
		public Utf8String RoomName { get; set; }
		#endregion
	}

	internal struct AddNotifyRoomStatisticsUpdatedOptionsInternal : ISettable<AddNotifyRoomStatisticsUpdatedOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;
		#endregion

		#region Methods

		public void Set(ref AddNotifyRoomStatisticsUpdatedOptions other)
		{
			// Earlier pointers go to Helper.Dispose first, so calling Set twice on one struct does
			// not simply overwrite the first values.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
		}
		#endregion
	}
}
