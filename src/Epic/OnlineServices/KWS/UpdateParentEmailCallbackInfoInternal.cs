/*
 * Native-layout parent-email completion. Get copies the Result and converts the client-data
 * pointer to an object and the user-id pointer to a ProductUserId. GetClientDataPointer returns
 * the raw client-data pointer.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct UpdateParentEmailCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateParentEmailCallbackInfo>
    {
        /// <summary>
        /// Field order mirrors the native struct under sequential 8-byte packing.
        /// </summary>
        private Result m_ResultCode;
        private System.IntPtr m_ClientData;
        private System.IntPtr m_LocalUserId;

        public System.IntPtr GetClientDataPointer()
        {
            return m_ClientData;
        }

        public void Get(out UpdateParentEmailCallbackInfo output)
        {
            output = new UpdateParentEmailCallbackInfo();
            output.SetResultValue(m_ResultCode);
            Helper.Get(m_ClientData, out object ClientDataValue);
            output.SetClientDataObject(ClientDataValue);
            Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId LocalUserIdValue);
            output.SetLocalUserId(LocalUserIdValue);
        }
    }
}
