/*
 * Draws one map item per call according to its layer, and builds the dungeon grids either by
 * random generation or from a scene file. Generate either hands off to another builder while a
 * battle is active, or fills the map with wall, carves rooms and corridors, and marks floor that
 * touches wall. It then picks four alternate cells and scatters wall, overlay, blocker and
 * floor-feature sprites, undoing any overlay or blocker that IsStillConnected rejects, and
 * finishes with region types and, above ground, clutter points. LoadMap fills the same grids from
 * a scene instead, and both paths end in BuildEdgeFlags and AssignBiomes. Tiles holds 0 for floor,
 * 1 for wall and 2 for floor that MarkWalls found next to a wall, and most later passes only act
 * on cells equal to 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Boss;

namespace Game
{
    public partial class DungeonMap
    {
        /// <summary>
        /// Chooses the draw path from item.Layer: layers 0, 2, 3 and 4 each return from their own
        /// case, and any other layer falls to the default case, which draws a base sprite with an
        /// animated flame on top.
        /// </summary>
        private void DrawTile(SpriteBatch spriteBatch, DrawItem item)
        {
            switch (item.Layer)
            {
                case 0:
                {
                    // The recurring 424 by 160 footprint is scaled by 0.48 here, giving 203.52 by
                    // 76.8, while layers 3 and 4 scale the 424 width by item.Depth instead.
                    float drawWidth = 424 * 0.48f;
                    float drawHeight = 160 * 0.48f;
                    Camera.A(spriteBatch, item.Texture, item.Position.X, item.Position.Y, Color.White, drawWidth, drawHeight);
                    // The last argument is 4% of the draw width, about 8.14 for the 203.52 width
                    // above.
                    Camera.A(item.Texture, null, item.Position.X, item.Position.Y, drawWidth, drawHeight, drawWidth * 0.04f);
                    return;
                }
                case 3:
                {
                    Texture2D texture = item.Texture;
                    (int columns, int rows) = Atlas.cg(texture);
                    int frameWidth = texture.Width / columns, frameHeight = texture.Height / rows;
                    float drawWidth = 424 * item.Depth;
                    float drawOffset;
                    // Advances 8 frames per second over a 10-frame cycle; adding X*3 + Y*5 offsets
                    // the phase so items at different positions animate out of step. For example,
                    // at 2.0 s and position (10, 4): 16 + 30 + 20 = 66, and 66 % 10 gives frame 6.
                    int frame = (int)((float)MainGame.Instance().Elapsed().TotalSeconds * 8f + item.Position.X * 3 + item.Position.Y * 5) % 10;
                    // Turns the frame index into a cell of the sheet, reading across rows: with 4
                    // columns, frame 6 is column 2 of row 1.
                    Rectangle source = new(frame % columns * frameWidth, frame / columns * frameHeight, frameWidth, frameHeight);
                    // Visible items use the fixed 76.8 offset; other items take 108 plus the
                    // Atlas.A baseline, scaled from frame pixels to draw width.
                    if (item.IsVisible)
                    {
                        drawOffset = 160 * 0.48f;
                    }
                    else
                    {
                        float baseline = Atlas.A(texture, frameWidth, frameHeight);
                        drawOffset = 108 + (baseline * (drawWidth / frameWidth));
                    }
                    // A tint with zero alpha counts as no tint; otherwise the colour moves 35% of
                    // the way from white toward the item tint.
                    Color tint = item.Tint.A > 0 ? Color.Lerp(Color.White, item.Tint, 0.35f)  : Color.White;
                    Color ambient = ProfileStore.j();
                    // A non-white ambient colour from ProfileStore.j pulls the tint a further 85%
                    // toward it for visible items and 60% for the rest.
                    if (ambient != Color.White)
                        tint = Color.Lerp(tint, ambient, item.IsVisible ? 0.85f : 0.6f);
                    if (item.IsVisible)
                    {
                        // Preview or flipped maps take their floor from GetFloorTexture, and other
                        // maps take it from the shared atlas; the floor's Camera.A value is
                        // subtracted from the offset only when such a texture exists.
                        Texture2D? floorTexture = IsPreview() || IsFlipped() ? GetFloorTexture() : MainGame.Instance().pixelTexture2.Ck();
                        if (floorTexture != null)
                            drawOffset -= Camera.A(floorTexture);
                    }
                    Camera.A(spriteBatch, texture, source, item.Position.X, item.Position.Y, tint, drawWidth, drawOffset);
                    // Only non-visible items get this second call, which reuses the scaled
                    // baseline and adds 3% of the draw width.
                    if (!item.IsVisible)
                        Camera.A(texture, source, item.Position.X, item.Position.Y, drawWidth, drawOffset, Atlas.A(texture, frameWidth, frameHeight) * (drawWidth / frameWidth) + drawWidth * 0.03f);
                    return;
                }
                case 4:
                {
                    ItemDefinition? definition = ProfileStore.A();
                    // Without a definition, a fixed grey of (172, 170, 190) is used; with one, the
                    // grey is moved 30% toward definition.mnv.
                    Color tint = definition != null ? Color.Lerp(new Color(172, 170, 190), definition.mnv, 0.3f) : new Color(172, 170, 190);
                    float drawWidth = 424 * item.Depth;
                    float baseline = Atlas.A(item.Texture, 0, 0);
                    // This layer draws the whole texture rather than one frame, so the baseline is
                    // scaled by the full texture width.
                    float drawOffset = 108 + (baseline * (drawWidth / item.Texture.Width));
                    Camera.A(spriteBatch, item.Texture, item.Position.X, item.Position.Y, tint, drawWidth, drawOffset);
                    return;
                }
                case 2:
                {
                    Texture2D? floorTexture = IsPreview() || IsFlipped() ? GetFloorTexture() : MainGame.Instance().pixelTexture2.Ck();
                    if (floorTexture != null)
                    {
                        // Uses the same floor choice as layer 3; the height comes from
                        // Camera.A(floorTexture) on preview or flipped maps and is a fixed 132
                        // otherwise, and nothing is drawn when no texture is found.
                        float drawHeight = IsPreview() || IsFlipped() ? Camera.A(floorTexture) : 132;
                        Camera.A(spriteBatch, floorTexture, item.Position.X, item.Position.Y, Color.White, drawHeight);
                    }
                    return;
                }
                default:
                {
                    // The flame starts as atlas.cU() and is replaced by atlas.cu() when the map is
                    // ready and not flipped, or when an override is active in the Ice or Desert
                    // biome; the ?? keeps the earlier texture if cu() returns null.
                    Atlas atlas = MainGame.Instance().pixelTexture2;
                    Texture2D? baseTexture = atlas.cP();
                    Texture2D? flameTexture = atlas.cU();
                    Color flameTint = Color.White;
                    if (IsReady() && !IsFlipped())
                    {
                        flameTexture = atlas.cu() ?? flameTexture;
                    }
                    else
                    {
                        if (HasOverride())
                        {
                            switch (Biome)
                            {
                                case EvvaBex.RoguelikeBiome.Ice:
                                    flameTexture = atlas.cu() ?? flameTexture;
                                    break;
                                case EvvaBex.RoguelikeBiome.Desert:
                                    flameTexture = atlas.cu() ?? flameTexture;
                                    // Only the Desert override also recolours the flame, to (255,
                                    // 130, 240).
                                    flameTint = new Color(255, 130, 240);
                                    break;
                            }
                        }
                    }
                    float seconds = (float)MainGame.Instance().Elapsed().TotalSeconds;
                    float baseWidth = 110.24f;
                    float baseHeight = 160 * 0.48f;
                    // Keeps the base texture's aspect ratio at the fixed width: a 64 by 128
                    // texture gives 110.24 * 128 / 64 = 220.48. Without a base texture the value
                    // is 0.
                    float scaledHeight = baseTexture != null ? baseWidth * baseTexture.Height / baseTexture.Width : 0;
                    if (baseTexture != null)
                        Camera.A(spriteBatch, baseTexture, item.Position.X, item.Position.Y, Color.White, baseWidth, baseHeight);
                    if (flameTexture != null)
                    {
                        // Cycles 6 frames at 10 per second, using the same position phase offset
                        // as layer 3.
                        int frame = (int)(seconds * 10f + item.Position.X * 3 + item.Position.Y * 5) % 6;
                        // The flame sheet is read as 3 columns of 48 by 96 frames, so frame 4 maps
                        // to column 1, row 1, which is the source rectangle (48, 96).
                        Rectangle source = new Rectangle(frame % 3 * 48, frame / 3 * 96, 48, 96);
                        float flameWidth = baseWidth * 1.05f;
                        // Raises the flame to 22% of the base sprite's height: for a scaled height
                        // of 220.48 the offset is 76.8 - 220.48 + 48.5056 = -95.1744. Without a
                        // base texture it stays at 76.8.
                        float flameOffset = baseHeight - scaledHeight + (scaledHeight * 0.22f);
                        Camera.A(spriteBatch, flameTexture, source, item.Position.X, item.Position.Y, flameTint, flameWidth, flameOffset);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Maps a texture asset name to its corresponding in-memory texture on the atlas.
        /// </summary>
        private Texture2D? FindTexture(string name)
        {
            // A null or empty name returns null before the atlas is touched.
            if (string.IsNullOrEmpty(name)) return null;
            Atlas atlas = MainGame.Instance().pixelTexture2;
            // The guards run from top to bottom using ordinal, case-sensitive ==, so the first
            // matching LocalizedText value decides the result, and a name that matches none of
            // them yields null.
            return name switch
            {
                _ when name == Localization.LocalizedText.adW() => atlas.o(),
                _ when name == Localization.LocalizedText.aEA() => atlas.t(),
                _ when name == Localization.LocalizedText.aED() => atlas.s(),
                _ when name == Localization.LocalizedText.adw() => atlas.aT(),
                _ when name == Localization.LocalizedText.adX() => atlas.Q(),
                _ when name == Localization.LocalizedText.ady() => atlas.BT(),
                _ when name == Localization.LocalizedText.aEh() => atlas.bO(),
                _ when name == Localization.LocalizedText.aEd() => atlas.q(),
                _ when name == Localization.LocalizedText.aEK() => atlas.S(),
                _ when name == Localization.LocalizedText.aEI() => atlas.r(),
                _ when name == Localization.LocalizedText.aEE() => atlas.BK(),
                _ when name == Localization.LocalizedText.adx() => atlas.Ba(),
                _ when name == Localization.LocalizedText.aEl() => atlas.R(),
                _ when name == Localization.LocalizedText.aEe() => atlas.aU(),
                _ when name == Localization.LocalizedText.adY() => atlas.aX(),
                _ when name == Localization.LocalizedText.aEi() => atlas.az(),
                _ when name == Localization.LocalizedText.aEM() => atlas.BA(),
                _ when name == Localization.LocalizedText.aEO() => atlas.BJ(),
                _ when name == Localization.LocalizedText.aEa() => atlas.BL(),
                _ when name == Localization.LocalizedText.aEB() => atlas.BM(),
                _ when name == Localization.LocalizedText.aEJ() => atlas.BO(),
                _ when name == Localization.LocalizedText.aEm() => atlas.BQ(),
                _ when name == Localization.LocalizedText.aEN() => atlas.BR(),
                _ when name == Localization.LocalizedText.aEk() => atlas.Bn(),
                _ when name == Localization.LocalizedText.aEL() => atlas.BP(),
                _ when name == Localization.LocalizedText.aEb() => atlas.BS(),
                _ when name == Localization.LocalizedText.adZ() => atlas.BU(),
                _ when name == Localization.LocalizedText.adz() => atlas.BV(),
                _ when name == Localization.LocalizedText.aEC() => atlas.BW(),
                _ when name == Localization.LocalizedText.aEc() => atlas.BZ(),
                _ when name == Localization.LocalizedText.aEF() => atlas.bP(),
                _ when name == Localization.LocalizedText.aEj() => atlas.aE(),
                _ when name == Localization.LocalizedText.OB() => atlas.ae(),
                _ when name == Localization.LocalizedText.aEf() => atlas.aF(),
                _ when name == Localization.LocalizedText.aEG() => atlas.af(),
                _ when name == Localization.LocalizedText.aEg() => atlas.aG(),
                _ when name == Localization.LocalizedText.aEH() => atlas.ag(),
                _ when name == Localization.LocalizedText.aEo() => atlas.aI(),
                _ when name == Localization.LocalizedText.aEP() => atlas.ai(),
                _ when name == Localization.LocalizedText.aEp() => atlas.aJ(),
                _ when name == Localization.LocalizedText.aEQ() => atlas.aj(),
                _ when name == Localization.LocalizedText.aEq() => atlas.aK(),
                _ when name == Localization.LocalizedText.aER() => atlas.ak(),
                _ when name == Localization.LocalizedText.aEn() => atlas.B(),
                _ when name == Localization.LocalizedText.aEr() => atlas.N(),
                _ when name == Localization.LocalizedText.lU() => atlas.C(),
                _ when name == Localization.LocalizedText.EE() => atlas.E(),
                _ when name == Localization.LocalizedText.lu() => atlas.D(),
                _ => null
            };
        }

        /// <summary>
        /// Allocates the per-tile <see cref="Tiles2"/> and <see cref="lightLevels"/> grids (matching <see cref="Tiles"/>) with default entries.
        /// </summary>
        public void AllocateGrids()
        {
            // Sizes both grids from Tiles, so Tiles must already be allocated.
            int columns = Tiles.GetLength(0), rows = Tiles.GetLength(1);
            Tiles2 = new Tile[columns, rows];
            lightLevels = new float[columns, rows];

            for (int x = 0; x < columns; x++)
            {
                for (int y = 0; y < rows; y++)
                {
                    // Fills with Tile.B and full light of 1, while Generate uses Tile.A and
                    // LoadMap uses light 0.
                    Tiles2[x, y] = global::Game.Tile.B;
                    lightLevels[x, y] = 1;
                }
            }
        }

        /// <summary>
        /// Generates a new roguelike arrangement and draws a fresh random biome for the interior.
        /// </summary>
        public void Generate()
        {
            // While a battle is active, one of three other builders runs, chosen by loading screen
            // first and then IsDirty, and the method returns without touching the grids,
            // IsGenerated or Biome.
            if (MainGame.Instance().ActiveBattle != null)
            {
                if (MainGame.Instance().IsLoadingScreen())
                {
                    GenerateRoomLayout();
                }
                else if (MainGame.Instance().IsDirty)
                {
                    GenerateLayout();
                }
                else
                {
                    BuildSampleRooms();
                }

                return;
            }

            IsGenerated = true;
            Random random = new();

            SetUnderground(true);
            IsRoguelike = true;

            // Next(4) yields 0 to 3, so only the first four biome values can be picked.
            Biome = (EvvaBex.RoguelikeBiome)random.Next(4);

            // Every cell starts as wall (1), so only what GenerateRooms carves becomes floor;
            // Blockers stays all zero.
            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Tiles2[x, y] = global::Game.Tile.A;
                    Tiles[x, y] = 1; // Default to wall.
                }
            }
            GenerateRooms(random);
            // Must follow GenerateRooms, because the wall test has to see the final carved layout.
            MarkWalls();

            random = new Random();
            AltRects.Clear();
            int placedCount = 0;

            // Keeps drawing interior cells, away from the one-cell border, until four distinct
            // cells equal to 0 are found; cells that MarkWalls set to 2 never qualify. Each stored
            // rectangle is in pixels, for example cell (3, 5) with a tileSize of 32 gives (96,
            // 160, 32, 32).
            while (placedCount < 4)
            {
                int cellX = random.Next(1, width - 1), cellY = random.Next(1, height - 1);
                if (Tiles[cellX, cellY] == 0)
                {
                    Point cell = new(cellX, cellY);
                    if (!AltRects.ContainsKey(cell))
                    {
                        Rectangle bounds = new(cellX * tileSize, cellY * tileSize, tileSize, tileSize);
                        AltRects.Add(cell, bounds);
                        placedCount++;
                    }
                }
            }

            // ----- Walls -----
            BuildEdgeFlags();

            // ----- Decoration -----
            Textures.Clear();
            // Clears every decoration collection so that nothing from an earlier map survives a
            // regeneration.
            OverlayTextures.Clear();
            actorInfo.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            Random wallRandom = new();

            // Above ground, about 32% of wall cells get a random wall sprite, or aF() when aH()
            // returns null or an empty array.
            if (!IsUnderground())
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (Tiles[x, y] == 1) // Wall
                        {
                            Point cell = new(x, y);
                            if (wallRandom.NextDouble() <= 0.32)
                            {
                                Texture2D[]? wallSprites = tileAtlas.aH();
                                Textures[cell] = wallSprites?.Length > 0 ? wallSprites[wallRandom.Next(wallSprites.Length)] : tileAtlas.aF();
                            }
                        }
                    }
                }
            }

            // Underground, every cell that is not plain floor, both walls and cells marked 2, is
            // reserved.
            if (IsUnderground())
            {
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (Tiles[x, y] != 0)
                        {
                            ReservedCells.Add(new Point(x, y));
                        }
                    }
                }
            }

            Random overlayRandom = new();
            Texture2D[]? overlaySprites = tileAtlas.ah();
            ConnectivityState connectivity = default;
            // Both overlay passes depend on a non-empty overlay sprite array; the visited grid and
            // queue are created once and shared by every IsStillConnected call below.
            if (overlaySprites?.Length > 0)
            {
                connectivity.Visited = new bool[width, height];
                connectivity.Frontier = new Queue<Point>();
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        if (Tiles[x, y] == 0) // Floor
                        {
                            bool left = IsWalkable2(x - 1, y);
                            bool right = IsWalkable2(x + 1, y);
                            bool up = IsWalkable2(x, y - 1);
                            bool down = IsWalkable2(x, y + 1);

                            // Skips cells open on all four sides, straight passages (only left and
                            // right, or only up and down) and dead ends with one or no open side.
                            // For example, a cell open left and up has openCount 2, is not a
                            // passage, and remains a candidate.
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
                                        OverlayTextures[cell] = overlaySprites[overlayRandom.Next(overlaySprites.Length)];
                                        // The sprite is added first and taken off again when
                                        // IsStillConnected reports false.
                                        if (!IsStillConnected(ref connectivity))
                                            OverlayTextures.Remove(cell);
                                    }
                                }
                            }
                        }
                    }
                }
                // Underground, cells with an overlay or an alternate rectangle are skipped, and
                // the remaining candidates go through the same corner and junction test as above.
                if (IsUnderground())
                {
                    for (int x = 0; x < width; x++)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            Point cell = new(x, y);
                            if (Tiles[x, y] == 0 && !OverlayTextures.ContainsKey(cell) && !AltRects.ContainsKey(cell))
                            {
                                bool left = IsWalkable2(x - 1, y);
                                bool right = IsWalkable2(x + 1, y);
                                bool up = IsWalkable2(x, y - 1);
                                bool down = IsWalkable2(x, y + 1);
                                if (!(left & right & up & down))
                                {
                                    bool horizontalPassage = left & right && !up && !down;
                                    bool verticalPassage = up & down && !left && !right;
                                    int openCount = (left ? 1 : 0) + (right ? 1 : 0) + (up ? 1 : 0) + (down ? 1 : 0);
                                    if (!(horizontalPassage || verticalPassage) && openCount > 1)
                                    {
                                        // Deterministic sparse spread.
                                        if ((x * 3 + y * 5) % 9 == 0)
                                        {
                                            occupied.Add(cell);
                                            // As with overlays, the cell is added first and
                                            // removed again when IsStillConnected reports false.
                                            if (!IsStillConnected(ref connectivity))
                                                occupied.Remove(cell);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            featureSprites.Clear();
            Random featureRandom = new();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (Tiles[x, y] == 0)
                    {
                        Point cell = new Point(x, y);
                        // About a quarter of the floor cells get one of six feature sprites picked
                        // with equal odds, and a null sprite leaves the cell empty.
                        if (featureRandom.NextDouble() <= 0.25)
                        {
                            int variant = featureRandom.Next(6);
                            Texture2D? sprite = variant switch
                            {
                                0 => tileAtlas.aI(),
                                1 => tileAtlas.ai(),
                                2 => tileAtlas.aJ(),
                                3 => tileAtlas.aj(),
                                4 => tileAtlas.aK(),
                                5 => tileAtlas.ak(),
                                _ => null,
                            };
                            if (sprite != null ) featureSprites[cell] = sprite;
                        }
                    }
                }
            }

            // Region types are assigned on both branches, while clutter is only planned above
            // ground.
            AssignBiomes();

            if (!IsUnderground())
                PlanClutter();
        }

        /// <summary>
        /// Generates a simple room with hallways interior layout.
        /// </summary>
        private void GenerateRooms(System.Random random)
        {
            // 1. Create a centre room
            int centerWidth = random.Next(12, 18), centerHeight = random.Next(12, 18);
            // The centre room is 12 to 17 cells on each side, since the upper bound of Next is
            // exclusive, and it is centred on the map midpoint.
            int centerX = width / 2, centerY = height / 2;
            int centerLeft = centerX - (centerWidth / 2), centerTop = centerY - (centerHeight / 2);

            ClearInnerRect(centerLeft, centerTop, centerWidth, centerHeight);

            // Keep track of room coordinates for connection
            List<Point> roomCenters = [new(centerX, centerY)];
            // The centre room goes into the list first, so later rooms cannot overlap it and index
            // 0 is the hub that every corridor leads to.
            List<Rectangle> rooms = [new(centerLeft, centerTop, centerWidth, centerHeight)];

            // 2. Generate smaller rooms
            int targetRooms = random.Next(14, 21);
            int attempts = 0;
            int placedRooms = 0;
            while (placedRooms < targetRooms && attempts < 500)
            {
                attempts++;
                // Rooms are 6 to 12 cells on each side and keep a two-cell margin from the edges;
                // a room position can only be drawn when width and height are at least 16, since
                // Next throws once its upper bound is below the lower bound.
                int roomWidth = random.Next(6, 13), roomHeight = random.Next(6, 13);
                int roomX = random.Next(2, width - roomWidth - 2), roomY = random.Next(2, height - roomHeight - 2);

                Rectangle room = new(roomX, roomY, roomWidth, roomHeight);
                // Rectangle.Intersects counts only a true overlap, so with the one-cell pad a new
                // room can come no closer than one wall cell to an existing room. For example,
                // next to a room ending at x = 20, a new room at x = 21 is accepted and leaves
                // column 20 as wall.
                Rectangle padded = new(roomX - 1, roomY - 1, roomWidth + 2, roomHeight + 2); // Buffer for spacing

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
                    ClearInnerRect(roomX, roomY, roomWidth, roomHeight);
                    rooms.Add(room);
                    roomCenters.Add(new Point(roomX + roomWidth / 2, roomY + roomHeight / 2));
                    placedRooms++;
                }
            }

            // 3. Connect rooms to the main room (index 0)
            for (int i = 1; i < roomCenters.Count; i++)
            {
                // Each extra room gets a corridor 3 to 5 wide to the centre, so every room is
                // joined to the hub.
                int corridorWidth = random.Next(3, 6);
                CarveCorridor(roomCenters[i], roomCenters[0], corridorWidth);
            }

            // 4. Add a few extra connections for loops
            int extraConnections = System.Math.Min(roomCenters.Count - 1, random.Next(2, 5));
            for (int i = 0; i < extraConnections; i++)
            {
                int from = random.Next(1, roomCenters.Count), to = random.Next(1, roomCenters.Count);
                if (from != to) CarveCorridor(roomCenters[from], roomCenters[to], random.Next(3, 5));
            }
        }

        /// <summary>
        /// Marks floor cells (<c>0</c>) that touch a wall cell (<c>1</c>) or the map edge among their
        /// 8 neighbours as <c>2</c>.
        /// </summary>
        private void MarkWalls()
        {
            if (Tiles == null) return;

            // Marks are gathered in a separate grid and only written after the scan, so the scan
            // reads only the values present before this method ran.
            bool[,] marked = new bool[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (Tiles[x, y] == 0)
                    {
                        bool touchesWall = false;
                        // The break ends the dy loop, and the !touchesWall condition then ends the
                        // dx loop. Diagonal neighbours count, and cells on the map edge are always
                        // marked because out-of-range neighbours count as wall.
                        for (int dx = -1; dx <= 1 && !touchesWall; dx++)
                        {
                            for (int dy = -1; dy <= 1; dy++)
                            {
                                if (dx == 0 && dy == 0) continue;
                                int nx = x + dx, ny = y + dy;
                                if (nx < 0 || ny < 0 || nx >= width || ny >= height || Tiles[nx, ny] == 1)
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
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (marked[x, y])
                        Tiles[x, y] = 2;
                }
            }
        }

        /// <summary>
        /// Collects a random share of non-floor cells that lie at least five steps from the nearest floor cell.
        /// </summary>
        private void PlanClutter()
        {
            // The list is cleared even when Tiles is null, so that case leaves no clutter at all.
            clutterPoints.Clear();
            if (Tiles == null) return;

            int[,] distances = new int[width, height];
            Queue<Point> frontier = new();

            // 1. Initialise distances (floor = 0, everything else = Infinity)
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Only cells equal to 0 start the search; cells marked 2 count as non-floor
                    // here and receive distances like walls.
                    if (Tiles[x, y] == 0)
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
            int[,] directions =
            {
                { -1, 0 }, {  1, 0 }, { 0, -1 }, { 0, 1 },
                { -1, -1 }, {  1, -1 }, { -1,  1 }, { 1,  1 }
            };

            // A breadth-first search from every floor cell at once over eight directions, so each
            // distance is the number of king moves to the nearest 0 cell.
            while (frontier.Count > 0)
            {
                Point current = frontier.Dequeue();
                int nextDistance = distances[current.X, current.Y] + 1;

                for (int i = 0; i < directions.GetLength(0); i++)
                {
                    int nx = current.X + directions[i, 0], ny = current.Y + directions[i, 1];
                    if (nx < 0 || ny < 0 || nx >= width || ny >= height) continue;
                    // A cell is only updated and enqueued again when its distance strictly
                    // improves.
                    if (distances[nx, ny] <= nextDistance) continue;
                    distances[nx, ny] = nextDistance;
                    // Advance the frontier once per strictly better distance.
                    frontier.Enqueue(new Point(nx, ny));
                }
            }

            // 3. Keep a random share of the qualifying cells.
            const double selectionChance = 0.65;
            // Uses the same base seed as AssignBiomes, either Counter or the mixed map size, XORed
            // with a constant so it draws a separate random stream; the same Counter and map size
            // always give the same clutter.
            Random random = new((Counter != 0 ? Counter : width * 73856093 ^ height * 19349663) ^ 1836021102);
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Cells no floor cell can reach keep int.MaxValue and therefore qualify, and
                    // about 65% of the qualifying cells are kept.
                    if (Tiles[x, y] != 0 && distances[x, y] >= 5 && random.NextDouble() <= selectionChance)
                        clutterPoints.Add(new Point(x, y));
                }
            }

            clutterPoints.Sort(DelegateCache.Instance.CompareByDiagonal);
        }


        /// <summary>
        /// Fills <see cref="Values"/> with a region type per cell, taken from the nearest random seed point.
        /// </summary>
        public void AssignBiomes()
        {
            Values = new int[width, height];
            // A Counter of 0 falls back to a seed mixed from the map size, so maps of equal size
            // share region layouts. The multiplications wrap silently on overflow, which is the
            // default for unchecked code.
            int seed = Counter != 0 ? Counter : width * 73856093 ^ height * 19349663;
            Random random = new(seed);
            // One seed point per ~250 tiles, with a minimum of 4 per map.
            int seedCount = System.Math.Max(4, width * height / 250);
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
                    // Squared distances are held in long; the strict < keeps the earlier seed
                    // point on ties, so every cell gets one of the four types of its nearest
                    // point.
                    long bestD = long.MaxValue;
                    for (int i = 0; i < seedCount; i++)
                    {
                        long dx = x - seedX[i], dy = y - seedY[i];
                        long d = dx * dx + dy * dy;
                        if (d < bestD)
                        {
                            bestD = d;
                            bestType = seedType[i];
                        }
                    }
                    Values[x, y] = bestType;
                }
            }
        }

        /// <summary>
        /// Loads an interior directly from a scene file, skipping in-memory generation.
        /// </summary>
        public void LoadMap(string sceneNameWithoutExtension, GraphicsDevice graphicsDevice)
        {
            // The scene is loaded with a null set and then passed to the second N.A overload
            // before its sizes are read.
            global::Gameplay.Ui.N.B scene = global::Gameplay.Ui.N.A(sceneNameWithoutExtension, (HashSet<string>?)null);
            global::Gameplay.Ui.N.A(scene);
            this.currentMap = scene;
            // Each dimension is at least 1, even when the scene reports zero or less.
            this.width = System.Math.Max(1, scene.oox);
            this.height = System.Math.Max(1, scene.b);

            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Tiles is copied straight from the scene with MarkWalls not run, so 2 appears
                    // only where the scene itself stores it; lights start at 0 here, not at the 1
                    // used by AllocateGrids.
                    Tiles[x, y] = scene.opa[x, y];
                    Tiles2[x, y] = global::Game.Tile.A;
                    lightLevels[x, y] = 0;
                }
            }

            Textures.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            occupied.Clear();
            ambientCells.Clear();
            ReservedCells.Clear();
            AltRects.Clear();

            var rng = new Random();
            int placedCount = 0;
            int attempts = 0;
            // The same placement of four alternate cells as in Generate, but capped at 5000 tries,
            // so a scene with few floor cells can end up with fewer than four.
            while (placedCount < 4 && attempts < 5000)
            {
                attempts++;
                int cellX = rng.Next(1, width - 1), cellY = rng.Next(1, height - 1);
                if (Tiles[cellX, cellY] == 0)
                {
                    Point cell = new(cellX, cellY);
                    if (!AltRects.ContainsKey(cell))
                    {
                        AltRects[cell] = new Rectangle(cellX * tileSize, cellY * tileSize, tileSize, tileSize);
                        placedCount++;
                    }
                }
            }

            // The previous fog layer is disposed before its replacement is built from the new
            // scene.
            fogLayer?.Dispose();
            fogLayer = new global::Gameplay.Ui.n(scene, graphicsDevice);
            fogLayer.A = GetTextureNameSet();
            BuildEdgeFlags();

            BuildRoomBounds();

            AssignBiomes();

            // Set only after every step above has run, so an exception on the way leaves the flag
            // as it was.
            IsGenerated = true;
        }

        /// <summary>
        /// Returns the set of texture names, compared case-insensitively, handed to the scene renderer.
        /// </summary>
        public static HashSet<string> GetTextureNameSet()
        {
            // Builds a new set on each call; with the case-insensitive comparer, names that differ
            // only in case count as one entry and lookups ignore case.
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                Localization.LocalizedText.aES(), Localization.LocalizedText.aEs(), Localization.LocalizedText.aET(), Localization.LocalizedText.aEt(),
                Localization.LocalizedText.aEU(), Localization.LocalizedText.aEu(), Localization.LocalizedText.aEV(), Localization.LocalizedText.aEv(), Localization.LocalizedText.aEW()
            };
        }
    }
}
