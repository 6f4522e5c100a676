/*
 * Native-layout options block for the login-status notification whose only content is an API
 * version. Set ignores the managed options' contents and just writes version 1.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct AddNotifyUserLoginStatusChangedOptionsInternal : ISettable<AddNotifyUserLoginStatusChangedOptions>, System.IDisposable
    {
        private int m_ApiVersion;

        public void Set(ref AddNotifyUserLoginStatusChangedOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
        }

        public void Dispose()
        {
        }
    }
}
