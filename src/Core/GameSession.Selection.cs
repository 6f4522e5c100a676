/*
 * Draws the card for the building targeted by the action panel, runs the flow that moves one
 * building to another grid cell, and handles box selection of units and sending them to a point
 * chosen on the minimap. A move starts in BeginMove, which checks the building and stores it as
 * pending. UpdatePendingMove is polled with the current and previous mouse state; it cancels on a
 * right press or finishes on a left release through CompletePendingMove, which checks range and
 * gold and then calls either ActiveDialog.SendTileChange or TryMoveUnit. TryMoveUnit keeps
 * BuildingsByCell and each building's Position and tile in step, and swaps two buildings when the
 * target cell is taken. HandleSelectionDrag arms a box on a press, marks it moved past 12 pixels
 * and, on release, shows the largest same-kind group. Listeners holds the units picked by
 * SelectUnits, and while it is non-empty ProcessPointerInput sends minimap clicks to
 * SetDestination instead of handling panel drags.
 */
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Enemy = Effects2.Enemy;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// Draws a portrait, a title, a divider and a grid of GetCapacity() slots tinted by the
        /// rarity of the items in Effects2. A second pass over the same slot geometry stores the
        /// filled slot under the pointer in hoveredUnit and hoverPosition, unless an item is being
        /// dragged. Nothing in this method resets hoveredUnit.
        /// </summary>
        public void DrawUnitCard()
        {
            // A null Actions counts the same as having no target, and nothing is drawn in either
            // case.
            Building building = this.Actions?.Target;
            if (building == null)
            {
                return;
            }
            Color accent = new Color(120, 205, 255);
            Color border = new Color(30, 60, 120);
            Color background = new Color(12, 18, 34);
            int slotSize = 56;
            int slotGap = 10;
            int columns = 3;
            int padding = 15;
            // Buildings whose Kind equals StringTable.fc() get a denser grid: slots sized by
            // StorageSlotSize (or 32 when Actions is null), 4-pixel gaps and 10 columns instead of
            // 56-pixel slots in 3 columns.
            bool isStorage = building.Kind == StringTable.fc();
            if (isStorage)
            {
                slotSize = this.Actions?.StorageSlotSize() ?? 32;
                slotGap = 4;
                columns = 10;
            }
            // Every later position (title, divider, grid) is relative to this panel; the fixed
            // rectangle is used only when Actions is null.
            Rectangle panel = ((this.Actions != null) ? this.Actions.Slot1Bounds : new Rectangle(360, 70, 218, 200 ));
            this.ListHeight = panel.X;
            // Without Actions the portrait is Rectangle.Empty, whose zero width skips the whole
            // portrait block.
            Rectangle portrait = ((this.Actions != null) ? this.Actions.Slot2Bounds : Rectangle.Empty);
            if (portrait.Width > 0)
            {
                Rectangle frame = portrait;
                frame.Inflate(2, 2);
                this.spriteBatch.Draw(this.textures.GetTexture01(), frame, border * 0.7f);
                this.spriteBatch.Draw(this.textures.GetTexture01(), portrait, background * 0.9f);
                if (building.Sprite != null)
                {
                    Texture2D sprite = building.Sprite;
                    // The scale fits the sprite with 8 pixels spare on each side and 34 pixels of
                    // height reserved for the top offset and the kind label. Example: a 120x150
                    // portrait and a 64x64 sprite give min(104/64, 116/64) = 1.625, so the sprite
                    // is drawn at 104x104.
                    float spriteScale = Math.Min((float)(portrait.Width - 16) / sprite.Width, (float)(portrait.Height - 34) / sprite.Height);
                    // A portrait narrower than 16 or shorter than 34 pixels would give a negative
                    // scale; the clamp keeps the drawn size non-negative.
                    spriteScale = Math.Max(0.01f, spriteScale);
                    int spriteWidth = (int)(sprite.Width * spriteScale);
                    int spriteHeight = (int)(sprite.Height * spriteScale);
                    Rectangle spriteRect = new Rectangle(portrait.X + (portrait.Width - spriteWidth) / 2, portrait.Y + 10, spriteWidth, spriteHeight);
                    this.spriteBatch.Draw(sprite, spriteRect, Color.White);
                    // The particle overlay is drawn only when ParticleField's target is this same
                    // building object.
                    if (ParticleField.Target() == building)
                    {
                        ParticleField.DrawInRect(this.spriteBatch, spriteRect);
                    }
                }
                string kindText = building.Kind;
                float kindScale = 0.6f;
                Vector2 kindSize = this.Font.MeasureString(kindText) * kindScale;
                // The kind label is centred horizontally with its bottom 6 pixels above the
                // portrait's lower edge.
                Vector2 kindPos = new Vector2(portrait.X + (portrait.Width - kindSize.X) / 2f, portrait.Bottom - kindSize.Y - 6f);
                this.spriteBatch.DrawString(this.Font, kindText, kindPos, accent, 0f, Vector2.Zero, kindScale, SpriteEffects.None, 0f);
            }
            // capacity sets how many slots both loops below walk. Storage titles are built from
            // the label, the current item count and the constant 100, joined by string-table
            // pieces; other kinds use one fixed table string.
            int capacity = building.GetCapacity(); string title = (isStorage ? $"{building.FallbackLabel}{StringTable.fG()}{building.Effects2.Count}{StringTable.cp()}{100}{StringTable.cd()}" : StringTable.dW());
            float titleScale = (isStorage ? 1f : 1f);
            // Non-storage titles are centred using SubtitleSize, read right after this call,
            // rather than measuring the title string itself.
            this.MeasureLabels();
            Vector2 titleSize = ((!isStorage) ? (this.SubtitleSize * titleScale) : (this.Font.MeasureString(title) * titleScale)); Vector2 titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 10);
            // The shadow copy is drawn first, 1 pixel down and right at 60% black, so the accent
            // text lands on top of it.
            this.spriteBatch.DrawString(this.Font, title, titlePos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            this.spriteBatch.DrawString(this.Font, title, titlePos, accent, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            // The divider sits 6 pixels under the title and spans 60% of the panel width, centred.
            int dividerY = (int)(titlePos.Y + titleSize.Y + 6f); int dividerWidth = (int)(panel.Width * 0.6f);
            Rectangle divider = new Rectangle(panel.X + (panel.Width - dividerWidth) / 2, dividerY, dividerWidth, 1);
            this.spriteBatch.Draw(this.textures.GetTexture01(), divider, accent * 0.3f);
            // The grid starts padding pixels in from the panel's left edge and 12 below the
            // divider. The mouse is read once in scaled coordinates and reused by both slot
            // passes.
            int gridX = panel.X + padding; int gridY = dividerY + 12; MouseState mouse = ScaledMouse.GetScaledState(); Vector2 mousePos = new Vector2(mouse.X, mouse.Y);
            for (int i = 0; i < capacity; i++)
            {
                // The slot index maps row-major onto the grid. With 3 columns, 56-pixel slots and
                // 10-pixel gaps, i = 4 gives column 1 and row 1, which is 66 pixels right of and
                // below the grid origin. Indexes at or past Effects2.Count are empty slots.
                int column = i % columns; int row = i / columns; Rectangle slot = new Rectangle(gridX + column * (slotSize + slotGap), gridY + row * (slotSize + slotGap), slotSize, slotSize); bool hovered = slot.Contains(mousePos); bool filled = i < building.Effects2.Count;
                // The glow is drawn before the outline and fill so it shows only as a 4-pixel rim
                // around the slot, and only on filled slots.
                if (hovered && filled) {
                    Rectangle glow = slot;
                    glow.Inflate(4, 4);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), glow, accent * 0.4f);
                }

                Rectangle outline = slot;
                outline.Inflate(2, 2); Color outlineColor = ((hovered && filled) ? accent : (border * 0.5f));
                this.spriteBatch.Draw(this.textures.GetTexture01(), outline, outlineColor * 0.8f); Color fill = background * 0.8f;
                if (filled)
                {
                    // Rarities without a case fall back to the same tint used for empty slots.
                    fill = building.Effects2[i].Rarity switch
                    {
                        EvvaBex.Interfaces.rarity.COMMON => new Color(60, 60, 60),
                        EvvaBex.Interfaces.rarity.RARE => new Color(30, 50, 80),
                        EvvaBex.Interfaces.rarity.MYTHIC => new Color(50, 30, 70),
                        EvvaBex.Interfaces.rarity.LEGENDARY => new Color(70, 45, 20),
                        EvvaBex.Interfaces.rarity.GODLY => new Color(70, 20, 30),
                        EvvaBex.Interfaces.rarity.CURSED => new Color(45, 12, 60),
                        _ => background * 0.8f,
                    };
                }

                this.spriteBatch.Draw(this.textures.GetTexture01(), slot, fill);
                // Empty slots get eight 1-pixel strokes, each 6 pixels long, forming an L-shaped
                // bracket at every corner.
                if (!filled) {
                    int corner = 6;
                    Color cornerColor = border * 0.3f;
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.X, slot.Y, corner, 1), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.X, slot.Y, 1, corner), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.Right - corner, slot.Y, corner, 1), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.Right - 1, slot.Y, 1, corner), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.X, slot.Bottom - 1, corner, 1), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.X, slot.Bottom - corner, 1, corner), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.Right - corner, slot.Bottom - 1, corner, 1), cornerColor);
                    this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(slot.Right - 1, slot.Bottom - corner, 1, corner), cornerColor);
                }

                if (filled)
                {
                    // The icon is inset 4 pixels on every side of the slot.
                    global::Items.ItemDefinition item = building.Effects2[i]; Rectangle iconRect = slot; iconRect.Inflate(-4, -4);
                    this.spriteBatch.Draw(item.Icon, iconRect, Color.White);
                    // Common and unlisted rarities map to Transparent, which skips the overlay.
                    // The other rarities wash the whole slot at 10% alpha, on top of the icon.
                    Color rarityGlow = item.Rarity switch
                    {
                        EvvaBex.Interfaces.rarity.RARE => Color.DeepSkyBlue,
                        EvvaBex.Interfaces.rarity.MYTHIC => Color.MediumPurple,
                        EvvaBex.Interfaces.rarity.LEGENDARY => Color.Orange,
                        EvvaBex.Interfaces.rarity.GODLY => Color.Crimson,
                        EvvaBex.Interfaces.rarity.CURSED => Color.DarkOrchid,
                        _ => Color.Transparent,
                    }; if (rarityGlow != Color.Transparent)
                    {
                        Rectangle glowRect = slot;
                        this.spriteBatch.Draw(this.textures.GetTexture01(), glowRect, rarityGlow * 0.1f);
                    }
                }
            }

            // No hover target is recorded while an item is dragged, either from this session's
            // DraggedItem or from the HUD.
            if (this.DraggedItem != null || (this.Hud?.IsDragging() ?? false))
            {
                return;
            }
            // The first filled slot under the pointer wins. Hover is also suppressed while the
            // action dropdown is open or naming is in progress, and the hover position is placed
            // 10 pixels right of the slot.
            for (int i = 0; i < capacity; i++)
            {
                int column = i % columns; int row = i / columns; Rectangle slot = new Rectangle(gridX + column * (slotSize + slotGap), gridY + row * (slotSize + slotGap), slotSize, slotSize);
                if (!slot.Contains(mousePos) || i >= building.Effects2.Count || (this.Actions?.IsDropdownOpen() ?? false) || (this.Actions?.IsNaming() ?? false))
                {
                    continue;
                }
                this.hoveredUnit = building.Effects2[i];
                this.hoverPosition = new Vector2(slot.Right + 10, slot.Y);
                break;
            }
        }

        /// <summary>
        /// Refuses disabled buildings, three reserved kinds and buildings whose Group differs from
        /// the local player's Level, posting a message for each case. Otherwise it stores the
        /// building and its origin cell and sets hasPendingMove so that UpdatePendingMove starts
        /// acting on it.
        /// </summary>
        public void BeginMove(Building building, Point origin)
        {
            if (building.IsDisabled)
            {
                // Each message is appended together with a MessageTimes entry starting at 0, so
                // the two lists stay index-aligned throughout this file.
                this.Messages.Add(StringTable.fg()); this.MessageTimes.Add(0f);
                return;
            }
            if (building.Kind == StringTable.fH())
            {
                this.Messages.Add(StringTable.fh()); this.MessageTimes.Add(0f);
                return;
            }
            if (building.Kind == StringTable.fb() || building.Kind == StringTable.fC())
            {
                this.Messages.Add(StringTable.fI()); this.MessageTimes.Add(0f);
                return;
            }
            if (building.Group != this.LocalPlayer.Level)
            {
                this.Messages.Add(StringTable.fi()); this.MessageTimes.Add(0f);
                return;
            }
            this.pendingUnit = building;
            this.pendingOrigin = origin;
            this.hasPendingMove = true;
            this.SetPendingEntity((Building)null);
        }

        /// <summary>
        /// Edges are found by comparing against PreviousMouse, so that field must hold the previous
        /// frame's state. The right-press check comes first, so a frame that has both a right press
        /// and a left release cancels the move.
        /// </summary>
        public void UpdatePendingMove()
        {
            if (!this.hasPendingMove || this.pendingUnit == null)
            {
                return;
            }
            MouseState mouse = ScaledMouse.GetScaledState();
            if (mouse.RightButton == ButtonState.Pressed && this.PreviousMouse.RightButton == ButtonState.Released)
            {
                this.CancelPendingMove();
                return;
            }
            if (mouse.LeftButton == ButtonState.Released && this.PreviousMouse.LeftButton == ButtonState.Pressed)
            {
                this.CompletePendingMove();
            }
        }

        /// <summary>
        /// Gold is deducted only inside TryMoveUnit, so cancelling has nothing to give back.
        /// </summary>
        private void CancelPendingMove()
        {
            this.hasPendingMove = false;
            this.pendingUnit = null;
            this.Messages.Add(StringTable.fJ()); this.MessageTimes.Add(0f);
        }

        private void CompletePendingMove()
        {
            if (!this.hasPendingMove || this.pendingUnit == null)
            {
                return;
            }
            MouseState mouse = ScaledMouse.GetScaledState();
            // The cursor goes from screen to world through the camera and then to a grid cell; a
            // cell outside the grid cancels the move without a message.
            Vector2 worldPos = this.Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            Point cell = this.ToCellPoint(worldPos);
            if (cell.X < 0 || cell.X >= this.Grid.GetWidth() || cell.Y < 0 || cell.Y >= this.Grid.GetHeight())
            {
                this.CancelPendingMove();
                return;
            }
            if (!this.Grid.IsFree(cell.X, cell.Y))
            {
                this.Messages.Add(StringTable.fj()); this.MessageTimes.Add(0f);
                this.CancelPendingMove();
                return;
            }
            // Dropping the building back on its origin ends the move with no message and no cost.
            if (cell == this.pendingOrigin)
            {
                this.hasPendingMove = false;
                this.pendingUnit = null;
                return;
            }
            // The hero's cell comes from truncating position divided by tile size, and the target
            // must lie within Manhattan distance 10. Example: hero at (5,5) and target at (12,9)
            // gives 7 + 4 = 11, which is rejected.
            Point heroCell = new Point((int)(this.LocalPlayer.Position.X / this.Grid.GetTileSize()), (int)(this.LocalPlayer.Position.Y / this.Grid.GetTileSize()));
            if (Math.Abs(cell.X - heroCell.X) + Math.Abs(cell.Y - heroCell.Y) > 10)
            {
                this.Messages.Add(StringTable.fK()); this.MessageTimes.Add(0f);
                this.CancelPendingMove();
                return;
            }
            // This only checks that 5000 gold is available; the gold itself is taken in
            // TryMoveUnit when the owner is the local player.
            if (this.LocalPlayer.Gold < 5000)
            {
                this.Messages.Add(StringTable.fk() + 5000 + StringTable.fL()); this.MessageTimes.Add(0f);
                this.CancelPendingMove();
                return;
            }
            // With an active dialog the change is sent through SendTileChange instead of being
            // applied here. The pending state is cleared on both paths, whatever TryMoveUnit
            // returns.
            if (this.ActiveDialog != null)
            {
                this.ActiveDialog.SendTileChange(this.pendingOrigin, cell, this.LocalPlayer.Level);
            }
            else
            {
                this.TryMoveUnit(this.pendingOrigin, cell, this.LocalPlayer.Level);
            }
            this.hasPendingMove = false;
            this.pendingUnit = null;
        }

        /// <summary>
        /// Moves the building at from into to, or swaps it with the building already there. It
        /// returns false with nothing changed when from is empty, the owner differs, either
        /// building is disabled or of a reserved kind, or a target check fails. On success it plays
        /// a sound, posts a message, charges 5000 gold when owner is the local player's Level and
        /// calls ResetStats on every building.
        /// </summary>
        public bool TryMoveUnit(Point from, Point to, int owner)
        {
            Building unit;
            if (!this.BuildingsByCell.TryGetValue(from, out unit))
            {
                return false;
            }
            if (unit.Group != owner)
            {
                return false;
            }
            if (unit.IsDisabled || unit.Kind == StringTable.fH() || unit.Kind == StringTable.fb() || unit.Kind == StringTable.fC())
            {
                return false;
            }
            // Each of these three checks on the target cell rejects the move with its own message
            // when it returns true.
            if (this.IsBoardCell(to))
            {
                this.Messages.Add(StringTable.fl()); this.MessageTimes.Add(0f);
                return false;
            }
            if (this.IsWalkable(to, unit.Group))
            {
                this.Messages.Add(StringTable.fM()); this.MessageTimes.Add(0f);
                return false;
            }
            if (this.IsOutsideBoard(to))
            {
                this.Messages.Add(StringTable.fm()); this.MessageTimes.Add(0f);
                return false;
            }
            Building other;
            if (this.BuildingsByCell.TryGetValue(to, out other))
            {
                // A disabled or reserved-kind building at the target cannot be displaced, so the
                // swap is refused.
                if (other.IsDisabled || other.Kind == StringTable.fH() || other.Kind == StringTable.fb() || other.Kind == StringTable.fC())
                {
                    this.Messages.Add(StringTable.fN()); this.MessageTimes.Add(0f);
                    return false;
                }
                // Both entries are removed and then written back crosswise, so each cell ends up
                // mapped to the building whose Position and TilePoint now point at it.
                this.BuildingsByCell.Remove(from);
                this.BuildingsByCell.Remove(to);
                // Position is the tile's top-left pixel: cell (3,2) with 64-pixel tiles gives
                // (192,128).
                unit.Position = new Vector2(to.X * this.Grid.GetTileSize(), to.Y * this.Grid.GetTileSize());
                unit.TilePoint(to);
                other.Position = new Vector2(from.X * this.Grid.GetTileSize(), from.Y * this.Grid.GetTileSize());
                other.TilePoint(from);
                this.BuildingsByCell[to] = unit;
                this.BuildingsByCell[from] = other;
                global::Effects2.AudioManager.PlaySoundAt(this.EffectHost.Effect25(), 2.5f, unit.Position, this.Camera2.Position, 5000f);
                this.Messages.Add(StringTable.fn() + unit.Kind + StringTable.fO() + other.Kind + StringTable.fo()); this.MessageTimes.Add(0f);
                if (owner == this.LocalPlayer.Level)
                {
                    this.LocalPlayer.Gold -= 5000;
                }
            }
            else
            {
                this.BuildingsByCell.Remove(from);
                unit.Position = new Vector2(to.X * this.Grid.GetTileSize(), to.Y * this.Grid.GetTileSize());
                unit.TilePoint(to);
                this.BuildingsByCell[to] = unit;
                global::Effects2.AudioManager.PlaySoundAt(this.EffectHost.Effect25(), 2.5f, unit.Position, this.Camera2.Position, 5000f);
                this.Messages.Add(StringTable.fP() + unit.Kind + StringTable.fo()); this.MessageTimes.Add(0f);
                if (owner == this.LocalPlayer.Level)
                {
                    this.LocalPlayer.Gold -= 5000;
                }
            }
            // Stats are reset on every building, not only the one or two that moved; null entries
            // are skipped.
            foreach (Building building in this.BuildingsByCell.Values)
            {
                building?.ResetStats();
            }
            return true;
        }

        /// <summary>
        /// A null argument returns early, so unlike SelectUnits with an empty list it leaves the
        /// current selection untouched.
        /// </summary>
        internal void SelectUnit(Building unit)
        {
            if (unit == null)
            {
                return;
            }
            this.SelectUnits(new List<Building> { unit });
        }

        /// <summary>
        /// Replaces the selection with the given units that are non-null, have health and are
        /// playable, with duplicates skipped. A non-empty result expands the minimap and re-lays it
        /// out. A null or fully filtered list still clears Listeners but leaves the minimap as it
        /// was.
        /// </summary>
        internal void SelectUnits(List<Building> units)
        {
            this.Listeners.Clear();
            if (units != null)
            {
                foreach (Building unit in units)
                {
                    if (unit != null && unit.HasHealth() && unit.IsPlayable() && !this.Listeners.Contains(unit))
                    {
                        this.Listeners.Add(unit);
                    }
                }
            }
            if (this.Listeners.Count == 0) {
                return;
            }
            if (this.Minimap != null) {
                this.Minimap.IsExpanded = true;
                this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
            }
        }

        /// <summary>
        /// Returns whether anything was selected. Clearing also collapses the minimap and re-lays
        /// it out.
        /// </summary>
        internal bool ClearSelection() {
            if (this.Listeners.Count == 0) {
                return false;
            }
            this.Listeners.Clear();
            if (this.Minimap != null) {
                this.Minimap.IsExpanded = false;
                this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
            }
            return true;
        }

        /// <summary>
        /// Gives each living selected unit the destination, where null clears it. Living enemies
        /// whose MarkedTarget is one of the selected units are pointed at the same spot. The
        /// selection is then cleared, so each order uses it up.
        /// </summary>
        private void SetDestination(Vector2? destination)
        {
            foreach (Building unit in this.Listeners)
            {
                if (unit != null && unit.HasHealth())
                {
                    unit.Destination = destination;
                }
            }
            Dictionary<int, Enemy> enemies = this.ActiveLevel?.GetEnemies();
            if (enemies != null)
            {
                foreach (Enemy enemy in enemies.Values)
                {
                    if (enemy != null && enemy.IsAlive() && enemy.MarkedTarget != null && this.Listeners.Contains(enemy.MarkedTarget))
                    {
                        enemy.SetTargetPoint(destination);
                    }
                }
            }
            global::Effects2.AudioManager.PlaySoundAt(this.EffectHost.Effect24(), 1f, null, null, 5000f);
            this.ClearSelection();
        }

        /// <summary>
        /// Each press goes through three frames of logic: the press frame may arm a drag, held
        /// frames measure travel, and the release frame turns the box into a group selection.
        /// </summary>
        private void HandleSelectionDrag(MouseState mouse, MouseState previous)
        {
            bool justPressed = mouse.LeftButton == ButtonState.Pressed && previous.LeftButton == ButtonState.Released;
            bool held = mouse.LeftButton == ButtonState.Pressed;
            if (justPressed)
            {
                bool canStart;
                // An earlier consumer (interactionHandled), a fade, an existing selection, a
                // pending move or any open overlay blocks the start. The nested checks below also
                // reject presses over the action panel when it has a target, the HUD panel, a
                // visible minimap, any slot or the HUD's own panel.
                if (this.interactionHandled || this.GetIsFading() || this.HasListeners() || this.Board.IsEnabled || this.hasPendingMove || this.AnimationQueue.IsOpen || this.ClickHandler.IsOpen || this.Collision.IsOpen || this.Board.IsOpen() || this.Board.IsPointerOver())
                {
                    canStart = false;
                }
                else
                {
                    if (this.Actions != null && this.Actions.HasTarget && this.Actions.ContainsPoint(mouse.Position))
                    {
                        canStart = false;
                    }
                    else
                    {
                        if (this.hudPanel != null && this.hudPanel.ContainsPoint(mouse.Position))
                        {
                            canStart = false;
                        }
                        else
                        {
                            if (this.Minimap != null && EvvaBex.Settings.SettingsManager.Current.ShowMinimap && this.Minimap.IsInsidePanel(mouse.Position))
                            {
                                canStart = false;
                            }
                            else
                            {
                                if (this.HitsAnySlot(mouse.Position))
                                {
                                    canStart = false;
                                }
                                else
                                {
                                    if (this.Hud != null)
                                    {
                                        canStart = !this.Hud.IsPointerOverPanel();
                                    }
                                    else
                                    {
                                        canStart = true;
                                    }
                                }
                            }
                        }
                    }
                }
                if (canStart && this.Grid != null && this.BuildingsByCell != null)
                {
                    Vector2 worldPos = this.Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
                    // In isometric mode the camera's world point is mapped again through IsoGrid
                    // before the hit test. Each building is tested as one tile-sized square from
                    // its Position, and a press on a building does not arm a drag.
                    Vector2 hitPos = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(worldPos.X, worldPos.Y) : worldPos;
                    bool overBuilding = false;
                    foreach (Building building in this.BuildingsByCell.Values)
                    {
                        if (new Rectangle((int)building.Position.X, (int)building.Position.Y, this.Grid.GetTileSize(), this.Grid.GetTileSize()).Contains(hitPos))
                        {
                            overBuilding = true;
                            break;
                        }
                    }
                    if (!overBuilding)
                    {
                        this.dragArmed = true;
                        this.dragMoved = false;
                        this.dragStart = mouse.Position;
                    }
                }
                // The press frame always ends here, so the hold and release handling starts on the
                // next frame.
                return;
            }
            if (!this.dragArmed)
            {
                return;
            }
            if (held)
            {
                // The drag counts as moved once the cursor is more than 12 pixels from dragStart
                // on either axis. It stays moved until release, even if the cursor comes back.
                if (!this.dragMoved && (Math.Abs(mouse.X - this.dragStart.X) > 12 || Math.Abs(mouse.Y - this.dragStart.Y) > 12))
                {
                    this.dragMoved = true;
                }
                return;
            }
            // Both flags are reset before wasDragged is checked, so a plain click leaves no drag
            // state behind.
            bool wasDragged = this.dragMoved;
            this.dragArmed = false;
            this.dragMoved = false;
            if (!wasDragged)
            {
                return;
            }
            // The box is in screen space, so each candidate's anchor point is converted to screen
            // coordinates before the test. Only living, non-moving units of the local player
            // count, and they are grouped by Kind.
            Rectangle selection = this.GetSelectionRect(mouse.Position);
            Dictionary<string, List<Building>> groups = new Dictionary<string, List<Building>>();
            foreach (Building building in this.BuildingsByCell.Values)
            {
                if (!building.HasHealth() || building.Group != this.LocalPlayer.Level || building.IsMoving)
                {
                    continue;
                }
                Vector2 screenPos = this.WorldToScreen(building.GetAnchorPoint());
                if (!selection.Contains((int)screenPos.X, (int)screenPos.Y))
                {
                    continue;
                }
                if (!groups.TryGetValue(building.Kind, out List<Building> group))
                {
                    groups[building.Kind] = group = new List<Building>();
                }
                group.Add(building);
            }
            // The strict greater-than keeps the first group found on ties. Example: 3 of one kind
            // and 5 of another shows the group of 5 through Collision.Show.
            List<Building> largest = null;
            foreach (List<Building> candidate in groups.Values)
            {
                if (largest == null || candidate.Count > largest.Count)
                {
                    largest = candidate;
                }
            }
            if (largest != null && largest.Count > 0)
            {
                this.Collision.Show(largest);
            }
        }

        /// <summary>
        /// The rectangle is normalised so any drag direction gives a positive size. Example: start
        /// (100,80) and corner (40,120) give X 40, Y 80, width 60 and height 40.
        /// </summary>
        private Rectangle GetSelectionRect(Point corner)
        {
            int left = Math.Min(this.dragStart.X, corner.X);
            int top = Math.Min(this.dragStart.Y, corner.Y);
            return new Rectangle(left, top, Math.Abs(corner.X - this.dragStart.X), Math.Abs(corner.Y - this.dragStart.Y));
        }

        /// <summary>
        /// Drawn only after the 12-pixel threshold and only when the box has area: a 12% fill with
        /// a 2-pixel border drawn inside its edges.
        /// </summary>
        private void DrawSelectionBox(SpriteBatch batch)
        {
            if (!this.dragMoved)
            {
                return;
            }
            Rectangle rect = this.GetSelectionRect(ScaledMouse.GetScaledState().Position);
            if (rect.Width <= 0 || rect.Height <= 0)
            {
                return;
            }
            Color color = new Color(120, 205, 255);
            batch.Draw(this.textures.GetTexture01(), rect, color * 0.12f);
            batch.Draw(this.textures.GetTexture01(), new Rectangle(rect.X, rect.Y, rect.Width, 2), color);
            batch.Draw(this.textures.GetTexture01(), new Rectangle(rect.X, rect.Bottom - 2, rect.Width, 2), color);
            batch.Draw(this.textures.GetTexture01(), new Rectangle(rect.X, rect.Y, 2, rect.Height), color);
            batch.Draw(this.textures.GetTexture01(), new Rectangle(rect.Right - 2, rect.Y, 2, rect.Height), color);
        }

        /// <summary>
        /// interactionHandled is reset on every call and set when a selection or a panel drag takes
        /// the input. HandleSelectionDrag checks this flag before arming a box.
        /// </summary>
        private void ProcessPointerInput(MouseState mouse, MouseState previous)
        {
            this.interactionHandled = false;
            if (this.Listeners.Count > 0)
            {
                // Dead or moving units are pruned first; if that empties the selection, the
                // minimap collapses.
                this.Listeners.RemoveAll((Building unit) => unit == null || !unit.HasHealth() || unit.IsMoving);
                if (this.Listeners.Count == 0)
                {
                    if (this.Minimap != null)
                    {
                        this.Minimap.IsExpanded = false;
                        this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
                    }
                }
                else if (this.Minimap != null)
                {
                    // While units are selected, a left click on the minimap sends them to the
                    // mapped world point (ignored when the mapping returns null) and a right click
                    // clears their destinations. The frame counts as handled even when the minimap
                    // is null, and the panel drags below are skipped.
                    bool leftClick = mouse.LeftButton == ButtonState.Pressed && previous.LeftButton == ButtonState.Released;
                    bool rightClick = mouse.RightButton == ButtonState.Pressed && previous.RightButton == ButtonState.Released;
                    if (leftClick)
                    {
                        Vector2? target = this.Minimap.ToWorldPosition(mouse.Position);
                        if (target.HasValue)
                        {
                            this.SetDestination(target.Value);
                        }
                    }
                    else if (rightClick)
                    {
                        this.SetDestination(null);
                    }
                }
                this.interactionHandled = true;
                return;
            }
            // The minimap panel is draggable only while it is shown and no layout is active. Its
            // bounds are seeded from the minimap only while no grab zone exists yet.
            if (this.Minimap != null && EvvaBex.Settings.SettingsManager.Current.ShowMinimap && !this.HasActiveLayout())
            {
                if (!this.SmallPanel.HasGrabZone())
                {
                    this.SmallPanel.SetBounds(this.Minimap.PanelX, this.Minimap.PanelY, this.Minimap.PanelWidth, this.Minimap.PanelHeight);
                }
                if (this.SmallPanel.UpdateDrag(mouse, previous, this.ScreenWidth, this.ScreenHeight))
                {
                    this.interactionHandled = true;
                    if (this.SmallPanel.IsDragEnded())
                    {
                        Point grab = this.SmallPanel.GrabPoint();
                        // A drag that ends within 8 pixels of its grab point inside the minimap
                        // counts as a click: the grab bounds are restored and the camera moves to
                        // the clicked world point.
                        if (Math.Abs(mouse.X - grab.X) <= 8 && Math.Abs(mouse.Y - grab.Y) <= 8 && this.Minimap.IsInsidePanel(grab))
                        {
                            Rectangle bounds = this.SmallPanel.GrabBounds();
                            this.SmallPanel.SetBounds(bounds.X, bounds.Y, bounds.Width, bounds.Height);
                            Vector2? world = this.Minimap.ToWorldPosition(grab);
                            if (world.HasValue && this.Camera2 != null)
                            {
                                this.Camera2.MoveTo((Vector2)world);
                            }
                        }
                    }
                    // Settings are updated on every drag frame, but Save is called only when the
                    // drag ends.
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelX = this.SmallPanel.X;
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelY = this.SmallPanel.Y;
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelWidth = this.SmallPanel.Width;
                    this.Minimap.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
                    if (this.SmallPanel.IsDragEnded())
                    {
                        EvvaBex.Settings.SettingsManager.Save();
                    }
                }
            }
            // The chat panel is seeded from CameraBounds when that has width. Its geometry is
            // stored as fractions of the screen, so X 480 on a 1920-wide screen is saved as 0.25;
            // the division runs only for positive screen sizes.
            if (this.chatPanelVisible)
            {
                if (!this.LargePanel.HasGrabZone() && this.CameraBounds.Width > 0)
                {
                    this.LargePanel.SetBounds(this.CameraBounds.X, this.CameraBounds.Y, this.CameraBounds.Width, this.CameraBounds.Height);
                }
                if (this.LargePanel.UpdateDrag(mouse, previous, this.ScreenWidth, this.ScreenHeight))
                {
                    this.interactionHandled = true;
                    if (this.ScreenWidth > 0 && this.ScreenHeight > 0)
                    {
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracX = (float)this.LargePanel.X / this.ScreenWidth;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracY = (float)this.LargePanel.Y / this.ScreenHeight;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracW = (float)this.LargePanel.Width / this.ScreenWidth;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracH = (float)this.LargePanel.Height / this.ScreenHeight;
                    }
                    if (this.LargePanel.IsDragEnded())
                    {
                        EvvaBex.Settings.SettingsManager.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Draws one marker for each distinct destination cell among living units of the local
        /// player. OccupiedCells is cleared on each call and used to skip repeated cells.
        /// </summary>
        private void DrawWaypoints(SpriteBatch batch)
        {
            if (this.BuildingsByCell == null || this.Grid == null || this.LocalPlayer == null)
            {
                return;
            }
            Texture2D marker = this.textures?.GetSprite06();
            // The marker bobs up and down by up to 3 pixels, following a sine of elapsed seconds
            // times 2.5.
            float bob = (float)Math.Sin(this.GetElapsedTime().TotalSeconds * 2.5) * 3f;
            this.OccupiedCells.Clear();
            foreach (Building unit in this.BuildingsByCell.Values)
            {
                if (!unit.HasHealth() || unit.Group != this.LocalPlayer.Level || !unit.Destination.HasValue)
                {
                    continue;
                }
                Vector2 target = unit.Destination.Value;
                // The destination is turned into a cell by truncating division by the tile size.
                Point cell = new Point((int)(target.X / this.Grid.GetTileSize()), (int)(target.Y / this.Grid.GetTileSize()));
                if (!this.OccupiedCells.Add(cell))
                {
                    continue;
                }
                Vector2 center;
                float height;
                // Isometric tiles use IsoGrid's tile centre and a fixed height of 216; flat tiles
                // use the square's centre and 1.4 tile heights. Either way the marker's bottom
                // sits at the centre plus the bob.
                if (IsoGrid.IsometricEnabled)
                {
                    center = IsoGrid.TileCenterToWorld(cell.X, cell.Y);
                    height = 216f;
                }
                else
                {
                    center = new Vector2((float)cell.X * this.Grid.GetTileSize() + this.Grid.GetTileSize() * 0.5f, (float)cell.Y * this.Grid.GetTileSize() + this.Grid.GetTileSize() * 0.5f);
                    height = this.Grid.GetTileSize() * 1.4f;
                }
                if (marker != null)
                {
                    // The width keeps the sprite's aspect ratio at the chosen height.
                    float width = marker.Width * (height / marker.Height);
                    batch.Draw(marker, new Rectangle((int)(center.X - width * 0.5f), (int)(center.Y - height + bob), (int)width, (int)height), Color.White);
                }
                else
                {
                    // Without a marker sprite, a gold square is drawn centred on the cell, sized
                    // 20% of the height but never under 6 pixels.
                    int size = Math.Max(6, (int)(height * 0.2f));
                    batch.Draw(this.textures.GetTexture01(), new Rectangle((int)(center.X - size / 2), (int)(center.Y - size / 2), size, size), Color.Gold);
                }
            }
        }
    }
}
