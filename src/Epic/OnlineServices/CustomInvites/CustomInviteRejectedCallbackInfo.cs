using System.Runtime.InteropServices;

namespace Epic.OnlineServices.CustomInvites
{
	/// <summary>
	/// Output parameters for the notification sent when a custom invite has been rejected.
	/// </summary>
	public struct CustomInviteRejectedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;
		private ProductUserId m_LocalUserId;
		private ProductUserId m_TargetUserId;
		private Utf8String m_CustomInviteId;
		private Utf8String m_Payload;

		/// <summary>
		/// Context that was passed into AddNotifyCustomInviteRejected.
		/// </summary>
		public object ClientData { get => m_ClientData; set => m_ClientData = value; }

		/// <summary>
		/// The local user id.
		/// </summary>
		public ProductUserId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// The target user id.
		/// </summary>
		public ProductUserId TargetUserId { get => m_TargetUserId; set => m_TargetUserId = value; }

		/// <summary>
		/// The id of the rejected custom invite.
		/// </summary>
		public Utf8String CustomInviteId { get => m_CustomInviteId; set => m_CustomInviteId = value; }

		/// <summary>
		/// The custom payload string of the invite.
		/// </summary>
		public Utf8String Payload { get => m_Payload; set => m_Payload = value; }

		public object GetClientData() => ClientData;

		/// <summary>
		/// This notification carries no result code, so null is returned rather than a Result
		/// value.
		/// </summary>
		public Result? GetResultCode() => null;
	}

	/// <summary>
	/// There is no result code field, so the layout starts directly with the client data pointer,
	/// matching the native notification struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct CustomInviteRejectedCallbackInfoInternal : ICallbackInfoInternal, IGettable<CustomInviteRejectedCallbackInfo>
	{
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_TargetUserId;
		private System.IntPtr m_CustomInviteId;
		private System.IntPtr m_Payload;

		public System.IntPtr ClientDataAddress => m_ClientData;

		public void Get(out CustomInviteRejectedCallbackInfo output)
		{
			// The strings are copied into managed Utf8String values. A null pointer gives a null
			// string, which is not the same as an empty one.
			output = new CustomInviteRejectedCallbackInfo();
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			Helper.Get<ProductUserId>(m_TargetUserId, out ProductUserId? outputTargetUserId);
			output.TargetUserId = outputTargetUserId;
			// The invite id and the payload are copied here, so they stay valid after the callback
			// returns.
			Helper.Get(m_CustomInviteId, out Utf8String? outputCustomInviteId);
			output.CustomInviteId = outputCustomInviteId;
			Helper.Get(m_Payload, out Utf8String? outputPayload);
			output.Payload = outputPayload;
		}
	}
}
