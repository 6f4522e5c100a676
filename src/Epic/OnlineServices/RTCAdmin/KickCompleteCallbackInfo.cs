/*
 * Managed result passed to an OnKickCompleteCallback: the operation's Result and the caller's
 * clientData object. Both are exposed as properties and through the ICallbackInfo getters.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	public struct KickCompleteCallbackInfo : ICallbackInfo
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

		/// <summary>
		/// Wraps ResultCode in a nullable, which here always has a value.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
}
