/*
 * Computes where decorative props go on a grid in which zero cells act as blockers. A multi-source
 * breadth-first pass over eight neighbours records each cell's step distance to the nearest zero
 * cell. Value-1 cells at distance 2 to 4 get hash-gated attempts at small "soft" clusters. A
 * staggered lattice of cells at distance 5 or more then gets larger "hard" clusters. Each attempt
 * is rejected if its screen rectangle overlaps a blocker tile or if it lies within one cell of an
 * earlier prop. Hash depends only on cell coordinates, so the same map always yields the same
 * sorted list.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Microsoft.Xna.Framework;

namespace App.Rendering;

internal static class PropPlacer
{
	/// <summary>
	/// SourceRect comes from the variant: only variants 2, 3 and 4 get a crop, and every other
	/// variant gets null.
	/// </summary>
	internal readonly struct PlacedProp
	{
		public readonly Point Position;

		public readonly Rectangle Bounds;

		public readonly int SizeTier;

		public readonly Rectangle? SourceRect;

		public readonly int Depth;

		public PlacedProp(Point cell, Rectangle bounds, int variant, int ySort)
		{
			Position = cell;
			Bounds = bounds;
			SizeTier = variant;
			SourceRect = GetVariantSourceRect(variant);
			Depth = ySort;
		}
	}

	private struct PlacementState
	{
		public int[,] Distances;

		public List<Rectangle> Blockers;

		public List<PlacedProp> Placements;
	}

	/// <summary>
	/// Projects a cell to a screen rectangle. For x=1, y=0: centre X 212, base Y 240, half-width
	/// 254, giving left -42, top -240, width 508 and height 720.
	/// </summary>
	internal static Rectangle TileBounds(int x, int y)
	{
		int num = 424;
		int num2 = 240;
		int num3 = (x - y) * num / 2;
		int num4 = (x + y + 1) * num2 / 2;
		int num5 = num * 3 / 5;
		return new Rectangle(num3 - num5, num4 - num2 * 2, num5 * 2, num2 * 3);
	}

	internal static string GetSpriteName(int variant)
	{
		return variant switch
		{
			1 => StringTable.aNY(), 
			2 => StringTable.aNy(), 
			3 => StringTable.aNZ(), 
			4 => StringTable.aNz(), 
			_ => StringTable.anA(), 
		};
	}

	internal static Vector2 GetOrigin(int variant)
	{
		return variant switch
		{
			1 => new Vector2(0.91f, 0.48f), 
			2 => new Vector2(0.94f, 0.68f), 
			3 => new Vector2(0.94f, 0.63f), 
			4 => new Vector2(0.94f, 0.4f), 
			_ => new Vector2(0.87f, 0.43f), 
		};
	}

	private static Rectangle? GetVariantSourceRect(int variant)
	{
		return variant switch
		{
			2 => new Rectangle(9, 542, 1236, 637), 
			3 => new Rectangle(31, 396, 1193, 765), 
			4 => new Rectangle(74, 50, 1110, 1159), 
			_ => null, 
		};
	}

	/// <summary>
	/// Returns an empty list when the map is null or holds no zero cell.
	/// </summary>
	internal static List<PlacedProp> GeneratePlacements(int[,] map)
	{
		PlacementState attemptedLayouts = default(PlacementState);
		attemptedLayouts.Placements = new List<PlacedProp>();
		if (map == null)
		{
			return attemptedLayouts.Placements;
		}
		int length = map.GetLength(0);
		int length2 = map.GetLength(1);
		attemptedLayouts.Blockers = new List<Rectangle>();
		attemptedLayouts.Distances = new int[length, length2];
		Queue<Point> queue = new Queue<Point>();
		for (int i = 0; i < length2; i++)
		{
			for (int j = 0; j < length; j++)
			{
				if (map[j, i] == 0)
				{
					attemptedLayouts.Blockers.Add(TileBounds(j, i));
					queue.Enqueue(new Point(j, i));
				}
				else
				{
					attemptedLayouts.Distances[j, i] = int.MaxValue;
				}
			}
		}
		if (attemptedLayouts.Blockers.Count == 0)
		{
			return attemptedLayouts.Placements;
		}
		Point[] array = new Point[8]
		{
			new Point(1, 0),
			new Point(-1, 0),
			new Point(0, 1),
			new Point(0, -1),
			new Point(1, 1),
			new Point(1, -1),
			new Point(-1, 1),
			new Point(-1, -1)
		};
		while (queue.Count > 0)
		{
			Point point = queue.Dequeue();
			Point[] array2 = array;
			foreach (Point point2 in array2)
			{
				int num = point.X + point2.X;
				int num2 = point.Y + point2.Y;
				// The queue is FIFO and each step adds 1, so a cell's first assignment is already
				// minimal. The strict comparison also stops a cell from being enqueued twice.
				if (num >= 0 && num2 >= 0 && num < length && num2 < length2 && attemptedLayouts.Distances[num, num2] > attemptedLayouts.Distances[point.X, point.Y] + 1)
				{
					attemptedLayouts.Distances[num, num2] = attemptedLayouts.Distances[point.X, point.Y] + 1;
					queue.Enqueue(new Point(num, num2));
				}
			}
		}
		for (int k = 2; k <= 4; k++)
		{
			for (int l = 0; l < length2; l++)
			{
				for (int m = 0; m < length; m++)
				{
					if (attemptedLayouts.Distances[m, l] != k || map[m, l] != 1)
					{
						continue;
					}
					uint num3 = Hash(m, l);
					// Distance-2 cells are tried 80% of the time and distance-3 and 4 cells 40%.
					// Distance 2 picks variant 2 or 3, while the others pick from 0 to 4.
					if (num3 % 100 < ((k == 2) ? 80u : 40u))
					{
						float num4 = (float)((num3 >> 16) & 0xFF) / 255f;
						int variant = ((k == 2) ? ((int)(2 + ((num3 >> 8) % 2))) : ((int)((num3 >> 8) % 5)));
						float baseScale = ((k == 2) ? (0.65f + num4 * 0.13f) : (0.9f + num4 * 0.4f));
						if (!TryPlaceCluster(m, l, variant, baseScale, soft: true, ref attemptedLayouts))
						{
							// If the first choice collides, a smaller variant 2 or 3 cluster at
							// scale 0.62 is tried on the same cell.
							TryPlaceCluster(m, l, 2 + (int)((num3 >> 8) % 2), 0.62f, soft: true, ref attemptedLayouts);
						}
					}
				}
			}
		}
		for (int n = 2; n < length2 - 2; n += 3)
		{
			// The starting column alternates by row band: row 2 starts at column 2, and row 5
			// starts at column 3.
			int num5 = 2 + (n / 3) % 2;
			for (int num6 = num5; num6 < length - 2; num6 += 3)
			{
				uint num7 = Hash(num6, n);
				if (num7 % 100 < 68 && map[num6, n] == 1 && attemptedLayouts.Distances[num6, n] >= 5)
				{
					int num8 = (int)((num7 >> 8) % 5);
					float num9 = (float)((num7 >> 16) & 0xFF) / 255f;
					// Variant 0 is scaled 1.8 to 2.35, and other variants 1.05 to 1.5.
					float num10 = ((num8 == 0) ? (1.8f + num9 * 0.55f) : (1.05f + num9 * 0.45f));
					TryPlaceCluster(num6, n, num8, num10, soft: false, ref attemptedLayouts);
				}
			}
		}
		attemptedLayouts.Placements.Sort(delegate(PlacedProp a, PlacedProp b)
		{
			int num11 = a.Depth.CompareTo(b.Depth);
			return (num11 != 0) ? num11 : a.Position.X.CompareTo(b.Position.X);
		});
		return attemptedLayouts.Placements;
	}

	private static uint Hash(int x, int y)
	{
		int num = x * 73856093 ^ y * 19349663 ^ 1279350337;
		// Casting to uint before shifting gives logical rather than sign-extending shifts.
		int num2 = ((num ^ (int)((uint)num >> 16)) * -2048144777);
		return (uint)(num2 ^ ((int)((uint)num2 >> 13)));
	}

	private static bool TryPlaceCluster(int x, int y, int variant, float baseScale, bool soft, ref PlacementState layouts)
	{
		int val = (int)(424f * baseScale);
		Rectangle? variantSourceRect = GetVariantSourceRect(variant);
		// Height follows the crop's aspect ratio. For variant 2 at scale 1, the width is 424 and
		// the height is ceil(424*637/1236) = 219.
		int num = ((!variantSourceRect.HasValue) ? val : ((int)Math.Ceiling((float)(val * variantSourceRect.Value.Height) / (float)variantSourceRect.Value.Width)));
		int num2 = (x - y) * 424 / 2;
		int num3 = (x + y + 1) * 240 / 2;
		// Cells farther than distance 2 are jittered by -31..32 in X and -15..16 in Y.
		if (layouts.Distances[x, y] > 2)
		{
			uint num4 = Hash(x + 71, y + 137);
			num2 += (int)(num4 & 0x3F) - 31;
			num3 += (int)((num4 >> 8) & 0x1F) - 15;
		}
		// The bottom edge sits 60 (soft) or 120 (hard) below the projected base Y.
		Rectangle item = new Rectangle(num2 - val / 2, num3 - num + 240 / (soft ? 4 : 2), val, num);
		foreach (Rectangle c in layouts.Blockers)
		{
			if (item.Intersects(c))
			{
				return false;
			}
		}
		foreach (PlacedProp d in layouts.Placements)
		{
			PlacedProp placedProp = d;
			// A Chebyshev distance below 2 rejects the same cell or any of its eight neighbours.
			// The lattice pass is therefore also blocked by props already placed near the
			// blockers.
			if (Math.Max(Math.Abs(placedProp.Position.X - x), Math.Abs(placedProp.Position.Y - y)) < 2)
			{
				return false;
			}
		}
		// Depth is the jittered base Y, which the final sort uses.
		layouts.Placements.Add(new PlacedProp(new Point(x, y), item, variant, num3));
		return true;
	}
}
