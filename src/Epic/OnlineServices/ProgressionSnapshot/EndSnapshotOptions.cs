/*
 * Managed options carrying the numeric snapshot id to end, which EndSnapshotOptionsInternal.Set
 * copies by value.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct EndSnapshotOptions
	{
		private uint snapshotId;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly uint SnapshotId()
		{
			return snapshotId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void SnapshotId(uint value)
		{
			snapshotId = value;
		}
	}
}
