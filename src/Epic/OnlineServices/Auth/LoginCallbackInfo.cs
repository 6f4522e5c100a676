/*
 * Delivers the outcome of a login attempt. The native struct holds a result code, the clientData
 * handle and five pointers. Get converts them in field order: the two account ids and the
 * continuance token are wrapped directly, and the pin-grant and feature-restriction pointers are
 * converted through their internal structs into nullable values. GetResultCode always returns a
 * code, so generic callback handling can treat this as a completed operation.
 */
namespace Epic.OnlineServices.Auth
{
	public struct LoginCallbackInfo : ICallbackInfo
	{
		private Result resultCode;
		private object clientData;
		private EpicAccountId localUserId;
		/// <summary>
		/// Nullable because it is converted from a nested-struct pointer, which may be zero when
		/// the login result carries no pin grant.
		/// </summary>
		private PinGrantInfo? pinGrantInfo;
		/// <summary>
		/// A handle type rather than a nullable struct, so it can be handed straight to
		/// LinkAccountOptions.ContinuanceToken without conversion.
		/// </summary>
		private ContinuanceToken continuanceToken;
		private AccountFeatureRestrictedInfo? accountFeatureRestrictedInfo;
		private EpicAccountId selectedAccountId;
		public Result ResultCode
		{
			readonly get
			{
				return this.resultCode;
			}

			set
			{
				this.resultCode = value;
			}
		}

		public object ClientData
		{
			readonly get
			{
				return this.clientData;
			}

			set
			{
				this.clientData = value;
			}
		}

		public EpicAccountId LocalUserId
		{
			readonly get
			{
				return this.localUserId;
			}

			set
			{
				this.localUserId = value;
			}
		}

		public PinGrantInfo? PinGrantInfo
		{
			readonly get
			{
				return this.pinGrantInfo;
			}

			set
			{
				this.pinGrantInfo = value;
			}
		}

		public ContinuanceToken ContinuanceToken
		{
			readonly get
			{
				return this.continuanceToken;
			}

			set
			{
				this.continuanceToken = value;
			}
		}

		public AccountFeatureRestrictedInfo? AccountFeatureRestrictedInfo
		{
			readonly get
			{
				return this.accountFeatureRestrictedInfo;
			}

			set
			{
				this.accountFeatureRestrictedInfo = value;
			}
		}

		public EpicAccountId SelectedAccountId
		{
			readonly get
			{
				return this.selectedAccountId;
			}

			set
			{
				this.selectedAccountId = value;
			}
		}

		public object GetClientData()
		{
			return this.ClientData;
		}

		public Result? GetResultCode()
		{
			return this.ResultCode;
		}
	}

	/// <summary>
	/// Field order must match the native struct exactly; resultCode comes first, then the
	/// clientData handle, then the five pointers in the order Get reads them.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LoginCallbackInfoInternal : ICallbackInfoInternal, IGettable<LoginCallbackInfo>
	{
		private Result resultCode;
		private System.IntPtr clientDataHandle;
		private System.IntPtr localUserId;
		private System.IntPtr pinGrantInfo;
		private System.IntPtr continuanceToken;
		private System.IntPtr accountFeatureRestrictedInfo;
		private System.IntPtr selectedAccountId;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return this.clientDataHandle;
			}
		}

		public void Get(out LoginCallbackInfo other)
		{
			// Fields default first, so a pointer that Helper.Get does not convert leaves its
			// property at the default value.
			other = default(LoginCallbackInfo);

			other.ResultCode = this.resultCode;
			Helper.Get(this.clientDataHandle, out object clientData);
			other.ClientData = clientData;
			Helper.Get<EpicAccountId>(this.localUserId, out EpicAccountId localUserIdValue);
			other.LocalUserId = localUserIdValue;
			Helper.Get<PinGrantInfoInternal, PinGrantInfo>(this.pinGrantInfo, out PinGrantInfo? pinGrantInfoValue);
			other.PinGrantInfo = pinGrantInfoValue;
			// Wrapped the same way as the account ids, not through an internal struct, because a
			// continuance token is itself a handle type.
			Helper.Get<ContinuanceToken>(this.continuanceToken, out ContinuanceToken continuanceTokenValue);
			other.ContinuanceToken = continuanceTokenValue;
			// Converted through AccountFeatureRestrictedInfoInternal, in the same way as the pin
			// grant above.
			Helper.Get<AccountFeatureRestrictedInfoInternal, AccountFeatureRestrictedInfo>(this.accountFeatureRestrictedInfo, out AccountFeatureRestrictedInfo? accountFeatureRestrictedInfoValue);
			other.AccountFeatureRestrictedInfo = accountFeatureRestrictedInfoValue;
			Helper.Get<EpicAccountId>(this.selectedAccountId, out EpicAccountId selectedAccountIdValue);
			other.SelectedAccountId = selectedAccountIdValue;
		}
	}
}
