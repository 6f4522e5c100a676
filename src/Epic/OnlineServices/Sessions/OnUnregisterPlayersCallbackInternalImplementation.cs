/*
 * Routes native unregister-players completions to the managed OnUnregisterPlayersCallback.
 * Instance lazily creates one delegate over ProcessCallback and keeps it in s_Delegate, so every
 * read returns the same object.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnUnregisterPlayersCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnUnregisterPlayersCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnUnregisterPlayersCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnUnregisterPlayersCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.UnregisterPlayersCallbackInfoInternal data)
		{
			// The user callback is invoked only when TryGetAndRemoveCallback yields both it and
			// the converted UnregisterPlayersCallbackInfo.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.UnregisterPlayersCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnUnregisterPlayersCallback, global::Epic.OnlineServices.Sessions.UnregisterPlayersCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
