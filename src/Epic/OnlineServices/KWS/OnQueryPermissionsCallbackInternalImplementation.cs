/*
 * Native-to-managed bridge for permission-query completion. GetQueryPermissionsCallback creates
 * the delegate on first use and returns the cached one afterwards, and HandleQueryPermissions
 * forwards the converted info to the managed callback.
 */
namespace Epic.OnlineServices.KWS
{
    internal static class OnQueryPermissionsCallbackInternalImplementation
    {
        private static OnQueryPermissionsCallbackInternal s_QueryPermissionsCallback;

        public static OnQueryPermissionsCallbackInternal GetQueryPermissionsCallback()
        {
            if (s_QueryPermissionsCallback == null)
            {
                s_QueryPermissionsCallback = new OnQueryPermissionsCallbackInternal(HandleQueryPermissions);
            }

            return s_QueryPermissionsCallback;
        }

        [MonoPInvokeCallback(typeof(OnQueryPermissionsCallbackInternal))]
        public static void HandleQueryPermissions(ref QueryPermissionsCallbackInfoInternal data)
        {
            // When the lookup fails, the handler returns without calling anything.
            if (Helper.TryGetAndRemoveCallback(ref data, out OnQueryPermissionsCallback callback, out QueryPermissionsCallbackInfo callbackInfo))
            {
                callback(ref callbackInfo);
            }
        }
    }
}
