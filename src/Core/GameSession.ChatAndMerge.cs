/*
 * Draws the chat panel and turns clicks on the board into selections, link picks and building
 * merges, with smaller helpers for window sizing, overlay drawing and slot layout.
 * BuildMessageLabel splits a message into a coloured tag and coloured words, and DrawChatPanel
 * draws those labels (read back through GetCachedText) under the newest eight entries of Messages.
 * SelectAt tries seekers, then buildings, then enemies, and clears everything when nothing is hit.
 * A click on a second building while a move is pending goes to TryMergeWithPending, and the merge
 * itself is done by MergeBuildings or MergeBuildingsAt. These methods share Messages,
 * MessageTimes, the pending and active entities, IsMovePending and PendingTarget, BuildingsByCell
 * and the Board's link pick.
 */
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Enemy = Effects2.Enemy;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// Measures a message once so drawing does not have to. title keeps the raw message,
        /// subtitle the printable text, and scale its full pixel width. When a tag separator
        /// follows at least one character, the label is also split into a coloured tag and
        /// space-separated words, each with its own colour and advance width.
        /// </summary>
        private LabelData BuildMessageLabel(string message)
        {
            string text = StripNonPrintable(message);
            LabelData label = new LabelData
            {
                title = message,
                subtitle = text,
                scale = Font.MeasureString(text).X
            };

            int separator = text.IndexOf(StringTable.Fx());
            // A separator at index 0, or none at all (-1), leaves the label plain, and
            // DrawChatPanel then draws subtitle as one white string.
            if (separator > 0)
            {
                label.isVisible = true;
                // The tag keeps the text up to and including the first character of the separator
                // match.
                label.footer = text.Substring(0, separator + 1);
                // The separator index plus 2 skips that character and the one after it. Math.Min
                // keeps the start in range when the separator ends the text, and in that case
                // Substring returns an empty string and the word list holds one empty entry.
                string rest = text.Substring(Math.Min(separator + 2, text.Length));

                Color tagColor = accentColor;
                // Brackets and spaces are trimmed and the rest is upper-cased before the
                // colorByName lookup, so a tag such as "[red]" would match a key "RED". An unknown
                // tag keeps accentColor.
                string tag = label.footer.Trim(new char[] { '[', ']', ' ' }).ToUpper();
                if (colorByName.TryGetValue(tag, out Color namedColor))
                {
                    tagColor = namedColor;
                }
                label.labelColor = tagColor;
                // The tag's measured size is stored in labelPosition, and DrawChatPanel uses its X
                // to place the first word after the tag.
                label.labelPosition = Font.MeasureString(label.footer);
                string[] words = rest.Split(' ');
                label.lines = words;
                label.lineColors = new Color[words.Length];
                label.linePositions = new Vector2[words.Length];

                for (int i = 0; i < words.Length; i++)
                {
                    // Words are looked up in upper case too, so any word naming a known colour is
                    // drawn in that colour, and all the others are drawn in dimWhite.
                    label.lineColors[i] = colorByName.TryGetValue(words[i].ToUpper(), out Color wordColor) ? wordColor : dimWhite;
                    // Each advance is measured with a StringTable suffix appended, and this width
                    // alone moves the pen to the next word when drawing.
                    label.linePositions[i] = Font.MeasureString(words[i] + StringTable.DL());
                }
            }
            return label;
        }

        /// <summary>
        /// Draws the panel frame, up to eight message lines and the input row. It does nothing when
        /// chatPanelVisible is false. It also trims Messages to its newest eight entries and stores
        /// the panel frame in CameraBounds on every call that gets past the visibility check.
        /// </summary>
        private void DrawChatPanel()
        {
            if (!chatPanelVisible)
            {
                return;
            }

            // The UI scale follows viewport height. At 1080 px it is 1.0 × 0.85 = 0.85, at 2160 px
            // it is clamped to 1.2 × 0.85 = 1.02, and at 400 px it is clamped to 0.5 × 0.85 =
            // 0.425.
            float scale = MathHelper.Clamp(GraphicsDevice.Viewport.Height / 1080f, 0.5f, 1.2f) * 0.85f;
            // This is taken before trimming, but since it is capped at 8 it matches the count that
            // remains after trimming.
            int visibleLines = Math.Min(Messages.Count, 8);

            // The oldest messages (index 0) are dropped, so the list keeps only the newest eight.
            while (Messages.Count > 8)
            {
                Messages.RemoveAt(0);
            }

            float lineHeight = (Font.LineSpacing + 8f) * scale;
            float panelWidth = 420f * scale;
            float linesHeight = visibleLines * lineHeight;
            float inputHeight = lineHeight + 10f * scale;
            float panelHeight = linesHeight + inputHeight + 20f * scale;
            float panelX, panelY;

            // Placement has three cases. With the board ready, the panel sits bottom-left.
            // Otherwise, if the minimap has a width, the panel fills the minimap's column, either
            // inside its panel when a layout is active or just below its area. Otherwise the panel
            // is a scaled 420 px box at bottom-left. Only panelWidth and position change:
            // panelHeight keeps its scaled value.
            if (IsBoardReady())
            {
                panelWidth = Math.Min(560f, ScreenWidth * 0.34f);
                panelX = 24f;
                panelY = ScreenHeight - panelHeight - 64f;
            }
            else if (Minimap != null && Minimap.PanelWidth > 0)
            {
                panelWidth = Minimap.PanelWidth - 16;
                panelX = Minimap.PanelX + 8;
                panelY = HasActiveLayout() ? Minimap.PanelY + 8 : Minimap.Area.Bottom + 16;
            }
            else
            {
                panelWidth = 420f * scale;
                panelX = 15f;
                panelY = ScreenHeight - panelHeight - 20f;
            }

            // The bottom is clamped first and the top second, so a panel taller than the screen
            // ends up pinned 12 px from the top and runs off the bottom.
            if (panelY + panelHeight > ScreenHeight - 12)
            {
                panelY = ScreenHeight - panelHeight - 12f;
            }
            if (panelY < 12f)
            {
                panelY = 12f;
            }

            Vector2 origin = new Vector2(panelX, panelY);
            // The frame adds an 8 px margin around the content area on every side.
            Rectangle frame = new Rectangle((int)origin.X - 8, (int)origin.Y - 8, (int)panelWidth + 16, (int)panelHeight + 16);
            // CameraBounds receives the frame on every visible draw, so it follows the panel when
            // placement or message count changes.
            CameraBounds = frame;

            Color glowColor = new Color(64, 132, 222);
            Color accent = new Color(120, 205, 255);
            Color borderColor = new Color(30, 60, 120);
            Color backgroundColor = new Color(11, 16, 30);

            // The background and corner marks are drawn only when there is something to show:
            // messages, typed text, editing, or a ready board.
            if (visibleLines > 0 || Title.Length > 0 || isEditing || IsBoardReady())
            {
                if (panelWidth >= 150f)
                {
                    Rectangle glow = frame;
                    glow.Inflate(4, 4);
                    spriteBatch.Draw(textures.GetTexture01(), glow, glowColor * 0.15f);
                    Rectangle border = frame;
                    border.Inflate(2, 2);
                    spriteBatch.Draw(textures.GetTexture01(), border, borderColor * 0.6f);
                    spriteBatch.Draw(textures.GetTexture01(), frame, backgroundColor * 0.92f);
                    Rectangle highlight = new Rectangle(frame.X + 2, frame.Y + 2, frame.Width - 4, 2);
                    spriteBatch.Draw(textures.GetTexture01(), highlight, Color.White * 0.05f);
                    int cornerLength = 8;
                    Color cornerColor = accent * 0.4f;
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.X, frame.Y, cornerLength, 2), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.X, frame.Y, 2, cornerLength), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.Right - cornerLength, frame.Y, cornerLength, 2), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.Right - 2, frame.Y, 2, cornerLength), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.X, frame.Bottom - 2, cornerLength, 2), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.X, frame.Bottom - cornerLength, 2, cornerLength), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.Right - cornerLength, frame.Bottom - 2, cornerLength, 2), cornerColor);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(frame.Right - 2, frame.Bottom - cornerLength, 2, cornerLength), cornerColor);
                }
            }

            // A panel narrower than 150 px has no frame drawn (see above), and this return also
            // skips its text and input row.
            if (panelWidth < 150f)
            {
                return;
            }

            for (int i = 0; i < Messages.Count; i++)
            {
                float lineY = origin.Y + i * lineHeight;
                // GetCachedText(i) supplies the pre-measured label for message i, so fitting and
                // word layout below reuse widths instead of measuring each frame.
                LabelData label = GetCachedText(i);
                string text = label.subtitle;
                float lineScale = scale;
                float textWidth = label.scale;
                float maxWidth = panelWidth - 10f * scale;

                // A line too wide for the panel is shrunk to fit. With scale 0.85 and panelWidth
                // 357, maxWidth is 348.5. A 500 px line gives 425 > 348.5, so lineScale becomes
                // 348.5 / 500 ≈ 0.70.
                if (textWidth * scale > maxWidth)
                {
                    lineScale = maxWidth / textWidth;
                }

                if (label.isVisible)
                {
                    string tag = label.footer;
                    Color tagColor = label.labelColor;
                    Vector2 tagPosition = new Vector2(origin.X, lineY);
                    spriteBatch.DrawString(Font, tag, tagPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(Font, tag, tagPosition, tagColor, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                    // The stored tag size is unscaled, so it is multiplied by this line's scale.
                    // An 8 px gap, also scaled, separates the tag from the first word.
                    Vector2 tagSize = label.labelPosition * lineScale;
                    Vector2 wordsStart = new Vector2(tagPosition.X + tagSize.X + 8f * lineScale, tagPosition.Y);
                    string[] words = label.lines;
                    Vector2 wordPosition = wordsStart;

                    for (int w = 0; w < words.Length; w++)
                    {
                        string word = words[w];
                        Color wordColor = label.lineColors[w];
                        spriteBatch.DrawString(Font, word, wordPosition + new Vector2(1f, 1f), Color.Black * 0.4f, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                        spriteBatch.DrawString(Font, word, wordPosition, wordColor, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                        Vector2 wordSize = label.linePositions[w] * lineScale;
                        // The pen advances by the word's stored width, which already includes the
                        // measured suffix, so no separate gap is added between words.
                        wordPosition.X += wordSize.X;
                    }
                }
                else
                {
                    Vector2 textPosition = new Vector2(origin.X, lineY);
                    spriteBatch.DrawString(Font, text, textPosition + new Vector2(1f, 1f), Color.Black * 0.4f, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(Font, text, textPosition, Color.White * 0.9f, 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                }
            }

            // The input row starts below the message lines, so its position moves with the number
            // of visible messages.
            float inputY = origin.Y + linesHeight + 8f * scale;
            Rectangle divider = new Rectangle((int)origin.X, (int)inputY, (int)panelWidth, 1);
            spriteBatch.Draw(textures.GetTexture01(), divider, accent * 0.3f);
            // Elapsed time drives the caret blink below.
            float time = (float)GetElapsedTime().TotalSeconds;
            Vector2 inputPosition = new Vector2(origin.X, inputY + 6f * scale);

            if (isEditing)
            {
                Rectangle inputBox = new Rectangle((int)origin.X - 4, (int)inputY + 3, (int)panelWidth + 8, (int)(Font.LineSpacing * scale) + 8);
                spriteBatch.Draw(textures.GetTexture01(), inputBox, glowColor * 0.3f);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(inputBox.X, inputBox.Bottom - 1, inputBox.Width, 1), accent * 0.8f);
                // The caret flips every third of a second. At t = 0.5 s, (int)(1.5) = 1 is odd, so
                // StringTable.t() is shown. At t = 0.7 s, 2 is even, so StringTable.FX() is shown.
                string caret = ((int)(time * 3f) % 2 == 0) ? StringTable.FX() : StringTable.t();
                string inputText = StringTable.FY() + Title + caret;
                spriteBatch.DrawString(Font, inputText, inputPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, inputText, inputPosition, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // While editing, the method returns here, so the idle hint below is never drawn
                // over the input box.
                return;
            }

            // When not editing, only a faint hint string is drawn, at 90% of the panel scale.
            spriteBatch.DrawString(Font, StringTable.Fy(), inputPosition, accent * 0.35f, 0f, Vector2.Zero, scale * 0.9f, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Resizes the back buffer to the desktop work area and moves the window to its top-left
        /// corner. It asks Win32 SystemParametersInfo for the work area, and if user32 is missing
        /// it uses the full display size instead.
        /// </summary>
        private void FitToWorkArea()
        {
            // 48 is the Win32 SPI_GETWORKAREA action, which fills a rectangle given as left, top,
            // right, bottom.
            const int SpiGetWorkArea = 48;
            GridBounds workArea = default;
            try
            {
                SystemParametersInfo(SpiGetWorkArea, 0, ref workArea, 0);
            }
            catch (DllNotFoundException)
            {
                // Without user32 (any platform but Windows) the whole display stands in for the
                // work area.
                DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                workArea.MaxX = display.Width;
                workArea.MaxY = display.Height;
            }

            // Size is right minus left and bottom minus top. A work area of (0,0)–(1920,1040)
            // gives a 1920×1040 buffer at (0,0). In the fallback, MinX and MinY stay 0 from
            // default.
            int width = workArea.MaxX - workArea.MinX;
            int height = workArea.MaxY - workArea.MinY;
            ResizeBackBuffer(width, height);
            Window.Position = new Point(workArea.MinX, workArea.MinY);
        }

        /// <summary>
        /// Draws every HoverButton in Embers with the same spriteBatch, passing false as the flag.
        /// </summary>
        protected void DrawEmbers()
        {
            foreach (HoverButton button in Embers)
            {
                button.Draw(spriteBatch, false);
            }
        }

        /// <summary>
        /// Resolves a click in priority order: a seeker (only when no link is being picked), then a
        /// building of an allowed group under the point, then the nearest living enemy. If none is
        /// hit, it clears the pending entity, the action panel, the active entity, the HUD and any
        /// link pick.
        /// </summary>
        public void SelectAt(Vector2 position)
        {
            // With a link selected, seekers are ignored so that the click can reach a building as
            // the link target.
            if (!Board.HasSelectedLink)
            {
                Seeker seeker = HitTester.HitTest(position);
                if (seeker != null)
                {
                    SetPendingEntity(seeker.Body);
                    SetActiveEntity(null);
                    hudPanel?.Hide();
                    Board.CancelLinkPick();
                    Actions?.SetTarget(seeker.Body);
                    return;
                }
            }

            // Buildings are tried in BuildingsByCell enumeration order, and the first one whose
            // tile contains the point takes the click.
            foreach (var building in BuildingsByCell.Values)
            {
                // A building counts if its Group equals the local player's level. Otherwise it
                // counts only when enemy spawning is allowed, the group is a special room, and
                // that room's tile index equals the player's team. Any building failing all of
                // these is skipped.
                if (building.Group != LocalPlayer.Level && (!CanSpawnEnemies() || !IsSpecialRoom(building.Group) || ToTileIndex(building.Group) != GetPlayerTeam()))
                {
                    continue;
                }

                // The hit area is one tile square, with its top-left corner at building.Position.
                Rectangle bounds = new Rectangle((int)building.Position.X, (int)building.Position.Y, Grid.GetTileSize(), Grid.GetTileSize());
                if (!bounds.Contains(position))
                {
                    continue;
                }
                // While a move is pending with a PendingTarget set, TryMergeWithPending returns
                // true for any building, so the click ends here and ordinary selection below does
                // not run.
                if (IsMovePending && TryMergeWithPending(building))
                {
                    return;
                }

                if (Board.HasSelectedLink)
                {
                    var source = Board.selectedCreature;
                    if (source != null)
                    {
                        // Clicking the link source itself posts a message and returns, leaving the
                        // link pick active so another target can be chosen.
                        if (building == source)
                        {
                            GetInstance().Messages.Add(StringTable.FZ());
                            GetInstance().MessageTimes.Add(0f);
                            return;
                        }

                        // The link is applied locally first. When ActiveDialog is set, the pair of
                        // cells is also sent through it.
                        Board.ApplyLink(source, building, Board.selectedLink);
                        if (ActiveDialog != null)
                        {
                            // Cells are found by scanning for the building value. If a building is
                            // not in the map, FirstOrDefault yields a default Point (0,0).
                            Point sourceCell = BuildingsByCell.FirstOrDefault(entry => entry.Value == source).Key;
                            Point targetCell = BuildingsByCell.FirstOrDefault(entry => entry.Value == building).Key;
                            ActiveDialog.SendTileLink(sourceCell, targetCell, Board.selectedLink);
                        }

                        // After a link is made, the link pick, the pending entity, the action
                        // panel and the chosen source are all cleared, so the next click starts
                        // fresh.
                        GetInstance().Messages.Add(StringTable.Fz() + building.Kind + StringTable.fA() + Board.selectedLink);
                        GetInstance().MessageTimes.Add(0f);
                        Board.CancelLinkPick();
                        SetPendingEntity(null);
                        Actions?.Dismiss();
                        Board.selectedCreature = null;
                        return;
                    }
                }

                SetPendingEntity(building);
                SetActiveEntity(null);
                hudPanel?.Hide();
                Board.CancelLinkPick();
                // Only a building whose Kind equals StringTable.fa() becomes the link source.
                // Selecting any other building clears selectedCreature.
                Board.selectedCreature = building.Kind == StringTable.fa() ? building : null;
                Actions?.SetTarget(building);
                global::Effects2.AudioManager.PlaySound(PickSound(building), 2f);

                // Double-click detection compares against the time and building of the previous
                // building click.
                double now = GetElapsedTime().TotalSeconds;
                // A second click on the same playable building within 0.4 s selects every building
                // that has health, is playable and belongs to the local player's group.
                if (building.IsPlayable() && lastClickedUnit == building && now - LastTick <= 0.4)
                {
                    List<Building> group = new List<Building>();
                    foreach (Building other in BuildingsByCell.Values)
                    {
                        if (other.HasHealth() && other.Group == LocalPlayer.Level && other.IsPlayable())
                        {
                            group.Add(other);
                        }
                    }
                    SelectUnits(group);
                }

                // These are updated on every building click, so the timer restarts each time. A
                // third quick click counts as another double-click.
                lastClickedUnit = building;
                LastTick = now;
                return;
            }

            // Enemies are tried only after all buildings miss. Selecting one clears the pending
            // building and the action panel, and TrySelectEnemyAt sets the HUD.
            if (TrySelectEnemyAt(position))
            {
                SetPendingEntity(null);
                Actions?.Dismiss();
                Board.CancelLinkPick();
                return;
            }

            // If nothing was hit, all selection and picking state is cleared.
            SetPendingEntity(null);
            Actions?.Dismiss();
            SetActiveEntity(null);
            hudPanel?.Hide();
            Board.CancelLinkPick();
        }

        /// <summary>
        /// Selects the living enemy under the point, shows it in the HUD and returns true. It
        /// returns false with no level loaded, while a layout is active, or when no living enemy's
        /// bounds contain the point.
        /// </summary>
        private bool TrySelectEnemyAt(Vector2 position)
        {
            if (ActiveLevel == null)
            {
                return false;
            }
            if (HasActiveLayout())
            {
                return false;
            }

            Enemy closest = null;
            float closestDistance = float.MaxValue;
            Point point = position.ToPoint();

            foreach (var enemy in ActiveLevel.GetEnemies().Values)
            {
                if (enemy == null || !enemy.IsAlive())
                {
                    continue;
                }

                // Among overlapping enemies, the one whose Position is closest to the click wins.
                // On an exact tie, the first one enumerated stays.
                if (enemy.GetBounds().Contains(point))
                {
                    float distance = Vector2.Distance(enemy.Position, position);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        closest = enemy;
                    }
                }
            }

            if (closest == null)
            {
                return false;
            }

            SetActiveEntity(closest);
            hudPanel?.Show(closest);
            return true;
        }

        /// <summary>
        /// Hands the HUD and active selection from one enemy object to its replacement, but only
        /// when the previous one is the current active entity. Null arguments or any other
        /// selection leave everything unchanged.
        /// </summary>
        internal void ReplaceSelectedEnemy(Enemy previous, Enemy replacement)
        {
            if (previous == null || replacement == null)
            {
                return;
            }
            if (GetActiveEntity() != previous)
            {
                return;
            }
            SetActiveEntity(replacement);
            hudPanel?.Show(replacement);
        }

        /// <summary>
        /// Merges the building at second into the building at first, looked up by cell. It quits if
        /// either cell is empty or either building is of an excluded kind. Unlike MergeBuildings,
        /// it posts no message, sends nothing through ActiveDialog and leaves IsMovePending and
        /// PendingTarget unchanged.
        /// </summary>
        public void MergeBuildingsAt(Point first, Point second)
        {
            if (!BuildingsByCell.TryGetValue(first, out Building target) || !BuildingsByCell.TryGetValue(second, out Building source))
            {
                return;
            }
            // The same set of excluded kinds is checked in TryMergeWithPending, so a click cannot
            // stage a merge that this method would refuse.
            if (target.Kind == StringTable.eT() || target.Kind == StringTable.ee() || target.Kind == StringTable.fB() ||
                source.Kind == StringTable.eT() || source.Kind == StringTable.ee() || source.Kind == StringTable.fB() ||
                target.Kind == StringTable.fb() || target.Kind == StringTable.fC() || source.Kind == StringTable.fb() || source.Kind == StringTable.fC() ||
                target.Kind == StringTable.fc() || source.Kind == StringTable.fc())
            {
                return;
            }

            // Level2 takes the higher of the two, and DamageLevel does the same below.
            if (target.Level2 < source.Level2)
            {
                target.Level2 = source.Level2;
            }

            // BasePower is reset to 0 on every merge.
            target.BasePower = 0;
            // A target that has not been merged yet takes the source's effects as items.
            // IsInvulnerable is set true below, so on every later merge each source effect is
            // instead folded into the target's stats at half weight.
            if (!target.IsInvulnerable)
            {
                target.Effects2.AddRange(source.Effects2);
            }
            else
            {
                // Each effect adds half its Weight to Regen, half its Value to Speed, half its
                // MaxStack to Experience and half its Durability to Health. Weight is cast to long
                // before the division, so a Weight of 5 adds 2.
                foreach (var item in source.Effects2)
                {
                    target.Regen(target.Regen() + (long)item.Weight / 2);
                    target.Speed(target.Speed() + item.Value / 2f);
                    target.Experience(target.Experience() + item.MaxStack / 2);
                    target.Health(target.Health() + item.Durability / 2);
                    // Scale shrinks by each effect's MinDamage but never drops below 0.2.
                    target.Scale = Math.Max(0.2f, target.Scale - item.MinDamage);
                }
            }

            if (target.DamageLevel < source.DamageLevel)
            {
                target.DamageLevel = source.DamageLevel;
            }

            target.IsInvulnerable = true;
            // Level3 counts merges: both at 0 gives 1, and 2 with 1 gives 4.
            target.Level3 = target.Level3 + source.Level3 + 1;
            target.Stacks(source.Stacks() + target.Stacks());
            target.MergedFromType = source.Kind;
            // The target's old primary element becomes its secondary, and the source's primary
            // becomes the target's primary.
            var element = target.PrimaryElement();
            target.PrimaryElement(source.PrimaryElement());
            target.SecondaryElement(element);
            // Regen, Health, Speed and Experience become the sums of both buildings' values, added
            // after the per-effect bonuses above.
            target.Regen((long)((target.Regen() + source.Regen()) * 1d));
            target.Health((long)((target.Health() + source.Health()) * 1d));
            target.Speed((target.Speed() + source.Speed()) * 1f);
            target.Experience((int)((target.Experience() + source.Experience()) * 1d));
            target.AccentColor = Projectile.ColorForBuilding(source.Kind);
            // The sprite is reassigned after all stats and the accent colour change, so it
            // reflects the merged state.
            target.AssignSprite();

            // The source is removed by a value lookup. If it is not found, the default pair has a
            // null Value and nothing is removed.
            var match = BuildingsByCell.FirstOrDefault(entry => entry.Value == source);
            if (match.Value != null)
            {
                BuildingsByCell.Remove(match.Key);
            }

            // The particle burst is placed at Position plus (64, 64).
            this.GetParticleSystem().SpawnSpiralParticles(target.Position + new Vector2(64, 64), 20, Color.LightGoldenrodYellow, 1f);
        }

        /// <summary>
        /// Called for a building click while a move is pending. It returns false only when there is
        /// no pending move, no PendingTarget or no building. Every other case returns true, so the
        /// click is consumed: a message for the pending building itself, a message for an excluded
        /// kind, or otherwise the action panel for the clicked building. It performs no merge
        /// itself.
        /// </summary>
        public bool TryMergeWithPending(Building building)
        {
            if (!IsMovePending || PendingTarget == null || building == null)
            {
                return false;
            }
            if (building == PendingTarget)
            {
                Messages.Add(StringTable.fD());
                MessageTimes.Add(0f);
                return true;
            }

            if (building.Kind == StringTable.eT() || building.Kind == StringTable.ee() ||
                PendingTarget.Kind == StringTable.eT() || PendingTarget.Kind == StringTable.ee() ||
                building.Kind == StringTable.fB() || PendingTarget.Kind == StringTable.fB() ||
                building.Kind == StringTable.fb() || PendingTarget.Kind == StringTable.fb() ||
                building.Kind == StringTable.fC() || PendingTarget.Kind == StringTable.fC() ||
                building.Kind == StringTable.fc() || PendingTarget.Kind == StringTable.fc())
            {
                Messages.Add(StringTable.fd());
                MessageTimes.Add(0f);
                return true;
            }

            // No merge happens here: the action panel is opened for the clicked building, and the
            // merge is left to later input.
            Actions?.Show(building);
            return true;
        }

        /// <summary>
        /// Merges source into target and then clears the pending move. Stat rules match
        /// MergeBuildingsAt. In addition, this method posts a summary message, sends the swap
        /// through ActiveDialog when present, and resets IsMovePending, PendingTarget, the pending
        /// entity and the action panel.
        /// </summary>
        public void MergeBuildings(Building target, Building source)
        {
            // Null buildings, or the same building passed twice, are ignored, so a building is
            // never merged into itself.
            if (target == null || source == null || target == source)
            {
                return;
            }

            if (target.Level2 < source.Level2)
            {
                target.Level2 = source.Level2;
            }

            target.BasePower = 0;
            if (!target.IsInvulnerable)
            {
                target.Effects2.AddRange(source.Effects2);
            }
            else
            {
                foreach (var item in source.Effects2)
                {
                    target.Regen(target.Regen() + (long)item.Weight / 2);
                    target.Speed(target.Speed() + item.Value / 2f);
                    target.Experience(target.Experience() + item.MaxStack / 2);
                    target.Health(target.Health() + item.Durability / 2);
                    target.Scale = Math.Max(0.2f, target.Scale - item.MinDamage);
                }
                // This message is posted only when the target had already been merged before.
                Messages.Add(StringTable.fE());
            }

            if (target.DamageLevel < source.DamageLevel)
            {
                target.DamageLevel = source.DamageLevel;
            }

            target.IsInvulnerable = true;
            target.Level3 = target.Level3 + source.Level3 + 1;
            target.Stacks(source.Stacks() + target.Stacks());
            target.MergedFromType = source.Kind;
            var element = target.PrimaryElement();
            target.PrimaryElement(source.PrimaryElement());
            target.SecondaryElement(element);
            target.Regen(target.Regen() + source.Regen());
            target.Health(target.Health() + source.Health());
            target.Speed(target.Speed() + source.Speed());
            target.Experience(target.Experience() + source.Experience());
            target.AccentColor = Projectile.ColorForBuilding(source.Kind);
            target.AssignSprite();

            // The summary reads source.Level2 after target.Level2 may have been raised, but the
            // source's own value is unchanged.
            Messages.Add(StringTable.fe() + source.Kind + StringTable.fF() + source.Level2 + StringTable.ff() + target.Kind + StringTable.BL());

            this.GetParticleSystem().SpawnSpiralParticles(target.Position + new Vector2(64, 64), 20, Color.LightGoldenrodYellow, 1f);
            var match = BuildingsByCell.FirstOrDefault(entry => entry.Value == source);
            if (match.Value != null)
            {
                BuildingsByCell.Remove(match.Key);
            }

            // The swap is sent after the source has left BuildingsByCell, using both buildings'
            // tile points.
            if (ActiveDialog != null)
            {
                ActiveDialog.SendTileSwap(target.TilePoint(), source.TilePoint());
            }
            // Clearing these means the next building click is an ordinary selection again, not
            // another merge.
            IsMovePending = false;
            PendingTarget = null;
            SetPendingEntity(null);
            Actions?.Dismiss();
        }

        /// <summary>
        /// Lets the action panel handle a click on the pending entity and reports whether it did.
        /// It returns false when there is no pending entity, when that entity belongs to another
        /// group, or when an options popup on the board is under the cursor. Holding either Shift
        /// key is passed on to Actions.HandleMouse.
        /// </summary>
        public bool HandleActionPanelClick(MouseState mouse)
        {
            KeyboardState keyboard = Keyboard.GetState();
            bool shiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);

            // Entities of another group never open their action panel to this player.
            if (GetPendingEntity() != null && GetPendingEntity().Group != LocalPlayer.Level)
            {
                return false;
            }
            if (ActiveDialog != null && GetPendingEntity() != null && LocalPlayer.Level != GetPendingEntity().Group)
            {
                return false;
            }
            // When the board's options popup is open and under the scaled cursor, the click is
            // left to the popup.
            if (Board.IsOpen() && Board.GetMode() == PanelMode.Options)
            {
                if (Board.IsPointInPopup(ScaledMouse.GetScaledState().Position))
                {
                    return false;
                }
            }
            if (GetPendingEntity() == null)
            {
                return false;
            }
            if (Actions != null && Actions.HandleMouse(mouse, shiftHeld))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps a world position to UI coordinates. It projects isometrically when IsoGrid is
        /// enabled, applies the camera transform if there is a camera, then divides by the UI
        /// scale. Without a camera, the projected point is returned unscaled.
        /// </summary>
        public Vector2 WorldToScreen(Vector2 position)
        {
            Vector2 projected = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(position.X, position.Y) : position;
            if (Camera2 == null)
            {
                return projected;
            }
            return Vector2.Transform(projected, Camera2.Transform) / GetUiScale();
        }

        /// <summary>
        /// Gives the screen rectangle of action-panel slot `index`, laid out row by row below the
        /// panel title. With the defaults (56 px slots, 10 px gaps, 3 columns), index 4 is column
        /// 1, row 1, placed at left + 66 and top + 66.
        /// </summary>
        public Rectangle GetSlotBounds(int index)
        {
            int slotSize = 56;
            int spacing = 10;
            int columns = 3;
            int padding = 15;

            // For kind fc, the grid switches to 10 columns with 4 px gaps, and the slot size comes
            // from Actions.StorageSlotSize().
            if (Actions?.Target?.Kind == StringTable.fc())
            {
                slotSize = Actions.StorageSlotSize();
                spacing = 4;
                columns = 10;
            }

            // Without Actions, a fixed panel rectangle is used as the origin.
            Rectangle panel = Actions != null ? Actions.Slot1Bounds : new Rectangle(360, 70, 218, 200);

            float titleScale = 1.0f;
            MeasureLabels();
            Vector2 titleSize = TitleSize * titleScale;

            // The title height comes from TitleSize, read after MeasureLabels runs. Content starts
            // at panel.Y + 10 + title height + 6, and slots begin 12 px lower still.
            int contentTop = (int)(panel.Y + 10 + titleSize.Y + 6);

            int left = panel.X + padding;
            int top = contentTop + 12;
            // For kind fc, index 12 with 10 columns is column 2, row 1.
            int column = index % columns;
            int row = index / columns;

            return new Rectangle(left + column * (slotSize + spacing), top + row * (slotSize + spacing), slotSize, slotSize);
        }

        /// <summary>
        /// Draws the action panel, then the HUD panel, each only if present.
        /// </summary>
        public void DrawOverlayPanels()
        {
            Actions?.Draw2(spriteBatch);
            hudPanel?.Draw(spriteBatch);
        }
    }
}
