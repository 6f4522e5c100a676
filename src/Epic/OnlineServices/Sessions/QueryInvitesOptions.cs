namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Caller-side options carrying a single ProductUserId, converted by
	/// QueryInvitesOptionsInternal.Set.
	/// </summary>
	public struct QueryInvitesOptions
	{
		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }
	}
}
