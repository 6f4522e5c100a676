/*
 * Managed result passed to an OnSendPlayerBehaviorReportCompleteCallback. It holds the Result and
 * the caller's clientData, and GetResultCode returns the Result as a nullable that always has a
 * value.
 */
namespace Epic.OnlineServices.Reports
{
	public struct SendPlayerBehaviorReportCompleteCallbackInfo : ICallbackInfo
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
