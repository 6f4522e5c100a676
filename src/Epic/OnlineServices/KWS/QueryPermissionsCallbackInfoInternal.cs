/*
 * Native-layout permission-query completion. Get rebuilds the managed QueryPermissionsCallbackInfo
 * field by field, copying the Result directly and converting the client data, user id, string
 * pointers and int flag through Helper.Get overloads.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct QueryPermissionsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryPermissionsCallbackInfo>
    {
        /// <summary>
        /// A leading Result is followed by pointer fields. Sequential layout with Pack 8 means
        /// field order and types fix the offsets native code uses, so none may be moved.
        /// </summary>
        private Result m_ResultCode;
        private System.IntPtr m_ClientData;
        private System.IntPtr m_LocalUserId;
        private System.IntPtr m_Utf8ValueOne;
        private System.IntPtr m_Utf8ValueTwo;
        private int m_Flag;
        private System.IntPtr m_Utf8ValueThree;

        /// <summary>
        /// Returns the raw, unconverted pointer for ICallbackInfoInternal.
        /// </summary>
        public System.IntPtr GetClientDataPointer()
        {
            return m_ClientData;
        }

        public void Get(out QueryPermissionsCallbackInfo output)
        {
            output = new QueryPermissionsCallbackInfo();
            output.SetResultValue(m_ResultCode);
            Helper.Get(m_ClientData, out object ClientDataValue);
            output.SetClientDataObject(ClientDataValue);
            Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId LocalUserIdValue);
            output.SetLocalUserId(LocalUserIdValue);
            Helper.Get(m_Utf8ValueOne, out Utf8String Utf8ValueOneValue);
            output.SetUtf8ValueOne(Utf8ValueOneValue);
            Helper.Get(m_Utf8ValueTwo, out Utf8String Utf8ValueTwoValue);
            output.SetUtf8ValueTwo(Utf8ValueTwoValue);
            // Converts the native int flag to a bool.
            Helper.Get(m_Flag, out bool FlagValue);
            output.SetFlag(FlagValue);
            Helper.Get(m_Utf8ValueThree, out Utf8String Utf8ValueThreeValue);
            output.SetUtf8ValueThree(Utf8ValueThreeValue);
        }
    }
}
