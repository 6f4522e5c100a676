/*
 * Routes delete-cache completions to managed code: Instance creates one delegate on first use and
 * caches it statically, and ReceiveDeleteCacheComplete converts the data and runs the matching
 * callback.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	internal static class OnDeleteCacheCompleteCallbackInternalImplementation
	{
		private static OnDeleteCacheCompleteCallbackInternal s_Delegate;
		public static OnDeleteCacheCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnDeleteCacheCompleteCallbackInternal(ReceiveDeleteCacheComplete);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnDeleteCacheCompleteCallbackInternal))]
		public static void ReceiveDeleteCacheComplete(ref DeleteCacheCallbackInfoInternal data)
		{
			// The callback is removed as it is fetched, so it runs once.
			if (Helper.TryGetAndRemoveCallback(ref data, out OnDeleteCacheCompleteCallback callback, out DeleteCacheCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
