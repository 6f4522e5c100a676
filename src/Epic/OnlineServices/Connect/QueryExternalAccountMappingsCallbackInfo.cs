using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices;
using Epic.OnlineServices.Auth;


namespace Epic.OnlineServices.Connect
{
	/// <summary>
	/// Output parameters for the <see cref="ConnectInterface.QueryExternalAccountMappings" /> function.
	/// </summary>
	public struct QueryExternalAccountMappingsCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// Result code for the operation.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into <see cref="ConnectInterface.QueryExternalAccountMappings" />
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// The Product User ID passed in to the request.
		/// </summary>
		public ProductUserId LocalUserId { get; set; }

		/// <summary>
		/// Lets shared callback plumbing read the context without knowing the concrete struct type.
		/// </summary>
		public object GetClientData() { return ClientData; }
		public Result? GetResultCode() { return ResultCode; }
	}

	/// <summary>
	/// Field order and packing must match the native callback struct exactly; reordering fields
	/// corrupts every read.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct QueryExternalAccountMappingsCallbackInfoInternal : ICallbackInfoInternal, IGettable<QueryExternalAccountMappingsCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_LocalUserId;
		/// <summary>
		/// Exposed so the dispatcher can find the registered callback before the full conversion
		/// happens.
		/// </summary>
		public IntPtr ClientDataHandle { get { return m_ClientData; } }

		public void Get(out QueryExternalAccountMappingsCallbackInfo other)
		{
			other = new QueryExternalAccountMappingsCallbackInfo();
			other.ResultCode = m_ResultCode;
			object clientData;
			// The native side hands back the same handle that was registered, which is resolved
			// here to the original managed object.
			Helper.Get(m_ClientData, out clientData);
			other.ClientData = clientData;
			ProductUserId localUserId;
			Helper.Get(m_LocalUserId, out localUserId);
			other.LocalUserId = localUserId;
		}
	}
}
