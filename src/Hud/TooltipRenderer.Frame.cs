/*
 * Draws pieces of an actor tooltip and works out its size: a labeled bar with an optional overlay
 * segment, a framed background colored by Actor.Level3 and an element accent, a height estimate
 * for the layout, and a cached, sorted list of spell entries. Every method reads the shared Actor.
 * DrawBar and DrawFrame paint by stretching PixelTexture over rectangles, so the order of the draw
 * calls decides what covers what. CollectEntries reuses the shared Rows list and rebuilds it only
 * when one of the cached actor values changes.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    internal partial class TooltipRenderer
    {
        /// <summary>
        /// Draws a bordered track filled to fillRatio of width, then centers the label with a
        /// one-pixel black outline. When overlay is above zero and Actor is set, a blue segment
        /// sized by overlay relative to Actor.ComputeSurvivability() sits at the right end of the
        /// fill, and the overlay number is right-aligned inside the bar. fillRatio is not clamped
        /// here.
        /// </summary>
        private void DrawBar(SpriteBatch spriteBatch, Vector2 position, int width, int height, int borderSize, float fillRatio, Color fillColor, string label, bool highlightSuffix, long overlay = 0, long overlayLimit = 0)
        {
            // The border grows by borderSize on every side: width 100 and borderSize 2 give a
            // 104-pixel rectangle starting 2 pixels left of and above position.
            spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X - borderSize, (int)position.Y - borderSize, width + borderSize * 2, height + borderSize * 2), Color.Black * 0.6f);
            spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X, (int)position.Y, width, height), new Color(25, 25, 30));
            // The cast truncates, so width 100 and ratio 0.456 give a fill of 45 pixels.
            int fillWidth = (int)(width * fillRatio);
            spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X, (int)position.Y, fillWidth, height), fillColor);
            if (overlay > 0 && Actor != null)
            {
                // The ratio is clamped to 0..1. A survivability of 0 makes the float division
                // positive infinity, which the clamp turns into 1.
                float overlayRatio = MathHelper.Clamp((float)overlay / (float)Actor.ComputeSurvivability(), 0f, 1f);
                int overlayWidth = (int)(width * overlayRatio);
                int visibleWidth = Math.Min(fillWidth, width);
                // The overlay is anchored to the right end of the visible fill. With a fill of 60
                // and an overlay of 25, it starts at 35 and is 25 long. With an overlay of 80, the
                // start clamps to 0 and the length to 60, so it never runs past the fill.
                int overlayStart = Math.Max(0, visibleWidth - overlayWidth);
                int overlayLength = visibleWidth - overlayStart;
                if (overlayLength > 0)
                {
                    spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X + overlayStart, (int)position.Y, overlayLength, height), Color.DeepSkyBlue);
                    spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X + overlayStart, (int)position.Y, overlayLength, height / 3), Color.White * 0.4f);
                }
            }
            // The top-third sheen is drawn after the overlay, so it lightens both the fill and the
            // blue segment.
            spriteBatch.Draw(PixelTexture, new Rectangle((int)position.X, (int)position.Y, fillWidth, height / 3), Color.White * 0.25f);
            float textScale = 0.8f;
            Vector2 labelSize = font.MeasureString(label) * textScale;
            Vector2 labelPos = new Vector2(position.X + (width - labelSize.X) / 2f, position.Y + (height - labelSize.Y) / 2f);
            string overlayText = StringTable.t();
            if (overlay > 0)
            {
                overlayText = $"{StringTable.bm()}{overlay}";
                Vector2 overlaySize = font.MeasureString(overlayText) * textScale;
                // The label moves left by half the overlay text width plus 5 pixels, which leaves
                // room for the right-aligned overlay number.
                labelPos.X -= overlaySize.X / 2f + 5f;
            }
            // Black copies at the eight surrounding one-pixel offsets form the outline. They must
            // come before the white text so the text stays on top.
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if (dx != 0 || dy != 0)
                    {
                        spriteBatch.DrawString(font, label, labelPos + new Vector2(dx, dy), Color.Black, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    }
                }
            }
            if (highlightSuffix)
            {
                // suffixIndex must be above 0, so a label that lacks the separator, or starts with
                // it, is drawn entirely in white.
                int suffixIndex = label.LastIndexOf(StringTable.BGf());
                if (suffixIndex > 0)
                {
                    string head = label.Substring(0, suffixIndex);
                    string tail = label.Substring(suffixIndex);
                    Vector2 headSize = font.MeasureString(head) * textScale;
                    spriteBatch.DrawString(font, head, labelPos, Color.White, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                    // The tail starts at the measured width of the scaled head, so the two parts
                    // join without a gap.
                    spriteBatch.DrawString(font, tail, labelPos + new Vector2(headSize.X, 0f), Color.LightGreen, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                }
                else
                {
                    spriteBatch.DrawString(font, label, labelPos, Color.White, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                }
            }
            else
            {
                spriteBatch.DrawString(font, label, labelPos, Color.White, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            }
            if (overlay > 0)
            {
                Vector2 overlayTextSize = font.MeasureString(overlayText) * textScale;
                // The overlay text sits 8 pixels in from the bar's right edge and is centered
                // vertically.
                Vector2 overlayPos = new Vector2(position.X + width - overlayTextSize.X - 8f, position.Y + (height - overlayTextSize.Y) / 2f);
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx != 0 || dy != 0)
                        {
                            spriteBatch.DrawString(font, overlayText, overlayPos + new Vector2(dx, dy), Color.Black, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                        }
                    }
                }
                spriteBatch.DrawString(font, overlayText, overlayPos, Color.DeepSkyBlue, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            }
        }
        /// <summary>
        /// Paints the tooltip background inside bounds, with a frame padded 3 pixels outward and a
        /// faint glow 8 pixels beyond that. The layers go in this order: glow, outer fill, inner
        /// fill, elements, top highlight, corner brackets, then the rainbow border on the outer
        /// rectangle. Because the inner fill covers the middle of the outer fill, only a 3-pixel
        /// ring of glowColor shows. Actor is read without a null check.
        /// </summary>
        private void DrawFrame(SpriteBatch spriteBatch, Rectangle bounds)
        {
            int padding = 3;
            Rectangle outer = new Rectangle(bounds.X - padding, bounds.Y - padding, bounds.Width + padding * 2, bounds.Height + padding * 2);
            Color rankColor;
            // Levels 0 to 5 map to fixed colors. Levels above 5 reuse the level 5 color, and
            // negative levels fall to GreenYellow.
            switch (Actor.Level3)
            {
                case 0:
                    rankColor = Color.LightSlateGray;
                    break;
                case 1:
                    rankColor = Color.LightBlue;
                    break;
                case 2:
                    rankColor = Color.DeepSkyBlue;
                    break;
                case 3:
                    rankColor = Color.MediumPurple;
                    break;
                case 4:
                    rankColor = Color.Gold;
                    break;
                case 5:
                    rankColor = Color.OrangeRed;
                    break;
                default:
                    rankColor = Actor.Level3 > 5 ? Color.OrangeRed : Color.GreenYellow;
                    break;
            }
            Color accent = GetElementAccentColor(out bool hasAccent);
            // When an accent exists, 45% of it is blended into the rank color, so the glow keeps
            // most of the rank hue.
            Color glowColor = hasAccent ? Color.Lerp(rankColor, accent, 0.45f) : rankColor;
            int glowSize = 8;
            Rectangle glowRect = new Rectangle(outer.X - glowSize, outer.Y - glowSize, outer.Width + glowSize * 2, outer.Height + glowSize * 2);
            spriteBatch.Draw(PixelTexture, glowRect, glowColor * 0.15f);
            spriteBatch.Draw(PixelTexture, outer, glowColor * 0.85f);
            if (hasAccent)
            {
                Color fillTint = DarkenColor(accent);
                // The accent is darkened and mixed 42% into BackColor. The inner glow then uses
                // the same darkened tint over 45% of the width and 32% of the height.
                spriteBatch.Draw(PixelTexture, bounds, Color.Lerp(BackColor, fillTint, 0.42f) * 0.96f);
                PanelRenderer.DrawInnerGlow(spriteBatch, PixelTexture, bounds, fillTint, (int)(bounds.Width * 0.45f), (int)(bounds.Height * 0.32f), 0.75f, false);
            }
            else
            {
                spriteBatch.Draw(PixelTexture, bounds, BackColor * 0.95f);
            }
            // Elements are drawn before the highlight and corners, so those two layers cover them.
            DrawElements(spriteBatch, bounds);
            Rectangle highlight = new Rectangle(bounds.X, bounds.Y, bounds.Width, bounds.Height / 4);
            spriteBatch.Draw(PixelTexture, highlight, Color.White * 0.04f);
            int cornerLength = 16;
            int cornerThickness = 2;
            Color cornerColor = (hasAccent ? Color.Lerp(BorderColor, accent, 0.5f) : BorderColor) * 0.55f;
            // Each corner gets a horizontal and a vertical 16 by 2 strip, so the eight strips form
            // four L-shaped brackets inside bounds.
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, cornerLength, cornerThickness), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Y, cornerThickness, cornerLength), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerLength, bounds.Y, cornerLength, cornerThickness), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerThickness, bounds.Y, cornerThickness, cornerLength), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.X, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerLength, bounds.Bottom - cornerThickness, cornerLength, cornerThickness), cornerColor);
            spriteBatch.Draw(PixelTexture, new Rectangle(bounds.Right - cornerThickness, bounds.Bottom - cornerLength, cornerThickness, cornerLength), cornerColor);
            DrawRainbowBorder(spriteBatch, outer);
        }
        /// <summary>
        /// Estimates the tooltip height by adding a title line with padding on both sides, a fixed
        /// 34-pixel block, a header line, and at least four rows. Each optional section that is
        /// present then adds its own header of 0.8 of a line plus lineGap. items must not be null,
        /// and Actor must be set.
        /// </summary>
        private float MeasureHeight(float lineGap, float padding, List<ItemDefinition> items, bool includeElements, int descriptionLines, int statCount, int bonusCount, bool extraRow, int extraRows = 0)
        {
            float height = 0f;
            height += font.LineSpacing + padding * 2f;
            height += 34f + padding;
            height += font.LineSpacing * 0.8f + lineGap;
            // For example, extraRow true and extraRows 2 give 4 + 1 + 2 = 7 rows.
            int rowCount = 4 + (extraRow ? 1 : 0) + extraRows;
            height += rowCount * (font.LineSpacing + lineGap);
            if (descriptionLines > 0)
            {
                height += descriptionLines * (font.LineSpacing * 0.85f + 2f) + 16f;
            }
            height += padding;
            if (statCount > 0)
            {
                height += font.LineSpacing * 0.8f + lineGap;
                // Stats sit two per row, rounded up, so 5 stats take 3 rows.
                int statRows = (statCount + 1) / 2;
                height += statRows * (font.LineSpacing + lineGap * 0.5f);
                height += lineGap;
            }
            if (items.Count > 0)
            {
                height += font.LineSpacing * 0.8f + lineGap;
                // Each item adds a fixed 27 pixels, whatever the font size.
                height += items.Count * 27;
                height += lineGap;
            }
            if (includeElements)
            {
                height += font.LineSpacing * 0.8f + lineGap;
                // The parameterless MeasureHeight overload supplies the height of the element
                // block.
                height += MeasureHeight() + lineGap;
            }
            if (bonusCount > 0)
            {
                height += font.LineSpacing * 0.8f + lineGap;
                height += bonusCount * (font.LineSpacing + lineGap * 0.5f);
                height += lineGap;
            }
            height += lineGap * 2f + font.LineSpacing * 0.9f;
            // One extra line is reserved only when the actor is invulnerable and has a non-empty
            // MergedFromType. It sits between the two fixed footer lines.
            if (Actor.IsInvulnerable && !string.IsNullOrEmpty(Actor.MergedFromType))
            {
                height += font.LineSpacing * 0.85f + lineGap;
            }
            height += lineGap * 2f + font.LineSpacing * 0.9f;
            return height;
        }
        /// <summary>
        /// Returns the shared Rows list itself, not a copy, so a caller holding it sees every later
        /// rebuild. The list is emptied and the cache marked invalid when there is no Actor, no
        /// session, or no non-empty tag set for Actor.Group.
        /// </summary>
        private List<(string id, ElementType type, string dependencies)> CollectEntries()
        {
            List<(string id, ElementType type, string dependencies)> source = Rows;
            if (Actor == null)
            {
                source.Clear();
                CacheValid = false;
                return source;
            }
            GameSession session = GameSession.GetInstance();
            if (session == null)
            {
                source.Clear();
                CacheValid = false;
                return source;
            }
            if (!session.GetTagsByCategory().TryGetValue(Actor.Group, out HashSet<string> hashSet) || hashSet == null || hashSet.Count == 0)
            {
                source.Clear();
                CacheValid = false;
                return source;
            }
            // A cache hit needs the same actor, the same set instance with an unchanged count, and
            // every listed actor value equal to its cached copy. A change in any one of them
            // triggers a rebuild. Comparing the count catches tags added to or removed from the
            // same set instance.
            if (CacheValid && CachedActor == Actor && CachedKeys == hashSet && CachedSetCount == hashSet.Count && CachedStrength == Actor.PrimaryElement() && CachedWeakness == Actor.SecondaryElement() && CachedTimeStamp == Actor.Damage() && CachedHealth == Actor.NextActionTick() && CachedArmor == Actor.GetHalfSurvivability() && CachedMaxHealth == Actor.ComputeSurvivability() && CachedAmmo == Actor.Attack() && CachedMaxAmmo == Actor.EnergyRegen() && CachedSize == Actor.ChargeStacks && CachedTrait == Actor.Streak && CachedBonus == Actor.GetNearbyAllyCount() && CachedLevel == Actor.Damage2() && CachedFlag == Actor.CanUseSpirit())
            {
                return source;
            }
            // All cached values are stored before the list is refilled, so the next call compares
            // against the state this rebuild used.
            CacheValid = true;
            CachedActor = Actor;
            CachedKeys = hashSet;
            CachedSetCount = hashSet.Count;
            CachedStrength = Actor.PrimaryElement();
            CachedWeakness = Actor.SecondaryElement();
            CachedTimeStamp = Actor.Damage();
            CachedHealth = Actor.NextActionTick();
            CachedArmor = Actor.GetHalfSurvivability();
            CachedMaxHealth = Actor.ComputeSurvivability();
            CachedAmmo = Actor.Attack();
            CachedMaxAmmo = Actor.EnergyRegen();
            CachedSize = Actor.ChargeStacks;
            CachedTrait = Actor.Streak;
            CachedBonus = Actor.GetNearbyAllyCount();
            CachedLevel = Actor.Damage2();
            CachedFlag = Actor.CanUseSpirit();
            source.Clear();
            foreach (string item in hashSet)
            {
                // A tag is kept only if it resolves to a spell whose element is None or matches
                // the actor's primary or secondary element. FormatStat receives the raw tag, not
                // the resolved name.
                if (SpellCatalog.TryResolveSpell(item, out var name, out var element))
                {
                    if (element == ElementType.None || element == Actor.PrimaryElement() || element == Actor.SecondaryElement())
                    {
                        source.Add((name, element, FormatStat(item)));
                    }
                }
            }
            // The sort orders by id using ordinal comparison that ignores case. List.Sort is not
            // stable, so entries with equal ids may come out in any order.
            source.Sort((left, right) =>
            {
                return string.Compare(left.id, right.id, StringComparison.OrdinalIgnoreCase);
            });
            return source;
        }
    }
}
