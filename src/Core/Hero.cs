/*
 * Runs one computer-controlled hero unit. Each frame it picks a nearest target within a seek
 * radius (an enemy, the session player, or a building) to attack; with no target it follows, in
 * order, an anchor point, a chase path, a path home, or a random wander around its spawn. Stats
 * are rebuilt by RecalculateStats from class base values, level, collected Loot, the static
 * Difficulty and the internal Bonus fields. Attacks take two steps: StartAttack plays a swing and
 * stores the target, and Update later calls ResolveAttack once pendingHitDelay falls below zero.
 * Paths come from a breadth-first search over tiles; death plays a random clip then fades, and
 * OnWaveStarted revives the hero.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// The constructor already reads GameSession.GetInstance() for its random source, so a session
    /// must exist before any hero is built; later updates and skills use the same instance for
    /// enemies, buildings, the player and message lists.
    /// </summary>
    public class Hero
    {
        /// <summary>
        /// Search radius for FindTarget; enemies and buildings must be strictly closer than this to
        /// be picked.
        /// </summary>
        private const float SeekRadius = 600f;
        /// <summary>
        /// Largest distance from SpawnPosition at which a random wander target is placed; it stays
        /// below the 2200 leash distance that Update uses to send the hero home.
        /// </summary>
        private const float WanderRadius = 2000f;
        /// <summary>
        /// Melee and ranged reach are assigned to Range once, in the constructor, by class.
        /// </summary>
        private const float MeleeRange = 130f;
        private const float RangedRange = 600f;
        /// <summary>
        /// Upper bound on the delay between starting a swing and applying its damage.
        /// </summary>
        private const float HitDelayCap = 0.35f;
        /// <summary>
        /// Seconds of fade that run after the last death frame has been shown; UpdateDeath and Draw
        /// both divide by it.
        /// </summary>
        private const float DeathFadeDuration = 1.6f;
        private const float DrawScale = 497f;

        /// <summary>
        /// Shared by every hero; it scales MaxHp and Attack, but only in the next RecalculateStats
        /// call for each hero, so already computed stats keep the old factor until then.
        /// </summary>
        public static float Difficulty = 1f;

        public Vector2 Position;
        /// <summary>
        /// Changed by TakeDamage and the healing skills, and clamped down to MaxHp whenever stats
        /// are recalculated.
        /// </summary>
        public long Hp;

        /// <summary>
        /// All items here are summed on every RecalculateStats; adding to the list without
        /// recalculating leaves the stats stale, as GrantGodlyItem avoids by recalculating right
        /// after Add.
        /// </summary>
        public readonly List<Items.ItemDefinition> Loot = new List<Items.ItemDefinition>();

        /// <summary>
        /// When true, OnWaveStarted skips the automatic level gain, so levels then come only from
        /// LevelUpTo.
        /// </summary>
        internal bool AutoLevel;
        /// <summary>
        /// These three bonuses are added after all multipliers, so Difficulty and the item
        /// percentages don't scale them; they take effect on the next RecalculateStats.
        /// </summary>
        internal long BonusMaxHp;
        internal long BonusAttack;
        internal long BonusDefense;

        private readonly AnimatedSprite sprite;
        private readonly Random random;

        /// <summary>
        /// Null means a new wander point is chosen on the next wander step.
        /// </summary>
        private Vector2? wanderTarget;
        /// <summary>
        /// Set by TakeDamage (the hit position, 6 s) and Knockback (the given point, 8 s); while
        /// anchorTimer is positive, targets are searched from anchorPoint and the hero walks back
        /// to within 120 units of it.
        /// </summary>
        private Vector2 anchorPoint;
        private float anchorTimer;
        private float wanderTimer;
        /// <summary>
        /// Counts down without a floor; a new attack may start once it is at or below zero.
        /// </summary>
        private float attackTimer;
        /// <summary>
        /// -1 means no swing is waiting to land; a value of zero or more counts down to
        /// ResolveAttack.
        /// </summary>
        private float pendingHitDelay = -1f;
        private float primarySkillCooldown;
        private float secondarySkillCooldown;
        /// <summary>
        /// Cycles 0 to 4 so each hero's floating damage numbers use five rotating keys.
        /// </summary>
        private int damageTextSlot;
        private int baseAttack;
        /// <summary>
        /// Added to the 1.2 s base attack cooldown; negative values make attacks faster.
        /// </summary>
        private float cooldownModifier;
        private int baseDefense;
        /// <summary>
        /// Starting hit-point base before class changes in the constructor and per-level gains.
        /// </summary>
        private int baseMaxHp = 300;

        /// <summary>
        /// Chase state: the tile path, the next tile to reach, the final point, and seconds until
        /// the path is searched again.
        /// </summary>
        private List<Point> chasePath;
        private int chasePathIndex;
        private Vector2 chaseGoal;
        private float chaseRepathTimer;

        /// <summary>
        /// Return-home state, used the same way as the chase fields but aimed at SpawnPosition.
        /// </summary>
        private bool returningHome;
        private List<Point> returnPath;
        private int returnPathIndex;
        private float returnRepathTimer;

        /// <summary>
        /// Death animation state: the chosen clip, its current frame, time toward the next frame,
        /// fade time, and whether the whole sequence has ended.
        /// </summary>
        private string deathClip;
        private int deathFrame;
        private float deathFrameTimer;
        private float deathFadeTimer;
        private bool deathFinished;

        /// <summary>
        /// Target stored by StartAttack and used, then cleared, by ResolveAttack when the hit
        /// lands.
        /// </summary>
        private Enemy pendingEnemy;
        private Building pendingBuilding;
        private bool pendingBoss;

        public HeroClass Class { get; }
        public int Id { get; }
        public Vector2 SpawnPosition { get; }
        public int Level { get; private set; } = 1;
        /// <summary>
        /// The 300 here is replaced in the constructor by RecalculateStats.
        /// </summary>
        public long MaxHp { get; private set; } = 300L;
        public long Defense { get; private set; }
        public long Attack { get; private set; }
        public float AttackCooldown { get; private set; } = 1.2f;
        public float Range { get; }
        public float MoveSpeed { get; private set; } = 490f;
        public bool IsDead { get; private set; }
        /// <summary>
        /// Only Archer and Holy count as ranged; ResolveAttack draws a beam for them.
        /// </summary>
        public bool IsMelee => Class != HeroClass.Archer && Class != HeroClass.Holy;
        public bool IsMoving { get; private set; }
        public int Frame => sprite.Direction;
        public bool IsBusy => sprite.IsPlaying;
        internal float ClipDuration => sprite.Progress;
        internal Vector2 VisualOffset => sprite.Position;
        public bool IsChasing { get; private set; }

        /// <summary>
        /// The class switch sets base attack, range and hit-point and cooldown tweaks; the default
        /// case covers Archer and any class without its own case. Example for Warrior at level 1
        /// with no loot and Difficulty 1: baseMaxHp 340, attack 22, cooldown 1.2 - 0.2 = 1.0 s.
        /// </summary>
        public Hero(HeroClass heroClass, int id, Vector2 spawnPosition)
        {
            Class = heroClass;
            Id = id;
            SpawnPosition = spawnPosition;
            Position = spawnPosition;
            random = GameSession.GetInstance().random;
            sprite = new AnimatedSprite(Caster.GetPortraitId(heroClass));

            switch (heroClass)
            {
                case HeroClass.Tank:
                    baseAttack = 15;
                    Range = MeleeRange;
                    break;
                case HeroClass.Holy:
                    baseAttack = 20;
                    Range = RangedRange;
                    break;
                case HeroClass.Shadow:
                    baseAttack = 24;
                    baseMaxHp -= 40;
                    cooldownModifier = -0.3f;
                    Range = MeleeRange;
                    break;
                case HeroClass.Warrior:
                    baseAttack = 22;
                    baseMaxHp += 40;
                    cooldownModifier = -0.2f;
                    Range = MeleeRange;
                    break;
                default:
                    baseAttack = 25;
                    Range = RangedRange;
                    break;
            }

            // MaxHp is derived here, so it must be computed before Hp is filled from it.
            RecalculateStats();
            Hp = MaxHp;
        }

        /// <summary>
        /// The display name is built by concatenating a StringTable string with the class name key.
        /// </summary>
        public string DisplayName => StringTable.cw() + Caster.GetHeroNameKey(Class);

        /// <summary>
        /// Revives a dead hero at its spawn with death, wander, anchor and return state reset. It
        /// then gains a level unless AutoLevel is set, grants a godly item on waves 10, 20, 30 and
        /// so on, and refills Hp last so the heal uses the new MaxHp.
        /// </summary>
        public void OnWaveStarted(int wave)
        {
            if (IsDead)
            {
                IsDead = false;
                deathFinished = false;
                deathFadeTimer = 0f;
                deathFrame = 0;
                Position = SpawnPosition;
                wanderTarget = null;
                anchorTimer = 0f;
                returningHome = false;
            }
            if (!AutoLevel)
            {
                GainLevel();
            }
            if (wave > 1 && wave % 10 == 0) GrantGodlyItem(wave);
            Hp = MaxHp;
        }

        /// <summary>
        /// Calls GainLevel until Level reaches the requested value; a level at or below the current
        /// one changes nothing but still recalculates and fully heals.
        /// </summary>
        internal void LevelUpTo(int level)
        {
            while (Level < Math.Min(int.MaxValue, level))
            {
                GainLevel();
            }
            RecalculateStats();
            Hp = MaxHp;
        }

        /// <summary>
        /// Each call adds one level and class-specific base gains, then recalculates. The default
        /// case covers Tank and any class without its own case: +1200 base HP, +8 attack and 0.02 s
        /// off the cooldown. RecalculateStats adds a further 500 HP per level on top of these.
        /// </summary>
        private void GainLevel()
        {
            Level = Math.Min(int.MaxValue, Level + 1);
            switch (Class)
            {
                case HeroClass.Archer:
                    cooldownModifier -= 0.025f;
                    baseAttack += 12;
                    break;
                case HeroClass.Holy:
                    baseDefense += 12;
                    baseAttack += 12;
                    break;
                case HeroClass.Shadow:
                    baseAttack += 14;
                    cooldownModifier -= 0.03f;
                    break;
                case HeroClass.Warrior:
                    baseMaxHp += 800;
                    baseAttack += 11;
                    cooldownModifier -= 0.02f;
                    break;
                default:
                    baseMaxHp += 1200;
                    baseAttack += 8;
                    cooldownModifier -= 0.02f;
                    break;
            }
            RecalculateStats();
        }

        private void GrantGodlyItem(int wave)
        {
            // The `as` cast yields null when the factory returns something else, and then no item,
            // stat change or message happens.
            Items.ItemDefinition item = ItemFactory.CreateItemOfRarity(wave, rarity.GODLY, false) as Items.ItemDefinition;
            if (item != null)
            {
                Loot.Add(item);
                RecalculateStats();
                // Every message added here and elsewhere in this class is paired with a 0 entry in
                // MessageTimes, keeping the two lists the same length.
                GameSession.GetInstance().Messages.Add(StringTable.cX() + DisplayName + StringTable.cx() + item.Name + StringTable.bS());
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Example for Warrior at level 3, no loot, Difficulty 1: baseMaxHp 340 + 2×800 = 1940,
        /// plus levelHp 1000, gives MaxHp 2940; baseAttack 22 + 2×11 = 44, times 1.06² = 1.1236,
        /// gives 49.44, stored as Attack 49; cooldown 1.2 - 0.24 = 0.96 s.
        /// </summary>
        private void RecalculateStats()
        {
            long attackBonus = 0, maxHpBonus = 0, defenseBonus = 0;
            float cooldownBonus = 0f, attackPercent = 0f, maxHpPercent = 0f;
            // Item fields feed stats exactly as summed here: Weight adds flat attack, Durability
            // flat HP, MaxStack defense, MinDamage cooldown reduction, MaxDamage an attack
            // fraction and Range an HP fraction (0.1 means +10%).
            foreach (Items.ItemDefinition item in Loot)
            {
                attackBonus += (long)item.Weight;
                maxHpBonus += item.Durability;
                defenseBonus += item.MaxStack;
                cooldownBonus += item.MinDamage;
                attackPercent += item.MaxDamage;
                maxHpPercent += item.Range;
            }

            int levelHp = (Level - 1) * 500;
            // Attack grows 6% per level above 1, compounding; HP instead grows by a flat 500 per
            // level.
            float levelMultiplier = MathF.Pow(1.06f, Level - 1);

            // Both values are floored at 1 before the flat bonuses are added; defense is not
            // scaled by Difficulty.
            MaxHp = Math.Max(1L, (long)((baseMaxHp + levelHp + maxHpBonus) * (1f + maxHpPercent) * Difficulty));
            Attack = Math.Max(1L, (long)((baseAttack + attackBonus) * levelMultiplier * (1f + attackPercent) * Difficulty));
            Defense = baseDefense + defenseBonus;
            // The cooldown never drops below 0.2 s, however many reductions stack.
            AttackCooldown = Math.Max(0.2f, 1.2f + cooldownModifier - cooldownBonus);
            MaxHp += BonusMaxHp;
            Attack += BonusAttack;
            Defense += BonusDefense;

            // Lowers Hp when MaxHp shrinks, but never raises it; callers that want a full heal set
            // Hp themselves.
            if (Hp > MaxHp) Hp = MaxHp;
        }

        /// <summary>
        /// Defense is subtracted flatly and at least 1 damage always lands; for example 50 damage
        /// against 60 defense deals 1. Any hit also anchors the hero to where it stands for 6 s. At
        /// zero HP it picks a random clip from the sprite sheet's animations as the death clip,
        /// posts a message and gives the session player 10 XP.
        /// </summary>
        public void TakeDamage(long damage)
        {
            if (IsDead) return;
            long dealt = Math.Max(1L, damage - Defense);
            Hp -= dealt;
            // The floating text key joins Id and the rotating slot, so successive hits on one hero
            // cycle through five keys.
            damageTextSlot = (damageTextSlot + 1) % 5;
            string key = StringTable.cY() + Id + StringTable.cy() + damageTextSlot;
            FloatingTextManager.Show(key, StringTable.bZ() + dealt, Position + new Vector2(0f, -90f), new Color(255, 200, 80),
                false, false, null, false, false, 1f, false, 0f);
            anchorTimer = 6f;
            anchorPoint = Position;
            if (Hp <= 0)
            {
                Hp = 0;
                IsDead = true;
                IsChasing = false;
                string[] clips = sprite.Sheet.AnimationNames;
                deathClip = clips[random.Next(clips.Length)];
                deathFrame = 0;
                deathFrameTimer = 0f;
                deathFadeTimer = 0f;
                deathFinished = false;
                GameSession.GetInstance().Messages.Add(StringTable.cX() + DisplayName + StringTable.cZ());
                GameSession.GetInstance().MessageTimes.Add(0f);
                GameSession.GetInstance().player?.GainXp(10);
            }
        }

        /// <summary>
        /// Doesn't move the hero itself; it anchors it to the given point for 8 s and cancels any
        /// chase, and Update then walks it there.
        /// </summary>
        public void Knockback(Vector2 target)
        {
            if (IsDead) return;
            anchorTimer = 8f;
            anchorPoint = target;
            IsChasing = false;
        }

        /// <summary>
        /// True when the hero is alive, not chasing and not held by an anchor.
        /// </summary>
        public bool IsReady => !IsDead && !IsChasing && anchorTimer <= 0f;

        /// <summary>
        /// A null path, because the map is null or the spawn is unreachable, makes Update walk
        /// straight toward SpawnPosition; the path is searched again every 5 s.
        /// </summary>
        private void ReturnHome(TileMap map)
        {
            returningHome = true;
            returnPath = map != null ? FindPath(Position, SpawnPosition, map) : null;
            returnPathIndex = 0;
            returnRepathTimer = 5f;
            wanderTarget = null;
        }

        /// <summary>
        /// A chase only starts when the search returns at least one step; a goal in the hero's own
        /// tile gives an empty path, so no chase and no message.
        /// </summary>
        public void ChaseTarget(Vector2 goal, TileMap map)
        {
            if (IsDead || map == null) return;
            chaseGoal = goal;
            chasePath = FindPath(Position, goal, map);
            chasePathIndex = 0;
            chaseRepathTimer = 4f;
            IsChasing = chasePath != null && chasePath.Count > 0;
            if (IsChasing)
            {
                GameSession.GetInstance().Messages.Add(StringTable.cX() + DisplayName + StringTable.cz());
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Converts a tile to the world point at its centre; with tile size 300, cell (2,1) gives
        /// (750, 450).
        /// </summary>
        private static Vector2 TileCenter(Point cell, TileMap map)
        {
            return new Vector2(cell.X * map.GetTileSize() + map.GetTileSize() / 2f, cell.Y * map.GetTileSize() + map.GetTileSize() / 2f);
        }

        /// <summary>
        /// Breadth-first search over four-way neighbours, so the result has the fewest tile steps.
        /// It returns the cells from the one after the start up to and including the goal, or null
        /// when the goal can't be reached. The goal cell is accepted even when not walkable, so a
        /// path can end on a building's tile.
        /// </summary>
        private static List<Point> FindPath(Vector2 from, Vector2 to, TileMap map)
        {
            // The grid bounds come from the two dimensions of map.jxp.
            int width = map.jxp.GetLength(0);
            int height = map.jxp.GetLength(1);

            // World positions become cells by dividing by tile size and truncating.
            Point start = new Point((int)(from.X / map.GetTileSize()), (int)(from.Y / map.GetTileSize()));
            Point goal = new Point((int)(to.X / map.GetTileSize()), (int)(to.Y / map.GetTileSize()));

            var structures = GameSession.GetInstance().BuildingsByCell;
            // cameFrom doubles as the visited set; the start maps to itself, which ends the walk
            // back below.
            var cameFrom = new Dictionary<Point, Point> { [start] = start };
            var frontier = new Queue<Point>();
            frontier.Enqueue(start);

            Point[] steps = new Point[]
            {
                new Point(0, -1), new Point(0, 1), new Point(-1, 0), new Point(1, 0)
            };

            bool found = false;

            while (frontier.Count > 0)
            {
                Point current = frontier.Dequeue();
                // Stops as soon as the goal is taken off the queue; breadth-first order means this
                // route is already a shortest one.
                if (current == goal)
                {
                    found = true;
                    break;
                }

                foreach (Point step in steps)
                {
                    Point next = new Point(current.X + step.X, current.Y + step.Y);

                    if (cameFrom.ContainsKey(next)) continue;
                    // Cells already reached are skipped first, and then any non-goal cell that
                    // fails IsWalkable.
                    if (next != goal && !IsWalkable(next)) continue;

                    cameFrom[next] = current;
                    frontier.Enqueue(next);
                }
            }

            if (!found) return null;

            var path = new List<Point>();
            Point cell = goal;

            // Follows parent links back from the goal; the start is not added, so the first
            // element is the first cell to step into.
            while (cell != start)
            {
                path.Add(cell);
                cell = cameFrom[cell];
            }

            // The walk back builds the path goal first, so it is reversed into walking order.
            path.Reverse();
            return path;

            // A cell blocks when it is out of bounds, has a non-zero map.jxp value, or holds a
            // building that still has health; null or destroyed buildings don't block.
            bool IsWalkable(Point point)
            {
                if (point.X < 0 || point.Y < 0 || point.X >= width || point.Y >= height) return false;
                if (map.jxp[point.X, point.Y] != 0) return false;
                return !structures.TryGetValue(point, out Building building) || building == null || !building.HasHealth();
            }
        }

        /// <summary>
        /// Per frame, in this order: tick timers and land any pending hit, look for a target,
        /// choose where to move (target, anchor, chase, return home, wander, in that priority),
        /// apply the leash, then move unless an animation clip is playing.
        /// </summary>
        public void Update(GameTime gameTime, TileMap map)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (IsDead)
            {
                UpdateDeath(elapsed);
                return;
            }

            if (anchorTimer > 0f) anchorTimer -= elapsed;
            attackTimer -= elapsed;
            if (primarySkillCooldown > 0f) primarySkillCooldown -= elapsed;
            if (secondarySkillCooldown > 0f) secondarySkillCooldown -= elapsed;
            if (pendingHitDelay >= 0f)
            {
                pendingHitDelay -= elapsed;
                // The hit lands once, on the frame the delay crosses below zero; the delay then
                // stays negative until the next StartAttack.
                if (pendingHitDelay < 0f) ResolveAttack();
            }

            // While anchored, the search runs from the anchor point, so the hero fights around
            // where it was hit or knocked to rather than where it has since walked.
            Vector2 searchOrigin = anchorTimer > 0f ? anchorPoint : Position;
            Enemy enemy = null;
            bool boss = false;
            Building building = null;
            // While walking home, the hero ignores targets unless GameSession.GetInstance().CanAct() is true.
            if (!returningHome || GameSession.GetInstance().CanAct())
            {
                (enemy, boss, building) = FindTarget(searchOrigin, map);
            }

            Vector2? moveTarget = null;
            if (enemy != null || boss || building != null)
            {
                // A building's Position is offset by half a tile to aim at its centre; 300 is used
                // as the tile size when there is no map.
                Vector2 targetPosition = enemy != null ? enemy.Position : boss ? GameSession.GetInstance().player.Position
                    : building.Position + new Vector2((map?.GetTileSize() ?? 300) / 2f, (map?.GetTileSize() ?? 300) / 2f);
                // Range is measured to the target's edge: an enemy's radius is half its Level, so
                // a level-40 enemy has radius 20 and a melee hero (range 130) can strike at a
                // centre distance of 150.
                float targetRadius = enemy != null ? enemy.Level * 0.5f
                    : (boss ? 60f : (map?.GetTileSize() ?? 300) * 0.5f);

                if (Vector2.Distance(Position, targetPosition) - targetRadius > Range)
                {
                    moveTarget = targetPosition;
                }
                else if (attackTimer <= 0f && !sprite.IsPlaying)
                {
                    // A new swing starts only when the cooldown has run out and no clip is still
                    // playing.
                    StartAttack(enemy, boss, building, targetPosition);
                }

                // Skills are tried on every frame with a target, even when it is out of reach;
                // each skill checks its own cooldown and area.
                UseSkills(targetPosition, enemy);
            }
            else if (anchorTimer > 0f)
            {
                if (Vector2.Distance(Position, anchorPoint) > 120f) moveTarget = anchorPoint;
            }
            else if (IsChasing)
            {
                // When the session no longer allows action, the chase is dropped and the hero
                // heads home.
                if (!GameSession.GetInstance().CanAct())
                {
                    IsChasing = false;
                    ReturnHome(map);
                }
                else if (Vector2.Distance(Position, chaseGoal) <= 550f)
                {
                    IsChasing = false;
                }
                else
                {
                    chaseRepathTimer -= elapsed;
                    if (chaseRepathTimer <= 0f)
                    {
                        chaseRepathTimer = 4f;
                        chasePath = FindPath(Position, chaseGoal, map);
                        chasePathIndex = 0;
                        // If the fresh search finds no route, the chase ends and the hero walks
                        // home instead.
                        if (chasePath == null)
                        {
                            IsChasing = false;
                            ReturnHome(map);
                        }
                    }

                    if (chasePath != null)
                    {
                        // Tiles whose centres are already within 80 units are skipped; once all
                        // tiles are passed, the hero heads straight for the goal point.
                        while (chasePathIndex < chasePath.Count && Vector2.Distance(Position, TileCenter(chasePath[chasePathIndex], map)) < 80f)
                        {
                            chasePathIndex++;
                        }
                        moveTarget = chasePathIndex < chasePath.Count ? TileCenter(chasePath[chasePathIndex], map) : chaseGoal;
                    }
                }
            }
            else if (returningHome)
            {
                // Within 300 units of spawn counts as home, and wandering starts again from there.
                if (Vector2.Distance(Position, SpawnPosition) <= 300f)
                {
                    returningHome = false;
                    wanderTarget = null;
                }
                else
                {
                    returnRepathTimer -= elapsed;
                    if (returnRepathTimer <= 0f)
                    {
                        returnRepathTimer = 5f;
                        returnPath = map != null ? FindPath(Position, SpawnPosition, map) : null;
                        returnPathIndex = 0;
                    }

                    if (returnPath != null)
                    {
                        while (returnPathIndex < returnPath.Count && Vector2.Distance(Position, TileCenter(returnPath[returnPathIndex], map)) < 80f)
                        {
                            returnPathIndex++;
                        }
                        moveTarget = returnPathIndex < returnPath.Count ? TileCenter(returnPath[returnPathIndex], map) : SpawnPosition;
                    }
                    else
                    {
                        moveTarget = SpawnPosition;
                    }
                }
            }
            else
            {
                wanderTimer -= elapsed;
                if (wanderTarget == null || wanderTimer <= 0f)
                {
                    // A new point is picked every 2.5 to 5.5 s, or as soon as there is none; the
                    // distance is uniform from 0 to WanderRadius, so points fall more often near
                    // the spawn.
                    wanderTimer = 2.5f + (float)random.NextDouble() * 3f;
                    float angle = (float)(random.NextDouble() * MathF.Tau);
                    float distance = (float)random.NextDouble() * WanderRadius;
                    wanderTarget = SpawnPosition + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
                }

                // Stops moving once within 60 units of the wander point.
                if (Vector2.Distance(Position, wanderTarget.Value) > 60f)
                {
                    moveTarget = wanderTarget.Value;
                }
            }

            // The leash: more than 2200 units from spawn with no chase or return already running
            // sends the hero home.
            if (!IsChasing && !returningHome && Vector2.Distance(Position, SpawnPosition) > 2200f) ReturnHome(map);

            float speed = 0f;
            // Movement is skipped while a clip plays, so the hero stands still during attack
            // swings.
            if (moveTarget.HasValue && !sprite.IsPlaying)
            {
                Vector2 direction = moveTarget.Value - Position;
                if (direction != Vector2.Zero) direction.Normalize();
                Vector2 next = ClampMove(map, Position + direction * MoveSpeed * elapsed);
                // Speed is measured from the distance actually moved after collision, so a hero
                // pressed against a wall reports near zero and IsMoving is false; the 0.0001 floor
                // avoids dividing by a zero frame time.
                speed = Vector2.Distance(next, Position) / Math.Max(elapsed, 0.0001f);
                Position = next;
                sprite.FaceTowards(ScreenDirection(Position, moveTarget.Value));
            }
            IsMoving = speed > 1f;
            sprite.Update(elapsed, speed);
        }

        /// <summary>
        /// The player wins when within SeekRadius and strictly closer than the nearest enemy, for
        /// example player at 350 and enemy at 400. Otherwise the nearest enemy is taken, then the
        /// player if in range, and buildings only when neither is found. Only enemies with a
        /// non-negative Lane and buildings with a non-negative Group count.
        /// </summary>
        private (Enemy, bool, Building) FindTarget(Vector2 origin, TileMap map)
        {
            Enemy nearestEnemy = null;
            float nearestEnemyDistance = SeekRadius;

            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (enemy.IsAlive() && enemy.Lane >= 0)
                {
                    float distance = Vector2.Distance(origin, enemy.Position);
                    if (distance < nearestEnemyDistance)
                    {
                        nearestEnemyDistance = distance;
                        nearestEnemy = enemy;
                    }
                }
            }

            Caster boss = GameSession.GetInstance().player;
            // A missing or dead player gets float.MaxValue, so it never passes the range checks
            // below.
            float bossDistance = (boss != null && !boss.IsDead2()) ? Vector2.Distance(origin, boss.Position) : float.MaxValue;

            if (bossDistance <= SeekRadius && bossDistance < nearestEnemyDistance)
            {
                return (null, true, null);
            }

            if (nearestEnemy != null) return (nearestEnemy, false, null);
            if (bossDistance <= SeekRadius) return (null, true, null);

            Building nearestBuilding = null;
            float nearestBuildingDistance = SeekRadius;
            int tileSize = map?.GetTileSize() ?? 300;

            foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (building != null && building.HasHealth() && building.Group >= 0)
                {
                    float distance = Vector2.Distance(origin, building.Position + new Vector2(tileSize / 2f, tileSize / 2f));
                    if (distance < nearestBuildingDistance)
                    {
                        nearestBuildingDistance = distance;
                        nearestBuilding = building;
                    }
                }
            }

            return (null, false, nearestBuilding);
        }

        /// <summary>
        /// The swing lasts 90% of the cooldown, clamped to 0.2 to 1.1 s, and the hit lands at 40%
        /// of it, capped at HitDelayCap. Example: cooldown 1.2 gives a 1.08 s swing and a hit at
        /// min(0.35, 0.432) = 0.35 s; cooldown 0.5 gives 0.45 s and 0.18 s.
        /// </summary>
        private void StartAttack(Enemy enemy, bool boss, Building building, Vector2 targetPosition)
        {
            float swing = MathHelper.Clamp(AttackCooldown * 0.9f, 0.2f, 1.1f);
            sprite.StartMoving(ScreenDirection(Position, targetPosition), swing);
            attackTimer = AttackCooldown;
            pendingEnemy = enemy;
            pendingBoss = boss;
            pendingBuilding = building;
            pendingHitDelay = Math.Min(HitDelayCap, swing * 0.4f);
        }

        /// <summary>
        /// For ranged classes the beam is drawn toward where the stored target is now, or to the
        /// hero's own position if none is left. Damage goes to just one target, checked in the
        /// order enemy, player, building, and all stored targets are cleared afterwards.
        /// </summary>
        private void ResolveAttack()
        {
            if (!IsMelee)
            {
                Vector2 target = pendingEnemy != null
                    ? pendingEnemy.Position
                    : (pendingBoss && GameSession.GetInstance().player != null
                        ? GameSession.GetInstance().player.Position
                        : (pendingBuilding != null ? pendingBuilding.GetAnchorPoint() : Position));
                Caster.SpawnTetherBeam(Position, target, Class == HeroClass.Holy ? Caster.ArcColor : new Color(255, 120, 100));
            }

            if (pendingEnemy != null && pendingEnemy.IsAlive())
            {
                pendingEnemy.TakeHit(Attack, ElementType.None, null, false, null, 1f, false, null, false);
                Caster.PlayHitSound(pendingEnemy.Position, 0.7f);
            }
            else if (pendingBoss && GameSession.GetInstance().player != null && !GameSession.GetInstance().player.IsDead2())
            {
                // The player must still be within Range + 260 when the hit lands; enemies and
                // buildings are hit without a distance check.
                if (Vector2.Distance(Position, GameSession.GetInstance().player.Position) <= Range + 260f)
                {
                    GameSession.GetInstance().player.TakeDamage(Attack, null, null);
                    Caster.PlayHitSound(GameSession.GetInstance().player.Position, 0.7f);
                }
            }
            else if (pendingBuilding != null && pendingBuilding.HasHealth())
            {
                pendingBuilding.TakeDamage(Attack, null);
                Caster.PlayHitSound(pendingBuilding.GetAnchorPoint(), 0.6f);
            }

            pendingEnemy = null;
            pendingBuilding = null;
            pendingBoss = false;
        }

        /// <summary>
        /// For every class the secondary skill is tried only while the primary is on cooldown.
        /// Where the primary needs a leap target (Shadow, Warrior), a ready primary with no target
        /// also keeps the secondary from being used.
        /// </summary>
        private void UseSkills(Vector2 targetPosition, Enemy target)
        {
            switch (Class)
            {
                case HeroClass.Tank:
                {
                    if (primarySkillCooldown <= 0f)
                    {
                        primarySkillCooldown = 14f;
                        Color dust = new Color(210, 175, 110);
                        // Stomp around the hero itself: double damage and a chill on each enemy
                        // within 320 units that survives.
                        foreach (Enemy enemy in EnemiesNear(Position, 320f))
                        {
                            enemy.TakeHit(Attack * 2L, ElementType.None, null, false, null, 1f, false, null, false);
                            if (enemy.IsAlive()) enemy.ApplyChill(0.01f, 1.2f);
                        }
                        Caster.SpawnBurstEffect(Position, dust, 1.8f);
                        Caster.SpawnRingParticles(Position, 320f, dust);
                    }
                    else if (secondarySkillCooldown <= 0f)
                    {
                        secondarySkillCooldown = 22f;
                        foreach (Enemy enemy in EnemiesNear(Position, 300f)) enemy.ApplyBurn(3f, Attack, null, int.MinValue);
                        Caster.SpawnRingParticles(Position, 300f, new Color(255, 110, 30));
                    }
                    break;
                }

                case HeroClass.Holy:
                {
                    if (primarySkillCooldown <= 0f)
                    {
                        primarySkillCooldown = 12f;
                        Color light = Caster.ArcColor;
                        int hits = 0;
                        // Strikes up to three enemies near the target at 2.5× attack; the counter
                        // stays at zero only when none were found, and only then is the player hit
                        // instead, if within 600 units.
                        foreach (Enemy enemy in EnemiesNear(targetPosition, 300f))
                        {
                            if (hits++ >= 3) break;
                            enemy.TakeHit((long)(Attack * 2.5f), ElementType.None, null, false, null, 1f, false, null, false);
                            Caster.SpawnTetherBeam(Position, enemy.Position, light);
                            Caster.SpawnBurstEffect(enemy.Position, light, 1f);
                        }
                        if (hits == 0 && GameSession.GetInstance().player != null && !GameSession.GetInstance().player.IsDead2() && Vector2.Distance(Position, GameSession.GetInstance().player.Position) <= 600f)
                        {
                            GameSession.GetInstance().player.TakeDamage((long)(Attack * 2.5f), null, null);
                            Caster.SpawnTetherBeam(Position, GameSession.GetInstance().player.Position, light);
                        }
                    }
                    else if (secondarySkillCooldown <= 0f && Hp < MaxHp / 2)
                    {
                        secondarySkillCooldown = 30f;
                        Hp = Math.Min(MaxHp, Hp + (long)(MaxHp * 0.25f));
                        GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(Position, 24, new Color(255, 245, 180), 2f, 1f);
                    }
                    break;
                }

                case HeroClass.Shadow:
                {
                    Color glow = new Color(185, 110, 255);
                    Color shade = new Color(70, 25, 120);
                    if (primarySkillCooldown <= 0f)
                    {
                        // The leap target is the live enemy target, or else the player within 600
                        // units; with neither, no cooldown is spent.
                        Vector2? leapTarget = null;
                        Enemy victim = target != null && target.IsAlive() ? target : null;
                        Caster boss = null;
                        if (victim != null)
                        {
                            leapTarget = victim.Position;
                        }
                        else if (GameSession.GetInstance().player != null && !GameSession.GetInstance().player.IsDead2() && Vector2.Distance(Position, GameSession.GetInstance().player.Position) <= 600f)
                        {
                            boss = GameSession.GetInstance().player;
                            leapTarget = boss.Position;
                        }
                        if (leapTarget.HasValue)
                        {
                            primarySkillCooldown = 10f;
                            Vector2 start = Position;
                            Vector2 direction = leapTarget.Value - Position;
                            if (direction != Vector2.Zero) direction.Normalize();
                            // Lands 120 units short of the target along the approach. ClampMove
                            // takes each axis from the hero's current position and keeps the old
                            // coordinate on any axis whose point is blocked.
                            Vector2 landing = ClampMove(GameSession.GetInstance().Grid, leapTarget.Value - direction * 120f);
                            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                            particles?.SpawnImplosion(start, 180f, 24, glow);
                            particles?.SpawnTracerLine(start, landing, glow, 14);
                            Position = landing;
                            wanderTarget = null;
                            particles?.SpawnGlowingExplosionParticles(landing, 14, glow, 1f);
                            particles?.SpawnShockwaveRing(landing, 220f, shade, 0.4f, 8f);
                            long damage = Attack * 3L;
                            if (victim != null)
                            {
                                victim.TakeHit(damage, ElementType.None, null, false, null, 1f, false, null, false);
                                Caster.SpawnBurstEffect(victim.Position, glow, 1.2f);
                            }
                            else
                            {
                                boss.TakeDamage(damage, null, null);
                                Caster.SpawnBurstEffect(boss.Position, glow, 1.2f);
                            }
                            Caster.PlayHitSound(landing, 0.7f);
                        }
                    }
                    else if (secondarySkillCooldown <= 0f)
                    {
                        // The cooldown is set only when something was hit, so with nothing in
                        // range this is tried again on every frame.
                        int hits = 0;
                        foreach (Enemy enemy in EnemiesNear(Position, 300f))
                        {
                            enemy.TakeHit(Attack * 2L, ElementType.None, null, false, null, 1f, false, null, false);
                            if (enemy.IsAlive()) enemy.ApplyChill(0.4f, 2f);
                            hits++;
                        }
                        Caster boss = GameSession.GetInstance().player;
                        if (boss != null && !boss.IsDead2() && Vector2.Distance(Position, boss.Position) <= 300f)
                        {
                            boss.TakeDamage(Attack * 2L, null, null);
                            hits++;
                        }

                        if (hits > 0)
                        {
                            secondarySkillCooldown = 18f;
                            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                            particles?.SpawnImplosion(Position, 300f, 30, shade);
                            Caster.SpawnBurstEffect(Position, glow, 1.6f);
                            Caster.SpawnRingParticles(Position, 300f, glow);
                            particles?.SpawnNovaPulse(Position, 300f, glow, 50, 420f, 24, 1f);
                        }
                    }
                    break;
                }

                case HeroClass.Warrior:
                {
                    Color ember = new Color(235, 70, 45);
                    Color dust = new Color(210, 175, 110);
                    if (primarySkillCooldown <= 0f)
                    {
                        Vector2? leapTarget = null;
                        Enemy victim = target != null && target.IsAlive() ? target : null;
                        // Unlike the Shadow leap, the Warrior lands on the target point itself and
                        // then damages everything within 260 units of the landing, the player
                        // included.
                        if (victim != null) leapTarget = victim.Position;
                        else if (GameSession.GetInstance().player != null && !GameSession.GetInstance().player.IsDead2() && Vector2.Distance(Position, GameSession.GetInstance().player.Position) <= 600f)
                            leapTarget = GameSession.GetInstance().player.Position;
                        if (leapTarget.HasValue)
                        {
                            primarySkillCooldown = 11f;
                            Vector2 start = Position;
                            Vector2 landing = ClampMove(GameSession.GetInstance().Grid, leapTarget.Value);
                            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                            particles?.SpawnImplosion(start, 150f, 14, ember);
                            particles?.SpawnTracerLine(start, landing, ember, 12);
                            Position = landing;
                            wanderTarget = null;
                            long damage = (long)(Attack * 2.5f);
                            foreach (Enemy enemy in EnemiesNear(landing, 260f))
                            {
                                enemy.TakeHit(damage, ElementType.None, null, false, null, 1f, false, null, false);
                                if (enemy.IsAlive()) enemy.ApplyChill(0.01f, 0.7f);
                            }
                            Caster boss = GameSession.GetInstance().player;
                            if (boss != null && !boss.IsDead2() && Vector2.Distance(landing, boss.Position) <= 260f)
                            {
                                boss.TakeDamage(damage, null, null);
                            }
                            Caster.SpawnBurstEffect(landing, ember, 1.8f);
                            particles?.SpawnMeteorShockwave(landing, 260f, dust, new Color(140, 105, 60), 1.1f);
                            Caster.SpawnRingParticles(landing, 260f, dust);
                            Caster.PlayHitSound(landing, 0.7f);
                        }
                    }
                    else if (secondarySkillCooldown <= 0f && Hp < MaxHp / 2)
                    {
                        secondarySkillCooldown = 22f;
                        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                        Hp = Math.Min(MaxHp, Hp + (long)(MaxHp * 0.15f));
                        particles?.SpawnNovaPulse(Position, 380f, ember, 60, 460f, 30, 1.1f);
                        Caster.SpawnBurstEffect(Position, ember, 1.5f);
                        Caster.SpawnRingParticles(Position, 380f, ember);
                    }
                    break;
                }

                default:
                {
                    // The default branch covers Archer and any class without its own case. Its
                    // primary needs an enemy target, so with a player or building target the
                    // volley is used instead.
                    if (primarySkillCooldown <= 0f && target != null)
                    {
                        primarySkillCooldown = 12f;
                        Color frost = new Color(150, 225, 255);
                        target.TakeHit(Attack * 3L, ElementType.None, null, false, null, 1f, false, null, false);
                        if (target.IsAlive()) target.ApplyChill(0.1f, 2.5f);
                        Caster.SpawnTetherBeam(Position, target.Position, frost);
                        Caster.SpawnBurstEffect(target.Position, frost, 1.3f);
                    }
                    else if (secondarySkillCooldown <= 0f)
                    {
                        secondarySkillCooldown = 15f;
                        Color volley = new Color(150, 240, 170);
                        int hits = 0;
                        foreach (Enemy enemy in EnemiesNear(targetPosition, 280f))
                        {
                            // The counter stops the loop before a sixth enemy, so at most five are
                            // struck.
                            if (hits++ >= 5) break;
                            enemy.TakeHit((long)(Attack * 1.5f), ElementType.None, null, false, null, 1f, false, null, false);
                        }
                        Caster.SpawnRingParticles(targetPosition, 280f, volley);
                        Caster.SpawnBurstEffect(targetPosition, volley, 1.2f);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Lazy iterator over the active level's enemies; the radius is inclusive.
        /// </summary>
        private IEnumerable<Enemy> EnemiesNear(Vector2 center, float radius)
        {
            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                // The same liveness and Lane checks as in FindTarget, so skills only touch enemies
                // that can also be targeted.
                if (enemy.IsAlive() && enemy.Lane >= 0 && Vector2.Distance(center, enemy.Position) <= radius)
                    yield return enemy;
            }
        }

        /// <summary>
        /// In isometric mode both points are converted to screen space, so the sprite faces the way
        /// the movement looks on screen.
        /// </summary>
        private static Vector2 ScreenDirection(Vector2 from, Vector2 to)
        {
            if (!IsoGrid.IsometricEnabled) return to - from;
            return IsoGrid.WorldToScreen(to.X, to.Y) - IsoGrid.WorldToScreen(from.X, from.Y);
        }

        /// <summary>
        /// Sliding collision: X is tested at the old Y, then Y at the resulting X. A diagonal step
        /// into a wall on the right keeps only the Y movement, so the hero slides along it. With no
        /// map there is no collision.
        /// </summary>
        private Vector2 ClampMove(TileMap map, Vector2 destination)
        {
            if (map == null) return destination;
            Vector2 result = Position;
            if (!IsBlocked(new Vector2(destination.X, result.Y))) result.X = destination.X;
            if (!IsBlocked(new Vector2(result.X, destination.Y))) result.Y = destination.Y;
            return result;

            bool IsBlocked(Vector2 point) => map.IsBlockedAt(point.X, point.Y);
        }

        private void UpdateDeath(float elapsed)
        {
            if (deathFinished) return;
            // The value returned by EnsureWidth for the death clip's cache entry is used as the
            // clip's frame count.
            int frameCount = SpriteCache.GetEntry(sprite.Index, deathClip).EnsureWidth();
            deathFrameTimer += elapsed;
            // Frames advance every 0.06 s until the last one, and later ticks add to the fade. A
            // 10-frame clip takes 9 × 0.06 = 0.54 s, then 1.6 s of fade. The loop absorbs large
            // frame times.
            while (deathFrameTimer >= 0.06f)
            {
                deathFrameTimer -= 0.06f;
                if (deathFrame < frameCount - 1) deathFrame++;
                else deathFadeTimer += 0.06f;
            }
            if (deathFadeTimer >= DeathFadeDuration) deathFinished = true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            TileMap map = GameSession.GetInstance().Grid;
            // When map.kam exists and no dialog is open, the hero is drawn only if its cell is
            // inside the map and holds TileKind.B.
            if (map?.kam != null && GameSession.GetInstance().ActiveDialog == null)
            {
                var cell = new Point((int)(Position.X / map.GetTileSize()), (int)(Position.Y / map.GetTileSize()));
                if (cell.X < 0 || cell.Y < 0 || cell.X >= map.Width() || cell.Y >= map.Height()) return;
                if (map.kam[cell.X, cell.Y] != TileKind.B) return;
            }

            Vector2 drawPosition = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position;

            if (IsDead)
            {
                // After the fade ends, or without a clip, nothing is drawn; alpha runs from 1 down
                // to 0 over the fade, for example 0.5 at 0.8 s.
                if (deathFinished || deathClip == null || IsoGrid.ExternalProjectorEnabled) return;
                float alpha = MathHelper.Clamp(1f - deathFadeTimer / DeathFadeDuration, 0f, 1f);
                FrameTextureCache frames = SpriteCache.GetEntry(sprite.Index, deathClip);
                Texture2D texture = frames.GetFrame(sprite.Direction);
                AnimatedSprite.DrawFrame(spriteBatch, texture, frames, deathFrame, drawPosition, DrawScale, Color.White * alpha, 1f);
                return;
            }

            if (!IsoGrid.ExternalProjectorEnabled)
            {
                // Living heroes are drawn with a tint 35% of the way from white toward red.
                Caster.DrawOutlined(sprite, spriteBatch, drawPosition, DrawScale, Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f), 1f);
            }
        }

        /// <summary>
        /// Uses the same cell check as Draw; dead heroes get no health bar.
        /// </summary>
        public void DrawOverlay(SpriteBatch spriteBatch)
        {
            if (IsDead) return;

            TileMap map = GameSession.GetInstance().Grid;
            if (map?.kam != null && GameSession.GetInstance().ActiveDialog == null)
            {
                var cell = new Point((int)(Position.X / map.GetTileSize()), (int)(Position.Y / map.GetTileSize()));
                if (cell.X < 0 || cell.Y < 0 || cell.X >= map.Width() || cell.Y >= map.Height()) return;
                if (map.kam[cell.X, cell.Y] != TileKind.B) return;
            }
            Vector2 drawPosition = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position;
            DrawHealthBar(spriteBatch, drawPosition);
        }

        /// <summary>
        /// A 240×42 bar with a 2-pixel black frame, centred on the anchor and raised 233.59 units
        /// above it. The red fill is proportional to Hp, so 750 of 1000 fills 180 pixels. The HP
        /// text shrinks to fit 228 pixels, and the level label above it gets a 2-pixel black
        /// outline drawn at eight offsets before the coloured text.
        /// </summary>
        private void DrawHealthBar(SpriteBatch spriteBatch, Vector2 anchor)
        {
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            SpriteFont font = GameSession.GetInstance().Font;
            int left = (int)(anchor.X - 120f);
            int top = (int)(anchor.Y - 233.59f);
            float fill = MathHelper.Clamp((float)Hp / MaxHp, 0f, 1f);

            spriteBatch.Draw(pixel, new Rectangle(left - 2, top - 2, 244, 2), Color.Black);
            spriteBatch.Draw(pixel, new Rectangle(left - 2, top + 42, 244, 2), Color.Black);
            spriteBatch.Draw(pixel, new Rectangle(left - 2, top - 2, 2, 46), Color.Black);
            spriteBatch.Draw(pixel, new Rectangle(left + 240, top - 2, 2, 46), Color.Black);

            spriteBatch.Draw(pixel, new Rectangle(left, top, 240, 42), new Color(60, 20, 20) * 0.92f);
            spriteBatch.Draw(pixel, new Rectangle(left, top, (int)(240f * fill), 42), new Color(220, 60, 55));

            if (font != null)
            {
                string hpText = Hp + StringTable.DA() + MaxHp;
                float hpScale = 1f;
                Vector2 hpSize = font.MeasureString(hpText) * hpScale;
                if (hpSize.X > 228f)
                {
                    // Scaling by 228 over the measured width makes the text exactly 228 wide; it
                    // is then measured again for vertical centring.
                    hpScale *= 228f / hpSize.X;
                    hpSize = font.MeasureString(hpText) * hpScale;
                }
                Vector2 hpPosition = new Vector2(anchor.X - hpSize.X / 2f, top + (42f - hpSize.Y) / 2f);
                spriteBatch.DrawString(font, hpText, hpPosition + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, hpScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, hpText, hpPosition, Color.White, 0f, Vector2.Zero, hpScale, SpriteEffects.None, 0f);

                string levelText = StringTable.Da() + Level;
                float levelScale = 1.6f;
                Vector2 levelSize = font.MeasureString(levelText) * levelScale;
                Vector2 levelPosition = new Vector2(anchor.X - levelSize.X / 2f, top - levelSize.Y - 3f);
                for (int dx = -1; dx <= 1; dx++)
                {
                    for (int dy = -1; dy <= 1; dy++)
                    {
                        if (dx != 0 || dy != 0)
                        {
                            spriteBatch.DrawString(font, levelText, levelPosition + new Vector2(dx * 2f, dy * 2f), Color.Black, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
                        }
                    }
                }
                spriteBatch.DrawString(font, levelText, levelPosition, new Color(255, 120, 110), 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
            }
        }
    }
}
