/*
 * Supplies the one static delegate that RTCAdminInterface.Kick passes to native code, and sends
 * each native kick completion on to the managed OnKickCompleteCallback found for it.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal static class OnKickCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// The static field keeps this one delegate instance reachable, so every call hands native
		/// code the same object.
		/// </summary>
		private static OnKickCompleteCallbackInternal s_Delegate;
		public static OnKickCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleKickComplete;
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnKickCompleteCallbackInternal))]
		public static void HandleKickComplete(ref KickCompleteCallbackInfoInternal data)
		{
			OnKickCompleteCallback callback;
			KickCompleteCallbackInfo callbackInfo;
			// The user callback runs only when the helper returns true; otherwise the completion
			// ends here.
			if (Helper.TryGetAndRemoveCallback<KickCompleteCallbackInfoInternal, OnKickCompleteCallback, KickCompleteCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
