/*
 * Bridges native install-mod completion to managed code; HandleCallback converts the native result
 * and invokes the caller's delegate only when Helper.TryGetAndRemoveCallback yields one.
 */
namespace Epic.OnlineServices.Mods
{
	internal static class OnInstallModCallbackInternalImplementation
	{
		private static OnInstallModCallbackInternal s_Delegate;
		public static OnInstallModCallbackInternal GetCallback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnInstallModCallbackInternal(HandleCallback);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnInstallModCallbackInternal))]
		public static void HandleCallback(ref InstallModCallbackInfoInternal data)
		{
			OnInstallModCallback callback;
			InstallModCallbackInfo callbackInfo;
			// When no registered delegate is found for this result, nothing runs.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
