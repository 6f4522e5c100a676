/*
 * Fills a DungeonMap's grids either from a file, through MapLoader and a MapRenderer, or from one
 * of several hard-coded layouts. The generators share one sequence: set IsGenerated and a mode
 * flag, size the grid, allocate Tiles, Blockers, Tiles2 and lightLevels, fill defaults, clear the
 * shared overlay collections, then carve open cells. Tile value 1 is wall and 0 is open. Spawn
 * rectangles go into AltRects, pickup points into Hotspots and wall cells into ReservedCells.
 * Decoration uses Random with fixed seeds, so a layout's scatter repeats while its draw order is
 * unchanged, and most generators end with BuildRoomBounds, BuildEdgeFlags and AssignBiomes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class DungeonMap
    {
        /// <summary>
        /// Load a map from a file.
        /// Uses the MapLoader to parse the file
        /// </summary>
        public void LoadMap2(string path, GraphicsDevice graphicsDevice)
        {
            // A null, empty or whitespace-only path returns at once and keeps the current map and
            // renderer.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }
            // Any exception from loading or from building the renderer is caught and dropped; if
            // Load itself throws, currentMap and fogLayer stay as they were.
            try
            {
                // Load receives null as its second argument, and its result is the map state the
                // renderer is built from.
                global::Gameplay.Ui.MapLoader.HazardState map = global::Gameplay.Ui.MapLoader.Load(path, null);

                // Dispose previous renderer if it exists
                fogLayer?.Dispose();

                currentMap = map;
                // The renderer is built from the same map object just stored in currentMap, so
                // both describe one map once this block completes.
                fogLayer = new global::Gameplay.Ui.MapRenderer(map, graphicsDevice);

                fogLayer.TextureNames = GetTextureNameSet();
            }
            catch (Exception)
            {
                // No handler.
            }
        }
        /// <summary>
        /// Builds a symmetric cross around the grid centre: an 8×8 inner room, four 5-wide
        /// corridors 18 cells long, four 20×16 outer rooms, a rectangular frame hallway and short
        /// stubs. Every position derives from centerX and centerY. The layout reaches from centerX
        /// − 42 to centerX + 42 across and from centerY − 38 to centerY + 38 down, so a grid
        /// narrower than 84 or shorter than 76 gives rectangle coordinates outside it.
        /// </summary>
        private void GenerateRoomLayout()
        {
            IsGenerated = true;

            // Initialize level array and all others
            Tiles = new int[width, height];
            // All four grids are reallocated at the current width and height, dropping the
            // previous level's data.
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];

            // Clear all tiles
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    // Every cell starts as wall, hidden and unlit; the ClearRect calls below carve
                    // the layout out of this solid fill.
                    Tiles[x, y] = 1;
                    Tiles2[x, y] = global::Game.Tile.Hidden;
                    lightLevels[x, y] = 0f;
                }
            }

            // Clear all overlays
            Textures.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            AltRects.Clear();
            Hotspots.Clear();

            // Integer halves: for width 100 the centre column is 50, and odd sizes round down.
            int centerX = width / 2;
            int centerY = height / 2;

            // ---- INNER ROOM ----
            int roomWidth = 8;
            int roomHeight = 8;
            int corridorWidth = 5;

            // Calculate room boundaries
            int innerWidth = System.Math.Max(2, roomWidth);
            // These minimums of 2 and 3 only take effect if the constants above are lowered below
            // them.
            int innerHeight = System.Math.Max(2, roomHeight);
            int pathWidth = System.Math.Max(3, corridorWidth);

            // For centre (50,50) the inner room spans x and y 46..53.
            int innerLeft = centerX - innerWidth / 2;
            int innerTop = centerY - innerHeight / 2;

            // Carve out inner room
            ClearRect(innerLeft, innerTop, innerWidth, innerHeight);

            // ---- CONNECTING PATHS TO INNER ROOM ----
            int corridorLength = 18;  // Corridor length

            // North corridor
            int corridorX = centerX - pathWidth / 2;
            // The north corridor starts 18 rows above innerTop and is 18 rows tall, so it ends on
            // the row just above the inner room. corridorX centres the 5-wide path, giving x
            // 48..52 for centre 50.
            int northCorridorY = innerTop - corridorLength;
            ClearRect(corridorX, northCorridorY, pathWidth, corridorLength);

            // South corridor
            int southCorridorY = innerTop + innerHeight;
            // The south corridor begins on the first row below the inner room (54 in the example)
            // and runs 18 rows down.
            ClearRect(corridorX, southCorridorY, pathWidth, corridorLength);

            // West corridor
            int westCorridorX = innerLeft - corridorLength;
            int westCorridorY = centerY - pathWidth / 2;
            // The west corridor ends at the column just left of innerLeft, and its 5 rows are
            // centred on centerY.
            ClearRect(westCorridorX, westCorridorY, corridorLength, pathWidth);

            // East corridor
            int eastCorridorX = innerLeft + innerWidth;
            int eastCorridorY = centerY - pathWidth / 2;
            ClearRect(eastCorridorX, eastCorridorY, corridorLength, pathWidth);

            // ---- OUTER ROOMS ----
            int outerWidth = 20;  // Outer room width
            int outerHeight = 16;  // Outer room height

            // North outer room
            int northRoomX = centerX - outerWidth / 2;
            // Each outer room sits flush against the far end of its corridor: in the example the
            // north room covers y 12..27 and the corridor starts at 28.
            int northRoomY = northCorridorY - outerHeight;
            ClearRect(northRoomX, northRoomY, outerWidth, outerHeight);

            // South outer room
            int southRoomX = centerX - outerWidth / 2;
            int southRoomY = southCorridorY + corridorLength;
            ClearRect(southRoomX, southRoomY, outerWidth, outerHeight);

            // West outer room
            int westRoomX = innerLeft - corridorLength - outerWidth;
            // In the example westRoomX is 46 − 18 − 20 = 8, the leftmost column the layout
            // touches.
            int westRoomY = centerY - outerHeight / 2;
            ClearRect(westRoomX, westRoomY, outerWidth, outerHeight);

            // East outer room
            int eastRoomX = eastCorridorX + corridorLength;
            int eastRoomY = centerY - outerHeight / 2;
            ClearRect(eastRoomX, eastRoomY, outerWidth, outerHeight);

            // ---- FRAME HALLWAYS ----
            int hallWidth = pathWidth;      // Hallway width
            int hallGap = 2;       // Gap between room and hallway

            // The frame lies hallGap cells inside the outer rooms' inner edges. Example: frameLeft
            // = 8 + 20 + 2 = 30, frameRight = 72 − 2 − 5 = 65, frameTop = 12 + 16 + 2 = 30,
            // frameBottom = 72 − 2 − 5 = 65.
            int frameLeft = westRoomX + outerWidth + hallGap;
            int frameRight = eastRoomX - hallGap - hallWidth;
            int frameTop = northRoomY + outerHeight + hallGap;
            int frameBottom = southRoomY - hallGap - hallWidth;

            // Each bar spans frameRight − frameLeft + hallWidth cells (65 − 30 + 5 = 40 in the
            // example), so horizontal and vertical bars overlap at the four corners.
            ClearRect(frameLeft, frameTop, frameRight - frameLeft + hallWidth, hallWidth);    // Top horizontal
            ClearRect(frameLeft, frameBottom, frameRight - frameLeft + hallWidth, hallWidth);    // Bottom horizontal
            ClearRect(frameLeft, frameTop, hallWidth, frameBottom - frameTop + hallWidth);    // Left vertical
            ClearRect(frameRight, frameTop, hallWidth, frameBottom - frameTop + hallWidth);    // Right vertical

            // ---- VERTICAL STUBS ----
            int northStubY = northRoomY + outerHeight / 2 - hallWidth / 2;

            // North side stubs
            ClearRect(northRoomX - hallGap - hallWidth, northStubY, hallWidth + hallGap, hallWidth);   // Left stub
            // The north room's stubs are hallWidth + hallGap = 7 cells long and sit on the 5 rows
            // centred on that room's middle row, rows 18..22 in the example.
            ClearRect(northRoomX + outerWidth + hallGap, northStubY, hallWidth + hallGap, hallWidth);   // Right stub

            // South side stubs
            int southStubY = southRoomY + outerHeight / 2 - hallWidth / 2;
            ClearRect(southRoomX - hallGap - hallWidth, southStubY, hallWidth + hallGap, hallWidth);   // Left stub
            ClearRect(southRoomX + outerWidth + hallGap, southStubY, hallWidth + hallGap, hallWidth);   // Right stub

            // ---- HORIZONTAL STUBS ----
            int westStubX = westRoomX + outerWidth / 2 - hallWidth / 2;

            // West side stubs
            ClearRect(westStubX, northRoomY + outerHeight + hallGap, hallWidth, hallWidth + hallGap);   // Top stub
            // The west and east rooms' stubs use the 5 columns centred on each room's middle
            // column (16..20 for the west room in the example) and run 7 rows, one starting on
            // frameTop and one on frameBottom.
            ClearRect(westStubX, southRoomY - hallGap - hallWidth, hallWidth, hallWidth + hallGap);   // Bottom stub

            int eastStubX = eastRoomX + outerWidth / 2 - hallWidth / 2;

            // East side stubs
            ClearRect(eastStubX, northRoomY + outerHeight + hallGap, hallWidth, hallWidth + hallGap);   // Top stub
            ClearRect(eastStubX, southRoomY - hallGap - hallWidth, hallWidth, hallWidth + hallGap);   // Bottom stub

            // ---- FRAME STUBS ----

            // North and south frame stubs
            ClearRect(centerX - hallWidth / 2, frameTop - hallGap - hallWidth, hallWidth, hallGap + hallWidth);   // North
            // Each frame stub lies on a centre line, touches the frame's outer edge and runs 7
            // cells outward: in the example north covers rows 23..29 and south rows 70..76.
            ClearRect(centerX - hallWidth / 2, frameBottom + hallWidth, hallWidth, hallGap + hallWidth);        // South

            // West and east frame stubs
            ClearRect(frameLeft - hallGap - hallWidth, centerY - hallWidth / 2, hallGap + hallWidth, hallWidth);   // West
            ClearRect(frameRight + hallWidth, centerY - hallWidth / 2, hallGap + hallWidth, hallWidth);        // East

            // ---- SPAWN POSITIONS ----

            // Corridor spawns around the inner room
            int spawnOffset = System.Math.Max(3, corridorWidth);
            // spawnOffset is 5, so each spawn sits 5 cells beyond the inner room inside its
            // corridor; south and east subtract 1 because innerTop + innerHeight is already the
            // first row past the room. The example gives north (50,41) and south (50,58).
            Point northSpawn = new Point(centerX, innerTop - spawnOffset);
            Point southSpawn = new Point(centerX, innerTop + innerHeight + spawnOffset - 1);
            Point westSpawn = new Point(innerLeft - spawnOffset, centerY);
            Point eastSpawn = new Point(innerLeft + innerWidth + spawnOffset - 1, centerY);

            // Register spawns with bounds checking
            Point[] spawns = { northSpawn, eastSpawn, southSpawn, westSpawn };
            foreach (Point spawn in spawns)
            {
                // A spawn is kept only inside the grid and where Tiles is 0; its AltRects value is
                // the cell's pixel square, e.g. cell (50,41) with tileSize 32 gives (1600, 1312,
                // 32, 32).
                if (spawn.X >= 0 && spawn.Y >= 0 && spawn.X < width && spawn.Y < height && Tiles[spawn.X, spawn.Y] == 0)
                {
                    AltRects[spawn] = new Rectangle(spawn.X * tileSize, spawn.Y * tileSize, tileSize, tileSize);
                }
            }

            // Outer room pickup spots
            Point northCenter = new Point(centerX, northRoomY + outerHeight / 2);
            // Each outer room's middle cell is the starting point passed to FindNearestOpenTile
            // for that room's pickup.
            Point southCenter = new Point(centerX, southRoomY + outerHeight / 2);
            Point westCenter = new Point(westRoomX + outerWidth / 2, centerY);
            Point eastCenter = new Point(eastRoomX + outerWidth / 2, centerY);

            Point northPickup = FindNearestOpenTile(northCenter, 12);
            Point eastPickup = FindNearestOpenTile(eastCenter, 12);
            Point southPickup = FindNearestOpenTile(southCenter, 12);
            Point westPickup = FindNearestOpenTile(westCenter, 12);

            // The list ends in north, east, south, west order.
            Hotspots.Clear();
            Hotspots.Add(northPickup);
            Hotspots.Add(eastPickup);
            Hotspots.Add(southPickup);
            Hotspots.Add(westPickup);

            // ---- INNER ROOM FILL ----
            for (int x = innerLeft; x < innerLeft + innerWidth; x++)
            {
                // This fill runs after the spawn check above, so it does not change which spawns
                // were registered.
                for (int y = innerTop; y < innerTop + innerHeight; y++)
                {
                    Tiles[x, y] = 1;
                }
            }

            // Called after all carving, in the same order the other generators use.
            BuildRoomBounds();
            BuildEdgeFlags();
            AssignBiomes();
        }
        /// <summary>
        /// Carves two 14×32 halls at x 3 and x 43 joined by a 26×11 central room, then lets
        /// BuildFixedMap place markers, pickups and blocked cells. The coordinates reach x 56 and y
        /// 45, so the grid must be at least 57×46; unlike GenerateSeededRooms, width and height are
        /// not enlarged here.
        /// </summary>
        private void BuildSampleRooms()
        {
            IsGenerated = true;

            // Initialize level array and all others
            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];

            // Clear all tiles
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    Tiles[x, y] = 1;
                    Tiles2[x, y] = global::Game.Tile.Hidden;
                    lightLevels[x, y] = 0f;
                }
            }

            // Clear all overlays
            Textures.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            AltRects.Clear();
            Hotspots.Clear();

            // Western hall.
            ClearArea(3, 14, 14, 32);
            // Eastern hall.
            ClearArea(43, 14, 14, 32);
            // Central room between the halls.
            ClearArea(17, 24, 26, 11);

            // BuildFixedMap has to follow the carving, because it reserves each cell that is still
            // 1 at that point.
            BuildFixedMap();
            BuildRoomBounds();
            BuildEdgeFlags();
            AssignBiomes();
        }
        /// <summary>
        /// Sets fixed markers for the sample rooms and fills Hotspots, ReservedCells and occupied
        /// from hard-coded coordinates. Positions mirror around x = 29.5: SafeArea covers x 3..27
        /// and Region x 32..56, the halls start at x 3 and 43, and the points pair up as 5 with 54
        /// and 21 with 38 on row 29, the central room's middle row.
        /// </summary>
        public void BuildFixedMap()
        {
            IsReady(true);

            // Viewport gets exactly the central room carved by BuildSampleRooms, and Window and
            // Focus get the west and east halls.
            Viewport(new Rectangle(17, 24, 26, 11));
            SafeArea(new Rectangle(3, 12, 25, 36));
            Region(new Rectangle(32, 12, 25, 36));
            Window(new Rectangle(3, 14, 14, 32));
            Focus(new Rectangle(43, 14, 14, 32));

            Tile(new Point(5, 29));
            Center(new Point(54, 29));
            Corner(new Point(21, 29));
            Size(new Point(38, 29));

            // Pickup spots in the two halls.
            Point[] westSpots = {
                new Point(7, 26), new Point(7, 33),
                new Point(10, 26), new Point(10, 33)
            };
            Point[] eastSpots = {
                new Point(52, 26), new Point(52, 33),
                new Point(49, 26), new Point(49, 33)
            };
            // Odd i reads westSpots and even i reads eastSpots, both at i / 2, so Hotspots
            // alternates east and west: (52,26), (7,26), (52,33), (7,33), and so on for 8 entries.
            Hotspots.Clear();
            for (int i = 0; i < 8; i++)
                Hotspots.Add((i % 2 == 1) ? westSpots[i / 2] : eastSpots[i / 2]);

            // Every wall tile is reserved.
            ReservedCells.Clear();
            // With Tiles null no cell is reserved; the method is public, so it can run before any
            // grid exists.
            if (Tiles != null)
                for (int col = 0; col < width; col++)
                    for (int row = 0; row < height; row++)
                        if (Tiles[col, row] == 1) ReservedCells.Add(new Point(col, row));

            // Blocked cells along the central room's edges.
            occupied.Clear();
            // These four cells are the central room's corners, x 17 and 42 on rows 24 and 34.
            BlockCell(17, 24);
            BlockCell(17, 34);
            BlockCell(42, 24);
            BlockCell(42, 34);
            // (x − 17) % 7 == 3 picks x 20, 27, 34 and 41, blocking those columns on the room's
            // top and bottom rows.
            for (int x = 17; x <= 42; x++)
                if ((x - 17) % 7 == 3) { BlockCell(x, 24); BlockCell(x, 34); }

            // Blocked cells at the ends of the halls.
            BlockCell(6, 14); BlockCell(13, 14); BlockCell(6, 45); BlockCell(13, 45);
            // Rows 14 and 45 are each hall's first and last row, and columns 6 and 13 (west) or 46
            // and 53 (east) lie three cells in from each hall's sides.
            BlockCell(46, 14); BlockCell(53, 14); BlockCell(46, 45); BlockCell(53, 45);

            placedTiles = global::Gameplay.Ui.TileScanner.Scan(Tiles);
        }
        /// <summary>
        /// Builds four horizontal halls joined by west and east connectors and short shafts. It
        /// registers four spawns and four TileLayout entries, blocks junction and post cells,
        /// reserves walls and scatters decoration from a fixed seed.
        /// </summary>
        public void GenerateSeededRooms()
        {
            IsGenerated = true;
            SetDiscovered(true);

            // The fixed halls below reach x 56 and y 55, so the grid must be at least 57×56.
            width = Math.Max(width, 57);
            // Larger sizes are kept, and the layout still occupies only the top-left 57×56 cells.
            height = Math.Max(height, 56);

            // Initialize level array and all others
            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];

            // Clear all tiles
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    Tiles[x, y] = 1;
                    Tiles2[x, y] = global::Game.Tile.Hidden;
                    lightLevels[x, y] = 0f;
                }
            }

            // Clear all overlays
            Textures.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            clutterPoints.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            AltRects.Clear();
            Hotspots.Clear();

            // ---- FOUR CONNECTED HALLS ----
            List<TileLayout> rooms = Sprites();
            // The list from Sprites() is emptied before the loop below adds one entry per hall.
            rooms.Clear();

            // Hall top rows; every hall is 5 rows tall, so the halls cover y 4..8, 22..26, 33..37
            // and 51..55.
            int[] hallRows = { 4, 22, 33, 51 };

            // Two broad horizontal halls.
            ClearRegion(3, hallRows[0], 54, 5);   // top corridor
            ClearRegion(3, hallRows[3], 54, 5);   // bottom corridor

            // Two shorter interior halls.
            ClearRegion(17, hallRows[1], 24, 5);  // top interior corridor
            ClearRegion(17, hallRows[2], 24, 5);  // bottom interior corridor

            // Side connectors.
            ClearRegion(3, 14, 14, 32);     // west
            // The west connector spans x 3..16, y 14..45 and the east one x 41..56, y 12..47; the
            // interior halls (x 17..40) lie directly against both.
            ClearRegion(41, 12, 16, 36);    // east

            Bounds(new Rectangle(3, 14, 14, 32));       // west shore
            ViewBounds(new Rectangle(41, 12, 16, 36));     // east shore

            // These shafts fill the rows between a corridor and a connector: x 6..9 covers y 9..13
            // and 46..50 on the west, x 50..53 covers y 9..11 and 48..50 on the east.
            ClearRegion(6, 9, 4, 5); ClearRegion(6, 46, 4, 5); ClearRegion(50, 9, 4, 3); ClearRegion(50, 48, 4, 3);

            // Three 2×2 blocks inside the east connector at y 20, 29 and 38; the cells (53,20),
            // (54,29) and (53,38) get fixed textures further down.
            FillRegion(53, 20, 2, 2); FillRegion(53, 29, 2, 2); FillRegion(53, 38, 2, 2);

            // ---- MONSTER SPAWNS ----
            Point[] spawns = {
                new Point(48, 16),
                new Point(48, 25),
                new Point(48, 34),
                new Point(48, 43)
            };
            // Spawns are added without a Tiles check; all four lie in the east connector at x 48,
            // and spawns[i] also becomes the i-th layout's Center.
            foreach (Point spawn in spawns)
            {
                AltRects[spawn] = new Rectangle(spawn.X * tileSize, spawn.Y * tileSize, tileSize, tileSize);
            }

            // Room reference points
            Point[] origins = { new Point(4, 6), new Point(18, 24), new Point(18, 35), new Point(4, 53) };
            // Each y is a hall's middle row (6, 24, 35, 53). Origins and sizes sit one cell inside
            // each hall's ends (4 and 55, 18 and 39); anchors and paddings lie further in (14 and
            // 45, 25 and 32).
            Point[] sizes = { new Point(55, 6), new Point(39, 24), new Point(39, 35), new Point(55, 53) };
            Point[] anchors = { new Point(14, 6), new Point(25, 24), new Point(25, 35), new Point(14, 53) };
            Point[] paddings = { new Point(45, 6), new Point(32, 24), new Point(32, 35), new Point(45, 53) };

            // Hall bounds in room order.
            Rectangle[] roomBounds = {
                new Rectangle(3, hallRows[0], 54, 5),
                new Rectangle(17, hallRows[1], 24, 5),
                new Rectangle(17, hallRows[2], 24, 5),
                new Rectangle(3, hallRows[3], 54, 5)
            };

            // Create rooms array
            for (int i = 0; i < 4; i++)
            {
                // Sprites() is called on each pass and every array is indexed by i, so roomBounds,
                // origins, sizes, anchors, paddings and spawns must all keep four entries in hall
                // order.
                List<TileLayout> layouts = Sprites();
                TileLayout layout = new TileLayout(); layout.Index = i; layout.Bounds = roomBounds[i]; layout.Origin = origins[i];
                layout.Size = sizes[i]; layout.Anchor = anchors[i]; layout.Padding = paddings[i]; layout.Center = spawns[i];
                layouts.Add(layout);
            }

            // Block cells at the hall junctions
            MarkBlocked(17, 22); MarkBlocked(17, 26); MarkBlocked(17, 33); MarkBlocked(17, 37);
            // Together with the x 17 row above, x 40 marks the interior halls' end columns on
            // their top and bottom rows. (6,13), (9,13), (6,46) and (9,46) are the west shafts'
            // corners next to the connector, and (50,11), (53,11), (50,48) and (53,48) are those
            // of the east shafts.
            MarkBlocked(40, 22); MarkBlocked(40, 26); MarkBlocked(40, 33); MarkBlocked(40, 37);
            MarkBlocked(6, 13);  MarkBlocked(9, 13);  MarkBlocked(6, 46);  MarkBlocked(9, 46);
            MarkBlocked(50, 11); MarkBlocked(53, 11); MarkBlocked(50, 48); MarkBlocked(53, 48);

            // Block posts along the hall edges that border walls
            for (int i = 0; i < 4; i++)
            {
                Rectangle hall = roomBounds[i];
                int topRow = hall.Y;
                int bottomRow = hall.Y + hall.Height - 1;
                for (int x = hall.X; x < hall.X + hall.Width; x++)
                {
                    // Offsets 3, 10, 17 and so on from the hall's left edge; for the top corridor
                    // at x 3 these are x 6, 13, 20, 27, 34, 41, 48 and 55.
                    if ((x - hall.X) % 7 == 3)       // Every 7th tile starting from 3
                    {
                        // A post goes on an edge row only where the cell just outside is still
                        // wall, so stretches that open onto a connector or shaft get none; the
                        // range tests keep the index inside the grid.
                        if (topRow - 1 >= 0 && Tiles[x, topRow - 1] == 1)
                            MarkBlocked(x, topRow);
                        if (bottomRow + 1 < height && Tiles[x, bottomRow + 1] == 1)
                            MarkBlocked(x, bottomRow);
                    }
                }
            }

            // ---- WALL RESERVATION ----
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    if (Tiles[x, y] == 1)
                        ReservedCells.Add(new Point(x, y));
                }

            // The fixed seed makes the decoration the same on each call; adding, removing or
            // reordering any draw below shifts every later result.
            Random random = new System.Random(20260811);
            // These textures are placed first, and the wall pass below skips cells already in
            // Textures, so they are kept.
            Textures[new Point(53, 20)] = PickRandomSprite(random); Textures[new Point(54, 29)] = PickRandomSprite(random); Textures[new Point(53, 38)] = PickRandomSprite(random);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Point cell = new Point(x, y);
                    // Each wall cell draws one NextDouble and gets a sprite about 6% of the time,
                    // then continue skips the floor logic.
                    if (Tiles[x, y] == 1) { if (random.NextDouble() <= 0.06 && !Textures.ContainsKey(cell)) Textures[cell] = PickRandomSprite(random); continue; }
                    // Non-wall cells inside the west (x 3..16, y 14..45) or east (x 41..56, y
                    // 12..47) connector get a 10% chance; all others get 4%.
                    double chance = (x >= 3 && x <= 16 && y >= 14 && y <= 45) || (x >= 41 && x <= 56 && y >= 12 && y <= 47) ? 0.10 : 0.04;
                    // NextDouble is drawn before the occupied test, so occupied cells still use up
                    // a number and later draws stay aligned.
                    if (random.NextDouble() > chance || occupied.Contains(cell)) continue;
                    // Next(6) yields 0..5, choosing DecorationA through DecorationF; a null sprite
                    // leaves the cell without a feature.
                    int pick = random.Next(6); Texture2D sprite = pick == 0 ? tileAtlas.DecorationA() : pick == 1 ? tileAtlas.DecorationB() : pick == 2 ? tileAtlas.DecorationC() : pick == 3 ? tileAtlas.DecorationD() : pick == 4 ? tileAtlas.DecorationE() : tileAtlas.DecorationF(); if (sprite != null) featureSprites[cell] = sprite;
                }
            }

            // Pixel centre of cell (10,30) in the west connector: with tileSize 32 that is (336,
            // 976).
            centerOverride = new Vector2(10 * tileSize + tileSize/2f, 30 * tileSize + tileSize/2f);
            BuildRoomBounds();
            BuildEdgeFlags();
            AssignBiomes();
        }
        /// <summary>
        /// Fixes the grid at 30×30, carves a squared spiral of two-wide legs from (3,3) inward,
        /// widens it by one cell on each side and ends it in a 7×4 room at (8,12). Unlike the hall
        /// layouts, every cell starts visible and fully lit.
        /// </summary>
        public void GenerateMaze()
        {
            IsGenerated = true;

            // Spiral corridor leading inward to a small room.
            SetFocused(true);
            // Earlier dimensions are overwritten, so the spiral's fixed coordinates always fit.
            width = 30; height = 30;

            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    Tiles[x, y] = 1; Tiles2[x, y] = global::Game.Tile.Visible; lightLevels[x, y] = 1f;
                }
            }
            Textures.Clear(); OverlayTextures.Clear(); actorInfo.Clear(); featureSprites.Clear(); clutterPoints.Clear();
            occupied.Clear(); ambientCells.Clear(); ReservedCells.Clear(); AltRects.Clear(); Hotspots.Clear(); Sprites().Clear(); Selected().Clear(); MapRegion().Clear();

            int left = 3, top = 3;
            // Starting at 26 leaves room for a leg's second column or row (27), the opened
            // neighbour (28) and a wall border (29).
            int right = width - 4, bottom = height - 4;
            List<Point> turns = new List<Point>();
            Point turn = new Point(left, top); turns.Add(turn);
            // Each pass walks right, down, left and up, pulling the matching bound in by 6 after
            // each leg and stopping once bounds cross. On 30×30 the turns are (3,3), (26,3),
            // (26,26), (3,26), (3,9), (20,9), (20,20), (9,20); the loop then breaks when bottom
            // drops to 14, below top at 15.
            do {
                turn = new Point(right, turn.Y); turns.Add(turn); top += 6; if (top > bottom) break;
                turn = new Point(turn.X, bottom); turns.Add(turn); right -= 6; if (right < left) break;
                turn = new Point(left, turn.Y); turns.Add(turn); bottom -= 6; if (bottom < top) break;
                turn = new Point(turn.X, top); turns.Add(turn); left += 6;
            } while (left <= right);

            // A last leg from the final turn to the inner room.
            Rectangle innerRoom = new Rectangle(8, 12, 7, 4);
            // The last leg runs from (9,20) straight up to row 14 (innerRoom.Y + 2), entering the
            // room on its third row.
            turns.Add(new Point(turns[turns.Count - 1].X, innerRoom.Y + 2));

            // A set keeps cells shared by two legs at a corner from being added twice.
            var path = new HashSet<Point>();
            // Each leg is two tiles wide.
            for (int i = 1; i < turns.Count; i++) {
                Point from = turns[i - 1], to = turns[i];
                int minX = Math.Min(from.X, to.X), maxX = Math.Max(from.X, to.X);
                int minY = Math.Min(from.Y, to.Y), maxY = Math.Max(from.Y, to.Y);
                // A horizontal leg gains the row below and a vertical leg the column to its right,
                // e.g. (3,3) to (26,3) covers x 3..26, y 3..4.
                if (minY == maxY) { maxY++; } else { maxX++; }
                for (int x = minX; x <= maxX; x++) for (int y = minY; y <= maxY; y++) {
                    if (x >= 0 && y >= 0 && x < width && y < height) path.Add(new Point(x, y));
                }
            }
            // Path cells are opened and recorded in MapRegion.
            foreach (Point cell in path) { Tiles[cell.X, cell.Y] = 0; MapRegion().Add(cell); }
            for (int x = innerRoom.Left; x < innerRoom.Right; x++) for (int y = innerRoom.Top; y < innerRoom.Bottom; y++) {
                Point cell = new Point(x, y);
                // Room cells already on the path are not added to Selected, so Selected and
                // MapRegion stay disjoint.
                Tiles[x, y] = 0; if (!path.Contains(cell)) Selected().Add(cell);
            }
            // Open the four neighbours of every path tile.
            foreach (Point cell in path) for (int dir = 0; dir < 4; dir++) {
                Point next = new Point(cell.X + (dir == 0 ? 1 : dir == 1 ? -1 : 0), cell.Y + (dir == 2 ? 1 : dir == 3 ? -1 : 0));
                // Only cells still at 1 are opened, so path and room cells are not added again,
                // and rows and columns 0 and 29 are never opened, leaving a wall border.
                // Neighbours are taken only from path cells, so a leg grows to at most four cells
                // wide, e.g. rows 2..5 for the first leg.
                if (next.X < 1 || next.Y < 1 || next.X >= width - 1 || next.Y >= height - 1 || Tiles[next.X, next.Y] != 1) continue;
                Tiles[next.X, next.Y] = 0; Selected().Add(next);
            }

            // Fixed obstacles.
            SetCursor(new Point(11, 14));
            // (2,3) and (3,2) are cells opened beside the start (3,3); (27,2), (27,27) and (2,27)
            // are those beside the spiral's outer corners.
            BlockUnclaimedCell(2, 3); BlockUnclaimedCell(3, 2); BlockUnclaimedCell(27, 2); BlockUnclaimedCell(27, 27); BlockUnclaimedCell(2, 27);
            BlockUnclaimedCell(22, 9); BlockUnclaimedCell(22, 20); BlockUnclaimedCell(5, 20);
            // (8,16) and (11,16) flank the final leg (x 9..10) just below the room, and (8,12) and
            // (14,12) are the room's top corners.
            BlockUnclaimedCell(8, 16); BlockUnclaimedCell(11, 16);
            BlockUnclaimedCell(8, 12); BlockUnclaimedCell(14, 12);
            Point start = turns[0];
            // The only spawn is the spiral's outer end, (3,3).
            AltRects[start] = new Rectangle(start.X * tileSize, start.Y * tileSize, tileSize, tileSize);
            for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) {
                if (Tiles[x, y] == 1) ReservedCells.Add(new Point(x, y));
            }

            // Same fixed-seed pattern as the hall layout: walls 4%, inner-room floor 10%, other
            // floor 5%.
            var random = new Random(20260819);
            for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) {
                Point cell = new Point(x, y);
                if (Tiles[x, y] == 1) {
                        if (random.NextDouble() <= 0.04) Textures[cell] = PickRandomSprite(random);
                        continue;
                    }
                double chance = innerRoom.Contains(cell) ? 0.10 : 0.05;
                if (random.NextDouble() <= chance) {
                    int pick = random.Next(6);
                    Texture2D sprite = pick == 0 ? tileAtlas.DecorationA() : pick == 1 ? tileAtlas.DecorationB() : pick == 2 ? tileAtlas.DecorationC() : pick == 3 ? tileAtlas.DecorationD() : pick == 4 ? tileAtlas.DecorationE() : tileAtlas.DecorationF();
                    if (sprite != null) featureSprites[cell] = sprite;
                }
            }

            // Pixel centre of cell (13,13), which lies inside the inner room.
            centerOverride = new Vector2(13 * tileSize + tileSize / 2f, 13 * tileSize + tileSize / 2f);
            BuildRoomBounds(); BuildEdgeFlags(); AssignBiomes();
        }
        /// <summary>
        /// Resets the map to a 12×12 grid of open, visible, fully lit cells with every overlay
        /// collection empty. It does not call BuildRoomBounds, BuildEdgeFlags or AssignBiomes as
        /// the generators do.
        /// </summary>
        public void ClearToEmpty()
        {
            IsGenerated = true;

            // Configure global dimensions
            SetDragging(true);
            width = 12;
            height = 12;

            // Initialize level array and all others
            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];

            // Clear all tiles
            for (int x = 0; x < width; x++) {
                for (int y = 0; y < height; y++) {
                    Tiles[x, y] = 0;
                    Tiles2[x, y] = global::Game.Tile.Visible;
                    lightLevels[x, y] = 1f;
                }
            }

            // Clear all overlays
            Textures.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            clutterPoints.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            AltRects.Clear();
            Hotspots.Clear();
            Sprites().Clear();
            Selected().Clear();
            MapRegion().Clear();
        }
        /// <summary>
        /// Builds a 90×120 map filled with tile value 2, opens a round cavern of radius 12 at
        /// (22,18) and a 20×3 causeway at x 58..77, and sets a group of position markers. It rings
        /// the cavern with occupied cells and spawns, raises a wall band, reserves and decorates
        /// walls and floor, then calls Decorate and GenerateLayout before the usual three builders.
        /// </summary>
        public void GenerateLavaCave()
        {
            IsGenerated = true; SetPreview(true); Biome = EvvaBex.RoguelikeBiome.Lava;
            width = 90; height = 120;
            Tiles = new int[width, height]; Blockers = new byte[width, height]; Tiles2 = new Tile[width, height]; lightLevels = new float[width, height];

            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    // The base value is 2 rather than 1, so these cells count as neither wall nor
                    // open: they are not reserved and get no decoration below.
                    Tiles[x, y] = 2; Tiles2[x, y] = global::Game.Tile.Visible; lightLevels[x, y] = 1f;
                }

            Textures.Clear(); OverlayTextures.Clear(); actorInfo.Clear(); featureSprites.Clear(); clutterPoints.Clear();
            occupied.Clear(); ambientCells.Clear(); ReservedCells.Clear(); AltRects.Clear(); Hotspots.Clear();
            Sprites().Clear(); Selected().Clear(); MapRegion().Clear();

            // Clear the central cavern.
            SetOrigin(new Vector2(22.5f * tileSize, 18.5f * tileSize));
            // Origin is the pixel centre of the cavern's centre cell (22,18), and SetZoom receives
            // the cavern radius, 12 cells, in pixels.
            SetZoom(12f * tileSize);
            for (int x = 0; x < width; x++)
                for (int y = 0; y < height; y++)
                {
                    // A cell opens when its squared distance from (22,18) is at most 144, so the
                    // cavern spans x 10..34 and y 6..30; (30,26) gives 64 + 64 = 128 and opens,
                    // (31,27) gives 81 + 81 = 162 and stays.
                    float dx = x - 22, dy = y - 18;
                    if (dx * dx + dy * dy <= 12 * 12) Tiles[x, y] = 0;
                }

            // Causeway east from the cavern.
            for (int x = 58; x <= 77; x++) for (int y = 20; y <= 22; y++) Tiles[x, y] = 0;
            // The causeway covers x 58..77 on rows 20..22; these vectors are pixel centres of
            // cells on its middle row 21, (76,21) near the east end and (59,21) near the west.
            SetOffset(new Vector2(76.5f * tileSize, 21.5f * tileSize));
            SetAnchor(new Vector2(59.5f * tileSize, 21.5f * tileSize));
            SetFocus(new Point(77, 21));

            int causewayX = 58, causewayLength = 20;
            SetTarget(new Vector2(68.5f * tileSize, 21.5f * tileSize));
            SetVelocity(new Vector2(44.5f * tileSize, 28.5f * tileSize));
            // The rectangle is the causeway in pixels, 20 cells from x 58 and 3 rows from y 20;
            // causewayX and causewayLength repeat the loop bounds above, so both must change
            // together.
            SetBounds(new Rectangle(causewayX * tileSize, 20 * tileSize, causewayLength * tileSize, 3 * tileSize));
            Cursor(new Point(22, 13));
            Anchor(new Point(17, 16));
            Origin(new Point(27, 16));
            Target(new Point(25, 22));
            Start(new Point(19, 22));
            End(new Point(22, 18));
            Offset(new Vector2(22 * tileSize + tileSize / 2f, 20 * tileSize + tileSize / 2f));
            // Occupied cells on a ring inside the cavern.
            var ring = new HashSet<Point>();
            // Sixteen points at radius 11.2 rounded to cells, e.g. i = 0 gives (33,18) and i = 4
            // gives (22,29); ring.Add rejects duplicates from rounding, and only open cells are
            // marked occupied.
            for (int i = 0; i < 16; i++) {
                float angle = MathF.Tau * i / 16f;
                int x = 22 + (int)Math.Round(Math.Cos(angle) * 11.2f);
                int y = 18 + (int)Math.Round(Math.Sin(angle) * 11.2f);
                Point cell = new Point(x, y);
                if (x >= 0 && y >= 0 && x < width && y < height && Tiles[x, y] == 0 && ring.Add(cell)) occupied.Add(cell);
            }
            foreach (Point marker in new[] { Cursor2(), Anchor(), Origin(), Target(), End() })
            {
                // Each marker moves one cell away from the cavern centre on each axis, and an axis
                // with no offset moves +1 in x or −1 in y: a marker at (17,16) yields (16,15), one
                // at (22,18) yields (23,17).
                Point dir = new Point(Math.Sign(marker.X - 22), Math.Sign(marker.Y - 18));
                Point cell = new Point(marker.X + (dir.X == 0 ? 1 : dir.X), marker.Y + (dir.Y == 0 ? -1 : dir.Y));
                // This index has no bounds test, so each marker must lie at least one cell inside
                // the grid.
                if (Tiles[cell.X, cell.Y] == 0 && ring.Add(cell)) occupied.Add(cell);
            }
            for (int i = 0; i < 8; i++) {
                // Eight spawns at radius 10.4, turned by π/16 so they fall between the ring's
                // angles; i = 0 gives (32,20). Cells already occupied or already holding a spawn
                // are skipped.
                float angle = MathF.Tau * i / 8f + MathF.PI / 16f;
                int x = 22 + (int)Math.Round(Math.Cos(angle) * 10.4f), y = 18 + (int)Math.Round(Math.Sin(angle) * 10.4f);
                Point cell = new Point(x, y);
                if (x >= 0 && y >= 0 && x < width && y < height && Tiles[x, y] == 0 && !occupied.Contains(cell) && !AltRects.ContainsKey(cell)) AltRects[cell] = new Rectangle(x * tileSize, y * tileSize, tileSize, tileSize);
            }

            // Sets x 40..48, y 10..31 to 1 after the rings, so this band is reserved and decorated
            // as wall below; the range test always passes on the 90×120 grid.
            for (int x = 40; x <= 48; x++) for (int y = 10; y <= 31; y++) if (x >= 0 && y >= 0 && x < width && y < height) Tiles[x, y] = 1;
            MarkNearbyFloor(0, 0, width, height);
            for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) if (Tiles[x, y] == 1) ReservedCells.Add(new Point(x, y));

            var random = new Random(20260823);
            for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) {
                Point cell = new Point(x, y);
                if (Tiles[x, y] == 1) {
                        if (random.NextDouble() <= 0.03) Textures[cell] = PickRandomSprite(random);
                        continue;
                    }
                // Only value-0 cells reach the draw; value-2 cells are skipped before NextDouble
                // is called, so they use up no random numbers.
                if (Tiles[x, y] != 0 || random.NextDouble() > 0.05) continue;
                int pick = random.Next(6); Texture2D sprite = pick == 0 ? tileAtlas.DecorationA() : pick == 1 ? tileAtlas.DecorationB() : pick == 2 ? tileAtlas.DecorationC() : pick == 3 ? tileAtlas.DecorationD() : pick == 4 ? tileAtlas.DecorationE() : tileAtlas.DecorationF(); if (sprite != null) featureSprites[cell] = sprite;
            }
            centerOverride = new Vector2(22 * tileSize + tileSize / 2f, 18 * tileSize + tileSize / 2f);
            // Marks a two-cell border as ambient, x 0..1 and 88..89 or y 0..1 and 118..119, 824
            // cells in all.
            for (int x = 0; x < width; x++) for (int y = 0; y < height; y++) if (x < 2 || y < 2 || x >= width - 2 || y >= height - 2) ambientCells.Add(new Point(x, y));
            // GenerateLayout receives Environment.TickCount, which changes from call to call,
            // unlike the fixed Random seeds above.
            Decorate(); GenerateLayout(Environment.TickCount);
            BuildRoomBounds(); BuildEdgeFlags(); AssignBiomes();
        }
    }
}
