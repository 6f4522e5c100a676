/*
 * Managed options naming the local account and the target account whose presence is checked.
 * HasPresenceOptionsInternal.Set reads both ids through the getter methods and marshals them.
 */
namespace Epic.OnlineServices.Presence
{
	public struct HasPresenceOptions
	{
		private EpicAccountId localUserId;

		private EpicAccountId targetUserId;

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

		[System.Runtime.CompilerServices.SpecialName]
		public readonly EpicAccountId TargetUserId()
		{
			return targetUserId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void TargetUserId(EpicAccountId value)
		{
			targetUserId = value;
		}
	}
}
