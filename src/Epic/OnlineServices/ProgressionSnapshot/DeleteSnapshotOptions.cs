/*
 * Managed options naming the local product user whose snapshot is deleted.
 * DeleteSnapshotOptionsInternal.Set reads it through the getter.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct DeleteSnapshotOptions
	{
		private ProductUserId localUserId;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly ProductUserId LocalUserId()
		{
			return localUserId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void LocalUserId(ProductUserId value)
		{
			localUserId = value;
		}
	}
}
