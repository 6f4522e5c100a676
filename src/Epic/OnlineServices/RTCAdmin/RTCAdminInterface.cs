/*
 * Wraps a native RTC admin handle and exposes its calls. Each method builds an internal options
 * struct from the caller's options, calls the native binding with InnerHandle, then disposes the
 * options. The two Copy methods return a Result synchronously and convert an out token pointer
 * into a managed UserToken before releasing it. Kick, QueryJoinRoomToken and
 * SetParticipantHardMute are asynchronous: each registers the caller's delegate and clientData
 * through Helper.AddCallback, and the matching static handler class later routes the native
 * completion back to it.
 */
using System;

namespace Epic.OnlineServices.RTCAdmin
{
	public sealed class RTCAdminInterface : Handle
	{
		/// <summary>
		/// Version numbers that the options structs write into their m_ApiVersion field before a
		/// native call.
		/// </summary>
		public const int CopyUserTokenByIndexApiVersion = 2;

		public const int CopyUserTokenByUserIdApiVersion = 2;

		public const int KickApiVersion = 1;

		public const int QueryJoinRoomTokenApiVersion = 2;

		public const int SetParticipantHardMuteApiVersion = 1;

		public const int UserTokenApiVersion = 1;

		public RTCAdminInterface()
		{
		}
		
		public RTCAdminInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// The token is returned through outUserToken; the native Result is returned whatever the
		/// token pointer holds.
		/// </summary>
		public Result CopyUserTokenByIndex(ref CopyUserTokenByIndexOptions options, out UserToken? outUserToken)
		{
			var optionsInternal = new CopyUserTokenByIndexOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr outUserTokenPointer = System.IntPtr.Zero;
			// The native call writes the token pointer; it starts as Zero, so the release below is
			// skipped if nothing is written.
			var funcResult = Bindings.EOS_RTCAdmin_CopyUserTokenByIndex(InnerHandle, ref optionsInternal, out outUserTokenPointer);

			// Options are released right after the call, before the token is read, because the
			// token comes back through its own pointer.
			Helper.Dispose(ref optionsInternal);

			// The managed UserToken is built before EOS_RTCAdmin_UserToken_Release runs, while the
			// native token is still held.
			Helper.Get<UserTokenInternal, UserToken>(outUserTokenPointer, out outUserToken);

			// Release is called only for a nonzero pointer, so a call that produced no token never
			// frees anything.
			if (outUserTokenPointer != System.IntPtr.Zero)
			{
				Bindings.EOS_RTCAdmin_UserToken_Release(outUserTokenPointer);
			}

			return funcResult;
		}

		/// <summary>
		/// Same steps as CopyUserTokenByIndex, but the options are selected by user id: build
		/// options, call, dispose options, convert the token, release it if nonzero, and return the
		/// Result.
		/// </summary>
		public Result CopyUserTokenByUserId(ref CopyUserTokenByUserIdOptions options, out UserToken? outUserToken)
		{
			var optionsInternal = new CopyUserTokenByUserIdOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr outUserTokenPointer = System.IntPtr.Zero;
			var funcResult = Bindings.EOS_RTCAdmin_CopyUserTokenByUserId(InnerHandle, ref optionsInternal, out outUserTokenPointer);

			Helper.Dispose(ref optionsInternal);

			Helper.Get<UserTokenInternal, UserToken>(outUserTokenPointer, out outUserToken);

			if (outUserTokenPointer != System.IntPtr.Zero)
			{
				Bindings.EOS_RTCAdmin_UserToken_Release(outUserTokenPointer);
			}

			return funcResult;
		}

		public void Kick(ref KickOptions options, object clientData, OnKickCompleteCallback completionDelegate)
		{
			// The check happens before any options or callback registration is made, so a null
			// delegate leaves nothing behind.
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new KickOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// The registration yields clientDataPointer, which is handed to native code and comes
			// back in the completion info's ClientDataHandle.
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			// The static handler instance is passed instead of completionDelegate; the handler
			// later looks up the user delegate.
			Bindings.EOS_RTCAdmin_Kick(InnerHandle, ref optionsInternal, clientDataPointer, OnKickCompleteCallbackInternalImplementation.Instance);

			// Only the options are disposed here; the callback registration stays until the
			// completion handler deals with it.
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Follows the same asynchronous sequence as Kick: reject a null delegate, build options,
		/// register the callback, call native code, then dispose the options.
		/// </summary>
		public void QueryJoinRoomToken(ref QueryJoinRoomTokenOptions options, object clientData, OnQueryJoinRoomTokenCompleteCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new QueryJoinRoomTokenOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_RTCAdmin_QueryJoinRoomToken(InnerHandle, ref optionsInternal, clientDataPointer, OnQueryJoinRoomTokenCompleteCallbackInternalImplementation.Instance);

			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Same asynchronous sequence as Kick, using SetParticipantHardMuteOptionsInternal and the
		/// hard-mute completion handler.
		/// </summary>
		public void SetParticipantHardMute(ref SetParticipantHardMuteOptions options, object clientData, OnSetParticipantHardMuteCompleteCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException("completionDelegate");
			}

			var optionsInternal = new SetParticipantHardMuteOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);

			Bindings.EOS_RTCAdmin_SetParticipantHardMute(InnerHandle, ref optionsInternal, clientDataPointer, OnSetParticipantHardMuteCompleteCallbackInternalImplementation.Instance);

			Helper.Dispose(ref optionsInternal);
		}
	}
}
