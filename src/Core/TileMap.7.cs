using System;
using System.Collections.Generic;
using Effects2;
using Microsoft.Xna.Framework;

namespace Core;

public partial class TileMap
{
    /// <summary>
    /// The side of one square cell in world units, the same value as GetTileSize. The short forms
    /// B, CellSize and GetCellSize are the names other classes read it by.
    /// </summary>
    public int TileSize() => tileSize;

    public int B() => tileSize;

    public int CellSize() => tileSize;

    public int GetCellSize() => tileSize;

    /// <summary>
    /// Cells across (x) and down (y). A and a are the short names of the same two counts.
    /// </summary>
    public int Width() => width;

    public int Height() => height;

    public int A() => width;

    public int a() => height;

    /// <summary>
    /// Whether the world point lies on a blocked cell; see IsBlockedAt.
    /// </summary>
    public bool A(float worldX, float worldY) => IsBlockedAt(worldX, worldY);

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
    public TileKind[,] Tiles => Cells;

    public TileKind[,] Kinds => Cells;

    public TileKind[,] Floors => Cells;

    public TileKind[,] kam => Cells;

    /// <summary>
    /// True once the map has been built; IsLoaded and IsReady are read before any cell is used.
    /// </summary>
    public bool IsLoaded => IsBuilt;

    public bool IsReady => IsBuilt;

    public List<LayoutMetrics> Zones() => GetZones();

    /// <summary>
    /// The open cell nearest to origin within maxRadius cells; see FindNearestOpenCell.
    /// </summary>
    public Point FindNearestOpen(Point origin, int maxRadius = 12) => FindNearestOpenCell(origin, maxRadius);

    public Point FindOpenCell(Point origin, int maxRadius = 12) => FindNearestOpenCell(origin, maxRadius);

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
