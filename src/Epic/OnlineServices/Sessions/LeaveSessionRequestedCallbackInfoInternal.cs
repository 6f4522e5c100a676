/*
 * Sequential native payload for the leave-session request notification. Get starts from a default
 * managed struct and converts each of the three pointers through Helper, producing client data as
 * an object, the user as a ProductUserId and the name as a Utf8String.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct LeaveSessionRequestedCallbackInfoInternal : ICallbackInfoInternal, IGettable<global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfo>
	{
		private global::System.IntPtr m_ClientData;

		private global::System.IntPtr m_LocalUserId;

		private global::System.IntPtr m_SessionName;

		/// <summary>
		/// Required by ICallbackInfoInternal; returns the stored pointer without converting it.
		/// </summary>
		public global::System.IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfo other)
		{
			other = default(global::Epic.OnlineServices.Sessions.LeaveSessionRequestedCallbackInfo);
			Helper.Get(m_ClientData, out object value);
			other.ClientData = value;
			Helper.Get(m_LocalUserId, out global::Epic.OnlineServices.ProductUserId value2);
			other.LocalUserId = value2;
			Helper.Get(m_SessionName, out global::Epic.OnlineServices.Utf8String value3);
			other.SessionName = value3;
		}
	}
}
