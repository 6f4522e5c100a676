/*
 * Converts the UI interface's option structs and callback payloads between managed code and the
 * native SDK. Each public struct holds managed values such as EpicAccountId, bool and object. Its
 * *Internal twin mirrors the native memory layout with int flags and IntPtr handles. Outgoing
 * options take this path: the caller fills the public struct, the Internal struct's Set copies it
 * in, stamping ApiVersion 1 and converting through Helper.Set, and Dispose later releases what Set
 * allocated. Incoming callbacks take the reverse path: native code calls a static HandleCallback
 * through a cached delegate, which finds the registered managed callback through Helper, converts
 * the Internal info with Get and invokes it.
 */
using System;
using System.Runtime.InteropServices;
using Epic.OnlineServices.Platform;

namespace Epic.OnlineServices.UI
{
	/// <summary>
	/// Native-side view of the on-screen keyboard options. The enum is copied as is, while the bool
	/// travels as an int flag.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct ConfigureOnScreenKeyboardOptionsInternal : ISettable<ConfigureOnScreenKeyboardOptions>, IDisposable
	{
		/// <summary>
		/// First field of the sequential layout. Every Set in this file writes 1 here before
		/// copying anything else.
		/// </summary>
		private int m_ApiVersion;

		private OnScreenKeyboardBehavior m_KeyboardBehavior;

		private int m_bShowKeyboard;

		public void Set(ref ConfigureOnScreenKeyboardOptions other)
		{
			// Set always calls Dispose first, so whatever an earlier Set stored is released before
			// it is overwritten. Here Dispose is empty, so the call changes nothing.
			Dispose();
			m_ApiVersion = 1;
			m_KeyboardBehavior = other.KeyboardBehavior;
			// Helper.Set turns the managed bool into the int flag that the native layout expects.
			Helper.Set(other.ShowKeyboard, ref m_bShowKeyboard);
		}

		public void Dispose()
		{
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct GetFriendsExclusiveInputOptions
	{
		/// <summary>
		/// Managed account id. The Internal struct carries it as an IntPtr produced by Helper.Set.
		/// </summary>
		private EpicAccountId m_LocalUserId;

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetFriendsExclusiveInputOptionsInternal : ISettable<GetFriendsExclusiveInputOptions>, IDisposable
	{
		private int m_ApiVersion;

		/// <summary>
		/// Handle made from the EpicAccountId by Helper.Set. It stays held until Dispose hands it
		/// to Helper.Dispose.
		/// </summary>
		private IntPtr m_LocalUserId;

		public void Set(ref GetFriendsExclusiveInputOptions other)
		{
			// Releasing the previous handle first means calling Set twice on one instance does not
			// leave the earlier handle un-disposed.
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			// The field is passed by ref, so Helper.Dispose can act on the stored handle itself
			// rather than on a copy of it.
			Helper.Dispose(ref m_LocalUserId);
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct GetFriendsVisibleOptions
	{
		private EpicAccountId m_LocalUserId;

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetFriendsVisibleOptionsInternal : ISettable<GetFriendsVisibleOptions>, IDisposable
	{
		private int m_ApiVersion;

		/// <summary>
		/// Same handle rule as the exclusive-input options: Set fills it and Dispose releases it.
		/// </summary>
		private IntPtr m_LocalUserId;

		public void Set(ref GetFriendsVisibleOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
	/// <summary>
	/// Carries only the version field. Set copies nothing from the public options, because the
	/// native struct needs no other data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetToggleFriendsButtonOptionsInternal : ISettable<GetToggleFriendsButtonOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref GetToggleFriendsButtonOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
	/// <summary>
	/// Version-only struct, like the toggle-button options. Its Dispose has nothing to free.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct GetToggleFriendsKeyOptionsInternal : ISettable<GetToggleFriendsKeyOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref GetToggleFriendsKeyOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
	/// <summary>
	/// Completion data handed to the managed hide-friends callback. ClientData is the object
	/// supplied when the call was registered.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct HideFriendsCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;

		private object m_ClientData;

		private EpicAccountId m_LocalUserId;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}
			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		/// <summary>
		/// Always returns a value, the stored ResultCode. The notification-style infos below return
		/// null here instead.
		/// </summary>
		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
	/// <summary>
	/// Native layout of the hide-friends result. ResultCode comes first, then raw pointers for the
	/// client data and the account.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct HideFriendsCallbackInfoInternal : ICallbackInfoInternal, IGettable<HideFriendsCallbackInfo>
	{
		private Result m_ResultCode;

		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		/// <summary>
		/// Raw client-data pointer. Helper's callback lookup can read it through
		/// ICallbackInfoInternal before any conversion takes place.
		/// </summary>
		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out HideFriendsCallbackInfo output)
		{
			// Starting from default makes every output field defined before the individual copies
			// below.
			output = default(HideFriendsCallbackInfo);
			output.ResultCode = m_ResultCode;
			// Helper.Get maps the native client-data pointer back to the managed object that was
			// registered with the call.
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			// Converts the native account handle into an EpicAccountId.
			Helper.Get(m_LocalUserId, out EpicAccountId to2);
			output.LocalUserId = to2;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct HideFriendsOptions
	{
		private EpicAccountId m_LocalUserId;

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct HideFriendsOptionsInternal : ISettable<HideFriendsOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_LocalUserId;

		public void Set(ref HideFriendsOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			Helper.Set(other.LocalUserId, ref m_LocalUserId);
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_LocalUserId);
		}
	}
	/// <summary>
	/// Version-only options for querying whether the social overlay is paused.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct IsSocialOverlayPausedOptionsInternal : ISettable<IsSocialOverlayPausedOptions>, IDisposable
	{
		private int m_ApiVersion;

		public void Set(ref IsSocialOverlayPausedOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
		}

		public void Dispose()
		{
		}
	}
	/// <summary>
	/// Payload for memory-monitor notifications. It has no result code, and MemoryStatus is exposed
	/// as a raw pointer.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct MemoryMonitorCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;

		/// <summary>
		/// Passed through unchanged from native memory. Its contents are not interpreted anywhere
		/// in this code.
		/// </summary>
		private IntPtr m_MemoryStatus;

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public IntPtr MemoryStatus
		{
			get
			{
				return m_MemoryStatus;
			}
			set
			{
				m_MemoryStatus = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			// null signals that this callback kind carries no Result at all.
			return null;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct MemoryMonitorCallbackInfoInternal : ICallbackInfoInternal, IGettable<MemoryMonitorCallbackInfo>
	{
		private IntPtr m_ClientData;

		private IntPtr m_MemoryStatus;

		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out MemoryMonitorCallbackInfo output)
		{
			output = default(MemoryMonitorCallbackInfo);
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			// Copied as a plain pointer, with no Helper conversion.
			output.MemoryStatus = m_MemoryStatus;
		}
	}
	/// <summary>
	/// Supplies the single delegate that native code calls for display-settings updates. The
	/// delegate is created on first access.
	/// </summary>
	internal static class OnDisplaySettingsUpdatedCallbackInternalImplementation
	{
		/// <summary>
		/// This static reference keeps the delegate object reachable for as long as native code may
		/// hold a pointer to it.
		/// </summary>
		private static OnDisplaySettingsUpdatedCallbackInternal s_Delegate;

		public static OnDisplaySettingsUpdatedCallbackInternal GetInstance
		{
			get
			{
				// Lazy creation. Every later read returns the same delegate instance.
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		/// <summary>
		/// Marks the static method as a native-to-managed entry point for Mono/IL2CPP ahead-of-time
		/// builds.
		/// </summary>
		[MonoPInvokeCallback(typeof(OnDisplaySettingsUpdatedCallbackInternal))]
		public static void HandleCallback(ref OnDisplaySettingsUpdatedCallbackInfoInternal data)
		{
			// TryGetCallback leaves the registration in place, so the same managed callback can
			// fire for every later update. If no callback is found, nothing runs.
			if (Helper.TryGetCallback<OnDisplaySettingsUpdatedCallbackInfoInternal, OnDisplaySettingsUpdatedCallback, OnDisplaySettingsUpdatedCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct OnDisplaySettingsUpdatedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;

		/// <summary>
		/// These are managed bools here, but the Internal struct stores them as int flags.
		/// </summary>
		private bool m_bIsFullscreen;

		private bool m_bIsPrimaryDisplay;

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public bool IsFullscreen
		{
			get
			{
				return m_bIsFullscreen;
			}
			set
			{
				m_bIsFullscreen = value;
			}
		}

		public bool IsPrimaryDisplay
		{
			get
			{
				return m_bIsPrimaryDisplay;
			}
			set
			{
				m_bIsPrimaryDisplay = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return null;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnDisplaySettingsUpdatedCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnDisplaySettingsUpdatedCallbackInfo>
	{
		private IntPtr m_ClientData;

		/// <summary>
		/// Stored as an int in native memory. Get converts it to a bool through Helper.Get.
		/// </summary>
		private int m_bIsFullscreen;

		private int m_bIsPrimaryDisplay;

		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out OnDisplaySettingsUpdatedCallbackInfo output)
		{
			output = default(OnDisplaySettingsUpdatedCallbackInfo);
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			Helper.Get(m_bIsFullscreen, out bool to2);
			output.IsFullscreen = to2;
			Helper.Get(m_bIsPrimaryDisplay, out bool to3);
			output.IsPrimaryDisplay = to3;
		}
	}
	/// <summary>
	/// Entry point for the hide-friends completion. It uses the same cached-delegate scheme as the
	/// display-settings handler.
	/// </summary>
	internal static class OnHideFriendsCallbackInternalImplementation
	{
		private static OnHideFriendsCallbackInternal s_Delegate;

		public static OnHideFriendsCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnHideFriendsCallbackInternal))]
		public static void HandleCallback(ref HideFriendsCallbackInfoInternal data)
		{
			// TryGetAndRemoveCallback drops the registration once it has been found, so each
			// registered hide-friends callback runs at most once.
			if (Helper.TryGetAndRemoveCallback<HideFriendsCallbackInfoInternal, OnHideFriendsCallback, HideFriendsCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	internal static class OnMemoryMonitorCallbackInternalImplementation
	{
		private static OnMemoryMonitorCallbackInternal s_Delegate;

		public static OnMemoryMonitorCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnMemoryMonitorCallbackInternal))]
		public static void HandleCallback(ref MemoryMonitorCallbackInfoInternal data)
		{
			// Uses the non-removing lookup, like display settings, so the memory-monitor callback
			// stays registered across calls.
			if (Helper.TryGetCallback<MemoryMonitorCallbackInfoInternal, OnMemoryMonitorCallback, MemoryMonitorCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	internal static class OnScreenKeyboardRequestedCallbackInternalImplementation
	{
		private static OnScreenKeyboardRequestedCallbackInternal s_Delegate;

		public static OnScreenKeyboardRequestedCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnScreenKeyboardRequestedCallbackInternal))]
		public static void HandleCallback(ref OnScreenKeyboardRequestedCallbackInfoInternal data)
		{
			// Keyboard requests also use the non-removing lookup, so one registration can receive
			// many requests.
			if (Helper.TryGetCallback<OnScreenKeyboardRequestedCallbackInfoInternal, OnScreenKeyboardRequestedCallback, OnScreenKeyboardRequestedCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct OnScreenKeyboardRequestedCallbackInfo : ICallbackInfo
	{
		private object m_ClientData;

		private OnScreenKeyboardType m_KeyboardType;

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public OnScreenKeyboardType KeyboardType
		{
			get
			{
				return m_KeyboardType;
			}
			set
			{
				m_KeyboardType = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return null;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnScreenKeyboardRequestedCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnScreenKeyboardRequestedCallbackInfo>
	{
		private IntPtr m_ClientData;

		/// <summary>
		/// The enum is copied directly, with no conversion step.
		/// </summary>
		private OnScreenKeyboardType m_KeyboardType;

		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out OnScreenKeyboardRequestedCallbackInfo output)
		{
			output = default(OnScreenKeyboardRequestedCallbackInfo);
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			output.KeyboardType = m_KeyboardType;
		}
	}
	internal static class OnShowBlockPlayerCallbackInternalImplementation
	{
		private static OnShowBlockPlayerCallbackInternal s_Delegate;

		public static OnShowBlockPlayerCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnShowBlockPlayerCallbackInternal))]
		public static void HandleCallback(ref OnShowBlockPlayerCallbackInfoInternal data)
		{
			// Block-player results are delivered once. The registration is removed as soon as it
			// is looked up.
			if (Helper.TryGetAndRemoveCallback<OnShowBlockPlayerCallbackInfoInternal, OnShowBlockPlayerCallback, OnShowBlockPlayerCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct OnShowBlockPlayerCallbackInfo : ICallbackInfo
	{
		/// <summary>
		/// ResultCode comes back as non-null from GetResultCode, as it does for the other
		/// completion infos.
		/// </summary>
		private Result m_ResultCode;

		private object m_ClientData;

		private EpicAccountId m_LocalUserId;

		private EpicAccountId m_TargetUserId;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}
			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public EpicAccountId TargetUserId
		{
			get
			{
				return m_TargetUserId;
			}
			set
			{
				m_TargetUserId = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnShowBlockPlayerCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnShowBlockPlayerCallbackInfo>
	{
		/// <summary>
		/// Field order matches the native struct: result, client data, local user, then target
		/// user.
		/// </summary>
		private Result m_ResultCode;

		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_TargetUserId;

		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out OnShowBlockPlayerCallbackInfo output)
		{
			output = default(OnShowBlockPlayerCallbackInfo);
			output.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			Helper.Get(m_LocalUserId, out EpicAccountId to2);
			output.LocalUserId = to2;
			// The target account goes through the same handle-to-EpicAccountId conversion as the
			// local user.
			Helper.Get(m_TargetUserId, out EpicAccountId to3);
			output.TargetUserId = to3;
		}
	}
	internal static class OnShowFriendsCallbackInternalImplementation
	{
		private static OnShowFriendsCallbackInternal s_Delegate;

		public static OnShowFriendsCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnShowFriendsCallbackInternal))]
		public static void HandleCallback(ref ShowFriendsCallbackInfoInternal data)
		{
			// Show-friends completions remove their registration on lookup, as the other one-shot
			// handlers do.
			if (Helper.TryGetAndRemoveCallback<ShowFriendsCallbackInfoInternal, OnShowFriendsCallback, ShowFriendsCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	internal static class OnShowNativeProfileCallbackInternalImplementation
	{
		private static OnShowNativeProfileCallbackInternal s_Delegate;

		public static OnShowNativeProfileCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnShowNativeProfileCallbackInternal))]
		public static void HandleCallback(ref ShowNativeProfileCallbackInfoInternal data)
		{
			// Native profile completions are also one-shot and are removed on lookup.
			if (Helper.TryGetAndRemoveCallback<ShowNativeProfileCallbackInfoInternal, OnShowNativeProfileCallback, ShowNativeProfileCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	internal static class OnShowReportPlayerCallbackInternalImplementation
	{
		private static OnShowReportPlayerCallbackInternal s_Delegate;

		public static OnShowReportPlayerCallbackInternal GetInstance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleCallback;
				}
				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnShowReportPlayerCallbackInternal))]
		public static void HandleCallback(ref OnShowReportPlayerCallbackInfoInternal data)
		{
			// Report-player results follow the same removing lookup as block-player.
			if (Helper.TryGetAndRemoveCallback<OnShowReportPlayerCallbackInfoInternal, OnShowReportPlayerCallback, OnShowReportPlayerCallbackInfo>(ref data, out var callback, out var callbackResult))
			{
				callback(ref callbackResult);
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct OnShowReportPlayerCallbackInfo : ICallbackInfo
	{
		private Result m_ResultCode;

		private object m_ClientData;

		private EpicAccountId m_LocalUserId;

		private EpicAccountId m_TargetUserId;

		public Result ResultCode
		{
			get
			{
				return m_ResultCode;
			}
			set
			{
				m_ResultCode = value;
			}
		}

		public object ClientData
		{
			get
			{
				return m_ClientData;
			}
			set
			{
				m_ClientData = value;
			}
		}

		public EpicAccountId LocalUserId
		{
			get
			{
				return m_LocalUserId;
			}
			set
			{
				m_LocalUserId = value;
			}
		}

		public EpicAccountId TargetUserId
		{
			get
			{
				return m_TargetUserId;
			}
			set
			{
				m_TargetUserId = value;
			}
		}

		public object GetClientData()
		{
			return ClientData;
		}

		public Result? GetResultCode()
		{
			return ResultCode;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct OnShowReportPlayerCallbackInfoInternal : ICallbackInfoInternal, IGettable<OnShowReportPlayerCallbackInfo>
	{
		private Result m_ResultCode;

		private IntPtr m_ClientData;

		private IntPtr m_LocalUserId;

		private IntPtr m_TargetUserId;

		public IntPtr ClientDataHandle => m_ClientData;

		public void Get(out OnShowReportPlayerCallbackInfo output)
		{
			output = default(OnShowReportPlayerCallbackInfo);
			// ResultCode is copied directly. Only the pointer fields need Helper conversions.
			output.ResultCode = m_ResultCode;
			Helper.Get(m_ClientData, out object to);
			output.ClientData = to;
			Helper.Get(m_LocalUserId, out EpicAccountId to2);
			output.LocalUserId = to2;
			Helper.Get(m_TargetUserId, out EpicAccountId to3);
			output.TargetUserId = to3;
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct PauseSocialOverlayOptions
	{
		/// <summary>
		/// Managed bool, sent to native code as the int flag m_bIsPaused.
		/// </summary>
		private bool m_bIsPaused;

		public bool IsPaused
		{
			get
			{
				return m_bIsPaused;
			}
			set
			{
				m_bIsPaused = value;
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct PauseSocialOverlayOptionsInternal : ISettable<PauseSocialOverlayOptions>, IDisposable
	{
		private int m_ApiVersion;

		private int m_bIsPaused;

		public void Set(ref PauseSocialOverlayOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			// Converts the pause flag from bool to int.
			Helper.Set(other.IsPaused, ref m_bIsPaused);
		}

		public void Dispose()
		{
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct PrePresentOptions
	{
		/// <summary>
		/// Caller-supplied native pointer, passed through as is.
		/// </summary>
		private IntPtr m_NativeHandle;

		public IntPtr NativeHandle
		{
			get
			{
				return m_NativeHandle;
			}
			set
			{
				m_NativeHandle = value;
			}
		}
	}
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct PrePresentOptionsInternal : ISettable<PrePresentOptions>, IDisposable
	{
		private int m_ApiVersion;

		private IntPtr m_NativeHandle;

		public void Set(ref PrePresentOptions other)
		{
			Dispose();
			m_ApiVersion = 1;
			// A plain pointer copy, with no Helper.Set conversion, unlike the account-id options.
			m_NativeHandle = other.NativeHandle;
		}

		public void Dispose()
		{
			Helper.Dispose(ref m_NativeHandle);
		}
	}
	/// <summary>
	/// Rectangle in which X and Y are signed, while Width and Height are unsigned and so cannot
	/// hold negative sizes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct Rect
	{
		private int m_X;

		private int m_Y;

		private uint m_Width;

		private uint m_Height;

		public int X
		{
			get
			{
				return m_X;
			}
			set
			{
				m_X = value;
			}
		}

		public int Y
		{
			get
			{
				return m_Y;
			}
			set
			{
				m_Y = value;
			}
		}

		public uint Width
		{
			get
			{
				return m_Width;
			}
			set
			{
				m_Width = value;
			}
		}

		public uint Height
		{
			get
			{
				return m_Height;
			}
			set
			{
				m_Height = value;
			}
		}
	}
	/// <summary>
	/// Native form of Rect. It prefixes ApiVersion and then keeps the same X, Y, Width, Height
	/// order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	internal struct RectInternal : ISettable<Rect>, IDisposable
	{
		private int m_ApiVersion;

		private int m_X;

		private int m_Y;

		private uint m_Width;

		private uint m_Height;

		public void Set(ref Rect other)
		{
			Dispose();
			m_ApiVersion = 1;
			// All four fields are value copies, which is why this struct's Dispose has nothing to
			// release.
			m_X = other.X;
			m_Y = other.Y;
			m_Width = other.Width;
			m_Height = other.Height;
		}

		public void Dispose()
		{
		}
	}
}
