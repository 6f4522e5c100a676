using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Input parameters for the <see cref="ConnectInterface.QueryProductUserIdMappings" /> function.
	/// </summary>
	public struct QueryProductUserIdMappingsOptions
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
		/// The list of Product User IDs whose external account IDs are requested.
		/// </summary>
		public ProductUserId[] ProductUserIds { get; set; }
	}

	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryProductUserIdMappingsOptionsInternal : ISettable<QueryProductUserIdMappingsOptions>, IDisposable
	{
		private int m_ApiVersion;
		private IntPtr m_LocalUserId;
		private ExternalAccountType m_AccountIdType;
		private IntPtr m_ProductUserIds;
		private uint m_ProductUserIdsCount;
		public void Set(ref QueryProductUserIdMappingsOptions other)
		{
			// Releases earlier allocations so Set can be called repeatedly on the same instance.
			Dispose();
			// Version 2 is sent here, unlike the version 1 used by the external mappings options.
			m_ApiVersion = 2;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_AccountIdType = other.AccountIdType;
			// The false flag marks the elements as handles rather than strings; the count is
			// filled from the array length.
			Helper.Set(other.ProductUserIds, ref m_ProductUserIds, out m_ProductUserIdsCount, false);
		}

		/// <summary>
		/// Frees both the user ID handle and the marshalled ID array.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_ProductUserIds);
		}
	}
}
