using System;

namespace Epic.OnlineServices.RTC
{
	public struct BlockParticipantOptions
	{
		#region Properties

		/// <summary>
		/// The local user's ProductUserId.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The name of the room.
		/// </summary>
		public Utf8String RoomName { get; set; }

		/// <summary>
		/// The ProductUserId of the participant to block or allow.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }

		/// <summary>
		/// Block the participant (true) or allow them (false).
		/// </summary>
		public bool IsBlocked { get; set; }
		#endregion
	}

	/// <summary>
	/// Native layout for a block or allow request; the flag is sent as an int.
	/// </summary>
	internal struct BlockParticipantOptionsInternal : ISettable<BlockParticipantOptions>, System.IDisposable
	{
		#region Fields

		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private IntPtr m_TargetUserId;

		private int m_IsBlocked;
		#endregion

		#region Methods

		public void Set(ref BlockParticipantOptions other)
		{
			// Frees the ids and room name from a previous Set before they are replaced.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.RoomName, ref m_RoomName);
			Helper.Set(other.TargetUserId, ref m_TargetUserId);
			// Converts the bool to the native int form; this field needs no disposal.
			Helper.Set(other.IsBlocked, ref m_IsBlocked);
		}

		public void Dispose()
		{
			// Only pointer fields are released; the int flag owns no memory.
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_RoomName);
			Helper.Dispose(ref m_TargetUserId);
		}
		#endregion
	}
}
