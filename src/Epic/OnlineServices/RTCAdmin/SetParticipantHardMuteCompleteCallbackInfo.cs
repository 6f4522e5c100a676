/*
 * Managed result passed to an OnSetParticipantHardMuteCompleteCallback. It carries the Result and
 * the caller's clientData object; GetResultCode wraps the Result in a nullable that always holds
 * it.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct SetParticipantHardMuteCompleteCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		private object m_ClientData;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}
			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
