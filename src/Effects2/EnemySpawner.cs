/*
 * Keeps a session's live enemies in a dictionary keyed by integer id and runs their spawning,
 * per-frame updates, deaths, merging, drawing and removal. Update is the main path, in this order:
 * an optional spawn tick, then building slots and a bucket grid of enemy positions are rebuilt,
 * each enemy is updated and re-filed, the dead are processed, merges run, orbs, bolts and
 * particles update, and queued enemies are added last, since adding to a Dictionary during its
 * enumeration throws. In a multiplayer session, SpawnTick, SpawnEnemy and SpawnBoss build ids by
 * joining the owner's digits with nextId, and the host announces new enemies through
 * ActiveDialog.SendEntityFull. Base stats and spawn modifier properties are read at spawn time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;
using System.Collections.Generic;
using System.Linq;
using EvvaBex;
using Core;
using App.Rendering;
using Menus;
using App.Strings;

using EvvaBex.Bosses;


namespace Effects2
{
    internal partial class EnemySpawner
    {
        /// <summary>
        /// Sprite sheet given to every standard enemy built here. SpawnEnemy does nothing while it
        /// is null, so SetTexture must run before spawning through that path.
        /// </summary>
        private Texture2D texture;
        /// <summary>
        /// Spawn rectangles keyed by cell, and spawn points are their centres. This is the same
        /// dictionary instance the constructor received, so RemoveSpawnArea also changes the
        /// dictionary the caller holds.
        /// </summary>
        private Dictionary<Point, Rectangle> spawnAreas;

        /// <summary>
        /// Id counter. Single-player spawns use it directly, and multiplayer spawns append its
        /// digits after the owner's digits. Queue flushing, AddDummy and AddDecoy first move it
        /// past ids already present.
        /// </summary>
        internal int nextId;

        /// <summary>
        /// Seconds since the last spawn tick. Update sets it back to 0 rather than subtracting the
        /// interval, so at most one tick happens per Update and any overshoot is dropped. With an
        /// interval of 1 and frames of 0.4 s, ticks fall at 1.2 s, 2.4 s and so on.
        /// </summary>
        private double spawnTimer = 0;
        /// <summary>
        /// Passed as the fourth SetBaseStats argument of spawned enemies. SpawnEnemy adds each
        /// call's non-negative bonus on top of it.
        /// </summary>
        public long extraDamage = 0;
        /// <summary>
        /// Applied with SetElementStatus to each enemy from SpawnTick, SpawnEnemy and SpawnBoss.
        /// </summary>
        public LoreKey element;

        /// <summary>
        /// Running experience total. It is raised only in Update's death handling, and
        /// UpdateEnemiesOnly grants none.
        /// </summary>
        public int xpGained = 0;

        /// <summary>
        /// Copied into each spawned enemy's BonusScore. SpawnEnemy adds its extraArmor argument on
        /// top.
        /// </summary>
        private int armorBonus;
        public int ArmorBonus { get { return armorBonus; } set { armorBonus = value; } }


        /// <summary>
        /// Given to spawned enemies through SetEtherealBonus.
        /// </summary>
        private float shieldBonus = 0;
        public float ShieldBonus { get { return shieldBonus; } set { shieldBonus = value; } }


        /// <summary>
        /// Passed to SetHeld. Update calls Explode only for a dead enemy that is held and has
        /// positive cooldown ticks.
        /// </summary>
        private bool explodeOnDeath;
        public bool ExplodeOnDeath { get { return explodeOnDeath; } set { explodeOnDeath = value; } }


        /// <summary>
        /// Percent of an enemy's MaxHealth that is stored as its cooldown ticks, which Explode uses
        /// as blast damage. For example, MaxHealth 200 at 25 gives (long)(200 × 0.25) = 50.
        /// </summary>
        private long explosionPercent = 0;
        public long ExplosionPercent { get { return explosionPercent; } set { explosionPercent = value; } }


        /// <summary>
        /// When set, each enemy from SpawnTick, SpawnEnemy and SpawnBoss is marked with a random
        /// decay rate from 600 up to 900.
        /// </summary>
        private bool forceElite = false;
        public bool ForceElite { get { return forceElite; } set { forceElite = value; } }

        /// <summary>
        /// Live enemies by id. Update removes dead ones and MergeEnemies removes absorbed ones.
        /// Outside code reaches this same instance through GetEnemies and ActiveEnemies.
        /// </summary>
        internal Dictionary<int, Enemy> enemies = new Dictionary<int, Enemy>();
        /// <summary>
        /// Read-only view over the live orb list, so it reflects later additions and removals.
        /// </summary>
        public IReadOnlyList<SeekingOrb> SeekingOrbs { get { return seekingOrbs; } }
        private List<SeekingOrb> seekingOrbs = new List<SeekingOrb>();
        /// <summary>
        /// Bolts from AddEffect. Update and UpdateEnemiesOnly drop each one once its Done flag is
        /// set.
        /// </summary>
        private List<ElementalBolt> bolts = new List<ElementalBolt>();

        /// <summary>
        /// Chance of a special type when no layout is active.
        /// </summary>
        private const float SpecialChanceBase = 0.08f;
        /// <summary>
        /// With an active layout, the base 0.08 is doubled when ShieldMax is above 0, scaled by
        /// MapScale, and capped at 0.90. For example, ShieldMax 10 and MapScale 1.5 give 0.08 × 2 ×
        /// 1.5 = 0.24.
        /// </summary>
        private static float SpecialChance
        {
            get
            {
                var session = GameSession.GetInstance();
                if (!session.HasActiveLayout()) return SpecialChanceBase;
                float chance = SpecialChanceBase * (session.ShieldMax > 0 ? 2.0f : 1.0f) * session.MapScale;
                return Math.Min(0.90f, chance);
            }
        }

        /// <summary>
        /// Seconds since the last merge pass. It advances only in single player or on the host.
        /// </summary>
        private double mergeTimer = 0;

        /// <summary>
        /// Live view over the dictionary values. Enumerating it while an enemy is added throws.
        /// </summary>
        public Dictionary<int, Enemy>.ValueCollection ActiveEnemies { get { return enemies.Values; } }
        /// <summary>
        /// Seconds between spawn ticks, set through SetSpawnInterval without clamping.
        /// </summary>
        private double spawnInterval = 1d;
        private Random random = new Random();
        /// <summary>
        /// Default stats for SpawnTick, and for boss arguments that are left negative. SetStats
        /// clamps them to zero or more.
        /// </summary>
        public long baseHealth = 50;
        public int baseSpeed = 400;
        public long baseDamage = 1;

        /// <summary>
        /// Owner assigned to spawned enemies, where int.MinValue means unset. When it names an auto
        /// team, SpawnTick spawns from buildings instead of spawn areas.
        /// </summary>
        private int spawnType = int.MinValue;
        /// <summary>
        /// Enemies waiting to enter the dictionary at the end of Update or UpdateEnemiesOnly. This
        /// lets them be created while the dictionary is being enumerated.
        /// </summary>
        private List<Enemy> pendingEnemies = new List<Enemy>();

        /// <summary>
        /// When set, SpawnTick's non-auto path spawns here instead of at a random area centre.
        /// </summary>
        public Vector2? spawnOverride;


        public bool HasEnemies { get { return enemies.Count > 0; } }

        /// <summary>
        /// Seconds between merge passes.
        /// </summary>
        private const double MergeInterval = 0.25;
        /// <summary>
        /// Merges compare squared distances, so this becomes 6400.
        /// </summary>
        private const float MergeRadius = 80f;
        /// <summary>
        /// Same value as the tier at which MergeEnemies stops choosing an enemy as a merge target.
        /// </summary>
        public const int MergeCap = 3;
        /// <summary>
        /// Side of one bucket cell in world units. GetColumn, GetRow and CellCount divide by the
        /// same literal 800.
        /// </summary>
        public const float CellSize = 800f;

        /// <summary>
        /// First building slot found in each tile cell, rebuilt by every CollectBuildingSlots call.
        /// </summary>
        public Dictionary<Point, Creature> GetSlotMap { get { return slotsByCell; } }

        private int gridColumns = 0; // number of grid cells across the map
        private int gridRows = 0; // number of grid cells down the map

        // sparse cell buckets for hit detection, rebuilt every update from the currently alive enemies
        private int[] cellHeads = Array.Empty<int>(); // per-cell head of the linked list (-1 = empty)
        /// <summary>
        /// Slots are assigned in the dictionary's enumeration order at each rebuild, so a slot
        /// number only holds until the next RebuildGrid.
        /// </summary>
        private Enemy[] slotEnemies = Array.Empty<Enemy>(); // per-slot enemy reference
        private int[] slotNext = Array.Empty<int>(); // per-slot next pointer
        private int[] slotCell = Array.Empty<int>(); // per-slot current cell index
        private int usedSlots = 0; // number of bucket slots in use this frame

        /// <summary>
        /// Reused every frame, and the list returned by CollectBuildingSlots is this same instance.
        /// </summary>
        private readonly List<Creature> buildingSlots = new List<Creature>();
        /// <summary>
        /// Ids of dead enemies, gathered during the update loop and handled in a second loop where
        /// minions are spawned and the enemy is removed.
        /// </summary>
        private readonly List<int> deadIds = new List<int>();
        private readonly Dictionary<Point, Creature> slotsByCell = new Dictionary<Point, Creature>();
        /// <summary>
        /// Caches one Creature wrapper per building, so the same object is reused across frames.
        /// </summary>
        private readonly Dictionary<Building, Creature> slotsByBuilding = new Dictionary<Building, Creature>();
        /// <summary>
        /// Reused by MergeEnemies on each pass.
        /// </summary>
        private readonly List<KeyValuePair<int, Enemy>> mergeCandidates = new List<KeyValuePair<int, Enemy>>();
        private readonly HashSet<int> mergedIds = new HashSet<int>();

        /// <summary>
        /// Stores the spawn areas by reference. The grid is built later by Update, and the texture
        /// is set later by SetTexture.
        /// </summary>
        public EnemySpawner(Dictionary<Point, Rectangle> spawnAreas)
        {
            this.spawnAreas = spawnAreas;
        }

        public void SetTexture(Texture2D texture)
        {
            this.texture = texture;
        }

        /// <summary>
        /// Wraps each building in its cached Creature, refreshes its position, numbers it through
        /// SpawnGroup in enumeration order, and files it under its tile cell. The resulting list
        /// goes to each enemy's Update. Cells come from truncating position over tile size, so tile
        /// 64 and position (130, 70) give cell (2, 1). When two buildings share a cell, only the
        /// first one enumerated is kept in slotsByCell.
        /// </summary>
        private List<Creature> CollectBuildingSlots()
        {
            var session = GameSession.GetInstance();
            buildingSlots.Clear();
            slotsByCell.Clear();

            // Without a grid the tile size is 0, and no cells are filed.
            int tileSize = session.Grid != null ? session.Grid.GetTileSize() : 0;
            foreach (var building in session.BuildingsByCell.Values)
            {
                if (!slotsByBuilding.TryGetValue(building, out var slot))
                {
                    slot = new Creature { Vitality = building };
                    slotsByBuilding[building] = slot;
                }

                slot.Position = building.Position;
                slot.SpawnGroup = buildingSlots.Count;
                buildingSlots.Add(slot);

                if (tileSize > 0)
                {
                    var cell = new Point(
                        (int)(building.Position.X / tileSize),
                        (int)(building.Position.Y / tileSize));

                    if (!slotsByCell.ContainsKey(cell))
                        slotsByCell[cell] = slot;
                }
            }

            // Every current building is in the cache by this point, so a count mismatch means
            // there are entries for buildings that are gone, or a building listed twice.
            // Rebuilding from this pass's list drops the stale entries.
            if (slotsByBuilding.Count != buildingSlots.Count)
            {
                slotsByBuilding.Clear();
                foreach (var slot in buildingSlots)
                {
                    if (slot.Vitality != null)
                        slotsByBuilding[slot.Vitality] = slot;
                }
            }

            return buildingSlots;
        }
        /// <summary>
        /// False until RebuildGrid has run once.
        /// </summary>
        public bool IsGridReady { get { return gridColumns > 0 && gridRows > 0; } }

        /// <summary>
        /// Number of cells needed to cover a length, rounding up. 1700 gives 3, 800 gives 1, and
        /// zero or negative gives 0.
        /// </summary>
        public static int CellCount(float length)
        {
            if (length <= 0f) return 0;
            return (int)Math.Ceiling(length / 800f);
        }
        /// <summary>
        /// Floors x into a column and clamps it to the grid, so x 1700 gives 2 and x -5 gives 0.
        /// Before any rebuild, gridColumns is 0 and the clamp yields -1. UpdateGridCell checks
        /// IsGridReady before using it.
        /// </summary>
        public int GetColumn(float x)
        {
            int column = (int)Math.Floor(x / 800f);
            if (column < 0) column = 0;
            if (column >= gridColumns) column = gridColumns - 1;
            return column;
        }
        /// <summary>
        /// Same as GetColumn, along y and rows.
        /// </summary>
        public int GetRow(float y)
        {
            int row = (int)Math.Floor(y / 800f);
            if (row < 0) row = 0;
            if (row >= gridRows) row = gridRows - 1;
            return row;
        }
        /// <summary>
        /// Cells are stored column-major, at column × gridRows + row. Returns the cell's first slot
        /// or -1, and callers walk the chain with GetEntityAt and GetNextInCell until they reach
        /// -1.
        /// </summary>
        public int GetCellOccupant(int column, int row)
        {
            if (column < 0 || row < 0 || column >= gridColumns || row >= gridRows) return -1;
            return cellHeads[column * gridRows + row];
        }
        /// <summary>
        /// No range check is made here. Only slots below this frame's used count are valid.
        /// </summary>
        public int GetNextInCell(int slot) { return slotNext[slot]; }
        public Enemy GetEntityAt(int slot) { return slotEnemies[slot]; }

        /// <summary>
        /// For example, with 4 rows, position (1700, 900) is column 2, row 1, giving index 2 × 4 +
        /// 1 = 9.
        /// </summary>
        private int CellIndex(Vector2 position) { return GetColumn(position.X) * gridRows + GetRow(position.Y); }

        // Builds the sparse bucket grid from the current enemy set; hit detection between passes just reads it.
        private void RebuildGrid()
        {
            // Sizes the grid to the map, empties every cell, then files each enemy's slot at the
            // head of its cell's chain.
            var session = GameSession.GetInstance();

            // map footprint in cells; a single cell when no tile map is loaded
            var map = session.Grid;
            int columns = 1, rows = 1;
            if (map != null && map.jxp != null && map.GetTileSize() > 0)
            {
                // Map size in pixels divided by the cell side, rounded up. 50 tiles of 64 make
                // 3200 pixels, which gives 4 columns.
                columns = Math.Max(1, (int)Math.Ceiling((double)map.Width() * map.GetTileSize() / CellSize));
                rows = Math.Max(1, (int)Math.Ceiling((double)map.Height() * map.GetTileSize() / CellSize));
            }

            // grow the head array if the map footprint grew
            int cellTotal = columns * rows;
            // The head array only grows. Entries past cellTotal are left as they are, and
            // GetCellOccupant range-checks before reading.
            if (cellHeads.Length < cellTotal) cellHeads = new int[cellTotal];
            gridColumns = columns; gridRows = rows;

            for (int i = 0; i < cellTotal; i++) cellHeads[i] = -1;

            // make sure the per-slot arrays can hold every enemy currently on the map; grow geometrically
            int count = enemies.Count;
            if (slotEnemies.Length < count)
            {
                // New capacity is twice the count, with a minimum of 64, so 100 enemies give 200.
                // No copy is needed, since every live slot is rewritten below.
                int capacity = Math.Max(64, count * 2);
                slotEnemies = new Enemy[capacity];
                slotNext = new int[capacity];
                slotCell = new int[capacity];
            }

            usedSlots = 0;
            foreach (var enemy in enemies.Values)
            {
                // lastGridX and Serial both receive the slot. UpdateGridCell reads lastGridX to
                // find this enemy again.
                int slot = usedSlots++;
                slotEnemies[slot] = enemy;
                enemy.lastGridX = slot;
                enemy.Serial = slot;
                int cell = CellIndex(enemy.Position);
                slotCell[slot] = cell;
                // Prepending makes the last enemy filed in a cell the head of its chain.
                slotNext[slot] = cellHeads[cell];
                cellHeads[cell] = slot;
            }

            // null-out stale refs beyond the live range so a removed enemy doesn't linger in the next pass
            if (slotEnemies.Length > usedSlots)
                Array.Clear(slotEnemies, usedSlots, slotEnemies.Length - usedSlots);
        }

        // Keeps the slot of the given enemy filed under the cell it currently stands in.
        public void UpdateGridCell(Enemy enemy)
        {
            // Moves the slot only when the cell index has changed. It unlinks the slot from the
            // old chain and pushes it onto the head of the new one.
            if (enemy is null || !IsGridReady) return;

            int slot = enemy.lastGridX;
            // The slot must be inside this frame's range and still hold this enemy. An enemy added
            // after the last rebuild fails this check and is skipped.
            if (slot < 0 || slot >= usedSlots || slotEnemies[slot] != enemy) return;

            int newCell = CellIndex(enemy.Position);
            int oldCell = slotCell[slot];
            if (newCell == oldCell) return;

            // remove the slot from its old cell's chain
            if (cellHeads[oldCell] == slot)
            {
                // Head case: the next slot becomes the head.
                cellHeads[oldCell] = slotNext[slot];
            }
            else
            {
                // Otherwise, walks the singly linked chain to the predecessor and bridges past the
                // slot. If the predecessor is not found, the chain is left as it is.
                int previous = cellHeads[oldCell];
                while (previous >= 0 && slotNext[previous] != slot) previous = slotNext[previous];
                if (previous >= 0) slotNext[previous] = slotNext[slot];
            }

            // insert into the new cell
            slotCell[slot] = newCell;
            slotNext[slot] = cellHeads[newCell];
            cellHeads[newCell] = slot;
        }

        /// <summary>
        /// Per-frame driver. Spawning comes first, then the slot and grid rebuilds, so each enemy's
        /// Update sees the current buildings. Deaths, merges, network state and effects follow, and
        /// queued enemies are added last, so their first update is next frame.
        /// </summary>
        public void Update(GameTime gameTime, Vector2 focus)
        {
            var session = GameSession.GetInstance();
            // With no grid, or a grid whose jxp is null, nothing runs: there are no spawns and no
            // effect updates, and queued enemies stay queued.
            if (session.Grid?.jxp == null) { return; }

            spawnTimer += gameTime.ElapsedGameTime.TotalSeconds;
            if (spawnTimer >= spawnInterval)
            {
                // The timer resets even when the checks below block the spawn, so a blocked tick
                // is lost rather than retried on the next frame.
                spawnTimer = 0;
                // Spawning runs in single player, or when the first session check holds and the
                // multiplayer object has its IsHost flag set.
                if (session.ActiveDialog == null || (session.IsTransitionActive() && session.ActiveDialog.IsHost))
                {
                    // Spawning is also held back while ActionTaken is set or a heal is pending.
                    if (!session.ActionTaken && !session.HasPendingHeal())
                    {
                        SpawnTick();
                    }
                }
            }

            var dead = deadIds;
            dead.Clear();

            // Buildings and grid are rebuilt before the enemy updates, so those updates see this
            // frame's buildings.
            var slots = CollectBuildingSlots();
            RebuildGrid();

            foreach (var entry in enemies)
            {
                // Each enemy is re-filed right after it moves, so enemies later in the loop query
                // the grid with that new position.
                entry.Value.Update(gameTime, slots, session.Grid);
                UpdateGridCell(entry.Value);
                // Enemies at zero health or below are only recorded here. Their death handling
                // happens after every enemy has updated.
                if (entry.Value.get_Health() <= 0)
                {
                    dead.Add(entry.Key);
                }
            }

            foreach (var id in dead)
            {
                if (enemies.TryGetValue(id, out var deadEnemy))
                {
                    // Blast damage is the cooldown ticks set from ExplosionPercent, so held
                    // enemies with 0 percent do not explode.
                    if (deadEnemy.IsHeld() && deadEnemy.GetCooldownTicks() > 0)
                    {
                        Explode(deadEnemy);
                    }
                    // Death minions and split minions are made from the dead enemy's position and
                    // stats. In single player they are queued, and on the host they enter the
                    // dictionary at once.
                    SpawnDeathMinions(deadEnemy);
                    SpawnSplitMinions(deadEnemy);
                    ParticleSystem2.Spawn(deadEnemy);
                    enemies.Remove(id);
                    session.TrackKill(deadEnemy);

                    // Experience is granted only for enemies with a negative owner whose IsAirborne flag
                    // is clear. Minions, clones, dummies and decoys set IsAirborne and so give none. For
                    // example, S() = 2 gives 3 xp.
                    if (deadEnemy.Lane < 0 && !deadEnemy.IsAirborne)
                    {
                        int xp = 1 + deadEnemy.GetTier();
                        xpGained += xp;
                        session.ScoreValue += xp;
                    }

                    // Only the host announces the removal, and only during a transition or when
                    // CanSpawnEnemies holds.
                    if (session.IsTransitionActive() || session.CanSpawnEnemies())
                    {
                        if (session.ActiveDialog != null && session.ActiveDialog.IsHost) { session.ActiveDialog.NotifyEntityRemoved(id); }
                    }
                }
            }

            // Runs after deaths, so enemies removed this frame cannot take part in a merge.
            MergeEnemies(gameTime);

            if (session.ActiveDialog != null && session.ActiveDialog.IsHost)
                session.ActiveDialog.SendEntityStates(enemies, gameTime);

            // Looping backwards lets RemoveAt drop an expired entry without skipping the next one.
            for (int i = seekingOrbs.Count - 1; i >= 0; i--)
            {
                seekingOrbs[i].Update(gameTime);
                if (seekingOrbs[i].Expired) { seekingOrbs.RemoveAt(i); }
            }

            for (int i = bolts.Count - 1; i >= 0; i--)
            {
                bolts[i].Update(gameTime);
                if (bolts[i].Done) { bolts.RemoveAt(i); }
            }

            ParticleSystem2.Update(gameTime);

            // Queued enemies get plain nextId values, skipping any id already in use. This differs
            // from the composite ids that SpawnTick and SpawnEnemy use in multiplayer.
            foreach (var queued in pendingEnemies)
            {
                while (enemies.ContainsKey(nextId))
                    nextId++;

                int id = nextId++;
                enemies.Add(id, queued);

                // Only the host announces queued enemies to other players, and only during a
                // transition.
                if (session.IsTransitionActive() && session.ActiveDialog != null && session.ActiveDialog.IsHost)
                {
                    // A queued enemy's own targetIndex slot wins over the slot resolved from the session
                    // when it is not negative.
                    int slot = queued.targetIndex >= 0 ? queued.targetIndex : EntryTable.ResolveSlot(session.stage);

                    session.ActiveDialog.SendEntityFull(slot, queued.Position, queued.MaxHealth, queued.BaseSpeed, queued.BaseDamage, queued.Resistance, queued.BonusScore, queued.Lane, id, true, queued.GetEtherealBonus(), queued.IsHeld(), queued.GetCooldownTicks(), false, 0, 0, false, 0, 0, -1);
                }
            }

            pendingEnemies.Clear();
        }




        /// <summary>
        /// Draws particles and shader-lit enemies first, then every enemy normally, then orbs and
        /// bolts on top. Enemies that pass the glow check are drawn twice, once with the shader and
        /// once here.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            DrawWorld(spriteBatch);

            foreach (var enemy in enemies.Values)
            {
                enemy.Draw(spriteBatch);
            }

            DrawOverlays(spriteBatch);
        }

        /// <summary>
        /// Clears Enemy's per-frame drawn and marked cell sets before anything else draws, then
        /// draws particles and glowing enemies.
        /// </summary>
        public void DrawWorld(SpriteBatch spriteBatch)
        {
            Enemy.ClearDrawnCells();
            Enemy.ClearMarkedCells();
            ParticleSystem2.Draw(spriteBatch);

            DrawGlowingEnemies(spriteBatch);
        }

        public void DrawOverlays(SpriteBatch spriteBatch)
        {
            foreach (var orb in seekingOrbs)
            {
                orb.Draw(spriteBatch);
            }
            foreach (var bolt in bolts)
            {
                bolt.Draw(spriteBatch);
            }
        }

        /// <summary>
        /// Expects the caller's batch to be open. It ends that batch, draws qualifying enemies in
        /// an immediate batch with the post effect, then reopens a deferred batch with no effect
        /// and the camera transform, whatever settings the caller had used.
        /// </summary>
        private void DrawGlowingEnemies(SpriteBatch spriteBatch)
        {
            var session = GameSession.GetInstance();
            var shader = session.textures?.postEffect01;
            if (shader is null) { return; }

            // The first pass only checks whether any enemy qualifies, so both batch restarts are
            // skipped when none does.
            bool anyGlowing = false;
            foreach (var enemy in enemies.Values)
            {
                if (enemy.IsTargetable() || enemy.CanAttack())
                {
                    anyGlowing = true;
                    break;
                }
            }
            if (!anyGlowing) { return; }

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, shader, session.Camera2.Transform);

            foreach (var enemy in enemies.Values)
            {
                if (enemy.IsTargetable() || enemy.CanAttack())
                {
                    enemy.Draw(spriteBatch, shader);
                }
            }

            spriteBatch.End();
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, session.Camera2.Transform);
        }

        /// <summary>
        /// Clears the same cell sets as DrawWorld, then lets each enemy draw its cell highlight.
        /// </summary>
        public void DrawShadows(SpriteBatch spriteBatch)
        {
            Enemy.ClearDrawnCells();
            Enemy.ClearMarkedCells();

            foreach (var enemy in enemies.Values)
            {
                enemy.DrawCellHighlight(spriteBatch);
            }
        }

        /// <summary>
        /// Null bolts are ignored.
        /// </summary>
        public void AddEffect(ElementalBolt bolt)
        {
            if (bolt != null)
                bolts.Add(bolt);
        }

        /// <summary>
        /// Null orbs are ignored.
        /// </summary>
        public void AddHazard(SeekingOrb orb)
        {
            if (orb != null)
                seekingOrbs.Add(orb);
        }


        /// <summary>
        /// Runs one timed spawn. An auto-team spawn type hands off to SpawnEnemy with stats from an
        /// unassigned building and stops there. Otherwise it spawns at spawnOverride or a random
        /// area centre, applies owner, base stats, modifiers, elite and special rolls, and picks
        /// the id. Under an active layout it then applies the cursor, element, elite, ability and
        /// wave rolls.
        /// </summary>
        private void SpawnTick()
        {
            // The 200-enemy cap applies only when there is no active dialog.
            if (GameSession.GetInstance().ActiveDialog == null && enemies.Count >= 200) { return; }

            Vector2 position;
            Enemy enemy;

            if (AutoBuilder.IsAutoTeam(spawnType))
            {
                // Auto-team spawns stop while the session has player agents.
                if (GameSession.GetInstance().HasPlayerAgents()) { return; }
                var building = GameSession.GetInstance().GetGameSession()?.PickUnassignedBuilding();
                if (building is not null)
                {
                    building.FillSlots();
                    // Health and damage add the building's values through SaturatingAdd. Speed
                    // grows by the block percent, so baseSpeed 400 with 25 percent gives 500. This
                    // enemy takes the spawn modifiers inside SpawnEnemy, not from the code below.
                    SpawnEnemy(building.GetAnchorPoint(), building.Group, SaturatingAdd(baseHealth, building.GetBaseDamage()), (int)(baseSpeed * (1f + building.GetBlockPercent() / 100f)), SaturatingAdd(baseDamage, building.GetElementalDamage()), true, 0, building.GetHealingPower(), building.GetRangePercent(), building.PrimaryElement(), building.SecondaryElement(), building.AuraPower(), building.ComputeOutgoingDamage(), building.TargetName(), building.FindTargetRange(), !building.IsBombardType(), 750f, building.Kind, null, building.GetRoundedStatPercent(), building.GetRoundedDefensePercent());
                }
                // Returns even when no building was picked.
                return;
            }
            else
            {
                if (spawnOverride.HasValue)
                {
                    position = spawnOverride.Value;
                }
                else
                {
                    if (spawnAreas == null) { return; }
                    if (spawnAreas.Count == 0) { return; }

                    // The values are copied into a list so one can be picked by index, in the
                    // dictionary's enumeration order.
                    int index = random.Next(spawnAreas.Count);
                    var area = new List<Rectangle>(spawnAreas.Values)[index];
                    // Uses integer division, so an area at x 100 with width 65 gives a centre x of
                    // 132.
                    position = new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2);
                }

                enemy = new Enemy(position, texture, 200, 200, 8, 64, 64);
            }

            // The owner is the spawn type if one is set. Otherwise, in multiplayer it is -1 during
            // a transition or the local player's level, and in single player the constructor's
            // value stays.
            if (spawnType != int.MinValue)
                enemy.Lane = spawnType;
            else if (GameSession.GetInstance().ActiveDialog != null)
                if (GameSession.GetInstance().IsTransitionActive())
                    enemy.Lane = -1;
                else
                    enemy.Lane = GameSession.GetInstance().LocalPlayer.Level;

            enemy.SetBaseStats(baseHealth, baseSpeed, baseDamage, extraDamage);
            enemy.SetElementStatus(element);
            enemy.BonusScore = ArmorBonus;
            enemy.SetEtherealBonus(ShieldBonus);
            enemy.SetHeld(ExplodeOnDeath);
            // Cooldown ticks come from MaxHealth as set by SetBaseStats. A MaxHealth of 50 at 20
            // percent gives 10.
            enemy.SetCooldownTicks((long)(enemy.MaxHealth * (ExplosionPercent / 100f)));

            if (ForceElite)
            {
                enemy.SetMarked(true);
                enemy.SetDecayRate(600f + (float)random.NextDouble() * 300f);
            }

            // The type roll splits evenly: below 1/3 gives ShadowBlink, below 2/3 gives
            // FlameDasher, and anything else gives Juggernaut.
            if (random.NextDouble() < SpecialChance)
            {
                var roll = random.NextDouble();
                var special = (roll < 1d / 3d) ? Enemy.SpecialType.ShadowBlink : ((roll < 2d / 3d) ? Enemy.SpecialType.FlameDasher : Enemy.SpecialType.Juggernaut);
                enemy.ApplySpecialType(special);
            }

            if (GameSession.GetInstance() != null && GameSession.GetInstance().ActiveDialog != null)
            {
                int owner = spawnType != int.MinValue ? spawnType : GameSession.GetInstance().IsTransitionActive() ? -1 : GameSession.GetInstance().LocalPlayer.Level;

                // Composite id: owner -1 and nextId 42 give "1" + "42" = 142, and nextId moves to
                // 43.
                int id = (int.Parse(Math.Abs(owner).ToString() + nextId++.ToString()));
                enemies.Add(id, enemy);

                // Only the host broadcasts, and only during a transition. It sends the base stats
                // rather than the enemy's adjusted ones.
                if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().ActiveDialog.IsHost)
                {
                    int slot = EntryTable.ResolveSlot(GameSession.GetInstance().stage);
                    GameSession.GetInstance().ActiveDialog.SendEntityFull(slot, position, baseHealth, baseSpeed, baseDamage, 0, ArmorBonus, owner, id, true, ShieldBonus, ExplodeOnDeath, enemy.GetCooldownTicks(), false, 0, (int)enemy.GetSpecialType(), false, 0, 0, -1);
                }
            }
            else
            {
                // Single player uses nextId directly as the key.
                enemies.Add(nextId++, enemy);
            }

            // Everything in this block happens after the enemy has entered the dictionary and
            // after any broadcast, so these changes are not in the sent values.
            if (GameSession.GetInstance().HasActiveLayout())
            {
                if (GameSession.GetInstance().IsInventoryOpen)
                {
                    // While the inventory is open, 60 percent of spawns become a cursor-following
                    // Holy variant at 1.3 × speed with the mark cleared, so speed 400 becomes 520.
                    if (random.NextDouble() < 0.6)
                    {
                        enemy.FollowsCursor = true;
                        enemy.SetMarked(false);
                        enemy.SetBaseStats(baseHealth, (int)(baseSpeed * 1.3), baseDamage, extraDamage);
                        enemy.SetElements(ElementType.Holy, ElementType.None);
                    }
                }

                if (GameSession.GetInstance().IsSelectionLocked)
                {
                    // Element values run from 1 to 11. The secondary is rolled with a 25 percent
                    // chance and dropped if it equals the primary.
                    var primary = (ElementType)(1 + random.Next(11));

                    var secondary = (random.NextDouble() < 0.25) ? (ElementType)(1 + random.Next(11)) : ElementType.None;
                    if (secondary == primary) { secondary = ElementType.None; }

                    enemy.ApplyElements(primary, secondary);
                }

                // Enemies of the FollowsCursor variant are excluded from both the elite roll and the boost
                // roll.
                if (!enemy.IsMarked() && !enemy.FollowsCursor && random.NextDouble() < 0.25)
                {
                    enemy.SetMarked(true);
                    enemy.SetDecayRate(600f + (float)random.NextDouble() * 300f);
                }

                // With flag 3 unlocked, every non-cursor spawn rolls an ability; otherwise one in
                // five does.
                var boostChance = GameSession.GetInstance().IsFlagUnlocked(3) ? 1d : 0.2;
                if (!enemy.FollowsCursor && random.NextDouble() < boostChance)
                {
                    enemy.RollAbility(random);
                }

                // Counts only spawns under an active layout. When the count reaches the trigger,
                // that enemy ascends, and if repeats remain, the next trigger is four spawns
                // later. StartWave(5, 3) makes the 5th, 9th and 13th spawns ascend.
                waveSpawnCount++;
                if (waveActive && waveSpawnCount >= waveTrigger)
                {
                    waveActive = false;
                    enemy.ActivateDivineAscension();

                    if (wavesRemaining > 0)
                    {
                        wavesRemaining--;
                        waveActive = true;
                        waveTrigger = waveSpawnCount + 4;
                    }
                }
            }
        }
        /// <summary>
        /// Wave state shared by SpawnTick, StartWave and StopWave.
        /// </summary>
        private bool waveActive;
        private int waveTrigger;
        private int waveSpawnCount;
        private int wavesRemaining;

        /// <summary>
        /// Arms a wave with a trigger of at least 1 and count − 1 further repeats, at least 0. The
        /// spawn counter restarts at 0.
        /// </summary>
        public void StartWave(int trigger, int count = 1)
        {
            waveActive = true;
            waveTrigger = Math.Max(1, trigger);
            wavesRemaining = Math.Max(0, count - 1);
            waveSpawnCount = 0;
        }

        /// <summary>
        /// Disarms the wave and drops any remaining repeats.
        /// </summary>
        public void StopWave()
        {
            waveActive = false;
            wavesRemaining = 0;
            waveSpawnCount = 0;
        }


        /// <summary>
        /// Main parameterised spawn. Stats pass through item bonuses from the source building, then
        /// owner upgrades, then clamps. The enemy then gets items, modifiers, elements, an optional
        /// cast, elite marks, a spell for special owner names and a special-type roll. It then
        /// takes an id and may be broadcast with its final stats. On a cloning cycle it spawns
        /// weakened copies through recursive calls marked isDuplicate.
        /// </summary>
        public void SpawnEnemy(Vector2 position, int owner, long health, int speed, long damage, bool broadcast = true, int tier = 0, long bonusExtra = 0, float resistance = 0f, ElementType primary = ElementType.None, ElementType secondary = ElementType.None, float critChance = 0f, float critMultiplier = 1.75f, string effectName = null, float effectDuration = 5f, bool elite = false, float eliteValue = 750f, string ownerName = null, Building source = null, int extraArmor = 0, int extraValue = 0, bool isDuplicate = false)
        {
            if (texture == null) { return; }

            if (GameSession.GetInstance().ActiveDialog == null && enemies.Count >= 200) { return; }

            // The unmodified arguments are kept so copies start from them, not from values already
            // boosted here.
            int duplicates = 0;
            long originalHealth = health;
            int originalSpeed = speed;
            long originalDamage = damage;
            long originalBonusExtra = bonusExtra;
            float originalResistance = resistance;
            float originalCritChance = critChance;
            int originalExtraArmor = extraArmor;

            if (source != null
                &&
                source.Effects2 != null
                &&
                source.Effects2.Count > 0)
            {
                double damageBonus = 0;
                double healthBonus = 0;
                long extraBonus = 0;
                float critBonus = 0f;
                float resistBonus = 0f;
                // Each Quartermaster item adds a tenth of several of its numbers: MaxDamage to the
                // damage factor, Range to the health factor, MaxStack to the extra bonus, Value to
                // crit chance and MinDamage to resistance. Two items with MaxDamage 1 give damage
                // × 1.2.
                for (int i = 0; i < source.Effects2.Count; i++)
                {
                    var item = source.Effects2[i];
                    if (item is null || item.Traits != ItemTrait.Quartermaster) { continue; }

                    damageBonus += item.MaxDamage * 0.1f;
                    healthBonus += item.Range * 0.1f;
                    extraBonus += (long)Math.Round(item.MaxStack * 0.1f);
                    critBonus += item.Value * 0.1f;
                    resistBonus += item.MinDamage * 0.1f;
                }

                if (damageBonus > 0) { damage = Math.Max(1, (long)(damage * (1 + damageBonus))); }
                if (healthBonus > 0) { health = Math.Max(1, (long)(health * (1 + healthBonus))); }

                bonusExtra += extraBonus;

                critChance += critBonus;
                // The resistance share is scaled by 100, so a summed MinDamage of 3 gives 0.3 and
                // adds 30.
                resistance += resistBonus * 100f;

                // Each WarlordsStandard item adds half again to the scale, so two give × 2 to
                // health, damage and bonus extra.
                int spymasters = source.CountItemTrait(ItemTrait.WarlordsStandard);
                if (spymasters > 0)
                {
                    double scale = 1d + 0.5f * spymasters;
                    health = Math.Max(1, (long)(health * scale));
                    damage = Math.Max(1, (long)(damage * scale));
                    bonusExtra = (long)(bonusExtra * scale);
                }

                // Copies skip this block, so they neither advance the building's cycle nor make
                // copies themselves. For other spawns, every fifth spawn from the building resets
                // the cycle, cuts health and damage to 60 percent, and requests one copy per
                // CloningVat item.
                if (!isDuplicate)
                {
                    int skinchangers = source.CountItemTrait(ItemTrait.CloningVat);
                    if (skinchangers > 0)
                    {
                        source.cycle++;
                        if (source.cycle >= 5)
                        {
                            source.cycle = 0;
                            health = Math.Max(1, (long)(health * 0.6f));
                            damage = Math.Max(1, (long)(damage * 0.6f));
                            duplicates = skinchangers;
                        }
                    }
                }
            }

            var session = GameSession.GetInstance();
            // Owner upgrades stack multiplicatively and truncate at each step. Upgrades 0 and 1
            // take damage 100 to 125, then 143. Upgrades 1 and 8 take speed 400 to 440, then 550.
            if (session.CanSpawnEnemies() && owner >= 0)
            {
                if (session.HasUpgrade(owner, 0))
                {
                    damage = Math.Max(1, (long)(damage * 1.25));
                }
                if (session.HasUpgrade(owner, 1))
                {
                    damage = Math.Max(1, (long)(damage * 1.15));
                    speed = (int)(speed * 1.1f);
                }
                if (session.HasUpgrade(owner, 2))
                {
                    extraArmor += 15;
                }
                if (session.HasUpgrade(owner, 4))
                {
                    health = Math.Max(1, (long)(health * 1.3));
                }
                if (session.HasUpgrade(owner, 8))
                {
                    speed = (int)(speed * 1.25f);
                }
            }

            var enemy = new Enemy(position, texture, 200, 200, 8, 64, 64);
            enemy.Lane = owner;

            // Final floors: health and damage at least 1, speed at least 80, and bonus extra at
            // least 0.
            enemy.SetBaseStats(Math.Max(1, health), Math.Max(80, speed), Math.Max(1, damage), extraDamage + Math.Max(0, bonusExtra));
            enemy.SetElementStatus(element);
            enemy.Rank = tier;
            enemy.Weight = Math.Max(0f, critChance);
            // A multiplier of 1 or less falls back to 1.75.
            enemy.critMultiplier = critMultiplier > 1f ? critMultiplier : 1.75f;
            enemy.BonusScore = ArmorBonus + Math.Max(0, extraArmor);
            enemy.Resistance += Math.Max(0, extraValue);

            if (source != null && source.Effects2 != null && source.Effects2.Count > 0)
            {
                enemy.ApplyItems(source.Effects2);
                // Drillmaster items lower the cast threshold from 3: one item gives 2, and two or
                // more give 1.
                int bottlenecks = source.CountItemTrait(ItemTrait.Drillmaster);
                if (bottlenecks > 0)
                {
                    enemy.CastThreshold = Math.Max(1, 3 - bottlenecks);
                }
            }

            enemy.SetEtherealBonus(ShieldBonus);
            // Upgrade 5 adds 2 percent of MaxHealth, at least 1, to the ethereal bonus, so
            // MaxHealth 500 adds 10.
            if (session.CanSpawnEnemies() && owner >= 0 && session.HasUpgrade(owner, 5))
                enemy.SetEtherealBonus(enemy.GetEtherealBonus() + Math.Max(1f, enemy.MaxHealth * 0.02f));
            enemy.SetHeld(ExplodeOnDeath);
            // Uses the enemy's MaxHealth at this point, after stat bonuses and items.
            enemy.SetCooldownTicks((long)(enemy.MaxHealth * (ExplosionPercent / 100f)));
            enemy.ApplyElements(primary, secondary);
            enemy.ReduceAttackSpeed(resistance);

            if (!string.IsNullOrEmpty(effectName))
                enemy.BeginCast(effectName, effectDuration);

            enemy.Label = ownerName;
            enemy.MarkedTarget = source;
            if (source != null && source.Destination.HasValue)
                enemy.ManualMoveTarget = source.Destination;

            PlayImplosion(position, primary);

            // ForceElite gives a random decay rate. An explicit elite argument runs afterwards and
            // replaces it with eliteValue.
            if (ForceElite)
            {
                enemy.SetMarked(true);
                enemy.SetDecayRate(600f + (float)random.NextDouble() * 300f);
            }

            if (elite)
            {
                enemy.SetMarked(true);
                enemy.SetDecayRate(eliteValue);
            }

            if (GameSession.IsSpecialKey(ownerName))
            {
                // With an active layout the sprite is -1, and the fallback picks spell 3 or 4 with
                // equal odds. Otherwise a cached sprite is used, falling back the same way when
                // the pick is negative.
                int sprite = GameSession.GetInstance().HasActiveLayout() ? -1 : SpriteCache.PickRandomSprite(random);
                enemy.EquipSpell(sprite >= 0 ? sprite : random.Next(2) == 0 ? 3 : 4);
            }

            if (random.NextDouble() < SpecialChance)
            {
                var roll = random.NextDouble();
                var special = (roll < 1d / 3d) ? Enemy.SpecialType.ShadowBlink : ((roll < 2d / 3d) ? Enemy.SpecialType.FlameDasher : Enemy.SpecialType.Juggernaut);
                enemy.ApplySpecialType(special);
            }

            // Assignment uses the indexer, so an enemy already under this id is replaced instead
            // of raising.
            int id = (GameSession.GetInstance().ActiveDialog == null) ? nextId++ : (int.Parse(Math.Abs(owner).ToString() + nextId++.ToString()));
            enemy.set_Id(id);
            enemies[id] = enemy;

            // The broadcast sends the enemy's final stats, unlike SpawnTick, which sends base
            // stats.
            if (broadcast)
            {
                if (GameSession.GetInstance().IsTransitionActive() || GameSession.GetInstance().CanSpawnEnemies())
                {
                    if (GameSession.GetInstance().ActiveDialog != null && GameSession.GetInstance().ActiveDialog.IsHost)
                    {
                        int slot = EntryTable.ResolveSlot(GameSession.GetInstance().stage);
                        GameSession.GetInstance().ActiveDialog.SendEntityFull(slot, position, enemy.MaxHealth, enemy.BaseSpeed, enemy.BaseDamage, enemy.Resistance, enemy.BonusScore, owner, id, true, enemy.GetEtherealBonus(), ExplodeOnDeath, enemy.GetCooldownTicks(), false, 0, (int)enemy.GetSpecialType(), false, (int)enemy.GetPrimaryElement(), (int)enemy.GetSecondaryElement(), enemy.GetSpellId());
                    }
                }
            }

            // Copies are offset 40 units further along x each, and 20 down. They start from this
            // call's arguments with health and damage weakened to 60 percent, and gain item and
            // session bonuses in their own call.
            for (int i = 0; i < duplicates; i++)
            {
                SpawnEnemy(position + new Vector2(40f * (i + 1), 20), owner, Math.Max(1, (long)(originalHealth * 0.6f)), originalSpeed, Math.Max(1, (long)(originalDamage * 0.6f)), broadcast, tier, originalBonusExtra, originalResistance, primary, secondary, originalCritChance, critMultiplier, effectName, effectDuration, elite, eliteValue, ownerName, source, originalExtraArmor, extraValue, true);
            }
        }

        /// <summary>
        /// Places a boss at a random area centre with a display size of 400, or 600 when large.
        /// Negative stat arguments fall back to the spawner's base values. Owner and id follow
        /// SpawnTick's rules, and the host broadcasts a boss slot and type found by comparing the
        /// texture against known sprites.
        /// </summary>
        public Enemy SpawnBoss(Texture2D bossTexture, int frames = 8, int frameWidth = 128, int frameHeight = 128, bool large = true, long health = -1, int speed = -1, long damage = -1, long extra = -1)
        {
            // Returns null when there are no areas, before anything is created.
            if (spawnAreas.Count == 0) { return null; }

            int index = random.Next(spawnAreas.Count);
            Rectangle area = new List<Rectangle>(spawnAreas.Values)[index];
            Vector2 position = new Vector2(area.X + area.Width / 2, area.Y + area.Height / 2);

            int width = 400;
            int height = 400;
            if (large)
            {
                width = height = 600;
            }

            var boss = new Enemy(position, bossTexture, width, height, frames, frameWidth, frameHeight);
            boss.SetElementStatus(element);

            if (spawnType != int.MinValue)
                boss.Lane = spawnType;
            else if (GameSession.GetInstance().ActiveDialog != null)
                if (GameSession.GetInstance().IsTransitionActive())
                    boss.Lane = -1;
                else
                    boss.Lane = GameSession.GetInstance().LocalPlayer.Level;

            boss.SetBaseStats(health >= 0 ? health : baseHealth, speed >= 0 ? speed : baseSpeed, damage >= 0 ? damage : baseDamage, extra >= 0 ? extra : extraDamage);
            boss.BonusScore = ArmorBonus;
            boss.SetEtherealBonus(ShieldBonus);
            boss.SetHeld(ExplodeOnDeath);
            // Large bosses double the explosion percent. The base is baseHealth even when a health
            // argument was given, so baseHealth 50 at 20 percent for a large boss gives 50 × 0.4 =
            // 20.
            long percent = large ? ExplosionPercent * 2 : ExplosionPercent;
            boss.SetCooldownTicks((long)(Math.Max(0, baseHealth) * (percent / 100f)));

            if (ForceElite)
            {
                boss.SetMarked(true);
                boss.SetDecayRate(600f + (float)random.NextDouble() * 300f);
            }

            if (GameSession.GetInstance() != null && GameSession.GetInstance().ActiveDialog != null)
            {
                int owner = spawnType != int.MinValue ? spawnType : (GameSession.GetInstance().IsTransitionActive() ? -1 : GameSession.GetInstance().LocalPlayer.Level);
                int id = (int.Parse(Math.Abs(owner).ToString() + nextId++.ToString()));
                enemies.Add(id, boss);

                if (GameSession.GetInstance().IsTransitionActive() && GameSession.GetInstance().ActiveDialog.IsHost)
                {
                    // Textures are matched by reference, and any other texture keeps slot 9 and
                    // the Golem type.
                    var slot = 9;
                    var bossType = BossType.Golem;
                    if (ReferenceEquals(bossTexture, GameSession.GetInstance().textures.GetSprite23()))
                    {
                        slot = 10;
                        bossType = BossType.Tree;
                    }
                    else if (ReferenceEquals(bossTexture, GameSession.GetInstance().textures.GetSprite22()))
                    {
                        slot = 11;
                        bossType = BossType.Stone;
                    }
                    else if (ReferenceEquals(bossTexture, GameSession.GetInstance().textures.GetSprite21()))
                    {
                        slot = 12;
                        bossType = BossType.Crystal;
                    }
                    else if (ReferenceEquals(bossTexture, GameSession.GetInstance().textures.GetSprite24()))
                    {
                        slot = 16;
                        bossType = BossType.Ancient;
                    }
                    GameSession.GetInstance().ActiveDialog.SendEntityFull(slot, position, boss.MaxHealth, boss.BaseSpeed, boss.BaseDamage, 0, ArmorBonus, owner, id, true, boss.GetEtherealBonus(), boss.IsHeld(), boss.GetCooldownTicks(), true, (int)bossType, 0, false, 0, 0, -1);
                }
            }
            else
            {
                enemies.Add(nextId++, boss);
            }
            return boss;
        }

        /// <summary>
        /// Returns the live dictionary itself.
        /// </summary>
        public Dictionary<int, Enemy> GetEnemies() { return enemies; }

        /// <summary>
        /// Negative values are clamped to 0.
        /// </summary>
        public void SetStats(long health, int speed, long damage, long extra = 0)
        {
            baseHealth = Math.Max(0, health);
            baseSpeed = Math.Max(0, speed);
            baseDamage = Math.Max(0, damage);
            extraDamage = Math.Max(0, extra);
        }

        /// <summary>
        /// Sets the owner of later spawns until ClearSpawnType is called.
        /// </summary>
        public void SetSpawnType(int type)
        {
            spawnType = type;
        }

        public void ClearSpawnType()
        {
            spawnType = int.MinValue;
        }

        /// <summary>
        /// Takes effect at the next Update, with no clamping.
        /// </summary>
        public void SetSpawnInterval(double interval)
        {
            spawnInterval = interval;
        }

        public double GetSpawnInterval
        {
            get { return spawnInterval; }
        }

        // add two longs but clamp to long.MaxValue instead of wrapping past it
        internal static long SaturatingAdd(long left, long right)
        {
            // Only overflow with both operands positive is caught, so long.MaxValue + 1 returns
            // long.MaxValue.
            long sum = left + right;
            return (left > 0 && right > 0 && sum < 0) ? long.MaxValue : sum;
        }

        /// <summary>
        /// Counts enemies whose Lane equals the owner and that are alive; dead ones still in the
        /// dictionary are skipped.
        /// </summary>
        public int CountOfKind(int owner)
        {
            int count = 0;

            foreach (var enemy in enemies.Values)
            {
                if (enemy.Lane == owner && enemy.IsAlive())
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Returns the last enemy in the dictionary's enumeration order, which after removals need
        /// not be the newest entry, or null when the dictionary is empty.
        /// </summary>
        public Enemy GetLastEnemy()
        {
            if (enemies.Count > 0)
                return enemies.Last().Value;

            return null;
        }

        /// <summary>
        /// Adds at the current nextId without the skip-ahead loop used by AddDummy and AddDecoy.
        /// </summary>
        public void AddEnemyDirect(Enemy enemy)
        {
            enemies.Add(nextId++, enemy);
        }

        /// <summary>
        /// The enemy joins at the end of the next Update or UpdateEnemiesOnly that gets past its
        /// map check.
        /// </summary>
        public void QueueEnemy(Enemy enemy)
        {
            pendingEnemies.Add(enemy);
        }

        /// <summary>
        /// The owner is the local player's level, or 0 when there is no local player. The summon is
        /// made visible to enemies and queued.
        /// </summary>
        public Enemy QueueSummon(Vector2 position, long health, int speed, long damage, int size = 190)
        {
            var summon = new Enemy(position, texture, size, size, 8, 64, 64);
            summon.Lane = GameSession.GetInstance().LocalPlayer?.Level ?? 0;
            summon.IsVisibleToEnemies = true;
            summon.SetBaseStats(health, speed, damage, 0);

            QueueEnemy(summon);

            return summon;
        }

        /// <summary>
        /// Queues an Ice copy with half the original's health and damage, at least 1 each, and
        /// speed of at least 60. IsAirborne keeps it out of experience, death splits and merges. It
        /// keeps the original's spell only when that sprite exists in the cache.
        /// </summary>
        public Enemy QueueIceClone(Enemy original)
        {
            if (original == null) { return null; }

            var clone = new Enemy(original.Position, texture, 190, 190, 8, 64, 64);
            clone.Lane = -1;
            clone.IsAirborne = true;
            clone.SetBaseStats(Math.Max(1, original.MaxHealth / 2), Math.Max(60, original.BaseSpeed), Math.Max(1, original.BaseDamage / 2), 0);
            if (original.GetSpellId() >= 0 && SpriteCache.HasSprite(original.GetSpellId()))
            {
                clone.EquipSpell(original.GetSpellId());
            }
            clone.SetElements(ElementType.Ice, ElementType.None);

            QueueEnemy(clone);

            return clone;
        }

        /// <summary>
        /// Sprite 10 is used when none is given, and it is equipped only if the cache has it.
        /// </summary>
        public Enemy QueueMinion(Vector2 position, long health, int speed, long damage, int sprite = -1, int size = 190)
        {
            var minion = new Enemy(position, texture, size, size, 8, 64, 64);
            minion.Lane = -1;
            minion.IsAirborne = true;
            minion.SetBaseStats(health, speed, damage, 0);
            if (sprite < 0) { sprite = 10; }

            if (SpriteCache.HasSprite(sprite))
            {
                minion.EquipSpell(sprite);
            }

            QueueEnemy(minion);

            return minion;
        }

        /// <summary>
        /// Added at once rather than queued, as a frozen target with 1000 health and no speed or
        /// damage. RemoveDummies finds it by IsFrozen2.
        /// </summary>
        public Enemy AddDummy(Vector2 position)
        {
            var dummy = new Enemy(position, texture, 120, 120, 8, 64, 64);
            dummy.Lane = -1;
            dummy.IsAirborne = true;
            dummy.SetBaseStats(1000, 0, 0, 0);
            dummy.IsFrozen2 = true;

            while (enemies.ContainsKey(nextId))
                nextId++;

            dummy.set_Id(nextId);
            enemies.Add(nextId++, dummy);

            return dummy;
        }

        /// <summary>
        /// Added at once as a rooted target with at least 1 health. RemoveDecoys finds it by
        /// IsRooted.
        /// </summary>
        public Enemy AddDecoy(Vector2 position, long health)
        {
            var decoy = new Enemy(position, texture, 400, 400, 8, 64, 64);
            decoy.Lane = -1;
            decoy.IsAirborne = true;
            decoy.SetBaseStats(Math.Max(1, health), 0, 0, 0);
            decoy.IsRooted = true;

            while (enemies.ContainsKey(nextId))
                nextId++;

            decoy.set_Id(nextId);
            enemies.Add(nextId++, decoy);

            return decoy;
        }

        /// <summary>
        /// Removes rooted enemies from both the queue and the dictionary. Keys are collected first
        /// and removed in a second loop, and the list is created only when needed. No death effects
        /// run.
        /// </summary>
        public void RemoveDecoys()
        {
            pendingEnemies.RemoveAll(enemy => enemy != null && enemy.IsRooted);

            List<int> toRemove = null;
            foreach (var entry in enemies)
            {
                if (entry.Value != null && entry.Value.IsRooted)
                    (toRemove ?? (toRemove = new List<int>())).Add(entry.Key);
            }

            if (toRemove != null)
            {
                foreach (var id in toRemove)
                {
                    enemies.Remove(id);
                }
            }
        }

        /// <summary>
        /// Same as RemoveDecoys, matching IsFrozen2 instead.
        /// </summary>
        public void RemoveDummies()
        {
            pendingEnemies.RemoveAll(enemy => enemy != null && enemy.IsFrozen2);

            List<int> toRemove = null;
            foreach (var entry in enemies)
            {
                if (entry.Value != null && entry.Value.IsFrozen2)
                    (toRemove ?? (toRemove = new List<int>())).Add(entry.Key);
            }

            if (toRemove != null)
            {
                foreach (var id in toRemove)
                {
                    enemies.Remove(id);
                }
            }
        }

        /// <summary>
        /// Queues a visible poison cloud with owner -1 and no speed. IsAirborne is not set here.
        /// </summary>
        public Enemy QueuePoisonCloud(Vector2 position, long health, long damage, int size = 300)
        {
            var cloud = new Enemy(position, texture, size, size, 8, 64, 64);
            cloud.Lane = -1;
            cloud.IsVisible = true;
            cloud.SetBaseStats(health, 0, damage, 0);
            cloud.SetElements(ElementType.Poison, ElementType.None);

            QueueEnemy(cloud);

            return cloud;
        }


        /// <summary>
        /// Only single player or the host splits dead enemies with a negative owner into 2 or 3
        /// weaker minions. Minions do not split again, because they have IsAirborne set.
        /// </summary>
        private void SpawnDeathMinions(Enemy dead)
        {
            // Further gates: the session must have the ultimate boost, and bosses are excluded.
            if (dead is null) { return; }

            if (!GameSession.GetInstance().HasUltimateBoost()) { return; }

            if (dead.IsAirborne) { return; }
            if (dead.GetIsBoss()) { return; }
            if (dead.Lane >= 0) { return; }

            bool singlePlayer = GameSession.GetInstance().ActiveDialog == null;
            bool multiplayerHost = !singlePlayer
                                   && GameSession.GetInstance().ActiveDialog.IsHost;

            if (!singlePlayer && !multiplayerHost) { return; }

            int count = 2 + random.Next(0, 2);
            // Minions scale from the dead enemy: Level 100 gives size 60, MaxHealth 1000 gives 80
            // health, and BaseDamage 10 gives 2 damage. Speed is copied unchanged.
            int size = Math.Max(40, (int)(dead.Level * 0.6f));
            long health = Math.Max(1, (long)(dead.MaxHealth * 0.08f));
            int speed = dead.BaseSpeed;
            long damage = Math.Max(1, (long)(dead.BaseDamage * 0.25f));

            for (int i = 0; i < count; i++)
            {
                // In single player the cap also counts queued enemies, so minions queued earlier
                // in the frame count toward 200.
                if (singlePlayer && enemies.Count + pendingEnemies.Count >= 200) { break; }

                var offset = new Vector2(random.Next(-40, 41), random.Next(-40, 41));
                var position = dead.Position + offset;
                var minion = new Enemy(position, texture, size, size, 8, 64, 64);
                minion.Lane = dead.Lane;
                minion.IsAirborne = true;
                minion.SetBaseStats(health, speed, damage, 0);

                // In single player the minions are queued. The host adds them at once with owner
                // -1, so their ids start with the digit 1, and announces each one.
                if (singlePlayer)
                    QueueEnemy(minion);
                else
                {
                    int owner = -1;
                    int id = int.Parse(Math.Abs(owner).ToString() + nextId++.ToString());
                    AddEnemyWithId(minion, id);

                    int slot = EntryTable.ResolveSlot(GameSession.GetInstance().stage);
                    GameSession.GetInstance().ActiveDialog.SendEntityFull(slot, position, health, speed, damage, 0, 0, owner, id, true, 0f, false, 0L, false, 0, 0, true, 0, 0, -1);
                }
            }
        }

        /// <summary>
        /// Host-only split for dead enemies with an owner of 0 or more whose owner has upgrade 11.
        /// It makes two minions, sized and scaled as in SpawnDeathMinions, that keep the dead
        /// enemy's owner. Ids join the owner's digits with nextId, so owner 2 and nextId 57 give
        /// 257.
        /// </summary>
        private void SpawnSplitMinions(Enemy dead)
        {
            if (dead is null || dead.IsAirborne || dead.GetIsBoss()) { return; }
            if (dead.Lane < 0) { return; }

            var session = GameSession.GetInstance();
            if (!session.CanSpawnEnemies()) { return; }
            if (!session.HasUpgrade(dead.Lane, 11)) { return; }
            if (session.ActiveDialog is null || !session.ActiveDialog.IsHost) { return; }

            int size = Math.Max(40, (int)(dead.Level * 0.6f));
            long health = Math.Max(1, (long)(dead.MaxHealth * 0.08f));
            int speed = dead.BaseSpeed;
            long damage = Math.Max(1, (long)(dead.BaseDamage * 0.25f));

            for (int i = 0; i < 2; i++)
            {
                var position = dead.Position + new Vector2(random.Next(-40, 41), random.Next(-40, 41));
                var minion = new Enemy(position, texture, size, size, 8, 64, 64);
                minion.Lane = dead.Lane;
                minion.IsAirborne = true;
                minion.SetBaseStats(health, speed, damage, 0);

                int id = int.Parse(dead.Lane.ToString() + nextId++.ToString());
                AddEnemyWithId(minion, id);

                int slot = EntryTable.ResolveSlot(GameSession.GetInstance().stage);
                session.ActiveDialog.SendEntityFull(slot, position, health, speed, damage, 0, 0, dead.Lane, id, true, 0f, false, 0L, false, 0, 0, true, 0, 0, -1);
            }
        }

        /// <summary>
        /// Lets outside code consume one id.
        /// </summary>
        public void AdvanceId()
        {
            nextId++;
        }

        /// <summary>
        /// Runs every 0.25 seconds, and only in single player or on the host. An enemy flagged with
        /// HitWall merges into the nearest enemy of the same owner within 80 units that has fewer than
        /// three merges.
        /// </summary>
        private void MergeEnemies(GameTime gameTime)
        {
            // Clients return before the timer advances.
            bool singlePlayer = GameSession.GetInstance().ActiveDialog == null;
            bool host = !singlePlayer && GameSession.GetInstance().ActiveDialog.IsHost;
            if (!singlePlayer && !host) { return; }

            mergeTimer += gameTime.ElapsedGameTime.TotalSeconds;
            if (mergeTimer < MergeInterval) { return; }
            mergeTimer = 0;

            var candidates = mergeCandidates;
            candidates.Clear();
            // Candidates are live enemies that are neither bosses nor airborne. The pass stops
            // early if no candidate has HitWall set.
            bool anyPending = false;

            foreach (var entry in enemies)
            {
                var enemy = entry.Value;
                if (enemy == null || !enemy.IsAlive() || enemy.GetIsBoss() || enemy.IsAirborne) { continue; }

                candidates.Add(entry);
                anyPending |= enemy.HitWall;
            }

            if (!anyPending) { return; }

            var merged = mergedIds;
            merged.Clear();
            float maxDistanceSquared = MergeRadius * MergeRadius;

            for (int i = 0; i < candidates.Count; i++)
            {
                int id = candidates[i].Key;
                Enemy enemy = candidates[i].Value;

                if (!enemy.HitWall) { continue; }
                // The flag is cleared even when no target is found, so a failed attempt is not
                // retried until something sets the flag again.
                enemy.HitWall = false;
                // An enemy already absorbed this pass is skipped both as a source and as a target.
                if (merged.Contains(id)) { continue; }

                Enemy target = null;
                int targetId = -1;
                float bestDistance = float.MaxValue;

                for (int k = 0; k < candidates.Count; k++)
                {
                    if (k == i) { continue; }

                    var other = candidates[k];
                    var otherEnemy = other.Value;
                    if (merged.Contains(other.Key)) { continue; }
                    if (otherEnemy.Lane != enemy.Lane) { continue; }
                    // Only a strictly smaller squared distance replaces the best, so ties keep the
                    // earlier candidate.
                    if (otherEnemy.GetTier() >= 3) { continue; }

                    float distance = Vector2.DistanceSquared(enemy.Position, otherEnemy.Position);
                    if (distance > maxDistanceSquared || distance >= bestDistance) { continue; }

                    bestDistance = distance;
                    target = otherEnemy;
                    targetId = other.Key;
                }

                if (target is null) { continue; }

                // The target absorbs the source, which stays in the dictionary until the loop
                // ends. Selection moves to the target, and the host sends the new tier, special
                // type and elements.
                target.MergeFrom(enemy);
                merged.Add(id);
                PlayMergeEffect(target.Position);
                GameSession.GetInstance().ReplaceSelectedEnemy(enemy, target);

                if (host)
                {
                    GameSession.GetInstance().ActiveDialog.SendObjectStatus(targetId, id, target.GetTier(), (int)target.GetSpecialType(), (int)target.GetPrimaryElement(), (int)target.GetSecondaryElement());
                }
            }

            // Absorbed enemies leave without death effects or kill tracking.
            foreach (var id in merged)
            {
                enemies.Remove(id);
            }
        }

        /// <summary>
        /// Removes without particles, unlike DespawnEnemy.
        /// </summary>
        public void RemoveEnemy(int id)
        {
            enemies.Remove(id);
        }

        /// <summary>
        /// Plays an implosion and rising glow in the element's colour, or in light blue when the
        /// element is None. Nothing plays when the session has no particle system.
        /// </summary>
        public void PlayImplosion(Vector2 position, ElementType elementType)
        {
            var particles = GameSession.GetInstance().GetParticleSystem();
            if (particles is null) { return; }

            Color color = (elementType != ElementType.None) ? ElementSpread.ElementColor(elementType) : new Color(150, 220, 255);
            particles.SpawnImplosion(position, 100f, 16, color);
            particles.SpawnGlowingUpwardParticles(position, 8, color, 1.1f);
        }

        /// <summary>
        /// Plays a pillar and glow when particles exist, then shows floating text, built from table
        /// strings and the position truncated to integers, 70 units above that position.
        /// </summary>
        public void PlayMergeEffect(Vector2 position)
        {
            var particles = GameSession.GetInstance().GetParticleSystem();
            if (particles is not null)
            {
                particles.SpawnDivinePillar(position, 44, Color.White, new Color(255, 226, 120), 520f, 42f);
                particles.SpawnGlowingUpwardParticles(position, 14, new Color(255, 240, 175), 1.5f);
            }

            FloatingTextManager.Show($"{StringTable.aEC()}{(int)position.X}{StringTable.bZ()}{(int)position.Y}", StringTable.aEc(), position + new Vector2(0, -70), Color.Gold, false, false, null, false, false, 1f, false, 0f);
        }

        /// <summary>
        /// An id already in use is ignored, and the existing enemy is kept.
        /// </summary>
        public void AddEnemyWithId(Enemy enemy, int id)
        {
            if (enemies.ContainsKey(id)) { return; }

            enemies.Add(id, enemy);
        }

        /// <summary>
        /// Lighter update without spawning, explosions, experience, merging or network messages.
        /// Each enemy also glides by the frame time, and queued enemies get plain ids without a
        /// broadcast.
        /// </summary>
        public void UpdateEnemiesOnly(GameTime gameTime, Vector2 focus)
        {
            var session = GameSession.GetInstance();
            if (session.Grid?.jxp == null) { return; }

            var dead = deadIds;
            dead.Clear();

            var slots = CollectBuildingSlots();
            RebuildGrid();

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            foreach (var entry in enemies)
            {
                entry.Value.Update(gameTime, slots, session.Grid);
                entry.Value.Glide(elapsed);
                UpdateGridCell(entry.Value);
                if (entry.Value.get_Health() <= 0)
                {
                    dead.Add(entry.Key);
                }
            }

            foreach (var id in dead)
            {
                if (enemies.TryGetValue(id, out var deadEnemy))
                {
                    SpawnDeathMinions(deadEnemy);
                    SpawnSplitMinions(deadEnemy);
                    ParticleSystem2.Spawn(deadEnemy);
                    enemies.Remove(id);
                    GameSession.GetInstance().TrackKill(deadEnemy);
                }
            }

            for (int i = seekingOrbs.Count - 1; i >= 0; i--)
            {
                seekingOrbs[i].Update(gameTime);
                if (seekingOrbs[i].Expired) { seekingOrbs.RemoveAt(i); }
            }
            for (int i = bolts.Count - 1; i >= 0; i--)
            {
                bolts[i].Update(gameTime);
                if (bolts[i].Done) { bolts.RemoveAt(i); }
            }

            ParticleSystem2.Update(gameTime);

            foreach (var queued in pendingEnemies)
            {
                while (enemies.ContainsKey(nextId))
                    nextId++;
                enemies.Add(nextId++, queued);
            }

            pendingEnemies.Clear();
        }

        /// <summary>
        /// Stops the enemies on the slot's tile, taking the slot position as the tile's top-left
        /// corner. An enemy whose bounds overlap that tile, or whose current waypoint is that tile,
        /// loses its path and target following and is disabled.
        /// </summary>
        public void ClearTargetsAt(Creature slot)
        {
            Rectangle tileBounds = new Rectangle((int)slot.Position.X, (int)slot.Position.Y, GameSession.GetInstance().Grid.GetTileSize(), GameSession.GetInstance().Grid.GetTileSize());
            foreach (var enemy in enemies.Values)
            {
                bool overlaps = enemy.GetBounds().Intersects(tileBounds);
                bool sameTile = enemy.CurrentWaypoint() == (new Point((int)(slot.Position.X / GameSession.GetInstance().Grid.GetTileSize()), (int)(slot.Position.Y / GameSession.GetInstance().Grid.GetTileSize())));

                if (overlaps || sameTile)
                {
                    enemy.followingTarget = false;
                    enemy.ClearPath();
                    enemy.Disable();
                }
            }
        }

        /// <summary>
        /// Damages every building within the dead enemy's radius, measured from the building's tile
        /// centre. Under HasBoard(), only buildings whose Kind matches the fixed string are hit.
        /// </summary>
        private void Explode(Enemy enemy)
        {
            var pos = enemy.Position;
            // The radius comes from GetShieldLimit and the damage from the cooldown ticks. Every
            // building in range takes the full amount with no falloff by distance, and buildings
            // without health or that are disabled are skipped.
            float radius = enemy.GetShieldLimit();
            long blastDamage = enemy.GetCooldownTicks();

            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(pos, 30, Color.OrangeRed, 1f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(pos, 20, Color.Yellow, 1f);

            foreach (var building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (!building.HasHealth() || building.IsDisabled) continue;
                if (GameSession.GetInstance().HasBoard() && building.Kind != StringTable.fH()) { continue; }

                Vector2 center = building.Position + new Vector2(GameSession.GetInstance().Grid.GetTileSize() / 2f, GameSession.GetInstance().Grid.GetTileSize() / 2f);
                if (Vector2.Distance(pos, center) <= radius)
                {
                    long hit = blastDamage;
                    building.TakeDamage(hit, null);
                    FloatingTextManager.Show($"{StringTable.aED()}{building.CurrentIndex}", $"{StringTable.bZ()}{hit}", building.Position + new Vector2(GameSession.GetInstance().Grid.GetTileSize() / 2f, 0), Color.OrangeRed, false, false, null, false, false, 1f, false, 0f);
                }
            }
        }

        /// <summary>
        /// Colour for each key. A and any unlisted key give LightGray.
        /// </summary>
        internal Color KeyColor(LoreKey key)
        {
            switch (key)
            {
                case LoreKey.a:
                    return Color.Red;
                case LoreKey.B:
                    return Color.LightBlue;
                case LoreKey.b:
                    return Color.GreenYellow;
                case LoreKey.C:
                    return Color.Yellow;
                case LoreKey.c:
                    return Color.Lime;
                case LoreKey.D:
                    return Color.Violet;
                case LoreKey.d:
                    return Color.MediumPurple;
                case LoreKey.E:
                    return Color.Cyan;
                case LoreKey.A:
                default:
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// A and unlisted keys return one fixed table string. The other keys fill two parts from
        /// the table into a composed label.
        /// </summary>
        internal string KeyLabel(LoreKey key)
        {
            string first = StringTable.t();
            string second = StringTable.t();

            switch (key)
            {
                case LoreKey.a:
                    first = StringTable.bg();
                    second = StringTable.bI();
                    break;
                case LoreKey.B:
                    first = StringTable.bf();
                    second = StringTable.bg();
                    break;
                case LoreKey.b:
                    first = StringTable.bI();
                    second = StringTable.eU();
                    break;
                case LoreKey.C:
                    first = StringTable.eU();
                    second = StringTable.bf();
                    break;
                case LoreKey.c:
                    first = StringTable.bQ();
                    second = StringTable.eu();
                    break;
                case LoreKey.D:
                    first = StringTable.eu();
                    second = StringTable.bg();
                    break;
                case LoreKey.d:
                    first = StringTable.eV();
                    second = StringTable.ev();
                    break;
                case LoreKey.E:
                    first = StringTable.ev();
                    second = StringTable.eV();
                    break;
                case LoreKey.A:
                default:
                    return StringTable.Fn();
            }

            return $"{StringTable.aEd()}{second}{StringTable.aEE()}{first}{StringTable.BL()}";
        }

        /// <summary>
        /// Centre of a random area using float division, so a width of 65 gives a half-width of
        /// 32.5. Returns Vector2.Zero when there are no areas.
        /// </summary>
        public Vector2 RandomSpawnPoint()
        {
            if (spawnAreas == null || spawnAreas.Count == 0)
                return Vector2.Zero;

            int index = random.Next(spawnAreas.Count);
            var area = new List<Rectangle>(spawnAreas.Values)[index];

            return new Vector2(area.X + area.Width / 2f, area.Y + area.Height / 2f);
        }

        /// <summary>
        /// False when there are no areas or the cell is not present.
        /// </summary>
        public bool RemoveSpawnArea(Point cell)
        {
            if (spawnAreas == null)
                return false;

            return spawnAreas.Remove(cell);
        }

        public int SpawnAreaCount
        {
            get { return spawnAreas?.Count ?? 0; }
        }

        /// <summary>
        /// The index is clamped into range, so with 3 areas, 7 gives the last area and -1 the
        /// first.
        /// </summary>
        public Vector2 SpawnPointAt(int index)
        {
            if (spawnAreas == null || spawnAreas.Count == 0)
                return Vector2.Zero;

            List<Rectangle> areas = new List<Rectangle>(spawnAreas.Values);
            int clamped = Math.Clamp(index, 0, areas.Count - 1);
            Rectangle area = areas[clamped];

            return new Vector2(area.X + area.Width / 2f, area.Y + area.Height / 2f);
        }

        /// <summary>
        /// Plays death particles only if the id exists. Removing a missing id does nothing.
        /// </summary>
        public void DespawnEnemy(int id)
        {
            if (enemies.TryGetValue(id, out Enemy enemy))
            {
                ParticleSystem2.Spawn(enemy);
            }

            enemies.Remove(id);
        }

        /// <summary>
        /// Clears enemies, the queue, particles, orbs, bolts and the hit tester. nextId, timers,
        /// base stats, spawn modifiers and wave state are kept.
        /// </summary>
        public void Reset()
        {
            enemies.Clear();
            pendingEnemies.Clear();

            ParticleSystem2.Clear();
            seekingOrbs.Clear();
            bolts.Clear();

            GameSession.GetInstance()?.HitTester?.Clear();
        }
    }
}
