/*
 * Bridges native presence-change notifications to managed code. The getter builds the handler
 * delegate once and caches it. The handler forwards converted data to the registered delegate when
 * Helper.TryGetCallback succeeds, and otherwise does nothing.
 */
using AOT;

namespace Epic.OnlineServices.Presence
{
	internal static class OnPresenceChangedCallbackInternalImplementation
	{
		/// <summary>
		/// The cached delegate stays reachable through this static field for as long as native code
		/// may call back.
		/// </summary>
		private static OnPresenceChangedCallbackInternal presenceChangedCallback;

		[System.Runtime.CompilerServices.SpecialName]
		public static OnPresenceChangedCallbackInternal GetPresenceChangedCallback()
		{
			if (presenceChangedCallback == null)
			{
				presenceChangedCallback = HandlePresenceChangedCallback;
			}
			return presenceChangedCallback;
		}

		/// <summary>
		/// MonoPInvokeCallback lets ahead-of-time compiled runtimes accept native calls into this
		/// static method.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnPresenceChangedCallbackInternal))]
		public static void HandlePresenceChangedCallback(ref PresenceChangedCallbackInfoInternal data)
		{
			if (Helper.TryGetCallback<PresenceChangedCallbackInfoInternal, OnPresenceChangedCallback, PresenceChangedCallbackInfo>(ref data, out OnPresenceChangedCallback callback, out PresenceChangedCallbackInfo externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
