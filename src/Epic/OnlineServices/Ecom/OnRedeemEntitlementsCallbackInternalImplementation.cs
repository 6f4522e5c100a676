/*
 * Connects native entitlement redemption completions to managed callbacks through a delegate that
 * is built lazily and then shared by all callers.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnRedeemEntitlementsCallbackInternalImplementation
	{
		private static OnRedeemEntitlementsCallbackInternal s_Delegate;
		public static OnRedeemEntitlementsCallbackInternal GetCallbackDelegate
		{
			get
			{
				// The field is null only before the first access, and afterwards the same instance
				// is returned.
				if (s_Delegate == null)
				{
					s_Delegate = new OnRedeemEntitlementsCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnRedeemEntitlementsCallbackInternal))]
		public static void HandleCallback(ref RedeemEntitlementsCallbackInfoInternal data)
		{
			OnRedeemEntitlementsCallback callback;
			RedeemEntitlementsCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
