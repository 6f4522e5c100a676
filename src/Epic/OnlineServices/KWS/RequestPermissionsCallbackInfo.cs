/*
 * Managed completion data for a permission request: Result code, client data object and local user
 * id, filled by RequestPermissionsCallbackInfoInternal.Get. GetResultCode exposes the stored
 * Result as a nullable that is always set. GetClientData returns GetClientDataObject's value,
 * meeting ICallbackInfo.
 */
namespace Epic.OnlineServices.KWS
{
    public struct RequestPermissionsCallbackInfo : ICallbackInfo
    {
        private Result m_ResultCode;
        /// <summary>
        /// Already resolved from the native pointer into a managed object.
        /// </summary>
        private object m_ClientData;
        private ProductUserId m_LocalUserId;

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
