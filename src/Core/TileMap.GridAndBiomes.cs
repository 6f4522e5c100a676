using System;
using System.Collections.Generic;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class TileMap
{
    /// <summary>
    /// Cells across (x) and down (y).
    /// </summary>
    public int Width() => width;

    public int Height() => height;

    /// <summary>
    /// The wall grid, indexed [x, y]: 0 is open floor, anything else blocks. Walls and jxp are
    /// the names other classes read it by.
    /// </summary>
    public int[,] Walls => grid;

    public int[,] jxp => grid;

    /// <summary>
    /// What the player has seen of each cell, indexed [x, y]. Tiles, Kinds, Floors and kam all
    /// read the same array.
    /// </summary>
    public TileKind[,] Tiles
    {
        get => Cells;
        set => Cells = value;
    }

    public TileKind[,] Kinds => Cells;

    public TileKind[,] Floors => Cells;

    public TileKind[,] kam => Cells;

    /// <summary>
    /// True once the map has been built; IsLoaded and IsReady are read before any cell is used.
    /// </summary>
    public bool IsLoaded => IsBuilt;

    public bool IsReady => IsBuilt;

    /// <summary>
    /// The biome behaviour whose textures RefreshThemeTextures last loaded, as the behaviour's
    /// integer value; -1 is no theme. Default, the starting value, matches neither, so the first
    /// refresh always runs.
    /// </summary>
    private enum TileVariant
    {
        Default = int.MinValue
    }

    /// <summary>
    /// The texture a placed decoration names, through the shared texture cache. A null or empty
    /// key gives null, and so does a name that does not load.
    /// </summary>
    private Texture2D ResolveTexture(string key)
    {
        if (string.IsNullOrEmpty(key)) return null;
        return textures?.GetCachedTexture(key);
    }

    /// <summary>
    /// Fills Elevations with a region type from 0 to 3 per cell, taken from the nearest of a set
    /// of random seed points. With Seed 0 the points come from the map size alone, so maps of
    /// equal size get the same regions.
    /// </summary>
    public void AssignBiomes()
    {
        Elevations = new int[width, height];
        // The int products wrap in the default unchecked context.
        int seed = Seed != 0 ? Seed : width * 73856093 ^ height * 19349663;
        Random random = new Random(seed);
        // One seed point per about 250 cells, at least 4 per map.
        int seedCount = Math.Max(4, width * height / 250);
        int[] seedX = new int[seedCount];
        int[] seedY = new int[seedCount];
        int[] seedType = new int[seedCount];
        for (int i = 0; i < seedCount; i++)
        {
            seedX[i] = random.Next(width);
            seedY[i] = random.Next(height);
            seedType[i] = random.Next(4);
        }
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                int bestType = 0;
                long bestDistance = long.MaxValue;
                for (int i = 0; i < seedCount; i++)
                {
                    long dx = x - seedX[i], dy = y - seedY[i];
                    long distance = dx * dx + dy * dy;
                    // Strict < gives a tie to the seed point with the lower index.
                    if (distance < bestDistance)
                    {
                        bestDistance = distance;
                        bestType = seedType[i];
                    }
                }
                Elevations[x, y] = bestType;
            }
        }
    }

    /// <summary>
    /// What one DrawMap pass draws with: the map and the batch, with the map's cell tests bound
    /// to them.
    /// </summary>
    private sealed class MapRenderer
    {
        public TileMap Map;
        public SpriteBatch Batch;

        internal bool HasZone(int x, int y) => Map.HasZone(x, y);

        internal float GetWalkability(int x, int y, ref BlockerState state) => Map.GetWalkability(x, y, ref state);

        internal bool IsLedgeX(int x, int y, ref BlockerState state) => Map.IsLedgeX(x, y, ref state);

        internal bool IsLedgeY(int x, int y, ref BlockerState state) => Map.IsLedgeY(x, y, ref state);

        internal bool IsFreeVisited(int x, int y, ref VisitedState state) => Map.IsFreeVisited(x, y, ref state);

        internal void DrawCloud(int layer, float time, float alpha, ref ColumnSeed column, ref RowSeed row, ref ParallaxLayer parallax) => Map.DrawCloud(layer, time, alpha, ref column, ref row, ref parallax, Batch);
    }

    /// <summary>
    /// Shared delegates for the map's sorts and filters, bound once so no call allocates a new
    /// one.
    /// </summary>
    private sealed class SortHelpers
    {
        public static readonly SortHelpers Instance = new SortHelpers();

        /// <summary>
        /// Orders by the cell's X + Y only, so props further down the screen draw later. Ties
        /// compare equal and List.Sort is unstable, so tied cells end in no fixed order.
        /// </summary>
        internal int CompareWeightedSums((Point Tile, int Index, float Scale) a, (Point Tile, int Index, float Scale) b)
        {
            return (a.Tile.X + a.Tile.Y).CompareTo(b.Tile.X + b.Tile.Y);
        }

        /// <summary>
        /// The same X + Y order for bare cells.
        /// </summary>
        internal int CompareCellSums(Point a, Point b)
        {
            return (a.X + a.Y).CompareTo(b.X + b.Y);
        }

        /// <summary>
        /// The same half-open box as MapBounds and the carving loops: x 8..81, y 44..117.
        /// </summary>
        internal bool IsInPlayableArea(Point cell)
        {
            return cell.X >= 8 && cell.X < 82 && cell.Y >= 44 && cell.Y < 118;
        }

        internal bool IsInPlayableBounds(Point cell)
        {
            return cell.X >= 8 && cell.X < 82 && cell.Y >= 44 && cell.Y < 118;
        }
    }
}
