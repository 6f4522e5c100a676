/*
 * Groups orthogonally adjacent buildings that have health and share a Group value into fence
 * regions, then uses those regions both to share damage and to draw glowing walls along each
 * region's outer edges. EnsureRegions is the common entry that UpdateSparks, TryApplyDamage,
 * DrawPass and BuildSegments call first. It rebuilds at most once per distinct elapsed time, and
 * only when a snapshot of the session's building map has gone stale. Drawing runs either as whole
 * passes through DrawPass, or as a depth-sorted list that BuildSegments fills and that
 * NextSegmentDepth and DrawNextSegment then consume one edge at a time in the same frame.
 * UpdateSparks adds 3D beams and particles for the same edges.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
	public static class FenceRenderer
	{
		/// <summary>
		/// Selects which outline edges DrawPass draws. Leading covers each cell's top (y - 1) and
		/// left (x - 1) edges, Trailing covers its bottom (y + 1) and right (x + 1) edges, and Both
		/// covers all four, so back and front edges can be drawn around other scene content.
		/// </summary>
		public enum DrawPass2
		{
			Leading,
			Trailing,
			Both,
		}

		/// <summary>
		/// Stays false until TakeSnapshot runs and becomes false again after ResetCache. While it
		/// is false, IsSnapshotCurrent reports the snapshot as stale.
		/// </summary>
		private static bool snapshotValid;

		/// <summary>
		/// Next free slot in regionPool. Each rebuild resets it to zero, so regions from the
		/// previous rebuild are reused in place.
		/// </summary>
		private static int regionPoolIndex;

		/// <summary>
		/// Read position in segments for NextSegmentDepth and DrawNextSegment. BuildSegments sets
		/// it back to zero.
		/// </summary>
		private static int segmentIndex;

		/// <summary>
		/// The cool and hot colour sets are written by BuildSegments at the time of that call and
		/// read later by DrawNextSegment. Every segment drawn from one build therefore shares the
		/// pulse values captured at build time.
		/// </summary>
		private static Color coolCore;

		private static Color coolGlow;

		private static Color coolHalo;

		private static Color coolSpark;

		private static Color coolSparkDeep;

		private static Color coolFlash;

		private static Color hotCore;

		private static Color hotGlow;

		private static Color hotHalo;

		private static Color hotSpark;

		private static Color hotSparkDeep;

		private static Color hotFlash;

		/// <summary>
		/// Screen height in pixels of the drawn wall. DrawEdge stacks layers from the base line up
		/// to 56 pixels above it and passes the negated value to sparkle spawns.
		/// </summary>
		private const float EdgeHeight = 56f;

		/// <summary>
		/// Number of translucent strips that DrawEdge stacks between the base and the top of the
		/// wall.
		/// </summary>
		private const int GlowLayers = 14;

		/// <summary>
		/// Elapsed time seen by the previous UpdateSparks call, used to derive the frame step for
		/// the spark chance.
		/// </summary>
		private static float lastSparkTime;

		/// <summary>
		/// For every outer edge of every region on a valid tile, queues a 3D beam and, outside
		/// interactive mode, may emit a particle. A side counts as outer only when the neighbouring
		/// cell is not in the same region.
		/// </summary>
		internal static void UpdateSparks(WorldRenderer world, float time)
		{
			EnsureRegions();
			GameSession session = GameSession.GetInstance();
			if (((session != null) ? session.Grid : null) == null)
			{
				return;
			}
			// Clamping to 0–0.1 s keeps a long pause or a clock that moved backwards from
			// producing a spawn chance near 1 or below 0.
			float delta = MathHelper.Clamp(time - lastSparkTime, 0f, 0.1f);
			lastSparkTime = time;
			int tileSize = session.Grid.GetTileSize();
			foreach (FenceRegion region in regions)
			{
				foreach (Point cell in region.cells)
				{
					if (!IsValidTile(session, cell.X, cell.Y))
					{
						continue;
					}
					// The side index selects from NeighborDx/Dy: 0 is +x, 1 is −x, 2 is +y, 3 is
					// −y. For example, with tileSize 64, side 0 of cell (2,3) runs from (192,192)
					// to (192,256).
					for (int side = 0; side < 4; side++)
					{
						if (region.cells.Contains(new Point(cell.X + NeighborDx[side], cell.Y + NeighborDy[side])))
						{
							continue;
						}
						Vector2 start;
						Vector2 end;
						switch (side)
						{
							case 0:
								start = new Vector2((float)((cell.X + 1) * tileSize), (float)(cell.Y * tileSize));
								end = start + new Vector2(0f, (float)tileSize);
								break;
							case 1:
								start = new Vector2((float)(cell.X * tileSize), (float)(cell.Y * tileSize));
								end = start + new Vector2(0f, (float)tileSize);
								break;
							case 2:
								start = new Vector2((float)(cell.X * tileSize), (float)((cell.Y + 1) * tileSize));
								end = start + new Vector2((float)tileSize, 0f);
								break;
							default:
								start = new Vector2((float)(cell.X * tileSize), (float)(cell.Y * tileSize));
								end = start + new Vector2((float)tileSize, 0f);
								break;
						}
						// Grid Y becomes world Z here. The box around the edge is widened by 12
						// units on each side and spans 110 units above the tile height. Edges
						// wholly outside the camera frustum get neither a beam nor a spark.
						float baseHeight = world.GetTileHeight(cell.X, cell.Y);
						if (OrbitCamera.Frustum.Contains(new BoundingBox(new Vector3(Math.Min(start.X, end.X) - 12f, baseHeight, Math.Min(start.Y, end.Y) - 12f), new Vector3(Math.Max(start.X, end.X) + 12f, baseHeight + 110f, Math.Max(start.Y, end.Y) + 12f))) == ContainmentType.Disjoint)
						{
							continue;
						}
						DebugRenderer.AddBeam(start, end, baseHeight, region.isHot, time);
						// The spawn chance 1 - exp(-7.5 * delta) ties the spawn rate to elapsed
						// time rather than to call count. At 60 fps (delta about 0.0167) it is
						// about 0.12 per edge per call, and at the 0.1 cap it is about 0.53.
						if (!session.IsInteractive() && session.GetParticleSystem() != null && !(session.random.NextDouble() >= 1f - MathF.Exp(-7.5f * delta)))
						{
							Vector2 position = Vector2.Lerp(start, end, (float)session.random.NextDouble());
							double roll = session.random.NextDouble();
							// A roll below 0.15 gives white, below 0.6 the light tint, and
							// otherwise the deeper tint. Hot regions use red tones and cool
							// regions use blue.
							Color tint = (roll < 0.15) ? Color.White : (region.isHot ? ((roll < 0.6) ? new Color(255, 170, 150) : new Color(255, 110, 90)) : ((roll < 0.6) ? new Color(180, 245, 255) : new Color(120, 210, 255)));
							// The particle starts 83 units above the tile at a random point along
							// the edge. It has horizontal drift within ±12.5 and an upward
							// component between 110 and 220.
							session.GetParticleSystem().Spawn3D(new Vector3(position.X, baseHeight + 83f, position.Y), new Vector3(((float)session.random.NextDouble() - 0.5f) * 25f, 110f + (float)session.random.NextDouble() * 110f, 0f), 0.9f + (float)session.random.NextDouble() * 0.9f, tint, 3f + (float)session.random.NextDouble() * 3f, glow: true);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true when the grid has no kam array and false outside the array's bounds.
		/// Otherwise it returns true only for cells of kind TileKind.B.
		/// </summary>
		private static bool IsValidTile(GameSession session, int x, int y)
		{
			TileKind[,] tiles = session.Grid?.kam;
			if (tiles == null)
			{
				return true;
			}
			if (x < 0 || y < 0 || x >= tiles.GetLength(0) || y >= tiles.GetLength(1))
			{
				return false;
			}
			return tiles[x, y] == TileKind.B;
		}

		/// <summary>
		/// Draws one grid edge as a projected wall. Both ends pass through IsoGrid.WorldToScreen,
		/// and each strip is the pixel texture rotated to the edge angle and scaled to (length,
		/// thickness). The upward offsets are pure screen Y, so the wall rises straight up the
		/// screen.
		/// </summary>
		private static void DrawEdge(SpriteBatch spriteBatch, Texture2D pixel, float startX, float startY, float endX, float endY, Color core, Color glow, Color halo, ParticleSystem particles, Random random, Color spark, Color sparkDeep, Color flash, bool hot = false)
		{
			Vector2 origin = IsoGrid.WorldToScreen(startX, startY);
			Vector2 direction = IsoGrid.WorldToScreen(endX, endY) - origin;
			float length = direction.Length();
			// Edges that project to half a pixel or less are skipped entirely, including their
			// sparkles.
			if (!(length <= 0.5f))
			{
				float angle = (float)Math.Atan2(direction.Y, direction.X);
				Vector2 lineOrigin = new Vector2(0f, 0.5f);
				float layerThickness = 5f;
				Color layerColor = (hot ? new Color(255, 80, 70) : new Color(80, 180, 255));
				// The fraction runs from 0 to 1 over the 14 strips. Strip 0 sits on the base line
				// at alpha 0.22, and strip 13 sits 56 pixels up at 0.22 × 0.15 = 0.033, so the
				// wall fades toward the top.
				for (int i = 0; i < GlowLayers; i++)
				{
					float fraction = (float)i / (GlowLayers - 1);
					float offset = -EdgeHeight * fraction;
					float alpha = 0.22f * (1f - fraction * 0.85f);
					Vector2 position = origin + new Vector2(0f, offset);
					spriteBatch.Draw(pixel, position, null, layerColor * alpha, angle, lineOrigin, new Vector2(length, layerThickness), SpriteEffects.None, 0f);
				}
				GameSession session = GameSession.GetInstance();
				float seconds = (float)((session != null) ? session.GetElapsedTime().TotalSeconds : 0.0);
				// The sweep value oscillates between 0 and 1 with a period of π seconds, moving a
				// brighter band between the base and the top.
				float sweep = 0.5f + 0.5f * (float)Math.Sin(seconds * 2.0);
				float sweepOffset = -EdgeHeight * sweep;
				Color sweepColor = (hot ? new Color(255, 200, 190) : new Color(180, 240, 255));
				spriteBatch.Draw(pixel, origin + new Vector2(0f, sweepOffset), null, sweepColor * 0.22f, angle, lineOrigin, new Vector2(length, 6f), SpriteEffects.None, 0f);
				// A thin glow line marks the base. The three draws at the top are halo (22 px),
				// glow (12 px) and core (4 px), widest first so the narrower, brighter strips land
				// on top.
				spriteBatch.Draw(pixel, origin, null, glow * 0.55f, angle, lineOrigin, new Vector2(length, 3f), SpriteEffects.None, 0f);
				Vector2 top = origin + new Vector2(0f, -EdgeHeight);
				spriteBatch.Draw(pixel, top, null, halo, angle, lineOrigin, new Vector2(length, 22f), SpriteEffects.None, 0f);
				spriteBatch.Draw(pixel, top, null, glow, angle, lineOrigin, new Vector2(length, 12f), SpriteEffects.None, 0f);
				spriteBatch.Draw(pixel, top, null, core, angle, lineOrigin, new Vector2(length, 4f), SpriteEffects.None, 0f);
				// Sparkles spawn only when there is no session or the session is not interactive,
				// with a 12% chance per edge per draw. The colour roll uses the same 0.15 / 0.6
				// split as UpdateSparks.
				if (session == null || !session.IsInteractive())
				{
					if (particles != null && random != null && random.NextDouble() < 0.12)
					{
						float amount = (float)random.NextDouble();
						float sparkX = startX + (endX - startX) * amount;
						float sparkY = startY + (endY - startY) * amount;
						double roll = random.NextDouble();
						Color sparkColor = (roll < 0.15) ? flash : ((roll < 0.6) ? spark : sparkDeep);
						particles.SpawnFenceSparkle(new Vector2(sparkX, sparkY), sparkColor, -EdgeHeight);
					}
				}
			}
		}

		/// <summary>
		/// Offsets for the four orthogonal neighbours, indexed together with NeighborDy: +x, −x,
		/// +y, −y.
		/// </summary>
		private static readonly int[] NeighborDx = new int[4] { 1, -1, 0, 0 };

		private static readonly int[] NeighborDy = new int[4] { 0, 0, 1, -1 };

		/// <summary>
		/// Regions kept by the last rebuild. Every entry is an object rented from regionPool.
		/// </summary>
		private static readonly List<FenceRegion> regions = new List<FenceRegion>();

		/// <summary>
		/// Maps each building of a kept region to that region for TryApplyDamage lookups. Buildings
		/// in discarded regions are absent.
		/// </summary>
		private static readonly Dictionary<Building, FenceRegion> regionByBuilding = new Dictionary<Building, FenceRegion>();

		/// <summary>
		/// NaN compares unequal to every value, so the first EnsureRegions call always proceeds
		/// past the frame check.
		/// </summary>
		private static double lastFrameTime = double.NaN;

		/// <summary>
		/// Holds one entry per dictionary pair in enumeration order, recorded right after a
		/// rebuild.
		/// </summary>
		private static readonly List<TileSnapshot> snapshot = new List<TileSnapshot>();

		/// <summary>
		/// This set and the pending queue are reused by every rebuild instead of being allocated
		/// fresh.
		/// </summary>
		private static readonly HashSet<Point> visited = new HashSet<Point>();

		private static readonly Queue<Point> pending = new Queue<Point>();

		/// <summary>
		/// Grows to the largest number of regions rented in any single rebuild. Pooled regions are
		/// cleared on reuse, so a FenceRegion reference kept across a rebuild changes contents.
		/// </summary>
		private static readonly List<FenceRegion> regionPool = new List<FenceRegion>();

		/// <summary>
		/// Set while TryApplyDamage deals out shares. Any nested call made during that time returns
		/// false.
		/// </summary>
		private static bool applyingDamage = false;

		private static readonly List<EdgeSegment> segments = new List<EdgeSegment>();

		/// <summary>
		/// Orders segments by ascending depth. List.Sort is not stable, so edges with equal depth
		/// may be drawn in either order.
		/// </summary>
		private static readonly Comparison<EdgeSegment> segmentComparison = (left, right) => left.Depth.CompareTo(right.Depth);

		/// <summary>
		/// A connected set of buildings. The tiles field holds all of them, activeTiles holds those
		/// whose CanAct was true at rebuild, cells holds their grid keys, and isHot is set when any
		/// tile's Group passes AutoBuilder.IsAutoTeam.
		/// </summary>
		public class FenceRegion
		{
			public bool isHot;

			public List<Building> tiles = new List<Building>();

			public List<Building> activeTiles = new List<Building>();

			public HashSet<Point> cells = new HashSet<Point>();
		}

		/// <summary>
		/// Per-pair record that IsSnapshotCurrent compares against the live map. The level field
		/// copies Group, and a null building is stored with both flags false and level 0.
		/// </summary>
		private struct TileSnapshot
		{
			public Point Cell;

			public Building Tile;

			public bool wasLit;

			public bool wasActive;

			public int level;
		}

		/// <summary>
		/// One outline edge in grid-space pixel coordinates, together with the depth key used for
		/// sorting.
		/// </summary>
		private struct EdgeSegment
		{
			public float Depth;

			public float X1;

			public float Y1;

			public float X2;

			public float Y2;

			public bool isHot;
		}

		private static bool IsActive(Building building)
		{
			if (building != null)
			{
				return building.CanAct();
			}
			return false;
		}

		/// <summary>
		/// Forces a rebuild on the next EnsureRegions call that sees a new elapsed time. Within the
		/// same elapsed time, the frame check in EnsureRegions returns first.
		/// </summary>
		public static void ResetCache()
		{
			snapshotValid = false;
		}

		/// <summary>
		/// The comparison walks the dictionary in enumeration order. Any change in order, key,
		/// building instance, HasHealth(), CanAct() or Group counts as stale and forces a full rebuild.
		/// </summary>
		private static bool IsSnapshotCurrent(Dictionary<Point, Building> buildings)
		{
			if (!snapshotValid)
			{
				return false;
			}
			// A null dictionary counts as empty, and an empty map with an empty snapshot counts as
			// current.
			int count = ((buildings != null) ? buildings.Count : 0);
			if (snapshot.Count != count)
			{
				return false;
			}
			if (count == 0)
			{
				return true;
			}
			int index = 0;
			foreach (KeyValuePair<Point, Building> pair in buildings)
			{
				TileSnapshot entry = snapshot[index++];
				if (entry.Cell != pair.Key)
				{
					return false;
				}
				Building building = pair.Value;
				if (entry.Tile != building)
				{
					return false;
				}
				if (building != null)
				{
					if (entry.wasLit != building.HasHealth())
					{
						return false;
					}
					if (entry.wasActive != building.CanAct())
					{
						return false;
					}
					if (entry.level != building.Group)
					{
						return false;
					}
				}
			}
			return true;
		}

		private static void TakeSnapshot(Dictionary<Point, Building> buildings)
		{
			snapshot.Clear();
			if (buildings != null)
			{
				foreach (KeyValuePair<Point, Building> pair in buildings)
				{
					Building building = pair.Value;
					snapshot.Add(new TileSnapshot
					{
						Cell = pair.Key,
						Tile = building,
						wasLit = (building != null && building.HasHealth()),
						wasActive = (building != null && building.CanAct()),
						level = ((building != null) ? building.Group : 0)
					});
				}
			}
			snapshotValid = true;
		}

		/// <summary>
		/// Several callers in one frame share one result, because the early return skips any
		/// further work until the elapsed time changes. Does nothing when there is no session.
		/// </summary>
		private static void EnsureRegions()
		{
			GameSession session = GameSession.GetInstance();
			if (session == null)
			{
				return;
			}
			double totalSeconds = session.GetElapsedTime().TotalSeconds;
			if (totalSeconds == lastFrameTime)
			{
				return;
			}
			lastFrameTime = totalSeconds;
			Dictionary<Point, Building> buildings = session.BuildingsByCell;
			if (!IsSnapshotCurrent(buildings))
			{
				// The snapshot is taken after the rebuild so that it describes the map the current
				// regions came from.
				RebuildRegions();
				TakeSnapshot(buildings);
			}
		}

		/// <summary>
		/// Hands out the next pooled region after clearing it, or allocates a new one and adds it
		/// to the pool.
		/// </summary>
		private static FenceRegion RentRegion()
		{
			FenceRegion result;
			if (regionPoolIndex < regionPool.Count)
			{
				result = regionPool[regionPoolIndex];
				result.tiles.Clear();
				result.activeTiles.Clear();
				result.cells.Clear();
				result.isHot = false;
			}
			else
			{
				result = new FenceRegion();
				regionPool.Add(result);
			}
			regionPoolIndex++;
			return result;
		}

		/// <summary>
		/// Rebuilds regions by breadth-first flood fill, starting from each unseen cell whose
		/// building has health.
		/// </summary>
		private static void RebuildRegions()
		{
			regions.Clear();
			regionByBuilding.Clear();
			regionPoolIndex = 0;
			Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
			if (buildings == null || buildings.Count == 0)
			{
				return;
			}
			// Cells are marked seen when enqueued, so each cell enters the queue at most once
			// across the whole rebuild.
			HashSet<Point> seen = visited;
			seen.Clear();
			Queue<Point> queue = pending;
			queue.Clear();
			foreach (KeyValuePair<Point, Building> pair in buildings)
			{
				if (seen.Contains(pair.Key) || pair.Value == null || !pair.Value.HasHealth())
				{
					continue;
				}
				FenceRegion region = RentRegion();
				queue.Enqueue(pair.Key);
				seen.Add(pair.Key);
				while (queue.Count > 0)
				{
					Point point = queue.Dequeue();
					if (!buildings.TryGetValue(point, out var building) || building == null || !building.HasHealth())
					{
						continue;
					}
					region.tiles.Add(building);
					region.cells.Add(point);
					if (IsActive(building))
					{
						region.activeTiles.Add(building);
					}
					for (int i = 0; i < 4; i++)
					{
						Point neighbor = new Point(point.X + NeighborDx[i], point.Y + NeighborDy[i]);
						// Only orthogonal neighbours with the same Group join a region. Adjacent
						// buildings at different Group values form separate fences.
						if (!seen.Contains(neighbor) && buildings.TryGetValue(neighbor, out var neighborBuilding) && neighborBuilding != null && neighborBuilding.HasHealth() && building.Group == neighborBuilding.Group)
						{
							seen.Add(neighbor);
							queue.Enqueue(neighbor);
						}
					}
				}
				foreach (Building tile in region.tiles)
				{
					if (AutoBuilder.IsAutoTeam(tile.Group))
					{
						region.isHot = true;
						break;
					}
				}
				// A single isolated building forms a one-tile region and is dropped, as is a group
				// in which no tile can act. A dropped region still occupies a pool slot until the
				// next rebuild.
				if (region.activeTiles.Count > 0 && region.tiles.Count >= 2)
				{
					regions.Add(region);
					foreach (Building tile in region.tiles)
					{
						regionByBuilding[tile] = region;
					}
				}
			}
		}

		/// <summary>
		/// Splits an incoming hit across the active buildings of the target's region. It returns
		/// true and sets damage to 0 when it took the hit, so the caller should apply nothing more.
		/// Otherwise it returns false and leaves damage unchanged.
		/// </summary>
		public static bool TryApplyDamage(Building building, ref long damage, Enemy attacker)
		{
			if (building == null || damage <= 0)
			{
				return false;
			}
			if (applyingDamage)
			{
				return false;
			}
			EnsureRegions();
			if (!regionByBuilding.TryGetValue(building, out var region))
			{
				return false;
			}
			List<Building> activeTiles = region.activeTiles;
			// Counts only active tiles that still have health right now, although the list itself
			// comes from the last rebuild.
			int count = 0;
			for (int i = 0; i < activeTiles.Count; i++)
			{
				if (activeTiles[i] != null && activeTiles[i].HasHealth())
				{
					count++;
				}
			}
			bool isActive = IsActive(building);
			// No sharing happens when no active tile has health, or when the target is itself
			// active and the only one. Shares go only to activeTiles, so a target outside that
			// list takes nothing and a single other active tile takes the whole hit.
			if (count == 0 || (isActive && count <= 1))
			{
				return false;
			}
			// Integer division: 100 damage over 3 tiles gives 33 each (99 in total), while 2
			// damage over 3 tiles is raised to 1 each (3 in total).
			long share = Math.Max(1L, damage / count);
			applyingDamage = true;
			try
			{
				foreach (Building tile in activeTiles)
				{
					if (tile != null && tile.HasHealth())
					{
						tile.TakeDamage(share, attacker);
					}
				}
			}
			finally
			{
				applyingDamage = false;
			}
			// Any exception from showing the text is swallowed, so the damage result still stands.
			try
			{
				Vector2 position = building.GetCenter();
				FloatingTextManager.Show($"{building.CurrentIndex}" + StringTable.ajO(), isActive ? StringTable.ajP() : StringTable.ajo(), position + new Vector2(0f, -50f), Color.Cyan, true, false, null, false, false, 1f, false, 0f);
			}
			catch
			{
			}
			damage = 0L;
			return true;
		}

		public static void DrawFences(SpriteBatch spriteBatch)
		{
			DrawPass(spriteBatch, DrawPass2.Both);
		}

		public static void DrawLeadingEdges(SpriteBatch spriteBatch)
		{
			DrawPass(spriteBatch, DrawPass2.Leading);
		}

		public static void DrawTrailingEdges(SpriteBatch spriteBatch)
		{
			DrawPass(spriteBatch, DrawPass2.Trailing);
		}

		/// <summary>
		/// Draws the outline edges of all regions on drawable tiles in one unsorted batch. Returns
		/// without drawing when IsoGrid.ExternalProjectorEnabled is set.
		/// </summary>
		private static void DrawPass(SpriteBatch spriteBatch, DrawPass2 pass)
		{
			if (spriteBatch == null || IsoGrid.ExternalProjectorEnabled)
			{
				return;
			}
			EnsureRegions();
			if (regions.Count == 0)
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			if (((session != null) ? session.textures?.GetTexture01() : null) == null || session.Grid == null)
			{
				return;
			}
			Texture2D pixel = session.textures.GetTexture01();
			int tileSize = session.Grid.GetTileSize();
			float seconds = (float)session.GetElapsedTime().TotalSeconds;
			// The pulse value ranges from 0.3 to 1.0 and breath from 0 to 1. Multiplying a Color
			// scales all four channels, so the halo fades out fully at the low point of breath.
			float pulse = 0.65f + 0.35f * (float)Math.Sin(seconds * 5.0);
			float breath = 0.5f + 0.5f * (float)Math.Sin(seconds * 3.0);
			Color cold1 = new Color(150, 240, 255) * pulse;
			Color cold2 = new Color(0, 180, 255) * (pulse * 0.55f);
			Color cold3 = new Color(0, 120, 220) * (breath * 0.35f);
			Color coldSpark = new Color(180, 245, 255);
			Color coldSparkDeep = new Color(120, 210, 255);
			Color coldFlash = Color.White;
			Color warm1 = new Color(255, 150, 140) * pulse;
			Color warm2 = new Color(255, 60, 40) * (pulse * 0.55f);
			Color warm3 = new Color(210, 30, 30) * (breath * 0.35f);
			Color warmSpark = new Color(255, 170, 150);
			Color warmSparkDeep = new Color(255, 110, 90);
			Color warmFlash = Color.White;
			Random random = session.random;
			ParticleSystem particles = session.GetParticleSystem();
			bool drawLeading = pass == DrawPass2.Leading || pass == DrawPass2.Both;
			bool drawTrailing = pass == DrawPass2.Trailing || pass == DrawPass2.Both;
			foreach (FenceRegion region in regions)
			{
				Color core = (region.isHot ? warm1 : cold1);
				Color glow = (region.isHot ? warm2 : cold2);
				Color halo = (region.isHot ? warm3 : cold3);
				Color spark = (region.isHot ? warmSpark : coldSpark);
				Color sparkDeep = (region.isHot ? warmSparkDeep : coldSparkDeep);
				Color flash = (region.isHot ? warmFlash : coldFlash);
				foreach (Point cell in region.cells)
				{
					if (!IsDrawableTile(cell.X, cell.Y))
					{
						continue;
					}
					// Each check draws a side only when the neighbour across it is outside the
					// region, so an edge between two cells of the same region is never drawn.
					if (drawLeading && !region.cells.Contains(new Point(cell.X, cell.Y - 1)))
					{
						DrawEdge(spriteBatch, pixel, cell.X * tileSize, cell.Y * tileSize, (cell.X + 1) * tileSize, cell.Y * tileSize, core, glow, halo, particles, random, spark, sparkDeep, flash, region.isHot);
					}
					if (drawTrailing && !region.cells.Contains(new Point(cell.X, cell.Y + 1)))
					{
						DrawEdge(spriteBatch, pixel, cell.X * tileSize, (cell.Y + 1) * tileSize, (cell.X + 1) * tileSize, (cell.Y + 1) * tileSize, core, glow, halo, particles, random, spark, sparkDeep, flash, region.isHot);
					}
					if (drawLeading && !region.cells.Contains(new Point(cell.X - 1, cell.Y)))
					{
						DrawEdge(spriteBatch, pixel, cell.X * tileSize, cell.Y * tileSize, cell.X * tileSize, (cell.Y + 1) * tileSize, core, glow, halo, particles, random, spark, sparkDeep, flash, region.isHot);
					}
					if (drawTrailing && !region.cells.Contains(new Point(cell.X + 1, cell.Y)))
					{
						DrawEdge(spriteBatch, pixel, (cell.X + 1) * tileSize, cell.Y * tileSize, (cell.X + 1) * tileSize, (cell.Y + 1) * tileSize, core, glow, halo, particles, random, spark, sparkDeep, flash, region.isHot);
					}
				}
			}

			// Applies the same rule as IsValidTile, against the session captured by DrawPass.
			bool IsDrawableTile(int x, int y)
			{
				TileKind[,] tiles = session.Grid?.kam;
				if (tiles == null)
				{
					return true;
				}
				if (x < 0 || y < 0 || x >= tiles.GetLength(0) || y >= tiles.GetLength(1))
				{
					return false;
				}
				return tiles[x, y] == TileKind.B;
			}
		}

		/// <summary>
		/// Fills segments with every outer edge, sorts them by depth and resets the read position.
		/// Callers then interleave DrawNextSegment with other drawables by comparing against
		/// NextSegmentDepth. The list stays empty unless isometric mode is on and the external
		/// projector is off.
		/// </summary>
		public static void BuildSegments()
		{
			segments.Clear();
			segmentIndex = 0;
			if (!IsoGrid.IsometricEnabled || IsoGrid.ExternalProjectorEnabled)
			{
				return;
			}
			EnsureRegions();
			if (regions.Count == 0)
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			if (((session != null) ? session.textures?.GetTexture01() : null) == null || session.Grid == null)
			{
				return;
			}
			int tileSize = session.Grid.GetTileSize();
			float seconds = (float)session.GetElapsedTime().TotalSeconds;
			float pulse = 0.65f + 0.35f * (float)Math.Sin(seconds * 5.0);
			float breath = 0.5f + 0.5f * (float)Math.Sin(seconds * 3.0);
			coolCore = new Color(150, 240, 255) * pulse;
			coolGlow = new Color(0, 180, 255) * (pulse * 0.55f);
			coolHalo = new Color(0, 120, 220) * (breath * 0.35f);
			coolSpark = new Color(180, 245, 255);
			coolSparkDeep = new Color(120, 210, 255);
			coolFlash = Color.White;
			hotCore = new Color(255, 150, 140) * pulse;
			hotGlow = new Color(255, 60, 40) * (pulse * 0.55f);
			hotHalo = new Color(210, 30, 30) * (breath * 0.35f);
			hotSpark = new Color(255, 170, 150);
			hotSparkDeep = new Color(255, 110, 90);
			hotFlash = Color.White;
			foreach (FenceRegion region in regions)
			{
				foreach (Point cell in region.cells)
				{
					if (!IsValidTile(session, cell.X, cell.Y))
					{
						continue;
					}
					// Depth is x + y, with back edges at −0.5 and front edges at +0.5, so the same
					// grid line gets the same depth from either side. For example, the bottom edge
					// of (3,4) and the top edge of (3,5) both come out at 7.5.
					float depth = cell.X + cell.Y;
					if (!region.cells.Contains(new Point(cell.X, cell.Y - 1)))
					{
						segments.Add(new EdgeSegment
						{
							Depth = depth - 0.5f,
							isHot = region.isHot,
							X1 = cell.X * tileSize,
							Y1 = cell.Y * tileSize,
							X2 = (cell.X + 1) * tileSize,
							Y2 = cell.Y * tileSize
						});
					}
					if (!region.cells.Contains(new Point(cell.X - 1, cell.Y)))
					{
						segments.Add(new EdgeSegment
						{
							Depth = depth - 0.5f,
							isHot = region.isHot,
							X1 = cell.X * tileSize,
							Y1 = cell.Y * tileSize,
							X2 = cell.X * tileSize,
							Y2 = (cell.Y + 1) * tileSize
						});
					}
					if (!region.cells.Contains(new Point(cell.X, cell.Y + 1)))
					{
						segments.Add(new EdgeSegment
						{
							Depth = depth + 0.5f,
							isHot = region.isHot,
							X1 = cell.X * tileSize,
							Y1 = (cell.Y + 1) * tileSize,
							X2 = (cell.X + 1) * tileSize,
							Y2 = (cell.Y + 1) * tileSize
						});
					}
					if (!region.cells.Contains(new Point(cell.X + 1, cell.Y)))
					{
						segments.Add(new EdgeSegment
						{
							Depth = depth + 0.5f,
							isHot = region.isHot,
							X1 = (cell.X + 1) * tileSize,
							Y1 = cell.Y * tileSize,
							X2 = (cell.X + 1) * tileSize,
							Y2 = (cell.Y + 1) * tileSize
						});
					}
				}
			}
			segments.Sort(segmentComparison);
		}

		/// <summary>
		/// Returns float.MaxValue once all segments are used, which compares greater than any
		/// finite depth.
		/// </summary>
		public static float NextSegmentDepth()
		{
			if (segmentIndex >= segments.Count)
			{
				return float.MaxValue;
			}
			return segments[segmentIndex].Depth;
		}

		public static void DrawNextSegment(SpriteBatch spriteBatch)
		{
			if (segmentIndex >= segments.Count)
			{
				return;
			}
			GameSession session = GameSession.GetInstance();
			Texture2D pixel = session?.textures?.GetTexture01();
			// The index advances before the texture check, so a missing texture skips the segment
			// instead of stalling on it.
			EdgeSegment segment = segments[segmentIndex++];
			if (pixel != null)
			{
				if (segment.isHot)
				{
					DrawEdge(spriteBatch, pixel, segment.X1, segment.Y1, segment.X2, segment.Y2, hotCore, hotGlow, hotHalo, session.GetParticleSystem(), session.random, hotSpark, hotSparkDeep, hotFlash, hot: true);
				}
				else
				{
					DrawEdge(spriteBatch, pixel, segment.X1, segment.Y1, segment.X2, segment.Y2, coolCore, coolGlow, coolHalo, session.GetParticleSystem(), session.random, coolSpark, coolSparkDeep, coolFlash);
				}
			}
		}
	}
}
