/*
 * Handles a building's combat, per-frame upkeep, support roles and upgrade slots. AttackEnemies
 * hits an enemy directly, while FireAt either applies damage at once or launches per-kind
 * projectiles into Projectiles, which Update2 advances and prunes each frame. Shared timers tie
 * these together: both attack methods restart RecoilTimer at 0.4 s, Update2 counts it down, and
 * RecoilProgress, GetRecoilScale and DrawRings read it for the recoil animation. attackCooldown is
 * reset to AttackInterval after an attack or by ResetReload, drained by Update2 and tested by
 * IsReloaded. The Counts array holds slot points, capped in total by GetMaxAmmo.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using EvvaBex;
using Effects;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering;

public partial class Building
{
  /// <summary>
  /// Builds a fresh building at this one's position, kind and sprite, then combines stats. Levels
  /// and DamageLevel take the larger value, while stacks, speed, regen, experience and health are
  /// summed. The elements swap roles: other's primary becomes the merged primary and this one's
  /// primary becomes the secondary. The result is always marked invulnerable.
  /// </summary>
  internal Building MergeWith(Building other) {
      Building merged = new Building((int)Position.X, (int)Position.Y, Kind, Sprite, null);
      merged.Group = Group;
      merged.TilePoint(this.TilePoint());
      merged.Level2 = System.Math.Max(Level2, other.Level2);
      merged.DamageLevel = System.Math.Max(DamageLevel, other.DamageLevel);
      merged.IsInvulnerable = true;
      // Adds one on top of the two Level3 values, so merging two buildings at 0 gives 1 and
      // merging 2 with 3 gives 6.
      merged.Level3 = Level3 + other.Level3 + 1;
      merged.Stacks(this.Stacks() + other.Stacks());
      merged.MergedFromType = other.Kind;
      merged.PrimaryElement(other.PrimaryElement());
      merged.SecondaryElement(this.PrimaryElement());
      merged.DisplayName = DisplayName;
      merged.Power = Power;
      merged.AttackRange(this.AttackRange());
      merged.Scale = Scale;
      merged.BasePower = 0;
      merged.Speed(this.Speed() + other.Speed());
      merged.Regen(this.Regen() + other.Regen());
      merged.Experience(this.Experience() + other.Experience());
      merged.Health(this.Health() + other.Health());
      if (Effects2 != null) merged.Effects2.AddRange(Effects2);
      // Tests this instance's IsInvulnerable, not the merged one set above. If this building is
      // not invulnerable, other's items are kept as items. Otherwise they are folded into the
      // merged stats at half strength.
      if (!IsInvulnerable) {
        if (other.Effects2 != null) merged.Effects2.AddRange(other.Effects2);
      } else if (other.Effects2 != null)
        foreach (ItemDefinition item in other.Effects2) {
          // The half-value bonuses use integer division where the fields are integers, so an item
          // with MaxStack 5 adds 2 experience and the odd unit is lost.
          merged.Regen(merged.Regen() + (long) item.Weight / 2L);
          merged.Speed(merged.Speed() + item.Value / 2f);
          merged.Experience(merged.Experience() + item.MaxStack / 2);
          merged.Health(merged.Health() + item.Durability / 2);
          // Each folded item shrinks Scale by its MinDamage, but the scale never drops below 0.2.
          merged.Scale = System.Math.Max(0.2f, merged.Scale - item.MinDamage);
        }
      // The object cast makes this a reference null check. A merge that started without a sprite
      // gets the session's texture for this kind.
      if ((object) merged.Sprite == null) merged.Sprite = GameSession.GetInstance().GetBuildingTexture(Kind);
      merged.AssignSprite();
      // Max health is computed only after every stat and item adjustment above has been applied.
      merged.MaxHealth(merged.ComputeSurvivability());
      return merged;
    }
  /// <summary>
  /// Picks one of three attack paths. A hidden building runs ExecuteAttack; a Nova kind, or one
  /// whose resolved display name is Nova, strikes all enemies. Any other building makes a single
  /// direct hit. The cooldown is reset at the end whichever path ran.
  /// </summary>
  internal void AttackEnemies(Enemy target, List<Enemy> enemies) {
      RecoilTimer = .4f;
      HasFired = false;
      if (this.IsHiddenState()) this.ExecuteAttack(target, enemies);
      else if (this.Kind == StringTable.NovaKind() || this.ResolveDisplayName() == StringTable.NovaKind()) this.NovaStrike(enemies);
      else {
        // Records health before the hit, so the damage actually dealt is measured after
        // resistances and capping. Clamping at zero keeps a hit that raised health from counting
        // negative.
        long healthBefore = target.get_Health();
        long damage = this.ComputeDamageFull(this.Damage(), out bool isCrit, target);
        target.TakeHit(damage, this.PrimaryElement(), this, false, null, 1f, isCrit, null, false);
        long dealt = System.Math.Max(0L, healthBefore - target.get_Health());
        // Leech scales the damage dealt by GetStatSpeed. For example, 200 dealt at 0.1 gives 20,
        // which goes to ApplyIncomingDamage; a truncated result of 0 is skipped.
        if (this.GetStatSpeed() > 0f && dealt > 0L)
        {
          long leech = (long) (dealt * this.GetStatSpeed());
          if (leech > 0L) this.ApplyIncomingDamage(leech);
        }
        this.ApplyBonusGain(dealt);
        if (this.PrimaryElement() == ElementType.Ice) {
          // The chill strength is 1 minus Chance, so a Chance of 0.3 applies a 0.7 chill, always
          // for 4 seconds.
          target.ApplyChill(1f - Chance, 4f);
        }
        this.SpawnSpiralHit(target);
      }
      attackCooldown = AttackInterval();
  }
  /// <summary>
  /// Aims at the first target that is present, checked in order: seeker, then caster, then hero,
  /// then the building's center. If all three optional targets are null, targetBuilding must be
  /// non-null. Only a seeker supplies an end height; every other target lands at height 0.
  /// </summary>
  internal void FireAt(Building targetBuilding, Seeker seeker, float startHeight, Caster caster = null, Core.Hero hero = null) {
      Vector2 origin = this.GetAnchorPoint();
      Vector2 destination = seeker != null ? seeker.Position : caster != null ? caster.Position : hero != null ? hero.Position : targetBuilding.GetCenter2();
      float endHeight = seeker != null ? seeker.VisualTop : 0f;
      Vector2 direction = destination - origin;
      // Normalizing a zero vector would yield NaN components, so a target exactly at the origin
      // falls back to pointing along +X.
      if (direction == Vector2.Zero)
        direction = new Vector2(1f, 0f);
      else
        direction.Normalize();
      RecoilTimer = .4f;
      if (this.Kind == StringTable.BurstKind()) this.SpawnBurstEffect();
      long damage = this.ComputeDamageFull(this.Damage(), out bool isCrit, null);
      int powderCount = this.CountItemTrait(ItemTrait.Ricochet);
      // Each Ricochet item adds 0.4 to the spread factor, capped at 1. The blast hits nearby foes
      // at that factor, and the main shot is scaled down to match. Two items give 0.8, so 100
      // damage blasts for 80 and the shot also deals 80. Three or more items leave the shot at
      // full damage.
      if (powderCount > 0) {
        float powderFactor = Math.Min(1f, .4f * powderCount);
        this.SpreadBlast(damage, targetBuilding, seeker, caster, hero, powderFactor);
        damage = Math.Max(1L, (long) (damage * powderFactor));
      }
      string kind = this.ResolveDisplayName();
      // Uses the building's own projectile texture when it has one and falls back to a shared
      // session texture otherwise.
      Texture2D texture = projectileTexture ?? GameSession.GetInstance().textures.GetTexture282();
      float distance = Vector2.Distance(origin, destination);
      Color burstColor = this.PrimaryElement() != ElementType.None ? ElementSpread.ElementColor(this.PrimaryElement()) : this.tint;
      // Instant kinds apply their damage right away through DamageTarget. The beam projectile that
      // follows is only visual: it is built with zero speed and zero damage and drawn as a segment
      // from origin to destination.
      if (kind == StringTable.TeslaKind() || kind == StringTable.LaserKind() || kind == StringTable.FrostKind() || kind == StringTable.CharmKind() || kind == StringTable.PrismKind()) {
        Projectile.DamageTarget(this, targetBuilding, seeker, damage, isCrit, destination, endHeight, caster, hero);
        Projectile beam = new Projectile(origin, direction, 0f, 1f, 0L, texture, this);
        beam.IsSegment = true;
        beam.SegmentStart = origin;
        beam.SegmentEnd = destination;
        beam.StartOffsetY = startHeight;
        beam.EndOffsetY = endHeight;
        beam.UseBeamEffect = this.PrimaryElement() == ElementType.Lightning || kind == StringTable.TeslaKind() || kind == StringTable.PrismKind();
        beam.SetCritical(isCrit);
        // Beam color is picked in order: Prism uses GlowColor, then any element color, then fixed
        // colors for Frost and Charm, and yellow for everything else.
        beam.BeamColor = kind == StringTable.PrismKind() ? GlowColor : this.PrimaryElement() != ElementType.None ? ElementSpread.ElementColor(this.PrimaryElement()) : kind == StringTable.FrostKind() ? Color.AliceBlue : kind == StringTable.CharmKind() ? Color.DeepPink : Color.Yellow;
        this.Projectiles.Add(beam);
        beam.PlayImpactSound();
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 8, burstColor, .45f);
      } else if (kind == StringTable.NovaKind()) {
        // Nova also damages instantly and spawns no projectile. It only adds muzzle and impact
        // particle bursts and a positional sound heard within 5000 units of the camera center.
        Projectile.DamageTarget(this, targetBuilding, seeker, damage, isCrit, destination, endHeight, caster, hero);
        ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
        Vector2 muzzle = Projectile.ApplyHeightOffset(origin, startHeight);
        particles.SpawnExplosionParticles(muzzle, 34, Color.White, 1.4f);
        particles.SpawnExplosionParticles(muzzle, 16, Color.LightYellow, 1f);
        particles.SpawnExplosionParticles(Projectile.ApplyHeightOffset(destination, endHeight), 20, burstColor, 1f);
        AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect02(), .9f, origin, GameSession.GetInstance().Camera2.GetCenter(), 5000f);
      } else if (kind == StringTable.FireballKind()) {
        // The extra 600 on the travel range lets the bolt overshoot a target that has moved. The
        // same margin is used by most of the projectile kinds below.
        FireBoltElement fireball = new FireBoltElement(origin, direction, 900f, distance + 600f, damage, GameSession.GetInstance().textures.GetSprite20(), this);
        fireball.SetElement(this.PrimaryElement());
        fireball.SetCritical(isCrit);
        fireball.SetTarget(targetBuilding);
        fireball.TargetSeeker = seeker;
        fireball.TargetCaster = caster;
        fireball.TargetHero = hero;
        fireball.HeightOffset = startHeight;
        fireball.Scale(2.4f);
        this.Projectiles.Add(fireball);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 10, burstColor, .5f);
      } else if (kind == StringTable.MortarKind()) {
        Projectile shell = new Projectile(origin, direction, 800f, distance + 600f, damage, texture, this);
        shell.SetElement(this.PrimaryElement());
        shell.SetCritical(isCrit);
        shell.SetTarget(targetBuilding);
        shell.TargetSeeker = seeker;
        shell.TargetCaster = caster;
        shell.TargetHero = hero;
        shell.HeightOffset = startHeight;
        shell.IsArc = true;
        shell.ArcStart = origin;
        shell.ArcEnd = destination;
        // Flight time grows with distance at 700 units per second, clamped between 0.6 and 1.6 s.
        // A 350-unit shot therefore takes 0.6 s and a 1400-unit shot takes 1.6 s.
        shell.ArcDuration = MathHelper.Clamp(distance / 700f, .6f, 1.6f);
        shell.ArcHeight = 260f;
        this.Projectiles.Add(shell);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 8, burstColor, .45f);
      } else if (kind == StringTable.VolleyKind() || kind == StringTable.RainbowKind()) {
        // Splits the damage over four shots with at least 1 each. 100 gives 25 per shot, while 2
        // gives 1 per shot, so tiny hits can total more than the original.
        long shotDamage = System.Math.Max(1L, damage / 4L);
        Vector2 side = new Vector2(-direction.Y, direction.X);
        for (int i = 0; i < 4; i++) {
          // Shots are offset along the perpendicular at -39, -13, 13 and 39 units. Their speeds
          // step from 650 to 920, so they spread out in flight.
          Projectile shot = new Projectile(origin + side * ((i - 1.5f) * 26f), direction, 650f + i * 90f, distance + 800f, shotDamage, texture, this);
          shot.SetElement(this.PrimaryElement());
          shot.SetCritical(isCrit);
          shot.SetTarget(targetBuilding);
          shot.TargetSeeker = seeker;
          shot.TargetCaster = caster;
          shot.TargetHero = hero;
          shot.HeightOffset = startHeight;
          if (kind == StringTable.RainbowKind())
            shot.SetTint(ChainColors[i % ChainColors.Length]);
          this.Projectiles.Add(shot);
        }
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 10, burstColor, .5f);
      } else if (kind == StringTable.VenomKind()) {
        // Three shots each take a third of the damage, at least 1. For example, 10 damage gives 3
        // per shot.
        long shotDamage = System.Math.Max(1L, damage / 3L);
        for (int i = 0; i < 3; i++) {
          float angle = (i - 1) * .16f;
          // Rotates the aim direction by -0.16, 0 and +0.16 radians using the standard 2D rotation
          // matrix, which makes a narrow fan. Speeds step 320, 360 and 400.
          Vector2 spreadDirection = new Vector2(direction.X * (float)System.Math.Cos(angle) - direction.Y * (float)System.Math.Sin(angle), direction.X * (float)System.Math.Sin(angle) + direction.Y * (float)System.Math.Cos(angle));
          Projectile shot = new Projectile(origin, spreadDirection, 320f + i * 40f, distance + 800f, shotDamage, texture, this);
          shot.SetElement(this.PrimaryElement());
          shot.SetCritical(isCrit);
          shot.SetTarget(targetBuilding);
          shot.TargetSeeker = seeker;
          shot.TargetCaster = caster;
          shot.TargetHero = hero;
          shot.HeightOffset = startHeight;
          shot.SetTint(Color.LimeGreen);
          shot.GrowthRate(1.2f);
          this.Projectiles.Add(shot);
        }
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 10, Color.LimeGreen, .5f);
      } else if (kind == StringTable.ShockKind()) {
        Projectile shot = new Projectile(origin, direction, 700f, distance + 600f, damage, texture, this);
        shot.SetElement(this.PrimaryElement());
        shot.SetCritical(isCrit);
        shot.SetTarget(targetBuilding);
        shot.TargetSeeker = seeker;
        shot.TargetCaster = caster;
        shot.TargetHero = hero;
        shot.HeightOffset = startHeight;
        // Shock is the default single shot with impact style 4. Orb uses 2, and Void and Heart
        // below use 1 and 3.
        shot.ImpactKind = 4;
        this.Projectiles.Add(shot);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 10, burstColor, .5f);
      } else if (kind == StringTable.EmberKind()) {
        FireBoltElement ember = new FireBoltElement(origin, direction, 700f, distance + 600f, damage, GameSession.GetInstance().textures.GetSprite20(), this);
        ember.SetElement(this.PrimaryElement());
        ember.SetCritical(isCrit);
        ember.SetTarget(targetBuilding);
        ember.TargetSeeker = seeker;
        ember.TargetCaster = caster;
        ember.TargetHero = hero;
        ember.HeightOffset = startHeight;
        ember.Scale(1.4f);
        this.Projectiles.Add(ember);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 8, burstColor, .45f);
      } else if (kind == StringTable.OrbKind()) {
        NovaOrbProjectile orb = new NovaOrbProjectile(origin, direction, 450f, distance + 600f, damage, GameSession.GetInstance().textures.GetSprite20(), this);
        orb.SetElement(this.PrimaryElement());
        orb.SetCritical(isCrit);
        orb.SetTarget(targetBuilding);
        orb.TargetSeeker = seeker;
        orb.TargetCaster = caster;
        orb.TargetHero = hero;
        orb.HeightOffset = startHeight;
        orb.ImpactKind = 2;
        this.Projectiles.Add(orb);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 12, Color.White, .6f);
      } else if (kind == StringTable.VoidKind() || kind == StringTable.HeartKind()) {
        Projectile shot = new Projectile(origin, direction, 650f, distance + 600f, damage, texture, this);
        shot.SetElement(this.PrimaryElement());
        shot.SetCritical(isCrit);
        shot.SetTarget(targetBuilding);
        shot.TargetSeeker = seeker;
        shot.TargetCaster = caster;
        shot.TargetHero = hero;
        shot.HeightOffset = startHeight;
        shot.SetTint(kind == StringTable.VoidKind() ? Color.Violet : Color.LightPink);
        shot.GrowthRate(1.15f);
        shot.ImpactKind = kind == StringTable.VoidKind() ? (byte) 1 : (byte) 3;
        this.Projectiles.Add(shot);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 10, burstColor, .5f);
      } else {
        // Any kind not matched above fires one straight shot at speed 800 with the default impact.
        Projectile shot = new Projectile(origin, direction, 800f, distance + 600f, damage, texture, this);
        shot.SetElement(this.PrimaryElement());
        shot.SetCritical(isCrit);
        shot.SetTarget(targetBuilding);
        shot.TargetSeeker = seeker;
        shot.TargetCaster = caster;
        shot.TargetHero = hero;
        shot.HeightOffset = startHeight;
        this.Projectiles.Add(shot);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(origin, startHeight), 8, burstColor, .45f);
      }
  }
  /// <summary>
  /// The cooldown is decremented every frame without a floor, so it can go well below zero.
  /// IsReloaded only checks that it is at or below zero. Recoil and hit-flash timers only count
  /// down while positive.
  /// </summary>
  internal void Update2(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> obstacles) {
      float elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;
      attackCooldown -= elapsed;
      if (RecoilTimer > 0f) RecoilTimer -= elapsed;
      if (hitFlash > 0f) hitFlash -= elapsed;
      // Walks both lists backwards so RemoveAt does not shift an unvisited element into the
      // current index. Each projectile is forced active and visible before its Update. A true
      // return from Update means it is finished and is removed.
      for (int i = Projectiles.Count - 1; i >= 0; i--) {
        this.Projectiles[i].SetActive(true);
        this.Projectiles[i].SetVisible(true);
        if (this.Projectiles[i].Update(gameTime, enemies, obstacles)) this.Projectiles.RemoveAt(i);
      }
      for (int j = this.Effects.Count - 1; j >= 0; j--) {
        this.Effects[j].Update(gameTime);
        if (this.Effects[j].IsExpired) this.Effects.RemoveAt(j);
      }
  }
  internal bool IsReloaded() {
      return attackCooldown <= 0f;
  }
  internal bool HasProjectiles() {
      return this.Projectiles.Count > 0;
  }
  internal bool IsRecoiling() {
      return RecoilTimer > 0f;
  }
  /// <summary>
  /// Turns the 0.4 s recoil into a pulse from 0 up to 1 and back. The progress t runs from 0 to 1,
  /// and sin(t^0.55 * pi) reaches its peak early, at t of about 0.28, so the kick is quick and the
  /// settle is slow.
  /// </summary>
  internal float RecoilProgress() {
      if (!(RecoilTimer <= 0f))
        return (float) System.Math.Sin(System.Math.Pow((double) (1f - RecoilTimer / .4f), 0.55) * System.Math.PI);
      return 0f;
  }
  internal Color GetElementColor() {
      if (this.PrimaryElement() == ElementType.None) {
        return new Color(255, 205, 115);
      }
      return ElementSpread.ElementColor(this.PrimaryElement());
  }
  /// <summary>
  /// Nothing is lit for a building with no health. The base glow radius grows 55 per level up to
  /// level 15, from 1250 to at most 2075.
  /// </summary>
  internal void DrawRings(LightRenderer lights) {
      if (!this.HasHealth()) return;
      Color color = this.PrimaryElement() != ElementType.None ? ElementSpread.ElementColor(this.PrimaryElement()) : this.tint;
      Vector2 center = this.GetCenter();
      float radius = 1250f + 55f * (float) System.Math.Min(this.Level2, 15);
      lights.AddLight(center, radius, Color.Lerp(color, Color.White, .35f), .48f);
      lights.AddLight(center, 430f, Color.Lerp(color, Color.White, .12f), .95f);
      float recoil = this.RecoilProgress();
      if (recoil > 0f) {
        // While recoiling, an extra light swells up to 30% past the base radius in step with
        // RecoilProgress.
        lights.AddLight(center, radius * (1f + .3f * recoil), Color.Lerp(this.GetElementColor(), Color.White, .3f), .5f * recoil);
      }
      if (hitFlash > 0f) {
        // The flash intensity is the remaining flash time over 0.2, squared, so 0.1 s left gives
        // 0.25.
        float flash = hitFlash / .2f;
        lights.AddLight(center, 700f, new Color(255, 240, 215), flash * flash);
      }
  }
  /// <summary>
  /// Stretches the sprite by up to 63.75 pixels at the middle of the recoil. A 255-pixel sprite
  /// peaks at (255 + 63.75) / 255 = 1.25. With no sprite or no recoil the scale stays at 1.
  /// </summary>
  internal float GetRecoilScale() {
      if (RecoilTimer <= 0f || Sprite == null)
        return 1f;
      float progress = 1f - RecoilTimer / .4f;
      float bump = 63.75f * (float) System.Math.Sin(progress * System.Math.PI);
      return ((float) Sprite.Height + bump) / (float) Sprite.Height;
  }
  internal void ResetReload() {
      this.attackCooldown = this.AttackInterval();
  }
  internal int GetProjectileCount() {
      return this.Projectiles.Count;
  }
  /// <summary>
  /// Only projectiles from startIndex on with a height of exactly zero get the new height, so
  /// earlier ones and any with a height already set are left alone. A negative start index is
  /// treated as 0.
  /// </summary>
  internal void ChargeProjectiles(int startIndex, float height) {
      for (int i = System.Math.Max(0, startIndex); i < this.Projectiles.Count; i++) {
        if (this.Projectiles[i].HeightOffset == 0f)
          this.Projectiles[i].HeightOffset = height;
      }
  }
  /// <summary>
  /// Gives no bonus until the enemy is below half health, using integer halving of MaxHealth. Below
  /// that, the bonus grows linearly to 0.05 per level at zero health and is capped at 0.8. For
  /// example, level 10 against an enemy at 25% health gives 1 + 0.05 * 10 * 0.5 = 1.25.
  /// </summary>
  private float GetFinisherMultiplier(Enemy enemy) {
      if (enemy == null || enemy.MaxHealth <= 0L || enemy.get_Health() >= enemy.MaxHealth / 2L)
      {
        return 1f;
      }
      float healthFraction = (float) enemy.get_Health() / (float) enemy.MaxHealth;
      float lowHealth = 1f - healthFraction / .5f;
      float bonus = .05f * (float) this.Level2 * lowHealth;
      bonus = System.Math.Min(bonus, .8f);
      return 1f + bonus;
  }
  public void UpdateGoldIncome(GameTime gameTime) {
      if (IsCollidable) {
          return;
      }
      // Income only accrues while a level is active, or while enemies can spawn and a start time
      // exists. Collidable buildings are skipped entirely.
      bool running = GameSession.GetInstance().IsLevelActive || (GameSession.GetInstance().CanSpawnEnemies() && GameSession.GetInstance().HasStartTime);
      if (Kind == StringTable.MineKind() && this.HasHealth() && running) {
        GoldTimer += (float) gameTime.ElapsedGameTime.TotalSeconds;
        if (GoldTimer >= 1f) {
          // Base gold is multiplied by the income, slow and damage factors and truncated. The
          // group's timed modifier is then added, and a negative total is floored at 0.
          int gold = (int) (GoldPerTick * IncomeMultiplier * GameSession.GetInstance().GetSlowFactor(Group) *
                           GameSession.GetInstance().GetDamageFactor(Group));
          int goldGained = System.Math.Max(0, gold + GameSession.GetInstance().GetTimedModifier(Group));
          // Only the local player's group is credited, and GoldEarned tracks the unmodified base.
          // The floating text still shows for every group.
          if (Group == GameSession.GetInstance().LocalPlayer.Level) {
            this.GoldEarned += GoldPerTick;
            GameSession.GetInstance().LocalPlayer.Gold += goldGained;
          }
          Vector2 position = this.GetAnchorPoint();
          this.RefreshLabels();
          FloatingTextManager.Show(ScoreLabel, StringTable.PlusPrefix() + goldGained, position + new Vector2(0f, 70f), Color.Gold, false, false, null, false, false, 1f, false, 0f);
          // Resetting to 0 instead of subtracting 1 drops any time past the one-second mark, so
          // ticks can run slightly slower than once per second.
          GoldTimer = 0f;
        }
      }
  }
  public void UpdateSupport(GameTime gameTime) {
      if (Kind == StringTable.ShrineKind() && this.HasHealth()) {
        float elapsed = (float) gameTime.ElapsedGameTime.TotalSeconds;
        // Healing ticks only count while a dialog is active and not yet ready, and only for the
        // local player's group. The timer resets each second either way, so skipped ticks are not
        // saved up.
        bool canHeal = GameSession.GetInstance().ActiveDialog != null && !GameSession.GetInstance().GetIsReady();
        HealTimer += elapsed;
        if (HealTimer >= 1f) {
          if (canHeal && Group == GameSession.GetInstance().LocalPlayer.Level) {
            this.TotalHealed += HealPerTick;
            GameSession.GetInstance().LocalPlayer.HealingDone += HealPerTick;
            Vector2 position = this.GetAnchorPoint();
            this.RefreshLabels();
            FloatingTextManager.Show(HealLabel, StringTable.PlusPrefix() + HealPerTick, position + new Vector2(0f, 70f), Color.GreenYellow, false, false, null, false, false, 1f, false, 0f);
          }
          HealTimer = 0f;
        }
        // Spawning continues only when there is no dialog or the dialog is ready and hosted here.
        // The level must also be active, no action taken, and an active level present.
        if (!(GameSession.GetInstance().ActiveDialog == null || (GameSession.GetInstance().GetIsReady() && GameSession.GetInstance().ActiveDialog.IsHost)) ||
            !GameSession.GetInstance().IsLevelActive || GameSession.GetInstance().ActionTaken || GameSession.GetInstance().ActiveLevel == null)
          return;
        SpawnTimer += elapsed;
        // The interval drops by 0.03 s per level from 4.5 s and never goes below 1 s. Level 50
        // gives 3.0 s, and any level from about 117 up gives the 1 s floor.
        float spawnInterval = System.Math.Max(1f, 4.5f - (float) this.Level2 * .03f);
        if (SpawnTimer >= spawnInterval) {
          SpawnTimer = 0f;
          // Minion stats come from the level's base values, raised to at least 10 health, 1 damage
          // and speed 120.
          long minionHealth = System.Math.Max(10L, GameSession.GetInstance().ActiveLevel.baseHealth);
          long minionDamage = System.Math.Max(1L, GameSession.GetInstance().ActiveLevel.baseDamage);
          int minionSpeed = System.Math.Max(120, GameSession.GetInstance().ActiveLevel.baseSpeed);
          GameSession.GetInstance().ActiveLevel.SpawnMinion(this.GetAnchorPoint(), Group, minionHealth, minionSpeed, minionDamage, true,
                       0, 0L, 0f, ElementType.None, ElementType.None, 0f, 1.75f, null, 5f, false, 750f, null, this, 0, 0, false);
          Vector2 position = this.GetAnchorPoint();
          this.RefreshLabels();
          FloatingTextManager.Show(BurstLabel, StringTable.SpawnNotice(), position + new Vector2(0f, 70f), Color.GreenYellow, false, false, null, false, false, 1f, false, 0f);
        }
      }
  }
  internal bool IsBombardType() {
      return this.Kind == StringTable.CannonKind() || this.Kind == StringTable.CatapultKind() || this.Kind == StringTable.BallistaKind() || this.Kind == StringTable.FrostKind();
  }
  internal bool IsTrapType() {
      return Kind == StringTable.SpikeTrapKind() || Kind == StringTable.FireTrapKind() || Kind == StringTable.SnareTrapKind() || Kind == StringTable.MineTrapKind() || Kind == StringTable.PitTrapKind();
  }
  /// <summary>
  /// A building can act only if it is alive and not disabled, and it is not a wall, barricade,
  /// shrine, burst or storage kind. It must also be a bombard or trap type, or have both positive
  /// Regen and positive attack range.
  /// </summary>
  internal bool CanAct() {
      return this.HasHealth() && !IsDisabled && Kind != StringTable.WallKind() && Kind != StringTable.BarricadeKind() && Kind != StringTable.ShrineKind() && Kind != StringTable.BurstKind() && Kind != StringTable.StorageKind() && (this.IsBombardType() || this.IsTrapType() || (this.Regen() > 0L && this.AttackRange() > 0f));
  }
  internal bool IsPlayable() {
      return this.CanAct() || Kind == StringTable.ShrineKind();
  }
  internal int CountItemTrait(ItemTrait trait) {
      // Decoy buildings report no traits at all, so none of the trait-based scales below affect
      // them.
      if (!(Kind == StringTable.DecoyKind()))
        return TraitUtility.CountTrait(Effects2, trait);
      return 0;
  }
  internal bool HasTrait(ItemTrait trait) {
      return CountItemTrait(trait) > 0;
  }
  internal Stats2 GetStats() {
      return StateMachine;
  }
  internal long GetOwnerKey() {
      // Offsets the index by 2^32, so every building key is above the range of a 32-bit int.
      return 4294967296L + CurrentIndex;
  }
  internal double GetDamageScale() {
      // Each DynamicPower item adds 40% damage and each TimeDilation item adds 20%.
      return 1.0 + .4f * this.CountItemTrait(ItemTrait.DynamicPower) + .2f * this.CountItemTrait(ItemTrait.TimeDilation);
  }
  internal double GetRateScale() {
      // DynamicPower slows the rate by 0.3 per item and TimeDilation raises it by 0.2, floored at
      // 0.1. Four DynamicPower items would give -0.2, which becomes 0.1.
      return System.Math.Max(0.1, 1.0 + .2f * this.CountItemTrait(ItemTrait.TimeDilation) - .3f * this.CountItemTrait(ItemTrait.DynamicPower));
  }
  internal double GetSpeedScale() {
      return 1.0 + .2f * this.CountItemTrait(ItemTrait.TimeDilation);
  }
  internal long GetBonusGold() {
    long bonus = BuffBonus;
    int lastStandCount = this.CountItemTrait(ItemTrait.LastStand);
    if (lastStandCount > 0 && this.ComputeSurvivability() > 0L)
    {
      // Uses MaxHealth over ComputeSurvivability as the remaining fraction, clamped to 0..1. Two
      // LastStand items at 50 of 200 give missing = 0.75 and add 150 to the bonus.
      double missing = 1.0 - System.Math.Clamp((double) this.MaxHealth() / (double) this.ComputeSurvivability(), 0.0, 1.0);
      bonus += (long) ((double) lastStandCount * missing * 100.0);
    }
    return bonus;
  }
  internal float GetEfficiency() {
      if (Effects2 == null || Effects2.Count == 0)
        return 0f;
      // A zero survivability counts as full health (1.0), which avoids a division by zero.
      double healthFraction = this.ComputeSurvivability() > 0L ? (double) this.MaxHealth() / (double) this.ComputeSurvivability() : 1.0;
      return TraitUtility.ComputeBonus(StateMachine, this.CountItemTrait(ItemTrait.Momentum), this.CountItemTrait(ItemTrait.LastStand), healthFraction) + (float) (.2f * this.CountItemTrait(ItemTrait.TimeDilation));
  }
  /// <summary>
  /// Hits every live enemy within effective range of the anchor except the source, for damage times
  /// factor with at least 1. It does nothing when there is no active level.
  /// </summary>
  private void SplashDamage(long damage, Enemy source, float factor) {
    EnemySpawner level = GameSession.GetInstance()?.ActiveLevel;
    if (level == null) return;

    long splash = Math.Max(1L, (long)(damage * factor));
    Vector2 origin = GetAnchorPoint();
    float radius = this.EffectiveRange();
    foreach (Enemy enemy in level.ActiveEnemies)
      if (!(enemy == null || enemy == source || !enemy.IsAlive() || Vector2.Distance(origin, enemy.Position) > radius))
            enemy.TakeHit(splash, PrimaryElement(), this, false, null, .8f, false, null, false);
  }
  /// <summary>
  /// Applies the Ricochet blast at damage times factor, at least 1, never critical, comparing
  /// squared distances against the squared effective range. A building is hit only when it is not
  /// the direct target, alive, enabled and not allied. It must also be on the opposing side: an
  /// auto-team building for a non-negative group, or a non-negative group for a negative group.
  /// </summary>
  private void SpreadBlast(long damage, Building sourceBuilding, Seeker sourceSeeker, Caster sourceCaster, Core.Hero sourceHero, float factor) {
    long blastDamage = Math.Max(1L, (long)(damage * factor));
    Vector2 origin = GetAnchorPoint();
    float radiusSquared = this.EffectiveRange() * this.EffectiveRange();
    Dictionary<Point, Building> buildings = GameSession.GetInstance().BuildingsByCell;
    if (buildings != null)
    {
      foreach (Building building in buildings.Values)
      {
        if (building != null && building != sourceBuilding && building.HasHealth() && !building.IsDisabled && !AutoBuilder.AreAllies(building.Group, this.Group)
            && (this.Group >= 0 ? AutoBuilder.IsAutoTeam(building.Group) : building.Group >= 0))
        {
          Vector2 center = building.GetCenter2();
          if (!(Vector2.DistanceSquared(origin, center) > radiusSquared))
          {
            Projectile.DamageTarget(this, building, null, blastDamage, false, center, 0f, null, null);
          }
        }
      }
    }
    List<Seeker> seekers = GameSession.GetInstance().HitTester?.Entries;
    if (seekers != null)
    {
      foreach (Seeker seeker in seekers)
      {
        if (seeker != null && seeker != sourceSeeker && seeker.IsAlive && !AutoBuilder.AreAllies(seeker.Team, this.Group) && !(Vector2.DistanceSquared(origin, seeker.Position) > radiusSquared))
        {
          Projectile.DamageTarget(this, null, seeker, blastDamage, false, seeker.Position, seeker.VisualTop, null, null);
        }
      }
    }
    // An auto-team owner can also hit the player caster. Any other owner with a non-negative group
    // hits living heroes instead. The direct target is excluded in both cases.
    if (AutoBuilder.IsAutoTeam(this.Group))
    {
      Caster caster = GameSession.GetInstance().player;
      if (caster != null && !caster.IsDead2() && caster != sourceCaster && Vector2.DistanceSquared(origin, caster.Position) <= radiusSquared)
      {
        Projectile.DamageTarget(this, null, null, blastDamage, false, caster.Position, 0f, caster, null);
      }
    }
    else if (this.Group >= 0)
    {
      foreach (Core.Hero hero in GameSession.GetInstance().Agents)
      {
        if (hero != null && !hero.IsDead && hero != sourceHero && !(Vector2.DistanceSquared(origin, hero.Position) > radiusSquared))
        {
          Projectile.DamageTarget(this, null, null, blastDamage, false, hero.Position, 0f, null, hero);
        }
      }
    }
  }
  /// <summary>
  /// Recomputes every buff from scratch from the eight surrounding tiles, so it must run again
  /// whenever neighbors or their items change. Dead, disabled-by-health, decoy and itemless
  /// neighbors contribute nothing.
  /// </summary>
  internal void ResetBuffs() {
      this.sensitivity = 0.0;
      this.BuffSpeed = 0.0;
      this.BuffRange = 0.0;
      this.BuffCoins = 0L;
      this.BuffHealing = 0L;
      this.BuffBonus = 0L;
      this.AuraBonus = 0f;
      this.BuffRecovery = 0f;
      Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
      if (buildings == null)
      {
        return;
      }
      for (int dy = -1; dy <= 1; dy++)
      {
        for (int dx = -1; dx <= 1; dx++)
        {
          if (dx == 0 && dy == 0)
          {
            continue;
          }
          if (buildings.TryGetValue(new Point(this.TilePoint().X + dx, this.TilePoint().Y + dy), out Building neighbor) && neighbor != null && neighbor != this && neighbor.HasHealth() && neighbor.Effects2 != null && !(neighbor.Kind == StringTable.DecoyKind()))
          {
            for (int k = 0; k < neighbor.Effects2.Count; k++)
            {
              ItemDefinition item = neighbor.Effects2[k];
              // Each Banner item adds 10% of its stats. The fields map as written: sensitivity
              // takes MaxDamage, BuffSpeed takes Range, BuffRange takes Speed, BuffBonus takes
              // rounded MaxStack, AuraBonus takes Value and BuffRecovery takes MinDamage.
              if (item != null && item.Traits == ItemTrait.Banner)
              {
                this.sensitivity += item.MaxDamage * 0.1f;
                this.BuffSpeed += item.Range * 0.1f;
                this.BuffRange += item.Speed * 0.1f;
                this.BuffBonus += (long)System.Math.Round((double)(item.MaxStack * 0.1f));
                this.AuraBonus += item.Value * 0.1f;
                this.BuffRecovery += item.MinDamage * 0.1f;
              }
            }
            int pierCount = neighbor.CountItemTrait(ItemTrait.Beacon);
            if (pierCount <= 0)
            {
              continue;
            }
            // Counts the beacon holder's live neighbors, this building included, so its output is
            // shared among them. One Beacon item with four live neighbors gives each a quarter of
            // its boosted Regen, effective health and experience.
            int neighborCount = 0;
            for (int ny = -1; ny <= 1; ny++)
            {
              for (int nx = -1; nx <= 1; nx++)
              {
                if ((nx == 0 && ny == 0) || !buildings.TryGetValue(new Point(neighbor.TilePoint().X + nx, neighbor.TilePoint().Y + ny), out Building other) || other == null || other == neighbor || !other.HasHealth())
                {
                  continue;
                }
                neighborCount++;
              }
            }
            if (neighborCount > 0)
            {
              double share = (double)pierCount / (double)neighborCount;
              this.BuffCoins += (long)((double)neighbor.Regen() * (1.0 + neighbor.GetBuffMultiplier()) * share);
              this.BuffHealing += (long)((double)neighbor.EffectiveHealth() * share);
              this.BuffBonus += (long)((double)neighbor.Experience() * share);
            }
          }
        }
      }
  }
  internal double GetBuffMultiplier() {
      return this.TotalDuration();
  }
  public int GetMaxAmmo() {
      // Capacity is 10 plus the level, with a negative level treated as 0.
      return 10 + Math.Max(0, this.Level2);
  }
  public int GetUsedSlots() {
    int used = 0;
    for (int i = 0; i < this.Counts.Length; i++)
    {
      used += this.Counts[i];
    }
    return used;
  }
  public int GetFreeSlots() {
      return Math.Max(0, this.GetMaxAmmo() - this.GetUsedSlots());
  }
  public bool CanUpgrade() {
      // Upgrading requires no board or active layout, a building that can act, ownership by the
      // local player's group and at least one free slot.
      return !GameSession.GetInstance().HasBoard() && !GameSession.GetInstance().HasActiveLayout() && this.CanAct() && this.Group == GameSession.GetInstance().LocalPlayer.Level && this.GetFreeSlots() > 0;
  }
  /// <summary>
  /// Adds a single point when the index is valid and a slot is free. Unless silent, the new counts
  /// are sent through the active dialog if there is one.
  /// </summary>
  public bool TryAddOne(int index, bool silent = false) {
      if (index < 0 || index >= this.Counts.Length)
      {
        return false;
      }
      if (this.GetFreeSlots() <= 0)
      {
        return false;
      }
      this.Counts[index]++;
      if (!silent)
      {
        GameSession.GetInstance().ActiveDialog?.SendTileAttributes(this.TilePoint(), this.CurrentIndex, this.Counts);
      }
      return true;
  }
  public int TryAddAmount(int index, int amount, bool silent = false) {
      if (index < 0 || index >= this.Counts.Length || amount <= 0)
      {
        return 0;
      }
      // Adds only as many points as are free. Asking for 5 with 3 free adds 3 and returns 3, and a
      // return of 0 means nothing changed.
      int added = Math.Min(amount, this.GetFreeSlots());
      if (added <= 0)
      {
        return 0;
      }
      this.Counts[index] += added;
      if (!silent)
      {
        GameSession.GetInstance().ActiveDialog?.SendTileAttributes(this.TilePoint(), this.CurrentIndex, this.Counts);
      }
      return added;
  }
  public void ClearCounts(bool silent = false) {
      Array.Clear(this.Counts, 0, this.Counts.Length);
      if (!silent)
      {
        GameSession.GetInstance().ActiveDialog?.SendTileAttributes(this.TilePoint(), this.CurrentIndex, this.Counts);
      }
  }
  /// <summary>
  /// Copies only up to the shorter of the two arrays and turns negative values into 0. It does not
  /// cap the total at capacity and sends nothing.
  /// </summary>
  public void SetCounts(int[] counts) {
      if (counts == null)
      {
        return;
      }
      int count = Math.Min(counts.Length, this.Counts.Length);
      for (int i = 0; i < count; i++)
      {
        this.Counts[i] = Math.Max(0, counts[i]);
      }
  }
  public void FillSlots() {
      int free = this.GetFreeSlots();
      if (free <= 0)
      {
        return;
      }
      // Distributes the free points round-robin over the preset order, starting where the used
      // count leaves off. With an order of length 3, 4 used and 2 free, indices 1 and 2 of the
      // order each get a point. Nothing is sent.
      PresetKind[] order = Presets.Select(this.IsBombardType());
      int used = this.GetUsedSlots();
      for (int i = 0; i < free; i++)
      {
        this.Counts[(int)order[(used + i) % order.Length]]++;
      }
  }
  private double GetBaseRate() {
      // Non-auto groups get ten times the rate of auto-team groups: 0.01 against 0.001.
      if (!AutoBuilder.IsAutoTeam(this.Group))
      {
        return 0.01;
      }
      return 0.001;
  }
  private double GetWeightedCount(StatKind kind) {
      // Five points in a stat give 0.05 for a non-auto group and 0.005 for an auto-team group.
      return this.Counts[(int)kind] * this.GetBaseRate();
  }
}
