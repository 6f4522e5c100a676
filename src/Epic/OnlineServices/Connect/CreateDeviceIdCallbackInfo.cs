/*
 * Carries the outcome of CreateDeviceId to the caller's delegate. The internal struct holds the
 * raw result and client-data pointer in native layout, and its Get turns the pointer back into the
 * managed object through Helper.Get.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public struct CreateDeviceIdCallbackInfo : ICallbackInfo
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
        /// The result is wrapped as a nullable to satisfy ICallbackInfo. Here it always has a
        /// value.
        /// </summary>
        public Result? GetResultCode()
        {
            return ResultCode;
        }
    }

    /// <summary>
    /// Field order must match the layout the callback data arrives in. ClientDataPointer exposes
    /// the raw pointer to ICallbackInfoInternal users.
    /// </summary>
    internal struct CreateDeviceIdCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreateDeviceIdCallbackInfo>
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

        public void Get(out CreateDeviceIdCallbackInfo other)
        {
            // Starting from default zeroes every field before the ones below are filled in.
            other = default(CreateDeviceIdCallbackInfo);
            other.ResultCode = resultCode;
            Helper.Get(clientDataPointer, out object clientData);
            other.ClientData = clientData;
        }
    }
}
