/*
 * Runs the hero's per-frame timed abilities and resolves its queued basic attack. UpdateAbilities
 * first fires any delayed actions that are due. Unless the hero is dead, it then calls
 * UpdateEffects, UpdateSpecialTimers and UpdateSpellTimers and ticks its own set of timed effects,
 * each counting down by the elapsed seconds with a small tick timer that spaces out damage or
 * particles. CastSpells takes the queued-cast flag, computes one damage value through
 * ComputeDamage and delivers it by projectiles, slam, cone, nearest enemy or a fallback target, in
 * that order of preference. ChainFromTarget and TryChainLightning follow a nearest-enemy hit, and
 * DrawOrbs renders the orbs in healingQueue that UpdateSpellTimers moves and fires. EchoActive is
 * set true only around damage and callback calls and reset right after each.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;

namespace Core
{
    public partial class Caster
    {
        // Ticks the channelled implosion, tether, orbiting strikes and focus charge.
        private void UpdateSpellTimers(float elapsed)
        {
            // The session is fetched once per call. The particle system may be null, which is why
            // every spawn below goes through ?. or sits behind a null check.
            GameSession session = GameSession.GetInstance();
            ParticleSystem particles = session.GetParticleSystem();

            // ActiveTimer counts down the channelled phase. The release block at the end of this
            // branch runs on the one frame where the timer crosses zero.
            if (ActiveTimer > 0f)
            {
                ActiveTimer -= elapsed;

                // While channelling, the elapsed-tick value is held at a floor of 1. At release,
                // the gap between spawn ticks and this value sizes the damage.
                if (GetElapsedTicks() < 1L)
                    SetElapsedTicks(1L);

                // The pull pulse has its own countdown that resets to 1 second, so enemies are
                // dragged once per second rather than every frame.
                novaTickTimer2 -= elapsed;

                Color color = new Color(255, 150, 70);

                if (novaTickTimer2 <= 0f)
                {
                    novaTickTimer2 = 1f;

                    int tethered = 0;

                    // Each pulse affects only live, targetable enemies within flareRadius of the
                    // hero. Others are skipped before any speed or velocity change.
                    foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                    {
                        if (!enemy.IsAlive() || !IsTargetable(enemy))
                            continue;

                        Vector2 enemyPos = GetPosition(enemy);

                        float dist = Vector2.Distance(Position, enemyPos);

                        if (dist > flareRadius)
                            continue;

                        session.SetActorSpeed(enemy, 1.2f);

                        // The velocity points at the hero and its length equals the distance past
                        // the 140-unit ring: at 200 units it is 200 × (1 − 0.7) = 60. The division
                        // is safe because dist is above 140 here.
                        if (dist > 140f)
                            session.SetActorVelocity(enemy, (Position - enemyPos) * (1f - 140f / dist));

                        // The post-increment caps tether particles at the first 16 enemies pulled,
                        // while every enemy in range is still pulled.
                        if (tethered++ < 16)
                            particles?.SpawnTetherParticles(enemyPos, Position, color, 0.4f, 1.1f);
                    }

                    particles?.SpawnImplosion(Position, flareRadius, 30, color);
                    particles?.SpawnShockwaveRing(Position, flareRadius, color, 0.45f, 8f);

                    session.Camera2?.StartShake(3f, 0.2f);
                }

                // Glow particles are throttled to one burst every 0.12 seconds and are skipped
                // entirely without a particle system.
                glowTickTimer -= elapsed;

                if (glowTickTimer <= 0f && particles != null)
                {
                    glowTickTimer = 0.12f;

                    particles.SpawnGlowingUpwardParticles(Position, 4, color, 1.2f);
                    particles.SpawnGlowingParticles(Position, 2, Color.White, 0.6f);
                }

                if (ActiveTimer <= 0f)
                {
                    ActiveTimer = 0f;

                    // The shortfall between spawn ticks and elapsed ticks is clamped so it never
                    // goes negative.
                    long missing = Math.Max(0L, GetSpawnTicks() - GetElapsedTicks());

                    // Damage is the larger of 10% of spawn ticks (at least 1) and the shortfall
                    // times novaRatio. With spawn 1000, elapsed 400 and novaRatio 0.5, it is
                    // max(100, 600 × 0.5) = 300.
                    long damage = Math.Max(Math.Max(1L, (long)(GetSpawnTicks() * 0.1)), (long)((double)missing * (double)novaRatio));

                    // Elapsed ticks are set to spawn ticks only after the damage is computed.
                    // Doing this first would make the shortfall zero and leave only the 10% floor.
                    SetElapsedTicks(GetSpawnTicks());

                    EchoActive = true;
                    // The area hit uses flareRadius, the same radius as the pull pulses, so
                    // enemies dragged in during the channel are the ones caught by the release.
                    DamageInArea(Position, flareRadius, damage, 0f, session.Grid, int.MaxValue);
                    EchoActive = false;

                    SpawnBurstEffect(Position, color, 2.4f);

                    particles?.SpawnNovaPulse(Position, flareRadius, color, 80, 520f, 40, 1.3f);
                    particles?.SpawnFireNova(Position, flareRadius, 70);
                    particles?.SpawnDivinePillar(Position, 40, Color.White, color, 620f, 70f);

                    TriggerNovaBurst(Position, flareRadius, color);

                    session.Camera2?.StartShake(9f, 0.45f);

                    FloatingTextManager.Show($"{StringTable.vp()}{GetLevel()}", StringTable.vQ(), Position + new Vector2(0f, -210f), color, false, false, null, false, false, 1.8f, false, 0f);
                }
            }

            // While tetherTimer runs, CastSpells also gives projectiles 99 hits and adds the
            // four-way spread, so this block only adds the visual.
            if (tetherTimer > 0f)
            {
                tetherTimer -= elapsed;

                tetherTickTimer -= elapsed;

                if (tetherTickTimer <= 0f && particles != null)
                {
                    tetherTickTimer = 0.1f;

                    // Every 0.1 seconds one particle rises from a random point on a 90-unit circle
                    // around the hero.
                    float angle = (float)(session.random.NextDouble() * MathHelper.TwoPi);

                    Vector2 offset = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 90f;

                    particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -140f), 0.35f, GetHeroColor(), 5f, 1f, 0f);
                    particles.SpawnGlowingParticles(Position, 2, Color.Lerp(GetHeroColor(), Color.White, 0.5f), 0.5f);
                }
            }

            // Orbs are moved, aimed and fired only while orbTimer is positive. When it expires
            // they are all removed at once.
            if (orbTimer > 0f)
            {
                orbTimer -= elapsed;

                // The current animation frame index is copied into each orb's Segments, which
                // DrawOrbs uses as the frame to draw.
                int frame = Appearance.GetFrameInfo().Item3;

                for (int i = 0; i < healingQueue.Count; i++)
                {
                    // The orb is edited as a local and written back at the end of the loop, so the
                    // changes persist whether ArcPoint is a value or a reference type.
                    ArcPoint orb = healingQueue[i];

                    orb.Segments = frame;

                    // A near-zero last move direction (squared length at most 0.001) falls back to
                    // +X, which avoids normalising a zero vector.
                    Vector2 forward = GetLastMoveDirection().LengthSquared() > 0.001f ? Vector2.Normalize(GetLastMoveDirection()) : new Vector2(1f, 0f);

                    // The perpendicular is scaled by orb.Length, so its sign and size pick the
                    // side and spread. Length 1 sits left of the facing and −1 sits right.
                    Vector2 side = new Vector2(-forward.Y, forward.X) * orb.Length;

                    // The anchor is 150 units to the side per unit of Length and 40 units behind
                    // the facing direction.
                    Vector2 anchor = Position + side * 150f - forward * 40f;

                    // The orb eases toward its anchor by elapsed × 6 per frame, about 0.1 at 60
                    // fps. Clamping to 1 stops a long frame from overshooting.
                    orb.Position = Vector2.Lerp(orb.Position, anchor, Math.Min(1f, elapsed * 6f));

                    // Angle works as this orb's strike countdown. Resetting it to 0.5 lets each
                    // orb strike at most twice per second.
                    orb.Angle -= elapsed;

                    if (orb.Angle <= 0f)
                    {
                        orb.Angle = 0.5f;

                        Enemy target = null;

                        // The search starts at orbSearchRange, so only an enemy strictly closer
                        // than that range can be chosen.
                        float best = orbSearchRange;

                        foreach (Enemy enemy in session.ActiveLevel.GetEnemies().Values)
                        {
                            if (!enemy.IsAlive() || !IsTargetable(enemy))
                                continue;

                            float dist = Vector2.Distance(orb.Position, GetPosition(enemy));

                            if (dist < best)
                            {
                                best = dist;
                                target = enemy;
                            }
                        }

                        if (target != null)
                        {
                            Vector2 targetPos = GetPosition(target);

                            Vector2 dir = targetPos - orb.Position;

                            // Within 1 unit of the target the direction falls back to +X instead
                            // of normalising a near-zero vector.
                            if (dir.LengthSquared() > 1f)
                                dir.Normalize();
                            else
                                dir = new Vector2(1f, 0f);

                            particles?.SpawnImplosion(orb.Position, 120f, 8, ChillColor);

                            // The orb jumps to 90 units short of the target along the approach
                            // line, then eases back toward its anchor on later frames.
                            orb.Position = targetPos - dir * 90f;

                            // Orb damage is the critical damage times orbDamageScale, never below
                            // 1.
                            long damage = Math.Max(1L, (long)((double)GetCriticalDamage() * (double)orbDamageScale));

                            // HashSet.Add is true only the first time an Id value is seen, so
                            // the bonus goes to the first strike per key. Clearing the set past
                            // 600 entries lets those keys earn the bonus again.
                            if (IsStatUnlocked(Direction.FirstHitBonus) && hitIds.Add(target.Id))
                            {
                                // The set is cleared after the Add has already succeeded, so the
                                // current strike still receives the bonus.
                                if (hitIds.Count > 600)
                                    hitIds.Clear();

                                // The bonus scales the hit by 1 plus the stat multiplier. A
                                // multiplier of 0.5 turns 200 into 300.
                                damage = (long)(damage * (1d + GetStatMultiplier(Direction.FirstHitBonus)));

                                particles?.SpawnGlowingExplosionParticles(targetPos, 8, AuraTint, 0.8f);
                            }

                            EchoActive = true;
                            ApplyHitDamage(target, damage);
                            EchoActive = false;

                            SpawnRipple(targetPos, false);

                            particles?.SpawnGlowingSpiralParticles(orb.Position, 4, AuraTint, 0.7f);
                        }
                    }

                    healingQueue[i] = orb;
                }

                // On expiry each remaining orb leaves an implosion, and clearing the list makes
                // DrawOrbs draw nothing from then on.
                if (orbTimer <= 0f)
                {
                    foreach (ArcPoint orb in healingQueue)
                        particles?.SpawnImplosion(orb.Position, 200f, 16, AuraTint);

                    healingQueue.Clear();
                }
            }

            // During the focus charge, CloakTimer is raised to at least BetaFactor and a shockwave
            // is queued on every frame, not on a tick.
            if (focusCharge > 0f)
            {
                focusCharge -= elapsed;

                CloakTimer = Math.Max(CloakTimer, BetaFactor);

                QueueShockwave(0.6f, BetaFactor);

                implosionTickTimer -= elapsed;

                if (implosionTickTimer <= 0f && particles != null)
                {
                    implosionTickTimer = 0.12f;

                    Random random = session.random;

                    particles.SpawnGlowingUpwardParticles(Position, 3, EmberColor, 1.2f);
                    // The red particles land at a random offset of up to ±60 units on each axis
                    // from the hero.
                    particles.SpawnParticles(Position + new Vector2((float)(random.NextDouble() * 120d - 60d), (float)(random.NextDouble() * 120d - 60d)), 2, new Color(200, 30, 50), 0.6f);
                }

                if (focusCharge <= 0f)
                {
                    focusCharge = 0f;

                    // The absorbed amount is spawn ticks × implosionScale × focusStacks. With
                    // 1000, 0.05 and 3 stacks it is 150, and zero stacks gives 0, which skips
                    // AbsorbDamage.
                    long absorbed = (long)((double)GetSpawnTicks() * (double)implosionScale * focusStacks);

                    if (absorbed > 0L)
                        AbsorbDamage(absorbed);

                    SpawnBurstEffect(Position, EmberColor, 2f);

                    particles?.SpawnNovaPulse(Position, 420f, EmberColor, 70, 500f, 36, 1.2f);
                    particles?.SpawnShockwaveRing(Position, 480f, EmberColor, 0.6f, 14f);

                    session.Camera2?.StartShake(7f, 0.4f);

                    string title = $"{StringTable.vq()}{GetLevel()}";

                    // With no stacks a fixed subtitle is shown. Otherwise the stack count is
                    // placed between two table strings.
                    string subtitle = focusStacks <= 0 ? StringTable.vR() : $"{StringTable.vr()}{focusStacks}{StringTable.vS()}";

                    FloatingTextManager.Show(title, subtitle, Position + new Vector2(0f, -210f), EmberColor, false, false, null, false, false, 1.7f, false, 0f);

                    // Stacks are reset only after both the absorb amount and the subtitle have
                    // read them.
                    focusStacks = 0;
                }
            }
        }

        // Draws the orbiting strike sprites.
        private void DrawOrbs(SpriteBatch spriteBatch)
        {
            // No drawing happens when there are no orbs or while the external projector is
            // enabled.
            if (healingQueue.Count == 0 || IsoGrid.ExternalProjectorEnabled)
                return;

            var frameInfo = Appearance.GetFrameInfo();

            Texture2D texture = frameInfo.Item1;

            FrameTextureCache frames = frameInfo.Item2;

            // The comparison goes through object, so it checks the texture reference directly.
            // Both the texture and the frame cache are required.
            if ((object)texture == null || frames == null)
                return;

            // Sprite scale grows in direct proportion to the computed attack speed.
            float scale = 497f * ComputeAttackSpeed();

            // The pulse oscillates between 0 and 1 with pulsePhase, and at its peak it pushes the
            // tint 20% toward white.
            float pulse = 0.5f + 0.5f * MathF.Sin(pulsePhase * 6f);

            foreach (ArcPoint orb in healingQueue)
            {
                // In isometric mode the orb's world position is projected to the screen. Otherwise
                // it is drawn at the world coordinates.
                Vector2 drawPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(orb.Position.X, orb.Position.Y) : orb.Position;

                // A copy 3 pixels lower, 2% larger and tinted ChillColor at 75% is drawn first, so
                // the main sprite drawn next sits on top of it.
                AnimatedSprite.DrawFrame(spriteBatch, texture, frames, orb.Segments, drawPos + new Vector2(0f, 3f), scale * 1.02f, ChillColor * 0.75f, 1f);
                AnimatedSprite.DrawFrame(spriteBatch, texture, frames, orb.Segments, drawPos, scale, Color.Lerp(AuraTint, Color.White, 0.2f * pulse) * 0.85f, 1f);
            }
        }

        // Releases the stored burn damage as a fire nova around the hero.
        private void ReleaseNova()
        {
            // BurnTimer is zeroed so the burn branch in UpdateAbilities, which calls this when the
            // timer crosses zero, cannot trigger again.
            BurnTimer = 0f;

            // Damage is the stored burn plus a floor of 10% of spawn ticks × damageMultiplier (at
            // least 1). Stored 500, spawn 1000 and multiplier 2 give 500 + 200 = 700.
            long damage = storedDamage + Math.Max(1L, (long)(GetSpawnTicks() * 0.1 * damageMultiplier));

            // The store is emptied only after its value has been added into this nova's damage.
            storedDamage = 0L;

            // The radius is 650 when a layout is active and 320 otherwise.
            float radius = GameSession.GetInstance().HasActiveLayout() ? 650f : 320f;

            Color color = new Color(255, 140, 60);

            EchoActive = true;
            DamageInArea(Position, radius, damage, 0f, GameSession.GetInstance().Grid, int.MaxValue);
            EchoActive = false;

            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

            SpawnBurstEffect(Position, color, 2f);

            particles?.SpawnNovaPulse(Position, radius, color, 70, 480f, 36, 1.2f);
            particles?.SpawnFireNova(Position, radius, 60);

            TriggerNovaBurst(Position, radius, color);

            GameSession.GetInstance().Camera2?.StartShake(7f, 0.35f);

            FloatingTextManager.Show($"{StringTable.vs()}{GetLevel()}", StringTable.vT(), Position + new Vector2(0f, -190f), color, false, false, null, false, false, 1.6f, false, 0f);
        }

        // Runs delayed actions, then the per-frame ability timers.
        private void UpdateAbilities(float elapsed)
        {
            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

            // Walking backwards lets RemoveAt drop an entry without skipping the next one. Actions
            // added by a callback go to the end, past i, so they wait for a later frame.
            for (int i = delayedActions.Count - 1; i >= 0; i--)
            {
                delayedActions[i].Delay -= elapsed;

                if (delayedActions[i].Delay <= 0f)
                {
                    // The callback is read before removal, and a null callback is skipped by
                    // ?.Invoke. Due actions fire even when the hero is dead, because the death
                    // check comes after.
                    Action action = delayedActions[i].Callback;

                    delayedActions.RemoveAt(i);

                    EchoActive = true;
                    action?.Invoke();
                    EchoActive = false;
                }
            }

            // A dead hero stops here, so none of the timers below count down until this check
            // passes.
            if (IsDead2())
                return;

            // Effect timers, special timers and spell timers are each advanced before the timed
            // effects that follow in this method.
            UpdateEffects(elapsed);

            UpdateSpecialTimers(elapsed);

            UpdateSpellTimers(elapsed);

            // Every 0.09 seconds there is a 25% chance of an arc from 120 units above the hero to
            // a point 30 units above, randomly within ±140 horizontally.
            if (FrostTimer2 > 0f)
            {
                FrostTimer2 -= elapsed;

                lightningTickTimer -= elapsed;

                if (lightningTickTimer <= 0f && particles != null)
                {
                    lightningTickTimer = 0.09f;

                    if (GameSession.GetInstance().random.NextDouble() < 0.25)
                    {
                        particles.SpawnLightningArc(Position + new Vector2(0f, -120f), Position + new Vector2(((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * 280f, -30f), ArcColor, 1f);
                    }
                }
            }

            if (StunTimer > 0f)
            {
                StunTimer -= elapsed;

                bulwarkTimer -= elapsed;

                if (bulwarkTimer <= 0f && particles != null)
                {
                    bulwarkTimer = 0.1f;

                    // Each tick scatters eight sparks at random angles on a 150-unit circle around
                    // the hero.
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);

                        Vector2 pos = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 150f;

                        particles.SpawnCustomParticle(pos, new Vector2(0f, -40f), 0.5f, new Color(255, 235, 150), 5f, 1f, 0f);
                    }
                }
            }

            if (BurnTimer > 0f)
            {
                BurnTimer -= elapsed;

                flameTickTimer -= elapsed;

                if (flameTickTimer <= 0f && particles != null)
                {
                    flameTickTimer = 0.15f;

                    Color color = new Color(255, 140, 60);

                    // Fill is storedDamage / (spawn ticks × BetaFactor), clamped to 0..1, with the
                    // divisor floored at 1. Stored 300, spawn 1000 and BetaFactor 0.6 give 0.5.
                    float fill = MathHelper.Clamp(GetSpawnTicks() > 0L ? storedDamage / Math.Max(1f, GetSpawnTicks() * BetaFactor) : 0f, 0f, 1f);

                    // The particle count runs from 3 to 8 with the fill. A fill of 0.5 gives 3 + 2
                    // = 5 particles, lightened 25% toward white.
                    for (int i = 0; i < 3 + (int)(fill * 5f); i++)
                    {
                        float angle = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);

                        Vector2 pos = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 140f;

                        particles.SpawnCustomParticle(pos, new Vector2(0f, -60f), 0.4f, Color.Lerp(color, Color.White, fill * 0.5f), 6f, 1f, 0f);
                    }
                }

                // The nova is released on the frame the burn ends, which empties the stored
                // damage.
                if (BurnTimer <= 0f)
                    ReleaseNova();
            }

            if (FrostTimer3 > 0f)
            {
                FrostTimer3 -= elapsed;

                pulseTickTimer -= elapsed;

                pulseFlameTimer -= elapsed;

                // The pulse radius is 420 with an active layout and 280 otherwise.
                float radius = GameSession.GetInstance().HasActiveLayout() ? 420f : 280f;

                if (pulseTickTimer <= 0f)
                {
                    pulseTickTimer = 0.5f;

                    Color color = new Color(210, 175, 110);

                    // Each pulse deals the larger of the critical damage and spawn ticks ×
                    // flameRatio.
                    long damage = Math.Max(GetCriticalDamage(), (long)((double)GetSpawnTicks() * (double)flameRatio));

                    foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (!enemy.IsAlive() || !IsTargetable(enemy))
                            continue;

                        Vector2 enemyPos = GetPosition(enemy);

                        float dist = Vector2.Distance(Position, enemyPos);

                        if (dist > radius)
                            continue;

                        ApplyHitDamage(enemy, damage);

                        // Survivors more than 1 unit away are pushed straight outward at 220. The
                        // distance check keeps the division away from zero.
                        if (enemy.IsAlive() && dist > 1f)
                            GameSession.GetInstance().SetActorVelocity(enemy, (enemyPos - Position) / dist * 220f);
                    }

                    particles?.SpawnShockwaveRing(Position, radius, color, 0.45f, 9f);
                    particles?.SpawnUpwardParticles(Position, 8, color, 1.4f, 1f);

                    GameSession.GetInstance().Camera2?.StartShake(3f, 0.15f);
                }

                if (pulseFlameTimer <= 0f && particles != null)
                {
                    pulseFlameTimer = 0.2f;

                    particles.SpawnFlameJet(Position, 4);
                }
            }

            if (ArcTimer > 0f)
            {
                // The aura's reach is 650 with an active layout and 300 otherwise, measured from
                // ArcCenter rather than from the hero.
                float range = GameSession.GetInstance().HasActiveLayout() ? 650f : 300f;

                ArcTimer -= elapsed;

                auraTickTimer -= elapsed;

                // While the hero stands inside the aura, a shockwave is queued every frame with
                // BetaFactor and 0.6 in this order.
                if (Vector2.Distance(Position, ArcCenter) <= range)
                    QueueShockwave(BetaFactor, 0.6f);

                if (auraTickTimer <= 0f)
                {
                    auraTickTimer = 0.5f;

                    // Every 0.5 seconds, each enemy inside the aura takes a quarter of the
                    // critical damage, at least 1, and survivors get knockback.
                    long damage = Math.Max(1L, (long)(GetCriticalDamage() * 0.25f));

                    foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (!enemy.IsAlive() || !IsTargetable(enemy) || Vector2.Distance(ArcCenter, GetPosition(enemy)) > range)
                            continue;

                        ApplyHitDamage(enemy, damage);

                        if (enemy.IsAlive())
                            GameSession.GetInstance().ApplyKnockback(enemy, 0.6f, 0.7f);
                    }

                    particles?.SpawnUpwardParticles(ArcCenter, 8, ArcaneColor, 1.6f, 1f);
                }
            }

            if (PoisonTimer > 0f)
            {
                PoisonTimer -= elapsed;

                spikeTickTimer -= elapsed;

                if (spikeTickTimer <= 0f && particles != null)
                {
                    spikeTickTimer = 0.15f;

                    for (int i = 0; i < 5; i++)
                    {
                        float angle = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);

                        // Poison particles land at random points up to 260 units from
                        // PoisonCenter, not from the hero.
                        float dist = (float)GameSession.GetInstance().random.NextDouble() * 260f;

                        Vector2 pos = PoisonCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * dist;

                        particles.SpawnUpwardParticles(pos, 3, new Color(90, 200, 80), 0.7f, 1f);
                    }
                }
            }

            // Repairs nearby buildings once per second.
            if (IsStatUnlocked(Direction.Repair))
            {
                arcaneTickTimer -= elapsed;

                if (arcaneTickTimer <= 0f)
                {
                    arcaneTickTimer = 1f;

                    // Without a grid the tile size falls back to 300. Building positions are
                    // treated as corners, so the centre is offset by half a tile.
                    int cellSize = GameSession.GetInstance().Grid?.GetTileSize() ?? 300;

                    foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
                    {
                        // Null buildings, buildings without health and buildings with a negative
                        // group are skipped.
                        if (building == null || !building.HasHealth() || building.Group < 0)
                            continue;

                        Vector2 center = building.Position + new Vector2(cellSize / 2f, cellSize / 2f);

                        if (Vector2.Distance(Position, center) > 400f)
                            continue;

                        // The repair amount is survivability / 100 × the stat multiplier, at least
                        // 5. Survivability 2000 with multiplier 1.5 gives 30, and the call's
                        // return value is what gets credited.
                        long restored = building.ApplyIncomingDamage(Math.Max(5L, (long)(building.ComputeSurvivability() / 100d * GetStatMultiplier(Direction.Repair))));

                        if (restored > 0L)
                        {
                            particles?.SpawnUpwardParticles(center, 4, new Color(160, 230, 255), 0.8f, 1f);

                            // Only a positive returned amount produces particles and pending gold,
                            // which is booked at the building's tile.
                            GameSession.GetInstance().ActiveDialog?.AddPendingGold(building.TilePoint(), restored);
                        }
                    }
                }
            }
        }

        // Resolves a queued basic attack: projectiles, area hits, or the nearest valid target.
        private void CastSpells()
        {
            if (!isCastQueued)
                return;

            // The flag is cleared first, so each queued cast resolves once unless the echo roll
            // below queues it again.
            isCastQueued = false;

            int echoCount = CountTrait(ItemTrait.TwinStrike);

            // The echo chance is min(0.9, GetDamage × TwinStrike stacks): 0.2 with 2 stacks gives
            // 40%. isChainCooldown stops the re-queued cast from echoing again, and the next cast
            // resets it.
            if (echoCount > 0 && !isChainCooldown && GetDamage() > 0f && GameSession.GetInstance().random.NextDouble() < Math.Min(0.9f, GetDamage() * echoCount))
            {
                isChainCooldown = true;

                isCastQueued = true;

                attackCooldown = 0.07f;

                FloatingTextManager.Show($"{StringTable.vt()}{GetLevel()}", StringTable.vU(), Position + new Vector2(0f, -170f), new Color(140, 220, 255), false, false, null, false, false, 1f, false, 0f);
            }
            else
            {
                isChainCooldown = false;
            }

            // ComputeDamage advances its counters, so it is called exactly once per cast and the
            // result is shared by every delivery path below.
            long damage = ComputeDamage();

            Vector2 direction = aimTarget - Position;

            // A zero aim vector falls back to +X before Normalize, which would otherwise produce
            // NaN.
            if (direction == Vector2.Zero)
                direction = new Vector2(1f, 0f);

            direction.Normalize();

            // The shockwave nova fires on every resolved cast, before any branch is chosen.
            ShockwaveNova();

            if (CountTrait(ItemTrait.Aftershock) > 0)
            {
                // The Aftershock radius is the larger of ScaledDamage and power × 1.3 + 140, so
                // power 100 gives at least 270. Each enemy's reach is extended by half its Level.
                float radius = Math.Max(ScaledDamage(), GetTotalPower() * 1.3f + 140f);

                // The splash deals half the cast damage to every enemy in reach, at least 1.
                // Particles are capped at the first 12 hits.
                long splash = Math.Max(1L, (long)(damage * 0.5f));

                Color color = new Color(255, 200, 60);

                int hits = 0;

                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy))
                        continue;

                    Vector2 enemyPos = GetPosition(enemy);

                    if (Vector2.Distance(Position, enemyPos) - enemy.Level * 0.5f > radius)
                        continue;

                    ApplyHitDamage(enemy, splash);

                    if (hits++ < 12)
                        GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(enemyPos, 4, color, 0.6f);
                }

                if (hits > 0)
                    GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(Position, radius, color, BetaFactor, 8f);
            }

            if (ShouldStopTimers())
            {
                // The Holy class fires a bolt with 3 plus the PiercingShots count, then orbs and
                // fan bolts, and returns before the generic projectile.
                if (GetHeroClass() == HeroClass.Holy)
                {
                    PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects04(), Position, 0.75f);

                    FireBolt(direction, damage, 1.25f, ComputeStrike(250f), 3 + CountTrait(ItemTrait.PiercingShots), true, MirrorSlash ? -0.5f : 0.5f);

                    LaunchHomingOrbs(direction, damage);

                    SpawnFanBolts(direction, damage);

                    return;
                }

                float range = ComputeStrike(450f);

                // Non-support classes get a range floor of 1050, or 2100 with an active layout.
                // Support classes play a sound instead.
                if (IsNotSupportClass())
                    range = Math.Max(range, 1050f * (GameSession.GetInstance().HasActiveLayout() ? 2f : 1f));
                else
                    PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects02(), Position, 0.9f);

                // MaxHits is 99 during the tether. Otherwise it is 1, or 2 plus steps/5 with
                // Pierce unlocked, plus the PiercingShots count, so 7 steps and one PiercingShots
                // give 2 + 1 + 1 = 4.
                projectiles.Add(new ProjectileData
                {
                    Position = Position,
                    Direction = direction,
                    Speed = 1500f,
                    Range = range,
                    Damage = damage,
                    MaxHits = tetherTimer > 0f ? 99 : (IsStatUnlocked(Direction.Pierce) ? 2 + GetStatBonusSteps(Direction.Pierce) / 5 : 1) + CountTrait(ItemTrait.PiercingShots),
                    Bounces = ComputeMarkPower(),
                    IsPrimary = true
                });

                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

                particles?.SpawnGlowingExplosionParticles(Position + direction * 70f, 6, GetHeroColor(), 0.6f);
                particles?.SpawnCustomParticle(Position + direction * 90f, direction * 500f, 0.15f, Color.White, 9f, 1f, 0f);

                // During the tether, four extra projectiles leave at ±0.15 and ±0.3 radians from
                // the aim and deal 95% damage.
                if (tetherTimer > 0f)
                {
                    float baseAngle = MathF.Atan2(direction.Y, direction.X);

                    foreach (float spread in new float[] { -0.3f, -0.15f, 0.15f, 0.3f })
                    {
                        Vector2 spreadDir = new Vector2(MathF.Cos(baseAngle + spread), MathF.Sin(baseAngle + spread));

                        projectiles.Add(new ProjectileData
                        {
                            Position = Position,
                            Direction = spreadDir,
                            Speed = 1500f,
                            Range = range,
                            Damage = damage,
                            MaxHits = 99,
                            Bounces = ComputeMarkPower(),
                            DamageScale = 0.95f
                        });
                    }

                    particles?.SpawnGlowingExplosionParticles(Position + direction * 80f, 8, Color.Lerp(GetHeroColor(), Color.White, 0.4f), 0.8f);
                }

                LaunchHomingOrbs(direction, damage);

                SpawnFanBolts(direction, damage);

                return;
            }

            // Outside the projectile path, orbs launch on every cast, but fan bolts launch only
            // when ExtraStrikes is positive.
            LaunchHomingOrbs(direction, damage);

            if (ExtraStrikes > 0)
                SpawnFanBolts(direction, damage);

            // The slam hits within power × 1.3 + 220 for double damage. Its visuals and shake play
            // even with no hits, and only a hit ends the cast; otherwise the cone and
            // nearest-target paths still run.
            if (ChannelTimer > 0f)
            {
                float slamRadius = GetTotalPower() * 1.3f + 220f;

                long slamDamage = Math.Max(1L, damage * 2L);

                int slamHits = 0;

                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy))
                        continue;

                    Vector2 enemyPos = GetPosition(enemy);

                    if (Vector2.Distance(Position, enemyPos) - enemy.Level * 0.5f > slamRadius)
                        continue;

                    ApplyHitDamage(enemy, slamDamage);

                    ApplyElements(enemy);

                    if (slamHits++ < 10)
                        GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(enemyPos, 5, new Color(200, 190, 160), 0.8f);
                }

                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

                particles?.SpawnShockwaveRing(Position, slamRadius, new Color(200, 190, 160), 0.4f, 12f);
                particles?.SpawnMeteorShockwave(Position, slamRadius, new Color(210, 175, 110), new Color(120, 90, 50), 0.8f);

                GameSession.GetInstance().Camera2?.StartShake(4f, 0.2f);

                if (slamHits > 0)
                    return;
            }

            bool focusing = focusCharge > 0f;

            // The cone runs when Cleave stacks exist or a focus charge is active. Both operands
            // are plain bools, so the non-short-circuit | behaves like ||.
            if (CountTrait(ItemTrait.Cleave) > 0 | focusing)
            {
                // Focusing widens the cone's reach from power × 1.3 + 140 to power × 1.3 + 220.
                float coneRange = GetTotalPower() * 1.3f + (focusing ? 220f : 140f);

                int coneHits = 0;

                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy))
                        continue;

                    Vector2 enemyPos = GetPosition(enemy);

                    Vector2 toEnemy = enemyPos - Position;

                    if (toEnemy.Length() - enemy.Level * 0.5f > coneRange || toEnemy == Vector2.Zero)
                        continue;

                    toEnemy.Normalize();

                    // The half-angle is π, a full circle, when the table flag is set. Otherwise it
                    // is 1.0472 rad (60°), or ConeSpread if larger while focusing.
                    float halfAngle = HasFlag(StringTable.sM()) ? MathHelper.Pi : focusing ? Math.Max(ConeSpread, 1.0472f) : 1.0472f;

                    // The dot product is clamped before Acos, so rounding just past ±1 cannot
                    // produce NaN and silently drop an enemy.
                    if (MathF.Acos(MathHelper.Clamp(Vector2.Dot(toEnemy, direction), -1f, 1f)) > halfAngle)
                        continue;

                    ApplyHitDamage(enemy, damage);

                    ApplyElements(enemy);

                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(enemyPos, 5, GetHeroColor(), 0.7f);

                    coneHits++;
                }

                if (coneHits > 0)
                {
                    ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

                    float baseAngle = MathF.Atan2(direction.Y, direction.X);

                    // Seven tracer rays are drawn 0.349 rad (20°) apart, spanning ±60° around the
                    // aim, with the centre ray in white.
                    for (int i = -3; i <= 3; i++)
                    {
                        float angle = baseAngle + i * 0.34906664f;

                        Vector2 rayDir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));

                        particles?.SpawnTracerLine(Position + rayDir * 60f, Position + rayDir * coneRange, i == 0 ? Color.White : GetHeroColor(), 10);
                    }

                    particles?.SpawnShockwaveRing(Position, coneRange, GetHeroColor(), 0.35f, 8f);

                    return;
                }
            }

            Enemy nearest = null;

            // The nearest-target search starts at power × 1.3, with each enemy's distance reduced
            // by half its Level.
            float nearestDist = GetTotalPower() * 1.3f;

            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (!enemy.IsAlive() || !IsTargetable(enemy))
                    continue;

                float dist = Vector2.Distance(Position, GetPosition(enemy)) - enemy.Level * 0.5f;

                if (dist < nearestDist)
                {
                    nearestDist = dist;
                    nearest = enemy;
                }
            }

            if (nearest != null)
            {
                // The modified damage is used both for this hit and for the chain, twin-strike and
                // delayed-hit follow-ups.
                damage = ModifyHitDamage(nearest, damage);

                ApplyHitDamage(nearest, damage);

                ApplyElements(nearest);

                SpawnRipple(GetPosition(nearest), false);

                ChainFromTarget(GetPosition(nearest), damage, nearest);

                TryChainLightning(nearest, damage);

                TryQueueDelayedHit(nearest, damage);

                return;
            }

            // With no enemy in reach, the fallbacks are tried in order: a hazard, then a rival
            // actor, both within power × 1.3 + 180, then an owned building.
            Hero hazard = FindNearestHazard(Position, GetTotalPower() * 1.3f + 180f);

            if (hazard != null)
            {
                hazard.TakeDamage(damage);

                ProcessPassiveEffects(damage);

                SpawnRipple(hazard.Position, false);

                return;
            }

            KeyValuePair<int, HeroActor>? rival = FindClosestTarget(Position, GetTotalPower() * 1.3f + 180f);

            if (rival.HasValue)
            {
                ApplyDamageToId(rival.Value.Key, damage);

                SpawnRipple(rival.Value.Value.Position, false);

                return;
            }

            int cellSize = GameSession.GetInstance().Grid?.GetTileSize() ?? 300;

            Building nearestBuilding = null;

            float buildingDist = GetTotalPower() * 1.3f;

            foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (!IsOwnedProjectile(building))
                    continue;

                // Building distance is measured to the tile centre minus half a tile, which
                // approximates the distance to its edge.
                float dist = Vector2.Distance(Position, building.Position + new Vector2(cellSize / 2f, cellSize / 2f)) - cellSize * 0.5f;

                if (dist < buildingDist)
                {
                    buildingDist = dist;
                    nearestBuilding = building;
                }
            }

            if (nearestBuilding != null)
            {
                ApplyProjectileDamage(nearestBuilding, damage);

                SpawnRipple(nearestBuilding.Position + new Vector2(cellSize / 2f, cellSize / 2f), false);
            }
        }

        // Chance to strike the same target a second time.
        private void TryChainLightning(Enemy target, long damage)
        {
            int stacks = CountTrait(ItemTrait.TwinStrike);

            if (stacks <= 0 || target == null || !target.IsAlive())
                return;

            // The second-strike chance is min(0.8, 0.2 × stacks): one stack gives 20% and four or
            // more give 80%. A roll at or above it ends the call.
            if (GameSession.GetInstance().random.NextDouble() >= Math.Min(0.8, (double)(0.2f * stacks)))
                return;

            Vector2 targetPos = GetPosition(target);

            // The second strike reuses the same damage value and skips the element and chain steps
            // that CastSpells runs for the first hit.
            ApplyHitDamage(target, damage);

            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();

            particles?.SpawnGlowingExplosionParticles(targetPos, 10, Color.White, 0.9f);
            particles?.SpawnShockwaveRing(targetPos, 160f, Color.White, BetaFactor, 6f);

            FloatingTextManager.Show($"{StringTable.vu()}{GetLevel()}", StringTable.vV(), targetPos + new Vector2(0f, -100f), Color.White, false, false, null, false, false, 1f, false, 0f);
        }

        // Splashes part of the damage to up to four enemies near the struck target.
        private void ChainFromTarget(Vector2 origin, long damage, Enemy source)
        {
            if (ChainLevel <= 0)
                return;

            // The splash share is min(0.9, 0.3 × ChainLevel). Level 2 on a 1000 hit deals 600 to
            // each neighbour, and level 3 or above caps at 90%.
            long chainDamage = Math.Max(1L, (long)(damage * Math.Min(0.9, 0.3 * ChainLevel)));

            int chained = 0;

            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                // The struck target and enemies more than 180 units from origin are skipped.
                // Enumeration order decides which four are chosen.
                if (ReferenceEquals(enemy, source) || !enemy.IsAlive() || !IsTargetable(enemy) || Vector2.Distance(origin, GetPosition(enemy)) > 180f)
                    continue;

                ApplyHitDamage(enemy, chainDamage);

                GameSession.GetInstance().GetParticleSystem()?.SpawnCustomParticle(GetPosition(enemy), new Vector2(0f, -80f), 0.25f, GetHeroColor(), 6f, 1f, 0f);

                if (++chained >= 4)
                    break;
            }

            if (chained > 0)
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(origin, 6, GetHeroColor(), 0.7f);
        }

        // The damage of one basic attack, after crits and the crit traits. It advances the cast,
        // rhythm and heavy-blow counters, so call it once per attack.
        private long ComputeDamage()
        {
            // The starting value is the critical damage, before the crit roll and the trait
            // multipliers below.
            long damage = GetCriticalDamage();

            CastCount++;

            // CastCount advances before the test, so casts 4, 8, 12 and so on are quad strikes.
            bool quadStrike = IsStatUnlocked(Direction.g) && CastCount % 4 == 0;

            // The rhythm helper is called on every attack, even with zero RhythmCrit stacks, and
            // its result is taken as a guaranteed crit.
            bool rhythmCrit = TraitUtility.TickThreeStack(Balance, CountTrait(ItemTrait.RhythmCrit));

            bool cursedCrit = HasCurseFlag && IsChargeReady;

            // A quad strike blocks only the random roll. The rhythm crit, and the curse flag while
            // the charge is ready, still count as critical. Either kind doubles damage once.
            bool critical = rhythmCrit || cursedCrit || (!quadStrike && GetCharge() > 0f && GameSession.GetInstance().random.NextDouble() < GetCharge());

            if (quadStrike || critical)
                damage *= 2;

            // With that stat unlocked, a crit gains 25% per unit of its multiplier: 100 doubled to
            // 200, then × 1.25 = 250 at multiplier 1.
            if (critical && IsStatUnlocked(Direction.H))
                damage = (long)(damage * (1.0 + 0.25 * GetStatMultiplier(Direction.H)));

            // The flag doubles a crit a second time, so a crit can reach four times the base
            // before the excess traits.
            if (critical && HasFlag(StringTable.UH()))
                damage *= 2;

            // The crit chance above 100% feeds the three crit traits below.
            float excess = GetExcessCooldown();

            if (critical && excess > 0f)
            {
                // ExecutionersMark scales by 1 + 2 × excess, so an excess of 0.3 gives × 1.6.
                if (CountTrait(ItemTrait.ExecutionersMark) > 0)
                    damage = (long)(damage * (1.0 + excess * 2.0));

                if (CountTrait(ItemTrait.Overflow) > 0 && GameSession.GetInstance().random.NextDouble() < excess)
                {
                    // Clamping to 2^62-1 before doubling keeps the product inside long range.
                    damage = Math.Min(4611686018427387903L, damage) * 2;

                    Color color = new Color(255, 120, 200);

                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 8, color, 1.1f);

                    FloatingTextManager.Show($"{StringTable.vv()}{GetLevel()}", StringTable.vW(), Position + new Vector2(0f, -170f), color, false, false, null, false, false, 1.5f, false, 0f);
                }

                int stacks = CountTrait(ItemTrait.SecondSkin);

                // The healed share is capped at 2.0: excess 0.5 with 3 stacks heals 1.5 times the
                // damage.
                if (stacks > 0)
                    AbsorbDamage(Math.Max(1L, (long)(damage * Math.Min(2.0, excess * (double)stacks))));
            }

            // Spellblade scales by 1 + 1.5 × GetDamage, so 0.2 gives × 1.3. It applies to every
            // hit, critical or not.
            if (GetDamage() > 0f && CountTrait(ItemTrait.Spellblade) > 0)
                damage = (long)(damage * (1.0 + GetDamage() * 1.5));

            // The HeavyBlow multiplier from the helper applies to every hit, even with zero
            // stacks.
            damage = (long)(damage * TraitUtility.TickFiveMultiplier(Balance, CountTrait(ItemTrait.HeavyBlow)));

            if (PendingBonus > 0f)
            {
                // A pending bonus of 0.4 gives × 1.4. Bonuses of 0.3 or more also show their
                // percentage as floating text.
                damage = (long)(damage * (1.0 + PendingBonus));

                if (PendingBonus >= 0.3f)
                {
                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 6, Color.White, 0.9f);

                    FloatingTextManager.Show($"{StringTable.vw()}{GetLevel()}", StringTable.vX() + (int)(PendingBonus * 100f) + StringTable.PercentSuffix(), Position + new Vector2(0f, -150f), new Color(200, 240, 255), false, false, null, false, false, 1f, false, 0f);
                }

                // The pending bonus is used up by this hit whatever its size.
                PendingBonus = 0f;
            }

            // The chain lightning and the crit effects read these after the hit.
            LastHitWasCritical = critical;

            LastDamage = damage;

            // A rhythm crit heals 20% of the final damage, at least 1.
            if (rhythmCrit && damage > 0)
                AbsorbDamage(Math.Max(1L, (long)(damage * 0.2f)));

            return damage;
        }
    }
}
