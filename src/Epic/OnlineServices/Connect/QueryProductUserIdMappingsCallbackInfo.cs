using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Output parameters for the <see cref="ConnectInterface.QueryProductUserIdMappings" /> function.
	/// </summary>
	public struct QueryProductUserIdMappingsCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Result code for the operation.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into <see cref="ConnectInterface.QueryProductUserIdMappings" />
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The Product User ID passed in to the request.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Gives generic dispatch code access to the context and result without reflection.
		/// </summary>
		public object GetClientData() { return ClientData; }
		public Result? GetResultCode() { return ResultCode; }
	}

	/// <summary>
	/// Sequential, 8-byte packed to mirror the native struct; the field order cannot change.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryProductUserIdMappingsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryProductUserIdMappingsCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		/// <summary>
		/// Read by the dispatcher to match this result to the pending managed callback.
		/// </summary>
		public IntPtr ClientDataHandle { get { return m_ClientData; } }

		public void Get(out QueryProductUserIdMappingsCallbackInfo other)
		{
			other = new QueryProductUserIdMappingsCallbackInfo();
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
