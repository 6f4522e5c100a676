/*
 * Delivers the result of linking an account. The native struct carries the result code, the
 * clientData handle and three pointers. Get converts each pointer into its managed type in the
 * same order as the fields. PinGrantInfo is nullable, and is converted from a nested internal
 * struct rather than from an id handle.
 */
namespace Epic.OnlineServices.Auth
{
	public struct LinkAccountCallbackInfo : ICallbackInfo
	{
		private Result resultCode;
		private object clientData;
		private EpicAccountId localUserId;
		/// <summary>
		/// Nullable because it comes from a pointer to a nested struct that the native result may
		/// leave zero.
		/// </summary>
		private PinGrantInfo? pinGrantInfo;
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
	/// Sequential layout: resultCode and clientDataHandle come first, and the order of the
	/// remaining pointers must match what native code writes.
	/// </summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LinkAccountCallbackInfoInternal : ICallbackInfoInternal, IGettable<LinkAccountCallbackInfo>
	{
		private Result resultCode;
		private System.IntPtr clientDataHandle;
		private System.IntPtr localUserId;
		private System.IntPtr pinGrantInfo;
		private System.IntPtr selectedAccountId;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return this.clientDataHandle;
			}
		}

		public void Get(out LinkAccountCallbackInfo other)
		{
			// Starting from default means any field the conversions below do not set keeps its
			// zero or null value.
			other = default(LinkAccountCallbackInfo);

			other.ResultCode = this.resultCode;
			Helper.Get(this.clientDataHandle, out object clientData);
			other.ClientData = clientData;
			Helper.Get<EpicAccountId>(this.localUserId, out EpicAccountId localUserIdValue);
			other.LocalUserId = localUserIdValue;
			// Converts through PinGrantInfoInternal, unlike the two account ids, which are wrapped
			// directly as EpicAccountId.
			Helper.Get<PinGrantInfoInternal, PinGrantInfo>(this.pinGrantInfo, out PinGrantInfo? pinGrantInfoValue);
			other.PinGrantInfo = pinGrantInfoValue;
			Helper.Get<EpicAccountId>(this.selectedAccountId, out EpicAccountId selectedAccountIdValue);
			other.SelectedAccountId = selectedAccountIdValue;
		}
	}
}
