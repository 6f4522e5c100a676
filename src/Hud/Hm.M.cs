/*
 * Builds and draws a small on-screen ranking panel of up to five entries taken from the current
 * game session's BuildingsByCell, ordered by Experience from highest to lowest. Draw is the single
 * entry point. It does nothing until SetAssets has supplied a texture and font. It then asks
 * GetTopEntries for the list, which rebuilds the shared topEntries buffer at most once per
 * RefreshInterval unless a cached entry fails HasHealth. Layout is scaled from screen height and
 * sits beside the minimap panel when that is shown, otherwise in the bottom-right corner. The
 * helper methods supply rank colours, rank labels, compact score text and trimmed names for each
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    /// <summary>
    /// Elite leaderboard UI component - displays top killers with rank-based styling
    /// </summary>
    public class LeaderboardOverlay
    {
        /// <summary>
        /// Both assets stay null until SetAssets runs, and Draw returns early while either is
        /// missing; the texture is stretched over every rectangle the panel draws and tinted by the
        /// colour passed with it.
        /// </summary>
        private Texture2D pixel;
        private SpriteFont font;
        
        private const int MaxEntries = 5;  // Show top X killers
        /// <summary>
        /// Measured in seconds of the session's elapsed time; GetTopEntries reuses its last result
        /// until this long has passed.
        /// </summary>
        private const double RefreshInterval = 0.25;  // Update 4x per second
        
        // Color scheme - elite/competitive
        private readonly Color backgroundColor = new Color(12, 10, 22);  // Deep dark background
        private readonly Color glowColor = new Color(138, 43, 226);  // Purple/violet accent 
        private readonly Color goldAccent = new Color(255, 215, 0);  // Gold for #1
        private readonly Color borderColor = new Color(180, 100, 255);  // Light purple border
        private readonly Color goldRank = new Color(255, 215, 0);  // Gold
        private readonly Color silverRank = new Color(220, 220, 220);  // Silver
        private readonly Color bronzeRank = new Color(205, 127, 50);  // Bronze
        private readonly Color blueRank = new Color(150, 180, 255);  // Blue
        private readonly Color lavenderRank = new Color(180, 150, 255);  // Lavender
        private readonly Color scoreColor = new Color(255, 100, 100);  // Red
        
        // State
        private bool visible = true;  // Enabled by default
        /// <summary>
        /// Reused across refreshes: GetTopEntries clears and refills this same list and returns it,
        /// so Draw reads this buffer directly, and it never holds more than MaxEntries items.
        /// </summary>
        private readonly List<App.Rendering.Building> topEntries = new List<App.Rendering.Building>(5);
        /// <summary>
        /// Starts at negative infinity so the first call to GetTopEntries always rebuilds, whatever
        /// the elapsed time.
        /// </summary>
        private double nextRefreshTime = double.NegativeInfinity;

        /// <summary>
        /// Create elite leaderboard component
        /// </summary>
        public LeaderboardOverlay()
        {
        }

        /// <summary>
        /// Set textures for rendering
        /// </summary>
        public void SetAssets(Texture2D texture, SpriteFont spriteFont)
        {
            pixel = texture;
            font = spriteFont;
        }

        /// <summary>
        /// Format a score in compact form
        /// </summary>
        private string FormatScore(long score)
        {
            // Picks the largest unit the score reaches, divides as a float, then appends that
            // unit's suffix; for 1,500,000 the middle branch formats 1.5 with ScoreFormat and adds
            // MillionSuffix. Scores under 1000, including zero and negatives, fall through to
            // plain integer text.
            if (score >= 1000000000)
            {
                return (score / 1000000000f).ToString(App.Strings.StringTable.ScoreFormat()) + App.Strings.StringTable.BillionSuffix();
            }
            if (score >= 1000000)
            {
                return (score / 1000000f).ToString(App.Strings.StringTable.ScoreFormat()) + App.Strings.StringTable.MillionSuffix();
            }
            if (score >= 1000)
            {
                return (score / 1000f).ToString(App.Strings.StringTable.ScoreFormat()) + App.Strings.StringTable.ThousandSuffix();
            }
            return score.ToString();
        }

        /// <summary>
        /// Get color based on rank position (elite styling)
        /// </summary>
        private Color GetRankColor(int rank)
        {
            // Ranks 1 to 5 get their own colour and anything else is white; Draw only passes ranks
            // up to MaxEntries, so it never reaches the fallback.
            return rank switch
            {
                1 => goldRank,  // Gold
                2 => silverRank,  // Silver
                3 => bronzeRank,  // Bronze
                4 => blueRank,  // Light blue
                5 => lavenderRank,  // Lavender
                _ => Color.White  
            };
        }

        /// <summary>
        /// Get rank icon text for position (1-5)
        /// </summary>
        private string GetRankIcon(int rank)
        {
            // Ranks 1 to 5 use fixed table entries; any other rank is built from RankPrefix
            // followed by the number.
            return rank switch
            {
                1 => App.Strings.StringTable.RankIcon1(),
                2 => App.Strings.StringTable.RankIcon2(),
                3 => App.Strings.StringTable.RankIcon3(),
                4 => App.Strings.StringTable.RankIcon4(),
                5 => App.Strings.StringTable.RankIcon5(),
                _ => $"{App.Strings.StringTable.RankPrefix()}{rank}",
            };
        }

        /// <summary>
        /// If the name ends with NameSuffixShort, the last 6 characters are dropped. Otherwise, if
        /// it ends with NameSuffixLong, the last 7 are dropped. Names matching neither come back
        /// unchanged, and the short suffix is tested first.
        /// </summary>
        private string StripNameSuffix(string name)
        {
            if (name.EndsWith(App.Strings.StringTable.NameSuffixShort()))
            {
                return name.Substring(0, name.Length - 6);
            }
            if (name.EndsWith(App.Strings.StringTable.NameSuffixLong()))
            {
                return name.Substring(0, name.Length - 7);
            }
            return name;
        }

        /// <summary>
        /// Check if any elite entry has changed
        /// </summary>
        private bool HasInactiveEntry()
        {
            // Returns true as soon as any cached entry reports HasHealth false, which lets
            // GetTopEntries rebuild before the refresh interval is up; an empty list returns
            // false.
            for (int i = 0; i < topEntries.Count; i++)
            {
                if (!topEntries[i].HasHealth())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get elite top killers sorted by SCORE (descending)
        /// </summary>
        private List<App.Rendering.Building> GetTopEntries()
        {
            // Without a session the clock reads 0, so once a refresh has pushed nextRefreshTime
            // above zero the cached list is kept until an entry fails HasHealth.
            double now = Core.GameSession.GetInstance()?.GetElapsedTime().TotalSeconds ?? 0.0;
            if (now < nextRefreshTime && !HasInactiveEntry())
            {
                return topEntries;
            }

            // The next deadline is set before the early exit below, so a rebuild that finds no
            // buildings still waits a full interval before trying again.
            nextRefreshTime = now + RefreshInterval;
            
            // Clear and rebuild elite leaderboard
            topEntries.Clear();
            
            // Returns the just-cleared list, so Draw sees zero entries and draws nothing.
            if (Core.GameSession.GetInstance()?.BuildingsByCell == null)
                return topEntries;
            
            // currentLevel falls back to -1 when InstanceInfo is null; it is only compared while
            // ActiveInstance is set.
            int currentLevel = Core.GameSession.GetInstance().InstanceInfo?.Level() ?? (-1);
            bool instanceMode = Core.GameSession.GetInstance().ActiveInstance != null;  // Instance mode check
            
            // Single pass: collect top killers sorted by SCORE
            foreach (App.Rendering.Building player in Core.GameSession.GetInstance().BuildingsByCell.Values)
            {
                // Entries failing HasHealth or with Experience of zero or less are never ranked.
                if (!player.HasHealth() || player.Experience() <= 0)
                    continue;
                    
                // In instance mode: only show killers from current instance level
                if (instanceMode && player.Level2 != currentLevel)
                    continue;
                    
                // Inserts into a list kept sorted high to low. The first slot whose score is
                // strictly lower is chosen, so an equal score lands after entries already holding
                // it. On ties, buildings visited earlier keep the higher place.
                long score = player.Experience();
                int insertIndex = -1;
                
                // Find insertion position (sorted by SCORE descending)
                for (int i = 0; i < topEntries.Count; i++)
                {
                    if (score > topEntries[i].Experience())
                    {
                        insertIndex = i;
                        break;
                    }
                }
                
                // When a slot is found and the list is full, the last entry is removed before
                // inserting, so the count never passes MaxEntries. With scores 900, 500, 300, 200,
                // 100 and a new 400, insertIndex is 2, 100 is dropped and the list becomes 900,
                // 500, 400, 300, 200. A score that beats no entry is appended only while fewer
                // than MaxEntries are held.
                if (insertIndex >= 0)
                {
                    // Insert at found position
                    if (topEntries.Count >= MaxEntries)
                    {
                        topEntries.RemoveAt(MaxEntries - 1);  // Remove last if at capacity
                    }
                    topEntries.Insert(insertIndex, player);
                }
                else if (topEntries.Count < MaxEntries)
                {
                    // Append if not full
                    topEntries.Add(player);
                }
            }
            
            return topEntries;
        }

        /// <summary>
        /// Draw the elite leaderboard - automatically positioned relative to screen
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, int screenWidth, int screenHeight)
        {
            if (pixel == null || font == null)
                return;
            
            // While hidden, GetTopEntries is not called, so no refresh work happens until
            // IsVisible is set true again.
            if (!visible)
                return;
                
            List<App.Rendering.Building> entries = GetTopEntries();
            if (entries.Count == 0 || Core.GameSession.GetInstance() == null)
                return;
                
            // pulse runs between 0 and 1 from a sine of twice the elapsed seconds, repeating about
            // every 3.14 seconds. It drives the glow, title, first-row highlight and top-score
            // glow.
            float pulse = (float)(Math.Sin((float)Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds * 2f) * 0.5 + 0.5);
            float glowStrength = 0.15f + pulse * 0.1f;
            // Everything is sized against a 1080-pixel-high reference, clamped to 0.65 to 1.6: at
            // 720 high uiScale is about 0.67, and at 2160 it would be 2 but is held at 1.6.
            float uiScale = MathHelper.Clamp((float)screenHeight / 1080f, 0.65f, 1.6f);
            int panelWidth = (int)(240f * uiScale);
            int rowHeight = (int)(32f * uiScale);
            int padding = (int)(12f * uiScale);
            // Adds the title block, one row per entry, padding above and below, and a small gap;
            // at uiScale 1 with five entries this is 36 + 160 + 24 + 8 = 228 pixels.
            int panelHeight = (int)(36f * uiScale) + rowHeight * entries.Count + padding * 2 + (int)(8f * uiScale);
            Effects2.MinimapPanel minimap = Core.GameSession.GetInstance().GetGameState();
            int panelX;
            int panelY;
            // With a minimap panel shown, the panel sits to its left with a scaled 14-pixel gap
            // and shares its top edge. Otherwise it goes in the bottom-right corner, 25 pixels
            // from the right and 10 from the bottom.
            if (minimap != null && EvvaBex.Settings.SettingsManager.Current.ShowMinimap)
            {
                panelX = minimap.PanelX - panelWidth - (int)(14f * uiScale);
                panelY = minimap.PanelY;
            }
            else
            {
                panelX = screenWidth - panelWidth - 25;
                panelY = screenHeight - panelHeight - 10;
            }
            // Keeps at least 4 pixels from the left and top; the inner Math.Max stops the upper
            // bound falling below 4 when the panel is taller than the screen.
            panelX = Math.Max(4, panelX);
            panelY = MathHelper.Clamp(panelY, 4, Math.Max(4, screenHeight - panelHeight - 4));
            Rectangle rectangle = new Rectangle(panelX, panelY, panelWidth, panelHeight);
            // Rectangle is a struct, so each copy is inflated on its own. The three glow layers
            // grow 8, 4 and 2 pixels on each side, get stronger toward the panel, and are drawn
            // before the background fill.
            Rectangle destinationRectangle = rectangle;
            destinationRectangle.Inflate(8, 8);
            spriteBatch.Draw(pixel, destinationRectangle, glowColor * (glowStrength * 0.25f));
            destinationRectangle = rectangle;
            destinationRectangle.
                Inflate(4, 4);
            spriteBatch.Draw(pixel, destinationRectangle, glowColor * (glowStrength * 0.5f));
            destinationRectangle = rectangle;
            destinationRectangle.Inflate(2, 2);
            spriteBatch.Draw(pixel, destinationRectangle, glowColor * 0.8f);
            
            spriteBatch.Draw(pixel, rectangle, backgroundColor * 0.95f);
            
            Rectangle headerStrip = new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, 3);
            spriteBatch.Draw(pixel, headerStrip, goldAccent * 0.5f);
            // Corner marks are 10 pixels long and 2 thick, placed inside the panel's bounds.
            DrawCornerBrackets(spriteBatch, rectangle, 10, 2, goldAccent * 0.9f);
            
            float titleScale = 0.85f * uiScale;
            string title = App.Strings.StringTable.LeaderboardTitle();
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            // Centres the scaled title width in the panel, 8 pixels below its top.
            Vector2 position = new Vector2((float)rectangle.X + (float)(rectangle.Width - titleSize.X) / 2f, rectangle.Y + 8);
            Color titleGlow = goldAccent * (0.3f + pulse * 0.2f);
            // The title is drawn four times: two diagonal glow copies, a dark shadow one pixel
            // right and two down, then the gold text on top.
            spriteBatch.DrawString(font, title, position + new Vector2(-1f, -1f), titleGlow, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, position + new Vector2(1f, 1f), titleGlow, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, position + new Vector2(1f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, title, position, goldAccent, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            
            int separatorY = (int)(position.Y + titleSize.Y + 4f);
            int separatorWidth = panelWidth - 20;
            int separatorX = rectangle.X + 10;
            for (int i = 0; i < separatorWidth; i++)
            {
                // Fades the line from 0 at both ends to 1 in the middle: with a width of 220,
                // pixel 55 gives 1 - |0.25 - 0.5| * 2 = 0.5. Each pixel is a separate 1x1 draw.
                float fade = 1f - Math.Abs((float)i / (float)separatorWidth - 0.5f) * 2f;
                spriteBatch.Draw(pixel, new Rectangle(separatorX + i, separatorY, 1, 1), goldAccent * (fade * 0.6f));
            }
            // Rows start 12 scaled pixels under the separator and step by rowHeight, so row j sits
            // at rowsTop + j * rowHeight.
            int rowsTop = separatorY + (int)(12f * uiScale);
            float scale = 0.7f * uiScale;
            float scoreScale = 0.75f * uiScale;
            for (int j = 0; j < entries.Count; j++)
            {
                App.Rendering.Building player = entries[j];
                int rank = j + 1;
                Color rankColor = GetRankColor(rank);
                int rowY = rowsTop + j * rowHeight;
                // Only the leading entry gets a pulsing gold band behind its row, with alpha from
                // 0.08 to 0.14.
                if (rank == 1)
                {
                    Rectangle highlightRectangle = new Rectangle(rectangle.X + 4, rowY - 4, rectangle.Width - 8, rowHeight - 2);
                    float highlightAlpha = 0.08f + pulse * 0.06f;
                    spriteBatch.Draw(pixel, highlightRectangle, goldAccent * highlightAlpha);
                }
                string rankText = GetRankIcon(rank);
                Vector2 rankPosition = 
                    new Vector2(rectangle.X + padding, rowY);
                spriteBatch.DrawString(font, rankText, rankPosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, rankText, rankPosition, rankColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                string nameText = StripNameSuffix(player.Kind);
                float maxNameWidth = 115f * uiScale;
                // A name wider than 115 scaled pixels is cut one character at a time until it fits
                // together with the ellipsis or only 3 characters remain. The ellipsis is added in
                // either case.
                if (font.MeasureString(nameText).X * scale > maxNameWidth)
                {
                    while (nameText.Length > 3 && font.MeasureString(nameText + App.Strings.StringTable.Ellipsis()).X * scale > maxNameWidth)
                    {
                        nameText = nameText.Substring(0, nameText.Length - 1);
                    }
                    nameText += App.Strings.StringTable.Ellipsis();
                }
                // Names start 38 scaled pixels right of the rank label.
                Vector2 namePosition = new Vector2(rectangle.X + padding + (int)(38f * uiScale), rowY);
                spriteBatch.DrawString(font, nameText, namePosition + new Vector2(1f, 1f), Color.Black * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, nameText, namePosition, Color.White * 0.9f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                string scoreText = FormatScore(player.Experience());
                Vector2 scoreSize = font.MeasureString(scoreText) * scoreScale;
                // Right-aligns the score to the panel edge minus padding, one pixel above the row
                // line.
                Vector2 scorePosition = new Vector2((float)(rectangle.Right - padding - scoreSize.X), rowY - 1);
                // Only the top score gets two horizontal glow copies, drawn before its shadow and
                // main text.
                if (rank == 1)
                {
                    Color scoreGlow = scoreColor * (0.3f + pulse * 0.2f);
                    spriteBatch.DrawString(font, scoreText, scorePosition + new Vector2(-1f, 0f), scoreGlow, 0f, Vector2.Zero, scoreScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(font, scoreText, scorePosition + new Vector2(1f, 0f), scoreGlow, 0f, Vector2.Zero, scoreScale, SpriteEffects.None, 0f);
                }
                spriteBatch.DrawString(font, scoreText, scorePosition + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scoreScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, scoreText, scorePosition, scoreColor, 0f, Vector2.Zero, scoreScale, SpriteEffects.None, 0f);
            }
            // Uses the same centre-bright fade as the title separator, in the border colour, 4
            // pixels above the panel's bottom edge.
            Rectangle bottomLine = new Rectangle(rectangle.X + 10, rectangle.Bottom - 4, rectangle.Width - 20, 1);
            for (int k = 0; k < bottomLine.Width; k++)
            {
                float fade = 1f - Math.Abs((float)k / (float)bottomLine.Width - 0.5f) * 2f;
                spriteBatch.Draw(pixel, new Rectangle(bottomLine.X + k, bottomLine.Y, 1, 1), borderColor * (fade * 0.4f));
            }
        }
        
        /// <summary>
        /// Draws an L-shaped mark in each of the four corners from one horizontal and one vertical
        /// bar of the given length and thickness. Every bar lies inside bounds.
        /// </summary>
        private void DrawCornerBrackets(SpriteBatch spriteBatch, Rectangle bounds, int length, int thickness, Color color)
        {
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Y, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - length, thickness, length), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - length, bounds.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Bottom - length, thickness, length), color);
        }
        
        /// <summary>
        /// Enable/disable leaderboard
        /// </summary>
        public bool IsVisible
        {
            // Draw returns early while this is false.
            get { return visible; }
            set { visible = value; }
        }
    }
}
