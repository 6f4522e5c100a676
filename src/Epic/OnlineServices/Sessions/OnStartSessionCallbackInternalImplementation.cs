/*
 * Routes native start-session completions to the managed OnStartSessionCallback. Instance creates
 * the ProcessCallback delegate on first access and reuses the cached object afterwards.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnStartSessionCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnStartSessionCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnStartSessionCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnStartSessionCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.StartSessionCallbackInfoInternal data)
		{
			// TryGetAndRemoveCallback converts data and finds the callback; if the lookup fails,
			// the method returns without invoking anything.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.StartSessionCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnStartSessionCallback, global::Epic.OnlineServices.Sessions.StartSessionCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
