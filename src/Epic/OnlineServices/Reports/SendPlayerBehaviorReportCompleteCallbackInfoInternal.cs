/*
 * Native-layout report result. Get copies the Result and turns the client data pointer into an
 * object with Helper.Get. ClientDataHandle exposes the same pointer unconverted.
 */
namespace Epic.OnlineServices.Reports
{
	internal struct SendPlayerBehaviorReportCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SendPlayerBehaviorReportCompleteCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;

		public System.IntPtr ClientDataHandle
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out SendPlayerBehaviorReportCompleteCallbackInfo output)
		{
			output = new SendPlayerBehaviorReportCompleteCallbackInfo();
			output.ResultCode = m_ResultCode;
			object ClientDataPublic;
			Helper.Get(m_ClientData, out ClientDataPublic);
			output.ClientData = ClientDataPublic;
		}
	}
}
