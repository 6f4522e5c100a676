using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Output parameters for the <see cref="EcomInterface.QueryOwnership" /> function.
	/// </summary>
	public struct QueryOwnershipCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private EpicAccountId m_LocalUserId;
		private ItemOwnership[] m_Ownerships;

		/// <summary>
		/// Result code for the operation. <see cref="Result.Success" /> is returned if the ownership information was retrieved successfully from the EOS backend service.
		/// </summary>
		public Result ResultCode { get => m_ResultCode; set => m_ResultCode = value; }

		/// <summary>
		/// This is the context object that was passed in when the request was made, handed back
		/// unchanged.
		/// </summary>
		public object ClientData { get => m_ClientData; set => m_ClientData = value; }

		/// <summary>
		/// Epic Account Id of the local user who owns the items.
		/// </summary>
		public EpicAccountId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// Array of ItemOwnership information.
		/// </summary>
		public ItemOwnership[] Ownerships { get => m_Ownerships; set => m_Ownerships = value; }

		public object GetClientData() => ClientData;

		public Result? GetResultCode() => ResultCode;
	}

	/// <summary>
	/// The field order must match the native struct: result, client data, user id, ownership array,
	/// then count.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryOwnershipCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryOwnershipCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private IntPtr m_Ownerships;
		private uint m_OwnershipsCount;

		public IntPtr ClientDataAddress => m_ClientData;

		public void Get(out QueryOwnershipCallbackInfo output)
		{
			output = new QueryOwnershipCallbackInfo();
			output.ResultCode = m_ResultCode;
			// The client data is resolved from the registered pointer, not read from native
			// memory.
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			Helper.Get<EpicAccountId>(m_LocalUserId, out EpicAccountId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			// Exactly m_OwnershipsCount elements are read and converted into managed ItemOwnership
			// values.
			Helper.Get<ItemOwnershipInternal, ItemOwnership>(m_Ownerships, out ItemOwnership[]? outputOwnerships, m_OwnershipsCount, false);
			output.Ownerships = outputOwnerships;
		}
	}
}
