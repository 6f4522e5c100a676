namespace Epic.OnlineServices.Ecom
{
	public struct QueryEntitlementsCallbackInfo : ICallbackInfo
	{
		/// <summary><see cref="Result.Success" /> if the query completed successfully. If the operation succeeds, then get your cached entitlement count by calling <seealso cref="EcomInterface.GetEntitlementsCount" />.
		/// If the operation fails, then no entitlements are cached. <see cref="Result.InvalidAuth" /> will be returned if the user is not properly logged in.
		/// The Result can also be any (potentially transient) error that can occur when querying a backend service.
		/// Make sure to use the <see cref="Result.IsOperationComplete" /> helper function to account for all of these cases.</summary>
		public Result ResultCode { get; set; }

		/// <summary>This is the <see cref="object" /> that was passed into <see cref="EcomInterface.QueryEntitlements" />.</summary>
		public object ClientData { get; set; }

		/// <summary>The Epic Online Services Account ID of the local user whose entitlements were queried.</summary>
		public EpicAccountId LocalUserId { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Returned as nullable to fit the interface; this struct always has a value to give.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}

	/// <summary>
	/// Layout must match the native struct. ClientDataHandle exposes the raw pointer so the
	/// dispatcher can find the registered callback before conversion.
	/// </summary>
	internal struct QueryEntitlementsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryEntitlementsCallbackInfo>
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

		public void Get(out QueryEntitlementsCallbackInfo output)
		{
			output = new QueryEntitlementsCallbackInfo();
			output.ResultCode = m_ResultCode;
			object funcResultClientData;
			// Turns the handle back into the object the caller passed when starting the query.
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
