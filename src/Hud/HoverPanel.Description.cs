/*
 * Draws the hover panel body for the targeted building and provides small helpers for status
 * notices and a two-button strip. DrawPanel stacks a framed box, an optional described section,
 * the primary element's ability text, a legend of positive stat levels and an element-name row. It
 * threads a vertical cursor (yb) through DrawHeader, DrawSegments, DrawRow and DrawBulletLine, and
 * each returns or advances the next free y. Text lines stop once they would cross 6 px above the
 * box bottom. Wrapped and segmented text is cached in fields keyed on the text and width, so
 * WrapText and SegmentLines rerun only when either changes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;

namespace Hud
{
    public partial class HoverPanel
    {
        /// <summary>
        /// Called with the frame time, which drives only the pulse of the top accent strip. Each
        /// section below is separated by an 8 px gap.
        /// </summary>
        private void DrawPanel(SpriteBatch spriteBatch, float time)
        {
            Building tl = this.target;
            Rectangle box = this.AnchorBounds;
            // A null target, or a box narrower than 140 or shorter than 80, draws nothing at all.
            if (tl == null || box.Width < 140 || box.Height < 80)
            {
                return;
            }
            Color accent = this.GetElementColor();
            Rectangle frame = box;
            // The frame is 2 px larger on every side and drawn first, so the fill drawn next
            // leaves only a 2 px border showing.
            frame.Inflate(2, 2);
            spriteBatch.Draw(this.pixel, frame, Color.Lerp(this.borderColor, accent, 0.5f) * 0.8f);
            spriteBatch.Draw(this.pixel, box, this.fillColor * 0.88f);
            // The pulse alpha swings between 0.13 and 0.37. At time 0 it is 0.25.
            float pulse = 0.25f + 0.12f * (float)Math.Sin((double)(time * 2.2f));
            spriteBatch.Draw(this.pixel, new Rectangle(box.X, box.Y, box.Width, 2), accent * pulse);
            // yb starts 10 px below the top. rw is the wrap width, which is the box width minus 12
            // px of padding on each side.
            float yb = (float)(box.Y + 10);
            float rw = (float)(box.Width - 24);
            string diff;
            Color diffCol;
            ElementSpread.ElementProfile rewards;
            // This section appears only when TryDescribe returns true, and its text color comes
            // from the same call.
            if (TooltipRenderer.TryDescribe(tl, out diff, out diffCol))
            {
                yb = this.DrawHeader(spriteBatch, box, yb, StringTable.Bju(), accent, null);
                // Lines are rewrapped only when the text or the wrap width changed since the last
                // frame. Otherwise the previous descriptionSegments are reused.
                if (this.HeaderText != diff || this.cachedWidth != rw)
                {
                    this.HeaderText = diff;
                    this.cachedWidth = rw;
                    this.descriptionLines.Clear();
                    // Splitting on '\n' first keeps explicit line breaks, and each piece is then
                    // wrapped at 0.88 scale.
                    string[] rawLines = diff.Split('\n');
                    for (int i = 0; i < rawLines.Length; i++)
                    {
                        this.descriptionLines.AddRange(this.WrapText(rawLines[i], rw, 0.88f));
                    }
                    HoverPanel.SegmentLines(this.descriptionLines, this.descriptionSegments);
                }
                Color color = Color.Lerp(diffCol, Color.White, 0.2f);
                for (int j = 0; j < this.descriptionSegments.Count; j++)
                {
                    // Line step is the font line spacing times 0.88 plus a 3 px gap. With a
                    // LineSpacing of 20 that is 20.6 px.
                    float ys = this.font.LineSpacing * 0.88f + 3f;
                    // Lines that would pass 6 px above the box bottom are dropped, along with
                    // every line after them.
                    if (yb + ys > (float)(box.Bottom - 6))
                    {
                        break;
                    }
                    this.DrawSegments(spriteBatch, (float)(box.X + 12), yb, (float)(box.Width - 24), this.descriptionSegments[j], color, 0.88f);
                    yb += ys;
                }
                yb += 8f;
            }
            if (tl.PrimaryElement() != ElementType.None)
            {
                // The header carries the texture of the primary element.
                yb = this.DrawHeader(spriteBatch, box, yb, StringTable.BjV(), accent, GetElementTexture(tl.PrimaryElement()));
                string abilityText = tl.GetDescription();
                if (tl.PrimaryElement() == ElementType.Ice)
                {
                    // The ice text is rebuilt only when TryUpdate returns true for the stacks and
                    // Level2 pair, which avoids concatenating strings every frame.
                    if (this.iceLabel.TryUpdate(tl.Stacks(), tl.Level2))
                    {
                        // The first number is stacks × 0.5, capped at 55. For example, 40 stacks
                        // give 20, and 110 or more give 55. The second number is 5 × Level2,
                        // capped at 80, so Level2 = 10 gives 50.
                        float iceBonus = Math.Min(55f, tl.Stacks() * 0.5f);
                        this.iceLabel.tag = StringTable.BfQ() + iceBonus.ToString(StringTable.DQ()) + StringTable.Bfq() + Math.Min(5f * tl.Level2, 80f).ToString(StringTable.DS()) + StringTable.ajb();
                    }
                    abilityText = this.iceLabel.tag;
                }
                // Empty or whitespace text skips wrapping and drawing, but the 8 px gap after the
                // section still applies.
                if (!string.IsNullOrWhiteSpace(abilityText))
                {
                    // This cache uses its own fields, so the description and ability sections
                    // never invalidate each other.
                    if (this.CurrentLabel != abilityText || this.cachedNoteWidth != rw)
                    {
                        this.CurrentLabel = abilityText;
                        this.cachedNoteWidth = rw;
                        this.messageLog.Clear();
                        this.messageLog.AddRange(this.WrapText(abilityText, rw, 0.84f));
                        HoverPanel.SegmentLines(this.messageLog, this.noteSegments);
                    }
                    // Tint dark element colors up so the description text stays readable.
                    Color descCol = Color.Lerp(ElementSpread.ElementColor(tl.PrimaryElement()), Color.White, 0.45f);
                    for (int k = 0; k < this.noteSegments.Count; k++)
                    {
                        float ys2 = this.font.LineSpacing * 0.84f + 3f;
                        if (yb + ys2 > (float)(box.Bottom - 6))
                        {
                            break;
                        }
                        this.DrawSegments(spriteBatch, (float)(box.X + 12), yb, (float)(box.Width - 24), this.noteSegments[k], descCol, 0.84f);
                        yb += ys2;
                    }
                }
                yb += 8f;
            }
            // The stats header is drawn for every target, even when no level is positive.
            yb = this.DrawHeader(spriteBatch, box, yb, StringTable.alj(), accent, null);
            rewards = tl.Stats();
            // This is a reference comparison. The legend is rebuilt only when Stats() returns a
            // different instance, so changes to fields of the same instance keep the old entries.
            if (this.PendingData != (object)rewards)
            {
                this.PendingData = rewards;
                this.legendEntries.Clear();
                // A null profile leaves the legend empty, which leads to the fallback row below.
                if (rewards != null)
                {
                    // Each level above zero adds one (text, color) entry in this fixed order, and
                    // zero or negative levels add nothing. A FireLevel of 0.25 is shown as 25,
                    // formatted before its suffix.
                    if (rewards.FireLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.FireLevel * 100f).ToString(StringTable.DO()) + StringTable.aLg(), TooltipRenderer.GetElementColor(ElementType.Fire)));
                    }
                    if (rewards.IceLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.IceLevel * 100f).ToString(StringTable.DO()) + StringTable.Bfr(), TooltipRenderer.GetElementColor(ElementType.Ice)));
                    }
                    if (rewards.PoisonLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.PoisonLevel * 100f).ToString(StringTable.DO()) + StringTable.BfS(), TooltipRenderer.GetElementColor(ElementType.Poison)));
                    }
                    if (rewards.EarthLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.EarthLevel * 100f).ToString(StringTable.DO()) + StringTable.Bfs(), TooltipRenderer.GetElementColor(ElementType.Earth)));
                    }
                    if (rewards.LightningLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.LightningLevel * 100f).ToString(StringTable.DO()) + StringTable.BfT(), TooltipRenderer.GetElementColor(ElementType.Lightning)));
                    }
                    if (rewards.RadiationLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.RadiationLevel * 100f).ToString(StringTable.DO()) + StringTable.Bft(), TooltipRenderer.GetElementColor(ElementType.Radiation)));
                    }
                    if (rewards.EtherealLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + rewards.EtherealLevel.ToString(StringTable.DO()) + StringTable.BfU(), TooltipRenderer.GetElementColor(ElementType.Ethereal)));
                    }
                    if (rewards.SpiritLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.SpiritLevel * 100f).ToString(StringTable.DO()) + StringTable.aLf(), TooltipRenderer.GetElementColor(ElementType.Spirit)));
                    }
                    if (rewards.BloodLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.BloodLevel * 100f).ToString(StringTable.DO()) + StringTable.Bfu(), TooltipRenderer.GetElementColor(ElementType.Blood)));
                    }
                    if (rewards.EnergyLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.EnergyLevel * 100f).ToString(StringTable.DO()) + StringTable.BfV(), TooltipRenderer.GetElementColor(ElementType.Energy)));
                    }
                    if (rewards.NatureLevel > 0f)
                    {
                        this.legendEntries.Add((StringTable.bm() + (rewards.NatureLevel * 100f).ToString(StringTable.DQ()) + StringTable.Bfv(), TooltipRenderer.GetElementColor(ElementType.Nature)));
                    }
                }
            }
            if (this.legendEntries.Count == 0)
            {
                // An empty legend shows a single fallback row in a gray-blue.
                this.DrawRow(spriteBatch, box, ref yb, StringTable.Bjv(), new Color(150, 165, 190), 0.8f);
            }
            else
            {
                // More than four entries switch to two columns, filled column by column. With 7
                // entries there are 4 rows: entries 0–3 go on the left and 4–6 on the right.
                int columns = (this.legendEntries.Count > 4) ? 2 : 1;
                float cw = (float)(box.Width - 24) / (float)columns;
                int rows = (int)Math.Ceiling((double)this.legendEntries.Count / (double)columns);
                float lineH = this.font.LineSpacing * 0.8f + 3f;
                for (int i = 0; i < this.legendEntries.Count; i++)
                {
                    int col = i / rows;
                    int row = i % rows;
                    float ry = yb + (row * lineH);
                    // Cells that do not fit are skipped with continue rather than break. In
                    // column-major order, a later entry can sit in a higher row of the next column
                    // and still fit.
                    if (ry + lineH > box.Bottom - 6)
                    {
                        continue;
                    }
                    (string text, Color dot) cell = this.legendEntries[i];
                    string text2 = cell.text;
                    Color dot2 = cell.dot;
                    this.DrawBulletLine(spriteBatch, box.X + 12 + (col * cw), ry, cw - 8f, text2, Color.Lerp(dot2, Color.White, 0.3f), 0.8f, true, dot2);
                }
                // yb advances by the full row count even when some cells were skipped for lack of
                // room.
                yb += (rows * lineH) + 4f;
            }
            if (tl.PrimaryElement() != ElementType.None)
            {
                // The label is keyed on the element's integer value, so the name string is rebuilt
                // only when the element changes.
                if (this.elementLabel.TryUpdate((int)tl.PrimaryElement(), 0L))
                {
                    this.elementLabel.tag = StringTable.BjW() + ElementSpread.ElementName(tl.PrimaryElement());
                }
                this.DrawRow(spriteBatch, box, ref yb, this.elementLabel.tag, Color.Lerp(ElementSpread.ElementColor(tl.PrimaryElement()), Color.White, 0.4f), 0.78f);
            }
        }
        /// <summary>
        /// Returns the y for the next content, which is the incoming y plus the scaled title height
        /// plus 7 px.
        /// </summary>
        private float DrawHeader(SpriteBatch spriteBatch, Rectangle box, float y, string title, Color accent, Texture2D icon = null)
        {
            // Colored label with a short accent bar, an optional icon and a fading dashed rule.
            Vector2 textSize = this.font.MeasureString(title) * 0.8f;
            float x = (float)(box.X + 12);
            // The accent bar is the title height minus 2 px, but never less than 10 px. A 1 px
            // white line sits to its right.
            int barH = Math.Max(10, (int)textSize.Y - 2);
            spriteBatch.Draw(this.pixel, new Rectangle((int)x, (int)y + 1, 4, barH), accent);
            spriteBatch.Draw(this.pixel, new Rectangle((int)x + 4, (int)y + 1, 1, barH), Color.White * 0.4f);
            x += 11f;
            if (icon != null)
            {
                // The icon is 4 px taller than the bar and is offset by (barH − iconSize) / 2 = −2
                // px, so it stays centered on the bar.
                int iconSize = barH + 4;
                spriteBatch.Draw(icon, new Rectangle((int)x, (int)y + 1 + (barH - iconSize) / 2, iconSize, iconSize), Color.White);
                x += (float)(iconSize + 6);
            }
            spriteBatch.DrawString(this.font, title, new Vector2(x + 1f, y + 1f), Color.Black * 0.8f, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, title, new Vector2(x, y), Color.Lerp(accent, Color.White, 0.55f), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            // Dashes run from 10 px past the title to 12 px inside the right edge. Each is 4 px
            // long, one every 6 px, and fades linearly from alpha 0.6. With a dash length of 120,
            // the dash at offset 60 gets alpha 0.3.
            int lineY = (int)(y + (textSize.Y / 2f));
            int dashStart = (int)(x + textSize.X + 10f);
            int dashLength = Math.Max(0, box.Right - 12 - dashStart);
            for (int offset = 0; offset < dashLength; offset += 6)
            {
                float dashFade = 1f - ((float)offset / (float)Math.Max(1, dashLength));
                spriteBatch.Draw(this.pixel, new Rectangle(dashStart + offset, lineY, 4, 2), accent * (0.6f * dashFade));
            }
            return y + textSize.Y + 7f;
        }
        /// <summary>
        /// Draws one line without a marker. It advances y only when the line fits, and leaves y
        /// unchanged otherwise.
        /// </summary>
        private void DrawRow(SpriteBatch spriteBatch, Rectangle box, ref float y, string text, Color color, float scale)
        {
            float ys = (this.font.LineSpacing * scale) + 3f;
            if (y + ys > (float)(box.Bottom - 6))
            {
                return;
            }
            this.DrawBulletLine(spriteBatch, (float)(box.X + 12), y, (float)(box.Width - 24), text, color, scale, false, color);
            y += ys;
        }
        /// <summary>
        /// segs is cleared and gets one segment list per line in the same order, so segs[j] always
        /// matches lines[j].
        /// </summary>
        private static void SegmentLines(List<string> lines, List<List<(string text, bool highlight)>> segs)
        {
            segs.Clear();
            for (int index = 0; index < lines.Count; index++)
            {
                List<(string, bool)> value = new List<(string, bool)>();
                HoverPanel.SegmentText(lines[index], value);
                segs.Add(value);
            }
        }
        // Splits a line into alternating normal/highlighted segments.
        private static void SegmentText(string text, List<(string text, bool highlight)> into)
        {
            TextSource state;
            state.Text = text;
            into.Clear();
            if (string.IsNullOrEmpty(state.Text))
            {
                return;
            }
            int segStart = 0;
            // Each character is classified given the previous flag, and a new segment starts
            // wherever the flag flips. Flags F,F,T,T,F give three segments of lengths 2, 2 and 1.
            bool curHl = HoverPanel.IsNumberStart(0, false, ref state);
            for (int i = 1; i < state.Text.Length; i++)
            {
                bool isHl = HoverPanel.IsNumberStart(i, curHl, ref state);
                if (isHl != curHl)
                {
                    into.Add((state.Text.Substring(segStart, i - segStart), curHl));
                    segStart = i;
                    curHl = isHl;
                }
            }
            // The tail is always added, so non-empty text yields at least one segment, while null
            // or empty text yields none.
            into.Add((state.Text.Substring(segStart), curHl));
        }
        private void DrawSegments(SpriteBatch spriteBatch, float x, float y, float maxWidth, List<(string text, bool highlight)> segs, Color color, float scale)
        {
            // Width is measured over all segments together, so the whole line shrinks uniformly.
            float totalWidth = 0f;
            for (int i = 0; i < segs.Count; i++)
            {
                totalWidth += this.font.MeasureString(segs[i].Item1).X * scale;
            }
            // An overwide line is scaled by maxWidth / totalWidth, but never below 0.55 of the
            // base scale, so very long lines can still run past maxWidth. A line of 300 px with a
            // limit of 240 px gets 0.8 × scale.
            float drawScale = (totalWidth > maxWidth) ? (scale * Math.Max(0.55f, maxWidth / totalWidth)) : scale;
            float cursorX = x;
            for (int j = 0; j < segs.Count; j++)
            {
                (string, bool) segment = segs[j];
                string text = segment.Item1;
                // Highlighted segments are drawn white and the rest in the line color, each over a
                // black shadow offset by 1 px.
                Color segColor = segment.Item2 ? Color.White : color;
                spriteBatch.DrawString(this.font, text, new Vector2(cursorX + 1f, y + 1f), Color.Black * 0.65f, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(this.font, text, new Vector2(cursorX, y), segColor, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
                // The cursor advances by each segment's width at the shared drawScale, so the
                // segments abut exactly.
                cursorX += this.font.MeasureString(text).X * drawScale;
            }
        }
        private void DrawBulletLine(SpriteBatch spriteBatch, float x, float y, float maxWidth, string text, Color color, float scale, bool showDot, Color dotColor)
        {
            float lineHeight = this.font.LineSpacing * scale;
            if (showDot)
            {
                // Rotated square marker in the dot color with a lighter core.
                spriteBatch.Draw(this.pixel, new Vector2(x + 4f, y + lineHeight * 0.55f), new Rectangle?(), dotColor, (float)Math.PI / 4f, new Vector2(0.5f), 4.6f, SpriteEffects.None, 0f);
                spriteBatch.Draw(this.pixel, new Vector2(x + 4f, y + lineHeight * 0.55f), new Rectangle?(), Color.White * 0.55f, (float)Math.PI / 4f, new Vector2(0.5f), 2.2f, SpriteEffects.None, 0f);
                // The text moves 14 px right and loses 14 px of width to make room for the marker.
                x += 14f;
                maxWidth -= 14f;
            }
            // Shrink to fit the available width.
            float width = this.font.MeasureString(text).X * scale;
            // Shrink-to-fit follows the same rule as DrawSegments, including the floor of 0.55 ×
            // scale.
            float drawScale = (width > maxWidth) ? (scale * Math.Max(0.55f, maxWidth / width)) : scale;
            spriteBatch.DrawString(this.font, text, new Vector2(x + 1f, y + 1f), Color.Black * 0.65f, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, text, new Vector2(x, y), color, 0f, Vector2.Zero, drawScale, SpriteEffects.None, 0f);
        }
        private void ClearCardBounds()
        {
            for (int index = 0; index < this.secondaryItems.Count; index++)
            {
                // Rectangle.Empty has zero size, so Contains never succeeds on these items until
                // their bounds are set again.
                this.secondaryItems[index].Bounds = Rectangle.Empty;
            }
        }
        private Notice GetStatusInfo()
        {
            Building tl = this.target;
            MenuItem sel = this.CurrentUnit;
            // A missing target, a missing or hidden selection, or a target whose CanAct() returns
            // false all yield default(Notice).
            if (tl == null || sel == null || !sel.IsVisible || !tl.CanAct())
            {
                return default(Notice);
            }
            if (sel.name != null)
            {
                return default(Notice);
            }
            // The branches test which marker string sel.Label contains. The first match wins, so a
            // label containing several markers takes the earliest branch. If nothing matches, the
            // result has only the gold Tint set.
            string context = sel.Label;
            Notice stateToReturn = new Notice
            {
                Tint = Color.Gold
            };
            if (context.Contains(StringTable.Bip()))
            {
                stateToReturn.IsActive = true;
                int level = tl.GetMaxAmmo();
                if (this.glowBuffer.TryUpdate(level, 0L))
                {
                    // Shows level and level + 1 between fixed strings, so a value of 3 shows 3 and
                    // 4.
                    this.glowBuffer.tag = StringTable.Bjw() + level.ToString() + StringTable.BCy() + (level + 1).ToString() + StringTable.BjX();
                }
                stateToReturn.Text = this.glowBuffer.tag;
            }
            else if (context.Contains(StringTable.aZR()))
            {
                stateToReturn.IsActive = true;
                int pts = tl.GetFreeSlots();
                if (this.chargeLabel.TryUpdate(pts, 0L))
                {
                    string text;
                    if (pts <= 0)
                    {
                        text = StringTable.Bjx();
                    }
                    else
                    {
                        text = pts.ToString() + StringTable.BjY();
                    }
                    this.chargeLabel.tag = text;
                }
                stateToReturn.Text = this.chargeLabel.tag;
                // Tint is set outside the cached block, so it follows pts on every call: gold when
                // positive, light blue otherwise.
                stateToReturn.Tint = ((pts > 0) ? Color.Gold : new Color(150, 220, 255));
            }
            else if (context.Contains(StringTable.ayx()))
            {
                stateToReturn.IsActive = true;
                // The ratio comes from ScaleByCurrentHealth(25 × Level2), so Level2 = 4 passes
                // 100. Values below 0.005 count as zero and switch to the gray text.
                stateToReturn.HealthRatio = tl.ScaleByCurrentHealth(25L * tl.Level2);
                if ((double)stateToReturn.HealthRatio < 0.005)
                {
                    stateToReturn.Text = StringTable.Bjy();
                    stateToReturn.Tint = new Color(150, 165, 190);
                }
            }
            else if (context.Contains(StringTable.Do()))
            {
                stateToReturn.IsActive = true;
                // When Kind equals the fb string, the cost is the session stage, at least 1.
                // Otherwise it is Level2.
                long cost = (tl.Kind == StringTable.fb()) ? Math.Max(1, GameSession.GetInstance().stage) : tl.Level2;
                stateToReturn.PowerRatio = tl.ScaleByPowerRatio(cost);
                if ((double)stateToReturn.PowerRatio < 0.005)
                {
                    stateToReturn.Text = StringTable.BjZ();
                    stateToReturn.Tint = new Color(150, 165, 190);
                }
            }
            else if (context.Contains(StringTable.aFC()))
            {
                stateToReturn.IsActive = true;
                stateToReturn.Fill = 1f;
                stateToReturn.Text = StringTable.Bjz();
            }
            else if (context.Contains(StringTable.Fi()))
            {
                stateToReturn.IsActive = true;
                stateToReturn.Text = StringTable.BKA();
            }
            return stateToReturn;
        }
        private void LayoutButtons(Rectangle bounds)
        {
            // Two buttons side by side along the top edge, with a small gap between them.
            int h = MathHelper.Clamp(bounds.Height / 6, 18, 26);
            // The height is the bounds height divided by 6 and clamped to 18–26, so 120 px gives
            // 20. Each width is (Width − 12) / 2, so 200 px gives 94 px per button.
            int gap = 4;
            int w = (bounds.Width - 8 - gap) / 2;
            int x = bounds.X + 4;
            int y = bounds.Y + 4;
            this.IconFrame = new Rectangle(x, y, w, h);
            this.TextFrame = new Rectangle(x + w + gap, y, w, h);
        }
        private void DrawButton(SpriteBatch spriteBatch, Rectangle bounds, string label, bool enabled, Point mouse, float flash = 0f)
        {
            // Outlined button; a positive flash value tints it toward gold.
            bool hovered = bounds.Contains(mouse);
            Rectangle outline = bounds;
            outline.Inflate(1, 1);
            // The outline uses highlightColor when enabled and borderColor at 0.6 alpha when
            // disabled.
            Color outer = (enabled ? this.highlightColor : this.borderColor) * (enabled ? 0.9f : 0.6f);
            if (flash > 0f)
            {
                // A flash of 1 moves the outline 75% of the way toward gold.
                outer = Color.Lerp(outer, Color.Gold, 0.75f * flash);
            }
            spriteBatch.Draw(this.pixel, outline, outer);
            Color fill = enabled ? new Color(30, 60, 120) : this.fillColor * 0.9f;
            if (flash > 0f)
            {
                fill = Color.Lerp(fill, new Color(90, 70, 20), 0.6f * flash);
            }
            spriteBatch.Draw(this.pixel, bounds, (hovered && !enabled) ? Color.Lerp(fill, this.glowColor, 0.25f) : fill);
            if (enabled)
            {
                // Only enabled buttons get the 2 px underline at the bottom edge.
                spriteBatch.Draw(this.pixel, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), (flash > 0f) ? Color.Lerp(this.highlightColor, Color.Gold, 0.75f * flash) : this.highlightColor);
            }
            float textScale = 0.62f;
            Vector2 textSize = this.font.MeasureString(label) * textScale;
            // The label starts at 0.62 scale and shrinks to fit width − 8 with no lower limit. At
            // 100 px wide, a label that measures 120 px gives about 0.475.
            if (textSize.X > bounds.Width - 8)
            {
                textScale *= (float)(bounds.Width - 8) / textSize.X;
                textSize = this.font.MeasureString(label) * textScale;
            }
            // The label is centered both horizontally and vertically inside the bounds.
            Vector2 textPos = new Vector2((float)bounds.X + ((float)bounds.Width - textSize.X) / 2f, (float)bounds.Y + ((float)bounds.Height - textSize.Y) / 2f);
            Color textColor = enabled ? this.highlightColor : Color.LightGray;
            if (flash > 0f)
            {
                textColor = Color.Lerp(textColor, Color.Gold, 0.8f * flash);
            }
            spriteBatch.DrawString(this.font, label, textPos + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(this.font, label, textPos, textColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }
    }
}
