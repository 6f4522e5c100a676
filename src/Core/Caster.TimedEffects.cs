/*
 * Advances each timed effect the caster owns by one frame. Every active timer is counted down by
 * the elapsed time, and while it stays positive its effect runs, usually behind a second interval
 * timer that limits how often damage, knockback or pulls fire. Effects reach enemies through the
 * active level's enemy map and the session's damage, knockback and velocity helpers. Visuals go
 * through a particle system that may be null, so every spawn is null-conditional. Some effects
 * keep state across frames in lists that are pruned as enemies die, and the 0.2 interval scan that
 * sets IsBlessed runs before the blessed effects read it.
 */
using System;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Called with the time elapsed since the last frame, in the same units as every timer
        /// below. Timers are only decremented, never caught up: if one frame is longer than an
        /// interval, that interval still fires once and then resets.
        /// </summary>
        private void Tick2(float deltaTime)
        {
            // A dead caster returns before any timer moves, so its effects pause rather than
            // expire while it is dead.
            if (this.IsDead2())
            {
                return;
            }
            GameSession session = GameSession.GetInstance();
            var particles = session.GetParticleSystem();
            this.Update(deltaTime);
            if (this.ShockTimer > 0f)
            {
                this.ShockTimer -= deltaTime;
                // This is a 25% roll on every frame, so how often static sparks appear depends on
                // the frame rate.
                if (session.random.NextDouble() < 0.25)
                {
                    particles?.SpawnShockedStatic(this.Position);
                }
            }
            if (this.ArcaneTimer > 0f)
            {
                this.ArcaneTimer -= deltaTime;
                this.CurseTickTimer -= deltaTime;
                Color curseColor = new Color(200, 150, 255);
                // The curse particle spawns on every active frame. Only the damage pulse below is
                // limited to one per 0.15.
                particles?.SpawnCustomParticle(this.Position, new Vector2(0f, -60f), BetaFactor, curseColor, 7f, 1f, 0f);
                if (this.CurseTickTimer <= 0f)
                {
                    this.CurseTickTimer = 0.15f;
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        // The distance test is inclusive: an enemy exactly 170 away from the
                        // caster is still hit by the curse pulse.
                        if (enemy.IsAlive() && this.IsTargetable(enemy) && !(Vector2.Distance(this.Position, GetPosition(enemy)) > 170f))
                        {
                            this.ApplyHitDamage(enemy, this.GetCriticalDamage());
                            particles?.SpawnGlowingExplosionParticles(GetPosition(enemy), 6, curseColor, 0.8f);
                        }
                    }
                }
            }
            if (this.AuraTimer > 0f)
            {
                this.AuraTimer -= deltaTime;
                this.AuraPhase -= deltaTime;
                // Every 0.5 the aura runs three steps around BlastCenter: it absorbs damage on the
                // caster, affects buildings, and damages enemies within 700.
                if (this.AuraPhase <= 0f)
                {
                    this.AuraPhase = 0.5f;
                    Color auraColor = new Color(255, 235, 150);
                    if (Vector2.Distance(this.Position, this.BlastCenter) <= 700f)
                    {
                        // The amount is 2.5% of GetSpawnTicks, with a floor of 1. For example,
                        // 1000 gives 25, while 20 gives 0.5, which truncates to 0 and is raised to
                        // 1.
                        this.AbsorbDamage(Math.Max(1L, (long)(this.GetSpawnTicks() * 0.025)));
                    }
                    // Without a grid the tile size falls back to 300.
                    int cellSize = session.Grid?.GetTileSize() ?? 300;
                    foreach (Building building in session.BuildingsByCell.Values)
                    {
                        if (building != null && building.HasHealth() && building.Group >= 0)
                        {
                            // Building.Position is treated as the tile's top-left corner, so its
                            // centre is half a tile further. With a 300 tile that is +150 on each
                            // axis.
                            Vector2 buildingCenter = building.Position + new Vector2(cellSize / 2f, cellSize / 2f);
                            if (!(Vector2.Distance(this.BlastCenter, buildingCenter) > 700f))
                            {
                                // The amount is survivability divided by 40 in integer division,
                                // with a floor of 1: 100 gives 2, and 30 gives 0, which becomes 1.
                                // Only a positive return value is passed to the dialog as pending
                                // gold for the building's tile.
                                long healed = building.ApplyIncomingDamage(Math.Max(1L, building.ComputeSurvivability() / 40L));
                                if (healed > 0L)
                                {
                                    session.ActiveDialog?.AddPendingGold(building.TilePoint(), healed);
                                }
                            }
                        }
                    }
                    // Aura damage is 30% of the critical damage, truncated and at least 1. For
                    // example, 1000 gives 300.
                    long auraDamage = Math.Max(1L, (long)(this.GetCriticalDamage() * 0.3));
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (enemy.IsAlive() && this.IsTargetable(enemy) && Vector2.Distance(this.BlastCenter, GetPosition(enemy)) <= 700f)
                        {
                            session.ApplyDamage(enemy, 1.1f, auraDamage);
                        }
                    }
                    particles?.SpawnShockwaveRing(this.BlastCenter, 700f, auraColor, 0.6f, 8f);
                    particles?.SpawnGlowingUpwardParticles(this.BlastCenter, 8, auraColor, 2f);
                }
            }
            if (this.FrostTimer > 0f)
            {
                this.FrostTimer -= deltaTime;
                this.FrostInterval -= deltaTime;
                // Every 0.4 each live, targetable enemy within 800 of FrostCenter gets knockback,
                // then the ring and snowfall are drawn.
                if (this.FrostInterval <= 0f)
                {
                    this.FrostInterval = 0.4f;
                    Color frostColor = new Color(150, 225, 255);
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (enemy.IsAlive() && this.IsTargetable(enemy) && Vector2.Distance(this.FrostCenter, GetPosition(enemy)) <= 800f)
                        {
                            session.ApplyKnockback(enemy, 0.4f, 0.6f);
                        }
                    }
                    particles?.SpawnShockwaveRing(this.FrostCenter, 800f, frostColor, 0.6f, 6f);
                    particles?.SpawnSnowfall(this.FrostCenter, 800f, 14);
                }
            }
            if (this.EmpowerTimer > 0f)
            {
                this.EmpowerTimer -= deltaTime;
                // The outer check requires a positive timer before the decrement, so ComboCounter
                // is reset only on the single frame the empower timer crosses zero.
                if (this.EmpowerTimer <= 0f)
                {
                    this.ComboCounter = 0L;
                }
            }
            if (this.GlowTimer > 0f)
            {
                this.GlowTimer -= deltaTime;
                // The remaining time is truncated to tenths, and particles spawn only while that
                // count is a multiple of 4. For example, 1.25 gives 12 and spawns, while 1.15
                // gives 11 and does not. This gives one particle per frame for about 0.1 out of
                // every 0.4.
                if ((int)(this.GlowTimer * 10f) % 4 == 0)
                {
                    particles?.SpawnGlowingUpwardParticles(this.Position + new Vector2(0f, -60f), 1, new Color(255, 215, 90), 0.9f);
                }
            }
            if (this.OrbitTimer > 0f)
            {
                this.OrbitTimer -= deltaTime;
                if ((int)(this.OrbitTimer * 10f) % 3 == 0)
                {
                    // The angle comes from the remaining time, at 5 radians per unit. The point
                    // traces an ellipse 110 wide and 70 tall, centred 60 above the caster, and
                    // only during frames whose tenth-count is a multiple of 3.
                    float orbitAngle = this.OrbitTimer * 5f;
                    Vector2 orbitPoint = this.Position + new Vector2(MathF.Cos(orbitAngle) * 110f, MathF.Sin(orbitAngle) * 70f - 60f);
                    particles?.SpawnGlowingExplosionParticles(orbitPoint, 1, new Color(130, 255, 150), 0.6f);
                }
            }
            if (this.ImplodedEnemies.Count > 0)
            {
                // While any live enemy has a negative Lane, imploded victims are held. Dead or
                // null entries are still pruned in that case.
                bool anyOffLane = false;
                foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && enemy.Lane < 0)
                    {
                        anyOffLane = true;
                        break;
                    }
                }
                // The loop runs backward so RemoveAt does not shift entries that have not yet been
                // visited.
                for (int index = this.ImplodedEnemies.Count - 1; index >= 0; index--)
                {
                    Enemy victim = this.ImplodedEnemies[index];
                    if (victim == null || !victim.IsAlive())
                    {
                        this.ImplodedEnemies.RemoveAt(index);
                    }
                    else if (!anyOffLane)
                    {
                        Vector2 victimPosition = GetPosition(victim);
                        particles?.SpawnImplosion(victimPosition, 160f, 10, new Color(130, 255, 150));
                        particles?.SpawnGlowingUpwardParticles(victimPosition, 8, new Color(130, 255, 150), 1.2f);
                        // The victim is removed from the list right after this single hit, whether
                        // or not the hit kills it.
                        victim.TakeHit(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                        this.ImplodedEnemies.RemoveAt(index);
                    }
                }
            }
            // ScanTimer has no positive guard, so it runs every frame and resets to 0.2. IsBlessed
            // is cleared at each scan, and its value from the last scan holds until the next one.
            this.ScanTimer -= deltaTime;
            if (this.ScanTimer <= 0f)
            {
                this.ScanTimer = 0.2f;
                this.IsBlessed = false;
                if (session.HasActiveLayout() && session.Grid != null)
                {
                    if (this.CountTrait(ItemTrait.BulletWard) > 0 || this.CountTrait(ItemTrait.CleansingFire) > 0 || this.CountTrait(ItemTrait.CenterStage) > 0)
                    {
                        // With CenterStage the caster is blessed anywhere. Otherwise a BulletWard
                        // or CleansingFire trait needs a nearby overlay cell.
                        if (this.CountTrait(ItemTrait.CenterStage) > 0)
                        {
                            this.IsBlessed = true;
                        }
                        else
                        {
                            float cellSize = (float)session.Grid.GetTileSize();
                            foreach (Point cell in session.Grid.OverlayEntries.Keys)
                            {
                                // The cell centre is the grid coordinate times the tile size plus
                                // half a tile.
                                Vector2 cellCenter = new Vector2((float)cell.X * cellSize + cellSize / 2f, (float)cell.Y * cellSize + cellSize / 2f);
                                // 313600 is 560 squared, so any overlay cell centre within 560 of
                                // the caster blesses it without taking a square root.
                                if (Vector2.DistanceSquared(this.Position, cellCenter) <= 313600f)
                                {
                                    this.IsBlessed = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            if (this.IsBlessed)
            {
                if (this.CountTrait(ItemTrait.CleansingFire) > 0)
                {
                    // Blessing with CleansingFire zeroes ChainTimer2 and FireTimer. The cleanse
                    // particles appear only when at least one of them was still running.
                    if (this.ChainTimer2 > 0f || this.FireTimer > 0f)
                    {
                        this.ChainTimer2 = 0f;
                        this.FireTimer = 0f;
                        particles?.SpawnGlowingExplosionParticles(this.Position, 5, new Color(215, 225, 255), 0.7f);
                    }
                }
                // This is an 8% per-frame sparkle, shown only while blessed with BulletWard.
                if (this.CountTrait(ItemTrait.BulletWard) > 0 && GameSession.GetInstance().random.NextDouble() < 0.08)
                {
                    particles?.SpawnGlowingUpwardParticles(this.Position + new Vector2(0f, -40f), 1, new Color(215, 225, 255), 0.8f);
                }
            }
            // PillarTimer advances only while a layout is active and the CenterStage trait is
            // held, and it fires every 6.
            if (session.HasActiveLayout() && !this.IsDead2() && this.CountTrait(ItemTrait.CenterStage) > 0)
            {
                this.PillarTimer -= deltaTime;
                if (this.PillarTimer <= 0f)
                {
                    this.PillarTimer = 6f;
                    // FindNearestTarget returns a tuple, and only its first item, the enemy, is
                    // used. The search radius is 1100.
                    Enemy target = this.FindNearestTarget(this.Position, 1100f, session.Grid).Item1;
                    if (target != null)
                    {
                        Vector2 targetPosition = GetPosition(target);
                        Color pillarColor = new Color(215, 225, 255);
                        particles?.SpawnDivinePillar(targetPosition, 18, Color.White, pillarColor, 420f, 40f);
                        particles?.SpawnGlowingExplosionParticles(targetPosition, 10, pillarColor, 1f);
                        particles?.SpawnShockwaveRing(targetPosition, 220f, pillarColor, 0.4f, 8f);
                        // The pillar deals twice the critical damage, at least 1: 500 gives 1000.
                        // Knockback follows only if the target survives.
                        this.ApplyHitDamage(target, Math.Max(1L, this.GetCriticalDamage() * 2L));
                        if (target.IsAlive())
                        {
                            session.ApplyKnockback(target, 0.01f, 1f);
                        }
                    }
                }
            }
            // While HasNovaFired is set, a red sparkle has a 15% chance on each frame.
            if (this.HasNovaFired && GameSession.GetInstance().random.NextDouble() < 0.15)
            {
                particles?.SpawnGlowingUpwardParticles(this.Position + new Vector2(0f, -50f), 1, new Color(255, 90, 50), 1f);
            }
            if (this.ChainTimer > 0f)
            {
                this.ChainTimer -= deltaTime;
                // Dead or null enemies are pruned first. A chain with fewer than two live links
                // ends at once, and the list is cleared at the bottom of this block.
                this.ChainedEnemies.RemoveAll((Enemy enemy) => enemy == null || !enemy.IsAlive());
                if (this.ChainedEnemies.Count < 2)
                {
                    this.ChainTimer = 0f;
                }
                this.ChainTickTimer -= deltaTime;
                if (this.ChainTimer > 0f && this.ChainTickTimer <= 0f)
                {
                    this.ChainTickTimer = 0.14f;
                    Color chainColor = new Color(200, 40, 70);
                    for (int link = 0; link < this.ChainedEnemies.Count; link++)
                    {
                        Vector2 from = GetPosition(this.ChainedEnemies[link]);
                        // The modulo wraps the last link back to the first, closing a loop. With 3
                        // enemies the lines run 0→1, 1→2 and 2→0.
                        Vector2 to = GetPosition(this.ChainedEnemies[(link + 1) % this.ChainedEnemies.Count]);
                        particles?.SpawnTracerLine(from, to, chainColor, 10);
                        if (link == 0)
                        {
                            particles?.SpawnGlowingExplosionParticles(from, 1, chainColor, 0.5f);
                        }
                    }
                }
                if (this.ChainTimer <= 0f)
                {
                    this.ChainedEnemies.Clear();
                }
            }
            if (this.ImplosionTimer > 0f)
            {
                this.ImplosionTimer -= deltaTime;
                this.ImplosionTickTimer -= deltaTime;
                Color implosionColor = new Color(170, 90, 255);
                // Every 0.1 each live, targetable enemy between 50 and 900 from ImplosionCenter
                // has its velocity set toward the centre.
                if (this.ImplosionTickTimer <= 0f)
                {
                    this.ImplosionTickTimer = 0.1f;
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (enemy.IsAlive() && this.IsTargetable(enemy))
                        {
                            Vector2 enemyPosition = GetPosition(enemy);
                            Vector2 pull = this.ImplosionCenter - enemyPosition;
                            float distance = pull.Length();
                            if (!(distance > 900f) && !(distance < 50f))
                            {
                                // The speed is the smaller of 70 and distance minus 40, so 100
                                // away gives 60 and 500 away gives 70. The 50 minimum keeps the
                                // divisor non-zero and the speed at least 10.
                                session.SetActorVelocity(enemy, pull / distance * Math.Min(70f, distance - 40f));
                            }
                        }
                    }
                    particles?.SpawnImplosion(this.ImplosionCenter, 900f, 18, implosionColor);
                }
                if (this.ImplosionTimer <= 0f)
                {
                    // On the frame the timer expires, the area damage lands within 450, a camera
                    // shake and a floating text showing the caster's level play, and the nova
                    // burst is queued.
                    this.DamageInArea(this.ImplosionCenter, 450f, this.ImplosionDamage, 0f, session.Grid, 16);
                    particles?.SpawnGlowingExplosionParticles(this.ImplosionCenter, 30, implosionColor, 2f);
                    particles?.SpawnExplosionParticles(this.ImplosionCenter, 24, Color.White, 1.2f);
                    particles?.SpawnDivinePillar(this.ImplosionCenter, 30, Color.White, implosionColor, 560f, 60f);
                    NovaBurstEffect burst = new NovaBurstEffect();
                    burst.Owner = this;
                    burst.Particles = particles;
                    burst.Tint = implosionColor;
                    // The burst does not run here. It is queued on delayedActions with a 0.12
                    // delay, and it captures the current particle system and tint.
                    this.delayedActions.Add(new DelayedAction { Delay = 0.12f, Callback = new Action(burst.Execute) });
                    session.Camera2?.StartShake(8f, 0.4f);
                    FloatingTextManager.Show(StringTable.WE() + this.GetLevel(), StringTable.We(), this.ImplosionCenter + new Vector2(0f, -120f), implosionColor, false, false, null, false, false, 1.6f, false, 0f);
                }
            }
            if (this.SpinTimer > 0f)
            {
                this.SpinTimer -= deltaTime;
                this.SpinTickTimer -= deltaTime;
                // 4.1887903 is 2π/3 radians per unit of time, so the beams make a full turn every
                // 3 units. The six beams are spaced 2π/6 apart.
                float spinStep = 4.1887903f * deltaTime;
                this.SpinAngle += spinStep;
                // With an active layout the beam reaches 3000. Otherwise the reach is
                // ScaledDamage, but never less than 400.
                float beamRange = session.HasActiveLayout() ? 3000f : Math.Max(this.ScaledDamage(), 400f);
                Color beamColor = new Color(255, 120, 200);
                for (int beam = 0; beam < 6; beam++)
                {
                    float beamAngle = this.SpinAngle + 6.2831855f * (float)beam / 6f;
                    Vector2 beamDirection = new Vector2(MathF.Cos(beamAngle), MathF.Sin(beamAngle));
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        // HitEnemyIds limits each enemy to one spin hit for the whole spin, across
                        // all six beams. It is cleared only when the spin ends.
                        if (enemy.IsAlive() && this.IsTargetable(enemy) && !this.HitEnemyIds.Contains(enemy.Id))
                        {
                            Vector2 offset = GetPosition(enemy) - this.Position;
                            float distance = offset.Length();
                            if (!(distance > beamRange) && !(distance < 1f))
                            {
                                float along = Vector2.Dot(offset, beamDirection);
                                // A positive projection puts the enemy in front of the beam rather
                                // than behind it. The remaining test is the perpendicular distance
                                // from the beam line, allowed up to 110 plus 0.35 per enemy level,
                                // so a level 100 enemy is caught within 145.
                                if (!(along <= 0f) && !(Vector2.Distance(beamDirection * along, offset) > 110f + enemy.Level * 0.35f))
                                {
                                    this.HitEnemyIds.Add(enemy.Id);
                                    this.ApplyHitDamage(enemy, this.SpinDamage);
                                    particles?.SpawnGlowingExplosionParticles(GetPosition(enemy), 6, beamColor, 0.8f);
                                }
                            }
                        }
                    }
                    if (this.SpinTickTimer <= 0f)
                    {
                        // Tracers are drawn only on 0.06 ticks and are capped at 1800 long,
                        // alternating white and pink by beam index.
                        particles?.SpawnTracerLine(this.Position, this.Position + beamDirection * Math.Min(beamRange, 1800f), (beam % 2 == 0) ? Color.White : beamColor, 20);
                    }
                }
                if (this.SpinTickTimer <= 0f)
                {
                    this.SpinTickTimer = 0.06f;
                }
                if (this.SpinTimer <= 0f)
                {
                    particles?.SpawnShockwaveRing(this.Position, Math.Min(beamRange, 1800f), beamColor, 0.7f, RingWidth);
                    this.HitEnemyIds.Clear();
                }
            }
            // The loop runs backward so expired motes can be removed in place. Each mote's timer
            // is counted down independently.
            for (int index = this.ArcaneMotes.Count - 1; index >= 0; index--)
            {
                ArcaneMote mote = this.ArcaneMotes[index];
                mote.Timer -= deltaTime;
                // A timer at or below zero expires the mote: it is removed, then deals its own
                // damage within 300 of its position and spawns its burst visuals.
                if (!(mote.Timer > 0f))
                {
                    this.ArcaneMotes.RemoveAt(index);
                    Color moteColor = new Color(190, 120, 255);
                    this.DamageInArea(mote.Position, 300f, mote.Damage, 0f, session.Grid, 10);
                    particles?.SpawnGlowingExplosionParticles(mote.Position, 18, moteColor, 1.4f);
                    particles?.SpawnShockwaveRing(mote.Position, 300f, moteColor, 0.5f, 12f);
                    particles?.SpawnNovaPulse(mote.Position, 300f, moteColor, 40, 460f, 20, 1f);
                }
            }
        }
    }
}
