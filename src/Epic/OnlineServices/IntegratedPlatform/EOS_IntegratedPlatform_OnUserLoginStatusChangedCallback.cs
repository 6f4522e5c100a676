/*
 * Bridges native login-status notifications to managed handlers. The public delegate is what
 * callers register, while the internal one uses the native calling convention and takes the raw
 * info struct. Every registration hands native code the same cached delegate.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// Defines the expected method signature when using the OnUserLoginStatusChanged method.
	/// </summary>
	/// <param name="data">
	/// The details of the local user's new login status.
	/// </param>
	public delegate void OnUserLoginStatusChangedCallback(ref UserLoginStatusChangedCallbackInfo data);

	[UnmanagedFunctionPointer(Config.LibraryCallingConvention)]
	internal delegate void OnUserLoginStatusChangedCallbackInternal(ref UserLoginStatusChangedCallbackInfoInternal data);

	internal static class OnUserLoginStatusChangedCallbackInternalImplementation
	{
		/// <summary>
		/// Kept in a static field so that the delegate whose function pointer native code holds
		/// stays reachable and is not collected.
		/// </summary>
		private static OnUserLoginStatusChangedCallbackInternal s_Delegate;
		public static OnUserLoginStatusChangedCallbackInternal GetCallbackInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = new OnUserLoginStatusChangedCallbackInternal(HandleLoginStatusChanged);
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnUserLoginStatusChangedCallbackInternal))]
		public static void HandleLoginStatusChanged(ref UserLoginStatusChangedCallbackInfoInternal data)
		{
			// The client data pointer in the notification selects the registered handler. If no
			// handler is found, the notification is dropped without any call.
			if (Helper.TryGetCallback(ref data, out OnUserLoginStatusChangedCallback callback, out UserLoginStatusChangedCallbackInfo callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
