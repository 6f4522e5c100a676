/*
 * Native options for a permission query. Set first runs Dispose on any earlier pointer, then
 * writes API version 1 and stores the ProductUserId through Helper.Set. Dispose passes that
 * pointer to Helper.Dispose.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct QueryPermissionsOptionsInternal : ISettable<QueryPermissionsOptions>, System.IDisposable
    {
        private int m_ApiVersion;
        private System.IntPtr m_LocalUserId;

        public void Set(ref QueryPermissionsOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set(other.GetLocalUserId(), ref m_LocalUserId);
        }

        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
        }
    }
}
