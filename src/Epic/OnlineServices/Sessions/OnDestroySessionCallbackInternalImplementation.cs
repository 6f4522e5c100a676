/*
 * Routes native destroy-session completions to the managed OnDestroySessionCallback. On first
 * read, Instance creates a delegate over ProcessCallback and caches it, so later reads return that
 * same object, which the static field keeps reachable.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnDestroySessionCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnDestroySessionCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnDestroySessionCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnDestroySessionCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.DestroySessionCallbackInfoInternal data)
		{
			// TryGetAndRemoveCallback supplies both the callback and its converted info; when it
			// returns false, nothing is invoked.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.DestroySessionCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnDestroySessionCallback, global::Epic.OnlineServices.Sessions.DestroySessionCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
