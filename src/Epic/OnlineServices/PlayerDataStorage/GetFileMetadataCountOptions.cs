/*
 * Holds the user id that GetFileMetadataCountOptionsInternal turns into a pointer.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct GetFileMetadataCountOptions
	{
		public ProductUserId LocalUserId { get; set; }
	}
}
