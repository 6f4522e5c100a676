/*
 * Routes native unlink-account results to managed code through one lazily created delegate over
 * HandleCallback, which hands the native info to Helper and invokes the managed callback that
 * comes back.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	internal static class OnUnlinkAccountCallbackInternalImplementation
	{
		private static OnUnlinkAccountCallbackInternal s_OnUnlinkAccountCallbackInternal;

		public static OnUnlinkAccountCallbackInternal Instance
		{
			get
			{
				if (s_OnUnlinkAccountCallbackInternal == null)
				{
					s_OnUnlinkAccountCallbackInternal = new OnUnlinkAccountCallbackInternal(HandleCallback);
				}
				return s_OnUnlinkAccountCallbackInternal;
			}
		}

		[MonoPInvokeCallback(typeof(OnUnlinkAccountCallbackInternal))]
		public static void HandleCallback(ref UnlinkAccountCallbackInfoInternal data)
		{
			OnUnlinkAccountCallback callback;
			UnlinkAccountCallbackInfo callbackInfo;
			// When this returns false, no callback is invoked and nothing else happens with the
			// result.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
