/*
 * Builds one of several tile layouts into the shared map state: the starter area, a
 * corridor-and-room level, a spiral maze, a plain 12x12 board and a lava level. Most generators
 * follow the same order: set IsBuilt and a layout flag, allocate grid, Obstacles, Cells and
 * intensities at the current size, fill them, clear the shared collections, carve the layout,
 * record named points, collect Openings from cells still holding 1, scatter decorations and props,
 * then call BuildRoomRects, BuildEdgeFlags and AssignBiomes. Openings is filled only after the
 * last change to grid, so it matches the final layout. The maze, board and lava layouts set their
 * own width and height, while the starter and room layouts keep the current size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using EvvaBex;
using Effects2;

namespace Core
{
    public partial class TileMap
    {
        /// <summary>
        /// Generates the starting spawn area map.
        /// </summary>
        private void BuildStarterLayout()
        {
            // Keeps the current width and height; the carves below reach column 56 and row 45.
            IsBuilt = true;

            // New arrays replace the previous layout's, so cells from an earlier, larger map do
            // not carry over; Obstacles is left all zero.
            grid = new int[width, height];
            Obstacles = new byte[width, height];
            Cells = new TileKind[width, height];
            intensities = new float[width, height];

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    // Every cell starts at 1, so Openings later holds exactly the cells that
                    // carving leaves at 1.
                    grid[i, j] = 1;
                    Cells[i, j] = TileKind.A;
                    intensities[i, j] = 0f;
                }
            }

            decorations.Clear();
            floorTextures.Clear();
            Highlights.Clear();
            Props.Clear();
            blockedTiles.Clear();
            Markers.Clear();
            Openings.Clear();
            DecorBounds.Clear();
            Connectors.Clear();

            // The left block covers columns 3..16 and the right block columns 43..56, both on rows
            // 14..45; the 26x11 band covers columns 17..42 on rows 24..34, filling the gap between
            // them with no overlap.
            CarveRegion(3, 14, 14, 32);
            CarveRegion(43, 14, 14, 32);
            CarveRegion(17, 24, 26, 11);
            // Must run after carving, because it reads grid to build Openings and to place
            // overlays.
            BuildStartRoom();
            BuildRoomRects();
            BuildEdgeFlags();
            AssignBiomes();
        }

        public void BuildStartRoom()
        {
            // The rectangles mirror the carved regions: ViewBounds2 is the middle band,
            // InnerBounds the left block and OuterBounds the right block. The sample points on row
            // 29 lie in the left and right blocks at a row that the band also covers.
            SetIsDirty(true);

            SetViewBounds2(new Rectangle(17, 24, 26, 11));
            SetCameraBounds(new Rectangle(3, 12, 25, 36));
            SetSafeArea(new Rectangle(32, 12, 25, 36));
            SetInnerBounds(new Rectangle(3, 14, 14, 32));
            SetOuterBounds(new Rectangle(43, 14, 14, 32));
            SetSampleOrigin(new Point(5, 29));
            SetSampleEnd(new Point(54, 29));
            SetStepSize(new Point(21, 29));
            SetGridOffset(new Point(38, 29));

            Point[] px = new[]
            {
                new Point(7, 26), new Point(7, 33), new Point(10, 26), new Point(10, 33)
            };
            Point[] py = new[]
            {
                new Point(52, 26), new Point(52, 33), new Point(49, 26), new Point(49, 33)
            };
            Connectors.Clear();
            // Odd indices take px and even indices take py, so the list alternates right and left:
            // i=0 gives (52,26), i=1 gives (7,26), i=2 gives (52,33), i=3 gives (7,33).
            for (int i = 0; i < 8; i++)
                Connectors.Add(i % 2 == 1 ? px[i / 2] : py[i / 2]);

            Openings.Clear();
            // Guards callers that reach this public method before any grid has been allocated.
            if (grid != null)
            {
                for (int x = 0; x < width; x++)
                    for (int y = 0; y < height; y++)
                        if (grid[x, y] == 1) Openings.Add(new Point(x, y));
            }

            blockedTiles.Clear();
            // These four are the corner tiles of the middle band (columns 17..42, rows 24..34).
            MarkBlocked(17, 24);
            MarkBlocked(17, 34);
            MarkBlocked(42, 24);
            MarkBlocked(42, 34);
            // Columns where (x-17)%7 is 3 are 20, 27, 34 and 41, and each is blocked on both the
            // band's top and bottom rows.
            for (int x = 17; x <= 42; x++)
                if ((x - 17) % 7 == 3) { MarkBlocked(x, 24); MarkBlocked(x, 34); }
            // Rows 14 and 45 are the first and last rows of the side blocks, and the pairs 6/13
            // and 46/53 sit inside the left and right blocks.
            MarkBlocked(6, 14);
            MarkBlocked(13, 14);
            MarkBlocked(6, 45);
            MarkBlocked(13, 45);
            MarkBlocked(46, 14);
            MarkBlocked(53, 14);
            MarkBlocked(46, 45);
            MarkBlocked(53, 45);

            // Placement reads the final grid, so this stays the last step.
            overlays = PropPlacer.GeneratePlacements(grid);
        }

        public void GenerateRoomLevel()
        {
            IsBuilt = true;

            SetMarked(true);

            grid = new int[width, height];
            Obstacles = new byte[width, height];
            Cells = new TileKind[width, height];
            intensities = new float[width, height];

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    grid[i, j] = 1;
                    Cells[i, j] = TileKind.A;
                    intensities[i, j] = 0f;
                }
            }

            decorations.Clear();
            floorTextures.Clear();
            Highlights.Clear();
            Props.Clear();
            FarPoints.Clear();
            blockedTiles.Clear();
            Markers.Clear();
            Openings.Clear();
            DecorBounds.Clear();
            Connectors.Clear();
            GetZones().Clear();

            // Top rows of the four corridors; each corridor is 5 rows tall, so they cover rows
            // 4..8, 22..26, 33..37 and 51..55.
            int[] roomTop = new[] { 4, 22, 33, 51 };
            ClearArea(3, roomTop[0], 54, 5);
            ClearArea(3, roomTop[3], 54, 5);
            ClearArea(17, roomTop[1], 24, 5);
            ClearArea(17, roomTop[2], 24, 5);
            // Side areas: columns 3..16 on rows 14..45 and columns 41..56 on rows 12..47. The same
            // rectangles become the visible and cull areas.
            ClearArea(3, 14, 14, 32);
            ClearArea(41, 12, 16, 36);
            SetVisibleArea(new Rectangle(3, 14, 14, 32));
            SetCullArea(new Rectangle(41, 12, 16, 36));

            // Short shafts joining the outer corridors to the side areas: rows 9..13 meet the left
            // area at row 14, and rows 48..50 leave the right area, which ends at row 47, to reach
            // the bottom corridor at row 51.
            ClearArea(6, 9, 4, 5);
            ClearArea(6, 46, 4, 5);
            ClearArea(50, 9, 4, 3);
            ClearArea(50, 48, 4, 3);

            // Three 2x2 blocks inside the right area; the fixed decorations set further down land
            // on these tiles.
            FillArea(53, 20, 2, 2);
            FillArea(53, 29, 2, 2);
            FillArea(53, 38, 2, 2);
            // DecorBounds maps a tile to its pixel rectangle; with a tileSize of 32, (48,16)
            // becomes (1536,512,32,32).
            Point[] chamberM = new[] { new Point(48, 16), new Point(48, 25), new Point(48, 34), new Point(48, 43) };
            foreach (var p in chamberM)
                DecorBounds[p] = new Rectangle(p.X * tileSize, p.Y * tileSize, tileSize, tileSize);
            // Each array holds one point per corridor, in the order top, upper middle, lower
            // middle, bottom, and all points sit on the corridor's middle row. For the upper
            // middle corridor (columns 17..40), Origin at 18 and Offset at 39 lie near its two
            // ends.
            Point[] chamberP = new[] { new Point(4, 6), new Point(18, 24), new Point(18, 35), new Point(4, 53) };
            Point[] chamberR = new[] { new Point(55, 6), new Point(39, 24), new Point(39, 35), new Point(55, 53) };
            Point[] chamberS = new[] { new Point(14, 6), new Point(25, 24), new Point(25, 35), new Point(14, 53) };
            Point[] chamberT = new[] { new Point(45, 6), new Point(32, 24), new Point(32, 35), new Point(45, 53) };

            Rectangle[] corridorRooms = new[]
            {
                new Rectangle(3, roomTop[0], 54, 5), new Rectangle(17, roomTop[1], 24, 5),
                new Rectangle(17, roomTop[2], 24, 5), new Rectangle(3, roomTop[3], 54, 5),
            };
            for (int i = 0; i < 4; i++)
            {
                // Zone i pairs corridorRooms[i] with the i-th entry of every chamber array, so
                // those arrays must stay in the same order.
                GetZones().Add(new LayoutMetrics
                {
                    Index = i,
                    Bounds = corridorRooms[i],
                    Origin = chamberP[i],
                    Offset = chamberR[i],
                    Anchor = chamberS[i],
                    Pivot = chamberT[i],
                    Corner = chamberM[i]
                });
            }

            // Columns 17 and 40 are the end columns of the middle corridors, and each is reserved
            // on that corridor's top and bottom rows.
            MarkReserved(17, roomTop[1]);
            MarkReserved(17, roomTop[1] + 4);
            MarkReserved(17, roomTop[2]);
            MarkReserved(17, roomTop[2] + 4);
            MarkReserved(40, roomTop[1]);
            MarkReserved(40, roomTop[1] + 4);
            MarkReserved(40, roomTop[2]);
            MarkReserved(40, roomTop[2] + 4);
            // These are the tiles where each shaft meets its side area: row 13 is the last shaft
            // row above the left area and row 46 the first below it.
            MarkReserved(6, 13);
            MarkReserved(9, 13);
            MarkReserved(6, 46);
            MarkReserved(9, 46);
            MarkReserved(50, 11);
            MarkReserved(53, 11);
            MarkReserved(50, 48);
            MarkReserved(53, 48);

            // For every corridor, a tile in each seventh column on the top or bottom row is
            // reserved when the cell beyond that row still holds 1. For the top corridor (columns
            // 3..56) the checked columns are 6, 13, 20, ..., 55. Column 6 on the bottom row is
            // skipped because the shaft at columns 6..9 starting at row 9 changes that cell.
            for (int i = 0; i < 4; i++)
            {
                Rectangle corridor = corridorRooms[i];
                int top = corridor.Y;
                int bottom = corridor.Y + corridor.Height - 1;
                for (int col = corridor.X; col < corridor.X + corridor.Width; col++)
                {
                    if ((col - corridor.X) % 7 != 3) continue;
                    // The bounds test keeps the neighbour row inside the grid; columns are always
                    // inside because they come from the corridor rectangles.
                    if (top - 1 >= 0 && grid[col, top - 1] == 1) MarkReserved(col, top);
                    if (bottom + 1 < height && grid[col, bottom + 1] == 1) MarkReserved(col, bottom);
                }
            }

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    if (grid[x, y] == 1) Openings.Add(new Point(x, y));

            // A fixed seed gives the same scatter on every run, as long as the cells are visited
            // in the same order and the number of draws does not change.
            Random doodadRandom = new Random(20260811);
            // These are set before the random pass, and the ContainsKey test below keeps the pass
            // from overwriting them.
            decorations[new Point(53, 20)] = PickRandomTexture(doodadRandom);
            decorations[new Point(54, 29)] = PickRandomTexture(doodadRandom);
            decorations[new Point(53, 38)] = PickRandomTexture(doodadRandom);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Point p = new Point(x, y);
                    if (grid[x, y] == 1)
                    {
                        // NextDouble is evaluated before ContainsKey, so each 1 cell takes a draw
                        // whether or not it already has a decoration; this keeps the random
                        // sequence aligned.
                        if (doodadRandom.NextDouble() <= 0.06 && !decorations.ContainsKey(p))
                            decorations[p] = PickRandomTexture(doodadRandom);
                        continue;
                    }

                    // Props are denser (10%) inside the two side areas given to SetVisibleArea and
                    // SetCullArea, and sparser (4%) elsewhere.
                    double chance = x >= 3 && x <= 16 && y >= 14 && y <= 45
                        || x >= 41 && x <= 56 && y >= 12 && y <= 47 ? 0.10 : 0.04;
                    if (doodadRandom.NextDouble() <= chance && !blockedTiles.Contains(p))
                    {
                        // The second draw happens only when the chance test passes, and a null
                        // texture leaves the tile without a prop.
                        Texture2D atlas = doodadRandom.Next(6) switch
                        {
                            0 => textures.GetTexture69(), 1 => textures.GetTexture70(), 2 => textures.GetTexture71(), 3 => textures.GetTexture72(), 4 => textures.GetSprite01(), _ => textures.GetSprite02(),
                        };
                        if (atlas is not null) Props[p] = atlas;
                    }
                }
            }

            // The centre of tile (10,30), inside the left area; with a tileSize of 32 this is
            // (336,976).
            homePosition = new Vector2(10 * tileSize + tileSize / 2f, 30 * tileSize + tileSize / 2f);
            BuildRoomRects();
            BuildEdgeFlags();
            AssignBiomes();
        }

        public void GenerateMazeLevel()
        {
            IsBuilt = true;

            SetLocked(true);

            // The maze always uses 30x30, replacing any earlier size before the arrays are
            // allocated.
            width = 30;
            height = 30;

            grid = new int[width, height];
            Obstacles = new byte[width, height];
            Cells = new TileKind[width, height];
            intensities = new float[width, height];

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    grid[i, j] = 1;
                    Cells[i, j] = TileKind.B;
                    intensities[i, j] = 1f;
                }
            }

            decorations.Clear();
            floorTextures.Clear();
            Highlights.Clear();
            Props.Clear();
            FarPoints.Clear();
            blockedTiles.Clear();
            Markers.Clear();
            Openings.Clear();
            DecorBounds.Clear();
            Connectors.Clear();
            GetZones().Clear();
            GetRevealedCells().Clear();
            GetHiddenCells().Clear();

            // These bounds shrink by 6 after each leg, which makes the path spiral inward. Traced:
            // (3,3), (26,3), (26,26), (3,26), (3,9), (20,9), (20,20), (9,20). At that point bottom
            // becomes 14, which is less than top (15), so the loop stops.
            int left = 3;
            int top = 3;
            int right = width - 4;
            int bottom = height - 4;
            List<Point> path = new List<Point>();
            Point current = new Point(left, top);
            path.Add(current);
            do
            {
                current = new Point(right, current.Y);
                path.Add(current);
                top += 6;
                if (top > bottom) break;

                current = new Point(current.X, bottom);
                path.Add(current);
                right -= 6;
                if (right < left) break;

                current = new Point(left, current.Y);
                path.Add(current);
                bottom -= 6;
                if (bottom < top) break;

                current = new Point(current.X, top);
                path.Add(current);
                left += 6;
            }
            while (left <= right);

            Rectangle goalRoom = new Rectangle(8, 12, 7, 4);
            // Adds a final leg from (9,20) straight up to (9,14), so the path ends inside the goal
            // room (columns 8..14, rows 12..15).
            path.Add(new Point(path[path.Count - 1].X, goalRoom.Y + 2));

            HashSet<Point> corridor = new HashSet<Point>();
            for (int i = 1; i < path.Count; i++)
            {
                Point from = path[i - 1];
                Point to = path[i];
                int minX = Math.Min(from.X, to.X);
                int maxX = Math.Max(from.X, to.X);
                int minY = Math.Min(from.Y, to.Y);
                int maxY = Math.Max(from.Y, to.Y);
                // Each leg becomes two tiles wide: a horizontal leg also covers the row below it
                // and a vertical leg the column to its right. For example, (3,3) to (26,3) covers
                // columns 3..26 on rows 3..4.
                if (minY == maxY)
                    maxY++;
                else
                    maxX++;

                for (int x = minX; x <= maxX; x++)
                    for (int y = minY; y <= maxY; y++)
                        if (x >= 0 && y >= 0 && x < width && y < height)
                            corridor.Add(new Point(x, y));
            }

            foreach (Point cell in corridor)
            {
                // Cells on the path are recorded as hidden, while the widening and the goal room
                // below are recorded as revealed.
                grid[cell.X, cell.Y] = 0;
                GetHiddenCells().Add(cell);
            }

            // Goal room cells already on the path are left out of the revealed set, so the two
            // sets do not overlap there.
            for (int x = goalRoom.Left; x < goalRoom.Right; x++)
            {
                for (int y = goalRoom.Top; y < goalRoom.Bottom; y++)
                {
                    Point cell = new Point(x, y);
                    grid[x, y] = 0;
                    if (!corridor.Contains(cell))
                        GetRevealedCells().Add(cell);
                }
            }

            // Widening adds one tile on every side, but never on the outermost ring of the grid.
            // Rings of the spiral are 6 apart, so rows 3..4 widen to 2..5 and rows 9..10 widen to
            // 8..11, which leaves rows 6..7 at 1 as a two-tile wall.
            foreach (Point cell in corridor)
            {
                for (int dir = 0; dir < 4; dir++)
                {
                    int dx = dir == 0 ? 1 : dir == 1 ? -1 : 0;
                    int dy = dir == 2 ? 1 : dir == 3 ? -1 : 0;
                    Point next = new Point(cell.X + dx, cell.Y + dy);
                    if (next.X >= 1 && next.Y >= 1 && next.X < width - 1 && next.Y < height - 1 && grid[next.X, next.Y] == 1)
                    {
                        // Clearing the cell at once means a neighbour shared by two path cells is
                        // added to the revealed set only once.
                        grid[next.X, next.Y] = 0;
                        GetRevealedCells().Add(next);
                    }
                }
            }

            // (11,14) lies inside the goal room.
            SetAnchor(new Point(11, 14));
            ReserveFreeTile(2, 3);
            ReserveFreeTile(3, 2);
            ReserveFreeTile(27, 2);
            ReserveFreeTile(27, 27);
            ReserveFreeTile(2, 27);
            ReserveFreeTile(22, 9);
            ReserveFreeTile(22, 20);
            ReserveFreeTile(5, 20);
            ReserveFreeTile(8, 16);
            ReserveFreeTile(11, 16);
            // (8,12) and (14,12) are the goal room's top corners.
            ReserveFreeTile(8, 12);
            ReserveFreeTile(14, 12);

            // path[0] is always (3,3), the outer start of the spiral.
            Point entrance = path[0];
            DecorBounds[entrance] = new Rectangle(entrance.X * tileSize, entrance.Y * tileSize, tileSize, tileSize);

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    if (grid[x, y] == 1) Openings.Add(new Point(x, y));

            // As in the room level, the fixed seed and the visiting order together fix the
            // scatter.
            Random doodadRandom = new Random(20260819);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Point p = new Point(x, y);
                    if (grid[x, y] == 1)
                    {
                        if (doodadRandom.NextDouble() <= 0.04)
                            decorations[p] = PickRandomTexture(doodadRandom);
                    }
                    else
                    {
                        // Props are denser (10%) in the goal room and sparser (5%) on the rest of
                        // the open floor.
                        double chance = goalRoom.Contains(p) ? 0.10 : 0.05;
                        if (doodadRandom.NextDouble() <= chance)
                        {
                            Texture2D atlas = doodadRandom.Next(6) switch
                            {
                                0 => textures.GetTexture69(), 1 => textures.GetTexture70(), 2 => textures.GetTexture71(), 3 => textures.GetTexture72(), 4 => textures.GetSprite01(), _ => textures.GetSprite02(),
                            };
                            if (atlas is not null) Props[p] = atlas;
                        }
                    }
                }
            }

            // The centre of tile (13,13), inside the goal room.
            homePosition = new Vector2(13 * tileSize + tileSize / 2f, 13 * tileSize + tileSize / 2f);
            BuildRoomRects();
            BuildEdgeFlags();
            AssignBiomes();
        }

        /// <summary>
        /// Leaves a 12x12 grid of 0, every cell in BoardCells and every other collection empty.
        /// Unlike the other layouts it rebuilds no Openings, room rects, edge flags or biomes.
        /// </summary>
        public void ResetTiles2()
        {
            IsBuilt = true;

            SetHovered(true);

            width = 12;
            height = 12;

            grid = new int[width, height];
            Obstacles = new byte[width, height];
            Cells = new TileKind[width, height];
            intensities = new float[width, height];

            // Cleared before the loop so the list ends with exactly 144 cells.
            boardCells.Clear();
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    grid[i, j] = 0;
                    Cells[i, j] = TileKind.B;
                    intensities[i, j] = 1f;
                    // Points are added column by column, so (i,j) sits at index i*12+j; for
                    // example, (2,5) is at index 29.
                    boardCells.Add(new Point(i, j));
                }
            }

            decorations.Clear();
            floorTextures.Clear();
            Highlights.Clear();
            Props.Clear();
            FarPoints.Clear();
            blockedTiles.Clear();
            Markers.Clear();
            Openings.Clear();
            DecorBounds.Clear();
            Connectors.Clear();
            GetZones().Clear();
            GetRevealedCells().Clear();
            GetHiddenCells().Clear();
        }

        public void GenerateLavaLevel()
        {
            IsBuilt = true;

            SetEditing(true);

            Biome = RoguelikeBiome.Lava;
            // The lava map always uses 90x120 and starts with every cell set to 2, not 1.
            width = 90;
            height = 120;

            grid = new int[width, height];
            Obstacles = new byte[width, height];
            Cells = new TileKind[width, height];
            intensities = new float[width, height];

            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    grid[i, j] = 2;
                    Cells[i, j] = TileKind.B;
                    intensities[i, j] = 1f;
                }
            }

            decorations.Clear();
            floorTextures.Clear();
            Highlights.Clear();
            Props.Clear();
            FarPoints.Clear();
            blockedTiles.Clear();
            Markers.Clear();
            Openings.Clear();
            DecorBounds.Clear();
            Connectors.Clear();
            GetZones().Clear();
            GetRevealedCells().Clear();
            GetHiddenCells().Clear();

            // The origin is the centre of tile (22,18), and the parallax distance of 12 tiles
            // matches the radius of the disk cleared below.
            SetOrigin(new Vector2(22.5f * tileSize, 18.5f * tileSize));
            SetParallax(12f * tileSize);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    float dx = x - 22;
                    float dy = y - 18;
                    // Cells within 12 tiles of (22,18) are set to 0. (34,18) is inside (144),
                    // while (31,26) is outside (81+64=145).
                    if (dx * dx + dy * dy <= 144f)
                        grid[x, y] = 0;
                }
            }

            // A 20x3 strip covering columns 4..23 on rows 32..34; SetViewBounds below gives the
            // same rectangle in pixels.
            for (int x = 4; x <= 23; x++)
                for (int y = 32; y <= 34; y++)
                    grid[x, y] = 0;

            // The values below are tile centres (n+0.5 tiles) along the strip's middle row 33, and
            // SetCell(23,33) is the strip's right end.
            SetLastPosition(new Vector2(22.5f * tileSize, 33.5f * tileSize));
            SetVelocity(new Vector2(5.5f * tileSize, 33.5f * tileSize));
            SetCell(new Point(23, 33));
            SetTarget(new Vector2(14.5f * tileSize, 33.5f * tileSize));
            SetOffset(new Vector2(44.5f * tileSize, 28.5f * tileSize));
            SetViewBounds(new Rectangle(4 * tileSize, 32 * tileSize, 20 * tileSize, 3 * tileSize));

            // Fixed tiles around the disk centre (22,18); FocusTile is the centre itself.
            SetMinTile(new Point(22, 13));
            SetBaseTile(new Point(17, 16));
            SetLastTile(new Point(27, 16));
            SetMaxTile(new Point(25, 22));
            SetAnchorTile(new Point(19, 22));
            SetFocusTile(new Point(22, 18));
            SetOffset2(new Vector2(22 * tileSize + tileSize / 2f, 20 * tileSize + tileSize / 2f));

            HashSet<Point> spokePoints = new HashSet<Point>();
            // Sixteen evenly spaced points at radius 11.2, rounded to tiles; at angle 0 this gives
            // (33,18). Only points on 0 cells are blocked, and spokePoints.Add returns false for a
            // duplicate rounding, so no tile is added twice.
            for (int i = 0; i < 16; i++)
            {
                float angle = MathF.PI * 2f * i / 16f;
                int hx = 22 + (int)Math.Round(Math.Cos(angle) * 11.2f);
                int hy = 18 + (int)Math.Round(Math.Sin(angle) * 11.2f);
                Point p = new Point(hx, hy);
                if (hx >= 0 && hy >= 0 && hx < width && hy < height && grid[hx, hy] == 0 && spokePoints.Add(p))
                    blockedTiles.Add(p);
            }
            Point[] cardinalMarkers = new[] { GetMinTile(), GetBaseTile(), GetLastTile(), GetMaxTile(), GetFocusTile() };
            foreach (Point cardinal in cardinalMarkers)
            {
                // Each marker is one step outward from its tile, away from (22,18). A zero sign is
                // replaced by +1 for x and -1 for y: MinTile (22,13) gives (23,12), and FocusTile
                // (22,18) gives (23,17).
                Point step = new Point(Math.Sign(cardinal.X - 22), Math.Sign(cardinal.Y - 18));
                Point marker = new Point(cardinal.X + (step.X == 0 ? 1 : step.X), cardinal.Y + (step.Y == 0 ? -1 : step.Y));
                // There is no bounds test here; each marker lies one tile from a fixed tile near
                // the centre, well inside 90x120.
                if (grid[marker.X, marker.Y] == 0 && spokePoints.Add(marker)) blockedTiles.Add(marker);
            }

            for (int i = 0; i < 8; i++)
            {
                // Eight points at radius 10.4, turned by PI/16 so they fall between the spokes;
                // i=0 gives (32,20). Points already blocked or already in DecorBounds are skipped.
                float angle = MathF.PI * 2f * i / 8f + MathF.PI / 16f;
                int hx = 22 + (int)Math.Round(Math.Cos(angle) * 10.4f);
                int hy = 18 + (int)Math.Round(Math.Sin(angle) * 10.4f);
                Point p = new Point(hx, hy);
                if (hx >= 0 && hy >= 0 && hx < width && hy < height && grid[hx, hy] == 0 && !blockedTiles.Contains(p) && !DecorBounds.ContainsKey(p))
                    DecorBounds[p] = new Rectangle(hx * tileSize, hy * tileSize, tileSize, tileSize);
            }

            // A 9x22 block on columns 40..48 and rows 10..31, set to 1 after the disk work; it
            // lies outside the disk, whose rightmost column is 34.
            for (int x = 40; x <= 48; x++)
                for (int y = 10; y <= 31; y++)
                    if (x >= 0 && y >= 0 && x < width && y < height)
                        grid[x, y] = 1;

            // Runs over the whole map before Openings is collected, so Openings reflects any
            // changes it makes.
            ReserveNearby(0, 0, width, height);

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    if (grid[x, y] == 1) Openings.Add(new Point(x, y));

            Random doodadRandom = new Random(20260823);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    var p = new Point(x, y);
                    // Only cells at 1 or 0 draw from the generator; cells at 2 take no draw,
                    // because the grid test comes before NextDouble.
                    if (grid[x, y] == 1)
                    {
                        if (doodadRandom.NextDouble() <= 0.03)
                            decorations[p] = PickRandomTexture(doodadRandom);
                    }
                    else if (grid[x, y] == 0 && doodadRandom.NextDouble() <= 0.05)
                    {
                        Texture2D atlas = doodadRandom.Next(6) switch
                        {
                            0 => textures.GetTexture69(), 1 => textures.GetTexture70(), 2 => textures.GetTexture71(), 3 => textures.GetTexture72(), 4 => textures.GetSprite01(), _ => textures.GetSprite02(),
                        };
                        if (atlas is not null) Props[p] = atlas;
                    }
                }
            }

            // The centre of tile (22,18), the middle of the disk.
            homePosition = new Vector2(22 * tileSize + tileSize / 2f, 18 * tileSize + tileSize / 2f);

            // Marks the two-tile border around the map: 90*120 - 86*116 = 824 cells.
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                    if (x < 2 || y < 2 || x >= width - 2 || y >= height - 2) Markers.Add(new Point(x, y));

            Decorate();
            // Unlike the fixed-seed scatter above, this call receives Environment.TickCount, which
            // differs between runs.
            BuildMap(System.Environment.TickCount);
            BuildRoomRects();
            BuildEdgeFlags();
            AssignBiomes();
        }
    }
}
