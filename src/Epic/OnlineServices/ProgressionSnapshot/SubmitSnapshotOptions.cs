/*
 * Managed options carrying the numeric id of the snapshot to submit, read by
 * SubmitSnapshotOptionsInternal.Set.
 */
namespace Epic.OnlineServices.ProgressionSnapshot
{
	public struct SubmitSnapshotOptions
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
