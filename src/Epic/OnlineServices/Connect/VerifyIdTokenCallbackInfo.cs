using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Output parameters for the <see cref="ConnectInterface.VerifyIdToken" /> function.
	/// </summary>
	public struct VerifyIdTokenCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// The <see cref="Result" /> code for the operation.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into <see cref="ConnectInterface.VerifyIdToken" />.
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The Product User ID the token belongs to.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Whether the token is valid.
		/// </summary>
		public bool IsValid { get; set; }

		/// <summary>
		/// Type of external account.
		/// </summary>
		public ExternalAccountType AccountIdType { get; set; }

		/// <summary>
		/// Application ID from the token.
		/// </summary>
		public Utf8String AppId { get; set; }

		/// <summary>
		/// Client ID from the token.
		/// </summary>
		public Utf8String ClientId { get; set; }

		/// <summary>
		/// Issuer of the token.
		/// </summary>
		public Utf8String Issuer { get; set; }

		/// <summary>
		/// Subject of the token.
		/// </summary>
		public Utf8String Subject { get; set; }

		/// <summary>
		/// Audience of the token.
		/// </summary>
		public Utf8String Audience { get; set; }

		/// <summary>
		/// Realm of the token.
		/// </summary>
		public Utf8String Realm { get; set; }

		/// <summary>
		/// External account ID from the token.
		/// </summary>
		public Utf8String ExternalAccountId { get; set; }

		public object GetClientData() { return ClientData; }
		public Result? GetResultCode() { return ResultCode; }
	}

	/// <summary>
	/// Eleven fields after the result code must keep this exact order and packing to line up with
	/// the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct VerifyIdTokenCallbackInfoInternal : ICallbackInfoInternal, IGettable<VerifyIdTokenCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		/// <summary>
		/// Held as an int because the native boolean is 4 bytes; it is converted to bool in Get.
		/// </summary>
		private int m_IsValid;
		private ExternalAccountType m_AccountIdType;
		private IntPtr m_AppId;
		private IntPtr m_ClientId;
		private IntPtr m_Issuer;
		private IntPtr m_Subject;
		private IntPtr m_Audience;
		private IntPtr m_Realm;
		private IntPtr m_ExternalAccountId;
		public IntPtr ClientDataHandle { get { return m_ClientData; } }

		/// <summary>
		/// Every string is copied into managed memory here, because the native pointers are only
		/// valid during the callback.
		/// </summary>
		public void Get(out VerifyIdTokenCallbackInfo other)
		{
			other = new VerifyIdTokenCallbackInfo();
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
			bool isValid;
			// Any nonzero value is treated as true.
			Helper.Get(m_IsValid, out isValid);
			other.IsValid = isValid;
			// The enum is copied directly since it shares the native representation.
			other.AccountIdType = m_AccountIdType;
			Utf8String appId;
			Helper.Get(m_AppId, out appId);
			other.AppId = appId;
			Utf8String clientId;
			Helper.Get(m_ClientId, out clientId);
			other.ClientId = clientId;
			Utf8String issuer;
			Helper.Get(m_Issuer, out issuer);
			other.Issuer = issuer;
			Utf8String subject;
			Helper.Get(m_Subject, out subject);
			other.Subject = subject;
			Utf8String audience;
			Helper.Get(m_Audience, out audience);
			other.Audience = audience;
			Utf8String realm;
			Helper.Get(m_Realm, out realm);
			other.Realm = realm;
			Utf8String externalAccountId;
			Helper.Get(m_ExternalAccountId, out externalAccountId);
			other.ExternalAccountId = externalAccountId;
		}
	}
}
