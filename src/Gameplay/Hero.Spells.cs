/*
 * Runs the hero's spell casts and the shared effect helpers. The instance methods each start one
 * spell. They pick or hit targets, store per-spell state in fields such as statusTimers,
 * assassinStacks, stackTimer, StunTimer2, the pulse fields and dashDamage/detonateRadius, and play
 * particles. Tick later advances and consumes that state each frame. CastImplosion stores the
 * damage and radius that Detonate reads, and CastPulse arms the waves that Tick fires. The static
 * half plays spell visuals without a Hero instance (ExecuteSpell), queues timed entries in
 * ActiveEffects (TryCastAbility, AddEffect), and draws beams, rings, arcs and filled discs with a
 * sprite batch, optionally mapped through the camera.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// Picks one target by priority: first FindTarget's creature or context, then the nearest
        /// minion, then the nearest rival hero. Each later search runs only when every earlier one
        /// came back null. With no target it plays a miss effect and returns early. Otherwise it
        /// may dash into reach, then computes the damage. It applies the damage through the path
        /// for that target kind and plays effects that scale with whether the hit is empowered.
        /// </summary>
        private void FireSpell(SpellData spell, Vector2 aimPoint, DungeonMap map, long baseDamage, Color color, float searchRadius)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            PlaySound(MainGame.Instance().Hud?.u(), Position, 0.9f);
            (Creature, GameContext) found = FindTarget(aimPoint, searchRadius, map);
            Creature enemy = found.Item1;
            GameContext context = found.Item2;
            H minion = enemy == null && context == null ? FindNearestMinion(aimPoint, searchRadius) : null;
            KeyValuePair<int, Hero2>? rival = enemy == null && context == null && minion == null
                ? FindNearestEnemy(aimPoint, searchRadius, false)
                : null;
            // Miss path: nothing was found within searchRadius of aimPoint.
            if (enemy == null && context == null && minion == null && rival == null)
            {
                PlayExplosionEffect(aimPoint, color, 0.9f);
                AttackController?.PlayRandomClipFacing(ComputeDisplacement(Position, aimPoint), 0.2f);
                // Only an existing timer entry for the spell is touched. It is cut to 30% of its
                // value, e.g. 4 becomes 1.2. A spell with no entry stays without one.
                if (statusTimers.TryGetValue(spell.jeg, out float missTimer))
                {
                    statusTimers[spell.jeg] = missTimer * 0.3f;
                }
                return;
            }
            // A null map falls back to a tile size of 300. That value is used both to centre a
            // context target and to size its reach.
            int tileSize = map?.TileSize() ?? 300;
            // A context target is offset by half a tile from myf, which is +150 on each axis at
            // the default size of 300.
            Vector2 target = enemy != null ? GetAnchorPosition(enemy)
                : context != null ? context.myf + new Vector2(tileSize / 2f, tileSize / 2f)
                : minion != null ? minion.hdr : rival.Value.Value.Position;
            // Reach is how close the hero must stand. It is half the creature's width plus 80, or
            // half a tile plus 80 for a context (230 at size 300), or OrbitRadius for minions and
            // rivals.
            float reach = enemy != null ? enemy.GetWidth() * 0.5f + 80f : context != null ? tileSize * 0.5f + 80f : OrbitRadius;
            Vector2 direction = target - Position;
            float distance = direction.Length();
            // The 20-unit slack avoids a dash when the hero is just outside reach. With reach 230,
            // a distance of 240 stays put, while 260 dashes.
            if (distance > reach + 20f)
            {
                direction /= distance;
                Vector2 start = Position;
                // The landing point is reach units short of the target along the line, passed
                // through ResolveMovement with the map.
                Vector2 landing = ResolveMovement(map, target - direction * reach);
                EmitTrail(start, landing);
                particles?.SpawnTracerLine(start, landing, BloodColor, 10);
                Position = landing;
                // Clears the move target and marks, so the hero does not keep heading to an
                // earlier MoveTarget after the dash.
                MoveTarget = null;
                AttachedMarks?.Clear();
            }
            // The hit is empowered while StunTimer2 is running, which CastDivinePillar sets, or
            // when IsSpawnClear holds for this target.
            bool empowered = StunTimer2 > 0f || IsSpawnClear(target, enemy, context);
            // Damage is baseDamage times spell.jen, truncated toward zero, with a floor of 1. For
            // example, 40 × 0.02 = 0.8 truncates to 0 and is raised to 1.
            long damage = Math.Max(1L, (long)(baseDamage * spell.jen));
            if (empowered)
            {
                damage = EnemySpawner.A(damage, damage);
            }

            // Each target kind has its own damage path. Creatures first go through
            // ApplyAssassinBonus and get hit effects only if they still have health afterwards.
            if (enemy != null)
            {
                damage = ApplyAssassinBonus(enemy, damage);
                ApplyDamage(enemy, damage);
                if (enemy.HasHealth())
                {
                    ApplyHitEffects(enemy);
                }
            }
            else if (context != null)
            {
                ApplyMinionDamage(context, damage);
            }
            else if (minion != null)
            {
                minion.b(damage);
                ApplyOnHitEffects(damage);
            }
            else
            {
                ApplyDrain(rival.Value.Key, damage);
            }

            // Only an empowered hit rescales the spell's existing timer entry, multiplying it by
            // GlowAlpha.
            if (empowered && statusTimers.TryGetValue(spell.jeg, out float timer))
            {
                statusTimers[spell.jeg] = timer * GlowAlpha;
            }

            AttackController?.PlayRandomClipFacing(ComputeDisplacement(Position, target), 0.22f);
            SpawnPulse(target, false);
            PlayExplosionEffect(target, color, empowered ? 2.2f : 1.5f);
            // This is the perpendicular to the hero-to-target line, used to draw an X across the
            // target. It falls back to the x axis when the hero stands on the target, so a zero
            // vector is never normalized.
            Vector2 side = new Vector2(-(target - Position).Y, (target - Position).X);
            if (side != Vector2.Zero)
            {
                side.Normalize();
            }
            else
            {
                side = new Vector2(1f, 0f);
            }

            // The two tracers run between opposite corners, offset ±110 along side and ±70
            // vertically, so they cross at target.
            particles?.SpawnTracerLine(target - side * 110f + new Vector2(0f, -70f), target + side * 110f + new Vector2(0f, 70f), Color.White, 9);
            particles?.SpawnTracerLine(target + side * 110f + new Vector2(0f, -70f), target - side * 110f + new Vector2(0f, 70f), AssassinColor, 9);
            particles?.SpawnGlowingExplosionParticles(target, empowered ? 22 : 12, empowered ? Color.White : AssassinColor, 1.3f);
            if (empowered)
            {
                particles?.SpawnShockwaveRing(target, 240f, AssassinColor, RingThickness, 9f);
                FloatingText.A(Localization.LocalizedText.XG() + GetLevel(), Localization.LocalizedText.Xg(), target + new Vector2(0f, -140f), Color.Lerp(AssassinColor, Color.White, 0.3f), false, false, null, false, false, 1.5f, false, 0f);
            }

            MainGame.Instance().Camera?.A(empowered ? 6f : 3f, 0.22f);
        }

        /// <summary>
        /// Spends one of the assassin stacks and extends ShadowTimer by spell.jep. It also resets
        /// the aura tick and linger timers that Tick counts down. Stack bookkeeping is skipped
        /// entirely while stackingDisabled is set.
        /// </summary>
        private void ApplyAura(SpellData spell)
        {
            MainGame.Instance().Particles();
            if (!stackingDisabled)
            {
                // Uses the spell's current timer value if it has an entry, otherwise spell.jel.
                float cooldown = statusTimers.TryGetValue(spell.jeg, out float remaining) ? remaining : spell.jel;
                // With a full charge of 2, the recharge for the next stack is saved into
                // stackTimer before a stack is spent.
                if (assassinStacks >= 2)
                {
                    stackTimer = cooldown;
                }
                assassinStacks = Math.Max(0, assassinStacks - 1);
                // While a stack remains, the spell's timer is set to 0.35. After the last stack it
                // waits for stackTimer, never less than 0.35. Going from 2 to 1 stack gives 0.35.
                // Going from 1 to 0 gives max(0.35, stackTimer).
                statusTimers[spell.jeg] = assassinStacks > 0 ? 0.35f : Math.Max(0.35f, stackTimer);
            }
            // A negative ShadowTimer is clamped to 0 before adding, so recasting during the effect
            // extends it. For example, 1.5 left plus a jep of 4 gives 5.5.
            ShadowTimer = Math.Max(ShadowTimer, 0f) + spell.jep;
            rateScale = Math.Max(0f, spell.jen);
            auraTickTimer = 0f;
            // The linger timer outlasts the shadow by 3 seconds.
            auraLingerTimer = ShadowTimer + 3f;
            AttackController?.PlayOverride(Localization.LocalizedText.XH(), RingThickness, false);
            PlaySound(MainGame.Instance().Hud?.U(), Position, 0.9f);
            SpawnRingBursts(Embers, AttackController, Position);
            cooldownTimer = GlowAlpha;
            PlayDivineSpawn(Position);
            MainGame.Instance().Camera?.A(3f, 0.18f);
        }

        /// <summary>
        /// Adds count projectiles spaced evenly around the hero, starting at startAngle. Each
        /// starts 40 units out along its direction. Each gets jzc = 3 plus the hero's Pierce trait
        /// count, and colours alternate by index.
        /// </summary>
        private void SpawnOrbs(int count, float startAngle, long damage, float range)
        {
            int pierce = 3 + CountTrait(ItemTrait.Pierce);
            for (int i = 0; i < count; i++)
            {
                // 6.2831855 is 2π, so orb i sits at startAngle + 2π·i/count. With count 16 the
                // orbs are 22.5° apart.
                float angle = startAngle + 6.2831855f * i / count;
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                ProjectileSettings orb = new ProjectileSettings();
                orb.jyy = Position + direction * 40f;
                orb.a = direction;
                orb.jyz = 2300f;
                orb.jza = range;
                orb.jzb = damage;
                orb.jzc = pierce;
                orb.b = 1.1f;
                orb.jzh = i % 2 == 0 ? AssassinColor : BloodColor;
                orb.C = 0.7f;
                orb.c = 1.5f;
                Projectiles.Add(orb);
            }
        }

        /// <summary>
        /// Fires 16 orbs with the first pointing at aimPoint. Aiming exactly at the hero's own
        /// position starts the ring at angle 0 instead of calling Atan2 on a zero vector.
        /// </summary>
        private void CastNova(SpellData spell, Vector2 aimPoint, long baseDamage, float range, Color color)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            Vector2 aim = aimPoint - Position;
            float angle = aim == Vector2.Zero ? 0f : MathF.Atan2(aim.Y, aim.X);
            SpawnOrbs(16, angle, Math.Max(1L, (long)(baseDamage * spell.jen)), range);
            AttackController?.PlayOverride(Localization.LocalizedText.Xh(), 0.5f, false);
            PlaySound(MainGame.Instance().Hud?.V(), Position, 0.9f);
            PlayExplosionEffect(Position, color, 1.3f);
            particles?.SpawnNovaPulse(Position, 220f, color, 50, 520f, 24, 1f);
            particles?.SpawnShockwaveRing(Position, 200f, BloodColor, 0.35f, 7f);
            MainGame.Instance().Camera?.A(3f, 0.15f);
        }

        /// <summary>
        /// Starts a dash from the current Position to the map-resolved aimPoint. It stores
        /// dashDamage and detonateRadius for Detonate and sets isMarked, which Detonate clears.
        /// Position itself is not changed here, and Energy is zeroed.
        /// </summary>
        private void CastImplosion(SpellData spell, Vector2 aimPoint, DungeonMap map, long baseDamage, float radius)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            dashStart = Position;
            dashEnd = ResolveMovement(map, aimPoint);
            LiftTimer = DashDuration;
            dashDamage = Math.Max(1L, (long)(baseDamage * spell.jen));
            detonateRadius = radius;
            Energy = 0f;
            isMarked = true;
            MoveTarget = null;
            AttachedMarks?.Clear();
            AttackController?.PlayOverride(Localization.LocalizedText.XI(), 0.47f, false);
            particles?.SpawnImplosion(Position, OrbitRadius, 16, AssassinColor);
            particles?.SpawnGlowingExplosionParticles(Position, 10, BloodColor, 0.8f);
        }

        /// <summary>
        /// Hits every living, valid creature whose anchor lies within detonateRadius of the current
        /// Position, using the dashDamage stored by CastImplosion. The check is inclusive, so a
        /// creature exactly on the radius is hit.
        /// </summary>
        private void Detonate()
        {
            isMarked = false;
            ParticleSystem particles = MainGame.Instance().Particles();
            int kills = 0;
            foreach (Creature enemy in GetUnitsById().Values)
            {
                if (enemy.HasHealth() && IsValidTarget(enemy) && !(Vector2.Distance(Position, GetAnchorPosition(enemy)) > detonateRadius))
                {
                    // A true return from ApplyDamage adds to kills. A false return on a creature
                    // that still has health sends it to MoveEntity instead.
                    if (ApplyDamage(enemy, dashDamage))
                    {
                        kills++;
                    }
                    else if (enemy.HasHealth())
                    {
                        MainGame.Instance().MoveEntity(enemy, GlowAlpha, 1.5f);
                    }
                }
            }
            PlaySound(MainGame.Instance().Hud?.V(), Position, 0.9f);
            PlayExplosionEffect(Position, AssassinColor, 1.8f);
            particles?.SpawnNovaPulse(Position, detonateRadius, AssassinColor, 60, 480f, 30, 1.1f);
            particles?.SpawnShockwaveRing(Position, detonateRadius, BloodColor, RingThickness, 10f);
            SpawnRadialBurst(Position, detonateRadius * 0.5f, BloodColor);
            MainGame.Instance().Camera?.A(6f, 0.3f);
            // Needs at least one true ApplyDamage result. The Sw timer is zeroed only if it
            // already exists, so no new entry is ever added here.
            if (kills > 0 && statusTimers.ContainsKey(Localization.LocalizedText.Sw()))
            {
                statusTimers[Localization.LocalizedText.Sw()] = 0f;
                particles?.SpawnGlowingSpiralParticles(Position, 12, Color.White, 1.2f);
                FloatingText.A(Localization.LocalizedText.Xi() + GetLevel(), Localization.LocalizedText.XJ(), Position + new Vector2(0f, -200f), Color.Lerp(AssassinColor, Color.White, 0.4f), false, false, null, false, false, 1.5f, false, 0f);
            }
        }

        /// <summary>
        /// Sweeps a straight segment from Position to the map-resolved aimPoint. It damages every
        /// living, valid creature whose anchor lies within width plus half its own width of the
        /// segment, then moves the hero to the end point.
        /// </summary>
        private void CastChainBlast(SpellData spell, Vector2 aimPoint, DungeonMap map, long baseDamage, Color color)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            Vector2 start = Position;
            Vector2 end = ResolveMovement(map, aimPoint);
            long damage = Math.Max(1L, (long)(baseDamage * spell.jen));
            // Linger damage is one eighth of the hit, at least 1. For example, 100 gives 12 and 5
            // gives 1.
            long lingerDamage = Math.Max(1L, damage / 8L);
            // Width is spell.jeo but never below 110.
            float width = Math.Max(110f, spell.jeo);
            int hitCount = 0;
            foreach (Creature enemy in GetUnitsById().Values)
            {
                if (enemy.HasHealth() && IsValidTarget(enemy))
                {
                    Vector2 enemyPosition = GetAnchorPosition(enemy);
                    if (!(DistanceToSegment(enemyPosition, start, end) > width + enemy.GetWidth() * 0.5f))
                    {
                        // Creatures for which ApplyDamage returned false and that still have
                        // health get hit effects and an ApplyHealing call with 3 and lingerDamage.
                        if (!ApplyDamage(enemy, damage) && enemy.HasHealth())
                        {
                            ApplyHitEffects(enemy);
                            MainGame.Instance().ApplyHealing(enemy, 3f, lingerDamage);
                        }
                        // hitCount is post-incremented, so only the first 14 hits (counts 0–13)
                        // spawn visuals. Later hits still take damage but draw nothing.
                        if (hitCount++ < 14)
                        {
                            SpawnPulse(enemyPosition, false);
                            particles?.SpawnGlowingExplosionParticles(enemyPosition, 6, AssassinColor, 0.8f);
                        }
                    }
                }
            }
            EmitTrail(start, end);
            Vector2 path = end - start;
            // This is the unit normal to the path. It is zero when start equals end, so the three
            // lanes collapse onto one line.
            Vector2 normal = path == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(new Vector2(-path.Y, path.X));
            // Three parallel tracers are offset −55, 0 and +55 along the normal. The centre lane
            // is white.
            for (int lane = -1; lane <= 1; lane++)
            {
                particles?.SpawnTracerLine(start + normal * 55f * lane, end + normal * 55f * lane, lane == 0 ? Color.White : AssassinColor, 14);
            }
            particles?.SpawnImplosion(start, OrbitRadius, 14, color);
            // The hero moves only after all the hit tests, which measured against the original
            // start.
            Position = end;
            MoveTarget = null;
            AttachedMarks?.Clear();
            AttackController?.PlayOverride(Localization.LocalizedText.Xj(), 0.3f, false);
            PlayExplosionEffect(end, color, 1.4f);
            MainGame.Instance().Camera?.A(4f, 0.2f);
        }

        /// <summary>
        /// Arms the pulse state that Tick consumes. For spell.jep seconds, Tick fires a wave of 10
        /// orbs every 0.35 s, each carrying pulseTotalDamage.
        /// </summary>
        private void CastPulse(SpellData spell, long baseDamage, float range, Color color)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            pulseTimer = spell.jep;
            pulseTickTimer = 0f;
            pulseTotalDamage = Math.Max(1L, (long)(baseDamage * spell.jen));
            // pulseDamage receives range, and Tick passes it as SpawnOrbs' range argument.
            pulseDamage = range;
            // Tick adds 0.37 to pulseProgress each wave and also uses it as the wave's start angle
            // in radians, so each wave is rotated from the one before.
            pulseProgress = 0f;
            ApplyBarrier(0.15f, spell.jep);
            AttackController?.PlayOverride(Localization.LocalizedText.EA(), spell.jep, true);
            PlaySound(MainGame.Instance().Hud?.V(), Position, 0.9f);
            PlayExplosionEffect(Position, color, 1.5f);
            particles?.SpawnSpiralParticles(Position, 30, BloodColor, 1.5f);
        }

        /// <summary>
        /// Starts StunTimer2 for spell.jep seconds and refills assassinStacks to 2 with no pending
        /// recharge. It zeroes the St and SS timers when present and applies a barrier of spell.jen
        /// (at least 0.1) for the same duration. While StunTimer2 runs, FireSpell counts as
        /// empowered and Tick recharges stacks faster.
        /// </summary>
        private void CastDivinePillar(SpellData spell, Color color)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            StunTimer2 = spell.jep;
            novaTickTimer2 = 0f;
            assassinStacks = 2;
            stackTimer = 0f;
            if (statusTimers.ContainsKey(Localization.LocalizedText.St()))
            {
                statusTimers[Localization.LocalizedText.St()] = 0f;
            }
            if (statusTimers.ContainsKey(Localization.LocalizedText.SS()))
            {
                statusTimers[Localization.LocalizedText.SS()] = 0f;
            }
            ApplyBarrier(Math.Max(0.1f, spell.jen), spell.jep);
            AttackController?.PlayOverride(Localization.LocalizedText.XH(), 0.7f, false);
            SpawnBossAura(AssassinColor);
            PlayExplosionEffect(Position, color, 2f);
            particles?.SpawnDivinePillar(Position, 40, Color.White, AssassinColor, 600f, 64f);
            particles?.SpawnNovaPulse(Position, 420f, AssassinColor, 80, 520f, 40, 1.3f);
            SpawnAftershock(Position, 400f, BloodColor);
            MainGame.Instance().Camera?.A(6f, 0.4f);
            FloatingText.A(Localization.LocalizedText.XK() + GetLevel(), Localization.LocalizedText.Xk(), Position + new Vector2(0f, -230f), Color.Lerp(AssassinColor, Color.White, 0.3f), false, false, null, false, false, 1.7f, false, 0f);
        }

        /// <summary>
        /// Per-frame update that does nothing unless the class is Assassin; elapsed is in seconds.
        /// The independent blocks run in a fixed order: linger and cooldown countdowns, shadow
        /// particles, stack recharge, pulse waves, then StunTimer2 particles. End-of-effect visuals
        /// fire once, on the frame a positive timer drops to zero or below.
        /// </summary>
        private void Tick(float elapsed)
        {
            if (Class() != HeroClass.Assassin)
            {
                return;
            }
            ParticleSystem particles = MainGame.Instance().Particles();
            Random random = MainGame.Instance().Rng;
            if (auraLingerTimer > 0f)
            {
                auraLingerTimer -= elapsed;
            }
            if (cooldownTimer > 0f)
            {
                cooldownTimer -= elapsed;
            }
            if (ShadowTimer > 0f)
            {
                ShadowTimer -= elapsed;
                auraTickTimer -= elapsed;
                // If particles is null, auraTickTimer keeps falling below zero, so the first frame
                // that has particles spawns at once.
                if (auraTickTimer <= 0f && particles != null)
                {
                    auraTickTimer = 0.06f;
                    for (int i = 0; i < 3; i++)
                    {
                        // Offsets are uniform within a 130×130 square centred on the hero.
                        // Velocity is 70 upward plus 30% of the offset.
                        Vector2 offset = new Vector2((float)(random.NextDouble() - 0.5) * 130f, (float)(random.NextDouble() - 0.5) * 130f);
                        particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -70f) + offset * 0.3f, 0.5f, i == 0 ? AssassinColor : BloodColor, 4f + 4f * (float)random.NextDouble(), 1f, 0f);
                    }
                }
                if (ShadowTimer <= 0f)
                {
                    particles?.SpawnImplosion(Position, 200f, 16, BloodColor);
                    particles?.SpawnGlowingSpiralParticles(Position, 10, AssassinColor, 0.9f);
                }
            }
            // Stack recharge only runs below 2 stacks. At 0 stacks it waits on the St trait timer.
            // At 1 stack, stackTimer counts down to grant the second.
            if (assassinStacks < 2)
            {
                if (assassinStacks == 0)
                {
                    float remaining = GetTraitValue(Localization.LocalizedText.St());
                    // While StunTimer2 runs, an extra 2×elapsed is subtracted from the St timer
                    // here and written back to statusTimers, clamped at 0.
                    if (StunTimer2 > 0f && remaining > 0f)
                    {
                        remaining = Math.Max(0f, remaining - elapsed * 2f);
                        statusTimers[Localization.LocalizedText.St()] = remaining;
                    }
                    stackTimer = remaining;
                    if (remaining <= 0f)
                    {
                        // When the St timer reaches zero, one stack is granted and the next
                        // recharge starts from GetAttackRange().
                        assassinStacks = 1;
                        stackTimer = GetAttackRange();
                    }
                }
                else
                {
                    // Counts down three times as fast while StunTimer2 runs, so a 0.1 s frame
                    // removes 0.3.
                    stackTimer -= elapsed * (StunTimer2 > 0f ? 3f : 1f);
                    if (stackTimer <= 0f)
                    {
                        assassinStacks++;
                        // stackTimer is set to 0 on reaching the second stack, since no further
                        // recharge applies.
                        stackTimer = assassinStacks < 2 ? GetAttackRange() : 0f;
                        particles?.SpawnGlowingSpiralParticles(Position, 6, BloodColor, 0.8f);
                    }
                }
            }
            if (pulseTimer > 0f)
            {
                pulseTimer -= elapsed;
                pulseTickTimer -= elapsed;
                if (pulseTickTimer <= 0f)
                {
                    // Waves come every 0.35 s, and the first fires on the first tick because
                    // CastPulse set pulseTickTimer to 0. A jep of 2 gives six waves, at about 0,
                    // 0.35, 0.7, 1.05, 1.4 and 1.75 s.
                    pulseTickTimer = 0.35f;
                    pulseProgress += 0.37f;
                    SpawnOrbs(10, pulseProgress, pulseTotalDamage, pulseDamage);
                    particles?.SpawnShockwaveRing(Position, 180f, AssassinColor, 0.3f, 6f);
                    // The first wave brings pulseProgress to 0.37 and the second to 0.74. The
                    // sound therefore plays from the second wave on.
                    if (pulseProgress > 0.5f)
                    {
                        PlaySound(MainGame.Instance().Hud?.V(), Position, 0.4f);
                    }
                }
                if (pulseTimer <= 0f)
                {
                    // Clears the animation override that CastPulse set, once the pulse has ended.
                    AttackController?.ClearOverride();
                }
            }
            if (StunTimer2 > 0f)
            {
                StunTimer2 -= elapsed;
                novaTickTimer2 -= elapsed;
                if (novaTickTimer2 <= 0f && particles != null)
                {
                    novaTickTimer2 = 0.12f;
                    particles.SpawnGlowingUpwardParticles(Position, 3, AssassinColor, 1.2f);
                    // The burst is placed at a random offset of up to ±75 on each axis around the
                    // hero.
                    particles.SpawnGlowingExplosionParticles(Position + new Vector2((float)(random.NextDouble() * 150d - 75d), (float)(random.NextDouble() * 150d - 75d)), 2, BloodColor, GlowAlpha);
                }
                if (StunTimer2 <= 0f)
                {
                    particles?.SpawnNovaPulse(Position, 300f, AssassinColor, 40, 420f, 24, 1f);
                }
            }
        }

        /// <summary>
        /// Plays a spell's presentation for spell.jem without using Hero instance state. It returns
        /// true for the seven handled kinds and false for any other. When a Hero2 caster is given,
        /// the X and x kinds go through that caster; otherwise X draws fallback tracers and x runs
        /// its effect immediately.
        /// </summary>
        private static bool ExecuteSpell(SpellData spell, Vector2 origin, Vector2 target, Color color, Hero2 caster, float range)
        {
            // effect.kbh holds the target. Only the x branch also sets kbi and invokes effect.A.
            HolyNovaEffect effect = new HolyNovaEffect();
            effect.kbh = target;
            ParticleSystem particles = MainGame.Instance().Particles();
            SkillKind kind = spell.jem;
            switch (kind)
            {
                case SkillKind.W:
                    PlaySound(MainGame.Instance().Hud?.u(), effect.kbh, 0.9f);
                    particles?.SpawnTracerLine(origin, effect.kbh, BloodColor, 10);
                    PlayExplosionEffect(effect.kbh, color, 1.6f);
                    Vector2 side = new Vector2(-(effect.kbh - origin).Y, (effect.kbh - origin).X);
                    if (side != Vector2.Zero)
                    {
                        side.Normalize();
                    }
                    else
                    {
                        side = new Vector2(1f, 0f);
                    }
                    particles?.SpawnTracerLine(effect.kbh - side * 110f + new Vector2(0f, -70f), effect.kbh + side * 110f + new Vector2(0f, 70f), Color.White, 9);
                    particles?.SpawnTracerLine(effect.kbh + side * 110f + new Vector2(0f, -70f), effect.kbh - side * 110f + new Vector2(0f, 70f), AssassinColor, 9);
                    particles?.SpawnGlowingExplosionParticles(effect.kbh, 14, AssassinColor, 1.2f);
                    return true;
                case SkillKind.w:
                    PlayDivineSpawn(origin);
                    PlaySound(MainGame.Instance().Hud?.U(), origin, 0.9f);
                    return true;
                case SkillKind.X:
                    if (caster != null)
                    {
                        Vector2 aim = effect.kbh - origin;
                        // With a caster, the ring range is at least 300. The fallback tracer
                        // spokes below reach at least 500.
                        caster.SpawnRing(16, aim == Vector2.Zero ? 0f : MathF.Atan2(aim.Y, aim.X), Math.Max(300f, range));
                    }
                    else
                    {
                        float reach = Math.Max(500f, range);
                        for (int i = 0; i < 16; i++)
                        {
                            float angle = 6.2831855f * i / ArcSegmentCount;
                            Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                            particles?.SpawnTracerLine(origin + direction * 40f, origin + direction * reach, i % 2 == 0 ? AssassinColor : BloodColor, 10);
                        }
                    }
                    PlaySound(MainGame.Instance().Hud?.V(), origin, 0.9f);
                    PlayExplosionEffect(origin, color, 1.3f);
                    particles?.SpawnNovaPulse(origin, 220f, color, 50, 520f, 24, 1f);
                    particles?.SpawnShockwaveRing(origin, 200f, BloodColor, 0.35f, 7f);
                    return true;
                case SkillKind.y:
                    PlaySound(MainGame.Instance().Hud?.V(), origin, 0.9f);
                    PlayExplosionEffect(origin, color, 1.5f);
                    particles?.SpawnSpiralParticles(origin, 30, BloodColor, 1.5f);
                    return true;
                case SkillKind.x:
                    // kbi is set to range, but never below 220.
                    effect.kbi = Math.Max(220f, range);
                    particles?.SpawnImplosion(origin, OrbitRadius, 16, AssassinColor);
                    particles?.SpawnGlowingExplosionParticles(origin, 10, BloodColor, 0.8f);
                    if (caster != null)
                    {
                        // With a caster, effect.A runs after 0.5 s through ScheduleAction. Without
                        // one it runs immediately.
                        caster.ScheduleAction(0.5f, effect.A);
                    }
                    else
                    {
                        effect.A();
                    }
                    return true;
                case SkillKind.Y:
                    {
                        Vector2 path = effect.kbh - origin;
                        Vector2 normal = path == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(new Vector2(-path.Y, path.X));
                        for (int lane = -1; lane <= 1; lane++)
                        {
                            particles?.SpawnTracerLine(origin + normal * 55f * lane, effect.kbh + normal * 55f * lane, lane == 0 ? Color.White : AssassinColor, 14);
                        }
                        particles?.SpawnImplosion(origin, OrbitRadius, 14, color);
                        PlayExplosionEffect(effect.kbh, color, 1.4f);
                        return true;
                    }
                case SkillKind.Z:
                    PlayExplosionEffect(origin, color, 2f);
                    particles?.SpawnDivinePillar(origin, 40, Color.White, AssassinColor, 600f, 64f);
                    particles?.SpawnNovaPulse(origin, 420f, AssassinColor, 80, 520f, 40, 1.3f);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Current game time in seconds, read fresh on every access.
        /// </summary>
        private static double GameSeconds => MainGame.Instance().Elapsed().TotalSeconds;

        /// <summary>
        /// Appends a ProjectileState to ActiveEffects. Its start time is the current game time plus
        /// delay, and jxm gets a random integer from 1 to 29999. When the list then holds more than
        /// 96 entries, one entry at index 0, the oldest, is removed.
        /// </summary>
        private static void AddEffect(Tier kind, Vector2 start, Vector2 end, float duration, float size = 0f, float scale = 1f, float angle = 0f, Hero owner = null, float delay = 0f)
        {
            List<ProjectileState> effects = ActiveEffects;
            ProjectileState effect = new ProjectileState();
            effect.A = kind;
            effect.jxi = start;
            effect.a = end;
            effect.jxj = GameSeconds + delay;
            effect.jxk = duration;
            effect.jxl = size;
            effect.B = scale;
            effect.b = angle;
            effect.jxn = owner;
            effect.jxm = MainGame.Instance().Rng.Next(1, 30000);
            effects.Add(effect);
            if (ActiveEffects.Count > 96)
            {
                ActiveEffects.RemoveAt(0);
            }
        }

        /// <summary>
        /// Compares spell.jeg with a fixed sequence of localized names and queues the effect
        /// entries for the first match. It returns false for a null or unmatched name. The
        /// direction is the unit vector from origin to target, or +x when the two coincide.
        /// </summary>
        internal static bool TryCastAbility(SpellData spell, Vector2 origin, Vector2 target, Hero caster, float size, float range)
        {
            Vector2 direction = target - origin;
            if (direction == Vector2.Zero)
            {
                direction = new Vector2(1f, 0f);
            }
            else
            {
                direction.Normalize();
            }
            string name = spell.jeg;
            if (name == null)
            {
                return false;
            }
            if (name == Localization.LocalizedText.ae())
            {
                AddEffect(Tier.Fifth, target, target, 0.95f, size);
                return true;
            }
            if (name == Localization.LocalizedText.rs())
            {
                AddEffect(Tier.ThirdAlt, origin, origin, Math.Max(1f, spell.jep), 0f, 1f, 0f, caster);
                return true;
            }
            if (name == Localization.LocalizedText.aA())
            {
                // Duration grows with range as range/1250 + 0.7, so 2500 gives 2.7 s. Without a
                // caster, an extra First entry lasting range/1250 is added with scale 3.
                AddEffect(Tier.FirstAlt, origin, origin + direction * range, range / 1250f + 0.7f);
                if (caster == null)
                {
                    AddEffect(Tier.First, origin, origin + direction * range, range / 1250f, 0f, 3f);
                }
                return true;
            }
            if (name == Localization.LocalizedText.ru())
            {
                float angle = MathF.Atan2(direction.Y, direction.X);
                AddEffect(Tier.FourthAlt, origin, target, 0.75f, 0f, 1f, angle, caster);
                if (caster == null)
                {
                    // Six spokes 60° apart start at the aim angle. Spoke i is delayed 0.3 + 0.05·i
                    // s, so the last starts at 0.55 s.
                    for (int i = 0; i < 6; i++)
                    {
                        float spokeAngle = angle + 6.2831855f * i / 6f;
                        Vector2 spoke = new Vector2(MathF.Cos(spokeAngle), MathF.Sin(spokeAngle));
                        AddEffect(Tier.First, origin, origin + spoke * range, range / 1250f, 0f, 1.5f, 0f, null, 0.3f + i * 0.05f);
                    }
                }
                return true;
            }
            if (name == Localization.LocalizedText.aD())
            {
                AddEffect(Tier.Second, target, target, Math.Max(1f, spell.jep), size);
                return true;
            }
            if (name == Localization.LocalizedText.ab())
            {
                AddEffect(Tier.Fourth, origin, origin, 0.9f, 0f, 1f, 0f, caster);
                return true;
            }
            if (name == Localization.LocalizedText.ri())
            {
                AddEffect(Tier.SecondAlt, origin, target, DashDuration);
                return true;
            }
            if (name == Localization.LocalizedText.rK())
            {
                AddEffect(Tier.Third, target, target, Math.Max(1.5f, spell.jep), size);
                return true;
            }
            return false;
        }

        private static void SpawnFlash(Vector2 position)
        {
            AddEffect(Tier.FifthAlt, position, position, 0.52f);
        }

        /// <summary>
        /// Returns the point unchanged unless Camera.lxv is set, in which case it is mapped through
        /// Camera.a.
        /// </summary>
        private static Vector2 ToViewSpace(Vector2 point)
        {
            if (!Camera.lxv)
            {
                return point;
            }
            return Camera.a(point.X, point.Y);
        }

        /// <summary>
        /// Gives a deterministic value in [0, 1] from integer coordinates. The int products wrap in
        /// an unchecked context. Masking with 65535 keeps the low 16 bits, so a negative XOR result
        /// still yields a value from 0 to 65535 before the division.
        /// </summary>
        private static float HashNoise(int x, int y)
        {
            return ((x * 73856093 ^ y * 19349663) & 65535) / 65535f;
        }

        /// <summary>
        /// Draws a line by stretching the texture: x scale is the length, y scale is the thickness,
        /// and rotation comes from atan2. With a 1×1 texture, origin (0, 0.5) centres the thickness
        /// on the line. Segments shorter than 0.3 are skipped.
        /// </summary>
        private static void DrawBeamSegment(SpriteBatch spriteBatch, Texture2D pixel, Vector2 start, Vector2 end, Color color, float thickness)
        {
            Vector2 delta = end - start;
            float length = delta.Length();
            if (length < 0.3f)
            {
                return;
            }
            spriteBatch.Draw(pixel, start, default(Rectangle?), color, MathF.Atan2(delta.Y, delta.X), new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }

        private static void DrawGlowBeam(SpriteBatch spriteBatch, Texture2D pixel, Vector2 start, Vector2 end, Color color, float thickness, float alpha)
        {
            // Two passes: a coloured beam at 85% of alpha, then a white core at 90% of alpha and
            // 30% of the thickness, at least 1.5.
            DrawBeamSegment(spriteBatch, pixel, start, end, color * (0.85f * alpha), thickness);
            DrawBeamSegment(spriteBatch, pixel, start, end, Color.White * (0.9f * alpha), Math.Max(1.5f, thickness * 0.3f));
        }

        private static Vector2 PointOnCircle(Vector2 center, float radius, float angle)
        {
            return center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
        }

        /// <summary>
        /// The circle is split into 48 steps of 7.5°. Coverage, capped at 1, sets how many steps
        /// are drawn: 0.5 gives 24 segments, a half ring, and tiny coverage still gives 1. With
        /// gapEvery n, every nth segment is skipped to make a dashed ring. Points go through
        /// ToViewSpace.
        /// </summary>
        private static void DrawRing(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color, float thickness, float startAngle = 0f, float coverage = 1f, int gapEvery = 0)
        {
            if (radius <= 1f || coverage <= 0f)
            {
                return;
            }
            int segments = Math.Max(1, (int)(48f * Math.Min(1f, coverage)));
            Vector2 previous = ToViewSpace(PointOnCircle(center, radius, startAngle));
            for (int i = 1; i <= segments; i++)
            {
                Vector2 next = ToViewSpace(PointOnCircle(center, radius, startAngle + 6.2831855f * i / 48f));
                if (gapEvery == 0 || i % gapEvery != 0)
                {
                    DrawBeamSegment(spriteBatch, pixel, previous, next, color, thickness);
                }
                previous = next;
            }
        }

        /// <summary>
        /// The step here is 2π/segments, so the arc always spans the full circle whatever the
        /// count. A segments value of 0 or less draws nothing.
        /// </summary>
        private static void DrawArc(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, int segments, float startAngle, Color color, float thickness, float alpha)
        {
            Vector2 previous = ToViewSpace(PointOnCircle(center, radius, startAngle));
            for (int i = 1; i <= segments; i++)
            {
                Vector2 next = ToViewSpace(PointOnCircle(center, radius, startAngle + 6.2831855f * i / segments));
                DrawGlowBeam(spriteBatch, pixel, previous, next, color, thickness, alpha);
                previous = next;
            }
        }

        /// <summary>
        /// Fills an ellipse with horizontal strips 2 pixels tall in view space. When Camera.lxv is
        /// set, the radii are measured by projecting points at 45° (radius × 0.7071 per axis) and
        /// taking their distance from the projected centre on each axis.
        /// </summary>
        private static void DrawDisc(SpriteBatch spriteBatch, Texture2D pixel, Vector2 center, float radius, Color color)
        {
            if (radius <= 2f)
            {
                return;
            }
            Vector2 screenCenter = ToViewSpace(center);
            float radiusX = radius;
            float radiusY = radius;
            if (Camera.lxv)
            {
                radiusX = MathF.Abs(ToViewSpace(center + new Vector2(radius, -radius) * 0.7071f).X - screenCenter.X);
                radiusY = MathF.Abs(ToViewSpace(center + new Vector2(radius, radius) * 0.7071f).Y - screenCenter.Y);
            }
            if (radiusX < 2f || radiusY < 2f)
            {
                return;
            }
            // Rows step by 2 to match the strip height.
            for (int row = -(int)radiusY; row <= (int)radiusY; row += 2)
            {
                float t = row / radiusY;
                // Half-width follows the ellipse equation. At row = radiusY/2, t is 0.5 and the
                // half-width is about 0.866·radiusX.
                float halfWidth = radiusX * MathF.Sqrt(Math.Max(0f, 1f - t * t));
                if (!(halfWidth < 1f))
                {
                    spriteBatch.Draw(pixel, new Rectangle((int)(screenCenter.X - halfWidth), (int)screenCenter.Y + row, (int)(halfWidth * 2f), 2), color);
                }
            }
        }
    }
}
