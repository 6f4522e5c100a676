namespace Epic.OnlineServices.Ecom
{
	public struct GetLastRedeemEntitlementsResultCountOptions
	{
		/// <summary>The Epic Online Services Account ID of the local user with whom the transaction is associated.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The list type to use, which specifies whether the returned list will contain successful entitlements or failed entitlements.</summary>
		public RedeemEntitlementsResultListType ResultListType { get; set; }
	}

	/// <summary>
	/// Native mirror of the options; field order must stay as declared because the struct is passed
	/// to the SDK by layout. Set frees earlier pointers first, so one instance can be reused
	/// without leaking.
	/// </summary>
	internal struct GetLastRedeemEntitlementsResultCountOptionsInternal : ISettable<GetLastRedeemEntitlementsResultCountOptions>, System.IDisposable
	{
		private int m_ApiVersion;
		private System.IntPtr m_LocalUserId;
		private RedeemEntitlementsResultListType m_ResultType;

		public void Set(ref GetLastRedeemEntitlementsResultCountOptions other)
		{
			Dispose();

			// The SDK reads this version to know which fields of the struct exist.
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
			m_ResultType = other.ResultListType;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
}
