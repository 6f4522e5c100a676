namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Managed notification data with client data, a local ProductUserId and a session name;
	/// GetResultCode returns null because no result field exists.
	/// </summary>
	public struct LeaveSessionRequestedCallbackInfo : ICallbackInfo
	{
		public object ClientData { get; set; }

		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }

		public global::Epic.OnlineServices.Utf8String SessionName { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		public global::Epic.OnlineServices.Result? GetResultCode()
		{
			return null;
		}
	}
}
