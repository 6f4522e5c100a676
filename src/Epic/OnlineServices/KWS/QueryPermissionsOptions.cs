/*
 * Managed options for a permission query, holding just the local ProductUserId that
 * QueryPermissionsOptionsInternal.Set converts to a pointer.
 */
namespace Epic.OnlineServices.KWS
{
    public struct QueryPermissionsOptions
    {
        private ProductUserId m_LocalUserId;

        public readonly ProductUserId GetLocalUserId()
        {
            return m_LocalUserId;
        }

        public void SetLocalUserId(ProductUserId value)
        {
            m_LocalUserId = value;
        }
    }
}
