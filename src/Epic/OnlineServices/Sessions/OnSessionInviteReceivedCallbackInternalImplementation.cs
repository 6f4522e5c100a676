/*
 * Routes native invite-received notifications to the managed OnSessionInviteReceivedCallback.
 * Instance creates one delegate over ProcessCallback on first use, and the static field keeps it
 * alive afterwards.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnSessionInviteReceivedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnSessionInviteReceivedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnSessionInviteReceivedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnSessionInviteReceivedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.SessionInviteReceivedCallbackInfoInternal data)
		{
			// Uses TryGetCallback, like the other notification handlers here, rather than the
			// remove variant used for completions; no match means no call.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.SessionInviteReceivedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnSessionInviteReceivedCallback, global::Epic.OnlineServices.Sessions.SessionInviteReceivedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
