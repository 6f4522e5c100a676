/*
 * Builds a per-pixel normal buffer for the visible floor. Render sends drawing to an offscreen
 * target of the requested size and clears it to a flat normal. It then walks the camera's visible
 * tile range, draws each floor cell's normal map where its colour texture would sit, restores the
 * caller's target and raises IsRendering. GetNormalMap shares builtThisFrame with Render, which
 * clears it on every call. After one new build per call, uncached textures return null and their
 * tiles keep the flat clear colour until a later call. EndFrame lowers IsRendering again.
 */
using System.Collections.Generic;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
	/// <summary>
	/// Renders a normal buffer for the visible floor tiles. Each floor texture's normal map
	/// is derived from its luminance with the Sobel operator and cached; at most one new
	/// normal map is built per frame.
	/// </summary>
	internal class NormalMapRenderer
	{
		/// <summary>
		/// Offscreen target that holds the result; it is recreated whenever the requested size
		/// changes.
		/// </summary>
		private RenderTarget2D output;

		private readonly Dictionary<Texture2D, Texture2D> normalMaps = new Dictionary<Texture2D, Texture2D>();

		private readonly HashSet<Texture2D> pending = new HashSet<Texture2D>();

		/// <summary>
		/// Cleared at the start of each Render and set by the first cache miss that actually builds
		/// a map.
		/// </summary>
		private bool builtThisFrame;

		/// <summary>
		/// Encodes the normal (0, 0, 1): channel 128 decodes to about 0 and 255 decodes to 1, so
		/// uncovered pixels face straight out of the screen.
		/// </summary>
		private static readonly Color FlatNormal = new Color(128, 128, 255, 255);

		private bool isRendering;

		/// <summary>
		/// True only after a Render call has run to completion; an early return or EndFrame leaves
		/// it false.
		/// </summary>
		public bool IsRendering
		{
			get { return isRendering; }
			private set { isRendering = value; }
		}

		public Texture2D OutputTexture
		{
			get { return output; }
		}

		public void EndFrame()
		{
			IsRendering = false;
		}

		/// <summary>
		/// Normal map for a floor texture, built and cached on first use; null for a null
		/// texture or when another normal map was already built this frame.
		/// </summary>
		private Texture2D GetNormalMap(Texture2D albedo)
		{
			if (albedo == null)
			{
				return null;
			}
			if (normalMaps.TryGetValue(albedo, out var cached))
			{
				return cached;
			}
			if (builtThisFrame)
			{
				pending.Add(albedo);
				return null;
			}
			builtThisFrame = true;
			pending.Remove(albedo);
			int width = albedo.Width;
			int height = albedo.Height;
			Color[] source = new Color[width * height];
			albedo.GetData(source);
			float[] heights = new float[width * height];
			for (int i = 0; i < source.Length; i++)
			{
				Color color = source[i];
				// Height is the standard luminance weighting scaled by alpha, so transparent
				// texels sit at zero: opaque white gives 1.0, white at alpha 128 gives about 0.5.
				heights[i] = (0.299f * (float)(int)color.R + 0.587f * (float)(int)color.G + 0.114f * (float)(int)color.B) / 255f * ((float)(int)color.A / 255f);
			}
			Color[] normals = new Color[width * height];
			for (int y = 0; y < height; y++)
			{
				// Neighbour rows and columns are clamped to the edge, so border pixels reuse their
				// own row or column instead of reading outside the array.
				int above = System.Math.Max(0, y - 1) * width;
				int below = System.Math.Min(height - 1, y + 1) * width;
				int row = y * width;
				for (int x = 0; x < width; x++)
				{
					int left = System.Math.Max(0, x - 1);
					int right = System.Math.Min(width - 1, x + 1);
					// Horizontal Sobel kernel (right column minus left column, centre weighted 2);
					// the next line is the vertical kernel with y growing downward.
					float gradientX = heights[above + right] + 2f * heights[row + right] + heights[below + right] - (heights[above + left] + 2f * heights[row + left] + heights[below + left]);
					float gradientY = heights[below + left] + 2f * heights[below + x] + heights[below + right] - (heights[above + left] + 2f * heights[above + x] + heights[above + right]);
					// Slopes are negated so the normal leans away from rising height, and scaled
					// by 2.6 to steepen it; a zero gradient yields the flat (0, 0, 1).
					Vector3 normal = new Vector3((0f - gradientX) * 2.6f, (0f - gradientY) * 2.6f, 1f);
					normal.Normalize();
					float alpha = (float)(int)source[row + x].A / 255f;
					// Each component is remapped from -1..1 to 0..1 and premultiplied by alpha.
					// For example, X = 0 at full alpha stores 127, and any fully transparent texel
					// stores zero in every channel.
					normals[row + x] = new Color((byte)(((normal.X * 0.5f + 0.5f) * alpha) * 255f), (byte)(((normal.Y * 0.5f + 0.5f) * alpha) * 255f), (byte)(((normal.Z * 0.5f + 0.5f) * alpha) * 255f), source[row + x].A);
				}
			}
			Texture2D normalMap = new Texture2D(albedo.GraphicsDevice, width, height);
			normalMap.SetData(normals);
			normalMaps[albedo] = normalMap;
			return normalMap;
		}

		public void Render(GraphicsDevice device, SpriteBatch spriteBatch, GameCamera camera, TileMap map, int width, int height, RenderTarget2D previousTarget)
		{
			// Both flags are reset before the early return, so a skipped frame reports no output
			// and the next call may build again.
			IsRendering = false;
			builtThisFrame = false;
			if (camera == null || map == null || map.Walls == null || !IsoGrid.IsometricEnabled)
			{
				return;
			}
			// Clamped to 1 so a zero or negative size still gives a valid render target.
			int targetWidth = System.Math.Max(1, width);
			int targetHeight = System.Math.Max(1, height);
			if (output == null || output.Width != targetWidth || output.Height != targetHeight)
			{
				output?.Dispose();
				output = new RenderTarget2D(device, targetWidth, targetHeight, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
			}
			device.SetRenderTarget(output);
			device.Clear(FlatNormal);
			Rectangle bounds = camera.GetVisibleBounds();
			IsoGrid.GetTileBounds(bounds, out var minX, out var minY, out var maxX, out var maxY);
			int startX = System.Math.Max(0, minX);
			int endX = System.Math.Min(map.Width() - 1, maxX);
			int startY = System.Math.Max(0, minY);
			int endY = System.Math.Min(map.Height() - 1, maxY);
			// Uses the camera transform so tiles land where the scene draws them, and point
			// sampling so no neighbouring texels blend into the normals.
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, camera.Transform);
			for (int x = startX; x <= endX; x++)
			{
				for (int y = startY; y <= endY; y++)
				{
					// Only cells with no wall and a nonzero floor value are drawn; everything else
					// keeps the flat clear colour.
					if (map.Walls[x, y] == 0 && (int)map.Floors[x, y] != 0 && IsoGrid.IsTileVisible(x, y, bounds))
					{
						Texture2D albedo = map.GetCellTexture(x, y);
						Texture2D texture = GetNormalMap(albedo);
						if (texture != null)
						{
							IsoGrid.DrawTileDefault(spriteBatch, texture, x, y, Color.White);
						}
					}
				}
			}
			spriteBatch.End();
			// Restores the caller's target so later drawing resumes where it was.
			device.SetRenderTarget(previousTarget);
			IsRendering = true;
		}
	}
}
