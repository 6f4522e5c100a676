/*
 * Builds and draws the isometric tile map's depth-sorted draw queue, its bobbing decorations and
 * its biome colours, and exposes the map's tile, cell and rectangle fields through accessors.
 * BuildDrawQueue gathers floor textures, highlights, blocked tiles, animated props and markers
 * into drawItems, ordered by each tile's X+Y diagonal. A caller then reads GetNextDrawDepth and
 * calls DrawNextItem to pull items one at a time, and DrawItem picks size, lift, tint and
 * animation frame by layer. DrawDecorations is a separate pass that draws only on tiles that are
 * off the map or not floor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using EvvaBex;
using EvvaBex.MapEditor;
using App.Rendering;
using Effects2;

namespace Core
{
    public partial class TileMap
    {
		/// <summary>
		/// In edit mode, a current biome with a ShadowColor takes precedence; otherwise the colour
		/// comes from Biome, with any biome not listed getting the warm default.
		/// </summary>
		public Color GetBackdropColor()
		{
			if (IsEditing())
			{
				Modifiers modifiers = BiomeData.CurrentBiome;
				if (modifiers != null && modifiers.ShadowColor.HasValue)
				{
					return modifiers.ShadowColor.Value;
				}
			}
			return Biome switch
			{
				EvvaBex.RoguelikeBiome.Ice => new Color(210, 245, 255),
				EvvaBex.RoguelikeBiome.Desert => new Color(245, 215, 255),
				EvvaBex.RoguelikeBiome.Water => new Color(240, 252, 255),
				_ => new Color(255, 237, 173),
			};
		}

		/// <summary>
		/// Each accessor pair below has a public getter and a private setter, so only TileMap
		/// itself can change these values; the getter and the field it returns do not always share
		/// a name, so follow the field, not the method name.
		/// </summary>
		public Vector2 GetOffset2()
		{
			return this.drawOrigin;
		}

		private void SetOffset2(Vector2 value)
		{
			this.drawOrigin = value;
		}

		public Point GetBaseTile()
		{
			return this.baseTile;
		}

		private void SetBaseTile(Point value)
		{
			this.baseTile = value;
		}

		public Point GetLastTile()
		{
			return this.gridCell;
		}

		private void SetLastTile(Point value)
		{
			this.gridCell = value;
		}

		public Point GetMinTile()
		{
			return this.minTile;
		}

		private void SetMinTile(Point value)
		{
			this.minTile = value;
		}

		public Point GetMaxTile()
		{
			return this.lastCell;
		}

		private void SetMaxTile(Point value)
		{
			this.lastCell = value;
		}

		public Point GetAnchorTile()
		{
			return this.anchorTile;
		}

		private void SetAnchorTile(Point value)
		{
			this.anchorTile = value;
		}

		public Point GetFocusTile()
		{
			return this.endCell;
		}

		private void SetFocusTile(Point value)
		{
			this.endCell = value;
		}

		public List<LayoutMetrics> GetZones()
		{
			return this.zones;
		}

		public Rectangle GetVisibleArea()
		{
			return this.clipBounds;
		}

		private void SetVisibleArea(Rectangle value)
		{
			this.clipBounds = value;
		}

		public Rectangle GetCullArea()
		{
			return this.cullArea;
		}

		private void SetCullArea(Rectangle value)
		{
			this.cullArea = value;
		}

		public bool GetIsDirty()
		{
			return this.isDirty;
		}

		private void SetIsDirty(bool value)
		{
			this.isDirty = value;
		}

		public Rectangle GetViewBounds()
		{
			return this.bounds;
		}

		private void SetViewBounds2(Rectangle value)
		{
			this.bounds = value;
		}

		public Rectangle GetCameraBounds()
		{
			return this.cameraBounds;
		}

		private void SetCameraBounds(Rectangle value)
		{
			this.cameraBounds = value;
		}

		public Rectangle GetSafeArea()
		{
			return this.outerBounds;
		}

		private void SetSafeArea(Rectangle value)
		{
			this.outerBounds = value;
		}

		public Rectangle GetInnerBounds()
		{
			return this.innerBounds;
		}

		private void SetInnerBounds(Rectangle value)
		{
			this.innerBounds = value;
		}

		public Rectangle GetOuterBounds()
		{
			return this.cullBounds;
		}

		private void SetOuterBounds(Rectangle value)
		{
			this.cullBounds = value;
		}

		public Point GetSampleOrigin()
		{
			return this.minCell;
		}

		private void SetSampleOrigin(Point value)
		{
			this.minCell = value;
		}

		public Point GetSampleEnd()
		{
			return this.maxCell;
		}

		private void SetSampleEnd(Point value)
		{
			this.maxCell = value;
		}

		public Point GetStepSize()
		{
			return this.pivotCell;
		}

		private void SetStepSize(Point value)
		{
			this.pivotCell = value;
		}

		public Point GetGridOffset()
		{
			return this.dragCell;
		}

		private void SetGridOffset(Point value)
		{
			this.dragCell = value;
		}


		/// <summary>
		/// The map spans width by height cells; DrawDecorations uses these two values to decide
		/// whether a tile can be looked up in Cells.
		/// </summary>
		private int width = 60;

		private int height = 60;

		private int tileSize = 300;

		public Dictionary<Point, Rectangle> TileBounds = new Dictionary<Point, Rectangle>();

		public Dictionary<Point, Rectangle> DecorBounds = new Dictionary<Point, Rectangle>();

		public readonly List<Point> Connectors = new List<Point>();

		public Dictionary<Point, bool> EdgeTiles = new Dictionary<Point, bool>();

		private Dictionary<Point, Texture2D> decorations = new Dictionary<Point, Texture2D>();

		private Dictionary<Point, Texture2D> floorTextures = new Dictionary<Point, Texture2D>();

		/// <summary>
		/// Per-tile animated highlight sheets; Dynamic is copied into SortEntry.Flipped and
		/// switches DrawItem to the fixed-lift, stronger-accent path.
		/// </summary>
		private Dictionary<Point, (Texture2D Detail, float Scale, bool Dynamic, Color Tint)> Highlights = new Dictionary<Point, (Texture2D, float, bool, Color)>();

		private readonly HashSet<Point> blockedTiles = new HashSet<Point>();

		private readonly List<Point> Markers = new List<Point>();

		private readonly HashSet<Point> Openings = new HashSet<Point>();

		private Dictionary<Point, Texture2D> Props = new Dictionary<Point, Texture2D>();

		private readonly List<Point> FarPoints = new List<Point>();

		/// <summary>
		/// Index picks a frame from the catalog's FillFrames, wrapped by the frame count, and Scale
		/// multiplies the 424-unit prop width.
		/// </summary>
		private readonly List<(Point Tile, int Index, float Scale)> animatedProps = new List<(Point, int, float)>();

		private readonly HashSet<Point> erodedCells = new HashSet<Point>();

		private readonly HashSet<Point> blockedCells = new HashSet<Point>();

		private List<PropPlacer.PlacedProp> overlays = new List<PropPlacer.PlacedProp>();

		private List<MapDecoration> decorations2 = new List<MapDecoration>();

		private readonly HashSet<Point> revealedCells = new HashSet<Point>();

		private readonly HashSet<Point> hiddenCells = new HashSet<Point>();

		private readonly List<Point> spawnPoints = new List<Point>();

		private TileVariant currentVariant = TileVariant.Default;

		private readonly List<LayoutMetrics> zones = new List<LayoutMetrics>();

		private Texture2D backdrop;

		/// <summary>
		/// Queue filled by BuildDrawQueue and consumed in order through drawIndex.
		/// </summary>
		private readonly List<SortEntry> drawItems = new List<SortEntry>();

		private readonly float[] phaseOffsets = new float[80];

		private readonly float[] phaseSpeeds = new float[80];

		/// <summary>
		/// Mixes the tick count at construction into the seed, so it differs between maps created
		/// at different moments.
		/// </summary>
		private readonly int noiseSeed2 = Environment.TickCount ^ 1540483477;

		private int cachedDecorationCount = -1;

		public TileMap(Microsoft.Xna.Framework.Content.ContentManager content, Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice)
		{
			// Reuses the running session's art catalog when one exists, and creates a new catalog
			// from the given content manager and device only when there is no session.
			textures = GameSession.GetInstance()?.textures ?? new ArtCatalog(content, graphicsDevice);
			backdrop = textures.GetTexture01();
		}

		public void SetDecorations(List<MapDecoration> value)
		{
			// A null list is stored as an empty one, so the decoration pass can read Count without
			// a null check; making the map visible lets that pass run.
			decorations2 = value ?? new List<MapDecoration>();
			SetVisible(true);
		}

		public List<MapDecoration> GetDecorations()
		{
			return decorations2;
		}

		public void DrawDecorations(SpriteBatch spriteBatch, float time)
		{
			// Nothing is drawn when the isometric projection is off, when an external projector
			// draws instead, or when no cell grid exists yet.
			if (!IsoGrid.IsometricEnabled || IsoGrid.ExternalProjectorEnabled || Cells == null)
			{
				return;
			}
			Rectangle view = GameSession.GetInstance().Camera2.GetVisibleBounds();
			float amplitude = 28.8f;
			foreach (KeyValuePair<Point, Texture2D> item in decorations)
			{
				Point tile = item.Key;
				// Tiles outside the camera view are skipped, and so are in-map floor tiles,
				// leaving decorations only on non-floor cells or on coordinates outside the
				// 0..width and 0..height range, where Cells is not indexed.
				if (!IsoGrid.IsTileVisible(tile.X, tile.Y, view) || (tile.X >= 0 && tile.X < width && tile.Y >= 0 && tile.Y < height && Cells[tile.X, tile.Y] == TileKind.Floor))
				{
					continue;
				}
				// The X and Y terms give each tile its own phase, so neighbouring decorations do
				// not bob in step; at time 0 tile (0,0) has bob 0, and the result always stays
				// within plus or minus 28.8.
				float bob = (float)Math.Sin((double)(time * 1.2f + (float)tile.X * 0.7f + (float)tile.Y * 1.3f)) * amplitude;
				float drawWidth = 190.8f;
				// Converts the texture's bottom margin from source pixels to drawn units; a
				// 318-pixel-wide texture with a 10-pixel margin is scaled by 190.8/318 = 0.6,
				// giving 6.
				float margin = (float)ArtCatalog.MeasureBottomMargin(item.Value, 0, 0) * (drawWidth / (float)item.Value.Width);
				// Subtracting bob moves the sprite up and down around a base lift of 36 plus the
				// margin.
				float lift = 36f + margin - bob;
				IsoGrid.DrawTileAtHeight(spriteBatch, item.Value, tile.X, tile.Y, Color.White, drawWidth, lift);
			}
			if (!IsVisible() || decorations2.Count <= 0)
			{
				return;
			}
			foreach (MapDecoration decoration in decorations2)
			{
				// Same filter as the dictionary pass, written positively: visible, and either
				// outside the map or on a non-floor cell.
				if (IsoGrid.IsTileVisible(decoration.TileX, decoration.TileY, view) && (decoration.TileX < 0 || decoration.TileX >= width || decoration.TileY < 0 || decoration.TileY >= height || Cells[decoration.TileX, decoration.TileY] != TileKind.Floor))
				{
					Texture2D texture2D = ResolveTexture(decoration.TextureKey);
					// Decorations whose texture key does not resolve are silently skipped.
					if (texture2D != null)
					{
						float bob = (float)Math.Sin((double)(time * 1.2f + (float)decoration.TileX * 0.7f + (float)decoration.TileY * 1.3f)) * amplitude;
						float drawWidth = 254.4f;
						// Unlike the dictionary pass, no bottom margin is added, so these sprites
						// sit on a flat base lift of 24.
						float lift = 24f - bob;
						IsoGrid.DrawTileAtHeight(spriteBatch, texture2D, decoration.TileX, decoration.TileY, Color.White, drawWidth, lift);
					}
				}
			}
		}

		private Texture2D PickTileTexture(int x, int y)
		{
			ArtCatalog catalog = GameSession.GetInstance().textures;
			// Cells outside both the visible area and the cull area prefer the alternate tile,
			// falling back to the standard tile when the catalog has none.
			if (!GetVisibleArea().Contains(x, y) && !GetCullArea().Contains(x, y))
			{
				return catalog.GetTile24() ?? catalog.GetTile16();
			}
			return catalog.GetTile16();
		}

		private Texture2D PickCornerTexture(int x, int y)
		{
			ArtCatalog catalog = GameSession.GetInstance().textures;
			if (!GetInnerBounds().Contains(x, y) && !GetOuterBounds().Contains(x, y))
			{
				return catalog.GetTile24() ?? catalog.GetTile16();
			}
			return catalog.GetTile16();
		}

		private Texture2D PickEdgeTexture(int x, int y)
		{
			ArtCatalog catalog = GameSession.GetInstance().textures;
			Texture2D result;
			// Unrevealed cells prefer the alternate tile and revealed cells prefer the other one,
			// each falling back to the remaining texture; if the catalog has neither, null is
			// returned.
			if (!GetRevealedCells().Contains(new Point(x, y)))
			{
				result = catalog.GetTile24();
				if (result == null)
				{
					return catalog.GetTile23();
				}
			}
			else
			{
				result = catalog.GetTile23() ?? catalog.GetTile24();
			}
			return result;
		}

		public void BuildDrawQueue()
		{
			ScanContext scan = default;
			scan.Owner = this;
			// Clearing and rewinding happen before the early return, so a disabled projection
			// leaves an empty queue rather than last frame's items.
			drawItems.Clear();
			drawIndex = 0;
			if (!IsoGrid.IsometricEnabled || IsoGrid.ExternalProjectorEnabled || Cells == null)
			{
				return;
			}
			scan.Bounds = GameSession.GetInstance().Camera2.GetVisibleBounds();
			foreach (KeyValuePair<Point, Texture2D> floor in floorTextures)
			{
				// Entries are queued only when CanPlaceAt returns false for the tile.
				if (!CanPlaceAt(floor.Key, ref scan))
				{
					drawItems.Add(new SortEntry
					{
						Order = (float)(floor.Key.X + floor.Key.Y),
						Position = floor.Key,
						Layer = 0,
						Texture = floor.Value
					});
				}
			}
			foreach (KeyValuePair<Point, (Texture2D Detail, float Scale, bool Dynamic, Color Tint)> highlight in Highlights)
			{
				if (!CanPlaceAt(highlight.Key, ref scan))
				{
					drawItems.Add(new SortEntry
					{
						Order = (float)(highlight.Key.X + highlight.Key.Y),
						Position = highlight.Key,
						Layer = 3,
						Texture = highlight.Value.Detail,
						Scale = highlight.Value.Scale,
						Flipped = highlight.Value.Dynamic,
						Tint = highlight.Value.Tint
					});
				}
			}
			foreach (Point blocked in blockedTiles)
			{
				if (!CanPlaceAt(blocked, ref scan))
				{
					drawItems.Add(new SortEntry
					{
						Order = (float)(blocked.X + blocked.Y),
						Position = blocked,
						Layer = 1
					});
				}
			}
			if (animatedProps.Count > 0)
			{
				Texture2D[] frames = GameSession.GetInstance().textures?.FillFrames;
				// Animated props are left out entirely when the catalog has no fill frames,
				// avoiding a modulo by zero.
				if (frames != null && frames.Length != 0)
				{
					foreach (var prop in animatedProps)
					{
						Point tile = prop.Tile;
						int index = prop.Index;
						float scale = prop.Scale;
						if (!CanPlaceAt(tile, ref scan))
						{
							drawItems.Add(new SortEntry
							{
								Order = (float)(tile.X + tile.Y),
								Position = tile,
								Layer = 4,
								Texture = frames[index % frames.Length],
								Scale = scale
							});
						}
					}
				}
			}
			foreach (Point marker in Markers)
			{
				if (!CanPlaceAt(marker, ref scan))
				{
					drawItems.Add(new SortEntry
					{
						Order = (float)(marker.X + marker.Y),
						Position = marker,
						Layer = 2
					});
				}
			}
			// Sorted with the drawOrder comparer.
			drawItems.Sort(drawOrder);
		}

		public float GetNextDrawDepth()
		{
			if (drawIndex >= drawItems.Count)
			{
				// An exhausted queue reports float.MaxValue, which is greater than any X+Y order,
				// so nothing from this queue compares as due.
				return float.MaxValue;
			}
			return drawItems[drawIndex].Order;
		}

		public void DrawNextItem(SpriteBatch spriteBatch)
		{
			// Does nothing once every item has been drawn, so extra calls are harmless.
			if (drawIndex < drawItems.Count)
			{
				DrawItem(spriteBatch, drawItems[drawIndex]);
				drawIndex++;
			}
		}

		private void DrawItem(SpriteBatch spriteBatch, SortEntry entry)
		{
			if (entry.Layer == 0)
			{
				float x = 203.52f;
				float y = 76.8f;
				IsoGrid.DrawTileAtHeight(spriteBatch, entry.Texture, entry.Position.X, entry.Position.Y, Color.White, x, y);
				return;
			}
			if (entry.Layer == 3)
			{
				Texture2D sheet = entry.Texture;
				var (columns, rows) = ArtCatalog.GetGridLayout(sheet);
				int frameWidth = sheet.Width / columns;
				int frameHeight = sheet.Height / rows;
				// Ten frames cycle at 8 per second, offset per tile by X*3+Y*5; at 1 second, tile
				// (1,2) gives 8+3+10 = 21, and 21 % 10 = 1.
				int frame = (int)((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 8f + (float)(entry.Position.X * 3 + entry.Position.Y * 5)) % 10;
				// Frames run left to right then down: frame 1 in a 4-column sheet starts one frame
				// width across on the first row.
				Rectangle rect = new Rectangle(frame % columns * frameWidth, frame / columns * frameHeight, frameWidth, frameHeight);
				float drawWidth = 424f * entry.Scale;
				float y;
				if (entry.Flipped)
				{
					y = 76.8f;
				}
				else
				{
					float margin = (float)ArtCatalog.MeasureBottomMargin(sheet, frameWidth, frameHeight);
					// Non-dynamic highlights rest on a base lift of 108 plus the sheet's bottom
					// margin scaled from frame pixels to drawn width.
					y = 108f + margin * (drawWidth / (float)frameWidth);
				}
				// A tint with zero alpha counts as no tint; otherwise white is moved 35% toward
				// it, and a non-white biome accent then pulls it further, by 85% for dynamic
				// entries and 60% for others.
				Color tint = ((entry.Tint.A > 0) ? Color.Lerp(Color.White, entry.Tint, 0.35f) : Color.White);
				Color accent = BiomeData.AccentColor;
				if (accent != Color.White)
				{
					tint = Color.Lerp(tint, accent, entry.Flipped ? 0.85f : 0.6f);
				}
				if (entry.Flipped)
				{
					Texture2D sideTexture = (IsEditing() ? this.GetSideTexture() : GameSession.GetInstance().textures.GetTile17());
					if (sideTexture != null)
					{
						// Dynamic highlights are lowered by the side or marker texture's height
						// offset, the same texture the marker layer uses.
						y -= (float)IsoGrid.GetTileHeightOffset(sideTexture);
					}
				}
				IsoGrid.DrawTileSourceRect(spriteBatch, sheet, rect, entry.Position.X, entry.Position.Y, tint, drawWidth, y);
				return;
			}
			if (entry.Layer == 4)
			{
				Modifiers modifiers = BiomeData.CurrentBiome;
				// Without a current biome, the lerp runs between two equal greys, so props keep
				// the plain grey shade.
				Color shade = Color.Lerp(new Color(172, 170, 190), modifiers?.PrimaryColor ?? new Color(172, 170, 190), 0.3f);
				float propWidth = 424f * entry.Scale;
				float propMargin = (float)ArtCatalog.MeasureBottomMargin(entry.Texture, 0, 0);
				float propLift = 108f + propMargin * (propWidth / (float)entry.Texture.Width);
				IsoGrid.DrawTileAtHeight(spriteBatch, entry.Texture, entry.Position.X, entry.Position.Y, shade, propWidth, propLift);
				return;
			}
			if (entry.Layer == 2)
			{
				Texture2D markerTexture = (IsEditing() ? this.GetSideTexture() : GameSession.GetInstance().textures.GetTile17());
				if (markerTexture != null)
				{
					// While editing, the raise follows the side texture's own height offset; in
					// play, it is a fixed 132.
					float raise = (IsEditing() ? ((float)IsoGrid.GetTileHeightOffset(markerTexture)) : 132f);
					IsoGrid.DrawTileRaised(spriteBatch, markerTexture, entry.Position.X, entry.Position.Y, Color.White, raise);
				}
				return;
			}
			// Blocked tiles (layer 1), and any layer not handled above, are drawn as a header
			// image with an animated panel on top.
			ArtCatalog catalog = GameSession.GetInstance().textures;
			Texture2D header = catalog.HeaderTexture;
			Texture2D panel = catalog.PanelTexture;
			Color glow = Color.White;
			// A dirty map always uses the shadow panel; otherwise, only ambient Ice and Desert
			// maps switch to it, and Desert also tints the panel pink.
			if (GetIsDirty())
			{
				panel = catalog.ShadowTexture ?? panel;
			}
			else if (IsAmbient())
			{
				switch (Biome)
				{
				case EvvaBex.RoguelikeBiome.Ice:
					panel = catalog.ShadowTexture ?? panel;
					break;
				case EvvaBex.RoguelikeBiome.Desert:
					panel = catalog.ShadowTexture ?? panel;
					glow = new Color(255, 130, 240);
					break;
				}
			}
			float seconds = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
			float baseWidth = 110.24f;
			float baseLift = 76.8f;
			// Height of the header once scaled to baseWidth: a 200x100 header gives 110.24*100/200
			// = 55.12; with no header it is 0.
			float headerHeight = ((header != null) ? (baseWidth * (float)header.Height / (float)header.Width) : 0f);
			if (header != null)
			{
				IsoGrid.DrawTileAtHeight(spriteBatch, header, entry.Position.X, entry.Position.Y, Color.White, baseWidth, baseLift);
			}
			if (panel != null)
			{
				// Six panel frames at 10 per second, offset per tile; the modulo is taken on the
				// float sum before truncation.
				int frame = (int)((seconds * 10f + (float)(entry.Position.X * 3 + entry.Position.Y * 5)) % 6f);
				// The sheet is read as 3 columns by 2 rows of 48x96 frames, so frame 4 starts at
				// (48, 96).
				Rectangle frameRect = new Rectangle(frame % 3 * 48, frame / 3 * 96, 48, 96);
				float panelWidth = baseWidth * 1.05f;
				// Equals baseLift minus 78% of the header height, setting the panel into the
				// header; with the 55.12 example this gives 76.8 - 55.12 + 12.13 = 33.81.
				float panelLift = baseLift - headerHeight + headerHeight * 0.22f;
				IsoGrid.DrawTileSourceRect(spriteBatch, panel, frameRect, entry.Position.X, entry.Position.Y, glow, panelWidth, panelLift);
			}
		}
	}
}
