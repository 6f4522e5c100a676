/*
 * Managed options holding only the local account id, which
 * CreatePresenceModificationOptionsInternal.Set reads through the LocalUserId getter.
 */
namespace Epic.OnlineServices.Presence
{
	public struct CreatePresenceModificationOptions
	{
		private EpicAccountId localUserId;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly EpicAccountId LocalUserId()
		{
			return localUserId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void LocalUserId(EpicAccountId value)
		{
			localUserId = value;
		}
	}
}
