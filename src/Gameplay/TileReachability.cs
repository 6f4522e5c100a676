/*
 * Steers a mover one tile at a time toward a goal by flooding breadth-first outward from the
 * goal's tile across a 25-by-25 window. For each cell it reaches, the flood stores the
 * neighbouring tile one step nearer the goal. GetCache keeps one such result per caller id in a
 * static dictionary and reruns Rebuild only when the goal's tile differs or the result is at least
 * 0.4 game seconds old, so map and occupant changes appear only after that delay.
 * TryGetReachableCenter reads the stored step for the mover's tile and turns it back into world
 * coordinates.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Gameplay;

/// <summary>
/// Finds the center of the next tile on the way toward a goal tile, using a cached breadth-first search
/// over a 25×25 window around the goal. The search is re-run only when the goal tile changes
/// or the cache has expired.
/// </summary>
internal static class TileReachability
{
    /// <summary>
    /// One cache per caller id; an entry stays until ClearCache, and its arrays are reused by every
    /// rebuild for that id.
    /// </summary>
    private static readonly Dictionary<int, ReachCache> Caches = new Dictionary<int, ReachCache>();

    private const float CacheSeconds = 0.4f;
    private const int Radius         = 12;
    /// <summary>
    /// The window covers Radius tiles on either side of the goal, so a goal at tile (10, 10) covers
    /// tiles -2 through 22 on each axis.
    /// </summary>
    private const int Span           = Radius * 2 + 1;   // 25
    private const int CellCount      = Span * Span;      // 625

    /// <summary>
    /// Four orthogonal steps with no diagonals. When two cells at the same distance both touch a
    /// new cell, this order decides which becomes its parent, because the first discovery wins.
    /// </summary>
    private static readonly Point[] Directions = { new Point(0, -1), new Point(0, 1), new Point(-1, 0), new Point(1, 0) };

    /// <summary>
    /// Gets the center of the tile that leads from <paramref name="position"/> toward <paramref name="goal"/>.
    /// Returns false when the tile lies outside the search window or cannot be reached.
    /// </summary>
    public static bool TryGetReachableCenter(int id, Vector2 goal, Vector2 position, global::Game.DungeonMap map, out Vector2 center)
    {
        center = default;
        if (map?.Tiles == null)
            return false;

        ReachCache cache = GetCache(id, goal, map);
        // Dividing by the tile size and truncating gives the tile: with a tile size of 32,
        // position (100, 40) lands on tile (3, 1), which for a goal at (10, 10) is column 5, row
        // 3, index 80.
        Point      tile  = new Point((int)(position.X / map.TileSize()), (int)(position.Y / map.TileSize()));
        int        col   = tile.X - cache.WindowLeft;
        int        row   = tile.Y - cache.WindowTop;
        if (col < 0 || row < 0 || col >= Span || row >= Span)
            return false;

        int idx = row * Span + col;
        // A cell the latest rebuild did not reach still holds an older stamp. This covers walls,
        // blocked tiles, cells cut off from the goal, and the goal tile itself, which Rebuild
        // never marks.
        if (cache.Marks[idx] != cache.Stamp)
            return false;

        Point next = cache.Parents[idx];
        // With a tile size of 32 and a stored step of (4, 1), the result is (144, 48), the middle
        // of that tile.
        center = new Vector2(next.X * map.TileSize() + map.TileSize() / 2f, next.Y * map.TileSize() + map.TileSize() / 2f);
        return true;
    }

    public static void ClearCache()
    {
        Caches.Clear();
    }

    // ── Internal implementation ──────────────────────────────────────────────

    private static ReachCache GetCache(int id, Vector2 goal, global::Game.DungeonMap map)
    {
        Point     goalTile = new Point((int)(goal.X / map.TileSize()), (int)(goal.Y / map.TileSize()));
        double    now      = MainGame.Instance().Elapsed().TotalSeconds;

        if (Caches.TryGetValue(id, out ReachCache cache))
        {
            // A goal that moved within the same tile still hits. For example, a cache built at
            // 10.0 s is reused by a query at 10.3 s and rebuilt by one at 10.4 s.
            if (cache.Origin == goalTile && now - cache.Timestamp < CacheSeconds)
                return cache;
        }
        else
        {
            cache       = new ReachCache();
            Caches[id]  = cache;
        }

        Rebuild(cache, goalTile, map);
        // Set after Rebuild, so the lifetime counts from the latest flood.
        cache.Timestamp = now;
        return cache;
    }

    private sealed class ReachCache
    {
        /// <summary>Goal tile — the key for cache-hit comparison.</summary>
        public Point   Origin;
        public double  Timestamp;
        /// <summary>
        /// Map tile coordinates of the window's top-left cell; tile (x, y) maps to index (y -
        /// WindowTop) * 25 + (x - WindowLeft).
        /// </summary>
        public int     WindowLeft;
        public int     WindowTop;
        /// <summary>
        /// Generation counter: a cell counts as reached only when its Marks entry equals Stamp, so
        /// a rebuild never has to clear Marks.
        /// </summary>
        public int     Stamp;
        public readonly Point[] Parents = new Point[CellCount];
        public readonly int[]   Marks   = new int[CellCount];
        /// <summary>
        /// Every cell is marked before it is queued and the goal is queued once, so at most
        /// CellCount points are ever written here.
        /// </summary>
        public readonly Point[] Queue   = new Point[CellCount + 1];
    }

    /// <summary>Runs a 25×25 flood-fill BFS from <paramref name="goalTile"/>, writing into <paramref name="cache"/>.</summary>
    private static void Rebuild(ReachCache cache, Point goalTile, global::Game.DungeonMap map)
    {
        BuildContext context = default;
        context.Map = map;

        cache.Origin     = goalTile;
        cache.WindowLeft = goalTile.X - Radius;
        cache.WindowTop  = goalTile.Y - Radius;

        // Before the counter could overflow, Marks is zeroed and Stamp restarts, so the increment
        // below yields 1 and no leftover entry can match.
        if (cache.Stamp == int.MaxValue)
        {
            Array.Clear(cache.Marks, 0, CellCount);
            cache.Stamp = 0;
        }

        int    stamp          = ++cache.Stamp;
        context.Occupants     = MainGame.Instance().Cells;
        // Tiles is indexed [x, y], so dimension 0 is the width and dimension 1 the height.
        context.Width         = context.Map.Tiles.GetLength(0);
        context.Height        = context.Map.Tiles.GetLength(1);

        int    left     = cache.WindowLeft;
        int    top      = cache.WindowTop;
        Point[] parents = cache.Parents;
        int[]   marks   = cache.Marks;
        Point[] queue   = cache.Queue;

        int head = 0;
        int tail = 0;
        queue[tail++] = goalTile;

        while (head < tail)
        {
            Point current = queue[head++];
            for (int d = 0; d < Directions.Length; d++)
            {
                Point step     = Directions[d];
                Point neighbor = new Point(current.X + step.X, current.Y + step.Y);
                int   col      = neighbor.X - left;
                int   row      = neighbor.Y - top;
                if (col < 0 || row < 0 || col >= Span || row >= Span)
                    continue;

                int idx = row * Span + col;
                // The goal check keeps the flood from re-entering its unmarked start. Any other
                // neighbour must lie on the map, be an open tile, and hold no blocking occupant.
                if (marks[idx] == stamp || neighbor == goalTile || !IsPassable(neighbor, ref context))
                    continue;

                // Marking here rather than when dequeued stops a cell from being queued twice.
                // Each parent is the tile one step nearer the goal.
                marks[idx] = stamp;
                parents[idx] = current;
                queue[tail++] = neighbor;
            }
        }
    }

    private static bool IsPassable(Point tile, ref BuildContext context)
    {
        if (tile.X < 0 || tile.Y < 0 || tile.X >= context.Width || tile.Y >= context.Height)
            return false;
        // Only a tile value of zero counts as open.
        if (context.Map.Tiles[tile.X, tile.Y] != 0)
            return false;
        // A null occupant entry is treated as an empty tile.
        if (context.Occupants.TryGetValue(tile, out global::Boss.GameContext occupant) && occupant != null)
        {
            if (occupant.IsBlocking())
                return false;
        }
        return true;
    }

    /// <summary>
    /// Passed by ref to IsPassable, so the struct is not copied for each of the up to four checks
    /// per dequeued cell.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct BuildContext
    {
        public int                                            Width;
        public int                                            Height;
        public global::Game.DungeonMap                        Map;
        public Dictionary<Point, global::Boss.GameContext>    Occupants;
    }
}
