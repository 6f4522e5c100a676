using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Output structure containing the results from <see cref="ConnectInterface.UnlinkAccount" />.
	/// </summary>
	public struct UnlinkAccountCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Result from request. <see cref="Result.Success" /> is returned if the operation succeeded.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context passed back from the call.
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The Product User ID for the local user.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		public object GetClientData() { return ClientData; }
		public Result? GetResultCode() { return ResultCode; }
	}

	/// <summary>
	/// Mirrors the native callback struct; layout and field order are fixed.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UnlinkAccountCallbackInfoInternal : ICallbackInfoInternal, IGettable<UnlinkAccountCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		public IntPtr ClientDataHandle { get { return m_ClientData; } }

		/// <summary>
		/// Resolves the stored context handle back to the caller's object.
		/// </summary>
		public void Get(out UnlinkAccountCallbackInfo other)
		{
			other = new UnlinkAccountCallbackInfo();
			other.ResultCode = m_ResultCode;
			object clientData;
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
		}
	}
}
