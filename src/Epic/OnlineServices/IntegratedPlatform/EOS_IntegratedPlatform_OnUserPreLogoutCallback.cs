using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Defines the expected method signature when using the OnUserPreLogoutCallback method.
	/// </summary>
	/// <param name="data">
	/// The details of the local user's PreLogout.
	/// </param>
	public delegate IntegratedPlatformPreLogoutAction OnUserPreLogoutCallback(ref UserPreLogoutCallbackInfo data);

	/// <summary>
	/// Must match the native signature, since the enum value returned here goes straight back to
	/// native code.
	/// </summary>
	[UnmanagedFunctionPointer(Config.LibraryCallingConvention)]
	internal delegate IntegratedPlatformPreLogoutAction OnUserPreLogoutCallbackInternal(ref UserPreLogoutCallbackInfoInternal data);

	internal static class OnUserPreLogoutCallbackInternalImplementation
	{
		/// <summary>
		/// Static field keeps the delegate alive for as long as native code may call it.
		/// </summary>
		private static OnUserPreLogoutCallbackInternal s_Delegate;
		public static OnUserPreLogoutCallbackInternal GetCallbackInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUserPreLogoutCallbackInternal(HandlePreLogout);
				}

				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks this static method as callable from native code on AOT runtimes.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnUserPreLogoutCallbackInternal))]
		public static IntegratedPlatformPreLogoutAction HandlePreLogout(ref UserPreLogoutCallbackInfoInternal data)
		{
			// Keeps the stored callback, so each registration answers every pre-logout event until it is cleared.
			if (Helper.TryGetCallback(ref data, out OnUserPreLogoutCallback callback, out UserPreLogoutCallbackInfo callbackInfo))
			{
				return callback(ref callbackInfo);
			}

			// When no managed callback is found, the logout goes ahead rather than being deferred.
			return IntegratedPlatformPreLogoutAction.Continue;
		}
	}
}
