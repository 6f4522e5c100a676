/*
 * Holds the user id and filename that the matching Internal struct marshals.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct CopyFileMetadataByFilenameOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String Filename { get; set; }
	}
}
