namespace Epic.OnlineServices.Ecom
{
	/// <summary>
	/// Public result delivered to the handler; Ownerships holds entries for multiple catalog items.
	/// </summary>
	public struct QueryOwnershipBySandboxIdsCallbackInfo : ICallbackInfo
	{
		/// <summary><see cref="Result.Success" /> if ownership information is available for all requested SandboxIds.
		/// <see cref="Result.TooManyRequests" />  if query is throttled.</summary>
		public Result ResultCode { get; set; }

		/// <summary>Info pointer that was passed into the QueryOwnershipBySandboxIds function.</summary>
		public object ClientData { get; set; }

		/// <summary>Epic Online Services Account ID that represents the local user that requested ownership information.</summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>Information about the ownership of multiple catalog items.</summary>
		public SandboxIdItemOwnership[] Ownerships { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Gives the interface a nullable result; this struct always supplies one.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
