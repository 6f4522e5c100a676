/*
 * Supplies the static delegate that RTCAdminInterface.QueryJoinRoomToken hands to native code.
 * When a token query completes, it converts the native result to
 * QueryJoinRoomTokenCompleteCallbackInfo and calls the managed callback found for that completion.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal static class OnQueryJoinRoomTokenCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// Created on first read of Instance and then kept, so native code always receives this
		/// same reachable delegate.
		/// </summary>
		private static OnQueryJoinRoomTokenCompleteCallbackInternal s_Delegate;
		public static OnQueryJoinRoomTokenCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleQueryJoinRoomTokenComplete;
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnQueryJoinRoomTokenCompleteCallbackInternal))]
		public static void HandleQueryJoinRoomTokenComplete(ref QueryJoinRoomTokenCompleteCallbackInfoInternal data)
		{
			OnQueryJoinRoomTokenCompleteCallback callback;
			QueryJoinRoomTokenCompleteCallbackInfo callbackInfo;
			// The helper resolves both the callback and the converted info in one call; when it
			// returns false, no user code runs.
			if (Helper.TryGetAndRemoveCallback<QueryJoinRoomTokenCompleteCallbackInfoInternal, OnQueryJoinRoomTokenCompleteCallback, QueryJoinRoomTokenCompleteCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
