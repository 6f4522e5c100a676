/*
 * Draws item tooltip panels with a SpriteBatch: a name, description and price box at a given
 * point, and a stats box with icon rows placed above the board's popup. Each panel first measures
 * its strings, then draws a translucent black rectangle sized to them, then stacks the text
 * downward by moving a cursor. DrawPanel uses the font field, while DrawStatsPanel reads the font
 * from GameSession's Board. DrawAtPosition and DrawInBounds only supply a position function to
 * DrawTooltip, and Reset clears Actor and activeSource.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using Effects2;
using Menus;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hud
{
    internal partial class TooltipRenderer
    {
        public void DrawPanel(SpriteBatch spriteBatch, Vector2 position, string name, string description, int price, Color? nameColor = default)
        {
            // Without the font field nothing can be measured, so the whole panel is skipped.
            if (font == null) return;

            var color = nameColor.HasValue ? nameColor.GetValueOrDefault() : Microsoft.Xna.Framework.Color.Gold;
            var valueColor = Microsoft.Xna.Framework.Color.WhiteSmoke;
            // The price sits between two StringTable values, and this full string is what gets
            // measured for the width.
            var priceString = $"{App.Strings.StringTable.aZx()}{price}{App.Strings.StringTable.dU()}";
            const float padding = 20f;
            float spacing = font.LineSpacing + 8;

            // mesure pour fond
            Vector2 nameSize = font.MeasureString(name);
            Vector2 descSize = font.MeasureString(description);
            Vector2 priceSize = font.MeasureString(priceString);

            // The box is as wide as the widest line: widths 120, 200 and 90 give 200, so the
            // rectangle is 220 wide.
            float width = new[] { nameSize.X, descSize.X, priceSize.X }.Max();
            // One extra spacing is added on top of the three line heights, which covers the two
            // 5-pixel gaps the cursor adds between lines.
            float height = nameSize.Y + descSize.Y + priceSize.Y + spacing;

            // The padding is added once to each size, and the cursor's padding / 2 offset splits
            // it evenly on both sides.
            Rectangle backgroundRect = new Rectangle((int)position.X, (int)position.Y, (int)(width + padding), (int)(height + padding));

            // Rysuj fundal
            spriteBatch.Draw(PixelTexture, backgroundRect, Color.Black * 0.85f);

            // Rysowanie tekstu
            Vector2 cursor = position + new Vector2(padding / 2, padding / 2);

            spriteBatch.DrawString(font, name, cursor, color);
            cursor.Y += nameSize.Y + 5;

            spriteBatch.DrawString(font, description, cursor, valueColor);
            cursor.Y += descSize.Y + 5;

            spriteBatch.DrawString(font, priceString, cursor, Microsoft.Xna.Framework.Color.Gold);
        }
        public void DrawStatsPanel(SpriteBatch spriteBatch, Vector2 position, string name, string description, int price, List<(Texture2D icon, string label, Color? color)> stats)
        {
            // This font comes from the board, not the font field, and it has no null guard.
            SpriteFont font = GameSession.GetInstance().Board.Font;
            float padding = 10;
            float spacing = font.LineSpacing + 6;
            float iconSize = 24;

            // Obliczenie szerokości najdłuższego tekstu
            Vector2 nameSize = font.MeasureString(name);
            Vector2 descSize = font.MeasureString(description);

            int width = (int)Math.Max(nameSize.X, descSize.X);

            foreach (var (icon, label, stat) in stats)
            {
                var textSize = font.MeasureString(label);
                // Each stat row needs the 24-pixel icon, a 10-pixel gap and its label, so a
                // 150-wide label needs 184.
                width = Math.Max(width, (int)(iconSize + 10 + textSize.X));
            }

            width += (int)(padding * 2);
            // Each stat row adds one spacing, and three paddings cover the top, the bottom and the
            // gap before the stats. The background below adds a further 20.
            int height = (int)(nameSize.Y + descSize.Y + stats.Count * spacing + padding * 3);

            // X is (position.X - width - padding) / 2, so position.X = 500 and width = 200 give
            // 145; Y sits height + 40 above the top of Board.PopupBounds.
            Vector2 topLeft = new Vector2((position.X - width - padding) / 2f, GameSession.GetInstance().Board.PopupBounds.Y - height - 40);
            Rectangle background = new Rectangle((int)topLeft.X, (int)topLeft.Y, width, height + 20);
            spriteBatch.Draw(GameSession.GetInstance().textures.GetTexture01(), background, Color.Black * 0.85f);

            // Rysuj nazwę i opis
            Vector2 cursor = topLeft + new Vector2(padding, padding);
            spriteBatch.DrawString(font, name, cursor, Color.Gold);
            cursor.Y += nameSize.Y + 5;

            spriteBatch.DrawString(font, description, cursor, Color.White);
            cursor.Y += descSize.Y + 10;

            // Rysuj staty
            foreach (var (icon, label, stat) in stats)
            {
                spriteBatch.Draw(icon, new Rectangle((int)cursor.X, (int)cursor.Y, (int)iconSize, (int)iconSize), Color.White);
                // A stat with no colour is drawn in white.
                Color color = stat ?? Color.White;
                spriteBatch.DrawString(font, label, cursor + new Vector2(iconSize + 8, 0), color);
                cursor.Y += spacing;
            }

            // Rysuj cenę
            if (price > 0)
            {
                string priceString = $"{App.Strings.StringTable.aZx()}{price}";
                spriteBatch.DrawString(font, priceString, cursor, Color.Yellow);
            }
        }

        public void Reset()
        {
            Actor = null;
            activeSource = null;
        }
        private string FilterChars(string input)
        {
            // A null or empty string is returned unchanged.
            if (string.IsNullOrEmpty(input))
                return input;

            // Filtrujemy, zachowując tylko litery, cyfry i spacje
            return new string(input.Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c)).ToArray());
        }
        public void DrawAtPosition(SpriteBatch spriteBatch, Vector2 position, IItem item, float scale = 1f)
        {
            // The lambda ignores its argument and always returns the fixed position.
            DrawTooltip(spriteBatch, (p) => position, item, scale);
        }
        public void DrawInBounds(SpriteBatch spriteBatch, Rectangle rect, IItem item, float scale = 1f)
        {
            // Both coordinates are divided by scale, so a Center.X of 400 at scale 2 gives an x of
            // 200.
            DrawTooltip(spriteBatch, p => new Vector2(rect.Center.X / scale, rect.Bottom / scale), item, scale);
        }
    }
}
