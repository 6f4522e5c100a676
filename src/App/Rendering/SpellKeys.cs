/*
 * Names fixed string identifiers for each element upgrade and checks whether a building, or a
 * category id, holds one. A tag counts as owned when it is on the building itself or when the game
 * session reports it for the building's group. The id-based check asks the session only.
 */
using Core;

namespace App.Rendering
{
    internal static class SpellKeys
    {
        /// <summary>
        /// Each value is the element name, an underscore and the upgrade name. Constant names and
        /// values do not always line up: FireCrimsonInferno holds Fire_CrimsonInferno,
        /// EnergyBarrier holds Energy_EnergyBarrier and SpiritLink holds Spirit_SpiritLink. Code
        /// that compares strings must therefore go by the value.
        /// </summary>
        public const string FireCrimsonInferno = "Fire_CrimsonInferno";
        public const string FireFlameVolley = "Fire_FlameVolley";
        public const string FireSearingMark = "Fire_SearingMark";
        public const string FirePyroclasm = "Fire_Pyroclasm";
        public const string FireHeatHaze = "Fire_HeatHaze";
        public const string IceFrostbite = "Ice_Frostbite";
        public const string IceGlacialShards = "Ice_GlacialShards";
        public const string IceDeepFreeze = "Ice_DeepFreeze";
        public const string IcePermafrost = "Ice_Permafrost";
        public const string IceCrystallize = "Ice_Crystallize";
        public const string PoisonVirulentStrain = "Poison_VirulentStrain";
        public const string PoisonToxicCloud = "Poison_ToxicCloud";
        public const string PoisonContagion = "Poison_Contagion";
        public const string PoisonNecroticVenom = "Poison_NecroticVenom";
        public const string PoisonAcidicBite = "Poison_AcidicBite";
        public const string LightningChainLightning = "Lightning_ChainLightning";
        public const string LightningStaticCharge = "Lightning_StaticCharge";
        public const string LightningThunderStrike = "Lightning_ThunderStrike";
        public const string LightningVoltaicSurge = "Lightning_VoltaicSurge";
        public const string LightningStormCaller = "Lightning_StormCaller";
        public const string RadiationFallout = "Radiation_Fallout";
        public const string RadiationMutation = "Radiation_Mutation";
        public const string RadiationHalfLife = "Radiation_HalfLife";
        public const string RadiationGeigerBurst = "Radiation_GeigerBurst";
        public const string RadiationCriticalMass = "Radiation_CriticalMass";
        public const string EnergyPiercingBeam = "Energy_PiercingBeam";
        public const string EnergyOvercharge = "Energy_Overcharge";
        public const string EnergyResonance = "Energy_Resonance";
        public const string EnergyPhaseShift = "Energy_PhaseShift";
        public const string EnergyBarrier = "Energy_EnergyBarrier";
        public const string EtherealPhantomShot = "Ethereal_PhantomShot";
        public const string EtherealSoulDrain = "Ethereal_SoulDrain";
        public const string EtherealGhostform = "Ethereal_Ghostform";
        public const string EtherealSpectralEcho = "Ethereal_SpectralEcho";
        public const string EtherealWraithTouch = "Ethereal_WraithTouch";
        public const string SpiritBlessedShots = "Spirit_BlessedShots";
        public const string SpiritLink = "Spirit_SpiritLink";
        public const string SpiritHallowedAura = "Spirit_HallowedAura";
        public const string SpiritBarrier = "Spirit_SpiritBarrier";
        public const string SpiritGuardianSpirit = "Spirit_GuardianSpirit";
        public const string EarthBoulderToss = "Earth_BoulderToss";
        public const string EarthTremor = "Earth_Tremor";
        public const string EarthSeismicRoots = "Earth_SeismicRoots";
        public const string EarthPetrify = "Earth_Petrify";
        public const string EarthTectonicPlates = "Earth_TectonicPlates";
        public const string BloodHemorrhage = "Blood_Hemorrhage";
        public const string BloodVampiricStrike = "Blood_VampiricStrike";
        public const string BloodCrimsonSacrifice = "Blood_CrimsonSacrifice";
        public const string BloodBloodPact = "Blood_BloodPact";
        public const string BloodCoagulate = "Blood_Coagulate";
        public const string HolyConsecratedBolt = "Holy_ConsecratedBolt";
        public const string HolyPurifyingFlare = "Holy_PurifyingFlare";
        public const string HolySanctifiedGround = "Holy_SanctifiedGround";
        public const string HolyAegisOfLight = "Holy_AegisOfLight";
        public const string HolyDivineJudgment = "Holy_DivineJudgment";
        public const string NatureOvergrowth = "Nature_Overgrowth";
        public const string NaturePhotosynthesis = "Nature_Photosynthesis";
        public const string NatureBloom = "Nature_Bloom";
        public const string NatureSymbiosis = "Nature_Symbiosis";
        public const string NatureLifeSpring = "Nature_LifeSpring";
        /// <summary>
        /// Checks the building's own tags first and returns true as soon as one source holds
        /// upgradeKey. A match on the building skips the session lookup.
        /// </summary>
        public static bool HasSkill(Building building, string upgradeKey)
        {
            // A null building counts as not having the skill, and the session is not consulted.
            if (building == null) return false;
            // Tags may be null. In that case only the group-level check below decides.
            if (building.Tags != null && building.Tags.Contains(upgradeKey)) return true;
            var session = GameSession.GetInstance();
            // Falls back to the tags the session records for the building's Group. With no running
            // session the answer is false, even for a group that would otherwise have the tag.
            return session != null && session.HasTagInCategory(building.Group, upgradeKey);
        }
        /// <summary>
        /// This is the same group-level check as the second half of HasSkill, but it takes the
        /// category id directly, for callers that have no Building. It returns false when no
        /// session exists.
        /// </summary>
        public static bool HasSkillById(int playerHandle, string upgradeKey)
        {
            var session = GameSession.GetInstance();
            return session != null && session.HasTagInCategory(playerHandle, upgradeKey);
        }
    }
}
