/*
 * Managed options for updating a parent email: the local user id and the email address as a
 * Utf8String, which UpdateParentEmailOptionsInternal.Set stores in its m_ParentEmail pointer.
 */
namespace Epic.OnlineServices.KWS
{
    public struct UpdateParentEmailOptions
    {
        private ProductUserId m_LocalUserId;
        private Utf8String m_EmailAddress;

        public readonly ProductUserId GetLocalUserId()
        {
            return m_LocalUserId;
        }

        public void SetLocalUserId(ProductUserId value)
        {
            m_LocalUserId = value;
        }

        public readonly Utf8String GetEmailAddress()
        {
            return m_EmailAddress;
        }

        public void SetEmailAddress(Utf8String value)
        {
            m_EmailAddress = value;
        }
    }
}
