/*
 * Managed pairing of a permission name with its KWSPermissionStatus, filled by
 * PermissionStatusInternal.Get from native data, with plain get/set accessors over two private
 * fields.
 */
namespace Epic.OnlineServices.KWS
{
    public struct PermissionStatus
    {
        private Utf8String m_Name;
        private KWSPermissionStatus m_Status;

        public readonly Utf8String GetName()
        {
            return m_Name;
        }

        public void SetName(Utf8String value)
        {
            m_Name = value;
        }

        public readonly KWSPermissionStatus GetStatus()
        {
            return m_Status;
        }

        public void SetStatus(KWSPermissionStatus value)
        {
            m_Status = value;
        }
    }
}
