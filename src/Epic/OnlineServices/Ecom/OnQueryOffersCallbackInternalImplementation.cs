/*
 * Relays completion of an offer query from native code to the caller's managed callback through a
 * lazily cached delegate.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryOffersCallbackInternalImplementation
	{
		private static OnQueryOffersCallbackInternal s_Delegate;
		public static OnQueryOffersCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryOffersCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryOffersCallbackInternal))]
		public static void HandleCallback(ref QueryOffersCallbackInfoInternal data)
		{
			OnQueryOffersCallback callback;
			QueryOffersCallbackInfo callbackInfo;
			// The native struct is converted to QueryOffersCallbackInfo before the user callback
			// sees it, and if no callback is found, nothing is called.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
