namespace Epic.OnlineServices.Ecom
{
	public struct QueryOffersCallbackInfo : ICallbackInfo
	{
		/// <summary><see cref="Result.Success" /> if the query completed successfully. Then get your cached offer count by calling <see cref="EcomInterface.GetOfferCount" />.
		/// If the operation fails, then no offers are cached.
		/// <see cref="Result.InvalidAuth" /> will be returned if the user is not properly logged in.
		/// The Result can also be any (potentially transient) error that can occur when querying a backend service.
		/// Make sure to use the <see cref="Result.IsOperationComplete" /> helper to account for all of these cases.</summary>
		public Result ResultCode { get; set; }

		/// <summary>This is the <see cref="object" /> that was passed into <see cref="EcomInterface.QueryOffers" />.</summary>
		public object ClientData { get; set; }

		/// <summary>The Epic Online Services Account ID of the local user whose offers were queried.</summary>
		public EpicAccountId LocalUserId { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}

	/// <summary>
	/// Field order must match the native struct. The raw ClientDataHandle lets the callback be
	/// found before Get runs.
	/// </summary>
	internal struct QueryOffersCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryOffersCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out QueryOffersCallbackInfo output)
		{
			output = new QueryOffersCallbackInfo();
			output.ResultCode = m_ResultCode;
			object funcResultClientData;
			// Turns the native handle back into the managed client object given when the query
			// started.
			Helper.Get(m_ClientData, out funcResultClientData);
			output.ClientData = funcResultClientData;
			EpicAccountId funcResultLocalUserId;
			// The account id is built from the native pointer during Get, before the callback data
			// is released.
			Helper.Get<EpicAccountId>(m_LocalUserId, out funcResultLocalUserId);
			output.LocalUserId = funcResultLocalUserId;
		}
	}
}
