/*
 * Draws and drives a modal hero panel that fades in over the game. With no hero it offers six
 * class cards and spawns the clicked class. Otherwise it shows the hero's stats, abilities, hotbar
 * and carried items, or a separate endless layout when interaction is locked. Draw lays out every
 * button and hit rectangle each frame and stores them in fields, and the next Update tests the
 * mouse against those stored rectangles, so Draw must run between Updates for clicks to land. Open
 * resets the view flags and input snapshots, Update turns fresh clicks, drags onto hotbar slots,
 * wheel scrolls and Escape into calls on the hero and the game instance, and Close only clears the
 * open flag.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Localization;
using EvvaBex;
using EvvaBex.Interfaces;
using Gameplay;
using Boss;
using Buffers;

namespace Game.Ui
{
    /// <summary>
    /// Hero screen: class selection when no hero exists, otherwise the hero overview with
    /// stats, ability unlocks, hotbar and inventory views.
    /// </summary>
    public class HeroSelectScreen
    {
        /// <summary>
        /// Fade rises by this amount per second, so the panel goes from invisible to full opacity
        /// in 0.25 s (1 / 4).
        /// </summary>
        private const float FadeSpeed = 4f;
        /// <summary>
        /// Upper bounds of the panel; GetPanelBounds shrinks them on smaller viewports so that 20
        /// px stays free on every side.
        /// </summary>
        private const int MaxWidth = 1280;
        private const int MaxHeight = 760;
        /// <summary>
        /// Shared palette; every draw call multiplies these colors by fade, so the whole panel
        /// fades in together.
        /// </summary>
        private static readonly Color Accent = new Color(64, 132, 222);
        private static readonly Color Highlight = new Color(120, 205, 255);
        private static readonly Color Dark = new Color(30, 60, 120);
        private static readonly Color Background = new Color(12, 18, 34);
        private static readonly Color PanelColor = new Color(14, 22, 44);

        /// <summary>
        /// Order here fixes the card order, the index hoveredClass refers to and the class passed
        /// to SpawnHero. It must stay declared above ClassCards, because static initializers run in
        /// textual order and BuildClassCards reads this array.
        /// </summary>
        private static readonly HeroClass[] Classes = new HeroClass[]
        {
            HeroClass.Tank, HeroClass.Holy, HeroClass.Archer,
            HeroClass.Shadow, HeroClass.Warrior, HeroClass.Assassin
        };
        /// <summary>
        /// Built once when the type loads, from Hero.GetClassStats and the class descriptions;
        /// entry i always belongs to Classes[i].
        /// </summary>
        private static readonly HeroCardInfo[] ClassCards = BuildClassCards();
        /// <summary>
        /// Thirteen labels for the values 0 to 12, read by GetNumberLabel; any other value falls
        /// back to plain ToString.
        /// </summary>
        private static readonly string[] NumberLabels = new string[]
        {
            LocalizedText.Dr(), LocalizedText.DJ(), LocalizedText.BGH(), LocalizedText.BGh(), LocalizedText.BGI(),
            LocalizedText.BGi(), LocalizedText.BGJ(), LocalizedText.BGj(), LocalizedText.BGK(), LocalizedText.BGk(),
            LocalizedText.BGL(), LocalizedText.BGl(), LocalizedText.BGM()
        };
        /// <summary>
        /// Built once from the constant 100 placed between two localized pieces.
        /// </summary>
        private static readonly string RecruitLabel = LocalizedText.BGm() + 100 + LocalizedText.BGN();
        /// <summary>
        /// Lazily filled caches of per-level strings, one entry for each distinct level ever asked
        /// for; being static, they are shared by every instance.
        /// </summary>
        private static readonly Dictionary<int, string> UnlockLevelLabels = new Dictionary<int, string>();
        private static readonly Dictionary<int, string> RequiredLevelLabels = new Dictionary<int, string>();
        /// <summary>
        /// Eleven rank strings for indices 0 to 10, built once by BuildRankLabels.
        /// </summary>
        private static readonly string[] RankLabels = BuildRankLabels();

        private bool isOpen;
        private GameContext context;
        /// <summary>
        /// Starts at 0 on Open and is raised toward 1 in Update; every color drawn is scaled by it.
        /// </summary>
        private float fade;
        /// <summary>
        /// Together with showInventory, this picks which view Update handles and Draw shows. Escape
        /// clears both before it will close the panel.
        /// </summary>
        private bool showAbilities;
        /// <summary>
        /// Input from the previous Update, compared with the current state to detect edges (a press
        /// on this frame rather than a held button).
        /// </summary>
        private KeyboardState previousKeyboard;
        private MouseState previousMouse;
        /// <summary>
        /// Taken lazily from the game on the first Draw; Draw produces nothing until both of these
        /// are available.
        /// </summary>
        private SpriteFont font;
        private Texture2D pixel;
        private bool showInventory;
        /// <summary>
        /// Hit rectangles written by the last Draw and read by the next Update. Rectangle.Empty
        /// marks a button that was not shown, and Update tests against it before acting.
        /// </summary>
        private Rectangle deployButton;
        private Rectangle abilitiesButton;
        private Rectangle inventoryButton;
        private Rectangle backButton;
        private Rectangle closeButton;
        /// <summary>
        /// Key of the ability being dragged toward the hotbar (its jeg string, the same key the
        /// hotbar and icon lookups use), or null. It is set on a press over a draggable row and
        /// cleared on release or Escape.
        /// </summary>
        private string draggedAbility;
        /// <summary>
        /// Which carried item a hovered stash item is compared with. The wheel moves it without
        /// bounds, and DrawItemTooltip wraps it back into range.
        /// </summary>
        private int compareIndex;
        private Rectangle upgradeButton;
        private Rectangle recruitButton;
        /// <summary>
        /// Seconds accumulated while the panel is open, since Update returns before adding when
        /// closed. It drives the endless panel's pulses, sparks and sprite frames.
        /// </summary>
        private float elapsedTime;
        /// <summary>
        /// Index of the first ability row shown in the endless list. abilityCount and
        /// visibleAbilityRows keep the last layout's numbers so Update can clamp scrolling without
        /// redoing the layout.
        /// </summary>
        private int abilityScroll;
        private int abilityCount;
        private int visibleAbilityRows;
        private Rectangle abilityListArea;
        /// <summary>
        /// Result of GetSortedAbilities for cachedClass; hasCachedAbilities marks the pair as
        /// valid.
        /// </summary>
        private List<HeroAbility> cachedAbilities;
        private HeroClass cachedClass;
        private bool hasCachedAbilities;
        /// <summary>
        /// Corruption badge from the last endless layout, Empty when it was not shown; the
        /// corruption tooltip appears only while this rectangle holds the mouse.
        /// </summary>
        private Rectangle corruptionBadge;

        /// <summary>
        /// Index into Classes under the mouse, -1 for none. The previous value lets Update play the
        /// hover sound once when a new card is entered.
        /// </summary>
        private int hoveredClass = -1;
        private int previousHoveredClass = -1;
        /// <summary>
        /// Card rectangles written by DrawClassSelection, one per class, in the same order as
        /// Classes.
        /// </summary>
        private readonly Rectangle[] classCards = new Rectangle[Classes.Length];
        /// <summary>
        /// Per-frame hit lists. Each draw routine clears the lists it fills and adds one entry per
        /// interactive element, tying a rectangle to the ability, stat or item it acts on.
        /// </summary>
        private readonly List<(Rectangle, HeroAbility)> unlockButtons = new List<(Rectangle, HeroAbility)>();
        private readonly List<(Rectangle, HeroAbility)> rankUpButtons = new List<(Rectangle, HeroAbility)>();
        private readonly List<(Rectangle, HeroAbility)> draggableAbilities = new List<(Rectangle, HeroAbility)>();
        private readonly List<Rectangle> hotbarSlots = new List<Rectangle>();
        /// <summary>
        /// Stash slots keep the item and its index in the stash list; ally slots keep the carried
        /// item.
        /// </summary>
        private readonly List<(Rectangle, global::f.Item, int)> stashSlots = new List<(Rectangle, global::f.Item, int)>();
        private readonly List<(Rectangle, global::f.Item)> allySlots = new List<(Rectangle, global::f.Item)>();
        private readonly List<(Rectangle, StatKind)> statButtons = new List<(Rectangle, StatKind)>();
        private readonly List<(Rectangle, HeroAbility)> abilityRows = new List<(Rectangle, HeroAbility)>();
        /// <summary>
        /// Reused row buffers, so the stat grids do not allocate a new array every frame; a null
        /// StatKind means that row gets no + button.
        /// </summary>
        private readonly (string, string, Color, StatKind?)[] statRows = new (string, string, Color, StatKind?)[8];
        private readonly (string, string, Color)[] inventoryStatRows = new (string, string, Color)[6];
        /// <summary>
        /// Title and detail lines per ability instance, built on first use. Entries are not
        /// removed, so a later change to an ability's fields does not reach an entry already built.
        /// </summary>
        private readonly Dictionary<HeroAbility, UpgradeTooltip> tooltipCache = new Dictionary<HeroAbility, UpgradeTooltip>();

        /// <summary>
        /// Display-text caches: each string is rebuilt only when its source value differs from the
        /// stored one. The sentinels (MinValue, NaN) and the null text check force a build on first
        /// use.
        /// </summary>
        private string experienceText;
        private long experienceValue = long.MinValue;
        private string healthText;
        private long healthValue = long.MinValue;
        private long maxHealthValue = long.MinValue;
        private string maxHealthOnlyText;
        private long maxHealthOnlyValue = long.MinValue;
        private string armorText;
        private float armorValue = float.NaN;
        private string killText;
        private long killValue = long.MinValue;
        private string goldText;
        private long goldValue = long.MinValue;
        private string attackSpeedText;
        private float attackSpeedValue = float.NaN;
        private string moveSpeedText;
        private bool moveSpeedMelee;
        private float moveSpeedValue = float.NaN;
        private string attackRateText;
        private float attackRateValue = float.NaN;
        private string luckText;
        private float luckValue = float.NaN;
        private string tierText;
        private int tierValue = int.MinValue;
        private string progressText;
        private int progressCurrent = int.MinValue;
        private int progressTarget = int.MinValue;
        private string skillPointsText;
        private int skillPointsValue = int.MinValue;
        private string upgradePointsText;
        private int upgradePointsValue = int.MinValue;
        private string unlockedText;
        private int unlockedCount = int.MinValue;
        private int unlockedTotal = int.MinValue;
        private string alliesText;
        private int alliesCount = int.MinValue;
        private string inventoryHeaderText;
        private int inventoryHeaderCount = int.MinValue;
        private string subtitleText;
        private int subtitleTier = int.MinValue;
        private string subtitleTitle;
        private string recruitHintText;
        private int recruitHintTier = int.MinValue;
        private string compareText;
        private int compareIndexValue = int.MinValue;
        private int compareCountValue = int.MinValue;
        private string corruptionText;
        private int corruptionValue = -1;

        /// <summary>
        /// Open and Close are the only writers. While this is false, Update and Draw return at
        /// once, ContainsPoint reports false and GetItemAt returns null.
        /// </summary>
        public bool IsOpen
        {
            get => isOpen;
            private set => isOpen = value;
        }

        private static HeroCardInfo[] BuildClassCards()
        {
            // Runs from the static initializer, so it may read only static data; Classes must
            // already be set when it runs.
            HeroCardInfo[] cards = new HeroCardInfo[Classes.Length];
            for (int i = 0; i < cards.Length; i++)
            {
                HeroClass heroClass = Classes[i];
                (long firstStat, long secondStat, float thirdStat, float _, bool special) = Hero.GetClassStats(heroClass);
                // The flag picks one of two fixed localized words for the fourth stat row.
                string specialText = special ? LocalizedText.BFl() : LocalizedText.BFL();
                // The description is split on newlines, so DrawClassSelection can measure and
                // center each line separately.
                cards[i] = new HeroCardInfo
                {
                    Lines = GetClassDescription(heroClass).Split('\n'),
                    StatRows = new (string, string, Color)[]
                    {
                        (LocalizedText.aBG(), firstStat.ToString(), Color.OrangeRed), (LocalizedText.Fj(), secondStat.ToString(), Color.GreenYellow),
                        (LocalizedText.BFM(), thirdStat.ToString(LocalizedText.aMi()) + LocalizedText.IZ(), Color.HotPink), (LocalizedText.aNL(), specialText, Color.LightSkyBlue)
                    }
                };
            }
            return cards;
        }

        /// <summary>
        /// Precomputed text for one class card: its description lines, plus label, value and color
        /// rows.
        /// </summary>
        private sealed class HeroCardInfo
        {
            public string[] Lines;
            public (string, string, Color)[] StatRows;
        }

        /// <summary>
        /// Cached text for one ability: a single title line and its description split into lines.
        /// </summary>
        private sealed class UpgradeTooltip
        {
            public string Title;
            public string[] DetailLines;
        }

        private UpgradeTooltip GetTooltip(HeroAbility ability)
        {
            // Lookup by ability reference. The first call builds both parts, and later calls
            // return that same object.
            if (!tooltipCache.TryGetValue(ability, out UpgradeTooltip tooltip))
            {
                tooltip = new UpgradeTooltip();
                // Three title forms. When jeq is false, jet picks one of two prefixes, each
                // followed by B() and by jel formatted. When jeq is true, a shorter prefix is
                // followed by B() alone.
                if (!ability.jeq)
                    tooltip.Title = !ability.jet
                        ? LocalizedText.BFm() + ability.B() + LocalizedText.Ct() + ability.jel.ToString(LocalizedText.Dr()) + LocalizedText.BFN()
                        : LocalizedText.BFn() + ability.B() + LocalizedText.Ct() + ability.jel.ToString(LocalizedText.Dr()) + LocalizedText.BFN();
                else
                    tooltip.Title = LocalizedText.BFO() + ability.B();
                // Detail text is split on newlines so each caller can draw and measure the lines
                // at its own scale.
                tooltip.DetailLines = ability.jei.Split('\n');
                tooltipCache[ability] = tooltip;
            }
            return tooltip;
        }

        /// <summary>
        /// Example: 3 returns NumberLabels[3], while 15 and -1 return "15" and "-1".
        /// </summary>
        private static string GetNumberLabel(int value) => value < 0 || value >= NumberLabels.Length ? value.ToString() : NumberLabels[value];

        private static string GetUnlockLabel(int level)
        {
            // The string is built and stored on the first request for a level, so later frames
            // reuse it instead of concatenating again.
            if (!UnlockLevelLabels.TryGetValue(level, out string label))
                UnlockLevelLabels[level] = label = LocalizedText.Bdp() + level;
            return label;
        }

        private string GetExperienceText(Hero hero)
        {
            // The text is rebuilt only when the total differs from the last one seen; otherwise
            // the stored string is returned, so no string is allocated each frame.
            long value = hero.GetExperienceTotal();
            if (experienceText == null || experienceValue != value)
            {
                experienceText = value.ToString();
                experienceValue = value;
            }
            return experienceText;
        }

        /// <summary>Current and maximum health, abbreviated once the maximum reaches 100000.</summary>
        private string GetHealthText(Hero hero)
        {
            // Both values are cached, since a change in either one alters the text.
            long health = hero.GetHealth(), maxHealth = hero.GetMaxHealth();
            if (healthText == null || healthValue != health || maxHealthValue != maxHealth)
            {
                // Example: 950 of 1200 prints exactly. With a maximum of 150000, both sides go
                // through FormatShort, and a current value under 10000 still prints unchanged
                // there.
                healthText = (maxHealth < 100_000) ? $"{health}{LocalizedText.Dn()}{maxHealth}" : FormatShort(health) + LocalizedText.Dn() + FormatShort(maxHealth);
                healthValue = health; maxHealthValue = maxHealth;
            }
            return healthText;
        }

        /// <summary>Short form for large amounts: below 10000 unchanged, otherwise scaled by thousands with a suffix.</summary>
        private static string FormatShort(long amount)
        {
            // Values below 10000, negatives included, are printed exactly.
            if (amount < 10_000)
                return amount.ToString();

            string[] suffixes = [LocalizedText.azr(), LocalizedText.azs(), LocalizedText.azQ(), LocalizedText.BEr(), LocalizedText.BFo()];
            // Starts at thousands with suffix index 0. Each loop pass divides by 1000 and moves
            // one suffix up, stopping at the last suffix however large the value is.
            double value = amount / 1000d;
            int index = 0;
            // Example: 1234567 gives 1234.567, which is at least 999.5, so it becomes 1.234567
            // with suffix 1. 45000 stays at 45 with suffix 0.
            while (value >= 999.5 && index < suffixes.Length - 1)
            {
                value /= 1000d;
                index++;
            }
            // Three formats by size: at least 99.95, at least 9.995, or smaller. So 45 takes the
            // middle format and 1.23 takes the last one.
            return (value >= 99.95 ? value.ToString(LocalizedText.Dr()) : value >= 9.995 ? value.ToString(LocalizedText.jX()) : value.ToString(LocalizedText.agL())) + suffixes[index];
        }

        private string GetMaxHealthText(Hero hero)
        {
            // Kept apart from the health text cache because the inventory view shows only the
            // maximum.
            long value = hero.GetMaxHealth();
            if (maxHealthOnlyText == null || maxHealthOnlyValue != value)
            {
                maxHealthOnlyText = value.ToString();
                maxHealthOnlyValue = value;
            }
            return maxHealthOnlyText;
        }

        private string GetArmorText(Hero hero)
        {
            float value = hero.GetArmor();
            // float.Equals is used instead of != because it treats two NaN values as equal. The
            // NaN sentinel is therefore replaced on the first call, and a stat that is NaN does
            // not rebuild the text every frame.
            if (armorText == null || !armorValue.Equals(value))
            {
                armorText = StatFormatter.a(value);
                armorValue = value;
            }
            return armorText;
        }

        private string GetKillText(Hero hero)
        {
            long value = hero.GetKillCount();
            if (killText == null || killValue != value)
            {
                // Counts of zero or below show one fixed localized string instead of a number.
                killText = value > 0 ? value + LocalizedText.aMJ() : LocalizedText.Dr();
                killValue = value;
            }
            return killText;
        }

        private string GetGoldText(Hero hero)
        {
            long value = hero.GetGoldTotal();
            if (goldText == null || goldValue != value)
            {
                goldText = value.ToString();
                goldValue = value;
            }
            return goldText;
        }

        private string GetAttackSpeedText(Hero hero)
        {
            float value = hero.AttackSpeed();
            if (attackSpeedText == null || !attackSpeedValue.Equals(value))
            {
                attackSpeedText = value.ToString(LocalizedText.Dp()) + LocalizedText.aMJ();
                attackSpeedValue = value;
            }
            return attackSpeedText;
        }

        private string GetMoveSpeedText(Hero hero)
        {
            // The text depends on the melee flag as well as the speed, so a change in either
            // rebuilds it; melee classes show a fixed word in place of a number.
            bool melee = hero.IsMeleeClass();
            float speed = hero.GetTotalMoveSpeed();
            if (moveSpeedText == null || moveSpeedMelee != melee || !moveSpeedValue.Equals(speed))
            {
                // The speed is truncated, not rounded: 7.9 shows as 7.
                moveSpeedText = melee ? LocalizedText.BFL() : $"{(int)speed}";
                moveSpeedMelee = melee;
                moveSpeedValue = speed;
            }
            return moveSpeedText;
        }

        private string GetAttackRateText(Hero hero)
        {
            float value = hero.GetAttackRate();
            if (attackRateText == null || !attackRateValue.Equals(value))
            {
                // The rate is shown scaled by 100 with a suffix, so 0.25 becomes 25 before
                // formatting.
                attackRateText = (value * 100f).ToString(LocalizedText.Dr()) + LocalizedText.DQ();
                attackRateValue = value;
            }
            return attackRateText;
        }

        private string GetLuckText(Hero hero)
        {
            float value = hero.GetLuck();
            if (luckText == null || !luckValue.Equals(value))
            {
                // Luck is truncated to an integer, the same way as move speed.
                luckText = $"{(int)value}";
                luckValue = value;
            }
            return luckText;
        }

        public void Open(GameContext gameContext)
        {
            // Stores the context used when a class card spawns a hero. It also resets both
            // sub-views, any drag, the fade and the ability scroll, so every opening starts on the
            // main view at zero opacity.
            context = gameContext;
            IsOpen = true;
            showAbilities = false;
            showInventory = false;
            draggedAbility = null;
            fade = 0;
            abilityScroll = 0;
            // Current input becomes the baseline, so a key or button already held at the moment of
            // opening does not count as a fresh press in the first Update.
            previousKeyboard = Keyboard.GetState();
            previousMouse = MouseInput.A();
        }

        /// <summary>The class's abilities followed by its default ones, sorted by required level (cached per class).</summary>
        private List<HeroAbility> GetSortedAbilities(HeroClass heroClass)
        {
            // A cache hit requires the same class; asking for another class rebuilds the list and
            // replaces the cache.
            if (hasCachedAbilities && cachedClass == heroClass && cachedAbilities != null)
                return cachedAbilities;
            List<HeroAbility> abilities = UnitRoster.GetUnitsByClass(heroClass);
            // Defaults are appended after the class list, and the sort below then interleaves the
            // two groups.
            abilities.AddRange(UnitRoster.GetDefaultUnitsByClass(heroClass));
            // Ties on B() are broken by jeq, with false before true, so entries without the flag
            // come first at equal values.
            abilities.Sort((left, right) => { int order = left.B().CompareTo(right.B()); return order == 0 ? left.jeq.CompareTo(right.jeq) : order; });
            cachedAbilities = abilities; cachedClass = heroClass; hasCachedAbilities = true;
            return abilities;
        }

        public void Close() => IsOpen = false;

        /// <summary>
        /// Uses the same centered bounds as Draw, so the test matches what is on screen.
        /// </summary>
        public bool ContainsPoint(Point point) => IsOpen && GetPanelBounds().Contains(point);

        /// <summary>Carried item whose slot (from the last frame) contains <paramref name="point"/>, or null.</summary>
        internal global::f.Item GetItemAt(Point point)
        {
            // Slots come from the last DrawInventory. Outside the inventory view the list may
            // still hold old rectangles, which is why the view flag is checked first.
            if (!IsOpen || !showInventory) return null;
            foreach ((Rectangle slot, global::f.Item item) in allySlots)
                if (slot.Contains(point)) return item;
            return null;
        }

        private Rectangle GetPanelBounds()
        {
            Viewport viewport = MainGame.GetViewport();
            // Example: a 1920x1080 viewport gives a 1280x760 panel at (320,160), and a 1024x768
            // viewport gives 984x728 at (20,20).
            int width = Math.Min(MaxWidth, viewport.Width - 40), height = Math.Min(MaxHeight, viewport.Height - 40);
            return new Rectangle((viewport.Width - width) / 2, (viewport.Height - height) / 2, width, height);
        }

        private static Color GetClassColor(HeroClass heroClass)
        {
            // Archer has no case of its own and takes the default green, as does any class not
            // listed.
            switch (heroClass)
            {
                case HeroClass.Tank: return new Color(235, 145, 65);
                case HeroClass.Holy: return new Color(125, 170, 255);
                case HeroClass.Shadow: return new Color(185, 110, 255);
                case HeroClass.Warrior: return new Color(235, 70, 45);
                case HeroClass.Assassin: return Hero.AssassinColor;
                default: return new Color(120, 220, 130);
            }
        }

        internal static Texture2D GetClassTexture(HeroClass heroClass)
        {
            Atlas atlas = MainGame.Instance().pixelTexture2;
            // Archer and any unlisted class fall to the default texture. Two classes look up their
            // textures by a localized key instead of a dedicated accessor.
            switch (heroClass)
            {
                case HeroClass.Tank: return atlas.be();
                case HeroClass.Holy: return atlas.bf();
                case HeroClass.Shadow: return atlas.bF();
                case HeroClass.Warrior: return atlas.B(LocalizedText.BFP());
                case HeroClass.Assassin: return atlas.B(LocalizedText.BFp());
                default: return atlas.bE();
            }
        }

        private static string GetClassRole(HeroClass heroClass)
        {
            // Same shape as GetClassColor: Archer is served by the default branch.
            switch (heroClass)
            {
                case HeroClass.Tank: return LocalizedText.BFQ();
                case HeroClass.Holy: return LocalizedText.BFq();
                case HeroClass.Shadow: return LocalizedText.BFR();
                case HeroClass.Warrior: return LocalizedText.BFr();
                case HeroClass.Assassin: return LocalizedText.tm();
                default: return LocalizedText.BFS();
            }
        }

        private static string GetClassDescription(HeroClass heroClass)
        {
            // Same mapping again; Archer's description comes from the default branch.
            switch (heroClass)
            {
                case HeroClass.Tank: return LocalizedText.BFs();
                case HeroClass.Holy: return LocalizedText.BFT();
                case HeroClass.Shadow: return LocalizedText.BFt();
                case HeroClass.Warrior: return LocalizedText.BFU();
                case HeroClass.Assassin: return LocalizedText.BFu();
                default: return LocalizedText.BFV();
            }
        }

        public void Update(GameTime gameTime)
        {
            if (!IsOpen) return;

            // Delta time drives both the fade, capped at 1, and the animation clock.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            fade = Math.Min(1f, fade + FadeSpeed * elapsed);
            elapsedTime += elapsed;
            KeyboardState keyboard = Keyboard.GetState();
            MouseState mouse = MouseInput.A();
            // Edges against the previous frame. clicked and pressed are both true on the frame the
            // left button goes down, and released on the frame it comes up. pressed starts drags
            // and clicked triggers actions.
            bool clicked = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            bool pressed = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            bool released = mouse.LeftButton == ButtonState.Released && previousMouse.LeftButton == ButtonState.Pressed;
            // The right button matters only in the inventory view, where it acts like a left click
            // on slots.
            bool rightClicked = mouse.RightButton == ButtonState.Pressed && previousMouse.RightButton == ButtonState.Released;
            // Escape steps back one level: from a sub-view to the main view (dropping any drag),
            // otherwise it closes the panel. On an Escape frame no other input is handled.
            if (keyboard.IsKeyDown(Keys.Escape) && previousKeyboard.IsKeyUp(Keys.Escape))
            {
                if (showAbilities || showInventory)
                {
                    showAbilities = false; showInventory = false; draggedAbility = null;
                }
                else
                {
                    Close();
                }
            }
            else
            {
                // GetScreen yields the hero, or null before one exists; null selects the
                // class-picking branch.
                Hero hero = MainGame.Instance().GetScreen();
                if (hero == null)
                {
                    // Recomputed from the card rectangles of the last draw; if cards overlapped,
                    // the last match would win.
                    hoveredClass = -1;
                    for (int i = 0; i < classCards.Length; i++)
                        if (classCards[i].Contains(mouse.Position))
                            hoveredClass = i;
                    // The sound plays only when the mouse enters a different card, not on every
                    // frame it stays there.
                    if (hoveredClass != previousHoveredClass && hoveredClass >= 0)
                        SoundPlayer.A(MainGame.Instance().Hud.n(), 0.8f, null, null, 5000f);
                    if (clicked && hoveredClass >= 0)
                    {
                        SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                        // Spawns with the context stored by Open; the panel is not closed here.
                        MainGame.Instance().SpawnHero(Classes[hoveredClass], context);
                    }
                    previousHoveredClass = hoveredClass;
                }
                else if (MainGame.Instance().IsInteractionLocked() && !showInventory)
                {
                    // This branch serves the endless layout. Draw uses the same condition (locked
                    // and not in the inventory) to choose DrawEndlessPanel, so the lists read here
                    // are the ones that method fills.
                    int scroll = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
                    // Moves one row per wheel change, whatever the delta's size, and a negative
                    // delta advances. The result is clamped to 0..abilityCount -
                    // visibleAbilityRows from the last layout, so 10 abilities with 6 visible rows
                    // allow 0 to 4.
                    if (scroll != 0 && abilityListArea.Contains(mouse.Position))
                        abilityScroll = Math.Clamp(abilityScroll + (scroll < 0 ? 1 : -1), 0, Math.Max(0, abilityCount - visibleAbilityRows));
                    // A press starts a drag only when it is not on an unlock or rank-up button.
                    // Those buttons lie inside the ability row rectangles, and without this check
                    // pressing them would begin a drag.
                    if (pressed && draggedAbility == null)
                    {
                        bool onButton = false;
                        foreach ((Rectangle button, _) in unlockButtons)
                            if (button.Contains(mouse.Position)) { onButton = true; break; }

                        foreach ((Rectangle button, _) in rankUpButtons)
                            if (button.Contains(mouse.Position)) { onButton = true; break; }

                        // The first draggable row that contains the mouse wins; the drag stores
                        // the ability's jeg key, which is the value hotbar slots hold.
                        if (!onButton)
                            foreach ((Rectangle row, HeroAbility ability) in draggableAbilities)
                                if (row.Contains(mouse.Position)) { draggedAbility = ability.jeg; break; }
                    }
                    // Clicks form a priority chain: unlock, rank up, stat +, clear a hotbar slot,
                    // then the bottom buttons. The first hit sets handled, which skips the rest.
                    if (clicked)
                    {
                        bool handled = false;
                        foreach ((Rectangle button, HeroAbility ability) in unlockButtons)
                        {
                            if (button.Contains(mouse.Position))
                            {
                                // The sound plays only on success, but the click counts as handled
                                // either way, so a failed unlock does not fall through to anything
                                // beneath it.
                                if (hero.TryUnlockAbility(ability))
                                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                handled = true; break;
                            }
                        }
                        if (!handled)
                            foreach ((Rectangle button, HeroAbility ability) in rankUpButtons)
                                if (button.Contains(mouse.Position))
                                {
                                    if (hero.TryUpgradeAbility(ability))
                                        SoundPlayer.A(MainGame.Instance().Hud.d(), 0.9f, null, null, 5000f);
                                    handled = true; break;
                                }
                        if (!handled)
                            foreach ((Rectangle button, StatKind stat) in statButtons)
                                if (button.Contains(mouse.Position))
                                {
                                    // TryUseAbility receives the StatKind that was tied to this +
                                    // button when it was drawn.
                                    if (hero.TryUseAbility(stat))
                                        SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                    handled = true; break;
                                }
                        // Skipped when this same press has just begun a drag, so grabbing a row
                        // never clears a slot.
                        if (!handled && draggedAbility == null)
                            for (int i = 0; i < hotbarSlots.Count; i++)
                                if (hotbarSlots[i].Contains(mouse.Position) && hero.Hotbar[i] != null)
                                {
                                    // A click on a filled slot empties it; clicks on empty slots
                                    // do nothing.
                                    hero.ClearHotbarSlot(i);
                                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                    handled = true;
                                }
                        // Buttons the last draw did not show hold Rectangle.Empty and are skipped.
                        // Deploy also requires a living hero.
                        if (!handled)
                            if (deployButton != Rectangle.Empty && deployButton.Contains(mouse.Position) && !hero.IsDead())
                            {
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                // Deploy switches the game to placement mode and closes the panel.
                                MainGame.Instance().SetPlacementMode(true);
                                Close();
                            }
                            else if (inventoryButton.Contains(mouse.Position))
                            {
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                // The inventory view takes over input from the next frame on.
                                showInventory = true;
                            }
                            else if (upgradeButton != Rectangle.Empty && upgradeButton.Contains(mouse.Position))
                            {
                                // Both purchase calls decide for themselves whether they succeed;
                                // the panel only plays a sound when one reports true.
                                if (MainGame.Instance().TryPurchaseUpgrade())
                                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                            }
                            else if (recruitButton != Rectangle.Empty && recruitButton.Contains(mouse.Position))
                            {
                                if (MainGame.Instance().TryRecruitHero())
                                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                            }
                    }
                    // Releasing over a hotbar slot assigns the dragged key to that slot; releasing
                    // anywhere else simply ends the drag.
                    if (released && draggedAbility != null)
                    {
                        for (int i = 0; i < hotbarSlots.Count; i++)
                            if (hotbarSlots[i].Contains(mouse.Position))
                            {
                                hero.SetHotbarSlot(i, draggedAbility);
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                break;
                            }
                        // Cleared in both cases, so a drag never outlives the release.
                        draggedAbility = null;
                    }
                }
                else if (showAbilities)
                {
                    // Same drag start as the endless branch, but this view has only unlock badges
                    // to exclude.
                    if (pressed && draggedAbility == null)
                    {
                        bool onButton = false;
                        foreach ((Rectangle button, _) in unlockButtons)
                            if (button.Contains(mouse.Position)) { onButton = true; break; }

                        if (!onButton)
                            foreach ((Rectangle row, HeroAbility ability) in draggableAbilities)
                                if (row.Contains(mouse.Position)) { draggedAbility = ability.jeg; break; }
                    }
                    // Unlike the endless branch, these checks are not chained: the unlock loop,
                    // the hotbar loop and the back button are each tested against the same click.
                    if (clicked)
                    {
                        foreach ((Rectangle button, HeroAbility ability) in unlockButtons)
                        {
                            if (button.Contains(mouse.Position))
                            {
                                // Stops at the first badge that contains the mouse; the sound
                                // follows only a successful unlock.
                                if (!hero.TryUnlockAbility(ability))
                                    break;
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                break;
                            }
                        }
                        if (draggedAbility == null)
                            for (int i = 0; i < hotbarSlots.Count; i++)
                                if (hotbarSlots[i].Contains(mouse.Position) && hero.Hotbar[i] != null)
                                {
                                    hero.ClearHotbarSlot(i);
                                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                }
                        if (backButton.Contains(mouse.Position))
                        {
                            SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                            showAbilities = false;
                        }
                    }
                    if (released && draggedAbility != null)
                    {
                        for (int i = 0; i < hotbarSlots.Count; i++)
                            if (hotbarSlots[i].Contains(mouse.Position))
                            {
                                hero.SetHotbarSlot(i, draggedAbility);
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                break;
                            }
                        draggedAbility = null;
                    }
                }
                else if (showInventory)
                {
                    // Each wheel change moves the compared carried item by one, forward on a
                    // downward scroll. This happens only when the hero carries something, and the
                    // index is not clamped here.
                    int scroll = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
                    if (scroll != 0 && hero.Allies.Count > 0)
                        compareIndex += scroll < 0 ? 1 : -1;
                    // A right click moves items the same way a left click does.
                    if (clicked || rightClicked)
                    {
                        foreach ((Rectangle slot, global::f.Item item, _) in stashSlots)
                        {
                            if (slot.Contains(mouse.Position))
                            {
                                // Items whose Q() is true are not moved and a message is posted
                                // instead; Messages and LogTimes each get one entry, added
                                // together.
                                if (item.Q())
                                {
                                    MainGame.Instance().Messages.Add(LocalizedText.BFv());
                                    MainGame.Instance().LogTimes.Add(0f);
                                    break;
                                }
                                // The item leaves the stash only after the hero has accepted it,
                                // so a failed add changes nothing.
                                if (!hero.TryAddItem(item))
                                    break;
                                // The foreach walks stashSlots, not the stash list, so removing
                                // from the stash inside the loop does not disturb the iteration;
                                // the loop breaks right after.
                                MainGame.Instance().Player.g().Remove(item);
                                // Called after every successful move, in either direction.
                                MainGame.Instance().StopArena();
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                break;
                            }
                        }
                        // Runs after the stash loop on the same click. The stash and carried
                        // columns do not overlap, so one click moves at most one item.
                        foreach ((Rectangle slot, global::f.Item item) in allySlots)
                        {
                            if (slot.Contains(mouse.Position))
                            {
                                // The reverse move: the item comes off the hero first and is added
                                // to the stash only when that succeeds.
                                if (!hero.TryRemoveItem2(item))
                                    break;
                                MainGame.Instance().Player.g().Add(item);
                                MainGame.Instance().StopArena();
                                SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                                break;
                            }
                        }
                        if (backButton.Contains(mouse.Position))
                        {
                            SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                            showInventory = false;
                        }
                    }
                }
                else if (clicked && deployButton != Rectangle.Empty && deployButton.Contains(mouse.Position) && !hero.IsDead())
                {
                    // In the main view each button is its own else-if on a fresh click, so at most
                    // one of deploy, abilities, inventory, upgrade, recruit or a stat + acts per
                    // frame.
                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                    MainGame.Instance().SetPlacementMode(true);
                    Close();
                }
                else if (clicked && abilitiesButton.Contains(mouse.Position))
                {
                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                    // The abilities branch handles input from the next frame on.
                    showAbilities = true;
                }
                else if (clicked && inventoryButton.Contains(mouse.Position))
                {
                    SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                    showInventory = true;
                }
                else if (clicked && upgradeButton != Rectangle.Empty && upgradeButton.Contains(mouse.Position))
                {
                    if (MainGame.Instance().TryPurchaseUpgrade())
                        SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                }
                else if (clicked && recruitButton != Rectangle.Empty && recruitButton.Contains(mouse.Position))
                {
                    if (MainGame.Instance().TryRecruitHero())
                        SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                }
                else if (clicked)
                {
                    // Stat + buttons are tried only when no main button was under the click.
                    foreach ((Rectangle button, StatKind stat) in statButtons)
                        if (button.Contains(mouse.Position))
                        {
                            if (!hero.TryUseAbility(stat))
                                break;
                            SoundPlayer.A(MainGame.Instance().Hud.O(), 1f, null, null, 5000f);
                            break;
                        }
                }
                // Runs on every frame without Escape, after the view handlers, class picking
                // included. A click on the close button, or a click outside the panel while
                // nothing is being dragged, closes it.
                if (clicked && closeButton.Contains(mouse.Position))
                    Close();
                else if (clicked && draggedAbility == null && !GetPanelBounds().Contains(mouse.Position))
                    Close();
            }
            // Stored last, so every branch above compares against the same previous frame. While
            // closed, Update returns early and these stay stale, which is why Open takes fresh
            // snapshots.
            previousKeyboard = keyboard;
            previousMouse = mouse;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!IsOpen) return;

            // Looked up once and kept; if either is still missing, nothing is drawn this frame.
            font ??= MainGame.Instance().Font;
            pixel ??= MainGame.Instance().pixelTexture2.A();
            if (font == null || pixel == null) return;

            Viewport viewport = MainGame.GetViewport();
            // Full-screen dim of up to 75% black, scaled by fade.
            spriteBatch.Draw(pixel, new Rectangle(0, 0, viewport.Width, viewport.Height), Color.Black * (0.75f * fade));

            Rectangle bounds = GetPanelBounds();
            // Layering order: a faint glow 8 px larger than the panel, the border, the panel fill,
            // a tinted 82 px title band with its divider line, then the corner brackets.
            Rectangle glow = bounds; glow.Inflate(8, 8);
            spriteBatch.Draw(pixel, glow, Accent * (0.2f * fade));
            DrawBorder(spriteBatch, bounds, 2, Accent * (0.85f * fade));
            spriteBatch.Draw(pixel, bounds, Background * fade);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, 82), Accent * (0.1f * fade));
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + 80, bounds.Width, 2), Accent * (0.5f * fade));
            DrawCorners(spriteBatch, bounds);
            // The same null test as in Update decides class picking here.
            Hero hero = MainGame.Instance().GetScreen();
            bool selecting = hero == null;
            // Must agree with the branch order in Update: the inventory wins over the locked
            // layout, which wins over the abilities view.
            bool locked = MainGame.Instance().IsInteractionLocked() && !selecting && !showInventory;
            // Title chosen in the same priority order as the body drawn below.
            string title = selecting ? LocalizedText.BFY() : locked ? LocalizedText.BFx() : showAbilities ? LocalizedText.BFX() : showInventory ? LocalizedText.BFw() : LocalizedText.BFW();
            float titleScale = 1.6f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2(bounds.X + (bounds.Width - titleSize.X) / 2f, bounds.Y + 16);
            spriteBatch.DrawString(font, title, titlePosition + new Vector2(2, 2), Color.Black * (0.7f * fade), 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, title, titlePosition, Highlight * fade, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, showAbilities || showInventory ? LocalizedText.BFZ() : LocalizedText.BFy(), new Vector2(bounds.X + 20, bounds.Y + 30), Highlight * (0.6f * fade));
            // The close rectangle is stored for the next Update; its hover state is read from the
            // current mouse.
            closeButton = new Rectangle(bounds.Right - 46, bounds.Y + 18, 28, 28);
            bool closeHovered = closeButton.Contains(MouseInput.A().Position);
            DrawBorder(spriteBatch, closeButton, 1, (closeHovered ? Color.White : Highlight) * (0.7f * fade));
            Vector2 closeSize = font.MeasureString(LocalizedText.Bdl());
            spriteBatch.DrawString(font, LocalizedText.Bdl(), new Vector2(
                closeButton.X + (closeButton.Width - closeSize.X) / 2f, closeButton.Y + (closeButton.Height - closeSize.Y) / 2f),
                (closeHovered ? Color.White : Color.LightGray) * fade);

            // Exactly one body is drawn, and each one fills the hit lists that its Update branch
            // reads.
            if (selecting)
                DrawClassSelection(spriteBatch, bounds);
            else if (showInventory)
                DrawInventory(spriteBatch, bounds, hero);
            else if (locked)
                DrawEndlessPanel(spriteBatch, bounds, hero);
            else if (showAbilities)
                DrawAbilities(spriteBatch, bounds, hero);
            else
                DrawHeroOverview(spriteBatch, bounds, hero);

            // The drag icon is drawn last so it sits above everything, 56 px square and centered
            // on the cursor; nothing is drawn when the key has no icon.
            if (draggedAbility != null && MainGame.Instance().pixelTexture2.bG().TryGetValue(draggedAbility, out Texture2D dragIcon) && dragIcon != null)
            {
                Point position = MouseInput.A().Position;
                spriteBatch.Draw(dragIcon, new Rectangle(position.X - 28, position.Y - 28, 56, 56), Color.White * 0.9f);
            }
        }

        private void DrawClassSelection(SpriteBatch spriteBatch, Rectangle bounds)
        {
            string prompt = LocalizedText.BFz();
            Vector2 promptSize = font.MeasureString(prompt) * 0.9f;
            spriteBatch.DrawString(font, prompt, new Vector2(bounds.X + (bounds.Width - promptSize.X) / 2f, bounds.Y + 96), Color.LightGray * (0.85f * fade), 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
            // Six cards with 30 px gaps at both ends and between them. A 1280 px panel gives (1280
            // - 210) / 6 = 178 px after integer division, and 760 px gives a card height of 540.
            int cardWidth = (bounds.Width - (Classes.Length + 1) * 30) / Classes.Length;
            int cardHeight = bounds.Height - 220;
            int cardTop = bounds.Y + 130;
            for (int i = 0; i < Classes.Length; i++)
            {
                HeroClass heroClass = Classes[i];
                Rectangle card = new Rectangle(bounds.X + 30 + i * (cardWidth + 30), cardTop, cardWidth, cardHeight);
                // Stored for the hover and click tests in the next Update.
                classCards[i] = card;
                bool hovered = i == hoveredClass;
                Color classColor = GetClassColor(heroClass);
                if (hovered)
                {
                    Rectangle halo = card; halo.Inflate(5, 5);
                    spriteBatch.Draw(pixel, halo, classColor * (0.25f * fade));
                }
                // The fill mixes in 5% of the class color, or 16% while hovered.
                Color fill = Color.Lerp(PanelColor, classColor, hovered ? 0.16f : 0.05f);
                spriteBatch.Draw(pixel, card, fill * fade);
                DrawBorder(spriteBatch, card, hovered ? 2 : 1, (hovered ? Color.Lerp(Highlight, classColor, 0.5f) : classColor * 0.45f) * fade);
                spriteBatch.Draw(pixel, new Rectangle(card.X, card.Y, card.Width, 3), Color.White * (0.06f * fade));
                Texture2D portrait = GetClassTexture(heroClass);
                int portraitSize = 128;
                Rectangle portraitRect = new Rectangle(card.X + (card.Width - portraitSize) / 2, card.Y + 24, portraitSize, portraitSize);
                Rectangle frame = portraitRect; frame.Inflate(6, 6);
                spriteBatch.Draw(pixel, frame, Dark * (0.6f * fade));
                DrawBorder(spriteBatch, frame, 1, classColor * (0.7f * fade));
                // A missing portrait leaves only the empty frame.
                if (portrait != null)
                    spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
                string name = Hero.GetClassTitle(heroClass);
                float nameScale = 1.2f;
                Vector2 nameSize = font.MeasureString(name) * nameScale;
                Vector2 namePosition = new Vector2(card.X + (card.Width - nameSize.X) / 2f, portraitRect.Bottom + 18);
                spriteBatch.DrawString(font, name, namePosition + Vector2.One, Color.Black * (0.6f * fade), 0, Vector2.Zero, nameScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, name, namePosition, classColor * fade, 0, Vector2.Zero, nameScale, SpriteEffects.None, 0);
                string role = GetClassRole(heroClass);
                Vector2 roleSize = font.MeasureString(role) * 0.85f;
                spriteBatch.DrawString(font, role, new Vector2(card.X + (card.Width - roleSize.X) / 2f, namePosition.Y + nameSize.Y + 4), Color.LightGray * (0.8f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
                // The divider sits below the role line; the description lines and stat rows
                // follow, each advancing y by its measured height.
                int dividerY = (int)(namePosition.Y + nameSize.Y + 30);
                spriteBatch.Draw(pixel, new Rectangle(card.X + 20, dividerY, card.Width - 40, 1), classColor * (0.35f * fade));
                // ClassCards is indexed like Classes, so i picks the matching precomputed text.
                HeroCardInfo info = ClassCards[i];
                float y = dividerY + 12;
                foreach (string line in info.Lines)
                {
                    Vector2 lineSize = font.MeasureString(line) * 0.8f;
                    spriteBatch.DrawString(font, line, new Vector2(card.X + (card.Width - lineSize.X) / 2f, y), Color.Gray * fade, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
                    y += lineSize.Y + 2f;
                }
                y += 10f;
                foreach ((string label, string value, Color valueColor) in info.StatRows)
                {
                    spriteBatch.DrawString(font, label, new Vector2(card.X + 28, y), Color.LightGray * (0.75f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
                    Vector2 valueSize = font.MeasureString(value) * 0.85f;
                    spriteBatch.DrawString(font, value, new Vector2(card.Right - 28 - valueSize.X, y), valueColor * fade, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
                    y += valueSize.Y + 6f;
                }
                // The choose strip appears only on the hovered card, yet a click anywhere on the
                // card selects it.
                if (hovered)
                {
                    string choose = LocalizedText.BfA();
                    Vector2 chooseSize = font.MeasureString(choose);
                    Rectangle chooseRect = new Rectangle(card.X + 20, card.Bottom - 44, card.Width - 40, 32);
                    spriteBatch.Draw(pixel, chooseRect, classColor * (0.25f * fade));
                    DrawBorder(spriteBatch, chooseRect, 1, classColor * (0.8f * fade));
                    spriteBatch.DrawString(font, choose, new Vector2(chooseRect.X + (chooseRect.Width - chooseSize.X) / 2f, chooseRect.Y + (chooseRect.Height - chooseSize.Y) / 2f), Color.White * fade);
                }
            }
        }

        /// <summary>Hero panel on the left, stats, abilities and action buttons on the right.</summary>
        private void DrawHeroOverview(SpriteBatch spriteBatch, Rectangle bounds, Hero hero)
        {
            Color classColor = GetClassColor(hero.Class());
            int top = bounds.Y + 100;
            // The left card is fixed at 300 px wide; the right area takes the rest, minus 30 px
            // gutters.
            Rectangle card = new Rectangle(bounds.X + 30, top, 300, bounds.Height - 130);
            spriteBatch.Draw(pixel, card, PanelColor * (0.85f * fade));
            DrawBorder(spriteBatch, card, 1, classColor * (0.4f * fade));
            spriteBatch.Draw(pixel, new Rectangle(card.X, card.Y, card.Width, 3), Color.White * (0.05f * fade));

            Texture2D portrait = GetClassTexture(hero.Class());
            int portraitSize = 140;
            Rectangle portraitRect = new Rectangle(card.X + (card.Width - portraitSize) / 2, card.Y + 22, portraitSize, portraitSize);
            Rectangle frame = portraitRect; frame.Inflate(8, 8);
            spriteBatch.Draw(pixel, frame, Dark * (0.6f * fade));
            DrawBorder(spriteBatch, frame, 2, classColor * (0.8f * fade));
            if (portrait != null)
                spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
            string title = hero.ClassTitle();
            float titleScale = 1.25f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2(card.X + (card.Width - titleSize.X) / 2f, portraitRect.Bottom + 16);
            spriteBatch.DrawString(font, title, titlePosition + Vector2.One, Color.Black * (0.6f * fade), 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, title, titlePosition, classColor * fade, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
            string role = GetClassRole(hero.Class());
            Vector2 roleSize = font.MeasureString(role) * 0.85f;
            spriteBatch.DrawString(font, role, new Vector2(card.X + (card.Width - roleSize.X) / 2f, titlePosition.Y + titleSize.Y + 2), Color.LightGray * (0.8f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

            int levelY = (int)(titlePosition.Y + titleSize.Y + 34);
            string levelText;
            // At or above Hero.GetBuffCap, a fixed string replaces the tier text and the bar is
            // drawn full.
            if (hero.TierLevel() >= Hero.GetBuffCap())
                levelText = LocalizedText.Bfa();
            else
            {
                // The tier text cache is shared with DrawEndlessPanel, which rebuilds it by the
                // same rule.
                if (tierText == null || tierValue != hero.TierLevel())
                {
                    tierText = LocalizedText.BfB() + hero.TierLevel();
                    tierValue = hero.TierLevel();
                }
                levelText = tierText;
            }
            spriteBatch.DrawString(font, levelText, new Vector2(card.X + 24, levelY), new Color(255, 225, 140) * fade, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);

            Rectangle bar = new Rectangle(card.X + 24, levelY + 26, card.Width - 48, 16);
            spriteBatch.Draw(pixel, bar, Dark * (0.8f * fade));
            // The fill fraction is WeaponTier over TierStat; 30 of 120 fills a quarter of the bar.
            float progress = hero.TierLevel() >= Hero.GetBuffCap() ? 1f : (float)hero.WeaponTier() / hero.TierStat();
            spriteBatch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)(bar.Width * progress), bar.Height), new Color(255, 205, 90) * fade);
            DrawBorder(spriteBatch, bar, 1, new Color(255, 225, 140) * (0.5f * fade));

            string progressLabel;
            if (hero.TierLevel() >= Hero.GetBuffCap())
                progressLabel = LocalizedText.Bfb();
            else
            {
                int target = hero.TierStat();
                if (progressText == null || progressCurrent != hero.WeaponTier() || progressTarget != target)
                {
                    // Current and target values share one string, cached on both.
                    progressText = $"{hero.WeaponTier()}{LocalizedText.Dn()}{target}{LocalizedText.jR()}";
                    progressCurrent = hero.WeaponTier();
                    progressTarget = target;
                }
                progressLabel = progressText;
            }
            Vector2 progressSize = font.MeasureString(progressLabel) * 0.7f;
            spriteBatch.DrawString(font, progressLabel, new Vector2(bar.X + (bar.Width - progressSize.X) / 2f, bar.Y + (bar.Height - progressSize.Y) / 2f), Color.White * fade, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

            bool dead = hero.IsDead();
            string status = dead ? LocalizedText.cn() : LocalizedText.KB();
            Color statusColor = dead ? new Color(120, 40, 35) : new Color(60, 160, 80);
            Vector2 statusSize = font.MeasureString(status) * 0.9f;
            // The status pill is centered under the bar and sized from the measured text plus 28
            // px.
            Rectangle statusRect = new Rectangle((int)(card.X + (card.Width - statusSize.X - 28) / 2), bar.Bottom + 16, (int)statusSize.X + 28, (int)statusSize.Y + 10);
            Rectangle statusOutline = statusRect; statusOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, statusOutline, statusColor * (0.7f * fade));
            spriteBatch.Draw(pixel, statusRect, statusColor * (0.25f * fade));
            spriteBatch.DrawString(font, status, new Vector2(statusRect.X + 14, statusRect.Y + 5), (dead ? new Color(255, 120, 110) : Color.LightGreen) * fade, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);

            // Action slot at the card bottom: a deploy button for a living hero, or a fallen
            // message otherwise.
            Rectangle actionRect = new Rectangle(card.X + 24, card.Bottom - 72, card.Width - 48, 46);
            if (!dead)
            {
                deployButton = actionRect;
                bool hovered = actionRect.Contains(MouseInput.A().Position);
                spriteBatch.Draw(pixel, actionRect, Color.Lerp(Dark, Highlight, hovered ? 0.45f : 0.15f) * fade);
                DrawBorder(spriteBatch, actionRect, hovered ? 2 : 1, Highlight * ((hovered ? 1f : 0.6f) * fade));
                string deploy = LocalizedText.BfC();
                Vector2 deploySize = font.MeasureString(deploy);
                spriteBatch.DrawString(font, deploy, new Vector2(actionRect.X + (actionRect.Width - deploySize.X) / 2f, actionRect.Y + (actionRect.Height - deploySize.Y) / 2f), Color.White * fade);
            }
            else
            {
                // Empty switches off the deploy check in Update.
                deployButton = Rectangle.Empty;
                string fallen = LocalizedText.Bfc();
                Vector2 fallenSize = font.MeasureString(fallen) * 0.95f;
                spriteBatch.DrawString(font, fallen, new Vector2(actionRect.X + (actionRect.Width - fallenSize.X) / 2f, actionRect.Y + 10), new Color(255, 150, 140) * fade, 0, Vector2.Zero, 0.95f, SpriteEffects.None, 0);
            }

            int rightX = card.Right + 30;
            int rightWidth = bounds.Right - 30 - rightX;
            // The skill-point text cache is shared with DrawEndlessPanel.
            if (skillPointsText == null || skillPointsValue != hero.SkillPoints())
            {
                skillPointsText = LocalizedText.BfD() + hero.SkillPoints();
                skillPointsValue = hero.SkillPoints();
            }
            string points = skillPointsText;
            Vector2 pointsSize = font.MeasureString(points) * 0.9f;
            Color pointsColor = hero.SkillPoints() > 0 ? new Color(60, 160, 80) : new Color(70, 80, 105);
            // The pill is right-aligned in the right area, so the header's rule is shortened by
            // its width plus 40 to stop before it.
            Rectangle pointsRect = new Rectangle(rightX + rightWidth - (int)pointsSize.X - 28, top - 6, (int)pointsSize.X + 24, (int)pointsSize.Y + 10);
            Rectangle pointsOutline = pointsRect; pointsOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, pointsOutline, pointsColor * (0.7f * fade));
            spriteBatch.Draw(pixel, pointsRect, pointsColor * (0.25f * fade));
            spriteBatch.DrawString(font, points, new Vector2(pointsRect.X + 12, pointsRect.Y + 5), (hero.SkillPoints() > 0 ? Color.LightGreen : Color.LightGray) * fade, 0, Vector2.Zero, 0.9f, SpriteEffects.None, 0);
            DrawHeader(spriteBatch, LocalizedText.Bfd(), rightX, top, rightWidth - pointsRect.Width - 40);

            // Cleared before the rows are laid out; only rows that get a + add an entry.
            statButtons.Clear();
            int rowsTop = top + 36;
            // Two columns 20 px apart. Rows are 52 px apart, so the four rows take 208 px, which
            // abilitiesTop below relies on.
            int columnWidth = (rightWidth - 20) / 2;
            (string, string, Color, StatKind?)[] rows = statRows;
            rows[0] = (LocalizedText.aBG(), GetExperienceText(hero), Color.OrangeRed, StatKind.a);
            rows[1] = (LocalizedText.Fj(), GetHealthText(hero), Color.GreenYellow, StatKind.A);
            // Armor can be raised only outside endless mode.
            rows[2] = (LocalizedText.ahv(), GetArmorText(hero), Color.HotPink, !MainGame.Instance().IsEndlessMode() ? StatKind.B : default(StatKind?));
            rows[3] = (LocalizedText.aJf(), GetKillText(hero), Color.MediumPurple, StatKind.b);
            rows[4] = (LocalizedText.EM(), GetGoldText(hero), Color.BurlyWood, StatKind.C);
            rows[5] = (LocalizedText.BfE(), GetAttackSpeedText(hero), Color.SpringGreen, StatKind.c);
            // Move speed gets a + only for a non-melee hero whose D stat is below 40.
            bool canRaiseSpeed = !hero.IsMeleeClass() && hero.GetStat(StatKind.D) < 40;
            rows[6] = (LocalizedText.aNL(), GetMoveSpeedText(hero), Color.LightSkyBlue, canRaiseSpeed ? StatKind.D : default(StatKind?));
            // This row never gets a + button.
            rows[7] = (LocalizedText.aJN(), GetAttackRateText(hero), Color.Crimson, default(StatKind?));

            // Pulse runs from 0 to 1 on the game clock at 5 rad/s and animates the + glows.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(MainGame.Instance().Elapsed().TotalSeconds * 5d);
            for (int i = 0; i < rows.Length; i++)
            {
                // Rows fill left to right, so i = 5 lands in column 1, row 2.
                int column = i % 2, row = i / 2;
                Rectangle rowRect = new Rectangle(rightX + column * (columnWidth + 20), rowsTop + row * 52, columnWidth, 44);
                // A + appears only when the row has a stat and the hero has points. The value is
                // then padded 44 px from the right to make room for it.
                bool canRaise = rows[i].Item4.HasValue && hero.SkillPoints() > 0;
                DrawStatRow(spriteBatch, rowRect, rows[i].Item1, rows[i].Item2, rows[i].Item3, canRaise ? 44 : 14);
                if (canRaise)
                {
                    Rectangle plus = new Rectangle(rowRect.Right - 30, rowRect.Y + (rowRect.Height - 24) / 2, 24, 24);
                    bool plusHovered = plus.Contains(MouseInput.A().Position);
                    Rectangle plusGlow = plus; plusGlow.Inflate(3, 3);
                    spriteBatch.Draw(pixel, plusGlow, new Color(90, 220, 110) * ((0.15f + 0.3f * pulse) * fade));
                    spriteBatch.Draw(pixel, plus, new Color(60, 160, 80) * ((plusHovered ? 0.85f : 0.45f + 0.2f * pulse) * fade));
                    DrawBorder(spriteBatch, plus, plusHovered ? 2 : 1, new Color(120, 220, 140) * ((0.6f + 0.4f * pulse) * fade));
                    DrawCentered(spriteBatch, LocalizedText.bm(), plus, Color.White, 0.95f);
                    statButtons.Add((plus, rows[i].Item4.Value));
                }
            }

            // Recruit and upgrade buttons stack above the action slot inside the left card, at 176
            // and 128 px from its bottom, with the action slot at 72.
            recruitButton = new Rectangle(card.X + 24, card.Bottom - 176, card.Width - 48, 40);
            bool recruitHovered = recruitButton.Contains(MouseInput.A().Position);
            // The label greys out while Player.ltd is below 100000, but the button stays
            // clickable; TryRecruitHero makes the decision.
            bool canAffordRecruit = MainGame.Instance().Player.ltd >= 100_000;
            Color recruitColor = new Color(200, 120, 60);
            spriteBatch.Draw(pixel, recruitButton, recruitColor * ((recruitHovered ? 0.5f : 0.22f) * fade));
            DrawBorder(spriteBatch, recruitButton, recruitHovered ? 2 : 1, recruitColor * ((recruitHovered ? 1f : 0.65f) * fade));
            DrawCentered(spriteBatch, RecruitLabel, recruitButton, canAffordRecruit ? new Color(255, 210, 160) : Color.Gray, 0.85f);
            // The hint is drawn at the panel bottom only while the button is hovered, and it is
            // cached per tier.
            if (recruitHovered)
            {
                if (recruitHintText == null || recruitHintTier != hero.TierLevel())
                {
                    recruitHintText = LocalizedText.Bfe() + hero.TierLevel() + LocalizedText.BfF();
                    recruitHintTier = hero.TierLevel();
                }
                string hint = recruitHintText;
                Vector2 hintSize = font.MeasureString(hint) * 0.72f;
                spriteBatch.DrawString(font, hint, new Vector2(bounds.X + (bounds.Width - hintSize.X) / 2f, bounds.Bottom - 50),
                    new Color(255, 210, 160) * (0.9f * fade), 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
            }
            // Reset every frame, so the button exists only while the tier is at least 50.
            upgradeButton = Rectangle.Empty;
            if (hero.TierLevel() >= 50)
            {
                upgradeButton = new Rectangle(card.X + 24, card.Bottom - 128, card.Width - 48, 40);
                bool upgradeHovered = upgradeButton.Contains(MouseInput.A().Position);
                bool canAffordUpgrade = MainGame.Instance().Player.ltd >= 5_000;
                Color upgradeColor = new Color(200, 165, 60);
                spriteBatch.Draw(pixel, upgradeButton, upgradeColor * ((upgradeHovered ? 0.5f : 0.25f) * fade));
                DrawBorder(spriteBatch, upgradeButton, upgradeHovered ? 2 : 1, upgradeColor * ((upgradeHovered ? 1f : 0.7f) * fade));
                DrawCentered(spriteBatch, LocalizedText.Bff(), upgradeButton, canAffordUpgrade ? new Color(255, 230, 150) : Color.Gray, 0.85f);
            }

            // Starts 14 px below the 208 px stat grid.
            int abilitiesTop = rowsTop + 208 + 14;
            DrawHeader(spriteBatch, LocalizedText.BEo(), rightX, abilitiesTop, rightWidth);
            // Only class abilities are counted here, not defaults, so the button reads unlocked
            // out of the class total.
            List<HeroAbility> abilities = UnitRoster.GetUnitsByClass(hero.Class());
            int unlocked = 0;
            foreach (HeroAbility ability in abilities)
                if (hero.HasUnlocked(ability.jeg))
                    unlocked++;
            int iconTop = abilitiesTop + 36;
            int iconSize = 76;
            for (int i = 0; i < abilities.Count; i++)
            {
                HeroAbility ability = abilities[i];
                // Icons run in a single row with a 90 px stride, without wrapping.
                Rectangle iconRect = new Rectangle(rightX + i * (iconSize + 14), iconTop, iconSize, iconSize);
                bool owned = hero.HasUnlocked(ability.jeg);
                spriteBatch.Draw(pixel, iconRect, PanelColor * (0.85f * fade));
                DrawBorder(spriteBatch, iconRect, 1, (owned ? classColor : Accent * 0.4f) * fade);
                if (MainGame.Instance().pixelTexture2.bG().TryGetValue(ability.jeg, out Texture2D icon) && icon != null)
                    spriteBatch.Draw(icon, new Rectangle(iconRect.X + 4, iconRect.Y + 4, iconRect.Width - 8, iconRect.Height - 8), Color.White * ((owned ? 1f : 0.28f) * fade));
                // Locked icons are dimmed to 28% and labelled through GetUnlockLabel with B().
                if (!owned)
                {
                    string unlockLabel = GetUnlockLabel(ability.B());
                    Vector2 unlockSize = font.MeasureString(unlockLabel) * 0.7f;
                    spriteBatch.DrawString(font, unlockLabel, new Vector2(iconRect.X + (iconRect.Width - unlockSize.X) / 2f, iconRect.Bottom - unlockSize.Y - 3f), Color.LightGray * fade, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                }
            }

            int buttonsY = iconTop + iconSize + 22;
            // The two buttons share the width with a 16 px gap.
            int buttonWidth = (rightWidth - 16) / 2;
            abilitiesButton = new Rectangle(rightX, buttonsY, buttonWidth, 46);
            bool abilitiesHovered = abilitiesButton.Contains(MouseInput.A().Position);
            spriteBatch.Draw(pixel, abilitiesButton, Color.Lerp(Dark, classColor, abilitiesHovered ? 0.4f : 0.15f) * fade);
            DrawBorder(spriteBatch, abilitiesButton, abilitiesHovered ? 2 : 1, classColor * ((abilitiesHovered ? 1f : 0.6f) * fade));
            // Cached on both counts.
            if (unlockedText == null || unlockedCount != unlocked || unlockedTotal != abilities.Count)
            {
                unlockedText = LocalizedText.BfG() + unlocked + LocalizedText.cp() + abilities.Count + LocalizedText.cd();
                unlockedCount = unlocked;
                unlockedTotal = abilities.Count;
            }
            DrawCentered(spriteBatch, unlockedText, abilitiesButton, Color.White, 0.9f);

            inventoryButton = new Rectangle(rightX + buttonWidth + 16, buttonsY, buttonWidth, 46);
            bool inventoryHovered = inventoryButton.Contains(MouseInput.A().Position);
            spriteBatch.Draw(pixel, inventoryButton, Color.Lerp(Dark, classColor, inventoryHovered ? 0.4f : 0.15f) * fade);
            DrawBorder(spriteBatch, inventoryButton, inventoryHovered ? 2 : 1, classColor * ((inventoryHovered ? 1f : 0.6f) * fade));
            int carried = hero.Allies.Count;
            if (alliesText == null || alliesCount != carried)
            {
                // Cache shared with DrawEndlessPanel, keyed on the carried count.
                alliesText = LocalizedText.Bfg() + carried + LocalizedText.cp() + hero.MaxItemSlots() + LocalizedText.cd();
                alliesCount = carried;
            }
            DrawCentered(spriteBatch, alliesText, inventoryButton, Color.White, 0.9f);

            string footer = LocalizedText.BfH();
            Vector2 footerSize = font.MeasureString(footer) * 0.78f;
            spriteBatch.DrawString(font, footer, new Vector2(bounds.X + (bounds.Width - footerSize.X) / 2f, bounds.Bottom - 28), Highlight * (0.55f * fade), 0, Vector2.Zero, 0.78f, SpriteEffects.None, 0);
        }

        private void DrawAbilities(SpriteBatch spriteBatch, Rectangle bounds, Hero hero)
        {
            // Clears only the lists this view fills and the abilities branch of Update reads; the
            // rank-up and stat lists keep old entries, but this view's branch never reads them.
            unlockButtons.Clear();
            draggableAbilities.Clear();
            hotbarSlots.Clear();
            Color classColor = GetClassColor(hero.Class());
            MouseState mouse = MouseInput.A();
            List<HeroAbility> abilities = UnitRoster.GetUnitsByClass(hero.Class());
            // Class abilities are sorted by B() alone; defaults keep the roster's order.
            abilities.Sort((left, right) => left.B().CompareTo(right.B()));
            List<HeroAbility> defaults = UnitRoster.GetDefaultUnitsByClass(hero.Class());

            // The subtitle is cached on the tier and on the title text, compared ordinally.
            if (subtitleText == null || subtitleTier != hero.TierLevel() || !string.Equals(subtitleTitle, hero.ClassTitle(), StringComparison.Ordinal))
            {
                subtitleText = $"{hero.ClassTitle()}{LocalizedText.Bfh()}{hero.TierLevel()}{LocalizedText.BfI()}";
                subtitleTier = hero.TierLevel();
                subtitleTitle = hero.ClassTitle();
            }
            string subtitle = subtitleText;
            Vector2 subtitleSize = font.MeasureString(subtitle) * 0.85f;
            spriteBatch.DrawString(font, subtitle, new Vector2(bounds.X + (bounds.Width - subtitleSize.X) / 2f, bounds.Y + 92), Color.LightGray * (0.85f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

            // The points shown here are hero.ArmorTier(); DrawAbilityCard compares unlock costs
            // with that same value.
            if (upgradePointsText == null || upgradePointsValue != hero.ArmorTier())
            {
                upgradePointsText = LocalizedText.Bfi() + hero.ArmorTier();
                upgradePointsValue = hero.ArmorTier();
            }
            string points = upgradePointsText;
            Vector2 pointsSize = font.MeasureString(points);
            Color pointsColor = hero.ArmorTier() > 0 ? new Color(60, 160, 80) : new Color(70, 80, 105);
            // Placed near the top right, 76 px in from the panel's right edge, so it stays clear
            // of the close button.
            Rectangle pointsRect = new Rectangle((int)(bounds.Right - pointsSize.X - 76f), bounds.Y + 24, (int)pointsSize.X + 24, (int)pointsSize.Y + 10);
            Rectangle pointsOutline = pointsRect; pointsOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, pointsOutline, pointsColor * (0.7f * fade));
            spriteBatch.Draw(pixel, pointsRect, pointsColor * (0.25f * fade));
            spriteBatch.DrawString(font, points, new Vector2(pointsRect.X + 12, pointsRect.Y + 5), (hero.ArmorTier() > 0 ? Color.LightGreen : Color.LightGray) * fade, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);

            // Two equal columns with 30 px margins and a 24 px gutter; a 1280 px panel gives 598
            // px each. Rows are 64 px tall at a 72 px stride.
            int columnWidth = (bounds.Width - 60 - 24) / 2;
            int leftX = bounds.X + 30, rightX = leftX + columnWidth + 24, listTop = bounds.Y + 124;
            int rowHeight = 64, rowGap = 8;
            DrawHeader(spriteBatch, LocalizedText.BfJ(), leftX, listTop - 26, columnWidth);
            DrawHeader(spriteBatch, LocalizedText.Bfj(), rightX, listTop - 26, columnWidth);
            for (int i = 0; i < abilities.Count; i++)
            {
                Rectangle rowRect = new Rectangle(leftX, listTop + i * (rowHeight + rowGap), columnWidth, rowHeight);
                // Left-column rows are draggable. The defaults in the right column are shown but
                // never enter draggableAbilities.
                DrawAbilityCard(spriteBatch, rowRect, abilities[i], hero, classColor, true);
            }
            for (int i = 0; i < defaults.Count; i++)
            {
                Rectangle rowRect = new Rectangle(rightX, listTop + i * (rowHeight + rowGap), columnWidth, rowHeight);
                DrawAbilityCard(spriteBatch, rowRect, defaults[i], hero, classColor, false);
            }

            int slotSize = 64, slotGap = 14;
            // Four 64 px slots with three 14 px gaps make 298 px, centered in the right column
            // below the defaults.
            int hotbarWidth = 4 * slotSize + 3 * slotGap;
            int hotbarX = rightX + (columnWidth - hotbarWidth) / 2;
            int hotbarY = listTop + defaults.Count * (rowHeight + rowGap) + 46;
            string hotbarLabel = LocalizedText.BfK();
            Vector2 hotbarLabelSize = font.MeasureString(hotbarLabel) * 0.8f;
            spriteBatch.DrawString(font, hotbarLabel, new Vector2(rightX + (columnWidth - hotbarLabelSize.X) / 2f, hotbarY - 24), Highlight * (0.7f * fade), 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            for (int i = 0; i < 4; i++)
            {
                Rectangle slot = new Rectangle(hotbarX + i * (slotSize + slotGap), hotbarY, slotSize, slotSize);
                // Slot order matches hero.Hotbar indices, which Update uses to set or clear a
                // slot.
                hotbarSlots.Add(slot);
                // During a drag, the slot under the cursor is drawn gold as the drop target.
                bool dropTarget = draggedAbility != null && slot.Contains(mouse.Position);
                spriteBatch.Draw(pixel, slot, new Color(11, 16, 30) * (0.9f * fade));
                DrawBorder(spriteBatch, slot, dropTarget ? 2 : 1, (dropTarget ? Color.Gold : classColor) * ((dropTarget ? 1f : 0.55f) * fade));
                string assigned = hero.Hotbar[i];
                if (assigned != null && MainGame.Instance().pixelTexture2.bG().TryGetValue(assigned, out Texture2D icon) && icon != null)
                    spriteBatch.Draw(icon, new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Color.White * fade);
                // Slots are labelled 1 to 4.
                spriteBatch.DrawString(font, GetNumberLabel(i + 1), new Vector2(slot.X + 4, slot.Y + 2), Color.White * (0.7f * fade), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
            }

            // The back rectangle is shared with the inventory view, and each view rewrites it when
            // drawn.
            backButton = new Rectangle(bounds.X + (bounds.Width - 200) / 2, bounds.Bottom - 52, 200, 38);
            bool backHovered = backButton.Contains(mouse.Position);
            spriteBatch.Draw(pixel, backButton, Color.Lerp(Dark, Highlight, backHovered ? 0.4f : 0.15f) * fade);
            DrawBorder(spriteBatch, backButton, backHovered ? 2 : 1, Highlight * ((backHovered ? 1f : 0.6f) * fade));
            DrawCentered(spriteBatch, LocalizedText.Bbn(), backButton, Color.White, 0.85f);
        }

        private void DrawAbilityCard(SpriteBatch spriteBatch, Rectangle bounds, HeroAbility ability, Hero hero, Color classColor, bool draggable)
        {
            MouseState mouse = MouseInput.A();
            // Four states, tested in order: unlocked; level reached with enough points
            // (canUnlock); level reached with too few points; level not reached.
            bool unlocked = hero.HasUnlocked(ability.jeg);
            bool levelReached = hero.TierLevel() >= ability.B();
            int cost = ability.C();
            // Level reached means TierLevel is at least B(), and points mean ArmorTier compared
            // with the cost C(). Example: a cost of 2 with 1 point gives needsPoints.
            bool canUnlock = !unlocked && levelReached && !(hero.ArmorTier() < cost);
            bool needsPoints = !unlocked && levelReached && hero.ArmorTier() < cost;
            // Equipped is only tracked for draggable rows.
            bool equipped = draggable && unlocked && hero.IsInHotbar(ability.jeg);
            bool hovered = bounds.Contains(mouse.Position);
            Color fill = unlocked ? Color.Lerp(PanelColor, classColor, 0.18f) : canUnlock ? Color.Lerp(PanelColor, new Color(60, 160, 80), 0.15f) : PanelColor * 0.7f;
            spriteBatch.Draw(pixel, bounds, fill * fade);
            Color edge = unlocked ? classColor : canUnlock ? new Color(90, 200, 110) : Accent * 0.35f;
            DrawBorder(spriteBatch, bounds, hovered ? 2 : 1, edge * ((hovered ? 1f : 0.6f) * fade));
            int iconSize = bounds.Height - 12;
            Rectangle iconRect = new Rectangle(bounds.X + 6, bounds.Y + 6, iconSize, iconSize);
            spriteBatch.Draw(pixel, iconRect, Dark * (0.6f * fade));
            DrawBorder(spriteBatch, iconRect, 1, edge * (0.7f * fade));
            if (MainGame.Instance().pixelTexture2.bG().TryGetValue(ability.jeg, out Texture2D icon) && icon != null)
                spriteBatch.Draw(icon, iconRect, Color.White * ((unlocked || canUnlock ? 1f : 0.4f) * fade));
            int textX = iconRect.Right + 10;
            spriteBatch.DrawString(font, ability.jeh, new Vector2(textX, bounds.Y + 4), (unlocked ? classColor : Color.White) * fade, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
            UpgradeTooltip tooltip = GetTooltip(ability);
            spriteBatch.DrawString(font, tooltip.Title, new Vector2(textX, bounds.Y + 22), Color.LightGray * (0.75f * fade), 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
            float lineY = bounds.Y + 36;
            foreach (string line in tooltip.DetailLines)
            {
                spriteBatch.DrawString(font, line, new Vector2(textX, lineY), Color.LightGray * (0.7f * fade), 0, Vector2.Zero, 0.58f, SpriteEffects.None, 0);
                // Detail lines advance by the font's line spacing at the same 0.58 scale they are
                // drawn with.
                lineY += font.LineSpacing * 0.58f;
            }
            // The badge is right-aligned and vertically centered in the row.
            Rectangle badge = new Rectangle(bounds.Right - 96, bounds.Y + (bounds.Height - 22) / 2, 88, 22);
            if (unlocked)
            {
                Color badgeColor = equipped ? Color.Gold : new Color(90, 200, 110);
                spriteBatch.Draw(pixel, badge, badgeColor * (0.22f * fade));
                DrawBorder(spriteBatch, badge, 1, badgeColor * (0.75f * fade));
                // Three labels: equipped, draggable but not equipped, or not draggable.
                DrawCentered(spriteBatch, equipped ? LocalizedText.Bfl() : draggable ? LocalizedText.BfL() : LocalizedText.Bfk(), badge, equipped ? Color.Gold : Color.LightGreen, 0.78f);
                // Only unlocked draggable rows can start a drag, and the whole row is the grab
                // area.
                if (draggable)
                    draggableAbilities.Add((bounds, ability));
            }
            else if (canUnlock)
            {
                bool badgeHovered = badge.Contains(mouse.Position);
                spriteBatch.Draw(pixel, badge, new Color(60, 160, 80) * ((badgeHovered ? 0.6f : 0.35f) * fade));
                DrawBorder(spriteBatch, badge, badgeHovered ? 2 : 1, new Color(120, 220, 140) * fade);
                // A cost of exactly 1 uses a fixed label; any other cost has the number inserted.
                string label = cost != 1 ? LocalizedText.BfM() + cost + LocalizedText.cd() : LocalizedText.Bfm();
                DrawCentered(spriteBatch, label, badge, Color.White, 0.78f);
                // Only this badge is clickable; the needs-points and level-locked badges register
                // nothing.
                unlockButtons.Add((badge, ability));
            }
            else if (needsPoints)
            {
                spriteBatch.Draw(pixel, badge, new Color(120, 90, 30) * (0.35f * fade));
                DrawBorder(spriteBatch, badge, 1, new Color(200, 160, 70) * (0.7f * fade));
                DrawCentered(spriteBatch, LocalizedText.BfN() + cost + LocalizedText.Bfn(), badge, new Color(240, 210, 130), 0.78f);
            }
            else
            {
                spriteBatch.Draw(pixel, badge, new Color(60, 30, 30) * (0.4f * fade));
                DrawBorder(spriteBatch, badge, 1, new Color(120, 60, 55) * (0.6f * fade));
                DrawCentered(spriteBatch, LocalizedText.BfO(), badge, new Color(220, 130, 120), 0.78f);
            }
        }

        /// <summary>Endless-mode layout: header strip, stat and ability panels, hotbar and shop buttons.</summary>
        private void DrawEndlessPanel(SpriteBatch spriteBatch, Rectangle bounds, Hero hero)
        {
            // Clears every hit list this layout fills, plus abilityRows for the tooltip.
            // abilitiesButton is emptied because this layout has no such button.
            unlockButtons.Clear();
            rankUpButtons.Clear();
            draggableAbilities.Clear();
            hotbarSlots.Clear();
            statButtons.Clear();
            abilityRows.Clear();
            abilitiesButton = Rectangle.Empty;
            Color classColor = GetClassColor(hero.Class());
            MouseState mouse = MouseInput.A();
            // Pulse runs from 0 to 1 on the local clock at 4 rad/s.
            float pulse = 0.5f + 0.5f * (float)Math.Sin(elapsedTime * 4d);
            // Background layers come first: profile backdrop, spark border, then the top band.
            DrawProfileBackdrop(spriteBatch, bounds);
            DrawSparkBorder(spriteBatch, bounds, classColor, elapsedTime, fade);
            CardPainter.A(spriteBatch, pixel, new Rectangle(bounds.X + 8, bounds.Y + 6, bounds.Width - 16, 74), classColor, elapsedTime, 0, 12, 0.55f * fade);
            int margin = 24;
            int gutter = 24;
            Rectangle header = new Rectangle(bounds.X + margin, bounds.Y + 90, bounds.Width - margin * 2, 56);
            CardPainter.A(spriteBatch, pixel, header, Color.Lerp(PanelColor, classColor, 0.16f), PanelColor, 0.86f * fade);
            DrawBorder(spriteBatch, header, 1, classColor * (0.45f * fade));
            Texture2D portrait = GetClassTexture(hero.Class());
            Rectangle portraitRect = new Rectangle(header.X + 8, header.Y + 6, 44, 44);
            Rectangle portraitGlow = portraitRect; portraitGlow.Inflate(4, 4);
            spriteBatch.Draw(pixel, portraitGlow, classColor * ((0.18f + 0.12f * pulse) * fade));
            DrawBorder(spriteBatch, portraitGlow, 1, classColor * (0.8f * fade));
            if (portrait != null)
                spriteBatch.Draw(portrait, portraitRect, Color.White * fade);
            int textX = portraitRect.Right + 14;
            spriteBatch.DrawString(font, hero.ClassTitle(), new Vector2(textX, header.Y + 6) + Vector2.One, Color.Black * (0.6f * fade), 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, hero.ClassTitle(), new Vector2(textX, header.Y + 6), classColor * fade, 0, Vector2.Zero, 1f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, GetClassRole(hero.Class()), new Vector2(textX, header.Y + 32), Color.LightGray * (0.75f * fade), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);

            if (tierText == null || tierValue != hero.TierLevel())
            {
                tierText = LocalizedText.BfB() + hero.TierLevel();
                tierValue = hero.TierLevel();
            }
            string levelText = hero.TierLevel() >= Hero.GetBuffCap() ? LocalizedText.Bfa() : tierText;
            Vector2 levelSize = font.MeasureString(levelText) * 1.05f;
            // The level text sits 330 px into the header, and the 330 px bar starts 18 px after
            // the text.
            int levelX = header.X + 330;
            spriteBatch.DrawString(font, levelText, new Vector2(levelX, header.Y + (header.Height - levelSize.Y) / 2f), new Color(255, 225, 140) * fade, 0, Vector2.Zero, 1.05f, SpriteEffects.None, 0);
            Rectangle bar = new Rectangle(levelX + (int)levelSize.X + 18, header.Y + (header.Height - 16) / 2, 330, 16);
            spriteBatch.Draw(pixel, bar, Dark * (0.8f * fade));
            float progress = hero.TierLevel() >= Hero.GetBuffCap() ? 1f : (float)hero.WeaponTier() / hero.TierStat();
            spriteBatch.Draw(pixel, new Rectangle(bar.X, bar.Y, (int)(bar.Width * progress), bar.Height), new Color(255, 205, 90) * fade);
            int shineWidth = 26;
            // A 26 px highlight sweeps across the bar and back, drawn only while it lies wholly
            // inside the filled part.
            int shineX = bar.X + (int)((bar.Width - shineWidth) * (0.5f + 0.5f * MathF.Sin(elapsedTime * 1.6f)));
            if (shineX + shineWidth < bar.X + bar.Width * progress)
                spriteBatch.Draw(pixel, new Rectangle(shineX, bar.Y, shineWidth, bar.Height), Color.White * (0.1f * fade));
            DrawBorder(spriteBatch, bar, 1, new Color(255, 225, 140) * (0.5f * fade));
            // Progress text appears only below the cap; at the cap the full bar has no label.
            if (hero.TierLevel() < Hero.GetBuffCap())
            {
                int target = hero.TierStat();
                if (progressText == null || progressCurrent != hero.WeaponTier() || progressTarget != target)
                {
                    progressText = $"{hero.WeaponTier()}{LocalizedText.Dn()}{target}{LocalizedText.jR()}";
                    progressCurrent = hero.WeaponTier();
                    progressTarget = target;
                }
                Vector2 progressSize = font.MeasureString(progressText) * 0.62f;
                spriteBatch.DrawString(font, progressText, new Vector2(bar.X + (bar.Width - progressSize.X) / 2f, bar.Y + (bar.Height - progressSize.Y) / 2f), Color.White * fade, 0, Vector2.Zero, 0.62f, SpriteEffects.None, 0);
            }

            bool dead = hero.IsDead();
            // This layout draws no deploy button, so the field is emptied here.
            deployButton = Rectangle.Empty;
            // Items on the header's right side are placed right to left, and rightEdge moves left
            // past each one.
            int rightEdge = header.Right - 10;
            if (dead)
            {
                // Example: a dead hero's message spans header.Right - 188 to header.Right - 8,
                // leaving rightEdge at header.Right - 198 for the status pill.
                Rectangle fallenRect = new Rectangle(header.Right - 188, header.Y + 8, 180, 40);
                DrawCentered(spriteBatch, LocalizedText.Bfc(), fallenRect, new Color(255, 150, 140), 0.78f);
                rightEdge = fallenRect.X - 10;
            }
            if (dead)
            {
                string status = LocalizedText.cn();
                Color statusColor = new Color(120, 40, 35);
                Vector2 statusSize = font.MeasureString(status) * 0.72f;
                Rectangle statusRect = new Rectangle(rightEdge - (int)statusSize.X - 24, header.Y + (header.Height - (int)statusSize.Y - 8) / 2, (int)statusSize.X + 24, (int)statusSize.Y + 8);
                Rectangle statusOutline = statusRect; statusOutline.Inflate(1, 1);
                spriteBatch.Draw(pixel, statusOutline, statusColor * (0.7f * fade));
                spriteBatch.Draw(pixel, statusRect, statusColor * (0.25f * fade));
                spriteBatch.DrawString(font, status, new Vector2(statusRect.X + 12, statusRect.Y + 4), new Color(255, 120, 110) * fade, 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
                rightEdge = statusRect.X - 10;
            }
            // Reset every frame, so the tooltip check sees Empty whenever the world is not ready.
            corruptionBadge = Rectangle.Empty;
            if (MainGame.Instance().IsWorldReady())
            {
                int corruption = MainGame.Instance().Corruption;
                if (corruptionText == null || corruptionValue != corruption)
                {
                    corruptionText = LocalizedText.Bfo() + corruption + LocalizedText.DQ();
                    corruptionValue = corruption;
                }
                Vector2 corruptionSize = font.MeasureString(corruptionText) * 0.78f;
                // The icon is at most 40 px and at most the header height minus 8.
                int iconSize = Math.Min(header.Height - 8, 40);
                // Badge width is icon + 8 + text + 22, so it hugs its content; its height covers
                // the taller of the icon and the text.
                int badgeWidth = iconSize + 8 + (int)corruptionSize.X + 22;
                int badgeHeight = Math.Max(iconSize + 4, (int)corruptionSize.Y + 10);
                Rectangle badge = new Rectangle(rightEdge - badgeWidth, header.Y + (header.Height - badgeHeight) / 2, badgeWidth, badgeHeight);
                corruptionBadge = badge;
                Color badgeColor = corruption > 0 ? new Color(215, 70, 230) : new Color(130, 120, 160);
                Rectangle badgeOutline = badge; badgeOutline.Inflate(1, 1);
                spriteBatch.Draw(pixel, badgeOutline, badgeColor * (0.7f * fade));
                spriteBatch.Draw(pixel, badge, new Color(40, 10, 48) * (0.9f * fade));
                // pixelTexture2 may be null here; the icon is then simply skipped.
                Texture2D icon = MainGame.Instance().pixelTexture2?.B(LocalizedText.BCv());
                Rectangle iconRect = new Rectangle(badge.X + 6, badge.Y + (badge.Height - iconSize) / 2, iconSize, iconSize);
                if (icon != null)
                {
                    // Glow speed grows with corruption by 0.06 rad/s per point; at zero the icon
                    // is a steady 55%.
                    float glow = 0.82f + 0.18f * MathF.Sin(elapsedTime * (2f + corruption * 0.06f));
                    spriteBatch.Draw(icon, iconRect, Color.White * ((corruption > 0 ? glow : 0.55f) * fade));
                }
                spriteBatch.DrawString(font, corruptionText, new Vector2(iconRect.Right + 8, badge.Y + (badge.Height - corruptionSize.Y) / 2f), (corruption > 0 ? new Color(240, 150, 255) : new Color(190, 180, 210)) * fade, 0, Vector2.Zero, 0.78f, SpriteEffects.None, 0);
            }

            int buttonsY = bounds.Bottom - 62;
            // Bottom row widths: 280 + 20 + 250 = 550 px, or 820 px with the upgrade button,
            // centered in the panel.
            const int buttonHeight = 40, inventoryWidth = 280, recruitWidth = 250, upgradeWidth = 250, buttonGap = 20;
            // Upgrade appears from tier 50, the same threshold as in the overview layout.
            bool showUpgrade = hero.TierLevel() >= 50;
            int buttonsWidth = inventoryWidth + buttonGap + recruitWidth + (showUpgrade ? buttonGap + upgradeWidth : 0);
            int buttonsX = bounds.X + (bounds.Width - buttonsWidth) / 2;
            inventoryButton = new Rectangle(buttonsX, buttonsY, inventoryWidth, buttonHeight);
            bool inventoryHovered = inventoryButton.Contains(mouse.Position);
            spriteBatch.Draw(pixel, inventoryButton, Color.Lerp(Dark, classColor, inventoryHovered ? 0.4f : 0.15f) * fade);
            DrawBorder(spriteBatch, inventoryButton, inventoryHovered ? 2 : 1, classColor * ((inventoryHovered ? 1f : 0.6f) * fade));
            int carried = hero.Allies.Count;
            if (alliesText == null || alliesCount != carried)
            {
                alliesText = LocalizedText.Bfg() + carried + LocalizedText.cp() + hero.MaxItemSlots() + LocalizedText.cd();
                alliesCount = carried;
            }
            DrawCentered(spriteBatch, alliesText, inventoryButton, Color.White, 0.88f);
            recruitButton = new Rectangle(buttonsX + inventoryWidth + buttonGap, buttonsY, recruitWidth, buttonHeight);
            bool recruitHovered = recruitButton.Contains(mouse.Position);
            Color recruitColor = new Color(200, 120, 60);
            spriteBatch.Draw(pixel, recruitButton, recruitColor * ((recruitHovered ? 0.5f : 0.2f) * fade));
            DrawBorder(spriteBatch, recruitButton, recruitHovered ? 2 : 1, recruitColor * ((recruitHovered ? 1f : 0.6f) * fade));
            // The label color reflects the 100000 threshold only; whether the button acts is
            // decided by TryRecruitHero.
            DrawCentered(spriteBatch, RecruitLabel, recruitButton, MainGame.Instance().Player.ltd >= 100_000 ? new Color(255, 210, 160) : Color.Gray, 0.78f);
            upgradeButton = Rectangle.Empty;
            if (showUpgrade)
            {
                upgradeButton = new Rectangle(buttonsX + inventoryWidth + buttonGap + recruitWidth + buttonGap, buttonsY, upgradeWidth, buttonHeight);
                bool upgradeHovered = upgradeButton.Contains(mouse.Position);
                Color upgradeColor = new Color(200, 165, 60);
                spriteBatch.Draw(pixel, upgradeButton, upgradeColor * ((upgradeHovered ? 0.5f : 0.22f) * fade));
                DrawBorder(spriteBatch, upgradeButton, upgradeHovered ? 2 : 1, upgradeColor * ((upgradeHovered ? 1f : 0.65f) * fade));
                DrawCentered(spriteBatch, LocalizedText.Bff(), upgradeButton, MainGame.Instance().Player.ltd >= 5_000 ? new Color(255, 230, 150) : Color.Gray, 0.78f);
            }

            // Panels fill from 16 px below the header to 14 px above the button row.
            int panelsTop = header.Bottom + 16, panelsHeight = buttonsY - 14 - panelsTop;
            // The stats panel takes 40% of the inner width: a 1280 px panel gives (1280 - 48 - 24)
            // * 0.4 = 483 px, leaving 725 px for the ability panel.
            int leftWidth = (int)((bounds.Width - margin * 2 - gutter) * 0.4f);
            Rectangle statsPanel = new Rectangle(bounds.X + margin, panelsTop, leftWidth, panelsHeight);
            Rectangle abilityPanel = new Rectangle(statsPanel.Right + gutter, panelsTop, bounds.Right - margin - (statsPanel.Right + gutter), panelsHeight);
            CardPainter.A(spriteBatch, pixel, statsPanel, Color.Lerp(PanelColor, classColor, 0.08f), PanelColor, 0.78f * fade);
            DrawBorder(spriteBatch, statsPanel, 1, classColor * (0.35f * fade));
            DrawHeader(spriteBatch, LocalizedText.BfP(), statsPanel.X + 16, statsPanel.Y + 12, statsPanel.Width - 32);
            if (skillPointsText == null || skillPointsValue != hero.SkillPoints())
            {
                skillPointsText = LocalizedText.BfD() + hero.SkillPoints();
                skillPointsValue = hero.SkillPoints();
            }
            bool hasSkillPoints = hero.SkillPoints() > 0;
            Color skillColor = hasSkillPoints ? new Color(60, 160, 80) : new Color(70, 80, 105);
            Vector2 skillSize = font.MeasureString(skillPointsText) * 0.85f;
            Rectangle skillRect = new Rectangle(statsPanel.X + 16, statsPanel.Y + 42, (int)skillSize.X + 24, (int)skillSize.Y + 10);
            Rectangle skillOutline = skillRect; skillOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, skillOutline, skillColor * ((hasSkillPoints ? 0.55f + 0.35f * pulse : 0.5f) * fade));
            spriteBatch.Draw(pixel, skillRect, skillColor * (0.25f * fade));
            spriteBatch.DrawString(font, skillPointsText, new Vector2(skillRect.X + 12, skillRect.Y + 5), (hasSkillPoints ? Color.LightGreen : Color.LightGray) * fade, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

            int rowsTop = skillRect.Bottom + 14;
            // Two columns 16 px apart with a 56 px row stride.
            int columnWidth = (statsPanel.Width - 32 - 16) / 2;
            (string, string, Color, StatKind?)[] rows = statRows;
            // Same rows and + rules as the overview; statRows is the shared buffer and is
            // rewritten before use.
            rows[0] = (LocalizedText.aBG(), GetExperienceText(hero), Color.OrangeRed, StatKind.a);
            rows[1] = (LocalizedText.Fj(), GetHealthText(hero), Color.GreenYellow, StatKind.A);
            rows[2] = (LocalizedText.ahv(), GetArmorText(hero), Color.HotPink, !MainGame.Instance().IsEndlessMode() ? StatKind.B : default(StatKind?));
            rows[3] = (LocalizedText.aJf(), GetKillText(hero), Color.MediumPurple, StatKind.b);
            rows[4] = (LocalizedText.EM(), GetGoldText(hero), Color.BurlyWood, StatKind.C);
            rows[5] = (LocalizedText.BfE(), GetAttackSpeedText(hero), Color.SpringGreen, StatKind.c);
            bool canRaiseSpeed = !hero.IsMeleeClass() && hero.GetStat(StatKind.D) < 40;
            rows[6] = (LocalizedText.aNL(), GetMoveSpeedText(hero), Color.LightSkyBlue, canRaiseSpeed ? StatKind.D : default(StatKind?));
            rows[7] = (LocalizedText.aJN(), GetAttackRateText(hero), Color.Crimson, default(StatKind?));
            for (int i = 0; i < rows.Length; i++)
            {
                int column = i % 2, row = i / 2;
                Rectangle rowRect = new Rectangle(statsPanel.X + 16 + column * (columnWidth + 16), rowsTop + row * 56, columnWidth, 46);
                bool canRaise = rows[i].Item4.HasValue && hero.SkillPoints() > 0;
                DrawStatRow(spriteBatch, rowRect, rows[i].Item1, rows[i].Item2, rows[i].Item3, canRaise ? 44 : 14);
                if (canRaise)
                {
                    Rectangle plus = new Rectangle(rowRect.Right - 30, rowRect.Y + (rowRect.Height - 24) / 2, 24, 24);
                    bool plusHovered = plus.Contains(mouse.Position);
                    Rectangle plusGlow = plus; plusGlow.Inflate(3, 3);
                    spriteBatch.Draw(pixel, plusGlow, new Color(90, 220, 110) * ((0.15f + 0.3f * pulse) * fade));
                    spriteBatch.Draw(pixel, plus, new Color(60, 160, 80) * ((plusHovered ? 0.85f : 0.45f + 0.2f * pulse) * fade));
                    DrawBorder(spriteBatch, plus, plusHovered ? 2 : 1, new Color(120, 220, 140) * ((0.6f + 0.4f * pulse) * fade));
                    DrawCentered(spriteBatch, LocalizedText.bm(), plus, Color.White, 0.95f);
                    statButtons.Add((plus, rows[i].Item4.Value));
                }
            }
            // A ninth, read-only cell follows the eight rows; index 8 lands in column 0, row 4.
            int extraIndex = rows.Length;
            Rectangle extraRect = new Rectangle(statsPanel.X + 16 + extraIndex % 2 * (columnWidth + 16), rowsTop + extraIndex / 2 * 56, columnWidth, 46);
            // CooldownTimer2 is shown scaled by 100 between a fixed prefix and a suffix, and never
            // gets a + button.
            DrawStatRow(spriteBatch, extraRect, LocalizedText.Bfp(), LocalizedText.bm() + (hero.CooldownTimer2() * 100f).ToString(LocalizedText.Dp()) + LocalizedText.DQ(), Color.MediumOrchid, 14);

            CardPainter.A(spriteBatch, pixel, abilityPanel, Color.Lerp(PanelColor, classColor, 0.08f), PanelColor, 0.78f * fade);
            DrawBorder(spriteBatch, abilityPanel, 1, classColor * (0.35f * fade));
            DrawHeader(spriteBatch, LocalizedText.BfQ(), abilityPanel.X + 16, abilityPanel.Y + 12, abilityPanel.Width - 32);
            // The profile may be null; its tag is drawn only when it exists and mpj is not empty.
            ItemDefinition profile = ProfileStore.A();
            if (upgradePointsText == null || upgradePointsValue != hero.ArmorTier())
            {
                upgradePointsText = LocalizedText.Bfi() + hero.ArmorTier();
                upgradePointsValue = hero.ArmorTier();
            }
            bool hasUpgradePoints = hero.ArmorTier() > 0;
            Color upgradePointsColor = hasUpgradePoints ? new Color(60, 160, 80) : new Color(70, 80, 105);
            Vector2 upgradePointsSize = font.MeasureString(upgradePointsText) * 0.8f;
            Rectangle upgradePointsRect = new Rectangle(abilityPanel.X + 16, abilityPanel.Y + 40, (int)upgradePointsSize.X + 20, (int)upgradePointsSize.Y + 8);
            Rectangle upgradePointsOutline = upgradePointsRect; upgradePointsOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, upgradePointsOutline, upgradePointsColor * ((hasUpgradePoints ? 0.55f + 0.35f * pulse : 0.5f) * fade));
            spriteBatch.Draw(pixel, upgradePointsRect, upgradePointsColor * (0.25f * fade));
            spriteBatch.DrawString(font, upgradePointsText, new Vector2(upgradePointsRect.X + 10, upgradePointsRect.Y + 4), (hasUpgradePoints ? Color.LightGreen : Color.LightGray) * fade, 0, Vector2.Zero, 0.8f, SpriteEffects.None, 0);
            // The hint text depends on whether any points remain.
            string pointsHint = hasUpgradePoints ? LocalizedText.BfR() : LocalizedText.Bfq();
            spriteBatch.DrawString(font, pointsHint, new Vector2(upgradePointsRect.Right + 12, abilityPanel.Y + 46), Highlight * (0.75f * fade), 0, Vector2.Zero, 0.62f, SpriteEffects.None, 0);
            if (profile != null && !string.IsNullOrEmpty(profile.mpj))
            {
                // The tag joins mnu and mpj with a fixed string and takes its colors from the
                // profile's mnv and mnw.
                string tag = profile.mnu + LocalizedText.q() + profile.mpj;
                Vector2 tagSize = font.MeasureString(tag) * 0.66f;
                Rectangle tagRect = new Rectangle(abilityPanel.Right - 16 - (int)tagSize.X - 20, abilityPanel.Y + 40, (int)tagSize.X + 20, (int)tagSize.Y + 10);
                Rectangle tagGlow = tagRect; tagGlow.Inflate(2, 2);
                spriteBatch.Draw(pixel, tagGlow, profile.mnv * ((0.25f + 0.2f * pulse) * fade));
                spriteBatch.Draw(pixel, tagRect, Color.Lerp(profile.mnw, Color.Black, 0.3f) * (0.9f * fade));
                DrawBorder(spriteBatch, tagRect, 1, profile.mnv * (0.85f * fade));
                spriteBatch.DrawString(font, tag, new Vector2(tagRect.X + 10, tagRect.Y + 5), Color.Lerp(profile.mnv, Color.White, 0.4f) * fade, 0, Vector2.Zero, 0.66f, SpriteEffects.None, 0);
            }
            // The same cached list that GetNextUnlockLevel walks, so both see one ordering.
            List<HeroAbility> abilities = GetSortedAbilities(hero.Class());
            int slotSize = 54, slotGap = 12;
            // The hotbar is anchored to the panel bottom. The list takes the space from 72 px
            // below the panel top to 36 px above the hotbar, and is at least one row high.
            int hotbarY = abilityPanel.Bottom - 12 - slotSize;
            int listTop = abilityPanel.Y + 72;
            int listBottom = hotbarY - 36;
            int rowGap = 6, rowHeight = 44;
            abilityListArea = new Rectangle(abilityPanel.X + 16, listTop, abilityPanel.Width - 32, Math.Max(rowHeight, listBottom - listTop));
            // Rows per screen are (height + 6) / 50, at least 1; a 300 px area fits 6.
            int visibleRows = Math.Max(1, (abilityListArea.Height + rowGap) / (rowHeight + rowGap));
            abilityCount = abilities.Count;
            visibleAbilityRows = visibleRows;
            int maxScroll = Math.Max(0, abilities.Count - visibleRows);
            // Clamped again here because the list length or the area can change between frames.
            abilityScroll = Math.Clamp(abilityScroll, 0, maxScroll);
            bool scrollable = maxScroll > 0;
            // Rows narrow by 16 px when a scrollbar is needed.
            int rowWidth = abilityListArea.Width - (scrollable ? 16 : 0);
            // Draws up to visibleRows rows from abilityScroll, stopping early at the list end;
            // only these rows enter abilityRows and the button lists.
            for (int i = 0; i < visibleRows && abilityScroll + i < abilities.Count; i++)
            {
                // Rows without jeq are passed as draggable.
                HeroAbility ability = abilities[abilityScroll + i];
                DrawAbilityRow(spriteBatch,
                    new Rectangle(abilityListArea.X, listTop + i * (rowHeight + rowGap), rowWidth, rowHeight),
                    ability, hero, classColor, pulse, !ability.jeq);
            }
            if (scrollable)
            {
                // The track spans the visible rows, and the thumb is proportional with a minimum
                // of 18 px. Example: 10 abilities with 6 visible give a 294 px track and a 176 px
                // thumb; scroll 2 of 4 puts the thumb (294 - 176) * 2 / 4 = 59 px down. maxScroll
                // is above 0 inside this branch, so the division is defined.
                Rectangle track = new Rectangle(abilityListArea.Right - 10, listTop, 8, visibleRows * (rowHeight + rowGap) - rowGap);
                spriteBatch.Draw(pixel, track, Dark * (0.5f * fade));
                DrawBorder(spriteBatch, track, 1, classColor * (0.35f * fade));
                int thumbHeight = Math.Max(18, track.Height * visibleRows / abilities.Count);
                int thumbY = track.Y + (track.Height - thumbHeight) * abilityScroll / maxScroll;
                spriteBatch.Draw(pixel, new Rectangle(track.X + 1, thumbY, track.Width - 2, thumbHeight), classColor * (0.8f * fade));
                bool listHovered = abilityListArea.Contains(mouse.Position);
                // The counts of rows hidden above and below are shown under the track.
                if (abilityScroll > 0)
                    spriteBatch.DrawString(font, LocalizedText.Bfr() + abilityScroll + LocalizedText.BfS(), new Vector2(abilityListArea.X, track.Bottom + 4), classColor * ((listHovered ? 0.9f : 0.6f) * fade), 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                if (abilityScroll < maxScroll)
                    spriteBatch.DrawString(font, LocalizedText.Bfs() + (maxScroll - abilityScroll) + LocalizedText.BfT(), new Vector2(abilityListArea.Right - 150, track.Bottom + 4), classColor * ((listHovered ? 0.9f : 0.6f) * fade), 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
            }

            int hotbarWidth = 4 * slotSize + 3 * slotGap;
            int hotbarX = abilityPanel.X + (abilityPanel.Width - hotbarWidth) / 2;
            string hotbarLabel = LocalizedText.Bft();
            Vector2 hotbarLabelSize = font.MeasureString(hotbarLabel) * 0.72f;
            spriteBatch.DrawString(font, hotbarLabel, new Vector2(abilityPanel.X + (abilityPanel.Width - hotbarLabelSize.X) / 2f, hotbarY - 22),
                Highlight * (0.7f * fade), 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
            for (int i = 0; i < 4; i++)
            {
                Rectangle slot = new Rectangle(hotbarX + i * (slotSize + slotGap), hotbarY, slotSize, slotSize);
                hotbarSlots.Add(slot);
                bool dropTarget = draggedAbility != null && slot.Contains(mouse.Position);
                // The fourth slot always gets a gold halo and border.
                bool pinned = i == 3;
                Color pinnedColor = new Color(255, 205, 90);
                if (pinned)
                {
                    Rectangle pinnedGlow = slot; pinnedGlow.Inflate(3, 3);
                    spriteBatch.Draw(pixel, pinnedGlow, pinnedColor * ((0.18f + 0.12f * pulse) * fade));
                }
                spriteBatch.Draw(pixel, slot, new Color(11, 16, 30) * (0.9f * fade));
                // During a drag every slot border pulses to show it can take a drop, and the slot
                // under the cursor turns gold.
                DrawBorder(spriteBatch, slot, dropTarget ? 2 : 1, (dropTarget ? Color.Gold : (pinned ? pinnedColor : classColor)) * ((dropTarget ? 1f : 0.55f + (draggedAbility != null ? 0.35f * pulse : 0)) * fade));
                string assigned = hero.Hotbar[i];
                if (assigned != null && MainGame.Instance().pixelTexture2.bG().TryGetValue(assigned, out Texture2D icon) && icon != null)
                    spriteBatch.Draw(icon, new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Color.White * fade);
                spriteBatch.DrawString(font, GetNumberLabel(i + 1), new Vector2(slot.X + 4, slot.Y + 1), Color.White * (0.7f * fade), 0, Vector2.Zero, 0.65f, SpriteEffects.None, 0);
            }

            // Tooltips are drawn last so they cover the rows and badges.
            DrawAbilityTooltip(spriteBatch, mouse, hero);
            DrawCorruptionTooltip(spriteBatch, mouse);
        }

        private void DrawCorruptionTooltip(SpriteBatch spriteBatch, MouseState mouse)
        {
            // Shown only while the badge from this frame's layout contains the mouse.
            if (corruptionBadge.IsEmpty || !corruptionBadge.Contains(mouse.Position)) return;

            int corruption = MainGame.Instance().Corruption;
            int step = 5;
            // Eight lines: four built from the current corruption and three from the fixed numbers
            // 5 and 50, with lines[4] a fixed string.
            string[] lines = new string[8];
            lines[0] = LocalizedText.BfU() + corruption + LocalizedText.DQ();
            lines[1] = LocalizedText.Bfu() + corruption + LocalizedText.BfV();
            lines[2] = LocalizedText.Bfv() + corruption + LocalizedText.iz();
            lines[3] = LocalizedText.BfW() + corruption + LocalizedText.Bfw();
            lines[4] = LocalizedText.t();
            lines[5] = LocalizedText.BfX() + step + LocalizedText.Bfx();
            lines[6] = LocalizedText.BfY() + step + LocalizedText.Bfy();
            lines[7] = LocalizedText.BfZ() + 50 + LocalizedText.iz();
            // The box fits the widest line at the 0.78 drawing scale, plus 24 px of padding.
            float width = 0f;
            foreach (string line in lines)
                width = Math.Max(width, font.MeasureString(line).X * 0.78f);
            float lineHeight = font.LineSpacing * 0.78f + 2f;
            Rectangle box = new Rectangle(0, corruptionBadge.Bottom + 8, (int)width + 24, (int)(lineHeight * lines.Length) + 18);
            // The box hangs below the badge, right-aligned to it, but never closer than 8 px to
            // the screen's left edge.
            box.X = Math.Max(8, corruptionBadge.Right - box.Width);
            Color edge = new Color(215, 70, 230);
            Rectangle outline = box; outline.Inflate(1, 1);
            spriteBatch.Draw(pixel, outline, edge * (0.8f * fade));
            spriteBatch.Draw(pixel, box, new Color(18, 8, 24) * (0.97f * fade));
            float y = box.Y + 9;
            for (int i = 0; i < lines.Length; i++)
            {
                // Colors by line: the first purple, the next three red, the rest lavender.
                Color color = i == 0 ? new Color(240, 150, 255) : i <= 3 ? new Color(255, 150, 150) : new Color(200, 190, 230);
                // Zero-length lines are not drawn but still use up a line of height.
                if (lines[i].Length > 0)
                    spriteBatch.DrawString(font, lines[i], new Vector2(box.X + 12, y), color * fade, 0, Vector2.Zero, 0.78f, SpriteEffects.None, 0);
                y += lineHeight;
            }
        }

        private void DrawAbilityRow(SpriteBatch spriteBatch, Rectangle bounds, HeroAbility ability, Hero hero, Color classColor, float pulse, bool draggable)
        {
            MouseState mouse = MouseInput.A();
            bool unlocked = hero.HasUnlocked(ability.jeg);
            bool equipped = draggable && unlocked && hero.IsInHotbar(ability.jeg);
            bool hovered = bounds.Contains(mouse.Position);
            // Marks the locked row whose B() equals the lowest locked level above the hero's,
            // which gets a pulsing gold highlight.
            bool isNext = !unlocked && ability.B() == GetNextUnlockLevel(hero);
            // Every drawn row is recorded for the hover tooltip, locked or not.
            abilityRows.Add((bounds, ability));
            Color fill = unlocked ? Color.Lerp(PanelColor, classColor, hovered ? 0.26f : 0.18f) : isNext ? Color.Lerp(PanelColor, new Color(255, 205, 90), hovered ? 0.18f : 0.1f) : PanelColor * 0.7f;
            spriteBatch.Draw(pixel, bounds, fill * fade);
            Color edge = unlocked ? classColor : isNext ? new Color(255, 205, 90) * (0.6f + 0.3f * pulse) : Accent * 0.35f;
            DrawBorder(spriteBatch, bounds, hovered ? 2 : 1, edge * ((hovered ? 1f : 0.6f) * fade));
            int iconSize = bounds.Height - 10;
            Rectangle iconRect = new Rectangle(bounds.X + 5, bounds.Y + 5, iconSize, iconSize);
            spriteBatch.Draw(pixel, iconRect, Dark * (0.6f * fade));
            DrawBorder(spriteBatch, iconRect, 1, edge * (0.7f * fade));
            if (MainGame.Instance().pixelTexture2.bG().TryGetValue(ability.jeg, out Texture2D icon) && icon != null)
                spriteBatch.Draw(icon, iconRect, Color.White * ((unlocked ? 1f : 0.4f) * fade));
            int textX = iconRect.Right + 8;
            spriteBatch.DrawString(font, ability.jeh, new Vector2(textX, bounds.Y + 5), (unlocked ? classColor : Color.White) * fade, 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, GetTooltip(ability).Title, new Vector2(textX, bounds.Y + 25), Color.LightGray * (0.7f * fade), 0, Vector2.Zero, 0.55f, SpriteEffects.None, 0);
            Rectangle badge = new Rectangle(bounds.Right - 82, bounds.Y + (bounds.Height - 20) / 2, 76, 20);
            if (unlocked)
            {
                // Unlocked rows that are not draggable use the class color for the badge.
                Color badgeColor = equipped ? Color.Gold : draggable ? new Color(90, 200, 110) : classColor;
                spriteBatch.Draw(pixel, badge, badgeColor * (0.22f * fade));
                DrawBorder(spriteBatch, badge, 1, badgeColor * (0.75f * fade));
                DrawCentered(spriteBatch, equipped ? LocalizedText.Bfl() : draggable ? LocalizedText.BfL() : LocalizedText.Bfz(), badge, equipped ? Color.Gold : draggable ? Color.LightGreen : Color.Lerp(classColor, Color.White, 0.4f), 0.68f);
                if (draggable)
                    draggableAbilities.Add((bounds, ability));
                // Ranks run from 0 to 10; at 10 neither a + nor a cost is shown.
                int rank = hero.GetAbilityRank(ability.jeg);
                bool maxed = rank >= 10;
                // The next rank's cost comes from HeroAbility.A, so rank 3 asks for A(4). The + is
                // live when ArmorTier covers the cost.
                int rankCost = maxed ? 0 : HeroAbility.A(rank + 1);
                bool canRankUp = !maxed && !(hero.ArmorTier() < rankCost);
                // The + sits 34 px left of the badge, with the rank label just left of it. Both
                // lie inside the row rectangle, which is why Update checks rankUpButtons before
                // starting a drag.
                Rectangle plus = new Rectangle(badge.X - 34, bounds.Y + (bounds.Height - 24) / 2, 24, 24);
                string rankText = GetRankLabel(rank);
                Vector2 rankSize = font.MeasureString(rankText) * 0.62f;
                Color rankColor = maxed ? Color.Gold : rank > 0 ? Color.Lerp(classColor, Color.White, 0.5f) : Color.LightGray * 0.8f;
                spriteBatch.DrawString(font, rankText, new Vector2(plus.X - 8 - rankSize.X, bounds.Y + (bounds.Height - rankSize.Y) / 2f), rankColor * fade, 0, Vector2.Zero, 0.62f, SpriteEffects.None, 0);
                if (!maxed)
                {
                    bool plusHovered = plus.Contains(mouse.Position);
                    if (canRankUp)
                    {
                        Color glow = new Color(110, 240, 130);
                        float beat = 0.5f + 0.5f * MathF.Sin(elapsedTime * 5f);
                        for (int ring = 3; ring >= 1; ring--)
                        {
                            Rectangle halo = plus;
                            halo.Inflate(ring * 3 + (int)(2f * beat), ring * 3 + (int)(2f * beat));
                            spriteBatch.Draw(pixel, halo, glow * ((0.1f + 0.12f * beat) * fade));
                        }
                        spriteBatch.Draw(pixel, plus, new Color(60, 170, 85) * ((plusHovered ? 0.95f : 0.65f + 0.3f * beat) * fade));
                        DrawBorder(spriteBatch, plus, plusHovered ? 2 : 1, Color.Lerp(glow, Color.White, plusHovered ? 0.8f : 0.35f + 0.35f * beat) * fade);
                        spriteBatch.Draw(pixel, new Rectangle(plus.X + 2, plus.Y + 2, plus.Width - 4, 2), Color.White * ((0.25f + 0.25f * beat) * fade));
                        DrawCentered(spriteBatch, LocalizedText.bm(), plus, Color.White, 1.05f);
                        // Registered only when affordable, then the method returns because nothing
                        // else remains to draw for this row.
                        rankUpButtons.Add((plus, ability));
                        return;
                    }
                    // When not affordable, a grey box shows the cost number instead and registers
                    // no button.
                    spriteBatch.Draw(pixel, plus, new Color(40, 50, 70) * (0.6f * fade));
                    DrawBorder(spriteBatch, plus, 1, Accent * (0.35f * fade));
                    DrawCentered(spriteBatch, GetNumberLabel(rankCost), plus, Color.Gray, 0.7f);
                }
            }
            else
            {
                // Locked rows show the level they need; the next-unlock row is gold and the others
                // red.
                Color labelColor = isNext ? new Color(255, 205, 90) : new Color(220, 130, 120);
                spriteBatch.Draw(pixel, badge, (isNext ? new Color(90, 70, 25) : new Color(60, 30, 30)) * (0.4f * fade));
                DrawBorder(spriteBatch, badge, 1, labelColor * ((isNext ? 0.5f + 0.4f * pulse : 0.6f) * fade));
                DrawCentered(spriteBatch, GetRequiredLevelLabel(ability.B()), badge, labelColor, 0.64f);
            }
        }

        private static string GetRequiredLevelLabel(int level)
        {
            // Same lazy per-level cache as GetUnlockLabel, with a different prefix and its own
            // dictionary.
            if (!RequiredLevelLabels.TryGetValue(level, out string label))
                RequiredLevelLabels[level] = label = LocalizedText.BfB() + level;
            return label;
        }

        private static string[] BuildRankLabels()
        {
            string[] labels = new string[11];
            // Indices 0 to 9 read as i out of 10; index 10 gets a separate fixed label.
            for (int i = 0; i <= 10; i++)
                labels[i] = i < 10 ? LocalizedText.BGA() + i + LocalizedText.cp() + 10 : LocalizedText.BGa();
            return labels;
        }

        /// <summary>
        /// Ranks out of range are clamped: -2 reads the 0 label and 12 reads the 10 label.
        /// </summary>
        private static string GetRankLabel(int rank) => RankLabels[Math.Clamp(rank, 0, 10)];

        /// <summary>Lowest required level above the hero's among the abilities not yet unlocked.</summary>
        private int GetNextUnlockLevel(Hero hero)
        {
            // Stays int.MaxValue when no locked ability lies above the current level, so no row is
            // marked. Locked abilities at or below the current level are not candidates.
            int next = int.MaxValue;
            foreach (HeroAbility ability in GetSortedAbilities(hero.Class()))
                if (!hero.HasUnlocked(ability.jeg) && ability.B() > hero.TierLevel() && ability.B() < next)
                    next = ability.B();
            return next;
        }

        /// <summary>Starfield and animated profile sprite behind the endless panel.</summary>
        private void DrawProfileBackdrop(SpriteBatch spriteBatch, Rectangle bounds)
        {
            ItemDefinition profile = ProfileStore.A();
            // Without a profile the backdrop is skipped entirely, leaving only the panel fill.
            if (profile == null) return;

            // The area starts below the 82 px title band.
            Rectangle area = new Rectangle(bounds.X + 2, bounds.Y + 82, bounds.Width - 4, bounds.Height - 84);
            CardPainter.A(spriteBatch, pixel, area, Color.Lerp(Background, profile.mnw, 0.7f), Color.Lerp(Background, profile.mnw, 0.25f), 0.95f * fade);
            // Ninety stars are placed from a hash of their index, so they keep fixed positions
            // across frames and only drift and twinkle move them.
            for (int i = 0; i < 90; i++)
            {
                // The index is multiplied by a large constant and truncated to 32 bits; separate
                // bit ranges then feed each property.
                uint hash = (uint)(i * 2654435761L);
                // x comes from bits 8 to 23 and y from bits 24 to 31, both scaled to 0..1.
                float x = (hash >> 8 & 65535u) / 65535f;
                float y = (hash >> 24 & 255u) / 255f;
                // Horizontal speed is 0.006 to 0.018 area widths per second, taken from the low
                // byte; drift wraps around at the right edge.
                float speed = 0.006f + 0.012f * ((hash & 255u) / 255f);
                float drift = (x + elapsedTime * speed) % 1f;
                float twinkle = 0.35f + 0.65f * (0.5f + 0.5f * MathF.Sin(elapsedTime * (1.5f + (hash & 7u) * 0.4f) + i));
                // Size is 2 when bits 8 and 9 are both clear (mask 768), otherwise 1. The star is
                // tinted toward the profile color when bits 12 and 13 are clear (mask 12288).
                int size = (hash & 768u) == 0u ? 2 : 1;
                Color color = (hash & 12288u) == 0u ? Color.Lerp(profile.mnv, Color.White, 0.5f) : Color.White;
                spriteBatch.Draw(pixel, new Rectangle(area.X + (int)(drift * area.Width), area.Y + (int)(y * area.Height), size, size), color * (0.35f * twinkle * fade));
            }
            Texture2D[] sheets = MainGame.Instance().pixelTexture2.ct();
            // The sheet is chosen with (int)profile.A as an index, after null and range checks; if
            // none is found, nothing more is drawn.
            Texture2D sheet = sheets != null && (int)profile.A >= 0 && (int)profile.A < sheets.Length ? sheets[(int)profile.A] : null;
            if (sheet == null) return;

            // The sprite's edge is the area height minus 40, clamped to 200..640 px.
            int spriteSize = Math.Clamp(area.Height - 40, 200, 640);
            Vector2 center = new Vector2(bounds.Center.X, area.Y + area.Height / 2f);
            float breath = 0.5f + 0.5f * MathF.Sin(elapsedTime * 0.9f);
            // Four faint concentric squares, largest first, breathing slowly around the sprite's
            // center.
            for (int ring = 4; ring >= 1; ring--)
            {
                int radius = (int)(spriteSize * (0.52f + 0.07f * ring + 0.02f * breath));
                spriteBatch.Draw(pixel, new Rectangle((int)center.X - radius, (int)center.Y - radius, radius * 2, radius * 2), profile.mnv * (0.025f * fade));
            }
            (int frameSize, int frameCount) = Atlas.cH(sheet);
            // Frames advance at 18 per second, looping over frameCount. They sit in rows of 10, so
            // frame 23 is column 3, row 2.
            int frame = (int)(elapsedTime * 18f) % frameCount;
            Rectangle source = new Rectangle(frame % 10 * frameSize, frame / 10 * frameSize, frameSize, frameSize);
            // The batch is ended and restarted with point sampling for the sprite, then restarted
            // again with default states and the UI matrix. Draw must therefore run inside a begun
            // batch, and any other settings the caller chose do not survive past this call.
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, MainGame.GetUiMatrix());
            spriteBatch.Draw(sheet, center, source, Color.White * (0.55f * fade), 0f, new Vector2(frameSize / 2f), (float)spriteSize / frameSize, SpriteEffects.None, 0f);
            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, MainGame.GetUiMatrix());
        }

        /// <summary>Tooltip for the ability row under the cursor: description, rank, bonus and next rank cost.</summary>
        private void DrawAbilityTooltip(SpriteBatch spriteBatch, MouseState mouse, Hero hero)
        {
            // Only the first row under the mouse gets a tooltip; the method returns after drawing
            // it.
            foreach ((Rectangle row, HeroAbility ability) in abilityRows)
            {
                if (!row.Contains(mouse.Position)) continue;
                UpgradeTooltip tooltip = GetTooltip(ability);
                bool unlocked = hero.HasUnlocked(ability.jeg);
                // Locked rows show the level they need, taken from B().
                string lockedText = unlocked ? null : LocalizedText.BGB() + ability.B();
                string rankText = null, effectText = null, bonusText = null, costText = null;
                if (unlocked)
                {
                    int rank = hero.GetAbilityRank(ability.jeg);
                    rankText = GetRankLabel(rank);
                    effectText = ability.a();
                    if (rank > 0)
                    {
                        // For jeq abilities the bonus is 100% plus 10% per rank, so rank 3 gives
                        // 130.
                        if (ability.jeq)
                            bonusText = LocalizedText.BGb() + ((1f + 0.1f * rank) * 100f).ToString(LocalizedText.Dr()) + LocalizedText.BGC();
                        else
                        {
                            // Otherwise each value of the HeroAbility that a(rank) returns is
                            // shown as a percentage of the base value: jen always, and jeo and jep
                            // only when their base is above zero. A base jen of 20 with a ranked
                            // 26 gives 130, and Math.Max keeps that division off zero.
                            HeroAbility ranked = ability.a(rank);
                            bonusText = LocalizedText.BGb() + (ranked.jen / Math.Max(0.0001f, ability.jen) * 100f).ToString(LocalizedText.Dr()) + LocalizedText.RV()
                                + (ability.jeo > 0f ? LocalizedText.r() + (ranked.jeo / ability.jeo * 100f).ToString(LocalizedText.Dr()) + LocalizedText.Rv() : LocalizedText.t())
                                + (ability.jep > 0f ? LocalizedText.r() + (ranked.jep / ability.jep * 100f).ToString(LocalizedText.Dr()) + LocalizedText.RW() : LocalizedText.t())
                                + LocalizedText.r() + ranked.jel.ToString(LocalizedText.Dp()) + LocalizedText.BFN();
                            // When the base jen is not positive, one label fragment in the built
                            // text is swapped for another.
                            if (ability.jen <= 0f)
                                bonusText = bonusText.Replace(LocalizedText.BGc(), LocalizedText.BGb());
                        }
                    }
                    // The next rank's cost is listed until rank 10, with one of two endings chosen
                    // by whether that cost exceeds 1.
                    if (rank < 10)
                        costText = LocalizedText.BGD() + HeroAbility.A(rank + 1) + LocalizedText.BGd() + (HeroAbility.A(rank + 1) > 1 ? LocalizedText.IZ() : LocalizedText.t());
                }
                ItemDefinition profile = ProfileStore.A();
                // Profile lines are appended only for abilities without jeq, and only when the
                // profile has lines.
                bool showProfile = profile != null && !ability.jeq && profile.mpk.Length != 0;
                string profileTitle = showProfile ? (profile.mnu + LocalizedText.alt() + profile.mpj) : null;

                // Width is the widest line at the scale it will be drawn with.
                float width = font.MeasureString(ability.jeh).X * 0.85f;
                width = Math.Max(width, font.MeasureString(tooltip.Title).X * 0.7f);
                foreach (string line in tooltip.DetailLines)
                    width = Math.Max(width, font.MeasureString(line).X * 0.72f);
                if (lockedText != null) width = Math.Max(width, font.MeasureString(lockedText).X * 0.7f);
                int extraLines = 0;
                if (rankText != null) { width = Math.Max(width, font.MeasureString(rankText + LocalizedText.Ct() + effectText).X * 0.68f); extraLines++; }
                if (bonusText != null) { width = Math.Max(width, font.MeasureString(bonusText).X * 0.68f); extraLines++; }
                if (costText != null) { width = Math.Max(width, font.MeasureString(costText).X * 0.68f); extraLines++; }
                if (showProfile)
                {
                    width = Math.Max(width, font.MeasureString(profileTitle).X * 0.7f);
                    foreach (string line in profile.mpk)
                        width = Math.Max(width, font.MeasureString(line).X * 0.72f);
                }
                int boxWidth = (int)width + 28;

                // The height mirrors the draw steps below: 54 for name and title, the detail
                // lines, 26 for the lock line, 14 of padding, 10 plus 19 per extra line, and the
                // profile block. Change both together when adjusting spacing.
                int boxHeight = 54 + tooltip.DetailLines.Length * (int)(font.LineSpacing * 0.72f)
                    + (lockedText != null ? 26 : 0) + 14 + (extraLines > 0 ? 10 + extraLines * 19 : 0) + (showProfile ? 44 + profile.mpk.Length * (int)(font.LineSpacing * 0.72f) + 6 : 0);

                Viewport viewport = MainGame.GetViewport();
                // Placed 22 px right of and below the cursor, then pushed back so it ends at least
                // 8 px inside the viewport.
                int boxX = Math.Min(mouse.Position.X + 22, viewport.Width - boxWidth - 8), boxY = Math.Min(mouse.Position.Y + 22, viewport.Height - boxHeight - 8);
                Rectangle box = new Rectangle(boxX, boxY, boxWidth, boxHeight);

                Color classColor = GetClassColor(hero.Class());
                Rectangle glow = box; glow.Inflate(3, 3);
                spriteBatch.Draw(pixel, glow, classColor * (0.35f * fade));
                spriteBatch.Draw(pixel, box, new Color(10, 14, 26) * (0.97f * fade));
                DrawBorder(spriteBatch, box, 1, classColor * (0.8f * fade));
                float y = box.Y + 10;
                spriteBatch.DrawString(font, ability.jeh, new Vector2(box.X + 14, y), classColor * fade, 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
                y += 24;
                spriteBatch.DrawString(font, tooltip.Title, new Vector2(box.X + 14, y), Color.LightGray * (0.75f * fade), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                y += 20;
                foreach (string line in tooltip.DetailLines)
                {
                    spriteBatch.DrawString(font, line, new Vector2(box.X + 14, y), Color.LightGray * (0.9f * fade), 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
                    y += font.LineSpacing * 0.72f;
                }
                if (lockedText != null)
                {
                    y += 4;
                    spriteBatch.DrawString(font, lockedText, new Vector2(box.X + 14, y), new Color(255, 215, 130) * (0.95f * fade), 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    y += 22;
                }
                if (extraLines > 0)
                {
                    y += 6;
                    spriteBatch.Draw(pixel, new Rectangle(box.X + 12, (int)y, box.Width - 24, 1), classColor * (0.4f * fade)); y += 4;

                    Color rankColor = new Color(170, 215, 255);
                    // The rank line is drawn whenever extra lines exist. Extra lines exist only
                    // for unlocked rows, which always set rankText.
                    spriteBatch.DrawString(font, rankText + LocalizedText.Ct() + effectText, new Vector2(box.X + 14, y), rankColor * fade, 0, Vector2.Zero, 0.68f, SpriteEffects.None, 0);
                    y += 19;
                    if (bonusText != null)
                    {
                        spriteBatch.DrawString(font, bonusText, new Vector2(box.X + 14, y), Color.Lerp(classColor, Color.White, 0.5f) * fade, 0, Vector2.Zero, 0.68f, SpriteEffects.None, 0);
                        y += 19;
                    }
                    if (costText != null)
                    {
                        spriteBatch.DrawString(font, costText, new Vector2(box.X + 14, y), new Color(140, 235, 160) * (0.95f * fade), 0, Vector2.Zero, 0.68f, SpriteEffects.None, 0);
                        y += 19;
                    }
                }
                if (showProfile)
                {
                    y += 10;
                    spriteBatch.Draw(pixel, new Rectangle(box.X + 12, (int)y, box.Width - 24, 1), profile.mnv * (0.5f * fade));
                    y += 10;
                    spriteBatch.DrawString(font, profileTitle, new Vector2(box.X + 14, y), Color.Lerp(profile.mnv, Color.White, 0.3f) * fade, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    y += 24;
                    foreach (string line in profile.mpk)
                    {
                        spriteBatch.DrawString(font, line, new Vector2(box.X + 14, y), Color.Lerp(profile.mnv, Color.White, 0.55f) * (0.92f * fade), 0, Vector2.Zero, 0.72f, SpriteEffects.None, 0);
                        y += font.LineSpacing * 0.72f;
                    }
                }
                return;
            }
        }

        /// <summary>Sparks running along the panel edge plus short flickering arcs.</summary>
        private void DrawSparkBorder(SpriteBatch spriteBatch, Rectangle bounds, Color color, float clock, float alpha)
        {
            // Two sparks half a lap apart run clockwise at 220 px per second. Each has a 14-dot
            // tail with dots 16 px apart, fading with the square of the distance from the head.
            float perimeter = 2f * (bounds.Width + bounds.Height);
            for (int pass = 0; pass < 2; pass++)
            {
                float head = (clock * 220f / perimeter + pass * 0.5f) % 1f;
                for (int i = 0; i < 14; i++)
                {
                    // Adding 1 before the second modulo keeps positions behind the start within
                    // 0..1, since % keeps the sign of a negative value.
                    float position = ((head - i * 16f / perimeter) % 1f + 1f) % 1f;
                    Vector2 point = PointOnPerimeter(bounds, position);
                    float falloff = 1f - i / 14f;
                    // The head dot is 5 px; tail dots are 4, 3 and then 2 px as i grows (4 - i/5,
                    // at least 2).
                    int size = i == 0 ? 5 : Math.Max(2, 4 - i / 5);
                    Color sparkColor = i == 0 ? Color.White : Color.Lerp(color, Color.White, 0.25f);
                    spriteBatch.Draw(pixel, new Rectangle((int)point.X - size / 2, (int)point.Y - size / 2, size, size), sparkColor * (falloff * falloff * 0.85f * alpha));
                }
            }

            // Three arcs, each living 1.1 s and offset by 0.37 of a cycle. Brightness follows sin
            // squared over the cycle, and drawing is skipped near the cycle ends.
            for (int arc = 0; arc < 3; arc++)
            {
                float cycle = clock / 1.1f + arc * 0.37f;
                int cycleIndex = (int)cycle;
                float life = MathF.Sin((cycle - cycleIndex) * MathF.PI);
                life *= life;
                if (life < 0.05f) continue;
                // The seed changes every cycle, so each arc appears in a new place: its start
                // comes from bits 4 to 13 and its length is 90 to 217 px.
                int seed = Hash(arc * 131 + cycleIndex * 7919 + 17);
                float start = ((seed >> 4) & 1023) / 1023f, length = (90f + ((seed >> 14) & 127)) / perimeter;
                float flicker = 0.75f + 0.25f * MathF.Sin(clock * 43f + arc * 9f);
                Vector2 previous = default;
                // Nineteen points make 18 segments. Each point is pushed inward by a two-sine
                // jitter of up to 9 px, tapered to zero at both ends of the arc.
                for (int step = 0; step <= 18; step++)
                {
                    float along = step / 18f;
                    Vector2 point = PointOnPerimeter(bounds, (start + length * along) % 1f);
                    float envelope = MathF.Sin(along * MathF.PI);
                    float jitter = MathF.Sin(along * 21f + seed + clock * 14f) * 6f + MathF.Sin(along * 47f - seed * 0.7f + clock * 23f) * 3f;
                    Vector2 current = point + InwardNormal(bounds, point) * (jitter * envelope * life);
                    if (step > 0)
                        DrawGlowLine(spriteBatch, previous, current, color, life * flicker * alpha);
                    previous = current;
                }
            }
        }

        private static int Hash(int value)
        {
            // Shift-xor mixing with shifts 13, 17 and 5. The right shift on int is arithmetic and
            // can leave the value negative, so the sign bit is masked off.
            value ^= value << 13; value ^= value >> 17; value ^= value << 5;
            return value & int.MaxValue;
        }

        private static Vector2 PointOnPerimeter(Rectangle bounds, float position)
        {
            // Position 0..1 maps clockwise from the top-left corner: top edge, right edge, bottom
            // edge (right to left), left edge (bottom to top). Example: a 100x50 rectangle at 0.5
            // gives distance 150, which lands on the bottom-right corner.
            float perimeter = 2f * (bounds.Width + bounds.Height);
            float distance = position * perimeter;
            if (distance < bounds.Width) return new Vector2(bounds.X + distance, bounds.Y);
            distance -= bounds.Width;
            if (distance < bounds.Height) return new Vector2(bounds.Right, bounds.Y + distance);
            distance -= bounds.Height;
            if (distance < bounds.Width) return new Vector2(bounds.Right - distance, bounds.Bottom);
            distance -= bounds.Width;
            return new Vector2(bounds.X, bounds.Bottom - distance);
        }

        private static Vector2 InwardNormal(Rectangle bounds, Vector2 point)
        {
            float left = point.X - bounds.X, right = bounds.Right - point.X, top = point.Y - bounds.Y, bottom = bounds.Bottom - point.Y;
            float nearest = Math.Min(Math.Min(left, right), Math.Min(top, bottom));
            // A point nearest the left edge gets a normal pointing right, and so on; ties resolve
            // in the order left, right, top, bottom.
            if (nearest == left) return new Vector2(1f, 0f);
            if (nearest == right) return new Vector2(-1f, 0f);
            if (nearest == top) return new Vector2(0f, 1f);
            return new Vector2(0f, -1f);
        }

        private void DrawGlowLine(SpriteBatch spriteBatch, Vector2 from, Vector2 to, Color color, float alpha)
        {
            Vector2 delta = to - from;
            float length = delta.Length();
            // Segments shorter than 0.4 px are skipped.
            if (length < 0.4f) return;
            float angle = MathF.Atan2(delta.Y, delta.X);
            // Three stacked quads, stretched from the 1 px texture and rotated to the segment: 5
            // px faint, 2 px brighter and 1 px near white. The origin (0, 0.5) centers each quad
            // across the line.
            spriteBatch.Draw(pixel, from, null, color * (0.16f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 5f), SpriteEffects.None, 0);
            spriteBatch.Draw(pixel, from, null, color * (0.55f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 2f), SpriteEffects.None, 0);
            spriteBatch.Draw(pixel, from, null, Color.Lerp(color, Color.White, 0.75f) * (0.85f * alpha), angle, new Vector2(0f, 0.5f), new Vector2(length, 1f), SpriteEffects.None, 0);
        }

        private void DrawInventory(SpriteBatch spriteBatch, Rectangle bounds, Hero hero)
        {
            // Both slot lists are rebuilt here and read by the next Update, by GetItemAt and by
            // the item tooltip.
            stashSlots.Clear();
            allySlots.Clear();
            GetClassColor(hero.Class());
            MouseState mouse = MouseInput.A();
            _ = MainGame.Instance().pixelTexture2;

            string subtitle = LocalizedText.BGE();
            Vector2 subtitleSize = font.MeasureString(subtitle) * 0.85f;
            spriteBatch.DrawString(font, subtitle, new Vector2(bounds.X + (bounds.Width - subtitleSize.X) / 2f, bounds.Y + 92), Color.LightGray * (0.85f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

            int columnWidth = (bounds.Width - 60 - 24) / 2;
            int leftX = bounds.X + 30, rightX = leftX + columnWidth + 24, top = bounds.Y + 140;
            DrawHeader(spriteBatch, LocalizedText.BGe(), leftX, top - 26, columnWidth);
            // Stash slots per row are (column width + 10) / 74, at least 1; 598 px gives 8.
            int slotSize = 64, slotGap = 10, perRow = Math.Max(1, (columnWidth + slotGap) / (slotSize + slotGap));
            List<global::Gameplay.Ui.Item> stash = MainGame.Instance().Player.g();
            for (int i = 0; i < stash.Count; i++)
            {
                int column = i % perRow, row = i / perRow;
                Rectangle slot = new Rectangle(leftX + column * (slotSize + slotGap), top + row * (slotSize + slotGap), slotSize, slotSize);
                // Slots that would reach within 60 px of the panel bottom are neither drawn nor
                // clickable, and the loop stops at the first one.
                if (slot.Bottom > bounds.Bottom - 60) break;
                bool hovered = slot.Contains(mouse.Position);
                // Stash entries that are not f.Item still draw their icon, but they get no rarity
                // color and no hit slot.
                global::f.Item item = stash[i] as global::f.Item;
                spriteBatch.Draw(pixel, slot, PanelColor * (0.9f * fade));
                Color rarityColor = item != null ? GetRarityColor(item.C()) : Accent * 0.5f;
                DrawBorder(spriteBatch, slot, hovered ? 2 : 1, (hovered ? Color.Lerp(rarityColor, Color.White, 0.45f) : rarityColor * 0.85f) * fade);
                Texture2D icon = stash[i]?.A();
                if (icon != null)
                    spriteBatch.Draw(icon, new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Color.White * fade);
                if (item != null) stashSlots.Add((slot, item, i));
            }
            if (stash.Count == 0)
                spriteBatch.DrawString(font, LocalizedText.BGF(), new Vector2(leftX, top), Color.Gray * (0.7f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);

            int carried = hero.Allies.Count;
            if (inventoryHeaderText == null || inventoryHeaderCount != carried)
            {
                inventoryHeaderText = LocalizedText.BEP() + carried + LocalizedText.cp() + hero.MaxItemSlots() + LocalizedText.cd();
                inventoryHeaderCount = carried;
            }
            DrawHeader(spriteBatch, inventoryHeaderText, rightX, top - 26, columnWidth);
            int carriedPerRow = 3;
            // Draws every slot up to MaxItemSlots, three per row. Only filled slots enter
            // allySlots, in the order of hero.Allies, so each drawn allySlots[i] matches
            // Allies[i].
            for (int i = 0; i < hero.MaxItemSlots(); i++)
            {
                int column = i % carriedPerRow, row = i / carriedPerRow;
                Rectangle slot = new Rectangle(rightX + column * (slotSize + slotGap), top + row * (slotSize + slotGap), slotSize, slotSize);
                bool hovered = slot.Contains(mouse.Position);
                spriteBatch.Draw(pixel, slot, PanelColor * (0.9f * fade));
                global::f.Item slotItem = i < hero.Allies.Count ? hero.Allies[i] : null;
                Color rarityColor = slotItem != null ? GetRarityColor(slotItem.C()) : Accent * 0.5f;
                DrawBorder(spriteBatch, slot, hovered ? 2 : 1, (hovered ? Color.Lerp(rarityColor, Color.White, 0.45f) : rarityColor * 0.85f) * fade);
                if (i < hero.Allies.Count)
                {
                    global::f.Item item = hero.Allies[i];
                    if (item.A() != null)
                        spriteBatch.Draw(item.A(), new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Color.White * fade);
                    // Items whose J() is true get a small gold marker in the corner.
                    if (item.J())
                        spriteBatch.DrawString(font, LocalizedText.Ds(), new Vector2(slot.X + 4, slot.Y + 2), Color.Gold * fade, 0, Vector2.Zero, 0.7f, SpriteEffects.None, 0);
                    allySlots.Add((slot, item));
                }
            }
            // Ceiling division: 8 slots give (8 + 2) / 3 = 3 rows, and the stats block starts
            // below them.
            int carriedRows = (hero.MaxItemSlots() + carriedPerRow - 1) / carriedPerRow;
            int statsHeaderY = top + carriedRows * (slotSize + slotGap) + 16;
            DrawHeader(spriteBatch, LocalizedText.BGf(), rightX, statsHeaderY, columnWidth);

            int statsTop = statsHeaderY + 32;
            int statWidth = (columnWidth - 16) / 2;
            (string, string, Color)[] rows = inventoryStatRows;
            rows[0] = (LocalizedText.aBG(), GetExperienceText(hero), Color.OrangeRed);
            rows[1] = (LocalizedText.Fj(), GetMaxHealthText(hero), Color.GreenYellow);
            rows[2] = (LocalizedText.BFM(), GetArmorText(hero), Color.HotPink);
            rows[3] = (LocalizedText.EM(), GetGoldText(hero), Color.BurlyWood);
            rows[4] = (LocalizedText.aJN(), GetAttackRateText(hero), Color.Crimson);
            rows[5] = (LocalizedText.zY(), GetLuckText(hero), Color.LightSkyBlue);
            for (int i = 0; i < rows.Length; i++)
            {
                int column = i % 2, row = i / 2;
                Rectangle rowRect = new Rectangle(rightX + column * (statWidth + 16), statsTop + row * 42, statWidth, 34);
                // The first row that would reach within 58 px of the panel bottom ends the loop,
                // so it and the rows after it are not drawn.
                if (rowRect.Bottom > bounds.Bottom - 58) break;
                DrawStatRow(spriteBatch, rowRect, rows[i].Item1, rows[i].Item2, rows[i].Item3);
            }

            backButton = new Rectangle(bounds.X + (bounds.Width - 200) / 2, bounds.Bottom - 52, 200, 38);
            bool backHovered = backButton.Contains(mouse.Position);
            spriteBatch.Draw(pixel, backButton, Color.Lerp(Dark, Highlight, backHovered ? 0.4f : 0.15f) * fade);
            DrawBorder(spriteBatch, backButton, backHovered ? 2 : 1, Highlight * ((backHovered ? 1f : 0.6f) * fade));
            DrawCentered(spriteBatch, LocalizedText.Bbn(), backButton, Color.White);

            // The tooltip is drawn after the grids so it covers them.
            DrawItemTooltip(spriteBatch, mouse, hero);
        }

        private void DrawItemTooltip(SpriteBatch spriteBatch, MouseState mouse, Hero hero)
        {
            // Ally slots are checked first. Hovering one draws the single-item view through the
            // CameraController renderer, or nothing when that is null.
            foreach ((Rectangle slot, global::f.Item item) in allySlots)
            {
                if (!slot.Contains(mouse.Position)) continue;
                SlotRenderer renderer = MainGame.Instance().CameraController;
                if (renderer == null) return;
                renderer.A(spriteBatch, slot, item, fade);
                return;
            }
            foreach ((Rectangle slot, global::f.Item item, _) in stashSlots)
            {
                if (!slot.Contains(mouse.Position)) continue;
                List<global::f.Item> carried = hero.Allies;
                if (carried.Count == 0)
                {
                    SlotRenderer renderer = MainGame.Instance().CameraController;
                    if (renderer == null) return;
                    renderer.A(spriteBatch, slot, item, fade);
                    return;
                }
                // Wraps compareIndex into 0..count-1 for either sign: -1 with 3 carried gives 2,
                // and 4 gives 1. The wrapped value is stored back, so the wheel continues from it.
                compareIndex = ((compareIndex % carried.Count) + carried.Count) % carried.Count;
                global::f.Item compared = carried[compareIndex];
                // The highlight needs the matching rectangle from allySlots, which follows Allies
                // by index.
                if (compareIndex < allySlots.Count)
                {
                    Rectangle highlight = allySlots[compareIndex].Item1; highlight.Inflate(4, 4);
                    DrawBorder(spriteBatch, highlight, 2, Color.Gold * fade);
                }
                // The comparison itself is drawn by the Synchronizer when one exists.
                MainGame.Instance().Synchronizer?.A(spriteBatch, item, compared, mouse.Position);
                // The position line appears only with at least two carried items, cached on both
                // the index and the count.
                if (carried.Count > 1)
                {
                    if (compareText == null || compareIndexValue != compareIndex || compareCountValue != carried.Count)
                    {
                        compareText = LocalizedText.BGG() + (compareIndex + 1) + LocalizedText.cp() + carried.Count + LocalizedText.BGg();
                        compareIndexValue = compareIndex;
                        compareCountValue = carried.Count;
                    }
                    float scale = 0.75f;
                    Vector2 compareSize = font.MeasureString(compareText) * scale;
                    Rectangle panel = GetPanelBounds();
                    spriteBatch.DrawString(font, compareText, new Vector2(panel.X + (panel.Width - compareSize.X) / 2f, panel.Bottom - 76),
                        Color.Gold * (0.85f * fade), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                }
                return;
            }
        }

        /// <summary>
        /// Unlisted rarities fall back to white, the same as common.
        /// </summary>
        private static Color GetRarityColor(rarity itemRarity) => itemRarity switch
        {
            rarity.COMMON => Color.White,
            rarity.RARE => Color.DeepSkyBlue,
            rarity.MYTHIC => Color.MediumPurple,
            rarity.LEGENDARY => Color.Orange,
            rarity.GODLY => Color.Crimson,
            rarity.CURSED => Color.DarkOrchid,
            _ => Color.White,
        };

        /// <summary>Label centered inside a rectangle.</summary>
        private void DrawCentered(SpriteBatch spriteBatch, string text, Rectangle area, Color color, float scale = 0.85f)
        {
            // Centers using the measured size at the given scale; all button labels go through
            // here.
            Vector2 size = font.MeasureString(text) * scale;
            spriteBatch.DrawString(font, text, new Vector2(area.X + (area.Width - size.X) / 2f, area.Y + (area.Height - size.Y) / 2f),
                color * fade, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        private void DrawHeader(SpriteBatch spriteBatch, string text, int x, int y, int width)
        {
            spriteBatch.DrawString(font, text, new Vector2(x, y), Highlight * fade, 0, Vector2.Zero,
                1.05f, SpriteEffects.None, 0);
            Vector2 size = font.MeasureString(text) * 1.05f;
            // The rule fills the rest of the given width, starting 12 px after the text at its
            // vertical middle.
            spriteBatch.Draw(pixel, new Rectangle(x + (int)size.X + 12, y + (int)(size.Y / 2f), width - (int)size.X - 12, 1),
                Accent * (0.4f * fade));
        }

        private void DrawStatRow(SpriteBatch spriteBatch, Rectangle bounds, string label, string value, Color color, int rightPadding = 14)
        {
            // Layers: a one-pixel outline, the panel fill, then a 4 px strip of the row color on
            // the left edge.
            Rectangle outline = bounds; outline.Inflate(1, 1);
            spriteBatch.Draw(pixel, outline, color * (0.35f * fade));
            spriteBatch.Draw(pixel, bounds, PanelColor * fade);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 4, bounds.Height), color * (0.8f * fade));

            float labelWidth = font.MeasureString(label).X * 0.85f;
            spriteBatch.DrawString(font, label, new Vector2(bounds.X + 14, bounds.Y + (bounds.Height - font.LineSpacing * 0.85f) / 2f),
                Color.LightGray * (0.85f * fade), 0, Vector2.Zero, 0.85f, SpriteEffects.None, 0);
            Vector2 valueSize = font.MeasureString(value);
            // The value shrinks to fit the space beside the label, never below 0.7 scale. Example:
            // a 300 px row with a 100 px label and padding 14 leaves 162 px free, so a 200 px
            // value draws at 0.81.
            float available = bounds.Width - 14 - labelWidth - 10f - rightPadding;
            float scale = valueSize.X > available && valueSize.X > 0f ? Math.Max(0.7f, available / valueSize.X) : 1f;
            spriteBatch.DrawString(font, value, new Vector2(bounds.Right - rightPadding - valueSize.X * scale, bounds.Y + (bounds.Height - valueSize.Y * scale) / 2f),
                color * fade, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }

        /// <summary>Corner brackets around the panel.</summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle bounds)
        {
            int length = 16;
            int thickness = 2;
            Color color = Highlight * (0.55f * fade);
            // Eight strips, two per corner, each 16 px long and 2 px thick.
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
        }

        private void DrawBorder(SpriteBatch spriteBatch, Rectangle bounds, int thickness, Color color)
        {
            // Strips are drawn inside the bounds, so a thicker border grows inward and the outer
            // size stays fixed.
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
        }
    }
}
