/*
 * Builds, decorates and draws an 80×80 tile dungeon in which 1 marks a wall and 0 an open floor
 * tile. GenerateLayout fills the grid with walls and carves rooms and corridors so that each shape
 * also appears in its mirrored or half-turned copies. It then rebuilds the per-wall rectangles and
 * the edge flags. GenerateFeatures sorts the open tiles into kinds and scatters rocks, crystals
 * and floor details using a fixed-seed Random. DrawMap and DrawSparkles read those shared
 * collections each frame, so generation has to run before drawing. The fog helpers measure
 * distance along the isometric diagonal as (X + Y) / tileSize. Texture lookups load their keys
 * once and cache them.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex.MapEditor;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class DungeonMap
    {
        /// <summary>
        /// Returns the smallest diagonal distance, in tiles, among the player (less one tile) and
        /// every active unit in game.Cells. For example, with tileSize 32, a player at (320,160)
        /// gives 480/32 − 1 = 14 and a unit at (96,96) gives 6, so the result is 6. It returns
        /// infinity when there is no game instance or tileSize is not positive.
        /// </summary>
        private float GetFogStartDistance()
        {
            MainGame game = MainGame.Instance();
            if (game == null || tileSize <= 0)
            {
                return float.PositiveInfinity;
            }
            float nearest = float.PositiveInfinity;
            if (game.Player != null)
            {
                // Only the player term subtracts a tile, which makes it match GetFogFarDistance
                // exactly.
                float distance = (game.Player.Position.X + game.Player.Position.Y) / tileSize - 1f;
                if (distance < nearest)
                {
                    nearest = distance;
                }
            }
            if (game.Cells != null)
            {
                // Null and inactive units are skipped. With no player and no active unit the
                // result stays infinity, and DrawFog reads that as no fog.
                foreach (GameContext unit in game.Cells.Values)
                {
                    if (unit != null && unit.IsActive())
                    {
                        float distance = (unit.Position.X + unit.Position.Y) / tileSize;
                        if (distance < nearest)
                        {
                            nearest = distance;
                        }
                    }
                }
            }
            return nearest;
        }

        /// <summary>
        /// Gives the player's diagonal tile distance plus half a tile. For example, a player at
        /// (320,160) with tileSize 32 gives 15.5. The result is infinity without a player or with a
        /// non-positive tileSize.
        /// </summary>
        private float GetFogNearDistance()
        {
            SpellData player = MainGame.Instance()?.Player;
            if (player == null || tileSize <= 0)
            {
                return float.PositiveInfinity;
            }
            return (player.Position.X + player.Position.Y) / tileSize + 0.5f;
        }

        /// <summary>
        /// Gives the player's diagonal tile distance minus one tile. This is the same value as the
        /// player term in GetFogStartDistance, so the start distance can never exceed this one.
        /// </summary>
        private float GetFogFarDistance()
        {
            SpellData player = MainGame.Instance()?.Player;
            if (player == null || tileSize <= 0)
            {
                return float.PositiveInfinity;
            }
            return (player.Position.X + player.Position.Y) / tileSize - 1f;
        }

        public float GetFogRange()
        {
            return GetFogFarDistance();
        }

        /// <summary>
        /// Draws fog only for a generated map in isometric view that has no fogLayer, and only when
        /// both distances are finite.
        /// </summary>
        public void DrawFog(SpriteBatch spriteBatch, Gameplay.ViewCamera camera)
        {
            if (!IsGenerated)
            {
                return;
            }
            if (!Camera.IsIsometric)
            {
                return;
            }
            if (fogLayer != null)
            {
                return;
            }
            float start = GetFogStartDistance();
            float end = GetFogFarDistance();
            if (float.IsPositiveInfinity(start) || float.IsPositiveInfinity(end))
            {
                return;
            }
            // The start distance is the minimum of this value and the unit distances, so it falls
            // strictly below the end only when some active unit sits more than a tile nearer the
            // origin diagonal than the player. Otherwise the two distances are equal and nothing
            // is drawn.
            if (start >= end)
            {
                return;
            }
            DrawFogBand(spriteBatch, start, end);
        }

        public void DrawFogBand(SpriteBatch spriteBatch, float start, float end)
        {
        }

        public void DrawFogLayer(SpriteBatch spriteBatch, Gameplay.ViewCamera camera)
        {
        }

        /// <summary>
        /// Draws the texture once for each AltRects entry, unless the collection is null or the
        /// camera is in low detail.
        /// </summary>
        public void DrawRoomOutlines(SpriteBatch spriteBatch, Gameplay.ViewCamera camera, Texture2D texture)
        {
            if (AltRects == null || Camera.LowDetail)
            {
                return;
            }
            foreach (KeyValuePair<Point, Rectangle> entry in AltRects)
            {
                if (Camera.IsIsometric)
                {
                    // In isometric view, the rectangle's centre is projected and a fixed 296×216
                    // sprite is centred on that point. For example, a rect (0,0,64,32) projects
                    // its centre (32,16), and the sprite's top-left sits 148 and 108 pixels back
                    // from that screen point.
                    Rectangle bounds = entry.Value;
                    Vector2 center = new Vector2(bounds.X + bounds.Width * 0.5f, bounds.Y + bounds.Height * 0.5f);
                    Vector2 screen = Camera.Project(center.X, center.Y);
                    int outlineWidth = 296;
                    int outlineHeight = 216;
                    Rectangle destination = new Rectangle((int)(screen.X - outlineWidth * 0.5f), (int)(screen.Y - outlineHeight * 0.5f), outlineWidth, outlineHeight);
                    spriteBatch.Draw(texture, destination, Color.White);
                }
                else
                {
                    // Outside isometric view the rectangle is passed whole to the camera's
                    // projected draw.
                    Camera.DrawProjected(spriteBatch, texture, entry.Value, Color.White);
                }
            }
        }

        /// <summary>
        /// Fills CellRects with one pixel rectangle for each wall tile. For example, with tileSize
        /// 32 the wall tile (2,3) becomes (64,96,32,32). The dictionary is cleared first so entries
        /// from an earlier layout never remain, and it is left empty when Tiles is null.
        /// </summary>
        public void BuildRoomBounds()
        {
            CellRects.Clear();
            if (Tiles == null)
            {
                return;
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (Tiles[x, y] == 1)
                    {
                        CellRects[new Point(x, y)] = new Rectangle(x * tileSize, y * tileSize, tileSize, tileSize);
                    }
                }
            }
        }

        /// <summary>
        /// Marks each wall tile as an edge when any in-grid left, right, up or down neighbour is
        /// not a wall. Neighbours outside the grid are ignored, so a border wall is not an edge
        /// just for touching the grid boundary. Only wall tiles get entries, and DrawMap uses these
        /// flags to pick the edge texture.
        /// </summary>
        public void BuildEdgeFlags()
        {
            Flags.Clear();
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    if (Tiles[x, y] == 1)
                    {
                        bool isEdge = false;
                        int[,] offsets = new int[,] { { -1, 0 }, { 1, 0 }, { 0, -1 }, { 0, 1 } };
                        for (int i = 0; i < 4; i++)
                        {
                            int nx = x + offsets[i, 0];
                            int ny = y + offsets[i, 1];
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height && Tiles[nx, ny] != 1)
                            {
                                isEdge = true;
                                break;
                            }
                        }
                        Flags[new Point(x, y)] = isEdge;
                    }
                }
            }
        }

        /// <summary>
        /// When a fogLayer exists, the layer and the AltRects highlights are drawn and the per-tile
        /// pass is skipped. Otherwise the order is: floor and feature sprites, walls with their
        /// overlays, decorations while visible, and AltRects highlights drawn last.
        /// </summary>
        public void DrawMap(SpriteBatch spriteBatch)
        {
            if (!IsGenerated || Tiles == null)
            {
                return;
            }
            if (fogLayer != null)
            {
                fogLayer.Draw(spriteBatch, tileSize);
                foreach (KeyValuePair<Point, Rectangle> entry in AltRects)
                {
                    spriteBatch.Draw(MainGame.Instance().pixelTexture2.HighlightTexture(), entry.Value, Color.White);
                }
                return;
            }
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Point cell = new Point(x, y);
                    Rectangle destination = new Rectangle(x * tileSize, y * tileSize, tileSize, tileSize);
                    if (Tiles[x, y] == 0)
                    {
                        spriteBatch.Draw(MainGame.Instance().pixelTexture2.FloorTexture(), destination, Color.White);
                        if (featureSprites.TryGetValue(cell, out Texture2D feature))
                        {
                            // Features are drawn at 1.5× their texture size and centred in the
                            // tile. For example, a 16×16 sprite on a 32-pixel tile becomes 24×24
                            // and is offset by (32 − 24) / 2 = 4 pixels on each axis, while a
                            // sprite larger than the tile gets a negative offset and overhangs it.
                            float scale = 1.5f;
                            float featureWidth = feature.Width * scale;
                            float featureHeight = feature.Height * scale;
                            Vector2 position = new Vector2(x * tileSize + (tileSize - featureWidth) / 2f, y * tileSize + (tileSize - featureHeight) / 2f);
                            spriteBatch.Draw(feature, position, null, Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                        }
                    }
                    else if (Tiles[x, y] == 1)
                    {
                        // The ContainsKey check lets a wall with no flag entry, such as one carved
                        // after BuildEdgeFlags ran, fall back to the plain wall texture.
                        Texture2D wall = Flags.ContainsKey(cell) && Flags[cell] ? tileAtlas.WallEdgeTexture() : tileAtlas.WallTexture();
                        spriteBatch.Draw(wall, destination, Color.White);
                        if (Textures.TryGetValue(cell, out Texture2D overlay))
                        {
                            spriteBatch.Draw(overlay, destination, Color.White);
                        }
                    }
                }
            }
            if (IsVisible() && decorations.Count > 0)
            {
                foreach (MapDecoration decoration in decorations)
                {
                    Texture2D texture = FindTexture(decoration.TextureKey);
                    if (texture != null)
                    {
                        Rectangle destination = new Rectangle(decoration.TileX * tileSize, decoration.TileY * tileSize, tileSize, tileSize);
                        spriteBatch.Draw(texture, destination, Color.White);
                    }
                }
            }
            foreach (KeyValuePair<Point, Rectangle> entry in AltRects)
            {
                spriteBatch.Draw(MainGame.Instance().pixelTexture2.HighlightTexture(), entry.Value, Color.White);
            }
        }

        /// <summary>
        /// Chooses the foliage kind and tint in priority order: an active profile override while
        /// previewing, then the fixed arcane purple when flipped, then the biome's foliage when
        /// HasOverride holds, and finally normal foliage in white.
        /// </summary>
        private (FoliageKind, Color) GetBiomeTint()
        {
            if (IsPreview() && ProfileStore.ActiveOverride() != null)
            {
                return (ProfileStore.ActiveOverride().Palette, ProfileStore.ActiveOverride().TintColor);
            }
            if (IsFlipped())
            {
                return (FoliageKind.Arcane, new Color(205, 115, 240));
            }
            if (HasOverride())
            {
                return Foliage.ForBiome(Biome);
            }
            return (FoliageKind.Normal, Color.White);
        }

        /// <summary>
        /// Scatters foliage blades over visible open tiles within the inclusive range minX..maxX by
        /// minY..maxY, in isometric view only. The range indexes Tiles and Tiles2 directly, so the
        /// caller has to keep it inside the grid.
        /// </summary>
        internal void DrawSparkles(SpriteBatch spriteBatch, int minX, int maxX, int minY, int maxY, Rectangle view, HashSet<Point> skipped)
        {
            if (!Foliage.Enabled || !Camera.IsIsometric || Foliage.Texture is null)
            {
                return;
            }
            if (IsDiscovered() || IsFocused())
            {
                return;
            }
            (FoliageKind kind, Color tint) = GetBiomeTint();
            // The kind indexes into parallel start and count tables to pick a contiguous run of
            // sprite indices. An empty run means there is nothing to draw.
            int firstSprite = FoliageSprites.Starts[(int)kind];
            int spriteCount = FoliageSprites.Counts[(int)kind];
            if (spriteCount == 0)
            {
                return;
            }
            // The set of decorated tiles is rebuilt whenever the decoration count differs from the
            // count stored in hoverIndex at the last rebuild, so a change that keeps the count the
            // same does not refresh it.
            if (IsVisible() && decorations.Count != hoverIndex)
            {
                decorationTiles = new HashSet<Point>();
                foreach (MapDecoration decoration in decorations)
                {
                    decorationTiles.Add(new Point(decoration.TileX, decoration.TileY));
                }
                hoverIndex = decorations.Count;
            }
            HashSet<Point> decorated = IsVisible() ? decorationTiles : null;
            Dictionary<Point, GameContext> units = MainGame.Instance().Cells;
            float spreadX = 212f;
            float spreadY = 120f;
            // ScatterPoints is a reused buffer that is refilled on every call.
            ScatterPoints.Clear();
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    // Blades grow only on open tiles whose Tiles2 value is not the default. When
                    // the map is flipped, only tiles of kind 4 qualify.
                    if (Tiles[x, y] != 0 || Tiles2[x, y] == default(Tile))
                    {
                        continue;
                    }
                    if (IsFlipped() && GetTileKind(x, y) != 4)
                    {
                        continue;
                    }
                    if (!Camera.IsTileVisible(x, y, view))
                    {
                        continue;
                    }
                    Point cell = new Point(x, y);
                    if (skipped != null && skipped.Contains(cell))
                    {
                        continue;
                    }
                    // Tiles holding content, a unit, an AltRects entry or a visible decoration
                    // stay bare.
                    if (HasContent(cell) || units.ContainsKey(cell) || AltRects.ContainsKey(cell))
                    {
                        continue;
                    }
                    if (decorated != null && decorated.Contains(cell))
                    {
                        continue;
                    }
                    Vector2 basePosition = Camera.Project(x, y);
                    // The hash is seeded from the tile coordinates and the map seed, so each tile
                    // gets the same blades on every frame.
                    uint hash = Foliage.Hash(x, y, seed);
                    int firstIndex = ScatterPoints.Count;
                    // Each tile gets three blades. The values u and v are 0.16 plus 0.68 times a
                    // unit value, so they run from 0.16 to 0.84. The offset is ((u − v)·212, (u +
                    // v − 1)·120): u = v = 0.5 lands on the projected tile point, and u = 0.84
                    // with v = 0.16 lands 144.16 pixels to the right at the same height.
                    for (int i = 0; i < 3; i++)
                    {
                        hash = Foliage.NextHash(hash);
                        float u = 0.16f + 0.68f * Foliage.ToUnit(hash);
                        hash = Foliage.NextHash(hash);
                        float v = 0.16f + 0.68f * Foliage.ToUnit(hash);
                        hash = Foliage.NextHash(hash);
                        // The hash modulo the run length picks a sprite inside the kind's run.
                        int sprite = firstSprite + (int)(hash % (uint)spriteCount);
                        (Vector2, int) blade = (basePosition + new Vector2((u - v) * spreadX, (u + v - 1f) * spreadY), sprite);
                        int index = ScatterPoints.Count;
                        ScatterPoints.Add(blade);
                        // An insertion sort orders this tile's three blades by screen Y, stopping
                        // at firstIndex. Blades from different tiles keep the order of the
                        // x-then-y loop.
                        for (; index > firstIndex && ScatterPoints[index - 1].Item1.Y > blade.Item1.Y; index--)
                        {
                            ScatterPoints[index] = ScatterPoints[index - 1];
                        }
                        ScatterPoints[index] = blade;
                    }
                }
            }
            // Two passes are made: every blade is drawn first in white with the flag true, then
            // all are redrawn with the biome tint and the flag false. This way every first-pass
            // draw is queued before any second-pass draw.
            for (int i = 0; i < ScatterPoints.Count; i++)
            {
                Foliage.DrawBlade(spriteBatch, ScatterPoints[i].Item2, ScatterPoints[i].Item1, Color.White, true);
            }
            for (int i = 0; i < ScatterPoints.Count; i++)
            {
                Foliage.DrawBlade(spriteBatch, ScatterPoints[i].Item2, ScatterPoints[i].Item1, tint, false);
            }
        }

        public bool IsFlipped()
        {
            return isFlipped;
        }

        private void SetFlipped(bool value)
        {
            isFlipped = value;
        }

        /// <summary>
        /// These accessors return the stored arrays and list themselves, so callers share them with
        /// the map.
        /// </summary>
        public Rectangle[] GetBlockedRects()
        {
            return blockedRects;
        }

        public Point[] GetNorthPoints()
        {
            return northPoints;
        }

        public Point[] GetSouthPoints()
        {
            return scanEnds;
        }

        public Point[] GetEastPoints()
        {
            return eastPoints;
        }

        public Point[] GetWestPoints()
        {
            return scanCorners;
        }

        public Point[][][] GetCornerPoints()
        {
            return cornerPoints;
        }

        public Point[][] GetEdgePoints()
        {
            return edgePoints;
        }

        public Point[][] GetInnerPoints()
        {
            return innerPoints;
        }

        public Point[][] GetOuterPoints()
        {
            return arcPaths;
        }

        public List<TileEntry> GetRoomDescriptors()
        {
            return overlays;
        }

        /// <summary>
        /// Turns a point half a turn about the centre of the 0..79 grid. For example, (3,59)
        /// becomes (76,20).
        /// </summary>
        private static Point RotatePointHalfTurn(Point point)
        {
            return new Point(79 - point.X, 79 - point.Y);
        }

        /// <summary>
        /// Reflects a point across the anti-diagonal x + y = 79. For example, (3,59) becomes
        /// (20,76).
        /// </summary>
        private static Point ReflectPointDiagonal(Point point)
        {
            return new Point(79 - point.Y, 79 - point.X);
        }

        /// <summary>
        /// Applies one of four symmetries of the 80×80 grid: 1 reflects across the anti-diagonal, 2
        /// turns half a turn, and 3 combines both, which gives (y,x), a swap across the main
        /// diagonal. Any other value leaves the point unchanged.
        /// </summary>
        private static Point BiomeKind(Point point, int rotation)
        {
            Point result;
            switch (rotation)
            {
                case 1:
                    result = ReflectPointDiagonal(point);
                    break;
                case 2:
                    result = RotatePointHalfTurn(point);
                    break;
                case 3:
                    result = RotatePointHalfTurn(ReflectPointDiagonal(point));
                    break;
                default:
                    result = point;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Transforms the inclusive top-left and bottom-right cells, then rebuilds the rectangle
        /// from their min and max so a flipped order still gives a positive size. For example, the
        /// start rect (3,59,18,18) with rotation 2 maps to the corners (76,20) and (59,3), giving
        /// (59,3,18,18).
        /// </summary>
        private static Rectangle RotateRect(Rectangle rect, int rotation)
        {
            Point first = BiomeKind(new Point(rect.Left, rect.Top), rotation);
            Point last = BiomeKind(new Point(rect.Right - 1, rect.Bottom - 1), rotation);
            int left = Math.Min(first.X, last.X);
            int top = Math.Min(first.Y, last.Y);
            int right = Math.Max(first.X, last.X);
            int bottom = Math.Max(first.Y, last.Y);
            return new Rectangle(left, top, right - left + 1, bottom - top + 1);
        }

        /// <summary>
        /// True for cells within two of the main diagonal x = y, limited to the range 6..73 on both
        /// axes.
        /// </summary>
        private static bool IsNearDiagonalBand(int x, int y)
        {
            return Math.Abs(x - y) <= 2 && x >= 6 && x <= 73 && y >= 6 && y <= 73;
        }

        /// <summary>
        /// Resets the map to solid wall, with Tiles2 set to Tile.Weapon and light level 0.5, and
        /// clears every placement collection before carving. The final four calls read the carved
        /// Tiles, so they have to stay after all ClearRectangle calls.
        /// </summary>
        public void GenerateLayout()
        {
            IsGenerated = true;
            width = 80;
            height = 80;
            Tiles = new int[width, height];
            Blockers = new byte[width, height];
            Tiles2 = new Tile[width, height];
            lightLevels = new float[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Tiles[x, y] = 1;
                    Tiles2[x, y] = Tile.Weapon;
                    lightLevels[x, y] = 0.5f;
                }
            }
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
            Rectangle start = GetStartRect();
            ClearRectangle(start);
            ClearRectangle(RotateRect(start, 2));
            // The value of span is start.Top − 3, which is 56. This makes the left-edge corridor
            // (3,3,10,56) end at row 58, just above the start room at row 59. The top corridor
            // uses the same length, and both are repeated in their half-turned copies.
            int span = start.Top - 3;
            ClearRectangle(new Rectangle(3, 3, 10, span));
            ClearRectangle(new Rectangle(3, 3, span, 10));
            ClearRectangle(RotateRect(new Rectangle(3, 3, 10, span), 2));
            ClearRectangle(RotateRect(new Rectangle(3, 3, span, 10), 2));
            // Opens a band seven cells either side of the anti-diagonal. Columns run from
            // start.Right − 3 = 18 to 61 and rows from 6 to 73. For example, column 18 opens rows
            // 54 to 68, where x + y falls between 72 and 86.
            for (int x = start.Right - 3; x <= 79 - (start.Right - 3); x++)
            {
                for (int y = 6; y <= 73; y++)
                {
                    if (Math.Abs(x + y - 79) <= 7)
                    {
                        Tiles[x, y] = 0;
                    }
                }
            }
            // Source rectangles are carved in all four symmetries, while the ice rectangles are
            // carved only unchanged and half-turned.
            for (int rotation = 0; rotation < 4; rotation++)
            {
                foreach (Rectangle rect in SnowSourceRects)
                {
                    ClearRectangle(RotateRect(rect, rotation));
                }
                foreach (var (source, _) in TileSourceRects)
                {
                    ClearRectangle(RotateRect(source, rotation));
                }
            }
            foreach (int rotation in new int[] { 0, 2 })
            {
                ClearRectangle(RotateRect(SmallIceRect, rotation));
                ClearRectangle(RotateRect(IcicleRect, rotation));
                ClearRectangle(RotateRect(LargeIceRect, rotation));
            }
            FinishCarving();
            BuildRoomBounds();
            BuildEdgeFlags();
            AssignBiomes();
        }

        /// <summary>
        /// Classifies the open tiles and splits the wall tiles into ReservedCells, which lie near
        /// the main diagonal, and ambientCells. It then collects the cells that must stay clear and
        /// places clutter. The layers grid is at least 1×1 so indexing stays valid when Tiles is
        /// null. The point arrays must hold at least two entries, and the edge and corner arrays at
        /// least three per entry.
        /// </summary>
        private void GenerateFeatures()
        {
            CarveContext ctx = default;
            ctx.Map = this;
            ctx.Width = Tiles?.GetLength(0) ?? 0;
            ctx.Height = Tiles?.GetLength(1) ?? 0;
            layers = new byte[Math.Max(1, ctx.Width), Math.Max(1, ctx.Height)];
            ReservedCells.Clear();
            ambientCells.Clear();
            OverlayTextures.Clear();
            actorInfo.Clear();
            featureSprites.Clear();
            Textures.Clear();
            occupied.Clear();
            placedTiles = new();
            for (int x = 0; x < ctx.Width; x++)
            {
                for (int y = 0; y < ctx.Height; y++)
                {
                    if (Tiles[x, y] == 0)
                    {
                        layers[x, y] = ClassifyTile(x, y);
                    }
                    else if (IsNearDiagonalBand(x, y))
                    {
                        ReservedCells.Add(new Point(x, y));
                    }
                    else
                    {
                        ambientCells.Add(new Point(x, y));
                    }
                }
            }
            ctx.Reserved = new HashSet<Point>();
            for (int i = 0; i < 2; i++)
            {
                ctx.Reserved.Add(GetNorthPoints()[i]);
                ctx.Reserved.Add(GetSouthPoints()[i]);
                ctx.Reserved.Add(GetEastPoints()[i]);
                ctx.Reserved.Add(GetWestPoints()[i]);
                foreach (Point point in GetOuterPoints()[i])
                {
                    ctx.Reserved.Add(point);
                }
                for (int j = 0; j < 3; j++)
                {
                    ctx.Reserved.Add(GetEdgePoints()[i][j]);
                    foreach (Point point in GetCornerPoints()[i][j])
                    {
                        ctx.Reserved.Add(point);
                    }
                }
            }
            // Null inner routes are skipped, unlike the other point arrays.
            foreach (Point[] route in GetInnerPoints())
            {
                if (route != null)
                {
                    foreach (Point point in route)
                    {
                        ctx.Reserved.Add(point);
                    }
                }
            }
            foreach (TileEntry entry in GetRoomDescriptors())
            {
                ctx.Reserved.Add(entry.Cell);
            }
            Rectangle start = GetStartRect();
            BlockWithNeighbor(new Point(start.Left, start.Top), ref ctx);
            BlockWithNeighbor(new Point(start.Right - 1, start.Bottom - 1), ref ctx);
            BlockWithNeighbor(new Point(start.Left, start.Bottom - 1), ref ctx);
            // Blocks points down the left column every 8 rows from 16 to start.Top − 6 = 53, which
            // gives rows 16, 24, 32, 40 and 48. Each point is also blocked in its three symmetric
            // copies.
            for (int y = 16; y <= start.Top - 6; y += 8)
            {
                Point point = new Point(3, y);
                BlockIfOpen(point, ref ctx);
                BlockIfOpen(ReflectPointDiagonal(point), ref ctx);
                BlockIfOpen(RotatePointHalfTurn(point), ref ctx);
                BlockIfOpen(RotatePointHalfTurn(ReflectPointDiagonal(point)), ref ctx);
            }
            for (int rotation = 0; rotation < 4; rotation++)
            {
                foreach (var (source, _) in TileSourceRects)
                {
                    BlockIfOpen(BiomeKind(new Point(source.Left, source.Top), rotation), ref ctx);
                }
            }
            Atlas atlas = tileAtlas;
            Texture2D[] boulders = atlas.BoulderTextures();
            Texture2D[] rocks = atlas.RockTextures();
            Texture2D[] crystals = atlas.CrystalTextures();
            bool hasBoulders = boulders != null && boulders.Length != 0;
            bool hasRocks = rocks != null && rocks.Length != 0;
            bool hasCrystals = crystals != null && crystals.Length != 0;
            bool decorate = !Camera.LowDetail && (hasBoulders || hasRocks);
            // A fixed seed makes the placement repeat for the same map.
            Random random = new Random(20261129);
            foreach (Point cell in ambientCells)
            {
                // All four rolls are drawn before any skip, so every ambient cell uses exactly
                // four values. Skipping a cell therefore never shifts the rolls of later cells.
                double placeRoll = random.NextDouble();
                double kindRoll = random.NextDouble();
                int spriteRoll = random.Next(65536);
                int colorRoll = random.Next(3);
                if (!decorate)
                {
                    continue;
                }
                int x = cell.X;
                int y = cell.Y;
                // A wall is left bare when the cell to its left, above it, or above-left counts as
                // open.
                if (IsOpenWithin(x - 1, y, ref ctx) || IsOpenWithin(x, y - 1, ref ctx) || IsOpenWithin(x - 1, y - 1, ref ctx))
                {
                    continue;
                }
                // The wall counts as near an opening when any cell in the 5×5 block around it is
                // open. The break and the loop condition end the search at the first hit.
                bool nearOpening = false;
                for (int dx = -2; dx <= 2 && !nearOpening; dx++)
                {
                    for (int dy = -2; dy <= 2; dy++)
                    {
                        if (IsOpenWithin(x + dx, y + dy, ref ctx))
                        {
                            nearOpening = true;
                            break;
                        }
                    }
                }
                // Cells within three tiles of the grid border are placed when placeRoll is at most
                // 0.82, and others when it is at most 0.64.
                bool nearEdge = x < 3 || y < 3 || x > 76 || y > 76;
                if (placeRoll > (nearEdge ? 0.82 : 0.64))
                {
                    continue;
                }
                // The kind is checked in this order. A crystal needs an opening nearby, no nearby
                // border and a kindRoll above 0.9, and colorRoll picks one of three glows. A large
                // rock at scale 1.9 needs no opening nearby and a kindRoll below 0.07. A boulder
                // is chosen below 0.62, or whenever there are no rocks. Anything else becomes a
                // rock. The sprite is spriteRoll modulo the array length; for example, 1000 with 3
                // boulders picks index 1.
                if (hasCrystals && nearOpening && !nearEdge && kindRoll > 0.9)
                {
                    Color glow;
                    switch (colorRoll)
                    {
                        case 0:
                            glow = new Color(255, 90, 80);
                            break;
                        case 1:
                            glow = new Color(190, 110, 255);
                            break;
                        default:
                            glow = new Color(110, 255, 140);
                            break;
                    }
                    actorInfo[cell] = (crystals[spriteRoll % crystals.Length], 0.96f, true, glow);
                }
                else if (atlas.LargeRockTexture() != null && !nearOpening && kindRoll < 0.07)
                {
                    actorInfo[cell] = (atlas.LargeRockTexture(), 1.9f, true, default(Color));
                }
                else if (hasBoulders && (kindRoll < 0.62 || !hasRocks))
                {
                    actorInfo[cell] = (boulders[spriteRoll % boulders.Length], 1.32f, true, default(Color));
                }
                else if (hasRocks)
                {
                    actorInfo[cell] = (rocks[spriteRoll % rocks.Length], 1.32f, true, default(Color));
                }
            }
            // This pass also draws its two rolls before any skip, for the same fixed sequence per
            // cell. Only unreserved, unoccupied open tiles of kind 4 (16% chance) or kind 1 (5%
            // chance) get one of six floor details.
            for (int x = 0; x < ctx.Width; x++)
            {
                for (int y = 0; y < ctx.Height; y++)
                {
                    double roll = random.NextDouble();
                    int variant = random.Next(6);
                    if (Tiles[x, y] != 0)
                    {
                        continue;
                    }
                    int kind = layers[x, y];
                    Point cell = new Point(x, y);
                    if (kind != 4 && kind != 1)
                    {
                        continue;
                    }
                    if (ctx.Reserved.Contains(cell) || occupied.Contains(cell))
                    {
                        continue;
                    }
                    if (roll > (kind == 4 ? 0.16 : 0.05))
                    {
                        continue;
                    }
                    Texture2D feature;
                    switch (variant)
                    {
                        case 0:
                            feature = atlas.FloorDetail1();
                            break;
                        case 1:
                            feature = atlas.FloorDetail2();
                            break;
                        case 2:
                            feature = atlas.FloorDetail3();
                            break;
                        case 3:
                            feature = atlas.FloorDetail4();
                            break;
                        case 4:
                            feature = atlas.FloorDetail5();
                            break;
                        default:
                            feature = atlas.FloorDetail6();
                            break;
                    }
                    if (feature != null)
                    {
                        featureSprites[cell] = feature;
                    }
                }
            }
            // Each reserved wall cell gets a random overlay with a 5% chance, and DrawMap draws
            // these overlays on top of walls.
            foreach (Point cell in ReservedCells)
            {
                if (random.Next(100) < 5)
                {
                    Textures[cell] = PickRandomSprite(random);
                }
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins. A tile inside either blocked rect is kind
        /// 1. A tile within 12 of the border, or within 7 of the anti-diagonal, is kind 2. A tile
        /// near the main diagonal is kind 3. All others are kind 4. For example, (30,30) is kind 3
        /// and (20,40) is kind 4.
        /// </summary>
        private byte ClassifyTile(int x, int y)
        {
            if (GetBlockedRects()[0].Contains(x, y) || GetBlockedRects()[1].Contains(x, y))
            {
                return 1;
            }
            int margin = 12;
            int far = 79 - margin;
            if (x <= margin || y <= margin || x >= far || y >= far)
            {
                return 2;
            }
            if (Math.Abs(x + y - 79) <= 7)
            {
                return 2;
            }
            if (IsNearDiagonalBand(x, y))
            {
                return 3;
            }
            return 4;
        }

        /// <summary>
        /// Returns 0 outside the grid or before layers exists. Wall tiles also read 0, because
        /// GenerateFeatures writes layers only for open tiles.
        /// </summary>
        internal int GetTileKind(int x, int y)
        {
            if (layers == null || x < 0 || y < 0 || x >= layers.GetLength(0) || y >= layers.GetLength(1))
            {
                return 0;
            }
            return layers[x, y];
        }

        /// <summary>
        /// The start room covers columns 3 to 20 and rows 59 to 76.
        /// </summary>
        private static Rectangle GetStartRect()
        {
            return new Rectangle(3, 59, 18, 18);
        }

        /// <summary>
        /// Returns the first profile definition of tier Level.Eight, or null when there is none.
        /// </summary>
        private static ItemDefinition FindPreferredSetting()
        {
            foreach (ItemDefinition definition in ProfileStore.Definitions)
            {
                if (definition.Tier == Level.Eight)
                {
                    return definition;
                }
            }
            return null;
        }

        /// <summary>
        /// Runs once: isSealed is set before loading, so later calls return at once even when a
        /// lookup produced null. Non-empty keys from the preferred setting replace the default
        /// floor and border keys. The border falls back to the fallback key when the chosen key
        /// finds nothing.
        /// </summary>
        private void LoadTextures()
        {
            if (isSealed)
            {
                return;
            }
            isSealed = true;
            Atlas atlas = MainGame.Instance().pixelTexture2;
            string floorKey = Localization.LocalizedText.DefaultFloorKey();
            string borderKey = Localization.LocalizedText.DefaultBorderKey();
            ItemDefinition setting = FindPreferredSetting();
            if (setting != null)
            {
                if (!string.IsNullOrEmpty(setting.FloorTextureKey))
                {
                    floorKey = setting.FloorTextureKey;
                }
                if (!string.IsNullOrEmpty(setting.BorderTextureKey))
                {
                    borderKey = setting.BorderTextureKey;
                }
            }
            decorTexture = atlas.Get(floorKey);
            doorTexture = atlas.Get(Localization.LocalizedText.DoorKey());
            cornerTexture = atlas.Get(borderKey) ?? atlas.Get(Localization.LocalizedText.FallbackBorderKey());
        }

        /// <summary>
        /// A loaded decorTexture is used for every tile. Without it, the tile kind picks from the
        /// atlas with null fallbacks, and kinds 0 and 2 take the default stone-then-ground branch.
        /// </summary>
        private Texture2D GetFloorTexture(int x, int y)
        {
            LoadTextures();
            Atlas atlas = MainGame.Instance().pixelTexture2;
            if (decorTexture != null)
            {
                return decorTexture;
            }
            Texture2D texture;
            switch (GetTileKind(x, y))
            {
                case 1:
                    texture = atlas.GroundTexture();
                    break;
                case 3:
                    texture = atlas.DirtTexture() ?? atlas.StoneTexture();
                    break;
                case 4:
                    texture = doorTexture ?? atlas.DirtTexture() ?? atlas.StoneTexture();
                    break;
                default:
                    texture = atlas.StoneTexture() ?? atlas.GroundTexture();
                    break;
            }
            return texture;
        }

        /// <summary>
        /// Uses the cached border texture, or the atlas default border when none was found.
        /// </summary>
        private Texture2D GetBorderTexture()
        {
            LoadTextures();
            return cornerTexture ?? MainGame.Instance().pixelTexture2.DefaultBorderTexture();
        }
    }
}
