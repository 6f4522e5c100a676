/*
 * Plays spell visuals and renders one hero character. The static spell entry point turns an
 * upgrade name into floating text plus a profile-specific mix of particles, beams, bursts and glow
 * rings. The per-instance methods advance the death animation, slide movement along walls and draw
 * the hero in layers: ghosts, motes, markers and bolts, then the tinted outlined sprite, then glow
 * overlays. UpdateAnimation and DrawHero share FrameIndex, DyingElapsed and the invulnerable flag.
 * Once DyingElapsed reaches 1.6 s the hero is marked invulnerable, UpdateAnimation stops
 * advancing, and DrawHero stops after trails and orbit runes.
 */
namespace Core {
  using System;
  using App.Strings;
  using Effects2;
  using Menus;
  using Microsoft.Xna.Framework;
  using Microsoft.Xna.Framework.Graphics;

  public partial class Caster {
    /// <summary>
    /// Returns silently when no upgrade matches the name. Otherwise shows floating text 170 units
    /// above the origin, tinted 35% toward white. Holy heroes first try CastSpellEffect, and only
    /// fall through to the Profile switch when that call returns false.
    /// </summary>
    internal static void PlaySpellEffect(string upgradeName, int level, Vector2 origin, Vector2 target) {
      var upgrade = UpgradeCatalog.FindByName(upgradeName);
      if (upgrade == null) return;
      var color = GetHeroColor(upgrade);
      var particles = GameSession.GetInstance().GetParticleSystem();
      FloatingTextManager.Show(StringTable.xG() + level, upgrade.Description.ToUpperInvariant(), origin + new Vector2(0f, -170f), Color.Lerp(color, Color.White, 0.35f), false, false, null, false, false, 1.5f, false, 0f);
      if (upgrade.Hero == EvvaBex.HeroClass.Holy) {
        var layoutActive = GameSession.GetInstance().HasActiveLayout();
        // Reach for the upgrade matching aD is 650 with an active layout and 300 without. Every
        // other Holy upgrade gets Max(Range × 1.75, 750) with a layout, so Range 400 gives 750 and
        // Range 500 gives 875; without a layout it uses Range unchanged.
        var reach = upgrade.Name == StringTable.aD() ? (layoutActive ? 650f : 300f) : (layoutActive ? Math.Max(upgrade.Range * 1.75f, 750f) : upgrade.Range);
        // Power is 750 for the upgrade matching qk and 1100 otherwise, then doubled under an
        // active layout, giving 1500 or 2200.
        var power = (upgrade.Name == StringTable.qk() ? 750f : 1100f) * (layoutActive ? 2f : 1f);
        if (CastSpellEffect(upgrade, origin, target, null, reach, power)) return;
      }
      // Many cases take Math.Max of a floor and Range, so a zero or small Range still shows a
      // visible effect. For example, Range 120 under Category.B gives a 200 radius.
      switch (upgrade.Profile) {
        case Category.A:
          SpawnTetherBeam(origin, target, color);
          SpawnBurstEffect(target, color, 1.5f);
          // Every particle call is null-conditional. With no particle system, only the beam, burst
          // and glow-ring helpers still run.
          particles?.SpawnDivinePillar(target, 30, Color.White, color, 480f, 55f);
          particles?.SpawnNovaPulse(target, 190f, color, 40, 400f, 20, 1f);
          break;
        case Category.C:
          particles?.SpawnLightningArc(origin, target, Color.Lerp(color, new Color(140, 210, 255), 0.5f), 2f);
          particles?.SpawnShockedStatic(target);
          SpawnBurstEffect(target, color, 1.5f);
          break;
        case Category.c:
          // The frost profile ignores the hero colour and uses a fixed pale blue for its beam,
          // burst and ring.
          var frostColor = new Color(150, 225, 255);
          SpawnTetherBeam(origin, target, frostColor);
          SpawnBurstEffect(target, frostColor, 1.6f);
          particles?.SpawnSnowflakeBurst(target, 230f, frostColor, 6);
          particles?.SpawnFrostShards(target, 20, Color.LightCyan);
          DrawGlowRing(target, 200f, frostColor);
          break;
        case Category.B:
          SpawnBurstEffect(target, color, 1.8f);
          particles?.SpawnNovaPulse(target, Math.Max(200f, upgrade.Range), Color.Lerp(color, new Color(150, 225, 255), 0.4f), 50, 380f, 24, 1f);
          particles?.SpawnSnowfall(target, Math.Max(200f, upgrade.Range), 28);
          break;
        case Category.a:
        case Category.i:
        case Category.j:
          SpawnBurstEffect(target, color, 1.8f);
          particles?.SpawnNovaPulse(target, Math.Max(200f, upgrade.Range), color, 60, 420f, 30, 1f);
          DrawGlowRing(target, Math.Max(200f, upgrade.Range), color);
          break;
        case Category.H:
          SpawnBurstEffect(target, color, 1.8f);
          particles?.SpawnDivinePillar(target, 46, Color.White, new Color(255, 235, 150), 620f, 80f);
          DrawGlowRing(target, Math.Max(200f, upgrade.Range), color);
          break;
        // This group and the following few cases centre their effects on the caster's origin, not
        // on the target.
        case Category.b:
        case Category.g:
          SpawnBurstEffect(origin, color, 1.8f);
          particles?.SpawnFireNova(origin, Math.Max(250f, upgrade.Range), 70);
          particles?.SpawnFlameJet(origin, 16);
          break;
        case Category.G:
          SpawnBurstEffect(origin, color, 1.8f);
          particles?.SpawnMeteorShockwave(origin, Math.Max(250f, upgrade.Range), new Color(210, 175, 110), new Color(140, 105, 60), 1.2f);
          DrawGlowRing(origin, Math.Max(250f, upgrade.Range), color);
          break;
        case Category.f:
          SpawnBurstEffect(origin, color, 1.8f);
          particles?.SpawnNovaPulse(origin, Math.Max(250f, upgrade.Range), new Color(255, 70, 60), 60, 480f, 30, 1f);
          DrawGlowRing(origin, Math.Max(250f, upgrade.Range), color);
          break;
        case Category.F:
        case Category.J:
          SpawnTetherBeam(origin, target, color);
          SpawnBurstEffect(target, color, 1.6f);
          particles?.SpawnNovaPulse(target, Math.Max(150f, upgrade.Range), color, 50, 440f, 24, 1f);
          break;
        case Category.e:
        case Category.h:
        case Category.I:
          particles?.SpawnDivinePillar(origin, 40, Color.White, new Color(255, 240, 170), 600f, 60f);
          particles?.SpawnSpiralParticles(origin, 30, color, 1.5f);
          particles?.SpawnUpwardParticles(origin, 26, Color.Lerp(color, Color.White, 0.35f), 1.9f, 1f);
          DrawGlowRing(origin, 220f, color);
          break;
        case Category.K:
        case Category.M:
        case Category.N:
          SpawnLeapTrail(origin, target);
          SpawnBurstEffect(target, color, 1.5f);
          particles?.SpawnNovaPulse(target, Math.Max(220f, upgrade.Range), color, 50, 440f, 26, 1f);
          break;
        case Category.k:
          SpawnLeapTrail(origin, target);
          SpawnBurstEffect(target, color, 1.2f);
          break;
        case Category.L:
          particles?.SpawnImplosion(origin, 260f, 34, ChillColor);
          particles?.SpawnGlowingSpiralParticles(origin, 18, color, 1.3f);
          DrawGlowRing(origin, 220f, color);
          break;
        case Category.l:
          particles?.SpawnImplosion(target, Math.Max(200f, upgrade.Range), 56, color);
          SpawnBurstEffect(target, color, 2f);
          particles?.SpawnNovaPulse(target, Math.Max(200f, upgrade.Range), color, 70, 500f, 36, 1f);
          DrawGlowRing(target, Math.Max(200f, upgrade.Range), color);
          break;
        case Category.m:
          SpawnTetherBeam(origin, target, color);
          particles?.SpawnGlowingSpiralParticles(target, 18, color, 1.2f);
          particles?.SpawnImplosion(target, 200f, 20, ChillColor);
          break;
        case Category.V:
          particles?.SpawnImplosion(origin, 180f, 16, ArcaneColor);
          particles?.SpawnTracerLine(origin, target, Color.Lerp(color, Color.White, 0.5f), 16);
          particles?.SpawnNovaPulse(origin, 150f, color, 36, 440f, 18, 0.8f);
          SpawnBurstEffect(target, color, 1.1f);
          break;
        case Category.n:
          SpawnTetherBeam(origin, target, color);
          particles?.SpawnMeteorShockwave(target, Math.Max(220f, upgrade.Range), new Color(210, 175, 110), new Color(140, 105, 60), 1.25f);
          SpawnBurstEffect(target, color, 2f);
          DrawGlowRing(target, Math.Max(220f, upgrade.Range), color);
          break;
        case Category.O:
          SpawnBurstEffect(origin, color, 1.4f);
          particles?.SpawnSpiralParticles(origin, 30, ArcaneGlow, 1.5f);
          particles?.SpawnShockwaveRing(origin, Math.Max(220f, upgrade.Range), color, 0.5f, 10f);
          break;
        case Category.o:
          SpawnBurstEffect(origin, color, 1.6f);
          particles?.SpawnNovaPulse(origin, Math.Max(250f, upgrade.Range), ArcaneGlow, 70, 480f, 36, 1.2f);
          DrawGlowRing(origin, Math.Max(250f, upgrade.Range), color);
          break;
        case Category.P:
          particles?.SpawnTracerLine(origin, target, color, 10);
          SpawnBurstEffect(target, color, 2f);
          particles?.SpawnShockwaveRing(target, 220f, color, 0.45f, 9f);
          break;
        case Category.p:
          // The shockwave radius is scaled by 0.45 while the glow ring keeps the full radius.
          // Range 400 gives a 180 shockwave inside a 400 ring.
          particles?.SpawnMeteorShockwave(origin, Math.Max(250f, upgrade.Range) * 0.45f, new Color(210, 175, 110), new Color(140, 105, 60), 1.2f);
          DrawGlowRing(origin, Math.Max(250f, upgrade.Range), color);
          particles?.SpawnUpwardParticles(origin, 20, new Color(210, 175, 110), 1.8f, 1f);
          break;
        case Category.Q:
          SpawnBurstEffect(origin, color, 2.2f);
          particles?.SpawnDivinePillar(origin, 44, Color.White, color, 620f, 70f);
          particles?.SpawnNovaPulse(origin, 420f, color, 80, 500f, 40, 1.3f);
          DrawGlowRing(origin, 420f, color);
          break;
        case Category.q:
          particles?.SpawnShockwaveRing(origin, 300f, new Color(255, 140, 60), 0.5f, 10f);
          particles?.SpawnUpwardParticles(origin, 16, new Color(200, 190, 170), 1.6f, 1f);
          DrawGlowRing(origin, 300f, color);
          break;
        case Category.R:
          // This profile and the next one use fixed colours and never use the hero colour.
          SpawnBurstEffect(origin, new Color(200, 30, 50), 2f);
          particles?.SpawnImplosion(origin, 200f, 20, new Color(200, 30, 50));
          particles?.SpawnNovaPulse(origin, Math.Max(250f, upgrade.Range), new Color(200, 30, 50), 60, 460f, 30, 1.1f);
          DrawGlowRing(origin, Math.Max(250f, upgrade.Range), new Color(200, 30, 50));
          break;
        case Category.r:
          particles?.SpawnImplosion(origin, Math.Max(300f, upgrade.Range), 40, new Color(110, 220, 150));
          particles?.SpawnShockwaveRing(origin, Math.Max(300f, upgrade.Range), new Color(110, 220, 150), 0.5f, 10f);
          SpawnBurstEffect(origin, new Color(110, 220, 150), 1.5f);
          break;
        case Category.S:
          SpawnBurstEffect(origin, color, 2.2f);
          particles?.SpawnDivinePillar(origin, 44, Color.White, new Color(210, 175, 110), 620f, 70f);
          particles?.SpawnMeteorShockwave(origin, 420f, new Color(210, 175, 110), new Color(140, 105, 60), 1.3f);
          DrawGlowRing(origin, 420f, new Color(210, 175, 110));
          break;
        // Any profile not listed gets a generic spiral, upward burst and 220-radius ring around
        // the origin.
        default:
          particles?.SpawnSpiralParticles(origin, 30, color, 1.5f);
          particles?.SpawnGlowingSpiralParticles(origin, 14, Color.Lerp(color, Color.White, 0.4f), 1f);
          particles?.SpawnUpwardParticles(origin, 26, Color.Lerp(color, Color.White, 0.35f), 1.9f, 1f);
          DrawGlowRing(origin, 220f, color);
          break;
      }
    }

    /// <summary>
    /// Advances in fixed 0.06 s steps, and the loop consumes all accumulated time. Elapsed 0.15 s
    /// gives two steps and leaves 0.03 s in FrameTimer. Steps taken on the last frame go to
    /// DyingElapsed instead of the frame index. At 1.6 s the hero becomes invulnerable, and the
    /// early return then freezes the animation.
    /// </summary>
    private void UpdateAnimation(float elapsed) {
      if (IsInvulnerable()) return;
      // The value from EnsureWidth is used as the frame count. With a count of 1 or less,
      // FrameIndex never moves and every step adds to DyingElapsed.
      var frameCount = SpriteCache.GetEntry(Appearance.Index, AnimationName).EnsureWidth();
      FrameTimer += elapsed;
      while (FrameTimer >= 0.06f) {
        FrameTimer -= 0.06f;
        if (FrameIndex < frameCount - 1) FrameIndex++;
        else DyingElapsed += 0.06f;
      }
      if (DyingElapsed >= 1.6f) this.SetIsInvulnerable(true);
    }

    private static Vector2 GetPosition(Effects2.Enemy enemy) {
      return enemy.Position;
    }

    /// <summary>
    /// In flat mode this is the plain world delta. In isometric mode both endpoints are projected
    /// and subtracted, so the result is a screen-space offset.
    /// </summary>
    internal static Vector2 ToScreenOffset(Vector2 from, Vector2 to) {
      if (!IsoGrid.IsometricEnabled) return to - from;
      return IsoGrid.WorldToScreen(to.X, to.Y) - IsoGrid.WorldToScreen(from.X, from.Y);
    }

    /// <summary>
    /// Tests the axes separately: X first at the current Y, then Y at the possibly updated X. A
    /// blocked axis keeps the current coordinate while the free axis still moves, which gives
    /// sliding along walls. With no map, or while a dialog is open, the desired position is
    /// returned unchecked.
    /// </summary>
    private Vector2 SlideAlongWalls(TileMap map, Vector2 desired) {
      CollisionProbe probe;
      probe.Source = map;
      if (probe.Source == null || GameSession.GetInstance().ActiveDialog != null) return desired;
      var result = this.Position;
      if (!OverlapsBounds(new Vector2(desired.X, result.Y), ref probe)) result.X = desired.X;
      if (!OverlapsBounds(new Vector2(result.X, desired.Y), ref probe)) result.Y = desired.Y;
      return result;
    }

    /// <summary>
    /// The base draw, trails and orbit runes happen even for an invulnerable hero. After that,
    /// order sets layering: ghosts, motes, markers and bolts go beneath the outlined sprite, and
    /// arcs, bars and glows go on top.
    /// </summary>
    public void DrawHero(SpriteBatch spriteBatch) {
      Draw(spriteBatch);
      this.DrawTrails(spriteBatch);
      this.DrawOrbitRunes(spriteBatch);
      if (this.IsInvulnerable()) return;
      var screenPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.Position.X, this.Position.Y) : this.Position;
      // Lift follows a sine arc over the knockback. Halfway through, progress is 0.5 and lift
      // peaks at 190. Only the drawn position rises; Position is untouched.
      if (this.KnockbackTimer > 0f) {
        var progress = 1f - MathHelper.Clamp(this.KnockbackTimer / KnockbackDuration, 0f, 1f);
        var lift = (float)Math.Sin(progress * Math.PI) * 190f;
        screenPos.Y -= lift;
      }
      // A dead hero shows only its current animation frame, fading as DyingElapsed grows. At 0.8 s
      // the alpha is 0.5 and at 1.6 s it is 0. Nothing more is drawn when the external projector
      // is on.
      if (this.IsDead2()) {
        if (IsoGrid.ExternalProjectorEnabled) return;
        var fade = MathHelper.Clamp(1f - this.DyingElapsed / 1.6f, 0f, 1f);
        var frames = SpriteCache.GetEntry(this.Appearance.Index, this.AnimationName);
        var frameTexture = frames.GetFrame(this.Appearance.Direction);
        AnimatedSprite.DrawFrame(spriteBatch, frameTexture, frames, this.FrameIndex, screenPos, 497f, Color.White * fade, 1f);
        return;
      }
      // The curse ghost is drawn at CursePosition. Alpha is CurseTimer/2 clamped to 1, times 0.75,
      // so a timer of 1 gives 0.375.
      if (this.CurseTimer > 0f) {
        var curseAlpha = MathHelper.Clamp(this.CurseTimer / 2f, 0f, 1f) * 0.75f;
        var cursePos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.CursePosition.X, this.CursePosition.Y) : this.CursePosition;
        this.Appearance.Draw(spriteBatch, cursePos, 497f, new Color(190, 120, 255) * curseAlpha, 1f);
      }
      foreach (var mote in this.ArcaneMotes) {
        // The 0.25 floor keeps each mote at least 0.2 alpha. A timer of 4 or more gives 0.8.
        var moteAlpha = MathHelper.Clamp(mote.Timer / 4f, 0.25f, 1f) * 0.8f;
        var motePos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(mote.Position.X, mote.Position.Y) : mote.Position;
        this.Appearance.Draw(spriteBatch, motePos, 497f, new Color(190, 120, 255) * moteAlpha, 1f);
      }
      foreach (var frost in this.FrostMotes) {
        var frostAlpha = MathHelper.Clamp(frost.Lifetime / 1.5f, 0.2f, 1f) * 0.6f;
        var frostPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(frost.Position.X, frost.Position.Y) : frost.Position;
        // Frost motes use 447.3, 90% of the 497 size the other copies use.
        this.Appearance.Draw(spriteBatch, frostPos, 447.3f, new Color(150, 200, 255) * frostAlpha, 1f);
      }
      var glowTexture = GameSession.GetInstance().textures.GetTexture282();
      var pixelTexture = GameSession.GetInstance().textures.GetTexture01();
      // Each marker is built from solid rectangles: a dark base slab, a body, a gold top strip and
      // a gold post. A pulsing glow sits 60 units above the marker. Alpha is Lifetime clamped
      // between 0.3 and 1.
      foreach (var marker in this.TargetMarkers) {
        var markerPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(marker.Position.X, marker.Position.Y) : marker.Position;
        var markerAlpha = MathHelper.Clamp(marker.Lifetime / 1f, 0.3f, 1f);
        if (pixelTexture != null) {
          var gold = new Color(255, 200, 90);
          spriteBatch.Draw(pixelTexture, new Rectangle((int)markerPos.X - 34, (int)markerPos.Y - 10, 68, 20), new Color(60, 45, 20) * markerAlpha);
          spriteBatch.Draw(pixelTexture, new Rectangle((int)markerPos.X - 26, (int)markerPos.Y - 46, 52, 40), new Color(90, 70, 35) * markerAlpha);
          spriteBatch.Draw(pixelTexture, new Rectangle((int)markerPos.X - 26, (int)markerPos.Y - 46, 52, 3), gold * markerAlpha);
          spriteBatch.Draw(pixelTexture, new Rectangle((int)markerPos.X - 3, (int)markerPos.Y - 78, 6, 34), gold * markerAlpha);
        }
        if (glowTexture != null) {
          // Pulses the outer glow scale by ±12% at 9 radians per second.
          var pulse = 1f + 0.12f * MathF.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 9f);
          var glowOrigin = new Vector2(glowTexture.Width / 2f, glowTexture.Height / 2f);
          var glowPos = markerPos + new Vector2(0f, -60f);
          spriteBatch.Draw(glowTexture, glowPos, null, new Color(255, 200, 90) * (0.5f * markerAlpha), 0f, glowOrigin, 1.6f * pulse, SpriteEffects.None, 0f);
          spriteBatch.Draw(glowTexture, glowPos, null, Color.White * (0.8f * markerAlpha), 0f, glowOrigin, 0.8f, SpriteEffects.None, 0f);
        }
      }
      // Bolts are drawn only when the glow texture exists, as a warm stretched outer layer and a
      // smaller white core.
      if (glowTexture != null) {
        var boltOrigin = new Vector2(glowTexture.Width / 2f, glowTexture.Height / 2f);
        foreach (var bolt in this.SpinningBolts) {
          var boltPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(bolt.Position.X, bolt.Position.Y) : bolt.Position;
          // The bolt sprite is stretched 2.2 × 1.2 and turned to face along bolt.Velocity.
          var angle = MathF.Atan2(bolt.Velocity.Y, bolt.Velocity.X);
          spriteBatch.Draw(glowTexture, boltPos, null, new Color(255, 120, 40) * 0.6f, angle, boltOrigin, new Vector2(2.2f, 1.2f), SpriteEffects.None, 0f);
          spriteBatch.Draw(glowTexture, boltPos, null, Color.White * 0.9f, angle, boltOrigin, new Vector2(1.1f, 0.6f), SpriteEffects.None, 0f);
        }
      }
      // A FadeOutTimer of 0.1 gives about 0.71 opacity, and 0.35 or more gives 0.
      var opacity = this.FadeOutTimer > 0f ? MathHelper.Clamp(1f - this.FadeOutTimer / 0.35f, 0f, 1f) : 1.0f;
      // Later assignments override earlier tints, so precedence is channel, then the second chill,
      // then chill, then frost, then arcane. Opacity factors multiply instead: arcane plus chill
      // gives 0.6 × 0.55 = 0.33.
      var tint = this.ArcaneTimer > 0f ? new Color(200, 150, 255) : Color.White;
      if (this.FrostTimer4 > 0f) tint = new Color(145, 205, 255);
      if (this.ArcaneTimer > 0f) opacity *= 0.6f;
      if (this.ChillTimer > 0f) {
        tint = new Color(140, 140, 220);
        opacity *= 0.55f;
      }
      if (this.ChillTimer2 > 0f) {
        tint = new Color(150, 90, 220);
        opacity *= 0.35f;
      }
      if (this.ChannelTimer > 0f) tint = new Color(225, 215, 190);
      // The afterglow runs over 0.35 s. Its first 30% fades a white flash from 90% down to 0.
      // After that a red blend rises and falls, peaking at 80% when phase is 0.65.
      var afterglow = this.AfterglowEnd - this.pulsePhase;
      if (afterglow > 0f) {
        var phase = 1f - (afterglow / 0.35f);
        tint = phase < 0.3f ? Color.Lerp(tint, Color.White, 0.9f * (1f - (phase / 0.3f))) : Color.Lerp(tint, Color.Red, 0.8f * MathF.Sin((phase - 0.3f) / 0.7f * MathHelper.Pi));
      }
      // The burn blend uses a smoothstep of BurnLevel scaled by 0.7. BurnLevel 0.5 gives 0.35
      // toward red, and 1 gives 0.7.
      if (this.BurnLevel > 0f) tint = Color.Lerp(tint, new Color(255, 45, 45), 0.7f * this.BurnLevel * this.BurnLevel * (3f - (2f * this.BurnLevel)));
      // The spark trail and the hero sprite share the same size, scaled by ComputeAttackSpeed.
      DrawTrails(spriteBatch, this.SparkEffects, 497f * this.ComputeAttackSpeed());
      this.DrawAura(spriteBatch);
      this.DrawOrbs(spriteBatch);
      // With the external projector on, the sprite itself is skipped, but arcs, flame glow and
      // status bars are still drawn.
      if (!IsoGrid.ExternalProjectorEnabled) DrawOutlined(this.Appearance, spriteBatch, screenPos, 497f * this.ComputeAttackSpeed(), tint, opacity);
      this.DrawArcs(spriteBatch, screenPos);
      this.DrawFlameGlow(spriteBatch, screenPos);
      this.DrawStatusBars(spriteBatch, screenPos);
      // The charge glow appears only above 450 and saturates at 3000. ChargeAmount 1500 gives
      // charge 0.5, a size factor of 0.575 and a wobble of 17 radians per second.
      if (this.HasPaladinFlag && this.ChargeAmount > 450f) {
        var chargeTexture = GameSession.GetInstance().textures.GetTexture282();
        if (chargeTexture != null) {
          var charge = MathHelper.Clamp(this.ChargeAmount / 3000f, 0f, 1f);
          var wobble = 1f + 0.08f * MathF.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * (10f + 14f * charge));
          var chargeOrigin = new Vector2(chargeTexture.Width / 2f, chargeTexture.Height / 2f);
          var chargeColor = new Color(140, 210, 255);
          // Dividing 497 by the texture width makes the glow span the hero's drawn size before the
          // charge factor and wobble are applied.
          var chargeScale = (497f / chargeTexture.Width) * (0.35f + 0.45f * charge) * wobble;
          spriteBatch.Draw(chargeTexture, screenPos, null, chargeColor * (0.18f + 0.35f * charge), 0f, chargeOrigin, chargeScale * 1.3f, SpriteEffects.None, 0f);
          spriteBatch.Draw(chargeTexture, screenPos, null, Color.White * (0.1f + 0.25f * charge), 0f, chargeOrigin, chargeScale * 0.7f, SpriteEffects.None, 0f);
        }
      }
      // The boss aura breathes ±10% at 2.2 radians per second, as a tinted outer layer and a faint
      // white inner layer.
      if (GameSession.GetInstance().HasBossLevelFive()) {
        var auraTexture = GameSession.GetInstance().textures.GetTexture282();
        if (auraTexture != null) {
          var seconds = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
          var breathe = 1f + 0.1f * MathF.Sin(seconds * 2.2f);
          var auraOrigin = new Vector2(auraTexture.Width / 2f, auraTexture.Height / 2f);
          var auraScale = (497f / auraTexture.Width) * 0.6f * breathe;
          spriteBatch.Draw(auraTexture, screenPos, null, AuraTint * 0.3f, 0f, auraOrigin, auraScale * 1.35f, SpriteEffects.None, 0f);
          spriteBatch.Draw(auraTexture, screenPos, null, Color.White * 0.12f, 0f, auraOrigin, auraScale * 0.65f, SpriteEffects.None, 0f);
        }
      }
      // The flash fades as FlashTimer falls below 2. Three layers are drawn, outer to inner, with
      // a 14 radians-per-second flicker.
      if (this.FlashTimer > 0f) {
        var flashTexture = GameSession.GetInstance().textures.GetTexture282();
        if (flashTexture != null) {
          var flash = MathHelper.Clamp(this.FlashTimer / 2f, 0f, 1f);
          var flicker = 1f + 0.1f * MathF.Sin((float)GameSession.GetInstance().GetElapsedTime().TotalSeconds * 14f);
          var flashOrigin = new Vector2(flashTexture.Width / 2f, flashTexture.Height / 2f);
          var flashColor = new Color(255, 225, 120);
          var flashScale = (497f / flashTexture.Width) * 0.62f * flicker;
          spriteBatch.Draw(flashTexture, screenPos, null, flashColor * (0.35f * flash), 0f, flashOrigin, flashScale * 1.25f, SpriteEffects.None, 0f);
          spriteBatch.Draw(flashTexture, screenPos, null, flashColor * (0.55f * flash), 0f, flashOrigin, flashScale, SpriteEffects.None, 0f);
          spriteBatch.Draw(flashTexture, screenPos, null, Color.White * (0.35f * flash), 0f, flashOrigin, flashScale * 0.65f, SpriteEffects.None, 0f);
        }
      }
    }

    /// <summary>
    /// Draws the gauge bar and title at the hero's screen position. Both are skipped for a dead or
    /// invulnerable hero.
    /// </summary>
    public void DrawOverlay(SpriteBatch spriteBatch) {
      if (this.IsDead2() || IsInvulnerable()) return;
      var screenPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.Position.X, this.Position.Y) : this.Position;
      DrawGaugeBar(
        spriteBatch,
        screenPos,
        this.GetElapsedTicks(),
        this.GetSpawnTicks(),
        this.DivineBank,
        this.GetLevel2()
      );
      this.DrawTitle(spriteBatch, screenPos);
    }

    /// <summary>
    /// Draws eight black copies offset 4 units in every direction, then the sprite on top, which
    /// gives an outline. Alpha 0 or less draws nothing. Alpha 1 leaves the colour unchanged, and
    /// anything less scales both the colour and the outline.
    /// </summary>
    internal static void DrawOutlined(AnimatedSprite sprite, SpriteBatch spriteBatch, Vector2 position, float size, Color color, float alpha = 1f) {
      if (alpha <= 0f) return;
      if (alpha < 1f) color = color * alpha;
      var outline = Color.Black * (0.9f * alpha);
      for (int dx = -1; dx <= 1; dx++) {
        for (int dy = -1; dy <= 1; dy++) {
          if (dx == 0 && dy == 0) continue;
          sprite.Draw(spriteBatch, position + new Vector2(dx * 4f, dy * 4f), size, outline, 1f);
        }
      }
      sprite.Draw(spriteBatch, position, size, color, 1f);
    }

    /// <summary>
    /// The pixel texture is required; the glow texture is optional. A bright rune falls back to the
    /// slash-and-spark style when the glow texture is missing.
    /// </summary>
    private void DrawOrbitRunes(SpriteBatch spriteBatch) {
      if (this.OrbitRunes.Count == 0) return;
      var pixel = GameSession.GetInstance().textures.GetTexture01();
      var glow = GameSession.GetInstance().textures.GetTexture282();
      if (pixel == null) return;
      foreach (var rune in this.OrbitRunes) {
        var progress = rune.Age / 0.3f;
        // Fade falls quadratically. Age at 0.15 s gives progress 0.5 and fade 0.75, and 0.3 s
        // gives 0.
        var fade = 1f - (progress * progress);
        var center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(rune.Position.X, rune.Position.Y) : rune.Position;
        if (rune.Bright && glow != null) {
          var glowOrigin = new Vector2(glow.Width / 2f, glow.Height / 2f);
          var glowScale = 1.6f + 2.6f * progress;
          spriteBatch.Draw(glow, center, null, rune.Tint * (0.55f * fade), rune.Angle + progress * 2f, glowOrigin, glowScale, SpriteEffects.None, 0f);
          spriteBatch.Draw(glow, center, null, Color.White * (0.9f * fade), -rune.Angle, glowOrigin, 1.2f * (1f - progress * 0.5f), SpriteEffects.None, 0f);
        } else {
          // The seed comes from the rune position, so a rune that stays put gets the same spark
          // pattern every frame.
          var seed = ((int)(rune.Position.X * 13f + rune.Position.Y * 7f));
          // Draws two slashes. The second is 70% as long and thick, and the two rotate apart as
          // progress grows. Each slash is stretched from a one-pixel texture, with a white core
          // and a small square at its tip.
          for (int slash = 0; slash < 2; slash++) {
            float angle = rune.Angle + (slash == 0 ? 0.35f : -0.5f) + (progress * 0.25f) * (slash == 0 ? 1f : -1f);
            float length = (95f + 55f * progress) * (slash == 0 ? 1f : 0.7f);
            float thickness = MathHelper.Lerp(9f, 2.5f, progress) * (slash == 0 ? 1f : 0.7f);
            Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
            // Starting half a length back, with origin (0, 0.5) on the one-pixel texture, centres
            // the stretched slash on the rune.
            Vector2 start = center - direction * length * 0.5f;
            spriteBatch.Draw(pixel, start, null, rune.Tint * (0.85f * fade), angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
            spriteBatch.Draw(pixel, start, null, Color.White * (0.9f * fade), angle, new Vector2(0f, 0.5f), new Vector2(length, Math.Max(1.5f, thickness * 0.35f)), SpriteEffects.None, 0f);
            Vector2 tip = center + direction * (length * 0.5f + 8f * progress);
            spriteBatch.Draw(pixel, new Rectangle((int)tip.X - 2, (int)tip.Y - 2, 5, 5), Color.White * fade);
          }
          Vector2 normal = new Vector2(-MathF.Sin(rune.Angle), MathF.Cos(rune.Angle));
          for (int spark = 0; spark < 6; spark++) {
            // Different bits of the hash drive each spark. The low 8 bits set the skew, the low 5
            // add 0 to 31 of distance, the low 2 set a size of 2 to 5, and bit 2 picks white or
            // the tint. Seed 0 at spark 1 gives hash 131: skew about 0.012, 3 extra distance, size
            // 5 and white.
            var hash = (seed + spark * 131) & 32767;
            // Even sparks go to one side of the rune's normal and odd sparks to the other, so the
            // six split three and three.
            float side = spark % 2 == 0 ? 1f : -1f;
            float skew = ((hash & 255) / 255f - 0.5f) * 0.9f;
            Vector2 sparkDir = normal * side + new Vector2(MathF.Cos(rune.Angle), MathF.Sin(rune.Angle)) * skew;
            sparkDir.Normalize();
            Vector2 sparkPos = center + sparkDir * (14f + progress * (46f + (hash & 31)));
            int size = 2 + ((hash & 3));
            Color sparkColor = (hash & 4) == 0 ? Color.White : rune.Tint;
            spriteBatch.Draw(pixel, new Rectangle((int)sparkPos.X, (int)sparkPos.Y, size, size), sparkColor * (0.9f * fade));
          }
        }
      }
    }
  }
}
