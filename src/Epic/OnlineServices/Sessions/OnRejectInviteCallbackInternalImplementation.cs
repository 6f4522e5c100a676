/*
 * Routes native reject-invite completions to the managed OnRejectInviteCallback. Instance creates
 * one delegate over ProcessCallback on first use and returns the cached object thereafter.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnRejectInviteCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnRejectInviteCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnRejectInviteCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnRejectInviteCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.RejectInviteCallbackInfoInternal data)
		{
			// Conversion and lookup both go through TryGetAndRemoveCallback, and a false result
			// skips the user callback.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.RejectInviteCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnRejectInviteCallback, global::Epic.OnlineServices.Sessions.RejectInviteCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
