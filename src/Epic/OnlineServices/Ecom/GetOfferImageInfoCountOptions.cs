namespace Epic.OnlineServices.Ecom
{
	public struct GetOfferImageInfoCountOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose cached offers is being queried.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The Offer ID for the queried image info.</summary>
		public Utf8String OfferId { get; set; }
	}

	/// <summary>
	/// Both pointers are allocated in Set and must both be freed in Dispose.
	/// </summary>
	internal struct GetOfferImageInfoCountOptionsInternal : ISettable<GetOfferImageInfoCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_OfferId;

		public void Set(ref GetOfferImageInfoCountOptions other)
		{
			// Clears the previous allocations so repeated Set calls do not leak.
			Dispose();

			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			Helper.Set(other.OfferId, ref m_OfferId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
			Helper.Dispose(ref m_OfferId);
		}
	}
}
