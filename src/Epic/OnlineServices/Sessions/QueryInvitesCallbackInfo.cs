namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Managed completion data for an invite query, holding a result code, client data and the
	/// local ProductUserId; GetResultCode always returns a value.
	/// </summary>
	public struct QueryInvitesCallbackInfo : ICallbackInfo
	{
		public global::Epic.OnlineServices.Result ResultCode { get; set; }

		public object ClientData { get; set; }

		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		public global::Epic.OnlineServices.Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
