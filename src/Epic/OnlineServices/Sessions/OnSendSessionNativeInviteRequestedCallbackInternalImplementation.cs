/*
 * Routes native requests to send a session invite through the platform's own channel to the
 * managed OnSendSessionNativeInviteRequestedCallback. Instance builds one delegate over
 * ProcessCallback on first read and caches it in s_Delegate.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnSendSessionNativeInviteRequestedCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnSendSessionNativeInviteRequestedCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnSendSessionNativeInviteRequestedCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnSendSessionNativeInviteRequestedCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.SendSessionNativeInviteRequestedCallbackInfoInternal data)
		{
			// Like the other notifications, this uses TryGetCallback rather than
			// TryGetAndRemoveCallback; nothing is invoked when the lookup fails.
			if (Helper.TryGetCallback<global::Epic.OnlineServices.Sessions.SendSessionNativeInviteRequestedCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnSendSessionNativeInviteRequestedCallback, global::Epic.OnlineServices.Sessions.SendSessionNativeInviteRequestedCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
