/*
 * Routes query-file-list completions to managed code: Instance creates one delegate on first use
 * and caches it statically, and ReceiveQueryFileListComplete converts the data and runs the
 * matching callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnQueryFileListCompleteCallbackInternalImplementation
	{
		private static OnQueryFileListCompleteCallbackInternal s_Delegate;
		public static OnQueryFileListCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryFileListCompleteCallbackInternal(ReceiveQueryFileListComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryFileListCompleteCallbackInternal))]
		public static void ReceiveQueryFileListComplete(ref QueryFileListCallbackInfoInternal data)
		{
			// The callback is removed as it is fetched, so it runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnQueryFileListCompleteCallback callback, out QueryFileListCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
