/*
 * Works out which dungeon tiles are visible for fog of war, sets how bright each tile is, and
 * draws light sprites. RecalculateLighting turns last frame's visible tiles into explored ones and
 * casts recursive shadowcasting from the player, an optional second point, each unit and any extra
 * lights. It then spreads visibility a few steps through open tiles and updates lightLevels from
 * the result. Tiles holds the wall grid, where any nonzero value blocks, and Tiles2 holds each
 * tile's visibility state. DrawLights swaps the caller's sprite batch for an immediate-mode batch
 * with the light effect, then restores a deferred batch.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Boss;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;

namespace Game
{
	public partial class DungeonMap
	{
		/// <summary>
		/// Returns the pixel center of the open tile nearest the map middle, unless an override is
		/// set. For example, with width 20, height 10 and tileSize 16, it searches from tile
		/// (10,5); if that tile is open the result is (168, 88).
		/// </summary>
		public Vector2 GetCenterPixel()
		{
			// With no grid or zero size there is no middle to search, so one tile's size is used
			// on both axes.
			if (Tiles == null || width <= 0 || height <= 0)
				return new Vector2(tileSize, tileSize);

			if (centerOverride != null)
				return centerOverride.Value;

			Point point	= new Point(width / 2, height / 2);
			Point point2	= FindNearestOpenTile(point, Math.Max(width, height));

			return new Vector2((float) point2.X * tileSize + tileSize / 2f, (float) point2.Y * tileSize + tileSize / 2f);
		}

		/// <summary>
		/// Searches diamond rings of growing Manhattan distance around origin and returns the first
		/// tile CanPlaceAt accepts. If none is found within maxRadius, it returns the map middle
		/// without checking it.
		/// </summary>
		public Point FindNearestOpenTile(Point origin, int maxRadius = 12)
		{
			if (CanPlaceAt(origin))
				return origin;

			for (int i = 1; i <= maxRadius; i++)
			{
				for (int j = -i; j <= i; j++)
				{
					// The two points share x and split the remaining distance in y. For example,
					// i=2 and j=-1 give offset 1, so (x-1,y+1) and (x-1,y-1) are tested. At j=±i
					// the offset is 0, so the same point is tested twice.
					int offset	= i - Math.Abs(j);

					foreach (Point point in new Point[]
					             { new Point(origin.X + j, origin.Y + offset), new Point(origin.X + j, origin.Y - offset) })
					{
						if (CanPlaceAt(point))
							return point;
					}
				}
			}

			return new Point(width / 2, height / 2);
		}

		public void RecalculateLighting(Vector2 playerPosition, List<GameContext> units, Vector2? secondaryPosition = null, List<Vector2>? extraLights = null)
		{
			// In focused or preview mode the visibility and light state are left as they were.
			if (IsFocused() || IsPreview())
				return;

			// Only this frame's casts should count as visible, so every tile seen before is first
			// demoted to explored.
			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					if (Tiles2[i, j] == Tile.Visible)
						Tiles2[i, j] = Tile.Explored;
				}
			}

			// Cast radii are 6 for the player and the second point, 5 for units and 3 for extra
			// lights.
			CastFromPixel(playerPosition, 6);

			if (secondaryPosition != null)
				CastFromPixel(secondaryPosition.Value, 6);

			foreach (GameContext unit in units)
			{
				CastFromPixel(unit.Position, 5);
			}

			if (extraLights != null)
			{
				foreach (Vector2 vector in extraLights)
				{
					CastFromPixel(vector, 3);
				}
			}

			SpreadLight(3);

			// The fade-in step is scaled by MainGame.DefaultScale.
			float step	= 1.3f * MainGame.DefaultScale;

			for (int k = 0; k < width; k++)
			{
				for (int l = 0; l < height; l++)
				{
					switch (Tiles2[k, l])
					{
						case Tile.Visible:
							lightLevels[k, l]	= MathHelper.Clamp(lightLevels[k, l] + step, 0f, 1f);
							break;
						case Tile.Explored:
							// Because the clamp's minimum and maximum are both 0.5, explored tiles
							// always end at 0.5 whatever the step is.
							lightLevels[k, l]	= MathHelper.Clamp(lightLevels[k, l] - step, 0.5f, 0.5f);
							break;
						case Tile.Unexplored:
							lightLevels[k, l]	= 0.1f;
							break;
					}
				}
			}
		}

		private void CastFromPixel(Vector2 position, int radius)
		{
			// The cell comes from the pixel divided by tileSize, cast to int, which truncates
			// toward zero.
			int cellX	= (int) (position.X / tileSize);
			int cellY	= (int) (position.Y / tileSize);

			if (cellX < 0 || cellY < 0 || cellX >= width || cellY >= height)
				return;

			CastFromTile(cellX, cellY, radius);
		}

		/// <summary>
		/// Grows visibility outward breadth-first for up to steps rounds. It starts from every
		/// visible tile, including walls that MarkLit lit. Each round marks open, not-yet-visible
		/// neighbors as visible. The frontier and lit buffers are kept between calls and are only
		/// reallocated when the map size changes.
		/// </summary>
		private void SpreadLight(int steps)
		{
			if (steps <= 0 || Tiles2 == null)
				return;

			if (frontier == null || frontier.GetLength(0) != width || frontier.GetLength(1) != height)
			{
				frontier	= new bool[width, height];
				lit			= new bool[width, height];
			}

			bool[,] current	= frontier;
			bool[,] array		= lit;

			for (int i = 0; i < width; i++)
			{
				for (int j = 0; j < height; j++)
				{
					current[i, j]	= Tiles2[i, j] == Tile.Visible;
				}
			}

			// Each row of NeighborOffsets is read as an (x, y) offset.
			int[,] offsets		= NeighborOffsets;

			for (int k = 0; k < steps; k++)
			{
				// The next frontier is cleared so that only tiles lit in this round carry the
				// spread forward.
				Array.Clear(array);

				bool changed = false;

				for (int l = 0; l < width; l++)
				{
					for (int m = 0; m < height; m++)
					{
						if (!current[l, m])
							continue;

						for (int n = 0; n < offsets.GetLength(0); n++)
						{
							int x	= l + offsets[n, 0];
							int y	= m + offsets[n, 1];

							if (x < 0 || y < 0 || x >= width || y >= height || Tiles[x, y] != 0 || Tiles2[x, y] == Tile.Visible)
								continue;

							Tiles2[x, y]		= Tile.Visible;
							array[x, y]			= true;
							changed				= true;
						}
					}
				}

				if (!changed)
					break;

				// Tiles lit in this round become the frontier, and the old frontier buffer is
				// reused for the next round.
				bool[,]	swap	= array;
				array						= current;
				current						= swap;
			}
		}

		/// <summary>
		/// Lights the origin, then scans all eight octants from row 1 over the full slope range
		/// from 1 down to 0.
		/// </summary>
		private void CastFromTile(int originX, int originY, int radius)
		{
			MarkLit(originX, originY);

			for (int i = 0; i < 8; i++)
			{
				ScanOctant(originX, originY, 1, 1.0, 0.0, radius, i);
			}
		}

		private void MarkLit(int x, int y)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
				Tiles2[x, y]	= Tile.Visible;
		}

		private bool IsBlocking(int x, int y)
		{
			return x < 0 || y < 0 || x >= width || y >= height || Tiles[x, y] != 0;
		}

		/// <summary>
		/// Recursive shadowcasting over one octant. Row i walks dx from -i to 0 at dy=-i. Cells
		/// wholly outside the range from startSlope to endSlope are skipped, and the row stops once
		/// a cell's left edge is below endSlope.
		/// </summary>
		private void ScanOctant(int originX, int originY, int startRow, double startSlope, double endSlope, int radius, int octant)
		{
			if (startSlope < endSlope)
				return;

			for (int i = startRow; i <= radius; i++)
			{
				int blocked			= 0;
				double	nextStartSlope	= startSlope;
				int dx			= -i;
				int dy			= -i;

				while (dx <= 0)
				{
					int cellX			= originX + MapOctantX(dx, dy, octant);
					int cellY			= originY + MapOctantY(dx, dy, octant);
					// These are the slopes of the cell's corners. For example, dx=-2 and dy=-2
					// give leftSlope 2.5/1.5≈1.667 and rightSlope 1.5/2.5=0.6.
					double		leftSlope		= (dx - 0.5) / (dy + 0.5);
					double		rightSlope		= (dx + 0.5) / (dy - 0.5);

					if (!(rightSlope > startSlope))
					{
						if (leftSlope < endSlope)
							break;

						// The Manhattan limit makes the lit area a diamond. With radius 6, (-3,-3)
						// is lit but (-4,-3) is not.
						if (Math.Abs(dx) + Math.Abs(dy) <= radius)
							MarkLit(cellX, cellY);

						if (blocked == 1)
						{
							if (IsBlocking(cellX, cellY))
								nextStartSlope	= rightSlope;
							else
							{
								blocked	= 0;
								startSlope		= nextStartSlope;
							}
						}
						else if (IsBlocking(cellX, cellY) && i < radius)
						{
							// A wall after open cells ends the open run. Rows further out are
							// scanned recursively with the end slope narrowed to this wall's left
							// edge.
							blocked	= 1;
							ScanOctant(originX, originY, i + 1, startSlope, leftSlope, radius, octant);
							nextStartSlope	= rightSlope;
						}
					}

					dx++;
				}

				// If the row ends on a wall, the recursive calls have already covered the open
				// part beyond it.
				if (blocked != 0)
					break;
			}
		}

		/// <summary>
		/// Together with MapOctantY, this reflects octant-local (dx, dy) into grid offsets, one
		/// mapping per octant. Any octant outside 0 to 7 maps to 0.
		/// </summary>
		private int MapOctantX(int dx, int dy, int octant)
		{
			return octant switch
			{
				0	=> dx,
				1	=> dy,
				2	=> dy,
				3	=> dx,
				4	=> -dx,
				5	=> -dy,
				6	=> -dy,
				7	=> -dx,
				_	=> 0,
			};
		}

		private int MapOctantY(int dx, int dy, int octant)
		{
			return octant switch
			{
				0	=> dy,
				1	=> dx,
				2	=> -dx,
				3	=> -dy,
				4	=> -dy,
				5	=> -dx,
				6	=> dx,
				7	=> dy,
				_	=> 0,
			};
		}

		/// <summary>
		/// Needs a sprite batch that has been begun. It returns before touching the batch when
		/// there are no lights, no fog texture or no effect. Immediate mode makes each light's
		/// parameter values apply to its own draw.
		/// </summary>
		private void DrawLights(SpriteBatch spriteBatch)
		{
			Effect		effect	= MainGame.Instance().pixelTexture2?.LightEffect;
			Texture2D		texture2D	= fogTexture;

			if (lights.Count == 0 || texture2D == null || effect == null)
				return;

			// Parameter names come from LocalizedText, and any parameter the effect lacks is
			// skipped through ?.
			effect.Parameters[Localization.LocalizedText.LightEnabledParam()]?.SetValue(1f);
			effect.Parameters[Localization.LocalizedText.TintParam()]?.SetValue(Vector4.Zero);

			EffectParameter	effectParameter	= effect.Parameters[Localization.LocalizedText.UvMinParam()];
			EffectParameter	effectParameter2	= effect.Parameters[Localization.LocalizedText.UvMaxParam()];
			EffectParameter	effectParameter3	= effect.Parameters[Localization.LocalizedText.FrameParam()];
			EffectParameter	effectParameter4	= effect.Parameters[Localization.LocalizedText.LifetimeParam()];
			EffectParameter	effectParameter5	= effect.Parameters[Localization.LocalizedText.ColorStartParam()];
			EffectParameter	effectParameter6	= effect.Parameters[Localization.LocalizedText.VelocityParam()];
			EffectParameter	effectParameter7	= effect.Parameters[Localization.LocalizedText.ColorEndParam()];

			spriteBatch.End();
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, effect, MainGame.Instance().Camera.GetViewMatrix());

			for (int i = 0; i < lights.Count; i++)
			{
				LightInstance light	= lights[i];

				Microsoft.Xna.Framework.Vector2 uvMin;
				Microsoft.Xna.Framework.Vector2 uvMax;

				Camera.GetUvBounds(texture2D, light.Index, light.Variant, out uvMin, out uvMax);

				effectParameter?.SetValue(uvMin);
				effectParameter2?.SetValue(uvMax);
				effectParameter3?.SetValue(new Vector2(light.Index, light.Variant));
				effectParameter4?.SetValue(light.Lifetime);
				effectParameter7?.SetValue(light.ColorEnd);
				effectParameter5?.SetValue(light.ColorStart);
				effectParameter6?.SetValue(light.Velocity);

				Camera.DrawLight(spriteBatch, texture2D, light.Index, light.Variant, Color.White);
			}

			spriteBatch.End();

			// The light flag is switched off before the caller's drawing resumes in a deferred
			// batch with no effect.
			effect.Parameters[Localization.LocalizedText.LightEnabledParam()]?.SetValue(0f);
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, MainGame.Instance().Camera.GetViewMatrix());

		}

		/// <summary>
		/// Gives the default tint and strength unless HasOverride is true. In that case the biome
		/// picks the values, and the default branch covers every biome not listed.
		/// </summary>
		private void GetAmbientTint(out Color tint, out float strength)
		{
			tint	= new Color(176, 186, 205, 108);
			strength	= 0.55f;

			if (!HasOverride())
				return;

			switch (Biome)
			{
				case RoguelikeBiome.Ice:
					tint	= new Color(206, 226, 246, 118);
					strength	= 0.6f;
					break;
				case RoguelikeBiome.Desert:
					tint	= new Color(206, 180, 140, 96);
					strength	= 0.48f;
					break;
				case RoguelikeBiome.Water:
					tint	= new Color(190, 216, 226, 108);
					strength	= 0.56f;
					break;
				default:
					tint	= new Color(150, 130, 124, 118);
					strength	= 0.58f;
					break;
			}
		}
	}
}
