/*
 * Runs a modal overlay where the player picks a difficulty, then a challenge level or, in ranked
 * mode, a set of modifiers, and finally confirms in a yes/no dialog before the choice is pushed
 * into MainGame. The constructor builds one profile per difficulty and the card lists. Show opens
 * the overlay, and each frame the host calls Update with the mouse state and Draw with a
 * SpriteBatch. Draw lays out the cards and stores their rectangles, and Update hit-tests the mouse
 * against those stored rectangles, so clicks act on the layout of the previous Draw. Every
 * selection path ends in ApplyProfile, which writes the chosen profile and level data into
 * MainGame and starts the intro.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Boss;
using Game.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EvvaBex.Interfaces;

namespace Gameplay.Ui
{
    /// <summary>
    /// Difficulty-selection overlay.
    /// </summary>
    internal class DifficultySelectMenu
    {
        /// <summary>
        /// Gates both Update and Draw; Show sets it, and Hide and each selection path clear it.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Main panel rectangle from the last Draw; IsMouseOverPanel, the tooltip and the rank
        /// panel read it to test against it or to place themselves beside it.
        /// </summary>
        private Rectangle panelBounds;
        private SpriteFont font;
        private Atlas atlas;
        private DifficultyLevel selectedDifficulty = DifficultyLevel.Normal;
        private bool isEndless;
        /// <summary>
        /// Index into whichever card list is currently shown, or -1 for none; recomputed on every
        /// Update while open and reset whenever the shown list changes, so it does not carry over
        /// into a different list.
        /// </summary>
        private int hoveredIndex = -1;
        /// <summary>
        /// Per-card hover glow (0 to 1) and draw scale (1 to 1.05), parallel to difficultyCards and
        /// reallocated whenever that list is rebuilt.
        /// </summary>
        private float[] cardGlow;
        private float[] cardScale;
        /// <summary>
        /// Left clicks on the grid are ignored while this is above zero; it is set when the menu or
        /// a sub-grid opens and after a dialog is cancelled, so a quick second click does not land
        /// on the new grid.
        /// </summary>
        private float clickCooldown;
        private const float ClickCooldown = 0.5f;
        /// <summary>
        /// Drives the panel fade and the staggered card entrance; reset to 0 whenever the shown
        /// grid changes so the new grid animates in again.
        /// </summary>
        private float openTimer;
        private const float OpenDuration = 0.6f;
        private float pulseTimer;
        private const int CardWidth = 280;
        private const int CardHeight = 120;
        private const int CardSpacing = 20;
        /// <summary>
        /// Palette shared by the panel, the dialogs, the buttons and the cards.
        /// </summary>
        private readonly Color glowColor = new Color(138, 43, 226);
        private readonly Color goldColor = new Color(255, 215, 0);
        private readonly Color borderColor = new Color(75, 0, 130);
        private readonly Color backgroundColor = new Color(12, 10, 22);
        /// <summary>
        /// Main-grid cards in display order; only BuildDifficultyCards fills it.
        /// </summary>
        private readonly List<q> difficultyCards = new List<q>();
        /// <summary>
        /// Match the Impossible and Legendary level counts that GetLevelCount returns.
        /// </summary>
        public const int NormalLevelCount = 5;
        public const int LegendaryLevelCount = 7;
        /// <summary>
        /// Both levels start at 1, and level 1 leaves the profile values of its difficulty
        /// unchanged in ApplyProfile.
        /// </summary>
        private int impossibleLevel = 1;
        private int legendaryLevel = 1;
        /// <summary>
        /// Difficulty the level grid belongs to; OpenChallengeLevels sets it and the confirmed
        /// level is applied to it.
        /// </summary>
        private DifficultyLevel challengeDifficulty = DifficultyLevel.Impossible;
        /// <summary>
        /// Set while the level grid is shown; that grid is reachable only outside ranked mode,
        /// while the modifier grid below is reachable only inside it, so the two flags are not set
        /// together.
        /// </summary>
        private bool isChoosingLevel;
        /// <summary>
        /// Shared by the level grid and the modifier grid; entering either one clears and refills
        /// it.
        /// </summary>
        private readonly List<ChallengeCard> challengeCards;
        /// <summary>
        /// Hover arrays for challengeCards, kept at seven entries so they cover the longest list
        /// either grid fills, the seven Legendary levels.
        /// </summary>
        private float[] challengeGlow;
        private float[] challengeScale;
        private bool isChoosingModifiers;
        /// <summary>
        /// Modifier numbers picked in the modifier grid; cleared each time that grid opens and
        /// handed to MainGame when the choice is confirmed.
        /// </summary>
        private readonly HashSet<int> selectedModifiers;
        /// <summary>
        /// Confirm button rectangle; Draw sets it while the modifier grid is shown and empties it
        /// otherwise, so Update cannot hit a button that is not on screen.
        /// </summary>
        private Rectangle confirmModifiersBounds = Rectangle.Empty;
        /// <summary>
        /// Action run when the yes button is clicked; while it is non-null the dialog is modal and
        /// Update handles nothing else.
        /// </summary>
        private System.Action pendingConfirm;
        private string confirmText = global::Localization.LocalizedText.t();
        private Color confirmColor = Color.White;
        /// <summary>
        /// Time since the dialog opened; drives its fade and the short delay before a yes click is
        /// accepted.
        /// </summary>
        private float confirmTimer;
        /// <summary>
        /// Filled by DrawConfirmDialog and emptied by ShowConfirm, so a click cannot hit the
        /// buttons before the dialog has been drawn once.
        /// </summary>
        private Rectangle confirmYesBounds = Rectangle.Empty;
        private Rectangle confirmNoBounds = Rectangle.Empty;
        /// <summary>
        /// One profile per difficulty, built in the constructor; in ranked mode the Legendary entry
        /// is replaced.
        /// </summary>
        private readonly Dictionary<DifficultyLevel, DifficultyProfile> profiles;
        /// <summary>
        /// Fixed at construction; together these two decide which difficulties get a card and which
        /// path a click on each card takes.
        /// </summary>
        private readonly bool hideChallenges;
        private readonly bool isRankedMode;

        /// <summary>Currently selected difficulty.</summary>
        public DifficultyLevel GetSelectedDifficulty()
        {
            return selectedDifficulty;
        }

        private void SetSelectedDifficulty(DifficultyLevel difficulty)
        {
            selectedDifficulty = difficulty;
        }

        /// <summary>
        /// Show clears this flag and each selection path sets it, so after Show it reports whether
        /// a choice has been applied since.
        /// </summary>
        public bool IsEndless()
        {
            return isEndless;
        }

        private void SetEndless(bool value)
        {
            isEndless = value;
        }

        /// <summary>Current Impossible level and Legendary level.</summary>
        public int GetImpossibleLevel() => impossibleLevel;
        public int GetLegendaryLevel() => legendaryLevel;

        private void SetImpossibleLevel(int level)
        {
            impossibleLevel = level;
        }

        private void SetLegendaryLevel(int level)
        {
            legendaryLevel = level;
        }

        /// <summary>
        /// Opens the modal yes/no dialog. Clearing the button rectangles makes yes clickable only
        /// once DrawConfirmDialog has placed it, and resetting confirmTimer restarts both the fade
        /// and the 0.2 delay that Update requires before yes counts.
        /// </summary>
        private void ShowConfirm(string text, Color color, System.Action action)
        {
            confirmText = text;
            confirmColor = color;
            pendingConfirm = action;
            confirmTimer = 0f;
            confirmYesBounds = Rectangle.Empty;
            confirmNoBounds = Rectangle.Empty;
            hoveredIndex = -1;
        }

        /// <summary>
        /// Factor ApplyProfile applies for an Impossible level: below 2 it returns 1, so level 1
        /// and any zero or negative level leave the value as it is, and every level from 2 up
        /// returns 1.6.
        /// </summary>
        public static float ImpossibleMultiplier(int level)
        {
            if (level < 2)
            {
                return 1f;
            }
            float multiplier = 1.6f;
            return multiplier;
        }

        /// <summary>
        /// Same shape with 1.4: levels below 2 give 1 and any level from 2 up gives 1.4.
        /// </summary>
        public static float LegendaryMultiplier(int level)
        {
            if (level < 2)
            {
                return 1f;
            }
            float multiplier = 1.4f;
            return multiplier;
        }

        /// <summary>
        /// Additive counterpart used for Legendary levels: 0 below level 2 and 1 from level 2 up.
        /// </summary>
        public static float ImpossibleBonus(int level)
        {
            if (level < 2)
            {
                return 0f;
            }
            return 1f;
        }

        /// <summary>
        /// Returns 0 below level 2 and 1 from level 2 up, added by ApplyProfile for Legendary
        /// levels.
        /// </summary>
        public static float LegendaryBonus(int level)
        {
            if (level < 2)
            {
                return 0f;
            }
            return 1f;
        }

        /// <summary>
        /// Number of levels in a challenge grid: 7 for Legendary and 5 for any other difficulty,
        /// matching the lengths of the color, title and detail arrays in BuildChallengeCards.
        /// </summary>
        private static int GetLevelCount(DifficultyLevel difficulty)
        {
            return (difficulty == DifficultyLevel.Legendary) ? 7 : 5;
        }

        /// <summary>
        /// Impossible and Legendary are the only difficulties with levels, a lock and a challenge
        /// badge.
        /// </summary>
        private static bool IsChallengeDifficulty(DifficultyLevel difficulty)
        {
            return difficulty == DifficultyLevel.Impossible || difficulty == DifficultyLevel.Legendary;
        }

        /// <summary>
        /// A challenge difficulty is locked whenever AccountSession.B() returns false; the other
        /// difficulties are never locked.
        /// </summary>
        private static bool IsLocked(DifficultyLevel difficulty)
        {
            return IsChallengeDifficulty(difficulty) && !global::Game.Ui.AccountSession.B();
        }

        /// <summary>
        /// Builds the six profiles, installs the ranked Legendary override, then builds the cards.
        /// The order matters: BuildDifficultyCards reads profiles, hideChallenges and isRankedMode,
        /// so all three must be set before it runs.
        /// </summary>
        public DifficultySelectMenu(SpriteFont font, Atlas atlas, bool hideChallenges = false, bool isRankedMode = false)
        {
            challengeCards = new List<ChallengeCard>();
            selectedModifiers = new HashSet<int>();
            // Each profile receives two localized strings, a color and a set of float values
            // through its overloads; the cards, stats, tooltip and ApplyProfile later read these
            // back through the profile's getters.
            Dictionary<DifficultyLevel, DifficultyProfile> dictionary = new Dictionary<DifficultyLevel, DifficultyProfile>();
            DifficultyProfile easy = new DifficultyProfile();
            easy.A(global::Localization.LocalizedText.Fo());
            easy.a(global::Localization.LocalizedText.ayk());
            easy.A(Color.LimeGreen);
            easy.A(1.5f);
            easy.a(0.75f);
            easy.B(0.75f);
            dictionary.Add(DifficultyLevel.Easy, easy);
            DifficultyProfile normal = new DifficultyProfile();
            normal.A(global::Localization.LocalizedText.FO());
            normal.a(global::Localization.LocalizedText.ayL());
            normal.A(Color.Orange);
            normal.A(1f);
            normal.a(1f);
            normal.B(1f);
            dictionary.Add(DifficultyLevel.Normal, normal);
            DifficultyProfile hard = new DifficultyProfile();
            hard.A(global::Localization.LocalizedText.Fn());
            hard.a(global::Localization.LocalizedText.ayl());
            hard.A(Color.Red);
            hard.A(0.75f);
            hard.a(1.5f);
            hard.B(1.25f);
            // Hard and the difficulties above it also call C(float), and Nightmare and above also
            // call b(float); Easy and Normal keep whatever DifficultyProfile starts with for
            // those.
            hard.C(0.1f);
            dictionary.Add(DifficultyLevel.Hard, hard);
            DifficultyProfile nightmare = new DifficultyProfile();
            nightmare.A(global::Localization.LocalizedText.FN());
            nightmare.a(global::Localization.LocalizedText.ayM());
            nightmare.A(Color.MediumPurple);
            nightmare.A(0.5f);
            nightmare.a(2f);
            nightmare.B(1.5f);
            nightmare.C(0.25f);
            nightmare.b(1.5f);
            dictionary.Add(DifficultyLevel.Nightmare, nightmare);
            DifficultyProfile impossible = new DifficultyProfile();
            impossible.A(global::Localization.LocalizedText.Fm());
            impossible.a(global::Localization.LocalizedText.aym());
            impossible.A(Color.Crimson);
            impossible.A(0.25f);
            impossible.a(3f);
            impossible.B(2f);
            impossible.C(0.5f);
            impossible.b(2f);
            dictionary.Add(DifficultyLevel.Impossible, impossible);
            DifficultyProfile legendary = new DifficultyProfile();
            legendary.A(global::Localization.LocalizedText.FM());
            legendary.a(global::Localization.LocalizedText.ayN());
            legendary.A(Color.Gold);
            legendary.A(0.2f);
            legendary.a(4f);
            legendary.B(2.5f);
            legendary.C(0.6f);
            legendary.b(2.5f);
            dictionary.Add(DifficultyLevel.Legendary, legendary);
            profiles = dictionary;
            this.font = font;
            this.atlas = atlas;
            this.hideChallenges = hideChallenges;
            this.isRankedMode = isRankedMode;
            // Ranked mode swaps in a different Legendary profile with its own values; its
            // description joins two localized strings around the number 30.
            if (isRankedMode)
            {
                DifficultyProfile ranked = new DifficultyProfile();
                ranked.A(global::Localization.LocalizedText.FM());
                ranked.a(global::Localization.LocalizedText.ayn() + 30.ToString() + global::Localization.LocalizedText.ayO());
                ranked.A(Color.Gold);
                ranked.A(0.5f);
                ranked.a(2.2f);
                ranked.B(1.65f);
                ranked.C(0.25f);
                ranked.b(1.5f);
                profiles[DifficultyLevel.Legendary] = ranked;
            }
            // Building the Impossible level cards here creates challengeGlow and challengeScale,
            // which Show loops over before any sub-grid has been opened.
            BuildDifficultyCards();
            BuildChallengeCards(DifficultyLevel.Impossible);
        }

        /// <summary>Challenge-mode rows: the chosen difficulty presets, numbered 1..N.</summary>
        private void BuildChallengeCards(DifficultyLevel difficulty)
        {
            challengeCards.Clear();
            bool isLegendary = difficulty == DifficultyLevel.Legendary;
            // count is 5 or 7, and each array chosen below has exactly that many entries for its
            // difficulty, so level - 1 stays in range.
            int count = GetLevelCount(difficulty);
            Color[] impossibleColors = new Color[] { Color.Orange, Color.OrangeRed, Color.Red, Color.Crimson, Color.DarkViolet };
            Color[] legendaryColors = new Color[] { Color.Gold, Color.Goldenrod, Color.DarkOrange, Color.OrangeRed, Color.MediumPurple, Color.BlueViolet, Color.DarkMagenta };
            Color[] colors = isLegendary ? legendaryColors : impossibleColors;
            string[] impossibleTitles = new string[] { global::Localization.LocalizedText.ayo(), global::Localization.LocalizedText.ayP(), global::Localization.LocalizedText.ayp(), global::Localization.LocalizedText.ayQ(), global::Localization.LocalizedText.ayq() };
            string[] legendaryTitles = new string[] { global::Localization.LocalizedText.ayR(), global::Localization.LocalizedText.ayr(), global::Localization.LocalizedText.ayS(), global::Localization.LocalizedText.ays(), global::Localization.LocalizedText.ayT(), global::Localization.LocalizedText.ayt(), global::Localization.LocalizedText.ayU() };
            string[] titles = isLegendary ? legendaryTitles : impossibleTitles;
            string[] impossibleDetails = new string[] { global::Localization.LocalizedText.ayu(), global::Localization.LocalizedText.ayV(), global::Localization.LocalizedText.ayv(), global::Localization.LocalizedText.ayW(), global::Localization.LocalizedText.ayw() };
            string[] legendaryDetails = new string[] { global::Localization.LocalizedText.ayX(), global::Localization.LocalizedText.ayx(), global::Localization.LocalizedText.ayw(), global::Localization.LocalizedText.ayY(), global::Localization.LocalizedText.ayy(), global::Localization.LocalizedText.ayZ(), global::Localization.LocalizedText.ayz() };
            string[] details = isLegendary ? legendaryDetails : impossibleDetails;
            for (int level = 1; level <= count; level++)
            {
                ChallengeCard card = new ChallengeCard();
                card.A(level);
                // The heading of each card is the aZA() text joined to the label from
                // GetLevelLabel.
                card.A(global::Localization.LocalizedText.aZA() + GetLevelLabel(level));
                card.a(titles[level - 1]);
                card.B(details[level - 1]);
                card.A(colors[level - 1]);
                card.A(Rectangle.Empty);
                challengeCards.Add(card);
            }
            // Math.Max(5, 7) is always 7: the arrays are sized for the longer Legendary list, so
            // they stay in range when the grid later holds five Impossible levels or the five
            // modifier cards without being reallocated.
            int size = Math.Max(5, 7);
            challengeGlow = new float[size];
            challengeScale = new float[size];
            // Scale starts at 1, normal size; the new glow array starts at 0.
            for (int i = 0; i < challengeScale.Length; i++)
            {
                challengeScale[i] = 1f;
            }
        }

        /// <summary>
        /// Levels 1 to 7 get their own localized label; any other number falls back to its decimal
        /// text, so 8 becomes "8".
        /// </summary>
        private static string GetLevelLabel(int level)
        {
            switch (level)
            {
                case 1:
                    return global::Localization.LocalizedText.aKU();
                case 2:
                    return global::Localization.LocalizedText.aKu();
                case 3:
                    return global::Localization.LocalizedText.aKV();
                case 4:
                    return global::Localization.LocalizedText.aKv();
                case 5:
                    return global::Localization.LocalizedText.aKW();
                case 6:
                    return global::Localization.LocalizedText.aZa();
                case 7:
                    return global::Localization.LocalizedText.aZB();
                default:
                    return level.ToString();
            }
        }

        /// <summary>
        /// Builds the main grid from a fixed difficulty order, skipping challenge difficulties when
        /// hideChallenges is set and Impossible in ranked mode. tags and descriptions are indexed
        /// by position in levels, not by card index, so skipped entries keep the remaining texts
        /// aligned. In ranked mode the grid has five cards, or four with hideChallenges.
        /// </summary>
        private void BuildDifficultyCards()
        {
            difficultyCards.Clear();
            DifficultyLevel[] levels = new DifficultyLevel[]
            {
                DifficultyLevel.Easy,
                DifficultyLevel.Normal,
                DifficultyLevel.Hard,
                DifficultyLevel.Nightmare,
                DifficultyLevel.Impossible,
                DifficultyLevel.Legendary
            };
            string[] tags = new string[]
            {
                global::Localization.LocalizedText.cl(),
                global::Localization.LocalizedText.cl(),
                global::Localization.LocalizedText.aZb(),
                global::Localization.LocalizedText.aZb(),
                global::Localization.LocalizedText.aZb(),
                global::Localization.LocalizedText.aZb()
            };
            string[] descriptions = new string[]
            {
                global::Localization.LocalizedText.aZC(),
                global::Localization.LocalizedText.aZc(),
                global::Localization.LocalizedText.aZD(),
                global::Localization.LocalizedText.aZd(),
                global::Localization.LocalizedText.aZE(),
                global::Localization.LocalizedText.aZe()
            };
            for (int i = 0; i < levels.Length; i++)
            {
                DifficultyLevel difficulty = levels[i];
                if (hideChallenges && IsChallengeDifficulty(difficulty))
                {
                    continue;
                }
                if (isRankedMode && difficulty == DifficultyLevel.Impossible)
                {
                    continue;
                }
                DifficultyProfile profile = profiles[difficulty];
                // Ranked Legendary gets its own description text, matching the profile replaced in
                // the constructor.
                string description = (isRankedMode && difficulty == DifficultyLevel.Legendary) ? global::Localization.LocalizedText.aZF() : descriptions[i];
                q card = new q();
                card.A(difficulty);
                card.A(profile);
                card.A(tags[i]);
                card.a(description);
                card.A(Rectangle.Empty);
                difficultyCards.Add(card);
            }
            // The hover arrays are sized to the cards actually added, so their indices match
            // difficultyCards one to one.
            cardGlow = new float[difficultyCards.Count];
            cardScale = new float[difficultyCards.Count];
            for (int j = 0; j < cardScale.Length; j++)
            {
                cardScale[j] = 1f;
            }
        }

        /// <summary>
        /// Applies a difficulty directly, without the dialog or the level and modifier steps: both
        /// levels reset to 1, the overlay closes and ApplyProfile pushes the base profile to
        /// MainGame. Unlike SelectDifficulty it posts no message. The setters must run before
        /// ApplyProfile, which reads them to decide whether to build a levelled profile.
        /// </summary>
        public void ShowDifficulty(DifficultyLevel difficulty)
        {
            SetSelectedDifficulty(difficulty);
            SetImpossibleLevel(1);
            SetLegendaryLevel(1);
            SetEndless(true);
            isOpen = false;
            isChoosingLevel = false;
            ApplyProfile(profiles[difficulty]);
        }

        /// <summary>
        /// Routes a main-grid click: a locked card only posts a message, a challenge difficulty
        /// outside ranked mode opens its level grid, ranked Legendary opens the modifier grid, and
        /// anything else asks for confirmation before SelectDifficulty runs.
        /// </summary>
        private void OnDifficultyClicked(DifficultyLevel difficulty)
        {
            if (IsLocked(difficulty))
            {
                global::Gameplay.MainGame.Instance().Messages.Add(global::Localization.LocalizedText.aZf());
                // Each message here is paired with a 0 entry in LogTimes.
                global::Gameplay.MainGame.Instance().LogTimes.Add(0f);
                return;
            }
            if (IsChallengeDifficulty(difficulty) && !isChoosingLevel && !isRankedMode)
            {
                OpenChallengeLevels(difficulty);
                return;
            }
            if (isRankedMode && difficulty == DifficultyLevel.Legendary && !isChoosingModifiers)
            {
                ShowModifierCards();
                return;
            }
            DifficultyProfile profile = profiles[difficulty];
            // The dialog shows the profile's A() text in upper case in its B() color; the lambda
            // captures difficulty, so the choice is applied only when yes is clicked.
            ShowConfirm(profile.A().ToUpper(), profile.B(), delegate
            {
                SelectDifficulty(difficulty);
            });
        }

        /// <summary>
        /// Confirmed choice from the main grid: it resets both levels to 1, closes the overlay,
        /// applies the base profile and posts a message built around the profile's A() text.
        /// </summary>
        private void SelectDifficulty(DifficultyLevel difficulty)
        {
            SetSelectedDifficulty(difficulty);
            SetImpossibleLevel(1);
            SetLegendaryLevel(1);
            SetEndless(true);
            isOpen = false;
            isChoosingLevel = false;
            ApplyProfile(profiles[difficulty]);
            global::Gameplay.MainGame.Instance().Messages.Add(global::Localization.LocalizedText.aZG() + profiles[difficulty].A() + global::Localization.LocalizedText.aZg());
        }

        /// <summary>
        /// Turns challengeCards into one card per ModifierOptions entry, storing the option number
        /// where level cards store their level, so Update can pass it to ToggleModifier. Earlier
        /// selections are cleared and the entry animation restarts; the 0.5 cooldown keeps a fast
        /// second click from toggling a card at once.
        /// </summary>
        private void ShowModifierCards()
        {
            challengeCards.Clear();
            foreach ((int num, string name, string desc, Color accent2) in ModifierOptions)
            {
                ChallengeCard card = new ChallengeCard();
                card.A(num);
                card.A(name);
                card.a(desc);
                // Every modifier card gets the same detail line.
                card.B(global::Localization.LocalizedText.aZH());
                card.A(accent2);
                card.A(Rectangle.Empty);
                challengeCards.Add(card);
            }
            selectedModifiers.Clear();
            isChoosingModifiers = true;
            confirmModifiersBounds = Rectangle.Empty;
            openTimer = 0f;
            clickCooldown = 0.5f;
            hoveredIndex = -1;
            // challengeGlow has seven entries and there are five options, so this loop resets the
            // unused slots as well.
            for (int i = 0; i < challengeGlow.Length; i++)
            {
                challengeGlow[i] = 0f;
                challengeScale[i] = 1f;
            }
        }

        /// <summary>
        /// A click on a selected modifier removes it. Otherwise it is added only while the
        /// selection is below the cap from MainGame.GetNextLevel(); at the cap a message naming the
        /// cap is posted instead, with a plural suffix when the cap is above 1. A cap of 0
        /// therefore blocks every addition.
        /// </summary>
        private void ToggleModifier(int modifier)
        {
            if (selectedModifiers.Remove(modifier))
            {
                return;
            }
            int limit = global::Gameplay.MainGame.Instance().GetNextLevel();
            if (selectedModifiers.Count >= limit)
            {
                global::Gameplay.MainGame.Instance().Messages.Add(global::Localization.LocalizedText.aZh() + limit + global::Localization.LocalizedText.aZI() + ((limit > 1) ? global::Localization.LocalizedText.IZ() : global::Localization.LocalizedText.t()) + global::Localization.LocalizedText.aZi());
                global::Gameplay.MainGame.Instance().LogTimes.Add(0f);
            }
            else
            {
                selectedModifiers.Add(modifier);
            }
        }

        /// <summary>
        /// Runs from the confirm dialog: passes the selected set to MainGame.SetActiveSlots, then
        /// applies the Legendary profile at level 1 as any other selection would. The message has
        /// its own text for an empty selection; otherwise it includes the count, pluralised above
        /// 1.
        /// </summary>
        private void ConfirmModifiers()
        {
            global::Gameplay.MainGame.Instance().SetActiveSlots(selectedModifiers);
            SetSelectedDifficulty(DifficultyLevel.Legendary);
            SetImpossibleLevel(1);
            SetLegendaryLevel(1);
            SetEndless(true);
            isOpen = false;
            isChoosingModifiers = false;
            ApplyProfile(profiles[DifficultyLevel.Legendary]);
            int count = selectedModifiers.Count;
            global::Gameplay.MainGame.Instance().Messages.Add((count <= 0) ? global::Localization.LocalizedText.aZJ() : (global::Localization.LocalizedText.aZj() + count + global::Localization.LocalizedText.aZK() + ((count > 1) ? global::Localization.LocalizedText.IZ() : global::Localization.LocalizedText.t()) + global::Localization.LocalizedText.aZk()));
            global::Gameplay.MainGame.Instance().LogTimes.Add(0f);
        }

        /// <summary>
        /// Switches the overlay to the level grid of a challenge difficulty: rebuilds
        /// challengeCards for it, restarts the entry animation and sets the cooldown so a quick
        /// second click is not taken as a level pick.
        /// </summary>
        private void OpenChallengeLevels(DifficultyLevel difficulty)
        {
            challengeDifficulty = difficulty;
            BuildChallengeCards(difficulty);
            isChoosingLevel = true;
            openTimer = 0f;
            clickCooldown = 0.5f;
            hoveredIndex = -1;
            for (int i = 0; i < challengeGlow.Length; i++)
            {
                challengeGlow[i] = 0f;
                challengeScale[i] = 1f;
            }
        }

        /// <summary>
        /// Applies a confirmed level of the current challenge difficulty. The level is clamped to
        /// 1..5 for Impossible or 1..7 for Legendary, only the matching level is set while the
        /// other returns to 1, and ApplyProfile then builds the levelled profile.
        /// </summary>
        private void SelectChallengeLevel(int level)
        {
            SetSelectedDifficulty(challengeDifficulty);
            int clamped = Math.Clamp(level, 1, GetLevelCount(challengeDifficulty));
            if (challengeDifficulty == DifficultyLevel.Legendary)
            {
                SetLegendaryLevel(clamped);
                SetImpossibleLevel(1);
            }
            else
            {
                SetImpossibleLevel(clamped);
                SetLegendaryLevel(1);
            }
            SetEndless(true);
            isOpen = false;
            isChoosingLevel = false;
            ApplyProfile(profiles[challengeDifficulty]);
            // The message numbers Legendary levels after the five Impossible ones: Legendary level
            // 3 reports 8, and Impossible level 3 reports 3.
            int overallLevel = ((challengeDifficulty == DifficultyLevel.Legendary) ? (5 + clamped) : clamped);
            string difficultyName = ((challengeDifficulty == DifficultyLevel.Legendary) ? global::Localization.LocalizedText.FM() : global::Localization.LocalizedText.Fm());
            global::Gameplay.MainGame.Instance().Messages.Add(global::Localization.LocalizedText.aZG() + difficultyName + global::Localization.LocalizedText.aZL() + GetLevelLabel(clamped) + global::Localization.LocalizedText.aZl() + overallLevel + global::Localization.LocalizedText.BL());
        }

        /// <summary>
        /// Pushes the profile for the current selection into MainGame. Outside ranked mode,
        /// Impossible above level 1 and Legendary at any level get a new profile built from the
        /// base, with two values scaled (Impossible) or raised (Legendary) and the rest copied;
        /// ranked mode always uses the base profile. It reads selectedDifficulty and both levels,
        /// so callers set those first.
        /// </summary>
        private void ApplyProfile(DifficultyProfile baseProfile)
        {
            DifficultyProfile profile = baseProfile;
            if (!isRankedMode)
            {
                // Example: Impossible level 3 yields a profile whose C() is the base value times
                // 1.6 and whose c() is the base value times 1.4; Impossible level 1 skips this
                // branch and keeps the base profile.
                if (GetSelectedDifficulty() == DifficultyLevel.Impossible && GetImpossibleLevel() > 1)
                {
                    profile = new DifficultyProfile();
                    profile.A(global::Localization.LocalizedText.aZM() + GetImpossibleLevel());
                    profile.a(baseProfile.a());
                    profile.A(baseProfile.B());
                    profile.A(baseProfile.b());
                    profile.a(baseProfile.C() * ImpossibleMultiplier(GetImpossibleLevel()));
                    profile.B(baseProfile.c() * LegendaryMultiplier(GetImpossibleLevel()));
                    profile.b(baseProfile.D());
                    profile.C(baseProfile.d());
                }
                else if (GetSelectedDifficulty() == DifficultyLevel.Legendary)
                {
                    // Legendary always gets a new profile; at level 1 the bonuses are 0 and the
                    // name is FM(), so only levels 2 and up change the two values, each by adding
                    // 1.
                    profile = new DifficultyProfile();
                    profile.A((GetLegendaryLevel() <= 1) ? global::Localization.LocalizedText.FM() : (global::Localization.LocalizedText.aZm() + GetLegendaryLevel()));
                    profile.a(baseProfile.a());
                    profile.A(baseProfile.B());
                    profile.A(baseProfile.b());
                    profile.a(baseProfile.C() + ImpossibleBonus(GetLegendaryLevel()));
                    profile.B(baseProfile.c() + LegendaryBonus(GetLegendaryLevel()));
                    profile.b(baseProfile.D());
                    profile.C(baseProfile.d());
                }
            }
            // The player's ltd is multiplied by the chosen profile's b() and truncated to an int:
            // 100 with 1.5 becomes 150, and 5 with 0.75 becomes 3.
            global::Gameplay.MainGame.Instance().Player.ltd = (int)((float)global::Gameplay.MainGame.Instance().Player.ltd * profile.b());
            global::Gameplay.MainGame.Instance().CurrentProfile = profile;
            // Ranked mode clears both bonus flags, resets their values to 1, sets IsTutorialActive
            // only for Legendary and queues a reward message. Otherwise the bonus fields carry the
            // Impossible or Legendary level, and the other pair stays at false and 1.
            if (isRankedMode)
            {
                global::Gameplay.MainGame.Instance().HasBonusLevel = false;
                global::Gameplay.MainGame.Instance().BonusLevel = 1;
                global::Gameplay.MainGame.Instance().HasBonusTier = false;
                global::Gameplay.MainGame.Instance().BonusTier = 1;
                global::Gameplay.MainGame.Instance().IsTutorialActive = GetSelectedDifficulty() == DifficultyLevel.Legendary;
                global::Gameplay.MainGame.Instance().QueueRewardMessage();
            }
            else
            {
                global::Gameplay.MainGame.Instance().HasBonusLevel = GetSelectedDifficulty() == DifficultyLevel.Impossible;
                global::Gameplay.MainGame.Instance().BonusLevel = ((GetSelectedDifficulty() == DifficultyLevel.Impossible) ? GetImpossibleLevel() : 1);
                global::Gameplay.MainGame.Instance().HasBonusTier = GetSelectedDifficulty() == DifficultyLevel.Legendary;
                global::Gameplay.MainGame.Instance().BonusTier = ((GetSelectedDifficulty() == DifficultyLevel.Legendary) ? GetLegendaryLevel() : 1);
            }
            // Every path through this method ends by starting the intro.
            global::Gameplay.MainGame.Instance().StartIntro();
        }

        /// <summary>
        /// Opens the overlay on the main grid with fresh animation state: any pending dialog is
        /// dropped, the 0.5 cooldown blocks left clicks for a moment, and all hover glow and scale
        /// values are reset. It relies on the constructor having created both pairs of hover
        /// arrays.
        /// </summary>
        public void Show()
        {
            isOpen = true;
            SetEndless(false);
            isChoosingLevel = false;
            pendingConfirm = null;
            clickCooldown = 0.5f;
            openTimer = 0f;
            hoveredIndex = -1;
            for (int i = 0; i < cardGlow.Length; i++)
            {
                cardGlow[i] = 0f;
                cardScale[i] = 1f;
            }
            for (int j = 0; j < challengeGlow.Length; j++)
            {
                challengeGlow[j] = 0f;
                challengeScale[j] = 1f;
            }
        }

        /// <summary>
        /// Only closes the overlay; the selection, the levels and any pending dialog are kept.
        /// </summary>
        public void Hide()
        {
            isOpen = false;
        }

        /// <summary>Whether the picker is currently open.</summary>
        public bool IsOpen()
        {
            return isOpen;
        }

        /// <summary>
        /// Per-frame input while open. A pending dialog takes all input; otherwise hover animation
        /// runs for the shown grid, a right click backs out of a sub-grid, and a new left click is
        /// routed by mode. Card rectangles come from the previous Draw, so before the first Draw
        /// they are all empty and nothing is hovered.
        /// </summary>
        public void Update(MouseState mouse)
        {
            if (!isOpen)
            {
                return;
            }

            // DefaultScale serves as the frame step for every timer in this method.
            float delta = global::Gameplay.MainGame.DefaultScale;
            // openTimer stops growing once it reaches 0.6, the length of the panel fade in Draw.
            if (openTimer < 0.6f)
            {
                openTimer += delta;
            }
            pulseTimer += delta * 2f;
            if (clickCooldown > 0f)
            {
                clickCooldown -= delta;
            }
            Point point = new Point(mouse.X, mouse.Y);
            hoveredIndex = -1;

            if (pendingConfirm != null)
            {
                confirmTimer += delta;
                // A click is a press this frame while MainGame's previous mouse state still had
                // the button released, so holding the button down does not repeat it.
                bool leftClicked = mouse.LeftButton == ButtonState.Pressed && global::Gameplay.MainGame.Instance().PreviousMouse.LeftButton == ButtonState.Released;
                // A right click anywhere or a left click on no cancels; the 0.15 cooldown then
                // keeps left clicks on the grid blocked for a moment.
                if ((mouse.RightButton == ButtonState.Pressed && global::Gameplay.MainGame.Instance().PreviousMouse.RightButton == ButtonState.Released) || (leftClicked && confirmNoBounds.Contains(point)))
                {
                    pendingConfirm = null;
                    clickCooldown = 0.15f;
                }
                else if (leftClicked && confirmTimer >= 0.2f && confirmYesBounds.Contains(point))
                {
                    // Yes counts only after the dialog has been open for 0.2 and once its
                    // rectangle exists. The action is taken out and pendingConfirm cleared before
                    // it runs, so the dialog is already closed when the action changes state or
                    // opens another dialog.
                    System.Action action = pendingConfirm;
                    pendingConfirm = null;
                    action();
                }
                // While a dialog is pending nothing below runs, so hover and clicks on the grid
                // are frozen.
                return;
            }

            // Both sub-grids draw from challengeCards and its hover arrays; the main grid uses
            // difficultyCards and its own arrays.
            bool showingChallenges = isChoosingLevel || isChoosingModifiers;
            int cardCount = showingChallenges ? challengeCards.Count : difficultyCards.Count;
            for (int i = 0; i < cardCount; i++)
            {
                Rectangle bounds = showingChallenges ? challengeCards[i].c() : difficultyCards[i].C();
                float[] glow = (showingChallenges ? challengeGlow : cardGlow);
                float[] scale = (showingChallenges ? challengeScale : cardScale);
                // Glow moves by 4 per unit of delta and stops at 1 or 0, so a total delta of 0.25
                // takes it from 0 to full; scale eases toward 1.05 while hovered and back toward 1
                // otherwise.
                if (bounds.Contains(point))
                {
                    hoveredIndex = i;
                    glow[i] = Math.Min(glow[i] + delta * 4f, 1f);
                    scale[i] = MathHelper.Lerp(scale[i], 1.05f, delta * 10f);
                }
                else
                {
                    glow[i] = Math.Max(glow[i] - delta * 4f, 0f);
                    scale[i] = MathHelper.Lerp(scale[i], 1f, delta * 10f);
                }
            }
            // A right click in a sub-grid returns to the main grid without changing the selection;
            // challengeCards keeps its contents until a sub-grid is opened again.
            if ((isChoosingLevel || isChoosingModifiers) && mouse.RightButton == ButtonState.Pressed && global::Gameplay.MainGame.Instance().PreviousMouse.RightButton == ButtonState.Released)
            {
                isChoosingLevel = false;
                isChoosingModifiers = false;
                openTimer = 0f;
                hoveredIndex = -1;
                return;
            }
            // Everything below needs a new left press and an expired cooldown.
            if (clickCooldown > 0f || mouse.LeftButton != ButtonState.Pressed || global::Gameplay.MainGame.Instance().PreviousMouse.LeftButton != ButtonState.Released)
            {
                return;
            }
            // In the modifier grid the confirm button is tested before the cards, so it takes the
            // click; a card click toggles its modifier, and a click elsewhere does nothing.
            if (isChoosingModifiers)
            {
                if (confirmModifiersBounds.Contains(point))
                {
                    int count = selectedModifiers.Count;
                    // The dialog text depends on how many modifiers are selected, with its own
                    // string for none.
                    ShowConfirm((count <= 0) ? global::Localization.LocalizedText.LA() : (global::Localization.LocalizedText.aZN() + count + global::Localization.LocalizedText.aZn() + ((count > 1) ? global::Localization.LocalizedText.aZO() : global::Localization.LocalizedText.t())), Color.Gold, ConfirmModifiers);
                }
                else if (hoveredIndex >= 0)
                {
                    ToggleModifier(challengeCards[hoveredIndex].A());
                }
                return;
            }
            // Clicks that miss every card are ignored.
            if (hoveredIndex < 0)
            {
                return;
            }
            // A level card opens a dialog titled with the difficulty's enum name and the card's
            // a() text in the card's color; level is copied into a local so the lambda applies the
            // level that was clicked.
            if (isChoosingLevel)
            {
                ChallengeCard card = challengeCards[hoveredIndex];
                int level = card.A();
                ShowConfirm(challengeDifficulty.ToString().ToUpper() + global::Localization.LocalizedText.DK() + card.a(), card.C(), delegate
                {
                    SelectChallengeLevel(level);
                });
            }
            else
            {
                // A main-grid card goes through OnDifficultyClicked, which may open a sub-grid
                // instead of a dialog.
                OnDifficultyClicked(difficultyCards[hoveredIndex].A());
            }
        }

        /// <summary>
        /// Draws the overlay and stores every hit rectangle Update needs: card rectangles, the
        /// modifier confirm button, panelBounds and, through DrawConfirmDialog, the yes and no
        /// buttons. Layers go back to front: dimmed screen, panel and title, cards, modifier
        /// footer, tooltip, hint footer, rank panel, and the dialog on top.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen)
            {
                return;
            }

            int screenWidth = global::Gameplay.MainGame.GetViewport().Width;
            int screenHeight = global::Gameplay.MainGame.GetViewport().Height;
            float time = (float)global::Gameplay.MainGame.Instance().Elapsed().TotalSeconds;
            // fade goes from 0 to 1 over the first 0.6 of openTimer; eased overshoots slightly
            // above 1 before settling, so the panel rises a little past its rest point and comes
            // back.
            float fade = Math.Min(openTimer / 0.6f, 1f);
            float eased = EaseOutBack(fade);
            Rectangle screen = new Rectangle(0, 0, screenWidth, screenHeight);
            // atlas.A() is the texture used for every flat rectangle here, tinted by the color
            // passed with it.
            spriteBatch.Draw(atlas.A(), screen, Color.Black * (0.85f * fade));

            bool showingChallenges = isChoosingLevel || isChoosingModifiers;
            int cardCount = (showingChallenges ? challengeCards.Count : difficultyCards.Count);
            // Columns fit the width at 300 per card (280 wide plus 20 spacing) after a 120 margin,
            // capped at 4 and at the card count. A 1280 wide screen gives (1280 - 120) / 300 = 3
            // columns, and six cards then fill 2 rows. Every list shown has at least four cards,
            // so the clamp's upper bound is at least 1.
            int columns = Math.Clamp(Math.Max(1, (screenWidth - 120) / 300), 1, Math.Min(cardCount, 4));
            int rows = (int)Math.Ceiling((float)cardCount / (float)columns);
            // Continuing the example: gridWidth = 3 * 280 + 2 * 20 = 880 and gridHeight = 2 * 140
            // - 20 = 260, 140 being card height plus spacing; the panel adds 80 in width and 180
            // in height, plus 90 for the modifier footer, giving 960 by 440.
            int gridWidth = columns * 280 + (columns - 1) * 20;
            int gridHeight = rows * 140 - 20;
            int panelWidth = gridWidth + 80;
            int panelHeight = gridHeight + 180 + (isChoosingModifiers ? 90 : 0);
            int panelX = (screenWidth - panelWidth) / 2;
            int panelY = (screenHeight - panelHeight) / 2;
            // The panel starts 50 pixels low and rises as eased approaches 1.
            panelY += (int)((1f - eased) * 50f);
            float alpha = fade;
            panelBounds = new Rectangle(panelX, panelY, panelWidth, panelHeight);
            DrawPanel(spriteBatch, panelBounds, time, alpha);
            // The title depends on the mode: modifier grid, level grid (the difficulty's enum name
            // in capitals), ranked with ranked play active, ranked otherwise, and then the plain
            // title.
            DrawTitle(spriteBatch, panelX, panelY, panelWidth, time, alpha, isChoosingModifiers ? (global::Localization.LocalizedText.aZQ()) : (isChoosingLevel ? (challengeDifficulty.ToString().ToUpper()) : ((isRankedMode && global::Gameplay.MainGame.Instance().IsRankedActive()) ? (global::Localization.LocalizedText.aZp()) : (isRankedMode ? (global::Localization.LocalizedText.aZP()) : (global::Localization.LocalizedText.aZo())))));
            int cardsTop = panelY + 100;
            for (int i = 0; i < cardCount; i++)
            {
                // Cards enter one after another, each 0.08 later than the one before, fading in
                // over 0.3 of openTimer while sliding up from 30 pixels lower.
                float delay = (float)i * 0.08f;
                float cardFade = Math.Max(0f, Math.Min((openTimer - delay) / 0.3f, 1f));
                float cardEased = EaseOutBack(cardFade);
                int row = i / columns;
                int column = i % columns;
                // Each row is centered on its own, so a short last row sits in the middle: with 3
                // columns and 5 cards the second row holds 2 cards, 580 wide, starting (960 - 580)
                // / 2 = 190 pixels into the panel.
                int rowCount = Math.Min(columns, cardCount - row * columns);
                int rowWidth = rowCount * 280 + (rowCount - 1) * 20;
                int cardX = panelX + (panelWidth - rowWidth) / 2 + column * 300;
                int cardY = cardsTop + row * 140;
                cardY += (int)((1f - cardEased) * 30f);
                Rectangle rectangle = new Rectangle(cardX, cardY, 280, 120);
                if (showingChallenges)
                {
                    // The rectangle is stored on the card before drawing, and Update hit-tests
                    // against it on the next frame.
                    challengeCards[i].A(rectangle);
                    float cardAlpha = cardFade * alpha;
                    DrawChallengeCard(spriteBatch, challengeCards[i], rectangle, i, time, cardAlpha);
                    // Selected modifiers get a pulsing gold outline 4 pixels outside the card,
                    // built from four 3-pixel bars, and a small aZq() label at the top right.
                    if (isChoosingModifiers && selectedModifiers.Contains(challengeCards[i].A()))
                    {
                        Texture2D texture = atlas.A();
                        Color color = Color.Gold * ((0.7f + 0.3f * (float)Math.Sin((double)(time * 4f))) * cardAlpha);
                        Rectangle outline = rectangle;
                        outline.Inflate(4, 4);
                        spriteBatch.Draw(texture, new Rectangle(outline.X, outline.Y, outline.Width, 3), color);
                        spriteBatch.Draw(texture, new Rectangle(outline.X, outline.Bottom - 3, outline.Width, 3), color);
                        spriteBatch.Draw(texture, new Rectangle(outline.X, outline.Y, 3, outline.Height), color);
                        spriteBatch.Draw(texture, new Rectangle(outline.Right - 3, outline.Y, 3, outline.Height), color);
                        string text = global::Localization.LocalizedText.aZq();
                        Vector2 textSize = font.MeasureString(text) * 0.6f;
                        spriteBatch.DrawString(font, text, new Vector2((float)rectangle.Right - textSize.X - 8f, (float)rectangle.Y + 6f), Color.Gold * cardAlpha, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                    }
                }
                else
                {
                    difficultyCards[i].A(rectangle);
                    DrawDifficultyCard(spriteBatch, difficultyCards[i], rectangle, i, time, cardFade * alpha);
                }
            }
            // The modifier footer shows the selection count against the GetNextLevel() cap and
            // places the confirm button inside the extra 90 pixels of panel height, 22 pixels
            // above the bottom.
            if (isChoosingModifiers)
            {
                int limit = global::Gameplay.MainGame.Instance().GetNextLevel();
                int selected = selectedModifiers.Count;
                string countText = global::Localization.LocalizedText.aZR() + selected + global::Localization.LocalizedText.cp() + limit + global::Localization.LocalizedText.aZr();
                Vector2 countSize = font.MeasureString(countText) * 0.78f;
                spriteBatch.DrawString(font, countText, new Vector2((float)panelX + ((float)panelWidth - countSize.X) / 2f, (float)(cardsTop + gridHeight + 18)), new Color(200, 190, 230) * alpha, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
                int buttonWidth = 280;
                int buttonHeight = 48;
                confirmModifiersBounds = new Rectangle(panelX + (panelWidth - buttonWidth) / 2, panelY + panelHeight - buttonHeight - 22, buttonWidth, buttonHeight);
                // Hover for this button reads MouseInput.A() directly, since Draw receives no
                // mouse state.
                bool hovered = confirmModifiersBounds.Contains(global::Boss.MouseInput.A().Position);
                Texture2D texture = atlas.A();
                spriteBatch.Draw(texture, new Rectangle(confirmModifiersBounds.X - 2, confirmModifiersBounds.Y - 2, buttonWidth + 4, buttonHeight + 4), (hovered ? Color.White : Color.Gold * 0.85f) * (0.8f * alpha));
                spriteBatch.Draw(texture, confirmModifiersBounds, new Color(12, 10, 22) * (0.96f * alpha));
                // With a selection the button shows 15 times the count, so 3 modifiers show 45;
                // with none it shows a separate text.
                string buttonText = ((selected <= 0) ? global::Localization.LocalizedText.aZS() : (global::Localization.LocalizedText.aZs() + 15 * selected + global::Localization.LocalizedText.aZT()));
                Vector2 buttonTextSize = font.MeasureString(buttonText) * 0.95f;
                spriteBatch.DrawString(font, buttonText, new Vector2((float)confirmModifiersBounds.X + ((float)buttonWidth - buttonTextSize.X) / 2f, (float)confirmModifiersBounds.Y + ((float)buttonHeight - buttonTextSize.Y) / 2f), (hovered ? Color.White : Color.Gold) * alpha, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
            }
            else
            {
                // Outside the modifier grid the button rectangle is emptied, so Update's Contains
                // test does not match it.
                confirmModifiersBounds = Rectangle.Empty;
            }
            // The tooltip is drawn only for the main grid, where hoveredIndex indexes
            // difficultyCards.
            if (!showingChallenges && hoveredIndex >= 0)
            {
                DrawTooltip(spriteBatch, difficultyCards[hoveredIndex], screenWidth, screenHeight);
            }
            DrawFooter(spriteBatch, panelX, panelY + panelHeight, panelWidth, alpha, isChoosingModifiers ? (global::Localization.LocalizedText.aZu()) : (isChoosingLevel ? (global::Localization.LocalizedText.aZU()) : (global::Localization.LocalizedText.aZt())));
            // The rank panel appears only with the main grid in ranked mode.
            if (isRankedMode && !showingChallenges)
            {
                DrawRankPanel(spriteBatch, screenWidth, screenHeight, alpha, time);
            }
            // The dialog is drawn last so it covers everything, and drawing it is what places its
            // buttons for Update.
            if (pendingConfirm != null)
            {
                DrawConfirmDialog(spriteBatch, screenWidth, screenHeight);
            }
        }

        /// <summary>
        /// Draws the modal dialog centered on screen and records the yes and no rectangles Update
        /// tests. Width is at least 440 and grows with the text: a message 500 wide after scaling,
        /// with a narrower hint, gives 580. If atlas.A() is null it returns before setting the
        /// rectangles, and only a right click closes the dialog then.
        /// </summary>
        private void DrawConfirmDialog(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
        {
            if (atlas.A() == null)
            {
                return;
            }
            // The dialog fades in over the first 0.15 of confirmTimer, before the 0.2 point at
            // which yes starts to accept clicks.
            float fade = Math.Min(confirmTimer / 0.15f, 1f);
            Point mousePosition = global::Boss.MouseInput.A().Position;
            spriteBatch.Draw(atlas.A(), new Rectangle(0, 0, screenWidth, screenHeight), Color.Black * (0.6f * fade));
            string title = global::Localization.LocalizedText.aZV();
            Vector2 titleSize = font.MeasureString(title) * 1.2f;
            Vector2 textSize = font.MeasureString(confirmText) * 1.05f;
            Vector2 hintSize = font.MeasureString(global::Localization.LocalizedText.aZv()) * 0.7f;
            int dialogWidth = (int)Math.Max(440f, Math.Max(textSize.X, hintSize.X) + 80f);
            int dialogHeight = 250;
            Rectangle dialog = new Rectangle((screenWidth - dialogWidth) / 2, (screenHeight - dialogHeight) / 2, dialogWidth, dialogHeight);
            Rectangle glow = dialog;
            glow.Inflate(6, 6);
            spriteBatch.Draw(atlas.A(), glow, confirmColor * (0.25f * fade));
            Rectangle border = dialog;
            border.Inflate(2, 2);
            spriteBatch.Draw(atlas.A(), border, goldColor * (0.85f * fade));
            spriteBatch.Draw(atlas.A(), dialog, backgroundColor * (0.98f * fade));
            DrawCorners(spriteBatch, dialog, fade);
            spriteBatch.DrawString(font, title, new Vector2((float)dialog.Center.X - titleSize.X / 2f, (float)dialog.Y + 24f), goldColor * fade, 0f, Vector2.Zero, 1.2f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, confirmText, new Vector2((float)dialog.Center.X - textSize.X / 2f, (float)dialog.Y + 78f), confirmColor * fade, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, global::Localization.LocalizedText.aZv(), new Vector2((float)dialog.Center.X - hintSize.X / 2f, (float)dialog.Y + 122f), new Color(200, 190, 230) * fade, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            int buttonWidth = 160;
            int buttonHeight = 46;
            int gap = 30;
            int buttonY = dialog.Bottom - buttonHeight - 26;
            // Buttons are 160 wide with a 30 gap centered on the dialog, yes left of center and no
            // right of it, 26 pixels above the bottom edge.
            confirmYesBounds = new Rectangle(dialog.Center.X - gap / 2 - buttonWidth, buttonY, buttonWidth, buttonHeight);
            confirmNoBounds = new Rectangle(dialog.Center.X + gap / 2, buttonY, buttonWidth, buttonHeight);
            DrawButton(spriteBatch, confirmYesBounds, global::Localization.LocalizedText.aZW(), Color.LimeGreen, confirmYesBounds.Contains(mousePosition), fade);
            DrawButton(spriteBatch, confirmNoBounds, global::Localization.LocalizedText.aZw(), new Color(255, 90, 90), confirmNoBounds.Contains(mousePosition), fade);
        }

        /// <summary>
        /// Draws a bordered button; on hover the border and text turn white and the fill mixes 30%
        /// of the accent into the background.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string text, Color color, bool hovered, float alpha)
        {
            Texture2D texture = atlas.A();
            Rectangle border = bounds;
            border.Inflate(2, 2);
            spriteBatch.Draw(texture, border, ((hovered ? Color.White : (color * 0.85f)) * alpha));
            spriteBatch.Draw(texture, bounds, ((hovered ? Color.Lerp(backgroundColor, color, 0.3f) : backgroundColor) * alpha));
            Vector2 textSize = font.MeasureString(text) * 0.95f;
            spriteBatch.DrawString(font, text, new Vector2((float)bounds.Center.X - textSize.X / 2f, (float)bounds.Center.Y - textSize.Y / 2f), ((hovered ? Color.White : color) * alpha), 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws a 350 wide side panel of rank tiers; its height is 96 + 58 per tier + 14, which is
        /// 400 for five tiers. It sits 18 pixels right of the main panel, pulled left to stay 8
        /// pixels inside the screen, and is skipped when that overlaps the panel by more than 40
        /// pixels: a 1280 screen with the panel ending at 1120 gives x = min(1138, 922) = 922, so
        /// nothing is drawn.
        /// </summary>
        private void DrawRankPanel(SpriteBatch spriteBatch, int screenWidth, int screenHeight, float alpha, float time)
        {
            Texture2D texture = atlas.A();
            if (texture == null)
            {
                return;
            }
            int panelWidth = 350;
            int panelHeight = 96 + RankTiers.Length * 58 + 14;
            int x = Math.Min(panelBounds.Right + 18, screenWidth - panelWidth - 8);
            int y = Math.Max(8, panelBounds.Center.Y - panelHeight / 2);
            if (x < panelBounds.Right - 40)
            {
                return;
            }
            Rectangle panel = new Rectangle(x, y, panelWidth, panelHeight);
            bool signedIn = global::Game.Ui.AccountSession.B();
            // rank is -1 when AccountSession.B() is false, so no tier counts as reached and none
            // pulses; otherwise it is AccountSession.A() clamped to 0..5.
            int rank = ((!signedIn) ? (-1) : Math.Clamp(global::Game.Ui.AccountSession.A(), 0, 5));
            Rectangle border = panel;
            border.Inflate(2, 2);
            spriteBatch.Draw(texture, border, goldColor * (0.55f * alpha));
            spriteBatch.Draw(texture, panel, backgroundColor * (0.96f * alpha));
            string title = global::Localization.LocalizedText.aZX();
            Vector2 titleSize = font.MeasureString(title) * 0.95f;
            spriteBatch.DrawString(font, title, new Vector2(panel.Center.X - titleSize.X / 2f, panel.Y + 14), goldColor * alpha, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
            string status = ((!signedIn) ? global::Localization.LocalizedText.aZx() : (global::Localization.LocalizedText.aZY() + global::Game.Ui.AccountSession.C()));
            Vector2 statusSize = font.MeasureString(status) * 0.7f;
            spriteBatch.DrawString(font, status, new Vector2(panel.Center.X - statusSize.X / 2f, panel.Y + 48), new Color(200, 190, 230) * (0.9f * alpha), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            spriteBatch.Draw(texture, new Rectangle(panel.X + 20, panel.Y + 76, panel.Width - 40, 2), goldColor * (0.5f * alpha));
            int rowY = panel.Y + 90;
            for (int i = 0; i < RankTiers.Length; i++)
            {
                (int rollIndex, string label, string desc) tier = RankTiers[i];
                int tierIndex = tier.rollIndex;
                string label = tier.label;
                string description = tier.desc;
                // A tier is reached when rank is at least its index; the first tier not reached,
                // index rank + 1, gets a pulsing highlight instead.
                bool reached = rank >= tierIndex;
                // AccountSession.pqn is indexed by tier index, so it needs entries up to index 5.
                string tierName = global::Game.Ui.AccountSession.pqn[tierIndex].ToUpper();
                Color nameColor = (reached ? goldColor : new Color(120, 112, 140));
                Color labelColor = (reached ? Color.White : new Color(140, 130, 170));
                Color descriptionColor = (reached ? new Color(200, 190, 230) : new Color(110, 102, 130));
                if (reached)
                {
                    spriteBatch.Draw(texture, new Rectangle(panel.X + 10, rowY - 4, panel.Width - 20, 50), goldColor * (0.07f * alpha));
                }
                else if (rank >= 0 && tierIndex == rank + 1)
                {
                    float pulse = 0.5f + 0.5f * (float)Math.Sin((double)(time * 3f));
                    spriteBatch.Draw(texture, new Rectangle(panel.X + 10, rowY - 4, panel.Width - 20, 50), new Color(180, 100, 255) * (0.1f * pulse * alpha));
                }
                spriteBatch.DrawString(font, tierName, new Vector2(panel.X + 20, rowY), nameColor * alpha, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                string prefix = (reached ? global::Localization.LocalizedText.aZZ() : global::Localization.LocalizedText.aZy());
                spriteBatch.DrawString(font, prefix + label, new Vector2(panel.X + 112, rowY - 2), labelColor * alpha, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, description, new Vector2(panel.X + 112, rowY + 22), descriptionColor * alpha, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
                // Rows are 58 apart, matching the per-tier height in the panel size above.
                rowY += 58;
            }
        }

        /// <summary>
        /// Draws the panel frame: three glow layers 16, 10 and 4 pixels out at 0.3, 0.5 and full
        /// strength of a glow pulsing between 0.15 and 0.25, then the border, the fill, a thin gold
        /// top highlight and the corner brackets.
        /// </summary>
        private void DrawPanel(SpriteBatch spriteBatch, Rectangle bounds, float time, float alpha)
        {
            float pulse = (float)(Math.Sin((double)(time * 2f)) * 0.5 + 0.5);
            float glow = (0.15f + pulse * 0.1f) * alpha;
            Rectangle outer = bounds;
            outer.Inflate(16, 16);
            spriteBatch.Draw(atlas.A(), outer, glowColor * (glow * 0.3f));
            Rectangle middle = bounds;
            middle.Inflate(10, 10);
            spriteBatch.Draw(atlas.A(), middle, glowColor * (glow * 0.5f));
            Rectangle inner = bounds;
            inner.Inflate(4, 4);
            spriteBatch.Draw(atlas.A(), inner, glowColor * glow);
            Rectangle border = bounds;
            border.Inflate(2, 2);
            spriteBatch.Draw(atlas.A(), border, borderColor * (0.8f * alpha));
            spriteBatch.Draw(atlas.A(), bounds, backgroundColor * (0.97f * alpha));
            Rectangle highlight = new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, 3);
            spriteBatch.Draw(atlas.A(), highlight, goldColor * (0.2f * alpha));
            DrawCorners(spriteBatch, bounds, alpha);
        }

        /// <summary>
        /// Draws an L-shaped bracket at each corner from two bars 20 long and 3 thick, all inside
        /// the rectangle.
        /// </summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle bounds, float alpha)
        {
            int length = 20;
            int thickness = 3;
            Color color = goldColor * (0.9f * alpha);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.X, bounds.Y, length, thickness), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.X, bounds.Y, thickness, length), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(atlas.A(), new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
        }

        private void DrawTitle(SpriteBatch spriteBatch, int x, int y, int width, float time, float alpha, string title)
        {
            float scale = 1.4f;
            Vector2 titleSize = font.MeasureString(title) * scale;
            float centerX = (float)x + (float)width / 2f;
            Vector2 position = new Vector2(centerX - titleSize.X / 2f, (float)y + 25f);
            float pulse = (float)(Math.Sin((double)(time * 3f)) * 0.5 + 0.5);
            spriteBatch.DrawString(font, title, position + new Vector2(2f, 2f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, position + Vector2.One, glowColor * (0.5f * alpha * pulse), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, position, goldColor * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            int lineWidth = (int)(titleSize.X * 0.8f);
            int lineX = (int)(centerX - (float)(lineWidth / 2));
            int lineY = (int)(position.Y + titleSize.Y + 8f);
            Rectangle line = new Rectangle(lineX, lineY, lineWidth, 2);
            spriteBatch.Draw(atlas.A(), line, goldColor * (0.6f * alpha));
            Rectangle underline = new Rectangle(lineX + lineWidth / 4, lineY + 5, lineWidth / 2, 1);
            spriteBatch.Draw(atlas.A(), underline, glowColor * (0.4f * alpha));
        }

        /// <summary>
        /// Draws one main-grid card scaled about its center by its hover scale: at 1.05 a 280 by
        /// 120 card becomes 294 by 126, shifted 7 and 3 pixels up-left. Locked cards get a gray
        /// accent, a dark overlay and a centered aZz() label. The right-hand badge is the score
        /// badge in ranked mode, and the challenge badge for Impossible and Legendary otherwise.
        /// </summary>
        private void DrawDifficultyCard(SpriteBatch spriteBatch, q card, Rectangle bounds, int index, float time, float alpha)
        {
            // Cards still waiting for their entrance delay have alpha 0 and are skipped, though
            // Draw has already stored their rectangle.
            if (alpha <= 0f)
            {
                return;
            }
            float glow = cardGlow[index];
            float scale = cardScale[index];
            bool hovered = index == hoveredIndex;
            bool locked = IsLocked(card.A());
            Color color = (locked ? new Color(115, 115, 115) : card.a().B());
            int width = (int)((float)bounds.Width * scale);
            int height = (int)((float)bounds.Height * scale);
            int offsetX = (bounds.Width - width) / 2;
            int offsetY = (bounds.Height - height) / 2;
            Rectangle rectangle = new Rectangle(bounds.X + offsetX, bounds.Y + offsetY, width, height);
            if (glow > 0f)
            {
                Rectangle glowBounds = rectangle;
                glowBounds.Inflate(8, 8);
                spriteBatch.Draw(atlas.A(), glowBounds, color * (0.4f * glow * alpha));
            }
            Rectangle border = rectangle;
            border.Inflate(2, 2);
            Color edgeColor = (hovered ? color : borderColor);
            spriteBatch.Draw(atlas.A(), border, edgeColor * (0.8f * alpha));
            Color fillColor = (hovered ? Color.Lerp(backgroundColor, color, 0.15f) : backgroundColor);
            spriteBatch.Draw(atlas.A(), rectangle, fillColor * (0.95f * alpha));
            Rectangle accent = new Rectangle(rectangle.X, rectangle.Y, 5, rectangle.Height);
            spriteBatch.Draw(atlas.A(), accent, color * (0.9f * alpha));
            Rectangle highlight = new Rectangle(rectangle.X + 5, rectangle.Y + 2, rectangle.Width - 10, 2);
            spriteBatch.Draw(atlas.A(), highlight, Color.White * (0.1f * alpha));
            float titleScale = 1.2f;
            // The title is the profile's A() text in upper case over a 1-pixel shadow, with the
            // card's b() text just beneath it.
            string title = card.a().A().ToUpper();
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2(rectangle.X + 20, rectangle.Y + 15);
            spriteBatch.DrawString(font, title, titlePosition + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePosition, color * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            float subtitleScale = 0.7f;
            Vector2 subtitlePosition = new Vector2(rectangle.X + 20, titlePosition.Y + titleSize.Y + 2f);
            spriteBatch.DrawString(font, card.b(), subtitlePosition, Color.Gray * (0.9f * alpha), 0f, Vector2.Zero, subtitleScale, SpriteEffects.None, 0f);
            DrawStats(spriteBatch, card, rectangle, alpha);
            if (isRankedMode)
            {
                DrawScoreBadge(spriteBatch, card, rectangle, time, alpha);
            }
            else if (IsChallengeDifficulty(card.A()))
            {
                DrawChallengeBadge(spriteBatch, rectangle, time, alpha);
            }
            if (locked)
            {
                spriteBatch.Draw(atlas.A(), rectangle, Color.Black * (0.55f * alpha));
                string lockedText = global::Localization.LocalizedText.aZz();
                float lockedScale = 0.8f;
                Vector2 lockedSize = font.MeasureString(lockedText) * lockedScale;
                Vector2 lockedPosition = new Vector2((float)rectangle.Center.X - lockedSize.X / 2f, (float)rectangle.Center.Y - lockedSize.Y / 2f);
                spriteBatch.DrawString(font, lockedText, lockedPosition + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, lockedScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, lockedText, lockedPosition, new Color(255, 200, 100) * alpha, 0f, Vector2.Zero, lockedScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws a level or modifier card with the same scaling, glow, border and accent as a
        /// difficulty card, in the card's own color. It adds a detail line near the bottom, gray
        /// when the card's A() is 1 or less and orange-red above, and an azA() tag with A() at the
        /// top right.
        /// </summary>
        private void DrawChallengeCard(SpriteBatch spriteBatch, ChallengeCard card, Rectangle bounds, int index, float time, float alpha)
        {
            if (alpha <= 0f)
            {
                return;
            }
            float glow = challengeGlow[index];
            float scale = challengeScale[index];
            bool hovered = index == hoveredIndex;
            Color color = card.C();
            int width = (int)((float)bounds.Width * scale);
            int height = (int)((float)bounds.Height * scale);
            int offsetX = (bounds.Width - width) / 2;
            int offsetY = (bounds.Height - height) / 2;
            Rectangle rectangle = new Rectangle(bounds.X + offsetX, bounds.Y + offsetY, width, height);
            if (glow > 0f)
            {
                Rectangle glowBounds = rectangle;
                glowBounds.Inflate(8, 8);
                spriteBatch.Draw(atlas.A(), glowBounds, color * (0.4f * glow * alpha));
            }
            Rectangle border = rectangle;
            border.Inflate(2, 2);
            Color edgeColor = (hovered ? color : borderColor);
            spriteBatch.Draw(atlas.A(), border, edgeColor * (0.8f * alpha));
            Color fillColor = (hovered ? Color.Lerp(backgroundColor, color, 0.15f) : backgroundColor);
            spriteBatch.Draw(atlas.A(), rectangle, fillColor * (0.95f * alpha));
            spriteBatch.Draw(atlas.A(), new Rectangle(rectangle.X, rectangle.Y, 5, rectangle.Height), color * (0.9f * alpha));
            spriteBatch.Draw(atlas.A(), new Rectangle(rectangle.X + 5, rectangle.Y + 2, rectangle.Width - 10, 2), Color.White * (0.1f * alpha));
            float titleScale = 1.2f;
            Vector2 titlePosition = new Vector2(rectangle.X + 20, rectangle.Y + 15);
            Vector2 titleSize = font.MeasureString(card.a()) * titleScale;
            spriteBatch.DrawString(font, card.a(), titlePosition + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, card.a(), titlePosition, color * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            Vector2 subtitlePosition = new Vector2(rectangle.X + 20, titlePosition.Y + titleSize.Y + 2f);
            spriteBatch.DrawString(font, card.B(), subtitlePosition, Color.Gray * (0.9f * alpha), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            float detailScale = 0.62f;
            int detailY = rectangle.Y + rectangle.Height - 32;
            int detailX = rectangle.X + 20;
            Color detailColor = ((card.A() <= 1) ? Color.Gray : Color.OrangeRed);
            spriteBatch.DrawString(font, card.b(), new Vector2(detailX, detailY), detailColor * (0.95f * alpha), 0f, Vector2.Zero, detailScale, SpriteEffects.None, 0f);
            string levelText = global::Localization.LocalizedText.azA() + card.A();
            float levelScale = 0.7f;
            Vector2 levelSize = font.MeasureString(levelText) * levelScale;
            Vector2 levelPosition = new Vector2((float)rectangle.Right - levelSize.X - 18f, (float)rectangle.Y + 16f);
            spriteBatch.DrawString(font, levelText, levelPosition + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, levelText, levelPosition, goldColor * alpha, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Writes two percentages on the bottom line of a difficulty card, each as (value - 1) *
        /// 100 truncated to an int. For b(), 1.5 gives the bm() prefix and 50 in lime green, 0.75
        /// gives -25 in orange-red, and exactly 1 counts as positive. For C() the colors are
        /// reversed and the prefix needs a value above 1, so 1 shows a plain 0 in lime green.
        /// </summary>
        private void DrawStats(SpriteBatch spriteBatch, q card, Rectangle bounds, float alpha)
        {
            float scale = 0.65f;
            int y = bounds.Y + bounds.Height - 35;
            int x = bounds.X + 20;
            DifficultyProfile profile = card.a();
            string firstText;
            if (profile.b() >= 1f)
            {
                int percent = (int)((profile.b() - 1f) * 100f);
                firstText = global::Localization.LocalizedText.bm() + percent + global::Localization.LocalizedText.aza();
            }
            else
            {
                firstText = ((int)((profile.b() - 1f) * 100f)).ToString() + global::Localization.LocalizedText.aza();
            }
            Color firstColor = ((profile.b() >= 1f) ? Color.LimeGreen : Color.OrangeRed);
            spriteBatch.DrawString(font, firstText, new Vector2(x, y), firstColor * (0.9f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            string secondText;
            if (profile.C() > 1f)
            {
                int percent = (int)((profile.C() - 1f) * 100f);
                secondText = global::Localization.LocalizedText.bm() + percent + global::Localization.LocalizedText.azB();
            }
            else
            {
                int percent = (int)((profile.C() - 1f) * 100f);
                secondText = percent + global::Localization.LocalizedText.azB();
            }
            Color secondColor = ((profile.C() > 1f) ? Color.OrangeRed : Color.LimeGreen);
            // The second stat starts 20 pixels after the measured end of the first.
            Vector2 firstSize = font.MeasureString(firstText) * scale;
            spriteBatch.DrawString(font, secondText, new Vector2((float)x + firstSize.X + 20f, y), secondColor * (0.9f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Ranked-mode badge showing ScoreCalculator.A for the card's difficulty, formatted with
        /// the jX() format string and right-aligned at the top. It is gold with a pulsing glow
        /// while ranked play is active, and gray with the azC() hint beneath it otherwise.
        /// </summary>
        private void DrawScoreBadge(SpriteBatch spriteBatch, q card, Rectangle bounds, float time, float alpha)
        {
            bool rankedActive = global::Gameplay.MainGame.Instance().IsRankedActive();
            // The card's difficulty is passed as its enum's integer value.
            float multiplier = global::Boss.ScoreCalculator.A((int)card.A());
            string text = global::Localization.LocalizedText.Fi() + multiplier.ToString(global::Localization.LocalizedText.jX()) + global::Localization.LocalizedText.azb();
            float scale = 0.62f;
            Vector2 textSize = font.MeasureString(text) * scale;
            Rectangle badge = new Rectangle(bounds.Right - (int)textSize.X - 20, bounds.Y + 12, (int)textSize.X + 12, (int)textSize.Y + 6);
            Color color = (rankedActive ? Color.Gold : new Color(120, 120, 140));
            if (rankedActive)
            {
                float pulse = (float)(Math.Sin((double)(time * 3f)) * 0.5 + 0.5);
                Rectangle glow = badge;
                glow.Inflate(3, 3);
                spriteBatch.Draw(atlas.A(), glow, color * (0.35f * pulse * alpha));
            }
            spriteBatch.Draw(atlas.A(), badge, new Color(12, 10, 22) * (0.9f * alpha));
            spriteBatch.Draw(atlas.A(), new Rectangle(badge.X, badge.Y, badge.Width, 1), color * (0.8f * alpha));
            spriteBatch.Draw(atlas.A(), new Rectangle(badge.X, badge.Bottom - 1, badge.Width, 1), color * (0.8f * alpha));
            spriteBatch.DrawString(font, text, new Vector2(badge.X + 6, badge.Y + 3), color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            if (!rankedActive)
            {
                string hint = global::Localization.LocalizedText.azC();
                float hintScale = 0.5f;
                Vector2 hintSize = font.MeasureString(hint) * hintScale;
                spriteBatch.DrawString(font, hint, new Vector2((float)badge.Right - hintSize.X, (float)badge.Bottom + 2f), color * (0.8f * alpha), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Crimson badge with the azc() text at the top right, its glow pulsing with the sine of
        /// time * 4.
        /// </summary>
        private void DrawChallengeBadge(SpriteBatch spriteBatch, Rectangle bounds, float time, float alpha)
        {
            float pulse = (float)(Math.Sin((double)(time * 4f)) * 0.5 + 0.5);
            string text = global::Localization.LocalizedText.azc();
            float scale = 0.6f;
            Vector2 textSize = font.MeasureString(text) * scale;
            Rectangle badge = new Rectangle(bounds.Right - (int)textSize.X - 20, bounds.Y + 12, (int)textSize.X + 12, (int)textSize.Y + 6);
            Rectangle glow = badge;
            glow.Inflate(3, 3);
            spriteBatch.Draw(atlas.A(), glow, Color.Crimson * (0.5f * pulse * alpha));
            spriteBatch.Draw(atlas.A(), badge, Color.Crimson * (0.8f * alpha));
            Vector2 textPosition = new Vector2(badge.X + 6, badge.Y + 3);
            spriteBatch.DrawString(font, text, textPosition, Color.White * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Shows the hovered profile's a() text, one row per newline-separated line, sized to the
        /// widest line plus 15 pixels of padding each side. It sits 20 pixels right of the panel,
        /// level with the card's top, and flips left of the panel when it would reach within 20
        /// pixels of the right screen edge. The first line takes the profile color; lines starting
        /// with bm() or bZ(), or containing azc(), take their own colors.
        /// </summary>
        private void DrawTooltip(SpriteBatch spriteBatch, q card, int screenWidth, int screenHeight)
        {
            DifficultyProfile profile = card.a();
            string[] lines = profile.a().Split('\n');
            float scale = 0.85f;
            // Row height is the font's line spacing at 0.85 scale plus 4.
            float lineHeight = (float)font.LineSpacing * scale + 4f;
            float maxWidth = 0f;
            foreach (string line in lines)
            {
                float lineWidth = font.MeasureString(line).X * scale;
                if (lineWidth > maxWidth)
                {
                    maxWidth = lineWidth;
                }
            }
            int padding = 15;
            int width = (int)maxWidth + padding * 2;
            int height = (int)((float)lines.Length * lineHeight) + padding * 2;
            int x = panelBounds.Right + 20;
            int y = card.C().Y;
            if (x + width > screenWidth - 20)
            {
                x = panelBounds.X - width - 20;
            }
            Rectangle tooltip = new Rectangle(x, y, width, height);
            Rectangle outer = tooltip;
            outer.Inflate(4, 4);
            spriteBatch.Draw(atlas.A(), outer, profile.B() * 0.3f);
            Rectangle border = tooltip;
            border.Inflate(2, 2);
            spriteBatch.Draw(atlas.A(), border, profile.B() * 0.6f);
            spriteBatch.Draw(atlas.A(), tooltip, backgroundColor * 0.97f);
            Rectangle accent = new Rectangle(tooltip.X, tooltip.Y, 4, tooltip.Height);
            spriteBatch.Draw(atlas.A(), accent, profile.B() * 0.8f);
            int textX = tooltip.X + padding;
            int textY = tooltip.Y + padding;
            for (int j = 0; j < lines.Length; j++)
            {
                Color color = ((j == 0) ? profile.B() : (Color.White * 0.9f));
                if (lines[j].StartsWith(global::Localization.LocalizedText.bm()))
                {
                    color = Color.LimeGreen;
                }
                else if (lines[j].StartsWith(global::Localization.LocalizedText.bZ()))
                {
                    color = Color.OrangeRed;
                }
                else if (lines[j].Contains(global::Localization.LocalizedText.azc()))
                {
                    color = Color.Crimson;
                }
                Vector2 position = new Vector2(textX, (float)textY + (float)j * lineHeight);
                spriteBatch.DrawString(font, lines[j], position + Vector2.One, Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, lines[j], position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Centers hint text 15 pixels below the given y, which Draw passes as the panel's bottom
        /// edge.
        /// </summary>
        private void DrawFooter(SpriteBatch spriteBatch, int x, int y, int width, float alpha, string text)
        {
            float scale = 0.7f;
            Vector2 textSize = font.MeasureString(text) * scale;
            Vector2 position = new Vector2((float)x + ((float)width - textSize.X) / 2f, (float)y + 15f);
            spriteBatch.DrawString(font, text, position, Color.Gray * (0.7f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Ease-out-back curve: 0 at t = 0 and 1 at t = 1, rising past 1 in between (about 1.1 at t
        /// = 0.6) before settling back.
        /// </summary>
        private float EaseOutBack(float t)
        {
            return 1f + 2.70158f * (float)Math.Pow((double)(t - 1f), 3d) + 1.70158f * (float)Math.Pow((double)(t - 1f), 2d);
        }

        public void DrawBackdrop(SpriteBatch spriteBatch)
        {
        }

        /// <summary>Whether the mouse is currently over the picker panel.</summary>
        public bool IsMouseOverPanel()
        {
            if (!isOpen)
            {
                return false;
            }
            // Tests against panelBounds from the last Draw, so the answer follows the layout drawn
            // in the previous frame.
            MouseState mouse = global::Boss.MouseInput.A();
            Point point = new Point(mouse.X, mouse.Y);
            return panelBounds.Contains(point);
        }

        /// <summary>
        /// The five modifier choices, numbered 0 to 4; that number is what goes into
        /// selectedModifiers and on to SetActiveSlots.
        /// </summary>
        private static readonly (int num, string name, string desc, Microsoft.Xna.Framework.Color accent2)[] ModifierOptions = new (int num, string name, string desc, Microsoft.Xna.Framework.Color accent2)[]
        {
        (0, global::Localization.LocalizedText.azD(), global::Localization.LocalizedText.azd(), new Microsoft.Xna.Framework.Color(255, 90, 90)),
        (1, global::Localization.LocalizedText.azE(), global::Localization.LocalizedText.aze(), new Microsoft.Xna.Framework.Color(120, 220, 120)),
        (2, global::Localization.LocalizedText.azF(), global::Localization.LocalizedText.azf(), new Microsoft.Xna.Framework.Color(255, 200, 80)),
        (3, global::Localization.LocalizedText.azG(), global::Localization.LocalizedText.azg(), new Microsoft.Xna.Framework.Color(110, 220, 255)),
        (4, global::Localization.LocalizedText.azH(), global::Localization.LocalizedText.azh(), new Microsoft.Xna.Framework.Color(185, 110, 255))
        };

        /// <summary>
        /// Tiers 1 to 5 of the rank panel; the first value is compared with the account rank and
        /// indexes AccountSession.pqn.
        /// </summary>
        private static readonly (int rollIndex, string label, string desc)[] RankTiers = new (int rollIndex, string label, string desc)[]
        {
        (1, global::Localization.LocalizedText.azI(), global::Localization.LocalizedText.azi()),
        (2, global::Localization.LocalizedText.azJ(), global::Localization.LocalizedText.azj()),
        (3, global::Localization.LocalizedText.azK(), global::Localization.LocalizedText.azk()),
        (4, global::Localization.LocalizedText.azL(), global::Localization.LocalizedText.azl()),
        (5, global::Localization.LocalizedText.azM(), global::Localization.LocalizedText.azm())
        };
    }
}
