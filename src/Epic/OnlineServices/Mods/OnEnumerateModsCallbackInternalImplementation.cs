/*
 * Bridges native enumerate-mods completion to managed code: the cached delegate is handed to the
 * native call, and HandleCallback passes the converted result to the caller's delegate.
 */
namespace Epic.OnlineServices.Mods
{
	internal static class OnEnumerateModsCallbackInternalImplementation
	{
		private static OnEnumerateModsCallbackInternal s_Delegate;
		public static OnEnumerateModsCallbackInternal GetCallback
		{
			get
			{
				// A static field keeps one delegate instance reachable while native code may still
				// call it.
				if (s_Delegate == null)
				{
					s_Delegate = new OnEnumerateModsCallbackInternal(HandleCallback);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnEnumerateModsCallbackInternal))]
		public static void HandleCallback(ref EnumerateModsCallbackInfoInternal data)
		{
			OnEnumerateModsCallback callback;
			EnumerateModsCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
