using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Output parameters for the <see cref="EcomInterface.RedeemEntitlements" /> function.
	/// </summary>
	public struct RedeemEntitlementsCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// The three counts are reported separately by the native side. They are copied as they
		/// are, with no check that they add up.
		/// </summary>
		private Result m_ResultCode;
		private object m_ClientData;
		private EpicAccountId m_LocalUserId;
		private uint m_RedeemedEntitlementsCount;
		private uint m_PendingEntitlementsCount;
		private uint m_RejectedEntitlementsCount;

		/// <summary>
		/// Result code for the operation. <see cref="Result.Success" /> is returned when the operation has successfully started.
		/// </summary>
		public Result ResultCode { get => m_ResultCode; set => m_ResultCode = value; }

		/// <summary>
		/// This is the context object that was passed in when the request was made, handed back
		/// unchanged.
		/// </summary>
		public object ClientData { get => m_ClientData; set => m_ClientData = value; }

		/// <summary>
		/// The <see cref="EpicAccountId" /> of the user associated with this request
		/// </summary>
		public EpicAccountId LocalUserId { get => m_LocalUserId; set => m_LocalUserId = value; }

		/// <summary>
		/// The number of entitlements that were redeemed.
		/// </summary>
		public uint RedeemedEntitlementsCount { get => m_RedeemedEntitlementsCount; set => m_RedeemedEntitlementsCount = value; }

		/// <summary>
		/// The number of entitlements whose redemption is still pending.
		/// </summary>
		public uint PendingEntitlementsCount { get => m_PendingEntitlementsCount; set => m_PendingEntitlementsCount = value; }

		/// <summary>
		/// The number of entitlements that were rejected.
		/// </summary>
		public uint RejectedEntitlementsCount { get => m_RejectedEntitlementsCount; set => m_RejectedEntitlementsCount = value; }

		public object GetClientData() => ClientData;

		public Result? GetResultCode() => ResultCode;
	}

	/// <summary>
	/// The field order must match the native callback struct. The three uint counts come after the
	/// two pointers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RedeemEntitlementsCallbackInfoInternal : ICallbackInfoInternal, IGettable<RedeemEntitlementsCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		private uint m_RedeemedEntitlementsCount;
		private uint m_PendingEntitlementsCount;
		private uint m_RejectedEntitlementsCount;

		public IntPtr ClientDataAddress => m_ClientData;

		public void Get(out RedeemEntitlementsCallbackInfo output)
		{
			output = new RedeemEntitlementsCallbackInfo();
			output.ResultCode = m_ResultCode;
			// The client data is resolved from the registered pointer, not read from native
			// memory.
			Helper.Get(m_ClientData, out object? outputClientData);
			output.ClientData = outputClientData;
			Helper.Get<EpicAccountId>(m_LocalUserId, out EpicAccountId? outputLocalUserId);
			output.LocalUserId = outputLocalUserId;
			// The counts are plain values and are copied directly, with no conversion.
			output.RedeemedEntitlementsCount = m_RedeemedEntitlementsCount;
			output.PendingEntitlementsCount = m_PendingEntitlementsCount;
			output.RejectedEntitlementsCount = m_RejectedEntitlementsCount;
		}
	}
}
