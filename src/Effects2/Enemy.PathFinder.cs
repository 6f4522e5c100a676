/*
 * Runs a grid A* search over a four-way tile map and holds assorted Enemy helpers: spawn-area
 * placement, boost and bonus values, neighbour scanning, separation steering and small deferred
 * effect callbacks. FindPath reuses static scratch arrays and one binary heap on every call, so
 * searches must not overlap. Per-search stamps take the place of clearing those arrays. A static
 * counter forms a search budget: FindPath increments it, CanSearch reports whether fewer than six
 * searches have run, and ResetBudget starts over. Paths come back start-first as tile-centred
 * nodes, or empty when the goal is not reached.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.Rendering;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;

namespace Effects2;

public partial class Enemy
{
	/// <summary>
	/// Scratch data for scanning neighbours: ConsiderNearest reads Map and updates the closest
	/// living enemy overall and the closest one sharing this enemy's Lane, along with their squared
	/// distances.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct SearchState
	{
		public TileMap Map;

		public Enemy Origin;

		public float NearestDistanceSq;

		public Enemy Nearest;

		public float SameKindDistanceSq;

		public Enemy SameKind;
	}

	/// <summary>
	/// PushApart adds push vectors into Steering, skips Excluded, and uses Radius as this enemy's
	/// share of the contact reach.
	/// </summary>
	[StructLayout(LayoutKind.Auto)]
	private struct SteeringState
	{
		public Enemy Owner;

		public Enemy Excluded;

		public float Radius;

		public Vector2 Steering;
	}

	public enum SlotIndex : byte
	{
		Slot0,
		Slot1,
		Slot2,
		Slot3,
		Slot4,
		Slot5,
		Slot6,
		Slot7,
		Slot8,
		Slot9
	}

	public struct PathNode
	{
		/// <summary>The world position other classes read the node by; the same as Center.</summary>
		public Vector2 Position => Center;

		public Vector2 kqz => Center;

		public Point Cell;

		public Vector2 Center;

		public int Cost;

		public int Estimate;

		/// <summary>True when this cell is a valid walkable target.</summary>
		public bool Walkable;

		/// <summary>
		/// A* priority: cost so far plus the Manhattan estimate, both counted at 10 per tile step.
		/// </summary>
		public int TotalCost()
		{
			return Cost + Estimate;
		}
	}

	public static class PathFinder
	{
		public const int MaxSearches = 6;

		/// <summary>
		/// Counts FindPath calls since the last ResetBudget. FindPath increments it without
		/// checking CanSearch, so the budget holds only for callers that check first.
		/// </summary>
		private static int SearchCount;

		/// <summary>
		/// Generation number for the stamp arrays. A cell counts as visited or open only when its
		/// stamp equals the current search's number, so the arrays never need clearing between
		/// searches.
		/// </summary>
		private static int SearchStamp = 0;

		public static readonly bool TraceEnabled = false;

		/// <summary>
		/// When tracing is on, receives cells in the order FindPath pops them; it is cleared at the
		/// start of each search.
		/// </summary>
		public static List<Point> TracedCells = new List<Point>();

		/// <summary>
		/// Per-cell arrays indexed by x * height + y. For example, with height 20 cell (3,5) is
		/// index 65, and 65 / 20 = 3 and 65 % 20 = 5 recover it.
		/// </summary>
		private static int[] VisitStamp = Array.Empty<int>();

		private static int[] OpenStamp = Array.Empty<int>();

		/// <summary>
		/// Holds the index a cell was first reached from, or -1 for the start or for a neighbour of
		/// an off-grid start. It is meaningful only where OpenStamp holds the current stamp.
		/// </summary>
		private static int[] ParentIndex = Array.Empty<int>();

		/// <summary>
		/// Binary min-heap ordered by Precedes. It is shared across calls, so FindPath clears it
		/// before each search.
		/// </summary>
		private static readonly List<HeapEntry> OpenHeap = new List<HeapEntry>();

		/// <summary>
		/// Moves are four-way only, so each step costs 10 and the Manhattan distance times 10 never
		/// overestimates the remaining cost.
		/// </summary>
		private static readonly Point[] Neighbours = new Point[4]
		{
			new Point(0, -1),
			new Point(0, 1),
			new Point(-1, 0),
			new Point(1, 0)
		};

		public static bool CanSearch()
		{
			return SearchCount < 6;
		}

		public static void ResetBudget()
		{
			SearchCount = 0;
		}

		private struct HeapEntry
		{
			public int Priority;

			public int Heuristic;

			public int Order;

			public int Cost;

			public int Index;

			public Point Cell;
		}

		public static List<PathNode> FindPath(Vector2 start, Vector2 goal, TileMap map, List<Creature> creatures, int limit, List<PathNode> buffer = null)
		{
			// The count is taken first, so even a search that finds nothing uses budget.
			SearchCount++;
			List<PathNode> path = buffer ?? new List<PathNode>();
			path.Clear();
			// Only the goal is snapped; the start cell comes straight from truncating its
			// position.
			goal = Enemy.SnapToGrid(goal, map.GetTileSize());
			PathNode startNode = MakeNode(start, map);
			PathNode goalNode = MakeNode(goal, map);
			// Start and goal are forced walkable, and the expansion below also lets both cells
			// through whatever the map says.
			startNode.Walkable = true;
			goalNode.Walkable = true;
			int width = map.grid.GetLength(0);
			int height = map.grid.GetLength(1);
			Point goalCell = goalNode.Cell;
			Point startCell = startNode.Cell;
			int tileSize = map.GetTileSize();
			int cellCount = width * height;
			// The arrays only grow. Fresh arrays are all zero, so resetting the stamp to 0 makes
			// the first new stamp 1 and no cell looks visited.
			if (VisitStamp.Length < cellCount)
			{
				VisitStamp = new int[cellCount];
				OpenStamp = new int[cellCount];
				ParentIndex = new int[cellCount];
				SearchStamp = 0;
			}
			int stamp = ++SearchStamp;
			OpenHeap.Clear();
			int order = 0;
			// An off-grid start gets index -1. It is never stamped, and its neighbours record -1
			// as their parent, which BuildPath reads as a step back to the start.
			bool startInside = startCell.X >= 0 && startCell.Y >= 0 && startCell.X < width && startCell.Y < height;
			int startIndex = (startInside ? (startCell.X * height + startCell.Y) : (-1));
			if (startInside)
			{
				OpenStamp[startIndex] = stamp;
				ParentIndex[startIndex] = -1;
			}
			HeapEntry entry = new HeapEntry
			{
				Priority = 0,
				Heuristic = 0,
				Order = order++,
				Cost = 0,
				Cell = startCell,
				Index = startIndex
			};
			Push(entry);
			int steps = 0;
			if (TraceEnabled)
			{
				TracedCells.Clear();
			}
			// Stops after 10000 pops or when the open set empties; either way the cleared list
			// comes back empty.
			while (OpenHeap.Count > 0 && ++steps <= 10000)
			{
				HeapEntry current = Pop();
				if (TraceEnabled)
				{
					TracedCells.Add(current.Cell);
				}
				// Cells are marked visited on pop. A cell is pushed at most once per search, so no
				// duplicate entries exist.
				if (current.Index >= 0)
				{
					VisitStamp[current.Index] = stamp;
				}
				// The goal is tested on pop, not on push, so the goal entry is returned only once
				// it has the best priority in the heap.
				if (current.Cell == goalCell)
				{
					return BuildPath(path, current, startCell, goalCell, height, tileSize);
				}
				for (int i = 0; i < Neighbours.Length; i++)
				{
					int x = current.Cell.X + Neighbours[i].X;
					int y = current.Cell.Y + Neighbours[i].Y;
					if (x < 0 || y < 0 || x >= width || y >= height)
					{
						continue;
					}
					Point cell = new Point(x, y);
					// Blocked cells are passable only when they are the start or the goal.
					bool passable = map.IsFree(x, y) || cell == goalCell || cell == startCell;
					// On a locked map every other cell must also be listed in GetHiddenCells, even
					// if IsFree allowed it.
					if (passable && map.IsLocked() && cell != goalCell && cell != startCell)
					{
						passable = map.GetHiddenCells().Contains(cell);
					}
					if (!passable)
					{
						continue;
					}
					int index = x * height + y;
					// A cell's cost and parent are fixed the first time it is discovered; later
					// routes to an already open cell are not compared.
					if (VisitStamp[index] != stamp && OpenStamp[index] != stamp)
					{
						// For example, from cost 20 to cell (4,1) with goal (7,5): cost 30,
						// heuristic (3+4)*10 = 70, priority 100.
						int cost = current.Cost + 10;
						int heuristic = (Math.Abs(x - goalCell.X) + Math.Abs(y - goalCell.Y)) * 10;
						OpenStamp[index] = stamp;
						ParentIndex[index] = current.Index;
						entry = new HeapEntry
						{
							Priority = cost + heuristic,
							Heuristic = heuristic,
							Order = order++,
							Cost = cost,
							Cell = cell,
							Index = index
						};
						Push(entry);
					}
				}
			}
			return path;
		}

		/// <summary>
		/// Orders entries by lower Priority, then by lower heuristic so cells nearer the goal win
		/// ties, then by earlier insertion Order, which makes results repeatable when scores are
		/// equal.
		/// </summary>
		private static bool Precedes(in HeapEntry first, in HeapEntry second)
		{
			if (first.Priority != second.Priority)
			{
				return first.Priority < second.Priority;
			}
			if (first.Heuristic != second.Heuristic)
			{
				return first.Heuristic < second.Heuristic;
			}
			return first.Order < second.Order;
		}

		/// <summary>
		/// Appends the entry, then sifts it up, swapping with parent (child - 1) / 2 while the
		/// child precedes it.
		/// </summary>
		private static void Push(HeapEntry item)
		{
			List<HeapEntry> heap = OpenHeap;
			heap.Add(item);
			int child = heap.Count - 1;
			int parent;
			for (; child > 0; child = parent)
			{
				parent = (child - 1) / 2;
				HeapEntry childEntry = heap[child];
				HeapEntry parentEntry = heap[parent];
				if (!Precedes(in childEntry, in parentEntry))
				{
					break;
				}
				heap[child] = parentEntry;
				heap[parent] = childEntry;
			}
		}

		/// <summary>
		/// The heap must be non-empty. The last entry moves to the root and sifts down toward
		/// whichever child precedes it; with one entry left, the heap simply becomes empty.
		/// </summary>
		private static HeapEntry Pop()
		{
			List<HeapEntry> heap = OpenHeap;
			HeapEntry top = heap[0];
			int last = heap.Count - 1;
			heap[0] = heap[last];
			heap.RemoveAt(last);
			int index = 0;
			while (true)
			{
				int left = index * 2 + 1;
				int right = left + 1;
				int best = index;
				HeapEntry candidate, current;
				if (left < heap.Count)
				{
					candidate = heap[left];
					current = heap[best];
					if (Precedes(in candidate, in current))
					{
						best = left;
					}
				}
				if (right < heap.Count)
				{
					candidate = heap[right];
					current = heap[best];
					if (Precedes(in candidate, in current))
					{
						best = right;
					}
				}
				if (best == index)
				{
					break;
				}
				candidate = heap[best];
				current = heap[index];
				heap[index] = candidate;
				heap[best] = current;
				index = best;
			}
			return top;
		}

		/// <summary>
		/// Walks parent indices from the goal back to the start, then reverses the list so it runs
		/// start to goal. Cost drops by 10 per step back, so a goal reached at cost 30 yields costs
		/// 0, 10, 20, 30.
		/// </summary>
		private static List<PathNode> BuildPath(List<PathNode> path, HeapEntry end, Point start, Point goal, int height, int tileSize)
		{
			Point cell = end.Cell;
			int index = end.Index;
			int cost = end.Cost;
			while (true)
			{
				// Centres use integer half tiles; with tileSize 32, cell (2,3) gives (80,112).
				path.Add(new PathNode
				{
					Cell = cell,
					Center = new Vector2(cell.X * tileSize + tileSize / 2, cell.Y * tileSize + tileSize / 2),
					Walkable = true,
					Cost = cost,
					Estimate = (Math.Abs(cell.X - goal.X) + Math.Abs(cell.Y - goal.Y)) * 10
				});
				if (cell == start)
				{
					break;
				}
				// A -1 parent before reaching the start means the start was off-grid. The walk
				// jumps straight to the start cell, and the next pass ends the loop.
				int parent = ((index >= 0) ? ParentIndex[index] : (-1));
				if (parent >= 0)
				{
					index = parent;
					// Inverts index = x * height + y.
					cell = new Point(index / height, index % height);
				}
				else
				{
					cell = start;
					index = -1;
				}
				cost -= 10;
			}
			path.Reverse();
			return path;
		}

		private static PathNode MakeNode(Vector2 position, TileMap map)
		{
			// Casting truncates toward zero, so positions between -tileSize and 0 land in cell 0
			// rather than -1.
			int x = (int)(position.X / (float)map.GetTileSize());
			int y = (int)(position.Y / (float)map.GetTileSize());
			// Walkable means inside the grid with a grid value of 0; FindPath overrides this for
			// its start and goal.
			bool walkable = x >= 0 && y >= 0 && x < map.grid.GetLength(0) && y < map.grid.GetLength(1) && map.grid[x, y] == 0;
			return new PathNode
			{
				Cell = new Point(x, y),
				Center = new Vector2(x * map.GetTileSize() + map.GetTileSize() / 2, y * map.GetTileSize() + map.GetTileSize() / 2),
				Walkable = walkable
			};
		}
	}

	/// <summary>
	/// NetValue adds BoostAmount only while BoostTime is above zero.
	/// </summary>
	public void SetBoost(int amount, float duration)
	{
		BoostAmount = amount;
		BoostTime = duration;
	}

	/// <summary>
	/// Snaps the area to its tile's centre, removes every listed spawner in the same cell, then
	/// appends the area, so it is the only one in that cell afterwards. Iterating backward keeps
	/// RemoveAt from skipping entries. Does nothing if the area, grid or spawner list is null.
	/// </summary>
	private static void PlaceOnGrid(BurningArea area)
	{
		TileMap map = GameSession.GetInstance()?.Grid;
		List<BurningArea> areas = GameSession.GetInstance()?.Spawners;
		if (area == null || map == null || areas == null)
		{
			return;
		}
		int tileSize = map.GetTileSize();
		int cellX = (int)(area.Center.X / (float)tileSize);
		int cellY = (int)(area.Center.Y / (float)tileSize);
		area.Center = new Vector2(cellX * tileSize + tileSize / 2f, cellY * tileSize + tileSize / 2f);
		for (int i = areas.Count - 1; i >= 0; i--)
		{
			BurningArea other = areas[i];
			int otherX = (int)(other.Center.X / (float)tileSize);
			int otherY = (int)(other.Center.Y / (float)tileSize);
			if (otherX == cellX && otherY == cellY)
			{
				areas.RemoveAt(i);
			}
		}
		areas.Add(area);
	}

	public void Charge(long amount)
	{
		// Caps Health at MaxHealth; a negative amount lowers Health with no floor.
		Health = Math.Min(Health + amount, MaxHealth);
	}

	public float CurrentBonus()
	{
		// The test is negated so that a NaN timer also yields no bonus.
		if (!(BonusTimer > 0f))
		{
			return 0f;
		}
		return Bonus;
	}

	public bool IsShielded()
	{
		// Shielded while ChainSpread is still later than the session's elapsed total seconds.
		return ChainSpread > GameSession.GetInstance().GetElapsedTime().TotalSeconds;
	}

	public long NetValue()
	{
		long boost = ((BoostTime > 0f) ? BoostAmount : 0);
		long piercing = (IsShielded() ? ArmorPiercing : 0);
		// Floored at zero; for example, 50 + 10 boost - 70 piercing gives 0.
		return Math.Max(0L, GetLastHitTick() + boost - piercing);
	}

	/// <summary>
	/// False for any enemy outside the map bounds; inside them, the result comes from IsFree on the
	/// truncated cell.
	/// </summary>
	private bool IsInWalkableCell(Enemy other, ref SearchState state)
	{
		int cellX = (int)(other.Position.X / state.Map.GetTileSize());
		int cellY = (int)(other.Position.Y / state.Map.GetTileSize());
		if (cellX >= 0 && cellY >= 0 && cellX < state.Map.GetWidth() && cellY < state.Map.GetHeight())
		{
			return state.Map.IsFree(cellX, cellY);
		}
		return false;
	}

	/// <summary>
	/// Skips null, itself, dead enemies and enemies off free cells. Only a strictly smaller squared
	/// distance replaces a pick, so ties keep the earlier candidate.
	/// </summary>
	private void ConsiderNearest(Enemy other, ref SearchState state)
	{
		if (other == null || other == this || !other.IsAlive() || !IsInWalkableCell(other, ref state))
		{
			return;
		}
		float distanceSq = Vector2.DistanceSquared(Position, other.Position);
		if (distanceSq < state.NearestDistanceSq)
		{
			state.NearestDistanceSq = distanceSq;
			state.Nearest = other;
		}
		if (other.Lane == Lane && distanceSq < state.SameKindDistanceSq)
		{
			state.SameKindDistanceSq = distanceSq;
			state.SameKind = other;
		}
	}

	private void PushApart(Enemy other, ref SteeringState state)
	{
		if (other != null && other != this && other != state.Excluded && other.IsAlive())
		{
			// Reach is 80% of this radius plus half the other's larger side; for example, Radius
			// 10 against a 20x30 enemy gives (10 + 15) * 0.8 = 20.
			float reach = (state.Radius + (float)Math.Max(other.width, other.height) * 0.5f) * 0.8f;
			float distanceSq = Vector2.DistanceSquared(Position, other.Position);
			if (!(distanceSq >= reach * reach))
			{
				// Units almost on top of each other would divide by about zero. Instead they take
				// a unit push whose angle is set by Id times the golden-ratio fraction, so
				// different Id values give different angles.
				if (distanceSq < 1f)
				{
					float angle = Id * 0.618034f % 1f * (MathF.PI * 2f);
					state.Steering += new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					return;
				}
				float distance = MathF.Sqrt(distanceSq);
				// Unit vector away from the other, scaled from about 1 near contact down to 0 at
				// reach; at distance 10 with reach 20 the push has length 0.5.
				state.Steering += (Position - other.Position) / distance * (1f - distance / reach);
			}
		}
	}

	/// <summary>
	/// Shared by the hit closures so they read one source and one amount.
	/// </summary>
	private sealed class HitContext
	{
		public Enemy Source;

		public long Amount;
	}

	private sealed class FireHitClosure
	{
		public Enemy Target;

		public HitContext Hit;

		/// <summary>
		/// Damage lands only if the target is still alive when this runs.
		/// </summary>
		internal void Apply()
		{
			if (Target.IsAlive())
			{
				Hit.Source.ApplyElementalDamage(Target, Hit.Amount, ElementType.Fire);
			}
		}
	}

	private sealed class EffectHitClosure
	{
		public Building Effect;

		public HitContext Hit;

		public Action OnComplete;

		/// <summary>
		/// Damage lands only if the building still has health when this runs.
		/// </summary>
		internal void Apply()
		{
			if (Effect.HasHealth())
			{
				Hit.Source.ApplyDamageToObject(Effect, Hit.Amount);
			}
		}
	}

	private sealed class MapContext
	{
		public TileMap Map;
	}

	private sealed class CellFilter
	{
		public int CellX;

		public int CellY;

		public MapContext Context;

		/// <summary>
		/// RemainingLife above zero implies Vitality is non-null, so the IsDisabled read only
		/// happens when a Vitality is present.
		/// </summary>
		internal bool Matches(Creature creature)
		{
			if (creature.RemainingLife() > 0 && (int)(creature.Position.X / (float)Context.Map.GetTileSize()) == CellX && (int)(creature.Position.Y / (float)Context.Map.GetTileSize()) == CellY)
			{
				return !creature.Vitality.IsDisabled;
			}
			return false;
		}
	}

	private sealed class ImpactClosure
	{
		public Building Effect;

		internal void Apply(Enemy target)
		{
			// Drains 0.1 only from targets that do not share a lane with the effect.
			if (!Enemy.SharesLane(Effect, target))
			{
				target.ApplyDrain(0.1f);
			}
		}
	}

	private sealed class ForceClosure
	{
		public float Force;

		internal void Apply(Enemy target)
		{
			target.AddResistance(Force, 0.5f);
		}
	}

	private sealed class DurationClosure
	{
		public long Duration;

		internal void Apply(Enemy target)
		{
			target.ApplyPoison(2f, Duration);
		}
	}

	private sealed class OffsetClosure
	{
		public float X3;

		public float Y3;

		internal void Apply(Enemy target)
		{
			target.Effects.Add((X3, Y3));
		}
	}

	public enum SpecialType
	{
		None,
		ShadowBlink,
		FlameDasher,
		Juggernaut
	}

	/// <summary>
	/// Static, so every Enemy instance shares these sets.
	/// </summary>
	private static HashSet<Point> OccupiedCells = new HashSet<Point>();

	private static HashSet<Point> ReservedCells = new HashSet<Point>();

	private static readonly Color DefaultAuraColor = new Color(255, 205, 115);

	private static readonly Color HealTint = new Color(95, 220, 110);

	private static readonly Color AlertTint = new Color(255, 140, 0);

	private static readonly Color IceTint = new Color(140, 210, 255);

	private static bool ShowDebug;
}
