namespace Epic.OnlineServices.Ecom
{
	public struct QueryOffersOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose offers to cache.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The catalog namespace to perform the query in.</summary>
		public Utf8String CatalogNamespace { get; set; }
	}

	/// <summary>
	/// Holds two native strings; each Set releases the previous ones before allocating again.
	/// </summary>
	internal struct QueryOffersOptionsInternal : ISettable<QueryOffersOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_CatalogNamespace;

		public void Set(ref QueryOffersOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.CatalogNamespace, ref m_CatalogNamespace);
		}

		public void Dispose()
		{
			// Both allocations must be freed here, or every call to Set leaks the strings.
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_CatalogNamespace);
		}
	}
}
