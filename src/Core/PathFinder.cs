/*
 * Finds one-tile moves along a shortest four-direction path between a start position and a target
 * position, searching only a 25×25 tile window centered on the start tile. GetState keeps one
 * SearchState per id. It reruns the breadth-first RunSearch only when the start tile changes or
 * the stored result is at least 0.4 seconds old. TryGetNextStep then reads the parent recorded for
 * the target tile. IsPassable decides which tiles the search may enter, using the map's jxp grid
 * and the session's buildings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Rendering;
using Microsoft.Xna.Framework;

namespace Core
{
    internal static class PathFinder
    {
        /// <summary>
        /// Age in seconds, measured on the session's elapsed time, after which a cached search for
        /// an id is rerun even if its start tile is unchanged.
        /// </summary>
        private const float CacheSeconds = 0.4f;
        private static readonly Dictionary<int, SearchState> Cache = new();
        /// <summary>
        /// The window reaches 12 tiles each way from the start tile, so WindowSize is 2 * 12 + 1.
        /// </summary>
        private const int Radius = 12;
        private const int WindowSize = 25;
        private const int CellCount = WindowSize * WindowSize; // 625

        /// <summary>
        /// Returns false when the map or its jxp grid is null, when the target tile falls outside
        /// the window, or when the search never reached it. That includes a target on the start
        /// tile, because the start is never stamped visited. Otherwise nextStep is the center of
        /// the target's neighbour that lies one step nearer the start.
        /// </summary>
        public static bool TryGetNextStep(int id, Microsoft.Xna.Framework.Vector2 start, Microsoft.Xna.Framework.Vector2 target, TileMap map, out Microsoft.Xna.Framework.Vector2 nextStep)
        {
            nextStep = default;
            if (map?.jxp == null) return false;

            SearchState state = GetState(id, start, map);
            Point targetTile = new((int)(target.X / map.GetTileSize()), (int)(target.Y / map.GetTileSize()));
            int localX = targetTile.X - state.MinX;
            int localY = targetTile.Y - state.MinY;
            if (localX < 0 || localY < 0 || localX >= WindowSize || localY >= WindowSize) return false;
            // Example with tile size 32: start (400, 400) is tile (12, 12), so MinX = MinY = 0.
            // Target (100, 70) is tile (3, 2), giving index 2 * 25 + 3 = 53. A parent of (4, 2)
            // yields nextStep (144, 80).
            int index = localY * WindowSize + localX;
            // An entry counts only when it equals the current Version, so stamps from earlier
            // searches read as unvisited without clearing the array.
            if (state.Visited[index] != state.Version) return false;
            Point parent = state.Parents[index];
            // World coords of tile TOP-LEFT are tileX*B, tileY*B; center is +B/2
            nextStep = new Microsoft.Xna.Framework.Vector2(parent.X * map.GetTileSize() + (map.GetTileSize() / 2f), parent.Y * map.GetTileSize() + (map.GetTileSize() / 2f));
            return true;
        }

        public static void ClearCache() => Cache.Clear();

        private static SearchState GetState(int id, Microsoft.Xna.Framework.Vector2 start, TileMap map)
        {
            Point startTile = new((int)(start.X / map.GetTileSize()), (int)(start.Y / map.GetTileSize()));
            double now = GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            if (Cache.TryGetValue(id, out SearchState state))
            {
                // The result is reused only for the same start tile (kept in Target) within
                // CacheSeconds. Otherwise the same SearchState arrays are refilled in place.
                if (state.Target == startTile && (now - state.Timestamp) < CacheSeconds) return state;
            }
            else
            {
                state = new SearchState();
                Cache[id] = state;
            }
            RunSearch(state, startTile, map);
            state.Timestamp = now;
            return state;
        }

        private static void RunSearch(SearchState state, Point startTile, TileMap map)
        {
            SearchContext context = default;
            context.Map = map;
            state.Target = startTile;
            state.MinX = startTile.X - Radius;
            state.MinY = startTile.Y - Radius;
            // Before Version would overflow, the array is zeroed and the counter restarted, so no
            // stale stamp can match a new one.
            if (state.Version == int.MaxValue)
            {
                Array.Clear(state.Visited, 0, CellCount);
                state.Version = 0;
            }
            int stamp = ++state.Version;
            context.Occupants = GameSession.GetInstance().BuildingsByCell;
            context.Width = context.Map.jxp.GetLength(0);
            context.Height = context.Map.jxp.GetLength(1);
            int minX = state.MinX, minY = state.MinY;
            Point[] parents = state.Parents;
            int[] visited = state.Visited;
            Point[] queue = state.Queue;
            int head = 0, tail = 0;
            // Each window cell is enqueued at most once, because it is stamped before enqueueing
            // and the start is skipped by coordinates, so tail stays within the CellCount + 1
            // slots.
            queue[tail++] = startTile;
            while (head < tail)
            {
                Point current = queue[head++];
                for (int i = 0; i < Directions.Length; i++)
                {
                    Point direction = Directions[i];
                    Point next = new(current.X + direction.X, current.Y + direction.Y);
                    int localX = next.X - minX;
                    int localY = next.Y - minY;
                    if (localX < 0 || localY < 0 || localX >= WindowSize || localY >= WindowSize) continue;
                    int index = localY * WindowSize + localX;
                    // The start tile is never stamped, so it is excluded by coordinates; otherwise
                    // a neighbour would enqueue it again.
                    if (visited[index] == stamp || next == startTile) continue;
                    if (!IsPassable(next, ref context)) continue;
                    visited[index] = stamp;
                    parents[index] = current;
                    queue[tail++] = next;
                }
            }
        }

        /// <summary>
        /// Among equally short paths, this up, down, left, right order decides which parent is
        /// recorded first.
        /// </summary>
        private static readonly Point[] Directions = new Point[] { new(0, -1), new(0, 1), new(-1, 0), new(1, 0) };

        private static bool IsPassable(Point tile, ref SearchContext context)
        {
            // Passable means inside the jxp bounds, a zero jxp value, and no occupant in
            // BuildingsByCell unless it is null or HasHealth returns false.
            if (tile.X < 0 || tile.Y < 0 || tile.X >= context.Width || tile.Y >= context.Height) return false;
            if (context.Map.jxp[tile.X, tile.Y] != 0) return false;
            return !context.Occupants.TryGetValue(tile, out Building building) || building == null || !building.HasHealth();
        }

        /// <summary>
        /// Reusable per-id buffers, indexed by localY * WindowSize + localX relative to MinX and
        /// MinY.
        /// </summary>
        private class SearchState
        {
            public Point Target;
            public double Timestamp;
            public int MinX;
            public int MinY;
            public int Version;
            public readonly Point[] Parents = new Point[CellCount];
            public readonly int[] Visited = new int[CellCount];
            public readonly Point[] Queue = new Point[CellCount + 1];
        }

        [StructLayout(LayoutKind.Auto)]
        private struct SearchContext
        {
            public int Width, Height;
            public TileMap Map;
            public Dictionary<Point, Building> Occupants;
        }
    }
}
