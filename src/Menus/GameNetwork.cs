/*
 * Keeps one multiplayer game in step between a host and its clients, over either a direct
 * LiteNetLib socket (NetManager) or a relay PeerSession. Every packet starts with a type byte.
 * Senders fill a NetDataWriter and route it through Broadcast, SendToServer or a per-peer or
 * per-player send, and packets from both transports pass through HandlePacket into the
 * HandleMessage switch. For many actions the host decides: clients send request packets (15, 16,
 * 19, 104, 106), and the host checks them, applies them to GameSession and broadcasts a result
 * packet, while most other packets are applied locally and the host relays them to everyone but
 * the sender. On join the host pushes a snapshot of map, lobby and building state. Tick has to run
 * regularly, because it polls both transports, dispatches handlers, smooths remote hero positions
 * and flushes batched gold.
 */
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using EvvaBex.MapEditor;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using LiteNetLib;
using LiteNetLib.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Menus
{
	/// <summary>
	/// Implements LiteNetLib's INetEventListener, so NetManager calls the On* methods below from
	/// inside PollEvents, which Tick calls.
	/// </summary>
	public class GameNetwork : INetEventListener
	{
		/// <summary>
		/// Created by both constructors and polled and stopped in every mode, but only started in
		/// direct mode: on port 25565 for a host, or with no port before Connect for a client.
		/// </summary>
		private NetManager netManager;

		/// <summary>
		/// On a direct client this is the connection to the host and the target of SendToServer.
		/// OnPeerConnected also sets it on the host, where it ends up holding the most recently
		/// connected peer.
		/// </summary>
		private NetPeer serverPeer;

		/// <summary>
		/// Next id handed out by the host. ConnectAsync gives the host itself the current value (1
		/// on a fresh instance), so the first direct client gets 2, then 3, and so on.
		/// </summary>
		private int nextPlayerId = 1;

		/// <summary>
		/// Direct-mode map from a LiteNetLib peer to the player id assigned in OnPeerConnected.
		/// Disconnect cleanup, the object-hit handler and SendWorldStateTo use it to turn a peer
		/// into a player id or back.
		/// </summary>
		private Dictionary<NetPeer, int> peerIds = new Dictionary<NetPeer, int>();

		/// <summary>
		/// Ids of clients the host accepted, in both transport modes. ConnectedPlayerIds yields
		/// them after the local id, and OnPlayerLeft removes them.
		/// </summary>
		private readonly HashSet<int> connectedIds = new HashSet<int>();

		/// <summary>
		/// Reused by SendEntityStates on every send so that a new list is not allocated each time;
		/// it is cleared before each fill.
		/// </summary>
		private readonly List<KeyValuePair<int, Enemy>> entitySnapshot = new List<KeyValuePair<int, Enemy>>();

		/// <summary>
		/// Packet type bytes. HandleMessage and the send methods write the same numbers as literals
		/// rather than these names, so changing a value here must be matched in both places. Type 2
		/// (log text) has no constant.
		/// </summary>
		private const byte PacketTileIds = 3;

		private const byte PacketChunks = 4;

		private const byte PacketMove = 5;

		private const byte PacketObjectDamage = 6;

		private const byte PacketEntityFull = 7;

		private const byte PacketEntityStates = 8;

		private const byte PacketElementEffect = 9;

		private const byte PacketObjectSpeedChange = 10;

		private const byte PacketObjectTag = 11;

		private const byte PacketObjectRemoved = 12;

		private const byte PacketObjectRemoveRequest = 19;

		private const byte PacketBeam = 13;

		private const byte PacketEntityRemoved = 14;

		private const byte PacketEntityFullRequest = 15;

		private const byte PacketEntityRemoveRequest = 16;

		private const byte PacketItemSpawn = 99;

		private const byte PacketItemRemove = 100;

		private const byte PacketTileSwap = 101;

		private const byte PacketReservedA = 102;

		/// <summary>
		/// Type 103 carries the player id the host assigned. It is the first packet a newly
		/// accepted client receives, so LocalPlayer.Level is set before later packets compare ids
		/// against it.
		/// </summary>
		public const byte ClientAssigned = 103;

		private const byte PacketSpawnPoints = 17;

		private const byte PacketReservedB = 18;

		private const byte PacketObjectDeleteRequest = 104;

		private const byte PacketObjectDeleted = 105;

		private const byte PacketTileLink = 20;

		private const byte PacketTileChangeRequest = 106;

		private const byte PacketTileChanged = 107;

		private const byte PacketDecorations = 108;

		private const byte PacketMapEvent = 109;

		private const byte PacketHubMode = 110;

		private const byte PacketHeroRoster = 111;

		private const byte PacketWaveSettings = 112;

		private const byte PacketDifficulty = 113;

		private const byte PacketKillCount = 114;

		private const byte PacketWaveSpawn = 115;

		private const byte PacketTileIdsChunk = 116;

		private const byte PacketTimeSync = 117;

		private const byte PacketProjectileFire = 118;

		private const byte PacketTileFlags = 119;

		private const byte PacketObjectElement = 120;

		private const byte PacketObjectActive = 121;

		private const byte PacketObjectScale = 122;

		private const byte PacketObjectMessage = 123;

		private const byte PacketHeroClass = 124;

		private const byte PacketHeroState = 125;

		private const byte PacketHeroDied = 126;

		private const byte PacketItemDrop = 127;

		private const byte PacketObjectHit = 128;

		private const byte PacketInventory = 129;

		private const byte PacketHeroHeal = 130;

		private const byte PacketHeroStats = 131;

		private const byte PacketNamedEffect = 132;

		private const byte PacketEntityImpulse = 133;

		private const byte PacketObjectStatus = 134;

		private const byte PacketTileAttributes = 135;

		private const byte PacketGoldGain = 136;

		private const byte PacketPendingGold = 137;

		private const byte PacketHeroGoldChange = 138;

		private const byte PacketWorldEvent = 139;

		private const byte PacketPlayerStats = 140;

		private const byte PacketEntityUpdate = 141;

		private const byte PacketEntityRevive = 142;

		private const byte PacketHeroToggle = 143;

		private const byte PacketRosterRequest = 144;

		private const byte PacketObjectFullState = 145;

		private const byte PacketLavaTiles = 146;

		private const byte PacketFx = 147;

		private const byte PacketStatusText = 148;

		private const byte PacketPointEffect = 149;

		private const byte PacketObjectSetScale = 150;

		private const byte PacketLobbyFull = 151;

		private const byte PacketObjectLabel = 152;

		private const byte PacketEnhancement = 153;

		private const byte PacketSlotReleased = 154;

		/// <summary>
		/// Seconds of game time gathered since the last entity-state batch. SendEntityStates sends
		/// a batch once this reaches EntityStateInterval, which gives about 30 batches a second at
		/// 0.033 s.
		/// </summary>
		private double entityStateTimer;

		private const double EntityStateInterval = 0.033;

		/// <summary>
		/// One value per entity-state batch, shared by every packet of that batch. Being a ushort,
		/// it wraps from 65535 back to 0.
		/// </summary>
		private ushort entityStateSequence;

		/// <summary>
		/// Client side: sequence of the last accepted entity-state batch. hasEntityStateSequence
		/// below makes sure the very first batch is taken without comparison.
		/// </summary>
		private ushort lastEntityStateSequence;

		private bool hasEntityStateSequence;

		/// <summary>
		/// Becomes true once a full tile-id grid has arrived through packet 3 or through all chunks
		/// of packet 116. Nothing in this class sets it back to false.
		/// </summary>
		private bool isLoaded;

		/// <summary>
		/// Set to true when the chunk-cell packet (type 4) arrives. Nothing here clears it.
		/// </summary>
		private bool isPaused;

		/// <summary>
		/// Set to true when the decoration list (type 108) arrives.
		/// </summary>
		private bool isSyncing;

		private List<MapDecoration> decorations = new List<MapDecoration>();

		/// <summary>
		/// Raised when the last lava-tile chunk (type 146) arrives, and lowered by ClearDirty. It
		/// tells readers that GetSpawnPoints has a complete new list.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// Replaced both by spawn-point packets (17) and by lava-tile packets (146), which reset it
		/// on chunk 0 and then append the tile coordinates. Whichever arrives last decides the
		/// contents.
		/// </summary>
		private List<Point> spawnPoints = new List<Point>();

		/// <summary>
		/// Receives the style string carried by each lava-tile packet, and starts at the same
		/// default value the host falls back to when the map has no style.
		/// </summary>
		private string sessionName = StringTable.DefaultLavaStyle();

		/// <summary>
		/// Map the host serves to joiners, set through SetHostMap. Direct-peer senders do nothing
		/// without it, while relay senders fall back to GameSession's Grid.
		/// </summary>
		private TileMap hostMap;

		private ushort heroStateSequence;

		private Vector2 viewOffset = new Vector2(100f, 100f);

		/// <summary>
		/// Tile ids indexed [rows, columns], filled by packet 3 in one go or put together from 116
		/// chunks. It is public and also exposed through GetTileIds.
		/// </summary>
		public int[,] TileIds;

		/// <summary>
		/// Per-cell flag bytes from packet 119, with the same indexing as TileIds. Later chunks of
		/// matching size patch the array in place.
		/// </summary>
		public byte[,] TileFlags;

		/// <summary>
		/// Built by packet 4 as one 300 by 300 rectangle per received cell; null until that packet
		/// arrives.
		/// </summary>
		private Dictionary<Point, Rectangle> collisionRects;

		/// <summary>
		/// Last reported position per remote player. InterpolatePositions moves the matching
		/// HeroStates entry toward it on each Tick.
		/// </summary>
		private readonly Dictionary<int, Vector2> targetPositions = new Dictionary<int, Vector2>();

		/// <summary>
		/// Last accepted movement sequence per player id. Type 5 packets that are equal or older,
		/// with wrap-around, are dropped.
		/// </summary>
		private readonly Dictionary<int, ushort> moveSequences = new Dictionary<int, ushort>();

		/// <summary>
		/// Last accepted hero-state sequence per player id for type 125. Type 124 removes the entry
		/// when it recreates a hero, so the next state packet is accepted whatever its sequence.
		/// </summary>
		private readonly Dictionary<int, ushort> heroStateSequences = new Dictionary<int, ushort>();

		/// <summary>
		/// Remote players' hero actors keyed by player id, created or replaced by packets 124, 125
		/// and 129. The local player's id is always skipped.
		/// </summary>
		private Dictionary<int, HeroActor> heroesById = new Dictionary<int, HeroActor>();

		/// <summary>
		/// Client-only heroes built from host stats packets (131). They use actor id -1 and a
		/// forced highlight and are kept apart from heroesById.
		/// </summary>
		private Dictionary<int, HeroActor> pendingHeroes = new Dictionary<int, HeroActor>();

		public bool IsHost;

		private PeerSession peerSession;

		private bool useRelay;

		/// <summary>
		/// Log text shown to the user. Many handlers and senders append here, and GetLogLines
		/// returns the live list.
		/// </summary>
		private List<string> logLines = new List<string>();

		/// <summary>
		/// Tile-id chunks by chunk index. Each value is the chunk's start offset as an int followed
		/// by its tile ints, so (length - 4) / 4 gives its tile count.
		/// </summary>
		private Dictionary<int, byte[]> receivedTileChunks = new Dictionary<int, byte[]>();

		/// <summary>
		/// Tile-flag chunks by index. Each value begins with four ints (rows, columns, offset,
		/// count), which is why 16 bytes are subtracted when counting flags.
		/// </summary>
		private readonly Dictionary<int, byte[]> receivedFlagChunks = new Dictionary<int, byte[]>();

		/// <summary>
		/// These three fields name the tile transfer now in progress. A chunk with a different
		/// chunk count or size drops everything gathered so far and starts a new transfer.
		/// </summary>
		private int expectedTileChunks;

		private int tileRows;

		private int tileColumns;

		/// <summary>
		/// Delegates are kept in fields so that UnwireCallbacks can remove the exact instances that
		/// WireCallbacks added.
		/// </summary>
		private Action<string> logHandler;

		private Action<int> connectedHandler;

		private Action<int> peerLeftHandler;

		/// <summary>
		/// Packet types whose handler has already thrown. Each type is logged once per instance, so
		/// a packet that keeps failing does not flood the log.
		/// </summary>
		private readonly HashSet<byte> reportedFailures = new HashSet<byte>();

		/// <summary>
		/// TickCount64 value at the last interpolation; 0 means interpolation has not run yet.
		/// </summary>
		private long lastInterpolationTick;

		/// <summary>
		/// Smallest gap between movement packets when only the position changed, which caps them at
		/// 20 a second. A change in the moving or dashing flag skips this wait.
		/// </summary>
		private const long MoveSendIntervalMs = 50L;

		private long lastMoveSendTick;

		/// <summary>
		/// NaN makes the next SendHeroMovement call send no matter what, because any distance to
		/// NaN compares false. Both connect callbacks reset it so that a new peer gets a position
		/// at once.
		/// </summary>
		private Vector2 lastSentPosition = new Vector2(float.NaN, float.NaN);

		private bool lastSentMoving;

		private bool lastSentDashing;

		private ushort moveSequence;

		/// <summary>
		/// Gold amounts added per cell since the last flush. FlushPendingGold sends one packet per
		/// cell at most every 250 ms and then empties the map.
		/// </summary>
		private readonly Dictionary<Point, long> pendingGold = new Dictionary<Point, long>();

		private long lastGoldFlush;

		private const long GoldFlushIntervalMs = 250L;

		/// <summary>
		/// Yields the local player first and then every accepted client id, in set order.
		/// BroadcastPlayerStats copies this into a list, so the host always appears in the roster
		/// it sends.
		/// </summary>
		internal IEnumerable<int> ConnectedPlayerIds()
		{
			yield return GameSession.GetInstance().LocalPlayer.Level;
			foreach (int id in connectedIds)
			{
				yield return id;
			}
		}

		public bool GetIsLoaded()
		{
			return isLoaded;
		}

		private void SetIsLoaded(bool value)
		{
			isLoaded = value;
		}

		public bool GetIsPaused()
		{
			return isPaused;
		}

		private void SetIsPaused(bool value)
		{
			isPaused = value;
		}

		public bool GetIsSyncing()
		{
			return isSyncing;
		}

		private void SetIsSyncing(bool value)
		{
			isSyncing = value;
		}

		/// <summary>
		/// Returns the live list, so a caller's changes are seen here until the next type-108
		/// packet replaces it.
		/// </summary>
		public List<MapDecoration> GetDecorations()
		{
			return decorations;
		}

		private void SetDecorations(List<MapDecoration> value)
		{
			decorations = value;
		}

		public bool GetIsDirty()
		{
			return isDirty;
		}

		private void SetIsDirty(bool value)
		{
			isDirty = value;
		}

		public List<Point> GetSpawnPoints()
		{
			return spawnPoints;
		}

		private void SetSpawnPoints(List<Point> value)
		{
			spawnPoints = value;
		}

		public string GetSessionName()
		{
			return sessionName;
		}

		private void SetSessionName(string value)
		{
			sessionName = value;
		}

		/// <summary>
		/// Lowers the flag raised at the end of a lava-tile transfer once the caller has used the
		/// new list.
		/// </summary>
		public void ClearDirty()
		{
			SetIsDirty(false);
		}

		public Vector2 GetViewOffset()
		{
			return viewOffset;
		}

		private void SetViewOffset(Vector2 value)
		{
			viewOffset = value;
		}

		/// <summary>
		/// Per remote player: smoothed position and the latest moving and dashing flags.
		/// SetRemoteMove writes the flags and InterpolatePositions moves Pos, so the position lags
		/// the raw packets on purpose.
		/// </summary>
		public Dictionary<int, (Vector2 Pos, bool Moving, bool Dashing)> HeroStates { get; private set; } = new Dictionary<int, (Vector2 Pos, bool Moving, bool Dashing)>();

		public Dictionary<int, HeroActor> GetHeroesById()
		{
			return heroesById;
		}

		private void SetHeroesById(Dictionary<int, HeroActor> value)
		{
			heroesById = value;
		}

		public Dictionary<int, HeroActor> GetPendingHeroes()
		{
			return pendingHeroes;
		}

		private void SetPendingHeroes(Dictionary<int, HeroActor> value)
		{
			pendingHeroes = value;
		}

		public List<string> GetLogLines()
		{
			return logLines;
		}

		private void SetLogLines(List<string> value)
		{
			logLines = value;
		}

		public int[,] GetTileIds()
		{
			return TileIds;
		}

		public byte[,] GetTileFlags()
		{
			return TileFlags;
		}

		public Dictionary<Point, Rectangle> GetCollisionRects()
		{
			return collisionRects;
		}

		/// <summary>
		/// Relay mode builds and connects a PeerSession and wires its callbacks before the
		/// NetManager exists. Direct mode creates only the NetManager, which AutoRecycle sets to
		/// return packet readers to the pool once the receive event ends.
		/// </summary>
		public GameNetwork(bool isHost, bool relay = false)
		{
			IsHost = isHost;
			useRelay = relay;
			if (useRelay)
			{
				peerSession = new PeerSession();
				WireCallbacks();
				peerSession.Connect();
			}
			netManager = new NetManager(this) {
				AutoRecycle = true,
				IPv6Enabled = true
			};
		}

		/// <summary>
		/// Takes a PeerSession that already exists and wires it without calling Connect, so the
		/// caller owns its connection state.
		/// </summary>
		public GameNetwork(bool isHost, PeerSession session)
		{
			IsHost = isHost;
			useRelay = true;
			peerSession = session;
			WireCallbacks();
			netManager = new NetManager(this) {
				AutoRecycle = true,
				IPv6Enabled = true
			};
		}

		/// <summary>
		/// Both the log handler (Action&lt;string&gt;) and the join handler (Action&lt;int&gt;) go
		/// through AddConnectionListener. Which one PeerSession calls depends on the delegate type
		/// passed in.
		/// </summary>
		private void WireCallbacks()
		{
			logHandler = OnRelayLog;
			connectedHandler = OnRelayConnected;
			peerLeftHandler = OnRelayPeerLeft;
			peerSession.AddConnectionListener(logHandler);
			peerSession.AddConnectionListener(connectedHandler);
			peerSession.AddPeerLeftListener(peerLeftHandler);
		}

		public void UnwireCallbacks()
		{
			// Leaving the session also closes the direct socket and, for a direct host, removes the
			// port mapping that ConnectAsync asked for.
			netManager.Stop();
			// The mapping is only requested for a direct host, so only that case deletes it. The
			// task is discarded and not awaited.
			if (IsHost && !useRelay)
			{
				_ = PortForwarder.DeleteMappingAsync(25565);
			}
			// Removes the same delegate instances stored by WireCallbacks and then clears the
			// fields, so a second call does no removal.
			if (peerSession != null)
			{
				if (logHandler != null)
				{
					peerSession.RemoveConnectionListener(logHandler);
				}
				if (connectedHandler != null)
				{
					peerSession.RemoveConnectionListener(connectedHandler);
				}
				if (peerLeftHandler != null)
				{
					peerSession.RemovePeerLeftListener(peerLeftHandler);
				}
				logHandler = null;
				connectedHandler = null;
				peerLeftHandler = null;
			}
		}

		/// <summary>
		/// Called when a relay peer leaves and from direct disconnects on the host. Every side
		/// drops the id from connectedIds, but only a host outside a transition clears the player's
		/// stock and ready flag and then updates the lobby.
		/// </summary>
		private void OnPlayerLeft(int playerId)
		{
			connectedIds.Remove(playerId);
			if (!IsHost || GameSession.GetInstance().IsTransitionActive())
			{
				return;
			}
			GameSession.GetInstance().StockById.Remove(playerId);
			GameSession.GetInstance().FlagsById.Remove(playerId);
			// Before the start in an auto-play lobby that can spawn enemies, the host re-runs its
			// own ready check so that the departure can let the countdown go ahead; in every other
			// case the remaining players just receive the new roster.
			if (!GameSession.GetInstance().HasStartTime && GameSession.GetInstance().CanSpawnEnemies())
			{
				if (GameSession.GetInstance().isAutoPlay)
				{
					// TryGetValue leaves num false when the host has no entry, so a missing flag
					// counts as not ready.
					GameSession.GetInstance().FlagsById.TryGetValue(GameSession.GetInstance().LocalPlayer.Level, out var num);
					bool ready = num;
					GameSession.GetInstance().SetFlagAndCheck(GameSession.GetInstance().LocalPlayer.Level, ready);
				}
				else
				{
					BroadcastPlayerStats();
				}
			}
			else
			{
				BroadcastPlayerStats();
			}
		}

		/// <summary>
		/// Relay join handling. Every side resets the sent position so the newcomer soon gets a
		/// movement packet, and only the host goes on to admit the player or turn them away.
		/// </summary>
		private void OnRelayPeerConnected(int playerId)
		{
			lastSentPosition = new Vector2(float.NaN, float.NaN);
			if (!IsHost)
			{
				return;
			}
			// An auto-play lobby that can already spawn enemies is locked: the newcomer gets type
			// 151 (handled as lobby full) and is neither added nor given an id.
			if (GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().isAutoPlay)
			{
				logLines.Add(StringTable.LobbyLockedPrefix() + playerId + StringTable.LobbyLockedSuffix());
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)151);
				peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
			}
			else
			{
				logLines.Add(StringTable.PlayerJoinedPrefix() + playerId + StringTable.PlayerJoinedSuffix());
				// The id goes out before the snapshot, so the client's LocalPlayer.Level is set
				// before later packets test ids against it. Every packet here is sent reliable.
				connectedIds.Add(playerId);
				GameSession.GetInstance().ClaimCell(playerId);
				NetDataWriter netDataWriter2 = new NetDataWriter();
				netDataWriter2.Put((byte)103);
				netDataWriter2.Put(playerId);
				peerSession.TrySendPacket(playerId, netDataWriter2.Data, true);
				SendHubModeTo(playerId, GameSession.GetInstance().IsTransitionActive());
				SendTileIdsTo(playerId);
				SendTileFlagsTo(playerId);
				SendChunksTo(playerId);
				SendSpawnPointsTo(playerId, GameSession.GetInstance().Grid.GetSpawnPoints());
				SendDecorationsTo(playerId);
				SendLavaTilesTo(playerId);
				// Difficulty is only sent during a transition; the direct-mode join also requires
				// the quest preview to be shown.
				if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().Difficulty != null)
				{
					NetDataWriter netDataWriter3 = new NetDataWriter();
					netDataWriter3.Put((byte)113);
					netDataWriter3.Put((int)GameSession.GetInstance().Quest.GetSelectedDifficulty());
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Scale);
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Spacing);
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Opacity);
					netDataWriter3.Put(GameSession.GetInstance().GetActiveLevel());
					peerSession.TrySendPacket(playerId, netDataWriter3.Data, true);
				}
				// While a level is running, the joiner gets the current modifier stack as a roster
				// packet (111), followed by the score (114), so it can start the same level.
				if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().IsLevelActive)
				{
					ModifierStack modifierStack = GameSession.GetInstance().Encounter2?.CurrentStack;
					if (modifierStack != null)
					{
						NetDataWriter netDataWriter4 = new NetDataWriter();
						netDataWriter4.Put((byte)111);
						netDataWriter4.Put(GameSession.GetInstance().stage);
						netDataWriter4.Put(GameSession.GetInstance().ActionLimit);
						// The count is written before the entries, and a null list is sent as zero
						// entries. Case 111 reads exactly this order: level, index, count, then
						// the 13 fields of each modifier.
						int num = modifierStack.Modifiers?.Count ?? 0;
						netDataWriter4.Put(num);
						if (modifierStack.Modifiers != null)
						{
							foreach (Modifier item in modifierStack.Modifiers)
							{
								netDataWriter4.Put((int)item.Kind);
								netDataWriter4.Put(item.Label ?? StringTable.Empty());
								netDataWriter4.Put(item.Description ?? StringTable.Empty());
								netDataWriter4.Put(item.DamageMultiplier);
								netDataWriter4.Put(item.SpeedMultiplier);
								netDataWriter4.Put(item.RangeMultiplier);
								netDataWriter4.Put(item.ScaleMultiplier);
								netDataWriter4.Put(item.ExtraShots);
								netDataWriter4.Put(item.ExtraChains);
								netDataWriter4.Put(item.ExtraPierce);
								netDataWriter4.Put(item.Cooldown);
								netDataWriter4.Put(item.Homing);
								netDataWriter4.Put(item.Lifetime);
							}
						}
						peerSession.TrySendPacket(playerId, netDataWriter4.Data, true);
						NetDataWriter netDataWriter5 = new NetDataWriter();
						netDataWriter5.Put((byte)114);
						netDataWriter5.Put(GameSession.GetInstance().ScoreValue);
						peerSession.TrySendPacket(playerId, netDataWriter5.Data, true);
					}
				}
				// Buildings come last, and SendUpgradeBits ends with BroadcastPlayerStats, so
				// every player's roster updates with the newcomer in it.
				SendBuildingsTo(playerId);
				SendUpgradeBits(null, playerId);
			}
		}

		/// <summary>
		/// Sends one type-6 packet for each building with health, followed by a type-123 name
		/// packet when it has a display name. The logged count is every entry in BuildingsByCell,
		/// skipped ones included.
		/// </summary>
		private void SendBuildingsTo(int playerId)
		{
			foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
			{
				Building value = item.Value;
				if (value.HasHealth())
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)6);
					netDataWriter.Put(item.Key.X);
					netDataWriter.Put(item.Key.Y);
					netDataWriter.Put(value.Kind);
					netDataWriter.Put(value.Group);
					netDataWriter.Put(value.CurrentIndex);
					netDataWriter.Put(value.IsRunning());
					netDataWriter.Put(value.Cooldown());
					peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
					if (!string.IsNullOrEmpty(value.DisplayName))
					{
						NetDataWriter netDataWriter2 = new NetDataWriter();
						netDataWriter2.Put((byte)123);
						netDataWriter2.Put(item.Key.X);
						netDataWriter2.Put(item.Key.Y);
						netDataWriter2.Put(value.CurrentIndex);
						netDataWriter2.Put(value.DisplayName);
						peerSession.TrySendPacket(playerId, netDataWriter2.Data, true);
					}
				}
			}
			logLines.Add(StringTable.SentBuildingsPrefix() + GameSession.GetInstance().BuildingsByCell.Count + StringTable.SentBuildingsMiddle() + playerId + StringTable.Period());
		}

		private void SendHubModeTo(int playerId, bool hub)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)110);
			netDataWriter.Put(hub);
			peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
		}

		/// <summary>
		/// Streams the wall grid as type-116 chunks of up to 100 ints, in the order index / Height,
		/// index % Height. With Width 30 and Height 20 there are 600 cells in 6 chunks, and index
		/// 125 comes from Walls[6, 5]; the receiver treats Width as rows and Height as columns.
		/// </summary>
		private void SendTileIdsTo(int playerId)
		{
			TileMap map;
			if ((map = hostMap ?? GameSession.GetInstance()?.Grid) == null)
			{
				logLines.Add(StringTable.NoMapToSend());
				return;
			}
			if (map.Walls == null)
			{
				logLines.Add(StringTable.MapHasNoTiles());
				return;
			}
			int num = map.Width() * map.Height();
			// Ceiling division: 600 cells need (600 + 99) / 100 = 6 chunks, and 601 cells need 7,
			// the last holding one tile.
			int num2 = (num + 100 - 1) / 100;
			logLines.Add(StringTable.SendingTileChunksPrefix() + num2 + StringTable.SendingTileChunksMiddle() + map.Width() + StringTable.Times() + map.Height() + StringTable.SendingTileChunksSuffix());
			int num3 = 0;
			for (int i = 0; i < num2; i++)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)116);
				netDataWriter.Put(map.Width());
				netDataWriter.Put(map.Height());
				netDataWriter.Put(i);
				netDataWriter.Put(num2);
				// Each chunk carries its own start offset, so the receiver can put chunks in place
				// whatever order they arrive in.
				int num4 = Math.Min(100, num - num3);
				netDataWriter.Put(num4);
				netDataWriter.Put(num3);
				for (int j = 0; j < num4; j++)
				{
					int num5 = num3 + j;
					int num6 = num5 / map.Height();
					int num7 = num5 % map.Height();
					netDataWriter.Put(map.Walls[num6, num7]);
				}
				peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
				num3 += num4;
				// Blocks the caller for 5 ms after each chunk to space the sends; 6 chunks hold it
				// for about 30 ms.
				Thread.Sleep(5);
			}
			logLines.Add(StringTable.SentTileChunksPrefix() + num2 + StringTable.SentTileChunksMiddle() + playerId);
		}

		/// <summary>
		/// Sends only the keys of the map's DecorBounds. The receiver (case 4) rebuilds each
		/// rectangle from the cell coordinates alone.
		/// </summary>
		private void SendChunksTo(int playerId)
		{
			TileMap map;
			if ((map = hostMap ?? GameSession.GetInstance()?.Grid) == null)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)4);
			netDataWriter.Put(map.DecorBounds.Count);
			foreach (KeyValuePair<Point, Rectangle> item in map.DecorBounds)
			{
				netDataWriter.Put(item.Key.X);
				netDataWriter.Put(item.Key.Y);
			}
			peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
		}

		/// <summary>
		/// The count goes out as one byte, so at most 255 points are sent: a list of 300 sends its
		/// first 255 and drops the rest.
		/// </summary>
		private void SendSpawnPointsTo(int clientId, IReadOnlyList<Point> npcSpawns)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)17);
			netDataWriter.Put((byte)Math.Min(npcSpawns.Count, 255));
			for (int i = 0; i < npcSpawns.Count && i < 255; i++)
			{
				netDataWriter.Put(npcSpawns[i].X);
				netDataWriter.Put(npcSpawns[i].Y);
			}
			peerSession.TrySendPacket(clientId, netDataWriter.Data, true);
		}

		/// <summary>
		/// Sends every decoration in one type-108 packet in the field order case 108 reads. An
		/// empty list still goes out, with count 0.
		/// </summary>
		private void SendDecorationsTo(int playerId)
		{
			TileMap map;
			if ((map = hostMap ?? GameSession.GetInstance()?.Grid) == null || map.GetDecorations() == null)
			{
				return;
			}
			List<MapDecoration> decorationData = map.GetDecorations();
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)108);
			netDataWriter.Put(decorationData.Count);
			foreach (MapDecoration item in decorationData)
			{
				netDataWriter.Put(item.TileX);
				netDataWriter.Put(item.TileY);
				netDataWriter.Put(item.TextureKey);
				netDataWriter.Put(item.Scale);
				netDataWriter.Put(item.Rotation);
				netDataWriter.Put(item.IsOnWalkable);
			}
			peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
		}

		/// <summary>
		/// Sends the current map's lava tiles as type-146 chunks of 100 coordinate pairs. 250 tiles
		/// make 3 chunks of 100, 100 and 50; the receiver resets its list on chunk 0 and raises the
		/// dirty flag on the last one.
		/// </summary>
		private void SendLavaTilesTo(int playerId)
		{
			CustomMapData customMapData = GameSession.GetInstance()?.CurrentMap;
			if (customMapData?.LavaTiles == null || customMapData.LavaTiles.Count == 0)
			{
				return;
			}
			int count = customMapData.LavaTiles.Count;
			int num = (count + 100 - 1) / 100;
			int num2 = 0;
			for (int i = 0; i < num; i++)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)146);
				netDataWriter.Put(customMapData.LavaStyle ?? StringTable.DefaultLavaStyle());
				netDataWriter.Put(i);
				netDataWriter.Put(num);
				int num3 = Math.Min(100, count - num2);
				netDataWriter.Put(num3);
				for (int j = 0; j < num3; j++)
				{
					netDataWriter.Put(customMapData.LavaTiles[num2].X);
					netDataWriter.Put(customMapData.LavaTiles[num2].Y);
					num2++;
				}
				peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
				// Holds the caller for 2 ms after each chunk.
				Thread.Sleep(2);
			}
		}

		/// <summary>
		/// Direct-mode variant: all lava tiles in one packet marked chunk 0 of 1, so the receiver
		/// both resets and completes on it.
		/// </summary>
		private void SendLavaTilesTo(NetPeer peer)
		{
			CustomMapData customMapData = GameSession.GetInstance()?.CurrentMap;
			if (customMapData?.LavaTiles == null || customMapData.LavaTiles.Count == 0)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)146);
			netDataWriter.Put(customMapData.LavaStyle ?? StringTable.DefaultLavaStyle());
			netDataWriter.Put(0);
			netDataWriter.Put(1);
			netDataWriter.Put(customMapData.LavaTiles.Count);
			foreach (PointData lavaTile in customMapData.LavaTiles)
			{
				netDataWriter.Put(lavaTile.X);
				netDataWriter.Put(lavaTile.Y);
			}
			peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Host: claims the next player id, then either starts a relay session or launches a
		/// helper, asks for a port mapping and starts listening on 25565. Client: joins the relay
		/// session named by address, or connects directly. ResetRound runs first on every path.
		/// </summary>
		public async void ConnectAsync(string address = "0.0.0.0")
		{
			GameSession.GetInstance().ResetRound();
			if (IsHost)
			{
				GameSession.GetInstance().LocalPlayer.Level = nextPlayerId++;
				if (useRelay)
				{
					string text = StringTable.RelaySessionName();
					string text2 = (GameSession.GetInstance().IsTransitionActive() ? StringTable.VersusLabel() : StringTable.GetString6764());
					logLines.Add(StringTable.GetString6765() + text + StringTable.Separator() + text2);
					peerSession.StartSession(true, text, text2);
				}
				else
				{
					ProcessLauncher.LaunchWithCount(StringTable.GetString6766(), 25565);
					// A failed port mapping only adds a message; the listener is started afterward
					// anyway.
					if (!(await PortForwarder.CreateMappingAsync(25565, this)))
					{
						GameSession.GetInstance().Messages.Add(StringTable.GetString6767());
					}
					if (netManager.Start(25565))
					{
						GameSession.GetInstance().Messages.Add(StringTable.GetString6769());
					}
					else
					{
						GameSession.GetInstance().Messages.Add(StringTable.GetString6768());
					}
				}
				return;
			}
			if (useRelay)
			{
				peerSession.JoinSession(address);
				return;
			}
			netManager.Start();
			string text3 = address;
			int num = 25565;
			string[] array = address.Split(':');
			// A port is taken from the address only when there is exactly one colon and the part
			// after it is 1 to 65535. For host:7777 the port becomes 7777; an IPv6 literal holds
			// several colons and splits into more than two parts, so the whole string is used with
			// 25565.
			if (array.Length == 2 && int.TryParse(array[1], out var result) && result > 0 && result <= 65535)
			{
				text3 = array[0];
				num = result;
			}
			logLines.Add(StringTable.ConnectingPrefix() + text3 + StringTable.PortSeparator() + num);
			serverPeer = netManager.Connect(text3, num, StringTable.GetString6770());
			logLines.Add(StringTable.GetString6771() + text3 + StringTable.PortSeparator() + num);
		}

		/// <summary>
		/// Dispatches every received packet, so game-state changes from the network happen only
		/// inside this call. Direct events are polled first, then the relay queue is fully drained,
		/// and smoothing and the gold flush run last.
		/// </summary>
		public void Tick()
		{
			netManager.PollEvents();
			if (useRelay && peerSession != null)
			{
				peerSession.Update();
				while (peerSession.TryDequeuePacket(out var playerId, out var data))
				{
					NetDataReader dataReader = new NetDataReader(data);
					HandlePacket(playerId, dataReader);
				}
			}
			InterpolatePositions();
			FlushPendingGold();
		}

		/// <summary>
		/// Moves each known hero's position toward its target by a step that depends on elapsed
		/// time, so the approach speed does not depend on frame rate. A first call assumes one 60
		/// Hz frame.
		/// </summary>
		private void InterpolatePositions()
		{
			long num = Environment.TickCount64;
			float num2 = ((lastInterpolationTick == 0L) ? 0.016666668f : ((float)(num - lastInterpolationTick) / 1000f));
			lastInterpolationTick = num;
			if (num2 <= 0f || targetPositions.Count == 0)
			{
				return;
			}
			// The step is 1 - 0.75^(dt·60). At 60 fps dt·60 is 1 and a quarter of the gap closes
			// each frame; at 30 fps it is 2, closing 1 - 0.5625 = 0.4375, which matches two 60 fps
			// frames.
			float num3 = 1f - MathF.Pow(0.75f, num2 * 60f);
			foreach (KeyValuePair<int, Vector2> item in targetPositions)
			{
				// Only ids that already have a HeroStates entry move; SetRemoteMove creates that
				// entry on the first movement packet.
				if (HeroStates.TryGetValue(item.Key, out var value))
				{
					Vector2 value2 = item.Value;
					// A gap over 400 units (400² = 160000) snaps straight to the target instead of
					// gliding across the map.
					Vector2 vec = ((Vector2.DistanceSquared(value.Pos, value2) > 160000f) ? value2 : Vector2.Lerp(value.Pos, value2, num3));
					HeroStates[item.Key] = (vec, value.Moving, value.Dashing);
				}
			}
		}

		/// <summary>
		/// Direct-mode join. The host turns away players from a locked lobby, or assigns the next
		/// id and sends the same snapshot as the relay path, using reliable-ordered peer sends. On
		/// every side serverPeer is set to this peer afterward.
		/// </summary>
		public void OnPeerConnected(NetPeer peer)
		{
			lastSentPosition = new Vector2(float.NaN, float.NaN);
			if (IsHost)
			{
				// When the lobby is locked the peer gets type 151 and no id; it stays out of
				// peerIds, so its later disconnect has nothing to clean up.
				if (GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().isAutoPlay)
				{
					logLines.Add(StringTable.LobbyLocked());
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)151);
					peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
					return;
				}
				// A new id is taken for every accepted connection, so a player who reconnects gets
				// a new id rather than their old one.
				int num = nextPlayerId++;
				peerIds[peer] = num;
				connectedIds.Add(num);
				GameSession.GetInstance().ClaimCell(num);
				NetDataWriter netDataWriter2 = new NetDataWriter();
				netDataWriter2.Put((byte)103);
				netDataWriter2.Put(num);
				peer.Send(netDataWriter2, DeliveryMethod.ReliableOrdered);
				SendHubModeTo(peer, GameSession.GetInstance().IsTransitionActive());
				SendTileIdsTo(peer);
				SendTileFlagsTo(peer);
				SendChunksTo(peer);
				SendSpawnPointsTo(peer, GameSession.GetInstance().Grid.GetSpawnPoints());
				SendDecorationsTo(peer);
				SendLavaTilesTo(peer);
				// Unlike the relay join, difficulty here also requires a quest whose preview is
				// being shown.
				if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().Quest != null && GameSession.GetInstance().Quest.GetShowPreview() && GameSession.GetInstance().Difficulty != null)
				{
					NetDataWriter netDataWriter3 = new NetDataWriter();
					netDataWriter3.Put((byte)113);
					netDataWriter3.Put((int)GameSession.GetInstance().Quest.GetSelectedDifficulty());
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Scale);
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Spacing);
					netDataWriter3.Put(GameSession.GetInstance().Difficulty.Opacity);
					netDataWriter3.Put(GameSession.GetInstance().GetActiveLevel());
					peer.Send(netDataWriter3, DeliveryMethod.ReliableOrdered);
				}
				if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().IsLevelActive)
				{
					ModifierStack modifierStack = GameSession.GetInstance().Encounter2?.CurrentStack;
					if (modifierStack != null)
					{
						NetDataWriter netDataWriter4 = new NetDataWriter();
						netDataWriter4.Put((byte)111);
						netDataWriter4.Put(GameSession.GetInstance().stage);
						netDataWriter4.Put(GameSession.GetInstance().ActionLimit);
						int num2 = modifierStack.Modifiers?.Count ?? 0;
						netDataWriter4.Put(num2);
						if (modifierStack.Modifiers != null)
						{
							foreach (Modifier item in modifierStack.Modifiers)
							{
								netDataWriter4.Put((int)item.Kind);
								netDataWriter4.Put(item.Label ?? StringTable.Empty());
								netDataWriter4.Put(item.Description ?? StringTable.Empty());
								netDataWriter4.Put(item.DamageMultiplier);
								netDataWriter4.Put(item.SpeedMultiplier);
								netDataWriter4.Put(item.RangeMultiplier);
								netDataWriter4.Put(item.ScaleMultiplier);
								netDataWriter4.Put(item.ExtraShots);
								netDataWriter4.Put(item.ExtraChains);
								netDataWriter4.Put(item.ExtraPierce);
								netDataWriter4.Put(item.Cooldown);
								netDataWriter4.Put(item.Homing);
								netDataWriter4.Put(item.Lifetime);
							}
						}
						peer.Send(netDataWriter4, DeliveryMethod.ReliableOrdered);
						NetDataWriter netDataWriter5 = new NetDataWriter();
						netDataWriter5.Put((byte)114);
						netDataWriter5.Put(GameSession.GetInstance().ScoreValue);
						peer.Send(netDataWriter5, DeliveryMethod.ReliableOrdered);
					}
				}
				SendBuildingsTo(peer);
				// A null peer would make SendUpgradeBits use the relay; giving the peer keeps
				// these packets on the direct connection.
				SendUpgradeBits(peer, -1);
			}
			serverPeer = peer;
			logLines.Add(StringTable.PeerConnectedPrefix() + peer.ConnectionState);
		}

		/// <summary>
		/// Direct-peer version of the building snapshot, with the same packets and order as the
		/// relay version.
		/// </summary>
		private void SendBuildingsTo(NetPeer peer)
		{
			foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
			{
				Building value = item.Value;
				if (value.HasHealth())
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)6);
					netDataWriter.Put(item.Key.X);
					netDataWriter.Put(item.Key.Y);
					netDataWriter.Put(value.Kind);
					netDataWriter.Put(value.Group);
					netDataWriter.Put(value.CurrentIndex);
					netDataWriter.Put(value.IsRunning());
					netDataWriter.Put(value.Cooldown());
					peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
					if (!string.IsNullOrEmpty(value.DisplayName))
					{
						NetDataWriter netDataWriter2 = new NetDataWriter();
						netDataWriter2.Put((byte)123);
						netDataWriter2.Put(item.Key.X);
						netDataWriter2.Put(item.Key.Y);
						netDataWriter2.Put(value.CurrentIndex);
						netDataWriter2.Put(value.DisplayName);
						peer.Send(netDataWriter2, DeliveryMethod.ReliableOrdered);
					}
				}
			}
			logLines.Add(StringTable.SentToPeerPrefix() + GameSession.GetInstance().BuildingsByCell.Count + StringTable.SentBuildingsToPeerSuffix());
		}

		/// <summary>
		/// The host cleans up the leaving player by their assigned id and notifies the lobby. A
		/// client that loses the host connection clears all remote hero state. Any other peer is
		/// cleaned up both by its mapped id and by its LiteNetLib peer.Id.
		/// </summary>
		public void OnPeerDisconnected(NetPeer peer, DisconnectInfo info)
		{
			if (peer == null)
			{
				logLines.Add(StringTable.DisconnectedPeerNull());
				return;
			}
			if (IsHost)
			{
				if (peerIds.TryGetValue(peer, out var value))
				{
					HeroStates.Remove(value);
					targetPositions.Remove(value);
					moveSequences.Remove(value);
					// OnPlayerLeft runs only for peers that were given an id, so a peer turned
					// away from a locked lobby leaves no trace.
					OnPlayerLeft(value);
					Toasts.Show(StringTable.PlayerPrefix() + value + StringTable.PlayerLeftSuffix(), null, ToastKind.Warning, 6f, null);
				}
				peerIds.Remove(peer);
				return;
			}
			if (peer == serverPeer)
			{
				serverPeer = null;
				logLines.Add(StringTable.HostDisconnected());
				Toasts.Show(StringTable.DisconnectedTitle(), StringTable.DisconnectedMessage(), ToastKind.Error, 8f, null);
				HeroStates.Clear();
				targetPositions.Clear();
				moveSequences.Clear();
				return;
			}
			if (peerIds.TryGetValue(peer, out var value2))
			{
				HeroStates.Remove(value2);
				targetPositions.Remove(value2);
				moveSequences.Remove(value2);
			}
			HeroStates.Remove(peer.Id);
			targetPositions.Remove(peer.Id);
			moveSequences.Remove(peer.Id);
			peerIds.Remove(peer);
		}

		/// <summary>
		/// Accepts each incoming request as it is. Turning a player away from a full lobby happens
		/// after the connection, in OnPeerConnected, with packet 151.
		/// </summary>
		public void OnConnectionRequest(ConnectionRequest request)
		{
			logLines.Add(StringTable.ConnectionRequestPrefix() + request.RemoteEndPoint);
			request.Accept();
		}

		public void OnNetworkLatencyUpdate(NetPeer peer, int latency)
		{
		}

		public void OnNetworkReceiveUnconnected(IPEndPoint remoteEndPoint, NetPacketReader reader, UnconnectedMessageType messageType)
		{
		}

		public void OnNetworkError(IPEndPoint endPoint, SocketError socketError)
		{
			Console.WriteLine(StringTable.NetworkErrorPrefix() + socketError);
		}

		public void SendSpawnPointsTo(NetPeer peer, IReadOnlyList<Point> points)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)17);
			netDataWriter.Put((byte)Math.Min(points.Count, 255));
			for (int num = 0; num < points.Count && num < 255; num++)
			{
				netDataWriter.Put(points[num].X);
				netDataWriter.Put(points[num].Y);
			}
			peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Sends text as type 2 to the host, which logs it and relays it to the others, and also
		/// adds it to the local log straight away.
		/// </summary>
		public void BroadcastLog(string message)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)2);
			netDataWriter.Put(message);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			logLines.Add(message);
		}

		internal void SetHostMap(TileMap map)
		{
			hostMap = map;
		}

		/// <summary>
		/// Relay mode maps delivery to a reliable flag, where only Unreliable and Sequenced count
		/// as unreliable. Direct mode sends to every peer the NetManager has connected.
		/// </summary>
		private void Broadcast(NetDataWriter writer, DeliveryMethod method)
		{
			if (useRelay && peerSession != null)
			{
				bool reliable = method != DeliveryMethod.Unreliable && method != DeliveryMethod.Sequenced;
				peerSession.BroadcastPacket(writer.Data, reliable);
				return;
			}
			foreach (NetPeer item in netManager)
			{
				item.Send(writer, method);
			}
		}

		private void SendTo(NetPeer peer, NetDataWriter writer, DeliveryMethod method)
		{
			peer.Send(writer, method);
		}

		/// <summary>
		/// Only relay mode sends anything; in direct mode this call has no effect.
		/// </summary>
		private void SendToPlayer(int playerId, NetDataWriter writer, DeliveryMethod method)
		{
			if (useRelay && peerSession != null)
			{
				bool reliable = method != DeliveryMethod.Unreliable && method != DeliveryMethod.Sequenced;
				peerSession.TrySendPacket(playerId, writer.Data, reliable);
			}
		}

		/// <summary>
		/// In relay mode the host is addressed as player id 1, the id the host gives itself in
		/// ConnectAsync on a fresh instance.
		/// </summary>
		private void SendToServer(NetDataWriter writer, DeliveryMethod method)
		{
			if (useRelay && peerSession != null)
			{
				bool reliable = method != DeliveryMethod.Unreliable && method != DeliveryMethod.Sequenced;
				peerSession.TrySendPacket(1, writer.Data, reliable);
			}
			else
			{
				serverPeer?.Send(writer, method);
			}
		}

		private void SendToClients(NetDataWriter writer, DeliveryMethod method)
		{
			Broadcast(writer, method);
		}

		/// <summary>
		/// Forwards a received packet to everyone but its sender. The relay path copies the whole
		/// packet from its user-data start, type byte included. The direct path writes the type
		/// again and copies the bytes after it, so the copy does not depend on how far the reader
		/// has already read.
		/// </summary>
		private void Relay(byte type, NetDataReader reader, int senderId, NetPeer sender, bool reliable = true)
		{
			if (useRelay && peerSession != null)
			{
				peerSession.SendPacketOrBroadcast(senderId, reader.RawData.Skip(reader.UserDataOffset).ToArray(), reliable);
				return;
			}
			foreach (NetPeer item in netManager)
			{
				if (item != sender)
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put(type);
					netDataWriter.Put(reader.RawData, reader.UserDataOffset + 1, reader.UserDataSize - 1);
					item.Send(netDataWriter, reliable ? DeliveryMethod.ReliableOrdered : DeliveryMethod.Sequenced);
				}
			}
		}

		/// <summary>
		/// Direct packets use LiteNetLib's peer.Id as the sender id, not the player id assigned in
		/// OnPeerConnected. The peer itself is passed along so relays can leave the sender out.
		/// </summary>
		public void OnNetworkReceive(NetPeer peer, NetPacketReader reader, byte channel, DeliveryMethod method)
		{
			HandlePacket(peer.Id, reader, peer);
		}

		private void HandlePacket(int playerId, NetDataReader reader)
		{
			HandlePacket(playerId, reader, null);
		}

		/// <summary>
		/// Reads the type byte and dispatches. Any exception is caught, so a bad packet is dropped
		/// while effects already applied stay, and the first failure of each type is logged.
		/// </summary>
		private void HandlePacket(int playerId, NetDataReader reader, NetPeer peer)
		{
			byte action = reader.GetByte();
			try
			{
				HandleMessage(action, playerId, reader, peer);
			}
			catch (Exception ex)
			{
				if (reportedFailures.Add(action))
				{
					logLines.Add(StringTable.PacketFailedPrefix() + action + StringTable.PacketFailedMiddle() + ex.GetType().Name);
				}
			}
		}

		private void HandleMessage(byte type, int senderId, NetDataReader reader, NetPeer sender)
		{
			switch (type)
			{
			// Movement: player id, position, moving, dashing, sequence. The host forwards it
			// unreliably to everyone but the sender and applies it; a client applies it unless the
			// id is its own echo.
			case 5:
			{
				int key = reader.GetInt();
				float vecX = reader.GetFloat();
				float vecY = reader.GetFloat();
				bool moving = reader.GetBool();
				bool dashing = reader.GetBool();
				ushort sequence = reader.GetUShort();
				// The sequence check allows for wrap-around: with last 65535 and new 2, (short)(2
				// - 65535) is 3, so it is accepted; with last 10 and new 8 it is -2 and dropped.
				// Equal values are dropped too.
				if (moveSequences.TryGetValue(key, out var lastSequence) && (short)(sequence - lastSequence) <= 0)
				{
					break;
				}
				moveSequences[key] = sequence;
				if (IsHost)
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)5);
					netDataWriter.Put(key);
					netDataWriter.Put(vecX);
					netDataWriter.Put(vecY);
					netDataWriter.Put(moving);
					netDataWriter.Put(dashing);
					netDataWriter.Put(sequence);
					if (useRelay)
					{
						peerSession.SendPacketOrBroadcast(senderId, netDataWriter.Data, false);
					}
					else
					{
						foreach (NetPeer item in netManager)
						{
							if (item != sender)
							{
								item.Send(netDataWriter, DeliveryMethod.Sequenced);
							}
						}
					}
					SetRemoteMove(key, new Vector2(vecX, vecY), moving, dashing);
				}
				else
				{
					if (key == GameSession.GetInstance().LocalPlayer.Level)
					{
						break;
					}
					SetRemoteMove(key, new Vector2(vecX, vecY), moving, dashing);
				}
				break;
			}
			case 17:
			{
				// The count is one byte, matching the 255 cap on the sending side.
				int count = reader.GetByte();
				List<Point> list = new List<Point>(count);
				for (int i = 0; i < count; i++)
				{
					int x = reader.GetInt();
					int y = reader.GetInt();
					list.Add(new Point(x, y));
				}
				SetSpawnPoints(list);
				break;
			}
			case 13:
			{
				// Beam: applied on every receiver, then relayed by the host with the reader
				// already past the payload; Relay copies the whole packet anyway.
				Vector2 pos = new Vector2(reader.GetFloat(), reader.GetFloat());
				Vector2 aim = new Vector2(reader.GetFloat(), reader.GetFloat());
				long damage = reader.GetLong();
				GameSession.GetInstance().AddLane(pos, aim, damage);
				if (IsHost)
				{
					Relay(type, reader, senderId, sender);
				}
				break;
			}
			case 124:
			{
				int id = reader.GetInt();
				byte heroClass = reader.GetByte();
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				// Class announcements are ignored while CanSpawnEnemies is true, and no relay
				// follows in that case.
				if (GameSession.GetInstance().CanSpawnEnemies())
				{
					break;
				}
				if (id != GameSession.GetInstance().LocalPlayer.Level)
				{
					// Replaces the hero outright and forgets its state sequence, so the next
					// type-125 packet from that player is taken whatever its number.
					heroesById[id] = new HeroActor((HeroClass)heroClass, new Vector2(x, y), id);
					heroStateSequences.Remove(id);
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 125:
			{
				int id = reader.GetInt();
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				bool moving = reader.GetBool();
				int stance = reader.GetInt();
				bool attackActive = reader.GetBool();
				long mainHoldStartMs = reader.GetLong();
				long offHoldStartMs = reader.GetLong();
				long nameplateHoldStartMs = reader.GetLong();
				int timerValue = reader.GetInt();
				bool dead = reader.GetBool();
				// The class byte and ushort sequence at the end are optional: three or more
				// remaining bytes mean they are present. Without them the packet skips the
				// sequence check and uses 255 as an unknown-class marker.
				bool hasSequence = reader.AvailableBytes >= 3;
				byte classByte = (hasSequence ? reader.GetByte() : byte.MaxValue);
				ushort sequence = (hasSequence ? reader.GetUShort() : ((ushort)0));
				bool stale = false;
				if (hasSequence)
				{
					if (heroStateSequences.TryGetValue(id, out var lastSequence) && (short)(sequence - lastSequence) <= 0)
					{
						stale = true;
					}
					else
					{
						heroStateSequences[id] = sequence;
					}
				}
				if (id != GameSession.GetInstance().LocalPlayer.Level && !stale)
				{
					// An undefined class byte, including the 255 marker, falls back to HeroClass's
					// default value.
					HeroClass heroClass = (Enum.IsDefined(typeof(HeroClass), (int)classByte) ? ((HeroClass)classByte) : default(HeroClass));
					// A hero is created when missing, and replaced when a known class differs from
					// its current one. The replacement keeps the old hero's level, points, upgrade
					// names and equipment through copies of the lists.
					if (!heroesById.TryGetValue(id, out var hero) || (hasSequence && classByte != byte.MaxValue && hero.GetHeroClass() != heroClass))
					{
						HeroActor replacement = new HeroActor(heroClass, new Vector2(x, y), id);
						if (hero != null)
						{
							replacement.SetLoadout(hero.Level, hero.UpgradePoints, new List<string>(hero.UpgradeNames), new List<ItemDefinition>(hero.Equipment));
						}
						hero = replacement;
						heroesById[id] = hero;
					}
					hero.ApplyState(new Vector2(x, y), moving, stance, attackActive, mainHoldStartMs, offHoldStartMs, nameplateHoldStartMs, timerValue, dead);
				}
				// The host relays hero state unreliably, and does so even when the packet was
				// stale here.
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, false);
				}
				break;
			}
			case 126:
			{
				int id = reader.GetInt();
				if (id != GameSession.GetInstance().LocalPlayer.Level && heroesById.TryGetValue(id, out var hero))
				{
					hero.IsDead = true;
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 127:
			{
				int key = reader.GetInt();
				long amount = reader.GetLong();
				// Host only: applies the reported damage to the named enemy. Clients and unknown
				// enemy ids stop here without a relay.
				if (!IsHost || !GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
				{
					break;
				}
				// ProcCounter is set from the sender's equipped trait-108 count only for this one
				// hit, and the finally block clears it even if TakeHit throws. The sender's hero
				// is looked up by senderId.
				TraitUtility.ProcCounter = (heroesById.TryGetValue(senderId, out var hero) ? TraitUtility.CountTrait(hero.Equipment, (ItemTrait)108) : 0);
				try
				{
					enemy.TakeHit(amount, ElementType.None, null, false, null, 1f, false, null, false);
				}
				finally
				{
					TraitUtility.ProcCounter = 0;
				}
				break;
			}
			// Building hit, host only: the cell's building takes damage. For an auto-team building
			// the host first needs CanAct, and then schedules a burst scaled by the distance to
			// the sender's hero if that hero is alive.
			case 128:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				long xp = reader.GetLong();
				if (!IsHost || !GameSession.GetInstance().BuildingsByCell.TryGetValue(new Point(x, y), out var building))
				{
					break;
				}
				if (AutoBuilder.IsAutoTeam(building.Group))
				{
					// When CanAct is false the whole packet is ignored, damage included.
					if (!GameSession.GetInstance().CanAct())
					{
						break;
					}
					GameSession.GetInstance().ResetMenuAlpha();
					// In direct mode the assigned player id is taken from peerIds; in relay mode
					// senderId already is the player id.
					int key = ((sender != null && peerIds.TryGetValue(sender, out var peerId)) ? peerId : senderId);
					if (heroesById.TryGetValue(key, out var hero) && hero != null && !hero.IsDead)
					{
						building.ScheduleBurst(Vector2.Distance(building.GetCenter(), hero.Position));
					}
				}
				building.TakeDamage(xp, null);
				break;
			}
			case 132:
			{
				int id = reader.GetInt();
				string key = reader.GetString();
				Vector2 pos = new Vector2(reader.GetFloat(), reader.GetFloat());
				Vector2 aimVector = new Vector2(reader.GetFloat(), reader.GetFloat());
				if (id != GameSession.GetInstance().LocalPlayer.Level)
				{
					Caster.PlaySpellEffect(key, id, pos, aimVector);
					if (heroesById.TryGetValue(id, out var hero))
					{
						hero.SetAimTarget(aimVector);
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			// Entity impulse, host only. The action byte picks the effect, x, y and l supply its
			// values, and unknown actions do nothing.
			case 133:
			{
				int id = reader.GetInt();
				byte action = reader.GetByte();
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				long l = reader.GetLong();
				if (!IsHost || !GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(id, out var enemy))
				{
					break;
				}
				switch (action)
				{
				case 0:
					enemy.ApplyChill(x, y);
					break;
				case 1:
					enemy.ApplyBurn(x, l, (Caster)null, senderId);
					break;
				case 2:
					enemy.ApplyPoison(x, l);
					break;
				case 3:
					enemy.isAmplified = true;
					break;
				case 4:
					enemy.ExtendEvade(x);
					break;
				case 5:
					enemy.isDoubled = true;
					break;
				case 6:
					// The long value is divided by 1000 before use, so 250 becomes 0.25.
					enemy.ApplyKnockback(new Vector2(x, y), (float)l / 1000f);
					break;
				case 7:
					enemy.Nudge(new Vector2(x, y));
					break;
				case 8:
					enemy.AddStacks((int)l);
					break;
				}
				break;
			}
			case 136:
			{
				int id = reader.GetInt();
				long amount = reader.GetLong();
				if (id != GameSession.GetInstance().LocalPlayer.Level)
				{
					break;
				}
				GameSession.GetInstance().player?.AbsorbDamage(amount);
				break;
			}
			// Host stats view on clients only; the host ignores it after reading the fields. Such
			// heroes get actor id -1 and a forced highlight and are kept in pendingHeroes, away
			// from the remote-player map.
			case 131:
			{
				int id = reader.GetInt();
				byte heroClass = reader.GetByte();
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				bool moving = reader.GetBool();
				int stance = reader.GetInt();
				bool attackActive = reader.GetBool();
				long mainHoldStartMs = reader.GetLong();
				long offHoldStartMs = reader.GetLong();
				int timerValue = reader.GetInt();
				bool dead = reader.GetBool();
				if (IsHost)
				{
					break;
				}
				if (!pendingHeroes.TryGetValue(id, out var hero))
				{
					hero = new HeroActor((HeroClass)heroClass, new Vector2(x, y), -1)
					{
						ForceHighlight = true
					};
					pendingHeroes[id] = hero;
				}
				hero.ApplyState(new Vector2(x, y), moving, stance, attackActive, mainHoldStartMs, offHoldStartMs, 0L, timerValue, dead);
				break;
			}
			case 130:
			{
				int id = reader.GetInt();
				long amount = reader.GetLong();
				if (id != GameSession.GetInstance().LocalPlayer.Level)
				{
					break;
				}
				GameSession.GetInstance().player?.TakeDamage(amount, null, null);
				break;
			}
			case 142:
			{
				int owner = reader.GetInt();
				int target = reader.GetInt();
				long amount = reader.GetLong();
				// Damages the local player only when they are the target and AreAllies says owner
				// and target are not allies. The host relays it whether or not it applied.
				if (target == GameSession.GetInstance().LocalPlayer.Level && !AutoBuilder.AreAllies(owner, target))
				{
					GameSession.GetInstance().player?.TakeDamage(amount, null, null);
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 143:
			{
				int id = reader.GetInt();
				float vecX = reader.GetFloat();
				float vecY = reader.GetFloat();
				bool active = reader.GetBool();
				if (id != GameSession.GetInstance().LocalPlayer.Level && heroesById.TryGetValue(id, out var hero))
				{
					hero.LaunchProjectile(new Vector2(vecX, vecY), active);
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			// Inventory: level, threshold, perk strings, then item records laid out as
			// SendInventory writes them. A remote hero gets the whole loadout at once.
			case 129:
			{
				int id = reader.GetInt();
				int level = reader.GetInt();
				int threshold = reader.GetInt();
				int perkCount = reader.GetInt();
				// The capacity is clamped to the bytes left, so a huge count cannot reserve a huge
				// list. The loop still runs count times and throws once data runs out, which
				// HandlePacket catches.
				List<string> perks = new List<string>(Math.Clamp(perkCount, 0, reader.AvailableBytes));
				for (int i = 0; i < perkCount; i++)
				{
					perks.Add(reader.GetString());
				}
				int itemCount = reader.GetInt();
				List<ItemDefinition> items = new List<ItemDefinition>(Math.Clamp(itemCount, 0, reader.AvailableBytes));
				for (int j = 0; j < itemCount; j++)
				{
					int itemId = reader.GetInt();
					string name = GameSession.StripNonPrintable(reader.GetString());
					rarity itemRarity = (rarity)reader.GetInt();
					double weight = reader.GetDouble();
					float value = reader.GetFloat();
					int maxStack = reader.GetInt();
					int durability = reader.GetInt();
					float minDamage = reader.GetFloat();
					float maxDamage = reader.GetFloat();
					float range = reader.GetFloat();
					float speed = reader.GetFloat();
					int iconIndex = reader.GetInt();
					string tooltip = reader.GetString();
					ItemTrait trait = (ItemTrait)reader.GetByte();
					int rank = reader.GetInt();
					ItemGrade grade = ItemDefinition.GradeFromByte(reader.GetByte());
					List<Texture2D> icons = GameSession.GetInstance().textures.GetTextureList();
					// The icon index selects a loaded texture, and an index out of range leaves
					// the item with no texture. The same index is also stored in Charges.
					Texture2D texture = ((iconIndex >= 0 && iconIndex < icons.Count) ? icons[iconIndex] : null);
					ItemDefinition item = new ItemDefinition(itemId, name, itemRarity, weight, texture, value, maxStack, durability, minDamage, 0, 5f, null, null, null, maxDamage, range, speed);
					item.Charges = iconIndex;
					item.Tooltip = string.IsNullOrEmpty(tooltip) ? null : tooltip;
					item.Traits = TraitUtility.ValidateTrait(trait, itemRarity);
					item.Rank = rank;
					item.Effect = grade;
					items.Add(item);
				}
				if (id != GameSession.GetInstance().LocalPlayer.Level)
				{
					// An inventory for an unknown player creates a Tank hero at the origin to hold
					// it; a later state or class packet can replace it.
					if (!heroesById.TryGetValue(id, out var hero))
					{
						hero = new HeroActor(HeroClass.Tank, Vector2.Zero, id);
						heroesById[id] = hero;
					}
					hero.SetLoadout(level, threshold, perks, items);
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 6:
			{
				Point point = new Point(reader.GetInt(), reader.GetInt());
				string typeKey = reader.GetString();
				int owner = reader.GetInt();
				int id = reader.GetInt();
				bool open = reader.GetBool();
				float resetTimer = reader.GetFloat();
				GameSession.GetInstance().AddTower(point, typeKey, owner, id, open, resetTimer);
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 11:
			{
				// The cell coordinates are read only to move past them; the building is found by
				// its CurrentIndex instead.
				new Point(reader.GetInt(), reader.GetInt());
				string key = reader.GetString();
				int id = reader.GetInt();
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building.CurrentIndex != id)
					{
						continue;
					}
					// A null key ends the search without an upgrade. Any key that matches none of
					// the names also does nothing, but still ends the search.
					if (key == null)
					{
						break;
					}
					if (key == StringTable.CooldownKey())
					{
						building.UpgradeSpeed(true, false);
					}
					else if (key == StringTable.TierKey())
					{
						building.TryRunAction(true, true);
					}
					else if (key == StringTable.RangeKey())
					{
						building.UpgradeRange(true, false);
					}
					else if (key == StringTable.DamageKey())
					{
						building.UpgradeDamage(true);
					}
					else if (key == StringTable.HealthKey())
					{
						building.UpgradeFirepower(true, false);
					}
					else if (key == StringTable.ArmorKey())
					{
						building.UpgradeArmor(true, false);
					}
					else if (key == StringTable.BonusKey())
					{
						building.UpgradeYield(true);
					}
					break;
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			// Delete request, host only. Core (compared without case), spawn and gate kinds are
			// never removed, and type 105 goes to clients only when a building was actually
			// removed.
			case 104:
			{
				if (!IsHost)
				{
					break;
				}
				int x = reader.GetInt();
				int y = reader.GetInt();
				int oldType = reader.GetInt();
				Point point = new Point(x, y);
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building) && !string.Equals(building.Kind, StringTable.CoreTypeKey(), StringComparison.OrdinalIgnoreCase) && !(building.Kind == StringTable.SpawnTypeKey()) && !(building.Kind == StringTable.GateTypeKey()))
				{
					GameSession.GetInstance().BuildingsByCell.Remove(point);
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)105);
					netDataWriter.Put(x);
					netDataWriter.Put(y);
					netDataWriter.Put(oldType);
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
				break;
			}
			case 105:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				// The trailing int is read only to move past it; the handler does not use it.
				reader.GetInt();
				Point point = new Point(x, y);
				if (!GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					break;
				}
				GameSession.GetInstance().BuildingsByCell.Remove(point);
				// If the removed building was the pending selection, the selection is cleared so
				// it does not point at a building that is gone.
				if (ReferenceEquals(GameSession.GetInstance().GetPendingEntity(), building))
				{
					GameSession.GetInstance().SetPendingEntity(null);
				}
				break;
			}
			case 106:
			{
				if (!IsHost)
				{
					break;
				}
				int fromX = reader.GetInt();
				int fromY = reader.GetInt();
				int toX = reader.GetInt();
				int toY = reader.GetInt();
				int seed = reader.GetInt();
				Point from = new Point(fromX, fromY);
				Point to = new Point(toX, toY);
				// The host sends type 107 to clients only when its own TryMoveUnit succeeds, so
				// rejected moves never reach other players.
				if (!GameSession.GetInstance().TryMoveUnit(from, to, seed))
				{
					break;
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)107);
				netDataWriter.Put(fromX);
				netDataWriter.Put(fromY);
				netDataWriter.Put(toX);
				netDataWriter.Put(toY);
				netDataWriter.Put(seed);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				break;
			}
			case 107:
			{
				int fromX = reader.GetInt();
				int fromY = reader.GetInt();
				int toX = reader.GetInt();
				int toY = reader.GetInt();
				int seed = reader.GetInt();
				Point from = new Point(fromX, fromY);
				Point to = new Point(toX, toY);
				// Clients replay the host's accepted move with the same seed.
				GameSession.GetInstance().TryMoveUnit(from, to, seed);
				break;
			}
			case 7:
			{
				int spawnerId = reader.GetInt();
				Vector2 position = new Vector2(reader.GetFloat(), reader.GetFloat());
				long damage = reader.GetLong();
				int hits = reader.GetInt();
				long status = reader.GetLong();
				int width = reader.GetInt();
				int height = reader.GetInt();
				int ownerId = reader.GetInt();
				int entityId = reader.GetInt();
				float rotation = reader.GetFloat();
				bool pierces = reader.GetBool();
				long extraDot = reader.GetLong();
				bool hasSound = reader.GetBool();
				int size = reader.GetInt();
				int snareTiles = reader.GetInt();
				bool isSummoned = reader.GetBool();
				int level = reader.GetInt();
				int modifier = reader.GetInt();
				int xpGain = reader.GetInt();
				GameSession.GetInstance().SpawnEnemy(spawnerId, position, damage, hits, status, width, height, ownerId, entityId, rotation, pierces, extraDot, hasSound, size, snareTiles, isSummoned, level, modifier, xpGain);
				break;
			}
			// Spawn request from a client: the host spawns the enemy and sends it back out as type
			// 7 with identical fields, so every machine creates it with the same entity id.
			case 15:
			{
				if (!IsHost)
				{
					break;
				}
				int spawnerId = reader.GetInt();
				Vector2 position = new Vector2(reader.GetFloat(), reader.GetFloat());
				long damage = reader.GetLong();
				int hits = reader.GetInt();
				long status = reader.GetLong();
				int width = reader.GetInt();
				int height = reader.GetInt();
				int ownerId = reader.GetInt();
				int entityId = reader.GetInt();
				float rotation = reader.GetFloat();
				bool pierces = reader.GetBool();
				long extraDot = reader.GetLong();
				bool hasSound = reader.GetBool();
				int size = reader.GetInt();
				int snareTiles = reader.GetInt();
				bool isSummoned = reader.GetBool();
				int level = reader.GetInt();
				int modifier = reader.GetInt();
				int xpGain = reader.GetInt();
				GameSession.GetInstance().SpawnEnemy(spawnerId, position, damage, hits, status, width, height, ownerId, entityId, rotation, pierces, extraDot, hasSound, size, snareTiles, isSummoned, level, modifier, xpGain);
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)7);
				netDataWriter.Put(spawnerId);
				netDataWriter.Put(position.X);
				netDataWriter.Put(position.Y);
				netDataWriter.Put(damage);
				netDataWriter.Put(hits);
				netDataWriter.Put(status);
				netDataWriter.Put(width);
				netDataWriter.Put(height);
				netDataWriter.Put(ownerId);
				netDataWriter.Put(entityId);
				netDataWriter.Put(rotation);
				netDataWriter.Put(pierces);
				netDataWriter.Put(extraDot);
				netDataWriter.Put(hasSound);
				netDataWriter.Put(size);
				netDataWriter.Put(snareTiles);
				netDataWriter.Put(isSummoned);
				netDataWriter.Put(level);
				netDataWriter.Put(modifier);
				netDataWriter.Put(xpGain);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				break;
			}
			case 19:
			{
				if (!IsHost)
				{
					break;
				}
				int x = reader.GetInt();
				int y = reader.GetInt();
				Point key = new Point(x, y);
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(key, out var building))
				{
					building.MaxHealth(0L);
					GameSession.GetInstance().BuildingsByCell.Remove(key);
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)12);
				netDataWriter.Put(x);
				netDataWriter.Put(y);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				break;
			}
			case 8:
			{
				// Batches older than the last one are dropped, but equal sequences are accepted,
				// because one batch is split into several packets of 24 that all carry the same
				// number.
				ushort sequence = reader.GetUShort();
				if (hasEntityStateSequence && (short)(sequence - lastEntityStateSequence) < 0)
				{
					break;
				}
				lastEntityStateSequence = sequence;
				hasEntityStateSequence = true;
				int count = reader.GetInt();
				for (int i = 0; i < count; i++)
				{
					int key = reader.GetInt();
					Vector2 pos = new Vector2(reader.GetFloat(), reader.GetFloat());
					long health = reader.GetLong();
					long status = reader.GetLong();
					long damage = reader.GetLong();
					int hits = reader.GetInt();
					// An entity the host reports as not alive is killed here if it is still alive,
					// reported as removed and despawned; ids unknown to this client are skipped.
					if (!reader.GetBool())
					{
						if (GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var removed))
						{
							if (removed.IsAlive())
							{
								removed.set_Health(0L);
								removed.Disable();
							}
							GameSession.GetInstance().OnEnemyRemoved(removed);
						}
						GameSession.GetInstance().ActiveLevel.DespawnEnemy(key);
						continue;
					}
					if (!GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
					{
						continue;
					}
					enemy.SetPosition(pos);
					enemy.set_Health(health);
					enemy.Shield = status;
					enemy.BaseDamage = damage;
					enemy.Hits = hits;
					// Every accepted state also clears HitWall on the enemy.
					enemy.HitWall = false;
				}
				break;
			}
			case 10:
			{
				Point point = new Point(reader.GetInt(), reader.GetInt());
				long change = reader.GetLong();
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					building.TakeDamage(change);
				}
				// The trailing int is read only to move past it.
				reader.GetInt();
				break;
			}
			case 12:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				Point point = new Point(x, y);
				if (!GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					break;
				}
				// Setting MaxHealth to 0 before removal applies to this client too, so a removed
				// building leaves the same state as on the host.
				building.MaxHealth(0L);
				GameSession.GetInstance().BuildingsByCell.Remove(point);
				break;
			}
			case 121:
			{
				Point key = new Point(reader.GetInt(), reader.GetInt());
				bool open = reader.GetBool();
				GameSession.GetInstance().ClearCell(key, open);
				break;
			}
			case 122:
			{
				int id = reader.GetInt();
				float scale = reader.GetFloat();
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building != null && building.CurrentIndex == id)
					{
						// Scale has a floor of 0.05, so a zero or negative value cannot shrink a
						// building away.
						building.Scale2 = Math.Max(0.05f, scale);
						break;
					}
				}
				break;
			}
			case 117:
			{
				int id = reader.GetInt();
				long timer = reader.GetLong();
				// Only clients apply this; the host reads the fields and stops. The timer is
				// passed to Heal on the first building with the matching CurrentIndex.
				if (IsHost)
				{
					break;
				}
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building.CurrentIndex == id)
					{
						building.Heal(timer);
						break;
					}
				}
				break;
			}
			case 139:
			{
				int key = reader.GetInt();
				byte kind = reader.GetByte();
				int value = reader.GetInt();
				// Only the host acts on this. Kind 0 stores a value and kind 1 sets a flag from a
				// non-zero int; any other kind does nothing.
				if (!IsHost)
				{
					break;
				}
				if (kind == 0)
				{
					GameSession.GetInstance().StoreCellValue(key, value);
				}
				else if (kind == 1)
				{
					GameSession.GetInstance().SetFlagAndCheck(key, value != 0);
				}
				break;
			}
			// Sent by a host whose lobby is locked. The client shows a message and resets its
			// game.
			case 151:
				GameSession.GetInstance().Messages.Add(StringTable.LobbyFullMessage());
				GameSession.GetInstance().MessageTimes.Add(0f);
				GameSession.GetInstance().ResetGame();
				break;
			// Roster request: the host sends the full world state to the player id written in the
			// packet, which may differ from the sender id.
			case 144:
			{
				int playerId = reader.GetInt();
				if (IsHost)
				{
					SendWorldStateTo(playerId);
				}
				break;
			}
			// Full building state, read in the order SendWorldStateTo writes it. Missing or null
			// buildings are skipped after the whole packet is read.
			case 145:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				int level = reader.GetInt();
				int element = reader.GetInt();
				int aura = reader.GetInt();
				int shots = reader.GetInt();
				long maxHealth = reader.GetLong();
				long health = reader.GetLong();
				long armor = reader.GetLong();
				long damage = reader.GetLong();
				float block = reader.GetFloat();
				float slow = reader.GetFloat();
				float speedScale = reader.GetFloat();
				long stasisTimer = reader.GetLong();
				string portalId = reader.GetString();
				int instanceCount = reader.GetInt();
				if (!GameSession.GetInstance().BuildingsByCell.TryGetValue(new Point(x, y), out var building) || building == null)
				{
					break;
				}
				building.Level2 = level;
				building.PrimaryElement((ElementType)element);
				building.SecondaryElement((ElementType)aura);
				building.SetShotCount(shots);
				building.Health(maxHealth);
				building.Experience(armor);
				building.Regen(damage);
				building.Speed(block);
				building.AttackRange(slow);
				building.Scale2 = speedScale;
				building.MaxHealth(health);
				building.NextActionTick(stasisTimer);
				// An empty type string leaves the existing MergedFromType in place instead of
				// clearing it.
				if (!string.IsNullOrEmpty(portalId))
				{
					building.MergedFromType = portalId;
				}
				// The stack count has a floor of 1.
				building.Stacks(Math.Max(1, instanceCount));
				break;
			}
			case 140:
			{
				bool started = reader.GetBool();
				bool locked = reader.GetBool();
				float countdown = reader.GetFloat();
				int count = reader.GetInt();
				// Same capacity clamp as the inventory case: a bogus count cannot reserve a huge
				// list.
				List<(int, int, bool)> players = new List<(int, int, bool)>(Math.Clamp(count, 0, reader.AvailableBytes));
				for (int i = 0; i < count; i++)
				{
					int id = reader.GetInt();
					int slot = reader.GetInt();
					bool ready = reader.GetBool();
					players.Add((id, slot, ready));
				}
				GameSession.GetInstance().RestoreState(started, locked, countdown, players);
				break;
			}
			case 141:
			{
				int id = reader.GetInt();
				int bit = reader.GetInt();
				GameSession.GetInstance().AddUpgrade(id, bit);
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 138:
			{
				int id = reader.GetInt();
				long amount = reader.GetLong();
				// Id -1 is meant for every receiver and also gets a log line. Only positive
				// amounts count, and the sum is capped at int.MaxValue: gold 2,147,483,000 plus
				// 1,000 becomes 2,147,483,647.
				if ((id == GameSession.GetInstance().LocalPlayer.Level || id == -1) && amount > 0)
				{
					GameSession.GetInstance().LocalPlayer.Gold = (int)Math.Min((long)GameSession.GetInstance().LocalPlayer.Gold + amount, int.MaxValue);
					if (id == -1)
					{
						logLines.Add(StringTable.GoldReceivedPrefix() + amount + StringTable.GoldReceivedSuffix());
					}
				}
				break;
			}
			case 137:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				long amount = reader.GetLong();
				if (amount <= 0 || !GameSession.GetInstance().BuildingsByCell.TryGetValue(new Point(x, y), out var building))
				{
					break;
				}
				// The incoming amount is capped at ComputeSurvivability, with a floor of 1: 500
				// against a survivability of 120 applies 120, and against 0 it applies 1.
				building.ApplyIncomingDamage(Math.Min(amount, Math.Max(1L, building.ComputeSurvivability())));
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 9:
			{
				int key = reader.GetInt();
				long damage = reader.GetLong();
				ElementType element = (ElementType)reader.GetInt();
				// Relayed before it is applied, so if applying throws the other clients still
				// receive it.
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				if (GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
				{
					enemy.TakeHit(damage, element, null, false, null, 1f, false, null, true);
				}
				break;
			}
			case 3:
			{
				int rows = reader.GetInt();
				int columns = reader.GetInt();
				// Each tile is a 4-byte int, so rows·columns must fit in the remaining bytes: a 10
				// × 10 grid needs 400. The product is taken as long so it cannot overflow.
				if (rows < 0 || columns < 0 || (long)rows * columns > reader.AvailableBytes / 4)
				{
					break;
				}
				TileIds = new int[rows, columns];
				for (int i = 0; i < rows; i++)
				{
					for (int j = 0; j < columns; j++)
					{
						TileIds[i, j] = reader.GetInt();
					}
				}
				SetIsLoaded(true);
				GameSession.GetInstance()?.Messages.Add(StringTable.TileIdsReceivedPrefix() + rows + StringTable.Times() + columns);
				GameSession.GetInstance()?.MessageTimes.Add(0f);
				break;
			}
			case 116:
			{
				int rows = reader.GetInt();
				int columns = reader.GetInt();
				int chunkIndex = reader.GetInt();
				int chunkCount = reader.GetInt();
				int count = reader.GetInt();
				int offset = reader.GetInt();
				if (rows < 0 || columns < 0 || count < 0 || count > reader.AvailableBytes / 4)
				{
					break;
				}
				// A chunk whose count or size differs from the current transfer throws away what
				// was gathered so far and starts a new transfer.
				if (expectedTileChunks != chunkCount || tileRows != rows || tileColumns != columns)
				{
					receivedTileChunks.Clear();
					expectedTileChunks = chunkCount;
					tileRows = rows;
					tileColumns = columns;
					GameSession.GetInstance()?.Messages.Add(StringTable.TileChunksExpectedPrefix() + chunkCount + StringTable.TileChunksExpectedSuffix());
					GameSession.GetInstance()?.MessageTimes.Add(0f);
				}
				// The chunk is stored as its offset followed by its tiles, so it can be placed
				// correctly later whatever order chunks arrive in.
				NetDataWriter chunk = new NetDataWriter();
				chunk.Put(offset);
				for (int i = 0; i < count; i++)
				{
					chunk.Put(reader.GetInt());
				}
				receivedTileChunks[chunkIndex] = chunk.CopyData();
				// Put together once there are as many distinct chunk indexes as expected; a
				// repeated index overwrites its earlier copy. If the tiles still fall short of
				// rows·columns nothing is applied, and both paths clear the store.
				if (receivedTileChunks.Count >= chunkCount)
				{
					long received = 0L;
					foreach (byte[] data in receivedTileChunks.Values)
					{
						received += (data.Length - 4) / 4;
					}
					if (received >= (long)rows * columns)
					{
						int[,] tileIds = new int[rows, columns];
						foreach (byte[] data in receivedTileChunks.Values)
						{
							NetDataReader chunkReader = new NetDataReader(data);
							int chunkOffset = chunkReader.GetInt();
							for (int i = 0; chunkReader.AvailableBytes >= 4; i++)
							{
								long index = (long)chunkOffset + i;
								int tile = chunkReader.GetInt();
								// Indexes outside the grid are skipped. Index 125 with 20 columns
								// lands at [6, 5].
								if (index >= 0 && columns > 0 && index / columns < rows)
								{
									tileIds[(int)(index / columns), (int)(index % columns)] = tile;
								}
							}
						}
						TileIds = tileIds;
						SetIsLoaded(true);
						GameSession.GetInstance()?.Messages.Add(StringTable.TileChunksCompletePrefix() + rows + StringTable.Times() + columns + StringTable.ChunkCountSeparator() + chunkCount + StringTable.TileChunksCompleteSuffix());
						GameSession.GetInstance()?.MessageTimes.Add(0f);
					}
					receivedTileChunks.Clear();
					expectedTileChunks = 0;
				}
				break;
			}
			case 119:
			{
				int rows = reader.GetInt();
				int columns = reader.GetInt();
				int chunkIndex = reader.GetInt();
				reader.GetInt();
				int count = reader.GetInt();
				int offset = reader.GetInt();
				// Flags take one byte each, so count must fit in the remaining bytes.
				if (rows < 0 || columns < 0 || count < 0 || count > reader.AvailableBytes)
				{
					break;
				}
				// When a grid of the same size already exists, the chunk is written into it
				// directly and nothing is buffered.
				if (TileFlags != null && TileFlags.GetLength(0) == rows && TileFlags.GetLength(1) == columns)
				{
					WriteTileFlags(TileFlags, offset, reader, count);
					break;
				}
				// If the buffered chunks are for a different size, as read from the first chunk's
				// header, the buffer is cleared.
				if (receivedFlagChunks.Count > 0)
				{
					NetDataReader firstReader = new NetDataReader(receivedFlagChunks.Values.First());
					if (firstReader.GetInt() != rows || firstReader.GetInt() != columns)
					{
						receivedFlagChunks.Clear();
					}
				}
				NetDataWriter chunk = new NetDataWriter();
				chunk.Put(rows);
				chunk.Put(columns);
				chunk.Put(offset);
				chunk.Put(count);
				for (int i = 0; i < count; i++)
				{
					chunk.Put(reader.GetByte());
				}
				receivedFlagChunks[chunkIndex] = chunk.CopyData();
				long received = 0L;
				foreach (byte[] data in receivedFlagChunks.Values)
				{
					// The 16-byte header is subtracted, leaving each chunk's flag count. The
					// single-packet direct send (chunk 0 of 1) therefore completes on arrival.
					received += data.Length - 16;
				}
				if (received >= (long)rows * columns)
				{
					byte[,] flags = new byte[rows, columns];
					foreach (byte[] data in receivedFlagChunks.Values)
					{
						NetDataReader chunkReader = new NetDataReader(data);
						chunkReader.GetInt();
						chunkReader.GetInt();
						int chunkOffset = chunkReader.GetInt();
						int chunkCount = chunkReader.GetInt();
						WriteTileFlags(flags, chunkOffset, chunkReader, chunkCount);
					}
					TileFlags = flags;
					receivedFlagChunks.Clear();
				}
				break;
			}
			case 4:
			{
				int count = reader.GetInt();
				collisionRects = new Dictionary<Point, Rectangle>();
				for (int i = 0; i < count; i++)
				{
					int x = reader.GetInt();
					int y = reader.GetInt();
					// Each received cell becomes a 300 by 300 rectangle at (x·300, y·300): cell
					// (2, 3) covers 600–900 by 900–1200.
					collisionRects[new Point(x, y)] = new Rectangle(x * 300, y * 300, 300, 300);
				}
				SetIsPaused(true);
				break;
			}
			case 108:
			{
				int count = reader.GetInt();
				SetDecorations(new List<MapDecoration>());
				for (int i = 0; i < count; i++)
				{
					MapDecoration item = new MapDecoration
					{
						TileX = reader.GetInt(),
						TileY = reader.GetInt(),
						TextureKey = reader.GetString(),
						Scale = reader.GetFloat(),
						Rotation = reader.GetFloat(),
						IsOnWalkable = reader.GetBool()
					};
					GetDecorations().Add(item);
				}
				SetIsSyncing(true);
				logLines.Add(StringTable.DecorationsReceivedPrefix() + count + StringTable.DecorationsReceivedSuffix());
				break;
			}
			case 146:
			{
				string style = reader.GetString();
				int chunkIndex = reader.GetInt();
				int chunkCount = reader.GetInt();
				int count = reader.GetInt();
				// Chunk 0 starts a fresh list, and later chunks append to it. This replaces the
				// list a spawn-point packet may have set.
				if (chunkIndex == 0)
				{
					SetSpawnPoints(new List<Point>());
				}
				SetSessionName(style);
				for (int i = 0; i < count; i++)
				{
					GetSpawnPoints().Add(new Point(reader.GetInt(), reader.GetInt()));
				}
				// Only the final chunk raises the dirty flag, so readers see the list once it is
				// complete.
				if (chunkIndex == chunkCount - 1)
				{
					SetIsDirty(true);
				}
				break;
			}
			case 147:
			{
				byte fxType = reader.GetByte();
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				long duration = reader.GetLong();
				long timeout = reader.GetLong();
				string soundId = reader.GetString();
				TriggerRunner.ApplyNetworkedFx(fxType, new Vector2(x, y), duration, timeout, soundId);
				break;
			}
			case 148:
			{
				int key = reader.GetInt();
				string status = reader.GetString();
				int buildingId = reader.GetInt();
				if (GameSession.GetInstance().ActiveLevel != null && GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
				{
					enemy.CastSpell(status);
				}
				// A negative building id means no building; otherwise the first match by
				// CurrentIndex gets an upgrade if it has health and is a portal, and the search
				// stops at that match either way.
				if (buildingId >= 0)
				{
					foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
					{
						if (building != null && building.CurrentIndex == buildingId)
						{
							if (building.HasHealth() && building.Kind == StringTable.PortalTypeKey())
							{
								building.AddUpgrade();
							}
							break;
						}
					}
				}
				break;
			}
			case 149:
			{
				Point key = new Point(reader.GetInt(), reader.GetInt());
				int effect = reader.GetInt();
				GameSession.GetInstance().SetLevelAt(key, effect);
				break;
			}
			case 150:
			{
				Point key = new Point(reader.GetInt(), reader.GetInt());
				float scale = reader.GetFloat();
				GameSession.GetInstance().SetTimedMarker(key, scale);
				break;
			}
			case 109:
			{
				string eventKey = reader.GetString();
				int amount = reader.GetInt();
				int owner = reader.GetInt();
				ApplyMapEvent(eventKey, amount, owner);
				if (IsHost)
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)109);
					netDataWriter.Put(eventKey);
					netDataWriter.Put(amount);
					netDataWriter.Put(owner);
					// The host rebuilds the packet from the fields it parsed and relays that copy,
					// so the forwarded event matches what was applied here.
					Relay(109, new NetDataReader(netDataWriter.Data), senderId, sender, true);
				}
				break;
			}
			case 2:
			{
				string message = reader.GetString();
				logLines.Add(message);
				if (IsHost)
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)2);
					netDataWriter.Put(message);
					Relay(2, new NetDataReader(netDataWriter.Data), senderId, sender, true);
				}
				break;
			}
			case 99:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				int itemId = reader.GetInt();
				string name = GameSession.StripNonPrintable(reader.GetString());
				rarity itemRarity = (rarity)reader.GetInt();
				double weight = reader.GetDouble();
				float value = reader.GetFloat();
				int maxStack = reader.GetInt();
				int durability = reader.GetInt();
				float minDamage = reader.GetFloat();
				float maxDamage = reader.GetFloat();
				float range = reader.GetFloat();
				float speed = reader.GetFloat();
				// The int is stored as int?, and the -1 the sender writes for a missing value
				// fails the >= 0 tests below, so such items skip the model setup.
				int? maxCharges = reader.GetInt();
				float radius = reader.GetFloat();
				int tier = reader.GetInt();
				int charges = reader.GetInt();
				reader.GetBool();
				string tooltip = reader.GetString();
				string subtitle = reader.GetString();
				ItemTrait trait = (ItemTrait)reader.GetByte();
				int rank = reader.GetInt();
				ItemGrade grade = ItemDefinition.GradeFromByte(reader.GetByte());
				Point point = new Point(x, y);
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					List<Texture2D> icons = GameSession.GetInstance().textures.GetTextureList();
					Texture2D texture = ((charges >= 0 && charges < icons.Count) ? icons[charges] : null);
					ItemDefinition item = new ItemDefinition(itemId, name, itemRarity, weight, texture, value, maxStack, durability, minDamage, 0, 5f, null, null, null, maxDamage, range, speed);
					// An item is rebuilt with tier and radius only when all three values are
					// valid; otherwise tier 0 and radius 5 are used.
					if (maxCharges >= 0 && tier > 0 && radius > 0f)
					{
						item = new ItemDefinition(itemId, name, itemRarity, weight, texture, value, maxStack, durability, minDamage, tier, radius, null, null, null, maxDamage, range, speed);
					}
					// The item is only added while the building has spare capacity; when it is
					// full the spawn is dropped, though the host still relays it.
					if (item != null && building.Effects2.Count < building.GetCapacity())
					{
						if (maxCharges >= 0 && !string.IsNullOrEmpty(tooltip))
						{
							Callback model = null;
							// The model is looked up by tooltip in the consumable, fallback and
							// treasure pools, in that order, and the first match wins. Only a
							// consumable match enables the item, and with no match at all
							// Configure gets a null model.
							var consumable = ItemFactory.ConsumablePool.FirstOrDefault(entry => entry.Item2 == tooltip);
							if (consumable.Item1 != null)
							{
								model = consumable.Item1();
								item.IsEnabled = true;
							}
							else
							{
								var equipment = ItemFactory.FallbackPool.FirstOrDefault(entry => entry.Item2 == tooltip);
								if (equipment.Item1 != null)
								{
									model = equipment.Item1();
								}
								else
								{
									var trinket = ItemFactory.TreasurePool.FirstOrDefault(entry => entry.Item2 == tooltip);
									if (trinket.Item1 != null)
									{
										model = trinket.Item1();
									}
								}
							}
							item.Configure(model, tooltip, subtitle);
							item.MaxCharges = maxCharges;
							item.Quantity = tier;
							item.Radius = radius;
						}
						// The sender's item id is kept in Sockets, which is the key type-100
						// removals search for.
						item.Sockets = itemId;
						item.Charges = charges;
						item.Traits = TraitUtility.ValidateTrait(trait, itemRarity);
						item.Rank = rank;
						item.Effect = grade;
						building.Effects2.Add(item);
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 100:
			{
				int x = reader.GetInt();
				int y = reader.GetInt();
				int itemId = reader.GetInt();
				Point point = new Point(x, y);
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					// Removes the first item whose Sockets equals the id.
					ItemDefinition item = building.Effects2.FirstOrDefault(entry => entry.Sockets == itemId);
					if (item != null)
					{
						building.Effects2.Remove(item);
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 101:
			{
				int fromX = reader.GetInt();
				int fromY = reader.GetInt();
				int toX = reader.GetInt();
				int toY = reader.GetInt();
				Point from = new Point(fromX, fromY);
				Point to = new Point(toX, toY);
				GameSession.GetInstance().MergeBuildingsAt(from, to);
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 14:
			{
				int key = reader.GetInt();
				if (!GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
				{
					break;
				}
				enemy.set_Health(0L);
				enemy.Disable();
				GameSession.GetInstance().ActiveLevel.DespawnEnemy(key);
				GameSession.GetInstance().OnEnemyRemoved(enemy);
				break;
			}
			case 134:
			{
				int id = reader.GetInt();
				int sourceId = reader.GetInt();
				int phase = reader.GetInt();
				int special = reader.GetInt();
				int element = reader.GetInt();
				int secondElement = reader.GetInt();
				// Merge: the surviving enemy is reinitialised with the new phase, special type and
				// elements, and any selection on the source moves to it. The source id is removed
				// whether or not the survivor exists here.
				Dictionary<int, Enemy> enemies = GameSession.GetInstance().ActiveLevel.GetEnemies();
				enemies.TryGetValue(sourceId, out var source);
				if (enemies.TryGetValue(id, out var enemy))
				{
					enemy.Initialize(phase, (Enemy.SpecialType)special, (ElementType)element, (ElementType)secondElement);
					GameSession.GetInstance().ActiveLevel.PlayMergeEffect(enemy.Position);
					if (source != null)
					{
						GameSession.GetInstance().ReplaceSelectedEnemy(source, enemy);
					}
				}
				GameSession.GetInstance().ActiveLevel.RemoveEnemy(sourceId);
				break;
			}
			// Remove request, host only. An enemy that still has health is left alone and nothing
			// is broadcast. A missing enemy still triggers the type-14 broadcast so clients drop
			// it too.
			case 16:
			{
				if (!IsHost)
				{
					break;
				}
				int key = reader.GetInt();
				if (GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(key, out var enemy))
				{
					if (enemy.Health > 0)
					{
						break;
					}
					enemy.set_Health(0L);
					enemy.Disable();
					GameSession.GetInstance().ActiveLevel.DespawnEnemy(key);
					GameSession.GetInstance().OnEnemyRemoved(enemy);
					// During a transition, a ground enemy with a negative lane adds 1 + tier to
					// the score: tier 2 adds 3. Clients then get the new score.
					if (GameSession.GetInstance().IsTransitionActive() && enemy.Lane < 0 && !enemy.IsAirborne)
					{
						GameSession.GetInstance().ScoreValue += 1 + enemy.GetTier();
					}
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)14);
				netDataWriter.Put(key);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				if (GameSession.GetInstance().IsTransitionActive())
				{
					NetDataWriter netDataWriter2 = new NetDataWriter();
					netDataWriter2.Put((byte)114);
					netDataWriter2.Put(GameSession.GetInstance().ScoreValue);
					SendToClients(netDataWriter2, DeliveryMethod.ReliableOrdered);
				}
				break;
			}
			case 103:
			{
				// Stores the id the host assigned; this class then uses LocalPlayer.Level as the
				// local player id for every comparison.
				int id = reader.GetInt();
				GameSession.GetInstance().LocalPlayer.Level = id;
				Console.WriteLine(StringTable.AssignedIdPrefix() + id);
				break;
			}
			case 110:
			{
				bool hub = reader.GetBool();
				GameSession.GetInstance().SetDialogActive(hub);
				if (hub)
				{
					logLines.Add(StringTable.HubModeMessage());
				}
				break;
			}
			case 111:
			{
				int level = reader.GetInt();
				int index = reader.GetInt();
				int count = reader.GetInt();
				ModifierStack modifierStack = new ModifierStack();
				modifierStack.Rank = level;
				for (int i = 0; i < count; i++)
				{
					Mode mode = (Mode)reader.GetInt();
					Modifier modifier = new Modifier();
					modifier.Kind = mode;
					modifier.Label = GameSession.StripNonPrintable(reader.GetString());
					modifier.Description = GameSession.StripNonPrintable(reader.GetString());
					modifier.DamageMultiplier = reader.GetFloat();
					modifier.SpeedMultiplier = reader.GetFloat();
					modifier.RangeMultiplier = reader.GetFloat();
					modifier.ScaleMultiplier = reader.GetFloat();
					modifier.ExtraShots = reader.GetInt();
					modifier.ExtraChains = reader.GetInt();
					modifier.ExtraPierce = reader.GetInt();
					modifier.Cooldown = reader.GetFloat();
					modifier.Homing = reader.GetBool();
					modifier.Lifetime = reader.GetLong();
					// The colour is looked up from the modifier kind, and white is used when the
					// catalog has no entry.
					modifier.Tint = SpeciesCatalog.GetSpecies(mode)?.Tint ?? Color.White;
					modifierStack.Add2(modifier);
				}
				GameSession.GetInstance().StartLevel(level, modifierStack, index);
				break;
			}
			case 112:
			{
				int count = reader.GetInt();
				int seed = reader.GetInt();
				int radius = reader.GetInt();
				GameSession.GetInstance().CompleteLevel(count, seed, radius);
				break;
			}
			case 113:
			{
				int preset = reader.GetInt();
				float enemyHpMul = reader.GetFloat();
				float enemyDmgMul = reader.GetFloat();
				float enemyDropMul = reader.GetFloat();
				int difficultyRating = reader.GetInt();
				GameSession.GetInstance().ApplyDifficulty((DifficultyLevel)preset, enemyHpMul, enemyDmgMul, enemyDropMul, difficultyRating);
				break;
			}
			case 114:
			{
				int value = reader.GetInt();
				GameSession.GetInstance().ScoreValue = value;
				break;
			}
			case 20:
			{
				int fromX = reader.GetInt();
				int fromY = reader.GetInt();
				int toX = reader.GetInt();
				int toY = reader.GetInt();
				int property = reader.GetInt();
				Point fromKey = new Point(fromX, fromY);
				Point toKey = new Point(toX, toY);
				LinkType roomLink = (LinkType)property;
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(fromKey, out var fromBuilding) && GameSession.GetInstance().BuildingsByCell.TryGetValue(toKey, out var toBuilding))
				{
					GameSession.GetInstance().Board.ApplyLink(fromBuilding, toBuilding, roomLink);
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 115:
			{
				if (IsHost)
				{
					break;
				}
				// Wave entries: the sender always writes a count of 1, but the loop handles any
				// byte count. The first building with the entity's id shows the duration as a
				// damage popup and adds it to TotalDamage.
				byte count = reader.GetByte();
				for (int i = 0; i < count; i++)
				{
					int id = reader.GetInt();
					float x = reader.GetFloat();
					float y = reader.GetFloat();
					float dirX = reader.GetFloat();
					float dirY = reader.GetFloat();
					long duration = reader.GetLong();
					bool firstFlag = reader.GetBool();
					bool secondFlag = reader.GetBool();
					float angle = reader.GetFloat();
					byte element = reader.GetByte();
					byte extra = reader.GetByte();
					bool echoed = reader.GetBool();
					foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
					{
						if (building.CurrentIndex == id)
						{
							building.ShowDamagePopup(duration, echoed);
							building.TotalDamage += duration;
							break;
						}
					}
					GameSession.GetInstance().SpawnVisualEffect(id, new Vector2(x, y), new Vector2(dirX, dirY), duration, firstFlag, secondFlag, angle, (ElementType)element, extra);
				}
				break;
			}
			case 118:
			{
				if (IsHost)
				{
					break;
				}
				float x = reader.GetFloat();
				float y = reader.GetFloat();
				int keyX = reader.GetInt();
				int keyY = reader.GetInt();
				long holdMs = reader.GetLong();
				float rangeMul = reader.GetFloat();
				Point key = new Point(keyX, keyY);
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(key, out var building) && building != null)
				{
					SeekingOrb orb = new SeekingOrb(new Vector2(x, y), building, null, holdMs, rangeMul, true);
					GameSession.GetInstance().ActiveLevel?.AddHazard(orb);
				}
				break;
			}
			case 152:
			{
				// The two cell coordinates are read only to move past them; the label goes to the
				// building found by id.
				reader.GetInt();
				reader.GetInt();
				int id = reader.GetInt();
				string label = reader.GetString();
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					if (item.Value.CurrentIndex == id)
					{
						item.Value.SetTargetName(label, true);
						break;
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 123:
			{
				new Point(reader.GetInt(), reader.GetInt());
				int id = reader.GetInt();
				string gateKey = reader.GetString();
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building.CurrentIndex == id)
					{
						building.DisplayName = (string.IsNullOrEmpty(gateKey) ? null : gateKey);
						break;
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 120:
			{
				new Point(reader.GetInt(), reader.GetInt());
				int id = reader.GetInt();
				ElementType element = (ElementType)reader.GetInt();
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building.CurrentIndex == id)
					{
						building.PrimaryElement(element);
						break;
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 135:
			{
				new Point(reader.GetInt(), reader.GetInt());
				int id = reader.GetInt();
				int count = reader.GetInt();
				// At most 7 values are kept, but all count ints are read so the relayed copy stays
				// aligned. With count 9 the last two are read and discarded, and a negative count
				// gives an empty array and no reads.
				int[] array = new int[Math.Clamp(count, 0, 7)];
				for (int i = 0; i < count; i++)
				{
					int value = reader.GetInt();
					if (i < array.Length)
					{
						array[i] = value;
					}
				}
				foreach (KeyValuePair<Point, Building> item in GameSession.GetInstance().BuildingsByCell)
				{
					Building building = item.Value;
					if (building.CurrentIndex == id)
					{
						building.SetCounts(array);
						break;
					}
				}
				if (IsHost)
				{
					Relay(type, reader, senderId, sender, true);
				}
				break;
			}
			case 153:
			{
				int id = reader.GetInt();
				int level = reader.GetInt();
				if (IsHost)
				{
					break;
				}
				foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
				{
					if (building != null && building.CurrentIndex == id)
					{
						building.EnhanceCount = level;
						break;
					}
				}
				break;
			}
			// Host-only notice that a slot was lost. The client removes the cell from the grid and
			// the active level and shows a message, and if every slot is gone the run ends.
			case 154:
			{
				Point position = new Point(reader.GetInt(), reader.GetInt());
				bool allSlotsLost = reader.GetBool();
				if (IsHost)
				{
					break;
				}
				GameSession session = GameSession.GetInstance();
				session.Grid?.DecorBounds.Remove(position);
				session.ActiveLevel?.RemoveSpawnArea(position);
				session.Messages.Add(StringTable.SlotLostPrefix() + position.X + StringTable.SlotLostSeparator() + position.Y + StringTable.SlotLostSuffix());
				session.MessageTimes.Add(0f);
				if (allSlotsLost)
				{
					session.EndRun();
				}
				break;
			}
			}
		}

		/// <summary>
		/// Always reads count bytes from source so the reader stays aligned, but stores only
		/// indexes inside the grid, row-major. With 40 columns, index 85 lands at [2, 5].
		/// </summary>
		private static void WriteTileFlags(byte[,] flags, int offset, NetDataReader source, int count)
		{
			int rows = flags.GetLength(0);
			int columns = flags.GetLength(1);
			for (int i = 0; i < count; i++)
			{
				long index = (long)offset + i;
				byte flag = source.GetByte();
				if (index >= 0 && columns > 0 && index / columns < rows)
				{
					flags[(int)(index / columns), (int)(index % columns)] = flag;
				}
			}
		}

		/// <summary>
		/// Direct-mode full grid in one type-3 packet, row by row; the size is rows·columns·4 bytes
		/// plus the header. Nothing is sent without hostMap.
		/// </summary>
		public void SendTileIdsTo(NetPeer peer)
		{
			if (hostMap != null)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)3);
				netDataWriter.Put(hostMap.Walls.GetLength(0));
				netDataWriter.Put(hostMap.Walls.GetLength(1));
				for (int i = 0; i < hostMap.Walls.GetLength(0); i++)
				{
					for (int j = 0; j < hostMap.Walls.GetLength(1); j++)
					{
						netDataWriter.Put(hostMap.Walls[i, j]);
					}
				}
				peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Direct-mode flags as one type-119 packet marked chunk 0 of 1 at offset 0, so the
		/// receiver completes it as soon as it arrives.
		/// </summary>
		public void SendTileFlagsTo(NetPeer peer)
		{
			if (hostMap == null || hostMap.Obstacles == null)
			{
				return;
			}
			int length = hostMap.Obstacles.GetLength(0);
			int length2 = hostMap.Obstacles.GetLength(1);
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)119);
			netDataWriter.Put(length);
			netDataWriter.Put(length2);
			netDataWriter.Put(0);
			netDataWriter.Put(1);
			int num = length * length2;
			netDataWriter.Put(num);
			netDataWriter.Put(0);
			for (int i = 0; i < length; i++)
			{
				for (int j = 0; j < length2; j++)
				{
					netDataWriter.Put(hostMap.Obstacles[i, j]);
				}
			}
			peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Relay flags in chunks of 800 bytes. A 50 × 40 grid (2000 cells) goes as 800, 800 and
		/// 400, and Math.Max makes sure an empty grid still sends one chunk.
		/// </summary>
		private void SendTileFlagsTo(int playerId)
		{
			TileMap map;
			if ((map = hostMap ?? GameSession.GetInstance()?.Grid) == null || map.Obstacles == null)
			{
				return;
			}
			int length = map.Obstacles.GetLength(0);
			int length2 = map.Obstacles.GetLength(1);
			int num = length * length2;
			int num2 = Math.Max(1, (num + 800 - 1) / 800);
			int num3 = 0;
			for (int i = 0; i < num2; i++)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)119);
				netDataWriter.Put(length);
				netDataWriter.Put(length2);
				netDataWriter.Put(i);
				netDataWriter.Put(num2);
				int num4 = Math.Min(800, num - num3);
				netDataWriter.Put(num4);
				netDataWriter.Put(num3);
				for (int j = 0; j < num4; j++)
				{
					int num5 = num3 + j;
					int num6 = num5 / length2;
					int num7 = num5 % length2;
					netDataWriter.Put(map.Obstacles[num6, num7]);
				}
				peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
				num3 += num4;
				Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Direct variant: needs hostMap and does not fall back to GameSession's grid.
		/// </summary>
		private void SendChunksTo(NetPeer peer)
		{
			if (hostMap == null)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)4);
			netDataWriter.Put(hostMap.DecorBounds.Count);
			foreach (KeyValuePair<Point, Rectangle> item in hostMap.DecorBounds)
			{
				netDataWriter.Put(item.Key.X);
				netDataWriter.Put(item.Key.Y);
			}
			peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Direct variant: sends nothing for an empty list and sends a null texture key as the
		/// empty string.
		/// </summary>
		private void SendDecorationsTo(NetPeer peer)
		{
			if (hostMap == null)
			{
				return;
			}
			List<MapDecoration> decorationData = hostMap.GetDecorations();
			if (decorationData != null && decorationData.Count != 0)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)108);
				netDataWriter.Put(decorationData.Count);
				foreach (MapDecoration item in decorationData)
				{
					netDataWriter.Put(item.TileX);
					netDataWriter.Put(item.TileY);
					netDataWriter.Put(item.TextureKey ?? StringTable.Empty());
					netDataWriter.Put(item.Scale);
					netDataWriter.Put(item.Rotation);
					netDataWriter.Put(item.IsOnWalkable);
				}
				peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
				logLines.Add(StringTable.SentToPeerPrefix() + decorationData.Count + StringTable.SentDecorationsSuffix());
			}
		}

		private void SendHubModeTo(NetPeer peer, bool hub)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)110);
			netDataWriter.Put(hub);
			peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
			if (hub)
			{
				logLines.Add(StringTable.HubModeSent());
			}
		}

		/// <summary>
		/// Host-only broadcast of the level start, in the layout case 111 reads. A null stack or
		/// null list goes out as zero modifiers.
		/// </summary>
		public void SendHeroRoster(int level, ModifierStack stack, int index)
		{
			if (!IsHost)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)111);
			netDataWriter.Put(level);
			netDataWriter.Put(index);
			int value = stack?.Modifiers?.Count ?? 0;
			netDataWriter.Put(value);
			if (stack?.Modifiers != null)
			{
				foreach (Modifier item in stack.Modifiers)
				{
					netDataWriter.Put((int)item.Kind);
					netDataWriter.Put(item.Label ?? StringTable.Empty());
					netDataWriter.Put(item.Description ?? StringTable.Empty());
					netDataWriter.Put(item.DamageMultiplier);
					netDataWriter.Put(item.SpeedMultiplier);
					netDataWriter.Put(item.RangeMultiplier);
					netDataWriter.Put(item.ScaleMultiplier);
					netDataWriter.Put(item.ExtraShots);
					netDataWriter.Put(item.ExtraChains);
					netDataWriter.Put(item.ExtraPierce);
					netDataWriter.Put(item.Cooldown);
					netDataWriter.Put(item.Homing);
					netDataWriter.Put(item.Lifetime);
				}
			}
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		public void SendWaveSettings(int count, int seed, int radius)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)112);
				netDataWriter.Put(count);
				netDataWriter.Put(seed);
				netDataWriter.Put(radius);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// A null settings object sends 1 for each multiplier.
		/// </summary>
		public void SendDifficulty(DifficultyLevel level, TextStyle settings)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)113);
				netDataWriter.Put((int)level);
				netDataWriter.Put(settings?.Scale ?? 1f);
				netDataWriter.Put(settings?.Spacing ?? 1f);
				netDataWriter.Put(settings?.Opacity ?? 1f);
				netDataWriter.Put(GameSession.GetInstance().GetActiveLevel());
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				logLines.Add(StringTable.DifficultySentPrefix() + level + StringTable.DifficultySentSuffix());
			}
		}

		/// <summary>
		/// A change in the moving or dashing flags is sent at once. A position change alone is sent
		/// only after moving more than 0.1 units (0.01 squared) and at least 50 ms after the last
		/// send. The NaN test forces the first send, because a distance to NaN compares false.
		/// </summary>
		public void SendHeroMovement(Vector2 position, bool moving, bool dashing)
		{
			long num = Environment.TickCount64;
			bool flag = moving != lastSentMoving || dashing != lastSentDashing;
			bool flag2 = Vector2.DistanceSquared(position, lastSentPosition) > 0.01f || float.IsNaN(lastSentPosition.X);
			if (!flag)
			{
				if (!flag2)
				{
					return;
				}
				if (num - lastMoveSendTick < MoveSendIntervalMs)
				{
					return;
				}
			}
			lastMoveSendTick = num;
			lastSentPosition = position;
			lastSentMoving = moving;
			lastSentDashing = dashing;
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)5);
			netDataWriter.Put(GameSession.GetInstance().LocalPlayer.Level);
			netDataWriter.Put(position.X);
			netDataWriter.Put(position.Y);
			netDataWriter.Put(moving);
			netDataWriter.Put(dashing);
			// The sequence is incremented before it is written and wraps from 65535 to 0, which
			// the receiver's short comparison allows for.
			netDataWriter.Put(moveSequence = (ushort)(moveSequence + 1));
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.Sequenced);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.Sequenced);
			}
		}

		/// <summary>
		/// An existing hero keeps its smoothed position and only its flags change, so interpolation
		/// moves it. A new id is placed at the reported position straight away.
		/// </summary>
		private void SetRemoteMove(int id, Vector2 position, bool moving, bool dashing)
		{
			targetPositions[id] = position;
			if (HeroStates.TryGetValue(id, out var value))
			{
				HeroStates[id] = (value.Pos, moving, dashing);
			}
			else
			{
				HeroStates[id] = (position, moving, dashing);
			}
		}

		public void SendHeroClass(int id, byte action, Vector2 vel)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)124);
			netDataWriter.Put(id);
			netDataWriter.Put(action);
			netDataWriter.Put(vel.X);
			netDataWriter.Put(vel.Y);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Field order matches case 125. The class byte and sequence at the end make three extra
		/// bytes, so receivers apply sequence checks and class changes.
		/// </summary>
		public void SendHeroState(int id, Caster phys)
		{
			if (phys != null)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)125);
				netDataWriter.Put(id);
				netDataWriter.Put(phys.Position.X);
				netDataWriter.Put(phys.Position.Y);
				netDataWriter.Put(phys.IsStealthed());
				netDataWriter.Put(phys.GetResourceCount());
				netDataWriter.Put(phys.IsAtMaxLevel());
				netDataWriter.Put(phys.GetElapsedTicks());
				netDataWriter.Put(phys.GetSpawnTicks());
				netDataWriter.Put(phys.GetLifetimeXp());
				netDataWriter.Put(phys.GetLevel2());
				netDataWriter.Put(phys.IsDead2());
				netDataWriter.Put((byte)phys.GetHeroClass());
				netDataWriter.Put(heroStateSequence = (ushort)(heroStateSequence + 1));
				if (IsHost)
				{
					SendToClients(netDataWriter, DeliveryMethod.Sequenced);
				}
				else
				{
					SendToServer(netDataWriter, DeliveryMethod.Sequenced);
				}
			}
		}

		public void NotifyHeroDied(int id)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)126);
			netDataWriter.Put(id);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Layout matches case 129. Each item's Quantity fills the item-id slot and Charges the
		/// icon-index slot, and a null tooltip goes out as the empty string.
		/// </summary>
		public void SendInventory(int id, Caster caster)
		{
			if (caster != null)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)129);
				netDataWriter.Put(id);
				netDataWriter.Put(caster.GetLevel2());
				netDataWriter.Put(caster.GetRank());
				netDataWriter.Put(caster.UnlockedAbilities.Count);
				foreach (string item in caster.UnlockedAbilities)
				{
					netDataWriter.Put(item);
				}
				netDataWriter.Put(caster.Abilities.Count);
				foreach (ItemDefinition item2 in caster.Abilities)
				{
					netDataWriter.Put(item2.Quantity);
					netDataWriter.Put(item2.Name);
					netDataWriter.Put((int)item2.Rarity);
					netDataWriter.Put(item2.Weight);
					netDataWriter.Put(item2.Value);
					netDataWriter.Put(item2.MaxStack);
					netDataWriter.Put(item2.Durability);
					netDataWriter.Put(item2.MinDamage);
					netDataWriter.Put(item2.MaxDamage);
					netDataWriter.Put(item2.Range);
					netDataWriter.Put(item2.Speed);
					netDataWriter.Put(item2.Charges);
					netDataWriter.Put(item2.Tooltip ?? StringTable.Empty());
					netDataWriter.Put((byte)item2.Traits);
					netDataWriter.Put(item2.Rank);
					netDataWriter.Put((byte)item2.Effect);
				}
				if (IsHost)
				{
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
				else
				{
					SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
			}
		}

		public void SendHeroStats(Core.Hero hero)
		{
			if (!IsHost || hero == null)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)131);
			netDataWriter.Put(hero.Id);
			netDataWriter.Put((byte)hero.Class);
			netDataWriter.Put(hero.Position.X);
			netDataWriter.Put(hero.Position.Y);
			netDataWriter.Put(hero.IsMoving);
			netDataWriter.Put(hero.Frame);
			netDataWriter.Put(hero.IsBusy);
			netDataWriter.Put(hero.Hp);
			netDataWriter.Put(hero.MaxHp);
			netDataWriter.Put(hero.Level);
			netDataWriter.Put(hero.IsDead);
			SendToClients(netDataWriter, DeliveryMethod.Sequenced);
		}

		public void SendNamedEffect(int id, string key, Vector2 pos, Vector2 aimVector)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)132);
			netDataWriter.Put(id);
			netDataWriter.Put(key);
			netDataWriter.Put(pos.X);
			netDataWriter.Put(pos.Y);
			netDataWriter.Put(aimVector.X);
			netDataWriter.Put(aimVector.Y);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Always sent toward the host, since only the host's handler applies impulses.
		/// </summary>
		public void SendEntityImpulse(int id, byte action, float x, float y, long l)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)133);
			netDataWriter.Put(id);
			netDataWriter.Put(action);
			netDataWriter.Put(x);
			netDataWriter.Put(y);
			netDataWriter.Put(l);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		public void SendGoldGain(int id, long damage)
		{
			if (IsHost && damage > 0)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)136);
				netDataWriter.Put(id);
				netDataWriter.Put(damage);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendHeroHeal(int id, long elapsed)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)130);
				netDataWriter.Put(id);
				netDataWriter.Put(elapsed);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendItemDrop(int id, long damage)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)127);
			netDataWriter.Put(id);
			netDataWriter.Put(damage);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		public void SendObjectHit(Point pt, long xp)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)128);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(xp);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		public void SendTileLink(Point key, Point to, LinkType link)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)20);
			netDataWriter.Put(key.X);
			netDataWriter.Put(key.Y);
			netDataWriter.Put(to.X);
			netDataWriter.Put(to.Y);
			netDataWriter.Put((int)link);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// The host removes the enemy at once, adding score under the same rule as case 16, and
		/// broadcasts type 14. Unlike case 16 it does not check health and sends no score packet. A
		/// client instead asks the host with type 16.
		/// </summary>
		public void SendEntityRemove(int id)
		{
			if (IsHost)
			{
				if (GameSession.GetInstance().ActiveLevel.GetEnemies().TryGetValue(id, out var value))
				{
					value.set_Health(0L);
					value.Disable();
					GameSession.GetInstance().ActiveLevel.DespawnEnemy(id);
					GameSession.GetInstance().OnEnemyRemoved(value);
					if (GameSession.GetInstance().IsTransitionActive() && value.Lane < 0 && !value.IsAirborne)
					{
						GameSession.GetInstance().ScoreValue += 1 + value.GetTier();
					}
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)14);
				netDataWriter.Put(id);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				return;
			}
			NetDataWriter netDataWriter2 = new NetDataWriter();
			netDataWriter2.Put((byte)16);
			netDataWriter2.Put(id);
			SendToServer(netDataWriter2, DeliveryMethod.ReliableOrdered);
		}

		public void SendObjectStatus(int id, int sourceId, int phase, int special, int element, int secondElement)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)134);
				netDataWriter.Put(id);
				netDataWriter.Put(sourceId);
				netDataWriter.Put(phase);
				netDataWriter.Put(special);
				netDataWriter.Put(element);
				netDataWriter.Put(secondElement);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Only broadcasts the removal and, during a transition, the current score; any local
		/// removal is left to the caller.
		/// </summary>
		public void NotifyEntityRemoved(int id)
		{
			if (!IsHost)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)14);
			netDataWriter.Put(id);
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			if (GameSession.GetInstance().IsTransitionActive())
			{
				NetDataWriter netDataWriter2 = new NetDataWriter();
				netDataWriter2.Put((byte)114);
				netDataWriter2.Put(GameSession.GetInstance().ScoreValue);
				SendToClients(netDataWriter2, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendTileSwap(Point oldChunkPoint, Point newChunkPoint)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)101);
			netDataWriter.Put(oldChunkPoint.X);
			netDataWriter.Put(oldChunkPoint.Y);
			netDataWriter.Put(newChunkPoint.X);
			netDataWriter.Put(newChunkPoint.Y);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendProjectileFire(Vector2 pos, Point origin, long damage, float time)
		{
			if (!IsHost)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)118);
			netDataWriter.Put(pos.X);
			netDataWriter.Put(pos.Y);
			netDataWriter.Put(origin.X);
			netDataWriter.Put(origin.Y);
			netDataWriter.Put(damage);
			netDataWriter.Put(time);
			SendToClients(netDataWriter, DeliveryMethod.Sequenced);
		}

		public void SendBeam(Vector2 pos, Vector2 aimVector, long damage)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)13);
			netDataWriter.Put(pos.X);
			netDataWriter.Put(pos.Y);
			netDataWriter.Put(aimVector.X);
			netDataWriter.Put(aimVector.Y);
			netDataWriter.Put(damage);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectDamage(Point key, string theKey, int type, int amount, bool open, float resetTimer)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)6);
			netDataWriter.Put(key.X);
			netDataWriter.Put(key.Y);
			netDataWriter.Put(theKey);
			netDataWriter.Put(type);
			netDataWriter.Put(amount);
			netDataWriter.Put(open);
			netDataWriter.Put(resetTimer);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectTag(Point key, string status, int id)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)11);
			netDataWriter.Put(key.X);
			netDataWriter.Put(key.Y);
			netDataWriter.Put(status);
			netDataWriter.Put(id);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// The full array is sent; receivers keep at most the first 7 values.
		/// </summary>
		public void SendTileAttributes(Point pt, int id, int[] exits)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)135);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(id);
			netDataWriter.Put(exits.Length);
			for (int i = 0; i < exits.Length; i++)
			{
				netDataWriter.Put(exits[i]);
			}
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectElement(Point pt, int id, ElementType ele)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)120);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(id);
			netDataWriter.Put((int)ele);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectLabel(Point pt, int id, string playerName)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)152);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(id);
			netDataWriter.Put(playerName ?? StringTable.Empty());
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectMessage(Point pt, int id, string gateKey)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)123);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(id);
			netDataWriter.Put(gateKey ?? StringTable.Empty());
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Receivers read these three fields as event key, amount and owner id and pass them to
		/// ApplyMapEvent.
		/// </summary>
		public void SendMapEvent(string mapName, int level, int realm)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)109);
			netDataWriter.Put(mapName);
			netDataWriter.Put(level);
			netDataWriter.Put(realm);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Keys that start with the map-effect prefix are split on '|' and need at least four
		/// parts: for P|name|3|1, "name" is the stat, 3 the element and 1 a true flag. Fewer parts
		/// or non-numeric values do nothing. Other keys either call a GameSession action or change
		/// every building in the owner's group.
		/// </summary>
		private void ApplyMapEvent(string key, int amount, int ownerId)
		{
			if (!string.IsNullOrEmpty(key) && key.StartsWith(StringTable.MapEffectPrefix()))
			{
				string[] array = key.Split('|');
				if (array.Length >= 4 && int.TryParse(array[2], out var result) && int.TryParse(array[3], out var result2))
				{
					GameSession.GetInstance().ApplyStatChange(array[1], amount, ownerId, (ElementType)result, result2 != 0, true);
				}
				return;
			}
			if (key == StringTable.StrengthKey())
			{
				GameSession.GetInstance().HintIndex += amount;
			}
			else if (key == StringTable.SlowKey())
			{
				GameSession.GetInstance().HintShown = true;
			}
			else if (key == StringTable.HalveKey())
			{
				HalveBuildingLevel(ownerId);
			}
			else if (key == StringTable.BioKey())
			{
				GameSession.GetInstance().UpgradeSkillOne(ownerId);
			}
			else if (key == StringTable.StunKey())
			{
				GameSession.GetInstance().UpgradeSkillThree(ownerId);
			}
			else if (key == StringTable.ParalysisKey())
			{
				GameSession.GetInstance().UpgradeSkillFour(ownerId);
			}
			else if (key == StringTable.RainKey())
			{
				GameSession.GetInstance().ApplyErosion(ownerId);
			}
			else if (key == StringTable.StormKey())
			{
				GameSession.GetInstance().UpgradeSkillFive(ownerId);
			}
			else if (key == StringTable.SpectreKey())
			{
				GameSession.GetInstance().ApplyDecay(ownerId);
			}
			else if (key == StringTable.WraithKey())
			{
				GameSession.GetInstance().UpgradeSkillSix(ownerId, amount);
			}
			else if (key == StringTable.DarkWraithKey())
			{
				GameSession.GetInstance().RegisterMoat(ownerId);
			}
			else if (key == StringTable.RageKey())
			{
				GameSession.GetInstance().RegisterSpike(ownerId);
			}
			else if (key == StringTable.AntiMagicKey())
			{
				GameSession.GetInstance().RegisterPortal(ownerId);
			}
			else if (key == StringTable.BrazenKey())
			{
				GameSession.GetInstance().RegisterRune(ownerId);
			}
			else if (key == StringTable.BlazeKey())
			{
				GameSession.GetInstance().RegisterMine(ownerId);
			}
			else if (key == StringTable.IlluminateKey())
			{
				GameSession.GetInstance().RegisterBeacon(ownerId);
			}
			else if (key == StringTable.MeekKey())
			{
				GameSession.GetInstance().AddStacks(ownerId, amount);
			}
			else if (key == StringTable.StoneKey())
			{
				GameSession.GetInstance().AddTier(ownerId, amount);
			}
			else if (key == StringTable.CharKey())
			{
				GameSession.GetInstance().ApplyCooldown(ownerId);
			}
			else if (key == StringTable.MaulKey())
			{
				GameSession.GetInstance().DrainUnit(ownerId);
			}
			else if (key == StringTable.HushKey())
			{
				GameSession.GetInstance().TriggerGameOver(ownerId);
			}
			else if (key == StringTable.CurseKey())
			{
				GameSession.GetInstance().StartTimedEffect(ownerId);
			}
			else
			{
				foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
				{
					// Fallback: each building whose Group matches the owner gets the change;
					// buildings of other groups are left alone.
					if (building.Group != ownerId || key == null)
					{
						continue;
					}
					if (key == StringTable.DamageKey())
					{
						building.Regen(building.Damage() + amount);
					}
					else if (key == StringTable.ArmorKey())
					{
						building.Experience(building.Attack() + amount);
					}
					else if (key == StringTable.HealthKey())
					{
						// Health keys raise both MaxHealth and Health by the amount, so the
						// building gains that much now as well as in its limit.
						building.MaxHealth(building.MaxHealth() + amount);
						building.Health(building.Health() + amount);
					}
					else if (key == StringTable.BaseArmorKey())
					{
						building.Experience(building.Experience() + amount);
					}
					else if (key == StringTable.CounterKey())
					{
						building.Bonus += amount;
					}
					else if (key == StringTable.BonusKey())
					{
						if (building.Kind == StringTable.BonusBuildingType())
						{
							building.BonusValue += amount;
						}
					}
					else if (key == StringTable.ShotsKey())
					{
						building.SetShotCount(building.Ammo + amount);
					}
					else if (key == StringTable.TierKey())
					{
						// Tier runs TryRunAction amount times; an amount of 0 or less does
						// nothing.
						for (int i = 0; i < amount; i++)
						{
							building.TryRunAction(true, true);
						}
					}
					else if (key == StringTable.MaxLevelKey() && building.Level2 < 5)
					{
						// Max level runs TryRunAction once per level below 5: from level 2 that is
						// 3 calls. The cap test only applies when Level2 is below 5.
						for (int j = building.Level2; j < 5; j++)
						{
							building.TryRunAction(true, true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Finds the owner's living resettable building with the lowest CurrentIndex and halves its
		/// level, with a floor of 1. Level 7 becomes 3 and its gold per tick becomes 100 + 25·2 =
		/// 150 with an active dialog outside a transition, or 7 + 9·2 = 25 otherwise. Level 1 stays
		/// unchanged.
		/// </summary>
		private void HalveBuildingLevel(int ownerId)
		{
			GameSession.GetInstance().TrackId(ownerId);
			List<Building> list = GameSession.GetInstance().BuildingsByCell.Values.Where((building) => building.HasHealth() && building.Kind == StringTable.ResettableTypeKey() && building.Group == ownerId).OrderBy((building) => building.CurrentIndex)
				.ToList();
			if (list.Count == 0)
			{
				return;
			}
			Building obj = list[0];
			int level = obj.Level2;
			int num = Math.Max(1, level / 2);
			if (num < level)
			{
				obj.Level2 = num;
				obj.GoldPerTick = ((GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().IsTransitionActive()) ? (100 + 25 * (num - 1)) : (7 + 9 * (num - 1)));
				obj.Sprite = ((num > 1) ? GameSession.GetInstance().textures.GetTexture39() : GameSession.GetInstance().GetBuildingTexture(obj.Kind));
			}
		}

		/// <summary>
		/// Host: spawns the enemy, or when isUpdate is set only retargets the existing one, then
		/// broadcasts type 7 either way. Client: sends the same fields as a type-15 request for the
		/// host to spawn and broadcast.
		/// </summary>
		public void SendEntityFull(int spawnerId, Vector2 position, long damage, int hits, long status, int width, int height, int ownerId, int entityId, bool isUpdate = false, float rotation = 0f, bool pierces = false, long extraDot = 0L, bool hasSound = false, int size = 0, int snareTiles = 0, bool isSummoned = false, int level = 0, int modifier = 0, int xpGain = -1)
		{
			if (IsHost)
			{
				if (!isUpdate)
				{
					GameSession.GetInstance().SpawnEnemy(spawnerId, position, damage, hits, status, width, height, ownerId, entityId, rotation, pierces, extraDot, hasSound, size, snareTiles, isSummoned, level, modifier, xpGain);
				}
				else
				{
					EnemySpawner spawner = GameSession.GetInstance().ActiveLevel;
					if (spawner != null && spawner.GetEnemies().TryGetValue(entityId, out var enemy) && enemy != null)
					{
						enemy.targetIndex = spawnerId;
					}
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)7);
				netDataWriter.Put(spawnerId);
				netDataWriter.Put(position.X);
				netDataWriter.Put(position.Y);
				netDataWriter.Put(damage);
				netDataWriter.Put(hits);
				netDataWriter.Put(status);
				netDataWriter.Put(width);
				netDataWriter.Put(height);
				netDataWriter.Put(ownerId);
				netDataWriter.Put(entityId);
				netDataWriter.Put(rotation);
				netDataWriter.Put(pierces);
				netDataWriter.Put(extraDot);
				netDataWriter.Put(hasSound);
				netDataWriter.Put(size);
				netDataWriter.Put(snareTiles);
				netDataWriter.Put(isSummoned);
				netDataWriter.Put(level);
				netDataWriter.Put(modifier);
				netDataWriter.Put(xpGain);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				return;
			}
			NetDataWriter request = new NetDataWriter();
			request.Put((byte)15);
			request.Put(spawnerId);
			request.Put(position.X);
			request.Put(position.Y);
			request.Put(damage);
			request.Put(hits);
			request.Put(status);
			request.Put(width);
			request.Put(height);
			request.Put(ownerId);
			request.Put(entityId);
			request.Put(rotation);
			request.Put(pierces);
			request.Put(extraDot);
			request.Put(hasSound);
			request.Put(size);
			request.Put(snareTiles);
			request.Put(isSummoned);
			request.Put(level);
			request.Put(modifier);
			request.Put(xpGain);
			SendToServer(request, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Host only. About every 0.033 s it snapshots all enemies and sends them in packets of up
		/// to 24 that share one sequence number: 60 enemies make packets of 24, 24 and 12. Each
		/// entry is 41 bytes, so a full packet carries 984 bytes of entries plus a 7-byte header.
		/// </summary>
		internal void SendEntityStates(Dictionary<int, Enemy> enemies, GameTime gameTime)
		{
			if (!IsHost)
			{
				return;
			}
			entityStateTimer += gameTime.ElapsedGameTime.TotalSeconds;
			if (entityStateTimer < EntityStateInterval)
			{
				return;
			}
			// The timer is set to zero rather than reduced by the interval, so any overshoot is
			// dropped.
			entityStateTimer = 0.0;
			List<KeyValuePair<int, Enemy>> snapshot = entitySnapshot;
			snapshot.Clear();
			foreach (KeyValuePair<int, Enemy> pair in enemies)
			{
				snapshot.Add(pair);
			}
			// The sequence goes up even when there are no enemies, in which case no packet is
			// sent.
			entityStateSequence++;
			for (int start = 0; start < snapshot.Count; start += 24)
			{
				int count = Math.Min(24, snapshot.Count - start);
				NetDataWriter writer = new NetDataWriter();
				writer.Put((byte)8);
				writer.Put(entityStateSequence);
				writer.Put(count);
				for (int i = start; i < start + count; i++)
				{
					KeyValuePair<int, Enemy> entry = snapshot[i];
					Enemy enemy = entry.Value;
					writer.Put(entry.Key);
					writer.Put(enemy.Position.X);
					writer.Put(enemy.Position.Y);
					writer.Put(enemy.Health);
					writer.Put(enemy.Shield);
					writer.Put(enemy.BaseDamage);
					writer.Put(enemy.Hits);
					writer.Put(enemy.IsAlive());
				}
				SendToClients(writer, DeliveryMethod.Sequenced);
			}
		}

		public void SendElementEffect(int id, long damage, ElementType type)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)9);
				netDataWriter.Put(id);
				netDataWriter.Put(damage);
				netDataWriter.Put((int)type);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Builds the type-99 packet in the order case 99 reads it. A missing MaxCharges is written
		/// as -1, which makes receivers skip model setup.
		/// </summary>
		private static NetDataWriter CreateItemSpawnWriter(Point point, int itemId, ItemDefinition item)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)99);
			netDataWriter.Put(point.X);
			netDataWriter.Put(point.Y);
			netDataWriter.Put(itemId);
			netDataWriter.Put(item.Name);
			netDataWriter.Put((int)item.Rarity);
			netDataWriter.Put(item.Weight);
			netDataWriter.Put(item.Value);
			netDataWriter.Put(item.MaxStack);
			netDataWriter.Put(item.Durability);
			netDataWriter.Put(item.MinDamage);
			netDataWriter.Put(item.MaxDamage);
			netDataWriter.Put(item.Range);
			netDataWriter.Put(item.Speed);
			int? num = item.MaxCharges;
			netDataWriter.Put(num ?? (-1));
			netDataWriter.Put(item.Radius);
			netDataWriter.Put(item.Tier);
			netDataWriter.Put(item.Charges);
			netDataWriter.Put(item.IsEnabled);
			netDataWriter.Put(item.Tooltip ?? StringTable.Empty());
			netDataWriter.Put(item.Subtitle ?? StringTable.Empty());
			netDataWriter.Put((byte)item.Traits);
			netDataWriter.Put(item.Rank);
			netDataWriter.Put((byte)item.Effect);
			return netDataWriter;
		}

		internal void SendItemSpawn(Point point, int itemId, ItemDefinition item)
		{
			NetDataWriter netDataWriter = CreateItemSpawnWriter(point, itemId, item);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendItemRemove(Point pt, int id)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)100);
			netDataWriter.Put(pt.X);
			netDataWriter.Put(pt.Y);
			netDataWriter.Put(id);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectSpeedChange(Point pt, long pieceId, int id)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)10);
				netDataWriter.Put(pt.X);
				netDataWriter.Put(pt.Y);
				netDataWriter.Put(pieceId);
				netDataWriter.Put(id);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Amounts of zero or less are ignored, and the sum stops at long.MaxValue: a total of
		/// MaxValue - 5 plus 10 stays at MaxValue.
		/// </summary>
		public void AddPendingGold(Point point, long amount)
		{
			if (amount > 0)
			{
				pendingGold.TryGetValue(point, out var value);
				pendingGold[point] = ((value > long.MaxValue - amount) ? long.MaxValue : (value + amount));
			}
		}

		/// <summary>
		/// At most once per 250 ms, sends one type-137 packet per cell, to clients from the host or
		/// to the host from a client, and then clears every amount.
		/// </summary>
		private void FlushPendingGold()
		{
			if (pendingGold.Count == 0)
			{
				return;
			}
			long num = Environment.TickCount64;
			if (num - lastGoldFlush < GoldFlushIntervalMs)
			{
				return;
			}
			lastGoldFlush = num;
			foreach (KeyValuePair<Point, long> item in pendingGold)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)137);
				netDataWriter.Put(item.Key.X);
				netDataWriter.Put(item.Key.Y);
				netDataWriter.Put(item.Value);
				if (IsHost)
				{
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
				else
				{
					SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
			}
			pendingGold.Clear();
		}

		public void SendHeroGoldChange(int id, long damage)
		{
			if (IsHost && damage > 0)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)138);
				netDataWriter.Put(id);
				netDataWriter.Put(damage);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendFx(byte sound, Vector2 wp, long visDuration, long visTimeout, string soundId)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)147);
				netDataWriter.Put(sound);
				netDataWriter.Put(wp.X);
				netDataWriter.Put(wp.Y);
				netDataWriter.Put(visDuration);
				netDataWriter.Put(visTimeout);
				netDataWriter.Put(soundId ?? StringTable.Empty());
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Nothing is sent for a null or empty status.
		/// </summary>
		public void SendStatusText(int id, string status, int toWho)
		{
			if (IsHost && !string.IsNullOrEmpty(status))
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)148);
				netDataWriter.Put(id);
				netDataWriter.Put(status);
				netDataWriter.Put(toWho);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendPointEffect(Point pt, int effect)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)149);
				netDataWriter.Put(pt.X);
				netDataWriter.Put(pt.Y);
				netDataWriter.Put(effect);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectSetScale(Point pt, float speedScale)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)150);
				netDataWriter.Put(pt.X);
				netDataWriter.Put(pt.Y);
				netDataWriter.Put(speedScale);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Kind 0 of type 139, which the host handles as a stored value.
		/// </summary>
		public void SendWorldEvent(int key, int value)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)139);
			netDataWriter.Put(key);
			netDataWriter.Put((byte)0);
			netDataWriter.Put(value);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Kind 1 of type 139; the bool is sent as 1 or 0 and the host passes it to
		/// SetFlagAndCheck.
		/// </summary>
		public void SendWorldToggle(int key, bool enabled)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)139);
			netDataWriter.Put(key);
			netDataWriter.Put((byte)1);
			netDataWriter.Put(enabled ? 1 : 0);
			SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Host-only lobby snapshot: started, locked, progress, then for each player, host
		/// included, their id, tile index and ready flag, with false when no flag is stored.
		/// </summary>
		public void BroadcastPlayerStats()
		{
			if (!IsHost)
			{
				return;
			}
			GameSession s = GameSession.GetInstance();
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)140);
			netDataWriter.Put(s.HasStartTime);
			netDataWriter.Put(s.isAutoPlay);
			netDataWriter.Put(s.ProgressRatio);
			List<int> list = new List<int>(ConnectedPlayerIds());
			netDataWriter.Put(list.Count);
			foreach (int id in list)
			{
				netDataWriter.Put(id);
				netDataWriter.Put(GameSession.ToTileIndex(id));
				s.FlagsById.TryGetValue(id, out var num);
				netDataWriter.Put(num);
			}
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Only a host in relay mode has any effect; in direct mode peerSession is null and the
		/// call does nothing.
		/// </summary>
		public void ReleaseTransportHold()
		{
			if (IsHost)
			{
				peerSession?.SetVoiceActive(true);
			}
		}

		public void SendEntityUpdate(int id, int bit)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)141);
			netDataWriter.Put(id);
			netDataWriter.Put(bit);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendEnhancement(int id, int level)
		{
			if (!IsHost)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)153);
			netDataWriter.Put(id);
			netDataWriter.Put(level);
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		public void SendSlotReleased(Point position, bool allSlotsLost)
		{
			if (!IsHost)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)154);
			netDataWriter.Put(position.X);
			netDataWriter.Put(position.Y);
			netDataWriter.Put(allSlotsLost);
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Outside transitions, sends one type-141 packet for each set bit among the low 12 bits of
		/// each PriceById value: 0b101 sends bits 0 and 2. A null peer sends through the relay to
		/// playerId. During a transition nothing is sent, not even the player stats.
		/// </summary>
		private void SendUpgradeBits(NetPeer peer, int playerId = -1)
		{
			if (GameSession.GetInstance().IsTransitionActive())
			{
				return;
			}
			foreach (KeyValuePair<int, int> entry in GameSession.GetInstance().PriceById)
			{
				for (int i = 0; i < 12; i++)
				{
					if ((entry.Value & (1 << i)) != 0)
					{
						NetDataWriter netDataWriter = new NetDataWriter();
						netDataWriter.Put((byte)141);
						netDataWriter.Put(entry.Key);
						netDataWriter.Put(i);
						if (peer != null)
						{
							peer.Send(netDataWriter, DeliveryMethod.ReliableOrdered);
						}
						else
						{
							peerSession.TrySendPacket(playerId, netDataWriter.Data, true);
						}
					}
				}
			}
			BroadcastPlayerStats();
		}

		/// <summary>
		/// Client only: asks the host for a world-state snapshot for its own id.
		/// </summary>
		public void RequestRoster()
		{
			if (!IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)144);
				netDataWriter.Put(GameSession.GetInstance().LocalPlayer.Level);
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// Host: sends one player every building's state, items, label and counts, then every live
		/// enemy that has a target. A direct peer is used when one maps to the id; otherwise the
		/// relay is used, and with neither nothing is sent.
		/// </summary>
		private void SendWorldStateTo(int playerId)
		{
			if (!IsHost)
			{
				return;
			}
			NetPeer target = null;
			foreach (KeyValuePair<NetPeer, int> item in peerIds)
			{
				if (item.Value == playerId)
				{
					target = item.Key;
					break;
				}
			}
			bool viaRelay = target == null;
			if (viaRelay && peerSession == null)
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			foreach (KeyValuePair<Point, Building> item in session.BuildingsByCell)
			{
				Building value = item.Value;
				if (value == null)
				{
					continue;
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)145);
				netDataWriter.Put(item.Key.X);
				netDataWriter.Put(item.Key.Y);
				netDataWriter.Put(value.Level2);
				netDataWriter.Put((int)value.PrimaryElement());
				netDataWriter.Put((int)value.SecondaryElement());
				netDataWriter.Put(value.Ammo);
				netDataWriter.Put(value.Health());
				netDataWriter.Put(value.MaxHealth());
				netDataWriter.Put(value.Attack());
				netDataWriter.Put(value.Damage());
				netDataWriter.Put(value.Speed());
				netDataWriter.Put(value.AttackRange());
				netDataWriter.Put(value.Scale2);
				netDataWriter.Put(value.NextActionTick());
				netDataWriter.Put(value.MergedFromType ?? StringTable.Empty());
				netDataWriter.Put(value.Stacks());
				Send(netDataWriter);
				foreach (ItemDefinition itemDefinition in value.Effects2)
				{
					// Each item is sent with its Sockets value as the id, which is the key later
					// type-100 removals search for.
					Send(CreateItemSpawnWriter(item.Key, itemDefinition.Sockets, itemDefinition));
				}
				bool flag = false;
				foreach (ItemDefinition itemDefinition in value.Effects2)
				{
					if (itemDefinition != null && itemDefinition.HasModel)
					{
						flag = true;
						break;
					}
				}
				// The label packet is sent only when at least one item has a model.
				if (flag)
				{
					NetDataWriter netDataWriter3 = new NetDataWriter();
					netDataWriter3.Put((byte)152);
					netDataWriter3.Put(item.Key.X);
					netDataWriter3.Put(item.Key.Y);
					netDataWriter3.Put(value.CurrentIndex);
					netDataWriter3.Put(value.TargetName() ?? StringTable.Empty());
					Send(netDataWriter3);
				}
				int[] array = value.Counts;
				if (array != null)
				{
					bool flag2 = false;
					for (int i = 0; i < array.Length; i++)
					{
						if (array[i] != 0)
						{
							flag2 = true;
							break;
						}
					}
					// Counts are sent only when at least one is non-zero.
					if (flag2)
					{
						NetDataWriter netDataWriter4 = new NetDataWriter();
						netDataWriter4.Put((byte)135);
						netDataWriter4.Put(item.Key.X);
						netDataWriter4.Put(item.Key.Y);
						netDataWriter4.Put(value.CurrentIndex);
						netDataWriter4.Put(array.Length);
						for (int j = 0; j < array.Length; j++)
						{
							netDataWriter4.Put(array[j]);
						}
						Send(netDataWriter4);
					}
				}
			}
			EnemySpawner spawner = session.ActiveLevel;
			if (spawner == null)
			{
				return;
			}
			foreach (KeyValuePair<int, Enemy> item in spawner.GetEnemies())
			{
				Enemy enemy = item.Value;
				// Dead enemies and those with a negative targetIndex are skipped. The rest go out
				// as type 7 in the field order case 7 reads.
				if (enemy == null || !enemy.IsAlive() || enemy.targetIndex < 0)
				{
					continue;
				}
				NetDataWriter netDataWriter5 = new NetDataWriter();
				netDataWriter5.Put((byte)7);
				netDataWriter5.Put(enemy.targetIndex);
				netDataWriter5.Put(enemy.Position.X);
				netDataWriter5.Put(enemy.Position.Y);
				netDataWriter5.Put(enemy.MaxHealth);
				netDataWriter5.Put(enemy.BaseSpeed);
				netDataWriter5.Put(enemy.BaseDamage);
				netDataWriter5.Put(enemy.Resistance);
				netDataWriter5.Put(enemy.BonusScore);
				netDataWriter5.Put(enemy.Lane);
				netDataWriter5.Put(item.Key);
				netDataWriter5.Put(enemy.GetEtherealBonus());
				netDataWriter5.Put(enemy.IsHeld());
				netDataWriter5.Put(enemy.GetCooldownTicks());
				netDataWriter5.Put(enemy.GetIsBoss());
				netDataWriter5.Put((int)enemy.GetBossType());
				netDataWriter5.Put((int)enemy.GetSpecialType());
				netDataWriter5.Put(enemy.IsAirborne);
				netDataWriter5.Put((int)enemy.GetPrimaryElement());
				netDataWriter5.Put((int)enemy.GetSecondaryElement());
				netDataWriter5.Put(enemy.GetSpellId());
				Send(netDataWriter5);
			}

			// Sends reliably to the chosen direct peer or relay player. Relay sends wait 2 ms
			// after each packet, so a large world blocks the caller for the whole send.
			void Send(NetDataWriter writer)
			{
				if (target != null)
				{
					target.Send(writer, DeliveryMethod.ReliableOrdered);
				}
				else
				{
					peerSession.TrySendPacket(playerId, writer.Data, true);
				}
				if (viaRelay)
				{
					Thread.Sleep(2);
				}
			}
		}

		public void SendObjectActive(Point chunkPoint, bool open)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)121);
				netDataWriter.Put(chunkPoint.X);
				netDataWriter.Put(chunkPoint.Y);
				netDataWriter.Put(open);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendObjectScale(int roomId, float newMultiplier)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)122);
				netDataWriter.Put(roomId);
				netDataWriter.Put(newMultiplier);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendTimeSync(int id, long timer)
		{
			if (IsHost)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)117);
				netDataWriter.Put(id);
				netDataWriter.Put(timer);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// The host removes the building itself (setting MaxHealth to 0 first) and broadcasts type
		/// 12 even when nothing was at the cell. A client sends request 19 instead.
		/// </summary>
		public void SendObjectRemove(Point point)
		{
			if (IsHost)
			{
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(point, out var building))
				{
					building.MaxHealth(0L);
					GameSession.GetInstance().BuildingsByCell.Remove(point);
				}
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)12);
				netDataWriter.Put(point.X);
				netDataWriter.Put(point.Y);
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				NetDataWriter netDataWriter2 = new NetDataWriter();
				netDataWriter2.Put((byte)19);
				netDataWriter2.Put(point.X);
				netDataWriter2.Put(point.Y);
				SendToServer(netDataWriter2, DeliveryMethod.ReliableOrdered);
			}
		}

		/// <summary>
		/// The host refuses core, spawn and gate kinds, clears a matching pending selection and
		/// broadcasts type 105 only when something was removed. A client sends request 104.
		/// </summary>
		public void SendObjectDelete(Point pt, int newType)
		{
			if (IsHost)
			{
				if (GameSession.GetInstance().BuildingsByCell.TryGetValue(pt, out var value))
				{
					if (string.Equals(value.Kind, StringTable.CoreTypeKey(), StringComparison.OrdinalIgnoreCase) || value.Kind == StringTable.SpawnTypeKey() || value.Kind == StringTable.GateTypeKey())
					{
						return;
					}
					GameSession.GetInstance().BuildingsByCell.Remove(pt);
					if (ReferenceEquals(GameSession.GetInstance().GetPendingEntity(), value))
					{
						GameSession.GetInstance().SetPendingEntity(null);
					}
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)105);
					netDataWriter.Put(pt.X);
					netDataWriter.Put(pt.Y);
					netDataWriter.Put(newType);
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
				return;
			}
			NetDataWriter netDataWriter2 = new NetDataWriter();
			netDataWriter2.Put((byte)104);
			netDataWriter2.Put(pt.X);
			netDataWriter2.Put(pt.Y);
			netDataWriter2.Put(newType);
			SendToServer(netDataWriter2, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// The host applies the move and broadcasts it only when TryMoveUnit succeeds; a client
		/// asks the host with type 106.
		/// </summary>
		public void SendTileChange(Point from, Point to, int seed)
		{
			if (IsHost)
			{
				if (GameSession.GetInstance().TryMoveUnit(from, to, seed))
				{
					NetDataWriter netDataWriter = new NetDataWriter();
					netDataWriter.Put((byte)107);
					netDataWriter.Put(from.X);
					netDataWriter.Put(from.Y);
					netDataWriter.Put(to.X);
					netDataWriter.Put(to.Y);
					netDataWriter.Put(seed);
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
			}
			else
			{
				NetDataWriter netDataWriter2 = new NetDataWriter();
				netDataWriter2.Put((byte)106);
				netDataWriter2.Put(from.X);
				netDataWriter2.Put(from.Y);
				netDataWriter2.Put(to.X);
				netDataWriter2.Put(to.Y);
				netDataWriter2.Put(seed);
				SendToServer(netDataWriter2, DeliveryMethod.ReliableOrdered);
			}
		}

		public void SendWaveSpawn(int id, Vector2 pos, Vector2 direction, long duration, bool firstFlag, bool secondFlag, float angle, int element, int extra, bool echoed = false)
		{
			if (!IsHost)
			{
				return;
			}
			// With no connected peers the packet is not built at all; relay mode asks the session
			// for its peer count.
			int num = ((!useRelay) ? netManager.ConnectedPeersCount : (peerSession?.PeerCount() ?? 0));
			if (num == 0)
			{
				return;
			}
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)115);
			netDataWriter.Put((byte)1);
			netDataWriter.Put(id);
			netDataWriter.Put(pos.X);
			netDataWriter.Put(pos.Y);
			netDataWriter.Put(direction.X);
			netDataWriter.Put(direction.Y);
			netDataWriter.Put(duration);
			netDataWriter.Put(firstFlag);
			netDataWriter.Put(secondFlag);
			netDataWriter.Put(angle);
			netDataWriter.Put((byte)element);
			netDataWriter.Put((byte)extra);
			netDataWriter.Put(echoed);
			SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
		}

		/// <summary>
		/// Nothing is sent when the amount is zero or less.
		/// </summary>
		public void SendEntityRevive(int owner, int target, long amount)
		{
			if (amount > 0)
			{
				NetDataWriter netDataWriter = new NetDataWriter();
				netDataWriter.Put((byte)142);
				netDataWriter.Put(owner);
				netDataWriter.Put(target);
				netDataWriter.Put(amount);
				if (IsHost)
				{
					SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
				else
				{
					SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
				}
			}
		}

		public void SendHeroToggle(int id, Vector2 pos, bool active)
		{
			NetDataWriter netDataWriter = new NetDataWriter();
			netDataWriter.Put((byte)143);
			netDataWriter.Put(id);
			netDataWriter.Put(pos.X);
			netDataWriter.Put(pos.Y);
			netDataWriter.Put(active);
			if (IsHost)
			{
				SendToClients(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
			else
			{
				SendToServer(netDataWriter, DeliveryMethod.ReliableOrdered);
			}
		}

		private void OnRelayLog(string message)
		{
			logLines.Add(message);
		}

		private void OnRelayConnected(int playerId)
		{
			OnRelayPeerConnected(playerId);
		}

		/// <summary>
		/// In relay mode id 1 is the host, so a client seeing id 1 leave shows the disconnect
		/// toast; every other departure shows the player-left warning.
		/// </summary>
		private void OnRelayPeerLeft(int playerId)
		{
			OnPlayerLeft(playerId);
			if (!IsHost && playerId == 1)
			{
				Toasts.Show(StringTable.DisconnectedTitle(), StringTable.DisconnectedMessage(), ToastKind.Error, 8f, null);
			}
			else
			{
				Toasts.Show(StringTable.PlayerPrefix() + playerId + StringTable.PlayerLeftSuffix(), null, ToastKind.Warning, 6f, null);
			}
		}
	}
}
