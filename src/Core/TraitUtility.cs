/*
 * Classifies, names, colours, rolls and validates item traits, and holds the counters and damage
 * formulas those traits feed. The Is* predicates test ItemTrait values either by their position in
 * the enum declaration or by explicit lists, and GetTraitColor builds on them. The five private
 * arrays are the pools that RollTrait and RollTraitWithChance draw from, and ValidateTrait checks
 * membership against four of them. The Tick*, UpdateStreak, ComputeBonus and ApplyGrowth helpers
 * keep progress in fields of a Stats2 object or a HashSet that the caller supplies, so each caller
 * must pass the same object across hits for counts and streaks to build up. ChainLightning reads
 * the current GameSession for its enemies, network role and particle system, and walks damage from
 * enemy to enemy.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Menus;

namespace Core
{
    /// <summary>
    /// Holds no instance state. The only mutable static member is ProcCounter, and all other
    /// progress lives in objects the caller passes in.
    /// </summary>
    public static class TraitUtility
    {

        /// <summary>
        /// Integer tuning value. All the members from here through TuningConstant157 are
        /// compile-time constants of type int, float or long, except ProcCounter, so none of the
        /// others can be changed at run time.
        /// </summary>
        public const int TuningConstant001 = 114;

        /// <summary>
        /// Written as a quotient; it evaluates to 0.05f.
        /// </summary>
        public const float TuningConstant002 = 50f / 1000f;

        /// <summary>
        /// Evaluates to 0.15f.
        /// </summary>
        public const float TuningConstant003 = 150f / 1000f;

        public const float TuningConstant004 = 1f;

        public const float TuningConstant005 = 0.3f;

        public const float TuningConstant006 = 0.12f;

        public const float TuningConstant007 = 0.5f;

        public const float TuningConstant008 = 0.5f;

        /// <summary>
        /// Unlike the constants around it, this is a mutable static field, so any value written to
        /// it is shared by all callers for the life of the process.
        /// </summary>
        internal static int ProcCounter = 0;

        public const float TuningConstant009 = 2f;

        public const float TuningConstant010 = 240f;

        public const float TuningConstant011 = 0.02f;

        public const float TuningConstant012 = 0.6f;

        public const float TuningConstant013 = 0.1f;

        public const float TuningConstant014 = 1.5f;

        public const float TuningConstant015 = 0.9f;

        public const float TuningConstant016 = 1f;

        public const float TuningConstant017 = 0.02f;

        public const float TuningConstant018 = 0.6f;

        public const float TuningConstant019 = 700f;

        public const float TuningConstant020 = 0.7f;

        public const float TuningConstant021 = 0.25f;

        public const float TuningConstant022 = 1f;

        public const float TuningConstant023 = 0.25f;

        public const int TuningConstant024 = 3;

        public const float TuningConstant025 = 1200f;

        public const float TuningConstant026 = 2f;

        public const float TuningConstant027 = 0.5f;

        public const float TuningConstant028 = 1f;

        public const float TuningConstant029 = 0.4f;

        public const float TuningConstant030 = 1f;

        public const float TuningConstant031 = 1.5f;

        public const int TuningConstant032 = 3;

        public const float TuningConstant033 = 0.2f;

        public const int TuningConstant034 = 5;

        public const float TuningConstant035 = 2f;

        public const float TuningConstant036 = 0.05f;

        public const int TuningConstant037 = 10;

        public const float TuningConstant038 = 0.10f;

        public const float TuningConstant039 = 0.3f;

        public const float TuningConstant040 = 0.5f;

        public const int TuningConstant041 = 10;

        public const float TuningConstant042 = 3f;

        public const float TuningConstant043 = 0.25f;

        public const float TuningConstant044 = 0.4f;

        public const float TuningConstant045 = 0.3f;

        public const float TuningConstant046 = 0.3f;

        public const int TuningConstant047 = 4;

        public const float TuningConstant048 = 0.5f;

        public const float TuningConstant049 = 0.5f;

        public const float TuningConstant050 = 0.9f;

        public const float TuningConstant051 = 0.5f;

        public const float TuningConstant052 = 0.1f;

        public const float TuningConstant053 = 0.1f;

        public const float TuningConstant054 = 0.4f;

        public const int TuningConstant055 = 5;

        public const float TuningConstant056 = 0.6f;

        public const float TuningConstant057 = 0.2f;

        public const float TuningConstant058 = 0.4f;

        public const float TuningConstant059 = 200f;

        public const int TuningConstant060 = 5;

        public const float TuningConstant061 = 0.15f;

        public const int TuningConstant062 = 4;

        public const float TuningConstant063 = 0.2f;

        public const float TuningConstant064 = 0.25f;

        public const float TuningConstant065 = 0.1f;

        public const float TuningConstant066 = 0.5f;

        public const float TuningConstant067 = 0.2f;

        public const float TuningConstant068 = 0.15f;

        public const float TuningConstant069 = 2f;

        public const float TuningConstant070 = 0.3f;

        public const int TuningConstant071 = 10;

        public const float TuningConstant072 = 0.03f;

        public const float TuningConstant073 = 0.2f;

        public const float TuningConstant074 = 1.5f;

        public const float TuningConstant075 = 0.3f;

        public const float TuningConstant076 = 0.25f;

        public const float TuningConstant077 = 0.5f;

        public const float TuningConstant078 = 1.0472f;

        public const int TuningConstant079 = 3;

        public const int TuningConstant080 = 3;

        public const float TuningConstant081 = 0.8f;

        public const float TuningConstant082 = 700f;

        public const int TuningConstant083 = 8;

        public const float TuningConstant084 = 1000f;

        public const float TuningConstant085 = 260f;

        public const float TuningConstant086 = 0.2f;

        public const float TuningConstant087 = 1000f;

        public const float TuningConstant088 = 1f;

        public const float TuningConstant089 = 0.5f;

        public const float TuningConstant090 = 240f;

        public const int TuningConstant091 = 5;

        public const float TuningConstant092 = 1000f;

        public const float TuningConstant093 = 0.6f;

        public const float TuningConstant094 = 0.05f;

        public const int TuningConstant095 = 10;

        public const float TuningConstant096 = 1000f;

        public const float TuningConstant097 = 0.5f;

        public const float TuningConstant098 = 1f;

        public const float TuningConstant099 = 0.15f;

        public const float TuningConstant100 = 0.8f;

        public const float TuningConstant101 = 0.3f;

        public const float TuningConstant102 = 0.10f;

        public const float TuningConstant103 = 0.3f;

        public const float TuningConstant104 = 0.4f;

        public const float TuningConstant105 = 600f;

        public const float TuningConstant106 = 8f;

        public const float TuningConstant107 = 0.25f;

        public const float TuningConstant108 = 0.2f;

        public const float TuningConstant109 = 0.5f;

        public const float TuningConstant110 = 0.5f;

        public const float TuningConstant111 = 0.08f;

        public const int TuningConstant112 = 25;

        public const float TuningConstant113 = 1f;

        public const float TuningConstant114 = 0.25f;

        public const float TuningConstant115 = 0.3f;

        /// <summary>
        /// Evaluates to 1.5f.
        /// </summary>
        public const float TuningConstant116 = 3f / 2f;

        public const float TuningConstant117 = 0.4f;

        /// <summary>
        /// Evaluates to 0.2f.
        /// </summary>
        public const float TuningConstant118 = 12f / 60f;

        public const float TuningConstant119 = 0.06f;

        public const float TuningConstant120 = 0.6f;

        public const float TuningConstant121 = 0.01f;

        public const float TuningConstant122 = 260f;

        public const float TuningConstant123 = 0.10f;

        public const float TuningConstant124 = 0.15f;

        public const float TuningConstant125 = 0.01f;

        public const float TuningConstant126 = 0.5f;

        public const float TuningConstant127 = 300f;

        public const float TuningConstant128 = 0.5f;

        public const float TuningConstant129 = 6f;

        public const float TuningConstant130 = 0.5f;

        public const float TuningConstant131 = 0.2f;

        public const float TuningConstant132 = 0.4f;

        public const float TuningConstant133 = 4f;

        public const float TuningConstant134 = 40f;

        public const float TuningConstant135 = 0.03f;

        public const int TuningConstant136 = 10;

        public const float TuningConstant137 = 3f;

        public const float TuningConstant138 = 0.3f;

        public const float TuningConstant139 = 0.2f;

        public const float TuningConstant140 = 0.02f;

        public const float TuningConstant141 = 0.05f;

        public const float TuningConstant142 = 0.4f;

        public const float TuningConstant143 = 0.01f;

        public const float TuningConstant144 = 0.8f;

        public const float TuningConstant145 = 150f;

        public const float TuningConstant146 = 0.6f;

        public const float TuningConstant147 = 0.6f;

        public const float TuningConstant148 = 3f;

        public const float TuningConstant149 = 120f;

        public const float TuningConstant150 = 180f;

        public const float TuningConstant151 = 0.4f;

        public const float TuningConstant152 = 3f;

        public const float TuningConstant153 = 0.5f;

        public const float TuningConstant154 = 0.9f;

        /// <summary>
        /// Declared long because 2^32 exceeds int.MaxValue. The next two are 2^33 and 3 × 2^32, so
        /// the three are successive multiples of 2^32.
        /// </summary>
        public const long TuningConstant155 = 4294967296L;

        public const long TuningConstant156 = 8589934592L;

        public const long TuningConstant157 = 12884901888L;


        public static bool IsStandardTrait(ItemTrait trait)
        {
            // Relies on the order in which ItemTrait members are declared: any value declared from
            // PrismHousing through WarlordsStandard counts, so a new member inserted inside that
            // span becomes standard. Capstone traits also count as standard, and GetTraitColor
            // depends on that.
            return trait >= ItemTrait.PrismHousing && trait <= ItemTrait.WarlordsStandard || TraitUtility.IsCapstoneTrait(trait);
        }


        public static bool IsPassiveTrait(ItemTrait trait)
        {
            // Range test on declaration order, like IsStandardTrait. A member added between Banner
            // and WarlordsStandard becomes passive.
            return trait >= ItemTrait.Banner && trait <= ItemTrait.WarlordsStandard;
        }


        public static bool IsEnhancedTrait(ItemTrait trait)
        {
            // Three separate declaration-order spans. Values between or outside the spans are not
            // enhanced. PackLeader ends the third span and is also named in IsCapstoneTrait, so it
            // passes both tests.
            return (trait >= ItemTrait.ChainReaction && trait <= ItemTrait.TimeDilation) || (trait >= ItemTrait.BountyHunter && trait <= ItemTrait.Quickening) || (trait >= ItemTrait.FamiliarBond && trait <= ItemTrait.PackLeader);
        }


        public static bool IsCapstoneTrait(ItemTrait trait)
        {
            // Two spans plus three single values checked by equality, so LimitBreak, Overclock and
            // PackLeader count as capstone wherever they sit in the enum.
            return (trait >= ItemTrait.TimeLoop && trait <= ItemTrait.Phylactery) || (trait >= ItemTrait.AvatarOfWrath && trait <= ItemTrait.TwinnedFate) || trait == ItemTrait.LimitBreak || trait == ItemTrait.Overclock || trait == ItemTrait.PackLeader;
        }


        public static bool IsCursedTrait(ItemTrait trait)
        {
            // Declaration-order range from LongShot through LingeringArrows. Reordering the enum
            // changes which traits count as cursed.
            return trait >= ItemTrait.LongShot && trait <= ItemTrait.LingeringArrows;
        }


        public static bool IsTriggerTrait(ItemTrait trait)
        {
            // An explicit list rather than a range, so reordering ItemTrait does not change the
            // result. Any trait not named here, including newly added ones, returns false.
            switch (trait)
            {
                case ItemTrait.FirstStrike:
                case ItemTrait.RhythmCrit:
                case ItemTrait.HeavyBlow:
                case ItemTrait.WarmUp:
                case ItemTrait.Execute:
                case ItemTrait.OverkillSplash:
                case ItemTrait.LastStand:
                case ItemTrait.TitansResolve:
                case ItemTrait.Bully:
                case ItemTrait.Ricochet:
                case ItemTrait.CullTheWeak:
                case ItemTrait.Conductor:
                    return true;
            }
            return false;
        }


        public static string GetTraitName(ItemTrait trait)
        {
            // Each case maps one trait to its own StringTable accessor. A trait without a case,
            // such as ItemTrait.None or a newly added member, falls to the default accessor, so a
            // new trait needs a case here and another in GetTraitDescription.
            switch (trait)
            {
                case ItemTrait.FirstStrike: return StringTable.Zg();
                case ItemTrait.RhythmCrit: return StringTable.ZH();
                case ItemTrait.HeavyBlow: return StringTable.Zh();
                case ItemTrait.WarmUp: return StringTable.ZI();
                case ItemTrait.Execute: return StringTable.aX();
                case ItemTrait.OverkillSplash: return StringTable.Zi();
                case ItemTrait.LastStand: return StringTable.ZJ();
                case ItemTrait.PyromancersBand: return StringTable.Zj();
                case ItemTrait.VampiricEdge: return StringTable.ZK();
                case ItemTrait.TitansResolve: return StringTable.Zk();
                case ItemTrait.GlassCannon: return StringTable.ZL();
                case ItemTrait.Bully: return StringTable.Zl();
                case ItemTrait.Ricochet: return StringTable.ZM();
                case ItemTrait.CullTheWeak: return StringTable.Zm();
                case ItemTrait.ChainReaction: return StringTable.Uy();
                case ItemTrait.StormCaller: return StringTable.ZN();
                case ItemTrait.FrostbiteEdge: return StringTable.Uv();
                case ItemTrait.PiercingShots: return StringTable.Ub();
                case ItemTrait.TwinStrike: return StringTable.sf();
                case ItemTrait.ExecutionersMark: return StringTable.sL();
                case ItemTrait.Overflow: return StringTable.ti();
                case ItemTrait.Spellblade: return StringTable.Zn();
                case ItemTrait.WideCast: return StringTable.th();
                case ItemTrait.Afterimage: return StringTable.ZO();
                case ItemTrait.PhaseCloak: return StringTable.uO();
                case ItemTrait.SecondSkin: return StringTable.sO();
                case ItemTrait.AdrenalSurge: return StringTable.uc();
                case ItemTrait.Unyielding: return StringTable.sS();
                case ItemTrait.Cleave: return StringTable.@as();
                case ItemTrait.Volley: return StringTable.Uk();
                case ItemTrait.BouncingBolts: return StringTable.ub();
                case ItemTrait.SeismicSteps: return StringTable.Zo();
                case ItemTrait.MarkOfTheHunt: return StringTable.UG();
                case ItemTrait.Combustion: return StringTable.tD();
                case ItemTrait.Shatter: return StringTable.UX();
                case ItemTrait.StaticField: return StringTable.uA();
                case ItemTrait.Corrosion: return StringTable.ZP();
                case ItemTrait.DoubleDash: return StringTable.UP();
                case ItemTrait.NovaDash: return StringTable.Uq();
                case ItemTrait.Aftershock: return StringTable.tf();
                case ItemTrait.CooldownCascade: return StringTable.tj();
                case ItemTrait.EmpoweredCasting: return StringTable.tL();
                case ItemTrait.DodgeRoll: return StringTable.Zp();
                case ItemTrait.TimeDilation: return StringTable.tU();
                case ItemTrait.Banner: return StringTable.ZQ();
                case ItemTrait.Beacon: return StringTable.Zq();
                case ItemTrait.Quartermaster: return StringTable.ZR();
                case ItemTrait.Drillmaster: return StringTable.Zr();
                case ItemTrait.PrismHousing: return StringTable.ZS();
                case ItemTrait.CloningVat: return StringTable.Zs();
                case ItemTrait.FoundationStone: return StringTable.ZT();
                case ItemTrait.DynamicPower: return StringTable.Zt();
                case ItemTrait.WarlordsStandard: return StringTable.ZU();
                case ItemTrait.BountyHunter: return StringTable.Zu();
                case ItemTrait.Haggler: return StringTable.ZV();
                case ItemTrait.SecondWind: return StringTable.Zv();
                case ItemTrait.CurseEater: return StringTable.ZW();
                case ItemTrait.SoulSiphon: return StringTable.Zw();
                case ItemTrait.MerchantsLuck: return StringTable.ZX();
                case ItemTrait.KitBag: return StringTable.Zx();
                case ItemTrait.BulwarkStance: return StringTable.sq();
                case ItemTrait.Momentum: return StringTable.ZY();
                case ItemTrait.CenterStage: return StringTable.Zy();
                case ItemTrait.Lavawalker: return StringTable.ZZ();
                case ItemTrait.BulletWard: return StringTable.Zz();
                case ItemTrait.CleansingFire: return StringTable.zA();
                case ItemTrait.IronWill: return StringTable.za();
                case ItemTrait.HexReflection: return StringTable.zB();
                case ItemTrait.Graze: return StringTable.zb();
                case ItemTrait.Thornmail: return StringTable.zC();
                case ItemTrait.Overheal: return StringTable.zc();
                case ItemTrait.Bloodpact: return StringTable.zD();
                case ItemTrait.ArmorShred: return StringTable.zd();
                case ItemTrait.LongShot: return StringTable.zE();
                case ItemTrait.PointBlank: return StringTable.ze();
                case ItemTrait.Boomerang: return StringTable.zF();
                case ItemTrait.LingeringArrows: return StringTable.zf();
                case ItemTrait.TimeLoop: return StringTable.zG();
                case ItemTrait.MirrorForge: return StringTable.zg();
                case ItemTrait.BulletTime: return StringTable.zH();
                case ItemTrait.TyrantsFocus: return StringTable.zh();
                case ItemTrait.EchoCrown: return StringTable.zI();
                case ItemTrait.StormcallersVerdict: return StringTable.zi();
                case ItemTrait.GreedyHands: return StringTable.zJ();
                case ItemTrait.ZealotsTongue: return StringTable.zj();
                case ItemTrait.GodslayersReach: return StringTable.zK();
                case ItemTrait.ArchmagesPact: return StringTable.zk();
                case ItemTrait.BlinkLord: return StringTable.zL();
                case ItemTrait.Singularity: return StringTable.zl();
                case ItemTrait.Phylactery: return StringTable.zM();
                case ItemTrait.MoonlitWard: return StringTable.zm();
                case ItemTrait.MonsterEdge: return StringTable.zN();
                case ItemTrait.AvatarOfWrath: return StringTable.zn();
                case ItemTrait.CrystalShielding: return StringTable.zO();
                case ItemTrait.Towermancer: return StringTable.zo();
                case ItemTrait.HeartOfTheSpire: return StringTable.zP();
                case ItemTrait.Crownbane: return StringTable.zp();
                case ItemTrait.CriticalMass: return StringTable.zQ();
                case ItemTrait.TwinnedFate: return StringTable.zq();
                case ItemTrait.Shatterpoint: return StringTable.zR();
                case ItemTrait.RedHarvest: return StringTable.zr();
                case ItemTrait.BloodFrenzy: return StringTable.WR();
                case ItemTrait.LimitBreak: return StringTable.zS();
                case ItemTrait.Overclock: return StringTable.zs();
                case ItemTrait.DoubleTime: return StringTable.zT();
                case ItemTrait.Windborne: return StringTable.zt();
                case ItemTrait.Quickening: return StringTable.zU();
                case ItemTrait.Conductor: return StringTable.zu();
                case ItemTrait.FamiliarBond: return StringTable.zV();
                case ItemTrait.ElementalAttunement: return StringTable.zv();
                case ItemTrait.Hexbound: return StringTable.zW();
                case ItemTrait.LastRites: return StringTable.zw();
                case ItemTrait.PackLeader: return StringTable.zX();
                default: return StringTable.t();
            }
        }


        public static string GetTraitDescription(ItemTrait trait)
        {
            // Covers the same traits as GetTraitName through separate accessors. Keep the two
            // switches in step: a trait missing here shows the default text even when its name
            // resolves.
            switch (trait)
            {
                case ItemTrait.FirstStrike: return StringTable.zx();
                case ItemTrait.RhythmCrit: return StringTable.zY();
                case ItemTrait.HeavyBlow: return StringTable.zy();
                case ItemTrait.WarmUp: return StringTable.zZ();
                case ItemTrait.Execute: return StringTable.zz();
                case ItemTrait.OverkillSplash: return StringTable.aAA();
                case ItemTrait.LastStand: return StringTable.aAa();
                case ItemTrait.PyromancersBand: return StringTable.aAB();
                case ItemTrait.VampiricEdge: return StringTable.aAb();
                case ItemTrait.TitansResolve: return StringTable.aAC();
                case ItemTrait.GlassCannon: return StringTable.aAc();
                case ItemTrait.Bully: return StringTable.aAD();
                case ItemTrait.Ricochet: return StringTable.aAd();
                case ItemTrait.CullTheWeak: return StringTable.aAE();
                case ItemTrait.ChainReaction: return StringTable.aAe();
                case ItemTrait.StormCaller: return StringTable.aAF();
                case ItemTrait.FrostbiteEdge: return StringTable.aAf();
                case ItemTrait.PiercingShots: return StringTable.aAG();
                case ItemTrait.TwinStrike: return StringTable.aAg();
                case ItemTrait.ExecutionersMark: return StringTable.aAH();
                case ItemTrait.Overflow: return StringTable.aAh();
                case ItemTrait.Spellblade: return StringTable.aAI();
                case ItemTrait.WideCast: return StringTable.aAi();
                case ItemTrait.Afterimage: return StringTable.aAJ();
                case ItemTrait.PhaseCloak: return StringTable.aAj();
                case ItemTrait.SecondSkin: return StringTable.aAK();
                case ItemTrait.AdrenalSurge: return StringTable.aAk();
                case ItemTrait.Unyielding: return StringTable.aAL();
                case ItemTrait.Cleave: return StringTable.aAl();
                case ItemTrait.Volley: return StringTable.aAM();
                case ItemTrait.BouncingBolts: return StringTable.aAm();
                case ItemTrait.SeismicSteps: return StringTable.aAN();
                case ItemTrait.MarkOfTheHunt: return StringTable.aAn();
                case ItemTrait.Combustion: return StringTable.aAO();
                case ItemTrait.Shatter: return StringTable.aAo();
                case ItemTrait.StaticField: return StringTable.aAP();
                case ItemTrait.Corrosion: return StringTable.aAp();
                case ItemTrait.DoubleDash: return StringTable.aAQ();
                case ItemTrait.NovaDash: return StringTable.aAq();
                case ItemTrait.Aftershock: return StringTable.aAR();
                case ItemTrait.CooldownCascade: return StringTable.aAr();
                case ItemTrait.EmpoweredCasting: return StringTable.aAS();
                case ItemTrait.DodgeRoll: return StringTable.aAs();
                case ItemTrait.TimeDilation: return StringTable.aAT();
                case ItemTrait.Banner: return StringTable.aAt();
                case ItemTrait.Beacon: return StringTable.aAU();
                case ItemTrait.Quartermaster: return StringTable.aAu();
                case ItemTrait.Drillmaster: return StringTable.aAV();
                case ItemTrait.PrismHousing: return StringTable.aAv();
                case ItemTrait.CloningVat: return StringTable.aAW();
                case ItemTrait.FoundationStone: return StringTable.aAw();
                case ItemTrait.DynamicPower: return StringTable.aAX();
                case ItemTrait.WarlordsStandard: return StringTable.aAx();
                case ItemTrait.BountyHunter: return StringTable.aAY();
                case ItemTrait.Haggler: return StringTable.aAy();
                case ItemTrait.SecondWind: return StringTable.aAZ();
                case ItemTrait.CurseEater: return StringTable.aAz();
                case ItemTrait.SoulSiphon: return StringTable.aaA();
                case ItemTrait.MerchantsLuck: return StringTable.aaa();
                case ItemTrait.KitBag: return StringTable.aaB();
                case ItemTrait.BulwarkStance: return StringTable.aab();
                case ItemTrait.Momentum: return StringTable.aaC();
                case ItemTrait.CenterStage: return StringTable.aac();
                case ItemTrait.Lavawalker: return StringTable.aaD();
                case ItemTrait.BulletWard: return StringTable.aad();
                case ItemTrait.CleansingFire: return StringTable.aaE();
                case ItemTrait.IronWill: return StringTable.aae();
                case ItemTrait.HexReflection: return StringTable.aaF();
                case ItemTrait.Graze: return StringTable.aaf();
                case ItemTrait.Thornmail: return StringTable.aaG();
                case ItemTrait.Overheal: return StringTable.aag();
                case ItemTrait.Bloodpact: return StringTable.aaH();
                case ItemTrait.ArmorShred: return StringTable.aah();
                case ItemTrait.LongShot: return StringTable.aaI();
                case ItemTrait.PointBlank: return StringTable.aai();
                case ItemTrait.Boomerang: return StringTable.aaJ();
                case ItemTrait.LingeringArrows: return StringTable.aaj();
                case ItemTrait.TimeLoop: return StringTable.aaK();
                case ItemTrait.MirrorForge: return StringTable.aak();
                case ItemTrait.Singularity: return StringTable.aaL();
                case ItemTrait.Phylactery: return StringTable.aal();
                case ItemTrait.BulletTime: return StringTable.aaM();
                case ItemTrait.TyrantsFocus: return StringTable.aam();
                case ItemTrait.EchoCrown: return StringTable.aaN();
                case ItemTrait.StormcallersVerdict: return StringTable.aan();
                case ItemTrait.GreedyHands: return StringTable.aaO();
                case ItemTrait.ZealotsTongue: return StringTable.aao();
                case ItemTrait.GodslayersReach: return StringTable.aaP();
                case ItemTrait.ArchmagesPact: return StringTable.aap();
                case ItemTrait.BlinkLord: return StringTable.aaQ();
                case ItemTrait.MoonlitWard: return StringTable.aaq();
                case ItemTrait.MonsterEdge: return StringTable.aaR();
                case ItemTrait.AvatarOfWrath: return StringTable.aar();
                case ItemTrait.CrystalShielding: return StringTable.aaS();
                case ItemTrait.Towermancer: return StringTable.aas();
                case ItemTrait.HeartOfTheSpire: return StringTable.aaT();
                case ItemTrait.Crownbane: return StringTable.aat();
                case ItemTrait.CriticalMass: return StringTable.aaU();
                case ItemTrait.TwinnedFate: return StringTable.aau();
                case ItemTrait.Shatterpoint: return StringTable.aaV();
                case ItemTrait.RedHarvest: return StringTable.aav();
                case ItemTrait.BloodFrenzy: return StringTable.aaW();
                case ItemTrait.LimitBreak: return StringTable.aaw();
                case ItemTrait.Overclock: return StringTable.aaX();
                case ItemTrait.DoubleTime: return StringTable.aax();
                case ItemTrait.Windborne: return StringTable.aaY();
                case ItemTrait.Quickening: return StringTable.aay();
                case ItemTrait.Conductor: return StringTable.aaZ();
                case ItemTrait.FamiliarBond: return StringTable.aaz();
                case ItemTrait.ElementalAttunement: return StringTable.aBA();
                case ItemTrait.Hexbound: return StringTable.aBa();
                case ItemTrait.LastRites: return StringTable.aBB();
                case ItemTrait.PackLeader: return StringTable.aBb();
                default: return StringTable.t();
            }
        }


        public static Color GetTraitColor(ItemTrait trait)
        {
            // Order matters here. IsStandardTrait includes capstones, so PackLeader, which also
            // passes IsEnhancedTrait, gets (255, 200, 60). Swapping the first two checks would
            // turn it (200, 140, 255).
            if (TraitUtility.IsStandardTrait(trait))
            {
                return new Color(255, 200, 60);
            }
            if (TraitUtility.IsEnhancedTrait(trait))
            {
                return new Color(200, 140, 255);
            }
            // Fallback colour for everything else, including ItemTrait.None and any trait that
            // passes neither the standard test nor the enhanced test.
            return new Color(140, 220, 255);
        }

        /// <summary>
        /// Pool of 19 traits. RollTrait uses it for every non-GODLY item, and RollTraitWithChance
        /// uses it when no capstone pool is active. It holds every CoreTraits entry plus Banner,
        /// Beacon, Quartermaster and Drillmaster.
        /// </summary>
        private static readonly ItemTrait[] CommonTraits = new ItemTrait[] {
            ItemTrait.FirstStrike, ItemTrait.RhythmCrit, ItemTrait.HeavyBlow, ItemTrait.WarmUp, ItemTrait.Execute, ItemTrait.OverkillSplash, ItemTrait.LastStand, ItemTrait.PyromancersBand, ItemTrait.VampiricEdge, ItemTrait.TitansResolve, ItemTrait.GlassCannon, ItemTrait.Banner, ItemTrait.Beacon, ItemTrait.Quartermaster, ItemTrait.Bully, ItemTrait.Ricochet, ItemTrait.CullTheWeak, ItemTrait.Drillmaster, ItemTrait.Conductor,
        };

        /// <summary>
        /// Returns the five-entry GodlyTraitPool array itself, typed as IReadOnlyList, so each call
        /// hands back the same instance rather than building a new list.
        /// </summary>
        public static IReadOnlyList<ItemTrait> GetGodlyTraits()
        {
            return GodlyTraitPool;
        }
        /// <summary>
        /// Pool of 66 traits. When a capstone pool is active, RollTraitWithChance draws from it for
        /// half of the successful non-godly rolls, so each entry has a 1 in 66 chance within that
        /// half. ValidateTrait accepts these traits for any rarity declared at or after RARE.
        /// </summary>
        private static readonly ItemTrait[] EnhancedTraits = new ItemTrait[] {
            ItemTrait.ChainReaction, ItemTrait.StormCaller, ItemTrait.FrostbiteEdge, ItemTrait.PiercingShots, ItemTrait.TwinStrike, ItemTrait.ExecutionersMark, ItemTrait.Overflow, ItemTrait.Spellblade, ItemTrait.WideCast, ItemTrait.Afterimage, ItemTrait.PhaseCloak, ItemTrait.SecondSkin, ItemTrait.AdrenalSurge, ItemTrait.Unyielding, ItemTrait.Cleave, ItemTrait.Volley, ItemTrait.BouncingBolts, ItemTrait.SeismicSteps, ItemTrait.MarkOfTheHunt, ItemTrait.Combustion, ItemTrait.Shatter, ItemTrait.StaticField, ItemTrait.Corrosion, ItemTrait.DoubleDash, ItemTrait.NovaDash, ItemTrait.Aftershock, ItemTrait.CooldownCascade, ItemTrait.EmpoweredCasting, ItemTrait.DodgeRoll, ItemTrait.TimeDilation, ItemTrait.BountyHunter, ItemTrait.Haggler, ItemTrait.SecondWind, ItemTrait.CurseEater, ItemTrait.SoulSiphon, ItemTrait.MerchantsLuck, ItemTrait.KitBag, ItemTrait.BulwarkStance, ItemTrait.Momentum, ItemTrait.CenterStage, ItemTrait.Lavawalker, ItemTrait.BulletWard, ItemTrait.CleansingFire, ItemTrait.IronWill, ItemTrait.HexReflection, ItemTrait.Graze, ItemTrait.Thornmail, ItemTrait.Overheal, ItemTrait.Bloodpact, ItemTrait.ArmorShred, ItemTrait.LongShot, ItemTrait.PointBlank, ItemTrait.Boomerang, ItemTrait.LingeringArrows, ItemTrait.MoonlitWard, ItemTrait.MonsterEdge, ItemTrait.Shatterpoint, ItemTrait.RedHarvest, ItemTrait.BloodFrenzy, ItemTrait.DoubleTime, ItemTrait.Windborne, ItemTrait.Quickening, ItemTrait.FamiliarBond, ItemTrait.ElementalAttunement, ItemTrait.Hexbound, ItemTrait.LastRites,
        };

        /// <summary>
        /// A 15-trait subset of CommonTraits, without Banner, Beacon, Quartermaster and
        /// Drillmaster. RollTraitWithChance uses it in place of CommonTraits for the other half of
        /// successful non-godly rolls when a capstone pool is active.
        /// </summary>
        private static readonly ItemTrait[] CoreTraits = new ItemTrait[] {
            ItemTrait.FirstStrike, ItemTrait.RhythmCrit, ItemTrait.HeavyBlow, ItemTrait.WarmUp, ItemTrait.Execute, ItemTrait.OverkillSplash, ItemTrait.LastStand, ItemTrait.PyromancersBand, ItemTrait.VampiricEdge, ItemTrait.TitansResolve, ItemTrait.GlassCannon, ItemTrait.Bully, ItemTrait.Ricochet, ItemTrait.CullTheWeak, ItemTrait.Conductor,
        };

        /// <summary>
        /// Five traits. RollTrait offers them to GODLY items, and RollTraitWithChance offers them
        /// to GODLY or CURSED items when no capstone pool is active. ValidateTrait keeps them only
        /// on GODLY or CURSED items.
        /// </summary>
        private static readonly ItemTrait[] GodlyTraitPool = new ItemTrait[] {
            ItemTrait.PrismHousing, ItemTrait.CloningVat, ItemTrait.FoundationStone, ItemTrait.DynamicPower, ItemTrait.WarlordsStandard,
        };

        /// <summary>
        /// Pool of 23 traits that replaces GodlyTraitPool for GODLY and CURSED rolls when the
        /// session has an active layout. ValidateTrait treats membership here the same as
        /// membership in GodlyTraitPool.
        /// </summary>
        private static readonly ItemTrait[] CapstoneTraits = new ItemTrait[] {
            ItemTrait.TimeLoop, ItemTrait.MirrorForge, ItemTrait.Singularity, ItemTrait.Phylactery, ItemTrait.BulletTime, ItemTrait.TyrantsFocus, ItemTrait.EchoCrown, ItemTrait.StormcallersVerdict, ItemTrait.GreedyHands, ItemTrait.ZealotsTongue, ItemTrait.GodslayersReach, ItemTrait.ArchmagesPact, ItemTrait.BlinkLord, ItemTrait.AvatarOfWrath, ItemTrait.CrystalShielding, ItemTrait.Towermancer, ItemTrait.HeartOfTheSpire, ItemTrait.Crownbane, ItemTrait.CriticalMass, ItemTrait.TwinnedFate, ItemTrait.LimitBreak, ItemTrait.Overclock, ItemTrait.PackLeader,
        };

        /// <summary>
        /// Never returns ItemTrait.None and ignores the session. GODLY draws one of the 5 godly
        /// traits; every other rarity, CURSED included, draws one of the 19 common traits. Each
        /// call consumes exactly one Random draw.
        /// </summary>
        public static ItemTrait RollTrait(rarity itemRarity, Random random)
        {
            if (itemRarity == rarity.GODLY) return GodlyTraitPool[random.Next(GodlyTraitPool.Length)];

            return CommonTraits[random.Next(CommonTraits.Length)];
        }

        public static ItemTrait RollTraitWithChance(rarity itemRarity, Random random)
        {
            // When there is no session, or HasActiveLayout() is false, the capstone-era pools are skipped and
            // the older common and godly pools are used.
            bool hasCapstonePool = GameSession.GetInstance()?.HasActiveLayout() ?? false;
            // GODLY and CURSED skip the chance roll and always get a trait. With a seeded Random,
            // the number of draws differs by branch (one here, up to three below), so changing
            // this order changes which traits a given seed produces.
            if (itemRarity == rarity.GODLY || itemRarity == rarity.CURSED)
            {
                // With a capstone pool, each of the 23 capstone traits has a 1 in 23 chance.
                // Without one, each of the 5 godly traits has a 1 in 5 chance.
                return hasCapstonePool ? CapstoneTraits[random.Next(CapstoneTraits.Length)] : GodlyTraitPool[random.Next(GodlyTraitPool.Length)];
            }
            // Trait chance by rarity: RARE 0.35, MYTHIC 0.75, LEGENDARY 1.0, and 0.0 for every
            // other rarity.
            double chance = itemRarity == rarity.RARE ? 0.35 : itemRarity == rarity.MYTHIC ? 0.75 : itemRarity == rarity.LEGENDARY ? 1.0 : 0.0;
            // NextDouble returns a value in [0, 1), so a chance of 1.0 always passes and 0.0
            // always yields None. For example, a MYTHIC item that draws 0.6 is below 0.75, so it
            // goes on to pick a trait.
            if (random.NextDouble() >= chance) return ItemTrait.None;
            // With a capstone pool, a successful roll splits evenly between the two pools. For
            // MYTHIC each path has probability 0.75 × 0.5 = 0.375, so any single enhanced trait
            // comes up about 0.375 / 66 ≈ 0.0057 of the time.
            if (hasCapstonePool && random.NextDouble() < 0.5) return EnhancedTraits[random.Next(EnhancedTraits.Length)];
            // Without a capstone pool there is no split draw, and the whole chance goes to the 19
            // common traits. With one, the remaining half goes to the 15 core traits.
            return hasCapstonePool ? CoreTraits[random.Next(CoreTraits.Length)] : CommonTraits[random.Next(CommonTraits.Length)];
        }

        /// <summary>
        /// Returns the trait unchanged when the rarity may carry it and ItemTrait.None otherwise.
        /// It checks pool membership only, not the session's capstone state, so capstone traits
        /// pass on GODLY and CURSED items either way.
        /// </summary>
        public static ItemTrait ValidateTrait(ItemTrait trait, rarity itemRarity)
        {
            // CURSED is treated exactly like GODLY for the two exclusive pools.
            bool godly = itemRarity == rarity.GODLY || itemRarity == rarity.CURSED;
            // Checks run from the most restricted pools down, and a trait found in a pool is
            // decided there without reaching later checks. For example, PrismHousing on a RARE
            // item returns None at this line.
            if (Array.IndexOf(GodlyTraitPool, trait) >= 0) return godly ? trait : ItemTrait.None;
            if (Array.IndexOf(CapstoneTraits, trait) >= 0) return godly ? trait : ItemTrait.None;
            // Relies on the declaration order of rarity: any rarity declared at or after RARE
            // keeps common and enhanced traits, and the others lose them. CoreTraits is a subset
            // of CommonTraits, so core traits are covered by this line.
            if (Array.IndexOf(CommonTraits, trait) >= 0) return itemRarity >= rarity.RARE ? trait : ItemTrait.None;
            if (Array.IndexOf(EnhancedTraits, trait) >= 0) return itemRarity >= rarity.RARE ? trait : ItemTrait.None;
            // A trait found in none of the checked pools, such as ItemTrait.None itself, comes
            // back as None.
            return ItemTrait.None;
        }

        public static int CountTrait(List<Items.ItemDefinition> items, ItemTrait trait)
        {
            // A null list counts as zero instead of throwing, and null entries are skipped in the
            // loop.
            if (items == null) return 0;
            int count = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i] == null) continue;
                ItemTrait current = items[i].Traits;
                // Exact equality on the single Traits value, so each item adds at most one to the
                // count.
                if (current == trait) count++;
            }
            return count;
        }

        public static bool TickThreeStack(Stats2 state, int stacks)
        {
            // Zero or negative stacks, or a null state, leave the counter untouched and report no
            // proc.
            if (stacks <= 0 || state == null) return false;
            // Uses state.Power as a call counter that increments first. Calls 1 and 2 return
            // false, and call 3 resets it to 0 and returns true. The stack count only gates the
            // check; it does not shorten the cycle.
            if (++state.Power < 3) return false;
            state.Power = 0;
            return true;
        }

        public static double TickFiveMultiplier(Stats2 state, int stacks)
        {
            // Same counting pattern as TickThreeStack, but on state.Resistance with a period of
            // five, and it returns a multiplier rather than a flag.
            if (stacks <= 0 || state == null) return 1.0;
            if (++state.Resistance < 5) return 1.0;
            state.Resistance = 0;
            // On the fifth qualifying call with stacks = 2, the multiplier is 1 + 2 × 2 = 5.0. All
            // other calls return the neutral 1.0.
            return 1.0 + (2.0 * stacks);
        }

        public static void UpdateStreak(Stats2 state, int stacks, long targetId)
        {
            if (stacks <= 0 || state == null) return;
            // state.BaseCost holds the id of the last target and state.Defense holds the streak
            // length.
            if (state.BaseCost == targetId)
            {
                // Repeat hits on the same target grow the streak by one, capped at 10. After a
                // first hit on A sets it to 1, three more hits on A give 2, 3 and 4.
                state.Defense = Math.Min(10, state.Defense + 1);
                return;
            }
            // A different target restarts the streak at 1 and becomes the tracked target, so the
            // sequence A, A, B leaves Defense at 1.
            state.BaseCost = targetId;
            state.Defense = 1;
        }

        /// <summary>
        /// Returns an additive bonus fraction. It is 0 when both stack counts are zero or below,
        /// and a null state removes only the streak part.
        /// </summary>
        public static float ComputeBonus(Stats2 state, int streakStacks, int lowHealthStacks, double healthRatio)
        {
            float bonus = 0f;
            // The streak bonus scales with both the streak length from UpdateStreak and the stack
            // count. Defense 10 with 2 stacks gives 10 × 0.05 × 2 = 1.0.
            if (streakStacks > 0 && state != null) bonus += state.Defense * 0.05f * streakStacks;
            // The low-health bonus is flat per stack and adds to the streak bonus. With Defense 4,
            // one streak stack, one low-health stack and healthRatio 0.2, the total is 0.2 + 0.5 =
            // 0.7. The float literal 0.3f is widened to double for the comparison.
            if (lowHealthStacks > 0 && healthRatio <= 0.3f) bonus += 0.50f * lowHealthStacks;
            return bonus;
        }

        /// <summary>
        /// Applies three damage increases in sequence, each computed on the damage already raised,
        /// so they compound rather than add. For example, 100 damage with one first-hit stack on a
        /// new target gives 100 + 150 = 250, then one execute stack at healthRatio 0.05 gives 250 +
        /// 250 = 500.
        /// </summary>
        public static long ApplyGrowth(long damage, int firstHitStacks, int executeStacks, int fullHealthStacks, long targetId, ref HashSet<long> hitTargets, double healthRatio)
        {
            if (firstHitStacks > 0)
            {
                // The set is created lazily and passed by ref, so the caller's variable receives
                // it and later calls can see which targets were already hit.
                if (hitTargets == null) hitTargets = new HashSet<long>();
                // HashSet.Add returns false for an id already present, so each target id gets the
                // first-hit bonus only once per set.
                if (hitTargets.Add(targetId)) damage += (long)(damage * (double)(1.5f * firstHitStacks));
            }
            // Execute adds damage × stacks once health is at or below 0.1, which doubles damage
            // with one stack. This check and the next cannot both apply, because a ratio cannot be
            // both ≤ 0.1 and ≥ 0.9.
            if (executeStacks > 0 && healthRatio <= 0.1f) damage += (long)(damage * (double)executeStacks);
            // Each full-health stack adds half the current damage, so 250 with two stacks becomes
            // 500. Casting to long drops fractions: 3 damage with one stack gains 1 rather than
            // 1.5.
            if (fullHealthStacks > 0 && healthRatio >= 0.9f) damage += (long)(damage * (double)(0.5f * fullHealthStacks));
            return damage;
        }

        public static bool TickFourStack(Stats2 state, int stacks)
        {
            if (stacks <= 0 || state == null) return false;
            // Counts on state.Vitality with a period of four. The three Tick methods use different
            // Stats2 fields, so their cycles run independently on the same object.
            if (++state.Vitality < 4) return false;
            state.Vitality = 0;
            return true;
        }

        /// <summary>
        /// Jumps damage from the origin to successive nearby enemies. Each target soaks up to its
        /// current health from the remaining pool, and the chain stops when the pool is spent, no
        /// target is in reach, or 12 jumps have happened.
        /// </summary>
        public static void ChainLightning(Enemy origin, long damage, ElementType element)
        {
            // Nothing happens for a null origin or for damage of zero or below.
            if (origin == null || damage <= 0) return;
            EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
            if (spawner == null) return;
            // GetInstance() is dereferenced directly here because the spawner check above only
            // passes when it returned a session. A null ActiveDialog means every hit is applied
            // locally.
            GameNetwork network = GameSession.GetInstance().ActiveDialog;
            // The origin starts in the struck set, so the chain never returns to it.
            HashSet<Enemy> struck = new HashSet<Enemy> { origin };
            Vector2 from = origin.Position;
            long remaining = damage;
            int jump = 0;
            // jump is incremented in the condition, so inside the body it runs from 1 to 12 and
            // the first target sees jump = 1.
            while (remaining > 0 && jump++ < 12)
            {
                // Because nearest starts at 500, only enemies strictly closer than 500 units to
                // the current point qualify.
                Enemy target = null; float nearest = 500f;
                foreach (Enemy candidate in spawner.ActiveEnemies)
                {
                    // A candidate must be non-null, pass IsAlive(), not have been struck yet, and share
                    // the origin's Lane value.
                    if (candidate == null || !candidate.IsAlive() || struck.Contains(candidate) || candidate.Lane != origin.Lane) continue;
                    float distance = Vector2.Distance(from, candidate.Position);
                    if (distance >= nearest) continue;
                    nearest = distance;
                    target = candidate;
                }
                // When no enemy is eligible, the chain ends even if damage remains.
                if (target == null) return;
                // Health is read before the hit lands, so absorbed is the target's health going
                // into this jump. Clamping it to at least 1 makes remaining fall on every jump
                // that continues.
                long absorbed = Math.Max(1L, target.get_Health());
                // When a network exists and this side is not the host, the target id and amount go
                // to network.SendItemDrop instead of TakeHit. In both paths the full remaining
                // amount is dealt, not just absorbed.
                if (network != null && !network.IsHost) { network.SendItemDrop(target.Id, remaining); }
                else target.TakeHit(remaining, element, null, false, new Color(255, 160, 60), 1f, false, null, false);
                // Each particle call is skipped when no particle system is available. The effects
                // grow with jump: the arc's last argument rises by 0.25 and the glow count by 2
                // per jump.
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                Color arcColor = new Color(255, 140, 40);
                particles?.SpawnLightningArc(from, target.Position, arcColor, 1.2f + 0.25f * jump);
                particles?.SpawnGlowingExplosionParticles(target.Position, 8 + 2 * jump, arcColor, 0.8f);
                particles?.SpawnExplosionParticles(target.Position, 6, Color.White, 0.5f);
                // The text key joins a StringTable prefix with the target id. The label is one
                // string on the first jump and, from the second jump on, a string built around the
                // jump number.
                string key = StringTable.aBC() + target.Id;
                string label = jump <= 1 ? StringTable.aBD() : StringTable.aBc() + jump + StringTable.bS();
                FloatingTextManager.Show(key, label, target.Position + new Vector2(0f, -70f), arcColor, false, false, null, false, false, 1f, false, 0f);
                // Stops once the target's health covers what is left. For example, 500 damage into
                // a 200-health enemy leaves 300; a next enemy with 400 health takes the 300 hit
                // and the chain ends there.
                if (remaining <= absorbed) return;
                // The struck target is excluded from later searches, and its position becomes the
                // point the next search measures from.
                struck.Add(target); from = target.Position; remaining -= absorbed;
            }
        }
    }
}
