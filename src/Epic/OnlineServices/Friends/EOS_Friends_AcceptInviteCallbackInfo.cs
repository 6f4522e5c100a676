/*
 * Carries the outcome of accepting a friend invite from native callback memory into a managed
 * struct. AcceptInviteCallbackInfoInternal mirrors the native layout with raw pointers. Its Get
 * copies the result code directly and turns the client data pointer and both account pointers into
 * managed objects through Helper.Get. Unlike the integrated-platform callback infos, GetResultCode
 * here returns the stored result, so callers see a non-null code.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable IDE1006 // Naming Styles

namespace Epic.OnlineServices.Friends
{
	/// <summary>
	/// Contains information about the result of accepting a single friend request.
	/// </summary>
	public struct AcceptInviteCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;
		public Result ResultCode
		{
			readonly get { return m_ResultCode; }
			set { m_ResultCode = value; }
		}

		private object m_ClientData;
		public object ClientData
		{
			readonly get { return m_ClientData; }
			set { m_ClientData = value; }
		}

		private EpicAccountId m_TargetAccountId;
		public EpicAccountId TargetAccountId
		{
			readonly get { return m_TargetAccountId; }
			set { m_TargetAccountId = value; }
		}

		private EpicAccountId m_LocalAccountId;
		public EpicAccountId LocalAccountId
		{
			readonly get { return m_LocalAccountId; }
			set { m_LocalAccountId = value; }
		}

		public object GetClientData() { return ClientData; }
		public Result? GetResultCode() { return ResultCode; }
	}

	/// <summary>
	/// Sequential order with 8-byte packing fixes each field's offset, and the struct is read in
	/// place from native memory, so reordering fields would shift every pointer read.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack = 8)]
	internal struct AcceptInviteCallbackInfoInternal : ICallbackInfoInternal, IGettable<AcceptInviteCallbackInfo>
	{
		private Result m_ResultCode;
		private IntPtr m_ClientData;
		private IntPtr m_TargetAccountId;
		private IntPtr m_LocalAccountId;

		public IntPtr GetClientDataPointer
		{
			get { return m_ClientData; }
		}

		public void Get(out AcceptInviteCallbackInfo output)
		{
			output = default(AcceptInviteCallbackInfo);
			output.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object OutClientData);
			output.ClientData = OutClientData;
			Helper.Get<EpicAccountId>(m_TargetAccountId, out EpicAccountId OutTargetAccountId);
			output.TargetAccountId = OutTargetAccountId;
			Helper.Get<EpicAccountId>(m_LocalAccountId, out EpicAccountId OutLocalAccountId);
			output.LocalAccountId = OutLocalAccountId;
		}
	}
}
