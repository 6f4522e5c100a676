/*
 * Holds the local user whose ID token CopyIdToken copies, and converts it into a struct passed by
 * ref to native code.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CopyIdTokenOptions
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
    /// Fields are laid out in declaration order and must match the native struct. Set calls Dispose
    /// first, so pointers from an earlier Set are released before new ones are written.
    /// </summary>
    internal struct CopyIdTokenOptionsInternal : ISettable<CopyIdTokenOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr localUserId;
        public void Set(ref CopyIdTokenOptions other)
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
