/*
 * Sequential view of the native join-accepted event payload. Get resets the managed struct,
 * converts the client-data and user pointers through Helper, and copies UiEventId as a plain
 * ulong. ClientDataAddress exposes the client-data pointer without conversion, as
 * ICallbackInfoInternal requires.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct JoinSessionAcceptedCallbackInfoInternal : ICallbackInfoInternal, IGettable<global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfo>
	{
		/// <summary>
		/// Client data leads this layout, unlike the result-bearing payloads where m_ResultCode
		/// comes first; the order must match what native code writes.
		/// </summary>
		private global::System.IntPtr m_ClientData;

		private global::System.IntPtr m_TargetUserId;

		private ulong m_UiEventId;

		public global::System.IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfo other)
		{
			other = default(global::Epic.OnlineServices.Sessions.JoinSessionAcceptedCallbackInfo);
			Helper.Get(m_ClientData, out object value);
			other.ClientData = value;
			Helper.Get(m_TargetUserId, out global::Epic.OnlineServices.ProductUserId value2);
			other.TargetUserId = value2;
			other.UiEventId = m_UiEventId;
		}
	}
}
