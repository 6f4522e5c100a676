/*
 * Managed data handed to a join-game-accepted callback: the join info string, the local and target
 * accounts, the UI event id and the client data object. JoinGameAcceptedCallbackInfoInternal.Get
 * fills it through the setters. It is exposed through ICallbackInfo.
 */
namespace Epic.OnlineServices.Presence
{
	public struct JoinGameAcceptedCallbackInfo : ICallbackInfo
	{
		private object clientData;

		private Utf8String joinInfo;

		private EpicAccountId localUserId;

		private EpicAccountId targetUserId;

		private ulong uiEventId;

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
		public readonly Utf8String JoinInfo()
		{
			return joinInfo;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void JoinInfo(Utf8String value)
		{
			joinInfo = value;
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

		[System.Runtime.CompilerServices.SpecialName]
		public readonly ulong UiEventId()
		{
			return uiEventId;
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void UiEventId(ulong value)
		{
			uiEventId = value;
		}

		/// <summary>
		/// Satisfies ICallbackInfo by forwarding to the ClientData getter.
		/// </summary>
		public object GetClientData()
		{
			return ClientData();
		}

		/// <summary>
		/// The struct has no result field, so the interface method always returns null. Code that
		/// reads GetResultCode generically must treat null as "no code" for this callback.
		/// </summary>
		public Result? GetResultCode()
		{
			return null;
		}
	}
}
