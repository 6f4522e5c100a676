namespace Epic.OnlineServices.Ecom
{
	public struct QueryEntitlementTokenCallbackInfo : ICallbackInfo
	{
		/// <summary><see cref="Result.Success" /> if the query completed successfully.
		/// <see cref="Result.InvalidAuth" /> will be returned if the user is not properly logged in.
		/// Make sure to use the <see cref="Result.IsOperationComplete" /> helper function to account for all of these cases.</summary>
		public Result ResultCode { get; set; }

		/// <summary>This is the <see cref="object" /> that was passed into <see cref="EcomInterface.QueryEntitlementToken" />.</summary>
		public object ClientData { get; set; }

		/// <summary>The Epic Online Services Account ID of the local user for whom the entitlement token was queried.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>The entitlement token.</summary>
		public Utf8String Token { get; set; }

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
	/// Layout mirrors the native callback data; ClientDataHandle lets the dispatcher find the
	/// callback before conversion.
	/// </summary>
	internal struct QueryEntitlementTokenCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryEntitlementTokenCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_Token;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out QueryEntitlementTokenCallbackInfo output)
		{
			output = new QueryEntitlementTokenCallbackInfo();
			output.ResultCode = m_ResultCode;
			object funcResultClientData;
			// Restores the caller's object from its handle so it can be returned with the result.
			Helper.Get(m_ClientData, out funcResultClientData);
			output.ClientData = funcResultClientData;
			EpicAccountId funcResultLocalUserId;
			Helper.Get<EpicAccountId>(m_LocalUserId, out funcResultLocalUserId);
			output.LocalUserId = funcResultLocalUserId;
			Utf8String funcResultToken;
			// The token is copied into a managed string during Get, so later use does not depend
			// on native memory.
			Helper.Get(m_Token, out funcResultToken);
			output.Token = funcResultToken;
		}
	}
}
