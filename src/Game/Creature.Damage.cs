/*
 * Resolves one incoming hit on a creature: it scales the damage by element, reduces it through
 * armor, applies several caps and absorptions, subtracts the result from health, and then triggers
 * element-specific side effects. TakeDamage is the entry point. It calls MitigateDamage for the
 * armor step, then ApplyElementalEffect for the hit's effective element, and again for the
 * source's secondary element when that differs. ClearStatusEffects and ApplyCorruption are helpers
 * that reset or weaken state held on the creature. Shared state includes per-source dictionaries
 * keyed by source Id, a Cooldown that gates every area pulse, and the IsNotifyingHit flag against
 * nested hero notifications.
 */
using System;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class Creature
    {
        /// <summary>
        /// Counts the active ailments and then wipes all of their fields, returning the count. The
        /// count must be taken before the resets, or it would always be zero. Example: berserk with
        /// BurnStacks 3, cursed with Ammo 0, not chilled or resisting gives 3 + 1 + 0 = 4. The Holy
        /// Purify branch multiplies its damage by this total.
        /// </summary>
        private int ClearStatusEffects()
        {
            // Math.Max(1, ...) makes a flagged effect with zero stacks still count as one, and an
            // unflagged effect counts as zero whatever its stack field holds.
            int burnCount = IsBerserk ? Math.Max(1, BurnStacks) : 0;
            int curseCount = IsCursed ? Math.Max(1, Ammo) : 0;
            // Chill counts when either IsChilled or IsResisting() is true.
            int chillCount = IsChilled || this.IsResisting() ? Math.Max(1, ChillStacks) : 0;
            int total = burnCount + curseCount + chillCount;
            IsBerserk = false;
            BurnInterval = 0f;
            BurnDamage = 0L;
            Aggression = 0f;
            BurnStacks = 0;
            IsCursed = false;
            PoisonAccumulator = 0f;
            Experience = 0L;
            PoisonTimer = 0f;
            Ammo = 0;
            IsChilled = false;
            Blink = 0f;
            // DamageScale returns to 1, while the other numeric fields reset to 0.
            DamageScale = 1f;
            ChillTimer = 0f;
            ChillStacks = 0;
            Pulse = 0f;
            ShockCharge = 0f;
            return total;
        }
        /// <summary>
        /// Lowers Attack at most once per creature: IsGrounded is checked first and set here, so
        /// every later call returns immediately whatever reduction it passes.
        /// </summary>
        private void ApplyCorruption(float reduction)
        {
            if (IsGrounded)
            {
                return;
            }
            IsGrounded = true;
            // The clamp keeps at least 5% of Attack. Example: Attack 10 with reduction 0.3 gives
            // ceil(7) = 7. A reduction of 2 clamps to 0.95 and gives ceil(0.5) = 1. A negative
            // reduction clamps to 0 and leaves Attack unchanged.
            float reductionClamped = MathHelper.Clamp(reduction, 0f, 0.95f);
            Attack = Math.Max(1L, (long)Math.Ceiling(Attack * (1 - reductionClamped)));
            global::Gameplay.Ui.FloatingText.Show($"{Id()}{Localization.LocalizedText.CorruptionSuffix()}", Localization.LocalizedText.CorruptionText(), Position + new Vector2(0f, -70f), Color.LightGoldenrodYellow, false, false, null, false, false, 1f, false, 0f);
        }
        /// <summary>
        /// Turns an armor value into diminishing-returns mitigation. Base armor comes from
        /// InstallTick(), optionally scaled by (1 - Flow). Burning lowers it, and LastStand raises
        /// it as health drops. performanceReduction, the armor pierce passed by TakeDamage, scales
        /// it down, and the result becomes a reduction ratio of armor / (armor + 100).
        /// </summary>
        public long MitigateDamage(long damage, float performanceReduction = 0f)
        {
            // Flow only applies when ReductionRate is positive. Otherwise the raw InstallTick()
            // value is the base armor.
            long armor = (ReductionRate > 0f) ? (long)((double)InstallTick() * (1.0 - (double)Flow)) : InstallTick();
            if (IsBurning())
            {
                // Burning subtracts BurnDamage2 from armor but never takes it below zero.
                armor = Math.Max(0L, armor - BurnDamage2);
            }
            int lastStand = CountTrait(ItemTrait.LastStand);
            if (lastStand > 0 && MaxHealth > 0L)
            {
                // Each LastStand trait adds up to 100 armor, scaled by the missing-health
                // fraction. Example: 2 traits at 25 of 100 health adds 2 × 0.75 × 100 = 150. The
                // MaxHealth > 0 check keeps the division defined.
                armor += (long)((double)lastStand * (1.0 - Math.Clamp((double)GetHealth() / (double)MaxHealth, 0.0, 1.0)) * 100);
            }
            // Pierce scales armor linearly: 0.25 on 200 armor leaves 150. A pierce above 1, such
            // as the 10 that TakeDamage sets for Overload, makes this negative, so the next line
            // clamps it to 0 and the damage passes unmitigated.
            long effectiveArmor = (long)((double)armor * (1.0 - (double)performanceReduction));
            effectiveArmor = Math.Max(0L, effectiveArmor);
            if (effectiveArmor <= 0L)
            {
                // With no effective armor, the input comes back unchanged, including zero or
                // negative values.
                return damage;
            }
            // The ratio approaches but never reaches 1: 50 armor gives 1/3, 100 gives 0.5 and 300
            // gives 0.75. Example: 200 damage against 100 armor becomes 100.
            double reductionRatio = (double)effectiveArmor / (effectiveArmor + 100);
            long reduced = (long)((double)damage * (1.0 - reductionRatio));
            // Once armor is positive, the result is at least 1, even for a zero input.
            return Math.Max(1L, reduced);
        }
        /// <summary>
        /// Runs the damage pipeline in a fixed order: element multiplier, armor, armor break,
        /// placement reduction, spirit-link reflection, the bonus-level cap, owner credit, essence
        /// absorption, then the health change. Death handling, hero notification, chaining and
        /// elemental effects follow. Moving a step changes which caps see which value; for example,
        /// owner credit is measured before essence absorbs anything.
        /// </summary>
        public void TakeDamage(long damage, ElementType element, global::Boss.GameContext source = null, Creature attacker = null)
        {
            // When IsTargetableBy(source, this) is true, the hit is dropped entirely: no flash, no
            // credit and no effects.
            if (IsTargetableBy(source, this))
            {
                return;
            }
            // Every accepted hit restarts the flash timer at 0.4, even one that ends up dealing
            // zero damage.
            hitFlashTimer = 0.4f;
            float levelScale = 1f;
            float armorPierce = 0f;
            ElementType effectElement = element;
            // With a source, the effect element comes from the source's primary element rather
            // than the element argument. That argument is still used for overkill chaining further
            // down. The source also becomes Owner, and its level gives levelScale; level 20 gives
            // 1.2.
            if (source != null)
            {
                effectElement = source.GetPrimaryElement();
                Owner = source;
                levelScale = 1f + (Owner.GetLevel() * 0.01f);
                armorPierce = source.GetArmorPierce();
                if (HasElement(source, ElementType.Energy) && global::Boss.Enchantments.Has(source, Localization.LocalizedText.OverloadKey()))
                {
                    // A pierce of 10 drives effective armor to zero in MitigateDamage, so Energy
                    // sources with Overload ignore armor completely.
                    armorPierce = 10f;
                }
            }
            else if (attacker != null)
            {
                // Without a source, the attacker's Level2 is clamped to 0..40 and becomes a pierce
                // of 0 to 0.4. Level2 25 gives 0.25, and Level2 60 gives 0.4.
                armorPierce = Math.Clamp(attacker.Level2, 0, 40) / 100f;
            }
            float multiplier = this.GetElementMultiplier(effectElement);
            // The cast truncates toward zero: 7 damage at multiplier 1.5 becomes 10.
            long scaledDamage = (long)(damage * multiplier);
            long finalDamage = this.MitigateDamage(scaledDamage, armorPierce);
            // Armor break removes a further fraction after mitigation and adds the reduced amount
            // to ArmorBreakDamage. Example: 100 with fraction 0.3 becomes 70, and ArmorBreakDamage
            // grows by 70. The floor keeps at least 1.
            if (ArmorBreakTimer > 0f && ArmorBreakFraction > 0f)
            {
                long reduced = (long)((double)finalDamage * (1.0 - ArmorBreakFraction));
                reduced = Math.Max(1L, reduced);
                ArmorBreakDamage += reduced;
                finalDamage = reduced;
            }
            if (this.IsPlaced() && finalDamage > 0L)
            {
                // Placed creatures take 80%, truncated, with a minimum of 1. Example: 7 becomes 5
                // and 1 stays 1.
                finalDamage = Math.Max(1L, (long)(finalDamage * (double)0.8f));
            }
            // Spirit link reflects a share of the hit back onto the source without reducing what
            // this creature takes. Each reflection is capped at 50, and the lifetime total per
            // source Id is capped at 100 through SpiritLinkDamage. Example: 400 damage at factor
            // 0.2 gives 80, which is capped to 50. If that source has already taken 70, only 30 is
            // reflected and its total reaches 100, after which nothing more is reflected to it.
            if (source != null && GetSlowFactor() > 0f)
            {
                long linkDamage = (long)((double)finalDamage * (double)GetSlowFactor());
                linkDamage = Math.Min(linkDamage, 50L);
                if (!SpiritLinkDamage.ContainsKey(source.Id))
                {
                    // The entry is created at 0 on a source's first linked hit, so the lookup on
                    // the next line always finds a value.
                    SpiritLinkDamage[source.Id] = 0f;
                }
                float remaining = 100f - SpiritLinkDamage[source.Id];
                if (remaining > 0f && linkDamage > 0L)
                {
                    linkDamage = (long)Math.Min((float)linkDamage, remaining);
                    SpiritLinkDamage[source.Id] += linkDamage;
                    source.TakeDamage(linkDamage, null);
                    Vector2 sourcePosition = source.GetPosition();
                    string linkLabel = $"{source.Id}{Localization.LocalizedText.LinkSuffix()}";
                    string linkText = $"{Localization.LocalizedText.Joiner()}{linkDamage}{Localization.LocalizedText.LinkDamageSuffix()}";
                    global::Gameplay.Ui.FloatingText.Show(linkLabel, linkText, sourcePosition + new Vector2(0f, -90f), Color.MediumPurple, false, false, null, false, false, 1f, false, 0f);
                    global::Gameplay.MainGame.Instance().Particles().SpawnExplosionParticles(sourcePosition, 5, new Color(180, 100, 255), 0.3f);
                    // The source's health is pinned to 0 when the reflection leaves it at or below
                    // zero.
                    if (source.GetHealth() <= 0L)
                    {
                        source.SetHealth(0L);
                    }
                }
            }
            if (global::Gameplay.MainGame.Instance().HasBonusLevelFour() && MaxHealth > 0L)
            {
                // The bonus-level cap limits one hit to 10% of MaxHealth, with a minimum of 1.
                // MaxHealth 500 gives 50, and MaxHealth 5 truncates to 0 and rises to 1.
                long cap = Math.Max(1L, (long)(MaxHealth * 0.1f));
                if (finalDamage > cap)
                {
                    finalDamage = cap;
                }
            }
            if (source != null)
            {
                // Credit is capped at current health, so overkill is not counted. Because it is
                // taken before essence absorption, damage that essence soaks up is still credited
                // to the owner.
                long dealt = Math.Min(finalDamage, GetHealth());
                Owner.DamageDealt += dealt;
            }
            // Essence is used up before health. Example: Essence 30 against 50 damage leaves
            // Essence 0 and 20 damage. Against 20 damage, it leaves Essence 10 and 0 damage.
            if (Essence > 0L && finalDamage > 0L)
            {
                long absorbed = Math.Min(Essence, finalDamage);
                Essence -= absorbed;
                finalDamage -= absorbed;
                global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 3, Color.LightSkyBlue, 0.7f);
            }
            // IsReady2 becomes true for any hit with a source or attacker, and false for anonymous
            // hits such as pulse damage.
            IsReady2 = (source != null || attacker != null);
            // healthBefore is captured before subtraction. Both the overkill excess and the hero's
            // credited amount are measured against it.
            long healthBefore = GetHealth();
            SetHealth(GetHealth() - finalDamage);
            Vector2 textPosition = Position + new Vector2(0f, 0f);
            // Only positive hits on creatures with a negative OwnerId notify the hero, and only
            // when the hero has marked this creature. IsNotifyingHit blocks a nested notification
            // if anything inside ChainTracers hits this creature again. The finally block clears
            // the flag even if ChainTracers throws.
            if (!IsNotifyingHit && finalDamage > 0L && OwnerId < 0)
            {
                var hero = global::Gameplay.MainGame.Instance().Hero;
                if (hero != null && hero.IsMarked() && hero.IsTargetMarked(this))
                {
                    IsNotifyingHit = true;
                    try
                    {
                        hero.ChainTracers(this, finalDamage);
                    }
                    finally
                    {
                        IsNotifyingHit = false;
                    }
                }
            }
            // On death, health is pinned to 0. If either side carries an Overkill trait, the
            // excess chains onward with the original element argument. Example: healthBefore 40
            // and finalDamage 100 chain 60.
            if (GetHealth() <= 0L)
            {
                SetHealth(0L);
                if ((source?.CountTrait(ItemTrait.Overkill) ?? 0) + (attacker?.CountTrait(ItemTrait.Overkill) ?? 0) > 0 && finalDamage > healthBefore)
                {
                    global::Game.Core.ChainLightning(this, finalDamage - healthBefore, element);
                }
                SpreadElementalEffects();
                // NextDouble() returns a value in [0, 1), so GetTickInterval() acts here as the
                // drop probability. No drop is rolled while HasSpecialCharges() is true.
                if (!global::Gameplay.MainGame.Instance().HasSpecialCharges() && global::Gameplay.MainGame.Instance().Rng.NextDouble() < global::Gameplay.MainGame.Instance().GetTickInterval())
                {
                    global::Gameplay.Ui.Item loot = global::Gameplay.Ui.ItemFactory.Create(global::Gameplay.MainGame.Instance().currentStage);
                    Texture2D lootTexture = global::Gameplay.MainGame.Instance().pixelTexture2.ItemTextures()[loot.TextureIndex()];
                    global::Gameplay.DroppedItem drop = new global::Gameplay.DroppedItem(loot, Position, lootTexture);
                    global::Gameplay.MainGame.Instance().DroppedItems.Add(drop);
                    // The message and a 0 in LogTimes are appended together, so each drop adds one
                    // entry to both lists.
                    global::Gameplay.MainGame.Instance().Messages.Add(string.Concat(Localization.LocalizedText.DropPrefix(), loot.Name(), Localization.LocalizedText.DropSuffix()));
                    global::Gameplay.MainGame.Instance().LogTimes.Add(0f);
                }
            }
            if (source != null && source.NotifiesHero)
            {
                long credited = Math.Min(finalDamage, healthBefore);
                // The hero is credited with at most the health the creature had. The kill flag is
                // set only when health went from positive to zero on this hit, so striking an
                // already-zero creature never reports a kill.
                global::Gameplay.MainGame.Instance().Hero?.ApplyHitEvent(this, credited, healthBefore > 0L && !(GetHealth() > 0L));
            }
            // Chaining is skipped for hits that are themselves chained (IsChainingHit) and when
            // the active battle forbids it. Each DamageSpread trait adds 5% of the final damage.
            // Example: 3 traits chain 15%. An anonymous hit adds SharedCounter to the trait count.
            if (CanSpreadDamage && finalDamage > 0L && !IsChainingHit)
            {
                if (global::Gameplay.MainGame.Instance().ActiveBattle == null || global::Gameplay.MainGame.Instance().ActiveBattle.AllowsChaining)
                {
                    int spreadCount = (source?.CountTrait(ItemTrait.DamageSpread) ?? 0) + (attacker?.CountTrait(ItemTrait.DamageSpread) ?? 0);
                    if (source == null && attacker == null)
                    {
                        spreadCount += global::Game.Core.SharedCounter;
                    }
                    this.ChainLightning(finalDamage, 0.05f * spreadCount);
                }
            }
            // Elemental effects receive both the original damage argument (before multiplier and
            // armor) and the final amount after essence. Only the Spirit case reads the original.
            this.ApplyElementalEffect(effectElement, damage, finalDamage, levelScale, source, textPosition);
            // The secondary element is applied only when it is set and differs from the effect
            // element, so one hit never triggers the same element twice here.
            if (source != null && (source.GetSecondaryElement() != ElementType.None) && (source.GetSecondaryElement() != effectElement))
            {
                this.ApplyElementalEffect(source.GetSecondaryElement(), damage, finalDamage, levelScale, source, textPosition);
            }
        }
        /// <summary>
        /// Dispatches the side effects of one element for a hit that has already been applied.
        /// Fire, Ice, Poison, Lightning, Earth, Blood and Holy set ElementKind. Element values with
        /// no case return through default with no effect. Area pulses are gated by a shared
        /// Cooldown that each pulse resets to 0.5.
        /// </summary>
        private void ApplyElementalEffect(ElementType element, long rawDamage, long damage, float levelScale, global::Boss.GameContext source, Vector2 textPosition)
        {
            switch (element)
            {
                default:
                    return;
                case ElementType.Fire:
                    {
                        ElementKind = ElementType.Fire;
                        float burnDuration = 3f;
                        float dotScale = 1f + (source?.GetModifiers().DotBonus() ?? 0f) + (source?.GetDotBonus() ?? 0f);
                        // The burn tick is 15% of damage × levelScale × dotScale, with a minimum
                        // of 1. Example: 100 damage, levelScale 1.2 and dotScale 1.5 give 27. An
                        // awakened source with bonus 0.5 raises that to 40.
                        long burnTick = Math.Max(1L, (long)(damage * 0.15 * levelScale * dotScale));
                        if (source != null && source.IsAwakened())
                        {
                            burnTick = Math.Max(1L, (long)(burnTick * (1.0 + source.AwakenedBonus)));
                        }
                        SetSourceAura(burnDuration, burnTick, null, int.MinValue);
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.InfernoKey()))
                        {
                            burnDuration = 6f;
                            // With Inferno, the aura is set a second time with the 6-second
                            // duration and the same tick.
                            SetSourceAura(burnDuration, burnTick, null, int.MinValue);
                        }
                        UpdateLevelLabels();
                        // The floating number is 15% × levelScale only, so with DoT bonuses or
                        // awakening it can differ from the actual burnTick.
                        global::Gameplay.Ui.FloatingText.Show(FireLabel, '\0', Math.Max(1L, (long)(damage * 0.15 * levelScale)), textPosition + new Vector2(0f, -40f), Color.MonoGameOrange, true, false, null, false, false, 1.35f, false);
                        if (source != null)
                        {
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, source.GetRange(), Color.OrangeRed, 1f);
                        }
                        break;
                    }
                case ElementType.Ice:
                    {
                        ElementKind = ElementType.Ice;
                        float chillDuration = global::Boss.Enchantments.Has(source, Localization.LocalizedText.DeepFreezeKey()) ? 4f : 2f;
                        // The chill strength comes from GetArmorReduction at the source's level,
                        // or level 0 without a source. DeepFreeze doubles the duration to 4
                        // seconds.
                        AddResistance(GetArmorReduction(source?.GetLevel() ?? 0), chillDuration);
                        // Chill stacks grow by one per Ice hit, capped at 999.
                        ChillStacks = Math.Min(999, ChillStacks + 1);
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.FrostNovaKey()) && Cooldown <= 0f)
                        {
                            // The chill amount is captured once, so every target of the pulse
                            // receives the value computed at this hit, for 4 seconds, within
                            // radius 130.
                            var chillAmount = GetArmorReduction(source?.GetLevel() ?? 0);
                            SnapToGrid(new global::Gameplay.AreaPulse(Position, 130f, 4f, 0.25f, Color.LightCyan, target =>
                            {
                                target.AddResistance(chillAmount, 4f);
                            }, source));
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, 130f, Color.LightCyan, 1f);
                            Cooldown = 0.5f;
                        }
                        // Shatter gives a 1% chance per Ice hit of a 1-second ApplyFreezeOrStun(0,
                        // 1).
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.ShatterKey()) && global::Gameplay.MainGame.Instance().Rng.NextDouble() < 0.01)
                        {
                            ApplyFreezeOrStun(0f, 1f);
                            global::Gameplay.MainGame.Instance().Particles().SpawnExplosionParticles(Position, 12, Color.LightCyan, 1f);
                        }
                        global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 4, Color.Blue, 1f);
                        UpdateLevelLabels();
                        global::Gameplay.Ui.FloatingText.Show(IceLabel, '\0', damage, textPosition + new Vector2(0f, -40f), Color.LightBlue, true, false, null, false, false, 1.35f, false);
                        break;
                    }
                case ElementType.Poison:
                    {
                        ElementKind = ElementType.Poison;
                        float poisonDuration = global::Boss.Enchantments.Has(source, Localization.LocalizedText.LingeringToxinKey()) ? 8f : 4f;
                        float dotScale = 1f + (source?.GetModifiers().DotBonus() ?? 0f) + (source?.GetDotBonus() ?? 0f);
                        // The poison tick is 10% of damage × dotScale, with a minimum of 1.
                        // Example: 50 damage at dotScale 1 gives 5. LingeringToxin doubles the
                        // duration from 4 to 8 seconds.
                        long poisonTick = Math.Max(1L, (long)(damage * 0.1 * dotScale));
                        ApplyPoison(poisonDuration, poisonTick);
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.CorrodeKey()) && InstallTick() > 0L)
                        {
                            // Corrode lowers InstallTick by 2, never below 0. That value is the
                            // base armor in MitigateDamage, so later hits on this creature meet
                            // less armor.
                            SetInstallTick(Math.Max(0L, InstallTick() - 2L));
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.BleedToxinKey()))
                        {
                            ApplyBleed(4f, 0L, 30);
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.ContagionKey()))
                        {
                            int spread = 0;
                            // Contagion poisons up to 3 other living enemies within 160 units,
                            // distance 160 included, with half the damage as the tick for 3
                            // seconds. Enemies beyond the first three in list order are skipped.
                            foreach (var other in global::Gameplay.MainGame.Instance().Enemies.GetAll())
                            {
                                if (other != this && other.HasHealth() && !(Vector2.Distance(other.Position, Position) > 160f))
                                {
                                    other.ApplyPoison(3f, Math.Max(1L, damage / 2L));
                                    if (++spread >= 3)
                                        break;
                                }
                            }
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.ToxicCloudKey()) && Cooldown <= 0f)
                        {
                            long cloudDamage = Math.Max(1L, damage / 3L);
                            // Toxic cloud targets take a third of the damage, minimum 1, through
                            // TakeDamage with no source or attacker, so those hits follow the
                            // anonymous path there.
                            SnapToGrid(new global::Gameplay.AreaPulse(Position, 120f, 5f, 0.5f, Color.MediumPurple, target =>
                            {
                                target.TakeDamage(cloudDamage, ElementType.Poison);
                            }, source));
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, 120f, Color.MediumPurple, 1.5f);
                            Cooldown = 0.5f;
                        }
                        global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 4, Color.Green, 1f);
                        UpdateLevelLabels();
                        global::Gameplay.Ui.FloatingText.Show(PoisonLabel, '\0', Math.Max(1L, (long)(damage * 0.1)), textPosition + new Vector2(0f, -40f), Color.GreenYellow, true, false, null, false, false, 1.35f, false);
                        if (source != null)
                        {
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, source.GetRange(), Color.MediumPurple, 1f);
                        }
                        break;
                    }
                case ElementType.Lightning:
                    {
                        ElementKind = ElementType.Lightning;
                        global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 4, Color.Yellow, 1f);
                        // The stun applies once per creature: IsEthereal is set after the first
                        // one and is not cleared in this file. The duration is 1 + level × 0.05,
                        // so level 10 stuns for 1.5 seconds.
                        if (source != null && !IsEthereal)
                        {
                            global::Gameplay.Ui.FloatingText.Show($"{source.Id}{Localization.LocalizedText.StunSuffix()}", Localization.LocalizedText.StunText(), source.GetPosition() + new Vector2(0f, -70f), Color.Yellow, false, false, null, true, false, 1f, false, 0f);
                            ApplyFreezeOrStun(0f, 1f + source.GetLevel() * 0.05f);
                            IsEthereal = true;
                        }
                        if (source != null)
                        {
                            if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.StaticBuildupKey()))
                            {
                                // Static stacks on the source grow by one per hit up to 10, and
                                // each hit restarts their timer at 4.
                                source.StaticStacks = Math.Min(10, source.StaticStacks + 1);
                                source.StaticTimer = 4f;
                            }
                            if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.OverloadShockKey()))
                            {
                                ApplyFreezeOrStun(0.6f, 1.5f);
                                // OverloadShock takes a fifth of the damage, minimum 1, straight
                                // from health, with no armor, essence or owner credit.
                                SetHealth(GetHealth() - Math.Max(1L, damage / 5L));
                            }
                            // Paralyze only rolls against creatures whose BossKind() is None, with
                            // a 1% chance per hit.
                            if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.ParalyzeKey()) && BossKind() == BossType.None && global::Gameplay.MainGame.Instance().Rng.NextDouble() < 0.01)
                            {
                                ApplyFreezeOrStun(0f, 1.5f);
                                global::Gameplay.MainGame.Instance().Particles().SpawnExplosionParticles(Position, 18, Color.Yellow, 1.4f);
                            }
                            if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.ArcKey()))
                            {
                                int arcs = 0;
                                foreach (var other in global::Gameplay.MainGame.Instance().Enemies.GetAll())
                                {
                                    if (other != this && other.HasHealth() && !(Vector2.Distance(other.Position, Position) > 220f))
                                    {
                                        // Arc takes half the damage, minimum 1, directly from up
                                        // to 2 other living enemies within 220 units, bypassing
                                        // their TakeDamage.
                                        other.SetHealth(other.GetHealth() - Math.Max(1L, damage / 2L));
                                        global::Gameplay.MainGame.Instance().Particles().SpawnTetherParticles(Position, other.Position, Color.Yellow, 0.4f, 2f);
                                        if (++arcs >= 2)
                                            break;
                                    }
                                }
                            }
                        }

                        break;
                    }
                case ElementType.None:
                    global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 5, Color.Red, 1f);
                    return;
                case ElementType.Energy:
                    if (source != null)
                    {
                        // The execute threshold starts at half of max health and rises with the
                        // source's execute bonus and awakened bonus. A threshold of 1 or more
                        // fires on any creature below full health.
                        float threshold = 0.5f + source.GetExecuteThreshold() + (source.IsAwakened() ? source.AwakenedBonus : 0f);
                        if (GetHealth() < MaxHealth * threshold)
                        {
                            global::Gameplay.Ui.FloatingText.Show($"{source.Id}{Localization.LocalizedText.ExecuteSuffix()}",
                                Localization.LocalizedText.ExecuteText(), textPosition + new Vector2(0f, -70f), Color.Gold, false, false,
                                null, true, false, 1f, false, 0f);
                            global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 5, Color.Gold, 1f);
                            // The attack is halved with integer division before levelScale
                            // applies. Example: attack 101 gives 50, and at levelScale 1.2 the
                            // extra damage is 60.
                            SetHealth(GetHealth() - (long)(source.GetAttack() / 2L * levelScale));
                            break;
                        }
                    }

                    break;
                case ElementType.Ethereal:
                    global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 5, Color.MediumPurple, 1f);
                    if (source != null)
                    {
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.SiphonKey()))
                        {
                            // Siphon heals the source for 15% of the final damage, minimum 1.
                            long siphon = Math.Max(1L, (long)(damage * 0.15));
                            source.Heal(siphon);
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.PhaseKey()))
                        {
                            ApplyFreezeOrStun(0.2f, 0.5f);
                        }
                        // AwakenedBonus is the per-hit probability of a void strike, which repeats
                        // the final damage directly against health.
                        if (source.IsAwakened() && global::Gameplay.MainGame.Instance().Rng.NextDouble() < (double)source.AwakenedBonus)
                        {
                            long voidStrike = Math.Max(1L, damage);
                            SetHealth(GetHealth() - voidStrike);
                            // The credit is the health before the strike, recovered by adding
                            // voidStrike back and capped by the strike. Example: health 30 and
                            // strike 50 leave health -20 and credit 30.
                            source.DamageDealt += Math.Min(voidStrike, Math.Max(0L, GetHealth() + voidStrike));
                            string strikeLabel =
                                $"{Id()}{Localization.LocalizedText.Joiner()}{source.Id}{Localization.LocalizedText.VoidStrikeSuffix()}";
                            string strikeText = $"{Localization.LocalizedText.VoidStrikeText()}{voidStrike}";
                            global::Gameplay.Ui.FloatingText.Show(strikeLabel, strikeText, textPosition + new Vector2(0f, -55f), Color.MediumPurple, true, false,
                                null, false, false, 1.2f, false, 0f);
                            global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 6, Color.MediumPurple, 1f);
                        }

                        // MaxHealth / 10 uses integer division, so MaxHealth 95 gives a threshold
                        // of 9.
                        if (GetHealth() < MaxHealth / 10L)
                        {
                            global::Gameplay.Ui.FloatingText.Show($"{source.Id}{Localization.LocalizedText.ManaDrainSuffix()}",
                                Localization.LocalizedText.ManaDrainText(), textPosition + new Vector2(0f, -70f), Color.LightSkyBlue, false, false,
                                null, true, false, 1f, false, 0f);
                            global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 5, Color.LightSkyBlue, 1f);
                            // Mana is restored only when at least 5 is missing. The restored
                            // amount is 5 + level.
                            if (source.GetMana() < source.GetMaxMana() && source.GetMaxMana() - source.GetMana() >= 5)
                            {
                                global::Boss.GameContext tower = source;
                                tower.SetMana(tower.GetMana() + (5 + source.GetLevel()));
                                break;
                            }
                        }
                    }

                    break;
                case ElementType.Spirit:
                    if (source != null)
                    {
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.SpiritAuraKey()))
                        {
                            // SpiritAura heals allies with the same OwnerId, other than the
                            // source, within 220 units of this creature. Each heal is 10% of the
                            // damage, with a minimum of 2.
                            long auraHeal = Math.Max(2L, (long)(damage * 0.1));
                            foreach (global::Boss.GameContext ally in global::Gameplay.MainGame.Instance().Cells.Values)
                            {
                                if (ally.IsActive() && ally.OwnerId == source.OwnerId && (object)ally != (object)source &&
                                    Vector2.Distance(ally.Position, Position) <= 220f)
                                {
                                    ally.Heal(auraHeal);
                                }
                            }
                        }
                        string linkLabel = $"{source.Id}{Localization.LocalizedText.LifeLinkSuffix()}";
                        float healRate = source.GetLevel() * 0.01f + source.GetLifeLinkRate();
                        // Life link uses the original damage argument from before the multiplier
                        // and armor. Example: raw 200 at level 5 with a link rate of 0.05 gives a
                        // rate of 0.1 and a heal of 20.
                        long healAmount = (long)(rawDamage * healRate);
                        if (healAmount > 0)
                        {
                            string healLabel = linkLabel;
                            string healText = $"{Localization.LocalizedText.PlusSign()}{healAmount}{Localization.LocalizedText.HealSuffix()}";
                            global::Gameplay.Ui.FloatingText.Show(healLabel, healText, source.GetPosition() + new Vector2(0f, -70f), Color.LimeGreen, false,
                                false, null, true, false, 1f, false, 0f);
                            source.Heal(healAmount);
                        }

                        if (source.IsAwakened())
                        {
                            // Awakened sharing measures distance from the source, not from this
                            // creature, up to 450 units. Because of the minimum of 1, allies are
                            // still healed when healAmount is 0.
                            long shareHeal = Math.Max(1L, (long)(healAmount * source.AwakenedBonus));
                            foreach (global::Boss.GameContext ally in global::Gameplay.MainGame.Instance().Cells.Values)
                            {
                                if (ally != source && ally.IsActive() && ally.OwnerId == source.OwnerId &&
                                    !(Vector2.Distance(ally.Position, source.Position) > 450f))
                                {
                                    ally.Heal(shareHeal);
                                }
                            }
                        }
                    }

                    break;
                case ElementType.Radiation:
                    if (source != null)
                    {
                        // The flat value is 1% per source level, with at least level 1 counted.
                        // LongDecay doubles the percentage value from 2 to 4. Both values go into
                        // each affected target's Buffs.
                        float flatReduction = 0.01f * Math.Max(1, source.GetLevel());
                        float pctReduction = global::Boss.Enchantments.Has(source, Localization.LocalizedText.LongDecayKey()) ? 4f : 2f;
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.FalloutKey()) && Cooldown <= 0f)
                        {
                            SnapToGrid(new global::Gameplay.AreaPulse(Position, 140f, 5f, 0.5f, Color.LimeGreen, target =>
                            {
                                target.Buffs.Add((flatReduction, pctReduction));
                            }, source));
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, 140f, Color.LimeGreen, 1.2f);
                            Cooldown = 0.5f;
                        }

                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.RadiationSpreadKey()))
                        {
                            int spread = 0;
                            // RadiationSpread adds the pair to up to 3 other living enemies within
                            // 180 units. This creature only receives it through the Fallout pulse,
                            // if at all.
                            foreach (var other in global::Gameplay.MainGame.Instance().Enemies.GetAll())
                            {
                                if (other != this && other.HasHealth() && !(Vector2.Distance(other.Position, Position) > 180f))
                                {
                                    other.Buffs.Add((flatReduction, pctReduction));
                                    if (++spread >= 3)
                                        break;
                                }
                            }
                        }
                    }

                    break;
                case ElementType.Earth:
                    ElementKind = ElementType.Earth;
                    if (source != null)
                    {
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.TremorKey()))
                        {
                            ApplyFreezeOrStun(0.1f, 0.4f);
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.QuakeKey()) && global::Gameplay.MainGame.Instance().Rng.NextDouble() < 0.01)
                        {
                            ApplyFreezeOrStun(0f, 1.5f);
                            global::Gameplay.MainGame.Instance().Particles().SpawnExplosionParticles(Position, 14, Color.SaddleBrown, 1.2f);
                        }
                        // Earth hits are counted per source Id. Every third hit from the same
                        // source resets that count and triggers a shatter.
                        if (!EarthStacks.ContainsKey(source.Id))
                        {
                            EarthStacks[source.Id] = 0;
                        }
                        EarthStacks[source.Id]++;
                        if (EarthStacks[source.Id] >= 3)
                        {
                            EarthStacks[source.Id] = 0;
                            // The shatter rate is level × 0.01, capped at 0.1 before awakening
                            // multiplies it, so an awakened source can exceed 10%. Example: level
                            // 5 against 800 current health shatters for 40.
                            float shatterRate = Math.Min(source.GetLevel() * 0.01f, 0.1f);
                            if (source.IsAwakened())
                            {
                                shatterRate *= 1f + source.AwakenedBonus;
                            }
                            long shatterDamage = Math.Max(1L, (long)(GetHealth() * shatterRate));
                            SetHealth(GetHealth() - shatterDamage);
                            if (GetHealth() < 0)
                            {
                                SetHealth(0L);
                            }
                            if (Owner != null)
                            {
                                // The credit goes to Owner, which TakeDamage has just set to this
                                // source, rather than to the source directly.
                                Owner.DamageDealt += shatterDamage;
                            }
                            string shatterLabel = $"{source.Id}{Localization.LocalizedText.EarthShatterSuffix()}";
                            string shatterText = $"{Localization.LocalizedText.EarthShatterText()}{shatterDamage}";
                            global::Gameplay.Ui.FloatingText.Show(shatterLabel, shatterText, textPosition + new Vector2(0f, -60f), Color.LightGoldenrodYellow, true, false,
                                null, false, false, 1.35f, false, 0f);
                            global::Gameplay.MainGame.Instance().Particles()
                                .SpawnExplosionParticles(Position, 15, Color.SaddleBrown, 1.5f);
                            // After a shatter, the break skips the plain brown particles below.
                            break;
                        }
                        global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 5, Color.SaddleBrown, 1f);
                    }

                    break;
                case ElementType.Blood:
                    {
                        ElementKind = ElementType.Blood;
                        // The bleed is half the damage, plus 0.5% of MaxHealth (minimum 1) with
                        // Hemorrhage, then scaled by dotScale, with a minimum of 1. Example: 40
                        // damage and MaxHealth 1000 give 20 + 5 = 25, which becomes 30 at dotScale
                        // 1.2.
                        long bleedDamage = (long)(damage * 0.5);
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.HemorrhageKey()))
                        {
                            bleedDamage += Math.Max(1L, (long)(MaxHealth * 0.005f));
                        }
                        float dotScale = 1f + (source?.GetModifiers().DotBonus() ?? 0f) + (source?.GetDotBonus() ?? 0f);
                        bleedDamage = Math.Max(1L, (long)((double)bleedDamage * (double)dotScale));
                        // The bleed level is the source's level, or 1 without a source.
                        ApplyBleed(4f, bleedDamage, source?.GetLevel() ?? 1);
                        if (source != null && global::Boss.Enchantments.Has(source, Localization.LocalizedText.BloodFeastKey()))
                        {
                            long feast = Math.Max(1L, (long)(damage * 0.2));
                            source.Heal(feast);
                        }
                        if (source != null && global::Boss.Enchantments.Has(source, Localization.LocalizedText.CrippleKey()))
                        {
                            ApplyFreezeOrStun(0.5f, 4f);
                        }
                        if (source != null && source.IsAwakened())
                        {
                            long drain = Math.Max(1L, (long)((double)damage * (double)source.AwakenedBonus));
                            source.Heal(drain);
                        }
                        global::Gameplay.MainGame.Instance().Particles().SpawnParticles(Position, 6, Color.DarkRed, 1f);
                        UpdateLevelLabels();
                        global::Gameplay.Ui.FloatingText.Show(BloodLabel, $"{bleedDamage}", textPosition + new Vector2(0f, -40f), Color.PaleVioletRed, true, false,
                            null, false, false, 1.35f, false, 0f);
                        if (source != null)
                        {
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, source.GetRange(), Color.DarkRed, 0.8f);
                        }
                        break;
                    }
                case ElementType.Holy:
                    ElementKind = ElementType.Holy;
                    // Holy effects only run while this creature still has health.
                    if (source != null && HasHealth())
                    {
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.PurifyKey()))
                        {
                            // Purify strips every ailment and deals 10% of the source's attack per
                            // cleared count. Example: attack 200 with 4 cleared deals 80. Credit
                            // is capped at the remaining health.
                            int cleared = ClearStatusEffects();
                            if (cleared > 0)
                            {
                                long purifyDamage = Math.Max(1L, (long)(source.GetAttack() * 0.1f * cleared));
                                long dealt = Math.Min(purifyDamage, GetHealth());
                                SetHealth(GetHealth() - purifyDamage);
                                if (source != null)
                                {
                                    source.DamageDealt += dealt;
                                }
                                string purifyLabel = $"{Id()}{Localization.LocalizedText.Joiner()}{source.Id}{Localization.LocalizedText.PurifySuffix()}";
                                string purifyText = $"{Localization.LocalizedText.PlusSign()}{dealt}";
                                global::Gameplay.Ui.FloatingText.Show(purifyLabel, purifyText, textPosition + (new Vector2(0f, -82f)), Color.Gold, true, false, null, false, false, 1.2f, false, 0.0f);
                                global::Gameplay.MainGame.Instance().Particles().SpawnExplosionParticles(Position, 10, Color.Gold, 1.1f);
                                // A Purify kill pins health to 0 and spreads elemental effects.
                                // Unlike a kill in TakeDamage, it rolls no loot and sends no hero
                                // notification.
                                if (GetHealth() <= 0L)
                                {
                                    SetHealth(0L);
                                    SpreadElementalEffects();
                                }
                            }
                        }
                        if (global::Boss.Enchantments.Has(source, Localization.LocalizedText.SmiteKey()) && Cooldown <= 0f)
                        {
                            // Smite re-hits each target in radius 130 through TakeDamage with the
                            // same final damage and the Holy element, but with no source.
                            SnapToGrid(new global::Gameplay.AreaPulse(Position, 130f, 5f, 0.25f, Color.Gold, target =>
                            {
                                target.TakeDamage(damage, element);
                            }, source));
                            global::Gameplay.MainGame.Instance().Particles().SpawnAOEBurningEffect(Position, 130f, Color.Gold, 1.15f);
                            Cooldown = 0.5f;
                        }
                    }

                    break;
            }
        }
    }
}
