namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Managed completion data pairing a Result with client data; GetResultCode wraps ResultCode,
	/// so the nullable it returns always has a value.
	/// </summary>
	public struct JoinSessionCallbackInfo : ICallbackInfo
	{
		public global::Epic.OnlineServices.Result ResultCode { get; set; }

		public object ClientData { get; set; }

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
