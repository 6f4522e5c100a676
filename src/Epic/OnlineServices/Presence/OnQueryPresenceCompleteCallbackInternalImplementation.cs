/*
 * Bridges native query-presence completions to managed code. The getter caches one handler
 * delegate. The handler uses Helper.TryGetAndRemoveCallback, not the TryGetCallback used by the
 * notification handlers, and invokes the found delegate with converted data.
 */
using AOT;

namespace Epic.OnlineServices.Presence
{
	internal static class OnQueryPresenceCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// The static field keeps the single handler delegate reachable and avoids creating a new
		/// one per query.
		/// </summary>
		private static OnQueryPresenceCompleteCallbackInternal queryPresenceCompleteCallback;

		[System.Runtime.CompilerServices.SpecialName]
		public static OnQueryPresenceCompleteCallbackInternal GetQueryPresenceCompleteCallback()
		{
			if (queryPresenceCompleteCallback == null)
			{
				queryPresenceCompleteCallback = HandleQueryPresenceCompleteCallback;
			}
			return queryPresenceCompleteCallback;
		}

		/// <summary>
		/// MonoPInvokeCallback allows native code to invoke this static method under ahead-of-time
		/// compilation.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnQueryPresenceCompleteCallbackInternal))]
		public static void HandleQueryPresenceCompleteCallback(ref QueryPresenceCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback<QueryPresenceCallbackInfoInternal, OnQueryPresenceCompleteCallback, QueryPresenceCallbackInfo>(ref data, out OnQueryPresenceCompleteCallback callback, out QueryPresenceCallbackInfo externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
