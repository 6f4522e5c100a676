using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Output parameters for the <see cref="EcomInterface.QueryOwnershipToken" /> function.
	/// </summary>
	public struct QueryOwnershipTokenCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private EpicAccountId m_LocalUserId;
		private Utf8String m_OwnershipToken;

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
		/// The base64 encoded token containing user ownership information for the given set of catalog items.
		/// </summary>
		public Utf8String OwnershipToken { get => m_OwnershipToken; set => m_OwnershipToken = value; }

		public object GetClientData() => ClientData;

		public Result? GetResultCode() => ResultCode;
	}

	/// <summary>
	/// The field order must match the native callback struct: result, client data, user id, then
	/// token pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryOwnershipTokenCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryOwnershipTokenCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private IntPtr m_OwnershipToken;

		public IntPtr ClientDataAddress => m_ClientData;

		public void Get(out QueryOwnershipTokenCallbackInfo output)
		{
			output = new QueryOwnershipTokenCallbackInfo();
			output.ResultCode = m_ResultCode;
			// The client data is resolved from the registered pointer, not read from native
			// memory.
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			Helper.Get<EpicAccountId>(m_LocalUserId, out EpicAccountId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			// The token string is copied into a managed Utf8String, so it outlives the native
			// callback data. A null pointer gives a null token.
			Helper.Get(m_OwnershipToken, out Utf8String? outputOwnershipToken);
			output.OwnershipToken = outputOwnershipToken;
		}
	}
}
