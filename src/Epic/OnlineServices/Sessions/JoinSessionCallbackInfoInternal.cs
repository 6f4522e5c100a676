/*
 * Sequential native payload for join completion, with the result code placed ahead of the
 * client-data pointer. Get clears the managed struct, copies the result code directly and resolves
 * client data into an object through Helper.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct JoinSessionCallbackInfoInternal : ICallbackInfoInternal, IGettable<global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfo>
	{
		private global::Epic.OnlineServices.Result m_ResultCode;

		private global::System.IntPtr m_ClientData;

		/// <summary>
		/// Returns the raw pointer unconverted, unlike the object that Get produces from it.
		/// </summary>
		public global::System.IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfo other)
		{
			other = default(global::Epic.OnlineServices.Sessions.JoinSessionCallbackInfo);
			other.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object value);
			other.ClientData = value;
		}
	}
}
