/*
 * Runs the settings panel, moves items by right-click and draws three overlays: the settings
 * panel, the game-over screen and the loading dialog. UpdateSettingsPanel and DrawSettings both do
 * nothing unless isDialogPending is set. UpdateSettingsPanel writes DefaultVolume and DrawSettings
 * reads it. HandleRightClick2 moves items between LocalPlayer.Items and the pending entity's
 * Effects2 list. Clicks are detected by comparing the current scaled mouse state with
 * PreviousMouse. The game-over screen saves the game on the first frame it is drawn and uses the
 * menu-open flag so that later frames skip the save.
 */
#nullable disable
using System;
using EvvaBex.Settings;
using EvvaBex.SaveLoad;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;
using Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core
{
    public partial class GameSession : Game
    {

        /// <summary>
        /// The mute toggle flips only on a press edge, when the button is down now and was up in
        /// PreviousMouse. Holding the button therefore flips it once. Dragging starts only when the
        /// press lands on the thumb, continues while the button stays down even if the cursor
        /// leaves the thumb, and stops on release.
        /// </summary>
        public void UpdateSettingsPanel()
        {
            MouseState mouseState = ScaledMouse.GetScaledState();
            if (isDialogPending)
            {
                if (mouseState.LeftButton == ButtonState.Pressed && (MusicToggleBounds.Contains(mouseState.Position)) && (PreviousMouse.LeftButton == ButtonState.Released))
                {
                    SettingsManager.UpdateSetting(g => g.IsMusicMuted = !SettingsManager.Current.IsMusicMuted, false);
                }

                if (mouseState.LeftButton == ButtonState.Pressed && SliderThumb.Contains(mouseState.X, mouseState.Y))
                {
                    isSliderDragging = true;
                }
                else if (mouseState.LeftButton == ButtonState.Released)
                {
                    isSliderDragging = false;
                }

                if (isSliderDragging)
                {
                    int width = SliderThumb.Width;
                    int x = SliderTrack.X;
                    int trackWidth = SliderTrack.Width;
                    // Maps the cursor to the thumb's centre along the usable track, which is the
                    // track width minus the thumb width. For example, with track X=100, track
                    // width 300 and thumb width 20, a cursor at X=250 gives (250-100-10)/280 =
                    // 0.5.
                    var ratio = (mouseState.X - x - width / 2f) / (trackWidth - width);
                    // Clamping keeps the volume within 0..1 when the cursor is dragged past either
                    // end of the track.
                    DefaultVolume = MathHelper.Clamp(ratio, 0, 1);
                    global::Effects2.AudioManager.SetSfxVolume(DefaultVolume);
                }

                // Runs on every update, not only while dragging, so the thumb always matches
                // DefaultVolume. For the example above it gives 100 + 0.5*280 = 240, the thumb's
                // left edge, which puts its centre back at 250.
                SliderThumb.X = (int)(SliderTrack.X + DefaultVolume * (SliderTrack.Width - SliderThumb.Width));
            }
        }
        /// <summary>
        /// Two blocks react to the same right-click press edge. The first moves an inventory item
        /// into the pending entity while the inventory panel is open. The second moves an item from
        /// the entity back to the player. There is no else between them, so one click is checked
        /// against both sets of slots.
        /// </summary>
        public void HandleRightClick2()
        {
            if (ScaledMouse.GetScaledState().RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released)
            {
                if (Board.IsOpen() && Board.GetMode() == PanelMode.Inventory)
                {
                    MouseState mouseState = ScaledMouse.GetScaledState();
                    for (int i = 0; i < Board.GetSlots().Count; i++)
                    {
                        HoverButton slot = Board.GetSlots()[i];
                        Rectangle slotBounds = new Rectangle((int)slot.GetPosition().X, (int)slot.GetPosition().Y, slot.width, slot.height);
                        // Slots past the end of LocalPlayer.Items are ignored. The item is moved
                        // only if there is a pending entity and its Effects2 count is below
                        // GetCapacity().
                        if (slotBounds.Contains(mouseState.Position) && i < LocalPlayer.Items.Count && GetPendingEntity() != null && GetPendingEntity().Effects2.Count < GetPendingEntity().GetCapacity())
                        {
                            global::Items.ItemDefinition item = (global::Items.ItemDefinition)LocalPlayer.Items[i];
                            GetPendingEntity().Effects2.Add(item);
                            // Truncates the entity position divided by 300, so (650, 120) gives
                            // the key (2, 0).
                            Point chunkKey = new Point((int)(GetPendingEntity().Position.X / 300f), (int)(GetPendingEntity().Position.Y / 300f));
                            // When ActiveDialog is null, the item is still moved locally but
                            // nothing is sent.
                            ActiveDialog?.SendItemSpawn(chunkKey, item.Sockets, item);
                            // The loop breaks right after RemoveAt, so at most one item moves per
                            // click and the shifted indices are never walked.
                            LocalPlayer.Items.RemoveAt(i);
                            Board.RefreshMode();
                            break;
                        }
                    }
                }
                
                //klear dragging
                DraggedItem = null;
                // Any right press clears the drag state, whether or not an item moved.
                SelectedIndex2 = -1;

            }
            // This block also requires that the pending entity is not disabled.
            if (ScaledMouse.GetScaledState().RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released && GetPendingEntity() != null && !GetPendingEntity().IsDisabled)
            {
                MouseState mouseState2 = ScaledMouse.GetScaledState();
                for (int j = 0; j < GetPendingEntity().Effects2.Count; j++)
                {
                    if (GetSlotBounds(j).Contains(mouseState2.Position))
                    {
                        // At 50 or more items nothing moves. A message is queued instead, added
                        // together with a timer entry of 0 so Messages and MessageTimes grow in
                        // step.
                        if (LocalPlayer.Items.Count >= 50)
                        {
                            Messages.Add(StringTable.InventoryFullMessage());
                            MessageTimes.Add(0f);
                            break;
                        }

                        global::Items.ItemDefinition item = GetPendingEntity().Effects2[j];
                        // The item is removed from the entity before it is added to the player,
                        // and the break limits each click to one item.
                        GetPendingEntity().Effects2.RemoveAt(j);
                        LocalPlayer.Items.Add(item);
                        // This key divides by Grid.GetTileSize(), while the move into the entity
                        // divides by 300.
                        Point chunkKey2 = new Point((int)(GetPendingEntity().Position.X / Grid.GetTileSize()), (int)(GetPendingEntity().Position.Y / Grid.GetTileSize()));
                        ActiveDialog?.SendItemRemove(chunkKey2, item.Sockets);
                        Hud?.RebuildSlots();
                        Messages.Add($"{StringTable.ItemTakenPrefix()}" + item.Name + $"{StringTable.ItemTakenFrom()}" + GetPendingEntity().Kind);
                        MessageTimes.Add(0f);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Draws only while isDialogPending is set, the same gate as UpdateSettingsPanel. The thumb
        /// is drawn after the track so it sits on top.
        /// </summary>
        internal void DrawSettings()
        {
            if (!isDialogPending)
            {
                return;
            }
            spriteBatch.Draw(pixelTexture, SliderTrack, Color.DarkSlateGray);
            spriteBatch.Draw(pixelTexture, SliderThumb, Color.Gold);
            // The percentage is truncated, so a volume of 0.756 shows 75.
            string text = $"{StringTable.VolumeLabel()}" + (int)(DefaultVolume * 100) + $"{StringTable.PercentSuffix()}";
            Vector2 vector = Font.MeasureString(text);
            // Centres the label horizontally over the track and places it 10 pixels above it.
            Vector2 position = new Vector2(SliderTrack.X + (SliderTrack.Width - vector.X) / 2f, SliderTrack.Y - vector.Y - 10);
            spriteBatch.DrawString(Font, text, position, Color.White);
            // Music mute table
            spriteBatch.Draw(pixelTexture, MusicToggleBounds, Color.DarkRed * 0.7f);
            // The label is read from the current settings on every draw, so it reflects a toggle
            // made in the same frame's update.
            text = SettingsManager.Current.IsMusicMuted ? $"{StringTable.MusicMutedLabel()}" : $"{StringTable.MusicOnLabel()}";
            vector = Font.MeasureString(text);
            position = new Vector2(MusicToggleBounds.X + (MusicToggleBounds.Width - vector.X) / 2f, MusicToggleBounds.Y + (MusicToggleBounds.Height - vector.Y) / 2f);
            spriteBatch.DrawString(Font, text, position, Color.White);

        }
        /// <summary>
        /// Draws only when Mode is Alignment.Ended. The save runs only while the menu-open flag is
        /// false, and the flag is set right after, so the game is saved once.
        /// </summary>
        public void DrawPaused()
        {
            if (Mode != Alignment.Ended)
            {
                return;
            }
            if (!GetIsMenuOpen())
            {
                SaveGame.Save(stage, LocalPlayer);
                SetIsMenuOpen(true);
            }

            spriteBatch.Draw(textures.GetTexture01(), new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.7f);

            string text = $"{StringTable.GameOverText()}";
            Vector2 vector = Font.MeasureString(text);
            // Subtracting half the measured text size from the screen centre centres the text.
            Vector2 position = new Vector2(ScreenWidth, ScreenHeight) / 2f;
            spriteBatch.DrawString(Font, text, position - vector / 2f, Color.Red);
        }

        /// <summary>
        /// Draws a 520x180 window centred on the screen over a 93% black backdrop. Its frame has
        /// two layers: a faint band extending 6 pixels out, then a solid 2-pixel border, with the
        /// window body drawn over both.
        /// </summary>
        private void DrawLevelDialog()
        {
            spriteBatch.Draw(pixelTexture, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.93f);
            int windowWidth = 520;
            int windowHeight = 180;
            Rectangle windowRect = new Rectangle((ScreenWidth - windowWidth) / 2, (ScreenHeight - windowHeight) / 2, windowWidth, windowHeight);
            Color frameAccent = new Color(205, 95, 35);

            spriteBatch.Draw(pixelTexture, new Rectangle(windowRect.X - 6, windowRect.Y - 6, windowRect.Width + 12, windowRect.Height + 12), frameAccent * 0.18f);
            spriteBatch.Draw(pixelTexture, new Rectangle(windowRect.X - 2, windowRect.Y - 2, windowRect.Width + 4, windowRect.Height + 4), frameAccent * 0.85f);
            spriteBatch.Draw(pixelTexture, windowRect, new Color(16, 11, 13));

            string title = StringTable.LoadingTitle();
            MeasureLabels();
            // If Footer is null, empty or whitespace, the default loading status is shown instead.
            string status = (string.IsNullOrWhiteSpace(Footer) ? $"{StringTable.LoadingDefaultStatus()}" : Footer);
            // The title is centred using ButtonSize, read after MeasureLabels runs, rather than by
            // measuring the title string.
            Vector2 titleSize = ButtonSize;
            Vector2 titlePosition = new Vector2(windowRect.X + (windowRect.Width - titleSize.X) / 2f, windowRect.Y + 24);
            spriteBatch.DrawString(Font, title, titlePosition, new Color(255, 200, 100));
            Vector2 vector = Font.MeasureString(status);
            Vector2 position = new Vector2(windowRect.X + (windowRect.Width - vector.X) / 2f, windowRect.Y + 64);
            spriteBatch.DrawString(Font, status, position, Color.White);

            Rectangle consoleBarRect = new Rectangle(windowRect.X + 45, windowRect.Bottom - 58, windowRect.Width - 90, 26);
            spriteBatch.Draw(pixelTexture, new Rectangle(consoleBarRect.X - 1, consoleBarRect.Y - 1, consoleBarRect.Width + 2, consoleBarRect.Height + 2), frameAccent * 0.7f);
            spriteBatch.Draw(pixelTexture, consoleBarRect, new Color(30, 20, 24));
            // A ProgressMax of zero or less gives 0 instead of dividing by it. For example,
            // ProgressValue 30 with ProgressMax 120 gives 0.25.
            float progress = ((ProgressMax <= 0) ? 0f : MathHelper.Clamp((float)ProgressValue / ProgressMax, 0f, 1f));
            // The bar is 520-90 = 430 wide, leaving 426 inside the 2-pixel inset. A progress of
            // 0.25 then fills 106 pixels.
            int fillWidth = (int)((consoleBarRect.Width - 4) * progress);
            // No fill rectangle is drawn while progress rounds down to zero width.
            if (fillWidth > 0)
            {
                Rectangle destinationRectangle = new Rectangle(consoleBarRect.X + 2, consoleBarRect.Y + 2, fillWidth, consoleBarRect.Height - 4);
                spriteBatch.Draw(pixelTexture, destinationRectangle, new Color(255, 215, 0));
            }

            string percentText = $"{(int)(progress * 100f)}{StringTable.PercentSuffix()}";
            Vector2 percentSize = Font.MeasureString(percentText);
            Vector2 percentPosition = new Vector2(windowRect.X + (windowRect.Width - percentSize.X) / 2f, consoleBarRect.Bottom + 6);
            spriteBatch.DrawString(Font, percentText, percentPosition, Color.White);

            // The hint appears only while MessageTimer is positive and is centred using HintSize2,
            // 20 pixels below the window.
            if (MessageTimer > 0f)
            {
                string hint = StringTable.LoadingHint();
                Vector2 hintSize = HintSize2;
                Vector2 hintPosition = new Vector2(windowRect.X + (windowRect.Width - hintSize.X) / 2f, windowRect.Bottom + 20);
                spriteBatch.DrawString(Font, hint, hintPosition, Color.LightGray);
            }
        }
    }

}
