/*
 * Builds a fixed table of item entries when the class is first used, and derives each entry's
 * stats and value from its stat kind, tier and any component entries. During that build, composite
 * entries are linked to earlier entries that match their component traits, and a composite's stats
 * and value add up those of its children. The remaining methods all read the shared Catalog array.
 * They turn an entry into localized stat text and a cached description, name kinds, classes and a
 * few traits, and pick an icon texture from a hash of the trait. They also create a game item from
 * an entry and map such an item back to its entry by trait.
 */
using System;
using System.Collections.Generic;
using EvvaBex;
using EvvaBex.Interfaces;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    internal static class ItemCatalog
    {
        internal const float DefaultScale = 0.8f;

        /// <summary>
        /// Value of an entry with no components, indexed by Math.Clamp(Tier, 1, 2). Tier 1 gives
        /// 700, and tier 2 or higher gives 1400. Index 0 is never read by that clamp.
        /// </summary>
        internal static readonly int[] BaseValues = new int[] { 0, 700, 1400 };
        /// <summary>
        /// Extra value added only to entries that have components, indexed by Math.Clamp(Tier, 0,
        /// 4). Tier 3 adds 500, tier 4 adds 900, and lower tiers add nothing.
        /// </summary>
        internal static readonly int[] TierBonuses = new int[] { 0, 0, 0, 500, 900 };
        /// <summary>
        /// The stat tables below are indexed by the level computed in BuildCatalog, which is always
        /// clamped to 1 or 2. Their zero slots are therefore never used for a single entry.
        /// </summary>
        private static readonly float[] PowerValues = new float[] { 0f, 0.15f, 0.3f };
        private static readonly int[] HealthValues = new int[] { 0, 800, 2000 };
        private static readonly int[] HasteValues = new int[] { 0, 15, 35 };
        private static readonly float[] ResilienceValues = new float[] { 0f, 0.08f, 0.15f };
        private static readonly float[] PrecisionValues = new float[] { 0f, 0.06f, 0.12f };
        private static readonly float[] FortuneValues = new float[] { 0f, 0.1f, 0.2f };
        /// <summary>
        /// Static field initializers run in textual order, so this field must stay below every
        /// value table. BuildCatalog reads those tables, and they would still be null if Catalog
        /// were initialized first.
        /// </summary>
        internal static readonly ItemEntry[] Catalog = BuildCatalog();

        /// <summary>
        /// A null params array is replaced by an empty one, so ComponentTraits is never null and
        /// BuildCatalog can check its Length directly.
        /// </summary>
        private static ItemEntry Define(ItemTrait trait, string displayName, StatKind kind, int tier, params ItemTrait[] parts)
        {
            return new ItemEntry { Trait = trait, DisplayName = displayName, Kind = kind, Tier = tier, ComponentTraits = parts ?? Array.Empty<ItemTrait>() };
        }
        /// <summary>
        /// Same as the other overload, but also sets RequiredClass. Entries built through the other
        /// overload keep a null RequiredClass.
        /// </summary>
        private static ItemEntry Define(HeroClass requiredClass, ItemTrait trait, string displayName, StatKind kind, int tier, params ItemTrait[] parts)
        {
            ItemEntry entry = Define(trait, displayName, kind, tier, parts);
            entry.RequiredClass = requiredClass;
            return entry;
        }

        /// <summary>
        /// Classes without a localized name fall back to the enum member's name, upper-cased with
        /// invariant culture rules so the result does not depend on the current culture.
        /// </summary>
        internal static string ClassName(HeroClass heroClass) => heroClass switch
        {
            HeroClass.Tank => Localization.LocalizedText.afy(),
            HeroClass.Warrior => Localization.LocalizedText.afZ(),
            HeroClass.Assassin => Localization.LocalizedText.tV(),
            _ => heroClass.ToString().ToUpperInvariant(),
        };

        /// <summary>
        /// Totals of each stat for one entry. The float stats are fractions, for example 0.15,
        /// which the text methods show multiplied by 100. Health and Haste are whole numbers.
        /// </summary>
        internal struct ItemStats
        {
            public float Power;
            public float Resilience;
            public float Precision;
            public float Fortune;
            public int Health;
            public int Haste;

            /// <summary>
            /// Adds every field of other into this value field by field. BuildCatalog uses this to
            /// fold a child's stats into its parent. The in modifier passes the struct by read-only
            /// reference instead of copying it.
            /// </summary>
            public void Add(in ItemStats other)
            {
                Power += other.Power;
                this.Resilience += other.Resilience;
                this.Precision += other.Precision;
                Fortune += other.Fortune;
                Health += other.Health;
                Haste += other.Haste;
            }
        }

        /// <summary>
        /// One catalog row. BuildCatalog fills Index, Parent, Components, TierBonus, TotalValue and
        /// Stats after the entry is defined, so those fields are only meaningful once Catalog has
        /// been built.
        /// </summary>
        internal sealed class ItemEntry
        {
            /// <summary>
            /// Position of the entry in Catalog. BuildCatalog only lets an entry claim components
            /// with a smaller Index.
            /// </summary>
            public int Index;
            public ItemTrait Trait;
            public string DisplayName;
            public StatKind Kind;
            public int Tier;
            public HeroClass? RequiredClass;
            /// <summary>
            /// Set to the entry that claimed this one as a component. An entry can have at most one
            /// parent, because BuildCatalog skips candidates whose Parent is already set.
            /// </summary>
            public ItemEntry Parent;
            public int TierBonus;
            public int TotalValue;
            public ItemStats Stats;
            /// <summary>
            /// Filled lazily by GetDescription and returned unchanged on later calls.
            /// </summary>
            internal string CachedDescription;
            public ItemTrait[] ComponentTraits = Array.Empty<ItemTrait>();
            public ItemEntry[] Components = Array.Empty<ItemEntry>();

            public bool HasComponents() => Components.Length != 0;

            /// <summary>
            /// Tier 1 maps to RARE, 2 to MYTHIC and 3 to LEGENDARY. Every other tier, including 0
            /// and 4, maps to GODLY.
            /// </summary>
            public rarity GetRarity() => Tier switch
            {
                1 => rarity.RARE,
                2 => rarity.MYTHIC,
                3 => rarity.LEGENDARY,
                _ => rarity.GODLY,
            };
        }

        /// <summary>
        /// BuildCatalog's switch handles Fortune in its default branch, so any value outside the
        /// listed ones would also produce Fortune stats.
        /// </summary>
        internal enum StatKind
        {
            Power = 0,
            Health = 1,
            Haste = 2,
            Resilience = 3,
            Precision = 4,
            Fortune = 5,
        }

        /// <summary>
        /// Defines every entry in a fixed order, numbers them, links components, and then computes
        /// stats and value in a single forward pass. The pass works because components must come
        /// earlier in the list, so a child's Stats and TotalValue are already final when its parent
        /// adds them.
        /// </summary>
        private static ItemEntry[] BuildCatalog()
        {
            List<ItemEntry> entries = new List<ItemEntry>();
            entries.Add(Define(ItemTrait.ColorToken, Localization.LocalizedText.afz(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.BossKiller, Localization.LocalizedText.aGA(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.BossHunter, Localization.LocalizedText.aGa(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.ColorAffinity, Localization.LocalizedText.aGB(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.Tank, Localization.LocalizedText.aGb(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.AssassinPiercing, Localization.LocalizedText.aGC(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.BeastModegi, Localization.LocalizedText.aGc(), StatKind.Power, 1));
            entries.Add(Define(ItemTrait.BossRepulsion, Localization.LocalizedText.aGD(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.RoyalBarrier, Localization.LocalizedText.abK(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.DoomedVoid, Localization.LocalizedText.abJ(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.WarriorSlammer, Localization.LocalizedText.aGd(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.AssassinHunt, Localization.LocalizedText.aGE(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.ColorMajor, Localization.LocalizedText.aGe(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.MasterTrack, Localization.LocalizedText.aGF(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.WarriorClash, Localization.LocalizedText.aGf(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.Plait, Localization.LocalizedText.aGG(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.Expertokou, Localization.LocalizedText.aGg(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.Yukizura, Localization.LocalizedText.aGH(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.Montauk, Localization.LocalizedText.aGh(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.Boss, Localization.LocalizedText.aGI(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.BeastMoby, Localization.LocalizedText.aGi(), StatKind.Power, 2));
            entries.Add(Define(ItemTrait.BossStriker, Localization.LocalizedText.aGJ(), StatKind.Precision, 1));
            entries.Add(Define(ItemTrait.RapidFire, Localization.LocalizedText.aGj(), StatKind.Precision, 1));
            entries.Add(Define(ItemTrait.SpeedPredator, Localization.LocalizedText.aGK(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.WarriorHunter, Localization.LocalizedText.wa(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.TowerRanger, Localization.LocalizedText.aGk(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.Thornback, Localization.LocalizedText.abm(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.TankPursuer, Localization.LocalizedText.aGL(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.Blitz, Localization.LocalizedText.aGl(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.SpeedStacker, Localization.LocalizedText.aGM(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.Exodus, Localization.LocalizedText.aGm(), StatKind.Precision, 2));
            entries.Add(Define(ItemTrait.Proliferation, Localization.LocalizedText.aGN(), StatKind.Resilience, 1));
            entries.Add(Define(ItemTrait.HardFist, Localization.LocalizedText.aGn(), StatKind.Resilience, 2));
            entries.Add(Define(ItemTrait.WarriorMajor, Localization.LocalizedText.abi(), StatKind.Resilience, 2));
            entries.Add(Define(ItemTrait.EliteHunter, Localization.LocalizedText.aGO(), StatKind.Resilience, 2));
            entries.Add(Define(ItemTrait.ShieldMight, Localization.LocalizedText.aGo(), StatKind.Health, 1));
            entries.Add(Define(ItemTrait.DualPrecision, Localization.LocalizedText.VJ(), StatKind.Health, 1));
            entries.Add(Define(ItemTrait.HourGlass, Localization.LocalizedText.aGP(), StatKind.Health, 1));
            entries.Add(Define(ItemTrait.TankMight, Localization.LocalizedText.aGp(), StatKind.Health, 1));
            entries.Add(Define(ItemTrait.AssassinPursuer, Localization.LocalizedText.aGQ(), StatKind.Health, 2));
            entries.Add(Define(ItemTrait.FundamentalMight, Localization.LocalizedText.aGq(), StatKind.Health, 2));
            entries.Add(Define(ItemTrait.BeastMost, Localization.LocalizedText.aGR(), StatKind.Health, 2));
            entries.Add(Define(ItemTrait.ShieldStrike, Localization.LocalizedText.aGr(), StatKind.Health, 2));
            entries.Add(Define(ItemTrait.CastleMaster, Localization.LocalizedText.aGS(), StatKind.Health, 2));
            entries.Add(Define(ItemTrait.ArenaVeteran, Localization.LocalizedText.aGs(), StatKind.Haste, 2));
            entries.Add(Define(ItemTrait.Infiltrator, Localization.LocalizedText.Uq(), StatKind.Haste, 2));
            entries.Add(Define(ItemTrait.Diligence, Localization.LocalizedText.aGT(), StatKind.Haste, 2));
            entries.Add(Define(ItemTrait.AssassinMight, Localization.LocalizedText.aGt(), StatKind.Haste, 2));
            entries.Add(Define(ItemTrait.TankPursuit, Localization.LocalizedText.aCa(), StatKind.Haste, 2));
            entries.Add(Define(ItemTrait.Boulder, Localization.LocalizedText.aGU(), StatKind.Fortune, 1));
            entries.Add(Define(ItemTrait.Ignition, Localization.LocalizedText.aGu(), StatKind.Fortune, 2));
            entries.Add(Define(ItemTrait.SteelWall, Localization.LocalizedText.aGV(), StatKind.Fortune, 2));
            entries.Add(Define(ItemTrait.Castle, Localization.LocalizedText.aGv(), StatKind.Fortune, 2));
            entries.Add(Define(ItemTrait.BeastKiller, Localization.LocalizedText.aGW(), StatKind.Fortune, 2));
            entries.Add(Define(ItemTrait.Examination, Localization.LocalizedText.aGw(), StatKind.Power, 3, ItemTrait.Execute, ItemTrait.CullTheWeak));
            entries.Add(Define(ItemTrait.MirrorDash, Localization.LocalizedText.aGX(), StatKind.Power, 3, ItemTrait.DoubleDash, ItemTrait.Afterimage));
            entries.Add(Define(ItemTrait.VampireHowl, Localization.LocalizedText.aGx(), StatKind.Power, 3, ItemTrait.VampiricEdge, ItemTrait.OverkillSplash));
            entries.Add(Define(ItemTrait.Superiority, Localization.LocalizedText.aGY(), StatKind.Precision, 3, ItemTrait.StormCaller, ItemTrait.Ricochet));
            entries.Add(Define(ItemTrait.KenwaIai, Localization.LocalizedText.aGy(), StatKind.Precision, 3, ItemTrait.TwinStrike, ItemTrait.WarmUp));
            entries.Add(Define(ItemTrait.Acceleration, Localization.LocalizedText.aGZ(), StatKind.Precision, 3, ItemTrait.Quickening, ItemTrait.AdrenalSurge));
            entries.Add(Define(ItemTrait.BeastHunter, Localization.LocalizedText.aGz(), StatKind.Resilience, 3, ItemTrait.RhythmCrit, ItemTrait.HeavyBlow));
            entries.Add(Define(ItemTrait.Mortality, Localization.LocalizedText.agA(), StatKind.Resilience, 3, ItemTrait.BloodFrenzy, ItemTrait.Bloodpact));
            entries.Add(Define(ItemTrait.Courage, Localization.LocalizedText.aga(), StatKind.Health, 3, ItemTrait.TimeDilation, ItemTrait.Bully));
            entries.Add(Define(ItemTrait.Blaze, Localization.LocalizedText.agB(), StatKind.Health, 3, ItemTrait.Combustion, ItemTrait.PyromancersBand));
            entries.Add(Define(ItemTrait.Endurance, Localization.LocalizedText.agb(), StatKind.Health, 3, ItemTrait.LastStand, ItemTrait.SecondSkin));
            entries.Add(Define(ItemTrait.Discipline, Localization.LocalizedText.agC(), StatKind.Haste, 3, ItemTrait.TitansResolve, ItemTrait.Thornmail));
            entries.Add(Define(ItemTrait.WarriorTechnique, Localization.LocalizedText.agc(), StatKind.Fortune, 3, ItemTrait.Overflow, ItemTrait.WideCast));
            entries.Add(Define(ItemTrait.Exemplar, Localization.LocalizedText.aCi(), StatKind.Power, 4, ItemTrait.ExecutionersMark, ItemTrait.Cleave));
            entries.Add(Define(ItemTrait.Bladestorm, Localization.LocalizedText.aCH(), StatKind.Precision, 4, ItemTrait.StaticField, ItemTrait.FrostbiteEdge));
            entries.Add(Define(ItemTrait.Zeitgeist, Localization.LocalizedText.agD(), StatKind.Precision, 4, ItemTrait.DoubleTime, ItemTrait.ArmorShred));
            entries.Add(Define(ItemTrait.Gust, Localization.LocalizedText.agd(), StatKind.Precision, 4, ItemTrait.Windborne, ItemTrait.Momentum));
            entries.Add(Define(ItemTrait.Surgeon, Localization.LocalizedText.aCo(), StatKind.Resilience, 4, ItemTrait.Shatterpoint, ItemTrait.GlassCannon));
            entries.Add(Define(ItemTrait.Sacrifice, Localization.LocalizedText.aCP(), StatKind.Resilience, 4, ItemTrait.RedHarvest, ItemTrait.MarkOfTheHunt));
            entries.Add(Define(ItemTrait.Courage2, Localization.LocalizedText.agE(), StatKind.Health, 4, ItemTrait.SecondWind, ItemTrait.SoulSiphon));
            entries.Add(Define(ItemTrait.Finesse, Localization.LocalizedText.age(), StatKind.Health, 4, ItemTrait.NovaDash, ItemTrait.PhaseCloak));
            entries.Add(Define(ItemTrait.WarriorWill, Localization.LocalizedText.agF(), StatKind.Fortune, 4, ItemTrait.Aftershock, ItemTrait.CooldownCascade));
            entries.Add(Define(ItemTrait.Warface, Localization.LocalizedText.aCg(), StatKind.Fortune, 4, ItemTrait.SeismicSteps, ItemTrait.EmpoweredCasting));
            entries.Add(Define(ItemTrait.Renewal, Localization.LocalizedText.aCJ(), StatKind.Fortune, 4, ItemTrait.Lavawalker, ItemTrait.LastRites));
            entries.Add(Define(HeroClass.Tank, ItemTrait.Steelwarth, Localization.LocalizedText.agf(), StatKind.Health, 1));
            entries.Add(Define(HeroClass.Tank, ItemTrait.Waterstrider, Localization.LocalizedText.aCw(), StatKind.Haste, 2));
            entries.Add(Define(HeroClass.Tank, ItemTrait.Fumefront, Localization.LocalizedText.aCx(), StatKind.Health, 2));
            entries.Add(
                Define(
                    HeroClass.Tank,
                    ItemTrait.IronWill,
                    Localization.LocalizedText.agG(),
                    StatKind.Power,
                    3,
                    ItemTrait.Heavyweight,
                    ItemTrait.SpikedAegis
                )
            );
            entries.Add(Define(HeroClass.Tank, ItemTrait.Quakebringer, Localization.LocalizedText.aCY(), StatKind.Health, 4, ItemTrait.Earthshaker, ItemTrait.CinderMantle));
            entries.Add(Define(HeroClass.Warrior, ItemTrait.DragoonsLance, Localization.LocalizedText.agg(), StatKind.Precision, 1));
            entries.Add(Define(HeroClass.Warrior, ItemTrait.Drive, Localization.LocalizedText.agH(), StatKind.Health, 2));
            entries.Add(Define(HeroClass.Warrior, ItemTrait.BattlesInterlude, Localization.LocalizedText.agh(), StatKind.Haste, 2));
            entries.Add(
                Define(
                    HeroClass.Warrior,
                    ItemTrait.PitChampion,
                    Localization.LocalizedText.agI(),
                    StatKind.Power,
                    3,
                    ItemTrait.PitFighter,
                    ItemTrait.Gladiator
                )
            );
            entries.Add(
                Define(
                    HeroClass.Warrior,
                    ItemTrait.RampageCrown,
                    Localization.LocalizedText.agi(),
                    StatKind.Power,
                    4,
                    ItemTrait.Rampager,
                    ItemTrait.Duelist
                )
            );
            entries.Add(Define(HeroClass.Assassin, ItemTrait.Nimbleness, Localization.LocalizedText.agJ(), StatKind.Power, 1));
            entries.Add(Define(HeroClass.Assassin, ItemTrait.Tranquility, Localization.LocalizedText.acb(), StatKind.Resilience, 2));
            entries.Add(Define(HeroClass.Assassin, ItemTrait.Resolution, Localization.LocalizedText.agj(), StatKind.Haste, 2));
            entries.Add(
                Define(
                    HeroClass.Assassin,
                    ItemTrait.BladePair,
                    Localization.LocalizedText.agK(),
                    StatKind.Power,
                    3,
                    ItemTrait.Barbed,
                    ItemTrait.PhantomEdge
                )
            );
            entries.Add(
                Define(
                    HeroClass.Assassin,
                    ItemTrait.ReapersShroud,
                    Localization.LocalizedText.acD(),
                    StatKind.Resilience,
                    4,
                    ItemTrait.Reaper,
                    ItemTrait.Veilwalker
                )
            );

            // Index must be set for every entry before linking, because the component check below
            // compares indexes.
            for (int index = 0; index < entries.Count; index++)
                entries[index].Index = index;

            // If two entries shared a trait, the later one would overwrite the earlier one here,
            // and only that later entry could be found as a component.
            Dictionary<ItemTrait, ItemEntry> byTrait = new Dictionary<ItemTrait, ItemEntry>();
            foreach (ItemEntry entry in entries)
                byTrait[entry.Trait] = entry;

            foreach (ItemEntry entry in entries)
            {
                if (entry.ComponentTraits.Length != 0)
                {
                    List<ItemEntry> components = new List<ItemEntry>();
                    // A component trait is skipped if it has no entry, if it resolves to the entry
                    // itself, if it comes later in the list, or if another entry has already
                    // claimed it. This keeps each child under one parent and keeps the children's
                    // values computed before the parent's.
                    foreach (ItemTrait part in entry.ComponentTraits)
                        if (
                            byTrait.TryGetValue(part, out ItemEntry match)
                            && !ReferenceEquals(match, entry)
                            && match.Index < entry.Index
                            && match.Parent == null
                        )
                        {
                            components.Add(match);
                            match.Parent = entry;
                        }
                    entry.Components = components.ToArray();
                }

                // Composites are two tiers above their level: tier 3 gives level 1 and tier 4
                // gives level 2. Plain entries use their tier clamped to 1..2, so tier 1 gives 1
                // and tier 2 or 3 gives 2. For example, a plain tier-2 Power entry gets
                // PowerValues[2] = 0.3.
                int level = entry.HasComponents() ? Math.Clamp(entry.Tier - 2, 1, 2) : Math.Clamp(entry.Tier, 1, 2);
                ItemStats stats = default(ItemStats);
                switch (entry.Kind)
                {
                    case StatKind.Power:
                        stats.Power = PowerValues[level];
                        break;
                    case StatKind.Health:
                        stats.Health = HealthValues[level];
                        break;
                    case StatKind.Haste:
                        stats.Haste = HasteValues[level];
                        break;
                    case StatKind.Resilience:
                        stats.Resilience = ResilienceValues[level];
                        break;
                    case StatKind.Precision:
                        stats.Precision = PrecisionValues[level];
                        break;
                    default:
                        stats.Fortune = FortuneValues[level];
                        break;
                }

                // A composite starts at zero and takes its value only from its children plus the
                // tier bonus. A plain entry takes its base value directly.
                int value = entry.HasComponents() ? 0 : BaseValues[Math.Clamp(entry.Tier, 1, 2)];

                // For a plain entry Components is empty, so this loop does nothing.
                foreach (ItemEntry child in entry.Components)
                {
                    stats.Add(in child.Stats);
                    value += child.TotalValue;
                }

                // Worked example: a tier-3 composite with two plain tier-2 children gets 1400 +
                // 1400 from the children plus a bonus of 500, giving a TotalValue of 3300. Its
                // stats are its own level-1 stat plus both children's stats.
                entry.TierBonus = entry.HasComponents() ? TierBonuses[Math.Clamp(entry.Tier, 0, 4)] : 0;
                entry.TotalValue = value + entry.TierBonus;
                entry.Stats = stats;
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Produces one localized line per positive stat, in a fixed order: Power, Precision,
        /// Resilience, Fortune, Health, Haste. Zero stats are left out, so the list can be empty.
        /// </summary>
        internal static List<string> DescribeStats(ItemEntry entry)
        {
            List<string> lines = new List<string>(4);
            ItemStats stats = entry.Stats;
            // Fractional stats are shown as rounded whole percentages. For example, a Power of
            // 0.15 becomes 15 between the localized prefix and suffix.
            if (stats.Power > 0f)
                lines.Add(
                    $"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Power * 100f))}{Localization.LocalizedText.agk()}"
                );
            // Unlike the other fractional stats, Precision is not scaled by 100. It is formatted
            // with a localized format string.
            if (stats.Precision > 0f)
                lines.Add(Localization.LocalizedText.bZ() + stats.Precision.ToString(Localization.LocalizedText.agL()) + Localization.LocalizedText.agl());
            if (stats.Resilience > 0f)
                lines.Add($"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Resilience * 100f))}{Localization.LocalizedText.agM()}");
            if (stats.Fortune > 0f)
                lines.Add($"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Fortune * 100f))}{Localization.LocalizedText.agm()}");
            if (stats.Health > 0)
                lines.Add($"{Localization.LocalizedText.bm()}{stats.Health}{Localization.LocalizedText.agN()}");
            if (stats.Haste > 0)
                lines.Add($"{Localization.LocalizedText.bm()}{stats.Haste}{Localization.LocalizedText.agn()}");
            return lines;
        }

        /// <summary>
        /// Builds a description from the same stats, in the same order and with the same positivity
        /// checks as DescribeStats, but with its own suffix strings. The result is stored on the
        /// entry, so later calls return the first string even if Stats is changed afterwards.
        /// </summary>
        internal static string GetDescription(ItemEntry entry)
        {
            // A null cache means the description has not been built yet.
            if (entry.CachedDescription != null)
                return entry.CachedDescription;

            ItemStats stats = entry.Stats;
            List<string> parts = new List<string>(4);
            if (stats.Power > 0f)
                parts.Add($"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Power * 100f))}{Localization.LocalizedText.agO()}");
            if (stats.Precision > 0f)
                parts.Add(Localization.LocalizedText.bZ() + stats.Precision.ToString(Localization.LocalizedText.agL()) + Localization.LocalizedText.ago());
            if (stats.Resilience > 0f)
                parts.Add($"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Resilience * 100f))}{Localization.LocalizedText.agP()}");
            if (stats.Fortune > 0f)
                parts.Add(
                    $"{Localization.LocalizedText.bm()}{(int)Math.Round((double)(stats.Fortune * 100f))}{Localization.LocalizedText.agp()}"
                );
            if (stats.Health > 0)
                parts.Add($"{Localization.LocalizedText.bm()}{stats.Health}{Localization.LocalizedText.agQ()}");
            if (stats.Haste > 0)
                parts.Add($"{Localization.LocalizedText.bm()}{stats.Haste}{Localization.LocalizedText.agn()}");

            // When exactly one stat is present, DescribeStats also yields exactly one line for
            // that same stat, so its first line is used instead of the short form. Otherwise the
            // parts are joined with a localized separator. With no positive stats, the join gives
            // an empty string, which is then cached.
            return entry.CachedDescription =
                parts.Count == 1 ? DescribeStats(entry)[0] : string.Join(Localization.LocalizedText.kT(), parts);
        }

        /// <summary>
        /// Fortune and any value outside the listed kinds share the last name.
        /// </summary>
        internal static string KindName(StatKind kind) => kind switch
        {
            StatKind.Power => Localization.LocalizedText.agq(),
            StatKind.Health => Localization.LocalizedText.agR(),
            StatKind.Haste => Localization.LocalizedText.agr(),
            StatKind.Resilience => Localization.LocalizedText.DP(),
            StatKind.Precision => Localization.LocalizedText.agS(),
            _ => Localization.LocalizedText.ags(),
        };

        /// <summary>
        /// Spreads traits across icon slots 0 to 99. For example, a trait with value 2 gives (2 *
        /// 37 + 11) % 100 = 85. Callers reduce this again by the number of textures.
        /// </summary>
        private static int IconIndex(ItemEntry entry)
        {
            return ((int)entry.Trait * 37 + 11) % 100;
        }

        /// <summary>
        /// Returns null when the game instance, its texture source or the list is missing, or when
        /// the list is empty. Otherwise it wraps the icon index into the list; for example, 85 with
        /// 40 textures picks index 5.
        /// </summary>
        internal static Texture2D PickTexture(ItemEntry entry)
        {
            List<Texture2D> textures = MainGame.Instance()?.pixelTexture2?.bx();
            return textures is not { Count: > 0 } ? null : textures[IconIndex(entry) % textures.Count];
        }

        /// <summary>
        /// Unlike PickTexture, this reaches the texture list without null checks on the game
        /// instance or its texture field. It only guards the list itself.
        /// </summary>
        internal static global::f.Item CreateSprite(ItemEntry entry)
        {
            int index = IconIndex(entry);
            List<Texture2D> textures = MainGame.Instance().pixelTexture2.bx();
            // The index is only wrapped when textures exist. With no textures, the raw 0..99 icon
            // index is still passed on, and the texture is null.
            if (textures != null && textures.Count > 0)
                index %= textures.Count;
            Texture2D texture = textures != null && textures.Count > 0 ? textures[index] : null;
            ItemStats stats = entry.Stats;
            // The entry's stats are passed into the constructor, except Fortune, which is handed
            // to a separate call afterwards along with the trait. Everything is taken from the
            // entry's precomputed Stats.
            global::f.Item item = new global::f.Item(
                index,
                entry.DisplayName,
                entry.GetRarity(),
                0.0,
                texture,
                stats.Resilience,
                stats.Haste,
                stats.Health,
                stats.Precision,
                0,
                5f,
                null,
                null,
                null,
                stats.Power,
                0f,
                0f
            );
            item.B(ItemFactory.a());
            item.a(index);
            item.D(stats.Fortune);
            item.A(entry.Trait);
            item.b(0);
            return item;
        }

        /// <summary>
        /// Returns null for a null item or when k() yields ItemTrait.None. Otherwise it returns the
        /// first catalog entry whose Trait equals that value, or null if none matches.
        /// </summary>
        internal static ItemEntry FindEntry(Item item)
        {
            if (
                item == null
                || item.k() == ItemTrait.None
            )
                return null;
            // This is a linear scan over the whole catalog on every call, and the first matching
            // entry wins.
            foreach (ItemEntry entry in Catalog)
                if (entry.Trait == item.k())
                    return entry;
            return null;
        }

        /// <summary>
        /// Only the listed traits have a localized name. Every other trait, including those in the
        /// catalog, returns null, so callers must handle a null result.
        /// </summary>
        internal static string TraitName(ItemTrait trait) => trait switch
        {
            ItemTrait.BountyHunter => Localization.LocalizedText.agT(),
            ItemTrait.Haggler => Localization.LocalizedText.agt(),
            ItemTrait.SecondWind => Localization.LocalizedText.agU(),
            ItemTrait.TimeLoop => Localization.LocalizedText.agu(),
            ItemTrait.BloodFrenzy => Localization.LocalizedText.agV(),
            ItemTrait.Quickening => Localization.LocalizedText.agv(),
            ItemTrait.MonsterEdge => Localization.LocalizedText.agW(),
            _ => null,
        };
    }
}
