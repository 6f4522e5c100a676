/*
 * Marshalled options for creating an integrated-platform options container, holding nothing but an
 * API version field. Set sets it to 1 and reads nothing from the managed options, and Dispose has
 * nothing to release.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.IntegratedPlatform
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct CreateIntegratedPlatformOptionsContainerOptionsInternal : ISettable<CreateIntegratedPlatformOptionsContainerOptions>, System.IDisposable
    {
        private int m_ApiVersion;

        public void Set(ref CreateIntegratedPlatformOptionsContainerOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
        }

        public void Dispose()
        {
        }
    }
}
