/*
 * Holds the user id that DeleteCacheOptionsInternal turns into a pointer.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct DeleteCacheOptions
	{
		public ProductUserId LocalUserId { get; set; }
	}
}
