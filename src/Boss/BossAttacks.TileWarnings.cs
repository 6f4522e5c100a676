/*
 * Runs a set of timed boss attacks, each advanced once per frame with the frame delta and keyed
 * off the shared ElapsedTime to aim, fire once on a threshold frame and finally call EndAttack.
 * Queue and Plan methods place hazards in shared lists or arrays, and matching Update methods
 * count them down and detonate them. Two per-tile maps keyed by tile coordinate hold remaining
 * seconds: cellWeights for warnings and cellDensity for danger, which is never placed on a warned
 * tile. UpdateDangerTiles decays the danger map and slows the hero standing in it.
 * GetBackgroundTint, IsTileDangerous and GetDangerTileColor expose this state to drawing.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Gameplay;

namespace Boss
{
    internal static partial class BossAttacks
    {
        // ===================== Expanding pillar ring =====================
        private static void UpdatePillarRing(float ba) { var bb = MainGame.Instance(); if (ElapsedTime < 1.25f) return;
            // The ring radius grows by 1500 per second and is capped at tileMap.Zoom(), so at 60
            // fps it gains about 25 per frame; the attack ends once it reaches that cap.
            float bc=bb.tileMap.Zoom(); accumulator=Math.Min(bc,accumulator+1500f*ba); var bd=bb.Particles(); var be=bb.Hero;
            // Five rays leave arenaCenter at the angles in rowOffsets, and bh is the ring front on
            // each ray.
            for(int bf=0;bf<5;bf++){var bg=new Vector2(MathF.Cos(rowOffsets[bf]),MathF.Sin(rowOffsets[bf]));var bh=arenaCenter+bg*accumulator;bd?.SpawnGlowingExplosionParticles(bh,2,MainColor,0.8f);
            // rowScales holds each ray's radius at its last pillar, so a ray last marked at 900
            // gets its next pillar once the front reaches 1350.
            if(accumulator-rowScales[bf]>=450f){rowScales[bf]=accumulator;bd?.SpawnDivinePillar(bh,14,MainColor,AccentColor,430f,48f);bd?.SpawnFireNova(bh,220f,30);}
            // bj is the hero's distance along the ray and bk the sideways distance, taken from the
            // 2D cross product with the unit ray. The hero is hit inside the band (accumulator -
            // ShockwaveRadius, accumulator] and within 150 sideways. pillarHitLanded limits the
            // whole attack to one hit across all five rays.
            if(!pillarHitLanded&&be!=null&&!be.IsDead()){var bi=be.Position-arenaCenter;float bj=Vector2.Dot(bi,bg);float bk=Math.Abs(bi.X*bg.Y-bi.Y*bg.X);if(bj>accumulator-ShockwaveRadius&&bj<=accumulator&&bk<150f){pillarHitLanded=true;TryDamageTarget(1.2,be.Position);}}}
            // Camera shake uses SlowFactor as its second argument before the attack ends.
            if(accumulator>=bc){bb.Camera?.Shake(8f,SlowFactor);EndAttack();} }
        // ===================== Seeker charge sweep =====================
        private static void UpdateSeekerCharge(float ba) { var bb = MainGame.Instance(); var be = bb.Hero; if (ElapsedTime < PulseScale)
            { if (be != null && !be.IsDead()) { var bd = be.Position - BossCreature().Position; if (bd != Vector2.Zero) { bd.Normalize(); sweepDirection = bd; } } SetFocusOffset(BossCreature().Position + sweepDirection); return; }
            // ElapsedTime - ba < PulseScale while ElapsedTime >= PulseScale holds only on the
            // frame that crosses the aim phase, so the shout, the nova and the reset of sweepReach
            // to 400 happen once. Before that, sweepDirection tracks the hero and keeps its last
            // value when the hero stands on the boss.
            if (ElapsedTime - ba < PulseScale) { BossCreature().ActiveSprite()?.ShowText(Localization.LocalizedText.SeekerChargeShout(), 1.7f, false); bb.Particles()?.SpawnFireNova(BossCreature().Position + sweepDirection * 450f, 300f, 40); bb.Camera?.Shake(8f, 0.4f); sweepReach = 400f; }
            // The while loop catches up after long frames, firing one volley per 0.12 s owed. Each
            // volley holds two shots spread randomly within ±0.5·OrbitUnlockTime radians of the
            // sweep and spawned ShockwaveRadius out from the boss.
            volleyTimer -= ba; while (volleyTimer <= 0f)
            { volleyTimer += 0.12f; for (int bf=0; bf<2; bf++) { float bg = ((float)random.NextDouble() * 2 - 1)*0.5f*OrbitUnlockTime; float bh = MathF.Atan2(sweepDirection.Y,sweepDirection.X); var bi = new Vector2(MathF.Cos(bh+bg),MathF.Sin(bh+bg)); BossProjectiles.Fire(BossCreature().Position + bi*ShockwaveRadius, bi, LungeDistance, ScreenOverlay.ProjectileSide.Standard, ComputeScaledDamage(0.45), 2.4210527f, 26f, 0, 0, 0f, 0f, false) ;}}
            // The warning strip extends 1400 per second up to 2300, marking one tile every 150
            // units for 4.5 s. For example, from 400 with a 0.1 s frame only 400 is marked, and
            // the next frame starts from 540.
            float bd2 = Math.Min(2300f, sweepReach + 1400f * ba); for (float l = sweepReach; l < bd2; l += 150f) MarkWarningAt(BossCreature().Position + sweepDirection * l, 4.5f); sweepReach = bd2;
            // The hero takes damage at most once per SlowFactor seconds, when within 2300 and
            // within 0.5 rad of the sweep. The clamp keeps Acos inside [-1, 1], and bl > 1 avoids
            // dividing by a near-zero length. Burn follows only when TryDamageTarget reports a
            // hit.
            sweepHitTimer -= ba; if (sweepHitTimer <= 0f && be != null && !be.IsDead()) { sweepHitTimer = SlowFactor; var bk = be.Position - BossCreature().Position; float bl = bk.Length(); if (bl > 1f && bl < 2300f && MathF.Acos(MathHelper.Clamp(Vector2.Dot(bk / bl, sweepDirection), -1f, 1f)) < 0.5f && TryDamageTarget(0.5, be.Position)) be.ApplyBurn(ComputeScaledDamage(0.12), 4f); }
            if (ElapsedTime >= 2.6f) EndAttack(); }
        // ===================== Hazard zones =====================
        private static void QueueHazardZones(Vector2 ba) { var bh = MainGame.Instance().tileMap; var bb = bh.Origin2(); float bc = bh.Zoom() * PulseScale; for (int bd = 0; bd < 6; bd++)
            { float be = (float)random.NextDouble() * MathF.PI * 2, bf = MathF.Sqrt((float)random.NextDouble()) * bc; flakes.Add(new Flake { Position = bb + new Vector2(MathF.Cos(be),MathF.Sin(be)) * bf, Size = PulseScale + bd * 0.25f, Frame = 1 + random.Next(2) }); }
            // Alongside six zones spread evenly over a disc of radius Zoom·PulseScale around the
            // arena origin (the sqrt keeps the spread uniform), one more goes at the given point.
            // Size is a countdown in seconds, staggered by 0.25 s, and Frame is the warning radius
            // in tiles.
            flakes.Add(new Flake { Position = ba, Size = FanWidth, Frame = 2 }); }
        /// <summary>
        /// Counts every zone down and detonates it at zero; this does nothing while the list is
        /// empty.
        /// </summary>
        private static void UpdateHazardZones(float ba) { if (flakes.Count == 0) return; var bb = MainGame.Instance();
            // Iterating backwards lets RemoveAt drop expired zones without skipping the next
            // element.
            for (int bc = flakes.Count - 1; bc >= 0; bc--)
            { var bd = flakes[bc]; bd.Size -= ba;
              // The decremented copy must be stored back into the list, or the countdown would not
              // persist.
              if (bd.Size > 0f) flakes[bc] = bd;
              else { MarkWarningRadius(bd.Position, bd.Frame, 8f); bb.Particles()?.SpawnFireNova(bd.Position, 300f + bd.Frame * 120f, 40); bb.Particles()?.SpawnDivinePillar(bd.Position, 16, MainColor, AccentColor, ShockwaveRadius, 60f); bb.Camera?.Shake(5f, 0.2f); flakes.RemoveAt(bc); } } }
        // ===================== Dive strike =====================
        private static void UpdatePhaseStates(float ba) { var bb = MainGame.Instance(); switch (diveStage)
            { case Tint.Plain: diveElapsed += ba; BossCreature().FallHeight = 400f * Ease(diveElapsed/0.8f);
              // The rise eases FallHeight from 0 to 400 over 0.8 s. The boss then flies toward the
              // arena origin while staying airborne.
              if (diveElapsed >= 0.8f) { diveStage = Tint.PlainAlt; diveTarget = bb.tileMap.Origin2(); BossCreature().ActiveSprite()?.ShowText(Localization.LocalizedText.DiveStartShout(),0.8f,true); } break;
              case Tint.PlainAlt: BossCreature().FallHeight = 400f;
                var be = diveTarget - BossCreature().Position;
                // The boss moves at 630 per second and stops steering once within 60 of the
                // target.
                if (be.Length() > 60f) { be.Normalize(); BossCreature().Position += be * (630f * ba); SetFocusOffset(BossCreature().Position + be); }
                strikeTimer -= ba;
                // A strike is placed every 0.18 s while strikesRemaining is above zero.
                if (strikesRemaining > 0 && strikeTimer <= 0f)
                { strikeTimer = 0.18f; strikesRemaining--; var bc = bb.tileMap.Origin2(); float bd = bb.tileMap.Zoom() * PulseScale; var bh = bb.Hero;
                  Vector2 bj;
                  // Every strike that leaves the remaining count divisible by 3 lands 120 to
                  // 120+SafeRadius from a living hero. Starting from 6, the strikes at 3 and 0
                  // track the hero. All others fall uniformly in the arena disc.
                  if (strikesRemaining % 3 == 0 && bh != null && !bh.IsDead()) { float bi = (float)random.NextDouble()*MathF.PI*2; bj = ClampToArena(bh.Position + new Vector2(MathF.Cos(bi),MathF.Sin(bi))*(120f+(float)random.NextDouble()*SafeRadius), MinChaseDistance); }
                  else { float bk = (float)random.NextDouble() * MathF.PI * 2; bj = bc + new Vector2(MathF.Cos(bk),MathF.Sin(bk)) * (MathF.Sqrt((float)random.NextDouble())*bd); }
                  hazards.Add(new Spark { Position = bj, Life = 0.95f, IsFlipped = true });
                  // After the last strike the timer becomes 1.3 s, which is the pause before the
                  // descent.
                  strikeTimer = strikesRemaining == 0 ? 1.3f : strikeTimer;
                }
                // Descent begins only when no strikes remain and that pause has run out.
                if (strikesRemaining == 0 && strikeTimer <= 0f) { diveStage = Tint.Bright; diveElapsed = 0f; BossCreature().ActiveSprite()?.ShowText(Localization.LocalizedText.DiveEndShout(),0.8f,false); } break;
              // The descent mirrors the rise, taking FallHeight from 400 back to 0 over 0.8 s.
              case Tint.Bright: diveElapsed += ba; BossCreature().FallHeight = 400f * (1f - Ease(diveElapsed/0.8f));
                // Landing zeroes the height, clears the shout and warns a radius-1 tile block for
                // 5 s.
                if (diveElapsed >= 0.8f) { BossCreature().FallHeight = 0f; BossCreature().ActiveSprite()?.ClearText(); bb.Particles()?.SpawnMeteorShockwave(BossCreature().Position,700f,MainColor,new Color(90,30,15),1.3f); bb.Camera?.Shake(12f,0.5f); MarkWarningRadius(BossCreature().Position,1,5f); EndAttack(); }
                break; } }
        // ===================== Crystal cage =====================
        private static void UpdateCrystalCage(float ba) { var bb = MainGame.Instance(); var be = bb.Hero; if (ElapsedTime < 0.63f && be != null && !be.IsDead()) cageTarget = be.Position;
            // cageTarget follows the hero until 0.63 s and then freezes, leaving a visible gap
            // before it closes at SweepOffset.
            if (ElapsedTime < SweepOffset) { SetFocusOffset(cageTarget); return; }
            // This block runs once, on the frame that crosses SweepOffset.
            if (ElapsedTime - ba < SweepOffset)
            { var bf = bb.Particles(); bf?.SpawnImplosion(cageTarget, ShockwaveRadius, 30, LightColor); bf?.SpawnDivinePillar(cageTarget, 20, MainColor, LightColor, 500f, 70f);
              // The hero is caught only within 280 of the frozen point, and root, burn and cage
              // effects follow only a successful damage call.
              if (be != null && !be.IsDead() && Vector2.Distance(be.Position, cageTarget) < 280f && TryDamageTarget(0.8, be.Position))
              { be.ApplyRoot(ChargeTime); be.ApplyBurn(ComputeScaledDamage(0.15), 5f); bf?.SpawnCrystalCage(be.Position, ChargeTime, MainColor, 10, 48f, 90f); Gameplay.Ui.FloatingText.Show(Localization.LocalizedText.CageTitle(), Localization.LocalizedText.CageSubtitle(), be.Position + new Vector2(0, -160f), MainColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f); } }
            // The attack ends at about 1.35 s whether or not anything was hit.
            if (ElapsedTime >= 1.3499999f) EndAttack(); }
        // ===================== Shockwave burst =====================
        private static void UpdateShockwaveBurst(float ba) { var bb = MainGame.Instance(); if (ElapsedTime < ShockThreshold) return;
            // Both burst records are added once, on the frame that crosses ShockThreshold. They
            // differ only in Age, 0 and -350, so the second trails the first for whatever consumes
            // PendingBursts.
            if (ElapsedTime - ba < ShockThreshold)
            { var bc = BossCreature().Position; bb.Particles()?.SpawnMeteorShockwave(bc, 800f, MainColor, new Color(90, 30, 15), ChargeTime); bb.Camera?.Shake(15f, 0.55f);
              PendingBursts.Add(new Drop { Position = bc, Age = 0f, Speed = 2200f, IsFalling = true });
              PendingBursts.Add(new Drop { Position = bc, Age = -350f, Speed = 2200f, IsFalling = true }); }
            if (ElapsedTime >= SlamThreshold) EndAttack(); }
        // ===================== Aura pulses =====================
        private static void UpdateAuraPulses(float ba) { var bb = MainGame.Instance(); if (ElapsedTime < FanWidth) return;
            // && binds tighter than ||, so this fires a giant shot on each of the two frames
            // crossing 1.6 s and 2.6 s. The shot aims at the hero or along +X when there is none.
            if (ElapsedTime - ba < 1.6f && ElapsedTime >= 1.6f || ElapsedTime - ba < 2.6f && ElapsedTime >= 2.6f)
            { var bc = bb.Hero; Vector2 bd = bc != null ? bc.Position - BossCreature().Position : new Vector2(1, 0); BossProjectiles.Fire(BossCreature().Position, bd, HitRadius, ScreenOverlay.ProjectileSide.Giant, ComputeScaledDamage(1.0), 6f, 30f, 0, 0, OrbitUnlockTime, 0f, true); }
            // Every 0.09 s, three shots 120° apart leave 300 from the boss. timer advances the
            // phase 0.42 rad per volley, so the arms spiral: 0, 2.09 and 4.19 rad, then 0.42, 2.51
            // and 4.61 rad.
            SpareTimer -= ba; while (SpareTimer <= 0f)
            { SpareTimer += 0.09f; for (int be = 0; be < 3; be++) { float bf = timer + MathF.PI * 2 * be / 3; var bg = new Vector2(MathF.Cos(bf),MathF.Sin(bf)); BossProjectiles.Fire(BossCreature().Position + bg*300f, bg, 480f, ScreenOverlay.ProjectileSide.Standard, ComputeScaledDamage(0.6), 6f, 22f, 0, 0, 0f, 0f, false); } timer += 0.42f; }
            // Spawns one minion near ba, unless there is no boss or ten are already listed in
            // ActiveBolts.
            if (ElapsedTime >= 3.4f) { BossCreature().ActiveSprite()?.ClearText(); EndAttack(); } }
        private static void SpawnSummon(Vector2 ba) { if (BossCreature() == null || ActiveBolts.Count >= 10) return; var bg = MainGame.Instance();
            // The position jitters up to ±160 per axis before ClampToArena. Health is 1.5% of the
            // boss maximum and at least 1, so a boss with 10000 gets 150, and speed is the boss's
            // ×1.35 rounded.
            Vector2 bb = ClampToArena(ba + new Vector2(random.Next(-160, 161), random.Next(-160, 161)), 200f); var bc = Math.Max(1L, (long)(BossCreature().MaxHealth * 0.015)); var bd = ComputeScaledDamage(0.35); int be = (int)Math.Round(BossCreature().MoveSpeed * 1.35);
            // Only a non-null spawn is tracked, but the spawn effects play either way.
            var bf = bg.Enemies.Spawn(bb, bc, be, bd, -1, 190); if (bf != null) ActiveBolts.Add(bf); bg.Particles()?.SpawnImplosion(bb, 180f, 10, LightColor); bg.Particles()?.SpawnGlowingExplosionParticles(bb, 4, FlashColor, HalfwayMark); }
        // ===================== Nova pulses with summons =====================
        private static void UpdateBurstThresholds() { float[] ba = { 0.45f, OrbitUnlockTime, 1.25f };
            // NovaStage indexes the next threshold. The while loop lets one long frame pass
            // several thresholds, each still pulsing and summoning.
            while (NovaStage < ba.Length && ElapsedTime >= ba[NovaStage])
            { NovaStage++; var bd = MainGame.Instance(); bd.Particles()?.SpawnNovaPulse(BossCreature().Position, ShockwaveRadius, LightColor, 24, SafeRadius, 18, 0.8f); bd.Camera?.Shake(4f, 0.2f);
              // Enraged pulses summon three minions and others two, each subject to the cap of
              // ten.
              int bb = IsEnraged ? 3 : 2; for (int bc = 0; bc < bb; bc++) SpawnSummon(BossCreature().Position); }
            if (ElapsedTime >= NovaScale) EndAttack(); }
        // ===================== Orb strikes =====================
        private static void QueueOrbPattern(Vector2 ba) { Vector2 bb = ba - BossCreature().Position; float bc = bb.Length(); Vector2 bd = bc > 1f ? bb / bc : new Vector2(1, 0); Vector2 be = new Vector2(-bd.Y, bd.X); float bf = bc + LargeRadius;
            // Eight orbs run from 350 out to the target distance plus LargeRadius in seven equal
            // steps, alternating 220 to 340 to either side of the line. Fuses start at
            // ShockThreshold and grow 0.14 s per step, so they go off outward in order. The line
            // falls back to +X when the target is within 1 of the boss.
            for (int bg = 0; bg < 8; bg++) { float bh = 350f + (bf - 350f) * bg / 7f; float bi = (bg % 2 == 0 ? 1f : -1f) * (220f + (float)random.NextDouble() * 120f); EmberSpots.Add(new Mote { Position = ClampToArena(BossCreature().Position + bd * bh + be * bi, 200f), Brightness = ShockThreshold + bg * 0.14f }); }
            // Two more orbs land 140 to 140+HitRadius around the target, with fuses of 1 and
            // 1+SlowFactor seconds.
            for (int bk = 0; bk < 2; bk++) { float bl = (float)random.NextDouble()*MathF.PI*2; EmberSpots.Add(new Mote { Position = ClampToArena(ba + new Vector2(MathF.Cos(bl),MathF.Sin(bl))*(140f+(float)random.NextDouble()*HitRadius), 200f), Brightness = 1f + bk * SlowFactor }); } }
        /// <summary>
        /// Counts every orb down, and iterates backwards so RemoveAt is safe. A surviving orb's
        /// copy is written back so its fuse and IsLit keep their values.
        /// </summary>
        private static void UpdateOrbs(float ba) { if (EmberSpots.Count == 0) return; var bb = MainGame.Instance(); var bc = bb.Particles();
            for (int bd = EmberSpots.Count - 1; bd >= 0; bd--) { var be = EmberSpots[bd]; be.Brightness -= ba;
                // IsLit makes the upward glow a one-time cue when 0.25 s remain.
                if (!be.IsLit && be.Brightness <= 0.25f) { be.IsLit = true; bc?.SpawnGlowingUpwardParticles(be.Position, 6, FlashColor, ArcSpread); }
                if (be.Brightness <= 0f)
                { bc?.SpawnLightningArc(be.Position + new Vector2(ShockwaveRadius, -1100f), be.Position, FlashColor, NovaScale); bc?.SpawnLightningArc(be.Position + new Vector2(-260f, -900f), be.Position, Color.White, 1f);
                  // Slow follows only a successful hit within MinChaseDistance, and the orb is
                  // removed in the same frame it strikes.
                  bc?.SpawnNovaPulse(be.Position, HitRadius, FlashColor, 24, SafeRadius, 16, 0.8f); bb.Camera?.Shake(5f, 0.2f); var bf = bb.Hero; if (bf != null && !bf.IsDead() && Vector2.Distance(bf.Position, be.Position) < MinChaseDistance && TryDamageTarget(1.0, bf.Position)) bf.ApplySlow(0.4f, ArcSpread); EmberSpots.RemoveAt(bd); }
                else EmberSpots[bd] = be; } }
        // ===================== Crystal slam =====================
        private static void UpdateCrystalSlam(float ba) { var bb = MainGame.Instance(); var be = bb.Hero; if (ElapsedTime < 0.6f && be != null && !be.IsDead()) safeZone = be.Position;
            // safeZone tracks the hero until 0.6 s, then holds for 0.4 s so the hero can leave
            // before it closes at 1 s.
            if (ElapsedTime < 1f) { SetFocusOffset(safeZone); return; }
            // This runs once on the 1 s crossing frame, also covering a radius-2 tile area with
            // danger for 8 s.
            if (ElapsedTime - ba < 1f)
            { var bc = bb.Particles(); bc?.SpawnImplosion(safeZone, ShockwaveRadius, 26, slamColor); bc?.SpawnShockwaveRing(safeZone, ShockwaveRadius, slamColor, 0.5f, 10f); MarkDangerRadius(safeZone, 2, 8f);
              // Root, cage and floating text need the hero within 300 and a successful damage
              // call.
              if (be != null && !be.IsDead() && Vector2.Distance(be.Position, safeZone) < 300f && TryDamageTarget(0.7, be.Position))
              { be.ApplyRoot(1.6f); bc?.SpawnCrystalCage(be.Position, 1.6f, slamColor, 10, 48f, 90f); Gameplay.Ui.FloatingText.Show(Localization.LocalizedText.SlamTitle(), Localization.LocalizedText.SlamSubtitle(), be.Position + new Vector2(0, -160f), slamColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f); } }
            if (ElapsedTime >= 1.3f) EndAttack(); }
        // ===================== Dash attack =====================
        private static void UpdateDashAttack(float ba) { var bb = MainGame.Instance(); var be = bb.Hero;
            // While winding up, the aim is recomputed every frame toward the hero, or along +X
            // when there is none.
            if (!isDashing)
            { windupTimer += ba; Vector2 bc = be != null ? be.Position : BossCreature().Position + new Vector2(1, 0); Vector2 bd = bc - BossCreature().Position; float bf = bd.Length(); windDirection = bf > 1f ? bd / bf : new Vector2(1, 0);
              // The dash overshoots the hero by ShockwaveRadius but stops at least 220 short of
              // the arena exit along that line.
              dashLength = Math.Min(bf + ShockwaveRadius, ComputeArenaExit(BossCreature().Position, windDirection) - 220f); SetFocusOffset(bc);
              // After 0.5 s of windup the dash commits, and the hit flag and distance counters are
              // reset for it.
              if (windupTimer < 0.5f) return; isDashing = true; dashHitLanded = false; dashTravelled = 0f; trailDistance = 0f; BossCreature().ActiveSprite()?.ShowText(Localization.LocalizedText.DashShout(), 0.5f, true); return; }
            // The final step is trimmed so dashTravelled lands exactly on dashLength, which the
            // end test relies on.
            float bg = ChargeSpeed * ba; if (dashTravelled + bg > dashLength) bg = dashLength - dashTravelled; BossCreature().Position += windDirection * bg; dashTravelled += bg; SetFocusOffset(BossCreature().Position + windDirection);
            // One trail burst is spawned per ArcMinRadius travelled, and the remainder carries
            // into later frames.
            trailDistance += bg; while (trailDistance >= ArcMinRadius) { trailDistance -= ArcMinRadius; bb.Particles()?.SpawnGlowingExplosionParticles(BossCreature().Position, 2, FlashColor, HalfwayMark); }
            // dashHitLanded allows one contact check per dash. Knockback and shake need
            // TryDamageTarget to succeed.
            if (!dashHitLanded && be != null && !be.IsDead() && Vector2.Distance(be.Position, BossCreature().Position) < HitRadius)
            { dashHitLanded = true; if (TryDamageTarget(0.9, be.Position)) { be.ApplyKnockback(windDirection, SafeRadius); bb.Camera?.Shake(9f, 0.3f); } }
            if (dashTravelled >= dashLength) { dashesRemaining--; bb.Particles()?.SpawnNovaPulse(BossCreature().Position, SafeRadius, FlashColor, 20, 360f, 14, HalfwayMark);
              // When dashes remain, the state returns to windup with a fresh timer, so each dash
              // re-aims.
              if (dashesRemaining <= 0) { BossCreature().ActiveSprite()?.ClearText(); EndAttack(); } else { isDashing = false; windupTimer = 0f; BossCreature().ActiveSprite()?.ShowText(Localization.LocalizedText.DashRepeatShout(), 0.5f, false); } } }
        // ===================== Lightning lanes =====================
        private static void PlanLightningLanes(Vector2 ba) { var bm = MainGame.Instance().tileMap; var bb = bm.Origin2(); float bc = bm.Zoom();
            // Lanes are spread over the arena: five when enraged, four otherwise.
            laneCount = IsEnraged ? 5 : 4;
            for (int bd = 0; bd < laneCount; bd++)
            { float be = (float)random.NextDouble()*MathF.PI*2; Vector2 bf = ClampToArena(ba + new Vector2(MathF.Cos(be),MathF.Sin(be))*((float)random.NextDouble()*550f), MinChaseDistance);
              // The lane angles are spaced evenly around the circle, each with up to 0.5 rad of
              // random jitter.
              float bg = MathF.PI*2*bd/laneCount + (float)random.NextDouble()*0.5f; var bh = new Vector2(MathF.Cos(bg),MathF.Sin(bg));
              // This solves |bi + t·bh| = bc for t with bh a unit vector, giving the lane's two
              // crossings of the arena circle of radius Zoom around the origin. With the anchor at
              // the centre and bc 1000, bj is 0 and bl is 1000. When there is no real root, bc
              // stands in for the half-length.
              Vector2 bi = bf - bb; float bj = Vector2.Dot(bi,bh); float bk = bj*bj - (bi.LengthSquared()-bc*bc); float bl = bk>0f?MathF.Sqrt(bk):bc;
              // rowPositions and rowVelocities hold the two chord endpoints, not a position and a
              // velocity.
              rowPositions[bd] = bf + bh*(-bj-bl); rowVelocities[bd] = bf + bh*(-bj+bl); } }
        private static void UpdateLightningLanes(float ba) { var bb = MainGame.Instance(); if (ElapsedTime < 1.3f) return;
            // All lanes strike together, once, on the 1.3 s crossing frame.
            if (ElapsedTime - ba < 1.3f)
            { var bc = bb.Particles(); bb.Camera?.Shake(10f, 0.4f); var bd = bb.Hero;
              for (int be = 0; be < laneCount; be++)
              { bc?.SpawnLightningArc(rowPositions[be], rowVelocities[be], FlashColor, 1.6f); bc?.SpawnLightningArc(rowPositions[be], rowVelocities[be], Color.White, PulseScale);
                if (bd != null && !bd.IsDead()) { Vector2 bf = rowVelocities[be] - rowPositions[be]; float bg = bf.Length();
                  // Clamping the projection to [0, bg] gives the closest point on the segment, not
                  // on the infinite line.
                  if (bg >= 1f) { Vector2 bh = bf/bg; float bi = MathHelper.Clamp(Vector2.Dot(bd.Position - rowPositions[be], bh), 0f, bg);
                    // The break after a successful hit stops the loop, so the hero takes at most
                    // one lane's damage.
                    if (Vector2.Distance(rowPositions[be] + bh*bi, bd.Position) < ArcMinRadius && TryDamageTarget(1.1, bd.Position)) { bd.ApplySlow(0.5f, NovaScale); break; } } } } }
            if (ElapsedTime >= 1.8f) EndAttack(); }
        // ===================== Leap =====================
        private static void UpdateBossMovement() { var bb = MainGame.Instance(); float bc = ElapsedTime / 1.25f; float be = MathHelper.Clamp((bc - 0.25f) / 0.55f, 0f, 1f);
            // Time is normalised to 1.25 s, and movement spans 25% to 80% of it. At t = 0.656 s,
            // bc is 0.525 and be is 0.5: the boss is midway at peak height ImplosionRadius.
            BossCreature().Position = Vector2.Lerp(shieldPoint, pullPoint, be); BossCreature().FallHeight = MathF.Sin(be * MathF.PI) * ImplosionRadius; SetFocusOffset(pullPoint);
            if (!leapLanded && be >= 1f)
            { leapLanded = true; BossCreature().FallHeight = 0f; darknessTimer = 7f; Vector2 bd = BossCreature().Position; var bf = bb.Particles();
              bf?.SpawnImplosion(bd, LargeRadius, 60, LightColor); bf?.SpawnNovaPulse(bd, 700f, LightColor, 40, ShockwaveRadius, 26, 1f); bb.Camera?.Shake(9f, 0.4f);
              Gameplay.Ui.FloatingText.Show(Localization.LocalizedText.LeapTitle(), Localization.LocalizedText.LeapSubtitle(), bd + new Vector2(0, -400f), LightColor, false, false, (Texture2D)null, false, false, 1.8f, false, 0f); var bh = bb.Hero;
              Vector2 bg = bh != null ? bh.Position - bd : new Vector2(1, 0);
              // Three heavy shots leave along the same direction, with the third Fire argument
              // rising 60 per shot; only the first passes true as the last argument.
              for (int bi = 0; bi < 3; bi++)
              { BossProjectiles.Fire(bd, bg, ProjectileOffset + bi*60f, ScreenOverlay.ProjectileSide.Heavy, ComputeScaledDamage(0.8), 6f, 26f, 0, 0, 0.8f, 0f, bi == 0); } }
            if (bc >= 1f) EndAttack(); }
        /// <summary>Background tint while an attack darkens the arena; null otherwise.</summary>
        public static Microsoft.Xna.Framework.Color? GetBackgroundTint()
        { if (darknessTimer > 0f) { var ba = new Microsoft.Xna.Framework.Color(9, 7, 20); return darknessTimer >= 1f ? ba : Microsoft.Xna.Framework.Color.Lerp(new Microsoft.Xna.Framework.Color(30, 24, 46), ba, darknessTimer); }
          // Darkness takes priority. With at least 1 s left it is flat (9,7,20), and in its last
          // second it lerps back from (30,24,46) by the remaining time, halfway at 0.5 s.
          if (IsActive() && bossKind == Quality.HighAlt)
            return IsPhaseTwo ? new Microsoft.Xna.Framework.Color(30, 8, 12) : new Microsoft.Xna.Framework.Color(34, 16, 18);
          // This pattern fades in over 0.6 s, holds until 8 s and then fades back over 1 s.
          if (IsActive() && bossKind == Quality.Ultra && attackMode == Layer.MiddleAlt && currentPattern == Tile.Cedar)
          { var bb = new Microsoft.Xna.Framework.Color(16, 10, 26); var bc = new Microsoft.Xna.Framework.Color(30, 24, 46);
            if (ElapsedTime < 0.6f) return Microsoft.Xna.Framework.Color.Lerp(bc, bb, ElapsedTime / 0.6f);
            if (ElapsedTime < 8f) return bb;
            return Microsoft.Xna.Framework.Color.Lerp(bb, bc, Microsoft.Xna.Framework.MathHelper.Clamp(ElapsedTime - 8f, 0f, 1f)); }
          // null means no attack is overriding the background.
          return null; }

        // ===================== Danger tiles =====================
        private static void MarkTileDanger(Microsoft.Xna.Framework.Point ba, float bb)
        { var bc = MainGame.Instance().tileMap;
          // X is checked against Rows and Y against Columns, matching the Tiles[X, Y] index order.
          if (ba.X < 0 || ba.Y < 0 || ba.X >= bc.Rows() || ba.Y >= bc.Columns()) return;
          // Only tiles whose Tiles value is 0 can be marked.
          if (bc.Tiles[ba.X, ba.Y] != 0) return;
          // A tile already carrying a warning never gains danger.
          if (cellWeights.ContainsKey(ba)) return;
          // An existing longer duration is kept, so re-marking can extend a tile's duration but
          // never shorten it.
          if (cellDensity.TryGetValue(ba, out float bd) && bd >= bb) return;
          cellDensity[ba] = bb; }
        /// <summary>
        /// World position maps to a tile by truncating division, so a coordinate of -0.5 tiles maps
        /// to tile 0.
        /// </summary>
        private static void MarkDangerRadius(Vector2 ba, int bb, float bc)
        { float bd = MainGame.Instance().tileMap.TileSize(); var be = new Microsoft.Xna.Framework.Point((int)(ba.X/bd), (int)(ba.Y/bd));
          // The test x² + y² ≤ r² + 1 keeps all 9 tiles for r = 1, and 21 for r = 2 with the
          // corners dropped.
          for (int bf = -bb; bf <= bb; bf++) for (int bg = -bb; bg <= bb; bg++) if (bf*bf+bg*bg <= bb*bb+1) MarkTileDanger(new Microsoft.Xna.Framework.Point(be.X+bf, be.Y+bg), bc); }
        private static void UpdateDangerTiles(float ba)
        { if (cellDensity.Count == 0) return; var bb = MainGame.Instance(); cellKeysBuffer.Clear();
          // Keys are copied into a buffer first because the dictionary cannot change while it is
          // being enumerated.
          foreach (var bc in cellDensity) cellKeysBuffer.Add(bc.Key);
          // Each entry loses the frame time and is removed at zero or below.
          foreach (var bd in cellKeysBuffer) { float be = cellDensity[bd] - ba; if (be <= 0f) cellDensity.Remove(bd); else cellDensity[bd] = be; }
          var bf = bb.Hero;
          if (bf != null && !bf.IsDead()) { float bg = bb.tileMap.TileSize(); var bh = new Microsoft.Xna.Framework.Point((int)(bf.AnchorPosition().X/bg), (int)(bf.AnchorPosition().Y/bg));
            // Standing on danger slows the hero at once and then every 0.5 s. Stepping off resets
            // the timer to 0, so the next entry slows immediately.
            if (cellDensity.ContainsKey(bh)) { dangerTickTimer -= ba; if (dangerTickTimer <= 0f) { dangerTickTimer = 0.5f; bf.ApplySlow(0.45f, HalfwayMark); } } else dangerTickTimer = 0f; } }
        public static bool IsTileDangerous(int ba, int bb) => cellDensity.ContainsKey(new Microsoft.Xna.Framework.Point(ba, bb));
        public static Microsoft.Xna.Framework.Color GetDangerTileColor(int ba, int bb)
        { cellDensity.TryGetValue(new Microsoft.Xna.Framework.Point(ba, bb), out float bc);
          // The shimmer factor runs from 0.84 to 1.0, phased by time and tile coordinates so
          // neighbouring tiles ripple.
          float bd = (float)MainGame.Instance().Elapsed().TotalSeconds; float be = 0.92f + 0.08f*MathF.Sin(bd*3f + ba*ArcSweep + bb*1.3f);
          // Tiles with under 0.8 s left fade toward white. An unmarked tile reads 0 and comes out
          // plain white.
          float bf = bc < 0.8f ? bc / 0.8f : 1f;
          var bg = new Microsoft.Xna.Framework.Color((int)(200f*be), (int)(205f*be), (int)(235f*be));
          return Microsoft.Xna.Framework.Color.Lerp(Microsoft.Xna.Framework.Color.White, bg, bf); }

        // ===================== Warning tiles =====================
        private static void MarkTileWarning(Microsoft.Xna.Framework.Point ba, float bb)
        { var bc = MainGame.Instance().tileMap; if (ba.X < 0 || ba.Y < 0 || ba.X >= bc.Rows() || ba.Y >= bc.Columns()) return;
          // As with danger tiles, only tiles whose Tiles value is 0 accept a mark.
          if (bc.Tiles[ba.X, ba.Y] != 0) return;
          // A warning never shortens an existing one, and it does not clear danger already on the
          // tile.
          if (cellWeights.TryGetValue(ba, out float bd) && bd >= bb) return;
          cellWeights[ba] = bb; }
        private static void MarkWarningAt(Vector2 ba, float bb)
        { float bc = MainGame.Instance().tileMap.TileSize(); MarkTileWarning(new Microsoft.Xna.Framework.Point((int)(ba.X/bc), (int)(ba.Y/bc)), bb); }
        /// <summary>
        /// Uses the same disc shape and truncation as MarkDangerRadius but writes warnings.
        /// </summary>
        private static void MarkWarningRadius(Vector2 ba, int bb, float bc)
        { float bd = MainGame.Instance().tileMap.TileSize(); var be = new Microsoft.Xna.Framework.Point((int)(ba.X/bd), (int)(ba.Y/bd));
          for (int bf = -bb; bf <= bb; bf++) for (int bg = -bb; bg <= bb; bg++) if (bf*bf+bg*bg <= bb*bb+1) MarkTileWarning(new Microsoft.Xna.Framework.Point(be.X+bf, be.Y+bg), bc); }
        /// <summary>Marks warning tiles whose centres lie between <paramref name="bb"/> and <paramref name="bc"/> from a point.</summary>
        private static void MarkWarningRing(Vector2 ba, float bb, float bc, float bd)
        { float be = MainGame.Instance().tileMap.TileSize(); int bf = (int)(bc/be) + 1; var bg = new Microsoft.Xna.Framework.Point((int)(ba.X/be), (int)(ba.Y/be));
          // The search square spans outer radius ÷ tile size + 1 tiles each way; an outer radius
          // of 300 with 64-unit tiles gives an 11×11 square.
          for (int bh = -bf; bh <= bf; bh++) for (int bi = -bf; bi <= bf; bi++)
          { float bj = Vector2.Distance(new Vector2((bg.X+bh+0.5f)*be, (bg.Y+bi+0.5f)*be), ba);
            if (bj >= bb && bj <= bc) MarkTileWarning(new Microsoft.Xna.Framework.Point(bg.X+bh, bg.Y+bi), bd); } }
    }
}
