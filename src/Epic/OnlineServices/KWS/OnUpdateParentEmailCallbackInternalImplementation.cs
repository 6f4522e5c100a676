/*
 * Passes parent-email update completions from native code to managed code through a lazily cached
 * delegate over HandleUpdateParentEmail. That handler converts the native info and invokes the
 * managed callback retrieved by TryGetAndRemoveCallback.
 */
namespace Epic.OnlineServices.KWS
{
    internal static class OnUpdateParentEmailCallbackInternalImplementation
    {
        private static OnUpdateParentEmailCallbackInternal s_UpdateParentEmailCallback;

        public static OnUpdateParentEmailCallbackInternal GetUpdateParentEmailCallback()
        {
            if (s_UpdateParentEmailCallback == null)
            {
                s_UpdateParentEmailCallback = new OnUpdateParentEmailCallbackInternal(HandleUpdateParentEmail);
            }

            return s_UpdateParentEmailCallback;
        }

        [MonoPInvokeCallback(typeof(OnUpdateParentEmailCallbackInternal))]
        public static void HandleUpdateParentEmail(ref UpdateParentEmailCallbackInfoInternal data)
        {
            if (Helper.TryGetAndRemoveCallback(ref data, out OnUpdateParentEmailCallback callback, out UpdateParentEmailCallbackInfo callbackInfo))
            {
                // The callback receives the converted info by reference, not the native struct.
                callback(ref callbackInfo);
            }
        }
    }
}
