/*
 * Bridges native join-game-accepted notifications to managed code. GetJoinGameAcceptedCallback
 * lazily creates one delegate for the handler and caches it. The handler calls the user delegate
 * only when Helper.TryGetCallback finds one.
 */
using AOT;

namespace Epic.OnlineServices.Presence
{
	internal static class OnJoinGameAcceptedCallbackInternalImplementation
	{
		/// <summary>
		/// The delegate is kept in a static field so the one passed to native code stays reachable
		/// and is reused on every call.
		/// </summary>
		private static OnJoinGameAcceptedCallbackInternal joinGameAcceptedCallback;

		[System.Runtime.CompilerServices.SpecialName]
		public static OnJoinGameAcceptedCallbackInternal GetJoinGameAcceptedCallback()
		{
			if (joinGameAcceptedCallback == null)
			{
				joinGameAcceptedCallback = HandleJoinGameAcceptedCallback;
			}
			return joinGameAcceptedCallback;
		}

		/// <summary>
		/// MonoPInvokeCallback marks this static method so ahead-of-time compiled runtimes allow
		/// native code to call it.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnJoinGameAcceptedCallbackInternal))]
		public static void HandleJoinGameAcceptedCallback(ref JoinGameAcceptedCallbackInfoInternal data)
		{
			if (Helper.TryGetCallback<JoinGameAcceptedCallbackInfoInternal, OnJoinGameAcceptedCallback, JoinGameAcceptedCallbackInfo>(ref data, out OnJoinGameAcceptedCallback callback, out JoinGameAcceptedCallbackInfo externalData))
			{
				callback(ref externalData);
			}
		}
	}
}
