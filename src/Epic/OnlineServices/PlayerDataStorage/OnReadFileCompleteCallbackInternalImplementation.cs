/*
 * Routes read-file completions to managed code: Instance creates one delegate on first use and
 * caches it statically, and ReceiveReadFileComplete converts the data and runs the matching
 * callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnReadFileCompleteCallbackInternalImplementation
	{
		private static OnReadFileCompleteCallbackInternal s_Delegate;
		public static OnReadFileCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnReadFileCompleteCallbackInternal(ReceiveReadFileComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnReadFileCompleteCallbackInternal))]
		public static void ReceiveReadFileComplete(ref ReadFileCallbackInfoInternal data)
		{
			// Fetched and removed together, so it runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnReadFileCompleteCallback callback, out ReadFileCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
