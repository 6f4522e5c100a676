/*
 * Routes write-file completions to managed code: Instance creates one delegate on first use and
 * caches it statically, and ReceiveWriteFileComplete converts the data and runs the matching
 * callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnWriteFileCompleteCallbackInternalImplementation
	{
		private static OnWriteFileCompleteCallbackInternal s_Delegate;
		public static OnWriteFileCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnWriteFileCompleteCallbackInternal(ReceiveWriteFileComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnWriteFileCompleteCallbackInternal))]
		public static void ReceiveWriteFileComplete(ref WriteFileCallbackInfoInternal data)
		{
			// Fetched and removed together, so the callback runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnWriteFileCompleteCallback callback, out WriteFileCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
