/*
 * Managed payload for a permission-update notification: client data, local user id, three UTF-8
 * values and a flag. It is filled by PermissionsUpdateReceivedCallbackInfoInternal.Get and handed
 * to the managed callback. It implements ICallbackInfo through GetClientData, which forwards to
 * GetClientDataObject, and through GetResultCode.
 */
namespace Epic.OnlineServices.KWS
{
    public struct PermissionsUpdateReceivedCallbackInfo : ICallbackInfo
    {
        /// <summary>
        /// Holds the managed object resolved from the native client-data pointer, not the pointer
        /// itself.
        /// </summary>
        private object m_ClientData;
        private ProductUserId m_LocalUserId;
        private Utf8String m_Utf8ValueOne;
        private Utf8String m_Utf8ValueTwo;
        /// <summary>
        /// Already converted to bool; the native struct holds it as an int.
        /// </summary>
        private bool m_Flag;
        private Utf8String m_Utf8ValueThree;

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
        /// Always null, because this payload has no result field. The query and request infos
        /// instead return their stored Result here.
        /// </summary>
        public Result? GetResultCode()
        {
            return null;
        }
    }
}
