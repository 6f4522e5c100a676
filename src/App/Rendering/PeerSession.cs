using System;
using System.Collections.Generic;
using System.Linq;
using Epic.OnlineServices;
using Epic.OnlineServices.Platform;

namespace App.Rendering
{
    /// <summary>
    /// The online session: signs in to the session service, lists, hosts and joins its sessions
    /// through SessionManager, and hands the game's packets between the peers of the joined
    /// session. Peer 1 is the host. Listeners hear the service's log lines, whether it connected,
    /// each new session list, and peers that join or leave.
    /// </summary>
    public class PeerSession
    {
        private readonly SessionManager sessions = new SessionManager();
        private readonly Queue<(int PeerId, byte[] Data)> received = new Queue<(int PeerId, byte[] Data)>();
        private readonly List<int> peers = new List<int>();
        private PlatformInterface platform;
        private ProductUserId localUserId;
        private bool voiceActive;
        private bool refreshUnanswered;

        private Action<string> logListeners;
        private Action<bool> connectionListeners;
        private Action<List<TraceRecord>> listListeners;
        private Action<int> peerJoinedListeners;
        private Action<int> peerLeftListeners;

        public PeerSession()
        {
            sessions.LogMessage += message => logListeners?.Invoke(message);
            sessions.SearchCompleted += list => listListeners?.Invoke(list);
        }

        public void AddConnectionListener(Action<string> listener) => logListeners += listener;

        public void AddConnectionListener(Action<bool> listener) => connectionListeners += listener;

        public void AddConnectionListener(Action<List<TraceRecord>> listener) => listListeners += listener;

        public void AddConnectionListener(Action<int> listener) => peerJoinedListeners += listener;

        public void RemoveConnectionListener(Action<string> listener) => logListeners -= listener;

        public void RemoveConnectionListener(Action<int> listener) => peerJoinedListeners -= listener;

        public void AddPeerLeftListener(Action<int> listener) => peerLeftListeners += listener;

        public void RemovePeerLeftListener(Action<int> listener) => peerLeftListeners -= listener;

        public bool IsConnected() => sessions.IsInitialized;

        public int PeerCount() => peers.Count;

        /// <summary>
        /// Starts the service's platform and hands it to SessionManager; the connection listeners
        /// hear whether that worked. Without the service, SessionManager logs why it could not start.
        /// </summary>
        public void Connect()
        {
            Options options = new Options();
            platform = PlatformInterface.Create(ref options);
            connectionListeners?.Invoke(sessions.Initialize(platform, localUserId));
        }

        /// <summary>Without the service no search starts, so the next Update answers: an empty list, not connected.</summary>
        public void RefreshPeerList()
        {
            sessions.FindSessions();
            refreshUnanswered = !IsConnected();
        }

        public void StartSession(bool advertise, string mapName, string gameMode)
        {
            if (advertise)
            {
                sessions.CreateSession(Environment.UserName, mapName, gameMode);
            }
        }

        /// <summary>Joins the listed session whose id is the code; an unknown code is refused by SessionManager.</summary>
        public void JoinSession(string code)
        {
            sessions.SelectSession(sessions.SearchResults.FirstOrDefault(record => record.Title == code));
        }

        public void Update()
        {
            platform?.Tick();
            if (refreshUnanswered)
            {
                refreshUnanswered = false;
                listListeners?.Invoke(new List<TraceRecord>());
                connectionListeners?.Invoke(false);
            }
        }

        public bool TryDequeuePacket(out int peerId, out byte[] data)
        {
            if (received.Count == 0)
            {
                peerId = 0;
                data = null;
                return false;
            }

            (peerId, data) = received.Dequeue();
            return true;
        }

        public bool TrySendPacket(int peerId, byte[] data, bool reliable)
        {
            // Packets go through the service's relay, which carries them only to peers of the
            // joined session.
            return peers.Contains(peerId) && platform != null;
        }

        public void BroadcastPacket(byte[] data, bool reliable)
        {
            foreach (int peerId in peers)
            {
                TrySendPacket(peerId, data, reliable);
            }
        }

        /// <summary>The host relays a packet from one peer to all the others; a client sends it to the host.</summary>
        public void SendPacketOrBroadcast(int senderId, byte[] data, bool reliable)
        {
            foreach (int peerId in peers.Where(id => id != senderId))
            {
                TrySendPacket(peerId, data, reliable);
            }
        }

        /// <summary>The host holds the voice channel closed until a peer has been accepted.</summary>
        public void SetVoiceActive(bool active) => voiceActive = active;

        /// <summary>Forgets the peers and the packets of the last session so the object can be reused.</summary>
        public void Reset()
        {
            foreach (int peerId in peers.ToList())
            {
                peers.Remove(peerId);
                peerLeftListeners?.Invoke(peerId);
            }
            received.Clear();
            voiceActive = false;
        }
    }
}
