/*
 * Managed result handed to the ShowNativeProfile completion delegate. It carries the Result, the
 * caller's client object, and both the local and target account ids.
 * ShowNativeProfileCallbackInfoInternal.Get fills each field from native data.
 */
namespace Epic.OnlineServices.UI
{
	public struct ShowNativeProfileCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;
		private EpicAccountId m_LocalUserId;
		private EpicAccountId m_TargetUserId;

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

		public readonly EpicAccountId GetTargetUserId()
		{
			return m_TargetUserId;
		}

		public void SetTargetUserId(EpicAccountId value)
		{
			m_TargetUserId = value;
		}

		/// <summary>
		/// GetClientData returns the same object as GetClientObject, for ICallbackInfo.
		/// </summary>
		public object GetClientData()
		{
			return GetClientObject();
		}

		/// <summary>
		/// Wraps GetResult in a nullable, which is always non-null here.
		/// </summary>
		public Result? GetResultCode()
		{
			return GetResult();
		}
	}
}
