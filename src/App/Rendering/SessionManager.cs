/*
 * Publishes, updates, tears down and finds online game sessions through the Epic Online Services
 * Sessions interface, reporting each outcome through events and the log. Initialize must succeed
 * first, because it stores the platform, the local product user and the sessions interface that
 * every later call uses. Hosting starts with CreateSession, which submits an asynchronous update;
 * its callback records the session id, sets the hosting flag and registers the local player, and
 * UpdateSession and DestroySession then act only on that hosted session name. Searching starts
 * with FindSessions, whose callback turns each result into a TraceRecord through ParseSession,
 * stores them in a shared list and raises SearchCompleted. The session name, hosting flag and
 * pending search live in fields that the SDK callbacks change later, not at the time of the call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Strings;
using Epic.OnlineServices;
using Epic.OnlineServices.Platform;
using Epic.OnlineServices.Sessions;

namespace App.Rendering
{
    /// <summary>
    /// Implements IDisposable so that a hosted session is destroyed and a pending search handle is
    /// released when the owner is done with it.
    /// </summary>
    public class SessionManager : IDisposable
    {
        /// <summary>
        /// Each message goes to LogMessage subscribers first and then to the console, so output
        /// still appears when nothing is subscribed.
        /// </summary>
        private void Log(string message)
        {
            LogMessage?.Invoke(message);
            Console.WriteLine(message);
        }

        private PlatformInterface platform;
        private SessionsInterface sessionsInterface;
        private ProductUserId localUserId;
        /// <summary>
        /// Name built locally in CreateSession; it keys every later update, player registration and
        /// destroy call, and is null when nothing is hosted or a create has failed.
        /// </summary>
        private string sessionName;
        /// <summary>
        /// Set only by the create callback, from the id the service returns.
        /// </summary>
        private string sessionId;
        /// <summary>
        /// Becomes true only once the create callback reports success, not when CreateSession
        /// returns, and goes false in the destroy callback.
        /// </summary>
        private bool isHosting;

        private SessionDetails currentSessionDetails;
        /// <summary>
        /// Search handle kept from FindSessions until its callback, which releases and clears it;
        /// Dispose also releases it.
        /// </summary>
        private SessionSearch sessionSearch;
        /// <summary>
        /// The same list instance is passed to SearchCompleted and exposed through SearchResults,
        /// so the next successful search clears and refills it in place.
        /// </summary>
        private List<TraceRecord> searchResults = new List<TraceRecord>();
        /// <summary>
        /// Blocks overlapping searches; cleared by the find callback or when the search handle
        /// cannot be created.
        /// </summary>
        private bool isSearching;

        private const string SessionBucketId = "EvvaBex:1.0";
        private const int MaxSearchResults = 50;
        private const int DefaultMaxPlayers = 4;

        private const string AttrBucketId = "BUCKET_ID";
        private const string AttrHostName = "HOST_NAME";
        private const string AttrHostUserId = "HOST_USER_ID";
        private const string AttrMapName = "MAP_NAME";
        private const string AttrGameMode = "GAME_MODE";
        private const string AttrInProgress = "IN_PROGRESS";
        private const string AttrCurrentPlayers = "CURRENT_PLAYERS";

        public event Action<string> LogMessage;

        public event Action<List<TraceRecord>> SearchCompleted;

        public event Action<bool, string> SessionCreated;

        public event Action<bool, TraceRecord> SessionSelected;

        public event Action SessionDestroyed;

        private TraceRecord selectedSession;

        /// <summary>
        /// Both handles must be set. A failed Initialize can leave platform assigned while
        /// sessionsInterface stays null, which still reads as not initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return platform != null && sessionsInterface != null; }
        }

        public bool IsHosting
        {
            get { return isHosting; }
        }

        public bool IsSearching
        {
            get { return isSearching; }
        }

        public IReadOnlyList<TraceRecord> SearchResults
        {
            get { return searchResults; }
        }

        public string SessionId
        {
            get { return sessionId; }
        }

        /// <summary>
        /// Returns false when either argument is null or the platform yields no sessions interface;
        /// calling it again replaces the stored handles.
        /// </summary>
        public bool Initialize(PlatformInterface platformInterface, ProductUserId userId)
        {
            if (platformInterface == null || userId == null)
            {
                Log(StringTable.aQo());
                return false;
            }

            platform = platformInterface;
            localUserId = userId;
            sessionsInterface = platformInterface.GetSessionsInterface();
            if (sessionsInterface == null)
            {
                Log(StringTable.aQP());
                return false;
            }

            Log(StringTable.aQp());
            return true;
        }

        /// <summary>
        /// Failure is reported through SessionCreated right away when the manager is not
        /// initialized or the modification handle cannot be created, and otherwise later from the
        /// update callback; true is raised only after the service confirms.
        /// </summary>
        public void CreateSession(string hostName, string mapName = "Classic", string gameMode = "Classic", int maxPlayers = 4)
        {
            if (!IsInitialized)
            {
                Log(StringTable.aQQ());
                SessionCreated?.Invoke(false, null);
                return;
            }

            // The old session's destroy completes asynchronously, after the new name below has
            // already replaced the old one.
            if (isHosting)
            {
                Log(StringTable.aQq());
                DestroySession();
            }

            // Built from a table prefix, the local user id, a table separator and the current UTC
            // tick count, so two creates by the same user get different names unless they fall in
            // the same 100-nanosecond tick.
            sessionName = StringTable.aQR() + GetUserIdString(localUserId) + StringTable.FX() + DateTime.UtcNow.Ticks;
            Log(StringTable.aQr() + sessionName);
            CreateSessionModificationOptions options = new CreateSessionModificationOptions
            {
                SessionName = sessionName,
                BucketId = StringTable.aQS(),
                MaxPlayers = (uint)maxPlayers,
                LocalUserId = localUserId,
                PresenceEnabled = false,
                SanctionsEnabled = false
            };
            Result result = sessionsInterface.CreateSessionModification(ref options, out SessionModification sessionModification);
            if (result != Result.Success)
            {
                Log($"{StringTable.aQs()}{result}");
                SessionCreated?.Invoke(false, null);
                return;
            }

            // Join-in-progress and public advertising are set on the modification before it is
            // submitted, so they take effect together with the attributes below.
            SessionModificationSetJoinInProgressAllowedOptions joinOptions = new SessionModificationSetJoinInProgressAllowedOptions();
            joinOptions.SetJoinInProgressAllowed(true);
            sessionModification.SetJoinInProgressAllowed(ref joinOptions);
            SessionModificationSetPermissionLevelOptions permissionOptions = new SessionModificationSetPermissionLevelOptions();
            permissionOptions.SetPermissionLevel(OnlineSessionPermissionLevel.PublicAdvertised);
            sessionModification.SetPermissionLevel(ref permissionOptions);
            // The value passed as BucketId above is also advertised under this key, and
            // FindSessions filters on exactly this key and value, so sessions created here are the
            // ones a search returns.
            AddStringAttribute(sessionModification, StringTable.aQT(), StringTable.aQS());
            AddStringAttribute(sessionModification, StringTable.aQt(), hostName);
            AddStringAttribute(sessionModification, StringTable.aQU(), GetUserIdString(localUserId));
            AddStringAttribute(sessionModification, StringTable.aQu(), mapName);
            AddStringAttribute(sessionModification, StringTable.aQV(), gameMode);
            // The in-progress and player-count attributes start with fixed table values here;
            // UpdateSession later overwrites the same keys.
            AddStringAttribute(sessionModification, StringTable.aQv(), StringTable.aQW());
            AddStringAttribute(sessionModification, StringTable.aQw(), StringTable.DK());
            UpdateSessionOptions updateSessionOptions = new UpdateSessionOptions
            {
                SessionModification = sessionModification
            };
            // Submitting the modification creates the session, and success is known only in
            // OnCreateSessionComplete.
            sessionsInterface.UpdateSession(ref updateSessionOptions, null, OnCreateSessionComplete);
            // The modification handle is released right after submission and is not used again.
            sessionModification.ReleaseModification();
        }

        private void AddStringAttribute(SessionModification modification, string key, string text)
        {
            AttributeData value = new AttributeData
            {
                Key = key,
                Value = new AttributeDataValue
                {
                    StringValue = text
                }
            };
            SessionModificationAddAttributeOptions options = new SessionModificationAddAttributeOptions();
            options.SetAttributeData(value);
            options.SetAdvertisementType(SessionAttributeAdvertisementType.Advertise);
            modification.AddAttribute(ref options);
        }

        /// <summary>
        /// On failure it clears sessionName, which turns UpdateSession and DestroySession into
        /// no-ops until the next successful create.
        /// </summary>
        private void OnCreateSessionComplete(ref UpdateSessionCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                sessionId = (string)info.SessionId;
                isHosting = true;
                Log(StringTable.aQX());
                Log(StringTable.aQx() + sessionId);
                Log(StringTable.aQY() + sessionName);
                Log(StringTable.aQy());

                // Registration runs asynchronously, so SessionCreated below fires before its
                // outcome is known, and a registration failure is only logged.
                RegisterLocalPlayer();

                Log(StringTable.aQZ());
                SessionCreated?.Invoke(true, sessionId);
                return;
            }

            Log($"{StringTable.aQz()}{info.ResultCode}");
            sessionName = null;
            SessionCreated?.Invoke(false, null);
        }

        /// <summary>
        /// Does nothing when no session name is set; otherwise it registers only the local user in
        /// the hosted session.
        /// </summary>
        private void RegisterLocalPlayer()
        {
            if (string.IsNullOrEmpty(sessionName))
            {
                return;
            }

            RegisterPlayersOptions options = new RegisterPlayersOptions
            {
                SessionName = sessionName,
                PlayersToRegister = new[] { localUserId }
            };
            sessionsInterface.RegisterPlayers(ref options, null, OnRegisterPlayersComplete);
        }

        private void OnRegisterPlayersComplete(ref RegisterPlayersCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                Log(StringTable.aqA());
                return;
            }

            Log($"{StringTable.aqa()}{info.ResultCode}");
        }

        /// <summary>
        /// Ignored unless hosting with a known name. For example, UpdateSession(3, true) rewrites
        /// the player-count attribute as "3" and sets the in-progress attribute to the value that
        /// ParseSession reads as enabled.
        /// </summary>
        public void UpdateSession(int currentPlayers, bool inProgress)
        {
            if (!isHosting || string.IsNullOrEmpty(sessionName))
            {
                return;
            }

            UpdateSessionModificationOptions modificationOptions = new UpdateSessionModificationOptions
            {
                SessionName = sessionName
            };
            // Opens a modification of the existing session by name; if that fails, the failure is
            // logged and nothing is submitted.
            Result result = sessionsInterface.UpdateSessionModification(ref modificationOptions, out SessionModification sessionModification);
            if (result != Result.Success)
            {
                Log($"{StringTable.aqB()}{result}");
                return;
            }

            AddStringAttribute(sessionModification, StringTable.aQw(), currentPlayers.ToString());
            AddStringAttribute(sessionModification, StringTable.aQv(), inProgress ? StringTable.aqb() : StringTable.aQW());
            UpdateSessionOptions updateSessionOptions = new UpdateSessionOptions
            {
                SessionModification = sessionModification
            };
            sessionsInterface.UpdateSession(ref updateSessionOptions, null, OnUpdateSessionComplete);
            sessionModification.ReleaseModification();
        }

        private void OnUpdateSessionComplete(ref UpdateSessionCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                Log(StringTable.aqC());
                return;
            }

            Log($"{StringTable.aqc()}{info.ResultCode}");
        }

        /// <summary>
        /// No-op unless hosting. The session name goes in as client data so
        /// OnDestroySessionComplete can tell whether the destroyed session is still the current
        /// one.
        /// </summary>
        public void DestroySession()
        {
            if (!isHosting || string.IsNullOrEmpty(sessionName))
            {
                return;
            }

            Log(StringTable.aqD());
            DestroySessionOptions options = new DestroySessionOptions
            {
                SessionName = sessionName
            };
            sessionsInterface.DestroySession(ref options, sessionName, OnDestroySessionComplete);
        }

        /// <summary>
        /// Runs once for each DestroySession call, and the client data it compares is the name that
        /// was current when that destroy was issued.
        /// </summary>
        private void OnDestroySessionComplete(ref DestroySessionCallbackInfo info)
        {
            if (info.ResultCode == Result.Success)
            {
                Log(StringTable.aqd());
            }
            else
            {
                Log($"{StringTable.aqE()}{info.ResultCode}");
            }

            // State is reset whether or not the destroy succeeded, so a failed destroy never
            // leaves the manager stuck in hosting mode, unless a newer session has taken its
            // place. Listeners are told in both cases.
            if (sessionName == null || sessionName == info.ClientData as string)
            {
                isHosting = false;
                sessionName = null;
                sessionId = null;
            }

            SessionDestroyed?.Invoke();
        }

        /// <summary>
        /// Returns early when the manager is not initialized or a search is already running;
        /// otherwise results arrive only through SearchCompleted.
        /// </summary>
        public void FindSessions()
        {
            if (!IsInitialized)
            {
                Log(StringTable.aqe());
                return;
            }

            if (isSearching)
            {
                Log(StringTable.aqF());
                return;
            }

            // Stays set until the find callback runs, so calls made while the search is pending
            // are refused.
            isSearching = true;
            Log(StringTable.aqf());
            Log(StringTable.aqG());
            // Requests at most 50 results.
            CreateSessionSearchOptions searchOptions = new CreateSessionSearchOptions
            {
                MaxResults = 50u
            };
            Result result = sessionsInterface.CreateSessionSearch(ref searchOptions, out sessionSearch);
            if (result != Result.Success)
            {
                Log($"{StringTable.aqg()}{result}");
                isSearching = false;
                return;
            }

            // Keeps only sessions whose attribute under the bucket key equals the bucket value
            // written by CreateSession; the SetParameter result is logged and the search goes
            // ahead either way.
            SessionSearchSetParameterOptions parameterOptions = new SessionSearchSetParameterOptions();
            parameterOptions.SetParameter(new AttributeData
            {
                Key = StringTable.aQT(),
                Value = new AttributeDataValue
                {
                    StringValue = StringTable.aQS()
                }
            });
            parameterOptions.SetComparison(ComparisonOp.Equal);
            result = sessionSearch.SetParameter(ref parameterOptions);
            Log($"{StringTable.aqH()}{result}");
            SessionSearchFindOptions findOptions = new SessionSearchFindOptions();
            findOptions.SetLocalUserId(localUserId);
            // The handle stays in sessionSearch until OnFindSessionsComplete reads results from it
            // and releases it.
            sessionSearch.Find(ref findOptions, null, OnFindSessionsComplete);
        }

        /// <summary>
        /// isSearching is cleared first, so a SearchCompleted handler can start a new search. On
        /// failure listeners receive a new empty list rather than the shared one.
        /// </summary>
        private void OnFindSessionsComplete(ref SessionSearchFindCallbackInfo info)
        {
            isSearching = false;
            Log($"{StringTable.aqh()}{info.ResultCode}");
            if (info.ResultCode != Result.Success)
            {
                Log($"{StringTable.aqI()}{info.ResultCode}");
                sessionSearch?.ReleaseSearch();
                sessionSearch = null;
                SearchCompleted?.Invoke(new List<TraceRecord>());
                return;
            }

            SessionSearchGetSearchResultCountOptions countOptions = new SessionSearchGetSearchResultCountOptions();
            uint resultCount = sessionSearch.GetSearchResultCount(ref countOptions);
            Log($"{StringTable.aqi()}{resultCount}{StringTable.aqJ()}");
            // Earlier results are dropped only once a search succeeds; a failed search leaves the
            // previous list in SearchResults.
            searchResults.Clear();
            string localId = GetUserIdString(localUserId);
            Log(StringTable.aqj() + localId);
            // Results that fail to copy, or that ParseSession rejects, are skipped with a log
            // entry without stopping the loop, and each copied details handle is released after
            // parsing.
            for (uint index = 0u; index < resultCount; index++)
            {
                SessionSearchCopySearchResultByIndexOptions copyOptions = new SessionSearchCopySearchResultByIndexOptions();
                copyOptions.SetResultIndex(index);
                Result result = sessionSearch.CopySearchResultByIndex(ref copyOptions, out SessionDetails sessionDetails);
                Log($"{StringTable.aqK()}{index}{StringTable.aqk()}{result}");
                if (result != Result.Success || sessionDetails == null)
                {
                    continue;
                }

                TraceRecord session = ParseSession(sessionDetails);
                if (session != null)
                {
                    Log($"{StringTable.aqL()}{index}{StringTable.aql()}{session.Source}{StringTable.aqM()}{session.Subtitle}");
                    Log($"{StringTable.aqm()}{session.Subtitle}{StringTable.aqN()}{session.Owner}{StringTable.aqn()}{session.Description}");
                    searchResults.Add(session);
                }
                else
                {
                    Log($"{StringTable.aqL()}{index}{StringTable.aqO()}");
                }

                sessionDetails.Release();
            }

            // The search handle is released and cleared before listeners are notified.
            sessionSearch.ReleaseSearch();
            sessionSearch = null;
            Log($"{StringTable.aqo()}{searchResults.Count}{StringTable.aqP()}");
            SearchCompleted?.Invoke(searchResults);
        }

        /// <summary>
        /// Returns null only when the session info cannot be copied. Attributes that fail to copy,
        /// have an empty key or value, or use an unknown key are skipped. Title comes from the
        /// session id and Level from the public connection count, or 4 when no settings are
        /// present.
        /// </summary>
        private TraceRecord ParseSession(SessionDetails details)
        {
            SessionDetailsCopyInfoOptions infoOptions = new SessionDetailsCopyInfoOptions();
            if (details.CopyInfo(ref infoOptions, out SessionDetailsInfo? outSessionInfo) != Result.Success || !outSessionInfo.HasValue)
            {
                return null;
            }

            SessionDetailsInfo value = outSessionInfo.Value;
            TraceRecord session = new TraceRecord
            {
                Title = (string)value.SessionId,
                Level = (int)(value.Settings?.NumPublicConnections ?? 4u)
            };
            SessionDetailsGetSessionAttributeCountOptions options = new SessionDetailsGetSessionAttributeCountOptions();
            uint attributeCount = details.GetSessionAttributeCount(ref options);
            for (uint index = 0u; index < attributeCount; index++)
            {
                SessionDetailsCopySessionAttributeByIndexOptions options2 = new SessionDetailsCopySessionAttributeByIndexOptions
                {
                    AttrIndex = index
                };
                if (details.CopySessionAttributeByIndex(ref options2, out SessionDetailsAttribute? outSessionAttribute) != Result.Success || !outSessionAttribute.HasValue)
                {
                    continue;
                }

                SessionDetailsAttribute value2 = outSessionAttribute.Value;
                string key = (string)value2.Data?.Key;
                string text = (string)value2.Data?.Value.StringValue;
                if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(text))
                {
                    continue;
                }

                // Each key written in CreateSession fills one field: host name goes to Subtitle,
                // user id to Source, map name to Owner, game mode to Description, in-progress to
                // IsEnabled and player count to Priority.
                if (key == StringTable.aQt())
                {
                    session.Subtitle = text;
                }
                else if (key == StringTable.aQU())
                {
                    session.Source = text;
                }
                else if (key == StringTable.aQu())
                {
                    session.Owner = text;
                }
                else if (key == StringTable.aQV())
                {
                    session.Description = text;
                }
                else if (key == StringTable.aQv())
                {
                    // Compares case-insensitively against the value UpdateSession writes for a
                    // game in progress; any other value gives false.
                    session.IsEnabled = text.Equals(StringTable.aqb(), StringComparison.OrdinalIgnoreCase);
                }
                else if (key == StringTable.aQw())
                {
                    // A player count that does not parse leaves Priority at its default instead of
                    // failing the whole record.
                    if (int.TryParse(text, out var players))
                    {
                        session.Priority = players;
                    }
                }
            }

            return session;
        }

        /// <summary>
        /// Only records the chosen session and raises SessionSelected; it makes no SDK call and
        /// does not join the session.
        /// </summary>
        public void SelectSession(TraceRecord session)
        {
            if (!IsInitialized || session == null)
            {
                Log(StringTable.aqp());
                SessionSelected?.Invoke(false, null);
                return;
            }

            Log(StringTable.aqQ() + session.Subtitle + StringTable.aqq());
            selectedSession = session;
            SessionSelected?.Invoke(true, session);
        }

        /// <summary>
        /// A null or invalid id and a failed conversion both return the same fixed table string.
        /// </summary>
        private string GetUserIdString(ProductUserId userId)
        {
            if (userId == null || !userId.IsValid())
            {
                return StringTable.aqR();
            }

            if (userId.ToString(out Utf8String result) != Result.Success || result == null || result.Bytes == null || result.Length <= 0)
            {
                return StringTable.aqR();
            }

            // Decodes exactly Length bytes of the SDK's UTF-8 buffer.
            return Encoding.UTF8.GetString(result.Bytes, 0, result.Length);
        }

        /// <summary>
        /// DestroySession is asynchronous, so its callback can run after Dispose returns, while the
        /// search handle and any held session details are released immediately.
        /// </summary>
        public void Dispose()
        {
            if (isHosting)
            {
                DestroySession();
            }

            sessionSearch?.ReleaseSearch();
            sessionSearch = null;
            currentSessionDetails?.Release();
            currentSessionDetails = null;
        }
    }
}
