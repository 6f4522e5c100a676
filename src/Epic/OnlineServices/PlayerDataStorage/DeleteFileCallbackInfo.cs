/*
 * Carries the delete-file completion in managed form and in its native mirror, whose Get turns the
 * result code, client-data pointer and user-id pointer into the struct given to the callback.
 */
using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.PlayerDataStorage
{
	public struct DeleteFileCallbackInfo : ICallbackInfo
	{
		public Result ResultCode { get; set; }

		public object ClientData { get; set; }

		public ProductUserId LocalUserId { get; set; }

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Never null here, because this struct carries a result code.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}

	/// <summary>
	/// Sequential layout puts fields in declared order, so this order must match the native struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct DeleteFileCallbackInfoInternal : ICallbackInfoInternal, IGettable<DeleteFileCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		public IntPtr ClientDataPointer => m_ClientData;

		private IntPtr m_LocalUserId;

		public void Get(out DeleteFileCallbackInfo output)
		{
			output = default(DeleteFileCallbackInfo);
			output.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object garbageClientData);
			output.ClientData = garbageClientData;
			Helper.Get(m_LocalUserId, out ProductUserId garbageLocalUserId);
			output.LocalUserId = garbageLocalUserId;
		}
	}
}
