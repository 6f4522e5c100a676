namespace Epic.OnlineServices.Ecom
{
	public struct QueryEntitlementTokenOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose entitlement token to query.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The list of entitlement IDs that belongs to the local user to query.</summary>
		public Utf8String[] EntitlementIds { get; set; }
	}

	/// <summary>
	/// Version 1 mirror; the entitlement id list and its count are filled together by one
	/// Helper.Set call.
	/// </summary>
	internal struct QueryEntitlementTokenOptionsInternal : ISettable<QueryEntitlementTokenOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_EntitlementNames;
		private uint m_EntitlementNameCount;

		public void Set(ref QueryEntitlementTokenOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			// The count comes from the array, so it cannot disagree with the allocated pointer.
			Helper.Set(other.EntitlementIds, ref m_EntitlementNames, out m_EntitlementNameCount, true);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_EntitlementNames);
		}
	}
}
