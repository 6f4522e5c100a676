using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Output parameters for the <see cref="EcomInterface.QueryOwnershipBySandboxIds" /> function.
	/// </summary>
	public struct QueryOwnershipBySandboxIdsCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		/// <summary>
		/// These fields are nullable, so a failed query can leave the user id and the ownerships
		/// empty.
		/// </summary>
		private object? m_ClientData;
		private EpicAccountId? m_LocalUserId;
		private SandboxIdItemOwnership[]? m_Ownerships;

		/// <summary>
		/// Result code for the operation. <see cref="Result.Success" /> is returned if the ownership information was retrieved successfully from the EOS backend service.
		/// </summary>
		public Result ResultCode { get => m_ResultCode; set => m_ResultCode = value; }

		/// <summary>
		/// This is the context object that was passed in when the request was made, handed back
		/// unchanged.
		/// </summary>
		public object? ClientData { get => m_ClientData; set => m_ClientData = value; }

		/// <summary>
		/// EpicAccountId of the local user who owns the items
		/// </summary>
		public EpicAccountId? LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// Array of SandboxIdItemOwnerships
		/// </summary>
		public SandboxIdItemOwnership[]? Ownerships { get => m_Ownerships; set => m_Ownerships = value; }

		public object? GetClientData() => ClientData;

		public Result? GetResultCode() => ResultCode;
	}

	/// <summary>
	/// In the native struct, the array pointer comes before its count. The order here must match.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryOwnershipBySandboxIdsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryOwnershipBySandboxIdsCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private IntPtr m_Ownerships;
		private uint m_OwnershipsCount;

		public IntPtr ClientDataAddress => m_ClientData;

		public void Get(out QueryOwnershipBySandboxIdsCallbackInfo output)
		{
			output = new QueryOwnershipBySandboxIdsCallbackInfo();
			output.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			Helper.Get<EpicAccountId>(m_LocalUserId, out EpicAccountId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			// Each native element is converted through SandboxIdItemOwnershipInternal, reading
			// exactly m_OwnershipsCount entries. A count of zero gives an empty or null array.
			Helper.Get<SandboxIdItemOwnershipInternal, SandboxIdItemOwnership>(m_Ownerships, out SandboxIdItemOwnership[]? outputOwnerships, m_OwnershipsCount, false);
			output.Ownerships = outputOwnerships;
		}
	}
}
