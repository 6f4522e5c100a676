/*
 * Managed request for permissions: the local user plus an array of permission names, which
 * RequestPermissionsOptionsInternal.Set turns into a native pointer and a count.
 */
namespace Epic.OnlineServices.KWS
{
    public struct RequestPermissionsOptions
    {
        private ProductUserId m_LocalUserId;
        /// <summary>
        /// The array reference is stored as given, not copied.
        /// </summary>
        private Utf8String[] m_PermissionNames;

        public readonly ProductUserId GetLocalUserId()
        {
            return m_LocalUserId;
        }

        public void SetLocalUserId(ProductUserId value)
        {
            m_LocalUserId = value;
        }

        public readonly Utf8String[] GetPermissionNames()
        {
            return m_PermissionNames;
        }

        public void SetPermissionNames(Utf8String[] value)
        {
            m_PermissionNames = value;
        }
    }
}
