/*
 * Carries the outcome of DeleteDeviceId to the caller's delegate. The internal struct holds the
 * raw result and client-data pointer, and its Get turns the pointer back into the managed object.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct DeleteDeviceIdCallbackInfo : ICallbackInfo
    {
        private Result resultCode;
        private object clientData;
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
    /// Field order must match the layout the callback data arrives in. Get starts from default
    /// before copying the result and resolving clientDataPointer.
    /// </summary>
    internal struct DeleteDeviceIdCallbackInfoInternal : ICallbackInfoInternal, IGettable<DeleteDeviceIdCallbackInfo>
    {
        private Result resultCode;
        private IntPtr clientDataPointer;
        public IntPtr ClientDataPointer
        {
            get
            {
                return clientDataPointer;
            }
        }

        public void Get(out DeleteDeviceIdCallbackInfo other)
        {
            other = default(DeleteDeviceIdCallbackInfo);
            other.ResultCode = resultCode;
            Helper.Get(clientDataPointer, out object clientData);
            other.ClientData = clientData;
        }
    }
}
