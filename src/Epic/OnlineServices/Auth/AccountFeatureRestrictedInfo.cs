using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Auth
{
	/// <summary>
	/// Structure containing account restriction information for an account feature.
	/// </summary>
	public struct AccountFeatureRestrictedInfo
	{
		/// <summary>
		/// Message describing the restriction.
		/// </summary>
		public Utf8String Message { get; set; }
	}

	/// <summary>
	/// Read-only view of native restriction data; layout must match.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct AccountFeatureRestrictedInfoInternal : IGettable<AccountFeatureRestrictedInfo>
	{
		private int m_ApiVersion;
		private IntPtr m_Message;
		/// <summary>
		/// Copies the message out so the caller does not depend on native memory lifetime.
		/// </summary>
		public void Get(out AccountFeatureRestrictedInfo other)
		{
			other = new AccountFeatureRestrictedInfo();
			Utf8String message;
			Helper.Get(m_Message, out message);
			other.Message = message;
		}
	}
}
