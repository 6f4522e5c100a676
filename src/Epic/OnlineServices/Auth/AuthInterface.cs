/*
 * Wraps the native auth handle in managed calls that all follow one pattern. Each call copies a
 * public options struct into its sequential-layout internal twin, calls the matching native
 * binding with InnerHandle, then disposes the internal struct. Asynchronous calls first register
 * the caller's delegate and clientData through Helper.AddCallback, pass the resulting pointer to
 * native code with a static callback routine, and return before the work finishes. Copy calls turn
 * a native result pointer into a managed struct and then release the native memory. The
 * login-status notification ties its returned id to the registered callback so removal by id drops
 * both.
 */
namespace Epic.OnlineServices.Auth
{
	/// <summary>
	/// Every method passes InnerHandle from the base Handle as its first native argument, so an
	/// instance must wrap a live native auth interface before any call is made.
	/// </summary>
	public sealed class AuthInterface : Handle
	{
		public AuthInterface()
		{
		}

		public AuthInterface(System.IntPtr innerHandle) : base(innerHandle)
		{
		}

		/// <summary>
		/// The internal structs write their own literal apiVersion in Set rather than reading these
		/// constants, so editing a value here does not change what is sent to native code.
		/// </summary>
		public const int AddNotifyLoginStatusChangedOptionsApiLatest = 1;
		public const int CopyIdTokenOptionsApiLatest = 1;
		public const int LinkAccountOptionsApiLatest = 1;
		public const int IdTokenApiLatest = 1;
		public const int CredentialsApiLatest = 4;
		public const int CopyUserAuthTokenOptionsApiLatest = 2;
		public const int VerifyIdTokenOptionsApiLatest = 1;
		public const int VerifyUserAuthOptionsApiLatest = 1;
		public const int LoginOptionsApiLatest = 3;
		public const int LogoutOptionsApiLatest = 1;
		public const int DeletePersistentAuthOptionsApiLatest = 2;
		public const int QueryIdTokenOptionsApiLatest = 1;
		public const int LoginCallbackInfoApiLatest = 2;
		public const int LinkAccountCallbackInfoApiLatest = 1;
		public const int LoginStatusChangedCallbackInfoApiLatest = 1;

		public ulong AddNotifyLoginStatusChanged(ref AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notification)
		{
			// The check runs before anything is allocated or registered, so a null delegate leaves
			// no callback entry or native memory behind.
			if (notification == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMh());
			}

			AddNotifyLoginStatusChangedOptionsInternal optionsInternal = new AddNotifyLoginStatusChangedOptionsInternal();
			// Set first disposes whatever the struct already held, then writes the version and
			// converts each field into native form.
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			// Registers the delegate together with clientData and yields the pointer that native
			// code later hands back to the callback routine.
			Helper.AddCallback(out clientDataPointer, clientData, notification);
			var notificationId = Bindings.EOS_Auth_AddNotifyLoginStatusChanged(InnerHandle, ref optionsInternal, clientDataPointer, OnLoginStatusChangedCallbackInternalImplementation.A());
			// Freed as soon as the native call returns, so native code can use the converted
			// options only during the call itself.
			Helper.Dispose(ref optionsInternal);
			// Binds the returned id to the registered callback; RemoveNotifyLoginStatusChanged
			// later looks the callback up by this same id.
			Helper.AssignNotificationIdToCallback(clientDataPointer, notificationId);
			// Callers must keep this id, because it is the only way to unsubscribe.
			return notificationId;
		}

		public Result CopyIdToken(ref CopyIdTokenOptions options, out IdToken? outIdToken)
		{
			CopyIdTokenOptionsInternal optionsInternal = new CopyIdTokenOptionsInternal();
			optionsInternal.Set(ref options);

			var idTokenPointer = System.IntPtr.Zero;
			// On return, idTokenPointer is either zero or a native token copy that this method
			// must release.
			Result result = Bindings.EOS_Auth_CopyIdToken(InnerHandle, ref optionsInternal, out idTokenPointer);
			Helper.Dispose(ref optionsInternal);

			// The managed copy is made before the release below, because that release frees the
			// memory this conversion reads.
			Helper.Get<IdTokenInternal, IdToken>(idTokenPointer, out outIdToken);
			// The release depends only on a pointer having come back, not on the value of result.
			if (idTokenPointer != System.IntPtr.Zero)
			{
				Bindings.EOS_Auth_IdToken_Release(idTokenPointer);
			}

			// The native result is returned unchanged, so callers should check it before using
			// outIdToken.
			return result;
		}

		public Result CopyUserAuthToken(ref CopyUserAuthTokenOptions options, EpicAccountId localUserId, out Token? outUserAuthToken)
		{
			CopyUserAuthTokenOptionsInternal optionsInternal = new CopyUserAuthTokenOptionsInternal();
			optionsInternal.Set(ref options);

			var tokenPointer = System.IntPtr.Zero;
			// localUserId.InnerHandle is read directly, so a null localUserId throws in managed
			// code before the native call happens.
			Result result = Bindings.EOS_Auth_CopyUserAuthToken(InnerHandle, ref optionsInternal, localUserId.InnerHandle, out tokenPointer);
			Helper.Dispose(ref optionsInternal);

			// The same copy-then-release order as CopyIdToken: convert first, then free the native
			// token if one was returned.
			Helper.Get<TokenInternal, Token>(tokenPointer, out outUserAuthToken);
			if (tokenPointer != System.IntPtr.Zero)
			{
				Bindings.EOS_Auth_Token_Release(tokenPointer);
			}

			return result;
		}

		/// <summary>
		/// Returns before the deletion finishes; the outcome reaches the caller only through
		/// completionDelegate.
		/// </summary>
		public void DeletePersistentAuth(ref DeletePersistentAuthOptions options, object clientData, OnDeletePersistentAuthCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			DeletePersistentAuthOptionsInternal optionsInternal = new DeletePersistentAuthOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_DeletePersistentAuth(InnerHandle, ref optionsInternal, clientDataPointer, OnDeletePersistentAuthCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// index goes to native code without a range check; pair it with GetLoggedInAccountsCount
		/// when iterating.
		/// </summary>
		public EpicAccountId GetLoggedInAccountByIndex(int index)
		{
			EpicAccountId accountId;
			// The native call returns an account pointer, which Helper.Get wraps as an
			// EpicAccountId.
			Helper.Get<EpicAccountId>(Bindings.EOS_Auth_GetLoggedInAccountByIndex(InnerHandle, index), out accountId);
			return accountId;
		}

		public int GetLoggedInAccountsCount()
		{
			return Bindings.EOS_Auth_GetLoggedInAccountsCount(InnerHandle);
		}

		public LoginStatus GetLoginStatus(EpicAccountId localUserId)
		{
			return Bindings.EOS_Auth_GetLoginStatus(InnerHandle, localUserId.InnerHandle);
		}

		/// <summary>
		/// Takes a uint index, unlike GetLoggedInAccountByIndex, which matches the uint count
		/// returned by GetMergedAccountsCount.
		/// </summary>
		public EpicAccountId GetMergedAccountByIndex(EpicAccountId localUserId, uint index)
		{
			EpicAccountId accountId;
			Helper.Get<EpicAccountId>(Bindings.EOS_Auth_GetMergedAccountByIndex(InnerHandle, localUserId.InnerHandle, index), out accountId);
			return accountId;
		}

		public uint GetMergedAccountsCount(EpicAccountId localUserId)
		{
			return Bindings.EOS_Auth_GetMergedAccountsCount(InnerHandle, localUserId.InnerHandle);
		}

		/// <summary>
		/// The returned Result reports success; outSelectedAccountId is filled from the pointer
		/// whatever that Result is.
		/// </summary>
		public Result GetSelectedAccountId(EpicAccountId localUserId, out EpicAccountId outSelectedAccountId)
		{
			var selectedAccountIdPointer = System.IntPtr.Zero;
			Result result = Bindings.EOS_Auth_GetSelectedAccountId(InnerHandle, localUserId.InnerHandle, out selectedAccountIdPointer);

			Helper.Get<EpicAccountId>(selectedAccountIdPointer, out outSelectedAccountId);
			return result;
		}

		/// <summary>
		/// Uses the same register, call, dispose sequence as Login; the continuance token and
		/// account id in the options are converted to pointers and freed after the call.
		/// </summary>
		public void LinkAccount(ref LinkAccountOptions options, object clientData, OnLinkAccountCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			LinkAccountOptionsInternal optionsInternal = new LinkAccountOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_LinkAccount(InnerHandle, ref optionsInternal, clientDataPointer, OnLinkAccountCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// options.Credentials becomes a nested pointer inside LoginOptionsInternal, so the Dispose
		/// at the end frees it along with the rest of the options.
		/// </summary>
		public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			LoginOptionsInternal optionsInternal = new LoginOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_Login(InnerHandle, ref optionsInternal, clientDataPointer, OnLoginCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Returns at once; the logout outcome arrives only through completionDelegate.
		/// </summary>
		public void Logout(ref LogoutOptions options, object clientData, OnLogoutCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			LogoutOptionsInternal optionsInternal = new LogoutOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_Logout(InnerHandle, ref optionsInternal, clientDataPointer, OnLogoutCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Starts an asynchronous ID token query; the outcome arrives through completionDelegate.
		/// </summary>
		public void QueryIdToken(ref QueryIdTokenOptions options, object clientData, OnQueryIdTokenCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			QueryIdTokenOptionsInternal optionsInternal = new QueryIdTokenOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_QueryIdToken(InnerHandle, ref optionsInternal, clientDataPointer, OnQueryIdTokenCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// Unregisters on the native side first, then drops the managed callback entry that
		/// AssignNotificationIdToCallback tied to this id.
		/// </summary>
		public void RemoveNotifyLoginStatusChanged(ulong inId)
		{
			Bindings.EOS_Auth_RemoveNotifyLoginStatusChanged(InnerHandle, inId);
			Helper.RemoveCallbackByNotificationId(inId);
		}

		/// <summary>
		/// Follows the same asynchronous pattern; only the options type and the callback routine
		/// differ.
		/// </summary>
		public void VerifyIdToken(ref VerifyIdTokenOptions options, object clientData, OnVerifyIdTokenCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			VerifyIdTokenOptionsInternal optionsInternal = new VerifyIdTokenOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_VerifyIdToken(InnerHandle, ref optionsInternal, clientDataPointer, OnVerifyIdTokenCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}

		/// <summary>
		/// The last of the asynchronous calls; it has the same null check, registration and dispose
		/// order as the others.
		/// </summary>
		public void VerifyUserAuth(ref VerifyUserAuthOptions options, object clientData, OnVerifyUserAuthCallback completionDelegate)
		{
			if (completionDelegate == null)
			{
				throw new System.ArgumentNullException(App.Strings.StringTable.BMA());
			}

			VerifyUserAuthOptionsInternal optionsInternal = new VerifyUserAuthOptionsInternal();
			optionsInternal.Set(ref options);

			System.IntPtr clientDataPointer = System.IntPtr.Zero;
			Helper.AddCallback(out clientDataPointer, clientData, completionDelegate);
			Bindings.EOS_Auth_VerifyUserAuth(InnerHandle, ref optionsInternal, clientDataPointer, OnVerifyUserAuthCallbackInternalImplementation.A());
			Helper.Dispose(ref optionsInternal);
		}
	}
}
