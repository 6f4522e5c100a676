/*
 * Delivers the results of ownership queries by sandbox ID from native code to managed callbacks,
 * using one delegate that is built on first request and reused afterwards.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryOwnershipBySandboxIdsCallbackInternalImplementation
	{
		private static OnQueryOwnershipBySandboxIdsCallbackInternal s_Delegate;
		public static OnQueryOwnershipBySandboxIdsCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryOwnershipBySandboxIdsCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryOwnershipBySandboxIdsCallbackInternal))]
		public static void HandleCallback(ref QueryOwnershipBySandboxIdsCallbackInfoInternal data)
		{
			OnQueryOwnershipBySandboxIdsCallback callback;
			QueryOwnershipBySandboxIdsCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				// The info is passed by ref, so the callback reads the converted managed value
				// rather than the native data.
				callback(ref callbackInfo);
			}
		}
	}
}
