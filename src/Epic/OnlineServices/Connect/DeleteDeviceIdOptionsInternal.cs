/*
 * Sends only the API version to native code. Set reads nothing from the options, and Dispose has
 * no pointers to free.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    internal struct DeleteDeviceIdOptionsInternal : ISettable<DeleteDeviceIdOptions>, IDisposable
    {
        private int apiVersion;
        public void Set(ref DeleteDeviceIdOptions other)
        {
            Dispose();
            this.apiVersion = 1;
        }

        public void Dispose()
        {
        }
    }
}
