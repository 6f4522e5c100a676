/*
 * Managed result of an asynchronous snapshot submission: the result code, the snapshot id and the
 * client data object. SubmitSnapshotCallbackInfoInternal.Get fills it. ICallbackInfo exposes the
 * client data and the code.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct SubmitSnapshotCallbackInfo : ICallbackInfo
	{
		private Result resultCode;

		private uint snapshotId;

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
		public readonly uint SnapshotId()
		{
			return snapshotId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SnapshotId(uint value)
		{
			snapshotId = value;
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
		/// Forwards to the ClientData getter to satisfy ICallbackInfo.
		/// </summary>
		public object GetClientData()
		{
			return ClientData();
		}

		/// <summary>
		/// Returns the stored Result wrapped in a nullable, so the interface always has a code for
		/// this completion.
		/// </summary>
		public Result? GetResultCode()
		{
			return this.ResultCode();
		}
	}
}
