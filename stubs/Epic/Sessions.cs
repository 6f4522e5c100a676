// Stand-in for the session service's interface classes and option types that the game's
// SessionManager calls. Every call answers that the service is unavailable.
namespace Epic.OnlineServices.Sessions
{
    public enum OnlineSessionPermissionLevel
    {
        PublicAdvertised = 0
    }

    public enum SessionAttributeAdvertisementType
    {
        Advertise = 1
    }

    public enum ComparisonOp
    {
        Equal = 0
    }

    public delegate void OnUpdateSessionCallback(ref UpdateSessionCallbackInfo data);

    public delegate void OnRegisterPlayersCallback(ref RegisterPlayersCallbackInfo data);

    public delegate void OnDestroySessionCallback(ref DestroySessionCallbackInfo data);

    public delegate void SessionSearchOnFindCallback(ref SessionSearchFindCallbackInfo data);

    public struct AttributeDataValue
    {
        public Utf8String StringValue { get; set; }
    }

    public struct AttributeData
    {
        public Utf8String Key { get; set; }

        public AttributeDataValue Value { get; set; }
    }

    public struct CreateSessionModificationOptions
    {
        public Utf8String SessionName { get; set; }

        public Utf8String BucketId { get; set; }

        public uint MaxPlayers { get; set; }

        public ProductUserId LocalUserId { get; set; }

        public bool PresenceEnabled { get; set; }

        public bool SanctionsEnabled { get; set; }
    }

    public struct SessionModificationSetJoinInProgressAllowedOptions
    {
        public bool AllowJoinInProgress { get; private set; }

        public void SetJoinInProgressAllowed(bool value) => AllowJoinInProgress = value;
    }

    public struct SessionModificationSetPermissionLevelOptions
    {
        public OnlineSessionPermissionLevel PermissionLevel { get; private set; }

        public void SetPermissionLevel(OnlineSessionPermissionLevel value) => PermissionLevel = value;
    }

    public struct SessionModificationAddAttributeOptions
    {
        public AttributeData SessionAttribute { get; private set; }

        public SessionAttributeAdvertisementType AdvertisementType { get; private set; }

        public void SetAttributeData(AttributeData value) => SessionAttribute = value;

        public void SetAdvertisementType(SessionAttributeAdvertisementType value) => AdvertisementType = value;
    }

    public struct UpdateSessionCallbackInfo
    {
        public Result ResultCode { get; set; }

        public Utf8String SessionId { get; set; }
    }

    public struct RegisterPlayersOptions
    {
        public Utf8String SessionName { get; set; }

        public ProductUserId[] PlayersToRegister { get; set; }
    }

    public struct DestroySessionOptions
    {
        public Utf8String SessionName { get; set; }
    }

    public struct DestroySessionCallbackInfo
    {
        public Result ResultCode { get; set; }

        public object ClientData { get; set; }
    }

    public struct CreateSessionSearchOptions
    {
        public uint MaxResults { get; set; }
    }

    public struct SessionSearchSetParameterOptions
    {
        public AttributeData Parameter { get; private set; }

        public ComparisonOp ComparisonOp { get; private set; }

        public void SetParameter(AttributeData value) => Parameter = value;

        public void SetComparison(ComparisonOp value) => ComparisonOp = value;
    }

    public struct SessionSearchFindOptions
    {
        public ProductUserId LocalUserId { get; private set; }

        public void SetLocalUserId(ProductUserId value) => LocalUserId = value;
    }

    public struct SessionSearchFindCallbackInfo
    {
        public Result ResultCode { get; set; }
    }

    public struct SessionSearchGetSearchResultCountOptions
    {
    }

    public struct SessionSearchCopySearchResultByIndexOptions
    {
        public uint SessionIndex { get; private set; }

        public void SetResultIndex(uint value) => SessionIndex = value;
    }

    public struct SessionDetailsSettings
    {
        public uint NumPublicConnections { get; set; }
    }

    public struct SessionDetailsInfo
    {
        public Utf8String SessionId { get; set; }

        public SessionDetailsSettings? Settings { get; set; }
    }

    public struct SessionDetailsCopyInfoOptions
    {
    }

    public struct SessionDetailsGetSessionAttributeCountOptions
    {
    }

    public struct SessionDetailsCopySessionAttributeByIndexOptions
    {
        public uint AttrIndex { get; set; }
    }

    public struct SessionDetailsAttribute
    {
        public AttributeData? Data { get; set; }
    }

    public sealed class SessionsInterface : Handle
    {
        /// <summary>
        /// Always fails with NotConfigured and a null handle, whereas the real SDK creates a
        /// modification handle once the platform is set up.
        /// </summary>
        public Result CreateSessionModification(ref CreateSessionModificationOptions options, out SessionModification outSessionModificationHandle)
        {
            outSessionModificationHandle = null;
            return Result.NotConfigured;
        }

        public Result UpdateSessionModification(ref UpdateSessionModificationOptions options, out SessionModification outSessionModificationHandle)
        {
            outSessionModificationHandle = null;
            return Result.NotConfigured;
        }

        /// <summary>
        /// Calls the completion delegate at once, inside this call, with NotConfigured. The real
        /// SDK delivers the result later, during a platform tick, so here any code after the call
        /// runs with the callback already done.
        /// </summary>
        public void UpdateSession(ref UpdateSessionOptions options, object clientData, OnUpdateSessionCallback completionDelegate)
        {
            UpdateSessionCallbackInfo info = new UpdateSessionCallbackInfo { ResultCode = Result.NotConfigured };
            completionDelegate(ref info);
        }

        public void RegisterPlayers(ref RegisterPlayersOptions options, object clientData, OnRegisterPlayersCallback completionDelegate)
        {
            RegisterPlayersCallbackInfo info = new RegisterPlayersCallbackInfo { ResultCode = Result.NotConfigured, ClientData = clientData };
            completionDelegate(ref info);
        }

        public void DestroySession(ref DestroySessionOptions options, object clientData, OnDestroySessionCallback completionDelegate)
        {
            DestroySessionCallbackInfo info = new DestroySessionCallbackInfo { ResultCode = Result.NotConfigured, ClientData = clientData };
            completionDelegate(ref info);
        }

        public Result CreateSessionSearch(ref CreateSessionSearchOptions options, out SessionSearch outSessionSearchHandle)
        {
            outSessionSearchHandle = null;
            return Result.NotConfigured;
        }
    }

    public sealed class SessionModification : Handle
    {
        public Result SetJoinInProgressAllowed(ref SessionModificationSetJoinInProgressAllowedOptions options) => Result.NotConfigured;

        public Result SetPermissionLevel(ref SessionModificationSetPermissionLevelOptions options) => Result.NotConfigured;

        public Result AddAttribute(ref SessionModificationAddAttributeOptions options) => Result.NotConfigured;

        /// <summary>
        /// Empty in this stub, whereas the SDK frees the native handle.
        /// </summary>
        public void ReleaseModification()
        {
        }
    }

    public sealed class SessionSearch : Handle
    {
        public Result SetParameter(ref SessionSearchSetParameterOptions options) => Result.NotConfigured;

        public void Find(ref SessionSearchFindOptions options, object clientData, SessionSearchOnFindCallback completionDelegate)
        {
            SessionSearchFindCallbackInfo info = new SessionSearchFindCallbackInfo { ResultCode = Result.NotConfigured };
            completionDelegate(ref info);
        }

        /// <summary>
        /// Always 0 in this stub, whereas the SDK returns how many sessions the last Find matched.
        /// </summary>
        public uint GetSearchResultCount(ref SessionSearchGetSearchResultCountOptions options) => 0;

        public Result CopySearchResultByIndex(ref SessionSearchCopySearchResultByIndexOptions options, out SessionDetails outSessionHandle)
        {
            outSessionHandle = null;
            return Result.NotConfigured;
        }

        public void ReleaseSearch()
        {
        }
    }

    public sealed class SessionDetails : Handle
    {
        /// <summary>
        /// Always yields null and NotConfigured, whereas the SDK copies the session's details.
        /// </summary>
        public Result CopyInfo(ref SessionDetailsCopyInfoOptions options, out SessionDetailsInfo? outSessionInfo)
        {
            outSessionInfo = null;
            return Result.NotConfigured;
        }

        public uint GetSessionAttributeCount(ref SessionDetailsGetSessionAttributeCountOptions options) => 0;

        public Result CopySessionAttributeByIndex(ref SessionDetailsCopySessionAttributeByIndexOptions options, out SessionDetailsAttribute? outSessionAttribute)
        {
            outSessionAttribute = null;
            return Result.NotConfigured;
        }

        public void Release()
        {
        }
    }
}
