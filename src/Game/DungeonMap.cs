/*
 * Holds a dungeon's tile grid, its per-cell blocker bytes and a set of mode flags (discovered,
 * focused, preview, underground, revealed), and answers collision, walkability and texture
 * questions from them. Load or LoadWithBlockers must run first: they set Tiles, width, height and
 * Blockers, and the query methods index all of these. Solid cells come from Tiles, and other cells
 * are blocked by the content collections or by Blockers. Apply stamps reserved cells into the grid
 * and switches the map into its underground, revealed state. The texture getters pick art by
 * Biome, but in preview mode they first use textures cached from the active profile override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boss;
using EvvaBex;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using EvvaBex.MapEditor;

namespace Game;

public partial class DungeonMap
{
	/// <summary>
	/// Gates IsHighlighted, which reports the highlighted flag only while this is true.
	/// </summary>
	public bool IsGenerated;

	private Atlas tileAtlas;

	private MapData currentMap;

	private FogRenderer fogLayer;

	/// <summary>
	/// Indexed [x, y], with the first dimension as the x extent. A nonzero cell counts as solid in
	/// IsBlockedAt and IsOpen, and Apply writes 1 into the cells it reserves.
	/// </summary>
	public int[,] Tiles;

	/// <summary>
	/// Per-cell indices that are read through GetValue and turned into textures by the atlas in
	/// GetTexture.
	/// </summary>
	public int[,] Values;

	public int Counter;

	public const int Spacing = 4;

	/// <summary>
	/// Reallocated by Load with the same shape as Tiles. IsBlockedAt and IsOpen treat any nonzero
	/// byte as blocking, whichever flag bits are set.
	/// </summary>
	public byte[,] Blockers;

	public const byte FlagSolid = 1;

	public const byte FlagOpaque = 2;

	public const byte FlagWater = 4;

	public const byte FlagHazard = 8;

	/// <summary>
	/// The union of the four flag bits above: 1 | 2 | 4 | 8 = 15.
	/// </summary>
	public const byte FlagAll = 15;

	public const int LayerBase = 0;

	public const int LayerDecor = 1;

	public const int LayerOverlay = 2;

	private const int DefaultRadius = 11;

	private static bool showGrid;

	private Func<int, int, bool> walkPredicate;

	private bool visible;

	private bool discovered;

	private Microsoft.Xna.Framework.Vector2? centerOverride = null;

	private bool focused;

	private Point cursor;

	private bool preview;

	private bool dragging;

	private Microsoft.Xna.Framework.Vector2 origin;

	private float zoom;

	private Microsoft.Xna.Framework.Rectangle bounds;

	private Microsoft.Xna.Framework.Vector2 offset;

	private Microsoft.Xna.Framework.Vector2 anchor;

	private Microsoft.Xna.Framework.Point focus;

	private Microsoft.Xna.Framework.Vector2 target;

	private Microsoft.Xna.Framework.Vector2 velocity;

	public RoguelikeBiome Biome;

	private bool underground;

	private bool revealed;

	private bool IsRoguelike;

	private Microsoft.Xna.Framework.Graphics.Texture2D cachedBackground;

	private Microsoft.Xna.Framework.Graphics.Texture2D cachedFloor;

	private Microsoft.Xna.Framework.Graphics.Texture2D cachedWall;

	private Microsoft.Xna.Framework.Vector2 offset2;

	private Microsoft.Xna.Framework.Point anchor2;

	private Microsoft.Xna.Framework.Point origin2;

	private Microsoft.Xna.Framework.Point cursor2;

	private Microsoft.Xna.Framework.Point target2;

	private Microsoft.Xna.Framework.Point start;

	private Microsoft.Xna.Framework.Point end;

	private Microsoft.Xna.Framework.Rectangle bounds2;

	private Microsoft.Xna.Framework.Rectangle clipBounds;

	private bool dirty;

	private Microsoft.Xna.Framework.Rectangle screenBounds;

	private Microsoft.Xna.Framework.Rectangle safeArea;

	private Microsoft.Xna.Framework.Rectangle minimap;

	private Microsoft.Xna.Framework.Rectangle roomBounds;

	private Microsoft.Xna.Framework.Rectangle focus2;

	private Microsoft.Xna.Framework.Point startTile;

	private Microsoft.Xna.Framework.Point center;

	private Microsoft.Xna.Framework.Point corner;

	private Microsoft.Xna.Framework.Point exitTile;

	public Tile[,] Tiles2;

	private Func<int, int, bool> lightPredicate;

	/// <summary>
	/// Read by GetScale, which returns 1 when this array is null or the cell is outside width by
	/// height.
	/// </summary>
	private float[,] lightLevels;

	private const byte ShadeNone = 0;

	private const byte ShadeLight = 1;

	private const byte ShadeMid = 2;

	private const byte ShadeDark = 3;

	private const byte ShadeFull = 4;

	private const float LightFalloff = 0.55f;

	public const int MinRoomSize = 2;

	public const int MaxRoomCount = 4;

	private int drawIndex = 0;

	public const int ShadowWidth = 5;

	private const bool UseFog = false;

	private const int FogDistance = 8;

	private const int ChunkWidth = 44;

	private const int ChunkHeight = 74;

	private const int ChunkDepth = 45;

	private const int MapBorder = 81;

	private const float PlayerHeight = 34f;

	private const int WallThickness = 12;

	private const int DoorWidth = 6;

	internal const float DrawScale = 20f;

	private bool highlighted;

	private const int MaxTiles = 44;

	private const int OffsetX = 23;

	private const int OffsetY = 29;

	private const int ShadowLength = 13;

	private bool[,] frontier;

	private bool[,] lit;

	private const float Ambience = 0.21f;

	private float[,] intensity;

	private Microsoft.Xna.Framework.Graphics.Texture2D fogTexture;

	private HashSet<Microsoft.Xna.Framework.Point> decorationTiles;

	private bool isFlipped = false;

	public const int ModeNormal = 0;

	public const int ModeEdit = 1;

	public const int ModePlay = 2;

	private byte[,] layers;

	private Microsoft.Xna.Framework.Graphics.Texture2D decorTexture;

	private Microsoft.Xna.Framework.Graphics.Texture2D doorTexture;

	private Microsoft.Xna.Framework.Graphics.Texture2D cornerTexture;

	private bool isSealed = false;

	public const int DefaultWidth = 80;

	private const int DefaultHeight = 79;

	private const int ItemSpacing = 10;

	private const int MaxDepth = 7;

	internal const Level DefaultMarker = Level.Eight;

	/// <summary>
	/// Returns the first dimension of Tiles, which IsBlockedAt, IsOpen and Apply compare against x.
	/// Columns returns the second dimension, which they compare against y.
	/// </summary>
	public int Rows()
	{
		return Tiles.GetLength(0);
	}

	public int Columns()
	{
		return Tiles.GetLength(1);
	}

	public int TileSize()
	{
		return tileSize;
	}

	public bool HasRegion()
	{
		return fogLayer != null;
	}

	/// <summary>
	/// Returns 0 rather than throwing when Values is null or the cell is out of range. GetTexture
	/// therefore falls back to atlas index 0 for such cells.
	/// </summary>
	public int GetValue(int x, int y)
	{
		if (Values == null || x < 0 || y < 0 || x >= Values.GetLength(0) || y >= Values.GetLength(1))
		{
			return 0;
		}
		return Values[x, y];
	}

	/// <summary>
	/// Converts world coordinates to a tile by dividing by the tile size and truncating toward
	/// zero. With a tile size of 16, worldX 40 gives tile 2, and worldX -5 gives -0.3125, which
	/// truncates to tile 0, not -1. The checks run in a fixed order. Out-of-grid always blocks,
	/// focused mode then lets everything pass, and only after that do tiles, content and blockers
	/// apply.
	/// </summary>
	public bool IsBlockedAt(float worldX, float worldY)
	{
		int tileX = (int)(worldX / (float)tileSize);
		int tileY = (int)(worldY / (float)tileSize);
		if (tileX < 0 || tileY < 0 || tileX >= Rows() || tileY >= Columns())
		{
			return true;
		}
		if (IsFocused())
		{
			return false;
		}
		// A solid tile blocks unless three things hold together: preview mode, an active profile
		// override, and the cell being reserved. Reserved cells therefore become passable only
		// while previewing with an override.
		if (Tiles[tileX, tileY] != 0 && (!IsPreview() || !ProfileStore.IsOverrideActive() || !ReservedCells.Contains(new Point(tileX, tileY))))
		{
			return true;
		}
		if (HasContent(new Point(tileX, tileY)))
		{
			return true;
		}
		if (Blockers != null && Blockers[tileX, tileY] != 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stricter than IsBlockedAt. Out-of-grid cells count as not open, and neither focused mode nor
	/// the preview exemption applies, so any nonzero tile, content or blocker closes the cell.
	/// </summary>
	public bool IsOpen(int x, int y)
	{
		if (x < 0 || y < 0 || x >= Rows() || y >= Columns())
		{
			return false;
		}
		if (Tiles[x, y] != 0)
		{
			return false;
		}
		if (HasContent(new Point(x, y)))
		{
			return false;
		}
		if (Blockers != null && Blockers[x, y] != 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// A null grid is replaced by a 1x1 grid of zeros, so width and height are never zero
	/// afterwards. Blockers is always reset to a zeroed array, which drops any previous blockers.
	/// AssignBiomes runs last, once the dimensions are known.
	/// </summary>
	public void Load(int[,] grid)
	{
		Tiles = grid ?? new int[1, 1];
		width = Tiles.GetLength(0);
		height = Tiles.GetLength(1);
		Blockers = new byte[width, height];
		AssignBiomes();
	}

	/// <summary>
	/// The supplied blockers are kept only if their dimensions match the loaded grid exactly. A
	/// null or mismatched array leaves the all-zero array that Load created.
	/// </summary>
	public void LoadWithBlockers(int[,] grid, byte[,] blockers)
	{
		Load(grid);
		if (blockers != null && blockers.GetLength(0) == width && blockers.GetLength(1) == height)
		{
			Blockers = blockers;
		}
	}

	public IReadOnlyCollection<Point> Occupied()
	{
		return occupied;
	}

	public IReadOnlyCollection<Point> PlacedTiles()
	{
		return ReservedCells;
	}

	/// <summary>
	/// A cell has content if any of four collections holds it: overlay textures, occupied cells,
	/// actor entries or content tiles.
	/// </summary>
	public bool HasContent(Point tile)
	{
		return OverlayTextures.ContainsKey(tile) || occupied.Contains(tile) || actorInfo.ContainsKey(tile) || contentTiles.Contains(tile);
	}

	internal IReadOnlyList<(Point tile, int tier, float age)> Spawns
	{
		get
		{
			return particleSlots;
		}
	}

	internal IReadOnlyDictionary<Point, Texture2D> Decals()
	{
		return OverlayTextures;
	}

	internal IReadOnlyDictionary<Point, (Texture2D sheet, float scale, bool tile, Color tint)> Actors
	{
		get
		{
			return actorInfo;
		}
	}

	internal IReadOnlyDictionary<Point, Texture2D> Props()
	{
		return Textures;
	}

	internal IReadOnlyDictionary<Point, Texture2D> Overlays()
	{
		return featureSprites;
	}

	internal IReadOnlyList<Point> Hazards()
	{
		return clutterPoints;
	}

	internal IReadOnlyList<Point> Paths()
	{
		return ambientCells;
	}

	internal IReadOnlyList<EvvaBex.MapEditor.MapDecoration> Decorations()
	{
		return decorations;
	}

	internal static int ViewRadius()
	{
		return 11;
	}

	/// <summary>
	/// True if any one of discovered, focused, preview, ready or underground is set. The map is
	/// inactive only when all five are false.
	/// </summary>
	internal bool IsActive()
	{
		if (!IsDiscovered() && !IsFocused() && !IsPreview() && !IsReady())
		{
			return IsUnderground();
		}
		return true;
	}

	internal bool IsEditing()
	{
		return IsFocused();
	}

	internal bool IsPlacedAt(int x, int y)
	{
		if (IsActive())
		{
			return ReservedCells.Contains(new Microsoft.Xna.Framework.Point(x, y));
		}
		return false;
	}

	/// <summary>
	/// Reports reserved cells only while previewing with an active override. These are exactly the
	/// cells that IsBlockedAt lets pass despite a solid tile.
	/// </summary>
	internal bool IsRestrictedAt(int x, int y)
	{
		if (IsPreview() && ProfileStore.IsOverrideActive())
		{
			return ReservedCells.Contains(new Microsoft.Xna.Framework.Point(x, y));
		}
		return false;
	}

	/// <summary>
	/// Out-of-grid cells are walkable only in focused or preview mode. Inside the grid, reserved
	/// cells are always walkable. Any other cell is walkable only in preview, and only if
	/// WalkableOverrides returns a non-empty set that contains it; a null or empty set gives false.
	/// </summary>
	internal bool IsWalkable(int x, int y)
	{
		if (x < 0 || y < 0 || x >= width || y >= height)
		{
			return IsFocused() || IsPreview();
		}
		Microsoft.Xna.Framework.Point cell = new Microsoft.Xna.Framework.Point(x, y);
		if (ReservedCells.Contains(cell))
		{
			return true;
		}
		if (!IsPreview())
		{
			return false;
		}
		global::System.Collections.Generic.HashSet<Microsoft.Xna.Framework.Point> extraCells = WalkableOverrides.GetCells();
		if (extraCells != null && extraCells.Count > 0)
		{
			return extraCells.Contains(cell);
		}
		return false;
	}

	/// <summary>
	/// The delegate is created on the first call and cached, so every caller receives the same
	/// instance instead of a new allocation each time.
	/// </summary>
	internal Func<int, int, bool> WalkPredicate()
	{
		return walkPredicate ?? (walkPredicate = IsWalkable);
	}

	internal bool IsHighlighted()
	{
		if (IsGenerated)
		{
			return highlighted;
		}
		return false;
	}

	/// <summary>
	/// Returns false straight away when there are no ambient cells, and otherwise does a membership
	/// test on them.
	/// </summary>
	internal bool IsPathAt(int x, int y)
	{
		if (ambientCells.Count > 0)
		{
			return ambientCells.Contains(new Microsoft.Xna.Framework.Point(x, y));
		}
		return false;
	}

	internal float GetScale(int x, int y)
	{
		if (lightLevels == null || x < 0 || y < 0 || x >= width || y >= height)
		{
			return 1f;
		}
		return lightLevels[x, y];
	}

	/// <summary>
	/// Until the map is discovered or underground, the texture comes from the cell's value index.
	/// After that, the sand floor is used for every cell, and the value texture is the fallback
	/// only when the atlas has no sand floor.
	/// </summary>
	internal Texture2D GetTexture(int x, int y)
	{
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (!IsDiscovered() && !IsUnderground())
		{
			return atlas.GetTexture(GetValue(x, y));
		}
		return atlas.GetSandFloor() ?? atlas.GetTexture(GetValue(x, y));
	}

	internal Texture2D GetBackdrop()
	{
		return tileAtlas.GetBackdrop();
	}

	/// <summary>
	/// Without the special state, this returns the stone wall, or the default wall if the atlas has
	/// none. With the special state it uses GetWallTexture, which can return the override or a
	/// biome wall.
	/// </summary>
	internal Texture2D GetGroundTexture()
	{
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (!HasSpecialState())
		{
			return atlas.GetStoneWall() ?? atlas.GetDefaultWall();
		}
		return GetWallTexture();
	}

	/// <summary>
	/// In the special state, the inner and glow colours are the first two entries of GetPalette.
	/// Otherwise the fixed pair (120,45,25) and (255,180,90) is returned.
	/// </summary>
	internal (Color inner, Color glow) GetTintPair()
	{
		if (HasSpecialState())
		{
			var (inner, glow, _, _) = GetPalette();
			return (inner: inner, glow: glow);
		}
		return (inner: new Microsoft.Xna.Framework.Color(120, 45, 25), glow: new Microsoft.Xna.Framework.Color(255, 180, 90));
	}

	/// <summary>
	/// Starts from the plain pool texture tinted white. Ready and not flipped uses the glow pool.
	/// Failing that, an override with the Ice biome uses the glow pool, and Desert uses it with the
	/// tint (255,130,240). Any other case keeps the plain pool and white, and every glow lookup
	/// falls back to the plain texture if it is missing.
	/// </summary>
	internal (Texture2D tex, Color col) GetTileTexture()
	{
		Atlas atlas = MainGame.Instance().pixelTexture2;
		Microsoft.Xna.Framework.Graphics.Texture2D texture = atlas.GetPoolTexture();
		Microsoft.Xna.Framework.Color color = Microsoft.Xna.Framework.Color.White;
		if (IsReady() && !IsFlipped())
		{
			texture = atlas.GetGlowPoolTexture() ?? texture;
		}
		else if (HasOverride())
		{
			switch (Biome)
			{
			case RoguelikeBiome.Ice:
				texture = atlas.GetGlowPoolTexture() ?? texture;
				break;
			case RoguelikeBiome.Desert:
				texture = atlas.GetGlowPoolTexture() ?? texture;
				color = new Microsoft.Xna.Framework.Color(255, 130, 240);
				break;
			}
		}
		return (tex: texture, col: color);
	}

	public bool IsVisible()
	{
		return visible;
	}

	public void SetVisible(bool value)
	{
		visible = value;
	}

	public bool IsDiscovered()
	{
		return discovered;
	}

	private void SetDiscovered(bool value)
	{
		discovered = value;
	}

	public bool IsFocused()
	{
		return focused;
	}

	private void SetFocused(bool value)
	{
		focused = value;
	}

	public HashSet<Microsoft.Xna.Framework.Point> Selected()
	{
		return dirtyCells;
	}

	public HashSet<Microsoft.Xna.Framework.Point> MapRegion()
	{
		return markedTiles;
	}

	public Microsoft.Xna.Framework.Point Cursor()
	{
		return cursor;
	}

	private void SetCursor(Microsoft.Xna.Framework.Point value)
	{
		cursor = value;
	}

	public bool IsPreview()
	{
		return preview;
	}

	private void SetPreview(bool value)
	{
		preview = value;
	}

	public bool IsDragging()
	{
		return dragging;
	}

	private void SetDragging(bool value)
	{
		dragging = value;
	}

	public Microsoft.Xna.Framework.Vector2 Origin2()
	{
		return origin;
	}

	private void SetOrigin(Microsoft.Xna.Framework.Vector2 value)
	{
		origin = value;
	}

	public float Zoom()
	{
		return zoom;
	}

	private void SetZoom(float value)
	{
		zoom = value;
	}

	public Microsoft.Xna.Framework.Rectangle Bounds3()
	{
		return bounds;
	}

	private void SetBounds(Microsoft.Xna.Framework.Rectangle value)
	{
		bounds = value;
	}

	public Microsoft.Xna.Framework.Vector2 Offset()
	{
		return offset;
	}

	private void SetOffset(Microsoft.Xna.Framework.Vector2 value)
	{
		offset = value;
	}

	public Microsoft.Xna.Framework.Vector2 Anchor2()
	{
		return anchor;
	}

	private void SetAnchor(Microsoft.Xna.Framework.Vector2 value)
	{
		anchor = value;
	}

	public Microsoft.Xna.Framework.Point Focus()
	{
		return focus;
	}

	private void SetFocus(Microsoft.Xna.Framework.Point value)
	{
		focus = value;
	}

	public Microsoft.Xna.Framework.Vector2 Target2()
	{
		return target;
	}

	private void SetTarget(Microsoft.Xna.Framework.Vector2 value)
	{
		target = value;
	}

	public IReadOnlyList<Microsoft.Xna.Framework.Point> Route()
	{
		return ClearedCells;
	}

	public Microsoft.Xna.Framework.Vector2 Velocity()
	{
		return velocity;
	}

	private void SetVelocity(Microsoft.Xna.Framework.Vector2 value)
	{
		velocity = value;
	}

	public bool IsUnderground()
	{
		return underground;
	}

	private void SetUnderground(bool value)
	{
		underground = value;
	}

	/// <summary>
	/// Preview mode always counts as having an override. Outside preview, the IsRoguelike field
	/// decides.
	/// </summary>
	public bool HasOverride()
	{
		if (!IsPreview())
		{
			return IsRoguelike;
		}
		return true;
	}

	public bool IsRevealed()
	{
		return revealed;
	}

	private void SetRevealed(bool value)
	{
		revealed = value;
	}

	/// <summary>
	/// True when HasOverride is true (so always in preview mode) or when the map has been revealed.
	/// </summary>
	public bool HasSpecialState()
	{
		if (!HasOverride())
		{
			return IsRevealed();
		}
		return true;
	}

	/// <summary>
	/// Points outside the grid are skipped without error. Each point inside becomes a solid tile
	/// (value 1) and is added to the reserved cells. The state only changes when at least one point
	/// was in range: underground and revealed are then set and Biome is replaced. An empty or fully
	/// out-of-range sequence leaves the state and Biome as they were.
	/// </summary>
	public void Apply(global::System.Collections.Generic.IEnumerable<Microsoft.Xna.Framework.Point> points, RoguelikeBiome biome)
	{
		if (points == null)
		{
			return;
		}
		int count = 0;
		foreach (Microsoft.Xna.Framework.Point point in points)
		{
			if (point.X >= 0 && point.Y >= 0 && point.X < Rows() && point.Y < Columns())
			{
				Tiles[point.X, point.Y] = 1;
				ReservedCells.Add(point);
				count++;
			}
		}
		if (count != 0)
		{
			SetUnderground(true);
			SetRevealed(true);
			Biome = biome;
		}
	}

	/// <summary>
	/// The cache is keyed only by the override's Level. No override maps to (Level)(-1), so
	/// removing the override clears the three textures once. While the level stays the same, the
	/// early return skips reloading, even when this is called every frame by the texture getters. A
	/// missing wall texture path caches null, which makes GetWallTexture fall through to the biome
	/// walls.
	/// </summary>
	private void RefreshOverlayCache()
	{
		ItemDefinition definition = ProfileStore.GetOverride();
		Level level = definition?.Level ?? (Level)(-1);
		if (level == cachedKind)
		{
			return;
		}
		cachedKind = level;
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (definition == null)
		{
			cachedBackground = null;
			cachedFloor = null;
			cachedWall = null;
		}
		else
		{
			cachedBackground = atlas.LoadTexture(definition.BackgroundTexture);
			cachedFloor = atlas.LoadTexture(definition.FloorTexture);
			cachedWall = ((definition.WallTexture != null) ? atlas.LoadTexture(definition.WallTexture) : null);
		}
	}

	/// <summary>
	/// In preview, a cached override background wins. Otherwise the choice follows Biome, and each
	/// biome texture falls back to the default background. For other biomes, the dungeon background
	/// is used only in preview.
	/// </summary>
	public Microsoft.Xna.Framework.Graphics.Texture2D GetBackground()
	{
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (IsPreview())
		{
			RefreshOverlayCache();
			if (cachedBackground != null)
			{
				return cachedBackground;
			}
		}
		return Biome switch
		{
			RoguelikeBiome.Ice => atlas.GetIceBackground() ?? atlas.GetDefaultBackground(), 
			RoguelikeBiome.Desert => atlas.GetDesertBackground() ?? atlas.GetDefaultBackground(), 
			_ => (!IsPreview()) ? atlas.GetDefaultBackground() : (atlas.GetDungeonBackground() ?? atlas.GetDefaultBackground()), 
		};
	}

	/// <summary>
	/// The flipped check comes first, so a flipped map returns the border texture even when a
	/// preview override floor is cached. The Desert biome returns the sand floor directly, and the
	/// other branches fall back to it.
	/// </summary>
	public Microsoft.Xna.Framework.Graphics.Texture2D GetFloorTexture()
	{
		if (IsFlipped())
		{
			return GetBorderTexture();
		}
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (IsPreview())
		{
			RefreshOverlayCache();
			if (cachedFloor != null)
			{
				return cachedFloor;
			}
		}
		return Biome switch
		{
			RoguelikeBiome.Ice => atlas.GetIceFloor() ?? atlas.GetSandFloor(), 
			RoguelikeBiome.Desert => atlas.GetSandFloor(), 
			RoguelikeBiome.Water => atlas.GetWaterFloor() ?? atlas.GetSandFloor(), 
			_ => (!IsPreview()) ? (atlas.GetGrassFloor() ?? atlas.GetSandFloor()) : (atlas.GetDungeonFloor() ?? atlas.GetGrassFloor() ?? atlas.GetSandFloor()), 
		};
	}

	public Microsoft.Xna.Framework.Color GetAmbientColor()
	{
		return Biome switch
		{
			RoguelikeBiome.Ice => new Microsoft.Xna.Framework.Color(255, 210, 120), 
			RoguelikeBiome.Desert => new Microsoft.Xna.Framework.Color(110, 255, 180), 
			_ => new Microsoft.Xna.Framework.Color(90, 230, 255), 
		};
	}

	/// <summary>
	/// Runs only in debug mode, in preview, with a loaded grid. Lights are placed on open cells
	/// where x + y is even, which gives a checkerboard such as (0,0), (1,1) and (2,0). Each light
	/// sits at the cell centre with radius 620.
	/// </summary>
	internal void DrawAmbient(LightLayer lights, float time)
	{
		if (!DebugMode || !IsPreview() || Tiles == null)
		{
			return;
		}
		Microsoft.Xna.Framework.Color color = GetAmbientColor();
		int size = TileSize();
		for (int x = 0; x < width; x++)
		{
			for (int y = 0; y < height; y++)
			{
				if (Tiles[x, y] == 0 && (x + y & 1) == 0)
				{
					// Strength is 0.1 ± 0.03, so it varies between 0.07 and 0.13. The phase term
					// x*7 + y*13 offsets each cell; for example, (1,1) gives a phase of 20*0.7 =
					// 14, so neighbouring lights do not pulse together.
					float strength = 0.1f + 0.03f * global::System.MathF.Sin(time * 0.8f + (float)(x * 7 + y * 13) * 0.7f);
					lights.AddLight(new Microsoft.Xna.Framework.Vector2((float)(x * size) + (float)size / 2f, (float)(y * size) + (float)size / 2f), 620f, color, strength);
				}
			}
		}
	}

	internal void DrawEffects(SpriteBatch spriteBatch, ViewCamera camera)
	{
		// The effect is also skipped when shaders are disabled on Camera, or when the effect or
		// the sheet is null.
		if (DebugMode && IsPreview() && Tiles != null && Camera.ShadersEnabled)
		{
			Effect effect = MainGame.Instance().pixelTexture2.TileGlowEffect;
			Microsoft.Xna.Framework.Graphics.Texture2D sheet = GetBackground() ?? MainGame.Instance().pixelTexture2.GetTexture(GetValue(0, 0), 0, 0);
			if (effect != null && sheet != null)
			{
				Microsoft.Xna.Framework.Graphics.Viewport viewport = MainGame.Instance().GraphicsDevice.Viewport;
				// Every parameter is set through a null-conditional call, so a shader that lacks a
				// parameter simply ignores it instead of throwing.
				effect.Parameters["Time"]?.SetValue((float)MainGame.Instance().Elapsed().TotalSeconds);
				effect.Parameters["Origin"]?.SetValue(new Microsoft.Xna.Framework.Vector2(212f, 120f));
				effect.Parameters["Tint"]?.SetValue(GetAmbientColor().ToVector4());
				effect.Parameters["BgGlobal"]?.SetValue(0.75f);
				effect.Parameters["ArtScale"]?.SetValue(2f);
				effect.Parameters["TileUvOrigin"]?.SetValue(Origin2() / (float)TileSize());
				effect.Parameters["TileUvSize"]?.SetValue(Zoom() / (float)TileSize());
				effect.Parameters["TileSheet"]?.SetValue(sheet);
				// The matrices are multiplied left to right: the camera transform, then a 0.25
				// scale, then an orthographic projection that maps viewport pixels to clip space
				// with y = 0 at the top.
				effect.Parameters["MatrixTransform"]?.SetValue(camera.GetTransform() * Microsoft.Xna.Framework.Matrix.CreateScale(0.25f) * Microsoft.Xna.Framework.Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f));
				EffectParameter atlasOffset = effect.Parameters["TileAtlasOffset"];
				EffectParameter atlasSize = effect.Parameters["TileAtlasSize"];
				// Immediate sort mode draws each quad as soon as it is submitted. This lets the
				// per-tile atlas offset and size, set just before each DrawTileQuad, take effect
				// for that tile alone.
				spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, effect);
				for (int x = 0; x < width; x++)
				{
					for (int y = 0; y < height; y++)
					{
						if (Tiles[x, y] == 0)
						{
							Camera.GetAtlasRegion(sheet, x, y, out var uvOffset, out var uvSize);
							atlasOffset?.SetValue(uvOffset);
							atlasSize?.SetValue(uvSize);
							Camera.DrawTileQuad(spriteBatch, sheet, x, y, Microsoft.Xna.Framework.Color.White);
						}
					}
				}
				spriteBatch.End();
			}
		}
	}

	/// <summary>
	/// In preview, a cached override wall wins. Otherwise the base is the stone wall, or the
	/// default wall if there is none. Water tries the water wall, then the ice wall, then the base,
	/// and biomes without their own branch use the base directly.
	/// </summary>
	public Microsoft.Xna.Framework.Graphics.Texture2D GetWallTexture()
	{
		Atlas atlas = MainGame.Instance().pixelTexture2;
		if (IsPreview())
		{
			RefreshOverlayCache();
			if (cachedWall != null)
			{
				return cachedWall;
			}
		}
		Microsoft.Xna.Framework.Graphics.Texture2D texture2D = atlas.GetStoneWall() ?? atlas.GetDefaultWall();
		return Biome switch
		{
			RoguelikeBiome.Ice => atlas.GetIceWall() ?? texture2D, 
			RoguelikeBiome.Desert => atlas.GetDesertWall() ?? texture2D, 
			RoguelikeBiome.Water => atlas.GetWaterWall() ?? atlas.GetIceWall() ?? texture2D, 
			_ => texture2D, 
		};
	}
}
