/*
 * Supplies a single delegate that native code calls when an entitlement token query finishes, and
 * routes the result to the managed callback registered for it.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryEntitlementTokenCallbackInternalImplementation
	{
		private static OnQueryEntitlementTokenCallbackInternal s_Delegate;
		public static OnQueryEntitlementTokenCallbackInternal GetCallbackDelegate
		{
			get
			{
				// The delegate is created on first access and kept in a static field, so later
				// gets return the same instance.
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryEntitlementTokenCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryEntitlementTokenCallbackInternal))]
		public static void HandleCallback(ref QueryEntitlementTokenCallbackInfoInternal data)
		{
			OnQueryEntitlementTokenCallback callback;
			QueryEntitlementTokenCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
