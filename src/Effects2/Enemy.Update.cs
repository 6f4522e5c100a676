/*
 * Runs one frame of an enemy's behaviour. Frozen and rooted units leave early. The rest check
 * whether a valid enemy is close enough to wake them, pick and path toward targets, and step along
 * `Trail`. They then spend at most one attack per `attackCooldown` before trying a ranged shot in
 * `TryShootProjectile`. Several fields carry state between frames and between branches:
 * `Trail`/`pathIndex`, `RepathDelay`, `followingTarget`, `isDisabled`, `recentCells`, `IdleTimer`,
 * `attackCooldown` and `jumpHeight`. When a network dialog exists and this side is not the host,
 * AI, movement and attacks are skipped and only sprite, timers and statuses advance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

public partial class Enemy
{
    /// <summary>
    /// Call once per frame with the full creature list and the current map. The order matters: wake
    /// detection feeds `isAwake`, which the early retarget uses. `engaged` is computed once and
    /// then gates every movement branch below. Movement runs before `recentCells` is updated, and
    /// every attack branch comes last.
    /// </summary>
    public void Update(GameTime gameTime, List<Creature> creatures, TileMap map)
    {
        // A frozen unit only ticks statuses. A rooted unit still advances motion, timers and
        // statuses, but gets no AI, pathing or attacks.
        if (IsFrozen2) { UpdateStatuses(gameTime); return; }
        if (IsRooted) { UpdateMotion(gameTime); TickTimers(gameTime); UpdateStatuses(gameTime); return; }

        UpdateMotion(gameTime);

        // `RepathDelay` counts seconds since the last repath and is compared with
        // `BaseRepathDelay`. `decay` counts down to the next proximity scan, which only resets it
        // to 3 s when it wakes the unit; otherwise the scan repeats every frame.
        RepathDelay += (float)gameTime.ElapsedGameTime.TotalSeconds;
        decay -= (float)gameTime.ElapsedGameTime.TotalSeconds;

        UpdateGrowth(gameTime);
        // `isAwake` is cleared every frame and set again only by the proximity scan or by the
        // own-cell check further down.
        isAwake = false;

        UpdateEffects(gameTime); UpdateCharge(gameTime);

        if (decay <= 0)
        {
            // This cell uses truncation, while the grid lookup below uses `Floor`. They differ
            // left of or above the origin: with tile size 32 and X = -10, truncation gives 0 and
            // `Floor` gives -1.
            Microsoft.Xna.Framework.Point cell = new Microsoft.Xna.Framework.Point((int)(this.Position.X / map.GetTileSize()), (int)(this.Position.Y / map.GetTileSize()));
            float tileSize = map.GetTileSize();
            // The wake range is one tile, compared squared to avoid square roots. With tile size
            // 64, `rangeSquared` is 4096, so enemies within 64 units qualify.
            float rangeSquared = tileSize * tileSize;
            // When the level provides a slot map from cell to creature, only the 3×3 block of
            // cells around this unit is checked. Otherwise the whole creature list is scanned.
            var grid = GameSession.GetInstance().ActiveLevel?.GetSlotMap;
            if (grid != null)
            {
                int cellX = (int)System.Math.Floor((double)(this.Position.X / map.GetTileSize()));
                int cellY = (int)System.Math.Floor((double)(this.Position.Y / map.GetTileSize()));
                Creature nearest = null;
                bool nearestInCell = false;
                for (int offsetX = -1; offsetX <= 1; offsetX++)
                {
                    for (int offsetY = -1; offsetY <= 1; offsetY++)
                    {
                        if (grid.TryGetValue(new Microsoft.Xna.Framework.Point(cellX + offsetX, cellY + offsetY), out Creature candidate) && IsValidEnemy(candidate))
                        {
                            Microsoft.Xna.Framework.Point candidateCell = new Microsoft.Xna.Framework.Point((int)(candidate.Position.X / map.GetTileSize()), (int)(candidate.Position.Y / map.GetTileSize()));
                            bool sameCell = cell == candidateCell;
                            if (sameCell || Vector2.DistanceSquared(this.Position, candidate.Position) < rangeSquared)
                            {
                                // Among in-range candidates, the lowest `SpawnGroup` wins, and on
                                // a tie the first one found stays. `nearestInCell` records whether
                                // that winner shares this unit's cell.
                                if (nearest == null || candidate.SpawnGroup < nearest.SpawnGroup) { nearest = candidate; nearestInCell = sameCell; }
                            }
                        }
                    }
                }
                // The unit wakes only when the chosen enemy sits in a neighbouring cell. A winner
                // in the same cell is left to the own-cell check below.
                if (nearest != null && !nearestInCell) { isAwake = true; decay = 3f; }
            }
            else
            {
                foreach (Creature creature in creatures)
                {
                    if (!IsValidEnemy(creature)) continue;

                    Microsoft.Xna.Framework.Point creatureCell = new Microsoft.Xna.Framework.Point((int)(creature.Position.X / map.GetTileSize()), (int)(creature.Position.Y / map.GetTileSize()));
                    // In the list scan, reaching a valid enemy in the same cell ends the scan
                    // without waking; the own-cell check below sets `isAwake` for that case
                    // anyway.
                    if (cell == creatureCell) break;
                    if (Vector2.DistanceSquared(this.Position, creature.Position) < rangeSquared)
                    {
                        isAwake = true;
                        decay = 3f;
                        break;
                    }
                }
            }
        }

        // This own-cell check runs every frame regardless of `decay`, so an enemy sharing the cell
        // keeps the unit awake.
        Microsoft.Xna.Framework.Point ownCell = new Microsoft.Xna.Framework.Point((int)(this.Position.X / map.GetTileSize()), (int)(this.Position.Y / map.GetTileSize()));
        var cellGrid = GameSession.GetInstance().ActiveLevel?.GetSlotMap;
        if (cellGrid != null)
        {
            if (cellGrid.TryGetValue(ownCell, out Creature occupant) && IsValidEnemy(occupant)) isAwake = true;
        }
        else
        {
            foreach (Creature creature in creatures)
            {
                if (!IsValidEnemy(creature)) continue;

                Microsoft.Xna.Framework.Point creatureCell = new Microsoft.Xna.Framework.Point((int)(creature.Position.X / map.GetTileSize()), (int)(creature.Position.Y / map.GetTileSize()));
                if (ownCell == creatureCell) { isAwake = true; break; }
            }
        }

        // With no `ActiveDialog` the `?? true` makes this side count as host, so `isClient` is
        // true only for a non-host network session.
        bool isClient = !(GameSession.GetInstance().ActiveDialog?.IsHost ?? true);
        if (!isClient)
        {
            RetargetNearest(gameTime, map); UpdateAI(gameTime, creatures, map); UpdateAbilities(gameTime);
        }

        if (IsEmittingEmbers()) { SpawnEmbers((float)gameTime.ElapsedGameTime.TotalSeconds); }

        // The target counts as in range when the distance to its position offset by (150, 150),
        // minus half a tile, is at most `BaseRange`. With tile size 64 and `BaseRange` 100, an
        // offset distance up to 132 qualifies.
        bool targetInRange = currentTarget != null && currentTarget.RemainingLife() > 0 &&
                           Vector2.Distance(Position, currentTarget.Position + new Vector2(150f, 150f)) - map.GetTileSize() * 0.5f <= BaseRange;

        // `reach` adds half the larger body dimension to the base range. `BaseRange` 100 with
        // width 40 and height 60 gives 130.
        float reach = BaseRange + (float)System.Math.Max(width, height) * 0.5f;
        bool engaged = targetInRange || (HasGoal && this.IsTethered) || (IsChasing && Target != null && Target.IsAlive()
            && Vector2.Distance(Position, Target.Position) <= reach);

        bool manualMove = ManualMoveTarget.HasValue && GameSession.GetInstance().IsNotActing();

        // The early retarget runs only for a free unit. That means no goal, not chasing, not
        // engaged and not moving manually. `PathFinder` must also allow searching this frame.
        if (PathFinder.CanSearch() && !HasGoal && !IsChasing && !engaged && !manualMove)
        {
            // It retargets when there is no target and the repath delay has elapsed, or when the
            // unit is awake but its target is out of range.
            if ((currentTarget == null && RepathDelay >= BaseRepathDelay) || (isAwake && !targetInRange))
            {
                Creature newTarget = ApplyItems(creatures);
                if (newTarget != null)
                {
                    currentTarget = newTarget;
                    // Only the host builds the path, but `RepathDelay` is reset on both sides, so
                    // `candidateTarget` below stays null this frame after a retarget.
                    if (!isClient) { Trail = PathFinder.FindPath(Position, newTarget.Position, map, creatures, Lane, Trail); pathIndex = 0; }
                    RepathDelay = 0;
                }
            }
        }

        Sprite.Update(gameTime);

        TickTimers(gameTime); UpdateTimers(gameTime);

        UpdateStatuses(gameTime);
        // Clients return here, so everything below (movement, overlap, attacks, projectiles) runs
        // on the host or in single player.
        if ((GameSession.GetInstance().ActiveDialog?.IsHost ?? true) == false) return;

        this.GetStatus()?.Update(gameTime, creatures);
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (LeapCooldown > 0) LeapCooldown -= elapsed;
        // `AdvanceDash` runs only while `DashTimer` is positive, so a finished dash costs nothing.
        if (DashTimer > 0) AdvanceDash(elapsed);

        ResolveOverlap(map); UpdateSpecialAbility(gameTime, creatures, map);
        UpdateCasting(gameTime);
        if (!engaged)
        {
            // dashTimer counts time spent not engaged. After 5 s, isDisabled is set, and the
            // manual-move and candidate branches then force a fresh path.
            dashTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (dashTimer >= 5f) { isDisabled = true; dashTimer = 0; }
        }
        else { dashTimer = 0f; isDisabled = false; }
        // The target is dropped when it is dead or when the current path is empty or fully walked.
        // A unit that reached its path end therefore loses its target and must reacquire one
        // below.
        if (currentTarget == null || currentTarget.RemainingLife() <= 0 || Trail.Count == 0 || pathIndex >= Trail.Count) currentTarget = null;
        Vector2 destination = Position;
        // `candidateTarget` is picked before the oscillation check. It needs the same free-unit
        // conditions as the early retarget, and also that the unit is not already following a
        // target and `RepathDelay` has elapsed.
        Creature candidateTarget = PathFinder.CanSearch() && !HasGoal && !IsChasing && !engaged && !followingTarget && !manualMove && RepathDelay >= BaseRepathDelay ? ApplyItems(creatures) : null;
        // IsOscillating() looks at the four oldest cells in recentCells, for example A,B,A,B.
        // While it holds, this branch always returns. That skips movement, attacks and the
        // recentCells update for the frame. After 1.5 s it paths to the nearest living valid enemy,
        // resets IdleTimer and clears recentCells, so the unit moves on.
        if (!HasGoal && !IsChasing && IsOscillating())
        {
            // `IdleTimer` is shared with the stuck check further down, and both reset it after
            // acting.
            isDisabled = false; IdleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (IdleTimer >= 1.5f && PathFinder.CanSearch())
            {
                Creature closest = null; float closestDistance = float.MaxValue;
                foreach (Creature creature in creatures)
                {
                    // Only living valid enemies count, and they are compared by squared distance.
                    if (!IsValidEnemy(creature) || creature.RemainingLife() <= 0) continue; float distance = Vector2.DistanceSquared(Position,
                        creature.Position); if (distance < closestDistance) { closestDistance = distance; closest = creature; }
                }

                if (closest != null)
                {
                    currentTarget = closest; Trail = PathFinder.FindPath(Position, closest.Position, map, creatures, Lane, Trail);
                    pathIndex = 0; IdleTimer = 0; followingTarget = true;
                }
                recentCells.Clear();
            }

            return;
        }

        // Manual movement applies only when nothing else claims the unit: no goal, no chase, not
        // engaged.
        if (manualMove && !HasGoal && !IsChasing && !engaged)
        {
            // On arrival within one tile, RepathDelay is set to BaseRepathDelay. This lets the
            // candidate search run again at once, and isDisabled forces the next path to be
            // rebuilt.
            if (Vector2.DistanceSquared(Position, ManualMoveTarget.Value) <= (float)map.GetTileSize() * map.GetTileSize()) { ManualMoveTarget = null; currentTarget = null;
                isDisabled = true; RepathDelay = BaseRepathDelay;
            }
            else if (PathFinder.CanSearch() && (Trail.Count == 0 || pathIndex >= Trail.Count || isDisabled)) { currentTarget = null; followingTarget = false;
                Trail = PathFinder.FindPath(Position, ManualMoveTarget.Value, map, creatures, Lane, Trail); pathIndex = 0; AdvancePathIndex(); isDisabled = false;
                if (Trail.Count == 0) ManualMoveTarget = null;
            }
        }

        // `destination` is the centre of the candidate's tile. With tile size 64 and a candidate
        // at (130, 70), the cell is (2, 1) and the destination (160, 96). The path itself is still
        // requested to the candidate's exact position.
        if (!HasGoal && !IsChasing && !engaged && candidateTarget != null && !followingTarget && RepathDelay >= BaseRepathDelay)
        {
            var targetCell = new Microsoft.Xna.Framework.Point((int)(candidateTarget.Position.X / map.GetTileSize()), (int)(candidateTarget.Position.Y / map.GetTileSize()));
            destination = new Vector2(targetCell.X * map.GetTileSize() + map.GetTileSize() / 2, targetCell.Y * map.GetTileSize() + map.GetTileSize() / 2); currentTarget = candidateTarget;
            // The existing trail is reused unless it is used up, its last node is more than one
            // tile from the destination, or `isDisabled` asks for a fresh one.
            if (Trail.Count == 0 || pathIndex >= Trail.Count || !(Vector2.Distance(destination, Trail[^1].Center) <= map.GetTileSize()) || isDisabled)
            {
                Trail = PathFinder.FindPath(Position,
                    candidateTarget.Position, map, creatures, Lane, Trail); pathIndex = 0; AdvancePathIndex(); isDisabled = false;
            }

            RepathDelay = 0f;
        }

        // `closeEnough` halts path stepping once the target is within 80% of `BaseRange`, measured
        // from the target's half-tile-offset centre minus half a tile. This lets the unit hold
        // position slightly inside its attack range.
        bool closeEnough = false; if (!HasGoal && !IsChasing && currentTarget != null && currentTarget.RemainingLife() > 0)
        {
            var halfTile = map.GetTileSize() * 0.5f; Vector2 targetCenter = currentTarget.Position + new Vector2(halfTile, halfTile); closeEnough =
                Vector2.Distance(Position, targetCenter) - halfTile <= BaseRange * 0.8f;
        }

        // A positive `ImmobileTime` blocks path movement, but not the attack checks below.
        if (!closeEnough && ImmobileTime <= 0f && Trail.Count > 0 && pathIndex < Trail.Count)
        {
            // Nodes within 5 units count as reached and are skipped before a direction is taken.
            while (pathIndex < Trail.Count && Vector2.Distance(Position, Trail[pathIndex].Center) < 5f)
            {
                pathIndex++;
            }

            if (pathIndex < Trail.Count)
            {
                Vector2 direction = Trail[pathIndex].Center - Position; var distance = direction.Length();
                if (distance >= 1f)
                {
                    direction.Normalize();
                    // The step is `BaseSpeed` × `SpeedMultiplier` × boost × frame time. With
                    // `BaseSpeed` 100, multiplier 1 and the 3.2 burning `FlameDasher` boost at
                    // 1/60 s, that is about 5.33 units. A node closer than step + 2 is snapped to
                    // and passed.
                    float speedBoost = GetSpecialType() == SpecialType.FlameDasher && burnTimer2 > 0f ? 3.2f : 1f;
                    var step = BaseSpeed * SpeedMultiplier * speedBoost * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    if (distance < step + 2f) { Position = Trail[pathIndex].Center; pathIndex++; }
                    else Position += direction * MathF.Min(step, distance);
                }
            }
        }

        // When the path is used up, this fallback picks the nearest enemy of one `Vitality.Kind`
        // class and flips `followingTarget`. It takes kinds other than `aDx` when not following
        // and `aDx` kinds when following, so repeated exhaustion alternates between the two
        // groups.
        if (PathFinder.CanSearch())
        {
            if (!HasGoal && !IsChasing)
            {
                if (Trail.Count == 0 || pathIndex >= Trail.Count)
                {
                    if (!followingTarget)
                    {
                        Creature closest = null; var closestDistance = float.MaxValue; foreach (Creature creature in creatures)
                        {
                            // This branch also skips creatures whose `Vitality.IsDisabled` is set;
                            // the other branch does not check that flag.
                            if (creature.RemainingLife() > 0 && creature.Vitality.Kind != StringTable.aDx() && !creature.Vitality.IsDisabled && IsValidEnemy(creature))
                            {
                                var distance = Vector2.DistanceSquared(Position, creature.Position);
                                if (distance < closestDistance) { closestDistance = distance; closest = creature; }
                            }
                        }

                        if (closest != null)
                        {
                            Trail = PathFinder.FindPath(Position, closest.Position, map, creatures, Lane, Trail);
                            pathIndex = 0; followingTarget = true; isDisabled = false;
                        }
                    }
                    else
                    {
                        Creature closest = null;
                        var closestDistance = float.MaxValue;
                        foreach (Creature creature in creatures)
                        {
                            if (creature.Vitality == null || creature.Vitality.Kind != StringTable.aDx() || creature.RemainingLife() <= 0 || !IsValidEnemy(creature)) continue;
                            Vector2 creaturePosition = creature.Position;
                            var distance = Vector2.DistanceSquared(Position, creaturePosition);
                            if (distance < closestDistance)
                            {
                                closestDistance = distance;
                                closest = creature;
                            }
                        }

                        if (closest != null)
                        {
                            Trail = PathFinder.FindPath(Position, closest.Position, map, creatures, Lane, Trail);
                            pathIndex = 0; followingTarget = false; isDisabled = false;
                        }
                    }
                }
            }
        }

        Microsoft.Xna.Framework.Point currentCell = new Microsoft.Xna.Framework.Point((int)(Position.X / map.GetTileSize()),
            (int)(Position.Y / map.GetTileSize()));
        // The queue keeps at most ten cells. A cell is added only when it differs from the newest
        // entry, and IsOscillating() reads from the oldest end.
        if (recentCells.Count >= 10) recentCells.Dequeue();
        if (recentCells.Count == 0 || recentCells.Last() != currentCell) recentCells.Enqueue(currentCell);
        // A unit with a goal or a chase never counts as idle, so the stuck timer stays at zero.
        if (HasGoal || IsChasing) IdleTimer = 0f;
        else
        {
            // Stuck detection counts time spent in one cell. After 5 s it repaths toward
            // `currentTarget`, or toward its own position when there is none.
            if (currentCell == lastCell)
            {
                IdleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (IdleTimer >= 5f && PathFinder.CanSearch())
                {
                    Vector2 goal = currentTarget?.Position ?? Position;
                    Trail = PathFinder.FindPath(Position, goal, map, creatures, Lane, Trail);
                    // When that path is empty and the unit is not following, it falls back to the
                    // nearest living enemy whose kind is not `aDx` and paths there.
                    if (Trail.Count == 0 && !followingTarget)
                    {
                        Creature closest = null;
                        var closestDistance = float.MaxValue;
                        foreach (Creature creature in creatures)
                        {
                            if (creature.RemainingLife() > 0 && creature.Vitality.Kind != StringTable.aDx() && IsValidEnemy(creature))
                            {
                                var distance = Vector2.DistanceSquared(Position, creature.Position);
                                if (distance < closestDistance)
                                {
                                    closestDistance = distance;
                                    closest = creature;
                                }
                            }
                        }

                        if (closest != null)
                        {
                            currentTarget = closest;
                            Trail = PathFinder.FindPath(Position, closest.Position, map, creatures, Lane, Trail);
                            followingTarget = true;
                        }
                    }

                    // `pathIndex` and `IdleTimer` are reset whether or not a usable path came
                    // back, so the next stuck attempt waits another 5 s.
                    pathIndex = 0;
                    IdleTimer = 0;
                }
            }
            else
            {
                // `lastCell` is updated only on a cell change, so `IdleTimer` measures continuous
                // time in one cell.
                lastCell = currentCell;
                IdleTimer = 0f;
            }
        }

        // The attack branches are tried in order, and the first that fires resets the cooldown and
        // returns. That skips `TryShootProjectile`, the boss status update and the final
        // `UpdateTimers`. If none fires, the cooldown stays at or below zero, so every later frame
        // retries at once.
        attackCooldown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (attackCooldown <= 0f)
        {
            // This branch plays only the blast effect, a sound, facing and aura; it deals no
            // damage. It needs cursor-following, tethering, no immobility, intact armour and an
            // open inventory.
            if (FollowsCursor && IsTethered && ImmobileTime <= 0f && !isArmorBroken && GameSession.GetInstance().IsInventoryOpen)
            {
                GameSession.GetInstance().ShowBlastEffect(this);
                Caster.PlayHitSound(GoalPosition, 0.5f);
                if (CanUseController) { AnimatedSprite.StartMoving(IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(GoalPosition.X, GoalPosition.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : GoalPosition - Position, 1.1f); }
                UpdateAura();
                attackCooldown = AttackInterval();
                return;
            }

            // The ranged goal attack needs a goal, `Cooldown` at or below zero, a mark, a positive
            // `GetDecayRate()` used as range, intact armour, and `GoalPosition` within that range.
            if (HasGoal && Cooldown <= 0f && IsMarked() && GetDecayRate() > 0 && !isArmorBroken && Microsoft.Xna.Framework.Vector2.Distance(Position, GoalPosition) <= GetDecayRate())
            {
                // The last argument has a different high part in each branch: 3 here, 1 plus the
                // structure index, 2 plus opponent.Id, and a negated value for seekers. For
                // example, a structure with CurrentIndex 5 gives (1L << 32) + 5 = 4294967301.
                var rawDamage = AbsorbDamage(BaseDamage, out var isCritical, 3L << 32);
                var damage = ReduceCost(rawDamage);
                // Damage goes to `GoalTarget` if set, and a dead target takes nothing. Otherwise,
                // when the goal is an entity, the player is damaged and this unit heals by the
                // same amount. In any other case a `SendHeroHeal` with `GoalId` is sent.
                if (GoalTarget != null) { if (!GoalTarget.IsDead) GoalTarget.TakeDamage(damage); } else if (GoalIsEntity)
                {
                    GameSession.GetInstance().player?.TakeDamage(damage, this, null); ApplyHealing(damage);
                }
                else GameSession.GetInstance().ActiveDialog?.SendHeroHeal(GoalId, damage);

                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                // The beam colour is halfway between the element colour and a fixed pink.
                Color beamColor = Color.Lerp(ElementSpread.ElementColor(GetPrimaryElement()), new Color(255, 130, 200), 0.5f);
                // A zero direction is not normalized, so when the goal sits on the unit the beam
                // origin stays at `Position`.
                Vector2 direction = GoalPosition - Position; if (direction != Vector2.Zero) direction.Normalize();
                Vector2 origin = Position + direction * (System.Math.Max(width, height) * 0.3f);
                particles?.SpawnTracerLine(origin, GoalPosition, beamColor, 26); particles?.SpawnGlowingExplosionParticles(origin, 4, beamColor,
                    0.5f);
                particles?.SpawnGlowingExplosionParticles(GoalPosition, 8, beamColor, 0.8f);
                if (isCritical) { UpdateLabels(); FloatingTextManager.Show(popupText, '\0', rawDamage, GoalPosition + new Vector2(0, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true); }
                if (CanUseController) { AnimatedSprite.StartMoving(IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(GoalPosition.X, GoalPosition.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : GoalPosition - Position, 1.1f); }

                UpdateAura();
                // The ranged goal attack resets the cooldown with `CastInterval()`, while the
                // other branches use `AttackInterval()`.
                attackCooldown = CastInterval();
                return;
            }

            if (IsTethered && Cooldown <= 0f && ImmobileTime <= 0f)
            {
                var rawDamage = AbsorbDamage(BaseDamage, out var isCritical, 3L << 32);
                // In the tethered melee, `GoalTarget` receives the raw damage, while the player
                // and `SendHeroHeal` receive the `ReduceCost` result.
                if (GoalTarget != null) { if (!GoalTarget.IsDead) GoalTarget.TakeDamage(rawDamage); }
                else
                {
                    var damage = ReduceCost(rawDamage);
                    if (GoalIsEntity)
                    {
                        GameSession.GetInstance().player?.TakeDamage(damage, this, null);
                        // Boosted units also drain player health through `BossController` with the
                        // same reduced amount.
                        if (IsBoosted()) App.Rendering.BossController.DrainPlayerHealth(damage);
                        ApplyHealing(damage);
                    }
                    else GameSession.GetInstance().ActiveDialog?.SendHeroHeal(GoalId, damage);
                }

                if (isCritical) { UpdateLabels(); FloatingTextManager.Show(popupText, '\0', rawDamage, GoalPosition + new Vector2(0, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true); }

                Caster.PlayHitSound(GoalPosition, 0.7f);
                if (CanUseController) { AnimatedSprite.StartMoving(IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(GoalPosition.X, GoalPosition.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : GoalPosition - Position, 1.1f); }

                UpdateAura();
                attackCooldown = AttackInterval();
                return;
            }

            // The structure attack comes before the melee opponent search, so a creature returned
            // by `FindClosestTarget` always takes priority.
            Creature structure = FindClosestTarget(creatures, map);
            if (structure != null)
            {
                Vector2 structureCenter = structure.Position + new Vector2(150f, 150f);
                var armorPierce = 0f;
                if (hasBonusVsArmor)
                {
                    // The pierce ratio is 0.1 plus 0.01 per stack, clamped to [0, 0.3]. With
                    // `BaseDamage` 200, 5 stacks give 0.15, so 30 is removed before
                    // `ModifyDamage`; 25 stacks clamp to 0.3, which removes 60.
                    var pierceRatio = MathHelper.Clamp(0.1f + structure.Vitality.Stacks() * 0.01f, 0f, 0.3f);
                    armorPierce = BaseDamage * pierceRatio;
                }

                // Damage passes through `ModifyDamage`, then `AbsorbDamage` (which also decides
                // the critical), then `ReduceCost`.
                var damage = ReduceCost(AbsorbDamage(ModifyDamage(BaseDamage - (long)armorPierce), out var isCritical, (1L << 32) + (structure.Vitality?.CurrentIndex ?? 0)));
                structure.TakeDamage(damage, this);
                if (isCritical)
                {
                    int structureIndex = structure.Vitality?.CurrentIndex ?? -1;
                    // The critical popup text is composed from this unit's `Id`, the structure
                    // index (-1 when there is no `Vitality`) and two table strings.
                    FloatingTextManager.Show($"{Id}{StringTable.bZ()}{structureIndex}{StringTable.aDY()}",
                        '\0',
                        damage,
                        structureCenter + new Vector2(0, -70f), new Color(234, 143, 0),
                        true, false, null, false, false, 1.5f, true);
                }

                // A positive `Rank` adds `Rank` / 100 as shield to the struck structure, so `Rank`
                // 15 gives 0.15.
                if (Rank > 0) structure.Vitality?.AddShield(Rank / 100f);
                if (Lane >= 0) GameSession.GetInstance().ResetMenuAlpha();
                Caster.PlayHitSound(structureCenter, 0.6f);
                if (CanUseController)
                {
                    Vector2 facing = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(structureCenter.X, structureCenter.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : structureCenter - Position;
                    AnimatedSprite.StartMoving(facing, 1.1f);
                }

                // The attacker heals by the final damage it dealt to the structure.
                ApplyHealing(damage); UpdateAura(); attackCooldown = AttackInterval();
                return;
            }

            // Melee reach matches `reach` above: base range plus half the larger body dimension.
            var meleeReach = BaseRange + System.Math.Max(width, height) * 0.5f;
            var opponent = FindNearestOpponent(meleeReach);
            if (opponent != null)
            {
                var damage = ReduceCost(AbsorbDamage(ModifyDamage(BaseDamage), out var isCritical, (2L << 32) + opponent.Id));
                // The hit is applied first, and then the opponent may retaliate against this unit
                // with the same damage figure.
                opponent.TakeHit(damage, GetPrimaryElement(), null, false, null, 1f, isCritical, this, false);
                opponent.Retaliate(this, damage);
                // Only `FlameDasher` units spread burn from a melee hit, based on the damage
                // dealt.
                if (GetSpecialType() == SpecialType.FlameDasher) SpreadBurn(opponent, damage);
                ApplyHealing(damage);
                Caster.PlayHitSound(opponent.Position, 0.5f);
                if (CanUseController)
                {
                    Vector2 facing = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(opponent.Position.X, opponent.Position.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : opponent.Position - Position;
                    AnimatedSprite.StartMoving(facing, 1.1f);
                }

                UpdateAura();
                attackCooldown = AttackInterval();
                return;
            }
        }

        // The ranged shot runs only on frames where no melee branch returned, and it keeps its own
        // cooldown in `jumpHeight`.
        TryShootProjectile(gameTime, creatures, map);
        if (GetIsBoss() && GetStatus() != null) { GetStatus().Update(gameTime, creatures); }

        UpdateTimers(gameTime);
    }

    /// <summary>
    /// Returns false until at least four cells are queued. It then reads the four oldest through
    /// the queue enumerator and stops after the fourth.
    /// </summary>
    private bool IsOscillating()
    {
        if (recentCells.Count < 4) return false;
        Microsoft.Xna.Framework.Point first = default, second = default, third = default, fourth = default; int index = 0; foreach (var cell in recentCells)
        {
            if (index == 0) first = cell; else if (index == 1) second = cell; else if (index == 2) third = cell; else { fourth = cell; break; }
            index++;
        }

        // A pattern like A,B,A,B returns true; A,A,A,A does not, because the first two cells must
        // differ.
        return first == third && second == fourth && first != second;
    }

    /// <summary>
    /// Fires at most one projectile per `CastInterval()`, tried in priority order. The nearest
    /// `Enemy` opponent within `GetDecayRate()` comes first. Next is the nearest living non-allied
    /// `Seeker` within that range. Last, a `SeekingOrb` at a creature, only when the unit stands on
    /// a `TileKind.B` tile.
    /// </summary>
    private void TryShootProjectile(GameTime gameTime, List<Creature> creatures, TileMap map)
    {
        if (!IsMarked()) return;
        if (GetDecayRate() <= 0f) return;

        // `jumpHeight` only counts down after the mark and range checks pass, so the shot timer is
        // paused while those fail.
        jumpHeight -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (jumpHeight > 0f) return;
        if (isArmorBroken) return;
        // Non-host network sides return here after the countdown, so the timer still runs on
        // clients but only the host fires.
        GameNetwork network = GameSession.GetInstance()?.ActiveDialog; if (network != null && !network.IsHost) return;

        Enemy opponent = FindNearestOpponent(GetDecayRate());
        if (opponent != null)
        {
            Color boltColor = ElementSpread.ElementColor(GetPrimaryElement());
            Vector2 direction = opponent.Position - Position;
            if (direction != Vector2.Zero) direction.Normalize();
            // Offset the bolt origin outward along its direction so it starts at the sprite's edge.
            Vector2 origin = Position + direction * (System.Math.Max(width, height) * 0.3f);
            // The last argument is 2 in the high 32 bits plus the opponent's `Id`, the same form
            // the melee branch uses.
            long damage = AbsorbDamage(ModifyDamage(BaseDamage), out var isCritical, (2L << 32) + opponent.Id);
            ElementalBolt bolt = new ElementalBolt(origin, opponent, this, damage, 700f, GetPrimaryElement(), boltColor, isCritical);
            GameSession.GetInstance().ActiveLevel?.AddEffect(bolt);
            if (CanUseController) { Vector2 facing = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(opponent.Position.X, opponent.Position.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : opponent.Position - Position; AnimatedSprite.StartMoving(facing, 1.1f); }
            UpdateAura();
            jumpHeight = CastInterval();
            return;
        }

        List<Seeker> seekers = GameSession.GetInstance()?.HitTester?.Entries;
        if (seekers != null && seekers.Count > 0)
        {
            // The search starts at the range squared, so only seekers strictly inside range
            // qualify. A range of 300 gives 90000.
            Seeker nearestSeeker = null; var nearestDistance = (float)GetDecayRate() * (float)GetDecayRate();
            for (var index = 0; index < seekers.Count; index++)
            {
                Seeker seeker = seekers[index];
                if (seeker == null) continue;
                if (!seeker.IsAlive) continue;
                // Seekers on a team allied with this unit's `Lane` are skipped.
                if (AutoBuilder.AreAllies(seeker.Team, Lane)) continue;
                var distance = Vector2.DistanceSquared(Position, seeker.Position);
                if (distance < nearestDistance) { nearestDistance = distance; nearestSeeker = seeker; }
            }

            if (nearestSeeker != null)
            {
                Color boltColor = ElementSpread.ElementColor(GetPrimaryElement());
                Vector2 direction = nearestSeeker.Position - Position;
                if (direction != Vector2.Zero) direction.Normalize();
                Vector2 origin = Position + direction * (System.Math.Max(width, height) * 0.3f);
                // Seekers use the negated key built from their hash code.
                long damage = AbsorbDamage(ModifyDamage(BaseDamage), out var isCritical, -((2L << 32) + nearestSeeker.GetHashCode()));
                ElementalBolt bolt = new ElementalBolt(origin, nearestSeeker, this, damage, 700f, GetPrimaryElement(), boltColor, isCritical);
                GameSession.GetInstance().ActiveLevel?.AddEffect(bolt);
                if (CanUseController) { Vector2 facing = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(nearestSeeker.Position.X, nearestSeeker.Position.Y) - IsoGrid.WorldToScreen(Position.X, Position.Y) : nearestSeeker.Position - Position; AnimatedSprite.StartMoving(facing, 1.1f); }
                UpdateAura();
                jumpHeight = CastInterval();
                return;
            }
        }

        if (map?.Cells == null) return;

        var tileSize = map.GetTileSize();
        var tileX = (int)(Position.X / tileSize);
        var tileY = (int)(Position.Y / tileSize);
        var columns = map.Cells.GetLength(0);
        var rows = map.Cells.GetLength(1);
        // Positions outside the map grid return early, so `Cells` is never indexed out of bounds.
        if (tileX < 0 || tileY < 0 || tileX >= columns || tileY >= rows) return;
        if (map.Cells[tileX, tileY] != TileKind.B) return;

        Creature target = null;
        float bestDistance = (float)GetDecayRate() * (float)GetDecayRate();
        Vector2 origin2 = Position;

        var grid = GameSession.GetInstance().ActiveLevel?.GetSlotMap;
        // `ringRadius` is the range in cells, and the grid scan covers (2r+1)² cells. With r = 2
        // that is 25 cells, so the grid is used only when more than 25 creatures exist; otherwise
        // the linear scan is cheaper.
        int ringRadius = GetCellRange(GetDecayRate(), tileSize);
        int requiredArea = (2 * ringRadius + 1) * (2 * ringRadius + 1);

        if (grid != null && requiredArea < creatures.Count)
        {
            int centerX = (int)System.Math.Floor((double)(origin2.X / tileSize));
            int centerY = (int)System.Math.Floor((double)(origin2.Y / tileSize));
            for (int offsetX = -ringRadius; offsetX <= ringRadius; offsetX++)
            {
                for (int offsetY = -ringRadius; offsetY <= ringRadius; offsetY++)
                {
                    if (!grid.TryGetValue(new Microsoft.Xna.Framework.Point(centerX + offsetX, centerY + offsetY), out Creature tower)) continue;
                    if (!IsValidEnemy(tower) || tower.Vitality == null || !tower.Vitality.HasHealth()) continue;
                    Vector2 towerCenter = tower.Position + new Vector2(150f, 150f);
                    var distance = Vector2.DistanceSquared(origin2, towerCenter);
                    if (distance > bestDistance) continue;
                    // Only creatures at or inside the best distance get here. A strictly closer
                    // one wins, and at equal distance the higher `SpawnGroup` wins.
                    if (target == null || distance < bestDistance || tower.SpawnGroup > target.SpawnGroup) { bestDistance = distance; target = tower; }
                }
            }
        }
        else
        {
            foreach (Creature creature in creatures)
            {
                if (!IsValidEnemy(creature) || creature.Vitality == null || !creature.Vitality.HasHealth()) continue;
                Vector2 creatureCenter = creature.Position + new Vector2(150f, 150f);
                var distance = Vector2.DistanceSquared(origin2, creatureCenter);
                // In the list scan an equal distance replaces the current pick, so the last of
                // several equally near creatures is chosen.
                if (distance > bestDistance) continue;
                bestDistance = distance;
                target = creature;
            }
        }

        if (target == null) return;
        // The orb damage skips `AbsorbDamage`, so orbs never critical and no key is passed.
        var orbDamage = ModifyDamage(BaseDamage);
        SeekingOrb orb = new SeekingOrb(origin2, target.Vitality, this, orbDamage, 700f, false);
        GameSession.GetInstance().ActiveLevel?.AddHazard(orb);
        // The host also sends the shot to clients, using the target's tile point as the aim.
        if (network != null && network.IsHost && target.Vitality != null)
        {
            network.SendProjectileFire(origin2, target.Vitality.TilePoint(), orbDamage, 700f);
        }

        UpdateAura();
        jumpHeight = CastInterval();
    }

    /// <summary>
    /// Counts down per-frame visual timers, clamping each at zero. `activeEffects` uses `Scale` as
    /// remaining life. The lists are walked backwards so `RemoveAt` does not skip the next entry.
    /// </summary>
    private void TickTimers(GameTime gameTime)
    {
        if (hitFlashTimer > 0f)
        {
            hitFlashTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (hitFlashTimer < 0f) { hitFlashTimer = 0f; }
        }

        if (TintBlend > 0f)
        {
            TintBlend -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (TintBlend <= 0f)
            {
                TintBlend = 0f;
                // The dissipation radius is the larger dimension × 1.1 × `FervorMultiplier()` ×
                // sprite scale. With max dimension 50, multiplier 1 and scale 1, that is 55, and
                // the particles spread over 17.6. Bosses emit 20 particles, others 11.
                var radius = System.Math.Max(width, height) * 1.1f * FervorMultiplier() * (CanUseController ? AnimatedSprite.Scale : 1f);
                GameSession.GetInstance().GetParticleSystem().SpawnEnergyDissipation(Position, radius * 0.32f, AuraColor, GetIsBoss() ? 20 : 11);
            }
        }

        if (auraTimer > 0f)
        {
            auraTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (auraTimer < 0f) { auraTimer = 0f; }
        }

        for (var i = activeEffects.Count - 1; i >= 0; i--)
        {
            activeEffects[i].Scale -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (activeEffects[i].Scale > 0) continue;
            activeEffects.RemoveAt(i);
        }

        for (var i = attachments.Count - 1; i >= 0; i--)
        {
            attachments[i].Update(gameTime); if (attachments[i].IsExpired) attachments.RemoveAt(i);
        }
    }

    /// <summary>
    /// Sets one texture shared by every `Enemy`.
    /// </summary>
    public static void SetSprite(Texture2D texture) { sharedSprite = texture; }

    /// <summary>
    /// Skips path nodes within 30 units of the unit. It is called right after a rebuild, so the
    /// unit does not turn back to a node it already stands near.
    /// </summary>
    private void AdvancePathIndex()
    {
        while (pathIndex < Trail.Count &&
               Vector2.Distance(Position, Trail[pathIndex].Center) < 30)
        {
            pathIndex++;
        }
    }

    /// <summary>
    /// Straight-line check against `BaseRange`, inclusive at the boundary.
    /// </summary>
    private bool IsWithinRange(Vector2 point)
    {
        return Vector2.Distance(Position, point) <= BaseRange;
    }
}
