/*
 * Routes native update-session completions to the managed OnUpdateSessionCallback. Instance builds
 * the ProcessCallback delegate once and caches it, and the static field keeps it reachable.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnUpdateSessionCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnUpdateSessionCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnUpdateSessionCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnUpdateSessionCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.UpdateSessionCallbackInfoInternal data)
		{
			// Lookup and conversion both go through TryGetAndRemoveCallback, and a false result
			// leaves the callback uncalled.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.UpdateSessionCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnUpdateSessionCallback, global::Epic.OnlineServices.Sessions.UpdateSessionCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
