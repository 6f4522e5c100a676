/*
 * Holds the live state of one game session on the MonoGame Game class and answers small questions
 * about it for menus, HUD and combat code. Most methods are reads of shared fields or short chains
 * of checks. ActiveDialog, IsLoading and the transition flag decide whether the player may act.
 * PlayerProfile's token, division and roguelike level set rank-based tiers and multipliers, which
 * are clamped to 0–5. Notices go into Messages with a matching 0 entry in MessageTimes, always in
 * that order, so both lists stay the same length.
 */
using App.Rendering;
using App.Strings;
using EvvaBex.Leaderboard;
using EvvaBex.MapEditor;
using EvvaBex.Settings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D.UI;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Enemy = Effects2.Enemy;

namespace Core
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public partial class GameSession : Game
    {
        internal GraphicsDeviceManager Graphics;
        private SpriteBatch spriteBatch;
        private Texture2D blankTexture;
        internal Texture2D pixelTexture;
        private Texture2D overlayTexture;
        private Texture2D logoTexture;
        private Effect glowEffect;
        public static float DefaultScale;
        private const float ScaleLimit = 2f;
        internal Desktop Desktop;
        internal MonsterMenuPanel Menu;
        /// <summary>
        /// Win32 binding to SystemParametersInfo in user32.dll, with the GridBounds value passed by
        /// reference so the call can fill it in. It resolves only on Windows and fails at call time
        /// elsewhere.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref GridBounds value, int flags);
        private ParticleSystem ParticleEffect;
        /// <summary>
        /// Flipped by TogglePause and read by IsPausedAndHidden.
        /// </summary>
        internal bool IsPaused2;
        private bool hasLights;
        private TimeSpan ElapsedTime;
        internal ElementBrowser Leaderboard;
        public SpriteFont Font;
        public SpriteFont HudFont;
        public SpriteFont SmallFont;
        public int ScreenWidth;
        public int ScreenHeight;
        /// <summary>
        /// Null means no dialog is open; many gates below test this. CanOpenMenu also reads its
        /// IsHost flag.
        /// </summary>
        public GameNetwork ActiveDialog;
        private bool chatPanelVisible;
        private Rectangle CameraBounds;
        private bool altPanelVisible;
        private Rectangle altPanelBounds;
        private bool IsSuspended;
        private bool wasSuspended;
        /// <summary>
        /// Returned as-is by GetKeyboardState, so callers see whatever state was last stored here.
        /// </summary>
        internal KeyboardState previousKeyboard;
        private bool isEditing;
        internal bool IsTyping;
        private bool isDialogPending;
        internal ArtCatalog textures;
        internal TreeRenderer Trees;
        internal RenderCache Cache;
        internal WorldRenderer Renderer3D;
        internal SoundBank EffectHost;
        internal TileMap Grid;
        internal global::Effects2.Hero LocalPlayer;
        internal EnemySpawner ActiveLevel;
        internal bool IsLevelActive;
        private bool levelLoaded;
        internal bool IsPendingStart;
        private float DifficultyScale;
        public int ScoreValue;
        public int ScoreTarget;
        private bool SpecialSpawned;
        /// <summary>
        /// CanOpenMenu requires this to be true, and IsNotActing reports its inverse.
        /// </summary>
        internal bool ActionTaken;
        private float SpawnCooldown;
        private const float MaxSpawnCooldown = 120f;
        private FrameAnimation sparks;
        private FrameAnimation smoke;
        internal GameCamera Camera2;
        internal InventoryPanel Board;
        internal DifficultyMenu Quest;
        internal TextStyle Difficulty;
        internal bool HasShield;
        internal bool HasBoost;
        internal MouseState PreviousMouse;
        internal TooltipRenderer SelectionController;
        private IItem hoveredUnit;
        private Vector2 hoverPosition;
        private Building PendingEntity;
        private Enemy ActiveEntity;
        private UnitInfoPanel hudPanel;
        public Caster player;
        private Caster FallbackScreen;
        public int SelectedIndex;
        /// <summary>
        /// ResetMenuAlpha writes the literal 180 into MenuAlpha, which matches this value; keep the
        /// two in step if either changes.
        /// </summary>
        private const float MenuFadeStart = 180f;
        private float MenuAlpha;
        private double syncTimer;
        private double rosterTimer;
        private float warningCooldown;
        private bool IsFading;
        private Rectangle abilityBarBounds;
        private Rectangle actionButtonBounds;
        private Upgrade pendingTarget;
        private bool dragArmed;
        private bool dragMoved;
        private Microsoft.Xna.Framework.Point dragStart;
        private const int DragThreshold = 12;
        private Building lastClickedUnit;
        private const double DoubleClickSeconds = 0.4;
        private Microsoft.Xna.Framework.Point? hoveredCell;
        internal int previousWheel;
        private float wheelZoom;
        private const float SmoothingFactor = 0.85f;
        private float smoothedValue;
        private Texture2D glowTexture;
        private float Time;
        private float revealTime;
        private object stateLock;
        private bool wasLeftDown;
        private bool wasRightDown;
        private const int PanelWidth = 320;
        private const int PanelHeight = 60;
        private const int PanelPadding = 12;
        private const int RowHeight = 60;
        private float panelScroll;
        private float panelScrollTarget;
        private bool panelDragging;
        internal IItem DraggedItem;
        private bool pendingResize;
        private bool resizeApplied;
        /// <summary>
        /// Static single session behind GetInstance; GetScreenViewport reads its screen size, so
        /// SetInstance must run before that is called.
        /// </summary>
        private static GameSession Instance;
        private bool showMessage;
        private int RoomIndex;
        private Rectangle SliderTrack;
        private Rectangle SliderThumb;
        private bool isSliderDragging;
        private Rectangle MusicToggleBounds;
        private TileKind[,] tileKinds;
        public bool IsMovePending;
        public Building PendingTarget;
        internal bool IsWavePaused;
        private Rectangle saveButtonBounds;
        private LevelUpPanel ActionPanel;
        internal RewardOverlay Lobby;
        private bool IsDeckDealt;
        internal ItemChoiceScreen quests;
        private BuildingCodex InfoPanel;
        internal ItemGridPanel Hud;
        private bool IsBossSpawned;
        public Rectangle ViewportBounds;
        private bool IsMenuOpen;
        internal HoverPanel Actions;
        internal TutorialOverlay Tutorial;
        internal int BuildingIdCounter;
        internal bool AmplifyUnlocked;
        internal int HintIndex;
        internal bool HintShown;
        internal int ChainCharges;
        internal int HintLimit;
        internal bool HintPending;
        internal bool HintDismissed;
        private bool IsHealthScaled;
        internal bool PlayerTargeted;
        /// <summary>
        /// One-shot flag: ConsumePendingFlag reads it and clears it in the same call.
        /// </summary>
        internal bool IsGameOver;
        private KeyboardState previousKeys;
        private int keyRepeatCount;
        private MinimapPanel Minimap;
        private bool interactionHandled;
        private LeaderboardOverlay AudioManager;
        private EvvabexLeaderboard Leaderboard2;
        private MenuScreen NameInputDialog;
        private SettingsOverlay SettingsDialog;
        private bool settingsChanged;
        private AccountMenu accountMenu;
        private bool accountMenuOpen;
        private GameOverDialog gameOverDialog;
        private Texture2D ParticleTexture;
        private bool saveQueued;
        private bool saveInProgress;
        private int saveAttempts;
        private DateTime lastSaveTime;
        internal bool IsRanked;
        private CreditsDialog credits;
        private bool creditsOpen;
        private HoverButton selectedSlot;
        private MapEditorScreen mapEditor;
        private MapListScreen mapList;
        private MapSelectMenu mapSelect;
        private bool isConfirmShown;
        private bool confirmAccepted;
        private int ProgressMax;
        private int ProgressValue;
        private bool isProgressVisible;
        private float MessageTimer;
        private Action pendingAction;
        private VersusPanel versusPanel;
        private bool versusOpen;
        private PeerSession SaveSlotSource;
        private bool IsTransitioning;
        private AutoBuilder Encounter;
        private bool IsGameOver2;
        /// <summary>
        /// GetRageMultiplier uses the same 0.05 step and the same cap of 5 as literals.
        /// </summary>
        internal const double RankBonusStep = 0.05;
        internal const double RankBonusBase = 0.1;
        internal const int MaxRankLevel = 5;
        internal const int FlagFirst = 0;
        internal const int FlagSecond = 1;
        internal const int FlagThird = 2;
        internal const int FlagFourth = 3;
        internal const int FlagFifth = 4;
        internal int PendingAmount;
        internal float CritBonus;
        internal long GoldBonus;
        internal float SpeedBonus;
        internal float ArmorBonus;
        internal int ExtraLives;
        internal bool HasRushBuff;
        internal bool HasVoidBuff;
        internal bool HasStormBuff;
        internal bool HasFreezeBuff;
        private bool bonusAnnounced;
        private float textPulse;
        private int lastScore;
        private float scoreAnim;
        private string lastStatusText;
        private Vector2 HeaderSize;
        private Vector2 TitleSize;
        private Vector2 SubtitleSize;
        private Vector2 ScoreLabelSize;
        private Vector2 TimerLabelSize;
        private Vector2 HintSize;
        private Vector2 FooterSize;
        private Vector2 ButtonSize;
        private Vector2 HintSize2;
        private bool IsTextMeasured;
        internal ModifierRoller Encounter2;
        private StatusPanel Hud2;
        private WavePanel ReplayRecorder;
        private Building pendingUnit;
        private Microsoft.Xna.Framework.Point pendingOrigin;
        private bool hasPendingMove;
        private const int CellSize = 48;
        private List<HoverButton> Embers;
        private AlphaTestEffect alphaEffect;
        private bool IsResizing;
        private TextAnchor stageLabel;
        private TextAnchor killLabel;
        private TextAnchor chargeLabel;
        private TextAnchor goldLabel;
        private TextAnchor scoreLabel;
        private TextAnchor timeLabel;
        private TextAnchor stateLabel;
        private TextAnchor xpLabel;
        private string lastTitle;
        private TextAnchor titleLabel;
        private Color titleColor;
        private string helpText;
        private Vector2 helpSize;
        private const string BossActiveText = ":: BOSS ACTIVE ::";
        private bool footerMeasured;
        private Vector2 footerSize;
        private string bossName;
        private Vector2 bossNameSize;
        private Microsoft.Xna.Framework.Color bossNameColor;
        private object lastBoss;
        private string bossSubtitle;
        private TextAnchor barLabel;
        private CustomMapData loadedMap;
        public CustomMapData CurrentMap;
        private CharacterSelectPanel characterSelect;
        private bool isWaitingInput;
        private bool inputConsumed;
        internal const float OffscreenMargin = 600f;
        private const float HeaderHeightRatio = 0.135f;
        private const float SidebarWidthRatio = 0.095f;
        private const float FooterHeightRatio = 0.095f;
        private Rectangle bounds;
        private const int SlotCount = 6;
        private Building hoverBuilding;
        private string hoverKey;
        private const byte StepIdle = 0;
        private const byte StepStarting = 1;
        private const byte StepRunning = 2;
        private const byte StepPaused = 3;
        private const byte StepEnding = 4;
        private const byte StepEnded = 5;
        private const byte StepClosed = 6;
        private bool tutorialActive;
        private float JumpHeight;
        private long Reward;
        private bool shopOpen;
        private bool ColdPhase;
        private bool TurnLocked;
        private bool inventoryOpen;
        private const double BlendRate = 0.14;
        public const int MaxEntries = 10;
        private bool RollPending;
        private Building GuardEnemy;
        private int guardIndex;
        private bool dragging;
        private bool FirePhase;
        private bool selectionLocked;
        private bool IcePhase;
        private float SpawnRate;
        private int SpawnLane;
        private const float SpawnRateCap = 60f;
        private float CooldownTimer;
        private string BannerTitle;
        private string BannerSubtitle;
        private Microsoft.Xna.Framework.Color BannerColor;
        internal const int NoTargetId = -100;
        internal const int AnyTargetId = -101;
        internal const float WaveInterval = 60f;
        private float WaveTimer;
        internal const float WaveWarning = 30f;
        internal bool HasStartTime;
        internal bool isAutoPlay;
        internal const float StartDelay = 5f;
        private double FadeTimer;
        internal long PlayerScore;
        internal long RivalScore;
        private bool scoreSynced;
        private bool scoreChanged;
        internal const int MatchSeconds = 300;
        internal const int OvertimeSeconds = 30;
        internal BattleScreen InputController;
        internal const int MaxRounds = 3;
        internal float glowTimer;
        internal const float GlowPeriod = 90f;
        internal const float GlowDuration = 300f;
        internal float ShieldStrength;
        internal bool CanDamage;
        internal bool IsBossTurn;
        internal bool Invulnerable;
        private bool isTurnLocked;
        private float turnTimer;
        private bool turnEnded;
        internal global::Items.ItemDefinition Held;
        internal LootPicker helmet;
        internal ResultDialog AnimationPlayer;
        private Building focusedBuilding;
        private float focusTimer;
        private float focusDuration;
        internal RewardDialog Sound;
        internal DeathScreen ScoreBoard;
        internal global::Hud.UpgradeScreen OverlayMenu;
        private bool IsTimeUpQueued;
        internal CombinePanel BannerOverlay;
        internal LootSpinPanel MusicPlayer;
        internal LootChoicePanel EventBanner;
        internal ShrinePanel CommandBar;
        internal SidePanel Sidebar;
        internal ChoiceOverlay HintPanel;
        internal Setting CurrentRoomKind;
        internal bool ForceSpecial;
        internal bool ForceElite;
        internal bool ForceTreasure;
        internal bool ForceRest;
        internal bool ImplodeQueued;
        internal bool ImplodeArmed;
        internal int ImplodeCount;
        internal Microsoft.Xna.Framework.Color? OverrideTint;
        internal int ShieldTurns;
        internal int ShieldMax;
        internal int StreakCount;
        internal int StreakBest;
        internal int StreakBonus;
        internal bool LootPending;
        internal int PendingSpawns;
        internal int SpawnedCount;
        internal int SpawnLimit;
        internal int SpawnWave;
        internal bool ImplosionPending;
        internal int ComboCount;
        internal const int ComboStep = 2;
        internal const int ComboMax = 5;
        internal const int ComboDecay = 3;
        internal const int ComboCap = 50;
        internal const float EliteHealthScale = 1.3f;
        internal const float BossHealthScale = 1.55f;
        internal const float LoopScale = 1.04f;
        private const float FadeStep = 0.15f;
        private bool isClosing;
        public const int MaxScore = 100000;
        private int retryCount;
        private long sessionStartTicks;
        private bool sessionChecked;
        private bool sessionValid;
        private long lastSessionCheck;
        private Task<AccountApiResult> sessionTask;
        internal const float BonusScale = 1.5f;
        private bool bannerShown;
        private int stage2;
        private const double BannerDistance = 160d;
        private const double BannerSeconds = 1.5;
        internal PlayerSession ActiveDialog2;
        /// <summary>
        /// Null means no trigger is stored; the tuple carries an id and a campaign flag.
        /// </summary>
        private (long Id, bool IsCampaign)? pendingDialogTrigger;

        /// <summary>
        /// True only when paused, no dialog is set and nothing is loading; an open dialog hides the
        /// pause state.
        /// </summary>
        public bool IsPausedAndHidden()
        {
            return this.IsPaused2 && this.ActiveDialog == null && !this.IsLoading;
        }

        public bool IsNotDialogActive()
        {
            return this.ActiveDialog == null && !this.IsLoading;
        }

        /// <summary>
        /// While ActiveDialog is set this does nothing, so the pause flag stays frozen for as long
        /// as a dialog object exists.
        /// </summary>
        public void TogglePause()
        {
            if (this.ActiveDialog != null)
                return;
            this.IsPaused2 = !this.IsPaused2;
        }

        /// <summary>
        /// `&amp;&amp;` binds tighter than `||`, so this reads as a list of blocking clauses. No
        /// dialog or transition, inactive level, loading, a dialog that is not host, no action
        /// taken yet, a layout with ScoreValue below ActionLimit (for example 3 &lt; 5), a layout
        /// during the boss turn, or a null or empty ActiveLevel each return false. The null test on
        /// ActiveLevel must stay ahead of HasEnemies, because short-circuiting is what keeps that
        /// read safe.
        /// </summary>
        public bool CanOpenMenu()
        {
            if (!this.IsPlayable() || !this.IsLevelActive || this.IsLoading || this.ActiveDialog != null && !this.ActiveDialog.IsHost || !this.ActionTaken || this.HasActiveLayout() && this.ScoreValue < this.ActionLimit || this.HasActiveLayout() && this.IsBossTurn || this.ActiveLevel == null || !this.ActiveLevel.HasEnemies)
                return false;
            // Even when every clause passes, one living enemy whose lane AutoBuilder counts as an
            // auto team blocks the menu.
            foreach (Enemy enemy in this.ActiveLevel.ActiveEnemies)
            {
                if (enemy.IsAlive() && AutoBuilder.IsAutoTeam(enemy.Lane))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Gated by CanOpenMenu, which has already rejected a null ActiveLevel, so the reset below
        /// runs on every call that gets past the gate.
        /// </summary>
        public void TryStartBoss()
        {
            if (!this.CanOpenMenu())
                return;
            EnemySpawner activeLevel = this.ActiveLevel;
            if (activeLevel != null)
                activeLevel.Reset();
            // Plays the sound from EffectHost, then posts the boss warning as a new message whose
            // timer starts at 0.
            global::Effects2.AudioManager.PlaySoundAt(this.EffectHost.Effect24(), 1f, null, null, 5000f);
            this.Messages.Add(StringTable.BossWarning());
            this.MessageTimes.Add(0.0f);
        }

        internal bool IsNotActing()
        {
            return !this.ActionTaken;
        }

        public TimeSpan GetElapsedTime() => this.ElapsedTime;

        private void SetElapsedTime(TimeSpan value) => this.ElapsedTime = value;

        internal ParticleSystem GetParticleSystem() => this.ParticleEffect;

        private void SetParticleSystem(ParticleSystem value) => this.ParticleEffect = value;

        internal LightRenderer GetCamera() => this.Camera;

        /// <summary>
        /// Lighting is 0 whenever a layout is active or dynamic lighting is off in settings;
        /// otherwise the brightness comes from LightingSource.
        /// </summary>
        internal float GetLightingLevel() => !this.HasActiveLayout() && SettingsManager.Current.DynamicLighting ? this.LightingSource.GetBrightness() : 0.0f;

        public static float GetUiScale() => GameSession.UiScale;

        private static void SetUiScale(float value) => GameSession.UiScale = value;

        /// <summary>
        /// Skipped while the left button is held, so the scale never changes under a press in
        /// progress; a later call after release picks up the setting. The clamp keeps a setting of
        /// 3 at 2 and a setting of 0.2 at 0.5.
        /// </summary>
        private static void RefreshUiScale()
        {
            if (Mouse.GetState().LeftButton == ButtonState.Pressed)
                return;
            GameSession.UiScale = MathHelper.Clamp(SettingsManager.Current.UiScale, 0.5f, 2f);
        }

        /// <summary>
        /// Uniform scale matrix built from the current UiScale, suitable for a sprite batch
        /// transform.
        /// </summary>
        internal static Microsoft.Xna.Framework.Matrix GetUiScaleMatrix() => Microsoft.Xna.Framework.Matrix.CreateScale(GameSession.GetUiScale());

        /// <summary>
        /// Always starts at 0,0 and uses the session's stored screen size, not the device viewport.
        /// </summary>
        public static Viewport GetScreenViewport() => new Viewport(0, 0, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight);

        /// <summary>
        /// Scales against a 1080-pixel-high viewport. A height of 720 gives 0.667, 2160 gives 2
        /// clamped to 1.6, and 480 gives 0.444 raised to 0.55.
        /// </summary>
        public float GetViewScale() => MathHelper.Clamp((float)this.GraphicsDevice.Viewport.Height / 1080f, (float)0.55, 1.6f);

        public KeyboardState GetKeyboardState() => this.previousKeyboard;

        /// <summary>
        /// True only when a dialog is pending and none is yet set.
        /// </summary>
        public bool IsInteractive() => this.isDialogPending && this.IsNoDialog();

        /// <summary>
        /// Shield level is ImpossibleTier when HasShield is set, else 0. The checks below compare
        /// this and the boost level against fixed thresholds.
        /// </summary>
        internal int GetShieldLevel() => !this.HasShield ? 0 : this.ImpossibleTier;

        internal int GetBoostLevel() => !this.HasBoost ? 0 : this.BoostLevel;

        /// <summary>
        /// Either track can satisfy this: shield 3 or higher, or boost 6 or higher. Boost 6 also
        /// drops GetBoostMultiplier to 0.7.
        /// </summary>
        internal bool HasHeavyShield() => this.GetShieldLevel() >= 3 || this.GetBoostLevel() >= 6;

        internal bool HasStrongShield() => this.GetShieldLevel() >= 4;

        /// <summary>
        /// The thresholds run the other way round from HasHeavyShield: shield needs 5, while boost
        /// needs only 3.
        /// </summary>
        internal bool HasFortifiedDefense() => this.GetShieldLevel() >= 5 || this.GetBoostLevel() >= 3;

        /// <summary>
        /// A step function rather than a ramp: boost levels 0–3 give 0, and every level from 4 up
        /// gives 2.
        /// </summary>
        internal int GetBoostTier() => this.GetBoostLevel() < 4 ? 0 : 2;

        internal bool HasMaxBoost() => this.GetBoostLevel() >= 5;

        internal float GetBoostMultiplier() => this.GetBoostLevel() < 6 ? 1f : 0.7f;

        internal bool HasUltimateBoost() => this.GetBoostLevel() >= 7;

        internal bool HasAnyPowerUp() => this.HasShield || this.HasBoost;

        /// <summary>
        /// When HasBoost is set this returns BoostLevel; otherwise it returns ImpossibleTier
        /// whether or not HasShield is set.
        /// </summary>
        internal int GetActiveLevel() => !this.HasBoost ? this.ImpossibleTier : this.BoostLevel;

        internal Building GetPendingEntity() => this.PendingEntity;

        internal void SetPendingEntity(Building building) => this.PendingEntity = building;

        internal Enemy GetActiveEntity() => this.ActiveEntity;

        internal void SetActiveEntity(Enemy enemy) => this.ActiveEntity = enemy;

        public float GetMenuAlpha() => this.MenuAlpha;

        private void SetMenuAlpha(float value) => this.MenuAlpha = value;

        public void ResetMenuAlpha() => this.SetMenuAlpha(180f);

        /// <summary>
        /// Prefers player and falls back to FallbackScreen when player is null; the result is null
        /// if both are.
        /// </summary>
        public Caster GetCurrentScreen() => this.player ?? this.FallbackScreen;

        public bool GetIsFading() => this.IsFading;

        private void SetIsFading(bool value) => this.IsFading = value;

        internal bool HasListeners() => this.Listeners.Count > 0;

        internal int GetListenerCount() => this.Listeners.Count;

        internal bool IsListener(Building building) => this.Listeners.Contains(building);

        public static GameSession GetInstance() => GameSession.Instance;

        private static void SetInstance(GameSession session) => GameSession.Instance = session;

        private bool IsNoDialog() => this.ActiveDialog == null;

        public List<string> GetMessageLog() => this.Captions;

        private void SetMessageLog(List<string> captions) => this.Captions = captions;

        public bool GetIsMenuOpen() => this.IsMenuOpen;

        public void SetIsMenuOpen(bool value) => this.IsMenuOpen = value;

        internal bool IsSeen(int id) => this.SeenIds.Contains(id);

        internal bool IsBlockedId(int id) => this.BlockedIds.Contains(id);

        internal bool IsTagged(int id) => this.TaggedIds.Contains(id);

        internal bool HasMarkedId(int id) => this.MarkedIds.Contains(id);

        internal bool IsHidden(int id) => this.HiddenIds.Contains(id);

        internal bool IsLocked(int id) => this.LockedIds.Contains(id);

        /// <summary>
        /// An id missing from CountByCell counts as 0.
        /// </summary>
        internal int GetCellCount(int id) => !this.CountByCell.TryGetValue(id, out int num) ? 0 : num;

        /// <summary>
        /// Missing ids give 0 and stored levels are capped at 4, so a stored 7 reads as 4.
        /// </summary>
        internal int GetCellLevel(int id) => !this.LevelByCell.TryGetValue(id, out int num) ? 0 : Math.Min(num, 4);

        /// <summary>
        /// Adds 0.1 per cell level, so level 3 gives 0.3 and the cap gives 0.4; sentinel ids always
        /// get 0.
        /// </summary>
        internal float GetLevelBonus(int id) => !GameSession.IsSentinel(id) ? (float)this.GetCellLevel(id) * 0.1f : 0.0f;

        /// <summary>
        /// 0.75 for ids in MarkedIds, 0.5 for all others.
        /// </summary>
        internal float GetMarkedFactor(int id) => !this.HasMarkedId(id) ? 0.5f : 0.75f;

        /// <summary>
        /// Reads BonusByCell through GetCount, which is a separate source from the MarkedIds set
        /// used by HasMarkedId.
        /// </summary>
        internal bool IsMarked(int id) => GetCount(this.BonusByCell, id) > 0;

        /// <summary>
        /// Sentinel ids get 1 unchanged. Other ids get 0.5 when IsMarked is true, otherwise 1,
        /// times GetDamageScale; a marked id with a scale of 1.2 gives 0.6.
        /// </summary>
        internal float GetDamageFactor(int id) => !GameSession.IsSentinel(id) ? (this.IsMarked(id) ? 0.5f : 1f) * this.GetDamageScale() : 1f;

        /// <summary>
        /// Read-and-clear: returns true once per time IsGameOver is set, then false until it is set
        /// again.
        /// </summary>
        internal bool ConsumePendingFlag()
        {
            if (!this.IsGameOver)
                return false;
            this.IsGameOver = false;
            return true;
        }

        public Dictionary<int, HashSet<string>> GetTagsByCategory() => this.TagsByCategory;

        /// <summary>
        /// A category with no entry returns false instead of throwing.
        /// </summary>
        public bool HasTagInCategory(int category, string tag) => this.GetTagsByCategory().TryGetValue(category, out HashSet<string> objSet) && objSet.Contains(tag);

        internal MinimapPanel GetGameState() => this.Minimap;

        /// <summary>
        /// Does nothing when Leaderboard is null.
        /// </summary>
        public void ShowInBrowser(Building building) => this.Leaderboard?.FilterBySpell(building);

        internal Texture2D GetParticleTexture() => this.ParticleTexture;

        internal bool GetIsReady() => this.HasActiveLayout() && this.IsRanked;

        /// <summary>
        /// Treats the texture as a horizontal strip of six equal frames and clamps the index to
        /// 0–5. A 384-wide texture gives 64-pixel frames, and frame 9 lands at x = 320. Integer
        /// division drops any remainder: a width of 100 gives 16-pixel frames and leaves 4 pixels
        /// unused on the right.
        /// </summary>
        internal static Rectangle GetFrameRect(Texture2D texture, int frame)
        {
            int num = texture.Width / 6;
            return new Rectangle(Math.Clamp(frame, 0, 5) * num, 0, num, texture.Height);
        }

        /// <summary>
        /// Scales the frame uniformly to fit the target, then centres it, so the aspect ratio is
        /// kept. A 64×64 frame in a 200×100 target scales by 1.5625 to 100×100 and is offset 50
        /// pixels in x. Alpha fades a white tint.
        /// </summary>
        internal static void DrawFrame(SpriteBatch batch, Texture2D texture, int frame, Rectangle target, float alpha = 1f)
        {
            Rectangle rectangle = GameSession.GetFrameRect(texture, frame);
            float num = Math.Min((float)target.Width / (float)rectangle.Width, (float)target.Height / (float)rectangle.Height);
            int width = (int)((double)rectangle.Width * (double)num);
            int height = (int)((double)rectangle.Height * (double)num);
            batch.Draw(texture, new Rectangle(target.X + (target.Width - width) / 2, target.Y + (target.Height - height) / 2, width, height), new Rectangle?(rectangle), Microsoft.Xna.Framework.Color.White * alpha);
        }

        public bool IsTransitionActive() => this.IsTransitioning;

        private void SetTransitionActive(bool value) => this.IsTransitioning = value;

        internal AutoBuilder GetGameSession() => this.Encounter;

        /// <summary>
        /// Returns IsGameOver2, which is a different field from the IsTransitioning flag read by
        /// IsTransitionActive.
        /// </summary>
        public bool GetIsTransitioning() => this.IsGameOver2;

        /// <summary>
        /// A transition in progress counts as playable even while ActiveDialog is set.
        /// </summary>
        public bool IsPlayable() => this.IsNoDialog() || this.IsTransitionActive();

        /// <summary>
        /// Always stores the flag. Only when it is cleared while a dialog is set and the profile
        /// has no token does it post the session-lost notice and call ResetGame.
        /// </summary>
        public void SetDialogActive(bool active)
        {
            this.SetTransitionActive(active);
            if (active || this.ActiveDialog == null || PlayerProfile.HasToken)
                return;
            this.Messages.Add(StringTable.SessionLostNotice());
            this.MessageTimes.Add(0.0f);
            this.ResetGame();
        }

        /// <summary>
        /// The division tier, clamped to 0–5, applies only with no dialog, a power-up and a token,
        /// and with no visible grid, board, active layout or exit; otherwise the result is 0. A
        /// null Grid counts as not visible. The `&amp;` evaluates both operands before `&amp;&amp;`
        /// joins the token check.
        /// </summary>
        internal int GetScoreTier() => !(this.IsNoDialog() & this.HasAnyPowerUp() && PlayerProfile.HasToken) || this.Grid?.IsVisible() == true || this.HasBoard() || this.HasActiveLayout() || this.HasExit() ? 0 : Math.Clamp(PlayerProfile.Division, 0, 5);

        /// <summary>
        /// Needs GetIsReady, meaning an active layout and a ranked run, plus a token; the roguelike
        /// level is then clamped to 0–5.
        /// </summary>
        internal int GetRageLevel() => !this.GetIsReady() || !PlayerProfile.HasToken ? 0 : Math.Clamp(PlayerProfile.RoguelikeLevel, 0, 5);

        /// <summary>
        /// Level 0 gives 1.0, but level 1 jumps to 1.15, and each further level adds 0.05. Level 3
        /// gives 1.25, and level 5 gives 1.35.
        /// </summary>
        internal double GetRageMultiplier() => this.GetRageLevel() > 0 ? 1.1 + 0.05 * (double)this.GetRageLevel() : 1.0;

        /// <summary>
        /// Same clamp as GetRageLevel, but it needs only an active layout and a token, not a ranked
        /// run.
        /// </summary>
        internal int GetBossLevel() => !this.HasActiveLayout() || !PlayerProfile.HasToken ? 0 : Math.Clamp(PlayerProfile.RoguelikeLevel, 0, 5);

        internal bool HasBossLevelOne() => this.GetBossLevel() >= 1;

        internal bool HasBossLevelTwo() => this.GetBossLevel() >= 2;

        internal bool HasBossLevelThree() => this.GetBossLevel() >= 3;

        internal bool HasBossLevelFour() => this.GetBossLevel() >= 4;

        internal bool HasBossLevelFive() => this.GetBossLevel() >= 5;

        internal int CountUnlockedFlags()
        {
            int count = 0;
            for (int index = 0; index < this.Flags.Length; ++index)
            {
                if (this.Flags[index])
                    ++count;
            }
            return count;
        }

        /// <summary>
        /// False when the session is not ready or the index is outside Flags, so a bad index never
        /// throws.
        /// </summary>
        internal bool IsFlagUnlocked(int index) => this.GetIsReady() && index >= 0 && (index < this.Flags.Length && this.Flags[index]);

        /// <summary>
        /// One level above the clamped roguelike level, never above 5: level 2 gives 3, level 5
        /// gives 5, and a negative level gives 1.
        /// </summary>
        internal int GetNextLevelCap() => Math.Min(5, Math.Clamp(PlayerProfile.RoguelikeLevel, 0, 5) + 1);

        internal void ClearUnlockedFlags()
        {
            for (int index = 0; index < this.Flags.Length; ++index)
                this.Flags[index] = false;
        }

        /// <summary>
        /// 0 without a token; otherwise the rank index that ProgressionTable derives from the
        /// roguelike points.
        /// </summary>
        internal int GetBonusScore() => !PlayerProfile.HasToken ? 0 : ProgressionTable.RankIndex(PlayerProfile.RoguelikePoints);

        /// <summary>
        /// Unknown keys read as 0 rather than throwing.
        /// </summary>
        internal int GetCounter(string key)
        {
            int num;
            return !this.CounterValues.TryGetValue(key, out num) ? 0 : num;
        }

        /// <summary>
        /// Returns multipliers to 1, bonuses, lives and the pending amount to 0, and buff flags to
        /// false, and clears the counters and the announced flag. The early return for a null
        /// OverlayMenu skips only the Close call, because every reset has already run.
        /// </summary>
        internal void ResetGameState()
        {
            this.PendingAmount = 0;
            this.bonusAnnounced = false;
            this.CounterValues.Clear();
            this.AttackMultiplier = this.DefenseMultiplier = this.SpeedMultiplier = 1f;
            this.CritBonus = 0.0f;
            this.GoldBonus = 0L;
            this.SpeedBonus = this.ArmorBonus = 0.0f;
            this.ExtraLives = 0;
            this.HasRushBuff = this.HasVoidBuff = this.HasStormBuff = this.HasFreezeBuff = false;
            global::Hud.UpgradeScreen overlayMenu = this.OverlayMenu;
            if (overlayMenu == null)
                return;
            overlayMenu.Close();
        }

        /// <summary>
        /// Runs only with an active layout and a token. The pending amount is five times the bonus
        /// score, so rank index 3 gives 15. That value is stored even when it ends up not positive,
        /// and in that case no message is posted.
        /// </summary>
        internal void LogDefeatMessage()
        {
            if (!this.HasActiveLayout() || !PlayerProfile.HasToken)
                return;
            this.PendingAmount = 5 * this.GetBonusScore();
            if (this.PendingAmount <= 0)
                return;
            // Builds the notice from the string-table parts around the rank label and amount, adds
            // it with a 0 timer and marks the bonus as announced; ResetGameState clears both the
            // amount and the flag.
            this.Messages.Add($"{StringTable.RankBonusPrefix()}{PlayerProfile.RoguelikeLabel}{StringTable.RankBonusInfix()}{this.PendingAmount}{StringTable.RankBonusSuffix()}");
            this.MessageTimes.Add(0.0f);
            this.bonusAnnounced = true;
        }
    }
}
