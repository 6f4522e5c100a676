/*
 * Carves and queries the map's tile grid, where a Tiles value of 0 is open and any other value
 * solid, and supplies helpers for drawing it. The rectangle, corridor and cell clearing methods
 * clamp to the map before writing Tiles. Ellipses are carved only inside a radius-34 circle around
 * (45,81), and random blobs refill open cells around that same center. The blocking helpers add
 * cells to the shared occupied collection, which IsAvailable consults along with overlay textures.
 * The nested RenderContext scores solid cells by their distance from open ones and draws animated
 * snow streaks, and the small structs bundle state passed by ref between helpers.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

public partial class DungeonMap
{
    internal static readonly bool DebugMode = false;

    /// <summary>
    /// Built once from the shared DelegateCache instance, so sorts reuse one delegate instead of
    /// allocating a new one on each call.
    /// </summary>
    private static readonly Comparison<DrawItem> TileComparison = DelegateCache.Instance.CompareTiles;

    /// <summary>
    /// The first four rows are the orthogonal steps and the last four the diagonals, so a loop over
    /// rows 0 to 3 gives a 4-neighborhood and over all 8 rows an 8-neighborhood.
    /// </summary>
    private static readonly int[,] NeighborOffsets = new int[,]
    {
        { -1, 0 }, { 1, 0 }, { 0, -1 }, { 0, 1 },
        { -1, -1 }, { 1, -1 }, { -1, 1 }, { 1, 1 }
    };

    /// <summary>
    /// Static, so every DungeonMap shares this one list; the 4096 capacity is reserved up front.
    /// </summary>
    private static readonly List<(Vector2, int)> ScatterPoints = new List<(Vector2, int)>(4096);

    private static readonly Rectangle[] SnowSourceRects = new Rectangle[]
    {
        new Rectangle(13, 25, 12, 3),
        new Rectangle(13, 39, 21, 3),
        new Rectangle(17, 28, 3, 11)
    };

    /// <summary>
    /// Each source rectangle is paired with the CreepKind it belongs to.
    /// </summary>
    private static readonly (Rectangle, CreepKind)[] TileSourceRects = new (Rectangle, CreepKind)[]
    {
        (new Rectangle(14, 31, 3, 5), CreepKind.Grunt),
        (new Rectangle(20, 31, 4, 5), CreepKind.Runner),
        (new Rectangle(14, 19, 4, 6), CreepKind.Brute),
        (new Rectangle(14, 42, 5, 5), CreepKind.Caster)
    };

    private static readonly Rectangle SmallIceRect = new Rectangle(25, 25, 3, 3);
    private static readonly Rectangle LargeIceRect = new Rectangle(31, 25, 4, 4);
    private static readonly Rectangle IcicleRect = new Rectangle(28, 25, 3, 2);

    private bool IsFreeCell(Point cell, ref CullContext context)
    {
        // When Camera.A returns false for the cell and these bounds, the cell counts as free
        // without the tile grid being read.
        if (!Camera.A(cell.X, cell.Y, context.Bounds))
            return true;
        return cell.X >= 0 && cell.X < width && cell.Y >= 0 && cell.Y < height && Tiles2[cell.X, cell.Y] == Tile.Empty;
    }

    private bool IsWalkable2(int x, int y)
    {
        return x >= 0 && y >= 0 && x < width && y < height && Tiles[x, y] == 0;
    }

    /// <summary>
    /// A cell is available only if it is open, has no overlay texture and has not been added to
    /// occupied.
    /// </summary>
    private bool IsAvailable(int x, int y)
    {
        return IsWalkable2(x, y)
            && !OverlayTextures.ContainsKey(new Point(x, y))
            && !occupied.Contains(new Point(x, y));
    }

    /// <summary>
    /// Scans every cell with IsAvailable, so the cost grows with width times height.
    /// </summary>
    private int CountAvailable()
    {
        int count = 0;
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (IsAvailable(x, y))
                    count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Clamps to 1..width-2 and 1..height-2, so the outer ring of the map is never opened; for
    /// example x=0, w=3 clears only columns 1 and 2.
    /// </summary>
    private void ClearInnerRect(int x, int y, int w, int h)
    {
        int left = Math.Max(1, x);
        int top = Math.Max(1, y);
        int right = Math.Min(width - 2, x + w - 1);
        int bottom = Math.Min(height - 2, y + h - 1);
        for (int ix = left; ix <= right; ix++)
            for (int iy = top; iy <= bottom; iy++)
                Tiles[ix, iy] = 0;
    }

    /// <summary>
    /// Opens an L-shaped path: a horizontal band along from.Y spanning both X values, then a
    /// vertical band along to.X spanning both Y values. Example: from (5,5) to (10,12) with
    /// thickness 3 gives half=1, clearing x 4..11, y 4..6 and then x 9..11, y 4..13, and the bands
    /// overlap at the corner. Because ClearInnerRect is used, the border ring stays solid.
    /// </summary>
    private void CarveCorridor(Point from, Point to, int thickness)
    {
        int half = thickness / 2;
        int minX = Math.Min(from.X, to.X);
        int maxX = Math.Max(from.X, to.X);
        ClearInnerRect(minX - half, from.Y - half, maxX - minX + thickness, thickness);
        int minY = Math.Min(from.Y, to.Y);
        int maxY = Math.Max(from.Y, to.Y);
        ClearInnerRect(to.X - half, minY - half, thickness, maxY - minY + thickness);
    }

    /// <summary>
    /// Unlike ClearInnerRect, this clamps to the full map, so border cells can be opened.
    /// </summary>
    private void ClearRect(int x, int y, int w, int h)
    {
        int left = Math.Max(0, x);
        int top = Math.Max(0, y);
        int right = Math.Min(width - 1, x + w - 1);
        int bottom = Math.Min(height - 1, y + h - 1);
        for (int ix = left; ix <= right; ix++)
            for (int iy = top; iy <= bottom; iy++)
                Tiles[ix, iy] = 0;
    }

    private void ClearArea(int x, int y, int w, int h)
    {
        int left = Math.Max(0, x);
        int top = Math.Max(0, y);
        int right = Math.Min(width - 1, x + w - 1);
        int bottom = Math.Min(height - 1, y + h - 1);
        for (int ix = left; ix <= right; ix++)
            for (int iy = top; iy <= bottom; iy++)
                Tiles[ix, iy] = 0;
    }

    private void BlockCell(int x, int y)
    {
        occupied.Add(new Point(x, y));
    }

    private void ClearRegion(int x, int y, int w, int h)
    {
        int left = Math.Max(0, x);
        int top = Math.Max(0, y);
        int right = Math.Min(width - 1, x + w - 1);
        int bottom = Math.Min(height - 1, y + h - 1);
        for (int ix = left; ix <= right; ix++)
            for (int iy = top; iy <= bottom; iy++)
                Tiles[ix, iy] = 0;
    }

    /// <summary>
    /// Same clamping as ClearRegion, but it writes 1 so the cells become solid.
    /// </summary>
    private void FillRegion(int x, int y, int w, int h)
    {
        int left = Math.Max(0, x);
        int top = Math.Max(0, y);
        int right = Math.Min(width - 1, x + w - 1);
        int bottom = Math.Min(height - 1, y + h - 1);
        for (int ix = left; ix <= right; ix++)
            for (int iy = top; iy <= bottom; iy++)
                Tiles[ix, iy] = 1;
    }

    private void MarkBlocked(int x, int y)
    {
        occupied.Add(new Point(x, y));
    }

    /// <summary>
    /// Cells inside MapRegion() are left untouched; any other cell is marked occupied and dropped
    /// from Selected().
    /// </summary>
    private void BlockUnclaimedCell(int x, int y)
    {
        Point cell = new Point(x, y);
        if (MapRegion().Contains(cell))
            return;
        occupied.Add(cell);
        Selected().Remove(cell);
    }

    internal static bool IsInSafeZone(int x, int y)
    {
        // Inclusive bounds, so the zone is 9 columns (40..48) by 22 rows (10..31).
        return x >= 40 && x <= 48 && y >= 10 && y <= 31;
    }

    /// <summary>
    /// Checks the (2*radius+1) square around the cell and skips coordinates off the map. Radius 0
    /// tests only the cell itself, and a negative radius never enters the loop, so it returns
    /// false.
    /// </summary>
    private bool HasNearbyOpening(int x, int y, int radius)
    {
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                int nx = x + dx;
                int ny = y + dy;
                if (nx >= 0 && ny >= 0 && nx < width && ny < height && Tiles[nx, ny] == 0)
                    return true;
            }
        }
        return false;
    }

    internal static bool IsInsideCircle(int x, int y)
    {
        float dx = x - 45;
        float dy = y - 81;
        // 1156 is 34 squared, so this accepts cells within distance 34 of (45,81), boundary
        // included.
        return dx * dx + dy * dy <= 1156f;
    }

    private void CarveEllipse(float centerX, float centerY, float radiusX, float radiusY, ref GenerationContext context)
    {
        // The scan window is padded by one cell and clamped to x 8..81 and y 44..117, the same
        // range DelegateCache.IsInPlayArea accepts.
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
                // A cell opens only if it is inside both the ellipse and the fixed circle, so
                // ellipses reaching past the circle are cut off at its edge.
                if (nx * nx + ny * ny <= 1f && IsInsideCircle(x, y))
                    Tiles[x, y] = 0;
            }
        }
    }

    private void CarveRandomBlob(float radius, float minDistance, float maxDistance, ref GenerationContext context)
    {
        float angle = (float)(context.Rng.NextDouble() * Math.PI * 2d);
        // Math.Max keeps the span at least 1, so equal bounds of 10 and 10 still give a distance
        // in [10, 11).
        float distance = minDistance + (float)context.Rng.NextDouble() * Math.Max(1f, maxDistance - minDistance);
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
                int fromCenterX = Math.Abs(x - 45);
                int fromCenterY = Math.Abs(y - 81);
                // Only open cells are filled. Cells within Chebyshev distance 5 of (45,81), an 11
                // by 11 square, are skipped, so the center always stays open.
                if (dx * dx + dy * dy <= radius * radius && Tiles[x, y] == 0 && Math.Max(fromCenterX, fromCenterY) > 5)
                    Tiles[x, y] = 1;
            }
        }
    }

    /// <summary>
    /// Enqueues cells whose tile is non-zero. Seen.Add returns false for a point already in the
    /// HashSet, so each cell is queued at most once. There is no bounds check, so x and y must
    /// already lie inside Tiles.
    /// </summary>
    private void EnqueueIfOpen(int x, int y, ref GenerationContext context, ref FloodQueue queue)
    {
        Point cell = new Point(x, y);
        if (Tiles[x, y] != 0 && queue.Seen.Add(cell))
            queue.Pending.Enqueue(cell);
    }

    private void ClearCell(int x, int y)
    {
        if (x < 0 || y < 0 || x >= width || y >= height)
            return;
        // Returning early for cells that are already open keeps ClearedCells limited to cells this
        // call actually changed.
        if (Tiles[x, y] == 0)
            return;
        Tiles[x, y] = 0;
        Point cell = new Point(x, y);
        ReservedCells.Remove(cell);
        Textures.Remove(cell);
        ClearedCells.Add(cell);
    }

    internal static float Quantize(float value)
    {
        // Scales by 5 but divides by 4, then clamps to [0,1]. Example: 0.5 becomes floor(2.5)/4 =
        // 0.5, 0.9 becomes 4/4 = 1, and 1.0 becomes 5/4, clamped to 1.
        return MathHelper.Clamp((float)Math.Floor(value * 5f) / 4f, 0f, 1f);
    }

    private void ClearRectangle(Rectangle area)
    {
        int left = Math.Max(0, area.Left);
        int top = Math.Max(0, area.Top);
        // Rectangle.Right and Bottom are exclusive, hence the -1 before clamping to the last
        // index.
        int right = Math.Min(width - 1, area.Right - 1);
        int bottom = Math.Min(height - 1, area.Bottom - 1);
        for (int x = left; x <= right; x++)
            for (int y = top; y <= bottom; y++)
                Tiles[x, y] = 0;
    }

    private bool IsOpenWithin(int x, int y, ref CarveContext context)
    {
        // Bounds come from the context's Width and Height, not the map's width and height fields.
        return x >= 0 && y >= 0 && x < context.Width && y < context.Height && Tiles[x, y] == 0;
    }

    private void BlockIfOpen(Point cell, ref CarveContext context)
    {
        // Cells that are solid, outside the context or listed in Reserved are skipped.
        if (!IsOpenWithin(cell.X, cell.Y, ref context) || context.Reserved.Contains(cell))
            return;
        occupied.Add(cell);
    }

    private void BlockWithNeighbor(Point cell, ref CarveContext context)
    {
        BlockIfOpen(cell, ref context);
        // Also blocks the point RotatePointHalfTurn returns for the cell, under the same rules.
        BlockIfOpen(RotatePointHalfTurn(cell), ref context);
    }

    [Serializable]
    private sealed class DelegateCache
    {
        public static Comparison<Point> PointComparison;
        public static Comparison<(Point, int, float)> WeightedComparison;
        public static Predicate<Point> PointPredicate;
        public static Predicate<Point> InBoundsPredicate;
        public static readonly DelegateCache Instance = new DelegateCache();

        /// <summary>
        /// Orders cells by X+Y, so cells on the same anti-diagonal compare equal and an unstable
        /// List.Sort may leave them in any order.
        /// </summary>
        internal int CompareByDiagonal(Point a, Point b)
        {
            return (a.X + a.Y).CompareTo(b.X + b.Y);
        }

        internal int CompareWeightedByDiagonal((Point, int, float) a, (Point, int, float) b)
        {
            return (a.Item1.X + a.Item1.Y).CompareTo(b.Item1.X + b.Item1.Y);
        }

        internal bool IsInPlayArea(Point cell)
        {
            return cell.X >= 8 && cell.X < 82 && cell.Y >= 44 && cell.Y < 118;
        }

        internal bool IsWithinBounds(Point cell)
        {
            return cell.X >= 8 && cell.X < 82 && cell.Y >= 44 && cell.Y < 118;
        }

        /// <summary>
        /// Orders by Group, then Position.X, then Layer; Position.Y plays no part.
        /// </summary>
        internal int CompareTiles(DrawItem a, DrawItem b)
        {
            if (a.Group == b.Group)
            {
                if (a.Position.X == b.Position.X)
                    return a.Layer.CompareTo(b.Layer);
                return a.Position.X.CompareTo(b.Position.X);
            }
            return a.Group.CompareTo(b.Group);
        }
    }

    private sealed class RenderContext
    {
        public DungeonMap Map;
        public SpriteBatch Batch;

        /// <summary>
        /// Reads Tiles2 without a bounds check, so callers must pass in-map coordinates.
        /// </summary>
        internal bool IsWallCell(int x, int y)
        {
            return Map.Tiles2[x, y] != Tile.Empty;
        }

        internal float ObstructionValue(int x, int y, ref CaveContext context)
        {
            // Returns 1 only for an in-map open cell that is not excluded. Off-map, solid and
            // excluded cells all give 0.
            if (x < 0 || y < 0 || x >= Map.width || y >= Map.height || Map.Tiles[x, y] != 0
                || (context.UseExclusions && context.Exclusions.Contains(new Point(x, y))))
                return 0f;
            return 1f;
        }

        /// <summary>
        /// Scores cells that are themselves blocked (value 0). If the cell or any of its 8
        /// neighbors is open, the score is 0. Otherwise, any open cell on the ring at distance 2
        /// gives 0.5, and a fully blocked 5x5 block gives 1.
        /// </summary>
        internal float ScoreCell(int x, int y, ref CaveContext context)
        {
            if (ObstructionValue(x, y, ref context) > 0f)
                return 0f;
            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    if ((dx != 0 || dy != 0) && ObstructionValue(x + dx, y + dy, ref context) > 0f)
                        return 0f;
                }
            }
            for (int dx = -2; dx <= 2; dx++)
            {
                for (int dy = -2; dy <= 2; dy++)
                {
                    if ((dx == -2 || dx == 2 || dy == -2 || dy == 2) && ObstructionValue(x + dx, y + dy, ref context) > 0f)
                        return 0.5f;
                }
            }
            return 1f;
        }

        internal float AverageHeight(int x, int y, ref CaveContext context)
        {
            // Intensity is sampled at cell corners, shifted by the context offset. For x =
            // OffsetX, ix is 1, so columns 0 and 1 are averaged, which means intensity must reach
            // one index past the last cell.
            int ix = x - context.OffsetX + 1;
            int iy = y - context.OffsetY + 1;
            return 0.25f * (Map.intensity[ix - 1, iy - 1] + Map.intensity[ix, iy - 1] + Map.intensity[ix - 1, iy] + Map.intensity[ix, iy]);
        }

        internal bool HasLeftEdge(int x, int y, ref CaveContext context)
        {
            // True when the cell directly to the left is blocked and the one two to the left is
            // open.
            return ObstructionValue(x - 2, y, ref context) > 0f && ObstructionValue(x - 1, y, ref context) == 0f;
        }

        internal bool HasTopEdge(int x, int y, ref CaveContext context)
        {
            return ObstructionValue(x, y - 2, ref context) > 0f && ObstructionValue(x, y - 1, ref context) == 0f;
        }

        internal void DrawSnowDrift(int layer, float time, float opacity, ref HashSeed seed, ref ColumnCursor column, ref LightSample sample)
        {
            // Masking with 1023 keeps the hash in 0..1023 even when the products go negative or
            // overflow, so phase lies in [0,1].
            float phase = ((seed.Value * 53 + column.Value * 97 + layer * 131) & 1023) / 1023f;
            float progress = sample.Scale * time + phase;
            int cycle = (int)progress;
            float fraction = progress - cycle;
            // Each cycle draws only while fraction is at most 0.55. For example, progress 3.3
            // gives fraction 0.3 and draws at full strength, 3.5 gives 0.5 and draws at 0.55
            // strength, and 3.6 draws nothing.
            if (fraction > 0.55f)
                return;
            float strength = opacity * (fraction < 0.12f || fraction > 0.42f ? 0.55f : 1f);
            float hashA = ((seed.Value * 29 + column.Value * 151 + layer * 71 + cycle * 389) & 1023) / 1023f;
            float hashB = ((seed.Value * 17 + column.Value * 61 + layer * 113 + cycle * 241) & 1023) / 1023f;
            // Drift steps by 0.07 for each third of the cycle and wraps at 1.
            float drift = (hashA + (float)Math.Floor(fraction * 3f) * 0.07f) % 1f;
            // Spread forms a triangle that peaks at 1 when drift is 0.5, so streaks with drift
            // below 0.1 or above 0.9 are skipped.
            float spread = 1f - Math.Abs(2f * drift - 1f);
            if (spread <= 0.2f)
                return;
            // Gives a length of 2 to 4 tiles.
            int length = 2 + (int)(hashA * 2.99f);
            Vector2 position = sample.Origin;
            // The horizontal offset is at most 106 times spread either way, and the vertical
            // offset is at most 120 either way, before both are snapped down to the tile grid.
            position.X += (hashB - 0.5f) * 424f * spread * 0.5f;
            position.Y += (drift - 0.5f) * 240f;
            position.X = (float)Math.Floor(position.X / sample.TileSize) * sample.TileSize;
            position.Y = (float)Math.Floor(position.Y / sample.TileSize) * sample.TileSize;
            Color flake = new Color(228, 246, 255);
            Color shade = new Color(150, 205, 240);
            Vector2 scale = new Vector2(sample.TileSize, sample.TileSize);
            for (int i = 0; i < length; i++)
            {
                // Multiplying a Color by strength scales alpha as well as RGB, so faint phases
                // draw more transparent.
                Batch.Draw(Map.fallbackTexture, position + new Vector2(i * sample.TileSize, 0f), null, flake * strength, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
            }
            // Adds one shade tile, one tile left of and one tile below the start of the streak.
            Batch.Draw(Map.fallbackTexture, position + new Vector2(-sample.TileSize, sample.TileSize), null, shade * strength, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        internal bool IsFreeForPlacement(int x, int y, ref ExcludedCells excluded)
        {
            return x >= 0 && y >= 0 && x < Map.width && y < Map.height && Map.Tiles[x, y] == 0
                && !excluded.Blocked.Contains(new Point(x, y));
        }
    }

    /// <summary>
    /// Group, Position and Layer are the sort keys CompareTiles uses.
    /// </summary>
    private struct DrawItem
    {
        public int Group;
        public Point Position;
        public byte Layer;
        public Texture2D Texture;
        public float Depth;
        public bool IsVisible;
        public Color Tint;
    }

    private struct ConnectivityState
    {
        public bool[,] Visited;
        public Queue<Point> Frontier;
    }

    private struct FloodQueue
    {
        public HashSet<Point> Seen;
        public Queue<Point> Pending;
    }

    /// <summary>
    /// OffsetX and OffsetY map cell coordinates into the intensity grid in AverageHeight.
    /// </summary>
    private struct CaveContext
    {
        public bool UseExclusions;
        public HashSet<Point> Exclusions;
        public int OffsetX;
        public int OffsetY;
    }

    private struct ColumnCursor
    {
        public int Value;
    }

    private struct ExcludedCells
    {
        public HashSet<Point> Blocked;
    }

    private struct LightInstance
    {
        public int Index;
        public int Variant;
        public Vector4 ColorStart;
        public Vector4 ColorEnd;
        public Vector2 Velocity;
        public float Lifetime;
    }

    private struct CullContext
    {
        public Rectangle Bounds;
        public DungeonMap Map;
    }

    private struct GenerationContext
    {
        public DungeonMap Owner;
        public Random Rng;
    }

    private struct HashSeed
    {
        public int Value;
    }

    private struct LightSample
    {
        public float Scale;
        public Vector2 Origin;
        public float TileSize;
    }

    private struct CarveContext
    {
        public int Width;
        public int Height;
        public DungeonMap Map;
        public HashSet<Point> Reserved;
    }
}
