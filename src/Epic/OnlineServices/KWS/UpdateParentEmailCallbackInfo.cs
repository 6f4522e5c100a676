/*
 * Managed completion data for a parent-email update: Result code, client data object and local
 * user id, produced by UpdateParentEmailCallbackInfoInternal.Get. It has the same shape as
 * RequestPermissionsCallbackInfo. GetResultCode returns the stored Result wrapped in a nullable
 * that is never null.
 */
namespace Epic.OnlineServices.KWS
{
    public struct UpdateParentEmailCallbackInfo : ICallbackInfo
    {
        private Result m_ResultCode;
        /// <summary>
        /// Object resolved from the native client-data pointer.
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
