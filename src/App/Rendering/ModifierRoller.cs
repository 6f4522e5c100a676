/*
 * Rolls a stack of modifiers for a level and exposes the stack's combined stats. RollForLevel
 * works out how many modifiers the level earns and draws distinct modes at random from a pool that
 * leaves out modes already handed out. It scales each drawn modifier by a level multiplier,
 * rewrites its description and stores the result as the current stack. The pool refills only when
 * a roll starts with nothing left in it. ApplyStats and the Current accessors read the stored
 * stack, so they reflect the latest RollForLevel or Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Effects2;

namespace App.Rendering
{
    /// <summary>
    /// Stateful per-level modifier roller.
    /// Remembers which modes were already handed out so each cycle offers every mode once.
    /// </summary>
    internal class ModifierRoller
    {
        private Random _random = new Random();
        /// <summary>
        /// Modes handed out since the last refill. The list persists across rolls, so a mode drawn
        /// at one level isn't offered again until the pool runs dry.
        /// </summary>
        private List<Mode> _usedTokens = new List<Mode>();
        private ModifierStack _stack;
        // Incremented each time all modes have been used and the pool resets.
        private int _cycle;

        /// <summary>
        /// With the defaults, levels 10, 15, 30 and 50 earn one, two, three and four modifiers.
        /// Below FirstTierLevel a roll returns an empty stack.
        /// </summary>
        public int FirstTierLevel { get; set; } = 10;
        public int SecondTierLevel { get; set; } = 15;
        public int ThirdTierLevel { get; set; } = 30;
        public int FourthTierLevel { get; set; } = 50;
        public int ScalingStartLevel { get; set; } = 35;
        /// <summary>
        /// Base chance of one extra modifier; RollForLevel raises it at levels 50, 75 and 100.
        /// </summary>
        public float BonusChance { get; set; } = 0.25f;

        public ModifierStack CurrentStack => _stack;

        public ModifierRoller()
        {
            // The catalog is populated before any roll, because RollForLevel fetches every
            // modifier from it.
            SpeciesCatalog.Populate();
            _stack = new ModifierStack();
        }

        /// <summary>Calculates a strength multiplier for the given level.</summary>
        private float CalculateMultiplierForLevel(int level)
        {
            if (level < this.ScalingStartLevel)
                return 1.0f;

            int levelsAboveStart = level - this.ScalingStartLevel;
            float multiplier = 1.0f;

            // With the default start of 35, each band continues where the previous one ends: level
            // 40 gives 1 + 5 × 0.03 = 1.15, level 60 gives 1.45 + 10 × 0.05 = 1.95, and level 100
            // gives 4.45. Only the first band is measured from ScalingStartLevel.
            if (level <= 50)
                multiplier = 1.0f + levelsAboveStart * 0.03f;
            else if (level <= 75)
                multiplier = 1.45f + (level - 50) * 0.05f;
            else if (level <= 100)
                multiplier = 2.7f + (level - 75) * 0.07f;
            else
                multiplier = 4.45f + (level - 100) * 0.1f;

            return multiplier;
        }

        /// <summary>Rolls a new modifier stack for the specified level. Increments the internal cycle when all modes have been used.</summary>
        public ModifierStack RollForLevel(int level)
        {
            ModifierRoller roller = this;
            // The new stack replaces the current one before the early return, so even a level with
            // no modifiers clears the previous stats and records its rank.
            ModifierStack stack = new ModifierStack();
            stack.Rank = level;
            roller._stack = stack;

            if (level < this.FirstTierLevel)
                return _stack;

            int numModifiers = 1;
            if (level >= this.FourthTierLevel)
                numModifiers = 4;
            else if (level >= this.ThirdTierLevel)
                numModifiers = 3;
            else if (level >= this.SecondTierLevel)
                numModifiers = 2;

            // At level 100 with the default base, the chance is 0.25 + 0.15 + 0.15 + 0.2 = 0.75.
            float bonusChance = this.BonusChance;
            if (level >= 50)
                bonusChance += 0.15f;
            if (level >= 75)
                bonusChance += 0.15f;
            if (level >= 100)
                bonusChance += 0.2f;
            if (_random.NextDouble() < bonusChance)
                numModifiers++;

            // The cap can cancel the bonus: at level 50 the count is already 4, so a fifth
            // modifier is dropped until level 75.
            int maxMods = level >= 75 ? 5 : 4;
            numModifiers = Math.Min(numModifiers, maxMods);

            // The pool is checked only here. If fewer modes remain than the level earns, this roll
            // gets fewer modifiers.
            List<Mode> availableTypes = this.GetAvailableTypes();
            if (availableTypes.Count == 0)
            {
                _usedTokens.Clear();
                ++this._cycle;
                availableTypes = this.GetAvailableTypes();
            }
            float multiplier = CalculateMultiplierForLevel(level);
            for (int i = 0; i < numModifiers && availableTypes.Count > 0; ++i)
            {
                int index = _random.Next(availableTypes.Count);
                Mode type = availableTypes[index];
                Modifier modifier = SpeciesCatalog.GetSpecies(type);
                // If the catalog has no entry for the mode, that iteration adds nothing and the
                // mode stays available.
                if (modifier != null)
                {
                    this.ScaleModifier(modifier, multiplier, level);
                    _stack.Add2(modifier);
                    _usedTokens.Add(type);
                    availableTypes.RemoveAt(index);
                }
            }
            return _stack;
        }

        /// <summary>
        /// Scales only the part of a stat beyond neutral, changing the modifier in place. For
        /// example, damage 1.2 at a multiplier of 1.5 becomes 1 + 0.2 × 1.5 = 1.3.
        /// </summary>
        private void ScaleModifier(Modifier modifier, float multiplier, int level)
        {
            if (modifier.DamageMultiplier > 1f)
            {
                float num = modifier.DamageMultiplier - 1f;
                modifier.DamageMultiplier = 1f + num * multiplier;
            }
            if (modifier.SpeedMultiplier > 1f)
            {
                float num = modifier.SpeedMultiplier - 1f;
                modifier.SpeedMultiplier = 1f + num * multiplier;
            }
            if (modifier.RangeMultiplier > 1f)
            {
                float num = modifier.RangeMultiplier - 1f;
                modifier.RangeMultiplier = 1f + num * multiplier;
            }
            if (modifier.ScaleMultiplier > 1f)
            {
                float num = modifier.ScaleMultiplier - 1f;
                modifier.ScaleMultiplier = 1f + num * multiplier;
            }
            // Counts are truncated: 1 extra pierce at 1.15 stays 1. Chains are capped at 200.
            if (modifier.ExtraPierce > 0)
                modifier.ExtraPierce = (int)(modifier.ExtraPierce * multiplier);
            if (modifier.ExtraChains > 0)
                modifier.ExtraChains = Math.Min(200, (int)(modifier.ExtraChains * multiplier));
            if (modifier.Cooldown > 0f)
            {
                modifier.Cooldown = modifier.Cooldown * multiplier;
                modifier.Cooldown = Math.Min(0.1f, modifier.Cooldown);
            }
            if (modifier.Lifetime > 0L)
            {
                modifier.Lifetime = (long)(modifier.Lifetime * multiplier);
                modifier.Lifetime = Math.Min(50L, modifier.Lifetime);
            }
            if (modifier.ExtraShots > 0)
                modifier.ExtraShots = (int)(modifier.ExtraShots * multiplier);
            // Runs after scaling so the numbers shown match the scaled stats.
            this.UpdateDescription(modifier, level);
        }

        private void UpdateDescription(Modifier modifier, int level)
        {
            // Below the scaling level the multiplier is 1, so the catalog description still fits.
            if (level < this.ScalingStartLevel)
                return;

            string description;
            switch (modifier.Kind)
            {
                // Percentages are measured from neutral, so a damage multiplier of 1.3 shows as
                // 30.
                case Mode.HeavyShot:
                    description = StringTable.bm()
                        + ((modifier.DamageMultiplier - 1f) * 100f).ToString(StringTable.DX())
                        + StringTable.aLd()
                        + ((1f - modifier.SpeedMultiplier) * 100f).ToString(StringTable.DX())
                        + StringTable.aLE();
                    break;
                case Mode.Rapid:
                    description = StringTable.bm()
                        + ((modifier.SpeedMultiplier - 1f) * 100f).ToString(StringTable.DX())
                        + StringTable.aLe()
                        + modifier.ScaleMultiplier.ToString(StringTable.Dz())
                        + StringTable.aLF();
                    break;
                case Mode.Chain:
                    description = modifier.ExtraChains + StringTable.aLf();
                    break;
                case Mode.Pierce:
                    description = StringTable.bm() + modifier.ExtraPierce + StringTable.aLG();
                    break;
                case Mode.Range:
                    description = StringTable.bm()
                        + ((modifier.RangeMultiplier - 1f) * 100f).ToString(StringTable.DX())
                        + StringTable.aLg();
                    break;
                case Mode.Haste:
                    description = StringTable.bm()
                        + ((modifier.SpeedMultiplier - 1f) * 100f).ToString(StringTable.DX())
                        + StringTable.aLE();
                    break;
                case Mode.Cooldown:
                    description = StringTable.bm()
                        + (modifier.Cooldown * 100f).ToString(StringTable.Dz())
                        + StringTable.aLH();
                    break;
                case Mode.Lifetime:
                    description = StringTable.aLh() + modifier.Lifetime + StringTable.aLI();
                    break;
                case Mode.PiercingShot:
                    description = StringTable.bm()
                        + ((modifier.DamageMultiplier - 1f) * 100f).ToString(StringTable.DX())
                        + StringTable.aLi()
                        + modifier.ExtraPierce
                        + StringTable.aLG();
                    break;
                default:
                    description = modifier.Description;
                    break;
            }
            modifier.Description = description;
        }

        public void ApplyStats(EnemySpawner spawner, int baseDamage, int baseSpeed, int baseRange, int basePierce)
        {
            if (_stack == null || spawner == null)
                return;

            // Values are truncated: a base damage of 10 with a total multiplier of 1.3 gives 13.
            int damage = (int)(baseDamage * _stack.TotalDamageMultiplier);
            int speed = (int)(baseSpeed * _stack.TotalSpeedMultiplier);
            long range = (long)(baseRange * _stack.TotalRangeMultiplier);
            int pierce = basePierce + _stack.TotalExtraPierce;
            spawner.SetStats((long)damage, speed, range, (long)pierce);
            // The interval shrinks as scale grows but never drops below 0.2: a scale of 2 gives
            // 0.4, and a scale of 5 gives 0.16, which is raised to 0.2.
            double interval = 0.8 / _stack.TotalScaleMultiplier;
            interval = Math.Max(0.2, interval);
            spawner.SetSpawnInterval(interval);
        }

        public int CurrentExtraChains()
        {
            // These accessors fall back to neutral values when no stack is set.
            return _stack?.TotalExtraChains ?? 0;
        }

        public float CurrentCooldown()
        {
            return _stack?.TotalCooldown ?? 0f;
        }

        public bool CurrentHasHoming()
        {
            return _stack?.HasHoming ?? false;
        }

        public long CurrentLifetime()
        {
            return _stack?.TotalLifetime ?? 0L;
        }

        public int CurrentExtraShots()
        {
            return _stack?.TotalExtraShots ?? 0;
        }

        /// <summary>
        /// Refills the pool and replaces the stack with an empty one whose rank is 0.
        /// </summary>
        public void Reset()
        {
            this._usedTokens.Clear();
            this._cycle = 0;
            this._stack = new ModifierStack();
        }

        private List<Mode> GetAvailableTypes()
        {
            // Builds a new list on each call, so callers can remove entries from it.
            return Enum.GetValues(typeof(Mode)).Cast<Mode>().Where(t => t != Mode.None).ToList().Where(t => !this._usedTokens.Contains(t)).ToList();
        }
    }
}
