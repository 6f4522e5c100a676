/*
 * Bridges native update-mod completion to managed code through one cached delegate that forwards
 * the converted result to the delegate passed to UpdateMod.
 */
namespace Epic.OnlineServices.Mods
{
	internal static class OnUpdateModCallbackInternalImplementation
	{
		private static OnUpdateModCallbackInternal s_Delegate;
		public static OnUpdateModCallbackInternal GetCallback
		{
			get
			{
				// Created on first read, then reused, so every UpdateMod call passes the same
				// delegate instance.
				if (s_Delegate == null)
				{
					s_Delegate = new OnUpdateModCallbackInternal(HandleCallback);
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUpdateModCallbackInternal))]
		public static void HandleCallback(ref UpdateModCallbackInfoInternal data)
		{
			OnUpdateModCallback callback;
			UpdateModCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
