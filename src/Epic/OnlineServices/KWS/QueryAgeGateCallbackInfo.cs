/*
 * Managed result of an age-gate query: Result code, client data object, one UTF-8 value and one
 * uint, populated by QueryAgeGateCallbackInfoInternal.Get. GetResultValue returns the plain
 * Result. The ICallbackInfo member GetResultCode wraps the same value in a nullable that is never
 * null for this type.
 */
namespace Epic.OnlineServices.KWS
{
    public struct QueryAgeGateCallbackInfo : ICallbackInfo
    {
        private Result m_ResultCode;
        private object m_ClientData;
        private Utf8String m_Utf8Value;
        private uint m_UintValue;

        public readonly Result GetResultValue()
        {
            return m_ResultCode;
        }

        public void SetResultValue(Result value)
        {
            m_ResultCode = value;
        }

        public readonly object GetClientDataObject()
        {
            return m_ClientData;
        }

        public void SetClientDataObject(object value)
        {
            m_ClientData = value;
        }

        public readonly Utf8String GetUtf8Value()
        {
            return m_Utf8Value;
        }

        public void SetUtf8Value(Utf8String value)
        {
            m_Utf8Value = value;
        }

        public readonly uint GetUintValue()
        {
            return m_UintValue;
        }

        public void SetUintValue(uint value)
        {
            m_UintValue = value;
        }

        /// <summary>
        /// Satisfies ICallbackInfo by returning the same object as GetClientDataObject.
        /// </summary>
        public object GetClientData()
        {
            return GetClientDataObject();
        }

        public Result? GetResultCode()
        {
            return GetResultValue();
        }
    }
}
