/*
 * Options passed to native code for an age-gate query contain only an API version. Set writes 1
 * and copies nothing from QueryAgeGateOptions.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct QueryAgeGateOptionsInternal : ISettable<QueryAgeGateOptions>, System.IDisposable
    {
        private int m_ApiVersion;

        public void Set(ref QueryAgeGateOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
        }

        public void Dispose()
        {
        }
    }
}
