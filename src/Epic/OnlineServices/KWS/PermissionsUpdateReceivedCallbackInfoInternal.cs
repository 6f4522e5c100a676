/*
 * Struct laid out to match what native code passes for a permission update. Get converts each
 * field into its managed counterpart via Helper.Get, and GetClientDataPointer exposes the raw
 * client-data pointer unconverted.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct PermissionsUpdateReceivedCallbackInfoInternal : ICallbackInfoInternal, IGettable<PermissionsUpdateReceivedCallbackInfo>
    {
        /// <summary>
        /// Fields must stay in this order and keep these types, because sequential layout with
        /// 8-byte packing fixes the offsets native code writes to.
        /// </summary>
        private System.IntPtr m_ClientData;
        private System.IntPtr m_LocalUserId;
        private System.IntPtr m_Utf8ValueOne;
        private System.IntPtr m_Utf8ValueTwo;
        private int m_Flag;
        private System.IntPtr m_Utf8ValueThree;

        public System.IntPtr GetClientDataPointer()
        {
            return m_ClientData;
        }

        public void Get(out PermissionsUpdateReceivedCallbackInfo output)
        {
            output = new PermissionsUpdateReceivedCallbackInfo();
            Helper.Get(m_ClientData, out object ClientDataValue);
            output.SetClientDataObject(ClientDataValue);
            // The explicit type argument selects the ProductUserId conversion of the pointer.
            Helper.Get<ProductUserId>(m_LocalUserId, out ProductUserId LocalUserIdValue);
            output.SetLocalUserId(LocalUserIdValue);
            Helper.Get(m_Utf8ValueOne, out Utf8String Utf8ValueOneValue);
            output.SetUtf8ValueOne(Utf8ValueOneValue);
            Helper.Get(m_Utf8ValueTwo, out Utf8String Utf8ValueTwoValue);
            output.SetUtf8ValueTwo(Utf8ValueTwoValue);
            // The native int flag becomes a managed bool here.
            Helper.Get(m_Flag, out bool FlagValue);
            output.SetFlag(FlagValue);
            Helper.Get(m_Utf8ValueThree, out Utf8String Utf8ValueThreeValue);
            output.SetUtf8ValueThree(Utf8ValueThreeValue);
        }
    }
}
