/*
 * Turns the public local user and room name options into the internal struct's pointer fields. Set
 * fills them and stamps API version 1, and Dispose releases them.
 */
using System;

namespace Epic.OnlineServices.RTC
{
	public struct AddNotifyParticipantStatusChangedOptions
	{
		#region Properties

		/// <summary>
		/// ProductUserId of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Name of the room to register notifications for
		/// </summary>
		public Utf8String RoomName { get; set; }
		#endregion
	}

	internal struct AddNotifyParticipantStatusChangedOptionsInternal : ISettable<AddNotifyParticipantStatusChangedOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;
		#endregion

		#region Methods

		public void Set(ref AddNotifyParticipantStatusChangedOptions other)
		{
			// Clearing first means a second Set on the same struct hands its earlier pointers to
			// Helper.Dispose rather than overwriting them.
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
