/*
 * Holds the continuance token for CreateUser. The internal struct converts it into a pointer laid
 * out for the native call.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CreateUserOptions
    {
        private ContinuanceToken continuanceToken;
        public ContinuanceToken ContinuanceToken
        {
            readonly get
            {
                return continuanceToken;
            }
            set
            {
                continuanceToken = value;
            }
        }
    }

    internal struct CreateUserOptionsInternal : ISettable<CreateUserOptions>, IDisposable
    {
        private int apiVersion;
        private IntPtr continuanceToken;
        /// <summary>
        /// Set disposes any earlier continuanceToken pointer before writing the new one, and
        /// Dispose frees it again.
        /// </summary>
        public void Set(ref CreateUserOptions other)
        {
            Dispose();
            this.apiVersion = 1;
            Helper.Set(other.ContinuanceToken, ref this.continuanceToken);
        }

        public void Dispose()
        {
            Helper.Dispose(ref this.continuanceToken);
        }
    }
}
