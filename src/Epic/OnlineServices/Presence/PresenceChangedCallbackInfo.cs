/*
 * Managed data handed to a presence-change callback: the client data object and the local and
 * target account ids. It is built by the internal callback info's Get. It is exposed through
 * ICallbackInfo so the shared helper can reach the client data.
 */
namespace Epic.OnlineServices.Presence
{
	public struct PresenceChangedCallbackInfo : ICallbackInfo
	{
		private object clientData;

		private EpicAccountId localUserId;

		private EpicAccountId targetUserId;

		[System.Runtime.CompilerServices.SpecialName]
		public readonly object ClientData()
		{
			return clientData;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void ClientData(object value)
		{
			clientData = value;
		}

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

		/// <summary>
		/// Forwards to the ClientData getter to satisfy ICallbackInfo.
		/// </summary>
		public object GetClientData()
		{
			return ClientData();
		}

		/// <summary>
		/// The struct has no result field, so this always returns null rather than a Result.
		/// Generic code must not read null as success or failure here.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}
}
