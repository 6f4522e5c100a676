/*
 * Runs enemy spellcasting for the current biome and the delayed effects those spells leave behind.
 * UpdateSpells is the per-frame entry point. It wipes all state when there is no layout or grid,
 * then ticks the player's curse timer and the shared cast cooldown. Next it advances the pulse,
 * ring and beam lists, and finally lets eligible enemies cast through CastAbility. A spell either
 * acts at once (damage, knockback, teleport, heal) or queues a Pulse, Ring or Beam through
 * AddPulse, AddRing or LaunchBeam. UpdatePulses, UpdateRings and UpdateBeams resolve those entries
 * in later frames, and all of it lives in static lists that ClearAll resets.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Menus;
using Microsoft.Xna.Framework;

namespace Effects2;

internal static class SpellEffects
{
    /// <summary>
    /// Selects the detonation branch in DetonatePulse; each kind is created by one biome's spell in
    /// CastAbility (for example Nature by Toxic, Mist by Bloom, Arcane by Void).
    /// </summary>
    private enum PulseKind : byte
    {
        Blaze = 0,
        Frost = 1,
        Solar = 2,
        Nature = 3,
        Earth = 4,
        Arcane = 5,
        Mist = 6,
        Tide = 7
    }

    /// <summary>
    /// A delayed blast: it flashes a ring at Center every 0.12 s while Life counts down, then
    /// detonates once and hits the player if they are within Radius at that moment.
    /// </summary>
    private struct Pulse
    {
        public Vector2 Center;

        /// <summary>
        /// Seconds left before detonation; the pulse detonates on the first frame this reaches zero
        /// or below.
        /// </summary>
        public float Life;

        public float Radius;

        public Color Tint;

        public PulseKind Kind;

        /// <summary>
        /// Id of the casting enemy, looked up again at detonation; if that enemy is gone the lookup
        /// yields null and damage is dealt with a null source.
        /// </summary>
        public int TargetId;

        /// <summary>
        /// Damage dealt on detonation; AddPulse floors it at 1.
        /// </summary>
        public long Power;

        /// <summary>
        /// Accumulates elapsed time for the periodic visual flash and is reset once it reaches 0.12
        /// s.
        /// </summary>
        public float TickTimer;
    }

    /// <summary>
    /// Verdant comes from Toxic casts, Aqua from a landed Venom beam, Ember and Stasis from
    /// Volcanic casts, Dusk from Void casts.
    /// </summary>
    private enum RingKind : byte
    {
        Verdant = 0,
        Aqua = 1,
        Ember = 2,
        Stasis = 3,
        Dusk = 4
    }

    /// <summary>
    /// A lasting zone that stays until Life runs out; depending on Kind it harms the player
    /// standing inside or sets a status on enemies inside.
    /// </summary>
    private struct Ring
    {
        public Vector2 Center;

        public float Life;

        public float Radius;

        public RingKind Kind;

        /// <summary>
        /// Verdant and Aqua deal half of this per hit and Ember uses it as burn damage; Stasis and
        /// Dusk rings are created with 0 and do not read it.
        /// </summary>
        public long Power;

        /// <summary>
        /// Only Ember rings use this, to follow their owner; Aqua rings from beams are given 0.
        /// </summary>
        public int TargetId;

        /// <summary>
        /// Drives the 0.22 s cadence of the ring's ambient particles.
        /// </summary>
        public float TickTimer;

        /// <summary>
        /// For Stasis, counts toward the 0.4 s enemy sweep; for the other kinds it only grows while
        /// the player stands inside and fires a hit at 0.5 s.
        /// </summary>
        public float ProcTimer;
    }

    private enum BeamKind : byte
    {
        Blaze = 0,
        Venom = 1,
        Homing = 2
    }

    /// <summary>
    /// A projectile that moves in a straight line at a fixed velocity toward the point the player
    /// held at cast time, resolving when Remaining runs out.
    /// </summary>
    private struct Beam
    {
        public Vector2 Position;

        public Vector2 Velocity;

        /// <summary>
        /// Seconds of travel left, set to distance / speed so the beam stops on the target point;
        /// for example 520 units at speed 520 gives 1 s.
        /// </summary>
        public float Remaining;

        public BeamKind Kind;

        public long Power;

        /// <summary>
        /// Drives a trail particle every 0.05 s.
        /// </summary>
        public float TrailTimer;
    }

    /// <summary>
    /// Iterated from the end in UpdatePulses so RemoveAt does not shift entries that have not been
    /// visited yet; the same holds for rings and beams.
    /// </summary>
    private static readonly List<Pulse> pulses = new List<Pulse>();

    private static readonly List<Ring> rings = new List<Ring>();

    private static readonly List<Beam> beams = new List<Beam>();

    /// <summary>
    /// Global gap between casts by any enemy; setting it to 0.45 s after a cast also stops every
    /// later enemy in the same frame's loop from casting.
    /// </summary>
    private static float castCooldown;

    /// <summary>
    /// Resets every queued effect and the shared cooldown; UpdateSpells also calls it whenever no
    /// layout or grid is active.
    /// </summary>
    public static void ClearAll()
    {
        pulses.Clear();
        rings.Clear();
        beams.Clear();
        castCooldown = 0f;
    }

    /// <summary>
    /// Gate for enemies where IsEmittingEmbers() is false: a fixed hash of the enemy id lets
    /// about 30 of every 100 ids cast, and the same enemy always gets the same answer.
    /// </summary>
    private static bool CanCast(Enemy enemy)
    {
        if (!enemy.IsEmittingEmbers())
        {
            return (uint)(enemy.Id * 2654435761L) % 100u < 30;
        }

        // Enemies that emit embers bypass the hash gate and may always cast.
        return true;
    }

    /// <summary>
    /// Order matters: timers tick first, then existing effects resolve, and only then can new
    /// spells be cast, so an effect queued this frame is first advanced on the next frame.
    /// </summary>
    public static void UpdateSpells(float elapsed)
    {
        GameSession session = GameSession.GetInstance();

        // Without a layout or grid nothing is simulated, and any leftover effects are dropped so
        // they do not resume on the next layout.
        if (!session.HasActiveLayout() || session.Grid == null)
        {
            if (pulses.Count > 0 || rings.Count > 0 || beams.Count > 0)
            {
                ClearAll();
            }

            return;
        }

        Caster player = session.player;

        // chargeProgress is a curse timer on the player, set to 4 seconds by a cast below; it only counts
        // down here, with a purple particle on roughly one frame in four.
        if (player != null && player.chargeProgress > 0f)
        {
            player.chargeProgress -= elapsed;

            if (session.random.Next(4) == 0)
            {
                session.GetParticleSystem()?.SpawnUpwardParticles(player.Position, 1, new Color(200, 80, 235), 0.5f, 1f);
            }
        }

        // The value may go slightly negative; only the > 0 check below matters.
        if (castCooldown > 0f)
        {
            castCooldown -= elapsed;
        }

        UpdatePulses(elapsed, session, player);

        UpdateRings(elapsed, session, player);

        UpdateBeams(elapsed, session, player);

        Modifiers modifiers = BiomeData.CurrentBiome;

        // Casting needs a biome, an active level and a living player, and is suspended entirely
        // while a boss is present.
        if (modifiers != null && session.IsLevelActive && player != null && !player.IsDead2())
        {
            if (!App.Rendering.BossController.HasBoss)
            {
                EnemySpawner spawner = session.ActiveLevel;

                if (spawner != null)
                {
                    foreach (Enemy enemy in spawner.GetEnemies().Values)
                    {
                        if (enemy == null || !enemy.IsAlive())
                        {
                            continue;
                        }

                        // The lock timer ticks for every living enemy, including those excluded
                        // from casting further down.
                        if (enemy.SpellLockTimer > 0f)
                        {
                            enemy.SpellLockTimer -= elapsed;
                        }

                        // SpellStatusTimer is the time left on the status held in SpellStatus; SpellStatus is cleared back to 0
                        // once SpellStatusTimer runs out.
                        if (enemy.SpellStatusTimer > 0f)
                        {
                            enemy.SpellStatusTimer -= elapsed;

                            // Status 3 is the self-buff from the frost cast: each frame it calls
                            // ApplyChill and regenerates 4% of MaxHealth per second. At least 1 point is
                            // restored per frame, so low-MaxHealth enemies still regenerate.
                            if (enemy.SpellStatus == 3)
                            {
                                enemy.ApplyChill(0f, 0.2f);

                                // Example: MaxHealth 500 and elapsed 0.016 give 0.32, truncated to 0, so
                                // the Math.Max floor restores 1; the result is clamped to MaxHealth.
                                enemy.set_Health(Math.Min(enemy.MaxHealth, enemy.get_Health() + Math.Max(1L, (long)((float)enemy.MaxHealth * 0.04f * elapsed))));

                                if (session.random.Next(3) == 0)
                                {
                                    session.GetParticleSystem()?.SpawnParticles(enemy.Position, 1, new Color(190, 230, 255), 0.5f);
                                }
                            }

                            if (enemy.SpellStatusTimer <= 0f)
                            {
                                enemy.SpellStatus = 0;
                            }
                        }

                        // Only enemies with a negative Lane that are not boosted, not bosses, not
                        // airborne and have IsVisible false can cast; the status timers above
                        // still tick for all living enemies.
                        if (enemy.Lane >= 0 || enemy.IsBoosted() || enemy.GetIsBoss() || enemy.IsAirborne || enemy.IsVisible)
                        {
                            continue;
                        }

                        // A cast is attempted only on frames where the per-enemy cooldown is
                        // already at or below zero; the frame in which it crosses zero only counts
                        // down.
                        if (enemy.SpellCooldown > 0f)
                        {
                            enemy.SpellCooldown -= elapsed;
                        }
                        else if (!(castCooldown > 0f) && CanCast(enemy) && !enemy.IsBlinded && !(Vector2.DistanceSquared(enemy.Position, player.Position) > 2560000f))
                        {
                            // The pulse count is compared after the cast: the generic cast sound
                            // plays only when no pulse was added, since pulses play their own
                            // sound when they detonate.
                            int pulseCount = pulses.Count;

                            CastAbility(modifiers.Behavior, enemy, player, session);

                            if (pulses.Count == pulseCount)
                            {
                                Caster.PlaySoundAt(session.EffectHost?.Effects10(), enemy.Position, 0.6f);
                            }

                            // Each caster waits a random 9 to 14 seconds before its next cast.
                            enemy.SpellCooldown = 9f + (float)session.random.NextDouble() * 5f;

                            castCooldown = 0.45f;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chooses one of three spells at random per biome behavior. power is the enemy's BaseDamage, floored
    /// at 1, and each spell scales it.
    /// </summary>
    private static void CastAbility(BiomeKind behavior, Enemy enemy, Caster player, GameSession session)
    {
        // May be null; every particle call below is null-conditional so the spell logic still runs
        // without visuals.
        ParticleSystem particles = session.GetParticleSystem();

        // roll picks one of the three branches (0, 1 or 2) for the biome; a behavior with no case
        // here does nothing, yet the caller still sets both cooldowns.
        int roll = session.random.Next(3);

        long power = Math.Max(1L, enemy.BaseDamage);

        Vector2 enemyPos = enemy.Position;

        Vector2 playerPos = player.Position;

        switch (behavior)
        {
            case BiomeKind.Toxic:
                if (roll == 0)
                {
                    // Aimed at where the player stands now, so moving away before the 0.8 s fuse
                    // ends avoids it.
                    AddPulse(playerPos, 0.8f, 200f, new Color(110, 220, 90), PulseKind.Nature, enemy.Id, power / 2L);
                }
                else if (roll == 1)
                {
                    // A 4.5 s zone of radius 210 under the player; ticks deal half of its stored
                    // power, so with BaseDamage 10 the ring stores 5 and each tick deals 2.
                    AddRing(playerPos, 4.5f, 210f, RingKind.Verdant, Math.Max(1L, power / 2L), enemy.Id);

                    particles?.SpawnGlowingUpwardParticles(playerPos, 14, new Color(120, 230, 90), 1f);
                }
                else
                {
                    int healed = 0;

                    // Heals at most three other wounded enemies within 450 units (202500 is 450
                    // squared), each by 10% of MaxHealth with a floor of 1. The order follows the enemy
                    // dictionary.
                    foreach (Enemy ally in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (ally != null && ally.IsAlive() && ally.Lane < 0 && ally != enemy && ally.get_Health() < ally.MaxHealth && !(Vector2.DistanceSquared(ally.Position, enemyPos) > 202500f))
                        {
                            ally.set_Health(Math.Min(ally.MaxHealth, ally.get_Health() + Math.Max(1L, (long)(ally.MaxHealth * 0.1f))));

                            particles?.SpawnTracerLine(enemyPos, ally.Position, new Color(120, 240, 120), 14);

                            particles?.SpawnGlowingSpiralParticles(ally.Position, 6, new Color(130, 240, 110), 0.8f);

                            if (++healed >= 3)
                            {
                                break;
                            }
                        }
                    }

                    particles?.SpawnGlowingSpiralParticles(enemyPos, 10, new Color(150, 255, 130), 1f);
                }

                break;
            case BiomeKind.Inferno:
                if (roll == 0)
                {
                    // Travel time is distance / 520, and on landing the beam explodes in a radius
                    // of 200.
                    LaunchBeam(enemyPos, playerPos, 520f, BeamKind.Blaze, power);
                }
                else if (roll == 1)
                {
                    // SpellLockTimer is only counted down in UpdateSpells; its effect on the enemy is outside
                    // this file.
                    enemy.SpellLockTimer = 5f;

                    particles?.SpawnFireNova(enemyPos, 220f, 24);

                    particles?.SpawnGlowingExplosionParticles(enemyPos, 14, new Color(255, 70, 50), 1.1f);

                    // 57600 is 240 squared; inside that the player takes half power at once plus a
                    // 3 s burn of full power.
                    if (!player.IsInvulnerable() && Vector2.DistanceSquared(playerPos, enemyPos) <= 57600f)
                    {
                        player.TakeDamage(Math.Max(1L, power / 2L), enemy);

                        player.ApplyFireDamage(power, 3f);
                    }
                }
                else
                {
                    // The longest fire fuse (1 s) with double power.
                    AddPulse(playerPos, 1f, 260f, new Color(255, 150, 50), PulseKind.Blaze, enemy.Id, power * 2L);
                }

                break;
            case BiomeKind.Bloom:
                if (roll == 0)
                {
                    particles?.SpawnImplosion(enemyPos, 160f, 14, new Color(255, 165, 230));

                    // Teleports the caster to 170 units from the player on the side it came from:
                    // enemy (0,0) and player (500,0) give away (1,0) and a new position (330,0).
                    Vector2 away = playerPos - enemyPos;

                    // If both positions coincide, away stays zero and the caster lands exactly on
                    // the player.
                    if (away != Vector2.Zero)
                    {
                        away.Normalize();
                    }

                    enemy.Position = playerPos - away * 170f;

                    particles?.SpawnGlowingSpiralParticles(enemy.Position, 16, new Color(255, 170, 235), 1.1f);

                    particles?.SpawnShockwaveRing(enemy.Position, 160f, new Color(255, 190, 240), 0.3f, 5f);
                }
                else if (roll == 1)
                {
                    particles?.SpawnGlowingSpiralParticles(enemyPos, 10, new Color(170, 215, 255), 0.8f);

                    // Short 0.45 s fuse at 1.2x power; on detonation a tracer is drawn from the
                    // caster if it is still alive.
                    AddPulse(playerPos, 0.45f, 130f, new Color(160, 210, 255), PulseKind.Mist, enemy.Id, (long)((float)power * 1.2f));
                }
                else
                {
                    particles?.SpawnImplosion(playerPos, 240f, 22, new Color(185, 110, 255));

                    particles?.SpawnShockwaveRing(playerPos, 200f, new Color(185, 110, 255), 0.3f, 5f);

                    // The knockback direction points from the player to the caster, so the player
                    // is pulled toward the enemy; nothing happens if both positions are equal.
                    Vector2 pull = enemyPos - playerPos;

                    if (pull != Vector2.Zero)
                    {
                        pull.Normalize();

                        player.ApplyKnockback(pull, 190f);
                    }
                }

                break;
            case BiomeKind.Frost:
                if (roll == 0)
                {
                    particles?.SpawnShockwaveRing(enemyPos, 280f, new Color(170, 220, 255), 0.4f, 8f);

                    particles?.SpawnNovaPulse(enemyPos, 280f, new Color(190, 235, 255), 40, 420f, 26, 1f);

                    // 78400 is 280 squared, matching the shockwave radius drawn above.
                    if (!player.IsInvulnerable() && Vector2.DistanceSquared(playerPos, enemyPos) <= 78400f)
                    {
                        player.TakeDamage(Math.Max(1L, (long)((float)power * 0.8f)), enemy);

                        player.ApplySlow(0.45f, 2.5f);
                    }
                }
                else if (roll == 1)
                {
                    // Status 3 makes UpdateSpells regenerate the caster for 2 s and also shields
                    // it from Stasis rings, which skip enemies with status 3.
                    enemy.SpellStatus = 3;

                    enemy.SpellStatusTimer = 2f;

                    particles?.SpawnGlowingExplosionParticles(enemyPos, 18, new Color(200, 240, 255), 1f);

                    particles?.SpawnShockwaveRing(enemyPos, 150f, Color.White, 0.3f, 5f);
                }
                else
                {
                    AddPulse(playerPos, 0.9f, 240f, new Color(200, 235, 255), PulseKind.Frost, enemy.Id, (long)((float)power * 1.5f));
                }

                break;
            case BiomeKind.Cursed:
                if (roll == 0)
                {
                    // Starts the 4 s curse that UpdateSpells counts down with purple particles.
                    player.chargeProgress = 4f;

                    particles?.SpawnDivinePillar(playerPos, 20, new Color(220, 120, 255), new Color(130, 40, 180), 420f, 40f);

                    particles?.SpawnGlowingSpiralParticles(playerPos, 12, new Color(200, 80, 235), 1f);

                    FloatingTextManager.Show(StringTable.aEe(), StringTable.bx(), playerPos, new Color(220, 120, 255));
                }
                else if (roll == 1)
                {
                    // Summon via QueueIceClone(enemy); visuals play only if an enemy was returned.
                    Enemy summoned = session.ActiveLevel?.QueueIceClone(enemy);

                    if (summoned != null)
                    {
                        particles?.SpawnImplosion(enemyPos, 200f, 18, new Color(90, 40, 140));

                        particles?.SpawnGlowingExplosionParticles(summoned.Position, 16, new Color(160, 80, 220), 1.1f);
                    }
                }
                else if (!player.IsInvulnerable())
                {
                    player.TakeDamage(power, enemy);

                    enemy.set_Health(Math.Min(enemy.MaxHealth, enemy.get_Health() + power * 3));

                    particles?.SpawnTracerLine(playerPos, enemyPos, new Color(200, 60, 160), 18);

                    particles?.SpawnGlowingSpiralParticles(enemyPos, 10, new Color(220, 80, 180), 0.9f);
                }

                break;
            case BiomeKind.Tidal:
                if (roll == 0)
                {
                    // Dash toward the player that stops 110 units short and covers at most 300:
                    // distance 500 moves 300, distance 200 moves 90 (ending 110 away), and
                    // distance 80 moves 0.
                    Vector2 dash = playerPos - enemyPos;

                    float distance = dash.Length();

                    // Below one unit apart no dash happens, which also avoids dividing by a
                    // near-zero length.
                    if (distance > 1f)
                    {
                        dash /= distance;

                        enemy.Position = enemyPos + dash * Math.Min(300f, Math.Max(0f, distance - 110f));

                        particles?.SpawnNovaPulse(enemy.Position, 180f, new Color(120, 220, 235), 26, 380f, 20, 0.9f);

                        particles?.SpawnGlowingExplosionParticles(enemy.Position, 12, new Color(150, 235, 245), 1f);

                        // 48400 is 220 squared, measured from the caster's new position.
                        if (!player.IsInvulnerable() && Vector2.DistanceSquared(playerPos, enemy.Position) <= 48400f)
                        {
                            player.TakeDamage(Math.Max(1L, (long)((float)power * 0.8f)), enemy);

                            player.ApplyKnockback(dash, 200f);
                        }
                    }
                }
                else if (roll == 1)
                {
                    // Faster beam at half power; instead of direct damage it leaves an Aqua ring
                    // where it lands.
                    LaunchBeam(enemyPos, playerPos, 640f, BeamKind.Venom, Math.Max(1L, power / 2L));
                }
                else
                {
                    AddPulse(playerPos, 0.7f, 200f, new Color(90, 230, 210), PulseKind.Tide, enemy.Id, (long)((float)power * 1.5f));
                }

                break;
            case BiomeKind.Volcanic:
                if (roll == 0)
                {
                    // Centered on the caster, and UpdateRings moves it with the caster each frame
                    // until the caster dies or the 6 s run out.
                    AddRing(enemyPos, 6f, 200f, RingKind.Ember, Math.Max(1L, power / 2L), enemy.Id);
                }
                else if (roll == 1)
                {
                    particles?.SpawnExplosionParticles(enemyPos, 10, new Color(120, 60, 40), 0.9f);

                    Vector2 leap = playerPos - enemyPos;

                    if (leap != Vector2.Zero)
                    {
                        leap.Normalize();
                    }

                    // Lands 140 units from the player on the caster's side; 62500 is 250 squared.
                    enemy.Position = playerPos - leap * 140f;

                    particles?.SpawnFireNova(enemy.Position, 240f, 36);

                    particles?.SpawnShockwaveRing(enemy.Position, 240f, new Color(255, 120, 40), 0.4f, 8f);

                    session.Camera2?.StartShake(6f, 0.3f);

                    if (!player.IsInvulnerable() && Vector2.DistanceSquared(playerPos, enemy.Position) <= 62500f)
                    {
                        player.TakeDamage((long)((float)power * 1.2f), enemy);
                    }
                }
                else
                {
                    // Stasis carries no power; every 0.4 s it sets status 1 on enemies inside its
                    // 260 radius.
                    AddRing(enemyPos, 5f, 260f, RingKind.Stasis, 0L, enemy.Id);

                    particles?.SpawnUpwardParticles(enemyPos, 18, new Color(70, 65, 70), 1.2f);
                }

                break;
            case BiomeKind.Radiant:
                if (roll == 0)
                {
                    AddPulse(playerPos, 1f, 230f, new Color(255, 225, 130), PulseKind.Solar, enemy.Id, (long)((float)power * 2.5f));
                }
                else if (roll == 1)
                {
                    particles?.SpawnNovaPulse(enemyPos, 300f, new Color(255, 235, 160), 30, 380f, 24);

                    // 90000 is 300 squared; unlike the Toxic heal there is no ally != enemy check,
                    // so the caster refreshes itself too.
                    foreach (Enemy ally in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (ally != null && ally.IsAlive() && ally.Lane < 0 && !(Vector2.DistanceSquared(ally.Position, enemyPos) > 90000f))
                        {
                            ally.RefreshState();

                            particles?.SpawnGlowingUpwardParticles(ally.Position, 4, new Color(255, 240, 180), 0.7f);
                        }
                    }
                }
                else
                {
                    // The lock is set even when the charge below does not happen.
                    enemy.SpellLockTimer = 4f;

                    Vector2 charge = playerPos - enemyPos;

                    float distance = charge.Length();

                    if (distance > 1f)
                    {
                        charge /= distance;

                        // Stops 130 units short of the player and covers at most 260: distance 400
                        // moves 260, distance 300 moves 170 (ending 130 away).
                        Vector2 landing = enemyPos + charge * Math.Min(260f, Math.Max(0f, distance - 130f));

                        particles?.SpawnTracerLine(enemyPos, landing, new Color(255, 240, 190), 16);

                        enemy.Position = landing;

                        particles?.SpawnShockwaveRing(landing, 190f, new Color(255, 230, 150), 0.3f, 6f);

                        // 44100 is 210 squared, measured from the landing point.
                        if (!player.IsInvulnerable() && Vector2.DistanceSquared(playerPos, landing) <= 44100f)
                        {
                            player.TakeDamage(Math.Max(1L, (long)((float)power * 0.6f)), enemy);
                        }
                    }
                }

                break;
            case BiomeKind.Dune:
                if (roll == 0)
                {
                    particles?.SpawnImplosion(enemyPos, 180f, 16, new Color(220, 190, 120));

                    particles?.SpawnExplosionParticles(enemyPos, 10, new Color(200, 170, 110), 0.9f);

                    // The pulse center is offset at random by up to 130 units on each axis from
                    // the player; when it detonates, the caster is moved to that center if still
                    // alive.
                    AddPulse(playerPos + new Vector2(((float)session.random.NextDouble() - 0.5f) * 260f, ((float)session.random.NextDouble() - 0.5f) * 260f), 0.8f, 200f, new Color(230, 200, 130), PulseKind.Earth, enemy.Id, power);

                    enemy.ApplyChill(0f, 0.8f);
                }
                else if (roll == 1)
                {
                    // Status 2 lasts 4 s; this file only counts its timer down and clears it.
                    enemy.SpellStatus = 2;

                    enemy.SpellStatusTimer = 4f;

                    particles?.SpawnGlowingSpiralParticles(enemyPos, 14, new Color(255, 215, 110), 1f);

                    particles?.SpawnShockwaveRing(enemyPos, 150f, new Color(255, 225, 130), 0.25f, 5f);
                }
                else
                {
                    // The slowest beam; it deals damage and knockback when it passes within 150
                    // units of the player and does nothing on its own landing.
                    LaunchBeam(enemyPos, playerPos, 300f, BeamKind.Homing, Math.Max(1L, power / 2L));
                }

                break;
            case BiomeKind.Void:
                if (roll == 0)
                {
                    particles?.SpawnImplosion(playerPos, 260f, 26, new Color(160, 85, 255));

                    particles?.SpawnGlowingSpiralParticles(playerPos, 12, new Color(185, 110, 255), 1f);

                    Vector2 pull = enemyPos - playerPos;

                    if (pull != Vector2.Zero)
                    {
                        pull.Normalize();

                        player.ApplyKnockback(pull, 220f);
                    }
                }
                else if (roll == 1)
                {
                    // Centered on the caster rather than the player, so it only hurts a player
                    // standing close to the enemy.
                    AddPulse(enemyPos, 0.8f, 280f, new Color(170, 90, 255), PulseKind.Arcane, enemy.Id, (long)((float)power * 1.5f));
                }
                else
                {
                    // Curses the player every 0.5 s they remain inside the 230 radius during its 4
                    // s life.
                    AddRing(playerPos, 4f, 230f, RingKind.Dusk, 0L, enemy.Id);
                }

                break;
        }
    }

    /// <summary>
    /// Power is floored at 1 here, and TickTimer starts at zero, so the first flash appears after
    /// 0.12 s.
    /// </summary>
    private static void AddPulse(Vector2 center, float life, float radius, Color tint, PulseKind kind, int targetId, long power)
    {
        pulses.Add(new Pulse
        {
            Center = center,

            Life = life,

            Radius = radius,

            Tint = tint,

            Kind = kind,

            TargetId = targetId,

            Power = Math.Max(1L, power)
        });
    }

    /// <summary>
    /// Pulse is a struct, so each entry is copied out, changed, and must be written back to the
    /// list, or the countdown is lost.
    /// </summary>
    private static void UpdatePulses(float elapsed, GameSession session, Caster player)
    {
        ParticleSystem particles = session.GetParticleSystem();

        for (int i = pulses.Count - 1; i >= 0; i--)
        {
            Pulse pulse = pulses[i];

            pulse.Life -= elapsed;

            pulse.TickTimer += elapsed;

            // With no particle system the timer keeps growing; it only resets when a flash is
            // actually drawn.
            if (pulse.TickTimer >= 0.12f && particles != null)
            {
                pulse.TickTimer = 0f;

                particles.SpawnShockwaveRing(pulse.Center, pulse.Radius, pulse.Tint, 0.22f, 3f);
            }

            if (pulse.Life > 0f)
            {
                pulses[i] = pulse;

                continue;
            }

            // Each pulse is removed and then detonated exactly once, on the first frame its Life
            // is at or below zero.
            pulses.RemoveAt(i);

            DetonatePulse(pulse, session, player);
        }
    }

    private static void DetonatePulse(Pulse pulse, GameSession session, Caster player)
    {
        Caster.PlaySoundAt(session.EffectHost?.Effects10(), pulse.Center, 0.75f);

        ParticleSystem particles = session.GetParticleSystem();

        // The hit test uses the player's position at detonation, not at cast time, against a
        // circle of pulse.Radius.
        bool hitsPlayer = player != null && !player.IsDead2() && !player.IsInvulnerable() && Vector2.DistanceSquared(player.Position, pulse.Center) <= pulse.Radius * pulse.Radius;

        Enemy source = null;

        // Leaves source null if there is no level or the caster id is no longer in the dictionary.
        session.ActiveLevel?.GetEnemies().TryGetValue(pulse.TargetId, out source);

        // Read at detonation, so a biome change while the pulse is pending changes whether the
        // Blaze burn applies.
        bool isFireBiome = BiomeData.CurrentKind == BiomeKind.Inferno;

        switch (pulse.Kind)
        {
            case PulseKind.Blaze:
                particles?.SpawnFireNova(pulse.Center, pulse.Radius, 40);

                particles?.SpawnDivinePillar(pulse.Center, 24, Color.White, new Color(255, 140, 50), 460f, 50f);

                particles?.SpawnShockwaveRing(pulse.Center, pulse.Radius, new Color(255, 120, 40), 0.4f, 8f);

                session.Camera2?.StartShake(7f, 0.3f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);

                    if (isFireBiome)
                    {
                        // The burn uses the caster's current BaseDamage when the caster is alive, not the
                        // power stored in the pulse.
                        player.ApplyFireDamage(Math.Max(1L, source?.BaseDamage ?? (pulse.Power / 2)), 3f);
                    }
                }

                break;
            case PulseKind.Frost:
                // Eight bolts fall at random points in a square of side 1.4 × Radius; they are
                // visual only, and damage still uses the circular hit test.
                for (int n = 0; n < 8; n++)
                {
                    Vector2 strike = pulse.Center + new Vector2(((float)session.random.NextDouble() - 0.5f) * pulse.Radius * 1.4f, ((float)session.random.NextDouble() - 0.5f) * pulse.Radius * 1.4f);

                    particles?.SpawnTracerLine(strike + new Vector2(60f, -420f), strike, new Color(220, 240, 255), 10);

                    particles?.SpawnExplosionParticles(strike, 5, new Color(190, 230, 255), 0.8f);
                }

                particles?.SpawnShockwaveRing(pulse.Center, pulse.Radius, new Color(190, 230, 255), 0.35f, 6f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);

                    player.ApplySlow(0.4f, 2f);
                }

                break;
            case PulseKind.Solar:
                particles?.SpawnDivinePillar(pulse.Center, 32, Color.White, new Color(255, 225, 130), 560f, 56f);

                particles?.SpawnNovaPulse(pulse.Center, pulse.Radius, new Color(255, 240, 180), 40, 440f, 28, 1.1f);

                session.Camera2?.StartShake(6f, 0.3f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);
                }
                break;

            case PulseKind.Nature:
                particles?.SpawnGlowingUpwardParticles(pulse.Center, 22, new Color(110, 220, 80), 1.2f);

                particles?.SpawnGlowingSpiralParticles(pulse.Center, 14, new Color(90, 200, 70), 1f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);

                    player.ApplySlow(0.92f, 0.9f);

                    FloatingTextManager.Show(StringTable.aEF(), StringTable.Vo(), player.Position, new Color(130, 230, 100));
                }

                break;
            case PulseKind.Earth:
                // The caster is moved to the pulse center whether or not the player is hit.
                if (source != null && source.IsAlive())
                {
                    source.Position = pulse.Center;
                }

                particles?.SpawnShockwaveRing(pulse.Center, pulse.Radius, new Color(230, 200, 130), 0.4f, 8f);

                particles?.SpawnExplosionParticles(pulse.Center, 20, new Color(210, 180, 115), 1.2f);

                session.Camera2?.StartShake(5f, 0.25f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);
                }
                break;
            case PulseKind.Arcane:
                particles?.SpawnNovaPulse(pulse.Center, pulse.Radius, new Color(185, 110, 255), 44, 460f, 30, 1.1f);

                particles?.SpawnShockwaveRing(pulse.Center, pulse.Radius, new Color(160, 85, 255), 0.4f, 8f);

                particles?.SpawnImplosion(pulse.Center, pulse.Radius * 0.6f, 16, new Color(120, 50, 200));

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);

                    player.ApplySlow(0.3f, 1.2f);
                }

                break;
            case PulseKind.Mist:
                // The tracer runs from the caster's current position, which may have moved since
                // the cast.
                if (source != null && source.IsAlive())
                {
                    particles?.SpawnTracerLine(source.Position, pulse.Center, new Color(170, 215, 255), 22);
                }

                particles?.SpawnGlowingExplosionParticles(pulse.Center, 14, new Color(160, 210, 255), 1f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);
                }

                break;
            case PulseKind.Tide:
                particles?.SpawnDivinePillar(pulse.Center, 22, Color.White, new Color(90, 230, 210), 480f, 42f);

                particles?.SpawnGlowingExplosionParticles(pulse.Center, 16, new Color(110, 235, 215), 1.2f);

                if (hitsPlayer)
                {
                    player.TakeDamage(pulse.Power, source);
                }

                break;
        }
    }

    /// <summary>
    /// Unlike AddPulse, power is not floored here; Stasis and Dusk pass 0 on purpose because they
    /// do not deal damage.
    /// </summary>
    private static void AddRing(Vector2 center, float life, float radius, RingKind kind, long power, int targetId)
    {
        rings.Add(new Ring
        {
            Center = center,

            Life = life,

            Radius = radius,

            Kind = kind,

            Power = power,

            TargetId = targetId
        });
    }

    /// <summary>
    /// Ring is a struct, so every surviving entry is written back at the end of the loop body.
    /// </summary>
    private static void UpdateRings(float elapsed, GameSession session, Caster player)
    {
        ParticleSystem particles = session.GetParticleSystem();

        for (int i = rings.Count - 1; i >= 0; i--)
        {
            Ring ring = rings[i];

            ring.Life -= elapsed;

            // Expiry is checked first, so an expired ring neither follows its owner nor applies a
            // last hit.
            if (ring.Life <= 0f)
            {
                rings.RemoveAt(i);

                continue;
            }

            // Ember rings track their owner; a null or dead owner removes the ring, but if the id
            // is missing from the dictionary the ring stays where it was last placed.
            if (ring.Kind == RingKind.Ember && session.ActiveLevel != null && session.ActiveLevel.GetEnemies().TryGetValue(ring.TargetId, out var owner))
            {
                if (owner == null || !owner.IsAlive())
                {
                    rings.RemoveAt(i);

                    continue;
                }

                ring.Center = owner.Position;
            }

            ring.TickTimer += elapsed;

            // Ambient particles every 0.22 s, picked per kind.
            if (ring.TickTimer >= 0.22f && particles != null)
            {
                ring.TickTimer = 0f;

                switch (ring.Kind)
                {
                    case RingKind.Verdant:
                        particles.SpawnUpwardParticles(RandomPointInRing(ring, session), 2, new Color(120, 230, 90), 0.7f);

                        break;
                    case RingKind.Aqua:
                        particles.SpawnUpwardParticles(RandomPointInRing(ring, session), 2, new Color(90, 220, 170), 0.7f);

                        break;
                    case RingKind.Ember:
                        particles.SpawnGlowingUpwardParticles(RandomPointInRing(ring, session), 2, new Color(255, 130, 50), 0.7f);

                        break;
                    case RingKind.Stasis:
                        particles.SpawnUpwardParticles(RandomPointInRing(ring, session), 3, new Color(80, 75, 82), 1f);

                        break;
                    case RingKind.Dusk:
                        particles.SpawnGlowingSpiralParticles(RandomPointInRing(ring, session), 2, new Color(140, 70, 220), 0.7f);

                        particles.SpawnShockwaveRing(ring.Center, ring.Radius, new Color(110, 50, 180), 0.18f, 3f);

                        break;
                }
            }

            // Stasis sweeps enemies every 0.4 s and never touches the player.
            if (ring.Kind == RingKind.Stasis)
            {
                ring.ProcTimer += elapsed;

                if (ring.ProcTimer >= 0.4f && session.ActiveLevel != null)
                {
                    ring.ProcTimer = 0f;

                    foreach (Enemy target in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (target != null && target.IsAlive() && target.Lane < 0 && target.SpellStatus != 3 && !(Vector2.DistanceSquared(target.Position, ring.Center) > ring.Radius * ring.Radius))
                        {
                            target.SpellStatus = 1;

                            // Math.Max keeps a longer existing status timer rather than shortening
                            // it to 0.5 s.
                            target.SpellStatusTimer = Math.Max(target.SpellStatusTimer, 0.5f);
                        }
                    }
                }
            }
            else if (player != null && !player.IsDead2() && !player.IsInvulnerable() && Vector2.DistanceSquared(player.Position, ring.Center) <= ring.Radius * ring.Radius)
            {
                ring.ProcTimer += elapsed;

                if (ring.ProcTimer >= 0.5f)
                {
                    ring.ProcTimer = 0f;

                    switch (ring.Kind)
                    {
                        case RingKind.Verdant:
                        case RingKind.Aqua:
                            // Half power floored at 1: power 5 gives 2 damage per 0.5 s.
                            player.TakeDamage(Math.Max(1L, ring.Power / 2), null);

                            break;
                        case RingKind.Ember:
                            player.ApplyFireDamage(Math.Max(1L, ring.Power), 1.1f);

                            break;
                        case RingKind.Dusk:
                            player.ApplyCurse(1.2f);

                            break;
                    }
                }
            }

            rings[i] = ring;
        }
    }

    private static Vector2 RandomPointInRing(Ring ring, GameSession session)
    {
        // Picks a point in a square of ±0.8 × Radius per axis, so corner points can fall slightly
        // outside the circle (up to about 1.13 × Radius).
        return ring.Center + new Vector2(((float)session.random.NextDouble() - 0.5f) * ring.Radius * 1.6f, ((float)session.random.NextDouble() - 0.5f) * ring.Radius * 1.6f);
    }

    private static void LaunchBeam(Vector2 from, Vector2 to, float speed, BeamKind kind, long power)
    {
        // The target is fixed at launch time; the beam never changes course afterward.
        Vector2 direction = to - from;

        float distance = direction.Length();

        // Targets less than one unit away launch no beam, which avoids normalizing a near-zero
        // vector.
        if (distance < 1f)
        {
            return;
        }

        direction /= distance;

        beams.Add(new Beam
        {
            Position = from,

            Velocity = direction * speed,

            Remaining = distance / speed,

            Kind = kind,

            Power = power
        });
    }

    private static void UpdateBeams(float elapsed, GameSession session, Caster player)
    {
        ParticleSystem particles = session.GetParticleSystem();

        // Read once per frame and used by Blaze beams that land this frame.
        bool isFireBiome = BiomeData.CurrentKind == BiomeKind.Inferno;

        for (int i = beams.Count - 1; i >= 0; i--)
        {
            Beam beam = beams[i];

            beam.Position += beam.Velocity * elapsed;

            beam.Remaining -= elapsed;

            beam.TrailTimer += elapsed;

            if (beam.TrailTimer >= 0.05f && particles != null)
            {
                beam.TrailTimer = 0f;

                Color trail = beam.Kind switch
                {
                    BeamKind.Blaze => new Color(255, 140, 50),

                    BeamKind.Venom => new Color(100, 225, 160),

                    _ => new Color(220, 190, 125)
                };

                // The trail particle drifts backward at 8% of the beam's velocity.
                particles.SpawnCustomParticle(beam.Position, -beam.Velocity * 0.08f, 0.4f, trail, 10f, 1f, 0f);

                particles.MakeRecentParticlesGlow(1);

                if (beam.Kind == BeamKind.Homing)
                {
                    particles.SpawnGlowingSpiralParticles(beam.Position, 2, new Color(230, 205, 140), 0.6f);
                }
            }

            // 22500 is 150 squared; a Homing beam is consumed on contact and skips its landing
            // effect.
            if (beam.Kind == BeamKind.Homing && player != null && !player.IsDead2() && !player.IsInvulnerable() && Vector2.DistanceSquared(player.Position, beam.Position) <= 22500f)
            {
                player.TakeDamage(beam.Power);

                Vector2 push = beam.Velocity;

                // The velocity cannot be zero because LaunchBeam rejects targets closer than one
                // unit.
                push.Normalize();

                player.ApplyKnockback(push, 230f);

                particles?.SpawnExplosionParticles(beam.Position, 14, new Color(225, 195, 130), 1f);

                beams.RemoveAt(i);

                continue;
            }

            // A beam still in flight is written back, since Beam is a struct.
            if (beam.Remaining > 0f)
            {
                beams[i] = beam;

                continue;
            }

            beams.RemoveAt(i);

            switch (beam.Kind)
            {
                case BeamKind.Blaze:
                    // 40000 is 200 squared; in the Inferno biome a hit also adds a 3 s burn of the
                    // beam's power.
                    App.Rendering.BossController.QueueNovaA(beam.Position, 1, 4f);

                    particles?.SpawnFireNova(beam.Position, 190f, 24);

                    particles?.SpawnShockwaveRing(beam.Position, 190f, new Color(255, 130, 40), 0.35f, 7f);

                    if (player != null && !player.IsDead2() && !player.IsInvulnerable() && Vector2.DistanceSquared(player.Position, beam.Position) <= 40000f)
                    {
                        player.TakeDamage(beam.Power);

                        if (isFireBiome)
                        {
                            player.ApplyFireDamage(beam.Power, 3f);
                        }
                    }

                    break;
                case BeamKind.Venom:
                    particles?.SpawnGlowingExplosionParticles(beam.Position, 14, new Color(100, 225, 160), 1f);

                    // Venom deals no direct damage; it leaves a 4 s Aqua ring of radius 190 with
                    // TargetId 0, and each tick inside that ring deals half the beam's power.
                    AddRing(beam.Position, 4f, 190f, RingKind.Aqua, beam.Power, 0);

                    break;
                case BeamKind.Homing:
                    particles?.SpawnExplosionParticles(beam.Position, 10, new Color(220, 190, 125), 0.8f);

                    break;
            }
        }
    }
}
