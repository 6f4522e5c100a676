/*
 * Caller-side options pairing a ProductUserId with a uint index, converted by
 * GetInviteIdByIndexOptionsInternal.Set.
 */
namespace Epic.OnlineServices.Sessions
{
	public struct GetInviteIdByIndexOptions
	{
		public global::Epic.OnlineServices.ProductUserId LocalUserId { get; set; }

		public uint Index { get; set; }
	}
}
