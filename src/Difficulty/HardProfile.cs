/*
 * Supplies the hard-difficulty values to DifficultyProfileBase by overriding its per-level hooks,
 * each of which takes an integer k. Most hooks return a fixed value whatever k is, and only
 * AllowRespawn and PriorityNames change with k. SpawnRules, EnemyNames and PriorityNames build a
 * new list on every call, so a caller can change a returned list without affecting later calls.
 */
using System.Collections.Generic;
using Abilities;
using App.Strings;
using EvvaBex.Interfaces;
using Menus;

namespace Difficulty
{
    /// <summary>
    /// Hard difficulty settings.
    /// </summary>
    internal sealed class HardProfile : DifficultyProfileBase
    {
        public override DifficultyLevel Difficulty
        {
            get { return DifficultyLevel.Hard; }
        }

        /// <summary>
        /// The speeds 6.5 and 4.5 and StartHealth 300 sit between the normal profile's 8.5, 6 and
        /// 450 and the nightmare profile's 5, 3.4 and 200.
        /// </summary>
        protected override float ProjectileSpeed(int k) => 6.5f;

        protected override float EnemySpeed(int k) => 4.5f;

        protected override int PackSize(int k) => 2;

        protected override float SpawnChance(int k) => 0.72f;

        protected override int StartHealth(int k) => 300;

        protected override int MinCount(int k) => 2;

        protected override int MinPerWave(int k) => 2;

        protected override float AggroRange(int k) => 0.5f;

        /// <summary>
        /// Respawn starts at k = 8: k = 7 gives false, and k = 8 or more gives true.
        /// </summary>
        protected override bool AllowRespawn(int k) => k >= 8;

        protected override string DefaultName(int k) => StringTable.El();

        /// <summary>
        /// There are four entries, each with Limit int.MaxValue. Defend leads with Weight 1, then
        /// Repair at 0.8, Merge at 0.7 and Reinforce at 0.55, and Repair and Merge use Count 8.
        /// </summary>
        protected override List<SpawnEntry> SpawnRules(int k)
        {
            return new List<SpawnEntry>
            {
                new SpawnEntry
                {
                    Kind = SpawnKind.Defend,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 1f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Repair,
                    Count = 8,
                    Limit = int.MaxValue,
                    Weight = 0.8f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Reinforce,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.55f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Merge,
                    Count = 8,
                    Limit = int.MaxValue,
                    Weight = 0.7f
                }
            };
        }

        protected override List<string> EnemyNames(int k)
        {
            return new List<string>
            {
                StringTable.jj(),
                StringTable.jD(),
                StringTable.jJ(),
                StringTable.jb(),
                StringTable.jE()
            };
        }

        /// <summary>
        /// The bands are tested in rising order, so k = 4 takes the first list, k = 12 the second
        /// and k = 20 the third. Any k above 30 gets an empty list, not null.
        /// </summary>
        protected override List<string> PriorityNames(int k)
        {
            if (k <= 5)
            {
                return new List<string> { StringTable.Ek(), StringTable.ER(), StringTable.jj(), StringTable.fB() };
            }
            if (k <= 12)
            {
                return new List<string> { StringTable.eT(), StringTable.ER(), StringTable.El(), StringTable.jb() };
            }
            if (k <= 30)
            {
                return new List<string> { StringTable.EL(), StringTable.jE(), StringTable.jC() };
            }
            return new List<string>();
        }
    }
}
