/*
 * Pairs a token string with its external credential type. The internal struct passes the token as
 * a pointer and the type as a plain enum value, with apiVersion first.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct Credentials
    {
        private Utf8String token;
        private ExternalCredentialType type;
        public Utf8String Token
        {
            readonly get
            {
                return token;
            }
            set
            {
                token = value;
            }
        }
        public ExternalCredentialType Type
        {
            readonly get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }
    }

    internal struct CredentialsInternal : ISettable<Credentials>, IDisposable
    {
        private int apiVersion;
        private IntPtr token;
        private ExternalCredentialType type;
        /// <summary>
        /// Set calls Dispose first so an earlier token pointer is released. Only the token needs
        /// freeing, because the type is copied by value.
        /// </summary>
        public void Set(ref Credentials other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.Token, ref this.token);
            this.type = other.Type;
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.token);
        }
    }
}
