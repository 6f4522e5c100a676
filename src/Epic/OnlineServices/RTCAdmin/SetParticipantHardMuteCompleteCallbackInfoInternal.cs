/*
 * Native-layout hard-mute result. Get copies the Result and converts the client data pointer into
 * an object with Helper.Get. ClientDataHandle returns that pointer raw, without conversion.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal struct SetParticipantHardMuteCompleteCallbackInfoInternal : ICallbackInfoInternal, IGettable<SetParticipantHardMuteCompleteCallbackInfo>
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

		public void Get(out SetParticipantHardMuteCompleteCallbackInfo output)
		{
			output = new SetParticipantHardMuteCompleteCallbackInfo();
			output.ResultCode = m_ResultCode;
			object ClientDataPublic;
			Helper.Get(m_ClientData, out ClientDataPublic);
			output.ClientData = ClientDataPublic;
		}
	}
}
