/*
 * Runs the boss's per-frame attack state machines. One is a repeated fade, teleport and charge.
 * Another is a three-stage sweep that ends in rotating projectile rings, and the last is a timed
 * enrage barrage. Each update method adds deltaSeconds to shared static timers, reads its current
 * stage from a shared counter, and calls EndAttack when finished, so it expects that counter to be
 * zero when its attack starts. World positions are converted to tile cells and stored with a
 * remaining time in cellHeat, which DecayTimedCells counts down each frame, using it to slow and
 * shock the hero, and which IsCellTimed and GetCellColor expose for drawing. Damage goes through
 * ComputeScaledDamage and TryDamageTarget, and the arena helpers treat the playfield as a circle
 * centred on map.Origin2() with radius map.Zoom().
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Localization;
using Microsoft.Xna.Framework;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework.Graphics;

namespace Boss;

internal static partial class BossAttacks
{
    /// <summary>
    /// State machine keyed on burstCount. State 0 fades out over 0.5s and teleports, state 1 fades
    /// in over 0.4s, state 2 holds for 0.6s, and state 3 or higher is the dash itself. chargesLeft
    /// decides whether another teleport follows or the attack ends.
    /// </summary>
    private static void UpdateCharge(float deltaSeconds)
    {
        MainGame game = MainGame.Instance();
        Hero hero = game.Hero;
        phaseTimer += deltaSeconds;
        int phase = burstCount;
        switch (phase)
        {
            case 0:
            {
                // Linear fade from 1 to 0: at phaseTimer 0.25 the opacity is 0.5.
                GetBoss().Opacity = 1f - MathHelper.Clamp(phaseTimer / 0.5f, 0f, 1f);
                if (phaseTimer >= 0.5f)
                {
                    PlayDashImpact(GetBoss().Position);
                    // Without a hero the boss picks a spot around its own position and charges
                    // back toward where it stood.
                    Vector2 targetPosition = ((hero != null) ? hero.Position : GetBoss().Position);
                    float angle = (float)random.NextDouble() * MathF.PI * 2f;
                    // The spot is 1150 units from the target at a random angle. If that lands
                    // outside the arena, ClampToArena pulls it back to within map.Zoom() minus 320
                    // of the centre.
                    GetBoss().Position = ClampToArena(targetPosition + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 1150f, 320f);
                    GetBoss().ResetInterpolation();
                    chargeDirection = targetPosition - GetBoss().Position;
                    // A clamped spot can coincide with the target, and Normalize on a zero vector
                    // gives NaN, so +X is used instead.
                    if (chargeDirection.LengthSquared() < 1f)
                    {
                        chargeDirection = new Vector2(1f, 0f);
                    }
                    chargeDirection.Normalize();
                    // Overshoots the target by 700 but stops 250 short of the arena edge along the
                    // dash, never below 600. Example: 1000 to the hero and 1500 to the edge gives
                    // min(1700, 1250) = 1250.
                    chargeDistance = Math.Max(600f, Math.Min(Vector2.Distance(GetBoss().Position, targetPosition) + 700f, ComputeArenaExit(GetBoss().Position, chargeDirection) - 250f));
                    // Passing position plus direction makes the facing offset exactly
                    // chargeDirection.
                    SetFocusOffset(GetBoss().Position + chargeDirection);
                    PlayImplosionEffects(GetBoss().Position);
                    GetBoss().Presenter()?.Say(LocalizedText.BossChargeWindup(), 0.4f);
                    burstCount = 1;
                    phaseTimer = 0f;
                }
                break;
            }
            case 1:
            {
                GetBoss().Opacity = MathHelper.Clamp(phaseTimer / 0.4f, 0f, 1f);
                if (phaseTimer >= 0.4f)
                {
                    GetBoss().Opacity = 1f;
                    GetBoss().Presenter()?.Say(LocalizedText.BossChargeReady(), 0.6f);
                    burstCount = 2;
                    phaseTimer = 0f;
                }
                break;
            }
            case 2:
            {
                // Resets the per-dash fields. chargeProgress measures distance covered,
                // playerPushed allows one contact hit, and waveTimer spaces the side volleys.
                if (phaseTimer >= 0.6f)
                {
                    burstCount = 3;
                    chargeProgress = 0f;
                    playerPushed = false;
                    waveTimer = 0f;
                    GetBoss().Presenter()?.Say(LocalizedText.BossChargeReady(), 0.45f, true);
                    game.Particles()?.SpawnShockwaveRing(GetBoss().Position, 420f, AccentColor, 0.5f, 10f);
                }
                break;
            }
            default:
            {
                // 3000 units per second, so at 60 frames per second each step is 50 units.
                float step = 3000f * deltaSeconds;
                GetBoss().Position += chargeDirection * step;
                chargeProgress += step;
                waveTimer += step;
                // A loop rather than an if, so one volley is fired per 170 units even on long
                // frames. A 400-unit step fires two volleys and carries 60 over.
                while (waveTimer >= 170f)
                {
                    waveTimer -= 170f;
                    // side is chargeDirection rotated 90 degrees, and sign -1 and +1 fire one
                    // projectile to each flank.
                    Vector2 side = new Vector2(0f - chargeDirection.Y, chargeDirection.X);
                    long damage = ComputeScaledDamage(0.5);
                    for (int sign = -1; sign <= 1; sign += 2)
                    {
                        FireProjectile(GetBoss().Position, side * sign, 300f, BossProjectiles.ProjectileKind.Standard, damage, 3.2f, 20f);
                    }
                    game.Particles()?.SpawnParticles(GetBoss().Position, 2, LightColor, 0.7f);
                }
                // playerPushed is set even when TryDamageTarget refuses, so a blocked contact is
                // not retried during the same dash. Knockback and shake only follow a hit that
                // landed.
                if (!playerPushed && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, GetBoss().Position) < 340f)
                {
                    playerPushed = true;
                    if (TryDamageTarget(1.3, hero.Position))
                    {
                        hero.ApplyKnockback(chargeDirection, 300f);
                        game.Camera?.Shake(10f, 0.4f);
                    }
                }
                // The last step can overshoot chargeDistance by up to one step, so the position is
                // clamped with margin 280 before the next teleport or the end of the attack.
                if (chargeProgress >= chargeDistance)
                {
                    GetBoss().Position = ClampToArena(GetBoss().Position, 280f);
                    chargesLeft--;
                    if (chargesLeft > 0)
                    {
                        GetBoss().Presenter()?.Say(LocalizedText.BossChargeAgain(), 0.5f);
                        burstCount = 0;
                        phaseTimer = 0f;
                    }
                    else
                    {
                        GetBoss().Presenter()?.Hide();
                        FocusTarget();
                        EndAttack();
                    }
                }
                break;
            }
        }
    }

    /// <summary>
    /// Stages 0 to 2 each fire one burst at their trigger time, then advance after a short delay
    /// through BeginSweepStage. Stage 3 fires three rotating ring waves, a final shockwave at 1.8s,
    /// and ends at 2.1s.
    /// </summary>
    private static void UpdateSweepAttack(float deltaSeconds)
    {
        MainGame game = MainGame.Instance();
        Hero hero = game.Hero;
        stageElapsed += deltaSeconds;
        int stage = chainCount;
        if (stage == 0)
        {
            // Stages 0 and 1 mirror each other with fans offset -0.35 and +0.35 radians from the
            // hero. Stage 2 is wider, with radius 700 and 8 projectiles, and is centred on the
            // hero.
            TryTriggerBurst(0.3f, 640f, 0.85, 5, -0.35f);
            if (stageElapsed >= 0.55f)
            {
                BeginSweepStage(LocalizedText.BossSweepFirst(), 0.55f);
            }
            return;
        }
        if (stage == 1)
        {
            TryTriggerBurst(0.3f, 640f, 0.85, 5, 0.35f);
            if (stageElapsed >= 0.55f)
            {
                BeginSweepStage(LocalizedText.BossSweepSecond(), 0.6f);
            }
            return;
        }
        if (stage == 2)
        {
            TryTriggerBurst(0.35f, 700f, 1.1, 8, 0f);
            if (stageElapsed >= 0.6f)
            {
                BeginSweepStage(LocalizedText.BossSweepFinale(), 2.1f);
                // Prepares the wave index and a random base angle that stage 3 reads.
                StageIndex = 0;
                SpinAngle = (float)random.NextDouble() * MathF.PI * 2f;
            }
            return;
        }
        float[] waveTimes = new float[3] { 0.5f, 1f, 1.5f };
        // Catches up on several wave times if one frame jumps past them. The post-increment makes
        // each wave fire exactly once.
        while (StageIndex < waveTimes.Length && stageElapsed >= waveTimes[StageIndex])
        {
            int wave = StageIndex++;
            Vector2 center = GetBoss().Position;
            // Each wave's safe gap sits 0.9 radians further round than the previous one.
            float gapAngle = SpinAngle + (float)wave * 0.9f;
            long damage = ComputeScaledDamage(0.6);
            // The 22 spokes are about 0.286 radians apart. The 0.68-radian gap therefore skips two
            // or three of them, leaving a lane to escape through.
            for (int i = 0; i < 22; i++)
            {
                float angle = MathF.PI * 2f * (float)i / 22f;
                // WrapAngle folds the difference into [-π, π], so spokes near 0 and 2π compare
                // correctly with the gap.
                if (!(Math.Abs(MathHelper.WrapAngle(angle - gapAngle)) < 0.34f))
                {
                    Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                    // Projectiles spawn 240 units out. Speeds are 470, 520 and 570 for waves 0 to
                    // 2, and kinds alternate Light, Dark, Light.
                    FireProjectile(center + direction * 240f, direction, 470f + (float)wave * 50f, (wave % 2 == 0) ? BossProjectiles.ProjectileKind.Light : BossProjectiles.ProjectileKind.Dark, damage, 4.5f, 21f);
                }
            }
            game.Particles()?.SpawnNovaPulse(center, 560f, DarkColor, 32, 440f, 22, 0.9f);
            game.Camera?.Shake(5f, 0.2f);
        }
        // BeginSweepStage cleared stageTriggered on entering stage 3, so the flag is reused here
        // to make the shockwave fire once.
        if (!stageTriggered && stageElapsed >= 1.8f)
        {
            stageTriggered = true;
            if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, GetBoss().Position) < 720f)
            {
                TryDamageTarget(1.3, hero.Position);
            }
            game.Particles()?.SpawnMeteorShockwave(GetBoss().Position, 760f, DarkColor, new Color(60, 40, 20), 1.2f);
            game.Camera?.Shake(12f, 0.5f);
        }
        if (stageElapsed >= 2.1f)
        {
            EndAttack();
        }
    }

    /// <summary>
    /// Advances chainCount and restarts the stage clock. It also clears the one-shot flag, so the
    /// next stage's burst can fire.
    /// </summary>
    private static void BeginSweepStage(string line, float duration)
    {
        chainCount++;
        stageElapsed = 0f;
        stageTriggered = false;
        GetBoss().Presenter()?.Say(line, duration);
    }

    /// <summary>
    /// Fires at most once per stage, on the first frame with stageElapsed at or past triggerTime.
    /// It hits the hero only inside radius, then fires a projectile fan aimed at the hero plus
    /// angleOffset.
    /// </summary>
    private static void TryTriggerBurst(float triggerTime, float radius, double damageFactor, int projectileCount, float angleOffset)
    {
        if (!stageTriggered && !(stageElapsed < triggerTime))
        {
            stageTriggered = true;
            MainGame game = MainGame.Instance();
            Hero hero = game.Hero;
            Vector2 center = GetBoss().Position;
            game.Particles()?.SpawnShockwaveRing(center, radius, DarkColor, 0.45f, 9f);
            game.Camera?.Shake(6f, 0.2f);
            if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, center) < radius)
            {
                TryDamageTarget(damageFactor, hero.Position);
            }
            // With no hero, or the hero exactly at the centre, the fan aims along +X so Atan2 gets
            // a defined input.
            Vector2 toHero = ((hero != null) ? (hero.Position - center) : new Vector2(1f, 0f));
            if (toHero == Vector2.Zero)
            {
                toHero = new Vector2(1f, 0f);
            }
            float baseAngle = MathF.Atan2(toHero.Y, toHero.X) + angleOffset;
            long damage = ComputeScaledDamage(0.5);
            for (int i = 0; i < projectileCount; i++)
            {
                // The fan spans 1.1 radians centred on baseAngle. Five projectiles go out at
                // offsets -0.55, -0.275, 0, 0.275 and 0.55. Math.Max stops a count of 1 from
                // dividing by zero; that single projectile goes out at baseAngle - 0.55.
                float angle = baseAngle - 0.55f + 1.1f * (float)i / (float)Math.Max(1, projectileCount - 1);
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                FireProjectile(center + direction * 240f, direction, 520f, BossProjectiles.ProjectileKind.Standard, damage, 3f, 20f);
            }
        }
    }

    /// <summary>
    /// Phases follow ElapsedTime: barrage below 8s, a one-frame nova on crossing 8s, a taunt on
    /// crossing 8.5s, and the end at 11s.
    /// </summary>
    private static void UpdateEnrage(float deltaSeconds)
    {
        MainGame game = MainGame.Instance();
        Hero hero = game.Hero;
        if (ElapsedTime < 8f)
        {
            // Two opposite arms rotate at 1.5 radians per second and fire one pair every 0.11s.
            // The while loop catches up on long frames.
            SpinAngle += 1.5f * deltaSeconds;
            burstTimer += deltaSeconds;
            while (burstTimer >= 0.11f)
            {
                burstTimer -= 0.11f;
                long damage = ComputeScaledDamage(0.55);
                for (int arm = 0; arm < 2; arm++)
                {
                    float angle = SpinAngle + MathF.PI * (float)arm;
                    Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                    FireProjectile(GetBoss().Position + direction * 240f, direction, 330f, (arm == 0) ? BossProjectiles.ProjectileKind.Light : BossProjectiles.ProjectileKind.Dark, damage, 6.5f, 20f);
                }
            }
            spawnTimer -= deltaSeconds;
            if (spawnTimer <= 0f)
            {
                spawnTimer = 1.5f;
                // Cycles the radial burst pattern through indices 0 to 4.
                SpawnRadialBurst(StageIndex++ % 5);
            }
            homingTimer -= deltaSeconds;
            // Without a living hero the timer stays at or below zero, so the homing shot fires on
            // the first frame a target exists.
            if (homingTimer <= 0f && hero != null && !hero.IsDead())
            {
                homingTimer = 2.4f;
                FireProjectile(GetBoss().Position, hero.Position - GetBoss().Position, 300f, BossProjectiles.ProjectileKind.Homing, ComputeScaledDamage(1.0), 6f, 28f, 0.95f, true);
            }
            crystalSpawnTimer -= deltaSeconds;
            if (crystalSpawnTimer <= 0f)
            {
                crystalSpawnTimer = 0.9f;
                DungeonMap map = game.tileMap;
                float angle = (float)random.NextDouble() * MathF.PI * 2f;
                // The square root of a uniform value spreads motes evenly over the disc area of
                // radius 0.9 times Zoom, instead of clustering them at the centre.
                float distance = MathF.Sqrt((float)random.NextDouble()) * (float)map.Zoom() * 0.9f;
                EmberSpots.Add(new Mote
                {
                    Position = map.Origin2() + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance,
                    Brightness = 1f
                });
            }
        }
        else if (ElapsedTime - deltaSeconds < 8f)
        {
            // Reached only on the frame where ElapsedTime crosses 8, because the previous frame's
            // time was still below it.
            game.Particles()?.SpawnNovaPulse(GetBoss().Position, 1500f, AccentColor, 100, 600f, 70, 1.5f);
            game.Camera?.Shake(18f, 0.8f);
            GetBoss().Presenter()?.Say(LocalizedText.BossEnrageRoar(), 0.5f);
            SetBannerText(LocalizedText.BossEnrageBanner(), DarkColor, 2.5f);
        }
        else if (ElapsedTime - deltaSeconds < 8.5f && ElapsedTime >= 8.5f)
        {
            // True only on the frame crossing 8.5s, so the taunt plays once.
            GetBoss().Presenter()?.Say(LocalizedText.BossEnrageTaunt(), 2.5f);
        }
        if (ElapsedTime >= 11f)
        {
            EndAttack();
        }
    }

    /// <summary>
    /// Marks only in-bounds cells with tile value 0 that are absent from cellWeights. An existing
    /// longer timer is kept: with 1.2 remaining, a mark of 0.8 is ignored and a mark of 2.0
    /// replaces it.
    /// </summary>
    private static void MarkCell(Point cell, float duration)
    {
        DungeonMap map = MainGame.Instance().tileMap;
        if (cell.X >= 0 && cell.Y >= 0 && cell.X < map.Rows() && cell.Y < map.Columns() && map.Tiles[cell.X, cell.Y] == 0 && !cellWeights.ContainsKey(cell) && (!cellHeat.TryGetValue(cell, out var current) || !(current >= duration)))
        {
            cellHeat[cell] = duration;
        }
    }

    /// <summary>
    /// Truncating division sends coordinates between -tileSize and 0 to cell 0, not -1. MarkCell's
    /// bounds check rejects the rest.
    /// </summary>
    private static void MarkCellAt(Vector2 position, float duration)
    {
        float tileSize = MainGame.Instance().tileMap.TileSize();
        MarkCell(new Point((int)(position.X / tileSize), (int)(position.Y / tileSize)), duration);
    }

    /// <summary>
    /// The r² + 1 bound adds the near-corner cells. For radius 2, offset (2,1) passes with 5 ≤ 5,
    /// while (2,2) fails.
    /// </summary>
    private static void MarkDisc(Vector2 position, int radius, float duration)
    {
        float tileSize = MainGame.Instance().tileMap.TileSize();
        Point center = new Point((int)(position.X / tileSize), (int)(position.Y / tileSize));
        for (int dx = -radius; dx <= radius; dx++)
        {
            for (int dy = -radius; dy <= radius; dy++)
            {
                if (dx * dx + dy * dy <= radius * radius + 1)
                {
                    MarkCell(new Point(center.X + dx, center.Y + dy), duration);
                }
            }
        }
    }

    /// <summary>
    /// Tests each cell's centre, at index + 0.5 times tileSize, against the exact position, with
    /// both radii inclusive. The +1 on range covers tiles that are only partly inside outerRadius.
    /// </summary>
    private static void MarkRing(Vector2 position, float innerRadius, float outerRadius, float duration)
    {
        float tileSize = MainGame.Instance().tileMap.TileSize();
        int range = (int)(outerRadius / tileSize) + 1;
        Point center = new Point((int)(position.X / tileSize), (int)(position.Y / tileSize));
        for (int dx = -range; dx <= range; dx++)
        {
            for (int dy = -range; dy <= range; dy++)
            {
                float distance = Vector2.Distance(new Vector2((float)(center.X + dx + 0.5f) * tileSize, (float)(center.Y + dy + 0.5f) * tileSize), position);
                if (!(distance < innerRadius) && !(distance > outerRadius))
                {
                    MarkCell(new Point(center.X + dx, center.Y + dy), duration);
                }
            }
        }
    }

    /// <summary>
    /// Keys are copied into cellKeysBuffer first, because changing a Dictionary while enumerating
    /// it throws. After the countdown, a hero standing on a hot cell is slowed and shocked.
    /// </summary>
    private static void DecayTimedCells(float deltaSeconds)
    {
        if (cellHeat.Count == 0)
        {
            return;
        }
        MainGame game = MainGame.Instance();
        cellKeysBuffer.Clear();
        Hero hero;
        foreach (KeyValuePair<Point, float> entry in cellHeat)
        {
            cellKeysBuffer.Add(entry.Key);
        }
        foreach (Point cell in cellKeysBuffer)
        {
            float remaining = cellHeat[cell] - deltaSeconds;
            if (remaining <= 0f)
            {
                cellHeat.Remove(cell);
            }
            else
            {
                cellHeat[cell] = remaining;
            }
        }
        hero = game.Hero;
        if (hero != null && !hero.IsDead())
        {
            float tileSize = game.tileMap.TileSize();
            Point heroCell = new Point((int)(hero.AnchorPosition().X / tileSize), (int)(hero.AnchorPosition().Y / tileSize));
            if (cellHeat.ContainsKey(heroCell))
            {
                // scorchTimer is zeroed off-cell, so stepping onto a hot cell applies the effect
                // at once and then every 0.5s while the hero stays.
                scorchTimer -= deltaSeconds;
                if (scorchTimer <= 0f)
                {
                    scorchTimer = 0.5f;
                    hero.ApplySlow(0.4f, 0.7f);
                    hero.ApplyShock(ComputeScaledDamage(0.06), 1.5f);
                }
            }
            else
            {
                scorchTimer = 0f;
            }
        }
    }

    public static bool IsCellTimed(int x, int y)
    {
        return cellHeat.ContainsKey(new Point(x, y));
    }

    /// <summary>
    /// A cell absent from cellHeat reads remaining 0 and so fade 0.5. flicker ranges from 0.76 to
    /// 1.0 with a per-cell phase. fade dims cells in their last 0.9s: 0.45 remaining gives 0.75.
    /// </summary>
    public static Color GetCellColor(int x, int y)
    {
        cellHeat.TryGetValue(new Point(x, y), out var remaining);
        float seconds = (float)MainGame.Instance().Elapsed().TotalSeconds;
        float flicker = 0.88f + 0.12f * MathF.Sin(seconds * 4f + (float)x * 1.9f + (float)y * 2.6f);
        float fade = ((remaining < 0.9f) ? (0.5f + 0.5f * (remaining / 0.9f)) : 1f);
        float intensity = flicker * fade;
        return new Color((int)(225f * intensity), (int)(240f * intensity), (int)(255f * intensity));
    }

    /// <summary>
    /// Scales the boss's AttackPower, or FrameCount when there is no boss, by factor. The result is
    /// at least 1 and saturates at long.MaxValue, because the cast is only defined below 2^63.
    /// Example: 200 times 0.5 gives 100.
    /// </summary>
    private static long ComputeScaledDamage(double factor)
    {
        double baseDamage = ((GetBoss() != null) ? GetBoss().AttackPower : ((FrameCount > 0) ? FrameCount : 0));
        if (baseDamage <= 0.0)
        {
            return 1L;
        }
        double scaled = baseDamage * factor;
        if (!(scaled >= 9.2233720368547758E+18))
        {
            return (long)Math.Max(1.0, scaled);
        }
        return long.MaxValue;
    }

    /// <summary>
    /// IsEnraged makes this run once and stops it when no boss exists. It shows the banner, plays
    /// the spoken line only for one bossKind, attackMode and phaseState combination, and adds a
    /// bossKind-specific log message with a 0 entry in game.LogTimes.
    /// </summary>
    internal static void StartIntro()
    {
        if (IsEnraged || GetBoss() == null)
        {
            return;
        }
        MainGame game = MainGame.Instance();
        IsEnraged = true;
        game.Particles()?.SpawnNovaPulse(GetBoss().Position, 1100f, AccentColor, 90, 520f, 60, 1.4f);
        game.Camera?.Shake(14f, 0.6f);
        SetBannerText(bossNamePrefix + LocalizedText.BossEnragedSuffix(), AccentColor, 2.5f);
        if (bossKind == Quality.Ultra && attackMode == Layer.Middle && phaseState == default(Mood))
        {
            GetBoss().Presenter()?.Say(LocalizedText.BossEnragedLine(), 1.5f);
        }
        game.Messages.Add(bossKind switch
        {
            Quality.LowAlt => LocalizedText.EnragedLogLowAlt(),
            Quality.Medium => LocalizedText.EnragedLogMedium(),
            Quality.MediumAlt => LocalizedText.EnragedLogMediumAlt(),
            Quality.High => LocalizedText.EnragedLogHigh(),
            Quality.HighAlt => LocalizedText.EnragedLogHighAlt(),
            Quality.Ultra => LocalizedText.EnragedLogUltra(),
            _ => LocalizedText.EnragedLogDefault(),
        });
        game.LogTimes.Add(0f);
    }

    /// <summary>
    /// Returns whether damage landed, which UpdateCharge uses to gate knockback. It refuses when
    /// there is neither boss nor positive FrameCount, or when the hero is missing, dead or has an
    /// active effect. A landed hit may also spawn a storm arc and trigger life steal.
    /// </summary>
    private static bool TryDamageTarget(double factor, Vector2 impactPosition)
    {
        if (GetBoss() == null && FrameCount <= 0)
        {
            return false;
        }
        MainGame game = MainGame.Instance();
        Hero hero = game.Hero;
        if (hero == null || hero.IsDead() || hero.HasActiveEffect())
        {
            return false;
        }
        long damage = ComputeScaledDamage(factor);
        hero.TakeDamage(damage, GetBoss(), null);
        game.Particles()?.SpawnGlowingExplosionParticles(impactPosition, 8, AccentColor, 0.9f);
        if (bossKind == Quality.MediumAlt && GetBoss() != null)
        {
            SpawnStormArc(damage, hero.Position);
        }
        if (GetBoss() != null && GetBoss().LifeSteal > 0)
        {
            GetBoss().ApplyLifeSteal(damage);
        }
        return true;
    }

    public static void FlashDisc(Vector2 position, int radius, float duration)
    {
        MarkWarningRadius(position, radius, duration);
    }

    /// <summary>
    /// Goes through MarkDisc, so these cells enter cellHeat and slow and shock the hero in
    /// DecayTimedCells.
    /// </summary>
    public static void FlashDiscWide(Vector2 position, int radius, float duration)
    {
        MarkDisc(position, radius, duration);
    }

    public static void FlashDiscNarrow(Vector2 position, int radius, float duration)
    {
        MarkDangerRadius(position, radius, duration);
    }

    /// <summary>
    /// Sets the banner for 2.2s and floats the same text 600 units above the boss.
    /// </summary>
    private static void ShowBanner(string text, Color color)
    {
        SetBannerText(text, color, 2.2f);
        FloatingText.Spawn(LocalizedText.BossBannerTitle(), text, GetBoss().Position + new Vector2(0f, -600f), color, false, false, null, false, false, 2f, false, 0f);
    }

    /// <summary>
    /// Each call overwrites the previous banner, so only the latest text, colour and duration
    /// remain.
    /// </summary>
    private static void SetBannerText(string text, Color color, float duration)
    {
        bannerText = text;
        bannerColor = color;
        bannerTime = duration;
    }

    private static void FocusTarget()
    {
        Hero hero = MainGame.Instance().Hero;
        if (hero != null)
        {
            SetFocusOffset(hero.Position);
        }
    }

    private static void SetFocusOffset(Vector2 target)
    {
        // In isometric mode both points are projected first, so the facing follows the on-screen
        // direction rather than the world direction.
        Vector2 offset = (Camera.IsIsometric ? (Camera.Project(target.X, target.Y) - Camera.Project(GetBoss().Position.X, GetBoss().Position.Y)) : (target - GetBoss().Position));
        GetBoss().Presenter()?.FaceToward(offset);
    }

    /// <summary>
    /// Radial clamp into the arena circle. With Zoom 2000 and margin 320 the limit is 1680, so a
    /// point 2100 out is scaled by 0.8 toward the centre.
    /// </summary>
    private static Vector2 ClampToArena(Vector2 position, float margin)
    {
        DungeonMap map = MainGame.Instance().tileMap;
        Vector2 center = map.Origin2();
        float limit = (float)map.Zoom() - margin;
        Vector2 offset = position - center;
        float distance = offset.Length();
        if (!(distance <= limit))
        {
            return center + offset * (limit / distance);
        }
        return position;
    }

    /// <summary>
    /// Ray-circle intersection that solves |offset + t·direction| = radius for the forward root.
    /// This assumes a unit direction, which UpdateCharge normalizes first. Starting at the centre
    /// gives radius. A miss, or any result under 300, returns 300.
    /// </summary>
    private static float ComputeArenaExit(Vector2 start, Vector2 direction)
    {
        DungeonMap map = MainGame.Instance().tileMap;
        Vector2 offset = start - map.Origin2();
        float radius = (float)map.Zoom();
        float along = Vector2.Dot(offset, direction);
        float outside = offset.LengthSquared() - radius * radius;
        float discriminant = along * along - outside;
        if (discriminant <= 0f)
        {
            return 300f;
        }
        return Math.Max(300f, 0f - along + MathF.Sqrt(discriminant));
    }

    private static Vector2 ToScreen(Vector2 position)
    {
        // Outside isometric mode, world and screen coordinates are the same.
        if (!Camera.IsIsometric)
        {
            return position;
        }
        return Camera.Project(position.X, position.Y);
    }
}
