/*
 * Managed-side options for finalizing a deferred user logout: two UTF-8 strings and a LoginStatus,
 * held in private fields behind get/set pairs. FinalizeDeferredUserLogoutOptionsInternal.Set reads
 * them through the getters to build the native struct.
 */
namespace Epic.OnlineServices.IntegratedPlatform
{
    public struct FinalizeDeferredUserLogoutOptions
    {
        /// <summary>
        /// Kept as managed Utf8String values; they become native pointers in the internal
        /// counterpart.
        /// </summary>
        private Utf8String m_StringValueOne;
        private Utf8String m_StringValueTwo;
        private LoginStatus m_LoginStatus;

        public readonly Utf8String GetStringValueOne()
        {
            return m_StringValueOne;
        }

        public void SetStringValueOne(Utf8String value)
        {
            m_StringValueOne = value;
        }

        public readonly Utf8String GetStringValueTwo()
        {
            return m_StringValueTwo;
        }

        public void SetStringValueTwo(Utf8String value)
        {
            m_StringValueTwo = value;
        }

        public readonly LoginStatus GetLoginStatus()
        {
            return m_LoginStatus;
        }

        public void SetLoginStatus(LoginStatus value)
        {
            m_LoginStatus = value;
        }
    }
}
