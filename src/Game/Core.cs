/*
 * Gathers trait tuning constants and the helpers that classify, name, colour, roll and check item
 * traits. The family predicates test inclusive ranges of the ItemTrait enum or explicit lists.
 * Rolling and rarity checks use four private trait arrays, so changing an array changes both what
 * can drop and what survives validation. The per-holder TraitState objects passed in carry the
 * counters that the Tick and streak helpers advance, and ApplyScalingDamage keeps its hit set in a
 * ref variable the caller owns. ChainLightning reads MainGame.Instance for creatures, the battle
 * and particles, then spends a damage pool across up to twelve creatures.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using EvvaBex;
using EvvaBex.Interfaces;
using Gameplay;
using Gameplay.Ui;
using LocalizedText = Localization.LocalizedText;

namespace Game;

/// <summary>
/// Stateless apart from the static SharedCounter field; every other member is a constant, a
/// readonly array or a method that works only on its arguments and MainGame.Instance.
/// </summary>
public static class Core
{
    public const int TraitIdCap = 129;

    /// <summary>
    /// These are const fields, so the compiler copies their values into every caller at build time;
    /// code in another assembly keeps the old value until it is rebuilt.
    /// </summary>
    public const float SmallProcRate = 0.05f;
    public const float MediumProcRate = 0.15f;
    public const float BaseMultiplier = 1f;

    public const float ReducedProcRate = 0.3f;
    public const float MinorChance = 0.12f;
    public const float HalfChance = 0.5f;

    public const float HalfFactor = 0.5f;

    /// <summary>
    /// The only mutable static in the class, visible to the whole assembly; nothing in this class
    /// resets it, so its value lasts for the life of the process.
    /// </summary>
    internal static int SharedCounter;
    public const float DoubleFactor = 2f;

    public const float ReferenceDuration = 240f;

    public const float TinyChance = 0.02f;

    public const float MajorChance = 0.6f;

    public const float TenthChance = 0.1f;

    public const float ScaleLarge = 1.5f;
    public const float NearCertainChance = 0.9f;

    public const float UnitScale = 1f;
    public const float SmallScale = 0.02f;
    public const float ScaleMedium = 0.6f;
    public const float RangeWide = 700f;
    public const float ScaleHigh = 0.7f;
    public const float QuarterScale = 0.25f;
    public const float FullScale = 1f;
    public const float GameSession = 0.25f;
    public const int TripleCounterLimit = 3;
    public const float LongRange = 1200f;
    public const float DoubleBonus = 2f;
    public const float HalfRate = 0.5f;
    public const float UnitBonus = 1f;
    public const float ModerateRate = 0.4f;
    public const float UnitDamage = 1f;
    public const float ExtraScale = 1.5f;
    public const int ThreeStacks = 3;
    public const float FifthRate = 0.2f;
    public const int FiveStacks = 5;
    public const float DoubleRate = 2f;
    public const float TinyRate = 0.05f;
    public const int TenStacks = 10;
    public const float TenPercentRate = 0.1f;
    public const float ThirtyPercentRate = 0.3f;
    public const float HalfDuration = 0.5f;
    public const int TenCap = 10;
    public const float TripleMultiplier = 3f;
    public const float QuarterRate = 0.25f;
    public const float FortyRate = 0.4f;
    public const float ThirtyRate = 0.3f;
    public const float ThirtyBonus = 0.3f;
    public const int FourStacks = 4;
    public const float HalfBonus = 0.5f;
    public const float HalfFlat = 0.5f;
    public const float NinetyRate = 0.9f;
    public const float HalfSpread = 0.5f;
    public const float TenthRate = 0.1f;
    public const float TenthBonus = 0.1f;
    public const float FortyBonus = 0.4f;
    public const int FiveCap = 5;
    public const float SixtyBonus = 0.6f;
    public const float TwentyRate = 0.2f;
    public const float FortyFlat = 0.4f;
    public const float TwoHundredRange = 200f;
    public const int FiveLimit = 5;
    public const float FifteenRate = 0.15f;
    public const int FourLimit = 4;
    public const float TwentyBonus = 0.2f;
    public const float QuarterFlat = 0.25f;
    public const float TenthFlat = 0.1f;
    public const float HalfDelta = 0.5f;
    public const float TwentyFlat = 0.2f;
    public const float FifteenFlat = 0.15f;
    public const float DoubleMultiplier = 2f;
    public const float ThirtyFlat = 0.3f;
    public const int TenLimit = 10;
    public const float ThreePercent = 0.03f;
    public const float TwentyBase = 0.2f;
    public const float OneHalfMultiplier = 1.5f;
    public const float ThirtyBase = 0.3f;
    public const float QuarterBase = 0.25f;
    public const float HalfBase = 0.5f;
    public const float SixtyDegreeAngle = 1.0472f;
    public const int ThreeSlots = 3;
    public const int ThreeCharges = 3;
    public const float EightyRate = 0.8f;
    public const float SevenHundredRange = 700f;
    public const int EightLimit = 8;
    public const float ThousandRange = 1000f;
    public const float MidRange = 260f;
    public const float TwentyCoeff = 0.2f;
    public const float ThousandCap = 1000f;
    public const float UnitCoeff = 1f;
    public const float HalfCoeff = 0.5f;
    public const float RangeShort = 240f;
    public const int FiveThreshold = 5;
    public const float ThousandBase = 1000f;
    public const float SixtyCoeff = 0.6f;
    public const float FivePercent = 0.05f;
    public const int TenThreshold = 10;
    public const float ThousandAmount = 1000f;
    public const float HalfAmount = 0.5f;
    public const float UnitAmount = 1f;
    public const float FifteenAmount = 0.15f;
    public const float EightyAmount = 0.8f;
    public const float ThirtyAmount = 0.3f;
    public const float TenAmount = 0.1f;
    public const float ThirtyFactor = 0.3f;
    public const float FortyFactor = 0.4f;
    public const float SixHundredRange = 600f;
    public const float EightRadius = 8f;
    public const float QuarterFactor = 0.25f;
    public const float TwentyFactor = 0.2f;
    public const float HalfSpeed = 0.5f;
    public const float HalfTempo = 0.5f;
    public const float EightPercent = 0.08f;
    public const int TwentyFiveLimit = 25;
    public const float UnitTempo = 1f;
    public const float QuarterSpeed = 0.25f;
    public const float ThirtySpeed = 0.3f;
    public const float OneHalfSpeed = 1.5f;
    public const float FortySpeed = 0.4f;
    public const float TwentySpeed = 0.2f;
    public const float SixPercent = 0.06f;
    public const float SixtySpeed = 0.6f;
    public const float OnePercent = 0.01f;
    public const float TwoSixtyRange = 260f;
    public const float TenthSpeed = 0.1f;
    public const float FifteenSpeed = 0.15f;
    public const float OnePercentChance = 0.01f;
    public const float HalfMultiplier = 0.5f;
    public const float ThreeHundredRange = 300f;
    public const float HalfSlow = 0.5f;
    public const float SixRadius = 6f;
    public const float HalfPull = 0.5f;
    public const float TwentyPull = 0.2f;
    public const float FortyPull = 0.4f;
    public const float FourRadius = 4f;
    public const float FortyRange = 40f;
    public const float ThreePercentPull = 0.03f;
    public const int TenBurst = 10;
    public const float TripleBurst = 3f;
    public const float ThirtyBurst = 0.3f;
    public const float TwentyBurst = 0.2f;
    public const float TwoPercentBurst = 0.02f;
    public const float FivePercentBurst = 0.05f;
    public const float FortyBurst = 0.4f;
    public const float OnePercentBurst = 0.01f;
    public const float EightyBurst = 0.8f;
    public const float HundredFiftyRange = 150f;
    public const float SixtyBurst = 0.6f;
    public const float SixtyLink = 0.6f;
    public const float TripleLink = 3f;
    public const float HundredTwentyRange = 120f;
    public const float HundredEightyRange = 180f;
    public const float FortyLink = 0.4f;
    public const float TripleChain = 3f;
    public const float HalfChain = 0.5f;
    public const float NinetyChain = 0.9f;
    /// <summary>
    /// These three exceed int.MaxValue and so must be long; they are exactly one, two and three
    /// times 2^32.
    /// </summary>
    public const long FourGigaThreshold = 4294967296L;
    public const long EightGigaThreshold = 8589934592L;
    public const long TwelveGigaThreshold = 12884901888L;

    /// <summary>
    /// True for the inclusive enum range PrismHousing to WarlordsStandard or any elite trait. The
    /// range depends on the declaration order of ItemTrait, so reordering or inserting enum members
    /// changes which traits count.
    /// </summary>
    public static bool IsSpecialTrait(ItemTrait trait)
    {
        return (trait >= ItemTrait.PrismHousing && trait <= ItemTrait.WarlordsStandard) || IsEliteTrait(trait);
    }

    /// <summary>
    /// Inclusive range from Banner to WarlordsStandard; it shares its upper end with the range in
    /// IsSpecialTrait, so WarlordsStandard satisfies both.
    /// </summary>
    public static bool IsMinorTrait(ItemTrait trait) { return trait >= ItemTrait.Banner && trait <= ItemTrait.WarlordsStandard; }

    /// <summary>
    /// Inclusive range from Heavyweight to Gravewhisper. Gravewhisper is also listed in
    /// IsUniqueTrait, so it belongs to both families.
    /// </summary>
    public static bool IsAuraTrait(ItemTrait trait) { return trait >= ItemTrait.Heavyweight && trait <= ItemTrait.Gravewhisper; }

    /// <summary>
    /// Explicit equality checks, so unlike the range tests it does not depend on enum order. In
    /// this class it is read only by Inventory.
    /// </summary>
    static bool IsUniqueTrait(ItemTrait trait) { return trait == ItemTrait.Gravewhisper || trait == ItemTrait.ArenaChampion || trait == ItemTrait.Worldbreaker; }

    /// <summary>
    /// Three inclusive ranges joined by OR. PackLeader closes the third range and is also named in
    /// IsEliteTrait, so it counts as both sustain and elite.
    /// </summary>
    public static bool IsSustainTrait(ItemTrait trait)
    {
        return (trait >= ItemTrait.ChainReaction && trait <= ItemTrait.TimeDilation)
            || (trait >= ItemTrait.BountyHunter && trait <= ItemTrait.Quickening)
            || (trait >= ItemTrait.FamiliarBond && trait <= ItemTrait.PackLeader);
    }

    /// <summary>
    /// Two inclusive ranges plus three traits named one by one. Those same three, LimitBreak,
    /// Overclock and PackLeader, are the last entries of the eliteTraits array.
    /// </summary>
    public static bool IsEliteTrait(ItemTrait trait)
    {
        return (trait >= ItemTrait.TimeLoop && trait <= ItemTrait.BlinkLord)
            || (trait >= ItemTrait.AvatarOfWrath && trait <= ItemTrait.TwinnedFate)
            || trait == ItemTrait.LimitBreak
            || trait == ItemTrait.Overclock
            || trait == ItemTrait.PackLeader;
    }

    /// <summary>
    /// Inclusive range from LongShot to LingeringArrows; it relies on enum order like the other
    /// range tests.
    /// </summary>
    public static bool IsCombatTrait(ItemTrait trait) { return trait >= ItemTrait.LongShot && trait <= ItemTrait.LingeringArrows; }

    /// <summary>
    /// Compares against a fixed list of twelve traits, so it ignores enum order. All twelve also
    /// appear in commonTraits.
    /// </summary>
    public static bool IsStackableTrait(ItemTrait trait)
    {
        return trait == ItemTrait.FirstStrike || trait == ItemTrait.RhythmCrit || trait == ItemTrait.HeavyBlow || trait == ItemTrait.WarmUp || trait == ItemTrait.Execute || trait == ItemTrait.OverkillSplash || trait == ItemTrait.LastStand || trait == ItemTrait.TitansResolve || trait == ItemTrait.Bully || trait == ItemTrait.Ricochet || trait == ItemTrait.CullTheWeak || trait == ItemTrait.Conductor;
    }

    /// <summary>
    /// Maps each named trait to its own localized-text accessor. Any value without a case,
    /// including None or a newly added enum member, falls through to the shared default accessor
    /// and does not throw.
    /// </summary>
    public static string TraitName(ItemTrait trait)
    {
        switch (trait)
        {
            case ItemTrait.FirstStrike: return LocalizedText.abf();
            case ItemTrait.RhythmCrit: return LocalizedText.abG();
            case ItemTrait.HeavyBlow: return LocalizedText.abg();
            case ItemTrait.WarmUp: return LocalizedText.abH();
            case ItemTrait.Execute: return LocalizedText.aX();
            case ItemTrait.OverkillSplash: return LocalizedText.abh();
            case ItemTrait.LastStand: return LocalizedText.abI();
            case ItemTrait.PyromancersBand: return LocalizedText.abi();
            case ItemTrait.VampiricEdge: return LocalizedText.abJ();
            case ItemTrait.TitansResolve: return LocalizedText.abj();
            case ItemTrait.GlassCannon: return LocalizedText.abK();
            case ItemTrait.Bully: return LocalizedText.abk();
            case ItemTrait.Ricochet: return LocalizedText.abL();
            case ItemTrait.CullTheWeak: return LocalizedText.abl();
            case ItemTrait.ChainReaction: return LocalizedText.wd();
            case ItemTrait.StormCaller: return LocalizedText.abM();
            case ItemTrait.FrostbiteEdge: return LocalizedText.wa();
            case ItemTrait.PiercingShots: return LocalizedText.WM();
            case ItemTrait.TwinStrike: return LocalizedText.VC();
            case ItemTrait.ExecutionersMark: return LocalizedText.Vg();
            case ItemTrait.Overflow: return LocalizedText.vw();
            case ItemTrait.Spellblade: return LocalizedText.abm();
            case ItemTrait.WideCast: return LocalizedText.vW();
            case ItemTrait.Afterimage: return LocalizedText.uj();
            case ItemTrait.PhaseCloak: return LocalizedText.Uq();
            case ItemTrait.SecondSkin: return LocalizedText.VJ();
            case ItemTrait.AdrenalSurge: return LocalizedText.wh();
            case ItemTrait.Unyielding: return LocalizedText.VN();
            case ItemTrait.Cleave: return LocalizedText.@as();
            case ItemTrait.Volley: return LocalizedText.Ws();
            case ItemTrait.BouncingBolts: return LocalizedText.wg();
            case ItemTrait.SeismicSteps: return LocalizedText.abN();
            case ItemTrait.MarkOfTheHunt: return LocalizedText.Wq();
            case ItemTrait.Combustion: return LocalizedText.vS();
            case ItemTrait.Shatter: return LocalizedText.wC();
            case ItemTrait.StaticField: return LocalizedText.wF();
            case ItemTrait.Corrosion: return LocalizedText.abn();
            case ItemTrait.DoubleDash: return LocalizedText.WV();
            case ItemTrait.NovaDash: return LocalizedText.Wv();
            case ItemTrait.Aftershock: return LocalizedText.vu();
            case ItemTrait.CooldownCascade: return LocalizedText.vX();
            case ItemTrait.EmpoweredCasting: return LocalizedText.vY();
            case ItemTrait.DodgeRoll: return LocalizedText.abO();
            case ItemTrait.TimeDilation: return LocalizedText.Wf();
            case ItemTrait.Banner: return LocalizedText.abo();
            case ItemTrait.Beacon: return LocalizedText.abP();
            case ItemTrait.Quartermaster: return LocalizedText.abp();
            case ItemTrait.Drillmaster: return LocalizedText.abQ();
            case ItemTrait.PrismHousing: return LocalizedText.abq();
            case ItemTrait.CloningVat: return LocalizedText.abR();
            case ItemTrait.FoundationStone: return LocalizedText.abr();
            case ItemTrait.DynamicPower: return LocalizedText.abS();
            case ItemTrait.WarlordsStandard: return LocalizedText.abs();
            case ItemTrait.BountyHunter: return LocalizedText.abT();
            case ItemTrait.Haggler: return LocalizedText.abt();
            case ItemTrait.SecondWind: return LocalizedText.abU();
            case ItemTrait.CurseEater: return LocalizedText.abu();
            case ItemTrait.SoulSiphon: return LocalizedText.abV();
            case ItemTrait.MerchantsLuck: return LocalizedText.abv();
            case ItemTrait.KitBag: return LocalizedText.abW();
            case ItemTrait.BulwarkStance: return LocalizedText.Vl();
            case ItemTrait.Momentum: return LocalizedText.abw();
            case ItemTrait.CenterStage: return LocalizedText.abX();
            case ItemTrait.Lavawalker: return LocalizedText.abx();
            case ItemTrait.BulletWard: return LocalizedText.abY();
            case ItemTrait.CleansingFire: return LocalizedText.aby();
            case ItemTrait.IronWill: return LocalizedText.abZ();
            case ItemTrait.HexReflection: return LocalizedText.abz();
            case ItemTrait.Graze: return LocalizedText.aCA();
            case ItemTrait.Thornmail: return LocalizedText.aCa();
            case ItemTrait.Overheal: return LocalizedText.aCB();
            case ItemTrait.Bloodpact: return LocalizedText.aCb();
            case ItemTrait.ArmorShred: return LocalizedText.aCC();
            case ItemTrait.LongShot: return LocalizedText.aCc();
            case ItemTrait.PointBlank: return LocalizedText.aCD();
            case ItemTrait.Boomerang: return LocalizedText.aCd();
            case ItemTrait.LingeringArrows: return LocalizedText.aCE();
            case ItemTrait.TimeLoop: return LocalizedText.aCe();
            case ItemTrait.MirrorForge: return LocalizedText.aCF();
            case ItemTrait.BulletTime: return LocalizedText.aCf();
            case ItemTrait.TyrantsFocus: return LocalizedText.aCG();
            case ItemTrait.EchoCrown: return LocalizedText.aCg();
            case ItemTrait.StormcallersVerdict: return LocalizedText.aCH();
            case ItemTrait.GreedyHands: return LocalizedText.aCh();
            case ItemTrait.ZealotsTongue: return LocalizedText.aCI();
            case ItemTrait.GodslayersReach: return LocalizedText.aCi();
            case ItemTrait.ArchmagesPact: return LocalizedText.aCJ();
            case ItemTrait.BlinkLord: return LocalizedText.aCj();
            case ItemTrait.Singularity: return LocalizedText.aCK();
            case ItemTrait.Phylactery: return LocalizedText.aCk();
            case ItemTrait.MoonlitWard: return LocalizedText.aCL();
            case ItemTrait.MonsterEdge: return LocalizedText.aCl();
            case ItemTrait.AvatarOfWrath: return LocalizedText.aCM();
            case ItemTrait.CrystalShielding: return LocalizedText.aCm();
            case ItemTrait.Towermancer: return LocalizedText.aCN();
            case ItemTrait.HeartOfTheSpire: return LocalizedText.aCn();
            case ItemTrait.Crownbane: return LocalizedText.aCO();
            case ItemTrait.CriticalMass: return LocalizedText.aCo();
            case ItemTrait.TwinnedFate: return LocalizedText.aCP();
            case ItemTrait.Shatterpoint: return LocalizedText.aCp();
            case ItemTrait.RedHarvest: return LocalizedText.aCQ();
            case ItemTrait.BloodFrenzy: return LocalizedText.yF();
            case ItemTrait.LimitBreak: return LocalizedText.aCq();
            case ItemTrait.Overclock: return LocalizedText.aCR();
            case ItemTrait.DoubleTime: return LocalizedText.aCr();
            case ItemTrait.Windborne: return LocalizedText.aCS();
            case ItemTrait.Quickening: return LocalizedText.aCs();
            case ItemTrait.Conductor: return LocalizedText.aCT();
            case ItemTrait.FamiliarBond: return LocalizedText.aCt();
            case ItemTrait.ElementalAttunement: return LocalizedText.aCU();
            case ItemTrait.Hexbound: return LocalizedText.aCu();
            case ItemTrait.LastRites: return LocalizedText.aCV();
            case ItemTrait.PackLeader: return LocalizedText.aCv();
            case ItemTrait.Heavyweight: return LocalizedText.aCW();
            case ItemTrait.SpikedAegis: return LocalizedText.aCw();
            case ItemTrait.Earthshaker: return LocalizedText.aCX();
            case ItemTrait.CinderMantle: return LocalizedText.aCx();
            case ItemTrait.Worldbreaker: return LocalizedText.aCY();
            case ItemTrait.PitFighter: return LocalizedText.aCy();
            case ItemTrait.Gladiator: return LocalizedText.aCZ();
            case ItemTrait.Rampager: return LocalizedText.aCz();
            case ItemTrait.Duelist: return LocalizedText.acA();
            case ItemTrait.ArenaChampion: return LocalizedText.aca();
            case ItemTrait.Barbed: return LocalizedText.acB();
            case ItemTrait.PhantomEdge: return LocalizedText.acb();
            case ItemTrait.Reaper: return LocalizedText.acC();
            case ItemTrait.Veilwalker: return LocalizedText.acc();
            case ItemTrait.Gravewhisper: return LocalizedText.acD();
            default: return LocalizedText.t();
        }
    }

    /// <summary>
    /// In endless mode the catalog text is tried first. If MainGame.Instance is null, the game is
    /// not in endless mode, or ItemCatalog.TraitName returns null, the ?? falls back to
    /// TraitDescription. The null check before IsEndlessMode keeps this usable before a game
    /// instance exists.
    /// </summary>
    public static string LocalizedTraitText(ItemTrait trait)
    {
        return (MainGame.Instance != null && MainGame.Instance.IsEndlessMode() ? ItemCatalog.TraitName(trait) : null) ?? TraitDescription(trait);
    }

    /// <summary>
    /// Parallel to TraitName but with a separate accessor per trait. The cases are in a slightly
    /// different order, which has no effect in a switch. Unlisted values get the same default
    /// accessor as TraitName.
    /// </summary>
    static string TraitDescription(ItemTrait trait)
    {
        switch (trait)
        {
            case ItemTrait.FirstStrike: return LocalizedText.acd();
            case ItemTrait.RhythmCrit: return LocalizedText.acE();
            case ItemTrait.HeavyBlow: return LocalizedText.ace();
            case ItemTrait.WarmUp: return LocalizedText.acF();
            case ItemTrait.Execute: return LocalizedText.acf();
            case ItemTrait.OverkillSplash: return LocalizedText.acG();
            case ItemTrait.LastStand: return LocalizedText.acg();
            case ItemTrait.PyromancersBand: return LocalizedText.acH();
            case ItemTrait.VampiricEdge: return LocalizedText.ach();
            case ItemTrait.TitansResolve: return LocalizedText.acI();
            case ItemTrait.GlassCannon: return LocalizedText.aci();
            case ItemTrait.Bully: return LocalizedText.acJ();
            case ItemTrait.Ricochet: return LocalizedText.acj();
            case ItemTrait.CullTheWeak: return LocalizedText.acK();
            case ItemTrait.ChainReaction: return LocalizedText.ack();
            case ItemTrait.StormCaller: return LocalizedText.acL();
            case ItemTrait.FrostbiteEdge: return LocalizedText.acl();
            case ItemTrait.PiercingShots: return LocalizedText.acM();
            case ItemTrait.TwinStrike: return LocalizedText.acm();
            case ItemTrait.ExecutionersMark: return LocalizedText.acN();
            case ItemTrait.Overflow: return LocalizedText.acn();
            case ItemTrait.Spellblade: return LocalizedText.acO();
            case ItemTrait.WideCast: return LocalizedText.aco();
            case ItemTrait.Afterimage: return LocalizedText.acP();
            case ItemTrait.PhaseCloak: return LocalizedText.acp();
            case ItemTrait.SecondSkin: return LocalizedText.acQ();
            case ItemTrait.AdrenalSurge: return LocalizedText.acq();
            case ItemTrait.Unyielding: return LocalizedText.acR();
            case ItemTrait.Cleave: return LocalizedText.acr();
            case ItemTrait.Volley: return LocalizedText.acS();
            case ItemTrait.BouncingBolts: return LocalizedText.acs();
            case ItemTrait.SeismicSteps: return LocalizedText.acT();
            case ItemTrait.MarkOfTheHunt: return LocalizedText.act();
            case ItemTrait.Combustion: return LocalizedText.acU();
            case ItemTrait.Shatter: return LocalizedText.acu();
            case ItemTrait.StaticField: return LocalizedText.acV();
            case ItemTrait.Corrosion: return LocalizedText.acv();
            case ItemTrait.DoubleDash: return LocalizedText.acW();
            case ItemTrait.NovaDash: return LocalizedText.acw();
            case ItemTrait.Aftershock: return LocalizedText.acX();
            case ItemTrait.CooldownCascade: return LocalizedText.acx();
            case ItemTrait.EmpoweredCasting: return LocalizedText.acY();
            case ItemTrait.DodgeRoll: return LocalizedText.acy();
            case ItemTrait.TimeDilation: return LocalizedText.acZ();
            case ItemTrait.Banner: return LocalizedText.acz();
            case ItemTrait.Beacon: return LocalizedText.aDA();
            case ItemTrait.Quartermaster: return LocalizedText.aDa();
            case ItemTrait.Drillmaster: return LocalizedText.aDB();
            case ItemTrait.PrismHousing: return LocalizedText.aDb();
            case ItemTrait.CloningVat: return LocalizedText.aDC();
            case ItemTrait.FoundationStone: return LocalizedText.aDc();
            case ItemTrait.DynamicPower: return LocalizedText.aDD();
            case ItemTrait.WarlordsStandard: return LocalizedText.aDd();
            case ItemTrait.BountyHunter: return LocalizedText.aDE();
            case ItemTrait.Haggler: return LocalizedText.aDe();
            case ItemTrait.SecondWind: return LocalizedText.aDF();
            case ItemTrait.CurseEater: return LocalizedText.aDf();
            case ItemTrait.SoulSiphon: return LocalizedText.aDG();
            case ItemTrait.MerchantsLuck: return LocalizedText.aDg();
            case ItemTrait.KitBag: return LocalizedText.aDH();
            case ItemTrait.BulwarkStance: return LocalizedText.aDh();
            case ItemTrait.Momentum: return LocalizedText.aDI();
            case ItemTrait.CenterStage: return LocalizedText.aDi();
            case ItemTrait.Lavawalker: return LocalizedText.aDJ();
            case ItemTrait.BulletWard: return LocalizedText.aDj();
            case ItemTrait.CleansingFire: return LocalizedText.aDK();
            case ItemTrait.IronWill: return LocalizedText.aDk();
            case ItemTrait.HexReflection: return LocalizedText.aDL();
            case ItemTrait.Graze: return LocalizedText.aDl();
            case ItemTrait.Thornmail: return LocalizedText.aDM();
            case ItemTrait.Overheal: return LocalizedText.aDm();
            case ItemTrait.Bloodpact: return LocalizedText.aDN();
            case ItemTrait.ArmorShred: return LocalizedText.aDn();
            case ItemTrait.LongShot: return LocalizedText.aDO();
            case ItemTrait.PointBlank: return LocalizedText.aDo();
            case ItemTrait.Boomerang: return LocalizedText.aDP();
            case ItemTrait.LingeringArrows: return LocalizedText.aDp();
            case ItemTrait.TimeLoop: return LocalizedText.aDQ();
            case ItemTrait.MirrorForge: return LocalizedText.aDq();
            case ItemTrait.Singularity: return LocalizedText.aDR();
            case ItemTrait.Phylactery: return LocalizedText.aDr();
            case ItemTrait.BulletTime: return LocalizedText.aDS();
            case ItemTrait.TyrantsFocus: return LocalizedText.aDs();
            case ItemTrait.EchoCrown: return LocalizedText.aDT();
            case ItemTrait.StormcallersVerdict: return LocalizedText.aDt();
            case ItemTrait.GreedyHands: return LocalizedText.aDU();
            case ItemTrait.ZealotsTongue: return LocalizedText.aDu();
            case ItemTrait.GodslayersReach: return LocalizedText.aDV();
            case ItemTrait.ArchmagesPact: return LocalizedText.aDv();
            case ItemTrait.BlinkLord: return LocalizedText.aDW();
            case ItemTrait.MoonlitWard: return LocalizedText.aDw();
            case ItemTrait.MonsterEdge: return LocalizedText.aDX();
            case ItemTrait.AvatarOfWrath: return LocalizedText.aDx();
            case ItemTrait.CrystalShielding: return LocalizedText.aDY();
            case ItemTrait.Towermancer: return LocalizedText.aDy();
            case ItemTrait.HeartOfTheSpire: return LocalizedText.aDZ();
            case ItemTrait.Crownbane: return LocalizedText.aDz();
            case ItemTrait.CriticalMass: return LocalizedText.adA();
            case ItemTrait.TwinnedFate: return LocalizedText.ada();
            case ItemTrait.Shatterpoint: return LocalizedText.adB();
            case ItemTrait.RedHarvest: return LocalizedText.adb();
            case ItemTrait.BloodFrenzy: return LocalizedText.adC();
            case ItemTrait.LimitBreak: return LocalizedText.adc();
            case ItemTrait.Overclock: return LocalizedText.adD();
            case ItemTrait.DoubleTime: return LocalizedText.@add();
            case ItemTrait.Windborne: return LocalizedText.adE();
            case ItemTrait.Quickening: return LocalizedText.ade();
            case ItemTrait.Conductor: return LocalizedText.adF();
            case ItemTrait.FamiliarBond: return LocalizedText.adf();
            case ItemTrait.ElementalAttunement: return LocalizedText.adG();
            case ItemTrait.Hexbound: return LocalizedText.adg();
            case ItemTrait.LastRites: return LocalizedText.adH();
            case ItemTrait.PackLeader: return LocalizedText.adh();
            case ItemTrait.Heavyweight: return LocalizedText.adI();
            case ItemTrait.SpikedAegis: return LocalizedText.adi();
            case ItemTrait.Earthshaker: return LocalizedText.adJ();
            case ItemTrait.CinderMantle: return LocalizedText.adj();
            case ItemTrait.Worldbreaker: return LocalizedText.adK();
            case ItemTrait.PitFighter: return LocalizedText.adk();
            case ItemTrait.Gladiator: return LocalizedText.adL();
            case ItemTrait.Rampager: return LocalizedText.adl();
            case ItemTrait.Duelist: return LocalizedText.adM();
            case ItemTrait.ArenaChampion: return LocalizedText.adm();
            case ItemTrait.Barbed: return LocalizedText.adN();
            case ItemTrait.PhantomEdge: return LocalizedText.adn();
            case ItemTrait.Reaper: return LocalizedText.adO();
            case ItemTrait.Veilwalker: return LocalizedText.ado();
            case ItemTrait.Gravewhisper: return LocalizedText.adP();
            default: return LocalizedText.t();
        }
    }

    // Display colour of a trait, chosen by its family.
    public static Color Inventory(ItemTrait trait)
    {
        // The checks run in order and the first match wins, so a trait in two families takes the
        // earlier colour. Gravewhisper is both aura and unique and gets gold, not the aura colour.
        // PackLeader is elite and sustain, and IsSpecialTrait includes elite, so it also gets
        // gold. None and every trait in no family get the last colour.
        if (IsSpecialTrait(trait) || IsUniqueTrait(trait)) return new Color(255, 200, 60);
        if (IsAuraTrait(trait)) return new Color(255, 150, 110);
        if (IsSustainTrait(trait)) return new Color(200, 140, 255);
        return new Color(140, 220, 255);
    }

    /// <summary>
    /// Returns the godlyTraitPool array instance itself, typed as a read-only list, not a copy.
    /// </summary>
    public static IReadOnlyList<ItemTrait> GodlyTraits => godlyTraitPool;

    /// <summary>
    /// Never returns None. GODLY draws uniformly from the five-entry godly pool, and every other
    /// tier, CURSED included, draws from the nineteen-entry common pool. Random.Next(n) yields 0 to
    /// n-1, so the index is always in bounds. A seeded Random gives a repeatable result.
    /// </summary>
    public static ItemTrait RollTraitFromPool(rarity tier, System.Random random)
    {
        if (tier != rarity.GODLY)
            return commonTraits[random.Next(commonTraits.Length)];
        return godlyTraitPool[random.Next(godlyTraitPool.Length)];
    }

    public static ItemTrait RollTraitWithChance(rarity tier, System.Random random)
    {
        // With no game instance the world counts as not ready, so the fallback pools are used.
        bool worldReady = MainGame.Instance?.IsWorldReady() ?? false;
        // GODLY and CURSED always get a trait: one of the 23 elite traits once the world is ready,
        // otherwise one of the five godly traits. Neither branch consumes a NextDouble.
        if (tier == rarity.GODLY || tier == rarity.CURSED)
        {
            if (worldReady) return eliteTraits[random.Next(eliteTraits.Length)];
            return godlyTraitPool[random.Next(godlyTraitPool.Length)];
        }
        // NextDouble is in [0, 1), so LEGENDARY at 1.0 always passes and tiers mapped to 0.0
        // always return None. For RARE a roll of 0.2 passes and a roll of 0.35 fails. A NextDouble
        // is drawn even for tiers that cannot pass, which shifts later draws from a shared seeded
        // Random.
        double chance = tier switch { rarity.RARE => 0.35, rarity.MYTHIC => 0.75, rarity.LEGENDARY => 1.0, _ => 0.0 };
        if (random.NextDouble() >= chance) return ItemTrait.None;
        // After the chance passes, a second draw picks the trait: one of nineteen common traits
        // before the world is ready, otherwise one of the sixty-six rare traits. The aura traits
        // named in TraitName, such as Heavyweight and Gravewhisper, appear in none of the four
        // arrays, so neither roll method returns them.
        if (!worldReady) return commonTraits[random.Next(commonTraits.Length)];
        return rareTraits[random.Next(rareTraits.Length)];
    }

    /// <summary>
    /// Returns the trait unchanged if this rarity may carry it, otherwise None. The aura range is
    /// tested first because aura traits are in no array. The tier &gt;= rarity.RARE comparisons
    /// rely on the numeric order of the rarity enum. Traits found in no array, None included,
    /// always come back as None.
    /// </summary>
    public static ItemTrait ValidateTraitForRarity(ItemTrait trait, rarity tier)
    {
        if (IsAuraTrait(trait))
            return tier >= rarity.RARE ? trait : ItemTrait.None;
        bool topTier = tier == rarity.GODLY || tier == rarity.CURSED;
        // Godly and elite traits survive only on GODLY or CURSED items. Each IndexOf is a linear
        // scan of its array.
        if (System.Array.IndexOf(godlyTraitPool, trait) >= 0)
            return topTier ? trait : ItemTrait.None;
        if (System.Array.IndexOf(eliteTraits, trait) >= 0)
            return topTier ? trait : ItemTrait.None;
        // Common traits need RARE or higher here, even though RollTraitFromPool hands them out for
        // any non-GODLY tier. A common trait such as FirstStrike rolled for a tier below RARE is
        // turned into None if it passes through this method.
        if (System.Array.IndexOf(commonTraits, trait) >= 0)
            return tier >= rarity.RARE ? trait : ItemTrait.None;
        if (System.Array.IndexOf(rareTraits, trait) >= 0)
            return tier >= rarity.RARE ? trait : ItemTrait.None;
        return ItemTrait.None;
    }

    /// <summary>
    /// A null list gives 0 and null entries are skipped. For items [A, null, A, B] and trait A the
    /// result is 2.
    /// </summary>
    public static int CountTraitInstances(List<Item> list, ItemTrait trait)
    {
        if (list == null) return 0;
        int result = 0;
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null && list[i].GetTrait() == trait)
                result++;
        }
        return result;
    }

    // Returns true on every third call while the trait is held.
    public static bool TickTripleCounter(TraitState state, int stacks)
    {
        // With no stacks or no state the counter is not advanced, so only calls made while the
        // trait is held count toward the cycle.
        if (stacks <= 0 || state == null) return false;
        // Pre-increment: calls one and two return false, the third resets to zero and returns
        // true. The stack count does not change the cadence.
        if (++state.TripleHits < 3) return false;
        state.TripleHits = 0;
        return true;
    }

    // Every fifth call yields a multiplier of 1 + 2 per stack.
    public static double TickBurstMultiplier(TraitState state, int stacks)
    {
        // Without stacks or state the multiplier is 1.0 and BurstHits is left alone.
        if (stacks <= 0 || state == null) return 1.0;
        if (++state.BurstHits < 5) return 1.0;
        state.BurstHits = 0;
        // Calls one to four return 1.0. On the fifth the counter resets and, for example, 2 stacks
        // give 1 + 2 * 2 = 5.0; the float product is widened to double.
        return 1.0 + 2f * stacks;
    }

    /// <summary>
    /// A repeated key raises StreakCount by one, capped at 10; any other key becomes the new
    /// StreakKey and restarts the count at 1. After key 7 is stored, calls with 7, 7, 9 leave
    /// counts 2, 3 and then 1.
    /// </summary>
    public static void UpdateStreakCounter(TraitState state, int stacks, long key)
    {
        if (stacks <= 0 || state == null) return;
        if (state.StreakKey == key)
        {
            state.StreakCount = Math.Min(10, state.StreakCount + 1);
            return;
        }
        state.StreakKey = key;
        state.StreakCount = 1;
    }

    /// <summary>
    /// Returns an additive bonus fraction; how it is applied is left to the caller. The low-health
    /// part needs no state, so it still applies when state is null.
    /// </summary>
    public static float ComputeBonusDamage(TraitState state, int streakStacks, int lowHealthStacks, double healthRatio)
    {
        float bonus = 0f;
        if (streakStacks > 0 && state != null)
            bonus += state.StreakCount * 0.05f * streakStacks;
        // healthRatio is a double compared with the float 0.3f, which widens to slightly above
        // 0.3, so a ratio of exactly 0.3 qualifies and adds 0.5 per stack.
        if (lowHealthStacks > 0 && healthRatio <= 0.3f)
            bonus += 0.5f * lowHealthStacks;
        return bonus;
    }

    /// <summary>
    /// The three steps run in order and each scales the damage already raised by the step before.
    /// Each addition is truncated toward zero by the long cast. A ratio cannot be both at most 0.1
    /// and at least 0.9, so at most one health step applies.
    /// </summary>
    public static long ApplyScalingDamage(long damage, int firstHitStacks, int lowHealthStacks, int highHealthStacks, long targetId, ref HashSet<long> hitTargets, double healthRatio)
    {
        if (firstHitStacks > 0)
        {
            // Created lazily through ref, so the caller's variable receives the new set and later
            // calls reuse it. When firstHitStacks is 0 the set is never touched.
            if (hitTargets == null) hitTargets = new HashSet<long>();
            // HashSet.Add is true only the first time an id is added, so each target gets the
            // bonus once per set. Example: 100 damage with 1 stack becomes 100 + 150 = 250.
            if (hitTargets.Add(targetId))
                damage += (long)(damage * (double)(1.5f * firstHitStacks));
        }
        // Adds damage times the stack count. 250 at ratio 0.05 with 1 stack becomes 500. The float
        // 0.1f widens to just above 0.1, so a ratio of exactly 0.1 qualifies.
        if (lowHealthStacks > 0 && healthRatio <= 0.1f)
            damage += (long)(damage * (double)lowHealthStacks);
        // Adds half the damage per stack. 250 at ratio 0.95 with 2 stacks becomes 250 + 250 * 1.0
        // = 500. The float 0.9f widens to just below 0.9, so a ratio of exactly 0.9 qualifies.
        if (highHealthStacks > 0 && healthRatio >= 0.9f)
            damage += (long)(damage * (double)(0.5f * highHealthStacks));
        return damage;
    }

    // Returns true on every fourth call while the trait is held.
    public static bool TickQuadCounter(TraitState state, int stacks)
    {
        // Without stacks or state QuadHits is not advanced.
        if (stacks <= 0 || state == null) return false;
        // Calls one to three return false; the fourth resets to zero and returns true.
        if (++state.QuadHits < 4) return false;
        state.QuadHits = 0;
        return true;
    }

    // Jumps from the source to the nearest living creature of the same owner,
    // spending each target's health from the damage pool, up to 12 jumps.
    public static void ChainLightning(Creature source, long damage, ElementType element)
    {
        // A null source or a non-positive pool does nothing, so no hit, particles or text appear.
        if (source == null || damage <= 0L) return;
        EnemySpawner spawner = MainGame.Instance?.Enemies;
        if (spawner == null) return;
        Battle battle = MainGame.Instance.ActiveBattle;
        // The source is added to the struck set at the start, so it can never be chosen as a
        // target.
        HashSet<Creature> struck = new HashSet<Creature> { source };
        Vector2 origin = source.Position;
        long remaining = damage;
        int jumps = 0;
        // jumps is compared before it is incremented, so the body runs with jumps 1 to 12 and the
        // loop makes at most twelve jumps.
        while (remaining > 0L && jumps++ < 12)
        {
            Creature next = null;
            // A candidate must be strictly closer than 500 units to the current origin; the
            // nearest such creature wins, and on equal distances the one met first in the
            // spawner's list is kept.
            float nearest = 500f;
            foreach (Creature candidate in spawner.GetCreatures())
            {
                if (candidate != null && candidate.HasHealth() && !struck.Contains(candidate) && candidate.OwnerId == source.OwnerId)
                {
                    float distance = Vector2.Distance(origin, candidate.Position);
                    if (distance < nearest)
                    {
                        nearest = distance;
                        next = candidate;
                    }
                }
            }
            // The chain stops as soon as no unstruck, living, same-owner creature is within range.
            if (next == null) return;

            // Health is read before the hit and clamped to at least 1, so each jump lowers the
            // pool by at least 1.
            long health = Math.Max(1L, next.GetHealth());
            // On a battle client that isn't the host, the hit is sent through the battle with
            // next.Id and the full pool instead of being applied locally. With no battle, or on
            // the host, it is applied here.
            if (battle != null && !battle.IsHost)
                battle.SendDamage(next.Id, remaining);
            else
                next.TakeDamage(remaining, element, null, false, new Color(255, 160, 60), 1f, false, null, false);

            // The particle calls use null-conditional access, so a missing particle system skips
            // the visuals while the damage still goes out.
            ParticleSystem particles = MainGame.Instance.Particles;
            Color color = new Color(255, 140, 40);
            // Arc width grows with the jump count: 1.45 on the first jump and 4.2 on the twelfth.
            // The glow count rises from 10 particles to 32.
            particles?.SpawnLightningArc(origin, next.Position, color, 1.2f + 0.25f * jumps);
            particles?.SpawnGlowingExplosionParticles(next.Position, 8 + 2 * jumps, color, 0.8f);
            particles?.SpawnExplosionParticles(next.Position, 6, Color.White, 0.5f);

            // The title joins a localized prefix with the target's Id. The subtitle shows the jump
            // number only from the second jump on.
            string title = $"{LocalizedText.adp()}{next.Id}";
            string subtitle = jumps > 1 ? $"{LocalizedText.adQ()}{jumps}{LocalizedText.bS()}" : LocalizedText.adq();
            // The text is placed 70 units above the target on the y axis.
            FloatingText.Show(title, subtitle, next.Position + new Vector2(0f, -70f), color, false, false, null, false, false, 1f, false, 0f);

            // Every target is hit with the whole remaining pool, not just its health. If the pool
            // does not exceed the target's pre-hit health, the chain ends there. Example: 300
            // damage against 120 health leaves 180 for the next target; against 200 health, 180 <=
            // 200 stops the chain.
            if (remaining <= health) return;
            // The target is marked as struck and becomes the new origin, so the next search
            // measures from it and cannot pick it again.
            struck.Add(next);
            origin = next.Position;
            remaining -= health;
        }
    }

    /// <summary>
    /// Nineteen traits, drawn for non-GODLY tiers by RollTraitFromPool and before the world is
    /// ready by RollTraitWithChance. All twelve stackable traits are here, and
    /// ValidateTraitForRarity accepts these only at RARE or above.
    /// </summary>
    private static readonly ItemTrait[] commonTraits = new ItemTrait[] { ItemTrait.FirstStrike, ItemTrait.RhythmCrit, ItemTrait.HeavyBlow, ItemTrait.WarmUp, ItemTrait.Execute, ItemTrait.OverkillSplash, ItemTrait.LastStand, ItemTrait.PyromancersBand, ItemTrait.VampiricEdge, ItemTrait.TitansResolve, ItemTrait.GlassCannon, ItemTrait.Banner, ItemTrait.Beacon, ItemTrait.Quartermaster, ItemTrait.Bully, ItemTrait.Ricochet, ItemTrait.CullTheWeak, ItemTrait.Drillmaster, ItemTrait.Conductor };

    /// <summary>
    /// Sixty-six traits drawn by RollTraitWithChance once the world is ready.
    /// ValidateTraitForRarity accepts them only at RARE or above.
    /// </summary>
    private static readonly ItemTrait[] rareTraits = new ItemTrait[] { ItemTrait.ChainReaction, ItemTrait.StormCaller, ItemTrait.FrostbiteEdge, ItemTrait.PiercingShots, ItemTrait.TwinStrike, ItemTrait.ExecutionersMark, ItemTrait.Overflow, ItemTrait.Spellblade, ItemTrait.WideCast, ItemTrait.Afterimage, ItemTrait.PhaseCloak, ItemTrait.SecondSkin, ItemTrait.AdrenalSurge, ItemTrait.Unyielding, ItemTrait.Cleave, ItemTrait.Volley, ItemTrait.BouncingBolts, ItemTrait.SeismicSteps, ItemTrait.MarkOfTheHunt, ItemTrait.Combustion, ItemTrait.Shatter, ItemTrait.StaticField, ItemTrait.Corrosion, ItemTrait.DoubleDash, ItemTrait.NovaDash, ItemTrait.Aftershock, ItemTrait.CooldownCascade, ItemTrait.EmpoweredCasting, ItemTrait.DodgeRoll, ItemTrait.TimeDilation, ItemTrait.BountyHunter, ItemTrait.Haggler, ItemTrait.SecondWind, ItemTrait.CurseEater, ItemTrait.SoulSiphon, ItemTrait.MerchantsLuck, ItemTrait.KitBag, ItemTrait.BulwarkStance, ItemTrait.Momentum, ItemTrait.CenterStage, ItemTrait.Lavawalker, ItemTrait.BulletWard, ItemTrait.CleansingFire, ItemTrait.IronWill, ItemTrait.HexReflection, ItemTrait.Graze, ItemTrait.Thornmail, ItemTrait.Overheal, ItemTrait.Bloodpact, ItemTrait.ArmorShred, ItemTrait.LongShot, ItemTrait.PointBlank, ItemTrait.Boomerang, ItemTrait.LingeringArrows, ItemTrait.MoonlitWard, ItemTrait.MonsterEdge, ItemTrait.Shatterpoint, ItemTrait.RedHarvest, ItemTrait.BloodFrenzy, ItemTrait.DoubleTime, ItemTrait.Windborne, ItemTrait.Quickening, ItemTrait.FamiliarBond, ItemTrait.ElementalAttunement, ItemTrait.Hexbound, ItemTrait.LastRites };

    /// <summary>
    /// Five traits, drawn for GODLY by RollTraitFromPool and as the not-ready fallback for GODLY
    /// and CURSED. They are exposed through GodlyTraits. The first and last entries are the ends of
    /// the IsSpecialTrait range.
    /// </summary>
    private static readonly ItemTrait[] godlyTraitPool = new ItemTrait[] { ItemTrait.PrismHousing, ItemTrait.CloningVat, ItemTrait.FoundationStone, ItemTrait.DynamicPower, ItemTrait.WarlordsStandard };

    /// <summary>
    /// Twenty-three traits drawn for GODLY and CURSED once the world is ready.
    /// ValidateTraitForRarity accepts them only on those two tiers.
    /// </summary>
    private static readonly ItemTrait[] eliteTraits = new ItemTrait[] { ItemTrait.TimeLoop, ItemTrait.MirrorForge, ItemTrait.Singularity, ItemTrait.Phylactery, ItemTrait.BulletTime, ItemTrait.TyrantsFocus, ItemTrait.EchoCrown, ItemTrait.StormcallersVerdict, ItemTrait.GreedyHands, ItemTrait.ZealotsTongue, ItemTrait.GodslayersReach, ItemTrait.ArchmagesPact, ItemTrait.BlinkLord, ItemTrait.AvatarOfWrath, ItemTrait.CrystalShielding, ItemTrait.Towermancer, ItemTrait.HeartOfTheSpire, ItemTrait.Crownbane, ItemTrait.CriticalMass, ItemTrait.TwinnedFate, ItemTrait.LimitBreak, ItemTrait.Overclock, ItemTrait.PackLeader };
}
