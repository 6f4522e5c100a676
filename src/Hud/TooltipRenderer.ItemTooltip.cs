/*
 * Draws an item's hover panel in two passes. The first pass collects stat rows, measures and wraps
 * each optional text section, and sums a width and height. The second pass gives that size to the
 * caller's placement function, clamps the result to the screen, and paints the frame, header, rows
 * and sections from top to bottom. A PanelState value carries the batch, the alpha, a running Top
 * and a strip Height, and it is handed by ref to DrawLabelPanel. The height added for each section
 * in the first pass must match the amount the drawing pass advances Top for that section.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

internal partial class TooltipRenderer
{
    /// <summary>
    /// The placement function receives the finished panel size and returns a desired top-left
    /// corner, which is then clamped to the screen. The alpha value multiplies every colour drawn,
    /// so one value fades the whole panel.
    /// </summary>
    private void DrawTooltip(SpriteBatch batch, Func<Point, Vector2> placement, IItem item, float alpha)
    {
        // PanelState is filled in before the early return, so nothing is drawn when font or item
        // is null or alpha is 0.01 or lower.
        PanelState state = default;
        state.Owner = this;
        state.Batch = batch;
        state.Alpha = alpha;
        if (font == null || item == null || alpha <= 0.01f)
            return;
        this.RefreshTextures();
        // These scales are reused in both passes. If one changes in the drawing code but not in
        // the measuring code, the measured size and the drawn text will no longer match.
        float nameScale = 0.95f;       // item name scale
        float rarityScale = 0.55f;     // rarity label scale
        float labelScale = 0.7f;       // row label scale
        float valueScale = 0.85f;      // right-aligned row value scale
        float textScale = 0.7f;        // body text scale
        Color rarityColor = this.GetRarityColor(item.Rarity);
        Color rarityBackground = this.GetRarityBackground(item.Rarity);
        Color labelColor = new Color(150, 165, 190);
        // Each row is (icon, label, value, value colour, extra). The extra text is drawn in
        // LimeGreen at the far right, with the value placed to its left. A null extra leaves the
        // value flush right.
        List<(Texture2D, string, string, Color, string)> rows = new List<(Texture2D, string, string, Color, string)>();
        ItemDefinition definition = item as ItemDefinition;
        // Tagged definitions get target-derived rows instead of stat rows. This also makes
        // definition non-null inside the else branch below.
        bool hasTags = definition != null && definition.HasTags;
        string name = this.FilterChars(item.Name);
        string rarityText = item.Rarity.ToString();
        // Tooltip text exists only for items with a model, and StringTable.t() stands in when
        // item.Tooltip is null. Later, a non-null tooltip turns on the extra width term, the
        // subtitle wrap and the whole tooltip section.
        string tooltip = item.HasModel ? this.FilterChars(item.Tooltip ?? StringTable.t()) : null;
        float nameHeight = font.LineSpacing * nameScale;
        float rarityHeight = font.LineSpacing * rarityScale;
        // The header holds the name line, a 2px gap and the rarity line, plus 12px of padding,
        // with a floor of 50. For example, with LineSpacing 20 the name is 19, the rarity is 11
        // and the sum is 44, so the header is 50.
        int headerHeight = Math.Max(50, (int)(nameHeight + rarityHeight + 2f) + 12);
        // With LineSpacing 20 this is max(26, 17+8) = 26. The label row height below works out to
        // max(24, 16+6) = 24.
        int rowHeight = Math.Max(26, (int)(font.LineSpacing * valueScale) + 8);
        int labelRowHeight = Math.Max(24, (int)(font.LineSpacing * 0.8f) + 6);
        // state.Height is the height of the strip used by the DrawLabelPanel calls. Its 0.62
        // factor matches cursor.Scale in the tooltip section. With LineSpacing 20 it is max(22,
        // 12+8) = 22.
        state.Height = Math.Max(22, (int)(font.LineSpacing * 0.62f) + 8);
        int separatorHeight = (int)(font.LineSpacing * 0.65f);
        // This line step is used by every wrapped plain-text section. With LineSpacing 20 it is
        // (int)(14+2) = 16.
        int lineHeight = (int)(font.LineSpacing * textScale + 2f);
        int iconSize = 34;
        float width = 250f;
        // The width is 14px of padding, the 34px icon, a 10px gap, the wider of the scaled name
        // and rarity text, and 14px of right padding, with a floor of 250.
        width = Math.Max(width, 14 + iconSize + 10 + Math.Max(font.MeasureString(name).X * nameScale, font.MeasureString(rarityText).X * rarityScale) + 14f);
        // A stat is scaled by 100 and formatted, except MaxStack, which is shown as is and
        // MinDamage, which goes through TimeFormatter. For example, MaxDamage 0.25 becomes 25 in
        // the DQ() format. A zero value adds no row.
        if (!hasTags)
        {
            if (item.MaxDamage > 0f)
                rows.Add((iconSecond, StringTable.Em(), StringTable.bm() + (item.MaxDamage * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.OrangeRed, null));
            if (item.Value > 0f)
                rows.Add((iconSixth, StringTable.BhG(), StringTable.bm() + (item.Value * 100f).ToString(StringTable.DO()) + StringTable.Dq(), Color.Crimson, null));
            if (item.MaxStack > 0)
                rows.Add((iconFirst, StringTable.EM(), StringTable.bm() + $"{item.MaxStack}", Color.SandyBrown, null));
            if (item.Range > 0f)
                rows.Add((iconThird, StringTable.Fh(), StringTable.bm() + (item.Range * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.LimeGreen, null));
            if (item.MinDamage > 0f)
                rows.Add((iconFifth, StringTable.axu(), TimeFormatter.FormatRemainder(item.MinDamage), Color.DeepSkyBlue, null));
            if (item.Speed > 0f)
                rows.Add((iconSeventh, StringTable.aeu(), StringTable.bm() + (item.Speed * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.MediumPurple, null));
            if (definition != null && definition.Sharpness > 0f)
                rows.Add((iconSeventh, StringTable.aYW(), StringTable.bm() + (definition.Sharpness * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), Color.MediumOrchid, null));
            // A stat cannot be both positive and negative, so each stat adds at most one row. The
            // negative rows drop the bm() prefix and use the red negativeColor. Negative Speed,
            // Sharpness and MinDamage add no row.
            Color negativeColor = new Color(255, 90, 90);
            if (item.MaxDamage < 0f)
                rows.Add((iconSecond, StringTable.Em(), (item.MaxDamage * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), negativeColor, null));
            if (item.Value < 0f)
                rows.Add((iconSixth, StringTable.BhG(), (item.Value * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), negativeColor, null));
            if (item.Range < 0f)
                rows.Add((iconThird, StringTable.Fh(), (item.Range * 100f).ToString(StringTable.DQ()) + StringTable.Dq(), negativeColor, null));
            if (item.MaxStack < 0)
                rows.Add((iconFirst, StringTable.EM(), $"{item.MaxStack}", negativeColor, null));
        }
        else
        {
            // If no Building is found for the tags, a tagged item shows no rows at all.
            Building target = OrbitalEffects.FindMonster(definition.Tags);
            if (target != null)
            {
                long hits = OrbitalEffects.ComputeOrbitalDamage(definition);
                long bonusHits = OrbitalEffects.ComputeCriticalDamage(definition);
                float interval = target.GetProgress();
                float reducedInterval = OrbitalEffects.GetItemDamageMultiplier(definition);
                float ratio = target.Speed();
                float boostedRatio = OrbitalEffects.GetCoverage(definition);
                // The extra column appears only when bonusHits exceeds hits. For example, 120
                // against 100 shows 20 after bm().
                rows.Add((iconSecond, StringTable.Bhg(), hits.ToString(), Color.OrangeRed, bonusHits > hits ? StringTable.bm() + $"{bonusHits - hits}" : null));
                // The reduction is shown only if reducedInterval is more than 0.005 below
                // interval. For example, 2.0 against 1.5 shows 0.5 in the aHF() format after bZ().
                rows.Add((iconFifth, StringTable.BhH(), interval.ToString(StringTable.aHF()) + StringTable.Is(), Color.DeepSkyBlue, reducedInterval < interval - 0.005f ? StringTable.bZ() + (interval - reducedInterval).ToString(StringTable.aHF()) + StringTable.Is() : null));
                // The boost is shown only if boostedRatio is more than 0.0005 above ratio. For
                // example, 0.20 against 0.25 gives a value of 20 and an extra of 5.
                rows.Add((iconSixth, StringTable.Bhh(), (ratio * 100f).ToString(StringTable.DS()) + StringTable.Dq(), Color.Crimson, boostedRatio > ratio + 0.0005f ? StringTable.bm() + ((boostedRatio - ratio) * 100f).ToString(StringTable.DS()) + StringTable.Dq() : null));
                rows.Add((iconSecond, StringTable.BhI(), $"{(int)target.AttackRange()}", Color.LightSkyBlue, null));
                if (target.IsSelected())
                    rows.Add((iconSeventh, StringTable.Bhi(), StringTable.BhJ(), Color.MediumPurple, null));
            }
        }
        // Each row's width is 42px of left inset (14 padding + 20 icon + 8 gap), the label, a 24px
        // gap, the value, the extra plus 8px when present, and 14px of right padding. These match
        // the x offsets used in the row drawing loop.
        foreach ((Texture2D, string, string, Color, string) row in rows)
        {
            string rowLabel = row.Item2;
            string rowValue = row.Item3;
            string rowExtra = row.Item5;
            float extraWidth = rowExtra != null ? font.MeasureString(rowExtra).X * valueScale + 8f : 0f;
            width = Math.Max(width, 42f + font.MeasureString(rowLabel).X * labelScale + 24f + font.MeasureString(rowValue).X * valueScale + extraWidth + 14f);
        }
        if (tooltip != null)
            width = Math.Max(width, 44f + font.MeasureString(tooltip).X * 0.8f + 14f);
        List<string> subtitleLines = null;
        // Wrapped sections use the width measured up to this point, minus 14px of padding on each
        // side. That is why the rows and the tooltip are measured first.
        if (tooltip != null && !string.IsNullOrEmpty(item.Subtitle))
            subtitleLines = this.WrapPlainText(this.FilterChars(item.Subtitle), width - 28f, font, textScale);
        // Traits is cast to a byte, and any nonzero value produces a trait name, which triggers
        // the trait section.
        string traitName = (byte)item.Traits != 0 ? TraitUtility.GetTraitName(item.Traits) : null;
        List<string> traitLines = null;
        if (traitName != null)
        {
            width = Math.Max(width, 14f + font.MeasureString(traitName).X * 0.8f + 14f);
            traitLines = this.WrapPlainText(TraitUtility.GetTraitDescription(item.Traits), width - 28f, font, textScale);
        }
        List<string> descriptionLines = null;
        // Subtitle text shows as a description only for tagged items without a model. Model items
        // show it under the tooltip instead, so it never appears in both places.
        if (hasTags && !item.HasModel && !string.IsNullOrEmpty(item.Subtitle))
            descriptionLines = this.WrapPlainText(this.FilterChars(item.Subtitle), width - 28f, font, textScale);
        bool isCursed = item.Rarity == rarity.CURSED;
        List<string> curseLines = null;
        if (isCursed)
            curseLines = this.WrapPlainText(ItemDefinition.GetGradeName(item.Effect) + StringTable.Bhj(), width - 28f, font, textScale);
        List<List<(string, bool)>> elementLines = null;
        string elementHeader = null;
        Color elementColor = Color.White;
        // A line that holds any highlighted segment advances by this taller step instead of
        // lineHeight. With LineSpacing 20 that is (int)(22.4+2) = 24 instead of 16.
        int highlightLineHeight = (int)(font.LineSpacing * textScale * 1.6f + 2f);
        int elementHeight = 0;
        // This section also needs an ItemDefinition, because BuildTooltip takes one. The player
        // passed in is null when there is no session instance.
        if (item.Element != ElementType.None && item is ItemDefinition elementItem)
        {
            elementHeader = $"{item.Element}{StringTable.agQ()}{ElementalEffects.GetElementName(item.Element)}{StringTable.BhK()}{ElementalEffects.RarityTier(item.Rarity)}{StringTable.cd()}";
            elementColor = ElementalEffects.GetElementColor(item.Element);
            // WrapRichText is given the same 1.6 factor that the drawing loop uses for highlighted
            // segments, so wrapped lines fit at the enlarged size.
            elementLines = this.WrapRichText(ElementalEffects.BuildTooltip(elementItem, GameSession.GetInstance()?.player), width - 28f, textScale, 1.6f);
            foreach (List<(string, bool)> line in elementLines)
                elementHeight += HasHighlightedSegment(line) ? highlightLineHeight : lineHeight;
        }
        string lockNote = null;
        Color lockColor = new Color(120, 220, 140);
        // A lock note is considered only when the session has a pending building whose CanAct
        // returns true.
        Building building = GameSession.GetInstance()?.GetPendingEntity();
        if (building != null && building.CanAct())
        {
            if (item.Value > 0f)
            {
                lockNote = StringTable.Bhk();
            }
            else
            {
                // The slot comes from the first positive stat in the order MaxDamage, Range,
                // MaxStack, MinDamage. Speed maps to slot 0 only when the building's element rate
                // is positive. For example, an item with Range 0.1 and MinDamage 5 picks slot 1.
                int slot = -1;
                if (item.MaxDamage > 0f) slot = 0;
                else if (item.Range > 0f) slot = 1;
                else if (item.MaxStack > 0) slot = 2;
                else if (item.MinDamage > 0f) slot = 3;
                else if (item.Speed > 0f && building.GetElementRate() > 0.0) slot = 0;
                if (slot >= 0)
                {
                    // A positive count for the slot keeps the green note. Otherwise a different
                    // note is shown in the grey label colour.
                    if (building.Counts[slot] > 0)
                    {
                        lockNote = StringTable.BhL();
                    }
                    else
                    {
                        lockNote = StringTable.Bhl();
                        lockColor = new Color(150, 165, 190);
                    }
                }
            }
            if (lockNote != null)
                width = Math.Max(width, 14f + font.MeasureString(lockNote).X * textScale + 14f);
        }
        // The height is the header, a 6px gap and the rows. Each optional section adds 8px, its
        // separator and 8px, in the same order and amounts the drawing code advances state.Top.
        float height = headerHeight + 6 + rows.Count * rowHeight;
        if (curseLines != null)
            height += 8 + separatorHeight + 8 + curseLines.Count * lineHeight;
        if (elementLines != null)
            height += 8 + separatorHeight + 8 + labelRowHeight + 2 + elementHeight;
        if (descriptionLines != null)
            height += 8 + separatorHeight + 8 + descriptionLines.Count * lineHeight;
        if (traitName != null)
        {
            height += 8 + separatorHeight + 8;
            height += labelRowHeight;
            if (traitLines != null)
                height += 2 + traitLines.Count * lineHeight;
        }
        if (tooltip != null)
        {
            height += 8 + separatorHeight + 8;
            height += labelRowHeight;
            // This reserves the strip that holds the two label panels drawn under the tooltip
            // title.
            height += state.Height;
            if (subtitleLines != null)
                height += 6 + subtitleLines.Count * lineHeight;
        }
        if (lockNote != null)
            height += 8 + lineHeight;
        // This adds 14px of bottom padding below the last section.
        height += 14f;
        Vector2 position = placement(new Point((int)width, (int)height));
        // The panel is kept 10px from each screen edge. Math.Max keeps the upper limit at 10 or
        // more, so a panel larger than the screen is pinned at 10.
        int screenWidth = GameSession.GetScreenViewport().Width, screenHeight = GameSession.GetScreenViewport().Height;
        position.X = MathHelper.Clamp(position.X, 10f, Math.Max(10f, screenWidth - width - 10f));
        position.Y = MathHelper.Clamp(position.Y, 10f, Math.Max(10f, screenHeight - height - 10f));
        Rectangle bounds = new Rectangle((int)position.X, (int)position.Y, (int)width, (int)height);
        float pulse = 0f;
        if (isCursed)
        {
            // The pulse is a sine over elapsed seconds mapped into the range 0 to 1, with a period
            // of about 2.86s. For panels that are not cursed it stays 0, so the glow alpha is
            // 0.18.
            pulse = (float)(Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 2.2) * 0.5 + 0.5);
            Rectangle aura = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
            // The aura grows between 12 and 17px around the panel as the pulse rises.
            aura.Inflate(12 + (int)(pulse * 5f), 12 + (int)(pulse * 5f));
            batch.Draw(PixelTexture, aura, Color.DarkOrchid * ((0.1f + 0.12f * pulse) * alpha));
        }
        // The layers are drawn back to front: glow (6px), border (2px), body, then a faint
        // highlight over the top quarter. Each layer covers the centre of the one before, leaving
        // only its rim visible.
        Rectangle glow = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        glow.Inflate(6, 6);
        batch.Draw(PixelTexture, glow, rarityColor * ((0.18f + 0.14f * pulse) * alpha));
        Rectangle border = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        border.Inflate(2, 2);
        // A cursed border is lerped toward black by 0.55 at pulse 0 and by 0.25 at pulse 1, so it
        // brightens as the pulse rises.
        batch.Draw(PixelTexture, border, (isCursed ? Color.Lerp(rarityColor, Color.Black, 0.25f + 0.3f * (1f - pulse)) : rarityColor) * (0.85f * alpha));
        batch.Draw(PixelTexture, bounds, Color.Lerp(BackColor, rarityBackground, 0.15f) * (0.97f * alpha));
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 4), Color.White * (0.04f * alpha));
        int cornerLength = 14, cornerThickness = 2;
        Color cornerColor = Color.Lerp(rarityColor, Color.White, 0.2f) * (0.7f * alpha);
        // These eight strips form L-shaped 14x2 brackets at the four corners.
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, cornerLength, cornerThickness), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, cornerThickness, cornerLength), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerLength, bounds.Y, cornerLength, cornerThickness), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerThickness, bounds.Y, cornerThickness, cornerLength), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerLength, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerThickness, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, bounds.Width, headerHeight), rarityColor * (0.1f * alpha));
        batch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y + headerHeight - 2, bounds.Width, 2), rarityColor * (0.6f * alpha));
        // The icon is centred in the header. With a header of 50 it sits (50-34)/2 = 8px down.
        Rectangle iconBounds = new Rectangle(bounds.X + 14, bounds.Y + (headerHeight - iconSize) / 2, iconSize, iconSize);
        Rectangle iconFrame = iconBounds;
        iconFrame.Inflate(1, 1);
        batch.Draw(PixelTexture, iconFrame, rarityColor * (0.6f * alpha));
        batch.Draw(PixelTexture, iconBounds, BackColor * alpha);
        if (item.Icon != null)
            batch.Draw(item.Icon, iconBounds, Color.White * alpha);
        float textX = iconBounds.Right + 10;
        // This vertically centres the name and rarity block inside the header.
        float textY = bounds.Y + (headerHeight - (nameHeight + 2f + rarityHeight)) / 2f;
        Vector2 namePosition = new Vector2(textX, textY);
        // Each shadowed string is drawn first in black, offset by one pixel, and then in colour on
        // top.
        batch.DrawString(font, name, namePosition + Vector2.One, Color.Black * (0.6f * alpha), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
        batch.DrawString(font, name, namePosition, Color.Lerp(rarityColor, Color.White, 0.35f) * alpha, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
        batch.DrawString(font, rarityText, new Vector2(textX, textY + nameHeight + 2f), rarityColor * (0.8f * alpha), 0f, Vector2.Zero, rarityScale, SpriteEffects.None, 0f);
        // state.Top is the running y cursor for everything below the header. Every section
        // advances it by the same amounts counted in the height total.
        state.Top = bounds.Y + headerHeight + 6;
        for (int i = 0; i < rows.Count; i++)
        {
            (Texture2D rowIcon, string rowLabel, string rowValue, Color rowColor, string rowExtra) = rows[i];
            // Even-indexed rows get a faint stripe.
            if (i % 2 == 0)
                batch.Draw(PixelTexture, new Rectangle(bounds.X + 4, state.Top, bounds.Width - 8, rowHeight), Color.White * (0.03f * alpha));
            int rowIconSize = 20;
            if (rowIcon != null)
                batch.Draw(rowIcon, new Rectangle(bounds.X + 14, state.Top + (rowHeight - rowIconSize) / 2, rowIconSize, rowIconSize), Color.White * alpha);
            Vector2 labelPosition = new Vector2((float)(bounds.X + 14 + rowIconSize + 8), state.Top + (rowHeight - font.LineSpacing * labelScale) / 2f);
            batch.DrawString(font, rowLabel, labelPosition, labelColor * alpha, 0f, Vector2.Zero, labelScale, SpriteEffects.None, 0f);
            float right = bounds.Right - 14;
            // The extra is placed first, against the right padding. Then the value's right edge
            // moves 8px to the left of it.
            if (rowExtra != null)
            {
                Vector2 extraSize = font.MeasureString(rowExtra) * valueScale;
                Vector2 extraPosition = new Vector2(right - extraSize.X, state.Top + (rowHeight - font.LineSpacing * valueScale) / 2f);
                batch.DrawString(font, rowExtra, extraPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
                batch.DrawString(font, rowExtra, extraPosition, Color.LimeGreen * alpha, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
                right = extraPosition.X - 8f;
            }
            Vector2 valueSize = font.MeasureString(rowValue) * valueScale;
            Vector2 valuePosition = new Vector2(right - valueSize.X, state.Top + (rowHeight - font.LineSpacing * valueScale) / 2f);
            batch.DrawString(font, rowValue, valuePosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
            batch.DrawString(font, rowValue, valuePosition, rowColor * alpha, 0f, Vector2.Zero, valueScale, SpriteEffects.None, 0f);
            state.Top += rowHeight;
        }
        if (curseLines != null)
        {
            state.Top += 8;
            this.DrawSeparator(batch, new Vector2((float)(bounds.X + 14), (float)state.Top), bounds.Width - 28, Color.DarkOrchid * alpha, StringTable.BhM());
            state.Top += separatorHeight + 8;
            foreach (string line in curseLines)
            {
                batch.DrawString(font, line, new Vector2((float)(bounds.X + 14), (float)state.Top) + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                batch.DrawString(font, line, new Vector2((float)(bounds.X + 14), (float)state.Top), Color.Lerp(Color.DarkOrchid, Color.White, 0.45f) * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                state.Top += lineHeight;
            }
        }
        if (elementLines != null)
        {
            // Each section starts with an 8px gap, a titled separator spanning the inner width,
            // and another 8px gap after the separator height.
            state.Top += 8;
            this.DrawSeparator(batch, new Vector2((float)(bounds.X + 14), (float)state.Top), bounds.Width - 28, elementColor * alpha, StringTable.BFd());
            state.Top += separatorHeight + 8;
            Vector2 headerPosition = new Vector2((float)(bounds.X + 14), state.Top + (labelRowHeight - font.LineSpacing * 0.8f) / 2f);
            batch.DrawString(font, elementHeader, headerPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            batch.DrawString(font, elementHeader, headerPosition, elementColor * alpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            state.Top += labelRowHeight + 2;
            Color plainColor = Color.Lerp(elementColor, Color.White, 0.55f) * (0.9f * alpha);
            Color highlightColor = elementColor * alpha;
            foreach (List<(string, bool)> line in elementLines)
            {
                // The step must match the one summed into elementHeight, or the drawn lines will
                // overrun the measured panel.
                int lineStep = HasHighlightedSegment(line) ? highlightLineHeight : lineHeight;
                float segmentX = bounds.X + 14;
                foreach ((string text, bool highlighted) in line)
                {
                    float segmentScale = highlighted ? textScale * 1.6f : textScale;
                    // Segments are aligned on their bottom edge at lineStep - 2, so small and
                    // enlarged text share a line. For example, with LineSpacing 20 and a step of
                    // 24, plain text starts at +8 and highlighted text at -0.4.
                    Vector2 segmentPosition = new Vector2(segmentX, state.Top + (lineStep - 2) - font.LineSpacing * segmentScale);
                    if (highlighted)
                    {
                        batch.DrawString(font, text, segmentPosition + new Vector2(1.5f, 1.5f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, segmentScale, SpriteEffects.None, 0f);
                        batch.DrawString(font, text, segmentPosition, highlightColor, 0f, Vector2.Zero, segmentScale, SpriteEffects.None, 0f);
                    }
                    else
                    {
                        batch.DrawString(font, text, segmentPosition, plainColor, 0f, Vector2.Zero, segmentScale, SpriteEffects.None, 0f);
                    }
                    // Segments advance by their own scaled width and do not wrap here, because
                    // WrapRichText already split the lines.
                    segmentX += font.MeasureString(text).X * segmentScale;
                }
                state.Top += lineStep;
            }
        }
        if (descriptionLines != null)
        {
            state.Top += 8;
            this.DrawSeparator(batch, new Vector2((float)(bounds.X + 14), (float)state.Top), bounds.Width - 28, Color.LightSkyBlue * alpha, StringTable.Bhm());
            state.Top += separatorHeight + 8;
            foreach (string line in descriptionLines)
            {
                batch.DrawString(font, line, new Vector2((float)(bounds.X + 14), (float)state.Top), Color.LightGray * (0.85f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                state.Top += lineHeight;
            }
        }
        if (traitName != null)
        {
            state.Top += 8;
            Color traitColor = TraitUtility.GetTraitColor(item.Traits);
            // The separator title depends on whether IsStandardTrait holds for the item's traits.
            this.DrawSeparator(batch, new Vector2((float)(bounds.X + 14), (float)state.Top), bounds.Width - 28, traitColor * alpha, TraitUtility.IsStandardTrait(item.Traits) ? StringTable.BhN() : StringTable.axm());
            state.Top += separatorHeight + 8;
            Vector2 traitPosition = new Vector2((float)(bounds.X + 14), state.Top + (labelRowHeight - font.LineSpacing * 0.8f) / 2f);
            batch.DrawString(font, traitName, traitPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            batch.DrawString(font, traitName, traitPosition, traitColor * alpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            state.Top += labelRowHeight;
            if (traitLines != null)
            {
                state.Top += 2;
                foreach (string line in traitLines)
                {
                    batch.DrawString(font, line, new Vector2((float)(bounds.X + 14), (float)state.Top), Color.LightGray * (0.85f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    state.Top += lineHeight;
                }
            }
        }
        if (tooltip != null)
        {
            state.Top += 8;
            this.DrawSeparator(batch, new Vector2((float)(bounds.X + 14), (float)state.Top), bounds.Width - 28, Color.Cyan * alpha, StringTable.axN());
            state.Top += separatorHeight + 8;
            // The colour is derived from the raw item.Tooltip, while the displayed text is the
            // filtered or fallback string.
            Color tooltipColor = item.ColorFor(item.Tooltip);
            Texture2D tooltipIcon = GameSession.GetInstance().textures.GetTexture46();
            float tooltipX = bounds.X + 14;
            // The title text moves right past the icon only when the texture exists.
            if (tooltipIcon != null)
            {
                int tooltipIconSize = 22;
                batch.Draw(tooltipIcon, new Rectangle((int)tooltipX, state.Top + (labelRowHeight - tooltipIconSize) / 2, tooltipIconSize, tooltipIconSize), tooltipColor * alpha);
                tooltipX += tooltipIconSize + 8;
            }
            Vector2 tooltipPosition = new Vector2(tooltipX, state.Top + (labelRowHeight - font.LineSpacing * 0.8f) / 2f);
            batch.DrawString(font, tooltip, tooltipPosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            batch.DrawString(font, tooltip, tooltipPosition, tooltipColor * alpha, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            state.Top += labelRowHeight;
            // The cursor starts at the left padding, and its 0.62 scale matches the strip height
            // computed earlier. The state and the cursor are passed by ref to both DrawLabelPanel
            // calls.
            TextCursor cursor = default;
            cursor.Scale = 0.62f;
            cursor.X = bounds.X + 14;
            DrawLabelPanel($"{item.Tier}{StringTable.Bhn()}", new Color(100, 160, 235), ref state, ref cursor);
            DrawLabelPanel(item.Radius.ToString(StringTable.DQ()) + StringTable.axV(), labelColor, ref state, ref cursor);
            // This moves past the strip reserved by state.Height.
            state.Top += state.Height;
            if (subtitleLines != null)
            {
                state.Top += 6;
                foreach (string line in subtitleLines)
                {
                    Vector2 linePosition = new Vector2((float)(bounds.X + 14), (float)state.Top);
                    batch.DrawString(font, line, linePosition + Vector2.One, Color.Black * (0.3f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    batch.DrawString(font, line, linePosition, Color.LightGray * (0.9f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    state.Top += lineHeight;
                }
            }
        }
        if (lockNote != null)
        {
            // The lock note is the last section, so Top is not advanced after it.
            state.Top += 8;
            Vector2 notePosition = new Vector2((float)(bounds.X + 14), (float)state.Top);
            batch.DrawString(font, lockNote, notePosition + Vector2.One, Color.Black * (0.5f * alpha), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            batch.DrawString(font, lockNote, notePosition, lockColor * alpha, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }
        if (isCursed)
        {
            double totalSeconds = GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            float seconds = (float)totalSeconds;
            // The seed is the definition's Sockets value, or bounds.X for other items, and it is
            // masked to the range 0 to 255. The embers are drawn after everything else, so they
            // appear on top.
            int seed = (item as ItemDefinition)?.Sockets ?? bounds.X;
            LootPicker.DrawEmbers(batch, PixelTexture, bounds, Color.DarkOrchid, seconds, seed & 255, 14, alpha);
        }
    }
}
