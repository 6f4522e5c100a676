/*
 * Holds the caster's area damage, nearest-target searches, visual-effect helpers and per-frame
 * timers, all reached through the GameSession singleton. DamageInArea walks four target groups in
 * a fixed order and stops once a shared counter reaches the cap. FindNearestTarget searches
 * enemies before buildings. UpdateSpecialTimers and UpdateEffects are per-frame ticks: they count
 * down timer fields and fire damage or particles when a timer crosses zero. Delayed visuals and
 * hits are added to the delayedActions list with a Delay in seconds and run later through their
 * Callback.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using App.Strings;
using EvvaBex;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Hits everything whose distance from center is at most radius. The groups are taken in
        /// order: enemies, agents, heroes from the network dialog, then owned buildings. One
        /// counter covers all four groups, and the method returns as soon as the counter reaches
        /// maxTargets, so earlier groups take priority. Example: maxTargets 3, two enemies and two
        /// agents in range; both enemies and the first agent are hit, and the method returns at the
        /// second agent. The default int.MaxValue leaves the count effectively uncapped.
        /// </summary>
        private void DamageInArea(Vector2 center, float radius, long damage, float knockback, TileMap map, int maxTargets = 2147483647)
        {
            int num = 0;
            foreach (global::Effects2.Enemy item in global::Core.GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                // The cap is checked before each candidate, so a capped call can return part way
                // through a group.
                if (num >= maxTargets)
                {
                    return;
                }
                // Dead or untargetable enemies are skipped and do not use up the cap.
                if (!item.IsAlive() || !IsTargetable(item))
                {
                    continue;
                }
                Vector2 position = GetPosition(item);
                // Only a strictly greater distance excludes a target, so one exactly on the radius
                // is hit.
                if (!(Vector2.Distance(center, position) > radius))
                {
                    ApplyHitDamage(item, damage);
                    // Knockback comes after the damage and only when the enemy survived it, so a
                    // killed enemy gets none; a knockback of zero or less skips the call entirely.
                    if (knockback > 0f && item.IsAlive())
                    {
                        global::Core.GameSession.GetInstance().ApplyKnockback(item, 0.5f, knockback);
                    }
                    num++;
                }
            }
            // Agents are checked only for IsDead and distance, with no targetability test, and
            // each agent hit also runs ProcessPassiveEffects with the same damage value.
            foreach (Hero item2 in global::Core.GameSession.GetInstance().Agents)
            {
                if (num >= maxTargets)
                {
                    return;
                }
                if (!item2.IsDead && !(Vector2.Distance(center, item2.Position) > radius))
                {
                    item2.TakeDamage(damage);
                    ProcessPassiveEffects(damage);
                    num++;
                }
            }
            global::Menus.GameNetwork network = global::Core.GameSession.GetInstance().ActiveDialog;
            // Heroes by id are damaged only while a network dialog exists and IsTransitionActive
            // is off.
            if (network != null && !global::Core.GameSession.GetInstance().IsTransitionActive())
            {
                // Each entry is damaged through its dictionary key with ApplyDamageToId, not
                // through the actor itself. Null actors, dead actors and ids rejected by
                // IsIdTargetable are passed over without counting.
                foreach (KeyValuePair<int, HeroActor> item3 in network.GetHeroesById())
                {
                    if (num >= maxTargets)
                    {
                        return;
                    }
                    HeroActor value = item3.Value;
                    if (value != null && !value.IsDead && IsIdTargetable(item3.Key))
                    {
                        Vector2 position2 = value.Position;
                        if (!(Vector2.Distance(center, position2) > radius))
                        {
                            ApplyDamageToId(item3.Key, damage);
                            num++;
                        }
                    }
                }
            }
            // Falls back to a tile size of 300 when no map is given. The tile size is used to move
            // a building's position to its tile center.
            int num2 = map?.GetTileSize() ?? 300;
            foreach (global::App.Rendering.Building building in global::Core.GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (num >= maxTargets)
                {
                    return;
                }
                if (IsOwnedProjectile(building))
                {
                    // The building position is treated as a tile corner. With tile size 300 the
                    // distance is measured from Position + (150, 150).
                    Vector2 vector3 = building.Position + new Vector2((float)num2 / 2f, (float)num2 / 2f);
                    if (!(Vector2.Distance(center, vector3) > radius))
                    {
                        ApplyProjectileDamage(building, damage);
                        num++;
                    }
                }
            }
        }
        /// <summary>
        /// Linear scan of living agents. The strict less-than test means an agent exactly at
        /// maxDistance is not returned, and on equal distances the earlier agent wins. Returns null
        /// when no living agent is closer than maxDistance.
        /// </summary>
        private static Hero FindNearestHazard(Vector2 position, float maxDistance)
        {
            Hero result = null;
            float num = maxDistance;
            foreach (Hero item in global::Core.GameSession.GetInstance().Agents)
            {
                if (item.IsDead)
                {
                    continue;
                }
                float num2 = Vector2.Distance(position, item.Position);
                if (num2 < num)
                {
                    num = num2;
                    result = item;
                }
            }
            return result;
        }
        /// <summary>
        /// Spawns 14 groups of three particles at random points in the circle. The distance from
        /// center is uniform, not area-uniform, so points gather toward the middle.
        /// </summary>
        private static void SpawnHealBurst(Vector2 center, float radius)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            Random random = global::Core.GameSession.GetInstance().random;
            Color tint = new Color(150, 240, 170);
            for (int i = 0; i < 14; i++)
            {
                float rotation = (float)(random.NextDouble() * (double)System.MathF.PI * 2.0);
                float num = (float)random.NextDouble() * radius;
                Vector2 vector = center + new Vector2(System.MathF.Cos(rotation), System.MathF.Sin(rotation)) * num;
                // Each streak starts 460 units above and 35 to the right of its point and moves
                // with velocity (-80, 1050), down toward the point.
                Vector2 vector2 = vector + new Vector2(35f, -460f);
                Vector2 vector3 = new Vector2(-80f, 1050f);
                particles.SpawnCustomParticle(vector2, vector3, 0.42f, Microsoft.Xna.Framework.Color.White, 8f, 1f, 0f);
                // The second streak starts 5% of the velocity behind the first, offset by (4,
                // -52.5), so the two read as one trail.
                particles.SpawnCustomParticle(vector2 - vector3 * 0.05f, vector3, 0.42f, tint, 6f, 1f, 0f);
                particles.SpawnCustomParticle(vector, new Vector2(0f, -60f), 0.25f, tint, 5f, 1f, 0f);
            }
        }
        /// <summary>
        /// Enemies take priority. Buildings are searched only when no live, targetable enemy is
        /// closer than maxDistance, even if a building is nearer. At most one tuple member is
        /// non-null, and both are null when nothing qualifies.
        /// </summary>
        private (global::Effects2.Enemy enemy, global::App.Rendering.Building building) FindNearestTarget(Vector2 position, float maxDistance, TileMap map)
        {
            global::Effects2.Enemy item = null;
            float num = maxDistance;
            foreach (global::Effects2.Enemy item2 in global::Core.GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (item2.IsAlive() && IsTargetable(item2))
                {
                    Vector2 vector = GetPosition(item2);
                    float num2 = Vector2.Distance(position, vector);
                    if (num2 < num)
                    {
                        num = num2;
                        item = item2;
                    }
                }
            }
            if (item != null)
            {
                return (enemy: item, building: null);
            }
            // Uses the same 300 fallback and half-tile centering as DamageInArea, so both methods
            // measure distances to buildings the same way.
            int num3 = map?.GetTileSize() ?? 300;
            global::App.Rendering.Building item3 = null;
            float num4 = maxDistance;
            foreach (global::App.Rendering.Building building in global::Core.GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (!IsOwnedProjectile(building))
                {
                    continue;
                }
                Vector2 vector3 = building.Position + new Vector2((float)num3 / 2f, (float)num3 / 2f);
                float num5 = Vector2.Distance(position, vector3);
                if (num5 < num4)
                {
                    num4 = num5;
                    item3 = building;
                }
            }
            return (enemy: null, building: item3);
        }
        private static Color GetHeroColor(Upgrade upgrade)
        {
            // Any hero class not listed here falls back to the green default.
            return upgrade.Hero switch
            {
                EvvaBex.HeroClass.Tank => new Color(235, 120, 55),
                EvvaBex.HeroClass.Holy => ArcColor,
                EvvaBex.HeroClass.Shadow => AuraTint,
                EvvaBex.HeroClass.Warrior => EmberColor,
                _ => new Color(130, 220, 150),
            };
        }
        // ── Shared VFX ─────────────────────────────────────────
        internal static void SpawnBurstEffect(Vector2 position, Color color, float scale = 1f)
        {
            // Layers five particle bursts and a ring at one point. scale multiplies both the
            // particle counts and the spread, and each count is truncated to int. With scale 0.5
            // the bursts use 17, 10, 6, 13 and 11 particles, and the ring radius is 50.
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            particles.SpawnExplosionParticles(position, (int)(34f * scale), color, 1.8f * scale);
            particles.SpawnExplosionParticles(position, (int)(20f * scale), Microsoft.Xna.Framework.Color.White, 0.9f * scale);
            particles.SpawnExplosionParticles(position, (int)(12f * scale), Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.6f), 2.4f * scale);
            particles.SpawnSpiralParticles(position, (int)(26f * scale), Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.25f), 1.3f * scale);
            particles.SpawnUpwardParticles(position, (int)(22f * scale), Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.5f), 1.6f * scale, 1f);
            SpawnRingParticles(position, 100f * scale, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.3f));
        }
        internal static void SpawnRingParticles(Vector2 center, float radius, Color color)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            // A radius of zero or less spawns nothing.
            if (particles == null || radius <= 0f)
            {
                return;
            }
            // One particle per 5 units of radius, clamped to 26..72. Radius 100 gives 20, raised
            // to 26; radius 250 gives 50; radius 500 gives 100, lowered to 72.
            int num = System.Math.Clamp((int)(radius / 5f), 26, 72);
            for (int i = 0; i < num; i++)
            {
                float rotation = ((float)System.Math.PI * 2f * (float)i / (float)num);
                Vector2 vector = new Vector2(System.MathF.Cos(rotation), System.MathF.Sin(rotation));
                // Particles start at 30% of the radius and fly outward at a speed proportional to
                // the radius, so larger rings spread faster.
                Vector2 position = center + vector * radius * 0.3f;
                particles.SpawnCustomParticle(position, vector * radius * 1.15f, 0.75f, color, 8f, 1f, 0f);
                // Even indices add a faster, whiter particle, giving ceil(count/2) extras.
                if (i % 2 == 0)
                {
                    particles.SpawnCustomParticle(position, vector * radius * 1.5f, 0.5f, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.7f), 5f, 1f, 0f);
                }
            }
        }
        /// <summary>
        /// Draws three tether passes, from a wide dimmed tint down to a thin white core, plus a
        /// small burst at the midpoint. Multiplying the color by 0.8 also scales its alpha.
        /// </summary>
        internal static void SpawnTetherBeam(Vector2 from, Vector2 to, Color color)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            particles.SpawnTetherParticles(from, to, color * 0.8f, 1.1f, 3.2f);
            particles.SpawnTetherParticles(from, to, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.4f), 0.7f, 1.6f);
            particles.SpawnTetherParticles(from, to, Microsoft.Xna.Framework.Color.White, 0.35f, 0.7f);
            particles.SpawnExplosionParticles(Vector2.Lerp(from, to, 0.5f), 8, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.5f), 0.6f);
        }
        /// <summary>
        /// Spawns layered spirals, upward particles and a burst at the caster's own Position.
        /// TriggerNovaBurst then queues delayed flashes, so the aura keeps playing after this
        /// method returns.
        /// </summary>
        private void SpawnHeroAura(Color color)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            particles.SpawnSpiralParticles(Position, 36, color, 1.7f);
            particles.SpawnGlowingSpiralParticles(Position, 18, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.5f), 1f);
            particles.SpawnUpwardParticles(Position, 34, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.35f), 2.2f, 1f);
            particles.SpawnExplosionParticles(Position, 20, Microsoft.Xna.Framework.Color.White, 0.9f);
            TriggerNovaBurst(Position, 240f, color);
        }
        /// <summary>
        /// Moves the caster instantly to position. The sound is played at the new spot; if
        /// EffectHost is null, null is passed as the sound.
        /// </summary>
        private void ResetHeroState(Vector2 position, TileMap map)
        {
            PlaySoundAt(global::Core.GameSession.GetInstance().EffectHost?.Effects09(), position, 0.85f);
            // Position and Anchor are set together, and the queued target and pending effects are
            // dropped so nothing aimed from the old spot carries over.
            Position = position;
            Anchor = position;
            queuedTarget = null;
            pendingEffects?.Clear();
            // MarkTimer and FadeOutTimer are overwritten, while EchoTimer is only raised to at
            // least 0.3, so a longer running echo is kept.
            MarkTimer = 0.55f;
            FadeOutTimer = 0.35f;
            EchoTimer = Math.Max(EchoTimer, 0.3f);
            // When stat K is unlocked, the freeze values are raised, not replaced. With a
            // multiplier of 2, FreezeValue becomes at least 1.0 and FreezeTimer at least 3
            // seconds.
            if (IsStatUnlocked(global::Core.Direction.K))
            {
                FreezeValue = Math.Max(FreezeValue, 0.5f * GetStatMultiplier(global::Core.Direction.K));
                FreezeTimer = Math.Max(FreezeTimer, 3f);
            }
        }
        internal static void SpawnLeapTrail(Vector2 from, Vector2 to)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            Random random = global::Core.GameSession.GetInstance().random;
            particles.SpawnImplosion(from, 180f, 26, AuraTint);
            particles.SpawnGlowingSpiralParticles(from, 10, ChillColor, 1f);
            Vector2 vector = to - from;
            // One sample per 45 units of path, clamped to 4..18. The loop is inclusive, so both
            // ends are drawn: a 450-unit leap gives 10, or 11 points. A zero-length leap still
            // clamps to 4, so there is no division by zero; all points then fall on the same spot.
            int num = System.Math.Clamp((int)(vector.Length() / 45f), 4, 18);
            for (int i = 0; i <= num; i++)
            {
                // num2 runs from 0 at the start to 1 at the end. It blends the color from
                // ChillColor to AuraTint and stretches lifetime from 0.35 to 0.6.
                float num2 = (float)i / (float)num;
                Vector2 position = from + vector * num2;
                Color color = Microsoft.Xna.Framework.Color.Lerp(ChillColor, AuraTint, num2);
                for (int j = 0; j < 3; j++)
                {
                    // A random jitter of up to ±45 on each axis. It sets both the spawn offset
                    // and, scaled by 0.6, an outward drift on top of a slight rise.
                    Vector2 vector2 = new Vector2((float)(random.NextDouble() - 0.5) * 90f, (float)(random.NextDouble() - 0.5) * 90f);
                    particles.SpawnCustomParticle(position + vector2, vector2 * 0.6f + new Vector2(0f, -30f), 0.35f + 0.25f * num2, color, 6f + 4f * (float)random.NextDouble(), 1f, 0f);
                }
                if (i % 2 == 0)
                {
                    particles.SpawnGlowingParticles(position, 2, AuraTint, 0.4f);
                }
            }
            particles.SpawnTracerLine(from, to, AuraTint, 14);
            particles.SpawnGlowingExplosionParticles(to, 14, AuraTint, 1f);
            particles.SpawnShockwaveRing(to, 200f, AuraTint, 0.35f, 6f);
            particles.SpawnUpwardParticles(to, 12, ChillColor, 1.2f, 1f);
        }
        /// <summary>
        /// Applies two independent boosts that stack. A null target returns damage unchanged.
        /// </summary>
        private long ModifyHitDamage(global::Effects2.Enemy target, long damage)
        {
            if (target == null)
            {
                return damage;
            }
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            Vector2 vector = GetPosition(target);
            // The first hit on each enemy id gets damage × (1 + multiplier) while stat L is
            // unlocked. Example: 100 with multiplier 0.5 gives 150. Because of short-circuiting,
            // ids are recorded only while L is unlocked.
            if (IsStatUnlocked(global::Core.Direction.L) && hitIds.Add(target.Id))
            {
                // Once the set grows past 600 it is cleared, including the id just added, so those
                // enemies can get the first-hit bonus again.
                if (hitIds.Count > 600)
                {
                    hitIds.Clear();
                }
                damage = (long)(damage * (1.0 + (double)GetStatMultiplier(global::Core.Direction.L)));
                particles?.SpawnGlowingExplosionParticles(vector, 8, AuraTint, 0.8f);
                global::Menus.FloatingTextManager.Show(StringTable.xd() + GetLevel(), StringTable.xE(), vector + new Vector2(0f, -90f), AuraTint, false, false, null, false, false, 1f, false, 0f);
            }
            // A pending DecayTimer is used up by this hit. It is zeroed along with ChillTimer2,
            // which also ends the chill sparkle in UpdateEffects. The possibly already-boosted
            // damage is then scaled by divineMultiplier with a floor of 1. Example: 150 × 2 gives
            // 300; a multiplier of 0 still gives 1.
            if (DecayTimer > 0f)
            {
                DecayTimer = 0f;
                ChillTimer2 = 0f;
                damage = Math.Max(1L, (long)(damage * divineMultiplier));
                particles?.SpawnImplosion(vector, 220f, 24, ChillColor);
                SpawnBurstEffect(vector, AuraTint, 1.5f);
                particles?.SpawnDivinePillar(vector, 24, Microsoft.Xna.Framework.Color.White, AuraTint, 460f, 44f);
                global::Core.GameSession.GetInstance().Camera2?.StartShake(5f, 0.25f);
                global::Menus.FloatingTextManager.Show(StringTable.xe() + GetLevel(), StringTable.xF(), vector + new Vector2(0f, -150f), Microsoft.Xna.Framework.Color.Lerp(AuraTint, Microsoft.Xna.Framework.Color.White, 0.4f), false, false, null, false, false, 1.8f, false, 0f);
            }
            return damage;
        }
        /// <summary>
        /// The strike is built before the checks. It is queued only for a live target with stat M
        /// unlocked, and only when the random roll succeeds.
        /// </summary>
        private void TryQueueDelayedHit(global::Effects2.Enemy target, long damage)
        {
            ImplosionStrike strike = new ImplosionStrike();
            strike.Owner = this;
            strike.Target = target;
            strike.Damage = damage;
            if (strike.Target == null || !strike.Target.IsAlive() || !IsStatUnlocked(global::Core.Direction.M))
            {
                return;
            }
            // The chance is 25% per multiplier point, capped at 60%. A multiplier of 2 gives 0.5,
            // and a multiplier of 3 would give 0.75 but is capped at 0.6.
            double num = Math.Min(0.6, 0.25 * GetStatMultiplier(global::Core.Direction.M));
            if (global::Core.GameSession.GetInstance().random.NextDouble() >= num)
            {
                return;
            }
            // The strike keeps the damage value passed in now and runs after 0.12 seconds.
            List<DelayedAction> list = delayedActions;
            DelayedAction item = new DelayedAction
            {
                Delay = 0.12f,
                Callback = strike.Execute
            };
            list.Add(item);
        }
        private void UpdateSpecialTimers(float deltaSeconds)
        {
            // Returns early when none of the three timers is active, which also avoids the
            // particle system lookup.
            if (KnockbackTimer <= 0f && novaTimer <= 0f && BuffTimer <= 0f)
            {
                return;
            }
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (KnockbackTimer > 0f)
            {
                KnockbackTimer -= deltaSeconds;
                // Progress runs up as KnockbackTimer falls toward zero, measured against 0.42
                // seconds. The smoothstep p²(3−2p) eases the leap in and out. At timer 0.315, p is
                // 0.25, which eases to about 0.156; at p = 0.5 it stays 0.5.
                float progress = 1f - Math.Max(0f, KnockbackTimer) / 0.42f;
                Position = Vector2.Lerp(leapStart, leapEnd, progress * progress * (3f - 2f * progress));
                particles?.SpawnGlowingExplosionParticles(Position, 2, ArcaneGlow, 0.5f);
                // Landing happens only in the frame the timer crosses zero. Position is snapped to
                // leapEnd before the damage loop, so the landing hit is centred on the exact end
                // point.
                if (KnockbackTimer <= 0f)
                {
                    Position = leapEnd;
                    queuedTarget = null;
                    pendingEffects?.Clear();
                    Color dustColor = new Color(210, 175, 110);
                    foreach (global::Effects2.Enemy item in global::Core.GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (!item.IsAlive() || !IsTargetable(item))
                        {
                            continue;
                        }
                        Vector2 position = GetPosition(item);
                        if (!(Vector2.Distance(Position, position) > leapRadius))
                        {
                            ApplyHitDamage(item, leapDamage);
                            if (item.IsAlive())
                            {
                                // Only survivors of the landing damage are knocked back, with
                                // strength leapBonusHit.
                                global::Core.GameSession.GetInstance().ApplyKnockback(item, 0.01f, leapBonusHit);
                            }
                        }
                    }
                    SpawnBurstEffect(Position, EmberColor, 2f);
                    particles?.SpawnMeteorShockwave(Position, leapRadius, dustColor, new Microsoft.Xna.Framework.Color(140, 105, 60), 1.25f);
                    particles?.SpawnNovaPulse(Position, leapRadius, ArcaneGlow, 60, 460f, 30, 1.1f);
                    SpawnRingParticles(Position, leapRadius * 0.5f, ArcaneGlow);
                    SpawnRingParticles(Position, leapRadius, dustColor);
                    global::Core.GameSession.GetInstance().Camera2?.StartShake(8f, 0.4f);
                }
            }
            if (novaTimer > 0f)
            {
                novaTimer -= deltaSeconds;
                novaTickTimer -= deltaSeconds;
                // The nova ticks every 0.25 seconds while novaTimer runs. The tick timer is reset,
                // not topped up, so one long frame still yields at most one tick.
                if (novaTickTimer <= 0f)
                {
                    novaTickTimer = 0.250f;
                    foreach (global::Effects2.Enemy item in global::Core.GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (!item.IsAlive() || !IsTargetable(item))
                        {
                            continue;
                        }
                        Vector2 position = GetPosition(item);
                        if (!(Vector2.Distance(Position, position) > novaRadius))
                        {
                            ApplyHitDamage(item, novaDamage);
                            if (item.IsAlive())
                            {
                                // Elements are applied only to enemies that survive the tick
                                // damage.
                                ApplyElements(item);
                            }
                        }
                    }
                    // Six spokes rotate at 9 radians per second of elapsed game time. Each one
                    // starts 40 units out and alternates white and ArcaneGlow.
                    float num = (float)global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds * 9f;
                    for (int i = 0; i < 6; i++)
                    {
                        float rotation = num + ((float)System.Math.PI * 2f * (float)i / 6f);
                        Vector2 vector = new Vector2(System.MathF.Cos(rotation), System.MathF.Sin(rotation));
                        particles?.SpawnTracerLine(Position + vector * 40f, Position + vector * novaRadius, i % 2 == 0 ? Microsoft.Xna.Framework.Color.White : ArcaneGlow, 7);
                    }
                    particles?.SpawnShockwaveRing(Position, novaRadius, ArcaneGlow, 0.3f, 6f);
                }
            }
            if (BuffTimer > 0f)
            {
                BuffTimer -= deltaSeconds;
                beamTickTimer -= deltaSeconds;
                // The buff phase is visual only. beamTickTimer keeps falling without a particle
                // system, but it is reset only when particles exist.
                if (beamTickTimer <= 0f && particles != null)
                {
                    beamTickTimer = 0.15f;
                    Random random = global::Core.GameSession.GetInstance().random;
                    particles.SpawnGlowingUpwardParticles(Position, 4, EmberColor, 1.3f);
                    particles.SpawnGlowingExplosionParticles(Position + new Vector2((float)(random.NextDouble() * 160.0 - 80.0), (float)(random.NextDouble() * 160.0 - 80.0)), 2, ArcaneGlow, 0.6f);
                }
            }
        }
        private void UpdateEffects(float deltaSeconds)
        {
            ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            Random random = global::Core.GameSession.GetInstance().random;
            if (ChillTimer2 > 0f)
            {
                ChillTimer2 -= deltaSeconds;
                sparkTimer -= deltaSeconds;
                // While the chill lasts, four sparks spawn every 0.05 seconds within ±70 of the
                // caster.
                if (sparkTimer <= 0f && particles != null)
                {
                    sparkTimer = 0.05f;
                    for (int i = 0; i < 4; i++)
                    {
                        Vector2 vector = new Vector2((float)(random.NextDouble() - 0.5) * 140f, (float)(random.NextDouble() - 0.5) * 140f);
                        particles.SpawnCustomParticle(Position + vector, new Vector2(0f, -60f) + vector * 0.4f, 0.45f, i % 2 == 0 ? ChillColor : AuraTint, 5f + 4f * (float)random.NextDouble(), 1f, 0f);
                    }
                }
                // This closing burst fires only in the frame the timer crosses zero, because the
                // block is entered only while the timer was still positive.
                if (ChillTimer2 <= 0f)
                {
                    particles?.SpawnImplosion(Position, 200f, 16, AuraTint);
                    particles?.SpawnGlowingSpiralParticles(Position, 10, AuraTint, 0.9f);
                }
            }
            if (LockedTarget != null)
            {
                // A target that dies before the tether ends is released with a small fizzle and
                // takes no tether damage.
                if (!LockedTarget.IsAlive())
                {
                    particles?.SpawnGlowingSpiralParticles(GetPosition(LockedTarget), 8, AuraTint, 0.8f);
                    LockedTarget = null;
                }
                else
                {
                    tetherTimer2 -= deltaSeconds;
                    tetherTickTimer2 -= deltaSeconds;
                    Vector2 vector2 = GetPosition(LockedTarget);
                    if (tetherTickTimer2 <= 0f && particles != null)
                    {
                        tetherTickTimer2 = 0.07f;
                        // Three markers orbit the target at radius 110, spaced by a third of a
                        // turn, with the angle driven by pulsePhase.
                        float num = pulsePhase * 9f;
                        for (int j = 0; j < 3; j++)
                        {
                            float num2 = num + ((float)System.Math.PI * 2f * (float)j / 3f);
                            Vector2 position = vector2 + new Vector2(System.MathF.Cos(num2), System.MathF.Sin(num2)) * 110f;
                            particles.SpawnCustomParticle(position, new Vector2(0f, -50f), 0.3f, j == 0 ? Microsoft.Xna.Framework.Color.White : AuraTint, 6f, 1f, 0f);
                        }
                        particles.SpawnCustomParticle(vector2 + new Vector2(0f, -20f), new Vector2(0f, -90f), 0.25f, ChillColor, 7f, 1f, 0f);
                    }
                    if (tetherTimer2 <= 0f)
                    {
                        // The lock is cleared before the damage is applied, so code reached from
                        // ApplyHitDamage sees no locked target.
                        global::Effects2.Enemy target = LockedTarget;
                        LockedTarget = null;
                        // Integer halving of the bonus: base 100 with bonus 51 gives 125.
                        long num3 = tetherBaseDamage + tetherBonusDamage / 2;
                        // EchoActive is true only for the length of this ApplyHitDamage call.
                        EchoActive = true;
                        ApplyHitDamage(target, num3);
                        EchoActive = false;
                        particles?.SpawnImplosion(vector2, 260f, 30, ChillColor);
                        SpawnBurstEffect(vector2, AuraTint, 1.9f);
                        particles?.SpawnDivinePillar(vector2, 34, Microsoft.Xna.Framework.Color.White, AuraTint, 560f, 56f);
                        particles?.SpawnNovaPulse(vector2, 320f, AuraTint, 56, 460f, 30, 1.2f);
                        TriggerNovaBurst(vector2, 300f, AuraTint);
                        global::Core.GameSession.GetInstance().Camera2?.StartShake(6f, 0.3f);
                        global::Menus.FloatingTextManager.Show(StringTable.Xw() + GetLevel(), StringTable.xf(), vector2 + new Vector2(0f, -170f), Microsoft.Xna.Framework.Color.Lerp(AuraTint, Microsoft.Xna.Framework.Color.White, 0.4f), false, false, null, false, false, 1.9f, false, 0f);
                    }
                }
            }
            if (VoidTimer > 0f)
            {
                float num4 = VoidTimer;
                VoidTimer -= deltaSeconds;
                quakeTickTimer -= deltaSeconds;
                if (quakeTickTimer <= 0f && particles != null)
                {
                    quakeTickTimer = 0.06f;
                    for (int k = 0; k < 6; k++)
                    {
                        // A random angle over a full turn, with the square root of a uniform value
                        // as the radius fraction. Together they place drops evenly over the disk
                        // area instead of crowding the center.
                        float rotation = (float)(random.NextDouble() * 6.2831854820251465);
                        float num5 = (float)System.Math.Sqrt(random.NextDouble()) * VoidRadius;
                        Vector2 position2 = VoidCenter + new Vector2(System.MathF.Cos(rotation), System.MathF.Sin(rotation)) * num5;
                        // Drops spawn 260 units above their point and fall at 220 units per
                        // second; every third one is tinted AuraTint.
                        particles.SpawnCustomParticle(position2 + new Vector2(0f, -260f), new Vector2(0f, 220f), 0.7f, k % 3 == 0 ? AuraTint : ChillColor, 5f + 3f * (float)random.NextDouble(), 1f, 0f);
                    }
                }
                // A ring spawns whenever VoidTimer crosses a quarter-second boundary, found by
                // comparing the truncated timer × 4 before and after the step. From 1.30 to 1.24
                // the values are 5 and 4, so a ring spawns; from 1.24 to 1.20 both are 4, so none
                // does.
                if ((int)(VoidTimer * 4f) != (int)(num4 * 4f))
                {
                    particles?.SpawnShockwaveRing(VoidCenter, VoidRadius, ChillColor, 0.35f, 6f);
                }
            }
            if (GetHeroClass() == HeroClass.Shadow && IsStealthed() && particles != null)
            {
                shadowTrailTimer += deltaSeconds;
                if (shadowTrailTimer >= 0.035f)
                {
                    shadowTrailTimer = 0f;
                    // previousPosition − Position points against the movement, so trail particles
                    // sit 40 units behind and drift backward. When the caster is still, the vector
                    // stays zero and the particles only rise.
                    Vector2 vector3 = previousPosition - Position;
                    if (vector3 != Vector2.Zero)
                    {
                        vector3.Normalize();
                    }
                    for (int l = 0; l < 2; l++)
                    {
                        Vector2 position3 = new Vector2((float)(random.NextDouble() - 0.5) * 70f, (float)(random.NextDouble() - 0.5) * 70f);
                        particles.SpawnCustomParticle(Position + position3 + vector3 * 40f, vector3 * 90f + new Vector2(0f, -25f), 0.3f + 0.15f * (float)random.NextDouble(), l == 0 ? ChillColor : AuraTint * 0.8f, 4f + 3f * (float)random.NextDouble(), 1f, 0f);
                    }
                }
            }
            // This runs on every call, whatever branches ran, so the trail direction reflects
            // exactly one frame's motion; it must stay after the stealth block.
            previousPosition = Position;
        }
        /// <summary>
        /// Spawns a ring at half the radius now, then queues flash.Execute at 0.12 seconds and
        /// ExecuteInstant at 0.24 seconds. Both callbacks share the same ColorFlash, so they use
        /// the same center, radius and tint.
        /// </summary>
        private void TriggerNovaBurst(Vector2 center, float radius, Color color)
        {
            ColorFlash flash = new ColorFlash();
            flash.Center = center;
            flash.Radius = radius;
            flash.Tint = color;
            SpawnRingParticles(flash.Center, flash.Radius * 0.5f, flash.Tint);
            List<DelayedAction> list = delayedActions;
            DelayedAction item = new DelayedAction
            {
                Delay = 0.12f,
                Callback = flash.Execute
            };
            list.Add(item);
            List<DelayedAction> list2 = delayedActions;
            DelayedAction item2 = new DelayedAction
            {
                Delay = 0.24f,
                Callback = flash.ExecuteInstant
            };
            list2.Add(item2);
        }
        private void ShowHeroLabel(Upgrade upgrade, Color color)
        {
            // An active layout lifts the label higher (−200 instead of −170) and enlarges its
            // scale from 1.5 to 2.2.
            bool emphasized = global::Core.GameSession.GetInstance().HasActiveLayout();
            global::Menus.FloatingTextManager.Show(StringTable.xG() + GetLevel(), upgrade.Description.ToUpperInvariant(), Position + new Vector2(0f, emphasized ? (-200) : (-170)), Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.35f), false, false, null, false, false, emphasized ? 2.2f : 1.5f, false, 0f);
            global::Core.GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(Position, 10, color, 1.2f, 1f);
        }
        /// <summary>
        /// Does nothing unless a layout is active and a particle system exists. In that case the
        /// particle system is stored on the effect for its delayed Execute.
        /// </summary>
        private void TriggerShockwave(Vector2 center, Color color, float radius)
        {
            ShockwaveRingEffect effect = new ShockwaveRingEffect();
            effect.Center = center;
            if (!global::Core.GameSession.GetInstance().HasActiveLayout())
            {
                return;
            }
            effect.Particles = global::Core.GameSession.GetInstance().GetParticleSystem();
            if (effect.Particles == null)
            {
                return;
            }
            // Radius is 1.15 × the request, with a floor of 400. A request of 300 gives 345,
            // raised to 400; a request of 500 gives 575.
            effect.Radius = System.Math.Max(400f, radius * 1.15f);
            effect.Tint = Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.55f);
            // The first ring uses the raw color, while the spokes, the spiral and the later
            // Execute use Tint, lightened 55% toward white.
            effect.Particles.SpawnShockwaveRing(effect.Center, effect.Radius, color, 0.7f, 20f);
            List<DelayedAction> list = delayedActions;
            DelayedAction item = new DelayedAction
            {
                Delay = 0.16f,
                Callback = effect.Execute
            };
            list.Add(item);
            // Eight evenly spaced tracer lines reach 80% of the radius from the center.
            for (int i = 0; i < 8; i++)
            {
                float rotation = (float)System.Math.PI * 2f * (float)i / 8f;
                Vector2 vector = new Vector2(System.MathF.Cos(rotation), System.MathF.Sin(rotation));
                effect.Particles.SpawnTracerLine(effect.Center, effect.Center + vector * effect.Radius * 0.8f, effect.Tint, 14);
            }
            effect.Particles.SpawnNovaPulse(effect.Center, effect.Radius, Microsoft.Xna.Framework.Color.Lerp(color, Microsoft.Xna.Framework.Color.White, 0.35f), 70, 520f, 40, 1.3f);
            effect.Particles.SpawnDivinePillar(effect.Center, 30, Microsoft.Xna.Framework.Color.White, color, 520f, 55f);
            effect.Particles.SpawnGlowingExplosionParticles(effect.Center, 16, color, 1.4f);
            effect.Particles.SpawnGlowingSpiralParticles(effect.Center, 14, effect.Tint, 1.2f);
            global::Core.GameSession.GetInstance().Camera2?.StartShake(6f, 0.32f);
        }
    }
}
