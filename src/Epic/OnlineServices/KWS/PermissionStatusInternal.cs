/*
 * Native-layout permission entry read back into managed form. Get converts the name pointer to a
 * Utf8String via Helper.Get and copies the status enum unchanged; the API version field is not
 * read.
 */
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.KWS
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct PermissionStatusInternal : IGettable<PermissionStatus>
    {
        private int m_ApiVersion;
        private System.IntPtr m_Name;
        private KWSPermissionStatus m_Status;

        public void Get(out PermissionStatus output)
        {
            output = new PermissionStatus();
            Helper.Get(m_Name, out Utf8String nameVal);
            output.SetName(nameVal);
            output.SetStatus(m_Status);
        }
    }
}
