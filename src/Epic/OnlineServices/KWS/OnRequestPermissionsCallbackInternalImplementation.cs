/*
 * Holds the single delegate native code invokes when a permission request completes, built lazily
 * from HandleRequestPermissions. The handler uses TryGetAndRemoveCallback to convert the native
 * info and fetch the managed callback, then passes the converted info to it by reference.
 */
namespace Epic.OnlineServices.KWS
{
    internal static class OnRequestPermissionsCallbackInternalImplementation
    {
        private static OnRequestPermissionsCallbackInternal s_RequestPermissionsCallback;

        public static OnRequestPermissionsCallbackInternal GetRequestPermissionsCallback()
        {
            // The null check makes creation happen on the first call only; later calls return the
            // same instance.
            if (s_RequestPermissionsCallback == null)
            {
                s_RequestPermissionsCallback = new OnRequestPermissionsCallbackInternal(HandleRequestPermissions);
            }

            return s_RequestPermissionsCallback;
        }

        [MonoPInvokeCallback(typeof(OnRequestPermissionsCallbackInternal))]
        public static void HandleRequestPermissions(ref RequestPermissionsCallbackInfoInternal data)
        {
            if (Helper.TryGetAndRemoveCallback(ref data, out OnRequestPermissionsCallback callback, out RequestPermissionsCallbackInfo callbackInfo))
            {
                callback(ref callbackInfo);
            }
        }
    }
}
