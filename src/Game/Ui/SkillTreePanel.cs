/*
 * Runs a modal item crafting and selling panel. Open builds static catalog caches once, then fills
 * two columns: composed recipe entries on the left and base entries on the right, both narrowed by
 * the active filter. Each frame, Update and Draw both call Layout, which rebuilds the node, tree
 * and slot rectangles. Update then hit-tests those rectangles to scroll, hover, select, craft
 * through TryCraft or sell through TrySell. Draw paints the frame, the columns, the detail side
 * panel with its recipe tree, parent row, action button and six inventory slots, then the
 * particles, and the tooltip last. Clicks, scrolling and selection change the fields in Update, so
 * the next Layout and Draw show the new state.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using EvvaBex.Interfaces;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using CatalogItem = Gameplay.Ui.Item;
using ItemEntry = Game.ItemCatalog.ItemEntry;
using LocalizedText = Localization.LocalizedText;
using OwnedItem = f.Item;
using StatKind = Game.ItemCatalog.StatKind;

namespace Game.Ui
{
    /// <summary>
    /// Keeps all its state per instance except the catalog lists and tree layouts, which are static
    /// and shared by every instance after the first Open.
    /// </summary>
    internal class SkillTreePanel
    {
        /// <summary>
        /// Column indices shared by columnEntries, columnRects, columnHeaderRects, scrollOffsets,
        /// scrollTargets, contentHeights and NodeSlot.Column. Column 0 lists entries that have
        /// components and column 1 lists entries without them.
        /// </summary>
        private const int TreeColumn = 0;
        private const int BaseColumn = 1;
        /// <summary>
        /// Parent icon side length in pixels for the non-compact detail layout; the compact layout
        /// uses 40 instead.
        /// </summary>
        private const int ParentIconSize = 50;

        // --- Color palette ---
        private static readonly Color BackgroundDark = new Color(10, 9, 20);
        private static readonly Color BackgroundLight = new Color(22, 18, 40);
        private static readonly Color Gold = new Color(255, 215, 0);
        private static readonly Color GoldLight = new Color(255, 240, 170);
        private static readonly Color GoldDark = new Color(120, 90, 10);
        private static readonly Color TextSoft = new Color(214, 206, 240);
        private static readonly Color TextBright = new Color(240, 236, 252);
        private static readonly Color TextMuted = new Color(150, 142, 182);
        private static readonly Color PanelFill = new Color(18, 22, 44);
        /// <summary>
        /// Success marks owned entries, discounts, stat lines and affordable sales; Danger marks
        /// unaffordable tooltip prices and the hovered close button.
        /// </summary>
        private static readonly Color Success = new Color(120, 235, 150);
        private static readonly Color Danger = new Color(255, 120, 108);

        /// <summary>
        /// Each tuple tells RebuildColumns what to keep. A null Kind with ClassOnly false keeps
        /// every entry the hero may use. ClassOnly keeps only entries that have a RequiredClass. A
        /// Kind keeps composed entries whose component tree contains that kind anywhere, and base
        /// entries whose own Kind matches.
        /// </summary>
        private static readonly (string Label, StatKind? Kind, bool ClassOnly)[] Filters = {
            (LocalizedText.Bhc(), null, false),
            (LocalizedText.BhD(), null, true),
            (LocalizedText.agq(), StatKind.Power, false),
            (LocalizedText.agS(), StatKind.Precision, false),
            (LocalizedText.DP(), StatKind.Resilience, false),
            (LocalizedText.agR(), StatKind.Health, false),
            (LocalizedText.agr(), StatKind.Haste, false),
            (LocalizedText.ags(), StatKind.Fortune, false)
        };

        /// <summary>
        /// Built once at type initialization from two localized pieces joined around the literal
        /// 80. It is shown above the action button while an owned item is selected.
        /// </summary>
        private static readonly string SellHint = LocalizedText.Bhd() + 80 + LocalizedText.BhE();

        /// <summary>
        /// composedEntries and baseEntries stay null until the first EnsureCatalog call, so a null
        /// composedEntries means the caches are not built yet.
        /// </summary>
        private static List<ItemEntry> composedEntries;
        private static List<ItemEntry> baseEntries;
        /// <summary>
        /// Indexed by ItemEntry.Index. Only entries with components get a layout, so base entries
        /// leave their slot null.
        /// </summary>
        private static TreeLayoutInfo[] treeLayouts;

        /// <summary>
        /// time drives every looping animation. openTime drives the panel fade-in. revealTime
        /// drives the staggered node fade-in and is reset whenever the columns are rebuilt.
        /// </summary>
        private bool isOpen;
        private float time;
        private float openTime;
        private float revealTime;
        /// <summary>
        /// Set by Open so that a mouse press still held when the panel opens is ignored until both
        /// buttons have been released.
        /// </summary>
        private bool waitForRelease;
        /// <summary>
        /// Mouse state from the previous Update, used to detect press edges and the scroll wheel
        /// delta.
        /// </summary>
        private MouseState previousMouse;
        private int filterIndex;
        /// <summary>
        /// selectedEntry is the catalog entry shown in the detail panel. hoveredEntry is refreshed
        /// every Update.
        /// </summary>
        private ItemEntry selectedEntry;
        private ItemEntry hoveredEntry;
        /// <summary>
        /// A non-null selectedItem switches the action button from crafting to selling. Any
        /// selection made from the lists clears it.
        /// </summary>
        private OwnedItem selectedItem;
        /// <summary>
        /// Set to 1 when a craft fails and reduced by 2.5 per second, so the action button shakes
        /// for 0.4 seconds.
        /// </summary>
        private float denyShake;
        /// <summary>
        /// Created lazily by the first BeginClip call and reused after that.
        /// </summary>
        private RasterizerState scissorState;
        private SpriteFont font;
        /// <summary>
        /// Multiplies every text scale. It is 2 while the main font is in use and 1 while AltFont
        /// is in use, so layouts keep a similar size with either font.
        /// </summary>
        private float fontScale = 1f;
        /// <summary>
        /// These rectangles are rewritten by every Layout call. Hit-testing in Update and painting
        /// in Draw both read them, so they always come from the same frame's layout.
        /// </summary>
        private Rectangle panelRect;
        private Rectangle closeRect;
        private Rectangle listRect;
        private Rectangle detailRect;
        private Rectangle actionRect;
        private Rectangle previewRect;
        private Rectangle treeRect;
        private Rectangle parentRect;
        private Rectangle parentIconRect;
        /// <summary>
        /// Lowest y that trait text may reach. LayoutDetailPanel sets it above the recipe tree and
        /// the parent row.
        /// </summary>
        private int detailTextBottom;
        private int filterTop;
        private int filterHeight;
        /// <summary>
        /// Values computed by LayoutDetailPanel for DrawDetail: the compact flag, the number of
        /// title lines, and the top of the stats block, trait name and trait text.
        /// </summary>
        private bool compactDetail;
        private int titleLineCount;
        private int statsTop;
        private int traitTop;
        private int traitTextTop;

        /// <summary>
        /// Per-catalog-index animation levels. hoverAmount eases toward 1 for the hovered entry and
        /// 0 for all others; flashAmount is set after a craft and decays to 0.
        /// </summary>
        private readonly float[] hoverAmount = new float[ItemCatalog.Catalog.Length];
        private readonly float[] flashAmount = new float[ItemCatalog.Catalog.Length];
        /// <summary>
        /// Two filtered entry lists, one per column, refilled by RebuildColumns.
        /// </summary>
        private readonly List<ItemEntry>[] columnEntries = { new(), new() };
        private readonly List<Particle> particles = new();
        private readonly List<OwnedItem> consumedItems = new();
        private readonly List<TooltipLine> tooltipLines = new();
        /// <summary>
        /// Cached word wraps keyed by text, width and scale times 1000. The returned lists are
        /// shared with callers and must not be changed.
        /// </summary>
        private readonly Dictionary<(string, int, int), List<string>> wrapCache = new();
        private readonly Dictionary<int, string> costTextCache = new();
        private readonly Random random = new();
        private readonly Rectangle[] filterRects = new Rectangle[Filters.Length];
        /// <summary>
        /// Six inventory slot rectangles. The slot caption prints the same count of 6.
        /// </summary>
        private readonly Rectangle[] slotRects = new Rectangle[6];
        private readonly Rectangle[] columnRects = new Rectangle[2];
        private readonly Rectangle[] columnHeaderRects = new Rectangle[2];
        /// <summary>
        /// Per-column scroll state. Targets move at once on wheel input, offsets ease toward the
        /// targets, and contentHeights bound how far a column can scroll.
        /// </summary>
        private readonly float[] scrollOffsets = new float[2];
        private readonly float[] scrollTargets = new float[2];
        private readonly float[] contentHeights = new float[2];
        /// <summary>
        /// Screen-space rectangles for list nodes and tier section headers. Layout rebuilds them
        /// every frame and they already include the scroll offset.
        /// </summary>
        private readonly List<NodeSlot> nodeSlots = new();
        private readonly List<(int Column, int Y, string Label, Color Color)> sectionHeaders = new();
        /// <summary>
        /// One slot per recipe tree node, in the same order as TreeLayoutInfo.Nodes, so ParentIndex
        /// values index this list directly.
        /// </summary>
        private readonly List<ConnectorSlot> treeSlots = new();
        /// <summary>
        /// Shortened stat descriptions keyed by entry index and available width.
        /// </summary>
        private readonly Dictionary<(int, int), string> statSummaryCache = new();

        /// <summary>
        /// For a ClassOnly filter, shows the hero's class name in place of the fixed label when at
        /// least one catalog entry requires that class. Draw calls this for every filter each
        /// frame, so the catalog scan runs each frame for the class filter.
        /// </summary>
        private static string GetFilterLabel(int index)
        {
            if (!Filters[index].ClassOnly) return Filters[index].Label;
            Hero hero = MainGame.Instance()?.GetScreen();
            if (hero == null) return Filters[index].Label;
            foreach (ItemEntry entry in ItemCatalog.Catalog)
            {
                if (entry.RequiredClass == hero.Class()) return ItemCatalog.ClassName(hero.Class());
            }
            return Filters[index].Label;
        }

        /// <summary>
        /// Counts the leaf entries under an entry, where an entry with no components counts as one.
        /// For example, a recipe made of one base item and one sub-recipe of two base items has 3
        /// leaves.
        /// </summary>
        private static int CountLeaves(ItemEntry entry)
        {
            if (!entry.HasComponents()) return 1;
            int count = 0;
            foreach (ItemEntry component in entry.Components) count += CountLeaves(component);
            return count;
        }

        /// <summary>
        /// Lays out one recipe subtree in normalized horizontal space. Leaves take evenly spaced
        /// slots at (leafIndex + 0.5) / leafTotal, and every inner node is centered on the mean X
        /// of its children. Nodes are appended in pre-order, so each node's index is known before
        /// its children record it as ParentIndex.
        /// </summary>
        private static float LayoutNode(TreeLayoutInfo layout, ItemEntry entry, int parentIndex, int depth, int leafTotal, ref int leafIndex)
        {
            int index = layout.Nodes.Count;
            var node = new NodeLayoutEntry { Entry = entry, Depth = depth, ParentIndex = parentIndex };
            layout.Nodes.Add(node);
            // Depth ends up as the number of levels, so a root with only leaf children gives 2.
            layout.Depth = Math.Max(layout.Depth, depth + 1);
            // Width is this subtree's share of the leaves. It later bounds how wide a tree label
            // may be.
            node.Width = (float)CountLeaves(entry) / (float)leafTotal;
            if (!entry.HasComponents())
            {
                node.X = ((float)leafIndex + 0.5f) / (float)leafTotal;
                leafIndex++;
                return node.X;
            }
            float sum = 0f;
            int count = 0;
            // Two passes place children that have components first and leaves second. For a root
            // with a leaf L and a sub-recipe C of two leaves: C's leaves get X 1/6 and 3/6, C gets
            // 1/3, L gets 5/6, and the root gets the mean (1/3 + 5/6) / 2 = 7/12.
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (ItemEntry component in entry.Components)
                {
                    if (component.HasComponents() != (pass == 0)) continue;
                    sum += LayoutNode(layout, component, index, depth + 1, leafTotal, ref leafIndex);
                    count++;
                }
            }
            // Falls back to the center when no child was laid out.
            node.X = (count > 0) ? (sum / (float)count) : 0.5f;
            return node.X;
        }

        /// <summary>
        /// Builds the static lists and tree layouts on the first call; later calls return at once.
        /// Open and RebuildColumns both call it before they touch the lists.
        /// </summary>
        private static void EnsureCatalog()
        {
            if (composedEntries != null) return;
            composedEntries = new List<ItemEntry>();
            baseEntries = new List<ItemEntry>();
            treeLayouts = new TreeLayoutInfo[ItemCatalog.Catalog.Length];
            foreach (ItemEntry entry in ItemCatalog.Catalog)
            {
                if (!entry.HasComponents()) { baseEntries.Add(entry); continue; }
                composedEntries.Add(entry);
                TreeLayoutInfo layout = new TreeLayoutInfo { Root = entry };
                int leafIndex = 0;
                LayoutNode(layout, entry, -1, 0, CountLeaves(entry), ref leafIndex);
                treeLayouts[entry.Index] = layout;
            }
            // Composed entries are sorted by Tier, highest first, then class-restricted entries
            // before shared ones, then by Index. LayoutColumn depends on equal tiers being next to
            // each other when it adds section headers.
            composedEntries.Sort((x, y) =>
            {
                if (x.Tier == y.Tier)
                {
                    if (x.RequiredClass.HasValue == y.RequiredClass.HasValue) return x.Index.CompareTo(y.Index);
                    return x.RequiredClass.HasValue ? -1 : 1;
                }
                return y.Tier.CompareTo(x.Tier);
            });
            // Base entries have no tier grouping: class-restricted entries come first, then the
            // rest, each by Index.
            baseEntries.Sort((x, y) =>
            {
                if (x.RequiredClass.HasValue == y.RequiredClass.HasValue) return x.Index.CompareTo(y.Index);
                return x.RequiredClass.HasValue ? -1 : 1;
            });
        }

        public bool IsOpen => isOpen;

        /// <summary>
        /// Resets animation timers and particles and keeps selectedEntry. The current mouse state
        /// becomes previousMouse, so the first Update sees a zero wheel delta.
        /// </summary>
        public void Open()
        {
            EnsureCatalog();
            isOpen = true;
            time = 0f;
            openTime = 0f;
            revealTime = 0f;
            waitForRelease = true;
            denyShake = 0f;
            selectedItem = null;
            particles.Clear();
            previousMouse = MouseInput.A();
            RebuildColumns();
            SoundPlayer.A(MainGame.Instance().Hud.H(), 0.8f, null, null, 5000f);
        }

        /// <summary>
        /// Keeps selectedEntry, so reopening shows the same entry as long as RebuildColumns still
        /// allows it.
        /// </summary>
        public void Close()
        {
            isOpen = false;
            selectedItem = null;
            hoveredEntry = null;
        }

        /// <summary>
        /// Searches the entry and its component tree depth-first and stops at the first match.
        /// </summary>
        private static bool ContainsKind(ItemEntry entry, StatKind kind)
        {
            if (entry.Kind == kind) return true;
            foreach (ItemEntry component in entry.Components)
                if (ContainsKind(component, kind)) return true;
            return false;
        }

        /// <summary>
        /// Refills both columns for the current filter and hero class. When no hero is available,
        /// heroClass is null and every class-restricted entry is skipped.
        /// </summary>
        private void RebuildColumns()
        {
            EnsureCatalog();
            columnEntries[TreeColumn].Clear();
            columnEntries[BaseColumn].Clear();
            var kind = Filters[filterIndex].Kind;
            bool classOnly = Filters[filterIndex].ClassOnly;
            HeroClass? heroClass = MainGame.Instance()?.GetScreen()?.Class();
            // Drops a selection that requires a class other than the hero's, so the detail panel
            // cannot show an entry this hero cannot use.
            if (selectedEntry != null && selectedEntry.RequiredClass.HasValue && selectedEntry.RequiredClass != heroClass) selectedEntry = null;
            foreach (ItemEntry entry in composedEntries)
            {
                if (entry.RequiredClass.HasValue && entry.RequiredClass != heroClass) continue;
                // A ClassOnly filter ignores Kind completely and keeps only class-restricted
                // entries.
                if (classOnly) { if (entry.RequiredClass.HasValue) columnEntries[TreeColumn].Add(entry); }
                else if (!kind.HasValue || ContainsKind(entry, kind.Value)) columnEntries[TreeColumn].Add(entry);
            }
            foreach (ItemEntry entry in baseEntries)
            {
                if (entry.RequiredClass.HasValue && entry.RequiredClass != heroClass) continue;
                if (classOnly) { if (entry.RequiredClass.HasValue) columnEntries[BaseColumn].Add(entry); }
                else if (!kind.HasValue || entry.Kind == kind.Value) columnEntries[BaseColumn].Add(entry);
            }
            // A new filter starts both columns at the top and replays the reveal animation.
            scrollOffsets[0] = scrollOffsets[1] = scrollTargets[0] = scrollTargets[1] = 0f;
            revealTime = 0f;
            // Selects by default the first tree entry, or the first base entry when the tree
            // column is empty, or nothing when both are empty.
            if (selectedEntry == null)
                selectedEntry = columnEntries[TreeColumn].Count > 0 ? columnEntries[TreeColumn][0] : (columnEntries[BaseColumn].Count > 0 ? columnEntries[BaseColumn][0] : null);
        }

        private float Scale(float scale) => scale * fontScale;
        /// <summary>
        /// Rounds up so that stacked lines never overlap.
        /// </summary>
        private int LineHeight(float scale) => (int)MathF.Ceiling(font.LineSpacing * Scale(scale));
        private Vector2 Measure(string text, float scale) => font.MeasureString(text) * Scale(scale);

        /// <summary>
        /// Formats a price once per value. The whole cache is emptied when it grows past 600
        /// entries instead of evicting single entries.
        /// </summary>
        private string CostText(int value)
        {
            if (costTextCache.TryGetValue(value, out string cached)) return cached;
            if (costTextCache.Count > 600) costTextCache.Clear();
            return costTextCache[value] = value.ToString(LocalizedText.DN()) + LocalizedText.Ky();
        }

        /// <summary>
        /// Snaps the position to whole pixels so text stays sharp. The shadow is offset by (1, 2)
        /// and its opacity follows the text color's alpha, so fading text fades its shadow too.
        /// </summary>
        private void DrawText(SpriteBatch spriteBatch, string text, Vector2 position, float scale, Color color, bool shadow = true)
        {
            position = new Vector2((int)position.X, (int)position.Y);
            if (shadow) spriteBatch.DrawString(font, text, position + new Vector2(1f, 2f), Color.Black * (0.75f * (color.A / 255f)), 0f, Vector2.Zero, Scale(scale), SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, Scale(scale), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Shrinks the scale in proportion to the overflow. For example, text 300 pixels wide with
        /// maxWidth 240 is drawn at 0.8 of the requested scale.
        /// </summary>
        private void DrawTextFit(SpriteBatch spriteBatch, string text, Vector2 position, int maxWidth, float scale, Color color)
        {
            if (string.IsNullOrEmpty(text) || maxWidth <= 0) return;
            float width = Measure(text, scale).X;
            if (width > maxWidth) scale *= maxWidth / width;
            DrawText(spriteBatch, text, position, scale, color);
        }

        private void DrawTextCentered(SpriteBatch spriteBatch, string text, Rectangle bounds, float scale, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            Vector2 size = Measure(text, scale);
            // Keeps a 4-pixel margin on each side and measures again after shrinking, so centering
            // uses the final size.
            if (size.X > bounds.Width - 8 && size.X > 0f) { scale *= (bounds.Width - 8) / size.X; size = Measure(text, scale); }
            DrawText(spriteBatch, text, new Vector2(bounds.Center.X - size.X / 2f, bounds.Center.Y - size.Y / 2f), scale, color);
        }

        /// <summary>
        /// Greedy word wrap on single spaces. A word wider than maxWidth stays alone on its line
        /// and is not broken. A null text is cached under the key LocalizedText.t() and gives an
        /// empty list.
        /// </summary>
        private List<string> Wrap(string text, int maxWidth, float scale)
        {
            var key = (text ?? LocalizedText.t(), maxWidth, (int)(scale * 1000f));
            if (wrapCache.TryGetValue(key, out var cached)) return cached;
            // Empties the whole cache once it passes 400 entries so that it stays bounded.
            if (wrapCache.Count > 400) wrapCache.Clear();
            var lines = new List<string>();
            if (!string.IsNullOrEmpty(text))
            {
                var current = LocalizedText.t();
                foreach (string word in text.Split(' '))
                {
                    var candidate = current.Length == 0 ? word : current + LocalizedText.DK() + word;
                    if (current.Length > 0 && Measure(candidate, scale).X > maxWidth) { lines.Add(current); current = word; } else current = candidate;
                }
                if (current.Length > 0) lines.Add(current);
            }
            wrapCache[key] = lines;
            return lines;
        }

        /// <summary>
        /// Chooses AltFont when it is present. Measurements depend on fontScale, so both
        /// measurement caches are cleared when the scale changes.
        /// </summary>
        private void UpdateFont()
        {
            MainGame game = MainGame.Instance();
            font = game.AltFont ?? game.Font;
            float scale = font == game.Font ? 2f : 1f;
            if (scale != fontScale) { fontScale = scale; wrapCache.Clear(); statSummaryCache.Clear(); }
        }

        /// <summary>
        /// The order of steps matters. Timers advance first, then the panel closes itself if the
        /// game state no longer allows it, then Layout runs so hit-testing uses this frame's
        /// rectangles, then scrolling, hover, particles, and last the click handling.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!isOpen) return;
            MainGame game = MainGame.Instance();
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            time += elapsed; openTime += elapsed; revealTime += elapsed;
            if (denyShake > 0f) denyShake = Math.Max(0f, denyShake - elapsed * 2.5f);
            // Closes when IsEndlessMode is false or ValidatePlacement fails, so the panel cannot
            // stay open outside the state it was opened in.
            if (!game.IsEndlessMode() || !game.ValidatePlacement(out _)) { Close(); return; }
            UpdateFont();
            if (font == null) return;
            Layout();
            MouseState mouse = MouseInput.A();
            Point position = mouse.Position;
            int wheel = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
            for (int column = 0; column < 2; column++)
            {
                // One standard wheel notch of 120 units scrolls 150 pixels. The delta is
                // subtracted, so rolling the wheel away from the user moves toward the top.
                if (wheel != 0 && columnRects[column].Contains(position)) scrollTargets[column] -= (float)wheel / 120f * 150f;
                float maxScroll = Math.Max(0f, contentHeights[column] - columnRects[column].Height);
                scrollTargets[column] = MathHelper.Clamp(scrollTargets[column], 0f, maxScroll);
                // Exponential smoothing that does not depend on frame rate. At 60 frames per
                // second the factor is 1 - e^(-16/60), about 0.234 of the remaining distance per
                // frame.
                scrollOffsets[column] += (scrollTargets[column] - scrollOffsets[column]) * (1f - MathF.Exp(-elapsed * 16f));
                // Snaps the last half pixel so the offset settles exactly on the target.
                if (Math.Abs(scrollTargets[column] - scrollOffsets[column]) < 0.5f) scrollOffsets[column] = scrollTargets[column];
            }
            hoveredEntry = EntryAt(position, true);
            for (int i = 0; i < hoverAmount.Length; i++)
            {
                float target = (hoveredEntry != null && hoveredEntry.Index == i) ? 1f : 0f;
                // The same smoothing as scrolling, at rate 14.
                hoverAmount[i] += (target - hoverAmount[i]) * (1f - MathF.Exp(-elapsed * 14f));
                // A flash of 1 fades out over 0.625 seconds.
                if (flashAmount[i] > 0f) flashAmount[i] = Math.Max(0f, flashAmount[i] - elapsed * 1.6f);
            }
            UpdateParticles(elapsed);
            // previousMouse is still updated while waiting, so the first press after the release
            // is seen as a new edge.
            if (waitForRelease)
            {
                if (mouse.LeftButton == ButtonState.Released && mouse.RightButton == ButtonState.Released) waitForRelease = false;
                previousMouse = mouse;
                return;
            }
            bool leftClick = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            bool rightClick = mouse.RightButton == ButtonState.Pressed && previousMouse.RightButton == ButtonState.Released;
            previousMouse = mouse;
            // A right click crafts the entry under the pointer. It also selects that entry unless
            // the click is inside the recipe tree, so the shown recipe stays in view while one of
            // its components is crafted. Inventory slots are excluded from this hit test.
            if (rightClick)
            {
                ItemEntry clicked = EntryAt(position, false);
                if (clicked != null) { if (!IsInRecipeTree(position)) { selectedEntry = clicked; selectedItem = null; } TryCraftEntry(clicked); }
                return;
            }
            if (!leftClick) return;
            // Left clicks are checked in priority order: close button, filters, inventory slots,
            // action button, then entries.
            if (closeRect.Contains(position)) { Close(); return; }
            for (int i = 0; i < Filters.Length; i++)
            {
                if (!filterRects[i].Contains(position)) continue;
                if (filterIndex != i)
                {
                    filterIndex = i;
                    RebuildColumns();
                    SoundPlayer.A(game.Hud.O(), 0.8f, null, null, 5000f);
                }
                return;
            }
            Hero hero = game.GetScreen();
            if (hero != null)
            {
                for (int i = 0; i < slotRects.Length; i++)
                {
                    if (!slotRects[i].Contains(position)) continue;
                    // Clicking an empty slot clears selectedItem, which switches the action button
                    // back to crafting.
                    selectedItem = (i < hero.Allies.Count) ? hero.Allies[i] : null;
                    if (selectedItem != null)
                    {
                        ItemEntry entry = ItemCatalog.FindEntry((CatalogItem)selectedItem);
                        if (entry != null) selectedEntry = entry;
                        SoundPlayer.A(game.Hud.n(), 0.8f, null, null, 5000f);
                    }
                    return;
                }
            }
            // The action button sells when an owned item is selected, otherwise it crafts the
            // selected entry.
            if (actionRect.Contains(position))
            {
                if (selectedItem != null)
                {
                    if (game.TrySell(selectedItem)) { selectedItem = null; SpawnBurst(actionRect.Center.ToVector2(), Gold, 18); SoundPlayer.A(game.Hud.H(), 0.9f, null, null, 5000f); }
                }
                else if (selectedEntry != null) TryCraftEntry(selectedEntry);
                return;
            }
            ItemEntry picked = EntryAt(position, false);
            if (picked != null) { selectedEntry = picked; selectedItem = null; SoundPlayer.A(game.Hud.n(), 0.8f, null, null, 5000f); }
        }

        private bool IsInRecipeTree(Point point) => !treeRect.IsEmpty && treeRect.Contains(point);

        /// <summary>
        /// Hit-tests in this order: list columns, recipe tree icons, parent icon, inventory slots.
        /// A point inside a column returns that column's node or null and never falls through, so
        /// nodes scrolled out of view cannot be hit through the tree or the slots.
        /// </summary>
        private ItemEntry EntryAt(Point point, bool includeSlots = true)
        {
            for (int column = 0; column < 2; column++)
            {
                if (!columnRects[column].Contains(point)) continue;
                foreach (NodeSlot slot in nodeSlots)
                {
                    if (slot.Column != column) continue;
                    var bounds = slot.Bounds;
                    if (bounds.Contains(point)) return slot.Entry;
                }
                return null;
            }
            foreach (ConnectorSlot slot in treeSlots)
                if (!slot.IsRoot) { var bounds = slot.Bounds; if (bounds.Contains(point)) return slot.Entry; }
            // The parent icon resolves to the selected entry's Parent rather than to a stored
            // slot.
            if (!parentIconRect.IsEmpty && parentIconRect.Contains(point) && selectedEntry?.Parent != null) return selectedEntry.Parent;
            if (includeSlots)
            {
                Hero hero = MainGame.Instance().GetScreen();
                if (hero != null)
                    for (int i = 0; i < slotRects.Length; i++)
                        if (slotRects[i].Contains(point) && i < hero.Allies.Count) return ItemCatalog.FindEntry((CatalogItem)hero.Allies[i]);
            }
            return null;
        }

        /// <summary>
        /// Finds where an entry is currently drawn, for particle paths. Recipe tree icons are tried
        /// first, then list nodes that still overlap their column's visible area. Returns null when
        /// the entry is not on screen.
        /// </summary>
        private Vector2? FindEntryCenter(ItemEntry entry)
        {
            if (entry == null) return null;
            foreach (ConnectorSlot slot in treeSlots)
                if (!slot.IsRoot && slot.Entry == entry) { var r = slot.Bounds; return r.Center.ToVector2(); }
            foreach (NodeSlot slot in nodeSlots)
                if (slot.Entry == entry && columnRects[slot.Column].Intersects(slot.Bounds)) { var r = slot.IconBounds; return r.Center.ToVector2(); }
            return null;
        }

        private Color GetEntryColor(ItemEntry entry)
        {
            // Tier 4 entries pass CardPainter.A a value that cycles with time and is offset by
            // Index, so such entries animate out of step with each other. Other tiers use their
            // rarity.
            if (entry.Tier != 4) return CardPainter.A(entry.GetRarity());
            return CardPainter.A((time * 0.25f + (float)entry.Index * 0.07f) % 1f, 0.7f, 1f);
        }

        /// <summary>
        /// Gathers the inventory items that the craft would consume before TryCraft runs, so the
        /// list and their screen positions reflect the inventory as it was before crafting. On
        /// failure it only starts the deny shake; on success it flashes the crafted entry and its
        /// components and sends particles from each component to the target.
        /// </summary>
        private void TryCraftEntry(ItemEntry entry)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            consumedItems.Clear();
            // consumedItems is cleared and then passed to SumMissingCost; whatever it holds
            // afterward is mapped to catalog entries below.
            if (hero != null) game.SumMissingCost(entry, hero, consumedItems);
            var components = new List<ItemEntry>();
            foreach (OwnedItem item in consumedItems)
            {
                ItemEntry found = ItemCatalog.FindEntry((CatalogItem)item);
                if (found != null) components.Add(found);
            }
            // The selected entry flies to the preview icon. Another entry flies to its own visible
            // spot, or to the preview when it is not on screen.
            Vector2 target = (entry == selectedEntry ? previewRect.Center.ToVector2() : (FindEntryCenter(entry) ?? previewRect.Center.ToVector2()));
            var starts = new List<Vector2>();
            // Components that are not on screen start their particles from the action button.
            foreach (ItemEntry component in components) starts.Add(FindEntryCenter(component) ?? actionRect.Center.ToVector2());
            if (!game.TryCraft(entry)) { denyShake = 1f; return; }
            SoundPlayer.A(game.Hud.k(), 1f, null, null, 5000f);
            flashAmount[entry.Index] = 1f;
            Color color = GetEntryColor(entry);
            for (int i = 0; i < components.Count; i++)
            {
                ItemEntry component = components[i];
                flashAmount[component.Index] = 0.7f;
                Vector2 start = starts[i];
                // Each component sends 14 homing particles that start up to 14 pixels apart and
                // live 0.35 to 0.65 seconds.
                for (int j = 0; j < 14; j++)
                {
                    particles.Add(new Particle {
                        Homing = true,
                        Start = start + new Vector2(random.Next(-14, 15), random.Next(-14, 15)),
                        Target = target,
                        Position = start,
                        Lifetime = 0.35f + (float)random.NextDouble() * 0.3f,
                        Size = 3 + random.Next(3),
                        Color = Color.Lerp(GetEntryColor(component), Color.White, 0.3f)
                    });
                }
            }
            // Higher-tier results get a bigger burst: 46 particles for tier 3 and above, 26
            // otherwise.
            SpawnBurst(target, color, entry.Tier >= 3 ? 46 : 26);
        }

        /// <summary>
        /// Sends particles in random directions over a full 2π turn, at speeds from 90 to 370
        /// pixels per second, living 0.45 to 0.95 seconds, with sizes 2 to 5.
        /// </summary>
        private void SpawnBurst(Vector2 origin, Color color, int count)
        {
            for (int i = 0; i < count; i++)
            {
                float angle = (float)(random.NextDouble() * 6.2831854820251465);
                float speed = 90f + (float)random.NextDouble() * 280f;
                particles.Add(new Particle {
                    Position = origin,
                    Velocity = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * speed,
                    Lifetime = 0.45f + (float)random.NextDouble() * 0.5f,
                    Size = 2 + random.Next(4),
                    Color = Color.Lerp(color, Color.White, (float)random.NextDouble() * 0.5f)
                });
            }
        }

        /// <summary>
        /// Iterates backwards so RemoveAt does not skip the next particle. Particle is a struct, so
        /// each one is copied, updated and written back; without the write-back the changes would
        /// be lost.
        /// </summary>
        private void UpdateParticles(float elapsed)
        {
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle particle = particles[i];
                particle.Age += elapsed;
                if (particle.Age >= particle.Lifetime) { particles.RemoveAt(i); continue; }
                if (particle.Homing)
                {
                    float progress = particle.Age / particle.Lifetime;
                    // The smoothstep curve 3p² - 2p³ makes homing particles ease in and out.
                    float eased = progress * progress * (3f - 2f * progress);
                    // Each homing particle follows a quadratic Bézier curve whose control point is
                    // 40 pixels above the midpoint, so the path arcs upward.
                    Vector2 control = (particle.Start + particle.Target) * 0.5f + new Vector2(0f, -40f);
                    particle.Position = Vector2.Lerp(Vector2.Lerp(particle.Start, control, eased), Vector2.Lerp(control, particle.Target, eased), eased);
                }
                else
                {
                    // Burst particles slow with exponential drag and fall under a constant 160
                    // pixels per second squared.
                    particle.Velocity *= MathF.Exp(-elapsed * 3.2f);
                    particle.Velocity.Y += 160f * elapsed;
                    particle.Position += particle.Velocity * elapsed;
                }
                particles[i] = particle;
            }
        }

        /// <summary>
        /// Tall enough for a name line and a stat line plus 16 pixels of padding, and never below
        /// 58.
        /// </summary>
        private int NodeHeight => Math.Max(58, LineHeight(0.46f) + LineHeight(0.38f) + 16);

        /// <summary>
        /// Sizes the panel to the screen, capped at 1640 by 940 with 20 and 15 pixel margins. The
        /// detail panel takes 36 percent of the width, clamped to 420 to 600; on a 1920-wide screen
        /// the panel is 1640 and the detail panel is 590. Node and header lists are cleared here
        /// because LayoutColumn only appends to them.
        /// </summary>
        private void Layout()
        {
            MainGame game = MainGame.Instance();
            int screenWidth = game.ScreenWidth, screenHeight = game.ScreenHeight;
            int width = Math.Min(1640, screenWidth - 40), height = Math.Min(940, screenHeight - 30);
            panelRect = new Rectangle((screenWidth - width) / 2, (screenHeight - height) / 2, width, height);
            closeRect = new Rectangle(panelRect.Right - 58, panelRect.Y + 14, 44, 44);
            filterTop = panelRect.Y + 14 + LineHeight(0.9f) + LineHeight(0.44f) + 10;
            filterHeight = LineHeight(0.5f) + 14;
            // Eight filter buttons share the width inside 24-pixel margins with 8-pixel gaps.
            int filterWidth = (panelRect.Width - 48 - (Filters.Length - 1) * 8) / Filters.Length;
            for (int i = 0; i < Filters.Length; i++) filterRects[i] = new Rectangle(panelRect.X + 24 + i * (filterWidth + 8), filterTop, filterWidth, filterHeight);
            int top = filterTop + filterHeight + 14, bottom = panelRect.Bottom - 20;
            int detailWidth = Math.Clamp((int)((float)panelRect.Width * 0.36f), 420, 600);
            detailRect = new Rectangle(panelRect.Right - 24 - detailWidth, top, detailWidth, bottom - top);
            int hintHeight = LineHeight(0.4f) + 8;
            listRect = new Rectangle(panelRect.X + 24, top, detailRect.X - 16 - (panelRect.X + 24), bottom - top - hintHeight);
            int headerHeight = LineHeight(0.5f) + 14;
            // The tree column takes 37 percent of the list width, clamped to 270 to 400, and the
            // base column fills the rest.
            int treeWidth = Math.Clamp((int)((float)listRect.Width * 0.37f), 270, 400);
            int columnTop = listRect.Y + headerHeight, columnHeight = listRect.Height - headerHeight;
            columnHeaderRects[0] = new Rectangle(listRect.X, listRect.Y, treeWidth, headerHeight);
            columnRects[0] = new Rectangle(listRect.X, columnTop, treeWidth, columnHeight);
            int baseX = listRect.X + treeWidth + 14;
            columnHeaderRects[1] = new Rectangle(baseX, listRect.Y, listRect.Right - baseX, headerHeight);
            columnRects[1] = new Rectangle(baseX, columnTop, listRect.Right - baseX, columnHeight);
            nodeSlots.Clear(); sectionHeaders.Clear();
            LayoutColumn(0); LayoutColumn(1);
            LayoutDetail();
        }

        /// <summary>
        /// Places the column's nodes in screen space with the scroll already subtracted and records
        /// the total content height for scroll clamping.
        /// </summary>
        private void LayoutColumn(int column)
        {
            Rectangle area = columnRects[column];
            List<ItemEntry> entries = columnEntries[column];
            int inner = area.Width - 16;
            // The tree column uses one node per row. The base column fits as many 290-pixel cells
            // as it can; for example, inner width 600 gives (608 / 298) = 2 per row, each (600 -
            // 8) / 2 = 296 wide.
            int perRow = column == 0 ? 1 : Math.Max(1, (inner + 8) / 298);
            int cellWidth = (inner - (perRow - 1) * 8) / perRow;
            int cellHeight = NodeHeight;
            int iconSize = cellHeight - 14;
            int headerHeight = LineHeight(0.44f) + 12;
            int scroll = (int)scrollOffsets[column], y = 8, order = 0;
            if (column == 0)
            {
                int start = 0;
                // Walks runs of equal Tier, which the EnsureCatalog sort keeps together, and adds
                // one section header before each run.
                while (start < entries.Count)
                {
                    int tier = entries[start].Tier, end = start;
                    while (end < entries.Count && entries[end].Tier == tier) end++;
                    sectionHeaders.Add((column, area.Y + y - scroll, (tier >= 4 ? LocalizedText.BHI() : LocalizedText.LA()), (tier >= 4 ? CardPainter.A(time * 0.12f % 1f, 0.45f, 1f) : CardPainter.A(rarity.LEGENDARY))));
                    y += headerHeight;
                    PlaceNodes(start, end);
                    y += 6;
                    start = end;
                }
            }
            else PlaceNodes(0, entries.Count);
            // Adds 6 pixels of bottom padding.
            contentHeights[column] = y + 6;

            // Local function that shares y, order and the column metrics with its caller. order
            // keeps counting across sections so the reveal stagger keeps going.
            void PlaceNodes(int from, int to)
            {
                for (int i = from; i < to; i++)
                {
                    int index = i - from;
                    int col = index % perRow;
                    int row = index / perRow;
                    // Each node starts 0.012 seconds after the one before it and fades in over 0.2
                    // seconds.
                    float reveal = MathHelper.Clamp((revealTime - 0.012f * order) * 5f, 0f, 1f);
                    Rectangle bounds = new Rectangle(area.X + 6 + col * (cellWidth + 8), area.Y + y - scroll + row * (cellHeight + 8), cellWidth, cellHeight);
                    nodeSlots.Add(new NodeSlot {
                        Bounds = bounds,
                        Entry = entries[i],
                        Column = column,
                        Reveal = reveal,
                        IconBounds = new Rectangle(bounds.X + 11, bounds.Y + (cellHeight - iconSize) / 2, iconSize, iconSize)
                    });
                    order++;
                }
                // Rounds the row count up; for example, 5 nodes at 2 per row take 3 rows.
                y += (to - from + perRow - 1) / perRow * (cellHeight + 8);
            }
        }

        /// <summary>
        /// Tries the normal layout first. If a recipe tree leaves less than two lines of room for
        /// trait text, it switches to compact. If the room is still negative, it shrinks the tree
        /// by (height + room) / height, clamped to 0.55 to 1; for example, height 200 and room -40
        /// give 0.8. LayoutDetailPanel writes fields, so the last call is the one that counts.
        /// </summary>
        private void LayoutDetail()
        {
            bool hasTree = selectedEntry != null && selectedEntry.HasComponents();
            int room = LayoutDetailPanel(false, 1f);
            if (hasTree && room < LineHeight(0.44f) * 2)
            {
                room = LayoutDetailPanel(true, 1f);
                if (room < 0 && !treeRect.IsEmpty) LayoutDetailPanel(true, MathHelper.Clamp((float)(treeRect.Height + room) / (float)Math.Max(1, treeRect.Height), 0.55f, 1f));
            }
        }

        /// <summary>
        /// Stacks the detail panel from the bottom up: inventory slots, their caption, the action
        /// button, one hint line, then the parent row and the recipe tree, each moving
        /// contentBottom upward. Returns the height left between the trait text top and
        /// contentBottom, which is negative when the parts overlap.
        /// </summary>
        private int LayoutDetailPanel(bool compact, float treeScale)
        {
            compactDetail = compact;
            Rectangle panel = detailRect;
            ItemEntry entry = selectedEntry;
            // For example, a 590-wide panel gives (590 - 68) / 6 = 87, so the normal slot size of
            // 66 is used.
            int slotSize = Math.Min(compact ? 50 : 66, (panel.Width - 28 - 40) / 6);
            int slotTop = panel.Bottom - slotSize - (compact ? 10 : 14);
            for (int i = 0; i < slotRects.Length; i++) slotRects[i] = new Rectangle(panel.X + 14 + i * (slotSize + 8), slotTop, slotSize, slotSize);
            int slotCaptionTop = slotTop - LineHeight(0.42f) - (compact ? 4 : 6);
            // The deny shake moves the button horizontally by up to 6 pixels, scaled by the
            // remaining denyShake.
            int shake = denyShake > 0f ? (int)(MathF.Sin(time * 55f) * 6f * denyShake) : 0;
            int buttonHeight = compact ? 46 : 64, buttonTop = slotCaptionTop - (compact ? 8 : 14) - buttonHeight;
            actionRect = new Rectangle(panel.X + 14 + shake, buttonTop, panel.Width - 28, buttonHeight);
            int contentBottom = buttonTop - (LineHeight(0.4f) + 8) - (compact ? 4 : 8);
            int previewSize = compact ? 64 : 96;
            previewRect = new Rectangle(panel.X + 16, panel.Y + (compact ? 12 : 16), previewSize, previewSize);
            titleLineCount = 1; statsTop = traitTop = traitTextTop = panel.Y + 16;
            if (entry != null)
            {
                int textWidth = panel.Right - 14 - (previewRect.Right + 16);
                float titleScale = compact ? 0.54f : 0.62f;
                // The title may wrap to at most two lines in the normal layout; the compact layout
                // uses one line.
                titleLineCount = compact ? 1 : Math.Min(2, Math.Max(1, Wrap(entry.DisplayName, textWidth, titleScale).Count));
                int headerBottom = panel.Y + (compact ? 10 : 14) + titleLineCount * (LineHeight(titleScale) - 2);
                headerBottom += LineHeight(0.42f) + 4;
                headerBottom += LineHeight(0.5f);
                statsTop = Math.Max(previewRect.Bottom + (compact ? 10 : 18), headerBottom + (compact ? 4 : 10));
                int statCount = ItemCatalog.DescribeStats(entry).Count;
                // More than three stats are laid out in two columns of ceil(count / 2) rows; for
                // example, 5 stats take 3 rows. The compact layout shows a single description line
                // instead.
                int statsHeight = compact ? LineHeight(0.44f) : (statCount + ((statCount > 3) ? 1 : 0)) / ((statCount > 3) ? 2 : 1) * LineHeight(0.48f);
                traitTop = statsTop + statsHeight + (compact ? 11 : 17);
                traitTextTop = traitTop + LineHeight(compact ? 0.48f : 0.54f) + 2;
            }
            treeSlots.Clear();
            treeRect = Rectangle.Empty; parentRect = Rectangle.Empty; parentIconRect = Rectangle.Empty;
            // The parent row sits just above the hint line, and the recipe tree is stacked above
            // it.
            if (entry != null && entry.Parent != null)
            {
                int iconSize = compact ? 40 : ParentIconSize, height = LineHeight(0.4f) + 6 + iconSize;
                parentRect = new Rectangle(panel.X + 16, contentBottom - height, panel.Width - 32, height);
                parentIconRect = new Rectangle(parentRect.X, parentRect.Bottom - iconSize, iconSize, iconSize);
                contentBottom = parentRect.Y - (compact ? 10 : 14);
            }
            if (entry != null && entry.HasComponents() && treeLayouts != null && treeLayouts[entry.Index] != null)
            {
                TreeLayoutInfo layout = treeLayouts[entry.Index];
                // At most two levels under the root get their own rows. Depth 1 nodes use the
                // first row; every other non-root node uses the second row's size and center.
                int levels = Math.Clamp(layout.Depth - 1, 1, 2), headerHeight = LineHeight(0.42f) + 4, labelHeight = LineHeight(0.4f) + 4;
                int firstGap = Math.Max(24, (int)((compact ? 28 : 34) * treeScale)), secondGap = Math.Max(20, (int)((compact ? 22 : 26) * treeScale));
                int firstSize = (int)((compact ? 50 : 62) * treeScale), secondSize = (int)((compact ? 44 : 54) * treeScale);
                int height = headerHeight + firstGap + firstSize + 10 + 4 + labelHeight;
                if (levels == 2) height += secondGap + secondSize + 10 + 4 + labelHeight;
                treeRect = new Rectangle(panel.X + 16, contentBottom - height, panel.Width - 32, height);
                int firstCenter = treeRect.Y + headerHeight + firstGap + firstSize / 2, secondCenter = firstCenter + firstSize / 2 + 10 + 4 + labelHeight + secondGap + secondSize / 2;
                foreach (NodeLayoutEntry node in layout.Nodes)
                {
                    int centerX = treeRect.X + (int)(node.X * (float)treeRect.Width);
                    Rectangle bounds;
                    // The root is drawn as a 10-pixel dot at the top of the tree, and connectors
                    // start from it.
                    if (node.Depth == 0) bounds = new Rectangle(centerX - 5, treeRect.Y + headerHeight, 10, 10);
                    else { int size = node.Depth == 1 ? firstSize : secondSize, centerY = node.Depth == 1 ? firstCenter : secondCenter; bounds = new Rectangle(centerX - size / 2, centerY - size / 2, size, size); }
                    // Label width is the subtree's share of the tree width minus 12, but at least
                    // 70.
                    treeSlots.Add(new ConnectorSlot { Bounds = bounds, Entry = node.Entry, ParentIndex = node.ParentIndex, IsRoot = node.Depth == 0, LabelWidth = Math.Max(70, (int)(node.Width * (float)treeRect.Width) - 12) });
                }
                contentBottom = treeRect.Y - 10;
            }
            detailTextBottom = contentBottom;
            return contentBottom - traitTextTop;
        }

        /// <summary>
        /// Runs Layout again so the painted positions match the current state. Paints in
        /// back-to-front order: dim backdrop, frame, title, filters, columns, detail panel,
        /// particles, and the tooltip last so it covers everything.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            if (!isOpen) return;
            MainGame game = MainGame.Instance();
            if (!game.IsEndlessMode()) return;
            Texture2D pixel = game.pixelTexture2.A();
            UpdateFont();
            if (pixel == null || font == null) return;
            Layout();
            // Fades in over the first 0.25 seconds after Open.
            float fade = Math.Min(1f, openTime * 4f);
            float pulse = (float)(Math.Sin(time * 2.5) * 0.5 + 0.5);
            Point mouse = MouseInput.A().Position;
            Color teamColor = MainGame.GetTeamColor(game.CurrentOwnerSlot());
            spriteBatch.Draw(pixel, new Rectangle(0, 0, game.ScreenWidth, game.ScreenHeight), Color.Black * (0.72f * fade));
            Rectangle panel = panelRect;
            for (int ring = 3; ring >= 1; ring--)
            {
                Rectangle glow = panel;
                glow.Inflate(4 + ring * 5, 4 + ring * 5);
                spriteBatch.Draw(pixel, glow, Color.Lerp(Gold, teamColor, 0.4f) * ((0.05f + 0.02f * pulse) * fade));
            }
            Rectangle border = panel;
            border.Inflate(4, 4);
            spriteBatch.Draw(pixel, border, Gold * (0.9f * fade));
            spriteBatch.Draw(pixel, new Rectangle(border.X, border.Y, border.Width, 1), GoldLight * fade);
            spriteBatch.Draw(pixel, new Rectangle(border.X, border.Bottom - 1, border.Width, 1), GoldDark * fade);
            CardPainter.A(spriteBatch, pixel, panel, Color.Lerp(BackgroundLight, teamColor, 0.16f), BackgroundDark, fade * 0.99f);
            CardPainter.A(spriteBatch, pixel, panel, Color.White * (0.018f * fade), 20);
            CardPainter.A(spriteBatch, pixel, panel, fade);
            Rectangle inner = panel;
            inner.Inflate(-6, -6);
            CardPainter.A(spriteBatch, pixel, inner, 1, GoldLight * (0.22f * fade));
            CardPainter.A(spriteBatch, pixel, panel, 30, 3, GoldLight * fade);
            CardPainter.a(spriteBatch, pixel, inner, Gold * (0.35f * fade), 14);
            CardPainter.A(spriteBatch, pixel, panel, Gold, time, 5, 14, fade * 0.6f);
            string title = MainGame.GetOwnerTag(game.CurrentOwnerSlot()).ToUpperInvariant() + LocalizedText.BHk();
            Vector2 titleSize = Measure(title, 0.9f);
            Vector2 titlePosition = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 12);
            Color titleColor = Color.Lerp(Gold, teamColor, 0.35f);
            DrawText(spriteBatch, title, titlePosition + new Vector2(0f, 2f), 0.9f, Color.Black * (0.6f * fade), false);
            DrawText(spriteBatch, title, titlePosition, 0.9f, titleColor * fade);
            // The underline is 120 pixels wider than the title. An 80-pixel highlight sweeps along
            // it, fading in and out with a sine of its position.
            int lineWidth = (int)titleSize.X + 120;
            int lineX = panel.X + (panel.Width - lineWidth) / 2, lineY = (int)(titlePosition.Y + titleSize.Y) - 2;
            spriteBatch.Draw(pixel, new Rectangle(lineX, lineY, lineWidth, 2), titleColor * (0.45f * fade));
            float sweep = time * 0.35f % 1f;
            spriteBatch.Draw(pixel, new Rectangle(lineX + (int)(sweep * (lineWidth - 80)), lineY - 1, 80, 4), Color.White * (0.55f * fade * MathF.Sin(sweep * MathF.PI)));
            string subtitle = LocalizedText.BHL();
            Vector2 subtitleSize = Measure(subtitle, 0.44f);
            // Shrinks the subtitle to leave 420 pixels of the panel width free for the gold badge
            // and the close button.
            float subtitleScale = subtitleSize.X > (panel.Width - 420) ? 0.44f * (panel.Width - 420) / subtitleSize.X : 0.44f;
            subtitleSize = Measure(subtitle, subtitleScale);
            DrawText(spriteBatch, subtitle, new Vector2(panel.X + (panel.Width - subtitleSize.X) / 2f, titlePosition.Y + titleSize.Y + 2f), subtitleScale, TextSoft * (0.9f * fade));
            DrawGoldBadge(spriteBatch, pixel, new Vector2(panel.X + 24, panel.Y + 16), fade);
            bool closeHovered = closeRect.Contains(mouse);
            spriteBatch.Draw(pixel, closeRect, (closeHovered ? Color.Lerp(PanelFill, Danger, 0.35f) : PanelFill) * (0.95f * fade));
            CardPainter.A(spriteBatch, pixel, closeRect, 2, (closeHovered ? Danger : TextMuted) * fade);
            DrawTextCentered(spriteBatch, LocalizedText.Bdl(), closeRect, 0.6f, (closeHovered ? Color.White : TextSoft) * fade);
            for (int i = 0; i < Filters.Length; i++)
            {
                Rectangle bounds = filterRects[i];
                bool active = i == filterIndex, hovered = bounds.Contains(mouse);
                spriteBatch.Draw(pixel, bounds, (active ? Color.Lerp(PanelFill, Gold, 0.3f) : (hovered ? Color.Lerp(PanelFill, Gold, 0.12f) : PanelFill)) * (0.96f * fade));
                CardPainter.A(spriteBatch, pixel, bounds, active ? 2 : 1, (active ? Gold : (hovered ? GoldLight : TextMuted)) * fade);
                if (active) { spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 4, bounds.Width, 4), Gold * fade); CardPainter.A(spriteBatch, pixel, bounds, time, fade * 0.5f); }
                DrawTextCentered(spriteBatch, GetFilterLabel(i), bounds, 0.5f, (active ? Color.White : (hovered ? GoldLight : TextSoft)) * fade);
            }
            DrawColumn(spriteBatch, pixel, 0, LocalizedText.BHl(), mouse, fade);
            DrawColumn(spriteBatch, pixel, 1, LocalizedText.BHM(), mouse, fade);
            string hint = LocalizedText.BHm();
            Vector2 hintSize = Measure(hint, 0.4f);
            float hintScale = hintSize.X > listRect.Width ? 0.4f * listRect.Width / hintSize.X : 0.4f;
            hintSize = Measure(hint, hintScale);
            DrawText(spriteBatch, hint, new Vector2(listRect.X + (listRect.Width - hintSize.X) / 2f, listRect.Bottom + 6), hintScale, TextMuted * fade);
            DrawDetail(spriteBatch, pixel, mouse, fade);
            foreach (Particle particle in particles)
            {
                float life = 1f - particle.Age / particle.Lifetime;
                // Burst particles shrink as they age; homing particles keep their size.
                int size = Math.Max(1, (int)((float)particle.Size * (particle.Homing ? 1f : life)));
                spriteBatch.Draw(pixel, new Rectangle((int)particle.Position.X - size, (int)particle.Position.Y - size, size * 2 + 2, size * 2 + 2), particle.Color * (0.25f * life * fade));
                spriteBatch.Draw(pixel, new Rectangle((int)particle.Position.X - size / 2, (int)particle.Position.Y - size / 2, size, size), Color.Lerp(particle.Color, Color.White, 0.5f) * (life * fade));
            }
            // Hit-tests again at draw time, inventory slots included, so hovering a slot also
            // shows that item's tooltip and sale value.
            ItemEntry hoveredNow = EntryAt(mouse, true);
            if (hoveredNow != null)
            {
                OwnedItem slotItem = null;
                Hero hero = game.GetScreen();
                if (hero != null)
                    for (int i = 0; i < slotRects.Length; i++)
                        if (slotRects[i].Contains(mouse) && i < hero.Allies.Count) slotItem = hero.Allies[i];
                DrawTooltip(spriteBatch, pixel, hoveredNow, mouse, fade, slotItem);
            }
        }

        /// <summary>
        /// Shows the player's ltd value through CostText. The badge width follows the text: 54
        /// pixels for the coin and padding, plus the text, plus 20.
        /// </summary>
        private void DrawGoldBadge(SpriteBatch spriteBatch, Texture2D pixel, Vector2 position, float alpha)
        {
            MainGame game = MainGame.Instance();
            string text = CostText(game.Player.ltd);
            Vector2 size = Measure(text, 0.66f);
            Rectangle badge = new Rectangle((int)position.X, (int)position.Y, 54 + (int)size.X + 20, Math.Max(36, (int)size.Y) + 12);
            CardPainter.A(spriteBatch, pixel, badge, Color.Lerp(BackgroundDark, Gold, 0.3f) * (0.95f * alpha), GoldLight * (0.7f * alpha));
            Texture2D coin = game.pixelTexture2.ci();
            Rectangle coinRect = new Rectangle(badge.X + 12, badge.Y + (badge.Height - 36) / 2, 36, 36);
            // When the texture from ci() is null, a CardPainter.A drawing stands in for the coin.
            if (coin != null) spriteBatch.Draw(coin, coinRect, Color.White * alpha);
            else CardPainter.A(spriteBatch, pixel, coinRect.Center, 18, Gold * alpha, GoldLight * alpha);
            DrawText(spriteBatch, text, new Vector2((float)(coinRect.Right + 10), badge.Y + (badge.Height - size.Y) / 2f), 0.66f, GoldLight * alpha);
        }

        /// <summary>
        /// Ends the current batch and starts a new one with a scissor rectangle. The UI-space area
        /// is multiplied by GetUiScale to get back-buffer pixels and intersected with the viewport.
        /// Returns the previous scissor rectangle, which must be passed to EndClip to close this
        /// pair.
        /// </summary>
        private Rectangle BeginClip(SpriteBatch spriteBatch, Rectangle area)
        {
            GraphicsDevice device = spriteBatch.GraphicsDevice;
            spriteBatch.End();
            if (scissorState == null) scissorState = new RasterizerState { ScissorTestEnable = true, CullMode = CullMode.None };
            Rectangle previous = device.ScissorRectangle;
            float scale = MainGame.GetUiScale();
            device.ScissorRectangle = Rectangle.Intersect(new Rectangle((int)(area.X * scale), (int)(area.Y * scale), (int)Math.Ceiling(area.Width * scale), (int)Math.Ceiling(area.Height * scale)), device.Viewport.Bounds);
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, scissorState, null, MainGame.GetUiMatrix());
            return previous;
        }

        /// <summary>
        /// Ends the clipped batch, restores the scissor rectangle and starts a batch without
        /// scissor testing under the same UI matrix.
        /// </summary>
        private static void EndClip(SpriteBatch spriteBatch, Rectangle previous)
        {
            spriteBatch.End();
            spriteBatch.GraphicsDevice.ScissorRectangle = previous;
            spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, MainGame.GetUiMatrix());
        }

        /// <summary>
        /// Paints the column header outside the clip, then the section labels and visible nodes
        /// inside the clip, then the border and scroll indicators outside it again.
        /// </summary>
        private void DrawColumn(SpriteBatch spriteBatch, Texture2D pixel, int column, string title, Point mouse, float alpha)
        {
            Rectangle area = columnRects[column], header = columnHeaderRects[column];
            Color color = column == 0 ? CardPainter.A(rarity.LEGENDARY) : CardPainter.A(rarity.MYTHIC);
            Vector2 titleSize = Measure(title, 0.5f);
            int titleY = header.Y + (header.Height - (int)titleSize.Y) / 2 - 2;
            CardPainter.A(spriteBatch, pixel, new Point(header.X + 10, titleY + (int)titleSize.Y / 2 + 1), 6, color * alpha, Color.White * alpha);
            DrawText(spriteBatch, title, new Vector2((float)(header.X + 24), (float)titleY), 0.5f, Color.Lerp(color, Color.White, 0.25f) * alpha);
            int ruleX = header.X + 24 + (int)titleSize.X + 12;
            spriteBatch.Draw(pixel, new Rectangle(ruleX, titleY + (int)titleSize.Y / 2 + 1, Math.Max(0, header.Right - ruleX), 2), color * (0.35f * alpha));
            spriteBatch.Draw(pixel, area, Color.Black * (0.28f * alpha));
            Rectangle previousClip = BeginClip(spriteBatch, area);
            foreach (var section in sectionHeaders)
            {
                int sectionColumn = section.Column, sectionY = section.Y;
                string label = section.Label;
                Color sectionColor = section.Color;
                // Skips labels of other columns and labels fully out of view, with a 40-pixel
                // allowance for the label's own height.
                if (sectionColumn != column || sectionY > area.Bottom || sectionY + 40 < area.Y) continue;
                Vector2 labelSize = Measure(label, 0.44f);
                DrawText(spriteBatch, label, new Vector2((float)(area.X + 10), (float)(sectionY + 2)), 0.44f, sectionColor * alpha);
                int lineX = area.X + 10 + (int)labelSize.X + 10;
                spriteBatch.Draw(pixel, new Rectangle(lineX, sectionY + 2 + (int)labelSize.Y / 2, Math.Max(0, area.Right - 20 - lineX), 1), sectionColor * (0.4f * alpha));
            }
            bool any = false;
            foreach (NodeSlot slot in nodeSlots)
            {
                if (slot.Column != column) continue;
                // any is set before culling, so the empty message appears only when the filter
                // left the column with no entries, not when they are merely scrolled away.
                any = true;
                Rectangle bounds = slot.Bounds;
                if (bounds.Bottom < area.Y || slot.Bounds.Y > area.Bottom) continue;
                DrawNodeSlot(spriteBatch, pixel, slot, mouse, alpha);
            }
            if (!any) DrawTextCentered(spriteBatch, LocalizedText.BHN(), new Rectangle(area.X, area.Y + 20, area.Width, LineHeight(0.44f) + 8), 0.44f, TextMuted * alpha);
            EndClip(spriteBatch, previousClip);
            CardPainter.A(spriteBatch, pixel, area, 1, Gold * (0.35f * alpha));
            float maxScroll = Math.Max(0f, contentHeights[column] - area.Height);
            if (maxScroll > 0f)
            {
                float scroll = scrollOffsets[column];
                // The dark bands at the top and bottom appear only when more content lies above or
                // below, with 2 pixels of tolerance.
                if (scroll > 2f) for (int i = 0; i < 6; i++) spriteBatch.Draw(pixel, new Rectangle(area.X + 1, area.Y + 1 + i * 4, area.Width - 2, 4), Color.Black * ((0.5f - i * 0.08f) * alpha));
                if (scroll < maxScroll - 2f) for (int i = 0; i < 6; i++) spriteBatch.Draw(pixel, new Rectangle(area.X + 1, area.Bottom - 5 - i * 4, area.Width - 2, 4), Color.Black * ((0.5f - i * 0.08f) * alpha));
                Rectangle track = new Rectangle(area.Right - 9, area.Y + 4, 5, area.Height - 8);
                spriteBatch.Draw(pixel, track, Gold * (0.14f * alpha));
                // The thumb is sized by the visible share of the content, at least 40 pixels. For
                // example, a 600-pixel column with 1200 pixels of content gives a 592 track and a
                // 296 thumb; at scroll 300 the thumb sits 148 pixels down.
                int thumbHeight = Math.Max(40, (int)((float)track.Height * (area.Height / contentHeights[column])));
                int thumbY = track.Y + (int)((float)(track.Height - thumbHeight) * (scroll / maxScroll));
                spriteBatch.Draw(pixel, new Rectangle(track.X, thumbY, track.Width, thumbHeight), Gold * (0.75f * alpha));
                spriteBatch.Draw(pixel, new Rectangle(track.X, thumbY, track.Width, 2), GoldLight * alpha);
            }
        }

        /// <summary>
        /// Paints one list node. An entry counts as owned when the hero holds an item with the same
        /// trait. A discount exists when the computed cost is below the raw cost. Affordable
        /// requires not owned, a hero, and ltd at least the cost.
        /// </summary>
        private void DrawNodeSlot(SpriteBatch spriteBatch, Texture2D pixel, NodeSlot slot, Point mouse, float alpha)
        {
            float fade = alpha * slot.Reveal;
            if (fade <= 0.01f) return;
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            ItemEntry entry = slot.Entry;
            Rectangle bounds = slot.Bounds;
            Color color = GetEntryColor(entry);
            // Hover requires the pointer inside the column too, so a node clipped off the column's
            // edge does not highlight.
            bool hovered = bounds.Contains(mouse) && columnRects[slot.Column].Contains(mouse);
            bool selected = entry == selectedEntry && selectedItem == null;
            bool owned = hero != null && MainGame.FindItemWithTrait(hero, entry.Trait) != null;
            int cost = game.CalculateCost(entry);
            bool discounted = entry.HasComponents() && cost < game.CalculateRawCost(entry);
            bool affordable = !owned && hero != null && game.Player.ltd >= cost;
            CardPainter.A(spriteBatch, pixel, bounds, Color.Lerp(PanelFill, color, selected ? 0.3f : (hovered ? 0.18f : 0.07f)), Color.Lerp(BackgroundDark, color, selected ? 0.1f : 0.02f), fade * 0.96f);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 4, bounds.Height), (owned ? Success : color) * (0.95f * fade));
            if (selected)
            {
                CardPainter.A(spriteBatch, pixel, bounds, 2, color * fade);
                spriteBatch.Draw(pixel, new Rectangle(bounds.X + 2, bounds.Y + 2, bounds.Width - 4, 1), Color.White * (0.25f * fade));
            }
            else CardPainter.A(spriteBatch, pixel, bounds, 1, (hovered ? GoldLight * 0.85f : color * 0.22f) * fade);
            if (hovered) CardPainter.A(spriteBatch, pixel, bounds, time * 1.2f, fade * 0.5f);
            DrawEntryIcon(spriteBatch, pixel, slot.IconBounds, entry, fade, entry.Index, false, true);
            string costLabel = owned ? LocalizedText.BHn() : CostText(cost);
            // Cost colors: owned in green, unaffordable in pale red, discounted in green,
            // otherwise light gold.
            Color costColor = owned ? Success : (!affordable ? new Color(235, 160, 150) : (discounted ? Success : GoldLight));
            Vector2 costSize = Measure(costLabel, 0.44f);
            int costX = bounds.Right - 12 - (int)costSize.X;
            DrawText(spriteBatch, costLabel, new Vector2((float)costX, bounds.Y + (bounds.Height - costSize.Y) / 2f), 0.44f, costColor * fade);
            // The name and summary take the space between the icon and the right-aligned cost
            // label.
            int textX = slot.IconBounds.Right + 12, textWidth = costX - 12 - textX;
            int textY = bounds.Y + (bounds.Height - LineHeight(0.46f) - LineHeight(0.38f)) / 2;
            Color nameColor = owned ? Color.Lerp(Success, Color.White, 0.45f) : (selected | hovered ? Color.White : TextBright);
            DrawTextFit(spriteBatch, entry.DisplayName, new Vector2((float)textX, (float)textY), textWidth, 0.46f, nameColor * fade);
            DrawTextFit(spriteBatch, GetStatSummary(entry, textWidth), new Vector2((float)textX, (float)(textY + LineHeight(0.46f))), textWidth, 0.38f, Success * (0.78f * fade));
        }

        /// <summary>
        /// Shortens the description until it fits. The limit is maxWidth / 0.85, about 18 percent
        /// wider than the box, because DrawTextFit shrinks what remains; maxWidth 170 allows 200.
        /// Trailing parts are dropped one at a time and a count of the dropped parts is added. If
        /// no shorter form fits, the one-part form is kept.
        /// </summary>
        private string GetStatSummary(ItemEntry entry, int maxWidth)
        {
            var key = (entry.Index, maxWidth);
            if (statSummaryCache.TryGetValue(key, out var cached)) return cached;
            if (statSummaryCache.Count > 800) statSummaryCache.Clear();
            string full = ItemCatalog.GetDescription(entry);
            string result = full;
            float limit = maxWidth / 0.85f;
            if (Measure(full, 0.38f).X > limit)
            {
                string[] parts = full.Split(new[] { LocalizedText.kT() }, StringSplitOptions.RemoveEmptyEntries);
                for (int count = parts.Length - 1; count >= 1; count--)
                {
                    string shortened = string.Join(LocalizedText.kT(), parts, 0, count) + LocalizedText.BHO() + (parts.Length - count) + LocalizedText.BHo();
                    result = shortened;
                    if (Measure(shortened, 0.38f).X <= limit) break;
                }
            }
            return statSummaryCache[key] = result;
        }

        /// <summary>
        /// Draws an elbow link from the bottom of the parent to the top of the child: down to 14
        /// pixels above the child, across, then down. Sparks run along the same path from the child
        /// back to the parent; owned children get 3 faster sparks and others get 2 slower ones.
        /// </summary>
        private void DrawConnector(SpriteBatch spriteBatch, Texture2D pixel, Rectangle from, Rectangle to, Color color, bool owned, float alpha, int seed)
        {
            if (alpha <= 0.01f) return;
            int startX = from.Center.X;
            int startY = from.Bottom;
            int endX = to.Center.X;
            int endY = to.Y;
            int midY = endY - 14;
            Color lineColor = owned ? Success : Color.Lerp(TextMuted, color, 0.55f);
            float coreAlpha = (owned ? 0.95f : 0.55f) * alpha;
            DrawSegment(startX, startY, startX, midY);
            DrawSegment(startX, midY, endX, midY);
            DrawSegment(endX, midY, endX, endY);
            float rise = endY - midY;
            float span = Math.Abs(endX - startX);
            float drop = midY - startY;
            float total = rise + span + drop;
            // Paths of one pixel or less get no sparks; the segments are already drawn.
            if (total <= 1f) return;
            int sparkCount = owned ? 3 : 2;
            float speed = owned ? 0.85f : 0.4f;
            for (int i = 0; i < sparkCount; i++)
            {
                // seed offsets each connector's phase so that neighboring sparks do not move in
                // step.
                float phase = (time * speed + (float)i / (float)sparkCount + seed * 0.173f) % 1f;
                float distance = phase * total;
                Vector2 point;
                if (distance < rise) point = new Vector2((float)endX, endY - distance);
                else if (distance < rise + span) point = new Vector2(endX + Math.Sign(startX - endX) * (distance - rise), (float)midY);
                else point = new Vector2((float)startX, midY - (distance - rise - span));
                // sin(phase π) fades each spark in and out at the ends of the path.
                float strength = MathF.Sin(phase * MathF.PI);
                spriteBatch.Draw(pixel, new Rectangle((int)point.X - 5, (int)point.Y - 5, 10, 10), lineColor * (0.28f * strength * alpha));
                spriteBatch.Draw(pixel, new Rectangle((int)point.X - 2, (int)point.Y - 2, 5, 5), Color.Lerp(lineColor, Color.White, 0.6f) * (strength * alpha));
            }

            // Three layered strokes of widths 8, 4 and 2 form a soft glow around a solid core. The
            // horizontal core extends 1 pixel on each side to close the corners.
            void DrawSegment(int x1, int y1, int x2, int y2)
            {
                int left = Math.Min(x1, x2);
                int top = Math.Min(y1, y2);
                int width = Math.Abs(x2 - x1);
                int height = Math.Abs(y2 - y1);
                bool vertical = width == 0;
                spriteBatch.Draw(pixel, vertical ? new Rectangle(left - 4, top, 8, height) : new Rectangle(left, top - 4, width, 8), lineColor * (0.1f * alpha));
                spriteBatch.Draw(pixel, vertical ? new Rectangle(left - 2, top, 4, height) : new Rectangle(left, top - 2, width, 4), lineColor * (0.16f * alpha));
                spriteBatch.Draw(pixel, vertical ? new Rectangle(left - 1, top, 2, height) : new Rectangle(left - 1, top - 1, width + 2, 2), lineColor * coreAlpha);
            }
        }

        /// <summary>
        /// The dark backing is sized to the shorter of the label width and the name's width. The
        /// name is centered over LabelWidth and shrunk to fit by DrawTextCentered.
        /// </summary>
        private void DrawTreeLabel(SpriteBatch spriteBatch, Texture2D pixel, ConnectorSlot slot, float alpha)
        {
            if (alpha <= 0.01f) return;
            Hero hero = MainGame.Instance().GetScreen();
            bool owned = hero != null && MainGame.FindItemWithTrait(hero, slot.Entry.Trait) != null;
            int lineHeight = LineHeight(0.4f);
            int top = slot.Bounds.Bottom + 14;
            int width = (int)Math.Min((float)slot.LabelWidth, Measure(slot.Entry.DisplayName, 0.4f).X);
            Rectangle back = new Rectangle(slot.Bounds.Center.X - width / 2 - 7, top - 2, width + 14, lineHeight + 4);
            spriteBatch.Draw(pixel, back, new Color(6, 6, 14) * (0.82f * alpha));
            // Hovered labels switch color once their eased hover passes 0.4.
            Color color = owned ? Color.Lerp(Success, Color.White, 0.35f) : (hoverAmount[slot.Entry.Index] > 0.4f ? GoldLight : TextBright);
            DrawTextCentered(spriteBatch, slot.Entry.DisplayName, new Rectangle(slot.Bounds.Center.X - slot.LabelWidth / 2 - 4, top, slot.LabelWidth + 8, lineHeight), 0.4f, color * alpha);
        }

        /// <summary>
        /// Paints an entry icon with ownership, affordability and selection states. Compact mode
        /// drops the growth, halos, orbit sparks, check badge and flash ring. seed sets the
        /// animation phase; callers add 500 for tree icons and 900 for the parent icon so the same
        /// entry pulses out of step in different places.
        /// </summary>
        private void DrawEntryIcon(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, ItemEntry entry, float alpha, int seed, bool showCost = true, bool compact = false)
        {
            if (alpha <= 0.01f) return;
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            float hover = hoverAmount[entry.Index], flash = flashAmount[entry.Index];
            bool owned = hero != null && MainGame.FindItemWithTrait(hero, entry.Trait) != null;
            int cost = game.CalculateCost(entry);
            bool discounted = entry.HasComponents() && cost < game.CalculateRawCost(entry);
            bool affordable = !owned && hero != null && game.Player.ltd >= cost;
            bool selected = entry == selectedEntry && selectedItem == null;
            Color tierColor = GetEntryColor(entry), frameColor = owned ? Success : tierColor;
            float pulse = 0.5f + 0.5f * MathF.Sin(time * 2.4f + (float)seed * 0.9f);
            Rectangle frame = bounds;
            if (!compact)
            {
                // Grows by 6 percent of the width at full hover plus 5 pixels at full flash; a
                // 62-pixel icon at full hover grows 3 pixels per side.
                int grow = (int)((float)bounds.Width * 0.06f * hover + flash * 5f);
                frame.Inflate(grow, grow);
                // Base glow rises with tier, plus hover, plus a pulse while affordable. Each halo
                // ring's opacity is divided by its ring number, so the outer ring is faintest.
                float glow = (entry.Tier >= 4 ? 0.2f : ((entry.Tier == 3) ? 0.14f : 0.06f)) + 0.14f * hover + (affordable ? 0.1f * pulse : 0f);
                for (int ring = 3; ring >= 1; ring--)
                {
                    Rectangle halo = frame;
                    halo.Inflate(ring * 3, ring * 3);
                    spriteBatch.Draw(pixel, halo, (affordable && !owned ? Color.Lerp(frameColor, Gold, 0.5f) : frameColor) * (glow / (float)ring * alpha));
                }
            }
            spriteBatch.Draw(pixel, frame, new Color(6, 6, 14) * (0.95f * alpha));
            CardPainter.A(spriteBatch, pixel, frame, Color.Lerp(PanelFill, tierColor, 0.34f), Color.Lerp(BackgroundDark, tierColor, 0.1f), alpha * 0.95f);
            Texture2D icon = ItemCatalog.PickTexture(entry);
            if (icon != null)
            {
                Rectangle iconRect = frame;
                iconRect.Inflate(compact ? -4 : -6, compact ? -4 : -6);
                // Icons that are neither owned nor affordable are dimmed slightly.
                spriteBatch.Draw(icon, iconRect, (owned | affordable ? Color.White : new Color(205, 205, 215)) * alpha);
            }
            if (affordable && !compact) CardPainter.A(spriteBatch, pixel, frame, time * 0.85f + (float)seed * 0.41f, alpha * 0.9f);
            CardPainter.A(spriteBatch, pixel, frame, compact ? 1 : 2, frameColor * alpha);
            spriteBatch.Draw(pixel, new Rectangle(frame.X + 2, frame.Y + 2, frame.Width - 4, 1), Color.White * (0.22f * alpha));
            if (!compact)
            {
                if (selected)
                {
                    Rectangle marker = frame;
                    int grow = 5 + (int)(3f * pulse);
                    marker.Inflate(grow, grow);
                    CardPainter.A(spriteBatch, pixel, marker, 14, 3, Color.White * alpha);
                }
                // Tier 3 entries get 2 evenly spaced sparks orbiting the frame, and tier 4 entries
                // get 4 faster ones.
                if (entry.Tier >= 3)
                {
                    Rectangle orbit = frame;
                    orbit.Inflate(4, 4);
                    int sparks = ((entry.Tier >= 4) ? 4 : 2);
                    for (int i = 0; i < sparks; i++)
                    {
                        float phase = (time * ((entry.Tier >= 4) ? 0.32f : 0.2f) + (float)i / (float)sparks + (float)seed * 0.11f) % 1f;
                        Point spot = PointOnPerimeter(orbit, phase);
                        Color sparkColor = ((entry.Tier >= 4) ? CardPainter.A(phase + time * 0.2f, 0.55f, 1f) : tierColor);
                        spriteBatch.Draw(pixel, new Rectangle(spot.X - 3, spot.Y - 3, 7, 7), sparkColor * (0.35f * alpha));
                        spriteBatch.Draw(pixel, new Rectangle(spot.X - 1, spot.Y - 1, 3, 3), Color.White * (0.95f * alpha));
                    }
                }
                if (owned)
                {
                    Rectangle badge = new Rectangle(frame.Right - 20, frame.Y - 4, 24, 24);
                    spriteBatch.Draw(pixel, badge, new Color(14, 60, 30) * alpha);
                    CardPainter.A(spriteBatch, pixel, badge, 2, Success * alpha);
                    // Two line strokes form the check mark on the owned badge.
                    DrawLine(spriteBatch, pixel, new Vector2(badge.X + 5, badge.Y + 12), new Vector2(badge.X + 10, badge.Y + 18), 3f, Color.White * alpha);
                    DrawLine(spriteBatch, pixel, new Vector2(badge.X + 10, badge.Y + 18), new Vector2(badge.X + 19, badge.Y + 6), 3f, Color.White * alpha);
                }
            }
            if (flash > 0f)
            {
                spriteBatch.Draw(pixel, frame, Color.White * (flash * 0.55f * alpha));
                if (!compact)
                {
                    Rectangle ring = frame;
                    // After a craft, the ring expands from 0 to 34 pixels as the flash decays.
                    int grow = (int)((1f - flash) * 34f);
                    ring.Inflate(grow, grow);
                    CardPainter.A(spriteBatch, pixel, ring, 2, GoldLight * (flash * alpha));
                }
            }
            if (showCost)
            {
                string costLabel = owned ? LocalizedText.BHn() : CostText(cost);
                Color costColor = owned ? Success : (!affordable ? new Color(235, 160, 150) : (discounted ? Success : GoldLight));
                Vector2 size = Measure(costLabel, 0.4f);
                // The price tag is centered on the frame's bottom edge and half overlaps it.
                Rectangle tag = new Rectangle(frame.Center.X - (int)size.X / 2 - 7, frame.Bottom - (int)size.Y / 2 - 1, (int)size.X + 14, (int)size.Y + 2);
                spriteBatch.Draw(pixel, tag, new Color(5, 5, 12) * (0.94f * alpha));
                CardPainter.A(spriteBatch, pixel, tag, 1, costColor * (0.7f * alpha));
                DrawText(spriteBatch, costLabel, new Vector2((float)(tag.X + 7), (float)(tag.Y + 1)), 0.4f, costColor * alpha);
            }
        }

        /// <summary>
        /// Maps a phase in [0, 1) to a point on the rectangle's edge, going clockwise from the
        /// top-left corner: top, right, bottom, left. For a 10 by 20 rectangle the perimeter is 60,
        /// and phase 0.5 gives distance 30, which lands on the bottom-right corner.
        /// </summary>
        private static Point PointOnPerimeter(Rectangle bounds, float phase)
        {
            float perimeter = 2f * (float)(bounds.Width + bounds.Height);
            float distance = phase % 1f * perimeter;
            if (distance < (float)bounds.Width) return new Point(bounds.X + (int)distance, bounds.Y);
            distance -= bounds.Width;
            if (distance < (float)bounds.Height) return new Point(bounds.Right, bounds.Y + (int)distance);
            distance -= bounds.Height;
            if (distance < (float)bounds.Width) return new Point(bounds.Right - (int)distance, bounds.Bottom);
            distance -= bounds.Width;
            return new Point(bounds.X, bounds.Bottom - (int)distance);
        }

        /// <summary>
        /// Stretches and rotates the texture from its left middle, so the stroke is centered on the
        /// line. The scale applies to the texture's own size, so the stroke is length by thickness
        /// pixels when the texture is one pixel.
        /// </summary>
        private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, float thickness, Color color)
        {
            Vector2 delta = to - from;
            float length = delta.Length();
            if (length <= 0.01f) return;
            spriteBatch.Draw(pixel, from, null, color, MathF.Atan2(delta.Y, delta.X), new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Paints the detail panel from the positions LayoutDetailPanel stored. It then picks the
        /// action button's label, color and enabled state from the selection: an owned item offers
        /// a sale, a catalog entry offers crafting or buying, and no selection gives a disabled
        /// button.
        /// </summary>
        private void DrawDetail(SpriteBatch spriteBatch, Texture2D pixel, Point mouse, float alpha)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            Rectangle panel = detailRect;
            ItemEntry entry = selectedEntry;
            Color accent = entry != null ? GetEntryColor(entry) : Gold;

            CardPainter.A(spriteBatch, pixel, panel, Color.Lerp(PanelFill, accent, 0.14f), Color.Lerp(BackgroundDark, accent, 0.03f), alpha * 0.92f);
            CardPainter.A(spriteBatch, pixel, panel, 1, Gold * (0.5f * alpha));
            CardPainter.A(spriteBatch, pixel, panel, 16, 2, GoldLight * (0.8f * alpha));

            if (entry != null)
            {
                Color entryColor = GetEntryColor(entry);
                Rectangle header = new Rectangle(panel.X + 2, panel.Y + 2, panel.Width - 4, previewRect.Bottom + 14 - panel.Y);
                CardPainter.A(spriteBatch, pixel, previewRect.Center.ToVector2(), header, entryColor, alpha, time, entry.Index, 1f);
                DrawEntryIcon(spriteBatch, pixel, previewRect, entry, alpha, entry.Index, false, false);
                int textX = previewRect.Right + 16;
                int textWidth = panel.Right - 14 - textX;
                float titleScale = compactDetail ? 0.54f : 0.62f;
                int y = panel.Y + (compactDetail ? 10 : 14);
                // Follows titleLineCount from the layout so the drawn title matches the height
                // that was reserved for it.
                if (titleLineCount <= 1) { DrawTextFit(spriteBatch, entry.DisplayName, new Vector2((float)textX, (float)y), textWidth, titleScale, Color.White * alpha); y += LineHeight(titleScale) - 2; }
                else
                {
                    List<string> titleLines = Wrap(entry.DisplayName, textWidth, titleScale);
                    for (int i = 0; i < Math.Min(2, titleLines.Count); i++) { DrawTextFit(spriteBatch, titleLines[i], new Vector2((float)textX, (float)y), textWidth, titleScale, Color.White * alpha); y += LineHeight(titleScale) - 2; }
                }
                string tierLabel = ((entry.Tier >= 4) ? LocalizedText.BHI() : entry.Tier == 3 ? LocalizedText.LA() : entry.Tier == 2 ? LocalizedText.kz() : LocalizedText.kZ());
                DrawTextFit(spriteBatch, tierLabel + ((entry.HasComponents() ? LocalizedText.BHp() : LocalizedText.BHP())), new Vector2((float)textX, (float)(y + 2)), textWidth, 0.42f, entryColor * alpha);
                y += LineHeight(0.42f) + 4;
                // The header shows the raw cost; discounted costs appear on the button and in the
                // hint.
                DrawTextFit(spriteBatch, CostText(game.CalculateRawCost(entry)), new Vector2((float)textX, (float)y), textWidth, 0.5f, GoldLight * alpha);
                y = statsTop;
                if (compactDetail)
                {
                    CardPainter.A(spriteBatch, pixel, new Point(panel.X + 24, y + LineHeight(0.44f) / 2), 5, Success * alpha, Color.White * alpha);
                    DrawTextFit(spriteBatch, ItemCatalog.GetDescription(entry), new Vector2((float)(panel.X + 38), (float)y), panel.Width - 54, 0.44f, Success * alpha);
                }
                else
                {
                    List<string> stats = ItemCatalog.DescribeStats(entry);
                    int columns = stats.Count > 3 ? 2 : 1, columnWidth = (panel.Width - 32) / columns;
                    for (int i = 0; i < stats.Count; i++)
                    {
                        int statX = panel.X + 16 + i % columns * columnWidth, statY = y + i / columns * LineHeight(0.48f);
                        CardPainter.A(spriteBatch, pixel, new Point(statX + 8, statY + LineHeight(0.48f) / 2), 5, Success * alpha, Color.White * alpha);
                        DrawTextFit(spriteBatch, stats[i], new Vector2((float)(statX + 22), (float)statY), columnWidth - 28, 0.48f, Success * alpha);
                    }
                }
                spriteBatch.Draw(pixel, new Rectangle(panel.X + 16, traitTop - (compactDetail ? 5 : 8), panel.Width - 32, 1), Gold * (0.3f * alpha));
                Color traitColor = Core.Inventory(entry.Trait);
                DrawTextFit(spriteBatch, Core.TraitName(entry.Trait), new Vector2((float)(panel.X + 16), (float)traitTop), panel.Width - 32, compactDetail ? 0.48f : 0.54f, traitColor * alpha);
                y = traitTextTop;
                List<string> traitLines = Wrap(Core.LocalizedTraitText(entry.Trait), panel.Width - 32, 0.44f);
                int lineHeight = LineHeight(0.44f);
                for (int i = 0; i < traitLines.Count; i++)
                {
                    // Stops trait text at detailTextBottom. When the next line will not fit, the
                    // hW() marker is drawn after the current line.
                    if (y + lineHeight > detailTextBottom) break;
                    DrawText(spriteBatch, traitLines[i], new Vector2((float)(panel.X + 16), (float)y), 0.44f, TextSoft * alpha);
                    if (i < traitLines.Count - 1 && y + lineHeight * 2 > detailTextBottom) DrawText(spriteBatch, LocalizedText.hW(), new Vector2(panel.X + 16 + Measure(traitLines[i], 0.44f).X + 3f, (float)y), 0.44f, TextMuted * alpha);
                    y += lineHeight;
                }
                DrawRecipeTree(spriteBatch, pixel, entry, alpha);
                DrawParent(spriteBatch, pixel, entry, alpha);
            }

            Rectangle button = actionRect;
            bool buttonHovered = button.Contains(mouse);
            string hint = null;
            Color hintColor = TextMuted;
            string label;
            bool enabled;
            Color buttonColor;
            if (selectedItem != null)
            {
                label = LocalizedText.BHQ() + game.GetItemValue(selectedItem).ToString(LocalizedText.DN()) + LocalizedText.Ky();
                enabled = true;
                buttonColor = Success;
                hint = SellHint;
            }
            else if (entry != null)
            {
                int cost = game.CalculateCost(entry), rawCost = game.CalculateRawCost(entry);
                // Ownership here counts trait instances among the hero's items, while the list
                // nodes use FindItemWithTrait.
                bool alreadyOwned = hero != null && Core.CountTraitInstances(hero.Allies, entry.Trait) > 0;
                bool usesComponents = hero != null && game.SumMissingCost(entry, hero, null) > 0;
                // A full inventory blocks the craft only when no owned components would be used.
                bool inventoryFull = hero != null && !hero.HasFreeItemSlot() && !usesComponents;
                int gold = game.Player.ltd;
                enabled = hero != null && !alreadyOwned && !inventoryFull && gold >= cost;
                // Label priority: no hero, already owned, inventory full, short of gold (showing
                // the missing amount), crafting from components, plain purchase.
                label = hero != null ? (alreadyOwned ? LocalizedText.BHT() : (inventoryFull ? LocalizedText.BHs() : (gold < cost ? (LocalizedText.BHr() + (cost - gold).ToString(LocalizedText.DN()) + LocalizedText.BHS()) : (usesComponents ? (LocalizedText.BHR() + cost.ToString(LocalizedText.DN()) + LocalizedText.Ky()) : (LocalizedText.BHq() + cost.ToString(LocalizedText.DN()) + LocalizedText.Ky()))))) : LocalizedText.BHt();
                buttonColor = usesComponents ? Success : Gold;
                if (!alreadyOwned && usesComponents)
                {
                    // Shows the raw cost and the saving; for example, raw 1200 and cost 700 show
                    // 1200 and a saving of 500.
                    hint = LocalizedText.BHU() + rawCost.ToString(LocalizedText.DN()) + LocalizedText.BHu() + (rawCost - cost).ToString(LocalizedText.DN()) + LocalizedText.Ky();
                    hintColor = Success;
                }
                else if (!alreadyOwned && entry.HasComponents()) hint = LocalizedText.BHV();
            }
            else
            {
                label = LocalizedText.bZ();
                enabled = false;
                buttonColor = TextMuted;
            }

            if (hint != null) DrawTextFit(spriteBatch, hint, new Vector2((float)(panel.X + 16), (float)(button.Y - LineHeight(0.4f) - 6)), panel.Width - 32, 0.4f, hintColor * alpha);
            float highlight = (enabled && buttonHovered) ? 1f : 0f;
            if (enabled)
            {
                for (int ring = 2; ring >= 1; ring--)
                {
                    Rectangle glow = button;
                    glow.Inflate(ring * 3, ring * 3);
                    spriteBatch.Draw(pixel, glow, buttonColor * ((0.07f + 0.05f * highlight + 0.03f * MathF.Sin(time * 3f)) * alpha));
                }
            }
            CardPainter.A(spriteBatch, pixel, button, enabled ? Color.Lerp(new Color(70, 54, 16), buttonColor, 0.3f + 0.25f * highlight) : new Color(50, 42, 30), enabled ? Color.Lerp(new Color(34, 26, 8), buttonColor, 0.1f + 0.12f * highlight) : new Color(30, 26, 20), alpha);
            CardPainter.A(spriteBatch, pixel, button, 2, (enabled ? buttonColor : TextMuted) * alpha);
            spriteBatch.Draw(pixel, new Rectangle(button.X + 2, button.Y + 2, button.Width - 4, 1), Color.White * ((enabled ? 0.35f : 0.1f) * alpha));
            if (enabled) CardPainter.A(spriteBatch, pixel, button, time * 0.9f, alpha * 0.7f);
            DrawTextCentered(spriteBatch, label, button, compactDetail ? 0.52f : 0.62f, (enabled ? Color.White : TextMuted) * alpha);

            // The caption shows the number of items held out of 6.
            string slotCaption = LocalizedText.BHv() + (hero != null ? hero.Allies.Count : 0) + LocalizedText.Dn() + 6 + LocalizedText.BHW();
            DrawTextFit(spriteBatch, slotCaption, new Vector2((float)(panel.X + 14), (float)(slotRects[0].Y - LineHeight(0.42f) - 4)), panel.Width - 28, 0.42f, TextSoft * alpha);
            for (int i = 0; i < slotRects.Length; i++)
            {
                Rectangle slot = slotRects[i];
                OwnedItem item = (hero != null && i < hero.Allies.Count) ? hero.Allies[i] : null;
                bool isSelected = item != null && item == selectedItem;
                bool hovered = slot.Contains(mouse);
                Color slotColor = item != null ? CardPainter.A(item.C()) : (TextMuted * 0.6f);
                if (item != null)
                {
                    Rectangle glow = slot;
                    glow.Inflate(3, 3);
                    spriteBatch.Draw(pixel, glow, slotColor * ((isSelected ? 0.4f : (hovered ? 0.3f : 0.14f)) * alpha));
                }
                spriteBatch.Draw(pixel, slot, Color.Black * (0.55f * alpha));
                if (item != null) CardPainter.A(spriteBatch, pixel, slot, Color.Lerp(PanelFill, slotColor, 0.3f), BackgroundDark, alpha * 0.9f);
                CardPainter.A(spriteBatch, pixel, slot, isSelected ? 3 : ((item != null) ? 2 : 1), (isSelected ? Success : slotColor) * alpha);
                if (item != null && item.A() != null)
                {
                    Rectangle iconRect = slot;
                    iconRect.Inflate(-6, -6);
                    spriteBatch.Draw(item.A(), iconRect, Color.White * alpha);
                }
                else if (item == null) DrawTextCentered(spriteBatch, (i + 1).ToString(), slot, 0.44f, TextMuted * (0.5f * alpha));
            }
        }

        /// <summary>
        /// Draws all connectors first so the icons and labels paint over the line ends. The root is
        /// drawn as a dot, not an icon.
        /// </summary>
        private void DrawRecipeTree(SpriteBatch spriteBatch, Texture2D pixel, ItemEntry entry, float alpha)
        {
            if (treeRect.IsEmpty || treeSlots.Count == 0) return;
            Hero hero = MainGame.Instance().GetScreen();
            Rectangle area = treeRect;
            Color color = GetEntryColor(entry);
            spriteBatch.Draw(pixel, new Rectangle(area.X, area.Y - 6, area.Width, 1), Gold * (0.3f * alpha));
            DrawText(spriteBatch, LocalizedText.BHw(), new Vector2((float)area.X, (float)area.Y), 0.42f, TextMuted * alpha);
            string bonusText = LocalizedText.aZZ() + entry.TierBonus.ToString(LocalizedText.DN()) + LocalizedText.BHX();
            DrawText(spriteBatch, bonusText, new Vector2(area.Right - Measure(bonusText, 0.42f).X, (float)area.Y), 0.42f, GoldLight * alpha);
            for (int i = 0; i < treeSlots.Count; i++)
            {
                ConnectorSlot child = treeSlots[i];
                // Skips the root, whose ParentIndex is -1, and any index outside treeSlots.
                if (child.ParentIndex >= 0 && child.ParentIndex < treeSlots.Count)
                {
                    ConnectorSlot parent = treeSlots[child.ParentIndex];
                    bool owned = hero != null && MainGame.FindItemWithTrait(hero, child.Entry.Trait) != null;
                    DrawConnector(spriteBatch, pixel, parent.Bounds, child.Bounds, GetEntryColor(parent.Entry), owned, alpha, child.Entry.Index);
                }
            }
            foreach (ConnectorSlot slot in treeSlots)
            {
                if (slot.IsRoot) CardPainter.A(spriteBatch, pixel, slot.Bounds.Center, 7, color * alpha, Color.White * alpha);
                else { DrawEntryIcon(spriteBatch, pixel, slot.Bounds, slot.Entry, alpha, slot.Entry.Index + 500, true, false); DrawTreeLabel(spriteBatch, pixel, slot, alpha); }
            }
        }

        /// <summary>
        /// Shows the recipe that uses this entry, with its current computed cost.
        /// </summary>
        private void DrawParent(SpriteBatch spriteBatch, Texture2D pixel, ItemEntry entry, float alpha)
        {
            if (parentRect.IsEmpty || entry.Parent == null) return;
            MainGame game = MainGame.Instance();
            Rectangle area = parentRect;
            ItemEntry parent = entry.Parent;
            spriteBatch.Draw(pixel, new Rectangle(area.X, area.Y - 6, area.Width, 1), Gold * (0.3f * alpha));
            DrawText(spriteBatch, LocalizedText.BHx(), new Vector2((float)area.X, (float)area.Y), 0.4f, TextMuted * alpha);
            DrawEntryIcon(spriteBatch, pixel, parentIconRect, parent, alpha, parent.Index + 900, false, false);
            int textX = parentIconRect.Right + 12, textWidth = area.Right - textX;
            DrawTextFit(spriteBatch, parent.DisplayName, new Vector2((float)textX, (float)(parentIconRect.Y + 2)), textWidth, 0.46f, GetEntryColor(parent) * alpha);
            DrawTextFit(spriteBatch, CostText(game.CalculateCost(parent)), new Vector2((float)textX, (float)(parentIconRect.Y + 2 + LineHeight(0.46f))), textWidth, 0.4f, GoldLight * alpha);
        }

        private void AddTooltipLine(string text, float scale, Color color, int spacing = 0) => tooltipLines.Add(new TooltipLine { Text = text, Scale = scale, Color = color, Spacing = spacing });

        /// <summary>
        /// Collects tooltip lines first so the box height is known before drawing. The box sits
        /// below and to the right of the pointer, moves to the left when it would overflow, and is
        /// clamped 8 pixels inside the screen. For example, pointer x 1800 on a 1920 screen gives x
        /// = 1800 - 470 - 24 = 1306.
        /// </summary>
        private void DrawTooltip(SpriteBatch spriteBatch, Texture2D pixel, ItemEntry entry, Point mouse, float alpha, OwnedItem slotItem)
        {
            MainGame game = MainGame.Instance();
            Hero hero = game.GetScreen();
            int width = Math.Min(470, game.ScreenWidth - 40), textWidth = width - 32;
            Color color = GetEntryColor(entry);
            bool owned = hero != null && MainGame.FindItemWithTrait(hero, entry.Trait) != null;
            int cost = game.CalculateCost(entry), rawCost = game.CalculateRawCost(entry);
            tooltipLines.Clear();
            foreach (string line in Wrap(entry.DisplayName, textWidth, 0.6f)) AddTooltipLine(line, 0.6f, Color.White);
            string tierLabel = ((entry.Tier >= 4) ? LocalizedText.BHI() : entry.Tier == 3 ? LocalizedText.LA() : entry.Tier == 2 ? LocalizedText.kz() : LocalizedText.kZ());
            AddTooltipLine(tierLabel + (entry.HasComponents() ? LocalizedText.BHJ() : LocalizedText.BHi()), 0.4f, color);
            var first = true;
            foreach (string stat in ItemCatalog.DescribeStats(entry)) { AddTooltipLine(stat, 0.48f, Success, first ? 8 : 0); first = false; }
            AddTooltipLine(Core.TraitName(entry.Trait), 0.5f, Core.Inventory(entry.Trait), 10);
            foreach (string line in Wrap(Core.LocalizedTraitText(entry.Trait), textWidth, 0.44f)) AddTooltipLine(line, 0.44f, TextSoft);
            if (entry.HasComponents())
            {
                var names = new List<string>();
                foreach (ItemEntry component in entry.Components) names.Add(component.DisplayName);
                string recipe = LocalizedText.BHj() + string.Join(LocalizedText.kK(), names) + LocalizedText.kK() + entry.TierBonus.ToString(LocalizedText.DN()) + LocalizedText.Ky();
                first = true;
                foreach (string line in Wrap(recipe, textWidth, 0.42f)) { AddTooltipLine(line, 0.42f, GoldLight, first ? 10 : 0); first = false; }
            }
            if (entry.Parent != null)
            {
                first = true;
                // The parent line gets a small gap when a recipe line is just above it, and a
                // larger one otherwise.
                foreach (string line in Wrap(LocalizedText.BHY() + entry.Parent.DisplayName, textWidth, 0.42f)) { AddTooltipLine(line, 0.42f, GetEntryColor(entry.Parent), first ? (entry.HasComponents() ? 2 : 10) : 0); first = false; }
            }
            // Price line priority: sale value for a hovered slot item, owned, discounted price
            // against the raw price, then the plain price. The discounted and plain prices are
            // green or light gold when ltd covers the cost, red otherwise.
            if (slotItem != null) AddTooltipLine(LocalizedText.BHy() + game.GetItemValue(slotItem).ToString(LocalizedText.DN()) + LocalizedText.Ky(), 0.46f, Success, 10);
            else if (owned) AddTooltipLine(LocalizedText.BHZ(), 0.46f, Success, 10);
            else if (entry.HasComponents() && cost < rawCost) AddTooltipLine(LocalizedText.BHz() + cost.ToString(LocalizedText.DN()) + LocalizedText.BhA() + rawCost.ToString(LocalizedText.DN()) + LocalizedText.Bha(), 0.46f, (game.Player.ltd >= cost ? Success : Danger), 10);
            else AddTooltipLine(LocalizedText.BhB() + cost.ToString(LocalizedText.DN()) + LocalizedText.Ky(), 0.46f, (game.Player.ltd >= cost ? GoldLight : Danger), 10);
            AddTooltipLine((slotItem != null) ? LocalizedText.BhC() : LocalizedText.Bhb(), 0.38f, TextMuted, 4);
            // 32 pixels of padding plus each line's height and extra spacing.
            int height = 32;
            foreach (TooltipLine line in tooltipLines) height += LineHeight(line.Scale) + line.Spacing;
            int x = mouse.X + 24, y = mouse.Y + 18;
            if (x + width > game.ScreenWidth - 8) x = mouse.X - width - 24;
            if (x < 8) x = 8;
            if (y + height > game.ScreenHeight - 8) y = game.ScreenHeight - 8 - height;
            if (y < 8) y = 8;
            Rectangle box = new Rectangle(x, y, width, height);
            for (int ring = 3; ring >= 1; ring--)
            {
                Rectangle glow = box;
                glow.Inflate(ring * 3, ring * 3);
                spriteBatch.Draw(pixel, glow, color * (0.1f / (float)ring * alpha));
            }
            spriteBatch.Draw(pixel, box, new Color(5, 5, 12) * (0.97f * alpha));
            CardPainter.A(spriteBatch, pixel, box, Color.Lerp(BackgroundLight, color, 0.2f), BackgroundDark, alpha * 0.97f);
            spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 4), color * alpha);
            CardPainter.A(spriteBatch, pixel, box, 2, color * alpha);
            CardPainter.A(spriteBatch, pixel, box, 12, 2, Color.White * (0.8f * alpha));
            int lineY = box.Y + 16;
            foreach (TooltipLine line in tooltipLines)
            {
                lineY += line.Spacing;
                DrawTextFit(spriteBatch, line.Text, new Vector2((float)(box.X + 16), (float)lineY), textWidth, line.Scale, line.Color * alpha);
                lineY += LineHeight(line.Scale);
            }
        }

        /// <summary>
        /// One recipe tree node. X is the center as a 0 to 1 fraction of the tree width, Width is
        /// the subtree's leaf share, and ParentIndex indexes Nodes, or is -1 for the root.
        /// </summary>
        private sealed class NodeLayoutEntry
        {
            public ItemEntry Entry;

            public float X;

            public float Width;

            public int Depth;

            public int ParentIndex;
        }

        /// <summary>
        /// Depth counts levels including the root, so a tree with one level of components has Depth
        /// 2.
        /// </summary>
        private sealed class TreeLayoutInfo
        {
            public ItemEntry Root;

            public int Depth;

            public readonly List<NodeLayoutEntry> Nodes = new List<NodeLayoutEntry>();
        }

        /// <summary>
        /// Rebuilt by every Layout in screen space with scroll applied; Reveal is the node's
        /// fade-in from 0 to 1.
        /// </summary>
        private struct NodeSlot
        {
            public Rectangle Bounds;

            public Rectangle IconBounds;

            public ItemEntry Entry;

            public int Column;

            public float Reveal;
        }

        /// <summary>
        /// Homing particles follow the curve from Start to Target; the others move by Velocity. As
        /// a struct it must be written back after each change.
        /// </summary>
        private struct Particle
        {
            public Vector2 Position;

            public Vector2 Velocity;

            public Vector2 Start;

            public Vector2 Target;

            public float Age;

            public float Lifetime;

            public float Size;

            public Color Color;

            public bool Homing;
        }

        /// <summary>
        /// Tree node rectangle in screen space. ParentIndex indexes treeSlots, whose order matches
        /// TreeLayoutInfo.Nodes.
        /// </summary>
        private struct ConnectorSlot
        {
            public Rectangle Bounds;

            public ItemEntry Entry;

            public int ParentIndex;

            public int LabelWidth;

            public bool IsRoot;
        }

        /// <summary>
        /// Spacing is extra vertical gap added before the line.
        /// </summary>
        private struct TooltipLine
        {
            public string Text;

            public float Scale;

            public Color Color;

            public int Spacing;
        }
    }
}
