using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct QueryActivePlayerSanctionsCallbackInfo : ICallbackInfo
	{
		#region Properties

		/// <summary>
		/// If the operation succeeded, then this structure is being referenced by the caller is considered valid and can be copied
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into QueryActivePlayerSanctions
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The Product User ID of the local user who queried for their sanctions
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The Product User ID of the user who is to be queried
		/// </summary>
		public ProductUserId TargetUserId { get; set; }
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
	/// Native callback layout for a sanction query result; both user ids are rebuilt from handles
	/// at callback time.
	/// </summary>
	internal struct QueryActivePlayerSanctionsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryActivePlayerSanctionsCallbackInfo>
	{
		#region Fields

		private Result m_ResultCode;

		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_TargetUserId;
		#endregion

		#region Methods

		/// <summary>
		/// Copies every field out during the callback, because the native struct is only valid for
		/// the length of the call.
		/// </summary>
		public void Get(out QueryActivePlayerSanctionsCallbackInfo output)
		{
			output = default(QueryActivePlayerSanctionsCallbackInfo);
			output.ResultCode = m_ResultCode;

			object ClientDataExternal;
			Helper.Get(m_ClientData, out ClientDataExternal);
			output.ClientData = ClientDataExternal;

			ProductUserId LocalUserIdExternal;
			Helper.Get(m_LocalUserId, out LocalUserIdExternal);
			output.LocalUserId = LocalUserIdExternal;

			ProductUserId TargetUserIdExternal;
			Helper.Get(m_TargetUserId, out TargetUserIdExternal);
			output.TargetUserId = TargetUserIdExternal;
		}

		/// <summary>
		/// Lets callback dispatch match this result to the delegate registered under the same
		/// pointer.
		/// </summary>
		public IntPtr ClientDataPointer => m_ClientData;
		#endregion
	}
}
