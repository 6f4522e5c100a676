/*
 * Routes query-file completions to managed code: Instance creates one delegate on first use and
 * caches it statically, and ReceiveQueryFileComplete converts the data and runs the matching
 * callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnQueryFileCompleteCallbackInternalImplementation
	{
		private static OnQueryFileCompleteCallbackInternal s_Delegate;
		public static OnQueryFileCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryFileCompleteCallbackInternal(ReceiveQueryFileComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryFileCompleteCallbackInternal))]
		public static void ReceiveQueryFileComplete(ref QueryFileCallbackInfoInternal data)
		{
			// Fetched and removed together, so the callback runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnQueryFileCompleteCallback callback, out QueryFileCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
