/*
 * Forwards native ownership query completions to the managed callback recorded for each request,
 * through a single cached delegate.
 */
namespace Epic.OnlineServices.Ecom
{
	internal static class OnQueryOwnershipCallbackInternalImplementation
	{
		/// <summary>
		/// The delegate is held in a static field so the one given to native code stays reachable
		/// and is reused.
		/// </summary>
		private static OnQueryOwnershipCallbackInternal s_Delegate;
		public static OnQueryOwnershipCallbackInternal GetCallbackDelegate
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnQueryOwnershipCallbackInternal(HandleCallback);
				}

				return s_Delegate;
			}
		}
		[MonoPInvokeCallback(typeof(OnQueryOwnershipCallbackInternal))]
		public static void HandleCallback(ref QueryOwnershipCallbackInfoInternal data)
		{
			OnQueryOwnershipCallback callback;
			QueryOwnershipCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
