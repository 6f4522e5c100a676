namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Only the local user is supplied; the count comes from offers already cached by a prior
	/// query.
	/// </summary>
	public struct GetOfferCountOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose cached offers to query.</summary>
		public EpicAccountId LocalUserId { get; set; }
	}

	internal struct GetOfferCountOptionsInternal : ISettable<GetOfferCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;

		public void Set(ref GetOfferCountOptions other)
		{
			// Releases any pointer from an earlier Set before a new one is written.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
