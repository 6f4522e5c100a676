/*
 * Part of the game session class that holds a large set of per-session fields, sizes the game
 * window, and drives level flow. ApplyWindowMode chooses a borderless window fitted to the work
 * area or a centered bordered window at 70% of it, and ResizeBackBuffer applies the size and then
 * recomputes the UI-scaled screen size, the main-menu button layout and the minimap layout.
 * OnWindowResized sends client-size changes through the same path, with the IsResizing flag
 * stopping the resize from re-entering itself. StartLevel sets up level stats from a compounding
 * difficulty curve, and CompleteLevel pays the reward, resets level state and opens offers.
 * EndRun, EndRunTimeout, TimeUp and ClearCell end or warn about a run, and every status line they
 * post is appended to Messages with a matching 0f entry in MessageTimes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Vec = Microsoft.Xna.Framework.Vector2;
using Enemy = Effects2.Enemy;
namespace Core
{
    public partial class GameSession : Game
    {
        public Random random = new Random();
        private readonly LightRenderer Camera = new LightRenderer();
        private readonly BloomRenderer Scoring = new BloomRenderer();
        private readonly ColorGrader Achievements = new ColorGrader();
        private readonly SkyColorBlender LightingSource = new SkyColorBlender();
        private readonly NormalMapRenderer Options = new NormalMapRenderer();
        internal List<BurningArea> Spawners = new List<BurningArea>();
        private string Title = StringTable.t();
        /// <summary>
        /// Parallel to MessageTimes: each append in this file adds one message here and one 0f time
        /// there, so equal indices describe the same message.
        /// </summary>
        public List<string> Messages = new List<string>();
        public List<float> MessageTimes = new List<float>();
        private string Subtitle = StringTable.t();
        /// <summary>
        /// Starts at 1; StartLevel overwrites it with the level number and CompleteLevel with the
        /// next stage.
        /// </summary>
        internal int stage = 1;
        private double TimeLimit = 10.0;
        /// <summary>
        /// Starts true; StartLevel and both end-of-run methods clear it, and CompleteLevel sets it
        /// again between levels.
        /// </summary>
        internal bool IsLoading = true;
        internal bool IsCursorVisible = true;
        internal int ActionLimit = 60;
        /// <summary>
        /// ImpossibleTier and BoostLevel stay 1 unless ApplyDifficulty selects Impossible (tier
        /// clamped to 1–5) or Legendary (clamped to 1–7).
        /// </summary>
        internal int ImpossibleTier = 1;
        internal int BoostLevel = 1;
        public readonly List<Hero> Agents = new List<Hero>();
        private readonly LoadoutPanel AnimationQueue = new LoadoutPanel();
        private readonly EntryDetailPanel ClickHandler = new EntryDetailPanel();
        private readonly ActionMenu Collision = new ActionMenu();
        private readonly List<(Rectangle, Upgrade)> HitZones = new List<(Rectangle, Upgrade)>();
        private readonly List<Building> Listeners = new List<Building>();
        private double LastTick = -10.0;
        internal int SpawnInterval = 500;
        internal int MaxSpawnInterval = 1000;
        private List<global::Core.Particle> Effects = new List<global::Core.Particle>();
        private float FadeRate = 0.05f;
        private List<Particle> Orbs = new List<Particle>();
        private List<Spark> PendingHeals = new List<Spark>();
        private List<Ember> Motes = new List<Ember>();
        internal List<LootBeacon> Rewards = new List<LootBeacon>();
        private int SelectedIndex2 = -1;
        private int ListHeight = 330;
        private string Caption = StringTable.t();
        private List<string> Captions = new List<string>();
        public Dictionary<Point, Building> BuildingsByCell = new Dictionary<Point, Building>();
        internal SpriteOverlay HitTester = new SpriteOverlay();
        private List<LoreKey> Particles = new List<LoreKey>();
        private float DefaultVolume = global::Effects2.AudioManager.GetSfxVolume();
        public Alignment Mode = Alignment.MainMenu;
        internal float AmplifyFactor = 1.45f;
        internal HashSet<int> ActiveIds = new HashSet<int>();
        internal Dictionary<int, int> ArmorByCell = new Dictionary<int, int>();
        internal Dictionary<int, int> FreezeTimers = new Dictionary<int, int>();
        internal Dictionary<int, int> BurnTimers = new Dictionary<int, int>();
        internal Dictionary<int, int> ShockTimers = new Dictionary<int, int>();
        internal Dictionary<int, int> RangeByCell = new Dictionary<int, int>();
        internal Dictionary<int, int> CostByCell = new Dictionary<int, int>();
        internal HashSet<int> Attackers = new HashSet<int>();
        internal Dictionary<int, double> NextAttackTimes = new Dictionary<int, double>();
        internal HashSet<int> SeenIds = new HashSet<int>();
        internal HashSet<int> BlockedIds = new HashSet<int>();
        internal HashSet<int> TaggedIds = new HashSet<int>();
        internal HashSet<int> MarkedIds = new HashSet<int>();
        internal HashSet<int> HiddenIds = new HashSet<int>();
        internal HashSet<int> LockedIds = new HashSet<int>();
        internal Dictionary<int, int> CountByCell = new Dictionary<int, int>();
        internal Dictionary<int, int> LevelByCell = new Dictionary<int, int>();
        internal Dictionary<int, int> BonusByCell = new Dictionary<int, int>();
        private readonly Dictionary<int, HashSet<string>> TagsByCategory = new Dictionary<int, HashSet<string>>();
        private readonly Dictionary<int, Point> PointByCell = new Dictionary<int, Point>();
        /// <summary>
        /// Both panels can be moved and resized by their edges, and neither can shrink below its
        /// minimum size (120x80 here, 200x120 for LargePanel).
        /// </summary>
        private readonly ResizablePanel SmallPanel = new ResizablePanel
        {
            MoveEnabled = true,
            EdgeResizeEnabled = true,
            MinWidth = 120,
            MinHeight = 80
        };
        private readonly ResizablePanel LargePanel = new ResizablePanel
        {
            MoveEnabled = true,
            EdgeResizeEnabled = true,
            MinWidth = 200,
            MinHeight = 120
        };
        private string Footer = StringTable.dz();
        private readonly Queue<Action> Actions2 = new Queue<Action>();
        /// <summary>
        /// Five unlock flags that ApplyUnlocks rebuilds on each call; indices outside 0–4 are
        /// dropped.
        /// </summary>
        internal readonly bool[] Flags = new bool[5];
        /// <summary>
        /// Per-event counts keyed by event name; RecordEvent adds 1 to the entry for every name it
        /// receives, known or not.
        /// </summary>
        internal readonly Dictionary<string, int> CounterValues = new Dictionary<string, int>();
        /// <summary>
        /// These multipliers start at 1 and RecordEvent raises them additively, e.g. three events
        /// of the first kind give 1 + 3 × 0.06 = 1.18.
        /// </summary>
        internal float AttackMultiplier = 1f;
        internal float DefenseMultiplier = 1f;
        internal float SpeedMultiplier = 1f;
        private readonly List<HoverButton> Units = new List<HoverButton>();
        private readonly List<Building> Selection = new List<Building>();
        private readonly List<Vector2> Positions = new List<Vector2>();
        private readonly List<(Texture2D Tex, string Id, string Name, Color Tint, Vector2 Pos)> DrawQueue = new List<(Texture2D, string, string, Color, Vector2)>();
        /// <summary>
        /// The cache keys and stamps start at int.MinValue, long.MinValue or NaN, values apart from
        /// ordinary keys; NaN compares unequal to every float, itself included.
        /// </summary>
        private int CacheKeyA = int.MinValue;
        private int CacheKeyB = int.MinValue;
        private int CacheKeyC = int.MinValue;
        private int CacheKeyD = int.MinValue;
        private long CacheStampA = long.MinValue;
        private long CacheStampB = long.MinValue;
        private float CacheScale = float.NaN;
        private int CacheKeyE = int.MinValue;
        private long CacheStampC = long.MinValue;
        private int CacheKeyF = int.MinValue;
        private int CacheKeyG = int.MinValue;
        private readonly List<string> Labels = new List<string>();
        private readonly List<int> LabelIds = new List<int>();
        private int CacheKeyH = int.MinValue;
        private int CacheKeyI = int.MinValue;
        private readonly List<int> PendingIds = new List<int>();
        private readonly List<LabelData> PendingChanges = new List<LabelData>();
        private readonly HashSet<Point> OccupiedCells = new HashSet<Point>();
        internal int HoverIndex = int.MinValue;
        /// <summary>
        /// The initial capacities of 256 and 64 let these lists grow to that size without
        /// reallocating.
        /// </summary>
        private readonly List<DrawEntry> Projectiles = new List<DrawEntry>(256);
        private readonly List<Building> Buildings = new List<Building>(64);
        private readonly Dictionary<Point, double> CostMap = new Dictionary<Point, double>();
        private readonly HashSet<Point> HintedTiles = new HashSet<Point>();
        private readonly HashSet<Point> FrontierCells = new HashSet<Point>();
        internal float ProgressRatio = -1f;
        internal readonly Dictionary<int, int> StockById = new Dictionary<int, int>();
        internal readonly Dictionary<int, bool> FlagsById = new Dictionary<int, bool>();
        internal readonly MainMenu Shop = new MainMenu();
        internal readonly Dictionary<int, int> PriceById = new Dictionary<int, int>();
        internal readonly global::Menus.UpgradeScreen Hud3 = new global::Menus.UpgradeScreen();
        /// <summary>
        /// MaxLives and MaxRerolls (below) start at 3; ApplyUnlocks lowers both to 1 when Flags[0]
        /// is set and never raises them back.
        /// </summary>
        internal int MaxLives = 3;
        internal float FieldOfView = 90f;
        internal LevelPlanner Lighting = new LevelPlanner();
        internal float HudScale = 1f;
        internal float MapScale = 1f;
        internal float DamageMultiplier = 1f;
        internal float EnemyScale = 1f;
        internal float BossScale = 1f;
        internal float HpMultiplier = 1f;
        internal float AttackMultiplier2 = 1f;
        internal float DropChance = 1f;
        internal float CoinScale = 1f;
        internal float GemScale = 1f;
        internal float ChestScale = 1f;
        internal int MaxRerolls = 3;
        internal int MaxSlots = 2;
        internal readonly SkillTreeScreen Economy = new SkillTreeScreen();
        private readonly Dictionary<int, Queue<TilePair>> QueuedSpawns = new Dictionary<int, Queue<TilePair>>();
        private readonly Dictionary<int, float> CooldownTimers = new Dictionary<int, float>();
        private float BestScore = float.MinValue;
        private readonly Dictionary<Point, Building.StatusSnapshot> CellOwners = new Dictionary<Point, Building.StatusSnapshot>();
        private readonly List<TileEntry> Sequences = new List<TileEntry>();
        private readonly List<KeyValuePair<Point, Building>> TileEntries = new List<KeyValuePair<Point, Building>>();
        private readonly List<Point> DirtyCells = new List<Point>();
        private bool IsDirty = true;
        private float LastAlpha = -1f;
        private readonly List<Enemy> Animations = new List<Enemy>();
        private readonly List<(Rectangle Bounds, global::Items.ItemDefinition Item)> DirtyRects = new List<(Rectangle, global::Items.ItemDefinition)>();
        private Rectangle ViewBounds = Rectangle.Empty;
        private float LastScale = -1f;
        public GameSession()
        {
            // The GraphicsDeviceManager has to be built in the Game constructor, because its
            // constructor registers it as the graphics service the Game looks up during startup.
            Graphics = new GraphicsDeviceManager(this);
            Graphics.IsFullScreen = false;
            // The root directory is read from the default content manager before that manager is
            // replaced, so the replacement is created with the same root.
            Content.RootDirectory = StringTable.Cf();
            Content = new PlaceholderContentManager(Services, Content.RootDirectory);
            IsMouseVisible = true;
            SetInstance(this);
            Leaderboard2 = new EvvaBex.Leaderboard.EvvabexLeaderboard();
            // The window starts borderless; ApplyWindowMode later decides between the borderless
            // and bordered layouts from the saved setting.
            base.Window.IsBorderless = true;
        }
        public void ToggleFullscreen()
        {
            // The setting is flipped and applied right away, then persisted, so the saved value
            // matches the window the player now sees.
            EvvaBex.Settings.SettingsManager.Current.IsFullscreen = !EvvaBex.Settings.SettingsManager.Current.IsFullscreen;
            ApplyWindowMode();
            EvvaBex.Settings.SettingsManager.Save();
        }
        public void ApplyWindowMode()
        {
            // Returns when the device manager is not yet created, so nothing is resized before the
            // constructor has run.
            if (Graphics == null) return;
            if (Graphics.IsFullScreen) Graphics.IsFullScreen = false; // never use exclusive fullscreen

            // In fullscreen mode the window stays borderless and FitToWorkArea sizes it, and the
            // return skips the bordered sizing below.
            if (EvvaBex.Settings.SettingsManager.Current.IsFullscreen)
            {
                base.Window.IsBorderless = true;
                FitToWorkArea();
                return;
            }

            // Bordered window sized 70% of the work area, centered.
            base.Window.IsBorderless = false;
            // Starts as an all-default struct; the try block fills it, or the catch sets only MaxX
            // and MaxY, leaving MinX and MinY at 0.
            GridBounds screen = default;
            // Fills screen with the work area. The return value is ignored, and the 1024x576
            // floors below still bound the size. Without user32 (any platform but Windows) the
            // whole display stands in for the work area.
            try
            {
                SystemParametersInfo(0x0030, 0, ref screen, 0);
            }
            catch (DllNotFoundException)
            {
                DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                screen.MaxX = display.Width;
                screen.MaxY = display.Height;
            }
            // Example: a 1920x1040 work area gives 1344x728; a 1280x680 area gives 896x476, which
            // the floors raise to 1024x576.
            int sw = screen.MaxX - screen.MinX;
            int sh = screen.MaxY - screen.MinY;
            int w = Math.Max(1024, (int)(sw * 0.7f));
            int h = Math.Max(576, (int)(sh * 0.7f));
            // The back buffer is resized before CenterWindow runs, because centering reads the new
            // ClientBounds.
            this.ResizeBackBuffer(w, h);
            CenterWindow();
        }

        private void ResizeBackBuffer(int width, int height)
        {
            // Non-positive sizes are ignored, leaving the back buffer and all layout values
            // unchanged.
            if (width <= 0 || height <= 0) return;
            // IsResizing stays true during ApplyChanges so OnWindowResized ignores any resize
            // event that this change raises, and the finally clears it even if ApplyChanges
            // throws.
            IsResizing = true;
            try
            {
                Graphics.PreferredBackBufferWidth = width;
                Graphics.PreferredBackBufferHeight = height;
                Graphics.ApplyChanges();
            }
            finally { IsResizing = false; }
            // The UI scale is refreshed first because the logical screen size divides by it, e.g.
            // a 1920-pixel width at scale 1.5 gives ScreenWidth 1280.
            RefreshUiScale();
            ScreenWidth = (int)System.Math.Round(width / GetUiScale());
            ScreenHeight = (int)System.Math.Round(height / GetUiScale());
            // The viewport target, the menu buttons and the minimap are updated only after
            // ScreenWidth and ScreenHeight hold the new logical size.
            textures?.EnsureViewportTarget(base.GraphicsDevice);
            LayoutItems();
            Minimap?.UpdateLayout(ScreenWidth, ScreenHeight);
        }

        // Window resized: recompute the backbuffer for the new client size.
        private void OnWindowResized(object sender, System.EventArgs args)
        {
            // Skips events that arrive while ResizeBackBuffer is applying a size, which would
            // otherwise call ResizeBackBuffer again from inside itself.
            if (IsResizing) return;
            ResizeBackBuffer(
                base.Window.ClientBounds.Width,
                base.Window.ClientBounds.Height);
        }
        // Re-pin the main-menu options column after a window resize.
        private void LayoutItems()
        {
            // Returns with no buttons, while text is being typed, or outside the main menu, so
            // buttons keep their positions in those states.
            if (Embers == null || Embers.Count == 0) return;
            if (IsTyping || Mode != Alignment.MainMenu) return;
            int n = Embers.Count;
            // Button width is 26% of the screen width clamped to 360–560, height 7.8% of the
            // screen height clamped to 54–84, and the gap is a fifth of the height but at least
            // 10.
            int BTW = (int)Microsoft.Xna.Framework.MathHelper.Clamp(ScreenWidth * 0.26f, 360f, 560f);
            int BTH = (int)Microsoft.Xna.Framework.MathHelper.Clamp(ScreenHeight * 0.078f, 54f, 84f);
            int BTGap = System.Math.Max(10, BTH / 5);
            int BTX = (int)(ScreenWidth * 0.06f);
            // Example at 1280x720 with 4 buttons: width 360 (332.8 raised), height 56, gap 11, x
            // 76, totalH 67 × 4 − 11 = 257, startY 216, so BTY = 216 + (720 − 216 − 257) / 2 =
            // 339.
            int totalH = (BTH + BTGap) * n - BTGap;
            int startY = (int)(ScreenHeight * 0.30f);
            int BTY = startY + (ScreenHeight - startY - totalH) / 2;
            // When the stack would reach past a 24-pixel bottom margin it is pulled up, but never
            // above y = 8, so on very short screens the column can still run off the bottom.
            if (BTY + totalH > ScreenHeight - 24) BTY = System.Math.Max(8, ScreenHeight - 24 - totalH);
            for (int i = 0; i < n; i++)
            {
                Embers[i].SetPosition(new Vec(BTX, BTY + (BTH + BTGap) * i));
                Embers[i].width = BTW;
                Embers[i].height = BTH;
            }
        }

        private void CenterWindow()
        {
            // Centers against the whole display mode rather than the work area, using integer
            // division; a window larger than the display gets a negative position.
            DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            int width = base.Window.ClientBounds.Width;
            int height = base.Window.ClientBounds.Height;
            // Example: a 1344x728 window on a 1920x1080 display is placed at (288, 176).
            base.Window.Position = new Point((display.Width - width) / 2, (display.Height - height) / 2);
        }

        internal void RecordEvent(string powerUp)
        {
            // The count goes up before the effect is matched, so a name that matches no branch
            // below is still counted and still triggers the stat recalculation at the end.
            CounterValues[powerUp] = GetCounter(powerUp) + 1; // Increment power-up count

            // The else-if chain applies at most one effect, the first whose string-table name
            // equals powerUp.
            if (powerUp == StringTable.dg())
            {
                AttackMultiplier += 0.06f;
            }
            else if (powerUp == StringTable.dH())
            {
                DefenseMultiplier += 0.05f;
            }
            else if (powerUp == StringTable.di())
            {
                SpeedMultiplier += 0.04f;
            }
            else if (powerUp == StringTable.dJ())
            {
                CritBonus += 0.03f;
            }
            else if (powerUp == StringTable.dL())
            {
                // This single event raises both the attack and defense multipliers by 0.15.
                AttackMultiplier += 0.15f;
                DefenseMultiplier += 0.15f;
            }
            else if (powerUp == StringTable.dj())
            {
                LocalPlayer.Gold += 1500;
            }
            else if (powerUp == StringTable.dK())
            {
                SpeedBonus += 0.15f;
            }
            else if (powerUp == StringTable.dh())
            {
                ArmorBonus += 0.1f;
            }
            else if (powerUp == StringTable.dk())
            {
                ComboCount++;
            }
            else if (powerUp == StringTable.dl())
            {
                ExtraLives++;
            }
            else if (powerUp == StringTable.dI())
            {
                LocalPlayer.Gold += 5000;
                EvvaBex.Interfaces.rarity _legendaryTierChest2 = EvvaBex.Interfaces.rarity.LEGENDARY;
                // The item tier follows the current stage, but is at least 1 even when stage is 0
                // or negative.
                int _tierOffsetChest2 = System.Math.Max(1, stage);
                var _legendaryItem2 = ItemFactory.CreateItemOfRarity(_tierOffsetChest2, _legendaryTierChest2, false) as global::Items.ItemDefinition;
                // When no item is created the 5000 gold is still granted, but no item, message or
                // overlay change follows.
                if (_legendaryItem2 != null)
                {
                    // If the item cannot be added, it is dropped as a loot beacon at the player's
                    // position, or at LocalPlayer's position when player is null.
                    if (!LocalPlayer.AddItem(_legendaryItem2))
                    {
                        Rewards.Add(new LootBeacon(_legendaryItem2, player?.Position ?? LocalPlayer.Position, _legendaryItem2.Icon));
                    }
                    Messages.Add(StringTable.dO() + _legendaryItem2.Name + StringTable.@do());
                    MessageTimes.Add(0f);
                    this.CloseOverlay();
                }
            }
            else if (powerUp == StringTable.dm())
            {
                HasStormBuff = true;
            }
            else if (powerUp == StringTable.dN())
            {
                HasVoidBuff = true;
            }
            else if (powerUp == StringTable.dn())
            {
                HasFreezeBuff = true;
            }
            else if (powerUp == StringTable.dM())
            {
                HasRushBuff = true;
            }
            // Stats are recomputed after every event, so multiplier and bonus changes above take
            // effect at once when a player exists.
            player?.RecalculateStats();
        }

        internal void ApplyUnlocks(IEnumerable<int> ingredientIndices)
        {
            // All flags are cleared first, so after the call they reflect only the indices given
            // in this call.
            ClearUnlockedFlags();

            foreach (int idx in ingredientIndices)
            {
                if (idx >= 0 && idx < Flags.Length)
                    Flags[idx] = true;
            }

            // Flag 0 caps lives and rerolls at 1; when it is not set, both keep whatever values
            // they already had.
            if (Flags[0])
            {
                MaxLives = 1;
                MaxRerolls = 1;
            }
        }

        internal 
void SetDifficulty(EvvaBex.Interfaces.DifficultyLevel difficulty)
        {
            // Does nothing while a board or active layout exists; otherwise the encounter builder
            // is created on first use and given the difficulty and score tier.
            if (HasBoard() || HasActiveLayout()) return;
            if (Encounter == null) Encounter = new AutoBuilder(this);
            Encounter.SetDifficulty(difficulty);
            Encounter.SetUpgradeLevel(this.GetScoreTier());
            // RefreshEncounter runs its own guards, so the new difficulty can be stored without
            // any slots being spawned.
            RefreshEncounter();
        }

        internal void RefreshEncounter()
        {
            if (HasBoard() || HasActiveLayout()) return;
            if (!IsPlayable()) return;

            // When ready with a dialog whose IsHost is false, this session does not spawn slots.
            if (GetIsReady() && ActiveDialog != null && !ActiveDialog.IsHost) return;
            if (Grid == null || ActiveLevel == null) return;
            if (Quest == null || !Quest.GetShowPreview()) return;

            if (Encounter == null) Encounter = new AutoBuilder(this);
            // The difficulty selected in the quest preview overrides the one SetDifficulty may
            // have stored on the builder.
            if (Quest != null && Quest.GetShowPreview()) Encounter.SetDifficulty(Quest.GetSelectedDifficulty());
            Encounter.SetUpgradeLevel(this.GetScoreTier());
            // Slots are spawned last, after both difficulty and upgrade level are set on the
            // builder.
            Encounter.SpawnInitialSlots();
        }

        internal void EndRun()
        {
            // The IsGameOver2 latch, shared with EndRunTimeout, makes only the first ending call
            // act; later calls post nothing and submit nothing.
            if (IsGameOver2 == true) return;

            IsGameOver2 = true;
            ActiveLevel?.Reset();
            
            IsLoading = false;
            IsLevelActive = false;
            IsPendingStart = false;

            Messages.Add(StringTable.dP());
            MessageTimes.Add(0f);
            
            // The ranked result is submitted before TrySave, which can still decline to submit the
            // score through its own guards.
            this.SubmitRankedResult(true);
            TrySave(false);
        }

        internal void EndRunTimeout()
        {
            if (IsGameOver2 == true) return;

            IsGameOver2 = true;
            ActiveLevel?.Reset();
            
            IsLoading = false;
            IsLevelActive = false;
            IsPendingStart = false;

            // Unlike EndRun this ending posts a message containing the number 300 but submits no
            // ranked result and does not save.
            Messages.Add(StringTable.dp() + 300 + StringTable.dQ());
            MessageTimes.Add(0f);
        }

        private void TrySave(bool force = false)
        {
            // Each guard returns early; force only bypasses the IsSuspended check, and the only
            // call here, from EndRun, passes false.
            if (IsNoDialog() == false || HasAnyPowerUp() == false) return;
            if (PlayerProfile.HasToken == false) return;

            if (Grid != null && (Grid.IsVisible() || Grid.IsLocked() || Grid.IsEditing() || Grid.IsHovered())) return;
            if (IsSuspended == true && force == false) return;
            
            SubmitScore();
        }

        public void ClearCell(Point cell, bool endRun)
        {
            // The cell is removed from decor bounds and spawn areas; with no grid or level those
            // steps are skipped but the message is still posted.
            Grid?.DecorBounds.Remove(cell);
            ActiveLevel?.RemoveSpawnArea(cell);

            Messages.Add(StringTable.dR() + cell.X + StringTable.ce() + cell.Y + StringTable.dr());
            MessageTimes.Add(0f);

            // EndRun has its own latch, so passing true after the run has already ended adds
            // nothing more.
            if (endRun)
                EndRun();
        }

        internal void TimeUp()
        {
            // The IsTimeUpQueued latch makes the warning message, the roguelike save and the Sound
            // call happen once.
            if (IsTimeUpQueued == true) return;

            IsTimeUpQueued = true;
            Messages.Add(StringTable.dp() + 30 + StringTable.dq());
            MessageTimes.Add(0f);

            this.SaveRoguelikeRun(false);
            Sound?.Show(30);
        }

        public void StartLevel(int level, ModifierStack modifiers, int actionLimit)
        {
            // Level flags and the score are reset before the helper calls and before the stat
            // block, which reads the new level.
            stage = level;
            IsLevelActive = true;
            IsLoading = false;
            IsPendingStart = true;

            ScoreValue = 0;
            ActionTaken = false;
            ActionLimit = actionLimit;

            PlaceHeroCandidate();
            DrawGoldBonus();
            ApplyInterest();

            // The stat block runs only when both a level and modifiers exist; the HUD, sound and
            // message below run in every case.
            if (ActiveLevel != null && modifiers != null)
            {
                // DifficultyScale is reset to 1 and then compounded for each level from 2 up to
                // min(level, 180): by 1.06 for levels 2–10, 1.09 for 11–40 and 1.07 for 41–180;
                // e.g. level 3 gives 1.06² = 1.1236.
                DifficultyScale = 1f;

                // Each point of LocalPlayer.Score adds 1% to both coin and XP output, e.g. a score
                // of 50 gives 1.5.
                float scoreBonus = 1f + (LocalPlayer.Score * 0.01f);
                for (int i = 2; i <= Math.Min(level, 180); i++)
                {
                    if (i <= 5) DifficultyScale *= 1.06f;
                    else if (i <= 10) DifficultyScale *= 1.06f;
                    else if (i <= 20) DifficultyScale *= 1.09f;
                    else if (i <= 30) DifficultyScale *= 1.09f;
                    else if (i <= 40) DifficultyScale *= 1.09f;
                    else DifficultyScale *= 1.07f;
                }

                float xpScale = 1f;
                int flatXp = 0;
                // Past level 120 XP gets a flat part and an extra scale; at level 122, extraLevels
                // = 2, flatTotal = 50 + 24 = 74, times 1.04² = 1.0816 gives 80, and xpScale =
                // 1.03² = 1.0609.
                if (level > 120)
                {
                    int extraLevels = level - 120;
                    float flatBase = 50f;
                    float flatStep = 12f;
                    float growth = 1.04f;
                    float flatTotal = flatBase + (extraLevels * flatStep);
                    float growthFactor = (float)System.Math.Pow(growth, extraLevels);
                    flatXp = (int)(flatTotal * growthFactor);
                    xpScale = (float)System.Math.Pow(1.03f, extraLevels);
                }

                // Base coins stop growing at level 120 (10 + 1200 = 1210), base XP is level + 1,
                // and the craft base is 430 + 4 per level past the first, e.g. 438 at level 3.
                int baseCoinsLevel = 10 + Math.Min(level, 120) * 10;
                int baseXpLevel = 1 + level;
                int baseCraftLevel = 430 + ((level - 1) * 4);

                // With no Difficulty set both factors are 1, so only the level curve, score bonus
                // and speed multiplier scale coins.
                float coinDifficulty = Difficulty?.Spacing ?? 1f;
                float xpDifficulty = Difficulty?.Opacity ?? 1f;

                double coinsRaw = (double)baseCoinsLevel * DifficultyScale * scoreBonus * coinDifficulty * GetSpeedMultiplier();
                double xpRaw = (double)baseXpLevel * DifficultyScale * scoreBonus * xpDifficulty * xpScale;

                long newCoins = ToTicks(coinsRaw);
                long newXP = ToTicks(xpRaw);

                // The modifier multipliers are applied to values already passed through ToTicks,
                // and each result goes through ToTicks a second time.
                double coinsScaled = (double)newCoins * modifiers.TotalDamageMultiplier;
                double xpScaled = (double)newXP * modifiers.TotalRangeMultiplier;
                long newCoinsMult = ToTicks(coinsScaled);
                // The craft value is truncated to int after the speed multiplier, e.g. 438 × 1.5 =
                // 657.
                int newCraftMult = (int)(baseCraftLevel * modifiers.TotalSpeedMultiplier);
                long newXpMult = ToTicks(xpScaled);
                // The flat XP plus the modifiers' extra pierce is clamped so it never goes below
                // 0.
                long newXpFlat = Math.Max(0L, (long)flatXp + (long)modifiers.TotalExtraPierce);
                ActiveLevel.SetStats(newCoinsMult, newCraftMult, newXpMult, newXpFlat);

                ActiveLevel.SetExtraChains(modifiers.TotalExtraChains);
                ActiveLevel.SetCooldown(modifiers.TotalCooldown);
                ActiveLevel.SetHoming(modifiers.HasHoming);
                ActiveLevel.SetLifetime(modifiers.TotalLifetime);
                ActiveLevel.SetExplosive(modifiers.HasExplosive);
            }

            // Opens the HUD with the given modifiers even when the stat block was skipped.
            Hud2?.Open(modifiers, false);

            global::Effects2.AudioManager.PlaySoundAt(EffectHost.Effect03(), 1f, null, null, 5000f);

            Messages.Add(StringTable.dS() + level + StringTable.ds());
            MessageTimes.Add(0f);
        }

        public void CompleteLevel(int level, int nextStage, int reward)
        {
            // Level state is reset and the HUD and level are closed before the reward and offers,
            // so an offer panel opens over a cleared level.
            stage = nextStage;
            IsLoading = true;
            TimeLimit = 10.0;
            IsLevelActive = false;
            ActionTaken = false;
            IsDeckDealt = false;

            ScoreValue = 0;
            Hud2?.Close();
            ActiveLevel?.Reset();
            player?.LevelUp();

            ClearDeadEnemies();
            TickTimedEffect();
            DecayEffects();

            LocalPlayer.Gold += reward;
            // Every fifth level opens the primary offers and marks the deck as dealt; level 0 also
            // passes this test, but receives no skill points below.
            if (ActionPanel != null && (level % 5 == 0))
            {
                IsDeckDealt = true;
                var offers = ActionPanel.BuildPrimaryOffers();
                ActionPanel.Open(offers);
            }
            if (level > 0)
            {
                // Every level above 0 adds 5 skill points.
                LocalPlayer.SkillPoints += 5;
                Messages.Add(StringTable.dT());
                MessageTimes.Add(0f);
            }

            Messages.Add(StringTable.dS() + level + StringTable.dt() + reward + StringTable.dU());
            MessageTimes.Add(0f);
        }

        public void ApplyDifficulty(
EvvaBex.Interfaces.DifficultyLevel level,
            float goldScale,
            float primaryScale,
            float secondaryScale,
            int tier = 1)
        {
            var settings = new TextStyle();
            settings.SetName(level.ToString());
            settings.SetGoldScale(goldScale);
            settings.SetPrimaryScale(primaryScale);
            settings.SetSecondaryScale(secondaryScale);

            // Shield and tier come only from Impossible, boost and boost level only from
            // Legendary; e.g. Impossible with tier 9 stores 5, and any other level resets both
            // tiers to 1.
            HasShield = level == EvvaBex.Interfaces.DifficultyLevel.Impossible;
            ImpossibleTier = 
level == EvvaBex.Interfaces.DifficultyLevel.Impossible
    ? Math.Clamp(tier, 1, 5)
    : 1;
            HasBoost = level == EvvaBex.Interfaces.DifficultyLevel.Legendary;
            BoostLevel = 
level == EvvaBex.Interfaces.DifficultyLevel.Legendary
    ? Math.Clamp(tier, 1, 7)
    : 1;
            // The new settings become Difficulty, whose Spacing and Opacity StartLevel uses as
            // coin and XP factors.
            Difficulty = settings;
            SetDifficulty(level);

            // The IsHealthScaled latch applies the gold scale once, e.g. 200 gold at 1.5 becomes
            // 300; later calls leave gold unchanged.
            if (LocalPlayer != null && IsHealthScaled == false)
            {
                IsHealthScaled = true;
                LocalPlayer.Gold = (int)(LocalPlayer.Gold * goldScale);
            }
            Quest?.Close();

            // The IsBossSpawned latch opens an offer once: the lobby's starter offer when a round
            // can start, otherwise the secondary offers.
            if (IsBossSpawned == false && ActionPanel != null)
            {
                IsBossSpawned = true;
                IsWavePaused = true;

                if (CanStartRound()) 
                {
                    Lobby.OpenStarterOffer();
                }
                else 
                {
                    var offers = ActionPanel.BuildSecondaryOffers();
                    ActionPanel.Open(offers);
                }
            }

            Messages.Add(StringTable.du() + level + StringTable.dV());
            MessageTimes.Add(0f);
        }

        private void MeasureLabels()
        {
            // Measures once per session, so Font must be loaded before the first call, and a later
            // font change does not re-measure these sizes.
            if (IsTextMeasured == true) return;
            
            TitleSize = Font.MeasureString(StringTable.dv());
            SubtitleSize = Font.MeasureString(StringTable.dW());
            ScoreLabelSize = Font.MeasureString(StringTable.dw());
            TimerLabelSize = Font.MeasureString(StringTable.dX());
            HintSize = Font.MeasureString(StringTable.dx());
            FooterSize = Font.MeasureString(StringTable.dY());
            ButtonSize = Font.MeasureString(StringTable.dy());
            HintSize2 = Font.MeasureString(StringTable.dZ());
            IsTextMeasured = true;
        }

        private Vec CellCenter(Point cell)
        {
            // Returns the pixel center of a cell, e.g. tile size 32 and cell (2, 3) give (80,
            // 112); the 2f divisor keeps half pixels, so a 33-pixel tile has its center at 16.5
            // within the tile.
            return new Vec(
                cell.X * Grid.GetTileSize() + (Grid.GetTileSize() / 2f),
                cell.Y * Grid.GetTileSize() + (Grid.GetTileSize() / 2f)
            );
        }
    }
}
