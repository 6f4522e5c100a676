/*
 * Supplies the legendary-difficulty values to DifficultyProfileBase. Among the profiles shown, it
 * has the lowest speeds and the largest pack size. It also returns true from IsBossWave for every
 * level and overrides MaxPerWave as well as MinPerWave. Only AllowRespawn and PriorityNames depend
 * on k, and each list-returning hook builds a new list on every call.
 */
using System.Collections.Generic;
using Abilities;
using App.Strings;
using EvvaBex.Interfaces;
using Menus;

namespace DifficultyProfiles
{
    /// <summary>
    /// Legendary difficulty settings.
    /// </summary>
    internal sealed class LegendaryProfile : DifficultyProfileBase
    {
        public override DifficultyLevel Difficulty
        {
            get { return DifficultyLevel.Legendary; }
        }

        /// <summary>
        /// Speeds 2.4 and 1.5 are the lowest of the profiles shown, while StartHealth 150 is above
        /// the impossible profile's 100.
        /// </summary>
        protected override float ProjectileSpeed(int k) => 2.4f;

        protected override float EnemySpeed(int k) => 1.5f;

        protected override int PackSize(int k) => 4;

        protected override float SpawnChance(int k) => 0.92f;

        protected override int StartHealth(int k) => 150;

        protected override int MinCount(int k) => 4;

        protected override int MinPerWave(int k) => 4;

        /// <summary>
        /// MaxPerWave returns 4, the same value as MinPerWave, so the minimum and maximum per wave
        /// are equal here. This is the only profile shown that overrides MaxPerWave.
        /// </summary>
        protected override int MaxPerWave(int k) => 4;

        protected override float AggroRange(int k) => 0.5f;

        /// <summary>
        /// Respawn starts at k = 3: k = 2 gives false, and k = 3 or more gives true.
        /// </summary>
        protected override bool AllowRespawn(int k) => k >= 3;

        /// <summary>
        /// The level argument is ignored, so every level counts as a boss wave.
        /// </summary>
        protected override bool IsBossWave(int level) => true;

        protected override string DefaultName(int k) => StringTable.El();

        /// <summary>
        /// Repair and Defend both carry Weight 1. Merge uses Count 3 with Weight 0.95, and
        /// Reinforce has the lowest weight at 0.75.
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
                    Weight = 1f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Reinforce,
                    Count = 1,
                    Limit = int.MaxValue,
                    Weight = 0.75f
                },
                new SpawnEntry
                {
                    Kind = SpawnKind.Merge,
                    Count = 3,
                    Limit = int.MaxValue,
                    Weight = 0.95f
                }
            };
        }

        /// <summary>
        /// This list has eleven names, the longest enemy list among the profiles.
        /// </summary>
        protected override List<string> EnemyNames(int k)
        {
            return new List<string>
            {
                StringTable.jE(),
                StringTable.JZ(),
                StringTable.hP(),
                StringTable.jB(),
                StringTable.jb(),
                StringTable.ja(),
                StringTable.jk(),
                StringTable.jG(),
                StringTable.jd(),
                StringTable.jI(),
                StringTable.jK()
            };
        }

        /// <summary>
        /// The bands are k of 1 or less with five names, 2 to 4 with five, and 5 to 10 with four.
        /// Above 10, an empty list is returned.
        /// </summary>
        protected override List<string> PriorityNames(int k)
        {
            if (k <= 1)
            {
                return new List<string> { StringTable.ER(), StringTable.El(), StringTable.jE(), StringTable.jb(), StringTable.fB() };
            }
            if (k <= 4)
            {
                return new List<string> { StringTable.eT(), StringTable.ER(), StringTable.jB(), StringTable.jC(), StringTable.ja() };
            }
            if (k <= 10)
            {
                return new List<string> { StringTable.JZ(), StringTable.jk(), StringTable.jG(), StringTable.hP() };
            }
            return new List<string>();
        }
    }
}
