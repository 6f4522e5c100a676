/*
 * Carries the local user and account index for CopyProductUserExternalAccountByIndex. The internal
 * struct passes the user as a pointer and the index as a plain uint.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CopyProductUserExternalAccountByIndexOptions
    {
        private ProductUserId localUserId;
        private uint accountIndex;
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
        public uint AccountIndex
        {
            readonly get
            {
                return accountIndex;
            }
            set
            {
                accountIndex = value;
            }
        }
    }

    /// <summary>
    /// Fields follow the native layout in declaration order. Set disposes earlier pointers before
    /// writing new ones.
    /// </summary>
    internal struct CopyProductUserExternalAccountByIndexOptionsInternal : ISettable<CopyProductUserExternalAccountByIndexOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr localUserId;
        private uint accountIndex;
        public void Set(ref CopyProductUserExternalAccountByIndexOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.LocalUserId, ref this.localUserId);
            // The index is copied unchecked, so any uint value reaches native code, and Dispose
            // has nothing to free for it.
            this.accountIndex = other.AccountIndex;
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.localUserId);
        }
    }
}
