/*
 * Runs one spell cast for a hero. It first rejects the cast if the spell is null, the hero is
 * dead, the spell is locked, the spell's trait value is positive, or a status effect blocks
 * casting. It then writes the spell's cooldown and builds one damage figure, which item traits,
 * skills and buffs raise in a fixed order. It clamps the target point to a per-kind cast range and
 * dispatches on the spell's kind, either applying the effect at once or queueing callbacks on
 * DelayedActions. All queued effects share one DamageScaling instance. After the switch, a few
 * traits add follow-up effects around a shared effect center, and the method returns true.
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
        public bool CastSkill(SpellData spell, Vector2 target, DungeonMap map)
        {
            // One DamageScaling object is built here and handed by reference to every deferred
            // effect object below. Its Particles, Tint, Boosted and Multiplier fields are all set
            // before the switch and never changed afterwards, so every queued callback sees the
            // same values.
            DamageScaling scaling = new DamageScaling();
            scaling.Owner = this;
            scaling.Map = map;
            // The null and death checks come first. Every later line dereferences spell and
            // assumes the hero can act.
            if (spell == null || this.IsDead())
            {
                return false;
            }
            // Check if skill is unlocked first
            if (!this.UnlockedAbilities.Contains(spell.Id))
            {
                return false;
            }
            if (this.GetTraitValue(spell.Id) > 0f)
            {
                return false;
            }
            // spell is replaced by the result of WithRank, using the hero's rank for this id.
            // Every later read of Power, Duration, Radius, Cooldown and Level uses the ranked
            // value.
            spell = spell.WithRank(this.GetAbilityRank(spell.Id));
            // Casting is blocked while DeathMarkTimer or FrostTimer is positive, or while
            // HasWorldFlag is true. The frost case is tested separately only to pick the cyan
            // colour and the frozen text. Every other blocking cause shows the purple colour and
            // the silenced text. Returning here also skips the cooldown write.
            if (this.DeathMarkTimer > 0f || this.FrostTimer > 0f || this.HasWorldFlag())
            {
                bool frozen = this.FrostTimer > 0f;
                Color blockedColor = frozen
                    ? new Color(150, 215, 255)
                    : new Color(170, 90, 255);
                MainGame.Instance().Particles()?.SpawnImplosion(this.Position, 160f, 10, blockedColor);
                FloatingText.Show($"{Localization.LocalizedText.CastBlockedKey()}{this.GetLevel()}", frozen ? Localization.LocalizedText.FrozenText() : Localization.LocalizedText.SilencedText(), this.Position, blockedColor);
                return false;
            }
            // The trial completion tick runs only for the hero that MainGame.Instance() reports as
            // its Hero, and only when stackingDisabled is false.
            if (!this.stackingDisabled && this == MainGame.Instance().Hero)
            {
                TrialManager.TickCompletion();
            }
            // Essence Hoarder: shorter cooldown, doubled damage.
            bool essenceHoarder = this.CountTrait(ItemTrait.Essencehoarder) > 0;
            // The cooldown is stored in statusTimers under the spell id. With Essence Hoarder it
            // is first multiplied by GlowAlpha. This write happens on every cast that passes the
            // checks above, including casts that later find no target.
            this.statusTimers[spell.Id] = essenceHoarder ? spell.Cooldown * this.GlowAlpha : spell.Cooldown;
            this.ActivateShield();
            // Damage is a long that is rescaled step by step below. Nearly every multiplier is
            // followed by Math.Max(1, ...), so no step can bring it under 1. Example: base 100,
            // Essence Hoarder gives 200, one Mana Surge stack gives 260, and Blood Ritual without
            // the flag gives 416.
            long damage = this.GetDamageOutput();
            if (essenceHoarder)
            {
                damage = System.Math.Max(1L, (long)(damage * 2.0));
            }
            scaling.Particles = MainGame.Instance().Particles();
            scaling.Tint = this.GetHeroColor(spell);
            // Lingering Flame: time since the last cast of the same spell ramps its power.
            int lingeringFlame = this.CountTrait(ItemTrait.Lingeringflame);
            // Lingering Flame reads the time stored in statBonuses for this spell id and grants
            // 10% per stack per unit of that time, capped at 50%. Example: 2 stacks and 1.5 stored
            // gives 0.3, so 100 damage becomes 130. With 3 stacks and 2.0 stored, 0.6 is capped to
            // 0.5.
            if (lingeringFlame > 0 && this.statBonuses.TryGetValue(spell.Id, out float lingerTime) && lingerTime > 0f)
            {
                float lingerBonus = System.Math.Min(0.5f, 0.1f * lingeringFlame * lingerTime);
                damage = System.Math.Max(1L, (long)(damage * (1.0 + lingerBonus)));
                // The 0.49 threshold is compared against a float that is capped at exactly 0.5f.
                // In practice this means the spiral and floating text appear only when the bonus
                // has reached its cap.
                if (lingerBonus >= 0.49f)
                {
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 10, new Color(200, 140, 255), 1.3f);
                    FloatingText.Show($"{Localization.LocalizedText.LingeringFlameKey()}{this.GetLevel()}", Localization.LocalizedText.LingeringFlameText(), this.Position + new Vector2(0f, -230f), new Color(200, 140, 255), false, false, (Texture2D)null, false, false, 1.5f, false, 0f);
                }
            }
            // The entry is zeroed on every cast, whether or not Lingering Flame is owned. The next
            // cast of this spell therefore reads only what builds up after this one.
            this.statBonuses[spell.Id] = 0f;
            // Mana Surge: casting above 80% empowers the cast
            int manaSurge = this.CountTrait(ItemTrait.Manasurge);
            // The test uses current and maximum health: the cast is empowered when health is at
            // least 80% of max health. The max-health-above-zero guard keeps a hero with no health
            // pool out. Each stack adds 30%. Example: 2 stacks turn 100 into 160.
            if (manaSurge > 0 && this.GetMaxHealth() > 0L && this.GetHealth() >= (long)(this.GetMaxHealth() * 0.8f))
            {
                damage = System.Math.Max(1L, (long)(damage * (1.0 + 0.3f * manaSurge)));
                scaling.Particles?.SpawnGlowingUpwardParticles(this.Position, 8, new Color(255, 240, 170), 1.4f);
            }
            // Unpredictability: consume a banked surge to empower this spell
            if (this.AuraActivated)
            {
                this.AuraActivated = false;
                int unpredictability = this.CountTrait(ItemTrait.Unpredictability);
                if (unpredictability > 0)
                {
                    damage = System.Math.Max(1L, (long)(damage * (1.0 + 0.5f * unpredictability)));
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 10, this.ChargeColor, 1.3f);
                    FloatingText.Show($"{Localization.LocalizedText.UnpredictabilityKey()}{this.GetLevel()}", Localization.LocalizedText.UnpredictabilityText(), this.Position + new Vector2(0f, -210f), this.ChargeColor, false, false, (Texture2D)null, false, false, 1.3f, false, 0f);
                }
            }
            // Piercing Focus is additive, not a multiplier: kill count times 0.12 when the world
            // is ready (0.08 otherwise), times the skill multiplier. Example: 50 kills, world
            // ready, multiplier 1 adds 6. The added amount is never below 1.
            if (this.HasAbility(Skill.PiercingFocus) && this.GetKillCount() > 0L)
            {
                damage += System.Math.Max(1L, (long)(this.GetKillCount() * (MainGame.Instance().IsWorldReady() ? 0.12 : 0.08) * this.GetAbilityMultiplier(Skill.PiercingFocus)));
            }
            // Overcharge and the ArcTimer effect are summed into one factor and applied once.
            // HasteTimer is added directly as the bonus while ArcTimer runs, and the Overdrive
            // case below sets both. Example: Overcharge at multiplier 1 (0.3) plus HasteTimer 0.2
            // gives ×1.5.
            float castBonus = 0f;
            if (this.HasAbility(Skill.Overcharge)) castBonus += 0.3f * this.GetAbilityMultiplier(Skill.Overcharge);
            if (this.ArcTimer > 0f) castBonus += this.HasteTimer;
            if (castBonus > 0f)
            {
                damage = System.Math.Max(1L, (long)(damage * (1.0 + castBonus)));
                if (this.ArcTimer > 0f) scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 8, this.AccentColor, 1.1f);
            }
            // Bladestorm: shortens the cooldowns of the other hotbar skills.
            int bladestorm = this.CountTrait(ItemTrait.Bladestorm);
            // Bladestorm skips slots that are empty, hold the spell just cast, or have no positive
            // timer. It therefore only shortens cooldowns that are actually running on other
            // skills, and it is turned off when stackingDisabled is set.
            if (bladestorm > 0 && !this.stackingDisabled)
            {
                int slotCount = this.Hotbar.Length;
                for (int slot = 0; slot < slotCount; slot += 1)
                {
                    string slotSpell = this.Hotbar[slot];
                    if (string.IsNullOrEmpty(slotSpell) || slotSpell == spell.Id) continue;
                    if (!this.statusTimers.TryGetValue(slotSpell, out float remaining) || remaining <= 0f) continue;
                    // The reduction is 15% per stack of the skill's roster cooldown, falling back
                    // to 10 when FindUnitByName returns null. The result is floored at zero.
                    // Example: roster cooldown 20 with 2 stacks removes 6, so 4 seconds left
                    // become 0.
                    float reduction = (UnitRoster.FindUnitByName(slotSpell)?.Cooldown ?? 10f) * 0.15f * bladestorm;
                    this.statusTimers[slotSpell] = System.Math.Max(0f, remaining - reduction);
                }
                scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 6, new Color(200, 140, 255), 1.0f);
            }
            // Blood ritual: empowers the cast at the price of 5% of maximum health.
            if (this.BloodRitual)
            {
                // The damage boost applies even when stackingDisabled is set, but the health cost
                // below does not. Hero flag BitEight raises the multiplier from 1.6 to 2.0.
                damage = System.Math.Max(1L, (long)(damage * (this.HasHeroFlag(PixelFlags.BitEight) ? 2.0 : 1.6)));
                if (!this.stackingDisabled)
                {
                    // The cost is 5% of max health, at least 1, but never more than health minus
                    // 1, so the ritual cannot kill. Example: max 1000 with 30 health costs min(50,
                    // 29) = 29. With 1 health the cost is 0 and the block is skipped.
                    long healthCost = System.Math.Min(System.Math.Max(1L, (long)(this.GetMaxHealth() * 0.05)), System.Math.Max(0L, this.GetHealth() - 1L));
                    if (healthCost > 0L)
                    {
                        this.SetHealth(this.GetHealth() - healthCost);
                        Color bloodColor = new Color(200, 30, 50);
                        scaling.Particles?.SpawnImplosion(this.Position, 220f, 22, bloodColor);
                        scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 8, bloodColor, 1.0f);
                        FloatingText.Show($"{Localization.LocalizedText.BloodRitualKey()}{this.GetLevel()}", '-', healthCost, this.Position + new Vector2(0f, -130f), bloodColor, false, false, (Texture2D)null, false, false, 1f, false);
                    }
                }
            }
            this.ShowHeroLabel(spell, scaling.Tint);
            // TriggerBurst runs only when DebugDrawEnabled is true, and never for Aura spells.
            if (this.DebugDrawEnabled && spell.Kind != SkillKind.Aura)
            {
                this.TriggerBurst();
            }
            bool isArcher = this.Class() == HeroClass.Archer;
            // For archers, the spell's radius grows or shrinks with move speed relative to 600.
            // Example: move speed 900 gives ×1.5, so a 200 radius becomes 300. Other classes keep
            // a factor of 1.
            float speedScale = isArcher ? (this.MoveSpeed() / 600f) : 1f;
            float radius = spell.Radius * speedScale;
            // Boosted and Multiplier are set on scaling just before Apply runs on the radius.
            // Multiplier is 1 plus 0.15 per Concussive stack, so 2 stacks give 1.3. Later calls to
            // scaling.Apply(spell.Radius) start from the unscaled spell radius, without the archer
            // factor.
            scaling.Boosted = MainGame.Instance().IsWorldReady();
            scaling.Multiplier = 1f + 0.15f * this.CountTrait(ItemTrait.Concussive);
            radius = scaling.Apply(radius);
            // Each kind gets a floor on its reach, and move speed raises it above that floor.
            // Example: a Blink with move speed 300 reaches 450, and with 800 it reaches 800. Kinds
            // not listed simply use move speed.
            float castRange = spell.Kind switch
            {
                SkillKind.Blink => System.Math.Max(this.MoveSpeed(), 450f),
                SkillKind.Leap or SkillKind.Vortex => System.Math.Max(this.MoveSpeed(), 700f),
                SkillKind.Ambush or SkillKind.Gravity or SkillKind.Ricochet or SkillKind.DeathMark => System.Math.Max(this.MoveSpeed(), 500f),
                SkillKind.Dash => System.Math.Max(this.MoveSpeed(), 650f),
                SkillKind.Execute => System.Math.Max(this.MoveSpeed(), 500f),
                SkillKind.Fireball => System.Math.Max(this.MoveSpeed(), 520f),
                SkillKind.Implosion => System.Math.Max(this.MoveSpeed(), 700f),
                SkillKind.ChainBlast => System.Math.Max(this.MoveSpeed(), 650f),
                _ => this.MoveSpeed()
            };
            // When the world is ready, reach is also raised to at least DefaultRange.
            if (scaling.Boosted)
            {
                castRange = System.Math.Max(castRange, this.DefaultRange);
            }
            Vector2 toTarget = target - this.Position;
            // A target beyond reach is pulled back along the same direction onto the reach circle.
            // Example: a point 1000 away with reach 520 becomes the point 520 away in that
            // direction. Everything after this, including the network message and the echo recast,
            // uses the clamped target.
            if (toTarget.Length() > castRange)
            {
                toTarget.Normalize();
                target = this.Position + toTarget * castRange;
            }
            if (MainGame.Instance().IsWorldReady())
            {
                CameraShaker.Focus(target);
            }
            // The cast is reported to the active battle and the animator using the clamped target.
            // Both calls do nothing when their reference is null.
            MainGame.Instance().ActiveBattle?.SendCast(this.GetLevel(), spell.Id, this.Position, target, spell.Level);
            MainGame.Instance().Animator?.PlayCast(spell.Id, this.Position, target);
            this.IsChaining = true;
            // Firewall: damaging area spells pull enemies toward their center.
            if (this.CountTrait(ItemTrait.Firewall) > 0 && radius > 0f && spell.Kind is (SkillKind.Cataclysm or SkillKind.Blizzard or SkillKind.FireNova or SkillKind.ChainLightning or SkillKind.Blink or SkillKind.Taunt or SkillKind.Earthquake or SkillKind.Sacrifice))
            {
                Vector2 pullCenter = spell.Kind is (SkillKind.FireNova or SkillKind.Taunt or SkillKind.Earthquake or SkillKind.Sacrifice) ? this.Position : target;
                Color pullColor = new Color(170, 90, 255);
                int pulled = 0;
                foreach (Creature enemy in this.GetUnitsById().Values)
                {
                    if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                    Vector2 enemyPosition = this.GetAnchorPosition(enemy);
                    float distance = Vector2.Distance(pullCenter, enemyPosition);
                    // Enemies closer than BeamLength are skipped, which also keeps the division on
                    // the next line away from very small distances. The vector passed to
                    // MoveToPoint is the offset to the center, shortened so that its end stops
                    // BeamLength short of the center. Example: distance 500 with BeamLength 100
                    // gives 0.8 of the offset.
                    if (distance > radius || distance < this.BeamLength) continue;
                    Vector2 pull = (pullCenter - enemyPosition) * (1f - this.BeamLength / distance);
                    MainGame.Instance().MoveToPoint(enemy, pull);
                    // The post-increment makes only the first 12 pulled enemies draw tracer lines,
                    // while every enemy is still pulled.
                    if (pulled++ < 12) scaling.Particles?.SpawnTracerLine(enemyPosition, pullCenter, pullColor, 6);
                }
                if (pulled > 0)
                {
                    scaling.Particles?.SpawnImplosion(pullCenter, radius, 40, pullColor);
                    scaling.Particles?.SpawnShockwaveRing(pullCenter, radius, pullColor, 0.5f, 10f);
                    FloatingText.Show($"{Localization.LocalizedText.FirewallKey()}{this.GetLevel()}", Localization.LocalizedText.FirewallText(), pullCenter + new Vector2(0f, -120f), pullColor, false, false, (Texture2D)null, false, false, 1.4f, false, 0f);
                }
            }
            switch (spell.Kind)
            {
                case SkillKind.Smite:
                {
                    FlashEffect flash = new FlashEffect();
                    flash.Scaling = scaling;
                    // The spell whose id matches VolleySpellId fires four staggered projectiles
                    // instead of striking a single target. All four share one FlashData, so each
                    // carries the same per-shot Duration value.
                    if (spell.Id == Localization.LocalizedText.VolleySpellId())
                    {
                        FlashData volley = new FlashData();
                        volley.Flash = flash;
                        this.PlaySound(MainGame.Instance().Hud?.ChargeSounds(), this.Position, 0.9f);
                        Vector2 aim = target - this.Position;
                        // A target exactly on the hero would give a zero aim vector and a
                        // meaningless angle, so aim falls back to the +X direction.
                        if (aim == Vector2.Zero) aim = new Vector2(1f, 0f);
                        float aimAngle = MathF.Atan2(aim.Y, aim.X);
                        // The spell's damage is split over four shots, with each share kept at
                        // least 1. Example: 100 damage at Power 2 gives 50 per shot.
                        volley.Duration = System.Math.Max(1L, (long)(damage * spell.Power / 4f));
                        for (int shot = 0; shot < 4; shot += 1)
                        {
                            ProjectileEffect projectile = new ProjectileEffect();
                            projectile.Data = volley;
                            // The shot offsets (shot - 1.5) × 0.05 give -0.075, -0.025, 0.025 and
                            // 0.075 radians, fanning the volley symmetrically around the aim. The
                            // delays are 0, 0.12, 0.24 and 0.36 seconds.
                            float shotAngle = aimAngle + ((shot - 1.5f) * 0.05f);
                            projectile.Offset = new Vector2(MathF.Cos(shotAngle), MathF.Sin(shotAngle));
                            this.DelayedActions.Add(new DelayedAction { Delay = shot * 0.12f, Callback = projectile.SpawnProjectile, });
                        }
                        this.PlayExplosionEffect(this.Position, volley.Flash.Scaling.Tint, 0.8f);
                        volley.Flash.Scaling.Particles?.SpawnNovaPulse(this.Position, 130f, volley.Flash.Scaling.Tint, 30, 420f, 16, 0.7f);
                    }
                    else
                    {
                        (Creature, GameContext) hit = this.FindTarget(target, 260f, flash.Scaling.Map);
                        // The target is chosen in priority order: the creature from FindTarget,
                        // then the structure from FindTarget, then the nearest minion, then the
                        // nearest rival hero, all searched within 260 of the target. Only the
                        // first match is hit. The rival is hit through ApplyDrain, keyed by the
                        // dictionary key.
                        Creature hitEnemy = hit.Item1;
                        GameContext hitStructure = hit.Item2;
                        if (hitEnemy != null)
                        {
                            this.ApplyDamage(hitEnemy, (long)(damage * spell.Power));
                        }
                        else if (hitStructure != null)
                        {
                            this.ApplyMinionDamage(hitStructure, (long)(damage * spell.Power));
                        }
                        else
                        {
                            Minion minion = this.FindNearestMinion(target, 260f);
                            if (minion != null)
                            {
                                minion.TakeDamage((long)(damage * spell.Power));
                                // A minion hit calls TakeDamage directly, so on-hit effects are
                                // applied here by hand. Creature hits route through ApplyDamage
                                // instead.
                                this.ApplyOnHitEffects((long)(damage * spell.Power));
                            }
                            else
                            {
                                KeyValuePair<int, Hero2>? rival = this.FindNearestEnemy(target, 260f, false);
                                if (rival.HasValue) this.ApplyDrain(rival.Value.Key, (long)(damage * spell.Power));
                            }
                        }
                        this.SpawnTetherEffect(this.Position, target, flash.Scaling.Tint);
                        this.PlayExplosionEffect(target, flash.Scaling.Tint, 1.5f);
                        flash.Scaling.Particles?.SpawnDivinePillar(target, 36, Color.White, flash.Scaling.Tint, 480f, 55f);
                        flash.Scaling.Particles?.SpawnNovaPulse(target, 190f, flash.Scaling.Tint, 50, 400f, 26, 1.0f);
                        MainGame.Instance().Camera?.Shake(4f, 0.22f);
                        flash.Origin = target;
                        // The visuals play at the target whether or not anything was hit. The
                        // flash callback is queued 0.15 seconds later with its origin set to the
                        // target.
                        this.DelayedActions.Add(new DelayedAction { Delay = 0.15f, Callback = flash.Flash, });
                    }
                    break;
                }
                case SkillKind.FrostBolt:
                {
                    Color frostColor = new Color(150, 225, 255);
                    (Creature, GameContext) frostHit = this.FindTarget(target, 260f, scaling.Map);
                    Creature frostEnemy = frostHit.Item1;
                    GameContext frostStructure = frostHit.Item2;
                    if (frostEnemy != null)
                    {
                        this.ApplyDamage(frostEnemy, (long)(damage * spell.Power));
                        if (frostEnemy.HasHealth()) MainGame.Instance().MoveEntity(frostEnemy, 0.1f, spell.Duration);
                    }
                    else if (frostStructure != null)
                    {
                        this.ApplyMinionDamage(frostStructure, (long)(damage * spell.Power));
                    }
                    else
                    {
                        Minion frostMinion = this.FindNearestMinion(target, 260f);
                        if (frostMinion != null)
                        {
                            frostMinion.TakeDamage((long)(damage * spell.Power));
                            this.ApplyOnHitEffects((long)(damage * spell.Power));
                        }
                        else
                        {
                            KeyValuePair<int, Hero2>? frostRival = this.FindNearestEnemy(target, 260f, false);
                            if (frostRival.HasValue) this.ApplyDrain(frostRival.Value.Key, (long)(damage * spell.Power));
                        }
                    }
                    this.SpawnTetherEffect(this.Position, target, frostColor);
                    this.PlayExplosionEffect(target, frostColor, 1.6f);
                    scaling.Particles?.SpawnSnowflakeBurst(target, 230f, frostColor, 6);
                    scaling.Particles?.SpawnFrostShards(target, 24, Color.LightCyan);
                    // The crystal cage lasts at least 1 second, even when spell.Duration is
                    // shorter.
                    scaling.Particles?.SpawnCrystalCage(target, System.Math.Max(1f, spell.Duration), frostColor, 10, 95f, this.OrbitRadius);
                    this.SpawnAftershock(target, 200f, frostColor);
                    break;
                }
                case SkillKind.Cataclysm:
                {
                    // The spell whose id matches VoidNovaSpellId does not damage now. It queues a
                    // SustainPulse holding the full damage, which fires after RingThickness
                    // seconds.
                    if (spell.Id == Localization.LocalizedText.VoidNovaSpellId())
                    {
                        SustainPulse sustain = new SustainPulse();
                        sustain.Scaling = scaling;
                        sustain.Position = target;
                        sustain.Radius = radius;
                        sustain.Duration = (long)(damage * spell.Power);
                        this.TryCastAbility(spell, this.Position, sustain.Position, this, sustain.Radius, 0f);
                        this.DelayedActions.Add(new DelayedAction { Delay = this.RingThickness, Callback = sustain.Sustain, });
                    }
                    else
                    {
                        // Every other Cataclysm deals its damage at once to everything in the
                        // radius. The last argument, int.MaxValue, is passed where other callers
                        // also pass it.
                        this.ApplyAreaHit(target, radius, (long)(damage * spell.Power), 0f, scaling.Map, int.MaxValue);
                        this.PlayExplosionEffect(target, scaling.Tint, 2.1f);
                        scaling.Particles?.SpawnNovaPulse(target, radius, scaling.Tint, 80, 420f, 44, 1.2f);
                        this.SpawnAftershock(target, radius, scaling.Tint);
                        MainGame.Instance().Camera?.Shake(6f, 0.3f);
                    }
                    break;
                }
                case SkillKind.Blizzard:
                {
                    // Blizzard deals its area damage with spell.Duration passed as the fourth
                    // argument. Its own visuals play only when TryCastAbility returns false.
                    this.ApplyAreaHit(target, radius, (long)(damage * spell.Power), spell.Duration, scaling.Map, int.MaxValue);
                    if (!this.TryCastAbility(spell, this.Position, target, this, radius, 0f))
                    {
                        Color blizzardColor = Color.Lerp(scaling.Tint, new Color(150, 225, 255), 0.4f);
                        this.PlayExplosionEffect(target, blizzardColor, 1.7f);
                        scaling.Particles?.SpawnNovaPulse(target, radius, blizzardColor, 60, 380f, 30, 1.0f);
                        scaling.Particles?.SpawnSnowfall(target, radius, 36);
                        scaling.Particles?.SpawnFrostShards(target, 18, Color.LightCyan);
                        this.SpawnAftershock(target, radius, blizzardColor);
                    }
                    break;
                }
                case SkillKind.FireNova:
                {
                    // The same burn value, at least 1, is handed to every enemy in the radius
                    // around the hero (not around the target), together with spell.Duration.
                    long burnDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (enemy.HasHealth() && this.IsValidTarget(enemy) && Vector2.Distance(this.Position, this.GetAnchorPosition(enemy)) <= radius)
                        {
                            MainGame.Instance().ApplyDamage(enemy, spell.Duration, burnDamage);
                            scaling.Particles?.SpawnFlameJet(this.GetAnchorPosition(enemy), 8);
                        }
                    }
                    this.PlayExplosionEffect(this.Position, scaling.Tint, 1.8f);
                    scaling.Particles?.SpawnFireNova(this.Position, radius, 90);
                    scaling.Particles?.SpawnFlameJet(this.Position, 18);
                    this.SpawnAftershock(this.Position, radius, new Color(255, 110, 30));
                    MainGame.Instance().Camera?.Shake(5f, 0.28f);
                    break;
                }
                case SkillKind.ChainLightning:
                {
                    (Creature, GameContext) chainHit = this.FindTarget(target, 260f, scaling.Map);
                    Creature chainEnemy = chainHit.Item1;
                    GameContext chainStructure = chainHit.Item2;
                    Vector2 chainOrigin = target;
                    // chained counts hits against a limit of 4. A primary creature or structure
                    // hit counts as one, leaving three jumps. With no primary hit, up to four
                    // enemies near the target point are struck.
                    int chained = 0;
                    Color arcColor = Color.Lerp(scaling.Tint, new Color(140, 210, 255), 0.5f);
                    if (chainEnemy != null)
                    {
                        chainOrigin = this.GetAnchorPosition(chainEnemy);
                        this.ApplyDamage(chainEnemy, (long)(damage * spell.Power));
                        chained++;
                    }
                    else if (chainStructure != null)
                    {
                        chainOrigin = chainStructure.Position;
                        this.ApplyMinionDamage(chainStructure, (long)(damage * spell.Power));
                        chained++;
                    }
                    this.TryCastAbility(spell, this.Position, chainOrigin, this, 0f, 0f);
                    scaling.Particles?.SpawnShockedStatic(chainOrigin);
                    // Jumps are made from the primary hit's position to enemies in the order
                    // GetUnitsById yields them, not by distance. The primary creature is skipped
                    // so it is not hit twice.
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (chained >= 4) break;
                        if (enemy == chainEnemy) continue;
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                        if (Vector2.Distance(chainOrigin, this.GetAnchorPosition(enemy)) > radius) continue;
                        scaling.Particles?.SpawnLightningArc(chainOrigin, this.GetAnchorPosition(enemy), arcColor, 1.6f);
                        scaling.Particles?.SpawnShockedStatic(this.GetAnchorPosition(enemy));
                        this.ApplyDamage(enemy, (long)(damage * spell.Power));
                        chained++;
                    }
                    break;
                }
                case SkillKind.BattleFury:
                    // BattleFury overwrites DamageBonusRatio and SlowFieldTimer outright. WarCry,
                    // by contrast, keeps whichever value is larger.
                    this.DamageBonusRatio = spell.Power;
                    this.SlowFieldTimer = spell.Duration;
                    if (this.Class() == HeroClass.Soldier)
                    {
                        this.ApplyBarrier(0.25f, spell.Duration);
                    }
                    this.SpawnBossAura(new Color(255, 120, 50));
                    scaling.Particles?.SpawnFlameJet(this.Position, 20);
                    scaling.Particles?.SpawnFireNova(this.Position, 170f, 40);
                    break;
                case SkillKind.Chill:
                    this.ChillStrength = spell.Power;
                    this.ChillTimer = spell.Duration;
                    // Only archers also get the 0.5 FreezeStrength for the same duration.
                    if (isArcher)
                    {
                        this.FreezeStrength = 0.5f;
                        this.FreezeTimer = spell.Duration;
                    }
                    this.SpawnBossAura(scaling.Tint);
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 22, Color.Lerp(scaling.Tint, Color.White, 0.3f), 1.4f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, 200f, scaling.Tint, 40, 420f, 20, 0.8f);
                    break;
                case SkillKind.Bulwark:
                    // A soldier's Bulwark value is the larger of spell Power and 30% of max
                    // health. Example: Power 200 with max health 1000 gives 300. Other classes
                    // take Power as it is. Soldiers also clear the frost, freeze and push state.
                    this.BonusAccumulator = this.Class() == HeroClass.Soldier ? System.Math.Max((long)spell.Power, (long)(this.GetMaxHealth() * 0.3)) : (long)spell.Power;
                    this.DrainTimer = spell.Duration;
                    if (this.Class() == HeroClass.Soldier)
                    {
                        this.CloakTimer = spell.Duration;
                        this.FrostTimer2 = 0f;
                        this.freezeTimer = 0f;
                        this.pushVelocity = Vector2.Zero;
                    }
                    this.SpawnBossAura(new Color(255, 170, 60));
                    scaling.Particles?.SpawnNovaPulse(this.Position, 260f, new Color(255, 200, 90), 50, 400f, 24, 1.0f);
                    this.SpawnAftershock(this.Position, 260f, new Color(255, 200, 90));
                    break;
                case SkillKind.Purify:
                {
                    // A Power of 1 or more restores all missing health. Below 1, it heals that
                    // fraction of max health. Example: max 1000 at 0.25 heals 250. The result
                    // passes through ApplyDamageModifiers and is capped at max health.
                    long healAmount = spell.Power >= 1f ? this.GetMaxHealth() - this.GetHealth() : (long)(this.GetMaxHealth() * spell.Power);
                    this.SetHealth(System.Math.Min(this.GetMaxHealth(), this.GetHealth() + this.ApplyDamageModifiers(System.Math.Max(0L, healAmount))));
                    this.CleanseTimer = 0f; this.PoisonTimer = 0f; this.ChillTimer2 = 0f; this.CurseTimer = 0f;
                    this.DeathMarkTimer = 0f; this.freezeTimer = 0f; this.FrostTimer2 = 0f; this.FrostTimer = 0f;
                    this.pushVelocity = Vector2.Zero;
                    this.wasPurified = false;
                    FloatingText.Show($"{Localization.LocalizedText.PurifyKey()}{this.GetLevel()}", Localization.LocalizedText.PurifyText(), this.Position + new Vector2(0f, -190f), new Color(255, 245, 190), false, false, (Texture2D)null, false, false, 1.2f, false, 0f);
                    // Renewal halves every other running cooldown. The spell's own freshly written
                    // cooldown is left alone, and timers at or below zero are untouched. Example:
                    // an 8-second timer drops to 4.
                    if (spell.Id == Localization.LocalizedText.RenewalSpellId() && this.statusTimers.Count > 0)
                    {
                        // The keys are copied into expiredKeys first, so the loop that writes to
                        // statusTimers is not enumerating the dictionary it changes.
                        this.expiredKeys.Clear();
                        foreach (string key in this.statusTimers.Keys) this.expiredKeys.Add(key);
                        foreach (string key in this.expiredKeys)
                        {
                            if (key != spell.Id && this.statusTimers[key] > 0f) this.statusTimers[key] *= 0.5f;
                        }
                        FloatingText.Show($"{Localization.LocalizedText.RenewalKey()}{this.GetLevel()}", Localization.LocalizedText.RenewalText(), this.Position + new Vector2(0f, -230f), this.AccentColor, false, false, (Texture2D)null, false, false, 1.3f, false, 0f);
                    }
                    if (!this.TryCastAbility(spell, this.Position, this.Position, this, 0f, 0f))
                    {
                        this.SpawnBossAura(scaling.Tint);
                        scaling.Particles?.SpawnDivinePillar(this.Position, 46, Color.White, scaling.Tint, 600f, this.BeamLength);
                    }
                    scaling.Particles?.SpawnGlowingUpwardParticles(this.Position, 12, Color.White, 1.6f);
                    break;
                }
                case SkillKind.Blink:
                {
                    // ResolveMovement turns the clamped target into the actual landing point. The
                    // five particle puffs at steps 1 to 5 of a six-way split mark the path between
                    // start and end.
                    Vector2 blinkTarget = this.ResolveMovement(scaling.Map, target);
                    scaling.Particles?.SpawnImplosion(this.Position, 160f, 22, scaling.Tint);
                    this.SpawnTetherEffect(this.Position, blinkTarget, scaling.Tint);
                    Vector2 blinkStep = (blinkTarget - this.Position) / 6f;
                    for (int step = 1; step < 6; step += 1)
                    {
                        scaling.Particles?.SpawnGlowingExplosionParticles(this.Position + blinkStep * step, 6, Color.Lerp(scaling.Tint, Color.White, 0.3f), this.GlowAlpha);
                    }
                    // EmitTrail runs while Position is still the start point, so the trail spans
                    // the whole jump. Position is set only afterwards.
                    this.EmitTrail(this.Position, blinkTarget);
                    this.Position = blinkTarget;
                    // The landing hit uses scaling.Apply(spell.Radius) rather than radius, so the
                    // archer speed factor does not apply to Blink's blast.
                    this.ApplyAreaHit(blinkTarget, scaling.Apply(spell.Radius), (long)(damage * spell.Power), 0f, scaling.Map, int.MaxValue);
                    this.PlayExplosionEffect(blinkTarget, scaling.Tint, 1.8f);
                    scaling.Particles?.SpawnNovaPulse(blinkTarget, scaling.Apply(spell.Radius), scaling.Tint, 70, 460f, 36, 1.1f);
                    this.SpawnAftershock(blinkTarget, scaling.Apply(spell.Radius), scaling.Tint);
                    MainGame.Instance().Camera?.Shake(5f, 0.25f);
                    break;
                }
                case SkillKind.Leap:
                {
                    // The start is recorded before BeginCast. The lines after BeginCast treat
                    // this.Position as the landing point for the beam and the area hit.
                    Vector2 leapStart = this.Position;
                    this.BeginCast(this.ResolveMovement(scaling.Map, target), scaling.Map);
                    this.SpawnChainBeamEffect(leapStart, this.Position);
                    float leapRadius = scaling.Apply(spell.Radius);
                    this.ApplyAreaHit(this.Position, leapRadius, (long)(damage * spell.Power), 0f, scaling.Map, int.MaxValue);
                    this.PlayExplosionEffect(this.Position, scaling.Tint, 1.4f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, leapRadius, scaling.Tint, 50, 440f, 26, 1.0f);
                    this.SpawnAftershock(this.Position, leapRadius, scaling.Tint);
                    MainGame.Instance().Camera?.Shake(3f, 0.18f);
                    break;
                }
                case SkillKind.Ambush:
                {
                    TargetingData ambush = new TargetingData();
                    ambush.Scaling = scaling;
                    (Creature, GameContext) ambushHit = this.FindTarget(target, 260f, ambush.Scaling.Map);
                    ambush.Target = ambushHit.Item1;
                    ambush.Structure = ambushHit.Item2;
                    // A minion is searched for only when FindTarget found neither a creature nor a
                    // structure. So in the else branch below, exactly one of Target, Structure or
                    // Minion is the one in use.
                    ambush.Minion = (ambush.Target == null && ambush.Structure == null) ? this.FindNearestMinion(target, 260f) : null;
                    if (ambush.Target == null && ambush.Structure == null && ambush.Minion == null)
                    {
                        Vector2 ambushStart = this.Position;
                        this.BeginCast(this.ResolveMovement(ambush.Scaling.Map, target), ambush.Scaling.Map);
                        this.SpawnChainBeamEffect(ambushStart, this.Position);
                    }
                    else
                    {
                        // When the map is null, a tile size of 300 is used. Structures are aimed
                        // at their tile center, position plus half a tile on each axis.
                        int tileSize = ambush.Scaling.Map?.TileSize() ?? 300;
                        ambush.Position = (ambush.Target != null) ? this.GetAnchorPosition(ambush.Target) : ((ambush.Structure != null) ? (ambush.Structure.Position + new Vector2(tileSize / 2f, tileSize / 2f)) : ambush.Minion.Position);
                        // The stand-off keeps the hero outside the target: half the creature's
                        // width plus 70, half a tile plus 70, or OrbitRadius for a minion.
                        // Example: a creature 100 wide gives a stand-off of 120.
                        float standOff = (ambush.Target != null) ? (ambush.Target.GetWidth() * 0.5f + 70f) : ((ambush.Structure != null) ? (tileSize * 0.5f + 70f) : this.OrbitRadius);
                        Vector2 approach = ambush.Position - this.Position;
                        // If the hero already stands on the aim point, +Y is used as the approach
                        // direction so the stand-off point is still well defined.
                        if (approach != Vector2.Zero) approach.Normalize(); else approach = new Vector2(0f, 1f);
                        Vector2 approachStart = this.Position;
                        this.BeginCast(this.ResolveMovement(ambush.Scaling.Map, ambush.Position - approach * standOff), ambush.Scaling.Map);
                        this.SpawnChainBeamEffect(approachStart, this.Position);
                        ambush.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                        // Five strikes share one TargetingData. They fire at 0.05, 0.14, 0.23,
                        // 0.32 and 0.41 seconds, and only the fifth is flagged Empowered.
                        for (int strikeIndex = 0; strikeIndex < 5; strikeIndex += 1)
                        {
                            ResolveEffect resolve = new ResolveEffect();
                            resolve.Data = ambush;
                            resolve.Empowered = (strikeIndex == 4);
                            this.DelayedActions.Add(new DelayedAction { Delay = 0.05f + strikeIndex * 0.09f, Callback = resolve.Resolve, });
                        }
                    }
                    break;
                }
                case SkillKind.Hex:
                    // ReflectTimer runs 4 seconds longer than the curse timer, and particleTick is
                    // reset so the effect ticks from zero.
                    this.CurseTimer2 = spell.Duration; this.ReflectTimer = spell.Duration + 4f; this.divineDamageMultiplier = spell.Power; this.particleTick = 0f;
                    scaling.Particles?.SpawnImplosion(this.Position, 260f, 34, this.GlowColor);
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 18, this.ShadowColor, 1.3f);
                    scaling.Particles?.SpawnUpwardParticles(this.Position, 20, this.GlowColor, 1.6f, 1f);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, 260f, this.GlowColor, 0.5f, 10f);
                    this.SpawnAftershock(this.Position, 220f, scaling.Tint);
                    break;
                case SkillKind.Gravity:
                {
                    EruptionEffect eruption = new EruptionEffect();
                    eruption.Scaling = scaling;
                    eruption.Position = target;
                    eruption.Radius = radius;
                    int tethered = 0;
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                        Vector2 enemyPosition = this.GetAnchorPosition(enemy);
                        float distance = Vector2.Distance(eruption.Position, enemyPosition);
                        // Gravity uses BaseSpeed as its inner limit. Enemies closer than that are
                        // skipped, and the rest get a move vector that stops BaseSpeed short of
                        // the center. Tracers are drawn for the first 14 only.
                        if (distance > eruption.Radius || distance < this.BaseSpeed) continue;
                        MainGame.Instance().MoveToPoint(enemy, (eruption.Position - enemyPosition) * (1f - this.BaseSpeed / distance));
                        if (tethered++ < 14) eruption.Scaling.Particles?.SpawnTracerLine(enemyPosition, eruption.Position, this.ShadowColor, 6);
                    }
                    eruption.Scaling.Particles?.SpawnImplosion(eruption.Position, eruption.Radius, 56, this.ShadowColor);
                    eruption.Scaling.Particles?.SpawnImplosion(eruption.Position, eruption.Radius * this.GlowAlpha, 30, this.GlowColor);
                    eruption.Scaling.Particles?.SpawnShockwaveRing(eruption.Position, eruption.Radius, this.GlowColor, 0.5f, 12f);
                    eruption.Scaling.Particles?.SpawnGlowingSpiralParticles(eruption.Position, 22, this.ShadowColor, 1.7f);
                    eruption.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    // The damage is held in eruption.Duration and dealt when Erupt runs after
                    // RingThickness seconds.
                    this.DelayedActions.Add(new DelayedAction { Delay = this.RingThickness, Callback = eruption.Erupt, });
                    break;
                }
                case SkillKind.Ricochet:
                {
                    ChainJumper jumper = new ChainJumper();
                    jumper.Scaling = scaling;
                    jumper.HitIds = new HashSet<int>();
                    jumper.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    jumper.Range = radius;
                    jumper.Origin = target;
                    // The chain starts immediately at step 0 from the clamped target, with an
                    // empty hit set.
                    jumper.Jump(0);
                    break;
                }
                case SkillKind.DeathMark:
                {
                    Creature marked = this.FindTarget(target, 260f, scaling.Map).Item1;
                    if (marked == null)
                    {
                        // With no enemy under the cursor, the nearest valid enemy strictly within
                        // max(500, castRange) of the hero is marked. Example: a reach of 520
                        // searches within 520. If none is found, only an implosion plays at the
                        // target.
                        float nearest = System.Math.Max(500f, castRange);
                        foreach (Creature enemy in this.GetUnitsById().Values)
                        {
                            if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                            float distance = Vector2.Distance(this.Position, this.GetAnchorPosition(enemy));
                            if (distance >= nearest) continue;
                            nearest = distance;
                            marked = enemy;
                        }
                    }
                    if (marked == null) scaling.Particles?.SpawnImplosion(target, this.RingRadius, 12, this.GlowColor);
                    else
                    {
                        // The mark stores the locked target, the base damage and fresh timers, and
                        // resets MarkedDamage to zero.
                        this.LockedTarget = marked;
                        this.markTimer2 = spell.Duration;
                        this.MarkedDamage = 0L;
                        this.markBaseDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                        this.markPulseTimer = 0f;
                        Vector2 markPosition = this.GetAnchorPosition(marked);
                        this.SpawnTetherEffect(this.Position, markPosition, scaling.Tint);
                        scaling.Particles?.SpawnGlowingSpiralParticles(markPosition, 18, this.ShadowColor, 1.2f);
                        scaling.Particles?.SpawnImplosion(markPosition, 200f, 20, this.GlowColor);
                        scaling.Particles?.SpawnShockwaveRing(markPosition, 180f, this.ShadowColor, 0.4f, 8f);
                        FloatingText.Show($"{Localization.LocalizedText.MarkKey()}{this.GetLevel()}", Localization.LocalizedText.MarkText(), markPosition + new Vector2(0f, -110f), this.ShadowColor, false, false, (Texture2D)null, false, false, 1.3f, false, 0f);
                    }
                    break;
                }
                case SkillKind.Vortex:
                {
                    PulseData vortex = new PulseData();
                    vortex.Scaling = scaling;
                    Vector2 vortexStart = this.Position;
                    // Vortex moves the hero first, then centers on the new Position. It also
                    // stores the center, radius and duration in the hero's Split fields.
                    this.BeginCast(this.ResolveMovement(vortex.Scaling.Map, target), vortex.Scaling.Map);
                    this.SpawnChainBeamEffect(vortexStart, this.Position);
                    vortex.Center = this.Position;
                    vortex.Radius = radius;
                    this.SplitTimer = spell.Duration;
                    this.SplitPosition = vortex.Center;
                    this.SplitRadius = vortex.Radius;
                    this.vortexTick = 0f;
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                        if (Vector2.Distance(vortex.Center, this.GetAnchorPosition(enemy)) > vortex.Radius) continue;
                        MainGame.Instance().MoveEntity(enemy, 0.2f, spell.Duration);
                    }
                    vortex.Scaling.Particles?.SpawnImplosion(vortex.Center, vortex.Radius, 60, this.GlowColor);
                    vortex.Scaling.Particles?.SpawnShockwaveRing(vortex.Center, vortex.Radius, this.GlowColor, 0.8f, 24f);
                    vortex.Scaling.Particles?.SpawnShockwaveRing(vortex.Center, vortex.Radius * this.GlowAlpha, this.ShadowColor, this.GlowAlpha, 12f);
                    vortex.Scaling.Particles?.SpawnNovaPulse(vortex.Center, vortex.Radius, this.ShadowColor, 80, 520f, 40, 1.3f);
                    vortex.Scaling.Particles?.SpawnDivinePillar(vortex.Center, 36, Color.White, this.ShadowColor, 600f, this.BeamLength);
                    MainGame.Instance().Camera?.Shake(7f, 0.4f);
                    vortex.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    // Three pulses share the vortex data and fire at 0.4, 0.75 and 1.1 seconds,
                    // each carrying its wave index in Step.
                    for (int wave = 0; wave < 3; wave += 1)
                    {
                        PulseEffect pulse = new PulseEffect();
                        pulse.Data = vortex;
                        pulse.Step = wave;
                        this.DelayedActions.Add(new DelayedAction { Delay = 0.4f + wave * 0.35f, Callback = pulse.Pulse, });
                    }
                    break;
                }
                // The next six kinds are handed to helper methods with the already scaled damage
                // and tint. Nova and Pulse receive scaling.Apply(spell.Radius), while Implosion
                // receives the archer-adjusted radius.
                case SkillKind.Fireball:
                    this.FireSpell(spell, target, scaling.Map, damage, scaling.Tint, 260f);
                    break;
                case SkillKind.Aura:
                    this.ApplyAura(spell);
                    break;
                case SkillKind.Nova:
                    this.CastNova(spell, target, damage, scaling.Apply(spell.Radius), scaling.Tint);
                    break;
                case SkillKind.Implosion:
                    this.CastImplosion(spell, target, scaling.Map, damage, radius);
                    break;
                case SkillKind.ChainBlast:
                    this.CastChainBlast(spell, target, scaling.Map, damage, scaling.Tint);
                    break;
                case SkillKind.Pulse:
                    this.CastPulse(spell, damage, scaling.Apply(spell.Radius), scaling.Tint);
                    break;
                case SkillKind.DivinePillar:
                    this.CastDivinePillar(spell, scaling.Tint);
                    break;
                case SkillKind.Dash:
                    // Dash only stores its path, damage, radius and timers here. LiftTimer starts
                    // from DashDuration, Energy takes spell.Duration, the move order is cleared,
                    // and any attached marks are cleared.
                    this.dashStart = this.Position;
                    this.dashEnd = this.ResolveMovement(scaling.Map, target);
                    this.LiftTimer = this.DashDuration;
                    this.dashDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                    this.detonateRadius = radius;
                    this.Energy = spell.Duration;
                    this.MoveTarget = null;
                    this.AttachedMarks?.Clear();
                    this.AttackController?.PlayAnimation(Localization.LocalizedText.DashAnimation(), 0.47f, false);
                    scaling.Particles?.SpawnImplosion(this.Position, this.OrbitRadius, 16, this.EmberColor);
                    scaling.Particles?.SpawnUpwardParticles(this.Position, 14, new Color(180, 150, 110), 1.4f, 1f);
                    this.SpawnRadialBurst(this.Position, 120f, this.EmberColor);
                    break;
                case SkillKind.Whirlwind:
                    // Whirlwind stores its tick damage and radius in the nova fields and resets
                    // the tick timer, so the first tick starts from zero.
                    this.novaTimer = spell.Duration;
                    this.novaTickTimer = 0f;
                    this.novaDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                    this.novaRadius = radius;
                    this.ApplyBarrier(0.15f, spell.Duration);
                    this.PlayExplosionEffect(this.Position, scaling.Tint, 1.4f);
                    scaling.Particles?.SpawnSpiralParticles(this.Position, 30, this.EmberColor, 1.5f);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, radius, scaling.Tint, 0.5f, 10f);
                    break;
                case SkillKind.WarCry:
                {
                    // The Max calls keep a stronger or longer buff that is already active, instead
                    // of overwriting it.
                    this.DamageBonusRatio = System.Math.Max(this.DamageBonusRatio, spell.Power);
                    this.SlowFieldTimer = System.Math.Max(this.SlowFieldTimer, spell.Duration);
                    this.ChillStrength = System.Math.Max(this.ChillStrength, 0.3f);
                    this.ChillTimer = System.Math.Max(this.ChillTimer, spell.Duration);
                    int nearby = 0;
                    foreach (Creature enemy in this.GetUnitsById().Values) if (enemy.HasHealth() && this.IsValidTarget(enemy) && Vector2.Distance(this.Position, this.GetAnchorPosition(enemy)) <= radius) nearby++;
                    // At most 10 nearby enemies count. Each adds 1.5× damage to BonusAccumulator.
                    // Example: 100 damage with 4 enemies in the radius adds 600.
                    nearby = System.Math.Min(nearby, 10);
                    if (nearby > 0)
                    {
                        this.BonusAccumulator += System.Math.Max(1L, (long)(damage * 1.5f)) * nearby;
                        this.DrainTimer = System.Math.Max(this.DrainTimer, spell.Duration);
                    }
                    this.AttackController?.PlayAnimation(Localization.LocalizedText.WarCryAnimation(), 0.7f, false);
                    this.SpawnBossAura(this.EmberColor);
                    this.PlayExplosionEffect(this.Position, scaling.Tint, 1.6f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, radius, this.EmberColor, 70, 480f, 36, 1.2f);
                    this.SpawnAftershock(this.Position, radius, scaling.Tint);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    break;
                }
                case SkillKind.Execute:
                {
                    (Creature, GameContext) executeHit = this.FindTarget(target, 260f, scaling.Map);
                    Creature executeEnemy = executeHit.Item1;
                    GameContext executeStructure = executeHit.Item2;
                    // The targets are a creature, a structure or a minion within 260 of the
                    // target. If none is found, only a small explosion plays.
                    Minion executeMinion = (executeEnemy == null && executeStructure == null) ? this.FindNearestMinion(target, 260f) : null;
                    if (executeEnemy == null && executeStructure == null && executeMinion == null) this.PlayExplosionEffect(target, scaling.Tint, 1f);
                    else
                    {
                        int tileSize = scaling.Map?.TileSize() ?? 300;
                        Vector2 hitPoint = (executeEnemy != null) ? this.GetAnchorPosition(executeEnemy) : ((executeStructure != null) ? (executeStructure.Position + new Vector2(tileSize / 2f, tileSize / 2f)) : executeMinion.Position);
                        long executeDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                        // An enemy at or below 35% of its max health takes double damage, added
                        // with saturation. Example: 100 damage at Power 1.5 gives 150, or 300 on a
                        // low-health target.
                        bool lowHealth = (executeEnemy != null) ? (executeEnemy.GetHealth() <= (long)(executeEnemy.MaxHealth * 0.35f)) : ((executeStructure != null) ? (executeStructure.GetHealth() <= (long)(executeStructure.GetMaxHealth() * 0.35f)) : (executeMinion.Health <= (long)(executeMinion.GetMaxHealth() * 0.35f)));
                        if (lowHealth) executeDamage = EnemySpawner.SaturatingAdd(executeDamage, executeDamage);
                        if (executeEnemy != null) { this.ApplyDamage(executeEnemy, executeDamage); this.ApplyHitEffects(executeEnemy); }
                        else if (executeStructure != null) this.ApplyMinionDamage(executeStructure, executeDamage);
                        else { executeMinion.TakeDamage(executeDamage); this.ApplyOnHitEffects(executeDamage); }
                        // The hero heals half the damage dealt, at least 1, after
                        // ApplyDamageModifiers, capped at max health. Example: a 300 execute heals
                        // from 150.
                        this.SetHealth(System.Math.Min(this.GetMaxHealth(), this.GetHealth() + this.ApplyDamageModifiers(System.Math.Max(1L, executeDamage / 2L))));
                        this.AttackController.Lunge(this.ComputeDisplacement(this.Position, hitPoint), 0.25f);
                        this.SpawnPulse(hitPoint, false);
                        this.PlayExplosionEffect(hitPoint, scaling.Tint, lowHealth ? 2.4f : 1.8f);
                        scaling.Particles?.SpawnTracerLine(this.Position, hitPoint, this.WarriorColor, 10);
                        scaling.Particles?.SpawnGlowingExplosionParticles(hitPoint, lowHealth ? 26 : 16, lowHealth ? Color.White : this.WarriorColor, 1.4f);
                        scaling.Particles?.SpawnShockwaveRing(hitPoint, 220f, this.WarriorColor, this.RingThickness, 9f);
                        if (lowHealth)
                        {
                            FloatingText.Show($"{Localization.LocalizedText.ExecuteKey()}{this.GetLevel()}", Localization.LocalizedText.ExecuteText(), hitPoint + new Vector2(0f, -140f), Color.White, false, false, (Texture2D)null, false, false, 1.5f, false, 0f);
                        }
                        MainGame.Instance().Camera?.Shake(lowHealth ? 7f : 4f, 0.3f);
                    }
                    break;
                }
                case SkillKind.Tremor:
                {
                    RingData ring = new RingData();
                    ring.Scaling = scaling;
                    ring.Center = this.Position;
                    float ringRadius = radius;
                    ring.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    // ring.Radius is given spell.Duration, while the scaled area size is kept in
                    // the local ringRadius used for the strike bands.
                    ring.Radius = spell.Duration;
                    ring.Tint = new Color(210, 175, 110);
                    MainGame.Instance().Camera?.Shake(8f, 0.5f);
                    ring.Scaling.Particles?.SpawnMeteorShockwave(ring.Center, ringRadius * this.RingThickness, ring.Tint, new Color(140, 105, 60), 1.2f);
                    for (int step = 0; step < 3; step += 1)
                    {
                        LightningStrike strike = new LightningStrike();
                        strike.Data = ring;
                        // The three strikes cover rings of 0 to 0.4, 0.4 to 0.7 and 0.7 to 1.0 of
                        // ringRadius, at 0.05, 0.27 and 0.49 seconds. Example: radius 500 gives
                        // bands of 0 to 200, 200 to 350 and 350 to 500.
                        strike.MinDistance = ringRadius * ((step == 1) ? 0.4f : ((step == 0) ? 0f : 0.7f));
                        strike.MaxDistance = ringRadius * ((step == 1) ? 0.7f : ((step == 0) ? 0.4f : 1f));
                        this.DelayedActions.Add(new DelayedAction { Delay = 0.05f + step * 0.22f, Callback = strike.Strike, });
                    }
                    break;
                }
                case SkillKind.Beacon:
                    // Beacon only starts DashTimer and resets its tick timer. Everything else here
                    // is presentation.
                    this.DashTimer = spell.Duration; this.beaconTickTimer = 0f;
                    this.AttackController?.PlayAnimation(Localization.LocalizedText.WarCryAnimation(), 0.9f, false);
                    this.SpawnBossAura(this.WarriorColor);
                    this.PlayExplosionEffect(this.Position, this.WarriorColor, 2.2f);
                    scaling.Particles?.SpawnDivinePillar(this.Position, 44, Color.White, this.WarriorColor, 620f, 70f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, 420f, this.WarriorColor, 80, 500f, 40, 1.3f);
                    this.SpawnAftershock(this.Position, 420f, this.WarriorColor);
                    MainGame.Instance().Camera?.Shake(8f, this.RingThickness);
                    FloatingText.Show($"{Localization.LocalizedText.BeaconKey()}{this.GetLevel()}", Localization.LocalizedText.BeaconText(), this.Position + new Vector2(0f, -220f), this.WarriorColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                case SkillKind.Taunt:
                {
                    Color tauntColor = new Color(255, 70, 60);
                    int taunted = 0;
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        // Taunt measures reach from the hero with scaling.Apply(spell.Radius).
                        // Every enemy in range is affected, but only the first 8 get tether
                        // particles.
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy) || Vector2.Distance(this.Position, this.GetAnchorPosition(enemy)) > scaling.Apply(spell.Radius)) continue;
                        MainGame.Instance().SetMoveSpeed(enemy, spell.Duration);
                        MainGame.Instance().ShowTowerInfo(enemy);
                        if (taunted++ < 8) scaling.Particles?.SpawnTetherParticles(this.GetAnchorPosition(enemy), this.Position, tauntColor, 0.4f, 1.0f);
                    }
                    this.PlayExplosionEffect(this.Position, tauntColor, 1.6f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, scaling.Apply(spell.Radius), tauntColor, 80, 480f, 40, 1.2f);
                    this.SpawnAftershock(this.Position, scaling.Apply(spell.Radius), tauntColor);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    break;
                }
                case SkillKind.Earthquake:
                {
                    GlowEffect quake = new GlowEffect();
                    quake.Scaling = scaling;
                    quake.Center = this.Position;
                    quake.Tint = new Color(210, 175, 110);
                    float quakeRadius = quake.Scaling.Apply(spell.Radius);
                    long quakeDamage = (long)(damage * spell.Power);
                    // A soldier's quake hits for at least 6% of max health. Example: max 2000
                    // gives a floor of 120. Survivors are slowed with factor 0.01 for
                    // spell.Duration.
                    if (this.Class() == HeroClass.Soldier) quakeDamage = System.Math.Max(quakeDamage, (long)(this.GetMaxHealth() * 0.06));
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy) || Vector2.Distance(quake.Center, this.GetAnchorPosition(enemy)) > quakeRadius) continue;
                        this.ApplyDamage(enemy, quakeDamage);
                        if (enemy.HasHealth()) MainGame.Instance().MoveEntity(enemy, 0.01f, spell.Duration);
                    }
                    this.PlayExplosionEffect(quake.Center, quake.Tint, 2f);
                    quake.Scaling.Particles?.SpawnMeteorShockwave(quake.Center, quakeRadius, quake.Tint, new Color(140, 105, 60), 1.3f);
                    MainGame.Instance().Camera?.Shake(9f, this.RingThickness);
                    this.SpawnRadialBurst(quake.Center, quakeRadius * this.RingThickness, quake.Tint);
                    // The follow-ups use three quarters of the radius for Glow at 0.12 seconds and
                    // the full radius for Ripple after AngleSpread seconds.
                    quake.Radius = quakeRadius * 0.75f;
                    quake.SecondaryRadius = quakeRadius;
                    this.DelayedActions.Add(new DelayedAction { Delay = 0.12f, Callback = quake.Glow, });
                    this.DelayedActions.Add(new DelayedAction { Delay = this.AngleSpread, Callback = quake.Ripple, });
                    break;
                }
                case SkillKind.Rebound:
                {
                    // Rebound resets its stored charge and tick timer, and keeps StoreRatio at 1
                    // or more.
                    this.ReboundTimer = spell.Duration; this.ReboundCharge = 0L; this.SpiralTickTimer = 0f;
                    this.StoreRatio = System.Math.Max(1f, spell.Power);
                    Color reboundColor = new Color(255, 140, 60);
                    this.SpawnBossAura(reboundColor);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, 300f, reboundColor, 0.5f, 10f);
                    scaling.Particles?.SpawnUpwardParticles(this.Position, 16, new Color(200, 190, 170), 1.6f, 1f);
                    this.SpawnAftershock(this.Position, 300f, reboundColor);
                    break;
                }
                case SkillKind.Sacrifice:
                {
                    Color sacrificeColor = new Color(200, 30, 50);
                    // The sacrifice costs 10% of current health, never leaving less than 1. Damage
                    // is this cost times Power. Example: 500 health costs 50, so Power 3 deals
                    // 150. At 1 health the cost is 0, but damage still uses 1 × Power.
                    long sacrificed = System.Math.Min(System.Math.Max(1L, (long)(this.GetHealth() * 0.1)), System.Math.Max(0L, this.GetHealth() - 1L));
                    if (sacrificed > 0L)
                    {
                        this.SetHealth(this.GetHealth() - sacrificed);
                        FloatingText.Show($"{Localization.LocalizedText.SacrificeKey()}{this.GetLevel()}", '-', sacrificed, this.Position + new Vector2(0f, -130f), sacrificeColor, false, false, (Texture2D)null, false, false, 1f, false);
                    }
                    long sacrificeDamage = System.Math.Max(1L, (long)(System.Math.Max(1L, sacrificed) * spell.Power));
                    this.ApplyAreaHit(this.Position, radius, sacrificeDamage, 0f, scaling.Map, int.MaxValue);
                    this.PlayExplosionEffect(this.Position, sacrificeColor, 2f);
                    scaling.Particles?.SpawnImplosion(this.Position, 200f, 20, sacrificeColor);
                    scaling.Particles?.SpawnNovaPulse(this.Position, radius, sacrificeColor, 70, 460f, 36, 1.2f);
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 12, sacrificeColor, 1.2f);
                    this.SpawnAftershock(this.Position, radius, sacrificeColor);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    break;
                }
                case SkillKind.Undertow:
                {
                    Color undertowColor = new Color(110, 220, 150);
                    // Undertow scales with the hero's max health, not with the damage built above.
                    long undertowDamage = System.Math.Max(1L, (long)(this.GetMaxHealth() * spell.Power));
                    int dragged = 0;
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                        Vector2 enemyPosition = this.GetAnchorPosition(enemy);
                        float distance = Vector2.Distance(this.Position, enemyPosition);
                        // Enemies within 120 of the hero are skipped. The rest are pulled to stop
                        // 120 away, then damaged, and survivors are slowed with factor 0.5.
                        // Tethers are drawn for the first 14.
                        if (distance > radius || distance < 120f) continue;
                        MainGame.Instance().MoveToPoint(enemy, (this.Position - enemyPosition) * (1f - 120f / distance));
                        this.ApplyDamage(enemy, undertowDamage);
                        if (enemy.HasHealth()) MainGame.Instance().MoveEntity(enemy, 0.5f, spell.Duration);
                        if (dragged++ < 14) scaling.Particles?.SpawnTetherParticles(enemyPosition, this.Position, undertowColor, 0.4f, 1.2f);
                    }
                    this.PlayExplosionEffect(this.Position, undertowColor, 1.6f);
                    scaling.Particles?.SpawnImplosion(this.Position, radius, 40, undertowColor);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, radius, undertowColor, 0.5f, 10f);
                    this.SpawnAftershock(this.Position, radius * 0.5f, undertowColor);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    break;
                }
                case SkillKind.Inferno:
                {
                    // Inferno keeps NovaDrainRatio at 1 or more and starts its tick timers from
                    // zero.
                    this.ChargeTimer2 = spell.Duration; this.NovaTickTimer = 0f; this.GlowTickTimer = 0f; this.NovaRadius = radius;
                    this.NovaDrainRatio = System.Math.Max(1f, spell.Power);
                    Color infernoColor = new Color(255, 150, 70);
                    this.SpawnBossAura(infernoColor);
                    this.PlayExplosionEffect(this.Position, infernoColor, 2f);
                    scaling.Particles?.SpawnDivinePillar(this.Position, 40, Color.White, infernoColor, 600f, 65f);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, radius, infernoColor, 0.5f, 12f);
                    this.SpawnAftershock(this.Position, radius * this.GlowAlpha, infernoColor);
                    MainGame.Instance().Camera?.Shake(6f, 0.35f);
                    FloatingText.Show($"{Localization.LocalizedText.InfernoKey()}{this.GetLevel()}", Localization.LocalizedText.InfernoText(), this.Position + new Vector2(0f, -220f), infernoColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                }
                case SkillKind.Storm:
                {
                    CooldownData storm = new CooldownData();
                    storm.Scaling = scaling;
                    storm.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    Color stormColor = Color.Lerp(storm.Scaling.Tint, Color.White, 0.2f);
                    this.SpawnBossAura(stormColor);
                    for (int index = 0; index < 12; index += 1)
                    {
                        ChainSeeker seeker = new ChainSeeker();
                        seeker.Data = storm;
                        seeker.Index = index;
                        // Twelve seekers are spread evenly over the spell's duration. Example: a
                        // duration of 6 fires one every 0.5 seconds, from 0.05 to 5.55.
                        this.DelayedActions.Add(new DelayedAction { Delay = 0.05f + spell.Duration * seeker.Index / 12f, Callback = seeker.Seek, });
                    }
                    FloatingText.Show($"{Localization.LocalizedText.StormKey()}{this.GetLevel()}", Localization.LocalizedText.StormText(), this.Position + new Vector2(0f, -220f), stormColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                }
                case SkillKind.Barrage:
                {
                    this.PlaySound(MainGame.Instance().Hud?.ChargeSounds(), this.Position, 0.9f);
                    // Barrage raises the chill and freeze buffs with Max, so stronger active
                    // values are kept.
                    this.BarrageTimer = spell.Duration; this.BarrageTickTimer = 0f;
                    this.ChillStrength = System.Math.Max(this.ChillStrength, 1f);
                    this.ChillTimer = System.Math.Max(this.ChillTimer, spell.Duration);
                    this.FreezeStrength = System.Math.Max(this.FreezeStrength, 0.5f);
                    this.FreezeTimer = System.Math.Max(this.FreezeTimer, spell.Duration);
                    this.SpawnBossAura(scaling.Tint);
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 26, Color.Lerp(scaling.Tint, Color.White, 0.4f), 1.5f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, 260f, scaling.Tint, 50, 460f, 26, 0.9f);
                    for (int ray = 0; ray < 12; ray += 1)
                    {
                        // 6.2831855 is 2π, so the twelve rays are 30 degrees apart. They start
                        // BaseSpeed from the hero, end 360 away, and alternate white and tint.
                        float rayAngle = 6.2831855f * ray / 12f;
                        Vector2 rayDirection = new Vector2(MathF.Cos(rayAngle), MathF.Sin(rayAngle));
                        scaling.Particles?.SpawnTracerLine(this.Position + rayDirection * this.BaseSpeed, this.Position + rayDirection * 360f, (ray % 2 == 0) ? Color.White : scaling.Tint, 10);
                    }
                    FloatingText.Show($"{Localization.LocalizedText.BarrageKey()}{this.GetLevel()}", Localization.LocalizedText.BarrageText(), this.Position + new Vector2(0f, -220f), scaling.Tint, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                }
                case SkillKind.Orbit:
                {
                    // Orbit keeps OrbitDrainRatio at 0.1 or more and rebuilds the orbiter list
                    // from scratch.
                    this.OrbitTimer2 = spell.Duration; this.OrbitSeekRange = radius;
                    this.OrbitDrainRatio = System.Math.Max(0.1f, spell.Power);
                    this.Orbiters.Clear();
                    int frames = this.AttackController.GetFrameInfo().Item3;
                    // Two orbiters are made, with side -1 on the left and +1 on the right, offset
                    // by BeamLength. The right one gets Radius 0.5 and the left one 0.25.
                    // Thickness stores the side sign, and Segments takes the third value of the
                    // attack controller's frame info.
                    for (int side = -1; side <= 1; side += 2)
                    {
                        this.Orbiters.Add(new RingShape
                        {
                            Center = this.Position + new Vector2(side * this.BeamLength, 0f),
                            Radius = 0.25f + (side > 0 ? 0.25f : 0f),
                            Thickness = side,
                            Segments = frames
                        });
                        scaling.Particles?.SpawnImplosion(this.Position + new Vector2(side * this.OrbitRadius, 0f), 200f, 18, this.GlowColor);
                    }
                    scaling.Particles?.SpawnGlowingSpiralParticles(this.Position, 20, this.ShadowColor, 1.4f);
                    scaling.Particles?.SpawnShockwaveRing(this.Position, 260f, this.GlowColor, 0.5f, 10f);
                    this.SpawnAftershock(this.Position, 220f, this.ShadowColor);
                    FloatingText.Show($"{Localization.LocalizedText.OrbitKey()}{this.GetLevel()}", Localization.LocalizedText.OrbitText(), this.Position + new Vector2(0f, -220f), this.ShadowColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                }
                case SkillKind.Zeal:
                    this.EnrageTimer = spell.Duration; this.HolyStacks = 0;
                    this.HolyTickTimer = 0f;
                    // Zeal keeps HolyStackRatio at 0.01 or more, resets the stacks, and grants at
                    // least 0.3 seconds of cloak while clearing frost, freeze and push.
                    this.HolyStackRatio = System.Math.Max(0.01f, spell.Power);
                    this.CloakTimer = System.Math.Max(this.CloakTimer, 0.3f);
                    this.FrostTimer2 = 0f; this.freezeTimer = 0f; this.pushVelocity = Vector2.Zero;
                    this.ApplyBarrier(this.GlowAlpha, 0.3f);
                    this.AttackController?.PlayAnimation(Localization.LocalizedText.WarCryAnimation(), 0.9f, false);
                    this.SpawnBossAura(this.WarriorColor);
                    this.PlayExplosionEffect(this.Position, this.WarriorColor, 2f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, 400f, this.WarriorColor, 70, 500f, 36, 1.2f);
                    scaling.Particles?.SpawnDivinePillar(this.Position, 36, Color.White, this.WarriorColor, 560f, this.BeamLength);
                    this.SpawnAftershock(this.Position, 380f, this.WarriorColor);
                    MainGame.Instance().Camera?.Shake(7f, 0.4f);
                    FloatingText.Show($"{Localization.LocalizedText.EnrageKey()}{this.GetLevel()}", Localization.LocalizedText.EnrageText(), this.Position + new Vector2(0f, -220f), this.WarriorColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
                    break;
                case SkillKind.Colossus:
                {
                    this.BlastTimer = spell.Duration; this.ShockTickTimer = 0f; this.FlameTickTimer = 0f;
                    // Colossus keeps ChainRatio at 0.03 or more and extends CloakTimer to the full
                    // duration if that is longer.
                    this.ChainRatio = System.Math.Max(0.03f, spell.Power);
                    this.CloakTimer = System.Math.Max(this.CloakTimer, spell.Duration);
                    this.FrostTimer2 = 0f; this.freezeTimer = 0f; this.pushVelocity = Vector2.Zero;
                    Color colossusColor = new Color(210, 175, 110);
                    this.PlayExplosionEffect(this.Position, scaling.Tint, 2.2f);
                    scaling.Particles?.SpawnDivinePillar(this.Position, 44, Color.White, colossusColor, 620f, 70f);
                    scaling.Particles?.SpawnMeteorShockwave(this.Position, 420f, colossusColor, new Color(140, 105, 60), 1.3f);
                    scaling.Particles?.SpawnUpwardParticles(this.Position, 24, colossusColor, 2f, 1f);
                    this.SpawnAftershock(this.Position, 420f, colossusColor);
                    MainGame.Instance().Camera?.Shake(8f, this.RingThickness);
                    break;
                }
                case SkillKind.BladeFan:
                {
                    BlastData blast = new BlastData();
                    blast.Scaling = scaling;
                    Vector2 fanDirection = target - this.Position;
                    // A zero direction falls back to +X. Otherwise it is normalized, because both
                    // branches need a unit vector.
                    if (fanDirection == Vector2.Zero) fanDirection = new Vector2(1f, 0f); else fanDirection.Normalize();
                    blast.Duration = System.Math.Max(1L, (long)(damage * spell.Power));
                    // The spell whose id matches BladeFanSpellId throws six blades 60 degrees
                    // apart, starting at the aim angle, at 0.3 to 0.55 seconds. Other BladeFan
                    // spells lunge and fire one bolt with a pierce count of 999.
                    if (spell.Id == Localization.LocalizedText.BladeFanSpellId())
                    {
                        float fanAngle = MathF.Atan2(fanDirection.Y, fanDirection.X);
                        blast.Spread = this.ScaledCooldown(this.OrbitRadius);
                        this.TryCastAbility(spell, this.Position, target, this, 0f, blast.Spread);
                        for (int blade = 0; blade < 6; blade += 1)
                        {
                            BlastEffect bladeBlast = new BlastEffect();
                            bladeBlast.Data = blast;
                            float bladeAngle = fanAngle + (6.2831855f * blade / 6f);
                            bladeBlast.Position = new Vector2(MathF.Cos(bladeAngle), MathF.Sin(bladeAngle));
                            this.DelayedActions.Add(new DelayedAction { Delay = 0.3f + blade * 0.05f, Callback = bladeBlast.Blast, });
                        }
                    }
                    else
                    {
                        float boltRange = this.ScaledCooldown(500f);
                        this.AttackController.Lunge(this.ComputeDisplacement(this.Position, target), 0.25f);
                        this.SpawnSlashArc(target, 0.28f);
                        this.PlaySound(MainGame.Instance().Hud?.ShotSounds(), this.Position, 0.95f);
                        this.LaunchBolt(fanDirection, blast.Duration, 3f, boltRange, 999, false, 0f);
                        this.TryCastAbility(spell, this.Position, target, this, 0f, boltRange);
                        MainGame.Instance().Camera?.Shake(3f, 0.15f);
                    }
                    break;
                }
                case SkillKind.Overdrive:
                    // Overdrive keeps HasteTimer at 0.1 or more. Later casts read it as the
                    // castBonus while ArcTimer is positive.
                    this.ArcTimer = spell.Duration; this.HasteTimer = System.Math.Max(0.1f, spell.Power); this.ArcTickTimer = 0f;
                    this.ApplyBarrier(0.2f, spell.Duration);
                    this.TryCastAbility(spell, this.Position, this.Position, this, 0f, 0f);
                    scaling.Particles?.SpawnGlowingUpwardParticles(this.Position, 14, this.AccentColor, 1.6f);
                    break;
                case SkillKind.Anchor:
                    this.AnchorPoint = target; this.AnchorTimer = spell.Duration; this.PullTickTimer = 0f;
                    // The Anchor range passed to TryCastAbility is 650 when the world is ready and
                    // 300 otherwise.
                    this.TryCastAbility(spell, this.Position, target, this, MainGame.Instance().IsWorldReady() ? 650f : 300f, 0f);
                    break;
                case SkillKind.Sanctuary:
                    this.RingTimer = spell.Duration; this.RingTickTimer = 0f;
                    this.ApplyBarrier(0.4f, spell.Duration);
                    this.SpawnBossAura(new Color(255, 235, 150));
                    scaling.Particles?.SpawnDivinePillar(this.Position, 40, Color.White, new Color(255, 235, 150), 520f, 55f);
                    this.SpawnAftershock(this.Position, 170f, new Color(255, 235, 150));
                    break;
                case SkillKind.SolarFlare:
                {
                    Color flareColor = new Color(255, 240, 160);
                    // The self-heal is max health × Power, passed through ApplyDamageModifiers and
                    // capped at max health.
                    this.SetHealth(System.Math.Min(this.GetMaxHealth(), (this.GetHealth() + this.ApplyDamageModifiers((long)(this.GetMaxHealth() * spell.Power)))));
                    int tileSize = scaling.Map?.TileSize() ?? 300;
                    foreach (GameContext structure in MainGame.Instance().Cells.Values)
                    {
                        // Only active structures with a non-negative OwnerSlot, whose tile center
                        // lies within the scaled radius of the hero, are healed. A heal message is
                        // sent only when Heal reports a positive amount.
                        if (structure == null || !structure.IsActive() || structure.OwnerSlot < 0) continue;
                        Vector2 structureCenter = structure.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                        if (Vector2.Distance(this.Position, structureCenter) > scaling.Apply(spell.Radius)) continue;
                        long healed = structure.Heal((long)(structure.GetMaxHealth() * spell.Power));
                        if (healed <= 0L) continue;
                        scaling.Particles?.SpawnUpwardParticles(structureCenter, 10, flareColor, 1.4f, 1f);
                        MainGame.Instance().ActiveBattle?.SendHeal(structure.GetId(), healed);
                    }
                    for (int ray = 0; ray < 12; ray += 1)
                    {
                        float rayAngle = 6.2831855f * ray / 12f;
                        Vector2 rayDirection = new Vector2(MathF.Cos(rayAngle), MathF.Sin(rayAngle));
                        scaling.Particles?.SpawnTetherParticles(this.Position, this.Position + rayDirection * 450f, flareColor, 0.7f, 1.6f);
                    }
                    scaling.Particles?.SpawnDivinePillar(this.Position, 70, Color.White, flareColor, 680f, 90f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, scaling.Apply(spell.Radius), flareColor, 80, 460f, 40, 1.2f);
                    scaling.Particles?.SpawnGlowingUpwardParticles(this.Position, 24, Color.White, 2.2f);
                    scaling.Particles?.SpawnExplosionParticles(this.Position, 22, flareColor, 1.5f);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    break;
                }
                case SkillKind.Shatter:
                {
                    NovaSequence sequence = new NovaSequence();
                    sequence.Scaling = scaling;
                    this.PlaySound(MainGame.Instance().Hud?.ChargeSounds(), this.Position, 0.9f);
                    sequence.Position = target; sequence.Radius = radius;
                    sequence.Duration = (long)(damage * spell.Power);
                    for (int wave = 0; wave < 3; wave += 1)
                    {
                        float waveDelay = wave * 0.7f;
                        // The ?? assignments create each delegate on the first wave and reuse it
                        // afterwards. Shatter runs at 0, 0.7 and 1.4 seconds, and Nova follows
                        // 0.35 seconds after each.
                        this.DelayedActions.Add(new DelayedAction { Delay = waveDelay, Callback = sequence.OnHit ?? (sequence.OnHit = sequence.Shatter), });
                        this.DelayedActions.Add(new DelayedAction { Delay = waveDelay + 0.35f, Callback = sequence.OnFinish ?? (sequence.OnFinish = sequence.Nova), });
                    }
                    this.SpawnAftershock(sequence.Position, sequence.Radius, new Color(150, 240, 170));
                    break;
                }
                case SkillKind.PiercingShot:
                {
                    Vector2 shotDirection = target - this.Position;
                    // A zero direction falls back to +X before normalizing, so Normalize never
                    // runs on a zero vector.
                    if (shotDirection == Vector2.Zero) shotDirection = new Vector2(1f, 0f);
                    shotDirection.Normalize();
                    this.Projectiles.Add(new ProjectileSettings
                    {
                        Position = this.Position,
                        Direction = shotDirection,
                        Speed = 3400f,
                        Range = this.ScaledCooldown(400f),
                        Damage = (long)(damage * spell.Power),
                        Pierce = 999,
                        Scale = 2.4f,
                        FromSpell = true
                    });
                    this.PlayExplosionEffect(this.Position, new Color(150, 240, 170), 1.2f);
                    scaling.Particles?.SpawnNovaPulse(this.Position, this.OrbitRadius, new Color(150, 240, 170), 40, 460f, 20, 0.9f);
                    scaling.Particles?.SpawnTracerLine(this.Position, this.Position + shotDirection * 700f, new Color(150, 240, 170), 30);
                    MainGame.Instance().Camera?.Shake(4f, 0.2f);
                    break;
                }
                case SkillKind.Entangle:
                {
                    Color vineColor = new Color(90, 200, 80);
                    long vineDamage = System.Math.Max(1L, (long)(damage * spell.Power));
                    foreach (Creature enemy in this.GetUnitsById().Values)
                    {
                        // Enemies within radius of the target are slowed with factor 0.01 for
                        // spell.Duration. Each is passed to ApplyHealing with 3f and vineDamage.
                        if (!enemy.HasHealth() || !this.IsValidTarget(enemy) || Vector2.Distance(target, this.GetAnchorPosition(enemy)) > radius) continue;
                        MainGame.Instance().MoveEntity(enemy, 0.01f, spell.Duration);
                        MainGame.Instance().ApplyHealing(enemy, 3f, vineDamage);
                        scaling.Particles?.SpawnCrystalCage(this.GetAnchorPosition(enemy), spell.Duration, vineColor, 8, 85f, 120f);
                        scaling.Particles?.SpawnUpwardParticles(this.GetAnchorPosition(enemy), 8, vineColor, 1.0f, 1f);
                    }
                    this.HealPulsePosition = target;
                    this.HealPulseTimer = spell.Duration;
                    this.VineTickTimer = 0f;
                    scaling.Particles?.SpawnImplosion(target, radius, 36, vineColor);
                    this.SpawnAftershock(target, radius, vineColor);
                    this.PlayExplosionEffect(target, vineColor, 1.3f);
                    break;
                }
            }
            // The listed kinds center their follow-up effects on the hero, and all others on the
            // clamped target. The same center is used by the holy nova, the Shieldbreaker impact
            // and the gravity well.
            bool selfCentered = spell.Kind is (SkillKind.FireNova or SkillKind.BattleFury or SkillKind.Chill or SkillKind.Bulwark or SkillKind.Purify or SkillKind.Taunt or SkillKind.Earthquake or SkillKind.Passive or SkillKind.Sanctuary or SkillKind.SolarFlare or SkillKind.Hex or SkillKind.Rebound or SkillKind.Sacrifice or SkillKind.Undertow or SkillKind.Colossus or SkillKind.Overdrive);
            Vector2 effectCenter = selfCentered ? this.Position : target;
            if (spell.School != HeroClass.Holy)
            {
                // The nova uses the larger of the scaled radius and the raw spell radius, and is
                // skipped for spells of the Holy school.
                this.SpawnHolyNova(effectCenter, scaling.Tint, System.Math.Max(radius, spell.Radius));
            }
            // Shieldbreaker: a damaging spell is followed by a delayed blast at half power per level.
            int shieldbreaker = this.CountTrait(ItemTrait.Shieldbreaker);
            // Spells with zero Power get no Shieldbreaker blast. The impact lands 1 second later
            // with a radius of at least 300. Example: 100 damage at Power 2 with 2 stacks gives
            // 100 × 2 × 0.5 × 2 = 200.
            if (shieldbreaker > 0 && spell.Power > 0f)
            {
                MeteorImpact impact = new MeteorImpact();
                impact.Scaling = scaling;
                impact.Position = effectCenter;
                impact.Radius = System.Math.Max(radius, 300f);
                impact.Duration = System.Math.Max(1L, (long)(damage * spell.Power * 0.5f * shieldbreaker));
                impact.Tint = Color.Lerp(impact.Scaling.Tint, Color.White, 0.3f);
                this.DelayedActions.Add(new DelayedAction { Delay = 1f, Callback = impact.Play, });
            }
            // Gravity well: drags nearby enemies toward the spell's center.
            if (this.GravityWell)
            {
                Color wellColor = new Color(170, 90, 255);
                // The well's reach is the larger of the radius and 450, plus 300. Example: radius
                // 200 reaches 750.
                float wellRadius = System.Math.Max(radius, 450f) + 300f;
                foreach (Creature enemy in this.GetUnitsById().Values)
                {
                    if (!enemy.HasHealth() || !this.IsValidTarget(enemy)) continue;
                    Vector2 enemyPosition = this.GetAnchorPosition(enemy);
                    Vector2 toCenter = effectCenter - enemyPosition;
                    float distance = toCenter.Length();
                    if (distance > wellRadius || distance < this.BeamLength) continue;
                    // Positions are moved directly, by at most OrbitRadius and never closer than
                    // 40 from the center. Example: at distance 300 with OrbitRadius 100, the enemy
                    // moves 100 inward. Enemies inside BeamLength are left in place.
                    enemy.Position += (toCenter / distance) * System.Math.Min(this.OrbitRadius, distance - 40f);
                }
                scaling.Particles?.SpawnImplosion(effectCenter, wellRadius, 46, wellColor);
                scaling.Particles?.SpawnShockwaveRing(effectCenter, wellRadius * this.GlowAlpha, wellColor, 0.5f, 8f);
                scaling.Particles?.SpawnGlowingSpiralParticles(effectCenter, 12, wellColor, 1.3f);
            }
            // Echo: chance to recast the spell shortly afterwards.
            double echoChance = this.EchoCast ? (this.HasHeroFlag(PixelFlags.BitSixtyFour) ? 0.5 : 0.3) : (this.CountTrait(ItemTrait.Splitstreams) > 0 ? 0.25 : 0.0);
            if (echoChance > 0.0 && !this.stackingDisabled && MainGame.Instance().Rng.NextDouble() < echoChance)
            {
                RecastEffect recast = new RecastEffect();
                recast.Scaling = scaling;
                recast.Skill = spell;
                recast.Position = target;
                // The recast reuses the ranked spell and the clamped target 0.4 seconds later.
                this.DelayedActions.Add(new DelayedAction { Delay = 0.4f, Callback = recast.Recast, });
            }
            // IsChaining is cleared only after every immediate effect has run. Callbacks queued on
            // DelayedActions run later, when the flag is already false.
            this.IsChaining = false;
            return true;
        }
    }
}
