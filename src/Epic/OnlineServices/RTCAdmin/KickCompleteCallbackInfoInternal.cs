/*
 * Native-layout kick result. Get builds the public KickCompleteCallbackInfo, copying the Result
 * unchanged and turning the raw client data pointer into an object through Helper.Get.
 * ClientDataHandle exposes that pointer without converting it.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct KickCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<KickCompleteCallbackInfo>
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

		public void Get(out KickCompleteCallbackInfo output)
		{
			output = new KickCompleteCallbackInfo();
			output.ResultCode = m_ResultCode;
			object ClientDataPublic;
			Helper.Get(m_ClientData, out ClientDataPublic);
			output.ClientData = ClientDataPublic;
		}
	}
}
