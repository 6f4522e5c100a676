/*
 * Runs one creature's per-frame behaviour: status timers, target selection, following waypoints,
 * recovering when stuck or oscillating, and attacking. Update is the entry point. Early in the
 * frame it works out IsAggroed, holdPosition and the command flags, then reuses them to decide on
 * movement and attacks later in the same frame. Path state lives in waypoints and pathStep;
 * PathFinder.FindPath or BuildPath replace it, and the movement step and AdvancePathIndex consume
 * it. RecentCells, Cell and SpawnTimer are shared by IsOscillating and the stuck-detection step.
 * Attacks inside Update run on AttackCooldown, while FireAtNearestTarget keeps its own
 * AbilityCooldown for ranged shots.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class Creature
    {
        // Main update method
        public void Update(GameTime gameTime, List<DamageZone> bots, DungeonMap map)
        {
            // A creature flagged IsDead2 only runs the single-argument Update overload, so it does
            // no movement, targeting or attacks this frame.
            if (this.IsDead2)
            {
                this.Update(gameTime);
                return;
            }

            // Frozen creatures still advance movement and timers, so hit flashes and effects keep
            // expiring, but they skip targeting, pathing and attacks.
            if (this.IsFrozen)
            {
                this.UpdateMovement(gameTime);
                this.UpdateTimers(gameTime);
                this.Update(gameTime);
                return;
            }

            this.UpdateMovement(gameTime);
            // Elapsed seconds for this frame; every timer in this method counts in seconds using
            // this value.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Bounce counts up toward MoveInterval and limits how often a new target or path is
            // chosen; it goes back to 0 whenever a chase path is started.
            this.Bounce += elapsed;
            this.RetargetTimer -= elapsed;
            this.UpdateScaling(gameTime);
            // IsAggroed is rebuilt from scratch each frame by the two proximity checks below, so
            // it never carries over from the previous frame.
            this.IsAggroed = false;
            this.UpdateTimedBuffs(gameTime);
            this.UpdateBurn(gameTime);

            // Periodically look for a target close by (but not on our own tile)
            if (this.RetargetTimer <= 0f)
            {
                // Tile coordinates come from dividing the pixel position by the tile size; with a
                // tile size of 32, a position of (100, 70) is tile (3, 2).
                Point currentTile = new Point((int)(this.Position.X / map.TileSize()), (int)(this.Position.Y / map.TileSize()));
                // The range is one tile, compared as a squared distance so no square root is
                // needed.
                float rangeSquared = (float)map.TileSize() * (float)map.TileSize();
                // When the enemy system provides a tile-to-zone dictionary, only the 3x3 block of
                // tiles around the creature is probed instead of scanning every bot.
                Dictionary<Point, DamageZone> occupiedTiles = global::Gameplay.MainGame.Instance().Enemies?.e();
                if (occupiedTiles != null)
                {
                    int tileX = (int)Math.Floor((double)(this.Position.X / map.TileSize()));
                    int tileY = (int)Math.Floor((double)(this.Position.Y / map.TileSize()));
                    DamageZone closest = null;
                    bool closestOnSameTile = false;
                    for (int dx = -1; dx <= 1; dx++)
                    {
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (occupiedTiles.TryGetValue(new Point(tileX + dx, tileY + dy), out DamageZone candidate) && this.IsValidTarget(candidate))
                            {
                                Point candidateTile = new Point((int)(candidate.Origin.X / map.TileSize()), (int)(candidate.Origin.Y / map.TileSize()));
                                bool sameTile = currentTile == candidateTile;
                                // A candidate qualifies if it shares our tile or its origin lies
                                // within one tile's distance.
                                if (sameTile || Vector2.DistanceSquared(this.Position, candidate.Origin) < rangeSquared)
                                {
                                    // Among qualifying candidates the smallest ticks value wins;
                                    // because the comparison is strict, the first one found keeps
                                    // a tie.
                                    if (closest == null || candidate.ticks < closest.ticks)
                                    {
                                        closest = candidate;
                                        closestOnSameTile = sameTile;
                                    }
                                }
                            }
                        }
                    }
                    // Only a winner on a neighbouring tile triggers aggro here; a same-tile target
                    // is handled by the own-tile check below. When nothing is found, RetargetTimer
                    // stays at or below zero, so the search repeats next frame instead of waiting
                    // three seconds.
                    if (closest != null && !closestOnSameTile)
                    {
                        this.IsAggroed = true;
                        this.RetargetTimer = 3f;
                    }
                }
                else
                {
                    // Without the dictionary, the bot list is scanned in order and the first valid
                    // bot within range decides; a valid bot on our own tile ends the scan without
                    // setting aggro.
                    foreach (DamageZone bot in bots)
                    {
                        if (this.IsValidTarget(bot))
                        {
                            Point botTile = new Point((int)(bot.Origin.X / map.TileSize()), (int)(bot.Origin.Y / map.TileSize()));
                            if (currentTile == botTile)
                                break;
                            if (Vector2.DistanceSquared(this.Position, bot.Origin) < rangeSquared)
                            {
                                this.IsAggroed = true;
                                this.RetargetTimer = 3f;
                                break;
                            }
                        }
                    }
                }
            }

            // A valid target standing on our own tile always aggroes
            Point ownTile = new Point((int)(this.Position.X / map.TileSize()), (int)(this.Position.Y / map.TileSize()));
            // This own-tile check runs every frame, independent of RetargetTimer.
            Dictionary<Point, DamageZone> occupied = global::Gameplay.MainGame.Instance().Enemies?.e();
            if (occupied != null)
            {
                if (occupied.TryGetValue(ownTile, out DamageZone occupant) && this.IsValidTarget(occupant))
                    this.IsAggroed = true;
            }
            else
            {
                foreach (DamageZone bot in bots)
                {
                    if (this.IsValidTarget(bot))
                    {
                        Point botTile = new Point((int)(bot.Origin.X / map.TileSize()), (int)(bot.Origin.Y / map.TileSize()));
                        if (ownTile == botTile)
                        {
                            this.IsAggroed = true;
                            break;
                        }
                    }
                }
            }

            // inBattle is true only while a battle object exists and its pbw flag is false; the
            // same test later ends Update early, so the movement and attack logic after it runs
            // only outside such a battle.
            bool inBattle = global::Gameplay.MainGame.Instance().ActiveBattle != null && !global::Gameplay.MainGame.Instance().ActiveBattle.pbw;
            if (!inBattle)
            {
                // Retargeting, target updates and element updates are skipped entirely during a
                // battle.
                this.RetargetCreature(gameTime, map);
                this.UpdateTarget(gameTime, bots, map);
                this.UpdateElement(gameTime);
            }

            if (this.IsHighlighted())
                this.EmitTrailParticles(elapsed);

            // Distance is measured to Host.Origin offset by (150, 150), and half a tile is
            // subtracted before comparing with AttackRange, so a host slightly beyond AttackRange
            // still counts as very close.
            bool selectedTargetVeryClose = this.Host != null && this.Host.GetRemaining() > 0L &&
                                           Vector2.Distance(this.Position, this.Host.Origin + new Vector2(150f, 150f)) - map.TileSize() * 0.5f <= this.AttackRange;
            // searchRange widens AttackRange by half the larger body dimension; with AttackRange
            // 40 and a 30x50 body it is 40 + 25 = 65.
            float searchRange = this.AttackRange + Math.Max(this.BodyWidth, this.BodyHeight) * 0.5f;

            // holdPosition blocks every path-based movement decision below and keeps the Drift
            // stuck timer at zero.
            bool holdPosition = selectedTargetVeryClose ||
                                (this.IsAggro && this.IsNearAnchor()) ||
                                (this.IsEngaged && this.Leader != null && this.Leader.HasHealth() &&
                                 Vector2.Distance(this.Position, this.Leader.Position) <= searchRange);

            if (this.OrderSlot >= 0 && !inBattle)
                this.UpdateScan(elapsed);

            // A FocusPoint is obeyed only by creatures with an order slot, or by any creature
            // while controls are enabled.
            bool shouldUsePetCommandTargetPath = this.FocusPoint.HasValue &&
                                                 (this.OrderSlot >= 0 || global::Gameplay.MainGame.Instance().AreControlsEnabled());

            // Target acquisition needs path-finding budget and a free creature: one that is not
            // aggro, not engaged, not holding and not following a commanded point.
            if (PathFinder.HasBudget() && !this.IsAggro && !this.IsEngaged && !holdPosition && !shouldUsePetCommandTargetPath)
            {
                // A new target is chosen in two cases: the creature has no host and Bounce has
                // reached MoveInterval, or it was just aggroed and its current host is not already
                // very close.
                if ((this.Host == null && this.Bounce >= this.MoveInterval) || (this.IsAggroed && !selectedTargetVeryClose))
                {
                    DamageZone best = this.ApplyItems(bots);
                    if (best != null)
                    {
                        this.Host = best;
                        // In a battle only Host is set and no path is built; outside one, FindPath
                        // is the fallback when BuildPath returns false.
                        if (!inBattle && !this.BuildPath(map, best.Origin, true))
                        {
                            this.waypoints = PathFinder.FindPath(this.Position, best.Origin, map, bots, this.OwnerId, this.waypoints);
                            this.pathStep = 0;
                        }
                        this.Bounce = 0f;
                    }
                }
            }

            // Animation, timers, status effects and the base update run before the battle check,
            // so they keep advancing during a battle.
            this.Animator.A(gameTime);
            this.UpdateTimers(gameTime);
            this.UpdateStatusEffects(gameTime);
            this.Update(gameTime);
            // Same condition as inBattle; everything after this point is skipped during an active
            // battle.
            if (global::Gameplay.MainGame.Instance().ActiveBattle != null && !global::Gameplay.MainGame.Instance().ActiveBattle.pbw)
                return;

            this.Aura()?.A(gameTime, bots);

            // Only BuffTimer is decremented here; ChannelTimer and DashTimer are not, and
            // AdvanceJump and UpdateDash are called with the elapsed time while those timers are
            // positive.
            if (this.BuffTimer > 0f)
                this.BuffTimer -= elapsed;
            if (this.ChannelTimer > 0f)
                this.AdvanceJump(elapsed);
            if (this.DashTimer > 0f)
                this.UpdateDash(elapsed, map);

            this.PlaceOnFreeTile(map);
            this.UpdateSpecialAbility(gameTime, bots, map);
            this.UpdateSpeech(gameTime);

            // Drift measures time spent not holding position; after 5 seconds it marks the
            // creature stuck, which lets the commanded-move and chase branches rebuild their
            // paths.
            if (!holdPosition)
            {
                this.Drift += elapsed;
                if (this.Drift >= 5f)
                {
                    this.IsStuck = true;
                    this.Drift = 0f;
                }
            }
            else
            {
                this.Drift = 0f;
                this.IsStuck = false;
            }

            // Host is dropped once it is gone or has nothing remaining, or once the path to it is
            // empty or finished.
            if (this.Host == null || this.Host.GetRemaining() <= 0L || this.waypoints.Count == 0 || this.pathStep >= this.waypoints.Count)
            {
                this.Host = null;
            }

            // chaseTarget is computed only on frames that could start a chase, so ApplyItems is
            // not called while the creature is busy, following, or still waiting for Bounce.
            DamageZone chaseTarget = PathFinder.HasBudget() && !this.IsAggro && !this.IsEngaged && !holdPosition &&
                                     !this.IsFollowing && !shouldUsePetCommandTargetPath && this.Bounce >= this.MoveInterval
                ? this.ApplyItems(bots)
                : null;

            // Bouncing back and forth between two tiles: pick the nearest target instead
            if (this.OrderSlot < 0 && !this.IsAggro && !this.IsEngaged && this.IsOscillating())
            {
                // While oscillating, IsStuck is cleared and SpawnTimer accumulates; after 1.5
                // seconds the nearest valid target with anything remaining is chosen by squared
                // distance.
                this.IsStuck = false;
                this.SpawnTimer += elapsed;
                if (this.SpawnTimer >= 1.5f && PathFinder.HasBudget())
                {
                    DamageZone nearestTarget = null;
                    float nearestDistance = float.MaxValue;

                    foreach (DamageZone bot in bots)
                    {
                        if (this.IsValidTarget(bot) && bot.GetRemaining() > 0L)
                        {
                            float distance = Vector2.DistanceSquared(this.Position, bot.Origin);
                            if (distance < nearestDistance)
                            {
                                nearestDistance = distance;
                                nearestTarget = bot;
                            }
                        }
                    }

                    if (nearestTarget != null)
                    {
                        this.Host = nearestTarget;
                        this.waypoints = PathFinder.FindPath(this.Position, nearestTarget.Origin, map, bots, this.OwnerId, this.waypoints);
                        this.pathStep = 0;
                        this.SpawnTimer = 0f;
                        this.IsFollowing = true;
                    }
                    // RecentCells is emptied even when no target is found, so IsOscillating
                    // returns false until four new cells have been recorded.
                    this.RecentCells.Clear();
                }
                // Oscillating frames always return here, skipping commanded moves, waypoint
                // movement, cell tracking and all attacks for this frame.
                return;
            }

            // Commanded move to a specific point
            if (shouldUsePetCommandTargetPath && !this.IsAggro && !this.IsEngaged && !holdPosition)
            {
                // Check if we're close enough to the target position
                if (Vector2.DistanceSquared(this.Position, this.FocusPoint.Value) <= (float)map.TileSize() * (float)map.TileSize())
                {
                    // Arriving within one tile ends the command. IsStuck is set, and Bounce is set
                    // to MoveInterval so the acquisition checks, which need Bounce at or above
                    // MoveInterval, pass right away.
                    this.FocusPoint = null;
                    this.Host = null;
                    this.IsStuck = true;
                    this.Bounce = this.MoveInterval;
                }
                else if (this.OrderSlot >= 0 &&
                         (this.waypoints.Count == 0 || this.pathStep >= this.waypoints.Count || this.IsStuck) &&
                         this.BuildPath(map, this.FocusPoint.Value, false))
                {
                    // The path is rebuilt only when it is empty, finished or stuck. Creatures with
                    // an order slot try BuildPath first, and this branch runs only when BuildPath
                    // succeeds.
                    this.Host = null;
                    this.IsFollowing = false;
                    this.IsStuck = false;
                }
                else if (PathFinder.HasBudget() &&
                         (this.waypoints.Count == 0 || this.pathStep >= this.waypoints.Count || this.IsStuck))
                {
                    // The 1.5-second PathPause is set only for ordered creatures that fall back to
                    // FindPath.
                    if (this.OrderSlot >= 0)
                        this.PathPause = 1.5f;
                    this.Host = null;
                    this.IsFollowing = false;
                    this.waypoints = PathFinder.FindPath(this.Position, this.FocusPoint.Value, map, bots, this.OwnerId, this.waypoints);
                    this.pathStep = 0;
                    // AdvancePathIndex drops leading waypoints within 30 pixels, so the creature
                    // does not walk back to the start of the new path.
                    this.AdvancePathIndex();
                    this.IsStuck = false;
                    // An empty result means no route was found, so the command is abandoned rather
                    // than retried every frame.
                    if (this.waypoints.Count == 0)
                        this.FocusPoint = null;
                }
            }

            // Chase the selected target, refreshing the path when it no longer ends near it
            if (!this.IsAggro && !this.IsEngaged && !holdPosition && chaseTarget != null && !this.IsFollowing && this.Bounce >= this.MoveInterval)
            {
                // The destination is the centre of the target's tile; with a tile size of 32, an
                // origin of (100, 70) gives tile (3, 2) and destination (112, 80).
                Point targetTile = new Point((int)(chaseTarget.Origin.X / map.TileSize()), (int)(chaseTarget.Origin.Y / map.TileSize()));
                Vector2 destination = new Vector2((float)(targetTile.X * map.TileSize() + map.TileSize() / 2), (float)(targetTile.Y * map.TileSize() + map.TileSize() / 2));
                this.Host = chaseTarget;

                // The current path is kept when it still has steps, its last waypoint is within
                // one tile of that centre, and the creature is not stuck.
                bool pathStillValid = this.waypoints.Count != 0 && this.pathStep < this.waypoints.Count &&
                                      !(Vector2.Distance(destination, this.waypoints[this.waypoints.Count - 1].Center) > map.TileSize()) &&
                                      !this.IsStuck;
                if (!pathStillValid)
                {
                    // A rebuilt path heads for the target's origin itself, not its tile centre.
                    destination = chaseTarget.Origin;
                    if (!this.BuildPath(map, destination, true))
                    {
                        this.waypoints = PathFinder.FindPath(this.Position, destination, map, bots, this.OwnerId, this.waypoints);
                    }
                    this.pathStep = 0;
                    this.AdvancePathIndex();
                    this.IsStuck = false;
                }
                // Bounce is reset whether or not the path was rebuilt, so the next chase check
                // waits another MoveInterval.
                this.Bounce = 0f;
            }

            bool reachedAttackTargetItem = false;
            if (!this.IsAggro && !this.IsEngaged && this.Host != null && this.Host.GetRemaining() > 0L)
            {
                // The host is treated as a circle of half a tile around Origin plus that radius,
                // and the creature counts as arrived when the gap to its edge is at most 80% of
                // AttackRange. With tile size 32 and AttackRange 50, it stops within 16 + 40 = 56
                // pixels of that centre.
                float targetRadius = map.TileSize() * 0.5f;
                Vector2 targetCenter = this.Host.Origin + new Vector2(targetRadius, targetRadius);
                reachedAttackTargetItem = Vector2.Distance(this.Position, targetCenter) - targetRadius <= this.AttackRange * 0.8f;
            }

            // Walking along waypoints is blocked while CooldownTimer is positive and once the host
            // has been reached.
            if (!reachedAttackTargetItem && this.CooldownTimer <= 0f && this.waypoints.Count > 0 && this.pathStep < this.waypoints.Count)
            {
                // Waypoints within 5 pixels count as reached and are skipped before a direction is
                // chosen.
                while (this.pathStep < this.waypoints.Count && Vector2.Distance(this.Position, this.waypoints[this.pathStep].Center) < 5f)
                {
                    this.pathStep++;
                }

                if (this.pathStep < this.waypoints.Count)
                {
                    Vector2 dir = this.waypoints[this.pathStep].Center - this.Position;
                    float distToWaypoint = dir.Length();
                    if (distToWaypoint >= 1f)
                    {
                        dir.Normalize();
                        // FlameDasher creatures move 3.2 times faster while DashBoostTimer is
                        // positive.
                        float dashSpeedMul = (this.Special2() == SpecialType.FlameDasher && this.DashBoostTimer > 0f) ? 3.2f : 1f;
                        float moveSpeed = this.MoveSpeed * this.SpeedFactor() * dashSpeedMul;
                        float maxMove = moveSpeed * elapsed;
                        // When the waypoint is within one frame's step plus 2 pixels, the creature
                        // snaps onto it and moves to the next, so it does not overshoot. With
                        // speed 100 and 0.016 seconds elapsed, maxMove is 1.6, so it snaps within
                        // 3.6 pixels.
                        if (distToWaypoint < maxMove + 2f)
                        {
                            this.Position = this.waypoints[this.pathStep].Center;
                            this.pathStep++;
                        }
                        else
                        {
                            this.Position += dir * MathF.Min(maxMove, distToWaypoint);
                        }
                    }
                }
            }

            // Idle creatures without an order slot pick a new path when theirs runs out; which
            // kind of target they pick alternates with IsFollowing.
            if (this.OrderSlot < 0 && PathFinder.HasBudget() && !this.IsAggro && !this.IsEngaged)
            {
                if (this.waypoints.Count == 0 || this.pathStep >= this.waypoints.Count)
                {
                    // When not following, the creature heads for the nearest valid bot that has
                    // something remaining, whose Status.myh differs from LocalizedText.aHn() and
                    // whose ncm flag is false, and then sets IsFollowing.
                    if (!this.IsFollowing)
                    {
                        DamageZone selectedEnemy = null;
                        float selectedDistance = float.MaxValue;
                        foreach (DamageZone bot in bots)
                        {
                            if (bot.GetRemaining() > 0L && !(bot.Status.myh == global::Localization.LocalizedText.aHn()) && !bot.Status.ncm && this.IsValidTarget(bot))
                            {
                                float dist = Vector2.DistanceSquared(this.Position, bot.Origin);
                                if (dist < selectedDistance)
                                {
                                    selectedDistance = dist;
                                    selectedEnemy = bot;
                                }
                            }
                        }

                        if (selectedEnemy != null)
                        {
                            this.waypoints = PathFinder.FindPath(this.Position, selectedEnemy.Origin, map, bots, this.OwnerId, this.waypoints);
                            this.pathStep = 0;
                            this.IsFollowing = true;
                            this.IsStuck = false;
                        }
                    }
                    else
                    {
                        // When following, the creature heads for the nearest bot whose Status.myh
                        // equals LocalizedText.aHn() and clears IsFollowing, so the next exhausted
                        // path switches back.
                        DamageZone selectedTarget = null;
                        float selectedDistance = float.MaxValue;
                        foreach (DamageZone bot in bots)
                        {
                            if (bot.Status != null && bot.Status.myh == global::Localization.LocalizedText.aHn() && bot.GetRemaining() > 0L && this.IsValidTarget(bot))
                            {
                                float dist = Vector2.DistanceSquared(this.Position, bot.Origin);
                                if (dist < selectedDistance)
                                {
                                    selectedDistance = dist;
                                    selectedTarget = bot;
                                }
                            }
                        }

                        if (selectedTarget != null)
                        {
                            this.waypoints = PathFinder.FindPath(this.Position, selectedTarget.Origin, map, bots, this.OwnerId, this.waypoints);
                            this.pathStep = 0;
                            this.IsFollowing = false;
                            this.IsStuck = false;
                        }
                    }
                }
            }

            // The current tile is recorded for oscillation and stuck detection.
            var newPoint = new Point((int)(this.Position.X / map.TileSize()), (int)(this.Position.Y / map.TileSize()));

            // RecentCells holds at most 10 entries and only gains one when the tile changes, so
            // consecutive entries always differ.
            if (this.RecentCells.Count >= 10)
                this.RecentCells.Dequeue();
            if (this.RecentCells.Count == 0 || this.RecentCells.Last() != newPoint)
                this.RecentCells.Enqueue(newPoint);

            // SpawnTimer measures time spent on one tile; it is shared with the oscillation branch
            // above and resets whenever the creature is aggro or engaged.
            if (this.IsAggro || this.IsEngaged)
            {
                this.SpawnTimer = 0f;
            }
            else if (newPoint == this.Cell)
            {
                this.SpawnTimer += elapsed;
                // After 5 seconds on the same tile, a fresh path is requested toward Host, or
                // toward the creature's own position when there is no host.
                if (this.SpawnTimer >= 5f && PathFinder.HasBudget())
                {
                    // Path is stuck
                    Vector2 dest = this.Host?.Origin ?? this.Position;
                    this.waypoints = PathFinder.FindPath(this.Position, dest, map, bots, this.OwnerId, this.waypoints);
                    // If that path is empty, a free creature without an order slot falls back to
                    // the nearest valid bot that has something remaining and whose Status.myh
                    // differs from LocalizedText.aHn().
                    if (this.waypoints.Count == 0 && !this.IsFollowing && this.OrderSlot < 0)
                    {
                        DamageZone backupTarget = null;
                        float backupDistance = float.MaxValue;
                        foreach (DamageZone bot in bots)
                        {
                            if (bot.GetRemaining() > 0L && !(bot.Status.myh == global::Localization.LocalizedText.aHn()) && this.IsValidTarget(bot))
                            {
                                float dist = Vector2.DistanceSquared(this.Position, bot.Origin);
                                if (dist < backupDistance)
                                {
                                    backupDistance = dist;
                                    backupTarget = bot;
                                }
                            }
                        }
                        if (backupTarget != null)
                        {
                            this.Host = backupTarget;
                            this.waypoints = PathFinder.FindPath(this.Position, backupTarget.Origin, map, bots, this.OwnerId, this.waypoints);
                            this.IsFollowing = true;
                        }
                    }
                    this.pathStep = 0;
                    this.SpawnTimer = 0f;
                }
            }
            else
            {
                // Moving to a new tile records it in Cell and restarts the stuck timer.
                this.Cell = newPoint;
                this.SpawnTimer = 0f;
            }

            // AttackCooldown keeps falling below zero, so if no attack fires, the attempts below
            // are retried every frame until one succeeds.
            this.AttackCooldown -= elapsed;
            if (this.AttackCooldown <= 0f)
            {
                // Attacks are tried in a fixed order and each one that fires returns, so at most
                // one fires per frame; on that frame FireAtNearestTarget and the final status
                // update are skipped.
                if (this.CanEmpowerAttack && this.IsNearAnchor() && this.CooldownTimer <= 0f && !this.IsInvulnerable && global::Gameplay.MainGame.Instance().IsTrackingEnabled())
                {
                    // This branch computes no damage value; it triggers the game's detonation,
                    // plays a hit sound, faces the anchor and uses the physical rating as its
                    // cooldown.
                    global::Gameplay.MainGame.Instance().TriggerDetonation(this);
                    global::Gameplay.Hero.PlayHitSound(this.Anchor, 0.5f);
                    if (this.HasSprite())
                    {
                        // Camera.lxv chooses between a direction built from Camera.a of both
                        // points and the plain world-space difference; every facing below makes
                        // the same choice.
                        Vector2 dir = Camera.lxv
                            ? Camera.a(this.Anchor.X, this.Anchor.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : this.Anchor - this.Position;
                        this.Controller.PlayRandomClipFacing(dir, 1.1f);
                    }
                    this.TickAbility(this.Anchor);
                    this.AttackCooldown = this.GetPhysicalRating();
                    return;
                }

                // Special Attack (Bot -> Player)
                if (this.IsAggro && this.EmpowerCooldown <= 0f && this.IsHidden2() && this.SlowFactor() > 0f && !this.IsInvulnerable &&
                    Vector2.Distance(this.Position, this.Anchor) <= this.SlowFactor())
                {
                    // ModifyDamage returns the raw roll and reports a crit through isCrit;
                    // ScaleCostForEnemies then gives the amount dealt, while the floating text
                    // shows the raw roll.
                    long rngRaw = this.ModifyDamage(this.Attack, out bool isCrit, 12884901888L);
                    long dmg = this.ScaleCostForEnemies(rngRaw);

                    // The projectile colour is halfway between the element colour and a fixed
                    // pink.
                    Color bulletColor = Color.Lerp(global::Gameplay.C.a(this.PrimaryElement()), new Color(255, 130, 200), 0.5f);
                    Vector2 dir = this.Anchor - this.Position;
                    if (dir != Vector2.Zero) dir.Normalize();
                    // Effects start 30% of the larger body dimension from the centre toward the
                    // anchor; a zero direction keeps them at the centre.
                    Vector2 particleStart = this.Position + (dir * (Math.Max(this.BodyWidth, this.BodyHeight) * 0.3f));

                    bool ricocheted = false;
                    // ImplosionEffects.Spawn is tried only for dormant creatures without an
                    // Ability once the world is ready; when it returns true, the direct damage and
                    // effects below are skipped.
                    if (this.Ability == null && this.IsDormant && global::Gameplay.MainGame.Instance().IsWorldReady())
                    {
                        ricocheted = global::Boss.ImplosionEffects.Spawn(this, particleStart, dmg, rngRaw, isCrit, bulletColor);
                    }

                    if (!ricocheted)
                    {
                        // Damage goes to the Ability when there is one and its F() returns false,
                        // to the Hero when the creature is dormant, and otherwise to the active
                        // battle at SlotIndex.
                        if (this.Ability != null)
                        {
                            if (!this.Ability.F()) this.Ability.b(dmg);
                        }
                        else if (this.IsDormant)
                        {
                            global::Gameplay.MainGame.Instance().Hero?.TakeDamage(dmg, this, null);
                            this.ApplySpiritDrain(dmg);
                        }
                        else
                        {
                            global::Gameplay.MainGame.Instance().ActiveBattle?.a(this.SlotIndex, dmg);
                        }

                        ParticleSystem vx = global::Gameplay.MainGame.Instance().Particles();
                        vx?.SpawnTracerLine(particleStart, this.Anchor, bulletColor, 26);
                        vx?.SpawnGlowingExplosionParticles(particleStart, 4, bulletColor, 0.5f);
                        vx?.SpawnGlowingExplosionParticles(this.Anchor, 8, bulletColor, 0.8f);

                        if (isCrit)
                        {
                            this.UpdateLevelLabels();
                            global::Gameplay.Ui.FloatingText.A(this.DamageLabel, '\0', rngRaw, this.Anchor + new Vector2(0f, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true);
                        }
                    }

                    if (this.HasSprite())
                    {
                        Vector2 sDir = Camera.lxv
                            ? Camera.a(this.Anchor.X, this.Anchor.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : this.Anchor - this.Position;
                        this.Controller.PlayRandomClipFacing(sDir, 1.1f);
                    }
                    this.TickAbility(this.Anchor);
                    // Ranged special attacks use the magic rating as their cooldown, while the
                    // other attack branches use the physical rating.
                    this.AttackCooldown = this.GetMagicRating();
                    return;
                }

                // Standard Attack
                if (this.IsNearAnchor() && this.EmpowerCooldown <= 0f && this.CooldownTimer <= 0f)
                {
                    // In the standard attack the Ability receives the unscaled roll; only the Hero
                    // and battle routes go through ScaleCostForEnemies.
                    long rngRaw = this.ModifyDamage(this.Attack, out bool isCrit, 12884901888L);

                    if (this.Ability != null)
                    {
                        if (!this.Ability.F()) this.Ability.b(rngRaw);
                    }
                    else
                    {
                        long dmg = this.ScaleCostForEnemies(rngRaw);
                        if (this.IsDormant)
                        {
                            global::Gameplay.MainGame.Instance().Hero?.TakeDamage(dmg, this, null);
                            // Empowered dormant creatures also pass the same damage to
                            // BossAttacks.A.
                            if (this.IsEmpowered()) global::Boss.BossAttacks.A(dmg);
                            this.ApplySpiritDrain(dmg);
                        }
                        else
                        {
                            global::Gameplay.MainGame.Instance().ActiveBattle?.a(this.SlotIndex, dmg);
                        }
                    }

                    if (isCrit)
                    {
                        this.UpdateLevelLabels();
                        global::Gameplay.Ui.FloatingText.A(this.DamageLabel, '\0', rngRaw, this.Anchor + new Vector2(0f, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true);
                    }

                    global::Gameplay.Hero.PlayHitSound(this.Anchor, 0.7f);
                    if (this.HasSprite())
                    {
                        Vector2 dir = Camera.lxv
                            ? Camera.a(this.Anchor.X, this.Anchor.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : this.Anchor - this.Position;
                        this.Controller.PlayRandomClipFacing(dir, 1.1f);
                    }
                    this.TickAbility(this.Anchor);
                    this.AttackCooldown = this.GetPhysicalRating();
                    return;
                }

                // With no anchor attack available, the creature attacks a DamageZone found by
                // FindNearestTarget, and if there is none, a monster within searchRange.
                var enemy = this.FindNearestTarget(bots, map);
                if (enemy != null)
                {
                    Vector2 enemyCenter = enemy.Origin + new Vector2(150f, 150f);
                    float skinDamage = 0f;
                    // Cursed creatures lose a share of Attack equal to 0.1 plus one hundredth of
                    // Status.l(), clamped to 0–30%. With l() at 5 and Attack 200 the share is
                    // 0.15, so 30 is subtracted, leaving 170.
                    if (this.IsCursed)
                    {
                        float skinPercent = MathHelper.Clamp(0.1f + (enemy.Status.l() * 0.01f), 0f, 0.3f);
                        skinDamage = this.Attack * skinPercent;
                    }
                    long dmg = this.ScaleCostForEnemies(this.ModifyDamage(this.ApplyDamageModifiers(this.Attack - (long)skinDamage), out bool isCrit, 4294967296L + (enemy.Status?.mxv ?? 0)));
                    enemy.Drain(dmg, this);
                    if (isCrit)
                    {
                        // The label uses Status.mxv, or -1 when the zone has no status.
                        int layer = enemy.Status?.mxv ?? -1;
                        global::Gameplay.Ui.FloatingText.A($"{this.Id()}{global::Localization.LocalizedText.bZ()}{layer}{global::Localization.LocalizedText.aHO()}", '\0', dmg, enemyCenter + new Vector2(0f, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true);
                    }

                    // BonusDamagePercent is passed to Status.F as a fraction, so 25 becomes 0.25.
                    if (this.BonusDamagePercent > 0)
                    {
                        enemy.Status?.F(this.BonusDamagePercent / 100f);
                    }

                    // Creatures with a non-negative OwnerId also call ResetSpeed on the game.
                    if (this.OwnerId >= 0)
                    {
                        global::Gameplay.MainGame.Instance().ResetSpeed();
                    }
                    global::Gameplay.Hero.PlayHitSound(enemyCenter, 0.6f);
                    if (this.HasSprite())
                    {
                        Vector2 dir = Camera.lxv
                            ? Camera.a(enemyCenter.X, enemyCenter.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : enemyCenter - this.Position;
                        this.Controller.PlayRandomClipFacing(dir, 1.1f);
                    }
                    this.ApplySpiritDrain(dmg);
                    this.TickAbility(enemyCenter);
                    this.AttackCooldown = this.GetPhysicalRating();
                    return;
                }

                // Monsters are searched within searchRange, which includes half the body size.
                Creature monster = this.FindNearestMonster(searchRange);
                if (monster != null)
                {
                    long dmg = this.ScaleCostForEnemies(this.ModifyDamage(this.ApplyDamageModifiers(this.Attack), out bool isCrit, 8589934592L + monster.Id()));
                    // The monster takes damage in this creature's primary element, and then
                    // ReflectDamage is called on it with this creature and the same damage.
                    monster.TakeDamage(dmg, this.PrimaryElement(), null, false, null, 1f, isCrit, this, false);
                    monster.ReflectDamage(this, dmg);
                    if (this.Special2() == SpecialType.FlameDasher)
                    {
                        // FlameDasher creatures also spread burn from the monster they hit.
                        this.SpreadBurn(monster, dmg);
                    }
                    this.ApplySpiritDrain(dmg);
                    global::Gameplay.Hero.PlayHitSound(monster.Position, 0.5f);
                    if (this.HasSprite())
                    {
                        Vector2 dir = Camera.lxv
                            ? Camera.a(monster.Position.X, monster.Position.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : monster.Position - this.Position;
                        this.Controller.PlayRandomClipFacing(dir, 1.1f);
                    }
                    this.TickAbility(monster.Position);
                    this.AttackCooldown = this.GetPhysicalRating();
                    return;
                }
            }

            // Reached only when no attack branch returned, which includes every frame where
            // AttackCooldown is still positive.
            this.FireAtNearestTarget(gameTime, bots, map);
            if (this.IsStunned() && this.Aura() != null)
            {
                this.Aura().A(gameTime, bots);
            }
            this.UpdateStatusEffects(gameTime);
        }

        private bool IsOscillating()
        {
            // Oscillation means the four oldest cells in RecentCells alternate between two tiles,
            // A, B, A, B with A different from B, for example (3, 4), (4, 4), (3, 4), (4, 4).
            if (RecentCells.Count < 4) return false;
            Point p1 = default, p2 = default, p3 = default, p4 = default;
            int i = 0;
            // A queue enumerates from its oldest entry, so p1 is the oldest, and the loop stops
            // after the fourth entry.
            foreach (var p in RecentCells)
            {
                if (i == 0) p1 = p;
                else if (i == 1) p2 = p;
                else if (i == 2) p3 = p;
                else { p4 = p; break; }
                i++;
            }
            return p1 == p3 && p2 == p4 && p1 != p2;
        }

        private void FireAtNearestTarget(GameTime gameTime, List<DamageZone> bots, DungeonMap map)
        {
            // Ranged fire requires IsHidden2 and a positive SlowFactor, and SlowFactor is also the
            // range for every target type below. Both checks come before the cooldown decrement,
            // so AbilityCooldown does not tick while either fails.
            if (!this.IsHidden2())
                return;
            if (this.SlowFactor() <= 0f)
                return;

            this.AbilityCooldown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.AbilityCooldown > 0f)
                return;
            // Invulnerability is checked after the decrement, so the cooldown keeps counting down
            // while the creature is invulnerable.
            if (this.IsInvulnerable)
                return;

            global::Gameplay.Ui.Battle battle = global::Gameplay.MainGame.Instance()?.ActiveBattle;
            // There is no ranged fire during a battle whose pbw flag is false; with pbw true, the
            // beam below is also passed to the battle.
            if (battle != null && !battle.pbw)
                return;

            // Nearest monster gets a projectile
            Creature monster = this.FindNearestMonster(this.SlowFactor());
            // Targets are tried in order: nearest monster, then nearest hazard, then a beam; each
            // success sets AbilityCooldown to the magic rating.
            if (monster != null)
            {
                Color projectileColor = global::Gameplay.C.a(this.PrimaryElement());
                Vector2 dir = monster.Position - this.Position;
                if (dir != Vector2.Zero) dir.Normalize();
                Vector2 start = this.Position + dir * (Math.Max(this.BodyWidth, this.BodyHeight) * 0.3f);
                long damage = this.ModifyDamage(this.ApplyDamageModifiers(this.Attack), out bool isCrit, 8589934592L + monster.Id());
                // Projectiles get a speed of 700 and are handed to the enemy system through
                // Enemies.A.
                global::Boss.P projectile = new global::Boss.P(start, monster, this, damage, 700f, this.PrimaryElement(), projectileColor, isCrit);
                global::Gameplay.MainGame.Instance().Enemies?.A(projectile);
                if (this.HasSprite())
                {
                    Vector2 faceDir = Camera.lxv
                        ? Camera.a(monster.Position.X, monster.Position.Y) - Camera.a(this.Position.X, this.Position.Y)
                        : monster.Position - this.Position;
                    this.Controller.PlayRandomClipFacing(faceDir, 1.1f);
                }
                this.TickAbility(monster.Position);
                this.AbilityCooldown = this.GetMagicRating();
                return;
            }

            // Otherwise the nearest hazard in range
            List<global::Gameplay.J> hazards = global::Gameplay.MainGame.Instance()?.cursor?.a();
            if (hazards != null && hazards.Count > 0)
            {
                global::Gameplay.J closestHazard = null;
                // closestDistance starts at the squared range, so only hazards strictly inside
                // range are accepted.
                float closestDistance = this.SlowFactor() * this.SlowFactor();
                for (int i = 0; i < hazards.Count; i++)
                {
                    global::Gameplay.J hazard = hazards[i];
                    // A hazard must pass b() and must not match BossTrigger.A for this creature's
                    // OwnerId.
                    if (hazard != null && hazard.b() && !global::Gameplay.Ui.BossTrigger.A(hazard.C(), this.OwnerId))
                    {
                        float distance = Vector2.DistanceSquared(this.Position, hazard.hho);
                        if (distance < closestDistance)
                        {
                            closestDistance = distance;
                            closestHazard = hazard;
                        }
                    }
                }

                if (closestHazard != null)
                {
                    Color projectileColor = global::Gameplay.C.a(this.PrimaryElement());
                    Vector2 dir = closestHazard.hho - this.Position;
                    if (dir != Vector2.Zero) dir.Normalize();
                    Vector2 start = this.Position + dir * (Math.Max(this.BodyWidth, this.BodyHeight) * 0.3f);
                    long damage = this.ModifyDamage(this.ApplyDamageModifiers(this.Attack), out bool isCrit, -(8589934592L + closestHazard.GetHashCode()));
                    global::Boss.P projectile = new global::Boss.P(start, closestHazard, this, damage, 700f, this.PrimaryElement(), projectileColor, isCrit);
                    global::Gameplay.MainGame.Instance().Enemies?.A(projectile);
                    if (this.HasSprite())
                    {
                        Vector2 faceDir = Camera.lxv
                            ? Camera.a(closestHazard.hho.X, closestHazard.hho.Y) - Camera.a(this.Position.X, this.Position.Y)
                            : closestHazard.hho - this.Position;
                        this.Controller.PlayRandomClipFacing(faceDir, 1.1f);
                    }
                    this.TickAbility(closestHazard.hho);
                    this.AbilityCooldown = this.GetMagicRating();
                    return;
                }
            }

            // Finally a beam at the nearest target, only from the right kind of tile
            if (map == null || map.Tiles2 == null)
                return;

            // The beam is fired only when the creature's own tile lies inside the grid and is of
            // kind Tile.B.
            int tileSize = map.TileSize();
            int tileX = (int)(this.Position.X / tileSize);
            int tileY = (int)(this.Position.Y / tileSize);
            int columns = map.Tiles2.GetLength(0);
            int rows = map.Tiles2.GetLength(1);
            if (tileX < 0 || tileY < 0 || tileX >= columns || tileY >= rows)
                return;
            if (map.Tiles2[tileX, tileY] != Tile.B)
                return;

            DamageZone target = null;
            float bestDistance = this.SlowFactor() * this.SlowFactor();
            Vector2 origin = this.Position;
            Dictionary<Point, DamageZone> occupiedTiles = global::Gameplay.MainGame.Instance().Enemies?.e();
            // span is the search radius in cells, and (2 × span + 1)² cells would be probed. With
            // span 2 that is 25 cells, so the grid lookup is used only when there are more than 25
            // bots; otherwise the list is scanned.
            int span = this.CalculateCellSpan(this.SlowFactor(), tileSize);
            int cellCount = (2 * span + 1) * (2 * span + 1);

            if (occupiedTiles != null && cellCount < bots.Count)
            {
                int centerX = (int)Math.Floor((double)(origin.X / tileSize));
                int centerY = (int)Math.Floor((double)(origin.Y / tileSize));
                for (int dx = -span; dx <= span; dx++)
                {
                    for (int dy = -span; dy <= span; dy++)
                    {
                        if (occupiedTiles.TryGetValue(new Point(centerX + dx, centerY + dy), out DamageZone candidate) &&
                            this.IsValidTarget(candidate) && candidate.Status != null && candidate.Status.W())
                        {
                            // Distance is measured to the candidate's origin offset by (150, 150),
                            // as in the other zone-centre calculations.
                            Vector2 candidateCenter = candidate.Origin + new Vector2(150f, 150f);
                            float distance = Vector2.DistanceSquared(origin, candidateCenter);
                            if (distance <= bestDistance)
                            {
                                // In the grid search, a candidate at equal distance also replaces
                                // the current target when its ticks value is higher.
                                if (target == null || distance < bestDistance || candidate.ticks > target.ticks)
                                {
                                    bestDistance = distance;
                                    target = candidate;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (DamageZone candidate in bots)
                {
                    if (this.IsValidTarget(candidate) && candidate.Status != null && candidate.Status.W())
                    {
                        Vector2 candidateCenter = candidate.Origin + new Vector2(150f, 150f);
                        float distance = Vector2.DistanceSquared(origin, candidateCenter);
                        // In the list scan the comparison includes equality, so of two equally
                        // distant candidates the later one wins.
                        if (distance <= bestDistance)
                        {
                            bestDistance = distance;
                            target = candidate;
                        }
                    }
                }
            }

            if (target == null)
                return;

            // Beam damage does not go through ModifyDamage, so no crit is rolled for it.
            long beamDamage = this.ApplyDamageModifiers(this.Attack);
            global::Boss.o beam = new global::Boss.o(origin, target.Status, this, beamDamage, 700f, false);
            global::Gameplay.MainGame.Instance().Enemies?.A(beam);
            // During a battle with pbw set, the battle also receives the beam's origin, target,
            // damage and speed.
            if (battle != null && battle.pbw && target.Status != null)
            {
                battle.A(origin, target.Status.a(), beamDamage, 700f);
            }
            // TickAbility gets null here, while the other attacks pass a target position.
            this.TickAbility(null);
            this.AbilityCooldown = this.GetMagicRating();
        }

        private void UpdateTimers(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // hitFlashTimer and Cooldown are clamped at zero; DissipateTimer also fires a one-off
            // effect when it runs out.
            if (this.hitFlashTimer > 0f)
            {
                this.hitFlashTimer -= elapsed;
                if (this.hitFlashTimer < 0f)
                    this.hitFlashTimer = 0f;
            }

            if (this.DissipateTimer > 0f)
            {
                this.DissipateTimer -= elapsed;
                if (this.DissipateTimer <= 0f)
                {
                    this.DissipateTimer = 0f;
                    // The effect size is 1.1 times the larger body dimension, scaled by the stack
                    // bonus and the sprite scale. A 40x60 body with bonus 1 and no sprite gives
                    // 66, and 66 × 0.32 = 21.12 is passed on; stunned creatures get 20 particles
                    // instead of 11.
                    float size = Math.Max(this.BodyWidth, this.BodyHeight) * 1.1f * this.GetStackBonus() * (this.HasSprite() ? this.Controller.Scale() : 1f);
                    global::Gameplay.MainGame.Instance().Particles().SpawnEnergyDissipation(this.Position, size * 0.32f, this.AuraColor, this.IsStunned() ? 20 : 11);
                }
            }

            if (this.Cooldown > 0f)
            {
                this.Cooldown -= elapsed;
                if (this.Cooldown < 0f)
                    this.Cooldown = 0f;
            }

            // Both lists are walked backwards so RemoveAt does not skip the element that moves
            // into the freed index; for debuffs, Scale is treated as remaining seconds.
            for (int i = this.ActiveDebuffs.Count - 1; i >= 0; i--)
            {
                this.ActiveDebuffs[i].Scale -= elapsed;
                if (this.ActiveDebuffs[i].Scale <= 0f)
                {
                    this.ActiveDebuffs.RemoveAt(i);
                }
            }

            for (int i = this.ActiveEffects.Count - 1; i >= 0; i--)
            {
                // Each effect is updated first and removed afterwards once its C() returns true.
                this.ActiveEffects[i].A(gameTime);
                if (this.ActiveEffects[i].C())
                {
                    this.ActiveEffects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The texture goes into a static field, so it applies to every creature at once.
        /// </summary>
        public static void SetSharedTexture(Texture2D texture) { SharedSprite = texture; }

        private void AdvancePathIndex()
        {
            // Skip waypoints that are too close (within 30 pixels)
            while (pathStep < waypoints.Count && Vector2.Distance(this.Position, this.waypoints[this.pathStep].Center) < 30f)
            {
                // The 30-pixel threshold is wider than the 5-pixel one used while walking, so more
                // of the start of a freshly built path is trimmed.
                pathStep++;
            }
        }

        /// <summary>
        /// Checks if a position is within attack range.
        /// </summary>
        /// <param name="position">Position to check.</param>
        /// <returns>True if position is within attack range.</returns>
        private bool IsWithinRange(Vector2 position)
        {
            // The boundary is inclusive and uses AttackRange alone, without the body-size padding
            // that searchRange adds.
            return Vector2.Distance(this.Position, position) <= this.AttackRange;
        }
    }
}
