/*
 * Models one upgrade: its base stats, its per-level growth rates and its cached display text. The
 * constructor derives growth rates from the Category through DeriveGrowth. WithLevel scales the
 * base stats by those rates and stores one copy per level. Summary, DetailLines and DisplayName
 * build text from StringTable on demand, and the first two cache it. Tier buckets the unlock
 * Level. Special upgrades keep zero growth and are never rescaled.
 */
using System;
using System.Collections.Generic;
using App.Strings;
using EvvaBex;

namespace Core {
    public class Upgrade {
        public string Name;
        public string Description;
        public string DetailsText;
        public HeroClass Hero;
        public int Level;
        public float Cooldown;
        public Category Profile;
        public float Damage;
        public float Range;
        public float Duration;
        public bool IsSpecial;
        public Direction Kind;
        public string AltName;
        public bool IsRare;

        public const int MaxLevel = 10;
        public const float LevelStep = 0.1f;

        public float DamageGrowth;
        public float RangeGrowth;
        public float DurationGrowth;
        public float CooldownReduction;
        public int Rank;

        /// <summary>
        /// Lazy caches: copies by level, the built Summary text, and the exact DetailsText string
        /// that detailLines was split from.
        /// </summary>
        private Upgrade[] levelCache;
        private string summaryCache;
        private string detailsSource;
        private string[] detailLines;

        /// <summary>
        /// Levels below 1 count as 1, and every two levels after that add a step: levels 1 and 2
        /// give 1, level 3 gives 2, and level 10 gives 1 + 9 / 2 = 5.
        /// </summary>
        public static int StepsForLevel(int level) { return 1 + (Math.Max(1, level) - 1) / 2; }

        /// <summary>
        /// Sums StepsForLevel over levels 1 to MaxLevel; with MaxLevel 10 that is
        /// 1+1+2+2+3+3+4+4+5+5 = 30.
        /// </summary>
        public static int TotalSteps() {
            int total = 0;
            for (int step = 1; step <= MaxLevel; step++) total += StepsForLevel(step);
            return total;
        }

        public Upgrade(string name, string description, string detailsText, HeroClass hero, int level, float cooldown, Category profile, float damage = 0f, float range = 0f, float duration = 0f, bool isSpecial = false, Direction kind = Direction.A) {
            Name = name;
            Description = description;
            DetailsText = detailsText;
            Hero = hero;
            Level = level;
            Cooldown = cooldown;
            Profile = profile;
            Damage = damage;
            Range = range;
            Duration = duration;
            IsSpecial = isSpecial;
            Kind = kind;
            // Special upgrades leave all four growth fields at zero. Catalog object initializers
            // run after this constructor, so they can override the derived rates.
            if (!isSpecial) {
                var (damageGrowth, rangeGrowth, durationGrowth, cooldownReduction) = DeriveGrowth(profile, damage, range, duration);
                DamageGrowth = damageGrowth;
                RangeGrowth = rangeGrowth;
                DurationGrowth = durationGrowth;
                CooldownReduction = cooldownReduction;
            }
        }

        static (float damage, float range, float duration, float cooldown) DeriveGrowth(Category profile, float damage, float range, float duration) {
            float damageGrowth, rangeGrowth, durationGrowth, cooldownReduction;
            switch (profile) {
                case Category.e:  damageGrowth = 0f;    rangeGrowth = 0f;    durationGrowth = 0f;    cooldownReduction = 0.04f; break;
                case Category.h:  damageGrowth = 0f;    rangeGrowth = 0f;    durationGrowth = 0.06f; cooldownReduction = 0.03f; break;
                case Category.f:  damageGrowth = 0f;    rangeGrowth = 0.04f; durationGrowth = 0.06f; cooldownReduction = 0.03f; break;
                case Category.I:  damageGrowth = 0.06f; rangeGrowth = 0.03f; durationGrowth = 0f;    cooldownReduction = 0.03f; break;
                case Category.D: case Category.d: case Category.E: case Category.L: case Category.o:
                case Category.Q: case Category.q: case Category.S: case Category.s: case Category.t:
                case Category.U: case Category.u: case Category.v:
                                  damageGrowth = 0.06f; rangeGrowth = 0.03f; durationGrowth = 0.05f; cooldownReduction = 0.02f; break;
                case Category.B: case Category.b: case Category.g: case Category.H: case Category.j:
                                  damageGrowth = 0.08f; rangeGrowth = 0.03f; durationGrowth = 0.05f; cooldownReduction = 0.02f; break;
                default:          damageGrowth = 0.08f; rangeGrowth = 0.03f; durationGrowth = 0.04f; cooldownReduction = 0.02f; break;
            }
            // A rate is dropped when its base stat is zero or negative, so that stat never grows
            // or shows in Summary. Cooldown reduction is kept regardless.
            if (damage <= 0f) damageGrowth = 0f;
            if (range <= 0f) rangeGrowth = 0f;
            if (duration <= 0f) durationGrowth = 0f;
            return (damageGrowth, rangeGrowth, durationGrowth, cooldownReduction);
        }

        public Upgrade WithLevel(int level) {
            // Level 0 or below, and any special upgrade, return this same instance and cache
            // nothing.
            if (level <= 0 || IsSpecial) return this;
            level = Math.Min(level, MaxLevel);
            if (levelCache == null) levelCache = new Upgrade[MaxLevel + 1];
            Upgrade upgraded = levelCache[level];
            if (upgraded != null) return upgraded;
            // Stats scale linearly from the base. For example, damage 4 with rate 0.08 at level 5
            // gives 4 × 1.4 = 5.6, and cooldown 6 with reduction 0.02 gives 6 × 0.9 = 5.4, never
            // below half. The constructor rederives growth from the scaled stats, so the
            // initializer copies the original rates back, which keeps catalog overrides such as
            // RangeGrowth = 0. Level keeps the base value, and Rank holds the chosen level.
            upgraded = new Upgrade(Name, Description, DetailsText, Hero, Level, Cooldown * Math.Max(0.5f, 1f - CooldownReduction * level), Profile, Damage * (1f + DamageGrowth * level), Range * (1f + RangeGrowth * level), Duration * (1f + DurationGrowth * level), IsSpecial, Kind) {
                AltName = AltName,
                DamageGrowth = DamageGrowth,
                RangeGrowth = RangeGrowth,
                DurationGrowth = DurationGrowth,
                CooldownReduction = CooldownReduction,
                Rank = level,
            };
            levelCache[level] = upgraded;
            return upgraded;
        }

        public string Summary {
            get {
                // Built once on first read and never reset, so growth fields changed afterwards
                // are not reflected. Special upgrades always get one fixed text.
                if (summaryCache != null) return summaryCache;
                if (IsSpecial) return summaryCache = $"{StringTable.bm()}{10f.ToString(StringTable.DS())}{StringTable.Qk()}";
                var parts = new List<string>(4);
                // Rates are shown as percentages, so DamageGrowth 0.08 becomes 8 before its
                // suffix. Only positive rates add a part.
                if (DamageGrowth > 0f) parts.Add($"{StringTable.bm()}{(DamageGrowth * 100f).ToString(StringTable.DS())}{StringTable.QL()}");
                if (RangeGrowth > 0f) parts.Add($"{StringTable.bm()}{(RangeGrowth * 100f).ToString(StringTable.DS())}{StringTable.Ql()}");
                if (DurationGrowth > 0f) parts.Add($"{StringTable.bm()}{(DurationGrowth * 100f).ToString(StringTable.DS())}{StringTable.QM()}");
                if (CooldownReduction > 0f) parts.Add($"{StringTable.bZ()}{(CooldownReduction * 100f).ToString(StringTable.DS())}{StringTable.Qm()}");
                // With no positive rate, the text from Qn is used on its own. Otherwise the parts
                // are joined by the r separator and closed with the QN suffix.
                summaryCache = parts.Count == 0 ? StringTable.Qn() : string.Join(StringTable.r(), parts) + StringTable.QN();
                return summaryCache;
            }
        }

        public string DisplayName => (IsSpecial ? StringTable.Qo() : StringTable.QO()) + (AltName ?? Name);

        public int Tier {
            get {
                if (IsSpecial) return 2;
                // Buckets the unlock level: 2 to 15 give 2, 16 to 45 give 3, 46 to 70 give 4 and
                // above 70 gives 5. Level 1 or below gives 1, so a level 35 entry is tier 3.
                if (Level > 1) return Level <= 15 ? 2 : (Level <= 45 ? 3 : (Level <= 70 ? 4 : 5));
                return 1;
            }
        }

        public string[] DetailLines {
            get {
                // Re-splits whenever DetailsText refers to a different string object, even one
                // with equal text. A null DetailsText yields a single empty line. Only '\n' is
                // split on, so any '\r' stays at the line ends.
                if (detailLines == null || !ReferenceEquals(detailsSource, DetailsText)) {
                    detailsSource = DetailsText;
                    detailLines = (DetailsText ?? string.Empty).Split('\n');
                }
                return detailLines;
            }
        }
    }
}
