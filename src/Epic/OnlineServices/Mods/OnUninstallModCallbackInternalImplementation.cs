/*
 * Bridges native uninstall-mod completion to managed code through one cached delegate, whose
 * HandleCallback forwards the converted result to the delegate passed to UninstallMod.
 */
namespace Epic.OnlineServices.Mods
{
	internal static class OnUninstallModCallbackInternalImplementation
	{
		private static OnUninstallModCallbackInternal s_Delegate;
		public static OnUninstallModCallbackInternal GetCallback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUninstallModCallbackInternal(HandleCallback);
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks the method as a target for calls from native code under Mono or IL2CPP
		/// ahead-of-time builds.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnUninstallModCallbackInternal))]
		public static void HandleCallback(ref UninstallModCallbackInfoInternal data)
		{
			OnUninstallModCallback callback;
			UninstallModCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
