/*
 * Carries the local user and account type used by CopyProductUserExternalAccountByAccountType. The
 * internal struct keeps the user as a pointer and the type as a plain enum value.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CopyProductUserExternalAccountByAccountTypeOptions
    {
        private ProductUserId localUserId;
        private ExternalAccountType accountType;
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
        public ExternalAccountType AccountType
        {
            readonly get
            {
                return accountType;
            }
            set
            {
                accountType = value;
            }
        }
    }

    /// <summary>
    /// Fields follow the native layout in declaration order. Set disposes earlier pointers before
    /// writing new ones.
    /// </summary>
    internal struct CopyProductUserExternalAccountByAccountTypeOptionsInternal : ISettable<CopyProductUserExternalAccountByAccountTypeOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr localUserId;
        private ExternalAccountType accountType;
        public void Set(ref CopyProductUserExternalAccountByAccountTypeOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.LocalUserId, ref this.localUserId);
            // The enum is copied by value and needs no cleanup, so Dispose below releases only
            // localUserId.
            this.accountType = other.AccountType;
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.localUserId);
        }
    }
}
