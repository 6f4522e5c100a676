/*
 * Works out the elemental effects a building on the tile grid receives from the occupied cells in
 * its eight-cell neighbourhood. Neighbours are looked up in the session's BuildingsByCell map.
 * FillElementProfile walks the same fixed offsets that FillNeighbors uses and accumulates
 * per-element levels into an ElementProfile through AddElement, which applies a per-element step
 * and, for some elements, a ceiling. ElementProfile holds the levels together with the list of
 * distinct source elements and the ids of the contributing buildings. Its helpers reset, copy and
 * merge profiles, and ElementName, ElementColor and ElementLabels turn a profile into coloured
 * display text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Microsoft.Xna.Framework;

namespace Core
{
    public static class ElementSpread
    {
        /// <summary>
        /// The eight surrounding cells in a fixed order: the row above from left to right, then
        /// left and right, then the row below from left to right. The centre cell is not included.
        /// </summary>
        private static readonly Point[] NeighborOffsets = new Point[8]
        {
            new Point(-1, -1),
            new Point(0, -1),
            new Point(1, -1),
            new Point(-1, 0),
            new Point(1, 0),
            new Point(-1, 1),
            new Point(0, 1),
            new Point(1, 1)
        };

        public static List<Point> GetNeighbors(Point cell)
        {
            List<Point> neighbors = new List<Point>();
            FillNeighbors(cell, neighbors);
            return neighbors;
        }

        /// <summary>
        /// Clears the caller's list and refills it, so one list can be reused across calls. A null
        /// list is ignored. No bounds check is made, so cells may have negative coordinates.
        /// </summary>
        public static void FillNeighbors(Point cell, List<Point> neighbors)
        {
            if (neighbors == null)
            {
                return;
            }
            neighbors.Clear();
            Point[] offsets = NeighborOffsets;
            for (int i = 0; i < offsets.Length; i++)
            {
                Point offset = offsets[i];
                neighbors.Add(new Point(cell.X + offset.X, cell.Y + offset.Y));
            }
        }

        /// <summary>
        /// Returns a fresh, possibly empty list of neighbouring buildings that have health,
        /// excluding the building itself; there is no map lookup for cells with nothing in them. A
        /// null building or a missing session map gives an empty list.
        /// </summary>
        public static List<Building> GetAdjacentTiles(Building building)
        {
            if (building == null || GameSession.GetInstance()?.BuildingsByCell == null)
            {
                return new List<Building>();
            }
            List<Point> cells = GetNeighbors(building.TilePoint());
            List<Building> adjacent = new List<Building>();
            foreach (Point cell in cells)
            {
                if (GameSession.GetInstance().BuildingsByCell.TryGetValue(cell, out var neighbor) && neighbor.HasHealth() && neighbor != building)
                {
                    adjacent.Add(neighbor);
                }
            }
            return adjacent;
        }

        /// <summary>
        /// Allocates a new profile; FillElementProfile lets callers reuse one instead.
        /// </summary>
        public static ElementProfile BuildElementProfile(Building building)
        {
            ElementProfile result = new ElementProfile();
            FillElementProfile(building, result);
            return result;
        }

        public static void FillElementProfile(Building building, ElementProfile profile)
        {
            if (profile == null)
            {
                return;
            }
            // Reset runs before the null checks, so a null building or a missing map leaves the
            // profile empty rather than holding old values.
            profile.Reset();
            if (building == null)
            {
                return;
            }
            Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
            if (buildings == null)
            {
                return;
            }
            Point origin = building.TilePoint();
            Point[] offsets = NeighborOffsets;
            int repeats = default(int);
            foreach (Point offset in offsets)
            {
                Point cell = new Point(origin.X + offset.X, origin.Y + offset.Y);
                if (buildings.TryGetValue(cell, out var neighbor) && neighbor.HasHealth() && neighbor != building)
                {
                    int traitCount = neighbor.CountItemTrait(ItemTrait.PrismHousing);
                    bool hasTrait = traitCount > 0;
                    // A neighbour counts if its primary element is not the zero value of
                    // ElementType, or if it has at least one PrismHousing trait.
                    if (neighbor.PrimaryElement() != 0 || hasTrait)
                    {
                        // Elements keeps each element once, in the order neighbours are met.
                        // ElementIds records every contributing building's CurrentIndex, including
                        // trait-only neighbours with no primary element.
                        if (neighbor.PrimaryElement() != 0 && !profile.Elements.Contains(neighbor.PrimaryElement()))
                        {
                            profile.Elements.Add(neighbor.PrimaryElement());
                        }
                        profile.ElementIds.Add(neighbor.CurrentIndex);
                        // Level3 is clamped to 0 to 3, so each neighbour contributes 1 to 4 times.
                        // Example: a Fire neighbour with Level3 = 2 gives 3 repeats, taking
                        // FireLevel from 0 to 0.1, 0.2 and then 0.3.
                        repeats = 1 + Math.Clamp(neighbor.Level3, 0, 3);
                        for (int j = 0; j < repeats; j++)
                        {
                            // A trait neighbour adds every element traitCount times per repeat
                            // instead of its own element. Its primary element still appears in
                            // Elements above. Example: two traits and 2 repeats call
                            // AddAllElements 4 times.
                            if (hasTrait)
                            {
                                for (int k = 0; k < traitCount; k++)
                                {
                                    AddAllElements(profile);
                                }
                            }
                            else
                            {
                                AddElement(profile, neighbor.PrimaryElement());
                                // A Nature neighbour with the nature skill adds Nature twice per
                                // repeat, subject to the Nature ceiling.
                                if (neighbor.PrimaryElement() == ElementType.Nature && SpellKeys.HasSkill(neighbor, StringTable.NatureSkillName()))
                                {
                                    AddElement(profile, ElementType.Nature);
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void AddAllElements(ElementProfile profile)
        {
            AddElement(profile, ElementType.Fire);
            AddElement(profile, ElementType.Ice);
            AddElement(profile, ElementType.Poison);
            AddElement(profile, ElementType.Lightning);
            AddElement(profile, ElementType.Radiation);
            AddElement(profile, ElementType.Ethereal);
            AddElement(profile, ElementType.Spirit);
            AddElement(profile, ElementType.Earth);
            AddElement(profile, ElementType.Blood);
            AddElement(profile, ElementType.Holy);
            AddElement(profile, ElementType.Energy);
            AddElement(profile, ElementType.Nature);
        }

        /// <summary>
        /// Each element raises its own level by a fixed step. For Fire, Lightning, Radiation, Earth
        /// and Nature, the guard is checked before adding, so a level can pass its threshold by up
        /// to one step: Earth goes from 0.90 to 1.05 and then stops. Ice, Poison, Ethereal, Spirit,
        /// Blood and Energy have no ceiling, so they grow with every call. Values outside the
        /// listed cases change nothing.
        /// </summary>
        private static void AddElement(ElementProfile profile, ElementType element)
        {
            switch (element)
            {
                case ElementType.Fire:
                    if (profile.FireLevel < 0.5f)
                    {
                        profile.FireLevel = profile.FireLevel + 0.1f;
                    }
                    break;
                case ElementType.Ice:
                    profile.IceLevel = profile.IceLevel + 0.1f;
                    break;
                case ElementType.Poison:
                    profile.PoisonLevel = profile.PoisonLevel + 0.15f;
                    break;
                case ElementType.Lightning:
                    if (profile.LightningLevel < 0.3f)
                    {
                        profile.LightningLevel = profile.LightningLevel + 0.15f;
                    }
                    break;
                case ElementType.Radiation:
                    if (profile.RadiationLevel < 0.2f)
                    {
                        profile.RadiationLevel = profile.RadiationLevel + 0.05f;
                    }
                    break;
                case ElementType.Ethereal:
                    profile.EtherealLevel = profile.EtherealLevel + 2f;
                    break;
                case ElementType.Spirit:
                    profile.SpiritLevel = profile.SpiritLevel + 0.05f;
                    break;
                case ElementType.Earth:
                    if (profile.EarthLevel < 1f)
                    {
                        profile.EarthLevel = profile.EarthLevel + 0.15f;
                    }
                    break;
                case ElementType.Blood:
                    profile.BloodLevel = profile.BloodLevel + 0.08f;
                    break;
                case ElementType.Holy:
                    profile.BloodLevel = profile.BloodLevel + 0.05f;
                    break;
                case ElementType.Energy:
                    profile.EnergyLevel = profile.EnergyLevel + 0.05f;
                    break;
                case ElementType.Nature:
                    if (profile.NatureLevel < 0.006f)
                    {
                        profile.NatureLevel = profile.NatureLevel + 0.001f;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the localized display name, with a fallback name for values not listed.
        /// </summary>
        public static string ElementName(ElementType element)
        {
            return element switch
            {
                ElementType.Fire => StringTable.FireName(),
                ElementType.Ice => StringTable.IceName(),
                ElementType.Poison => StringTable.PoisonName(),
                ElementType.Lightning => StringTable.LightningName(),
                ElementType.Radiation => StringTable.RadiationName(),
                ElementType.Ethereal => StringTable.EtherealName(),
                ElementType.Spirit => StringTable.SpiritName(),
                ElementType.Earth => StringTable.EarthName(),
                ElementType.Blood => StringTable.BloodName(),
                ElementType.Holy => StringTable.HolyName(),
                ElementType.Energy => StringTable.EnergyName(),
                ElementType.Nature => StringTable.NatureName(),
                _ => StringTable.UnknownElementName(),
            };
        }

        /// <summary>
        /// Returns the display colour for each element; unlisted values get white.
        /// </summary>
        public static Color ElementColor(ElementType element)
        {
            return element switch
            {
                ElementType.Fire => Color.OrangeRed,
                ElementType.Ice => Color.LightBlue,
                ElementType.Poison => Color.GreenYellow,
                ElementType.Lightning => Color.Yellow,
                ElementType.Radiation => Color.LightSeaGreen,
                ElementType.Energy => Color.PaleVioletRed,
                ElementType.Ethereal => Color.MediumPurple,
                ElementType.Spirit => Color.Cyan,
                ElementType.Earth => Color.SaddleBrown,
                ElementType.Blood => Color.DarkRed,
                ElementType.Holy => Color.Gold,
                ElementType.Nature => new Color(110, 215, 95),
                _ => Color.White,
            };
        }

        /// <summary>
        /// Returns an empty list when every level is zero. Otherwise it returns one entry per
        /// element in Elements, in profile order. Each label joins the enum name, a localized
        /// separator and the localized name. The profile must not be null.
        /// </summary>
        public static List<(string, Color)> ElementLabels(ElementProfile profile)
        {
            List<(string, Color)> list = new List<(string, Color)>();
            if (!profile.HasAnyEffect)
            {
                return list;
            }
            foreach (ElementType element in profile.Elements)
            {
                string name = ElementName(element);
                Color color = ElementColor(element);
                list.Add(($"{element}{StringTable.ElementLabelSeparator()}{name}", color));
            }
            return list;
        }

        /// <summary>
        /// A mutable set of accumulated element levels plus the source elements and building ids.
        /// The Fill, Reset, CopyFrom and MergeInto methods update it in place, so one instance can
        /// be reused from frame to frame.
        /// </summary>
        public class ElementProfile
        {
            public float FireLevel { get; set; }

            public float IceLevel { get; set; }

            public float PoisonResist { get; set; }

            public float PoisonLevel { get; set; }

            public float LightningLevel { get; set; }

            public float RadiationLevel { get; set; }

            public float EtherealLevel { get; set; }

            public float SpiritLevel { get; set; }

            public float EarthLevel { get; set; }

            public float BloodLevel { get; set; }

            public float EnergyLevel { get; set; }

            public float NatureLevel { get; set; }

            public List<ElementType> Elements { get; set; } = new List<ElementType>();

            public HashSet<int> ElementIds { get; set; } = new HashSet<int>();

            /// <summary>
            /// True if any level, PoisonResist included, is above zero. The lists are not checked,
            /// so a profile can list elements and still report no effect.
            /// </summary>
            public bool HasAnyEffect => FireLevel > 0f || IceLevel > 0f || PoisonResist > 0f || PoisonLevel > 0f || LightningLevel > 0f || RadiationLevel > 0f || EtherealLevel > 0f || SpiritLevel > 0f || EarthLevel > 0f || BloodLevel > 0f || EnergyLevel > 0f || NatureLevel > 0f;

            public void Reset()
            {
                FireLevel = 0f;
                IceLevel = 0f;
                PoisonResist = 0f;
                PoisonLevel = 0f;
                LightningLevel = 0f;
                RadiationLevel = 0f;
                EtherealLevel = 0f;
                SpiritLevel = 0f;
                EarthLevel = 0f;
                BloodLevel = 0f;
                EnergyLevel = 0f;
                NatureLevel = 0f;
                Elements.Clear();
                ElementIds.Clear();
            }

            /// <summary>
            /// A null source clears this profile. The lists are refilled item by item into this
            /// profile's own collections, so later changes to the source do not show up here.
            /// </summary>
            public void CopyFrom(ElementProfile other)
            {
                if (other == null)
                {
                    Reset();
                    return;
                }
                FireLevel = other.FireLevel;
                IceLevel = other.IceLevel;
                PoisonResist = other.PoisonResist;
                PoisonLevel = other.PoisonLevel;
                LightningLevel = other.LightningLevel;
                RadiationLevel = other.RadiationLevel;
                EtherealLevel = other.EtherealLevel;
                SpiritLevel = other.SpiritLevel;
                EarthLevel = other.EarthLevel;
                BloodLevel = other.BloodLevel;
                EnergyLevel = other.EnergyLevel;
                NatureLevel = other.NatureLevel;
                Elements.Clear();
                for (int i = 0; i < other.Elements.Count; i++)
                {
                    Elements.Add(other.Elements[i]);
                }
                ElementIds.Clear();
                foreach (int id in other.ElementIds)
                {
                    ElementIds.Add(id);
                }
            }

            /// <summary>
            /// Each level becomes the larger of the two values, while Elements and ElementIds are
            /// copied from second alone. When one argument is null, the other instance is returned
            /// itself, not a copy. Both null gives null.
            /// </summary>
            public static ElementProfile Combine(ElementProfile first, ElementProfile second)
            {
                if (first == null)
                {
                    return second;
                }
                if (second == null)
                {
                    return first;
                }
                ElementProfile result = new ElementProfile();
                result.FireLevel = Math.Max(first.FireLevel, second.FireLevel);
                result.IceLevel = Math.Max(first.IceLevel, second.IceLevel);
                result.PoisonResist = Math.Max(first.PoisonResist, second.PoisonResist);
                result.PoisonLevel = Math.Max(first.PoisonLevel, second.PoisonLevel);
                result.LightningLevel = Math.Max(first.LightningLevel, second.LightningLevel);
                result.RadiationLevel = Math.Max(first.RadiationLevel, second.RadiationLevel);
                result.EtherealLevel = Math.Max(first.EtherealLevel, second.EtherealLevel);
                result.SpiritLevel = Math.Max(first.SpiritLevel, second.SpiritLevel);
                result.EarthLevel = Math.Max(first.EarthLevel, second.EarthLevel);
                result.BloodLevel = Math.Max(first.BloodLevel, second.BloodLevel);
                result.EnergyLevel = Math.Max(first.EnergyLevel, second.EnergyLevel);
                result.NatureLevel = Math.Max(first.NatureLevel, second.NatureLevel);
                result.Elements = new List<ElementType>(second.Elements);
                result.ElementIds = new HashSet<int>(second.ElementIds);
                return result;
            }

            /// <summary>
            /// Works like Combine but in place on target. Levels take the maximum, and target's
            /// lists are replaced with copies of source's lists. Nothing happens if either argument
            /// is null.
            /// </summary>
            public static void MergeInto(ElementProfile target, ElementProfile source)
            {
                if (target == null || source == null)
                {
                    return;
                }
                target.FireLevel = Math.Max(target.FireLevel, source.FireLevel);
                target.IceLevel = Math.Max(target.IceLevel, source.IceLevel);
                target.PoisonResist = Math.Max(target.PoisonResist, source.PoisonResist);
                target.PoisonLevel = Math.Max(target.PoisonLevel, source.PoisonLevel);
                target.LightningLevel = Math.Max(target.LightningLevel, source.LightningLevel);
                target.RadiationLevel = Math.Max(target.RadiationLevel, source.RadiationLevel);
                target.EtherealLevel = Math.Max(target.EtherealLevel, source.EtherealLevel);
                target.SpiritLevel = Math.Max(target.SpiritLevel, source.SpiritLevel);
                target.EarthLevel = Math.Max(target.EarthLevel, source.EarthLevel);
                target.BloodLevel = Math.Max(target.BloodLevel, source.BloodLevel);
                target.EnergyLevel = Math.Max(target.EnergyLevel, source.EnergyLevel);
                target.NatureLevel = Math.Max(target.NatureLevel, source.NatureLevel);
                target.Elements.Clear();
                for (int i = 0; i < source.Elements.Count; i++)
                {
                    target.Elements.Add(source.Elements[i]);
                }
                target.ElementIds.Clear();
                foreach (int id in source.ElementIds)
                {
                    target.ElementIds.Add(id);
                }
            }
        }
    }
}
