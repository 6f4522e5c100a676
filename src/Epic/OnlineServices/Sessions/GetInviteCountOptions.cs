namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Caller-side options carrying a single ProductUserId, converted by
	/// GetInviteCountOptionsInternal.Set.
	/// </summary>
	public struct GetInviteCountOptions
	{
		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }
	}
}
