/*
 * Answers tile-map queries and picks textures and colours for drawing the map. The map's state is
 * an integer grid, an elevation grid, an obstacle byte grid and several point-keyed collections.
 * Walkability checks read the grid, those collections and the obstacle bytes; some mode flags can
 * override the grid. The marked, locked, editing, sealed, collapsed and ambient flags, together
 * with Biome, decide which atlas tiles, theme textures and colour palettes the getters return. In
 * editing mode the getters first try textures taken from BiomeData.CurrentBiome. LoadTiles must
 * run before any width or height query, because GetWidth and GetHeight read the dimensions of
 * grid.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class TileMap
{
    public bool IsBuilt;
    private ArtCatalog textures;
    private MapLoader.TileMap mapData;
    private TileMapRenderer effectLayer;
    /// <summary>
    /// Walkability grid indexed [x, y]. Any nonzero value blocks a cell in IsFree and IsBlockedAt,
    /// and PaintCells writes 1 into it. Its two dimensions are what GetWidth and GetHeight report.
    /// </summary>
    public int[,] grid;
    /// <summary>
    /// Read only through GetTile, which bounds-checks against this array's own size rather than
    /// grid's. The value it returns is passed to art.GetTileAt in GetTileTexture.
    /// </summary>
    public int[,] Elevations;
    public int Seed;
    public const int Margin = 4;
    /// <summary>
    /// Any nonzero byte blocks the cell in both IsBlockedAt and IsFree. LoadTiles replaces it with
    /// an all-zero array the same size as grid.
    /// </summary>
    public byte[,] Obstacles;
    /// <summary>
    /// Single-bit values 1, 2, 4 and 8; FlagMask equals all four OR-ed together (15).
    /// </summary>
    public const byte FlagLow = 1;
    public const byte FlagMid = 2;
    public const byte FlagHigh = 4;
    public const byte FlagTop = 8;
    public const byte FlagMask = 15;
    public const int KindEmpty = 0;
    public const int KindGround = 1;
    public const int KindSolid = 2;
    private const int maxRoomSize = 11;
    private static bool initialized;
    private bool visible;
    private bool marked;
    private Vector2? homePosition;
    private bool locked;
    private Point anchor;
    private bool editing;
    private bool hovered;
    private Vector2 origin;
    private float parallax;
    private Rectangle viewBounds;
    private Vector2 lastPosition;
    private Vector2 velocity;
    private Point cell;
    private Vector2 target;
    private Vector2 offset;
    public RoguelikeBiome Biome;
    private bool isSealed;
    private bool collapsed;
    private bool ambient;
    private Texture2D topTexture;
    private Texture2D sideTexture;
    private Texture2D baseTexture;
    private Vector2 drawOrigin;
    private Point baseTile;
    private Point gridCell;
    private Point minTile;
    private Point lastCell;
    private Point anchorTile;
    private Point endCell;
    private Rectangle clipBounds;
    private Rectangle cullArea;
    private bool isDirty;
    private Rectangle bounds;
    private Rectangle cameraBounds;
    private Rectangle outerBounds;
    private Rectangle innerBounds;
    private Rectangle cullBounds;
    private Point minCell;
    private Point maxCell;
    private Point pivotCell;
    private Point dragCell;
    public TileKind[,] Cells;
    private Func<int, int, bool> passableCheck;
    /// <summary>
    /// Per-cell light values. GetLightLevel returns 1 in place of a value whenever this is null or
    /// the cell is outside width by height.
    /// </summary>
    private float[,] intensities;
    private const byte tierZero = 0;
    private const byte tierOne = 1;
    private const byte tierTwo = 2;
    private const byte tierThree = 3;
    private const byte tierFour = 4;
    private const float shadeStrength = 0.55f;
    public const int ViewPadding = 2;
    public const int Spacing = 4;
    private int drawIndex;
    public const int MaxDepth = 5;
    private const bool drawGrid = false;
    private const int wallThickness = 8;
    private const int maxRooms = 44;
    private const int patchSize = 74;
    private const int sampleRate = 45;
    private const int noiseSeed = 81;
    private const float fadeDistance = 34f;
    private const int chunkSize = 12;
    private const int borderWidth = 6;
    internal const float LightRadius = 20f;
    private bool dirty;
    private const int corridorLength = 44;
    private const int roomPadding = 23;
    private const int hallWidth = 29;
    private const int ceilingHeight = 13;
    private bool[,] explored;
    private bool[,] discovered;
    private HashSet<Point> decorationTiles;

    /// <summary>
    /// Returns the first dimension of grid, the range of x. This throws if grid has not been set,
    /// so call LoadTiles first.
    /// </summary>
    public int GetWidth()
    {
        return grid.GetLength(0);
    }

    public int GetHeight()
    {
        return grid.GetLength(1);
    }

    public int GetTileSize()
    {
        return tileSize;
    }

    public bool HasOverlay()
    {
        return effectLayer != null;
    }

    /// <summary>
    /// Out-of-range or missing elevations read as 0. For example, GetTile(-1, 0) and any call made
    /// while Elevations is null both return 0.
    /// </summary>
    public int GetTile(int x, int y)
    {
        if (Elevations == null || x < 0 || y < 0 || x >= Elevations.GetLength(0) || y >= Elevations.GetLength(1))
        {
            return 0;
        }

        return Elevations[x, y];
    }

    /// <summary>
    /// Converts world coordinates to a tile by dividing by tileSize and truncating. With tileSize
    /// 32, worldX 70 becomes 70 / 32 = 2.19, so tileX is 2.
    /// </summary>
    public bool IsBlockedAt(float worldX, float worldY)
    {
        int tileX = (int)(worldX / (float)tileSize);
        int tileY = (int)(worldY / (float)tileSize);
        // Anything outside the map counts as blocked, so movement cannot leave the grid.
        if (tileX < 0 || tileY < 0 || tileX >= GetWidth() || tileY >= GetHeight())
        {
            return true;
        }

        // While locked, every in-bounds position is walkable; the grid, occupancy and obstacle
        // checks below are all skipped.
        if (IsLocked())
        {
            return false;
        }

        // A nonzero grid cell blocks, with one exception: while editing a dense biome, cells
        // listed in Openings stay passable. PaintCells puts cells into Openings and also sets them
        // to 1 in the grid.
        if (grid[tileX, tileY] != 0 && (!IsEditing() || !BiomeData.IsDense || !Openings.Contains(new Point(tileX, tileY))))
        {
            return true;
        }

        if (IsOccupied(new Point(tileX, tileY)))
        {
            return true;
        }

        if (Obstacles != null && Obstacles[tileX, tileY] != 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A stricter variant of IsBlockedAt that takes tile coordinates. Out-of-range cells are not
    /// free, and a nonzero grid cell is never free, whatever the locked or editing state.
    /// </summary>
    public bool IsFree(int x, int y)
    {
        if (x < 0 || y < 0 || x >= GetWidth() || y >= GetHeight())
        {
            return false;
        }

        if (grid[x, y] != 0)
        {
            return false;
        }

        if (IsOccupied(new Point(x, y)))
        {
            return false;
        }

        if (Obstacles != null && Obstacles[x, y] != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null input becomes a 1x1 grid holding 0. Width and height are stored before Obstacles is
    /// sized from them, and AssignBiomes runs last, on the new grid.
    /// </summary>
    public void LoadTiles(int[,] tiles)
    {
        grid = tiles ?? new int[1, 1];
        width = grid.GetLength(0);
        height = grid.GetLength(1);
        Obstacles = new byte[width, height];
        AssignBiomes();
    }

    /// <summary>
    /// LoadTiles runs first because it always resets Obstacles. The supplied obstacle array
    /// replaces that reset array only when both of its dimensions match the grid exactly; otherwise
    /// the all-zero array stays.
    /// </summary>
    public void LoadTilesWithObstacles(int[,] tiles, byte[,] obstacles)
    {
        LoadTiles(tiles);
        if (obstacles != null && obstacles.GetLength(0) == width && obstacles.GetLength(1) == height)
        {
            Obstacles = obstacles;
        }
    }

    public IReadOnlyCollection<Point> GetSolidCells()
    {
        return blockedTiles;
    }

    public IReadOnlyCollection<Point> GetPaintedCells()
    {
        return Openings;
    }

    /// <summary>
    /// A cell counts as occupied if it appears in any of the four collections: floorTextures,
    /// blockedTiles, Highlights or blockedCells. Both walkability checks use this test.
    /// </summary>
    public bool IsOccupied(Point point)
    {
        if (!floorTextures.ContainsKey(point) && !blockedTiles.Contains(point) && !Highlights.ContainsKey(point) && !blockedCells.Contains(point))
        {
            return false;
        }

        return true;
    }

    internal IReadOnlyDictionary<Point, Texture2D> GetFloorTextures()
    {
        return floorTextures;
    }

    internal IReadOnlyList<(Point tile, int layerC, float sat)> LightEmitters
    {
        get
        {
            return animatedProps;
        }
    }

    internal IReadOnlyDictionary<Point, (Texture2D tex, float sc, bool bel, Color tint)> OverlayEntries
    {
        get
        {
            return Highlights;
        }
    }

    internal IReadOnlyDictionary<Point, Texture2D> GetDecorTextures()
    {
        return decorations;
    }

    internal IReadOnlyDictionary<Point, Texture2D> GetOverlayTextures()
    {
        return Props;
    }

    internal IReadOnlyList<Point> GetDecorCells()
    {
        return FarPoints;
    }

    internal IReadOnlyList<Point> GetPendingCells()
    {
        return Markers;
    }

    internal IReadOnlyList<EvvaBex.MapEditor.MapDecoration> GetDecorations2()
    {
        return decorations2;
    }

    /// <summary>
    /// Returns the literal 11, the same value as the maxRoomSize constant.
    /// </summary>
    internal static int GetMaxRoomSize()
    {
        return 11;
    }

    /// <summary>
    /// True if any one of the marked, locked, editing, dirty or sealed flags is set.
    /// </summary>
    internal bool HasActiveState()
    {
        if (!IsMarked() && !IsLocked() && !IsEditing() && !GetIsDirty())
        {
            return IsSealed();
        }

        return true;
    }

    internal bool CheckLocked()
    {
        return IsLocked();
    }

    /// <summary>
    /// Reports membership in Openings only while HasActiveState is true; otherwise every cell reads
    /// as unpainted.
    /// </summary>
    internal bool IsPainted(int x, int y)
    {
        if (HasActiveState())
        {
            return Openings.Contains(new Point(x, y));
        }

        return false;
    }

    /// <summary>
    /// Narrower than IsPainted: it needs both editing mode and a dense biome, the same pair that
    /// lets IsBlockedAt pass painted cells.
    /// </summary>
    internal bool IsEditorPainted(int x, int y)
    {
        if (IsEditing() && BiomeData.IsDense)
        {
            return Openings.Contains(new Point(x, y));
        }

        return false;
    }

    internal bool IsPending(int x, int y)
    {
        if (Markers.Count > 0)
        {
            return Markers.Contains(new Point(x, y));
        }

        return false;
    }

    internal float GetLightLevel(int x, int y)
    {
        if (intensities == null || x < 0 || y < 0 || x >= width || y >= height)
        {
            return 1f;
        }

        return intensities[x, y];
    }

    /// <summary>
    /// Marked or sealed maps prefer atlas tile 17 for every cell. When that tile is null, or
    /// neither flag is set, the texture is chosen by the cell's elevation.
    /// </summary>
    internal Texture2D GetTileTexture(int x, int y)
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        if (!IsMarked() && !IsSealed())
        {
            return art.GetTileAt(GetTile(x, y));
        }

        return art.GetTile17() ?? art.GetTileAt(GetTile(x, y));
    }

    internal Texture2D GetAtlas()
    {
        return textures.GetDefaultTile();
    }

    /// <summary>
    /// Special maps use the biome or theme base texture; all other maps use tile 18, or tile 06
    /// when tile 18 is null.
    /// </summary>
    internal Texture2D GetFloorTexture()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        if (IsSpecial())
        {
            return GetBaseTexture();
        }

        return art.GetTile18() ?? art.GetTile06();
    }

    /// <summary>
    /// Special maps take their outer and inner colours from the first two entries of
    /// GetLightPalette. Others get a fixed pair equal to the default palette's trim colours.
    /// </summary>
    internal (Color outer, Color inner) GetBiomeColors()
    {
        if (IsSpecial())
        {
            var (trim, innerTrim, _, _) = GetLightPalette();
            return (outer: trim, inner: innerTrim);
        }

        return (outer: new Color(120, 45, 25), inner: new Color(255, 180, 90));
    }

    /// <summary>
    /// The dirty flag wins over ambient. When ambient, only the Ice and Desert biomes swap to the
    /// shadow texture, and only Desert also tints it. Every other case keeps the panel texture with
    /// a white tint.
    /// </summary>
    internal (Texture2D ringTexture, Color tint) GetBackdrop()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        Texture2D ringTexture = art.PanelTexture;
        Color tint = Color.White;
        if (GetIsDirty())
        {
            ringTexture = art.ShadowTexture ?? ringTexture;
        }
        else if (IsAmbient())
        {
            switch (Biome)
            {
                case RoguelikeBiome.Ice:
                    ringTexture = art.ShadowTexture ?? ringTexture;
                    break;
                case RoguelikeBiome.Desert:
                    ringTexture = art.ShadowTexture ?? ringTexture;
                    tint = new Color(255, 130, 240);
                    break;
            }
        }

        return (ringTexture: ringTexture, tint: tint);
    }

    public bool IsVisible()
    {
        return visible;
    }

    public void SetVisible(bool value)
    {
        visible = value;
    }

    public bool IsMarked()
    {
        return marked;
    }

    private void SetMarked(bool value)
    {
        marked = value;
    }

    public bool IsLocked()
    {
        return locked;
    }

    private void SetLocked(bool value)
    {
        locked = value;
    }

    public HashSet<Point> GetRevealedCells()
    {
        return revealedCells;
    }

    public HashSet<Point> GetHiddenCells()
    {
        return hiddenCells;
    }

    public Point GetAnchor()
    {
        return anchor;
    }

    private void SetAnchor(Point value)
    {
        anchor = value;
    }

    public bool IsEditing()
    {
        return editing;
    }

    private void SetEditing(bool value)
    {
        editing = value;
    }

    public bool IsHovered()
    {
        return hovered;
    }

    private void SetHovered(bool value)
    {
        hovered = value;
    }

    public Vector2 GetOrigin()
    {
        return origin;
    }

    private void SetOrigin(Vector2 value)
    {
        origin = value;
    }

    public float GetParallax()
    {
        return parallax;
    }

    private void SetParallax(float value)
    {
        parallax = value;
    }

    public Rectangle GetViewBounds2()
    {
        return viewBounds;
    }

    private void SetViewBounds(Rectangle value)
    {
        viewBounds = value;
    }

    public Vector2 GetLastPosition()
    {
        return lastPosition;
    }

    private void SetLastPosition(Vector2 value)
    {
        lastPosition = value;
    }

    public Vector2 GetVelocity()
    {
        return velocity;
    }

    private void SetVelocity(Vector2 value)
    {
        velocity = value;
    }

    public Point GetCell()
    {
        return cell;
    }

    private void SetCell(Point value)
    {
        cell = value;
    }

    public Vector2 GetTarget()
    {
        return target;
    }

    private void SetTarget(Vector2 value)
    {
        target = value;
    }

    public IReadOnlyList<Point> GetSpawnPoints()
    {
        return spawnPoints;
    }

    public Vector2 GetOffset()
    {
        return offset;
    }

    private void SetOffset(Vector2 value)
    {
        offset = value;
    }

    public bool IsSealed()
    {
        return isSealed;
    }

    private void SetSealed(bool value)
    {
        isSealed = value;
    }

    /// <summary>
    /// Editing forces this to true, whatever the ambient field holds.
    /// </summary>
    public bool IsAmbient()
    {
        if (!IsEditing())
        {
            return ambient;
        }

        return true;
    }

    public bool IsCollapsed()
    {
        return collapsed;
    }

    private void SetCollapsed(bool value)
    {
        collapsed = value;
    }

    /// <summary>
    /// True when ambient or collapsed. Because editing makes IsAmbient true, every editing map is
    /// also special.
    /// </summary>
    public bool IsSpecial()
    {
        if (!IsAmbient())
        {
            return IsCollapsed();
        }

        return true;
    }

    /// <summary>
    /// Cells outside the grid are skipped silently, and a null sequence does nothing. Each in-range
    /// cell is set to 1 in the grid and added to Openings. The flags and Biome change only if at
    /// least one cell was in range. For example, painting (-1, 0) and (2, 3) paints one cell, then
    /// sets sealed and collapsed and stores the biome.
    /// </summary>
    public void PaintCells(IEnumerable<Point> cells, RoguelikeBiome biome)
    {
        if (cells == null)
        {
            return;
        }

        int painted = 0;
        foreach (Point item in cells)
        {
            if (item.X >= 0 && item.Y >= 0 && item.X < GetWidth() && item.Y < GetHeight())
            {
                grid[item.X, item.Y] = 1;
                Openings.Add(item);
                painted++;
            }
        }

        if (painted != 0)
        {
            SetSealed(value: true);
            SetCollapsed(value: true);
            Biome = biome;
        }
    }

    /// <summary>
    /// Caches the three theme textures, keyed by a variant made from theme.Behavior, or -1 when
    /// there is no theme. When the variant matches currentVariant the method returns early, so the
    /// catalog is queried only when the variant changes.
    /// </summary>
    private void RefreshThemeTextures()
    {
        Modifiers theme = BiomeData.CurrentBiome;
        // The -1 stands for the no-theme case, so that a missing theme still compares as a
        // distinct variant.
        TileVariant variant = (TileVariant)(theme != null ? (int)theme.Behavior : -1);
        if (variant == currentVariant)
        {
            return;
        }

        currentVariant = variant;
        ArtCatalog art = GameSession.GetInstance().textures;
        topTexture = ((theme == null) ? null : art.GetCachedTexture(theme.TopTextureName));
        sideTexture = ((theme == null) ? null : art.GetCachedTexture(theme.SideTextureName));
        baseTexture = ((theme == null || theme.Label == null) ? null : art.GetCachedTexture(theme.Label));
    }

    /// <summary>
    /// In editing mode the theme's top texture wins if it exists. Otherwise the biome decides, and
    /// the default branch tries tile 22 only while editing, falling back to tile 24.
    /// </summary>
    public Texture2D GetTopTexture()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        if (IsEditing())
        {
            RefreshThemeTextures();
            if (topTexture != null)
            {
                return topTexture;
            }
        }

        return Biome switch
        {
            RoguelikeBiome.Ice => art.GetTile12() ?? art.GetTile24(),
            RoguelikeBiome.Desert => art.GetTile16() ?? art.GetTile24(),
            _ => ((!IsEditing()) ? art.GetTile24() : (art.GetTile22() ?? art.GetTile24())),
        };
    }

    /// <summary>
    /// Follows the same order as GetTopTexture: theme texture first while editing, then a
    /// biome-specific tile, with tile 17 as the common fallback.
    /// </summary>
    public Texture2D GetSideTexture()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        if (IsEditing())
        {
            RefreshThemeTextures();
            if (sideTexture != null)
            {
                return sideTexture;
            }
        }

        return Biome switch
        {
            RoguelikeBiome.Ice => art.GetTile15() ?? art.GetTile17(),
            RoguelikeBiome.Desert => art.GetTile17(),
            RoguelikeBiome.Water => art.GetTile09() ?? art.GetTile17(),
            _ => ((!IsEditing()) ? (art.GetTile13() ?? art.GetTile17()) : (art.GetTile25() ?? art.GetTile13() ?? art.GetTile17())),
        };
    }

    public Color GetGlowColor()
    {
        return Biome switch
        {
            RoguelikeBiome.Ice => new Color(255, 210, 120),
            RoguelikeBiome.Desert => new Color(110, byte.MaxValue, 180),
            _ => new Color(90, 230, byte.MaxValue),
        };
    }

    /// <summary>
    /// Adds a light only on empty cells whose x + y is even, a checkerboard. The light is centred
    /// on the tile and has radius 620. Opacity swings between 0.07 and 0.13; cell (0, 0) at time 0
    /// gets exactly 0.1. The phase i*7 + j*13 gives each cell its own offset, so the glow does not
    /// pulse in unison.
    /// </summary>
    internal void DrawGlow(LightRenderer lights, float time)
    {
        if (!GlowEnabled || !IsEditing() || grid == null)
        {
            return;
        }

        Color color = GetGlowColor();
        int size = GetTileSize();
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                if (grid[i, j] == 0 && ((i + j) & 1) == 0)
                {
                    float opacity = 0.1f + 0.03f * MathF.Sin(time * 0.8f + (float)(i * 7 + j * 13) * 0.7f);
                    lights.AddLight(new Vector2((float)(i * size) + size / 2f, (float)(j * size) + size / 2f), 620f, color, opacity);
                }
            }
        }
    }

    /// <summary>
    /// Runs only when glow is enabled, editing is on, a grid exists and isometric drawing is
    /// enabled. It draws every empty cell additively through the shader.
    /// </summary>
    internal void DrawEffectLayer(SpriteBatch spriteBatch, GameCamera camera)
    {
        if (!GlowEnabled || !IsEditing() || grid == null || !IsoGrid.IsometricEnabled)
        {
            return;
        }

        Effect effect = GameSession.GetInstance().textures.postEffect11;
        // When no top texture is found, falls back to a texture chosen by hash from the group of
        // cell (0, 0)'s elevation.
        Texture2D texture = GetTopTexture() ?? GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(0, 0), 0, 0);
        if (effect == null || texture == null)
        {
            return;
        }

        Viewport viewport = GameSession.GetInstance().GraphicsDevice.Viewport;
        effect.Parameters[StringTable.a()]?.SetValue((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds);
        effect.Parameters[StringTable.aBd()]?.SetValue(new Vector2(212f, 120f));
        effect.Parameters[StringTable.aBE()]?.SetValue(GetGlowColor().ToVector4());
        effect.Parameters[StringTable.aBe()]?.SetValue(0.75f);
        effect.Parameters[StringTable.aBF()]?.SetValue(2f);
        effect.Parameters[StringTable.aBf()]?.SetValue(GetOrigin() / (float)GetTileSize());
        effect.Parameters[StringTable.aBG()]?.SetValue(GetParallax() / (float)GetTileSize());
        effect.Parameters[StringTable.aBg()]?.SetValue(texture);
        // Chains the camera transform, a quarter scale and an orthographic projection with y
        // running downward over the viewport's pixel size.
        effect.Parameters[StringTable.aBH()]?.SetValue(camera.Transform * Matrix.CreateScale(0.25f) * Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f));
        EffectParameter offsetParam = effect.Parameters[StringTable.aBh()];
        EffectParameter scaleParam = effect.Parameters[StringTable.aBI()];
        // Immediate sort mode sends each draw to the GPU at once. That lets the per-tile offset
        // and scale parameters set in the loop reach the draw that follows them; a deferred batch
        // would draw every tile with the last values set.
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, effect);
        for (int i = 0; i < width; i++)
        {
            for (int j = 0; j < height; j++)
            {
                if (grid[i, j] == 0)
                {
                    IsoGrid.GetTileDrawParams(texture, i, j, out var tileOffset, out var tileScale);
                    offsetParam?.SetValue(tileOffset);
                    scaleParam?.SetValue(tileScale);
                    IsoGrid.DrawTileDefault(spriteBatch, texture, i, j, Color.White);
                }
            }
        }

        spriteBatch.End();
    }

    /// <summary>
    /// While editing, the theme's base texture, taken from its Label, wins. Otherwise Ice, Desert
    /// and Water try their own textures before the common fallback of tile 18, then tile 06.
    /// </summary>
    public Texture2D GetBaseTexture()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        if (IsEditing())
        {
            RefreshThemeTextures();
            if (baseTexture != null)
            {
                return baseTexture;
            }
        }

        Texture2D fallback = art.GetTile18() ?? art.GetTile06();
        return Biome switch
        {
            RoguelikeBiome.Ice => art.GetTexture602() ?? fallback,
            RoguelikeBiome.Desert => art.GetTexture67() ?? fallback,
            RoguelikeBiome.Water => art.GetTile21() ?? art.GetTexture602() ?? fallback,
            _ => fallback,
        };
    }

    /// <summary>
    /// While editing, a theme that has CoreColor overrides the biome palette. Its missing colours
    /// are filled in: Glow with the core colour, Trail with white and Spark with black. A theme
    /// with no CoreColor falls through to the biome switch.
    /// </summary>
    public (Color floorTrim, Color floorInnerTrim, Color floorHighlight, Color floorShadow) GetLightPalette()
    {
        if (IsEditing())
        {
            Modifiers theme = BiomeData.CurrentBiome;
            if (theme != null && theme.CoreColor.HasValue)
            {
                return (floorTrim: theme.CoreColor.Value, floorInnerTrim: theme.GlowColor ?? theme.CoreColor.Value, floorHighlight: theme.TrailColor ?? Color.White, floorShadow: theme.SparkColor ?? Color.Black);
            }
        }

        return Biome switch
        {
            RoguelikeBiome.Ice => (floorTrim: new Color(30, 70, 130), floorInnerTrim: new Color(120, 200, 255), floorHighlight: new Color(205, 240, 255), floorShadow: new Color(10, 22, 52)),
            RoguelikeBiome.Desert => (floorTrim: new Color(82, 35, 120), floorInnerTrim: new Color(200, 130, 255), floorHighlight: new Color(236, 195, 255), floorShadow: new Color(28, 10, 48)),
            RoguelikeBiome.Water => (floorTrim: new Color(14, 72, 96), floorInnerTrim: new Color(58, 176, 190), floorHighlight: new Color(190, 244, 250), floorShadow: new Color(5, 28, 44)),
            _ => (floorTrim: new Color(120, 45, 25), floorInnerTrim: new Color(255, 180, 90), floorHighlight: new Color(255, 220, 130), floorShadow: new Color(60, 15, 8)),
        };
    }
}
