/*
 * Runs one side of a two-player versus link over a PeerSession. Each frame, Update advances a
 * local clock and feeds every queued packet to HandlePacket. It then tracks the connect, timeout
 * and reconnect timers, and either drives the lobby or steps the match through Countdown, Running,
 * Finished and back to Waiting. Host and guest share this code: only the host decides when rounds
 * start and who wins, and the guest applies the host's MsgRound and MsgResult. The peer's reported
 * values land in a SessionInfo, and its avatar is a HeroActor moved by MsgSnapshot. The
 * constructor registers connect and leave listeners that Leave removes, and the Draw methods
 * render the same fields.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using LiteNetLib.Utils;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Effects2 {
	/// <summary>
	/// Connection progress lives in three flags. Before the first connect all are false; AcceptPeer
	/// sets isPending; BeginReconnect swaps isPending for isRunning while a reconnect window is
	/// open; EndSession sets isEnded and clears the other two for good.
	/// </summary>
	internal sealed class PlayerSession {
		/// <summary>
		/// Derived fresh by GetRole from game state on each call, sent as a byte in MsgState, and
		/// clamped to at most 3 when read back, so an out-of-range byte becomes Tertiary.
		/// </summary>
		public enum PlayerRole : byte {
			Unassigned = 0,
			Primary = 1,
			Secondary = 2,
			Tertiary = 3,
		}
		/// <summary>
		/// Holds the last values read from the peer's MsgState; the field defaults apply until the
		/// first one arrives. HasSnapshot turns true on the first MsgState, not on a snapshot
		/// packet. IsPublic carries the peer's queued flag, HasPendingRequest its restart request,
		/// HasBanner its locked flag and Motd its inventory signature.
		/// </summary>
		private sealed class SessionInfo {
			public bool HasSnapshot;
			public PlayerRole Role;
			public bool IsPublic;
			public bool HasPendingRequest;
			public bool HasBanner;
			public int TurnIndex;
			public string Name = StringTable.agh();
			public string Motd = StringTable.t();
			public int Level = 1;
			public int Rounds = 3;
			/// <summary>
			/// 255 is what a sender with no current screen writes; on use, a value that is not a
			/// defined EvvaBex.HeroClass falls back to the enum's default.
			/// </summary>
			public byte HeroClassId = 255;
			public int Seed = 1;
		}
		/// <summary>
		/// Multiplier for incoming MsgDamage: 1000 received becomes 350 applied, and 2 becomes 0.7,
		/// which truncates to 0 and is then raised to the minimum of 1.
		/// </summary>
		public const float ScaleStep = 0.35f;
		private const float CountdownSeconds = 4f;
		private const float MatchSeconds = 120f;
		private const float ResultSeconds = 3.5f;
		/// <summary>
		/// 0.05 s gives about 20 snapshots per second in a match; the lobby rate below is half
		/// that.
		/// </summary>
		private const double MatchSnapshotInterval = 0.05;
		private const double LobbySnapshotInterval = 0.1;
		/// <summary>
		/// A lobby preview hero is dropped if no snapshot has arrived for this many seconds.
		/// </summary>
		private const double SnapshotTimeout = 3.0;
		/// <summary>
		/// Bit in the snapshot flags byte. The lobby sets it while the local player is shown; match
		/// snapshots, and the one reliable snapshot sent when showing stops, carry 0.
		/// </summary>
		private const byte VisibleFlag = 1;
		private const double DamageSendInterval = 0.05;
		/// <summary>
		/// MsgState goes out when its summary changes, and at least once a second otherwise, which
		/// keeps the peer's receive timer below PeerTimeout.
		/// </summary>
		private const double StateResendInterval = 1.0;
		private const double PeerTimeout = 30.0;
		/// <summary>
		/// Measured against the total session clock, not time since the last attempt: a guest that
		/// has never connected gives up once the clock passes 75 s.
		/// </summary>
		private const double ConnectTimeout = 75.0;
		private const double ReconnectWindow = 120.0;
		/// <summary>
		/// Used both as the gap between guest join attempts and as the length of the leave-confirm
		/// window in OnActionPressed.
		/// </summary>
		private const double RetryInterval = 5.0;
		private const string LinkTag = "versus-link";
		/// <summary>
		/// Caps the projectile count on both the write and the read side; the count travels as a
		/// single byte.
		/// </summary>
		private const int MaxProjectiles = 24;
		/// <summary>
		/// Slot value given to the remote HeroActor and to replayed spell effects, and appended to
		/// the key of remote floating text.
		/// </summary>
		internal const int NoSlot = -2;
		/// <summary>
		/// Written right after MsgState; a peer whose byte differs ends the session.
		/// </summary>
		private const byte ProtocolVersion = 5;
		/// <summary>
		/// Message type is the first byte of every packet. HandlePacket drops any type outside
		/// MsgState..MsgLast, so MsgLast has to be raised whenever a higher id is added.
		/// </summary>
		private const byte MsgState = 200;
		private const byte MsgRound = 201;
		private const byte MsgDefeated = 202;
		private const byte MsgResult = 203;
		private const byte MsgSnapshot = 204;
		private const byte MsgEffect = 205;
		private const byte MsgForce = 206;
		private const byte MsgDamage = 207;
		private const byte MsgShake = 208;
		private const byte MsgBanner = 209;
		private const byte MsgLeave = 210;
		private const byte MsgReject = 211;
		private const byte MsgBurst = 212;
		private const byte MsgLast = 212;
		/// <summary>
		/// Result codes name the winning side, not the local player. ApplyResult converts them, so
		/// ResultHost received by a guest counts as a loss.
		/// </summary>
		private const byte ResultGuest = 0;
		private const byte ResultHost = 1;
		private const byte ResultDraw = 2;
		private const byte RoundDeclined = 0;
		private const byte RoundStart = 1;
		/// <summary>
		/// RoundNone makes ApplyRoundDecision do nothing. The host sends it to bring the guest's
		/// turnIndex up to date without starting or declining a round.
		/// </summary>
		private const byte RoundNone = 2;
		private readonly PeerSession peer;
		/// <summary>
		/// Kept as fields so that Leave removes the same delegate instances the constructor added.
		/// </summary>
		private readonly Action<int> connectedHandler;
		private readonly Action<int> peerLeftHandler;
		private readonly bool isHost;
		private bool isPending;
		private bool isEnded;
		private bool isRunning;
		private bool isQueued;
		private bool isLocked;
		/// <summary>
		/// Incremented by ApplyResult when the local side wins; secondScore counts local losses,
		/// and a draw changes neither.
		/// </summary>
		private int firstScore;
		private int secondScore;
		private MatchState state;
		private HeroActor hero;
		private bool restartRequested;
		private bool declined;
		/// <summary>
		/// Only the host increments this, once per round decision; the guest copies it from
		/// MsgRound. The host decides again only after the peer's MsgState echoes the current
		/// value, which limits it to one decision per turn.
		/// </summary>
		private int turnIndex;
		private double stateTimer;
		/// <summary>
		/// Refreshed by every accepted packet; a connected session silent for PeerTimeout seconds
		/// starts a reconnect.
		/// </summary>
		private double lastReceiveTime;
		/// <summary>
		/// Sum of game-time deltas since construction; every deadline and rate limit in this class
		/// is compared against it.
		/// </summary>
		private double clock;
		private readonly string joinCode;
		private double reconnectDeadline;
		private int reconnectAttempts;
		/// <summary>
		/// Set on each accept and consumed by the next MsgState, which reconciles round state with
		/// the peer.
		/// </summary>
		private bool needsSync;
		/// <summary>
		/// Dummy enemy added to the active level at round start. It follows the remote hero each
		/// match frame, and damage dealt to it is collected from FrozenBacklog and sent to the
		/// peer.
		/// </summary>
		private Enemy opponent;
		/// <summary>
		/// Seconds left in the current match phase: 4 for Countdown, 120 for Running, 3.5 for
		/// Finished.
		/// </summary>
		private float phaseTimer;
		/// <summary>
		/// Keeps the local defeat from being reported more than once per round.
		/// </summary>
		private bool defeatReported;
		private bool lostLast;
		private double snapshotTimer;
		private double damageTimer;
		private long pendingDamage;
		/// <summary>
		/// Incremented before each snapshot is written and wraps from 65535 to 0; the receiver
		/// compares sequences with wrap-around arithmetic.
		/// </summary>
		private ushort snapshotSequence;
		private ushort lastSequence;
		/// <summary>
		/// True while the lobby is streaming visible snapshots; it also lets the effect senders run
		/// outside a match.
		/// </summary>
		private bool spectating;
		private double lastSnapshotTime;
		/// <summary>
		/// Cleared on accept and at round start, so the next snapshot is taken whatever its
		/// sequence number.
		/// </summary>
		private bool hasSequence;
		private readonly SessionInfo remote = new SessionInfo();
		/// <summary>
		/// -1 until a peer connects.
		/// </summary>
		private int peerId = -1;
		private string lastState = StringTable.t();
		/// <summary>
		/// A guest's first join attempt happens once the clock reaches 5 s; later attempts are
		/// spaced by RetryInterval.
		/// </summary>
		private double nextJoinTime = 5.0;
		/// <summary>
		/// -1 never matches a remaining-seconds value, so the first reconnect toast is always
		/// shown.
		/// </summary>
		private int lastCountdown = -1;
		/// <summary>
		/// -1 means no confirmation is pending; otherwise a second action press before this clock
		/// time ends the session.
		/// </summary>
		private double leaveConfirmUntil = -1.0;
		/// <summary>
		/// Used when resyncing a reconnected guest: only a declined decision is repeated, and
		/// anything else is sent as RoundNone.
		/// </summary>
		private byte lastRoundDecision = RoundNone;
		private string resultText = StringTable.t();
		private Color resultColor = Color.White;
		/// <summary>
		/// Starting 10 s in the past lets the first shake and the first slow pass the rate limits
		/// in SendShake.
		/// </summary>
		private double lastShakeTime = -10.0;
		private double lastSlowTime = -10.0;
		/// <summary>
		/// Scratch list reused both to gather outgoing projectiles and to hold incoming ones before
		/// they are handed to the hero.
		/// </summary>
		private readonly List<Caster.PolygonVertex> projectiles = new List<Caster.PolygonVertex>();
		/// <summary>
		/// A host ignores joinCode. A guest with a null or empty code never calls JoinSession, so
		/// it can only connect through an inbound connection.
		/// </summary>
		public PlayerSession(PeerSession peer, bool isHost, string joinCode = null) {
			this.peer = peer;
			this.isHost = isHost;
			this.joinCode = isHost ? null : joinCode;
			this.connectedHandler = new Action<int>(this.OnPeerConnected);
			this.peerLeftHandler = new Action<int>(this.OnPeerLeft);
			this.peer.AddConnectionListener(this.connectedHandler);
			this.peer.AddPeerLeftListener(this.peerLeftHandler);
		}
		private static GameSession GetGame() {
			return GameSession.GetInstance();
		}
		public bool IsHost() {
			return this.isHost;
		}
		public bool IsPending() {
			return this.isPending;
		}
		private void SetPending(bool value) {
			this.isPending = value;
		}
		public bool IsEnded() {
			return this.isEnded;
		}
		private void SetEnded(bool value) {
			this.isEnded = value;
		}
		public bool IsRunning() {
			return this.isRunning;
		}
		private void SetRunning(bool value) {
			this.isRunning = value;
		}
		public bool IsQueued() {
			return this.isQueued;
		}
		private void SetQueued(bool value) {
			this.isQueued = value;
		}
		public bool IsLocked() {
			return this.isLocked;
		}
		private void SetLocked(bool value) {
			this.isLocked = value;
		}
		public int FirstScore() {
			return this.firstScore;
		}
		private void SetFirstScore(int value) {
			this.firstScore = value;
		}
		public int SecondScore() {
			return this.secondScore;
		}
		private void SetSecondScore(int value) {
			this.secondScore = value;
		}
		public MatchState State() {
			return this.state;
		}
		private void SetState(MatchState value) {
			this.state = value;
		}
		/// <summary>
		/// True in Countdown, Running and Finished.
		/// </summary>
		public bool IsInMatch() {
			return this.State() != MatchState.Waiting;
		}
		public HeroActor Hero() {
			return this.hero;
		}
		private void SetHero(HeroActor value) {
			this.hero = value;
		}
		public string DisplayName() {
			return this.remote.Name;
		}
		/// <summary>
		/// Rounds up, so a deadline 119.7 s away shows as 120; once the deadline has passed the
		/// result is 0.
		/// </summary>
		private int RemainingReconnectSeconds() {
			return Math.Max(0, (int)Math.Ceiling(this.reconnectDeadline - this.clock));
		}
		/// <summary>
		/// Splits a second count into whole minutes and the remainder, joined by a separator
		/// string: 125 gives 2 and 5, with the remainder passed through a format string.
		/// </summary>
		private static string FormatTime(int seconds) {
			return (seconds / 60).ToString() + StringTable.ey() + (seconds % 60).ToString(StringTable.eZ());
		}
		/// <summary>
		/// After a decline the player is not actionable until a match is running or the decline is
		/// cleared.
		/// </summary>
		public bool IsActionable() {
			return !this.IsEnded() && (this.IsInMatch() || !this.declined);
		}
		/// <summary>
		/// True while either side has asked for a restart.
		/// </summary>
		public bool CanCommit() {
			return !this.IsEnded() && (this.restartRequested || this.remote.HasPendingRequest);
		}
		/// <summary>
		/// Checks run in this order: not actionable gives null, then the reconnect countdown text,
		/// then the connected case, which only has text while a restart is pending, and finally the
		/// not-yet-connected text for host or guest.
		/// </summary>
		public string BuildStatusText() {
			if (!this.IsActionable()) {
				return null;
			}
			if (this.IsRunning()) {
				return (this.IsHost() ? StringTable.aGn() : StringTable.aGN()) + PlayerSession.FormatTime(this.RemainingReconnectSeconds());
			}
			if (this.IsPending()) {
				if (this.CanCommit()) {
					return StringTable.aGl();
				}
				return null;
			} else {
				if (!this.IsHost()) {
					return StringTable.aGM();
				}
				return StringTable.aGm();
			}
		}
		/// <summary>
		/// While reconnecting, the confirm text replaces the normal hint for the 5 s after a first
		/// action press.
		/// </summary>
		public string BuildHintText() {
			if (!this.IsActionable()) {
				return null;
			}
			if (this.IsRunning()) {
				if (this.clock < this.leaveConfirmUntil) {
					return StringTable.aGp();
				}
				return StringTable.aGP();
			} else {
				if (this.IsQueued()) {
					return StringTable.aGo();
				}
				if (this.CanCommit()) {
					return StringTable.aGO();
				}
				return null;
			}
		}
		/// <summary>
		/// Inside a match the role is always Tertiary. Otherwise the game-state checks run with
		/// CanEndTurn first, so Primary wins when both conditions hold.
		/// </summary>
		public PlayerRole GetRole() {
			if (!this.IsInMatch()) {
				if (PlayerSession.GetGame().CanEndTurn()) {
					return PlayerRole.Primary;
				}
				if (PlayerSession.GetGame().IsPausedState()) {
					return PlayerRole.Secondary;
				}
				return PlayerRole.Unassigned;
			}
			return PlayerRole.Tertiary;
		}
		/// <summary>
		/// Each step that touches the network or level is wrapped so a failure does not stop the
		/// rest of the teardown. MsgLeave is sent before peer.Reset, while a connection still
		/// exists.
		/// </summary>
		public void Leave() {
			try {
				NetDataWriter writer = new NetDataWriter();
				writer.Put(MsgLeave);
				this.Send(writer, true);
			} catch {
			}
			this.peer.RemoveConnectionListener(this.connectedHandler);
			this.peer.RemovePeerLeftListener(this.peerLeftHandler);
			try {
				PlayerSession.GetGame().ActiveLevel?.RemoveDummies();
			} catch {
			}
			OrbitalEffects.LoadHalos(StringTable.t());
			OrbitalEffects.UpdateHaloPositions(0f, null);
			this.opponent = null;
			this.SetHero(null);
			this.SetState(MatchState.Waiting);
			try {
				this.peer.Reset();
			} catch {
			}
		}
		/// <summary>
		/// The host rejects every connection once the session has ended, and any other id while a
		/// peer is connected. Without a connected peer (first connect or reconnect), the id is
		/// accepted. A repeat connect from the same id while connected only stores the id again.
		/// </summary>
		private void OnPeerConnected(int id) {
			if (this.IsHost() && (this.IsEnded() || (this.IsPending() && id != this.peerId))) {
				NetDataWriter writer = new NetDataWriter();
				writer.Put(MsgReject);
				this.peer.TrySendPacket(id, writer.CopyData(), true);
				return;
			}
			if (!this.IsPending()) {
				this.AcceptPeer(id);
				return;
			}
			this.peerId = id;
		}
		/// <summary>
		/// wasReconnecting is read before SetRunning(false) clears it. Clearing lastState forces a
		/// full MsgState on the next SendState, hasSequence lets snapshot numbering restart, and
		/// needsSync makes the next MsgState reconcile round state.
		/// </summary>
		private void AcceptPeer(int id) {
			bool wasReconnecting = this.IsRunning();
			this.peerId = id;
			this.SetPending(true);
			this.SetRunning(false);
			this.leaveConfirmUntil = -1.0;
			this.lastReceiveTime = this.clock;
			this.lastState = StringTable.t();
			this.hasSequence = false;
			this.needsSync = true;
			if (this.IsHost()) {
				this.peer.SetVoiceActive(true);
			}
			if (wasReconnecting) {
				PlayerSession.Log(this.IsHost() ? StringTable.aGq() : StringTable.aGQ());
				Toasts.Dismiss(StringTable.aGR());
				Toasts.Show(this.IsHost() ? StringTable.aGS() : StringTable.aGr(), StringTable.aGs(), ToastKind.Success, 5f, null);
				return;
			}
			PlayerSession.Log(this.IsHost() ? StringTable.aGt() : StringTable.aGT());
			Toasts.Show(this.IsHost() ? StringTable.aGu() : StringTable.aGU(), null, ToastKind.Success, 4.5f, null);
		}
		/// <summary>
		/// Departures of any other peer id are ignored.
		/// </summary>
		private void OnPeerLeft(int id) {
			if (id != this.peerId) {
				return;
			}
			this.BeginReconnect();
		}
		/// <summary>
		/// Only a connected, unended session starts a reconnect. The guest's first rejoin is
		/// scheduled 1 s out, and a round in progress is cancelled as a draw.
		/// </summary>
		private void BeginReconnect() {
			if (this.IsEnded() || this.IsRunning() || !this.IsPending()) {
				return;
			}
			this.SetPending(false);
			this.SetRunning(true);
			this.reconnectDeadline = this.clock + ReconnectWindow;
			this.nextJoinTime = this.clock + 1.0;
			this.reconnectAttempts = 0;
			this.lastCountdown = -1;
			this.SetQueued(false);
			this.CancelRound();
			if (!this.IsInMatch()) {
				this.SetHero(null);
			}
			PlayerSession.Log(this.IsHost() ? (StringTable.aGv() + PlayerSession.FormatTime((int)ReconnectWindow) + StringTable.aGW()) : (StringTable.aGV() + PlayerSession.FormatTime((int)ReconnectWindow) + StringTable.hs()));
		}
		/// <summary>
		/// A round in Countdown or Running is scored as a draw with its own result text.
		/// restartRequested is set, so the next host decision is RoundStart.
		/// </summary>
		private void CancelRound() {
			if (this.State() == MatchState.Countdown || this.State() == MatchState.Running) {
				this.ApplyResult(ResultDraw);
				this.resultText = StringTable.aGw();
				this.restartRequested = true;
				PlayerSession.Log(StringTable.aGX());
			}
		}
		/// <summary>
		/// Runs at most once. A round still in Countdown or Running is scored as a win for the
		/// local side, because host passes ResultHost and guest ResultGuest. Update keeps running
		/// UpdateMatch while Finished, so the result screen still completes.
		/// </summary>
		private void EndSession(string message, ToastKind kind = ToastKind.Warning) {
			if (this.IsEnded()) {
				return;
			}
			if (this.State() == MatchState.Countdown || this.State() == MatchState.Running) {
				this.ApplyResult(this.IsHost() ? ResultHost : ResultGuest);
			}
			this.SetEnded(true);
			this.SetPending(false);
			this.SetRunning(false);
			if (!this.IsInMatch()) {
				this.SetHero(null);
			}
			this.SetQueued(false);
			PlayerSession.Log(message);
			Toasts.Dismiss(StringTable.aGR());
			Toasts.Show(StringTable.aGx(), message.Replace(StringTable.jR(), StringTable.t()), kind, 8f, null);
			PlayerSession.GetGame().MarkPendingInput();
		}
		/// <summary>
		/// Clearing lastState makes the next SendState transmit at once, carrying the new locked
		/// flag.
		/// </summary>
		public void ResetSession() {
			this.SetLocked(true);
			this.SetQueued(false);
			this.lastState = StringTable.t();
		}
		public void RequestRestart() {
			if (this.IsEnded()) {
				return;
			}
			this.restartRequested = true;
			PlayerSession.Log(StringTable.aGY());
		}
		/// <summary>
		/// While reconnecting, the first press opens a 5 s confirm window and a second press inside
		/// it ends the session. While connected, only a Primary player can toggle the queue.
		/// </summary>
		public void OnActionPressed() {
			if (this.IsEnded() || this.IsInMatch() || this.declined) {
				return;
			}
			if (this.IsRunning()) {
				if (this.clock < this.leaveConfirmUntil) {
					this.EndSession(StringTable.aGy(), ToastKind.Warning);
					return;
				}
				this.leaveConfirmUntil = this.clock + RetryInterval;
				Toasts.Show(StringTable.aGZ(), StringTable.aGz(), ToastKind.Warning, 5f, null);
				return;
			} else {
				if (!this.IsPending()) {
					PlayerSession.Log(this.IsHost() ? StringTable.aga() : StringTable.agA());
					return;
				}
				if (this.GetRole() != PlayerRole.Primary) {
					PlayerSession.Log(StringTable.agB());
					return;
				}
				this.SetQueued(!this.IsQueued());
				if (this.IsQueued()) {
					PlayerSession.Log(this.remote.IsPublic ? StringTable.agC() : (StringTable.agb() + this.remote.Name + StringTable.hs()));
				}
				return;
			}
		}
		/// <summary>
		/// Packets are handled before the timeout checks, so a packet arriving this frame has
		/// already refreshed lastReceiveTime. An exception from one packet is swallowed so the rest
		/// of the queue is still read.
		/// </summary>
		public void Update(GameTime gameTime) {
			double elapsed = gameTime.ElapsedGameTime.TotalSeconds;
			this.clock += elapsed;
			OrbitalEffects.UpdateHaloPositions((float)elapsed, this.Hero());
			this.peer.Update();
			int fromPeer;
			byte[] data;
			while (this.peer.TryDequeuePacket(out fromPeer, out data)) {
				try {
					this.HandlePacket(fromPeer, data);
				} catch {
				}
			}
			// An ended session only lets a shown result finish counting down; no timers, retries
			// or state sends run.
			if (this.IsEnded()) {
				if (this.State() == MatchState.Finished) {
					this.UpdateMatch(gameTime, (float)elapsed);
				}
				return;
			}
			if (this.IsPending() && this.clock - this.lastReceiveTime > PeerTimeout) {
				this.BeginReconnect();
			}
			// Also runs during a reconnect window, since isPending is false then;
			// reconnectAttempts counts these tries for the toast.
			if (!this.IsHost() && !this.IsPending() && !string.IsNullOrEmpty(this.joinCode) && this.clock >= this.nextJoinTime) {
				this.nextJoinTime = this.clock + RetryInterval;
				this.reconnectAttempts++;
				try {
					this.peer.JoinSession(this.joinCode);
				} catch {
				}
			}
			if (this.IsRunning()) {
				if (this.clock >= this.reconnectDeadline) {
					this.EndSession(this.IsHost() ? StringTable.agD() : StringTable.agc(), ToastKind.Warning);
					return;
				}
				int remaining = this.RemainingReconnectSeconds();
				// A toast is shown only when the whole-second value changes. Its key is the one
				// dismissed by AcceptPeer and EndSession, so those calls clear it.
				if (remaining != this.lastCountdown) {
					this.lastCountdown = remaining;
					if (this.IsHost()) {
						Toasts.Show(StringTable.agd(), StringTable.agE() + PlayerSession.FormatTime(remaining) + StringTable.age(), ToastKind.Warning, 2.5f, StringTable.aGR());
					} else {
						Toasts.Show(StringTable.agF(), StringTable.agf() + Math.Max(1, this.reconnectAttempts).ToString() + StringTable.agG() + PlayerSession.FormatTime(remaining) + StringTable.age(), ToastKind.Info, 2.5f, StringTable.aGR());
					}
				}
			}
			if (!this.IsHost() && !this.IsPending() && !this.IsRunning() && this.clock > ConnectTimeout) {
				this.EndSession(StringTable.agg(), ToastKind.Warning);
				return;
			}
			// A queue entry survives only while the local role stays Primary.
			if (this.IsQueued() && this.GetRole() != PlayerRole.Primary) {
				this.SetQueued(false);
			}
			// A decline is lifted once the game enters its paused state.
			if (this.declined && PlayerSession.GetGame().IsPausedState()) {
				this.declined = false;
			}
			// Host starts a round only when both sides are connected, in the lobby, Primary and
			// queued, and the peer's TurnIndex equals the host's. After the increment, no new
			// decision can happen until the guest echoes the new index. Either side's restart
			// request makes it RoundStart, otherwise RoundDeclined, and the host applies its own
			// decision right after sending.
			if (this.IsHost() && this.IsPending() && this.State() == MatchState.Waiting && !this.declined && this.GetRole() == PlayerRole.Primary && this.IsQueued() && this.remote.HasSnapshot && this.remote.Role == PlayerRole.Primary && this.remote.IsPublic && this.remote.TurnIndex == this.turnIndex) {
				this.turnIndex++;
				byte decision = (this.restartRequested || this.remote.HasPendingRequest) ? RoundStart : RoundDeclined;
				NetDataWriter writer = new NetDataWriter();
				writer.Put(MsgRound);
				writer.Put(this.turnIndex);
				writer.Put(decision);
				this.Send(writer, true);
				this.lastRoundDecision = decision;
				this.ApplyRoundDecision(decision);
			}
			if (this.IsInMatch()) {
				this.UpdateMatch(gameTime, (float)elapsed);
			} else {
				this.UpdateLobby(gameTime, elapsed);
			}
			// Called every frame; SendState throttles itself.
			this.SendState(elapsed);
		}
		/// <summary>
		/// While connected, alive and not Secondary, the lobby streams visible snapshots at 10 per
		/// second. When that stops, one reliable invisible snapshot tells the peer to drop its
		/// preview. The local preview of the peer is dropped if the peer is Secondary or its
		/// snapshots stop for 3 s.
		/// </summary>
		private void UpdateLobby(GameTime gameTime, double elapsed) {
			Caster local = PlayerSession.GetGame().player;
			if (this.IsPending() && local != null && !local.IsDead2() && this.GetRole() != PlayerRole.Secondary) {
				this.spectating = true;
				this.snapshotTimer += elapsed;
				if (this.snapshotTimer >= LobbySnapshotInterval) {
					this.snapshotTimer = 0.0;
					this.SendSnapshot(VisibleFlag, false);
				}
			} else if (this.spectating) {
				this.spectating = false;
				if (this.IsPending()) {
					this.SendSnapshot(0, true);
				}
			}
			if (this.Hero() != null) {
				if (this.remote.Role == PlayerRole.Secondary || this.clock - this.lastSnapshotTime > SnapshotTimeout) {
					this.SetHero(null);
					return;
				}
				this.Hero().Update(gameTime);
			}
		}
		/// <summary>
		/// The summary string exists only to detect change. It omits the label, so a label change
		/// alone waits for the 1 s resend. The write order below must match the MsgState read in
		/// HandlePacket field for field.
		/// </summary>
		private void SendState(double elapsed) {
			if (!this.IsPending() && !this.IsRunning()) {
				return;
			}
			this.stateTimer += elapsed;
			GameSession game = PlayerSession.GetGame();
			Caster local = game.GetCurrentScreen();
			// 255 when there is no current screen; the receiver maps undefined values to the
			// default hero class.
			byte heroClassId = (local != null) ? (byte)local.GetHeroClass() : byte.MaxValue;
			int seed = local?.GetLevel2() ?? 1;
			int level = game.stage;
			int rounds = game.MaxLives;
			byte role = (byte)this.GetRole();
			string summary = role.ToString() + StringTable.EK() + level.ToString() + StringTable.EK() + rounds.ToString() + StringTable.EK() + this.IsQueued().ToString() + StringTable.EK() + heroClassId.ToString() + StringTable.EK() + seed.ToString() + StringTable.EK() + this.restartRequested.ToString() + StringTable.EK() + this.IsLocked().ToString() + StringTable.EK() + this.turnIndex.ToString();
			string inventory = OrbitalEffects.BuildInventorySignature();
			summary = summary + StringTable.EK() + inventory;
			if (summary == this.lastState && this.stateTimer < StateResendInterval) {
				return;
			}
			this.lastState = summary;
			this.stateTimer = 0.0;
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgState);
			writer.Put(ProtocolVersion);
			string label = PlayerProfile.PrimaryLabel ?? StringTable.t();
			// Clipped to 20 characters; the reader accepts up to 64.
			if (label.Length > 20) {
				label = label.Substring(0, 20);
			}
			writer.Put(label);
			writer.Put(role);
			writer.Put(level);
			writer.Put(rounds);
			writer.Put(this.IsQueued());
			writer.Put(heroClassId);
			writer.Put(seed);
			writer.Put(this.restartRequested);
			writer.Put(this.IsLocked());
			writer.Put(this.turnIndex);
			writer.Put(inventory);
			this.Send(writer, true);
		}
		/// <summary>
		/// The host broadcasts to every connected peer; the guest sends only to peer id 1.
		/// </summary>
		private void Send(NetDataWriter writer, bool reliable) {
			byte[] data = writer.CopyData();
			if (this.IsHost()) {
				this.peer.BroadcastPacket(data, reliable);
				return;
			}
			this.peer.TrySendPacket(1, data, reliable);
		}
		/// <summary>
		/// Empty packets and types outside the known range are dropped before parsing. While
		/// connected, the host ignores packets from any id but its peer. During a reconnect window,
		/// any packet adopts its sender as the peer before the message is handled.
		/// </summary>
		private void HandlePacket(int fromPeer, byte[] data) {
			if (data == null || data.Length == 0) {
				return;
			}
			byte type = data[0];
			if (type < MsgState || type > MsgLast) {
				return;
			}
			NetDataReader reader = new NetDataReader(data);
			reader.GetByte();
			if (this.IsHost() && this.IsPending() && fromPeer != this.peerId) {
				return;
			}
			if (this.IsRunning() && !this.IsEnded()) {
				this.AcceptPeer(fromPeer);
			}
			this.lastReceiveTime = this.clock;
			switch (type) {
			case MsgState: {
				if (reader.GetByte() != ProtocolVersion) {
					this.EndSession(StringTable.agH(), ToastKind.Warning);
					return;
				}
				bool wasKnown = this.remote.HasSnapshot;
				// Non-printable characters are stripped from the name, which is read at up to 64
				// characters; a blank name falls back to the default.
				this.remote.Name = GameSession.StripNonPrintable(reader.GetString(64));
				if (string.IsNullOrWhiteSpace(this.remote.Name)) {
					this.remote.Name = StringTable.agh();
				}
				this.remote.Role = (PlayerRole)Math.Min((byte)3, reader.GetByte());
				this.remote.Level = reader.GetInt();
				this.remote.Rounds = reader.GetInt();
				this.remote.IsPublic = reader.GetBool();
				this.remote.HeroClassId = reader.GetByte();
				this.remote.Seed = reader.GetInt();
				this.remote.HasPendingRequest = reader.GetBool();
				bool hasBanner = reader.GetBool();
				this.remote.TurnIndex = reader.GetInt();
				string motd = reader.GetString(600) ?? StringTable.t();
				// Halos are reloaded only when the signature text actually changes.
				if (motd != this.remote.Motd) {
					this.remote.Motd = motd;
					OrbitalEffects.LoadHalos(motd);
				}
				this.remote.HasSnapshot = true;
				if (!wasKnown) {
					PlayerSession.Log(StringTable.agI() + this.remote.Name + StringTable.agi());
				}
				// Reacts once, on the first MsgState with the locked flag set: it shows floating
				// text over the local player and ends the session with a success toast.
				if (hasBanner && !this.remote.HasBanner) {
					this.remote.HasBanner = true;
					Color color = new Color(255, 215, 90);
					Caster local = PlayerSession.GetGame().GetCurrentScreen();
					if (local != null) {
						FloatingTextManager.Show(StringTable.agJ(), StringTable.agj(), local.Position + new Vector2(0f, -260f), color, false, false, null, false, false, 2.6f, false, 0f);
					}
					this.EndSession(StringTable.jR() + this.remote.Name + StringTable.agK(), ToastKind.Success);
				}
				// On the first MsgState after a (re)connect, a local round is cancelled as a draw
				// unless the peer is also in a match. The host then resends its turnIndex with
				// RoundDeclined or RoundNone, so the guest catches up without a round starting.
				if (this.needsSync && !this.IsEnded()) {
					this.needsSync = false;
					if (this.remote.Role != PlayerRole.Tertiary) {
						this.CancelRound();
					}
					if (this.IsHost() && this.remote.TurnIndex != this.turnIndex) {
						NetDataWriter writer = new NetDataWriter();
						writer.Put(MsgRound);
						writer.Put(this.turnIndex);
						writer.Put((this.lastRoundDecision == RoundDeclined) ? RoundDeclined : RoundNone);
						this.Send(writer, true);
					}
				}
				break;
			}
			case MsgRound:
				// Only a guest takes round decisions; the host makes its own.
				if (!this.IsHost()) {
					this.turnIndex = reader.GetInt();
					this.ApplyRoundDecision(reader.GetByte());
				}
				break;
			case MsgDefeated:
				// The guest reports its own defeat, so the host scores ResultHost, and only while
				// Running.
				if (this.IsHost() && this.State() == MatchState.Running) {
					this.ReportResult(ResultHost);
				}
				break;
			case MsgResult:
				// Ignored outside Countdown and Running, so a result cannot be scored twice in one
				// round.
				if (!this.IsHost()) {
					byte result = reader.GetByte();
					if (this.State() == MatchState.Countdown || this.State() == MatchState.Running) {
						this.ApplyResult(result);
					}
				}
				break;
			case MsgSnapshot: {
				ushort sequence = reader.GetUShort();
				byte flags = reader.GetByte();
				// Subtracting in int and casting to short compares with wrap-around. With last
				// 65535 and new 0 the difference becomes 1 and the snapshot is kept; with last 10
				// and new 9 it is -1 and the snapshot is dropped, as is a repeat of 10.
				if (this.hasSequence && (short)(sequence - this.lastSequence) <= 0) {
					return;
				}
				this.lastSequence = sequence;
				this.hasSequence = true;
				this.lastSnapshotTime = this.clock;
				// In the lobby, a hidden flag or an ended session removes the preview. Otherwise a
				// preview is created far off-screen until ApplyState places it, and recreated
				// whenever the peer's class changes.
				if (!this.IsInMatch()) {
					if ((flags & VisibleFlag) == 0 || this.IsEnded()) {
						this.SetHero(null);
						return;
					}
					EvvaBex.HeroClass heroClass = System.Enum.IsDefined(typeof(EvvaBex.HeroClass), (int)this.remote.HeroClassId) ? ((EvvaBex.HeroClass)((int)this.remote.HeroClassId)) : default(EvvaBex.HeroClass);
					if (this.Hero() == null || this.Hero().GetHeroClass() != heroClass) {
						this.SetHero(new HeroActor(heroClass, new Vector2(-99999f, -99999f), NoSlot));
					}
				}
				// Inside a match without a hero, the rest of the payload is ignored.
				if (this.Hero() == null) {
					return;
				}
				// Read in the same order SendSnapshot writes: position, stealth flag, resource
				// count, max-level flag, elapsed ticks, spawn ticks, lifetime XP, level and dead
				// flag. Here they are named as facing, animation, casting, health, max health,
				// shield and seed.
				Vector2 position = new Vector2(reader.GetFloat(), reader.GetFloat());
				bool facingLeft = reader.GetBool();
				int animation = reader.GetInt();
				bool casting = reader.GetBool();
				long health = reader.GetLong();
				long maxHealth = reader.GetLong();
				long shield = reader.GetLong();
				int seed = reader.GetInt();
				bool dead = reader.GetBool();
				this.Hero().ApplyState(position, facingLeft, animation, casting, health, maxHealth, shield, seed, dead);
				// At most MaxProjectiles entries are read, whatever the count byte says.
				int count = Math.Min((int)reader.GetByte(), MaxProjectiles);
				this.projectiles.Clear();
				for (int i = 0; i < count; i++) {
					var projectile = new Caster.PolygonVertex {
						Index = reader.GetUShort(),
						Start = new Vector2(reader.GetFloat(), reader.GetFloat()),
						End = new Vector2(reader.GetFloat(), reader.GetFloat()),
						Width = reader.GetFloat()
					};
					// Flag bits: 1 filled, 2 tint present, 4 outlined.
					byte projectileFlags = reader.GetByte();
					projectile.IsFilled = ((projectileFlags & 1) != 0);
					projectile.IsOutlined = ((projectileFlags & 4) != 0);
					// Projectile fields come in as fixed-point numbers and must match the scaling
					// in SendSnapshot: Thickness is divided by 20, Fade by 100, and Brightness is a whole ushort.
					projectile.Thickness = (float)reader.GetByte() / 20f;
					projectile.Fade = (float)reader.GetSByte() / 100f;
					projectile.Brightness = (float)reader.GetUShort();
					// All three colour bytes are always read so later entries stay aligned, but
					// they are applied only when bit 2 is set.
					byte red = reader.GetByte();
					byte green = reader.GetByte();
					byte blue = reader.GetByte();
					if ((projectileFlags & 2) != 0) {
						projectile.OutlineTint = new Color?(new Color((int)red, (int)green, (int)blue));
					}
					this.projectiles.Add(projectile);
				}
				this.Hero().SyncProjectiles(this.projectiles);
				return;
			}
			// With no hero the packet is dropped unread.
			case MsgEffect:
				if (this.Hero() != null) {
					string effect = reader.GetString(64);
					Vector2 start = new Vector2(reader.GetFloat(), reader.GetFloat());
					Vector2 target = new Vector2(reader.GetFloat(), reader.GetFloat());
					Caster.PlaySpellEffect(effect, NoSlot, start, target);
					this.Hero().SetAimTarget(target);
				}
				break;
			case MsgBanner:
				if (this.Hero() != null) {
					// Remote text is stripped of non-printable characters. Empty text still spawns
					// the particle bursts in the given colour.
					string text = GameSession.StripNonPrintable(reader.GetString(64));
					var color = new Color((int)reader.GetByte(), (int)reader.GetByte(), (int)reader.GetByte());
					if (text.Length > 0) {
						FloatingTextManager.Show(StringTable.Wh() + NoSlot.ToString(), text, this.Hero().Position + new Vector2(0f, -150f), color, false, false, null, false, false, 1f, false, 0f);
					}
					ParticleSystem particles = PlayerSession.GetGame().GetParticleSystem();
					particles?.SpawnGlowingSpiralParticles(this.Hero().Position, 12, color, 1.1f);
					particles?.SpawnUpwardParticles(this.Hero().Position, 12, color, 1.4f, 1f);
				}
				break;
			case MsgBurst:
				if (this.Hero() != null) {
					Vector2 source = new Vector2(reader.GetFloat(), reader.GetFloat());
					Vector2 destination = new Vector2(reader.GetFloat(), reader.GetFloat());
					this.Hero().FireTracer(source, destination);
				}
				break;
			case MsgForce:
				if (this.Hero() != null) {
					Vector2 direction = new Vector2(reader.GetFloat(), reader.GetFloat());
					this.Hero().LaunchProjectile(direction, false);
				}
				break;
			case MsgDamage: {
				// Only applied while Running and to a living local player. The amount is capped,
				// scaled by ScaleStep and truncated, with a floor of 1: 10 becomes 3.
				long damage = reader.GetLong();
				if (this.State() == MatchState.Running && damage > 0L) {
					Caster local = PlayerSession.GetGame().player;
					if (local != null && !local.IsDead2()) {
						local.TakeDamage(Math.Max(1L, (long)((double)Math.Min(damage, 2305843009213693951L) * ScaleStep)), (Enemy)null, (Building)null);
					}
				}
				break;
			}
			case MsgShake: {
				// Kind and both floats are read before any check. SendShake writes kind 1 when its
				// scale is at most 0.05 and kind 0 otherwise, so kind 0 applies a slow and kind 1
				// a healing aura, each with clamped values.
				byte kind = reader.GetByte();
				float amount = reader.GetFloat();
				float duration = reader.GetFloat();
				if (this.State() == MatchState.Running) {
					Caster local = PlayerSession.GetGame().player;
					if (local != null && !local.IsDead2()) {
						if (kind == 0) {
							local.ApplySlow(MathHelper.Clamp(amount, 0.05f, 0.6f), MathHelper.Clamp(duration, 0.2f, 3f));
						} else if (kind == 1) {
							local.ApplyHealingAura(MathHelper.Clamp(amount, 0.2f, 1.25f));
						}
					}
				}
				break;
			}
			case MsgLeave:
				this.EndSession(StringTable.jR() + this.remote.Name + StringTable.agk(), ToastKind.Warning);
				break;
			case MsgReject:
				// A host never acts on a reject.
				if (!this.IsHost()) {
					this.EndSession(StringTable.agL(), ToastKind.Warning);
				}
				break;
			}
		}
		/// <summary>
		/// RoundNone changes nothing. A decline sets declined, which blocks OnActionPressed until
		/// the game pauses.
		/// </summary>
		private void ApplyRoundDecision(byte decision) {
			if (decision == RoundNone) {
				return;
			}
			this.SetQueued(false);
			if (decision == RoundStart) {
				this.StartRound();
				return;
			}
			this.declined = true;
			PlayerSession.GetGame().CapElapsedTime();
			PlayerSession.Log(StringTable.agl());
		}
		/// <summary>
		/// Resets every per-round flag, then advances the game turn. Host and guest pass opposite
		/// values to GetSidePosition. The peer's hero is created there highlighted, with the peer's
		/// class and seed and 1 of 1 health, and a single dummy replaces any existing ones. The
		/// countdown runs 4 s.
		/// </summary>
		private void StartRound() {
			GameSession game = PlayerSession.GetGame();
			this.restartRequested = false;
			this.declined = false;
			this.defeatReported = false;
			this.lostLast = false;
			this.pendingDamage = 0L;
			this.hasSequence = false;
			this.resultText = StringTable.t();
			this.lastSnapshotTime = this.clock;
			game.AdvanceTurn(this.IsHost());
			Vector2 spawn = game.Grid.GetSidePosition(!this.IsHost());
			EvvaBex.HeroClass heroClass = System.Enum.IsDefined(typeof(EvvaBex.HeroClass), (int)this.remote.HeroClassId) ? ((EvvaBex.HeroClass)((int)this.remote.HeroClassId)) : default(EvvaBex.HeroClass);
			this.SetHero(new HeroActor(heroClass, spawn, NoSlot) { ForceHighlight = true });
			this.Hero().ApplyState(spawn, false, 0, false, 1L, 1L, 0L, this.remote.Seed, false);
			game.ActiveLevel?.RemoveDummies();
			this.opponent = game.ActiveLevel?.AddDummy(spawn);
			this.SetState(MatchState.Countdown);
			this.phaseTimer = CountdownSeconds;
			PlayerSession.Log(StringTable.agM() + this.remote.Name + StringTable.agm());
		}
		/// <summary>
		/// The dummy tracks the remote hero's position, and its max health mirrors the hero's
		/// Charge and MaxCharge, floored at 1. Unreliable flag-0 snapshots go out at about 20 per
		/// second in every match state, Finished included.
		/// </summary>
		private void UpdateMatch(GameTime gameTime, float elapsed) {
			GameSession game = PlayerSession.GetGame();
			this.Hero()?.Update(gameTime);
			this.spectating = false;
			if (this.opponent != null && this.Hero() != null) {
				this.opponent.Position = this.Hero().Position;
				this.opponent.SetMaxHealth(Math.Max(1L, this.Hero().Charge), Math.Max(1L, this.Hero().MaxCharge));
			}
			this.snapshotTimer += (double)elapsed;
			if (this.snapshotTimer >= MatchSnapshotInterval) {
				this.snapshotTimer = 0.0;
				this.SendSnapshot(0, false);
			}
			switch (this.State()) {
			// Backlog is discarded every countdown frame, so hits landed before Running never turn
			// into damage.
			case MatchState.Countdown:
				if (this.opponent != null) {
					this.opponent.FrozenBacklog = 0L;
				}
				this.phaseTimer -= elapsed;
				// When the countdown expires, Running begins with a 120 s clock.
				if (this.phaseTimer <= 0f) {
					this.SetState(MatchState.Running);
					this.phaseTimer = MatchSeconds;
					Caster local = game.player;
					if (local != null) {
						FloatingTextManager.Show(StringTable.agN(), StringTable.agn(), local.Position + new Vector2(0f, -260f), new Color(255, 90, 70), false, false, null, false, false, 2.8f, false, 0f);
						game.GetParticleSystem()?.SpawnShockwaveRing(local.Position, 520f, new Color(255, 90, 70), 0.7f, 14f);
					}
				}
				break;
			case MatchState.Running: {
				// Damage dealt to the dummy is moved into pendingDamage with the same cap used on
				// receipt.
				if (this.opponent != null && this.opponent.FrozenBacklog > 0L) {
					this.pendingDamage = Math.Min(2305843009213693951L, this.pendingDamage + this.opponent.FrozenBacklog);
					this.opponent.FrozenBacklog = 0L;
				}
				this.damageTimer += (double)elapsed;
				// Damage goes out at most once every 0.05s and only while the hero's IsDead is false.
				// The amount stays pending until a send succeeds, so it is never lost.
				if (this.pendingDamage > 0L && this.damageTimer >= DamageSendInterval && this.Hero()?.IsDead == false) {
					this.damageTimer = 0.0;
					NetDataWriter writer = new NetDataWriter();
					writer.Put(MsgDamage);
					writer.Put(this.pendingDamage);
					this.Send(writer, true);
					this.pendingDamage = 0L;
				}
				Caster own = game.GetCurrentScreen();
				// A missing or dead local screen is a defeat. The host scores it directly as a
				// guest win; the guest tells the host with MsgDefeated.
				if (!this.defeatReported && (own == null || own.IsDead2())) {
					this.defeatReported = true;
					if (this.IsHost()) {
						this.ReportResult(ResultGuest);
					} else {
						NetDataWriter writer = new NetDataWriter();
						writer.Put(MsgDefeated);
						this.Send(writer, true);
					}
				}
				this.phaseTimer -= elapsed;
				// At time-out only the host decides. It compares its elapsed/spawn tick ratio with
				// the hero's Charge/MaxCharge, and a gap under 0.01 is a draw. For example, 0.5
				// against 0.495 is a draw, while 0.6 against 0.4 goes to the host; exact equality
				// falls in the draw band.
				if (this.IsHost() && this.State() == MatchState.Running && this.phaseTimer <= 0f) {
					Caster local = game.player;
					double ownRatio = (local != null && local.GetSpawnTicks() > 0L) ? ((double)local.GetElapsedTicks() / (double)local.GetSpawnTicks()) : 0.0;
					double otherRatio = (this.Hero() != null && this.Hero().MaxCharge > 0L) ? ((double)this.Hero().Charge / (double)this.Hero().MaxCharge) : 0.0;
					this.ReportResult((Math.Abs(ownRatio - otherRatio) < 0.01) ? ResultDraw : ((ownRatio >= otherRatio) ? ResultHost : ResultGuest));
				}
				break;
			}
			// The result stays on screen for 3.5 s before FinishRound.
			case MatchState.Finished:
				this.phaseTimer -= elapsed;
				if (this.phaseTimer <= 0f) {
					this.FinishRound();
				}
				break;
			}
		}
		/// <summary>
		/// Ignored on a guest or outside Countdown and Running. The host sends first, then scores
		/// the round the same way locally.
		/// </summary>
		private void ReportResult(byte result) {
			if (!this.IsHost() || (this.State() != MatchState.Running && this.State() != MatchState.Countdown)) {
				return;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgResult);
			writer.Put(result);
			this.Send(writer, true);
			this.ApplyResult(result);
		}
		/// <summary>
		/// Turns the side-based code into won, lost or draw for this player. It clears the dummies
		/// and any unsent damage, and enters Finished for 3.5 s. Called by the host's ReportResult,
		/// the guest's MsgResult, CancelRound and EndSession.
		/// </summary>
		private void ApplyResult(byte result) {
			bool won = (result == ResultHost && this.IsHost()) || (result == ResultGuest && !this.IsHost());
			bool lost = (result == ResultGuest && this.IsHost()) || (result == ResultHost && !this.IsHost());
			if (won) {
				this.SetFirstScore(this.FirstScore() + 1);
			}
			if (lost) {
				this.SetSecondScore(this.SecondScore() + 1);
			}
			this.lostLast = lost;
			PlayerSession.GetGame().ActiveLevel?.RemoveDummies();
			this.opponent = null;
			this.pendingDamage = 0L;
			this.resultText = (won ? StringTable.cK() : (lost ? StringTable.ago() : StringTable.agO()));
			this.resultColor = (won ? new Color(255, 215, 90) : (lost ? new Color(255, 80, 70) : new Color(200, 200, 220)));
			string message;
			if (won) {
				message = StringTable.agq() + this.FirstScore().ToString() + StringTable.agQ() + this.SecondScore().ToString() + StringTable.cd();
			} else if (lost) {
				message = StringTable.agp() + this.FirstScore().ToString() + StringTable.agQ() + this.SecondScore().ToString() + StringTable.cd();
			} else {
				message = StringTable.agP();
			}
			PlayerSession.Log(message);
			Caster local = PlayerSession.GetGame().GetCurrentScreen();
			if (local != null) {
				PlayerSession.GetGame().GetParticleSystem()?.SpawnShockwaveRing(local.Position, 620f, this.resultColor, 0.8f, 16f);
			}
			this.SetState(MatchState.Finished);
			this.phaseTimer = ResultSeconds;
		}
		/// <summary>
		/// Returns to the lobby and passes whether this player lost to the game's turn handling.
		/// </summary>
		private void FinishRound() {
			this.SetState(MatchState.Waiting);
			this.SetHero(null);
			PlayerSession.GetGame().ActiveLevel?.RemoveDummies();
			this.opponent = null;
			PlayerSession.GetGame().HandleTurnAction(this.lostLast);
			this.lostLast = false;
		}
		/// <summary>
		/// The byte layout must stay in step with the MsgSnapshot reader. With no local screen,
		/// fixed values are written: zero position, 0 of 1 ticks, level 1, dead and no projectiles,
		/// so the reader still finds every field.
		/// </summary>
		private void SendSnapshot(byte flags, bool reliable) {
			Caster local = PlayerSession.GetGame().GetCurrentScreen();
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgSnapshot);
			this.snapshotSequence = (ushort)(this.snapshotSequence + 1);
			writer.Put(this.snapshotSequence);
			writer.Put(flags);
			if (local == null) {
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
			} else {
				writer.Put(local.Position.X);
				writer.Put(local.Position.Y);
				writer.Put(local.IsStealthed());
				writer.Put(local.GetResourceCount());
				writer.Put(local.IsAtMaxLevel());
				writer.Put(local.GetElapsedTicks());
				writer.Put(local.GetSpawnTicks());
				writer.Put(local.GetLifetimeXp());
				writer.Put(local.GetLevel2());
				writer.Put(local.IsDead2());
				this.projectiles.Clear();
				local.FillDamageEvents(this.projectiles, MaxProjectiles);
				// The count fits in a byte because FillDamageEvents is asked for at most
				// MaxProjectiles entries.
				writer.Put((byte)this.projectiles.Count);
				for (int i = 0; i < this.projectiles.Count; i++) {
					Caster.PolygonVertex projectile = this.projectiles[i];
					writer.Put(projectile.Index);
					writer.Put(projectile.Start.X);
					writer.Put(projectile.Start.Y);
					writer.Put(projectile.End.X);
					writer.Put(projectile.End.Y);
					writer.Put(projectile.Width);
					writer.Put((byte)((projectile.IsFilled ? 1 : 0) | ((projectile.OutlineTint != null) ? 2 : 0) | (projectile.IsOutlined ? 4 : 0)));
					// Thickness is clamped to 1..255 after scaling by 20, so it always arrives as at
					// least 0.05. Fade is clamped to -1.27..1.27.
					writer.Put((byte)Math.Clamp((int)MathF.Round(projectile.Thickness * 20f), 1, 255));
					writer.Put((sbyte)Math.Clamp((int)MathF.Round(projectile.Fade * 100f), -127, 127));
					// Clamped to the ushort range; the cast drops any fraction.
					writer.Put((ushort)Math.Clamp(projectile.Brightness, 0f, 65535f));
					// RGB is written even without a tint, as white, because the reader always
					// consumes three bytes.
					Color value = projectile.OutlineTint ?? Color.White;
					writer.Put(value.R);
					writer.Put(value.G);
					writer.Put(value.B);
				}
			}
			this.Send(writer, reliable);
		}
		/// <summary>
		/// Effects are sent only while connected and either in a match or streaming lobby
		/// snapshots.
		/// </summary>
		private bool CanSendEffects() {
			return !this.IsEnded() && this.IsPending() && (this.IsInMatch() || this.spectating);
		}
		/// <summary>
		/// An empty effect name is not sent. The receiver replays the effect on its preview hero
		/// and aims it at the target.
		/// </summary>
		public void SendEffectAt(string effect, Vector2 start, Vector2 target) {
			if (!this.CanSendEffects()) {
				return;
			}
			if (string.IsNullOrEmpty(effect)) {
				return;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgEffect);
			writer.Put(effect);
			writer.Put(start.X);
			writer.Put(start.Y);
			writer.Put(target.X);
			writer.Put(target.Y);
			this.Send(writer, true);
		}
		/// <summary>
		/// Text is clipped to 48 characters; the reader accepts up to 64.
		/// </summary>
		public void SendBanner(string text, Color color) {
			if (!this.CanSendEffects()) {
				return;
			}
			if (string.IsNullOrEmpty(text)) {
				return;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgBanner);
			writer.Put((text.Length > 48) ? text.Substring(0, 48) : text);
			writer.Put(color.R);
			writer.Put(color.G);
			writer.Put(color.B);
			this.Send(writer, true);
		}
		public void SendBurst(Vector2 source, Vector2 destination) {
			if (!this.CanSendEffects()) {
				return;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgBurst);
			writer.Put(source.X);
			writer.Put(source.Y);
			writer.Put(destination.X);
			writer.Put(destination.Y);
			this.Send(writer, true);
		}
		public void SendForce(Vector2 direction) {
			if (!this.CanSendEffects()) {
				return;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgForce);
			writer.Put(direction.X);
			writer.Put(direction.Y);
			this.Send(writer, true);
		}
		/// <summary>
		/// Only during Running. A scale at or below 0.05 is sent as kind 1 with the duration,
		/// capped at 1.25, as its amount, at most once per 3 s. Any larger scale is sent as kind 0
		/// with 1 - scale, at most once per 0.5 s. For example, scale 0.3 over 5 s sends 0.7 and 3,
		/// and the receiver clamps that to a 0.6 slow for 3 s.
		/// </summary>
		public void SendShake(float scale, float duration) {
			if (this.State() != MatchState.Running || this.IsEnded() || duration <= 0f) {
				return;
			}
			bool slow = scale <= 0.05f;
			if (slow) {
				if (this.clock - this.lastSlowTime < 3.0) {
					return;
				}
				this.lastSlowTime = this.clock;
			} else {
				if (this.clock - this.lastShakeTime < 0.5) {
					return;
				}
				this.lastShakeTime = this.clock;
			}
			NetDataWriter writer = new NetDataWriter();
			writer.Put(MsgShake);
			writer.Put((byte)(slow ? 1 : 0));
			writer.Put(slow ? Math.Min(duration, 1.25f) : (1f - scale));
			writer.Put(Math.Min(duration, 3f));
			this.Send(writer, true);
		}
		/// <summary>
		/// Writes to the log file and to the in-game message log.
		/// </summary>
		private static void Log(string message) {
			FileLogger.WriteLogLine(message);
			PlayerSession.GetGame().AddLogMessage(message);
		}
		/// <summary>
		/// Returns y unchanged when font or pixel is missing; otherwise it returns the panel's
		/// bottom edge so callers can stack panels. Status precedence is ended, reconnecting, not
		/// connected, no state received, then the peer's role. The panel is the widest scaled line
		/// plus 24 px wide and starts 10 px left of x.
		/// </summary>
		public int DrawStatusPanel(SpriteBatch spriteBatch, SpriteFont font, Texture2D pixel, int x, int y) {
			if (font == null || pixel == null) {
				return y;
			}
			string title = StringTable.agR();
			string score = StringTable.agr() + this.FirstScore().ToString() + StringTable.agS() + this.SecondScore().ToString() + StringTable.DL() + (this.remote.HasSnapshot ? this.remote.Name : StringTable.agh());
			string status;
			var statusColor = new Color(200, 210, 235);
			if (this.IsEnded()) {
				status = (this.remote.HasBanner ? StringTable.agT() : StringTable.ags());
				statusColor = new Color(255, 215, 90);
			} else if (this.IsRunning()) {
				status = (this.IsHost() ? StringTable.agU() : StringTable.agt()) + PlayerSession.FormatTime(this.RemainingReconnectSeconds());
				statusColor = new Color(255, 190, 70);
			} else if (!this.IsPending()) {
				status = (this.IsHost() ? StringTable.agV() : StringTable.agu());
			} else if (!this.remote.HasSnapshot) {
				status = StringTable.agv();
			} else {
				string roleText;
				switch (this.remote.Role) {
				case PlayerRole.Secondary:
					roleText = StringTable.agW() + this.remote.Level.ToString();
					break;
				case PlayerRole.Primary:
					roleText = (this.remote.IsPublic ? (StringTable.agX() + this.remote.Level.ToString() + StringTable.cd()) : (StringTable.agw() + this.remote.Level.ToString() + StringTable.cd()));
					break;
				case PlayerRole.Tertiary:
					roleText = StringTable.agx();
					break;
				default:
					roleText = StringTable.agY() + this.remote.Level.ToString() + StringTable.cd();
					break;
				}
				// The rounds suffix switches on exactly 1.
				status = StringTable.agy() + roleText + StringTable.Ct() + this.remote.Rounds.ToString() + ((this.remote.Rounds == 1) ? StringTable.agz() : StringTable.agZ());
				if (this.remote.Role == PlayerRole.Primary && this.remote.IsPublic) {
					statusColor = new Color(140, 230, 140);
				}
			}
			string hint = StringTable.t();
			var hintColor = new Color(255, 215, 90);
			// A hint is shown only in the lobby while connected and not ended.
			if (!this.IsEnded() && this.IsPending() && !this.IsInMatch()) {
				bool restartPending = this.restartRequested || this.remote.HasPendingRequest;
				if (this.GetRole() == PlayerRole.Primary) {
					if (this.declined) {
						hint = StringTable.aHA();
					} else if (this.IsQueued()) {
						hint = ((this.remote.Role == PlayerRole.Secondary) ? StringTable.aHB() : StringTable.aHa());
					} else {
						hint = (restartPending ? StringTable.aHC() : StringTable.aHb());
					}
					if (this.IsQueued()) {
						hintColor = new Color(140, 230, 140);
					}
				} else if (this.GetRole() == PlayerRole.Secondary && this.remote.Role == PlayerRole.Primary) {
					hint = StringTable.aHc();
				}
			}
			Vector2 titleSize = font.MeasureString(title) * 0.66f;
			Vector2 scoreSize = font.MeasureString(score) * 0.86f;
			Vector2 statusSize = font.MeasureString(status) * 0.62f;
			Vector2 hintSize = (hint.Length > 0) ? (font.MeasureString(hint) * 0.62f) : Vector2.Zero;
			int width = (int)Math.Max(Math.Max(titleSize.X, scoreSize.X), Math.Max(statusSize.X, hintSize.X)) + 24;
			int height = (int)(titleSize.Y + scoreSize.Y + statusSize.Y + ((hint.Length > 0) ? (hintSize.Y + 2f) : 0f)) + 20;
			var panel = new Rectangle(x - 10, y, width, height);
			spriteBatch.Draw(pixel, panel, new Color(10, 16, 34) * 0.78f);
			spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), new Color(222, 90, 64) * 0.85f);
			float lineY = (float)(y + 7);
			PlayerSession.DrawShadowed(spriteBatch, font, title, new Vector2((float)x, lineY), new Color(255, 130, 110), 0.66f);
			lineY += titleSize.Y + 2f;
			PlayerSession.DrawShadowed(spriteBatch, font, score, new Vector2((float)x, lineY), Color.White, 0.86f);
			lineY += scoreSize.Y + 2f;
			PlayerSession.DrawShadowed(spriteBatch, font, status, new Vector2((float)x, lineY), statusColor, 0.62f);
			lineY += statusSize.Y + 2f;
			if (hint.Length > 0) {
				PlayerSession.DrawShadowed(spriteBatch, font, hint, new Vector2((float)x, lineY), hintColor, 0.62f);
			}
			return panel.Bottom;
		}
		/// <summary>
		/// Draws nothing outside a match.
		/// </summary>
		public void DrawCenterOverlay(SpriteBatch spriteBatch, SpriteFont font, Texture2D pixel, int width, int height) {
			if (!this.IsInMatch() || font == null || pixel == null) {
				return;
			}
			switch (this.State()) {
			case MatchState.Countdown: {
				// Shows one number per second, then text for the last second. A phaseTimer of 3.4
				// gives ceil(2.4) = 3, 1.2 gives 1, and anything at or below 1 shows the text
				// instead.
				int seconds = Math.Max(1, (int)Math.Ceiling((double)(this.phaseTimer - 1f)));
				string text = (this.phaseTimer > 1f) ? seconds.ToString() : StringTable.agn();
				PlayerSession.DrawCentered(spriteBatch, font, StringTable.aHD() + this.remote.Name, new Vector2(width / 2f, height * 0.24f), new Color(255, 215, 90), 1.3f);
				PlayerSession.DrawCentered(spriteBatch, font, text, new Vector2(width / 2f, height * 0.33f), new Color(255, 90, 70), 3.2f);
				break;
			}
			case MatchState.Running: {
				// The timer turns red at 15 seconds or less; its box is centred horizontally at a
				// fixed y of 118.
				int remaining = Math.Max(0, (int)Math.Ceiling((double)this.phaseTimer));
				string timer = StringTable.aHd() + (remaining / 60).ToString() + StringTable.ey() + (remaining % 60).ToString(StringTable.eZ());
				Vector2 size = font.MeasureString(timer);
				var box = new Rectangle((int)(width / 2f - size.X / 2f) - 14, 118, (int)size.X + 28, (int)size.Y + 10);
				spriteBatch.Draw(pixel, box, new Color(10, 16, 34) * 0.75f);
				spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), new Color(222, 90, 64) * 0.85f);
				PlayerSession.DrawCentered(spriteBatch, font, timer, new Vector2(width / 2f, (float)box.Center.Y), (remaining <= 15) ? new Color(255, 90, 70) : Color.White, 1f);
				// The bar fill is the hero's Charge over MaxCharge, clamped to 0..1 and scaled to
				// 340 px.
				if (this.Hero() != null && this.Hero().MaxCharge > 0L) {
					float fill = MathHelper.Clamp((float)this.Hero().Charge / (float)this.Hero().MaxCharge, 0f, 1f);
					var bar = new Rectangle(width / 2 - 170, box.Bottom + 8, 340, 14);
					spriteBatch.Draw(pixel, new Rectangle(bar.X - 2, bar.Y - 2, bar.Width + 4, bar.Height + 4), Color.Black * 0.7f);
					spriteBatch.Draw(pixel, bar, new Color(60, 20, 22));
					spriteBatch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)((float)bar.Width * fill), bar.Height), new Color(225, 60, 55));
					PlayerSession.DrawCentered(spriteBatch, font, this.remote.Name, new Vector2(width / 2f, (float)(bar.Bottom + 12)), new Color(255, 190, 180), 0.62f);
				}
				break;
			}
			case MatchState.Finished:
				// Dims the whole screen to a quarter-black under the result text.
				spriteBatch.Draw(pixel, new Rectangle(0, 0, width, height), Color.Black * 0.25f);
				PlayerSession.DrawCentered(spriteBatch, font, this.resultText, new Vector2(width / 2f, height * 0.32f), this.resultColor, 3.2f);
				PlayerSession.DrawCentered(spriteBatch, font, StringTable.aHE() + this.FirstScore().ToString() + StringTable.agS() + this.SecondScore().ToString() + StringTable.DL() + this.remote.Name, new Vector2(width / 2f, height * 0.32f + 84f), Color.White, 1.05f);
				if (this.lostLast) {
					PlayerSession.DrawCentered(spriteBatch, font, StringTable.aHe(), new Vector2(width / 2f, height * 0.32f + 122f), new Color(255, 120, 110), 0.85f);
				}
				break;
			}
		}
		/// <summary>
		/// Draws a 1 px offset black shadow first, then the text over it.
		/// </summary>
		private static void DrawShadowed(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, Color color, float scale) {
			spriteBatch.DrawString(font, text, position + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}
		/// <summary>
		/// Centres by the scaled measured size and shadows at 2 px.
		/// </summary>
		private static void DrawCentered(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 center, Color color, float scale) {
			Vector2 size = font.MeasureString(text) * scale;
			Vector2 position = center - size / 2f;
			spriteBatch.DrawString(font, text, position + new Vector2(2f, 2f), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
			spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
		}
		/// <summary>
		/// Waiting is the lobby; every other value counts as being in a match.
		/// </summary>
		public enum MatchState : int {
			Waiting = 0,
			Countdown = 1,
			Running = 2,
			Finished = 3
		}
	}
}
