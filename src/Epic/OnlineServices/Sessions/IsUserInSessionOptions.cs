/*
 * Caller-side options pairing a session name with a target ProductUserId, converted by
 * IsUserInSessionOptionsInternal.Set.
 */
namespace Epic.OnlineServices.Sessions
{
	public struct IsUserInSessionOptions
	{
		public global::Epic.OnlineServices.Utf8String SessionName { get; set; }

		public global::Epic.OnlineServices.ProductUserId TargetUserId { get; set; }
	}
}
