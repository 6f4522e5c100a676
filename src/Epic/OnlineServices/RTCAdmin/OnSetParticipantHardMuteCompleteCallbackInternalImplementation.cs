/*
 * Provides the static delegate that RTCAdminInterface.SetParticipantHardMute gives to native code.
 * On completion, it turns the native result into SetParticipantHardMuteCompleteCallbackInfo and
 * calls the registered OnSetParticipantHardMuteCompleteCallback.
 */
namespace Epic.OnlineServices.RTCAdmin
{
	internal static class OnSetParticipantHardMuteCompleteCallbackInternalImplementation
	{
		/// <summary>
		/// Cached on first use, so every hard-mute call passes the same delegate instance and the
		/// static reference keeps it alive.
		/// </summary>
		private static OnSetParticipantHardMuteCompleteCallbackInternal s_Delegate;
		public static OnSetParticipantHardMuteCompleteCallbackInternal Instance
		{
			get
			{
				if (s_Delegate == null)
				{
					s_Delegate = HandleSetParticipantHardMuteComplete;
				}

				return s_Delegate;
			}
		}

		[MonoPInvokeCallback(typeof(OnSetParticipantHardMuteCompleteCallbackInternal))]
		public static void HandleSetParticipantHardMuteComplete(ref SetParticipantHardMuteCompleteCallbackInfoInternal data)
		{
			OnSetParticipantHardMuteCompleteCallback callback;
			SetParticipantHardMuteCompleteCallbackInfo callbackInfo;
			// The callback is invoked only if the helper finds it and returns true; the info is
			// passed by ref.
			if (Helper.TryGetAndRemoveCallback<SetParticipantHardMuteCompleteCallbackInfoInternal, OnSetParticipantHardMuteCompleteCallback, SetParticipantHardMuteCompleteCallbackInfo>(ref data, out callback, out callbackInfo))
			{
				callback(ref callbackInfo);
			}
		}
	}
}
