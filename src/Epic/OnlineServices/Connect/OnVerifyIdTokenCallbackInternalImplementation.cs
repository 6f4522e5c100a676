/*
 * Routes native ID-token verification results to managed code: Instance builds its delegate only
 * on first access, and HandleCallback converts the native info through Helper before calling the
 * managed callback.
 */
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	internal static class OnVerifyIdTokenCallbackInternalImplementation
	{
		private static OnVerifyIdTokenCallbackInternal s_OnVerifyIdTokenCallbackInternal;

		public static OnVerifyIdTokenCallbackInternal Instance
		{
			get
			{
				if (s_OnVerifyIdTokenCallbackInternal == null)
				{
					s_OnVerifyIdTokenCallbackInternal = new OnVerifyIdTokenCallbackInternal(HandleCallback);
				}
				return s_OnVerifyIdTokenCallbackInternal;
			}
		}

		/// <summary>
		/// The attribute marks this static method as a native callback target whose signature
		/// matches the OnVerifyIdTokenCallbackInternal delegate.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnVerifyIdTokenCallbackInternal))]
		public static void HandleCallback(ref VerifyIdTokenCallbackInfoInternal data)
		{
			OnVerifyIdTokenCallback callback;
			VerifyIdTokenCallbackInfo callbackInfo;
			if (Helper.TryGetAndRemoveCallback(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
