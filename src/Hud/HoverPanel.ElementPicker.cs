/*
 * Draws and drives a hover panel's element picker and its element options dialog, and builds the
 * rows and stat lines shown in the sidebar catalog for the targeted building. DrawPanel lays out
 * and paints a grid of element tiles with a confirm and a cancel button. OpenOptions opens the
 * dialog by setting HasPendingRefresh and seeding pendingElementKey from the target; DrawOptions
 * then recomputes the layout every frame, and HandleClick hit-tests against the rectangles from
 * that last layout. A click on an entry only changes pendingElementKey, and ConfirmSelection is
 * what checks gold, charges it, renames the target and notifies the active dialog. RefreshSidebar
 * picks what the Catalog shows from the target's Kind, and requirement buttons call SelectMode,
 * which updates the board and refreshes the sidebar again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;

#pragma warning disable CA1416


namespace Hud
{
    public partial class HoverPanel
    {
        /// <summary>
        /// Returns at once when ShowElementIcons is off. Otherwise each tile is painted as stacked
        /// rectangles (optional glow, frame, background, tinted inner fill), then an icon or
        /// fallback text, then a label under the tile. The two buttons at the end only change
        /// colour with the enabled state, since DrawButton handles no input.
        /// </summary>
        private void DrawPanel(SpriteBatch spriteBatch)
        {
            if (!this.ShowElementIcons)
            {
                return;
            }
            // Layout runs before any bounds are read, so the tiles, banner and buttons all use
            // this frame's rectangles.
            this.LayoutPanel();
            // Elapsed seconds drive the pulsing alpha of the selected tile and the banner.
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            this.DrawHeaderBanner(spriteBatch, this.ElementBounds, this.UseAltElements ? StringTable.BiY() : StringTable.Bix(), time);
            // The scaled mouse position is hit-tested against the same rectangles that are drawn,
            // for hover feedback only.
            MouseState mouseState = ScaledMouse.GetScaledState();
            Point point = mouseState.Position;
            foreach (KeyValuePair<ElementType, Rectangle> keyValuePair in this.elementBounds)
            {
                ElementType key = keyValuePair.Key;
                Rectangle bounds = keyValuePair.Value;
                bool selected = key == this.ElementKind;
                bool hovered = bounds.Contains(point);
                Color elementColor = GetElementColor(key);
                if (hovered || selected)
                {
                    Rectangle glowBounds = bounds;
                    glowBounds.Inflate(6, 6);
                    // For the selected tile, sin(time * 4) swings between -1 and 1, so alpha runs
                    // from 0.14 to 0.42 with a period of about 1.57 seconds. A tile that is only
                    // hovered uses a steady 0.26.
                    float glowAlpha = selected ? (0.28f + 0.14f * (float)Math.Sin((double)(time * 4f))) : 0.26f;
                    spriteBatch.Draw(this.pixel, glowBounds, (selected ? this.highlightColor : elementColor) * glowAlpha);
                }
                Rectangle frameBounds = bounds;
                // The frame is drawn 2 pixels larger on each side and then mostly covered by the
                // background, which leaves a 2-pixel border.
                frameBounds.Inflate(2, 2);
                Color frameColor = selected ? this.highlightColor : (hovered ? elementColor : (this.borderColor * 0.7f));
                spriteBatch.Draw(this.pixel, frameBounds, frameColor * (selected ? 1f : 0.8f));
                Color backgroundColor = selected ? new Color(50, 40, 80) : (hovered ? new Color(40, 30, 60) : this.fillColor);
                spriteBatch.Draw(this.pixel, bounds, backgroundColor);
                Rectangle innerBounds = bounds;
                // The inner fill is inset by 3 pixels. Its tint alpha is 0.35 when selected, 0.25
                // when hovered and 0.15 otherwise.
                innerBounds.Inflate(-3, -3);
                spriteBatch.Draw(this.pixel, innerBounds, elementColor * (selected ? 0.35f : (hovered ? 0.25f : 0.15f)));
                Texture2D icon = GetElementTexture(key);
                if (icon != null)
                {
                    // The icon is inset by 8 pixels on every side; a 64-pixel tile gets a 48-pixel
                    // icon.
                    int padding = 8;
                    Rectangle rectangle = new Rectangle(bounds.X + padding, bounds.Y + padding, bounds.Width - padding * 2, bounds.Height - padding * 2);
                    spriteBatch.Draw(icon, rectangle, Color.White);
                }
                else
                {
                    // Without a texture, the tile shows the None string or the enum name, centred
                    // at 0.8 scale, with a black copy offset by 1 pixel as a shadow.
                    string text = (key == ElementType.None) ? StringTable.et() : key.ToString();
                    Vector2 vector = this.font.MeasureString(text) * 0.8f;
                    Vector2 position = new Vector2((float)bounds.X + ((float)bounds.Width - vector.X) / 2f, (float)bounds.Y + ((float)bounds.Height - vector.Y) / 2f);
                    spriteBatch.DrawString(this.font, text, position + new Vector2(1f, 1f), Color.Black * 0.7f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(this.font, text, position, Color.White, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                }
                // Building.ElementName is used only for the selected tile while UseAltElements is
                // set. Other tiles show the enum name, and None uses its table string.
                string text2 = (key == ElementType.None) ? StringTable.et() : (this.UseAltElements && selected ? Building.ElementName(key) : key.ToString());
                float labelScale = 0.7f;
                Vector2 labelSize = this.font.MeasureString(text2) * labelScale;
                // The label sits 2 pixels below the tile's bottom edge and is centred horizontally
                // on it.
                Vector2 position2 = new Vector2((float)bounds.X + ((float)bounds.Width - labelSize.X) / 2f, (float)(bounds.Bottom + 2));
                spriteBatch.DrawString(this.font, text2, position2 + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, text2, position2, selected ? this.highlightColor : Color.White, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            }
            // The confirm button looks enabled only when gold covers GetLimit and ElementKind
            // differs from the target's primary element. With no target, isCurrent is false.
            bool canAfford = GameSession.GetInstance().LocalPlayer.Gold >= this.GetLimit();
            bool isCurrent = this.target != null && this.ElementKind == this.target.PrimaryElement();
            bool enabled = canAfford && !isCurrent;
            this.DrawButton(spriteBatch, this.IconBounds, StringTable.auW(), enabled ? new Color(40, 90, 50) : new Color(50, 50, 50), enabled ? Color.LimeGreen : Color.Gray, point);
            this.DrawButton(spriteBatch, this.LabelBounds, StringTable.auw(), new Color(80, 30, 30), Color.IndianRed, point);
        }

        /// <summary>
        /// Paints a framed banner. Three glow rings at 12, 8 and 4 pixels get stronger toward the
        /// centre, followed by a 2-pixel frame, the fill, a faint shine strip, sparks, eight corner
        /// bars, and the title with two shadows.
        /// </summary>
        private void DrawHeaderBanner(SpriteBatch spriteBatch, Rectangle bounds, string text, float effectState)
        {
            // pulse stays within 0 to 1, so the outer glow alpha moves between 0.10 and 0.15.
            float pulse = 0.5f + 0.5f * (float)Math.Sin((double)(effectState * 2f));
            Rectangle outerGlow = bounds;
            outerGlow.Inflate(12, 12);
            spriteBatch.Draw(this.pixel, outerGlow, this.glowColor * (0.1f + pulse * 0.05f));
            Rectangle middleGlow = bounds;
            middleGlow.Inflate(8, 8);
            spriteBatch.Draw(this.pixel, middleGlow, this.glowColor * 0.16f);
            Rectangle innerGlow = bounds;
            innerGlow.Inflate(4, 4);
            spriteBatch.Draw(this.pixel, innerGlow, this.glowColor * 0.24f);
            Rectangle frame = bounds;
            frame.Inflate(2, 2);
            spriteBatch.Draw(this.pixel, frame, this.borderColor * 0.85f);
            spriteBatch.Draw(this.pixel, bounds, this.fillColor * 0.97f);
            // The shine covers the top fifth of the banner but is never under 4 pixels: a height
            // of 100 gives 20, and a height of 12 gives 4.
            Rectangle shine = new Rectangle(bounds.X, bounds.Y, bounds.Width, Math.Max(4, bounds.Height / 5));
            spriteBatch.Draw(this.pixel, shine, Color.White * 0.03f);
            this.DrawSparks(spriteBatch, bounds, effectState);
            // Each corner gets one horizontal and one vertical 14 by 2 bar that meet at the
            // corner, forming an L bracket.
            int cornerLength = 14;
            int cornerThickness = 2;
            Color color = this.highlightColor * 0.8f;
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, cornerLength, cornerThickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Y, cornerThickness, cornerLength), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerLength, bounds.Y, cornerLength, cornerThickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerThickness, bounds.Y, cornerThickness, cornerLength), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - cornerLength, cornerThickness, cornerLength), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerLength, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), color);
            spriteBatch.Draw(this.pixel, new Rectangle(bounds.Right - cornerThickness, bounds.Bottom - cornerLength, cornerThickness, cornerLength), color);
            float textScale = 1.05f;
            Vector2 vector = this.font.MeasureString(text) * textScale;
            // The title is centred horizontally and sits 8 pixels below the banner's top, not
            // centred vertically.
            Vector2 position = new Vector2((float)bounds.X + ((float)bounds.Width - vector.X) / 2f, (float)(bounds.Y + 8));
            spriteBatch.DrawString(this.font, text, position + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, text, position + new Vector2(1f, 1f), this.glowColor * 0.5f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, text, position, this.highlightColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws a button only and returns nothing; callers hit-test the same bounds separately.
        /// Hovering adds a 5-pixel accent glow, switches the frame to the accent colour, and blends
        /// the fill 25 percent toward the accent.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string text, Color baseColor, Color accentColor, Point mousePoint)
        {
            bool hovered = bounds.Contains(mousePoint);
            if (hovered)
            {
                Rectangle glowBounds = bounds;
                glowBounds.Inflate(5, 5);
                spriteBatch.Draw(this.pixel, glowBounds, accentColor * 0.3f);
            }
            Rectangle frameBounds = bounds;
            frameBounds.Inflate(2, 2);
            spriteBatch.Draw(this.pixel, frameBounds, (hovered ? accentColor : this.borderColor) * 0.8f);
            spriteBatch.Draw(this.pixel, bounds, hovered ? Color.Lerp(baseColor, accentColor, 0.25f) : baseColor);
            Rectangle shine = new Rectangle(bounds.X, bounds.Y, bounds.Width, 2);
            spriteBatch.Draw(this.pixel, shine, Color.White * 0.05f);
            Vector2 vector = this.font.MeasureString(text);
            // The text is centred both ways at unscaled font size, with a 1-pixel black shadow.
            Vector2 position = new Vector2((float)bounds.X + ((float)bounds.Width - vector.X) / 2f, (float)bounds.Y + ((float)bounds.Height - vector.Y) / 2f);
            spriteBatch.DrawString(this.font, text, position + new Vector2(1f, 1f), Color.Black * 0.7f);
            spriteBatch.DrawString(this.font, text, position, hovered ? accentColor : Color.White);
        }

        /// <summary>
        /// Does nothing without a target. HasPendingRefresh serves as the open flag that
        /// DrawOptions and HandleClick check. Resetting animationProgress to 0 makes LayoutOptions
        /// start the panel off the bottom edge. Seeding pendingElementKey with the current
        /// DisplayName, or the fallback string, makes the current choice appear selected.
        /// </summary>
        private void OpenOptions()
        {
            if (this.target == null)
            {
                return;
            }
            this.HasPendingRefresh = true;
            this.animationProgress = 0f;
            this.pendingElementKey = (this.target.DisplayName ?? StringTable.t());
        }

        private void CloseOptions()
        {
            this.HasPendingRefresh = false;
        }

        /// <summary>
        /// Checks run in a fixed order. Without a target the dialog closes. Choosing the current
        /// name posts a message and closes without a charge. Too little gold posts a message and
        /// leaves the dialog open. Otherwise gold is deducted first, then the name is written, the
        /// dialog notified, feedback shown, and finally the dialog closes and the menu is rebuilt.
        /// </summary>
        private void ConfirmSelection()
        {
            if (this.target == null)
            {
                this.CloseOptions();
                return;
            }
            // The same fallback as OpenOptions is used, so a null DisplayName still matches the
            // key seeded when the dialog opened.
            string currentKey = this.target.DisplayName ?? StringTable.t();
            if (this.pendingElementKey == currentKey)
            {
                // Everywhere in this file, a message is paired with a MessageTimes entry of 0,
                // which keeps both lists the same length.
                GameSession.GetInstance().Messages.Add(StringTable.Biy());
                GameSession.GetInstance().MessageTimes.Add(0f);
                this.CloseOptions();
                return;
            }
            int cost = HoverPanel.GetElementLimit(this.pendingElementKey);
            // The cost is looked up from the pending key, so the price shown in DrawOptions and
            // the amount charged come from the same call.
            if (GameSession.GetInstance().LocalPlayer.Gold < cost)
            {
                GameSession.GetInstance().Messages.Add($"{StringTable.Bit()}{cost.ToString(StringTable.DO())}{StringTable.BiZ()}");
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            GameSession.GetInstance().LocalPlayer.Gold -= cost;
            // An empty or null pending key is stored as null, which clears the custom name instead
            // of saving an empty string.
            this.target.DisplayName = (string.IsNullOrEmpty(this.pendingElementKey) ? null : this.pendingElementKey);
            if (GameSession.GetInstance().ActiveDialog != null)
            {
                // The target's cell is found by scanning BuildingsByCell for the entry holding
                // this exact instance. If there is none, FirstOrDefault returns the default pair
                // and its key is Point(0, 0).
                Point cell = GameSession.GetInstance().BuildingsByCell.FirstOrDefault((KeyValuePair<Point, Building> kvp) => kvp.Value == this.target).Key;
                // The name sent to the active dialog gets the same fallback, so a cleared name is
                // sent as the table string and not as null.
                GameSession.GetInstance().ActiveDialog.SendObjectMessage(cell, this.target.CurrentIndex, this.target.DisplayName ?? StringTable.t());
            }
            // The hint shown in the success message is looked up from the pending key, which still
            // holds the value just applied.
            string text = HoverPanel.FindElementName(this.pendingElementKey);
            GameSession.GetInstance().Messages.Add(StringTable.Biz() + text + StringTable.BL());
            GameSession.GetInstance().MessageTimes.Add(0f);
            MouseState mouseState = ScaledMouse.GetScaledState();
            Vector2 position = new Vector2((float)mouseState.X, (float)mouseState.Y);
            FloatingTextManager.Show(StringTable.BJA(), StringTable.BJa(), position, Color.DeepSkyBlue, false, false, null, false, true, 1f, false, 0f);
            this.CloseOptions();
            this.RebuildMenu();
        }

        /// <summary>
        /// Searches ElementLimits in order for an entry whose name equals the key, with null
        /// treated as the fallback string, and returns that entry's hint. With duplicate names the
        /// first match wins; with no match a fixed table string is returned.
        /// </summary>
        private static string FindElementName(string key)
        {
            foreach (ItemEntry entry in HoverPanel.ElementLimits)
            {
                if (entry.name == (key ?? StringTable.t()))
                {
                    return entry.hint;
                }
            }
            return StringTable.asK();
        }

        /// <summary>
        /// Sizes a three-column grid from the number of ElementLimits entries and centres the panel
        /// in the viewport. For 7 entries: rows = ceil(7 / 3) = 3, gridHeight = 3*52 + 2*18 = 192,
        /// panelHeight = 30 + 192 + 22 + 40 + 32 = 316, and panelWidth = 420 + 32 = 452.
        /// </summary>
        private void LayoutOptions()
        {
            int rows = (int)Math.Ceiling((double)((float)HoverPanel.ElementLimits.Length / 3f));
            int padding = 16;
            int gridWidth = 420;
            int gridHeight = rows * 52 + (rows - 1) * 18;
            int titleHeight = 30;
            int buttonHeight = 40;
            int buttonGap = 10;
            // Because gridWidth is fixed at 420, contentWidth is always 420 here.
            int contentWidth = Math.Max(gridWidth, 260);
            int panelWidth = contentWidth + padding * 2;
            int spacing = 22;
            int panelHeight = titleHeight + gridHeight + spacing + buttonHeight + padding * 2;
            Viewport viewport = GameSession.GetScreenViewport();
            int x = (viewport.Width - panelWidth) / 2;
            int y = (viewport.Height - panelHeight) / 2;
            // The panel keeps a 4-pixel margin from the viewport edges. If it is larger than the
            // viewport, Math.Max pins it at 4, so it overflows right or down instead of off the
            // top or left.
            if (x < 4)
            {
                x = 4;
            }
            if (y < 4)
            {
                y = 4;
            }
            if (x + panelWidth > viewport.Width)
            {
                x = Math.Max(4, viewport.Width - panelWidth - 4);
            }
            if (y + panelHeight > viewport.Height)
            {
                y = Math.Max(4, viewport.Height - panelHeight - 4);
            }
            // This is an ease-out slide from below, eased = 1 - (1 - p)^2. At p = 0 the panel
            // starts at the viewport's bottom edge. At p = 0.5, eased is 0.75, so a quarter of the
            // distance is still left. This method only reads animationProgress.
            if (this.animationProgress < 1f)
            {
                float eased = 1f - (1f - this.animationProgress) * (1f - this.animationProgress);
                y += (int)((1f - eased) * (float)(viewport.Height - y));
            }
            this.SlotBounds = new Rectangle(x, y, panelWidth, panelHeight);
            // indexSlots is rebuilt on every call and keyed by ElementLimits index. HandleClick
            // therefore sees the rectangles from the most recent layout.
            this.indexSlots.Clear();
            int gridLeft = x + (panelWidth - gridWidth) / 2;
            int gridTop = y + padding + titleHeight;
            for (int i = 0; i < HoverPanel.ElementLimits.Length; i++)
            {
                int column = i % 3;
                int row = i / 3;
                // Columns are 144 pixels apart with 132-pixel slots, leaving 12-pixel gaps: 2*144
                // + 132 = 420, which fills gridWidth. Rows are 70 apart with 52-pixel slots, which
                // matches the 18-pixel gap used in gridHeight.
                int slotX = gridLeft + column * 144;
                int slotY = gridTop + row * 70;
                this.indexSlots[i] = new Rectangle(slotX, slotY, 132, 52);
            }
            // The two buttons share the content width minus the gap: (420 - 10) / 2 = 205 pixels
            // each. StatBounds on the left confirms, and CostBounds on the right cancels.
            int buttonWidth = (contentWidth - buttonGap) / 2;
            int buttonY = y + panelHeight - padding - buttonHeight;
            this.StatBounds = new Rectangle(x + padding, buttonY, buttonWidth, buttonHeight);
            this.CostBounds = new Rectangle(x + padding + buttonWidth + buttonGap, buttonY, buttonWidth, buttonHeight);
        }

        /// <summary>
        /// Returns true when the click is consumed. It returns false only while the dialog is
        /// closed or the point lies outside the panel. Clicking an entry only stages it, confirm
        /// and cancel act, and any other point inside the panel is still swallowed. Slot tests run
        /// before the buttons.
        /// </summary>
        private bool HandleClick(Point point)
        {
            if (!this.HasPendingRefresh)
            {
                return false;
            }
            if (!this.SlotBounds.Contains(point))
            {
                return false;
            }
            foreach (KeyValuePair<int, Rectangle> keyValuePair in this.indexSlots)
            {
                if (keyValuePair.Value.Contains(point))
                {
                    this.pendingElementKey = HoverPanel.ElementLimits[keyValuePair.Key].name;
                    return true;
                }
            }
            if (this.StatBounds.Contains(point))
            {
                this.ConfirmSelection();
                return true;
            }
            if (this.CostBounds.Contains(point))
            {
                this.CloseOptions();
                return true;
            }
            return true;
        }

        /// <summary>
        /// Draws only while the dialog is open and recomputes the layout each frame. Entry tiles
        /// follow DrawPanel's layering but use each entry's tint, an optional texture looked up by
        /// its name, a shrink-to-fit name, and a cost line.
        /// </summary>
        private void DrawOptions(SpriteBatch spriteBatch)
        {
            if (!this.HasPendingRefresh)
            {
                return;
            }
            this.LayoutOptions();
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            this.DrawHeaderBanner(spriteBatch, this.SlotBounds, StringTable.BJB(), time);
            MouseState mouseState = ScaledMouse.GetScaledState();
            Point point = mouseState.Position;
            foreach (KeyValuePair<int, Rectangle> keyValuePair in this.indexSlots)
            {
                ItemEntry entry = HoverPanel.ElementLimits[keyValuePair.Key];
                Rectangle bounds = keyValuePair.Value;
                bool selected = entry.name == this.pendingElementKey;
                bool hovered = bounds.Contains(point);
                if (hovered || selected)
                {
                    Rectangle glowBounds = bounds;
                    glowBounds.Inflate(6, 6);
                    float glowAlpha = selected ? (0.28f + 0.14f * (float)Math.Sin((double)(time * 4f))) : 0.26f;
                    spriteBatch.Draw(this.pixel, glowBounds, (selected ? this.highlightColor : entry.tint) * glowAlpha);
                }
                Rectangle frameBounds = bounds;
                frameBounds.Inflate(2, 2);
                Color frameColor = selected ? this.highlightColor : (hovered ? entry.tint : (this.borderColor * 0.7f));
                spriteBatch.Draw(this.pixel, frameBounds, frameColor * (selected ? 1f : 0.8f));
                Color backgroundColor = selected ? new Color(50, 40, 80) : (hovered ? new Color(40, 30, 60) : this.fillColor);
                spriteBatch.Draw(this.pixel, bounds, backgroundColor);
                Rectangle innerBounds = bounds;
                innerBounds.Inflate(-3, -3);
                spriteBatch.Draw(this.pixel, innerBounds, entry.tint * (selected ? 0.3f : (hovered ? 0.2f : 0.12f)));
                float textLeft = (float)bounds.X;
                float textWidth = (float)bounds.Width;
                // The null-conditional chain lets a missing session or texture catalog fall back
                // to a text-only tile.
                Texture2D texture = GameSession.GetInstance()?.textures?.GetTextureByName(entry.name);
                if (texture != null)
                {
                    // The square icon is 8 pixels shorter than the slot: a 52-pixel slot gives 44.
                    // Text then starts at X + 53 and has 132 - 44 - 13 = 75 pixels of width.
                    int iconSize = bounds.Height - 8;
                    spriteBatch.Draw(texture, new Rectangle(bounds.X + 5, bounds.Y + 4, iconSize, iconSize), Color.White);
                    textLeft = (float)(bounds.X + iconSize + 9);
                    textWidth = (float)(bounds.Width - iconSize - 13);
                }
                float nameScale = 0.8f;
                Vector2 vector = this.font.MeasureString(entry.hint) * nameScale;
                // A name wider than the text area minus 6 pixels is scaled down in proportion. For
                // example, a width of 90 at scale 0.8 with textWidth 75 becomes 0.8 * 69 / 90,
                // about 0.61.
                if (vector.X > textWidth - 6f)
                {
                    nameScale *= (textWidth - 6f) / vector.X;
                    vector = this.font.MeasureString(entry.hint) * nameScale;
                }
                // A positive cost is formatted with a suffix. Zero or a negative cost shows a
                // separate table string.
                string text = (entry.cost > 0) ? $"{entry.cost.ToString(StringTable.DO())}{StringTable.dU()}" : StringTable.BJb();
                float costScale = 0.62f;
                Vector2 vector2 = this.font.MeasureString(text) * costScale;
                // The name and cost are stacked with a 2-pixel gap, and the pair is centred
                // vertically in the slot.
                float blockHeight = vector.Y + 2f + vector2.Y;
                float top = (float)bounds.Y + ((float)bounds.Height - blockHeight) / 2f;
                Vector2 position = new Vector2(textLeft + (textWidth - vector.X) / 2f, top);
                spriteBatch.DrawString(this.font, entry.hint, position + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, entry.hint, position, selected ? this.highlightColor : Color.White, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
                Vector2 vector3 = new Vector2(textLeft + (textWidth - vector2.X) / 2f, top + vector.Y + 2f);
                // The cost line uses the highlight colour when the player's gold covers it and a
                // muted red otherwise.
                Color org = (GameSession.GetInstance().LocalPlayer.Gold >= entry.cost) ? this.highlightColor : new Color(220, 120, 120);
                spriteBatch.DrawString(this.font, text, vector3 + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, costScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, text, vector3, org, 0f, Vector2.Zero, costScale, SpriteEffects.None, 0f);
            }
            int cost = HoverPanel.GetElementLimit(this.pendingElementKey);
            bool canAfford = GameSession.GetInstance().LocalPlayer.Gold >= cost;
            // The current name is found with the same fallback comparison as ConfirmSelection.
            // ConfirmSelection still re-checks both conditions itself, because the enabled look
            // here changes only colour.
            bool isCurrent = this.target != null && this.pendingElementKey == (this.target.DisplayName ?? StringTable.t());
            bool enabled = canAfford && !isCurrent;
            this.DrawButton(spriteBatch, this.StatBounds, (cost > 0) ? $"{StringTable.BJC()}{cost.ToString(StringTable.DO())}{StringTable.fL()}" : StringTable.BJc(), enabled ? new Color(40, 90, 50) : new Color(50, 50, 50), enabled ? Color.LimeGreen : Color.Gray, point);
            this.DrawButton(spriteBatch, this.CostBounds, StringTable.auw(), new Color(80, 30, 30), Color.IndianRed, point);
        }

        /// <summary>
        /// Compares the target's Kind with a table string and is false without a target.
        /// </summary>
        private bool IsBasicType()
        {
            return this.target != null && this.target.Kind == StringTable.HO();
        }

        /// <summary>
        /// Same test as IsBasicType against a different table string; it is checked only after
        /// IsBasicType fails.
        /// </summary>
        private bool IsAdvancedType()
        {
            return this.target != null && this.target.Kind == StringTable.fa();
        }

        /// <summary>
        /// Does nothing without a Catalog and hides it when there is no target. Basic kinds show an
        /// empty button list. Advanced kinds show the requirement rows, with footer text chosen by
        /// whether the board has a selected link. Any other kind hides the catalog.
        /// </summary>
        private void RefreshSidebar()
        {
            if (this.Catalog == null)
            {
                return;
            }
            if (this.target == null)
            {
                this.Catalog.Hide();
                return;
            }
            if (this.IsBasicType())
            {
                this.Catalog.Show(this.target, StringTable.BJD(), new List<ToolbarButton>(), StringTable.BJd());
                return;
            }
            if (this.IsAdvancedType())
            {
                this.Catalog.Show(this.target, StringTable.BJE(), this.BuildRequirementRows(), (GameSession.GetInstance().Board != null && GameSession.GetInstance().Board.HasSelectedLink) ? StringTable.BJF() : StringTable.BJe());
                return;
            }
            this.Catalog.Hide();
        }

        /// <summary>
        /// Returns an empty list for null. Otherwise the list always starts with survivability and
        /// adds damage only when positive. The timed rate appears when the building is hidden or
        /// regenerates. Armour appears as a rounded percentage: 0.25 gives 25. Icons are null when
        /// no texture catalog exists.
        /// </summary>
        private static List<TextRun> BuildStatLines(Building building)
        {
            List<TextRun> list = new List<TextRun>();
            if (building == null)
            {
                return list;
            }
            ArtCatalog catalog = GameSession.GetInstance()?.textures;
            Color healthColor = new Color(80, 200, 120);
            Color damageColor = new Color(231, 76, 60);
            Color speedColor = new Color(120, 190, 255);
            Color armorColor = new Color(170, 110, 220);
            list.Add(new TextRun($"{building.ComputeSurvivability()}", healthColor, catalog?.GetSprite11()));
            if (building.Damage() > 0L)
            {
                list.Add(new TextRun($"{building.Damage()}", damageColor, catalog?.GetSprite10()));
            }
            if (building.IsHiddenState() || building.Regen() > 0L)
            {
                list.Add(new TextRun(TimeFormatter.FormatRate(building.AttackInterval()), speedColor, catalog?.GetSprite13()));
            }
            if (building.ArmorRating() > 0f)
            {
                list.Add(new TextRun($"{StringTable.bm()}{(int)Math.Round((double)(building.ArmorRating() * 100f))}{StringTable.axo()}", armorColor, catalog?.GetTexture552()));
            }
            return list;
        }

        /// <summary>
        /// Returns null for a null building or blank notes. Notes with at most two lines are
        /// returned unchanged. Longer notes keep only the first two lines, joined by a table
        /// separator: "a\nb\nc" becomes "a", separator, "b".
        /// </summary>
        private static string BuildDescription(Building building)
        {
            if (building == null)
            {
                return null;
            }
            string text = BuildingCodex.GetBuildingNotes(BuildingCodex.ResolveBuildingName(building.Kind));
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            string[] array = text.Split('\n', StringSplitOptions.None);
            if (array.Length <= 2)
            {
                return text;
            }
            return string.Join(StringTable.ch(), array.Take(2));
        }

        /// <summary>
        /// Returns the resolved key in upper case using invariant culture. A null building or an
        /// empty resolution falls back to a fixed table string.
        /// </summary>
        private static string GetTitle(Building building)
        {
            if (building == null)
            {
                return StringTable.jv();
            }
            string text = GameSession.ResolveKey(building.Kind);
            if (!string.IsNullOrEmpty(text))
            {
                return text.ToUpperInvariant();
            }
            return StringTable.jv();
        }

        /// <summary>
        /// Builds three left-side buttons, for Regen, Health and Speed, each with a fixed colour.
        /// IsVisible is true only for the row whose link equals the board's selectedLink, and false
        /// for all three when there is no board.
        /// </summary>
        private List<ToolbarButton> BuildRequirementRows()
        {
            InventoryPanel board = GameSession.GetInstance().Board;
            List<ToolbarButton> list = new List<ToolbarButton>();
            foreach ((string, LinkType, Color) row in new (string, LinkType, Color)[]
            {
                (StringTable.aUy(), LinkType.Regen, Color.OrangeRed),
                (StringTable.aUZ(), LinkType.Health, Color.LimeGreen),
                (StringTable.aUz(), LinkType.Speed, Color.Cyan)
            })
            {
                ToolbarButton button = new ToolbarButton();
                button.Owner = Option.Left;
                button.Name = row.Item1;
                button.Background = row.Item3;
                button.IsVisible = board != null && board.selectedLink == row.Item2;
                // The foreach variable is captured fresh on each iteration, so each button's
                // callback selects its own link type.
                button.Callback = delegate
                {
                    this.SelectMode(row.Item2);
                };
                list.Add(button);
            }
            return list;
        }

        /// <summary>
        /// Ignored without a board or target. It records the target and mode on the board and then
        /// refreshes the sidebar, so the rebuilt rows pick up the new selectedLink.
        /// </summary>
        private void SelectMode(LinkType mode)
        {
            InventoryPanel board = GameSession.GetInstance().Board;
            if (board == null || this.target == null)
            {
                return;
            }
            board.selectedCreature = this.target;
            board.selectedLink = mode;
            this.RefreshSidebar();
        }

        /// <summary>
        /// Makes one right-side button for each non-null item in the target's Effects2, and returns
        /// an empty list without a target or effects. The hover colour comes from rarity. The
        /// tooltip and its border colour are set only when the tooltip is non-empty; otherwise the
        /// tooltip is null and the border is LightGray.
        /// </summary>
        private List<ToolbarButton> BuildEffectRows()
        {
            List<ToolbarButton> list = new List<ToolbarButton>();
            if (this.target?.Effects2 == null)
            {
                return list;
            }
            foreach (ItemDefinition item in this.target.Effects2)
            {
                if (item != null)
                {
                    Color color = GetRarityColor(item.Rarity);
                    string text = null;
                    Color white = Color.LightGray;
                    if (!string.IsNullOrEmpty(item.Tooltip))
                    {
                        text = item.Tooltip;
                        white = item.ColorFor(item.Tooltip);
                    }
                    List<TextRun> lines = BuildStatLines(item);
                    ToolbarButton button = new ToolbarButton();
                    button.Owner = Option.Right;
                    button.Name = item.Name;
                    button.Icon = item.Icon;
                    button.HoverColor = color;
                    button.Tooltip = text;
                    button.BorderColor = white;
                    button.Lines = lines;
                    list.Add(button);
                }
            }
            return list;
        }
    }
}
