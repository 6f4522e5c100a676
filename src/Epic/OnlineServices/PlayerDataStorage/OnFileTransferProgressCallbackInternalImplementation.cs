/*
 * Routes progress reports to managed code: Instance creates one delegate on first use and caches
 * it statically, and ReceiveFileTransferProgress converts the data and runs the matching callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnFileTransferProgressCallbackInternalImplementation
	{
		private static OnFileTransferProgressCallbackInternal s_Delegate;

		public static OnFileTransferProgressCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnFileTransferProgressCallbackInternal(ReceiveFileTransferProgress);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnFileTransferProgressCallbackInternal))]
		public static void ReceiveFileTransferProgress(ref FileTransferProgressCallbackInfoInternal data)
		{
			// Fetched without removal, so the callback stays available for later reports.
			if (Helper.TryGetStructCallback(ref data, out OnFileTransferProgressCallback callback, out FileTransferProgressCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
