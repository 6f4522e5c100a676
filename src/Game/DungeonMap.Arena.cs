/*
 * Builds and decorates a square arena inside a larger tile grid, where tile value 0 is open floor,
 * 1 is a border band next to floor and 2 is solid fill. GenerateLayout (through Regenerate) or
 * ResetMap rewrites the block from column 8 and row 44, 74 tiles square, then rebuilds the 1-band
 * with MarkNearbyFloor and re-adds every 1 cell to ReservedCells. Decorate works on a separate
 * area around tile (22,18), opening a ring and placing sprites with a fixed seed so results
 * repeat. BuildBorder first commits pending floor with CommitPendingFloor, then clears lanes
 * leading to one to three gates whose columns come from GetGateColumn.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Boss;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

public partial class DungeonMap
{
	/// <summary>
	/// Runs only in preview mode. The fixed seed gives the same ring and sprites on every call, as
	/// long as the random draws below happen in the same order.
	/// </summary>
	internal void Decorate()
	{
		if (!IsPreview())
		{
			return;
		}
		Random random = new Random(20261111);
		Texture2D[] array = ProfileStore.K() switch
		{
			OptionMode.Mode1 => tileAtlas.cR(), 
			OptionMode.Mode2 => tileAtlas.cr(), 
			OptionMode.Mode3 => tileAtlas.cs(), 
			_ => tileAtlas.cQ(), 
		};
		// An empty or missing mode-specific set falls back to the default set, so flag is false
		// only when that set is also empty or Camera.lxw is set.
		if (array == null || array.Length == 0)
		{
			array = tileAtlas.cQ();
		}
		bool flag = !Camera.lxw && (((array != null) ? array.Length : 0) > 0);
		bool flag2 = !Camera.lxw && (tileAtlas.cq()?.Length ?? 0) > 0;
		particleSlots.Clear();
		contentTiles.Clear();
		if (MainGame.Instance().pixelTexture2?.cT()?.Length > 0)
		{
			// These bounds work out to columns 2 through min(width-3, 42) and rows 2 through 38.
			int num = Math.Max(2, 2);
			int num2 = Math.Min(width - 3, 42);
			int num3 = Math.Max(2, -2);
			int num4 = Math.Min(41, 38);
			int num5 = MainGame.Instance().pixelTexture2.cT().Length;
			for (int i = num; i <= num2; i++)
			{
				for (int j = num3; j <= num4; j++)
				{
					Point point = new Point(i, j);
					// A cell is considered only if it is a reserved 1 tile or is already in
					// clearedCells, so a second call reaches the ring cells it opened before.
					if ((Tiles[i, j] != 1 || !ReservedCells.Contains(point)) && !clearedCells.Contains(point))
					{
						continue;
					}
					if (IsInSafeZone(i, j))
					{
						continue;
					}
					float num6 = Vector2.Distance(new Vector2(i, j), new Vector2(22f, 18f));
					// Opens the band 13.5 to 18 tiles from (22,18). For example, cell (22,3) is 15
					// away and gets opened, while (22,5) is 13 away and is left alone.
					if (!(num6 < 13.5f) && !(num6 > 18f))
					{
						Tiles[i, j] = 0;
						ReservedCells.Remove(point);
						clearedCells.Add(point);
						if (random.NextDouble() <= 0.65)
						{
							contentTiles.Add(point);
							particleSlots.Add((point, random.Next(num5), 0.52f + (float)random.NextDouble() * 0.28f));
						}
						else
						{
							// Two draws are used here because the other branch also uses two (Next
							// and NextDouble). This keeps later cells getting the same random
							// values whichever branch ran.
							random.Next();
							random.Next();
						}
					}
				}
			}
			particleSlots.Sort(DelegateCache.Instance.CompareWeightedByDiagonal);
			// The area reaches 5 tiles past the loop on each side. With num2 = 42 it covers
			// columns -3 up to 47, and MarkNearbyFloor clamps it to the grid. The loop below
			// re-reserves the 1 cells in that same area.
			MarkNearbyFloor(num - 5, num3 - 5, num2 - num + 11, num4 - num3 + 11);
			for (int k = Math.Max(0, num - 5); k <= Math.Min(width - 1, num2 + 5); k++)
			{
				for (int l = Math.Max(0, num3 - 5); l <= Math.Min(height - 1, num4 + 5); l++)
				{
					if (Tiles[k, l] == 1)
					{
						ReservedCells.Add(new Point(k, l));
					}
				}
			}
		}
		int num7 = Math.Max(0, -3);
		int num8 = Math.Min(width - 1, 47);
		int num9 = Math.Max(0, -7);
		int num10 = Math.Min(41, 43);
		for (int m = num7; m <= num8; m++)
		{
			for (int n = num9; n <= num10; n++)
			{
				if (!IsInSafeZone(m, n))
				{
					Point point2 = new Point(m, n);
					float num11 = Vector2.Distance(new Vector2(m, n), new Vector2(22f, 18f));
					if (Tiles[m, n] == 1)
					{
						// Picks wall cells that have open floor within 4 but not within 2, the
						// outer layer of the band. These cells leave ReservedCells and get a 55%
						// chance of an actor sprite.
						if (!HasNearbyOpening(m, n, 2) && HasNearbyOpening(m, n, 4))
						{
							if (!ambientCells.Contains(point2))
							{
								ambientCells.Add(point2);
							}
							ReservedCells.Remove(point2);
							if (flag && random.NextDouble() <= 0.55)
							{
								Texture2D texture2D = array[random.Next(array.Length)];
								// Sprite cS is drawn at scale 1.9 and every other sprite at 1.32.
								// The same rule is used in GenerateLayout.
								float num12 = ((texture2D == tileAtlas.cS()) ? 1.9f : 1.32f);
								actorInfo[point2] = (texture2D, num12, true, default(Color));
							}
							else
							{
								actorInfo.Remove(point2);
							}
						}
						else if (num11 <= 15f && ReservedCells.Contains(point2) && random.NextDouble() <= 0.12)
						{
							Textures[point2] = PickRandomSprite(random);
						}
					}
					else
					{
						// Open cells more than 12 from (22,18) are skipped. Those between 11.2 and
						// 12 fall in neither branch below, so nothing is placed there.
						if (Tiles[m, n] != 0 || (double)num11 > 12.0)
						{
							continue;
						}
						if ((double)num11 >= 10.1 && (double)num11 <= 11.2)
						{
							// All three values are drawn before the test, so each cell in this
							// band uses three draws whether or not something gets placed.
							bool flag3 = random.NextDouble() <= 0.1;
							int num13 = random.Next(3);
							int num14 = random.Next(1000);
							if (flag3 && flag2 && !HasContent(point2))
							{
								Color green = num13 switch
								{
									0 => new Color(255, 60, 50), 
									1 => new Color(190, 80, 255), 
									_ => new Color(90, 255, 110), 
								};
								actorInfo[point2] = (tileAtlas.cq()[num14 % tileAtlas.cq().Length], 0.96f, false, green);
							}
						}
						else if ((double)num11 < 10.1)
						{
							bool flag4 = random.NextDouble() <= 0.1;
							int num15 = random.Next(6);
							Texture2D texture2D2;
							if (flag4 && !HasContent(point2) && (texture2D2 = num15 switch
							{
								0 => tileAtlas.aI(), 
								1 => tileAtlas.ai(), 
								2 => tileAtlas.aJ(), 
								3 => tileAtlas.aj(), 
								4 => tileAtlas.aK(), 
								_ => tileAtlas.ak(), 
							}) != null)
							{
								featureSprites[point2] = texture2D2;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns the same 74×74 block, starting at column 8 and row 44, that ResetMap and
	/// GenerateLayout rewrite.
	/// </summary>
	[SpecialName]
	public Rectangle Bounds()
	{
		return new Rectangle(8, 44, 74, 74);
	}

	public void Regenerate(int seed)
	{
		// Order matters: the layout is built first, and then BuildRoomBounds and BuildEdgeFlags
		// run on the new tiles.
		if (IsPreview())
		{
			GenerateLayout(seed);
			BuildRoomBounds();
			BuildEdgeFlags();
		}
	}

	public Vector2 GetGatePosition(bool left)
	{
		// Returns the pixel center of tile column 39 or 51 in row 81, which is 6 columns either
		// side of the arena center.
		return new Vector2((45 + (left ? -6 : 6) + 0.5f) * tileSize, 81.5f * tileSize);
	}

	public void ResetMap()
	{
		if (!IsPreview())
		{
			return;
		}
		// Resets the block to solid 2, carves an open disc of radius 12 around (45,81) and sets
		// two five-cell plus shapes of 1 tiles at (45,75) and (45,87).
		ambientCells.RemoveAll(DelegateCache.Instance.IsInPlayArea);
		for (int i = 8; i < 82; i++)
		{
			for (int num = 44; num < 118; num++)
			{
				Point item = new Point(i, num);
				Tiles[i, num] = 2;
				ReservedCells.Remove(item);
				Textures.Remove(item);
				OverlayTextures.Remove(item);
				actorInfo.Remove(item);
				occupied.Remove(item);
				featureSprites.Remove(item);
			}
		}
		for (int j = 33; j <= 57; j++)
		{
			for (int k = 69; k <= 93; k++)
			{
				int num2 = j - 45;
				int num3 = k - 81;
				// The bounds 33..57 and 69..93 are exactly center ±12, so this test alone sets the
				// disc's shape.
				if (num2 * num2 + num3 * num3 <= 144)
				{
					Tiles[j, k] = 0;
				}
			}
		}
		(int, int)[] array = new (int, int)[2]
		{
			(0, -6),
			(0, 6)
		};
		foreach (var (num4, num5) in array)
		{
			for (int l = -1; l <= 1; l++)
			{
				for (int num6 = -1; num6 <= 1; num6++)
				{
					if (Math.Abs(l) + Math.Abs(num6) <= 1)
					{
						Tiles[45 + num4 + l, 81 + num5 + num6] = 1;
					}
				}
			}
		}
		MarkNearbyFloor(8, 44, 74, 74);
		for (int m = 8; m < 82; m++)
		{
			for (int n = 44; n < 118; n++)
			{
				if (Tiles[m, n] == 1)
				{
					ReservedCells.Add(new Point(m, n));
				}
			}
		}
		for (int num7 = 33; num7 <= 57; num7++)
		{
			for (int num8 = 69; num8 <= 93; num8++)
			{
				if (Tiles[num7, num8] != 0)
				{
					continue;
				}
				int num9 = num7 - 45;
				int num10 = num8 - 81;
				// Marks a sparse set of cells in the outer ring, at distance between 11 and 12.
				// For example, (33,81) has squared distance 144 and 3·33+5·81 = 504, which is
				// divisible by 7, so it is added to occupied.
				if (num9 * num9 + num10 * num10 >= 121 && (num7 * 3 + num8 * 5) % 7 == 0)
				{
					occupied.Add(new Point(num7, num8));
				}
			}
		}
		SetOrigin(new Vector2(45.5f * (float)tileSize, 81.5f * (float)tileSize));
		SetZoom(12 * tileSize);
		centerOverride = new Vector2(45 * tileSize + (float)tileSize / 2f, 81 * tileSize + (float)tileSize / 2f);
		BuildRoomBounds();
		BuildEdgeFlags();
	}

	/// <summary>
	/// Carves a random cave from seed, closes any open pockets that cannot be reached from the
	/// center, sorts wall cells into an ambient band or solid fill, scatters decorations, and picks
	/// up to ten AltRects cells.
	/// </summary>
	private void GenerateLayout(int seed)
	{
		GenerationContext context = default(GenerationContext);
		context.Owner = this;
		context.Rng = new Random(seed);
		bool flag = ProfileStore.l();
		ambientCells.RemoveAll(DelegateCache.Instance.IsWithinBounds);
		for (int i = 8; i < 82; i++)
		{
			for (int num = 44; num < 118; num++)
			{
				Point item = new Point(i, num);
				Tiles[i, num] = 2;
				ReservedCells.Remove(item);
				Textures.Remove(item);
				OverlayTextures.Remove(item);
				actorInfo.Remove(item);
				occupied.Remove(item);
				featureSprites.Remove(item);
			}
		}
		float num2 = 10f + (float)context.Rng.NextDouble() * 3f;
		CarveEllipse(45f, 81f, num2 * (0.85f + (float)context.Rng.NextDouble() * 0.4f), num2 * (0.85f + (float)context.Rng.NextDouble() * 0.4f), ref context);
		int num3 = context.Rng.Next(6, 10);
		for (int j = 0; j < num3; j++)
		{
			float num4 = 6f + (float)context.Rng.NextDouble() * 6f;
			float num5 = (float)(context.Rng.NextDouble() * Math.PI * 2.0);
			// The distance is capped at 31 - num4, so a side room's center distance plus its base
			// radius stays 3 tiles inside radius 34.
			float num6 = 8f + (float)context.Rng.NextDouble() * (34f - num4 - 3f - 8f);
			float num7 = 45f + MathF.Cos(num5) * num6;
			float num8 = 81f + MathF.Sin(num5) * num6;
			CarveEllipse(num7, num8, num4 * (0.8f + (float)context.Rng.NextDouble() * 0.5f), num4 * (0.8f + (float)context.Rng.NextDouble() * 0.5f), ref context);
			float num9 = 2.5f + (float)context.Rng.NextDouble() * 1.2f;
			// With a room 20 tiles out, this gives 31 steps about 0.65 tiles apart. That spacing
			// is smaller than the corridor radius of 2.5 to 3.7, so the circles join into an
			// unbroken tunnel.
			int num10 = (int)(num6 * 1.5f) + 1;
			for (int k = 0; k <= num10; k++)
			{
				float num11 = (float)k / (float)num10;
				CarveEllipse(45f + (num7 - 45f) * num11, 81f + (num8 - 81f) * num11, num9, num9, ref context);
			}
		}
		int num12 = context.Rng.Next(3, 6);
		for (int l = 0; l < num12; l++)
		{
			float num13 = 2f + (float)context.Rng.NextDouble() * 2.5f;
			CarveRandomBlob(num13, 8f, 34f - num13 - 8f, ref context);
		}
		int num14 = context.Rng.Next(2, 4);
		for (int m = 0; m < num14; m++)
		{
			CarveRandomBlob(1.5f + (float)context.Rng.NextDouble() * 1f, 7f, 17f, ref context);
		}
		if (flag)
		{
			int num15 = context.Rng.Next(10, 15);
			for (int n = 0; n < num15; n++)
			{
				CarveRandomBlob(1.2f + (float)context.Rng.NextDouble() * 1.8f, 7f, 29f, ref context);
			}
		}
		HashSet<Point> hashSet = new HashSet<Point>();
		Queue<Point> queue = new Queue<Point>();
		Point point = new Point(45, 81);
		// The center is forced open so that the search from it always has a starting cell.
		Tiles[point.X, point.Y] = 0;
		hashSet.Add(point);
		queue.Enqueue(point);
		while (queue.Count > 0)
		{
			Point point2 = queue.Dequeue();
			Point[] array = new Point[4]
			{
				new Point(point2.X + 1, point2.Y),
				new Point(point2.X - 1, point2.Y),
				new Point(point2.X, point2.Y + 1),
				new Point(point2.X, point2.Y - 1)
			};
			foreach (Point point3 in array)
			{
				if (point3.X >= 8 && point3.Y >= 44 && point3.X < 82 && point3.Y < 118 && Tiles[point3.X, point3.Y] == 0 && hashSet.Add(point3))
				{
					queue.Enqueue(point3);
				}
			}
		}
		FloodQueue flood = default(FloodQueue);
		flood.Seen = new HashSet<Point>();
		flood.Pending = new Queue<Point>();
		for (int num16 = 8; num16 < 82; num16++)
		{
			for (int num17 = 44; num17 < 118; num17++)
			{
				// Open cells the center search did not reach are turned into 1 tiles, so every
				// remaining 0 is connected to (45,81) by a four-way path.
				if (Tiles[num16, num17] == 0 && !hashSet.Contains(new Point(num16, num17)))
				{
					Tiles[num16, num17] = 1;
				}
			}
		}
		MarkNearbyFloor(8, 44, 74, 74);
		for (int num18 = 8; num18 < 82; num18++)
		{
			for (int num19 = 44; num19 < 118; num19++)
			{
				if (Tiles[num18, num19] == 1)
				{
					ReservedCells.Add(new Point(num18, num19));
				}
			}
		}
		for (int num20 = 8; num20 < 82; num20++)
		{
			EnqueueIfOpen(num20, 44, ref context, ref flood);
			EnqueueIfOpen(num20, 117, ref context, ref flood);
		}
		for (int num21 = 44; num21 < 118; num21++)
		{
			EnqueueIfOpen(8, num21, ref context, ref flood);
			EnqueueIfOpen(81, num21, ref context, ref flood);
		}
		// Spreads through non-open cells, four-way and within the block, from the edge cells
		// queued above. Every cell reached is recorded in flood.Seen.
		while (flood.Pending.Count > 0)
		{
			Point point4 = flood.Pending.Dequeue();
			Point[] array2 = new Point[4]
			{
				new Point(point4.X + 1, point4.Y),
				new Point(point4.X - 1, point4.Y),
				new Point(point4.X, point4.Y + 1),
				new Point(point4.X, point4.Y - 1)
			};
			foreach (Point point5 in array2)
			{
				if (point5.X >= 8 && point5.Y >= 44 && point5.X < 82 && point5.Y < 118 && Tiles[point5.X, point5.Y] != 0 && flood.Seen.Add(point5))
				{
					flood.Pending.Enqueue(point5);
				}
			}
		}
		for (int num22 = 8; num22 < 82; num22++)
		{
			for (int num23 = 44; num23 < 118; num23++)
			{
				Point point6 = new Point(num22, num23);
				if (Tiles[num22, num23] != 1 || !flood.Seen.Contains(point6))
				{
					continue;
				}
				bool flag2 = false;
				for (int num24 = -2; num24 <= 2 && !flag2; num24++)
				{
					for (int num25 = -2; num25 <= 2 && !flag2; num25++)
					{
						int num26 = num22 + num24;
						int num27 = num23 + num25;
						if (num26 >= 0 && num27 >= 0 && num26 < width && num27 < height && Tiles[num26, num27] == 0)
						{
							flag2 = true;
						}
					}
				}
				// A seen 1 tile with open floor within the 5×5 square around it joins
				// ambientCells. A seen 1 tile without that is set back to solid 2. Both leave
				// ReservedCells.
				if (flag2)
				{
					ambientCells.Add(point6);
					ReservedCells.Remove(point6);
				}
				else
				{
					Tiles[num22, num23] = 2;
					ReservedCells.Remove(point6);
				}
			}
		}
		Texture2D[] obj = ((tileAtlas.cp() != null && tileAtlas.cp().Length != 0) ? tileAtlas.cp() : tileAtlas.ah());
		Texture2D[] array3 = ProfileStore.K() switch
		{
			OptionMode.Mode1 => tileAtlas.cR(), 
			OptionMode.Mode2 => tileAtlas.cr(), 
			OptionMode.Mode3 => tileAtlas.cs(), 
			_ => tileAtlas.cQ(), 
		};
		if (array3 == null || array3.Length == 0)
		{
			array3 = tileAtlas.cQ();
		}
		bool flag6 = !Camera.lxw && ((array3 != null) ? array3.Length : 0) > 0;
		bool flag7 = !Camera.lxw && (tileAtlas.cq()?.Length ?? 0) > 0;
		int num28;
		bool flag3;
		// Takes a copy of ambientCells only when flag6 is set. The test below checks flag6 before
		// touching hashSet2, so the null case is never read.
		HashSet<Point> hashSet2 = flag6 ? new HashSet<Point>(ambientCells) : null;
		for (int num29 = 8; num29 < 82; num29++)
		{
			for (int num30 = 44; num30 < 118; num30++)
			{
				Point point7 = new Point(num29, num30);
				if (Tiles[num29, num30] == 1)
				{
					if (flag6 && hashSet2.Contains(point7) && context.Rng.NextDouble() <= 0.7)
					{
						Texture2D texture2D = array3[context.Rng.Next(array3.Length)];
						float num31 = ((texture2D == tileAtlas.cS()) ? 1.9f : 1.32f);
						actorInfo[point7] = (texture2D, num31, true, default(Color));
					}
					else if (ReservedCells.Contains(point7) && context.Rng.NextDouble() <= 0.03)
					{
						Textures[point7] = PickRandomSprite(context.Rng);
					}
				}
				if (Tiles[num29, num30] != 0)
				{
					continue;
				}
				num28 = 0;
				flag3 = false;
				for (int num32 = -1; num32 <= 1; num32++)
				{
					for (int num33 = -1; num33 <= 1; num33++)
					{
						if (num32 != 0 || num33 != 0)
						{
							int num34 = num29 + num32;
							int num35 = num30 + num33;
							bool flag4 = num34 >= 0 && num35 >= 0 && num34 < width && num35 < height;
							if (flag4 && Tiles[num34, num35] == 0)
							{
								num28++;
							}
							if (flag4 && Tiles[num34, num35] == 1 && (num32 == 0 || num33 == 0))
							{
								flag3 = true;
							}
						}
					}
				}
				int num36 = Math.Abs(num29 - 45);
				num3 = Math.Abs(num30 - 81);
				// A tile within Chebyshev distance 6 of the center is excluded from the first
				// three placements. The last branch does not check this.
				bool flag5 = Math.Max(num36, num3) <= 6;
				// The random tests in this chain short-circuit, so how many values a cell draws
				// depends on which branch it reaches.
				if (flag3 && (num29 * 3 + num30 * 5) % 9 == 0 && !flag5)
				{
					occupied.Add(point7);
				}
				else if (num28 == 8 && !flag5 && flag7 && context.Rng.NextDouble() <= 0.03)
				{
					Color green2 = context.Rng.Next(3) switch
					{
						0 => new Color(255, 60, 50), 
						1 => new Color(190, 80, 255), 
						_ => new Color(90, 255, 110), 
					};
					actorInfo[point7] = (tileAtlas.cq()[context.Rng.Next(tileAtlas.cq().Length)], 0.96f, false, green2);
				}
				else if (num28 == 8 && !flag5 && obj != null && obj.Length != 0 && context.Rng.NextDouble() <= 0.035)
				{
					OverlayTextures[point7] = obj[context.Rng.Next(obj.Length)];
				}
				else
				{
					if (context.Rng.NextDouble() > 0.12)
					{
						continue;
					}
					int num37 = context.Rng.Next(6);
					Texture2D texture2D2;
					if ((texture2D2 = num37 switch
					{
						0 => tileAtlas.aI(), 
						1 => tileAtlas.ai(), 
						2 => tileAtlas.aJ(), 
						3 => tileAtlas.aj(), 
						4 => tileAtlas.aK(), 
						_ => tileAtlas.ak(), 
					}) != null)
					{
						featureSprites[point7] = texture2D2;
					}
				}
			}
		}
		AltRects.Clear();
		for (int num38 = 0; num38 < 10; num38++)
		{
			// Sends ten rays spaced 36 degrees apart, each turned by up to 0.3 radians. Each ray
			// walks inward from radius 33 to 4 and takes the first open, empty cell not already
			// taken, so there are at most ten entries.
			float num39 = (float)Math.PI * 2f * (float)num38 / 10f + (float)context.Rng.NextDouble() * 0.3f;
			for (float num40 = 33f; num40 >= 4f; num40 -= 1f)
			{
				int num41 = 45 + (int)Math.Round(Math.Cos(num39) * (double)num40);
				int num42 = 81 + (int)Math.Round(Math.Sin(num39) * (double)num40);
				Point point8 = new Point(num41, num42);
				if (num41 >= 0 && num42 >= 0 && num41 < width && num42 < height && Tiles[num41, num42] == 0 && !HasContent(point8) && !AltRects.ContainsKey(point8))
				{
					AltRects[point8] = new Rectangle(num41 * tileSize, num42 * tileSize, tileSize, tileSize);
					break;
				}
			}
		}
		if (AltRects.Count == 0)
		{
			// If no ray found a cell, (48,81) is used, which is 3 columns right of the center.
			Point point9 = new Point(48, 81);
			AltRects[point9] = new Rectangle(point9.X * tileSize, point9.Y * tileSize, tileSize, tileSize);
		}
		SetOrigin(new Vector2(45.5f * (float)tileSize, 81.5f * (float)tileSize));
		SetZoom(34f * (float)tileSize);
		// The camera center moves down 5 rows when ProfileStore.l() is true.
		int num43 = (flag ? 86 : 81);
		centerOverride = new Vector2(45 * tileSize + (float)tileSize / 2f, num43 * tileSize + (float)tileSize / 2f);
	}

	/// <summary>
	/// Turns every solid 2 tile within Chebyshev distance 4 of an open tile in the clamped area
	/// into 1. It only changes 2 to 1 and never creates new 0 tiles, so the scan order does not
	/// change the result.
	/// </summary>
	private void MarkNearbyFloor(int areaX, int areaY, int areaWidth, int areaHeight)
	{
		int num = Math.Min(width, areaX + areaWidth);
		int num2 = Math.Min(height, areaY + areaHeight);
		for (int i = Math.Max(0, areaX); i < num; i++)
		{
			for (int j = Math.Max(0, areaY); j < num2; j++)
			{
				if (Tiles[i, j] != 0)
				{
					continue;
				}
				for (int k = -4; k <= 4; k++)
				{
					for (int l = -4; l <= 4; l++)
					{
						int num3 = i + k;
						int num4 = j + l;
						if (num3 >= 0 && num4 >= 0 && num3 < width && num4 < height && Tiles[num3, num4] == 2)
						{
							Tiles[num3, num4] = 1;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Tries the state checks in a fixed order of priority. Whichever branch runs, a null preferred
	/// texture falls back to pixelTexture2.A for the tile's value.
	/// </summary>
	internal Texture2D GetTileTexture(int x, int y)
	{
		if (IsFlipped())
		{
			return GetFloorTexture(x, y) ?? MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
		}
		if (HasOverride())
		{
			return GetBackground() ?? MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
		}
		if (IsFocused())
		{
			return PickOverlayTexture(x, y) ?? MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
		}
		if (IsDiscovered())
		{
			return PickFloorTexture(x, y) ?? MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
		}
		if (IsReady())
		{
			return PickWallTexture(x, y) ?? MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
		}
		return MainGame.Instance().pixelTexture2.A(GetValue(x, y), x, y);
	}

	/// <summary>
	/// Uses one random draw only when aH has entries. The aF fallback uses none, which shifts later
	/// values from a seeded Random.
	/// </summary>
	private Texture2D PickRandomSprite(Random random)
	{
		Texture2D[] array = tileAtlas.aH();
		if (array != null && array.Length != 0)
		{
			return array[random.Next(array.Length)];
		}
		return tileAtlas.aF();
	}

	/// <summary>
	/// Each flag is true when the neighbor on that side (above, below, left, right) is not open
	/// floor or lies off the grid. Four or zero such sides, and any mix not listed below, use a
	/// fixed rectangle. The two cases with a side below also flip the sprite vertically.
	/// </summary>
	private Rectangle GetWallSource(int x, int y, out SpriteEffects effects)
	{
		effects = SpriteEffects.None;
		bool num = y <= 0 || Tiles[x, y - 1] != 0;
		bool flag = y >= height - 1 || Tiles[x, y + 1] != 0;
		bool flag2 = x <= 0 || Tiles[x - 1, y] != 0;
		bool flag3 = x >= width - 1 || Tiles[x + 1, y] != 0;
		int num2 = (num ? 1 : 0) + (flag ? 1 : 0) + (flag2 ? 1 : 0) + (flag3 ? 1 : 0);
		if (num2 == 4)
		{
			return Atlas.isu[8];
		}
		if (num2 == 0)
		{
			return Atlas.isu[1];
		}
		if (num && flag && !flag3 && !flag2)
		{
			return Atlas.isu[2];
		}
		if (flag3 && flag2 && !num && !flag)
		{
			return Atlas.isu[3];
		}
		if (num && flag2 && !flag && !flag3)
		{
			return Atlas.isu[4];
		}
		if (num && flag3 && !flag && !flag2)
		{
			return Atlas.isu[5];
		}
		if (flag && flag2 && !num && !flag3)
		{
			effects = SpriteEffects.FlipVertically;
			return Atlas.isu[6];
		}
		if (flag && flag3 && !num && !flag2)
		{
			effects = SpriteEffects.FlipVertically;
			return Atlas.isu[7];
		}
		return Atlas.isu[1];
	}

	/// <summary>
	/// Returns true only for an in-grid open tile (value 0) with no content. HasContent is checked
	/// before the bounds.
	/// </summary>
	public bool CanPlaceAt(Point cell)
	{
		if (HasContent(cell))
		{
			return false;
		}
		if (cell.X >= 0 && cell.Y >= 0 && cell.X < width && cell.Y < height)
		{
			return Tiles[cell.X, cell.Y] == 0;
		}
		return false;
	}

	/// <summary>
	/// One gate uses column 44. Two gates use 41 and 47. Three gates use 41, 44 and 47, and any
	/// index past 1 also maps to 47.
	/// </summary>
	private static int GetGateColumn(int index, int count)
	{
		if (count <= 1)
		{
			return 44;
		}
		if (count == 2)
		{
			return (index != 0) ? 47 : 41;
		}
		switch (index)
		{
		case 1:
			return 44;
		case 0:
			return 41;
		default:
			return 47;
		}
	}

	public Vector2 GetGateCenter(int index, int count)
	{
		// Row 13.5 is the center of gate row 13, which BuildBorder clears around each gate column.
		return new Vector2(((float)GetGateColumn(index, count) + 0.5f) * (float)tileSize, 13.5f * (float)tileSize);
	}

	/// <summary>
	/// Does nothing outside preview or when Tiles is null. The gate count is clamped to 1..3 after
	/// pending floor has been committed.
	/// </summary>
	public void BuildBorder(int gateCount)
	{
		if (!IsPreview() || Tiles == null)
		{
			return;
		}
		CommitPendingFloor();
		gateCount = Math.Max(1, Math.Min(3, gateCount));
		for (int i = 24; i <= 29; i++)
		{
			for (int j = 43; j <= 45; j++)
			{
				// ClearCell is called with the column first: this clears columns 43 to 45 across
				// rows 24 to 29.
				ClearCell(j, i);
			}
		}
		// A center lane is cut for one or three gates, and two side lanes are cut for two or three
		// gates.
		bool flag = gateCount != 2;
		bool flag2 = gateCount >= 2;
		for (int k = 0; k <= 10; k++)
		{
			int num = 23 - k;
			if (flag)
			{
				for (int l = 43; l <= 45; l++)
				{
					ClearCell(l, num);
				}
			}
			if (!flag2)
			{
				continue;
			}
			// The side lanes move apart as k grows: offset 0 at k=0, 1 at k=1..2, 2 at k=3..5 and
			// 3 from k=6. So from row 17 they run along columns 41 and 47, the side gate columns.
			int num2 = Math.Min(3, k / 3 + ((k > 0) ? 1 : 0));
			int num3 = 44 - num2;
			int num4 = 44 + num2;
			for (int m = -1; m <= 1; m++)
			{
				ClearCell(num3 + m, num);
				ClearCell(num4 + m, num);
			}
		}
		for (int n = 0; n < gateCount; n++)
		{
			int num5 = GetGateColumn(n, gateCount);
			for (int num6 = -1; num6 <= 1; num6++)
			{
				for (int num7 = -1; num7 <= 1; num7++)
				{
					ClearCell(num5 + num6, 13 + num7);
				}
			}
		}
	}

	public void CommitPendingFloor()
	{
		// Each pending cell becomes a reserved 1 tile, and the set is emptied so the next call
		// does nothing until new cells are added.
		if (ClearedCells.Count == 0)
		{
			return;
		}
		foreach (Point item in ClearedCells)
		{
			Tiles[item.X, item.Y] = 1;
			ReservedCells.Add(item);
		}
		ClearedCells.Clear();
	}
}
