/*
 * Draws the selected item's detail panel and runs the mouse side of moving, swapping and
 * group-selecting pieces on the board. A single-piece move runs in order: BeginPieceMove validates
 * and arms the pending state (focusTarget, dragStartPoint, isHovered), UpdatePendingMove watches
 * mouse edges each frame, and CompletePendingMove checks range and the ltd budget before handing
 * off to ActiveBattle.A or TryMovePiece. Marquee selection runs through UpdateDragSelection and
 * DragRectangle, while HandleMouseInput routes clicks to the locked selection in Enemies2, then
 * the minimap panel, then the chat panel. Every refusal appends a message to Messages together
 * with a 0f entry in LogTimes, so the two lists stay the same length.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Point = Microsoft.Xna.Framework.Point;

#pragma warning disable CA1416

namespace Gameplay
{

    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Win32 P/Invoke for SystemParametersInfo; the rectangle is passed by ref so the native
        /// call can write into the caller's WorkAreaRect.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect rect, int winIni);

        /// <summary>
        /// Draws a preview box, a header, a divider and a grid of slots for the chunk returned by
        /// Highlight.L(). It also records the hovered item in effectSystem and cameraOffset for
        /// other code to read. Returns at once when Highlight or its result is null.
        /// </summary>
        public void DrawTileDetails()
        {
            var selectedChunk = Highlight?.L();
            if (selectedChunk == null)
                return;

            var borderColor = new Color(64, 132, 222);
            var textColor = new Color(120, 205, 255);
            var tileColor = new Color(30, 60, 120);
            var tileEmptyColor = new Color(12, 18, 34);

            var tileSize = 56;
            var tileGap = 10;
            var columns = 3;
            var panelPadding = 15;

            // When myh equals the fe() string, the grid switches to a denser layout: 10 columns, a
            // 4 px gap, and a tile size taken from Highlight.Z() (32 if Highlight is null).
            bool isFursona = selectedChunk.myh == Localization.LocalizedText.fe();
            if (isFursona)
            {
                tileSize = Highlight?.Z() ?? 32;
                tileGap = 4;
                columns = 10;
            }

            // Without Highlight the panel falls back to a fixed 218x200 rectangle at (360,70);
            // panelLeft keeps the panel's X for code outside this method.
            var panelRect = Highlight != null
                ? Highlight.i()
                : new Rectangle(360, 70, 218, 200);

            panelLeft = panelRect.X;

            var previewRect = Highlight != null ? Highlight.J() : Rectangle.Empty;

            // A zero-width preview rectangle, including Rectangle.Empty when Highlight is null,
            // skips the preview, texture and name entirely.
            if (previewRect.Width > 0)
            {
                // Matching border
                Rectangle previewBorder = previewRect;
                previewBorder.Inflate(2, 2);
                spriteBatch.Draw(pixelTexture2.A(), previewBorder, tileColor * 0.7f);

                // Preview background
                spriteBatch.Draw(pixelTexture2.A(), previewRect, tileEmptyColor * 0.9f);

                // Draw texture
                if (selectedChunk.myj != null)
                {
                    var texture = selectedChunk.myj;
                    // Fits the texture inside the preview with 16 px of horizontal and 34 px of
                    // vertical margin, keeping aspect. Example: preview 200x150, texture 64x64
                    // gives min(184/64, 116/64) = 1.8125, so the texture is drawn at 116x116, 42
                    // px in from the left and 10 px below the top.
                    var scale = Math.Min(
                            (previewRect.Width - 16) / (float)texture.Width,
                            (previewRect.Height - 34) / (float)texture.Height);
                    // The floor of 0.01 keeps the scale positive when the preview is smaller than
                    // its margins. For example, a height of 30 would otherwise give a negative
                    // scale.
                    scale = Math.Max(0.01f, scale);
                    var tw = (int)(texture.Width * scale);
                    var th = (int)(texture.Height * scale);
                    var textureRect = new Rectangle(
                            previewRect.X + (previewRect.Width - tw) / 2,
                            previewRect.Y + 10, tw, th);

                    spriteBatch.Draw(texture, textureRect, Color.White);

                    // The extra CardPreview pass is drawn over the same textureRect, and only when
                    // CardPreview.A() returns this exact chunk instance.
                    if (Boss.CardPreview.A() == selectedChunk)
                    {
                        Boss.CardPreview.A(spriteBatch, textureRect);
                    }
                }

                // Owner Name
                string ownerText = selectedChunk.myh;
                float userScale = 0.6f;
                var userSize = Font.MeasureString(ownerText) * userScale;
                // Centers the scaled myh text horizontally and sits it 6 px above the preview's
                // bottom edge.
                Vector2 userPos = new Vector2(
                        previewRect.X + (previewRect.Width - userSize.X) / 2f,
                        previewRect.Bottom - userSize.Y - 6);
                spriteBatch.DrawString(Font, ownerText, userPos, textColor, 0f, Vector2.Zero, userScale, SpriteEffects.None, 0f);
            }

            // bP() sets how many slots are laid out; items in ncv at index bP() or beyond get no
            // slot and are never drawn or hovered.
            int totalTiles = selectedChunk.bP();

            // The isFursona header is assembled from nfy, the count of ncv and localized pieces,
            // and is measured each frame. Other chunks use one fixed localized header.
            string chunkHeader = isFursona
                    ? $"{selectedChunk.nfy}{Localization.LocalizedText.fI()}{selectedChunk.ncv.Count}{Localization.LocalizedText.cp()}{100}{Localization.LocalizedText.cd()}"
                    : Localization.LocalizedText.dW();

            float headerScale = 1f;
            // MeasureLabels runs before headerTextSize is read for the non-isFursona header size.
            this.MeasureLabels();

            Vector2 headerSize = isFursona
                    ? Font.MeasureString(chunkHeader) * headerScale
                    : headerTextSize * headerScale;
            Vector2 headerPos = new Vector2(
                    panelRect.X + (panelRect.Width - headerSize.X) / 2f,
                    panelRect.Y + 10);

            // The shadow pass, offset by (1,1) in translucent black, is drawn first so the main
            // text lands on top of it.
            spriteBatch.DrawString(Font, chunkHeader, headerPos + new Vector2(1, 1), Color.Black * 0.6f,
                    0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(Font, chunkHeader, headerPos, textColor,
                    0f, Vector2.Zero, headerScale, SpriteEffects.None, 0f);

            // Divider
            int dividerY = (int)(headerPos.Y + headerSize.Y + 6);
            // The divider spans 60% of the panel width and is centered; the grid starts 12 px
            // below it.
            int dividerW = (int)(panelRect.Width * 0.6f);
            Rectangle dividerRect = new Rectangle(
                    panelRect.X + (panelRect.Width - dividerW) / 2,
                    dividerY, dividerW, 1);
            spriteBatch.Draw(pixelTexture2.A(), dividerRect, textColor * 0.3f);

            int editorGridX = panelRect.X + panelPadding;
            int editorGridY = dividerY + 12;

            // Grid coordinates
            MouseState mouse = Boss.MouseInput.A();
            Vector2 mp = new Vector2(mouse.X, mouse.Y);

            // Slots fill row by row. Example with 3 columns, 56 px tiles and a 10 px gap: slot 4
            // is column 1, row 1, placed at grid origin + (66, 66).
            for (int tileI = 0; tileI < totalTiles; tileI++)
            {
                int column = tileI % columns;
                int row = tileI / columns;

                Rectangle slotRect = new Rectangle(
                        editorGridX + column * (tileSize + tileGap),
                        editorGridY + row * (tileSize + tileGap),
                        tileSize, tileSize);

                bool mouseOver = slotRect.Contains(mp);
                // Slots at index ncv.Count or above are drawn as empty, with corner marks and no
                // hover glow.
                bool hasItem = tileI < selectedChunk.ncv.Count;

                // Hover glow
                if (mouseOver && hasItem)
                {
                    Rectangle glowRect = slotRect;
                    glowRect.Inflate(4, 4);
                    spriteBatch.Draw(pixelTexture2.A(), glowRect, textColor * 0.4f);
                }

                // Slot frame
                Rectangle frameRect = slotRect;
                frameRect.Inflate(2, 2);
                // The frame is a 2 px larger rectangle drawn under the slot, so only a 2 px rim
                // shows. It turns bright only when the slot is hovered and holds an item.
                Color frameColor = mouseOver && hasItem ? textColor : tileColor * 0.5f;
                spriteBatch.Draw(pixelTexture2.A(), frameRect, frameColor * 0.8f);

                // Slot background, tinted by rarity
                Color slotColor = tileEmptyColor * 0.8f;
                // Background tint comes from the item's rarity. Any rarity not listed keeps the
                // empty-slot color.
                if (hasItem)
                {
                    switch (selectedChunk.ncv[tileI].C())
                    {
                        case rarity.COMMON: slotColor = new Color(60, 60, 60); break;
                        case rarity.RARE: slotColor = new Color(30, 50, 80); break;
                        case rarity.MYTHIC: slotColor = new Color(50, 30, 70); break;
                        case rarity.LEGENDARY: slotColor = new Color(70, 45, 20); break;
                        case rarity.GODLY: slotColor = new Color(70, 20, 30); break;
                        case rarity.CURSED: slotColor = new Color(45, 12, 60); break;
                        default: slotColor = tileEmptyColor * 0.8f; break;
                    }
                }
                spriteBatch.Draw(pixelTexture2.A(), slotRect, slotColor);

                // Corner marks on empty slots
                if (!hasItem)
                {
                    // Each corner gets two 1 px strokes, 6 px long, one horizontal and one
                    // vertical, for eight draws per empty slot.
                    int cornerLength = 6;
                    Color cornerColor = tileColor * 0.3f;
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.X, slotRect.Y, cornerLength, 1), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.X, slotRect.Y, 1, cornerLength), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.Right - cornerLength, slotRect.Y, cornerLength, 1), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.Right - 1, slotRect.Y, 1, cornerLength), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.X, slotRect.Bottom - 1, cornerLength, 1), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.X, slotRect.Bottom - cornerLength, 1, cornerLength), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.Right - cornerLength, slotRect.Bottom - 1, cornerLength, 1), cornerColor);
                    spriteBatch.Draw(pixelTexture2.A(), new Rectangle(slotRect.Right - 1, slotRect.Bottom - cornerLength, 1, cornerLength), cornerColor);
                }

                if (hasItem)
                {
                    var itemInSlot = selectedChunk.ncv[tileI];
                    Rectangle iconRect = slotRect;
                    // The icon is inset 4 px on each side of the slot.
                    iconRect.Inflate(-4, -4);

                    spriteBatch.Draw(itemInSlot.A(), iconRect, Color.White);

                    // Rarity indicator
                    Color rarityColor;
                    // COMMON falls into the default case here, so common items get the grey
                    // background but no rarity overlay.
                    switch (itemInSlot.C())
                    {
                        case rarity.RARE: rarityColor = Color.DeepSkyBlue; break;
                        case rarity.MYTHIC: rarityColor = Color.MediumPurple; break;
                        case rarity.LEGENDARY: rarityColor = Color.Orange; break;
                        case rarity.GODLY: rarityColor = Color.Crimson; break;
                        case rarity.CURSED: rarityColor = Color.DarkOrchid; break;
                        default: rarityColor = Color.Transparent; break;
                    }

                    // The overlay is a 10% wash of the rarity color over the whole slot, drawn on
                    // top of the icon.
                    if (rarityColor != Color.Transparent)
                    {
                        var rarityRect = slotRect;
                        spriteBatch.Draw(pixelTexture2.A(), rarityRect, rarityColor * 0.1f);
                    }
                }
            }

            // Hover detection
            if (DraggedItem == null && !(Synchronizer?.F() ?? false))
            {
                // Recomputes the same slot rectangles as the drawing loop. Because the gap is
                // positive, slots never overlap and at most one slot can match the mouse.
                for (int slotIndex = 0; slotIndex < totalTiles; slotIndex++)
                {
                    int column = slotIndex % columns;
                    int row = slotIndex / columns;

                    Rectangle slotRect = new Rectangle(
                            editorGridX + column * (tileSize + tileGap),
                            editorGridY + row * (tileSize + tileGap),
                            tileSize, tileSize);

                    // Hover is ignored entirely while an item is being dragged or while
                    // Synchronizer.F() is true.
                    if (slotRect.Contains(mp) && slotIndex < selectedChunk.ncv.Count)
                    {
                        // When both Highlight checks are false, effectSystem becomes the hovered
                        // item and cameraOffset a point 10 px right of the slot's top edge.
                        if (!(Highlight?.aa() ?? false) && !(Highlight?.z() ?? false))
                        {
                            effectSystem = selectedChunk.ncv[slotIndex];
                            cameraOffset = new Vector2(slotRect.Right + 10, slotRect.Y);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Arms a pending move for piece. It refuses, in order, pieces with ncm set, pieces whose
        /// myh matches the fJ(), fd() or fE() strings, and pieces whose mxu differs from
        /// Player.A(). Each refusal posts its own message and leaves the pending state untouched.
        /// </summary>
        public void BeginPieceMove(Boss.GameContext piece, Point origin)
        {
            if (piece.ncm)
            {
                Messages.Add(Localization.LocalizedText.fi());
                LogTimes.Add(0f);
                return;
            }

            if (piece.myh == Localization.LocalizedText.fJ())
            {
                Messages.Add(Localization.LocalizedText.fj());
                LogTimes.Add(0f);
                return;
            }

            if (piece.myh == Localization.LocalizedText.fd() || piece.myh == Localization.LocalizedText.fE())
            {
                Messages.Add(Localization.LocalizedText.fK());
                LogTimes.Add(0f);
                return;
            }

            if (piece.mxu != Player.A())
            {
                Messages.Add(Localization.LocalizedText.fk());
                LogTimes.Add(0f);
                return;
            }

            // Arming stores the piece and its start tile, sets isHovered so UpdatePendingMove
            // starts watching, and clears any current target through SetTarget(null).
            focusTarget = piece;
            dragStartPoint = origin;
            isHovered = true;
            SetTarget(null);
        }

        /// <summary>
        /// Intended to run once per frame. It relies on PreviousMouse holding the prior frame's
        /// state, so button edges are detected by comparing the two.
        /// </summary>
        public void UpdatePendingMove()
        {

            if (!isHovered || focusTarget == null)
            {
                return;
            }

            MouseState mouse = Boss.MouseInput.A();
            // A right-button press edge cancels the move and returns before the left-button check,
            // so cancel wins if both edges happen in the same frame.
            if (mouse.RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released)
            {
                CancelPendingMove();
                return;
            }

            if (mouse.LeftButton == ButtonState.Released && PreviousMouse.LeftButton == ButtonState.Pressed)
            {
                CompletePendingMove();
            }
        }

        /// <summary>
        /// Clears the pending state and always posts the fL() message, so callers that already
        /// posted a reason produce two messages.
        /// </summary>
        private void CancelPendingMove()
        {
            isHovered = false;
            focusTarget = null;
            Messages.Add(Localization.LocalizedText.fL());
            LogTimes.Add(0f);
        }

        /// <summary>
        /// Resolves a pending move at the tile under the mouse. Out-of-bounds, closed, too-far and
        /// low-ltd targets cancel the move. Dropping back on the start tile clears the state
        /// silently.
        /// </summary>
        private void CompletePendingMove()
        {
            if (!isHovered || focusTarget == null)
            {
                return;
            }

            MouseState mouseState = Boss.MouseInput.A();
            // The mouse position goes through Camera.b before ToTileCoordinate turns it into a
            // tile.
            Vector2 worldPos = Camera.b(new Vector2(mouseState.X, mouseState.Y));
            Point targetTile = ToTileCoordinate(worldPos);

            // X is checked against Rows() and Y against Columns(); any coordinate outside those
            // ranges cancels the move without a specific message.
            if (targetTile.X < 0 || targetTile.X >= tileMap.Rows() || targetTile.Y < 0 || targetTile.Y >= tileMap.Columns())
            {
                CancelPendingMove();
                return;
            }

            if (!tileMap.IsOpen(targetTile.X, targetTile.Y))
            {
                Messages.Add(Localization.LocalizedText.fl());
                LogTimes.Add(0f);
                CancelPendingMove();
                return;
            }

            // Releasing over the original tile is a no-op: the state is cleared without posting
            // any message.
            if (targetTile == dragStartPoint)
            {
                isHovered = false;
                focusTarget = null;
                return;
            }

            // Range is Manhattan distance in tiles from the tile containing Player.lte. Example
            // with 32 px tiles: lte (320,160) is tile (10,5). Target (16,9) gives 6+4 = 10 and is
            // allowed; (17,9) gives 11 and is refused.
            Point hairColorPoint = new Point(
                    (int)(Player.lte.X / tileMap.TileSize()),
                    (int)(Player.lte.Y / tileMap.TileSize()));
            int dx = Math.Abs(targetTile.X - hairColorPoint.X);
            int dy = Math.Abs(targetTile.Y - hairColorPoint.Y);
            const int fursonaMaxTileDistance = 10;

            if (dx + dy > fursonaMaxTileDistance)
            {
                Messages.Add(Localization.LocalizedText.fM());
                LogTimes.Add(0f);
                CancelPendingMove();
                return;
            }

            const int fursonaMoveMs = 5000;
            // ltd must hold at least 5000 before the move is attempted; the message reports that
            // 5000 figure. TryMovePiece is where 5000 is actually subtracted.
            if (Player.ltd < fursonaMoveMs)
            {
                Messages.Add($"{Localization.LocalizedText.fm()}{fursonaMoveMs}{Localization.LocalizedText.fN()}");
                LogTimes.Add(0f);
                CancelPendingMove();
                return;
            }

            // When ActiveBattle is set, it receives the move instead of TryMovePiece. Either way
            // the pending state is cleared afterward, and the result of TryMovePiece is not
            // checked here.
            if (ActiveBattle != null)
            {
                ActiveBattle.A(dragStartPoint, targetTile, Player.A());
            }
            else
            {
                TryMovePiece(dragStartPoint, targetTile, Player.A());
            }
            isHovered = false;
            focusTarget = null;
        }


        /// <summary>
        /// Moves the piece at from to to, or swaps it with the piece already there. It returns true
        /// only after Cells has been updated. Missing source, wrong owner or a locked source kind
        /// return false without a message; the later checks post messages.
        /// </summary>
        public bool TryMovePiece(Point from, Point to, int ownerId)
        {
            if (!Cells.TryGetValue(from, out var chunk))
                return false;

            if (chunk.mxu != ownerId)
                return false;

            if (chunk.ncm || chunk.myh == Localization.LocalizedText.fJ() ||
                    chunk.myh == Localization.LocalizedText.fd() || chunk.myh == Localization.LocalizedText.fE())
                return false;

            // Occupancy, placement and outside checks run in this order, and the first failure
            // decides which message is shown.
            if (IsOccupied(to))
            {
                Messages.Add(Localization.LocalizedText.fn());
                LogTimes.Add(0f);
                return false;
            }

            // A move is refused whenever IsPlacementBlocked returns true for the destination.
            if (IsPlacementBlocked(to, chunk.mxu))
            {
                Messages.Add(Localization.LocalizedText.fO());
                LogTimes.Add(0f);
                return false;
            }

            if (IsTileOutside(to))
            {
                Messages.Add(Localization.LocalizedText.fo());
                LogTimes.Add(0f);
                return false;
            }

            // If the destination holds a piece, it must not be locked (ncm or one of the three myh
            // strings); otherwise the two pieces trade places.
            if (Cells.TryGetValue(to, out var destChunk))
            {
                if (destChunk.ncm || destChunk.myh == Localization.LocalizedText.fJ() ||
                        destChunk.myh == Localization.LocalizedText.fd() || destChunk.myh == Localization.LocalizedText.fE())
                {
                    Messages.Add(Localization.LocalizedText.fP());
                    LogTimes.Add(0f);
                    return false;
                }

                // Both keys are removed before reassignment so the two pieces end up under each
                // other's old keys, with no stale entry left behind.
                Cells.Remove(from);
                Cells.Remove(to);

                // myf is the pixel position of the tile's top-left corner. Example with TileSize
                // 32: tile (3,4) becomes (96,128). A(to) is also called so each piece gets its new
                // tile.
                chunk.myf = new Vector2(to.X * tileMap.TileSize(), to.Y * tileMap.TileSize());
                chunk.A(to);

                destChunk.myf = new Vector2(from.X * tileMap.TileSize(), from.Y * tileMap.TileSize());
                destChunk.A(from);

                Cells[to] = chunk;
                Cells[from] = destChunk;

                Boss.SoundPlayer.A(Hud.Effect25(), 2.5f, chunk.myf, Camera.A(), 5000f);

                Messages.Add(Localization.LocalizedText.fp() + chunk.myh + Localization.LocalizedText.fQ() + destChunk.myh + Localization.LocalizedText.fq());
                LogTimes.Add(0f);

                // Only moves made with the local player's id spend 5000 from Player.ltd; moves
                // under other ids cost nothing here.
                if (ownerId == Player.A())
                {
                    Player.ltd -= 5000;
                }
            }
            else
            {
                // Plain move to an empty tile: the old key is dropped and the piece is stored
                // under the new tile.
                Cells.Remove(from);

                chunk.myf = new Vector2(to.X * tileMap.TileSize(), to.Y * tileMap.TileSize());
                chunk.A(to);
                Cells[to] = chunk;

                Boss.SoundPlayer.A(Hud.Effect25(), 2.5f, chunk.myf, Camera.A(), 5000f);

                Messages.Add(Localization.LocalizedText.fR() + chunk.myh + Localization.LocalizedText.fq());
                LogTimes.Add(0f);

                if (ownerId == Player.A())
                {
                    Player.ltd -= 5000;
                }
            }

            // After any successful move, P() runs on every piece in Cells, skipping null values.
            foreach (var value in Cells.Values)
                value?.P();

            return true;
        }

        /// <summary>
        /// Selects one piece by routing it through CollectCreepPositions. A null piece returns
        /// early and leaves the existing selection unchanged.
        /// </summary>
        internal void SelectSingle(Boss.GameContext piece)
        {
            if (piece == null)
            {
                return;
            }


            CollectCreepPositions(new List<Boss.GameContext> { piece });
        }

        /// <summary>
        /// Replaces the selection in Enemies2 with the pieces that pass both W() and ao(), skipping
        /// duplicates.
        /// </summary>
        internal void CollectCreepPositions(List<Boss.GameContext> pieces)
        {

            // The old selection is cleared even when pieces is null or nothing qualifies; in that
            // case entityPainter is not updated.
            Enemies2.Clear();
            if (pieces != null)
            {

                foreach (var item in pieces)
                {
                    if (item != null && item.W() && item.ao() && !Enemies2.Contains(item))
                    {
                        Enemies2.Add(item);
                    }
                }
            }

            // entityPainter.kxq is switched on, and A(ScreenWidth, ScreenHeight) is called, only
            // when at least one piece was selected.
            if (Enemies2.Count == 0)
            {
                return;
            }
            if (entityPainter != null)
            {
                entityPainter.kxq = true;
                entityPainter.A(ScreenWidth, ScreenHeight);
            }
        }

        /// <summary>
        /// Returns false and does nothing when the selection is already empty. Otherwise it empties
        /// Enemies2, turns entityPainter.kxq off, reapplies A(ScreenWidth, ScreenHeight), and
        /// returns true.
        /// </summary>
        internal bool ClearSelection()
        {

            if (Enemies2.Count == 0)
                return false;
            Enemies2.Clear();
            if (entityPainter != null)
            {
                entityPainter.kxq = false;
                entityPainter.A(ScreenWidth, ScreenHeight);
            }
            return true;
        }

        /// <summary>
        /// Gives every selected piece the same target; null comes from a right-click and is written
        /// through unchanged. DrawPieces later reads myu to place its markers.
        /// </summary>
        private void ApplyOrderTarget(Vector2? target)
        {
            foreach (Boss.GameContext item in Enemies2)
            {
                if (item != null && item.W())
                {
                    item.myu = target;
                }
            }

            // Entities from Enemies.J() whose Carrier is in the selection and that pass
            // HasHealth() get the same focus point as their carrier.
            var creatures = Enemies?.J();
            if (creatures != null)
            {
                foreach (var entity in creatures.Values)
                {
                    if (entity != null && entity.HasHealth() && entity.Carrier != null && Enemies2.Contains(entity.Carrier))
                    {
                        entity.SetFocusPoint(target);
                    }
                }
            }

            // After the sound plays, the selection is cleared, so each selection receives exactly
            // one order.
            Boss.SoundPlayer.A(Hud.Effect24(), 1f, null, null, 5000f);

            ClearSelection();
        }

        /// <summary>
        /// Runs a marquee selection in three phases: a press edge may start a drag, holding marks
        /// it as moved past a tolerance, and release selects pieces inside the box.
        /// </summary>
        void UpdateDragSelection(MouseState current, MouseState previous)
        {
            bool click = current.LeftButton == ButtonState.Pressed &&
                    previous.LeftButton == ButtonState.Released;
            bool holding = current.LeftButton == ButtonState.Pressed;

            if (click)
            {
                // A drag starts only when no other state or UI element claims the click. That
                // includes isPlaying, which HandleMouseInput sets when it consumes the mouse.
                bool canStartDrag = !isPlaying &&
                    !IsActive2() &&
                    !HasTargets() &&
                    !Board.d() &&
                    !isHovered &&
                    !actionTimer.IsOpen() &&
                    !manaPanel.A() &&
                    !chatPanel.A() &&
                    !Board.M() &&
                    !Board.L() &&
                    !((Highlight?.h() ?? false) && Highlight.c(current.Position)) &&
                    !(enemySpawner?.A(current.Position) ?? false) &&
                    !(entityPainter != null && EvvaBex.Settings.SettingsManager.Current.ShowMinimap && entityPainter.a(current.Position)) &&
                    !this.IsOverAnyButton(current.Position) &&
                    !(Synchronizer?.K() ?? false);

                if (canStartDrag && tileMap != null && Cells != null)
                {
                    Vector2 world = Camera.b(new Vector2(current.X, current.Y));
                    // When Camera.lxv is set, the world point is passed through Camera.B before
                    // hit-testing pieces.
                    Vector2 probe = global::Game.Camera.lxv ? global::Game.Camera.B(world.X, world.Y) : world;
                    bool overChunk = false;
                    // A click on any piece's tile rectangle does not start a marquee, so piece
                    // clicks stay available to BeginPieceMove.
                    foreach (var ch in Cells.Values)
                    {
                        Rectangle cb = new Rectangle(
                                (int)ch.myf.X, (int)ch.myf.Y, tileMap.TileSize(), tileMap.TileSize());
                        if (cb.Contains(probe)) { overChunk = true; break; }
                    }
                    if (!overChunk)
                    {
                        dragging = true;
                        dragMoved = false;
                        dragStart = current.Position;
                    }
                }
                // The press frame always returns here, so selection can happen only on a later
                // frame.
                return;
            }

            if (!dragging)
                return;

            if (holding)
            {
                if (!dragMoved)
                {
                    // The box counts as dragged only after the cursor moves more than 12 px on
                    // either axis. A release within that tolerance is treated as a plain click and
                    // selects nothing.
                    const int dragTolerance = 12;
                    if (Math.Abs(current.X - dragStart.X) > dragTolerance ||
                            Math.Abs(current.Y - dragStart.Y) > dragTolerance)
                    {
                        dragMoved = true;
                    }
                }

                return;
            }

            // dragMoved is read before both flags reset, so the outcome of this release is kept.
            bool dragged = dragMoved;
            dragging = false;
            dragMoved = false;

            if (!dragged)
                return;

            Rectangle dragRect = DragRectangle(current.Position);
            var byOwner = new Dictionary<string, List<Boss.GameContext>>();

            // Only pieces that pass W(), belong to the local player and do not have nem set are
            // candidates. The point returned by ToWorldPosition(ah()) is tested against the box.
            foreach (Boss.GameContext entity in Cells.Values)
            {
                if (!entity.W() ||
                        entity.mxu != Player.A() ||
                        entity.nem)
                    continue;

                Vector2 screen = ToWorldPosition(entity.ah());
                if (!dragRect.Contains((int)screen.X, (int)screen.Y))
                    continue;

                var ownerName = entity.myh;

                // Candidates are grouped by their myh value, creating a list the first time each
                // value appears.
                if (!byOwner.TryGetValue(ownerName, out var list))
                    byOwner[ownerName] = list = new List<Boss.GameContext>();

                list.Add(entity);
            }

            List<Boss.GameContext> best = null;

            foreach (var kvp in byOwner)
            {
                var list = kvp.Value;

                // The largest group wins; because the comparison is strict, a tie keeps whichever
                // group the dictionary enumerated first. Example: three pieces with one myh value
                // and two with another selects the three.
                if (best == null || list.Count > best.Count)
                    best = list;
            }

            if (best != null && best.Count > 0)
                chatPanel.A(best);
        }

        /// <summary>
        /// Example: start (100,80) with cursor (40,120) gives the rectangle (40,80,60,40).
        /// </summary>
        Rectangle DragRectangle(Point cursor)
        {
            // Marquee drag box between the click origin and the current cursor, normalized.
            int rw = Math.Abs(cursor.X - dragStart.X);
            int rh = Math.Abs(cursor.Y - dragStart.Y);
            int rx = Math.Min(dragStart.X, cursor.X);
            int ry = Math.Min(dragStart.Y, cursor.Y);
            return new Rectangle(rx, ry, rw, rh);
        }

        void DrawDragRectangle(SpriteBatch batch)
        {

            // Nothing is drawn until the drag has passed its 12 px tolerance.
            if (!dragMoved)
                return;

            Rectangle dr = DragRectangle(Boss.MouseInput.A().Position);

            // A zero-width or zero-height box is skipped, for example when the cursor is level
            // with the start on one axis.
            if (dr.Width <= 0 || dr.Height <= 0)
                return;

            // Semi-transparent fill + solid border
            Color fill = new Color(120, 205, 255);
            batch.Draw(pixelTexture2.A(), dr, fill * 0.12f);
            // Top
            batch.Draw(pixelTexture2.A(), new Rectangle(dr.X, dr.Y, dr.Width, 2), fill);
            // Bottom
            batch.Draw(pixelTexture2.A(), new Rectangle(dr.X, dr.Bottom - 2, dr.Width, 2), fill);
            // Left
            batch.Draw(pixelTexture2.A(), new Rectangle(dr.X, dr.Y, 2, dr.Height), fill);
            // Right
            batch.Draw(pixelTexture2.A(), new Rectangle(dr.Right - 2, dr.Y, 2, dr.Height), fill);
        }

        /// <summary>
        /// Routes mouse input in priority order: the locked selection in Enemies2, then the minimap
        /// panel, then the chat panel. isPlaying starts false each call and becomes true whenever
        /// one of these handlers uses the mouse.
        /// </summary>
        void HandleMouseInput(MouseState current, MouseState previous)
        {


            // If highlighting is active, the only goal is to select the locked group.
            // Bypass all other UI panels to prevent the left-click from being swallowed.
            isPlaying = false;
            // While a selection exists, this branch always returns with isPlaying set, so no other
            // handler here sees the click.
            if (Enemies2.Count > 0)
            {
                // Pieces that became null or fail W() are pruned first; if none remain, the
                // minimap mode is switched off.
                Enemies2.RemoveAll(item => item == null || !item.W());
                if (Enemies2.Count == 0) { if (entityPainter != null) { entityPainter.kxq = false; entityPainter.A(ScreenWidth, ScreenHeight); } }
                else if (entityPainter != null)
                {
                    bool click = current.LeftButton == ButtonState.Pressed && previous.LeftButton == ButtonState.Released;
                    bool rclick = current.RightButton == ButtonState.Pressed && previous.RightButton == ButtonState.Released;
                    // A left-click orders the selection to the world point from entityPainter.B,
                    // and only when B returns a value. A right-click sends a null order.
                    if (click)
                    {
                        var pt = entityPainter.B(current.Position);
                        if (pt.HasValue) ApplyOrderTarget(pt.Value);
                    }
                    else if (rclick) ApplyOrderTarget(null);
                }
                isPlaying = true;
                return;
            }

            // Minimap dragging is handled only when the minimap setting is on and IsWorldReady()
            // is false. The panel takes its bounds from entityPainter when it has no grip.
            if (entityPainter != null && EvvaBex.Settings.SettingsManager.Current.ShowMinimap && !IsWorldReady())
            {
                if (!minimapPanel.HasGrip())
                    minimapPanel.SetBounds(entityPainter.B(), entityPainter.b(), entityPainter.C(), entityPainter.c());

                if (minimapPanel.UpdateDrag(current, previous, ScreenWidth, ScreenHeight))
                {
                    isPlaying = true;
                    if (minimapPanel.WasReleased())
                    {
                        Point dragOrigin = minimapPanel.GetDragOrigin();
                        // A release within 8 px of where it began counts as a click. The panel is
                        // restored to its drag-start bounds so it does not shift, and the camera
                        // goes to the clicked point through Camera.a.
                        if (Math.Abs(current.X - dragOrigin.X) <= 8 &&
                            Math.Abs(current.Y - dragOrigin.Y) <= 8 &&
                            entityPainter.a(dragOrigin))
                        {
                            {
                                var rect = minimapPanel.GetDragStartBounds();
                                minimapPanel.SetBounds(rect.X, rect.Y, rect.Width, rect.Height);
                            }
                            Vector2? worldTarget = entityPainter.B(dragOrigin);
                            if (worldTarget.HasValue && Camera != null)
                                Camera.a(worldTarget.Value);
                        }
                    }

                    // Save panel rect
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelX = minimapPanel.X;
                    // X, Y and Width are written to settings on every handled frame, and
                    // entityPainter is resized to match. Save runs only once the drag is released.
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelY = minimapPanel.Y;
                    EvvaBex.Settings.SettingsManager.Current.MinimapPanelWidth = minimapPanel.Width;
                    entityPainter.A(ScreenWidth, ScreenHeight);
                    if (minimapPanel.WasReleased())
                    {
                        EvvaBex.Settings.SettingsManager.Save();
                    }
                }
            }

            // Handle chat panel drag/resize
            if (chatVisible)
            {
                // The chat panel takes anchorBounds only when it has no grip and anchorBounds has
                // a positive width.
                if (!chatPanel2.HasGrip() && anchorBounds.Width > 0)
                    chatPanel2.SetBounds(anchorBounds.X, anchorBounds.Y, anchorBounds.Width, anchorBounds.Height);



                if (chatPanel2.UpdateDrag(current, previous, ScreenWidth, ScreenHeight))
                {
                    isPlaying = true;

                    // Save updated rect as resolution-independent fractions.
                    if (ScreenWidth > 0 && ScreenHeight > 0)
                    {
                        // Stored as fractions of the screen, for example X 480 on a 1920 px width
                        // is 0.25. The guard above prevents division by zero.
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracX = (float)chatPanel2.X / ScreenWidth;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracY = (float)chatPanel2.Y / ScreenHeight;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracW = (float)chatPanel2.Width / ScreenWidth;
                        EvvaBex.Settings.SettingsManager.Current.ChatPanelFracH = (float)chatPanel2.Height / ScreenHeight;
                    }
                    if (chatPanel2.WasReleased())
                    {
                        EvvaBex.Settings.SettingsManager.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Draws a floating marker above the target point of each of the player's pieces,
        /// once per tile. Falls back to a small gold square if the sprite is missing.
        /// </summary>
        private void DrawPieces(SpriteBatch batch)
        {
            // Returns without drawing when Cells, tileMap or Player is null.
            if (Cells == null || tileMap == null || Player == null)
                return;
            Texture2D heart = pixelTexture2?.am();
            // bob swings between -3 and +3 px with a period of about 2.5 s (2π / 2.5).
            float bob = (float)(Math.Sin(this.Elapsed().TotalSeconds * 2.5) * 3.0);

            // drawnCells is emptied each call so only one marker is drawn per tile per frame, even
            // when several pieces share a target tile.
            drawnCells.Clear();

            foreach (var chunk in Cells.Values)
            {
                if (!chunk.W() || chunk.mxu != Player.A())
                    continue;
                if (!chunk.myu.HasValue)
                    continue;

                Vector2 center = chunk.myu.Value;
                Point grid = new Point((int)(center.X / tileMap.TileSize()),
                        (int)(center.Y / tileMap.TileSize()));
                if (!drawnCells.Add(grid))
                    continue;

                Vector2 anchor;
                float spriteH;
                // With Camera.lxv the anchor comes from Camera.a and the sprite height is a fixed
                // 216 px. Otherwise the anchor is the tile center and the height is 1.4 tiles, for
                // example 44.8 px for 32 px tiles.
                if (global::Game.Camera.lxv)
                {
                    anchor = global::Game.Camera.a(grid.X, grid.Y);
                    spriteH = 216f;
                }
                else
                {
                    anchor = new Vector2(
                            grid.X * tileMap.TileSize() + tileMap.TileSize() * 0.5f,
                            grid.Y * tileMap.TileSize() + tileMap.TileSize() * 0.5f);
                    spriteH = tileMap.TileSize() * 1.4f;
                }

                if (heart != null)
                {
                    // Width keeps the texture's aspect: a 64x128 texture at height 44.8 is 22.4 px
                    // wide. The sprite's bottom sits at the anchor plus bob.
                    float w = heart.Width * (spriteH / heart.Height);
                    batch.Draw(heart,
                            new Rectangle(
                                    (int)(anchor.X - w * 0.5f),
                                    (int)(anchor.Y - spriteH + bob),
                                    (int)w, (int)spriteH),
                            Color.White);
                }
                else
                {
                    // The fallback square is 20% of the sprite height with a 6 px minimum,
                    // centered on the anchor; 44.8 px gives an 8 px square.
                    int hp = Math.Max(6, (int)(spriteH * 0.2f));
                    batch.Draw(pixelTexture2.A(),
                            new Rectangle((int)(anchor.X - hp / 2),
                                    (int)(anchor.Y - hp / 2), hp, hp),
                            Color.Gold);
                }
            }
        }


    }
}
