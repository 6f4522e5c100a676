using System;
using App.Strings;

namespace Epic.OnlineServices.IntegratedPlatform
{
	/// <summary>
	/// The Integrated Platform Interface is used to manage the EOS SDK's integration with a parent platform.
	/// </summary>
	public sealed class IntegratedPlatformInterface : Handle
	{
		/// <summary>
		/// The parameterless constructor leaves the wrapper without a native handle; calls made
		/// through it pass whatever InnerHandle the base class holds.
		/// </summary>
		public IntegratedPlatformInterface()
		{
		}

		/// <summary>
		/// Wraps an existing native interface handle; this class does not release it.
		/// </summary>
		public IntegratedPlatformInterface(IntPtr innerHandle) : base(innerHandle)
		{
		}

		public const int AddNotifyLoginStatusApiVersion = 1;

		public const int ClearPreLogoutApiVersion = 1;

		public const int CreateContainerApiVersion = 1;

		public const int FinalizeLogoutApiVersion = 1;

		public const int SetLoginStatusApiVersion = 1;

		public const int SetPreLogoutApiVersion = 1;

		public const int ContainerAddApiVersion = 1;

		public const int WindowsSteamContainerAddApiVersion = 1;

		public const int MaxPlatformBufferSize = 4096;

		public const int WindowsSteamInitOptionsApiVersion = 3;

		/// <summary>
		/// Initialised from a generated string table entry; its content is not spelled out here.
		/// </summary>
		public static readonly Utf8String ReservedString = (Utf8String)StringTable.BMG();

		/// <summary>
		/// Registers to receive notifications about when a local user's login status changes.
		/// </summary>
		/// <returns>
		/// Registration ID that can be used to remove the handler via <see cref="RemoveNotifyUserLoginStatusChanged" />.
		/// </returns>
		public ulong AddNotifyUserLoginStatusChanged(ref AddNotifyUserLoginStatusChangedOptions options, object clientData, OnUserLoginStatusChangedCallback userLoginStatusChangedCallback)
		{
			// Checked before anything is allocated, so a null callback throws without leaving a
			// registered entry or marshalled options behind.
			if (userLoginStatusChangedCallback == null)
			{
				throw new ArgumentNullException(StringTable.BMf());
			}

			// The native call reads only the internal copy, so the public options must be
			// marshalled first and freed once the call returns.
			var optionsInternal = default(AddNotifyUserLoginStatusChangedOptionsInternal);
			optionsInternal.Set(ref options);

			var clientDataPointer = IntPtr.Zero;
			// The callback is stored before the native call because notifications find it again
			// through this client data pointer.
			Helper.AddCallback(out clientDataPointer, clientData, userLoginStatusChangedCallback);

			var funcResult = Bindings.EOS_IntegratedPlatform_AddNotifyUserLoginStatusChanged(InnerHandle, ref optionsInternal, clientDataPointer, OnUserLoginStatusChangedCallbackInternalImplementation.GetCallbackInstance);

			Helper.Dispose(ref optionsInternal);

			// Binding the returned notification ID to the stored callback is what lets
			// RemoveNotifyUserLoginStatusChanged find and drop it later.
			Helper.AssignNotificationIdToCallback(clientDataPointer, funcResult);
			return funcResult;
		}

		/// <summary>
		/// Removes the currently registered pre-logout callback.
		/// </summary>
		public void ClearUserPreLogoutCallback(ref ClearUserPreLogoutCallbackOptions options)
		{
			var optionsInternal = default(ClearUserPreLogoutCallbackOptionsInternal);
			optionsInternal.Set(ref options);

			Bindings.EOS_IntegratedPlatform_ClearUserPreLogoutCallback(InnerHandle, ref optionsInternal);

			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Creates a new IntegratedPlatformOptionsContainer instance.
		/// </summary>
		public static Result CreateOptionsContainer(ref CreateIntegratedPlatformOptionsContainerOptions options, out IntegratedPlatformOptionsContainer outIntegratedPlatformOptionsContainerHandle)
		{
			var optionsInternal = default(CreateIntegratedPlatformOptionsContainerOptionsInternal);
			optionsInternal.Set(ref options);

			var outIntegratedPlatformOptionsContainerHandleAddress = IntPtr.Zero;

			// This is a static call with no interface handle; the container comes back through an
			// out address.
			var funcResult = Bindings.EOS_IntegratedPlatform_CreateIntegratedPlatformOptionsContainer(ref optionsInternal, out outIntegratedPlatformOptionsContainerHandleAddress);

			Helper.Dispose(ref optionsInternal);

			// The handle is wrapped whatever the result code, so check funcResult before using the
			// container.
			Helper.Get(outIntegratedPlatformOptionsContainerHandleAddress, out outIntegratedPlatformOptionsContainerHandle);

			return funcResult;
		}

		/// <summary>
		/// Finalizes a user logout that was deferred.
		/// </summary>
		public Result FinalizeDeferredUserLogout(ref FinalizeDeferredUserLogoutOptions options)
		{
			var optionsInternal = default(FinalizeDeferredUserLogoutOptionsInternal);
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_IntegratedPlatform_FinalizeDeferredUserLogout(InnerHandle, ref optionsInternal);

			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		/// <summary>
		/// Unregisters a previously bound user login status changed handler.
		/// </summary>
		public void RemoveNotifyUserLoginStatusChanged(ulong inNotificationId)
		{
			// Native removal comes first so no further notification can arrive for a callback that
			// has already been dropped from the managed table.
			Bindings.EOS_IntegratedPlatform_RemoveNotifyUserLoginStatusChanged(InnerHandle, inNotificationId);
			Helper.RemoveCallbackByNotificationId(inNotificationId);
		}

		/// <summary>
		/// Sets a user's login status.
		/// </summary>
		public Result SetUserLoginStatus(ref SetUserLoginStatusOptions options)
		{
			var optionsInternal = default(SetUserLoginStatusOptionsInternal);
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_IntegratedPlatform_SetUserLoginStatus(InnerHandle, ref optionsInternal);

			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}

		/// <summary>
		/// Registers a callback that is consulted before a user is logged out.
		/// </summary>
		public Result SetUserPreLogoutCallback(ref SetUserPreLogoutCallbackOptions options, object clientData, OnUserPreLogoutCallback inUserPreLogoutCallback)
		{
			if (inUserPreLogoutCallback == null)
			{
				throw new ArgumentNullException(StringTable.BMf());
			}

			var optionsInternal = default(SetUserPreLogoutCallbackOptionsInternal);
			optionsInternal.Set(ref options);

			var clientDataPointer = IntPtr.Zero;
			// Unlike the login status registration, no notification ID is assigned, and the stored
			// entry is removed on the first pre-logout call it handles.
			Helper.AddCallback(out clientDataPointer, clientData, inUserPreLogoutCallback);

			var funcResult = Bindings.EOS_IntegratedPlatform_SetUserPreLogoutCallback(InnerHandle, ref optionsInternal, clientDataPointer, OnUserPreLogoutCallbackInternalImplementation.GetCallbackInstance);

			Helper.Dispose(ref optionsInternal);

			return funcResult;
		}
	}
}
