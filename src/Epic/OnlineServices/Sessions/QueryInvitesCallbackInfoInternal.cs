/*
 * Sequential native payload for invite-query completion, laid out as the result code, the
 * client-data pointer, then the user pointer. Get clears the managed struct, copies the result
 * code directly and converts both pointers through Helper.
 */
namespace Epic.OnlineServices.Sessions
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal struct QueryInvitesCallbackInfoInternal : ICallbackInfoInternal, IGettable<global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfo>
	{
		private global::Epic.OnlineServices.Result m_ResultCode;

		private global::System.IntPtr m_ClientData;

		private global::System.IntPtr m_LocalUserId;

		/// <summary>
		/// Returns the raw client-data pointer, as ICallbackInfoInternal requires, without the
		/// conversion that Get performs.
		/// </summary>
		public global::System.IntPtr ClientDataAddress
		{
			get
			{
				return m_ClientData;
			}
		}

		public void Get(out global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfo other)
		{
			other = default(global::Epic.OnlineServices.Sessions.QueryInvitesCallbackInfo);
			other.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object value);
			other.ClientData = value;
			Helper.Get(m_LocalUserId, out global::Epic.OnlineServices.ProductUserId value2);
			other.LocalUserId = value2;
		}
	}
}
