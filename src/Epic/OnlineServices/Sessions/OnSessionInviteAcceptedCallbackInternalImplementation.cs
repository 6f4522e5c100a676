/*
 * Routes native invite-accepted notifications to the managed OnSessionInviteAcceptedCallback.
 * Instance lazily creates the ProcessCallback delegate and returns that same cached object on
 * every read.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnSessionInviteAcceptedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnSessionInviteAcceptedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnSessionInviteAcceptedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnSessionInviteAcceptedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.SessionInviteAcceptedCallbackInfoInternal data)
		{
			// The lookup is done with TryGetCallback, the notification variant, instead of
			// TryGetAndRemoveCallback; the callback is skipped when it returns false.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.SessionInviteAcceptedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnSessionInviteAcceptedCallback, global::Epic.OnlineServices.Sessions.SessionInviteAcceptedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
