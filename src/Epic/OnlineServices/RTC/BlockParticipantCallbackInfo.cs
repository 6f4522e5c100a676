using System;

namespace Epic.OnlineServices.RTC
{
	public struct BlockParticipantCallbackInfo : ICallbackInfo
	{
		#region Properties

		/// <summary>
		/// The ResultCode for the operation.
		/// EOS_Success is returned if the request was successfully initiated; any other value indicates an error.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into BlockParticipant
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The ProductUserId of the local user
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The name of the room the user belongs to
		/// </summary>
		public Utf8String RoomName { get; set; }

		/// <summary>
		/// The ProductUserId of the user to block or allow.
		/// </summary>
		public ProductUserId TargetUserId { get; set; }

		/// <summary>
		/// Whether the participant was blocked (true) or allowed (false).
		/// </summary>
		public bool IsBlocked { get; set; }
		#endregion

		#region Methods

		public Result? GetResultCode()
		{
			return ResultCode;
		}

		public object GetClientData()
		{
			return ClientData;
		}
		#endregion
	}

	/// <summary>
	/// Native callback layout for a block or allow result; the flag arrives as an int, not a bool.
	/// </summary>
	internal struct BlockParticipantCallbackInfoInternal : ICallbackInfoInternal, IGettable<BlockParticipantCallbackInfo>
	{
		#region Fields

		private Result m_ResultCode;

		/// <summary>
		/// Pointer to the managed context that was registered when the request was made.
		/// </summary>
		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_RoomName;

		private IntPtr m_TargetUserId;

		/// <summary>
		/// Native boolean stored as a 32-bit int; nonzero is read as blocked.
		/// </summary>
		private int m_IsBlocked;
		#endregion

		#region Methods

		/// <summary>
		/// Copies all fields during the callback, because the native ids and room name are only
		/// valid for the call.
		/// </summary>
		public void Get(out BlockParticipantCallbackInfo output)
		{
			output = default(BlockParticipantCallbackInfo);
			output.ResultCode = m_ResultCode;

			object ClientDataExternal;
			Helper.Get(m_ClientData, out ClientDataExternal);
			output.ClientData = ClientDataExternal;

			ProductUserId LocalUserIdExternal;
			Helper.Get(m_LocalUserId, out LocalUserIdExternal);
			output.LocalUserId = LocalUserIdExternal;

			Utf8String RoomNameExternal;
			Helper.Get(m_RoomName, out RoomNameExternal);
			output.RoomName = RoomNameExternal;

			ProductUserId TargetUserIdExternal;
			Helper.Get(m_TargetUserId, out TargetUserIdExternal);
			output.TargetUserId = TargetUserIdExternal;

			bool IsBlockedExternal;
			// Converts the native int flag to a bool for the managed caller.
			Helper.Get(m_IsBlocked, out IsBlockedExternal);
			output.IsBlocked = IsBlockedExternal;
		}

		/// <summary>
		/// Used to find and remove the delegate registered for this request.
		/// </summary>
		public IntPtr ClientDataPointer => m_ClientData;
		#endregion
	}
}
