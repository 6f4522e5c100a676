/*
 * Shows a modal detail popup for one building and lets its owner spend upgrade points, pick an
 * effect or reset upgrades. Show stores the building, restarts the fade and opening timers and
 * marks the stat texts stale. Update runs each tick and must run before Draw. It advances the fade
 * and the portrait rotation, rebuilds the row, reset and close hit rectangles, and turns each
 * fresh left-button press into one action. Draw recomputes stale stats, then paints everything and
 * sets the effect-arrow rectangles, which Update reads on its next click. Clicks that change
 * counts set statsDirty, so the next Draw rebuilds the readouts.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus
{
    /// <summary>
    /// Popup panel for a building: portrait, name, elements, selectable effect,
    /// stat readouts and upgrade rows with +1, +10 and reset buttons.
    /// </summary>
    public class EntryDetailPanel
    {
        /// <summary>
        /// Sentinel for "no sprite"; RefreshSprite compares the wanted index with this to decide
        /// whether to build a new AnimatedSprite.
        /// </summary>
        private int spriteIndex = int.MinValue;
        /// <summary>
        /// Hit rectangles for the +1 buttons, indexed by upgrade row 0..6. LayoutButtons rebuilds
        /// them each Update and Draw reads them to place labels, so before the first Update they
        /// are all empty.
        /// </summary>
        private readonly Rectangle[] plusButtons = new Rectangle[7];
        /// <summary>
        /// Hit rectangles for the +10 buttons; each sits right of its +1 button in the same row,
        /// set by LayoutButtons.
        /// </summary>
        private readonly Rectangle[] plusTenButtons = new Rectangle[7];
        /// <summary>
        /// Opacity factor from 0 to 1 that multiplies every color the panel draws; Show sets it to
        /// 0 and Update raises it.
        /// </summary>
        private float fade = 0f;
        private const float PopDuration = 0.3f;
        private const float BurstDuration = 0.55f;
        /// <summary>
        /// Seconds since Show. Starting at 99 keeps the opening burst and scale pop finished until
        /// Show resets it to 0.
        /// </summary>
        private float openTime = 99f;
        private static readonly Microsoft.Xna.Framework.Color GoldColor = new Microsoft.Xna.Framework.Color(255, 210, 90);
        /// <summary>
        /// Last mouse state, kept so Update counts a click only on the frame the left button goes
        /// from released to pressed.
        /// </summary>
        private MouseState previousMouse;
        private readonly Microsoft.Xna.Framework.Color accentColor = new Microsoft.Xna.Framework.Color(64, 132, 222);
        private readonly Microsoft.Xna.Framework.Color highlightColor = new Microsoft.Xna.Framework.Color(120, 205, 255);
        private readonly Microsoft.Xna.Framework.Color buttonColor = new Microsoft.Xna.Framework.Color(30, 60, 120);
        private readonly Microsoft.Xna.Framework.Color panelColor = new Microsoft.Xna.Framework.Color(12, 18, 34);
        private readonly Microsoft.Xna.Framework.Color insetColor = new Microsoft.Xna.Framework.Color(14, 22, 44);
        /// <summary>
        /// Filled lazily by Draw from GameSession; every text measurement and DrawText call depends
        /// on it.
        /// </summary>
        private SpriteFont font;
        /// <summary>
        /// Texture stretched for every filled rectangle; also lazily fetched in Draw, which draws
        /// nothing until both this and the font exist.
        /// </summary>
        private Texture2D pixel;
        private AnimatedSprite sprite;

        private const float FadeInSpeed = 4f;
        private const float DirectionInterval = 1.2f;
        /// <summary>
        /// Accumulates frame time; every 1.2 s the portrait turns one direction step. Reset to 0
        /// whenever a new sprite is built.
        /// </summary>
        private float directionTimer = 0f;
        private const float SpriteScale = 1.5f;
        /// <summary>
        /// Set by LayoutButtons to the bottom-left of the right column; Update only acts on it when
        /// the building has used slots.
        /// </summary>
        private Rectangle resetButton;
        private Building building;
        /// <summary>
        /// Small box near the top-right corner, placed by LayoutButtons and checked first among
        /// clicks in Update.
        /// </summary>
        private Rectangle closeButton;
        private const int MaxPanelWidth = 1_250;
        private const int MaxPanelHeight = 760;
        /// <summary>
        /// Effect-selector arrow, placed by Draw rather than LayoutButtons; Draw sets it to
        /// Rectangle.Empty when there are no options, so Update's Contains test never matches.
        /// </summary>
        private Rectangle previousButton;
        /// <summary>
        /// One color per stat slot. Draw uses the same index for the stat list and for the upgrade
        /// rows, so row i and stat i always share a color.
        /// </summary>
        private static readonly Microsoft.Xna.Framework.Color[] StatColors = new Microsoft.Xna.Framework.Color[] { new Microsoft.Xna.Framework.Color(231, 76, 60), new Microsoft.Xna.Framework.Color(80, 200, 120), new Microsoft.Xna.Framework.Color(176, 190, 197), new Microsoft.Xna.Framework.Color(120, 190, 255), new Microsoft.Xna.Framework.Color(150, 220, 255), new Microsoft.Xna.Framework.Color(255, 105, 180), new Microsoft.Xna.Framework.Color(255, 140, 60) };
        /// <summary>
        /// Forward arrow of the effect selector; a click here steps +1, the previous arrow steps
        /// -1.
        /// </summary>
        private Rectangle nextButton;
        /// <summary>
        /// Cache key for WrapDescription together with wrappedWidth; the wrapped lines are reused
        /// while both match.
        /// </summary>
        private string wrappedEffect;
        /// <summary>
        /// Output of WrapDescription, at most three lines; Draw sizes the effect card from its
        /// count.
        /// </summary>
        private readonly List<string> wrappedLines = new List<string>();
        private const float DescriptionScale = 0.7f;
        private int wrappedWidth = -1;
        /// <summary>
        /// Formatted stat values, index matching Presets.PrimaryLabels and StatColors in Draw's
        /// stat list; written only by RecalculateStats.
        /// </summary>
        private readonly string[] statTexts = new string[7];
        /// <summary>
        /// True after Show or a successful upgrade or reset; Draw calls RecalculateStats while it
        /// is set, which clears it.
        /// </summary>
        private bool statsDirty = true;
        /// <summary>
        /// Per-row cached upgrade label built by GetEffectText; a null entry means not built yet.
        /// </summary>
        private readonly string[] effectTexts = new string[7];
        /// <summary>
        /// Level each cached label was built for; a different level forces a rebuild.
        /// </summary>
        private readonly int[] effectLevels = new int[7];
        private const int RowsTop = 150;

        /// <summary>Whether the popup is open.</summary>
        public bool IsOpen { get; private set; }

        /// <summary>Word-wraps the selected effect's description into at most three lines.
        /// Re-wraps only when the effect or the available width changes.</summary>
        private void WrapDescription(string effectName, string description, int maxWidth)
        {
            // Cache hit. Only the name and width are compared, not the description text.
            if (this.wrappedEffect == effectName && this.wrappedWidth == maxWidth) return;
            this.wrappedEffect = effectName;
            this.wrappedWidth = maxWidth;
            this.wrappedLines.Clear();
            // Accumulates words until the next word would overflow the width.
            string line = StringTable.Empty();
            foreach (string word in description.Split(' '))
            {
                string candidate = ((line.Length == 0) ? word : (line + StringTable.Space() + word));
                // Widths are measured at 0.7 scale to match the 0.7 scale Draw uses for these
                // lines. A word is always placed on an empty line even if it alone is wider than
                // maxWidth, so a very long word overflows instead of looping.
                if (line.Length > 0 && this.font.MeasureString(candidate).X * 0.7f > (float)maxWidth)
                {
                    this.wrappedLines.Add(line);
                    line = word;
                }
                else line = candidate;
            }
            // Flushes the last partial line; a description with no words leaves the list empty.
            if (line.Length > 0) this.wrappedLines.Add(line);
            if (this.wrappedLines.Count > 3)
            {
                this.wrappedLines.RemoveRange(3, this.wrappedLines.Count - 3);
                this.wrappedLines[2] += StringTable.Ellipsis();
            }
        }

        /// <summary>Height of each upgrade row, so that seven rows fit below the header.</summary>
        private static int GetRowHeight(Rectangle bounds) => Math.Clamp((bounds.Height - 150 - 70) / 7, 56, 78);

        /// <summary>
        /// Returns the label shown inside an upgrade row's bar. Level 0 or below shows the row's
        /// secondary label with an inactive suffix. Otherwise the first four slots show "level +
        /// suffix" and the last three prefix a plus sign, e.g. level 3 in the fifth slot gives Plus
        /// + "3" + suffix 5. The result is cached per row and rebuilt only when the level changes.
        /// </summary>
        private string GetEffectText(int stat, int level)
        {
            // The null test is needed because effectLevels starts at 0: without it a first call
            // with level 0 would return the uncached null entry.
            if (this.effectTexts[stat] == null || this.effectLevels[stat] != level)
            {
                this.effectLevels[stat] = level;
                string text;
                if (level <= 0)
                {
                    text = Presets.SecondaryLabels[stat] + StringTable.InactiveSuffix();
                }
                else
                {
                    // Row index is cast to StatSlot, so the enum's member order decides which
                    // suffix each row uses.
                    switch ((StatSlot)stat)
                    {
                        case StatSlot.First:
                            text = $"{level}{StringTable.EffectSuffix1()}";
                            break;
                        case StatSlot.Second:
                            text = $"{level}{StringTable.EffectSuffix2()}";
                            break;
                        case StatSlot.Third:
                            text = $"{level}{StringTable.EffectSuffix3()}";
                            break;
                        case StatSlot.Fourth:
                            text = $"{level}{StringTable.EffectSuffix4()}";
                            break;
                        case StatSlot.Fifth:
                            text = $"{StringTable.Plus()}{level}{StringTable.EffectSuffix5()}";
                            break;
                        case StatSlot.Sixth:
                            text = $"{StringTable.Plus()}{level}{StringTable.EffectSuffix6()}";
                            break;
                        case StatSlot.Seventh:
                            text = $"{StringTable.Plus()}{level}{StringTable.EffectSuffix7()}";
                            break;
                        default:
                            text = StringTable.Empty();
                            break;
                    }
                }
                this.effectTexts[stat] = text;
            }
            return this.effectTexts[stat];
        }
        /// <summary>Opens the popup for the given building.</summary>
        public void Show(Building entry)
        {
            // Replaces any building shown before; all per-building state below is reset so nothing
            // carries over.
            this.building = entry;
            this.IsOpen = true;
            // Fade and openTime at 0 restart the fade-in, the ring-and-spark burst and the scale
            // pop.
            this.fade = 0f;
            this.openTime = 0f;
            // Forces the next Draw to recompute readouts for the new building.
            this.statsDirty = true;
            // Seeding with the current state means a button already held when the popup opens is
            // not seen as a new click on the first Update.
            this.previousMouse = ScaledMouse.GetScaledState();
            // Picks the portrait immediately so the first Draw can show it before any Update.
            this.RefreshSprite();
        }
        /// <summary>Closes the popup.</summary>
        public void Hide()
        {
            // Only the flag changes; building, caches and rectangles remain until the next Show
            // overwrites them.
            this.IsOpen = false;
        }
        /// <summary>Whether the popup is open and a screen point lies within its frame.</summary>
        public bool IsOverPanel(Point point)
        {
            if (this.IsOpen)
            {
                // Uses the unscaled frame, so during the opening pop (scale 0.9 to about 1.09) the
                // hit area differs slightly from what is drawn.
                return this.GetPanelBounds().Contains(point);
            }
            return false;
        }
        /// <summary>The centered panel's frame, clamped to the viewport with a margin.</summary>
        private Rectangle GetPanelBounds()
        {
            // Example: a 1280x720 viewport gives width min(1250, 1240)=1240 and height min(760,
            // 680)=680, placed at (20, 20) so a 20 px margin remains on each side.
            Viewport viewport = GameSession.GetScreenViewport();
            int width = Math.Min(1_250, viewport.Width - 40);
            int height = Math.Min(760, viewport.Height - 40);
            return new Rectangle((viewport.Width - width) / 2, (viewport.Height - height) / 2, width, height);
        }
        /// <summary>Picks the portrait sprite for the building and recreates it when it changes.</summary>
        private void RefreshSprite()
        {
            // Sprite 27 is used only when it is loaded and the 3D projector is off; otherwise 3.
            int fallback = ((SpriteCache.HasSprite(27) && !IsoGrid.ExternalProjectorEnabled) ? 27 : 3);
            // Default-type buildings use the fallback sprite; every other building uses the sprite
            // set chosen for the current session stage.
            int index = ((building != null && building.IsDefaultType()) ? fallback : SpriteCache.SpriteSetForLevel(GameSession.GetInstance().stage));
            // A negative set index means no portrait: the sprite is dropped and the sentinel
            // restored, and Draw skips the portrait image.
            if (index < 0)
            {
                this.sprite = null;
                this.spriteIndex = int.MinValue;
            }
            else if (index != this.spriteIndex || this.sprite == null)
            {
                this.spriteIndex = index;
                this.sprite = new AnimatedSprite(index);
                this.directionTimer = 0f;
            }
        }
        /// <summary>Ticks the popup: fades it in, animates the portrait and handles clicks on
        /// the close box, the upgrade buttons, the effect arrows and the reset button.
        /// Clicking outside the panel closes it.</summary>
        public void Update(GameTime gameTime)
        {
            if (!this.IsOpen)
            {
                return;
            }
            // The popup closes itself when its building is gone or no longer reports health,
            // before any input is read.
            if (this.building == null || !this.building.HasHealth())
            {
                this.Hide();
                return;
            }
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Rises by 4 per second; at 60 fps each frame adds about 0.067, reaching 1 after 0.25
            // s.
            this.fade = Math.Min(1f, this.fade + 4f * elapsed);
            this.openTime += elapsed;
            // Re-evaluated each tick so a stage change swaps the portrait while the popup is open.
            this.RefreshSprite();
            if (this.sprite != null)
            {
                this.sprite.Update(elapsed, 0f);
                this.directionTimer += elapsed;
                // Subtracting the interval instead of zeroing keeps the turn rate steady when a
                // frame overshoots 1.2 s.
                if (this.directionTimer >= 1.2f)
                {
                    this.directionTimer -= 1.2f;
                    this.sprite.SetDirection(this.sprite.Direction + 1);
                }
            }
            // Hit rectangles are rebuilt before any hit test so they follow the current viewport
            // size.
            this.LayoutButtons();
            MouseState mouse = ScaledMouse.GetScaledState();
            bool clicked = mouse.LeftButton == ButtonState.Pressed && this.previousMouse.LeftButton == ButtonState.Released;
            // Stored on every tick, clicked or not, so the edge test compares consecutive frames.
            this.previousMouse = mouse;
            if (!clicked)
            {
                return;
            }
            Point mousePoint = new Point(mouse.X, mouse.Y);
            // Checked before the ownership test, so anyone can close the popup.
            if (this.closeButton.Contains(mousePoint))
            {
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5_000f);
                this.Hide();
                return;
            }
            // Edits are allowed only when the building's Group equals the local player's Level;
            // for other buildings the click skips straight to the outside-panel test.
            if (this.building.Group == GameSession.GetInstance().LocalPlayer.Level)
            {
                for (int row = 0; row < this.plusButtons.Length; row++)
                {
                    // A hit on a row button ends the click handling even when nothing was added,
                    // so pressing a full row never closes the panel.
                    if (this.plusButtons[row].Contains(mousePoint))
                    {
                        if (this.building.TryAddOne(row, false))
                        {
                            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5_000f);
                            this.statsDirty = true;
                        }
                        return;
                    }
                    if (this.plusTenButtons[row].Contains(mousePoint))
                    {
                        // TryAddAmount returns how many were added; any positive count counts as
                        // success, so fewer than 10 free points still applies.
                        if (this.building.TryAddAmount(row, 10, false) > 0)
                        {
                            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5_000f);
                            this.statsDirty = true;
                        }
                        return;
                    }
                }
                // These rectangles come from the previous Draw; with no options they are empty and
                // cannot match.
                if (this.previousButton.Contains(mousePoint) || this.nextButton.Contains(mousePoint))
                {
                    this.CycleEffect((this.nextButton.Contains(mousePoint)) ? 1 : -1);
                    return;
                }
                // With no used slots the reset click falls through; since the button lies inside
                // the panel, nothing happens.
                if (this.resetButton.Contains(mousePoint) && this.building.GetUsedSlots() > 0)
                {
                    // After clearing, the next Draw shows zero levels and rebuilt stats.
                    this.building.ClearCounts(false);
                    AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5_000f);
                    this.statsDirty = true;
                    return;
                }
            }
            // A click inside the panel that hit no control does nothing; only clicks outside close
            // it.
            if (!this.GetPanelBounds().Contains(mousePoint))
            {
                this.Hide();
            }
        }

        /// <summary>
        /// Places the upgrade-row buttons and the reset and close boxes for the right half. Example
        /// with bounds (20, 20, 1240, 680): x = 20+620+30 = 670, width = 1260-30-670 = 560, top =
        /// 170, row height = clamp(460/7=65, 56, 78) = 65. Row i's buttons then sit at y = 170 +
        /// 65i + 5, +10 at x 1168 (58 wide) and +1 at x 1116 (46 wide, 6 px gap).
        /// </summary>
        private void LayoutButtons()
        {
            Rectangle bounds = this.GetPanelBounds();
            // Same column arithmetic as Draw's rightX and rightWidth, so drawn rows and hit
            // rectangles line up.
            int x = bounds.X + bounds.Width / 2 + 30;
            int width = bounds.Right - 30 - x;
            int top = bounds.Y + 150;
            int rowHeight = GetRowHeight(bounds);
            for (int i = 0; i < this.plusButtons.Length; i++)
            {
                // Centres the 46 px button inside the row's visible height rowHeight-8, which is
                // the height Draw gives each row box.
                int buttonY = top + i * rowHeight + (rowHeight - 8 - 46) / 2;
                this.plusTenButtons[i] = new Rectangle(x + width - 62, buttonY, 58, 46);
                this.plusButtons[i] = new Rectangle(this.plusTenButtons[i].X - 52, buttonY, 46, 46);
            }
            // Fixed 150x40 box 64 px above the panel bottom, at the left of the right column.
            this.resetButton = new Rectangle(x, bounds.Bottom - 64, 150, 40);
            this.closeButton = new Rectangle(bounds.Right - 46, bounds.Y + 18, 28, 28);
        }
        /// <summary>Recomputes the stat readouts from the spawner's base values, the
        /// building's bonuses and its elements, in a fixed order.</summary>
        private void RecalculateStats()
        {
            // Cleared first so a stale flag cannot cause another recompute later in the same Draw.
            this.statsDirty = false;
            // Without an active level the base values fall back to constants: health 10, damage 1,
            // range 430, no extra damage, no shield bonus.
            EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
            // The base values are floored at 10 for health and 1 for damage even when the spawner
            // reports less.
            long baseHealth = ((spawner == null) ? 10L : Math.Max(10L, spawner.baseHealth));
            long baseDamage = ((spawner == null) ? 1L : Math.Max(1L, spawner.baseDamage));
            // Range base is at least 120 whether or not a spawner exists.
            int baseRange = Math.Max(120, (spawner == null) ? 430 : spawner.baseSpeed);
            // Building bonuses are added through EnemySpawner.SaturatingAdd on the long totals.
            long health = EnemySpawner.SaturatingAdd(baseHealth, this.building.GetBaseDamage());
            long damage = EnemySpawner.SaturatingAdd(baseDamage, this.building.GetElementalDamage());
            long extraDamage = ((spawner != null) ? spawner.extraDamage : 0) + Math.Max(0L, this.building.GetHealingPower());
            // Range percent scales the base: 430 with a 20 percent bonus gives 430 * 1.2 = 516,
            // truncated to int.
            int range = (int)((float)baseRange * (1f + (float)this.building.GetRangePercent() / 100f));
            float crit = ((spawner != null) ? spawner.ShieldBonus : 0f) + this.building.GetBlockPercent();
            int targets = this.building.GetRoundedStatPercent();
            // Attack interval in seconds before element and speed adjustments.
            float interval = 1.5f;
            ApplyElementBonus(this.building.PrimaryElement(), ref health, ref damage, ref range, ref targets, ref crit, ref interval);
            // The secondary element is applied only when it differs from the primary, so a doubled
            // element counts once.
            if (this.building.SecondaryElement() != this.building.PrimaryElement())
            {
                ApplyElementBonus(this.building.SecondaryElement(), ref health, ref damage, ref range, ref targets, ref crit, ref interval);
            }
            float speedBonus = this.building.GetRoundedDefensePercent();
            // Speed bonus divides the interval, floored at 0.4 s. Example: 1.5 s with 50 percent
            // gives 1.0 s; after Ice (1.5/1.1 = 1.364 s) the same bonus gives 0.909 s.
            if (speedBonus > 0f)
            {
                interval = Math.Max(0.4f, interval / (1f + speedBonus / 100f));
            }
            // Slot order here must follow Draw's pairing of statTexts[i] with PrimaryLabels[i] and
            // StatColors[i].
            this.statTexts[0] = damage.ToString(StringTable.NumberFormat());
            this.statTexts[1] = health.ToString(StringTable.NumberFormat());
            this.statTexts[2] = extraDamage.ToString(StringTable.NumberFormat());
            this.statTexts[3] = TimeFormatter.FormatRate(interval);
            this.statTexts[4] = range.ToString(StringTable.NumberFormat());
            this.statTexts[5] = crit.ToString(StringTable.DecimalFormat()) + StringTable.PercentSuffix();
            this.statTexts[6] = $"{targets}";
        }
        /// <summary>
        /// Adjusts the working stats in place for one element. Percentage boosts truncate toward
        /// zero and are floored at 1, e.g. damage 10 with Fire becomes 11 but damage 5 with Energy
        /// stays 5 (5.25 truncated). Elements without a case leave every value unchanged.
        /// </summary>
        private static void ApplyElementBonus(EvvaBex.ElementType element, ref long health, ref long damage, ref int range, ref int targets, ref float crit, ref float interval)
        {
            switch (element)
            {
                case EvvaBex.ElementType.Fire:
                    damage = Math.Max(1L, (long)(damage * 1.1));
                    break;
                case EvvaBex.ElementType.Earth:
                    health = Math.Max(1L, (long)(health * 1.15));
                    break;
                case EvvaBex.ElementType.Ice:
                    // Ice shortens the interval by dividing by 1.1 with the same 0.4 s floor used
                    // for the speed bonus.
                    interval = Math.Max(0.4f, interval / 1.1f);
                    break;
                case EvvaBex.ElementType.Lightning:
                    // Lightning: 430 * 1.15 truncates to 494.
                    range = (int)((float)range * 1.15f);
                    break;
                case EvvaBex.ElementType.Poison:
                    damage = Math.Max(1L, (long)(damage * 1.15));
                    break;
                case EvvaBex.ElementType.Radiation:
                    // Radiation adds a flat 5 targets instead of a percentage.
                    targets += 5;
                    break;
                case EvvaBex.ElementType.Energy:
                    damage = Math.Max(1L, (long)(damage * 1.05));
                    break;
                case EvvaBex.ElementType.Spirit:
                    crit += 5f;
                    break;
                case EvvaBex.ElementType.Blood:
                    damage = Math.Max(1L, (long)(damage * 1.08));
                    break;
                case EvvaBex.ElementType.Holy:
                    damage = Math.Max(1L, (long)(damage * 1.05));
                    health = Math.Max(1L, (long)(health * 1.05));
                    break;
                case EvvaBex.ElementType.Nature:
                    health = Math.Max(1L, (long)(health * 1.05));
                    break;
            }
        }
        /// <summary>Draws the popup over the scene: a dimmer, the panel with its opening
        /// animation, the portrait, name, elements, effect selector and description,
        /// the stat list and the upgrade rows.</summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            // Also returns while closed even if Update has not run, so nothing is drawn for a
            // closed popup.
            if (!this.IsOpen || this.building == null)
            {
                return;
            }
            if (this.font == null)
            {
                this.font = GameSession.GetInstance().Font;
            }
            if (this.pixel == null)
            {
                this.pixel = GameSession.GetInstance().textures.GetTexture01();
            }
            // Nothing is drawn until both resources are available; this check comes before the
            // stat recompute.
            if (this.font == null || this.pixel == null)
            {
                return;
            }
            if (this.statsDirty)
            {
                this.RecalculateStats();
            }
            Viewport viewport = GameSession.GetScreenViewport();
            Rectangle bounds = this.GetPanelBounds();
            MouseState mouse = ScaledMouse.GetScaledState();
            Point mousePoint = new Point(mouse.X, mouse.Y);
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // Primary element color tints the portrait frame, badge and burst; with no element the
            // highlight color stands in.
            Microsoft.Xna.Framework.Color elementColor = ((this.building.PrimaryElement() != EvvaBex.ElementType.None) ? ElementSpread.ElementColor(this.building.PrimaryElement()) : this.highlightColor);
            // Full-screen dimmer at up to 75 percent black, scaling with fade.
            spriteBatch.Draw(this.pixel, new Rectangle(0, 0, viewport.Width, viewport.Height), (Microsoft.Xna.Framework.Color.Black * (0.75f * this.fade)));
            // The burst is drawn before the pop transform starts, so its rings and sparks are not
            // scaled.
            this.DrawOpenBurst(spriteBatch, bounds, elementColor);
            bool popping = this.openTime < 0.3f;
            if (popping)
            {
                // Pop scale runs from 0.9 at openTime 0 to about 1.009 at 0.15 s (EaseOutBack
                // overshoots to 1.088) and settles near 1 at 0.3 s.
                float scale = 0.9f + 0.1f * EaseOutBack(this.openTime / 0.3f);
                spriteBatch.End();
                // Ends the caller's batch and restarts it scaled about the panel centre, then
                // through the UI scale matrix; the block at the end restarts a plain UI-scaled
                // batch so the caller still has one open.
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, Matrix.CreateTranslation(-bounds.Center.X, -bounds.Center.Y, 0f) * Matrix.CreateScale(scale) * Matrix.CreateTranslation(bounds.Center.X, bounds.Center.Y, 0f) * GameSession.GetUiScaleMatrix());
            }
            Rectangle glow = bounds;
            glow.Inflate(8, 8);
            spriteBatch.Draw(this.pixel, glow, (this.accentColor * (0.2f * this.fade)));
            this.DrawFrame(spriteBatch, bounds, 2, (this.accentColor * (0.85f * this.fade)));
            spriteBatch.Draw(this.pixel, bounds, this.panelColor * this.fade);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, 82), (this.accentColor * (0.1f * this.fade)));
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y + 80, bounds.Width, 2), (this.accentColor * (0.5f * this.fade)));
            // The title is drawn at scale 1.6, so subtracting width * 0.8 (half of 1.6) centres it
            // on the panel.
            this.DrawText(spriteBatch, StringTable.PanelTitle(), new Vector2((float)bounds.Center.X - this.font.MeasureString(StringTable.PanelTitle()).X * 0.8f, bounds.Y + 22), (this.highlightColor * this.fade), 1.6f);
            this.DrawText(spriteBatch, StringTable.PanelHint(), new Vector2(bounds.X + 18, bounds.Y + 12), (Microsoft.Xna.Framework.Color.LightGray * (0.6f * this.fade)), 0.7f);
            bool closeHovered = this.closeButton.Contains(mousePoint);
            spriteBatch.Draw(this.pixel, this.closeButton, ((closeHovered ? new Microsoft.Xna.Framework.Color(200, 60, 60) : this.buttonColor) * this.fade));
            // Same centring: 0.4 is half the 0.8 draw scale.
            this.DrawText(spriteBatch, StringTable.CloseLabel(), new Vector2((float)this.closeButton.Center.X - this.font.MeasureString(StringTable.CloseLabel()).X * 0.4f, this.closeButton.Y + 3), (Microsoft.Xna.Framework.Color.White * this.fade), 0.8f);
            // Left column starts 40 px in and ends 30 px before the midline; a 1240 px panel gives
            // leftWidth 550.
            int leftX = bounds.X + 40;
            int leftWidth = bounds.Width / 2 - 70;
            int portraitSize = 190;
            Rectangle portrait = new Rectangle(leftX, bounds.Y + 104, portraitSize, portraitSize);
            Rectangle portraitGlow = portrait;
            portraitGlow.Inflate(5, 5);
            spriteBatch.Draw(this.pixel, portraitGlow, (elementColor * (0.18f * this.fade)));
            spriteBatch.Draw(this.pixel, portrait, this.insetColor * this.fade);
            this.DrawFrame(spriteBatch, portrait, 2, (elementColor * (0.9f * this.fade)));
            // Dark oval-like strip under the sprite, half the portrait wide, 24 px above its
            // bottom.
            spriteBatch.Draw(this.pixel, new Rectangle(portrait.Center.X - portraitSize / 4, portrait.Bottom - 24, portraitSize / 2, 5), (Microsoft.Xna.Framework.Color.Black * (0.35f * this.fade)));
            if (this.sprite != null)
            {
                Vector2 spritePosition = new Vector2(portrait.Center.X, (float)portrait.Center.Y + (float)portraitSize * 0.06f);
                // Sprite is given 190 * 0.95 * 1.5 = 270.75 as its size argument, larger than the
                // 190 px box.
                this.sprite.Draw(spriteBatch, spritePosition, (float)portraitSize * 0.95f * 1.5f, Microsoft.Xna.Framework.Color.White * this.fade, 1f);
            }
            float textX = portrait.Right + 18;
            this.DrawText(spriteBatch, this.building.Kind, new Vector2(textX, portrait.Y + 14), Microsoft.Xna.Framework.Color.White * this.fade, 1.05f);
            this.DrawText(spriteBatch, StringTable.EntrySubtitle(), new Vector2(textX, portrait.Y + 46), (new Microsoft.Xna.Framework.Color(150, 165, 195) * this.fade), 0.68f);
            if (this.building.PrimaryElement() != EvvaBex.ElementType.None)
            {
                // One name when the secondary is None or equals the primary, otherwise both joined
                // by the separator.
                string elementText = ((this.building.SecondaryElement() == this.building.PrimaryElement() || this.building.SecondaryElement() == EvvaBex.ElementType.None) ? this.building.PrimaryElement().ToString() : $"{this.building.PrimaryElement()}{StringTable.ElementSeparator()}{this.building.SecondaryElement()}");
                Vector2 elementSize = this.font.MeasureString(elementText) * 0.68f;
                // Badge is the measured text size at 0.68 scale plus 16 px horizontal and 8 px
                // vertical padding.
                Rectangle badge = new Rectangle((int)textX, portrait.Y + 74, (int)elementSize.X + 16, (int)elementSize.Y + 8);
                spriteBatch.Draw(this.pixel, badge, (Microsoft.Xna.Framework.Color.Lerp(this.insetColor, elementColor, 0.35f) * this.fade));
                this.DrawFrame(spriteBatch, badge, 1, (elementColor * (0.7f * this.fade)));
                this.DrawText(spriteBatch, elementText, new Vector2(badge.X + 8, badge.Y + 4), (Microsoft.Xna.Framework.Color.Lerp(elementColor, Microsoft.Xna.Framework.Color.White, 0.35f) * this.fade), 0.68f);
            }
            // Rebuilt each frame; the same list (with a leading "none") is what CycleEffect steps
            // through.
            List<string> options = this.building.CollectTargetNames();
            this.DrawText(spriteBatch, StringTable.EffectHeader(), new Vector2(textX, portrait.Bottom - 82), (this.highlightColor * (0.85f * this.fade)), 0.68f);
            if (options.Count == 0)
            {
                // Empty rectangles keep Update from cycling when there is nothing to choose.
                this.nextButton = (this.previousButton = Rectangle.Empty);
                this.DrawText(spriteBatch, StringTable.NoEffects(), new Vector2(textX, portrait.Bottom - 54), (new Microsoft.Xna.Framework.Color(120, 135, 165) * this.fade), 0.6f);
            }
            else
            {
                // A null target shows the none label in gray; a chosen target is drawn in gold.
                string optionText = this.building.TargetName() ?? StringTable.NoneLabel();
                int optionY = portrait.Bottom - 58;
                // Only changes how the arrows look; Update repeats the ownership test before
                // cycling.
                bool canEdit = this.building.Group == GameSession.GetInstance().LocalPlayer.Level;
                this.previousButton = new Rectangle((int)textX, optionY, 28, 28);
                Rectangle optionBox = new Rectangle(this.previousButton.Right + 6, optionY, 190, 28);
                this.nextButton = new Rectangle(optionBox.Right + 6, optionY, 28, 28);
                this.DrawButton(spriteBatch, this.previousButton, StringTable.PreviousLabel(), 0.8f, canEdit, mousePoint);
                spriteBatch.Draw(this.pixel, optionBox, this.insetColor * this.fade);
                this.DrawFrame(spriteBatch, optionBox, 1, (elementColor * (0.6f * this.fade)));
                float optionScale = 0.74f;
                Vector2 optionSize = this.font.MeasureString(optionText) * optionScale;
                // Shrinks text to fit 10 px inside the 190 px box: a name 200 px wide at 0.74
                // scale is drawn at 0.74 * 180 / 200 = 0.666.
                if (optionSize.X > (float)(optionBox.Width - 10))
                {
                    optionScale *= (float)(optionBox.Width - 10) / optionSize.X;
                    optionSize = this.font.MeasureString(optionText) * optionScale;
                }
                this.DrawText(spriteBatch, optionText, new Vector2((float)optionBox.Center.X - optionSize.X / 2f, (float)optionBox.Center.Y - optionSize.Y / 2f), ((this.building.TargetName() == null) ? Microsoft.Xna.Framework.Color.LightGray : GoldColor) * this.fade, optionScale);
                this.DrawButton(spriteBatch, this.nextButton, StringTable.NextLabel(), 0.8f, canEdit, mousePoint);
            }
            int cursorY = portrait.Bottom + 16;
            string effectName = this.building.TargetName();
            ItemDefinition selected = null;
            // Looks up the first effect definition whose Tooltip equals the chosen name and which
            // has a model; skips null entries.
            if (!string.IsNullOrEmpty(effectName) && this.building.Effects2 != null)
            {
                foreach (ItemDefinition definition in this.building.Effects2)
                {
                    if (definition == null || !definition.HasModel || !(definition.Tooltip == effectName))
                    {
                        continue;
                    }
                    selected = definition;
                    break;
                }
            }
            // The description card appears only for a found definition with a non-empty subtitle;
            // otherwise the stats box moves up.
            if (selected != null && !string.IsNullOrEmpty(selected.Subtitle))
            {
                Microsoft.Xna.Framework.Color effectColor = selected.ColorFor(effectName);
                // Wrap width leaves 28 px for the card's left padding and accent stripe.
                this.WrapDescription(effectName, selected.Subtitle, leftWidth - 28);
                // Header band of 40 px plus 22 px per line; three lines give a 106 px card.
                int cardHeight = 40 + this.wrappedLines.Count * 22;
                Rectangle card = new Rectangle(leftX, cursorY, leftWidth, cardHeight);
                cursorY = card.Bottom + 10;
                // Glow pulse between 0 and 1 with a period of about 2.4 s (2π / 2.6).
                float pulse = 0.5f + 0.5f * (float)Math.Sin(time * 2.6);
                Rectangle cardGlow = card;
                cardGlow.Inflate(4, 4);
                spriteBatch.Draw(this.pixel, cardGlow, (effectColor * ((0.1f + 0.1f * pulse) * this.fade)));
                spriteBatch.Draw(this.pixel, card, this.insetColor * (0.95f * this.fade));
                this.DrawFrame(spriteBatch, card, 1, (effectColor * ((0.5f + 0.3f * pulse) * this.fade)));
                spriteBatch.Draw(this.pixel, new Rectangle(card.X, card.Y, 4, card.Height), (effectColor * (0.9f * this.fade)));
                this.DrawText(spriteBatch, effectName.ToUpperInvariant(), new Vector2(card.X + 14, card.Y + 7), (Microsoft.Xna.Framework.Color.Lerp(effectColor, Microsoft.Xna.Framework.Color.White, 0.35f) * this.fade), 0.78f);
                string radiusText = StringTable.RadiusPrefix() + selected.Radius.ToString(StringTable.DecimalFormat()) + StringTable.RadiusSuffix();
                Vector2 radiusSize = this.font.MeasureString(radiusText) * 0.64f;
                this.DrawText(spriteBatch, radiusText, new Vector2(card.Right - 12 - radiusSize.X, card.Y + 10), (new Microsoft.Xna.Framework.Color(150, 165, 195) * this.fade), 0.64f);
                for (int line = 0; line < this.wrappedLines.Count; line++)
                {
                    this.DrawText(spriteBatch, this.wrappedLines[line], new Vector2(card.X + 14, card.Y + 36 + line * 22), (Microsoft.Xna.Framework.Color.LightGray * (0.92f * this.fade)), 0.7f);
                }
                // Sweep phase from 0 to 1 over each 2.6 s cycle; the shine runs only in the first
                // 55 percent (about 1.43 s) and then pauses.
                float sweep = time % 2.6f / 2.6f;
                if (sweep < 0.55f)
                {
                    // Shine travels from 60 px left of the card to 60 px past its right edge
                    // across the active part of the cycle.
                    float sweepX = (float)card.X - 60f + (float)(card.Width + 120) * (sweep / 0.55f);
                    int bandHeight = Math.Max(1, card.Height / 3);
                    for (int band = 0; band < 3; band++)
                    {
                        // Three staggered bands, each a third of the card high; Intersect clips
                        // them to the card and zero-width results are skipped.
                        Rectangle bandRect = Rectangle.Intersect(new Rectangle((int)sweepX + band * 10 - 10, card.Y + band * bandHeight, 26, bandHeight), card);
                        if (bandRect.Width > 0)
                        {
                            spriteBatch.Draw(this.pixel, bandRect, (Microsoft.Xna.Framework.Color.White * (0.1f * this.fade)));
                        }
                    }
                    Rectangle streak = Rectangle.Intersect(new Rectangle((int)sweepX + 6, card.Y, 8, card.Height), card);
                    if (streak.Width > 0)
                    {
                        spriteBatch.Draw(this.pixel, streak, (Microsoft.Xna.Framework.Color.Lerp(effectColor, Microsoft.Xna.Framework.Color.White, 0.6f) * (0.14f * this.fade)));
                    }
                }
            }
            // Stats box fills from below the card (or portrait) to 24 px above the panel bottom.
            Rectangle statsBox = new Rectangle(leftX, cursorY, leftWidth, bounds.Bottom - 24 - cursorY);
            spriteBatch.Draw(this.pixel, statsBox, (this.insetColor * (0.85f * this.fade)));
            this.DrawFrame(spriteBatch, statsBox, 1, (this.accentColor * (0.45f * this.fade)));
            spriteBatch.Draw(this.pixel, new Rectangle(statsBox.X, statsBox.Y, statsBox.Width, 26), (this.accentColor * (0.14f * this.fade)));
            spriteBatch.Draw(this.pixel, new Rectangle(statsBox.X, statsBox.Y + 25, statsBox.Width, 1), (this.accentColor * (0.5f * this.fade)));
            this.DrawText(spriteBatch, StringTable.StatsHeader(), new Vector2(statsBox.X + 10, statsBox.Y + 5), (this.highlightColor * (0.9f * this.fade)), 0.62f);
            // Seven equal rows below a 32 px header; a 300 px box gives 38 px rows.
            int statRowHeight = (statsBox.Height - 32) / 7;
            for (int stat = 0; stat < 7; stat++)
            {
                int statY = statsBox.Y + 30 + stat * statRowHeight;
                // Even rows get a darker stripe.
                if (stat % 2 == 0)
                {
                    spriteBatch.Draw(this.pixel, new Rectangle(statsBox.X + 2, statY - 2, statsBox.Width - 4, statRowHeight), (Microsoft.Xna.Framework.Color.Black * (0.22f * this.fade)));
                }
                spriteBatch.Draw(this.pixel, new Rectangle(statsBox.X + 10, statY + statRowHeight / 2 - 8, 11, 11), (StatColors[stat] * (0.9f * this.fade)));
                this.DrawText(spriteBatch, Presets.PrimaryLabels[stat], new Vector2(statsBox.X + 32, statY + statRowHeight / 2 - 12), (Microsoft.Xna.Framework.Color.LightGray * (0.9f * this.fade)), 0.8f);
                Vector2 valueSize = this.font.MeasureString(this.statTexts[stat]) * 0.88f;
                this.DrawText(spriteBatch, this.statTexts[stat], new Vector2((float)statsBox.Right - 14f - valueSize.X, statY + statRowHeight / 2 - 13), (StatColors[stat] * this.fade), 0.88f);
            }
            // Matches LayoutButtons' column math so rows line up with the hit rectangles.
            int rightX = bounds.X + bounds.Width / 2 + 30;
            int rightWidth = bounds.Right - 30 - rightX;
            // Free points gate both the points readout and the enabled look of every +1 and +10
            // button.
            int available = this.building.GetFreeSlots();
            string levelText = $"{StringTable.LevelPrefix()}{this.building.GetUsedSlots()}{StringTable.LevelSeparator()}{this.building.GetMaxAmmo()}{StringTable.LevelSuffix()}";
            this.DrawText(spriteBatch, levelText, new Vector2(rightX, (float)bounds.Y + 104f), (Microsoft.Xna.Framework.Color.White * (0.9f * this.fade)), 0.85f);
            if (available > 0)
            {
                // Flash factor swings between 0.4 and 1.0.
                float flash = 0.7f + 0.3f * (float)Math.Sin(time * 5f);
                string pointsText = available.ToString() + StringTable.PointsSuffix();
                float rightEdge = rightX + rightWidth;
                this.DrawText(spriteBatch, pointsText, new Vector2(rightEdge - this.font.MeasureString(pointsText).X * 0.85f, bounds.Y + 104), (GoldColor * (flash * this.fade)), 0.85f);
            }
            this.DrawText(spriteBatch, StringTable.UpgradesHeader(), new Vector2(rightX, bounds.Y + 128), (new Microsoft.Xna.Framework.Color(150, 165, 195) * this.fade), 0.62f);
            int rowsTop = bounds.Y + 150;
            int rowHeight = GetRowHeight(bounds);
            for (int row = 0; row < 7; row++)
            {
                int rowY = rowsTop + row * rowHeight;
                // Current upgrade count for this row; it drives the label, bar fill and effect
                // text.
                int level = this.building.Counts[row];
                // Row box is 8 px shorter than the row pitch, leaving a gap between rows.
                Rectangle rowRect = new Rectangle(rightX, rowY, rightWidth, rowHeight - 8);
                bool hovered = rowRect.Contains(mousePoint);
                spriteBatch.Draw(this.pixel, rowRect, (this.insetColor * (hovered ? 1.6f : 1f) * this.fade));
                spriteBatch.Draw(this.pixel, new Rectangle(rowRect.X, rowRect.Y, 4, rowRect.Height), (StatColors[row] * (0.85f * this.fade)));
                this.DrawText(spriteBatch, Presets.PrimaryLabels[row], new Vector2(rowRect.X + 14, rowY + 6), (Microsoft.Xna.Framework.Color.White * this.fade), 0.92f);
                string levelLabel = level.ToString() + StringTable.UpgradeLevelSuffix();
                // Level label is right-aligned 14 px left of the row's +1 button.
                this.DrawText(spriteBatch, levelLabel, new Vector2(this.plusButtons[row].X - 14 - this.font.MeasureString(levelLabel).X * 0.82f, rowY + 9), (StatColors[row] * this.fade), 0.82f);
                // Bar height follows the row but stays within 22..30; a 57 px row gives 17,
                // clamped up to 22.
                int barHeight = Math.Clamp(rowRect.Height - 40, 22, 30);
                // Bar spans from 14 px inside the row to 12 px before the +1 button.
                Rectangle bar = new Rectangle(rowRect.X + 14, rowRect.Bottom - barHeight - 6, this.plusButtons[row].X - 12 - (rowRect.X + 14), barHeight);
                spriteBatch.Draw(this.pixel, bar, (new Microsoft.Xna.Framework.Color(5, 9, 18) * (0.92f * this.fade)));
                this.DrawFrame(spriteBatch, bar, 1, (Microsoft.Xna.Framework.Color.Lerp(StatColors[row], Microsoft.Xna.Framework.Color.Black, 0.45f) * (0.85f * this.fade)));
                // Full at 100 levels: level 25 fills a quarter and anything above 100 shows full.
                float fill = Math.Min(1f, (float)level / 100f);
                if (fill > 0f)
                {
                    // Any nonzero level shows at least 2 px of fill.
                    int fillWidth = Math.Max(2, (int)((float)(bar.Width - 2) * fill));
                    Rectangle fillRect = new Rectangle(bar.X + 1, bar.Y + 1, fillWidth, bar.Height - 2);
                    var lightColor = Microsoft.Xna.Framework.Color.Lerp(StatColors[row], Microsoft.Xna.Framework.Color.White, 0.25f);
                    var darkColor = Microsoft.Xna.Framework.Color.Lerp(StatColors[row], Microsoft.Xna.Framework.Color.Black, 0.35f);
                    spriteBatch.Draw(this.pixel, new Rectangle(fillRect.X, fillRect.Y, fillRect.Width, fillRect.Height / 2), lightColor * (0.8f * this.fade));
                    // Lower half takes the remaining pixels, so an odd height gives the dark half
                    // the extra row.
                    spriteBatch.Draw(this.pixel, new Rectangle(fillRect.X, fillRect.Y + fillRect.Height / 2, fillRect.Width, fillRect.Height - fillRect.Height / 2), darkColor * (0.8f * this.fade));
                    spriteBatch.Draw(this.pixel, new Rectangle(fillRect.X, fillRect.Y, fillRect.Width, 1), (Microsoft.Xna.Framework.Color.White * (0.45f * this.fade)));
                    // Each row's shimmer is offset by 0.9 rad so the edges do not blink together.
                    float shimmer = 0.5f + 0.5f * (float)Math.Sin(time * 4f + (float)row * 0.9f);
                    spriteBatch.Draw(this.pixel, new Rectangle(fillRect.Right - 2, fillRect.Y, 2, fillRect.Height), Microsoft.Xna.Framework.Color.Lerp(StatColors[row], Microsoft.Xna.Framework.Color.White, 0.6f) * ((0.45f + 0.45f * shimmer) * this.fade));
                }
                // Tick marks at quarter widths, i.e. at 25, 50 and 75 levels.
                for (int tick = 1; tick <= 3; tick++)
                {
                    int tickX = bar.X + bar.Width * tick / 4;
                    spriteBatch.Draw(this.pixel, new Rectangle(tickX, bar.Y + 1, 1, bar.Height - 2), (Microsoft.Xna.Framework.Color.Black * (0.4f * this.fade)));
                }
                string effectText = this.GetEffectText(row, level);
                float effectScale = 0.74f;
                Vector2 effectSize = this.font.MeasureString(effectText) * effectScale;
                if (effectSize.X > (float)(bar.Width - 10))
                {
                    effectScale *= (float)(bar.Width - 10) / effectSize.X;
                    effectSize = this.font.MeasureString(effectText) * effectScale;
                }
                Vector2 position = new Vector2((float)bar.Center.X - effectSize.X / 2f, (float)bar.Center.Y - effectSize.Y / 2f);
                Microsoft.Xna.Framework.Color effectTextColor = ((level <= 0) ? new Microsoft.Xna.Framework.Color(150, 165, 195) : Microsoft.Xna.Framework.Color.White);
                // Draws its own 0.75-alpha shadow instead of DrawText's 0.6 so the label stands
                // out over the fill.
                spriteBatch.DrawString(this.font, effectText, position + Vector2.One, Microsoft.Xna.Framework.Color.Black * (0.75f * this.fade), 0f, Vector2.Zero, effectScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, effectText, position, effectTextColor * this.fade, 0f, Vector2.Zero, effectScale, SpriteEffects.None, 0f);
                // Enabled look depends only on free points, not on ownership; Update applies the
                // ownership test.
                bool buttonsEnabled = available > 0;
                this.DrawButton(spriteBatch, this.plusButtons[row], StringTable.Plus(), 1.25f, buttonsEnabled, mousePoint);
                this.DrawButton(spriteBatch, this.plusTenButtons[row], StringTable.PlusTenLabel(), 0.8f, buttonsEnabled, mousePoint);
            }
            bool resetHovered = this.resetButton.Contains(mousePoint);
            spriteBatch.Draw(this.pixel, this.resetButton, ((resetHovered ? new Microsoft.Xna.Framework.Color(120, 50, 50) : this.buttonColor) * this.fade));
            this.DrawFrame(spriteBatch, this.resetButton, 1, (new Microsoft.Xna.Framework.Color(220, 120, 120) * (0.8f * this.fade)));
            // 0.375 is half the 0.75 draw scale, centring the label.
            this.DrawText(spriteBatch, StringTable.ResetLabel(), new Vector2(this.resetButton.Center.X - this.font.MeasureString(StringTable.ResetLabel()).X * 0.375f, this.resetButton.Y + 10), (Microsoft.Xna.Framework.Color.White * this.fade), 0.75f);
            // Restores the plain UI-scaled batch opened by the pop branch above.
            if (popping)
            {
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            }
        }
        /// <summary>
        /// Overshooting ease: 0 at t = 0, 1 at t = 1, and above 1 in between (1.088 at t = 0.5).
        /// </summary>
        private static float EaseOutBack(float t)
        {
            float shifted = t - 1f;
            return 1f + 2.70158f * shifted * shifted * shifted + 1.70158f * shifted * shifted;
        }
        /// <summary>
        /// Deterministic value in [0, 1) from the fractional part of a scaled sine, so each spark
        /// keeps the same distance and size every frame.
        /// </summary>
        private static float PseudoRandom(int seed)
        {
            double value = Math.Sin((double)seed * 12.9898) * 43758.5453;
            return (float)(value - Math.Floor(value));
        }
        /// <summary>Opening flourish: expanding rings around the panel and sparks flying
        /// out from its edges.</summary>
        private void DrawOpenBurst(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Rectangle bounds, Microsoft.Xna.Framework.Color color)
        {
            if (this.openTime >= 0.55f)
            {
                return;
            }
            // Burst progress from 0 to 1 over 0.55 s; the method draws nothing after that.
            float progress = this.openTime / 0.55f;
            // Ease-out curve: progress 0.5 gives 0.75, so rings and sparks move fast early and
            // slow down.
            float eased = 1f - (1f - progress) * (1f - progress);
            for (int ring = 0; ring < 3; ring++)
            {
                // Each ring starts 0.12 later than the one before and is skipped until its spread
                // turns positive.
                float spread = eased - (float)ring * 0.12f;
                if (!(spread <= 0f))
                {
                    Rectangle ringBounds = bounds;
                    // Rings grow up to 70 px beyond the panel on every side.
                    ringBounds.Inflate((int)(spread * 70f), (int)(spread * 70f));
                    // Rings fade as they grow, and each later ring is dimmer: the base alpha is
                    // 0.35, 0.26, 0.17.
                    this.DrawFrame(spriteBatch, ringBounds, 2, (color * ((1f - spread) * (0.35f - (float)ring * 0.09f) * this.fade)));
                }
            }
            Point center = bounds.Center;
            Vector2 origin = new Vector2(0.5f, 0.5f);
            for (int spark = 0; spark < 14; spark++)
            {
                // Fourteen sparks evenly spaced around the panel, rotated by 0.37 rad.
                float angle = (float)spark / 14f * ((float)Math.PI * 2f) + 0.37f;
                float cos = (float)Math.Cos((double)angle);
                float sin = (float)Math.Sin((double)angle);
                // Distance from the centre to the panel edge along the spark's ray, with cos and
                // sin floored at 0.05 to avoid dividing by zero, then pushed 60..150 px outward by
                // the ease. For a 1240x680 panel at 0.37 rad: 620/0.932 = 665 versus 340/0.362 =
                // 939, so the side edge (665) is used.
                float distance = Math.Min((float)bounds.Width / 2f / Math.Max(0.05f, Math.Abs(cos)), (float)bounds.Height / 2f / Math.Max(0.05f, Math.Abs(sin))) + eased * (60f + 90f * PseudoRandom(spark * 13 + 7));
                Vector2 position = new Vector2((float)center.X + cos * distance, (float)center.Y + sin * distance);
                float alpha = (1f - progress) * this.fade;
                float size = 2.5f + 2f * PseudoRandom(spark * 29 + 3);
                // Two rotated squares per spark, a colored one and a smaller white core, both
                // fading with progress and fade.
                spriteBatch.Draw(this.pixel, position, null, (color * (0.7f * alpha)), (float)Math.PI / 4f, origin, size, SpriteEffects.None, 0f);
                spriteBatch.Draw(this.pixel, position, null, (Microsoft.Xna.Framework.Color.White * (0.5f * alpha)), (float)Math.PI / 4f, origin, size * 0.5f, SpriteEffects.None, 0f);
            }
        }
        /// <summary>Steps the selected effect through none plus the building's options,
        /// wrapping in both directions, and plays the click.</summary>
        private void CycleEffect(int step)
        {
            if (this.building == null)
            {
                return;
            }
            // The leading null stands for "no effect", so cycling always passes through none.
            List<string> list = new List<string> { null };
            list.AddRange(this.building.CollectTargetNames());
            // With no options there is nothing to cycle, and no sound plays.
            if (list.Count <= 1)
            {
                return;
            }
            // A target not in the list is treated as the none entry.
            int index = list.IndexOf(this.building.TargetName());
            if (index < 0)
            {
                index = 0;
            }
            // Wraps in both directions: with 3 entries, stepping -1 from index 0 gives (-1 % 3 +
            // 3) % 3 = 2, the last option.
            index = ((index + step) % list.Count + list.Count) % list.Count;
            // The chosen name is stored on the building; Draw shows it and looks up its
            // description on the next frame.
            this.building.SetTargetName(list[index], false);
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5_000f);
        }
        /// <summary>Draws a small button, highlighted when enabled and hovered.</summary>
        private void DrawButton(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Rectangle area, string label, float scale, bool enabled, Point mousePoint)
        {
            // Gold hover glow, 5 px larger than the button, only for enabled buttons.
            if (enabled && area.Contains(mousePoint))
            {
                Rectangle destinationRectangle = area;
                destinationRectangle.Inflate(5, 5);
                spriteBatch.Draw(this.pixel, destinationRectangle, (GoldColor * (0.3f * this.fade)));
            }
            spriteBatch.Draw(this.pixel, area, (enabled ? (this.accentColor * this.fade) : (this.buttonColor * 0.6f * this.fade)));
            this.DrawFrame(spriteBatch, area, 1, ((enabled ? this.highlightColor : this.buttonColor) * this.fade));
            Vector2 labelSize = this.font.MeasureString(label) * scale;
            this.DrawText(spriteBatch, label, new Vector2((float)area.Center.X - labelSize.X / 2f, (float)area.Center.Y - labelSize.Y / 2f), ((enabled ? Microsoft.Xna.Framework.Color.White : Microsoft.Xna.Framework.Color.Gray) * this.fade), scale);
        }

        /// <summary>Draws text with a thin dark shadow, faded with the panel.</summary>
        private void DrawText(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, string text, Vector2 position, Microsoft.Xna.Framework.Color color, float scale)
        {
            // Shadow alpha follows fade here; callers premultiply fade into the main color
            // themselves.
            spriteBatch.DrawString(this.font, text, position + Vector2.One, (Microsoft.Xna.Framework.Color.Black * (0.6f * this.fade)), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }
        /// <summary>A frame of the given thickness inside the given bounds.</summary>
        private void DrawFrame(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Rectangle area, int thickness, Microsoft.Xna.Framework.Color color)
        {
            // All four strips lie inside the area, so the frame never grows its bounds and the
            // strips overlap at the corners.
            spriteBatch.Draw(this.pixel, new Rectangle(area.X, area.Y, area.Width, thickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(area.X, area.Bottom - thickness, area.Width, thickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(area.X, area.Y, thickness, area.Height), color);
            spriteBatch.Draw(this.pixel, new Rectangle(area.Right - thickness, area.Y, thickness, area.Height), color);
        }
    }

    /// <summary>
    /// The seven stat rows of the panel, in the order of Presets' label arrays.
    /// </summary>
    internal enum StatSlot
    {
        /// <summary>
        /// GetEffectText casts row indexes 0..6 to these members, so their order fixes which suffix
        /// and plus prefix each row gets.
        /// </summary>
        First,
        Second,
        Third,
        Fourth,
        Fifth,
        Sixth,
        Seventh
    }
}
