/*
 * Sequential, 8-byte-packed struct handed to native code for clearing the pre-logout callback. It
 * carries only an API version, which Set fixes at 1 whatever the input.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct ClearUserPreLogoutCallbackOptionsInternal : ISettable<ClearUserPreLogoutCallbackOptions>, System.IDisposable
    {
        private int m_ApiVersion;

        public void Set(ref ClearUserPreLogoutCallbackOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
        }

        public void Dispose()
        {
        }
    }
}
