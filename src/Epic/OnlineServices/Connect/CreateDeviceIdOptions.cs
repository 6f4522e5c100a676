/*
 * Carries the device model string for CreateDeviceId. The internal struct turns it into a pointer
 * for the native call and frees it in Dispose.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CreateDeviceIdOptions
    {
        private Utf8String deviceModel;
        public Utf8String DeviceModel
        {
            readonly get
            {
                return deviceModel;
            }
            set
            {
                deviceModel = value;
            }
        }
    }

    internal struct CreateDeviceIdOptionsInternal : ISettable<CreateDeviceIdOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr deviceModel;
        /// <summary>
        /// Set disposes any earlier deviceModel pointer before writing the new one, so reusing the
        /// struct does not keep a previous allocation.
        /// </summary>
        public void Set(ref CreateDeviceIdOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.DeviceModel, ref this.deviceModel);
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.deviceModel);
        }
    }
}
