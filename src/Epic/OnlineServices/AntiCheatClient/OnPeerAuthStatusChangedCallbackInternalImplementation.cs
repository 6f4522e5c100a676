/*
 * Routes native peer auth-status-changed events to managed code using the client info types: the
 * handler finds the OnPeerAuthStatusChangedCallback registered for the client data, converts the
 * info and calls it.
 */
using Epic.OnlineServices.AntiCheatCommon;

namespace Epic.OnlineServices.AntiCheatClient
{
	internal static class OnPeerAuthStatusChangedCallbackInternalImplementation
	{
		private static OnPeerAuthStatusChangedCallbackInternal s_Delegate;
		public static OnPeerAuthStatusChangedCallbackInternal GetCallback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleAuthStatusChanged;
				}
				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnPeerAuthStatusChangedCallbackInternal))]
		public static void HandleAuthStatusChanged(ref OnClientAuthStatusChangedCallbackInfoInternal data)
		{
			OnPeerAuthStatusChangedCallback callback;
			OnClientAuthStatusChangedCallbackInfo callbackInfo;
			// When TryGetCallback finds no registered delegate for the event's client data,
			// nothing is invoked.
			if (Helper.TryGetCallback<OnClientAuthStatusChangedCallbackInfoInternal, OnPeerAuthStatusChangedCallback, OnClientAuthStatusChangedCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
