/*
 * Advances all of the hero's timed abilities by the frame's elapsed time `da`, one block after
 * another in a fixed order. A single ShockwaveNova is built each frame, holding this hero and the
 * game's particle system, and every visual effect goes through it. Most abilities follow the same
 * pattern: a duration timer counts down while an interval timer triggers a periodic tick of
 * damage, healing, pulling or movement against units from GetUnitsById within a radius. Other
 * blocks rescan for nearby hazard tiles every 0.2 seconds, burst queued orbs, sweep six rotating
 * beams and detonate pending blasts whose fuse has run out.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boss;
using EvvaBex;
using Game;

namespace Gameplay
{
    public partial class Hero
    {
        private void UpdateAbilities(float da)
        {
            // The ShockwaveNova is created before the death check and carries this hero, so a
            // delayed action scheduled later in the frame can still reach it.
            var dephasePerkRef = new ShockwaveNova { kbp = this };
            // A dead hero skips the whole update, so every timer below freezes until the hero is
            // alive again.
            if (IsDead()) return;
            var game = MainGame.Instance();
            dephasePerkRef.kbo = game.Particles();
            // Update2 runs before any ability timer is advanced in this frame.
            Update2(da);

            if (StunTimer > 0f)
            {
                StunTimer -= da;
                // Each frame the stun lasts has a 25% chance of spawning static particles, so the
                // effect flickers instead of being continuous.
                if (game.Rng.NextDouble() < 0.25) dephasePerkRef.kbo?.SpawnShockedStatic(Position);
            }

            // Damage nearby enemies at a fixed interval
            if (ArcaneTimer > 0f)
            {
                ArcaneTimer -= da;
                ArcaneInterval -= da;
                var spiritColor = new Color(200, 150, 255);
                dephasePerkRef.kbo?.SpawnCustomParticle(Position, new Vector2(0, -60f), 0.3f, spiritColor, 7f, 1f, 0f);
                if (ArcaneInterval <= 0f)
                {
                    // The interval is reset to a fixed value instead of having the overshoot added
                    // back, so a long frame still gives at most one damage tick and the leftover
                    // time is dropped.
                    ArcaneInterval = 0.15f;
                    foreach (var enemy in GetUnitsById().Values)
                        if (enemy.HasHealth() && IsValidTarget(enemy) && Vector2.Distance(Position, GetAnchorPosition(enemy)) <= 170f)
                        {
                            ApplyDamage(enemy, GetDamageOutput());
                            dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(GetAnchorPosition(enemy), 6, spiritColor, 0.8f);
                        }
                }
            }

            if (ShockwaveTimer > 0f)
            {
                ShockwaveTimer -= da;
                ShockwaveInterval -= da;
                if (ShockwaveInterval <= 0f)
                {
                    ShockwaveInterval = 0.5f;
                    var pulseColor = new Color(255, 235, 150);
                    // The hero heals 2.5% of max health only while standing within 700 of
                    // ShockCenter, and always at least 1: a max of 200 gives 5, while a max of 30
                    // gives 0.75, which truncates to 0 and is raised to 1.
                    if (Vector2.Distance(Position, ShockCenter) <= 700f) ApplyHealing(Math.Max(1, (long)(GetMaxHealth() * 0.025)));
                    // Falls back to a cell size of 300 when there is no tile map.
                    var cellSize = game.tileMap?.B() ?? 300;
                    foreach (var worldObject in game.Cells.Values)
                        if (worldObject != null && worldObject.W() && worldObject.mxu >= 0)
                        {
                            // Offsets the cell's stored position by half a cell, so the 700 radius
                            // is measured to the cell's middle.
                            var center = worldObject.myf + new Vector2(cellSize / 2f, cellSize / 2f);
                            if (Vector2.Distance(ShockCenter, center) <= 700f)
                            {
                                var heal = worldObject.G(Math.Max(1L, worldObject.e() / 40));
                                // A battle update is sent only when the returned amount is
                                // positive; with no active battle, the `?.` skips it.
                                if (heal > 0) game.ActiveBattle?.a(worldObject.a(), heal);
                            }
                        }

                    // The pulse deals 30% of damage output, truncated but at least 1: an output of
                    // 3 gives 0.9, which becomes 0 and then 1.
                    var pulseDamage = Math.Max(1L, (long)(GetDamageOutput() * 0.3));
                    foreach (var enemy in GetUnitsById().Values)
                        if (enemy.HasHealth() && IsValidTarget(enemy) && Vector2.Distance(ShockCenter, GetAnchorPosition(enemy)) <= 700f)
                            game.ApplyDamage(enemy, 1.1f, pulseDamage);
                    dephasePerkRef.kbo?.SpawnShockwaveRing(ShockCenter, 700f, pulseColor, 0.6f, 8f);
                    dephasePerkRef.kbo?.SpawnGlowingUpwardParticles(ShockCenter, 8, pulseColor, 2f);
                }
            }

            if (SnowTimer > 0f)
            {
                SnowTimer -= da;
                SnowInterval -= da;
                if (SnowInterval <= 0f)
                {
                    SnowInterval = 0.4f;
                    var col = new Color(150, 225, 255);
                    foreach (var enemy in GetUnitsById().Values)
                        if (enemy.HasHealth() && IsValidTarget(enemy) && Vector2.Distance(SnowCenter, GetAnchorPosition(enemy)) <= 800f)
                            game.MoveEntity(enemy, 0.4f, 0.6f);
                    dephasePerkRef.kbo?.SpawnShockwaveRing(SnowCenter, 800f, col, 0.6f, 6f);
                    dephasePerkRef.kbo?.SpawnSnowfall(SnowCenter, 800f, 14);
                }
            }

            if (StackResetTimer > 0f)
            {
                StackResetTimer -= da;
                // StackCount is cleared only on the frame the reset timer crosses zero; after that
                // the timer stays at or below zero and this block is skipped.
                if (StackResetTimer <= 0f) StackCount = 0L;
            }

            if (DoubleXpTimer > 0f)
            {
                DoubleXpTimer -= da;
                // Scales the remaining time to tenths and spawns a particle only when that count
                // is a multiple of 4: at 1.25 the count is 12, which spawns, while at 1.35 it is
                // 13, which doesn't, so particles come in spaced bursts.
                if ((int)(DoubleXpTimer * 10f) % 4 == 0)
                    dephasePerkRef.kbo?.SpawnGlowingUpwardParticles(Position + new Vector2(0f, -60f), 1,
                        new Color(255, 215, 90), 0.9f);
            }

            if (OrbitTimer > 0f)
            {
                OrbitTimer -= da;
                // Same tenths gating as above but every third tenth, placing one particle on an
                // ellipse 110 wide and 70 tall, lifted by BeamLength and rotating as the timer
                // drops.
                if ((int)(OrbitTimer * 10f) % 3 == 0)
                {
                    var ang = OrbitTimer * 5f;
                    var pos = Position + new Vector2(MathF.Cos(ang) * 110f, MathF.Sin(ang) * 70f - BeamLength);
                    dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(pos, 1,
                        new Color(130, 255, 150), 0.6f);
                }
            }

            if (ImplodeQueue.Count > 0)
            {
                bool hasUnowned = false;
                // Orbs are only burst once no living unit with a negative OwnerId remains; until
                // then they stay queued.
                foreach (var enemy in GetUnitsById().Values) if (enemy.HasHealth() && enemy.OwnerId < 0) { hasUnowned = true; break; }
                // Iterates backwards so RemoveAt doesn't shift entries that are still to be
                // visited.
                for (int i = ImplodeQueue.Count - 1; i >= 0; i--)
                {
                    var orb = ImplodeQueue[i];
                    if (orb == null || !orb.HasHealth()) { ImplodeQueue.RemoveAt(i); continue; }
                    if (!hasUnowned)
                    {
                        var pos = GetAnchorPosition(orb);
                        dephasePerkRef.kbo?.SpawnImplosion(pos, 160f, 10, new Color(130, 255, 150));
                        dephasePerkRef.kbo?.SpawnGlowingUpwardParticles(pos, 8, new Color(130, 255, 150), 1.2f);
                        // The orb takes a fixed damage amount and leaves the queue whether or not
                        // it survives.
                        orb.TakeDamage(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                        ImplodeQueue.RemoveAt(i);
                    }
                }
            }

            ScanTimer -= da;
            if (ScanTimer <= 0f)
            {
                // HasHazard is recomputed only every 0.2 seconds and keeps its value between
                // scans; it is cleared first, so it stays false when the world isn't ready or no
                // hazard trait is held.
                ScanTimer = 0.2f;
                HasHazard = false;
                if (game.IsWorldReady() && game.tileMap != null)
                {
                    if (CountTrait(ItemTrait.HazardSigil) > 0 || CountTrait(ItemTrait.HazardCleanse) > 0 || CountTrait(ItemTrait.HazardSentinel) > 0)
                    {
                        // The Sentinel trait marks a hazard without any tile scan; only the other
                        // two traits need a nearby tile.
                        if (CountTrait(ItemTrait.HazardSentinel) > 0)
                        {
                            HasHazard = true;
                        }
                        else
                        {
                            float tileSize = game.tileMap.B();
                            foreach (var arenaTile in game.tileMap.d().Keys)
                            {
                                // Converts tile grid coordinates to the tile's world-space centre.
                                var tile = new Vector2(arenaTile.X * tileSize + tileSize / 2f, arenaTile.Y * tileSize + tileSize / 2f);
                                // Compares against a squared distance (313600 = 560 × 560) so no
                                // square root is needed, and stops at the first tile in range.
                                if (Vector2.DistanceSquared(Position, tile) <= 313600f)
                                {
                                    HasHazard = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (HasHazard)
            {
                if (CountTrait(ItemTrait.HazardCleanse) > 0)
                {
                    // Both timers are zeroed together, and the particle burst shows only when
                    // there was something to clear.
                    if (CurseTimer > 0f || CleanseTimer > 0f)
                    {
                        CurseTimer = 0f;
                        CleanseTimer = 0f;
                        dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(Position, 5,
                            new Color(215, 225, 255), 0.7f);
                    }
                }

                if (CountTrait(ItemTrait.HazardSigil) > 0 && MainGame.Instance().Rng.NextDouble() < 0.08)
                    dephasePerkRef.kbo?.SpawnGlowingUpwardParticles(Position + new Vector2(0f, -40f), 1,
                        new Color(215, 225, 255), 0.8f);
            }

            // Strike the nearest enemy every few seconds
            if (game.IsWorldReady() && !IsDead() && CountTrait(ItemTrait.HazardSentinel) > 0)
            {
                // The pillar countdown advances only while its conditions hold, and is reset to 6
                // seconds each time it fires, even when no target is found.
                PillarTimer -= da;
                if (PillarTimer <= 0f)
                {
                    PillarTimer = 6f;
                    // Only the first element of FindTarget's result is used, searching within
                    // 1100.
                    var nearest = FindTarget(Position, 1100f, game.tileMap).Item1;
                    if (nearest != null)
                    {
                        var at = GetAnchorPosition(nearest);
                        var silver = new Color(215, 225, 255);
                        dephasePerkRef.kbo?.SpawnDivinePillar(at, 18, Color.White, silver, 420f, 40f);
                        dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(at, 10, silver, 1f);
                        dephasePerkRef.kbo?.SpawnShockwaveRing(at, 220f, silver, 0.4f, 8f);
                        // Deals twice the damage output, and at least 1.
                        ApplyDamage(nearest, Math.Max(1, GetDamageOutput() * 2));
                        if (nearest.HasHealth()) game.MoveEntity(nearest, 0.01f, 1f);
                    }
                }
            }

            if (IsEmpowered && MainGame.Instance().Rng.NextDouble() < 0.15)
                dephasePerkRef.kbo?.SpawnGlowingUpwardParticles(Position + new Vector2(0f, -50f), 1,
                    new Color(255, 90, 50), 1f);

            // Pulsing beams between chained enemies
            if (ChainTimer > 0f)
            {
                ChainTimer -= da;
                ChainTargets.RemoveAll(enemy => !enemy.HasHealth());
                // A chain needs at least two living targets; below that the timer is zeroed, which
                // skips the beams and clears the list further down.
                if (ChainTargets.Count < 2) ChainTimer = 0f;
                ChainInterval -= da;
                if (ChainTimer > 0f && ChainInterval <= 0f)
                {
                    ChainInterval = 0.14f;
                    var hot = new Color(200, 40, 70);
                    for (int i = 0; i < ChainTargets.Count; i++)
                    {
                        var from = GetAnchorPosition(ChainTargets[i]);
                        // The modulo wraps the last target back to the first, closing the loop:
                        // with three targets the beams run 0→1, 1→2 and 2→0.
                        var to = GetAnchorPosition(ChainTargets[(i + 1) % ChainTargets.Count]);
                        dephasePerkRef.kbo?.SpawnTracerLine(from, to, hot, 10);
                        if (i == 0) dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(from, 1, hot, 0.5f);
                    }
                }
                if (ChainTimer <= 0f) ChainTargets.Clear();
            }

            // Pull, then burst
            if (ImplodeTimer > 0f)
            {
                ImplodeTimer -= da;
                ImplodeInterval -= da;
                // The purple colour is stored on the ShockwaveNova so the pull visuals and the
                // final burst share it.
                dephasePerkRef.kbq = new Color(170, 90, 255);
                if (ImplodeInterval <= 0f)
                {
                    ImplodeInterval = 0.10f;
                    foreach (var enemy in GetUnitsById().Values)
                        if (enemy.HasHealth() && IsValidTarget(enemy))
                        {
                            var loc = GetAnchorPosition(enemy);
                            var diff = ImplodeCenter - loc;
                            var len = diff.Length();
                            // Enemies closer than 50 are left alone, and each step moves at most
                            // min(70, len − 40): at 100 away that is 60, leaving the enemy 40 from
                            // the centre, so a pull never overshoots.
                            if (len <= 900f && len >= 50f)
                                game.MoveToPoint(enemy, diff / len * Math.Min(70f, len - 40f));
                        }
                    dephasePerkRef.kbo?.SpawnImplosion(ImplodeCenter, 900f, 18, dephasePerkRef.kbq);
                }
                // Fires once, on the frame the timer crosses zero, because the enclosing check
                // requires a positive timer on later frames.
                if (ImplodeTimer <= 0f)
                {
                    ApplyAreaHit(ImplodeCenter, 450f, ImplodeDamage, 0f, game.tileMap, 16);
                    dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(ImplodeCenter, 30, dephasePerkRef.kbq, 2f);
                    dephasePerkRef.kbo?.SpawnExplosionParticles(ImplodeCenter, 24, Color.White, 1.2f);
                    dephasePerkRef.kbo?.SpawnDivinePillar(ImplodeCenter, 30, Color.White, dephasePerkRef.kbq, 560f, 60f);
                    // Schedules the ShockwaveNova's A to run 0.12 seconds later; that object still
                    // holds this hero and the particle system set at the top.
                    DelayedActions.Add(new DelayedAction { A = 0.12f, jyd = dephasePerkRef.A });
                    game.Camera?.A(8f, 0.4f);
                    global::Gameplay.Ui.FloatingText.A($"{Localization.LocalizedText.YS()}{GetLevel()}", Localization.LocalizedText.Ys(), ImplodeCenter + new Vector2(0, -120f),
                        dephasePerkRef.kbq, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                }
            }

            if (SpinTimer > 0f)
            {
                SpinTimer -= da;
                ChargeTimer -= da;
                float spin = 4.1887903f * da;
                SpinAngle += spin;
                // Beams reach 3000 when the world is ready, otherwise the larger of MoveSpeed and
                // 400.
                var range = game.IsWorldReady() ? 3000f : Math.Max(MoveSpeed(), 400f);
                var col = new Color(255, 120, 200);
                for (int k = 0; k < 6; k++)
                {
                    // Six beams are spaced evenly around the circle, offset by the accumulated
                    // SpinAngle.
                    float ang = SpinAngle + MathHelper.TwoPi * k / 6;
                    var dir = new Vector2(MathF.Cos(ang), MathF.Sin(ang));
                    foreach (var enemy in GetUnitsById().Values)
                        if (enemy.HasHealth() && IsValidTarget(enemy) && !HitEnemyIds.Contains(enemy.Id()))
                        {
                            var rel = GetAnchorPosition(enemy) - Position;
                            var dist = rel.Length();
                            if (dist > range || dist < 1f) continue;
                            var proj = Vector2.Dot(rel, dir);
                            // Projection onto the beam direction: enemies behind the hero
                            // (projection ≤ 0) are skipped, so each beam acts as a ray rather than
                            // a line.
                            if (proj <= 0f) continue;
                            // Measures the enemy's perpendicular distance from the beam; the
                            // allowed width grows with the enemy, so a width of 100 gives 110 + 35
                            // = 145.
                            if (Vector2.Distance(dir * proj, rel) > 110f + enemy.GetWidth() * 0.35f) continue;
                            // Recording the id means each enemy is hit at most once per spin,
                            // since the set is only cleared when the spin ends.
                            HitEnemyIds.Add(enemy.Id());
                            ApplyDamage(enemy, SpinDamage);
                            dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(GetAnchorPosition(enemy), 6, col, 0.8f);
                        }
                    // Tracers are drawn only on frames where ChargeTimer has run out, alternating
                    // white and pink by beam index.
                    if (ChargeTimer <= 0f) dephasePerkRef.kbo?.SpawnTracerLine(Position, Position + dir * Math.Min(range, 1800f), k % 2 == 0 ? Color.White : col, 20);
                }
                // The reset comes after the loop, so all six beams draw their tracer on the same
                // frame; resetting inside the loop would leave only the first beam drawn.
                if (ChargeTimer <= 0f) ChargeTimer = 0.06f;
                if (SpinTimer <= 0f)
                {
                    dephasePerkRef.kbo?.SpawnShockwaveRing(Position, Math.Min(range, 1800f), col, 0.7f, 16f);
                    // Clearing the hit set at the end of the spin lets the next spin hit the same
                    // enemies again.
                    HitEnemyIds.Clear();
                }
            }

            // Pending blasts explode when their timer runs out
            for (int i = PendingBlasts2.Count - 1; i >= 0; i--)
            {
                var marker = PendingBlasts2[i];
                // The fuse is decremented on the stored marker itself, so the countdown carries
                // over between frames.
                marker.jyb -= da;
                if (marker.jyb <= 0f)
                {
                    // Removed before its effects are applied, and the list is walked backwards so
                    // removal doesn't skip the next marker.
                    PendingBlasts2.RemoveAt(i);
                    var col = new Color(190, 120, 255);
                    ApplyAreaHit(marker.A, 300f, marker.jyc, 0f, game.tileMap, 10);
                    dephasePerkRef.kbo?.SpawnGlowingExplosionParticles(marker.A, 18, col, 1.4f);
                    dephasePerkRef.kbo?.SpawnShockwaveRing(marker.A, 300f, col, 0.5f, 12f);
                    dephasePerkRef.kbo?.SpawnNovaPulse(marker.A, 300f, col, 40, 460f, 20, 1f);
                }
            }
        }
    }
}
