/*
 * Native options for requesting permissions. Set runs Dispose, writes API version 1 and converts
 * the user id. It then converts the name array into m_Permissions, with the count Helper.Set
 * reports stored in m_PermissionsCount.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct RequestPermissionsOptionsInternal : ISettable<RequestPermissionsOptions>, System.IDisposable
    {
        private int m_ApiVersion;
        private System.IntPtr m_LocalUserId;
        private uint m_PermissionsCount;
        private System.IntPtr m_Permissions;

        public void Set(ref RequestPermissionsOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set(other.GetLocalUserId(), ref m_LocalUserId);
            // Helper.Set writes the count as an out parameter in the same call, keeping pointer
            // and count paired.
            Helper.Set(other.GetPermissionNames(), ref m_Permissions, out m_PermissionsCount, true);
        }

        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
            Helper.Dispose(ref m_Permissions);
        }
    }
}
