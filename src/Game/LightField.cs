/*
 * Builds a screen-space mesh of rays fanned around an origin and uses it to mark the stencil
 * buffer and to darken the scene by multiplication. Each ray is cut short where it meets a
 * blocking map cell and is tinted from white toward an ambient shade across a band near the edge
 * of sight. Rebuild drives the work in order: it swaps the light grid, eases the fade value,
 * gathers blocking cells and then occluders, generates and sorts ray angles, and fills the shared
 * vertex array and two index arrays. Draw, RenderLightMap and ApplyLighting then read those
 * arrays, while AddLight calls made after Rebuild stamp into the sample list and coarse grid that
 * IsPointLit and the glow pass read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Game
{
	// Works out what the player can see and draws it: a fan of rays around the player, cut short by wall cells and
	// faded out towards the edge of sight, plus a coarse grid of light spots that can be tested and drawn as a glow.
	internal sealed class LightField
	{
		/// <summary>
		/// Fraction of the visible world area used in Rebuild's radius formula before it is clamped
		/// to MinRadius..MaxRadius.
		/// </summary>
		public const float InitialRadiusScale = 0.5f;
		public const float MinRadius = 1100f;
		public const float MaxRadius = 4200f;
		/// <summary>
		/// The inner radius is this fraction of the outer one; with outer 1100 the inner radius is
		/// 814, leaving a 286-unit fade band.
		/// </summary>
		public const float InnerRadiusRatio = 0.74f;
		/// <summary>
		/// Extra angle added to each occluder's silhouette half-angle; it widens the shadow
		/// boundary in both CastRay and the extra rays placed around occluders.
		/// </summary>
		public const float SweepAngle = 0.38f;
		/// <summary>
		/// Upper bound on the inner radius used for rays pointing away from the facing;
		/// GetRangeLimits blends toward it.
		/// </summary>
		public const float MaxInnerRadius = 720f;
		public const float OuterRadiusCap = 130f;
		/// <summary>
		/// Rays within 0.82 rad of the facing get the full range, and the range eases down over the
		/// next 0.26 rad.
		/// </summary>
		public const float FullLitAngle = 0.82f;
		public const float FadeAngle = 0.26f;
		/// <summary>
		/// Rate of the exponential smoothing in UpdateFacing; larger values turn faster.
		/// </summary>
		private const float TurnRate = 11f;
		/// <summary>
		/// Targets closer than this leave the facing unchanged, so a target near the origin cannot
		/// make the facing jitter.
		/// </summary>
		private const float MinTurnDistance = 110f;
		/// <summary>
		/// Footprints are given as fractions of the tile size; projected footprints are clamped to
		/// the Min..Max range, and cells that cannot be projected get the fallback value.
		/// </summary>
		private const float FallbackFootprint = 0.3f;
		private const float MinFootprint = 0.06f;
		private const float MaxFootprint = 0.6f;
		/// <summary>
		/// Fade changes per second: fading in from 0 to 1 takes about 0.71 s, and fading out takes
		/// about 0.45 s.
		/// </summary>
		private const float FadeInRate = 1.4f;
		private const float FadeOutRate = 2.2f;
		private const float LitThreshold = 0.5f;
		/// <summary>
		/// One evenly spaced ray per degree, before the extra rays placed around occluders.
		/// </summary>
		private const int BaseAngleCount = 360;
		/// <summary>
		/// Capacity of the angle array; each occluder adds 10 angles, so the loop in Rebuild stops
		/// once count exceeds MaxAngles - 10. With 7 vertices per angle the top index is 14336,
		/// which still fits in a short.
		/// </summary>
		private const int MaxAngles = 2048;
		private const int RingVertices = 5;
		private const int BandCount = 40;
		private const int MaxCells = 512;
		private const int MaxOccluders = 256;
		/// <summary>
		/// Seconds after which RefreshCells rescans the map even when the origin has stayed in the
		/// same cell.
		/// </summary>
		private const float CellRefreshInterval = 0.4f;
		/// <summary>
		/// Distance of each ray's far vertex, chosen so the shaded quad past a wall reaches beyond
		/// any screen edge.
		/// </summary>
		private const float FarDistance = 60000f;
		/// <summary>
		/// Each ray has RingSegments + 1 ring vertices (0..4), then an edge vertex and a far
		/// vertex, giving VerticesPerAngle = 7.
		/// </summary>
		private const int RingSegments = 4;
		private const int EdgeVertex = 5;
		private const int FarVertex = 6;
		private const int VerticesPerAngle = 7;
		/// <summary>
		/// Per ray, the stencil list holds one centre-fan triangle (3 indices) plus two triangles
		/// for each of the 4 ring segments (24), making 27. The shade list holds the same 24 plus 6
		/// for the quad beyond the hit point, making 30.
		/// </summary>
		private const int StencilIndicesPerAngle = 27;
		private const int ShadeIndicesPerAngle = 30;
		private const int StencilBitOne = 1;
		private const int StencilBitTwo = 2;
		public const float DefaultSize = 170f;
		private const int MaxSamples = 1600;
		/// <summary>
		/// The light grid is 64 by 64 cells; its half-extent is max(MinRadius, radius) *
		/// GridRadiusScale. For a radius of 1100 that gives 2420, so each cell is 4840 / 64 =
		/// 75.625 units wide.
		/// </summary>
		private const int GridSize = 64;
		private const float GridRadiusScale = 2.2f;
		/// <summary>
		/// A sample marks grid cells only out to 0.75 of its radius, and only when its intensity is
		/// at least MinSampleIntensity.
		/// </summary>
		private const float SampleRadiusScale = 0.75f;
		private const float MinSampleIntensity = 0.5f;
		/// <summary>
		/// The glow target is drawn at a quarter of the screen size in each axis.
		/// </summary>
		private const int Downsample = 4;
		private const int SpotTextureSize = 128;

		/// <summary>
		/// Tint that the fade blends toward from white; at full fade, shaded areas are multiplied
		/// by this colour.
		/// </summary>
		public static readonly Vector3 AmbientColor = new Vector3(0.26f, 0.28f, 0.36f);

		/// <summary>
		/// Sets the result to source colour times destination colour and keeps the destination
		/// alpha, so white leaves the scene unchanged and darker tints darken it.
		/// </summary>
		private static readonly BlendState MultiplyBlend = new BlendState
		{
			ColorSourceBlend = Blend.DestinationColor,
			ColorDestinationBlend = Blend.Zero,
			ColorBlendFunction = BlendFunction.Add,
			AlphaSourceBlend = Blend.Zero,
			AlphaDestinationBlend = Blend.One,
			AlphaBlendFunction = BlendFunction.Add
		};

		/// <summary>
		/// Writes no colour channels, so the draw changes only the stencil buffer.
		/// </summary>
		private static readonly BlendState StencilOnlyBlend = new BlendState
		{
			ColorWriteChannels = ColorWriteChannels.None
		};

		/// <summary>
		/// Sets stencil bit 1 wherever a triangle is drawn, without touching any other bit.
		/// </summary>
		private static readonly DepthStencilState StencilWriteOne = new DepthStencilState
		{
			DepthBufferEnable = false,
			DepthBufferWriteEnable = false,
			StencilEnable = true,
			StencilFunction = CompareFunction.Always,
			StencilPass = StencilOperation.Replace,
			ReferenceStencil = StencilBitOne,
			StencilWriteMask = StencilBitOne
		};

		/// <summary>
		/// Passes only pixels whose stencil bit 1 is set, which is the area marked by Draw.
		/// </summary>
		public static readonly DepthStencilState StencilReadOne = new DepthStencilState
		{
			DepthBufferEnable = false,
			DepthBufferWriteEnable = false,
			StencilEnable = true,
			StencilFunction = CompareFunction.Equal,
			StencilPass = StencilOperation.Keep,
			ReferenceStencil = StencilBitOne,
			StencilMask = StencilBitOne
		};

		/// <summary>
		/// Sets stencil bit 2 wherever a triangle is drawn.
		/// </summary>
		public static readonly DepthStencilState stencilWriteTwo = new DepthStencilState
		{
			DepthBufferEnable = false,
			DepthBufferWriteEnable = false,
			StencilEnable = true,
			StencilFunction = CompareFunction.Always,
			StencilPass = StencilOperation.Replace,
			ReferenceStencil = StencilBitTwo,
			StencilWriteMask = StencilBitTwo
		};

		/// <summary>
		/// Passes only pixels whose stencil bit 2 is clear, so ApplyLighting leaves pixels marked
		/// with bit 2 undarkened.
		/// </summary>
		private static readonly DepthStencilState StencilExcludeTwo = new DepthStencilState
		{
			DepthBufferEnable = false,
			DepthBufferWriteEnable = false,
			StencilEnable = true,
			StencilFunction = CompareFunction.NotEqual,
			StencilPass = StencilOperation.Keep,
			ReferenceStencil = StencilBitTwo,
			StencilMask = StencilBitTwo
		};

		private static readonly BlendState AdditiveBlend = new BlendState
		{
			ColorSourceBlend = Blend.One,
			ColorDestinationBlend = Blend.One,
			AlphaSourceBlend = Blend.One,
			AlphaDestinationBlend = Blend.One
		};

		/// <summary>
		/// Current strength of the effect, from 0 to 1; it moves toward 1 while active and toward 0
		/// otherwise.
		/// </summary>
		private float fade;
		private bool meshReady;
		private int angleCount;
		private Vector2 origin;
		/// <summary>
		/// Outer sight radius from the last Rebuild that got past its early returns. BeginGrid also
		/// reads it, before it is updated, so the grid is sized from the previous radius.
		/// </summary>
		private float radius;
		private int tileSize;
		private BasicEffect effect;
		private int cellCount;
		private int cachedCellRadius;
		private float cellTimer;
		private DungeonMap cachedMap;
		private int occluderCount;
		/// <summary>
		/// Set by Draw and cleared by Rebuild; the previous value is kept so IsPartiallyLit still
		/// holds between a Rebuild and the next Draw.
		/// </summary>
		private bool stencilWritten;
		private bool previousStencilWritten;
		private int sampleCount;
		/// <summary>
		/// The current grid and the previous grid each keep the origin, cell size and any-cell-set
		/// flag they were stamped with, so lookups in the previous grid use its own placement.
		/// </summary>
		private Vector2 gridOrigin;
		private Vector2 previousGridOrigin;
		private bool gridHasCells;
		private bool previousGridHasCells;
		private RenderTarget2D shadeTarget;
		private RenderTarget2D glowTarget;
		private Texture2D spotTexture;
		/// <summary>
		/// True only after RenderLightMap has filled shadeTarget since the last BeginGrid;
		/// otherwise ApplyLighting draws the mesh directly.
		/// </summary>
		private bool lightMapReady;
		private float facingAngle;
		private bool hasFacing;
		private float minInnerRadius;
		private float minOuterRadius;
		private float innerRadius;
		private float outerRadius;

		/// <summary>
		/// Scratch list of ray angles in [-π, π); only the first angleCount entries are valid after
		/// Rebuild.
		/// </summary>
		private readonly float[] angles = new float[MaxAngles];
		/// <summary>
		/// Index 0 is the centre vertex, and ray i owns vertices 1 + i*7 through 1 + i*7 + 6.
		/// </summary>
		private readonly VertexPositionColor[] vertices = new VertexPositionColor[1 + MaxAngles * VerticesPerAngle];
		private readonly short[] stencilIndices = new short[MaxAngles * StencilIndicesPerAngle];
		private readonly short[] shadeIndices = new short[MaxAngles * ShadeIndicesPerAngle];
		/// <summary>
		/// Parallel arrays of blocking cells, filled by RefreshCells; only the first cellCount
		/// entries are valid.
		/// </summary>
		private readonly Point[] cellPoints = new Point[MaxCells];
		private readonly Vector2[] cellCenters = new Vector2[MaxCells];
		private readonly float[] cellFootprints = new float[MaxCells];
		/// <summary>
		/// Starting at int.MinValue means the first RefreshCells never matches the cache; Reset
		/// restores this for X to force a rescan.
		/// </summary>
		private int cachedCellX = int.MinValue;
		private int cachedCellY = int.MinValue;
		/// <summary>
		/// Parallel arrays of occluders, filled by CollectOccluders; offsets and distances are
		/// measured from the origin of the last Rebuild.
		/// </summary>
		private readonly Point[] occluderCells = new Point[MaxOccluders];
		private readonly float[] occluderDx = new float[MaxOccluders];
		private readonly float[] occluderDy = new float[MaxOccluders];
		private readonly float[] occluderDistance = new float[MaxOccluders];
		private readonly float[] occluderRadius = new float[MaxOccluders];
		private readonly float[] occluderSin = new float[MaxOccluders];
		private readonly float[] occluderCos = new float[MaxOccluders];
		/// <summary>
		/// The precomputed numerator reach * distance used in CastRay's cone branch.
		/// </summary>
		private readonly float[] occluderTangentScale = new float[MaxOccluders];
		private readonly LightSample[] samples = new LightSample[MaxSamples];
		/// <summary>
		/// Two grids swapped by BeginGrid so that no array is allocated per frame.
		/// </summary>
		private bool[] grid = new bool[GridSize * GridSize];
		private bool[] previousGrid = new bool[GridSize * GridSize];
		private float cellSize = 1f;
		private float previousCellSize = 1f;
		/// <summary>
		/// Unit vector of facingAngle, recomputed on every UpdateFacing call; until a target is far
		/// enough it points along +X.
		/// </summary>
		private Vector2 facing = Vector2.UnitX;

		public bool IsEnabled
		{
			// Uses the same 0.002 cut-off as Rebuild and IsInShadow.
			get { return this.meshReady && this.fade > 0.002f; }
		}

		public bool IsFullyLit
		{
			get { return this.IsEnabled && this.fade >= LitThreshold && this.HasLitFlag; }
		}

		public bool IsPartiallyLit
		{
			// Also accepts the previous frame's stencil mark, because Rebuild clears HasLitFlag
			// before the next Draw sets it again.
			get { return this.IsEnabled && this.fade >= LitThreshold && (this.HasLitFlag || this.previousStencilWritten); }
		}

		public bool HasLitFlag
		{
			get { return this.stencilWritten; }
			private set { this.stencilWritten = value; }
		}

		public float GetRadius
		{
			get { return this.radius; }
		}

		public Vector2 GetOrigin
		{
			get { return this.origin; }
		}

		/// <summary>
		/// Returns to a fully faded state with no mesh, samples or grid hits. Clearing the flags is
		/// enough for the grids, because IsPointLit skips a grid whose flag is false.
		/// </summary>
		public void Reset()
		{
			this.fade = 0f;
			this.meshReady = false;
			this.HasLitFlag = false;
			this.previousStencilWritten = false;
			this.cachedCellX = int.MinValue;
			this.occluderCount = 0;
			this.hasFacing = false;
			this.sampleCount = 0;
			this.gridHasCells = this.previousGridHasCells = false;
			this.lightMapReady = false;
		}

		/// <summary>
		/// Must run before Draw, AddLight and the lighting passes in each cycle. Any early return
		/// leaves meshReady false, which disables every later pass.
		/// </summary>
		public void Rebuild(Gameplay.ViewCamera camera, DungeonMap map, Vector2 origin, Vector2 target, bool active, float elapsed, int viewWidth, int viewHeight)
		{
			// Runs first, even when the method returns early, so lights added after this call land
			// in a freshly cleared grid.
			this.BeginGrid(origin);
			this.meshReady = false;
			this.previousStencilWritten = this.HasLitFlag;
			this.HasLitFlag = false;
			float goal = active ? 1f : 0f;
			// Fade moves toward its goal at a fixed rate and never overshoots; for example fade
			// 0.5, inactive, elapsed 0.1 gives a step of 0.22 and a new fade of 0.28.
			float step = (goal > this.fade ? FadeInRate : FadeOutRate) * Math.Max(0f, elapsed);
			this.fade = this.fade < goal ? Math.Min(goal, this.fade + step) : Math.Max(goal, this.fade - step);
			if (this.fade <= 0.002f || camera == null || map == null || map.Tiles == null || map.TileSize <= 0)
			{
				return;
			}

			if (viewWidth <= 0 || viewHeight <= 0 || camera.Zoom <= 0f)
			{
				return;
			}

			int tiles = map.TileSize;
			this.tileSize = tiles;
			this.origin = origin;
			// The projection's linear part turns unit world axes into axisX and axisY. Their cross
			// product is the area scale, and a degenerate projection aborts.
			Vector2 projectedZero = Camera.Project(0f, 0f);
			Vector2 axisX = Camera.Project(1f, 0f) - projectedZero;
			Vector2 axisY = Camera.Project(0f, 1f) - projectedZero;
			float area = MathF.Abs(axisX.X * axisY.Y - axisX.Y * axisY.X);
			if (area < 1e-09f)
			{
				return;
			}

			// Sight reaches about as far as the visible part of the world, in world units.
			float viewArea = viewWidth / camera.Zoom * (viewHeight / camera.Zoom);
			// For a 1280x720 view at zoom 1 with an area scale of 1, sqrt(0.5 * 921600 / π) ≈ 383,
			// which is clamped up to 1100.
			float outer = MathHelper.Clamp(MathF.Sqrt(InitialRadiusScale * viewArea / (MathF.PI * area)), MinRadius, MaxRadius);
			this.radius = outer;
			float inner = outer * InnerRadiusRatio;
			float band = Math.Max(1f, outer - inner);
			this.innerRadius = inner;
			this.outerRadius = outer;
			// The ranges used behind the facing: with outer 1100 they are 720 and 850.
			this.minInnerRadius = Math.Min(MaxInnerRadius, inner);
			this.minOuterRadius = Math.Min(850f, outer);
			// Order matters: occluders need the fresh cell list, and the ray loop needs the facing
			// and radii set here.
			this.UpdateFacing(origin, target, elapsed);
			this.RefreshCells(map, origin, outer, tiles, elapsed);
			this.CollectOccluders(origin, outer);

			int count = 0;
			float sweepSin;
			Matrix transform;
			Vector2 center, screenAxisX, screenAxisY;
			Vector3 shade;
			Color farColor;
			// Starts at -π, the same range WrapAngle returns, so the base rays and extra rays sort
			// into one ordering.
			for (int t = 0; t < BaseAngleCount; t++)
			{
				this.angles[count++] = -MathF.PI + MathHelper.TwoPi * t / BaseAngleCount;
			}

			// Extra rays along the silhouette of every occluder, so its shadow edges stay sharp.
			sweepSin = MathF.Sin(SweepAngle);
			for (int k = 0; k < this.occluderCount && count <= MaxAngles - 10; k++)
			{
				float bearing = MathF.Atan2(this.occluderDy[k], this.occluderDx[k]);
				float distance = this.occluderDistance[k];
				float size = this.occluderRadius[k];
				// halfWidth is the angle the footprint covers as seen from the origin, and reach
				// is the perpendicular offset of the widened shadow boundary line.
				float halfWidth = MathF.Atan2(size, distance);
				float widened = halfWidth + SweepAngle;
				float reach = MathF.Sqrt(distance * distance + size * size) * sweepSin;
				for (int side = -1; side <= 1; side += 2)
				{
					this.angles[count++] = WrapAngle(bearing + side * halfWidth);
					for (int ring = 0; ring < RingSegments; ring++)
					{
						// Ring distances are inner, inner + band/3, inner + 2*band/3 and outer.
						float range = ring == 3 ? outer : inner + band * ring / 3f;
						float ratio = reach / range;
						// Places an extra ray where the widened shadow boundary crosses that ring
						// distance, never inside the silhouette; this matches CastRay, where hit =
						// reach / sin(widened - |θ|). When reach ≥ range the boundary never
						// reaches the ring, and the silhouette angle is used.
						float spread = ratio >= 1f ? halfWidth : widened - MathF.Asin(ratio);
						this.angles[count++] = WrapAngle(bearing + side * Math.Max(halfWidth, spread));
					}
				}
			}

			// Sorting makes consecutive entries neighbouring rays, and the last ray joins back to
			// the first through the modulo below.
			Array.Sort(this.angles, 0, count);
			transform = camera.Transform;
			center = Vector2.Transform(Camera.Project(origin.X, origin.Y), transform);
			screenAxisX = Vector2.TransformNormal(axisX, transform);
			screenAxisY = Vector2.TransformNormal(axisY, transform);
			// Fade 0 gives white, which has no effect, and fade 1 gives AmbientColor.
			shade = Vector3.Lerp(Vector3.One, AmbientColor, this.fade);
			farColor = new Color(shade.X, shade.Y, shade.Z, 1f);
			// The centre is white, so nothing near the origin is darkened.
			this.vertices[0] = new VertexPositionColor(new Vector3(center, 0f), Color.White);
			for (int i = 0; i < count; i++)
			{
				float angle = this.angles[i];
				float cos = MathF.Cos(angle);
				float sin = MathF.Sin(angle);
				float near, far;
				this.GetRangeLimits(cos, sin, out near, out far);
				float fadeWidth = Math.Max(1f, far - near);
				// The hit distance is capped at this ray's far limit.
				float hit = this.CastRay(cos, sin, far, -1);
				Vector2 direction = screenAxisX * cos + screenAxisY * sin;
				int first = 1 + i * VerticesPerAngle;
				int next, stencilIndex, shadeIndex;
				short edgeA, farA, edgeB, farB;
				for (int v = 0; v <= RingSegments; v++)
				{
					// Ring vertices step from near to far but stop at the hit point, so rings
					// behind a wall collapse onto it. The weight is a smoothstep: with near 814
					// and far 1100, v = 2 gives along 957, weight 0.5 and smoothstep 0.5.
					float along = Math.Min(hit, near + fadeWidth * v / 4f);
					float weight = along <= near ? 0f : (along - near) / fadeWidth;
					weight = weight >= 1f ? 1f : weight * weight * (3f - 2f * weight);
					Vector3 tint = Vector3.Lerp(Vector3.One, shade, weight);
					this.vertices[first + v] = new VertexPositionColor(new Vector3(center + direction * along, 0f), new Color(tint.X, tint.Y, tint.Z, 1f));
				}

				// The edge vertex sits where ring vertex 4 sits but always carries full shade, so
				// the area past the hit starts fully shaded.
				this.vertices[first + EdgeVertex] = new VertexPositionColor(new Vector3(center + direction * hit, 0f), farColor);
				this.vertices[first + FarVertex] = new VertexPositionColor(new Vector3(center + direction * FarDistance, 0f), farColor);

				next = 1 + (i + 1) % count * VerticesPerAngle;
				stencilIndex = i * StencilIndicesPerAngle;
				shadeIndex = i * ShadeIndicesPerAngle;
				// The centre-fan triangle up to ring 0 is drawn only into the stencil, so the
				// shade mesh leaves that inner area untouched.
				this.stencilIndices[stencilIndex++] = 0;
				this.stencilIndices[stencilIndex++] = (short)first;
				this.stencilIndices[stencilIndex++] = (short)next;
				for (int s = 0; s < RingSegments; s++)
				{
					short a0 = (short)(first + s);
					short a1 = (short)(first + s + 1);
					short b0 = (short)(next + s);
					short b1 = (short)(next + s + 1);
					this.stencilIndices[stencilIndex++] = a0;
					this.stencilIndices[stencilIndex++] = a1;
					this.stencilIndices[stencilIndex++] = b1;
					this.stencilIndices[stencilIndex++] = a0;
					this.stencilIndices[stencilIndex++] = b1;
					this.stencilIndices[stencilIndex++] = b0;
					this.shadeIndices[shadeIndex++] = a0;
					this.shadeIndices[shadeIndex++] = a1;
					this.shadeIndices[shadeIndex++] = b1;
					this.shadeIndices[shadeIndex++] = a0;
					this.shadeIndices[shadeIndex++] = b1;
					this.shadeIndices[shadeIndex++] = b0;
				}

				edgeA = (short)(first + EdgeVertex);
				farA = (short)(first + FarVertex);
				edgeB = (short)(next + EdgeVertex);
				farB = (short)(next + FarVertex);
				// Quad from the hit point out to FarDistance covering everything beyond the wall
				// or beyond sight, in full shade.
				this.shadeIndices[shadeIndex++] = edgeA;
				this.shadeIndices[shadeIndex++] = farA;
				this.shadeIndices[shadeIndex++] = farB;
				this.shadeIndices[shadeIndex++] = edgeA;
				this.shadeIndices[shadeIndex++] = farB;
				this.shadeIndices[shadeIndex++] = edgeB;
			}

			this.angleCount = count;
			this.meshReady = count >= 3;
		}

		/// <summary>
		/// Marks the lit area (the fan plus the ring bands out to each hit) with stencil bit 1,
		/// then restores the default states and sets HasLitFlag.
		/// </summary>
		public void Draw(GraphicsDevice device, int width, int height)
		{
			if (!this.IsEnabled)
			{
				return;
			}

			this.EnsureEffect(device, width, height);

			// Marks the visible area in the stencil buffer without touching the colour.
			device.BlendState = StencilOnlyBlend;
			device.DepthStencilState = StencilWriteOne;
			device.RasterizerState = RasterizerState.CullNone;
			foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				// The primitive count is angleCount * 9, because each ray has 27 stencil indices,
				// or 9 triangles.
				device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, this.vertices, 0, 1 + this.angleCount * VerticesPerAngle, this.stencilIndices, 0, this.angleCount * 9);
			}

			device.DepthStencilState = DepthStencilState.None;
			device.BlendState = BlendState.AlphaBlend;

			this.HasLitFlag = true;
		}

		// Swaps in a fresh light grid centred on the player, keeping the previous one for lookups.
		private void BeginGrid(Vector2 center)
		{
			float extent;
			// Swaps the array references so the old current grid becomes the previous grid and the
			// old previous grid is reused.
			bool[] previous = this.previousGrid;
			bool[] current = this.grid;
			this.grid = previous;
			this.previousGrid = current;

			this.previousGridOrigin = this.gridOrigin;
			this.previousCellSize = this.cellSize;
			this.previousGridHasCells = this.gridHasCells;

			Array.Clear(this.grid, 0, this.grid.Length);
			this.gridHasCells = false;
			this.sampleCount = 0;
			this.lightMapReady = false;

			// At least MinRadius, so the grid never shrinks below 2 * 1100 * 2.2 units across.
			extent = Math.Max(MinRadius, this.radius) * GridRadiusScale;
			this.cellSize = extent * 2f / GridSize;

			this.gridOrigin = center - new Vector2(extent, extent);
		}

		/// <summary>
		/// Takes a world position, stores its projected position for the glow pass, and marks the
		/// grid at the world position.
		/// </summary>
		public void AddLight(Vector2 position, float radius, float intensity = 1f)
		{
			if (!this.IsEnabled || radius <= 0f || intensity <= 0f || this.sampleCount >= MaxSamples)
			{
				return;
			}

			Vector2 projected = Camera.UseProjection ? Camera.Project(position.X, position.Y) : position;
			this.StampSample(projected, position, radius, intensity);
		}

		/// <summary>
		/// Takes a position that is already projected and unprojects it for the grid.
		/// </summary>
		public void AddLightDirect(Vector2 position, float radius, float intensity = 1f)
		{
			if (!this.IsEnabled || radius <= 0f || intensity <= 0f || this.sampleCount >= MaxSamples)
			{
				return;
			}

			Vector2 world = Camera.UseProjection ? Camera.Unproject(position.X, position.Y) : position;
			this.StampSample(position, world, radius, intensity);
		}

		public static Vector2 ToWorldPoint(Vector2 position)
		{
			if (!Camera.UseProjection)
			{
				return position;
			}

			return Camera.Unproject(position.X, position.Y);
		}

		/// <summary>
		/// Every sample is stored, up to MaxSamples, with its intensity clamped to 1 for drawing.
		/// Only samples of intensity 0.5 or more also mark grid cells.
		/// </summary>
		private void StampSample(Vector2 screenPosition, Vector2 worldPosition, float radius, float intensity)
		{
			LightSample[] stored = this.samples;
			int index = this.sampleCount++;
			float reach, cell;
			int minX, maxX, minY, maxY;
			float reachSquared;

			LightSample sample = default(LightSample);
			sample.Position = screenPosition;
			sample.Radius = radius;
			sample.Intensity = Math.Min(1f, intensity);
			stored[index] = sample;
			if (intensity < MinSampleIntensity)
			{
				return;
			}

			reach = radius * SampleRadiusScale;
			cell = this.cellSize;
			// Bounding box of grid cells touched by the reach, using floor so that negative
			// offsets land in negative indices and are skipped.
			minX = (int)MathF.Floor((worldPosition.X - reach - this.gridOrigin.X) / cell);
			maxX = (int)MathF.Floor((worldPosition.X + reach - this.gridOrigin.X) / cell);
			minY = (int)MathF.Floor((worldPosition.Y - reach - this.gridOrigin.Y) / cell);
			maxY = (int)MathF.Floor((worldPosition.Y + reach - this.gridOrigin.Y) / cell);
			if (maxX < 0 || maxY < 0 || minX >= GridSize || minY >= GridSize)
			{
				return;
			}

			minX = Math.Max(0, minX);
			minY = Math.Max(0, minY);
			maxX = Math.Min(GridSize - 1, maxX);
			maxY = Math.Min(GridSize - 1, maxY);
			reachSquared = reach * reach;
			for (int y = minY; y <= maxY; y++)
			{
				float dy = this.gridOrigin.Y + (y + 0.5f) * cell - worldPosition.Y;
				for (int x = minX; x <= maxX; x++)
				{
					float dx = this.gridOrigin.X + (x + 0.5f) * cell - worldPosition.X;
					// A cell is marked when its centre lies within the squared reach plus half a
					// cell diagonal squared. For reach 150 and cell 75.625 that is a limit of
					// about 159.
					if (!(dx * dx + dy * dy > reachSquared + cell * cell * 0.5f))
					{
						this.grid[y * GridSize + x] = true;
						this.gridHasCells = true;
					}
				}
			}
		}

		/// <summary>
		/// Expects a world point. The previous grid is checked as well, so lights stamped last
		/// frame still count right after BeginGrid cleared the current one.
		/// </summary>
		public bool IsPointLit(Vector2 point)
		{
			if (this.gridHasCells && GridContains(this.grid, this.gridOrigin, this.cellSize, point))
			{
				return true;
			}

			return this.previousGridHasCells && GridContains(this.previousGrid, this.previousGridOrigin, this.previousCellSize, point);
		}

		private static bool GridContains(bool[] cells, Vector2 cellsOrigin, float size, Vector2 point)
		{
			int x = (int)MathF.Floor((point.X - cellsOrigin.X) / size);
			int y = (int)MathF.Floor((point.Y - cellsOrigin.Y) / size);
			return x >= 0 && y >= 0 && x < GridSize && y < GridSize && cells[y * GridSize + x];
		}

		/// <summary>
		/// Renders the shade mesh over white into shadeTarget and adds a quarter-size glow of the
		/// samples. It returns false and leaves lightMapReady false when there is nothing to draw,
		/// so ApplyLighting falls back.
		/// </summary>
		public bool RenderLightMap(GraphicsDevice device, SpriteBatch spriteBatch, Gameplay.ViewCamera camera, int width, int height)
		{
			this.lightMapReady = false;
			if (!this.IsEnabled || this.sampleCount == 0 || camera == null || width <= 0 || height <= 0)
			{
				return false;
			}

			int smallWidth, smallHeight;
			Vector2 spotCenter;
			float zoom;
			// The spot texture is built once and reused. Its value is a smoothstep of 1 minus the
			// distance from the centre, stored in both grey level and alpha.
			if (this.spotTexture == null)
			{
				// A soft round spot, bright in the middle and fading to nothing at the rim.
				this.spotTexture = new Texture2D(device, SpotTextureSize, SpotTextureSize);
				Color[] pixels = new Color[SpotTextureSize * SpotTextureSize];
				float half = 64f;
				for (int y = 0; y < SpotTextureSize; y++)
				{
					for (int x = 0; x < SpotTextureSize; x++)
					{
						float dx = (x + 0.5f - half) / half;
						float dy = (y + 0.5f - half) / half;
						float value = MathHelper.Clamp(1f - MathF.Sqrt(dx * dx + dy * dy), 0f, 1f);
						value = value * value * (3f - 2f * value);
						byte level = (byte)(value * 255f);
						pixels[y * SpotTextureSize + x] = new Color(level, level, level, level);
					}
				}

				this.spotTexture.SetData(pixels);
			}

			// Rounds up the division: a width of 1281 gives 321.
			smallWidth = Math.Max(1, (width + Downsample - 1) / Downsample);
			smallHeight = Math.Max(1, (height + Downsample - 1) / Downsample);
			// Targets are recreated only when the screen size changes, and the old one is disposed
			// first.
			if (this.glowTarget == null || this.glowTarget.Width != smallWidth || this.glowTarget.Height != smallHeight)
			{
				this.glowTarget?.Dispose();
				this.glowTarget = new RenderTarget2D(device, smallWidth, smallHeight, false, SurfaceFormat.Color, DepthFormat.None);
			}

			if (this.shadeTarget == null || this.shadeTarget.Width != width || this.shadeTarget.Height != height)
			{
				this.shadeTarget?.Dispose();
				this.shadeTarget = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.None);
			}

			device.SetRenderTarget(this.glowTarget);
			device.Clear(Color.Black);
			spriteBatch.Begin(SpriteSortMode.Deferred, AdditiveBlend, SamplerState.LinearClamp);
			spotCenter = new Vector2(64f, 64f);
			zoom = camera.Zoom;
			for (int s = 0; s < this.sampleCount; s++)
			{
				// Sample positions are the projected positions converted to pixels by the camera,
				// then divided down to the glow target's scale.
				Vector2 screen = camera.WorldToScreen(this.samples[s].Position) / Downsample;
				float size = this.samples[s].Radius * zoom / Downsample;
				// Skips spots whose square lies completely outside the small target.
				if (!(screen.X + size < 0f) && !(screen.Y + size < 0f) && !(screen.X - size > smallWidth) && !(screen.Y - size > smallHeight))
				{
					// Scales the 128-pixel texture to span 2 * size pixels, squashed to 0.8
					// vertically.
					float scale = size * 2f / SpotTextureSize;
					float strength = this.samples[s].Intensity;
					spriteBatch.Draw(this.spotTexture, screen, null, new Color(strength, strength, strength, strength), 0f, spotCenter, new Vector2(scale, scale * 0.8f), SpriteEffects.None, 0f);
				}
			}

			spriteBatch.End();

			device.SetRenderTarget(this.shadeTarget);
			// Clearing to white means the undrawn inner area multiplies the scene by one.
			device.Clear(Color.White);
			this.EnsureEffect(device, width, height);
			device.BlendState = BlendState.Opaque;
			device.DepthStencilState = DepthStencilState.None;
			device.RasterizerState = RasterizerState.CullNone;
			foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, this.vertices, 0, 1 + this.angleCount * VerticesPerAngle, this.shadeIndices, 0, this.angleCount * 10);
			}

			spriteBatch.Begin(SpriteSortMode.Deferred, AdditiveBlend, SamplerState.LinearClamp);
			// Upscales by exactly 4, which may overhang the target by up to three pixels, and adds
			// the glow so that lights brighten shaded areas.
			spriteBatch.Draw(this.glowTarget, new Rectangle(0, 0, smallWidth * Downsample, smallHeight * Downsample), Color.White);
			spriteBatch.End();
			device.SetRenderTarget(null);
			this.lightMapReady = true;
			return true;
		}

		/// <summary>
		/// Multiplies the scene by the light map, or by the raw shade mesh without glow when no map
		/// is ready. Stencil bit 2 is honoured only after Draw has run since the last Rebuild.
		/// </summary>
		public void ApplyLighting(GraphicsDevice device, SpriteBatch spriteBatch, int width, int height)
		{
			if (!this.IsEnabled)
			{
				return;
			}

			if (this.lightMapReady && this.shadeTarget != null && !this.shadeTarget.IsDisposed)
			{
				spriteBatch.Begin(SpriteSortMode.Deferred, MultiplyBlend, SamplerState.PointClamp, this.HasLitFlag ? StencilExcludeTwo : DepthStencilState.None);
				spriteBatch.Draw(this.shadeTarget, Vector2.Zero, Color.White);
				spriteBatch.End();
				return;
			}

			this.EnsureEffect(device, width, height);
			device.BlendState = MultiplyBlend;
			device.DepthStencilState = this.HasLitFlag ? StencilExcludeTwo : DepthStencilState.None;
			device.RasterizerState = RasterizerState.CullNone;
			foreach (EffectPass pass in this.effect.CurrentTechnique.Passes)
			{
				pass.Apply();
				device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, this.vertices, 0, 1 + this.angleCount * VerticesPerAngle, this.shadeIndices, 0, this.angleCount * 10);
			}

			device.BlendState = BlendState.AlphaBlend;
			device.DepthStencilState = DepthStencilState.None;
		}

		// Turns the facing smoothly towards the target once it is far enough away to give a clear direction.
		private void UpdateFacing(Vector2 from, Vector2 target, float elapsed)
		{
			Vector2 offset = target - from;
			if (offset.LengthSquared() >= MinTurnDistance * MinTurnDistance)
			{
				float angle = MathF.Atan2(offset.Y, offset.X);
				if (!this.hasFacing)
				{
					this.facingAngle = angle;
					this.hasFacing = true;
				}
				else
				{
					// WrapAngle on the difference turns the short way round. Each call closes 1 -
					// e^(-11 * dt) of the gap, about 0.167 at dt = 1/60.
					float delta = WrapAngle(angle - this.facingAngle);
					this.facingAngle = WrapAngle(this.facingAngle + delta * (1f - MathF.Exp(-TurnRate * Math.Max(0f, elapsed))));
				}
			}

			this.facing = new Vector2(MathF.Cos(this.facingAngle), MathF.Sin(this.facingAngle));
		}

		// Sight reaches furthest straight ahead and eases down to the shorter range behind.
		private void GetRangeLimits(float dirX, float dirY, out float near, out float far)
		{
			// Angle between the ray and the facing, from 0 to π. For example 0.95 rad gives weight
			// 0.5 after smoothstep, so near = 720 + 94 * 0.5 = 767 and far = 850 + 250 * 0.5 =
			// 975.
			float angle = MathF.Acos(MathHelper.Clamp(dirX * this.facing.X + dirY * this.facing.Y, -1f, 1f));
			float weight;
			if (angle <= FullLitAngle)
			{
				weight = 1f;
			}
			else if (angle >= FullLitAngle + FadeAngle)
			{
				weight = 0f;
			}
			else
			{
				weight = 1f - (angle - FullLitAngle) / FadeAngle;
				weight = weight * weight * (3f - 2f * weight);
			}

			near = this.minInnerRadius + (this.innerRadius - this.minInnerRadius) * weight;
			far = this.minOuterRadius + (this.outerRadius - this.minOuterRadius) * weight;
		}

		/// <summary>
		/// Returns true when sight is faded out, when the point lies within one unit of the origin,
		/// or when a ray from the origin reaches within 0.5 of the point. It returns false past the
		/// radius or past that direction's far limit.
		/// </summary>
		public bool IsInShadow(Vector2 point)
		{
			if (this.fade <= 0.002f || this.tileSize <= 0)
			{
				return true;
			}

			float dx = point.X - this.origin.X;
			float dy = point.Y - this.origin.Y;
			float distanceSquared = dx * dx + dy * dy;
			if (distanceSquared > this.radius * this.radius)
			{
				return false;
			}

			if (distanceSquared < 1f)
			{
				return true;
			}

			float distance = MathF.Sqrt(distanceSquared);
			dx /= distance;
			dy /= distance;
			float far, near;
			this.GetRangeLimits(dx, dy, out near, out far);
			if (distance > far)
			{
				return false;
			}

			return this.CastRay(dx, dy, distance, -1) >= distance - 0.5f;
		}

		/// <summary>
		/// An occluding cell counts as visible only within its direction's near range, and only
		/// when one of three rays (to its centre and to points offset sideways by 0.6 of its
		/// footprint) reaches it, skipping the cell itself. Any other cell counts only when its
		/// centre is within one tile of the origin.
		/// </summary>
		public bool IsTileVisible(Point cell)
		{
			if (!this.IsEnabled)
			{
				return false;
			}

			float offsetY;
			for (int k = 0; k < this.occluderCount; k++)
			{
				if (this.occluderCells[k] == cell)
				{
					float distance = this.occluderDistance[k];
					float near, dx, dy, spread, sideX, sideY, far;
					this.GetRangeLimits(this.occluderDx[k] / distance, this.occluderDy[k] / distance, out near, out far);
					if (distance > near)
					{
						return false;
					}

					dx = this.occluderDx[k];
					dy = this.occluderDy[k];
					spread = this.occluderRadius[k] * 0.6f;
					sideX = -dy / distance * spread;
					sideY = dx / distance * spread;
					for (int side = -1; side <= 1; side++)
					{
						float px = dx + sideX * side;
						float py = dy + sideY * side;
						float length = MathF.Sqrt(px * px + py * py);
						if (length < 1f || this.CastRay(px / length, py / length, length, k) >= length - 0.5f)
						{
							return true;
						}
					}

					return false;
				}
			}

			float offsetX = (cell.X + 0.5f) * this.tileSize - this.origin.X;
			offsetY = (cell.Y + 0.5f) * this.tileSize - this.origin.Y;
			return offsetX * offsetX + offsetY * offsetY <= (float)this.tileSize * (float)this.tileSize;
		}

		// Distance along a ray until the first occluder blocks it, ignoring the occluder at skipIndex.
		private float CastRay(float dirX, float dirY, float maxDistance, int skipIndex)
		{
			// Starts at maxDistance, so a ray that hits nothing returns its limit.
			float nearest = maxDistance;
			for (int k = 0; k < this.occluderCount; k++)
			{
				if (k != skipIndex)
				{
					float dx = this.occluderDx[k];
					float dy = this.occluderDy[k];
					float along = dx * dirX + dy * dirY;
					float across = MathF.Abs(dx * dirY - dy * dirX);
					float distance = this.occluderDistance[k];
					float hit;
					// Inside the silhouette (tanθ ≤ size / distance) the hit is on the line
					// through the cell centre across the bearing, at distance² / along. For d =
					// 500 straight ahead that is 500.
					if (along > 0f && across * distance <= this.occluderRadius[k] * along)
					{
						hit = distance * distance / along;
					}
					else
					{
						// Outside the silhouette, slope equals distance * sin(widened - |θ|), and
						// the hit lies on the boundary line at distance reach. A ray past the
						// widened edge gets a slope ≤ 0 and never hits.
						float slope = this.occluderSin[k] * along - this.occluderCos[k] * across;
						if (slope <= 0.0001f)
						{
							continue;
						}

						hit = this.occluderTangentScale[k] / slope;
					}

					if (hit < nearest)
					{
						nearest = hit;
					}
				}
			}

			return nearest;
		}

		private void CollectOccluders(Vector2 from, float range)
		{
			float sweepSin = MathF.Sin(SweepAngle);
			int count = 0;
			for (int c = 0; c < this.cellCount && count < MaxOccluders; c++)
			{
				float dx = this.cellCenters[c].X - from.X;
				float dy = this.cellCenters[c].Y - from.Y;
				float size = this.cellFootprints[c];
				float distance = MathF.Sqrt(dx * dx + dy * dy);
				// Keeps cells that are within range plus footprint and whose centre is more than
				// footprint + 1 from the origin, so the distances divided by later are at least 1.
				if (!(distance > range + size) && !(distance <= size + 1f))
				{
					float edge = MathF.Atan2(size, distance) + SweepAngle;
					this.occluderCells[count] = this.cellPoints[c];
					this.occluderDx[count] = dx;
					this.occluderDy[count] = dy;
					this.occluderDistance[count] = distance;
					this.occluderRadius[count] = size;
					this.occluderSin[count] = MathF.Sin(edge);
					this.occluderCos[count] = MathF.Cos(edge);
					// reach times distance, which cancels the distance factor in CastRay's slope.
					this.occluderTangentScale[count] = MathF.Sqrt(distance * distance + size * size) * sweepSin * distance;
					count++;
				}
			}

			this.occluderCount = count;
		}

		// Gathers the blocking cells around the player; skipped while the player stays in the same cell.
		private void RefreshCells(DungeonMap map, Vector2 from, float range, int size, float elapsed)
		{
			int cellX = (int)MathF.Floor(from.X / size);
			int cellY = (int)MathF.Floor(from.Y / size);
			// The radius is capped at 19 cells, a 39 by 39 window, and the list is capped at 512.
			// For range 1100 and tile 64, ceil(17.19) + 1 gives 19.
			int cellRadius = Math.Min(19, (int)MathF.Ceiling(range / size) + 1);
			this.cellTimer += elapsed;
			// The cache is reused only for the same cell, radius and map object, and only within
			// 0.4 s.
			if (cellX == this.cachedCellX && cellY == this.cachedCellY && cellRadius == this.cachedCellRadius && ReferenceEquals(map, this.cachedMap) && this.cellTimer < CellRefreshInterval)
			{
				return;
			}

			this.cachedCellX = cellX;
			this.cachedCellY = cellY;
			this.cachedCellRadius = cellRadius;
			this.cachedMap = map;
			this.cellTimer = 0f;
			int count = 0;
			for (int y = cellY - cellRadius; y <= cellY + cellRadius && count < MaxCells; y++)
			{
				for (int x = cellX - cellRadius; x <= cellX + cellRadius && count < MaxCells; x++)
				{
					Point cell = new Point(x, y);
					// Only cells that have content and are not lit block sight.
					if (map.HasContent(cell) && !map.IsCellLit(cell))
					{
						Vector2 center;
						float footprint;
						if (map.TryProjectCell(cell, out center, out footprint))
						{
							footprint = MathHelper.Clamp(footprint, MinFootprint * size, MaxFootprint * size);
						}
						else
						{
							center = new Vector2((x + 0.5f) * size, (y + 0.5f) * size);
							footprint = FallbackFootprint * size;
						}

						this.cellPoints[count] = cell;
						this.cellCenters[count] = center;
						this.cellFootprints[count] = footprint;
						count++;
					}
				}
			}

			this.cellCount = count;
		}

		/// <summary>
		/// Creates the effect once. The projection is reset on every call so pixel coordinates,
		/// with the origin at the top left, follow the current size.
		/// </summary>
		private void EnsureEffect(GraphicsDevice device, int width, int height)
		{
			if (this.effect == null)
			{
				this.effect = new BasicEffect(device)
				{
					VertexColorEnabled = true,
					LightingEnabled = false,
					TextureEnabled = false,
					World = Matrix.Identity,
					View = Matrix.Identity
				};
			}

			this.effect.Projection = Matrix.CreateOrthographicOffCenter(0f, (float)width, (float)height, 0f, 0f, 1f);
		}

		/// <summary>
		/// Brings an angle into [-π, π) by whole turns.
		/// </summary>
		private static float WrapAngle(float angle)
		{
			while (angle < -MathF.PI)
			{
				angle += MathHelper.TwoPi;
			}

			while (angle >= MathF.PI)
			{
				angle -= MathHelper.TwoPi;
			}

			return angle;
		}

		/// <summary>
		/// Position holds the projected position passed to StampSample, not the world position.
		/// </summary>
		private struct LightSample
		{
			public Vector2 Position;
			public float Radius;
			public float Intensity;
		}
	}
}
