/*
 * Routes native invite-rejected notifications to the managed OnSessionInviteRejectedCallback.
 * Instance lazily stores one ProcessCallback delegate in s_Delegate and hands back that cached
 * object on each read.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnSessionInviteRejectedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnSessionInviteRejectedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnSessionInviteRejectedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnSessionInviteRejectedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.SessionInviteRejectedCallbackInfoInternal data)
		{
			// TryGetCallback is used here, not TryGetAndRemoveCallback as in the completion
			// handlers; the user callback runs only when it returns true.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.SessionInviteRejectedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnSessionInviteRejectedCallback, global::Epic.OnlineServices.Sessions.SessionInviteRejectedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
