namespace Epic.OnlineServices.Ecom
{
	public struct GetTransactionCountOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user whose transactions to return.</summary>
		public EpicAccountId LocalUserId { get; set; }
	}

	/// <summary>
	/// Holds a native user id pointer that Dispose releases; Set disposes first so it can be called
	/// again.
	/// </summary>
	internal struct GetTransactionCountOptionsInternal : ISettable<GetTransactionCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;

		public void Set(ref GetTransactionCountOptions other)
		{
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
