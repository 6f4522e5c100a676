/*
 * Routes a sanction appeal's native completion back to managed code. GetDelegate hands out one
 * cached delegate, and ReceiveCallback converts the native data and runs the user callback
 * registered for it.
 */
#nullable enable
using Epic.OnlineServices;

namespace Epic.OnlineServices.Sanctions
{
	// Internal FunctionImplementation
	internal static class CreatePlayerSanctionAppealCallbackInternalImplementation
	{
		/// <summary>
		/// Holding the delegate in a static field keeps it reachable by the garbage collector while
		/// native code may still call it.
		/// </summary>
		private static CreatePlayerSanctionAppealCallbackInternal? s_delegate;
		public static CreatePlayerSanctionAppealCallbackInternal GetDelegate()
		{
			if (s_delegate == null)
			{
				s_delegate = ReceiveCallback;
			}
			return s_delegate;
		}

		[MonoPInvokeCallback(typeof(CreatePlayerSanctionAppealCallbackInternal))]
		public static void ReceiveCallback(ref CreatePlayerSanctionAppealCallbackInfoInternal data)
		{
			CreatePlayerSanctionAppealCallback callback;
			CreatePlayerSanctionAppealCallbackInfo externalData;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
