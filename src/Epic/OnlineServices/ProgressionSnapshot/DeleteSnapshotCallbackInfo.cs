/*
 * Managed result of an asynchronous snapshot deletion: the result code, the local product user id
 * and the client data object. DeleteSnapshotCallbackInfoInternal.Get fills it. ICallbackInfo
 * exposes the client data and the code.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct DeleteSnapshotCallbackInfo : ICallbackInfo
	{
		private Result resultCode;

		private ProductUserId localUserId;

		private object clientData;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly Result ResultCode()
		{
			return resultCode;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ResultCode(Result value)
		{
			resultCode = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly ProductUserId LocalUserId()
		{
			return localUserId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void LocalUserId(ProductUserId value)
		{
			localUserId = value;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public readonly object ClientData()
		{
			return clientData;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ClientData(object value)
		{
			clientData = value;
		}

		/// <summary>
		/// Forwards to the ClientData getter for ICallbackInfo.
		/// </summary>
		public object GetClientData()
		{
			return ClientData();
		}

		/// <summary>
		/// Unlike the presence notification info, this wraps the stored Result in a nullable, so
		/// the interface always yields a value.
		/// </summary>
		public Result? GetResultCode()
		{
			return this.ResultCode();
		}
	}
}
