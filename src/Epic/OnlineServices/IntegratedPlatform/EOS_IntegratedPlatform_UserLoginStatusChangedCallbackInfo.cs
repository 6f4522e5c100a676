/*
 * Turns a native login-status notification into the managed info given to an
 * OnUserLoginStatusChangedCallback. The internal struct mirrors the native layout: five pointers
 * followed by the previous and current status. HandleLoginStatusChanged receives it by reference.
 * Get then builds the public struct, converting client data, both identifiers and both account ids
 * through Helper.Get, while copying the two status values as they are. The public struct reports
 * no result code.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Output parameters for the <see cref="OnUserLoginStatusChangedCallback" /> Function.
	/// </summary>
	public struct UserLoginStatusChangedCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Context that was passed into the callback.
		/// </summary>
		private object m_ClientData;
		public object ClientData
		{
			readonly get { return m_ClientData; }
			set { m_ClientData = value; }
		}

		private Utf8String m_FirstIdentifier;
		public Utf8String FirstIdentifier
		{
			readonly get { return m_FirstIdentifier; }
			set { m_FirstIdentifier = value; }
		}

		private Utf8String m_SecondIdentifier;
		public Utf8String SecondIdentifier
		{
			readonly get { return m_SecondIdentifier; }
			set { m_SecondIdentifier = value; }
		}

		private EpicAccountId m_AccountId;
		public EpicAccountId AccountId
		{
			readonly get { return m_AccountId; }
			set { m_AccountId = value; }
		}

		private ProductUserId m_ProductUser;
		public ProductUserId ProductUser
		{
			readonly get { return m_ProductUser; }
			set { m_ProductUser = value; }
		}

		/// <summary>
		/// The account login status prior to the login status change.
		/// </summary>
		private LoginStatus m_PreviousStatus;
		public LoginStatus PreviousStatus
		{
			readonly get { return m_PreviousStatus; }
			set { m_PreviousStatus = value; }
		}

		/// <summary>
		/// The account login status after the login status change.
		/// </summary>
		private LoginStatus m_CurrentStatus;
		public LoginStatus CurrentStatus
		{
			readonly get { return m_CurrentStatus; }
			set { m_CurrentStatus = value; }
		}

		public object GetClientData() { return ClientData; }
		/// <summary>
		/// The notification has no result field, so code reading it through ICallbackInfo gets null
		/// here rather than a Result.
		/// </summary>
		public Result? GetResultCode() { return null; }
	}

	/// <summary>
	/// Field order and 4-byte packing must match the native structure, because it arrives by
	/// reference from native code and is read in place.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct UserLoginStatusChangedCallbackInfoInternal : ICallbackInfoInternal, IGettable<UserLoginStatusChangedCallbackInfo>
	{
		private IntPtr m_ClientData;
		private IntPtr m_FirstIdentifier;
		private IntPtr m_SecondIdentifier;
		private IntPtr m_AccountId;
		private IntPtr m_ProductUser;
		private LoginStatus m_PreviousStatus;
		private LoginStatus m_CurrentStatus;

		public IntPtr GetClientDataPointer
		{
			get { return m_ClientData; }
		}

		public void Get(out UserLoginStatusChangedCallbackInfo output)
		{
			output = default(UserLoginStatusChangedCallbackInfo);
			Helper.Get(m_ClientData, out object OutClientData);
			output.ClientData = OutClientData;
			Helper.Get(m_FirstIdentifier, out Utf8String OutFirstIdentifier);
			output.FirstIdentifier = OutFirstIdentifier;
			Helper.Get(m_SecondIdentifier, out Utf8String OutSecondIdentifier);
			output.SecondIdentifier = OutSecondIdentifier;
			Helper.Get<EpicAccountId>(m_AccountId, out EpicAccountId OutAccountId);
			output.AccountId = OutAccountId;
			Helper.Get<ProductUserId>(m_ProductUser, out ProductUserId OutProductUser);
			output.ProductUser = OutProductUser;
			// The two status values are plain enums, so they are copied without conversion, unlike
			// the pointer fields above.
			output.PreviousStatus = m_PreviousStatus;
			output.CurrentStatus = m_CurrentStatus;
		}
	}
}
