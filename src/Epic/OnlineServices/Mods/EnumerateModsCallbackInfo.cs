using System.Runtime.InteropServices;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// Data containing the result information for an enumeration operation.
	/// </summary>
	public struct EnumerateModsCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// The Result code for the operation. <see cref="Result.Success" /> indicates that the operation succeeded; other codes indicate errors.
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// The Epic Account ID of the user that requested the enumeration.
		/// </summary>
		public EpicAccountId LocalUserId { get; set; }

		/// <summary>
		/// Context that is passed into the EnumerateMods function.
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// Mod Enumeration type for which these mod identifiers were retrieved.
		/// </summary>
		public ModEnumerationType EnumerationType { get; set; }

		/// <summary>
		/// Hands back the context object supplied when the enumeration was started, so a caller can
		/// match this result to its request.
		/// </summary>
		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always returns a value here, so the result code is never reported as missing.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}

	/// <summary>
	/// Sequential layout with 8-byte packing must match the native callback struct; reordering or
	/// adding fields would misread the data passed from native code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct EnumerateModsCallbackInfoInternal : ICallbackInfoInternal, IGettable<EnumerateModsCallbackInfo>
	{
		private Result m_ResultCode;
		private System.IntPtr m_LocalUserId;
		private System.IntPtr m_ClientData;
		private ModEnumerationType m_Type;

		public System.IntPtr ClientDataHandle => m_ClientData;

		public void Get(out EnumerateModsCallbackInfo output)
		{
			// Start from default so any field the native data leaves unset reads as its zero
			// value.
			output = default(EnumerateModsCallbackInfo);
			output.ResultCode = m_ResultCode;
			EpicAccountId __savedLocalUserId;
			Helper.Get(m_LocalUserId, out __savedLocalUserId);
			output.LocalUserId = __savedLocalUserId;
			object __savedClientData;
			// Turns the pointer registered for this call back into the caller's context object.
			Helper.Get(m_ClientData, out __savedClientData);
			output.ClientData = __savedClientData;
			output.EnumerationType = m_Type;
		}
	}
}
