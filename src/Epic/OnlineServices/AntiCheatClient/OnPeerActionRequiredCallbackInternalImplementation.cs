/*
 * Routes native peer action-required events to managed code: the handler looks up the
 * OnPeerActionRequiredCallback registered for the event's client data, converts the native info,
 * and invokes it.
 */
using Epic.OnlineServices.AntiCheatCommon;

namespace Epic.OnlineServices.AntiCheatClient
{
	internal static class OnPeerActionRequiredCallbackInternalImplementation
	{
		/// <summary>
		/// Cached statically so the delegate given to native code stays reachable and every
		/// GetCallback call returns the same instance.
		/// </summary>
		private static OnPeerActionRequiredCallbackInternal s_Delegate;
		public static OnPeerActionRequiredCallbackInternal GetCallback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleActionRequired;
				}
				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnPeerActionRequiredCallbackInternal))]
		public static void HandleActionRequired(ref OnClientActionRequiredCallbackInfoInternal data)
		{
			OnPeerActionRequiredCallback callback;
			OnClientActionRequiredCallbackInfo callbackInfo;
			if (Helper.TryGetCallback<OnClientActionRequiredCallbackInfoInternal, OnPeerActionRequiredCallback, OnClientActionRequiredCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
