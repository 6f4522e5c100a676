/*
 * Routes native register-players completions to the managed OnRegisterPlayersCallback. Instance
 * lazily fills s_Delegate with a delegate over ProcessCallback and returns that same cached object
 * on each read.
 */
namespace Epic.OnlineServices.Sessions
{
	internal static class OnRegisterPlayersCallbackInternalImplementation
	{
		private static global::Epic.OnlineServices.Sessions.OnRegisterPlayersCallbackInternal s_Delegate;

		public static global::Epic.OnlineServices.Sessions.OnRegisterPlayersCallbackInternal Instance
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

		[global::Epic.OnlineServices.MonoPInvokeCallbackAttribute(typeof(global::Epic.OnlineServices.Sessions.OnRegisterPlayersCallbackInternal))]
		public static void ProcessCallback(ref global::Epic.OnlineServices.Sessions.RegisterPlayersCallbackInfoInternal data)
		{
			// The callback is invoked only after TryGetAndRemoveCallback resolves it along with
			// RegisterPlayersCallbackInfo, which carries the registered and sanctioned id arrays.
			if (Helper.TryGetAndRemoveCallback<global::Epic.OnlineServices.Sessions.RegisterPlayersCallbackInfoInternal, global::Epic.OnlineServices.Sessions.OnRegisterPlayersCallback, global::Epic.OnlineServices.Sessions.RegisterPlayersCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
