/*
 * Native options for a parent-email update. Set runs Dispose, stamps API version 1 and converts
 * the user id and email address into pointers. Dispose hands both pointers to Helper.Dispose.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct UpdateParentEmailOptionsInternal : ISettable<UpdateParentEmailOptions>, System.IDisposable
    {
        private int m_ApiVersion;
        private System.IntPtr m_LocalUserId;
        private System.IntPtr m_ParentEmail;

        public void Set(ref UpdateParentEmailOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set(other.GetLocalUserId(), ref m_LocalUserId);
            // The managed EmailAddress lands in the differently named m_ParentEmail field.
            Helper.Set(other.GetEmailAddress(), ref m_ParentEmail);
        }

        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
            Helper.Dispose(ref m_ParentEmail);
        }
    }
}
