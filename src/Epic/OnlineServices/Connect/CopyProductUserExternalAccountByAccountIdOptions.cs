/*
 * Carries the local user and external account id that CopyProductUserExternalAccountByAccountId
 * looks up. The internal struct turns both into pointers for the native call.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CopyProductUserExternalAccountByAccountIdOptions
    {
        private ProductUserId localUserId;
        /// <summary>
        /// This is the backing field for the ExternalAccountId property.
        /// </summary>
        private Utf8String accountId;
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
        public Utf8String ExternalAccountId
        {
            readonly get
            {
                return accountId;
            }
            set
            {
                accountId = value;
            }
        }
    }

    /// <summary>
    /// Fields follow the native layout in declaration order. Set releases both earlier pointers
    /// before writing new ones, and Dispose frees both pointers because each comes from Helper.Set.
    /// </summary>
    internal struct CopyProductUserExternalAccountByAccountIdOptionsInternal : ISettable<CopyProductUserExternalAccountByAccountIdOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr localUserId;
        private IntPtr accountId;
        public void Set(ref CopyProductUserExternalAccountByAccountIdOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.LocalUserId, ref this.localUserId);
            Helper.Set(other.ExternalAccountId, ref this.accountId);
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.localUserId);
            Helper.Dispose(ref this.accountId);
        }
    }
}
