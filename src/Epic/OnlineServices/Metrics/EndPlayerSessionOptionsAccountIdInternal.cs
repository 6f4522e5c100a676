/*
 * Native union of the two account id forms: both pointers share offset 0, so Set writes only the
 * one matching other.IdType, and the type tag itself is kept by the enclosing options struct.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Metrics
{
	[StructLayout(LayoutKind.Explicit)]
	internal struct EndPlayerSessionOptionsAccountIdInternal : ISettable<EndPlayerSessionOptionsAccountId>, IDisposable
	{
		[FieldOffset(0)]
		private IntPtr m_EpicAccountId;
		[FieldOffset(0)]
		private IntPtr m_StringAccount;

		public void Set(ref EndPlayerSessionOptionsAccountId other)
		{
			Dispose();

			if (other.IdType == MetricsAccountIdType.Epic)
			{
				Helper.Set(other.EpicAccount, ref m_EpicAccountId);
			}

			if (other.IdType == MetricsAccountIdType.External)
			{
				Helper.Set(other.StringAccount, ref m_StringAccount);
			}
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_EpicAccountId);
			Helper.Dispose(ref m_StringAccount);
		}
	}
}
