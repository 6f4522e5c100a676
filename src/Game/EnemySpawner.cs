/*
 * Keeps the match's creatures in one id-keyed dictionary and runs their life each frame: spawning
 * on a timer or through SpreadSpawner, updating, removing the dead, merging and drawing. Update
 * and UpdateRemote both refresh tower damage zones and rebuild two spatial grids before any
 * creature moves. They then collect and process dead creatures, tick beams and projectiles, and
 * finally add creatures queued during the frame. Update alone spawns, scores kills and merges. The
 * spawn methods share nextEntityId; inside a battle, most of them build an id by prefixing the
 * owner's absolute number to that counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boss;
using EvvaBex;
using EvvaBex.Bosses;
using f;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    internal class EnemySpawner
    {
        /// <summary>
        /// Creatures keyed by id. The field is internal and GetEntities returns the same instance,
        /// so code outside this class can read and change it directly.
        /// </summary>
        internal Dictionary<int, Creature> entities = new Dictionary<int, Creature>();
        private Texture2D creatureTexture;
        /// <summary>
        /// Seconds between timer-driven spawns in Update; SetSpawnInterval changes it and nothing
        /// here clamps it.
        /// </summary>
        private double spawnInterval = 1.0;
        /// <summary>
        /// Elapsed seconds since the last spawn attempt. It resets to zero whenever it reaches
        /// spawnInterval, whether or not the spawn is then allowed.
        /// </summary>
        private double spawnTimer;
        /// <summary>
        /// The same dictionary instance given to the constructor, so RemoveSpawnPoint also changes
        /// the caller's copy. Spawns use the center of a chosen rectangle.
        /// </summary>
        private Dictionary<Point, Rectangle> spawnPoints;
        private Random random = new Random();
        /// <summary>
        /// Timer spawns copy these four values into SetStats, and SpawnBoss falls back to them when
        /// its own arguments are negative. SetBaseStats clamps each one at zero.
        /// </summary>
        public long baseDamage = 50L;
        public int baseMoveSpeed = 400;
        public long baseSpeed = 1L;
        public long bonusHealth;
        /// <summary>
        /// Passed to SetCurrentStatus on timer-spawned creatures, units and bosses.
        /// </summary>
        public Affinity faction;
        /// <summary>
        /// Running score from unowned, non-fixed kills, where each kill adds 1 plus the creature's
        /// tier.
        /// </summary>
        public int killScore;
        internal int nextEntityId;
        /// <summary>
        /// The value equals int.MinValue, which works as a "no override" sentinel. While any other
        /// value is set, spawned creatures and bosses take it as their OwnerId.
        /// </summary>
        private int ownerOverride = -2147483648;
        /// <summary>
        /// Creatures from the queue methods wait here. They are only added to entities at the end
        /// of Update or UpdateRemote, after every loop over entities in that call has finished.
        /// </summary>
        private List<Creature> pendingEntities = new List<Creature>();
        private List<o> beams = new List<o>();
        private List<P> projectiles = new List<P>();
        private int bounty;
        private float critChance;
        private bool marked;
        private long lastHitPercent;
        private bool hidden;
        /// <summary>
        /// Base chance for a new creature to roll a special type. SpecialChance scales it.
        /// </summary>
        private const float BaseSpecialChance = 0.08f;
        /// <summary>
        /// Accumulates seconds so MergeBumping only does its full pass every MergeInterval seconds.
        /// </summary>
        private double mergeTimer;
        private const double MergeInterval = 0.25;
        /// <summary>
        /// MergeBumping compares squared distances against 6400, which is this radius squared.
        /// </summary>
        private const float MergeRadius = 80f;
        /// <summary>
        /// A creature whose Tier() is 3 or more is never picked as a merge target.
        /// </summary>
        public const int MaxMergeTier = 3;
        /// <summary>
        /// Reused every frame by RefreshZones and returned to creatures' Update calls, so callers
        /// must not keep it across frames.
        /// </summary>
        private readonly List<DamageZone> zones = new List<DamageZone>();
        private readonly List<int> deadIds = new List<int>();
        /// <summary>
        /// Maps a tile coordinate to the first zone whose tower origin falls in that tile. A later
        /// tower in the same tile does not replace it.
        /// </summary>
        private readonly Dictionary<Point, DamageZone> zonesByCell = new Dictionary<Point, DamageZone>();
        /// <summary>
        /// Keeps one DamageZone per tower across frames, so state a creature holds on a zone object
        /// survives RefreshZones.
        /// </summary>
        private readonly Dictionary<GameContext, DamageZone> zonesByTower = new Dictionary<GameContext, DamageZone>();
        public const float GridCellSize = 800f;
        private int gridColumns;
        private int gridRows;
        /// <summary>
        /// Lookup grid of 800-unit cells stored flat as column * gridRows + row. cellHeads holds
        /// the first entity index of each cell, or -1 when the cell is empty. nextInCell chains the
        /// remaining indices of that cell, and entityCell records each index's cell so UpdateCell
        /// can unlink it.
        /// </summary>
        private int[] cellHeads = Array.Empty<int>();
        /// <summary>
        /// Entity at each grid index. RebuildGrid also writes the index into the creature's CellX
        /// and CellY so the entry can be found again.
        /// </summary>
        private Creature[] gridEntities = Array.Empty<Creature>();
        private int[] nextInCell = Array.Empty<int>();
        private int[] entityCell = Array.Empty<int>();
        private int gridCount;
        /// <summary>
        /// Number of creatures with OwnerId &gt;= 0 that still have health, as counted during the
        /// last RebuildGrid.
        /// </summary>
        private int ownedCount;
        internal const float SeparationCellSize = 140f;
        private const int MaxNeighbors = 16;
        /// <summary>
        /// Separation grid of 140-unit cells in counting-sort layout. After a rebuild, the entries
        /// of cell c occupy sepEntities, sepPositions and sepRadii from sepCellStarts[c + 1] up to
        /// sepCellStarts[c + 2]. The arrays are two entries longer than the cell count so the last
        /// cell also has an end bound.
        /// </summary>
        private int[] sepCellStarts = Array.Empty<int>();
        private Creature[] sepEntities = Array.Empty<Creature>();
        private Vector2[] sepPositions = Array.Empty<Vector2>();
        private float[] sepRadii = Array.Empty<float>();
        /// <summary>
        /// Scratch arrays that hold accepted creatures and their cells between the counting pass
        /// and the placement pass of RebuildSeparationGrid.
        /// </summary>
        private Creature[] sepScratch = Array.Empty<Creature>();
        private int[] sepScratchCells = Array.Empty<int>();
        private int sepColumns;
        private int sepRows;
        /// <summary>
        /// False until a rebuild finishes with at least two creatures placed. SeparationForce and
        /// AnyEnemyNear return neutral results while it is false.
        /// </summary>
        private bool separationReady;
        /// <summary>
        /// When set, SpawnTick uses this position in place of a random spawn point.
        /// </summary>
        public Vector2? forcedSpawn;
        /// <summary>
        /// Ascension state: when spawnCounter reaches ascensionAt, the creature spawned at that
        /// moment ascends. ascensionsLeft counts further ascensions, each scheduled four spawns
        /// after the previous one.
        /// </summary>
        private bool ascensionPending;
        private int ascensionAt;
        private int spawnCounter;
        private int ascensionsLeft;
        /// <summary>
        /// Reused by MergeBumping so no new list or set is allocated on each merge pass.
        /// </summary>
        private readonly List<KeyValuePair<int, Creature>> mergeCandidates = new List<KeyValuePair<int, Creature>>();
        private readonly HashSet<int> mergedIds = new HashSet<int>();

        /// <summary>
        /// Stores the reference, not a copy, so later changes through RemoveSpawnPoint are visible
        /// to the caller.
        /// </summary>
        public EnemySpawner(Dictionary<Point, Rectangle> points)
        {
            spawnPoints = points;
        }

        public int GetBounty() => bounty;
        public void SetBounty(int value) => bounty = value;
        public float GetCritChance() => critChance;
        public void SetCritChance(float value) => critChance = value;
        public bool IsMarkedSpawn() => marked;
        public void SetMarkedSpawn(bool value) => marked = value;
        public long GetLastHitPercent() => lastHitPercent;
        public void SetLastHitPercent(long value) => lastHitPercent = value;
        public bool IsHiddenSpawn() => hidden;
        public void SetHiddenSpawn(bool value) => hidden = value;

        public IReadOnlyList<o> GetBeams() => beams;
        public bool HasEntities() => entities.Count > 0;

        /// <summary>
        /// Doubles the base chance while CooldownNova is above zero, multiplies by gainB, and caps
        /// the result at 0.9. Example: with the nova active and gainB 1.5, 0.08 * 2 * 1.5 gives
        /// 0.24. Before the world is ready it returns the base 0.08 unscaled.
        /// </summary>
        private static float SpecialChance()
        {
            MainGame game = MainGame.Instance();
            if (!game.IsWorldReady())
            {
                return BaseSpecialChance;
            }

            float chance = BaseSpecialChance * (game.CooldownNova > 0 ? 2f : 1f) * game.gainB;
            return Math.Min(0.9f, chance);
        }

        public Dictionary<int, Creature>.ValueCollection Creatures() => entities.Values;
        public Dictionary<Point, DamageZone> ZonesByCell() => zonesByCell;

        /// <summary>
        /// Each value is clamped at zero, so negative input becomes 0 and is never rejected.
        /// </summary>
        public void SetBaseStats(long damage, int moveSpeed, long speed, long health = 0L)
        {
            baseDamage = Math.Max(0L, damage);
            baseMoveSpeed = Math.Max(0, moveSpeed);
            baseSpeed = Math.Max(0L, speed);
            bonusHealth = Math.Max(0L, health);
        }
        public void SetOwnerOverride(int owner) { ownerOverride = owner; }
        public void ClearOwnerOverride() { ownerOverride = int.MinValue; }
        public void SetSpawnInterval(double interval) { spawnInterval = interval; }
        public double SpawnInterval() => spawnInterval;
        /// <summary>
        /// Rebuilds the zone list and the tile lookup from the current towers. It reuses each
        /// tower's DamageZone, moves it to the tower's position, and sets ticks to its index in the
        /// list. With no tile map the tile size is 0, so zonesByCell stays empty. Example: with
        /// tile size 64, a tower at (200, 130) is keyed at tile (3, 2).
        /// </summary>
        private List<DamageZone> RefreshZones()
        {
            zones.Clear();
            zonesByCell.Clear();
            int tileSize = ((MainGame.Instance().tileMap != null) ? MainGame.Instance().tileMap.TileSize() : 0);
            foreach (GameContext tower in MainGame.Instance().Cells.Values)
            {
                if (!zonesByTower.TryGetValue(tower, out var zone))
                {
                    zone = new DamageZone
                    {
                        Status = tower
                    };
                    zonesByTower[tower] = zone;
                }

                zone.Origin = tower.myf;
                zone.ticks = zones.Count;
                zones.Add(zone);
                if (tileSize > 0)
                {
                    Point key = new Point((int)(tower.myf.X / (float)tileSize), (int)(tower.myf.Y / (float)tileSize));
                    if (!zonesByCell.ContainsKey(key))
                    {
                        zonesByCell[key] = zone;
                    }
                }
            }

            // A count mismatch means the dictionary still holds towers that no longer exist. It is
            // rebuilt from the live zones so removed towers' zones are dropped.
            if (zonesByTower.Count != zones.Count)
            {
                zonesByTower.Clear();
                foreach (DamageZone item in zones)
                {
                    if (item.Status != null)
                    {
                        zonesByTower[item.Status] = item;
                    }
                }
            }

            return zones;
        }
        public bool HasGrid() => gridColumns > 0 && gridRows > 0;
        /// <summary>
        /// Rounds up, so 1700 gives 3 cells; zero or negative lengths give 0.
        /// </summary>
        public static int CellsFor(float length) { if (length <= 0f) return 0; return (int)Math.Ceiling(length / 800f); }
        /// <summary>
        /// Floors and then clamps into the grid, so positions outside the map fall into the edge
        /// column. If no grid exists yet (gridColumns is 0), the upper clamp leaves -1, so callers
        /// check HasGrid first.
        /// </summary>
        public int ColumnFor(float x)
        {
            int column = (int)Math.Floor(x / 800f);
            if (column < 0) column = 0;
            if (column >= gridColumns) column = gridColumns - 1;
            return column;
        }
        public int RowFor(float y)
        {
            int row = (int)Math.Floor(y / 800f);
            if (row < 0) row = 0;
            if (row >= gridRows) row = gridRows - 1;
            return row;
        }
        /// <summary>
        /// Returns -1 both for coordinates outside the grid and for empty cells. Walk a cell with
        /// NextInCell until -1 and read each index with EntityAt.
        /// </summary>
        public int CellHead(int column, int row)
        {
            if (column < 0 || row < 0 || column >= gridColumns || row >= gridRows) return -1;
            return cellHeads[column * gridRows + row];
        }
        public int NextInCell(int index) => nextInCell[index];
        public Creature EntityAt(int index) => gridEntities[index];
        private int CellIndexOf(Vector2 position) => ColumnFor(position.X) * gridRows + RowFor(position.Y);
        /// <summary>
        /// Clears the lookup grid and reinserts every creature, one grid index per dictionary
        /// entry. Each entity is pushed onto the front of its cell's list, so a cell lists its
        /// entities in reverse insertion order. Without a usable tile map the grid is one cell.
        /// Example: a map where Rows() * TileSize() is 2000 gives 3 columns.
        /// </summary>
        private void RebuildGrid()
        {
            DungeonMap map = MainGame.Instance().tileMap;
            int columns = 1, rows = 1;
            if (map != null && map.Tiles != null && map.TileSize() > 0)
            {
                columns = Math.Max(1, (int)Math.Ceiling((double)map.Rows() * (double)map.TileSize() / 800.0));
                rows = Math.Max(1, (int)Math.Ceiling((double)map.Columns() * (double)map.TileSize() / 800.0));
            }

            int cellCount = columns * rows;
            // The cell array only grows, never shrinks, so the reset loop below touches just the
            // cellCount cells in use.
            if (cellHeads.Length < cellCount)
            {
                cellHeads = new int[cellCount];
            }

            gridColumns = columns;
            gridRows = rows;
            for (int i = 0; i < cellCount; i++)
            {
                cellHeads[i] = -1;
            }

            int count = entities.Count;
            if (gridEntities.Length < count)
            {
                // Grows to double the needed size, with at least 64 slots, so a slowly rising
                // creature count does not reallocate every frame.
                int capacity = Math.Max(64, count * 2);
                gridEntities = new Creature[capacity];
                nextInCell = new int[capacity];
                entityCell = new int[capacity];
            }

            gridCount = 0;
            int owned = 0;
            foreach (Creature creature in entities.Values)
            {
                if (creature.OwnerId >= 0 && creature.HasHealth())
                {
                    owned++;
                }

                int index = gridCount++;
                gridEntities[index] = creature;
                // Both coordinates hold the grid index. UpdateCell reads CellX to find the entry,
                // and SeparationForce uses CellY to pick a per-creature direction.
                creature.CellX = index;
                creature.CellY = index;
                int cell = CellIndexOf(creature.Position);
                entityCell[index] = cell;
                nextInCell[index] = cellHeads[cell];
                cellHeads[cell] = index;
            }

            // Slots past gridCount are cleared so the array holds no references to creatures
            // removed since an earlier, larger build.
            if (gridEntities.Length > gridCount)
            {
                Array.Clear(gridEntities, gridCount, gridEntities.Length - gridCount);
            }

            SetOwnedCount(owned);
        }
        internal int OwnedCount() => ownedCount;
        private void SetOwnedCount(int count) { ownedCount = count; }
        internal int Count() => entities.Count;
        /// <summary>
        /// Builds the separation grid in two passes: count creatures per cell, then place them in
        /// cell order. Only unowned, living creatures that are not IsDead2 and not jumping are
        /// included, and creatures outside the map are skipped. Nothing is built before the world
        /// is ready, without a tile map, or with fewer than two entities.
        /// </summary>
        private void RebuildSeparationGrid()
        {
            separationReady = false;
            MainGame game = MainGame.Instance();
            DungeonMap map = game.tileMap;
            if (!game.IsWorldReady() || map == null || map.Tiles == null || map.TileSize() <= 0 || entities.Count < 2)
            {
                return;
            }

            int columns = Math.Max(1, (int)Math.Ceiling((double)map.Rows() * (double)map.TileSize() / 140.0));
            int rows = Math.Max(1, (int)Math.Ceiling((double)map.Columns() * (double)map.TileSize() / 140.0));
            int cellCount = columns * rows;
            // A reused array must be zeroed because the counting pass increments it in place.
            if (sepCellStarts.Length < cellCount + 2)
            {
                sepCellStarts = new int[cellCount + 2];
            }
            else
            {
                Array.Clear(sepCellStarts, 0, cellCount + 2);
            }

            sepColumns = columns;
            sepRows = rows;
            int count = entities.Count;
            if (sepScratch.Length < count)
            {
                int capacity = Math.Max(128, count * 2);
                sepScratch = new Creature[capacity];
                sepScratchCells = new int[capacity];
                sepEntities = new Creature[capacity];
                sepPositions = new Vector2[capacity];
                sepRadii = new float[capacity];
            }

            int used = 0;
            foreach (Creature creature in entities.Values)
            {
                if (!creature.HasHealth() || creature.OwnerId >= 0 || creature.IsDead2 || creature.IsJumping())
                {
                    continue;
                }

                int column = (int)(creature.Position.X / 140f);
                int row = (int)(creature.Position.Y / 140f);
                if (column >= 0 && row >= 0 && column < columns && row < rows)
                {
                    int cell = column * rows + row;
                    sepScratch[used] = creature;
                    sepScratchCells[used] = cell;
                    // Counts go into slot cell + 1, so slot 0 stays 0 and the running sum below
                    // turns slot c + 1 into the end index of cell c.
                    sepCellStarts[cell + 1]++;
                    used++;
                }
            }

            // With fewer than two placed creatures there is nothing to separate, so
            // separationReady stays false.
            if (used < 2)
            {
                Array.Clear(sepScratch, 0, used);
                return;
            }

            // Running sum. Example with cell 0 holding 2 creatures and cell 1 holding 1: the slots
            // go from [0, 2, 1] to [0, 2, 3], and slot 3 is set to 3.
            for (int i = 0; i < cellCount; i++)
            {
                sepCellStarts[i + 1] += sepCellStarts[i];
            }

            sepCellStarts[cellCount + 1] = used;
            // Placing from the back decrements each end index to a start index and keeps each
            // cell's original order. In the example the final slots are [0, 0, 2, 3]: cell 0 spans
            // [0, 2) and cell 1 spans [2, 3).
            for (int index = used - 1; index >= 0; index--)
            {
                Creature creature = sepScratch[index];
                int slot = --sepCellStarts[sepScratchCells[index] + 1];
                sepEntities[slot] = creature;
                sepPositions[slot] = creature.Position;
                sepRadii[slot] = creature.GetRadius();
            }

            // Scratch references are dropped so creatures are not kept alive until the next
            // rebuild.
            Array.Clear(sepScratch, 0, used);
            if (sepEntities.Length > used)
            {
                Array.Clear(sepEntities, used, sepEntities.Length - used);
            }

            separationReady = true;
        }
        /// <summary>
        /// Sums a push away from each nearby unowned creature in the 3 x 3 block of 140-unit cells
        /// around the given creature. The reach is capped at 140, so no neighbor in range can lie
        /// outside that block. Each term is the unit direction scaled by (reach - distance) /
        /// reach, which falls from 1 at contact to 0 at full reach. Example: reach 100 at distance
        /// 40 gives 0.6. The scan stops after 16 neighbors.
        /// </summary>
        internal Vector2 SeparationForce(Creature creature, float radius)
        {
            if (!separationReady)
            {
                return Vector2.Zero;
            }

            Vector2 position = creature.Position;
            int column = (int)(position.X / 140f);
            int row = (int)(position.Y / 140f);
            Vector2 force = Vector2.Zero;
            int neighbors = 0;
            for (int i = column - 1; i <= column + 1; i++)
            {
                if (i < 0 || i >= sepColumns)
                {
                    continue;
                }

                for (int j = row - 1; j <= row + 1; j++)
                {
                    if (j < 0 || j >= sepRows)
                    {
                        continue;
                    }

                    int cell = i * sepRows + j;
                    int index = sepCellStarts[cell + 1];
                    int end = sepCellStarts[cell + 2];
                    while (index < end)
                    {
                        // The creature itself may be in the grid, and its zero offset would
                        // otherwise hit the coincident case below.
                        if (sepEntities[index] == creature)
                        {
                            index++;
                            continue;
                        }

                        Vector2 offset = position - sepPositions[index];
                        float reach = Math.Min(radius + sepRadii[index], 140f);
                        float distanceSquared = offset.LengthSquared();
                        if (distanceSquared >= reach * reach)
                        {
                            index++;
                            continue;
                        }

                        // At almost the same position the offset has no usable direction. A unit
                        // vector at an angle derived from the creature's grid index is used, so
                        // coincident creatures push toward different directions.
                        if (distanceSquared < 1f)
                        {
                            float angle = (float)creature.CellY * 2.3999634f;
                            force += new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        }
                        else
                        {
                            float distance = MathF.Sqrt(distanceSquared);
                            force += offset * ((reach - distance) / (reach * distance));
                        }

                        neighbors++;
                        if (neighbors >= 16)
                        {
                            return force;
                        }

                        index++;
                    }
                }
            }

            return force;
        }
        /// <summary>
        /// Reports whether any creature in the separation grid lies within the radius, with the
        /// radius capped at 140 to match the 3 x 3 cell scan. Because of that cap, larger radii act
        /// as 140. It returns false while the grid is not ready.
        /// </summary>
        internal bool AnyEnemyNear(Vector2 position, float radius)
        {
            if (!separationReady) return false;
            float reach = Math.Min(radius, 140f);
            float reachSquared = reach * reach;
            int column = (int)(position.X / 140f);
            int row = (int)(position.Y / 140f);
            for (int i = column - 1; i <= column + 1; i++)
            {
                if (i < 0 || i >= sepColumns) continue;
                for (int j = row - 1; j <= row + 1; j++)
                {
                    if (j < 0 || j >= sepRows) continue;
                    int cell = i * sepRows + j;
                    int index = sepCellStarts[cell + 1];
                    int end = sepCellStarts[cell + 2];
                    while (index < end)
                    {
                        if (Vector2.DistanceSquared(position, sepPositions[index]) <= reachSquared) return true;
                        index++;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Walks the dictionary values to the randomly chosen one. The center uses integer halves,
        /// so a rectangle at X 100 with width 65 gives 132. It returns false with a zero position
        /// when there are no spawn points.
        /// </summary>
        internal bool TryGetRandomSpawnPoint(out Vector2 position)
        {
            position = default;
            if (spawnPoints == null || spawnPoints.Count == 0) return false;
            int skip = random.Next(spawnPoints.Count);
            foreach (Rectangle value in spawnPoints.Values)
            {
                if (skip-- <= 0)
                {
                    position = new Vector2(value.X + value.Width / 2, value.Y + value.Height / 2);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves a creature's grid entry to the cell of its current position after it has moved.
        /// Creatures added after the last RebuildGrid, or whose CellX no longer points at them, are
        /// ignored. Unlinking walks the old cell's list to find the predecessor, so its cost grows
        /// with the number of entities in that cell.
        /// </summary>
        public void UpdateCell(Creature creature)
        {
            if (creature == null || !HasGrid()) return;
            int index = creature.CellX;
            if (index < 0 || index >= gridCount || gridEntities[index] != creature) return;
            int newCell = CellIndexOf(creature.Position);
            int oldCell = entityCell[index];
            if (newCell == oldCell) return;
            if (cellHeads[oldCell] == index)
            {
                cellHeads[oldCell] = nextInCell[index];
            }
            else
            {
                int previous = cellHeads[oldCell];
                while (previous >= 0 && nextInCell[previous] != index) previous = nextInCell[previous];
                if (previous >= 0) nextInCell[previous] = nextInCell[index];
            }
            entityCell[index] = newCell;
            nextInCell[index] = cellHeads[newCell];
            cellHeads[newCell] = index;
        }

        public void SetTexture(Texture2D texture)
        {
            creatureTexture = texture;
        }

        /// <summary>
        /// Runs one frame on the side that owns spawning. First it spawns, either through
        /// SpreadSpawner or the interval timer. Then it rebuilds zones and grids, updates
        /// creatures, processes deaths, merges, advances the active battle, ticks beams and
        /// projectiles, and adds queued creatures. Nothing happens until the tile map has tiles.
        /// </summary>
        public void Update(GameTime gameTime, Vector2 cursorPosition)
        {
            if (MainGame.Instance().tileMap?.Tiles == null)
            {
                return;
            }

            if (SpreadSpawner.IsActive())
            {
                // Spawning is blocked during a battle, while controls are locked, or while a
                // shield charge is held. SpreadSpawner still ticks so it can keep its own timing.
                bool canSpawn = MainGame.Instance().ActiveBattle == null && !MainGame.Instance().ControlsLocked && !MainGame.Instance().HasShieldCharge();
                SpreadSpawner.Tick((float)gameTime.ElapsedGameTime.TotalSeconds, this, canSpawn);
            }
            else
            {
                spawnTimer += gameTime.ElapsedGameTime.TotalSeconds;
                if (spawnTimer >= spawnInterval)
                {
                    // The timer drops any leftover time. Example: with a 1.0 second interval and
                    // 0.016 second frames, the spawn happens on the frame where the sum first
                    // reaches 1.0, and the count restarts from 0.
                    spawnTimer = 0.0;
                    // Timer spawns run outside a battle, or during a battle on the loading screen
                    // when pbw is set.
                    if ((MainGame.Instance().ActiveBattle == null || (MainGame.Instance().IsLoadingScreen() && MainGame.Instance().ActiveBattle.pbw)) && !MainGame.Instance().ControlsLocked && !MainGame.Instance().HasShieldCharge())
                    {
                        SpawnTick();
                    }
                }
            }

            List<int> dead = deadIds;
            dead.Clear();
            // Zones and both grids are rebuilt before creatures update, so movement, separation
            // and UpdateCell all see this frame's layout.
            List<DamageZone> zoneList = RefreshZones();
            RebuildGrid();
            RebuildSeparationGrid();
            foreach (KeyValuePair<int, Creature> entry in entities)
            {
                entry.Value.Update(gameTime, zoneList, MainGame.Instance().tileMap);
                UpdateCell(entry.Value);
                // Dead ids are collected first and removed afterwards, because a Dictionary cannot
                // be changed while it is enumerated.
                if (entry.Value.GetHealth() <= 0)
                {
                    dead.Add(entry.Key);
                }
            }

            foreach (int id in dead)
            {
                if (entities.TryGetValue(id, out var creature))
                {
                    // Only marked creatures with a positive LastHit value explode, damaging nearby
                    // towers before they are removed.
                    if (creature.IsMarked() && creature.LastHit() > 0)
                    {
                        Explode(creature);
                    }

                    // Split handlers run before removal so the parent's position and stats are
                    // still readable. Their children go to the queue or are added under new ids.
                    SplitOnDeath(creature);
                    SplitOwnedOnDeath(creature);
                    TrailEffects.Spawn(creature);
                    entities.Remove(id);
                    MainGame.Instance().RegisterKill(creature);
                    if (creature.OwnerId < 0 && !creature.IsFixed)
                    {
                        // Example: a tier-2 unowned creature adds 3 to killScore and to the combo
                        // count. Fixed creatures, such as split children and neutrals, add
                        // nothing.
                        int score = 1 + creature.Tier();
                        killScore += score;
                        MainGame.Instance().ComboCount += score;
                        if (MainGame.Instance().IsWorldReady())
                        {
                            TrialManager.OnDamageDealt(creature, score);
                        }
                    }

                    if ((MainGame.Instance().IsLoadingScreen() || MainGame.Instance().CanPlaceUnits()) && MainGame.Instance().ActiveBattle != null && MainGame.Instance().ActiveBattle.pbw)
                    {
                        MainGame.Instance().ActiveBattle.F(id);
                    }
                }
            }

            // Merging runs after deaths are removed, so a creature that died this frame cannot be
            // a merge source or target.
            MergeBumping(gameTime);
            if (MainGame.Instance().ActiveBattle != null && MainGame.Instance().ActiveBattle.pbw)
            {
                MainGame.Instance().ActiveBattle.A(entities, gameTime);
            }

            // Both lists are walked backwards so RemoveAt does not shift entries that have not
            // been visited yet.
            for (int i = beams.Count - 1; i >= 0; i--)
            {
                beams[i].A(gameTime);
                if (beams[i].A())
                {
                    beams.RemoveAt(i);
                }
            }

            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                projectiles[i].A(gameTime);
                if (projectiles[i].A())
                {
                    projectiles.RemoveAt(i);
                }
            }

            TrailEffects.Update(gameTime);
            // Queued creatures join only here, after every loop over entities in this frame has
            // finished. Each takes the next free id, skipping ids that are already taken.
            foreach (Creature pending in pendingEntities)
            {
                while (entities.ContainsKey(nextEntityId))
                {
                    nextEntityId++;
                }

                int id = nextEntityId++;
                entities.Add(id, pending);
                if (MainGame.Instance().IsLoadingScreen() && MainGame.Instance().ActiveBattle != null && MainGame.Instance().ActiveBattle.pbw)
                {
                    // A queued creature's SortOrder is used when it is zero or more; otherwise the
                    // slot comes from the current stage through SlotTable.
                    int slot = ((pending.SortOrder >= 0) ? pending.SortOrder : SlotTable.MapDigitToSlot(MainGame.Instance().currentStage));
                    MainGame.Instance().ActiveBattle.A(slot, pending.Position, pending.MaxHealth, pending.MoveSpeed, pending.Attack, pending.Level2, pending.Bounty, pending.OwnerId, id, true, pending.CritChance(), pending.IsMarked(), pending.LastHit(), false, 0, 0, false, 0, 0, -1);
                }
            }

            pendingEntities.Clear();
        }
        /// <summary>
        /// Draws the underlay, then every creature with its normal draw, then beams and
        /// projectiles. Creatures drawn in the shaded pass inside DrawUnderlay are drawn again by
        /// the normal loop.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            DrawUnderlay(spriteBatch);
            foreach (Creature creature in entities.Values)
            {
                creature.Draw(spriteBatch);
            }

            DrawEffects(spriteBatch);
        }
        /// <summary>
        /// Resets Creature's per-frame tile records before trails and the shaded pass draw, so each
        /// frame starts from empty records.
        /// </summary>
        public void DrawUnderlay(SpriteBatch spriteBatch)
        {
            Creature.ClearDrawnTiles();
            Creature.ClearShownTiles();
            TrailEffects.Draw(spriteBatch);
            DrawShaded(spriteBatch);
        }
        /// <summary>
        /// Each beam and projectile is drawn and then registers a light with LightRenderer at its
        /// njx or nkl value.
        /// </summary>
        public void DrawEffects(SpriteBatch spriteBatch)
        {
            foreach (o beam in beams)
            {
                beam.A(spriteBatch);
                LightRenderer.AddLightInView(beam.njx, 70f, 4f);
            }

            foreach (P projectile in projectiles)
            {
                projectile.A(spriteBatch);
                LightRenderer.AddLightInView(projectile.nkl, 70f, 4f);
            }
        }
        /// <summary>
        /// Expects the sprite batch to have been begun, because it ends the batch before restarting
        /// it with the shader in Immediate mode. It restores a Deferred batch with the camera
        /// transform before returning. When no creature qualifies, or the effect is missing, the
        /// batch is left untouched.
        /// </summary>
        private void DrawShaded(SpriteBatch spriteBatch)
        {
            Effect effect = MainGame.Instance().pixelTexture2?.jak;
            if (effect == null)
            {
                return;
            }

            bool anyShaded = false;
            foreach (Creature creature in entities.Values)
            {
                if (creature.CanBeTargeted() || creature.CanFire())
                {
                    anyShaded = true;
                    break;
                }
            }

            if (anyShaded)
            {
                Matrix transformMatrix = MainGame.Instance().Camera.a();
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, effect, transformMatrix);
                foreach (Creature creature in entities.Values)
                {
                    // Creatures that MainGame.CanSelect accepts are left out of the shaded pass.
                    if ((creature.CanBeTargeted() || creature.CanFire()) && !MainGame.Instance().CanSelect(creature))
                    {
                        creature.Draw(spriteBatch, effect);
                    }
                }

                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, MainGame.Instance().Camera.a());
            }
        }
        /// <summary>
        /// Also clears the per-frame tile records before drawing, so it can run as its own pass.
        /// </summary>
        public void DrawHighlights(SpriteBatch spriteBatch)
        {
            Creature.ClearDrawnTiles();
            Creature.ClearShownTiles();
            foreach (Creature creature in entities.Values)
            {
                creature.DrawHighlight(spriteBatch);
            }
        }
        /// <summary>
        /// Null is ignored. The list is ticked in Update and UpdateRemote and drawn in DrawEffects.
        /// </summary>
        public void AddProjectile(P projectile)
        {
            if (projectile != null)
            {
                projectiles.Add(projectile);
            }
        }
        public void AddBeam(o beam)
        {
            if (beam != null)
            {
                beams.Add(beam);
            }
        }
        /// <summary>
        /// Makes one timer spawn. Outside a battle it stops at 200 entities. When BossTrigger.D
        /// returns true for the current owner override, the spawn instead comes from a GameContext
        /// taken from the event log, unless spawns are already queued. Otherwise the creature
        /// appears at forcedSpawn or at the center of a random spawn point.
        /// </summary>
        private void SpawnTick()
        {
            if (MainGame.Instance().ActiveBattle == null && entities.Count >= 200)
            {
                return;
            }

            if (BossTrigger.D(ownerOverride))
            {
                if (MainGame.Instance().HasQueuedSpawns())
                {
                    return;
                }

                GameContext source = MainGame.Instance().EventLog()?.D();
                if (source != null)
                {
                    source.av();
                    // The stats are the spawner's base values plus values read from the source.
                    // SaturatingAdd keeps large additions from wrapping. Move speed is scaled by a
                    // percentage: base 400 with a value of 25 gives 500.
                    SpawnUnit(source.ah(), source.mxu, SaturatingAdd(baseDamage, source.aX()), (int)((float)baseMoveSpeed * (1f + (float)source.aZ() / 100f)), SaturatingAdd(baseSpeed, source.ax()), true, 0, source.aY(), source.ay(), source.K(), source.k(), source.bg(), source.S(), source.G(), source.H(), !source.aN(), 750f, source.myh, null, source.az(), source.BA(), false);
                }

                return;
            }

            Vector2 position;
            if (forcedSpawn.HasValue)
            {
                position = forcedSpawn.Value;
            }
            else
            {
                if (spawnPoints == null || spawnPoints.Count == 0)
                {
                    return;
                }

                int index = random.Next(spawnPoints.Count);
                // The values are copied into a new list on each call so one can be picked by
                // index.
                Rectangle rectangle = new List<Rectangle>(spawnPoints.Values)[index];
                position = new Vector2(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
            }

            SpawnCreature(position, false);
        }

        /// <summary>
        /// Creates a timer-style creature from the spawner's base stats and spawn settings, then
        /// adds it to entities right away and returns it. When scaled is set and the world is
        /// ready, move speed varies and the special and element chances are multiplied by
        /// SpreadSpawner's speed scale. Extra world rules may afterwards override hidden state,
        /// speed and elements.
        /// </summary>
        internal Creature SpawnCreature(Vector2 position, bool scaled)
        {
            scaled &= MainGame.Instance().IsWorldReady();
            float scale = (scaled ? SpreadSpawner.GetSpeedScale() : 1f);
            Creature creature = new Creature(position, creatureTexture, 200, 200, 8, 64, 64);
            if (ownerOverride != int.MinValue)
            {
                creature.OwnerId = ownerOverride;
            }
            else if (MainGame.Instance().ActiveBattle != null)
            {
                creature.OwnerId = (MainGame.Instance().IsLoadingScreen() ? (-1) : MainGame.Instance().Player.A());
            }

            if (scaled)
            {
                // Example: with base move speed 400, speed lands between 360 and about 459, from
                // factor 0.9 up to just under 1.15.
                int moveSpeed = (int)((double)baseMoveSpeed * (0.8999999761581421 + random.NextDouble() * 0.25));
                creature.SetStats(baseDamage, moveSpeed, baseSpeed, bonusHealth);
            }
            else
            {
                creature.SetStats(baseDamage, baseMoveSpeed, baseSpeed, bonusHealth);
            }

            creature.SetCurrentStatus(faction);
            creature.Bounty = GetBounty();
            creature.SetCritChance(GetCritChance());
            creature.SetMarked(IsMarkedSpawn());
            // Example: MaxHealth 800 with last-hit percent 25 gives 200. Explode later uses this
            // value as damage.
            creature.SetLastHit((long)((float)creature.MaxHealth * ((float)GetLastHitPercent() / 100f)));
            if (IsHiddenSpawn())
            {
                creature.SetHidden(true);
                creature.SetSlowFactor(600f + (float)random.NextDouble() * 300f);
            }

            if (random.NextDouble() < SpecialChance() * scale)
            {
                double roll = random.NextDouble();
                // The roll splits into thirds, choosing special type 1, 2 or 3.
                Creature.SpecialType type = ((!(roll < 0.3333333333333333)) ? ((!(roll < 0.6666666666666666)) ? ((Creature.SpecialType)3) : ((Creature.SpecialType)2)) : ((Creature.SpecialType)1));
                creature.ApplySpecialType(type);
            }

            if (MainGame.Instance() != null && MainGame.Instance().ActiveBattle != null)
            {
                // The id joins two numbers as digits: owner -1 with counter 23 becomes "1" + "23",
                // so 123. Owners 1 and -1 share the same prefix.
                int owner = ((ownerOverride != int.MinValue) ? ownerOverride : (MainGame.Instance().IsLoadingScreen() ? (-1) : MainGame.Instance().Player.A()));
                int counter = Math.Abs(owner);
                string prefix = counter.ToString();
                counter = nextEntityId;
                nextEntityId = counter + 1;
                int id = int.Parse(prefix + counter);
                entities.Add(id, creature);
                if (MainGame.Instance().IsLoadingScreen() && MainGame.Instance().ActiveBattle.pbw)
                {
                    int slot = SlotTable.MapDigitToSlot(MainGame.Instance().currentStage);
                    MainGame.Instance().ActiveBattle.A(slot, position, baseDamage, baseMoveSpeed, baseSpeed, 0, GetBounty(), owner, id, true, GetCritChance(), IsMarkedSpawn(), creature.LastHit(), false, 0, (int)creature.Special2(), false, 0, 0, -1);
                }
            }
            else
            {
                int counter = nextEntityId;
                nextEntityId = counter + 1;
                entities.Add(counter, creature);
            }

            if (MainGame.Instance().IsWorldReady())
            {
                // With tracking enabled, 60 percent of spawns become empowering. They are forced
                // visible, 30 percent faster, and set to Holy.
                if (MainGame.Instance().IsTrackingEnabled() && random.NextDouble() < 0.6)
                {
                    creature.CanEmpowerAttack = true;
                    creature.SetHidden(false);
                    creature.SetStats(baseDamage, (int)((double)baseMoveSpeed * 1.3), baseSpeed, bonusHealth);
                    creature.SetElements(ElementType.Holy, ElementType.None);
                }

                if (MainGame.Instance().IsOverlayVisible())
                {
                    ElementType eliteElement = MainGame.Instance().GetElementType();
                    // A quarter of the time a second element is drawn from values 1 to 11. If it
                    // matches the elite element it becomes None, so the two never repeat.
                    ElementType elementType = ((!(random.NextDouble() < 0.25)) ? ((ElementType)0) : ((ElementType)(1 + random.Next(11))));
                    if (elementType == eliteElement)
                    {
                        elementType = ElementType.None;
                    }

                    creature.ApplyElements(eliteElement, elementType);
                }

                if (!creature.IsHidden2() && !creature.CanEmpowerAttack && random.NextDouble() < 0.25)
                {
                    creature.SetHidden(true);
                    creature.SetSlowFactor(600f + (float)random.NextDouble() * 300f);
                }

                double elementChance = (MainGame.Instance().IsSlotActive(3) ? 1.0 : 0.2);
                if (!creature.CanEmpowerAttack && random.NextDouble() < elementChance * (double)scale)
                {
                    creature.RandomizeElement(random);
                }

                // Only spawns made while the world is ready advance the ascension counter.
                spawnCounter++;
                if (ascensionPending && spawnCounter >= ascensionAt)
                {
                    ascensionPending = false;
                    creature.Ascend();
                    if (ascensionsLeft > 0)
                    {
                        ascensionsLeft--;
                        ascensionPending = true;
                        ascensionAt = spawnCounter + 4;
                    }
                }
            }

            return creature;
        }

        /// <summary>
        /// Example: afterSpawns 3 with count 2 makes the 3rd and 7th counted spawns ascend. An
        /// afterSpawns of 0 or less is treated as 1, and a count below 1 still gives one ascension.
        /// </summary>
        public void ScheduleAscension(int afterSpawns, int count = 1)
        {
            ascensionPending = true;
            ascensionAt = Math.Max(1, afterSpawns);
            ascensionsLeft = Math.Max(0, count - 1);
            spawnCounter = 0;
        }

        /// <summary>
        /// Cancels any pending ascension and resets the counter. Other spawn settings stay as they
        /// are.
        /// </summary>
        public void ResetWave()
        {
            ascensionPending = false;
            ascensionsLeft = 0;
            spawnCounter = 0;
        }

        /// <summary>
        /// Creates one unit and adds or replaces it in entities under a new id. Its stats are
        /// adjusted in order by the carrier's items, then by the owner's marks, and are finally
        /// floored: health and attack at 1, move speed at 80. Nothing is spawned without a texture,
        /// or outside a battle once the entity cap is reached: 500 when the world is ready, 200
        /// otherwise.
        /// </summary>
        public void SpawnUnit(Vector2 position, int owner, long health, int moveSpeed, long attack, bool broadcast = true, int bonusDamagePercent = 0, long extraHealth = 0L, float intervalReduction = 0f, ElementType primaryElement = ElementType.None, ElementType secondaryElement = ElementType.None, float mass = 0f, float procMultiplier = 1.75f, string line = null, float lineDuration = 5f, bool hiddenSpawn = false, float hiddenRange = 750f, string abilityName = null, GameContext carrier = null, int bonusBounty = 0, int bonusLevel = 0, bool isCopy = false)
        {
            if (creatureTexture == null)
            {
                return;
            }

            int maxEntities = ((MainGame.Instance().IsWorldReady()) ? 500 : 200);
            if (MainGame.Instance().ActiveBattle == null && entities.Count >= maxEntities)
            {
                return;
            }

            // The arguments are saved before any bonus so copies start from this call's arguments
            // and are not boosted twice.
            int copies = 0;
            long originalHealth = health;
            int originalMoveSpeed = moveSpeed;
            long originalAttack = attack;
            long originalExtraHealth = extraHealth;
            float originalIntervalReduction = intervalReduction;
            float originalMass = mass;
            int originalBonusBounty = bonusBounty;
            if (carrier?.ncv != null && carrier.ncv.Count > 0)
            {
                double attackBonus = 0.0;
                double healthBonus = 0.0;
                long healthGain = 0L;
                float massGain = 0f;
                float intervalGain = 0f;
                for (int i = 0; i < carrier.ncv.Count; i++)
                {
                    Item item = carrier.ncv[i];
                    // Each Quartermaster item adds a tenth of five of its values to the attack,
                    // health, extra-health, mass and interval bonuses. Example: two items whose
                    // attack value is 0.5 give an attack bonus of 0.1, so attack is multiplied by
                    // 1.1.
                    if (item != null && item.k() == ItemTrait.Quartermaster)
                    {
                        attackBonus += item.e() * 0.1f;
                        healthBonus += item.F() * 0.1f;
                        healthGain += (long)Math.Round((double)((float)item.D() * 0.1f));
                        massGain += item.c() * 0.1f;
                        intervalGain += (float)item.E() * 0.1f;
                    }
                }

                if (attackBonus > 0.0)
                {
                    attack = Math.Max(1L, (long)((double)attack * (1.0 + attackBonus)));
                }

                if (healthBonus > 0.0)
                {
                    health = Math.Max(1L, (long)((double)health * (1.0 + healthBonus)));
                }

                extraHealth += healthGain;
                mass += massGain;
                // The interval bonus is multiplied by 100 here before it reaches ReduceIntervals.
                intervalReduction += intervalGain * 100f;
                int empowerCount = carrier.A((ItemTrait)53);
                if (empowerCount > 0)
                {
                    // Example: two items with trait 53 give a factor of 2.0, doubling health,
                    // attack and extra health.
                    double factor = 1.0 + 0.5 * (float)empowerCount;
                    health = Math.Max(1L, (long)((double)health * factor));
                    attack = Math.Max(1L, (long)((double)attack * factor));
                    extraHealth = (long)((double)extraHealth * factor);
                }

                // Copies skip this block, so they neither advance the carrier's counter nor spawn
                // copies of their own.
                if (!isCopy)
                {
                    int copyCount = carrier.A((ItemTrait)50);
                    if (copyCount > 0)
                    {
                        carrier.neu++;
                        // The carrier's counter fires on every fifth non-copy spawn that has trait
                        // 50. That spawn is cut to 60 percent health and attack and gets as many
                        // copies as there are trait-50 items.
                        if (carrier.neu >= 5)
                        {
                            carrier.neu = 0;
                            health = Math.Max(1L, (long)((float)health * 0.6f));
                            attack = Math.Max(1L, (long)((float)attack * 0.6f));
                            copies = copyCount;
                        }
                    }
                }
            }

            MainGame game = MainGame.Instance();
            // Mark bonuses apply only to owned units while units can be placed. They multiply on
            // top of one another: marks 0 and 1 together give attack times 1.25 times 1.15, which
            // is 1.4375.
            if (game.CanPlaceUnits() && owner >= 0)
            {
                if (game.IsMarked(owner, 0))
                {
                    attack = Math.Max(1L, (long)((double)attack * 1.25));
                }

                if (game.IsMarked(owner, 1))
                {
                    attack = Math.Max(1L, (long)((double)attack * 1.15));
                    moveSpeed = (int)((float)moveSpeed * 1.1f);
                }

                if (game.IsMarked(owner, 2))
                {
                    bonusBounty += 15;
                }

                if (game.IsMarked(owner, 4))
                {
                    health = Math.Max(1L, (long)((double)health * 1.3));
                }

                if (game.IsMarked(owner, 8))
                {
                    moveSpeed = (int)((float)moveSpeed * 1.25f);
                }
            }

            Creature creature = new Creature(position, creatureTexture, 200, 200, 8, 64, 64);
            creature.OwnerId = owner;
            creature.SetStats(Math.Max(1L, health), Math.Max(80, moveSpeed), Math.Max(1L, attack), bonusHealth + Math.Max(0L, extraHealth));
            creature.SetCurrentStatus(faction);
            creature.BonusDamagePercent = bonusDamagePercent;
            creature.Mass = Math.Max(0f, mass);
            creature.ProcMultiplier = ((procMultiplier > 1f) ? procMultiplier : 1.75f);
            creature.Bounty = GetBounty() + Math.Max(0, bonusBounty);
            creature.Level2 += Math.Max(0, bonusLevel);
            if (carrier?.ncv != null && carrier.ncv.Count > 0)
            {
                creature.A(carrier.ncv);
                int shotTraitCount = carrier.A((ItemTrait)48);
                if (shotTraitCount > 0)
                {
                    // One trait-48 item gives a shot count of 2; two or more give 1.
                    creature.ShotCount = Math.Max(1, 3 - shotTraitCount);
                }
            }

            creature.SetCritChance(GetCritChance());
            if (game.CanPlaceUnits() && owner >= 0 && game.IsMarked(owner, 5))
            {
                // Example: MaxHealth 300 adds 6 to crit chance, and any MaxHealth below 50 adds
                // the minimum of 1.
                creature.SetCritChance(creature.CritChance() + Math.Max(1f, (float)creature.MaxHealth * 0.02f));
            }

            creature.SetMarked(IsMarkedSpawn());
            creature.SetLastHit((long)((float)creature.MaxHealth * ((float)GetLastHitPercent() / 100f)));
            creature.ApplyElements(primaryElement, secondaryElement);
            creature.ReduceIntervals(intervalReduction);
            if (!string.IsNullOrEmpty(line))
            {
                creature.SayLine(line, lineDuration);
            }

            creature.AbilityName = abilityName;
            creature.Carrier = carrier;
            if (carrier != null && carrier.myu.HasValue)
            {
                creature.FocusPoint = carrier.myu;
            }

            SpawnImplosionEffect(position, primaryElement);
            if (IsHiddenSpawn())
            {
                creature.SetHidden(true);
                creature.SetSlowFactor(600f + (float)random.NextDouble() * 300f);
            }

            // An explicit hidden spawn is applied after the spawner-wide hidden setting, so its
            // slow factor is the one that remains.
            if (hiddenSpawn)
            {
                creature.SetHidden(true);
                creature.SetSlowFactor(hiddenRange);
            }

            if (MainGame.IsSpecialAction(abilityName))
            {
                // When the world is ready, the aura is always 3 or 4, chosen at random. Otherwise
                // SpriteLibrary picks a unit, with 3 or 4 as the fallback when the pick is
                // negative.
                int unit = (MainGame.Instance().IsWorldReady() ? (-1) : SpriteLibrary.PickRandomUnit(random));
                creature.ApplyAura((unit >= 0) ? unit : ((random.Next(2) == 0) ? 3 : 4));
            }

            if (random.NextDouble() < (double)SpecialChance())
            {
                double roll = random.NextDouble();
                Creature.SpecialType type = ((!(roll < 0.3333333333333333)) ? ((!(roll < 0.6666666666666666)) ? ((Creature.SpecialType)3) : ((Creature.SpecialType)2)) : ((Creature.SpecialType)1));
                creature.ApplySpecialType(type);
            }

            int newId;
            if (MainGame.Instance().ActiveBattle == null)
            {
                int counter = nextEntityId;
                nextEntityId = counter + 1;
                newId = counter;
            }
            else
            {
                int ownerNumber = Math.Abs(owner);
                string prefix = ownerNumber.ToString();
                int counter = nextEntityId;
                nextEntityId = counter + 1;
                // Example: owner 2 with counter 5 gives id 25. Entities are assigned by indexer,
                // so an existing creature with the same id is replaced rather than raising an
                // error.
                newId = int.Parse(prefix + counter);
            }

            int id = newId;
            creature.SetId(id);
            entities[id] = creature;
            if (broadcast && (MainGame.Instance().IsLoadingScreen() || MainGame.Instance().CanPlaceUnits()) && MainGame.Instance().ActiveBattle != null && MainGame.Instance().ActiveBattle.pbw)
            {
                int slot = SlotTable.MapDigitToSlot(MainGame.Instance().currentStage);
                MainGame.Instance().ActiveBattle.A(slot, position, creature.MaxHealth, creature.MoveSpeed, creature.Attack, creature.Level2, creature.Bounty, owner, id, true, creature.CritChance(), IsMarkedSpawn(), creature.LastHit(), false, 0, (int)creature.Special2(), false, (int)creature.PrimaryElement(), (int)creature.SecondaryElement2(), creature.GetAuraId());
            }

            // Copies are offset (40, 20), (80, 20) and so on. They start from this call's
            // arguments with health and attack cut to 60 percent, and gain item and mark bonuses
            // in their own call.
            for (int j = 0; j < copies; j++)
            {
                SpawnUnit(position + new Vector2(40 * (j + 1), 20f), owner, Math.Max(1L, (long)((float)originalHealth * 0.6f)), originalMoveSpeed, Math.Max(1L, (long)((float)originalAttack * 0.6f)), broadcast, bonusDamagePercent, originalExtraHealth, originalIntervalReduction, primaryElement, secondaryElement, originalMass, procMultiplier, line, lineDuration, hiddenSpawn, hiddenRange, abilityName, carrier, originalBonusBounty, bonusLevel, isCopy: true);
            }
        }

        /// <summary>
        /// Spawns a summon with no spawner-wide bonuses and returns it, or null without a texture.
        /// Ids start at 50000000 plus the counter and step forward past any taken id. The creature
        /// gets a target from AssignCreepTarget, and when a battle with pbw is active it is passed
        /// to that battle's A call.
        /// </summary>
        internal Creature SpawnSummon(Vector2 position, int owner, long health, int moveSpeed, long attack, bool hiddenSpawn, float hiddenRange, int unit)
        {
            if (creatureTexture == null)
            {
                return null;
            }

            Creature creature = new Creature(position, creatureTexture, 200, 200, 8, 64, 64);
            creature.OwnerId = owner;
            creature.SetStats(Math.Max(1L, health), Math.Max(80, moveSpeed), Math.Max(1L, attack), 0L);
            if (hiddenSpawn)
            {
                creature.SetHidden(true);
                creature.SetSlowFactor(hiddenRange);
            }

            if (unit >= 0)
            {
                creature.ApplyAura(unit);
            }

            int id;
            do
            {
                id = 50000000 + nextEntityId++;
            }
            while (entities.ContainsKey(id));

            creature.SetId(id);
            entities[id] = creature;
            MainGame.Instance().AssignCreepTarget(creature, position);
            Battle battle = MainGame.Instance().ActiveBattle;
            if (battle != null && battle.pbw)
            {
                int slot = SlotTable.MapDigitToSlot(MainGame.Instance().currentStage);
                battle.A(slot, position, creature.MaxHealth, creature.MoveSpeed, creature.Attack, creature.Level2, creature.Bounty, owner, id, true, 0f, false, 0L, false, 0, 0, false, 0, 0, creature.GetAuraId());
            }

            return creature;
        }
        /// <summary>
        /// Spawns a boss at a random spawn point, 400 units square or 600 when large. Each negative
        /// stat argument falls back to the spawner's base field. With large set, the last-hit
        /// percent doubles and is applied to baseDamage rather than MaxHealth: baseDamage 1000 with
        /// 10 percent gives 200.
        /// </summary>
        public Creature SpawnBoss(Texture2D texture, int frames = 8, int frameWidth = 128, int frameHeight = 128, bool large = true, long health = -1L, int moveSpeed = -1, long attack = -1L, long extraHealth = -1L)
        {
            if (spawnPoints.Count == 0)
            {
                return null;
            }

            int index = random.Next(spawnPoints.Count);
            Rectangle rectangle = new List<Rectangle>(spawnPoints.Values)[index];
            Vector2 spawnPosition = new Vector2(rectangle.X + rectangle.Width / 2, rectangle.Y + rectangle.Height / 2);
            int width = 400;
            int height = 400;
            if (large)
            {
                width = 600;
                height = 600;
            }

            Creature boss = new Creature(spawnPosition, texture, width, height, frames, frameWidth, frameHeight);
            boss.IsDashing = true;
            boss.SetCurrentStatus(faction);
            if (ownerOverride != int.MinValue)
            {
                boss.OwnerId = ownerOverride;
            }
            else if (MainGame.Instance().ActiveBattle != null)
            {
                boss.OwnerId = (MainGame.Instance().IsLoadingScreen() ? (-1) : MainGame.Instance().Player.A());
            }

            boss.SetStats((health >= 0L) ? health : baseDamage, (moveSpeed >= 0) ? moveSpeed : baseMoveSpeed, (attack >= 0L) ? attack : baseSpeed, (extraHealth >= 0L) ? extraHealth : bonusHealth);
            boss.Bounty = GetBounty();
            boss.SetCritChance(GetCritChance());
            boss.SetMarked(IsMarkedSpawn());
            long lastHit = (large ? (GetLastHitPercent() * 2) : GetLastHitPercent());
            boss.SetLastHit((long)((float)Math.Max(0L, baseDamage) * ((float)lastHit / 100f)));
            if (IsHiddenSpawn())
            {
                boss.SetHidden(true);
                boss.SetSlowFactor(600f + (float)random.NextDouble() * 300f);
            }

            if (MainGame.Instance() != null && MainGame.Instance().ActiveBattle != null)
            {
                int owner = ((ownerOverride != int.MinValue) ? ownerOverride : (MainGame.Instance().IsLoadingScreen() ? (-1) : MainGame.Instance().Player.A()));
                int counter = Math.Abs(owner);
                string prefix = counter.ToString();
                counter = nextEntityId;
                nextEntityId = counter + 1;
                int id = int.Parse(prefix + counter);
                entities.Add(id, boss);
                if (MainGame.Instance().IsLoadingScreen() && MainGame.Instance().ActiveBattle.pbw)
                {
                    // The kind and boss type default to 9 and Golem and change only when the
                    // texture matches one of four known textures, which give 10, 11, 12 or 16.
                    int kind = 9;
                    BossType bossType = BossType.Golem;
                    if (texture == MainGame.Instance().pixelTexture2.aW())
                    {
                        kind = 10;
                        bossType = BossType.Tree;
                    }
                    else if (texture == MainGame.Instance().pixelTexture2.av())
                    {
                        kind = 11;
                        bossType = BossType.Stone;
                    }
                    else if (texture == MainGame.Instance().pixelTexture2.aV())
                    {
                        kind = 12;
                        bossType = BossType.Crystal;
                    }
                    else if (texture == MainGame.Instance().pixelTexture2.aw())
                    {
                        kind = 16;
                        bossType = BossType.Ancient;
                    }
                    MainGame.Instance().ActiveBattle.A(kind, spawnPosition, boss.MaxHealth, boss.MoveSpeed, boss.Attack, 0, GetBounty(), owner, id, true, boss.CritChance(), boss.IsMarked(), boss.LastHit(), true, (int)bossType, 0, false, 0, 0, -1);
                }
            }
            else
            {
                int counter = nextEntityId;
                nextEntityId = counter + 1;
                entities.Add(counter, boss);
            }

            return boss;
        }
        public Dictionary<int, Creature> GetEntities()
        {
            return entities;
        }

        /// <summary>
        /// Only the case where two positive values wrap to a negative sum is clamped: long.MaxValue
        /// plus 1 returns long.MaxValue. All other sums are returned as computed.
        /// </summary>
        internal static long SaturatingAdd(long first, long second)
        {
            long sum = first + second;
            if (first > 0 && second > 0 && sum < 0)
            {
                return long.MaxValue;
            }

            return sum;
        }
        /// <summary>
        /// Creatures that are out of health are not counted, even before Update removes them.
        /// </summary>
        public int CountOwnedBy(int owner)
        {
            int count = 0;
            foreach (Creature creature in entities.Values)
            {
                if (creature.OwnerId == owner && creature.HasHealth())
                {
                    count++;
                }
            }

            return count;
        }
        /// <summary>
        /// Returns the last entry in the dictionary's enumeration, found by Linq walking every
        /// entry; returns null when it is empty.
        /// </summary>
        public Creature LastEntity()
        {
            if (entities.Count > 0)
            {
                return entities.Last().Value;
            }

            return null;
        }
        /// <summary>
        /// Uses the counter as it stands and does not first skip taken ids as SpawnMarker does.
        /// </summary>
        public void AddEntity(Creature creature)
        {
            entities.Add(nextEntityId++, creature);
        }
        /// <summary>
        /// The creature joins entities at the end of the next Update or UpdateRemote; until then it
        /// is not updated or drawn.
        /// </summary>
        public void QueueEntity(Creature creature)
        {
            pendingEntities.Add(creature);
        }
        /// <summary>
        /// Owned by the local player, or by 0 when no player exists, and queued rather than added
        /// at once.
        /// </summary>
        public Creature SpawnDebugCreature(Vector2 position, long health, int moveSpeed, long attack, int size = 190)
        {
            Creature creature = new Creature(position, creatureTexture, size, size, 8, 64, 64);
            creature.OwnerId = (MainGame.Instance().Player?.A() ?? 0);
            creature.IsDebug = true;
            creature.SetStats(health, moveSpeed, attack, 0L);
            QueueEntity(creature);
            return creature;
        }
        /// <summary>
        /// A fixed, unowned copy with half the source's health and attack, at least 1 each, and at
        /// least 60 move speed. It takes the source's aura when that unit is available, is set to
        /// Ice, and is queued.
        /// </summary>
        public Creature SpawnIceClone(Creature source)
        {
            if (source == null) return null;
            Creature creature = new Creature(source.Position, creatureTexture, 190, 190, 8, 64, 64);
            creature.OwnerId = -1;
            creature.IsFixed = true;
            creature.SetStats(Math.Max(1L, source.MaxHealth / 2), Math.Max(60, source.MoveSpeed), Math.Max(1L, source.Attack / 2), 0L);
            if (source.GetAuraId() >= 0 && SpriteLibrary.IsUnitAvailable(source.GetAuraId()))
            {
                creature.ApplyAura(source.GetAuraId());
            }

            creature.SetElements(ElementType.Ice, ElementType.None);
            QueueEntity(creature);
            return creature;
        }

        /// <summary>
        /// A negative unit falls back to 10. The aura applies only if SpriteLibrary has that unit,
        /// and the creature is queued.
        /// </summary>
        public Creature SpawnNeutral(Vector2 position, long health, int moveSpeed, long attack, int unit = -1, int size = 190)
        {
            Creature creature = new Creature(position, creatureTexture, size, size, 8, 64, 64);
            creature.OwnerId = -1;
            creature.IsFixed = true;
            creature.SetStats(health, moveSpeed, attack, 0L);
            if (unit < 0)
            {
                unit = 10;
            }

            if (SpriteLibrary.IsUnitAvailable(unit))
            {
                creature.ApplyAura(unit);
            }

            QueueEntity(creature);
            return creature;
        }
        /// <summary>
        /// Adds a fixed, zero-speed creature flagged IsDead2 at once under the next free id. The
        /// flag keeps it out of the separation grid and lets RemoveDead clear it.
        /// </summary>
        public Creature SpawnMarker(Vector2 position)
        {
            Creature creature = new Creature(position, creatureTexture, 120, 120, 8, 64, 64);
            creature.OwnerId = -1;
            creature.IsFixed = true;
            creature.SetStats(1000L, 0, 0L, 0L);
            creature.IsDead2 = true;
            while (entities.ContainsKey(nextEntityId))
            {
                nextEntityId++;
            }

            creature.SetId(nextEntityId);
            entities.Add(nextEntityId++, creature);
            return creature;
        }

        /// <summary>
        /// Builds a ghost and returns it without adding it to entities. It falls back to another
        /// texture when the spawner has none and returns null only if both are missing. Its id is
        /// 70000000 plus the owner.
        /// </summary>
        internal Creature CreateGhost(Vector2 position, int owner)
        {
            Texture2D texture = creatureTexture ?? MainGame.Instance().pixelTexture2?.A();
            if (texture == null)
            {
                return null;
            }

            Creature creature = new Creature(position, texture, 120, 120, 8, 64, 64);
            creature.OwnerId = owner;
            creature.IsFixed = true;
            creature.SetStats(1000L, 0, 0L, 0L);
            creature.IsDead2 = true;
            creature.LastFrame = owner;
            creature.SetId(70000000 + owner);
            return creature;
        }
        /// <summary>
        /// Adds a stationary frozen block at once under the next free id. RemoveFrozen clears it
        /// from both entities and the queue.
        /// </summary>
        public Creature SpawnFrozenBlock(Vector2 position, long health)
        {
            Creature creature = new Creature(position, creatureTexture, 400, 400, 8, 64, 64);
            creature.OwnerId = -1;
            creature.IsFixed = true;
            creature.SetStats(Math.Max(1L, health), 0, 0L, 0L);
            creature.IsFrozen = true;
            while (entities.ContainsKey(nextEntityId))
            {
                nextEntityId++;
            }

            creature.SetId(nextEntityId);
            entities.Add(nextEntityId++, creature);
            return creature;
        }
        public void RemoveFrozen()
        {
            // Queued creatures are filtered as well, so a frozen creature waiting in the queue
            // never reaches entities.
            pendingEntities.RemoveAll((Creature creature) => creature != null && creature.IsFrozen);
            List<int> list = null;
            foreach (KeyValuePair<int, Creature> item in entities)
            {
                if (item.Value != null && item.Value.IsFrozen)
                {
                    (list ?? (list = new List<int>())).Add(item.Key);
                }
            }

            if (list != null)
            {
                foreach (int id in list)
                {
                    entities.Remove(id);
                }
            }
        }
        public void RemoveDead()
        {
            pendingEntities.RemoveAll((Creature creature) => creature != null && creature.IsDead2);
            List<int> list = null;
            foreach (KeyValuePair<int, Creature> item in entities)
            {
                if (item.Value != null && item.Value.IsDead2)
                {
                    (list ?? (list = new List<int>())).Add(item.Key);
                }
            }

            if (list != null)
            {
                foreach (int id in list)
                {
                    entities.Remove(id);
                }
            }
        }

        public Creature SpawnPoisonCloud(Vector2 position, long health, long attack, int size = 300)
        {
            Creature creature = new Creature(position, creatureTexture, size, size, 8, 64, 64);
            creature.OwnerId = -1;
            creature.IsStunned3 = true;
            creature.SetStats(health, 0, attack, 0L);
            creature.SetElements(ElementType.Poison, ElementType.None);
            QueueEntity(creature);
            return creature;
        }

        /// <summary>
        /// Splits an unowned, non-fixed, non-stunned creature into 2 or 3 fixed children in
        /// tier-seven play. This runs only locally or on the side where pbw is set. Children get 60
        /// percent of the width (at least 40), 8 percent of max health and 25 percent of attack, so
        /// a 1000-health parent makes 80-health children. Fixed children neither split again nor
        /// score.
        /// </summary>
        private void SplitOnDeath(Creature parent)
        {
            if (parent == null || !MainGame.Instance().IsTierSeven() || parent.IsFixed || parent.IsStunned() || parent.OwnerId >= 0)
            {
                return;
            }

            bool local = MainGame.Instance().ActiveBattle == null;
            bool host = !local && MainGame.Instance().ActiveBattle.pbw;
            if (!local && !host)
            {
                return;
            }

            int count = 2 + random.Next(0, 2);
            int size = Math.Max(40, (int)((float)parent.GetWidth() * 0.6f));
            long health = Math.Max(1L, (long)((float)parent.MaxHealth * 0.08f));
            int moveSpeed = parent.MoveSpeed;
            long attack = Math.Max(1L, (long)((float)parent.Attack * 0.25f));
            for (int i = 0; i < count; i++)
            {
                // Locally, the 200 cap counts queued creatures too, because children added this
                // frame are still in the queue.
                if (local && entities.Count + pendingEntities.Count >= 200)
                {
                    break;
                }

                Vector2 offset = new Vector2(random.Next(-40, 41), random.Next(-40, 41));
                Vector2 spawnPosition = parent.Position + offset;
                Creature child = new Creature(spawnPosition, creatureTexture, size, size, 8, 64, 64);
                child.OwnerId = parent.OwnerId;
                child.IsFixed = true;
                child.SetStats(health, moveSpeed, attack, 0L);
                if (local)
                {
                    QueueEntity(child);
                    continue;
                }

                int owner = -1;
                // The owner here is -1, so the prefix is "1": with counter 42 the id is 142.
                int id = int.Parse(Math.Abs(owner).ToString() + nextEntityId++);
                AddWithId(child, id);
                int slot = SlotTable.MapDigitToSlot(MainGame.Instance().currentStage);
                MainGame.Instance().ActiveBattle.A(slot, spawnPosition, health, moveSpeed, attack, 0, 0, owner, id, true, 0f, false, 0L, false, 0, 0, true, 0, 0, -1);
            }
        }

        /// <summary>
        /// For an owned creature whose owner has mark 11 while units can be placed, spawns exactly
        /// two fixed children. This runs only in a battle where pbw is set, and uses the same size
        /// and stat rules as SplitOnDeath. Ids join the owner number and the counter: owner 3 with
        /// counter 7 gives 37.
        /// </summary>
        private void SplitOwnedOnDeath(Creature parent)
        {
            if (parent == null || parent.IsFixed || parent.IsStunned() || parent.OwnerId < 0)
            {
                return;
            }

            MainGame game = MainGame.Instance();
            if (!game.CanPlaceUnits() || !game.IsMarked(parent.OwnerId, 11) || game.ActiveBattle == null || !game.ActiveBattle.pbw)
            {
                return;
            }

            int size = Math.Max(40, (int)((float)parent.GetWidth() * 0.6f));
            long health = Math.Max(1L, (long)((float)parent.MaxHealth * 0.08f));
            int moveSpeed = parent.MoveSpeed;
            long attack = Math.Max(1L, (long)((float)parent.Attack * 0.25f));
            for (int i = 0; i < 2; i++)
            {
                Vector2 spawnPosition = parent.Position + new Vector2(random.Next(-40, 41), random.Next(-40, 41));
                Creature child = new Creature(spawnPosition, creatureTexture, size, size, 8, 64, 64);
                child.OwnerId = parent.OwnerId;
                child.IsFixed = true;
                child.SetStats(health, moveSpeed, attack, 0L);
                int id = int.Parse(parent.OwnerId.ToString() + nextEntityId++);
                AddWithId(child, id);
                int slot = SlotTable.MapDigitToSlot(MainGame.Instance().currentStage);
                game.ActiveBattle.A(slot, spawnPosition, health, moveSpeed, attack, 0, 0, parent.OwnerId, id, true, 0f, false, 0L, false, 0, 0, true, 0, 0, -1);
            }
        }

        /// <summary>
        /// Moves the counter forward by one without adding anything.
        /// </summary>
        public void SkipEntityId()
        {
            nextEntityId++;
        }

        /// <summary>
        /// Every 0.25 seconds, on the local or pbw side, each creature flagged IsBumping merges
        /// into its nearest living, non-fixed, non-stunned candidate with the same owner. The
        /// target must be within 80 units and below tier 3. The flag is cleared whether or not a
        /// merge happens. The pass ends early when no candidate is bumping.
        /// </summary>
        private void MergeBumping(GameTime gameTime)
        {
            bool local = MainGame.Instance().ActiveBattle == null;
            bool host = !local && MainGame.Instance().ActiveBattle.pbw;
            if (!local && !host)
            {
                return;
            }

            mergeTimer += gameTime.ElapsedGameTime.TotalSeconds;
            if (mergeTimer < 0.25)
            {
                return;
            }

            mergeTimer = 0.0;
            List<KeyValuePair<int, Creature>> candidates = mergeCandidates;
            candidates.Clear();
            bool anyBumping = false;
            foreach (KeyValuePair<int, Creature> item in entities)
            {
                Creature creature = item.Value;
                if (creature != null && creature.HasHealth() && !creature.IsStunned() && !creature.IsFixed)
                {
                    candidates.Add(item);
                    anyBumping |= creature.IsBumping;
                }
            }

            if (!anyBumping)
            {
                return;
            }

            HashSet<int> merged = mergedIds;
            merged.Clear();
            float maxDistanceSquared = 6400f;
            for (int i = 0; i < candidates.Count; i++)
            {
                int key = candidates[i].Key;
                Creature source = candidates[i].Value;
                if (!source.IsBumping)
                {
                    continue;
                }

                source.IsBumping = false;
                // A creature already merged away this pass cannot act as a source, and below it
                // cannot be chosen as a target either.
                if (merged.Contains(key))
                {
                    continue;
                }

                Creature target = null;
                int targetId = -1;
                float bestDistance = float.MaxValue;
                for (int j = 0; j < candidates.Count; j++)
                {
                    if (j == i)
                    {
                        continue;
                    }

                    Creature other = candidates[j].Value;
                    if (!merged.Contains(candidates[j].Key) && other.OwnerId == source.OwnerId && other.Tier() < 3)
                    {
                        float distance = Vector2.DistanceSquared(source.Position, other.Position);
                        // The comparison is strict, so among candidates at equal distance the
                        // first one in dictionary order stays the target.
                        if (!(distance > maxDistanceSquared) && !(distance >= bestDistance))
                        {
                            bestDistance = distance;
                            target = other;
                            targetId = candidates[j].Key;
                        }
                    }
                }

                if (target != null)
                {
                    // The source stays in entities until the loop ends and is then removed by id,
                    // so candidates keep valid references throughout the pass.
                    target.Merge(source);
                    merged.Add(key);
                    SpawnMergeEffect(target.Position);
                    MainGame.Instance().ReplaceIfCurrent(source, target);
                    if (host)
                    {
                        MainGame.Instance().ActiveBattle.A(targetId, key, target.Tier(), (int)target.Special2(), (int)target.PrimaryElement(), (int)target.SecondaryElement2());
                    }
                }
            }

            // Sources are removed after the pass. A creature that received a merge can still merge
            // into another target later in the same pass.
            foreach (int id in merged)
            {
                entities.Remove(id);
            }
        }

        public void Remove(int id)
        {
            entities.Remove(id);
        }
        /// <summary>
        /// Uses the element's color, or a light blue for None, and does nothing when there is no
        /// particle system.
        /// </summary>
        public void SpawnImplosionEffect(Vector2 position, ElementType element)
        {
            ParticleSystem particleSystem = MainGame.Instance().Particles();
            if (particleSystem == null)
            {
                return;
            }

            Microsoft.Xna.Framework.Color color = ((element != ElementType.None) ? Gameplay.C.a(element) : new Microsoft.Xna.Framework.Color(150, 220, 255));
            particleSystem.SpawnImplosion(position, 100f, 16, color);
            particleSystem.SpawnGlowingUpwardParticles(position, 8, color, 1.1f);
        }
        /// <summary>
        /// The floating text is still shown when there is no particle system; only the particles
        /// are skipped.
        /// </summary>
        public void SpawnMergeEffect(Vector2 position)
        {
            ParticleSystem particleSystem = MainGame.Instance().Particles();
            if (particleSystem != null)
            {
                particleSystem.SpawnDivinePillar(position, 44, Microsoft.Xna.Framework.Color.White, new Microsoft.Xna.Framework.Color(255, 226, 120), 520f, 42f);
                particleSystem.SpawnGlowingUpwardParticles(position, 14, new Microsoft.Xna.Framework.Color(255, 240, 175), 1.5f);
            }

            FloatingText.A(Localization.LocalizedText.ahS() + (int)position.X + Localization.LocalizedText.bZ() + (int)position.Y, Localization.LocalizedText.ahs(), position + new Vector2(0f, -70f), Microsoft.Xna.Framework.Color.Gold, false, false, null, false, false, 1f, false, 0f);
        }
        /// <summary>
        /// When the id is already taken, the call does nothing: the creature is neither given the
        /// id nor added.
        /// </summary>
        public void AddWithId(Creature creature, int id)
        {
            if (!entities.ContainsKey(id))
            {
                creature.SetId(id);
                entities.Add(id, creature);
            }
        }
        /// <summary>
        /// Frame update for the side that does not own spawning. It rebuilds zones and grids and
        /// updates creatures as Update does, and while in a battle without pbw it also moves each
        /// creature along its path using the battle's clock filter. Dead creatures still split,
        /// leave trails and register kills. No spawning, scoring, explosions or merging happen
        /// here.
        /// </summary>
        public void UpdateRemote(GameTime gameTime, Vector2 cursorPosition)
        {
            if (MainGame.Instance().tileMap?.Tiles == null)
            {
                return;
            }

            List<int> dead = deadIds;
            dead.Clear();
            List<DamageZone> zoneList = RefreshZones();
            RebuildGrid();
            RebuildSeparationGrid();
            Battle battle = MainGame.Instance().ActiveBattle;
            ClockOffsetFilter filter = ((battle != null && !battle.pbw) ? battle.pbb : null);
            // The filter is stepped once per frame before any creature reads it, so every creature
            // follows its path against the same offset.
            filter?.Step(gameTime.ElapsedGameTime.TotalMilliseconds);
            double now = Battle.a();
            foreach (KeyValuePair<int, Creature> entry in entities)
            {
                entry.Value.Update(gameTime, zoneList, MainGame.Instance().tileMap);
                entry.Value.FollowPath(filter, now);
                UpdateCell(entry.Value);
                if (entry.Value.GetHealth() <= 0)
                {
                    dead.Add(entry.Key);
                }
            }

            foreach (int id in dead)
            {
                if (entities.TryGetValue(id, out var creature))
                {
                    SplitOnDeath(creature);
                    SplitOwnedOnDeath(creature);
                    TrailEffects.Spawn(creature);
                    entities.Remove(id);
                    MainGame.Instance().RegisterKill(creature);
                }
            }

            for (int i = beams.Count - 1; i >= 0; i--)
            {
                beams[i].A(gameTime);
                if (beams[i].A())
                {
                    beams.RemoveAt(i);
                }
            }

            for (int i = projectiles.Count - 1; i >= 0; i--)
            {
                projectiles[i].A(gameTime);
                if (projectiles[i].A())
                {
                    projectiles.RemoveAt(i);
                }
            }

            TrailEffects.Update(gameTime);
            foreach (Creature pending in pendingEntities)
            {
                while (entities.ContainsKey(nextEntityId))
                {
                    nextEntityId++;
                }

                // Queued creatures take the next free id, as in Update, without the battle call
                // made there.
                entities.Add(nextEntityId++, pending);
            }

            pendingEntities.Clear();
        }
        /// <summary>
        /// Stops and marks for removal every creature that overlaps the zone's one-tile square, or
        /// whose last waypoint is the zone's tile. A creature that has not reached the zone yet but
        /// is routed to end there is caught by the waypoint test. Requires a tile map, because its
        /// size is read without a check.
        /// </summary>
        public void ClearZone(DamageZone zone)
        {
            Rectangle rectangle = new Rectangle((int)zone.Origin.X, (int)zone.Origin.Y, MainGame.Instance().tileMap.TileSize(), MainGame.Instance().tileMap.TileSize());
            foreach (Creature creature in entities.Values)
            {
                bool overlaps = creature.GetBounds().Intersects(rectangle);
                bool endsHere = creature.LastWaypoint() == new Point((int)(zone.Origin.X / (float)MainGame.Instance().tileMap.TileSize()), (int)(zone.Origin.Y / (float)MainGame.Instance().tileMap.TileSize()));
                if (overlaps || endsHere)
                {
                    creature.IsFollowing = false;
                    creature.ResetPath();
                    creature.MarkForRemoval();
                }
            }
        }
        /// <summary>
        /// Applies the creature's LastHit value as damage to each tower whose tile center is within
        /// the creature's Footprint radius. Towers are skipped by the W and ncm checks, and when
        /// HasLevel is true only towers whose myh matches one localized text are hit.
        /// </summary>
        private void Explode(Creature creature)
        {
            Vector2 center = creature.Position;
            float radius = creature.Footprint();
            long damage = creature.LastHit();
            MainGame.Instance().Particles().SpawnExplosionParticles(center, 30, Microsoft.Xna.Framework.Color.OrangeRed, 1f);
            MainGame.Instance().Particles().SpawnExplosionParticles(center, 20, Microsoft.Xna.Framework.Color.Yellow, 1f);
            foreach (GameContext tower in MainGame.Instance().Cells.Values)
            {
                if (!tower.W() || tower.ncm)
                {
                    continue;
                }

                if (MainGame.Instance().HasLevel() && tower.myh != Localization.LocalizedText.fJ())
                {
                    continue;
                }

                Vector2 towerCenter = tower.myf + new Vector2(MainGame.Instance().tileMap.TileSize() / 2f, MainGame.Instance().tileMap.TileSize() / 2f);
                if (Vector2.Distance(center, towerCenter) <= radius)
                {
                    long dealt = damage;
                    tower.A(dealt, null);
                    FloatingText.A(Localization.LocalizedText.ahT() + tower.mxv, Localization.LocalizedText.bZ() + dealt, tower.myf + new Vector2(MainGame.Instance().tileMap.TileSize() / 2f, 0f), Microsoft.Xna.Framework.Color.OrangeRed, false, false, null, false, false, 1f, false, 0f);
                }
            }
        }
        /// <summary>
        /// Maps each of eight affinity values to a fixed color; any other value gets LightGray.
        /// </summary>
        internal Microsoft.Xna.Framework.Color AffinityColor(Affinity affinity)
        {
            Microsoft.Xna.Framework.Color result = affinity switch
            {
                Affinity.a => Microsoft.Xna.Framework.Color.Red,
                Affinity.B => Microsoft.Xna.Framework.Color.LightBlue,
                Affinity.b => Microsoft.Xna.Framework.Color.GreenYellow,
                Affinity.C => Microsoft.Xna.Framework.Color.Yellow,
                Affinity.c => Microsoft.Xna.Framework.Color.Lime,
                Affinity.D => Microsoft.Xna.Framework.Color.Violet,
                Affinity.d => Microsoft.Xna.Framework.Color.MediumPurple,
                Affinity.E => Microsoft.Xna.Framework.Color.Cyan,
                _ => Microsoft.Xna.Framework.Color.LightGray,
            };
            return result;
        }
        /// <summary>
        /// Each of the eight affinities picks two localized texts, and the result puts the weak
        /// text before the strong one between fixed localized pieces. Any other affinity returns a
        /// single fixed text instead.
        /// </summary>
        internal string AffinityText(Affinity affinity)
        {
            string strong = Localization.LocalizedText.t();
            string weak = Localization.LocalizedText.t();
            switch (affinity)
            {
                case Affinity.a:
                    strong = Localization.LocalizedText.bg();
                    weak = Localization.LocalizedText.bI();
                    break;
                case Affinity.B:
                    strong = Localization.LocalizedText.bf();
                    weak = Localization.LocalizedText.bg();
                    break;
                case Affinity.b:
                    strong = Localization.LocalizedText.bI();
                    weak = Localization.LocalizedText.eW();
                    break;
                case Affinity.C:
                    strong = Localization.LocalizedText.eW();
                    weak = Localization.LocalizedText.bf();
                    break;
                case Affinity.c:
                    strong = Localization.LocalizedText.bQ();
                    weak = Localization.LocalizedText.ew();
                    break;
                case Affinity.D:
                    strong = Localization.LocalizedText.ew();
                    weak = Localization.LocalizedText.bg();
                    break;
                case Affinity.d:
                    strong = Localization.LocalizedText.eX();
                    weak = Localization.LocalizedText.ex();
                    break;
                case Affinity.E:
                    strong = Localization.LocalizedText.ex();
                    weak = Localization.LocalizedText.eX();
                    break;
                default:
                    return Localization.LocalizedText.Fp();
            }

            return Localization.LocalizedText.aht() + weak + Localization.LocalizedText.ahU() + strong + Localization.LocalizedText.BL();
        }
        /// <summary>
        /// Unlike TryGetRandomSpawnPoint, this uses float halves, so X 100 with width 65 gives
        /// 132.5. With no spawn points it returns Vector2.Zero, which callers cannot tell apart
        /// from a real position at the origin.
        /// </summary>
        public Vector2 RandomSpawnPosition()
        {
            if (spawnPoints == null || spawnPoints.Count == 0)
            {
                return Vector2.Zero;
            }

            int index = random.Next(spawnPoints.Count);
            Rectangle rectangle = new List<Rectangle>(spawnPoints.Values)[index];
            return new Vector2((float)rectangle.X + (float)rectangle.Width / 2f, (float)rectangle.Y + (float)rectangle.Height / 2f);
        }
        public bool RemoveSpawnPoint(Point cell)
        {
            if (spawnPoints == null)
            {
                return false;
            }

            // Removes the point from the shared dictionary, so later spawns and the caller both
            // stop using that point.
            return spawnPoints.Remove(cell);
        }
        public int SpawnPointCount()
        {
            return spawnPoints?.Count ?? 0;
        }
        /// <summary>
        /// Clamps the index into range, so -3 returns the first point and any index past the end
        /// returns the last. The order follows the dictionary's enumeration, and the values are
        /// copied into a new list on each call.
        /// </summary>
        public Vector2 SpawnPosition(int index)
        {
            if (spawnPoints == null || spawnPoints.Count == 0)
            {
                return Vector2.Zero;
            }

            List<Rectangle> list = new List<Rectangle>(spawnPoints.Values);
            int clamped = Math.Clamp(index, 0, list.Count - 1);
            Rectangle rectangle = list[clamped];
            return new Vector2((float)rectangle.X + (float)rectangle.Width / 2f, (float)rectangle.Y + (float)rectangle.Height / 2f);
        }
        /// <summary>
        /// Leaves a trail only when the id exists; removing an unknown id does nothing.
        /// </summary>
        public void RemoveWithTrail(int id)
        {
            if (entities.TryGetValue(id, out var creature))
            {
                TrailEffects.Spawn(creature);
            }

            entities.Remove(id);
        }
        /// <summary>
        /// Empties creatures, the queue, trails, beams and projectiles. nextEntityId is left
        /// unchanged, so new ids keep counting up from where they were.
        /// </summary>
        public void Clear()
        {
            entities.Clear();
            pendingEntities.Clear();
            TrailEffects.Clear();
            beams.Clear();
            projectiles.Clear();
            MainGame.Instance()?.cursor?.b();
        }
    }
}
