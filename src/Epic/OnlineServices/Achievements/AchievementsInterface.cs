using System;

namespace Epic.OnlineServices.Achievements
{
	/// <summary>
	///  The Achievements Interface enables games to unlock achievements on behalf of users on supported platforms.
	///  To use the features of this Interface, a game must be registered with an authentication provider.
	/// 	PLEASE SEE https://dev.epicgames.com/docs/epic-account-services/registering-with-an-authentication-provider
	/// </summary>
	public sealed class AchievementsInterface : Handle
	{
		/// <summary>
		/// Invalid notification id is returned if binding notifications fails.
		/// </summary>
		public const int InvalidNotificationId = -1;

		/// <summary>
		/// Each ApiLatest constant names the version of the matching native struct or callback.
		/// </summary>
		public const int AddNotifyAchievementsUnlockedApiLatest = 2;

		public const int AddNotifyAchievementsUnlockedV2ApiLatest = 1;

		public const int CopyAchievementDefinitionByAchievementIdApiLatest = 2;

		public const int CopyAchievementDefinitionByIndexApiLatest = 2;

		public const int CopyAchievementDefinitionV2ByAchievementIdApiLatest = 1;

		public const int CopyAchievementDefinitionV2ByIndexApiLatest = 1;

		public const int CopyPlayerAchievementByAchievementIdApiLatest = 2;

		public const int CopyPlayerAchievementByIndexApiLatest = 2;

		public const int CopyUnlockedAchievementByAchievementIdApiLatest = 2;

		public const int CopyUnlockedAchievementByIndexApiLatest = 2;

		public const int GetAchievementDefinitionCountApiLatest = 1;

		public const int GetPlayerAchievementCountApiLatest = 1;

		public const int GetUnlockedAchievementCountApiLatest = 2;

		public const int QueryDefinitionsApiLatest = 1;

		public const int QueryPlayerAchievementsApiLatest = 1;

		public const int UnlockAchievementsApiLatest = 1;

		public const int OnAchievementsUnlockedCallbackApiLatest = 1;

		public const int OnAchievementsUnlockedCallbackV2ApiLatest = 2;

		public const int OnQueryDefinitionsCompleteCallbackApiLatest = 1;

		public const int OnQueryPlayerAchievementsCompleteCallbackApiLatest = 3;

		public const int OnUnlockAchievementsCompleteCallbackApiLatest = 2;

		public const int DefinitionApiLatest = 1;

		public const int DefinitionV2ApiLatest = 1;

		public const int PlayerAchievementApiLatest = 1;

		public const int UnlockedAchievementApiLatest = 1;

		/// <summary>
		/// The parameterless constructor leaves the inner handle at its default.
		/// </summary>
		public AchievementsInterface()
		{
		}

		public AchievementsInterface(IntPtr innerHandle)
			: base(innerHandle)
		{
		}

		/// <summary>
		/// Register to receive achievement unlock notifications.
		/// </summary>
		/// <param name="options">Structure containing information about the APi version being requested.</param>
		/// <param name="clientData">Arbitrary data that is passed back to you in the CompletionDelegate.</param>
		/// <param name="notificationFn">A callback that is fired when achievements are unlocked while the game is running.</param>
		/// <returns>
		///  notifId is used to unbind notifications through <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.RemoveNotifyAchievementsUnlocked(System.UInt64)" />, 
		///  or <see cref="F:Epic.OnlineServices.Achievements.AchievementsInterface.InvalidNotificationId" /> if binding notifications fails.
		/// </returns>
		public ulong AddNotifyAchievementsUnlocked(ref AddNotifyAchievementsUnlockedOptions options, object clientData, OnAchievementsUnlockedCallback notificationFn)
		{
			// Checked before any unmanaged state is created, so a null callback leaves nothing
			// registered.
			if (notificationFn == null)
			{
				throw new ArgumentNullException("notificationFn");
			}
			AddNotifyAchievementsUnlockedOptionsInternal options2 = default(AddNotifyAchievementsUnlockedOptionsInternal);
			options2.Set(ref options);
			IntPtr intPtr = IntPtr.Zero;
			// Stores the delegate and client data in a managed registry and yields a pointer that
			// native code passes back to look them up.
			Helper.AddCallback(out intPtr, clientData, (Delegate)notificationFn);
			ulong result = Bindings.EOS_Achievements_AddNotifyAchievementsUnlocked(base.InnerHandle, ref options2, intPtr, OnAchievementsUnlockedCallbackInternalImplementation.Callback);
			// The options are freed right after the native call returns, since native code does
			// not keep them.
			Helper.Dispose(ref options2);
			// Links the registry entry to the returned id, so RemoveNotifyAchievementsUnlocked can
			// find and drop it later.
			Helper.AssignNotificationIdToCallback(intPtr, result);
			return result;
		}

		/// <summary>
		/// Register to receive achievement unlock notifications using the V2 callback.
		/// </summary>
		/// <param name="options">Structure containing information about the APi version being requested.</param>
		/// <param name="clientData">Arbitrary data that is passed back to you in the CompletionDelegate.</param>
		/// <param name="notificationFn">A callback that is fired when achievements are unlocked while the game is running.</param>
		/// <returns>
		///  notifId is used to unbind notifications through <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.RemoveNotifyAchievementsUnlocked(System.UInt64)" />, 
		///  or <see cref="F:Epic.OnlineServices.Achievements.AchievementsInterface.InvalidNotificationId" /> if binding notifications fails.
		/// </returns>
		public ulong AddNotifyAchievementsUnlockedV2(ref AddNotifyAchievementsUnlockedV2Options options, object clientData, OnAchievementsUnlockedCallbackV2 notificationFn)
		{
			if (notificationFn == null)
			{
				throw new ArgumentNullException("notificationFn");
			}
			AddNotifyAchievementsUnlockedV2OptionsInternal options2 = default(AddNotifyAchievementsUnlockedV2OptionsInternal);
			options2.Set(ref options);
			IntPtr intPtr = IntPtr.Zero;
			// Follows the same registration order as the V1 method, but with the V2 callback
			// trampoline.
			Helper.AddCallback(out intPtr, clientData, (Delegate)notificationFn);
			ulong result = Bindings.EOS_Achievements_AddNotifyAchievementsUnlockedV2(base.InnerHandle, ref options2, intPtr, OnAchievementsUnlockedCallbackV2InternalImplementation.Callback);
			Helper.Dispose(ref options2);
			Helper.AssignNotificationIdToCallback(intPtr, result);
			return result;
		}

		/// <summary>
		/// Fetches a achievement metadata using the achievement id This call is cached from the last QueryDefinitions.
		/// </summary>
		/// <param name="options">Structure containing the achievement we are retrieving.</param>
		/// <param name="OutDefinition">OutParameter used to receive the Definition copy.</param>
		/// <returns>
		///  EOS_Success - The information is available and passed out in OutDefinition
		/// 
		///  EOS_NotFound - If the achievement definition not found.
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		///  Call <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.GetAchievementDefinitionCount(Epic.OnlineServices.Achievements.GetAchievementDefinitionCountOptions@)" /> in order to receive the count of available achievement definitions that can be copied
		/// </returns>
		public Result CopyAchievementDefinitionByAchievementId(ref CopyAchievementDefinitionByAchievementIdOptions options, out Definition? OutDefinition)
		{
			// Options are marshalled into a native struct, passed to the call, then freed.
			CopyAchievementDefinitionByAchievementIdOptionsInternal options2 = default(CopyAchievementDefinitionByAchievementIdOptionsInternal);
			options2.Set(ref options);
			IntPtr OutDefinition2 = IntPtr.Zero;
			// The definition pointer is filled by native code and must be released with the
			// matching release function.
			Result result = Bindings.EOS_Achievements_CopyAchievementDefinitionByAchievementId(base.InnerHandle, ref options2, out OutDefinition2);
			Helper.Dispose(ref options2);
			// Converts to managed data before release. Releasing first would leave the copy
			// reading freed memory.
			Helper.Get<DefinitionInternal, Definition>(OutDefinition2, out OutDefinition);
			// Release is skipped when no definition was returned, for example on NotFound.
			if (OutDefinition2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_Definition_Release(OutDefinition2);
			}
			return result;
		}

		/// <summary>
		/// Fetches a achievement metadata using the achievement index This call is cached from the last QueryDefinitions.
		/// </summary>
		/// <param name="options">Structure containing the achievement index we are retrieving.</param>
		/// <param name="OutDefinition">OutParameter used to receive the Definition copy.</param>
		/// <returns>
		///  EOS_Success - The information is available and passed out in OutDefinition
		/// 
		///  EOS_NotFound - If the achievement definition not found.
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		///  Call <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.GetAchievementDefinitionCount(Epic.OnlineServices.Achievements.GetAchievementDefinitionCountOptions@)" /> in order to receive the count of available achievement definitions that can be copied
		/// </returns>
		public Result CopyAchievementDefinitionByIndex(ref CopyAchievementDefinitionByIndexOptions options, out Definition? OutDefinition)
		{
			CopyAchievementDefinitionByIndexOptionsInternal options2 = default(CopyAchievementDefinitionByIndexOptionsInternal);
			options2.Set(ref options);
			IntPtr OutDefinition2 = IntPtr.Zero;
			// The index is expected to be below GetAchievementDefinitionCount. Out-of-range
			// indices come back as a non-success Result.
			Result result = Bindings.EOS_Achievements_CopyAchievementDefinitionByIndex(base.InnerHandle, ref options2, out OutDefinition2);
			Helper.Dispose(ref options2);
			Helper.Get<DefinitionInternal, Definition>(OutDefinition2, out OutDefinition);
			if (OutDefinition2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_Definition_Release(OutDefinition2);
			}
			return result;
		}

		/// <summary>
		/// Fetches a achievement metadata using the achievement id This call is cached from the last QueryDefinitions.
		/// </summary>
		/// <param name="options">Structure containing the achievement we are retrieving.</param>
		/// <param name="OutDefinition">OutParameter used to receive the Definition copy.</param>
		/// <returns>
		///  EOS_Success - The information is available and passed out in OutDefinition
		/// 
		///  EOS_NotFound - If the achievement definition not found.
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		///  Call <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.GetAchievementDefinitionCount(Epic.OnlineServices.Achievements.GetAchievementDefinitionCountOptions@)" /> in order to receive the count of available achievement definitions that can be copied
		/// </returns>
		public Result CopyAchievementDefinitionV2ByAchievementId(ref CopyAchievementDefinitionV2ByAchievementIdOptions options, out DefinitionV2? OutDefinition)
		{
			CopyAchievementDefinitionV2ByAchievementIdOptionsInternal options2 = default(CopyAchievementDefinitionV2ByAchievementIdOptionsInternal);
			options2.Set(ref options);
			IntPtr OutDefinition2 = IntPtr.Zero;
			Result result = Bindings.EOS_Achievements_CopyAchievementDefinitionV2ByAchievementId(base.InnerHandle, ref options2, out OutDefinition2);
			Helper.Dispose(ref options2);
			// The V2 definition must go through the V2 release function, not the V1 one.
			Helper.Get<DefinitionV2Internal, DefinitionV2>(OutDefinition2, out OutDefinition);
			if (OutDefinition2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_DefinitionV2_Release(OutDefinition2);
			}
			return result;
		}

		/// <summary>
		/// Fetches a achievement metadata using the achievement index
		/// This call is cached from the last QueryDefinitions.
		/// </summary>
		/// <param name="options">Structure containing the achievement index we are retrieving.</param>
		/// <param name="OutDefinition">OutParameter used to receive the Definition copy.</param>
		/// <returns>
		///  EOS_Success - The information is available and passed out in OutDefinition
		/// 
		///  EOS_NotFound - If the achievement definition not found.
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		///  Call <see cref="M:Epic.OnlineServices.Achievements.AchievementsInterface.GetAchievementDefinitionCount(Epic.OnlineServices.Achievements.GetAchievementDefinitionCountOptions@)" /> in order to receive the count of available achievement definitions that can be copied
		/// </returns>
		public Result CopyAchievementDefinitionV2ByIndex(ref CopyAchievementDefinitionV2ByIndexOptions options, out DefinitionV2? OutDefinition)
		{
			CopyAchievementDefinitionV2ByIndexOptionsInternal options2 = default(CopyAchievementDefinitionV2ByIndexOptionsInternal);
			options2.Set(ref options);
			IntPtr OutDefinition2 = IntPtr.Zero;
			Result result = Bindings.EOS_Achievements_CopyAchievementDefinitionV2ByIndex(base.InnerHandle, ref options2, out OutDefinition2);
			Helper.Dispose(ref options2);
			// Copy first, then release, as in the other copy methods.
			Helper.Get<DefinitionV2Internal, DefinitionV2>(OutDefinition2, out OutDefinition);
			if (OutDefinition2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_DefinitionV2_Release(OutDefinition2);
			}
			return result;
		}

		/// <summary>
		/// Fetch information about one of the Achievements for a user. This data is cached from the last QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">Structure containing the achievement to copy.</param>
		/// <param name="OutAchievement">Achievement structure to receive the copied data.</param>
		/// <returns>
		///  EOS_Success is returned if the achievement exists
		/// 
		///  EOS_NotFound is returned if the achievement is not in cache.
		/// 
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		/// </returns>
		public Result CopyPlayerAchievementByAchievementId(ref CopyPlayerAchievementByAchievementIdOptions options, out PlayerAchievement? OutAchievement)
		{
			CopyPlayerAchievementByAchievementIdOptionsInternal options2 = default(CopyPlayerAchievementByAchievementIdOptionsInternal);
			options2.Set(ref options);
			IntPtr OutAchievement2 = IntPtr.Zero;
			// Reads from the cache filled by QueryPlayerAchievements. Before that query completes,
			// expect NotFound.
			Result result = Bindings.EOS_Achievements_CopyPlayerAchievementByAchievementId(base.InnerHandle, ref options2, out OutAchievement2);
			Helper.Dispose(ref options2);
			// When the result is not success and the pointer stays zero, OutAchievement is
			// produced from a zero pointer.
			Helper.Get<PlayerAchievementInternal, PlayerAchievement>(OutAchievement2, out OutAchievement);
			if (OutAchievement2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_PlayerAchievement_Release(OutAchievement2);
			}
			return result;
		}

		/// <summary>
		/// Fetch information about one of the Achievements for a user. This data is cached from the last QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">Structure containing the index of the achievement to copy.</param>
		/// <param name="OutAchievement">Achievement structure to receive the copied data.</param>
		/// <returns>
		///  EOS_Success is returned if the achievement exists
		/// 
		///  EOS_NotFound is returned if the achievement is not in cache.
		/// 
		///  EOS_IncompatibleVersion - The API version passed in is incompatible with the current Achievement version.
		/// </returns>
		public Result CopyPlayerAchievementByIndex(ref CopyPlayerAchievementByIndexOptions options, out PlayerAchievement? OutAchievement)
		{
			CopyPlayerAchievementByIndexOptionsInternal options2 = default(CopyPlayerAchievementByIndexOptionsInternal);
			options2.Set(ref options);
			IntPtr OutAchievement2 = IntPtr.Zero;
			Result result = Bindings.EOS_Achievements_CopyPlayerAchievementByIndex(base.InnerHandle, ref options2, out OutAchievement2);
			Helper.Dispose(ref options2);
			// Converts to managed data while the native memory is still valid.
			Helper.Get<PlayerAchievementInternal, PlayerAchievement>(OutAchievement2, out OutAchievement);
			if (OutAchievement2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_PlayerAchievement_Release(OutAchievement2);
			}
			return result;
		}

		/// <summary>
		/// Fetch information about one of the Unlocked Achievements for a user. This data is cached from the last QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">Structure containing information about the achievement being copied.</param>
		/// <param name="OutAchievement">Achievement structure to receive the copied data.</param>
		/// <returns>
		///  EOS_Success is returned if the info is available and is passed out in OutAchievement
		///  EOS_NotFound is returned if the achievement is not found.
		///  EOS_IncompatibleVersion is returned if the API version passed in is incompatible with the current Achievement version
		/// </returns>
		public Result CopyUnlockedAchievementByAchievementId(ref CopyUnlockedAchievementByAchievementIdOptions options, out UnlockedAchievement? OutAchievement)
		{
			CopyUnlockedAchievementByAchievementIdOptionsInternal options2 = default(CopyUnlockedAchievementByAchievementIdOptionsInternal);
			options2.Set(ref options);
			IntPtr OutAchievement2 = IntPtr.Zero;
			Result result = Bindings.EOS_Achievements_CopyUnlockedAchievementByAchievementId(base.InnerHandle, ref options2, out OutAchievement2);
			Helper.Dispose(ref options2);
			// Copy first, then release, so the managed value does not depend on native memory.
			Helper.Get<UnlockedAchievementInternal, UnlockedAchievement>(OutAchievement2, out OutAchievement);
			if (OutAchievement2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_UnlockedAchievement_Release(OutAchievement2);
			}
			return result;
		}

		/// <summary>
		/// Fetch information about one of the Unlocked Achievements for a user. This data is cached from the last QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">Structure containing information about the achievement being copied.</param>
		/// <param name="OutAchievement">Achievement structure to receive the copied data.</param>
		/// <returns>
		///  EOS_Success is returned if the info is available and is passed out in OutAchievement
		///  EOS_NotFound is returned if the achievement is not found.
		///  EOS_IncompatibleVersion is returned if the API version passed in is incompatible with the current Achievement version
		/// </returns>
		public Result CopyUnlockedAchievementByIndex(ref CopyUnlockedAchievementByIndexOptions options, out UnlockedAchievement? OutAchievement)
		{
			CopyUnlockedAchievementByIndexOptionsInternal options2 = default(CopyUnlockedAchievementByIndexOptionsInternal);
			options2.Set(ref options);
			IntPtr OutAchievement2 = IntPtr.Zero;
			Result result = Bindings.EOS_Achievements_CopyUnlockedAchievementByIndex(base.InnerHandle, ref options2, out OutAchievement2);
			Helper.Dispose(ref options2);
			Helper.Get<UnlockedAchievementInternal, UnlockedAchievement>(OutAchievement2, out OutAchievement);
			// The same ordering rule applies: take the managed copy, then release the native one.
			if (OutAchievement2 != IntPtr.Zero)
			{
				Bindings.EOS_Achievements_UnlockedAchievement_Release(OutAchievement2);
			}
			return result;
		}

		/// <summary>
		/// Fetches the number of Achievement definitions that were previous cached  by  QueryDefinitions.
		/// </summary>
		/// <param name="options">Structure containing the API version.</param>
		public uint GetAchievementDefinitionCount(ref GetAchievementDefinitionCountOptions options)
		{
			GetAchievementDefinitionCountOptionsInternal options2 = default(GetAchievementDefinitionCountOptionsInternal);
			options2.Set(ref options);
			// Returns 0 when nothing is cached yet, so use it to bound the by-index copy calls.
			uint result = Bindings.EOS_Achievements_GetAchievementDefinitionCount(base.InnerHandle, ref options2);
			Helper.Dispose(ref options2);
			return result;
		}

		/// <summary>
		/// Fetches the number of Achievements for a user already cached by QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">The user who is being asked for Achievements.</param>
		public uint GetPlayerAchievementCount(ref GetPlayerAchievementCountOptions options)
		{
			GetPlayerAchievementCountOptionsInternal options2 = default(GetPlayerAchievementCountOptionsInternal);
			options2.Set(ref options);
			// The count reflects only the last completed QueryPlayerAchievements for that user.
			uint result = Bindings.EOS_Achievements_GetPlayerAchievementCount(base.InnerHandle, ref options2);
			Helper.Dispose(ref options2);
			return result;
		}

		/// <summary>
		/// Fetches the number of Achievements that have been unlocked for a player and is cached by QueryPlayerAchievements.
		/// </summary>
		/// <param name="options">Structure containing the local user to get the unlocked achievements from the cache.</param>
		/// <returns>Total UnlockedAchievements from the cache.</returns>
		public uint GetUnlockedAchievementCount(ref GetUnlockedAchievementCountOptions options)
		{
			GetUnlockedAchievementCountOptionsInternal options2 = default(GetUnlockedAchievementCountOptionsInternal);
			options2.Set(ref options);
			// The count is read from the cache and does not call the backend.
			uint result = Bindings.EOS_Achievements_GetUnlockedAchievementCount(base.InnerHandle, ref options2);
			Helper.Dispose(ref options2);
			return result;
		}

		/// <summary>
		/// Asynchronously fetches the global Achievement definitions.
		/// </summary>
		/// <param name="options">Structure containing information about the achievement definitions we are querying.</param>
		/// <param name="clientData">This value is returned by <see cref="T:Epic.OnlineServices.Achievements.OnQueryDefinitionsCompleteCallback" />,
		/// and can be <see langword="null" /> if you don't need it.</param>
		/// <param name="completionDelegate">A callback that is fired once the query is complete, successful or not.</param>
		public void QueryDefinitions(ref QueryDefinitionsOptions options, object clientData, OnQueryDefinitionsCompleteCallback completionDelegate)
		{
			// Rejected early because a query without a completion callback would leak its registry
			// entry.
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			QueryDefinitionsOptionsInternal options2 = default(QueryDefinitionsOptionsInternal);
			options2.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			// The registry entry keeps the delegate alive until the asynchronous completion fires.
			Helper.AddCallback(out clientDataPointer, clientData, (Delegate)completionDelegate);
			Bindings.EOS_Achievements_QueryDefinitions(base.InnerHandle, ref options2, clientDataPointer, OnQueryDefinitionsCompleteCallbackInternalImplementation.Callback);
			// The options can be freed right after the call because the request has already been
			// handed to native code.
			Helper.Dispose(ref options2);
		}

		/// <summary>
		/// Fetches the set of all Achievements for a user.
		/// </summary>
		/// <param name="options">Structure containing the user whose achievements are queried.</param>
		/// <param name="clientData">This value is returned by OnQueryPlayerAchievementsCompleteCallback, and can be <see langword="null" /> if you don't need it.</param>
		/// <param name="completionDelegate">A callback that is fired by the when the query has completed either successfully or unsuccessfully.</param>
		public void QueryPlayerAchievements(ref QueryPlayerAchievementsOptions options, object clientData, OnQueryPlayerAchievementsCompleteCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			QueryPlayerAchievementsOptionsInternal options2 = default(QueryPlayerAchievementsOptionsInternal);
			options2.Set(ref options);
			IntPtr clientDataPointer = IntPtr.Zero;
			// The registered callback is looked up again when the query completes.
			Helper.AddCallback(out clientDataPointer, clientData, (Delegate)completionDelegate);
			Bindings.EOS_Achievements_QueryPlayerAchievements(base.InnerHandle, ref options2, clientDataPointer, OnQueryPlayerAchievementsCompleteCallbackInternalImplementation.Callback);
			Helper.Dispose(ref options2);
		}

		/// <summary>
		/// Unregisters notify unlocked achievements for the game client instance.
		/// </summary>
		/// <param name="inId">NotifyUnlockedAchievementId handle to remove.</param>
		public void RemoveNotifyAchievementsUnlocked(ulong inId)
		{
			// Unbinds on the native side first, so no notification arrives after the managed entry
			// is gone.
			Bindings.EOS_Achievements_RemoveNotifyAchievementsUnlocked(base.InnerHandle, inId);
			// Drops the managed delegate and client data tied to this id.
			Helper.RemoveCallbackByNotificationId(inId);
		}

		/// <summary>
		/// Asynchronously unlocks achievements for a user.
		/// </summary>
		/// <param name="options">Structure containing the Achievements to unlock</param>
		/// <param name="clientData">This value is returned by <see cref="T:Epic.OnlineServices.Achievements.OnUnlockAchievementsCompleteCallback" />,
		/// and can be <see langword="null" /> if you don't need it.</param>
		/// <param name="completionDelegate">A callback that is fired when the async operation completes, either successfully or in error.</param>
		public void UnlockAchievements(ref UnlockAchievementsOptions options, object clientData, OnUnlockAchievementsCompleteCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new ArgumentNullException("completionDelegate");
			}
			UnlockAchievementsOptionsInternal options2 = default(UnlockAchievementsOptionsInternal);
			options2.Set(ref options);
			IntPtr zero = IntPtr.Zero;
			// The pointer names the registry entry, not the client data itself. The callback
			// resolves it back on completion.
			Helper.AddCallback(out zero, clientData, (Delegate)completionDelegate);
			Bindings.EOS_Achievements_UnlockAchievements(base.InnerHandle, ref options2, zero, OnUnlockAchievementsCompleteCallbackInternalImplementation.Callback);
			Helper.Dispose(ref options2);
		}
	}
}
