/*
 * Sets up the game window and back buffer, the main-menu layout, content and audio loading, the
 * per-session reset of HUD panels, and the keyboard handlers that open and close those panels.
 * Window sizing goes ToggleFullscreen → ApplyWindowMode → ApplyBackBufferSize, which recomputes
 * the logical ScreenWidth/ScreenHeight and re-lays out menu buttons; user resizes come back in
 * through OnClientSizeChanged, and the isAlphaEnabled flag keeps the two from re-entering each
 * other. Initialize builds the menu after base.Initialize has run LoadContent, so textures and
 * fonts already exist. Each key handler counts a press only when the key is down in the incoming
 * KeyboardState and up in the stored this.Keyboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvvaBex.SaveLoad;
using EvvaBex.Settings;
using EvvaBex.Leaderboard;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Myra;
using Boss;
using Buffers;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Items;
using Localization;
namespace Gameplay;

public partial class MainGame
    : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Win32 SystemParametersInfo, called in ApplyWindowMode with action 48 (SPI_GETWORKAREA) to
    /// fill a WorkAreaRect with the desktop area not covered by the taskbar.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
    private static extern bool SystemParametersInfo(int uiAction, int uiParam, ref MainGame.WorkAreaRect pvParam, int fWinIni);

    private readonly RenderLayer[] renderLayers = new RenderLayer[14];

    public Random Rng = new Random();

    private readonly LightLayer Lighting = new LightLayer();

    private readonly BloomEffect pathFinder = new BloomEffect();

    private readonly ColorGrading hitTester = new ColorGrading();

    private readonly AmbientLightEffect ambientLight = new AmbientLightEffect();

    private readonly NormalMapCache inputMapper = new NormalMapCache();

    internal List<UiListener> Listeners = new List<UiListener>();

    private string chatInput = LocalizedText.Blank();

    public List<string> Messages = new List<string>();

    public List<float> LogTimes = new List<float>();

    private string nameInput = LocalizedText.Blank();

    internal int currentStage = 1;

    private double bossTimer = 10.0;

    internal bool IsEndless = true;

    internal bool CanSpawn2 = true;

    internal int MinCombo = 60;

    internal int BonusLevel = 1;

    internal int BonusTier = 1;

    public readonly List<HeroSkill> Abilities = new List<HeroSkill>();
    private readonly HeroSelectScreen actionTimer = new HeroSelectScreen();
    private readonly PanelGuard manaPanel = new PanelGuard();
    private readonly SelectionGroup chatPanel = new SelectionGroup();
    private readonly List<(Rectangle, HeroAbility)> hoverAreas = new List<(Rectangle, HeroAbility)>();
    private readonly List<(Rectangle, Item)> abilitySlotBounds = new List<(Rectangle, Item)>();
    private readonly List<GameContext> Enemies2 = new List<GameContext>();
    private double lastClickTime = -10.0;
    internal int defaultCapacity = 500;
    internal int GoldMineCost = 1000;
    private List<Particle> effects = new List<Particle>();
    private float hitRadius = 0.05f;
    private List<MainGame.DrawParams> glowOrbs = new List<MainGame.DrawParams>();
    private List<MainGame.FadeParams> fades = new List<MainGame.FadeParams>();
    private List<MainGame.DeferredCall> ashes = new List<MainGame.DeferredCall>();
    internal List<DroppedItem> DroppedItems = new List<DroppedItem>();
    private int dragIndex = -1;
    private int panelLeft = 330;
    private string currentMapName = LocalizedText.Blank();
    private List<string> logLines = new List<string>();
    public Dictionary<Point, GameContext> Cells = new Dictionary<Point, GameContext>();
    internal CursorState cursor = new CursorState();
    private List<Affinity> Effects = new List<Affinity>();
    /// <summary>
    /// Field initializers run before the constructor body and long before LoadContent calls
    /// SettingsManager.Load, so this holds whatever SoundPlayer reports at construction, not the
    /// saved setting.
    /// </summary>
    private float sliderValue = SoundPlayer.GetMusicVolume();

    public GameState Mode = GameState.MainMenu;

    internal float cameraZoom = 1.45f;

    internal HashSet<int> visitedCells = new HashSet<int>();
    internal Dictionary<int, int> cooldowns = new Dictionary<int, int>();
    internal Dictionary<int, int> countByKind = new Dictionary<int, int>();
    internal Dictionary<int, int> damageByEntity = new Dictionary<int, int>();
    internal Dictionary<int, int> costByKind = new Dictionary<int, int>();
    internal Dictionary<int, int> rangeByEntity = new Dictionary<int, int>();
    internal Dictionary<int, int> limitByKind = new Dictionary<int, int>();
    internal HashSet<int> lockedIds = new HashSet<int>();
    internal Dictionary<int, double> cooldowns2 = new Dictionary<int, double>();
    internal HashSet<int> activeIds = new HashSet<int>();
    internal HashSet<int> ActiveIds = new HashSet<int>();
    internal HashSet<int> CompletedIds = new HashSet<int>();
    internal HashSet<int> FailedIds = new HashSet<int>();
    internal HashSet<int> SeenIds = new HashSet<int>();
    internal HashSet<int> LockedIds = new HashSet<int>();
    internal Dictionary<int, int> StackCounts = new Dictionary<int, int>();
    internal Dictionary<int, int> ResistLevels = new Dictionary<int, int>();
    internal Dictionary<int, int> BuffCounts = new Dictionary<int, int>();
    private readonly Dictionary<int, HashSet<string>> tagsByCategory = new Dictionary<int, HashSet<string>>();
    private readonly Dictionary<int, Point> cellByKey = new Dictionary<int, Point>();
    private readonly ResizablePanel minimapPanel = new ResizablePanel
    {
        AllowMove = true,
        AllowResize = true,
        MinWidth = 120,
        MinHeight = 80
    };
    private readonly ResizablePanel chatPanel2 = new ResizablePanel
    {
        AllowMove = true,
        AllowResize = true,
        MinWidth = 200,
        MinHeight = 120
    };
    private string footerText = LocalizedText.DefaultFooter();
    private readonly Queue<Action> pendingActions = new Queue<Action>();
    internal readonly bool[] ActiveSlots = new bool[5];
    internal readonly Dictionary<string, int> ItemCounts = new Dictionary<string, int>();
    internal float RankHealthMult = 1f;
    internal float AttackSpeedMult = 1f;
    internal float DamageMult = 1f;
    private readonly List<MenuButton> Buttons = new List<MenuButton>();
    private readonly List<GameContext> Targets = new List<GameContext>();
    private readonly List<Vector2> Anchors = new List<Vector2>();

    private readonly List<(Texture2D, string, string, Color, Vector2)> Sprites = new List<(Texture2D, string, string, Color, Vector2)>();
    /// <summary>
    /// These start at the lowest value of their type (NaN for the ratio) rather than zero, so they
    /// differ from any value a real run produces.
    /// </summary>
    private int bestScore = int.MinValue;
    private int bestLevel = int.MinValue;
    private int bestWave = int.MinValue;
    private int bestStreak = int.MinValue;
    private long bestTime = long.MinValue;
    private long bestTicks = long.MinValue;
    private float bestRatio = float.NaN;
    private int bestKills = int.MinValue;
    private long bestSeed = long.MinValue;
    private int lastScore = int.MinValue;
    private int lastBossType = int.MinValue;
    private readonly List<string> footerLines = new List<string>();
    private readonly List<int> footerHeights = new List<int>();
    private int lastBossHealth = int.MinValue;
    private int lastBossMax = int.MinValue;
    private readonly List<int> activeIndices = new List<int>();
    private readonly List<MainGame.TooltipContent> Records = new List<MainGame.TooltipContent>();
    private readonly HashSet<Point> drawnCells = new HashSet<Point>();
    internal int activeLayer = int.MinValue;

    private readonly LightField particles3 = new LightField();

    /// <summary>
    /// Initial capacity of 256 lets this list grow to that size without reallocating.
    /// </summary>
    private readonly List<MainGame.ParticleData> commands = new List<MainGame.ParticleData>(256);

    /// <summary>
    /// Initial capacity of 64 lets this list grow to that size without reallocating.
    /// </summary>
    private readonly List<GameContext> nearbyBuffer = new List<GameContext>(64);

    private readonly Dictionary<Point, double> damageByCell = new Dictionary<Point, double>();

    private readonly HashSet<Point> lockedCells = new HashSet<Point>();

    private readonly HashSet<Point> openCells = new HashSet<Point>();

    internal float aimAngle = -1f;

    internal readonly Dictionary<int, int> keyMap = new Dictionary<int, int>();

    internal readonly Dictionary<int, bool> flagMap = new Dictionary<int, bool>();

    internal readonly MenuScreen timer = new MenuScreen();

    internal readonly Dictionary<int, int> indexMap = new Dictionary<int, int>();

    internal readonly ProgressPanel progressPanel = new ProgressPanel();

    internal int HealthCurrent = 3;

    internal float fieldOfView = 90f;
    internal Bounds camera = new Bounds();

    internal float gainA = 1f;

    internal float gainB = 1f;

    internal float gainC = 1f;

    internal float gainD = 1f;

    internal float gainE = 1f;

    internal float gainF = 1f;

    internal float gainG = 1f;

    internal float gainH = 1f;

    internal float gainI = 1f;

    internal float gainJ = 1f;

    internal float gainK = 1f;

    internal float gainL = 1f;

    internal float gainM = 1f;

    internal int HealthMax = 3;

    internal int TalentPoints = 2;

    internal readonly SkillTreePanel2 Resources = new SkillTreePanel2();

    private int SelectedSlot = -1;

    private readonly Dictionary<int, Queue<MainGame.OptionPair>> queuedEffects = new Dictionary<int, Queue<MainGame.OptionPair>>();

    private readonly Dictionary<int, float> effectTimers = new Dictionary<int, float>();

    private float minRatio = float.MinValue;

    private readonly Dictionary<Point, GameContext.TileState> lootByCell = new Dictionary<Point, GameContext.TileState>();

    private readonly List<MainGame.ScoredEntry> Reactions = new List<MainGame.ScoredEntry>();

    private readonly List<KeyValuePair<Point, GameContext>> cellSnapshot = new List<KeyValuePair<Point, GameContext>>();

    private readonly List<Point> cellOrder = new List<Point>();

    private readonly List<(Vector2, float)> offsets = new List<(Vector2, float)>();

    private bool LeaderboardApplied = true;

    private float biomeTimer = -1f;

    private int focusIndex = -1;

    private int hoverIndex = -1;

    private readonly List<(Rectangle, Item)> slotRects = new List<(Rectangle, Item)>();

    private Rectangle barBounds = Rectangle.Empty;

    private float fadeTime = -1f;

    private readonly List<Creature> Spawners = new List<Creature>();

    internal readonly SkillTreePanel ActionQueue = new SkillTreePanel();

    private int multiplier = 1;

    private readonly HashSet<Point> visibleCells = new HashSet<Point>();

    private readonly HashSet<Point> highlightCells = new HashSet<Point>();

    private double idleLimit = 20.0;

    private readonly List<(double, int, int, bool)> pendingCounts = new List<(double, int, int, bool)>();

    private double countdownTotal = -1.0;

    private int lastHotkey = -1;

    private readonly Dictionary<int, Creature> previewTowers = new Dictionary<int, Creature>();

    private readonly Dictionary<int, Creature> allTowers = new Dictionary<int, Creature>();

    private readonly List<Creature> activeSpawners = new List<Creature>();

    private readonly List<int> expiredIds = new List<int>();

    private readonly Dictionary<int, double> lastPulseTimes = new Dictionary<int, double>();

    internal readonly int[] SideAttacks = new int[2];

    internal readonly int[] SideBreaches = new int[2];

    internal int SelectedLane = -1;

    private readonly Dictionary<int, MainGame.Counter> statusById = new Dictionary<int, MainGame.Counter>();

    internal readonly HeroPanel soundBank = new HeroPanel();

    public MainGame()
    {
        // The GraphicsDeviceManager has to be created in the constructor; the device itself is
        // created later, during base.Initialize.
        this.Graphics = new GraphicsDeviceManager(this);
        this.Graphics.IsFullScreen = false;
        base.Content.RootDirectory = LocalizedText.ContentRootDirectory();
        base.IsMouseVisible = true;
        OnAccountSelected(this);
        this.leaderboard = new EvvabexLeaderboard();
        // The window starts borderless; ApplyWindowMode switches to a bordered window when the
        // saved setting is not fullscreen.
        base.Window.IsBorderless = true;
    }

    /// <summary>
    /// Flips the saved fullscreen flag, applies it to the window right away, then persists the
    /// settings.
    /// </summary>
    public void ToggleFullscreen()
    {
        GameSettings current = SettingsManager.Current;
        current.IsFullscreen = !current.IsFullscreen;
        this.ApplyWindowMode();
        SettingsManager.Save();
    }

    public void ApplyWindowMode()
    {
        // Guards calls made before the constructor has created the device manager.
        if (this.Graphics == null)
        {
            return;
        }

        // Hardware fullscreen is always switched off; "fullscreen" here means a borderless window,
        // so no display mode change takes place.
        if (this.Graphics.IsFullScreen)
        {
            this.Graphics.IsFullScreen = false;
        }

        // In fullscreen mode the window is only made borderless and centred; the back buffer is
        // not resized on this path.
        if (SettingsManager.Current.IsFullscreen)
        {
            base.Window.IsBorderless = true;
            CenterWindow();
            return;
        }

        base.Window.IsBorderless = false;
        MainGame.WorkAreaRect workArea = default(MainGame.WorkAreaRect);
        // The return value is ignored; if the call fails, workArea stays all zero and both sizes
        // fall back to the minimums below.
        MainGame.SystemParametersInfo(48, 0, ref workArea, 0);
        int num = workArea.Right - workArea.Left;
        int num2 = workArea.Bottom - workArea.Top;
        // The window is 70% of the work area, at least 1024x576. Example: a 1920x1040 work area
        // gives 1344x728; a 1280x680 work area gives 896 and 476, which are raised to 1024x576.
        int num3 = Math.Max(1024, (int)((float)num * 0.7f));
        int num4 = Math.Max(576, (int)((float)num2 * 0.7f));
        this.ApplyBackBufferSize(num3, num4);
        this.CenterWindow2();
    }

    /// <summary>
    /// Resizes the back buffer to physical pixels, then derives the logical screen size by dividing
    /// by the UI scale and refreshes the render targets, menu layout and entity painter sizes that
    /// depend on it.
    /// </summary>
    private void ApplyBackBufferSize(int size, int size2)
    {
        // A zero or negative size, as a minimized window can report, is ignored so no empty back
        // buffer is applied.
        if (size <= 0 || size2 <= 0)
        {
            return;
        }

        // ApplyChanges can raise ClientSizeChanged; this flag makes OnClientSizeChanged return
        // early during the change so it does not call back into this method.
        this.isAlphaEnabled = true;
        try
        {
            this.Graphics.PreferredBackBufferWidth = size;
            this.Graphics.PreferredBackBufferHeight = size2;
            this.Graphics.ApplyChanges();
        }
        finally
        {
            // Cleared in finally so that a throwing ApplyChanges does not leave user resizes
            // ignored from then on.
            this.isAlphaEnabled = false;
        }

        // The scale is clamped before it is used as a divisor below.
        ClampUiScale();
        // Logical size is physical size over UI scale, rounded: 1920 physical pixels at scale 1.5
        // give ScreenWidth 1280.
        this.ScreenWidth = (int)Math.Round((double)size / (double)GetUiScale());
        this.ScreenHeight = (int)Math.Round((double)size2 / (double)GetUiScale());
        // Runs after ScreenWidth/ScreenHeight are updated so the dependent objects pick up the new
        // size; both are skipped while still null.
        this.pixelTexture2?.RecreateTargets(base.GraphicsDevice);
        this.LayoutMenuButtons();
        this.entityPainter?.Resize(this.ScreenWidth, this.ScreenHeight);
    }

    /// <summary>
    /// Handles resizes made by the user dragging the window and applies the new client size to the
    /// back buffer.
    /// </summary>
    private void OnClientSizeChanged(object sender, EventArgs e)
    {
        if (this.isAlphaEnabled)
        {
            return;
        }

        this.ApplyBackBufferSize(base.Window.ClientBounds.Width, base.Window.ClientBounds.Height);
    }

    /// <summary>
    /// Lays out the main-menu buttons as a single left-aligned column that scales with the logical
    /// screen size; it does nothing when the HUD is visible or the game is not on the main menu.
    /// </summary>
    private void LayoutMenuButtons()
    {
        if (this.menuButtons == null || this.menuButtons.Count == 0)
        {
            return;
        }

        if (this.HudVisible || this.Mode != GameState.MainMenu)
        {
            return;
        }

        int count = this.menuButtons.Count;
        // Button width is 26% of screen width clamped to 360–560, height 7.8% of screen height
        // clamped to 54–84, gap the larger of 10 and a fifth of the height.
        int num = (int)MathHelper.Clamp((float)this.ScreenWidth * 0.26f, 360f, 560f);
        int num2 = (int)MathHelper.Clamp((float)this.ScreenHeight * 0.078f, 54f, 84f);
        int num3 = Math.Max(10, num2 / 5);
        int num4 = (int)((float)this.ScreenWidth * 0.06f);
        // Column height is count buttons plus count−1 gaps, since the last button has no gap after
        // it.
        int num5 = (num2 + num3) * count - num3;
        int num6 = (int)((float)this.ScreenHeight * 0.3f);
        // The column is centred vertically in the area below the top 30% of the screen.
        int num7 = num6 + (this.ScreenHeight - num6 - num5) / 2;
        // If the column would reach within 24 pixels of the bottom, it is moved up, but never
        // above y=8. Example at 1280x720 with 7 buttons: width 360, height 56, gap 11, x 76,
        // column 458; centring gives y 239, whose bottom 697 passes 696, so y becomes 238.
        if (num7 + num5 > this.ScreenHeight - 24)
        {
            num7 = Math.Max(8, this.ScreenHeight - 24 - num5);
        }
        for (int i = 0; i < count; i++)
        {
            this.menuButtons[i].SetPosition(new Vector2(num4, num7 + (num2 + num3) * i));
            this.menuButtons[i].Width = num;
            this.menuButtons[i].Height = num2;
        }
    }

    /// <summary>
    /// Centres the window's client area on the default adapter's current display mode; window
    /// borders and the taskbar are not taken into account.
    /// </summary>
    private void CenterWindow2()
    {
        DisplayMode currentDisplayMode = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
        int width = base.Window.ClientBounds.Width;
        int height = base.Window.ClientBounds.Height;
        base.Window.Position = new Point((currentDisplayMode.Width - width) / 2, (currentDisplayMode.Height - height) / 2);
    }

    /// <summary>
    /// Runs once at startup; base.Initialize runs first and, in MonoGame, calls LoadContent, so
    /// buttonTexture and Font are loaded before the buttons below are built.
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();
        base.Window.AllowUserResizing = true;
        CenterWindow();
        // Subscribed after the initial centring so user resizes from now on reach
        // ApplyBackBufferSize.
        base.Window.ClientSizeChanged += this.OnClientSizeChanged;
        int num = 320;
        int num2 = 60;
        int num3 = 12;
        Myra.MyraEnvironment.Game = this;
        this.UiDesktop = new Myra.Graphics2D.UI.Desktop();
        int num4 = (this.ScreenWidth - num) / 2;
        // Initial layout is a centred column of seven 320x60 buttons with 12-pixel gaps (492
        // pixels tall), shifted 60 down; LayoutMenuButtons later replaces these sizes and
        // positions.
        int num5 = (num2 + num3) * 7 - num3;
        int y = (this.ScreenHeight - num5) / 2 + 60;
        this.menuButtons = new List<MenuButton>
        {
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel1(), new Vector2(num4, y), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel2(), new Vector2(num4, y + num2 + num3), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel3(), new Vector2(num4, y + (num2 + num3) * 2), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel4(), new Vector2(num4, y + (num2 + num3) * 3), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel5(), new Vector2(num4, y + (num2 + num3) * 4), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel6(), new Vector2(num4, y + (num2 + num3) * 5), num, num2, false),
            new MenuButton(buttonTexture, Font, LocalizedText.MainMenuLabel7(), new Vector2(num4, y + (num2 + num3) * 6), num, num2, false)
        };
        // Button index i is wired to RunStage(i+1); reordering the list above changes which
        // handler each label triggers.
        this.menuButtons[0].SetClickHandler(this.RunStage1);
        this.menuButtons[1].SetClickHandler(this.RunStage2);
        this.menuButtons[2].SetClickHandler(this.RunStage3);
        this.menuButtons[3].SetClickHandler(this.RunStage4);
        this.menuButtons[4].SetClickHandler(this.RunStage5);
        this.menuButtons[5].SetClickHandler(this.RunStage6);
        this.menuButtons[6].SetClickHandler(this.RunStage7);
        // The corner button starts at the origin with a fixed 170x48 size, and LayoutMenuButtons
        // does not place it.
        this.focusedButton = new MenuButton(buttonTexture, Font, LocalizedText.CornerButtonLabel(), Vector2.Zero, 170, 48, false);
        this.focusedButton.SetClickHandler(this.RunStage8);
        AccountData accountData = AccountStore.Load();
        // A stored account is restored only when no session is already signed in, and async
        // startup begins only in that case.
        if (accountData != null && !AccountSession.IsSignedIn())
        {
            AccountSession.Restore(accountData.Username, accountData.Email, accountData.Token);
            this.StartAsyncStartup();
        }
    }

    /// <summary>
    /// Loads assets, builds renderers and overlays, then loads settings and starts music. Button,
    /// cursor and main fonts are required; background, effect, alternative font and overlay assets
    /// are optional.
    /// </summary>
    protected override void LoadContent()
    {
        this.spriteBatch = new SpriteBatch(base.GraphicsDevice);
        try
        {
            this.buttonTexture = base.Content.Load<Texture2D>(LocalizedText.ButtonTextureAsset());
            this.cursorTexture = base.Content.Load<Texture2D>(LocalizedText.CursorTextureAsset());
            try
            {
                this.backgroundTexture = base.Content.Load<Texture2D>(LocalizedText.BackgroundTextureAsset());
            }
            catch
            {
                // A missing background leaves the field null, so drawing code has to handle a null
                // background.
                this.backgroundTexture = null;
            }

            try
            {
                this.effect = base.Content.Load<Effect>(LocalizedText.EffectAsset());
            }
            catch
            {
                this.effect = null;
            }

            this.Font = base.Content.Load<SpriteFont>(LocalizedText.FontAsset());
            this.FontMedium = base.Content.Load<SpriteFont>(LocalizedText.MediumFontAsset());
            try
            {
                this.AltFont = base.Content.Load<SpriteFont>(LocalizedText.AltFontAsset());
            }
            catch
            {
                // Without an alternative font, text meant for it is drawn with the main font.
                this.AltFont = this.Font;
            }

            // A 1x1 white texture that can be stretched and tinted to draw solid rectangles and
            // lines.
            this.PixelTexture = new Texture2D(base.GraphicsDevice, 1, 1);
            this.PixelTexture.SetData(new Color[1] { Color.White });
            this.LoadCursor();
            this.CameraController = new SlotRenderer(this.Font, this.PixelTexture);
            this.SetParticles(new ParticleSystem(this.PixelTexture));
            EffectCatalog.Initialize();
            this.pixelTexture2 = new Atlas(base.Content, base.GraphicsDevice);
            this.Hud = new SoundBank(base.Content);
            this.InputMapper = new OverlayRenderer();
            try
            {
                // Any failure while loading overlay content is swallowed, so the game continues
                // with whatever the overlay renderer managed to load.
                this.InputMapper.Load(base.Content, base.GraphicsDevice);
            }
            catch (Exception)
            {}

            this.AudioPlayer = new Backdrop(base.GraphicsDevice);
            this.AudioPlayer.Load(base.Content, LocalizedText.BackdropAsset());
            // Adds five fixed offsets to the backdrop after its asset is loaded.
            this.AudioPlayer.Positions().Add(new Vector2(0f, 0f));
            this.AudioPlayer.Positions().Add(new Vector2(200f, -80f));
            this.AudioPlayer.Positions().Add(new Vector2(-180f, 60f));
            this.AudioPlayer.Positions().Add(new Vector2(100f, 180f));
            this.AudioPlayer.Positions().Add(new Vector2(-260f, -200f));
            this.BackgroundRenderer = new ScreenRenderer(base.GraphicsDevice);
            Theme.Apply(Theme.Load(LocalizedText.ThemeAsset(), null));
        }
        catch (ContentLoadException)
        {
            // A missing required asset ends startup with the original exception; the optional
            // assets above were already caught by their own handlers.
            throw;
        }

        this.idleTimer = 0.02f;
        // Settings are loaded only after content exists, and ApplyAudioSettings needs Hud to be
        // set for the song lookup.
        SettingsManager.Load();
        SettingsManager.ApplySettings();
        this.ApplyAudioSettings();
    }

    /// <summary>
    /// Pushes saved volumes to the sound player; a muted channel is set to 0 while its stored
    /// volume stays in the settings, then song 02 is started at full volume.
    /// </summary>
    private void ApplyAudioSettings()
    {
        GameSettings current = SettingsManager.Current;
        SoundPlayer.SetMasterVolume(current.MasterVolume);
        SoundPlayer.SetMusicVolume(current.IsMusicMuted ? 0f : current.MusicVolume);
        SoundPlayer.SetSfxVolume(current.IsSfxMuted ? 0f : current.SfxVolume);
        SoundPlayer.PlaySong(this.Hud.Song02(), true, 1f);
    }

    /// <summary>
    /// Prepares a fresh session: clears transient state and slots, stops all sound, switches to the
    /// in-game song at 0.56, and rebuilds the player and every HUD panel against the atlas.
    /// </summary>
    protected void ResetGameState()
    {
        this.HudVisible = true;
        this.isBusy = false;
        this.isCrafting = false;
        this.comboCount = 0;
        this.IsTutorialActive = false;
        this.ClearSlots();
        this.bossTrigger = null;
        this.lootByCell.Clear();
        ProjectilePool.Clear();
        SlotTable.PopulateSlots(this.pixelTexture2);
        if (this.pixelTexture2 == null)
        {
            this.pixelTexture2 = new Atlas(base.Content, base.GraphicsDevice);
        }

        // Either object can still be null here, for example when a session starts without
        // LoadContent having created it.
        if (this.Hud == null)
        {
            this.Hud = new SoundBank(base.Content);
        }

        // Volumes are set again after StopAll so the new song starts at the saved levels, with
        // muted channels at 0.
        SoundPlayer.StopAll();
        GameSettings current = SettingsManager.Current;
        SoundPlayer.SetMasterVolume(current.MasterVolume);
        SoundPlayer.SetMusicVolume(current.IsMusicMuted ? 0f : current.MusicVolume);
        SoundPlayer.SetSfxVolume(current.IsSfxMuted ? 0f : current.SfxVolume);
        SoundPlayer.PlaySong(this.Hud.Song04(), true, 0.56f);
        this.Hero = null;
        this.PendingHero = null;
        this.Abilities.Clear();
        this.bestScore2 = 0;
        // The old scoreboard is closed before a new one replaces the reference.
        this.Scoreboard?.Close();
        this.Player = new PlayerState(this.pixelTexture2.PlayerTexture(), new Vector2(300f, 300f), this.pixelTexture2);
        this.extraPanelOne = new RewardScreen(this.Font, this.pixelTexture2.PanelTexture());
        this.DialogBox = new Inventory();
        this.Scoreboard = new DialogBox(this.Font, this.pixelTexture2.PanelTexture());
        // The build menu is given the current Board, so Board must already be set before a session
        // reset.
        this.dialogue = new BuildMenu(this.Font, this.pixelTexture2.PanelTexture(), this.Board);
        this.Highlight = new ModalDialog(this.Font, this.pixelTexture2.PanelTexture());
        this.MessageLog = null;
        this.enemySpawner = new EnemySpawner(this.Font, this.pixelTexture2.PanelTexture());
        this.Synchronizer = new DialogState(this.Font, this.pixelTexture2.PanelTexture());
        this.particles2 = new SpriteAnimation(this.pixelTexture2.FireSheet(), 128, 128, 8, 0.1f);
        this.highlights = new SpriteAnimation(this.pixelTexture2.GlowSheet(), 128, 128, 8, 0.1f);
        this.SelectionListener = new CharacterSheet(this.Player);
        // The character sheet takes the logical screen size at reset time.
        this.SelectionListener.SetScreenSize(this.ScreenWidth, this.ScreenHeight);
        this.WorldRenderer = new WorldView();
        this.effects2 = new Director(this.Font, this.pixelTexture2.PanelTexture());
        this.armorManager = new ArmorPanel(this.Font, this.pixelTexture2.PanelTexture());
        this.profile = new SettingsMenu(this.Font, this.pixelTexture2.PanelTexture());
        this.profile.SetMusicVolume(SoundPlayer.GetMusicVolume());
        // Connects the settings menu's actions to game methods: close, load screen, fullscreen
        // toggle, reset, restart, and the music volume and mute handlers from
        // ItemSorting.instance.
        this.profile.SetCloseHandler(this.ResetSelectionState);
        this.profile.SetLoadHandler(this.ShowLoadingScreen);
        this.profile.SetFullscreenHandler(this.ToggleFullscreen);
        this.profile.SetResetHandler(this.ResetGame);
        this.profile.SetRestartHandler(this.InitializeAsync);
        this.profile.SetVolumeHandler(MainGame.ItemSorting.instance.SetMusicVolume);
        this.profile.SetMusicToggleHandler(MainGame.ItemSorting.instance.ToggleMusicMute);
        FloatingText.SetFont(this.FontMedium);
    }

    /// <summary>
    /// On a fresh B press, toggles the build dialogue outside endless mode; in endless mode it
    /// commits an action instead, and only when no session is active.
    /// </summary>
    internal void HandleInteractKey(KeyboardState keyboardState)
    {
        // Input is ignored while the game is both suspended and focused; the same guard starts
        // every key handler here.
        if (this.isSuspended && this.hasFocus)
        {
            return;
        }

        if (keyboardState.IsKeyDown(Keys.B) && !this.Keyboard.IsKeyDown(Keys.B))
        {
            // Once the world is ready, B does nothing.
            if (this.IsWorldReady())
            {
                return;
            }

            if (this.IsEndlessMode())
            {
                if (!this.HasActiveSession())
                {
                    this.CommitAction();
                }

                return;
            }

            if (this.dialogue != null && !this.dialogue.IsOpen())
            {
                // Opening the dialogue clears the current target and closes the highlight dialog,
                // so only one of them is shown.
                this.SetTarget(null);
                this.Highlight?.Close();
                this.dialogue.Open(ApplyTarget);
            }
            else if (this.dialogue != null && this.dialogue.IsOpen())
            {
                this.dialogue.Close();
            }
        }
    }

    /// <summary>
    /// Callback for the build dialogue: applies the chosen option to the board.
    /// </summary>
    private void ApplyTarget(BuildOption option)
    {
        this.Board.Apply(option);
    }

    /// <summary>
    /// Toggles the build dialogue like the B key, but without clearing the target or closing the
    /// highlight, and without the world-ready check.
    /// </summary>
    public void TryInteract()
    {
        if (this.IsEndlessMode())
        {
            return;
        }

        if (this.dialogue != null && !this.dialogue.IsOpen())
        {
            this.dialogue.Open(this.ApplyTarget);
        }
        else if (this.dialogue != null && this.dialogue.IsOpen())
        {
            this.dialogue.Close();
        }
    }

    internal BuildMenu GetDialogue()
    {
        return this.dialogue;
    }

    /// <summary>
    /// Toggles the synchronizer panel; does nothing while it is null.
    /// </summary>
    public void TickArena()
    {
        this.Synchronizer?.Toggle();
    }

    public void StartArena()
    {
        if (this.Synchronizer != null && !this.Synchronizer.IsOpen())
        {
            this.Synchronizer.Open();
        }
    }

    public void StopArena()
    {
        this.Synchronizer?.Close();
    }

    /// <summary>
    /// On a fresh H press, closes an open action panel first; otherwise opens it in endless mode
    /// only while defending, opens it directly once the world is ready, or queues the first
    /// matching cell.
    /// </summary>
    internal void HandleHelpKey(KeyboardState keyboardState)
    {
        if (this.isSuspended && this.hasFocus)
        {
            return;
        }

        if (keyboardState.IsKeyDown(Keys.H) && !this.Keyboard.IsKeyDown(Keys.H))
        {
            if (this.actionTimer.IsOpen())
            {
                this.actionTimer.Close();
                return;
            }

            if (this.IsEndlessMode())
            {
                if (this.IsDefending)
                {
                    // Before the panel opens in endless mode, the action queue is reset and the
                    // resources panel is closed.
                    this.ActionQueue.Reset();
                    this.Resources.Close();
                    this.actionTimer.Open(null);
                }

                return;
            }

            if (this.CanPlaceUnits())
            {
                // Messages and LogTimes are parallel lists, so each message is added together with
                // a time entry, here 0.
                this.Messages.Add(LocalizedText.ActionUnavailableMessage());
                this.LogTimes.Add(0f);
                return;
            }

            if (this.IsWorldReady())
            {
                this.actionTimer.Open(null);
                return;
            }

            // Only the first matching cell in the dictionary's enumeration order is queued; if
            // none matches, nothing happens.
            GameContext match = this.Cells.Values.FirstOrDefault(this.IsMatchingTarget);
            if (match != null)
            {
                this.Enqueue(match);
            }
        }
    }

    internal void HandleInventoryKey(KeyboardState keyboardState)
    {
        if (this.isSuspended && this.hasFocus)
        {
            return;
        }

        bool flag = keyboardState.IsKeyDown(Keys.I) && !this.Keyboard.IsKeyDown(Keys.I);
        bool flag2 = !this.IsEndlessMode() && keyboardState.IsKeyDown(Keys.Tab) && !this.Keyboard.IsKeyDown(Keys.Tab);
        if ((flag || flag2) && !this.HasActiveSession() && this.Synchronizer != null)
        {
            if (this.IsWorldReady())
            {
                // In the ready world, the toggle is blocked while the weapon wheel, compass,
                // journal or map legend is open or the chat box is active, so the key does not act
                // behind those overlays.
                if (this.WeaponWheel?.IsOpen() ?? false)
                {
                    return;
                }

                if (this.Compass?.IsOpen() ?? false)
                {
                    return;
                }

                if (this.Journal?.IsOpen() ?? false)
                {
                    return;
                }

                if (this.ChatBox?.IsActive() ?? false)
                {
                    return;
                }

                if (this.MapLegend?.IsOpen() ?? false)
                {
                    return;
                }

                this.Synchronizer.ToggleInGame();
            }
            else
            {
                this.Synchronizer.Toggle();
            }
        }
    }

    /// <summary>
    /// Routes K, J, M and Escape presses to the resources, achievements, build queue and character
    /// panels, depending on mode and on which screen is up.
    /// </summary>
    internal void HandleSpecialKeys(KeyboardState keyboardState)
    {
        if (this.isSuspended && this.hasFocus)
        {
            return;
        }

        // A separate lock that blocks only this handler, not the other key handlers.
        if (this.inputLocked)
        {
            return;
        }

        if (this.IsEndlessMode())
        {
            // In endless mode K closes the resources panel if it is showing, otherwise starts a
            // round; it is ignored during an active session, and the method returns without
            // looking at other keys.
            if (keyboardState.IsKeyDown(Keys.K) && !this.Keyboard.IsKeyDown(Keys.K) && !this.HasActiveSession())
            {
                if (this.Resources.IsShowing())
                {
                    this.Resources.Close();
                    return;
                }

                this.StartRound();
            }

            return;
        }

        // Outside endless mode, keys are handled only when no screen is up or the loading screen
        // is showing.
        if (!this.HasNoScreen() && !this.IsLoadingScreen())
        {
            return;
        }

        bool flag = keyboardState.IsKeyDown(Keys.K) && !this.Keyboard.IsKeyDown(Keys.K);
        bool flag2 = keyboardState.IsKeyDown(Keys.Escape) && !this.Keyboard.IsKeyDown(Keys.Escape);
        // The key flags above are computed first, but nothing happens until the character sheet
        // exists.
        if (this.SelectionListener == null)
        {
            return;
        }

        if (this.IsWorldReady())
        {
            bool flag3 = keyboardState.IsKeyDown(Keys.J) && !this.Keyboard.IsKeyDown(Keys.J);
            if (keyboardState.IsKeyDown(Keys.M) && !this.Keyboard.IsKeyDown(Keys.M) && !this.HasActiveSession())
            {
                this.ProcessBuildQueue();
            }

            // The else-if chain gives priority K, then J, then Escape, so one press acts on one
            // panel; opening either the resources or achievements panel closes the other.
            if (flag && !this.HasActiveSession())
            {
                this.Resources.Toggle();
                if (this.Resources.IsShowing())
                {
                    this.Achievements?.Close();
                }
            }
            else if (flag3 && !this.HasActiveSession())
            {
                this.Achievements?.Toggle();
                if (this.Achievements?.IsOpen() ?? false)
                {
                    this.Resources.Close();
                }
            }
            else if (flag2 && this.Resources.IsShowing())
            {
                this.Resources.Close();
            }
            else if (flag2)
            {
                if (this.Achievements?.IsOpen() ?? false)
                {
                    this.Achievements.Close();
                }
            }

            // Every call in the ready world closes the character sheet if it is open, whatever key
            // was pressed.
            if (this.SelectionListener.IsOpen())
            {
                this.SelectionListener.Close();
            }
        }
        else
        {
            // Before the world is ready, K toggles the character sheet and Escape only closes it.
            if (flag)
            {
                this.SelectionListener.Toggle();
            }
            else if (flag2)
            {
                if (this.SelectionListener.IsOpen())
                {
                    this.SelectionListener.Close();
                }
            }
        }
    }
}
