using System;

namespace Epic.OnlineServices.RTC
{
	public struct AddNotifyDisconnectedOptions
	{
		#region Properties

		/// <summary>
		/// The ProductUserId of the local user who wishes to perform the request
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Name of the room to register notifications for
		/// </summary>
		public Utf8String RoomName { get; set; }
		#endregion
	}

	/// <summary>
	/// Native layout for registering disconnect notifications for one user in one room; the version
	/// is fixed at 1.
	/// </summary>
	internal struct AddNotifyDisconnectedOptionsInternal : ISettable<AddNotifyDisconnectedOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;
		#endregion

		#region Methods

		public void Set(ref AddNotifyDisconnectedOptions other)
		{
			// Frees the user id and room name from any earlier Set before they are replaced.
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
