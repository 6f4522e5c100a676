/*
 * Draws the stat panel for the hovered target. DrawTooltip takes its numbers from
 * BuildStats(target) and from the passed Notice, and keeps each formatted string in its own buffer
 * until the value changes. It fills three reused lists: icon rows, tags and element lines. It then
 * lays the rows out in one or two columns above the bottom text lines. DrawBar calls LayoutBar
 * first and draws inside the frame rectangles LayoutBar stores in fields. CycleOption changes the
 * target name the bar shows. DrawLine centres and shrinks every bottom line, and DrawSubPanel
 * draws Catalog only while four flags are all clear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;

namespace Hud
{
    // Stat panel drawing for the hovered building: the target selector bar,
    // the stat rows with icons, the tag line, the element affinity lines and
    // the slot usage line.
    public partial class HoverPanel
    {
        // The whole stat panel. Stat rows are laid out in one or two columns
        // between the selector bar and the text lines at the bottom.
        private void DrawTooltip(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, int top, in Notice hover)
        {
            // measure is built from default and then has its fields set, so it is a value type. It
            // is passed by ref to MeasureLabelWidth, which reads Entries and Scale from it.
            LabelMeasure measure = default;
            measure.Owner = this;
            // With no session, lk is null and every sprite lookup below yields null, so the rows
            // are drawn without icons rather than failing.
            ArtCatalog lk = GameSession.GetInstance()?.textures;
            ElementState run = BuildStats(target);
            DrawBar(spriteBatch, bounds, top);
            // The selector bar drawn just above is 22 pixels high, so the stat rows start 4 pixels
            // below it.
            int y0 = top + 22 + 4;
            string dollarsSuffix = null;
            string powerSuffix = null;
            string percentSuffix = null;
            // Ratios below 0.005 count as absent and leave the suffix null. For example, 0.004
            // shows no suffix, while 0.005 shows the formatted number beside the row.
            if (hover.HealthRatio >= 0.005)
            {
                // A string is reformatted only when TryUpdate returns true for the new key, so an
                // unchanged value reuses the previous tag string from frame to frame.
                if (hoverValue1Text.TryUpdate(DoubleBits(hover.HealthRatio), 0L))
                {
                    hoverValue1Text.tag = FormatNumber(hover.HealthRatio);
                }
                dollarsSuffix = hoverValue1Text.tag;
            }
            if (hover.PowerRatio >= 0.005)
            {
                if (captionBuffer.TryUpdate(DoubleBits(hover.PowerRatio), 0L))
                {
                    captionBuffer.tag = FormatNumber(hover.PowerRatio);
                }
                powerSuffix = captionBuffer.tag;
            }
            // The fill suffix needs a strictly positive Fill; zero or a negative value leaves
            // percentSuffix null.
            if (hover.Fill > 0f)
            {
                if (hoverValue3Text.TryUpdate(FloatBits(hover.Fill), 0L))
                {
                    hoverValue3Text.tag = StringTable.bm() + hover.Fill.ToString(StringTable.DS()) + StringTable.Dq();
                }
                percentSuffix = hoverValue3Text.tag;
            }
            // These five values back the rows that are added on every draw, whatever the stats
            // hold.
            if (primaryValueText.TryUpdate(run.BaseDamage, 0L))
            {
                primaryValueText.tag = run.BaseDamage.ToString(StringTable.DO());
            }
            if (flashBuffer.TryUpdate(run.BonusDamage, 0L))
            {
                flashBuffer.tag = run.BonusDamage.ToString(StringTable.DO());
            }
            if (distanceText.TryUpdate(FloatBits(run.Speed), 0L))
            {
                distanceText.tag = TimeFormatter.FormatRate(run.Speed);
            }
            if (errorBuffer.TryUpdate(run.Range, 0L))
            {
                errorBuffer.tag = run.Range.ToString(StringTable.DO());
            }
            if (countText.TryUpdate(run.Cost, 0L))
            {
                countText.tag = run.Cost.ToString(StringTable.DO());
            }
            // iconRows is a shared field that is cleared here each frame, so its contents are
            // valid only until the next draw.
            measure.Entries = iconRows;
            measure.Entries.Clear();
            // Tuple order is icon, label, value text, accent colour, suffix. The accent colours
            // the label, the value is drawn in white, and a non-null suffix follows in lime green.
            measure.Entries.Add((lk?.GetSprite11(), StringTable.aEl(), primaryValueText.tag, new Microsoft.Xna.Framework.Color(80, 200, 120), dollarsSuffix));
            measure.Entries.Add((lk?.GetSprite10(), StringTable.BKB(), flashBuffer.tag, new Microsoft.Xna.Framework.Color(231, 76, 60), powerSuffix));
            measure.Entries.Add((lk?.GetSprite13(), StringTable.BKd(), distanceText.tag, new Microsoft.Xna.Framework.Color(120, 190, 255), (string)null));
            measure.Entries.Add((lk?.GetSprite09(), StringTable.aEn(), errorBuffer.tag, new Microsoft.Xna.Framework.Color(176, 190, 197), (string)null));
            measure.Entries.Add((lk?.GetSprite06(), StringTable.BKE(), countText.tag, new Microsoft.Xna.Framework.Color(150, 220, 255), (string)null));
            // The splash row also appears when Splash is zero but a fill suffix exists, so that
            // suffix still has a row to sit on. It then shows 0 followed by the suffix.
            if (run.Splash > 0f || percentSuffix != null)
            {
                if (chanceText.TryUpdate(FloatBits(run.Splash), 0L))
                {
                    // Splash is a fraction scaled to a percentage: 0.25 becomes 25 before the
                    // appended string.
                    chanceText.tag = (run.Splash * 100f).ToString(StringTable.DO()) + StringTable.Dq();
                }
                measure.Entries.Add((lk?.GetSprite14(), StringTable.aEN(), chanceText.tag, new Microsoft.Xna.Framework.Color(255, 196, 0), percentSuffix));
            }
            // The armour row is added only for a positive Armor; zero or negative adds nothing.
            if (run.Armor > 0)
            {
                if (bonusCountText.TryUpdate(run.Armor, 0L))
                {
                    bonusCountText.tag = StringTable.bm() + run.Armor + StringTable.Dq();
                }
                measure.Entries.Add((lk?.GetSprite09(), StringTable.BKe(), bonusCountText.tag, new Microsoft.Xna.Framework.Color(255, 140, 60), (string)null));
            }
            // Tags, joined into a single line below the element lines.
            List<(string, Microsoft.Xna.Framework.Color)> tags = plainLines;
            tags.Clear();
            // Only targets that can act get the type tag. Non-bombard types get one tag, and
            // bombard types get a different tag only when they have no secondary.
            if (target.CanAct())
            {
                if (!target.IsBombardType())
                {
                    tags.Add((StringTable.BKF(), new Microsoft.Xna.Framework.Color(150, 220, 255)));
                }
                else if (!run.HasSecondary)
                {
                    tags.Add((StringTable.BKf(), new Microsoft.Xna.Framework.Color(210, 180, 120)));
                }
            }
            if (run.Slow > 0f)
            {
                if (armorText.TryUpdate(FloatBits(run.Slow), 0L))
                {
                    armorText.tag = StringTable.BKG() + run.Slow.ToString(StringTable.DQ()) + StringTable.Dq();
                }
                tags.Add((armorText.tag, new Microsoft.Xna.Framework.Color(200, 80, 80)));
            }
            // Chain is a fraction shown ×100, as splash is above; the Slow value above is printed
            // unscaled.
            if (run.Chain > 0f)
            {
                if (dodgeText.TryUpdate(FloatBits(run.Chain), 0L))
                {
                    dodgeText.tag = StringTable.BKg() + (run.Chain * 100f).ToString(StringTable.DQ()) + StringTable.BKH();
                }
                tags.Add((dodgeText.tag, new Microsoft.Xna.Framework.Color(120, 220, 150)));
            }
            if (run.HasPrimary)
            {
                tags.Add((StringTable.BKh(), new Microsoft.Xna.Framework.Color(255, 150, 60)));
            }
            if (run.HasSecondary)
            {
                tags.Add((StringTable.BKI(), new Microsoft.Xna.Framework.Color(180, 120, 230)));
            }
            // Element affinities, one line each; a placeholder when there are none.
            List<(string, Microsoft.Xna.Framework.Color)> rge = colorLines;
            rge.Clear();
            // When both elements are None, one grey placeholder line stands in for the affinities.
            if (run.PrimaryElement == EvvaBex.ElementType.None && run.SecondaryElement == EvvaBex.ElementType.None)
            {
                rge.Add((StringTable.BKi(), Microsoft.Xna.Framework.Color.Gray));
            }
            else
            {
                // The buffer is keyed on the element's integer value, so the line is rebuilt only
                // when the primary element changes.
                if (counterBuffer.TryUpdate((int)run.PrimaryElement, 0L))
                {
                    counterBuffer.tag = run.PrimaryElement + StringTable.q() + ElementName(run.PrimaryElement);
                }
                rge.Add((counterBuffer.tag, GetElementColor(run.PrimaryElement)));
                // The secondary line is skipped when it is None or equal to the primary, so the
                // same element is never listed twice.
                if (run.SecondaryElement != EvvaBex.ElementType.None && run.SecondaryElement != run.PrimaryElement)
                {
                    if (legendBuffer.TryUpdate((int)run.SecondaryElement, 0L))
                    {
                        legendBuffer.tag = run.SecondaryElement + StringTable.q() + ElementName(run.SecondaryElement);
                    }
                    rge.Add((legendBuffer.tag, GetElementColor(run.SecondaryElement)));
                }
            }
            // Slot usage line at the very bottom; gold while free slots remain.
            string details = null;
            Microsoft.Xna.Framework.Color detailsColor = new Microsoft.Xna.Framework.Color(150, 165, 190);
            if (target.CanAct())
            {
                // All three slot counts are read fresh each frame; only the free count decides the
                // colour.
                int M = target.GetUsedSlots();
                int pv = target.GetMaxAmmo();
                int ol = target.GetFreeSlots();
                // The key is the pair (used, max). Zero or negative used slots give the form that
                // prints only the max; otherwise both numbers are printed.
                if (levelText.TryUpdate(M, pv)) levelText.tag = (M <= 0) ? (StringTable.BKJ() + pv + StringTable.BKj()) : (StringTable.BKK() + M + StringTable.cp() + pv + StringTable.BKk());
                details = levelText.tag;
                if (ol > 0) detailsColor = Microsoft.Xna.Framework.Color.Gold;
            }
            // The hover text joins the element list, so it is drawn as one more centred line and
            // counted in hudCount below.
            if (!string.IsNullOrEmpty(hover.Text))
            {
                rge.Add((hover.Text, hover.Tint));
            }
            const float capSize = 0.78f, detSize = 0.92f;
            // Example: with a LineSpacing of 20, capH = (int)15.6 + 2 = 17 and, when details
            // exist, detH = (int)18.4 + 6 = 24.
            int capH = (int)(font.LineSpacing * capSize) + 2;
            int detH = (details != null) ? (int)(font.LineSpacing * detSize) + 6 : 0;

            // All tags share a single joined line, so any number of tags adds only one line of
            // height.
            int hudCount = rge.Count + (tags.Count > 0 ? 1 : 0);
            // Bottom edge of the stat-row area. Example: Bottom 400, three lines of 17 and detH 24
            // give 400 − 6 − 51 − 24 = 319.
            int statsTop = bounds.Bottom - 6 - (hudCount * capH) - detH;

            // Two columns when the widest row fits in half the width, else one;
            // rows share the remaining height up to 36 pixels each.
            measure.Scale = 0.96f;
            float ml = 0f;
            // ml is the widest row measured at measure.Scale, and it decides the column count.
            for (int q = 0; q < measure.Entries.Count; q++)
                ml = Math.Max(ml, MeasureLabelWidth(q, ref measure));
            float rW = (bounds.Width - 16) / 2f;
            // Example: a width of 300 gives rW = 142, so two columns are used when the widest row
            // is at most 134 pixels.
            int cols = (ml <= rW - 8f) ? 2 : 1;
            // A single column that would be too cramped falls back to two.
            if (cols == 1 && (statsTop - y0) / (float)measure.Entries.Count < font.LineSpacing * measure.Scale + 2f) cols = 2;
            // R is the number of rows per column; for example, 7 entries in 2 columns gives 4.
            int R = (int)Math.Ceiling(measure.Entries.Count / (float)cols);
            float cW = (cols == 2) ? rW : (bounds.Width - 16);
            // Rows share the free height, each at most 36 pixels; Math.Max guards the division
            // when R is 0.
            float cellH = Math.Min(36f, (statsTop - y0) / (float)Math.Max(1, R));
            // Icon size follows the cell, clamped to 16–26. A 36-pixel cell gives 30, clamped to
            // 26, and a 20-pixel cell gives 14, raised to 16.
            int tex = (int)Microsoft.Xna.Framework.MathHelper.Clamp(cellH - 6f, 16f, 26f);

            // Column-major: rows fill the left column first, then the right one.
            for (int i = 0; i < measure.Entries.Count; i++)
            {
                // Column-major placement: with R = 4, entry 5 lands in column 1, row 1.
                int col = i / R, row = i % R;
                float x = bounds.X + 8 + col * cW, y = y0 + row * cellH;
                float scale = 1f;
                float full = MeasureLabelWidth(i, ref measure);
                // A row still wider than its cell is shrunk to fit, but never below 0.6 of the
                // base scale.
                if (full > cW - 8f)
                    scale = Math.Max(0.6f, (cW - 8f) / full);
                float rowScale = measure.Scale * scale;
                var (icon, label, value, accent, suffix) = measure.Entries[i];
                float textX = x;
                // The icon is drawn centred in the cell when present.
                if (icon != null)
                {
                    // The icon is centred vertically in the cell, and the label and value start 5
                    // pixels to its right.
                    spriteBatch.Draw(icon, new Microsoft.Xna.Framework.Rectangle((int)x, (int)(y + (cellH - tex) / 2f), tex, tex), Microsoft.Xna.Framework.Color.White);
                    textX += tex + 5;
                }
                AddText(label, new Microsoft.Xna.Framework.Vector2(textX, y + cellH / 2f), accent);
                // py centres one scaled text line vertically within the cell.
                float py = y + (cellH - font.LineSpacing * rowScale) / 2f;
                // Rows whose label starts with highlightPrefix pulse. The glow swings between 0.4
                // and 1.0, driven by elapsed session time at 6 radians per second.
                bool plus = highlightPrefix != null && label.StartsWith(highlightPrefix);
                float glow = plus ? 0.7f + 0.3f * (float)Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 6f) : 0f;
                // The value starts right where the label ends, measured at the same row scale.
                float valX = textX + font.MeasureString(label).X * rowScale;
                if (plus)
                {
                    DrawOutlinedText(spriteBatch, label, new Microsoft.Xna.Framework.Vector2(textX, py), accent, accent, rowScale, glow);
                    DrawOutlinedText(spriteBatch, value, new Microsoft.Xna.Framework.Vector2(valX, py), Microsoft.Xna.Framework.Color.White, accent, rowScale, glow);
                }
                else
                {
                    // Plain rows are drawn twice: a 60 % black copy 1 pixel down and right gives
                    // the shadow.
                    spriteBatch.DrawString(font, label, new Microsoft.Xna.Framework.Vector2(textX + 1f, py + 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, label, new Microsoft.Xna.Framework.Vector2(textX, py), accent, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, value, new Microsoft.Xna.Framework.Vector2(valX + 1f, py + 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, value, new Microsoft.Xna.Framework.Vector2(valX, py), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                }
                if (!string.IsNullOrEmpty(suffix))
                {
                    // The suffix sits 5 pixels after the value's scaled width.
                    float sX = valX + font.MeasureString(value).X * rowScale + 5f;
                    spriteBatch.DrawString(font, suffix, new Microsoft.Xna.Framework.Vector2(sX + 1f, py + 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, suffix, new Microsoft.Xna.Framework.Vector2(sX, py), Microsoft.Xna.Framework.Color.LimeGreen, 0f, Microsoft.Xna.Framework.Vector2.Zero, rowScale, SpriteEffects.None, 0f);
                }
            }

            // Element lines, one centred row each.
            float rowY = bounds.Bottom - 4 - detH - (hudCount * capH);
            foreach ((string line, Microsoft.Xna.Framework.Color color) in rge)
            {
                DrawLine(spriteBatch, line, bounds, rowY, capSize, color);
                rowY += capH;
            }

            // Tags joined into one line; the cached string is rebuilt only when the text changes.
            if (tags.Count > 0)
            {
                // tagBuilder is reused and cleared, and the tags are joined with the separator
                // from StringTable.BKL().
                System.Text.StringBuilder sb = tagBuilder;
                sb.Clear();
                for (int t = 0; t < tags.Count; t++)
                {
                    if (t > 0) sb.Append(StringTable.BKL());
                    sb.Append(tags[t].Item1);
                }
                // CurrentTextCache is replaced only when the joined text differs, so unchanged
                // tags create no new string.
                if (!BuilderMatches(sb, CurrentTextCache)) CurrentTextCache = sb.ToString();
                DrawLine(spriteBatch, CurrentTextCache, bounds, rowY, capSize, new Microsoft.Xna.Framework.Color(210, 210, 220));
            }

            if (details != null)
            {
                // The slot line is anchored to the panel bottom rather than to rowY.
                DrawLine(spriteBatch, details, bounds, bounds.Bottom - 4 - (font.LineSpacing * detSize), detSize, detailsColor);
            }
        }

        // Lays out the selector bar and its two arrow buttons.
        private void LayoutBar(Microsoft.Xna.Framework.Rectangle bounds, int top)
        {
            // The bar spans the panel width minus 6 pixels on each side and is 22 high. The two
            // 20-pixel arrow frames sit at its left and right ends, and all three rectangles stay
            // in fields after the call.
            ButtonFrame = new Microsoft.Xna.Framework.Rectangle(bounds.X + 6, top, bounds.Width - 12, 22);
            const int cw = 20;
            BorderFrame = new Microsoft.Xna.Framework.Rectangle(ButtonFrame.X, top, cw, 22);
            ShadowFrame = new Microsoft.Xna.Framework.Rectangle(ButtonFrame.Right - cw, top, cw, 22);
        }

        // Draws the selector bar with the current target name.
        private void DrawBar(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle bounds, int top)
        {
            LayoutBar(bounds, top);
            var m = ScaledMouse.GetScaledState().Position;
            spriteBatch.Draw(pixel, ButtonFrame, fillColor * 0.9f);
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(ButtonFrame.X, ButtonFrame.Y, ButtonFrame.Width, 1), borderColor * 0.6f);
            // Arrows are drawn only when target names exist. The text has three cases: no names,
            // names with none selected, or the selected name.
            bool hasChars = target.CollectTargetNames().Count > 0;
            string sel = target.TargetName();
            string text = !hasChars ? StringTable.BKM() : StringTable.BKl() + (string.IsNullOrEmpty(sel) ? StringTable.et() : sel);
            Microsoft.Xna.Framework.Color tc = !hasChars ? Microsoft.Xna.Framework.Color.Gray : string.IsNullOrEmpty(sel) ? Microsoft.Xna.Framework.Color.LightGray : highlightColor;
            if (hasChars)
            {
                DrawButton(spriteBatch, BorderFrame, StringTable.HF(), BorderFrame.Contains(m));
                DrawButton(spriteBatch, ShadowFrame, StringTable.He(), ShadowFrame.Contains(m));
            }
            float sc = 0.62f;
            Microsoft.Xna.Framework.Vector2 sz = font.MeasureString(text) * sc;
            // Text wider than the bar minus 44 pixels is scaled down, which keeps it clear of the
            // two 20-pixel arrow frames at the ends.
            if (sz.X > ButtonFrame.Width - 44) { sc *= (ButtonFrame.Width - 44) / sz.X; sz = font.MeasureString(text) * sc; }
            Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(ButtonFrame.X + (ButtonFrame.Width - sz.X) / 2f, ButtonFrame.Y + (ButtonFrame.Height - sz.Y) / 2f);
            spriteBatch.DrawString(font, text, pos + new Microsoft.Xna.Framework.Vector2(1f, 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, sc, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, pos, tc, 0f, Microsoft.Xna.Framework.Vector2.Zero, sc, SpriteEffects.None, 0f);
        }

        private void DrawButton(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Rectangle area, string caption, bool hovered)
        {
            // A hovered button uses glowColor and white text; otherwise it uses borderColor and
            // highlightColor.
            spriteBatch.Draw(pixel, area, (hovered ? glowColor : borderColor) * 0.6f);
            float f = 0.7f;
            Microsoft.Xna.Framework.Vector2 sz = font.MeasureString(caption) * f;
            Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(area.X + (area.Width - sz.X) / 2f, area.Y + (area.Height - sz.Y) / 2f);
            spriteBatch.DrawString(font, caption, pos, hovered ? Microsoft.Xna.Framework.Color.White : highlightColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, f, SpriteEffects.None, 0f);
        }

        // Cycles the target by step over (none) plus the available target names.
        private void CycleOption(int step)
        {
            if (target == null) return;
            // A leading null stands for no target, so cycling passes through that state between
            // the last name and the first.
            var s = new System.Collections.Generic.List<string>() { null };
            s.AddRange(target.CollectTargetNames());
            // Only the null entry means there are no names, so nothing changes.
            if (s.Count <= 1) return;
            int i = s.IndexOf(target.TargetName());
            // A current name that is not in the list is treated as the null entry.
            if (i < 0) i = 0;
            // The double modulo wraps negative steps. Example: count 4, index 0, step −1 gives
            // ((−1 % 4) + 4) % 4 = 3, the last name.
            i = ((i + step) % s.Count + s.Count) % s.Count;
            target.SetTargetName(s[i], false);
        }

        // Affinity text by element type.
        private static string ElementName(EvvaBex.ElementType element)
        {
            // None and every element not listed fall to the default string.
            switch (element)
            {
                case EvvaBex.ElementType.Fire:
                    return StringTable.BKm();
                case EvvaBex.ElementType.Earth:
                    return StringTable.BKN();
                case EvvaBex.ElementType.Ice:
                    return StringTable.BKn();
                case EvvaBex.ElementType.Lightning:
                    return StringTable.BKO();
                case EvvaBex.ElementType.Poison:
                    return StringTable.BKo();
                case EvvaBex.ElementType.Radiation:
                    return StringTable.BKP();
                case EvvaBex.ElementType.Energy:
                    return StringTable.BKp();
                case EvvaBex.ElementType.Ethereal:
                    return StringTable.aDm();
                case EvvaBex.ElementType.Spirit:
                    return StringTable.N();
                case EvvaBex.ElementType.Blood:
                    return StringTable.BKQ();
                case EvvaBex.ElementType.Holy:
                    return StringTable.BKq();
                case EvvaBex.ElementType.Nature:
                    return StringTable.BKR();
                default:
                    return StringTable.BKr();
            }
        }

        // Draws one centred line, shrunk to fit the panel width.
        private void DrawLine(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, string s, Microsoft.Xna.Framework.Rectangle a, float y, float sc, Microsoft.Xna.Framework.Color c)
        {
            Microsoft.Xna.Framework.Vector2 sz = font.MeasureString(s) * sc;
            // Lines wider than the area minus 8 pixels are shrunk to fit. Only the horizontal
            // position is centred; y is the top of the text.
            if (sz.X > a.Width - 8)
            {
                sc *= (a.Width - 8) / sz.X;
                sz = font.MeasureString(s) * sc;
            }
            Microsoft.Xna.Framework.Vector2 pos = new Microsoft.Xna.Framework.Vector2(a.X + (a.Width - sz.X) / 2f, y);
            spriteBatch.DrawString(font, s, pos + new Microsoft.Xna.Framework.Vector2(1f, 1f), Microsoft.Xna.Framework.Color.Black * 0.6f, 0f, Microsoft.Xna.Framework.Vector2.Zero, sc, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, s, pos, c, 0f, Microsoft.Xna.Framework.Vector2.Zero, sc, SpriteEffects.None, 0f);
        }

        private void DrawSubPanel(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // Any one of these flags set skips the catalog, and a null Catalog draws nothing.
            if (ShowElementIcons || HasPendingRefresh || IsEnabledFlag) return;
            if (Suppressed) return;
            Catalog?.Draw(spriteBatch);
        }
    }
}
