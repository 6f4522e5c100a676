/*
 * Delivers the outcome of deleting persisted auth. The native struct arrives holding a result code
 * and a clientData handle, and Get turns that handle back into the managed clientData object
 * beside the code.
 */
namespace Epic.OnlineServices.Auth
{
	public struct DeletePersistentAuthCallbackInfo : ICallbackInfo
	{
		private Result resultCode;
		private object clientData;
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

		public object GetClientData()
		{
			return this.ClientData;
		}

		/// <summary>
		/// Wrapped in a nullable so code handling many callback kinds can tell this one, which
		/// always carries a code, from LoginStatusChangedCallbackInfo, which returns null.
		/// </summary>
		public Result? GetResultCode()
		{
			return this.ResultCode;
		}
	}

	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct DeletePersistentAuthCallbackInfoInternal : ICallbackInfoInternal, IGettable<DeletePersistentAuthCallbackInfo>
	{
		private Result resultCode;
		/// <summary>
		/// An opaque handle, not the object itself; only Helper.Get in the Get method below turns
		/// it back into clientData.
		/// </summary>
		private System.IntPtr clientDataHandle;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return this.clientDataHandle;
			}
		}

		public void Get(out DeletePersistentAuthCallbackInfo other)
		{
			other = default(DeletePersistentAuthCallbackInfo);

			other.ResultCode = this.resultCode;
			Helper.Get(this.clientDataHandle, out object clientData);
			other.ClientData = clientData;
		}
	}
}
