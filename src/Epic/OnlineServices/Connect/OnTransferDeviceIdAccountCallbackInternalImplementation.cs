/*
 * Routes native transfer-device-ID-account results to managed code: Instance lazily creates one
 * delegate wrapping HandleCallback, which passes the native data to Helper and calls the managed
 * callback it returns.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	internal static class OnTransferDeviceIdAccountCallbackInternalImplementation
	{
		private static OnTransferDeviceIdAccountCallbackInternal s_OnTransferDeviceIdAccountCallbackInternal;

		public static OnTransferDeviceIdAccountCallbackInternal Instance
		{
			get
			{
				if (s_OnTransferDeviceIdAccountCallbackInternal == null)
				{
					// The static field keeps this single delegate referenced, so the garbage
					// collector cannot reclaim it while native code may still call it.
					s_OnTransferDeviceIdAccountCallbackInternal = new OnTransferDeviceIdAccountCallbackInternal(HandleCallback);
				}
				return s_OnTransferDeviceIdAccountCallbackInternal;
			}
		}

		[MonoPInvokeCallback(typeof(OnTransferDeviceIdAccountCallbackInternal))]
		public static void HandleCallback(ref TransferDeviceIdAccountCallbackInfoInternal data)
		{
			OnTransferDeviceIdAccountCallback callback;
			TransferDeviceIdAccountCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
