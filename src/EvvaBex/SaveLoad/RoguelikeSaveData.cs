/*
 * Plain data classes with mutable properties that hold one character's saved state: run progress,
 * stat and talent allocations, run and rank-tree modifiers, items, bank and placed towers. A
 * lighter summary class reuses the item type, and items and towers nest inside the main class as
 * lists. The classes have no behaviour of their own; each property keeps its initializer's value
 * until something assigns it.
 */
using System.Collections.Generic;

namespace EvvaBex.SaveLoad;

// The full saved state of one character: roguelike run state plus the character's item storage.
internal class RoguelikeSaveData
{
    /// <summary>
    /// Starts at 2 on a new instance, while the summary class starts its own Version at 1.
    /// </summary>
    public int Version { get; set; } = 2;
    public long CharacterId { get; set; }
    public int Wave { get; set; } = 1;
    public int Difficulty { get; set; } = 1;
    public int Lives { get; set; } = 3;
    public int Planet { get; set; } = -1;
    public List<int> Contracts { get; set; } = new();
    public int Level { get; set; } = 1;
    public int Xp { get; set; }
    public int Gold { get; set; }
    public int AbilityPoints { get; set; }
    public int StatPoints { get; set; }
    public int TalentPoints { get; set; }
    /// <summary>
    /// Seven slots, each 0 until assigned; code that indexes it expects this length.
    /// </summary>
    public int[] StatAlloc { get; set; } = new int[7];
    public int HeroClass { get; set; }
    public List<string> UnlockedAbilities { get; set; } = new();
    /// <summary>
    /// Four slots that start as null, not as empty strings, so readers must handle null entries.
    /// </summary>
    public string[] Hotbar { get; set; } = new string[4];
    public Dictionary<string, int> AbilityRanks { get; set; } = new();
    public Dictionary<string, int> TalentRanks { get; set; } = new();
    /// <summary>
    /// Starts as an empty array rather than null, so code can read its length or loop over it
    /// without a null check.
    /// </summary>
    public int[] TalentTraitBonus { get; set; } = System.Array.Empty<int>();
    public List<string> TalentSpecials { get; set; } = new();
    /// <summary>
    /// The four run multipliers start at 1 so they leave a value unchanged when applied: 1 × 40
    /// damage stays 40 until a run bonus raises the multiplier.
    /// </summary>
    public float RunDamageMult { get; set; } = 1f;
    public float RunHealthMult { get; set; } = 1f;
    public float RunSpeedMult { get; set; } = 1f;
    public float RunAttackSpeedMult { get; set; } = 1f;
    /// <summary>
    /// The additive run bonuses start at 0, which adds nothing.
    /// </summary>
    public float RunCritBonus { get; set; }
    public float RunRegenPct { get; set; }
    public float RunRangeFlat { get; set; }
    public int RunBerserkerStacks { get; set; }
    public int RunSplinterStacks { get; set; }
    public int RunWindfuryStacks { get; set; }
    public int RunBrandStacks { get; set; }
    public int RunVampStacks { get; set; }
    public int RunStonePactStacks { get; set; }
    public int RunBonusArmor { get; set; }
    public int RunConduitStacks { get; set; }
    public int RunOrbitalStacks { get; set; }
    public int RunTimeBubbleStacks { get; set; }
    public int RunEngineerStacks { get; set; }
    public bool RunGuardianAngel { get; set; }
    public bool RunStaticCharge { get; set; }
    public bool RunMomentum { get; set; }
    public bool RunGlassDancer { get; set; }
    public bool RunBulwark { get; set; }
    public bool RunDeadeye { get; set; }
    public bool RunBloodRitual { get; set; }
    public bool RunRampage { get; set; }
    public bool RunGravityWell { get; set; }
    public bool RunThornAura { get; set; }
    public bool RunWarlordBanner { get; set; }
    public bool RunLastLaugh { get; set; }
    public bool RunEchoCast { get; set; }
    public bool RunSecondWindPending { get; set; }
    /// <summary>
    /// A long rather than an int, so it can hold values above int's upper limit of about 2.1
    /// billion.
    /// </summary>
    public long MonsterEdgeHealth { get; set; }
    public int RankTreePoints { get; set; }
    public Dictionary<string, int> RankTreeRanks { get; set; } = new();
    public float RankTreeCritBonus { get; set; }
    public long RankTreeArmorFlat { get; set; }
    /// <summary>
    /// As with the run multipliers, the rank-tree multipliers start at 1 and their flat and
    /// percentage bonuses start at 0, so an untouched tree changes nothing.
    /// </summary>
    public float RankTreeHealthMult { get; set; } = 1f;
    public float RankTreeDamageMult { get; set; } = 1f;
    public float RankTreeAttackSpeedMult { get; set; } = 1f;
    public float RankTreeDropBonus { get; set; }
    public float RankTreeShopDiscount { get; set; }
    public int RankTreeEquipSlotBonus { get; set; }
    public bool RankAbilityNova { get; set; }
    public bool RankAbilityVolley { get; set; }
    public bool RankAbilityWard { get; set; }
    public bool RankAbilityAvatar { get; set; }
    public bool Ranked { get; set; }
    public bool Fallen { get; set; }
    public bool Victory { get; set; }
    public int RankedMatchId { get; set; }
    public bool RankedResultReported { get; set; }
    /// <summary>
    /// Equipped, bag and bank lists start empty rather than null, so adding or looping needs no
    /// null check.
    /// </summary>
    public List<RoguelikeSavedItem> Equipped { get; set; } = new();
    public List<RoguelikeSavedItem> Bag { get; set; } = new();
    public List<RoguelikeSavedItem> BankItems { get; set; } = new();
    /// <summary>
    /// An empty string, not null, when no name has been set.
    /// </summary>
    public string BankName { get; set; } = "";
    public int ShopTier { get; set; } = 1;
    public int MineTier { get; set; } = 1;
    /// <summary>
    /// A new instance starts with this cost at 1000 and with GoldMines at 0.
    /// </summary>
    public int GoldMineCost { get; set; } = 1000;
    public int GoldMines { get; set; }
    public List<RoguelikeSavedTower> PlacedTowers { get; set; } = new();
}

// A lightweight digest of one character for the Saves list.
internal class RoguelikeCharacterSummary
{
    /// <summary>
    /// The summary keeps only a few counts plus equipped and bag items, hotbar and ability data,
    /// with no run modifiers.
    /// </summary>
    public int Version { get; set; } = 1;
    public int BankCount { get; set; }
    public int TalentRanks { get; set; }
    public int Xp { get; set; }
    public int AbilityPoints { get; set; }
    public List<RoguelikeSavedItem> Equipped { get; set; } = new();
    public List<RoguelikeSavedItem> Bag { get; set; } = new();
    /// <summary>
    /// Four null slots, like the hotbar in the full save data.
    /// </summary>
    public string[] Hotbar { get; set; } = new string[4];
    public Dictionary<string, int> AbilityRanks { get; set; } = new();
    public List<string> UnlockedAbilities { get; set; } = new();
}

/// <summary>
/// One placed tower: a type name, a tier that starts at 1, and its tile coordinates.
/// </summary>
internal class RoguelikeSavedTower
{
    public string Type { get; set; } = "";
    public int Tier { get; set; } = 1;
    public int TileX { get; set; }
    public int TileY { get; set; }
}

// One saved item.
internal class RoguelikeSavedItem
{
    public int ItemId { get; set; }
    public string Name { get; set; } = "";
    public int IconIndex { get; set; }
    public int Rarity { get; set; }
    public double Damage { get; set; }
    public float Crit { get; set; }
    public int Armor { get; set; }
    public int Health { get; set; }
    public float AttackSpeed { get; set; }
    public float DamagePct { get; set; }
    public float HealthPct { get; set; }
    public float DoTPct { get; set; }
    public float AbilityPct { get; set; }
    public byte Trait { get; set; }
    public byte Curse { get; set; }
    public byte Element { get; set; }
    public int WaveLevel { get; set; }
    /// <summary>
    /// Has no initializer, so it is null by default, unlike Name, which starts as an empty string.
    /// </summary>
    public string TowerType { get; set; }
    public int AbilityId { get; set; } = -1;         // ability: catalog entry (-1 none)
    public float Cooldown { get; set; } = 5f;        // ability cooldown
    public bool IsUniqueAbility { get; set; }        // unique-ability card
    public int ManaCost { get; set; }                // unique-ability card: mana cost
    /// <summary>
    /// This and Description default to null on items that are not unique-ability cards.
    /// </summary>
    public string AbilityName { get; set; }          // unique-ability card: ability display name
    public string Description { get; set; }          // unique-ability card: hover description
}
