/*
 * Keeps a building's list of equipped items in Effects2 and derives its combat numbers from them.
 * Per-item stats are summed into totals, and those totals feed Damage, Attack, Shield, ArmorRating
 * and AttackInterval, together with skill checks and tag bonuses drawn from the local hero's
 * Tallies. Tick runs the timed skill effects, which are gated by element and SpellKeys.HasSkill,
 * and it calls UpdateIsolation first. UpdateRegeneration and the building's own skills route gains
 * through ApplyIncomingDamage. That method raises MaxHealth toward ComputeSurvivability and passes
 * leftover amounts on to NextActionTick or to allied buildings. ResolveRewards, Heal and GainGold
 * settle bonus counters, and Heal resets NextActionTick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using EvvaBex;
using Effects;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering
{
    public partial class Building
    {
        /// <summary>
        /// Refuses the item once Effects2.Count has reached GetCapacity(). With a capacity of 3 and
        /// 3 items held it returns false and the list is unchanged. Duplicates are not checked, so
        /// the same item can be added twice while there is room.
        /// </summary>
        internal bool TryAddEffect(ItemDefinition item)
        {
            if (this.Effects2.Count >= GetCapacity())
            {
                return false;
            }
            this.Effects2.Add(item);
            return true;
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry and does nothing when the item is
        /// absent.
        /// </summary>
        internal void RemoveEffect(ItemDefinition item)
        {
            this.Effects2.Remove(item);
        }

        /// <summary>
        /// When this is true, every Total* sum below returns zero, so equipped items contribute
        /// nothing to the derived stats.
        /// </summary>
        private bool IsInactive() => this.Kind == StringTable.fc() || this.IsCharged;

        /// <summary>
        /// Sums MaxDamage over all items in double precision and returns it as float. Damage adds
        /// this into itemMultiplier, so items with MaxDamage 0.2 and 0.3 add 0.5 to it.
        /// </summary>
        private float TotalDuration()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0f;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].MaxDamage;
            }
            return (float)total;
        }

        /// <summary>
        /// Sums each item's Weight. The total stays double until TotalHealth truncates it to long.
        /// </summary>
        private double TotalWeight()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0.0;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].Weight;
            }
            return total;
        }

        /// <summary>
        /// Sums each item's Value. AuraPower adds this into its total.
        /// </summary>
        private float TotalStrength()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0f;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].Value;
            }
            return (float)total;
        }

        /// <summary>
        /// Sums MaxStack as int inside a checked block, so an overflowing total throws
        /// OverflowException instead of wrapping. Attack adds this to Experience.
        /// </summary>
        private int TotalStacks()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0;
            }
            checked
            {
                int total = 0;
                for (int i = 0; i < effects.Count; i++)
                {
                    total += effects[i].MaxStack;
                }
                return total;
            }
        }

        /// <summary>
        /// Sums each item's Range. Shield multiplies Health by this total, so with no items or an
        /// inactive building the shield is zero.
        /// </summary>
        private float TotalPower()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0f;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].Range;
            }
            return (float)total;
        }

        /// <summary>
        /// Sums each item's Speed. ArmorRating adds BuffRange to it.
        /// </summary>
        private float TotalIntensity()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0f;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].Speed;
            }
            return (float)total;
        }

        /// <summary>
        /// Sums each item's MinDamage. AttackInterval subtracts this from Scale, so a larger total
        /// means a shorter interval.
        /// </summary>
        private float TotalRate()
        {
            List<ItemDefinition> effects = this.Effects2;
            if (effects == null || IsInactive())
            {
                return 0f;
            }
            double total = 0.0;
            for (int i = 0; i < effects.Count; i++)
            {
                total += effects[i].MinDamage;
            }
            return (float)total;
        }

        /// <summary>
        /// The result is the floor of (Regen times itemMultiplier plus flatBonus), multiplied by
        /// every multiplier and by scale, plus StructureBonus and BuffCoins. Some Kind values
        /// insert extra terms. Example: Regen 100, itemMultiplier 1.5, flatBonus 0, all other
        /// multipliers 1, scale 1, StructureBonus 0 and BuffCoins 0 give 150.
        /// </summary>
        public long Damage()
        {
            // The equipped items' MaxDamage total and sensitivity both add to this base factor. A
            // total of 0.5 with sensitivity 0 gives 1.5.
            double itemMultiplier = 1.0 + TotalDuration() + sensitivity;
            double kindMultiplier = 1.0;
            double bonusMultiplier = 1.0 + Bonus2;
            // Stats().FireLevel is added directly as a fraction, so a FireLevel of 0.2 multiplies
            // damage by 1.2.
            double statsMultiplier = 1.0 + Stats().FireLevel;
            double armorMultiplier = 1.0;
            // Applies only once ArmorValue has reached Damage2. Each point of HintIndex adds 10%, so HintIndex
            // 3 gives 1.3.
            if (GameSession.GetInstance().HintIndex > 0 && ArmorValue() >= Damage2())
            {
                armorMultiplier = 1.0 + GameSession.GetInstance().HintIndex * 0.1;

            }
            double etherealMultiplier = 1.0;
            // Each point of Damage2 adds 1%, so Damage2 40 gives 1.4. This needs both the Ethereal
            // element and the skill.
            if (HasElement(EvvaBex.ElementType.Ethereal) && SpellKeys.HasSkill(this, StringTable.aJH()))
            {
                etherealMultiplier = 1.0 + Damage2() * 0.01;
            }
            double flatBonus = 0.0;
            // NatureRegen is recomputed every second by UpdateRegeneration, so this flat term
            // follows recent healing.
            flatBonus += NatureRegen;

            // A tenth of NextActionTick is added flat, so a value of 500 adds 50 before the
            // multipliers apply.
            if (NextActionTick() > 0 && HasElement(EvvaBex.ElementType.Energy) && SpellKeys.HasSkill(this, StringTable.aJh()))
            {
                flatBonus += NextActionTick() * 0.1;
            }
            double allyMultiplier = 1.0;
            // Uses the NearbyAllies count that Tick refreshes once per second. Each ally adds 10%,
            // so 3 allies give 1.3.
            if (NearbyAllies > 0 && HasElement(EvvaBex.ElementType.Energy) && SpellKeys.HasSkill(this, StringTable.aJI()))
            {
                allyMultiplier = 1.0 + NearbyAllies * 0.1;
            }
            // Scale starts from the session's burn modifier for this Group and then stacks the
            // remaining factors. An isolated building that has fired ends at 1.3 × 1.25 = 1.625
            // times the burn modifier times GetDamageScale.
            double scale = GameSession.GetInstance().GetBurnModifier(Group);
            if (IsIsolated)
            {
                scale *= 1.3;
            }
            scale *= GetDamageScale();
            if (HasFired)
            {
                scale *= 1.25;
            }
            // Only this kind changes kindMultiplier. It returns nothing in this branch and falls
            // through to the default formula at the end.
            if (Kind == StringTable.ja())
            {
                kindMultiplier += BonusMultiplier;
            }
            else
            {
                if (Kind == StringTable.jB())
                {
                    double traitMultiplier = this.GetMultiplier(StringTable.Em());
                    // For this kind, Ammo is added after the multiplier product but before scale.
                    // Ammo is therefore scaled but not boosted by the other multipliers.
                    return ToSafeLong(Math.Floor((((double)Regen() * itemMultiplier + flatBonus) * kindMultiplier * bonusMultiplier * statsMultiplier * armorMultiplier * etherealMultiplier * allyMultiplier * traitMultiplier + (double)this.Ammo) * scale + StructureBonus + (double)BuffCoins));
                }
                if (Kind == StringTable.jb())
                {
                    // Adds 0.05% of ComputeSurvivability per Level2, floored. Survivability 10000
                    // at Level2 20 gives 10000 × 0.01 = 100 flat, added before the multipliers.
                    long survivalBonus = (long)Math.Floor(ComputeSurvivability() * (0.0005 * Level2));
                    double traitMultiplier = this.GetMultiplier(StringTable.Em());
                    return ToSafeLong(Math.Floor(((double)Regen() * itemMultiplier + flatBonus + survivalBonus) * kindMultiplier * bonusMultiplier * statsMultiplier * armorMultiplier * etherealMultiplier * allyMultiplier * traitMultiplier * scale + StructureBonus + (double)BuffCoins));
                }
                if (Kind == StringTable.jE())
                {
                    // Adds 1 + AuraPower × AuraScaling as a flat term. kindMultiplier is left out,
                    // which changes nothing because it is still 1.0 outside the branch above.
                    float auraBonus = 1f + AuraPower() * AuraScaling;
                    double traitMultiplier = this.GetMultiplier(StringTable.Em());
                    return ToSafeLong(Math.Floor(((double)Regen() * itemMultiplier + flatBonus + auraBonus) * bonusMultiplier * statsMultiplier * armorMultiplier * etherealMultiplier * allyMultiplier * traitMultiplier * scale + StructureBonus + (double)BuffCoins));
                }
                if (Kind == StringTable.JZ())
                {
                    // Adds 0.1% of BonusValue per Level2, truncated. BonusValue 5000 at Level2 10
                    // gives 50.
                    long levelBonus = (long)((double)BonusValue * ((double)Level2 * 0.001));
                    double traitMultiplier = this.GetMultiplier(StringTable.Em());
                    return ToSafeLong(Math.Floor(((double)Regen() * itemMultiplier + flatBonus + levelBonus) * kindMultiplier * bonusMultiplier * statsMultiplier * armorMultiplier * etherealMultiplier * allyMultiplier * traitMultiplier * scale + StructureBonus + (double)BuffCoins));
                }
            }
            // This default formula covers every Kind not returned from above, including the kind
            // that raised kindMultiplier.
            double defaultMultiplier = this.GetMultiplier(StringTable.Em());
            return ToSafeLong(Math.Floor(((double)Regen() * itemMultiplier + flatBonus) * kindMultiplier * bonusMultiplier * statsMultiplier * armorMultiplier * etherealMultiplier * allyMultiplier * defaultMultiplier * scale + StructureBonus + (double)BuffCoins));
        }

        /// <summary>
        /// Truncates the item Weight total toward zero before adding it to Regen.
        /// </summary>
        public long TotalHealth() => Regen() + (long)TotalWeight();

        /// <summary>
        /// Adds Speed(), the item Value total, Stats().PoisonResist and AuraBonus, then scales the
        /// sum by GetSpeedScale. The Kind branch in Damage that uses AuraPower depends on this
        /// value.
        /// </summary>
        public float AuraPower() => (Speed() + TotalStrength() + Stats().PoisonResist + AuraBonus) * (float)GetSpeedScale();

        /// <summary>
        /// (Experience plus the MaxStack total) is multiplied by the tag multiplier for
        /// StringTable.EM() and by GetSpeedScale, then truncated. EnergyRegen and GetBonusGold are
        /// added after that. Experience 90, stacks 10, multiplier 1.2 and speed scale 1 give 120
        /// before the additions.
        /// </summary>
        public long Attack() => (long)((double)(Experience() + TotalStacks()) * (double)this.GetMultiplier(StringTable.EM()) * GetSpeedScale()) + EnergyRegen() + GetBonusGold();

        /// <summary>
        /// Gives 5 for every full 5000 of NextActionTick, using integer division. 12000 gives 12000
        /// / 5000 = 2, so 10, and anything below 5000 gives 0.
        /// </summary>
        internal long EnergyRegen()
        {
            if (NextActionTick() <= 0 || !HasElement(EvvaBex.ElementType.Energy) || !SpellKeys.HasSkill(this, StringTable.aJi()))
            {
                return 0L;
            }
            return NextActionTick() / 5000 * 5;
        }

        /// <summary>
        /// Health times the item Range total, truncated toward zero.
        /// </summary>
        public long Shield() => (long)((double)Health() * (double)TotalPower());

        public float ArmorRating() => TotalIntensity() + (float)BuffRange;
        /// <summary>
        /// A FoundationStone trait returns float.MaxValue, which in effect stops attacks. Otherwise
        /// the base (Scale − MinDamage total − BuffRecovery) is reduced by IceLevel, by the tag
        /// bonus, by charge stacks, by Aggro and by efficiency, then clamped to a minimum.
        /// </summary>
        public float AttackInterval()
        {
            if (HasTrait(ItemTrait.FoundationStone))
            {
                return float.MaxValue;
            }
            bool charged = ChargeStacks > 0 && SpellKeys.HasSkill(this, StringTable.adP());
            // The floor is 0.1 s while charged and 0.2 s otherwise. It also catches a base that
            // goes negative when the subtracted totals exceed Scale.
            float minimum = charged ? 0.1f : 0.2f;
            float chargeFactor = charged ? (1f / (1f + 0.05f * (float)ChargeStacks)) : 1f;
            float aggroFactor = ((Aggro > 0f) ? 0.8333333f : 1f);
            float efficiencyFactor = 1f / (1f + GetEfficiency());
            // Example: Scale 1, no subtractions, IceLevel 0 and a tag bonus of 25 give 100/125 =
            // 0.8. With 4 charged stacks this becomes 0.8/1.2 ≈ 0.667, active Aggro brings it to
            // about 0.556, and GetEfficiency 0 leaves it unchanged.
            return Math.Max(minimum, (Scale - (float)TotalRate() - BuffRecovery) * (1f - Stats().IceLevel) * (100f / (100f + SumBonusFor(StringTable.aFb()))) * chargeFactor * aggroFactor * efficiencyFactor);
        }

        /// <summary>
        /// Local timers count down first and still do so without an active level. The
        /// session-dependent skill effects run only when a session and ActiveLevel exist.
        /// </summary>
        private void Tick(float deltaSeconds)
        {
            if (ChargeStacks > 0)
            {
                // While stacks are held, Armor counts down, and all ChargeStacks are cleared at
                // once when it reaches zero.
                Armor -= deltaSeconds;
                if (Armor <= 0f)
                {
                    ChargeStacks = 0;
                }
            }
            if (EtherealTimer > 0f)
            {
                EtherealTimer -= deltaSeconds;
            }
            if (Aggro > 0f)
            {
                Aggro -= deltaSeconds;
            }
            GameSession session = GameSession.GetInstance();
            if (session == null || session.ActiveLevel == null)
            {
                return;
            }
            // Isolation is refreshed before the skill effects, so the IsIsolated and
            // StructureBonus values that Damage reads are current for the Damage calls below.
            UpdateIsolation(deltaSeconds, session);
            if (HasElement(EvvaBex.ElementType.Energy) && SpellKeys.HasSkill(this, StringTable.aJI()))
            {
                // The ally scan runs at most once per second. Its count stays fixed between scans
                // and is what Damage's allyMultiplier reads.
                NearbyScanTimer -= deltaSeconds;
                if (NearbyScanTimer <= 0f)
                {
                    NearbyScanTimer = 1f;
                    int count = 0;
                    foreach (Building other in session.BuildingsByCell.Values)
                    {
                        // Counts living Energy buildings that AutoBuilder.AreAllies pairs with this Group
                        // and that lie within EffectiveRange distance. This building itself is
                        // excluded.
                        if (other != this && other.HasHealth() && other.HasElement(EvvaBex.ElementType.Energy) && AutoBuilder.AreAllies(other.Group, Group) && Vector2.Distance(other.Position, Position) <= (float)EffectiveRange())
                        {
                            count++;
                        }
                    }
                    NearbyAllies = count;
                }
            }

            if (HasElement(EvvaBex.ElementType.Lightning) && SpellKeys.HasSkill(this, StringTable.aJJ()))
            {
                LightningTimer -= deltaSeconds;
                if (LightningTimer <= 0f)
                {
                    // The timer resets to 3 s whether or not a target is found, so an empty range
                    // still waits a full cycle.
                    LightningTimer = 3f;
                    Enemy target = null;
                    // Targets the in-range enemy with the lowest Id. On a tie, the first one
                    // found is kept.
                    int lowestId = int.MaxValue;
                    float tileSize = GameSession.GetInstance().Grid.GetTileSize();
                    // Distances here are measured from the tile centre, half a tile from Position,
                    // while the ally scan above uses raw Position.
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    foreach (Enemy enemy in session.ActiveLevel.ActiveEnemies)
                    {
                        if (!IsHostileProjectile(enemy) || Vector2.Distance(enemy.Position, center) > EffectiveRange())
                        {
                            continue;
                        }
                        int id = enemy.Id;
                        if (id < lowestId)
                        {
                            lowestId = id;
                            target = enemy;
                        }
                    }
                    if (target != null)
                    {
                        // The single chosen enemy takes one full Damage() as Lightning.
                        target.TakeHit((long)((float)Damage() * 1f), EvvaBex.ElementType.Lightning, this, false, null, 1f, false, null, false);
                        session.GetParticleSystem().SpawnExplosionParticles(target.Position, 18, Color.LightYellow, 1.2f);
                    }
                }
            }

            if (HasElement(EvvaBex.ElementType.Radiation) && SpellKeys.HasSkill(this, StringTable.aJj()))
            {
                RadiationTimer -= deltaSeconds;
                if (RadiationTimer <= 0f)
                {
                    // Every second, every hostile enemy within 220 of the tile centre takes twice
                    // Damage() as Radiation. The burning effect spawns even when nothing is hit.
                    RadiationTimer = 1f;
                    float tileSize = GameSession.GetInstance().Grid.GetTileSize();
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);

                    foreach (Enemy enemy in session.ActiveLevel.ActiveEnemies)
                    {
                        if (IsHostileProjectile(enemy) && Vector2.Distance(enemy.Position, center) <= 220f)
                        {
                            enemy.TakeHit((long)(Damage() * 2f), EvvaBex.ElementType.Radiation, this, false, null, 1f, false, null, false);
                        }
                    }

                    session.GetParticleSystem().SpawnAOEBurningEffect(center, 220f, Color.LimeGreen, 1f);
                }
            }

            if (HasElement(EvvaBex.ElementType.Earth) && SpellKeys.HasSkill(this, StringTable.aJK()))
            {
                EarthTimer -= deltaSeconds;
                if (EarthTimer <= 0f)
                {
                    // Every 6 seconds this calls ApplyChill(0f, 1f) on hostile enemies within 200
                    // whose GetBossType casts to 0.
                    EarthTimer = 6f;
                    float tileSize = GameSession.GetInstance().Grid.GetTileSize();
                    Vector2 center = Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    foreach (Enemy enemy in session.ActiveLevel.ActiveEnemies)
                    {
                        if (IsHostileProjectile(enemy) && (int)enemy.GetBossType() == 0 && Vector2.Distance(enemy.Position, center) <= 200f)
                        {
                            enemy.ApplyChill(0f, 1f);
                        }
                    }
                }
            }

            // Without the Blood element and skill the method ends here, so BloodTimer stays
            // frozen.
            if (!HasElement(EvvaBex.ElementType.Blood) || !SpellKeys.HasSkill(this, StringTable.aJk()))
            {
                return;
            }
            BloodTimer -= deltaSeconds;
            // Priming is blocked while a charge is still unspent, and the timer keeps falling
            // below zero until ApplyProjectileBuffs clears BloodPrimed.
            if (BloodTimer <= 0f && !BloodPrimed)
            {
                BloodTimer = 8f;
                // The cost is a twentieth of ComputeSurvivability, at least 1. With survivability
                // 1000 the cost is 50 and MaxHealth must exceed 51. If it does not, the timer
                // still restarts at 8 s and nothing is primed.
                long cost = Math.Max(1L, ComputeSurvivability() / 20);
                if (MaxHealth() > cost + 1)
                {
                    MaxHealth(MaxHealth() - cost);
                    BloodPrimed = true;
                }
            }
        }

        /// <summary>
        /// Adjusts a freshly fired projectile according to this building's elements and skills. The
        /// Fire and Earth checks are independent, so a building with both elements can apply both
        /// sets of changes to the same projectile.
        /// </summary>
        private void ApplyProjectileBuffs(Projectile projectile)
        {
            if (projectile == null)
            {
                return;
            }
            if (HasElement(EvvaBex.ElementType.Fire))
            {
                if (SpellKeys.HasSkill(this, StringTable.aJL()))
                {
                    projectile.A(new Color(180, 20, 20));
                    projectile.GrowthRate(1.6f);
                    projectile.A(true);
                    // The new Duration is measured from the projectile's TurnRate plus 60. The
                    // Earth branches below use plus 40.
                    projectile.Duration(projectile.TurnRate + 60f);
                }
                if (SpellKeys.HasSkill(this, StringTable.aJl()))
                {
                    // The speed gain multiplies, so two such buildings' effects would compound
                    // only if applied twice. The colour change runs only while SeekRange is still
                    // Color.White.
                    projectile.Speed *= 1.5f;
                    if (projectile.SeekRange == Color.White)
                    {
                        projectile.A(Color.Orange);
                    }
                }
            }
            if (HasElement(EvvaBex.ElementType.Earth))
            {
                if (SpellKeys.HasSkill(this, StringTable.aJM()))
                {
                    projectile.A(true);
                    projectile.Duration(projectile.TurnRate + 40f);
                    projectile.GrowthRate(1.4f);
                }
                if (SpellKeys.HasSkill(this, StringTable.aJm()))
                {
                    projectile.A(true);
                    projectile.Duration(projectile.TurnRate + 40f);
                }
            }
            if (HasElement(EvvaBex.ElementType.Energy) && SpellKeys.HasSkill(this, StringTable.adI()))
            {
                projectile.B(true);
            }
            // BloodPrimed is consumed by the first projectile after priming, so only one shot per
            // Blood cycle gets double Damage.
            if (HasElement(EvvaBex.ElementType.Blood) && BloodPrimed)
            {
                BloodPrimed = false;
                projectile.Damage = (long)((float)projectile.Damage * 2f);
                // GrowthRate is raised to at least 1.5 but keeps the projectile's RetargetOnLoss
                // if that is larger.
                projectile.GrowthRate(Math.Max(projectile.RetargetOnLoss, 1.5f));
                projectile.A(new Color(140, 0, 0));
            }
        }

        /// <summary>
        /// With the Fire element and skill, this adds two projectiles angled 15° to either side of
        /// direction. Each keeps the source's speed and range and uses the given damage, enabled
        /// flag and duration. Arc slash sources produce ArcSlashProjectile copies, and all others
        /// produce plain Projectile copies.
        /// </summary>
        private void SpawnFireProjectiles(Projectile source, Vector2 origin, Vector2 direction, long damage, bool enabled, float duration)
        {
            if (source == null)
            {
                return;
            }
            bool isArcSlash = source is ArcSlashProjectile;
            if (HasElement(EvvaBex.ElementType.Fire) && SpellKeys.HasSkill(this, StringTable.aJN()))
            {
                // side takes only the values −1 and +1, giving exactly two extra projectiles.
                for (int side = -1; side <= 1; side += 2)
                {
                    float angle = MathHelper.ToRadians(15f * (float)side);
                    // This is a 2D rotation by angle. Direction (1,0) becomes about (0.966,
                    // ±0.259), and the vector's length is unchanged.
                    Vector2 rotated = new Vector2(direction.X * (float)Math.Cos(angle) - direction.Y * (float)Math.Sin(angle), direction.X * (float)Math.Sin(angle) + direction.Y * (float)Math.Cos(angle));
                    Projectile spawned;
                    if (isArcSlash)
                    {
                        ArcSlashProjectile arc = new ArcSlashProjectile(origin, rotated, source.Speed, source.Range, damage, GameSession.GetInstance().textures.GetTexture01(), this);
                        arc.A(PrimaryElement());
                        arc.A(enabled);
                        arc.Duration(duration);
                        arc.D(source.HitInterval);
                        arc.E(IsBlocking);
                        spawned = arc;
                    }
                    else
                    {
                        Projectile shot = new Projectile(origin, rotated, source.Speed, source.Range, damage, projectileTexture, this);
                        shot.A(enabled);
                        shot.Duration(duration);
                        shot.A(PrimaryElement());
                        shot.A(source.SeekRange);
                        shot.GrowthRate(source.RetargetOnLoss);
                        spawned = shot;
                    }
                    // Spawned projectiles join Projectiles directly, and ApplyProjectileBuffs is
                    // not called on them here.
                    Projectiles.Add(spawned);
                }
            }
        }

        /// <summary>
        /// Fires once until ResetSpiritUse clears SpiritUsed. MaxHealth must be at most a fifth of
        /// ComputeSurvivability, so at most 200 for 1000. The Spirit element and skill are also
        /// required. On success MaxHealth is restored to the full ComputeSurvivability.
        /// </summary>
        internal bool TryTriggerSpirit()
        {
            if (SpiritUsed)
            {
                return false;
            }
            if (MaxHealth() > ComputeSurvivability() / 5)
            {
                return false;
            }
            if (!HasElement(EvvaBex.ElementType.Spirit))
            {
                return false;
            }
            if (!SpellKeys.HasSkill(this, StringTable.aJn()))
            {
                return false;
            }
            SpiritUsed = true;
            MaxHealth(ComputeSurvivability());
            Vector2 center = GetCenter();
            FloatingTextManager.Show($"{CurrentIndex}{StringTable.aJO()}", StringTable.aJo(), center + new Vector2(0f, -70f), Color.AliceBlue, true, false, null, false, false, 1f, false, 0f);
            // The null-conditional skips the particles when there is no session. The floating text
            // above is shown regardless.
            GameSession.GetInstance()?.GetParticleSystem().SpawnExplosionParticles(center, 24, Color.AliceBlue, 1.5f);
            return true;
        }
        internal void ResetSpiritUse()
        {
            SpiritUsed = false;
        }
        internal bool CanUseSpirit() => !SpiritUsed;

        internal int GetNearbyAllyCount() => NearbyAllies;

        /// <summary>
        /// ShieldAmount only counts while ShieldDuration is positive. Otherwise incoming amounts
        /// pass unreduced.
        /// </summary>
        internal float ShieldRatio() => ShieldDuration <= 0f ? 0f : ShieldAmount;

        internal void AddShield(float amount)
        {
            if (amount <= 0f || !HasHealth())
            {
                return;
            }
            // Shields add up but are capped at 1, so 0.6 plus 0.6 gives 1. Each call restarts the
            // duration at 4 s.
            ShieldAmount = Math.Min(1f, ShieldAmount + amount);
            ShieldDuration = 4f;
        }

        /// <summary>
        /// The amount is first cut by ShieldRatio, and then MaxHealth is raised by at most the gap
        /// up to ComputeSurvivability. The return value is the increase applied. Example: 100 with
        /// ratio 0.25 becomes 75. With survivability 1000 and MaxHealth 950, healed is 50 and
        /// overflow is 25.
        /// </summary>
        internal long ApplyIncomingDamage(long amount)
        {
            if (amount <= 0 || !HasHealth())
            {
                return 0L;
            }
            if (ShieldRatio() > 0f)
            {
                // A ratio of 1 reduces every amount to 0, so the method returns before anything
                // else runs.
                amount = (long)((double)amount * (1.0 - ShieldRatio()));
                if (amount <= 0)
                {
                    return 0L;
                }
            }
            // If MaxHealth already exceeds ComputeSurvivability the gap is negative. Nothing is
            // added, that negative value is returned, and overflow becomes larger than amount.
            long healed = Math.Min(amount, ComputeSurvivability() - MaxHealth());
            if (healed > 0)
            {
                MaxHealth(MaxHealth() + healed);
            }
            if (HasElement(EvvaBex.ElementType.Nature))
            {
                // The accumulator takes the whole shielded amount, not just the part applied.
                // UpdateRegeneration folds it into NatureSmoothed and clears it every second.
                NatureAccumulator += (double)amount;
                if (healed > 0 && SpellKeys.HasSkill(this, StringTable.aJP()))
                {
                    // Every 50 healed grants one ArmorValue point, capped at Damage2, and the
                    // fraction carries over. Healing 120 adds 2.4, so +2 is applied and 0.4
                    // remains.
                    NatureHealRemainder += (double)healed / 50.0;
                    if (NatureHealRemainder >= 1.0)
                    {
                        int whole = (int)NatureHealRemainder;
                        NatureHealRemainder -= (double)whole;
                        ArmorValue(Math.Min(Damage2(), ArmorValue() + whole));
                    }
                }
            }
            long overflow = amount - healed;
            if (overflow > 0 && HasElement(EvvaBex.ElementType.Spirit) && SpellKeys.HasSkill(this, StringTable.aJp()))
            {
                // Overflow tops up NextActionTick but not beyond GetHalfSurvivability, and gained
                // is the actual rise. It is zero or less when the value is already at the cap.
                long newValue = Math.Min(NextActionTick() + overflow, GetHalfSurvivability());
                long gained = newValue - NextActionTick();
                if (gained > 0)
                {
                    NextActionTick(newValue);
                    Vector2 center = GetCenter();
                    FloatingTextManager.Show($"{CurrentIndex}{StringTable.aJQ()}", $"{StringTable.bm()}{gained}", center + new Vector2(0f, -30f), Color.DeepSkyBlue, false, true, GameSession.GetInstance().textures.GetTexture26(), false, false, 1f, false, 0f);
                }
            }
            // Requiring more than 1 keeps overflow / 2 above zero. The recipient is the living
            // building in the same Group and within AttackRange that has the largest positive
            // deficit.
            if (overflow > 1 && HasElement(EvvaBex.ElementType.Nature) && SpellKeys.HasSkill(this, StringTable.aJq()))
            {
                Building neediest = null;
                long largestDeficit = 0L;
                foreach (Building other in GameSession.GetInstance().BuildingsByCell.Values)
                {
                    if (other != null && other != this && other.HasHealth() && other.Group == Group && !(Vector2.Distance(other.Position, Position) > AttackRange()))
                    {
                        long deficit = other.ComputeSurvivability() - other.MaxHealth();
                        if (deficit > largestDeficit)
                        {
                            largestDeficit = deficit;
                            neediest = other;
                        }
                    }
                }
                if (neediest != null)
                {
                    // The recipient's own ApplyIncomingDamage can pass its overflow on again. Each
                    // hop halves the amount, and the test above ends the chain.
                    long shared = neediest.ApplyIncomingDamage(overflow / 2);
                    if (shared > 0)
                    {
                        FloatingTextManager.Show($"{CurrentIndex}{StringTable.aJR()}", $"{StringTable.bm()}{shared}", neediest.GetCenter() + new Vector2(0f, -26f), new Color(130, 230, 110), false, false, null, false, false, 1f, false, 0f);
                    }
                }
            }
            return healed;
        }
        /// <summary>
        /// Runs its work once per accumulated second. The timer is zeroed rather than reduced, so
        /// any time beyond one second is dropped.
        /// </summary>
        private void UpdateRegeneration(GameTime gameTime)
        {
            if (!HasHealth())
            {
                return;
            }
            bool isNature = HasElement(EvvaBex.ElementType.Nature);
            float regenRate = Stats().NatureLevel;
            if (isNature && SpellKeys.HasSkill(this, StringTable.aJr()))
            {
                regenRate += 0.005f;
            }
            // A non-Nature building with no regen rate keeps its timer at zero and does no further
            // work.
            if (regenRate <= 0f && !isNature)
            {
                RegenTimer = 0f;
                return;
            }
            RegenTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (RegenTimer < 1f)
            {
                return;
            }
            RegenTimer = 0f;
            if (regenRate > 0f)
            {
                // Applies the rate as a fraction of ComputeSurvivability, at least 1.
                // Survivability 2000 at rate 0.01 restores 20 through ApplyIncomingDamage, which
                // also feeds NatureAccumulator.
                long amount = Math.Max(1L, (long)((double)ComputeSurvivability() * (double)regenRate));
                if (ApplyIncomingDamage(amount) > 0)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(GetCenter(), 2, new Color(120, 220, 100), 1f, 1f);
                }
            }
            if (isNature)
            {
                // An exponential average: each second keeps 70% of the old value and takes 30% of
                // the amount accumulated since the last update.
                NatureSmoothed = NatureSmoothed * 0.7 + NatureAccumulator * 0.3;
                NatureAccumulator = 0.0;
                // 0.1% per Level2, doubled by the skill, then raised by NatureBonus for a sized
                // building whose primary element is Nature. Smoothed 1000 at Level2 20 gives 20,
                // or 40 with the skill.
                double factor = (double)Level2 * 0.001;
                if (SpellKeys.HasSkill(this, StringTable.aJS()))
                {
                    factor *= 2.0;
                }
                if (HasSize() && PrimaryElement() == EvvaBex.ElementType.Nature)
                {
                    factor *= 1.0 + (double)NatureBonus;
                }
                NatureRegen = (long)(NatureSmoothed * factor);
            }
            else if (NatureRegen != 0)
            {
                // Clears the Nature state once after the element is lost. Later calls see
                // NatureRegen at 0 and skip this.
                NatureRegen = 0L;
                NatureAccumulator = 0.0;
                NatureSmoothed = 0.0;
            }
        }

        /// <summary>
        /// When neither IsSeen nor IsLocked holds for Group, both results are cleared on every
        /// call. Otherwise they are re-evaluated once per second on a timer.
        /// </summary>
        private void UpdateIsolation(float deltaSeconds, GameSession session)
        {
            bool checkIsolation = session.IsSeen(Group);
            bool checkPlayer = session.IsLocked(Group);
            if (!checkIsolation && !checkPlayer)
            {
                IsIsolated = false;
                StructureBonus = 0.0;
                return;
            }
            IsolationTimer -= deltaSeconds;
            if (IsolationTimer > 0f)
            {
                return;
            }
            IsolationTimer = 1f;
            if (checkIsolation)
            {
                // Compares squared distances to avoid square roots. The building counts as
                // isolated only when no living allied building lies within AttackRange.
                float rangeSquared = AttackRange() * AttackRange();
                bool isolated = true;
                foreach (Building other in session.BuildingsByCell.Values)
                {
                    if (other != this && other.HasHealth() && AutoBuilder.AreAllies(other.Group, Group) && Vector2.DistanceSquared(other.Position, Position) <= rangeSquared)
                    {
                        isolated = false;
                        break;
                    }
                }
                IsIsolated = isolated;
            }
            else
            {
                IsIsolated = false;
            }
            if (checkPlayer)
            {
                Caster player = session.player;
                // 360000 is 600 squared, so the player must be alive, on this Group's level and
                // within 600 of the anchor point. The bonus is then a tenth of GetCriticalDamage,
                // which Damage adds after scaling.
                if (player != null && !player.IsDead2() && player.GetLevel() == Group && Vector2.DistanceSquared(player.Position, GetAnchorPoint()) <= 360000f)
                {
                    StructureBonus = (double)player.GetCriticalDamage() * 0.1;
                }
                else
                {
                    StructureBonus = 0.0;
                }
            }
            else
            {
                StructureBonus = 0.0;
            }
        }
        /// <summary>
        /// With the Energy skill, NextActionTick gains 1% of Damage(), at least 1, capped at
        /// GetHalfSurvivability. The Ethereal part runs only once Tick has run EtherealTimer down.
        /// </summary>
        internal void ApplyTickEffects()
        {
            if (HasElement(EvvaBex.ElementType.Energy) && SpellKeys.HasSkill(this, StringTable.aJs()))
            {
                long gain = Math.Max(1L, Damage() / 100);
                NextActionTick(Math.Min(NextActionTick() + gain, GetHalfSurvivability()));
            }
            if (!HasElement(EvvaBex.ElementType.Ethereal) || !(EtherealTimer <= 0f) || !SpellKeys.HasSkill(this, StringTable.aJT()))
            {
                return;
            }
            bool reduced = false;
            foreach (ItemDefinition item in Effects2)
            {
                if (item != null && item.CooldownTimer > 0f)
                {
                    item.CooldownTimer = Math.Max(0f, item.CooldownTimer - 1f);
                    reduced = true;
                }
            }
            // EtherealTimer restarts only when some cooldown was reduced. With nothing cooling,
            // the next call checks again at once.
            if (reduced)
            {
                EtherealTimer = 1f;
            }
        }

        #region Helpers

        /// <summary>
        /// Builds a key's two tag strings once and caches them in the static ChoicesByKey, shared
        /// by all buildings. SumBonusFor adds entries matching the first flat and multiplies
        /// entries matching the second by the item count.
        /// </summary>
        private static string[] BuildTagKeys(string key)
        {
            if (!ChoicesByKey.TryGetValue(key, out string[] keys))
            {
                keys = new string[2]
                {
                    $"{key}{StringTable.aJt()}",
                    $"{StringTable.aJU()}{key}{StringTable.aJu()}"
                };
                ChoicesByKey[key] = keys;
            }
            return keys;
        }

        internal static void ResetTagCache()
        {
            // The next ParseTags call rebuilds its list even if the tallies look unchanged.
            ParsedTagsValid = false;
        }

        private static List<TextEntry> ParseTags(Dictionary<string, int> tallies)
        {
            // The cached list is reused only for the same dictionary instance with the same count.
            // Every label must also be the identical string reference, with equal width, in
            // enumeration order.
            if (ParsedTagsValid && ElementCounts == tallies && ParsedTags.Count == tallies.Count)
            {
                bool unchanged = true;
                int index = 0;
                foreach (KeyValuePair<string, int> pair in tallies)
                {
                    TextEntry entry = ParsedTags[index];
                    if (!ReferenceEquals(entry.Label, pair.Key) || entry.Width != pair.Value)
                    {
                        unchanged = false;
                        break;
                    }
                    index++;
                }
                if (unchanged)
                {
                    return ParsedTags;
                }
            }
            // ParsedTags is a shared static list that is cleared and refilled in place, so callers
            // holding a returned list see it change.
            ParsedTags.Clear();
            foreach (KeyValuePair<string, int> pair in tallies)
            {
                TextEntry entry = new TextEntry
                {
                    Label = pair.Key,
                    Width = pair.Value,
                    Bold = false
                };
                // A key of three '|' parts with an integer middle, such as a|2|b, becomes a Bold
                // entry with Tooltip a and Order 2. Visible is set when the third part equals
                // StringTable.DK(). Other keys stay non-Bold and SumBonusFor ignores them.
                string[] parts = pair.Key.Split('|');
                if (parts.Length == 3 && int.TryParse(parts[1], out var order))
                {
                    entry.Bold = true;
                    entry.Tooltip = parts[0];
                    entry.Order = order;
                    entry.Visible = parts[2] == StringTable.DK();
                }
                ParsedTags.Add(entry);
            }
            ElementCounts = tallies;
            ParsedTagsValid = true;
            return ParsedTags;
        }
        /// <summary>
        /// Returns 0 unless the local hero exists, has tallies and has a Level equal to this Group.
        /// Example: a matching flat entry of width 10 plus a per-item entry of width 5 with 3 items
        /// gives 25.
        /// </summary>
        private int SumBonusFor(string key)
        {
            Effects2.Hero hero = GameSession.GetInstance()?.LocalPlayer;
            if (hero == null || hero.Tallies == null || hero.Tallies.Count == 0)
            {
                return 0;
            }
            if (hero.Level != Group)
            {
                return 0;
            }
            int total = 0;
            string[] keys = BuildTagKeys(key);
            string singleKey = keys[0];
            string perItemKey = keys[1];
            bool isSupportKind = Kind == StringTable.Ek() || Kind == StringTable.EL() || Kind == StringTable.El();
            int primary = (int)PrimaryElement();
            int secondary = (int)SecondaryElement();
            int itemCount = Effects2?.Count ?? 0;
            List<TextEntry> entries = ParseTags(hero.Tallies);
            for (int i = 0; i < entries.Count; i++)
            {
                TextEntry entry = entries[i];
                // Skips non-Bold entries and skips Visible entries unless Kind is one of the three
                // support kinds. An entry with Order 0 applies to every building, and any other
                // Order must equal the primary or secondary element.
                if (!entry.Bold || (entry.Visible && !isSupportKind) || (entry.Order != 0 && entry.Order != primary && entry.Order != secondary))
                {
                    continue;
                }
                if (string.Equals(entry.Tooltip, singleKey, StringComparison.Ordinal))
                {
                    total += entry.Width;
                    continue;
                }
                if (string.Equals(entry.Tooltip, perItemKey, StringComparison.Ordinal))
                {
                    total += entry.Width * itemCount;
                }
            }
            return total;
        }
        /// <summary>
        /// Converts the summed percentage into a factor, so 25 gives 1.25 and 0 gives 1.
        /// </summary>
        private float GetMultiplier(string key) => 1f + (float)SumBonusFor(key) / 100f;

        private Color GetRankColor()
        {
            // Moves one colour up per 5 Level2 and stays on the last colour beyond the list.
            // Level2 12 gives index 2.
            int index = Math.Min(Level2 / 5, RankColors.Count - 1);
            return RankColors[index];
        }
        #endregion
        public void GainGold(long amount)
        {
            // When no charge is running, this starts one lasting 10 + 0.1 × Level2 and restarts
            // the Bonus count from zero.
            if (ChargeBonus <= 0f)
            {
                ChargeBonus = 10f + (float)Level2 * 0.1f;
                Bonus = 0L;
            }
            // Each call adds at least 1. Amount 4000 at Level2 50 gives 10 × 1.5 = 15.
            long gain = Math.Max(1L, (long)((float)amount / 400f * (1f + 0.01f * (float)Level2)));
            Bonus += gain;
            Vector2 origin = new Vector2(Position.X + 150f, Position.Y + 20f);
            GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(origin, 10, Color.WhiteSmoke, 1.5f, 1f);
        }

        /// <summary>
        /// The network checks run payouts only offline or on the host, and only the host sends
        /// SendTimeSync. For the EL kind, Heal from the first payout zeroes NextActionTick, so the
        /// later cooldown payout then returns early.
        /// </summary>
        internal void ResolveRewards()
        {
            if (Kind == StringTable.jd())
            {
                Bonus = 0L;
                ChargeBonus = 0f;
            }
            if (Kind == StringTable.EL())
            {
                GameNetwork network = GameSession.GetInstance().ActiveDialog;
                if (network == null || network.IsHost)
                {
                    // Pays 5% of PendingBonus, truncated, and clears PendingBonus even when the
                    // payout rounds to zero.
                    long reward = (long)((float)PendingBonus * 0.05f);
                    PendingBonus = 0L;
                    if (reward > 0)
                    {
                        if (network != null && network.IsHost)
                        {
                            network.SendTimeSync(CurrentIndex, reward);
                        }
                        Heal(reward);
                    }
                }
            }
            if (Effects2 != null && Effects2.Any(br => br.CooldownTimer > 0f))
            {
                GameNetwork network = GameSession.GetInstance().ActiveDialog;
                if (network == null || network.IsHost)
                {
                    if (NextActionTick() <= 0)
                    {
                        return;
                    }
                    // Pays a tenth of NextActionTick while any item is cooling down. Values below
                    // 10 truncate to 0, and Heal(0) then only resets NextActionTick.
                    long reward = (long)((float)NextActionTick() * 0.1f);
                    if (network != null && network.IsHost)
                    {
                        network.SendTimeSync(CurrentIndex, reward);
                    }
                    Heal(reward);
                }
            }
        }

        /// <summary>
        /// Health always rises by a positive amount, and MaxHealth rises too except for the EL
        /// kind. NextActionTick is zeroed and RefreshAuraBonus runs on every call, including
        /// amounts of zero or less.
        /// </summary>
        internal void Heal(long amount)
        {
            if (amount > 0)
            {
                Health(Health() + amount);
                if (Kind != StringTable.EL())
                {
                    MaxHealth(MaxHealth() + amount);
                }
                Vector2 anchor = GetAnchorPoint();
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.aJV()}", $"{StringTable.bm()}{amount}{StringTable.aDS()}", anchor + new Vector2(0f, -40f), Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(anchor, 15, Color.LimeGreen, 1f);
            }
            NextActionTick(0L);
            RefreshAuraBonus();
        }
        internal void TryPurchaseBlessing()
        {
            // Needs 30000 gold on the local player. On success it marks a pending move targeting
            // this building and clears the pending entity selection.
            if (GameSession.GetInstance().LocalPlayer.Gold >= 30000)
            {
                GameSession.GetInstance().LocalPlayer.Gold -= 30000;
                GameSession.GetInstance().IsMovePending = true;
                GameSession.GetInstance().PendingTarget = this;
                GameSession.GetInstance().Messages.Add(StringTable.aJv());
                // Messages and MessageTimes are appended together in both branches so the two
                // lists stay index-aligned.
                GameSession.GetInstance().MessageTimes.Add(0f);
                GameSession.GetInstance().SetPendingEntity((Building)null);
                GameSession.GetInstance().Actions?.Dismiss();
                MouseState state = ScaledMouse.GetScaledState();
                Vector2 cursor = new Vector2(state.X, state.Y);
                FloatingTextManager.Show(StringTable.aJW(), StringTable.aJw(), cursor, Color.Gold, false, false, null, false, true, 1f, false, 0f);
            }
            else
            {
                GameSession.GetInstance().Messages.Add(StringTable.aJX());
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
        }
        /// <summary>
        /// Applies one upgrade to every other living building within AttackRange of this Position.
        /// A status matching neither key does nothing. The particle offset uses this building's
        /// Sprite width, not the other building's.
        /// </summary>
        private void SpreadStatus(string status)
        {
            foreach (Building other in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (other == this || !other.HasHealth() || Vector2.Distance(Position, other.Position) > (float)AttackRange())
                {
                    continue;
                }
                if (status == StringTable.Fh())
                {
                    other.UpgradeFirepower(true, false);
                    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(other.Position + new Vector2(Sprite.Width / 2, 0f), 20, Color.OrangeRed, 2f);
                }
                else if (status == StringTable.EM())
                {
                    other.Upgrade(true);
                    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(other.Position + new Vector2(Sprite.Width / 2, 0f), 20, Color.OrangeRed, 2f);
                }
            }
        }
    }
}
