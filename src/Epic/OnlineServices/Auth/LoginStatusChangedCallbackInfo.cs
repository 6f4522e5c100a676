/*
 * Reports a login status change for one local account, carrying the previous and the current
 * status. The native struct has no result code, so GetResultCode returns null. Get converts only
 * the clientData handle and the account pointer and copies the two statuses by value.
 */
namespace Epic.OnlineServices.Auth
{
	public struct LoginStatusChangedCallbackInfo : ICallbackInfo
	{
		private object clientData;
		private EpicAccountId localUserId;
		private LoginStatus previousStatus;
		private LoginStatus currentStatus;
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

		public LoginStatus PreviousStatus
		{
			readonly get
			{
				return this.previousStatus;
			}

			set
			{
				this.previousStatus = value;
			}
		}

		public LoginStatus CurrentStatus
		{
			readonly get
			{
				return this.currentStatus;
			}

			set
			{
				this.currentStatus = value;
			}
		}

		public object GetClientData()
		{
			return this.ClientData;
		}

		/// <summary>
		/// Null tells generic callback handling that this is a notification rather than the
		/// completion of an operation.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LoginStatusChangedCallbackInfoInternal : ICallbackInfoInternal, IGettable<LoginStatusChangedCallbackInfo>
	{
		/// <summary>
		/// Unlike the other callback structs, the layout starts with the clientData handle because
		/// there is no resultCode field ahead of it.
		/// </summary>
		private System.IntPtr clientDataHandle;
		private System.IntPtr localUserId;
		private LoginStatus previousStatus;
		private LoginStatus currentStatus;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return this.clientDataHandle;
			}
		}

		/// <summary>
		/// Only clientDataHandle and localUserId need conversion; the two LoginStatus values are
		/// copied straight across.
		/// </summary>
		public void Get(out LoginStatusChangedCallbackInfo other)
		{
			other = default(LoginStatusChangedCallbackInfo);

			Helper.Get(this.clientDataHandle, out object clientData);
			other.ClientData = clientData;
			Helper.Get<EpicAccountId>(this.localUserId, out EpicAccountId localUserIdValue);
			other.LocalUserId = localUserIdValue;
			other.PreviousStatus = this.previousStatus;
			other.CurrentStatus = this.currentStatus;
		}
	}
}
