/*
 * Managed result handed to the ShowFriends completion delegate: a Result, the caller's client
 * object and the local account id. ShowFriendsCallbackInfoInternal.Get fills it from native data.
 */
namespace Epic.OnlineServices.UI
{
	public struct ShowFriendsCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private EpicAccountId m_LocalUserId;

		public readonly Result GetResult()
		{
			return m_ResultCode;
		}

		public void SetResult(Result value)
		{
			m_ResultCode = value;
		}

		public readonly object GetClientObject()
		{
			return m_ClientData;
		}

		public void SetClientObject(object value)
		{
			m_ClientData = value;
		}

		public readonly EpicAccountId GetLocalUserId()
		{
			return m_LocalUserId;
		}

		public void SetLocalUserId(EpicAccountId value)
		{
			m_LocalUserId = value;
		}

		/// <summary>
		/// GetClientData and GetResultCode expose the same values through ICallbackInfo.
		/// </summary>
		public object GetClientData()
		{
			return GetClientObject();
		}

		/// <summary>
		/// The Result converts implicitly to Result?, so this never returns null.
		/// </summary>
		public Result? GetResultCode()
		{
			return GetResult();
		}
	}
}
