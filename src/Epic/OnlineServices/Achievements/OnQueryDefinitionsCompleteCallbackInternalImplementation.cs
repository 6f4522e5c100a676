/*
 * Routes the native completion of a definitions query to the managed
 * OnQueryDefinitionsCompleteCallback. The delegate is built once and cached in s_Delegate.
 * OnQueryDefinitionsComplete uses Helper.TryGetAndRemoveCallback, rather than the TryGetCallback
 * used by the unlock handlers, and invokes the handler only when that call returns true.
 */
namespace Epic.OnlineServices.Achievements
{
	internal static class OnQueryDefinitionsCompleteCallbackInternalImplementation
	{
		private static OnQueryDefinitionsCompleteCallbackInternal s_Delegate;
		public static OnQueryDefinitionsCompleteCallbackInternal Callback
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryDefinitionsCompleteCallbackInternal(OnQueryDefinitionsComplete);
				}
				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryDefinitionsCompleteCallbackInternal))]
		public static void OnQueryDefinitionsComplete(ref OnQueryDefinitionsCompleteCallbackInfoInternal data)
		{
			if (Helper.TryGetAndRemoveCallback<OnQueryDefinitionsCompleteCallbackInfoInternal, OnQueryDefinitionsCompleteCallback, OnQueryDefinitionsCompleteCallbackInfo>(ref data, out var callback, out var callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
