/*
 * Draws a minimap panel that projects the tile grid onto an isometric diamond fitted inside a
 * rectangle. Terrain is drawn first, then markers for hazards, buildings, enemies, loot, the
 * player, the caster, enemy clusters and targets, then an outline of the camera's view.
 * UpdateLayout sizes and places the panel. It then has RecalculateProjection set tileWidth,
 * tileHeight and the origin that ToMinimap reads, and has RebuildTerrainCache render the floor and
 * wall cells into a render target. Draw reads that layout each frame and refreshes clusters on a
 * timer. IsInsidePanel, FindTargetAt and ToWorldPosition reuse or invert the same projection to
 * turn mouse points into cells and world positions.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using EvvaBex.Settings;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// Minimap overlay displayed in the top-right corner, drawn as an isometric diamond sized from the terrain map.
    /// </summary>
    internal class MinimapPanel
    {
        /// <summary>
        /// Source grid. Cells of its jxp array that equal 0 are drawn as floor, and any other value
        /// as wall. Width(), Height() and GetTileSize() turn world positions into tile coordinates
        /// for every marker.
        /// </summary>
        private TileMap map;
        private Texture2D pixel;
        private Vector2 position;
        private int panelWidth;
        private int mapHeight;
        private CombatMeter combatMeter;
        private Rectangle mapArea;
        private Rectangle borderArea;
        private Rectangle glowArea;
        /// <summary>
        /// Pixel width of one projected tile, set by RecalculateProjection and at least 1. It stays
        /// 0 until UpdateLayout runs.
        /// </summary>
        private float tileWidth;
        /// <summary>
        /// Always half of tileWidth, which gives the 2:1 isometric shape.
        /// </summary>
        private float tileHeight;
        /// <summary>
        /// Screen point where tile coordinate (0, 0) lands in ToMinimap. This is the top vertex of
        /// the diamond.
        /// </summary>
        private float originX;
        private float originY;
        /// <summary>
        /// Seconds between cluster refreshes, measured against the session's elapsed time in Draw.
        /// </summary>
        private const float ClusterRefreshInterval = 5f;
        /// <summary>
        /// Number of engaged enemies one bucket needs before RefreshClusters turns it into a
        /// cluster.
        /// </summary>
        private const int MinClusterSize = 5;
        /// <summary>
        /// Starts at 0, so the first Draw with a non-negative time refreshes clusters at once.
        /// </summary>
        private float nextClusterRefresh;
        private const string MapTitle = "MAP";
        private int panelHeight;
        /// <summary>
        /// Read by UpdateLayout to enlarge and center the panel, so UpdateLayout must run again
        /// after this changes. Draw, DrawBuildings and DrawTargets also read it to add the hint,
        /// the listener highlights and the mouse preview.
        /// </summary>
        public bool IsExpanded;
        /// <summary>
        /// Terrain cells drawn in map-area-local coordinates. Draw places this target at the map
        /// area's top-left corner.
        /// </summary>
        private RenderTarget2D terrainCache;
        private SpriteBatch cacheBatch;
        /// <summary>
        /// Cache key checked by RebuildTerrainCache. The grid is compared by reference, so edits
        /// made in place to the same array do not trigger a rebuild.
        /// </summary>
        private object cachedGrid;
        private int cachedWidth;
        private int cachedHeight;
        private float cachedTileWidth;
        private float cachedOffsetX;
        private float cachedOffsetY;
        /// <summary>
        /// Set only by FindTargetAt. DrawTargets reads it to draw the matching marker 1.35 times
        /// larger.
        /// </summary>
        private Point? hoveredCell;
        private Color backgroundColor = new Color(10, 16, 34);
        private Color borderColor = new Color(64, 132, 222);
        private Color accentColor = new Color(120, 205, 255);
        private Color titleGlowColor = new Color(90, 150, 220);
        private Color floorColor = new Color(35, 55, 35);
        private Color wallColor = new Color(25, 22, 35);
        private Color playerColor = Color.Gold;
        private Color buildingColor = new Color(100, 200, 255);
        private Color specialBuildingColor = new Color(100, 255, 150);
        private Color hazardColor = new Color(255, 80, 80);
        private Color unknownRarityColor = Color.Magenta;
        private Color autoBuildingColor = new Color(255, 80, 80);
        private Color autoSpecialBuildingColor = new Color(255, 150, 60);
        /// <summary>
        /// World-space centers found by the last RefreshClusters. They are kept and redrawn every
        /// frame until the next refresh.
        /// </summary>
        private readonly List<Vector2> clusters = new List<Vector2>();
        /// <summary>
        /// Scratch map from a 4 by 4 tile bucket to the count and position sum of the engaged
        /// enemies in it. It is cleared on every refresh.
        /// </summary>
        private readonly Dictionary<Point, (int Count, Vector2 Sum)> clusterBuckets = new Dictionary<Point, (int, Vector2)>();
        private readonly Color clusterColor = new Color(255, 60, 60);
        /// <summary>
        /// Vertical space above the map area that holds the title and the separator line.
        /// </summary>
        private int headerHeight = 28;
        private readonly Color activeEnemyColor = new Color(90, 255, 130);
        private readonly Color inactiveEnemyColor = new Color(255, 110, 90);
        /// <summary>
        /// The camera's visible rectangle projected onto the minimap, stored as top-left,
        /// top-right, bottom-right and bottom-left so consecutive entries form its edges.
        /// </summary>
        private readonly Vector2[] viewCorners = new Vector2[4];
        /// <summary>
        /// Cells that already got a marker this frame. Several buildings that share one destination
        /// cell produce a single marker.
        /// </summary>
        private readonly HashSet<Point> drawnTargets = new HashSet<Point>();

        /// <summary>
        /// The combat meter is created here without a font. SetFont or Draw loads one later.
        /// </summary>
        public MinimapPanel(TileMap tileMap, Texture2D pixelTexture)
        {
            map = tileMap;
            pixel = pixelTexture;
            combatMeter = new CombatMeter();
        }

        public void SetFont(SpriteFont spriteFont)
        {
            combatMeter?.Load(pixel, spriteFont);
        }

        /// <summary>
        /// Example: a 1920 by 1080 screen at scale 1 gives size 194, mapHeight 97 and panelHeight
        /// 137. The panel then sits at x = 1920 - 194 - 40 = 1686 and y = 20.
        /// </summary>
        public void UpdateLayout(int screenWidth, int screenHeight)
        {
            float scale = SettingsManager.Current.MinimapScale;
            int size = (int)(Math.Min(screenWidth, screenHeight) * 0.18f * scale);
            if (IsExpanded)
            {
                // When expanded, the size grows to the smaller of screen width minus 120 and twice
                // the height left after 220 pixels. At 1080p that is min(1800, 1720) = 1720,
                // unless the scaled size is already larger.
                size = Math.Max(size, Math.Min(screenWidth - 120, (screenHeight - 220) * 2));
            }

            panelWidth = size;
            // The map area is half as tall as it is wide, to match the diamond, and is never
            // shorter than 40 pixels.
            mapHeight = Math.Max(40, size / 2);
            panelHeight = mapHeight + headerHeight + 12;
            int margin = 20;
            int padding = 20;
            int bottomReserve = 80;
            // targetX equals maxX, so the clamp keeps the panel flush against the right margin
            // plus padding.
            int targetX = screenWidth - panelWidth - margin - padding;
            int minX = margin;
            int maxX = screenWidth - panelWidth - margin - padding;
            int x = MathHelper.Clamp(targetX, minX, maxX);
            int maxY = screenHeight - panelHeight - margin - bottomReserve;
            int minY = 10;
            // The panel is pinned 20 pixels from the top. maxY stops it from running into the
            // bottom reserve.
            int y = MathHelper.Clamp(20, minY, maxY);
            if (IsExpanded)
            {
                // Expanded mode ignores the corner placement and centers the panel. For the
                // 1720-wide example this gives x = 100, y = (1080 - 900) / 2 = 90.
                x = Math.Max(10, (screenWidth - panelWidth) / 2);
                y = Math.Max(10, (screenHeight - panelHeight) / 2);
            }

            position = new Vector2(x, y);
            // The map area starts below the header and spans the full panel width.
            mapArea = new Rectangle((int)position.X, (int)position.Y + headerHeight, panelWidth, mapHeight);
            int borderSize = 3;
            // A 3-pixel border around the panel, with a glow area extending another 6 pixels
            // beyond the border.
            borderArea = new Rectangle((int)position.X - borderSize, (int)position.Y - borderSize, panelWidth + (borderSize * 2), panelHeight + (borderSize * 2));
            glowArea = new Rectangle(borderArea.X - 6, borderArea.Y - 6, borderArea.Width + 12, borderArea.Height + 12);
            // The projection must be computed before the cache, because the cache draws with
            // tileWidth and the origin.
            RecalculateProjection();
            RebuildTerrainCache();
        }

        /// <summary>
        /// Renders every cell once into a panel-sized render target, so Draw can blit a single
        /// texture instead of drawing one quad per cell each frame.
        /// </summary>
        private void RebuildTerrainCache()
        {
            if (map?.jxp == null || GameSession.GetInstance() == null)
            {
                return;
            }

            GraphicsDevice graphicsDevice = GameSession.GetInstance().GraphicsDevice;
            if (graphicsDevice == null || panelWidth <= 0 || mapHeight <= 0) return;

            // The origin is stored relative to the map area. Moving the whole panel without
            // resizing it keeps the cache valid, because terrain is drawn in local coordinates.
            float offsetX = originX - mapArea.X;
            float offsetY = originY - mapArea.Y;
            // Every key value matches, so the existing texture still fits the current grid, size
            // and projection.
            if (terrainCache != null && !terrainCache.IsDisposed && cachedGrid == (object)map.jxp && cachedWidth == panelWidth && cachedHeight == mapHeight && cachedTileWidth == tileWidth && cachedOffsetX == offsetX && cachedOffsetY == offsetY)
            {
                return;
            }

            // The old target is disposed before it is replaced, so each rebuild holds only one
            // render target.
            terrainCache?.Dispose();
            terrainCache = new RenderTarget2D(graphicsDevice, panelWidth, mapHeight);
            cacheBatch ??= new SpriteBatch(graphicsDevice);
            // Cells are rounded up to whole pixels and are at least 2 pixels, so neighboring cells
            // touch or overlap.
            int cellWidth = Math.Max(2, (int)Math.Ceiling(tileWidth));
            int cellHeight = Math.Max(2, (int)Math.Ceiling(tileHeight));
            // Drawing is redirected into the cache. It is switched back to the back buffer with
            // SetRenderTarget(null) after End.
            graphicsDevice.SetRenderTarget(terrainCache);
            graphicsDevice.Clear(Color.Transparent);
            cacheBatch.Begin();
            for (int i = 0; i < map.Width(); i++)
            {
                for (int j = 0; j < map.Height(); j++)
                {
                    Vector2 vector = ToMinimap(i + 0.5f, j + 0.5f);
                    // Subtracting the map area's position turns screen coordinates from ToMinimap
                    // into coordinates inside the render target.
                    Rectangle destinationRectangle = new Rectangle((int)(vector.X - (cellWidth * 0.5f)) - mapArea.X, (int)(vector.Y - (cellHeight * 0.5f)) - mapArea.Y, cellWidth, cellHeight);
                    Color color = map.jxp[i, j] == 0 ? floorColor : wallColor;
                    cacheBatch.Draw(pixel, destinationRectangle, color);
                }
            }

            cacheBatch.End();
            graphicsDevice.SetRenderTarget(null);
            cachedGrid = map.jxp;
            cachedWidth = panelWidth;
            cachedHeight = mapHeight;
            cachedTileWidth = tileWidth;
            cachedOffsetX = offsetX;
            cachedOffsetY = offsetY;
        }

        /// <summary>
        /// Bounds of the panel itself, including the header but excluding the border and glow.
        /// </summary>
        public Rectangle Area => new Rectangle((int)position.X, (int)position.Y, panelWidth, panelHeight);
        public int PanelX => (int)position.X;
        public int PanelY => (int)position.Y;

        public int PanelWidth => panelWidth;
        public int PanelHeight => panelHeight;

        private void RecalculateProjection()
        {
            // The diamond spans Width() + Height() tiles along each axis. An empty or missing map
            // is treated as a span of 1 so the divisions stay finite.
            int span = (map?.Width() ?? 0) + (map?.Height() ?? 0);
            if (span <= 0) span = 1;
            // Leaves a 2-pixel inset on each side of the map area.
            float usableWidth = Math.Max(2f, panelWidth - 4f);
            float usableHeight = Math.Max(2f, mapHeight - 4f);
            // A diamond spanning Width() + Height() tiles is span * tileWidth / 2 wide and span *
            // tileHeight / 2 = span * tileWidth / 4 tall, hence the factors 2 and 4. Example: a 40
            // by 40 map in a 200 by 100 area gives widthFit 9.8 and heightFit 9.6, so tileWidth is
            // 9.6.
            float widthFit = usableWidth / span * 2f;
            float heightFit = usableHeight / span * 4f;
            tileWidth = Math.Max(1f, Math.Min(widthFit, heightFit));
            tileHeight = tileWidth * 0.5f;
            float diamondWidth = span * tileWidth * 0.5f;
            float diamondHeight = span * tileHeight * 0.5f;
            // The tile at (0, Height()) sits Height() * tileWidth / 2 left of the origin. Subtracting this
            // negative shift moves the origin right so that the whole diamond is centered in the
            // map area.
            float leftShift = -(map?.Height() ?? 0) * tileWidth * 0.5f;
            originX = mapArea.X + ((panelWidth - diamondWidth) * 0.5f) - leftShift;
            // The vertical placement centers the diamond's height in the map area. Tile (0, 0) is
            // its top vertex, because y grows with tileX + tileY.
            originY = mapArea.Y + ((mapHeight - diamondHeight) * 0.5f);
        }

        /// <summary>
        /// Projects continuous tile coordinates to the screen. Example: with tileWidth 10 and
        /// tileHeight 5, tile (3, 1) lands 10 pixels right of and 10 pixels below the origin.
        /// Raising tileX moves right and down, and raising tileY moves left and down.
        /// </summary>
        private Vector2 ToMinimap(float tileX, float tileY)
        {
            float x = originX + ((tileX - tileY) * tileWidth * 0.5f);
            float y = originY + ((tileX + tileY) * tileHeight * 0.5f);
            return new Vector2(x, y);
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 playerPosition)
        {
            if (map?.jxp == null)
            {
                return;
            }

            // Time falls back to 0 without a session, which freezes every pulse at its midpoint.
            float time = GameSession.GetInstance() != null ? (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds : 0f;
            // Pulse runs from 0 to 1 with a period of pi seconds. The glow alpha factor then
            // ranges from 0.12 to 0.20.
            float pulse = (float)((Math.Sin(time * 2f) * 0.5) + 0.5);
            float glow = 0.12f + (pulse * 0.08f);
            // Rectangle is a struct, so Inflate changes only this copy, not glowArea.
            Rectangle outerGlow = glowArea;
            outerGlow.Inflate(4, 4);
            spriteBatch.Draw(pixel, outerGlow, borderColor * (glow * 0.2f));
            spriteBatch.Draw(pixel, glowArea, borderColor * (glow * 0.4f));
            spriteBatch.Draw(pixel, borderArea, borderColor * 0.7f);
            Rectangle panel = new Rectangle((int)position.X, (int)position.Y, panelWidth, panelHeight);
            spriteBatch.Draw(pixel, panel, backgroundColor * 0.95f);
            Rectangle topStrip = new Rectangle(panel.X, panel.Y, panel.Width, 3);
            spriteBatch.Draw(pixel, topStrip, accentColor * 0.3f);
            // Eight short bars form L-shaped brackets at the four corners of the panel.
            int cornerLength = 10;
            int cornerThickness = 2;
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, cornerLength, cornerThickness), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, cornerThickness, cornerLength), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.Right - cornerLength, panel.Y, cornerLength, cornerThickness), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.Right - cornerThickness, panel.Y, cornerThickness, cornerLength), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Bottom - cornerThickness, cornerLength, cornerThickness), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Bottom - cornerLength, cornerThickness, cornerLength), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.Right - cornerLength, panel.Bottom - cornerThickness, cornerLength, cornerThickness), accentColor * 0.9f);
            spriteBatch.Draw(pixel, new Rectangle(panel.Right - cornerThickness, panel.Bottom - cornerLength, cornerThickness, cornerLength), accentColor * 0.9f);

            if (GameSession.GetInstance()?.Font != null)
            {
                SpriteFont font = GameSession.GetInstance().Font;
                string title = StringTable.abw();
                if (IsExpanded)
                {
                    int count = GameSession.GetInstance()?.GetListenerCount() ?? 0;
                    // With one or no listeners a fixed title is shown. Otherwise the count is
                    // placed between two strings from the table.
                    title = count <= 1 ? StringTable.abX()
                        : StringTable.abx() + count + StringTable.abY();
                }

                float scale = 0.8f;
                Vector2 measured = font.MeasureString(title);
                // The 0.8 scale is reduced only when the title would overflow the panel minus 16
                // pixels. Example: a 300-pixel title in a 200-pixel panel gets scale 184 / 300,
                // about 0.61.
                if (measured.X * scale > panel.Width - 16)
                {
                    scale = (panel.Width - 16) / measured.X;
                }

                Vector2 titleSize = measured * scale;
                Vector2 titlePosition = new Vector2(panel.X + ((panel.Width - titleSize.X) / 2f), panel.Y + 4);
                // The title is drawn three times: a black shadow offset by 1 pixel, a half-pixel
                // glow, then the accent-colored text on top.
                spriteBatch.DrawString(font, title, titlePosition + new Vector2(1f, 1f), Color.Black * 0.6f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, title, titlePosition + new Vector2(0.5f, 0.5f), titleGlowColor * 0.5f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, title, titlePosition, accentColor, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                // The separator line sits 2 pixels below the scaled title and is inset 10 pixels
                // on each side.
                int lineY = (int)(titlePosition.Y + titleSize.Y + 2f);
                int lineWidth = panelWidth - 20;
                Rectangle separator = new Rectangle(panel.X + 10, lineY, lineWidth, 1);
                spriteBatch.Draw(pixel, separator, accentColor * 0.3f);
            }

            Rectangle mapFrame = mapArea;
            // A 2-pixel frame is drawn around the map area, which is then filled black so terrain
            // and markers show on a dark background.
            mapFrame.Inflate(2, 2);
            spriteBatch.Draw(pixel, mapFrame, borderColor * 0.5f);
            spriteBatch.Draw(pixel, mapArea, Color.Black * 0.9f);
            if (terrainCache != null && !terrainCache.IsDisposed)
            {
                spriteBatch.Draw(terrainCache, new Vector2(mapArea.X, mapArea.Y), Color.White);
            }
            else
            {
                // Without a valid cache, the same cells are drawn straight to the screen each
                // frame, in screen rather than local coordinates.
                int cellWidth = Math.Max(2, (int)Math.Ceiling(tileWidth));
                int cellHeight = Math.Max(2, (int)Math.Ceiling(tileHeight));
                for (int i = 0; i < map.Width(); i++)
                {
                    for (int j = 0; j < map.Height(); j++)
                    {
                        Vector2 cell = ToMinimap(i + 0.5f, j + 0.5f);
                        Rectangle cellRect = new Rectangle((int)(cell.X - (cellWidth * 0.5f)), (int)(cell.Y - (cellHeight * 0.5f)), cellWidth, cellHeight);
                        Color color = map.jxp[i, j] == 0 ? floorColor : wallColor;
                        spriteBatch.Draw(pixel, cellRect, color);
                    }
                }
            }

            // Draw order sets layering. Hazards are lowest, then buildings, enemies, loot, player
            // and caster. Clusters, targets and the camera outline are drawn on top.
            DrawHazards(spriteBatch, tileWidth, tileHeight);
            DrawBuildings(spriteBatch, tileWidth, tileHeight);
            DrawEnemies(spriteBatch);
            DrawLoot(spriteBatch, tileWidth, tileHeight);
            DrawPlayer(spriteBatch, playerPosition, tileWidth, tileHeight);
            DrawCaster(spriteBatch, tileWidth);
            // Enemy clusters are shown only when the session reports no player agents.
            if (!(GameSession.GetInstance()?.HasPlayerAgents() ?? false))
            {
                if (time >= nextClusterRefresh)
                {
                    // The next refresh time is set before refreshing, so clusters update at most
                    // once every five seconds of session time.
                    nextClusterRefresh = time + ClusterRefreshInterval;
                    RefreshClusters();
                }

                DrawClusters(spriteBatch, time);
            }

            DrawTargets(spriteBatch, time);
            DrawCameraView(spriteBatch);
            if (IsExpanded)
            {
                if (GameSession.GetInstance()?.Font != null)
                {
                    SpriteFont hintFont = GameSession.GetInstance().Font;
                    float hintScale = 0.6f;
                    Vector2 hintSize = hintFont.MeasureString(StringTable.aby()) * hintScale;
                    // The expanded-mode hint is centered at the bottom of the panel, 4 pixels
                    // above the edge.
                    Vector2 hintPosition = new Vector2(panel.X + ((panel.Width - hintSize.X) / 2f), panel.Bottom - hintSize.Y - 4f);
                    spriteBatch.DrawString(hintFont, StringTable.aby(), hintPosition + new Vector2(1f, 1f), Color.Black * 0.7f, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
                    spriteBatch.DrawString(hintFont, StringTable.aby(), hintPosition, accentColor, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
                }
            }

            // The legend is three 4-pixel squares in the player, building and hazard colors,
            // spaced 3 pixels apart near the bottom-left corner.
            int legendY = panel.Bottom - 8;
            int legendX = panel.X + 6;
            int legendSize = 4;
            int legendGap = 3;
            spriteBatch.Draw(pixel, new Rectangle(legendX, legendY - legendSize, legendSize, legendSize), playerColor);
            spriteBatch.Draw(pixel, new Rectangle(legendX + legendSize + legendGap, legendY - legendSize, legendSize, legendSize), buildingColor);
            spriteBatch.Draw(pixel, new Rectangle(legendX + ((legendSize + legendGap) * 2), legendY - legendSize, legendSize, legendSize), hazardColor);
            // While the session reports an active transition, the combat meter is drawn over the
            // panel bounds. The font is loaded again each such frame.
            if (GameSession.GetInstance() != null && GameSession.GetInstance().IsTransitionActive() && combatMeter != null)
            {
                if (GameSession.GetInstance().Font != null)
                {
                    combatMeter.Load(pixel, GameSession.GetInstance().Font);
                }

                Rectangle meterArea = new Rectangle((int)position.X, (int)position.Y, panelWidth, panelHeight);
                combatMeter.Draw(spriteBatch, meterArea, GameSession.GetInstance().ScreenWidth, GameSession.GetInstance().ScreenHeight);
            }
        }

        /// <summary>
        /// Enemy positions are divided by the tile size to get tile coordinates. Unlike other
        /// markers, an enemy outside the map is skipped rather than clamped to the edge.
        /// </summary>
        private void DrawEnemies(SpriteBatch spriteBatch)
        {
            Dictionary<int, Enemy> enemies = GameSession.GetInstance()?.ActiveLevel?.GetEnemies();
            if (enemies == null || map == null) return;
            // Markers are 45 percent of a tile wide and at least 2 pixels.
            int size = Math.Max(2, (int)(tileWidth * 0.45f));
            foreach (Enemy enemy in enemies.Values)
            {
                if (enemy != null && enemy.IsAlive())
                {
                    float tileX = enemy.Position.X / map.GetTileSize();
                    float tileY = enemy.Position.Y / map.GetTileSize();
                    if (tileX < 0f || tileY < 0f || tileX > map.Width() || tileY > map.Height()) continue;
                    // An enemy with a negative Lane is drawn in the inactive color. Inactive
                    // enemies are shown only when the kam value of their cell is nonzero.
                    bool active = enemy.Lane >= 0;
                    if (!active && map.kam != null)
                    {
                        // The cell index is clamped because tileX can equal Width() exactly, which
                        // would index past the array.
                        int cellX = Math.Clamp((int)tileX, 0, map.Width() - 1);
                        int cellY = Math.Clamp((int)tileY, 0, map.Height() - 1);
                        if (map.kam[cellX, cellY] == 0) continue;
                    }

                    // No half-tile offset is added, because enemy positions are continuous rather
                    // than cell indices.
                    Vector2 vector = ToMinimap(tileX, tileY);
                    spriteBatch.Draw(pixel, new Rectangle((int)(vector.X - (size * 0.5f)), (int)(vector.Y - (size * 0.5f)), size, size), active ? activeEnemyColor : inactiveEnemyColor);
                }
            }
        }

        /// <summary>
        /// The camera's visible rectangle is in screen space. Each corner is taken back to the
        /// world through IsoGrid.ScreenToWorld, so on the minimap it becomes a general
        /// quadrilateral.
        /// </summary>
        private void DrawCameraView(SpriteBatch spriteBatch)
        {
            GameCamera camera = GameSession.GetInstance()?.Camera2;
            if (camera == null || map == null) return;
            Rectangle rectangle = camera.GetVisibleBounds();
            viewCorners[0] = ScreenToMinimap(rectangle.Left, rectangle.Top);
            viewCorners[1] = ScreenToMinimap(rectangle.Right, rectangle.Top);
            viewCorners[2] = ScreenToMinimap(rectangle.Right, rectangle.Bottom);
            viewCorners[3] = ScreenToMinimap(rectangle.Left, rectangle.Bottom);
            // The index (i + 1) % 4 joins the last corner back to the first, which closes the
            // outline.
            for (int i = 0; i < 4; i++)
                DrawLine(spriteBatch, viewCorners[i], viewCorners[(i + 1) % 4], 1.5f, Color.White * 0.9f);
        }

        private Vector2 ScreenToMinimap(float screenX, float screenY)
        {
            Vector2 world = IsoGrid.ScreenToWorld(screenX, screenY);
            // Clamping to the map edges folds any part of the view that lies off the map onto the
            // diamond's border.
            float tileX = MathHelper.Clamp(world.X / map.GetTileSize(), 0f, map.Width());
            float tileY = MathHelper.Clamp(world.Y / map.GetTileSize(), 0f, map.Height());
            return ToMinimap(tileX, tileY);
        }

        /// <summary>
        /// Draws a line by rotating and stretching the pixel texture. The origin (0, 0.5) keeps the
        /// line centered across its thickness and starting exactly at start.
        /// </summary>
        private void DrawLine(SpriteBatch spriteBatch, Vector2 start, Vector2 end, float thickness, Color color)
        {
            Vector2 delta = end - start;
            float length = delta.Length();
            // Segments shorter than half a pixel are skipped, which also covers corners that
            // coincide after clamping.
            if (length < 0.5f) return;
            float rotation = (float)Math.Atan2(delta.Y, delta.X);
            spriteBatch.Draw(pixel, start, null, color, rotation, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Groups engaged enemies into world-space squares 4 tiles on a side and keeps the average
        /// position of each square that holds at least five of them. Both collections are cleared
        /// first, so a missing level leaves no clusters.
        /// </summary>
        private void RefreshClusters()
        {
            clusters.Clear();
            clusterBuckets.Clear();
            Dictionary<int, Enemy> enemies = GameSession.GetInstance()?.ActiveLevel?.GetEnemies();
            if (enemies == null || map == null) return;
            float bucketSize = map.GetTileSize() * 4f;
            foreach (Enemy enemy in enemies.Values)
            {
                if (enemy != null && enemy.get_IsEngaged())
                {
                    Point key = new Point((int)(enemy.Position.X / bucketSize), (int)(enemy.Position.Y / bucketSize));
                    // A missing key yields the default (0, zero vector), so the first enemy in a
                    // bucket stores (1, its position).
                    clusterBuckets.TryGetValue(key, out var value);
                    clusterBuckets[key] = (value.Count + 1, value.Sum + enemy.Position);
                }
            }

            foreach (var bucket in clusterBuckets.Values)
            {
                if (bucket.Count >= MinClusterSize)
                {
                    // Example: six engaged enemies in one bucket become one cluster at their mean
                    // position. Four enemies in a bucket are dropped.
                    clusters.Add(bucket.Sum / bucket.Count);
                }
            }
        }

        private void DrawClusters(SpriteBatch spriteBatch, float time)
        {
            if (clusters.Count == 0) return;
            // Clusters pulse faster than the panel glow, with a period of pi / 2 seconds.
            float pulse = (float)((Math.Sin(time * 4f) * 0.5) + 0.5);
            // The X is at least 9 pixels or 3 tiles long and pulses between 0.85 and 1.2 times
            // that. With tileWidth 10, it peaks at 36 pixels long and about 7.9 pixels thick.
            float length = Math.Max(9f, tileWidth * 3f) * (0.85f + (0.35f * pulse));
            float thickness = Math.Max(2f, length * 0.22f);
            foreach (Vector2 cluster in clusters)
            {
                float tileX = MathHelper.Clamp(cluster.X / map.GetTileSize(), 0f, map.Width());
                float tileY = MathHelper.Clamp(cluster.Y / map.GetTileSize(), 0f, map.Height());
                Vector2 center = ToMinimap(tileX, tileY);
                // Each cluster is an X made of bars at plus and minus pi / 4. Translucent halo
                // bars, 1.6 times longer and 2.2 times thicker, are drawn first under the solid
                // pair.
                DrawRotatedBar(spriteBatch, center, length * 1.6f, thickness * 2.2f, 0.7853982f, clusterColor * (0.18f + (pulse * 0.12f)));
                DrawRotatedBar(spriteBatch, center, length * 1.6f, thickness * 2.2f, -0.7853982f, clusterColor * (0.18f + (pulse * 0.12f)));
                DrawRotatedBar(spriteBatch, center, length, thickness, 0.7853982f, clusterColor);
                DrawRotatedBar(spriteBatch, center, length, thickness, -0.7853982f, clusterColor);
            }
        }

        /// <summary>
        /// The origin (0.5, 0.5) centers the stretched texture on center before it is rotated.
        /// </summary>
        private void DrawRotatedBar(SpriteBatch spriteBatch, Vector2 center, float length, float thickness, float rotation, Color color)
        {
            spriteBatch.Draw(pixel, center, null, color, rotation, new Vector2(0.5f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        public Point? HoveredCell
        {
            get => hoveredCell;
            private set => hoveredCell = value;
        }

        /// <summary>
        /// Hit-tests the target markers that DrawTargets draws and returns the destination cell
        /// under point, or null. The result is also stored in HoveredCell, which is cleared first
        /// so a miss leaves no hover.
        /// </summary>
        public Point? FindTargetAt(Point point)
        {
            HoveredCell = null;
            GameSession session = GameSession.GetInstance();
            if (session?.BuildingsByCell == null || map == null) return null;
            Rectangle hitArea = mapArea;
            // The hit area is padded 48 pixels vertically, because target icons extend upward from
            // their marker and can stick out above the map area.
            hitArea.Inflate(8, 48);
            if (!hitArea.Contains(point)) return null;

            // -999 serves as the team when no LocalPlayer exists. Targets are only considered for
            // buildings whose Group matches the team.
            int team = session.LocalPlayer != null ? session.LocalPlayer.Level : -999;
            Texture2D icon = session.textures?.GetSprite06();
            foreach (Building building in session.BuildingsByCell.Values)
            {
                if (building.HasHealth() && building.Group == team && building.Destination.HasValue)
                {
                    Vector2 target = building.Destination.Value;
                    Vector2 marker = ToMinimap(MathHelper.Clamp(target.X / map.GetTileSize(), 0f, map.Width()), MathHelper.Clamp(target.Y / map.GetTileSize(), 0f, map.Height()));
                    Rectangle markerBounds;
                    // These bounds repeat DrawTargetMarker's icon or square size at scale 1,
                    // padded by 2 pixels. The enlarged hover size is not used for hit testing.
                    if (icon != null)
                    {
                        float iconHeight = Math.Max(16f, tileWidth * 5f);
                        float iconWidth = icon.Width * (iconHeight / icon.Height);
                        markerBounds = new Rectangle((int)(marker.X - (iconWidth * 0.5f)), (int)(marker.Y - iconHeight), (int)iconWidth, (int)iconHeight);
                    }
                    else
                    {
                        int size = Math.Max(5, (int)(tileWidth * 1.4f));
                        markerBounds = new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size);
                    }

                    markerBounds.Inflate(2, 2);
                    if (markerBounds.Contains(point))
                    {
                        // The first matching building in dictionary order wins. The returned cell
                        // comes from the unclamped destination.
                        HoveredCell = new Point((int)(target.X / map.GetTileSize()), (int)(target.Y / map.GetTileSize()));
                        return HoveredCell;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Marks the destination of each live building owned by the local team, once per cell. In
        /// expanded mode it also shows a faint preview at the mouse when the mouse is over the
        /// terrain diamond.
        /// </summary>
        private void DrawTargets(SpriteBatch spriteBatch, float time)
        {
            GameSession session = GameSession.GetInstance();
            if (session?.BuildingsByCell == null || map == null)
            {
                return;
            }

            int team = session.LocalPlayer != null ? session.LocalPlayer.Level : -999;
            drawnTargets.Clear();
            foreach (Building building in session.BuildingsByCell.Values)
            {
                if (building.HasHealth() && building.Group == team && building.Destination.HasValue)
                {
                    Vector2 target = building.Destination.Value;
                    Point cell = new Point((int)(target.X / map.GetTileSize()), (int)(target.Y / map.GetTileSize()));
                    if (drawnTargets.Add(cell))
                    {
                        Vector2 marker = ToMinimap(MathHelper.Clamp(target.X / map.GetTileSize(), 0f, map.Width()), MathHelper.Clamp(target.Y / map.GetTileSize(), 0f, map.Height()));
                        bool hovered = HoveredCell.HasValue && HoveredCell.Value == cell;
                        DrawTargetMarker(spriteBatch, marker, time, 1f, hovered ? 1.35f : 1f);
                    }
                }
            }

            if (IsExpanded)
            {
                Point mouse = ScaledMouse.GetScaledState().Position;
                if (IsInsidePanel(mouse))
                {
                    // The preview is drawn at 0.55 alpha at the mouse position from ScaledMouse.
                    DrawTargetMarker(spriteBatch, new Vector2(mouse.X, mouse.Y), time, 0.55f, 1f);
                }
            }
        }

        /// <summary>
        /// A gold square, pulsing in size and alpha, is drawn under either the icon or a fallback
        /// square. alpha dims everything, and scale enlarges the glow, the icon and the fallback.
        /// </summary>
        private void DrawTargetMarker(SpriteBatch spriteBatch, Vector2 marker, float time, float alpha, float scale = 1f)
        {
            float pulse = (float)((Math.Sin(time * 3f) * 0.5) + 0.5);
            int glowSize = Math.Max(3, (int)(tileWidth * (0.8f + (pulse * 0.4f)) * scale));
            Rectangle glowRect = new Rectangle((int)(marker.X - (glowSize / 2)), (int)(marker.Y - (glowSize / 2)), glowSize, glowSize);
            spriteBatch.Draw(pixel, glowRect, Color.Gold * ((0.5f + (0.3f * pulse)) * alpha));
            Texture2D icon = GameSession.GetInstance()?.textures?.GetSprite06();
            if (icon != null)
            {
                // The icon is at least 16 pixels or 5 tiles tall, keeps its aspect ratio, and is
                // drawn with its bottom center on the marker.
                float iconHeight = Math.Max(16f, tileWidth * 5f) * scale;
                float iconWidth = icon.Width * (iconHeight / icon.Height);
                spriteBatch.Draw(icon, new Rectangle((int)(marker.X - (iconWidth * 0.5f)), (int)(marker.Y - iconHeight), (int)iconWidth, (int)iconHeight), Color.White * alpha);
                return;
            }

            int size = Math.Max(5, (int)(tileWidth * 1.4f * scale));
            spriteBatch.Draw(pixel, new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size), Color.Goldenrod * alpha);
        }

        /// <summary>
        /// Draws the session's caster as a pulsing cyan square. It does nothing when there is no
        /// caster or it is dead. tileSize is the tileWidth passed in by Draw.
        /// </summary>
        private void DrawCaster(SpriteBatch spriteBatch, float tileSize)
        {
            Caster caster = GameSession.GetInstance()?.player;
            if (caster == null || caster.IsDead2())
            {
                return;
            }

            float tileX = MathHelper.Clamp(caster.Position.X / map.GetTileSize(), 0f, map.Width());
            float tileY = MathHelper.Clamp(caster.Position.Y / map.GetTileSize(), 0f, map.Height());
            Vector2 marker = ToMinimap(tileX, tileY);
            float pulse = (float)((Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 5f) * 0.5) + 0.5);
            Color color = new Color(90, 220, 255);
            int size = Math.Max(5, (int)(tileSize * 1.3f));
            // The glow is 1.5 times the marker size plus up to 3 pixels, pulsing with a period of
            // about 1.26 seconds.
            int glowSize = (int)((size * 1.5f) + (pulse * 3f));
            spriteBatch.Draw(pixel, new Rectangle((int)(marker.X - (glowSize / 2)), (int)(marker.Y - (glowSize / 2)), glowSize, glowSize), color * (0.3f + (pulse * 0.2f)));
            spriteBatch.Draw(pixel, new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size), color);
        }

        /// <summary>
        /// playerPosition is a world position supplied by the caller, clamped onto the map. The
        /// marker is drawn in four layers: a pulsing glow, a 2-pixel half-alpha halo, the solid
        /// square and a lighter inner square.
        /// </summary>
        private void DrawPlayer(SpriteBatch spriteBatch, Vector2 playerPosition, float tileSize, float tileDepth)
        {
            float tileX = playerPosition.X / map.GetTileSize();
            float tileY = playerPosition.Y / map.GetTileSize();
            tileX = MathHelper.Clamp(tileX, 0f, map.Width());
            tileY = MathHelper.Clamp(tileY, 0f, map.Height());
            Vector2 marker = ToMinimap(tileX, tileY);
            float pulse = (float)((Math.Sin((GameSession.GetInstance() != null ? (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds : 0f) * 4f) * 0.5) + 0.5);
            int size = Math.Max(5, (int)(tileSize * 1.3f));
            Rectangle rectangle = new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size);
            int glowSize = (int)((size * 1.5f) + (pulse * 3f));
            spriteBatch.Draw(pixel, new Rectangle((int)(marker.X - (glowSize / 2)), (int)(marker.Y - (glowSize / 2)), glowSize, glowSize), playerColor * (0.3f + (pulse * 0.2f)));
            spriteBatch.Draw(pixel, new Rectangle(rectangle.X - 2, rectangle.Y - 2, rectangle.Width + 4, rectangle.Height + 4), playerColor * 0.5f);
            spriteBatch.Draw(pixel, rectangle, playerColor);
            Rectangle inner = rectangle;
            inner.Inflate(-1, -1);
            spriteBatch.Draw(pixel, inner, Color.White * 0.6f);
        }

        /// <summary>
        /// Draws each building that HasHealth() accepts as a square 90 percent of a tile wide and
        /// at least 3 pixels. In expanded mode, buildings that the session reports as listeners get
        /// a pulsing gold highlight underneath.
        /// </summary>
        private void DrawBuildings(SpriteBatch spriteBatch, float tileSize, float tileDepth)
        {
            if (GameSession.GetInstance()?.BuildingsByCell == null)
            {
                return;
            }

            foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (building.HasHealth())
                {
                    // Buildings are placed at the center of the tile given by Position, offset by half
                    // a tile.
                    float tileX = (building.Position.X / map.GetTileSize()) + 0.5f;
                    float tileY = (building.Position.Y / map.GetTileSize()) + 0.5f;
                    Vector2 vector = ToMinimap(tileX, tileY);
                    int size = Math.Max(3, (int)(tileSize * 0.9f));
                    Rectangle rectangle = new Rectangle((int)(vector.X - (size / 2)), (int)(vector.Y - (size / 2)), size, size);
                    if (IsExpanded && GameSession.GetInstance() != null && GameSession.GetInstance().IsListener(building))
                    {
                        float highlight = (float)((Math.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 4f) * 0.5) + 0.5);
                        Rectangle highlightRect = rectangle;
                        highlightRect.Inflate(2 + (int)(highlight * 2f), 2 + (int)(highlight * 2f));
                        spriteBatch.Draw(pixel, highlightRect, Color.Gold * (0.45f + (highlight * 0.25f)));
                    }

                    bool isAuto = AutoBuilder.IsAutoTeam(building.Group);
                    bool isSpecial = building.Kind == StringTable.fH();
                    // Special buildings are those whose Kind matches fH(). The color is chosen
                    // first by that test and then by whether AutoBuilder.IsAutoTeam accepts the owner Group.
                    Color color = isSpecial ? isAuto ? autoSpecialBuildingColor : specialBuildingColor : isAuto ? autoBuildingColor : buildingColor;
                    if (isSpecial)
                    {
                        float pulse = (float)((Math.Sin((GameSession.GetInstance() != null ? (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds : 0f) * 3f) * 0.5) + 0.5);
                        Rectangle glowRect = rectangle;
                        glowRect.Inflate(2 + (int)(pulse * 2f), 2 + (int)(pulse * 2f));
                        spriteBatch.Draw(pixel, glowRect, color * (0.3f + (pulse * 0.2f)));
                    }

                    spriteBatch.Draw(pixel, rectangle, color * 0.9f);
                }
            }
        }

        private void DrawHazards(SpriteBatch spriteBatch, float tileSize, float tileDepth)
        {
            if (map?.DecorBounds == null)
            {
                return;
            }

            // One pulse value is shared by all hazards this frame, with a period of about 2.5
            // seconds.
            float pulse = (float)((Math.Sin((GameSession.GetInstance() != null ? (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds : 0f) * 2.5) * 0.5) + 0.5);
            // Only the keys of DecorBounds are used. Each is a tile cell, and its marker is
            // centered on the cell by the 0.5 offsets.
            foreach (KeyValuePair<Point, Rectangle> keyValuePair in map.DecorBounds)
            {
                Vector2 marker = ToMinimap(keyValuePair.Key.X + 0.5f, keyValuePair.Key.Y + 0.5f);
                int size = Math.Max(4, (int)(tileSize * 1.1f));
                Rectangle rectangle = new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size);
                Rectangle glowRect = rectangle;
                glowRect.Inflate(1 + (int)pulse, 1 + (int)pulse);
                spriteBatch.Draw(pixel, glowRect, hazardColor * (0.2f + (pulse * 0.15f)));
                spriteBatch.Draw(pixel, rectangle, hazardColor * 0.8f);
            }
        }

        /// <summary>
        /// Draws each unexpired loot beacon in a color chosen by item rarity. A rarity without a
        /// case falls back to unknownRarityColor.
        /// </summary>
        private void DrawLoot(SpriteBatch spriteBatch, float tileSize, float tileDepth)
        {
            if (GameSession.GetInstance()?.Rewards == null)
            {
                return;
            }

            foreach (LootBeacon loot in GameSession.GetInstance().Rewards)
            {
                if (!loot.IsExpired)
                {
                    float tileX = loot.Position.X / map.GetTileSize();
                    float tileY = loot.Position.Y / map.GetTileSize();
                    tileX = MathHelper.Clamp(tileX, 0f, map.Width());
                    tileY = MathHelper.Clamp(tileY, 0f, map.Height());
                    Vector2 marker = ToMinimap(tileX, tileY);
                    Color color;
                    switch (loot.Item.Rarity)
                    {
                        case rarity.COMMON:
                            color = Color.White;
                            break;
                        case rarity.RARE:
                            color = Color.DeepSkyBlue;
                            break;
                        case rarity.MYTHIC:
                            color = Color.MediumPurple;
                            break;
                        case rarity.LEGENDARY:
                            color = Color.Orange;
                            break;
                        case rarity.GODLY:
                            color = Color.Crimson;
                            break;
                        case rarity.CURSED:
                            color = Color.DarkOrchid;
                            break;
                        default:
                            color = unknownRarityColor;
                            break;
                    }

                    int size = Math.Max(4, (int)(tileSize * 1.2f));
                    Rectangle rectangle = new Rectangle((int)(marker.X - (size / 2)), (int)(marker.Y - (size / 2)), size, size);
                    // This pulse swings from 0.2 to 1.0, so loot fades almost out and back. It
                    // scales three nested squares: a 3-pixel outer glow, a 1-pixel inner glow and
                    // the core.
                    float pulse = 0.6f + (0.4f * (float)Math.Sin(GameSession.GetInstance().GetElapsedTime().TotalSeconds * 4.0));
                    spriteBatch.Draw(pixel, new Rectangle(rectangle.X - 3, rectangle.Y - 3, rectangle.Width + 6, rectangle.Height + 6), color * (0.2f * pulse));
                    spriteBatch.Draw(pixel, new Rectangle(rectangle.X - 1, rectangle.Y - 1, rectangle.Width + 2, rectangle.Height + 2), color * (0.4f * pulse));
                    spriteBatch.Draw(pixel, rectangle, color * pulse);
                }
            }
        }

        public bool IsInsidePanel(Point point)
        {
            // While HasActiveLayout() is true, nothing counts as inside the panel, so hover previews and click
            // conversion are disabled.
            if (GameSession.GetInstance()?.HasActiveLayout() ?? false)
            {
                return false;
            }

            if (!mapArea.Contains(point))
            {
                return false;
            }

            // Before UpdateLayout has run, the size is zero and no point counts as inside.
            float halfWidth = panelWidth * 0.5f;
            float halfHeight = mapHeight * 0.5f;
            if (halfWidth <= 0f || halfHeight <= 0f)
            {
                return false;
            }

            // Inverts the projection, as ToWorldPosition does, and accepts only points whose tile
            // coordinates fall on the drawn terrain diamond, not the rectangle's corners.
            float dx = (point.X - originX) / tileWidth;
            float dy = (point.Y - originY) / tileHeight;
            // ToMinimap gives dx = (tileX - tileY) / 2 and dy = (tileX + tileY) / 2, so their sum
            // and difference recover the tile coordinates. Example: tileWidth 10 and a point 10
            // pixels right and 10 pixels below the origin gives dx 1, dy 2, so tile (3, 1).
            float tileX = dy + dx;
            float tileY = dy - dx;
            return tileX >= 0f && tileY >= 0f && tileX <= (map?.Width() ?? 0) && tileY <= (map?.Height() ?? 0);
        }

        /// <summary>
        /// Turns a panel point into a world position, or null when the point is off the diamond or
        /// before the projection exists.
        /// </summary>
        public Vector2? ToWorldPosition(Point point)
        {
            if (!IsInsidePanel(point))
            {
                return null;
            }

            if (tileWidth <= 0f || tileHeight <= 0f)
            {
                return null;
            }

            float offsetX = point.X - originX;
            float offsetY = point.Y - originY;
            float scaledX = offsetX / tileWidth;
            float scaledY = offsetY / tileHeight;
            float tileX = scaledY + scaledX;
            float tileY = scaledY - scaledX;
            // Clamping to Width() - 1 and Height() - 1 keeps the result inside the last tile.
            // Fractions are kept, not floored.
            tileX = MathHelper.Clamp(tileX, 0f, map.Width() - 1);
            tileY = MathHelper.Clamp(tileY, 0f, map.Height() - 1);
            // A half tile is added to each axis. Example: tile size 64 and tileX 3 give world x
            // 224, and tileX 3.4 gives 249.6.
            return new Vector2((tileX * map.GetTileSize()) + (map.GetTileSize() / 2f), (tileY * map.GetTileSize()) + (map.GetTileSize() / 2f));
        }
    }
}
