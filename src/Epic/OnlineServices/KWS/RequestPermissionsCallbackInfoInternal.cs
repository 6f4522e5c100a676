/*
 * Native-layout permission-request completion. Get copies the Result directly and turns the
 * client-data and user-id pointers into a managed object and a ProductUserId via Helper.Get.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct RequestPermissionsCallbackInfoInternal : ICallbackInfoInternal, IGettable<RequestPermissionsCallbackInfo>
    {
        /// <summary>
        /// Same three-field layout as UpdateParentEmailCallbackInfoInternal; the order and types
        /// must match the native struct.
        /// </summary>
        private Result m_ResultCode;
        private System.IntPtr m_ClientData;
        private System.IntPtr m_LocalUserId;

        public System.IntPtr GetClientDataPointer()
        {
            return m_ClientData;
        }

        public void Get(out RequestPermissionsCallbackInfo output)
        {
            output = new RequestPermissionsCallbackInfo();
            output.SetResultValue(m_ResultCode);
            Helper.Get(m_ClientData, out object ClientDataValue);
            output.SetClientDataObject(ClientDataValue);
            Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId LocalUserIdValue);
            output.SetLocalUserId(LocalUserIdValue);
        }
    }
}
