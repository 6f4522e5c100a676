/*
 * Applies a struck enemy's on-hit results for the caster: each equipped item's element, the
 * current biome's effect, and the queued move target, plus the state of one blast wave.
 * ApplyElements advances ChainStepCount once per hit and then hands each untagged item that has an
 * element to ApplyElement. It stops as soon as the target dies, then runs ApplyItemEffects. Inside
 * ApplyElement, one ThresholdValue is passed by ref to ScaleByFill, and the Blood, Earth and
 * Radiation cases read its Threshold afterwards. ApplyStatusEffect returns the damage, changed
 * only by some biome behaviours, and every random roll draws from the session's shared Random.
 */
using System;
using App.Rendering;
using EvvaBex;
using Effects2;
using Microsoft.Xna.Framework;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Runs the element of every equipped item against the struck enemy, then the on-hit item
        /// effects. Does nothing for a null or dead target. ChainStepCount rises once per hit, not
        /// once per item, so Holy and Earth items both fire on every third hit.
        /// </summary>
        private void ApplyElements(Enemy target)
        {
            if (target == null || !target.IsAlive())
            {
                return;
            }
            // Without an active layout, no element runs and ChainStepCount stays put, but the item
            // effects below still apply.
            if (GameSession.GetInstance().HasActiveLayout())
            {
                // The count rises before any item runs, so the Holy and Earth modulo tests see
                // this hit's value: the third hit makes it 3, and 3 % 3 is 0.
                ChainStepCount++;
                foreach (Items.ItemDefinition item in Abilities)
                {
                    // Null slots in Abilities are allowed. Tagged items and items with no element
                    // are skipped and do not change the count.
                    if (item != null && !item.HasTags && item.Element != ElementType.None)
                    {
                        ApplyElement(item, target, 1f);
                        // Returning here also skips ApplyItemEffects, so nothing further lands on
                        // an enemy this loop has killed.
                        if (!target.IsAlive())
                        {
                            return;
                        }
                    }
                }
            }
            ApplyItemEffects(target);
        }

        /// <summary>
        /// One item's element on one enemy. A scale below 1 shortens every damage amount (never
        /// below 1); 1 or more leaves them as they are.
        /// </summary>
        private void ApplyElement(Items.ItemDefinition item, Enemy target, float scale = 1f)
        {
            // factor starts as the caller's scale and is passed by ref. ScaleByFill may change its
            // Threshold, and later steps in the same case read that value.
            ThresholdValue factor;
            factor.Threshold = scale;
            GameSession game = GameSession.GetInstance();
            ParticleSystem particles = game.GetParticleSystem();
            Random rng = game.random;
            Vector2 position = GetPosition(target);
            // Most particle calls use this element colour, but Ice uses LightCyan, Blood a fixed
            // red and Holy white beside it.
            Color element = ElementalEffects.GetElementColor(item.Element);
            switch (item.Element)
            {
                case ElementType.Fire:
                {
                    game.ApplyDamage(target, 3f, ScaleByFill(ElementalEffects.CalculateFireDamage(this, item), ref factor));
                    // Each 30% particle roll takes a number from the game's shared Random, so it
                    // moves on that sequence for every other user.
                    if (rng.NextDouble() < 0.3)
                    {
                        particles?.SpawnGlowingParticles(position, 3, element, 0.6f);
                    }
                    break;
                }
                case ElementType.Ice:
                {
                    // The first knockback value is 1 minus the item's capped scaling, floored at
                    // 0.35. A capped scaling of 0.8 gives 0.35, not 0.2.
                    game.ApplyKnockback(target, Math.Max(0.35f, 1f - ElementalEffects.GetCappedScaling(item)), 2.5f);
                    ApplyHitDamage(target, ScaleByFill(ElementalEffects.CalculateLightningDamage(this, item), ref factor));
                    if (rng.NextDouble() < 0.3)
                    {
                        particles?.SpawnFrostShards(position, 3, Color.LightCyan);
                    }
                    break;
                }
                case ElementType.Poison:
                {
                    game.ApplyStatus(target, 6f, ScaleByFill(ElementalEffects.CalculateIceDamage(this, item), ref factor));
                    if (rng.NextDouble() < 0.3)
                    {
                        particles?.SpawnUpwardParticles(position, 3, element, 0.6f, 1f);
                    }
                    break;
                }
                case ElementType.Lightning:
                {
                    // The shock goes on before the chain damage is worked out, and it uses the
                    // same capped bonus that the chain multiplies by.
                    target.ApplyShock(3f, ElementalEffects.GetCappedBonus(item));
                    // The chain uses the larger of the last hit and the current output, so it
                    // still deals damage while LastDamage is 0.
                    long chainDamage = ScaleByFill(Math.Max(1L, (long)((double)Math.Max(LastDamage, GetCriticalDamage()) * (double)ElementalEffects.GetCappedBonus(item) * ElementalEffects.GetElementalBonusMultiplier(this, item.Element))), ref factor);
                    // arcs counts every enemy that qualifies, not only the drawn ones, so it keeps
                    // growing past five.
                    int arcs = 0;
                    foreach (Enemy other in game.ActiveLevel.GetEnemies().Values)
                    {
                        // The test is "not farther than", so an enemy exactly 450 units away is
                        // still chained. The struck target itself is never included.
                        if (other != target && other.IsAlive() && IsTargetable(other) && !(Vector2.Distance(position, GetPosition(other)) > 450f))
                        {
                            // Only the first five arcs are drawn, but every valid enemy within
                            // 450 units takes chain damage.
                            if (arcs++ < 5)
                            {
                                particles?.SpawnLightningArc(position, GetPosition(other), element, 1.2f);
                            }
                            // chainDamage is computed once before the loop, so every chained enemy
                            // takes the same amount.
                            game.ApplyEntityEffect(other, chainDamage);
                        }
                    }
                    break;
                }
                case ElementType.Blood:
                {
                    // The slow's amount is scaled through the same factor, and its third argument
                    // is the tier of the item's rarity.
                    target.ApplySlow(4f, ScaleByFill(ElementalEffects.CalculatePoisonDamage(this, item), ref factor), ElementalEffects.RarityTier(item.Rarity));
                    // Life steal counts at least 1 damage and is scaled by the threshold as
                    // ScaleByFill leaves it.
                    long heal = (long)((double)Math.Max(LastDamage, 1L) * (double)ElementalEffects.GetMinorScaling(item) * factor.Threshold);
                    // The truncation can give 0, for example with a tiny minor scaling or a
                    // Threshold of 0, and then nothing is absorbed.
                    if (heal > 0)
                    {
                        AbsorbDamage(heal);
                    }
                    if (rng.NextDouble() < 0.3)
                    {
                        particles?.SpawnParticles(position, 3, new Color(200, 30, 50), 0.6f);
                    }
                    break;
                }
                case ElementType.Holy:
                {
                    // Without a third-step count this case does nothing at all, not even
                    // particles.
                    if (ChainStepCount % 3 == 0)
                    {
                        long holyDamage = ScaleByFill(ElementalEffects.CalculateBloodDamage(this, item), ref factor);
                        ApplyHitDamage(target, holyDamage);
                        // The hero absorbs 20% of the holy damage, at least 1. A hit of 50 gives
                        // 10, and a hit of 3 gives 0.6, truncated to 0 and raised to 1.
                        AbsorbDamage(Math.Max(1L, (long)(holyDamage * 0.20000000298023224)));
                        particles?.SpawnDivinePillar(position, 8, Color.White, element, 200f, 22f);
                    }
                    break;
                }
                case ElementType.Earth:
                {
                    if (ChainStepCount % 3 == 0)
                    {
                        // The quake reads the target's health before this hit lands. With Health
                        // 1000 and a capped minor of 0.05, the base is 50 plus the holy amount,
                        // and that sum is then scaled.
                        long quakeDamage = ScaleByFill(Math.Max(1L, (long)((double)target.Health * (double)ElementalEffects.GetCappedMinor(item))) + ElementalEffects.CalculateHolyDamage(this, item), ref factor);
                        // The knockback strength is 0.5 scaled by the Threshold, capped so it
                        // never goes above 0.5.
                        game.ApplyKnockback(target, 0f, 0.5f * Math.Min(1f, factor.Threshold));
                        ApplyHitDamage(target, quakeDamage);
                        particles?.SpawnExplosionParticles(position, 10, element, 1.2f);
                        particles?.SpawnShockwaveRing(position, 120f, element, 0.3f, 4f);
                    }
                    break;
                }
                case ElementType.Radiation:
                {
                    // The effect entry is an (amount, 4f) pair. The amount is the capped total
                    // scaled by the Threshold, which is capped at 1.
                    target.Effects.Add((ElementalEffects.GetCappedTotal(item) * Math.Min(1f, factor.Threshold), 4f));
                    if (rng.NextDouble() < 0.3)
                    {
                        particles?.SpawnUpwardParticles(position, 3, element, 0.6f, 1f);
                    }
                    break;
                }
            }
        }
    

        /// <summary>
        /// The current biome's on-hit effect, by its behaviour. Only Volcanic and Void change the
        /// returned damage; the others act through side effects. Without a current biome or a
        /// living target, damage passes through unchanged.
        /// </summary>
        private long ApplyStatusEffect(Enemy target, long damage)
        {
            Modifiers modifiers = BiomeData.CurrentBiome;
            // A missing biome or a dead target returns the input damage untouched, with no roll
            // taken.
            if (modifiers == null || target == null || !target.IsAlive())
            {
                return damage;
            }
            GameSession game = GameSession.GetInstance();
            ParticleSystem particles = game.GetParticleSystem();
            Random rng = game.random;
            Vector2 position = GetPosition(target);
            Color color = modifiers.PrimaryColor;
            // One 25% roll decides particles for whichever behaviour applies.
            bool showParticles = rng.NextDouble() < 0.25;
            switch (modifiers.Behavior)
            {
                case BiomeKind.Toxic:
                {
                    // Toxic heals 5% of the damage: 1000 gives 50. Anything under 20 truncates to
                    // 0, so no heal happens.
                    long heal = (long)((double)damage * 0.05000000074505806);
                    if (heal > 0)
                    {
                        AbsorbDamage(heal);
                    }
                    if (showParticles)
                    {
                        // Toxic and Radiant particles spawn at the caster's own Position. Every
                        // other case draws them at the target's position.
                        particles?.SpawnUpwardParticles(Position, 3, color, 0.7f, 1f);
                    }
                    break;
                }
                case BiomeKind.Inferno:
                {
                    // For example, 1000 damage burns 100 with 3f.
                    long burn = Math.Max(1L, (long)((double)damage * 0.30000001192092896 / 3d));
                    // The burn is at least 1, so even a 0-damage hit starts one.
                    game.ApplyDamage(target, 3f, burn);
                    if (showParticles)
                    {
                        particles?.SpawnGlowingParticles(position, 3, color, 0.6f);
                    }
                    break;
                }
                case BiomeKind.Bloom:
                {
                    // Bloom forwards 40% of the damage, at least 1, so 1000 sends 400. It goes to
                    // the nearest other targetable enemy closer than 320 units; on equal distances
                    // the first one found keeps the chain.
                    long chainDamage = Math.Max(1L, (long)((double)damage * 0.4000000059604645));
                    Enemy nearest = null;
                    float nearestDistance = 320f;
                    foreach (Enemy other in game.ActiveLevel.GetEnemies().Values)
                    {
                        if (other != target && other.IsAlive() && IsTargetable(other))
                        {
                            float distance = Vector2.Distance(position, GetPosition(other));
                            if (distance < nearestDistance)
                            {
                                nearestDistance = distance;
                                nearest = other;
                            }
                        }
                    }
                    if (nearest != null)
                    {
                        // This arc takes no particle roll; it is drawn whenever a nearest enemy is
                        // found.
                        particles?.SpawnLightningArc(position, GetPosition(nearest), color, 1f);
                        game.ApplyEntityEffect(nearest, chainDamage);
                    }
                    break;
                }
                case BiomeKind.Frost:
                {
                    game.ApplyKnockback(target, 0.65f, 2.5f);
                    if (showParticles)
                    {
                        particles?.SpawnFrostShards(position, 3, Color.LightCyan);
                    }
                    break;
                }
                case BiomeKind.Cursed:
                {
                    // Cursed adds a fixed (0.08, 4f) entry that does not depend on the damage.
                    target.Effects.Add((0.08f, 4f));
                    if (showParticles)
                    {
                        particles?.SpawnGlowingSpiralParticles(position, 4, color, 0.8f);
                    }
                    break;
                }
                case BiomeKind.Tidal:
                {
                    // The poison is 40% of the damage spread over 4f: 1000 damage gives 100 with
                    // 4f.
                    long poison = Math.Max(1L, (long)((double)damage * 0.4000000059604645 / 4d));
                    game.ApplyStatus(target, 4f, poison);
                    if (showParticles)
                    {
                        particles?.SpawnUpwardParticles(position, 3, color, 0.6f, 1f);
                    }
                    break;
                }
                case BiomeKind.Volcanic:
                {
                    // The MaxHealth check keeps enemies without a maximum out of this case. With
                    // MaxHealth 1000, health of 350 or less qualifies, and then 100 damage becomes
                    // 130.
                    if (target.MaxHealth > 0 && target.Health <= (long)(target.MaxHealth * 0.3499999940395355))
                    {
                        damage = Math.Max(1L, (long)((double)damage * 1.300000011920929));
                        if (showParticles)
                        {
                            particles?.SpawnExplosionParticles(position, 6, color, 1f);
                        }
                    }
                    break;
                }
                case BiomeKind.Radiant:
                {
                    // The cap is 20% of the spawn ticks and the step is 1%, at least 1. With 1000
                    // ticks, a bank of 195 rises to 200 and stops there. A bank already at or over
                    // the cap is left as it is, not lowered.
                    long cap = (long)((double)GetSpawnTicks() * 0.20000000298023224);
                    long step = Math.Max(1L, (long)((double)GetSpawnTicks() * 0.009999999776482582));
                    if (DivineBank < cap)
                    {
                        DivineBank = Math.Min(cap, DivineBank + step);
                    }
                    if (showParticles)
                    {
                        particles?.SpawnGlowingUpwardParticles(Position, 3, color, 0.8f);
                    }
                    break;
                }
                case BiomeKind.Dune:
                {
                    // Dune takes its own 20% roll, separate from showParticles, and it draws
                    // particles every time the knockback fires.
                    if (rng.NextDouble() < 0.20000000298023224)
                    {
                        game.ApplyKnockback(target, 0f, 0.6f);
                        particles?.SpawnExplosionParticles(position, 6, color, 0.9f);
                    }
                    break;
                }
                case BiomeKind.Void:
                {
                    // Void adds 2% of the target's current health, so 5000 adds 100. The sum stops
                    // at long.MaxValue instead of overflowing.
                    long bonus = (long)((double)target.Health * 0.019999999552965164);
                    if (bonus > 0)
                    {
                        damage = (damage > long.MaxValue - bonus) ? long.MaxValue : (damage + bonus);
                    }
                    if (showParticles)
                    {
                        particles?.SpawnImplosion(position, 90f, 4, color);
                    }
                    break;
                }
            }
            return damage;
        }

        /// <summary>
        /// True when no move target is queued: SetMoveTarget queues one and reaching it, or a stop,
        /// clears it.
        /// </summary>
        public bool HasArrived() => queuedTarget == null;

        /// <summary>
        /// The queued move target, or null when there is none.
        /// </summary>
        public Vector2? Destination => queuedTarget;

        /// <summary>
        /// Sets the home point (Anchor) that the hero walks back to when it has no target or has
        /// strayed too far. The map editor puts it on the path for a placed hero.
        /// </summary>
        public void SetSpawnPoint(Vector2 point) => Anchor = point;

        /// <summary>
        /// The state of one blast that SpawnBlastWave fires at once and then in four delayed parts.
        /// </summary>
        private sealed class BlastWave
        {
            public ParticleSystem emitter;

            public Vector2 center;

            public float radius;

            public Color outerColor;

            public Color innerColor;

            /// <summary>
            /// This method and FireNova use emitter, while FlashBurst uses only the static
            /// Caster.SpawnRingParticles.
            /// </summary>
            internal void FireRing()
            {
                emitter.SpawnShockwaveRing(center, radius, outerColor, 1f, 10f);
            }

            internal void FireSpiral()
            {
                // The inner ring sits at three quarters of the radius, and the spiral uses the
                // outer colour.
                Caster.SpawnRingParticles(center, radius * 0.75f, innerColor);
                emitter.SpawnGlowingSpiralParticles(center, 10, outerColor, 1.2f);
            }

            internal void FlashBurst()
            {
                // Two rings at full radius: first the inner colour blended 70% toward white, then
                // the plain inner colour over it.
                Caster.SpawnRingParticles(center, radius, Color.Lerp(innerColor, Color.White, 0.7f));
                Caster.SpawnRingParticles(center, radius, innerColor);
            }

            internal void FireNova()
            {
                emitter.SpawnNovaPulse(center, radius, innerColor, 50, 560f, 24, 0.9f);
            }
        }
    }
}
