namespace Epic.OnlineServices.Ecom
{
	public struct QueryEntitlementsOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose entitlements to query.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The list of entitlement IDs that belongs to the local user to query.</summary>
		public Utf8String[] EntitlementIds { get; set; }

		/// <summary>Whether redeemed entitlements are included in the query results.</summary>
		public bool IncludeRedeemed { get; set; }

		/// <summary>Product ID to perform the query with.</summary>
		public Utf8String ProductId { get; set; }
	}

	/// <summary>
	/// Mirror at API version 3; the entitlement array is marshalled together with a separate count
	/// field.
	/// </summary>
	internal struct QueryEntitlementsOptionsInternal : ISettable<QueryEntitlementsOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_EntitlementNames;
		private uint m_EntitlementNameCount;
		private int m_IncludeRedeemed;
		private System.IntPtr m_ProductId;

		public void Set(ref QueryEntitlementsOptions other)
		{
			Dispose();

			m_ApiVersion = 3;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// Writes the array pointer and fills the count from the array length; both must
			// describe the same allocation.
			Helper.Set(other.EntitlementIds, ref m_EntitlementNames, out m_EntitlementNameCount, true);
			// The bool is stored as an int because the native struct uses an integer flag.
			Helper.Set(other.IncludeRedeemed, ref m_IncludeRedeemed);
			Helper.Set(other.ProductId, ref m_ProductId);
		}

		/// <summary>
		/// The count needs no freeing; only pointer fields are released.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_EntitlementNames);
			Helper.Dispose(ref m_ProductId);
		}
	}
}
