/*
 * Native-layout age-gate completion data. Get copies the result code and the uint directly, and
 * resolves the client-data pointer to an object and the string pointer to a Utf8String through
 * Helper.Get.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct QueryAgeGateCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryAgeGateCallbackInfo>
    {
        /// <summary>
        /// The Result comes first here, unlike in the permission-update struct, and the order must
        /// match the native definition.
        /// </summary>
        private Result m_ResultCode;
        private System.IntPtr m_ClientData;
        private System.IntPtr m_Utf8Value;
        private uint m_UintValue;

        public System.IntPtr GetClientDataPointer()
        {
            return m_ClientData;
        }

        public void Get(out QueryAgeGateCallbackInfo output)
        {
            output = new QueryAgeGateCallbackInfo();
            output.SetResultValue(m_ResultCode);
            Helper.Get(m_ClientData, out object ClientDataValue);
            output.SetClientDataObject(ClientDataValue);
            Helper.Get(m_Utf8Value, out Utf8String Utf8ValueValue);
            output.SetUtf8Value(Utf8ValueValue);
            output.SetUintValue(m_UintValue);
        }
    }
}
