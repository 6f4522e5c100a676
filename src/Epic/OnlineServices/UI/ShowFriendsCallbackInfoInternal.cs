/*
 * Native layout of the ShowFriends completion data. Get converts it into ShowFriendsCallbackInfo.
 * GetClientDataAddress returns the raw client-data pointer without resolving it.
 */
namespace Epic.OnlineServices.UI
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 8)]
	internal struct ShowFriendsCallbackInfoInternal : ICallbackInfoInternal, IGettable<ShowFriendsCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_LocalUserId;

		public System.IntPtr GetClientDataAddress()
		{
			return m_ClientData;
		}

		public void Get(out ShowFriendsCallbackInfo output)
		{
			// Get starts from a default struct, copies the Result, then uses Helper.Get to resolve
			// the client-data pointer to its object and the account pointer to an EpicAccountId.
			output = default(ShowFriendsCallbackInfo);
			output.SetResult(m_ResultCode);
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			output.SetClientObject(clientData);
			EpicAccountId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			output.SetLocalUserId(localUserId);
		}
	}
}
