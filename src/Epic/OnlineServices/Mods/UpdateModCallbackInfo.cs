using System;
using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Data containing the result information for an update operation.
	/// </summary>
	public struct UpdateModCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// The Result code for the operation. <see cref="Result.Success" /> indicates that the operation succeeded; other codes indicate errors.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// The Epic Account ID of the user initiating updating the mod.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>
		/// Context that is passed into the UpdateMod function.
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// Unique identifier of the Mod that was updated. Only provided if the call succeeded and exactly one mod was updated.
		/// This field will be null if the call failed or the request resulted in multiple mods being updated (which can currently occur when requesting a series of DLC installations).
		/// </summary>
		public ModIdentifier? Mod { get; set; }

		/// <summary>
		/// Hands back the context object supplied when the update was started.
		/// </summary>
		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always returns a value, so the result code is never reported as missing.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}

	/// <summary>
	/// Sequential layout with 8-byte packing must match the native update callback struct field for
	/// field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct UpdateModCallbackInfoInternal : ICallbackInfoInternal, IGettable<UpdateModCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_ClientData;
		private System.IntPtr m_ModIdentifier;

		public System.IntPtr ClientDataHandle => m_ClientData;

		public void Get(out UpdateModCallbackInfo output)
		{
			output = default(UpdateModCallbackInfo);
			output.ResultCode = m_ResultCode;
			EpicAccountId __savedLocalUserId;
			Helper.Get(m_LocalUserId, out __savedLocalUserId);
			output.LocalUserId = __savedLocalUserId;
			object __savedClientData;
			Helper.Get(m_ClientData, out __savedClientData);
			output.ClientData = __savedClientData;
			ModIdentifier? __savedModIdentifier;
			// A zero pointer leaves Mod null, which happens when the update failed or covered more
			// than one mod.
			Helper.Get<ModIdentifierInternal, ModIdentifier>(m_ModIdentifier, out __savedModIdentifier);
			output.Mod = __savedModIdentifier;
		}
	}
}
