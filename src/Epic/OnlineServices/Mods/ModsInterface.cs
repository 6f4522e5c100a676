using System;

namespace Epic.OnlineServices.Mods
{
	/// <summary>
	/// The Mods Interface is used to manage Downloadable Content (DLC) and Mods that may be available to a user.
	/// </summary>
	public sealed class ModsInterface : Handle
	{
		/// <summary>
		/// The most recent version of the <see cref="CopyModInfo" /> API.
		/// </summary>
		public const int CopyModInfoOptionsApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="EnumerateModsOptions" /> struct.
		/// </summary>
		public const int EnumerateModsOptionsApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="InstallModOptions" /> struct.
		/// </summary>
		public const int InstallModOptionsApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="ModIdentifier" /> struct.
		/// </summary>
		public const int ModIdentifierApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="ModInfo" /> struct.
		/// </summary>
		public const int ModInfoApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="UninstallModOptions" /> struct.
		/// </summary>
		public const int UninstallModOptionsApiLatest = 1;

		/// <summary>
		/// The most recent version of the <see cref="UpdateModOptions" /> struct.
		/// </summary>
		public const int UpdateModOptionsApiLatest = 1;

		/// <summary>
		/// Constructs a new instance of the <see cref="ModsInterface" />.
		/// </summary>
		public ModsInterface()
		{
		}

		/// <summary>
		/// Constructs a new instance of the <see cref="ModsInterface" />.
		/// </summary>
		/// <param name="innerHandle">The pointer that this object will encapsulate.</param>
		public ModsInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// Request information about the mods (DLC and Mods) that have been installed for the current user.
		/// </summary>
		/// <param name="options">The structure containing the users whose mods to get.</param>
		/// <param name="outModInfo">On a successful call, the <see cref="ModInfo" /> of the mods.</param>
		/// <returns><see cref="Result.NoChange" /> if there are no mods matching the provided by the type provided, or an error result if the input data was invalid.</returns>
		public Result CopyModInfo(ref CopyModInfoOptions options, out ModInfo? outModInfo)
		{
			// The options are turned into a native struct that lives only for the duration of this
			// call.
			CopyModInfoOptionsInternal optionsInternal = default(CopyModInfoOptionsInternal);
			optionsInternal.Set(ref options);
			System.IntPtr outModInfoInternal = System.IntPtr.Zero;
			var funcResult = Bindings.EOS_Mods_CopyModInfo(InnerHandle, ref optionsInternal, out outModInfoInternal);
			// The native call has returned, so the marshalled options can be freed straight away.
			Helper.Dispose(ref optionsInternal);
			// Copies the mod list into managed memory before the native copy is released, so
			// outModInfo stays valid afterwards.
			Helper.Get<ModInfoInternal, ModInfo>(outModInfoInternal, out outModInfo);
			// The native side may hand back no list, for example on error or when nothing matches;
			// there is then nothing to release.
			if (outModInfoInternal != System.IntPtr.Zero)
			{
				// Frees the native copy the SDK allocated; leaving this out leaks memory on every
				// call.
				Bindings.EOS_Mods_ModInfo_Release(outModInfoInternal);
			}
			return funcResult;
		}

		/// <summary>
		/// Download updated metadata about the installed mods. The application will receive a notification via the callback if any of the metadata about the user's installed mods gets updated.
		/// <para />
		/// This function should be called at startup, and each time a mod is installed to ensure the latest
		/// metadata about the user's mods is known. To ensure optimal performance, this function should always be called at initial load time when any UI may show information about the user's
		/// mods.
		/// <para />
		/// If no information about new mods are available, <see cref="Result.NoChange" /> will be returned in the callback.
		/// </summary>
		/// <param name="options">The input parameters for this function.</param>
		/// <param name="clientData">
		/// Context that is returned in the that is returned in the callback.
		/// <para />
		/// This value is returned to the caller when <see cref="OnEnumerateModsCallback" /> is invoked.
		/// It can also be used to correlate the original call to this function with its associated callback.
		/// This value is not used by the Epic Online Services SDK which just takes the memory address and passes it through;
		/// to ensure thread-safety, all client data should be immutable or otherwise have guards to ensure it doesn't change while the SDK has a reference to it.
		/// </param>
		/// <param name="completionDelegate">A callback that is fired when the async operation completes, either successfully or in error.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when a required parameter is null.</exception>
		public void EnumerateMods(ref EnumerateModsOptions options, object clientData, OnEnumerateModsCallback completionDelegate)
		{
			// Checked first, so a null delegate throws before any native memory is allocated or
			// any callback is registered.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}
			EnumerateModsOptionsInternal optionsInternal = default(EnumerateModsOptionsInternal);
			optionsInternal.Set(ref options);
			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// Registers the context and delegate and returns the pointer the SDK hands back in the
			// callback to find them.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			// The cached static delegate is passed, so the garbage collector cannot collect it
			// while native code still holds it.
			Bindings.EOS_Mods_EnumerateMods(InnerHandle, ref optionsInternal, clientDataPointer, OnEnumerateModsCallbackInternalImplementation.GetCallback);
			// Freed once the native call returns, leaving the registered callback in place until
			// the result arrives.
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Initiate a request to install a mod into the provided user's mods path, only valid in Native client.
		/// </summary>
		/// <param name="options">The input parameters for this function.</param>
		/// <param name="clientData">Context that is returned in a callback.</param>
		/// <param name="completionDelegate">A callback that is fired when the async operation completes, either successfully or in error.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when a required parameter is null.</exception>
		public void InstallMod(ref InstallModOptions options, object clientData, OnInstallModCallback completionDelegate)
		{
			// Checked first, so a null delegate throws before anything is allocated or registered.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}
			InstallModOptionsInternal optionsInternal = default(InstallModOptionsInternal);
			optionsInternal.Set(ref options);
			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// The registration stays in place until the completion callback takes it back out.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_Mods_InstallMod(InnerHandle, ref optionsInternal, clientDataPointer, OnInstallModCallbackInternalImplementation.GetCallback);
			// The options are released here and are not kept for the later callback.
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Initiate a request to uninstall a mod from the provided user's mods path, only valid in Native client.
		/// </summary>
		/// <param name="options">The input parameters for this function.</param>
		/// <param name="clientData">Context that is returned in a callback.</param>
		/// <param name="completionDelegate">A callback that is fired when the async operation completes, either successfully or in error.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when a required parameter is null.</exception>
		public void UninstallMod(ref UninstallModOptions options, object clientData, OnUninstallModCallback completionDelegate)
		{
			// Checked first, so a null delegate throws before anything is allocated or registered.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}
			UninstallModOptionsInternal optionsInternal = default(UninstallModOptionsInternal);
			optionsInternal.Set(ref options);
			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// The returned pointer is the key the completion callback uses to find this delegate
			// and context.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_Mods_UninstallMod(InnerHandle, ref optionsInternal, clientDataPointer, OnUninstallModCallbackInternalImplementation.GetCallback);
			// The options are freed once the native call returns; only the callback registration
			// stays.
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Initiate a request to update a mod for the user.
		/// </summary>
		/// <param name="options">The input parameters for this function.</param>
		/// <param name="clientData">Context that is returned in a callback.</param>
		/// <param name="completionDelegate">A callback that is fired when the async operation completes, either successfully or in error.</param>
		/// <exception cref="System.ArgumentNullException">Thrown when a required parameter is null.</exception>
		public void UpdateMod(ref UpdateModOptions options, object clientData, OnUpdateModCallback completionDelegate)
		{
			// Checked first, so a null delegate throws before anything is allocated or registered.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}
			UpdateModOptionsInternal optionsInternal = default(UpdateModOptionsInternal);
			optionsInternal.Set(ref options);
			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// Registers the delegate so the native completion can route back to it later.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_Mods_UpdateMod(InnerHandle, ref optionsInternal, clientDataPointer, OnUpdateModCallbackInternalImplementation.GetCallback);
			// The options are freed once the native call returns; only the callback registration
			// stays.
			Helper.Dispose(ref optionsInternal);
		}
	}
}
