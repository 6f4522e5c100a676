/*
 * Tracks fog of war and per-tile light intensity for the tile map, and picks a default map
 * position. UpdateLighting first demotes every Visible cell to Explored. It then lights tiles
 * around the player, an optional second position, each building and any extra points, using
 * recursive shadowcasting (CastLightAt → CastLightFrom → CastShadowOctant per octant), and grows
 * the lit area a few steps through open cells with SpreadVisibility. Finally it moves each tile's
 * intensity toward its new state. The methods share Cells (TileKind per tile), grid (non-zero
 * marks a blocking tile), intensities and the explored/discovered scratch buffers, so this order
 * is what lets unlit tiles fall back to Explored each update.
 */
using Microsoft.Xna.Framework;
using System;
using Effects2;
using App.Rendering;
using System.Collections.Generic;
using Core;

namespace Core
{
    public partial class TileMap
    {
        /// <summary>
        /// Returns a pixel position in the map's interior: homePosition if one is set, otherwise
        /// the centre of the walkable cell nearest the map's middle.
        /// </summary>
        public Vector2 GetCenterPosition()
        {
            // With no grid or an empty map there is no cell to search, so a point one tile in from
            // the origin is returned.
            if (grid == null || width <= 0 || height <= 0)
            {
                return new Vector2(tileSize, tileSize);
            }
            if (homePosition.HasValue)
            {
                return homePosition.Value;
            }
            Point center = new Point(width / 2, height / 2);
            // Searching up to the larger dimension reaches far enough to cover the whole map from
            // its middle.
            Point openCell = FindNearestOpenCell(center, Math.Max(width, height));
            // Converts the cell to its pixel centre. For example, with tileSize 32, cell (3,4)
            // gives (3*32+16, 4*32+16) = (112,144).
            return new Vector2(openCell.X * tileSize + (float)tileSize / 2f, openCell.Y * tileSize + (float)tileSize / 2f);
        }

        /// <summary>
        /// Tests the origin and then rings of growing Manhattan distance, returning the first
        /// walkable cell it finds. Within a ring, lower X is tried first, and for each X the cell
        /// below is tried before the one above.
        /// </summary>
        public Point FindNearestOpenCell(Point origin, int maxRadius = 12)
        {
            if (IsWalkable(origin))
            {
                return origin;
            }
            for (int radius = 1; radius <= maxRadius; radius++)
            {
                for (int dx = -radius; dx <= radius; dx++)
                {
                    // dy makes |dx|+|dy| equal radius, so each pass covers a diamond ring. For
                    // example, at radius 2, dx=-1 gives dy=1 and the candidates (-1,+1) and
                    // (-1,-1). At dx=±radius, dy is 0 and both candidates are the same cell.
                    int dy = radius - Math.Abs(dx);
                    foreach (Point candidate in new Point[2]
                    {
                        new Point(origin.X + dx, origin.Y + dy),
                        new Point(origin.X + dx, origin.Y - dy)
                    })
                    {
                        if (IsWalkable(candidate))
                        {
                            return candidate;
                        }
                    }
                }
            }
            // If nothing walkable lies within maxRadius, the map centre is returned, not origin,
            // and it may itself be unwalkable.
            return new Point(width / 2, height / 2);
        }

        public void UpdateLighting(Vector2 playerPosition, List<Building> buildings, Vector2? secondaryPosition = null, List<Vector2> extraLights = null)
        {
            // While locked or editing, no cell state or intensity changes.
            if (IsLocked() || IsEditing())
            {
                return;
            }
            // Cells not relit below stay Explored, which keeps the memory of seen tiles while
            // dropping current sight.
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (Cells[x, y] == TileKind.Visible)
                    {
                        Cells[x, y] = TileKind.Explored;
                    }
                }
            }
            // Light radii are Manhattan distances in tiles: 6 for the player and the second
            // position, 5 for buildings and 3 for extra lights.
            CastLightAt(playerPosition, 6);
            if (secondaryPosition.HasValue)
            {
                CastLightAt(secondaryPosition.Value, 6);
            }
            foreach (Building building in buildings)
            {
                CastLightAt(building.Position, 5);
            }
            if (extraLights != null)
            {
                foreach (Vector2 light in extraLights)
                {
                    CastLightAt(light, 3);
                }
            }
            // Spreading runs after all light sources so it grows from their combined lit area.
            SpreadVisibility(3);
            // The fade step scales with GameSession.DefaultScale. With a scale of 1 the step is
            // 1.3, so an unexplored tile at 0.1 reaches the clamp of 1 in a single update.
            float step = 1.3f * GameSession.DefaultScale;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    switch (Cells[x, y])
                    {
                        case TileKind.Visible:
                            intensities[x, y] = MathHelper.Clamp(intensities[x, y] + step, 0f, 1f);
                            continue;
                        case TileKind.Explored:
                            intensities[x, y] = MathHelper.Clamp(intensities[x, y] - step, 0.5f, 0.5f);
                            continue;
                        case TileKind.Unexplored:
                            // Unexplored tiles are held at a fixed dim level instead of being
                            // faded.
                            intensities[x, y] = 0.1f;
                            continue;
                        default:
                            continue;
                    }
                }
            }
        }

        private void CastLightAt(Vector2 position, int radius)
        {
            // Converts pixels to tile indices by truncation. Points outside the map are ignored
            // and cast no light.
            int tileX = (int)(position.X / tileSize);
            int tileY = (int)(position.Y / tileSize);
            if (tileX >= 0 && tileY >= 0 && tileX < width && tileY < height)
            {
                CastLightFrom(tileX, tileY, radius);
            }
        }

        /// <summary>
        /// Grows Visible cells outward by up to steps rings of neighbours, but only into cells
        /// whose grid value is 0. Blocking cells are neither lit nor spread through.
        /// </summary>
        private void SpreadVisibility(int steps)
        {
            if (steps <= 0 || Cells == null)
            {
                return;
            }
            // The explored and discovered arrays act as two reusable frontier buffers. They are
            // reallocated only when the map size no longer matches.
            if (explored == null || explored.GetLength(0) != width || explored.GetLength(1) != height)
            {
                explored = new bool[width, height];
                discovered = new bool[width, height];
            }
            bool[,] current = explored;
            bool[,] next = discovered;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // The first frontier is every cell visible after light casting.
                    current[x, y] = Cells[x, y] == TileKind.Visible;
                }
            }
            int[,] offsets = NeighborOffsets8;
            for (int step = 0; step < steps; step++)
            {
                // Cells marked in this step go into next, not current, so one step expands them by
                // exactly one ring.
                Array.Clear(next, 0, next.Length);
                bool changed = false;
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (!current[x, y])
                        {
                            continue;
                        }
                        for (int i = 0; i < offsets.GetLength(0); i++)
                        {
                            int nx = x + offsets[i, 0];
                            int ny = y + offsets[i, 1];
                            // The check that a cell is not already Visible adds each cell to a
                            // frontier at most once and keeps the spread from looping back.
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height && grid[nx, ny] == 0 && Cells[nx, ny] != TileKind.Visible)
                            {
                                Cells[nx, ny] = TileKind.Visible;
                                next[nx, ny] = true;
                                changed = true;
                            }
                        }
                    }
                }
                // If a step adds nothing, later steps cannot add anything either, so the loop
                // stops early.
                if (!changed)
                {
                    break;
                }
                // Swaps the buffers so that this step's new cells become the frontier. The old
                // frontier is cleared at the start of the next step.
                bool[,] swap = next;
                next = current;
                current = swap;
            }
        }

        private void CastLightFrom(int x, int y, int radius)
        {
            // The source tile is lit on its own because the octant scans begin at row 1.
            Illuminate(x, y);
            for (int octant = 0; octant < 8; octant++)
            {
                CastShadowOctant(x, y, 1, 1.0, 0.0, radius, octant);
            }
        }

        private void Illuminate(int x, int y)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                Cells[x, y] = TileKind.Visible;
            }
        }

        /// <summary>
        /// Anything outside the map counts as blocking, which stops the shadow scans at the map
        /// edge.
        /// </summary>
        private bool IsBlocked(int x, int y)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
            {
                return true;
            }
            return grid[x, y] != 0;
        }

        /// <summary>
        /// Scans one octant row by row. It lights cells between startSlope and endSlope, and
        /// whenever a wall begins it recurses for the open wedge before that wall and then narrows
        /// the slope range.
        /// </summary>
        private void CastShadowOctant(int originX, int originY, int startRow, double startSlope, double endSlope, int radius, int octant)
        {
            if (startSlope < endSlope)
            {
                return;
            }
            for (int row = startRow; row <= radius; row++)
            {
                int blocked = 0;
                double nextStart = startSlope;
                int dx = -row;
                int dy = -row;
                while (dx <= 0)
                {
                    int mapX = originX + OctantX(dx, dy, octant);
                    int mapY = originY + OctantY(dx, dy, octant);
                    // These are the slopes of the cell's far and near corners. For example, at row
                    // 1, dx=-1 (dy=-1) gives left 3 and right 1/3, and dx=0 gives left 1 and right
                    // -1/3.
                    double leftSlope = (dx - 0.5) / (dy + 0.5);
                    double rightSlope = (dx + 0.5) / (dy - 0.5);
                    // The cell lies wholly before the visible wedge, so it is skipped.
                    if (rightSlope > startSlope)
                    {
                        dx++;
                        continue;
                    }
                    // The cell lies past the wedge's end, so the rest of the row is in shadow.
                    if (leftSlope < endSlope)
                    {
                        break;
                    }
                    // Lighting is limited to a diamond. At radius 6 on row 6, only dx=0 qualifies,
                    // since |-6|+|-6| is 12. Walls are lit as well.
                    if (Math.Abs(dx) + Math.Abs(dy) <= radius)
                    {
                        Illuminate(mapX, mapY);
                    }
                    // Inside a run of walls, each further wall moves the next start slope past
                    // itself. The first open cell after the run resumes the scan from that slope.
                    if (blocked == 1)
                    {
                        if (IsBlocked(mapX, mapY))
                        {
                            nextStart = rightSlope;
                        }
                        else
                        {
                            blocked = 0;
                            startSlope = nextStart;
                        }
                    }
                    else if (IsBlocked(mapX, mapY) && row < radius)
                    {
                        // A wall starts a run. The open wedge before it is scanned deeper by
                        // recursion, and the current scan resumes only after the wall. Walls on
                        // the last row start no run, since there is no deeper row.
                        blocked = 1;
                        CastShadowOctant(originX, originY, row + 1, startSlope, leftSlope, radius, octant);
                        nextStart = rightSlope;
                    }
                    dx++;
                }
                // If the row ended inside a wall run, everything beyond is either shadowed or
                // already covered by recursion.
                if (blocked != 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Maps octant-local (dx,dy) to an X offset. Together with OctantY, each of the octants 0–7
        /// reflects or rotates the local scan, which runs upward with dx ≤ 0, into its own eighth
        /// of the circle. For example, octant 4 maps (-1,-2) to (1,2).
        /// </summary>
        private int OctantX(int dx, int dy, int octant)
        {
            int result;
            switch (octant)
            {
                case 0:
                    result = dx;
                    break;
                case 1:
                    result = dy;
                    break;
                case 2:
                    result = dy;
                    break;
                case 3:
                    result = dx;
                    break;
                case 4:
                    result = -dx;
                    break;
                case 5:
                    result = -dy;
                    break;
                case 6:
                    result = -dy;
                    break;
                case 7:
                    result = -dx;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Y counterpart of OctantX. The two switches must be kept in step, because each case pair
        /// forms one transform.
        /// </summary>
        private int OctantY(int dx, int dy, int octant)
        {
            int result;
            switch (octant)
            {
                case 0:
                    result = dy;
                    break;
                case 1:
                    result = dx;
                    break;
                case 2:
                    result = -dx;
                    break;
                case 3:
                    result = -dy;
                    break;
                case 4:
                    result = -dy;
                    break;
                case 5:
                    result = -dx;
                    break;
                case 6:
                    result = dx;
                    break;
                case 7:
                    result = dy;
                    break;
                default:
                    result = 0;
                    break;
            }
            return result;
        }
    }
}
