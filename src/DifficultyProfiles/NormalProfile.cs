/*
 * Supplies the normal-difficulty values to DifficultyProfileBase. It overrides fewer hooks than
 * the other profiles: MinPerWave, IsBossWave, DefaultName and EnemyNames are not overridden, so
 * they keep the base class implementations. Only AllowRespawn and PriorityNames vary with k.
 */
using System.Collections.Generic;
using Abilities;
using App.Strings;
using EvvaBex.Interfaces;
using Menus;

namespace DifficultyProfiles
{
    /// <summary>
    /// Normal difficulty settings.
    /// </summary>
    internal sealed class NormalProfile : DifficultyProfileBase
    {
        public override DifficultyLevel Difficulty
        {
            get { return DifficultyLevel.Normal; }
        }

        /// <summary>
        /// The speeds 8.5 and 6 and StartHealth 450 are the highest values among the profiles
        /// shown.
        /// </summary>
        protected override float ProjectileSpeed(int k) => 8.5f;

        protected override float EnemySpeed(int k) => 6f;

        protected override int PackSize(int k) => 1;

        protected override float SpawnChance(int k) => 0.6f;

        protected override int StartHealth(int k) => 450;

        protected override int MinCount(int k) => 2;

        protected override float AggroRange(int k) => 0.5f;

        /// <summary>
        /// Respawn starts only at k = 16, the latest threshold of any profile.
        /// </summary>
        protected override bool AllowRespawn(int k) => k >= 16;

        /// <summary>
        /// This is the only profile whose spawn rules include SpawnKind.None2, which comes first
        /// with Weight 1. Merge uses Count 16 with the lowest weight, 0.45.
        /// </summary>
        protected override List<SpawnEntry> SpawnRules(int k)
        {
            return new List<SpawnEntry>
            {
                new SpawnEntry
                {
                    Kind = SpawnKind.None2,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 1f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Defend,
                    Count = 6,
                    Limit = int.MaxValue,
                    Weight = 0.7f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Reinforce,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.5f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Merge,
                    Count = 16,
                    Limit = int.MaxValue,
                    Weight = 0.45f
                }
            };
        }

        /// <summary>
        /// The bands are k of 3 or less, 4 to 8, and 9 to 18. Above 18, an empty list is returned.
        /// </summary>
        protected override List<string> PriorityNames(int k)
        {
            if (k <= 3)
            {
                return new List<string> { StringTable.Ek(), StringTable.jD(), StringTable.fB() };
            }
            if (k <= 8)
            {
                return new List<string> { StringTable.eT(), StringTable.ER(), StringTable.jj() };
            }
            if (k <= 18)
            {
                return new List<string> { StringTable.EL(), StringTable.El(), StringTable.jb() };
            }
            return new List<string>();
        }
    }
}
