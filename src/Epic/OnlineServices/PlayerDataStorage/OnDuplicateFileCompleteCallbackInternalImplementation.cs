/*
 * Routes duplicate-file completions to managed code: Instance creates one delegate on first use
 * and caches it statically, and ReceiveDuplicateFileComplete converts the data and runs the
 * matching callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnDuplicateFileCompleteCallbackInternalImplementation
	{
		private static OnDuplicateFileCompleteCallbackInternal s_Delegate;
		public static OnDuplicateFileCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnDuplicateFileCompleteCallbackInternal(ReceiveDuplicateFileComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDuplicateFileCompleteCallbackInternal))]
		public static void ReceiveDuplicateFileComplete(ref DuplicateFileCallbackInfoInternal data)
		{
			// The callback is removed as it is fetched, so it runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnDuplicateFileCompleteCallback callback, out DuplicateFileCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
