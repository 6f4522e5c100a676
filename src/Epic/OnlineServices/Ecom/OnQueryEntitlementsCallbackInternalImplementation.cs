/*
 * Routes finished entitlement queries from native code back to managed code through one shared,
 * lazily built delegate.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryEntitlementsCallbackInternalImplementation
	{
		private static OnQueryEntitlementsCallbackInternal s_Delegate;
		public static OnQueryEntitlementsCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryEntitlementsCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		/// <summary>
		/// The attribute lets native code call this static method under ahead-of-time compiled Mono
		/// runtimes.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnQueryEntitlementsCallbackInternal))]
		public static void HandleCallback(ref QueryEntitlementsCallbackInfoInternal data)
		{
			OnQueryEntitlementsCallback callback;
			QueryEntitlementsCallbackInfo callbackInfo;
			// The user callback runs only when the lookup and conversion both succeed.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
