namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Managed event data with client data, a target ProductUserId and a UI event id; GetResultCode
	/// returns null because this struct has no result field.
	/// </summary>
	public struct JoinSessionAcceptedCallbackInfo : ICallbackInfo
	{
		public object ClientData { get; set; }

		public global::Epic.OnlineServices.ProductUserId TargetUserId { get; set; }

		public ulong UiEventId { get; set; }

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
