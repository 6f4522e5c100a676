/*
 * Provides the one static delegate that ReportsInterface.SendPlayerBehaviorReport passes to native
 * code. When a report send completes, it converts the native result and calls the managed
 * OnSendPlayerBehaviorReportCompleteCallback registered for it.
 */
namespace Epic.OnlineServices.Reports
{
	internal static class OnSendPlayerBehaviorReportCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// Created lazily and then kept in the static field, so every report call hands native code
		/// the same reachable delegate.
		/// </summary>
		private static OnSendPlayerBehaviorReportCompleteCallbackInternal s_Delegate;
		public static OnSendPlayerBehaviorReportCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleSendPlayerBehaviorReportComplete;
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSendPlayerBehaviorReportCompleteCallbackInternal))]
		public static void HandleSendPlayerBehaviorReportComplete(ref SendPlayerBehaviorReportCompleteCallbackInfoInternal data)
		{
			OnSendPlayerBehaviorReportCompleteCallback callback;
			SendPlayerBehaviorReportCompleteCallbackInfo callbackInfo;
			// The helper both finds the managed callback and converts the info; the callback runs
			// only on a true return.
			if (Helper.TryGetAndRemoveCallback<SendPlayerBehaviorReportCompleteCallbackInfoInternal, OnSendPlayerBehaviorReportCompleteCallback, SendPlayerBehaviorReportCompleteCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
