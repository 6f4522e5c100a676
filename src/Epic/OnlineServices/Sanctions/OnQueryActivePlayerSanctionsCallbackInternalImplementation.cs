/*
 * Returns active-sanction query results to managed code. GetDelegate caches the one delegate that
 * QueryActivePlayerSanctions passes to native code, and ReceiveCallback converts the data and
 * calls the matching callback.
 */
#nullable enable
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sanctions
{
	// Internal FunctionImplementation
	internal static class OnQueryActivePlayerSanctionsCallbackInternalImplementation
	{
		private static OnQueryActivePlayerSanctionsCallbackInternal? s_delegate;
		public static OnQueryActivePlayerSanctionsCallbackInternal GetDelegate()
		{
			if (s_delegate == null)
			{
				s_delegate = ReceiveCallback;
			}
			return s_delegate;
		}

		[MonoPInvokeCallback(typeof(OnQueryActivePlayerSanctionsCallbackInternal))]
		public static void ReceiveCallback(ref QueryActivePlayerSanctionsCallbackInfoInternal data)
		{
			OnQueryActivePlayerSanctionsCallback callback;
			QueryActivePlayerSanctionsCallbackInfo externalData;
			// The user callback runs only when Helper.TryGetAndRemoveCallback reports success;
			// otherwise nothing is called.
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
