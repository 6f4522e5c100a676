/*
 * Builds and draws the 3D terrain and placed models for a tile map. When the map reference or its
 * sampled hash changes, Rebuild sorts every tile into floor, raised, pit or wall. It then emits
 * per-texture chunk meshes of top quads and wall faces down to lower neighbours, and places models
 * at positions derived from a deterministic Hash. Each Draw re-checks the map, then culls chunks
 * by tile range and frustum. For each chunk it drawS, it reapplies tile lighting when that chunk's
 * light hash changed and scrolls the UVs of wrapped pit meshes. After the terrain come
 * decorations, buildings, creatures and an additive glow pass. The glow vertex lists are cleared
 * in DrawDecorations and filled by later steps, so that call order is required.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering;

/// <summary>
/// Terrain and decoration rendering for the level being played.
///
/// The map is split into 8x8-tile chunks. Each chunk owns one vertex and index buffer per texture,
/// and chunks outside the camera frustum are skipped.
/// </summary>
public sealed class WorldRenderer
{
    /// <summary>Height of a wall tile's top.</summary>
    public const float WallTopHeight = 170f;

    /// <summary>Extra height of a raised void tile above a wall top.</summary>
    public const float RaisedHeight = 150f;

    /// <summary>Depth of pit tiles.</summary>
    public const float PitDepth = 110f;

    /// <summary>
    /// Tiles per chunk edge. It also sizes Chunk.TileDensities to 64 slots and bounds each vertex's
    /// corner index (row * 8 + col) to 0..63.
    /// </summary>
    private const int ChunkSize = 8;

    private const float FadeDistance = 330f;

    private const float LampModelSize = 200f;

    private const float TrimModelSize = 150f;

    private const float SmallPlantSize = 60f;

    private const float PlantSize = 62f;

    private const float PileBaseSize = 520f;

    private const float MarkerSize = 46f;

    /// <summary>
    /// Shifts the cosine in WaveOffset so its peak falls at the middle of each wave band instead of
    /// at its edges.
    /// </summary>
    private const float HalfCycle = 0.5f;

    /// <summary>
    /// Time passed to the previous Draw; zero means no frame yet, so the first creature delta is 0.
    /// </summary>
    private float lastFrameTime;

    /// <summary>
    /// Textured, vertex-coloured, lit effect for all chunk meshes; null until LoadContent, and Draw
    /// returns at once while it is null.
    /// </summary>
    private BasicEffect terrainEffect;

    /// <summary>Untextured pass for glow blobs. No lighting, vertex colour in.</summary>
    private BasicEffect glowEffect;

    /// <summary>
    /// Set in LoadContent; UploadMesh creates every chunk buffer on it, so LoadContent has to run
    /// before a map is built.
    /// </summary>
    private GraphicsDevice graphicsDevice;

    /// <summary>
    /// The map the current chunks were built from; SetMap compares it by reference.
    /// </summary>
    private TileMap map;

    /// <summary>
    /// Chunk grid indexed [x, y]; null when nothing is built, which SetMap treats as needing a
    /// rebuild.
    /// </summary>
    private Chunk[,] chunks;

    /// <summary>
    /// Chunk columns, rounded up so the last column may overhang the margin area.
    /// </summary>
    private int chunkCountX;

    /// <summary>
    /// Chunk rows, rounded up like chunkCountX.
    /// </summary>
    private int chunkCountY;

    /// <summary>
    /// Tile coordinate of the corner of chunk [0, 0]; it is the negative room margin, so chunks
    /// also cover a border outside the map.
    /// </summary>
    private int chunkOrigin;

    /// <summary>
    /// Result of ComputeMapHash for the built map; a mismatch on the next SetMap triggers a
    /// rebuild.
    /// </summary>
    private long mapHash;

    /// <summary>
    /// Cap on staged glow vertices; every glow adder checks for headroom first and drops the blob
    /// when there is none.
    /// </summary>
    private const int MaxGlowVertices = 60000;

    /// <summary>
    /// Time of the current Draw, kept for glow adders whose signatures carry no time.
    /// </summary>
    private float currentTime;

    private readonly ModelLibrary models = new ModelLibrary();

    /// <summary>
    /// Tiles from GetPendingCells; GetTileKind treats them as raised and GetTileHeight lifts them a
    /// further RaisedHeight.
    /// </summary>
    private readonly HashSet<Point> voidTiles = new HashSet<Point>();

    /// <summary>
    /// All placed models, filled once per rebuild by PlaceDecorations and walked every frame by
    /// DrawDecorations.
    /// </summary>
    private readonly List<Decoration> decorations = new List<Decoration>();

    /// <summary>Glow blobs drawn in the untextured <see cref="glowEffect"/> pass. Rebuilt every frame.</summary>
    private readonly List<VertexPositionColor> glowVertices = new List<VertexPositionColor>(4096);

    /// <summary>
    /// Triangle indices into glowVertices; both lists are cleared together at the start of
    /// DrawDecorations.
    /// </summary>
    private readonly List<short> glowIndices = new List<short>(8192);

    /// <summary>
    /// Chunks that passed culling in the last Draw.
    /// </summary>
    public int VisibleChunkCount { get; private set; }

    /// <summary>
    /// Decorations drawn in the last Draw, after range, light and frustum tests.
    /// </summary>
    public int VisibleDecorationCount { get; private set; }

    /// <summary>
    /// Buildings drawn in the last Draw.
    /// </summary>
    public int VisibleBillboardCount { get; private set; }

    /// <summary>
    /// Hands the model library to other renderers, such as the ones Draw and DrawEffects call with
    /// this instance.
    /// </summary>
    internal ModelLibrary Atlas
    {
        get
        {
            return this.models;
        }
    }

    /// <summary>
    /// Light of the building being drawn, set just before its DrawModel so the AddModelGlow
    /// callback can dim the blobs it adds.
    /// </summary>
    private float currentLight = 1f;

    /// <summary>
    /// Points of a block picture in a 1024-pixel atlas. UvTop, UvRight, UvCenter and UvLeft map a
    /// tile's top face. UvLeft and UvCenter down to UvLowerLeft and UvBottom frame one side face,
    /// and UvCenter and UvRight down to UvBottom and UvLowerRight frame the other, as AddWallQuad
    /// uses them.
    /// </summary>
    private static readonly Vector2 UvTop = new Vector2(502f / 1024f, 16f / 1024f);
    private static readonly Vector2 UvRight = new Vector2(932f / 1024f, 260f / 1024f);
    private static readonly Vector2 UvCenter = new Vector2(502f / 1024f, 504f / 1024f);
    private static readonly Vector2 UvLeft = new Vector2(72f / 1024f, 260f / 1024f);
    private static readonly Vector2 UvLowerLeft = new Vector2(72f / 1024f, 765f / 1024f);
    private static readonly Vector2 UvBottom = new Vector2(502f / 1024f, 1010f / 1024f);
    private static readonly Vector2 UvLowerRight = new Vector2(932f / 1024f, 765f / 1024f);

    /// <summary>Trim colours looked up by texture name prefix; the fallback spreads the rest over the table.</summary>
    private static readonly (string, Color)[] trimColors =
    {
        (StringTable.lt(), new Color(70, 70, 95)),
        (StringTable.IQ(), new Color(90, 140, 255)),
        (StringTable.aPC(), new Color(160, 35, 45)),
        (StringTable.lu(), new Color(80, 220, 120)),
        (StringTable.lV(), new Color(255, 120, 200)),
        (StringTable.Ip(), new Color(240, 60, 60)),
        (StringTable.lv(), new Color(170, 90, 255)),
        (StringTable.lW(), new Color(240, 240, 255)),
        (StringTable.lw(), new Color(190, 230, 80)),
        (StringTable.lX(), new Color(250, 220, 80)),
    };

    /// <summary>What stands on a tile: open floor, a raised block, a pit, or a wall beyond the map edge.</summary>
    private enum TileKind : byte
    {
        Floor,
        Raised,
        Pit,
        /// <summary>
        /// Wall is returned only for tiles outside the map, and only when CheckLocked is false;
        /// otherwise outside tiles are pits.
        /// </summary>
        Wall,
    }

    /// <summary>A terrain vertex with position, normal, colour and texture coordinate.</summary>
    public struct TerrainVertex : IVertexType
    {
        public Vector3 Position;

        public Vector3 Normal;

        public Color Color;

        public Vector2 TexCoord;

        /// <summary>
        /// Byte offsets follow the field order: two 12-byte Vector3s, a 4-byte packed Color at 24
        /// and the UV at 28, a 36-byte vertex. Reordering the fields breaks this layout.
        /// </summary>
        public static readonly VertexDeclaration Declaration = new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0), new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0), new VertexElement(24, VertexElementFormat.Color, VertexElementUsage.Color, 0), new VertexElement(28, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get
            {
                return Declaration;
            }
        }
        public TerrainVertex(Vector3 position, Vector3 normal, Color color, Vector2 texCoord)
        {
            this.Position = position;
            this.Normal = normal;
            this.Color = color;
            this.TexCoord = texCoord;
        }
    }

    /// <summary>
    /// Geometry batched under one texture within a chunk. The unlit colours and the base UVs are kept
    /// so lighting and UV animation can be re-applied to <see cref="Vertices"/>.
    /// </summary>
    private sealed class ChunkMesh
    {
        public Texture2D Texture = null!;

        /// <summary>
        /// True for pit top meshes; Draw samples these with wrap addressing and gives them the
        /// liquid colour, and UpdateChunkUvs scrolls their UVs.
        /// </summary>
        public bool IsWrapped;

        /// <summary>
        /// Staging lists filled while a chunk is built; UploadMesh copies them to arrays and
        /// buffers and then clears them.
        /// </summary>
        public readonly List<TerrainVertex> PendingVertices = new List<TerrainVertex>();

        public readonly List<ushort> PendingIndices = new List<ushort>();

        /// <summary>
        /// For each staged vertex, the slot (row * 8 + col) of the tile that produced it, used to
        /// look up that tile's light.
        /// </summary>
        public readonly List<short> PendingCornerIndices = new List<short>();

        /// <summary>
        /// CPU copy of the buffer contents; lighting and UV animation rewrite it and push it back
        /// with SetData.
        /// </summary>
        public TerrainVertex[]? Vertices;

        /// <summary>
        /// Unlit vertex colours; each lighting pass scales these, so light is never applied twice.
        /// </summary>
        public Color[]? BaseColors;

        /// <summary>
        /// Unscrolled UVs, kept only for wrapped meshes; each frame's shift is added to these.
        /// </summary>
        public Vector2[]? BaseUvs;

        public short[]? CornerIndices;

        public VertexBuffer? GpuVertexBuffer;

        public IndexBuffer? GpuIndexBuffer;

        /// <summary>
        /// Triangle count, which is the staged index count divided by three. A chunk emits at most
        /// 64 tiles times (1 top + 4 wall) quads of 4 vertices, 1280 vertices, well within 16-bit
        /// indices.
        /// </summary>
        public int PrimitiveCount;
    }

    /// <summary>One 8x8-tile chunk of the map. Lets frustum culling skip whole chunks the camera cannot see.</summary>
    private sealed class Chunk
    {
        /// <summary>
        /// Tile coordinates of the chunk's corner; negative for chunks in the margin border.
        /// </summary>
        public int OriginX;

        public int OriginY;

        /// <summary>
        /// Covers the chunk in X and Z and, in height, at least from PitDepth down to the
        /// raised-void top, padded by one unit.
        /// </summary>
        public BoundingBox Bounds;

        public readonly List<ChunkMesh> Meshes = new List<ChunkMesh>();

        /// <summary>
        /// Hash of the light levels last applied; UpdateChunkLighting rewrites colours only when
        /// the new hash differs.
        /// </summary>
        public ulong ColorHash = ulong.MaxValue;

        /// <summary>
        /// Light level per tile slot, row-major, filled on every lighting pass and read through
        /// each vertex's corner index.
        /// </summary>
        public readonly float[] TileDensities = new float[ChunkSize * ChunkSize];

        /// <summary>
        /// Used as a flag: Vector2.One when any mesh in the chunk is wrapped, otherwise
        /// Vector2.Zero.
        /// </summary>
        public Vector2 AnimatedUvScale;

        /// <summary>
        /// Set when a lighting change on a wrapped mesh leaves its upload to UpdateChunkUvs;
        /// cleared there.
        /// </summary>
        public bool UvDirty;
    }

    /// <summary>One model placed on the map, with its transform and culling bounds.</summary>
    private struct Decoration
    {
        /// <summary>
        /// Model drawn for this decoration.
        /// </summary>
        public State Kind;

        /// <summary>
        /// Tile the decoration belongs to; drawing uses it for the visible-range test, the light
        /// level and the animation phase.
        /// </summary>
        public Point Tile;

        public Matrix Transform;

        public BoundingSphere Bounds;

        /// <summary>
        /// Receives AddDecoration's diffuse colour; DrawDecorations multiplies it by tile light.
        /// </summary>
        public Vector3 Scale;

        /// <summary>
        /// Receives AddDecoration's emissive colour, also multiplied by tile light when drawn.
        /// </summary>
        public Vector3 Offset;

        public Vector3 Tint;

        /// <summary>
        /// Set only for lamps placed on solid cells in PlaceDecorations.
        /// </summary>
        public bool EmitsGlow;

        /// <summary>
        /// World point of the lamp's glow blob; the glow size fixes the blob's height and width.
        /// </summary>
        public Vector3 GlowCenter;

        public float GlowSize;
    }

    /// <summary>
    /// Only z affects the result: the map is cut into bands seven tiles deep, each band drifts one
    /// way and the next the other. For z = 10.5 tiles, cycle is 1.5, so the odd band gives
    /// direction -1. Phase is 0.5, so cos(0) gives a pulse of 1 and X = -0.09 + 0.012 = -0.078. At
    /// a band edge the pulse is 0, so X is just the 0.012 drift. Y is always 0.0036.
    /// </summary>
    private static Vector2 WaveOffset(float x, float z, float tileSize)
    {
        float cycle = z / (tileSize * 7f);
        float phase = cycle - MathF.Floor(cycle);
        // Max with zero keeps the pulse only in the middle half of the band (phase 0.25 to 0.75);
        // squaring then sharpens it.
        float pulse = MathF.Max(0f, MathF.Cos((phase - HalfCycle) * MathHelper.TwoPi));
        pulse *= pulse;
        float direction = ((int)MathF.Floor(cycle) & 1) == 0 ? 1f : -1f;
        float drift = 0.012f;
        return new Vector2(direction * 0.09f * pulse + drift, 0.3f * drift);
    }

    /// <summary>
    /// Samples the wave at the chunk's middle row (OriginY + 4) and scales it to 0..1. At the band
    /// peak |0.09 + 0.012| / 0.09 clamps to 1; at an edge it is 0.012 / 0.09, about 0.13.
    /// </summary>
    private static float GlowPulse(Chunk chunk, float tileSize)
    {
        float z = (chunk.OriginY + 4f) * tileSize;
        return MathHelper.Clamp(MathF.Abs(WaveOffset(0f, z, tileSize).X) / 0.09f, 0f, 1f);
    }

    public void LoadContent(ContentManager content, GraphicsDevice device)
    {
        this.graphicsDevice = device;
        this.models.LoadContent(content, device);
        // Terrain light is a 0.52 ambient, a 0.7 key light from above and a dim 0.18 fill from the
        // other side, with specular turned off on the effect and both lights.
        this.terrainEffect = new BasicEffect(device)
        {
            TextureEnabled = true,
            VertexColorEnabled = true,
            LightingEnabled = true,
            PreferPerPixelLighting = false,
            SpecularColor = Vector3.Zero,
            AmbientLightColor = new Vector3(0.52f),
        };
        this.terrainEffect.DirectionalLight0.Enabled = true;
        this.terrainEffect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(-0.45f, -1f, 0.35f));
        this.terrainEffect.DirectionalLight0.DiffuseColor = new Vector3(0.7f);
        this.terrainEffect.DirectionalLight0.SpecularColor = Vector3.Zero;
        this.terrainEffect.DirectionalLight1.Enabled = true;
        this.terrainEffect.DirectionalLight1.Direction = Vector3.Normalize(new Vector3(0.6f, -0.3f, -0.7f));
        this.terrainEffect.DirectionalLight1.DiffuseColor = new Vector3(0.18f);
        this.terrainEffect.DirectionalLight1.SpecularColor = Vector3.Zero;
        this.terrainEffect.DirectionalLight2.Enabled = false;
        // The glow effect uses only vertex colour; DrawGlow supplies additive blending and
        // read-only depth.
        this.glowEffect = new BasicEffect(device)
        {
            TextureEnabled = false,
            VertexColorEnabled = true,
            LightingEnabled = false,
        };
    }

    /// <summary>Switches to a map, rebuilding all geometry only when the map or its cheap hash changed.</summary>
    public void SetMap(TileMap level)
    {
        // Draw calls this every frame, so the hash runs each frame; a rebuild also happens when
        // the chunks are null, as after an earlier map without tile data.
        long hash = ComputeMapHash(level);
        if (level == this.map && hash == this.mapHash && this.chunks != null)
        {
            return;
        }
        this.map = level;
        this.mapHash = hash;
        this.Rebuild();
    }

    /// <summary>
    /// Returns 0 for a null map or one without tile data. Otherwise it folds dimensions, biome,
    /// collection counts, two flags and every seventh cell (row-major) into a base-31 polynomial.
    /// On a 10-wide map, i = 0, 7 and 14 read cells (0,0), (7,0) and (4,1). Only edits that move a
    /// count, a flag or a sampled cell alter the hash.
    /// </summary>
    private static long ComputeMapHash(TileMap? level)
    {
        if (level?.jxp == null)
        {
            return 0L;
        }
        long hash = 17L;
        hash = (hash * 31L) + level.Width();
        hash = (hash * 31L) + level.Height();
        hash = (hash * 31L) + (int)level.Biome;
        hash = (hash * 31L) + level.OverlayEntries.Count;
        hash = (hash * 31L) + level.GetDecorTextures().Count;
        hash = (hash * 31L) + level.GetPaintedCells().Count;
        hash = (hash * 31L) + level.GetSolidCells().Count;
        hash = (hash * 31L) + level.GetOverlayTextures().Count;
        hash = (hash * 31L) + level.DecorBounds.Count;
        hash = (hash * 31L) + (level.IsAmbient() ? 1 : 0);
        hash = (hash * 31L) + (level.IsSealed() ? 1 : 0);
        int width = level.Width();
        int height = level.Height();
        for (int i = 0; i < width * height; i += 7)
        {
            hash = (hash * 31L) + level.jxp[i % width, i / width];
        }
        return hash;
    }

    private void Rebuild()
    {
        // Old GPU buffers are released before new chunks replace them.
        this.DisposeChunks();
        this.decorations.Clear();
        this.voidTiles.Clear();
        // With no tile data the chunk grid stays null, and Draw returns after SetMap.
        if (this.map?.jxp == null)
        {
            return;
        }
        // Void tiles have to be known before any chunk is built, because tile kinds and heights
        // read them.
        foreach (Point tile in this.map.GetPendingCells())
        {
            this.voidTiles.Add(tile);
        }
        // Chunks also cover a margin of GetMaxRoomSize tiles on every side. With width 21 and
        // margin 6 the span is 33 tiles, so there are (33 + 7) / 8 = 5 chunk columns starting at
        // tile -6.
        int margin = TileMap.GetMaxRoomSize();
        this.chunkOrigin = -margin;
        int width = this.map.Width() + (margin * 2);
        int height = this.map.Height() + (margin * 2);
        this.chunkCountX = (width + ChunkSize - 1) / ChunkSize;
        this.chunkCountY = (height + ChunkSize - 1) / ChunkSize;
        this.chunks = new Chunk[this.chunkCountX, this.chunkCountY];
        for (int y = 0; y < this.chunkCountY; y++)
        {
            for (int x = 0; x < this.chunkCountX; x++)
            {
                this.chunks[x, y] = this.BuildChunk(this.chunkOrigin + (x * ChunkSize), this.chunkOrigin + (y * ChunkSize));
            }
        }
        // Decorations come after the chunks and read the same tile kinds and heights.
        this.PlaceDecorations();
    }

    /// <summary>
    /// Walks the grid by its own bounds and disposes each mesh's vertex and index buffers, skipping
    /// meshes that never got buffers.
    /// </summary>
    private void DisposeChunks()
    {
        if (this.chunks == null)
        {
            return;
        }
        Chunk[,] all = this.chunks;
        int upperX = all.GetUpperBound(0);
        int upperY = all.GetUpperBound(1);
        for (int x = all.GetLowerBound(0); x <= upperX; x++)
        {
            for (int y = all.GetLowerBound(1); y <= upperY; y++)
            {
                Chunk chunk = all[x, y];
                if (chunk != null)
                {
                    foreach (ChunkMesh mesh in chunk.Meshes)
                    {
                        mesh.GpuVertexBuffer?.Dispose();
                        mesh.GpuIndexBuffer?.Dispose();
                    }
                }
            }
        }
        // Clearing the grid makes SetMap's null check force a rebuild on the next call.
        this.chunks = null;
    }

    private bool IsVoidTile(int x, int y)
    {
        // The count check skips the hash lookup on maps with no void tiles.
        return this.voidTiles.Count > 0 && this.voidTiles.Contains(new Point(x, y));
    }

    private bool InBounds(int x, int y)
    {
        return x >= 0 && y >= 0 && x < this.map.Width() && y < this.map.Height();
    }

    /// <summary>
    /// The order of tests decides overlaps: outside the map comes first, then void, then painted as
    /// pit, then any non-zero cell as raised. A void tile that is also painted is therefore raised.
    /// </summary>
    private TileKind GetTileKind(int x, int y)
    {
        if (!this.InBounds(x, y))
        {
            if (!this.map.CheckLocked())
            {
                return TileKind.Wall;
            }
            return TileKind.Pit;
        }
        if (this.IsVoidTile(x, y))
        {
            return TileKind.Raised;
        }
        if (this.map.IsPainted(x, y))
        {
            return TileKind.Pit;
        }
        if (this.map.jxp[x, y] != 0)
        {
            return TileKind.Raised;
        }
        return TileKind.Floor;
    }

    /// <summary>
    /// Void tiles stand at 170 + 150 = 320, other raised tiles and outside walls at 170, pits at
    /// -110 and floor at 0.
    /// </summary>
    public float GetTileHeight(int x, int y)
    {
        switch (this.GetTileKind(x, y))
        {
            case TileKind.Pit:
                return -PitDepth;
            case TileKind.Wall:
                return WallTopHeight;
            case TileKind.Raised:
                if (!this.IsVoidTile(x, y))
                {
                    return WallTopHeight;
                }
                return WallTopHeight + RaisedHeight;
            default:
                return 0f;
        }
    }

    private Texture2D GetPitTexture()
    {
        // Ambient water maps take one library texture and others another; if the library lacks it,
        // the map's floor texture is used.
        bool water = this.map.IsAmbient() && this.map.Biome == RoguelikeBiome.Water;
        return this.models.GetTexture(water ? StringTable.abF() : StringTable.aou()) ?? this.map.GetFloorTexture();
    }

    /// <summary>
    /// Raised tops may come back null from the map; BuildChunk's GetMesh then substitutes a
    /// fallback texture.
    /// </summary>
    private Texture2D GetTopTexture(int x, int y, TileKind kind)
    {
        return kind switch
        {
            TileKind.Pit => this.GetPitTexture(),
            TileKind.Wall => this.map.GetAtlas(),
            TileKind.Raised => this.map.GetTileTexture(x, y),
            _ => this.map.GetCellTexture(x, y),
        };
    }

    private Texture2D GetSideTexture(int x, int y, TileKind kind)
    {
        if (kind == TileKind.Wall)
        {
            return this.map.GetAtlas();
        }
        // In-map tiles use their own tile texture for sides.
        if (this.InBounds(x, y))
        {
            return this.map.GetTileTexture(x, y)!;
        }
        // Other tiles borrow the texture of the nearest edge tile: x = -3 on a 20-wide map reads
        // column 0.
        int clampedX = Math.Clamp(x, 0, this.map.Width() - 1);
        int clampedY = Math.Clamp(y, 0, this.map.Height() - 1);
        return this.map.GetTileTexture(clampedX, clampedY)!;
    }

    /// <summary>
    /// Raised blocks are 118 grey unless the map is marked or sealed, when they are 170. Outside
    /// walls are 150 and floors and pits keep full white.
    /// </summary>
    private Color GetTileColor(int x, int y, TileKind kind)
    {
        switch (kind)
        {
            case TileKind.Raised:
                if (!this.map.IsMarked() && !this.map.IsSealed())
                {
                    return new Color(118, 118, 118);
                }
                return new Color(170, 170, 170);
            case TileKind.Wall:
                return new Color(150, 150, 150);
            default:
                return Color.White;
        }
    }

    private Chunk BuildChunk(int originX, int originY)
    {
        Chunk chunk = new Chunk
        {
            OriginX = originX,
            OriginY = originY,
        };
        // One mesh per (texture, wrapped) pair, so all tiles sharing a texture become one draw
        // call. The flag is in the key because pit tops are sampled and shaded differently.
        Dictionary<(Texture2D, bool), ChunkMesh> meshCache = new Dictionary<(Texture2D, bool), ChunkMesh>();
        float tileSize = this.map.GetTileSize();
        // Starting the extremes at zero keeps ground level inside the chunk bounds.
        float minHeight = 0f;
        float maxHeight = 0f;
        // These locals live outside the loops because the local function AddWallFace reads them.
        // Each tile must set them before its wall faces are added.
        int margin = 0;
        float height = 0f;
        Texture2D sideTexture = null!;
        short cornerIndex = 0;
        Color sideColor = default;
        for (int row = 0; row < ChunkSize; row++)
        {
            for (int col = 0; col < ChunkSize; col++)
            {
                int tileX = originX + col;
                int tileY = originY + row;
                margin = TileMap.GetMaxRoomSize();
                // The rounded-up chunk count can reach past the margin border; tiles there get no
                // geometry.
                if (tileX < -margin || tileY < -margin || tileX >= this.map.Width() + margin || tileY >= this.map.Height() + margin)
                {
                    continue;
                }
                TileKind kind = this.GetTileKind(tileX, tileY);
                height = this.GetTileHeight(tileX, tileY);
                // Slot of this tile within the chunk, stored on each of its vertices for per-tile
                // lighting.
                cornerIndex = (short)(row * ChunkSize + col);
                Color tileColor = this.GetTileColor(tileX, tileY, kind);
                // World X follows tile X and world Z follows tile Y; world Y is the height.
                float left = tileX * tileSize;
                float near = tileY * tileSize;
                float right = left + tileSize;
                float far = near + tileSize;
                minHeight = Math.Min(minHeight, height);
                maxHeight = Math.Max(maxHeight, height);
                ChunkMesh mesh = GetMesh(this.GetTopTexture(tileX, tileY, kind), kind == TileKind.Pit);
                // Pit tops with either library pit texture repeat it every two tiles, half a
                // texture per tile. Tile (3, 5) gets u 1.5 to 2.0 and v 2.5 to 3.0, which wrap
                // sampling tiles seamlessly. All other tops map the atlas top face.
                if ((kind == TileKind.Pit && mesh.Texture == this.models.GetTexture(StringTable.aou())) || (kind == TileKind.Pit && mesh.Texture == this.models.GetTexture(StringTable.abF())))
                {
                    float u0 = tileX * 0.5f;
                    float v0 = tileY * 0.5f;
                    float u1 = u0 + 0.5f;
                    float v1 = v0 + 0.5f;
                    AddQuad(mesh, cornerIndex, tileColor, Vector3.Up, new Vector3(left, height, near), new Vector2(u0, v0), new Vector3(right, height, near), new Vector2(u1, v0), new Vector3(right, height, far), new Vector2(u1, v1), new Vector3(left, height, far), new Vector2(u0, v1));
                }
                else
                {
                    AddQuad(mesh, cornerIndex, tileColor, Vector3.Up, new Vector3(left, height, near), UvTop, new Vector3(right, height, near), UvRight, new Vector3(right, height, far), UvCenter, new Vector3(left, height, far), UvLeft);
                }
                // Pits get no side faces; the walls around a pit come from its higher neighbours
                // facing down into it.
                if (kind != TileKind.Pit)
                {
                    sideTexture = this.GetSideTexture(tileX, tileY, kind);
                    // Floor sides use a lighter grey than the white floor top; other kinds reuse
                    // their top colour.
                    sideColor = (kind == TileKind.Floor) ? new Color(200, 200, 200) : tileColor;
                    // Each call passes the edge shared with one neighbour (south, north, east,
                    // west) and a normal pointing toward it. The first two are Z-facing faces.
                    AddWallFace(tileX, tileY + 1, new Vector3(left, 0f, far), new Vector3(right, 0f, far), new Vector3(0f, 0f, 1f), true);
                    AddWallFace(tileX, tileY - 1, new Vector3(right, 0f, near), new Vector3(left, 0f, near), new Vector3(0f, 0f, -1f), true);
                    AddWallFace(tileX + 1, tileY, new Vector3(right, 0f, far), new Vector3(right, 0f, near), new Vector3(1f, 0f, 0f), false);
                    AddWallFace(tileX - 1, tileY, new Vector3(left, 0f, near), new Vector3(left, 0f, far), new Vector3(-1f, 0f, 0f), false);
                }
            }
        }
        // Uploading happens after the whole chunk is built, so each mesh gets one buffer.
        foreach (ChunkMesh built in chunk.Meshes)
        {
            this.UploadMesh(built);
        }
        // The chunk is marked animated when any of its meshes is a wrapped pit top.
        chunk.AnimatedUvScale = (chunk.Meshes.Exists((ChunkMesh m) => m.IsWrapped) ? Vector2.One : Vector2.Zero);
        // Bounds are widened to at least pit depth and the raised-void top, plus one unit, so the
        // culling test covers any height in the chunk.
        chunk.Bounds = new BoundingBox(new Vector3(originX * tileSize, Math.Min(minHeight, -PitDepth) - 1f, originY * tileSize), new Vector3((originX + ChunkSize) * tileSize, Math.Max(maxHeight, WallTopHeight + RaisedHeight) + 1f, (originY + ChunkSize) * tileSize));
        return chunk;

        // A null texture becomes a fallback from the session art. New meshes are appended to the
        // chunk in first-use order, which is also their draw order.
        ChunkMesh GetMesh(Texture2D texture, bool wrapped)
        {
            if (texture == null)
            {
                texture = GameSession.GetInstance().textures.GetTexture01();
            }
            if (!meshCache.TryGetValue((texture, wrapped), out ChunkMesh? found))
            {
                found = new ChunkMesh
                {
                    Texture = texture,
                    IsWrapped = wrapped,
                };
                meshCache[(texture, wrapped)] = found;
                chunk.Meshes.Add(found);
            }
            return found;
        }

        // Adds a face only toward a neighbour inside the margin area that stands more than half a
        // unit lower. A raised tile beside floor drops 170; floor beside a pit drops 110; a void
        // tile beside a raised tile drops 150.
        void AddWallFace(int x, int y, Vector3 start, Vector3 end, Vector3 normal, bool facesZ)
        {
            if (x < -margin || y < -margin || x >= this.map.Width() + margin || y >= this.map.Height() + margin)
            {
                return;
            }
            float neighbourHeight = this.GetTileHeight(x, y);
            if (neighbourHeight >= height - 0.5f)
            {
                return;
            }
            ChunkMesh wallMesh = GetMesh(sideTexture, false);
            float drop = height - neighbourHeight;
            AddWallQuad(wallMesh, cornerIndex, sideColor, normal, start, end, height, neighbourHeight, drop, facesZ);
        }
    }

    /// <summary>
    /// Two triangles, (0,1,2) and (0,2,3), indexed from the mesh's current vertex count. All four
    /// vertices share the normal, colour and corner slot.
    /// </summary>
    private static void AddQuad(ChunkMesh mesh, short cornerIndex, Color color, Vector3 normal, Vector3 p0, Vector2 uv0, Vector3 p1, Vector2 uv1, Vector3 p2, Vector2 uv2, Vector3 p3, Vector2 uv3)
    {
        int first = mesh.PendingVertices.Count;
        mesh.PendingVertices.Add(new TerrainVertex(p0, normal, color, uv0));
        mesh.PendingVertices.Add(new TerrainVertex(p1, normal, color, uv1));
        mesh.PendingVertices.Add(new TerrainVertex(p2, normal, color, uv2));
        mesh.PendingVertices.Add(new TerrainVertex(p3, normal, color, uv3));
        for (int i = 0; i < 4; i++)
        {
            mesh.PendingCornerIndices.Add(cornerIndex);
        }
        mesh.PendingIndices.Add((ushort)first);
        mesh.PendingIndices.Add((ushort)(first + 1));
        mesh.PendingIndices.Add((ushort)(first + 2));
        mesh.PendingIndices.Add((ushort)first);
        mesh.PendingIndices.Add((ushort)(first + 2));
        mesh.PendingIndices.Add((ushort)(first + 3));
    }

    /// <summary>
    /// A vertical wall quad from <paramref name="top"/> down to <paramref name="bottom"/>. The side UVs are
    /// stretched by the drop so short steps only show the upper part of the atlas side.
    /// </summary>
    private static void AddWallQuad(ChunkMesh mesh, short cornerIndex, Color color, Vector3 normal, Vector3 start, Vector3 end, float top, float bottom, float drop, bool facesZ)
    {
        // Z-facing walls take the face between UvLeft and UvCenter; X-facing walls take the one
        // between UvCenter and UvRight.
        Vector2 uvTopStart = (facesZ ? UvLeft : UvCenter);
        Vector2 uvTopEnd = (facesZ ? UvCenter : UvRight);
        Vector2 startSpan = ((facesZ ? UvLowerLeft : UvBottom) - uvTopStart);
        Vector2 endSpan = ((facesZ ? UvBottom : UvLowerRight) - uvTopEnd);
        // A 170 drop fills 0.61 of the atlas side, a 110 drop 0.39, and a 40 drop is raised to the
        // 0.2 floor.
        float fill = MathHelper.Clamp(drop / 280f, 0.2f, 1f);
        Vector3 topStart = new Vector3(start.X, top, start.Z);
        Vector3 topEnd = new Vector3(end.X, top, end.Z);
        Vector3 bottomStart = new Vector3(start.X, bottom, start.Z);
        Vector3 bottomEnd = new Vector3(end.X, bottom, end.Z);
        AddQuad(mesh, cornerIndex, color, normal, topStart, uvTopStart, topEnd, uvTopEnd, bottomEnd, uvTopEnd + endSpan * fill, bottomStart, uvTopStart + startSpan * fill);
    }

    /// <summary>Moves the staged geometry into a vertex and index buffer, keeping CPU copies so colours and UVs can be re-applied.</summary>
    private void UploadMesh(ChunkMesh mesh)
    {
        mesh.Vertices = mesh.PendingVertices.ToArray();
        mesh.CornerIndices = mesh.PendingCornerIndices.ToArray();
        mesh.BaseColors = new Color[mesh.Vertices.Length];
        for (int i = 0; i < mesh.Vertices.Length; i++)
        {
            mesh.BaseColors[i] = mesh.Vertices[i].Color;
        }
        if (mesh.IsWrapped)
        {
            mesh.BaseUvs = new Vector2[mesh.Vertices.Length];
            for (int i = 0; i < mesh.Vertices.Length; i++)
            {
                mesh.BaseUvs[i] = mesh.Vertices[i].TexCoord;
            }
        }
        mesh.PrimitiveCount = mesh.PendingIndices.Count / 3;
        if (mesh.Vertices.Length != 0)
        {
            mesh.GpuVertexBuffer = new VertexBuffer(this.graphicsDevice, TerrainVertex.Declaration, mesh.Vertices.Length, BufferUsage.None);
            mesh.GpuVertexBuffer.SetData(mesh.Vertices);
            mesh.GpuIndexBuffer = new IndexBuffer(this.graphicsDevice, IndexElementSize.SixteenBits, mesh.PendingIndices.Count, BufferUsage.None);
            mesh.GpuIndexBuffer.SetData(mesh.PendingIndices.ToArray());
        }
        mesh.PendingVertices.Clear();
        mesh.PendingIndices.Clear();
        mesh.PendingCornerIndices.Clear();
    }

    /// <summary>
    /// Deterministic pseudo-random value in [0, 1] from a tile and a seed. The same tile and seed
    /// always gives the same placement across rebuilds, and different seeds decorrelate the choices
    /// made for one tile. Integer overflow wraps, and &gt;&gt;&gt; shifts without sign extension.
    /// Only the low 16 bits are kept, so there are 65536 steps.
    /// </summary>
    private static float Hash(int x, int y, int seed)
    {
        int mixed = (x * 374761393) ^ (y * 668265263) ^ (seed * 974634561);
        int scrambled = ((mixed ^ (mixed >>> 13)) * 1274126177);
        return (uint)((scrambled ^ (scrambled >>> 16)) & 65535) / 65535f;
    }

    /// <summary>Places one model on a tile, with a per-tile size jitter and yaw unless given.</summary>
    private void AddDecoration(State kind, Point tile, float size, Vector3 diffuse, Vector3 emissive, float offsetX = 0f, float offsetZ = 0f, float sizeJitter = 0.12f, int seed = 0, float? height = default, Vector3 tint = default, float? yaw = default)
    {
        // Missing models are skipped without adding an entry, so callers that read the last
        // decoration must check HasModel first.
        if (!this.models.HasModel(kind))
        {
            return;
        }
        float tileSize = this.map.GetTileSize();
        // Placed at the tile centre plus the given offsets; height defaults to the tile's surface.
        float x = (tile.X + 0.5f) * tileSize + offsetX;
        float z = (tile.Y + 0.5f) * tileSize + offsetZ;
        float y = height ?? this.GetTileHeight(tile.X, tile.Y);
        // Size varies by plus or minus sizeJitter: size 150 with hash 0.75 and jitter 0.12 gives
        // 150 * 1.06 = 159.
        float scaledSize = size * (1f + ((Hash(tile.X, tile.Y, seed) - 0.5f) * 2f * sizeJitter));
        // Yaw comes from seed + 11, so it does not move together with the size jitter.
        float rotation = yaw ?? (Hash(tile.X, tile.Y, seed + 11) * MathHelper.TwoPi);
        Decoration item = default;
        item.Kind = kind;
        item.Tile = tile;
        item.Scale = diffuse;
        item.Offset = emissive;
        item.Tint = tint;
        item.Transform = this.models.GetWorldMatrix(kind, x, z, y, scaledSize, rotation);
        item.Bounds = this.models.GetBoundingSphere(kind, x, z, y, scaledSize);
        this.decorations.Add(item);
    }

    private static State PickModelForTexture(Texture2D? texture, Point tile)
    {
        // A null texture or null name falls back to a string from the table before the name
        // checks.
        string? name = texture?.Name ?? StringTable.t();
        if (name.Contains(StringTable.aoz(), StringComparison.OrdinalIgnoreCase))
        {
            return State.A;
        }
        if (name.Contains(StringTable.aPA(), StringComparison.OrdinalIgnoreCase))
        {
            return State.a;
        }
        if (name.Contains(StringTable.aPa(), StringComparison.OrdinalIgnoreCase))
        {
            return State.B;
        }
        if (name.Contains(StringTable.aPB(), StringComparison.OrdinalIgnoreCase))
        {
            return State.b;
        }
        if (name.Contains(StringTable.aPb(), StringComparison.OrdinalIgnoreCase))
        {
            return State.C;
        }
        // Otherwise the texture's position in a session catalog picks the model, and tiles not in
        // the catalog use a hash. Hash can reach 1.0, giving 5, which the modulo folds to 0, so
        // the result is always one of the State values 0 to 4.
        Texture2D[] catalog = GameSession.GetInstance().textures.GetTextureArray2();
        int index = ((catalog != null) ? Array.IndexOf(catalog, texture) : (-1));
        if (index < 0)
        {
            index = (int)(Hash(tile.X, tile.Y, 3) * 5f);
        }
        return (State)(index % 5);
    }

    /// <summary>Picks a trim colour from the texture's name, its catalog position, or the tile.</summary>
    private static Color PickTrimColor(Texture2D? texture, Point tile)
    {
        string? name = texture?.Name ?? StringTable.t();
        if (name.Length > 0)
        {
            // These two prefixes are tested ahead of the table loop, so they win over any earlier
            // table entry that also matches.
            if (name.StartsWith(StringTable.aPC(), StringComparison.OrdinalIgnoreCase))
            {
                return trimColors[2].Item2;
            }
            if (name.StartsWith(StringTable.lw(), StringComparison.OrdinalIgnoreCase))
            {
                return trimColors[8].Item2;
            }
            (string, Color)[] table = trimColors;
            for (int i = 0; i < table.Length; i++)
            {
                var (prefix, color) = table[i];
                if (name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return color;
                }
            }
        }
        // Four consecutive catalog textures share one colour: catalog index 9 gives 9 / 4 = 2,
        // which is trimColors[2].
        Texture2D[] catalog = GameSession.GetInstance().textures.GetTextureArray1();
        int index = ((catalog != null) ? Array.IndexOf(catalog, texture) : (-1));
        if (index >= 0)
        {
            return trimColors[index / 4 % trimColors.Length].Item2;
        }
        // Last resort is a tile hash with seed 5. The modulo keeps a hash of exactly 1.0 inside
        // the table.
        return trimColors[(int)(Hash(tile.X, tile.Y, 5) * trimColors.Length) % trimColors.Length].Item2;
    }

    /// <summary>One piece of debris, picked from three variants with a fallback.</summary>
    private void AddDebris(Point tile, float offsetX, float offsetZ, float scale, int seed, float? height = default)
    {
        // Hash times three is 0..3; the Min folds the rare 3 into variant 2.
        int variant = Math.Min(2, (int)(Hash(tile.X, tile.Y, seed) * 3f));
        State model = (State)(11 + variant);
        if (!this.models.HasModel(model))
        {
            // Without that variant's model, the texture-based pick supplies a model from the State
            // values 0 to 4.
            model = PickModelForTexture(null, tile);
        }
        this.AddDecoration(model, tile, 445.5f * scale, Vector3.One, Vector3.Zero, offsetX, offsetZ, 0.24f, seed, height);
    }

    /// <summary>Tint for biome-coloured models in the Ice, Water and Desert biomes.</summary>
    private Vector3 GetBiomeTint()
    {
        // Non-ambient maps, and biomes other than the three listed, return zero.
        if (!this.map.IsAmbient())
        {
            return Vector3.Zero;
        }
        switch (this.map.Biome)
        {
            case RoguelikeBiome.Ice:
                return new Vector3(0.5f, 0.85f, 1f);
            case RoguelikeBiome.Water:
                return new Vector3(0.45f, 0.95f, 0.9f);
            case RoguelikeBiome.Desert:
                return new Vector3(0.8f, 0.45f, 1f);
            default:
                return Vector3.Zero;
        }
    }

    /// <summary>Picks a pile model for a tile, falling back to the common one when a model is missing.</summary>
    private State PickPileModel(int x, int y, int seed, bool outside)
    {
        // The thresholds are cumulative and a missing model falls to the next one. Roll 0.2 gives
        // H when present, otherwise h because 0.2 < 0.45. Anything above 0.45 (0.6 outside the
        // map) or with no model left is the common pile.
        float roll = Hash(x, y, seed);
        if (roll < 0.14f && this.models.HasModel(State.I))
        {
            return State.I;
        }
        if (roll < 0.32f && this.models.HasModel(State.H))
        {
            return State.H;
        }
        if (roll < (outside ? 0.6f : 0.45f) && this.models.HasModel(State.h))
        {
            return State.h;
        }
        return State.d;
    }

    private bool HasClearance(Point tile, float size, State model = State.d)
    {
        // The radius in tiles is the model's width-to-height ratio times size times 0.35, over the
        // tile size, rounded up. With a ratio of 1, size 520 and a tile size of 100 it is
        // ceil(1.82) = 2, a 5 by 5 square. Tiles outside the map are ignored, so outside piles
        // pass whenever the square reaches no in-map tiles.
        int radius = (int)MathF.Ceiling(this.models.GetModelWidth(model) / this.models.GetModelHeight(model) * size * 0.35f / this.map.GetTileSize());
        for (int y = tile.Y - radius; y <= tile.Y + radius; y++)
        {
            for (int x = tile.X - radius; x <= tile.X + radius; x++)
            {
                // Returns false as soon as any in-map tile in the square is open (value 0) or
                // listed in DecorBounds.
                if (this.InBounds(x, y) && (this.map.jxp[x, y] == 0 || this.map.DecorBounds.ContainsKey(new Point(x, y))))
                {
                    return false;
                }
            }
        }
        return true;
    }

    private void AddPile(Point tile, float size, Vector3 diffuse, Vector3 emissive, int seed, float offsetX = 0f, float offsetZ = 0f, int debrisCount = 3, State model = State.d, Vector3 tint = default)
    {
        if (!this.models.HasModel(model))
        {
            return;
        }
        // The main pile has no size jitter. The HasModel check above guarantees this call adds an
        // entry, so the read on the next line returns it.
        this.AddDecoration(model, tile, size, diffuse, emissive, offsetX, offsetZ, 0f, seed, null, tint);
        Decoration pile = this.decorations[this.decorations.Count - 1];
        float centerX = (tile.X + 0.5f) * this.map.GetTileSize() + offsetX;
        float centerZ = (tile.Y + 0.5f) * this.map.GetTileSize() + offsetZ;
        // Footprint is the model's width-to-height ratio times size; debris sits between 8% and
        // 24% of it from the centre.
        float footprint = this.models.GetModelWidth(model) / this.models.GetModelHeight(model) * size;
        for (int i = 0; i < debrisCount; i++)
        {
            float angle = Hash(tile.X, tile.Y, seed + 30 + i) * MathHelper.TwoPi;
            float distance = footprint * (0.08f + 0.16f * Hash(tile.X, tile.Y, seed + 40 + i));
            float x = centerX + MathF.Cos(angle) * distance;
            float z = centerZ + MathF.Sin(angle) * distance;
            // Debris is placed only where the pile's own surface exists at that point, 10 units
            // below the surface. The offsets are turned back into tile-centre-relative values, so
            // AddDebris lands on the same spot.
            if (this.models.TryGetHeightAt(model, pile.Transform, x, z, out float surface))
            {
                this.AddDebris(tile, x - (tile.X + 0.5f) * this.map.GetTileSize(), z - (tile.Y + 0.5f) * this.map.GetTileSize(), 0.55f + Hash(tile.X, tile.Y, seed + 50 + i) * 0.4f, seed + 60 + i, surface - 10f);
            }
        }
    }

    private void PlaceDecorations()
    {
        ArtCatalog art = GameSession.GetInstance().textures;
        // Each overlay entry gets one full-size debris piece at its tile centre.
        foreach (var (tile, _) in this.map.OverlayEntries)
        {
            this.AddDebris(tile, 0f, 0f, 1f, 101);
        }
        // On maps that are not visible, loose debris is scattered over raised cells that nothing
        // else occupies.
        if (!this.map.IsVisible())
        {
            HashSet<Point> occupied = new HashSet<Point>(this.map.OverlayEntries.Keys);
            occupied.UnionWith(this.map.GetDecorTextures().Keys);
            occupied.UnionWith(this.map.GetSolidCells());
            occupied.UnionWith(this.map.GetDecorCells());
            occupied.UnionWith(this.map.DecorBounds.Keys);
            for (int y = 0; y < this.map.Height(); y++)
            {
                for (int x = 0; x < this.map.Width(); x++)
                {
                    Point tile = new Point(x, y);
                    // Open cells, painted cells and occupied cells are skipped.
                    if (this.map.jxp[x, y] == 0 || this.map.IsPainted(x, y) || occupied.Contains(tile))
                    {
                        continue;
                    }
                    // About 3% of candidate cells get the rare biome-tinted model instead, guarded
                    // by the HasModel check, with offsets of up to a quarter tile.
                    if (Hash(x, y, 140) < 0.03f && this.models.HasModel(State.i))
                    {
                        this.AddDecoration((State)17, tile, 52f, Vector3.One, Vector3.Zero, (Hash(x, y, 141) - 0.5f) * this.map.GetTileSize() * 0.5f, (Hash(x, y, 142) - 0.5f) * this.map.GetTileSize() * 0.5f, 0.3f, 143, null, this.GetBiomeTint());
                        continue;
                    }
                    // Density is chosen per 4 by 4 block: roughly 65% of blocks keep 62% of their
                    // cells, the rest 22%.
                    float density = ((Hash(x / 4, y / 4, 104) < 0.65f) ? 0.62f : 0.22f);
                    if (Hash(x, y, 105) > density)
                    {
                        continue;
                    }
                    float tileSize = this.map.GetTileSize();
                    this.AddDebris(tile, (Hash(x, y, 106) - 0.5f) * tileSize * 0.35f, (Hash(x, y, 107) - 0.5f) * tileSize * 0.35f, 1.1f, 108);
                    // About 30% of kept cells get a second, smaller piece set off toward one
                    // corner.
                    if (Hash(x, y, 109) < 0.3f)
                    {
                        this.AddDebris(tile, -tileSize * 0.28f, tileSize * 0.24f, 0.65f, 110);
                    }
                }
            }
        }
        // Each decor texture gets a trim model coloured from its texture, glowing at 35% of that
        // colour.
        foreach (var (tile, texture) in this.map.GetDecorTextures())
        {
            Color trim = PickTrimColor(texture, tile);
            Vector3 trimColor = trim.ToVector3();
            this.AddDecoration((State)5, tile, 150f, trimColor, trimColor * 0.35f);
        }
        // Lamps are flagged to glow 184 units above the tile surface. Decoration is a struct, so
        // the last entry is copied, changed and written back; without the write-back the flag
        // would be lost.
        foreach (Point tile in this.map.GetSolidCells())
        {
            if (this.models.HasModel(State.D))
            {
                this.AddDecoration((State)6, tile, 200f, Vector3.One, Vector3.Zero, 0f, 0f, 0f, 3);
                Decoration lamp = this.decorations[this.decorations.Count - 1];
                lamp.EmitsGlow = true;
                float tileSize = this.map.GetTileSize();
                lamp.GlowCenter = new Vector3((tile.X + 0.5f) * tileSize, this.GetTileHeight(tile.X, tile.Y) + 184f, (tile.Y + 0.5f) * tileSize);
                lamp.GlowSize = 110f;
                this.decorations[this.decorations.Count - 1] = lamp;
            }
        }
        // Three specific art textures, or a name containing a given string, pick the small model;
        // other overlay textures the slightly larger one. Both are jittered up to 45 units each
        // way.
        foreach (var (tile, texture) in this.map.GetOverlayTextures())
        {
            if (texture == art.GetTexture69() || texture == art.GetTexture70() || texture == art.GetTexture71() || texture.Name?.Contains(StringTable.aoy(), StringComparison.OrdinalIgnoreCase) == true)
            {
                this.AddDecoration((State)8, tile, 60f, Vector3.One, Vector3.Zero, (Hash(tile.X, tile.Y, 7) - 0.5f) * 90f, (Hash(tile.X, tile.Y, 8) - 0.5f) * 90f, 0.25f, 4);
            }
            else
            {
                this.AddDecoration((State)9, tile, 62f, Vector3.One, Vector3.Zero, (Hash(tile.X, tile.Y, 7) - 0.5f) * 90f, (Hash(tile.X, tile.Y, 8) - 0.5f) * 90f, 0.2f, 5);
            }
        }
        // Decor cells get piles of 520 times 0.9 to 1.4, and about 70% of them carry three debris
        // pieces.
        foreach (Point tile in this.map.GetDecorCells())
        {
            this.AddPile(tile, 520f * (0.9f + Hash(tile.X, tile.Y, 6) * 0.5f), Vector3.One, Vector3.Zero, 120, 0f, 0f, ((Hash(tile.X, tile.Y, 121) < 0.7f) ? 3 : 0), (State)7);
        }
        if (!this.map.IsVisible())
        {
            HashSet<Point> pileTiles = new HashSet<Point>(this.map.GetDecorCells());
            HashSet<Point> lampTiles = new HashSet<Point>(this.map.GetSolidCells());
            int margin = TileMap.GetMaxRoomSize();
            // Every second tile is tried across the map plus margin, staying two tiles inside the
            // outer edge.
            for (int y = (-margin) + 2; y < this.map.Height() + margin - 2; y += 2)
            {
                for (int x = (-margin) + 2; x < this.map.Width() + margin - 2; x += 2)
                {
                    Point tile = new Point(x, y);
                    bool outside = !this.InBounds(x, y);
                    // In-map tiles already holding piles, overlays, decor, lamps or paint are
                    // skipped; outside tiles are never skipped here.
                    if (!outside && (this.map.IsPainted(x, y) || pileTiles.Contains(tile) || this.map.OverlayEntries.ContainsKey(tile) || this.map.GetDecorTextures().ContainsKey(tile) || lampTiles.Contains(tile)))
                    {
                        continue;
                    }
                    bool overPit = this.GetTileKind(x, y) == TileKind.Pit;
                    bool frozen = this.map.IsAmbient() && (this.map.Biome == RoguelikeBiome.Water || this.map.Biome == RoguelikeBiome.Ice);
                    // Piles over pits are darkened, cool and non-glowing on frozen maps, or brown
                    // with a warm emissive otherwise; elsewhere they keep full colour.
                    Vector3 diffuse = (overPit ? (frozen ? new Vector3(0.8f, 0.86f, 0.95f) : new Vector3(0.5f, 0.42f, 0.4f)) : Vector3.One);
                    Vector3 emissive = ((overPit && !frozen) ? new Vector3(0.25f, 0.08f, 0.02f) : Vector3.Zero);
                    // About 12% of raised in-map tiles, or non-pit outside tiles, get the rare
                    // tinted model instead of a pile.
                    if ((outside ? (!overPit) : (this.map.jxp[x, y] != 0)) && Hash(x, y, 136) < 0.12f && this.models.HasModel(State.i))
                    {
                        this.AddDecoration((State)17, tile, 58f, Vector3.One, Vector3.Zero, (Hash(x, y, 137) - 0.5f) * this.map.GetTileSize(), (Hash(x, y, 138) - 0.5f) * this.map.GetTileSize(), 0.3f, 139, null, this.GetBiomeTint());
                        continue;
                    }
                    // A pile stays when the hash is at most 0.85 outside or 0.78 inside.
                    if (Hash(x, y, 130) > (outside ? 0.85f : 0.78f))
                    {
                        continue;
                    }
                    State model = this.PickPileModel(x, y, 134, outside);
                    bool tinted = model == State.I;
                    // Outside piles are 520 times 1.2 to 2.2, inside ones 520 times 1.3 to 2.4;
                    // one model is enlarged a further 25%.
                    float size = 520f * (outside ? (1.2f + Hash(x, y, 131)) : (1.3f + Hash(x, y, 131) * 1.1f));
                    if (model == State.H)
                    {
                        size *= 1.25f;
                    }
                    if (this.HasClearance(tile, size, model))
                    {
                        // A tinted pile gets one debris piece; others get four in about 80% of
                        // cases and none otherwise.
                        this.AddPile(tile, size, diffuse, emissive, 132, 0f, 0f, tinted ? 1 : ((Hash(x, y, 133) < 0.8f) ? 4 : 0), model, tinted ? this.GetBiomeTint() : default(Vector3));
                    }
                }
            }
        }
        // When the map has an active state, painted cells get piles in its frozen or warm colours.
        if (this.map.HasActiveState())
        {
            bool frozen = this.map.IsAmbient() && (this.map.Biome == RoguelikeBiome.Water || this.map.Biome == RoguelikeBiome.Ice);
            Vector3 diffuse = (frozen ? new Vector3(0.8f, 0.86f, 0.95f) : new Vector3(0.5f, 0.42f, 0.4f));
            Vector3 emissive = (frozen ? Vector3.Zero : new Vector3(0.25f, 0.08f, 0.02f));
            HashSet<Point> largePiles = new HashSet<Point>();
            foreach (Point tile in this.map.GetPaintedCells())
            {
                // Density is chosen per 5 by 5 block; floor division keeps negative tiles grouped
                // correctly.
                bool dense = Hash((int)MathF.Floor(tile.X / 5f), (int)MathF.Floor(tile.Y / 5f), 85) < 0.62f;
                float roll = Hash(tile.X, tile.Y, 77);
                // In dense blocks 55% of cells get a pile and 26% a large one; in sparse blocks 7%
                // and 4%.
                if (roll > (dense ? 0.55f : 0.07f))
                {
                    continue;
                }
                bool large = roll < (dense ? 0.26f : 0.04f);
                if (large)
                {
                    // A large pile is demoted to a small one if an earlier large pile lies within
                    // two tiles. The dy condition also ends the outer loop once the inner loop
                    // breaks.
                    for (int dy = -2; dy <= 2 && large; dy++)
                    {
                        for (int dx = -2; dx <= 2; dx++)
                        {
                            if (largePiles.Contains(new Point(tile.X + dx, tile.Y + dy)))
                            {
                                large = false;
                                break;
                            }
                        }
                    }
                }
                // Large piles are 520 times 1.15 to 2.1, small ones 520 times 0.35 to 0.75.
                float size = (large ? (520f * (1.15f + Hash(tile.X, tile.Y, 78) * 0.95f)) : (520f * (0.35f + Hash(tile.X, tile.Y, 78) * 0.4f)));
                State model = large ? this.PickPileModel(tile.X, tile.Y, 84, false) : ((Hash(tile.X, tile.Y, 86) < 0.3f) ? (State)14 : (State)7);
                bool tinted = model == State.I;
                if (!this.HasClearance(tile, size, model))
                {
                    continue;
                }
                if (large)
                {
                    // Only large piles that passed clearance are recorded, so refused ones do not
                    // block later neighbours.
                    largePiles.Add(tile);
                }
                this.AddPile(tile, size, diffuse, emissive, 79, 0f, 0f, tinted ? 1 : (large ? 4 : 1), model, tinted ? this.GetBiomeTint() : default(Vector3));
                // About 70% of large piles get a 45% companion at (+190, -120), and 50% get a 35%
                // one at (-170, +150).
                if (large && Hash(tile.X, tile.Y, 80) < 0.7f)
                {
                    this.AddPile(tile, size * 0.45f, diffuse, emissive, 81, 190f, -120f, 1, (State)7);
                }
                if (large && Hash(tile.X, tile.Y, 82) < 0.5f)
                {
                    this.AddPile(tile, size * 0.35f, diffuse, emissive, 83, -170f, 150f, 1, (State)7);
                }
            }
        }
        // On open, unpainted cells, an edge piece is placed toward each in-map neighbour that is
        // also open and unpainted.
        if (this.models.HasModel(State.J))
        {
            float tileSize = this.map.GetTileSize();
            for (int y = 0; y < this.map.Height(); y++)
            {
                for (int x = 0; x < this.map.Width(); x++)
                {
                    if (this.map.jxp[x, y] != 0 || this.map.IsPainted(x, y))
                    {
                        continue;
                    }
                    for (int side = 0; side < 4; side++)
                    {
                        // Sides 0 and 1 step along X (+1, -1) and sides 2 and 3 along Z (+1, -1).
                        int dx = side switch
                        {
                            0 => 1,
                            1 => -1,
                            _ => 0,
                        };
                        int dz = side switch
                        {
                            2 => 1,
                            3 => -1,
                            _ => 0,
                        };
                        int neighbourX = x + dx;
                        int neighbourZ = y + dz;
                        if (this.InBounds(neighbourX, neighbourZ) && this.map.jxp[neighbourX, neighbourZ] == 0 && !this.map.IsPainted(neighbourX, neighbourZ))
                        {
                            bool besidePit = this.GetTileKind(neighbourX, neighbourZ) == TileKind.Pit;
                            float reach = (besidePit ? (tileSize * 0.58f) : (tileSize * 0.42f));
                            float height = (besidePit ? 185f : 80f);
                            float? baseHeight = (besidePit ? new float?(this.GetTileHeight(x, y) - 95f) : default(float?));
                            float jitterX = (Hash(x, y, 150 + side) - 0.5f) * tileSize * 0.08f;
                            float jitterZ = (Hash(x, y, 160 + side) - 0.5f) * tileSize * 0.08f;
                            // The piece is pushed toward the side by reach and jittered only along
                            // that edge. Side 0 gets offsetX = reach and offsetZ = jitterZ.
                            float offsetX = (float)dx * reach + ((dx == 0) ? jitterX : 0f);
                            float offsetZ = (float)dz * reach + ((dz == 0) ? jitterZ : 0f);
                            // X-side pieces are turned a quarter turn, and half of all pieces are
                            // flipped by a further half turn.
                            float yaw = ((dx != 0) ? MathF.PI / 2f : 0f) + ((Hash(x, y, 170 + side) < 0.5f) ? 0f : MathF.PI);
                            this.AddDecoration((State)18, new Point(x, y), height, Vector3.One, Vector3.Zero, offsetX, offsetZ, 0.28f, 180 + side, baseHeight, default(Vector3), yaw);
                        }
                    }
                }
            }
        }
        // Each DecorBounds tile gets a small marker with no jitter.
        foreach (var (tile, _) in this.map.DecorBounds)
        {
            this.AddDecoration((State)10, tile, 46f, Vector3.One, Vector3.Zero, 0f, 0f, 0f, 9);
        }
        // Visible maps also draw placed decorations by texture-key prefix; keys matching none are
        // skipped. Scale is held at 0.3 or more.
        if (this.map.IsVisible())
        {
            foreach (EvvaBex.MapEditor.MapDecoration placed in this.map.GetDecorations2())
            {
                string textureKey = placed.TextureKey ?? StringTable.t();
                Point tile = new Point(placed.TileX, placed.TileY);
                if (textureKey.StartsWith(StringTable.gu(), StringComparison.OrdinalIgnoreCase))
                {
                    // The trim colour uses the same seed-5 tile hash as PickTrimColor's last
                    // resort.
                    Vector3 trimColor = trimColors[(int)(Hash(placed.TileX, placed.TileY, 5) * trimColors.Length) % trimColors.Length].Item2.ToVector3();
                    this.AddDecoration((State)5, tile, 150f * Math.Max(0.3f, placed.Scale), trimColor, trimColor * 0.35f);
                }
                else if (textureKey.StartsWith(StringTable.aoy(), StringComparison.OrdinalIgnoreCase))
                {
                    this.AddDecoration((State)8, tile, 60f * Math.Max(0.3f, placed.Scale), Vector3.One, Vector3.Zero, 0f, 0f, 0.12f, 4);
                }
                else if (textureKey.StartsWith(StringTable.aPc(), StringComparison.OrdinalIgnoreCase))
                {
                    this.AddDecoration((State)9, tile, 62f * Math.Max(0.3f, placed.Scale), Vector3.One, Vector3.Zero, 0f, 0f, 0.12f, 5);
                }
            }
        }
    }

    /// <summary>Light level of a tile: 1 outside the map, 0 where unexplored, halved under a building on open floor.</summary>
    private float GetTileLight(int x, int y)
    {
        // Tiles outside the map are fully lit, so margin terrain never darkens.
        if (!this.InBounds(x, y))
        {
            return 1f;
        }
        // A zero entry in the exploration grid gives light 0, which hides decorations and
        // buildings and blacks out terrain there.
        if (this.map.kam != null && (int)this.map.kam[x, y] == 0)
        {
            return 0f;
        }
        float light = this.map.GetLightLevel(x, y);
        // Open floor under a building is halved, so a tile light of 0.8 becomes 0.4.
        Dictionary<Point, Building>? buildings = GameSession.GetInstance().BuildingsByCell;
        if (buildings != null && this.map.jxp[x, y] == 0 && buildings.ContainsKey(new Point(x, y)))
        {
            light *= 0.5f;
        }
        return light;
    }

    /// <summary>Rewrites one chunk's vertex colours from the current tile lighting when it changed.</summary>
    private void UpdateChunkLighting(Chunk chunk)
    {
        // FNV-1a style 64-bit hash of every tile's light, each quantised to 0..255 with rounding.
        // An unchanged pattern skips both the vertex rewrite and the upload.
        ulong hash = 1469598103934665603uL;
        for (int row = 0; row < ChunkSize; row++)
        {
            for (int col = 0; col < ChunkSize; col++)
            {
                float light = this.GetTileLight(chunk.OriginX + col, chunk.OriginY + row);
                chunk.TileDensities[row * ChunkSize + col] = light;
                hash = (hash ^ (ulong)((light * 255f) + 0.5f)) * 1099511628211uL;
            }
        }
        if (hash == chunk.ColorHash)
        {
            return;
        }
        chunk.ColorHash = hash;
        foreach (ChunkMesh mesh in chunk.Meshes)
        {
            if (mesh.GpuVertexBuffer == null)
            {
                continue;
            }
            for (int i = 0; i < mesh.Vertices.Length; i++)
            {
                float light = chunk.TileDensities[(int)mesh.CornerIndices[i]];
                Color baseColor = mesh.BaseColors[i];
                // Each vertex takes its tile's light times its unlit colour with alpha forced to
                // 255: base 200 at light 0.5 gives 100.
                mesh.Vertices[i].Color = new Color((int)((float)baseColor.R * light), (int)((float)baseColor.G * light), (int)((float)baseColor.B * light), 255);
            }
            // Animated wrapped meshes are uploaded by UpdateChunkUvs, which Draw calls right after
            // this, so the buffer is written once per frame.
            if (mesh.IsWrapped && chunk.AnimatedUvScale != Vector2.Zero)
            {
                chunk.UvDirty = true;
            }
            else
            {
                mesh.GpuVertexBuffer.SetData(mesh.Vertices);
            }
        }
    }

    private void UpdateChunkUvs(Chunk chunk, float time)
    {
        // Chunks without wrapped meshes keep their UVs and skip the per-frame upload.
        if (chunk.AnimatedUvScale == Vector2.Zero)
        {
            return;
        }
        float tileSize = this.map.GetTileSize();
        foreach (ChunkMesh mesh in chunk.Meshes)
        {
            if (mesh.IsWrapped && mesh.GpuVertexBuffer != null && mesh.BaseUvs != null)
            {
                for (int i = 0; i < mesh.Vertices.Length; i++)
                {
                    Vector3 position = mesh.Vertices[i].Position;
                    // The shift is the wave velocity at the vertex times time, with the whole part
                    // removed. Drift 0.012 at time 100 gives 1.2, kept as 0.2, which wrap sampling
                    // shows the same way.
                    Vector2 shift = WaveOffset(position.X, position.Z, tileSize) * time;
                    shift.X -= MathF.Floor(shift.X);
                    shift.Y -= MathF.Floor(shift.Y);
                    mesh.Vertices[i].TexCoord = mesh.BaseUvs[i] + shift;
                }
                mesh.GpuVertexBuffer.SetData(mesh.Vertices);
            }
        }
        chunk.UvDirty = false;
    }

    public void Draw(GraphicsDevice device, GameCamera camera, TileMap level, float time)
    {
        // Debug buffers are cleared first, even when drawing stops early.
        DebugRenderer.ClearBuffers();
        if (this.terrainEffect == null || level?.jxp == null)
        {
            return;
        }
        this.SetMap(level);
        if (this.chunks == null)
        {
            return;
        }
        OrbitCamera.UpdateView(camera.Position, device.Viewport.Width, device.Viewport.Height, camera.Zoom);
        this.currentTime = time;
        // Only depth is cleared, so whatever is already in the colour buffer stays behind the
        // terrain.
        device.Clear(ClearOptions.DepthBuffer, Color.Transparent, 1f, 0);
        device.DepthStencilState = DepthStencilState.Default;
        // Culling is off, so quad winding and wall-face orientation never hide geometry.
        device.RasterizerState = RasterizerState.CullNone;
        device.BlendState = BlendState.Opaque;
        device.SamplerStates[0] = SamplerState.LinearClamp;
        this.terrainEffect.View = OrbitCamera.View;
        this.terrainEffect.Projection = OrbitCamera.ShadowProjection;
        this.terrainEffect.World = Matrix.Identity;
        (Color, Color) tuple = level.GetBiomeColors();
        Color glowLow = tuple.Item1;
        Color glowHigh = tuple.Item2;
        // Sway runs 0..1 with time, so the liquid colour moves between 55% and 100% of the way
        // from the low to the high biome colour.
        float sway = 0.5f + 0.5f * MathF.Sin(time * 0.9f);
        Vector3 liquidColor = Color.Lerp(glowLow, glowHigh, 0.55f + 0.45f * sway).ToVector3();
        Effects2.IsoGrid.GetTileBounds(camera.GetVisibleBounds(), out int left, out int top, out int right, out int bottom);
        // Visible tile bounds become a chunk range clamped to the grid: with origin -6, tile -3
        // maps to chunk (−3 + 6) / 8 = 0.
        int firstX = Math.Max(0, (left - this.chunkOrigin) / ChunkSize);
        int lastX = Math.Min(this.chunkCountX - 1, (right - this.chunkOrigin) / ChunkSize);
        int firstY = Math.Max(0, (top - this.chunkOrigin) / ChunkSize);
        int lastY = Math.Min(this.chunkCountY - 1, (bottom - this.chunkOrigin) / ChunkSize);
        this.VisibleChunkCount = 0;
        BoundingFrustum frustum = OrbitCamera.Frustum;
        for (int cy = firstY; cy <= lastY; cy++)
        {
            for (int cx = firstX; cx <= lastX; cx++)
            {
                Chunk chunk = this.chunks[cx, cy];
                if (chunk == null || chunk.Meshes.Count == 0 || frustum.Contains(chunk.Bounds) == ContainmentType.Disjoint)
                {
                    continue;
                }
                // Lighting runs before the UV update, because a deferred wrapped-mesh upload is
                // done there.
                this.UpdateChunkLighting(chunk);
                this.UpdateChunkUvs(chunk, time);
                this.VisibleChunkCount++;
                float pulse = (chunk.AnimatedUvScale != Vector2.Zero) ? GlowPulse(chunk, (float)level.GetTileSize()) : 0f;
                foreach (ChunkMesh mesh in chunk.Meshes)
                {
                    if (mesh.GpuVertexBuffer != null)
                    {
                        this.terrainEffect.Texture = mesh.Texture;
                        device.SamplerStates[0] = (mesh.IsWrapped ? SamplerState.LinearWrap : SamplerState.LinearClamp);
                        // Liquid meshes take only 30% of the liquid colour as diffuse but 1.6 to
                        // 2.3 times it as emissive, rising with the chunk's wave pulse.
                        this.terrainEffect.DiffuseColor = (mesh.IsWrapped ? (liquidColor * 0.3f) : Vector3.One);
                        this.terrainEffect.EmissiveColor = (mesh.IsWrapped ? (liquidColor * (1.6f + 0.7f * pulse)) : Vector3.Zero);
                        device.SetVertexBuffer(mesh.GpuVertexBuffer);
                        device.Indices = mesh.GpuIndexBuffer;
                        foreach (EffectPass pass in this.terrainEffect.CurrentTechnique.Passes)
                        {
                            pass.Apply();
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, mesh.PrimitiveCount);
                        }
                    }
                }
            }
        }
        // DrawDecorations clears the glow lists, so it must run before buildings and creatures add
        // their glows.
        this.DrawDecorations(device, frustum, left, top, right, bottom, time);
        this.DrawBuildings(device, frustum, left, top, right, bottom, time);
        // Frame delta for creatures is clamped to 0..0.1 seconds and is 0 on the first frame.
        float delta = (this.lastFrameTime > 0f) ? MathHelper.Clamp(time - this.lastFrameTime, 0f, 0.1f) : 0f;
        this.lastFrameTime = time;
        CreatureRenderer.DrawCreatures(device, this.models, level, this.GetTileHeight, this.GetTileLight, time, delta);
        // Glow comes last, so its depth test sees all opaque terrain, models and creatures.
        this.DrawGlow(device, level, time);
        device.SetVertexBuffer(null);
        device.Indices = null;
        // These states are restored for drawing that follows: no depth, alpha blending,
        // counter-clockwise culling.
        device.DepthStencilState = DepthStencilState.None;
        device.BlendState = BlendState.AlphaBlend;
        device.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    /// <summary>
    /// Reuses the camera matrices computed in Draw, so it belongs after Draw in the frame, and
    /// leaves the same states behind.
    /// </summary>
    internal void DrawEffects(GraphicsDevice device, ParticleSystem particles, float time)
    {
        FenceRenderer.UpdateSparks(this, time);
        DebugRenderer.Flush(device, this);
        ParticleRenderer.Draw(device, particles, OrbitCamera.View, OrbitCamera.ShadowProjection, time);
        ParticleRenderer2.Draw(device, particles, OrbitCamera.View, OrbitCamera.ShadowProjection);
        device.SetVertexBuffer(null);
        device.Indices = null;
        device.DepthStencilState = DepthStencilState.None;
        device.BlendState = BlendState.AlphaBlend;
        device.RasterizerState = RasterizerState.CullCounterClockwise;
    }

    /// <summary>
    /// Draws the placed models that lie within the visible tile range and the frustum, dimmed by tile
    /// light, and stages glow for those that emit it.
    /// </summary>
    private void DrawDecorations(GraphicsDevice device, BoundingFrustum frustum, int left, int top, int right, int bottom, float time)
    {
        this.VisibleDecorationCount = 0;
        this.glowVertices.Clear();
        this.glowIndices.Clear();
        device.SamplerStates[0] = SamplerState.PointClamp;
        for (int i = 0; i < this.decorations.Count; i++)
        {
            Decoration decoration = this.decorations[i];
            // The cheap tile-range test runs before the light lookup and frustum test.
            if (decoration.Tile.X < left || decoration.Tile.X > right || decoration.Tile.Y < top || decoration.Tile.Y > bottom)
            {
                continue;
            }
            float light = this.GetTileLight(decoration.Tile.X, decoration.Tile.Y);
            // Unlit tiles (light at or below 0.001) are skipped entirely, which hides models in
            // unexplored areas.
            if (light <= 0.001f || frustum.Contains(decoration.Bounds) == ContainmentType.Disjoint)
            {
                continue;
            }
            // Diffuse and emissive are scaled by tile light. The phase from seed 21 is the one
            // AddDecorationGlow uses, so a lamp and its glow animate in step.
            this.models.DrawModel(decoration.Kind, decoration.Transform, OrbitCamera.View, OrbitCamera.ShadowProjection, decoration.Scale * light, decoration.Offset * light, 1f, time, Hash(decoration.Tile.X, decoration.Tile.Y, 21) * MathHelper.TwoPi, decoration.Tint);
            this.VisibleDecorationCount++;
            if (decoration.EmitsGlow)
            {
                this.AddDecorationGlow(in decoration, light);
            }
        }
    }

    private void DrawBuildings(GraphicsDevice device, BoundingFrustum frustum, int left, int top, int right, int bottom, float time)
    {
        this.VisibleBillboardCount = 0;
        Dictionary<Point, Building>? buildings = GameSession.GetInstance()?.BuildingsByCell;
        if (buildings == null || buildings.Count == 0)
        {
            return;
        }
        device.SamplerStates[0] = SamplerState.PointClamp;
        float tileSize = this.map.GetTileSize();
        foreach (Building building in buildings.Values)
        {
            // Null buildings and buildings without health are not drawn.
            if (building == null || !building.HasHealth())
            {
                continue;
            }
            Point tile = building.TilePoint();
            if (tile.X < left || tile.X > right || tile.Y < top || tile.Y > bottom)
            {
                continue;
            }
            float light = this.GetTileLight(tile.X, tile.Y);
            if (light <= 0.001f)
            {
                continue;
            }
            var (modelName, width) = TileLookup.ResolveTileInfo(building);
            if (modelName == null || !this.models.HasModel(modelName))
            {
                continue;
            }
            float x = (tile.X + 0.5f) * tileSize;
            float z = (tile.Y + 0.5f) * tileSize;
            float groundHeight = this.GetTileHeight(tile.X, tile.Y);
            // A building rises out of the ground as it charges, with an ease-out curve. Progress
            // 0.5 gives eased 0.75, so it sits a quarter of its scale below the surface; fully
            // charged it sits on the surface.
            float progress = (building.IsFullyCharged() ? 1f : building.GetChargeRatio());
            float eased = 1f - (1f - progress) * (1f - progress);
            float sink = (1f - eased) * this.models.GetScaleForWidth(modelName, width);
            float stretch = 1f + 0.12f * building.GetShakeWave();
            Matrix world = this.models.GetScaledWorldMatrix(modelName, x, z, groundHeight - sink, width, 0f, stretch);
            // Culling uses the sphere at ground height, not the sunk position.
            if (frustum.Contains(this.models.GetBoundingSphereForWidth(modelName, x, z, groundHeight, width)) == ContainmentType.Disjoint)
            {
                continue;
            }
            Vector3 diffuse = building.ComputeTint().ToVector3() * light;
            float flash = building.GetShakeRatio();
            // While shaking, the building adds its element colour as emissive, up to 45% scaled by
            // light.
            Vector3 emissive = ((flash > 0f) ? (building.GetElementColor().ToVector3() * (0.45f * flash * light)) : Vector3.Zero);
            float phase = Hash(tile.X, tile.Y, 33) * MathHelper.TwoPi;
            // Must be set before DrawModel, because the AddModelGlow callback reads it while the
            // model draws.
            this.currentLight = light;
            this.models.DrawModel(modelName, world, OrbitCamera.View, OrbitCamera.ShadowProjection, diffuse, emissive, time, phase, new Handler(this.AddModelGlow), 1f, default(Sample), default(Vector3));
            this.VisibleBillboardCount++;
            // Only the building returned by ParticleField.Target gets the extra orange blobs, and
            // only with room for 200 more vertices.
            if (ParticleField.Target() != building || this.glowVertices.Count + 200 >= MaxGlowVertices)
            {
                continue;
            }
            // Peak is the sunk base plus the stretched model scale; the two blobs sit just below
            // it.
            float peak = groundHeight - sink + this.models.GetScaleForWidth(modelName, width) * stretch;
            BlobMeshBuilder.AddBlob(this.glowVertices, this.glowIndices, new Vector3(x, peak - 10f, z), 150f, 55f, new Vector3(1f, 0.55f, 0.15f) * light, time, phase);
            BlobMeshBuilder.AddBlob(this.glowVertices, this.glowIndices, new Vector3(x + 40f, peak - 20f, z + 30f), 90f, 30f, new Vector3(1f, 0.4f, 0.1f) * light, time, phase + 2f);
        }
    }

    private Vector3 GetLampGlowColor()
    {
        var (texture, tint) = this.map.GetBackdrop();
        ArtCatalog art = GameSession.GetInstance().textures;
        // Blue when the backdrop is the shadow texture, orange otherwise, in both cases multiplied
        // by the backdrop tint.
        return ((texture != null && texture == art.ShadowTexture) ? new Vector3(0.45f, 0.65f, 1f) : new Vector3(1f, 0.55f, 0.15f)) * tint.ToVector3();
    }

    private void AddDecorationGlow(in Decoration decoration, float light)
    {
        // Needs headroom of 100 vertices; otherwise the blob is dropped for this frame.
        if (this.glowVertices.Count + 100 > MaxGlowVertices)
        {
            return;
        }
        float phase = Hash(decoration.Tile.X, decoration.Tile.Y, 21) * MathHelper.TwoPi;
        // A lamp with glow size 110 gets a blob 165 tall and 46.2 wide, dimmed by tile light.
        BlobMeshBuilder.AddBlob(this.glowVertices, this.glowIndices, decoration.GlowCenter, decoration.GlowSize * 1.5f, decoration.GlowSize * 0.42f, this.GetLampGlowColor() * light, this.currentTime, phase);
    }

    /// <summary>
    /// Glow blob requested by a model while it is drawn. The phase comes from the position, so
    /// neighbouring glows do not pulse in step.
    /// </summary>
    private void AddModelGlow(Vector3 position, float radius, Vector3 color)
    {
        if (this.glowVertices.Count + 100 > MaxGlowVertices)
        {
            return;
        }
        // Phase comes from world position; the remainder keeps its sign for negative coordinates,
        // which does not matter for a periodic phase.
        float phase = (position.X * 0.013f + position.Z * 0.007f) % MathHelper.TwoPi;
        // Small lights keep a minimum blob: radius 8 gives height 48 and width 12, radius 20 gives
        // 90 and 28.
        float height = Math.Max(48f, radius * 4.5f);
        BlobMeshBuilder.AddBlob(this.glowVertices, this.glowIndices, position, height, Math.Max(12f, radius * 1.4f), color * this.currentLight, this.currentTime, phase);
    }

    /// <summary>Draws the staged glow blobs additively, depth-tested against the terrain and models.</summary>
    private void DrawGlow(GraphicsDevice device, TileMap level, float time)
    {
        if (this.glowVertices.Count == 0)
        {
            return;
        }
        // Additive blending with read-only depth: glows are hidden behind nearer geometry but
        // never occlude each other or later drawing.
        device.BlendState = BlendState.Additive;
        device.DepthStencilState = DepthStencilState.DepthRead;
        device.RasterizerState = RasterizerState.CullNone;
        this.glowEffect.View = OrbitCamera.View;
        this.glowEffect.Projection = OrbitCamera.ShadowProjection;
        this.glowEffect.World = Matrix.Identity;
        // Lists are copied to arrays each frame for the user-primitive draw; the states set here
        // stay until Draw restores its own.
        VertexPositionColor[] vertices = this.glowVertices.ToArray();
        short[] indices = this.glowIndices.ToArray();
        foreach (EffectPass pass in this.glowEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertices.Length, indices, 0, indices.Length / 3);
        }
    }
}
