namespace Epic.OnlineServices.Sanctions
{
	/// <summary>
	/// Managed wrapper over the native sanctions handle; every call marshals options, invokes
	/// native code, then frees the marshalled options.
	/// </summary>
	public sealed class SanctionsInterface : Handle
	{
		#region Constants

		public const int CopyPlayerSanctionByIndexApiLatest = 1;

		public const int CreatePlayerSanctionAppealApiLatest = 1;

		public const int GetPlayerSanctionCountApiLatest = 1;

		/// <summary>
		/// The query options and their callback info are both at version 2; keep them matched if
		/// either changes.
		/// </summary>
		public const int QueryActivePlayerSanctionsApiLatest = 2;

		public const int QueryActivePlayerSanctionsCallbackInfoApiLatest = 2;
		#endregion

		#region Constructors and Destructors

		public SanctionsInterface()
		{
		}

		public SanctionsInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}
		#endregion

		#region Methods

		/// <summary>
		/// Fetch sanction information for a user
		/// </summary>
		/// <param name="options">The sanction index request.</param>
		/// <param name="OutPlayerSanction">Receives the information about the user sanction.</param>
		public Result CopyPlayerSanctionByIndex(ref CopyPlayerSanctionByIndexOptions options, out PlayerSanction? OutPlayerSanction)
		{
			var optionsInternal = new CopyPlayerSanctionByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			var OutPlayerSanctionAddress = System.IntPtr.Zero;
			// The output stays zero when native code copies nothing, so the release below is
			// skipped.
			var funcResult = Bindings.EOS_Sanctions_CopyPlayerSanctionByIndex(InnerHandle, ref optionsInternal, out OutPlayerSanctionAddress);
			// Options are freed right after the call, because native code does not keep them.
			Helper.Dispose(ref optionsInternal);
			// Read the record before releasing it; the managed copy must not depend on native
			// memory.
			Helper.Get<PlayerSanctionInternal, PlayerSanction>(OutPlayerSanctionAddress, out OutPlayerSanction);

			if (OutPlayerSanctionAddress != System.IntPtr.Zero)
			{
				// The native copy belongs to the caller and must be released exactly once here.
				Bindings.EOS_Sanctions_PlayerSanction_Release(OutPlayerSanctionAddress);
			}

			return funcResult;
		}

		/// <summary>
		/// The total number of sanctions for a given user.
		/// </summary>
		/// <param name="options">The Product User ID of the local user who queried for their sanctions</param>
		/// <returns>The number of sanctions present against the given user</returns>
		public uint GetPlayerSanctionCount(ref GetPlayerSanctionCountOptions options)
		{
			var optionsInternal = new GetPlayerSanctionCountOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_Sanctions_GetPlayerSanctionCount(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		/// <summary>
		/// Query the active sanctions of an EOS user
		/// </summary>
		/// <param name="options">Structure containing the input parameters</param>
		/// <param name="ClientData">Arbitrary data that is passed back to you in the CompletionDelegate</param>
		/// <param name="CompletionDelegate">Pointer to be invoked when this operation finishes (whether it succeeds or fails)</param>
		public void QueryActivePlayerSanctions(ref QueryActivePlayerSanctionsOptions options, object ClientData, OnQueryActivePlayerSanctionsCallback CompletionDelegate)
		{
			// Rejects a null delegate before any native memory is allocated, so nothing leaks on
			// this path.
			if (CompletionDelegate == null)
			{
				throw new System.ArgumentNullException("CompletionDelegate");
			}

			var optionsInternal = new QueryActivePlayerSanctionsOptionsInternal();
			optionsInternal.Set(ref options);
			var clientDataAddress = System.IntPtr.Zero;
			// Registers the delegate under a fresh client-data address; the shared static entry
			// point looks it up there later.
			Helper.AddCallback(out clientDataAddress, ClientData, CompletionDelegate);

			Bindings.EOS_Sanctions_QueryActivePlayerSanctions(InnerHandle, ref optionsInternal, clientDataAddress, OnQueryActivePlayerSanctionsCallbackInternalImplementation.GetDelegate());
			// Options are disposed once the call returns; the async result arrives through the
			// callback, not through these options.
			Helper.Dispose(ref optionsInternal);
		}
		#endregion

		public void CreatePlayerSanctionAppeal(ref CreatePlayerSanctionAppealOptions options, object ClientData, CreatePlayerSanctionAppealCallback CompletionDelegate)
		{
			// Throws first so no callback is registered and no options are marshalled for a null
			// delegate.
			if (CompletionDelegate == null)
			{
				throw new System.ArgumentNullException("CompletionDelegate");
			}

			var optionsInternal = new CreatePlayerSanctionAppealOptionsInternal();
			optionsInternal.Set(ref options);
			var clientDataAddress = System.IntPtr.Zero;
			// The registration is removed only when the callback fires, so every request must
			// eventually complete.
			Helper.AddCallback(out clientDataAddress, ClientData, CompletionDelegate);

			Bindings.EOS_Sanctions_CreatePlayerSanctionAppeal(InnerHandle, ref optionsInternal, clientDataAddress, CreatePlayerSanctionAppealCallbackInternalImplementation.GetDelegate());
			Helper.Dispose(ref optionsInternal);
		}
	}
}
