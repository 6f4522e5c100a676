/*
 * Hands out one cached delegate for native checkout completion, and each native call converts its
 * data and runs the matching managed callback if one is found.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnCheckoutCallbackInternalImplementation
	{
		private static OnCheckoutCallbackInternal s_Delegate;
		public static OnCheckoutCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnCheckoutCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnCheckoutCallbackInternal))]
		public static void HandleCallback(ref CheckoutCallbackInfoInternal data)
		{
			OnCheckoutCallback callback;
			CheckoutCallbackInfo callbackInfo;
			// If the helper finds no callback for this data, the call ends without invoking
			// anything.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
