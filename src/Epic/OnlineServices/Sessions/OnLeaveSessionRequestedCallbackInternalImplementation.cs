/*
 * Routes native leave-session request notifications to the managed
 * OnLeaveSessionRequestedCallback. Instance lazily builds one delegate over ProcessCallback and
 * caches it in s_Delegate, so every read yields the same object.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnLeaveSessionRequestedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnLeaveSessionRequestedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnLeaveSessionRequestedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnLeaveSessionRequestedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfoInternal data)
		{
			// The lookup here is TryGetCallback, as in the other notification handlers, rather
			// than the remove variant used for completions; a false result means no call.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnLeaveSessionRequestedCallback, global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
