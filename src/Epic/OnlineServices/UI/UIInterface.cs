/*
 * Managed wrapper over the native UI functions, addressed through the inherited InnerHandle. Each
 * option-taking method follows one order: build the matching Internal struct, call Set with the
 * caller's options, and pass it by ref to the Bindings function. It then hands the struct to
 * Helper.Dispose before returning the native result. Methods taking a delegate first reject null,
 * then register it with the client object through Helper.AddCallback and pass that pointer along
 * with a static instance from GetInstance. AddNotify methods also bind the returned id to that
 * registration, which the matching RemoveNotify method releases.
 */
namespace Epic.OnlineServices.UI
{
	public sealed class UIInterface : Handle
	{
		/// <summary>
		/// Integer constants numbered 01 to 25. All equal 1 except ApiVersion08, which is 0, and
		/// ApiVersion18, which is 2.
		/// </summary>
		public const int ApiVersion01 = 1;
		public const int ApiVersion02 = 1;
		public const int ApiVersion03 = 1;
		public const int ApiVersion04 = 1;
		public const int ApiVersion05 = 1;
		public const int ApiVersion06 = 1;
		public const int ApiVersion07 = 1;
		public const int ApiVersion08 = 0;
		public const int ApiVersion09 = 1;
		public const int ApiVersion10 = 1;
		public const int ApiVersion11 = 1;
		public const int ApiVersion12 = 1;
		public const int ApiVersion13 = 1;
		public const int ApiVersion14 = 1;
		public const int ApiVersion15 = 1;
		public const int ApiVersion16 = 1;
		public const int ApiVersion17 = 1;
		public const int ApiVersion18 = 2;
		public const int ApiVersion19 = 1;
		public const int ApiVersion20 = 1;
		public const int ApiVersion21 = 1;
		public const int ApiVersion22 = 1;
		public const int ApiVersion23 = 1;
		public const int ApiVersion24 = 1;
		public const int ApiVersion25 = 1;

		/// <summary>
		/// Builds the wrapper without a native pointer. The other constructor wraps an existing
		/// one, which every method below passes as InnerHandle.
		/// </summary>
		public UIInterface() : base()
		{
		}

		public UIInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// The options struct exists only for the duration of the native call. Helper.Dispose runs
		/// after Bindings returns and before the Result goes back to the caller.
		/// </summary>
		public Result AcknowledgeEventId(ref AcknowledgeEventIdOptions options)
		{
			var optionsInternal = new AcknowledgeEventIdOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_AcknowledgeEventId(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		public ulong AddNotifyDisplaySettingsUpdated(ref AddNotifyDisplaySettingsUpdatedOptions options, object clientData, OnDisplaySettingsUpdatedCallback notificationHandler)
		{
			// The null check runs before the options struct or any callback registration exists. A
			// null handler therefore throws ArgumentNullException with nothing yet created.
			if (notificationHandler == null)
			{
				throw new System.ArgumentNullException("notificationHandler");
			}

			var optionsInternal = new AddNotifyDisplaySettingsUpdatedOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// Helper.AddCallback fills clientDataPointer with the pointer representing this
			// clientData and handler pair. The native call receives only that pointer, not the
			// managed objects.
			Helper.AddCallback(out clientDataPointer, clientData, notificationHandler);

			var funcResult = Bindings.EOS_UI_AddNotifyDisplaySettingsUpdated(InnerHandle, ref optionsInternal, clientDataPointer, OnDisplaySettingsUpdatedCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
			// The id returned by the native call is bound to the registration made above.
			// RemoveNotifyDisplaySettingsUpdated can then release it by id alone, and the same
			// ulong is returned to the caller.
			Helper.AssignNotificationIdToCallback(clientDataPointer, funcResult);
			return funcResult;
		}

		/// <summary>
		/// Same registration sequence as AddNotifyDisplaySettingsUpdated, for memory-monitor
		/// notifications. Keep the returned id for RemoveNotifyMemoryMonitor.
		/// </summary>
		public ulong AddNotifyMemoryMonitor(ref AddNotifyMemoryMonitorOptions options, object clientData, OnMemoryMonitorCallback notificationHandler)
		{
			if (notificationHandler == null)
			{
				throw new System.ArgumentNullException("notificationHandler");
			}

			var optionsInternal = new AddNotifyMemoryMonitorOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, notificationHandler);

			var funcResult = Bindings.EOS_UI_AddNotifyMemoryMonitor(InnerHandle, ref optionsInternal, clientDataPointer, OnMemoryMonitorCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, funcResult);
			return funcResult;
		}

		/// <summary>
		/// Same sequence again. The returned id is what RemoveNotifyOnScreenKeyboardRequested later
		/// needs.
		/// </summary>
		public ulong AddNotifyOnScreenKeyboardRequested(ref AddNotifyOnScreenKeyboardRequestedOptions options, object clientData, OnScreenKeyboardRequestedCallback notificationHandler)
		{
			if (notificationHandler == null)
			{
				throw new System.ArgumentNullException("notificationHandler");
			}

			var optionsInternal = new AddNotifyOnScreenKeyboardRequestedOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, notificationHandler);

			var funcResult = Bindings.EOS_UI_AddNotifyOnScreenKeyboardRequested(InnerHandle, ref optionsInternal, clientDataPointer, OnScreenKeyboardRequestedCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
			Helper.AssignNotificationIdToCallback(clientDataPointer, funcResult);
			return funcResult;
		}

		public Result ConfigureOnScreenKeyboard(ref ConfigureOnScreenKeyboardOptions options)
		{
			var optionsInternal = new ConfigureOnScreenKeyboardOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_ConfigureOnScreenKeyboard(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// The options are disposed before the native return value is converted to bool through
		/// Helper.Get; that conversion reads only funcResult.
		/// </summary>
		public bool GetFriendsExclusiveInput(ref GetFriendsExclusiveInputOptions options)
		{
			var optionsInternal = new GetFriendsExclusiveInputOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_GetFriendsExclusiveInput(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			Helper.Get(funcResult, out bool funcResultReturn);
			return funcResultReturn;
		}

		public bool GetFriendsVisible(ref GetFriendsVisibleOptions options)
		{
			var optionsInternal = new GetFriendsVisibleOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_GetFriendsVisible(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			Helper.Get(funcResult, out bool funcResultReturn);
			return funcResultReturn;
		}

		/// <summary>
		/// Takes no options struct, so nothing is set or disposed. The native NotificationLocation
		/// is returned as is.
		/// </summary>
		public NotificationLocation GetNotificationLocationPreference()
		{
			return Bindings.EOS_UI_GetNotificationLocationPreference(InnerHandle);
		}

		/// <summary>
		/// Returns the native flags directly, with no Helper.Get conversion unlike the bool
		/// queries.
		/// </summary>
		public InputStateButtonFlags GetToggleFriendsButton(ref GetToggleFriendsButtonOptions options)
		{
			var optionsInternal = new GetToggleFriendsButtonOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_GetToggleFriendsButton(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		public KeyCombination GetToggleFriendsKey(ref GetToggleFriendsKeyOptions options)
		{
			var optionsInternal = new GetToggleFriendsKeyOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_GetToggleFriendsKey(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// One-shot asynchronous call. The delegate is registered as for notifications, but no id
		/// is returned or assigned, and the method returns void. Completion is reported only
		/// through completionDelegate.
		/// </summary>
		public void HideFriends(ref HideFriendsOptions options, object clientData, OnHideFriendsCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new HideFriendsOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_UI_HideFriends(InnerHandle, ref optionsInternal, clientDataPointer, OnHideFriendsCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
		}

		public bool IsSocialOverlayPaused(ref IsSocialOverlayPausedOptions options)
		{
			var optionsInternal = new IsSocialOverlayPausedOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_IsSocialOverlayPaused(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			Helper.Get(funcResult, out bool funcResultReturn);
			return funcResultReturn;
		}

		/// <summary>
		/// Passes the flags straight to the native check with no options struct. The native answer
		/// is converted to bool through Helper.Get.
		/// </summary>
		public bool IsValidButtonCombination(InputStateButtonFlags buttonCombination)
		{
			Helper.Get(Bindings.EOS_UI_IsValidButtonCombination(InnerHandle, buttonCombination), out bool funcResultReturn);
			return funcResultReturn;
		}

		/// <summary>
		/// Same pattern for a KeyCombination, passed by value.
		/// </summary>
		public bool IsValidKeyCombination(KeyCombination keyCombination)
		{
			Helper.Get(Bindings.EOS_UI_IsValidKeyCombination(InnerHandle, keyCombination), out bool funcResultReturn);
			return funcResultReturn;
		}

		public Result PauseSocialOverlay(ref PauseSocialOverlayOptions options)
		{
			var optionsInternal = new PauseSocialOverlayOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_PauseSocialOverlay(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		public Result PrePresent(ref PrePresentOptions options)
		{
			var optionsInternal = new PrePresentOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_PrePresent(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// The native registration is removed first. Helper.RemoveCallbackByNotificationId then
		/// drops the managed entry stored under the same id by AssignNotificationIdToCallback.
		/// </summary>
		public void RemoveNotifyDisplaySettingsUpdated(ulong notificationId)
		{
			Bindings.EOS_UI_RemoveNotifyDisplaySettingsUpdated(InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		/// <summary>
		/// Same two-step removal for memory-monitor ids.
		/// </summary>
		public void RemoveNotifyMemoryMonitor(ulong notificationId)
		{
			Bindings.EOS_UI_RemoveNotifyMemoryMonitor(InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		/// <summary>
		/// Same two-step removal for on-screen keyboard ids.
		/// </summary>
		public void RemoveNotifyOnScreenKeyboardRequested(ulong notificationId)
		{
			Bindings.EOS_UI_RemoveNotifyOnScreenKeyboardRequested(InnerHandle, notificationId);
			Helper.RemoveCallbackByNotificationId(notificationId);
		}

		/// <summary>
		/// A fresh ReportInputStateOptionsInternal is built on every call, so each report copies
		/// all current input values. Nothing is kept between calls.
		/// </summary>
		public Result ReportInputState(ref ReportInputStateOptions options)
		{
			var optionsInternal = new ReportInputStateOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_ReportInputState(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		public Result SetDisplayPreference(ref SetDisplayPreferenceOptions options)
		{
			var optionsInternal = new SetDisplayPreferenceOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_SetDisplayPreference(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// The combination is passed on without checking it here. Any rejection by the native side
		/// comes back only as the Result.
		/// </summary>
		public Result SetToggleFriendsButton(ref SetToggleFriendsButtonOptions options)
		{
			var optionsInternal = new SetToggleFriendsButtonOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_SetToggleFriendsButton(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		public Result SetToggleFriendsKey(ref SetToggleFriendsKeyOptions options)
		{
			var optionsInternal = new SetToggleFriendsKeyOptionsInternal();
			optionsInternal.Set(ref options);

			var funcResult = Bindings.EOS_UI_SetToggleFriendsKey(InnerHandle, ref optionsInternal);
			Helper.Dispose(ref optionsInternal);
			return funcResult;
		}

		/// <summary>
		/// The Internal struct holds native pointers for both account ids and releases them through
		/// Helper.Dispose right after the native call. The outcome arrives later through
		/// completionDelegate.
		/// </summary>
		public void ShowBlockPlayer(ref ShowBlockPlayerOptions options, object clientData, OnShowBlockPlayerCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new ShowBlockPlayerOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_UI_ShowBlockPlayer(InnerHandle, ref optionsInternal, clientDataPointer, OnShowBlockPlayerCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same one-shot pattern as HideFriends, carrying only the local account id.
		/// </summary>
		public void ShowFriends(ref ShowFriendsOptions options, object clientData, OnShowFriendsCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new ShowFriendsOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_UI_ShowFriends(InnerHandle, ref optionsInternal, clientDataPointer, OnShowFriendsCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Sends both account ids as pointers. The completion data has the shape of
		/// ShowNativeProfileCallbackInfo, which includes both ids.
		/// </summary>
		public void ShowNativeProfile(ref ShowNativeProfileOptions options, object clientData, OnShowNativeProfileCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new ShowNativeProfileOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_UI_ShowNativeProfile(InnerHandle, ref optionsInternal, clientDataPointer, OnShowNativeProfileCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same one-shot pattern as ShowBlockPlayer, with its own options type and static callback
		/// instance.
		/// </summary>
		public void ShowReportPlayer(ref ShowReportPlayerOptions options, object clientData, OnShowReportPlayerCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new ShowReportPlayerOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_UI_ShowReportPlayer(InnerHandle, ref optionsInternal, clientDataPointer, OnShowReportPlayerCallbackInternalImplementation.GetInstance());
			Helper.Dispose(ref optionsInternal);
		}
	}
}
