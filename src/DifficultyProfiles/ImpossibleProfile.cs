/*
 * Supplies the impossible-difficulty values to DifficultyProfileBase. Besides the constant
 * per-level hooks, it overrides IsBossWave so that it returns true for every level. Among the
 * k-based hooks, only AllowRespawn and PriorityNames vary with k, and each list-returning hook
 * builds a fresh list on every call.
 */
using System.Collections.Generic;
using Abilities;
using App.Strings;
using EvvaBex.Interfaces;
using Menus;

namespace DifficultyProfiles
{
    /// <summary>
    /// Impossible difficulty settings.
    /// </summary>
    internal sealed class ImpossibleProfile : DifficultyProfileBase
    {
        public override DifficultyLevel Difficulty
        {
            get { return DifficultyLevel.Impossible; }
        }

        /// <summary>
        /// Projectile speed 3.8 and enemy speed 2.4 are below the hard profile's 6.5 and 4.5.
        /// StartHealth falls to 100, the lowest of the profiles shown.
        /// </summary>
        protected override float ProjectileSpeed(int k) => 3.8f;

        protected override float EnemySpeed(int k) => 2.4f;

        protected override int PackSize(int k) => 3;

        protected override float SpawnChance(int k) => 0.85f;

        protected override int StartHealth(int k) => 100;

        protected override int MinCount(int k) => 3;

        protected override int MinPerWave(int k) => 3;

        protected override float AggroRange(int k) => 0.5f;

        /// <summary>
        /// Respawn is allowed from k = 5 onward, so k = 4 is the last value that returns false.
        /// </summary>
        protected override bool AllowRespawn(int k) => k >= 5;

        /// <summary>
        /// The level argument is ignored, so every level is treated as a boss wave.
        /// </summary>
        protected override bool IsBossWave(int level) => true;

        protected override string DefaultName(int k) => StringTable.El();

        /// <summary>
        /// Repair comes first with Weight 1 and Defend follows at 0.95. Merge uses Count 5 with
        /// Weight 0.9, and Reinforce has the lowest weight at 0.7.
        /// </summary>
        protected override List<SpawnEntry> SpawnRules(int k)
        {
            return new List<SpawnEntry>
            {
                new SpawnEntry
                {
                    Kind = SpawnKind.Repair,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 1f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Defend,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.95f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Reinforce,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.7f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Merge,
                    Count = 5,
                    Limit = int.MaxValue,
                    Weight = 0.9f
                }
            };
        }

        /// <summary>
        /// StringTable.jj() comes last here, whereas it comes first in the hard profile's list.
        /// </summary>
        protected override List<string> EnemyNames(int k)
        {
            return new List<string>
            {
                StringTable.jE(),
                StringTable.jB(),
                StringTable.JZ(),
                StringTable.jI(),
                StringTable.jK(),
                StringTable.jj()
            };
        }

        /// <summary>
        /// The bands end early: k of 1 or less, k from 2 to 4, and k from 5 to 10 each get their
        /// own list. From k = 11 onward the result is an empty list.
        /// </summary>
        protected override List<string> PriorityNames(int k)
        {
            if (k <= 1)
            {
                return new List<string> { StringTable.ER(), StringTable.El(), StringTable.jE(), StringTable.fB() };
            }
            if (k <= 4)
            {
                return new List<string> { StringTable.eT(), StringTable.ER(), StringTable.jB(), StringTable.jC() };
            }
            if (k <= 10)
            {
                return new List<string> { StringTable.jI(), StringTable.JZ(), StringTable.jK() };
            }
            return new List<string>();
        }
    }
}
