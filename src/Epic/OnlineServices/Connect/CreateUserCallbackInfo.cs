/*
 * Carries the outcome of CreateUser to the caller's delegate. The internal struct holds the
 * result, client-data pointer and new user pointer in native layout, and Get converts the two
 * pointers back into a managed object and a ProductUserId.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CreateUserCallbackInfo : ICallbackInfo
    {
        private Result resultCode;
        private object clientData;
        private ProductUserId localUserId;
        public Result ResultCode
        {
            readonly get
            {
                return resultCode;
            }
            set
            {
                resultCode = value;
            }
        }
        public object ClientData
        {
            readonly get
            {
                return clientData;
            }
            set
            {
                clientData = value;
            }
        }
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
        public object GetClientData()
        {
            return ClientData;
        }

        /// <summary>
        /// The result is wrapped as a nullable for ICallbackInfo. Here it always has a value.
        /// </summary>
        public Result? GetResultCode()
        {
            return ResultCode;
        }
    }

    /// <summary>
    /// Field order must match the layout the callback data arrives in. Adding or reordering fields
    /// shifts every later field.
    /// </summary>
    internal struct CreateUserCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreateUserCallbackInfo>
    {
        private Result resultCode;
        private IntPtr clientDataPointer;
        private IntPtr localUserId;
        public IntPtr ClientDataPointer
        {
            get
            {
                return clientDataPointer;
            }
        }

        public void Get(out CreateUserCallbackInfo other)
        {
            other = default(CreateUserCallbackInfo);
            other.ResultCode = resultCode;
            Helper.Get(clientDataPointer, out object clientData);
            other.ClientData = clientData;
            // The native user pointer is wrapped as a ProductUserId so callers receive a handle
            // object rather than an IntPtr.
            Helper.Get<ProductUserId>(this.localUserId, out ProductUserId localUserIdHandle);
            other.LocalUserId = localUserIdHandle;
        }
    }
}
