/*
 * Builds the action menus this hover panel offers for its current target and lays them out, draws
 * a storage sort dropdown, and runs a naming dialog. The Build*Menu methods fill the shared items
 * and secondaryItems lists. LayoutMenu then turns the visible entries into button rectangles,
 * computes the Slot1–Slot5 column bounds in a bottom-anchored popup, and slides that popup with
 * Progress. IsHovered doubles as the dropdown's open flag and IsKeyHeld as the naming dialog's
 * open flag. The dropdown's toggle depends on Slot1Bounds, so it has no position until a layout
 * has filled that rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud
{
    public partial class HoverPanel
    {
        /// <summary>
        /// Draws one slot. A frame 2px wider on each side goes down first, and the fill is drawn
        /// over it, leaving a 2px border. The border takes the rarity accent only while hovered. A
        /// filled slot gets a faint rarity wash inset 3px and its icon inset 8px per side, so a
        /// 56px slot shows a 40px icon. An empty slot shows emptyLabel centred at 0.6 scale.
        /// </summary>
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, IItem item, string emptyLabel, Point mousePosition, bool highlighted = false)
        {
            bool hovered = bounds.Contains(mousePosition);
            // A null item falls back to borderColor, so the hovered frame still has a colour to
            // use.
            Color accent = item != null ? GetRarityColor(item.Rarity) : borderColor;
            Rectangle frame = bounds;
            frame.Inflate(2, 2);
            spriteBatch.Draw(pixel, frame, (hovered ? accent : borderColor * 0.7f) * 0.9f);
            // The highlighted flag only swaps the fill colour. The frame and contents are drawn
            // the same way either way.
            spriteBatch.Draw(pixel, bounds, highlighted ? new Color(30, 25, 45) : fillColor);
            if (item != null)
            {
                Rectangle inner = bounds;
                inner.Inflate(-3, -3);
                spriteBatch.Draw(pixel, inner, accent * 0.18f);
                if (item.Icon != null)
                {
                    int padding = 8;
                    Rectangle iconBounds = new Rectangle(bounds.X + padding, bounds.Y + padding, bounds.Width - padding * 2, bounds.Height - padding * 2);
                    spriteBatch.Draw(item.Icon, iconBounds, Color.White);
                }
            }
            else
            {
                float scale = 0.6f;
                Vector2 size = font.MeasureString(emptyLabel) * scale;
                Vector2 position = new Vector2(bounds.X + (bounds.Width - size.X) / 2f, bounds.Y + (bounds.Height - size.Y) / 2f);
                spriteBatch.DrawString(font, emptyLabel, position, Color.Gray * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Returns the storage slot size last stored by LayoutMenu when it lays out the storage
        /// grid.
        /// </summary>
        internal int StorageSlotSize()
        {
            return storageSlotSize;
        }

        private void SetStorageSlotSize(int value)
        {
            storageSlotSize = value;
        }

        /// <summary>
        /// Reports the same IsKeyHeld flag that gates HandleNameInput and DrawDialog. It is true
        /// while the naming dialog is open.
        /// </summary>
        internal bool IsNaming()
        {
            return IsKeyHeld;
        }

        /// <summary>
        /// With an active dialog and a session that is not ready, an entry is added only when the
        /// target has a special attack, and its number comes from MaxSpawnInterval. Otherwise a
        /// gray entry with no action is added. In both cases the red closing entry goes last.
        /// </summary>
        private void BuildTargetMenu(int first, int second)
        {
            if (GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().GetIsReady())
            {
                if (target.HasSpecialAttack)
                {
                    items.Add(new MenuItem(StringTable.BJR(), GameSession.GetInstance().MaxSpawnInterval, Color.Gold, () => ResetLayout(), false));
                }
            }
            else
            {
                items.Add(new MenuItem(StringTable.BJr(), 0, Color.Gray, null, false));
            }
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, () => HideOverlay(), true));
        }

        /// <summary>
        /// One inert gray entry with no action, then the red closing entry that calls
        /// HideHighlight.
        /// </summary>
        private void BuildIdleMenu()
        {
            items.Add(new MenuItem(StringTable.BJS(), 0, Color.Gray, null, false));
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, () => HideHighlight(), true));
        }

        /// <summary>
        /// Branches on the target's PrimaryElement cast to int. Zero yields a single purple entry.
        /// Any other value yields a 1000 entry, a 500 entry only without a heavy shield, and a
        /// purple overlay entry. Both branches end with the red closing entry.
        /// </summary>
        private void BuildMainMenu()
        {
            if ((int)target.PrimaryElement() == 0)
            {
                items.Add(new MenuItem(StringTable.BiY(), 0, Color.MediumPurple, () => ShowActions(), false));
            }
            else
            {
                items.Add(new MenuItem(StringTable.BJs(), 1000, Color.Gold, () => ResetView(), false));
                if (!GameSession.GetInstance().HasHeavyShield())
                {
                    items.Add(new MenuItem(StringTable.BiP(), 500, Color.Cyan, () => ResetTargetLinks(), false));
                }
                items.Add(new MenuItem(StringTable.Bix(), 0, Color.MediumPurple, () => ShowOverlay(), false));
            }
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, () => HideTooltip(), true));
        }

        private void BuildCommanderMenu()
        {
            // The context carries owner and playerState. Its methods are passed as the entry
            // actions and read those fields when invoked, so playerState being set after the first
            // entry is added still reaches Demolish.
            MenuContext context = new MenuContext();
            context.owner = this;
            items.Add(new MenuItem(StringTable.aYc(), 0, new Color(120, 205, 255), context.Demolish, false));
            context.playerState = GameSession.GetInstance().GetCurrentScreen();
            // The toggle entry appears only when a current screen exists. Its label and colour
            // follow AutoCastEnabled.
            if (context.playerState != null)
            {
                items.Add(new MenuItem(context.playerState.AutoCastEnabled ? StringTable.BJt() : StringTable.BJT(), 0, context.playerState.AutoCastEnabled ? Color.OrangeRed : Color.LightGreen, context.ToggleEnabled, false));
            }
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, context.RefreshPanel, true));
        }

        /// <summary>
        /// Fills secondaryItems with named, subtitled entries and items with top-level entries.
        /// first and second are concatenated between StringTable.bm() and the label suffixes. The
        /// second entry's number grows with DamageLevel: level 3 gives 2000 + 3 * 200 = 2600.
        /// </summary>
        private void BuildUpgradeMenu(int first, int second)
        {
            secondaryItems.Add(new MenuItem(StringTable.bm() + first + StringTable.hn(), 2000, Color.LimeGreen, () => CancelTarget(), false)
            {
                name = StringTable.ayx(),
                subtitle = StringTable.bm() + first
            });
            int cost = 2000 + target.DamageLevel * 200;
            secondaryItems.Add(new MenuItem(StringTable.bm() + second + StringTable.BJf(), cost, Color.OrangeRed, () => LockTarget(), false)
            {
                name = StringTable.Do(),
                subtitle = StringTable.bm() + second
            });
            secondaryItems.Add(new MenuItem(StringTable.aIc(), 750, Color.Crimson, () => RefreshTarget(), false)
            {
                name = StringTable.aFC(),
                subtitle = StringTable.BJU()
            });
            // Without a heavy shield a cyan entry is added. At EnhanceCount 10 or more it carries
            // 0 and no action; below that it carries 500 and calls ResetTargetState.
            if (!GameSession.GetInstance().HasHeavyShield())
            {
                if (target.EnhanceCount >= 10)
                {
                    secondaryItems.Add(new MenuItem(StringTable.BiP(), 0, Color.Cyan, null, false)
                    {
                        name = StringTable.aIg(),
                        subtitle = StringTable.aYI()
                    });
                }
                else
                {
                    secondaryItems.Add(new MenuItem(StringTable.BiP(), 500, Color.Cyan, () => ResetTargetState(), false)
                    {
                        name = StringTable.aIg(),
                        subtitle = StringTable.BJu()
                    });
                }
            }
            if (target.HasSpecialAttack)
            {
                secondaryItems.Add(new MenuItem(StringTable.Bip(), 1000, Color.Gold, () => ResetOrigin(), false)
                {
                    name = StringTable.eF(),
                    subtitle = StringTable.BJV()
                });
            }
            // The top-level list always starts with the 8000 entry and the swap entry. A third
            // entry is added only while the target is in its hidden state.
            items.Add(new MenuItem(StringTable.Bix(), 8000, Color.MediumPurple, () => HideItems(), false));
            items.Add(new MenuItem(StringTable.BfI(), 0, new Color(150, 120, 230), () => SwapTarget(), false));
            if (target.IsHiddenState())
            {
                items.Add(new MenuItem(StringTable.BJB(), 0, Color.DeepSkyBlue, () => RebuildOverlay(), false));
            }
            // For the two kinds in isLockedKind, both the 30000 entry and the closing entry are
            // left out. The closing entry is also dropped for two further kinds, so for those four
            // kinds this menu has no closing entry.
            bool isLockedKind = target.Kind == StringTable.fb() || target.Kind == StringTable.fC();
            if (!isLockedKind)
            {
                items.Add(new MenuItem(StringTable.alQ(), 30000, Color.Magenta, () => ConfirmTarget(), false));
            }
            if (target.Kind != StringTable.ahH() && target.Kind != StringTable.fH() && !isLockedKind)
            {
                items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, () => HideCursor(), true));
            }
        }

        /// <summary>
        /// TryRunAction runs before the dialog check, so it executes even without an active dialog.
        /// Only when a dialog exists and the call returned true is the cell key of the first
        /// matching building sent, with target.CurrentIndex.
        /// </summary>
        private void ExecuteFirstTarget()
        {
            bool canRun = target.TryRunAction(false, false);
            if (GameSession.GetInstance().ActiveDialog != null & canRun)
            {
                Point key = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(MatchesTargetValue).Key;
                GameSession.GetInstance().ActiveDialog.SendObjectTag(key, StringTable.eF(), target.CurrentIndex);
            }
        }

        /// <summary>
        /// Runs a chain of guards in order. Each guard posts a message with a matching 0f entry in
        /// MessageTimes, keeping the two lists index-aligned, and returns. Only a target that
        /// passes every guard reaches the building lookup and the gold reward.
        /// </summary>
        private void QueueUnitMove()
        {
            if (target == null)
            {
                return;
            }
            if (target.Kind == StringTable.ahH() || target.Kind == StringTable.fH())
            {
                GameSession.GetInstance().Messages.Add(StringTable.BJv());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            if (target.Kind == StringTable.fb() || target.Kind == StringTable.fC())
            {
                GameSession.GetInstance().Messages.Add(StringTable.BJW());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // When both flags are set, the collidable message wins.
            if (target.IsVisible || target.IsCollidable)
            {
                GameSession.GetInstance().Messages.Add(target.IsCollidable ? StringTable.BJX() : StringTable.BJw());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // For the storage kind, the move is refused while target.Effects2 still holds entries.
            if (target.Kind == StringTable.fc() && target.Effects2.Count > 0)
            {
                GameSession.GetInstance().Messages.Add(StringTable.BJx());
                GameSession.GetInstance().MessageTimes.Add(0f);
                return;
            }
            // FirstOrDefault yields a default pair with a null Value when no building matches.
            // That case posts a message, clears the pending entity and dismisses the panel without
            // paying anything.
            KeyValuePair<Point, Building> match = GameSession.GetInstance().BuildingsByCell.FirstOrDefault(MatchesTargetPair);
            if (match.Value == null)
            {
                GameSession.GetInstance().Messages.Add(StringTable.BJY());
                GameSession.GetInstance().MessageTimes.Add(0f);
                GameSession.GetInstance().SetPendingEntity((Building)null);
                Dismiss();
                return;
            }
            // The reward is added before the two branches below, so it is paid in both. Level 5
            // with multiplier 0.75 adds (int)3.75 = 3.
            float multiplier = GameSession.GetInstance().GetMarkedFactor(GameSession.GetInstance().LocalPlayer.Level);
            GameSession.GetInstance().LocalPlayer.Gold += (int)(match.Value.Level() * multiplier);
            // Without a dialog, the building is removed from BuildingsByCell here and the panel
            // closes. With a dialog, only a delete carrying the cell key and the local player's
            // level is sent. The panel and pending entity are left as they are.
            if (GameSession.GetInstance().ActiveDialog == null)
            {
                if (!match.Equals(default(KeyValuePair<Point, Building>)))
                {
                    GameSession.GetInstance().BuildingsByCell.Remove(match.Key);
                }
                GameSession.GetInstance().SetPendingEntity((Building)null);
                Dismiss();
            }
            else
            {
                GameSession.GetInstance().ActiveDialog.SendObjectDelete(match.Key, GameSession.GetInstance().LocalPlayer.Level);
            }
        }

        /// <summary>
        /// Two entries: a gold one that starts a drag and the red closing entry that hides the
        /// menu.
        /// </summary>
        private void BuildReturnMenu()
        {
            items.Add(new MenuItem(StringTable.BJy(), 0, Color.Gold, () => BeginDrag(), false));
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, () => HideMenu(), true));
        }

        /// <summary>
        /// Returns IsHovered, which in this file is the open state of the sort dropdown that
        /// HandleDropdownClick toggles.
        /// </summary>
        internal bool IsDropdownOpen()
        {
            return IsHovered;
        }

        /// <summary>
        /// Empty unless the target is the storage kind and Slot1Bounds has a positive width.
        /// Otherwise the toggle is 80x26, 6px below the grid's top, with its right edge 12px inside
        /// Slot1Bounds.Right.
        /// </summary>
        private Rectangle ToggleBounds()
        {
            if (!(target?.Kind == StringTable.fc()) || Slot1Bounds.Width <= 0)
            {
                return Rectangle.Empty;
            }
            return new Rectangle(Slot1Bounds.Right - 92, Slot1Bounds.Y + 6, 80, 26);
        }

        /// <summary>
        /// Clears the row list first so repeated calls do not pile up rows. The menu hangs 4px
        /// below the toggle, right-aligned to it. With 5 sort options it is 5 * 30 + 8 = 158 tall
        /// and Math.Max(80, 150) = 150 wide. Each row is 142x28, at an offset of 4 + i * 30.
        /// </summary>
        private void LayoutDropdown()
        {
            dropdownItemBounds.Clear();
            Rectangle toggle = ToggleBounds();
            if (toggle == Rectangle.Empty)
            {
                HitBounds = Rectangle.Empty;
                return;
            }
            int rowHeight = 30;
            int menuHeight = ItemGridPanel.sortOptions.Length * rowHeight + 8;
            int menuWidth = Math.Max(toggle.Width, 150);
            HitBounds = new Rectangle(toggle.Right - menuWidth, toggle.Bottom + 4, menuWidth, menuHeight);
            for (int i = 0; i < ItemGridPanel.sortOptions.Length; i++)
            {
                dropdownItemBounds.Add(new Rectangle(HitBounds.X + 4, HitBounds.Y + 4 + i * rowHeight, HitBounds.Width - 8, rowHeight - 2));
            }
        }

        /// <summary>
        /// The toggle is brightened while the mouse is over it or the dropdown is open. The rows
        /// are rebuilt and drawn only while it is open, and they are laid out again each frame so
        /// they follow Slot1Bounds.
        /// </summary>
        internal void DrawDropdownToggle(SpriteBatch spriteBatch)
        {
            if (target?.Kind != StringTable.fc())
            {
                return;
            }
            Rectangle toggle = ToggleBounds();
            if (toggle == Rectangle.Empty)
            {
                return;
            }
            // The mouse state comes from ScaledMouse so it can be compared with these layout
            // rectangles.
            MouseState mouseState = ScaledMouse.GetScaledState();
            bool active = toggle.Contains(mouseState.Position) || IsHovered;
            Rectangle toggleFrame = toggle;
            toggleFrame.Inflate(1, 1);
            spriteBatch.Draw(pixel, toggleFrame, new Color(120, 205, 255) * (active ? 0.9f : 0.5f));
            spriteBatch.Draw(pixel, toggle, new Color(16, 24, 44) * 0.95f);
            string label = StringTable.aZl();
            float labelScale = 0.6f;
            Vector2 labelSize = font.MeasureString(label) * labelScale;
            spriteBatch.DrawString(font, label, new Vector2((float)toggle.Center.X - labelSize.X / 2f, (float)toggle.Center.Y - labelSize.Y / 2f), active ? Color.White : new Color(170, 195, 230), 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            if (!IsHovered)
            {
                return;
            }
            LayoutDropdown();
            Rectangle menuFrame = HitBounds;
            menuFrame.Inflate(2, 2);
            spriteBatch.Draw(pixel, menuFrame, new Color(120, 205, 255) * 0.7f);
            spriteBatch.Draw(pixel, HitBounds, new Color(12, 18, 34) * 0.97f);
            for (int i = 0; i < dropdownItemBounds.Count; i++)
            {
                Rectangle row = dropdownItemBounds[i];
                bool rowHovered = row.Contains(mouseState.Position);
                if (rowHovered)
                {
                    spriteBatch.Draw(pixel, row, new Color(64, 132, 222) * 0.5f);
                }
                // Each option's Item2 is its displayed label. Item1 is the sort key that
                // HandleDropdownClick uses.
                string optionLabel = ItemGridPanel.sortOptions[i].Item2;
                float optionScale = 0.6f;
                Vector2 optionSize = font.MeasureString(optionLabel) * optionScale;
                spriteBatch.DrawString(font, optionLabel, new Vector2(row.X + 10, (float)row.Center.Y - optionSize.Y / 2f), rowHovered ? Color.White : new Color(170, 195, 230), 0f, Vector2.Zero, optionScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Returns true when the click is consumed. A click on the toggle flips the dropdown. While
        /// closed, other clicks pass through. A click on a row sorts target.Effects2 by that
        /// option's key and closes the dropdown. Any other click closes it too, but is consumed
        /// only if it lands inside the menu's padding.
        /// </summary>
        private bool HandleDropdownClick(Point point)
        {
            Rectangle toggle = ToggleBounds();
            if (toggle != Rectangle.Empty && toggle.Contains(point))
            {
                IsHovered = !IsHovered;
                return true;
            }
            if (!IsHovered)
            {
                return false;
            }
            // Rows are laid out again here so hit testing matches the current toggle position,
            // even on a frame where nothing was drawn.
            LayoutDropdown();
            for (int i = 0; i < dropdownItemBounds.Count; i++)
            {
                if (dropdownItemBounds[i].Contains(point))
                {
                    if (target != null)
                    {
                        ItemGridPanel.SortBy<ItemDefinition>(target.Effects2, ItemGridPanel.sortOptions[i].Item1);
                    }
                    IsHovered = false;
                    return true;
                }
            }
            bool insideMenu = HitBounds.Contains(point);
            IsHovered = false;
            return insideMenu;
        }

        /// <summary>
        /// Keys already down in PreviousKeyboard are skipped, so a held key adds one character.
        /// Enter commits, Escape closes without touching FallbackLabel, Back removes the last
        /// character, and other keys append through KeyToText with the shift state. Appends stop
        /// once lastLabel reaches 24 characters. The early returns leave PreviousKeyboard
        /// unchanged.
        /// </summary>
        private void HandleNameInput()
        {
            if (!IsKeyHeld)
            {
                return;
            }
            if (target == null)
            {
                IsKeyHeld = false;
                return;
            }
            KeyboardState state = Keyboard.GetState();
            bool shift = state.IsKeyDown(Keys.LeftShift) || state.IsKeyDown(Keys.RightShift);
            Keys[] pressedKeys = state.GetPressedKeys();
            foreach (Keys key in pressedKeys)
            {
                if (PreviousKeyboard.IsKeyDown(key))
                {
                    continue;
                }
                if (key == Keys.Enter)
                {
                    CommitName();
                }
                else if (key == Keys.Escape)
                {
                    IsKeyHeld = false;
                }
                else if (key == Keys.Back)
                {
                    if (lastLabel.Length > 0)
                    {
                        lastLabel = lastLabel.Substring(0, lastLabel.Length - 1);
                    }
                }
                else if (key == Keys.Space)
                {
                    if (lastLabel.Length < 24)
                    {
                        lastLabel += StringTable.DL();
                    }
                }
                else if (lastLabel.Length < 24)
                {
                    lastLabel += GameSession.GetInstance().KeyToText(key, shift);
                }
            }
            PreviousKeyboard = state;
        }

        private void CommitName()
        {
            // A name that is empty after trimming leaves FallbackLabel as it was, but the dialog
            // still closes.
            string name = lastLabel.Trim();
            if (name.Length > 0 && target != null)
            {
                target.FallbackLabel = name;
            }
            IsKeyHeld = false;
        }

        /// <summary>
        /// Centres a 560x240 panel, lifted 60px, with two 150x44 buttons 18px above its bottom and
        /// 12px either side of centre. On 1920x1080 the panel starts at (680, 360), both buttons
        /// sit at y 538, ClipBounds starts at x 798 and OuterBounds at x 972.
        /// </summary>
        private void LayoutDialog()
        {
            GameSession session = GameSession.GetInstance();
            int panelWidth = 560;
            int panelHeight = 240;
            ContentBounds = new Rectangle((session.ScreenWidth - panelWidth) / 2, (session.ScreenHeight - panelHeight) / 2 - 60, panelWidth, panelHeight);
            int buttonWidth = 150;
            int buttonHeight = 44;
            ClipBounds = new Rectangle(ContentBounds.Center.X - buttonWidth - 12, ContentBounds.Bottom - buttonHeight - 18, buttonWidth, buttonHeight);
            OuterBounds = new Rectangle(ContentBounds.Center.X + 12, ContentBounds.Bottom - buttonHeight - 18, buttonWidth, buttonHeight);
        }

        /// <summary>
        /// Lays out again every frame so the dialog tracks the screen size. The full screen is
        /// dimmed, and the glow alpha pulses between 0.10 and 0.26. The title is drawn twice, with
        /// a 1px black shadow first.
        /// </summary>
        private void DrawDialog(SpriteBatch spriteBatch)
        {
            if (!IsKeyHeld)
            {
                return;
            }
            LayoutDialog();
            GameSession session = GameSession.GetInstance();
            float time = (float)session.GetElapsedTime().TotalSeconds;
            spriteBatch.Draw(pixel, new Rectangle(0, 0, session.ScreenWidth, session.ScreenHeight), Color.Black * 0.55f);
            Rectangle glow = ContentBounds;
            glow.Inflate(6, 6);
            spriteBatch.Draw(pixel, glow, Color.Gold * (0.18f + 0.08f * (float)Math.Sin(time * 2.5f)));
            Rectangle border = ContentBounds;
            border.Inflate(2, 2);
            spriteBatch.Draw(pixel, border, new Color(180, 140, 40));
            spriteBatch.Draw(pixel, ContentBounds, new Color(14, 18, 32) * 0.97f);
            spriteBatch.Draw(pixel, new Rectangle(ContentBounds.X, ContentBounds.Y, ContentBounds.Width, 3), Color.Gold * 0.7f);
            string title = StringTable.BJZ();
            float titleScale = 0.85f;
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2((float)ContentBounds.Center.X - titleSize.X / 2f, ContentBounds.Y + 26);
            spriteBatch.DrawString(font, title, titlePosition + new Vector2(1f, 1f), Color.Black * 0.7f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, titlePosition, Color.Gold, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            Rectangle inputBox = new Rectangle(ContentBounds.X + 40, (int)(titlePosition.Y + titleSize.Y + 14f), ContentBounds.Width - 80, 48);
            Rectangle inputFrame = inputBox;
            inputFrame.Inflate(2, 2);
            spriteBatch.Draw(pixel, inputFrame, new Color(120, 205, 255) * 0.6f);
            spriteBatch.Draw(pixel, inputBox, new Color(8, 10, 20));
            // (int)(time * 2.5) changes every 0.4 seconds, so the suffix after lastLabel
            // alternates between two strings at that rate.
            string inputText = lastLabel + ((int)(time * 2.5f) % 2 == 0 ? StringTable.EK() : StringTable.DL());
            float inputScale = 0.9f;
            Vector2 inputSize = font.MeasureString(inputText) * inputScale;
            spriteBatch.DrawString(font, inputText, new Vector2(inputBox.X + 12, (float)inputBox.Center.Y - inputSize.Y / 2f), Color.White, 0f, Vector2.Zero, inputScale, SpriteEffects.None, 0f);
            string hint = StringTable.BJz();
            float hintScale = 0.55f;
            Vector2 hintSize = font.MeasureString(hint) * hintScale;
            spriteBatch.DrawString(font, hint, new Vector2((float)ContentBounds.Center.X - hintSize.X / 2f, inputBox.Bottom + 10), new Color(150, 170, 200), 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            MouseState mouseState = ScaledMouse.GetScaledState();
            // The gold button uses ClipBounds on the left and the gray one uses OuterBounds on the
            // right. This method only draws them.
            DrawDialogButton(spriteBatch, ClipBounds, StringTable.Bfd(), Color.Gold, mouseState);
            DrawDialogButton(spriteBatch, OuterBounds, StringTable.auw(), new Color(150, 150, 160), mouseState);
        }

        /// <summary>
        /// Hover raises the frame alpha from 0.5 to 0.9 and the fill to full opacity, and switches
        /// the label from the given colour to white.
        /// </summary>
        private void DrawDialogButton(SpriteBatch spriteBatch, Rectangle bounds, string label, Color color, MouseState mouseState)
        {
            bool hovered = bounds.Contains(mouseState.Position);
            Rectangle frame = bounds;
            frame.Inflate(2, 2);
            spriteBatch.Draw(pixel, frame, color * (hovered ? 0.9f : 0.5f));
            spriteBatch.Draw(pixel, bounds, new Color(20, 26, 44) * (hovered ? 1f : 0.92f));
            float scale = 0.7f;
            Vector2 size = font.MeasureString(label) * scale;
            spriteBatch.DrawString(font, label, new Vector2((float)bounds.Center.X - size.X / 2f, (float)bounds.Center.Y - size.Y / 2f), hovered ? Color.White : color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// When popups are enabled, LayoutPanels takes over. Otherwise this builds a full-width
        /// panel anchored to the bottom, falling back to a 1920x1080 screen at scale 1 when no
        /// session exists. On a 1080-high screen, the storage kind gets 10 columns of (540 - 170) /
        /// 10 - 4 = 33px slots. On 720 the formula gives 15, which is clamped up to 20.
        /// </summary>
        private void LayoutMenu()
        {
            if (IsPopupEnabled())
            {
                LayoutPanels();
                return;
            }
            AnchorBounds = Rectangle.Empty;
            GameSession session = GameSession.GetInstance();
            float uiScale = session != null ? session.GetViewScale() : 1f;
            int screenWidth = session != null ? session.ScreenWidth : 1920;
            int screenHeight = session != null ? session.ScreenHeight : 1080;
            int gap = Math.Max(10, (int)(16f * uiScale));
            int margin = Math.Max(12, (int)(20f * uiScale));
            string title = target == null ? StringTable.t() : (target.IsDefaultType() ? target.DescribeElement() : target.Kind);
            int titleHeight = (int)(font.MeasureString(title) * 1.05f).Y + 16;
            int slotSize = 56;
            int slotGap = 10;
            int columns = 3;
            if (target != null && target.Kind == StringTable.fc())
            {
                columns = 10;
                slotGap = 4;
                int visibleRows = (int)Math.Ceiling(10.0);
                slotSize = Math.Clamp((screenHeight / 2 - 170) / visibleRows - 4, 20, 36);
                // After this, StorageSlotSize() returns this slot size.
                SetStorageSlotSize(slotSize);
            }
            int capacity = target != null ? target.GetCapacity() : 0;
            // There is always at least one row, even at capacity 0. A capacity of 25 in 3 columns
            // gives 9 rows.
            int rows = Math.Max(1, (int)Math.Ceiling((float)capacity / (float)columns));
            // Three 56px columns with a 10px gap give 3 * 66 - 10 + 30 = 218 wide. The height is
            // 48 + rows * 66 - 10 + 15.
            int gridWidth = columns * (slotSize + slotGap) - slotGap + 30;
            int gridHeight = 48 + rows * (slotSize + slotGap) - slotGap + 15;
            int statsWidth = Math.Max(72, (int)(104f * uiScale));
            Point heldSize = ItemGridPanel.MeasureHeldPanelSize(uiScale);
            int heldWidth = heldSize.X;
            int heldHeight = heldSize.Y;
            int sideWidth = ItemGridPanel.MeasureHeldPanelWidth(uiScale);
            int buttonWidth = Math.Max(150, (int)(196f * uiScale));
            int buttonHeight = Math.Max(30, (int)(38f * uiScale));
            int buttonGap = Math.Max(5, (int)(7f * uiScale));
            int visibleCount = 0;
            foreach (MenuItem item in items)
            {
                if (item.IsVisible)
                {
                    visibleCount++;
                }
            }
            int panelWidth = screenWidth - margin * 2;
            // Buttons stack up to four per column and overflow into further columns: 7 visible
            // entries give 4 rows and 2 columns.
            int buttonRows = Math.Min(4, Math.Max(1, visibleCount));
            int buttonColumnHeight = buttonRows * (buttonHeight + buttonGap) - buttonGap;
            int bodyHeight = Math.Max(buttonColumnHeight, Math.Max(gridHeight, heldHeight));
            int innerHeight = titleHeight + bodyHeight + gap * 2;
            // This scale sets the frame inset, the corner radius and both paddings, which the
            // sizing below relies on.
            fadeSpeed = GetScale();
            int frameInset = PanelRenderer.ComputeFrameInset(fadeSpeed);
            int cornerRadius = PanelRenderer.ComputeCornerRadius(fadeSpeed);
            int topPadding = frameInset + (int)(10f * fadeSpeed);
            int bottomPadding = frameInset + (int)(10f * fadeSpeed);
            // The panel never exceeds half the screen height, which can leave too little room for
            // the padding.
            int panelHeight = Math.Min(innerHeight + topPadding + bottomPadding, screenHeight / 2);
            int panelX = margin;
            int restingY = screenHeight - panelHeight - margin;
            // Quadratic ease-out of Progress. At 0 the panel sits a full height plus margin below
            // its resting place, at 1 it rests, and at 0.5 the eased value is 0.75, so a quarter
            // of that offset remains.
            float eased = 1f - (1f - Progress) * (1f - Progress);
            int slideOffset = (int)((1f - eased) * (float)(panelHeight + margin));
            int panelY = restingY + slideOffset;
            PopupBounds = new Rectangle(panelX, panelY, panelWidth, panelHeight);
            int sideInset = frameInset + cornerRadius;
            int spareHeight = panelHeight - innerHeight;
            int paddingTotal = topPadding + bottomPadding;
            // When the height cap eats into the padding, both paddings shrink by the same ratio. A
            // negative spare height shrinks them to 0.
            if (paddingTotal > 0 && spareHeight < paddingTotal)
            {
                float shrink = Math.Max(0f, (float)spareHeight) / (float)paddingTotal;
                topPadding = (int)((float)topPadding * shrink);
                bottomPadding = (int)((float)bottomPadding * shrink);
            }
            int contentWidth = Math.Max(0, panelWidth - sideInset * 2);
            int contentHeight = Math.Max(0, panelHeight - topPadding - bottomPadding);
            contentBounds = new Rectangle(panelX + sideInset, panelY + topPadding, contentWidth, contentHeight);
            int fixedWidth = sideWidth + gap + heldWidth + gap + statsWidth + gap + gridWidth;
            // The grid, stats, held and side columns are packed from the right edge. Buttons get
            // what is left, and narrow down to no less than 90px when more than one column must
            // fit.
            int buttonAreaWidth = contentBounds.Width - fixedWidth - gap * 3;
            int buttonColumns = Math.Max(1, (int)Math.Ceiling((float)visibleCount / (float)buttonRows));
            int fittedButtonWidth = (buttonAreaWidth - (buttonColumns - 1) * buttonGap) / Math.Max(1, buttonColumns);
            if (fittedButtonWidth < buttonWidth)
            {
                buttonWidth = Math.Max(90, fittedButtonWidth);
            }
            int buttonsWidth = buttonColumns * (buttonWidth + buttonGap) - buttonGap;
            int columnTop = contentBounds.Y + titleHeight;
            int gridX = contentBounds.Right - gridWidth - gap;
            int statsX = gridX - gap - statsWidth;
            int heldX = statsX - gap - heldWidth;
            int sideX = heldX - gap - sideWidth;
            int buttonsX = contentBounds.X + gap;
            int buttonsTop = contentBounds.Y + titleHeight;
            int detailsWidth = heldWidth;
            int detailsX = sideX - gap - detailsWidth;
            int detailsMinX = buttonsX + buttonsWidth + gap;
            // slack is the free space between the last button column and the details column. With
            // secondary items, details first takes half of it, at most doubling its width.
            // Whatever remains is split so buttons move right and every right-hand column moves
            // left by the other half. Negative slack pins details to its minimum x and narrows it.
            int slack = detailsX - detailsMinX;
            if (secondaryItems.Count > 0 && slack > 0)
            {
                int extraWidth = Math.Min(slack / 2, detailsWidth);
                detailsWidth += extraWidth;
                detailsX -= extraWidth;
                slack -= extraWidth;
            }
            if (slack > 0)
            {
                int leftShift = slack / 2;
                int rightShift = slack - leftShift;
                buttonsX += leftShift;
                detailsX -= rightShift;
                sideX -= rightShift;
                heldX -= rightShift;
                statsX -= rightShift;
                gridX -= rightShift;
            }
            else if (slack < 0)
            {
                detailsX = detailsMinX;
                detailsWidth = sideX - gap - detailsX;
            }
            Slot1Bounds = new Rectangle(gridX, columnTop, gridWidth, gridHeight);
            Slot2Bounds = new Rectangle(statsX, columnTop, statsWidth, gridHeight);
            Slot3Bounds = new Rectangle(heldX, columnTop, heldWidth, heldHeight);
            Slot4Bounds = new Rectangle(sideX, columnTop, sideWidth, heldHeight);
            int index = 0;
            foreach (MenuItem item in items)
            {
                if (item.IsVisible)
                {
                    // Buttons fill column by column: with 4 rows, index 5 lands in column 1, row
                    // 1.
                    int column = index / buttonRows;
                    int row = index % buttonRows;
                    item.Bounds = new Rectangle(buttonsX + column * (buttonWidth + buttonGap), buttonsTop + row * (buttonHeight + buttonGap), buttonWidth, buttonHeight);
                    index++;
                }
            }
            // The details area runs from the button top to the content bottom less one gap.
            // Negative sizes are clamped to 0.
            int detailsHeight = contentBounds.Bottom - gap - buttonsTop;
            Slot5Bounds = new Rectangle(detailsX, buttonsTop, Math.Max(0, detailsWidth), Math.Max(0, detailsHeight));
        }
    }
}
