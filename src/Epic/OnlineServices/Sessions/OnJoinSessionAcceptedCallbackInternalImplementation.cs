/*
 * Routes native join-accepted notifications to the managed OnJoinSessionAcceptedCallback. Instance
 * lazily creates and caches one delegate over ProcessCallback, and the static field keeps that
 * delegate alive for as long as the type is loaded.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnJoinSessionAcceptedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnJoinSessionAcceptedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnJoinSessionAcceptedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnJoinSessionAcceptedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfoInternal data)
		{
			// This lookup uses TryGetCallback, not the TryGetAndRemoveCallback variant used by
			// completions such as JoinSession; a false result skips the call.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnJoinSessionAcceptedCallback, global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
