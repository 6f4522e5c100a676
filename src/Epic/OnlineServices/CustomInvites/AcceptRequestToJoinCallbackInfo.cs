using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Structure containing information for receiving a response from CustomInvitesInterface::AcceptRequestToJoin.
	/// </summary>
	public struct AcceptRequestToJoinCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Result code for the operation. <see cref="Result.Success" /> is returned when the operation has succeeded.
		/// </summary>
		private Result m_ResultCode;

		/// <summary>
		/// The context that was passed into CustomInvitesInterface::AcceptRequestToJoin.
		/// </summary>
		private object m_ClientData;

		/// <summary>
		/// The Product User ID of the local user who has accepted the request.
		/// </summary>
		private ProductUserId m_LocalUserId;

		/// <summary>
		/// The Product User ID of the remote user who has requested to join.
		/// </summary>
		private ProductUserId m_TargetUserId;

		/// <summary>
		/// Result code for the operation. <see cref="Result.Success" /> is returned when the operation has succeeded.
		/// </summary>
		public Result ResultCode { get => m_ResultCode; set => m_ResultCode = value; }

		/// <summary>
		/// The context that was passed into CustomInvitesInterface::AcceptRequestToJoin.
		/// </summary>
		public object ClientData { get => m_ClientData; set => m_ClientData = value; }

		/// <summary>
		/// The Product User ID of the local user who has accepted the request.
		/// </summary>
		public ProductUserId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// The Product User ID of the remote user who has requested to join.
		/// </summary>
		public ProductUserId TargetUserId { get => m_TargetUserId; set => m_TargetUserId = value; }

		public object GetClientData() => ClientData;

		public Result? GetResultCode() => ResultCode;
	}

	/// <summary>
	/// The field order must match the native callback struct, because the native side fills in
	/// these fields in this order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AcceptRequestToJoinCallbackInfoInternal : ICallbackInfoInternal, IGettable<AcceptRequestToJoinCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_TargetUserId;

		/// <summary>
		/// This exposes the raw client-data pointer so the callback can be routed before the rest
		/// of the struct is converted.
		/// </summary>
		public System.IntPtr ClientDataAddress => m_ClientData;

		public void Get(out AcceptRequestToJoinCallbackInfo output)
		{
			// Every field is converted from a native pointer into a managed value. Null pointers
			// come back as null ids or null client data.
			output = new AcceptRequestToJoinCallbackInfo();
			output.ResultCode = m_ResultCode;
			// The client data is looked up from the pointer that was registered when the call was
			// made, not read as native data.
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			// Both user ids are wrapped as ProductUserId handles around the native pointers.
			Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			Helper.Get<ProductUserId>(m_TargetUserId, out ProductUserId? outputTargetUserId);
			output.TargetUserId = outputTargetUserId;
		}
	}
}
