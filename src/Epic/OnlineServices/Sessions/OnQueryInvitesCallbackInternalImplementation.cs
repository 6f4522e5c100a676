/*
 * Routes native invite-query completions to the managed OnQueryInvitesCallback. Instance creates
 * the ProcessCallback delegate once and reuses it, and the static field keeps it reachable.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnQueryInvitesCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnQueryInvitesCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnQueryInvitesCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnQueryInvitesCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfoInternal data)
		{
			// Helper.TryGetAndRemoveCallback yields the callback and a QueryInvitesCallbackInfo
			// converted from data; without a match, the method returns silently.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnQueryInvitesCallback, global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
