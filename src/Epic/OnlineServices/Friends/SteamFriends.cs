/*
 * Carries friend-invite data across the native boundary. Set turns SendInviteOptions into its
 * pointer-based Internal twin before a request. Get turns SendInviteCallbackInfoInternal back into
 * the managed SendInviteCallbackInfo when the result is read. Set releases earlier allocations
 * before stamping version 1, and Dispose frees the two user-id pointers once the native side is
 * done with them.
 */
using System;
using System.Runtime.InteropServices;
namespace Epic.OnlineServices.Friends
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SendInviteCallbackInfo : ICallbackInfo
    {
        private Result m_ResultCode;

        private object m_ClientData;

        private EpicAccountId m_LocalUserId;

        private EpicAccountId m_TargetUserId;

        public Result ResultCode
        {
            get
            {
                return m_ResultCode;
            }
            set
            {
                m_ResultCode = value;
            }
        }

        public object ClientData
        {
            get
            {
                return m_ClientData;
            }
            set
            {
                m_ClientData = value;
            }
        }

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public EpicAccountId TargetUserId
        {
            get
            {
                return m_TargetUserId;
            }
            set
            {
                m_TargetUserId = value;
            }
        }

        public object GetClientData()
        {
            return ClientData;
        }

        /// <summary>
        /// Returns the result wrapped in a nullable; it is never null here.
        /// </summary>
        public Result? GetResultCode()
        {
            return ResultCode;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct SendInviteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SendInviteCallbackInfo>
    {
        private Result m_ResultCode;

        private IntPtr m_ClientData;

        private IntPtr m_LocalUserId;

        private IntPtr m_TargetUserId;

        /// <summary>
        /// Raw client-data pointer, exposed unconverted for ICallbackInfoInternal.
        /// </summary>
        public IntPtr ClientDataHandle => m_ClientData;

        /// <summary>
        /// Both user pointers go through the generic Helper.Get overload to become EpicAccountId
        /// values; the client-data pointer becomes the stored object, and the result code is copied
        /// directly.
        /// </summary>
        public void Get(out SendInviteCallbackInfo output)
        {
            output = default(SendInviteCallbackInfo);
            output.ResultCode = m_ResultCode;
            object clientData;
            Helper.Get(m_ClientData, out clientData);
            output.ClientData = clientData;
            EpicAccountId localUserId;
            Helper.Get<EpicAccountId>(m_LocalUserId, out localUserId);
            output.LocalUserId = localUserId;
            EpicAccountId targetUserId;
            Helper.Get<EpicAccountId>(m_TargetUserId, out targetUserId);
            output.TargetUserId = targetUserId;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct SendInviteOptions
    {
        private EpicAccountId m_LocalUserId;

        private EpicAccountId m_TargetUserId;

        public EpicAccountId LocalUserId
        {
            get
            {
                return m_LocalUserId;
            }
            set
            {
                m_LocalUserId = value;
            }
        }

        public EpicAccountId TargetUserId
        {
            get
            {
                return m_TargetUserId;
            }
            set
            {
                m_TargetUserId = value;
            }
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    internal struct SendInviteOptionsInternal : ISettable<SendInviteOptions>, IDisposable
    {
        private int m_ApiVersion;

        private IntPtr m_LocalUserId;

        private IntPtr m_TargetUserId;

        /// <summary>
        /// Dispose runs first, so a repeated Set frees both earlier user-id allocations; each id is
        /// cast to Handle to select the handle overload of Helper.Set.
        /// </summary>
        public void Set(ref SendInviteOptions other)
        {
            Dispose();
            m_ApiVersion = 1;
            Helper.Set((Handle)other.LocalUserId, ref m_LocalUserId);
            Helper.Set((Handle)other.TargetUserId, ref m_TargetUserId);
        }

        /// <summary>
        /// Frees both user-id pointers; m_ApiVersion is left as it was.
        /// </summary>
        public void Dispose()
        {
            Helper.Dispose(ref m_LocalUserId);
            Helper.Dispose(ref m_TargetUserId);
        }
    }
}
