/*
 * Routes delete-file completions to managed code: Instance creates one delegate on first use and
 * caches it statically, and ReceiveDeleteFileComplete converts the data and runs the matching
 * callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnDeleteFileCompleteCallbackInternalImplementation
	{
		private static OnDeleteFileCompleteCallbackInternal s_Delegate;
		public static OnDeleteFileCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnDeleteFileCompleteCallbackInternal(ReceiveDeleteFileComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDeleteFileCompleteCallbackInternal))]
		public static void ReceiveDeleteFileComplete(ref DeleteFileCallbackInfoInternal data)
		{
			// Fetched and removed together, so the callback runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnDeleteFileCompleteCallback callback, out DeleteFileCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
