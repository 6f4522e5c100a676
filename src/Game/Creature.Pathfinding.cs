/*
 * Extends Creature with elemental damage scaling, timed status effects and helpers for choosing
 * nearby creatures and pushing overlapping ones apart. The status setters write fields that
 * getters such as GetSlowFactor and GetDamageOutput read back. The nested PathFinder runs a
 * four-way grid A* search over the dungeon tiles. It keeps a binary-heap open list and
 * stamp-tagged per-cell arrays in static fields that every search reuses, so only one search may
 * run at a time. A search counter lets callers compare against MaxSearches through HasBudget and
 * clear it with ResetBudget.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using EvvaBex.Bosses;
using Game.Ui;
using Gameplay;
using Microsoft.Xna.Framework;

namespace Game;

public partial class Creature
{
    /// <summary>
    /// Static, so these sets are shared by every Creature rather than kept per instance.
    /// </summary>
    private static HashSet<Point> blockedCells = new HashSet<Point>();
    private static HashSet<Point> reservedCells = new HashSet<Point>();
    private static readonly Color DefaultTint = new Color(255, 205, 115);
    private static readonly Color PoisonColor = new Color(95, 220, 110);
    private static readonly Color LightningColor = new Color(255, 140, 0);
    private static readonly Color IceColor = new Color(140, 210, 255);
    private static bool IsChainingHit = false;

    /// <summary>
    /// Each listed status resists one element at 0.7 and is weak to one other element at 1.3. Every
    /// other pairing, and any status not listed, gives 1. For example, Frost takes 0.7 from Ice and
    /// 1.3 from Fire, while Phantom and Spectral are each weak to the element the other resists.
    /// </summary>
    private float GetElementMultiplier(ElementType element)
    {
        switch (CurrentStatus)
        {
            case Affinity.Blaze:
                if (element == ElementType.Fire)
                {
                    return 0.7f;
                }
                if (element == ElementType.Poison)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Frost:
                if (element == ElementType.Ice)
                {
                    return 0.7f;
                }
                if (element == ElementType.Fire)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Toxic:
                if (element == ElementType.Poison)
                {
                    return 0.7f;
                }
                if (element == ElementType.Lightning)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Storm:
                if (element == ElementType.Lightning)
                {
                    return 0.7f;
                }
                if (element == ElementType.Ice)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Irradiated:
                if (element == ElementType.Radiation)
                {
                    return 0.7f;
                }
                if (element == ElementType.Energy)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Charged:
                if (element == ElementType.Energy)
                {
                    return 0.7f;
                }
                if (element == ElementType.Fire)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Phantom:
                if (element == ElementType.Ethereal)
                {
                    return 0.7f;
                }
                if (element == ElementType.Spirit)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Spectral:
                if (element == ElementType.Spirit)
                {
                    return 0.7f;
                }
                if (element == ElementType.Ethereal)
                {
                    return 1.3f;
                }
                break;
            case Affinity.Stone:
                if (element == ElementType.Earth)
                {
                    return 0.7f;
                }
                if (element == ElementType.Lightning)
                {
                    return 1.3f;
                }
                break;
        }
        return 1f;
    }

    /// <summary>
    /// Stun state lives in IsTransient, which SetStunned and Stun both write, so IsStunned always
    /// mirrors it.
    /// </summary>
    public bool IsStunned => IsTransient;

    public void SetStunned(bool value)
    {
        IsTransient = value;
    }

    public void Stun()
    {
        SetStunned(true);
    }

    /// <summary>
    /// Stuns the creature and records the boss kind before the Aura is built, so the new Aura is
    /// created for a creature already in that state.
    /// </summary>
    public void ApplyBossEffect(BossType boss)
    {
        SetStunned(true);
        SetBossKind(boss);
        SetAura(new Aura(this, boss));
    }

    /// <summary>
    /// Overwrites any earlier slow instead of stacking it. GetSlowFactor reports Dread only while
    /// Lull stays positive. Passing disable as false leaves IsDisabled as it was rather than
    /// clearing it.
    /// </summary>
    public void ApplySlow(float factor, float duration, bool disable = true)
    {
        Dread = factor;
        Lull = duration;
        if (disable)
        {
            IsDisabled = true;
        }
    }

    /// <summary>
    /// The fraction is clamped to 0..0.99 and chill is floored at 0, so 1.5 becomes 0.99 and -2
    /// becomes 0. ArmorBreakDamage restarts at zero on every application, and the creature is
    /// always disabled.
    /// </summary>
    public void ApplyResistance(float fraction, float chill, float duration)
    {
        ArmorBreakFraction = MathHelper.Clamp(fraction, 0f, 0.99f);
        Chill = Math.Max(0f, chill);
        ArmorBreakTimer = duration;
        ArmorBreakDamage = 0L;
        IsDisabled = true;
    }

    /// <summary>
    /// Replaces any earlier bonus and timer. GetDamageOutput counts BonusDamage only while
    /// BonusTimer is above zero.
    /// </summary>
    public void ApplyBonus(int damage, float duration)
    {
        BonusDamage = damage;
        BonusTimer = duration;
    }

    /// <summary>
    /// Centres a listener in its tile and leaves it as the only listener recorded for that cell.
    /// With tile size 32, position (70, 10) falls in cell (2, 0) and moves to (80, 16). Returns
    /// without change if the listener, the game instance, its map or its listener list is missing.
    /// </summary>
    private static void SnapToGrid(GridListener listener)
    {
        DungeonMap map = MainGame.Instance?.tileMap;
        List<GridListener> listeners = MainGame.Instance?.Listeners;
        if (listener == null || map == null || listeners == null)
        {
            return;
        }
        int tileSize = map.TileSize;
        // The int cast truncates toward zero, so positions just left of or above the map origin
        // also land in cell 0.
        int cellX = (int)(listener.Position.X / tileSize);
        int cellY = (int)(listener.Position.Y / tileSize);
        listener.Position = new Vector2(cellX * tileSize + tileSize / 2f, cellY * tileSize + tileSize / 2f);
        // Walking backwards keeps indices valid while RemoveAt shifts later items. Any listener
        // already in this cell, including this same one, is dropped before the add below.
        for (int i = listeners.Count - 1; i >= 0; i--)
        {
            GridListener existing = listeners[i];
            int existingX = (int)(existing.Position.X / tileSize);
            int existingY = (int)(existing.Position.Y / tileSize);
            if (existingX == cellX && existingY == cellY)
            {
                listeners.RemoveAt(i);
            }
        }
        listeners.Add(listener);
    }

    public void Heal(long amount)
    {
        // Adds the amount and caps the result at MaxHealth, so healing 50 at 90 of 100 gives 100.
        SetHealth(Math.Min(GetHealth() + amount, MaxHealth));
    }

    public float GetSlowFactor()
    {
        // The negated comparison makes a NaN timer count as expired, so it also yields no slow.
        if (!(Lull > 0f))
        {
            return 0f;
        }
        return Dread;
    }

    /// <summary>
    /// Compared against total game time in seconds, so BurnUntil is an absolute time rather than a
    /// countdown.
    /// </summary>
    public bool IsBurning => BurnUntil > MainGame.Instance.Elapsed.TotalSeconds;

    public long GetDamageOutput()
    {
        // Base plus the active bonus minus the burn penalty, floored at zero. For example, base
        // 50, bonus 20 and burn 80 give -10, which is returned as 0.
        long bonus = BonusTimer > 0f ? BonusDamage : 0;
        long burn = IsBurning ? BurnDamage2 : 0L;
        return Math.Max(0L, InstallTick + bonus - burn);
    }

    private bool CanTarget(int slot, ref MoveContext context)
    {
        // In a relevant context every slot passes; otherwise the slot's owner must differ from
        // ElementKey.
        return context.IsRelevant || MainGame.GetOwnerSlot(slot) != context.ElementKey;
    }

    private bool IsInRange(Vector2 point, ref MoveContext context)
    {
        // Outside a relevant context any point passes; inside one, the point must lie within 1500
        // units of Hover.
        return !context.IsRelevant || Vector2.Distance(point, Hover) <= 1500f;
    }

    private bool IsWalkable(Creature other, ref NearestSearch search)
    {
        // Converts the other creature's position to a tile cell. The cell is accepted only when it
        // lies inside the map bounds and is open.
        int cellX = (int)(other.Position.X / search.Map.TileSize);
        int cellY = (int)(other.Position.Y / search.Map.TileSize);
        return cellX >= 0 && cellY >= 0 && cellX < search.Map.Rows && cellY < search.Map.Columns && search.Map.IsOpen(cellX, cellY);
    }

    /// <summary>
    /// Skips missing, self, dead and off-grid creatures, then updates two independent records. The
    /// closest creature overall goes to Second with NearestDistance, and the closest one sharing
    /// this OwnerId goes to Sibling with SecondDistance. Distances stay squared, so any starting
    /// limits the caller seeds must be squared too, and one creature can fill both records.
    /// </summary>
    private void TryNearest(Creature other, ref NearestSearch search)
    {
        if (other == null || ReferenceEquals(other, this) || !other.HasHealth || !IsWalkable(other, ref search))
        {
            return;
        }
        float distanceSquared = Vector2.DistanceSquared(Position, other.Position);
        if (distanceSquared < search.NearestDistance)
        {
            search.NearestDistance = distanceSquared;
            search.Second = other;
        }
        if (other.OwnerId == OwnerId && distanceSquared < search.SecondDistance)
        {
            search.SecondDistance = distanceSquared;
            search.Sibling = other;
        }
    }

    /// <summary>
    /// Adds the repulsion from one neighbour into context.Push, which accumulates across calls.
    /// Skips missing creatures, self, the context's excluded Other and dead ones.
    /// </summary>
    private void PushApart(Creature other, ref AvoidanceContext context)
    {
        if (other == null || ReferenceEquals(other, this) || ReferenceEquals(other, context.Other) || !other.HasHealth)
        {
            return;
        }
        // Reach is 80% of the radius plus half the neighbour's larger side. For example, radius 10
        // with a 20 by 30 body gives (10 + 15) * 0.8 = 20.
        float reach = (context.Radius + Math.Max(other.BodyWidth, other.BodyHeight) * 0.5f) * 0.8f;
        float distanceSquared = Vector2.DistanceSquared(Position, other.Position);
        if (distanceSquared >= reach * reach)
        {
            return;
        }
        // Near-coincident creatures have no usable direction and would divide by almost zero.
        // Id times the golden ratio fraction picks a unit direction instead, so Id 1 gives
        // about 0.618 of a turn.
        if (distanceSquared < 1f)
        {
            float angle = Id * 0.618034f % 1f * 6.2831855f;
            context.Push += new Vector2(MathF.Cos(angle), MathF.Sin(angle));
            return;
        }
        float distance = MathF.Sqrt(distanceSquared);
        // The unit direction away from the neighbour, scaled linearly from 1 at contact to 0 at
        // reach. At distance 10 with reach 20, the push has length 0.5.
        context.Push += (Position - other.Position) / distance * (1f - distance / reach);
    }

    /// <summary>
    /// One step of a returned path: the grid cell, the world-space centre of that cell, the cost
    /// from the start and the Manhattan estimate to the goal. Cost and estimate both use 10 per
    /// tile.
    /// </summary>
    public struct PathNode
    {
        public Point Cell;
        public Vector2 Center;
        public int Cost;
        public int Heuristic;
        public bool Walkable;

        public int Total => Cost + Heuristic;
    }

    public static class PathFinder
    {
        /// <summary>
        /// The number of searches allowed between ResetBudget calls. FindPath counts itself but
        /// never checks HasBudget, so enforcing the limit is left to callers.
        /// </summary>
        public const int MaxSearches = 6;
        public static readonly bool TraceEnabled = false;
        /// <summary>
        /// When tracing is on, holds every cell the latest search popped, in pop order; each traced
        /// search clears it first.
        /// </summary>
        public static List<Point> TracePoints = new List<Point>();

        private static int searchCount;
        /// <summary>
        /// The search generation number. A per-cell entry counts for the current search only if it
        /// equals this value, which lets the arrays be reused without clearing.
        /// </summary>
        private static int stamp;
        /// <summary>
        /// Per cell index x * height + y, holds the stamp of the search that last popped that cell,
        /// marking it closed.
        /// </summary>
        private static int[] gScores = Array.Empty<int>();
        /// <summary>
        /// Holds the stamp of the search that last discovered each cell; a match means that cell's
        /// cameFrom entry is valid now.
        /// </summary>
        private static int[] cameFromStamp = Array.Empty<int>();
        /// <summary>
        /// Holds the parent cell index used to rebuild the path, or -1 for the start.
        /// </summary>
        private static int[] cameFrom = Array.Empty<int>();
        private static readonly List<HeapNode> openHeap = new List<HeapNode>();
        /// <summary>
        /// Four-way moves only, so paths never step diagonally.
        /// </summary>
        private static readonly Point[] neighbourOffsets = new Point[]
        {
            new Point(0, -1),
            new Point(0, 1),
            new Point(-1, 0),
            new Point(1, 0)
        };

        public static bool HasBudget => searchCount < MaxSearches;

        public static void ResetBudget()
        {
            searchCount = 0;
        }

        /// <summary>
        /// Returns a start-first list of cells from the start to the goal. The list is empty when
        /// the goal is unreachable or the 10000-pop cap runs out. A supplied output list is
        /// cleared, filled and returned as the same instance.
        /// </summary>
        public static List<PathNode> FindPath(Vector2 start, Vector2 goal, DungeonMap map, List<DamageZone> zones, int limit, List<PathNode> output = null)
        {
            searchCount++;
            List<PathNode> path = output ?? new List<PathNode>();
            path.Clear();
            goal = Creature.SnapToGrid(goal, map.TileSize);
            PathNode startNode = ToNode(start, map);
            PathNode goalNode = ToNode(goal, map);
            int width = map.Tiles.GetLength(0);
            int height = map.Tiles.GetLength(1);
            Point goalCell = goalNode.Cell;
            Point startCell = startNode.Cell;
            int tileSize = map.TileSize;
            int cellCount = width * height;
            // The arrays only grow. Fresh arrays are all zero, so the stamp restarts at 0 and the
            // next search uses 1, which no fresh entry can match.
            if (gScores.Length < cellCount)
            {
                gScores = new int[cellCount];
                cameFromStamp = new int[cellCount];
                cameFrom = new int[cellCount];
                stamp = 0;
            }
            int currentStamp = ++stamp;
            openHeap.Clear();
            int order = 0;
            bool startInBounds = startCell.X >= 0 && startCell.Y >= 0 && startCell.X < width && startCell.Y < height;
            // An out-of-bounds start gets index -1 and leaves no mark in the arrays. BuildPath
            // then finishes directly on the start cell.
            int startIndex = startInBounds ? startCell.X * height + startCell.Y : -1;
            if (startInBounds)
            {
                cameFromStamp[startIndex] = currentStamp;
                cameFrom[startIndex] = -1;
            }
            PushHeap(new HeapNode
            {
                Priority = 0,
                HeuristicCost = 0,
                Order = order++,
                Cost = 0,
                Cell = startCell,
                CellIndex = startIndex
            });
            if (TraceEnabled)
            {
                TracePoints.Clear();
            }
            int iterations = 0;
            while (openHeap.Count > 0)
            {
                // Caps the work at 10000 pops. A search that hits the cap falls through and
                // returns the cleared, empty path.
                if (++iterations > 10000)
                {
                    break;
                }
                HeapNode node = PopMin();
                if (TraceEnabled)
                {
                    TracePoints.Add(node.Cell);
                }
                if (node.CellIndex >= 0)
                {
                    // Marks the cell closed. Together with cameFromStamp, this lets each in-bounds
                    // cell enter the heap at most once per search.
                    gScores[node.CellIndex] = currentStamp;
                }
                if (node.Cell == goalCell)
                {
                    return BuildPath(path, node, startCell, goalCell, height, tileSize);
                }
                for (int i = 0; i < neighbourOffsets.Length; i++)
                {
                    int x = node.Cell.X + neighbourOffsets[i].X;
                    int y = node.Cell.Y + neighbourOffsets[i].Y;
                    if (x < 0 || y < 0 || x >= width || y >= height)
                    {
                        continue;
                    }
                    Point neighbour = new Point(x, y);
                    // Blocked tiles are allowed when they are the start or goal cell, so a search
                    // can begin or end on a closed tile. On a focused map, every other cell must
                    // also lie inside MapRegion.
                    bool passable = map.IsOpen(x, y) || neighbour == goalCell || neighbour == startCell;
                    if (passable && map.IsFocused && neighbour != goalCell && neighbour != startCell)
                    {
                        passable = map.MapRegion.Contains(neighbour);
                    }
                    if (!passable)
                    {
                        continue;
                    }
                    int index = x * height + y;
                    // The first discovery of a cell fixes its parent and cost; later routes to
                    // that cell are ignored.
                    if (gScores[index] == currentStamp || cameFromStamp[index] == currentStamp)
                    {
                        continue;
                    }
                    int cost = node.Cost + 10;
                    // Each step costs 10, and the estimate is the Manhattan distance times 10.
                    // Moving to (3, 4) toward goal (6, 8) from a node of cost 20 gives cost 30,
                    // heuristic 70 and priority 100.
                    int heuristic = (Math.Abs(x - goalCell.X) + Math.Abs(y - goalCell.Y)) * 10;
                    cameFromStamp[index] = currentStamp;
                    cameFrom[index] = node.CellIndex;
                    PushHeap(new HeapNode
                    {
                        Priority = cost + heuristic,
                        HeuristicCost = heuristic,
                        Order = order++,
                        Cost = cost,
                        Cell = neighbour,
                        CellIndex = index
                    });
                }
            }
            return path;
        }

        /// <summary>
        /// Orders nodes by priority first. Ties go to the smaller heuristic, favouring cells nearer
        /// the goal, and then to insertion order, so equal nodes pop first-in first-out and results
        /// repeat.
        /// </summary>
        private static bool IsLower(in HeapNode a, in HeapNode b)
        {
            if (a.Priority != b.Priority)
            {
                return a.Priority < b.Priority;
            }
            if (a.HeuristicCost != b.HeuristicCost)
            {
                return a.HeuristicCost < b.HeuristicCost;
            }
            return a.Order < b.Order;
        }

        /// <summary>
        /// Appends the node and sifts it up, swapping with the parent at (index - 1) / 2 while the
        /// new node ranks lower. For index 5, the parent is 2.
        /// </summary>
        private static void PushHeap(HeapNode node)
        {
            List<HeapNode> heap = openHeap;
            heap.Add(node);
            int index = heap.Count - 1;
            while (index > 0)
            {
                int parent = (index - 1) / 2;
                HeapNode child = heap[index];
                HeapNode above = heap[parent];
                if (!IsLower(in child, in above))
                {
                    break;
                }
                heap[index] = above;
                heap[parent] = child;
                index = parent;
            }
        }

        /// <summary>
        /// Removes the root of a non-empty heap by moving the last node to the top and sifting it
        /// down toward the lower-ranked child at 2i + 1 or 2i + 2. With one node left, that node is
        /// copied onto itself and removed, and the loop ends at once.
        /// </summary>
        private static HeapNode PopMin()
        {
            List<HeapNode> heap = openHeap;
            HeapNode top = heap[0];
            int last = heap.Count - 1;
            heap[0] = heap[last];
            heap.RemoveAt(last);
            int index = 0;
            while (true)
            {
                int left = index * 2 + 1;
                int right = left + 1;
                int smallest = index;
                if (left < heap.Count)
                {
                    HeapNode candidate = heap[left];
                    HeapNode current = heap[smallest];
                    if (IsLower(in candidate, in current))
                    {
                        smallest = left;
                    }
                }
                if (right < heap.Count)
                {
                    HeapNode candidate = heap[right];
                    HeapNode current = heap[smallest];
                    if (IsLower(in candidate, in current))
                    {
                        smallest = right;
                    }
                }
                if (smallest == index)
                {
                    break;
                }
                HeapNode swap = heap[smallest];
                heap[smallest] = heap[index];
                heap[index] = swap;
                index = smallest;
            }
            return top;
        }

        /// <summary>
        /// Follows cameFrom links from the goal back to the start, adding a node per cell with cost
        /// dropping 10 per step. It then reverses the list so it runs from start to goal and
        /// includes both ends. A start equal to the goal yields a single node.
        /// </summary>
        private static List<PathNode> BuildPath(List<PathNode> path, HeapNode end, Point start, Point goal, int height, int tileSize)
        {
            Point cell = end.Cell;
            int index = end.CellIndex;
            int cost = end.Cost;
            while (true)
            {
                path.Add(new PathNode
                {
                    Cell = cell,
                    Center = new Vector2(cell.X * tileSize + tileSize / 2, cell.Y * tileSize + tileSize / 2),
                    Walkable = true,
                    Cost = cost,
                    Heuristic = (Math.Abs(cell.X - goal.X) + Math.Abs(cell.Y - goal.Y)) * 10
                });
                if (cell == start)
                {
                    break;
                }
                // Index -1 means there is no recorded parent, which happens when the start was out
                // of bounds; the walk then ends on the start cell directly.
                int previous = index >= 0 ? cameFrom[index] : -1;
                if (previous < 0)
                {
                    cell = start;
                    index = -1;
                }
                else
                {
                    index = previous;
                    // Inverts index = x * height + y. With height 10, index 43 is cell (4, 3).
                    cell = new Point(index / height, index % height);
                }
                cost -= 10;
            }
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Maps a world position to its tile by truncating division. Walkable is true only for an
        /// in-bounds tile whose value is 0. The centre uses integer half-tile offsets, so a
        /// 33-pixel tile's centre sits 16 pixels in.
        /// </summary>
        private static PathNode ToNode(Vector2 position, DungeonMap map)
        {
            int x = (int)(position.X / map.TileSize);
            int y = (int)(position.Y / map.TileSize);
            bool walkable = x >= 0 && y >= 0 && x < map.Tiles.GetLength(0) && y < map.Tiles.GetLength(1) && map.Tiles[x, y] == 0;
            return new PathNode
            {
                Cell = new Point(x, y),
                Center = new Vector2(x * map.TileSize + map.TileSize / 2, y * map.TileSize + map.TileSize / 2),
                Walkable = walkable
            };
        }

        /// <summary>
        /// An open-list entry. CellIndex is -1 only for an out-of-bounds start, and Order is the
        /// per-search counter used to break ties.
        /// </summary>
        private struct HeapNode
        {
            public int Priority;
            public int HeuristicCost;
            public int Order;
            public int Cost;
            public int CellIndex;
            public Point Cell;
        }
    }

    public enum ChargeElement : byte
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
    }

    public enum SpecialType
    {
        None = 0,
        ShadowBlink = 1,
        FlameDasher = 2,
        Juggernaut = 3,
    }

    /// <summary>
    /// Scratch record passed by reference to TryNearest, so one struct gathers results across a
    /// scan of many creatures.
    /// </summary>
    private struct NearestSearch
    {
        public DungeonMap Map;
        public Creature Nearest;
        public float NearestDistance;
        public Creature Second;
        public float SecondDistance;
        public Creature Sibling;
    }

    private struct MoveContext
    {
        public bool IsRelevant;
        public int ElementKey;
        public Creature Self;
    }

    /// <summary>
    /// PushApart adds its results to the running Push sum and skips Other on every call. Radius is
    /// added to each neighbour's half size to form the reach.
    /// </summary>
    private struct AvoidanceContext
    {
        public Creature Source;
        public Creature Other;
        public float Radius;
        public Vector2 Push;
    }
}
