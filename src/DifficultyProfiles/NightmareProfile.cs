/*
 * Supplies the nightmare-difficulty values to DifficultyProfileBase. Most hooks return constants,
 * while AllowRespawn, IsBossWave and PriorityNames switch on their argument. This is the only
 * profile shown where MinCount and MinPerWave differ. The list-returning hooks create a new list
 * on every call.
 */
using System.Collections.Generic;
using Abilities;
using App.Strings;
using EvvaBex.Interfaces;
using Menus;

namespace DifficultyProfiles
{
    /// <summary>
    /// Nightmare difficulty settings.
    /// </summary>
    internal sealed class NightmareProfile : DifficultyProfileBase
    {
        public override DifficultyLevel Difficulty
        {
            get { return DifficultyLevel.Nightmare; }
        }

        /// <summary>
        /// The speeds 5 and 3.4 and StartHealth 200 fall between the hard profile's 6.5, 4.5 and
        /// 300 and the impossible profile's 3.8, 2.4 and 100.
        /// </summary>
        protected override float ProjectileSpeed(int k) => 5f;

        protected override float EnemySpeed(int k) => 3.4f;

        protected override int PackSize(int k) => 2;

        protected override float SpawnChance(int k) => 0.78f;

        protected override int StartHealth(int k) => 200;

        /// <summary>
        /// MinCount is 3 while MinPerWave below is 2, so these two minimums are not interchangeable
        /// here.
        /// </summary>
        protected override int MinCount(int k) => 3;

        protected override int MinPerWave(int k) => 2;

        protected override float AggroRange(int k) => 0.5f;

        /// <summary>
        /// Respawn starts at k = 8, the same threshold as the hard profile.
        /// </summary>
        protected override bool AllowRespawn(int k) => k >= 8;

        /// <summary>
        /// Boss waves begin at level 6: level 5 gives false and level 6 gives true. By contrast,
        /// the impossible and legendary profiles return true for every level.
        /// </summary>
        protected override bool IsBossWave(int level) => level >= 6;

        protected override string DefaultName(int k) => StringTable.El();

        /// <summary>
        /// Defend leads with Weight 1 and Repair follows at 0.95. Repair and Merge use Count 8,
        /// with Merge at 0.8 and Reinforce at 0.6.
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
                    Weight = 0.95f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Reinforce,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.6f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Merge,
                    Count = 8,
                    Limit = int.MaxValue,
                    Weight = 0.8f
                }
            };
        }

        protected override List<string> EnemyNames(int k)
        {
            return new List<string>
            {
                StringTable.jE(),
                StringTable.jb(),
                StringTable.jk(),
                StringTable.jB(),
                StringTable.JZ(),
                StringTable.hP()
            };
        }

        /// <summary>
        /// The bands are k of 1 or less, 2 to 3, and 4 to 10, and the last band holds only two
        /// names. From k = 11 onward, the result is empty.
        /// </summary>
        protected override List<string> PriorityNames(int k)
        {
            if (k <= 1)
            {
                return new List<string> { StringTable.Ek(), StringTable.EL(), StringTable.ER(), StringTable.jj(), StringTable.fB() };
            }
            if (k <= 3)
            {
                return new List<string> { StringTable.eT(), StringTable.ER(), StringTable.El(), StringTable.jE(), StringTable.jb() };
            }
            if (k <= 10)
            {
                return new List<string> { StringTable.jk(), StringTable.jC() };
            }
            return new List<string>();
        }
    }
}
