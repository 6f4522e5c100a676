using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Output structure containing the results from <see cref="ConnectInterface.TransferDeviceIdAccount" />.
	/// </summary>
	public struct TransferDeviceIdAccountCallbackInfo : ICallbackInfo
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
	/// Must match the native result layout byte for byte.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct TransferDeviceIdAccountCallbackInfoInternal : ICallbackInfoInternal, IGettable<TransferDeviceIdAccountCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		public IntPtr ClientDataHandle { get { return m_ClientData; } }

		/// <summary>
		/// Copies native fields into a managed struct so nothing points into native memory after
		/// the callback returns.
		/// </summary>
		public void Get(out TransferDeviceIdAccountCallbackInfo other)
		{
			other = new TransferDeviceIdAccountCallbackInfo();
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
