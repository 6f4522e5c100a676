/*
 * Runs a modal difficulty picker for the shared GameSession: Update reads the mouse to drive hover
 * animation and clicks, Draw lays out and paints whichever screen is active, and a chosen tier
 * flows through Apply into the session. Three screens share one panel: the tier cards, an
 * option-level screen for Impossible or Legendary built by SetupOptions, and, in legendary-only
 * mode, a sacrifice picker that refills the same optionCards list. Hit rectangles are written by
 * Draw and read by the next Update, so nothing can be hovered or clicked until a frame has been
 * drawn. Each selection path ends by closing the menu, setting showPreview and calling Apply,
 * which rescales the player's gold, replaces the session difficulty settings and starts the match.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using Effects2;

namespace Menus
{
    /// <summary>
    /// Difficulty selection overlay with tier cards, per-tier option levels and the legendary sacrifice picker.
    /// </summary>
    /// <remarks>Selecting a tier applies its loot, health and damage modifiers to the running game session.
    /// Impossible and Legendary open a second screen with option levels; in legendary-only mode the Legendary card
    /// opens a sacrifice picker and a milestone panel is shown beside the cards.</remarks>
    internal class DifficultyMenu
    {
        /// <summary>
        /// Gates both Update and Draw, which return at once while it is false; set by Open and
        /// cleared by Close and by each of the three selection paths.
        /// </summary>
        private bool isOpen = false;
        private Rectangle panelRect;
        private SpriteFont font;
        private ArtCatalog art;
        /// <summary>
        /// Starts at Normal and changes only through SetSelectedDifficulty; every selection path
        /// sets it before Apply, because Apply reads it to decide which level adjustments and
        /// session flags to use.
        /// </summary>
        private DifficultyLevel selectedDifficulty = DifficultyLevel.Normal;
        /// <summary>
        /// False from Open until a tier is picked, so callers can tell a menu that ended in a
        /// choice from one that was only closed.
        /// </summary>
        private bool showPreview = false;
        /// <summary>
        /// Index into cards on the tier screen, or into optionCards on the option and sacrifice
        /// screens; -1 when the mouse is over no card. Recomputed by every Update and read by Draw
        /// for highlighting and the tooltip.
        /// </summary>
        private int hoveredIndex = -1;

        // Animation state
        private float[] hoverAmounts;
        /// <summary>
        /// Per-card draw scale easing between 1 and 1.05, paired with hoverAmounts (glow strength 0
        /// to 1); both are reallocated with one slot per entry of cards whenever SetupCards runs,
        /// so hoveredIndex always fits them.
        /// </summary>
        private float[] scaleAmounts;

        /// <summary>
        /// Counts down after each screen change; left clicks are ignored until it reaches zero, so
        /// the press that opened a screen cannot also choose something on it.
        /// </summary>
        private float clickCooldown = 0f;
        private const float clickDelay = 0.5f;
        /// <summary>
        /// Climbs by the update step until it passes entryDuration; Draw divides the two for the
        /// fade, so 0.3 gives half opacity, and uses it again to stagger each card's entry.
        /// </summary>
        private float entryProgress = 0f;
        private const float entryDuration = 0.6f;
        private float animTimer = 0f;

        /// <summary>
        /// Card size and gap feed the grid layout in Draw; one column plus its gap takes 300 px.
        /// </summary>
        private const int cardWidth = 280;
        private const int cardHeight = 120;
        private const int cardGap = 20;

        // cosmetics
        private readonly Color neonPurple = new(138, 43, 226);
        private readonly Color neonGold = new(255, 215, 0);
        private readonly Color neonCrimson = new(75, 0, 130);
        private readonly Color panelBg = new(12, 10, 22);
        /// <summary>
        /// One entry per visible tier, in Easy-to-Legendary order minus tiers hidden by the
        /// constructor flags; Draw writes each Bounds and Update hit-tests them.
        /// </summary>
        private readonly List<LevelSelection> cards = [];

        /// <summary>
        /// Option counts for the Impossible and Legendary screens; the name, tip and colour arrays
        /// in SetupOptions hold exactly these many entries.
        /// </summary>
        public const int BaseSlotCount = 5;
        public const int LegendarySlotCount = 7;

        /// <summary>
        /// Only one of these two levels is above 1 after any selection; the path that sets one
        /// resets the other to 1.
        /// </summary>
        private int impossibleLevel = 1;
        private int legendaryLevel = 1;

        /// <summary>
        /// Tier the option screen was opened for; ChooseOptionLevel applies the picked level to it
        /// and Draw shows its uppercased name as the title.
        /// </summary>
        private DifficultyLevel optionsSource = DifficultyLevel.Impossible;

        /// <summary>
        /// With choosingSacrifices false as well, the tier cards are shown; either flag true
        /// switches Update and Draw to optionCards.
        /// </summary>
        private bool showingOptions = false;
        /// <summary>
        /// Shared by the option-level screen and the sacrifice picker and rebuilt each time one
        /// opens; every Area stays Empty until Draw lays the cards out.
        /// </summary>
        private readonly List<MenuItem> optionCards = [];

        /// <summary>
        /// Sized for the largest item set in SetupOptions, so the same arrays serve five options,
        /// seven options or five sacrifices.
        /// </summary>
        private float[] optionHoverAmounts;
        private float[] optionScaleAmounts;

        // sacrifice picker (legendary-only mode)
        private bool choosingSacrifices = false;
        /// <summary>
        /// Holds sacrificeOptions indexes 0 to 4; as a set, a second click on the same entry
        /// removes it instead of adding a duplicate. Cleared only when the picker opens, so
        /// CommitSacrifices can still count it after Apply.
        /// </summary>
        private readonly HashSet<int> selectedSacrifices = [];
        /// <summary>
        /// Written by Draw while the picker is shown and reset to Empty otherwise, so Update's
        /// confirm test cannot match a button that is not on screen.
        /// </summary>
        private Rectangle confirmBtnRect = Rectangle.Empty;

        /// <summary>
        /// Per-tier style: Apply multiplies the player's gold by Scale, DrawCardStats shows Scale
        /// as the loot change and Spacing as the health change, FontName is the tier name and
        /// FontVariant holds the newline-separated tooltip text.
        /// </summary>
        private readonly Dictionary<DifficultyLevel, TextStyle> infoByDifficulty;

        /// <summary>
        /// Set once in the constructor; basicTiersOnly removes the Impossible and Legendary cards,
        /// legendaryOnly removes Impossible and routes Legendary to the sacrifice picker.
        /// </summary>
        private readonly bool basicTiersOnly;
        private readonly bool legendaryOnly;

        /// <summary>
        /// The first value is what ends up in MenuItem.Index, in selectedSacrifices and finally in
        /// ApplyUnlocks; the colour tints the picker card.
        /// </summary>
        private static readonly (int index, string name, string tip, Color color)[] sacrificeOptions =
        [
            (0, StringTable.SacrificeEasyName(), StringTable.SacrificeEasyTip(), new Color(255, 90, 90)),
            (1, StringTable.SacrificeNormalName(), StringTable.SacrificeNormalTip(), new Color(120, 220, 120)),
            (2, StringTable.SacrificeHardName(), StringTable.SacrificeHardTip(), new Color(255, 200, 80)),
            (3, StringTable.SacrificeNightmareName(), StringTable.SacrificeNightmareTip(), new Color(110, 220, 255)),
            (4, StringTable.SacrificeImpossibleName(), StringTable.SacrificeImpossibleTip(), new Color(185, 110, 255))
        ];

        /// <summary>
        /// Tier numbers 1 to 5 are compared with the player's clamped level to mark rows as reached
        /// and are also used as indexes into PlayerProfile.RankNames.
        /// </summary>
        private static readonly (int tier, string name, string tip)[] legendaryMilestones =
        [
            (1, StringTable.Milestone1Name(), StringTable.Milestone1Tip()),
            (2, StringTable.Milestone2Name(), StringTable.Milestone2Tip()),
            (3, StringTable.Milestone3Name(), StringTable.Milestone3Tip()),
            (4, StringTable.Milestone4Name(), StringTable.Milestone4Tip()),
            (5, StringTable.Milestone5Name(), StringTable.Milestone5Tip())
        ];

        /// <summary>
        /// Gets the currently selected difficulty level.
        /// </summary>
        public DifficultyLevel GetSelectedDifficulty() { return selectedDifficulty; }

        private void SetSelectedDifficulty(DifficultyLevel difficulty) { selectedDifficulty = difficulty; }

        /// <summary>Gets a value indicating whether a difficulty has been chosen since the menu was last opened.</summary>
        public bool GetShowPreview() { return showPreview; }

        private void SetShowPreview(bool value) { showPreview = value; }

        /// <summary>Gets the chosen Impossible option level.</summary>
        public int GetImpossibleLevel() { return impossibleLevel; }

        private void SetImpossibleLevel(int level) { impossibleLevel = level; }

        /// <summary>Gets the chosen Legendary option level.</summary>
        public int GetLegendaryLevel() { return legendaryLevel; }

        private void SetLegendaryLevel(int level) { legendaryLevel = level; }

        /// <summary>Health multiplier applied to Impossible for levels above one.</summary>
        public static float GetImpossibleHealthScale(int level) { return level < 2 ? 1f : 1.6f; }

        /// <summary>Damage multiplier applied to Impossible for levels above one.</summary>
        public static float GetImpossibleSpeedScale(int level) { return level < 2 ? 1f : 1.4f; }

        /// <summary>Health bonus added to Legendary for levels above one.</summary>
        public static float GetLegendaryHealthBonus(int level) { return level < 2 ? 0f : 1f; }

        /// <summary>Damage bonus added to Legendary for levels above one.</summary>
        public static float GetLegendarySpeedBonus(int level) { return level < 2 ? 0f : 1f; }

        /// <summary>
        /// Seven for Legendary and five for any other source; sizes the option set and bounds the
        /// level accepted by ChooseOptionLevel.
        /// </summary>
        private static int GetOptionCount(DifficultyLevel source) {
            return source == DifficultyLevel.Legendary ? LegendarySlotCount : BaseSlotCount;
        }

        /// <summary>
        /// Impossible and Legendary are the tiers that need a token, open the option screen and get
        /// the danger badge.
        /// </summary>
        private static bool IsHighTier(DifficultyLevel difficulty)
        {
            return difficulty == DifficultyLevel.Impossible || difficulty == DifficultyLevel.Legendary;
        }

        /// <summary>
        /// Only the two high tiers can be locked, and only while PlayerProfile.HasToken is false;
        /// the lower four are never locked.
        /// </summary>
        private static bool IsLocked(DifficultyLevel difficulty)
        {
            return IsHighTier(difficulty) && !PlayerProfile.HasToken;
        }

        /// <summary>Creates the difficulty menu.</summary>
        /// <param name="font">The font used to render all text of the menu.</param>
        /// <param name="art">The art catalog that supplies the pixel texture for backgrounds and borders.</param>
        /// <param name="basicTiersOnly">Whether the Impossible and Legendary cards are hidden.</param>
        /// <param name="legendaryOnly">Whether the menu runs in legendary-only mode with the sacrifice picker.</param>
        public DifficultyMenu(SpriteFont font, ArtCatalog art, bool basicTiersOnly = false, bool legendaryOnly = false)
        {
            // Built first because the legendary-only override and SetupCards both read it. As an
            // example of the values, Easy's Scale of 1.5 shows as +50 loot and its Spacing of 0.75
            // as -25 health on the card.
            infoByDifficulty = new Dictionary<DifficultyLevel, TextStyle>
            {
                {
                    DifficultyLevel.Easy, new TextStyle {
                        FontName = StringTable.EasyName(),
                        FontVariant = StringTable.EasyDescription(),
                        Foreground = Color.LimeGreen,
                        Scale = 1.5f,
                        Spacing = 0.75f,
                        Opacity = 0.75f
                    }
                },
                {
                    DifficultyLevel.Normal, new TextStyle {
                        FontName = StringTable.NormalName(),
                        FontVariant = StringTable.NormalDescription(),
                        Foreground = Color.Orange,
                        Scale = 1f,
                        Spacing = 1f,
                        Opacity = 1f
                    }
                },
                {
                    DifficultyLevel.Hard, new TextStyle {
                        FontName = StringTable.HardName(),
                        FontVariant = StringTable.HardDescription(),
                        Foreground = Color.Red,
                        Scale = 0.75f,
                        Spacing = 1.5f,
                        Opacity = 1.25f,
                        Thickness = 0.1f
                    }
                },
                {
                    DifficultyLevel.Nightmare, new TextStyle {
                        FontName = StringTable.NightmareName(),
                        FontVariant = StringTable.NightmareDescription(),
                        Foreground = Color.MediumPurple,
                        Scale = 0.5f,
                        Spacing = 2f,
                        Opacity = 1.5f,
                        Thickness = 0.25f,
                        Outline = 1.5f
                    }
                },
                {
                    DifficultyLevel.Impossible, new TextStyle {
                        FontName = StringTable.ImpossibleName(),
                        FontVariant = StringTable.ImpossibleDescription(),
                        Foreground = Color.Crimson,
                        Scale = 0.25f,
                        Spacing = 3f,
                        Opacity = 2f,
                        Thickness = 0.5f,
                        Outline = 2f
                    }
                },
                {
                    DifficultyLevel.Legendary, new TextStyle {
                        FontName = StringTable.LegendaryName(),
                        FontVariant = StringTable.LegendaryDescription(),
                        Foreground = Color.Gold,
                        Scale = 0.2f,
                        Spacing = 4f,
                        Opacity = 2.5f,
                        Thickness = 0.6f,
                        Outline = 2.5f
                    }
                }
            };

            this.font = font;
            this.art = art;
            this.basicTiersOnly = basicTiersOnly;
            this.legendaryOnly = legendaryOnly;

            // In legendary-only mode the Legendary style is replaced with a milder one before
            // SetupCards runs, so both the card and Apply use the replacement; its description
            // joins the number 30 between two table strings.
            if (legendaryOnly) {
                infoByDifficulty[DifficultyLevel.Legendary] = new TextStyle {
                    FontName = StringTable.LegendaryName(),
                    FontVariant = StringTable.LegendaryOnlyDescriptionStart() + 30 + StringTable.LegendaryOnlyDescriptionEnd(),
                    Foreground = Color.Gold,
                    Scale = 0.5f,
                    Spacing = 2.2f,
                    Opacity = 1.65f,
                    Thickness = 0.25f,
                    Outline = 1.5f
                };
            }

            // Must run after the dictionary and both flags are set, since it reads all three to
            // decide which cards exist and how they look.
            SetupCards();
            // Also allocates optionHoverAmounts and optionScaleAmounts; Open and
            // ShowSacrificeOptions loop over those arrays, so without this call they would be null
            // on the first Open.
            SetupOptions(DifficultyLevel.Impossible);
        }

        /// <summary>
        /// Rebuilds optionCards for the given tier by choosing one of two parallel sets of colours,
        /// names and tips and pairing their entries by position.
        /// </summary>
        private void SetupOptions(DifficultyLevel source)
        {
            optionCards.Clear();

            // Each chosen array holds exactly GetOptionCount(source) entries, so the index i - 1
            // below stays in range for both sources.
            bool isLegendarySource = source == DifficultyLevel.Legendary;
            int totalOptions = GetOptionCount(source);

            Color[] impossibleColors =
            [
                Color.Orange, Color.OrangeRed, Color.Red, Color.Crimson, Color.DarkViolet
            ];
            Color[] legendaryColors =
            [
                Color.Gold, Color.Goldenrod, Color.DarkOrange, Color.OrangeRed, Color.MediumPurple, Color.BlueViolet, Color.DarkMagenta
            ];
            Color[] optionColors = isLegendarySource ? legendaryColors : impossibleColors;

            string[] impossibleNames =
            [
                StringTable.ImpossibleOptionName1(), StringTable.ImpossibleOptionName2(), StringTable.ImpossibleOptionName3(),
                StringTable.ImpossibleOptionName4(), StringTable.ImpossibleOptionName5()
            ];
            string[] legendaryNames =
            [
                StringTable.LegendaryOptionName1(), StringTable.LegendaryOptionName2(), StringTable.LegendaryOptionName3(),
                StringTable.LegendaryOptionName4(), StringTable.LegendaryOptionName5(), StringTable.LegendaryOptionName6(),
                StringTable.LegendaryOptionName7()
            ];
            string[] optionNames = isLegendarySource ? legendaryNames : impossibleNames;

            string[] impossibleTips =
            [
                StringTable.ImpossibleOptionTip1(), StringTable.ImpossibleOptionTip2(), StringTable.ImpossibleOptionTip3(),
                StringTable.ImpossibleOptionTip4(), StringTable.ImpossibleOptionTip5()
            ];
            string[] legendaryTips =
            [
                StringTable.LegendaryOptionTip1(), StringTable.LegendaryOptionTip2(), StringTable.ImpossibleOptionTip5(),
                StringTable.LegendaryOptionTip4(), StringTable.LegendaryOptionTip5(), StringTable.LegendaryOptionTip6(),
                StringTable.LegendaryOptionTip7()
            ];
            string[] optionTips = isLegendarySource ? legendaryTips : impossibleTips;

            // Levels are 1-based and stored in Index; level 3 gets the title prefix plus
            // RomanThree, and the name, tip and colour come from slot 2 of each array.
            for (int i = 1; i <= totalOptions; i++) {
                optionCards.Add(new MenuItem {
                    Index = i,
                    Text = StringTable.OptionTitlePrefix() + GetRomanNumeral(i),
                    Hint = optionNames[i - 1],
                    Shortcut = optionTips[i - 1],
                    Tint = optionColors[i - 1],
                    Area = Rectangle.Empty
                });
            }

            // animation arrays sized to fit the largest option set
            int animWidth = Math.Max(BaseSlotCount, LegendarySlotCount);
            optionHoverAmounts = new float[animWidth];
            optionScaleAmounts = new float[animWidth];
            // Scale starts at 1 (normal size); hover values start at 0 from the new array.
            for (int i = 0; i < optionScaleAmounts.Length; i++)
                optionScaleAmounts[i] = 1f;
        }

        /// <summary>
        /// Values 1 to 7 come from StringTable; anything else falls back to plain digits, so 8
        /// gives "8" and 0 gives "0".
        /// </summary>
        private static string GetRomanNumeral(int index)
        {
            return index switch
            {
                1 => StringTable.RomanOne(),
                2 => StringTable.RomanTwo(),
                3 => StringTable.RomanThree(),
                4 => StringTable.RomanFour(),
                5 => StringTable.RomanFive(),
                6 => StringTable.RomanSix(),
                7 => StringTable.RomanSeven(),
                _ => index.ToString()
            };
        }

        /// <summary>
        /// Builds the tier cards from four parallel arrays indexed by the same position in diffs.
        /// </summary>
        private void SetupCards()
        {
            cards.Clear();
            DifficultyLevel[] diffs = [
                DifficultyLevel.Easy,
                DifficultyLevel.Normal,
                DifficultyLevel.Hard,
                DifficultyLevel.Nightmare,
                DifficultyLevel.Impossible,
                DifficultyLevel.Legendary
            ];

            // Easy and Normal share one heading and the four harder tiers another.
            string[] titles = [
                StringTable.StandardTierTitle(),
                StringTable.StandardTierTitle(),
                StringTable.ChallengeTierTitle(),
                StringTable.ChallengeTierTitle(),
                StringTable.ChallengeTierTitle(),
                StringTable.ChallengeTierTitle()
            ];

            string[] descriptions = [
                StringTable.EasyCardHint(),
                StringTable.NormalCardHint(),
                StringTable.HardCardHint(),
                StringTable.NightmareCardHint(),
                StringTable.ImpossibleCardHint(),
                StringTable.LegendaryCardHint()
            ];

            // basicTiersOnly drops both high tiers and leaves four cards, legendaryOnly drops only
            // Impossible and leaves five; with both set, Legendary falls to the first check and
            // four remain. i keeps counting positions in diffs, so titles[i] and descriptions[i]
            // stay aligned even when entries are skipped.
            for (int i = 0; i < diffs.Length; i++) {
                DifficultyLevel diff = diffs[i];
                if (basicTiersOnly && IsHighTier(diff)) continue;
                if (legendaryOnly && diff == DifficultyLevel.Impossible) continue;
                TextStyle info = infoByDifficulty[diff];
                // The Legendary card takes its own hint in legendary-only mode; every other card
                // uses the hint at its position.
                string description = legendaryOnly && diff == DifficultyLevel.Legendary
                    ? StringTable.LegendaryOnlyCardHint() : descriptions[i];
                cards.Add(new LevelSelection {
                    Difficulty = diff,
                    Style = info,
                    Title = titles[i],
                    Description = description,
                    Bounds = Rectangle.Empty
                });
            }

            // Resize animation arrays
            hoverAmounts = new float[cards.Count];
            // Sized to the cards actually added, so Update and DrawCard can index them with
            // hoveredIndex; scale begins at 1.
            scaleAmounts = new float[cards.Count];
            for (int i = 0; i < scaleAmounts.Length; i++) scaleAmounts[i] = 1f;
        }

        /// <summary>Selects a difficulty at level one, closes the menu and applies its modifiers.</summary>
        public void SelectDifficulty(DifficultyLevel difficulty)
        {
            // The fields are set before Apply because Apply reads the tier and both levels; with
            // levels at 1 no level adjustment is made. Unlike the click path, this posts no
            // message.
            SetSelectedDifficulty(difficulty);
            SetImpossibleLevel(1);
            SetLegendaryLevel(1);
            SetShowPreview(true);
            isOpen = false;
            showingOptions = false;
            Apply(infoByDifficulty[difficulty]);
        }

        /// <summary>
        /// Checks run in a fixed order: a locked tier only posts a notice, a high tier outside
        /// legendary-only mode opens the option screen, Legendary in legendary-only mode opens the
        /// sacrifice picker, and anything else is selected directly. The lock check comes first so
        /// a locked tier opens neither screen.
        /// </summary>
        private void OnCardClicked(DifficultyLevel difficulty)
        {
            if (IsLocked(difficulty)) {
                GameSession.GetInstance().Messages.Add(StringTable.TierLockedNotice());
                // notifications and notificationsAge are parallel lists, so every notice adds an
                // age of 0 at the same time.
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }

            if (IsHighTier(difficulty) && !showingOptions && !legendaryOnly) {
                OpenOptions(difficulty);
                return;
            }

            if (legendaryOnly && difficulty == DifficultyLevel.Legendary && !choosingSacrifices) {
                ShowSacrificeOptions();
                return;
            }

            // Posts the tier name between two table strings, for example the start string,
            // HardName and the end string for Hard.
            SelectDifficulty(difficulty);
            GameSession.GetInstance().Messages.Add(StringTable.DifficultySetStart() + infoByDifficulty[difficulty].FontName + StringTable.DifficultySetEnd());
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        /// <summary>
        /// Swaps optionCards for the five sacrifice entries, with indexes 0 to 4 and the same cost
        /// label on each, clears earlier choices and resets the animation state as OpenOptions
        /// does.
        /// </summary>
        private void ShowSacrificeOptions()
        {
            optionCards.Clear();
            foreach ((int index, string name, string tip, Color color) in sacrificeOptions) {
                optionCards.Add(new MenuItem {
                    Index = index,
                    Text = name,
                    Hint = tip,
                    Shortcut = StringTable.SacrificeCostLabel(),
                    Tint = color,
                    Area = Rectangle.Empty
                });
            }
            // Choices are cleared only here, so backing out with a right click and reopening the
            // picker starts with nothing selected.
            selectedSacrifices.Clear();
            choosingSacrifices = true;
            confirmBtnRect = Rectangle.Empty;
            entryProgress = 0f;
            // Cooldown and reset hover keep the click that opened the picker from toggling a card
            // on it.
            clickCooldown = clickDelay;
            hoveredIndex = -1;
            // Resets all seven animation slots, although only five are used by the picker.
            for (int i = 0; i < optionHoverAmounts.Length; i++) {
                optionHoverAmounts[i] = 0f;
                optionScaleAmounts[i] = 1f;
            }
        }

        /// <summary>
        /// Remove runs first, so a chosen entry can always be deselected, even when the cap is
        /// reached.
        /// </summary>
        private void ToggleSacrifice(int index)
        {
            if (selectedSacrifices.Remove(index)) return;

            // The cap is read fresh on each click. With a cap of 2 and {0, 3} chosen, clicking
            // entry 3 removes it while clicking entry 1 posts the limit notice and changes
            // nothing; a cap of 0 lets nothing be chosen.
            int maxSacrifices = GameSession.GetInstance().GetNextLevelCap();
            if (selectedSacrifices.Count >= maxSacrifices) {
                // The singular word is used when the cap is 1 and the plural for anything above.
                GameSession.GetInstance().Messages.Add(
                    StringTable.SacrificeLimitStart() + maxSacrifices + StringTable.SacrificeLimitMiddle()
                    + (maxSacrifices > 1 ? StringTable.Plural() : StringTable.Singular())
                    + StringTable.SacrificeLimitEnd());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }

            selectedSacrifices.Add(index);
        }

        /// <summary>
        /// Hands the chosen set to ApplyUnlocks first, then selects Legendary at level 1 and closes
        /// the menu before Apply, matching the other selection paths.
        /// </summary>
        private void CommitSacrifices()
        {
            GameSession.GetInstance().ApplyUnlocks(selectedSacrifices);
            SetSelectedDifficulty(DifficultyLevel.Legendary);
            SetImpossibleLevel(1);
            SetLegendaryLevel(1);
            SetShowPreview(true);
            isOpen = false;
            choosingSacrifices = false;
            Apply(infoByDifficulty[DifficultyLevel.Legendary]);

            // Read after Apply but still equal to the number committed, since the set is not
            // cleared here. 0 gives the no-sacrifice notice, 1 the singular wording and 3 the
            // plural.
            int sacrificeCount = selectedSacrifices.Count;
            string message = sacrificeCount <= 0
                ? StringTable.NoSacrificesNotice()
                : StringTable.SacrificesChosenStart() + sacrificeCount + StringTable.SacrificesChosenMiddle()
                  + (sacrificeCount > 1 ? StringTable.Plural() : StringTable.Singular())
                  + StringTable.SacrificesChosenEnd();
            GameSession.GetInstance().Messages.Add(message);
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        /// <summary>
        /// optionsSource is set before SetupOptions so the card set, ChooseOptionLevel and the
        /// title all refer to the same tier.
        /// </summary>
        private void OpenOptions(DifficultyLevel source)
        {
            optionsSource = source;
            SetupOptions(source);
            showingOptions = true;
            entryProgress = 0f;
            // Same reset as ShowSacrificeOptions: the click that opened this screen cannot pick a
            // level, and old hover state does not carry over.
            clickCooldown = clickDelay;
            hoveredIndex = -1;
            for (int i = 0; i < optionHoverAmounts.Length; i++) {
                optionHoverAmounts[i] = 0f;
                optionScaleAmounts[i] = 1f;
            }
        }

        /// <summary>
        /// Receives the 1-based level from MenuItem.Index. The clamp keeps it within 1 to 5 for
        /// Impossible or 1 to 7 for Legendary, so 9 from the Legendary screen becomes 7 and 0
        /// becomes 1.
        /// </summary>
        private void ChooseOptionLevel(int level)
        {
            SetSelectedDifficulty(optionsSource);
            int count = Math.Clamp(level, 1, GetOptionCount(optionsSource));
            // The other tier's level is reset to 1 so Apply and the session see only one active
            // level.
            if (optionsSource == DifficultyLevel.Legendary) {
                SetLegendaryLevel(count);
                SetImpossibleLevel(1);
            } else {
                SetImpossibleLevel(count);
                SetLegendaryLevel(1);
            }
            SetShowPreview(true);
            isOpen = false;
            showingOptions = false;
            Apply(infoByDifficulty[optionsSource]);

            // Impossible levels are numbered 1 to 5 and Legendary levels continue from 6;
            // Legendary III gives 5 + 3 = 8, Impossible III gives 3.
            int tierNumber = optionsSource == DifficultyLevel.Legendary ? 5 + count : count;
            string baseName = optionsSource == DifficultyLevel.Legendary ? StringTable.LegendaryName() : StringTable.ImpossibleName();
            GameSession.GetInstance().Messages.Add(
                StringTable.DifficultySetStart() + baseName + StringTable.OptionLevelJoin() + GetRomanNumeral(count)
                + StringTable.TierNumberLabel() + tierNumber + StringTable.ClosingMark());
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        /// <summary>
        /// Derives the final style from the base style and current levels, then writes gold, the
        /// difficulty style and the tier flags into GameSession and starts the match.
        /// </summary>
        private void Apply(TextStyle info)
        {
            TextStyle finalInfo = info;
            // Level adjustments apply only outside legendary-only mode; in that mode the base
            // style is used unchanged.
            if (!legendaryOnly) {
                // Impossible level 1 keeps the base style. At level 3 Spacing becomes 3 × 1.6 =
                // 4.8, Opacity 2 × 1.4 = 2.8, and the name becomes the players label followed by
                // 3; every level from 2 up uses the same two factors.
                if (this.GetSelectedDifficulty() == DifficultyLevel.Impossible && this.GetImpossibleLevel() > 1) {
                    finalInfo = new TextStyle {
                        FontName = StringTable.ImpossiblePlayersLabel() + this.GetImpossibleLevel(),
                        FontVariant = info.FontVariant,
                        Foreground = info.Foreground,
                        Scale = info.Scale,
                        Spacing = info.Spacing * GetImpossibleHealthScale(this.GetImpossibleLevel()),
                        Opacity = info.Opacity * GetImpossibleSpeedScale(this.GetImpossibleLevel()),
                        Outline = info.Outline,
                        Thickness = info.Thickness
                    };
                } else if (this.GetSelectedDifficulty() == DifficultyLevel.Legendary) {
                    // Runs for every Legendary level: at level 1 the name stays LegendaryName and
                    // both bonuses are 0, while at level 2 Spacing becomes 4 + 1 = 5 and Opacity
                    // 2.5 + 1 = 3.5.
                    finalInfo = new TextStyle {
                        FontName = this.GetLegendaryLevel() <= 1 ? StringTable.LegendaryName() : StringTable.LegendaryTierLabel() + this.GetLegendaryLevel(),
                        FontVariant = info.FontVariant,
                        Foreground = info.Foreground,
                        Scale = info.Scale,
                        Spacing = info.Spacing + GetLegendaryHealthBonus(this.GetLegendaryLevel()),
                        Opacity = info.Opacity + GetLegendarySpeedBonus(this.GetLegendaryLevel()),
                        Outline = info.Outline,
                        Thickness = info.Thickness
                    };
                }
            }

            // The current LocalPlayer.Gold is multiplied, not replaced, so each Apply scales it again.
            // Truncating to int with Easy's 1.5 turns 7 into 10.
            GameSession.GetInstance().LocalPlayer.Gold = (int)(GameSession.GetInstance().LocalPlayer.Gold * finalInfo.Scale);
            // The whole session difficulty is replaced by the final style, so later readers see
            // the adjusted values and name.
            GameSession.GetInstance().Difficulty = finalInfo;

            // In legendary-only mode shield and boost are switched off and both tiers reset to 1
            // whatever was chosen, and the run counts as ranked only when Legendary was picked.
            if (legendaryOnly) {
                GameSession.GetInstance().HasShield = false;
                GameSession.GetInstance().ImpossibleTier = 1;

                GameSession.GetInstance().HasBoost = false;
                GameSession.GetInstance().BoostLevel = 1;

                GameSession.GetInstance().IsRanked = this.GetSelectedDifficulty() == DifficultyLevel.Legendary;
                GameSession.GetInstance().LogDefeatMessage();
            } else {
                // Otherwise only Impossible turns the shield on, with its level as ImpossibleTier,
                // and only Legendary turns the boost on, with its level as BoostLevel; lower tiers
                // get false and 1 for both.
                GameSession.GetInstance().HasShield = this.GetSelectedDifficulty() == DifficultyLevel.Impossible;
                GameSession.GetInstance().ImpossibleTier = this.GetSelectedDifficulty() == DifficultyLevel.Impossible ? this.GetImpossibleLevel() : 1;

                GameSession.GetInstance().HasBoost = this.GetSelectedDifficulty() == DifficultyLevel.Legendary;
                GameSession.GetInstance().BoostLevel = this.GetSelectedDifficulty() == DifficultyLevel.Legendary ? this.GetLegendaryLevel() : 1;
            }

            // Called on both branches, so every Apply ends by starting the match.
            GameSession.GetInstance().StartRankedMatch();
        }

        /// <summary>Opens the menu on the difficulty cards and resets the animation state.</summary>
        public void Open()
        {
            // Clears showPreview so a later Close without a choice leaves it false.
            isOpen = true;
            SetShowPreview(false);
            showingOptions = false;
            // The cooldown keeps the click that opened the menu from selecting a card in the same
            // press.
            clickCooldown = clickDelay;
            entryProgress = 0f;
            hoveredIndex = -1;
            // Both animation sets are reset so no glow or enlarged card carries over from the last
            // opening.
            for (int i = 0; i < hoverAmounts.Length; i++) {
                hoverAmounts[i] = 0f;
                scaleAmounts[i] = 1f;
            }
            for (int i = 0; i < optionHoverAmounts.Length; i++) {
                optionHoverAmounts[i] = 0f;
                optionScaleAmounts[i] = 1f;
            }
        }

        /// <summary>Closes the menu.</summary>
        public void Close()
        {
            // Only hides the menu; the screen flags, selection and showPreview stay as they were.
            isOpen = false;
        }

        /// <summary>Gets a value indicating whether the menu is currently open.</summary>
        public bool GetIsOpen() { return isOpen; }

        /// <summary>
        /// Each call advances the timers, hit-tests the mouse against the rectangles written by the
        /// last Draw, handles a right click to go back, then handles a left click once the cooldown
        /// has run out.
        /// </summary>
        public void Update(MouseState mouse)
        {
            if (!isOpen) return;

            // The step is GameSession.DefaultScale rather than measured frame time; every rate
            // below is per unit of this step.
            float dt = GameSession.DefaultScale;

            // Growth stops once entryDuration is passed, so Draw's fade settles at 1.
            if (entryProgress < entryDuration) entryProgress += dt;
            animTimer += dt * 2f;

            if (clickCooldown > 0f) clickCooldown -= dt;

            Point mp = new(mouse.X, mouse.Y);
            hoveredIndex = -1;

            // The screen decides which list is hit-tested and which pair of animation arrays is
            // updated; option counts never exceed seven, the length of those arrays.
            bool showingItems = showingOptions || choosingSacrifices;
            int iterLen = showingItems ? optionCards.Count : cards.Count;
            for (int i = 0; i < iterLen; i++)
            {
                Rectangle rect = showingItems ? optionCards[i].Area : cards[i].Bounds;
                float[] hoverArr = showingItems ? optionHoverAmounts : hoverAmounts;
                float[] scaleArr = showingItems ? optionScaleAmounts : scaleAmounts;

                // Hover rises or falls by 4 × dt per update within 0 to 1, so going from no glow
                // to full glow takes 0.25 units of dt.
                if (rect.Contains(mp))
                {
                    hoveredIndex = i;
                    hoverArr[i] = Math.Min(hoverArr[i] + dt * 4f, 1f);
                    // Moves the scale a fraction dt × 10 of the way toward 1.05 each update, and
                    // back toward 1 once the mouse leaves.
                    scaleArr[i] = MathHelper.Lerp(scaleArr[i], 1.05f, dt * 10f);
                }
                else
                {
                    hoverArr[i] = Math.Max(hoverArr[i] - dt * 4f, 0f);
                    scaleArr[i] = MathHelper.Lerp(scaleArr[i], 1f, dt * 10f);
                }
            }

            // right-click cancels back to difficulty selection
            if (showingOptions || choosingSacrifices)
            {
                // A press counts only when the button is down now and was up in
                // GameSession.PreviousMouse, so holding it fires once. Going back keeps
                // selectedSacrifices until the picker reopens, and the return skips left-click
                // handling in the same update.
                if (mouse.RightButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.RightButton == ButtonState.Released)
                {
                    showingOptions = false;
                    choosingSacrifices = false;
                    entryProgress = 0f;
                    hoveredIndex = -1;
                    return;
                }
            }

            // Same edge test as the right button, blocked while the cooldown is above zero.
            if (clickCooldown <= 0f && mouse.LeftButton == ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == ButtonState.Released)
            {
                if (choosingSacrifices)
                {
                    // confirmation button commits the selected sacrifices
                    if (confirmBtnRect.Contains(mp))
                    {
                        // The confirm button is tested before the cards, so a click on it always
                        // commits; a click on neither does nothing.
                        CommitSacrifices();
                        return;
                    }

                    if (hoveredIndex >= 0)
                    {
                        // Toggles by the sacrifice's own index, not its position in the grid.
                        ToggleSacrifice(optionCards[hoveredIndex].Index);
                        return;
                    }
                }
                else if (hoveredIndex >= 0)
                {
                    if (showingOptions)
                    {
                        // Passes the 1-based level stored on the card, not the grid position.
                        ChooseOptionLevel(optionCards[hoveredIndex].Index);
                        return;
                    }
                    // On the tier screen hoveredIndex refers to cards.
                    OnCardClicked(cards[hoveredIndex].Difficulty);
                }
            }
        }

        /// <summary>
        /// Recomputes the layout every frame and writes each card's rectangle back into cards or
        /// optionCards, which the next Update hit-tests.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen) return;

            int screenWidth = GameSession.GetScreenViewport().Width;
            int screenHeight = GameSession.GetScreenViewport().Height;
            // Session time drives every pulse effect; the entry fade instead follows
            // entryProgress.
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            float fade = Math.Min(entryProgress / entryDuration, 1f);
            // EaseOutBack maps 0 to 0 and 1 to 1 but overshoots in between, so the panel briefly
            // slides past its resting spot before settling.
            float ease = EaseOutBack(fade);

            Rectangle screenRect = new(0, 0, screenWidth, screenHeight);
            // Dims the whole screen with black, up to 85% as the fade completes.
            spriteBatch.Draw(art.GetTexture01(), screenRect, Color.Black * (0.85f * fade));

            bool showingItems = showingOptions || choosingSacrifices;
            int itemCount = showingItems ? optionCards.Count : cards.Count;
            // At 1280 px wide, (1280 - 120) / 300 = 3 columns; at 1920 px it is 6, capped to 4 by
            // min(itemCount, 4). Six cards in 3 columns give 2 rows.
            int columns = Math.Clamp(Math.Max(1, (screenWidth - 120) / (cardWidth + cardGap)), 1, Math.Min(itemCount, 4));
            int rows = (int)Math.Ceiling((float)itemCount / columns);
            int gridWidth = columns * cardWidth + (columns - 1) * cardGap;
            // Two rows give 2 × 140 - 20 = 260 px of grid; with 3 columns the panel is 880 + 80 =
            // 960 px wide and 260 + 180 = 440 px tall, plus 90 px on the sacrifice screen for the
            // counter and button.
            int gridHeight = rows * (cardHeight + cardGap) - cardGap;
            int panelWidth = gridWidth + 80;
            int panelHeight = gridHeight + 180 + (choosingSacrifices ? 90 : 0);
            int panelX = (screenWidth - panelWidth) / 2;
            int panelY = (screenHeight - panelHeight) / 2;
            // The panel starts 50 px below centre and rises as the ease grows.
            panelY += (int)((1f - ease) * 50f);
            float alpha = fade;

            // Kept in a field for the tooltip, the milestone panel and IsMouseOver.
            panelRect = new Rectangle(panelX, panelY, panelWidth, panelHeight);
            DrawPanelBackground(spriteBatch, panelRect, time, alpha);

            // Checked in order: sacrifice picker, option screen showing the tier's uppercased enum
            // name, legendary-only mode with a ranked run active, legendary-only mode, then the
            // default heading.
            string title = choosingSacrifices ? StringTable.SacrificeTitle()
                : showingOptions ? optionsSource.ToString().ToUpper()
                : legendaryOnly && GameSession.GetInstance().IsRankedRunActive() ? StringTable.LegendaryUnlockedTitle()
                : legendaryOnly ? StringTable.LegendaryOnlyTitle()
                : StringTable.DifficultyTitle();
            DrawTitle(spriteBatch, panelX, panelY, panelWidth, time, alpha, title);

            // The grid starts 100 px below the panel top, under the title and its underline.
            int gridTop = panelY + 100;
            for (int i = 0; i < itemCount; i++)
            {
                // Card i starts 0.08 × i after opening and takes 0.3 to arrive, so card 2 starts
                // at 0.16 and is fully in at 0.46; before its start cardProgress is 0 and the card
                // is skipped.
                float delay = i * 0.08f;
                float cardProgress = Math.Max(0f, Math.Min((entryProgress - delay) / 0.3f, 1f));
                float cardEase = EaseOutBack(cardProgress);
                int row = i / columns;
                int col = i % columns;
                // The last row may be short and is centred on its own: 7 options in 4 columns
                // leave 3 on the second row, 880 px wide and offset so it sits in the middle.
                int rowCount = Math.Min(columns, itemCount - row * columns);
                int rowWidth = rowCount * cardWidth + (rowCount - 1) * cardGap;
                int x = panelX + (panelWidth - rowWidth) / 2 + col * (cardWidth + cardGap);
                int y = gridTop + row * (cardHeight + cardGap);
                // Each card also slides up from 30 px below its slot.
                y += (int)((1f - cardEase) * 30f);
                Rectangle rect = new(x, y, cardWidth, cardHeight);

                if (showingItems)
                {
                    // This Area is what the next Update tests against the mouse.
                    optionCards[i].Area = rect;
                    float cardAlpha = cardProgress * alpha;
                    DrawOptionCard(spriteBatch, optionCards[i], rect, i, time, cardAlpha);

                    // Chosen sacrifices get a gold frame 4 px outside the card made of four 3 px
                    // bars, whose opacity pulses between 0.4 and 1.0 of the card's alpha.
                    if (choosingSacrifices && selectedSacrifices.Contains(optionCards[i].Index))
                    {
                        Texture2D pixel = art.GetTexture01();
                        Color glow = Color.Gold * ((0.7f + 0.3f * (float)Math.Sin(time * 4f)) * cardAlpha);
                        Rectangle outline = rect;
                        outline.Inflate(4, 4);
                        spriteBatch.Draw(pixel, new Rectangle(outline.X, outline.Y, outline.Width, 3), glow);
                        spriteBatch.Draw(pixel, new Rectangle(outline.X, outline.Bottom - 3, outline.Width, 3), glow);
                        spriteBatch.Draw(pixel, new Rectangle(outline.X, outline.Y, 3, outline.Height), glow);
                        spriteBatch.Draw(pixel, new Rectangle(outline.Right - 3, outline.Y, 3, outline.Height), glow);

                        string badge = StringTable.SelectedBadge();
                        Vector2 badgeSize = font.MeasureString(badge) * 0.6f;
                        // The badge is drawn at 0.6 scale, right-aligned 8 px inside the card's
                        // top edge.
                        spriteBatch.DrawString(font, badge, new Vector2(rect.Right - badgeSize.X - 8f, rect.Y + 6), Color.Gold * cardAlpha, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                    }
                }
                else
                {
                    cards[i].Bounds = rect;
                    DrawCard(spriteBatch, cards[i], rect, i, time, cardProgress * alpha);
                }
            }

            if (choosingSacrifices)
            {
                // The counter shows chosen against the current cap, centred 18 px below the grid
                // inside the extra 90 px.
                int maxSacrifices = GameSession.GetInstance().GetNextLevelCap();
                int chosen = selectedSacrifices.Count;

                string counter = StringTable.SacrificeCounterStart() + chosen + StringTable.OutOf() + maxSacrifices + StringTable.SacrificeCounterEnd();
                Vector2 counterSize = font.MeasureString(counter) * 0.78f;
                spriteBatch.DrawString(font, counter, new Vector2(panelX + (panelWidth - counterSize.X) / 2f, gridTop + gridHeight + 18), new Color(200, 190, 230) * alpha, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);

                int btnWidth = 280;
                int btnHeight = 48;
                // The button is centred and sits 22 px above the panel bottom; Update tests clicks
                // against this rectangle.
                confirmBtnRect = new Rectangle(panelX + (panelWidth - btnWidth) / 2, panelY + panelHeight - btnHeight - 22, btnWidth, btnHeight);
                // Hover here uses ScaledMouse, while Update uses its mouse parameter.
                bool btnHovered = confirmBtnRect.Contains(ScaledMouse.GetScaledState().Position);

                Texture2D pixel = art.GetTexture01();
                // A rectangle 2 px larger is drawn first and the button body on top, leaving a 2
                // px border.
                spriteBatch.Draw(pixel, new Rectangle(confirmBtnRect.X - 2, confirmBtnRect.Y - 2, btnWidth + 4, btnHeight + 4), (btnHovered ? Color.White : Color.Gold * 0.85f) * (0.8f * alpha));
                spriteBatch.Draw(pixel, confirmBtnRect, new Color(12, 10, 22) * (0.96f * alpha));

                // With nothing chosen the no-sacrifice text is shown; otherwise the label carries
                // 15 × chosen, so 3 chosen shows 45.
                string btnText = chosen <= 0
                    ? StringTable.ConfirmNoSacrifice()
                    : StringTable.ConfirmSacrificeStart() + (15 * chosen) + StringTable.ConfirmSacrificeEnd();
                Vector2 btnTextSize = font.MeasureString(btnText) * 0.95f;
                spriteBatch.DrawString(font, btnText, new Vector2(confirmBtnRect.X + (btnWidth - btnTextSize.X) / 2f, confirmBtnRect.Y + (btnHeight - btnTextSize.Y) / 2f), (btnHovered ? Color.White : Color.Gold) * alpha, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
            }
            else
            {
                confirmBtnRect = Rectangle.Empty;
            }

            // Tooltips appear only on the tier screen, where hoveredIndex refers to cards.
            if (!showingItems && hoveredIndex >= 0)
            {
                DrawTooltip(spriteBatch, cards[hoveredIndex], screenWidth, screenHeight);
            }

            string footer = choosingSacrifices ? StringTable.SacrificeFooter()
                : showingOptions ? StringTable.OptionsFooter()
                : StringTable.DifficultyFooter();
            DrawFooter(spriteBatch, panelX, panelY + panelHeight, panelWidth, alpha, footer);

            // The milestone panel is shown only in legendary-only mode on the tier screen.
            if (legendaryOnly && !showingItems)
            {
                DrawMilestonePanel(spriteBatch, screenWidth, screenHeight, alpha, time);
            }
        }

        /// <summary>
        /// Draws a list of five milestones beside the main panel, using panelRect from this frame's
        /// layout, and marks each as reached, next or open from the player's level.
        /// </summary>
        private void DrawMilestonePanel(SpriteBatch spriteBatch, int screenWidth, int screenHeight, float alpha, float time)
        {
            Texture2D pixel = art.GetTexture01();
            if (pixel == null) return;

            int width = 350;
            // 96 px of header, 58 px per row and 14 px of bottom padding: 96 + 5 × 58 + 14 = 400.
            int height = 96 + legendaryMilestones.Length * 58 + 14;
            // The panel goes 18 px right of the main panel but is pulled left to keep 8 px from
            // the screen edge; when that overlaps the main panel by more than 40 px it is not
            // drawn at all.
            int x = Math.Min(panelRect.Right + 18, screenWidth - width - 8);
            int y = Math.Max(8, panelRect.Center.Y - height / 2);
            if (x < panelRect.Right - 40) return;

            Rectangle box = new(x, y, width, height);
            bool hasRank = PlayerProfile.HasToken;
            // Without a token reached is -1, so no row counts as reached and none pulses;
            // otherwise the level is clamped to 0 to 5. At level 2, tiers 1 and 2 are highlighted
            // and tier 3 pulses.
            int reached = hasRank ? Math.Clamp(PlayerProfile.RoguelikeLevel, 0, 5) : -1;

            Rectangle border = box;
            border.Inflate(2, 2);
            spriteBatch.Draw(pixel, border, neonGold * (0.55f * alpha));
            spriteBatch.Draw(pixel, box, panelBg * (0.96f * alpha));

            string heading = StringTable.MilestoneHeading();
            Vector2 headingSize = font.MeasureString(heading) * 0.95f;
            spriteBatch.DrawString(font, heading, new Vector2(box.Center.X - headingSize.X / 2f, box.Y + 14), neonGold * alpha, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);

            string status = hasRank ? StringTable.MilestoneRankPrefix() + PlayerProfile.RoguelikeLabel : StringTable.MilestoneNoRank();
            Vector2 statusSize = font.MeasureString(status) * 0.7f;
            spriteBatch.DrawString(font, status, new Vector2(box.Center.X - statusSize.X / 2f, box.Y + 48), new Color(200, 190, 230) * (0.9f * alpha), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);

            spriteBatch.Draw(pixel, new Rectangle(box.X + 20, box.Y + 76, box.Width - 40, 2), neonGold * (0.5f * alpha));

            int rowY = box.Y + 90;
            for (int i = 0; i < legendaryMilestones.Length; i++)
            {
                (int tier, string name, string tip) = legendaryMilestones[i];
                bool reachedTier = reached >= tier;
                // Indexed by tier 1 to 5, so RankNames needs at least six entries.
                string rankName = PlayerProfile.RankNames[tier].ToUpper();
                Color rankColor = reachedTier ? neonGold : new Color(120, 112, 140);
                Color nameColor = reachedTier ? Color.White : new Color(140, 130, 170);
                Color tipColor = reachedTier ? new Color(200, 190, 230) : new Color(110, 102, 130);

                if (reachedTier)
                {
                    spriteBatch.Draw(pixel, new Rectangle(box.X + 10, rowY - 4, box.Width - 20, 50), neonGold * (0.07f * alpha));
                }
                else if (reached >= 0 && tier == reached + 1)
                {
                    // Only the row right after the last reached tier pulses, and only for a player
                    // with a token.
                    float pulse = 0.5f + 0.5f * (float)Math.Sin(time * 3f);
                    spriteBatch.Draw(pixel, new Rectangle(box.X + 10, rowY - 4, box.Width - 20, 50), new Color(180, 100, 255) * (0.1f * pulse * alpha));
                }

                spriteBatch.DrawString(font, rankName, new Vector2(box.X + 20, rowY), rankColor * alpha, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                string marker = reachedTier ? StringTable.MilestoneReachedMark() : StringTable.MilestoneOpenMark();
                spriteBatch.DrawString(font, marker + name, new Vector2(box.X + 112, rowY - 2), nameColor * alpha, 0f, Vector2.Zero, 0.78f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, tip, new Vector2(box.X + 112, rowY + 22), tipColor * alpha, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
                // Rows are 58 px apart, matching the height formula.
                rowY += 58;
            }
        }

        /// <summary>
        /// Layers three purple rectangles of growing size and fading strength behind a border and
        /// the panel body, so only rings of glow remain visible around the edge.
        /// </summary>
        private void DrawPanelBackground(SpriteBatch spriteBatch, Rectangle rect, float time, float alpha)
        {
            // pulse swings between 0 and 1, so glow runs from 0.15 to 0.25 of alpha; the outer two
            // layers use 0.3 and 0.5 of that.
            float pulse = (float)(Math.Sin(time * 2f) * 0.5 + 0.5);
            float glow = (0.15f + pulse * 0.1f) * alpha;

            Rectangle outer = rect;
            outer.Inflate(16, 16);
            spriteBatch.Draw(art.GetTexture01(), outer, neonPurple * (glow * 0.3f));

            Rectangle middle = rect;
            middle.Inflate(10, 10);
            spriteBatch.Draw(art.GetTexture01(), middle, neonPurple * (glow * 0.5f));

            Rectangle inner = rect;
            inner.Inflate(4, 4);
            spriteBatch.Draw(art.GetTexture01(), inner, neonPurple * glow);

            // Border and body are drawn after the glows so they cover the glow layers' centres.
            Rectangle border = rect;
            border.Inflate(2, 2);
            spriteBatch.Draw(art.GetTexture01(), border, neonCrimson * (0.8f * alpha));
            spriteBatch.Draw(art.GetTexture01(), rect, panelBg * (0.97f * alpha));

            Rectangle topLine = new(rect.X + 2, rect.Y + 2, rect.Width - 4, 3);
            spriteBatch.Draw(art.GetTexture01(), topLine, neonGold * (0.2f * alpha));

            DrawCorners(spriteBatch, rect, alpha);
        }

        /// <summary>
        /// Each corner gets two bars, 20 px long and 3 px thick, forming an L.
        /// </summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle rect, float alpha)
        {
            int length = 20;
            int thickness = 3;
            Color color = neonGold * (0.9f * alpha);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.X, rect.Y, length, thickness), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.X, rect.Y, thickness, length), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.Right - length, rect.Y, length, thickness), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.Right - thickness, rect.Y, thickness, length), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.X, rect.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.X, rect.Bottom - length, thickness, length), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.Right - length, rect.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(rect.Right - thickness, rect.Bottom - length, thickness, length), color);
        }

        /// <summary>
        /// Draws the text three times: a black shadow offset 2 px, a pulsing purple copy offset 1
        /// px, then gold on top, followed by a centred underline.
        /// </summary>
        private void DrawTitle(SpriteBatch spriteBatch, int x, int y, int width, float time, float alpha, string text)
        {
            float scale = 1.4f;
            Vector2 size = font.MeasureString(text) * scale;
            float centerX = x + width / 2f;
            Vector2 pos = new(centerX - size.X / 2f, y + 25);
            float pulse = (float)(Math.Sin(time * 3f) * 0.5 + 0.5);

            spriteBatch.DrawString(font, text, pos + new Vector2(2f, 2f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, pos + Vector2.One, neonPurple * (0.5f * alpha * pulse), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, pos, neonGold * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            // The underline spans 80% of the text width; the thinner purple line under it spans
            // half that and is centred on it.
            int lineWidth = (int)(size.X * 0.8f);
            int lineX = (int)(centerX - lineWidth / 2f);
            int lineY = (int)(pos.Y + size.Y + 8f);
            Rectangle line = new(lineX, lineY, lineWidth, 2);
            spriteBatch.Draw(art.GetTexture01(), line, neonGold * (0.6f * alpha));
            Rectangle subLine = new(lineX + lineWidth / 4, lineY + 5, lineWidth / 2, 1);
            spriteBatch.Draw(art.GetTexture01(), subLine, neonPurple * (0.4f * alpha));
        }

        /// <summary>
        /// Draws one tier card scaled about its slot's centre, with glow, accent strip, name,
        /// description, stats, a badge and, for locked tiers, a dark overlay.
        /// </summary>
        private void DrawCard(SpriteBatch spriteBatch, LevelSelection card, Rectangle rect, int index, float time, float alpha)
        {
            // Cards that have not started their entry have alpha 0 and are skipped.
            if (alpha <= 0f) return;

            float hover = hoverAmounts[index];
            float scale = scaleAmounts[index];
            bool isHovered = index == hoveredIndex;
            bool locked = IsLocked(card.Difficulty);
            // Locked tiers use grey instead of the tier colour for every accent on the card.
            Color accent = locked ? new Color(115, 115, 115) : card.Style.Foreground;

            // At scale 1.05 a 280×120 slot gives 294×126 and offsets of -7 and -3, so the card
            // grows evenly about its centre.
            int scaledWidth = (int)(rect.Width * scale);
            int scaledHeight = (int)(rect.Height * scale);
            int offsetX = (rect.Width - scaledWidth) / 2;
            int offsetY = (rect.Height - scaledHeight) / 2;
            Rectangle cardRect = new(rect.X + offsetX, rect.Y + offsetY, scaledWidth, scaledHeight);

            if (hover > 0f)
            {
                Rectangle glow = cardRect;
                glow.Inflate(8, 8);
                spriteBatch.Draw(art.GetTexture01(), glow, accent * (0.4f * hover * alpha));
            }

            Rectangle border = cardRect;
            border.Inflate(2, 2);
            Color borderColor = isHovered ? accent : neonCrimson;
            spriteBatch.Draw(art.GetTexture01(), border, borderColor * (0.8f * alpha));

            // A hovered card's background is 15% of the way from panelBg to the accent.
            Color background = isHovered ? Color.Lerp(panelBg, accent, 0.15f) : panelBg;
            spriteBatch.Draw(art.GetTexture01(), cardRect, background * (0.95f * alpha));

            Rectangle strip = new(cardRect.X, cardRect.Y, 5, cardRect.Height);
            spriteBatch.Draw(art.GetTexture01(), strip, accent * (0.9f * alpha));
            Rectangle shine = new(cardRect.X + 5, cardRect.Y + 2, cardRect.Width - 10, 2);
            spriteBatch.Draw(art.GetTexture01(), shine, Color.White * (0.1f * alpha));

            float nameScale = 1.2f;
            string name = card.Style.FontName.ToUpper();
            Vector2 nameSize = font.MeasureString(name) * nameScale;
            Vector2 namePos = new(cardRect.X + 20, cardRect.Y + 15);
            spriteBatch.DrawString(font, name, namePos + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, name, namePos, accent * alpha, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);

            float descScale = 0.7f;
            Vector2 descPos = new(cardRect.X + 20, namePos.Y + nameSize.Y + 2f);
            spriteBatch.DrawString(font, card.Description, descPos, Color.Gray * (0.9f * alpha), 0f, Vector2.Zero, descScale, SpriteEffects.None, 0f);

            DrawCardStats(spriteBatch, card, cardRect, alpha);

            // In legendary-only mode every card gets the reward badge; otherwise only the two high
            // tiers get the danger badge.
            if (legendaryOnly)
                DrawLegendaryBadge(spriteBatch, card, cardRect, time, alpha);
            else if (IsHighTier(card.Difficulty))
                DrawDangerBadge(spriteBatch, cardRect, time, alpha);

            // The lock overlay is drawn last so it darkens everything, including the badge.
            if (locked)
            {
                spriteBatch.Draw(art.GetTexture01(), cardRect, Color.Black * (0.55f * alpha));
                string lockText = StringTable.LockedLabel();
                float lockScale = 0.8f;
                Vector2 lockSize = font.MeasureString(lockText) * lockScale;
                Vector2 lockPos = new(cardRect.Center.X - lockSize.X / 2f, cardRect.Center.Y - lockSize.Y / 2f);
                spriteBatch.DrawString(font, lockText, lockPos + new Vector2(1f, 1f), Color.Black * alpha, 0f, Vector2.Zero, lockScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, lockText, lockPos, new Color(255, 200, 100) * alpha, 0f, Vector2.Zero, lockScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Same geometry, glow and hover handling as DrawCard, but the accent comes from the item's
        /// Tint and there is no lock state.
        /// </summary>
        private void DrawOptionCard(SpriteBatch spriteBatch, MenuItem option, Rectangle rect, int index, float time, float alpha)
        {
            if (alpha <= 0f) return;

            float hover = optionHoverAmounts[index];
            float scale = optionScaleAmounts[index];
            bool isHovered = index == hoveredIndex;
            Color accent = option.Tint;

            int scaledWidth = (int)(rect.Width * scale);
            int scaledHeight = (int)(rect.Height * scale);
            int offsetX = (rect.Width - scaledWidth) / 2;
            int offsetY = (rect.Height - scaledHeight) / 2;
            Rectangle cardRect = new(rect.X + offsetX, rect.Y + offsetY, scaledWidth, scaledHeight);

            if (hover > 0f)
            {
                Rectangle glow = cardRect;
                glow.Inflate(8, 8);
                spriteBatch.Draw(art.GetTexture01(), glow, accent * (0.4f * hover * alpha));
            }

            Rectangle border = cardRect;
            border.Inflate(2, 2);
            spriteBatch.Draw(art.GetTexture01(), border, (isHovered ? accent : neonCrimson) * (0.8f * alpha));

            Color background = isHovered ? Color.Lerp(panelBg, accent, 0.15f) : panelBg;
            spriteBatch.Draw(art.GetTexture01(), cardRect, background * (0.95f * alpha));
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(cardRect.X, cardRect.Y, 5, cardRect.Height), accent * (0.9f * alpha));
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(cardRect.X + 5, cardRect.Y + 2, cardRect.Width - 10, 2), Color.White * (0.1f * alpha));

            float nameScale = 1.2f;
            Vector2 namePos = new(cardRect.X + 20, cardRect.Y + 15);
            Vector2 nameSize = font.MeasureString(option.Text) * nameScale;
            spriteBatch.DrawString(font, option.Text, namePos + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, option.Text, namePos, accent * alpha, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);

            Vector2 hintPos = new(cardRect.X + 20, namePos.Y + nameSize.Y + 2f);
            spriteBatch.DrawString(font, option.Hint, hintPos, Color.Gray * (0.9f * alpha), 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);

            float tipScale = 0.62f;
            // The shortcut line sits 32 px above the card's bottom edge.
            int tipY = cardRect.Y + cardRect.Height - 32;
            int tipX = cardRect.X + 20;
            Color tipColor = option.Index <= 1 ? Color.Gray : Color.OrangeRed;
            spriteBatch.DrawString(font, option.Shortcut, new Vector2(tipX, tipY), tipColor * (0.95f * alpha), 0f, Vector2.Zero, tipScale, SpriteEffects.None, 0f);

            // Shows Index as stored: option levels 1 to 7, sacrifice entries 0 to 4.
            string levelLabel = StringTable.LevelLabel() + option.Index;
            float levelScale = 0.7f;
            Vector2 levelSize = font.MeasureString(levelLabel) * levelScale;
            // Right-aligned 18 px inside the card's right edge, with a 1 px shadow.
            Vector2 levelPos = new(cardRect.Right - levelSize.X - 18f, cardRect.Y + 16);
            spriteBatch.DrawString(font, levelLabel, levelPos + new Vector2(1f, 1f), Color.Black * (0.6f * alpha), 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, levelLabel, levelPos, neonGold * alpha, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Shows the loot and health changes as whole percentages from Scale and Spacing along the
        /// card's bottom.
        /// </summary>
        private void DrawCardStats(SpriteBatch spriteBatch, LevelSelection card, Rectangle rect, float alpha)
        {
            float scale = 0.65f;
            int y = rect.Y + rect.Height - 35;
            int x = rect.X + 20;
            TextStyle info = card.Style;

            // Scale 1.5 gives +50, exactly 1 gives +0 because the test is >=, and 0.75 gives -25
            // with the sign coming from the number itself.
            string lootText = info.Scale >= 1f
                ? StringTable.Plus() + (int)((info.Scale - 1f) * 100f) + StringTable.LootSuffix()
                : (int)((info.Scale - 1f) * 100f) + StringTable.LootSuffix();
            Color lootColor = info.Scale >= 1f ? Color.LimeGreen : Color.OrangeRed;
            spriteBatch.DrawString(font, lootText, new Vector2(x, y), lootColor * (0.9f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            // The test here is strict: Spacing 1 gives 0 in green, 1.5 gives +50 in orange-red and
            // 0.75 gives -25 in green, the reverse colouring of loot.
            string healthText = info.Spacing > 1f
                ? StringTable.Plus() + (int)((info.Spacing - 1f) * 100f) + StringTable.HealthSuffix()
                : (int)((info.Spacing - 1f) * 100f) + StringTable.HealthSuffix();
            Color healthColor = info.Spacing > 1f ? Color.OrangeRed : Color.LimeGreen;
            Vector2 lootSize = font.MeasureString(lootText) * scale;
            // Health is placed 20 px after the measured width of the loot text.
            spriteBatch.DrawString(font, healthText, new Vector2(x + lootSize.X + 20f, y), healthColor * (0.9f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Shows the tier's reward multiplier from ProgressionTable, looked up by the enum's
        /// integer value; it is gold and pulsing while a ranked run is active, and grey with a note
        /// underneath otherwise.
        /// </summary>
        private void DrawLegendaryBadge(SpriteBatch spriteBatch, LevelSelection card, Rectangle rect, float time, float alpha)
        {
            bool unlocked = GameSession.GetInstance().IsRankedRunActive();
            float multiplier = ProgressionTable.GetMultiplier((int)card.Difficulty);
            string text = StringTable.MultiplierPrefix() + multiplier.ToString(StringTable.MultiplierFormat()) + StringTable.RewardSuffix();
            float scale = 0.62f;
            Vector2 size = font.MeasureString(text) * scale;
            // Right-aligned 20 px inside the card's right edge, padded 6 px around the text
            // horizontally and 3 px vertically.
            Rectangle badge = new(rect.Right - (int)size.X - 20, rect.Y + 12, (int)size.X + 12, (int)size.Y + 6);
            Color color = unlocked ? Color.Gold : new Color(120, 120, 140);

            if (unlocked)
            {
                float pulse = (float)(Math.Sin(time * 3f) * 0.5 + 0.5);
                Rectangle glow = badge;
                glow.Inflate(3, 3);
                spriteBatch.Draw(art.GetTexture01(), glow, color * (0.35f * pulse * alpha));
            }

            spriteBatch.Draw(art.GetTexture01(), badge, new Color(12, 10, 22) * (0.9f * alpha));
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(badge.X, badge.Y, badge.Width, 1), color * (0.8f * alpha));
            spriteBatch.Draw(art.GetTexture01(), new Rectangle(badge.X, badge.Bottom - 1, badge.Width, 1), color * (0.8f * alpha));
            spriteBatch.DrawString(font, text, new Vector2(badge.X + 6, badge.Y + 3), color * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

            if (!unlocked)
            {
                string note = StringTable.LegendaryLockedNote();
                float noteScale = 0.5f;
                Vector2 noteSize = font.MeasureString(note) * noteScale;
                // The note is right-aligned just under the badge.
                spriteBatch.DrawString(font, note, new Vector2(badge.Right - noteSize.X, badge.Bottom + 2), color * (0.8f * alpha), 0f, Vector2.Zero, noteScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws a crimson badge whose surrounding glow pulses with time.
        /// </summary>
        private void DrawDangerBadge(SpriteBatch spriteBatch, Rectangle rect, float time, float alpha)
        {
            float pulse = (float)(Math.Sin(time * 4f) * 0.5 + 0.5);
            string text = StringTable.DangerBadge();
            float scale = 0.6f;
            Vector2 size = font.MeasureString(text) * scale;
            // Same placement formula as the reward badge, so the two never appear together on one
            // card.
            Rectangle badge = new(rect.Right - (int)size.X - 20, rect.Y + 12, (int)size.X + 12, (int)size.Y + 6);

            Rectangle glow = badge;
            glow.Inflate(3, 3);
            spriteBatch.Draw(art.GetTexture01(), glow, Color.Crimson * (0.5f * pulse * alpha));
            spriteBatch.Draw(art.GetTexture01(), badge, Color.Crimson * (0.8f * alpha));

            Vector2 textPos = new(badge.X + 6, badge.Y + 3);
            spriteBatch.DrawString(font, text, textPos, Color.White * alpha, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Splits the tier's FontVariant on newlines into a box sized by the widest line, beside
        /// the main panel and level with the hovered card.
        /// </summary>
        private void DrawTooltip(SpriteBatch spriteBatch, LevelSelection card, int screenWidth, int screenHeight)
        {
            TextStyle info = card.Style;
            string[] lines = info.FontVariant.Split('\n', StringSplitOptions.None);
            float scale = 0.85f;
            // Each line takes the font's line spacing at 0.85 scale plus 4 px.
            float lineHeight = font.LineSpacing * scale + 4f;
            float maxWidth = 0f;

            foreach (string line in lines)
            {
                float lineWidth = font.MeasureString(line).X * scale;
                if (lineWidth > maxWidth) maxWidth = lineWidth;
            }

            int padding = 15;
            int width = (int)maxWidth + padding * 2;
            int height = (int)(lines.Length * lineHeight) + padding * 2;
            // Goes 20 px right of the panel and flips to its left side when it would pass 20 px
            // from the screen's right edge; the top uses the card Bounds written by this frame's
            // layout.
            int x = panelRect.Right + 20;
            int y = card.Bounds.Y;
            if (x + width > screenWidth - 20)
                x = panelRect.X - width - 20;

            Rectangle box = new(x, y, width, height);

            Rectangle outer = box;
            outer.Inflate(4, 4);
            // Drawn without the fade alpha, so the tooltip is always fully opaque.
            spriteBatch.Draw(art.GetTexture01(), outer, info.Foreground * 0.3f);

            Rectangle border = box;
            border.Inflate(2, 2);
            spriteBatch.Draw(art.GetTexture01(), border, info.Foreground * 0.6f);
            spriteBatch.Draw(art.GetTexture01(), box, panelBg * 0.97f);

            Rectangle strip = new(box.X, box.Y, 4, box.Height);
            spriteBatch.Draw(art.GetTexture01(), strip, info.Foreground * 0.8f);

            int textX = box.X + padding;
            int textY = box.Y + padding;
            for (int i = 0; i < lines.Length; i++)
            {
                // The first line takes the tier colour and the rest near-white, but a line
                // starting with the plus or minus string, or containing the danger text, is
                // recoloured, checked in that order; the first line can be recoloured too.
                Color color = i == 0 ? info.Foreground : Color.White * 0.9f;
                if (lines[i].StartsWith(StringTable.Plus()))
                    color = Color.LimeGreen;
                else if (lines[i].StartsWith(StringTable.Minus()))
                    color = Color.OrangeRed;
                else if (lines[i].Contains(StringTable.DangerBadge()))
                    color = Color.Crimson;

                Vector2 pos = new(textX, textY + i * lineHeight);
                spriteBatch.DrawString(font, lines[i], pos + Vector2.One, Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, lines[i], pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Centred text 15 px below the panel's bottom edge.
        /// </summary>
        private void DrawFooter(SpriteBatch spriteBatch, int x, int y, int width, float alpha, string text)
        {
            float scale = 0.7f;
            Vector2 size = font.MeasureString(text) * scale;
            Vector2 pos = new(x + (width - size.X) / 2f, y + 15);
            spriteBatch.DrawString(font, text, pos, Color.Gray * (0.7f * alpha), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Ease-out with overshoot: t = 0 gives 0, t = 1 gives 1, and t = 0.8 gives about 1.047,
        /// above the final value.
        /// </summary>
        private float EaseOutBack(float t)
        {
            return 1f + 2.70158f * (float)Math.Pow(t - 1f, 3d) + 1.70158f * (float)Math.Pow(t - 1f, 2d);
        }

        public void DrawOverlay(SpriteBatch spriteBatch)
        {
        }

        /// <summary>Tests whether the mouse position is inside the menu panel.</summary>
        public bool IsMouseOver()
        {
            // Always false while closed, whatever panelRect last held.
            if (!isOpen) return false;
            // Reads ScaledMouse rather than taking a state; panelRect comes from the last Draw and
            // stays empty until then, so nothing counts as over the panel before the first frame.
            MouseState mouse = ScaledMouse.GetScaledState();
            Point mp = new(mouse.X, mouse.Y);
            return panelRect.Contains(mp);
        }
    }
}
