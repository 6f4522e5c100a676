/*
 * Keeps the game-wide state of a MonoGame game as fields and constants, and this part exposes
 * accessors, predicates and a few drawing helpers over that state. DrawHud builds one
 * CardHud.FrameInput value for each draw. It places the card panel by the screen width and other
 * panels, and takes element textures and a shader effect that are each built or loaded lazily and
 * then cached. A static instance and a static UI scale let static helpers such as GetViewport and
 * GetUiMatrix reach the current game and its scale. The bonus accessors turn the BonusLevel and
 * BonusTier values into threshold checks, and report zero while their Has flags are off.
 * StartEvent acts only after CanStartEvent has passed its chain of guard checks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EvvaBex.Settings;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Cache for LoadElementTextures: null until the first full build succeeds, then returned
        /// as is on every later call.
        /// </summary>
        private Texture2D[] elementTextures;
        /// <summary>
        /// Result of the single content load done by LoadEffect; it stays null if that load threw.
        /// </summary>
        private Effect loadedEffect;
        /// <summary>
        /// Set before the load is attempted, so a failed load is not retried and LoadEffect keeps
        /// returning null afterwards.
        /// </summary>
        private bool effectLoadAttempted;
        internal GraphicsDeviceManager Graphics;
        private SpriteBatch spriteBatch;
        private Texture2D buttonTexture;
        internal Texture2D PixelTexture;
        private Texture2D pixelTexture;
        private Texture2D cursorTexture;
        private Effect effect;
        public static float DefaultScale;
        private const float MaxZoom = 2f;
        private bool menuOpen;
        /// <summary>
        /// Read through Elapsed and written through SetElapsed; DrawHud passes its TotalSeconds to
        /// the HUD as the frame time.
        /// </summary>
        private TimeSpan elapsed;
        internal Myra.Graphics2D.UI.Desktop UiDesktop;
        internal global::Game.Ui.DesktopMenu ScreenManager;
        private ParticleSystem particles;
        private bool hasActiveLights;
        internal global::Buffers.b SelectionListener;
        public SpriteFont Font;
        public SpriteFont FontMedium;
        public SpriteFont AltFont;
        public int ScreenWidth;
        public int ScreenHeight;
        public global::Gameplay.Ui.Battle ActiveBattle;
        private bool chatVisible;
        private Rectangle anchorBounds;
        private bool hasFocus;
        private Rectangle nameBoxBounds;
        private bool hudReady;
        private bool isMenuOpen;
        internal KeyboardState Keyboard;
        private bool inputLocked;
        internal bool HudVisible;
        private bool isSuspended;
        internal Atlas pixelTexture2;
        internal global::Boss.r AudioPlayer;
        internal global::Boss.n BackgroundRenderer;
        internal global::Gameplay.Ui.i InputMapper;
        internal SoundBank Hud;
        internal global::Game.DungeonMap tileMap;
        internal global::Game.PlayerState Player;
        internal global::Game.EnemySpawner Enemies;
        /// <summary>
        /// One of the flags CanStartEvent requires before an event may start.
        /// </summary>
        internal bool CanSpawn;
        private bool isBossPaused;
        internal bool IsBattleOpen;
        private float fadeTimer;
        /// <summary>
        /// CanStartEvent compares this against MinCombo, but only while IsWorldReady is true.
        /// </summary>
        public int ComboCount;
        public int MaxCombo;
        private bool hasShield;
        /// <summary>
        /// AreControlsEnabled returns the negation of this flag, while CanStartEvent requires it to
        /// be true.
        /// </summary>
        internal bool ControlsLocked;
        private float cooldownTimer;
        private const float DefaultCooldown = 120f;
        private c particles2;
        private c highlights;
        internal d Camera;
        internal global::Gameplay.Ui.BackgroundRenderer Board;
        internal global::Gameplay.Ui.DifficultySelectMenu DifficultyState;
        internal global::Gameplay.Ui.DifficultyProfile CurrentProfile;
        /// <summary>
        /// While false, GetBonusLevel reports 0 whatever BonusLevel holds.
        /// </summary>
        internal bool HasBonusLevel;
        /// <summary>
        /// While false, GetBonusTier reports 0, and GetActiveBonus falls back to BonusLevel.
        /// </summary>
        internal bool HasBonusTier;
        internal MouseState PreviousMouse;
        internal global::Buffers.SlotRenderer CameraController;
        private global::Gameplay.Ui.Item effectSystem;
        private Vector2 cameraOffset;
        private global::Boss.GameContext CurrentTarget;
        private global::Game.Creature CurrentSpell;
        private global::Boss.T enemySpawner;
        public Hero Hero;
        private Hero PendingHero;
        public int FrameCount;
        private const float MaxSpeed = 180f;
        /// <summary>
        /// ResetSpeed writes 180 here, the same value as MaxSpeed.
        /// </summary>
        private float speed;
        private double lastUpdateTime;
        private double broadcastTimer;
        private float lerpAmount;
        private bool isActive;
        private Rectangle leftBounds;
        private Rectangle actionButtonBounds;
        private Rectangle abilityButtonBounds;
        private HeroAbility pendingItem;
        private bool dragging;
        private bool dragMoved;
        private Point dragStart;
        private const int GridSize = 12;
        private global::Boss.GameContext lastClickedPiece;
        private const double SwipeThreshold = 0.4;
        private Point? dragStart2;
        internal int AttackDamage;
        private float attackRange;
        private const float Friction = 0.85f;
        private float idleTimer;
        private Texture2D glowTexture;
        private float animTime;
        private float fadeAlpha;
        private object lastSource;
        private bool isBossActive;
        private bool sourceChanged;
        private const int PanelWidth = 320;
        private const int PanelHeight = 60;
        private const int PanelPadding = 12;
        private const int ButtonHeight = 60;
        private float glowTime;
        private float emberTime;
        private bool initialized;
        internal global::Gameplay.Ui.Item DraggedItem;
        private bool hasAccount;
        private bool isLoaded;
        /// <summary>
        /// Backing field for the static Instance accessor; it is null until OnAccountSelected
        /// assigns it, so static helpers that use Instance depend on that call.
        /// </summary>
        private static MainGame instance;
        private bool isInitialized;
        private int selectedIndex;
        private Rectangle menuBounds;
        private Rectangle buttonBounds;
        private bool isDraggingSlider;
        private Rectangle muteButton;
        private global::Game.Tile[,] tileGrid;
        public bool IsGameOver;
        public global::Boss.GameContext PlayerTarget;
        internal bool IsEnemyAlive;
        private Rectangle hitBox;
        private global::Buffers.RewardScreen extraPanelOne;
        internal global::Game.Ui.Inventory DialogBox;
        private bool hasRolledItems;
        internal global::Game.Ui.DialogBox Scoreboard;
        private global::Buffers.G dialogue;
        internal global::Game.Ui.DialogState Synchronizer;
        private bool HasSaveLoaded;
        public Rectangle GridBounds;
        private bool isHidden;
        internal global::Buffers.ModalDialog Highlight;
        internal global::Boss.x MessageLog;
        internal int Score;
        internal bool ScoreChanged;
        internal int Lives;
        internal bool IsGodMode;
        internal int Level;
        internal int Wave;
        internal bool IsWaveActive;
        internal bool IsRespawning;
        private bool hasScaledTimer;
        internal bool IsPurchased;
        internal bool HasPendingAction;
        private KeyboardState previousKeyboard;
        private int pendingCount;
        private global::Game.EntityPainter entityPainter;
        private bool isPlaying;
        private global::Buffers.BackgroundPainter backgroundPainter;
        private EvvaBex.Leaderboard.EvvabexLeaderboard leaderboard;
        private global::Game.Ui.SettingsMenu profile;
        private global::Buffers.SettingsPanel ammoBar;
        private bool isLoadingShown;
        private global::Game.Ui.AccountScreen errorDialog;
        private bool ignoreInput;
        private global::Buffers.h craftingMenu;
        private Texture2D backgroundTexture;
        private bool isCrafting;
        private bool isLocked;
        private int comboCount;
        private DateTime lastSaveTime;
        internal bool IsTutorialActive;
        private global::Game.Ui.Achievements2 achievements;
        private bool hoverActive;
        private global::Game.Ui.MenuButton focusedButton;
        private EvvaBex.MapEditor.MapEditorScreen mapEditor;
        private EvvaBex.MapEditor.MapListScreen mapList;
        private global::Game.Ui.MainMenu mapPreview;
        private bool customMapPending;
        private bool isNewMap;
        private int mapIndex;
        private int completedSteps;
        private bool isMapLoaded;
        private float mapScale;
        private Action onComplete;
        private global::Game.Ui.AccountScreen2 accountScreen;
        private bool awaitingChoice;
        private global::Gameplay.Ui.AccountSession accountSession;
        private bool isLoadingScreen;
        private global::Gameplay.Ui.BossTrigger bossTrigger;
        /// <summary>
        /// Exposed through IsQuitting.
        /// </summary>
        private bool isBusy;
        internal const double TickInterval = 0.05;
        internal const double SlowTickInterval = 0.1;
        internal const int MaxBatchSize = 5;
        internal const int StateIdle = 0;
        internal const int StateRunning = 1;
        internal const int StatePaused = 2;
        internal const int StateFinished = 3;
        internal const int StateFailed = 4;
        internal int RankTreePoints;
        internal float ArmorMult;
        internal long ElapsedTime;
        internal float FogDensity;
        internal float HealthMult;
        internal int Charges;
        internal bool HasBlade;
        internal bool HasShield;
        internal bool HasBoots;
        internal bool HasCloak;
        private bool IsLoading;
        private float flashTimer;
        private int flashCount;
        private float fps;
        private string fpsText;
        private Vector2 cursorPosition;
        private Vector2 line1Size;
        private Vector2 headerTextSize;
        private Vector2 exitPoint;
        private Vector2 labelSize;
        private Vector2 activeLabelSize;
        private Vector2 buttonLabelSize;
        private Vector2 acceleration;
        private Vector2 hintSize;
        private bool areLabelsMeasured;
        internal global::Boss.V WorldRenderer;
        private global::Buffers.Director effects2;
        private global::Buffers.i armorManager;
        private global::Boss.GameContext focusTarget;
        private Point dragStartPoint;
        private bool isHovered;
        private const int TileSize = 48;
        private List<global::Game.Ui.MenuButton> menuButtons;
        private AlphaTestEffect alphaEffect;
        private bool isAlphaEnabled;
        private MainGame.PositionedText headerLabel;
        private MainGame.PositionedText coinLabel;
        private MainGame.PositionedText hudLabel;
        private MainGame.PositionedText scoreLabel;
        private MainGame.PositionedText bestLabel;
        private MainGame.PositionedText progressLabel;
        private MainGame.PositionedText dateLabel;
        private MainGame.PositionedText footerLabel;
        private string infoText;
        private MainGame.PositionedText messageLabel;
        private Color messageColor;
        private string notice;
        private Vector2 noticePosition;
        private const string BossBanner = ":: BOSS ACTIVE ::";
        private bool footerMeasured;
        private Vector2 bannerPosition;
        private string bossTitle;
        private Vector2 bossTitleSize;
        private Color bossTitleColor;
        private object syncLock;
        private string footerText2;
        private MainGame.PositionedText bannerLabel;
        private EvvaBex.MapEditor.CustomMapData currentCustomMap;
        public EvvaBex.MapEditor.CustomMapData CurrentMap;
        private global::Game.Ui.LeaderboardPanel leaderboardPanel;
        private bool isAwaitingInput;
        private bool isCustomMapPreview;
        internal const float MinimapSize = 600f;
        private const float ZoomMin = 0.135f;
        private const float ZoomStep = 0.095f;
        private const float ZoomStepAlt = 0.095f;
        private Rectangle minimapBounds;
        private const int MaxSlots = 6;
        private global::Boss.GameContext lastTarget;
        private string lastMessage;
        private const byte PhaseIdle = 0;
        private const byte PhaseStart = 1;
        private const byte PhaseHold = 2;
        private const byte PhaseRelease = 3;
        private const byte PhaseCooldown = 4;
        private const byte PhaseReset = 5;
        private const byte PhaseEnd = 6;
        private Vector2 shakeOffset;
        private const int ButtonWidth = 520;
        private const float MaxDistance = 700f;
        private bool isBatchOpen;
        private AlphaTestEffect alphaEffect2;
        private bool isShadowEnabled;
        private float alpha;
        private long lastFrameTicks;
        private bool isVisible;
        private bool isHealingLocked;
        private bool isSelected;
        private bool isDisabled;
        private const double AnimationSpeed = 0.14;
        public const int MaxPlayers = 10;
        private bool isConnected;
        private bool isReady;
        private global::Boss.GameContext focus;
        private int castCount;
        private bool hovered;
        private bool isPublic;
        private bool isFriendsOnly;
        private bool isRecording;
        private const float RespawnTime = 60f;
        private float implosionTimer;
        private string bannerTitle;
        private string bannerSubtitle;
        private Color bannerColor;
        internal const int NoSelection = -100;
        internal const int InvalidSelection = -101;
        internal const float FrameBudget = 60f;
        private float fireTimer;
        internal const float HealAmount = 30f;
        internal bool Active;
        internal bool IsDefending;
        internal const float DashDistance = 5f;
        private double sessionStart;
        internal long EnemyKills;
        internal long AllyKills;
        private bool isTimeAttack;
        private bool isSurvival;
        internal const int MaxEnemies = 300;
        internal const int MaxItems = 30;
        internal g GameSettings;
        internal const int MaxLives = 3;
        internal float Difficulty;
        internal const float WarningDistance = 90f;
        internal const float DetectRange = 300f;
        internal float Stamina;
        internal bool IsCharging;
        internal bool IsRetreating;
        internal bool IsBlocking;
        private bool ShowTimer;
        private float TimerSeconds;
        private bool SkipNextTick;
        internal global::f.Item ParticleFactory;
        internal global::Game.Ui.CardPainter inventory;
        internal global::Game.Ui.EnemySpawner2 LootTable;
        private global::Boss.GameContext lockedTarget;
        private float aimAngle2;
        private float aimSpeed;
        internal global::Buffers.InputHandler AchievementTracker;
        internal global::Game.Ui.MissionTracker CutsceneDirector;
        internal global::Game.Ui.AchievementLog Achievements;
        private bool ReachedVictory;
        internal global::Buffers.CameraShake WeaponWheel;
        internal global::Game.Ui.Cooldowns Journal;
        internal global::Game.Ui.LightingSystem MapLegend;
        internal global::Game.Ui.Ambience Compass;
        internal global::Game.Ui.EnemySpawner Dispatcher;
        internal global::Game.Ui.TimelinePicker ChatBox;
        internal global::Game.Ui.Selection EmoteWheel;
        internal bool IsChatOpen;
        internal bool IsEmoteOpen;
        internal bool IsMapOpen;
        internal bool IsInventoryOpen;
        internal bool IsSkillTreeOpen;
        internal bool IsQuestOpen;
        internal int PendingSpawns;
        internal Color? HighlightColor;
        internal bool IsFlagged;
        internal bool IsMarked2;
        internal bool IsAwake;
        internal float AttackCooldown;
        internal const float GravityScale = 0.008f;
        internal MainGame.Slot PhysicsBody;
        internal int CooldownAvatar;
        internal int CooldownNova;
        internal int MaxJumps;
        internal int CooldownVolley;
        internal int CooldownExtra;
        internal bool IsGrounded;
        internal int SlideCount;
        internal int CooldownRally;
        internal int CooldownShield;
        internal int CooldownBlink;
        internal bool IsWallSliding;
        internal int FrameIndex;
        internal const int AnimationFrames = 2;
        internal const int WalkFrames = 5;
        internal const int RunFrames = 3;
        internal const int HitStunFrames = 50;
        internal const float ScaleSmall = 1.3f;
        internal const float ScaleMedium = 1.55f;
        internal const float ScaleLarge = 1.04f;
        internal const int MaxStacks = 5;
        internal const double CritMultiplier = 1.15;
        internal const int CritChance = 15;
        internal const double DamageMultiplier = 1.2;
        internal const int MaxLevel = 5;
        internal const int XpPerKill = 50;
        internal int Corruption;
        private int SelectionCount;
        private const float HitChance = 0.15f;
        private bool IsRestored;
        public const int MaxScore = 100000;
        private int bestScore2;
        private MainGame.Choice currentElement;
        private const float MinSpeed = 20f;
        private const float MaxSpeedLimit = 190f;
        private float elementSwapTimer;
        private float fireNovaTimer;
        private float arcTimer;
        private float friction;
        private float bounce;
        private Vector2 lastHeroPosition;
        private float flashIntensity;
        private long CharacterId;
        private bool IsRanked;
        private bool IsFallen;
        private long CharacterPoints;
        private Task<EvvaBex.Leaderboard.AccountApiResult> AccountLookupTask;
        internal const float ScoreMultiplier = 1.5f;
        private bool biomeChanged;
        private int hudBottom;
        private const double TileWidthPixels = 64d;
        private const double ZoomLimit = 1.5;
        private float panelProgress;
        private float hitFlash;
        private float levelUpFlash;
        private double lastInputTime;
        private MouseCursor cursor2;
        private Texture2D cursorImage;
        internal const int ItemIdSword = 91;
        internal const int ItemIdShield = 92;
        internal const int ItemIdBow = 3;
        internal const int MaxStackSize = 100;
        internal const int DefaultStackSize = 100;
        internal const double GrowthRate = 1.08;
        internal const int MaxUpgradeLevel = 6;
        private static int[] upgradeCosts;
        private const int MaxAmmo = 600;
        private const float BoostFactor = 2f;
        private const float SpawnRadius = 1600f;
        private const float SpawnRadiusSq = 3600f;
        private const float ArenaRadius = 1350f;
        private const float SoftCollision = 0.15f;
        private const float HardCollision = 0.2f;
        private const float PursuitRange = 1800f;
        private const float MeleeRange = 20f;
        private const float DashSpeed = 30f;
        private const float RotateSpeed = 30f;
        private const float JumpForce = 75f;
        private const float SprintSpeed = 240f;
        private const float WalkSpeed = 240f;
        private const float TurnRate = 90f;
        private const byte RarityCommon = 1;
        private const byte RarityUncommon = 2;
        private const byte RarityRare = 3;
        private const byte RarityEpic = 4;
        private const byte RarityLegendary = 5;
        private const byte RarityMythic = 6;
        private const double ComboWindow = 6d;
        private const int SlotHead = 0;
        private const int SlotBody = 1;
        private const int SlotLegs = 2;
        private const int SlotFeet = 3;
        private const int SlotHands = 4;
        private const int SlotRing = 5;
        internal const float BaseScale = 1f;
        internal const float MaxScale = 1.5f;
        private const float MinScale = 1.5f;
        private const long RespawnDelayMs = 3000L;
        internal bool IsDirty;
        private float difficultyTimer;
        private float spawnTimer;
        private int ammo;
        private List<int>[] nodeLinks;
        private double[] nextSpawnTimes;
        private float healthRegen;
        private float manaRegen;
        private bool deathHandled;
        private double cooldownLeft;
        private float ambientR;
        private float ambientG;
        private float ambientB;
        private float auraProgress;
        private float dodgeWindow;
        private int comboIndex;
        private bool hasPreviewTowers;
        private double lastHitTime;
        internal int Kills;
        internal int Deaths;
        private float zoomLevel;
        private double fadeDuration;
        private (long, long, float, float, float, float) pathCache;
        internal const int MaxPathLength = 15;
        private bool isPathValid;
        internal const float OneThird = 0.33333334f;
        internal const float AspectRatio = 1.68f;
        internal const float ScreenHeightBase = 780f;
        internal const float BorderWidth = 6f;
        internal const float BorderHeight = 5f;
        private global::Game.DungeonMap cachedBoard;
        private Vector2[][][] pathPoints;
        private float[][][] pathLengths;
        internal const int PanelMaxWidth = 400;
        internal const int MaxBadges = 10;
        internal const int PanelMaxHeight = 470;
        internal const int RowHeight = 90;
        internal const int MaxRows = 100;
        private Rectangle hudBounds;
        internal global::Boss.VersusSession Animator;
        private (long, bool)? pendingAction;

        /// <summary>
        /// Binds the Win32 SystemParametersInfo function from user32.dll, so the call can only
        /// resolve on Windows; the rectangle is passed by ref so the native side can write into the
        /// caller's struct.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref MainGame.WorkAreaRect pvParam, int fWinIni);

        private void DrawHud()
        {
            // Outside endless mode the HUD also needs a ready world and HudVisible; in endless
            // mode those two checks are skipped. In every mode Mode must equal default(L) and both
            // Hero and the pixelTexture2 atlas must exist.
            if (!IsEndlessMode() && (!IsWorldReady() || !HudVisible) || Mode != default(L) || Hero == null || pixelTexture2 == null)
            {
                return;
            }

            // Fills renderLayers, which is the same collection handed to DrawCards at the end, so
            // it must run before the draw call.
            Hero.FillBuffSlots(renderLayers);
            // Default left edge of the card panel is 280 px right of screen centre; at ScreenWidth
            // 1920 this gives 960 + 250 + 30 = 1240.
            float num = ScreenWidth / 2f + 250f + 30f;
            Rectangle rectangle = effects2 != null ? effects2.a() : Rectangle.Empty;
            // If the effects2 panel has a width and its top is above y = 120, the cards start 30
            // px past its right edge instead. This replaces the default outright, so it can move
            // the origin left as well as right; for example, Right = 1500 gives 1530.
            if (rectangle.Width > 0 && rectangle.Y < 120)
            {
                num = (float)(rectangle.Right + 30);
            }

            // When global::Boss.BossAttacks.a() is true, the origin is pushed past a centred band
            // whose width is 46% of the screen, capped at 900 px. At 1920 the band is 883 px, so
            // the limit is (1920 + 883) / 2 + 30 = 1431.5. Math.Max means this only ever moves the
            // origin right.
            if (global::Boss.BossAttacks.a())
            {
                num = Math.Max(num, (float)((float)(ScreenWidth + Math.Min((int)((float)ScreenWidth * 0.46f), 900)) / 2f + 30f));
            }

            MouseState mouseState = global::Boss.MouseInput.A();
            global::Game.Ui.CardHud.FrameInput frameInput = default;
            // Labels use FontMedium when it is loaded and fall back to Font otherwise; values
            // always use Font.
            frameInput.LabelFont = this.FontMedium ?? this.Font;
            frameInput.ValueFont = this.Font;
            frameInput.PixelTexture = pixelTexture2.A();
            frameInput.IconTexture = global::Game.NoiseTexture.BuildNoiseTexture(base.GraphicsDevice);
            // Both of these lines return cached results after their first call, so the loading
            // work is not repeated on each frame.
            frameInput.CardTextures = this.LoadElementTextures();
            frameInput.ShaderEffect = this.LoadEffect();
            // Scale and ViewTransform both come from the static UI scale, so the numeric scale and
            // the matrix always agree.
            frameInput.Scale = MainGame.GetUiScale();
            frameInput.ViewTransform = MainGame.GetUiMatrix();
            // The top edge is fixed at 12 px; only the horizontal position changes with the checks
            // above.
            frameInput.Origin = new Vector2(num, 12f);
            frameInput.PanelWidth = ScreenWidth - 16f;
            frameInput.MousePosition = new Point(mouseState.X, mouseState.Y);
            frameInput.Time = this.Elapsed().TotalSeconds;
            // The frame input is passed with in, so DrawCards reads the struct by readonly
            // reference instead of receiving a copy.
            global::Game.Ui.CardHud.DrawCards(spriteBatch, renderLayers, in frameInput);
        }

        private Texture2D[] LoadElementTextures()
        {
            // The array is stored in the field only after all 14 slots are filled. If any lookup
            // throws, the cache stays null and the next call tries again.
            if (elementTextures != null)
            {
                return elementTextures;
            }

            // Holder is a struct local. It is passed by ref to ResolveTexture so each call works
            // on this same value and not on a copy.
            MainGame.Holder holder;
            holder.Value = pixelTexture2;
            // Fourteen slots: indexes 0 to 10 come straight from the atlas by element, and 11 to
            // 13 go through ResolveTexture with a LocalizedText value. This index order is the
            // order the HUD receives as CardTextures.
            Texture2D[] textures = new Texture2D[14];
            textures[0] = holder.Value.A(EvvaBex.ElementType.Fire);
            textures[1] = holder.Value.A(EvvaBex.ElementType.Poison);
            textures[2] = holder.Value.A(EvvaBex.ElementType.Ice);
            textures[3] = holder.Value.A(EvvaBex.ElementType.Ice);
            textures[4] = holder.Value.A(EvvaBex.ElementType.Nature);
            textures[5] = holder.Value.A(EvvaBex.ElementType.Earth);
            textures[6] = holder.Value.A(EvvaBex.ElementType.None);
            textures[7] = holder.Value.A(EvvaBex.ElementType.Energy);
            textures[8] = holder.Value.A(EvvaBex.ElementType.Spirit);
            textures[9] = holder.Value.A(EvvaBex.ElementType.Ethereal);
            textures[10] = holder.Value.A(EvvaBex.ElementType.Blood);
            textures[11] = ResolveTexture(global::Localization.LocalizedText.U(), EvvaBex.ElementType.Fire, ref holder);
            textures[12] = ResolveTexture(global::Localization.LocalizedText.ak(), EvvaBex.ElementType.Ice, ref holder);
            textures[13] = ResolveTexture(global::Localization.LocalizedText.ab(), EvvaBex.ElementType.Holy, ref holder);
            return elementTextures = textures;
        }

        private Effect LoadEffect()
        {
            if (!effectLoadAttempted)
            {
                effectLoadAttempted = true;
                try
                {
                    // The content name comes from LocalizedText.dd(). Any exception is swallowed
                    // and leaves null, so ShaderEffect in the HUD input may be null.
                    loadedEffect = base.Content.Load<Effect>(global::Localization.LocalizedText.dd());
                }
                catch
                {
                    loadedEffect = null;
                }
            }

            return loadedEffect;
        }

        public bool IsMenuActive()
        {
            // An open menu counts only while no battle is active and the game is not in endless
            // mode; menuOpen alone is not enough.
            return this.menuOpen && this.ActiveBattle == null && !this.IsEndless;
        }

        public bool IsInteractive()
        {
            return this.ActiveBattle == null && !this.IsEndless;
        }

        public void ToggleMenu()
        {
            // During a battle the menu flag is left untouched and GlowHighlighter.Reset is called
            // instead, so the toggle does nothing to the menu until the battle ends.
            if (this.ActiveBattle != null)
            {
                global::Game.Ui.GlowHighlighter.Reset();
                return;
            }

            this.menuOpen = !this.menuOpen;
        }

        public bool CanStartEvent()
        {
            // The guards run from cheap flag checks to the enemy scan, and the first one that
            // fails returns false. Endless mode, a blocked spawn flag, or a state that is neither
            // idle nor loading ends the check at once.
            if (!this.IsIdleOrLoading() || !CanSpawn || IsEndless)
            {
                return false;
            }

            // An active battle blocks the event unless its pbw flag is set; with no battle this
            // check passes.
            if (ActiveBattle != null && !ActiveBattle.pbw)
            {
                return false;
            }

            // ControlsLocked must be true here, which means AreControlsEnabled is returning false
            // whenever an event can start.
            if (!ControlsLocked)
            {
                return false;
            }

            // The combo minimum and the retreat check below apply only while IsWorldReady is true;
            // otherwise both are skipped.
            if (IsWorldReady() && ComboCount < MinCombo)
            {
                return false;
            }

            if (IsWorldReady() && IsRetreating)
            {
                return false;
            }

            // A missing spawner, or one whose E() returns false, blocks the event before any
            // creature is checked.
            if (Enemies == null || !Enemies.E())
            {
                return false;
            }

            // A single creature that still has health and whose OwnerId passes BossTrigger.D is
            // enough to block. An empty list passes this step, so the method returns true.
            foreach (global::Game.Creature creature in Enemies.d())
            {
                if (creature.HasHealth() && global::Gameplay.Ui.BossTrigger.D(creature.OwnerId))
                {
                    return false;
                }
            }

            return true;
        }

        public void StartEvent()
        {
            // The guard is checked again here, so callers may call StartEvent without testing
            // CanStartEvent first; a failed check makes the call a silent no-op.
            if (!this.CanStartEvent())
            {
                return;
            }

            this.Enemies?.n();
            // Plays the Effect24 sound from the Hud bank at volume 1 with two null arguments and a
            // final value of 5000.
            global::Boss.SoundPlayer.A(this.Hud.Effect24(), 1f, null, null, 5000f);
            // One message and one time of 0 are added together, so Messages and LogTimes grow in
            // step here.
            this.Messages.Add(global::Localization.LocalizedText.dE());
            this.LogTimes.Add(0f);
        }

        internal bool AreControlsEnabled()
        {
            return !this.ControlsLocked;
        }

        public TimeSpan Elapsed()
        {
            return this.elapsed;
        }

        private void SetElapsed(TimeSpan value)
        {
            this.elapsed = value;
        }

        internal ParticleSystem Particles()
        {
            return this.particles;
        }

        private void SetParticles(ParticleSystem value)
        {
            this.particles = value;
        }

        internal global::Game.LightLayer GetLighting()
        {
            return this.Lighting;
        }

        internal float GetAmbientLight()
        {
            // Ambient light is returned only while the world is not ready and DynamicLighting is
            // on; in every other case the result is 0.
            if (!this.IsWorldReady() && SettingsManager.Current.DynamicLighting)
            {
                return this.ambientLight.A();
            }

            return 0f;
        }

        public static float GetUiScale()
        {
            // The UI scale lives in the static timeScale field, so every reader of GetUiScale and
            // GetUiMatrix sees the same value, independent of any instance.
            return MainGame.timeScale;
        }

        private static void SetUiScale(float value)
        {
            MainGame.timeScale = value;
        }

        private static void ClampUiScale()
        {
            // While the left mouse button is held, the stored scale is left as it is. Otherwise
            // the settings value is clamped to the range 0.5 to 2, so 2.5 becomes 2 and 0.3
            // becomes 0.5.
            if (Mouse.GetState().LeftButton == ButtonState.Pressed)
            {
                return;
            }

            MainGame.SetUiScale(MathHelper.Clamp(SettingsManager.Current.UiScale, 0.5f, 2f));
        }

        internal static Matrix GetUiMatrix()
        {
            // Builds a uniform scale matrix from the shared UI scale; a scale of 1.25 enlarges x,
            // y and z by 1.25.
            return Matrix.CreateScale(MainGame.GetUiScale());
        }

        public static Viewport GetViewport()
        {
            // Built from the static instance's stored screen size, not from the graphics device,
            // so it throws if Instance() is still null.
            return new Viewport(0, 0, MainGame.Instance().ScreenWidth, MainGame.Instance().ScreenHeight);
        }

        public float GetViewScale()
        {
            // Viewport height relative to 1080 px, clamped to 0.55 to 1.6. A height of 720 gives
            // 0.667, 480 gives 0.444 which is clamped to 0.55, and 2160 gives 2 which is clamped
            // to 1.6.
            return MathHelper.Clamp(base.GraphicsDevice.Viewport.Height / 1080f, 0.55f, 1.6f);
        }

        public KeyboardState CurrentKeyboard()
        {
            return this.Keyboard;
        }

        public bool CanPause()
        {
            // Pausing needs isSuspended to be set and no active battle.
            return this.isSuspended && this.HasNoScreen();
        }

        internal int GetBonusLevel()
        {
            if (!this.HasBonusLevel)
            {
                return 0;
            }

            // The stored level is reported only when HasBonusLevel is set; the threshold checks
            // below all go through this and GetBonusTier.
            return this.BonusLevel;
        }

        internal int GetBonusTier()
        {
            if (!this.HasBonusTier)
            {
                return 0;
            }

            return this.BonusTier;
        }

        internal bool HasHighBonus()
        {
            // True from level 3 upward or from tier 6 upward; for example, level 2 with tier 6 is
            // enough.
            return this.GetBonusLevel() >= 3
                || this.GetBonusTier() >= 6;
        }

        internal bool HasBonusLevelFour()
        {
            return this.GetBonusLevel() >= 4;
        }

        internal bool HasBonusLevelFive()
        {
            // Despite the name, tier 3 alone also satisfies this check, so level 0 with tier 3
            // returns true.
            return this.GetBonusLevel() >= 5
                || this.GetBonusTier() >= 3;
        }

        internal int GetBonusTierReward()
        {
            // A tier below 4, including a disabled tier, gives 0; tier 4 and above gives a flat 2.
            if (this.GetBonusTier() >= 4)
            {
                return 2;
            }

            return 0;
        }

        internal bool IsTierFive()
        {
            return this.GetBonusTier() >= 5;
        }

        internal float GetTierMultiplier()
        {
            // Tier 6 and above scales by 0.7; below that the multiplier is a neutral 1.
            if (this.GetBonusTier() >= 6)
            {
                return 0.7f;
            }

            return 1f;
        }

        internal bool IsTierSeven()
        {
            return this.GetBonusTier() >= 7;
        }

        internal bool HasAnyBonus()
        {
            return this.HasBonusLevel || this.HasBonusTier;
        }

        internal int GetActiveBonus()
        {
            // Prefers BonusTier whenever HasBonusTier is set. Otherwise it returns BonusLevel
            // directly, without checking HasBonusLevel as GetBonusLevel does.
            if (!this.HasBonusTier)
            {
                return this.BonusLevel;
            }

            return this.BonusTier;
        }

        internal global::Boss.GameContext Target()
        {
            return this.CurrentTarget;
        }

        internal void SetTarget(global::Boss.GameContext value)
        {
            this.CurrentTarget = value;
        }

        internal global::Game.Creature Spell()
        {
            return this.CurrentSpell;
        }

        internal void SetSpell(global::Game.Creature value)
        {
            this.CurrentSpell = value;
        }

        public float Speed()
        {
            return this.speed;
        }

        private void SetSpeed(float value)
        {
            this.speed = value;
        }

        public void ResetSpeed()
        {
            // Restores the speed to 180, the same value as the MaxSpeed constant.
            this.SetSpeed(180f);
        }

        public Hero GetScreen()
        {
            // Returns the active Hero and falls back to PendingHero; the result is null when
            // neither is set.
            return this.Hero ?? this.PendingHero;
        }

        public bool IsActive2()
        {
            return this.isActive;
        }

        private void SetActive(bool value)
        {
            this.isActive = value;
        }

        internal bool HasTargets()
        {
            // All three target queries read the same Enemies2 collection, so they agree with one
            // another as long as it is not changed between calls.
            return this.Enemies2.Count > 0;
        }

        internal int TargetCount()
        {
            return this.Enemies2.Count;
        }

        internal bool ContainsTarget(global::Boss.GameContext target)
        {
            return this.Enemies2.Contains(target);
        }

        public static MainGame Instance()
        {
            return MainGame.instance;
        }

        private static void OnAccountSelected(MainGame value)
        {
            // Sets the static instance that Instance, and through it GetViewport, rely on.
            MainGame.instance = value;
        }

        private bool HasNoScreen()
        {
            return this.ActiveBattle == null;
        }

        public List<string> RecentNames()
        {
            // Returns the logLines list itself, not a copy, so changes made by the caller are seen
            // here; CollectCreepPositions swaps the whole reference.
            return this.logLines;
        }

        private void CollectCreepPositions(List<string> value)
        {
            this.logLines = value;
        }

        public bool IsHidden()
        {
            return this.isHidden;
        }

        public void SetHidden(bool value)
        {
            this.isHidden = value;
        }

        internal bool IsUnlocked(int id)
        {
            // Reads activeIds, a different member from the ActiveIds that IsIdActive reads.
            return this.activeIds.Contains(id);
        }

        internal bool IsIdActive(int id)
        {
            return this.ActiveIds.Contains(id);
        }

        internal bool IsCompleted(int id)
        {
            return this.CompletedIds.Contains(id);
        }

        internal bool IsFailed(int id)
        {
            return this.FailedIds.Contains(id);
        }

        internal bool IsSeen(int id)
        {
            return this.SeenIds.Contains(id);
        }

        internal bool IsLockedId(int id)
        {
            return this.LockedIds.Contains(id);
        }

        internal int GetStackCount(int id)
        {
            int result;
            // An id with no entry counts as 0, so callers never need to test for the key.
            if (!this.StackCounts.TryGetValue(id, out result))
            {
                return 0;
            }

            return result;
        }

        internal int GetResistLevel(int id)
        {
            int val;
            if (!this.ResistLevels.TryGetValue(id, out val))
            {
                return 0;
            }

            // A missing id gives 0, and a stored level above 4 is capped, so 7 reads as 4.
            return Math.Min(val, 4);
        }

        internal float GetDamageReduction(int id)
        {
            if (!this.IsNoTarget(id))
            {
                // Each resist level removes 10%, so level 3 gives 0.3 and the cap of 4 limits it
                // to 0.4; ids for which IsNoTarget is true always get 0.
                return this.GetResistLevel(id) * 0.1f;
            }

            return 0f;
        }

        internal float GetDamageMultiplier(int id)
        {
            // Ids not in FailedIds get 0.5, and failed ids get 0.75.
            if (!this.IsFailed(id))
            {
                return 0.5f;
            }

            return 0.75f;
        }

        internal bool HasBuff(int id)
        {
            // GetOrZero gives 0 for a missing id, so an absent buff and a zero count both read as
            // no buff.
            return this.GetOrZero(this.BuffCounts, id) > 0;
        }

        internal float GetBuffMultiplier(int id)
        {
            if (!this.IsNoTarget(id))
            {
                // A buffed id halves the result before it is scaled by GetDefenseMultiplier; with
                // a defence multiplier of 0.8 that gives 0.4 buffed and 0.8 unbuffed. Ids for
                // which IsNoTarget is true bypass both and get 1.
                return (this.HasBuff(id) ? 0.5f : 1f) * this.GetDefenseMultiplier();
            }

            return 1f;
        }

        internal bool TakePendingAction()
        {
            // Consume-once read: the first call after HasPendingAction is set returns true and
            // clears it, and later calls return false until it is set again.
            if (!this.HasPendingAction)
            {
                return false;
            }

            this.HasPendingAction = false;
            return true;
        }

        public Dictionary<int, HashSet<string>> TagsByCategory()
        {
            return this.tagsByCategory;
        }

        public bool HasTag(int category, string tag)
        {
            HashSet<string> source;
            // A category with no entry returns false instead of throwing.
            return this.TagsByCategory().TryGetValue(category, out source) && source.Contains(tag);
        }

        internal global::Game.EntityPainter Effects2()
        {
            return this.entityPainter;
        }

        public void NotifyTarget(global::Boss.GameContext target)
        {
            // When no SelectionListener is set, the notification is dropped without error.
            this.SelectionListener?.A(target);
        }

        internal Texture2D MinimapTexture()
        {
            return this.backgroundTexture;
        }

        internal bool IsTutorialRunning()
        {
            return this.IsWorldReady() && this.IsTutorialActive;
        }

        internal static Rectangle GetFrameBounds(Texture2D texture, int frame)
        {
            // The texture is treated as a strip of six equal frames side by side. Integer division
            // drops any remainder, and the frame index is clamped, so with width 100 each frame is
            // 16 px and frame 7 maps to frame 5 at x = 80.
            int width = texture.Width / 6;
            return new Rectangle(Math.Clamp(frame, 0, 5) * width, 0, width, texture.Height);
        }

        internal static void DrawFrame(SpriteBatch batch, Texture2D texture, int frame, Rectangle bounds, float opacity = 1f)
        {
            Rectangle rectangle = GetFrameBounds(texture, frame);
            // The frame is scaled by the smaller of the two axis ratios so it fits inside bounds
            // without distortion. A 32x48 frame in 64x64 bounds scales by 1.333 to 42x64 after
            // truncation.
            float num = Math.Min((float)bounds.Width / (float)rectangle.Width, (float)bounds.Height / (float)rectangle.Height);
            int width = (int)((float)rectangle.Width * num);
            int height = (int)((float)rectangle.Height * num);
            // The leftover space is split on both sides to centre the frame, so in that example
            // the x offset is (64 - 42) / 2 = 11; opacity multiplies white, which fades all
            // channels.
            batch.Draw(texture, new Rectangle(bounds.X + (bounds.Width - width) / 2, bounds.Y + (bounds.Height - height) / 2, width, height), (Rectangle?)rectangle, Color.White * opacity);
        }

        public bool IsLoadingScreen()
        {
            return this.isLoadingScreen;
        }

        private void SetLoadingScreen(bool value)
        {
            this.isLoadingScreen = value;
        }

        internal global::Gameplay.Ui.BossTrigger EventLog()
        {
            return this.bossTrigger;
        }

        public bool IsQuitting()
        {
            return this.isBusy;
        }

        public bool IsIdleOrLoading()
        {
            // True when no battle is active or the loading screen flag is on; CanStartEvent
            // requires this first.
            return this.HasNoScreen() || this.IsLoadingScreen();
        }
    }
}
