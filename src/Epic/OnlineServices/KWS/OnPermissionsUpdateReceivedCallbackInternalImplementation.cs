/*
 * Routes native permission-update notifications to managed code. The handler converts the native
 * info and calls the registered managed callback. Unlike the other KWS handlers here, it looks the
 * callback up with TryGetCallback rather than TryGetAndRemoveCallback.
 */
namespace Epic.OnlineServices.KWS
{
    internal static class OnPermissionsUpdateReceivedCallbackInternalImplementation
    {
        /// <summary>
        /// Cached so every caller gets the same delegate instance, and the static reference keeps
        /// it from being garbage-collected while native code may call it.
        /// </summary>
        private static OnPermissionsUpdateReceivedCallbackInternal s_PermissionsUpdateReceivedCallback;

        public static OnPermissionsUpdateReceivedCallbackInternal GetPermissionsUpdateCallback()
        {
            if (s_PermissionsUpdateReceivedCallback == null)
            {
                s_PermissionsUpdateReceivedCallback = new OnPermissionsUpdateReceivedCallbackInternal(HandlePermissionsUpdateReceived);
            }

            return s_PermissionsUpdateReceivedCallback;
        }

        [MonoPInvokeCallback(typeof(OnPermissionsUpdateReceivedCallbackInternal))]
        public static void HandlePermissionsUpdateReceived(ref PermissionsUpdateReceivedCallbackInfoInternal data)
        {
            if (Helper.TryGetCallback(ref data, out OnPermissionsUpdateReceivedCallback callback, out PermissionsUpdateReceivedCallbackInfo callbackInfo))
            {
                callback(ref callbackInfo);
            }
        }
    }
}
