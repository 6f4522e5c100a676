/*
 * Maps the public options, which hold only the local user, onto an internal struct with a version
 * field and one pointer. Set fills both, and Dispose releases the pointer.
 */
using System;

namespace Epic.OnlineServices.RTC
{
	public struct AddNotifyRoomBeforeJoinOptions
	{
		#region Properties

		/// <summary>
		/// The ProductUserId of the local user who wishes to perform the request
		/// </summary>
		public ProductUserId LocalUserId { get; set; }
		#endregion
	}

	internal struct AddNotifyRoomBeforeJoinOptionsInternal : ISettable<AddNotifyRoomBeforeJoinOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;
		#endregion

		#region Methods

		public void Set(ref AddNotifyRoomBeforeJoinOptions other)
		{
			// Releases any pointer left by an earlier Set before it is replaced.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
		#endregion
	}
}
