/*
 * Holds a fixed catalogue of heroes in PlayerUnits and class perks in DefaultUnits as static
 * lists, built once when the type is first used, with their localized text read at that moment.
 * The lookup methods scan these lists in declaration order and either return new lists or the
 * first match; they never modify the catalogue. GetEffectiveLevel maps a hero's stored level to a
 * lower one in endless mode. It does so through a name-keyed table that it builds on first need
 * and keeps in a static field for the rest of the process. Outside endless mode, and for perks,
 * every call returns the stored level unchanged without building that table.
 */
using System;
using System.Collections.Generic;
using EvvaBex;

namespace Gameplay;

/// <summary>
/// Hero and perk definitions for every hero class, each with the level at which it becomes available.
/// </summary>
public static class UnitRoster
{
    /// <summary>
    /// In endless mode, the number of non-evolution heroes per class that receive a compressed
    /// level. The first three in level order are capped at 1, 2 and 3. Any later hero of that class
    /// gets no table entry and keeps its own level.
    /// </summary>
    internal const int SharedLevelLimit = 3;
    /// <summary>
    /// Upper bound for evolution levels in endless mode: a stored level of 6 becomes 5, and a level
    /// of 4 stays 4.
    /// </summary>
    internal const int MaxLevel = 5;

    /// <summary>
    /// Name-to-level table for endless mode, null until the first endless query that passes the
    /// early returns in GetEffectiveLevel. Once built, nothing here rebuilds or clears it, so later
    /// edits to PlayerUnits do not change its contents. Outside endless mode it is simply not
    /// consulted.
    /// </summary>
    private static Dictionary<string, int> effectiveLevels;

    /// <summary>
    /// Lazy iterator: nothing is read until enumeration begins. All heroes come first, then all
    /// perks, each in list order. Because it walks the live lists, adding to or removing from
    /// either list mid-enumeration makes List throw InvalidOperationException on the next step.
    /// </summary>
    public static IEnumerable<HeroAbility> AllUnits()
    {
        foreach (HeroAbility unit in PlayerUnits)
            yield return unit;
        foreach (HeroAbility unit in DefaultUnits)
            yield return unit;
    }

    public static List<HeroAbility> GetUnitsByClass(HeroClass heroClass)
    {
        // A fresh list on every call, so callers may reorder or trim it without affecting
        // PlayerUnits.
        List<HeroAbility> result = new List<HeroAbility>();
        // Only heroes are searched, evolutions included, in PlayerUnits order. A class with no
        // heroes gives an empty list, not null.
        foreach (HeroAbility unit in PlayerUnits)
        {
            if (unit.Class == heroClass)
                result.Add(unit);
        }
        return result;
    }

    public static List<HeroAbility> GetDefaultUnitsByClass(HeroClass heroClass)
    {
        // Perk counterpart of GetUnitsByClass, with the same ordering and empty-list behaviour.
        // Matching uses each perk's Class, so a perk sharing a PerkKind with another class's perk
        // is still listed only under its own Class.
        List<HeroAbility> result = new List<HeroAbility>();
        foreach (HeroAbility unit in DefaultUnits)
        {
            if (unit.Class == heroClass)
                result.Add(unit);
        }
        return result;
    }

    /// <summary>
    /// Compares with the string == operator, which is ordinal and case-sensitive, against each
    /// hero's Name as it stood when the list was built. It returns the first match or null. Perks
    /// in DefaultUnits are never searched, so a perk's name also yields null.
    /// </summary>
    public static HeroAbility FindUnitByName(string name)
    {
        foreach (HeroAbility unit in PlayerUnits)
        {
            // With duplicate names, only the earliest matching entry in PlayerUnits can ever be
            // returned.
            if (unit.Name == name)
                return unit;
        }
        return null;
    }

    /// <summary>
    /// Returns the level a unit should be treated as having. A null unit gives 1. Every path that
    /// does not find the unit's Name in the endless-mode table returns unit.Level unchanged.
    /// </summary>
    public static int GetEffectiveLevel(HeroAbility unit)
    {
        if (unit == null)
            return 1;

        MainGame game = MainGame.Instance();
        // Returns the stored level when no game instance exists, when the game is not in endless
        // mode, or when the unit is flagged IsDefault. None of these calls touches or builds the
        // table.
        if (game == null || !game.IsEndlessMode() || unit.IsDefault)
            return unit.Level;

        // The table is built on the first qualifying call and then reused, so each later call
        // costs one dictionary lookup.
        if (effectiveLevels == null)
        {
            // The result table, keyed by Name, and a running count of non-evolution heroes seen so
            // far for each class.
            Dictionary<string, int> levels = new Dictionary<string, int>();
            Dictionary<HeroClass, int> countByClass = new Dictionary<HeroClass, int>();
            // Sorts a copy so PlayerUnits keeps its declared order for every other reader.
            List<HeroAbility> ordered = new List<HeroAbility>(PlayerUnits);
            // Orders by stored level, ascending, so the lowest-level heroes of each class claim
            // the compressed slots first.
            ordered.Sort((x, y) =>
            {
                int result = x.Level.CompareTo(y.Level);
                // List.Sort is not stable, so heroes of equal level fall back to their position in
                // PlayerUnits, which gives the same result on every build. For example, two heroes
                // of one class at the same level keep their declared order and take consecutive
                // slots in that order.
                if (result == 0)
                    return PlayerUnits.IndexOf(x).CompareTo(PlayerUnits.IndexOf(y));
                return result;
            });

            foreach (HeroAbility entry in ordered)
            {
                // Perk entries never receive a table entry, matching the IsDefault early return
                // above.
                if (entry.IsDefault)
                    continue;

                // Evolutions skip the per-class count and are only capped at MaxLevel, so they
                // neither use up nor depend on a class's three slots.
                if (entry.IsEvolution)
                {
                    // Entries are keyed by Name. If two heroes share a name, the one later in
                    // sorted order overwrites the earlier, and both then resolve to that value.
                    levels[entry.Name] = Math.Min(entry.Level, MaxLevel);
                }
                else
                {
                    // TryGetValue leaves count at 0 for a class seen for the first time, so its
                    // first hero is compared against count + 1 = 1.
                    countByClass.TryGetValue(entry.Class, out int count);
                    // Worked example: a class whose non-evolution heroes have levels 1, 10, 15 and
                    // 35 gets Math.Min(1, 1) = 1, Math.Min(10, 2) = 2 and Math.Min(15, 3) = 3. The
                    // level-35 hero arrives with count 3, fails this check, and gets no entry.
                    // Math.Min also keeps a hero whose own level is already below its slot at that
                    // lower level.
                    if (count < SharedLevelLimit)
                        levels[entry.Name] = Math.Min(entry.Level, count + 1);
                    // The count rises even past the limit, so every later hero of the class also
                    // fails the check above.
                    countByClass[entry.Class] = count + 1;
                }
            }
            // Assigned only after the loop finishes, so the static field never holds a partly
            // filled table.
            effectiveLevels = levels;
        }

        // Units without an entry fall back to their stored level. These include a fourth or later
        // non-evolution hero of a class and any unit whose Name does not appear in PlayerUnits.
        if (!effectiveLevels.TryGetValue(unit.Name, out int level))
            return unit.Level;
        return level;
    }

    /// <summary>Each defined hero class.</summary>
    public static readonly List<HeroAbility> PlayerUnits = new List<HeroAbility>
    {
        // ── Archer ────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.ArcherName(),
            Localization.LocalizedText.ArcherDescription(),
            Localization.LocalizedText.ArcherDetails(),
            HeroClass.Archer,
            1, 6f,
            AttackKind.Basic,
            4f, 0f, 0f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.TempestMasterName(),
            Localization.LocalizedText.TempestMasterDescription(),
            Localization.LocalizedText.TempestMasterDetails(),
            HeroClass.Archer,
            15, 20f,
            AttackKind.TempestMaster,
            0.8f, 0f, 8f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.PrimalHunterName(),
            Localization.LocalizedText.PrimalHunterDescription(),
            Localization.LocalizedText.PrimalHunterDetails(),
            HeroClass.Archer,
            35, 14f,
            AttackKind.PrimalHunter,
            2f, 320f, 4f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.UpheavalLordName(),
            Localization.LocalizedText.UpheavalLordDescription(),
            Localization.LocalizedText.UpheavalLordDetails(),
            HeroClass.Archer,
            60, 12f,
            AttackKind.UpheavalLord,
            5f, 0f, 3f, false, PerkKind.None),

        // ── Tank ──────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.KnightName(),
            Localization.LocalizedText.KnightDescription(),
            Localization.LocalizedText.KnightDetails(),
            HeroClass.Tank,
            1, 18f,
            AttackKind.Knight,
            1f, 320f, 6f, false, PerkKind.None)
        {
            MoveSpeed = 0f
        },

        new HeroAbility(
            Localization.LocalizedText.BarbarianName(),
            Localization.LocalizedText.BarbarianDescription(),
            Localization.LocalizedText.BarbarianDetails(),
            HeroClass.Tank,
            15, 10f,
            AttackKind.Barbarian,
            3f, 280f, 0f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.StarseekerName(),
            Localization.LocalizedText.StarseekerDescription(),
            Localization.LocalizedText.StarseekerDetails(),
            HeroClass.Tank,
            60, 20f,
            AttackKind.Starseeker,
            250f, 0f, 10f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.RaiderName(),
            Localization.LocalizedText.RaiderDescription(),
            Localization.LocalizedText.RaiderDetails(),
            HeroClass.Tank,
            35, 10f,
            AttackKind.Raider,
            0.02f, 500f, 1.5f, false, PerkKind.None),

        // ── Holy ──────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.PriestName(),
            Localization.LocalizedText.PriestDescription(),
            Localization.LocalizedText.PriestDetails(),
            HeroClass.Holy,
            1, 6f,
            AttackKind.Priest,
            3f, 0f, 0f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.MonkName(),
            Localization.LocalizedText.MonkDescription(),
            Localization.LocalizedText.MonkDetails(),
            HeroClass.Holy,
            15, 12f,
            AttackKind.Monk,
            2.5f, 300f, 0f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.HolySwordName(),
            Localization.LocalizedText.HolySwordDescription(),
            Localization.LocalizedText.HolySwordDetails(),
            HeroClass.Holy,
            35, 16f,
            AttackKind.PrimalHunter,
            3f, 340f, 5f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.OracleName(),
            Localization.LocalizedText.OracleDescription(),
            Localization.LocalizedText.OracleDetails(),
            HeroClass.Holy,
            60, 45f,
            AttackKind.Oracle,
            1f, 0f, 0f, false, PerkKind.None),

        new HeroAbility(
            Localization.LocalizedText.EtherName(),
            Localization.LocalizedText.EtherDescription(),
            Localization.LocalizedText.EtherDetails(),
            HeroClass.Holy,
            85, 30f,
            AttackKind.Ether,
            6f, 360f, 0f, false, PerkKind.None),

        // ── Tank ──────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.TwilightGuardName(),
            Localization.LocalizedText.TwilightGuardDescription(),
            Localization.LocalizedText.TwilightGuardDetails(),
            HeroClass.Tank,
            10, 20f,
            AttackKind.TwilightGuard,
            0f, 500f, 4f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.TwilightGuardSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.TemplarName(),
            Localization.LocalizedText.TemplarDescription(),
            Localization.LocalizedText.TemplarDetails(),
            HeroClass.Tank,
            45, 15f,
            AttackKind.Templar,
            2f, 320f, 1.5f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.TemplarSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.PersevererName(),
            Localization.LocalizedText.PersevererDescription(),
            Localization.LocalizedText.PersevererDetails(),
            HeroClass.Tank,
            70, 30f,
            AttackKind.Perseverer,
            0.03f, 300f, 10f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PersevererSprite(),
            MoveSpeed = 0f
        },

        // ── Holy ──────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.VestalName(),
            Localization.LocalizedText.VestalDescription(),
            Localization.LocalizedText.VestalDetails(),
            HeroClass.Holy,
            10, 18f,
            AttackKind.Vestal,
            0.5f, 300f, 6f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.VestalSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.TemplegirlName(),
            Localization.LocalizedText.TemplegirlDescription(),
            Localization.LocalizedText.TemplegirlDetails(),
            HeroClass.Holy,
            45, 32f,
            AttackKind.Templegirl,
            0.5f, 0f, 8f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.TemplegirlSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.SeraphicPupilName(),
            Localization.LocalizedText.SeraphicPupilDescription(),
            Localization.LocalizedText.SeraphicPupilDetails(),
            HeroClass.Holy,
            70, 24f,
            AttackKind.Priest,
            1.5f, 0f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.SeraphicPupilSprite()
        },

        // ── Archer ────────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.BoltCaptainName(),
            Localization.LocalizedText.BoltCaptainDescription(),
            Localization.LocalizedText.BoltCaptainDetails(),
            HeroClass.Archer,
            10, 16f,
            AttackKind.BoltCaptain,
            1.5f, 280f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.BoltCaptainSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ToxicLordName(),
            Localization.LocalizedText.ToxicLordDescription(),
            Localization.LocalizedText.ToxicLordDetails(),
            HeroClass.Archer,
            45, 14f,
            AttackKind.ToxicLord,
            3f, 0f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ToxicLordSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.StormriderName(),
            Localization.LocalizedText.StormriderDescription(),
            Localization.LocalizedText.StormriderDetails(),
            HeroClass.Archer,
            70, 20f,
            AttackKind.Stormrider,
            0.4f, 280f, 2f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.StormriderSprite()
        },

        // ── Shadow ───────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.PunisherName(),
            Localization.LocalizedText.PunisherDescription(),
            Localization.LocalizedText.PunisherDetails(),
            HeroClass.Shadow,
            1, 5f,
            AttackKind.Punisher,
            1.25f, 220f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PunisherSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ScopeBuilderName(),
            Localization.LocalizedText.ScopeBuilderDescription(),
            Localization.LocalizedText.ScopeBuilderDetails(),
            HeroClass.Shadow,
            15, 10f,
            AttackKind.ScopeBuilder,
            1.4f, 0f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ScopeBuilderSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.BladedancerName(),
            Localization.LocalizedText.BladedancerDescription(),
            Localization.LocalizedText.BladedancerDetails(),
            HeroClass.Shadow,
            35, 20f,
            AttackKind.Bladedancer,
            4f, 0f, 2f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.BladedancerSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.LiquidshooterName(),
            Localization.LocalizedText.LiquidshooterDescription(),
            Localization.LocalizedText.LiquidshooterDetails(),
            HeroClass.Shadow,
            60, 16f,
            AttackKind.Liquidshooter,
            5f, 340f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.LiquidshooterSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ToasterManiacName(),
            Localization.LocalizedText.ToasterManiacDescription(),
            Localization.LocalizedText.ToasterManiacDetails(),
            HeroClass.Shadow,
            10, 12f,
            AttackKind.ToasterManiac,
            2f, 500f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ToasterManiacSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowVeteranName(),
            Localization.LocalizedText.ShadowVeteranDescription(),
            Localization.LocalizedText.ShadowVeteranDetails(),
            HeroClass.Shadow,
            45, 14f,
            AttackKind.ShadowVeteran,
            3f, 0f, 2.5f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ShadowVeteranSprite(),
            DashSpeed = 0f
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowChampionName(),
            Localization.LocalizedText.ShadowChampionDescription(),
            Localization.LocalizedText.ShadowChampionDetails(),
            HeroClass.Shadow,
            70, 30f,
            AttackKind.ShadowChampion,
            1.5f, 420f, 3f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ShadowChampionSprite()
        },

        // ── Warrior ──────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.WarriorName(),
            Localization.LocalizedText.WarriorDescription(),
            Localization.LocalizedText.WarriorDetails(),
            HeroClass.Warrior,
            1, 7f,
            AttackKind.Warrior,
            2.5f, 260f, 0.7f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.RaiderName()
        },

        new HeroAbility(
            Localization.LocalizedText.FighterName(),
            Localization.LocalizedText.FighterDescription(),
            Localization.LocalizedText.FighterDetails(),
            HeroClass.Warrior,
            10, 14f,
            AttackKind.Fighter,
            0.8f, 250f, 3f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PrimalHunterName()
        },

        new HeroAbility(
            Localization.LocalizedText.HelmName(),
            Localization.LocalizedText.HelmDescription(),
            Localization.LocalizedText.HelmDetails(),
            HeroClass.Warrior,
            15, 16f,
            AttackKind.Helm,
            0.4f, 420f, 6f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.KnightName()
        },

        new HeroAbility(
            Localization.LocalizedText.HornOfDespairName(),
            Localization.LocalizedText.HornOfDespairDescription(),
            Localization.LocalizedText.HornOfDespairDetails(),
            HeroClass.Warrior,
            35, 12f,
            AttackKind.HornOfDespair,
            2f, 220f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ScopeBuilderSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.AxeOfBrutusName(),
            Localization.LocalizedText.AxeOfBrutusDescription(),
            Localization.LocalizedText.AxeOfBrutusDetails(),
            HeroClass.Warrior,
            45, 15f,
            AttackKind.AxeOfBrutus,
            6f, 0f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.BarbarianName()
        },

        new HeroAbility(
            Localization.LocalizedText.DualAxMonkName(),
            Localization.LocalizedText.DualAxMonkDescription(),
            Localization.LocalizedText.DualAxMonkDetails(),
            HeroClass.Warrior,
            60, 18f,
            AttackKind.DualAxMonk,
            2f, 520f, 2f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.TemplarSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.DoubleSawName(),
            Localization.LocalizedText.DoubleSawDescription(),
            Localization.LocalizedText.DoubleSawDetails(),
            HeroClass.Warrior,
            70, 30f,
            AttackKind.DoubleSaw,
            0f, 0f, 8f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.TwilightGuardSprite()
        },

        // ── Assassin ─────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.AcolyteName(),
            Localization.LocalizedText.AcolyteDescription(),
            Localization.LocalizedText.AcolyteDetails(),
            HeroClass.Assassin,
            1, 5f,
            AttackKind.Acolyte,
            3f, 0f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PriestName()
        },

        new HeroAbility(
            Localization.LocalizedText.EvilSpiritName(),
            Localization.LocalizedText.EvilSpiritDescription(),
            Localization.LocalizedText.EvilSpiritDetails(),
            HeroClass.Assassin,
            10, 12f,
            AttackKind.EvilSpirit,
            0f, 0f, 2f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.HolySwordName(),
            DashSpeed = 0f
        },

        new HeroAbility(
            Localization.LocalizedText.EvildoerName(),
            Localization.LocalizedText.EvildoerDescription(),
            Localization.LocalizedText.EvildoerDetails(),
            HeroClass.Assassin,
            15, 9f,
            AttackKind.Evildoer,
            1.2f, 700f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.EtherName()
        },

        new HeroAbility(
            Localization.LocalizedText.AlphaWolfName(),
            Localization.LocalizedText.AlphaWolfDescription(),
            Localization.LocalizedText.AlphaWolfDetails(),
            HeroClass.Assassin,
            35, 12f,
            AttackKind.AlphaWolf,
            2.5f, 260f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.RaiderName()
        },

        new HeroAbility(
            Localization.LocalizedText.DoppelgangerName(),
            Localization.LocalizedText.DoppelgangerDescription(),
            Localization.LocalizedText.DoppelgangerDetails(),
            HeroClass.Assassin,
            45, 18f,
            AttackKind.TempestMaster,
            0.8f, 0f, 6f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.MonkName()
        },

        new HeroAbility(
            Localization.LocalizedText.ButcherName(),
            Localization.LocalizedText.ButcherDescription(),
            Localization.LocalizedText.ButcherDetails(),
            HeroClass.Assassin,
            60, 12f,
            AttackKind.Butcher,
            2.5f, 150f, 0f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.ScopeBuilderSprite(),
            MoveSpeed = 0f
        },

        new HeroAbility(
            Localization.LocalizedText.NihilName(),
            Localization.LocalizedText.NihilDescription(),
            Localization.LocalizedText.NihilDetails(),
            HeroClass.Assassin,
            70, 26f,
            AttackKind.Nihil,
            0.9f, 700f, 2.4f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PrimalHunterName()
        },

        // ── Evolutions ────────────────────────────────────────────────────────
        new HeroAbility(
            Localization.LocalizedText.KnightsOfTheTableName(),
            Localization.LocalizedText.KnightsOfTheTableDescription(),
            Localization.LocalizedText.KnightsOfTheTableDetails(),
            HeroClass.Tank,
            6, 75f,
            AttackKind.KnightsOfTheTable,
            3f, 700f, 6f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.KnightsOfTheTableSprite(),
            IsEvolution = true
        },

        new HeroAbility(
            Localization.LocalizedText.SaintName(),
            Localization.LocalizedText.SaintDescription(),
            Localization.LocalizedText.SaintDetails(),
            HeroClass.Holy,
            6, 90f,
            AttackKind.Saint,
            4f, 500f, 4f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.SeraphicPupilSprite(),
            IsEvolution = true
        },

        new HeroAbility(
            Localization.LocalizedText.BowmasterName(),
            Localization.LocalizedText.BowmasterDescription(),
            Localization.LocalizedText.BowmasterDetails(),
            HeroClass.Archer,
            6, 60f,
            AttackKind.Bowmaster,
            1f, 0f, 6f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.BoltCaptainSprite(),
            IsEvolution = true
        },

        new HeroAbility(
            Localization.LocalizedText.GirlOfTruthName(),
            Localization.LocalizedText.GirlOfTruthDescription(),
            Localization.LocalizedText.GirlOfTruthDetails(),
            HeroClass.Shadow,
            6, 80f,
            AttackKind.GirlOfTruth,
            0.5f, 420f, 10f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.VestalSprite(),
            IsEvolution = true
        },

        new HeroAbility(
            Localization.LocalizedText.InfinityName(),
            Localization.LocalizedText.InfinityDescription(),
            Localization.LocalizedText.InfinityDetails(),
            HeroClass.Warrior,
            6, 70f,
            AttackKind.Infinity,
            0.05f, 300f, 8f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.PersevererSprite(),
            IsEvolution = true
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowmasterName(),
            Localization.LocalizedText.ShadowmasterDescription(),
            Localization.LocalizedText.ShadowmasterDetails(),
            HeroClass.Assassin,
            6, 75f,
            AttackKind.Shadowmaster,
            0.3f, 0f, 8f, false, PerkKind.None)
        {
            SpriteName = Localization.LocalizedText.LiquidshooterSprite(),
            IsEvolution = true
        },
    };

    /// <summary>Built-in perks of each hero class.</summary>
    public static readonly List<HeroAbility> DefaultUnits = new List<HeroAbility>
    {
        new HeroAbility(
            Localization.LocalizedText.TankDefault1Name(),
            Localization.LocalizedText.TankDefault1Description(),
            Localization.LocalizedText.TankDefault1Details(),
            HeroClass.Tank,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank1),

        new HeroAbility(
            Localization.LocalizedText.TankDefault2Name(),
            Localization.LocalizedText.TankDefault2Description(),
            Localization.LocalizedText.TankDefault2Details(),
            HeroClass.Tank,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank2),

        new HeroAbility(
            Localization.LocalizedText.TankDefault3Name(),
            Localization.LocalizedText.TankDefault3Description(),
            Localization.LocalizedText.TankDefault3Details(),
            HeroClass.Tank,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank3),

        new HeroAbility(
            Localization.LocalizedText.HolyDefault1Name(),
            Localization.LocalizedText.HolyDefault1Description(),
            Localization.LocalizedText.HolyDefault1Details(),
            HeroClass.Holy,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy1),

        new HeroAbility(
            Localization.LocalizedText.HolyDefault2Name(),
            Localization.LocalizedText.HolyDefault2Description(),
            Localization.LocalizedText.HolyDefault2Details(),
            HeroClass.Holy,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy2),

        new HeroAbility(
            Localization.LocalizedText.HolyDefault3Name(),
            Localization.LocalizedText.HolyDefault3Description(),
            Localization.LocalizedText.HolyDefault3Details(),
            HeroClass.Holy,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy3),

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault1Name(),
            Localization.LocalizedText.ArcherDefault1Description(),
            Localization.LocalizedText.ArcherDefault1Details(),
            HeroClass.Archer,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer1),

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault2Name(),
            Localization.LocalizedText.ArcherDefault2Description(),
            Localization.LocalizedText.ArcherDefault2Details(),
            HeroClass.Archer,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer2),

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault3Name(),
            Localization.LocalizedText.ArcherDefault3Description(),
            Localization.LocalizedText.ArcherDefault3Details(),
            HeroClass.Archer,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer3),

        new HeroAbility(
            Localization.LocalizedText.TankDefault4Name(),
            Localization.LocalizedText.TankDefault4Description(),
            Localization.LocalizedText.TankDefault4Details(),
            HeroClass.Tank,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank4)
        {
            SpriteName = Localization.LocalizedText.PersevererSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.TankDefault5Name(),
            Localization.LocalizedText.TankDefault5Description(),
            Localization.LocalizedText.TankDefault5Details(),
            HeroClass.Tank,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank5)
        {
            SpriteName = Localization.LocalizedText.KnightsOfTheTableSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.TankDefault6Name(),
            Localization.LocalizedText.TankDefault6Description(),
            Localization.LocalizedText.TankDefault6Details(),
            HeroClass.Tank,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank6)
        {
            SpriteName = Localization.LocalizedText.ToxicLordSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.HolyDefault4Name(),
            Localization.LocalizedText.HolyDefault4Description(),
            Localization.LocalizedText.HolyDefault4Details(),
            HeroClass.Holy,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy4)
        {
            SpriteName = Localization.LocalizedText.TemplegirlSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.HolyDefault5Name(),
            Localization.LocalizedText.HolyDefault5Description(),
            Localization.LocalizedText.HolyDefault5Details(),
            HeroClass.Holy,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy5)
        {
            SpriteName = Localization.LocalizedText.SeraphicPupilSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.HolyDefault6Name(),
            Localization.LocalizedText.HolyDefault6Description(),
            Localization.LocalizedText.HolyDefault6Details(),
            HeroClass.Holy,
            30, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy6)
        {
            SpriteName = Localization.LocalizedText.HolyDefault6Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.HolyDefault7Name(),
            Localization.LocalizedText.HolyDefault7Description(),
            Localization.LocalizedText.HolyDefault7Details(),
            HeroClass.Holy,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy7)
        {
            SpriteName = Localization.LocalizedText.BoltCaptainSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault4Name(),
            Localization.LocalizedText.ArcherDefault4Description(),
            Localization.LocalizedText.ArcherDefault4Details(),
            HeroClass.Archer,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer4)
        {
            SpriteName = Localization.LocalizedText.VestalSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault5Name(),
            Localization.LocalizedText.ArcherDefault5Description(),
            Localization.LocalizedText.ArcherDefault5Details(),
            HeroClass.Archer,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer5)
        {
            SpriteName = Localization.LocalizedText.TemplegirlSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ArcherDefault6Name(),
            Localization.LocalizedText.ArcherDefault6Description(),
            Localization.LocalizedText.ArcherDefault6Details(),
            HeroClass.Archer,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer6)
        {
            SpriteName = Localization.LocalizedText.StormriderSprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault1Name(),
            Localization.LocalizedText.ShadowDefault1Description(),
            Localization.LocalizedText.ShadowDefault1Details(),
            HeroClass.Shadow,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow1)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault1Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault2Name(),
            Localization.LocalizedText.ShadowDefault2Description(),
            Localization.LocalizedText.ShadowDefault2Details(),
            HeroClass.Shadow,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow2)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault2Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault3Name(),
            Localization.LocalizedText.ShadowDefault3Description(),
            Localization.LocalizedText.ShadowDefault3Details(),
            HeroClass.Shadow,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow3)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault3Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault4Name(),
            Localization.LocalizedText.ShadowDefault4Description(),
            Localization.LocalizedText.ShadowDefault4Details(),
            HeroClass.Shadow,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow4)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault4Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault5Name(),
            Localization.LocalizedText.ShadowDefault5Description(),
            Localization.LocalizedText.ShadowDefault5Details(),
            HeroClass.Shadow,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow5)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault5Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.ShadowDefault6Name(),
            Localization.LocalizedText.ShadowDefault6Description(),
            Localization.LocalizedText.ShadowDefault6Details(),
            HeroClass.Shadow,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow6)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault6Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault1Name(),
            Localization.LocalizedText.WarriorDefault1Description(),
            Localization.LocalizedText.WarriorDefault1Details(),
            HeroClass.Warrior,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Holy1)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault1Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault2Name(),
            Localization.LocalizedText.WarriorDefault2Description(),
            Localization.LocalizedText.TankDefault3Details(),
            HeroClass.Warrior,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank3)
        {
            SpriteName = Localization.LocalizedText.TankDefault3Name()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault3Name(),
            Localization.LocalizedText.WarriorDefault3Description(),
            Localization.LocalizedText.WarriorDefault3Details(),
            HeroClass.Warrior,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer2)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault2Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault4Name(),
            Localization.LocalizedText.WarriorDefault4Description(),
            Localization.LocalizedText.WarriorDefault4Details(),
            HeroClass.Warrior,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank2)
        {
            SpriteName = Localization.LocalizedText.TankDefault2Name()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault5Name(),
            Localization.LocalizedText.WarriorDefault5Description(),
            Localization.LocalizedText.WarriorDefault5Details(),
            HeroClass.Warrior,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Tank5)
        {
            SpriteName = Localization.LocalizedText.HolyDefault6Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.WarriorDefault6Name(),
            Localization.LocalizedText.WarriorDefault6Description(),
            Localization.LocalizedText.WarriorDefault6Details(),
            HeroClass.Warrior,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer5)
        {
            SpriteName = Localization.LocalizedText.ArcherDefault2Name()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault1Name(),
            Localization.LocalizedText.AssassinDefault1Description(),
            Localization.LocalizedText.AssassinDefault1Details(),
            HeroClass.Assassin,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Assassin1)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault3Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault2Name(),
            Localization.LocalizedText.AssassinDefault2Description(),
            Localization.LocalizedText.ShadowDefault1Details(),
            HeroClass.Assassin,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow1)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault1Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault3Name(),
            Localization.LocalizedText.AssassinDefault3Description(),
            Localization.LocalizedText.AssassinDefault3Details(),
            HeroClass.Assassin,
            1, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Assassin2)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault4Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault4Name(),
            Localization.LocalizedText.AssassinDefault4Description(),
            Localization.LocalizedText.AssassinDefault4Details(),
            HeroClass.Assassin,
            5, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Archer2)
        {
            SpriteName = Localization.LocalizedText.ArcherDefault2Name()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault5Name(),
            Localization.LocalizedText.AssassinDefault5Description(),
            Localization.LocalizedText.AssassinDefault5Details(),
            HeroClass.Assassin,
            20, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Shadow5)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault5Sprite()
        },

        new HeroAbility(
            Localization.LocalizedText.AssassinDefault6Name(),
            Localization.LocalizedText.AssassinDefault6Description(),
            Localization.LocalizedText.AssassinDefault6Details(),
            HeroClass.Assassin,
            40, 0f,
            AttackKind.Basic,
            0f, 0f, 0f, true, PerkKind.Assassin3)
        {
            SpriteName = Localization.LocalizedText.ShadowDefault6Sprite()
        },
    };
}
