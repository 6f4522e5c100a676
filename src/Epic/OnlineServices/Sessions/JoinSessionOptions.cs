namespace Epic.OnlineServices.Sessions
{
	/// <summary>
	/// Caller-side join options: a session name, a SessionDetails handle, the local ProductUserId
	/// and a presence flag.
	/// </summary>
	public struct JoinSessionOptions
	{
		public global::Epic.OnlineServices.Utf8String SessionName { get; set; }

		public global::Epic.OnlineServices.Sessions.SessionDetails SessionInfo { get; set; }

		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }

		public bool PresenceEnabled { get; set; }
	}
}
