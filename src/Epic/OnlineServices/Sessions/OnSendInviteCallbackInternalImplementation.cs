/*
 * Routes native send-invite completions to the managed OnSendInviteCallback. Instance lazily
 * creates and caches a single ProcessCallback delegate, which s_Delegate keeps reachable.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnSendInviteCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnSendInviteCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnSendInviteCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnSendInviteCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.SendInviteCallbackInfoInternal data)
		{
			// The user callback runs only when TryGetAndRemoveCallback finds it and produces the
			// converted SendInviteCallbackInfo.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.SendInviteCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnSendInviteCallback, global::Epic.OnlineServices.Sessions.SendInviteCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
