/*
 * Builds, on first use, one dictionary that maps each Mode to a Modifier holding its localized
 * label, title and description, a tint, four stat multipliers and any extra effect fields, then
 * serves copies of those entries. GetSpecies and GetAllSpecies both check the static dictionary
 * and call Populate if it has not been built yet, so callers need no setup step. Count reads the
 * dictionary without building it, so it reports 0 until one of those two methods or Populate has
 * run.
 */
using App.Strings;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace App.Rendering;

/// <summary>
/// Catalog of modifier definitions.
/// Callers always receive copies, so the stored definitions stay unchanged.
/// </summary>
internal static class SpeciesCatalog
{
    /// <summary>
    /// Null until Populate runs. It is keyed by Mode, and each stored Modifier's Kind repeats its
    /// key, so a copy handed out still carries the kind it came from.
    /// </summary>
    private static Dictionary<Mode, Modifier> itemProperties;

    /// <summary>
    /// Replaces the whole dictionary on every call rather than adding entries, so calling it again
    /// rebuilds all ten entries and re-reads every label string from StringTable.
    /// </summary>
    public static void Populate()
    {
        // Indexer initializers assign rather than add, so a repeated Mode key would silently keep
        // the last entry instead of throwing. Each entry sets all four multipliers but only sets
        // the extra fields, such as ExtraShots, ExtraPierce, Homing or Cooldown, that its own
        // effect uses.
        itemProperties = new Dictionary<Mode, Modifier>
        {
            // Prison Key
            [Mode.PrisonKey] = new Modifier
            {
                Kind = Mode.PrisonKey,
                Label = StringTable.Get_Prison_Key(),
                Title = StringTable.Get_Prison_Key_Description(),
                Description = StringTable.Get_Prison_Key_Details(),
                Tint = new Color(139, 69, 19), // Brown
                DamageMultiplier = 1.75f,
                SpeedMultiplier = 0.7f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f
            },
            
            // Potion
            [Mode.Potion] = new Modifier
            {
                Kind = Mode.Potion,
                Label = StringTable.Get_Potion(),
                Title = StringTable.Get_Potion_Description(),
                Description = StringTable.Get_Potion_Details(),
                Tint = new Color(50, 205, 50), // Green
                DamageMultiplier = 0.8f,
                SpeedMultiplier = 1.1f,
                RangeMultiplier = 0.9f,
                ScaleMultiplier = 2f,
                ExtraShots = 20
            },
            
            // Cookie
            [Mode.Cookie] = new Modifier
            {
                Kind = Mode.Cookie,
                Label = StringTable.Get_Cookie(),
                Title = StringTable.Get_Cookie_Description(),
                Description = StringTable.Get_Cookie_Details(),
                Tint = new Color(139, 0, 0), // Dark Red
                DamageMultiplier = 1f,
                SpeedMultiplier = 1f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f,
                ExtraChains = 100
            },
            
            // Journal
            [Mode.Journal] = new Modifier
            {
                Kind = Mode.Journal,
                Label = StringTable.Get_Journal(),
                Title = StringTable.Get_Journal_Description(),
                Description = StringTable.Get_Journal_Details(),
                Tint = new Color(105, 105, 105), // Gray
                DamageMultiplier = 1f,
                SpeedMultiplier = 0.95f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f,
                ExtraPierce = 50
            },
            
            // Dragon Key
            [Mode.DragonKey] = new Modifier
            {
                Kind = Mode.DragonKey,
                Label = StringTable.Get_Dragon_Key(),
                Title = StringTable.Get_Dragon_Key_Description(),
                Description = StringTable.Get_Dragon_Key_Details(),
                Tint = new Color(255, 69, 0), // Deep Orange
                DamageMultiplier = 0.75f,
                SpeedMultiplier = 1.05f,
                RangeMultiplier = 1.5f,
                ScaleMultiplier = 1f
            },
            
            // Death Note
            [Mode.DeathNote] = new Modifier
            {
                Kind = Mode.DeathNote,
                Label = StringTable.Get_Death_Note(),
                Title = StringTable.Get_Death_Note_Description(),
                Description = StringTable.Get_Death_Note_Details(),
                Tint = new Color(0, 191, 255), // Deep Sky Blue
                DamageMultiplier = 0.9f,
                SpeedMultiplier = 1.4f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f
            },
            
            // Mercury
            [Mode.Mercury] = new Modifier
            {
                Kind = Mode.Mercury,
                Label = StringTable.Get_Mercury(),
                Title = StringTable.Get_Mercury_Description(),
                Description = StringTable.Get_Mercury_Details(),
                Tint = new Color(0, 255, 127), // Spring Green
                DamageMultiplier = 1.1f,
                SpeedMultiplier = 1f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f,
                Cooldown = 0.02f
            },
            
            // Metronome
            [Mode.Metronome] = new Modifier
            {
                Kind = Mode.Metronome,
                Label = StringTable.Get_MetronomeNoSpace(),
                Title = StringTable.Get_Metronome_Description(),
                Description = StringTable.Get_Metronome_Details(),
                Tint = new Color(255, 140, 0), // Orange
                DamageMultiplier = 0.85f,
                SpeedMultiplier = 1f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f,
                Homing = true,
                Lifetime = 10
            },
            
            // Key
            [Mode.Key] = new Modifier
            {
                Kind = Mode.Key,
                Label = StringTable.Get_Key(),
                Title = StringTable.Get_Key_Description(),
                Description = StringTable.Get_Key_Details(),
                Tint = new Color(218, 165, 32), // Goldenrod
                DamageMultiplier = 1.2f,
                SpeedMultiplier = 1.1f,
                RangeMultiplier = 1.2f,
                ScaleMultiplier = 1.1f,
                ExtraPierce = 10
            },
            
            // Soul of the Timekeeper
            [Mode.Soul] = new Modifier
            {
                Kind = Mode.Soul,
                Label = StringTable.Get_SoulTimekeeper(),
                Title = StringTable.Get_Soul_Description(),
                Description = StringTable.Get_Soul_Details(),
                Tint = new Color(138, 43, 226), // Blue Violet
                DamageMultiplier = 0.9f,
                SpeedMultiplier = 0.9f,
                RangeMultiplier = 1f,
                ScaleMultiplier = 1f,
                Explosive = true
            }
        };
    }
    
    /// <summary>
    /// Gets a copy of the definition for a kind
    /// </summary>
    /// <param name="itemType">The kind</param>
    /// <returns>A copy of the definition or null if not found</returns>
    public static Modifier GetSpecies(Mode itemType)
    {
        // Lazy build: the first lookup fills the dictionary, so callers may skip Populate
        // entirely.
        if (itemProperties == null)
        {
            Populate();
        }
        
        Modifier properties;
        // A Mode with no entry falls through to the null return below, so callers must handle
        // null.
        if (itemProperties.TryGetValue(itemType, out properties))
        {
            return properties.Clone();
        }
        
        // Reached only for a Mode value outside the ten kinds that Populate sets.
        return null;
    }
    
    /// <summary>
    /// Gets copies of all definitions in the catalog
    /// </summary>
    /// <returns>List of all definitions</returns>
    public static List<Modifier> GetAllSpecies()
    {
        if (itemProperties == null)
        {
            Populate();
        }
        
        // A fresh list is built on each call, so adding to or removing from it leaves the catalog
        // unchanged. Its order follows Dictionary enumeration, which this code does not sort.
        var result = new List<Modifier>();
        foreach (var kvp in itemProperties)
        {
            // Each element is cloned on its own, the same way GetSpecies does it, so after
            // Populate the list holds ten items.
            result.Add(kvp.Value.Clone());
        }
        return result;
    }
    
    /// <summary>
    /// Gets the number of definitions in the catalog
    /// </summary>
    public static int Count => itemProperties?.Count ?? 0;
} 
