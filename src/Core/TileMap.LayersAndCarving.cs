/*
 * Draws the tile map's layers and edits its occupancy grid, where 0 marks an open cell and 1 a
 * wall. BuildRoomRects and BuildEdgeFlags precompute per-wall rectangles and edge flags, and
 * DrawMap reads the edge flags to choose wall textures. DrawFoliage scatters three hashed sprites
 * on each qualifying open tile into a shared static buffer, then draws every shadow before any
 * body. The carving helpers clamp a rectangle, ellipse or circle to the grid and set cells to 0 or
 * 1. The ellipse and blob helpers also stay inside a fixed window around cell (45, 81). The
 * reservation helpers share the blockedTiles set, which IsFreeTile consults.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using EvvaBex.MapEditor;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public partial class TileMap
    {
        /// <summary>
        /// Returns the smallest diagonal index (x + y) / tileSize among the local player and every
        /// living building, or PositiveInfinity when there is no session, tileSize is not positive,
        /// or nothing contributes.
        /// </summary>
        private float ComputeNearestBound()
        {
            GameSession session = GameSession.GetInstance();
            if (session == null || tileSize <= 0)
                return float.PositiveInfinity;

            float nearest = float.PositiveInfinity;

            if (session.LocalPlayer != null)
            {
                // The player's term is one diagonal lower than a building's; for example, a player
                // at (320, 160) with tileSize 32 gives 480 / 32 - 1 = 14.
                float bound = (session.LocalPlayer.Position.X + session.LocalPlayer.Position.Y) / tileSize - 1f;
                if (bound < nearest)
                    nearest = bound;
            }

            if (session.BuildingsByCell != null)
            {
                foreach (Building building in session.BuildingsByCell.Values)
                {
                    // Null buildings and buildings without health are skipped and cannot lower the
                    // bound.
                    if (building != null && building.HasHealth())
                    {
                        float bound = (building.Position.X + building.Position.Y) / tileSize;
                        if (bound < nearest)
                            nearest = bound;
                    }
                }
            }

            return nearest;
        }

        /// <summary>
        /// Same diagonal as ComputeUpperBound but shifted by +0.5 instead of -1, so it lies 1.5
        /// diagonals higher; the player at (320, 160) with tileSize 32 gives 15.5.
        /// </summary>
        private float ComputeLowerBound()
        {
            Effects2.Hero player = GameSession.GetInstance()?.LocalPlayer;
            if (player == null || tileSize <= 0)
                return float.PositiveInfinity;

            return (player.Position.X + player.Position.Y) / tileSize + 0.5f;
        }

        /// <summary>
        /// Gives the player's diagonal minus one; for example, a player at (320, 160) with tileSize
        /// 32 gives 14, the same value as the player's term in ComputeNearestBound.
        /// </summary>
        private float ComputeUpperBound()
        {
            Effects2.Hero player = GameSession.GetInstance()?.LocalPlayer;
            if (player == null || tileSize <= 0)
                return float.PositiveInfinity;

            return (player.Position.X + player.Position.Y) / tileSize - 1f;
        }

        public float GetUpperBound() => ComputeUpperBound();

        /// <summary>
        /// Draws only for a built isometric map with no effect layer.
        /// </summary>
        public void DrawBoundary(SpriteBatch batch, GameCamera camera)
        {
            if (!IsBuilt) return;
            if (!IsoGrid.IsometricEnabled) return;
            if (effectLayer != null) return;

            // Both bounds contain the same player term, so lower never exceeds upper while a
            // player exists. The range is non-empty only when a living building sits on a smaller
            // diagonal than the player's term. Without a player, upper is infinite and drawing
            // stops.
            float lower = ComputeNearestBound();
            float upper = ComputeUpperBound();
            if (float.IsPositiveInfinity(lower) || float.IsPositiveInfinity(upper)) return;

            if (lower >= upper) return;

            DrawBoundaryRange(batch, lower, upper);
        }

        public void DrawBoundaryRange(SpriteBatch batch, float lower, float upper)
        {
        }

        public void DrawLegacyLayer(SpriteBatch batch, GameCamera camera)
        {
        }

        /// <summary>
        /// 绘制地图覆盖物层
        /// </summary>
        public void DrawRoomTextures(SpriteBatch batch, GameCamera camera, Texture2D texture)
        {
            // With the isometric view on, each DecorBounds rectangle gets a fixed-size sprite
            // centred on its projected centre. Otherwise the texture is fitted to the rectangle
            // through DrawTileInRect.
            if (DecorBounds == null || IsoGrid.ExternalProjectorEnabled)
                return;

            foreach (var kvp in DecorBounds)
            {
                if (IsoGrid.IsometricEnabled)
                {
                    // OBJ图片固定大小296x216，以覆盖物中心为锚点绘制
                    Rectangle bounds = kvp.Value;
                    // For bounds (64, 32, 32, 32) the centre is (80, 48), which is then projected
                    // to screen space before the half-size offset is subtracted.
                    Vector2 center = new Vector2(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.5f);
                    Vector2 screen = IsoGrid.WorldToScreen(center.X, center.Y);
                    int spriteW = 296;
                    int spriteH = 216;
                    // The int casts truncate, so the target can shift by up to one pixel from the
                    // exact centre.
                    Rectangle target = new Rectangle((int)(screen.X - spriteW * 0.5f), (int)(screen.Y - spriteH * 0.5f), spriteW, spriteH);
                    batch.Draw(texture, target, Color.White);
                    continue;
                }

                IsoGrid.DrawTileInRect(batch, texture, kvp.Value, Color.White);
            }
        }

        public void BuildRoomRects()
        {
            // Cleared on every call, so the result reflects only the grid's current walls; a null
            // grid leaves it empty.
            TileBounds.Clear();
            if (grid == null) return;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (grid[i, j] == 1)
                    {
                        // Keys are grid cells and values are world pixel rectangles; cell (3, 2)
                        // with tileSize 32 maps to (96, 64, 32, 32).
                        TileBounds[new Point(i, j)] = new Rectangle(i * tileSize, j * tileSize, tileSize, tileSize);
                    }
                }
            }
        }

        public void BuildEdgeFlags()
        {
            // Only wall cells get an entry; expects grid to be allocated at width by height.
            EdgeTiles.Clear();
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (grid[i, j] == 1)
                    {
                        bool isEdge = false;
                        int[,] offsets = new int[,] {
                            { -1, 0 },
                            { 1, 0 },
                            { 0, -1 },
                            { 0, 1 }
                        };
                        for (int d = 0; d < 4; d++)
                        {
                            int nx = i + offsets[d, 0];
                            int ny = j + offsets[d, 1];
                            // Neighbours outside the grid do not count, so a wall on the map
                            // border whose in-grid neighbours are all walls stays a non-edge.
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height && grid[nx, ny] != 1)
                            {
                                isEdge = true;
                                break;
                            }
                        }
                        EdgeTiles[new Point(i, j)] = isEdge;
                    }
                }
            }
        }

        public void DrawMap(SpriteBatch batch)
        {
            // With an effect layer, tile drawing is delegated to it and only the DecorBounds
            // overlays follow. Otherwise each cell is drawn from the grid, then the visible
            // decorations2 entries, and the DecorBounds overlays last in both branches.
            if (!IsBuilt || grid == null) return;

            if (effectLayer != null)
            {
                effectLayer.DrawMap(batch, tileSize);

                foreach (var kvp in DecorBounds)
                {
                    batch.Draw(GameSession.GetInstance().textures.GetTexture052(), kvp.Value, Color.White);
                }
                return;
            }

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    Point point = new Point(i, j);
                    Rectangle destinationRectangle = new Rectangle(i * tileSize, j * tileSize, tileSize, tileSize);
                    if (grid[i, j] == 0)
                    {
                        batch.Draw(GameSession.GetInstance().textures.GetSprite26(), destinationRectangle, Color.White);
                        if (Props.TryGetValue(point, out Texture2D prop))
                        {
                            float scale = 1.5f;
                            float scaledWidth = prop.Width * scale;
                            float scaledHeight = prop.Height * scale;
                            // Centres the 1.5x prop in its tile; a 16x16 prop becomes 24x24,
                            // offset (32 - 24) / 2 = 4 pixels in a 32-pixel tile, and a prop
                            // larger than the tile gets a negative offset and spills evenly.
                            Vector2 position = new Vector2((float)i * tileSize + ((float)tileSize - scaledWidth) / 2f, (float)j * tileSize + ((float)tileSize - scaledHeight) / 2f);
                            batch.Draw(prop, position, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                        }
                    }
                    else if (grid[i, j] == 1)
                    {
                        // Walls missing from EdgeTiles, as when BuildEdgeFlags has not run since
                        // the grid changed, are drawn with the inner texture03.
                        Texture2D wallTexture = (EdgeTiles.ContainsKey(point) && EdgeTiles[point]) ? textures.GetTexture27() : textures.GetTexture03();
                        batch.Draw(wallTexture, destinationRectangle, Color.White);
                        if (decorations.TryGetValue(point, out Texture2D overlay))
                        {
                            batch.Draw(overlay, destinationRectangle, Color.White);
                        }
                    }
                }
            }

            if (IsVisible() && decorations2.Count > 0)
            {
                foreach (MapDecoration decoration in decorations2)
                {
                    // Decorations whose key resolves to no texture are skipped without drawing
                    // anything.
                    Texture2D texture = ResolveTexture(decoration.TextureKey);
                    if (texture != null)
                    {
                        Rectangle destinationRectangle = new Rectangle(decoration.TileX * tileSize, decoration.TileY * tileSize, tileSize, tileSize);
                        batch.Draw(texture, destinationRectangle, Color.White);
                    }
                }
            }

            foreach (var kvp in DecorBounds)
            {
                batch.Draw(GameSession.GetInstance().textures.GetTexture052(), kvp.Value, Color.White);
            }
        }

        /// <summary>
        /// Editing with a current biome takes that biome's kind and tint first; otherwise ambient
        /// mode asks TileRenderer for Biome's style; otherwise Default with white.
        /// </summary>
        private (Kind, Color) GetAmbientStyle()
        {
            if (IsEditing() && BiomeData.CurrentBiome != null)
                return (BiomeData.CurrentBiome.TerrainKind, BiomeData.CurrentBiome.TerrainTint);

            if (IsAmbient())
                return TileRenderer.BiomeStyle(Biome);

            return (Kind.Default, Color.White);
        }

        internal static readonly bool GlowEnabled = false;

        /// <summary>
        /// The minX..maxX and minY..maxY range is inclusive and indexes grid and Cells directly, so
        /// callers must pass bounds that lie inside the map.
        /// </summary>
        internal void DrawFoliage(SpriteBatch batch, int minX, int maxX, int minY, int maxY, Rectangle viewBounds, HashSet<Point> excluded)
        {
            if (!TileRenderer.IsReady || !IsoGrid.IsometricEnabled || TileRenderer.Atlas == null)
                return;

            if (IsMarked() || IsLocked())
                return;

            var configResult = GetAmbientStyle();
            Kind kind = configResult.Item1;
            Color tint = configResult.Item2;
            // Sprites for a kind occupy the table range from layerBase up to but not including
            // layerBase + layerCount; an empty range draws nothing.
            int layerBase = SpriteTables.SpriteOffsets[(int)kind];
            int layerCount = SpriteTables.SpriteLengths[(int)kind];
            if (layerCount == 0) return;

            // The decoration tile set is cached and rebuilt only when the count of decorations2
            // differs from the cached count.
            if (IsVisible() && decorations2.Count != cachedDecorationCount)
            {
                decorationTiles = new HashSet<Point>();
                foreach (var d in decorations2) decorationTiles.Add(new Point(d.TileX, d.TileY));
                cachedDecorationCount = decorations2.Count;
            }
            HashSet<Point> decoratedTiles = IsVisible() ? decorationTiles : null;

            var buildings = GameSession.GetInstance().BuildingsByCell;
            const float AREA_RADIUS = 212f;
            const float UPPER_OFFSET = 120f;

            foliageSprites.Clear();

            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    // A tile qualifies only when open, with a non-default Cells value, and visible
                    // within viewBounds.
                    if (grid[x, y] == 0 && Cells[x, y] != default && IsoGrid.IsTileVisible(x, y, viewBounds))
                    {
                        Point point = new Point(x, y);
                        // Tiles that are excluded, occupied, or hold a building, a DecorBounds
                        // entry or a decoration get no foliage.
                        if ((excluded != null && excluded.Contains(point)) || IsOccupied(point) || buildings.ContainsKey(point) || DecorBounds.ContainsKey(point) || (decoratedTiles != null && decoratedTiles.Contains(point)))
                            continue;

                        Vector2 origin = IsoGrid.WorldToScreen(x, y);
                        // The seed depends only on the coordinates and noiseSeed2, so a tile
                        // yields the same layout every frame; each HashSeed call advances the
                        // chain for the next value.
                        uint seed = TileRenderer.HashCoords(x, y, noiseSeed2);
                        int newStart = foliageSprites.Count;

                        // ---- 每个tile三件随机装饰 ----
                        for (int layer = 0; layer < 3; layer++)
                        {
                            seed = TileRenderer.HashSeed(seed);
                            // If ToUnitFloat yields values in 0..1, each offset lands between 0.16
                            // and 0.84.
                            float offsetA = 0.16f + 0.68f * TileRenderer.ToUnitFloat(seed);
                            seed = TileRenderer.HashSeed(seed);
                            float offsetB = 0.16f + 0.68f * TileRenderer.ToUnitFloat(seed);

                            seed = TileRenderer.HashSeed(seed);
                            // The modulo keeps the index inside the kind's table range.
                            int spriteIndex = layerBase + (int)(seed % (uint)layerCount);

                            // The two offsets map onto the isometric diamond. With a = 0.84 and b
                            // = 0.16 the shift is (0.68 * 212, 0) = (144.16, 0), and with a = b =
                            // 0.5 the sprite sits on the tile origin. Y can move at most 0.68 *
                            // 120 = 81.6 either way.
                            var decoData = (origin + new Vector2((offsetA - offsetB) * AREA_RADIUS, (offsetA + offsetB - 1f) * UPPER_OFFSET), spriteIndex);

                            // 插入排序：按draw depth从浅到深排列
                            int insertIdx = foliageSprites.Count;
                            foliageSprites.Add(decoData);
                            // The insertion sort stops at newStart, so sprites are ordered by
                            // screen Y only within one tile; across tiles the order follows the
                            // x-then-y loop.
                            while (insertIdx > newStart && foliageSprites[insertIdx - 1].Item1.Y > decoData.Item1.Y)
                            {
                                foliageSprites[insertIdx] = foliageSprites[insertIdx - 1];
                                insertIdx--;
                            }
                            foliageSprites[insertIdx] = decoData;
                        }
                    }
                }
            }

            // ---- 第一遍: 绘制所有装饰阴影 ----
            for (int i = 0; i < foliageSprites.Count; i++)
                TileRenderer.DrawSprite(batch, foliageSprites[i].Item2, foliageSprites[i].Item1, Color.White, true);

            // ---- 第二遍: 绘制所有装饰物本体 ----
            for (int i = 0; i < foliageSprites.Count; i++)
                TileRenderer.DrawSprite(batch, foliageSprites[i].Item2, foliageSprites[i].Item1, tint, false);
        }

        private struct SortEntry
        {
            public float Order;
            public Point Position;
            public byte Layer;
            public Texture2D Texture;
            public float Scale;
            public bool Flipped;
            public Color Tint;
        }

        /// <summary>随机散布排序用复用缓冲区（避免每帧 new List）</summary>
        private static readonly List<(Vector2, int)> foliageSprites = new List<(Vector2, int)>(4096);

        private struct ScanContext
        {
            public Rectangle Bounds;
            public TileMap Owner;
        }

        private struct FloodState
        {
            public bool[,] Visited;
            public Queue<Point> Queue;
        }

        private struct GenerationContext
        {
            public TileMap Owner;
            public Random Random;
        }

        private struct FrontierState
        {
            public HashSet<Point> Visited;
            public Queue<Point> Frontier;
        }

        private struct BlockerState
        {
            public bool Blocked;
            public HashSet<Point> Reserved;
        }

        private struct VisitedState
        {
            public HashSet<Point> Visited;
        }

        /// <summary>
        /// Sorts by Order, breaking ties by Position.X and then by Layer, so equal keys keep no
        /// guaranteed relative order under List.Sort.
        /// </summary>
        private static readonly Comparison<SortEntry> drawOrder = (left, right) =>
        {
            if (left.Order == right.Order)
            {
                if (left.Position.X == right.Position.X)
                    return left.Layer.CompareTo(right.Layer);
                return left.Position.X.CompareTo(right.Position.X);
            }
            return left.Order.CompareTo(right.Order);
        };

        /// <summary>
        /// The first four entries are the orthogonal neighbours and the last four the diagonals, so
        /// looping over the first four gives 4-connectivity.
        /// </summary>
        private static readonly int[,] NeighborOffsets8 = new int[,]
        {
            { -1, 0 },
            { 1, 0 },
            { 0, -1 },
            { 0, 1 },
            { -1, -1 },
            { 1, -1 },
            { -1, 1 },
            { 1, 1 }
        };

        /// <summary>
        /// Tiles outside context.Bounds pass without a grid check; visible tiles must be inside the
        /// grid and marked Placeable.
        /// </summary>
        private bool CanPlaceAt(Point point, ref ScanContext context)
        {
            if (!IsoGrid.IsTileVisible(point.X, point.Y, context.Bounds))
                return true;
            return point.X >= 0 && point.X < width && point.Y >= 0 && point.Y < height && Cells[point.X, point.Y] == TileKind.Placeable;
        }

        /// <summary>
        /// Out-of-range coordinates count as not open, so callers may probe past the edges.
        /// </summary>
        private bool IsOpen(int x, int y)
        {
            return x >= 0 && y >= 0 && x < width && y < height && grid[x, y] == 0;
        }

        /// <summary>
        /// A free tile is open, has no floor texture, and is not in blockedTiles.
        /// </summary>
        private bool IsFreeTile(int x, int y)
        {
            return IsOpen(x, y) && !floorTextures.ContainsKey(new Point(x, y)) && !blockedTiles.Contains(new Point(x, y));
        }

        /// <summary>
        /// Scans all width * height cells on every call.
        /// </summary>
        private int CountFreeTiles()
        {
            int count = 0;
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    if (IsFreeTile(i, j))
                    {
                        count++;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// The clamp keeps the outermost ring of cells closed; with width 10, x = 0 and areaWidth 5
        /// the loop opens columns 1 to 4, and a non-positive size opens nothing.
        /// </summary>
        private void CarveRoomInterior(int x, int y, int areaWidth, int areaHeight)
        {
            int left = Math.Max(1, x);
            int top = Math.Max(1, y);
            int right = Math.Min(width - 2, x + areaWidth - 1);
            int bottom = Math.Min(height - 2, y + areaHeight - 1);
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    grid[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Carves an L shape: a horizontal leg along from.Y between the two X values, then a
        /// vertical leg along to.X between the two Y values. From (2, 5) to (8, 9) with width 3
        /// gives half = 1, so the horizontal leg covers x 1..9 and y 4..6, and the vertical leg x
        /// 7..9 and y 4..10. An even width reaches one extra cell on the low side.
        /// </summary>
        private void CarveCorridor(Point from, Point to, int corridorWidth)
        {
            int half = corridorWidth / 2;
            int xLo = Math.Min(from.X, to.X);
            int xHi = Math.Max(from.X, to.X);
            CarveRoomInterior(xLo - half, from.Y - half, xHi - xLo + corridorWidth, corridorWidth);
            int yLo = Math.Min(from.Y, to.Y);
            int yHi = Math.Max(from.Y, to.Y);
            CarveRoomInterior(to.X - half, yLo - half, corridorWidth, yHi - yLo + corridorWidth);
        }

        /// <summary>
        /// Unlike CarveRoomInterior, the clamp reaches the border cells, so the whole grid can be
        /// opened.
        /// </summary>
        private void CarveArea(int x, int y, int areaWidth, int areaHeight)
        {
            int left = Math.Max(0, x);
            int top = Math.Max(0, y);
            int right = Math.Min(width - 1, x + areaWidth - 1);
            int bottom = Math.Min(height - 1, y + areaHeight - 1);
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    grid[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// Clamps to the full grid, border included, and opens every covered cell; a rectangle
        /// wholly outside the grid changes nothing.
        /// </summary>
        private void CarveRegion(int x, int y, int areaWidth, int areaHeight)
        {
            int left = Math.Max(0, x);
            int top = Math.Max(0, y);
            int right = Math.Min(width - 1, x + areaWidth - 1);
            int bottom = Math.Min(height - 1, y + areaHeight - 1);
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    grid[i, j] = 0;
                }
            }
        }

        private void MarkBlocked(int x, int y)
        {
            // A repeat point is a no-op because blockedTiles is a set, and IsFreeTile then treats
            // the cell as taken.
            blockedTiles.Add(new Point(x, y));
        }

        /// <summary>
        /// Same full-grid clamp as CarveArea; out-of-range parts of the rectangle are dropped.
        /// </summary>
        private void ClearArea(int x, int y, int areaWidth, int areaHeight)
        {
            int left = Math.Max(0, x);
            int top = Math.Max(0, y);
            int right = Math.Min(width - 1, x + areaWidth - 1);
            int bottom = Math.Min(height - 1, y + areaHeight - 1);
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    grid[i, j] = 0;
                }
            }
        }

        /// <summary>
        /// The inverse of ClearArea: walls in every covered cell under the same full-grid clamp.
        /// </summary>
        private void FillArea(int x, int y, int areaWidth, int areaHeight)
        {
            int left = Math.Max(0, x);
            int top = Math.Max(0, y);
            int right = Math.Min(width - 1, x + areaWidth - 1);
            int bottom = Math.Min(height - 1, y + areaHeight - 1);
            for (int i = left; i <= right; i++)
            {
                for (int j = top; j <= bottom; j++)
                {
                    grid[i, j] = 1;
                }
            }
        }

        private void MarkReserved(int x, int y)
        {
            // Adds to the same blockedTiles set as MarkBlocked.
            blockedTiles.Add(new Point(x, y));
        }

        private void ReserveFreeTile(int x, int y)
        {
            Point point = new Point(x, y);
            // Hidden cells are left unreserved; any other point is blocked and dropped from the
            // revealed set.
            if (GetHiddenCells().Contains(point))
            {
                return;
            }
            blockedTiles.Add(point);
            GetRevealedCells().Remove(point);
        }

        internal static bool IsInSpawnZone(int x, int y)
        {
            // An inclusive box of fixed grid coordinates, x 40..48 and y 10..31, independent of
            // the map's size.
            return x >= 40 && x <= 48 && y >= 10 && y <= 31;
        }

        private bool HasOpenTileNearby(int x, int y, int radius)
        {
            // Checks a (2 * radius + 1) square window that includes the cell itself; radius 0
            // tests only that cell, and a negative radius returns false.
            for (int i = -radius; i <= radius; i++)
            {
                for (int j = -radius; j <= radius; j++)
                {
                    int nx = x + i;
                    int ny = y + j;
                    if (nx >= 0 && ny >= 0 && nx < width && ny < height && grid[nx, ny] == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>圆形范围检查</summary>
        internal static bool IsWithinCentralArea(int x, int y)
        {
            // The test is inclusive: (79, 81) lies exactly 34 cells away and passes, while (79,
            // 82) gives 1156 + 1 > 1156 and fails.
            const float CENTER_X = 45f;
            const float CENTER_Y = 81f;
            const float POND_RADIUS = 34f;
            float dx = x - CENTER_X;
            float dy = y - CENTER_Y;
            return dx * dx + dy * dy <= POND_RADIUS * POND_RADIUS;
        }

        private void CarveEllipse(float centerX, float centerY, float radiusX, float radiusY, ref GenerationContext context)
        {
            // The scan box is padded by one cell and clamped to x 8..81 and y 44..117, and a cell
            // opens only if it is inside both the ellipse and the central circle.
            int left = Math.Max(8, (int)(centerX - radiusX) - 1);
            int right = Math.Min(81, (int)(centerX + radiusX) + 1);
            int top = Math.Max(44, (int)(centerY - radiusY) - 1);
            int bottom = Math.Min(117, (int)(centerY + radiusY) + 1);
            for (int x = left; x <= right; x++)
            {
                for (int y = top; y <= bottom; y++)
                {
                    float nx = (x - centerX) / radiusX;
                    float ny = (y - centerY) / radiusY;
                    if (nx * nx + ny * ny <= 1f && IsWithinCentralArea(x, y))
                    {
                        grid[x, y] = 0;
                    }
                }
            }
        }

        private void ScatterBlob(float radius, float minDistance, float maxDistance, ref GenerationContext context)
        {
            // Draws two values from the shared Random in a fixed order, so with a seeded Random
            // the call sequence decides the layout. The distance span is at least 1 even when
            // maxDistance <= minDistance.
            float angle = (float)(context.Random.NextDouble() * 3.141592653589793 * 2.0);
            float distance = minDistance + (float)context.Random.NextDouble() * Math.Max(1f, maxDistance - minDistance);
            float centerX = 45f + MathF.Cos(angle) * distance;
            float centerY = 81f + MathF.Sin(angle) * distance;
            int left = Math.Max(8, (int)(centerX - radius) - 1);
            int right = Math.Min(81, (int)(centerX + radius) + 1);
            int top = Math.Max(44, (int)(centerY - radius) - 1);
            int bottom = Math.Min(117, (int)(centerY + radius) + 1);
            for (int x = left; x <= right; x++)
            {
                for (int y = top; y <= bottom; y++)
                {
                    float dx = x - centerX;
                    float dy = y - centerY;
                    int offsetX = Math.Abs(x - 45);
                    int offsetY = Math.Abs(y - 81);
                    // Only open cells become walls, and cells within a Chebyshev distance of 5 of
                    // (45, 81), an 11x11 square, always stay open.
                    if (dx * dx + dy * dy <= radius * radius && grid[x, y] == 0 && Math.Max(offsetX, offsetY) > 5)
                    {
                        grid[x, y] = 1;
                    }
                }
            }
        }

        private void FloodEnqueueTile(int x, int y, ref GenerationContext context, ref FrontierState frontier)
        {
            Point item = new Point(x, y);
            // Only non-open cells are queued, and Visited.Add returns false on repeats so each
            // cell is enqueued once; coordinates are not range-checked.
            if (grid[x, y] != 0 && frontier.Visited.Add(item))
            {
                frontier.Frontier.Enqueue(item);
            }
        }

        /// <summary>墙体→地形：设为 0 并登记为地形。</summary>
        private void ClearTile(int x, int y)
        {
            // Out-of-range or already open cells are left unchanged. An opened cell is dropped
            // from Openings and decorations and recorded in spawnPoints.
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            if (grid[x, y] == 0)
                return;
            grid[x, y] = 0;
            Point p = new Point(x, y);
            Openings.Remove(p);
            decorations.Remove(p);
            spawnPoints.Add(p);
        }

        internal static float QuantizeStep(float value)
        {
            // Multiplies by 5 but divides by 4, so 0.3 gives 0.25, 0.79 gives 0.75, and anything
            // from 0.8 up clamps to 1; negative input clamps to 0.
            return MathHelper.Clamp((float)Math.Floor(value * 5f) / 4f, 0f, 1f);
        }

        private struct ColumnSeed
        {
            public int Value;
        }

        private struct RowSeed
        {
            public int Value;
        }

        private struct ParallaxLayer
        {
            public float Phase;
            public Vector2 Offset;
            public float Size;
        }

        private bool HasZone(int x, int y)
        {
            // Indexes Cells directly, so x and y must lie inside the map.
            return Cells[x, y] != default;
        }

        /// <summary>细腻雪片。</summary>
        private void DrawCloud(int layer, float time, float alpha, ref ColumnSeed column, ref RowSeed row, ref ParallaxLayer parallax, SpriteBatch batch)
        {
            // The masked hash gives a per-flake offset in 0..1. The integer part of progress picks
            // the cycle, and the flake shows only while the fractional part is at most 0.55.
            float phaseOffset = (column.Value * 53 + row.Value * 97 + layer * 131 & 1023) / 1023f;
            float progress = parallax.Phase * time + phaseOffset;
            int cycle = (int)progress;
            float fraction = progress - cycle;
            if (fraction > 0.55f)
            {
                return;
            }

            // Alpha drops to 55% for fractions below 0.12 or above 0.42; a fraction of 0.3 draws
            // at full alpha.
            float fade = alpha * (((fraction < 0.12f || fraction > 0.42f) ? 0.55f : 1f));
            float noiseX = (column.Value * 29 + row.Value * 151 + layer * 71 + cycle * 389 & 1023) / 1023f;
            float noiseY = (column.Value * 17 + row.Value * 61 + layer * 113 + cycle * 241 & 1023) / 1023f;
            // Since the fraction never passes 0.55, the step adds only 0 or 0.07. The arc peaks at
            // 1 when drift is 0.5, and flakes with drift within 0.1 of 0 or 1 are skipped.
            float drift = (noiseX + (float)Math.Floor(fraction * 3f) * 0.07f) % 1f;
            float arc = 1f - Math.Abs(2f * drift - 1f);
            if (!(arc <= 0.2f))
            {
                // noiseX is at most 1, so length runs from 2 to 4 core squares in a row.
                int length = 2 + (int)(noiseX * 2.99f);
                Vector2 position = parallax.Offset;
                position.X += (noiseY - 0.5f) * 424f * arc * 0.5f;
                position.Y += (drift - 0.5f) * 240f;
                // Snapping to multiples of parallax.Size keeps every square aligned to a grid of
                // that size.
                position.X = (float)Math.Floor(position.X / parallax.Size) * parallax.Size;
                position.Y = (float)Math.Floor(position.Y / parallax.Size) * parallax.Size;
                Color flakeCore = new Color(228, 246, 255);
                Color flakeEdge = new Color(150, 205, 240);
                for (int i = 0; i < length; i++)
                {
                    batch.Draw(backdrop, position + new Vector2(i * parallax.Size, 0f), null, flakeCore * fade, 0f, Vector2.Zero, new Vector2(parallax.Size, parallax.Size), SpriteEffects.None, 0f);
                }

                // One edge-coloured square is added below and to the left of the row's start.
                batch.Draw(backdrop, position + new Vector2(-parallax.Size, parallax.Size), null, flakeEdge * fade, 0f, Vector2.Zero, new Vector2(parallax.Size, parallax.Size), SpriteEffects.None, 0f);
            }
        }

        private bool IsFreeVisited(int x, int y, ref VisitedState state)
        {
            // In range, open, and not yet in state.Visited.
            return x >= 0
                && y >= 0
                && x < width
                && y < height
                && grid[x, y] == 0
                && !state.Visited.Contains(new Point(x, y));
        }

        private float GetWalkability(int x, int y, ref BlockerState state)
        {
            // Reserved is read only when Blocked is true, so it may be null while Blocked is
            // false.
            if (x < 0 || y < 0 || x >= width || y >= height || grid[x, y] != 0 || (state.Blocked && state.Reserved.Contains(new Point(x, y))))
            {
                return 0f;
            }

            return 1f;
        }

        private bool IsLedgeX(int x, int y, ref BlockerState state)
        {
            // Returns true when the cell two steps left is walkable and the cell one step left is
            // not; for x = 5, (3, y) open and (4, y) blocked. The cell itself is not checked.
            if (GetWalkability(x - 2, y, ref state) > 0f)
            {
                return GetWalkability(x - 1, y, ref state) == 0f;
            }

            return false;
        }

        private bool IsLedgeY(int x, int y, ref BlockerState state)
        {
            // The vertical counterpart of IsLedgeX: the cell two rows up must be walkable and the
            // cell one row up must not.
            if (GetWalkability(x, y - 2, ref state) > 0f)
            {
                return GetWalkability(x, y - 1, ref state) == 0f;
            }

            return false;
        }
    }
}
