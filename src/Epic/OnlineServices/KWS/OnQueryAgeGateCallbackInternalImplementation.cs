/*
 * Supplies native code with a cached delegate for age-gate query completion. HandleQueryAgeGate
 * turns the native info into QueryAgeGateCallbackInfo through TryGetAndRemoveCallback and invokes
 * the managed callback only when that lookup succeeds.
 */
namespace Epic.OnlineServices.KWS
{
    internal static class OnQueryAgeGateCallbackInternalImplementation
    {
        private static OnQueryAgeGateCallbackInternal s_QueryAgeGateCallback;

        public static OnQueryAgeGateCallbackInternal GetQueryAgeGateCallback()
        {
            if (s_QueryAgeGateCallback == null)
            {
                s_QueryAgeGateCallback = new OnQueryAgeGateCallbackInternal(HandleQueryAgeGate);
            }

            return s_QueryAgeGateCallback;
        }

        /// <summary>
        /// MonoPInvokeCallback marks this static method as callable from native code under
        /// ahead-of-time compilation.
        /// </summary>
        [MonoPInvokeCallback(typeof(OnQueryAgeGateCallbackInternal))]
        public static void HandleQueryAgeGate(ref QueryAgeGateCallbackInfoInternal data)
        {
            if (Helper.TryGetAndRemoveCallback(ref data, out OnQueryAgeGateCallback callback, out QueryAgeGateCallbackInfo callbackInfo))
            {
                callback(ref callbackInfo);
            }
        }
    }
}
