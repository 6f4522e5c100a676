/*
 * Builds normal maps from tile textures on the CPU and draws them into a screen-sized render
 * target for the visible tiles. Render clears the target to a flat normal and scans the visible
 * row and column range. It draws a cached normal map for each qualifying cell. GetNormalMap
 * creates at most one new map per Render call and returns null for any other uncached texture, so
 * maps fill in over successive frames. IsReady is true only after a Render call has completed.
 */
using System;
using System.Collections.Generic;
using Game;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss;

internal class NormalMapCache
{
	/// <summary>
	/// Encodes the vector (0, 0, 1) pointing straight out of the screen; pixels with no tile drawn
	/// over them keep this value.
	/// </summary>
	private static readonly Color FlatNormalColor = new Color(128, 128, 255, 255);

	private readonly Dictionary<Texture2D, Texture2D> normalMaps = new Dictionary<Texture2D, Texture2D>();

	private readonly HashSet<Texture2D> pendingTextures = new HashSet<Texture2D>();

	private RenderTarget2D target;

	/// <summary>
	/// Limits map generation to one texture per Render call; Render clears the flag at its start.
	/// </summary>
	private bool generatedThisFrame;

	private bool ready;

	public bool IsReady()
	{
		return ready;
	}

	private void SetReady(bool value)
	{
		ready = value;
	}

	public Texture2D OutputTexture()
	{
		return target;
	}

	public void Reset()
	{
		this.SetReady(false);
	}

	/// <summary>
	/// Returns the cached map, or null if a map was already built during this Render call, or
	/// otherwise builds and caches a new one.
	/// </summary>
	private Texture2D GetNormalMap(Texture2D source)
	{
		if (source == null)
		{
			return null;
		}
		if (normalMaps.TryGetValue(source, out var value))
		{
			return value;
		}
		if (generatedThisFrame)
		{
			pendingTextures.Add(source);
			return null;
		}
		generatedThisFrame = true;
		pendingTextures.Remove(source);
		int width = source.Width;
		int height = source.Height;
		Color[] pixels = new Color[width * height];
		// Reads the whole texture back from the GPU; the one-per-Render limit caps this cost.
		source.GetData(pixels);
		float[] luminance = new float[width * height];
		for (int i = 0; i < pixels.Length; i++)
		{
			Color color = pixels[i];
			// Height is luma weighted by alpha: opaque white gives 1, and any fully transparent
			// pixel gives 0.
			luminance[i] = (0.299f * (float)(int)color.R + 0.587f * (float)(int)color.G + 0.114f * (float)(int)color.B) / 255f * ((float)(int)color.A / 255f);
		}
		Color[] normals = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			// Neighbour indices are clamped at the borders, so edge pixels reuse their own row or
			// column.
			int rowAbove = Math.Max(0, y - 1) * width;
			int rowBelow = Math.Min(height - 1, y + 1) * width;
			int row = y * width;
			for (int x = 0; x < width; x++)
			{
				int left = Math.Max(0, x - 1);
				int right = Math.Min(width - 1, x + 1);
				// Sobel gradients: right minus left columns for X, lower minus upper rows for Y,
				// with the centre row and column weighted 2.
				float gradientX = luminance[rowAbove + right] + 2f * luminance[row + right] + luminance[rowBelow + right] - (luminance[rowAbove + left] + 2f * luminance[row + left] + luminance[rowBelow + left]);
				float gradientY = luminance[rowBelow + left] + 2f * luminance[rowBelow + x] + luminance[rowBelow + right] - (luminance[rowAbove + left] + 2f * luminance[rowAbove + x] + luminance[rowAbove + right]);
				// A flat area gives (0, 0, 1), which encodes to (127, 127, 255) at full alpha. The
				// factor 2.6 steepens slopes before normalising.
				Vector3 vector = new Vector3(0f - gradientX * 2.6f, 0f - gradientY * 2.6f, 1f);
				vector.Normalize();
				float alpha = (float)(int)pixels[row + x].A / 255f;
				// RGB is multiplied by the source alpha and the source alpha is kept, so
				// transparent pixels become (0, 0, 0, 0).
				normals[row + x] = new Color((byte)(((vector.X * 0.5f + 0.5f) * alpha * 255f)), (byte)(((vector.Y * 0.5f + 0.5f) * alpha * 255f)), (byte)(((vector.Z * 0.5f + 0.5f) * alpha * 255f)), pixels[row + x].A);
			}
		}
		Texture2D texture2D = new Texture2D(source.GraphicsDevice, width, height);
		texture2D.SetData(normals);
		normalMaps[source] = texture2D;
		return texture2D;
	}

	public void Render(GraphicsDevice graphicsDevice, SpriteBatch spriteBatch, d camera, DungeonMap map, int targetWidth, int targetHeight, RenderTarget2D previousTarget)
	{
		// Marked not ready until this pass finishes; any early return leaves it not ready.
		this.SetReady(false);
		generatedThisFrame = false;
		if (camera == null || map == null || map.Tiles == null || !Camera.lxv)
		{
			return;
		}
		int width = Math.Max(1, targetWidth);
		int height = Math.Max(1, targetHeight);
		if (target == null || target.Width != width || target.Height != height)
		{
			target?.Dispose();
			target = new RenderTarget2D(graphicsDevice, width, height, mipMap: false, SurfaceFormat.Color, DepthFormat.None);
		}
		graphicsDevice.SetRenderTarget(target);
		graphicsDevice.Clear(FlatNormalColor);
		Rectangle visibleArea = camera.e();
		Camera.A(visibleArea, out var minRow, out var minColumn, out var maxRow, out var maxColumn);
		int firstRow = Math.Max(0, minRow);
		int lastRow = Math.Min(map.Rows() - 1, maxRow);
		int firstColumn = Math.Max(0, minColumn);
		int lastColumn = Math.Min(map.Columns() - 1, maxColumn);
		spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, camera.a());
		for (int i = firstRow; i <= lastRow; i++)
		{
			for (int j = firstColumn; j <= lastColumn; j++)
			{
				// Only cells with Tiles 0, nonzero Tiles2, and a passing Camera.A check are drawn.
				if (map.Tiles[i, j] == 0 && map.Tiles2[i, j] != 0 && Camera.A(i, j, visibleArea))
				{
					Texture2D texture = map.GetTileTexture(i, j);
					Texture2D texture2D = this.GetNormalMap(texture);
					// A null result means generation is deferred to a later call; the flat normal
					// stays visible there for now.
					if (texture2D != null)
					{
						Camera.a(spriteBatch, texture2D, i, j, Color.White);
					}
				}
			}
		}
		spriteBatch.End();
		// Restores the render target the caller passed in.
		graphicsDevice.SetRenderTarget(previousTarget);
		this.SetReady(true);
	}
}
