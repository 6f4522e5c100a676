/*
 * Wraps a native connect handle and forwards each public method to a matching Bindings function,
 * converting between public structs and the ...Internal structs handed to native code. Each method
 * that takes options copies them into a default Internal struct with Set, makes the native call
 * with base.InnerHandle, and disposes that struct right after the call returns. Asynchronous
 * methods register the caller's delegate and clientData through Helper.AddCallback and pass the
 * resulting pointer with a static ...InternalImplementation.Instance entry point. The two
 * AddNotify methods also tie the returned id to that registration, so the matching RemoveNotify
 * method can drop it. Copy methods take a native pointer, turn it into a managed value, then
 * release the native copy.
 */
using System;

namespace Epic.OnlineServices.Connect
{
    public sealed class ConnectInterface : Handle
    {
        /// <summary>
        /// Version and size limits exposed to callers. The shown ...OptionsInternal.Set methods
        /// write the literal 1 into apiVersion instead of reading these constants, so editing an
        /// ApiVersion value here does not change what is sent to native code. Nothing in this class
        /// checks the MaxLength or MaxCount values.
        /// </summary>
        public const int AddNotifyAuthExpirationApiVersion = (1);
        public const int AddNotifyLoginStatusChangedApiVersion = (1);
        public const int CopyIdTokenApiVersion = (1);
        public const int CopyProductUserExternalAccountByAccountIdApiVersion = (1);
        public const int CopyProductUserExternalAccountByAccountTypeApiVersion = (1);
        public const int CopyProductUserExternalAccountByIndexApiVersion = (1);
        public const int CopyProductUserInfoApiVersion = (1);
        public const int CreateDeviceIdApiVersion = (1);
        public const int ExternalAccountIdMaxLength = (64);
        public const int CreateUserApiVersion = (1);
        public const int DeleteDeviceIdApiVersion = (1);
        public const int GetExternalAccountMappingsApiVersion = (1);
        public const int GetLoggedInUsersCountApiVersion = (1);
        /// <summary>
        /// GetProductUserIdMapping does not read this constant: it allocates 257 bytes, one more
        /// than this value.
        /// </summary>
        public const int ProductUserIdMappingBufferSize = (256);
        public const int GetLoginStatusApiVersion = (1);
        public const int GetProductUserExternalAccountCountApiVersion = (1);
        public const int GetProductUserIdMappingApiVersion = (1);
        public const int LinkAccountApiVersion = (1);
        public const int LoginApiVersion = (1);
        public const int LogoutApiVersion = (1);
        public const int QueryExternalAccountMappingsMaxCount = (2);
        public const int QueryExternalAccountMappingsApiVersion = (1);
        public const int QueryProductUserIdMappingsApiVersion = (1);
        public const int ProductUserIdMaxLength = (128);
        public const int LoggedInUsersMaxCount = (2);
        public const int NoLoggedInUserIndex = (-1);
        public const int TransferDeviceIdAccountApiVersion = (1);
        public const int UnlinkAccountApiVersion = (1);
        public const int VerifyIdTokenMaxCount = (2);
        public const int ExternalAccountInfoMaxLength = (32);
        public const int VerifyIdTokenApiVersion = (1);
        /// <summary>
        /// Builds a wrapper without passing a native handle to the base. Every method below
        /// forwards base.InnerHandle as it stands, and none of them checks whether a handle was
        /// set.
        /// </summary>
        public ConnectInterface()
        {
        }

        /// <summary>
        /// Wraps an existing native handle. The base keeps it as InnerHandle, which every method
        /// below passes as the first native argument.
        /// </summary>
        public ConnectInterface(IntPtr innerHandle) : base(innerHandle)
        {
        }

        /// <summary>
        /// Registers notificationFn for auth-expiration events and returns the native notification
        /// id. The null check runs before anything is allocated or registered, so a null delegate
        /// throws without leaving a registration behind. Keep the returned id, because
        /// RemoveNotifyAuthExpiration needs it.
        /// </summary>
        public ulong AddNotifyAuthExpiration(ref AddNotifyAuthExpirationOptions options, object clientData, OnAuthExpirationCallback notificationFn)
        {
            if (notificationFn == null)
            {
                throw new ArgumentNullException(nameof(notificationFn));
            }

            var innerParams = default(AddNotifyAuthExpirationOptionsInternal);
            // Set disposes whatever the struct held, then fills it from options. innerParams only
            // has to live until the native call below returns.
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            // The pointer is passed to native code together with the static Instance entry point.
            // That pairing is what links a later native callback to this delegate and clientData.
            Helper.AddCallback(out callbackPointer, clientData, notificationFn);

            var result = Bindings.EOS_Connect_AddNotifyAuthExpiration(base.InnerHandle, ref innerParams, callbackPointer, OnAuthExpirationCallbackInternalImplementation.Instance);
            // Only the options are released here. The callback registration stays alive for later
            // notifications.
            Helper.Dispose(ref innerParams);
            // Must run after the native call, because the call is what supplies the id. The id is
            // linked to the AddCallback registration so that RemoveCallbackByNotificationId can
            // find it later.
            Helper.AssignNotificationIdToCallback(callbackPointer, result);
            return result;
        }

        /// <summary>
        /// Uses the same registration sequence as AddNotifyAuthExpiration, but for login status
        /// changes. The returned id is what RemoveNotifyLoginStatusChanged expects.
        /// </summary>
        public ulong AddNotifyLoginStatusChanged(ref AddNotifyLoginStatusChangedOptions options, object clientData, OnLoginStatusChangedCallback notificationFn)
        {
            if (notificationFn == null)
            {
                throw new ArgumentNullException(nameof(notificationFn));
            }

            var innerParams = default(AddNotifyLoginStatusChangedOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, notificationFn);

            var result = Bindings.EOS_Connect_AddNotifyLoginStatusChanged(base.InnerHandle, ref innerParams, callbackPointer, OnLoginStatusChangedCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
            Helper.AssignNotificationIdToCallback(callbackPointer, result);
            return result;
        }

        /// <summary>
        /// Asks native code for a copy of the ID token for options.LocalUserId and returns the
        /// native result code unchanged. The pointer is read through Helper.Get before Release
        /// runs, because reading it afterwards would touch freed native memory.
        /// </summary>
        public Result CopyIdToken(ref CopyIdTokenOptions options, out IdToken? outIdToken)
        {
            var innerParams = default(CopyIdTokenOptionsInternal);
            innerParams.Set(ref options);
            var result = IntPtr.Zero;
            var callResult = Bindings.EOS_Connect_CopyIdToken(base.InnerHandle, ref innerParams, out result);
            Helper.Dispose(ref innerParams);
            Helper.Get<IdTokenInternal, IdToken>(result, out outIdToken);
            // A zero pointer means nothing was handed back, so Release is skipped. outIdToken has
            // still been assigned by Helper.Get above.
            if (result != IntPtr.Zero)
            {
                Bindings.EOS_Connect_IdToken_Release(result);
            }

            return callResult;
        }

        /// <summary>
        /// Same copy, convert, release sequence as CopyIdToken. The account is selected by
        /// options.ExternalAccountId for options.LocalUserId, and the native copy is freed with
        /// EOS_Connect_ExternalAccountInfo_Release.
        /// </summary>
        public Result CopyProductUserExternalAccountByAccountId(ref CopyProductUserExternalAccountByAccountIdOptions options, out ExternalAccountInfo? outExternalAccountInfo)
        {
            var innerParams = default(CopyProductUserExternalAccountByAccountIdOptionsInternal);
            innerParams.Set(ref options);
            var result = IntPtr.Zero;
            var callResult = Bindings.EOS_Connect_CopyProductUserExternalAccountByAccountId(base.InnerHandle, ref innerParams, out result);
            Helper.Dispose(ref innerParams);
            Helper.Get<ExternalAccountInfoInternal, ExternalAccountInfo>(result, out outExternalAccountInfo);
            if (result != IntPtr.Zero)
            {
                Bindings.EOS_Connect_ExternalAccountInfo_Release(result);
            }

            return callResult;
        }

        /// <summary>
        /// Same sequence, but the account is selected by options.AccountType.
        /// </summary>
        public Result CopyProductUserExternalAccountByAccountType(ref CopyProductUserExternalAccountByAccountTypeOptions options, out ExternalAccountInfo? outExternalAccountInfo)
        {
            var innerParams = default(CopyProductUserExternalAccountByAccountTypeOptionsInternal);
            innerParams.Set(ref options);
            var result = IntPtr.Zero;
            var callResult = Bindings.EOS_Connect_CopyProductUserExternalAccountByAccountType(base.InnerHandle, ref innerParams, out result);
            Helper.Dispose(ref innerParams);
            Helper.Get<ExternalAccountInfoInternal, ExternalAccountInfo>(result, out outExternalAccountInfo);
            if (result != IntPtr.Zero)
            {
                Bindings.EOS_Connect_ExternalAccountInfo_Release(result);
            }

            return callResult;
        }

        /// <summary>
        /// Same sequence, but the account is selected by options.AccountIndex. The index is not
        /// range-checked here, so an out-of-range index yields whatever result code native code
        /// returns.
        /// </summary>
        public Result CopyProductUserExternalAccountByIndex(ref CopyProductUserExternalAccountByIndexOptions options, out ExternalAccountInfo? outExternalAccountInfo)
        {
            var innerParams = default(CopyProductUserExternalAccountByIndexOptionsInternal);
            innerParams.Set(ref options);
            var result = IntPtr.Zero;
            var callResult = Bindings.EOS_Connect_CopyProductUserExternalAccountByIndex(base.InnerHandle, ref innerParams, out result);
            Helper.Dispose(ref innerParams);
            Helper.Get<ExternalAccountInfoInternal, ExternalAccountInfo>(result, out outExternalAccountInfo);
            if (result != IntPtr.Zero)
            {
                Bindings.EOS_Connect_ExternalAccountInfo_Release(result);
            }

            return callResult;
        }

        /// <summary>
        /// Returns an ExternalAccountInfo for options.LocalUserId using the same copy, convert,
        /// release sequence. It shares its result type and release function with the three
        /// CopyProductUserExternalAccount methods.
        /// </summary>
        public Result CopyProductUserInfo(ref CopyProductUserInfoOptions options, out ExternalAccountInfo? outExternalAccountInfo)
        {
            var innerParams = default(CopyProductUserInfoOptionsInternal);
            innerParams.Set(ref options);
            var result = IntPtr.Zero;
            var callResult = Bindings.EOS_Connect_CopyProductUserInfo(base.InnerHandle, ref innerParams, out result);
            Helper.Dispose(ref innerParams);
            Helper.Get<ExternalAccountInfoInternal, ExternalAccountInfo>(result, out outExternalAccountInfo);
            if (result != IntPtr.Zero)
            {
                Bindings.EOS_Connect_ExternalAccountInfo_Release(result);
            }

            return callResult;
        }

        /// <summary>
        /// Starts device-id creation asynchronously and returns nothing. The outcome reaches
        /// completionDelegate through OnCreateDeviceIdCallbackInternalImplementation.Instance. The
        /// delegate is checked before registration, so a null delegate throws with nothing
        /// registered.
        /// </summary>
        public void CreateDeviceId(ref CreateDeviceIdOptions options, object clientData, OnCreateDeviceIdCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(CreateDeviceIdOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_CreateDeviceId(base.InnerHandle, ref innerParams, callbackPointer, OnCreateDeviceIdCallbackInternalImplementation.Instance);
            // No notification id is assigned here, unlike the AddNotify methods. The options are
            // freed as soon as the native call returns, not when the callback runs.
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous. options.ContinuanceToken is forwarded as a native pointer, and the new
        /// user's id comes back as CreateUserCallbackInfo.LocalUserId.
        /// </summary>
        public void CreateUser(ref CreateUserOptions options, object clientData, OnCreateUserCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(CreateUserOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_CreateUser(base.InnerHandle, ref innerParams, callbackPointer, OnCreateUserCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous. DeleteDeviceIdOptionsInternal.Set writes only the API version, so nothing
        /// from options reaches native code.
        /// </summary>
        public void DeleteDeviceId(ref DeleteDeviceIdOptions options, object clientData, OnDeleteDeviceIdCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(DeleteDeviceIdOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_DeleteDeviceId(base.InnerHandle, ref innerParams, callbackPointer, OnDeleteDeviceIdCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Synchronous lookup through EOS_Connect_GetExternalAccountMapping. The options can be
        /// disposed before the result is wrapped, because only the returned pointer is needed;
        /// Helper.Get then turns it into a ProductUserId.
        /// </summary>
        public ProductUserId GetExternalAccountMappings(ref GetExternalAccountMappingsOptions options)
        {
            var innerParams = default(GetExternalAccountMappingsOptionsInternal);
            innerParams.Set(ref options);
            var result = Bindings.EOS_Connect_GetExternalAccountMapping(base.InnerHandle, ref innerParams);
            Helper.Dispose(ref innerParams);
            Helper.Get<ProductUserId>(result, out ProductUserId productUserId);
            return productUserId;
        }

        /// <summary>
        /// The index is passed to native code without a range check. GetLoggedInUsersCount gives
        /// the number of users it should stay below.
        /// </summary>
        public ProductUserId GetLoggedInUserByIndex(int index)
        {
            Helper.Get<ProductUserId>(Bindings.EOS_Connect_GetLoggedInUserByIndex(base.InnerHandle, index), out ProductUserId productUserId);
            return productUserId;
        }

        public int GetLoggedInUsersCount()
        {
            return Bindings.EOS_Connect_GetLoggedInUsersCount(base.InnerHandle);
        }

        /// <summary>
        /// The InnerHandle of localUserId is read here, so a null localUserId throws
        /// NullReferenceException before native code is reached.
        /// </summary>
        public LoginStatus GetLoginStatus(ProductUserId localUserId)
        {
            return Bindings.EOS_Connect_GetLoginStatus(base.InnerHandle, localUserId.InnerHandle);
        }

        /// <summary>
        /// The native count is returned as is. innerParams is disposed only after the call, because
        /// the call reads it.
        /// </summary>
        public uint GetProductUserExternalAccountCount(ref GetProductUserExternalAccountCountOptions options)
        {
            var innerParams = default(GetProductUserExternalAccountCountOptionsInternal);
            innerParams.Set(ref options);
            var result = Bindings.EOS_Connect_GetProductUserExternalAccountCount(base.InnerHandle, ref innerParams);
            Helper.Dispose(ref innerParams);
            return result;
        }

        /// <summary>
        /// Fills a managed-allocated buffer with the mapping string and returns the native result
        /// code. The length goes in by ref. The string is read with Helper.Get before the buffer is
        /// disposed; swapping those two steps would read freed memory. outMapping is assigned from
        /// the buffer even when callResult reports a failure.
        /// </summary>
        public Result GetProductUserIdMapping(ref GetProductUserIdMappingOptions options, out Utf8String outMapping)
        {
            var innerParams = default(GetProductUserIdMappingOptionsInternal);
            innerParams.Set(ref options);
            // 257 is one more than ProductUserIdMappingBufferSize (256).
            var outBufferLength = 257;
            var outBuffer = Helper.AddAllocation(outBufferLength);
            var callResult = Bindings.EOS_Connect_GetProductUserIdMapping(base.InnerHandle, ref innerParams, outBuffer, ref outBufferLength);
            Helper.Dispose(ref innerParams);
            Helper.Get(outBuffer, out outMapping);
            Helper.Dispose(ref outBuffer);
            return callResult;
        }

        /// <summary>
        /// Asynchronous, using the same sequence as CreateDeviceId with LinkAccountOptions. The
        /// outcome goes to completionDelegate.
        /// </summary>
        public void LinkAccount(ref LinkAccountOptions options, object clientData, OnLinkAccountCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(LinkAccountOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_LinkAccount(base.InnerHandle, ref innerParams, callbackPointer, OnLinkAccountCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous login. The outcome reaches completionDelegate through
        /// OnLoginCallbackInternalImplementation.Instance, and the options are freed right after
        /// the native call.
        /// </summary>
        public void Login(ref LoginOptions options, object clientData, OnLoginCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(LoginOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_Login(base.InnerHandle, ref innerParams, callbackPointer, OnLoginCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous logout, using the same register, call, dispose sequence.
        /// </summary>
        public void Logout(ref LogoutOptions options, object clientData, OnLogoutCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(LogoutOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_Logout(base.InnerHandle, ref innerParams, callbackPointer, OnLogoutCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous. This method does not enforce QueryExternalAccountMappingsMaxCount on what
        /// the options carry.
        /// </summary>
        public void QueryExternalAccountMappings(ref QueryExternalAccountMappingsOptions options, object clientData, OnQueryExternalAccountMappingsCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(QueryExternalAccountMappingsOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_QueryExternalAccountMappings(base.InnerHandle, ref innerParams, callbackPointer, OnQueryExternalAccountMappingsCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous, using the same register, call, dispose sequence with
        /// OnQueryProductUserIdMappingsCallback.
        /// </summary>
        public void QueryProductUserIdMappings(ref QueryProductUserIdMappingsOptions options, object clientData, OnQueryProductUserIdMappingsCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(QueryProductUserIdMappingsOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_QueryProductUserIdMappings(base.InnerHandle, ref innerParams, callbackPointer, OnQueryProductUserIdMappingsCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Native code is told to stop first, and then the managed registration linked to inId by
        /// AssignNotificationIdToCallback is dropped. inId is not validated here, so an unknown id
        /// goes straight to both calls.
        /// </summary>
        public void RemoveNotifyAuthExpiration(ulong inId)
        {
            Bindings.EOS_Connect_RemoveNotifyAuthExpiration(base.InnerHandle, inId);
            Helper.RemoveCallbackByNotificationId(inId);
        }

        /// <summary>
        /// Same two-step order as RemoveNotifyAuthExpiration, for ids returned by
        /// AddNotifyLoginStatusChanged.
        /// </summary>
        public void RemoveNotifyLoginStatusChanged(ulong inId)
        {
            Bindings.EOS_Connect_RemoveNotifyLoginStatusChanged(base.InnerHandle, inId);
            Helper.RemoveCallbackByNotificationId(inId);
        }

        /// <summary>
        /// Asynchronous, using the same register, call, dispose sequence with
        /// TransferDeviceIdAccountOptions.
        /// </summary>
        public void TransferDeviceIdAccount(ref TransferDeviceIdAccountOptions options, object clientData, OnTransferDeviceIdAccountCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(TransferDeviceIdAccountOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_TransferDeviceIdAccount(base.InnerHandle, ref innerParams, callbackPointer, OnTransferDeviceIdAccountCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous, using the same register, call, dispose sequence with UnlinkAccountOptions.
        /// </summary>
        public void UnlinkAccount(ref UnlinkAccountOptions options, object clientData, OnUnlinkAccountCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(UnlinkAccountOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_UnlinkAccount(base.InnerHandle, ref innerParams, callbackPointer, OnUnlinkAccountCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }

        /// <summary>
        /// Asynchronous. The verification outcome goes to completionDelegate through
        /// OnVerifyIdTokenCallbackInternalImplementation.Instance.
        /// </summary>
        public void VerifyIdToken(ref VerifyIdTokenOptions options, object clientData, OnVerifyIdTokenCallback completionDelegate)
        {
            if (completionDelegate == null)
            {
                throw new ArgumentNullException(nameof(completionDelegate));
            }

            var innerParams = default(VerifyIdTokenOptionsInternal);
            innerParams.Set(ref options);
            var callbackPointer = IntPtr.Zero;
            Helper.AddCallback(out callbackPointer, clientData, completionDelegate);

            Bindings.EOS_Connect_VerifyIdToken(base.InnerHandle, ref innerParams, callbackPointer, OnVerifyIdTokenCallbackInternalImplementation.Instance);
            Helper.Dispose(ref innerParams);
        }
    }
}
