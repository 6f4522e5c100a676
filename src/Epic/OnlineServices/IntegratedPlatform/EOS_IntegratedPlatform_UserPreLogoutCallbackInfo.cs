/*
 * Turns a native pre-logout notice into the managed info given to an OnUserPreLogoutCallback.
 * HandlePreLogout passes that callback's returned action back to native code. The internal struct
 * holds five pointers in native order, and Get converts client data, the two identifiers and the
 * two account ids through Helper.Get. Unlike the login-status info, it carries no status values,
 * and it reports no result code.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Output parameters for the <see cref="OnUserPreLogoutCallback" /> function.
	/// </summary>
	public struct UserPreLogoutCallbackInfo : ICallbackInfo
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

		public object GetClientData() { return ClientData; }
		/// <summary>
		/// Null because the pre-logout notice has no result field; the decision goes back to native
		/// code as the handler's return value instead.
		/// </summary>
		public Result? GetResultCode() { return null; }
	}

	/// <summary>
	/// The layout must match the native structure that HandlePreLogout receives by reference, since
	/// fields are read at their sequential offsets.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 4)]
	internal struct UserPreLogoutCallbackInfoInternal : ICallbackInfoInternal, IGettable<UserPreLogoutCallbackInfo>
	{
		private IntPtr m_ClientData;
		private IntPtr m_FirstIdentifier;
		private IntPtr m_SecondIdentifier;
		private IntPtr m_AccountId;
		private IntPtr m_ProductUser;

		public IntPtr GetClientDataPointer
		{
			get { return m_ClientData; }
		}

		public void Get(out UserPreLogoutCallbackInfo output)
		{
			output = default(UserPreLogoutCallbackInfo);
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
		}
	}
}
