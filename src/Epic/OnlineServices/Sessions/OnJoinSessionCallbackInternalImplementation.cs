/*
 * Routes native join completions to the managed OnJoinSessionCallback. Instance creates the
 * ProcessCallback delegate on first access and hands back the cached object afterwards.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnJoinSessionCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnJoinSessionCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnJoinSessionCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnJoinSessionCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfoInternal data)
		{
			// The native data is converted and the matching callback fetched through
			// TryGetAndRemoveCallback, and the callback is invoked only if that succeeds.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnJoinSessionCallback, global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
