using System;
using System.Collections.Generic;
using Effects2;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class TileMap
{
    /// <summary>
    /// The open cells of the 12x12 board that ResetTiles2 lays out; empty on every other map.
    /// </summary>
    private readonly HashSet<Point> boardCells = new HashSet<Point>();

    public HashSet<Point> BoardCells() => boardCells;

    /// <summary>
    /// True on the standard level that Generate builds.
    /// </summary>
    public bool IsStandard() => ambient;

    /// <summary>
    /// True while the session runs the tutorial on this map.
    /// </summary>
    public bool IsTutorial() => GameSession.GetInstance()?.Tutorial != null;

    /// <summary>
    /// The maze corridor cells that enemies walk (the hidden cells of GenerateMazeLevel).
    /// </summary>
    public HashSet<Point> PathTiles => hiddenCells;

    /// <summary>
    /// Whether ambient particles run on this map; see IsAmbient.
    /// </summary>
    public bool IsTrialOfDestiny => IsAmbient();

    /// <summary>
    /// The region type (0 to 3) AssignBiomes gave the cell, which picks the ambient particle kind;
    /// -1 when there are no regions or the cell lies off the map.
    /// </summary>
    public int GetLootTokenCfidAt(int x, int y)
    {
        if (Elevations == null || x < 0 || y < 0 || x >= Elevations.GetLength(0) || y >= Elevations.GetLength(1))
        {
            return -1;
        }

        return Elevations[x, y];
    }

    /// <summary>
    /// Generates a new roguelike arrangement and draws a fresh random biome for the interior.
    /// </summary>
    public void Generate()
    {
        // During an online session the starter layout is built and the method returns. IsBuilt is
        // set by that builder; Biome is left untouched.
        if (GameSession.GetInstance().ActiveDialog != null)
        {
            BuildStarterLayout();
            return;
        }

        IsBuilt = true;
        Random random = new Random();

        SetSealed(true);
        ambient = true;

        Biome = (RoguelikeBiome)random.Next(4);

        // All four grids are replaced, so their sizes follow width and height rather than any
        // earlier map.
        grid = new int[width, height];
        Obstacles = new byte[width, height];
        Cells = new TileKind[width, height];
        intensities = new float[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Cells[x, y] = TileKind.A;
                grid[x, y] = 1; // Default to wall.
            }
        }
        // Rooms must be carved into the all-wall grid before MarkWalls. After that, 0 is interior
        // floor, 1 is wall and 2 is floor touching a wall.
        GenerateRooms(random);
        MarkWalls();

        random = new Random();
        DecorBounds.Clear();
        int placedCount = 0;

        // This loop has no attempt limit. It needs at least four distinct cells that are still 0
        // after MarkWalls, inside the one-cell border, or it does not end.
        while (placedCount < 4)
        {
            // Cells are drawn from 1 to size - 2, which keeps the map border out. Bounds are in
            // world units, cell times tileSize.
            int cellX = random.Next(1, width - 1), cellY = random.Next(1, height - 1);
            if (grid[cellX, cellY] == 0)
            {
                Point cell = new Point(cellX, cellY);
                if (!DecorBounds.ContainsKey(cell))
                {
                    Rectangle cellBounds = new Rectangle(cellX * tileSize, cellY * tileSize, tileSize, tileSize);
                    DecorBounds.Add(cell, cellBounds);
                    placedCount++;
                }
            }
        }

        // ----- Walls -----
        BuildEdgeFlags();

        // ----- Decoration -----
        decorations.Clear();
        floorTextures.Clear();
        Highlights.Clear();
        blockedTiles.Clear();
        Markers.Clear();
        Openings.Clear();
        Random wallRandom = new Random();

        // Only 32% of wall cells get a sprite. If GetTextureArray1 gives none, GetTexture63 is
        // used instead.
        if (!IsSealed())
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (grid[x, y] == 1) // Wall
                    {
                        Point cell = new Point(x, y);
                        if (wallRandom.NextDouble() <= 0.32)
                        {
                            Texture2D[] wallSprites = textures.GetTextureArray1();
                            decorations[cell] = wallSprites?.Length > 0 ? wallSprites[wallRandom.Next(wallSprites.Length)] : textures.GetTexture63();
                        }
                    }
                }
            }
        }

        if (IsSealed())
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // When sealed, every non-zero cell, wall or edge floor, is kept in Openings.
                    if (grid[x, y] != 0)
                    {
                        Openings.Add(new Point(x, y));
                    }
                }
            }
        }

        Random overlayRandom = new Random();
        Texture2D[] overlaySprites = textures.GetTextureArray2();
        FloodState connectivity = default;
        if (overlaySprites?.Length > 0)
        {
            connectivity.Visited = new bool[width, height];
            connectivity.Queue = new Queue<Point>();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (grid[x, y] == 0) // Floor
                    {
                        bool left = IsOpen(x - 1, y);
                        bool right = IsOpen(x + 1, y);
                        bool up = IsOpen(x, y - 1);
                        bool down = IsOpen(x, y + 1);

                        // Floor textures go only on cells with value 0 that are not fully open,
                        // not a straight horizontal or vertical passage, and not a dead end
                        // (openCount of 1 or less). That leaves corners, bends and junctions.
                        if (!(left & right & up & down))
                        {
                            bool horizontalPassage = left & right && !up && !down;
                            bool verticalPassage = up & down && !left && !right;
                            int openCount = (left ? 1 : 0) + (right ? 1 : 0) + (up ? 1 : 0) + (down ? 1 : 0);
                            if (!(horizontalPassage || verticalPassage) && openCount > 1)
                            {
                                if (overlayRandom.NextDouble() <= 0.32)
                                {
                                    Point cell = new Point(x, y);
                                    floorTextures[cell] = overlaySprites[overlayRandom.Next(overlaySprites.Length)];
                                    // Each placement is tested at once, and undone if
                                    // IsStillConnected fails. Checks run in scan order and share
                                    // connectivity's buffers through ref.
                                    if (!IsStillConnected(ref connectivity))
                                        floorTextures.Remove(cell);
                                }
                            }
                        }
                    }
                }
            }
            // This pass is nested inside the floor-texture check. When GetTextureArray2 returns
            // no textures, no cells are added to blockedTiles.
            if (IsSealed())
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Point cell = new Point(x, y);
                        if (grid[x, y] == 0 && !floorTextures.ContainsKey(cell) && !DecorBounds.ContainsKey(cell))
                        {
                            bool left = IsOpen(x - 1, y);
                            bool right = IsOpen(x + 1, y);
                            bool up = IsOpen(x, y - 1);
                            bool down = IsOpen(x, y + 1);
                            if (!(left & right & up & down))
                            {
                                bool horizontalPassage = left & right && !up && !down;
                                bool verticalPassage = up & down && !left && !right;
                                int openCount = (left ? 1 : 0) + (right ? 1 : 0) + (up ? 1 : 0) + (down ? 1 : 0);
                                if (!(horizontalPassage || verticalPassage) && openCount > 1)
                                {
                                    // A cell is picked when (x*3 + y*5) % 9 == 0; for example
                                    // (1,3) gives 18. There is no random draw, so the same floor
                                    // layout yields the same candidates. Cells with floor
                                    // textures or decor bounds are skipped.
                                    if ((x * 3 + y * 5) % 9 == 0)
                                    {
                                        blockedTiles.Add(cell);
                                        if (!IsStillConnected(ref connectivity))
                                            blockedTiles.Remove(cell);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        Props.Clear();
        Random propRandom = new Random();
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (grid[x, y] == 0)
                {
                    Point cell = new Point(x, y);
                    // A quarter of interior floor cells get one of six props chosen with equal
                    // odds. A null texture leaves the cell without one.
                    if (propRandom.NextDouble() <= 0.25)
                    {
                        int propPick = propRandom.Next(6);
                        Texture2D prop = propPick switch
                        {
                            0 => textures.GetTexture69(),
                            1 => textures.GetTexture70(),
                            2 => textures.GetTexture71(),
                            3 => textures.GetTexture72(),
                            4 => textures.GetSprite01(),
                            5 => textures.GetSprite02(),
                            _ => null,
                        };
                        if (prop != null) Props[cell] = prop;
                    }
                }
            }
        }

        AssignBiomes();

        // Regions are assigned first. Far points are planned only when the map is not sealed.
        if (!IsSealed())
            PlanFarPoints();
    }

    /// <summary>
    /// Carves a centre room, up to 20 side rooms and the corridors that join them.
    /// </summary>
    private void GenerateRooms(Random random)
    {
        // 1. Create a centre room
        int centerWidth = random.Next(12, 18), centerHeight = random.Next(12, 18);
        int centerX = width / 2, centerY = height / 2;
        int centerLeft = centerX - (centerWidth / 2), centerTop = centerY - (centerHeight / 2);

        CarveRoomInterior(centerLeft, centerTop, centerWidth, centerHeight);

        // Keep track of room coordinates for connection
        List<Point> roomCenters = new List<Point> { new Point(centerX, centerY) };
        List<Rectangle> rooms = new List<Rectangle> { new Rectangle(centerLeft, centerTop, centerWidth, centerHeight) };

        // 2. Generate smaller rooms
        int targetRooms = random.Next(14, 21);
        int attempts = 0;
        int placedRooms = 0;
        // Stops after 500 tries, so fewer than targetRooms (14 to 20) rooms may be placed.
        while (placedRooms < targetRooms && attempts < 500)
        {
            attempts++;
            int roomWidth = random.Next(6, 13), roomHeight = random.Next(6, 13);
            // Next throws when its minimum exceeds its maximum. A 12-wide room needs width - 14
            // >= 2, so width and height must be at least 16.
            int roomX = random.Next(2, width - roomWidth - 2), roomY = random.Next(2, height - roomHeight - 2);

            Rectangle room = new Rectangle(roomX, roomY, roomWidth, roomHeight);
            // Only the candidate is padded by one cell, which leaves at least one wall cell
            // between it and every earlier room, including the centre room.
            Rectangle padded = new Rectangle(roomX - 1, roomY - 1, roomWidth + 2, roomHeight + 2); // Buffer for spacing

            bool overlaps = false;
            foreach (Rectangle existing in rooms)
            {
                if (padded.Intersects(existing))
                {
                    overlaps = true;
                    break;
                }
            }

            if (!overlaps)
            {
                CarveRoomInterior(roomX, roomY, roomWidth, roomHeight);
                rooms.Add(room);
                roomCenters.Add(new Point(roomX + roomWidth / 2, roomY + roomHeight / 2));
                placedRooms++;
            }
        }

        // 3. Connect rooms to the main room (index 0)
        for (int i = 1; i < roomCenters.Count; i++)
        {
            int corridorWidth = random.Next(3, 6);
            CarveCorridor(roomCenters[i], roomCenters[0], corridorWidth);
        }

        // 4. Add a few extra connections for loops
        int extraConnections = Math.Min(roomCenters.Count - 1, random.Next(2, 5));
        for (int i = 0; i < extraConnections; i++)
        {
            // Indices start at 1, so extra corridors only join side rooms, never the centre room.
            int from = random.Next(1, roomCenters.Count), to = random.Next(1, roomCenters.Count);
            if (from != to) CarveCorridor(roomCenters[from], roomCenters[to], random.Next(3, 5));
        }
    }

    /// <summary>
    /// Marks floor cells (0) that touch a wall cell (1) or the map edge among their 8 neighbours
    /// as 2.
    /// </summary>
    private void MarkWalls()
    {
        if (grid == null) return;

        bool[,] marked = new bool[width, height];
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (grid[x, y] == 0)
                {
                    bool touchesWall = false;
                    for (int dx = -1; dx <= 1 && !touchesWall; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (dx == 0 && dy == 0) continue;
                            int nx = x + dx, ny = y + dy;
                            // Out-of-bounds counts as wall, and diagonals count too, so a room's
                            // corner cells and cells on the map border become 2.
                            if (nx < 0 || ny < 0 || nx >= width || ny >= height || grid[nx, ny] == 1)
                            {
                                touchesWall = true;
                                break;
                            }
                        }
                    }
                    if (touchesWall)
                        marked[x, y] = true;
                }
            }
        }
        // Marks are applied after the scan. Only value 1 counts as wall, so cells already set to
        // 2 do not spread the mark.
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (marked[x, y])
                    grid[x, y] = 2;
            }
        }
    }

    /// <summary>
    /// Whether every free tile (open, with no floor texture and not blocked) can still reach
    /// every other one through orthogonal steps. state's buffers are reused between calls.
    /// </summary>
    private bool IsStillConnected(ref FloodState state)
    {
        int total = CountFreeTiles();
        if (total == 0) return true;

        Array.Clear(state.Visited, 0, state.Visited.Length);
        state.Queue.Clear();
        for (int x = 0; x < width && state.Queue.Count == 0; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (IsFreeTile(x, y))
                {
                    state.Visited[x, y] = true;
                    state.Queue.Enqueue(new Point(x, y));
                    break;
                }
            }
        }

        int reached = 0;
        while (state.Queue.Count > 0)
        {
            Point current = state.Queue.Dequeue();
            reached++;
            for (int i = 0; i < 4; i++)
            {
                int nx = current.X + NeighborOffsets8[i, 0], ny = current.Y + NeighborOffsets8[i, 1];
                if (IsFreeTile(nx, ny) && !state.Visited[nx, ny])
                {
                    state.Visited[nx, ny] = true;
                    state.Queue.Enqueue(new Point(nx, ny));
                }
            }
        }

        return reached == total;
    }

    /// <summary>
    /// Collects a random share of non-floor cells that lie at least five steps from the nearest
    /// floor cell.
    /// </summary>
    private void PlanFarPoints()
    {
        FarPoints.Clear();
        if (grid == null) return;

        int[,] distances = new int[width, height];
        Queue<Point> frontier = new Queue<Point>();

        // 1. Initialise distances (floor = 0, everything else = Infinity)
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // This is a multi-source fill from every cell with value 0. Edge cells marked 2
                // count as non-floor here, so distance is measured from interior floor only. If
                // there is no such cell, every distance stays int.MaxValue and every non-zero
                // cell qualifies.
                if (grid[x, y] == 0)
                {
                    distances[x, y] = 0;
                    frontier.Enqueue(new Point(x, y));
                }
                else
                {
                    distances[x, y] = int.MaxValue;
                }
            }
        }

        // 2. Flood fill outward (BFS)
        while (frontier.Count > 0)
        {
            Point current = frontier.Dequeue();
            int nextDistance = distances[current.X, current.Y] + 1;

            for (int i = 0; i < NeighborOffsets8.GetLength(0); i++)
            {
                int nx = current.X + NeighborOffsets8[i, 0], ny = current.Y + NeighborOffsets8[i, 1];
                if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
                // Only cells given a finite distance are ever queued, so nextDistance never
                // overflows from int.MaxValue. With all steps of weight 1 and diagonals included,
                // the result is the Chebyshev distance.
                if (distances[nx, ny] <= nextDistance) continue;
                distances[nx, ny] = nextDistance;
                frontier.Enqueue(new Point(nx, ny));
            }
        }

        // 3. Keep a random share of the qualifying cells.
        const double selectionChance = 0.65;
        // This uses the same seed as AssignBiomes, XORed with a constant, so these draws differ
        // from the region seeds. It stays repeatable for a given Seed or map size.
        Random random = new Random((Seed != 0 ? Seed : width * 73856093 ^ height * 19349663) ^ 1836021102);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                if (grid[x, y] != 0 && distances[x, y] >= 5 && random.NextDouble() <= selectionChance)
                    FarPoints.Add(new Point(x, y));
            }
        }

        FarPoints.Sort(SortHelpers.Instance.CompareCellSums);
    }
}
