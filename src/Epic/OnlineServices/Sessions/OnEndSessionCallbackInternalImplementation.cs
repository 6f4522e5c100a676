/*
 * Routes native end-session completions to the managed OnEndSessionCallback. Instance builds the
 * ProcessCallback delegate once, stores it in s_Delegate and returns that cached object on every
 * later read.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnEndSessionCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnEndSessionCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnEndSessionCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = ProcessCallback;
				}
				return s_Delegate;
			}
		}

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnEndSessionCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.EndSessionCallbackInfoInternal data)
		{
			// The user callback runs only when TryGetAndRemoveCallback resolves it along with the
			// converted EndSessionCallbackInfo.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.EndSessionCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnEndSessionCallback, global::Epic.OnlineServices.Sessions.EndSessionCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
