using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.QueryExternalAccountMappings" /> function.
	/// </summary>
	public struct QueryExternalAccountMappingsOptions
	{
		/// <summary>
		/// The Product User ID of the local player requesting to retrieve the list of external account IDs.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// The type of external account being requested.
		/// </summary>
		public ExternalAccountType AccountIdType { get; set; }

		/// <summary>
		/// The list of external account IDs to look up.
		/// </summary>
		public Utf8String[] AccountIds { get; set; }
	}

	/// <summary>
	/// Layout must match the native options struct; the API version field has to stay first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryExternalAccountMappingsOptionsInternal : ISettable<QueryExternalAccountMappingsOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private ExternalAccountType m_AccountIdType;
		private IntPtr m_AccountIds;
		private uint m_AccountIdsCount;
		public void Set(ref QueryExternalAccountMappingsOptions other)
		{
			// Frees any memory from a previous Set so reusing the struct does not leak.
			Dispose();
			// Version 1 tells the native side which layout of this struct it is receiving.
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_AccountIdType = other.AccountIdType;
			// The count is written alongside the array pointer; the true flag marks the elements
			// as strings to marshal as native strings.
			Helper.Set(other.AccountIds, ref m_AccountIds, out m_AccountIdsCount, true);
		}

		/// <summary>
		/// Must be called after the native call returns, since Set allocates unmanaged memory.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_AccountIds);
		}
	}
}
