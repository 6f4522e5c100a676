/*
 * Holds the user id and filename that DeleteFileOptionsInternal turns into pointers.
 */
namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct DeleteFileOptions
	{
		public ProductUserId LocalUserId { get; set; }

		public Utf8String Filename { get; set; }
	}
}
