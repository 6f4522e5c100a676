/*
 * Applies area damage, finds targets and plays particle effects for the hero, reaching all shared
 * game state through MainGame.Instance(). The targeting helpers scan creatures, the Abilities
 * list, battle heroes and map cells in a fixed order. The per-frame UpdateTimers3 and
 * UpdateVisuals count down timer fields and fire a finishing effect on the frame a timer runs out.
 * Later follow-ups are queued on DelayedActions, each with a delay in A and a callback in jyd,
 * instead of running inline. The visual helpers return early when Particles() is null, while the
 * damage and timer logic keeps running through null-conditional particle calls.
 */
using System;
using System.Collections.Generic;
using Boss;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public partial class Hero
{
    /// <summary>
    /// Damages everything within radius of center in four groups, in this order: creatures,
    /// Abilities entries, battle heroes, then map cells. All four groups share one hits counter,
    /// and the method returns as soon as that counter reaches maxHits, so earlier groups take
    /// priority. For example, with maxHits = 3 and two creatures in range, only one target from the
    /// later groups is hit. The default of int.MaxValue leaves the count uncapped. The distance
    /// test uses &lt;=, so a target exactly on the radius counts.
    /// </summary>
    private void ApplyAreaHit(Vector2 center, float radius, long damage, float knockback, DungeonMap map, int maxHits = 2147483647)
    {
        int hits = 0;
        foreach (Creature creature in GetUnitsById().Values)
        {
            if (hits >= maxHits) return;
            if (creature.HasHealth() && IsValidTarget(creature) && Vector2.Distance(center, GetAnchorPosition(creature)) <= radius)
            {
                ApplyDamage(creature, damage);
                // Knockback goes only to a creature that survived the hit, and only when knockback
                // is positive.
                if (knockback > 0f && creature.HasHealth()) MainGame.Instance().MoveEntity(creature, 0.5f, knockback);
                hits++;
            }
        }
        foreach (H ability in MainGame.Instance().Abilities)
        {
            if (hits >= maxHits) return;
            // Entries whose F() returns true, or whose hdr lies beyond radius, are skipped. A hit
            // entry also triggers ApplyOnHitEffects with the same damage.
            if (ability.F() || Vector2.Distance(center, ability.hdr) > radius) continue;
            ability.b(damage); ApplyOnHitEffects(damage); hits++;
        }
        Battle battle = MainGame.Instance().ActiveBattle;
        // Battle heroes are considered only when a battle exists and the game is neither on the
        // loading screen nor in endless mode.
        if (battle != null && !MainGame.Instance().IsLoadingScreen() && !MainGame.Instance().IsEndlessMode())
            foreach (KeyValuePair<int, Hero2> entry in battle.G())
            {
                if (hits >= maxHits) return;
                Hero2 other = entry.Value;
                // The damage goes through ApplyDrain, keyed by the dictionary key rather than by
                // the Hero2 object. Null or dead entries and keys that CanTargetId rejects are
                // passed over.
                if (other == null || other.isDead || !CanTargetId(entry.Key) || Vector2.Distance(center, other.Position) > radius) continue;
                ApplyDrain(entry.Key, damage); hits++;
            }
        // With no map, the tile size falls back to 300, the same default FindTarget uses.
        int tileSize = map?.TileSize() ?? 300;
        foreach (GameContext cell in MainGame.Instance().Cells.Values)
        {
            if (hits >= maxHits) return;
            if (!HasAbility(cell)) continue;
            // cell.myf is offset by half a tile so the distance is measured from the cell's
            // middle; with tileSize 300 the offset is (150, 150).
            Vector2 cellCenter = cell.myf + new Vector2(tileSize / 2f, tileSize / 2f);
            if (Vector2.Distance(center, cellCenter) <= radius) { ApplyMinionDamage(cell, damage); hits++; }
        }
    }

    /// <summary>
    /// Returns the closest Abilities entry strictly inside radius, or null. best starts at radius,
    /// so an entry exactly on the radius is excluded, unlike the inclusive test in ApplyAreaHit.
    /// Entries whose F() is true are ignored.
    /// </summary>
    private static H FindNearestMinion(Vector2 center, float radius)
    {
        H nearest = null;
        float best = radius;
        foreach (H candidate in MainGame.Instance().Abilities)
        {
            if (candidate.F()) continue;
            float distance = Vector2.Distance(center, candidate.hdr);
            if (distance < best) { best = distance; nearest = candidate; }
        }
        return nearest;
    }

    /// <summary>
    /// Drops 14 sparkles onto random points in the circle. Distance is NextDouble() * radius
    /// without a square root, so points bunch toward center, unlike the even spread in
    /// UpdateVisuals.
    /// </summary>
    private static void SpawnHealingSparkles(Vector2 center, float radius)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null) return;
        Random rng = MainGame.Instance().Rng;
        Color tint = new Color(150, 240, 170);
        for (int index = 0; index < 14; index++)
        {
            float angle = (float)(rng.NextDouble() * 2.0 * Math.PI);
            float distance = (float)rng.NextDouble() * radius;
            Vector2 target = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * distance;
            // Each streak starts 460 above and 35 to the right of its landing point. With velocity
            // (-80, 1050) it moves down and to the left, back toward the target.
            Vector2 start = target + new Vector2(35f, -460f);
            Vector2 velocity = new Vector2(-80f, 1050f);
            particles.SpawnCustomParticle(start, velocity, 0.42f, Color.White, 8f, 1.0f, 0f);                         // the white-hot lead
            // The tinted trail starts velocity * 0.05 = (-4, 52.5) behind the lead and shares its
            // velocity, so it follows the same path.
            particles.SpawnCustomParticle(start - velocity * 0.05f, velocity, 0.42f, tint, 6f, 1.0f, 0f);
            particles.SpawnCustomParticle(target, new Vector2(0f, -60f), 0.25f, tint, 5f, 1.0f, 0f);
        }
    }

    /// <summary>
    /// Picks the nearest creature within radius that has health, is a valid target and for which
    /// A(creature) is false. Map cells are searched only if no creature qualifies, so any creature
    /// in range wins over a closer cell. At most one element of the returned pair is non-null, and
    /// both are null when nothing is strictly inside radius.
    /// </summary>
    private (Creature, GameContext) FindTarget(Vector2 center, float radius, DungeonMap map)
    {
        Creature nearest = null; float best = radius;
        foreach (Creature creature in GetUnitsById().Values)
        {
            if (creature.HasHealth() && IsValidTarget(creature) && !A(creature))
            {
                float distance = Vector2.Distance(center, GetAnchorPosition(creature));
                if (distance < best) { best = distance; nearest = creature; }
            }
        }
        if (nearest != null) return (nearest, null);
        int tileSize = map?.TileSize() ?? 300;
        GameContext nearestCell = null; float bestCell = radius;
        foreach (GameContext cell in MainGame.Instance().Cells.Values)
        {
            if (!HasAbility(cell)) continue;
            float distance = Vector2.Distance(center, cell.myf + new Vector2(tileSize / 2f, tileSize / 2f));
            if (distance < bestCell) { bestCell = distance; nearestCell = cell; }
        }
        return (null, nearestCell);
    }

    /// <summary>
    /// Maps spell.jej to a tint; any class not listed gets the pale green default.
    /// </summary>
    private static Color GetHeroColor(SpellData spell)
    {
        switch (spell.jej)
        {
            case EvvaBex.HeroClass.Tank: return new Color(235, 120, 55);      // ember orange
            case EvvaBex.HeroClass.Holy: return HolyColor;
            case EvvaBex.HeroClass.Shadow: return ShadowColor;
            case EvvaBex.HeroClass.Warrior: return WarriorColor;
            case EvvaBex.HeroClass.Assassin: return AssassinColor;
            default: return new Color(130, 220, 150);
        }
    }

    /// <summary>
    /// Layers five particle bursts and a radial burst at center, scaling each count and each float
    /// argument by scale. Counts are truncated, so scale 0.5 gives 17, 10, 6, 13 and 11 particles
    /// and a 50-unit radial burst. The colors run from the plain tint up to pure white.
    /// </summary>
    internal static void PlayExplosionEffect(Vector2 center, Color color, float scale = 1f)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null) return;
        particles.SpawnExplosionParticles(center, (int)(34f * scale), color, 1.8f * scale);                               // tinted core
        particles.SpawnExplosionParticles(center, (int)(20f * scale), Color.White, 0.9f * scale);                     // hot white core
        particles.SpawnExplosionParticles(center, (int)(12f * scale), Color.Lerp(color, Color.White, 0.6f), 2.4f * scale); // bright far sparks
        particles.SpawnSpiralParticles(center, (int)(26f * scale), Color.Lerp(color, Color.White, 0.25f), 1.3f * scale); // spinning tint ring
        particles.SpawnUpwardParticles(center, (int)(22f * scale), Color.Lerp(color, Color.White, 0.5f), 1.6f * scale, 1.0f);
        SpawnRadialBurst(center, 100f * scale, Color.Lerp(color, Color.White, 0.3f));
    }

    /// <summary>
    /// Fires evenly spaced rays outward from a ring at 30% of radius. The spoke count is radius / 5
    /// clamped to 26..72, so radius 100 gives 26 (20 raised to the minimum), 240 gives 48 and 500
    /// gives 72. A non-positive radius spawns nothing.
    /// </summary>
    internal static void SpawnRadialBurst(Vector2 center, float radius, Color color)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null || radius <= 0f) return;
        int spokes = Math.Clamp((int)(radius / 5f), 26, 72);
        for (int spoke = 0; spoke < spokes; spoke++)
        {
            float angle = (float)(2.0 * Math.PI * spoke / spokes);
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            Vector2 start = center + direction * radius * 0.3f;
            particles.SpawnCustomParticle(start, direction * radius * 1.15f, 0.75f, color, 8f, 1.0f, 0f); // tinted lead ray
            if (spoke % 2 == 0) // every other spoke also runs a longer hot-white trail
            {
                particles.SpawnCustomParticle(start, direction * radius * 1.5f, 0.5f, Color.Lerp(color, Color.White, 0.7f), 5f, 1.0f, 0f);
            }
        }
    }

    /// <summary>
    /// Stacks three tethers from wide and dim to thin and white, then adds a small burst at the
    /// midpoint. col * 0.8f scales every channel, alpha included.
    /// </summary>
    internal static void SpawnTetherEffect(Vector2 from, Vector2 to, Color col)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null) return;
        particles.SpawnTetherParticles(from, to, col * 0.8f, 1.1f, 3.2f);                                          // the body
        particles.SpawnTetherParticles(from, to, Color.Lerp(col, Color.White, 0.4f), 0.7f, 1.6f); // the bright core
        particles.SpawnTetherParticles(from, to, Color.White, 0.35f, 0.7f); // the hot white lead
        particles.SpawnExplosionParticles(Vector2.Lerp(from, to, 0.5f), 8, Color.Lerp(col, Color.White, 0.5f), 0.6f);
    }

    /// <summary>
    /// Builds the aura around the hero's current Position and ends with SpawnAftershock at radius
    /// 240, so part of the effect plays later through DelayedActions.
    /// </summary>
    private void SpawnBossAura(Color color)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null) return;
        particles.SpawnSpiralParticles(Position, 36, color, 1.7f);
        particles.SpawnGlowingSpiralParticles(Position, 18, Color.Lerp(color, Color.White, 0.5f), 1.0f);
        particles.SpawnUpwardParticles(Position, 34, Color.Lerp(color, Color.White, 0.35f), 2.2f, 1.0f);
        particles.SpawnExplosionParticles(Position, 20, Color.White, 0.9f);
        SpawnAftershock(Position, 240f, color);
    }

    /// <summary>
    /// Moves the hero to target, setting both Position and Anchor and clearing MoveTarget and
    /// AttachedMarks so no earlier movement carries on. DashTimer2 and FlashTimer2 are set
    /// outright. PullTimer and the chill values are only raised through Math.Max, so a longer
    /// effect already running is kept.
    /// </summary>
    private void BeginCast(Vector2 target, DungeonMap map)
    {
        A(MainGame.Instance().Hud?.t(), target, 0.85f);
        Position = target; Anchor = target; MoveTarget = null; AttachedMarks?.Clear();
        DashTimer2 = 0.55f;
        FlashTimer2 = 0.35f;
        PullTimer = Math.Max(PullTimer, 0.3f);
        // Chill applies only when HasAbility(O.K) is true. Its strength is at least half of
        // GetAbilityMultiplier(O.K), for example at least 0.6 for a multiplier of 1.2, and
        // ChillTimer is at least 3.
        if (HasAbility(O.K)) { ChillStrength = Math.Max(ChillStrength, 0.5f * GetAbilityMultiplier(O.K)); ChillTimer = Math.Max(ChillTimer, 3f); }
    }

    /// <summary>
    /// Implodes at from, scatters particles along the segment to to, then plays an impact at to.
    /// </summary>
    internal static void SpawnChainBeamEffect(Vector2 from, Vector2 to)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        if (particles == null) return;
        Random rng = MainGame.Instance().Rng;
        particles.SpawnImplosion(from, 180f, 26, ShadowColor);
        particles.SpawnGlowingSpiralParticles(from, 10, GlowColor, 1.0f);
        Vector2 span = to - from;
        // steps is length / 45 clamped to 4..18, and the loop runs steps + 1 times so both
        // endpoints get particles. A 300-unit beam gives 6 steps, at t = 0, 1/6 … 1. When from
        // equals to, the clamp keeps steps at 4 so t never divides by zero, and every particle
        // lands at from.
        for (int steps = Math.Clamp((int)(span.Length() / 45f), 4, 18), step = 0; step <= steps; step++)
        {
            float t = (float)step / steps;
            Vector2 point = from + span * t;
            // The color fades from GlowColor at from to ShadowColor at to. The third argument
            // grows from 0.35 to 0.6 along the beam.
            Color color = Color.Lerp(GlowColor, ShadowColor, t);
            for (int index = 0; index < 3; index++)
            {
                // Each point gets three particles jittered up to ±45 on each axis; they drift
                // outward at 0.6 of their offset, plus a slight rise.
                Vector2 offset = new Vector2((float)(rng.NextDouble() - 0.5) * 90f, (float)(rng.NextDouble() - 0.5) * 90f);
                particles.SpawnCustomParticle(point + offset, offset * 0.6f + new Vector2(0f, -30f), 0.35f + 0.25f * t, color, 6f + 4f * (float)rng.NextDouble(), 1.0f, 0f);
            }
            if (step % 2 == 0) particles.SpawnGlowingParticles(point, 2, ShadowColor, 0.4f);
        }
        particles.SpawnTracerLine(from, to, ShadowColor, 14);
        particles.SpawnGlowingExplosionParticles(to, 14, ShadowColor, 1.0f);
        particles.SpawnShockwaveRing(to, 200f, ShadowColor, 0.35f, 6f);
        particles.SpawnUpwardParticles(to, 12, GlowColor, 1.2f, 1.0f);
    }

    private long ModifyIncomingDamage(Creature target, long damage)
    {
        // A null target gets the damage back unchanged and no effects play.
        if (target == null) return damage;
        ParticleSystem particles = MainGame.Instance().Particles();
        Vector2 position = GetAnchorPosition(target);
        // HashSet.Add returns false for an id already present, so the bonus applies only once per
        // target.Id() value. With a multiplier of 0.5, 100 damage becomes 150.
        if (HasAbility(O.L) && MarkedIds.Add(target.Id()))
        {
            // Once the set passes 600 entries it is emptied, including the id just added, so every
            // target can earn the bonus again.
            if (MarkedIds.Count > 600) MarkedIds.Clear();
            damage = (long)(damage * (1.0 + GetAbilityMultiplier(O.L)));
            particles?.SpawnGlowingExplosionParticles(position, 8, ShadowColor, 0.8f);

            FloatingText.A($"{Localization.LocalizedText.zp()}{GetLevel()}", Localization.LocalizedText.zQ(), position + new Vector2(0f, -90f), ShadowColor, false, false, (Texture2D)null, false, false, 1f, false, 0f);
        }
        // A pending ReflectTimer is used up by the next hit. Zeroing it makes the bonus fire once.
        // Zeroing CurseTimer2 also skips the curse particles in UpdateVisuals and the implosion
        // they end with. This bonus comes after the mark bonus, so the two multiply: 100 damage
        // with a mark multiplier of 0.5 and divineDamageMultiplier 2 becomes 150, then 300.
        if (ReflectTimer > 0f)
        {
            ReflectTimer = 0f; CurseTimer2 = 0f;
            // The result never drops below 1; for example, 500 damage times 0.001 truncates to 0
            // and is raised to 1.
            damage = Math.Max(1L, (long)(damage * divineDamageMultiplier));
            particles?.SpawnImplosion(position, 220f, 24, GlowColor);
            PlayExplosionEffect(position, ShadowColor, 1.5f);
            particles?.SpawnDivinePillar(position, 24, Color.White, ShadowColor, 460f, 44f);

            MainGame.Instance().Camera?.A(5f, 0.25f);

            FloatingText.A($"{Localization.LocalizedText.zq()}{GetLevel()}", Localization.LocalizedText.zR(), position + new Vector2(0f, -150f), Color.Lerp(ShadowColor, Color.White, 0.4f), false, false, (Texture2D)null, false, false, 1.8f, false, 0f);
        }
        return damage;
    }

    /// <summary>
    /// Queues state.A to run after 0.12, with the hero, target and damage stored in jzu, jzv and
    /// jzw. This happens only when the target is alive, the hero has O.M and a random roll passes.
    /// </summary>
    private void TrySpawnRecurringStrike(Creature target, long damage)
    {
        ChainStrikeState state = new ChainStrikeState { jzu = this, jzv = target, jzw = damage };
        if (state.jzv == null || !state.jzv.HasHealth() || !HasAbility(O.M)) return;
        // The chance is 0.25 * GetAbilityMultiplier(O.M), capped at 0.6, so a multiplier of 2
        // gives 0.5 and 3 gives 0.6. The >= test means a chance of 0 never passes.
        if (MainGame.Instance().Rng.NextDouble() >= Math.Min(0.6, 0.25 * GetAbilityMultiplier(O.M))) return;
        DelayedActions.Add(new DelayedAction { A = 0.12f, jyd = state.A });
    }

    private void UpdateTimers3(float elapsed)
    {
        // The three timers are independent, and nothing is done on frames where none of them is
        // positive.
        if (LiftTimer <= 0f && novaTimer <= 0f && DashTimer <= 0f) return;
        ParticleSystem particles = MainGame.Instance().Particles();
        if (LiftTimer > 0f)
        {
            LiftTimer -= elapsed;
            // progress runs from 0 to 1 over DashDuration, clamped at 1 by the Max. The smoothstep
            // p*p*(3-2p) eases the motion: p = 0.25 gives 0.15625 and p = 0.5 gives 0.5.
            float progress = 1f - Math.Max(0f, LiftTimer) / DashDuration;
            Position = Vector2.Lerp(dashStart, dashEnd, progress * progress * (3f - 2f * progress));
            particles?.SpawnGlowingExplosionParticles(Position, 2, isMarked ? AssassinColor : EmberColor, 0.5f);
            // On landing, a marked dash hands the finish to Detonate. Otherwise the hero deals
            // dashDamage within detonateRadius and plays the impact effects.
            if (LiftTimer <= 0f && isMarked)
            {
                Position = dashEnd; MoveTarget = null; AttachedMarks?.Clear();
                Detonate();
            }
            else if (LiftTimer <= 0f)
            {
                Position = dashEnd; MoveTarget = null; AttachedMarks?.Clear();
                Color dust = new Color(210, 175, 110);
                foreach (Creature creature in GetUnitsById().Values)
                {
                    if (!creature.HasHealth() || !IsValidTarget(creature) || Vector2.Distance(Position, GetAnchorPosition(creature)) > detonateRadius) continue;
                    ApplyDamage(creature, dashDamage);
                    // Only creatures that survive the hit are moved, with Energy passed as the
                    // last argument.
                    if (creature.HasHealth()) MainGame.Instance().MoveEntity(creature, 0.01f, Energy);
                }
                PlayExplosionEffect(Position, WarriorColor, 2f);
                particles?.SpawnMeteorShockwave(Position, detonateRadius, dust, new Color(140, 105, 60), 1.25f);
                particles?.SpawnNovaPulse(Position, detonateRadius, EmberColor, 60, 460f, 30, 1.1f);
                SpawnRadialBurst(Position, detonateRadius * 0.5f, EmberColor);
                SpawnRadialBurst(Position, detonateRadius, dust);
                MainGame.Instance().Camera?.A(8f, 0.4f);
            }
        }
        if (novaTimer > 0f)
        {
            novaTimer -= elapsed;
            // novaTickTimer is reset to 0.25 rather than increased by it, so a long frame drops
            // the overshoot and never fires two pulses at once.
            novaTickTimer -= elapsed;
            if (novaTickTimer <= 0f)
            {
                novaTickTimer = 0.25f;
                foreach (Creature creature in GetUnitsById().Values)
                {
                    if (!creature.HasHealth() || !IsValidTarget(creature) || Vector2.Distance(Position, GetAnchorPosition(creature)) > novaRadius) continue;
                    ApplyDamage(creature, novaDamage);
                    if (creature.HasHealth()) ApplyHitEffects(creature);
                }
                // The spoke angle comes from game time times 9, so successive pulses appear
                // rotated.
                float spin = (float)MainGame.Instance().Elapsed().TotalSeconds * 9f;
                for (int spoke = 0; spoke < 6; spoke++)
                {
                    float angle = spin + (float)(2.0 * Math.PI * spoke / 6.0);
                    Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                    particles?.SpawnTracerLine(Position + direction * 40f, Position + direction * novaRadius, spoke % 2 == 0 ? Color.White : EmberColor, 7);
                }
                particles?.SpawnShockwaveRing(Position, novaRadius, EmberColor, 0.3f, 6f);
            }
        }
        if (DashTimer > 0f)
        {
            DashTimer -= elapsed; beaconTickTimer -= elapsed;
            // Beacon particles are spawned every 0.15 while DashTimer runs; the offset is random
            // within ±80 on each axis.
            if (beaconTickTimer <= 0f && particles != null)
            {
                beaconTickTimer = 0.15f;
                Random rng = MainGame.Instance().Rng;
                particles.SpawnGlowingUpwardParticles(Position, 4, WarriorColor, 1.3f);
                particles.SpawnGlowingExplosionParticles(Position + new Vector2((float)(rng.NextDouble() * 160.0 - 80.0), (float)(rng.NextDouble() * 160.0 - 80.0)), 2, EmberColor, 0.6f);
            }
        }
    }

    /// <summary>
    /// Updates four independent per-frame states: the curse aura, the locked-target mark with its
    /// delayed blow, the split vortex and the Shadow movement trail. previousPosition is recorded
    /// last, so the next frame's trail follows this frame's movement.
    /// </summary>
    private void UpdateVisuals(float elapsed)
    {
        ParticleSystem particles = MainGame.Instance().Particles();
        Random rng = MainGame.Instance().Rng;
        if (CurseTimer2 > 0f)
        {
            CurseTimer2 -= elapsed;
            particleTick -= elapsed;
            if (particleTick <= 0f && particles != null)
            {
                particleTick = 0.05f;
                for (int index = 0; index < 4; index++)
                {
                    Vector2 offset = new Vector2((float)(rng.NextDouble() - 0.5) * 140f, (float)(rng.NextDouble() - 0.5) * 140f);
                    particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -60f) + offset * 0.4f, 0.45f, index % 2 == 0 ? GlowColor : ShadowColor, 5f + 4f * (float)rng.NextDouble(), 1.0f, 0f);
                }
            }
            // The closing implosion plays only on the frame the timer crosses zero, because the
            // enclosing check needs the timer to have been positive.
            if (CurseTimer2 <= 0f)
            {
                particles?.SpawnImplosion(Position, 200f, 16, ShadowColor);
                particles?.SpawnGlowingSpiralParticles(Position, 10, ShadowColor, 0.9f);
            }
        }
        if (LockedTarget != null)
        {
            // If the target dies before the mark ends, it is released with a small spiral and no
            // blow.
            if (!LockedTarget.HasHealth()) { particles?.SpawnGlowingSpiralParticles(GetAnchorPosition(LockedTarget), 8, ShadowColor, 0.8f); LockedTarget = null; }
            else
            {
                markTimer2 -= elapsed; markPulseTimer -= elapsed;
                Vector2 targetPosition = GetAnchorPosition(LockedTarget);
                if (markPulseTimer <= 0f && particles != null)
                {
                    markPulseTimer = 0.07f;
                    float spin = Clock * 9f;
                    for (int index = 0; index < 3; index++)
                    {
                        float angle = spin + (float)(2.0 * Math.PI * index / 3.0);
                        Vector2 orbit = targetPosition + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 110f;
                        particles.SpawnCustomParticle(orbit, new Vector2(0f, -50f), 0.3f, index == 0 ? Color.White : ShadowColor, 6f, 1.0f, 0f);
                    }
                    particles.SpawnCustomParticle(targetPosition + new Vector2(0f, -20f), new Vector2(0f, -90f), 0.25f, GlowColor, 7f, 1.0f, 0f);
                }
                if (markTimer2 <= 0f)
                {
                    // LockedTarget is cleared before the damage, so the mark fires once even if
                    // the creature survives. The damage is markBaseDamage plus MarkedDamage / 2
                    // using integer division: 100 base with 75 marked gives 137. IsChaining is
                    // true only during this one ApplyDamage call.
                    Creature held = LockedTarget;
                    LockedTarget = null;
                    long damage = markBaseDamage + MarkedDamage / 2L;
                    IsChaining = true;
                    ApplyDamage(held, damage);
                    IsChaining = false;
                    particles?.SpawnImplosion(targetPosition, 260f, 30, GlowColor);
                    PlayExplosionEffect(targetPosition, ShadowColor, 1.9f);
                    particles?.SpawnDivinePillar(targetPosition, 34, Color.White, ShadowColor, 560f, 56f);
                    particles?.SpawnNovaPulse(targetPosition, 320f, ShadowColor, 56, 460f, 30, 1.2f);
                    SpawnAftershock(targetPosition, 300f, ShadowColor);
                    MainGame.Instance().Camera?.A(6f, 0.3f);
                    FloatingText.A($"{Localization.LocalizedText.zJ()}{GetLevel()}", Localization.LocalizedText.zr(), targetPosition + new Vector2(0f, -170f), Color.Lerp(ShadowColor, Color.White, 0.4f), false, false, (Texture2D)null, false, false, 1.9f, false, 0f);
                }
            }
        }
        if (SplitTimer > 0f)
        {
            float previous = SplitTimer;
            SplitTimer -= elapsed; vortexTick -= elapsed;
            if (vortexTick <= 0f && particles != null)
            {
                vortexTick = 0.06f;
                for (int index = 0; index < 6; index++)
                {
                    float angle = (float)(rng.NextDouble() * 2.0 * Math.PI);
                    // Taking the square root of a uniform value spreads points evenly over the
                    // disk's area instead of bunching them at SplitPosition.
                    float distance = (float)Math.Sqrt(rng.NextDouble()) * SplitRadius;
                    Vector2 point = SplitPosition + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * distance;
                    particles.SpawnCustomParticle(point + new Vector2(0f, -260f), new Vector2(0f, 220f), 0.7f, index % 3 == 0 ? ShadowColor : GlowColor, 5f + 3f * (float)rng.NextDouble(), 1.0f, 0f);
                }
            }
            // The ring fires when SplitTimer * 4 crosses a whole number, for example from 1.02 to
            // 0.98 (4 to 3). A long frame that skips several boundaries still fires only once.
            if ((int)(SplitTimer * 4f) != (int)(previous * 4f)) particles?.SpawnShockwaveRing(SplitPosition, SplitRadius, GlowColor, 0.35f, 6f);
        }
        // The trail appears only for the Shadow class while IsStunned2() is true.
        if (Class() == EvvaBex.HeroClass.Shadow && IsStunned2() && particles != null)
        {
            trailTimer += elapsed;
            if (trailTimer >= 0.035f)
            {
                trailTimer = 0f;
                // direction points from Position back toward previousPosition, so particles trail
                // behind the movement. A zero vector is not normalized, so a stationary hero gets
                // an undirected puff.
                Vector2 direction = previousPosition - Position;
                if (direction != Vector2.Zero) direction.Normalize();
                for (int index = 0; index < 2; index++)
                {
                    Vector2 offset = new Vector2((float)(rng.NextDouble() - 0.5) * 70f, (float)(rng.NextDouble() - 0.5) * 70f);
                    particles.SpawnCustomParticle(Position + offset + direction * 40f, direction * 90f + new Vector2(0f, -25f), 0.3f + 0.15f * (float)rng.NextDouble(), index == 0 ? GlowColor : ShadowColor * 0.8f, 4f + 3f * (float)rng.NextDouble(), 1.0f, 0f);
                }
            }
        }
        previousPosition = Position;
    }

    /// <summary>
    /// Plays a radial burst at half radius now, then queues state.A at 0.12 and state.a at 0.24.
    /// The state object keeps center, radius and color in jzx, jzy and jzz for those callbacks.
    /// </summary>
    private void SpawnAftershock(Vector2 center, float radius, Color color)
    {
        AftershockState state = new AftershockState { jzx = center, jzy = radius, jzz = color };
        SpawnRadialBurst(state.jzx, state.jzy * 0.5f, state.jzz);
        DelayedActions.Add(new DelayedAction { A = 0.12f, jyd = state.A });
        DelayedActions.Add(new DelayedAction { A = 0.24f, jyd = state.a });
    }

    /// <summary>
    /// Shows spell.jeh in invariant upper case above the hero, at size 2.2 when IsWorldReady() is
    /// true and 1.5 otherwise.
    /// </summary>
    private void ShowHeroLabel(SpellData spell, Color color)
    {
        bool large = MainGame.Instance().IsWorldReady();
        FloatingText.A($"{Localization.LocalizedText.zS()}{GetLevel()}", spell.jeh.ToUpperInvariant(), Position, Color.Lerp(color, Color.White, 0.35f), false, false, (Texture2D)null, false, false, large ? 2.2f : 1.5f, false, -400f);
        MainGame.Instance().Particles()?.SpawnUpwardParticles(Position, 10, color, 1.2f, 1.0f);
    }

    /// <summary>
    /// Does nothing unless IsWorldReady() is true and particles exist. kac is the larger of 400 and
    /// radius * 1.15, so radius 200 gives 400 and 500 gives 575. kad is the tint moved 55% toward
    /// white. The ring and the eight spokes reaching 80% of kac play now, and state.A is queued for
    /// 0.16 later.
    /// </summary>
    private void SpawnHolyNova(Vector2 center, Color color, float radius)
    {
        HolyNovaState state = new HolyNovaState { kab = center };
        if (!MainGame.Instance().IsWorldReady()) return;
        state.kaa = MainGame.Instance().Particles();
        if (state.kaa == null) return;
        state.kac = Math.Max(400f, radius * 1.15f);
        state.kad = Color.Lerp(color, Color.White, 0.55f);
        state.kaa.SpawnShockwaveRing(state.kab, state.kac, color, 0.7f, 20f);
        DelayedActions.Add(new DelayedAction { A = 0.16f, jyd = state.A });
        for (int spoke = 0; spoke < 8; spoke++)
        {
            float angle = (float)(2.0 * Math.PI * spoke / 8f);
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            state.kaa.SpawnTracerLine(state.kab, state.kab + direction * state.kac * 0.8f, state.kad, 14);
        }
        state.kaa.SpawnNovaPulse(state.kab, state.kac, Color.Lerp(color, Color.White, 0.35f), 70, 520f, 40, 1.3f);
        state.kaa.SpawnDivinePillar(state.kab, 30, Color.White, color, 520f, 55f);
        state.kaa.SpawnGlowingExplosionParticles(state.kab, 16, color, 1.4f);
        state.kaa.SpawnGlowingSpiralParticles(state.kab, 14, state.kad, 1.2f);
        MainGame.Instance().Camera?.A(6f, 0.32f);
    }
}
