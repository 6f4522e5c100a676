/*
 * Runs the caster's per-frame visuals, dash, repositioning, targeting and timer upkeep. Tick
 * drives each frame: it counts status and cooldown timers down, ages the afterimage particles in
 * SparkEffects, calls EmitTrail to add new ones and refills the dash charges that Teleport spends.
 * SpawnTrail and EmitTrail both append to SparkEffects and cap it at 32 entries. Draw and
 * DrawTrails only read state and add lights or sprites. AcquireTarget and ChaseNearestTarget
 * choose an enemy first, then fall back to buildings, hazards or other targets.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class Caster
{
    internal void Draw(LightRenderer lights)
    {
        // Draws nothing when no renderer is given or the caster is dead. Otherwise a base light is
        // always added, and each active state then adds one more light.
        if (lights == null || IsDead2()) { return; }
        lights.AddLight(Position, 1800f, Color.Lerp(GetHeroColor(), Color.White, 0.55f), 1f);
        if (GameSession.GetInstance().CanPlace)
        {
            // Two sines at different rates make the aura radius wobble between about 0.92 and 1.08
            // times AuraRadius.
            float scale = 1f + 0.05f * MathF.Sin(pulsePhase * 3.1f) + 0.03f * MathF.Sin(pulsePhase * 7.7f);
            lights.AddLight(Position, AuraRadius * scale, new Color(255, 205, 140), 1f);
        }
        // AfterglowEnd is compared with pulsePhase, so the gap is the afterglow's remaining
        // seconds. With 0.175 s left, fade is 0.5 and the intensity is 0.25, so the light dies out
        // quadratically.
        float afterglow = AfterglowEnd - pulsePhase;
        if (afterglow > 0f)
        {
            float fade = afterglow / 0.35f;
            lights.AddLight(Position, 900f, new Color(255, 240, 215), fade * fade);
        }
        // Intensity grows with the square of BurnLevel. A level of 0.5 gives 0.45 × 0.25 = 0.1125.
        if (BurnLevel > 0f) { lights.AddLight(Position, 700f, new Color(255, 70, 55), 0.45f * BurnLevel * BurnLevel); }
        if (FireTimer > 0f) { lights.AddLight(Position, 1100f, new Color(255, 130, 40), 0.8f + 0.2f * MathF.Sin(pulsePhase * 11f)); }
        // Teleport sets MarkTimer to 0.55, the same divisor used here, so this light fades
        // linearly from full strength to zero over the mark.
        if (MarkTimer > 0f) { lights.AddLight(Position, 1000f, new Color(190, 120, 255), MathHelper.Clamp(MarkTimer / 0.55f, 0f, 1f)); }
        if (GameSession.GetInstance().HasBossLevelFive()) { lights.AddLight(Position, 900f, AuraTint, BetaFactor + 0.1f * MathF.Sin(pulsePhase * 2.2f)); }
        if (ChillTimer2 > 0f) { lights.AddLight(Position, 900f, ChillColor, 0.7f); }
        if (VoidTimer > 0f) { lights.AddLight(VoidCenter, VoidRadius * 1.6f, new Color(120, 60, 200), 0.85f); }
        if (LockedTarget != null && LockedTarget.IsAlive()) { lights.AddLight(GetPosition(LockedTarget), 500f, AuraTint, 0.8f); }
        if (FlashTimer > 0f) { lights.AddLight(Position, ChainRange, new Color(255, 225, 120), 1f); }
        if (HasEchoFlag) { lights.AddLight(Position, 1100f, new Color(255, 200, 90), 0.5f); }
        if (HasPaladinFlag && ChargeAmount > 300f)
        {
            // Charge is scaled against 3000. At 1500 the charge is 0.5, giving radius 1050 and
            // intensity 0.625. Nothing shows at 300 or below.
            float charge = ChargeAmount / 3000f;
            lights.AddLight(Position, 500f + 1100f * charge, new Color(140, 210, 255), 0.25f + 0.75f * charge);
        }
        // Each extra arrow widens the light by 80. Three arrows give radius 860.
        if (ArrowTally > 0) { lights.AddLight(Position, 700f + 80f * (ArrowTally - 1), new Color(120, 220, 255), 0.35f); }
        // Intensity runs from 0.5 to 1 according to storedDamage / (spawn ticks × BetaFactor),
        // clamped to 0..1. Math.Max(1, …) keeps the divisor at least 1, and the ratio is 0 when
        // GetSpawnTicks is 0.
        if (BurnTimer > 0f) { lights.AddLight(Position, 900f, new Color(255, 140, 60), 0.5f + 0.5f * MathHelper.Clamp(GetSpawnTicks() > 0L ? storedDamage / Math.Max(1f, GetSpawnTicks() * BetaFactor) : 0f, 0f, 1f)); }
        if (FrostTimer3 > 0f) { lights.AddLight(Position, 1300f, new Color(255, 110, 30), 0.85f); }
        if (ArcTimer > 0f) { lights.AddLight(ArcCenter, ChainRange, ArcColor, 0.8f); }
        if (PoisonTimer > 0f) { lights.AddLight(PoisonCenter, 900f, new Color(90, 200, 80), 0.6f); }
        if (FrostTimer2 > 0f) { lights.AddLight(Position, 1100f, ArcaneColor, 0.8f); }
        // Projectile lights stop after 40, however many projectiles exist.
        int lit = 0;
        foreach (ProjectileData projectile in projectiles)
        {
            lights.AddLight(projectile.Position, 320f * projectile.Scale, projectile.Tint ?? new Color(140, 235, 170), 0.9f);
            if (++lit >= 40) { break; }
        }
        if (ExplosionTally > 0)
        {
            // Places ExplosionTally + 1 lights evenly on a 240-unit circle rotated by OrbitPhase.
            // A tally of 2 gives three lights 120° apart.
            int count = ExplosionTally + 1;
            for (int i = 0; i < count; i++)
            {
                float angle = OrbitPhase + MathHelper.TwoPi * i / count;
                Vector2 point = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 240f;
                lights.AddLight(point, 300f, GetHeroColor(), 0.9f);
            }
        }
    }

    /// <summary>
    /// Renders afterimage particles in two styles. Particles with IsVisible set come from
    /// EmitTrail. They drift along Velocity with four offset ghosts, a tinted core and a white
    /// flash. The rest come from SpawnTrail and use a cyan/magenta split.
    /// </summary>
    internal static void DrawTrails(SpriteBatch spriteBatch, List<SpriteParticle> particles, float scale)
    {
        foreach (SpriteParticle particle in particles)
        {
            if (particle.Sprite == null || particle.Sprite.IsDisposed) { continue; }
            // Both spawners set Scale equal to Speed, and Tick subtracts dt from Scale, so life
            // falls from 1 to 0. For example, Speed 0.5 and Scale 0.25 give life 0.5.
            float life = particle.Scale / particle.Speed;
            Vector2 drawPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(particle.Position.X, particle.Position.Y) : particle.Position;
            float size = scale;
            if (particle.IsVisible)
            {
                float age = 1f - life;
                // Quadratic ease-out: at age 0.5 the ease is 0.75, so the ghost has moved three
                // quarters of Velocity from its spawn point.
                float ease = 1f - (1f - age) * (1f - age);
                Vector2 pos = particle.Position + particle.Velocity * ease;
                Vector2 dp = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(pos.X, pos.Y) : pos;
                // The ghost shrinks from 1.06× to 0.94× the scale as it ages.
                float ws = size * (1.06f - 0.12f * age);
                Color wt = Color.Lerp(particle.Tint, Color.White, 0.35f);
                float wa = 0.16f * life;
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp + new Vector2(-4f, 0f), ws, particle.Tint * wa, 1f);
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp + new Vector2(4f, 0f), ws, particle.Tint * wa, 1f);
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp + new Vector2(0f, -4f), ws, particle.Tint * wa, 1f);
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp + new Vector2(0f, 4f), ws, particle.Tint * wa, 1f);
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp, ws, wt * (0.85f * life), 1f);
                // The white flash fades with life cubed, so it is only strong in the first
                // moments.
                AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, dp, ws, Color.White * (0.5f * life * life * life), 1f);
                continue;
            }
            // The split offset widens from 3 to 14 pixels as life falls. SpawnTrail stores each
            // particle's position along the dash in Lifetime, so the rim colour shades from cyan
            // at the start to magenta at the end.
            float fr = 3f + 11f * (1f - life);
            Color rim = Color.Lerp(new Color(60, 235, 255), new Color(255, 70, 210), particle.Lifetime);
            AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, drawPos + new Vector2(-fr, 0f), size, new Color(0, 220, 255) * (0.35f * life), 1f);
            AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, drawPos + new Vector2(fr, 0f), size, new Color(255, 40, 130) * (0.35f * life), 1f);
            AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, drawPos, size, rim * (0.55f * life), 1f);
            AnimatedSprite.DrawFrame(spriteBatch, particle.Sprite, particle.Layer, particle.Frame, drawPos, size, Color.White * (0.3f * life * life), 1f);
        }
    }

    private void Teleport(Vector2 direction, TileMap map)
    {
        // A dash needs an active layout, a living caster and at least one charge.
        if (!GameSession.GetInstance().HasActiveLayout() || IsDead2()) { return; }
        if (Charges <= 0) { return; }
        Charges--;
        // The recharge timer is only started when it is not already running, so spending a second
        // charge does not reset a recharge already under way.
        if (RecoverTimer <= 0f) { RecoverTimer = ComputeReviveDelay(); }
        RecoilTimer = 1f;
        if (direction != Vector2.Zero)
        {
            // Under either projection the input direction is in screen space and is converted to
            // grid space. With no input, the dash heads toward TargetPoint instead.
            direction = (IsoGrid.ExternalProjectorEnabled || IsoGrid.IsometricEnabled) ? IsoGrid.ScreenToGrid(direction) : direction;
        }
        else
        {
            direction = TargetPoint - Position;
        }
        // Falls back to (0, 1) so that Normalize is never handed a zero vector.
        if (direction == Vector2.Zero) { direction = new Vector2(0f, 1f); }
        direction.Normalize();
        EchoTimer = 0.35f + BetaFactor * CountTrait(ItemTrait.PhaseCloak);
        MarkTimer = 0.55f;
        FadeOutTimer = 0.35f;
        Vector2 posStart = Position;
        Vector2 dist = Position;
        // Eight steps of 37.5 units give a 300-unit dash. Each step goes through SlideAlongWalls
        // from the previous step's result, so collision is handled along the path rather than only
        // at the end point.
        for (int step = 0; step < 8; step++)
        {
            dist = SlideAlongWalls(map, dist + direction * 37.5f);
        }
        Position = dist;
        // Anchor moves with the caster. The queued target and pending effects are dropped so no
        // earlier order runs from the new spot.
        Anchor = dist;
        queuedTarget = null;
        pendingEffects?.Clear();
        ParticleSystem parts = GameSession.GetInstance().GetParticleSystem();
        Color col = new Color(190, 120, 255);
        if (CountTrait(ItemTrait.PhaseCloak) > 0)
        {
            // PhaseCloak hits every live, targetable enemy within 140 units of the dash segment.
            // The enemy's projection onto the segment is clamped to the segment. For example, an
            // enemy 100 units to the side of the path's middle is hit, but one 150 units away is
            // not.
            Vector2 seg = Position - posStart;
            float segLen = seg.Length();
            // A blocked dash that moved 1 unit or less skips the sweep, which also avoids dividing
            // by a near-zero length.
            if (segLen > 1f)
            {
                Vector2 segDir = seg / segLen;
                long hitTick = GetCriticalDamage();
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy)) { continue; }
                    Vector2 bp = GetPosition(enemy);
                    float along = MathHelper.Clamp(Vector2.Dot(bp - posStart, segDir), 0f, segLen);
                    if (Vector2.Distance(posStart + segDir * along, bp) > 140f) { continue; }
                    ApplyHitDamage(enemy, hitTick);
                    parts?.SpawnGlowingExplosionParticles(bp, 8, col, 0.9f);
                }
            }
        }
        int blastCount = CountTrait(ItemTrait.NovaDash);
        if (blastCount > 0)
        {
            // NovaDash deals the critical damage multiplied by the trait count, never less than 1,
            // in a 1000-unit area at the arrival point.
            DamageInArea(Position, 1000f, Math.Max(1L, GetCriticalDamage() * blastCount), 0f, GameSession.GetInstance().Grid, 14);
            SpawnBlastWave(Position, 1000f, col);
            string costText = StringTable.TeleportCostLabel() + GetLevel().ToString();
            FloatingTextManager.Show(costText, StringTable.TeleportCostTag(), Position + new Vector2(0f, -190f), col, false, false, null, false, false, 1.5f, false, 0f);
        }
        if (CountTrait(ItemTrait.Afterimage) > 0)
        {
            // Afterimage pulls every live, targetable enemy within 900 units of the departure
            // point back toward that point. It also starts a 2-second CurseTimer there.
            CurseTimer = 2f;
            CursePosition = posStart;
            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (!enemy.IsAlive() || !IsTargetable(enemy)) { continue; }
                if (Vector2.Distance(posStart, GetPosition(enemy)) > 900f) { continue; }
                GameSession.GetInstance().MoveActorTo(enemy, posStart, 2f);
            }
            parts?.SpawnShockwaveRing(posStart, 600f, col, 0.6f, 10f);
            parts?.SpawnGlowingSpiralParticles(posStart, 12, col, 1.4f);
            string quakeText = StringTable.BlinkQuakeLabel() + GetLevel().ToString();
            FloatingTextManager.Show(quakeText, StringTable.BlinkQuakeTag(), posStart + new Vector2(0f, -150f), col, false, false, null, false, false, 1f, false, 0f);
        }
        if (parts != null)
        {
            // A perpendicular vector spreads three tracer lanes 60 units apart. Only the centre
            // lane is white.
            Vector2 back = new Vector2(-direction.Y, direction.X);
            for (int lane = -1; lane <= 1; lane++)
            {
                Vector2 start = posStart + back * 60f * lane;
                parts.SpawnTracerLine(start, start + direction * 270f, lane == 0 ? Color.White : col, 14);
            }
            // Puts particles at the 1/4, 2/4 and 3/4 points of the dash, each thrown backward
            // against the travel direction.
            Vector2 stepv = (Position - posStart) / 4f;
            for (int step = 1; step < 4; step++)
            {
                parts.SpawnCustomParticle(posStart + stepv * step, -direction * 220f, 0.25f, Color.Lerp(col, Color.White, 0.35f), 9f, 1f, 0f);
            }
            parts.SpawnGlowingExplosionParticles(posStart, 10, col, 0.9f);
            parts.SpawnGlowingExplosionParticles(Position, 14, col, 1.1f);
        }
        SpawnTrail(posStart, Position);
        SoundEffect sound = GameSession.GetInstance().EffectHost?.Effect19();
        // The sound is played positioned relative to the camera centre, with a range of 5000.
        if (sound != null) { AudioManager.PlaySoundAt(sound, 1f, Position, GameSession.GetInstance().Camera2.GetCenter(), 5000f); }
    }

    private void SpawnTrail(Vector2 from, Vector2 to)
    {
        float distance = Vector2.Distance(from, to);
        // Dashes shorter than 40 units leave no afterimages.
        if (distance < 40f) { return; }
        GameSession.GetInstance().ActiveDialog2?.SendBurst(from, to);
        (Texture2D sprite, FrameTextureCache frames, int frame) = Appearance.GetFrameInfo();
        if (sprite == null || frames == null) { return; }
        // One afterimage per 45 units, clamped to between 4 and 10. A 300-unit dash gives 6.
        int count = Math.Clamp((int)(distance / 45f), 4, 10);
        for (int i = 0; i < count; i++)
        {
            // t = (i + 1)/(count + 1) leaves out both endpoints. Life grows from about 0.31 to
            // 0.57 along the path, so the images near the arrival point last longest.
            float t = (i + 1f) / (count + 1f);
            float life = 0.26f + 0.36f * t;
            SparkEffects.Add(new SpriteParticle
            {
                Position = Vector2.Lerp(from, to, t),
                Scale = life,
                Speed = life,
                Lifetime = t,
                Sprite = sprite,
                Layer = frames,
                Frame = frame,
            });
        }
        // Trims the oldest entries from the front so at most 32 afterimages exist.
        if (SparkEffects.Count > 32)
        {
            SparkEffects.RemoveRange(0, SparkEffects.Count - 32);
        }
    }

    private void EmitTrail(float dt)
    {
        // Afterimages are only made while the caster's animation plays and no external projector
        // is on.
        if (!GameSession.GetInstance().HasActiveLayout() || IsDead2()) { return; }
        if (IsoGrid.ExternalProjectorEnabled) { return; }
        if (!Appearance.IsPlaying)
        {
            // Clearing the interval and setting LastFrame to -1 means the first frame of the next
            // animation emits at once.
            ScanTimer2 = 0f;
            LastFrame = -1;
            return;
        }
        ScanTimer2 -= dt;
        if (ScanTimer2 > 0f) { return; }
        // Emits at most once every 0.03 s.
        ScanTimer2 = 0.03f;
        (Texture2D sprite, FrameTextureCache frames, int frame) = Appearance.GetFrameInfo();
        if (sprite == null || frames == null) { return; }
        // Skips unless the caster has moved at least 3 units (9 is 3 squared) or the animation
        // frame has changed.
        if (!(Vector2.DistanceSquared(Position, LastTrailPosition) >= 9f) && frame == LastFrame) { return; }
        LastTrailPosition = Position;
        LastFrame = frame;
        Vector2 drift = GetLastMoveDirection();
        // Ghosts drift opposite to the last move direction. They drift toward (0, 1) when the
        // caster has barely moved.
        drift = drift.LengthSquared() > 0.001f ? -Vector2.Normalize(drift) : new Vector2(0f, 1f);
        SparkEffects.Add(new SpriteParticle
        {
            Position = Position,
            Scale = KnockbackDuration,
            Speed = KnockbackDuration,
            Lifetime = 0f,
            Sprite = sprite,
            Layer = frames,
            Frame = frame,
            IsVisible = true,
            Tint = GetHeroColor(),
            Velocity = drift * 44f,
        });
        // The same 32-entry cap as SpawnTrail, removing the oldest first.
        if (SparkEffects.Count > 32)
        {
            SparkEffects.RemoveRange(0, SparkEffects.Count - 32);
        }
    }

    /// <summary>
    /// Moves the caster and its Anchor instantly, with bursts at both ends. It clears queued
    /// movement, aiming and the retarget delay, so targeting re-plans on its next call.
    /// </summary>
    public void Relocate(Vector2 target)
    {
        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
        particles?.SpawnExplosionParticles(Position, 12, new Color(120, 205, 255), 0.6f);
        Position = target;
        Anchor = target;
        queuedTarget = null;
        pendingEffects?.Clear();
        IsAiming = false;
        RetargetTimer = 0f;
        if (particles == null) { return; }
        particles.SpawnExplosionParticles(target, 12, new Color(120, 205, 255), 0.6f);
    }

    private void JumpToAnchor()
    {
        Building caster = GetCaster();
        // Only jumps while the building returned by GetCaster exists and has health. The
        // destination comes from HeroPosition for that building.
        if (caster == null || !caster.HasHealth()) { return; }
        Vector2 target = GameSession.GetInstance().HeroPosition(caster);
        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
        particles?.SpawnExplosionParticles(Position, 12, new Color(120, 205, 255), 0.6f);
        Position = target;
        Anchor = target;
        queuedTarget = null;
        pendingEffects?.Clear();
        IsAiming = false;
        RetargetTimer = 0f;
        if (particles == null) { return; }
        particles.SpawnExplosionParticles(target, 12, new Color(120, 205, 255), 0.6f);
    }

    /// <summary>
    /// Targets the nearest live, targetable enemy closer than ChainRange. If none is found, it
    /// targets an auto-team building, preferring an anchor kind over a nearer building. With
    /// neither, it hands off to TrackNearestTarget.
    /// </summary>
    private void AcquireTarget(List<Enemy> enemies, float dt)
    {
        RetargetTimer -= dt;
        Enemy nearest = null;
        float nearestDistance = ChainRange;
        foreach (Enemy enemy in enemies)
        {
            if (enemy == null || !enemy.IsAlive() || !IsTargetable(enemy)) { continue; }
            float distance = Vector2.Distance(Position, GetPosition(enemy));
            if (distance < nearestDistance)
            {
                nearestDistance = distance;
                nearest = enemy;
            }
        }

        if (nearest != null)
        {
            Vector2 targetPosition = GetPosition(nearest);
            float reach = CanUseAbilities() ? ComputeReachRadius() : GetTotalPower();
            // The enemy's Level × 0.5 is subtracted from the distance, so bigger enemies are
            // reachable from further away. For example, at distance 520 with level 40, the gap of
            // 500 is compared with reach.
            if (Vector2.Distance(Position, targetPosition) - nearest.Level * 0.5f <= reach)
            {
                queuedTarget = null;
                PreviewMove(targetPosition);
                TryAttackAt(targetPosition);
            }
            else
            {
                // Out of reach, the enemy's position is only queued, and no move is issued here.
                queuedTarget = targetPosition;
            }
            RetargetTimer = 0f;
            return;
        }

        Building closest = null;
        Building preferred = null;
        float closestDistanceSq = float.MaxValue;
        float preferredDistanceSq = float.MaxValue;
        foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
        {
            if (building == null || !building.HasHealth() || !AutoBuilder.IsAutoTeam(building.Group)) { continue; }
            float distanceSq = Vector2.DistanceSquared(Position, building.Position);
            if (distanceSq < closestDistanceSq)
            {
                closestDistanceSq = distanceSq;
                closest = building;
            }
            if (building.Kind == StringTable.AnchorKind() && distanceSq < preferredDistanceSq)
            {
                preferredDistanceSq = distanceSq;
                preferred = building;
            }
        }
        if (preferred != null)
        {
            closest = preferred;
        }
        if (closest == null)
        {
            TrackNearestTarget(enemies);
            return;
        }
        // Tile size falls back to 300 without a grid. The attack point is offset half a tile from
        // the building's Position.
        int tileSize = GameSession.GetInstance().Grid?.GetTileSize() ?? 300;
        Vector2 center = closest.Position + new Vector2(tileSize / 2f, tileSize / 2f);
        float range = IsNotSupportClass() ? GetTotalPower() * 1.3f : ScaledDamage();
        // Half a tile is subtracted, so the reach is measured to the building's edge rather than
        // its centre.
        if (Vector2.Distance(Position, center) - tileSize * 0.5f <= range)
        {
            queuedTarget = null;
            pendingEffects?.Clear();
            PreviewMove(center);
            TryAttackAt(center);
            return;
        }
        // Re-pathing is throttled. A new move target is set only when the 1.5 s retarget delay has
        // run out or nothing is queued. RetargetTimer is decremented at the top of this method.
        if (RetargetTimer <= 0f || !queuedTarget.HasValue)
        {
            SetMoveTarget(center);
            RetargetTimer = 1.5f;
        }
    }

    private void ChaseNearestTarget(List<Enemy> enemies)
    {
        // Does nothing while dead, locked out or mid-animation.
        if (IsDead2() || LockoutTimer > 0f || Appearance.IsPlaying) { return; }
        float reach = ComputeReachRadius();
        Enemy nearest = null;
        // Starting the search at reach means only enemies whose gap (distance minus half their
        // level) is inside reach count.
        float nearestGap = reach;
        foreach (Enemy enemy in enemies)
        {
            if (enemy == null || !enemy.IsAlive() || !IsTargetable(enemy)) { continue; }
            float gap = Vector2.Distance(Position, GetPosition(enemy)) - enemy.Level * 0.5f;
            if (gap < nearestGap)
            {
                nearestGap = gap;
                nearest = enemy;
            }
        }
        if (nearest != null)
        {
            TryAttackAt(GetPosition(nearest));
            return;
        }
        // Falls back to a hazard, then to the closest other target, both searched within reach +
        // 100.
        Hero hazard = FindNearestHazard(Position, reach + 100f);
        if (hazard != null)
        {
            TryAttackAt(hazard.Position);
            return;
        }
        KeyValuePair<int, HeroActor>? closest = FindClosestTarget(Position, reach + 100f);
        if (closest.HasValue)
        {
            TryAttackAt(closest.Value.Value.Position);
        }
    }

    /// <summary>
    /// Timers only count down while positive. Where a value goes with a timer, that value is
    /// cleared on the frame the timer crosses zero.
    /// </summary>
    private void Tick(float dt)
    {
        if (StaggerTimer > 0f)
        {
            StaggerTimer -= dt;
            if (StaggerTimer <= 0f)
            {
                StaggerValue = 0f;
            }
        }

        if (FreezeTimer > 0f)
        {
            FreezeTimer -= dt;
            if (FreezeTimer <= 0f)
            {
                FreezeValue = 0f;
            }
        }

        if (ShockedTimer > 0f)
        {
            ShockedTimer -= dt;
            if (ShockedTimer <= 0f)
            {
                ShockedValue = 0f;
            }
        }

        if (DivineTimer > 0f)
        {
            DivineTimer -= dt;
            if (DivineTimer <= 0f)
            {
                // When DivineTimer expires, any pending stored charge is released before
                // DivineBank is reset to 0.
                if (HasPendingRelease)
                {
                    ReleaseStoredCharge();
                }

                DivineBank = 0L;
            }
        }

        pulsePhase += dt;
        Tick2(dt);
        if (BoostTimer > 0f)
        {
            BoostTimer -= dt;
        }

        if (ComboTimer > 0f)
        {
            ComboTimer -= dt;
            if (ComboTimer <= 0f)
            {
                ComboCount = 0;
            }
        }

        if (BurstTimer > 0f)
        {
            BurstTimer -= dt;
            if (BurstTimer <= 0f)
            {
                BurstCount = 0;
            }
        }

        if (StackTimer > 0f)
        {
            StackTimer -= dt;
            if (StackTimer <= 0f)
            {
                StackCount = 0;
            }
        }

        if (InvulnTimer > 0f)
        {
            InvulnTimer -= dt;
        }

        if (FlashTimer > 0f)
        {
            FlashTimer -= dt;
        }

        if (RecoverTimer > 0f)
        {
            RecoverTimer -= dt;
        }

        if (EchoTimer > 0f)
        {
            EchoTimer -= dt;
        }

        if (MarkTimer > 0f)
        {
            MarkTimer -= dt;
        }

        if (FadeOutTimer > 0f)
        {
            FadeOutTimer -= dt;
        }

        // Walks backward so RemoveAt does not skip entries. The changed particle is written back
        // into the list so the new Scale is kept.
        for (int i = SparkEffects.Count - 1; i >= 0; i--)
        {
            SpriteParticle particle = SparkEffects[i];
            particle.Scale -= dt;
            if (particle.Scale <= 0f)
            {
                SparkEffects.RemoveAt(i);
            }
            else
            {
                SparkEffects[i] = particle;
            }
        }

        // EmitTrail runs after the aging pass, so a newly added afterimage is not aged on its
        // first frame.
        EmitTrail(dt);
        if (PulseTimer > 0f)
        {
            PulseTimer -= dt;
        }

        if (DecayTimer > 0f)
        {
            DecayTimer -= dt;
        }

        if (EchoTimer2 > 0f)
        {
            EchoTimer2 -= dt;
        }

        if (ReflectTimer > 0f)
        {
            ReflectTimer -= dt;
        }

        if (CloakTimer > 0f)
        {
            CloakTimer -= dt;
        }

        if (CurseTimer > 0f)
        {
            CurseTimer -= dt;
        }

        if (RecoilTimer > 0f)
        {
            RecoilTimer -= dt;
        }

        if (SlowTimer > 0f)
        {
            SlowTimer -= dt;
        }

        if (BlindTimer > 0f)
        {
            BlindTimer -= dt;
        }

        if (DrainTimer > 0f)
        {
            DrainTimer -= dt;
            if (DrainTimer <= 0f)
            {
                DrainStacks = 0;
            }
        }

        if (DrainReserve > 0L)
        {
            // Drains 2% of the spawn ticks per second, at least 1 per frame and never more than
            // the reserve. For example, 1000 ticks at dt 0.016 computes 0.32, which truncates to 0
            // and is raised to 1.
            long drained = Math.Max(1L, (long)((float)GetSpawnTicks() * 0.02f * dt));
            drained = Math.Min(drained, DrainReserve);
            DrainReserve -= drained;
            DivineBank = Math.Max(0L, DivineBank - drained);
        }

        // One base charge plus one for each DoubleDash trait. Any surplus above that is clipped.
        int maxCharges = 1 + CountTrait(ItemTrait.DoubleDash);
        if (Charges > maxCharges)
        {
            Charges = maxCharges;
        }

        // Restores one charge each time the recharge timer expires, and restarts the timer only
        // while still below the maximum. With a maximum of 3 and 1 charge, this takes two full
        // delays.
        if (Charges < maxCharges && RecoverTimer <= 0f)
        {
            Charges++;
            if (Charges < maxCharges)
            {
                RecoverTimer = ComputeReviveDelay();
            }
        }

        UpdateAbilities(dt);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public bool IsActive()
    {
        // True while ActiveTimer is above zero.
        return ActiveTimer > 0f;
    }
}
