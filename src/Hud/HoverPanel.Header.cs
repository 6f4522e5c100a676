/*
 * Draws the header row of a hover panel for the current target, plus a pop-up details panel and
 * the particle effects that can go with it. Draw4 first measures every piece of the row (level
 * text, gold badge, optional action chip, element badges, modifier text) so it can centre the row
 * inside contentBounds. It then draws those pieces left to right and hands the running X to
 * DrawStatBars for the element badges and modifier. The chip's rectangle is kept in buttonBounds,
 * which DrawActionButton reads for its hover test. DrawDetailsPanel is gated by IsInitialized and
 * recomputes panelBounds through LayoutPanel2, while SparkTexture and GlowEffect are created
 * lazily once and then reused.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    public partial class HoverPanel
    {
        /// <summary>
        /// Works in two passes. The first block only measures, so the widths it adds up must stay
        /// in step with the offsets used when drawing below: 12 px before the badge, 14 px before
        /// the chip, and 22 or 16 px before the element badges. When the registry holds the
        /// target's kind, the chip is drawn and the element badges start 16 px after it; otherwise
        /// buttonBounds is cleared.
        /// </summary>
        private void Draw4(SpriteBatch spriteBatch)
        {
            // bricks selects the larger pop-up styling throughout: bigger scales, wider padding,
            // the glow pass and no modifier text.
            bool bricks = IsPopupEnabled();
            string levelText = target.IsDefaultType() ? target.DescribeElement() : target.Kind;
            SpriteFont primaryFont = bricks
                ? GameSession.GetInstance()?.SmallFont ?? font
                : font;
            // In the pop-up style, 1.55 is used when primaryFont is the same object as font, as
            // happens when the session or its SmallFont is null, and 1.0 otherwise; the normal
            // style uses 1.1.
            float levelScale = bricks ? (ReferenceEquals(primaryFont, font) ? 1.55f : 1.0f) : 1.1f;
            Vector2 levelTextSize = primaryFont.MeasureString(levelText) * levelScale;
            string sigilText = $"{StringTable.BeX()}{target.Level2}";
            float sigilScale = bricks ? 1.0f : 0.72f;
            // Mirrors the badge drawn later: the text width at the same scale plus 18 or 14 px of
            // horizontal padding.
            float sigilWidth = font.MeasureString(sigilText).X * sigilScale + (bricks ? 18 : 14);
            bool hasEndlessProgress = MinionRegistry.Contains(target.Kind);
            float endlessWidth = 0f;
            int endlessChipHeight = 0;
            if (hasEndlessProgress)
            {
                float endlessTextScale = 0.66f;
                // The chip height follows the level text; a 30 px tall level text gives max(22,
                // 26) = 26. The width adds a 10 px left margin, an icon as wide as the height
                // minus 8, a 6 px gap, the scaled label and a 10 px right margin.
                endlessChipHeight = Math.Max(22, (int)levelTextSize.Y - 4);
                endlessWidth = 10 + (endlessChipHeight - 8) + 6 + font.MeasureString(StringTable.BKS()).X * endlessTextScale + 10f;
            }

            float elementsWidth = 0f;
            float modifierWidth = 0f;
            bool hasPrimaryElementDisplay = target.PrimaryElement() != ElementType.None || target.SecondaryElement() != ElementType.None;
            if (hasPrimaryElementDisplay)
            {
                float elementScale = bricks ? 1.0f : 0.72f;
                // Each present element adds its name at the badge scale, plus 16 px of inner
                // padding and 8 px of spacing, matching the badges DrawStatBars draws.
                if (target.PrimaryElement() != ElementType.None)
                    elementsWidth += font.MeasureString(target.PrimaryElement().ToString()).X * elementScale + 16 + 8f;
                if (target.SecondaryElement() != ElementType.None)
                    elementsWidth += font.MeasureString(target.SecondaryElement().ToString()).X * elementScale + 16 + 8f;

                string modifierId = target.GetDescription();
                // Modifier text only counts in the normal style. In the pop-up style modifierWidth
                // stays 0, which later makes DrawStatBars skip the modifier.
                if (!bricks && !String.IsNullOrWhiteSpace(modifierId))
                {
                    modifierWidth = font.MeasureString(modifierId).X * 0.68f;
                }
            }
            // Gap between the chip or gold badge and the first element badge; the draw pass uses
            // the same 16 or 22 px.
            float slotWidth = hasEndlessProgress ? 16f : 22f;

            float totalWidth = levelTextSize.X + 12 + sigilWidth + (hasEndlessProgress ? 14f + endlessWidth : 0f) + (hasPrimaryElementDisplay ? slotWidth + elementsWidth + modifierWidth : 0f);
            float allowedWidth = contentBounds.Width - 32f;
            // Only the modifier text gives way when the row is too wide, and never below 60 px.
            // With 400 px allowed, a 450 px total and a 120 px modifier, the modifier shrinks to
            // 70. With a 90 px modifier it stops at 60 and the row stays 30 px over.
            if (totalWidth > allowedWidth && modifierWidth > 0f)
            {
                modifierWidth = Math.Max(60f, modifierWidth - (totalWidth - allowedWidth));
                totalWidth = levelTextSize.X + 12 + sigilWidth + (hasEndlessProgress ? 14f + endlessWidth : 0f) + (hasPrimaryElementDisplay ? slotWidth + elementsWidth + modifierWidth : 0f);
            }

            // Centres the row but keeps at least 16 px from the left edge; a 500 px wide area and
            // a 300 px row start 100 px in. Rounding puts the text on whole pixels.
            Vector2 levelPosition = new Vector2(contentBounds.X + Math.Max(16f, (contentBounds.Width - totalWidth) / 2f), contentBounds.Y + 10);
            levelPosition = new Vector2((float)Math.Round(levelPosition.X), (float)Math.Round(levelPosition.Y));
            // The pop-up style adds a soft glow: eight copies 4 px out in the element colour at
            // 22% opacity. They are drawn first so the outline and main text cover them.
            if (bricks)
            {
                Color glowColor = GetElementColor();
                for (int ox = -1; ox <= 1; ox++)
                {
                    for (int oy = -1; oy <= 1; oy++)
                    {
                        if (ox == 0 && oy == 0)
                            continue;
                        spriteBatch.DrawString(primaryFont, levelText, levelPosition + new Vector2(ox, oy) * 4f, glowColor * 0.22f, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
                    }
                }
            }

            // Eight black copies 2 px out form an outline behind the main text, which is drawn
            // last on top.
            for (int ox = -1; ox <= 1; ox++)
            {
                for (int oy = -1; oy <= 1; oy++)
                {
                    if (ox == 0 && oy == 0)
                        continue;
                    spriteBatch.DrawString(primaryFont, levelText, levelPosition + new Vector2(ox, oy) * 2f, Color.Black * 0.85f, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
                }
            }
            spriteBatch.DrawString(primaryFont, levelText, levelPosition, new Color(235, 246, 255), 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);

            // Starts as the right edge of the level text and is later moved to the right edge of
            // the gold badge.
            float sigilEndX = levelPosition.X + levelTextSize.X;

            string sigilDisplayText = $"{StringTable.BeX()}{target.Level2}";
            float sigilDisplayScale = bricks ? 1.0f : 0.72f;
            Vector2 sigilDisplaySize = font.MeasureString(sigilDisplayText) * sigilDisplayScale;
            // The badge is at least 20 px tall and vertically centred on the level text. The
            // outline is the same rectangle grown by 1 px on each side and drawn first, so it
            // shows as a gold border.
            int sigilBadgeHeight = Math.Max(20, (int)sigilDisplaySize.Y + (bricks ? 8 : 6));
            int sigilBadgeWidth = (int)sigilDisplaySize.X + (bricks ? 18 : 14);
            Rectangle sigilRect = new Rectangle(
                (int)(sigilEndX + 12f),
                (int)(levelPosition.Y + (levelTextSize.Y - sigilBadgeHeight) / 2f),
                sigilBadgeWidth,
                sigilBadgeHeight);
            Rectangle sigilOutline = sigilRect;
            sigilOutline.Inflate(1, 1);
            spriteBatch.Draw(pixel, sigilOutline, Color.Gold * 0.65f);
            spriteBatch.Draw(pixel, sigilRect, new Color(34, 28, 8) * 0.92f);
            Vector2 sigilTextPosition = new Vector2(
                sigilRect.X + (sigilRect.Width - sigilDisplaySize.X) / 2f,
                sigilRect.Y + (sigilRect.Height - sigilDisplaySize.Y) / 2f);
            // A black copy offset by one pixel, drawn first, gives the text a drop shadow.
            spriteBatch.DrawString(font, sigilDisplayText, sigilTextPosition + Vector2.One, Color.Black * 0.7f, 0f, Vector2.Zero, sigilDisplayScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, sigilDisplayText, sigilTextPosition, Color.Gold, 0f, Vector2.Zero, sigilDisplayScale, SpriteEffects.None, 0f);
            sigilEndX = sigilRect.Right;
            float currentX = sigilEndX + 22f;
            // Repeats the registry check made while measuring; the chip sizes here must agree with
            // endlessWidth, or the centring computed above no longer matches what is drawn.
            if (MinionRegistry.Contains(target.Kind))
            {
                float endlessTextScale = 0.66f;
                Vector2 endlessTextSize = font.MeasureString(StringTable.BKS()) * endlessTextScale;
                int endlessProgressHeight = Math.Max(22, (int)levelTextSize.Y - 4);
                int endlessBarWidth = endlessProgressHeight - 8;
                int endlessBadgeWidth = 10 + endlessBarWidth + 6 + (int)endlessTextSize.X + 10;
                // buttonBounds is kept on the instance so DrawActionButton can hit-test the mouse
                // against it. The chip sits 14 px after the badge and 1 px below the top of the
                // level text.
                buttonBounds = new Rectangle(
                    (int)(sigilEndX + 14f),
                    (int)levelPosition.Y + 1,
                    endlessBadgeWidth,
                    endlessProgressHeight);
                DrawActionButton(spriteBatch);
                currentX = buttonBounds.Right + 16f;
            }
            else
            {
                // Clearing it makes DrawActionButton draw nothing for a kind the registry lacks.
                buttonBounds = Rectangle.Empty;
            }

            // Centres the element row vertically on the level text when the text is taller; a
            // shorter level text gives no shift because of the Math.Max with 0.
            float lineHeight = font.LineSpacing * (bricks ? 1.0f : 0.72f) + 6f;
            float startY = levelPosition.Y + Math.Max(0f, (levelTextSize.Y - lineHeight) / 2f);
            DrawStatBars(spriteBatch, currentX, startY, modifierWidth);
        }

        /// <summary>
        /// Draws the chip at buttonBounds in the colour of the registry entry for the target's
        /// kind, and does nothing when there is no entry or buttonBounds is empty. Hovering, tested
        /// against the scaled mouse position, grows the chip by 1 px and brightens it. While
        /// IsInitialized is true, the outline and label also stay at full strength.
        /// </summary>
        private void DrawActionButton(SpriteBatch spriteBatch)
        {
            var endless = MinionRegistry.Find(target?.Kind);
            if (endless == null || buttonBounds == Rectangle.Empty)
                return;
            Point mousePoint = ScaledMouse.GetScaledState().Position;
            bool hovered = buttonBounds.Contains(mousePoint);
            Rectangle draw = buttonBounds;
            if (hovered)
                draw.Inflate(1, 1);
            Rectangle outline = draw;
            outline.Inflate(1, 1);
            spriteBatch.Draw(pixel, outline, endless.Color * (hovered || IsInitialized ? 0.95f : 0.6f));
            spriteBatch.Draw(pixel, draw, hovered ? Color.Lerp(fillColor, endless.Color, 0.2f) : fillColor * 0.95f);
            spriteBatch.Draw(pixel, new Rectangle(draw.X, draw.Y, draw.Width, 1), endless.Color * 0.5f);
            spriteBatch.Draw(pixel, new Rectangle(draw.X, draw.Bottom - 2, draw.Width, 2), endless.Color * (hovered ? 0.9f : 0.55f));

            // The icon is a square that fits the chip's height with 4 px above and below; without
            // the icon texture, the label starts 10 px in.
            int iconSize = draw.Height - 8;
            int textX = draw.X + 10;
            var iconTexture = GameSession.GetInstance()?.textures?.GetTexture46();
            if (iconTexture != null)
            {
                spriteBatch.Draw(iconTexture, new Rectangle(draw.X + 8, draw.Y + 4, iconSize, iconSize), Color.White);
                textX = draw.X + 8 + iconSize + 6;
            }

            float textScale = 0.66f;
            Vector2 textSize = font.MeasureString(StringTable.BKS()) * textScale;
            Vector2 labelPosition = new Vector2(textX, draw.Y + (draw.Height - textSize.Y) / 2f);
            Color textColor = hovered || IsInitialized ? Color.White : Color.Lerp(endless.Color, Color.White, 0.55f);
            spriteBatch.DrawString(font, StringTable.BKS(), labelPosition + Vector2.One, Color.Black * 0.7f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, StringTable.BKS(), labelPosition, textColor, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Sizes and places the details panel in panelBounds, or sets it to empty when the target's
        /// kind has no registry entry. Width starts at 340 px and grows to fit the title at scale
        /// 1.05 and each body line at 0.82, plus 20 px of padding per side. The height terms follow
        /// the vertical steps DrawDetailsPanel takes, so the two must change together.
        /// </summary>
        private void LayoutPanel2()
        {
            var endless = MinionRegistry.Find(target?.Kind);
            if (endless == null)
            {
                panelBounds = Rectangle.Empty;
                return;
            }

            int padding = 20;
            float titleScale = 1.05f;
            float bodyScale = 0.82f;
            float lineHeight = font.LineSpacing * bodyScale + 5f;
            float width = 340f;
            width = Math.Max(width, padding * 2 + font.MeasureString(endless.Title).X * titleScale);
            foreach (string line in endless.Keywords)
                width = Math.Max(width, padding * 2 + font.MeasureString(line).X * bodyScale);
            width = Math.Max(width, padding * 2 + font.MeasureString(StringTable.ajX()).X * bodyScale);
            width = Math.Max(width, padding * 2 + font.MeasureString(StringTable.BKs()).X * bodyScale);

            float height = padding
                + font.LineSpacing * 0.62f + 4f
                + font.LineSpacing * titleScale + 10f
                + endless.Keywords.Length * lineHeight + 8f
                + lineHeight * 2f
                + padding;

            Viewport vp = GameSession.GetScreenViewport();
            // Centred horizontally and placed 38% of the way down the free space. A 720 px tall
            // viewport and a 300 px panel give y = 420 * 0.38 = 159.6, truncated to 159.
            int x = (vp.Width - (int)width) / 2;
            int y = (int)((vp.Height - height) * 0.38f);
            panelBounds = new Rectangle(x, y, (int)width, (int)height);
        }

        /// <summary>
        /// Runs only while IsInitialized is true, and turns it off when the target's kind leaves
        /// the registry. Layout and viewport are read again on every call. Draw order matters:
        /// screen dim, drop shadow, gradient body, border, then text on top.
        /// </summary>
        private void DrawDetailsPanel(SpriteBatch spriteBatch)
        {
            if (!IsInitialized)
                return;
            var playerEndless = MinionRegistry.Find(target?.Kind);
            if (playerEndless == null)
            {
                IsInitialized = false;
                return;
            }

            LayoutPanel2();
            Rectangle rect = panelBounds;
            Viewport vp = GameSession.GetScreenViewport();
            spriteBatch.Draw(pixel, new Rectangle(0, 0, vp.Width, vp.Height), Color.Black * 0.35f);
            // Drop shadow offset 4 px right and 5 px down, drawn before the body so only its edge
            // shows.
            spriteBatch.Draw(pixel, new Rectangle(rect.X + 4, rect.Y + 5, rect.Width, rect.Height), Color.Black * 0.35f);

            // Splits the body into 24 horizontal bands blended from gradientTop to gradientBottom.
            // The last band stretches to the bottom to take the rounding remainder: a 300 px panel
            // gives 12 px bands and a final band of 300 - 276 = 24 px.
            int bands = Math.Max(1, rect.Height / 24);
            for (int band = 0; band < 24; band++)
            {
                float t = band / 23f;
                int bandY = rect.Y + band * bands;
                int bandHeight = band == 23 ? rect.Bottom - bandY : bands;
                spriteBatch.Draw(pixel, new Rectangle(rect.X, bandY, rect.Width, bandHeight), Color.Lerp(gradientTop, gradientBottom, t));
            }
            // A 2 px border in glowColor comes first. A 3 px highlight then covers the top edge
            // and a 5 px stripe in the entry's colour covers the left edge, each drawn over the
            // previous.
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 2), glowColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - 2, rect.Width, 2), glowColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, 2, rect.Height), glowColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(rect.Right - 2, rect.Y, 2, rect.Height), glowColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 3), highlightColor);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, 5, rect.Height), playerEndless.Color);

            int padding = 20;
            float textX = rect.X + padding;
            float textY = rect.Y + padding;
            spriteBatch.DrawString(font, StringTable.BKT(), new Vector2(textX, textY), new Color(150, 165, 195), 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
            // Each advance matches a term in LayoutPanel2's height: the 0.62-scale header plus 4,
            // the title plus 6 and 4 after the divider, one lineHeight per keyword, then 8 before
            // the closing two lines.
            textY += font.LineSpacing * 0.62f + 4f;
            spriteBatch.DrawString(font, playerEndless.Title, new Vector2(textX, textY) + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, playerEndless.Title, new Vector2(textX, textY), Color.Lerp(playerEndless.Color, Color.White, 0.3f), 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
            textY += font.LineSpacing * 1.05f + 6f;
            spriteBatch.Draw(pixel, new Rectangle((int)textX, (int)textY, rect.Width - padding * 2, 1), playerEndless.Color * 0.6f);
            textY += 4f;

            float bodyScale = 0.82f;
            float lineHeight = font.LineSpacing * bodyScale + 5f;
            foreach (string line in playerEndless.Keywords)
            {
                spriteBatch.DrawString(font, line, new Vector2(textX, textY) + Vector2.One, Color.Black * 0.5f, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, line, new Vector2(textX, textY), Color.White * 0.92f, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
                textY += lineHeight;
            }

            textY += 8f;
            spriteBatch.DrawString(font, StringTable.ajX(), new Vector2(textX, textY), playerEndless.Color * 0.9f, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
            textY += lineHeight;
            spriteBatch.DrawString(font, StringTable.BKs(), new Vector2(textX, textY), playerEndless.Color * 0.9f, 0f, Vector2.Zero, bodyScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws the element badges left to right from startX, then the modifier text, all on one
        /// row at y. Returns early when there is no target or neither element is set. The modifier
        /// is truncated to fit both modifierTextMaxWidth and the room left before the right edge of
        /// contentBounds minus 16 px. It is skipped when that is under 60 px, which covers every
        /// call where the caller passed 0.
        /// </summary>
        private void DrawStatBars(SpriteBatch spriteBatch, float startX, float y, float modifierTextMaxWidth)
        {
            if (target == null)
                return;

            bool hasPrimaryElement = target.PrimaryElement() != ElementType.None;
            bool hasSecondaryElement = target.SecondaryElement() != ElementType.None;
            bool occupied = hasPrimaryElement || hasSecondaryElement;
            if (!occupied)
                return;

            float scale = IsPopupEnabled() ? 1.0f : 0.72f;
            float spacing = 8f;
            float lineHeight = font.LineSpacing * scale + 6f;

            if (hasPrimaryElement)
            {
                string primaryText = target.PrimaryElement().ToString();
                Vector2 textSize = font.MeasureString(primaryText) * scale;
                // Badge width is the scaled text plus 16 px, matching the padding passed to
                // DrawElementTextBadge, which insets the text by half of it.
                Rectangle badgeRect = new Rectangle((int)startX, (int)y, (int)(textSize.X + 16f), (int)(font.LineSpacing * scale + 6f));
                DrawElementTextBadge(spriteBatch, badgeRect, primaryText, new Vector2(16f, 16f), true, scale);
                startX += badgeRect.Width + spacing;
            }

            if (hasSecondaryElement)
            {
                string secondaryText = target.SecondaryElement().ToString();
                Vector2 textSize = font.MeasureString(secondaryText) * scale;
                Rectangle badgeRect = new Rectangle((int)startX, (int)y, (int)(textSize.X + 16f), (int)(font.LineSpacing * scale + 6f));
                DrawElementTextBadge(spriteBatch, badgeRect, secondaryText, new Vector2(16f, 16f), false, scale);
                startX += badgeRect.Width + spacing;
            }

            string modifierId = target.GetDescription();
            if (String.IsNullOrWhiteSpace(modifierId))
                return;

            int maxWidth = (int)Math.Min(modifierTextMaxWidth, contentBounds.Right - startX - 16f);
            if (maxWidth < 60)
                return;

            float textScale = 0.68f;
            string modifierText = TruncateText(modifierId, textScale, maxWidth);
            // Centres the smaller modifier text within the badge row's line height.
            Vector2 modifierPos = new Vector2(startX, y + (lineHeight - font.LineSpacing * textScale) / 2f);
            spriteBatch.DrawString(font, modifierText, modifierPos + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, modifierText, modifierPos, new Color(198, 214, 236), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// One element badge: a tinted plate in the element's colour with its name inside.
        /// padding is the room around the text (half on each side), so the plate is sized by the
        /// caller as the text plus padding. The primary badge is drawn stronger than the secondary.
        /// </summary>
        private void DrawElementTextBadge(SpriteBatch spriteBatch, Rectangle rect, string text, Vector2 padding, bool primary, float scale)
        {
            Color color = GetElementColor(primary ? target.PrimaryElement() : target.SecondaryElement());
            spriteBatch.Draw(pixel, rect, color * (primary ? 0.35f : 0.22f));
            // Four 1 px strips along the inside edges of rect form the border in full element
            // colour over the translucent plate.
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, 1), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - 1, rect.Width, 1), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, 1, rect.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(rect.Right - 1, rect.Y, 1, rect.Height), color);
            Vector2 position = new Vector2(rect.X + padding.X / 2f, rect.Y + (rect.Height - font.LineSpacing * scale) / 2f);
            spriteBatch.DrawString(font, text, position + new Vector2(1f, 1f), Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, primary ? Color.White : Color.White * 0.85f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Returns the text unchanged when it is empty or already fits. Otherwise it drops one
        /// character at a time until the shortened text plus the StringTable.hs() suffix fits,
        /// trimming trailing spaces before adding the suffix. If nothing fits down to one
        /// character, only the suffix is returned, even when the suffix alone is wider than
        /// maxWidth. Each step measures again, so the cost grows with text length.
        /// </summary>
        private string TruncateText(string text, float scale, int maxWidth)
        {
            if (String.IsNullOrEmpty(text) || font.MeasureString(text).X * scale <= maxWidth)
                return text;

            string trimmed = text;
            while (trimmed.Length > 1)
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1);
                if (font.MeasureString(trimmed + StringTable.hs()).X * scale <= maxWidth)
                    return trimmed.TrimEnd() + StringTable.hs();
            }

            return StringTable.hs();
        }

        /// <summary>
        /// Builds SparkTexture once, on first use, as a 32 px white radial glow whose strength
        /// falls off with the square of the distance from the centre; later calls return at once.
        /// Color * float scales every channel, alpha included. The centre pixel has a distance of
        /// about 0.044 and a value of about 0.91, while the corners lie beyond radius 16 and stay
        /// fully transparent. Needs GameSession's graphics device to exist.
        /// </summary>
        private void EnsureGlowTexture()
        {
            if (SparkTexture != null)
                return;

            const int size = 32;
            Color[] data = new Color[size * size];
            float center = (size - 1) / 2f;
            float radius = size / 2f;
            for (int yPixel = 0; yPixel < size; yPixel++)
            {
                for (int xPixel = 0; xPixel < size; xPixel++)
                {
                    float dx = (xPixel - center) / radius;
                    float dy = (yPixel - center) / radius;
                    float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                    float falloff = MathHelper.Clamp(1f - dist, 0f, 1f);
                    falloff *= falloff;
                    data[yPixel * size + xPixel] = Color.White * falloff;
                }
            }
            SparkTexture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
            SparkTexture.SetData(data);
        }

        /// <summary>
        /// Draws actionRect through a shader effect loaded from content once. HasGlow is set before
        /// the load, so a failed load is not retried; it leaves GlowEffect null and every later
        /// call returns. The caller's batch must already be begun. It is ended, restarted in
        /// Immediate mode with the effect, and then restarted as Deferred with the UI scale matrix,
        /// so any other settings the caller began with are not kept.
        /// </summary>
        private void DrawShaderOverlay(SpriteBatch spriteBatch, Rectangle actionRect, float time, Vector3 glowTint)
        {
            if (actionRect.Width <= 0 || actionRect.Height <= 0)
                return;

            if (!HasGlow)
            {
                HasGlow = true;
                try
                {
                    GlowEffect = GameSession.GetInstance().Content.Load<Effect>(StringTable.BKt());
                }
                catch
                {
                    GlowEffect = null;
                }
            }

            if (GlowEffect == null)
                return;

            // The time value passed to the shader wraps every 600 units; the null-conditional
            // calls guard each parameter lookup.
            GlowEffect.Parameters[StringTable.a()]?.SetValue(time % 600f);
            GlowEffect.Parameters[StringTable.aEY()]?.SetValue(glowTint);

            spriteBatch.End();
            spriteBatch.Begin(
                SpriteSortMode.Immediate,
                BlendState.AlphaBlend,
                SamplerState.LinearClamp,
                null,
                null,
                GlowEffect);

            // This batch has no transform matrix, so the UI-space rectangle is scaled into
            // back-buffer pixels by hand. At UI scale 1.5, a rectangle at (100, 40) sized 200 by
            // 60 becomes (150, 60) sized 300 by 90.
            float scaleFactor = GameSession.GetUiScale();
            Rectangle backbufferRect = new Rectangle(
                (int)(actionRect.X * scaleFactor),
                (int)(actionRect.Y * scaleFactor),
                (int)(actionRect.Width * scaleFactor),
                (int)(actionRect.Height * scaleFactor));
            spriteBatch.Draw(pixel, backbufferRect, Color.White);

            spriteBatch.End();

            spriteBatch.Begin(
                SpriteSortMode.Deferred,
                null,
                null,
                null,
                null,
                null,
                GameSession.GetUiScaleMatrix());
        }

        /// <summary>
        /// Draws 26 embers rising through actionRect, each a soft SparkTexture glow with a small
        /// rotated pixel at its centre. Each ember's speed, phase, column and size come from Hash01
        /// of fixed seeds, so the pattern is the same every frame and only backgroundTime moves it.
        /// </summary>
        private void DrawEmbers(SpriteBatch spriteBatch, Rectangle actionRect, Color highlightGlow, float backgroundTime)
        {
            if (actionRect.Width <= 0 || actionRect.Height <= 0)
                return;

            EnsureGlowTexture();
            float scaleFactor = fadeSpeed;
            float time = backgroundTime;
            Color soft = Color.Lerp(highlightGlow, Color.White, 0.55f);

            for (int i = 0; i < 26; i++)
            {
                float p0 = Hash01(i * 7 + 101);
                float p1 = Hash01(i * 7 + 102);
                float p2 = Hash01(i * 7 + 103);
                float p3 = Hash01(i * 7 + 104);

                float speed = 0.045f + p0 * 0.055f;
                // t runs from 0 to 1 and wraps. An ember rises from 92% of the way down the rect
                // to 8%, fading in and out with sin(t·π), so it is invisible near the wrap point
                // and skipped below 0.04.
                float t = (time * speed + p1) % 1f;

                float waverX = (float)Math.Sin(time * (0.6f + p2 * 0.8f) + p3 * MathHelper.TwoPi) * 0.012f;

                float normX = MathHelper.Clamp(p2 * 0.96f + 0.02f + waverX, 0.01f, 0.99f);
                float normY = 0.92f - t * 0.84f;
                float fade = (float)Math.Sin(t * Math.PI);
                if (fade <= 0.04f)
                    continue;

                Vector2 center = new Vector2(actionRect.X + normX * actionRect.Width, actionRect.Y + normY * actionRect.Height);
                // fadeSpeed scales both the glow and core sizes; at 1, p3 = 0.5 gives an 18 px
                // glow. The clamp keeps the glow inside actionRect and pins it to the left or top
                // edge if it is larger than the rect.
                int glowSize = (int)((10 + p3 * 16) * scaleFactor);
                Rectangle glowRect = new Rectangle((int)center.X - glowSize / 2, (int)center.Y - glowSize / 2, glowSize, glowSize);
                glowRect.X = Math.Max(actionRect.X, Math.Min(glowRect.X, actionRect.Right - glowSize));
                glowRect.Y = Math.Max(actionRect.Y, Math.Min(glowRect.Y, actionRect.Bottom - glowSize));

                spriteBatch.Draw(SparkTexture, glowRect, highlightGlow * (0.22f * fade));

                // The core is at least 2 px and is drawn rotated 45 degrees about origin (0.5,
                // 0.5), scaled to idSize.
                float idSize = Math.Max(2f, (2f + p0 * 2.5f) * scaleFactor);
                spriteBatch.Draw(
                    pixel,
                    center,
                    null,
                    soft * (0.8f * fade),
                    MathHelper.PiOver4,
                    new Vector2(0.5f, 0.5f),
                    new Vector2(idSize),
                    SpriteEffects.None,
                    0f);
            }
        }

        /// <summary>
        /// First runs the shader overlay over actionRect with a zero tint, which also restarts the
        /// caller's batch. It then draws 12 glow motes on top, drifting left to right across the
        /// rect. Positions come from Hash01 of fixed seeds. Each mote crosses in 1/speed time
        /// units, about 45 to 125, and its fade cycles every 10 units independently of where it is.
        /// </summary>
        private void DrawSparks(SpriteBatch spriteBatch, Rectangle actionRect, float time)
        {
            if (actionRect.Width <= 0 || actionRect.Height <= 0)
                return;

            EnsureGlowTexture();
            DrawShaderOverlay(spriteBatch, actionRect, time, Vector3.Zero);

            for (int i = 0; i < 12; i++)
            {
                float localA = Hash01(i * 5 + 1);
                float localB = Hash01(i * 5 + 2);
                float localC = Hash01(i * 5 + 3);
                float localD = Hash01(i * 5 + 4);

                float speed = 0.008f + localA * 0.014f;
                float t = (localB + time * speed) % 1f;
                float wave = (float)Math.Sin(time * (0.4f + localC * 0.5f) + localD * MathHelper.TwoPi);
                float normY = MathHelper.Clamp(0.2f + localC * 0.6f + wave * 0.08f, 0.05f, 0.95f);
                float normX = t;
                float fade = (float)Math.Sin((time * 0.1f + localD) % 1f * Math.PI);
                if (fade <= 0.03f)
                    continue;

                // Glow size is 10 to 31 px, unscaled, and is clamped to stay inside actionRect;
                // every third mote uses highlightColor, the rest glowColor.
                int glowSize = 10 + (int)(localA * 22);
                Rectangle glowRect = new Rectangle(
                    actionRect.X + (int)(normX * actionRect.Width) - glowSize / 2,
                    actionRect.Y + (int)(normY * actionRect.Height) - glowSize / 2,
                    glowSize,
                    glowSize);
                glowRect.X = Math.Max(actionRect.X, Math.Min(glowRect.X, actionRect.Right - glowSize));
                glowRect.Y = Math.Max(actionRect.Y, Math.Min(glowRect.Y, actionRect.Bottom - glowSize));

                Color moteTint = i % 3 == 0 ? highlightColor : glowColor;
                spriteBatch.Draw(SparkTexture, glowRect, moteTint * (0.22f * fade));
            }
        }

        /// <summary>
        /// Returns a deterministic pseudo-random value between 0 and 1: the fractional part of a
        /// large multiple of sin(seed × 12.9898). The same seed always gives the same value, which
        /// keeps the particle layouts stable between frames.
        /// </summary>
        private static float Hash01(int seed)
        {
            double value = Math.Sin(seed * 12.9898) * 43758.5453;
            return (float)(value - Math.Floor(value));
        }
    }
}
