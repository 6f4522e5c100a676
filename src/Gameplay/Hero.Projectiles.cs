/*
 * Runs the hero's per-frame combat logic in three parts. Tick turns a charge input into two
 * timers, StackedCharge for time spent charging and elapsedTime2 for time since charging stopped,
 * and drives the trait- and flag-gated stances, auras, orbiting shards and area pulses that read
 * those timers. AdvanceProjectiles moves every entry in Projectiles along a swept segment and
 * tests it against creatures, then minions, enemies and cells, before handling bounce, return,
 * expiry blasts and removal. FireBladeVolley and LaunchBolt add entries to that same list,
 * ReleaseMeteorNova fires a counter-gated push, and SelectTarget chooses between returning to
 * Anchor, chasing and attacking. shockTimer and pillarTimer are each shared by two effect blocks.
 */
using System;
using System.Collections.Generic;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// Called once per frame with the frame time and a charge input. Each block below runs
        /// independently and keeps its own countdown, so the order of blocks matters only where
        /// they share a timer.
        /// </summary>
        void Tick(float deltaSeconds, float chargeInput)
        {
            MainGame game = MainGame.Instance();
            // particles may be null, so every spawn call is guarded with ?. or sits inside an
            // explicit particles != null check.
            ParticleSystem particles = game.Particles();
            // The comparison is strict, so an input of exactly 1 counts as not charging and starts
            // the idle clock.
            bool charging = chargeInput > 1f;
            if (charging)
            {
                // While charging, elapsedTime2 is held at zero. Outside this branch it therefore
                // measures seconds since charging last stopped, which the shadow, unleash, Bulwark
                // and Deadeye checks below depend on.
                StackedCharge += deltaSeconds;
                elapsedTime2 = 0;
            }
            else
            {
                elapsedTime2 += deltaSeconds;
                // Only a gap longer than 0.3 s clears the stack. A 0.2 s release followed by more
                // charging keeps StackedCharge growing from where it was.
                if (elapsedTime2 > 0.3f)
                {
                    StackedCharge = 0;
                }
            }

            // Active only with at least one ShadowNinjaBead and after 1.5 s or more without
            // charging. Any frame of charging resets elapsedTime2 and drops the stance.
            bool shadowNinjaActive = CountTrait(ItemTrait.ShadowNinjaBead) > 0 && (!charging && elapsedTime2 >= 1.5f);
            // hasFocusRing stores the previous frame's state, so the enter burst and the exit
            // burst each play once per transition rather than every frame.
            if (shadowNinjaActive != hasFocusRing)
            {
                hasFocusRing = shadowNinjaActive;
                Color shadowNinjaColor = new Color(210, 200, 170);
                if (shadowNinjaActive)
                {
                    particles?.SpawnShockwaveRing(Position, 260f, shadowNinjaColor, 0.4f, 8f);
                    particles?.SpawnUpwardParticles(Position, 10, shadowNinjaColor, 0.9f, 1f);
                    FloatingText.Spawn($"{Localization.LocalizedText.ShadowStanceText()}{GetLevel()}", Localization.LocalizedText.ShadowStanceCaption(), Position + new Vector2(0, -150), shadowNinjaColor, false, false, null, false, false, 1f, false, 0f);
                }
                else
                {
                    particles?.SpawnExplosionParticles(Position, 6, shadowNinjaColor, 0.5f);
                }
            }
            if (hasFocusRing)
            {
                // This countdown runs at half speed and resets to GlowAlpha, so glow particles
                // appear about every 2 × GlowAlpha seconds. The Bulwark block below also writes
                // pillarTimer.
                pillarTimer -= deltaSeconds * 0.5f;
                if (pillarTimer <= 0f)
                {
                    pillarTimer = GlowAlpha;
                    particles?.SpawnGlowingParticles(Position, 2, new Color(210, 200, 170), GlowAlpha);
                }
            }
            int stormBurstBead = CountTrait(ItemTrait.StormBurstBead);
            if (stormBurstBead > 0 && charging)
            {
                // Both the cap and the fill rate scale with bead count n. The cap is GlowAlpha × n
                // and the rate is 0.06 × n per second, so with n = 2 and a 0.5 s frame Charge
                // rises by 0.06.
                float maxStormCharge = GlowAlpha * stormBurstBead;
                if (Charge < maxStormCharge)
                {
                    Charge = Math.Min(maxStormCharge, Charge + 0.06f * stormBurstBead * deltaSeconds);
                    shockTimer -= deltaSeconds;
                    // shockTimer is also counted down by the chain-spark block further on, so when
                    // both run in the same frame it drains twice as fast.
                    if (shockTimer <= 0f && Charge > 0.1f)
                    {
                        shockTimer = 0.15f;
                        // The particle colour moves from the hero colour toward white as Charge
                        // approaches maxStormCharge.
                        particles?.SpawnCustomParticle(Position, new Vector2(0, -50), 0.3f, Color.Lerp(CurrentColor(), Color.White, Charge / maxStormCharge), 6f, 1f, 0f);
                    }
                }
            }
            if (auraStrength > 0f)
            {
                auraStrength -= deltaSeconds;
                // The burst fires only on the frame the countdown crosses zero. After that the
                // outer check stops the timer from running again.
                if (auraStrength <= 0f)
                {
                    particles?.SpawnGlowingExplosionParticles(Position, 8, new Color(200, 240, 255), 0.8f);
                }
            }

            if (ChargeTimer3 > 0f)
            {
                ChargeTimer3 -= deltaSeconds;
                // Expiry clears ChargeCount and ChargeTriggered together.
                if (ChargeTimer3 <= 0f)
                {
                    ChargeCount = 0;
                    ChargeTriggered = false;
                }
            }

            if (IsCharged)
            {
                if (charging)
                {
                    // Charging requires an input above 1, so each charging second adds more than 1
                    // to ChargeLevel. The value is capped at 3000.
                    ChargeLevel = Math.Min(3000f, ChargeLevel + chargeInput * deltaSeconds);
                }

                // charge normalises ChargeLevel to the range 0..1 and drives the visual intensity
                // below.
                float charge = ChargeLevel / 3000f;
                frostPulseTimer2 -= deltaSeconds;
                if (charge > 0.15f && frostPulseTimer2 <= 0f && particles != null)
                {
                    // The interval between visual pulses shrinks linearly from 0.28 s at charge 0
                    // to 0.06 s at full. At charge 0.5 it is 0.17 s.
                    frostPulseTimer2 = MathHelper.Lerp(0.28f, 0.06f, charge);
                    Color bolt = new Color(140, 210, 255);
                    Random rng = game.Rng;
                    // Arc endpoints lie on an ellipse squashed to 0.7 on Y, with a radius from 80
                    // at charge 0 to 170 at full charge.
                    float arcRadius = 80f + 90f * charge;
                    int boltCount = charge > GlowAlpha ? 2 : 1;
                    for (int bolt_i = 0; bolt_i < boltCount; bolt_i++)
                    {
                        float a0 = (float)(rng.NextDouble() * Math.PI * 2.0);
                        // The second endpoint sits 0.9 to 2.5 radians ahead of the first, so arcs
                        // never collapse to a point.
                        float a1 = a0 + 0.9f + (float)rng.NextDouble() * 1.6f;
                        Vector2 p0 = Position + new Vector2(MathF.Cos(a0), MathF.Sin(a0) * 0.7f) * arcRadius;
                        Vector2 p1 = Position + new Vector2(MathF.Cos(a1), MathF.Sin(a1) * 0.7f) * arcRadius;
                        particles.SpawnLightningArc(p0, p1, bolt, 0.8f + 1.2f * charge);
                    }

                    particles.SpawnShockedStatic(Position);
                    particles.SpawnGlowingParticles(Position, charge > 0.5f ? 3 : 1, bolt, 0.9f);
                    if (charge > 0.9f)
                    {
                        particles.SpawnCustomParticle(Position, new Vector2((float)(rng.NextDouble() - 0.5) * 400f, -320f), 0.3f, Color.White, 6f, 1f, 0f);
                        if (rng.NextDouble() < 0.35)
                        {
                            particles.SpawnShockwaveRing(Position, 260f, bolt, 0.4f, 5f);
                        }
                    }
                }

                // Release needs at least 0.5 s without charging and ChargeLevel of 600 or more,
                // which is a charge of 0.2. Damage is the damage output times ChargeLevel / 1000,
                // with a minimum of 1. At 3000 that is 3 × output, and at 600 it is 0.6 ×.
                if (!charging && elapsedTime2 >= 0.5f && ChargeLevel >= 600f)
                {
                    Color cyan = new Color(140, 210, 255);
                    long unleashDamage = Math.Max(1L, (long)(GetDamageOutput() * (ChargeLevel / 1000f)));
                    int drawn = 0;
                    foreach (var hit in GetUnitsById().Values)
                    {
                        if (!hit.HasHealth() || !IsValidTarget(hit))
                            continue;
                        Vector2 hp = GetAnchorPosition(hit);
                        if (Vector2.Distance(Position, hp) > 750f)
                            continue;
                        // Only the first eight targets get lightning visuals. Every valid target
                        // within 750 still takes damage.
                        if (drawn++ < 8)
                        {
                            particles?.SpawnLightningArc(Position, hp, cyan, 1.8f);
                            particles?.SpawnShockedStatic(hp);
                        }
                        ApplyDamage(hit, unleashDamage);
                    }

                    particles?.SpawnShockwaveRing(Position, 750f, cyan, 0.7f, 18f);
                    particles?.SpawnNovaPulse(Position, 750f, cyan, 70, 520f, 40, 1.2f);
                    particles?.SpawnDivinePillar(Position, 24, Color.White, cyan, 480f, 45f);
                    game.Camera?.Shake(6f, 0.3f);
                    FloatingText.Spawn($"{Localization.LocalizedText.ChargeReleaseText()}{GetLevel()}", Localization.LocalizedText.ChargeReleaseCaption(), Position + new Vector2(0, -190), cyan, false, false, null, false, false, 1.6f, false, 0f);
                    // Zeroing ChargeLevel makes the release happen once. Without it, the 600
                    // threshold would stay met and the release would repeat every idle frame.
                    ChargeLevel = 0f;
                }
            }

            // This block shares shockTimer with the storm-burst block, so its 0.12 s period can be
            // shortened when both are active.
            if (HasChainSpark && GetPassiveBonus() > 0.15f && charging)
            {
                shockTimer -= deltaSeconds;
                if (shockTimer <= 0f)
                {
                    shockTimer = 0.12f;
                    // At a passive bonus of 0.5 or more the spark turns white and extra glow
                    // particles are added.
                    Color sparkColor = GetPassiveBonus() >= 0.5f ? Color.White : CurrentColor();
                    particles?.SpawnCustomParticle(Position, new Vector2(0, -40), 0.3f, sparkColor, 7f, 1f, 0f);
                    if (GetPassiveBonus() >= 0.5f)
                    {
                        particles?.SpawnGlowingParticles(Position, 2, CurrentColor(), GlowAlpha);
                    }
                }
            }

            if (Bulwark && !IsDead())
            {
                // Bulwark engages after 1 s without charging. IsGlowing holds the previous state
                // so the announcement only plays on entry.
                bool charged = elapsedTime2 >= 1f;
                if (charged && !IsGlowing)
                {
                    Color starfallColor = new Color(255, 200, 90);
                    particles?.SpawnShockwaveRing(Position, 600f, starfallColor, 0.8f, ArcSegmentCount);
                    particles?.SpawnDivinePillar(Position, 30, Color.White, starfallColor, 520f, BeamLength);
                    FloatingText.Spawn($"{Localization.LocalizedText.StarfallText()}{GetLevel()}", Localization.LocalizedText.StarfallCaption(), Position + new Vector2(0, -190), starfallColor, false, false, null, false, false, 1.6f, false, 0f);
                    // Zeroing pillarTimer makes the first pulse fire on this same frame instead of
                    // after 2 s.
                    pillarTimer = 0f;
                }
                IsGlowing = charged;
                if (charged)
                {
                    pillarTimer -= deltaSeconds;
                    if (pillarTimer <= 0f)
                    {
                        // Every 2 s, each valid target within 600 has its move speed set to 2.5
                        // through the game.
                        pillarTimer = 2f;
                        foreach (var hit in GetUnitsById().Values)
                        {
                            if (hit.HasHealth() && IsValidTarget(hit) && Vector2.Distance(Position, GetAnchorPosition(hit)) <= 600f)
                            {
                                game.SetMoveSpeed(hit, 2.5f);
                            }
                        }
                        particles?.SpawnShockwaveRing(Position, 600f, new Color(255, 200, 90), 0.9f, 9f);
                        particles?.SpawnGlowingUpwardParticles(Position, 8, new Color(255, 220, 130), 1.2f);
                    }
                }
            }
            else
            {
                IsGlowing = false;
            }

            if (Deadeye && !IsDead())
            {
                // The idle time needed halves from 1.5 s to 0.75 s when the hero has flag
                // BitFiveTwelve. IsReady carries the previous state so the announcement plays
                // once.
                bool eternallyKept = elapsedTime2 >= (HasHeroFlag(PixelFlags.BitFiveTwelve) ? 0.75f : 1.5f);
                if (eternallyKept && !IsReady)
                {
                    particles?.SpawnShockwaveRing(Position, 400f, Color.White, GlowAlpha, 10f);
                    particles?.SpawnGlowingExplosionParticles(Position, 10, Color.White, 0.9f);
                    FloatingText.Spawn($"{Localization.LocalizedText.DeadeyeText()}{GetLevel()}", Localization.LocalizedText.DeadeyeCaption(), Position + new Vector2(0, -190), Color.White, false, false, null, false, false, 1.6f, false, 0f);
                }
                IsReady = eternallyKept;
                if (eternallyKept)
                {
                    starfallTimer -= deltaSeconds;
                    if (starfallTimer <= 0f)
                    {
                        starfallTimer = 0.5f;
                        particles?.SpawnCustomParticle(Position + new Vector2(0, -120), new Vector2(0, -30), 0.25f, Color.White, 8f, 1f, 0f);
                    }
                }
            }
            else
            {
                IsReady = false;
            }

            if (OrbitCount > 0 && !IsDead())
            {
                // There is always one more shard than OrbitCount, spaced evenly on a 240-unit
                // circle turning at 2.4 rad/s. OrbitCount 2 gives three shards 2π/3 apart.
                int shardCount = OrbitCount + 1;
                OrbitAngle += deltaSeconds * 2.4f;
                orbitPulseTimer -= deltaSeconds;
                orbitTickTimer -= deltaSeconds;
                // Damage and visuals use separate clocks. Damage fires every 0.35 s and particles
                // every 0.05 s, and each timer resets only when it fires.
                bool rotateDamage = orbitPulseTimer <= 0f;
                if (rotateDamage)
                {
                    orbitPulseTimer = 0.35f;
                }
                bool spin = orbitTickTimer <= 0f;
                if (spin)
                {
                    orbitTickTimer = 0.05f;
                }
                for (int s = 0; s < shardCount; s++)
                {
                    float angle = OrbitAngle + MathHelper.TwoPi * s / shardCount;
                    Vector2 point = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 240f;
                    // The tangent is perpendicular to the radius, so the trailing particles streak
                    // along the direction of rotation.
                    Vector2 tangent = new Vector2(-MathF.Sin(angle), MathF.Cos(angle));
                    if (spin && particles != null)
                    {
                        particles.SpawnGlowingParticles(point, 1, CurrentColor(), 0.3f);
                        particles.SpawnCustomParticle(point, tangent * 300f, 0.28f, CurrentColor(), 8f, 1f, 0f);
                        particles.SpawnCustomParticle(point - tangent * 20f, tangent * 180f, 0.22f, Color.White, 5f, 1f, 0f);
                    }
                    if (rotateDamage)
                    {
                        // Half the damage output, with a minimum of 1, is applied per shard. A
                        // creature within 110 of two shards takes it twice in one pulse.
                        long damage = Math.Max(1L, GetDamageOutput() / 2);
                        foreach (var hit in GetUnitsById().Values)
                        {
                            if (!hit.HasHealth() || !IsValidTarget(hit) || Vector2.Distance(point, GetAnchorPosition(hit)) > 110f)
                                continue;
                            ApplyDamage(hit, damage);
                            particles?.SpawnGlowingExplosionParticles(GetAnchorPosition(hit), 4, CurrentColor(), 0.5f);
                        }
                    }
                }
            }

            if (FrostLevel > 0 && !IsDead())
            {
                // The pull radius is 400 at level 1 and grows by BaseSpeed for each further level.
                float pullR = 400f + BaseSpeed * (FrostLevel - 1);
                frostTickTimer2 -= deltaSeconds;
                frostRingTimer -= deltaSeconds;

                if (frostTickTimer2 <= 0f)
                {
                    frostTickTimer2 = 0.5f;
                    // The factor is 1 − 0.15 × level, floored at 0.55. Level 1 gives 0.85, and
                    // level 3 and above give 0.55. It is passed with GlowAlpha, in the same
                    // argument pattern as the projectile slow (factor, duration).
                    float slow = System.Math.Max(0.55f, 1f - 0.15f * FrostLevel);
                    foreach (var hit in GetUnitsById().Values)
                    {
                        if (hit.HasHealth() && IsValidTarget(hit) && Vector2.Distance(Position, GetAnchorPosition(hit)) <= pullR)
                            game.MoveEntity(hit, slow, GlowAlpha);
                    }
                }
                if (frostRingTimer <= 0f)
                {
                    frostRingTimer = 1.6f;
                    particles?.SpawnShockwaveRing(Position, pullR, new Color(120, 220, 255), 1.4f, 7f);
                }
            }

            if (HasVenomAura && !IsDead())
            {
                venomTimer -= deltaSeconds;
                if (venomTimer <= 0f)
                {
                    venomTimer = 0.5f;
                    // Flag BitOneTwentyEight widens the radius from 280 to 380 and doubles the
                    // total amount.
                    bool dominatedAndZealous = HasHeroFlag(PixelFlags.BitOneTwentyEight);
                    float healRadius = dominatedAndZealous ? 380f : 280f;
                    // Worked example: a damage output of 1000 and 50 kills give max(50, 150) =
                    // 150. With the flag that becomes 300, and each target in range receives half,
                    // 150, with a minimum of 1.
                    long totalHeal = Math.Max(GetKillCount(), (long)(GetDamageOutput() * 0.15)) * (dominatedAndZealous ? 2 : 1);
                    long perTarget = Math.Max(1L, totalHeal / 2);
                    Color green = new Color(120, 220, 90);
                    int cured = 0;
                    foreach (var ally in GetUnitsById().Values)
                    {
                        if (!ally.HasHealth() || !IsValidTarget(ally) || Vector2.Distance(Position, GetAnchorPosition(ally)) > healRadius)
                            continue;
                        ApplyDamage(ally, perTarget);
                        // Only the first five targets get particles, but all of them in range are
                        // affected. The ring below uses a fixed 280 radius regardless of
                        // healRadius.
                        if (cured++ < 5)
                            particles?.SpawnUpwardParticles(GetAnchorPosition(ally), 3, green, 0.5f, 1f);
                    }
                    if (cured > 0)
                        particles?.SpawnShockwaveRing(Position, 280f, green, 0.5f, 6f);
                }
            }

            if (HasMarkAura && !IsDead())
            {
                markTimer -= deltaSeconds;
                if (markTimer <= 0f)
                {
                    markTimer = 1.5f;
                    bool crit = false;
                    foreach (var kotus in game.Cells.Values)
                    {
                        // Only active cells whose OwnerId equals GetLevel() and whose centre lies
                        // within 600 get BoostTimer set to 5. The ring plays only if at least one
                        // matched.
                        if (kotus == null || !kotus.IsActive() || kotus.OwnerId != GetLevel())
                            continue;
                        if (Vector2.Distance(kotus.GetCenter(), Position) > 600f)
                            continue;
                        kotus.BoostTimer = 5f;
                        crit = true;
                    }
                    if (crit)
                    {
                        particles?.SpawnShockwaveRing(Position, 600f, new Color(255, 160, 80), 1.2f, 6f);
                        particles?.SpawnGlowingUpwardParticles(Position, 6, new Color(255, 180, 100), 1f);
                    }
                }
            }
        }
        /// <summary>
        /// Iterates from the end so that RemoveAt(index) does not shift entries that have not been
        /// visited yet.
        /// </summary>
        void AdvanceProjectiles(float deltaSeconds, DungeonMap map)
        {
            // Falls back to a 300-unit tile when no map is given. The value sizes the cell hit
            // test below.
            int tileSize = (map != null) ? map.TileSize() : 300;
            for (int index = Projectiles.Count - 1; index >= 0; index--)
            {
                ProjectileSettings shot = Projectiles[index];
                // A homing shot only tests its own TargetCreature or TargetBuilding and skips the
                // minion and enemy checks entirely.
                bool homing = UpdateHomingShot(shot);
                // Hits are tested along the segment from previous to the new position. At 3000
                // speed and a 1/60 s frame a shot moves 50 units, which a point test at the end
                // could skip past.
                float step = shot.Speed * deltaSeconds;
                Vector2 previous = shot.Position;
                shot.Position += shot.Direction * step;
                shot.Traveled += step;
                shot.Trail.Add(shot.Position);
                // The trail keeps at most the latest 10 positions by dropping the oldest.
                if (shot.Trail.Count > 10)
                {
                    shot.Trail.RemoveAt(0);
                }
                SpawnSparkParticles(shot.Position, shot.Direction, shot.Size, shot.IsCannonball, shot.Tint, ++shot.SparkCounter);
                // A returning shot is steered after it moves, so the new heading applies from the
                // next frame. The shot disappears once within 70 units of the hero.
                if (shot.IsReturning)
                {
                    Vector2 toHero = Position - shot.Position;
                    float distance = toHero.Length();
                    if (distance <= 70f)
                    {
                        Projectiles.RemoveAt(index);
                        continue;
                    }
                    shot.Direction = (toHero / distance);
                }
                bool finished = false;
                foreach (var creature in GetUnitsById().Values)
                {
                    if (!creature.HasHealth() || !IsValidTarget(creature) || shot.HitCreatures.Contains(creature.Id()))
                    {
                        continue;
                    }
                    if (homing && creature != shot.TargetCreature)
                    {
                        continue;
                    }
                    float segmentDistance = DistanceToSegment(GetAnchorPosition(creature), previous, shot.Position);
                    // The base radius is the larger of 90 and half the creature's width.
                    // Cannonballs add 40 + 45 × Size, so Size 1 gives +85. Other shots add 35 ×
                    // (Size − 1), so the 0.9-size blades subtract 3.5.
                    float hitRadius = Math.Max(90f, creature.GetWidth() * 0.5f) + (shot.IsCannonball ? (40f + 45f * shot.Size) : (35f * (shot.Size - 1f)));
                    if (segmentDistance <= hitRadius)
                    {
                        shot.HitCreatures.Add(creature.Id());
                        long damage = shot.Damage;
                        int soulReaper = CountTrait(ItemTrait.SoulReaperBead);
                        if (soulReaper > 0)
                        {
                            // Each bead adds 0.001 × Traveled as a fraction, capped at 0.8 per
                            // bead. With one bead, 500 units travelled gives 1.5× damage, and from
                            // 800 units on it stays at 1.8×.
                            damage = (long)(damage * (1.0 + Math.Min(0.8f * soulReaper, (float)shot.Traveled / 10f * 0.01f * soulReaper)));
                        }
                        int razorguard = CountTrait(ItemTrait.RazorguardBead);
                        // Razorguard applies when the creature's near edge is within OrbitRadius
                        // of the hero, multiplying damage by 1 + GlowAlpha × count.
                        if (razorguard > 0 && Vector2.Distance(Position, GetAnchorPosition(creature)) - creature.GetWidth() * 0.5f <= OrbitRadius)
                        {
                            damage = (long)(damage * (1.0 + GlowAlpha * razorguard));
                            MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(GetAnchorPosition(creature), 6, Color.White, 0.8f);
                        }
                        ApplyDamage(creature, damage);
                        ApplyHitEffects(creature);
                        if (shot.SlowDuration > 0f && creature.HasHealth())
                        {
                            MainGame.Instance().MoveEntity(creature, shot.SlowFactor, shot.SlowDuration);
                        }
                        SpawnPulse(GetAnchorPosition(creature), true);
                        SpawnImpactEffect(shot, GetAnchorPosition(creature));
                        SpreadDamage(GetAnchorPosition(creature), damage, creature);
                        TryChainExplode(creature, damage);
                        shot.HitCount++;
                        // At most one creature is hit per frame. The loop breaks either way, and
                        // the shot finishes only when HitCount reaches MaxHits.
                        if (shot.HitCount < shot.MaxHits)
                        {
                            break;
                        }
                        finished = true;
                        break;
                    }
                }
                if (!finished && !homing)
                {
                    // Minions and enemies are found near the current position within 100, not
                    // along the swept segment. HitIds stops the same one being hit twice.
                    var minion = FindNearestMinion(shot.Position, 100f);
                    if (minion != null && !shot.HitIds.Contains(minion.GetId()))
                    {
                        shot.HitIds.Add(minion.GetId());
                        minion.TakeDamage(shot.Damage);
                        ApplyOnHitEffects(shot.Damage);
                        SpawnPulse(minion.Position, true);
                        SpawnImpactEffect(shot, minion.Position);
                        shot.HitCount++;
                        if (shot.HitCount >= shot.MaxHits)
                        {
                            finished = true;
                        }
                    }
                }
                if (!finished && !homing)
                {
                    var enemy = FindNearestEnemy(shot.Position, 100f, true);
                    if (enemy != null && !shot.HitIds.Contains(enemy.Value.Key))
                    {
                        shot.HitIds.Add(enemy.Value.Key);
                        ApplyDrain(enemy.Value.Key, shot.Damage);
                        SpawnPulse(enemy.Value.Value.Position, true);
                        SpawnImpactEffect(shot, enemy.Value.Value.Position);
                        shot.HitCount++;
                        if (shot.HitCount >= shot.MaxHits)
                        {
                            finished = true;
                        }
                    }
                }
                // Cells are considered only by piercing shots or by shots that have hit nothing
                // yet. A non-piercing shot finishes on its first cell. A piercing shot counts the
                // hit but is not checked against MaxHits here.
                if (!finished && (shot.PiercesBuildings || shot.HitCount == 0))
                {
                    foreach (var cell in MainGame.Instance().Cells.Values)
                    {
                        if (!HasAbility(cell) || shot.HitBuildings.Contains(cell.Id))
                        {
                            continue;
                        }
                        if (homing && cell != shot.TargetBuilding)
                        {
                            continue;
                        }
                        Vector2 cellCenter = cell.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                        // A cell is hit when the shot is within tileSize × GlowAlpha of the cell's
                        // centre.
                        if (Vector2.Distance(shot.Position, cellCenter) > tileSize * GlowAlpha)
                        {
                            continue;
                        }
                        shot.HitBuildings.Add(cell.Id);
                        ApplyMinionDamage(cell, shot.Damage);
                        SpawnPulse(cellCenter, true);
                        SpawnImpactEffect(shot, cellCenter);
                        if (shot.PiercesBuildings)
                        {
                            shot.HitCount++;
                            break;
                        }
                        finished = true;
                        break;
                    }
                }
                // A finished shot with bounces left retargets to the nearest unhit creature within
                // 700. It then gets a fresh hit count, distance and 900 range, and 80% damage, so
                // 100 becomes 80 and then 64. With no candidate, finished stays true and the shot
                // is removed below.
                if (finished && shot.Bounces > 0)
                {
                    Creature nextTarget = null;
                    float nearest = 700f;
                    foreach (var candidate in GetUnitsById().Values)
                    {
                        if (!candidate.HasHealth() || !IsValidTarget(candidate) || shot.HitCreatures.Contains(candidate.Id()))
                        {
                            continue;
                        }
                        float candidateDistance = Vector2.Distance(shot.Position, GetAnchorPosition(candidate));
                        if (candidateDistance < nearest)
                        {
                            nearest = candidateDistance;
                            nextTarget = candidate;
                        }
                    }
                    if (nextTarget != null)
                    {
                        Vector2 bounceDir = GetAnchorPosition(nextTarget) - shot.Position;
                        // Guards Normalize against a zero vector when the shot sits exactly on the
                        // target's anchor.
                        if (bounceDir != Vector2.Zero)
                        {
                            bounceDir.Normalize();
                        }
                        shot.Direction = bounceDir;
                        shot.Bounces--;
                        shot.HitCount = 0;
                        shot.Traveled = 0f;
                        shot.Range = 900f;
                        shot.Damage = Math.Max(1L, (long)(shot.Damage * 0.8f));
                        MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(shot.Position, 6, CurrentColor(), 0.7f);
                        MainGame.Instance().Particles()?.SpawnTracerLine(shot.Position, shot.Position + bounceDir * 160f, Color.White, 8);
                        finished = false;
                    }
                }
                // Reached only by primary shots that expire without finishing. Clearing the hit
                // sets lets the shot strike the same targets on the way back. A range of
                // float.MaxValue means it ends only at the hero or on finishing. IsPrimary false
                // stops a second turn, and continue skips removal.
                if (!finished && shot.Traveled >= shot.Range && shot.IsPrimary && !shot.IsReturning && CountTrait(ItemTrait.MirrorBead) > 0)
                {
                    // Зеркальный бисер, начинает возвращаться
                    shot.IsReturning = true;
                    shot.IsPrimary = false;
                    shot.HitCreatures.Clear();
                    shot.HitBuildings.Clear();
                    shot.HitIds.Clear();
                    shot.HitCount = 0;
                    shot.Traveled = 0f;
                    shot.Range = float.MaxValue;
                    shot.Damage = Math.Max(1L, (long)(shot.Damage * 0.6f));
                    MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(shot.Position, 6, CurrentColor(), 0.7f);
                    continue;
                }
                // Because the mirror branch continues, a mirror return takes precedence over this
                // one. The blast damage is 40% of shot damage per RubyBead, with a minimum of 1.
                if (!finished && shot.Traveled >= shot.Range && shot.HitCount == 0 && shot.IsPrimary && CountTrait(ItemTrait.RubyBead) > 0)
                {
                    // Рубиновый бисер, при истечении срока действия взрывается на месте
                    PendingBlasts.Add((shot.Position, 3, Math.Max(1L, (long)(shot.Damage * 0.4f * CountTrait(ItemTrait.RubyBead))), 0));
                    MainGame.Instance().Particles()?.SpawnUpwardParticles(shot.Position, 6, CurrentColor(), 0.6f, 1f);
                }
                if (finished || shot.Traveled >= shot.Range)
                {
                    // The spent-shot visual plays only for non-cannonball, non-returning shots
                    // that expired with no hits.
                    if (!finished && shot.HitCount == 0 && !shot.IsCannonball && !shot.IsReturning)
                    {
                        MainGame.Instance().Particles()?.SpawnSpentShot(shot.Position, shot.Direction, shot.Tint ?? CurrentColor(), shot.Size);
                    }
                    Projectiles.RemoveAt(index);
                }
            }
        }
        /// <summary>
        /// Cannonballs get no impact sparks. Other shots spray sparks along their direction, tinted
        /// with Tint or the current colour.
        /// </summary>
        void SpawnImpactEffect(ProjectileSettings shot, Vector2 position)
        {
            if (shot.IsCannonball)
            {
                // Пушечная бомба — без искр
            }
            else
            {
                MainGame.Instance().Particles()?.SpawnImpactSparks(position, shot.Direction, shot.Tint ?? CurrentColor(), shot.Size);
            }
        }
        /// <summary>
        /// Projects point onto the segment and clamps the parameter to 0..1. For start (0,0), end
        /// (10,0) and point (5,3), t is 0.5 and the result is 3. For point (15,0), t clamps to 1
        /// and the result is 5. A near-zero segment, from a shot that did not move, falls back to
        /// the plain distance.
        /// </summary>
        static float DistanceToSegment(Vector2 point, Vector2 start, Vector2 end)
        {
            Vector2 segment = end - start;
            float lengthSq = segment.LengthSquared();
            if (lengthSq < 0.0001f)
            {
                return Vector2.Distance(point, start);
            }
            float t = MathHelper.Clamp(Vector2.Dot(point - start, segment) / lengthSq, 0f, 1f);
            Vector2 closest = start + (segment * t);
            return Vector2.Distance(point, closest);
        }
        /// <summary>
        /// Does nothing without a RefractionBead. The counter advances only while the bead is held,
        /// and blades fire on every third call: counts 1 and 2 return, and 3 fires.
        /// </summary>
        void FireBladeVolley(Vector2 direction, long damage)
        {
            if (CountTrait(ItemTrait.RefractionBead) <= 0)
            {
                return;
            }
            bladeCounter++;
            if (bladeCounter % 3 != 0)
            {
                return;
            }

            // Atan2 makes the blade angles independent of direction's length. The four blades
            // spread at ±0.18 and ±0.36 radians around it.
            float offset = MathF.Atan2(direction.Y, direction.X);
            float[] deviations = new float[]
            {
                -0.36f,
                -0.18f,
                0.18f,
                0.36f
            };
            for (int i = 0; i < deviations.Length; i++)
            {
                float angle = offset + deviations[i];
                Vector2 dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                Projectiles.Add(new ProjectileSettings
                {
                    Position = Position,
                    Direction = dir,
                    Speed = 3000f,
                    Range = ScaledCooldown(450f),
                    Damage = damage,
                    MaxHits = 1 + CountTrait(ItemTrait.PiercingBead),
                    Bounces = PierceCount(),
                    Size = 0.9f
                });
            }
            MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(Position + direction * 80f, 10, CurrentColor(), 0.9f);
            FloatingText.Spawn($"{Localization.LocalizedText.BladeVolleyText()}{GetLevel()}", Localization.LocalizedText.BladeVolleyCaption(), Position + new Vector2(0f, -150f), CurrentColor(), false, false, null, false, false, 1f, false, 0f);
        }
        /// <summary>
        /// Launches a cannonball-type shot at speed 1250 tinted HolyColor. A zero direction falls
        /// back to +X, and any other direction is normalised so the speed holds.
        /// </summary>
        void LaunchBolt(Vector2 direction, long damage, float size, float range, int maxHits, bool isPrimary = false, float power = 0f)
        {
            if (direction == Vector2.Zero)
            {
                direction = new Vector2(1f, 0f);
            }
            else
            {
                direction.Normalize();
            }
            Projectiles.Add(new ProjectileSettings
            {
                Position = Position,
                Direction = direction,
                Speed = 1250f,
                Range = range,
                Damage = damage,
                MaxHits = maxHits,
                Bounces = PierceCount(),
                Size = size,
                IsCannonball = true,
                Power = power,
                Tint = HolyColor,
                IsPrimary = isPrimary
            });
            MainGame.Instance().Particles()?.SpawnCustomParticle(Position + direction * 100f, direction * 520f, 0.14f, Color.White, 8f, 1f, 0f);
        }
        /// <summary>
        /// Does nothing without a MeteorBead. It fires every 5th call when the upgrade trait count
        /// is 2 or more, otherwise every 8th call.
        /// </summary>
        void ReleaseMeteorNova()
        {
            if (CountTrait(ItemTrait.MeteorBead) <= 0)
            {
                return;
            }
            int interval = CountTrait(Localization.LocalizedText.MeteorUpgradeTrait()) >= 2 ? 5 : 8;
            pulseCounter++;
            if (pulseCounter % interval != 0)
            {
                return;
            }
            ParticleSystem particles = MainGame.Instance().Particles();
            Color meteorColor = new Color(210, 175, 110);
            int shoves = 0;
            foreach (var creature in GetUnitsById().Values)
            {
                if (!creature.HasHealth() || !IsValidTarget(creature))
                    continue;
                Vector2 to = GetAnchorPosition(creature);
                float distance = Vector2.Distance(Position, to);
                if (distance > 1000f)
                    continue;
                // A creature closer than 1 unit is pushed along +X, which avoids dividing by a
                // near-zero distance.
                Vector2 dir = distance > 1f ? (to - Position) / distance : new Vector2(1f, 0f);
                MainGame.Instance().MoveToPoint(creature, dir * 260f);
                // Each creature within 1000 is moved by a 260-unit offset away from the hero, then
                // given a 0.01 factor for 0.5 s in the same pattern as the other MoveEntity slows.
                // Only the first 12 get particles.
                MainGame.Instance().MoveEntity(creature, 0.01f, 0.5f);
                if (shoves++ < 12)
                    particles?.SpawnUpwardParticles(to, 5, meteorColor, 1f, 1f);
            }
            particles?.SpawnMeteorShockwave(Position, 1000f, meteorColor, new Color(140, 105, 60), 1.4f);
            particles?.SpawnShockwaveRing(Position, 1000f, meteorColor, 0.8f, 22f);
            particles?.SpawnNovaPulse(Position, 1000f, Color.Lerp(meteorColor, Color.White, 0.4f), 80, 560f, 40, 1.3f);
            MainGame.Instance().Camera?.Shake(9.0f, RingThickness);
            FloatingText.Spawn($"{Localization.LocalizedText.MeteorText()}{GetLevel()}", Localization.LocalizedText.MeteorCaption(), Position + new Vector2(0, -190), meteorColor, false, false, null, false, false, 1.6f, false, 0f);
        }
        /// <summary>
        /// While anchored, the hero keeps heading to Anchor until within BaseSpeed of it. Straying
        /// beyond LeashRange sets the anchored state. Otherwise the nearest valid candidate within
        /// max(DefaultRange, GetAttackRange2()) becomes the target.
        /// </summary>
        void SelectTarget(List<Creature> candidates)
        {
            float distToTarget = Vector2.Distance(Position, Anchor);
            if (IsAnchored)
            {
                if (distToTarget <= BaseSpeed)
                    IsAnchored = false;
                else
                {
                    MoveTarget = Anchor;
                    return;
                }
            }
            if (distToTarget > LeashRange)
            {
                IsAnchored = true;
                MoveTarget = Anchor;
                return;
            }
            Creature target = null;
            float continueDist = Math.Max(DefaultRange, GetAttackRange2());
            foreach (var m in candidates)
            {
                if (m == null || !m.HasHealth() || !IsValidTarget(m))
                    continue;
                float dist = Vector2.Distance(Position, GetAnchorPosition(m));
                if (dist < continueDist)
                {
                    continueDist = dist;
                    target = m;
                }
            }
            // With no target, the hero heads back to Anchor only when farther than BeamLength from
            // it. Otherwise MoveTarget is left unchanged.
            if (target == null)
            {
                if (distToTarget > BeamLength)
                    MoveTarget = Anchor;
                return;
            }
            Vector2 p = GetAnchorPosition(target);
            float reach = CanAutoAttack() ? GetAttackRange2() : GetTotalMoveSpeed();
            // Reach is measured to the target's edge, using half its width. Within reach, the hero
            // stops moving, aims and attacks. Otherwise it moves toward the target.
            if (Vector2.Distance(Position, p) - target.GetWidth() * 0.5f <= reach)
            {
                MoveTarget = null;
                Aim(p);
                TryAttack(p);
            }
            else
            {
                MoveTarget = p;
            }
        }
        /// <summary>
        /// Clears only isPaused and leaves every other timer and flag as it is.
        /// </summary>
        public void ResetState2() { isPaused = false; }
    }
}
