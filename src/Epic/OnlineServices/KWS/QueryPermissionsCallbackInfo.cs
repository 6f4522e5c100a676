/*
 * Managed result of a permission query. It carries the Result code alongside the same fields as
 * the permission-update notification: client data, local user id, three UTF-8 values and a flag.
 * QueryPermissionsCallbackInfoInternal.Get fills it, and the managed callback receives it by
 * reference.
 */
namespace Epic.OnlineServices.KWS
{
    public struct QueryPermissionsCallbackInfo : ICallbackInfo
    {
        /// <summary>
        /// Exposed both by GetResultValue and, wrapped in a nullable, by GetResultCode; the
        /// nullable is always set.
        /// </summary>
        private Result m_ResultCode;
        /// <summary>
        /// Managed object resolved from the native client-data pointer.
        /// </summary>
        private object m_ClientData;
        private ProductUserId m_LocalUserId;
        private Utf8String m_Utf8ValueOne;
        private Utf8String m_Utf8ValueTwo;
        /// <summary>
        /// A plain bool here; the native counterpart stores an int.
        /// </summary>
        private bool m_Flag;
        private Utf8String m_Utf8ValueThree;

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

        public readonly ProductUserId GetLocalUserId()
        {
            return m_LocalUserId;
        }

        public void SetLocalUserId(ProductUserId value)
        {
            m_LocalUserId = value;
        }

        public readonly Utf8String GetUtf8ValueOne()
        {
            return m_Utf8ValueOne;
        }

        public void SetUtf8ValueOne(Utf8String value)
        {
            m_Utf8ValueOne = value;
        }

        public readonly Utf8String GetUtf8ValueTwo()
        {
            return m_Utf8ValueTwo;
        }

        public void SetUtf8ValueTwo(Utf8String value)
        {
            m_Utf8ValueTwo = value;
        }

        public readonly bool GetFlag()
        {
            return m_Flag;
        }

        public void SetFlag(bool value)
        {
            m_Flag = value;
        }

        public readonly Utf8String GetUtf8ValueThree()
        {
            return m_Utf8ValueThree;
        }

        public void SetUtf8ValueThree(Utf8String value)
        {
            m_Utf8ValueThree = value;
        }

        public object GetClientData()
        {
            return GetClientDataObject();
        }

        /// <summary>
        /// Implements ICallbackInfo by returning the stored Result, whereas
        /// PermissionsUpdateReceivedCallbackInfo returns null.
        /// </summary>
        public Result? GetResultCode()
        {
            return GetResultValue();
        }
    }
}
