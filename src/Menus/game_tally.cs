/*
 * Keeps per-player damage, healing and tanked totals keyed by player id and draws them as a ranked
 * three-section panel beside an anchor rectangle. Load must supply the pixel texture and font
 * before Draw shows anything, and Draw only proceeds while the session reports an active
 * transition. Each Draw rebuilds the totals from the session's buildings through
 * RefreshFromEncounter. SortPlayers then fills three reusable lists ordered by each total, and
 * DrawSection renders up to four rows per list. PlayerStats carries the totals plus cached display
 * strings and a sort index written by CombatMeter.
 */
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;

namespace Menus
{
    public class CombatMeter
    {
        private Texture2D pixel;
        private SpriteFont font;

        /// <summary>
        /// Entries are created on demand by GetPlayer and never removed, so ids seen in earlier
        /// refreshes stay listed with zero totals.
        /// </summary>
        private Dictionary<int, PlayerStats> players = new Dictionary<int, PlayerStats>();

        private readonly Color backgroundColor = new Color(12, 10, 22);
        private readonly Color glowColor = new Color(138, 43, 226);
        private readonly Color goldColor = new Color(255, 215, 0);
        private readonly Color damageColor = new Color(255, 100, 100);
        private readonly Color healingColor = new Color(100, 255, 150);
        private readonly Color tankedColor = new Color(100, 180, 255);
        private readonly Color player1Color = new Color(255, 215, 0);
        private readonly Color player2Color = new Color(100, 200, 255);
        private readonly Color player3Color = new Color(255, 150, 200);
        private readonly Color player4Color = new Color(150, 255, 150);


        /// <summary>
        /// Passed to DrawSection so GetValueText picks the matching cached string on PlayerStats.
        /// </summary>
        private const int DamageColumn = 0;
        private const int HealingColumn = 1;
        private const int TankedColumn = 2;

        /// <summary>
        /// Cleared and refilled by SortPlayers on each Draw rather than reallocated; capacity 4
        /// matches the row cap.
        /// </summary>
        private readonly List<PlayerStats> damageOrder = new List<PlayerStats>(4);
        private readonly List<PlayerStats> healingOrder = new List<PlayerStats>(4);
        private readonly List<PlayerStats> tankedOrder = new List<PlayerStats>(4);

        private readonly Dictionary<int, string> playerLabels = new Dictionary<int, string>();

        /// <summary>
        /// Sorts by damage, highest first. Equal totals fall back to sortOrder ascending, which
        /// fixes the order of ties because List.Sort is not stable. Example: two players with 50
        /// damage and sortOrder 1 and 0 put sortOrder 0 first.
        /// </summary>
        private static readonly Comparison<PlayerStats> DamageComparison = (first, second) =>
        {
            int result = second.GetDamage().CompareTo(first.GetDamage());
            return result == 0 ? first.sortOrder.CompareTo(second.sortOrder) : result;
        };

        private static readonly Comparison<PlayerStats> HealingComparison = (first, second) =>
        {
            int result = second.GetHealing().CompareTo(first.GetHealing());
            return result == 0 ? first.sortOrder.CompareTo(second.sortOrder) : result;
        };

        private static readonly Comparison<PlayerStats> TankedComparison = (first, second) =>
        {
            int result = second.GetTanked().CompareTo(first.GetTanked());
            return result == 0 ? first.sortOrder.CompareTo(second.sortOrder) : result;
        };

        public CombatMeter()
        {
        }

        public void Load(Texture2D texture, SpriteFont spriteFont)
        {
            pixel = texture;
            font = spriteFont;
        }

        /// <summary>
        /// Creates and stores a zeroed entry the first time an id is requested, so the Add methods
        /// accept any id.
        /// </summary>
        public PlayerStats GetPlayer(int playerId)
        {
            if (!players.ContainsKey(playerId))
            {
                var stats = new PlayerStats();
                stats.SetId(playerId);
                players[playerId] = stats;
            }
            return players[playerId];
        }

        /// <summary>
        /// Totals added here are replaced the next time Draw passes its early checks, because
        /// RefreshFromEncounter zeroes every entry and rebuilds from buildings.
        /// </summary>
        public void AddDamage(int playerId, int amount)
        {
            var stats = GetPlayer(playerId);
            stats.SetDamage(stats.GetDamage() + amount);
        }

        public void AddHealing(int playerId, int amount)
        {
            var stats = GetPlayer(playerId);
            stats.SetHealing(stats.GetHealing() + amount);
        }

        public void AddTanked(int playerId, int amount)
        {
            var stats = GetPlayer(playerId);
            stats.SetTanked(stats.GetTanked() + amount);
        }

        /// <summary>
        /// Zeroes the totals but keeps the entries, so players.Count and the number of drawn rows
        /// stay the same.
        /// </summary>
        public void ResetTotals()
        {
            foreach (var stats in players.Values)
            {
                stats.SetDamage(0);
                stats.SetHealing(0);
                stats.SetTanked(0);
            }
        }

        /// <summary>
        /// Zeroing comes first, so a missing session or building map leaves zeros rather than stale
        /// totals.
        /// </summary>
        public void RefreshFromEncounter()
        {
            foreach (var stats in players.Values)
            {
                stats.SetDamage(0);
                stats.SetHealing(0);
                stats.SetTanked(0);
            }

            if (GameSession.GetInstance()?.BuildingsByCell == null) return;

            foreach (var building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                // Buildings without health or with a negative Group are left out. Group serves as
                // the player id, so Group 0 gets its own row, drawn in white.
                if (!building.HasHealth()) continue;

                int ownerId = building.Group;
                if (ownerId < 0) continue;

                var stats = GetPlayer(ownerId);
                // Sums over all of a player's buildings. Two group-1 buildings with TotalDamage
                // 120 and 80 give player 1 a damage total of 200; AccumulatedDamage feeds the
                // tanked column.
                stats.SetDamage(stats.GetDamage() + building.TotalDamage);
                stats.SetHealing(stats.GetHealing() + building.TotalHealing);
                stats.SetTanked(stats.GetTanked() + building.AccumulatedDamage);
            }
        }

        public void Draw(SpriteBatch spriteBatch, Rectangle anchor, int screenWidth, int screenHeight)
        {
            if (pixel == null || font == null) return;
            // Outside an active transition nothing is refreshed or drawn.
            if (!GameSession.GetInstance().IsTransitionActive()) return;

            RefreshFromEncounter();

            if (players.Count == 0) return;

            // pulse swings from 0 to 1 with sin(2t), so glow ranges from 0.12 to 0.20. The two
            // outer glow layers use 30% and 50% of it.
            float pulse = (float)(Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 2f) * 0.5 + 0.5);
            float glow = 0.12f + pulse * 0.08f;

            int panelWidth = 200;
            int rowHeight = 22;
            int padding = 10;
            int titleHeight = 26;
            int headerHeight = 20;

            // Capped at 4 like DrawSection's loop. Three players give 26 + (20 + 66) * 3 + 20 =
            // 304 pixels.
            int rows = Math.Min(players.Count, 4);
            int panelHeight = titleHeight + (headerHeight + rowHeight * rows) * 3 + padding * 2;

            // Placed 15 pixels left of the anchor and kept at least 10 pixels from the left and
            // top. Anchor X 300 gives 85, while anchor X 100 would give -115 and becomes 10.
            int panelX = anchor.X - panelWidth - 15;
            int panelY = anchor.Y;

            panelX = Math.Max(10, panelX);
            panelY = Math.Max(10, panelY);

            Rectangle panel = new Rectangle(panelX, panelY, panelWidth, panelHeight);

            Rectangle glowRect = panel;
            glowRect.Inflate(6, 6);
            spriteBatch.Draw(pixel, glowRect, glowColor * (glow * 0.3f));

            glowRect = panel;
            glowRect.Inflate(3, 3);
            spriteBatch.Draw(pixel, glowRect, glowColor * (glow * 0.5f));

            Rectangle border = panel;
            border.Inflate(2, 2);
            spriteBatch.Draw(pixel, border, glowColor * 0.7f);

            spriteBatch.Draw(pixel, panel, backgroundColor * 0.95f);

            Rectangle topStrip = new Rectangle(panel.X, panel.Y, panel.Width, 3);
            spriteBatch.Draw(pixel, topStrip, goldColor * 0.3f);

            int cornerLength = 8;
            int cornerThickness = 2;
            DrawCorners(spriteBatch, panel, cornerLength, cornerThickness, goldColor * 0.9f);

            float titleScale = 0.7f;
            string title = StringTable.GetMeterTitle();
            Vector2 titleSize = font.MeasureString(title) * titleScale;
            Vector2 titlePosition = new Vector2(panel.X + (panel.Width - titleSize.X) / 2, panel.Y + 4);

            // A black copy offset by one pixel is drawn first as a shadow under the gold title.
            spriteBatch.DrawString(font, title, titlePosition + new Vector2(1, 1), Color.Black * 0.6f, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, title, titlePosition, goldColor, 0, Vector2.Zero, titleScale, SpriteEffects.None, 0);

            int separatorY = (int)(titlePosition.Y + titleSize.Y + 2);
            int separatorWidth = panelWidth - 16;
            spriteBatch.Draw(pixel, new Rectangle(panel.X + 8, separatorY, separatorWidth, 1), goldColor * 0.4f);

            int y = separatorY + 6;

            // Runs after the refresh so the rankings reflect the totals just rebuilt.
            SortPlayers();

            var byDamage = damageOrder;
            var byHealing = healingOrder;
            var byTanked = tankedOrder;

            y = DrawSection(spriteBatch, panel.X + padding, y, panelWidth - padding * 2,
                StringTable.GetDamageHeader(), damageColor, byDamage, stats => stats.GetDamage(), rowHeight, DamageColumn);
            y += 4;

            y = DrawSection(spriteBatch, panel.X + padding, y, panelWidth - padding * 2,
                StringTable.GetHealingHeader(), healingColor, byHealing, stats => stats.GetHealing(), rowHeight, HealingColumn);
            y += 4;

            DrawSection(spriteBatch, panel.X + padding, y, panelWidth - padding * 2,
                StringTable.GetTankedHeader(), tankedColor, byTanked, stats => stats.GetTanked(), rowHeight, TankedColumn);
        }

        /// <summary>
        /// sortOrder is reassigned from the dictionary's enumeration position on each call and only
        /// breaks ties in the comparisons.
        /// </summary>
        private void SortPlayers()
        {
            damageOrder.Clear();
            healingOrder.Clear();
            tankedOrder.Clear();

            int order = 0;
            foreach (var stats in players.Values)
            {
                stats.sortOrder = order++;
                damageOrder.Add(stats);
                healingOrder.Add(stats);
                tankedOrder.Add(stats);
            }

            damageOrder.Sort(DamageComparison);
            healingOrder.Sort(HealingComparison);
            tankedOrder.Sort(TankedComparison);
        }

        /// <summary>
        /// Returns the y just below the last row so the caller can stack the next section under it.
        /// </summary>
        private int DrawSection(SpriteBatch spriteBatch, int x, int y, int width, string header,
                     Color accent, List<PlayerStats> ordered, Func<PlayerStats, long> selector, int rowHeight, int column)
        {
            float headerScale = 0.6f;
            float rowScale = 0.55f;

            Vector2 headerSize = font.MeasureString(header) * headerScale;
            Vector2 headerPosition = new Vector2(x + (width - headerSize.X) / 2, y);

            spriteBatch.DrawString(font, header, headerPosition + Vector2.One, Color.Black * 0.5f, 0, Vector2.Zero, headerScale, SpriteEffects.None, 0);
            spriteBatch.DrawString(font, header, headerPosition, accent, 0, Vector2.Zero, headerScale, SpriteEffects.None, 0);

            int rowY = y + (int)headerSize.Y + 2;

            for (int i = 0; i < ordered.Count && i < 4; i++)
            {
                var stats = ordered[i];
                Color playerColor = GetPlayerColor(stats.GetId());
                long value = selector(stats);

                // Only the top row can lead, and only with a positive value. A section where every
                // value is 0 shows no highlight, marker or name indent.
                bool isLeader = i == 0 && value > 0;

                // Even-indexed rows get a faint band for alternating shading.
                if (i % 2 == 0)
                {
                    spriteBatch.Draw(pixel,
                        new Rectangle(x, rowY, width, rowHeight - 2),
                        Color.White * 0.03f);
                }

                if (isLeader)
                {
                    float leaderPulse = (float)(Math.Sin(GameSession.GetInstance().GetElapsedTime().TotalSeconds * 3) * 0.5 + 0.5);
                    spriteBatch.Draw(pixel,
                        new Rectangle(x - 2, rowY, width + 4, rowHeight - 2),
                        accent * (0.1f + leaderPulse * 0.05f));

                    string marker = StringTable.GetLeaderMarker();
                    Vector2 markerPosition = new Vector2(x, rowY + 2);
                    spriteBatch.DrawString(font, marker, markerPosition, goldColor, 0, Vector2.Zero, rowScale * 0.8f, SpriteEffects.None, 0);
                }

                string name = GetPlayerLabel(stats.GetId());
                Vector2 namePosition = new Vector2(x + (isLeader ? 22 : 4), rowY + 2);
                spriteBatch.DrawString(font, name, namePosition + Vector2.One, Color.Black * 0.4f, 0, Vector2.Zero, rowScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, name, namePosition, playerColor, 0, Vector2.Zero, rowScale, SpriteEffects.None, 0);

                string valueText = GetValueText(stats, column, value);
                Vector2 valueSize = font.MeasureString(valueText) * rowScale;
                Vector2 valuePosition = new Vector2(x + width - valueSize.X - 4, rowY + 2);
                Color valueColor = isLeader ? Color.White : Color.LightGray * 0.9f;
                spriteBatch.DrawString(font, valueText, valuePosition + Vector2.One, Color.Black * 0.4f, 0, Vector2.Zero, rowScale, SpriteEffects.None, 0);
                spriteBatch.DrawString(font, valueText, valuePosition, valueColor, 0, Vector2.Zero, rowScale, SpriteEffects.None, 0);

                // Bars need at least two players and a positive leader value, which also keeps the
                // division from dividing by zero. Each bar is the row's share of the leader's
                // value across a track 60 pixels narrower than the section. With width 180, a
                // value of 300 against a leader's 600 gives 0.5 * 120 = 60 pixels.
                if (ordered.Count > 1)
                {
                    long leaderValue = selector(ordered[0]);
                    if (leaderValue > 0)
                    {
                        float ratio = (float)value / leaderValue;
                        int barWidth = (int)((width - 60) * ratio);
                        int barY = rowY + rowHeight - 5;

                        spriteBatch.Draw(pixel,
                            new Rectangle(x + 30, barY, width - 60, 2),
                            Color.Black * 0.3f);

                        // A zero value draws only the dark track.
                        if (barWidth > 0)
                        {
                            spriteBatch.Draw(pixel,
                                new Rectangle(x + 30, barY, barWidth, 2),
                                accent * (isLeader ? 0.8f : 0.5f));
                        }
                    }
                }

                rowY += rowHeight;
            }

            return rowY;
        }

        /// <summary>
        /// Ids 1 to 4 have their own colours; any other id, including 0, is white.
        /// </summary>
        private Color GetPlayerColor(int playerId)
        {
            return playerId switch
            {
                1 => player1Color,
                2 => player2Color,
                3 => player3Color,
                4 => player4Color,
                _ => Color.White
            };
        }

        /// <summary>
        /// Each id's label is built once and then served from the cache.
        /// </summary>
        private string GetPlayerLabel(int playerId)
        {
            if (!playerLabels.TryGetValue(playerId, out var label))
            {
                label = $"{StringTable.GetPlayerPrefix()}{playerId}";
                playerLabels[playerId] = label;
            }
            return label;
        }

        /// <summary>
        /// Reformats only when the value differs from the one cached for that column. Because the
        /// text starts null, the first call always formats. Any column other than healing or tanked
        /// uses the damage cache.
        /// </summary>
        private string GetValueText(PlayerStats stats, int column, long value)
        {
            switch (column)
            {
                case HealingColumn:
                    if (stats.healingText == null || stats.cachedHealing != value)
                    {
                        stats.healingText = FormatValue(value);
                        stats.cachedHealing = value;
                    }
                    return stats.healingText;

                case TankedColumn:
                    if (stats.tankedText == null || stats.cachedTanked != value)
                    {
                        stats.tankedText = FormatValue(value);
                        stats.cachedTanked = value;
                    }
                    return stats.tankedText;

                default:
                    if (stats.damageText == null || stats.cachedDamage != value)
                    {
                        stats.damageText = FormatValue(value);
                        stats.cachedDamage = value;
                    }
                    return stats.damageText;
            }
        }

        /// <summary>
        /// Values of at least 1,000,000 are scaled to millions and values of at least 1,000 to
        /// thousands, then shown with the compact format and the matching suffix. For example, 1500
        /// becomes 1.5 in that format plus the thousand suffix. Smaller values, including
        /// negatives, use the plain number format.
        /// </summary>
        private string FormatValue(long value)
        {
            if (value >= 1000000)
                return (value / 1000000f).ToString(StringTable.GetCompactFormat()) + StringTable.GetMillionSuffix();

            if (value >= 1000)
                return (value / 1000f).ToString(StringTable.GetCompactFormat()) + StringTable.GetThousandSuffix();

            return value.ToString(StringTable.GetNumberFormat());
        }

        /// <summary>
        /// Draws an L in each corner, flush with the panel edges: a horizontal bar of length by
        /// thickness and a vertical bar of thickness by length.
        /// </summary>
        private void DrawCorners(SpriteBatch spriteBatch, Rectangle area, int length, int thickness, Color color)
        {
            spriteBatch.Draw(pixel,
                new Rectangle(area.X, area.Y, length, thickness), color);
            spriteBatch.Draw(pixel,
                new Rectangle(area.X, area.Y, thickness, length), color);

            spriteBatch.Draw(pixel,
                new Rectangle(area.Right - length, area.Y, length, thickness), color);
            spriteBatch.Draw(pixel,
                new Rectangle(area.Right - thickness, area.Y, thickness, length), color);

            spriteBatch.Draw(pixel,
                new Rectangle(area.X, area.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel,
                new Rectangle(area.X, area.Bottom - length, thickness, length), color);

            spriteBatch.Draw(pixel,
                new Rectangle(area.Right - length, area.Bottom - thickness, length, thickness), color);
            spriteBatch.Draw(pixel,
                new Rectangle(area.Right - thickness, area.Bottom - length, thickness, length), color);
        }

        /// <summary>
        /// Repeats Draw's placement without refreshing totals, but counts at least 2 rows. With one
        /// player it returns height 238, while Draw's panel is 172.
        /// </summary>
        public Rectangle GetPanelBounds(Rectangle anchor)
        {
            int panelWidth = 200;
            int rows = Math.Max(2, Math.Min(players.Count, 4));
            int panelHeight = 26 + (20 + 22 * rows) * 3 + 20;

            int panelX = anchor.X - panelWidth - 15;
            int panelY = anchor.Y;

            panelX = Math.Max(10, panelX);
            panelY = Math.Max(10, panelY);

            return new Rectangle(panelX, panelY, panelWidth, panelHeight);
        }
    }

    /// <summary>
    /// One player's totals. The internal fields are written by CombatMeter: sortOrder by
    /// SortPlayers and the text and cached pairs by GetValueText.
    /// </summary>
    public class PlayerStats
    {
        private int id;
        private long damage;
        private long healing;
        private long tanked;

        internal int sortOrder;
        internal string damageText;
        /// <summary>
        /// Paired with damageText, which is reused while this still equals the value being
        /// displayed.
        /// </summary>
        internal long cachedDamage = long.MinValue;
        internal string healingText;
        internal long cachedHealing = long.MinValue;
        internal string tankedText;
        internal long cachedTanked = long.MinValue;

        [System.Runtime.CompilerServices.SpecialName]
        public int GetId()
        {
            return id;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetId(int value)
        {
            id = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetDamage()
        {
            return damage;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetDamage(long value)
        {
            damage = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetHealing()
        {
            return healing;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetHealing(long value)
        {
            healing = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetTanked()
        {
            return tanked;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTanked(long value)
        {
            tanked = value;
        }
    }
}
