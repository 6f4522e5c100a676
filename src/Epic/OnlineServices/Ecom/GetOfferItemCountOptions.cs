namespace Epic.OnlineServices.Ecom
{
	public struct GetOfferItemCountOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose cached offers is being queried.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The Offer ID for the queried offer item.</summary>
		public Utf8String OfferId { get; set; }
	}

	/// <summary>
	/// Same layout rule as the other option mirrors: the field order is what the SDK reads.
	/// </summary>
	internal struct GetOfferItemCountOptionsInternal : ISettable<GetOfferItemCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_OfferId;

		public void Set(ref GetOfferItemCountOptions other)
		{
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.OfferId, ref m_OfferId);
		}

		/// <summary>
		/// Frees both allocations; an instance left undisposed keeps its native strings alive.
		/// </summary>
		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_OfferId);
		}
	}
}
