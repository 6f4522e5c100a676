using App.Rendering;
using App.Strings;
using Core;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;

namespace Hud
{
    /// <summary>
    /// The hero's item grid (I / Tab). It is either open on its own at the bottom right of the
    /// screen, or shown beside the building panel (compact: one row, expanded: every slot).
    /// Items can be dragged between slots, and a right click inspects one in a detail card.
    /// </summary>
    internal class ItemGridPanel
    {
        private const int SlotSize = 56;
        private const int SlotGap = 10;
        private const int Columns = 3;
        private const int Padding = 15;
        private const int HeaderHeight = 33;

        /// <summary>
        /// Orders offered by the building panel's sort menu: each sorts by one item stat, highest
        /// first.
        /// </summary>
        internal static readonly (Func<IItem, float>, string)[] sortOptions = new (Func<IItem, float>, string)[]
        {
            (item => item.MaxDamage, StringTable.Em()),
            (item => item.Range, StringTable.Fh()),
            (item => item.MaxStack, StringTable.EM()),
            (item => item.Value, StringTable.BhG())
        };

        private readonly SpriteFont font;
        private readonly Texture2D pixel;
        private readonly List<Rectangle> slots = new List<Rectangle>();
        private bool isOpen;
        private bool isShown;
        private bool isExpanded;
        private Rectangle anchor;
        private Rectangle detailAnchor;
        private Rectangle panel;
        private int hoveredIndex = -1;
        private int dragIndex = -1;
        private int inspectIndex = -1;
        private MouseState previousMouse;

        public ItemGridPanel(SpriteFont font, Texture2D pixel)
        {
            this.font = font;
            this.pixel = pixel;
        }

        /// <summary>Sorts a list in place by the given stat, highest first; equal stats keep their order.</summary>
        internal static void SortBy<T>(List<T> items, Func<IItem, float> key) where T : IItem
        {
            List<T> sorted = new List<T>(items);
            sorted.Sort((a, b) =>
            {
                int byKey = key(b).CompareTo(key(a));
                return byKey != 0 ? byKey : items.IndexOf(a).CompareTo(items.IndexOf(b));
            });
            items.Clear();
            items.AddRange(sorted);
        }

        /// <summary>Size of the held-item card that the building panel places next to the grid.</summary>
        internal static Point MeasureHeldPanelSize(float scale)
        {
            return new Point(Math.Max(120, (int)(150f * scale)), Math.Max(SlotSize + 16, (int)((SlotSize + 24) * scale)));
        }

        /// <summary>Width of the column beside the held-item card.</summary>
        internal static int MeasureHeldPanelWidth(float scale)
        {
            return Math.Max(SlotSize + 2 * SlotGap, (int)((SlotSize + 2 * SlotGap) * scale));
        }

        private static List<IItem> Items
        {
            get { return GameSession.GetInstance()?.LocalPlayer?.Items; }
        }

        private bool IsVisible
        {
            get { return isOpen || isShown; }
        }

        public bool IsOpen()
        {
            return isOpen;
        }

        public void Open()
        {
            isOpen = true;
            isExpanded = true;
            previousMouse = ScaledMouse.GetScaledState();
            RebuildSlots();
        }

        public void EnsureOpen()
        {
            if (!isOpen)
            {
                Open();
            }
        }

        /// <summary>Opens the full grid, or closes it when it is already open.</summary>
        public void ToggleExpanded()
        {
            if (isOpen)
            {
                Collapse();
            }
            else
            {
                Open();
            }
        }

        /// <summary>Closes the grid and drops any drag or inspection.</summary>
        public void Collapse()
        {
            isOpen = false;
            dragIndex = -1;
            inspectIndex = -1;
        }

        /// <summary>A full reset for a new session.</summary>
        public void Reset()
        {
            Collapse();
            isShown = false;
            isExpanded = false;
            anchor = Rectangle.Empty;
            detailAnchor = Rectangle.Empty;
            slots.Clear();
        }

        public bool IsShown()
        {
            return isShown;
        }

        public void ShowExpanded()
        {
            isShown = true;
            isExpanded = true;
            RebuildSlots();
        }

        public void ShowCompact()
        {
            isShown = true;
            isExpanded = false;
            RebuildSlots();
        }

        public void Hide()
        {
            isShown = false;
            dragIndex = -1;
        }

        public void SetAnchor(Rectangle bounds)
        {
            anchor = bounds;
        }

        public void SetDetailAnchor(Rectangle bounds)
        {
            detailAnchor = bounds;
        }

        public bool IsInspecting()
        {
            return inspectIndex >= 0;
        }

        public void CloseInspect()
        {
            inspectIndex = -1;
        }

        public bool IsDragging()
        {
            return dragIndex >= 0;
        }

        public bool IsMouseOver()
        {
            return IsVisible && panel.Contains(ScaledMouse.GetScaledState().Position);
        }

        /// <summary>Slot of the item under the mouse (empty when none).</summary>
        public Rectangle HoveredBounds()
        {
            return HoveredItem() != null && hoveredIndex < slots.Count ? slots[hoveredIndex] : Rectangle.Empty;
        }

        public bool IsPointerOverPanel()
        {
            return IsMouseOver();
        }

        /// <summary>The inventory button: opens the grid, or closes it when open.</summary>
        public void Toggle()
        {
            ToggleExpanded();
        }

        public IItem HoveredItem()
        {
            List<IItem> items = Items;
            if (!IsVisible || items == null || hoveredIndex < 0 || hoveredIndex >= items.Count)
            {
                return null;
            }
            return items[hoveredIndex];
        }

        /// <summary>The item list changed elsewhere: lay the slots out again.</summary>
        public void J()
        {
            RebuildSlots();
        }

        /// <summary>
        /// Lays the panel and its slots out for the current item count: beside the anchor when
        /// shown with the building panel (right of it, or left when there is no room), otherwise at
        /// the bottom right of the screen. The compact view keeps one row.
        /// </summary>
        public void RebuildSlots()
        {
            List<IItem> items = Items;
            int count = Math.Max(Columns, items?.Count ?? 0);
            int rows = Math.Max(1, (int)Math.Ceiling(count / (float)Columns));
            if (isShown && !isOpen && !isExpanded)
            {
                rows = 1;
            }
            int width = Columns * (SlotSize + SlotGap) - SlotGap + 2 * Padding;
            int height = HeaderHeight + rows * (SlotSize + SlotGap) - SlotGap + Padding;
            float uiScale = Math.Max(0.01f, GameSession.GetUiScale());
            Viewport viewport = GameSession.GetScreenViewport();
            int screenWidth = (int)(viewport.Width / uiScale);
            int screenHeight = (int)(viewport.Height / uiScale);
            int x;
            int y;
            if (isShown && !isOpen && anchor != Rectangle.Empty)
            {
                x = anchor.Right + 8 + width <= screenWidth ? anchor.Right + 8 : anchor.X - 8 - width;
                y = Math.Min(anchor.Y, screenHeight - height - 8);
            }
            else
            {
                x = screenWidth - width - 20;
                y = screenHeight - height - 20;
            }
            panel = new Rectangle(Math.Max(0, x), Math.Max(0, y), width, height);
            slots.Clear();
            int visible = Math.Min(count, rows * Columns);
            for (int i = 0; i < visible; i++)
            {
                int column = i % Columns;
                int row = i / Columns;
                slots.Add(new Rectangle(panel.X + Padding + column * (SlotSize + SlotGap), panel.Y + HeaderHeight + row * (SlotSize + SlotGap), SlotSize, SlotSize));
            }
            int itemCount = items?.Count ?? 0;
            if (dragIndex >= itemCount)
            {
                dragIndex = -1;
            }
            if (inspectIndex >= itemCount)
            {
                inspectIndex = -1;
            }
        }

        /// <summary>
        /// Hover follows the mouse; a left press on an item starts a drag and the release swaps it
        /// with the slot under the mouse; a right click inspects the item (again to close).
        /// </summary>
        public void Update(GameTime gameTime)
        {
            MouseState mouse = ScaledMouse.GetScaledState();
            if (!IsVisible)
            {
                previousMouse = mouse;
                return;
            }
            RebuildSlots();
            List<IItem> items = Items;
            int itemCount = items?.Count ?? 0;
            hoveredIndex = slots.FindIndex(slot => slot.Contains(mouse.Position));
            bool leftPressed = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
            bool leftReleased = mouse.LeftButton == ButtonState.Released && previousMouse.LeftButton == ButtonState.Pressed;
            bool rightPressed = mouse.RightButton == ButtonState.Pressed && previousMouse.RightButton == ButtonState.Released;
            if (leftPressed && hoveredIndex >= 0 && hoveredIndex < itemCount)
            {
                dragIndex = hoveredIndex;
            }
            else if (leftReleased && dragIndex >= 0)
            {
                if (hoveredIndex >= 0 && hoveredIndex < itemCount && hoveredIndex != dragIndex)
                {
                    IItem moved = items[dragIndex];
                    items[dragIndex] = items[hoveredIndex];
                    items[hoveredIndex] = moved;
                }
                dragIndex = -1;
            }
            if (rightPressed && hoveredIndex >= 0 && hoveredIndex < itemCount)
            {
                inspectIndex = inspectIndex == hoveredIndex ? -1 : hoveredIndex;
            }
            previousMouse = mouse;
        }

        /// <summary>The grid in the regular HUD pass.</summary>
        public void A(SpriteBatch spriteBatch)
        {
            Draw(spriteBatch);
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (!IsVisible)
            {
                return;
            }
            List<IItem> items = Items;
            int itemCount = items?.Count ?? 0;
            spriteBatch.Draw(pixel, panel, new Color(12, 18, 34) * 0.94f);
            DrawOutline(spriteBatch, panel, new Color(64, 132, 222));
            string header = $"{itemCount}";
            spriteBatch.DrawString(font, header, new Vector2(panel.X + Padding, panel.Y + 6), new Color(120, 205, 255), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            for (int i = 0; i < slots.Count; i++)
            {
                Rectangle slot = slots[i];
                IItem item = i < itemCount ? items[i] : null;
                Color border = item != null ? LootPicker.GetRarityColor(item.Rarity) : new Color(30, 60, 120);
                spriteBatch.Draw(pixel, slot, (i == hoveredIndex ? new Color(40, 60, 100) : new Color(20, 28, 48)) * 0.95f);
                DrawOutline(spriteBatch, slot, border * (i == inspectIndex ? 1f : 0.7f));
                if (item?.Icon != null && i != dragIndex)
                {
                    spriteBatch.Draw(item.Icon, new Rectangle(slot.X + 6, slot.Y + 6, slot.Width - 12, slot.Height - 12), Color.White);
                }
            }
            if (dragIndex >= 0 && dragIndex < itemCount && items[dragIndex].Icon != null)
            {
                Point mouse = ScaledMouse.GetScaledState().Position;
                spriteBatch.Draw(items[dragIndex].Icon, new Rectangle(mouse.X - SlotSize / 2, mouse.Y - SlotSize / 2, SlotSize, SlotSize), Color.White * 0.85f);
            }
            if (inspectIndex >= 0 && inspectIndex < itemCount)
            {
                DrawDetail(spriteBatch, items[inspectIndex]);
            }
        }

        /// <summary>
        /// Compares a hovered item with an equipped one: the hovered item's card at the pointer
        /// and the equipped item's card to its right, so the stats line up row by row.
        /// </summary>
        public void DrawComparison(SpriteBatch spriteBatch, IItem item, IItem compared, Point position)
        {
            Rectangle card = DrawDetail(spriteBatch, item, new Point(position.X + 16, position.Y + 16));
            DrawDetail(spriteBatch, compared, new Point(card.Right + 6, card.Y));
        }

        /// <summary>
        /// The item's name and stats in a card: at the given corner, else beside the detail anchor,
        /// or above the grid when there is none. Returns the card's bounds.
        /// </summary>
        private Rectangle DrawDetail(SpriteBatch spriteBatch, IItem item, Point? corner = null)
        {
            List<(string, Color)> lines = new List<(string, Color)> { (item.Name ?? StringTable.t(), LootPicker.GetRarityColor(item.Rarity)) };
            if (item.MaxDamage != 0f)
            {
                lines.Add((StringTable.Em() + StringTable.bm() + (item.MaxDamage * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.OrangeRed));
            }
            if (item.Range != 0f)
            {
                lines.Add((StringTable.Fh() + StringTable.bm() + (item.Range * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.LimeGreen));
            }
            if (item.MaxStack != 0)
            {
                lines.Add((StringTable.EM() + StringTable.bm() + item.MaxStack, Color.SandyBrown));
            }
            if (item.Value != 0f)
            {
                lines.Add((StringTable.BhG() + StringTable.bm() + (item.Value * 100f).ToString(StringTable.DO()) + StringTable.Dq(), Color.Crimson));
            }
            float lineHeight = font.LineSpacing * 0.8f + 2f;
            float width = 0f;
            foreach ((string text, Color _) in lines)
            {
                width = Math.Max(width, font.MeasureString(text).X * 0.8f);
            }
            int cardWidth = (int)width + 20;
            int cardHeight = (int)(lines.Count * lineHeight) + 14;
            Rectangle card = corner.HasValue
                ? new Rectangle(corner.Value.X, corner.Value.Y, cardWidth, cardHeight)
                : detailAnchor != Rectangle.Empty
                ? new Rectangle(detailAnchor.X, detailAnchor.Bottom + 6, cardWidth, cardHeight)
                : new Rectangle(panel.X, panel.Y - cardHeight - 6, cardWidth, cardHeight);
            spriteBatch.Draw(pixel, card, new Color(10, 16, 30) * 0.96f);
            DrawOutline(spriteBatch, card, lines[0].Item2);
            Vector2 position = new Vector2(card.X + 10, card.Y + 7);
            foreach ((string text, Color color) in lines)
            {
                spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                position.Y += lineHeight;
            }
            return card;
        }

        private void DrawOutline(SpriteBatch spriteBatch, Rectangle bounds, Color color)
        {
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, 2), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, 2, bounds.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - 2, bounds.Y, 2, bounds.Height), color);
        }
    }
}
