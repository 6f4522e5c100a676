/*
 * Builds the elemental unlock trees shown to the player and answers name lookups for their unlock
 * keys. BuildElements creates twelve element trees of five Skill nodes each, plus an empty generic
 * tree. It takes titles, descriptions and key suffixes from StringTable and icons from the
 * session's texture store. TryResolveSpell calls BuildElements once, on first use, and caches a
 * map from each unlock key, with the StringTable.ElementTree_Key_ prefix removed, to its title and
 * tree element. Every later lookup reads only that cache.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using Core;
using App.Strings;

namespace App.Rendering
{
    /// <summary>
    /// Apart from the lookup cache, the class keeps no state, and it does not hold on to the trees
    /// it builds.
    /// </summary>
    internal static class SpellCatalog
    {
        /// <summary>
        /// This price is given to every node that AddTree creates, so all catalog nodes cost the
        /// same.
        /// </summary>
        private const int UnlockCost = 50;

        /// <summary>
        /// Null until the first TryResolveSpell call, then filled once and never rebuilt. Titles
        /// and elements captured at that moment stay in effect for the rest of the process.
        /// </summary>
        private static Dictionary<string, (string Name, ElementType Element)> _keyOverrideLookup;

        /// <summary>
        /// Returns true with the node title and its tree's element when key matches a stripped
        /// unlock key. Otherwise it returns false, echoes key back as displayName and reports
        /// ElementType.None, so callers can show the raw key without a null check. key must not be
        /// null, because Dictionary.TryGetValue throws on a null key.
        /// </summary>
        public static bool TryResolveSpell(string key, out string displayName, out ElementType nodeElement)
        {
            // The map is built in a local and assigned only at the end. If BuildElements throws,
            // the field stays null and the next call tries again.
            if (_keyOverrideLookup == null)
            {
                var lookup = new Dictionary<string, (string Name, ElementType Element)>();
                foreach (var tree in BuildElements())
                {
                    foreach (var node in tree.Elements)
                    {
                        // Nodes without an unlock key, and keys lacking the expected prefix, are
                        // left out of the map. Both checks must come before Substring, which would
                        // otherwise cut the wrong text or throw on a string shorter than the
                        // prefix.
                        if (string.IsNullOrEmpty(node.UnlockKey)) continue;
                        if (!node.UnlockKey.StartsWith(StringTable.ElementTree_Key_)) continue;
                        // For a node that AddTree built from suffix S, UnlockKey is the prefix
                        // plus S, so rest is exactly S again. The map is therefore keyed by the
                        // same suffixes that BuildElements passes in from StringTable.
                        var rest = node.UnlockKey.Substring(StringTable.ElementTree_Key_.Length);
                        // This uses indexer assignment, not Add. If two nodes share a suffix, the
                        // later tree's title and element replace the earlier ones instead of
                        // throwing. Trees are visited in BuildElements order, fire first and
                        // nature last.
                        lookup[rest] = (node.Title, tree.ElementKind);
                    }
                }
                _keyOverrideLookup = lookup;
            }

            // A hit returns the cached title and the element of the tree the node came from, not
            // the node's own Element field. The two match for every node AddTree builds.
            if (_keyOverrideLookup.TryGetValue(key, out var info))
            {
                displayName = info.Name;
                nodeElement = info.Element;
                return true;
            }

            displayName = key;
            nodeElement = ElementType.None;
            return false;
        }

        /// <summary>
        /// Returns a new list with new Skill objects on every call, so levels raised on one result
        /// are not seen in another. The list order is fire, ice, poison, lightning, radiation,
        /// energy, ethereal, spirit, earth, blood, holy, nature, then the generic tree.
        /// </summary>
        public static List<TutorialTarget> BuildElements()
        {
            // The session may be absent. In that case atlasStore is null, every atlas argument
            // below becomes null, and AddTree falls back to its own texture lookup, which is also
            // null without a session, so the icons end up null.
            var atlasStore = GameSession.GetInstance()?.textures;
            var list = new List<TutorialTarget>();
            // Each call passes one tree's display name, its element, that element's texture and
            // five tuples of key suffix, title and description. The tuple order becomes the node
            // order inside the tree.
            AddTree(list, StringTable.ElementTree_Tree_Fire, ElementType.Fire, atlasStore?.GetTextureByElement(ElementType.Fire), new[]
            {
                (StringTable.ElementTree_Fire_Inferno, StringTable.ElementTree_Fire_Inferno_Title, StringTable.ElementTree_Fire_Inferno_Desc),
                (StringTable.ElementTree_Fire_FlameVolley, StringTable.ElementTree_Fire_FlameVolley_Title, StringTable.ElementTree_Fire_FlameVolley_Desc),
                (StringTable.ElementTree_Fire_SearingMark, StringTable.ElementTree_Fire_SearingMark_Title, StringTable.ElementTree_Fire_SearingMark_Desc),
                (StringTable.ElementTree_Fire_Pyroclasm, StringTable.ElementTree_Fire_Pyroclasm_Title, StringTable.ElementTree_Fire_Pyroclasm_Desc),
                (StringTable.ElementTree_Fire_HeatHaze, StringTable.ElementTree_Fire_HeatHaze_Title, StringTable.ElementTree_Fire_HeatHaze_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Ice, ElementType.Ice, atlasStore?.GetTextureByElement(ElementType.Ice), new[]
            {
                (StringTable.ElementTree_Ice_Frostbite, StringTable.ElementTree_Ice_Frostbite_Title, StringTable.ElementTree_Ice_Frostbite_Desc),
                (StringTable.ElementTree_Ice_GlacialShards, StringTable.ElementTree_Ice_GlacialShards_Title, StringTable.ElementTree_Ice_GlacialShards_Desc),
                (StringTable.ElementTree_Ice_DeepFreeze, StringTable.ElementTree_Ice_DeepFreeze_Title, StringTable.ElementTree_Ice_DeepFreeze_Desc),
                (StringTable.ElementTree_Ice_Permafrost, StringTable.ElementTree_Ice_Permafrost_Title, StringTable.ElementTree_Ice_Permafrost_Desc),
                (StringTable.ElementTree_Ice_Crystallize, StringTable.ElementTree_Ice_Crystallize_Title, StringTable.ElementTree_Ice_Crystallize_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Poison, ElementType.Poison, atlasStore?.GetTextureByElement(ElementType.Poison), new[]
            {
                (StringTable.ElementTree_Poison_VirulentStrain, StringTable.ElementTree_Poison_VirulentStrain_Title, StringTable.ElementTree_Poison_VirulentStrain_Desc),
                (StringTable.ElementTree_Poison_ToxicCloud, StringTable.ElementTree_Poison_ToxicCloud_Title, StringTable.ElementTree_Poison_ToxicCloud_Desc),
                (StringTable.ElementTree_Poison_Contagion, StringTable.ElementTree_Poison_Contagion_Title, StringTable.ElementTree_Poison_Contagion_Desc),
                (StringTable.ElementTree_Poison_NecroticVenom, StringTable.ElementTree_Poison_NecroticVenom_Title, StringTable.ElementTree_Poison_NecroticVenom_Desc),
                (StringTable.ElementTree_Poison_AcidicBite, StringTable.ElementTree_Poison_AcidicBite_Title, StringTable.ElementTree_Poison_AcidicBite_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Lightning, ElementType.Lightning, atlasStore?.GetTextureByElement(ElementType.Lightning), new[]
            {
                (StringTable.ElementTree_Lightning_ChainLightning, StringTable.ElementTree_Lightning_ChainLightning_Title, StringTable.ElementTree_Lightning_ChainLightning_Desc),
                (StringTable.ElementTree_Lightning_StaticCharge, StringTable.ElementTree_Lightning_StaticCharge_Title, StringTable.ElementTree_Lightning_StaticCharge_Desc),
                (StringTable.ElementTree_Lightning_ThunderStrike, StringTable.ElementTree_Lightning_ThunderStrike_Title, StringTable.ElementTree_Lightning_ThunderStrike_Desc),
                (StringTable.ElementTree_Lightning_VoltaicSurge, StringTable.ElementTree_Lightning_VoltaicSurge_Title, StringTable.ElementTree_Lightning_VoltaicSurge_Desc),
                (StringTable.ElementTree_Lightning_StormCaller, StringTable.ElementTree_Lightning_StormCaller_Title, StringTable.ElementTree_Lightning_StormCaller_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Radiation, ElementType.Radiation, atlasStore?.GetTextureByElement(ElementType.Radiation), new[]
            {
                (StringTable.ElementTree_Radiation_Fallout, StringTable.ElementTree_Radiation_Fallout_Title, StringTable.ElementTree_Radiation_Fallout_Desc),
                (StringTable.ElementTree_Radiation_Mutation, StringTable.ElementTree_Radiation_Mutation_Title, StringTable.ElementTree_Radiation_Mutation_Desc),
                (StringTable.ElementTree_Radiation_HalfLife, StringTable.ElementTree_Radiation_HalfLife_Title, StringTable.ElementTree_Radiation_HalfLife_Desc),
                (StringTable.ElementTree_Radiation_GeigerBurst, StringTable.ElementTree_Radiation_GeigerBurst_Title, StringTable.ElementTree_Radiation_GeigerBurst_Desc),
                (StringTable.ElementTree_Radiation_CriticalMass, StringTable.ElementTree_Radiation_CriticalMass_Title, StringTable.ElementTree_Radiation_CriticalMass_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Energy, ElementType.Energy, atlasStore?.GetTextureByElement(ElementType.Energy), new[]
            {
                (StringTable.ElementTree_Energy_PiercingBeam, StringTable.ElementTree_Energy_PiercingBeam_Title, StringTable.ElementTree_Energy_PiercingBeam_Desc),
                (StringTable.ElementTree_Energy_Overcharge, StringTable.ElementTree_Energy_Overcharge_Title, StringTable.ElementTree_Energy_Overcharge_Desc),
                (StringTable.ElementTree_Energy_Resonance, StringTable.ElementTree_Energy_Resonance_Title, StringTable.ElementTree_Energy_Resonance_Desc),
                (StringTable.ElementTree_Energy_PhaseShift, StringTable.ElementTree_Energy_PhaseShift_Title, StringTable.ElementTree_Energy_PhaseShift_Desc),
                (StringTable.ElementTree_Energy_EnergyBarrier, StringTable.ElementTree_Energy_EnergyBarrier_Title, StringTable.ElementTree_Energy_EnergyBarrier_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Ethereal, ElementType.Ethereal, atlasStore?.GetTextureByElement(ElementType.Ethereal), new[]
            {
                (StringTable.ElementTree_Ethereal_PhantomShot, StringTable.ElementTree_Ethereal_PhantomShot_Title, StringTable.ElementTree_Ethereal_PhantomShot_Desc),
                (StringTable.ElementTree_Ethereal_SoulDrain, StringTable.ElementTree_Ethereal_SoulDrain_Title, StringTable.ElementTree_Ethereal_SoulDrain_Desc),
                (StringTable.ElementTree_Ethereal_Ghostform, StringTable.ElementTree_Ethereal_Ghostform_Title, StringTable.ElementTree_Ethereal_Ghostform_Desc),
                (StringTable.ElementTree_Ethereal_SpectralEcho, StringTable.ElementTree_Ethereal_SpectralEcho_Title, StringTable.ElementTree_Ethereal_SpectralEcho_Desc),
                (StringTable.ElementTree_Ethereal_WraithTouch, StringTable.ElementTree_Ethereal_WraithTouch_Title, StringTable.ElementTree_Ethereal_WraithTouch_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Spirit, ElementType.Spirit, atlasStore?.GetTextureByElement(ElementType.Spirit), new[]
            {
                (StringTable.ElementTree_Spirit_BlessedShots, StringTable.ElementTree_Spirit_BlessedShots_Title, StringTable.ElementTree_Spirit_BlessedShots_Desc),
                (StringTable.ElementTree_Spirit_SpiritLink, StringTable.ElementTree_Spirit_SpiritLink_Title, StringTable.ElementTree_Spirit_SpiritLink_Desc),
                (StringTable.ElementTree_Spirit_HallowedAura, StringTable.ElementTree_Spirit_HallowedAura_Title, StringTable.ElementTree_Spirit_HallowedAura_Desc),
                (StringTable.ElementTree_Spirit_SpiritBarrier, StringTable.ElementTree_Spirit_SpiritBarrier_Title, StringTable.ElementTree_Spirit_SpiritBarrier_Desc),
                (StringTable.ElementTree_Spirit_GuardianSpirit, StringTable.ElementTree_Spirit_GuardianSpirit_Title, StringTable.ElementTree_Spirit_GuardianSpirit_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Earth, ElementType.Earth, atlasStore?.GetTextureByElement(ElementType.Earth), new[]
            {
                (StringTable.ElementTree_Earth_BoulderToss, StringTable.ElementTree_Earth_BoulderToss_Title, StringTable.ElementTree_Earth_BoulderToss_Desc),
                (StringTable.ElementTree_Earth_Tremor, StringTable.ElementTree_Earth_Tremor_Title, StringTable.ElementTree_Earth_Tremor_Desc),
                (StringTable.ElementTree_Earth_SeismicRoots, StringTable.ElementTree_Earth_SeismicRoots_Title, StringTable.ElementTree_Earth_SeismicRoots_Desc),
                (StringTable.ElementTree_Earth_Petrify, StringTable.ElementTree_Earth_Petrify_Title, StringTable.ElementTree_Earth_Petrify_Desc),
                (StringTable.ElementTree_Earth_TectonicPlates, StringTable.ElementTree_Earth_TectonicPlates_Title, StringTable.ElementTree_Earth_TectonicPlates_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Blood, ElementType.Blood, atlasStore?.GetTextureByElement(ElementType.Blood), new[]
            {
                (StringTable.ElementTree_Blood_Hemorrhage, StringTable.ElementTree_Blood_Hemorrhage_Title, StringTable.ElementTree_Blood_Hemorrhage_Desc),
                (StringTable.ElementTree_Blood_VampiricStrike, StringTable.ElementTree_Blood_VampiricStrike_Title, StringTable.ElementTree_Blood_VampiricStrike_Desc),
                (StringTable.ElementTree_Blood_CrimsonSacrifice, StringTable.ElementTree_Blood_CrimsonSacrifice_Title, StringTable.ElementTree_Blood_CrimsonSacrifice_Desc),
                (StringTable.ElementTree_Blood_BloodPact, StringTable.ElementTree_Blood_BloodPact_Title, StringTable.ElementTree_Blood_BloodPact_Desc),
                (StringTable.ElementTree_Blood_Coagulate, StringTable.ElementTree_Blood_Coagulate_Title, StringTable.ElementTree_Blood_Coagulate_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Holy, ElementType.Holy, atlasStore?.GetTextureByElement(ElementType.Holy), new[]
            {
                (StringTable.ElementTree_Holy_ConsecratedBolt, StringTable.ElementTree_Holy_ConsecratedBolt_Title, StringTable.ElementTree_Holy_ConsecratedBolt_Desc),
                (StringTable.ElementTree_Holy_PurifyingFlare, StringTable.ElementTree_Holy_PurifyingFlare_Title, StringTable.ElementTree_Holy_PurifyingFlare_Desc),
                (StringTable.ElementTree_Holy_SanctifiedGround, StringTable.ElementTree_Holy_SanctifiedGround_Title, StringTable.ElementTree_Holy_SanctifiedGround_Desc),
                (StringTable.ElementTree_Holy_AegisOfLight, StringTable.ElementTree_Holy_AegisOfLight_Title, StringTable.ElementTree_Holy_AegisOfLight_Desc),
                (StringTable.ElementTree_Holy_DivineJudgment, StringTable.ElementTree_Holy_DivineJudgment_Title, StringTable.ElementTree_Holy_DivineJudgment_Desc)
            });
            AddTree(list, StringTable.ElementTree_Tree_Nature, ElementType.Nature, atlasStore?.GetTextureByElement(ElementType.Nature), new[]
            {
                (StringTable.ElementTree_Nature_Overgrowth, StringTable.ElementTree_Nature_Overgrowth_Title, StringTable.ElementTree_Nature_Overgrowth_Desc),
                (StringTable.ElementTree_Nature_Photosynthesis, StringTable.ElementTree_Nature_Photosynthesis_Title, StringTable.ElementTree_Nature_Photosynthesis_Desc),
                (StringTable.ElementTree_Nature_Bloom, StringTable.ElementTree_Nature_Bloom_Title, StringTable.ElementTree_Nature_Bloom_Desc),
                (StringTable.ElementTree_Nature_Symbiosis, StringTable.ElementTree_Nature_Symbiosis_Title, StringTable.ElementTree_Nature_Symbiosis_Desc),
                (StringTable.ElementTree_Nature_LifeSpring, StringTable.ElementTree_Nature_LifeSpring_Title, StringTable.ElementTree_Nature_LifeSpring_Desc)
            });
            // The generic tree has element None and an empty node list. It adds nothing to the
            // TryResolveSpell map and has no nodes to unlock.
            list.Add(new TutorialTarget(StringTable.ElementTree_Tree_Generic, ElementType.None, false, new List<Skill>()));
            return list;
        }

        /// <summary>
        /// Turns one tree's tuples into Skill nodes and appends the finished tree to list. The list
        /// is changed in place and nothing is returned.
        /// </summary>
        private static void AddTree(
            List<TutorialTarget> list,
            string treeName,
            ElementType element,
            Texture2D atlas,
            (string KeySuffix, string Title, string Description)[] unlocks)
        {
            // The store is looked up again here rather than passed in, and it is used only when
            // atlas is null.
            var store = GameSession.GetInstance()?.textures;
            // The capacity matches the tuple count, which is five for every tree built above.
            var nodes = new List<Skill>(unlocks.Length);
            foreach (var (keySuffix, title, description) in unlocks)
            {
                // The prefix is added here and removed again in TryResolveSpell. Changing one side
                // without the other makes every lookup miss and return the raw key.
                var unlockKey = StringTable.ElementTree_Key_ + keySuffix;
                // Every node is tier 1, visible, not passive and capped at level 1, with
                // UnlockCost as its price, so a single Upgrade unlocks it fully. This constructor
                // sets no Effect, so that Upgrade only raises Level. The icon is the element's
                // texture, or the None texture when the element texture is null.
                nodes.Add(new Skill(title, description, unlockKey, 1, element, isHidden: false, maxLevel: 1, cost: UnlockCost, icon: atlas ?? store?.GetTextureByElement(ElementType.None), isPassive: false));
            }

            // The same false argument is passed for every element tree and for the generic tree.
            list.Add(new TutorialTarget(treeName, element, false, nodes));
        }
    }
}
