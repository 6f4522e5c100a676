/*
 * Shows a modal reference of placeable buildings. Open rebuilds the category catalogue from the
 * current session and resets animation, scroll and selection. Update lays out the frame from the
 * viewport, tallies placed buildings, and turns hover, digit keys, clicks and wheel motion into
 * category switches, a pick callback or closing. Draw renders the frame, header, category rail,
 * card grid, detail pane and footer, and writes each visible card's Bounds, so the next Update
 * hit-tests cards where they were last drawn. Item fields and the detail-line list hold cached
 * strings keyed on the values they were built from.
 */
using System;
using System.Collections.Generic;
using System.Text;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud
{
    // Building reference modal: a category rail, the selected category's cards, and a
    // detail pane describing the selected building.
    class BuildingCodex
    {
        /// <summary>
        /// The one font for every string; all text sizes come from MeasureString multiplied by a
        /// per-call scale.
        /// </summary>
        private SpriteFont font;
        /// <summary>
        /// Drawn stretched and tinted over rectangles for every solid fill, edge line, corner
        /// bracket and badge background in the modal.
        /// </summary>
        private Texture2D pixel;
        /// <summary>
        /// Gates Update and Draw, and makes the public bounds accessors return Rectangle.Empty
        /// while false; Open sets it and Close clears it.
        /// </summary>
        private bool isOpen;
        /// <summary>
        /// Opacity multiplier from 0 to 1 applied to nearly every colour. Open resets it to 0 and
        /// Update adds 3 per second, so the modal is fully visible after about 0.33 seconds.
        /// </summary>
        private float fade;

        /// <summary>
        /// Seconds since Open. It stops growing once it reaches IntroDuration, and Draw turns it
        /// into the frame's slide-in offset and each card's staggered drop.
        /// </summary>
        private float introTime;
        private const float IntroDuration = 0.5f;

        // Geometry (current viewport).
        private Microsoft.Xna.Framework.Rectangle frame;
        /// <summary>
        /// railRect, gridRect and detailRect are recomputed by LayoutColumns on every Update in
        /// their final, unslid positions. Draw shifts copies of them by the intro slide, but rail
        /// hit-testing, GetCategoryBounds and DetailBounds use these unshifted rectangles.
        /// </summary>
        private Microsoft.Xna.Framework.Rectangle railRect;
        private Microsoft.Xna.Framework.Rectangle gridRect;
        private Microsoft.Xna.Framework.Rectangle detailRect;

        /// <summary>
        /// One row of the detail pane, produced by AddWrappedLines. Style 1 draws as a tinted
        /// heading with extra spacing and records detailHeaderRect, and any other Style draws as
        /// plain text. Striped rows get a dark band, and striped Style 0 rows are indented 28
        /// pixels like rows that carry an Icon.
        /// </summary>
        private struct DetailLine
        {
            public Texture2D Icon;
            public string Text;
            public Microsoft.Xna.Framework.Color Color;
            public float Scale;
            public bool Striped;
            public byte Style;
        }

        /// <summary>
        /// Filled only by BuildCategories. It always adds five groups, plus a sixth when HasBoard()
        /// is false, so the count stays within the ten categoryHover slots and the nine digit
        /// shortcuts.
        /// </summary>
        private List<Group> categories;
        /// <summary>
        /// Index into categories. Open sets it to 0, and after that it changes only through
        /// SelectCategory, which rejects out-of-range values.
        /// </summary>
        private int activeCategory;
        /// <summary>
        /// Per-row highlight amount from 0 to 1, indexed the same way as categories.
        /// </summary>
        private float[] categoryHover;
        /// <summary>
        /// Pixel offset the card grid is drawn at. It eases toward scrollTarget on each Update, and
        /// both reset to 0 on Open and on every category switch.
        /// </summary>
        private float scroll;
        /// <summary>
        /// Where wheel input wants the grid to be, clamped between 0 and GetMaxScroll() when the
        /// wheel moves.
        /// </summary>
        private float scrollTarget;
        /// <summary>
        /// Lerp rate per second: the amount is ScrollLerp times the frame time, so at 60 frames per
        /// second scroll closes about 13 percent of the remaining gap each frame.
        /// </summary>
        private const float ScrollLerp = 8f;

        /// <summary>
        /// Tallest a rail row may be; GetRowRect uses it together with RowGap for each row's height
        /// and step.
        /// </summary>
        private const int RowMaxHeight = 54;
        private const int RowGap = 8;

        /// <summary>
        /// Horizontal gap between the rail and the grid, and between the grid and the detail pane.
        /// </summary>
        private const int ColumnGap = 14;

        /// <summary>
        /// Corner labels for rail rows 0 to 8; rows from index 9 on draw no label.
        /// </summary>
        private static readonly string[] digitLabels = new[]
        {
            StringTable.DK(),
            StringTable.ayi(),
            StringTable.ayJ(),
            StringTable.ayj(),
            StringTable.ayK(),
            StringTable.ayk(),
            StringTable.ayL(),
            StringTable.ayl(),
            StringTable.ayM(),
        };

        /// <summary>
        /// Counts down from ClickDelay after Open. While it is above zero, Update ignores mouse
        /// presses, so no card pick or outside-click close happens in the first 0.15 seconds.
        /// </summary>
        private float clickDelay;
        private const float ClickDelay = 0.15f;

        /// <summary>
        /// Fixed palette: accent for glows and the footer panel, highlight for hover and brackets,
        /// border for idle card edges, background for panel bodies.
        /// </summary>
        private readonly Microsoft.Xna.Framework.Color accent = new Microsoft.Xna.Framework.Color(64, 132, 222);
        private readonly Microsoft.Xna.Framework.Color highlight = new Microsoft.Xna.Framework.Color(120, 205, 255);
        private readonly Microsoft.Xna.Framework.Color border = new Microsoft.Xna.Framework.Color(30, 60, 120);
        private readonly Microsoft.Xna.Framework.Color background = new Microsoft.Xna.Framework.Color(12, 18, 34);

        /// <summary>
        /// Set by Open and invoked with the clicked card's Source just before the modal closes; a
        /// null callback still closes the modal.
        /// </summary>
        private Action<TowerKind> onPick;

        private InventoryPanel owner;

        // The card currently under the mouse (or null).
        private Item hoveredEntry;

        // The entry whose details the right-hand pane shows. Sticks to the last hovered entry so
        // the details stay readable when the mouse drifts into the pane.
        private Item selectedEntry;

        // Entry and width the cached detail lines were built for.
        private Item detailEntry;

        /// <summary>
        /// Cached detail-pane rows built by BuildDetailLines. They are reused while detailEntry and
        /// detailWidth still match the entry and pane width being drawn; a width of -1 forces a
        /// rebuild.
        /// </summary>
        private readonly List<DetailLine> detailLines = new List<DetailLine>();
        private int detailWidth = -1;
        /// <summary>
        /// Maps each tally key to its number of counted buildings. CountPlacedBuildings clears and
        /// refills it on every Update, and DrawCard reads it through GetTallyKey.
        /// </summary>
        private readonly Dictionary<string, int> placedCounts = new Dictionary<string, int>();

        /// <summary>
        /// Card size and spacing in pixels, shared by DrawGrid and GetMaxScroll. Both compute
        /// columns with the same formula, so changing one value moves the layout and the scroll
        /// range together.
        /// </summary>
        private int cardWidth = 150;
        private int cardHeight = 172;
        private int cardGap = 15;
        /// <summary>
        /// Keyboard state from the previous Update, used to treat a digit as pressed only on the
        /// frame it goes down.
        /// </summary>
        private Microsoft.Xna.Framework.Input.KeyboardState previousKeyboard;
        /// <summary>
        /// Footer string and the category count it was built for; the -1 count forces the first
        /// build.
        /// </summary>
        private string footerText = null;
        private int footerCount = -1;
        /// <summary>
        /// Header progress string and the Gold value it was built from. The null text forces the
        /// first build, and after that the string is rebuilt only when Gold changes.
        /// </summary>
        private long progressTextValue = long.MinValue;
        private string progressText = null;
        /// <summary>
        /// Scratch builder shared by GetFittedName and AddWrappedLines; each clears it before use
        /// and copies the result out with ToString.
        /// </summary>
        private readonly System.Text.StringBuilder textBuilder = new System.Text.StringBuilder(64);

        // Highlighted section heading in the detail pane.
        private Microsoft.Xna.Framework.Rectangle detailHeaderRect;

        /// <summary>
        /// Builds the catalogue at construction so category lookups have data before the first
        /// Open, which rebuilds it again.
        /// </summary>
        public BuildingCodex(SpriteFont font, Texture2D pixel, InventoryPanel owner)
        {
            this.font = font;
            this.pixel = pixel;
            this.owner = owner;
            this.isOpen = false;
            this.categories = new List<Group>();
            this.categoryHover = new float[10];
            this.BuildCategories();
        }

        #region Public API

        public bool IsOpen => this.isOpen;

        public Microsoft.Xna.Framework.Rectangle DetailHeaderBounds => this.isOpen ? this.detailHeaderRect : Microsoft.Xna.Framework.Rectangle.Empty;

        public Microsoft.Xna.Framework.Rectangle DetailBounds => this.isOpen ? this.detailRect : Microsoft.Xna.Framework.Rectangle.Empty;

        /// <summary>
        /// Falls back to StringTable.t() while closed.
        /// </summary>
        public string ActiveCategoryTitle => this.isOpen && this.categories.Count > 0 ? this.categories[this.activeCategory].Title : StringTable.t();

        // Screen rectangle of the category row with the given label.
        public Microsoft.Xna.Framework.Rectangle GetCategoryBounds(string title)
        {
            // Returns the first row whose Title equals title exactly. It is measured on the unslid
            // rail, so the result ignores the intro slide; Empty when closed or unmatched.
            if (!this.isOpen)
            {
                return Microsoft.Xna.Framework.Rectangle.Empty;
            }

            for (var index = 0; index < this.categories.Count; index++)
            {
                if (this.categories[index].Title == title)
                {
                    // The row index doubles as the layout slot, so this rectangle matches what
                    // DrawRail draws, apart from the slide.
                    return this.GetRowRect(this.railRect, index);
                }
            }

            return Microsoft.Xna.Framework.Rectangle.Empty;
        }

        // Screen rectangle of the card with the given name, in the active category.
        public Microsoft.Xna.Framework.Rectangle GetEntryBounds(string name)
        {
            // Looks only in the active category and returns the Bounds the last DrawGrid stored,
            // which include scroll, hover lift and intro drop; a card scrolled fully out of the
            // grid has Empty bounds.
            if (!this.isOpen || this.categories.Count == 0)
            {
                return Microsoft.Xna.Framework.Rectangle.Empty;
            }

            foreach (var entry in this.categories[this.activeCategory].Items)
            {
                if (entry.Name == name)
                {
                    return entry.Bounds;
                }
            }

            return Microsoft.Xna.Framework.Rectangle.Empty;
        }

        /// <param name="onPick">Invoked with the chosen building when a card is clicked.</param>
        public void Open(Action<TowerKind> onPick)
        {
            // Resets everything left over from the last time the modal was shown: animation
            // timers, click guard, category, scroll, cached detail lines, selection and hover
            // amounts.
            this.onPick = onPick;
            this.isOpen = true;
            this.fade = 0f;
            this.introTime = 0f;
            this.clickDelay = ClickDelay;
            this.activeCategory = 0;
            this.scroll = 0f;
            this.scrollTarget = 0f;

            // Categories are rebuilt on every open. This re-reads the HasBoard()/CanSpawnEnemies() conditions that
            // decide which groups and entries exist, the SpawnInterval rank, and each building's stats.
            this.BuildCategories();
            // Clearing the cache key forces BuildDetailLines to run on the first Draw, since the
            // rebuilt catalogue consists of new Item objects.
            this.detailEntry = null;
            this.detailWidth = -1;
            // Starts the detail pane on the first card of the first category, or on nothing when
            // that category is empty.
            this.selectedEntry = (this.categories.Count > 0 && this.categories[0].Items.Count > 0) ? this.categories[0].Items[0] : null;
            // Seeding with the current keyboard means a digit already held when Open is called
            // does not count as a fresh press on the first Update.
            this.previousKeyboard = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            // Hover progress restarts at 0 so no card appears lifted or glowing when the modal
            // opens.
            foreach (var category in this.categories)
            {
                foreach (var entry in category.Items)
                {
                    entry.Progress = 0f;
                }
            }

            for (var index = 0; index < this.categoryHover.Length; index++)
            {
                this.categoryHover[index] = 0f;
            }
        }

        public void Close()
        {
            // Only clears the flag; the catalogue, caches and timers stay as they are until the
            // next Open resets them.
            this.isOpen = false;
        }

        public bool ContainsMouse()
        {
            if (!this.isOpen)
            {
                return false;
            }

            // Tests the frame grown by the panel's shadow size on every side. This is the same
            // area Update treats as inside when deciding whether a click closes the modal.
            var mouse = ScaledMouse.GetScaledState();
            var area = this.frame;
            var spread = PanelRenderer.ComputeShadowSize(this.frame);
            area.Inflate(spread, spread);
            return area.Contains(mouse.Position);
        }

        public Item GetHoveredEntry()
        {
            if (!this.isOpen)
            {
                return null;
            }

            // Recomputes from the current mouse position instead of returning the hoveredEntry
            // field, so it can differ from the hover state of the last Update; the first card
            // whose Bounds contain the point wins.
            var position = ScaledMouse.GetScaledState().Position;
            foreach (var entry in this.categories[this.activeCategory].Items)
            {
                if (entry.Bounds.Contains(position))
                {
                    return entry;
                }
            }

            return null;
        }

        public void Update(GameTime gameTime)
        {
            if (!this.isOpen)
            {
                return;
            }

            // Frame time in seconds drives every fade, hover and scroll rate below.
            var elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Because the last step may overshoot, introTime ends at or slightly above 0.5 and
            // then stops changing.
            if (this.introTime < IntroDuration)
            {
                this.introTime += elapsed;
            }

            // Only the sign of clickDelay is tested, so it may drift below zero.
            if (this.clickDelay > 0f)
            {
                this.clickDelay -= elapsed;
            }

            // fade reaches 1 after a third of a second and is clamped there.
            this.fade = Microsoft.Xna.Framework.MathHelper.Clamp(this.fade + 3f * elapsed, 0f, 1f);
            // Moves scroll part of the way toward scrollTarget each frame; scrollTarget itself is
            // clamped only when the wheel moves.
            this.scroll = Microsoft.Xna.Framework.MathHelper.Lerp(this.scroll, this.scrollTarget, ScrollLerp * elapsed);

            var viewport = GameSession.GetScreenViewport();
            var screenWidth = viewport.Width;
            var screenHeight = viewport.Height;

            // Frame width is 64 percent of the screen, held between min(900, screen width - 80)
            // and 1320. For a 1920-wide screen, 1228.8 truncates to 1228, inside the range. For
            // 1280, 819 is raised to 900. For 800, 512 is raised to 720.
            var frameWidth = System.Math.Clamp((int)(screenWidth * 0.64f), System.Math.Min(900, screenWidth - 80), 1320);
            // Height follows the same rule with 60 percent, a floor of min(540, screen height -
            // 80) and a ceiling of 760: 1080 gives 648, and 720 gives 432, which is raised to 540.
            var frameHeight = System.Math.Clamp((int)(screenHeight * 0.6f), System.Math.Min(540, screenHeight - 80), 760);
            // Centres the frame; on a 1920x1080 screen the frame is 1228x648 at (346, 216).
            var frameX = (screenWidth - frameWidth) / 2;
            var frameY = (screenHeight - frameHeight) / 2;
            this.frame = new Microsoft.Xna.Framework.Rectangle(frameX, frameY, frameWidth, frameHeight);

            // Column rectangles must follow the new frame before any hit test below reads them.
            this.LayoutColumns();
            // Counting on every Update keeps the card counters current while buildings change with
            // the modal open.
            this.CountPlacedBuildings();

            var mouse = ScaledMouse.GetScaledState();
            var mousePosition = mouse.Position;
            this.UpdateRailHover(mousePosition, elapsed);

            // Hover handling across the active category's cards.
            this.hoveredEntry = null;
            // Captured once. A digit key below may switch activeCategory, but the click test later
            // in this frame still checks the cards of the category that was drawn.
            var category = this.categories[this.activeCategory];
            foreach (var entry in category.Items)
            {
                if (entry.Bounds.Contains(mousePosition))
                {
                    // Hovered cards rise at 5 per second (full after 0.2 seconds) and the others
                    // fall at 4 per second (empty after 0.25 seconds); DrawCard uses Progress to
                    // lift and brighten the card.
                    entry.Progress = Microsoft.Xna.Framework.MathHelper.Clamp(entry.Progress + elapsed * 5f, 0f, 1f);
                    // If bounds ever overlap, the last matching card in list order becomes
                    // hoveredEntry.
                    this.hoveredEntry = entry;
                }
                else
                {
                    entry.Progress = Microsoft.Xna.Framework.MathHelper.Clamp(entry.Progress - elapsed * 4f, 0f, 1f);
                }
            }

            // Keep showing the last hovered entry's details even after the mouse drifts away.
            if (this.hoveredEntry != null)
            {
                this.selectedEntry = this.hoveredEntry;
            }

            var keyboard = Microsoft.Xna.Framework.Input.Keyboard.GetState();

            // Direct jump to any category by its 1-9 number.
            if (!GameSession.GetInstance().IsPaused())
            {
                // Only the first nine categories get a shortcut, matching the nine digitLabels and
                // keys D1..D9 / NumPad1..NumPad9. The keys are ignored while GameSession.GetInstance().bw()
                // is true.
                for (int i = 0; i < this.categories.Count && i < 9; i++)
                {
                    // D1 to D9 and NumPad1 to NumPad9 are consecutive enum values, so adding i
                    // picks the key for row i.
                    var digitKey = Microsoft.Xna.Framework.Input.Keys.D1 + i;
                    var numpadKey = Microsoft.Xna.Framework.Input.Keys.NumPad1 + i;
                    // A key counts only on the frame it goes down. The first matching row breaks
                    // the loop, so of two digits pressed together the lower one wins.
                    if ((keyboard.IsKeyDown(digitKey) && !previousKeyboard.IsKeyDown(digitKey)) ||
                       (keyboard.IsKeyDown(numpadKey) && !previousKeyboard.IsKeyDown(numpadKey)))
                    {
                        // Switching resets scroll and moves the detail pane to that category's
                        // first card.
                        this.SelectCategory(i);
                        break;
                    }
                }
            }

            // Stored even while paused, so a digit held through a pause is not seen as a new press
            // once the pause ends.
            this.previousKeyboard = keyboard;

            // A fresh click selects a category row or picks a card.
            if (this.clickDelay <= 0f && mouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed && GameSession.GetInstance().PreviousMouse.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released)
            {
                // Rail rows are tested before cards, using the unslid rail rectangle. A hit
                // switches category and returns, which skips the wheel handling for this frame.
                for (var row = 0; row < this.categories.Count; row++)
                {
                    if (this.GetRowRect(this.railRect, row).Contains(mousePosition))
                    {
                        this.SelectCategory(row);
                        return;
                    }
                }

                // Cards are tested with the Bounds written by the last DrawGrid, so cards scrolled
                // out of view, whose bounds are Empty, cannot be picked.
                foreach (var entry in category.Items)
                {
                    if (entry.Bounds.Contains(mousePosition))
                    {
                        // The callback runs before Close, so while it runs the modal still reports
                        // itself open.
                        this.onPick?.Invoke(entry.Source);
                        this.Close();
                        return;
                    }
                }

                // Click outside the modal closes it.
                var outside = this.frame;
                // Same shadow-grown area as ContainsMouse; a press inside it that hits no row or
                // card does nothing.
                var spread = PanelRenderer.ComputeShadowSize(this.frame);
                outside.Inflate(spread, spread);
                if (!outside.Contains(mousePosition))
                {
                    // Closing this way does not call onPick.
                    this.Close();
                }
            }

            // Wheel-scroll the active category's card grid.
            var wheelDelta = mouse.ScrollWheelValue - GameSession.GetInstance().PreviousMouse.ScrollWheelValue;
            // Only wheel motion over the grid counts. One 120-unit notch moves the target 36
            // pixels, and a positive delta moves it toward 0, back toward the first rows.
            if (wheelDelta != 0 && this.gridRect.Contains(mousePosition))
            {
                this.scrollTarget -= wheelDelta * 0.3f;
                this.scrollTarget = Microsoft.Xna.Framework.MathHelper.Clamp(this.scrollTarget, 0f, System.Math.Max(0f, this.GetMaxScroll()));
            }
        }

        // Computes the three column rectangles inside the current modal frame.
        private void LayoutColumns()
        {
            // The rail takes 16 percent of the frame width within 125 to 180 pixels, and the
            // detail pane takes 29 percent within 240 to 330; the grid gets whatever lies between
            // them.
            var railWidth = System.Math.Clamp((int)(this.frame.Width * 0.16f), 125, 180);
            var detailWidth = System.Math.Clamp((int)(this.frame.Width * 0.29f), 240, 330);
            // Columns start below the 50-pixel header band plus a 12-pixel gap and stop 40 pixels
            // above the frame bottom, which leaves room for DrawFooter.
            var top = this.frame.Y + 50 + 12;
            var height = this.frame.Height - 50 - 12 - 40;

            this.railRect = new Microsoft.Xna.Framework.Rectangle(this.frame.X + 32, top, railWidth, height);
            // With the 1228x648 frame at (346, 216): the rail is 180 wide at x 378, the detail
            // pane is 330 wide at x 1574 - 32 - 330 = 1212, the top is 278 and the height is 546.
            this.detailRect = new Microsoft.Xna.Framework.Rectangle(this.frame.Right - 32 - detailWidth, top, detailWidth, height);
            var gridX = this.railRect.Right + ColumnGap;
            // Continuing that example, the grid starts at 378 + 180 + 14 = 572 and is 1212 - 14 -
            // 572 = 626 pixels wide.
            this.gridRect = new Microsoft.Xna.Framework.Rectangle(gridX, top, this.detailRect.X - ColumnGap - gridX, height);
        }

        // The rect of the `row`-th row in a categories column. Shrinks for long lists rather than running off the bottom.
        private Microsoft.Xna.Framework.Rectangle GetRowRect(Microsoft.Xna.Framework.Rectangle column, int row)
        {
            // Row height comes from splitting the column among all rows and their gaps, clamped to
            // at most RowMaxHeight and at least 34. With a 546-pixel column and 6 rows, (546 - 40)
            // / 6 = 84, which is capped to 54, so row 2 starts 124 pixels down. Max(1, ...) keeps
            // the division defined for an empty list.
            var count = System.Math.Max(1, this.categories.Count);
            var rowHeight = System.Math.Min(RowMaxHeight, System.Math.Max(34, (column.Height - (count - 1) * RowGap) / count));

            return new Microsoft.Xna.Framework.Rectangle(column.X, column.Y + row * (rowHeight + RowGap), column.Width, rowHeight);
        }

        // Switches the active category, resetting the scroll and the detail pane.
        private void SelectCategory(int index)
        {
            // Choosing the already active category is ignored, so pressing its digit again keeps
            // the scroll position and the selected card.
            if (index < 0 || index >= this.categories.Count || index == this.activeCategory)
            {
                return;
            }

            this.activeCategory = index;
            this.scroll = 0f;
            this.scrollTarget = 0f;
            // The detail pane jumps to the new category's first card, or to nothing when it has
            // none, until the pointer hovers another card.
            this.selectedEntry = this.categories[index].Items.Count > 0 ? this.categories[index].Items[0] : null;
        }

        #endregion


        #region Catalogue

        private void BuildCategories()
        {
            // Insertion order fixes each group's rail row and digit shortcut, and within a group
            // it fixes the card order in the grid.
            this.categories.Clear();
            // Each entry's last argument before the option is its rank gate. 0 means free from the
            // start; otherwise the player's Gold must reach it.
            var art = GameSession.GetInstance().textures;

            // Each Group gets a title and a rail tint. CreateEntry computes every card's stat
            // lines here, so the catalogue reflects session values at the time of the call.
            var basics = new Group(StringTable.aLy(), Microsoft.Xna.Framework.Color.LimeGreen);
            // The TowerKind after the rank is what onPick receives when this card is clicked.
            basics.Items.Add(this.CreateEntry(StringTable.aDx(), StringTable.Bhr(), art.GetSprite48(), 0, TowerKind.Kind04));
            basics.Items.Add(this.CreateEntry(StringTable.eT(), StringTable.BhS(), art.GetSprite40(), 0, TowerKind.Kind08));
            basics.Items.Add(this.CreateEntry(StringTable.aly(), StringTable.Bhs(), art.GetSprite41(), 800, TowerKind.Kind12));
            // This basic building is listed only when neither HasBoard() nor CanSpawnEnemies() holds.
            if (!GameSession.GetInstance().HasBoard() && !GameSession.GetInstance().CanSpawnEnemies())
            {
                basics.Items.Add(this.CreateEntry(StringTable.HP(), StringTable.BhT(), art.GetTexture212(), 0, TowerKind.Kind36));
            }
            this.categories.Add(basics);

            // When HasBoard() is true this group is left out and every later group moves up one
            // row, which also shifts their digit shortcuts.
            if (!GameSession.GetInstance().HasBoard())
            {
                var resources = new Group(StringTable.alF(), Microsoft.Xna.Framework.Color.SandyBrown);
                resources.Items.Add(this.CreateEntry(StringTable.hp(), StringTable.Bht(), art.GetSprite47(), 150, TowerKind.Kind00));
                resources.Items.Add(this.CreateEntry(StringTable.hQ(), StringTable.BhU(), art.GetTexture42(), 600, TowerKind.Kind01));
                resources.Items.Add(this.CreateEntry(StringTable.hq(), StringTable.Bhu(), art.GetTexture44(), 800, TowerKind.Kind02));
                resources.Items.Add(this.CreateEntry(StringTable.hR(), StringTable.BhV(), art.GetSprite66(), 800, TowerKind.Kind24));
                this.categories.Add(resources);
            }

            var attack = new Group(StringTable.alI(), Microsoft.Xna.Framework.Color.OrangeRed);
            attack.Items.Add(this.CreateEntry(StringTable.je(), StringTable.Bhv(), art.GetSprite33(), 500, TowerKind.Kind03));
            attack.Items.Add(this.CreateEntry(StringTable.jj(), StringTable.BhW(), art.GetSprite36(), 500, TowerKind.Kind05));
            attack.Items.Add(this.CreateEntry(StringTable.jD(), StringTable.Bhw(), art.GetSprite37(), 500, TowerKind.Kind07));
            attack.Items.Add(this.CreateEntry(StringTable.jF(), StringTable.BhX(), art.GetSprite52(), 500, TowerKind.Kind18));
            attack.Items.Add(this.CreateEntry(StringTable.jf(), StringTable.Bhx(), art.GetSprite34(), 500, TowerKind.Kind25));
            attack.Items.Add(this.CreateEntry(StringTable.jJ(), StringTable.BhY(), art.GetSprite45(), 500, TowerKind.Kind06));
            attack.Items.Add(this.CreateEntry(StringTable.jg(), StringTable.Bhy(), art.GetTexture012(), 500, TowerKind.Kind28));
            attack.Items.Add(this.CreateEntry(StringTable.jA(), StringTable.BhZ(), art.GetTexture172(), 500, TowerKind.Kind34));
            // Cards are not sorted by rank gate; the grid shows them in insertion order.
            attack.Items.Add(this.CreateEntry(StringTable.ja(), StringTable.Bhz(), art.GetSprite46(), 5000, TowerKind.Kind13));
            attack.Items.Add(this.CreateEntry(StringTable.jG(), StringTable.BIA(), art.GetSprite42(), 5000, TowerKind.Kind14));
            attack.Items.Add(this.CreateEntry(StringTable.fB(), StringTable.BIa(), art.GetTexture07(), 150, TowerKind.Kind31));
            this.categories.Add(attack);

            var elite = new Group(StringTable.aHX(), Microsoft.Xna.Framework.Color.DeepPink);
            elite.Items.Add(this.CreateEntry(StringTable.jd(), StringTable.BIB(), art.GetSprite44(), 5000, TowerKind.Kind15));
            elite.Items.Add(this.CreateEntry(StringTable.jk(), StringTable.BIb(), art.GetSprite50(), 5000, TowerKind.Kind17));
            elite.Items.Add(this.CreateEntry(StringTable.jB(), StringTable.BIC(), art.GetSprite54(), 5000, TowerKind.Kind19));
            elite.Items.Add(this.CreateEntry(StringTable.jb(), StringTable.BIc(), art.GetSprite56(), 5000, TowerKind.Kind20));
            elite.Items.Add(this.CreateEntry(StringTable.jE(), StringTable.BID(), art.GetSprite60(), 5000, TowerKind.Kind22));
            elite.Items.Add(this.CreateEntry(StringTable.jH(), StringTable.BId(), art.GetTexture032(), 5000, TowerKind.Kind29));
            elite.Items.Add(this.CreateEntry(StringTable.jK(), StringTable.BIE(), art.GetSprite62(), 7500, TowerKind.Kind27));
            elite.Items.Add(this.CreateEntry(StringTable.jh(), StringTable.BIe(), art.GetTexture05(), 5000, TowerKind.Kind30));
            elite.Items.Add(this.CreateEntry(StringTable.jI(), StringTable.BIF(), art.GetTexture152(), 5000, TowerKind.Kind33));
            elite.Items.Add(this.CreateEntry(StringTable.jc(), StringTable.BIf(), art.GetTexture13(), 5000, TowerKind.Kind32));
            this.categories.Add(elite);

            var special = new Group(StringTable.BIG(), Microsoft.Xna.Framework.Color.Cyan);
            special.Items.Add(this.CreateEntry(StringTable.ER(), StringTable.BIg(), art.GetSprite43(), GameSession.GetInstance().SpawnInterval, TowerKind.Kind09));
            special.Items.Add(this.CreateEntry(StringTable.fa(), StringTable.BIH(), art.GetSprite35(), 5000, TowerKind.Kind16));
            special.Items.Add(this.CreateEntry(StringTable.JZ(), StringTable.BIh(), art.GetSprite64(), 5000, TowerKind.Kind23));
            special.Items.Add(this.CreateEntry(StringTable.jC(), StringTable.BII(), art.GetSprite68(), 500, TowerKind.Kind26));
            special.Items.Add(this.CreateEntry(StringTable.ji(), StringTable.BIi(), art.GetTexture192(), 1000, TowerKind.Kind35));
            special.Items.Add(this.CreateEntry(StringTable.fc(), StringTable.BIJ(), art.GetTexture11(), 1000, TowerKind.Kind37));
            this.categories.Add(special);

            var support = new Group(StringTable.BIj(), Microsoft.Xna.Framework.Color.LightBlue);
            support.Items.Add(this.CreateEntry(StringTable.Hu(), StringTable.BIK(), art.GetSprite39(), 800, TowerKind.Kind10));
            support.Items.Add(this.CreateEntry(StringTable.HV(), StringTable.BIk(), art.GetSprite38(), 800, TowerKind.Kind11));
            this.categories.Add(support);
        }

        private Item CreateEntry(string name, string description, Texture2D icon, int rank, TowerKind option)
        {
            // Segments are built from the card name; BuildSegments resolves it to a building name
            // itself.
            var entry = new Item(name, description, icon, rank, option) { Segments = this.BuildSegments(name) };
            // Kind is the resolved building's primary element, or ElementType.None when
            // Building.Create returns null; DrawCard and DrawDetails switch to element tints
            // whenever it is not None.
            entry.Kind = Building.Create(ResolveBuildingName(name))?.PrimaryElement() ?? ElementType.None;
            // Anchor is whatever MinionRegistry.Find returns for the resolved name; when it is
            // non-null, BuildDetailLines adds its title and keywords as a section.
            entry.Anchor = MinionRegistry.Find(ResolveBuildingName(name));
            return entry;
        }

        // Stat lines shown in the detail pane for a building: element, cost, damage, rates and notes.
        private List<(Texture2D, string, Microsoft.Xna.Framework.Color?)> BuildSegments(string name)
        {
            // Each tuple holds an icon, a text and an optional colour. The order here is the order
            // in the detail pane, and BuildDetailLines stripes segments by index, so inserting one
            // flips the stripe pattern of every segment after it.
            var art = GameSession.GetInstance().textures;
            var segments = new List<(Texture2D, string, Microsoft.Xna.Framework.Color?)>();
            var buildingName = ResolveBuildingName(name);
            var building = Building.Create(buildingName);
            // A name that Building.Create cannot resolve yields no stat lines, so the pane shows
            // only the description and any minion section.
            if (building == null)
            {
                return segments;
            }

            // Notes are newline-separated; lines containing StringTable.aus() are handled
            // separately below.
            var notes = GetBuildingNotes(buildingName);

            if (building.PrimaryElement() != ElementType.None)
            {
                var element = building.PrimaryElement();
                var elementName = element.ToString();
                var tint = this.ElementTint(building.PrimaryElement());
                var blurb = this.ElementBlurb(building.PrimaryElement());
                // Falls back to GetSprite10 when ElementIcon finds nothing.
                var elementIcon = this.ElementIcon(building.PrimaryElement()) ?? art.GetSprite10();
                // The element line uses the element enum's ToString() name followed by a suffix
                // string.
                segments.Add((elementIcon, elementName + StringTable.auS(), tint));
                if (!string.IsNullOrEmpty(blurb))
                {
                    // Multiplying an XNA Color by 0.8 scales all four channels, so the blurb is
                    // both darker and slightly transparent.
                    segments.Add((null, blurb, tint * 0.8f));
                }

                var spread = ElementSpread.ElementName(building.PrimaryElement());
                // Skipped when ElementSpread gives an empty name or the StringTable.Q() value.
                if (!string.IsNullOrEmpty(spread) && spread != StringTable.Q())
                {
                    // The spread line reuses the element icon and tint.
                    segments.Add((elementIcon, StringTable.BIL() + spread, tint));
                }
            }

            // The cost line reads building.Health() and is added for every building that resolves.
            var cost = building.Health();
            segments.Add((art.GetSprite11(), $"{cost}{StringTable.aur()}", Microsoft.Xna.Framework.Color.GreenYellow));

            // A positive Regen() gets its own line. Otherwise, if any note line contains the aus()
            // marker, the first note line is shown in gold in this slot.
            if (building.Regen() > 0L)
            {
                var damage = building.Regen();
                segments.Add((art.GetSprite10(), $"{damage}{StringTable.auS()}", Microsoft.Xna.Framework.Color.OrangeRed));
            }
            else if (!string.IsNullOrEmpty(notes) && notes.Contains(StringTable.aus()))
            {
                segments.Add((art.GetSprite10(), notes.Split('\n')[0], Microsoft.Xna.Framework.Color.Gold));
            }

            // The rate line appears for buildings in the hidden state or with positive Regen();
            // TimeFormatter formats it from building.Scale.
            if (building.IsHiddenState() || building.Regen() > 0L)
            {
                segments.Add((art.GetSprite13(), TimeFormatter.FormatRate(building.Scale) + StringTable.aVN(), Microsoft.Xna.Framework.Color.HotPink));
            }

            if (building.Experience() > 0L)
            {
                // Narrowed from long to int for display.
                var amount = (int)building.Experience();
                segments.Add((art.GetSprite09(), $"{amount}{StringTable.aLG()}", Microsoft.Xna.Framework.Color.BurlyWood));
            }

            if (building.Damage2() > 0)
            {
                segments.Add((art.GetSprite11(), $"{building.Damage2()}{StringTable.BIl()}", Microsoft.Xna.Framework.Color.Cyan));
            }

            if (buildingName == StringTable.jC())
            {
                // Half of Health(), truncated toward zero by the long cast: 301 gives 150.
                var refund = (long)(building.Health() * 0.5f);
                segments.Add((art.GetSprite09(), $"{refund}{StringTable.BIM()}", Microsoft.Xna.Framework.Color.DeepSkyBlue));
            }

            if (building.Speed() > 0f)
            {
                // Speed is shown as a percentage: 0.25 becomes 25 before formatting with the DO()
                // format string.
                segments.Add((art.GetSprite14(), (building.Speed() * 100f).ToString(StringTable.DO()) + StringTable.aut(), Microsoft.Xna.Framework.Color.Crimson));
            }

            if (building.IsBlocking)
            {
                // Blocking buildings get one fixed note line with no numbers.
                segments.Add((art.GetSprite14(), StringTable.BIm(), Microsoft.Xna.Framework.Color.LightSkyBlue));
            }

            if (!string.IsNullOrEmpty(notes))
            {
                // Each non-blank note line without the aus() marker becomes its own segment;
                // marker lines only appear through the slot handled above.
                foreach (var line in notes.Split('\n'))
                {
                    if (!line.Contains(StringTable.aus()) && !string.IsNullOrWhiteSpace(line))
                    {
                        segments.Add((art.GetSprite09(), line, Microsoft.Xna.Framework.Color.LightGray));
                    }
                }
            }

            if (GameSession.GetInstance().AmplifyUnlocked)
            {
                // AmplifyFactor is a multiplier shown as a whole percentage. For example, 1.25 gives 25 and
                // 1.004 rounds to 0.
                var bonus = (int)System.Math.Round((GameSession.GetInstance().AmplifyFactor - 1f) * 100f);
                segments.Add((art.GetSprite11(), StringTable.bm() + bonus + StringTable.auu(), Microsoft.Xna.Framework.Color.LimeGreen));
            }

            return segments;
        }

        // Maps a card name to the building it places.
        public static string ResolveBuildingName(string name)
        {
            // Only the four resource card names hp, hQ, hq and hR are remapped; every other name
            // passes through unchanged. Building lookup, notes, tallies and limits all go through
            // this mapping.
            return name == StringTable.hp() ? StringTable.Ek()
                : (name == StringTable.hQ() ? StringTable.EL()
                : (name == StringTable.hq() ? StringTable.El()
                : (name == StringTable.hR() ? StringTable.hP() : name)));
        }

        // Notes text for a building, one line per note.
        public static string GetBuildingNotes(string name)
        {
            // Exact string comparison in a fixed order, so the first match wins. Callers pass
            // resolved building names, which is why Ek, EL, El and hP appear here instead of the
            // resource card names; unmatched names return StringTable.t().
            if (name == StringTable.aDx()) return StringTable.BIN();
            if (name == StringTable.eT()) return StringTable.BIn();
            if (name == StringTable.Ek()) return StringTable.BIO();
            if (name == StringTable.EL()) return StringTable.BIo();
            if (name == StringTable.El()) return StringTable.BIP();
            if (name == StringTable.ee()) return StringTable.BIp();
            if (name == StringTable.ER()) return StringTable.BIQ();
            if (name == StringTable.je()) return StringTable.BIq();
            if (name == StringTable.jj()) return StringTable.BIR();
            if (name == StringTable.jD()) return StringTable.BIr();
            if (name == StringTable.jF()) return StringTable.BIS();
            if (name == StringTable.jf()) return StringTable.BIs();
            if (name == StringTable.jJ()) return StringTable.BIT();
            if (name == StringTable.ja()) return StringTable.BIt();
            if (name == StringTable.jG()) return StringTable.BIU();
            if (name == StringTable.jd()) return StringTable.BIu();
            if (name == StringTable.fa()) return StringTable.BIV();
            if (name == StringTable.jk()) return StringTable.BIv();
            if (name == StringTable.jB()) return StringTable.BIW();
            if (name == StringTable.jb()) return StringTable.BIw();
            if (name == StringTable.Hu()) return StringTable.BIX();
            if (name == StringTable.HV()) return StringTable.BIx();
            if (name == StringTable.jE()) return StringTable.BIY();
            if (name == StringTable.JZ()) return StringTable.BIy();
            if (name == StringTable.hP()) return StringTable.BIZ();
            if (name == StringTable.HO()) return StringTable.BIz();
            if (name == StringTable.jC()) return StringTable.BiA();
            if (name == StringTable.jg()) return StringTable.Bia();
            if (name == StringTable.jA()) return StringTable.BiB();
            if (name == StringTable.jH()) return StringTable.Bib();
            if (name == StringTable.jK()) return StringTable.BiC();
            if (name == StringTable.jh()) return StringTable.Bic();
            if (name == StringTable.jI()) return StringTable.BiD();
            if (name == StringTable.ji()) return StringTable.Bid();
            if (name == StringTable.HP()) return StringTable.BiE();
            return StringTable.t();
        }

        private Microsoft.Xna.Framework.Color ElementTint(ElementType element)
        {
            // Every listed element has a fixed tint, and None or any unlisted value gets white.
            // Cards, the detail pane and element stat lines all use this, so an element has the
            // same colour everywhere.
            switch (element)
            {
                case ElementType.Fire:
                    return Microsoft.Xna.Framework.Color.OrangeRed;
                case ElementType.Ice:
                    return Microsoft.Xna.Framework.Color.LightBlue;
                case ElementType.Poison:
                    return Microsoft.Xna.Framework.Color.GreenYellow;
                case ElementType.Lightning:
                    return Microsoft.Xna.Framework.Color.Yellow;
                case ElementType.Radiation:
                    return Microsoft.Xna.Framework.Color.LightSeaGreen;
                case ElementType.Energy:
                    return Microsoft.Xna.Framework.Color.PaleVioletRed;
                case ElementType.Ethereal:
                    return Microsoft.Xna.Framework.Color.MediumPurple;
                case ElementType.Spirit:
                    return Microsoft.Xna.Framework.Color.Cyan;
                case ElementType.Earth:
                    return Microsoft.Xna.Framework.Color.SaddleBrown;
                case ElementType.Blood:
                    return Microsoft.Xna.Framework.Color.DarkRed;
                case ElementType.Holy:
                    return Microsoft.Xna.Framework.Color.Gold;
                case ElementType.Nature:
                    // Nature is the one element given a custom RGB tint instead of a named colour.
                    return new Microsoft.Xna.Framework.Color(110, 215, 95);
                default:
                    return Microsoft.Xna.Framework.Color.White;
            }
        }

        private Texture2D ElementIcon(ElementType element)
        {
            // Returns null when there is no session or texture set; callers supply their own
            // fallback.
            var art = GameSession.GetInstance()?.textures;
            if (art == null)
            {
                return null;
            }

            // The texture set's per-element lookup is tried first; the switch below is used only
            // when it returns null.
            var icon = art.GetTextureByElement(element);
            if (icon != null)
            {
                return icon;
            }

            switch (element)
            {
                case ElementType.Fire:
                    return art.GetTexture52();
                case ElementType.Ice:
                    return art.GetTexture532();
                case ElementType.Poison:
                    return art.GetTexture552();
                case ElementType.Lightning:
                    return art.GetTexture512();
                case ElementType.Radiation:
                    return art.GetTexture582();
                case ElementType.Energy:
                    return art.GetTexture562();
                case ElementType.Ethereal:
                    return art.GetTexture592();
                case ElementType.Spirit:
                    return art.GetTexture542();
                case ElementType.Earth:
                    return art.GetTexture48();
                case ElementType.Blood:
                    return art.GetTexture492();
                case ElementType.Holy:
                    return art.GetTexture572();
                case ElementType.Nature:
                    return art.GetSprite11();
                default:
                    return null;
            }
        }

        private string ElementBlurb(ElementType element)
        {
            // One blurb per listed element; None and unlisted values get StringTable.t(), and
            // BuildSegments adds the blurb line only when it is not empty.
            switch (element)
            {
                case ElementType.Fire:
                    return StringTable.auP();
                case ElementType.Ice:
                    return StringTable.Bie();
                case ElementType.Poison:
                    return StringTable.BiF();
                case ElementType.Lightning:
                    return StringTable.Bif();
                case ElementType.Radiation:
                    return StringTable.BiG();
                case ElementType.Energy:
                    return StringTable.Big();
                case ElementType.Ethereal:
                    return StringTable.BiH();
                case ElementType.Spirit:
                    return StringTable.Bih();
                case ElementType.Earth:
                    return StringTable.BiI();
                case ElementType.Blood:
                    return StringTable.Bii();
                case ElementType.Holy:
                    return StringTable.BiJ();
                case ElementType.Nature:
                    return StringTable.Bij();
                default:
                    return StringTable.t();
            }
        }

        #endregion


        #region Placed tally

        // Counts the placed buildings of the current profile, by building type.
        private void CountPlacedBuildings()
        {
            // Clearing first means a missing session, player or cell map leaves all counts at zero
            // rather than stale.
            this.placedCounts.Clear();

            var session = GameSession.GetInstance();
            if (session?.LocalPlayer == null || session.BuildingsByCell == null)
            {
                return;
            }

            // Walks every stored building in the session's cell map; null slots are dropped by the
            // check below.
            foreach (Building building in session.BuildingsByCell.Values)
            {
                // Only buildings for which HasHealth() holds and whose Group matches the current profile's
                // Level are counted.
                if (building == null || !building.HasHealth() || building.Group != session.LocalPlayer.Level)
                {
                    continue;
                }

                // Buildings whose Kind equals ahH() are tallied under fH(). That is the same key
                // GetTallyKey gives the aDx() card, so they count against that card.
                var key = string.Equals(building.Kind, StringTable.ahH()) ? StringTable.fH() : building.Kind;
                // TryGetValue leaves count at 0 for a new key, so the first building stores 1.
                this.placedCounts.TryGetValue(key, out var count);
                this.placedCounts[key] = count + 1;
            }
        }

        // Which tally a card counts against.
        private static string GetTallyKey(string name)
        {
            // Card aDx counts against fH, and card aly against ee. Every other card counts against
            // its own resolved name, which lines up with the Kind strings CountPlacedBuildings
            // uses as keys.
            return name == StringTable.aDx() ? StringTable.fH()
                : (name == StringTable.aly() ? StringTable.ee() : name);
        }

        // How many of a building may be placed; zero means no limit is shown.
        private static int GetRequiredCount(string name)
        {
            // Fixed limits: aDx and HP allow 1, and HO or any name GameSession.IsSpecialKey
            // accepts allows 3. eT follows GetThreatLevel for the player's Level, or 1 without a
            // player. Every other name returns 0, so no limit is drawn for it.
            var session = GameSession.GetInstance();
            return name == StringTable.aDx() ? 1
                : (name == StringTable.HP() ? 1
                : (name == StringTable.eT() ? (session?.LocalPlayer != null ? session.GetThreatLevel(session.LocalPlayer.Level) : 1)
                : (name == StringTable.HO() ? 3
                : (GameSession.IsSpecialKey(name) ? 3 : 0))));
        }
        #endregion


        #region Rail hover

        // Fades each category row's highlight in while the pointer is over it and out otherwise.
        private void UpdateRailHover(Microsoft.Xna.Framework.Point mousePosition, float elapsed)
        {
            // Uses the same rates as card hover: full after 0.2 seconds in, gone after 0.25
            // seconds out. It tests against the unslid rail, matching the click handling.
            for (var row = 0; row < this.categories.Count; row++)
            {
                if (this.GetRowRect(this.railRect, row).Contains(mousePosition))
                {
                    this.categoryHover[row] = Microsoft.Xna.Framework.MathHelper.Clamp(this.categoryHover[row] + elapsed * 5f, 0f, 1f);
                }
                else
                {
                    this.categoryHover[row] = Microsoft.Xna.Framework.MathHelper.Clamp(this.categoryHover[row] - elapsed * 4f, 0f, 1f);
                }
            }
        }

        #endregion


        #region Scrolling

        /// <summary>
        /// Mirrors DrawGrid's column count so the scroll range matches what is drawn.
        /// </summary>
        private float GetMaxScroll()
        {
            var category = this.categories[this.activeCategory];

            // Counts the columns that fit when each card takes cardWidth plus a gap and the last
            // gap is free: a 626-pixel grid gives (626 + 15) / 165 = 3.
            int cols = System.Math.Max(1, (this.gridRect.Width + cardGap) / (cardWidth + cardGap));
            int rows = (int)System.Math.Ceiling((float)category.Items.Count / cols);
            // Eleven cards in 3 columns make 4 rows, so the content is 4 * 187 = 748 pixels
            // including the trailing gap; with a 546-pixel grid the maximum scroll is 202.
            int contentH = rows * (cardHeight + cardGap);

            // Never negative, so content shorter than the grid cannot scroll.
            return System.Math.Max(0, contentH - this.gridRect.Height);
        }

        #endregion


        #region Drawing

        public void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!this.isOpen)
            {
                return;
            }

            // Elapsed session time drives the pulsing effects; the layout comes from the
            // rectangles the last Update computed.
            var time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            var screenWidth = GameSession.GetScreenViewport().Width;
            var screenHeight = GameSession.GetScreenViewport().Height;

            // Darkens the whole screen behind the modal, up to 75 percent black once fade reaches
            // 1.
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(0, 0, screenWidth, screenHeight), Microsoft.Xna.Framework.Color.Black * (0.75f * this.fade));

            // Intro progress from 0 to 1, then eased with overshoot.
            var intro = Microsoft.Xna.Framework.MathHelper.Clamp(this.introTime / IntroDuration, 0f, 1f);
            intro = this.EaseOutBack(intro);
            // The slide starts 50 pixels below the final position. EaseOutBack peaks near 1.1, so
            // around t = 0.58 the slide is about -5 and the frame briefly rises above its resting
            // place before settling at 0.
            var slide = (int)((1f - intro) * 50f);

            // Only the vertical position slides; x, width and height stay as Update computed them.
            var bounds = new Microsoft.Xna.Framework.Rectangle(this.frame.X, this.frame.Y + slide, this.frame.Width, this.frame.Height);

            // Draw order is back to front: frame, header, the three columns, then the footer on
            // top.
            this.DrawFrame(spriteBatch, bounds, time);
            this.DrawHeader(spriteBatch, bounds, time);

            // The three columns slide in with the frame.
            var rail = this.railRect;
            // Column copies shift by the same slide so they move with the frame.
            rail.Offset(0, slide);
            var grid = this.gridRect;
            grid.Offset(0, slide);
            var details = this.detailRect;
            details.Offset(0, slide);

            this.DrawRail(spriteBatch, rail, time);
            this.DrawGrid(spriteBatch, grid, time);
            this.DrawDetails(spriteBatch, details, time);

            this.DrawFooter(spriteBatch, bounds, time);
        }

        // Backdrop for the modal frame, tinted with the active category's accent.
        private void DrawFrame(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, float time)
        {
            // The active category's tint colours the frame's glow, header wash and divider.
            var tint = this.categories[this.activeCategory].Tint;

            // Outer glow + accent border.
            var glow = Microsoft.Xna.Framework.Color.Lerp(this.accent, tint, 0.25f);
            // DrawDropShadow reports whether it drew a framed panel. When it did not, the fallback
            // glow, border, body, header divider and corner brackets below are drawn instead.
            var frameTexture = GameSession.GetInstance().textures?.GetSprite05();
            var framed = PanelRenderer.DrawDropShadow(spriteBatch, frameTexture, this.pixel, bounds, tint, 0.4f, this.fade);
            if (!framed)
            {
                // Fallback look: a faint 8-pixel glow, a brighter 2-pixel edge, then the nearly
                // opaque body over both.
                var outer = bounds;
                outer.Inflate(8, 8);
                spriteBatch.Draw(this.pixel, outer, glow * (0.2f * this.fade));

                var edge = bounds;
                edge.Inflate(2, 2);
                spriteBatch.Draw(this.pixel, edge, glow * (0.85f * this.fade));

                spriteBatch.Draw(this.pixel, bounds, this.background * (0.97f * this.fade));
            }

            // Subtle accent wash across the header band.
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, bounds.Width, 50), tint * (0.07f * this.fade));
            // Divider under the 50-pixel header band, drawn only in the fallback look.
            if (!framed)
            {
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y + 48, bounds.Width, 2), tint * (0.35f * this.fade));
            }

            // Soft top highlight.
            var topHighlight = new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 4);
            // The top quarter of the frame gets a faint white wash in both looks.
            spriteBatch.Draw(this.pixel, topHighlight, Microsoft.Xna.Framework.Color.White * (0.03f * this.fade));

            // Corner brackets for a hud feel.
            if (!framed)
            {
                // Two thin rectangles per corner form an L, 16 pixels long and 2 thick, flush with
                // the frame's corners.
                int length = 16;
                int thickness = 2;
                Microsoft.Xna.Framework.Color bracket = this.highlight * (0.55f * this.fade);

                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, length, thickness), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, thickness, length), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.Right - length, bounds.Y, length, thickness), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), bracket);

                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Bottom - length, thickness, length), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), bracket);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), bracket);
            }
        }

        private void DrawHeader(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, float time)
        {
            var tint = this.categories[this.activeCategory].Tint;

            // Centered title.
            var title = StringTable.aJw();
            // The title is centred across the whole frame at 1.5 scale, 12 pixels below the
            // frame's top, with a raised glow panel behind it.
            const float titleScale = 1.5f;
            var titleSize = this.font.MeasureString(title) * titleScale;
            var titlePosition = new Microsoft.Xna.Framework.Vector2(bounds.X + (bounds.Width - titleSize.X) / 2f, bounds.Y + 12);
            PanelRenderer.DrawRaisedPanel(spriteBatch, this.pixel, PanelRenderer.GetGlowBounds(titlePosition, titleSize, 1f), Microsoft.Xna.Framework.Color.Lerp(highlight, tint, 0.45f), time, fade, true, 1f);
            this.DrawOutlined(spriteBatch, title, titlePosition, titleScale, Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(238, 248, 255), highlight, 0.35f));

            // This reads LocalPlayer without a null check, unlike CountPlacedBuildings.
            long progress = GameSession.GetInstance().LocalPlayer.Gold;

            // Current progression, centred over the detail column.
            if (this.progressText == null || this.progressTextValue != progress)
            {
                // Rebuilt only when Gold changes, so no new string is formatted on frames where it
                // stays the same.
                this.progressText = progress.ToString(StringTable.DO()) + StringTable.BiK();
                this.progressTextValue = progress;
            }

            var text = this.progressText;
            const float textScale = 1.0f;
            var textSize = this.font.MeasureString(text) * textScale;
            // X centres on the unslid detail column while Y follows the slid frame, so the text
            // lines up over the detail pane once the slide finishes.
            var textPosition = new Microsoft.Xna.Framework.Vector2(this.detailRect.Center.X - textSize.X / 2f, bounds.Y + 16);

            // Gold-coloured raised panel behind the progress text.
            PanelRenderer.DrawRaisedPanel(spriteBatch, this.pixel, PanelRenderer.GetGlowBounds(textPosition, textSize, 1f), new Microsoft.Xna.Framework.Color(255, 198, 64), time, fade, true, 1f);

            this.DrawOutlined(spriteBatch, text, textPosition, textScale, Microsoft.Xna.Framework.Color.Gold);
        }

        // Text with a soft outline so it stays legible on top of glowing borders.
        private void DrawOutlined(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, string text, Microsoft.Xna.Framework.Vector2 position, float scale,
                                Microsoft.Xna.Framework.Color color)
        {
            // Draws the text eight times in black, offset 2 pixels in every direction around the
            // position, then once in colour on top; every pass fades with the modal.
            for (var dx = -1; dx <= 1; dx++)
            {
                for (var dy = -1; dy <= 1; dy++)
                {
                    if (dx == 0 && dy == 0)
                    {
                        continue;
                    }

                    spriteBatch.DrawString(this.font, text,
                        position + new Microsoft.Xna.Framework.Vector2(dx, dy) * 2f, Microsoft.Xna.Framework.Color.Black * (0.8f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, scale,
                        Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }

            spriteBatch.DrawString(this.font, text, position, color * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, scale,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        private void DrawRail(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle column, float time)
        {
            // Rows are drawn at the rectangles GetRowRect gives click handling, offset only by the
            // column passed in.
            for (var row = 0; row < this.categories.Count; row++)
            {
                var category = this.categories[row];
                var rowRect = this.GetRowRect(column, row);
                var isActive = row == this.activeCategory;
                var hover = this.categoryHover[row];

                // The active row gets a fixed 30 percent category tint; inactive rows blend toward
                // a faint tint as hover rises.
                var fill = isActive ? Microsoft.Xna.Framework.Color.Lerp(this.background, category.Tint, 0.3f)
                    : Microsoft.Xna.Framework.Color.Lerp(this.background * 0.7f, category.Tint * 0.25f, hover);

                spriteBatch.Draw(this.pixel, rowRect, fill * this.fade);

                // Edge lines run along the top, bottom and right; the accent bar below covers the
                // left side.
                var edge = category.Tint * ((isActive ? 0.9f : 0.25f + 0.4f * hover) * this.fade);

                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(rowRect.X, rowRect.Y, rowRect.Width, 1), edge);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(rowRect.X, rowRect.Bottom - 1, rowRect.Width, 1), edge);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(rowRect.Right - 1, rowRect.Y, 1, rowRect.Height), edge);

                if (isActive)
                {
                    // The pulse swings between 0.7 and 1.0, one cycle about every 2.1 seconds.
                    float pulse = 0.85f + 0.15f * (float)System.Math.Sin(time * 3.0);
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(rowRect.X, rowRect.Y, 4, rowRect.Height),
                                                     category.Tint * ((pulse * this.fade)));
                }
                else
                {
                    // Inactive rows keep a 2-pixel bar whose strength grows from 0.3 to 0.8 with
                    // hover.
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(rowRect.X, rowRect.Y, 2, rowRect.Height),
                                                     category.Tint * ((0.3f + 0.5f * hover) * this.fade));
                }

                const float titleScale = 0.85f;
                var titleSize = this.font.MeasureString(category.Title) * titleScale;
                // The title starts 12 pixels in and 7 down, and the entry count sits 2 pixels
                // below the measured title height.
                var titlePosition = new Microsoft.Xna.Framework.Vector2(rowRect.X + 12, rowRect.Y + 7);
                var titleColor = isActive ? Microsoft.Xna.Framework.Color.White : Microsoft.Xna.Framework.Color.LightGray * 0.9f;
                // One-pixel black shadow under the title.
                spriteBatch.DrawString(this.font, category.Title, titlePosition + Microsoft.Xna.Framework.Vector2.One,
                    Microsoft.Xna.Framework.Color.Black * (0.5f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, category.Title, titlePosition, titleColor * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

                // Entry count under the title, cached until the count changes.
                var count = category.Items.Count;
                // The count label is stored on the Group and rebuilt only when its item count
                // differs from the stored Index.
                if (category.Identifier == null || category.Index != count)
                {
                    category.Identifier = $"{count}{StringTable.Bik()}";
                    category.Index = count;
                }

                const float countScale = 0.55f;
                spriteBatch.DrawString(this.font, category.Identifier,
                    new Microsoft.Xna.Framework.Vector2(rowRect.X + 12, rowRect.Y + 9 + titleSize.Y),
                    category.Tint * ((isActive ? 0.9f : 0.55f) * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, countScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

                // Shortcut digit, right-aligned in the corner. Only the first nine rows take a digit.
                if (row < 9)
                {
                    // The box border reuses the row's edge colour, so the shortcut brightens with
                    // hover and activation.
                    var label = digitLabels[row];
                    const float labelScale = 0.6f;
                    var labelSize = this.font.MeasureString(label) * labelScale;
                    // The 18-pixel shortcut box sits 24 pixels from the row's right edge and 6
                    // from its top.
                    var box = new Microsoft.Xna.Framework.Rectangle(rowRect.Right - 24, rowRect.Y + 6, 18, 18);

                    spriteBatch.Draw(this.pixel, box, Microsoft.Xna.Framework.Color.Black * (0.35f * this.fade));
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Y, box.Width, 1), edge);
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Bottom - 1, box.Width, 1), edge);
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(box.X, box.Y, 1, box.Height), edge);
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(box.Right - 1, box.Y, 1, box.Height), edge);

                    spriteBatch.DrawString(this.font, label,
                        new Microsoft.Xna.Framework.Vector2(box.Center.X - labelSize.X / 2f, box.Center.Y - labelSize.Y / 2f),
                        (isActive ? Microsoft.Xna.Framework.Color.White : Microsoft.Xna.Framework.Color.LightGray * 0.8f) * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, labelScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }
        }

        private void DrawGrid(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle area, float time)
        {
            // Frame the grid area so it reads as the active category's workspace.
            var category = this.categories[this.activeCategory];
            // The outline extends 8 pixels beyond the grid area on every side.
            Microsoft.Xna.Framework.Rectangle outline = area;
            outline.Inflate(8, 8);
            spriteBatch.Draw(this.pixel, outline, new Microsoft.Xna.Framework.Color(8, 12, 24) * (0.55f * this.fade));
            var edge = category.Tint * (0.22f * this.fade);
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(outline.X, outline.Y, outline.Width, 1), edge);
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(outline.X, outline.Bottom - 1, outline.Width, 1), edge);
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(outline.X, outline.Y, 1, outline.Height), edge);
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(outline.Right - 1, outline.Y, 1, outline.Height), edge);

            // Uses the same column formula as GetMaxScroll, and startX centres the used width: for
            // 626 pixels, 3 columns use 3 * 165 - 15 = 480, leaving a 73-pixel left margin.
            var columns = System.Math.Max(1, (area.Width + cardGap) / (cardWidth + cardGap));
            var startX = area.X + (area.Width - (columns * (cardWidth + cardGap) - cardGap)) / 2;

            var index = 0;
            foreach (var entry in category.Items)
            {
                // Cards fill rows left to right: with 3 columns, card 7 lands in row 2, column 1.
                int row = index / columns;
                int column = index % columns;

                int x = startX + column * (cardWidth + cardGap);
                // Rows step by cardHeight plus the gap and shift up by the current scroll.
                int y = area.Y + row * (cardHeight + cardGap) - (int)this.scroll;

                // Cascade the appearance animation across the grid.
                var delay = index * 0.05f;
                // Each card waits 0.05 seconds longer than the one before and finishes at
                // IntroDuration. Card 4 waits 0.2 seconds, so at introTime 0.35 it is halfway
                // before easing: (0.35 - 0.2) / (0.5 - 0.2) = 0.5.
                var appear = Microsoft.Xna.Framework.MathHelper.Clamp((this.introTime - delay) / (IntroDuration - delay), 0f, 1f);
                appear = this.EaseOutBack(appear);
                // Cards drop in from 30 pixels below; the eased overshoot carries them about 3
                // pixels past their place before they settle.
                var drop = (int)((1f - appear) * 30f);

                // Card opacity combines its own appear progress with the modal fade.
                var alpha = appear * this.fade;

                // Hover lifts a card by up to 12 pixels.
                int lift = (int)(entry.Progress * 12f);
                y -= lift;

                var card = new Microsoft.Xna.Framework.Rectangle(x, y + drop, cardWidth, cardHeight);

                // Only cards lying completely above or below the grid area are skipped; partly
                // visible cards are drawn whole, over the outline.
                if (card.Bottom < area.Y || card.Top > area.Bottom)
                {
                    // Empty bounds keep skipped cards out of hover, clicks and GetEntryBounds.
                    entry.Bounds = Microsoft.Xna.Framework.Rectangle.Empty;
                    index++;
                    continue;
                }

                // Stored bounds include scroll, hover lift and intro drop, so the next Update
                // hit-tests exactly where the card was drawn.
                entry.Bounds = card;
                this.DrawCard(spriteBatch, entry, card, alpha, time);
                index++;
            }
        }

        private void DrawCard(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Item entry, Microsoft.Xna.Framework.Rectangle card, float alpha, float time)
        {
            // Anything above 1 percent hover counts as hovered for colour choices.
            var isHovered = entry.Progress > 0.01f;
            var hover = entry.Progress;

            // The category tint colours the icon glow, the base of the card body and the counter
            // edge, while tint below may switch to the element colour.
            var categoryTint = this.categories[this.activeCategory].Tint;
            // Rank 0 is always unlocked; otherwise the current Gold must be at least the rank.
            var unlocked = entry.Rank == 0 || GameSession.GetInstance().LocalPlayer.Gold >= entry.Rank;

            // Elemental buildings wear their element tint; the rest keep the category's accent.
            var tint = entry.Kind != ElementType.None ? this.ElementTint(entry.Kind) : categoryTint;

            // Glow behind the hovered card.
            if (hover > 0.01f)
            {
                // The glow grows to 10 pixels around the card as hover reaches 1.
                var spread = (int)(10f * hover);
                Microsoft.Xna.Framework.Rectangle glow = card;
                glow.Inflate(spread, spread);
                spriteBatch.Draw(this.pixel, glow, Microsoft.Xna.Framework.Color.Lerp(this.highlight, tint, 0.6f) * (0.32f * hover * alpha));
            }

            // Border, brightening to the card's tint on hover.
            const int borderWidth = 2;
            // The border is the card grown by 2 pixels and drawn before the body, so only a
            // 2-pixel rim stays visible.
            var outline = card;
            outline.Inflate(borderWidth, borderWidth);
            // The idle border is a dimmed mix of border and accent; hover blends it toward the
            // card tint lightened by 20 percent.
            var borderColor = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.Lerp(this.border, this.accent, 0.5f) * 0.8f, Microsoft.Xna.Framework.Color.Lerp(tint, Microsoft.Xna.Framework.Color.White, 0.2f), hover);
            spriteBatch.Draw(this.pixel, outline, borderColor * alpha);

            // Card body.
            var body = Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.Lerp(this.background, categoryTint, 0.05f), tint, 0.15f * hover);
            // The body blends in up to 15 percent of the card tint as hover rises.
            spriteBatch.Draw(this.pixel, card, body * alpha);

            // Subtle top highlight.
            var topHighlight = new Microsoft.Xna.Framework.Rectangle(card.X, card.Y, card.Width, card.Height / 3);
            spriteBatch.Draw(this.pixel, topHighlight, Microsoft.Xna.Framework.Color.White * (0.04f * alpha));

            // Element-tinted header strip and element theme for elemental buildings.
            if (entry.Kind != ElementType.None)
            {
                // A 3-pixel strip across the card top that brightens with hover.
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(card.X, card.Y, card.Width, 3), this.ElementTint(entry.Kind) * ((0.65f + 0.3f * hover) * alpha));
            }

            // The selection controller draws an element theme over the card. It gets
            // (int)entry.Source * 37 here, while DrawDetails passes * 53 for the pane.
            if (entry.Kind != ElementType.None)
            {
                float themeAlpha = (0.4f + 0.25f * hover) * alpha;
                GameSession.GetInstance().SelectionController?.Draw(spriteBatch, card, entry.Kind, (int)entry.Source * 37, themeAlpha);
            }

            // Icon tile, centred on the top of the card.
            const int iconSize = 84;
            // The icon tile is 84 pixels square, centred horizontally 12 pixels from the top; the
            // name sits at 105 and the badge at 140 within the 172-pixel card.
            int iconX = card.X + (card.Width - iconSize) / 2;
            int iconY = card.Y + 12;
            var icon = new Microsoft.Xna.Framework.Rectangle(iconX, iconY, iconSize, iconSize);
            var iconGlow = icon;
            iconGlow.Inflate(6, 6);

            // A faint category-tinted square 6 pixels around the icon.
            spriteBatch.Draw(this.pixel, iconGlow, categoryTint * (0.12f * alpha));

            var iconShell = icon;
            iconShell.Inflate(3, 3);

            // The icon shell, 3 pixels around the icon, turns from border to a mix of highlight
            // and tint while hovered.
            spriteBatch.Draw(this.pixel, iconShell, (isHovered ? Microsoft.Xna.Framework.Color.Lerp(this.highlight, tint, 0.5f) : this.border) * (0.6f * alpha));
            if (entry.Icon != null)
            {
                spriteBatch.Draw(entry.Icon, icon, Microsoft.Xna.Framework.Color.White * alpha);
            }

            const float nameScale = 0.85f;
            var name = this.GetFittedName(entry, card.Width);
            var nameSize = this.font.MeasureString(name) * nameScale;
            // The name is centred at 0.85 scale using the fitted string from GetFittedName.
            var namePosition = new Microsoft.Xna.Framework.Vector2(card.X + (card.Width - nameSize.X) / 2f, card.Y + 105);
            spriteBatch.DrawString(this.font, name, namePosition + new Microsoft.Xna.Framework.Vector2(1, 1), Microsoft.Xna.Framework.Color.Black * alpha,
                         0f, Microsoft.Xna.Framework.Vector2.Zero, nameScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            var nameColor = isHovered ? this.highlight : Microsoft.Xna.Framework.Color.White;
            spriteBatch.DrawString(this.font, name, namePosition, nameColor * alpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, nameScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Rank badge: free, unlocked or still locked.
            var badge = GetRankBadge(entry);
            const float badgeScale = 0.8f;
            var badgeSize = this.font.MeasureString(badge) * badgeScale;
            var badgePosition = new Microsoft.Xna.Framework.Vector2(card.X + (card.Width - badgeSize.X) / 2f, card.Y + 140);
            // The badge box pads the text by 8 pixels horizontally and 3 vertically.
            Microsoft.Xna.Framework.Rectangle badgeRect = new Microsoft.Xna.Framework.Rectangle((int)badgePosition.X - 8, (int)badgePosition.Y - 3, (int)badgeSize.X + 16, (int)badgeSize.Y + 6);
            Microsoft.Xna.Framework.Rectangle badgeBorder = badgeRect;
            badgeBorder.Inflate(1, 1);
            // Badge fill and text follow three states: rank 0 is green, unlocked is gold, locked
            // is dark red with salmon text; DrawDetails uses the same mapping.
            Microsoft.Xna.Framework.Color badgeFill = entry.Rank == 0 ? Microsoft.Xna.Framework.Color.DarkGreen : (unlocked ? Microsoft.Xna.Framework.Color.DarkGoldenrod : new Microsoft.Xna.Framework.Color(120, 30, 25));
            spriteBatch.Draw(this.pixel, badgeBorder, badgeFill * (0.5f * alpha));
            spriteBatch.Draw(this.pixel, badgeRect, badgeFill * (0.35f * alpha));
            Microsoft.Xna.Framework.Color badgeText = entry.Rank == 0 ? Microsoft.Xna.Framework.Color.LightGreen : (unlocked ? Microsoft.Xna.Framework.Color.Gold : Microsoft.Xna.Framework.Color.Salmon);
            spriteBatch.DrawString(this.font, badge, badgePosition, badgeText * alpha, 0f, Microsoft.Xna.Framework.Vector2.Zero, badgeScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Placed count against the building's limit, top-right in the header.
            var buildingName = ResolveBuildingName(entry.Name);
            // A missing key leaves placed at 0. A limit of 0 means no limit, so a card with
            // neither counted buildings nor a limit gets no counter.
            this.placedCounts.TryGetValue(GetTallyKey(buildingName), out var placed);
            int limit = GetRequiredCount(buildingName);
            if (placed > 0 || limit > 0)
            {
                // Packs both numbers into one cache key: 2 placed against a limit of 3 gives 2003,
                // and the hint text is rebuilt only when this changes.
                int key = placed * 1000 + limit;
                if (entry.Hint == null || entry.CachedScale != key)
                {
                    // Without a limit the hint shows only the placed count after a prefix; with
                    // one it shows placed, a separator, then the limit.
                    entry.Hint = limit <= 0 ? StringTable.Fg() + placed : $"{placed}{StringTable.cp()}{limit}";
                    entry.CachedScale = key;
                }

                // At or over the limit the counter turns red, with salmon text and edges.
                var atLimit = limit > 0 && placed >= limit;
                const float countScale = 0.6f;
                var countSize = this.font.MeasureString(entry.Hint) * countScale;
                // The counter box sits in the card's top-right corner, sized to the hint at 0.6
                // scale with 5 pixels of padding.
                Microsoft.Xna.Framework.Rectangle countRect = new Microsoft.Xna.Framework.Rectangle(card.Right - (int)countSize.X - 14, card.Y + 6, (int)countSize.X + 10, (int)countSize.Y + 4);
                Microsoft.Xna.Framework.Color countFill = atLimit ? new Microsoft.Xna.Framework.Color(150, 40, 35) : new Microsoft.Xna.Framework.Color(20, 32, 58);
                spriteBatch.Draw(this.pixel, countRect, countFill * (0.85f * alpha));
                Microsoft.Xna.Framework.Color countEdge = (atLimit ? Microsoft.Xna.Framework.Color.Salmon : categoryTint) * (0.6f * alpha);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(countRect.X, countRect.Y, countRect.Width, 1), countEdge);
                spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(countRect.X, countRect.Bottom - 1, countRect.Width, 1), countEdge);
                spriteBatch.DrawString(this.font, entry.Hint, new Microsoft.Xna.Framework.Vector2(countRect.X + 5, countRect.Y + 2),
                    (atLimit ? Microsoft.Xna.Framework.Color.Salmon : Microsoft.Xna.Framework.Color.White * 0.9f) * alpha, 0f,
                    Microsoft.Xna.Framework.Vector2.Zero, countScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }

            // Dim entries you haven't reached yet.
            if (!unlocked)
            {
                // Locked cards get a 40 percent black overlay over everything drawn above.
                spriteBatch.Draw(this.pixel, card, Microsoft.Xna.Framework.Color.Black * (0.4f * alpha));
            }
        }

        // Badge text for the entry's rank gate, cached until the gate changes.
        private static string GetRankBadge(Item entry)
        {
            // Caches the text in the entry's Tooltip and the rank in CachedY. Rank 0 uses BiL();
            // other ranks are formatted with DO() and get the BiK() suffix, the same suffix the
            // header puts after Gold.
            if (entry.Tooltip == null || entry.CachedY != entry.Rank)
            {
                entry.Tooltip = entry.Rank != 0 ? entry.Rank.ToString(StringTable.DO()) + StringTable.BiK() : StringTable.BiL();
                entry.CachedY = entry.Rank;
            }

            return entry.Tooltip;
        }

        // The entry name fitted to `width` pixels at the card's 85% title scale, with a
        // trailing ellipsis when too long, cached per width.
        private string GetFittedName(Item entry, int width)
        {
            // Cached in Subtitle with the width in CachedX; a different card width recomputes it.
            if (entry.Subtitle != null && entry.CachedX == width)
            {
                return entry.Subtitle;
            }

            // Six pixels of spare each side, however the card is sized.
            var available = width - 12;
            // Names of three characters or fewer are never shortened.
            var name = entry.Name;
            if (name.Length <= 3 || this.font.MeasureString(name).X * 0.85f <= available)
            {
                entry.Subtitle = name;
            }
            else
            {
                var builder = this.textBuilder;
                builder.Clear();
                // Works on the name plus the ellipsis string and removes characters just before
                // the ellipsis: index length - 1 is always the last remaining name character.
                builder.Append(name).Append(StringTable.aZN());
                var length = name.Length;

                // One character is removed before the first measurement, since the full name
                // already failed to fit even without the ellipsis.
                length--;
                builder.Remove(length, 1);
                // Stops once the text fits or three name characters remain, so at least three
                // characters plus the ellipsis are kept even if that is still wider than
                // available.
                while (this.font.MeasureString(builder).X * 0.85f > available && length > 3)
                {
                    length--;
                    builder.Remove(length, 1);
                }

                entry.Subtitle = builder.ToString();
            }

            // The width is recorded in both branches, so the next call with the same width returns
            // the cached string.
            entry.CachedX = width;

            return entry.Subtitle;
        }

        // Splits text into lines that fit `maxWidth` and queues them for the detail pane.
        // Only the first produced line carries the icon.
        private void AddWrappedLines(string text, float scale, Microsoft.Xna.Framework.Color color, Texture2D icon, float maxWidth, bool striped, byte style = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // Each newline-separated part is trimmed and wrapped on its own; blank parts produce
            // no row.
            foreach (var rawLine in text.Split('\n'))
            {
                var line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                // A part that fits at this scale becomes one row and clears icon, so later rows of
                // the same text carry no icon.
                if (this.font.MeasureString(line).X * scale <= maxWidth)
                {
                    this.detailLines.Add(new DetailLine { Icon = icon, Text = line, Color = color, Scale = scale, Striped = striped, Style = style });
                    icon = null;
                    continue;
                }

                var builder = this.textBuilder;
                builder.Clear();
                // Greedy word wrap on single spaces: words are appended until the next one would
                // overflow, then the row so far is emitted and that word starts a new row. With
                // maxWidth 100, 40-pixel words and 10-pixel spaces, two words measure 90 and fit,
                // the third would make 140, so the first two form a row.
                foreach (var word in line.Split(' '))
                {
                    var previousLength = builder.Length;
                    if (builder.Length > 0)
                    {
                        builder.Append(' ');
                    }

                    builder.Append(word);
                    // The previousLength > 0 test means a word that alone exceeds maxWidth stays
                    // whole on its own row instead of being split.
                    if (previousLength > 0 && this.font.MeasureString(builder).X * scale > maxWidth)
                    {
                        // Setting Length back drops the space and the word just added, restoring
                        // the row as it was before this word.
                        builder.Length = previousLength;
                        this.detailLines.Add(new DetailLine { Icon = icon, Text = builder.ToString(), Color = color, Scale = scale, Striped = striped, Style = style });
                        icon = null;
                        builder.Clear();
                        builder.Append(word);
                    }
                }

                // Emits whatever remains after the last word.
                if (builder.Length > 0)
                {
                    this.detailLines.Add(new DetailLine { Icon = icon, Text = builder.ToString(), Color = color, Scale = scale, Striped = striped, Style = style });
                    icon = null;
                }
            }
        }

        // Rebuilds the detail pane's lines when the shown entry or the pane width changes.
        private void BuildDetailLines(Item entry, int width)
        {
            // Reference comparison: the cache is reused only for the same Item object at the same
            // pane width.
            if (this.detailEntry == entry && this.detailWidth == width)
            {
                return;
            }

            this.detailEntry = entry;
            this.detailWidth = width;
            this.detailLines.Clear();

            // Text wraps within a 14-pixel margin on each side, matching DrawDetails' pane.X + 14
            // text origin; segment rows lose another 28 pixels for the icon indent. For a
            // 330-pixel pane that gives 302 and 274.
            float textWidth = width - 28;
            float segmentWidth = textWidth - 28f;

            if (!string.IsNullOrEmpty(entry.Description))
            {
                // Description rows use the full text width, with no icon and no stripe.
                this.AddWrappedLines(entry.Description, 0.78f, Microsoft.Xna.Framework.Color.LightGray, null, textWidth, false);
            }

            if (entry.Segments != null)
            {
                var index = 0;
                foreach (var (segmentIcon, segmentText, segmentColor) in entry.Segments)
                {
                    // Stripes alternate per segment, not per wrapped row, so all rows of one
                    // segment share its band, and the first segment is striped.
                    this.AddWrappedLines(segmentText, 0.84f, segmentColor ?? Microsoft.Xna.Framework.Color.White, segmentIcon, segmentWidth, index % 2 == 0);
                    index++;
                }
            }

            var minion = entry.Anchor;
            if (minion != null)
            {
                // Minion section: a Style 1 heading with the minion's title, then each keyword,
                // then a closing row. DrawDetails records the heading's rectangle as
                // detailHeaderRect.
                this.AddWrappedLines(StringTable.Bil() + minion.Title, 0.74f, Microsoft.Xna.Framework.Color.Lerp(minion.Color, Microsoft.Xna.Framework.Color.White, 0.35f), null, textWidth, false, 1);
                foreach (var keyword in minion.Keywords)
                {
                    // Each keyword may wrap onto several rows, all at 0.72 scale.
                    this.AddWrappedLines(keyword, 0.72f, Microsoft.Xna.Framework.Color.White * 0.92f, null, textWidth, false);
                }

                // The closing row uses Style 2, which DrawDetails renders like plain text.
                this.AddWrappedLines(StringTable.ajX(), 0.72f, minion.Color * 0.85f, null, textWidth, false, 2);
            }
        }

        private void DrawDetails(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle pane, float time)
        {
            var category = this.categories[this.activeCategory];
            // Falls back to the active category's first card when nothing is selected, and to the
            // empty message when the category has no cards.
            var entry = this.selectedEntry ?? (category.Items.Count > 0 ? category.Items[0] : null);
            var hasElement = entry != null && entry.Kind != ElementType.None;
            var tint = hasElement ? this.ElementTint(entry.Kind) : category.Tint;
            var glow = Microsoft.Xna.Framework.Color.Lerp(this.accent, tint, 0.5f);

            var outer = pane;
            outer.Inflate(4, 4);
            spriteBatch.Draw(this.pixel, outer, glow * (0.18f * this.fade));
            var edge = pane;
            edge.Inflate(2, 2);
            spriteBatch.Draw(this.pixel, edge, glow * (0.75f * this.fade));

            // Shade is the tint at 40 percent brightness; elemental entries blend 42 percent of it
            // into the background, others 10 percent.
            var shade = new Microsoft.Xna.Framework.Color((int)(tint.R * 0.4f), (int)(tint.G * 0.4f), (int)(tint.B * 0.4f));
            spriteBatch.Draw(this.pixel, pane, Microsoft.Xna.Framework.Color.Lerp(this.background, shade, hasElement ? 0.42f : 0.1f) * (0.97f * this.fade));
            if (hasElement)
            {
                // The inner glow spans 45 percent of the pane width and 25 percent of its height.
                PanelRenderer.DrawInnerGlow(spriteBatch, this.pixel, pane, shade, (int)(pane.Width * 0.45f), (int)(pane.Height * 0.25f), 0.75f * this.fade, false);
                // For elemental entries the element theme is also drawn behind the pane's
                // contents.
                GameSession.GetInstance().SelectionController?.Draw(spriteBatch, pane, entry.Kind, (int)entry.Source * 53, 0.6f * this.fade);
            }

            // Faint white wash over the top fifth of the pane.
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(pane.X, pane.Y, pane.Width, pane.Height / 5), Microsoft.Xna.Framework.Color.White * (0.04f * this.fade));

            if (entry == null)
            {
                var emptyText = StringTable.BiM();
                var emptySize = this.font.MeasureString(emptyText) * 0.8f;
                spriteBatch.DrawString(this.font, emptyText, new Microsoft.Xna.Framework.Vector2(pane.Center.X - emptySize.X / 2f, pane.Center.Y - emptySize.Y / 2f),
                    Microsoft.Xna.Framework.Color.LightGray * (0.6f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                // Without an entry only the background and the empty message are drawn, and
                // detailHeaderRect keeps its previous value.
                return;
            }

            // Header: icon, name and element.
            var nameHeight = this.font.LineSpacing * 0.95f;
            var subtitleHeight = this.font.LineSpacing * 0.62f;
            // The header fits the name and subtitle rows plus 14 pixels, but is never less than
            // 54. With a LineSpacing of 30: 28.5 + 18.6 + 2 = 49.1, truncated to 49, plus 14 gives
            // 63.
            var headerHeight = System.Math.Max(54, (int)(nameHeight + subtitleHeight + 2f) + 14);
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(pane.X, pane.Y, pane.Width, headerHeight), tint * (0.12f * this.fade));
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(pane.X, pane.Y + headerHeight - 2, pane.Width, 2), tint * (0.6f * this.fade));

            // A 40-pixel icon centred vertically in the header.
            var iconRect = new Microsoft.Xna.Framework.Rectangle(pane.X + 14, pane.Y + (headerHeight - 40) / 2, 40, 40);
            var iconBorder = iconRect;
            iconBorder.Inflate(1, 1);
            spriteBatch.Draw(this.pixel, iconBorder, tint * (0.7f * this.fade));
            spriteBatch.Draw(this.pixel, iconRect, this.background * this.fade);
            if (entry.Icon != null)
            {
                spriteBatch.Draw(entry.Icon, iconRect, Microsoft.Xna.Framework.Color.White * this.fade);
            }

            // The subtitle is the element name with a suffix for elemental entries, otherwise the
            // Bim() string.
            var subtitle = hasElement ? $"{entry.Kind}{StringTable.BhQ()}" : StringTable.Bim();
            float textX = iconRect.Right + 10;
            // Name and subtitle are centred as one block inside the header.
            var textY = pane.Y + (headerHeight - (nameHeight + 2f + subtitleHeight)) / 2f;
            spriteBatch.DrawString(this.font, entry.Name, new Microsoft.Xna.Framework.Vector2(textX, textY) + Microsoft.Xna.Framework.Vector2.One,
                Microsoft.Xna.Framework.Color.Black * (0.6f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.95f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, entry.Name, new Microsoft.Xna.Framework.Vector2(textX, textY),
                Microsoft.Xna.Framework.Color.Lerp(tint, Microsoft.Xna.Framework.Color.White, 0.45f) * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.95f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, subtitle, new Microsoft.Xna.Framework.Vector2(textX, textY + nameHeight + 2f),
                tint * (0.9f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.62f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Footer: rank badge and unlock status.
            var badge = GetRankBadge(entry);
            // Same unlock rule as the card badge.
            var unlocked = entry.Rank == 0 || GameSession.GetInstance().LocalPlayer.Gold >= entry.Rank;
            var badgeHeight = this.font.LineSpacing * 0.85f + 8f;
            // The footer is the badge height plus 16 pixels; body rows must end 6 pixels above it.
            var footerHeight = (int)badgeHeight + 16;
            var footerY = pane.Bottom - footerHeight;
            spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(pane.X + 4, footerY, pane.Width - 8, 1), tint * (0.4f * this.fade));

            var badgeSize = this.font.MeasureString(badge) * 0.85f;
            // The badge sits 14 pixels from the left and 8 below the footer line, as wide as its
            // text plus 16.
            var badgeRect = new Microsoft.Xna.Framework.Rectangle(pane.X + 14, footerY + 8, (int)badgeSize.X + 16, (int)badgeHeight);
            var badgeBorder = badgeRect;
            badgeBorder.Inflate(1, 1);
            var badgeFill = entry.Rank == 0 ? Microsoft.Xna.Framework.Color.DarkGreen : (unlocked ? Microsoft.Xna.Framework.Color.DarkGoldenrod : new Microsoft.Xna.Framework.Color(120, 30, 25));
            spriteBatch.Draw(this.pixel, badgeBorder, badgeFill * (0.55f * this.fade));
            spriteBatch.Draw(this.pixel, badgeRect, badgeFill * (0.3f * this.fade));
            var badgeText = entry.Rank == 0 ? Microsoft.Xna.Framework.Color.LightGreen : (unlocked ? Microsoft.Xna.Framework.Color.Gold : Microsoft.Xna.Framework.Color.Salmon);
            spriteBatch.DrawString(this.font, badge, new Microsoft.Xna.Framework.Vector2(badgeRect.X + 8, badgeRect.Y + (badgeRect.Height - this.font.LineSpacing * 0.85f) / 2f),
                badgeText * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.85f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Locked entries show how far Gold is below the rank: rank 5000 with 3200 Gold shows
            // 1800 between the aYU() and Bin() strings.
            var status = unlocked
                ? StringTable.BiN()
                : StringTable.aYU() + (entry.Rank - GameSession.GetInstance().LocalPlayer.Gold).ToString(StringTable.DO()) + StringTable.Bin();
            var statusSize = this.font.MeasureString(status) * 0.62f;
            // The status text is right-aligned 14 pixels from the pane edge and vertically centred
            // on the badge.
            spriteBatch.DrawString(this.font, status, new Microsoft.Xna.Framework.Vector2(pane.Right - 14 - statusSize.X, badgeRect.Center.Y - statusSize.Y / 2f),
                (unlocked ? Microsoft.Xna.Framework.Color.LightGray * 0.7f : Microsoft.Xna.Framework.Color.Salmon * 0.95f) * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.62f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);

            // Body: wrapped description, stats and minion notes between header and footer.
            this.detailHeaderRect = Microsoft.Xna.Framework.Rectangle.Empty;
            // detailHeaderRect was reset just above, so it stays Empty unless a heading is
            // actually drawn this frame.
            this.BuildDetailLines(entry, pane.Width);
            float lineY = pane.Y + headerHeight + 8;
            float bottom = footerY - 6;
            for (var index = 0; index < this.detailLines.Count; index++)
            {
                var line = this.detailLines[index];
                // Rows take LineSpacing times their scale plus 4 pixels, and headings plus 10.
                float lineHeight = this.font.LineSpacing * line.Scale + (line.Style == 1 ? 10 : 4);
                // The first row that would cross bottom is replaced by the hs() marker and drawing
                // stops, so later rows, including any minion heading, are not shown.
                if (lineY + lineHeight > bottom)
                {
                    spriteBatch.DrawString(this.font, StringTable.hs(), new Microsoft.Xna.Framework.Vector2(pane.X + 14, bottom - this.font.LineSpacing * 0.7f),
                        Microsoft.Xna.Framework.Color.LightGray * (0.7f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.7f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    return;
                }

                if (line.Style == 1)
                {
                    // Headings move down 4 pixels and get a tinted band starting 2 pixels above
                    // the text, with a brighter bottom line.
                    lineY += 4f;
                    var heading = new Microsoft.Xna.Framework.Rectangle(pane.X + 4, (int)lineY - 2, pane.Width - 8, (int)(this.font.LineSpacing * line.Scale) + 6);
                    spriteBatch.Draw(this.pixel, heading, line.Color * (0.16f * this.fade));
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(heading.X, heading.Bottom - 1, heading.Width, 1), line.Color * (0.55f * this.fade));
                    this.detailHeaderRect = heading;
                }
                else if (line.Striped)
                {
                    // Striped rows get a dark band the full row height, 4 pixels in from each side
                    // of the pane.
                    spriteBatch.Draw(this.pixel, new Microsoft.Xna.Framework.Rectangle(pane.X + 4, (int)lineY - 1, pane.Width - 8, (int)lineHeight), Microsoft.Xna.Framework.Color.Black * (0.25f * this.fade));
                }

                float lineX = pane.X + 14;
                if (line.Icon != null)
                {
                    // Row icons are fixed at 20 by 20 pixels at the row's top-left.
                    spriteBatch.Draw(line.Icon, new Microsoft.Xna.Framework.Rectangle((int)lineX, (int)lineY, 20, 20), Microsoft.Xna.Framework.Color.White * this.fade);
                }

                // Icon rows and striped Style 0 rows share a 28-pixel indent so their text lines
                // up past the 20-pixel icon; this matches segmentWidth in BuildDetailLines.
                if (line.Icon != null || (line.Style == 0 && line.Striped))
                {
                    lineX += 28f;
                }

                spriteBatch.DrawString(this.font, line.Text, new Microsoft.Xna.Framework.Vector2(lineX, lineY) + Microsoft.Xna.Framework.Vector2.One,
                    Microsoft.Xna.Framework.Color.Black * (0.5f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, line.Scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, line.Text, new Microsoft.Xna.Framework.Vector2(lineX, lineY),
                    line.Color * this.fade, 0f, Microsoft.Xna.Framework.Vector2.Zero, line.Scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                lineY += lineHeight;
            }
        }

        // Hint line along the bottom of the frame.
        private void DrawFooter(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, float time)
        {
            // Rebuilt only when the category count changes; the count sits between the BiO() and
            // Bio() strings.
            if (this.footerText == null || this.footerCount != this.categories.Count)
            {
                this.footerText = StringTable.BiO() + this.categories.Count + StringTable.Bio();
                this.footerCount = this.categories.Count;
            }

            var text = this.footerText;
            const float scale = 0.7f;
            var size = this.font.MeasureString(text) * scale;
            // Centred 28 pixels above the frame bottom, inside the 40-pixel strip LayoutColumns
            // leaves below the columns.
            var position = new Microsoft.Xna.Framework.Vector2(bounds.X + (bounds.Width - size.X) / 2f, bounds.Bottom - 28);
            // Raised panel behind the hint at 85 percent of the modal fade.
            PanelRenderer.DrawRaisedPanel(spriteBatch, this.pixel, PanelRenderer.GetGlowBounds(position, size, 0.75f), this.accent, time, this.fade * 0.85f, false, 0.75f);
            spriteBatch.DrawString(this.font, text, position + Microsoft.Xna.Framework.Vector2.One,
                Microsoft.Xna.Framework.Color.Black * (0.7f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, text, position,
                Microsoft.Xna.Framework.Color.Lerp(this.highlight, Microsoft.Xna.Framework.Color.White, 0.3f) * (0.85f * this.fade), 0f, Microsoft.Xna.Framework.Vector2.Zero, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        // Ease-out with a slight overshoot.
        private float EaseOutBack(float t)
        {
            // Cubic ease-out with overshoot constant 1.70158. With u = t - 1 it returns 1 +
            // 2.70158 u cubed + 1.70158 u squared, which is 0 at t = 0 and 1 at t = 1, and peaks
            // at about 1.10 near t = 0.58.
            var overshoot = 1.70158f;
            var factor = overshoot + 1f;
            return 1f + factor * (float)System.Math.Pow(t - 1f, 3) + overshoot * (float)System.Math.Pow(t - 1f, 2);
        }
        #endregion
    }
}
