using System;

namespace Epic.OnlineServices.Sanctions
{
	public struct CreatePlayerSanctionAppealCallbackInfo : ICallbackInfo
	{
		#region Properties

		/// <summary>
		/// If the operation succeeded, then this structure is being referenced by the caller is considered valid and can be copied
		/// </summary>
		public Result ResultCode { get; set; }

		/// <summary>
		/// Context that was passed into CreatePlayerSanctionAppeal
		/// </summary>
		public object ClientData { get; set; }

		/// <summary>
		/// Appeal ID of the submitted appeal
		/// </summary>
		public Utf8String SanctionAppealId { get; set; }
		#endregion

		#region Methods

		public Result? GetResultCode()
		{
			return ResultCode;
		}

		public object GetClientData()
		{
			return ClientData;
		}
		#endregion
	}

	/// <summary>
	/// Native callback layout for an appeal result; read only inside the callback, while the native
	/// pointers are still live.
	/// </summary>
	internal struct CreatePlayerSanctionAppealCallbackInfoInternal : ICallbackInfoInternal, IGettable<CreatePlayerSanctionAppealCallbackInfo>
	{
		#region Fields

		private Result m_ResultCode;

		private IntPtr m_ClientData;

		private IntPtr m_SanctionAppealId;
		#endregion

		#region Methods

		public void Get(out CreatePlayerSanctionAppealCallbackInfo output)
		{
			output = default(CreatePlayerSanctionAppealCallbackInfo);
			output.ResultCode = m_ResultCode;

			object ClientDataExternal;
			// Turns the client-data pointer back into the object registered when the appeal was
			// started.
			Helper.Get(m_ClientData, out ClientDataExternal);
			output.ClientData = ClientDataExternal;
			Utf8String SanctionAppealIdExternal;
			// Copies the appeal id into managed memory, because the native string is not kept
			// after the callback returns.
			Helper.Get(m_SanctionAppealId, out SanctionAppealIdExternal);
			output.SanctionAppealId = SanctionAppealIdExternal;
		}

		/// <summary>
		/// Exposes the raw client-data pointer so the callback lookup can find and remove the
		/// registered delegate.
		/// </summary>
		public IntPtr ClientDataPointer => m_ClientData;
		#endregion
	}
}
