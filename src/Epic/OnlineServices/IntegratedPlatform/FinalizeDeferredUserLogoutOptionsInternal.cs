/*
 * Native mirror of FinalizeDeferredUserLogoutOptions. Set stamps API version 1, copies the two
 * strings into pointer fields via Helper.Set and copies the login status by value. Dispose hands
 * both pointers to Helper.Dispose.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct FinalizeDeferredUserLogoutOptionsInternal : ISettable<FinalizeDeferredUserLogoutOptions>, System.IDisposable
    {
        private int m_ApiVersion;
        private System.IntPtr m_StringValueOne;
        private System.IntPtr m_StringValueTwo;
        private LoginStatus m_LoginStatus;

        public void Set(ref FinalizeDeferredUserLogoutOptions other)
        {
            // Runs first so pointers from an earlier Set on this struct reach Helper.Dispose
            // before being overwritten.
            Dispose();
            m_ApiVersion = 1;
            Helper.Set(other.GetStringValueOne(), ref m_StringValueOne);
            Helper.Set(other.GetStringValueTwo(), ref m_StringValueTwo);
            m_LoginStatus = other.GetLoginStatus();
        }

        public void Dispose()
        {
            Helper.Dispose(ref m_StringValueOne);
            Helper.Dispose(ref m_StringValueTwo);
        }
    }
}
