/*
 * Runs the hero's timed spell effects every frame and resolves one attack each time a cast is
 * pending. UpdateSpells first fires due delayed callbacks and stops if the hero is dead; otherwise
 * it calls UpdateVisuals, UpdateTimers3, Tick and UpdateTimers2, then advances its own timers.
 * Each effect counts a main timer down, uses a shorter tick timer for repeated pulses or
 * particles, and does its final burst on the frame the main timer reaches zero. CastSpell clears
 * CastPending and takes the first attack path that applies. DrawOrbiters draws the Orbiters list
 * that UpdateTimers2 moves. IsChaining is set true only around damage dealt by effects.
 */
using Boss;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// Advances the charge nova, barrage, orbiter and enrage effects. Each block runs only
        /// while its timer is positive, and each block's final step runs on the frame that timer
        /// drops to zero or below.
        /// </summary>
        private void UpdateTimers2(float elapsed)
        {
            MainGame game = MainGame.Instance();
            ParticleSystem particles = game.Particles();
            if (ChargeTimer2 > 0f)
            {
                ChargeTimer2 -= elapsed;
                // While the nova charges, health is raised back to 1 whenever it drops below 1, so
                // the hero cannot die before the release.
                if (GetHealth() < 1L)
                {
                    SetHealth(1L);
                }
                NovaTickTimer -= elapsed;
                Color novaColor = new Color(255, 150, 70);
                // Once per second (the tick resets to 1), every live valid enemy within NovaRadius
                // gets move speed 1.2 and, if it is outside RingRadius, is pulled toward the hero.
                if (NovaTickTimer <= 0f)
                {
                    NovaTickTimer = 1f;
                    int tethers = 0;
                    foreach (Creature enemy in GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !IsValidTarget(enemy))
                        {
                            continue;
                        }
                        Vector2 enemyPos = GetAnchorPosition(enemy);
                        float distance = Vector2.Distance(Position, enemyPos);
                        if (distance > NovaRadius)
                        {
                            continue;
                        }
                        game.SetMoveSpeed(enemy, 1.2f);
                        if (distance > RingRadius)
                        {
                            // The vector passed points at the hero and has length distance minus
                            // RingRadius. Example: distance 500 and RingRadius 200 give a factor
                            // of 0.6, so 300 units of travel, which ends 200 units from the hero.
                            game.MoveToPoint(enemy, (Position - enemyPos) * (1f - RingRadius / distance));
                        }
                        // The post-increment counts every pulled enemy, but only the first 16 get
                        // tether particles, which bounds particle cost in large crowds.
                        if (tethers++ < 16)
                        {
                            particles?.SpawnTetherParticles(enemyPos, Position, novaColor, 0.4f, 1.1f);
                        }
                    }
                    particles?.SpawnImplosion(Position, NovaRadius, 30, novaColor);
                    particles?.SpawnShockwaveRing(Position, NovaRadius, novaColor, RingThickness, 8f);
                    game.Camera?.Shake(3f, 0.2f);
                }
                GlowTickTimer -= elapsed;
                // Glow particles are only spawned when a particle system exists; the tick is not
                // reset otherwise, so it keeps counting down until particles are available.
                if (GlowTickTimer <= 0f && particles != null)
                {
                    GlowTickTimer = 0.12f;
                    particles.SpawnGlowingUpwardParticles(Position, 4, novaColor, 1.2f);
                    particles.SpawnGlowingParticles(Position, 2, Color.White, GlowAlpha);
                }
                // Release: missing health is read before SetHealth restores full health; in the
                // other order it would always be zero.
                if (ChargeTimer2 <= 0f)
                {
                    ChargeTimer2 = 0f;
                    long missing = Math.Max(0L, GetMaxHealth() - GetHealth());
                    // Damage is the larger of 10% of max health (at least 1) and missing health
                    // times NovaDrainRatio. Example: max 1000, health 200, ratio 0.5 gives
                    // max(100, 400) = 400, so the lower the hero was, the harder the blast.
                    long damage = Math.Max(Math.Max(1L, (long)(GetMaxHealth() * 0.1)), (long)((double)missing * NovaDrainRatio));
                    SetHealth(GetMaxHealth());
                    IsChaining = true;
                    // The int.MaxValue argument is passed to ApplyAreaHit, whose handling of it is
                    // not part of this code.
                    ApplyAreaHit(Position, NovaRadius, damage, 0f, game.tileMap, int.MaxValue);
                    IsChaining = false;
                    PlayExplosionEffect(Position, novaColor, 2.4f);
                    particles?.SpawnNovaPulse(Position, NovaRadius, novaColor, 80, 520f, 40, 1.3f);
                    particles?.SpawnFireNova(Position, NovaRadius, 70);
                    particles?.SpawnDivinePillar(Position, 40, Color.White, novaColor, 620f, 70f);
                    SpawnAftershock(Position, NovaRadius, novaColor);
                    game.Camera?.Shake(9f, RingThickness);
                    // The label text is joined directly with the hero level, and the caption is
                    // shown 210 units above the hero.
                    FloatingText.Show($"{Localization.LocalizedText.NovaReleaseLabel()}{GetLevel()}", Localization.LocalizedText.NovaReleaseCaption(), Position + new Vector2(0f, -210f), novaColor, false, false, null, false, false, 1.8f, false, 0f);
                }
            }
            if (BarrageTimer > 0f)
            {
                BarrageTimer -= elapsed;
                BarrageTickTimer -= elapsed;
                // Every 0.1 s a particle rises from a random point on a 90-unit circle around the
                // hero, plus two glow particles at the hero blended halfway toward white.
                if (BarrageTickTimer <= 0f && particles != null)
                {
                    BarrageTickTimer = 0.1f;
                    float angle = (float)(game.Rng.NextDouble() * MathHelper.TwoPi);
                    Vector2 offset = new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 90f;
                    particles.SpawnCustomParticle(Position + offset, new Vector2(0f, -140f), 0.35f, CurrentColor(), 5f, 1f, 0f);
                    particles.SpawnGlowingParticles(Position, 2, Color.Lerp(CurrentColor(), Color.White, 0.5f), 0.5f);
                }
            }
            if (OrbitTimer2 > 0f)
            {
                OrbitTimer2 -= elapsed;
                // Item3 of the attack frame info is copied into each orb's Segments, and
                // DrawOrbiters later uses it as the frame index to draw.
                int frame = AttackController.GetFrameInfo().Item3;
                for (int i = 0; i < Orbiters.Count; i++)
                {
                    RingShape orb = Orbiters[i];
                    orb.Segments = frame;
                    // Falls back to facing +X when the facing vector is near zero, which avoids
                    // normalizing a zero vector.
                    Vector2 facing = FacingDirection().LengthSquared() > 0.001f ? Vector2.Normalize(FacingDirection()) : new Vector2(1f, 0f);
                    // The side vector is perpendicular to facing and scaled by the orb's
                    // Thickness, so each orb holds its own lateral slot at OrbitRadius, 40 units
                    // behind the hero.
                    Vector2 side = new Vector2(-facing.Y, facing.X) * orb.Thickness;
                    Vector2 anchor = Position + side * OrbitRadius - facing * 40f;
                    // The center eases toward its anchor by the fraction elapsed*6, capped at 1.
                    // At 60 fps that closes about 10% of the gap each frame, and long frames snap
                    // it straight to the anchor.
                    orb.Center = Vector2.Lerp(orb.Center, anchor, Math.Min(1f, elapsed * 6f));
                    // Here Radius serves as the orb's strike countdown. After a strike or a search
                    // it resets to 0.5 s, even when no target was found.
                    orb.Radius -= elapsed;
                    if (orb.Radius <= 0f)
                    {
                        orb.Radius = 0.5f;
                        Creature target = null;
                        // Picks the nearest live valid enemy to the orb center, closer than
                        // OrbitSeekRange.
                        float best = OrbitSeekRange;
                        foreach (Creature enemy in GetUnitsById().Values)
                        {
                            if (enemy.HasHealth() && IsValidTarget(enemy))
                            {
                                float distance = Vector2.Distance(orb.Center, GetAnchorPosition(enemy));
                                if (distance < best)
                                {
                                    best = distance;
                                    target = enemy;
                                }
                            }
                        }
                        if (target != null)
                        {
                            Vector2 targetPos = GetAnchorPosition(target);
                            Vector2 toTarget = targetPos - orb.Center;
                            // The direction is normalized only when the target is more than 1 unit
                            // away; otherwise +X is used, so a zero vector is never normalized.
                            if (toTarget.LengthSquared() > 1f)
                            {
                                toTarget.Normalize();
                            }
                            else
                            {
                                toTarget = new Vector2(1f, 0f);
                            }
                            particles?.SpawnImplosion(orb.Center, 120f, 8, GlowColor);
                            // The orb jumps to a point 90 units short of the target, on the line
                            // from its old center.
                            orb.Center = targetPos - toTarget * 90f;
                            // Base strike damage is GetDamageOutput() times OrbitDrainRatio, with
                            // a floor of 1.
                            long damage = Math.Max(1L, (long)((double)GetDamageOutput() * OrbitDrainRatio));
                            // The bonus applies only the first time target.Id() enters
                            // MarkedIds. Past 600 entries the whole set is cleared, the new key
                            // included, so earlier targets can get the bonus again.
                            if (HasAbility(Skill.FirstStrike) && MarkedIds.Add(target.Id()))
                            {
                                if (MarkedIds.Count > 600)
                                {
                                    MarkedIds.Clear();
                                }
                                // The FirstStrike bonus multiplies damage by 1 plus the ability
                                // multiplier. Example: 100 damage with multiplier 0.5 becomes 150.
                                damage = (long)(damage * (1d + GetAbilityMultiplier(Skill.FirstStrike)));
                                particles?.SpawnGlowingExplosionParticles(targetPos, 8, ShadowColor, 0.8f);
                            }
                            IsChaining = true;
                            ApplyDamage(target, damage);
                            IsChaining = false;
                            SpawnPulse(targetPos, false);
                            particles?.SpawnGlowingSpiralParticles(orb.Center, 4, ShadowColor, 0.7f);
                        }
                    }
                    // Stores the local orb back so the next frame and DrawOrbiters see the updated
                    // Center, Segments and Radius.
                    Orbiters[i] = orb;
                }
                // When the orbit ends, every orb gets an implosion effect before the list is
                // emptied, and DrawOrbiters then draws nothing.
                if (OrbitTimer2 <= 0f)
                {
                    foreach (RingShape orb in Orbiters)
                    {
                        particles?.SpawnImplosion(orb.Center, 200f, 16, ShadowColor);
                    }
                    Orbiters.Clear();
                }
            }
            if (EnrageTimer > 0f)
            {
                EnrageTimer -= elapsed;
                // During enrage the cloak timer is held at 0.3 s or more, and a barrier is applied
                // every frame.
                CloakTimer = Math.Max(CloakTimer, 0.3f);
                ApplyBarrier(GlowAlpha, 0.3f);
                HolyTickTimer -= elapsed;
                if (HolyTickTimer <= 0f && particles != null)
                {
                    HolyTickTimer = 0.12f;
                    Random rng = game.Rng;
                    particles.SpawnGlowingUpwardParticles(Position, 3, WarriorColor, 1.2f);
                    // The red particles land at a random offset of −60 to +60 on each axis around
                    // the hero.
                    particles.SpawnParticles(Position + new Vector2((float)(rng.NextDouble() * 120d - 60d), (float)(rng.NextDouble() * 120d - 60d)), 2, new Color(200, 30, 50), GlowAlpha);
                }
                if (EnrageTimer <= 0f)
                {
                    EnrageTimer = 0f;
                    // The end-of-enrage heal is max health × HolyStackRatio × HolyStacks. With
                    // zero stacks it comes to 0 and healing is skipped.
                    long heal = (long)((double)GetMaxHealth() * HolyStackRatio * HolyStacks);
                    if (heal > 0L)
                    {
                        ApplyHealing(heal);
                    }
                    PlayExplosionEffect(Position, WarriorColor, 2f);
                    particles?.SpawnNovaPulse(Position, 420f, WarriorColor, 70, 500f, 36, 1.2f);
                    particles?.SpawnShockwaveRing(Position, 480f, WarriorColor, GlowAlpha, 14f);
                    game.Camera?.Shake(7f, 0.4f);
                    string title = $"{Localization.LocalizedText.EnrageEndLabel()}{GetLevel()}";
                    // With no holy stacks a fixed caption is shown; otherwise the caption shows
                    // the stack count between a localized prefix and suffix.
                    string caption = HolyStacks <= 0
                        ? Localization.LocalizedText.EnrageEndCaption()
                        : $"{Localization.LocalizedText.HolyStacksPrefix()}{HolyStacks}{Localization.LocalizedText.HolyStacksSuffix()}";
                    FloatingText.Show(title, caption, Position + new Vector2(0f, -210f), WarriorColor, false, false, null, false, false, 1.7f, false, 0f);
                    // Stacks are cleared only after the heal and caption have used them.
                    HolyStacks = 0;
                }
            }
        }

        /// <summary>
        /// Draws each orbiter with the attack's current sprite sheet, at the frame index stored in
        /// the orb's Segments. Returns early when there are no orbs, when effects are hidden, or
        /// when no texture or frame data is available.
        /// </summary>
        private void DrawOrbiters(SpriteBatch spriteBatch)
        {
            if (Orbiters.Count == 0 || Camera.HideEffects)
            {
                return;
            }
            var (texture, frames, _) = AttackController.GetFrameInfo();
            if (texture == null || frames == null)
            {
                return;
            }
            // Scale follows the hero's range scale. The pulse runs from 0 to 1 at 6 radians per
            // second of Clock and tints the main sprite up to 20% toward white.
            float scale = 497f * GetRangeScale();
            float pulse = 0.5f + 0.5f * MathF.Sin(Clock * 6f);
            foreach (RingShape orb in Orbiters)
            {
                Vector2 drawPos = Camera.IsProjected ? Camera.Project(orb.Center.X, orb.Center.Y) : orb.Center;
                // A glow copy is drawn first, 3 units lower and 2% larger, so the main sprite
                // drawn next sits on top of it.
                SpriteAnimator.DrawFrame(spriteBatch, texture, frames, orb.Segments, drawPos + new Vector2(0f, 3f), scale * 1.02f, GlowColor * 0.75f, 1f);
                SpriteAnimator.DrawFrame(spriteBatch, texture, frames, orb.Segments, drawPos, scale, Color.Lerp(ShadowColor, Color.White, 0.2f * pulse) * 0.85f, 1f);
            }
        }

        /// <summary>
        /// Releases the stored rebound damage as an area blast around the hero. UpdateSpells calls
        /// it when ReboundTimer expires; the timer and the stored charge are zeroed here, so a
        /// second call only deals the base amount.
        /// </summary>
        private void ReleaseStoredDamage()
        {
            ReboundTimer = 0f;
            // Damage is the stored charge plus 10% of max health times StoreRatio, with that bonus
            // at least 1. Example: charge 500, max health 2000, StoreRatio 0.5 gives 500 + 100 =
            // 600.
            long damage = ReboundCharge + Math.Max(1L, (long)(GetMaxHealth() * 0.1 * StoreRatio));
            // The charge is cleared before the area hit is applied.
            ReboundCharge = 0L;
            // The radius is 650 once the world is ready and 320 before that.
            float radius = MainGame.Instance().IsWorldReady() ? 650f : 320f;
            Color color = new Color(255, 140, 60);
            IsChaining = true;
            ApplyAreaHit(Position, radius, damage, 0f, MainGame.Instance().tileMap, int.MaxValue);
            IsChaining = false;
            ParticleSystem particles = MainGame.Instance().Particles();
            PlayExplosionEffect(Position, color, 2f);
            particles?.SpawnNovaPulse(Position, radius, color, 70, 480f, 36, 1.2f);
            particles?.SpawnFireNova(Position, radius, 60);
            SpawnAftershock(Position, radius, color);
            MainGame.Instance().Camera?.Shake(7f, 0.35f);
            FloatingText.Show($"{Localization.LocalizedText.ReboundReleaseLabel()}{GetLevel()}", Localization.LocalizedText.ReboundReleaseCaption(), Position + new Vector2(0f, -190f), color, false, false, null, false, false, 1.6f, false, 0f);
        }

        /// <summary>
        /// Per-frame update for the hero's spells. Delayed callbacks run even while the hero is
        /// dead; everything after the IsDead check does not.
        /// </summary>
        private void UpdateSpells(float elapsed)
        {
            MainGame game = MainGame.Instance();
            ParticleSystem particles = game.Particles();
            // Walks the list backwards so RemoveAt(i) does not shift entries still to be visited.
            // Callbacks that add new delayed actions append them at higher indices, so those
            // actions wait until the next frame.
            for (int i = DelayedActions.Count - 1; i >= 0; i--)
            {
                DelayedActions[i].Delay -= elapsed;
                if (DelayedActions[i].Delay <= 0f)
                {
                    Action callback = DelayedActions[i].Callback;
                    // Each entry is removed before its callback runs, so it can fire only once,
                    // even if the callback throws or touches the list.
                    DelayedActions.RemoveAt(i);
                    IsChaining = true;
                    callback?.Invoke();
                    IsChaining = false;
                }
            }
            // A dead hero skips every timer below, so those timers are frozen rather than expired.
            if (IsDead())
            {
                return;
            }
            UpdateVisuals(elapsed);
            UpdateTimers3(elapsed);
            Tick(elapsed);
            UpdateTimers2(elapsed);
            if (ArcTimer > 0f)
            {
                ArcTimer -= elapsed;
                ArcTickTimer -= elapsed;
                if (ArcTickTimer <= 0f && particles != null)
                {
                    ArcTickTimer = 0.09f;
                    // Every 0.09 s there is a 25% chance of an arc from 120 units above the hero
                    // down to a point 30 units above, up to 140 units to either side.
                    if (game.Rng.NextDouble() < 0.25)
                    {
                        particles.SpawnLightningArc(Position + new Vector2(0f, -120f), Position + new Vector2(((float)game.Rng.NextDouble() - 0.5f) * 280f, -30f), HolyColor, 1f);
                    }
                }
            }
            if (RingTimer > 0f)
            {
                RingTimer -= elapsed;
                RingTickTimer -= elapsed;
                if (RingTickTimer <= 0f && particles != null)
                {
                    RingTickTimer = 0.1f;
                    // Every 0.1 s eight particles spawn at random angles on the OrbitRadius
                    // circle.
                    for (int i = 0; i < 8; i++)
                    {
                        float angle = (float)(game.Rng.NextDouble() * MathHelper.TwoPi);
                        Vector2 point = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * OrbitRadius;
                        particles.SpawnCustomParticle(point, new Vector2(0f, -40f), 0.5f, new Color(255, 235, 150), 5f, 1f, 0f);
                    }
                }
            }
            if (ReboundTimer > 0f)
            {
                ReboundTimer -= elapsed;
                SpiralTickTimer -= elapsed;
                if (SpiralTickTimer <= 0f && particles != null)
                {
                    SpiralTickTimer = 0.15f;
                    Color emberColor = new Color(255, 140, 60);
                    // Charge is the stored rebound damage as a fraction of 30% of max health,
                    // clamped to 0–1. Example: max health 1000 and charge 150 give 150/300 = 0.5,
                    // so 3 + 2 = 5 particles, whitened 25%.
                    float charge = MathHelper.Clamp(GetMaxHealth() > 0L ? ReboundCharge / Math.Max(1f, GetMaxHealth() * 0.3f) : 0f, 0f, 1f);
                    // The particle count grows from 3 with no charge up to 8 with full charge.
                    for (int i = 0; i < 3 + (int)(charge * 5f); i++)
                    {
                        float angle = (float)(game.Rng.NextDouble() * MathHelper.TwoPi);
                        Vector2 point = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * RingRadius;
                        particles.SpawnCustomParticle(point, new Vector2(0f, -60f), 0.4f, Color.Lerp(emberColor, Color.White, charge * 0.5f), 6f, 1f, 0f);
                    }
                }
                if (ReboundTimer <= 0f)
                {
                    // ReleaseStoredDamage resets ReboundTimer, so the release happens once.
                    ReleaseStoredDamage();
                }
            }
            if (BlastTimer > 0f)
            {
                BlastTimer -= elapsed;
                ShockTickTimer -= elapsed;
                FlameTickTimer -= elapsed;
                // The blast radius is 420 once the world is ready and 280 before that.
                float radius = game.IsWorldReady() ? 420f : 280f;
                if (ShockTickTimer <= 0f)
                {
                    ShockTickTimer = 0.5f;
                    Color dustColor = new Color(210, 175, 110);
                    // Each 0.5 s pulse deals the larger of the hero's damage output and max health
                    // times ChainRatio to every live valid enemy in range.
                    long damage = Math.Max(GetDamageOutput(), (long)((double)GetMaxHealth() * ChainRatio));
                    foreach (Creature enemy in GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !IsValidTarget(enemy))
                        {
                            continue;
                        }
                        Vector2 enemyPos = GetAnchorPosition(enemy);
                        float distance = Vector2.Distance(Position, enemyPos);
                        if (distance > radius)
                        {
                            continue;
                        }
                        ApplyDamage(enemy, damage);
                        // Only enemies that survive and are more than 1 unit away get the push, a
                        // 220-unit vector pointing away from the hero. The distance check also
                        // keeps the division away from zero.
                        if (enemy.HasHealth() && distance > 1f)
                        {
                            game.MoveToPoint(enemy, (enemyPos - Position) / distance * 220f);
                        }
                    }
                    particles?.SpawnShockwaveRing(Position, radius, dustColor, RingThickness, 9f);
                    particles?.SpawnUpwardParticles(Position, 8, dustColor, 1.4f, 1f);
                    game.Camera?.Shake(3f, 0.15f);
                }
                // Flame jets repeat every 0.2 s, independently of the 0.5 s damage pulse.
                if (FlameTickTimer <= 0f && particles != null)
                {
                    FlameTickTimer = 0.2f;
                    particles.SpawnFlameJet(Position, 4);
                }
            }
            if (AnchorTimer > 0f)
            {
                float radius = game.IsWorldReady() ? 650f : 300f;
                AnchorTimer -= elapsed;
                PullTickTimer -= elapsed;
                // The barrier applies only while the hero stands within the radius of AnchorPoint;
                // the area is centered on that point, not on the hero.
                if (Vector2.Distance(Position, AnchorPoint) <= radius)
                {
                    ApplyBarrier(0.3f, GlowAlpha);
                }
                if (PullTickTimer <= 0f)
                {
                    PullTickTimer = 0.5f;
                    // Every 0.5 s, enemies within the radius of AnchorPoint take a quarter of the
                    // damage output, at least 1, and survivors are passed to MoveEntity.
                    long damage = Math.Max(1L, (long)(GetDamageOutput() * 0.25f));
                    foreach (Creature enemy in GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !IsValidTarget(enemy) || Vector2.Distance(AnchorPoint, GetAnchorPosition(enemy)) > radius)
                        {
                            continue;
                        }
                        ApplyDamage(enemy, damage);
                        if (enemy.HasHealth())
                        {
                            game.MoveEntity(enemy, GlowAlpha, 0.7f);
                        }
                    }
                    particles?.SpawnUpwardParticles(AnchorPoint, 8, AccentColor, 1.6f, 1f);
                }
            }
            if (HealPulseTimer > 0f)
            {
                HealPulseTimer -= elapsed;
                VineTickTimer -= elapsed;
                if (VineTickTimer <= 0f && particles != null)
                {
                    VineTickTimer = 0.15f;
                    // Purely visual: every 0.15 s five particle bursts appear around
                    // HealPulsePosition. Picking the distance uniformly up to 260 places more of
                    // them near the center.
                    for (int i = 0; i < 5; i++)
                    {
                        float angle = (float)(game.Rng.NextDouble() * MathHelper.TwoPi);
                        float distance = (float)game.Rng.NextDouble() * 260f;
                        Vector2 point = HealPulsePosition + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance;
                        particles.SpawnUpwardParticles(point, 3, new Color(90, 200, 80), 0.7f, 1f);
                    }
                }
            }
            // Once per second, repairs each placed cell with OwnerId 0 or higher whose tile center
            // lies within 400 units of the hero.
            if (HasAbility(Skill.BuildingRepair))
            {
                AuraTimer2 -= elapsed;
                if (AuraTimer2 <= 0f)
                {
                    AuraTimer2 = 1f;
                    // Uses a 300-unit tile when there is no tile map; the same fallback is used in
                    // CastSpell.
                    int tileSize = game.tileMap?.GetTileSize() ?? 300;
                    foreach (GameContext cell in game.Cells.Values)
                    {
                        if (cell == null || !cell.IsPlaced() || cell.OwnerId < 0)
                        {
                            continue;
                        }
                        Vector2 center = cell.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                        if (Vector2.Distance(Position, center) > 400f)
                        {
                            continue;
                        }
                        // Repair is 1% of the cell's max health times the ability multiplier, at
                        // least 5. Example: max 3000 and multiplier 2 give 60. Only a positive
                        // repaired amount triggers particles and the battle record.
                        long repaired = cell.Repair(Math.Max(5L, (long)(cell.MaxHealth() / 100d * GetAbilityMultiplier(Skill.BuildingRepair))));
                        if (repaired > 0L)
                        {
                            particles?.SpawnUpwardParticles(center, 4, new Color(160, 230, 255), 0.8f, 1f);
                            game.ActiveBattle?.RecordRepair(cell.Id(), repaired);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves one pending attack. Only one pass runs per call, because the flag is cleared
        /// first. A combo roll may queue a second cast; then shared extras fire, and the first
        /// attack branch that applies ends the method.
        /// </summary>
        private void CastSpell()
        {
            if (!CastPending)
            {
                return;
            }
            CastPending = false;
            int comboStacks = CountTrait(ItemTrait.ComboCast);
            // The combo chance is magic power times combo stacks, capped at 90%. Example: power
            // 0.2 with 3 stacks gives 60%.
            if (comboStacks > 0 && !ComboArmed && GetMagicPower() > 0f && MainGame.Instance().Rng.NextDouble() < Math.Min(0.9f, GetMagicPower() * comboStacks))
            {
                ComboArmed = true;
                // Re-arms the cast with the combo wind-up. ComboArmed makes the follow-up cast
                // take the else branch, which disarms it, so one cast queues at most one extra.
                CastPending = true;
                AimWindup = ComboWindowSeconds;
                FloatingText.Show($"{Localization.LocalizedText.ComboLabel()}{GetLevel()}", Localization.LocalizedText.ComboCaption(), Position + new Vector2(0f, -170f), new Color(140, 220, 255), false, false, null, false, false, 1f, false, 0f);
            }
            else
            {
                ComboArmed = false;
            }
            long damage = ComputeDamage();
            Vector2 direction = AimTarget - Position;
            // When the aim point equals the hero's position, the attack points along +X so the
            // direction can still be normalized.
            if (direction == Vector2.Zero)
            {
                direction = new Vector2(1f, 0f);
            }
            direction.Normalize();
            ReleaseMeteorNova();
            if (CountTrait(ItemTrait.Shockwave) > 0)
            {
                // The shockwave trait hits every live valid enemy whose edge (center distance
                // minus half its width) lies within the radius, for half of the cast damage. This
                // runs in addition to the attack branch below, not in place of it.
                float radius = Math.Max(MoveSpeed(), GetTotalMoveSpeed() * 1.3f + RingRadius);
                long waveDamage = Math.Max(1L, (long)(damage * 0.5f));
                Color waveColor = new Color(255, 200, 60);
                int hits = 0;
                foreach (Creature enemy in GetUnitsById().Values)
                {
                    if (!enemy.HasHealth() || !IsValidTarget(enemy))
                    {
                        continue;
                    }
                    Vector2 enemyPos = GetAnchorPosition(enemy);
                    if (Vector2.Distance(Position, enemyPos) - enemy.GetWidth() * 0.5f > radius)
                    {
                        continue;
                    }
                    ApplyDamage(enemy, waveDamage);
                    // All enemies in range are hit, but only the first 12 get particles; the ring
                    // is drawn only if at least one enemy was hit.
                    if (hits++ < 12)
                    {
                        MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(enemyPos, 4, waveColor, GlowAlpha);
                    }
                }
                if (hits > 0)
                {
                    MainGame.Instance().Particles()?.SpawnShockwaveRing(Position, radius, waveColor, 0.3f, 8f);
                }
            }
            if (CanUseSkill())
            {
                // Holy heroes launch a bolt with 3 pierces plus ExtraPierce stacks, then the
                // shared volleys, and skip the projectile logic below.
                if (Class() == HeroClass.Holy)
                {
                    PlaySound(MainGame.Instance().Hud?.HolyAttackSounds(), Position, 0.75f);
                    LaunchBolt(direction, damage, 1.25f, ScaledCooldown(250f), 3 + CountTrait(ItemTrait.ExtraPierce), true, FlipSide ? -0.5f : 0.5f);
                    RefreshHomingShots();
                    SpawnProjectiles(direction, damage);
                    FireBladeVolley(direction, damage);
                    return;
                }
                float range = ScaledCooldown(450f);
                if (IsMeleeClass())
                {
                    // Melee classes get a range of at least 1050, or 2100 once the world is ready,
                    // and play no ranged sound.
                    range = Math.Max(range, 1050f * (MainGame.Instance().IsWorldReady() ? 2f : 1f));
                }
                else
                {
                    PlaySound(MainGame.Instance().Hud?.RangedAttackSounds(), Position, 0.9f);
                }
                Projectiles.Add(new ProjectileSettings
                {
                    Origin = Position,
                    Direction = direction,
                    Speed = 3000f,
                    Range = range,
                    Damage = damage,
                    HitsLeft = BarrageTimer > 0f ? 99 : (HasAbility(Skill.Pierce) ? 2 + GetAbilityBonusSteps(Skill.Pierce) / 5 : 1) + CountTrait(ItemTrait.ExtraPierce),
                    Pierce = PierceCount(),
                    IsPrimary = true
                });
                RefreshHomingShots();
                ParticleSystem particles = MainGame.Instance().Particles();
                particles?.SpawnGlowingExplosionParticles(Position + direction * 70f, 6, CurrentColor(), GlowAlpha);
                particles?.SpawnCustomParticle(Position + direction * 90f, direction * 500f, 0.15f, Color.White, 9f, 1f, 0f);
                if (BarrageTimer > 0f)
                {
                    float baseAngle = MathF.Atan2(direction.Y, direction.X);
                    // During a barrage, four extra shots fan out at ±0.15 and ±0.3 radians (about
                    // 8.6° and 17.2°) around the aim direction.
                    foreach (float offset in new float[] { -0.3f, -0.15f, 0.15f, 0.3f })
                    {
                        Vector2 spread = new Vector2(MathF.Cos(baseAngle + offset), MathF.Sin(baseAngle + offset));
                        Projectiles.Add(new ProjectileSettings
                        {
                            Origin = Position,
                            Direction = spread,
                            Speed = 3000f,
                            Range = range,
                            Damage = damage,
                            HitsLeft = 99,
                            Pierce = PierceCount(),
                            Scale = 0.95f
                        });
                    }
                    particles?.SpawnGlowingExplosionParticles(Position + direction * 80f, 8, Color.Lerp(CurrentColor(), Color.White, 0.4f), 0.8f);
                }
                SpawnProjectiles(direction, damage);
                FireBladeVolley(direction, damage);
                return;
            }
            // Every path below this point has already fired SpawnProjectiles; the blade volley is
            // added only when ForkCount is positive.
            SpawnProjectiles(direction, damage);
            if (ForkCount > 0)
            {
                FireBladeVolley(direction, damage);
            }
            // A dazed slam hits in a circle for double damage. It ends the cast only if it hit
            // something; otherwise the cast falls through to the melee checks.
            if (DazeTimer > 0f)
            {
                float radius = GetTotalMoveSpeed() * 1.3f + 220f;
                long slamDamage = Math.Max(1L, damage * 2L);
                int hits = 0;
                foreach (Creature enemy in GetUnitsById().Values)
                {
                    if (!enemy.HasHealth() || !IsValidTarget(enemy))
                    {
                        continue;
                    }
                    Vector2 enemyPos = GetAnchorPosition(enemy);
                    if (Vector2.Distance(Position, enemyPos) - enemy.GetWidth() * 0.5f > radius)
                    {
                        continue;
                    }
                    ApplyDamage(enemy, slamDamage);
                    ApplyHitEffects(enemy);
                    if (hits++ < 10)
                    {
                        MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(enemyPos, 5, new Color(200, 190, 160), 0.8f);
                    }
                }
                ParticleSystem particles = MainGame.Instance().Particles();
                particles?.SpawnShockwaveRing(Position, radius, new Color(200, 190, 160), 0.4f, 12f);
                particles?.SpawnMeteorShockwave(Position, radius, new Color(210, 175, 110), new Color(120, 90, 50), 0.8f);
                MainGame.Instance().Camera?.Shake(4f, 0.2f);
                if (hits > 0)
                {
                    return;
                }
            }
            // Cleave, or an active enrage, swings in a cone. Enraged swings reach 220 past 1.3 ×
            // move speed, while cleave reaches RingRadius past it.
            bool enraged = EnrageTimer > 0f;
            if (CountTrait(ItemTrait.Cleave) > 0 || enraged)
            {
                float reach = GetTotalMoveSpeed() * 1.3f + (enraged ? 220f : RingRadius);
                int hits = 0;
                foreach (Creature enemy in GetUnitsById().Values)
                {
                    if (!enemy.HasHealth() || !IsValidTarget(enemy))
                    {
                        continue;
                    }
                    Vector2 enemyPos = GetAnchorPosition(enemy);
                    Vector2 offset = enemyPos - Position;
                    // An enemy exactly at the hero's position is skipped, because a zero offset
                    // cannot be normalized for the angle test.
                    if (offset.Length() - enemy.GetWidth() * 0.5f > reach || offset == Vector2.Zero)
                    {
                        continue;
                    }
                    offset.Normalize();
                    // The arc is a half-angle measured from the aim direction. 1.0472 rad gives a
                    // 120° cone, the wide-arc item's π covers every direction, and enrage widens
                    // it to ConeMinimum if that is larger.
                    float arc = HasUniqueItem(Localization.LocalizedText.WideArcItemName()) ? MathHelper.Pi : enraged ? Math.Max(ConeMinimum, 1.0472f) : 1.0472f;
                    if (MathF.Acos(MathHelper.Clamp(Vector2.Dot(offset, direction), -1f, 1f)) > arc)
                    {
                        continue;
                    }
                    ApplyDamage(enemy, damage);
                    ApplyHitEffects(enemy);
                    MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(enemyPos, 5, CurrentColor(), 0.7f);
                    hits++;
                }
                if (hits > 0)
                {
                    ParticleSystem particles = MainGame.Instance().Particles();
                    float baseAngle = MathF.Atan2(direction.Y, direction.X);
                    // Seven tracer rays, 0.349 rad (about 20°) apart, span ±60° around the aim.
                    // They run from BeamLength to the reach, with the center ray drawn white.
                    for (int i = -3; i <= 3; i++)
                    {
                        float angle = baseAngle + i * 0.34906664f;
                        Vector2 ray = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        particles?.SpawnTracerLine(Position + ray * BeamLength, Position + ray * reach, i == 0 ? Color.White : CurrentColor(), 10);
                    }
                    particles?.SpawnShockwaveRing(Position, reach, CurrentColor(), 0.35f, 8f);
                    return;
                }
            }
            // Fallback targets, tried in order: a queued building, a queued or nearest enemy
            // creature, the nearest minion, the nearest enemy hero, and finally the nearest cell
            // accepted by HasAbility.
            GameContext building = GetQueuedBuildingInRange(GetTotalMoveSpeed() * 1.3f + 40f);
            if (building != null)
            {
                int buildingTileSize = MainGame.Instance().tileMap?.GetTileSize() ?? 300;
                ApplyMinionDamage(building, damage);
                SpawnPulse(building.Position + new Vector2(buildingTileSize / 2f, buildingTileSize / 2f), false);
                return;
            }
            Creature target = GetQueuedEnemyInRange(GetTotalMoveSpeed() * 1.3f + 40f);
            // The nearest-enemy search uses edge distance within 1.3 × move speed, without the
            // extra 40 units that the queued-target lookup allows.
            float best = GetTotalMoveSpeed() * 1.3f;
            if (target == null)
            {
                foreach (Creature enemy in GetUnitsById().Values)
                {
                    if (enemy.HasHealth() && IsValidTarget(enemy))
                    {
                        float distance = Vector2.Distance(Position, GetAnchorPosition(enemy)) - enemy.GetWidth() * 0.5f;
                        if (distance < best)
                        {
                            best = distance;
                            target = enemy;
                        }
                    }
                }
            }
            if (target != null)
            {
                // Only this direct creature hit runs damage modifiers, the assassin bonus and the
                // follow-ups. SpreadDamage and TryChainExplode take the modified damage.
                damage = ModifyIncomingDamage(target, damage);
                damage = ApplyAssassinBonus(target, damage);
                ApplyDamage(target, damage);
                ApplyHitEffects(target);
                SpawnPulse(GetAnchorPosition(target), false);
                SpreadDamage(GetAnchorPosition(target), damage, target);
                TryChainExplode(target, damage);
                TrySpawnRecurringStrike(target, damage);
                return;
            }
            Minion minion = FindNearestMinion(Position, GetTotalMoveSpeed() * 1.3f + 180f);
            if (minion != null)
            {
                minion.TakeDamage(damage);
                ApplyOnHitEffects(damage);
                SpawnPulse(minion.Position, false);
                return;
            }
            // The true argument is passed to FindNearestEnemy, which searches 180 units beyond 1.3
            // × move speed.
            KeyValuePair<int, Hero2>? enemyHero = FindNearestEnemy(Position, GetTotalMoveSpeed() * 1.3f + 180f, true);
            if (enemyHero.HasValue)
            {
                ApplyDrain(enemyHero.Value.Key, damage);
                SpawnPulse(enemyHero.Value.Value.Position, false);
                return;
            }
            int tileSize = MainGame.Instance().tileMap?.GetTileSize() ?? 300;
            GameContext nearest = null;
            float nearestDistance = GetTotalMoveSpeed() * 1.3f;
            foreach (GameContext cell in MainGame.Instance().Cells.Values)
            {
                if (HasAbility(cell))
                {
                    // Cell distance is measured from the hero to the tile center minus half a
                    // tile, which roughly measures to the tile edge.
                    float distance = Vector2.Distance(Position, cell.Position + new Vector2(tileSize / 2f, tileSize / 2f)) - tileSize * 0.5f;
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = cell;
                    }
                }
            }
            if (nearest != null)
            {
                ApplyMinionDamage(nearest, damage);
                SpawnPulse(nearest.Position + new Vector2(tileSize / 2f, tileSize / 2f), false);
            }
        }

        /// <summary>
        /// With ChainExplosion stacks, rolls for a second full-damage hit on a target that survived
        /// the first. The chance is 20% per stack, capped at 80% from four stacks on.
        /// </summary>
        private void TryChainExplode(Creature target, long damage)
        {
            int stacks = CountTrait(ItemTrait.ChainExplosion);
            if (stacks <= 0 || target == null || !target.HasHealth())
            {
                return;
            }
            // The method returns when the roll is at or above the chance. Example: 2 stacks give
            // 0.4, so rolls from 0.4 upward do nothing.
            if (MainGame.Instance().Rng.NextDouble() >= Math.Min(0.8, (double)(0.2f * stacks)))
            {
                return;
            }
            Vector2 targetPos = GetAnchorPosition(target);
            ApplyDamage(target, damage);
            ParticleSystem particles = MainGame.Instance().Particles();
            particles?.SpawnGlowingExplosionParticles(targetPos, 10, Color.White, 0.9f);
            particles?.SpawnShockwaveRing(targetPos, 160f, Color.White, 0.3f, 6f);
            FloatingText.Show($"{Localization.LocalizedText.ChainExplodeLabel()}{GetLevel()}", Localization.LocalizedText.ChainExplodeCaption(), targetPos + new Vector2(0f, -100f), Color.White, false, false, null, false, false, 1f, false, 0f);
        }

        /// <summary>
        /// Splashes part of the damage to up to four other live valid enemies within 180 units of
        /// the center. The source creature is excluded by reference.
        /// </summary>
        private void SpreadDamage(Vector2 center, long damage, Creature source)
        {
            if (ChainLevel <= 0)
            {
                return;
            }
            // The splash share is 30% per chain level, capped at 90%, with a floor of 1. Example:
            // level 2 on 500 damage gives 300.
            long splash = Math.Max(1L, (long)(damage * Math.Min(0.9, 0.3 * ChainLevel)));
            int hits = 0;
            foreach (Creature enemy in GetUnitsById().Values)
            {
                if (ReferenceEquals(enemy, source) || !enemy.HasHealth() || !IsValidTarget(enemy) || Vector2.Distance(center, GetAnchorPosition(enemy)) > 180f)
                {
                    continue;
                }
                ApplyDamage(enemy, splash);
                MainGame.Instance().Particles()?.SpawnCustomParticle(GetAnchorPosition(enemy), new Vector2(0f, -80f), 0.25f, CurrentColor(), 6f, 1f, 0f);
                // Stops after four hits. These are the first four enemies in dictionary
                // enumeration order, not the nearest four.
                if (++hits >= 4)
                {
                    break;
                }
            }
            if (hits > 0)
            {
                MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(center, 6, CurrentColor(), 0.7f);
            }
        }
    }
}
