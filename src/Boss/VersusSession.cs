/*
 * Runs a two-player match over a peer connection that is polled once per frame. Update drains
 * incoming packets into HandlePacket, checks peer and join timeouts, lets the host issue start
 * decisions, then advances the lobby or the match and republishes this side's status. Every packet
 * starts with a marker byte from 200 to 212, followed by fields written and read in a fixed order,
 * so each send method and its HandlePacket case must change together. Only the host decides
 * rounds, through MarkerStart and MarkerResult; the client only reports its own defeat. A lost
 * connection opens a 120-second reconnect window, and the first valid packet received in it
 * re-accepts the sender as the peer.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Ui;
using Gameplay;
using LiteNetLib.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LocalizedText = Localization.LocalizedText;

namespace Boss
{
    // Two-player versus session. The host accepts one peer, both sides exchange status packets,
    // the host decides when a round starts and who won, and each side mirrors the other's hero.
    internal sealed class VersusSession
    {
        /// <summary>
        /// Scale applied to incoming damage in the MarkerDamage case: a received 1000 becomes 350,
        /// and anything that truncates below 1 is raised to 1.
        /// </summary>
        public const float PulseAmplitude = 0.35f;
        /// <summary>
        /// Slot number passed wherever the mirrored hero, its spells and its floating-text key need
        /// one.
        /// </summary>
        internal const int NoSlot = -2;

        /// <summary>
        /// The round countdown lasts 4 seconds, a round 120 seconds, and the result screen 3.5
        /// seconds before FinishRound returns to the lobby.
        /// </summary>
        private const float CountdownSeconds = 4f;
        private const float RoundSeconds = 120f;
        private const float ResultSeconds = 3.5f;
        /// <summary>
        /// Hero state goes out at most about 30 times a second; both UpdateLobby and UpdateMatch
        /// reset heroSendTimer to zero rather than subtracting, so leftover time is dropped.
        /// </summary>
        private const double HeroSendInterval = 1d / 30d;
        /// <summary>
        /// The lobby mirror is removed when no accepted hero-state packet has arrived for this
        /// long.
        /// </summary>
        private const double RemoteHeroTimeoutSeconds = 3d;
        /// <summary>
        /// Banked damage is batched and sent at most once every 0.05 seconds.
        /// </summary>
        private const double DamageSendInterval = 0.05;
        /// <summary>
        /// An unchanged status is still resent once this much time has passed since the last send.
        /// </summary>
        private const double StatusResendSeconds = 1d;
        /// <summary>
        /// A joined peer that stays silent this long is treated as lost, even without a disconnect
        /// event.
        /// </summary>
        private const double PeerTimeoutSeconds = 30d;
        /// <summary>
        /// A client that has never joined and is not in a reconnect window ends the session once
        /// the session clock passes this value.
        /// </summary>
        private const double JoinTimeoutSeconds = 75d;
        /// <summary>
        /// Length of the reconnect window opened by HandleOpponentLost.
        /// </summary>
        private const double ReconnectSeconds = 120d;
        /// <summary>
        /// Join attempts with joinCode are spaced this far apart; the first one waits for the
        /// initial value of nextJoinAttempt.
        /// </summary>
        private const double JoinRetrySeconds = 5d;
        /// <summary>
        /// Window in which a second interact during the reconnect window confirms leaving.
        /// </summary>
        private const double LeaveConfirmSeconds = 5d;
        /// <summary>
        /// Cap on particles per hero-state packet; it must stay at or below 255 because the count
        /// is written as a byte.
        /// </summary>
        private const int MaxParticles = 24;
        /// <summary>
        /// Sent first in every status packet; a peer reporting a different value ends the session.
        /// </summary>
        private const byte ProtocolVersion = 5;
        /// <summary>
        /// Upper bound applied to pendingDamage after each addition and to received damage before
        /// scaling.
        /// </summary>
        private const long MaxDamage = long.MaxValue / 4;

        /// <summary>
        /// HandlePacket drops any first byte outside MarkerStatus..MarkerLast, so a new marker also
        /// needs MarkerLast raised to match.
        /// </summary>
        private const byte MarkerStatus = 200;
        private const byte MarkerStart = 201;
        private const byte MarkerDefeat = 202;
        private const byte MarkerResult = 203;
        private const byte MarkerHeroState = 204;
        private const byte MarkerSpell = 205;
        private const byte MarkerGlow = 206;
        private const byte MarkerDamage = 207;
        private const byte MarkerImpair = 208;
        private const byte MarkerFloatingText = 209;
        private const byte MarkerLeave = 210;
        private const byte MarkerRejected = 211;
        private const byte MarkerDash = 212;
        private const byte MarkerLast = 212;

        /// <summary>
        /// Result codes are from the host's point of view; ApplyResult turns them into a win or a
        /// loss for whichever side runs it.
        /// </summary>
        private const byte ResultClientWins = 0;
        private const byte ResultHostWins = 1;
        private const byte ResultDraw = 2;

        /// <summary>
        /// Start decisions carried by MarkerStart. Pending makes ApplyStartDecision do nothing,
        /// which the host uses to resynchronise startSequence without starting or declining.
        /// </summary>
        private const byte DecisionDeclined = 0;
        private const byte DecisionStart = 1;
        private const byte DecisionPending = 2;

        /// <summary>
        /// Every send and receive goes through this object; the two handlers below are registered
        /// on it in the constructor and removed in Leave.
        /// </summary>
        private readonly global::Gameplay.Ui.AccountSession peer;
        private readonly Action<int> peerConnectedHandler;
        private readonly Action<int> peerDisconnectedHandler;
        /// <summary>
        /// Latest fields from the opponent's status packet.
        /// </summary>
        private readonly RemotePlayerState remote = new RemotePlayerState();
        private readonly string joinCode;
        /// <summary>
        /// Scratch list reused by SendHeroState and the MarkerHeroState case; both clear it before
        /// filling it.
        /// </summary>
        private readonly List<Hero.ParticleInstance> particleBuffer = new List<Hero.ParticleInstance>();

        /// <summary>
        /// Set by SignalReady and AbortRound and cleared by StartRound; together with the remote
        /// ready flag it chooses between DecisionStart and DecisionDeclined.
        /// </summary>
        private bool localReady;
        /// <summary>
        /// Set by a declined start; it blocks HandleInteract and the host's start check until
        /// Main.IsDead is seen or a round starts.
        /// </summary>
        private bool startDeclined;
        /// <summary>
        /// Handshake counter: the host sends a start only when the client's echoed StateSequence
        /// equals this value, then increments it, so one echo triggers only one decision.
        /// </summary>
        private int startSequence;
        private double statusTimer;
        private double lastPacketTime;
        /// <summary>
        /// Session time in seconds, summed from frame times; every deadline and timestamp in this
        /// class is measured against it.
        /// </summary>
        private double clock;
        private double reconnectDeadline;
        private int reconnectAttempts;
        /// <summary>
        /// Set on every accept so the next status packet runs the reconnect checks in the
        /// MarkerStatus case.
        /// </summary>
        private bool pendingHandshake;
        private Creature remoteCreature;
        private float phaseTimer;
        private bool localDefeatReported;
        private bool lostRound;
        private double heroSendTimer;
        private double damageSendTimer;
        private long pendingDamage;
        /// <summary>
        /// Hero-state sequence numbers wrap at 65535; the receiver compares them as signed 16-bit
        /// differences.
        /// </summary>
        private ushort heroSequence;
        private ushort remoteHeroSequence;
        private bool sendingHero;
        private double lastHeroUpdate;
        private bool hasRemoteHero;
        /// <summary>
        /// Stays -1 until a peer is accepted, so disconnect events for other ids are ignored.
        /// </summary>
        private int peerId = -1;
        private string lastStatus = LocalizedText.t();
        /// <summary>
        /// The first join attempt is allowed after 5 seconds of session time.
        /// </summary>
        private double nextJoinAttempt = 5d;
        private int lastCountdownShown = -1;
        /// <summary>
        /// A value of -1 keeps the check clock &lt; leaveConfirmDeadline false until a confirmation
        /// is armed.
        /// </summary>
        private double leaveConfirmDeadline = -1d;
        /// <summary>
        /// The host's last sent decision, replayed in reduced form during a reconnect handshake.
        /// </summary>
        private byte lastStartDecision = DecisionPending;
        private string resultTitle = LocalizedText.t();
        private Color resultColor = Color.White;
        /// <summary>
        /// Both start far in the past, so the first slow and the first root are never rate-limited.
        /// </summary>
        private double lastSlowSent = -10d;
        private double lastRootSent = -10d;

        /// <summary>
        /// A host never keeps a join code, so only a client retries joining in Update; the handlers
        /// are subscribed at once, before any Update call.
        /// </summary>
        public VersusSession(global::Gameplay.Ui.AccountSession peer, bool isHost, string joinCode = null)
        {
            this.peer = peer;
            IsHost = isHost;
            this.joinCode = isHost ? null : joinCode;
            peerConnectedHandler = OnPeerConnected;
            peerDisconnectedHandler = OnPeerDisconnected;
            peer.A(peerConnectedHandler);
            peer.B(peerDisconnectedHandler);
        }

        public bool IsHost { get; }

        public bool IsJoined { get; private set; }

        /// <summary>
        /// Once true, the session only ticks a Finished result screen; nothing in this class sets
        /// it back.
        /// </summary>
        public bool IsEnded { get; private set; }

        /// <summary>
        /// True during the reconnect window; the round countdown is Phase == Countdown instead.
        /// </summary>
        public bool IsCountingDown { get; private set; }

        /// <summary>
        /// Local toggle from HandleInteract, sent in status packets; Update clears it whenever the
        /// local role is not Leader.
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Set by ResetToLobby; once the opponent sees it in a status packet, that side grants the
        /// bonus and ends its session.
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// RedScore counts this side's round wins and BlueScore its losses; draws change neither.
        /// </summary>
        public int RedScore { get; private set; }

        public int BlueScore { get; private set; }

        public MatchPhase Phase { get; private set; }

        public bool HasStarted => Phase != MatchPhase.Lobby;

        /// <summary>
        /// Holds the mirrored opponent hero, built from the remote class in the lobby or by
        /// StartRound.
        /// </summary>
        public Hero2 LocalHero { get; private set; }

        public string RemoteName => remote.Name;

        /// <summary>
        /// Whole seconds left in the reconnect window, rounded up and never negative: 4.2 seconds
        /// left gives 5.
        /// </summary>
        private int SecondsRemaining => Math.Max(0, (int)Math.Ceiling(reconnectDeadline - clock));

        private static MainGame Main => MainGame.Instance;

        /// <summary>
        /// Active until ended; before a round starts, it also requires that no start was declined.
        /// </summary>
        public bool IsActive => !IsEnded && (HasStarted || !startDeclined);

        public bool CanConfirm => !IsEnded && (localReady || remote.IsHeroReady);

        /// <summary>
        /// Checked in priority order: inactive gives null, then the reconnect window with its
        /// remaining time, then a joined lobby (text only when one side is ready), then waiting for
        /// the peer.
        /// </summary>
        public string GetStatusText
        {
            get
            {
                if (!IsActive)
                {
                    return null;
                }
                if (IsCountingDown)
                {
                    return (IsHost ? LocalizedText.aLr() : LocalizedText.aLR()) + FormatTime(SecondsRemaining);
                }
                if (IsJoined)
                {
                    return CanConfirm ? LocalizedText.aLp() : null;
                }
                return IsHost ? LocalizedText.aLq() : LocalizedText.aLQ();
            }
        }

        /// <summary>
        /// During the reconnect window, the hint changes while a leave confirmation is armed.
        /// </summary>
        public string GetHintText
        {
            get
            {
                if (!IsActive)
                {
                    return null;
                }
                if (IsCountingDown)
                {
                    return clock < leaveConfirmDeadline ? LocalizedText.aLt() : LocalizedText.aLT();
                }
                if (IsPlaying)
                {
                    return LocalizedText.aLs();
                }
                return CanConfirm ? LocalizedText.aLS() : null;
            }
        }

        /// <summary>
        /// Derived on each call: any phase other than Lobby gives Champion; otherwise the game's
        /// interact flag is checked before its death flag.
        /// </summary>
        public PlayerRole GetRole
        {
            get
            {
                if (HasStarted)
                {
                    return PlayerRole.Champion;
                }
                if (Main.CanInteract)
                {
                    return PlayerRole.Leader;
                }
                if (Main.IsDead)
                {
                    return PlayerRole.Challenger;
                }
                return PlayerRole.None;
            }
        }

        /// <summary>
        /// Effect packets need a joined peer and either a running match or an active lobby hero
        /// stream.
        /// </summary>
        private bool CanSendEffects => !IsEnded && IsJoined && (HasStarted || sendingHero);

        /// <summary>
        /// Splits seconds into minutes and a remainder: 125 gives 2 and 5, with the remainder
        /// formatted by the FB pattern.
        /// </summary>
        private static string FormatTime(int seconds)
        {
            return (seconds / 60).ToString() + LocalizedText.Fa() + (seconds % 60).ToString(LocalizedText.FB());
        }

        /// <summary>
        /// Tears the session down; each network and enemy step sits in its own try, so a failure in
        /// one still lets the handlers be removed and the fields reset.
        /// </summary>
        public void Leave()
        {
            try
            {
                NetDataWriter writer = new NetDataWriter();
                writer.Put(MarkerLeave);
                // Sent before unsubscribing, so the opponent's MarkerLeave case can end its
                // session.
                Send(writer, true);
            }
            catch
            {
            }
            peer.a(peerConnectedHandler);
            peer.b(peerDisconnectedHandler);
            try
            {
                Main.Enemies?.l();
            }
            catch
            {
            }
            q.a(LocalizedText.t());
            q.A(0f, (Hero2)null);
            remoteCreature = null;
            LocalHero = null;
            Phase = MatchPhase.Lobby;
            try
            {
                peer.f();
            }
            catch
            {
            }
        }

        /// <summary>
        /// On the host, a connection after the session ended, or from a second id while joined, is
        /// answered with MarkerRejected and not accepted. A repeat connect while joined only
        /// refreshes peerId.
        /// </summary>
        private void OnPeerConnected(int id)
        {
            if (IsHost && (IsEnded || IsJoined && id != peerId))
            {
                NetDataWriter writer = new NetDataWriter();
                writer.Put(MarkerRejected);
                peer.A(id, writer.CopyData(), true);
                return;
            }
            if (!IsJoined)
            {
                AcceptPeer(id);
                return;
            }
            peerId = id;
        }

        /// <summary>
        /// Called for a fresh join and from HandlePacket during the reconnect window;
        /// IsCountingDown is read before it is cleared, which is what tells the two cases apart for
        /// the messages. It resets lastPacketTime so the silence timeout starts fresh.
        /// </summary>
        private void AcceptPeer(int id)
        {
            bool reconnected = IsCountingDown;
            peerId = id;
            IsJoined = true;
            IsCountingDown = false;
            leaveConfirmDeadline = -1d;
            lastPacketTime = clock;
            lastStatus = LocalizedText.t();
            // Cleared so that the next hero-state packet is accepted whatever its sequence number.
            hasRemoteHero = false;
            pendingHandshake = true;
            if (IsHost)
            {
                peer.a(true);
            }
            if (reconnected)
            {
                Log(IsHost ? LocalizedText.aLu() : LocalizedText.aLU());
                Notifier.A(LocalizedText.aLV());
                Notifier.A(IsHost ? LocalizedText.aLW() : LocalizedText.aLv(), LocalizedText.aLw(), Kind.Kind1, 5f, null);
                return;
            }
            Log(IsHost ? LocalizedText.aLx() : LocalizedText.aLX());
            Notifier.A(IsHost ? LocalizedText.aLy() : LocalizedText.aLY(), null, Kind.Kind1, 4.5f, null);
        }

        private void OnPeerDisconnected(int id)
        {
            // Only the current peer's disconnect counts.
            if (id != peerId)
            {
                return;
            }
            HandleOpponentLost();
        }

        // Opens the reconnect window; a running round is scored as a draw.
        private void HandleOpponentLost()
        {
            // Returns early when already ended, already in the window, or never joined, so
            // repeated disconnect and timeout signals open only one window.
            if (IsEnded || IsCountingDown || !IsJoined)
            {
                return;
            }
            IsJoined = false;
            IsCountingDown = true;
            reconnectDeadline = clock + ReconnectSeconds;
            // The first join retry comes one second into the window, then every JoinRetrySeconds.
            nextJoinAttempt = clock + 1d;
            reconnectAttempts = 0;
            lastCountdownShown = -1;
            IsPlaying = false;
            // A round in countdown or play becomes a draw; the window then closes only by a
            // reconnect or by the deadline check in Update.
            AbortRound();
            if (!HasStarted)
            {
                LocalHero = null;
            }
            // The logged time is formatted from 120, the same value as ReconnectSeconds.
            Log(IsHost
                ? LocalizedText.aLz() + FormatTime(120) + LocalizedText.alA()
                : LocalizedText.aLZ() + FormatTime(120) + LocalizedText.hW());
        }

        /// <summary>
        /// Scores a running round as a draw, replaces the draw title, and marks this side ready so
        /// the next start decision is DecisionStart.
        /// </summary>
        private void AbortRound()
        {
            if (Phase != MatchPhase.Countdown && Phase != MatchPhase.Playing)
            {
                return;
            }
            ApplyResult(ResultDraw);
            resultTitle = LocalizedText.ala();
            localReady = true;
            Log(LocalizedText.alB());
        }

        /// <summary>
        /// Only the first call has any effect. Ending mid-round scores the round for this side: the
        /// host records HostWins and the client ClientWins, so each side counts a local win.
        /// </summary>
        private void End(string message, Kind kind = Kind.Kind2)
        {
            if (IsEnded)
            {
                return;
            }
            if (Phase == MatchPhase.Countdown || Phase == MatchPhase.Playing)
            {
                ApplyResult(IsHost ? ResultHostWins : ResultClientWins);
            }
            IsEnded = true;
            IsJoined = false;
            IsCountingDown = false;
            if (!HasStarted)
            {
                LocalHero = null;
            }
            IsPlaying = false;
            Log(message);
            Notifier.A(LocalizedText.aLV());
            Notifier.A(LocalizedText.alb(), message.Replace(LocalizedText.kx(), LocalizedText.t()), kind, 8f, null);
            Main.FlagRefresh();
        }

        /// <summary>
        /// Leaves Phase unchanged; clearing lastStatus makes the next PublishStatus send the new
        /// IsLocked value at once.
        /// </summary>
        public void ResetToLobby()
        {
            IsLocked = true;
            IsPlaying = false;
            lastStatus = LocalizedText.t();
        }

        public void SignalReady()
        {
            if (IsEnded)
            {
                return;
            }
            localReady = true;
            Log(LocalizedText.alC());
        }

        /// <summary>
        /// During the reconnect window, interact arms and then confirms leaving; when not joined or
        /// not Leader it only logs; otherwise it toggles IsPlaying, which the host's start check
        /// requires on both sides.
        /// </summary>
        public void HandleInteract()
        {
            if (IsEnded || HasStarted || startDeclined)
            {
                return;
            }
            if (IsCountingDown)
            {
                if (clock < leaveConfirmDeadline)
                {
                    End(LocalizedText.alc(), Kind.Kind2);
                    return;
                }
                // A first press only arms the confirmation; a second press before the deadline
                // calls End.
                leaveConfirmDeadline = clock + LeaveConfirmSeconds;
                Notifier.A(LocalizedText.alD(), LocalizedText.ald(), Kind.Kind2, 5f, null);
                return;
            }
            if (!IsJoined)
            {
                Log(IsHost ? LocalizedText.ale() : LocalizedText.alE());
                return;
            }
            if (GetRole != PlayerRole.Leader)
            {
                Log(LocalizedText.alF());
                return;
            }
            IsPlaying = !IsPlaying;
            if (IsPlaying)
            {
                Log(remote.IsLeader ? LocalizedText.alG() : LocalizedText.alf() + remote.Name + LocalizedText.hW());
            }
        }

        /// <summary>
        /// Per-frame driver; packets are drained before any timeout check, so a packet arriving
        /// this frame refreshes lastPacketTime first.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
            clock += elapsed;
            q.A((float)elapsed, LocalHero);
            peer.e();
            // Each packet is handled in its own try, so a malformed one is dropped without
            // stopping the rest of the queue.
            while (peer.A(out int sender, out byte[] data))
            {
                try
                {
                    HandlePacket(sender, data);
                }
                catch (Exception)
                {
                }
            }
            // An ended session still runs the match update while Phase is Finished, so the result
            // screen counts down and FinishRound still runs.
            if (IsEnded)
            {
                if (Phase == MatchPhase.Finished)
                {
                    UpdateMatch(gameTime, (float)elapsed);
                }
                return;
            }
            // Silence timeout for peers that never send a disconnect.
            if (IsJoined && clock - lastPacketTime > PeerTimeoutSeconds)
            {
                HandleOpponentLost();
            }
            // Join retries are client-only and also run during the reconnect window, where
            // IsJoined is false.
            if (!IsHost && !IsJoined && !string.IsNullOrEmpty(joinCode) && clock >= nextJoinAttempt)
            {
                nextJoinAttempt = clock + JoinRetrySeconds;
                reconnectAttempts++;
                try
                {
                    peer.A(joinCode);
                }
                catch
                {
                }
            }
            if (IsCountingDown)
            {
                // If the window closes without a reconnect, the session ends.
                if (clock >= reconnectDeadline)
                {
                    End(IsHost ? LocalizedText.alH() : LocalizedText.alg(), Kind.Kind2);
                    return;
                }
                int seconds = SecondsRemaining;
                // A notification goes out only when the whole-second value changes, which is about
                // once a second.
                if (seconds != lastCountdownShown)
                {
                    lastCountdownShown = seconds;
                    if (IsHost)
                    {
                        Notifier.A(LocalizedText.alh(), LocalizedText.alI() + FormatTime(seconds) + LocalizedText.ali(), Kind.Kind2, 2.5f, LocalizedText.aLV());
                    }
                    else
                    {
                        Notifier.A(LocalizedText.alJ(), LocalizedText.alj() + Math.Max(1, reconnectAttempts).ToString() + LocalizedText.alK() + FormatTime(seconds) + LocalizedText.ali(), Kind.Kind3, 2.5f, LocalizedText.aLV());
                    }
                }
            }
            // Measured from session start, because clock begins at zero.
            if (!IsHost && !IsJoined && !IsCountingDown && clock > JoinTimeoutSeconds)
            {
                End(LocalizedText.alk(), Kind.Kind2);
                return;
            }
            if (IsPlaying && GetRole != PlayerRole.Leader)
            {
                IsPlaying = false;
            }
            // A declined start is forgotten once the game reports the player dead.
            if (startDeclined && Main.IsDead)
            {
                startDeclined = false;
            }
            // Host start check: both sides must be in the lobby as Leader with playing set, and
            // the client must have echoed the current startSequence. remote.IsLeader is read from
            // the slot where the sender writes IsPlaying. Incrementing before sending means the
            // same echo cannot fire twice.
            if (IsHost && IsJoined && Phase == MatchPhase.Lobby && !startDeclined && GetRole == PlayerRole.Leader && IsPlaying &&
                remote.HasData && remote.Role == PlayerRole.Leader && remote.IsLeader && remote.StateSequence == startSequence)
            {
                startSequence++;
                // Starts if either side is ready, otherwise declines.
                byte decision = localReady || remote.IsHeroReady ? DecisionStart : DecisionDeclined;
                NetDataWriter writer = new NetDataWriter();
                writer.Put(MarkerStart);
                writer.Put(startSequence);
                writer.Put(decision);
                Send(writer, true);
                lastStartDecision = decision;
                ApplyStartDecision(decision);
            }
            if (HasStarted)
            {
                UpdateMatch(gameTime, (float)elapsed);
            }
            else
            {
                UpdateLobby(gameTime, elapsed);
            }
            // Status goes out after the phase update, so it reflects this frame's changes.
            PublishStatus(elapsed);
        }

        /// <summary>
        /// Streams the local hero at about 30 Hz while joined, alive and not Challenger; when that
        /// stops, one reliable flag-0 packet tells the opponent to drop its mirror.
        /// </summary>
        private void UpdateLobby(GameTime gameTime, double elapsed)
        {
            Hero hero = Main.Hero;
            if (IsJoined && hero != null && !hero.IsDead && GetRole != PlayerRole.Challenger)
            {
                sendingHero = true;
                heroSendTimer += elapsed;
                if (heroSendTimer >= HeroSendInterval)
                {
                    heroSendTimer = 0d;
                    SendHeroState(1, false);
                }
            }
            else if (sendingHero)
            {
                sendingHero = false;
                if (IsJoined)
                {
                    SendHeroState(0, true);
                }
            }
            if (LocalHero != null)
            {
                // The mirror is dropped when the opponent became Challenger or its stream has been
                // quiet for RemoteHeroTimeoutSeconds.
                if (remote.Role == PlayerRole.Challenger || clock - lastHeroUpdate > RemoteHeroTimeoutSeconds)
                {
                    LocalHero = null;
                    return;
                }
                LocalHero.Update(gameTime);
            }
        }

        /// <summary>
        /// Builds a change key from every status field and sends only when the key changed or
        /// StatusResendSeconds has passed. The wire fields follow the key's order, and the receiver
        /// reads them as Role, Rank, Tier, IsLeader, HeroClassId, Power, IsHeroReady, the lock
        /// flag, StateSequence and the banner, so the slots must match one for one.
        /// </summary>
        private void PublishStatus(double elapsed)
        {
            if (!IsJoined && !IsCountingDown)
            {
                return;
            }
            statusTimer += elapsed;
            MainGame game = Main;
            Hero hero = game.GetScreen();
            // 255 marks no hero; the receiver's RemoteHeroClass maps undefined values to the enum
            // default.
            byte heroClass = hero != null ? (byte)hero.Class : (byte)255;
            int tier = hero?.TierLevel ?? 1;
            int stage = game.GetStage();
            int health = game.HealthCurrent;
            byte role = (byte)GetRole;
            string status = role.ToString() + LocalizedText.EK() + stage.ToString() + LocalizedText.EK() + health.ToString() +
                LocalizedText.EK() + IsPlaying.ToString() + LocalizedText.EK() + heroClass.ToString() + LocalizedText.EK() +
                tier.ToString() + LocalizedText.EK() + localReady.ToString() + LocalizedText.EK() + IsLocked.ToString() +
                LocalizedText.EK() + startSequence.ToString();
            string banner = q.B();
            status = status + LocalizedText.EK() + banner;
            if (status == lastStatus && statusTimer < StatusResendSeconds)
            {
                return;
            }
            lastStatus = status;
            statusTimer = 0d;
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerStatus);
            writer.Put(ProtocolVersion);
            // The name is not part of the change key, so a new name only goes out with the next
            // change or periodic resend.
            string name = AccountSession.pqc ?? LocalizedText.t();
            // Clipped to 20 characters; the reader accepts up to 64.
            if (name.Length > 20)
            {
                name = name.Substring(0, 20);
            }
            writer.Put(name);
            writer.Put(role);
            writer.Put(stage);
            writer.Put(health);
            writer.Put(IsPlaying);
            writer.Put(heroClass);
            writer.Put(tier);
            writer.Put(localReady);
            writer.Put(IsLocked);
            writer.Put(startSequence);
            writer.Put(banner);
            Send(writer, true);
        }

        /// <summary>
        /// The host's send takes no target id, while the client passes 1 as the target.
        /// </summary>
        private void Send(NetDataWriter writer, bool reliable)
        {
            byte[] data = writer.CopyData();
            if (IsHost)
            {
                peer.A(data, reliable);
                return;
            }
            peer.A(1, data, reliable);
        }

        /// <summary>
        /// Maps the received class id onto the enum and falls back to its default for ids, such as
        /// 255, that are not defined members.
        /// </summary>
        private EvvaBex.HeroClass RemoteHeroClass()
        {
            return Enum.IsDefined(typeof(EvvaBex.HeroClass), (int)remote.HeroClassId)
                ? (EvvaBex.HeroClass)remote.HeroClassId
                : default(EvvaBex.HeroClass);
        }

        /// <summary>
        /// Validates the marker, filters foreign senders on the host, re-accepts the sender during
        /// the reconnect window, then dispatches on the marker. Reads in each case must match the
        /// writer in the matching send method field for field.
        /// </summary>
        private void HandlePacket(int sender, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return;
            }
            byte marker = data[0];
            if (marker < MarkerStatus || marker > MarkerLast)
            {
                return;
            }
            NetDataReader reader = new NetDataReader(data);
            // Skips the marker byte already read from data[0].
            reader.GetByte();
            // While joined, the host ignores packets from any other id.
            if (IsHost && IsJoined && sender != peerId)
            {
                return;
            }
            // Any valid packet in the reconnect window counts as a reconnect, and it is still
            // handled below.
            if (IsCountingDown && !IsEnded)
            {
                AcceptPeer(sender);
            }
            lastPacketTime = clock;
            switch (marker)
            {
                case MarkerStatus:
                    {
                        if (reader.GetByte() != ProtocolVersion)
                        {
                            End(LocalizedText.alL(), Kind.Kind2);
                            return;
                        }
                        // hadData limits the join log line to the first status packet.
                        bool hadData = remote.HasData;
                        remote.Name = MainGame.StripNonPrintable(reader.GetString(64));
                        if (string.IsNullOrWhiteSpace(remote.Name))
                        {
                            remote.Name = LocalizedText.all();
                        }
                        // Role bytes above 3 are clamped to Champion.
                        remote.Role = (PlayerRole)Math.Min((byte)3, reader.GetByte());
                        remote.Rank = reader.GetInt();
                        remote.Tier = reader.GetInt();
                        remote.IsLeader = reader.GetBool();
                        remote.HeroClassId = reader.GetByte();
                        remote.Power = reader.GetInt();
                        remote.IsHeroReady = reader.GetBool();
                        bool remoteLocked = reader.GetBool();
                        remote.StateSequence = reader.GetInt();
                        string banner = reader.GetString(600) ?? LocalizedText.t();
                        // The banner is passed on only when it differs from the last one received.
                        if (banner != remote.Banner)
                        {
                            remote.Banner = banner;
                            q.a(banner);
                        }
                        remote.HasData = true;
                        if (!hadData)
                        {
                            Log(LocalizedText.alM() + remote.Name + LocalizedText.alm());
                        }
                        // The bonus is granted once per session even if later status packets keep
                        // reporting the lock; granting it also ends the session.
                        if (remoteLocked && !remote.BonusGranted)
                        {
                            remote.BonusGranted = true;
                            Color gold = new Color(255, 215, 90);
                            Hero hero = Main.GetScreen();
                            if (hero != null)
                            {
                                global::Gameplay.Ui.FloatingText.A(LocalizedText.alN(), LocalizedText.aln(), hero.Position + new Vector2(0f, -260f), gold, false, false, null, false, false, 2.6f, false, 0f);
                            }
                            End(LocalizedText.kx() + remote.Name + LocalizedText.alO(), Kind.Kind1);
                        }
                        // First status after an accept: if the peer is not in a round, a running
                        // round here is aborted as a draw. If the host's sequence differs from the
                        // client's echo, the host resends MarkerStart with its current sequence,
                        // replaying Declined as Declined and anything else as Pending, so a
                        // reconnect cannot start a round on its own.
                        if (pendingHandshake && !IsEnded)
                        {
                            pendingHandshake = false;
                            if (remote.Role != PlayerRole.Champion)
                            {
                                AbortRound();
                            }
                            if (IsHost && remote.StateSequence != startSequence)
                            {
                                NetDataWriter writer = new NetDataWriter();
                                writer.Put(MarkerStart);
                                writer.Put(startSequence);
                                writer.Put(lastStartDecision == DecisionDeclined ? DecisionDeclined : DecisionPending);
                                Send(writer, true);
                                return;
                            }
                        }
                        break;
                    }
                case MarkerStart:
                    // Only the client acts on start decisions; it adopts the host's sequence so
                    // its next status echo matches.
                    if (!IsHost)
                    {
                        startSequence = reader.GetInt();
                        ApplyStartDecision(reader.GetByte());
                        return;
                    }
                    break;
                case MarkerDefeat:
                    // A client's defeat becomes a host win, but only while playing.
                    if (IsHost && Phase == MatchPhase.Playing)
                    {
                        DeclareResult(ResultHostWins);
                        return;
                    }
                    break;
                case MarkerResult:
                    // Clients apply the host's verdict only during countdown or play, so a late
                    // duplicate after Finished is ignored.
                    if (!IsHost)
                    {
                        byte result = reader.GetByte();
                        if (Phase == MatchPhase.Countdown || Phase == MatchPhase.Playing)
                        {
                            ApplyResult(result);
                            return;
                        }
                    }
                    break;
                case MarkerHeroState:
                    {
                        ushort sequence = reader.GetUShort();
                        byte flags = reader.GetByte();
                        // Accepts the packet when none has been seen yet or its sequence is newer
                        // across wraparound. With 65535 stored, 2 gives 2 - 65535 = -65533, which
                        // as a short is 3, so it is accepted; an older or equal number gives zero
                        // or less and is dropped.
                        if (!hasRemoteHero || (short)(sequence - remoteHeroSequence) > 0)
                        {
                            remoteHeroSequence = sequence;
                            hasRemoteHero = true;
                            lastHeroUpdate = clock;
                            // In the lobby, flag bit 0 decides whether the mirror exists; during a
                            // match the flags are ignored and StartRound's hero is updated.
                            if (!HasStarted)
                            {
                                if ((flags & 1) == 0 || IsEnded)
                                {
                                    LocalHero = null;
                                    return;
                                }
                                EvvaBex.HeroClass heroClass = RemoteHeroClass();
                                if (LocalHero == null || LocalHero.A() != heroClass)
                                {
                                    // Created far off-map; the position read below moves it within
                                    // the same packet.
                                    LocalHero = new Hero2(heroClass, new Vector2(-99999f, -99999f), NoSlot);
                                }
                            }
                            if (LocalHero != null)
                            {
                                Vector2 position = new Vector2(reader.GetFloat(), reader.GetFloat());
                                bool stunned = reader.GetBool();
                                int resources = reader.GetInt();
                                bool resourcesFull = reader.GetBool();
                                long health = reader.GetLong();
                                long maxHealth = reader.GetLong();
                                long lastHit = reader.GetLong();
                                int tier = reader.GetInt();
                                bool dead = reader.GetBool();
                                LocalHero.ApplyNetState(position, stunned, resources, resourcesFull, health, maxHealth, lastHit, tier, dead, -1d);
                                // The count is capped at MaxParticles before the loop.
                                int count = Math.Min((int)reader.GetByte(), MaxParticles);
                                particleBuffer.Clear();
                                for (int i = 0; i < count; i++)
                                {
                                    Hero.ParticleInstance particle = new Hero.ParticleInstance
                                    {
                                        Index = reader.GetUShort(),
                                        Position = new Vector2(reader.GetFloat(), reader.GetFloat()),
                                        Velocity = new Vector2(reader.GetFloat(), reader.GetFloat()),
                                        Size = reader.GetFloat()
                                    };
                                    byte particleFlags = reader.GetByte();
                                    particle.Visible = (particleFlags & 1) != 0;
                                    particle.Collides = (particleFlags & 4) != 0;
                                    // Decoding reverses SendHeroState: drag was sent times 20 and
                                    // lifetime times 100, so 19 decodes to 0.95 and 127 to 1.27.
                                    particle.Drag = reader.GetByte() / 20f;
                                    particle.Lifetime = reader.GetSByte() / 100f;
                                    particle.Age = reader.GetUShort();
                                    byte red = reader.GetByte();
                                    byte green = reader.GetByte();
                                    byte blue = reader.GetByte();
                                    // Bit 1 says whether the colour bytes are an overlay; the
                                    // bytes are always read so the next particle stays aligned.
                                    if ((particleFlags & 2) != 0)
                                    {
                                        particle.Overlay = new Color((int)red, (int)green, (int)blue);
                                    }
                                    particleBuffer.Add(particle);
                                }
                                LocalHero.SyncProjectiles(particleBuffer);
                                return;
                            }
                        }
                        break;
                    }
                case MarkerSpell:
                    if (LocalHero != null)
                    {
                        // The spell is cast from the received origin to the target, and the mirror
                        // is then steered towards the target.
                        string spell = reader.GetString(64);
                        Vector2 origin = new Vector2(reader.GetFloat(), reader.GetFloat());
                        Vector2 target = new Vector2(reader.GetFloat(), reader.GetFloat());
                        Hero.CastSpell(spell, NoSlot, origin, target, null, 0);
                        LocalHero.Steer(target);
                        return;
                    }
                    break;
                case MarkerFloatingText:
                    if (LocalHero != null)
                    {
                        string text = MainGame.StripNonPrintable(reader.GetString(64));
                        Color color = new Color((int)reader.GetByte(), (int)reader.GetByte(), (int)reader.GetByte());
                        // The text is stripped of non-printable characters first; empty text still
                        // spawns the particles below.
                        if (text.Length > 0)
                        {
                            global::Gameplay.Ui.FloatingText.A(LocalizedText.Yv() + NoSlot.ToString(), text, LocalHero.Position + new Vector2(0f, -150f), color, false, false, null, false, false, 1f, false, 0f);
                        }
                        ParticleSystem particles = Main.Particles;
                        particles?.SpawnGlowingSpiralParticles(LocalHero.Position, 12, color, 1.1f);
                        particles?.SpawnUpwardParticles(LocalHero.Position, 12, color, 1.4f, 1f);
                        return;
                    }
                    break;
                case MarkerDash:
                    if (LocalHero != null)
                    {
                        Vector2 from = new Vector2(reader.GetFloat(), reader.GetFloat());
                        Vector2 to = new Vector2(reader.GetFloat(), reader.GetFloat());
                        LocalHero.Dash(from, to);
                        return;
                    }
                    break;
                case MarkerGlow:
                    if (LocalHero != null)
                    {
                        Vector2 position = new Vector2(reader.GetFloat(), reader.GetFloat());
                        // Speed and effect are optional trailing fields, read only when enough
                        // bytes remain, so shorter glow packets still parse.
                        float speed = reader.AvailableBytes >= 4 ? reader.GetFloat() : 0f;
                        Hero.EffectSpec effect = default;
                        if (reader.AvailableBytes >= 16)
                        {
                            effect = Hero.EffectSpec.A(reader.GetFloat(), reader.GetFloat(), reader.GetUInt(), reader.GetUInt());
                        }
                        // A non-finite speed becomes 0; the speed is used, clamped to 0..2, only
                        // when effect.A() returns true, and is 0 otherwise.
                        if (!float.IsFinite(speed))
                        {
                            speed = 0f;
                        }
                        LocalHero.MoveTo(position, false, effect.A() ? MathHelper.Clamp(speed, 0f, 2f) : 0f, effect);
                        return;
                    }
                    break;
                case MarkerDamage:
                    {
                        // Damage applies only during play and to a live local hero. It is capped
                        // at MaxDamage, scaled by PulseAmplitude and raised to at least 1, so 2
                        // gives 0.7, which truncates to 0 and becomes 1.
                        long damage = reader.GetLong();
                        if (Phase == MatchPhase.Playing && damage > 0L)
                        {
                            Hero hero = Main.Hero;
                            if (hero != null && !hero.IsDead)
                            {
                                hero.TakeDamage(Math.Max(1L, (long)(Math.Min(damage, MaxDamage) * (double)PulseAmplitude)), null, null);
                                return;
                            }
                        }
                        break;
                    }
                case MarkerImpair:
                    {
                        // All three fields are read before the phase check. A slow's strength is
                        // clamped to 0.05..0.6 and its duration to 0.2..3; a root uses only
                        // strength, clamped to 0.2..1.25.
                        byte kind = reader.GetByte();
                        float strength = reader.GetFloat();
                        float duration = reader.GetFloat();
                        if (Phase == MatchPhase.Playing)
                        {
                            Hero hero = Main.Hero;
                            if (hero != null && !hero.IsDead)
                            {
                                if (kind == 0)
                                {
                                    hero.ApplySlow(MathHelper.Clamp(strength, 0.05f, 0.6f), MathHelper.Clamp(duration, 0.2f, 3f));
                                    return;
                                }
                                if (kind == 1)
                                {
                                    hero.ApplyRoot(MathHelper.Clamp(strength, 0.2f, 1.25f));
                                    return;
                                }
                            }
                        }
                        break;
                    }
                case MarkerLeave:
                    // End ignores this if the session has already ended.
                    End(LocalizedText.kx() + remote.Name + LocalizedText.alo(), Kind.Kind2);
                    return;
                case MarkerRejected:
                    // Only a client ends on rejection.
                    if (!IsHost)
                    {
                        End(LocalizedText.alP(), Kind.Kind2);
                    }
                    break;
            }
        }

        /// <summary>
        /// Any non-pending decision clears IsPlaying; Start then begins the round, and Declined
        /// sets startDeclined.
        /// </summary>
        private void ApplyStartDecision(byte decision)
        {
            if (decision == DecisionPending)
            {
                return;
            }
            IsPlaying = false;
            if (decision == DecisionStart)
            {
                StartRound();
                return;
            }
            startDeclined = true;
            Main.ResetIdle();
            Log(LocalizedText.alp());
        }

        /// <summary>
        /// Resets per-round flags, prepares the game with the host flag, and spawns the mirror with
        /// placeholder health of 1 of 1 until hero-state packets arrive; remote.Power holds the
        /// tier slot of the opponent's status. Enemies are then replaced by one creature created at
        /// the spawn point, which UpdateMatch keeps on the mirror.
        /// </summary>
        private void StartRound()
        {
            MainGame game = Main;
            localReady = false;
            startDeclined = false;
            localDefeatReported = false;
            lostRound = false;
            pendingDamage = 0L;
            hasRemoteHero = false;
            resultTitle = LocalizedText.t();
            lastHeroUpdate = clock;
            game.UpdateGame(IsHost);
            // Host and client pass opposite values here.
            Vector2 spawn = game.tileMap.E(!IsHost);
            EvvaBex.HeroClass heroClass = RemoteHeroClass();
            LocalHero = new Hero2(heroClass, spawn, NoSlot) { isAlly = true };
            LocalHero.ApplyNetState(spawn, false, 0, false, 1L, 1L, 0L, remote.Power, false, -1d);
            game.Enemies?.l();
            remoteCreature = game.Enemies?.a(spawn);
            Phase = MatchPhase.Countdown;
            phaseTimer = CountdownSeconds;
            Log(LocalizedText.alQ() + remote.Name + LocalizedText.alq());
        }

        /// <summary>
        /// Keeps remoteCreature on the mirror, with the mirror's stunEndTime over dashDurationMs as
        /// its health (each at least 1), streams hero state at about 30 Hz, then advances the
        /// phase.
        /// </summary>
        private void UpdateMatch(GameTime gameTime, float elapsed)
        {
            MainGame game = Main;
            LocalHero?.Update(gameTime);
            // Lobby streaming is off during a match, so CanSendEffects depends on HasStarted
            // alone.
            sendingHero = false;
            if (remoteCreature != null && LocalHero != null)
            {
                remoteCreature.Position = LocalHero.Position;
                remoteCreature.SetHealthWithMax(Math.Max(1L, LocalHero.stunEndTime), Math.Max(1L, LocalHero.dashDurationMs));
            }
            heroSendTimer += elapsed;
            if (heroSendTimer >= HeroSendInterval)
            {
                heroSendTimer = 0d;
                SendHeroState(0, false);
            }
            switch (Phase)
            {
                case MatchPhase.Countdown:
                    if (remoteCreature != null)
                    {
                        // Damage banked on the creature during the countdown is discarded.
                        remoteCreature.ShieldBank = 0L;
                    }
                    phaseTimer -= elapsed;
                    if (phaseTimer <= 0f)
                    {
                        Phase = MatchPhase.Playing;
                        phaseTimer = RoundSeconds;
                        Hero hero = game.Hero;
                        if (hero != null)
                        {
                            global::Gameplay.Ui.FloatingText.A(LocalizedText.alR(), LocalizedText.alr(), hero.Position + new Vector2(0f, -260f), new Color(255, 90, 70), false, false, null, false, false, 2.8f, false, 0f);
                            game.Particles?.SpawnShockwaveRing(hero.Position, 520f, new Color(255, 90, 70), 0.7f, 14f);
                        }
                    }
                    break;
                case MatchPhase.Playing:
                    {
                        if (remoteCreature != null && remoteCreature.ShieldBank > 0L)
                        {
                            // The bank is moved into pendingDamage, capped at MaxDamage, and
                            // zeroed so that each point is forwarded once.
                            pendingDamage = Math.Min(MaxDamage, pendingDamage + remoteCreature.ShieldBank);
                            remoteCreature.ShieldBank = 0L;
                        }
                        damageSendTimer += elapsed;
                        // Sent only while the mirror exists and is alive; otherwise the damage
                        // keeps accumulating.
                        if (pendingDamage > 0L && damageSendTimer >= DamageSendInterval && !(LocalHero?.isDead ?? true))
                        {
                            damageSendTimer = 0d;
                            NetDataWriter writer = new NetDataWriter();
                            writer.Put(MarkerDamage);
                            writer.Put(pendingDamage);
                            Send(writer, true);
                            pendingDamage = 0L;
                        }
                        Hero local = game.GetScreen();
                        // Local defeat is reported once per round: the host scores it directly,
                        // and the client sends MarkerDefeat.
                        if (!localDefeatReported && (local == null || local.IsDead))
                        {
                            localDefeatReported = true;
                            if (IsHost)
                            {
                                DeclareResult(ResultClientWins);
                            }
                            else
                            {
                                NetDataWriter writer = new NetDataWriter();
                                writer.Put(MarkerDefeat);
                                Send(writer, true);
                            }
                        }
                        phaseTimer -= elapsed;
                        // On timeout, the host compares its own health over max health with the
                        // mirror's stunEndTime over dashDurationMs. Shares within 0.01 of each
                        // other are a draw, for example 0.50 against 0.505; otherwise the higher
                        // share wins.
                        if (IsHost && Phase == MatchPhase.Playing && phaseTimer <= 0f)
                        {
                            Hero hero = game.Hero;
                            double ownShare = hero != null && hero.GetMaxHealth() > 0L ? (double)hero.GetHealth() / (double)hero.GetMaxHealth() : 0d;
                            double remoteShare = LocalHero != null && LocalHero.dashDurationMs > 0L ? (double)LocalHero.stunEndTime / (double)LocalHero.dashDurationMs : 0d;
                            DeclareResult(Math.Abs(ownShare - remoteShare) < 0.01
                                ? ResultDraw
                                : ownShare < remoteShare ? ResultClientWins : ResultHostWins);
                        }
                        break;
                    }
                case MatchPhase.Finished:
                    phaseTimer -= elapsed;
                    if (phaseTimer <= 0f)
                    {
                        FinishRound();
                    }
                    break;
            }
        }

        /// <summary>
        /// Host only; it sends before applying, and does nothing outside countdown or play, so once
        /// ApplyResult moves the phase to Finished a second result in the same round is ignored.
        /// </summary>
        private void DeclareResult(byte result)
        {
            if (!IsHost || Phase != MatchPhase.Playing && Phase != MatchPhase.Countdown)
            {
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerResult);
            writer.Put(result);
            Send(writer, true);
            ApplyResult(result);
        }

        /// <summary>
        /// Translates the host-relative code: HostWins is a win on the host and a loss on the
        /// client, and ResultDraw or any other value is neither. It clears enemies and pending
        /// damage, then starts the Finished phase for ResultSeconds.
        /// </summary>
        private void ApplyResult(byte result)
        {
            bool won = result == ResultHostWins && IsHost || result == ResultClientWins && !IsHost;
            bool lost = result == ResultClientWins && IsHost || result == ResultHostWins && !IsHost;
            if (won)
            {
                RedScore++;
            }
            if (lost)
            {
                BlueScore++;
            }
            lostRound = lost;
            Main.Enemies?.l();
            remoteCreature = null;
            pendingDamage = 0L;
            resultTitle = won ? LocalizedText.cK() : lost ? LocalizedText.kS() : LocalizedText.alS();
            resultColor = won ? new Color(255, 215, 90) : lost ? new Color(255, 80, 70) : new Color(200, 200, 220);
            string message;
            if (won)
            {
                message = LocalizedText.alU() + RedScore.ToString() + LocalizedText.alt() + BlueScore.ToString() + LocalizedText.cd();
            }
            else if (lost)
            {
                message = LocalizedText.alT() + RedScore.ToString() + LocalizedText.alt() + BlueScore.ToString() + LocalizedText.cd();
            }
            else
            {
                message = LocalizedText.als();
            }
            Log(message);
            Hero hero = Main.GetScreen();
            if (hero != null)
            {
                Main.Particles?.SpawnShockwaveRing(hero.Position, 620f, resultColor, 0.8f, 16f);
            }
            Phase = MatchPhase.Finished;
            phaseTimer = ResultSeconds;
        }

        /// <summary>
        /// Passes whether this side lost to Main.HandleDeath, then clears lostRound for the next
        /// round.
        /// </summary>
        private void FinishRound()
        {
            Phase = MatchPhase.Lobby;
            LocalHero = null;
            Main.Enemies?.l();
            remoteCreature = null;
            Main.HandleDeath(lostRound);
            lostRound = false;
        }

        /// <summary>
        /// Field order must match the MarkerHeroState reader. A missing hero sends placeholders in
        /// the same layout, with zero particles, so the reader stays aligned.
        /// </summary>
        private void SendHeroState(byte flags, bool reliable)
        {
            Hero hero = Main.GetScreen();
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerHeroState);
            // Pre-increment, so the first packet carries 1.
            writer.Put(++heroSequence);
            writer.Put(flags);
            if (hero == null)
            {
                writer.Put(0f);
                writer.Put(0f);
                writer.Put(false);
                writer.Put(0);
                writer.Put(false);
                writer.Put(0L);
                writer.Put(1L);
                writer.Put(0L);
                writer.Put(1);
                writer.Put(true);
                writer.Put((byte)0);
            }
            else
            {
                writer.Put(hero.Position.X);
                writer.Put(hero.Position.Y);
                writer.Put(hero.IsStunned2);
                writer.Put(hero.GetResourceCount());
                writer.Put(hero.HasResourceFull);
                writer.Put(hero.GetHealth());
                writer.Put(hero.GetMaxHealth());
                writer.Put(hero.LastHitTick);
                writer.Put(hero.TierLevel);
                writer.Put(hero.IsDead);
                particleBuffer.Clear();
                hero.FillSnapshots(particleBuffer, MaxParticles);
                writer.Put((byte)particleBuffer.Count);
                foreach (Hero.ParticleInstance particle in particleBuffer)
                {
                    writer.Put(particle.Index);
                    writer.Put(particle.Position.X);
                    writer.Put(particle.Position.Y);
                    writer.Put(particle.Velocity.X);
                    writer.Put(particle.Velocity.Y);
                    writer.Put(particle.Size);
                    // Flag bits: 1 means visible, 2 means an overlay is present, 4 means it
                    // collides.
                    writer.Put((byte)((particle.Visible ? 1 : 0) | (particle.Overlay.HasValue ? 2 : 0) | (particle.Collides ? 4 : 0)));
                    // Drag is quantised to twentieths and clamped to 1..255, so it never encodes
                    // as zero: 0.01 goes out as 1 and reads back as 0.05. Lifetime goes out in
                    // hundredths within -127..127.
                    writer.Put((byte)Math.Clamp((int)MathF.Round(particle.Drag * 20f), 1, 255));
                    writer.Put((sbyte)Math.Clamp((int)MathF.Round(particle.Lifetime * 100f), -127, 127));
                    // Age is clamped to the ushort range before the cast.
                    writer.Put((ushort)Math.Clamp(particle.Age, 0f, 65535f));
                    // White is sent when there is no overlay; the receiver ignores these bytes
                    // unless flag bit 2 is set.
                    Color tint = particle.Overlay ?? Color.White;
                    writer.Put(tint.R);
                    writer.Put(tint.G);
                    writer.Put(tint.B);
                }
            }
            Send(writer, reliable);
        }

        /// <summary>
        /// Sent as MarkerSpell; the receiver casts the spell and steers its mirror towards the
        /// target.
        /// </summary>
        public void SendTextOverlay(string spell, Vector2 origin, Vector2 target)
        {
            if (!CanSendEffects || string.IsNullOrEmpty(spell))
            {
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerSpell);
            writer.Put(spell);
            writer.Put(origin.X);
            writer.Put(origin.Y);
            writer.Put(target.X);
            writer.Put(target.Y);
            Send(writer, true);
        }

        public void SendFloatingText(string text, Color color)
        {
            if (!CanSendEffects || string.IsNullOrEmpty(text))
            {
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerFloatingText);
            // Clipped to 48 characters; the receiver reads up to 64.
            writer.Put(text.Length > 48 ? text.Substring(0, 48) : text);
            writer.Put(color.R);
            writer.Put(color.G);
            writer.Put(color.B);
            Send(writer, true);
        }

        /// <summary>
        /// Sent as MarkerDash; the receiver calls Dash on its mirror with both points.
        /// </summary>
        public void SendViewport(Vector2 from, Vector2 to)
        {
            if (!CanSendEffects)
            {
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerDash);
            writer.Put(from.X);
            writer.Put(from.Y);
            writer.Put(to.X);
            writer.Put(to.Y);
            Send(writer, true);
        }

        /// <summary>
        /// Always writes the speed and all four effect fields, which fills the optional tail that
        /// the receiver checks with AvailableBytes.
        /// </summary>
        public void SendGlow(Vector2 position, float speed = 0f, Hero.EffectSpec effect = default)
        {
            if (!CanSendEffects)
            {
                return;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerGlow);
            writer.Put(position.X);
            writer.Put(position.Y);
            writer.Put(speed);
            writer.Put(effect.jyk);
            writer.Put(effect.a);
            writer.Put(effect.jyl.PackedValue);
            writer.Put(effect.jym.PackedValue);
            Send(writer, true);
        }

        /// <summary>
        /// Strength at or below 0.05 counts as a root, sent at most once every 3 seconds, with its
        /// duration capped at 1.25 in the strength slot. Anything else is a slow, sent at most
        /// every 0.5 seconds as 1 - strength. Durations go out capped at 3, so strength 0.7 with
        /// duration 5 sends kind 0, 0.3 and 3.
        /// </summary>
        public void SendScaleSync(float strength, float duration)
        {
            if (Phase != MatchPhase.Playing || IsEnded || duration <= 0f)
            {
                return;
            }
            bool root = strength <= 0.05f;
            if (root)
            {
                if (clock - lastRootSent < 3d)
                {
                    return;
                }
                lastRootSent = clock;
            }
            else
            {
                if (clock - lastSlowSent < 0.5)
                {
                    return;
                }
                lastSlowSent = clock;
            }
            NetDataWriter writer = new NetDataWriter();
            writer.Put(MarkerImpair);
            writer.Put((byte)(root ? 1 : 0));
            writer.Put(root ? Math.Min(duration, 1.25f) : 1f - strength);
            writer.Put(Math.Min(duration, 3f));
            Send(writer, true);
        }

        private static void Log(string message)
        {
            Main.LogMessage(message);
        }

        /// <summary>
        /// Draws a panel of up to four lines, sized to the widest scaled line plus padding, and
        /// returns its bottom so the caller can stack the next element; without a font or pixel it
        /// draws nothing and returns y.
        /// </summary>
        public int DrawStatusPanel(SpriteBatch batch, SpriteFont font, Texture2D pixel, int x, int y)
        {
            if (font == null || pixel == null)
            {
                return y;
            }
            string title = LocalizedText.alu();
            string score = LocalizedText.alV() + RedScore.ToString() + LocalizedText.alv() + BlueScore.ToString() + LocalizedText.DK() +
                (remote.HasData ? remote.Name : LocalizedText.all());
            string status;
            Color statusColor = new Color(200, 210, 235);
            if (IsEnded)
            {
                status = remote.BonusGranted ? LocalizedText.alw() : LocalizedText.alW();
                statusColor = new Color(255, 215, 90);
            }
            else if (IsCountingDown)
            {
                status = (IsHost ? LocalizedText.alx() : LocalizedText.alX()) + FormatTime(SecondsRemaining);
                statusColor = new Color(255, 190, 70);
            }
            else if (!IsJoined)
            {
                status = IsHost ? LocalizedText.aly() : LocalizedText.alY();
            }
            else if (!remote.HasData)
            {
                status = LocalizedText.alZ();
            }
            else
            {
                string rank;
                // Per the status field order, remote.Rank carries the sender's stage slot and
                // remote.Tier its health slot.
                switch (remote.Role)
                {
                    case PlayerRole.Challenger:
                        rank = LocalizedText.alz() + remote.Rank.ToString();
                        break;
                    case PlayerRole.Leader:
                        rank = remote.IsLeader
                            ? LocalizedText.aMa() + remote.Rank.ToString() + LocalizedText.cd()
                            : LocalizedText.aMA() + remote.Rank.ToString() + LocalizedText.cd();
                        break;
                    case PlayerRole.Champion:
                        rank = LocalizedText.aMB();
                        break;
                    default:
                        rank = LocalizedText.aMb() + remote.Rank.ToString() + LocalizedText.cd();
                        break;
                }
                status = LocalizedText.aMC() + rank + LocalizedText.Ct() + remote.Tier.ToString() +
                    (remote.Tier == 1 ? LocalizedText.aMD() : LocalizedText.aMc());
                if (remote.Role == PlayerRole.Leader && remote.IsLeader)
                {
                    statusColor = new Color(140, 230, 140);
                }
            }
            string hint = LocalizedText.t();
            Color hintColor = new Color(255, 215, 90);
            // The hint only appears in a joined lobby.
            if (!IsEnded && IsJoined && !HasStarted)
            {
                bool ready = localReady || remote.IsHeroReady;
                if (GetRole == PlayerRole.Leader)
                {
                    if (startDeclined)
                    {
                        hint = LocalizedText.aMd();
                    }
                    else if (IsPlaying)
                    {
                        hint = remote.Role == PlayerRole.Challenger ? LocalizedText.aMe() : LocalizedText.aME();
                    }
                    else
                    {
                        hint = ready ? LocalizedText.aMf() : LocalizedText.aMF();
                    }
                    if (IsPlaying)
                    {
                        hintColor = new Color(140, 230, 140);
                    }
                }
                else if (GetRole == PlayerRole.Challenger && remote.Role == PlayerRole.Leader)
                {
                    hint = LocalizedText.aMG();
                }
            }
            Vector2 titleSize = font.MeasureString(title) * 0.66f;
            Vector2 scoreSize = font.MeasureString(score) * 0.86f;
            Vector2 statusSize = font.MeasureString(status) * 0.62f;
            Vector2 hintSize = hint.Length > 0 ? font.MeasureString(hint) * 0.62f : Vector2.Zero;
            int width = (int)Math.Max(Math.Max(titleSize.X, scoreSize.X), Math.Max(statusSize.X, hintSize.X)) + 24;
            int height = (int)(titleSize.Y + scoreSize.Y + statusSize.Y + (hint.Length > 0 ? hintSize.Y + 2f : 0f)) + 20;
            Rectangle panel = new Rectangle(x - 10, y, width, height);
            batch.Draw(pixel, panel, new Color(10, 16, 34) * 0.78f);
            batch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), new Color(222, 90, 64) * 0.85f);
            float lineY = y + 7;
            DrawShadowed(batch, font, title, new Vector2(x, lineY), new Color(255, 130, 110), 0.66f);
            lineY += titleSize.Y + 2f;
            DrawShadowed(batch, font, score, new Vector2(x, lineY), Color.White, 0.86f);
            lineY += scoreSize.Y + 2f;
            DrawShadowed(batch, font, status, new Vector2(x, lineY), statusColor, 0.62f);
            lineY += statusSize.Y + 2f;
            if (hint.Length > 0)
            {
                DrawShadowed(batch, font, hint, new Vector2(x, lineY), hintColor, 0.62f);
            }
            return panel.Bottom;
        }

        public void DrawPhaseOverlay(SpriteBatch batch, SpriteFont font, Texture2D pixel, int width, int height)
        {
            if (!HasStarted || font == null || pixel == null)
            {
                return;
            }
            switch (Phase)
            {
                case MatchPhase.Countdown:
                    {
                        // With CountdownSeconds of 4 this shows 3, 2, 1: at 3.5 left it is
                        // ceil(2.5) = 3, at 1.2 it is ceil(0.2) = 1, and in the last second a text
                        // replaces the number.
                        int seconds = Math.Max(1, (int)Math.Ceiling((double)(phaseTimer - 1f)));
                        string count = phaseTimer > 1f ? seconds.ToString() : LocalizedText.alr();
                        DrawCentered(batch, font, LocalizedText.aMg() + remote.Name, new Vector2(width / 2f, height * 0.24f), new Color(255, 215, 90), 1.3f);
                        DrawCentered(batch, font, count, new Vector2(width / 2f, height * 0.33f), new Color(255, 90, 70), 3.2f);
                        return;
                    }
                case MatchPhase.Playing:
                    {
                        int remaining = Math.Max(0, (int)Math.Ceiling((double)phaseTimer));
                        string timer = LocalizedText.aMH() + FormatTime(remaining);
                        Vector2 size = font.MeasureString(timer);
                        Rectangle box = new Rectangle((int)(width / 2f - size.X / 2f) - 14, 118, (int)size.X + 28, (int)size.Y + 10);
                        batch.Draw(pixel, box, new Color(10, 16, 34) * 0.75f);
                        batch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), new Color(222, 90, 64) * 0.85f);
                        // The timer turns red at 15 seconds or less.
                        DrawCentered(batch, font, timer, new Vector2(width / 2f, box.Center.Y), remaining <= 15 ? new Color(255, 90, 70) : Color.White, 1f);
                        if (LocalHero != null && LocalHero.dashDurationMs > 0L)
                        {
                            // The bar fill is the mirror's stunEndTime over dashDurationMs,
                            // clamped to 0..1, which is the same ratio the host compares at
                            // timeout.
                            float share = MathHelper.Clamp((float)LocalHero.stunEndTime / (float)LocalHero.dashDurationMs, 0f, 1f);
                            Rectangle bar = new Rectangle(width / 2 - 170, box.Bottom + 8, 340, 14);
                            batch.Draw(pixel, new Rectangle(bar.X - 2, bar.Y - 2, bar.Width + 4, bar.Height + 4), Color.Black * 0.7f);
                            batch.Draw(pixel, bar, new Color(60, 20, 22));
                            batch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)(bar.Width * share), bar.Height), new Color(225, 60, 55));
                            DrawCentered(batch, font, remote.Name, new Vector2(width / 2f, bar.Bottom + 12), new Color(255, 190, 180), 0.62f);
                        }
                        break;
                    }
                case MatchPhase.Finished:
                    batch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * 0.25f);
                    DrawCentered(batch, font, resultTitle, new Vector2(width / 2f, height * 0.32f), resultColor, 3.2f);
                    DrawCentered(batch, font, LocalizedText.aMh() + RedScore.ToString() + LocalizedText.alv() + BlueScore.ToString() + LocalizedText.DK() + remote.Name,
                        new Vector2(width / 2f, height * 0.32f + 84f), Color.White, 1.05f);
                    // Shown only when this side lost the round, until FinishRound clears the flag.
                    if (lostRound)
                    {
                        DrawCentered(batch, font, LocalizedText.aMI(), new Vector2(width / 2f, height * 0.32f + 122f), new Color(255, 120, 110), 0.85f);
                    }
                    break;
            }
        }

        /// <summary>
        /// The shadow is drawn first, one pixel down and right, then the text over it.
        /// </summary>
        private static void DrawShadowed(SpriteBatch batch, SpriteFont font, string text, Vector2 position, Color color, float scale)
        {
            batch.DrawString(font, text, position + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Centres the text by its scaled size; the shadow is offset by two pixels.
        /// </summary>
        private static void DrawCentered(SpriteBatch batch, SpriteFont font, string text, Vector2 center, Color color, float scale)
        {
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 position = center - size / 2f;
            batch.DrawString(font, text, position + new Vector2(2f, 2f), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            batch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Overwritten by each status packet, except BonusGranted, which only goes from false to
        /// true. Defaults give a placeholder name and HeroClassId 255 until the first status
        /// arrives.
        /// </summary>
        private sealed class RemotePlayerState
        {
            public bool HasData;
            public PlayerRole Role;
            public bool IsLeader;
            public bool IsHeroReady;
            public bool BonusGranted;
            public int StateSequence;
            public string Name = LocalizedText.all();
            public string Banner = LocalizedText.t();
            public int Rank = 1;
            public int Tier = 3;
            public byte HeroClassId = 255;
            public int Power = 1;
        }

        /// <summary>
        /// Byte-backed so GetRole is sent as one byte; the receiver clamps values above 3 to
        /// Champion.
        /// </summary>
        public enum PlayerRole : byte
        {
            None = 0,
            Leader = 1,
            Challenger = 2,
            Champion = 3,
        }

        /// <summary>
        /// A round moves from Lobby to Countdown and Playing, then to Finished for ResultSeconds
        /// before FinishRound returns it to Lobby.
        /// </summary>
        public enum MatchPhase
        {
            Lobby = 0,
            Countdown = 1,
            Playing = 2,
            Finished = 3,
        }
    }
}
