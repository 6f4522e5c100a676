/*
 * Maps completions of ownership token queries from native code onto managed callbacks, and the
 * delegate is created once, on the first get.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryOwnershipTokenCallbackInternalImplementation
	{
		private static OnQueryOwnershipTokenCallbackInternal s_Delegate;
		public static OnQueryOwnershipTokenCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryOwnershipTokenCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryOwnershipTokenCallbackInternal))]
		public static void HandleCallback(ref QueryOwnershipTokenCallbackInfoInternal data)
		{
			OnQueryOwnershipTokenCallback callback;
			QueryOwnershipTokenCallbackInfo callbackInfo;
			// Looks up the managed callback from the native data and converts that data, and if
			// this fails, nothing is invoked.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
