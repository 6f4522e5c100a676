/*
 * Holds the local user whose info CopyProductUserInfo copies. The internal struct converts the
 * user into a pointer laid out for the native call.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CopyProductUserInfoOptions
    {
        private ProductUserId localUserId;
        public ProductUserId LocalUserId
        {
            readonly get
            {
                return localUserId;
            }
            set
            {
                localUserId = value;
            }
        }
    }

    /// <summary>
    /// Set disposes any earlier pointer before writing, and Dispose frees the single localUserId
    /// pointer it produced.
    /// </summary>
    internal struct CopyProductUserInfoOptionsInternal : ISettable<CopyProductUserInfoOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr localUserId;
        public void Set(ref CopyProductUserInfoOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.LocalUserId, ref this.localUserId);
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.localUserId);
        }
    }
}
