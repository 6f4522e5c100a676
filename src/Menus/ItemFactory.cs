/*
 * Builds randomized equipment items, merges pairs of items into one, and holds the spell callbacks
 * that items can carry. Each creation path rolls or takes a rarity, turns rarity and level into
 * multipliers, rolls at most one stat in RollStats and builds an ItemDefinition. It may then
 * rebuild that item with a callback drawn from one of three pools, and it applies a trait, a
 * possible drawback, a possible elemental effect and, for some CURSED results, a random tier.
 * Created items, and items from CombineAndUpgrade, are stored in the static ItemsById under a seed
 * from CreateSeed, and FindItemById reads that store. Item rolls draw from the shared static Rng,
 * while spell casts that pick targets at random use GameSession's random. Most Cast methods return
 * early with no cost when no valid enemy is in range; otherwise they absorb armor, set the item's
 * cooldown from its Radius, deal damage and show particles and floating text keyed by the caster's
 * CurrentIndex.
 */
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable
namespace Menus;

/// <summary>
/// Every member is static, so the registry and the random source are shared by all callers.
/// </summary>
internal class ItemFactory
{
  /// <summary>
  /// Created once with no explicit seed; every item roll below advances this one sequence, so the
  /// number and order of Rng calls in a path decide what later items get.
  /// </summary>
  private static Random Rng = new Random();
  /// <summary>
  /// Keyed by the seed that is also written to the item's Sockets. The indexer assignment means a
  /// repeated seed replaces the earlier entry instead of throwing, and this class never removes
  /// entries.
  /// </summary>
  private static Dictionary<int, IItem> ItemsById = new Dictionary<int, IItem>();
  public const int RollCeiling = 100;
  /// <summary>
  /// PickBaseStat picks among these six, each equally likely. RollStats compares the chosen string
  /// against the same StringTable calls, so reordering this array changes nothing but which index
  /// maps to which key.
  /// </summary>
  public static readonly string[] BaseNames = new string[6]
  {
    StringTable.Em(),
    StringTable.aFC(),
    StringTable.EM(),
    StringTable.Fh(),
    StringTable.aFb(),
    StringTable.aeu()
  };
  /// <summary>
  /// RollTreasure redraws whenever it lands on one of these names. Both names also appear in
  /// TreasurePool, so they stay valid for IsTreasureName but are never handed out as treasure.
  /// </summary>
  private static readonly HashSet<string> ExcludedTreasureNames = new HashSet<string>()
  {
    StringTable.WX(),
    StringTable.Ww()
  };
  /// <summary>
  /// Each entry is (callback factory, name, description). All 32 entries use DefaultSpell, so
  /// treasure items share the same cast behaviour and differ only in name and description.
  /// RollTreasure records 100 plus the entry's index in MaxCharges, which gives the range 100 to
  /// 131.
  /// </summary>
  public static List<(Func<Callback>, string, string)> TreasurePool = new List<(Func<Callback>, string, string)>()
  {
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wi(), StringTable.aTe()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WO(), StringTable.aTF()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WL(), StringTable.aTf()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wr(), StringTable.aTG()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wo(), StringTable.aTg()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wt(), StringTable.aTH()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WP(), StringTable.aTh()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wp(), StringTable.aTI()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wu(), StringTable.aTi()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WJ(), StringTable.aTJ()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WS(), StringTable.aTj()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WQ(), StringTable.aTK()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wl(), StringTable.aTk()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WM(), StringTable.aTL()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Ws(), StringTable.aTl()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wm(), StringTable.aTM()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wq(), StringTable.aTm()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WV(), StringTable.aTN()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wv(), StringTable.aTn()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WW(), StringTable.aTO()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wj(), StringTable.aTo()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WK(), StringTable.aTP()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WI(), StringTable.aTp()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WR(), StringTable.aTQ()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WX(), StringTable.aTq()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Ww(), StringTable.aTR()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WD(), StringTable.aTr()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WT(), StringTable.aTS()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WU(), StringTable.aTs()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.WN(), StringTable.aTT()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wn(), StringTable.aTt()),
    (new Func<Callback>(ItemFactory.DefaultSpell), StringTable.Wk(), StringTable.aTU())
  };
  /// <summary>
  /// Five entries with distinct callbacks. CreateItem uses them either through an explicit
  /// consumableIndex or through RollConsumable. The index it records in MaxCharges is the raw 0 to
  /// 4, the same range that FallbackPool indices use.
  /// </summary>
  public static List<(Func<Callback>, string, string)> ConsumablePool = new List<(Func<Callback>, string, string)>()
  {
    (new Func<Callback>(ItemFactory.SolarNovaSpell), StringTable.H(), StringTable.aTu()),
    (new Func<Callback>(ItemFactory.HealingBurstSpell), StringTable.h(), StringTable.aTV()),
    (new Func<Callback>(ItemFactory.VoidImplosionSpell), StringTable.I(), StringTable.aTv()),
    (new Func<Callback>(ItemFactory.ChainLightningSpell), StringTable.i(), StringTable.aTW()),
    (new Func<Callback>(ItemFactory.MeteorRainSpell), StringTable.J(), StringTable.aTw())
  };
  /// <summary>
  /// RollTreasure draws from here when it does not take the TreasurePool branch, recording the raw
  /// index 0 to 4 in MaxCharges.
  /// </summary>
  public static List<(Func<Callback>, string, string)> FallbackPool = new List<(Func<Callback>, string, string)>()
  {
    (new Func<Callback>(ItemFactory.InfernoSpell), StringTable.e(), StringTable.aTX()),
    (new Func<Callback>(ItemFactory.FrostStormSpell), StringTable.F(), StringTable.aTx()),
    (new Func<Callback>(ItemFactory.DivinePillarSpell), StringTable.f(), StringTable.aTY()),
    (new Func<Callback>(ItemFactory.BlastBarrageSpell), StringTable.G(), StringTable.aTy()),
    (new Func<Callback>(ItemFactory.ArcaneLanceSpell), StringTable.g(), StringTable.aTZ())
  };

  /// <summary>
  /// Returns the live list, not a copy, so changes a caller makes to it change what RollTreasure
  /// draws from.
  /// </summary>
  public static List<(Func<Callback>, string, string)> FallbackEntries => ItemFactory.FallbackPool;

  /// <summary>
  /// Ticks modulo int.MaxValue lies in 0 to 2147483646 and fits an int, and Rng.Next(1000, 9999)
  /// gives 1000 to 9998, so the XOR is never negative. Example: a tick remainder of 5 XOR 1000
  /// gives 1005. Two calls in the same tick with the same random part return the same seed.
  /// </summary>
  public static int CreateSeed() => unchecked ((int) (DateTime.UtcNow.Ticks % 2147483647L) ^ ItemFactory.Rng.Next(1000, 9999));

  /// <summary>
  /// General creation path with overrides. minFlatBonus sets a floor on flatBonus. A
  /// consumableIndex inside ConsumablePool always attaches that consumable, skipping the
  /// one-in-five gate. A nonzero trait replaces the trait roll, stat forces which stat RollStats
  /// fills, and forcedRarity replaces the rarity choice.
  /// </summary>
  public static IItem CreateItem(
    int minFlatBonus = 0,
    bool forceSpecial = false,
    bool rollRarity = false,
    int consumableIndex = -1,
    EvvaBex.ItemTrait trait = EvvaBex.ItemTrait.None,
    string? stat = null,
    rarity? forcedRarity = null)
  {
    int seed = ItemFactory.CreateSeed();
    // Precedence is forcedRarity, then a RollRarity result when rollRarity is true, else GODLY.
    // With both defaults left in place every item from this method is GODLY.
    rarity itemRarity = forcedRarity ?? (rollRarity ? ItemFactory.RollRarity() : rarity.GODLY);
    // The random tier is only added when the rarity came from RollRarity and landed on CURSED. A
    // CURSED value passed through forcedRarity gets no tier in this method.
    bool applyCurse = !forcedRarity.HasValue && rollRarity && itemRarity == rarity.CURSED;
    // Rng.Next(5) returns 0 to 4, so an item is special one time in five unless forceSpecial is
    // set.
    bool special = forceSpecial || ItemFactory.Rng.Next(5) == 0;
    double rarityMultiplier = ItemFactory.GetRarityMultiplier(itemRarity);
    // Example: at stage 10 this is 1.0 + 10 × 0.1 = 2.0; at stage 0 it is 1.0.
    double levelMultiplier = 1.0 + (double) GameSession.GetInstance().stage * 0.1;
    double baseValue = 0.0;
    // The icon index runs from 0 to 99, so the texture list must hold at least 100 entries or the
    // indexing on the next line fails. The index is also kept in Charges, where Combine reads it
    // back.
    int iconIndex = ItemFactory.Rng.Next(0, 100);
    Texture2D icon = GameSession.GetInstance().textures.GetTextureList()[iconIndex];
    int level = GameSession.GetInstance().stage;
    // The current stage appears in the name as the tier number and later becomes Rank.
    string name = ItemFactory.BuildItemName(itemRarity, level);
    int stock = 0;
    // RollStats zeroes every out value and then fills at most one, so all but one of these stay 0.
    ItemFactory.RollStats(special, rarityMultiplier, levelMultiplier, out float bonusA, out float bonusB, out int flatBonus, out float bonusC, out float cappedBonus, out float bonusD, out float sharpness, stat);
    // This only ever raises the value: a rolled 2 with minFlatBonus 5 becomes 5, while a rolled 7
    // stays 7. The floor also applies when RollStats chose another stat, turning that 0 into
    // minFlatBonus.
    if (minFlatBonus > 0)
      flatBonus = Math.Max(flatBonus, minFlatBonus);
    // Combine passes the summed Value, MaxStack, Durability and MinDamage into the four slots that
    // take bonusB, flatBonus, stock and cappedBonus here, and MaxDamage, Range and Speed into the
    // last three. The 5f sits where Combine passes Radius, which the Cast methods copy into
    // CooldownTimer.
    ItemDefinition item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 0, 5f, null, null, null, bonusA, bonusC, bonusD);
    Callback? model;
    string? modelName;
    string? modelDescription;
    int modelIndex;
    // The default -1, or any index past the end of ConsumablePool, falls back to a random roll
    // that may return no callback.
    if (consumableIndex < 0 || consumableIndex >= ItemFactory.ConsumablePool.Count)
    {
      (model, modelName, modelDescription, modelIndex) = ItemFactory.RollConsumable(itemRarity);
    }
    else
    {
      // Item1 is invoked, so each item gets its own newly built Callback rather than one shared
      // with the pool.
      model = ItemFactory.ConsumablePool[consumableIndex].Item1();
      modelName = ItemFactory.ConsumablePool[consumableIndex].Item2;
      modelDescription = ItemFactory.ConsumablePool[consumableIndex].Item3;
      modelIndex = consumableIndex;
    }
    // An item with a callback is rebuilt with 20 and 10f in place of 0 and 5f, so its Radius, and
    // therefore its cast cooldown, is 10. Only this creation path sets IsEnabled; the other two
    // leave it as the constructor sets it.
    if (model != null)
    {
      item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 20, 10f, model, modelName, modelDescription, bonusA, bonusC, bonusD);
      item.MaxCharges = new int?(modelIndex);
      item.IsEnabled = true;
    }
    // Sockets carries the registry key, so an item can be looked up again through FindItemById
    // with this value.
    item.Sockets = seed;
    item.Charges = iconIndex;
    item.Sharpness = sharpness;
    // Any nonzero trait argument wins; ItemTrait.None, which is compared here as byte 0, means
    // roll one from the item's rarity.
    item.Traits = (byte) trait != (byte) 0 ? trait : TraitUtility.RollTraitWithChance(itemRarity, ItemFactory.Rng);
    item.Rank = level;
    // The drawback runs before AssignRandomTier, but ApplyRandomDrawback returns straight away for
    // CURSED items, so an item that gets a tier never also gets a drawback.
    ItemFactory.ApplyRandomDrawback(item);
    ElementalEffects.TryApplyRandomEffect(item, ItemFactory.Rng);
    if (applyCurse)
      ItemFactory.AssignRandomTier(item);
    ItemFactory.ItemsById[seed] = (IItem) item;
    return (IItem) item;
  }

  /// <summary>
  /// Differs from CreateItem in four ways: rarity is always rolled, the callback comes from
  /// RollTreasure instead of the consumable pool, there are no stat or trait overrides, and
  /// IsEnabled is never set.
  /// </summary>
  public static IItem CreateItemForLevel(int itemLevel)
  {
    int seed = ItemFactory.CreateSeed();
    rarity itemRarity = ItemFactory.RollRarity();
    bool special = ItemFactory.Rng.Next(5) == 0;
    double rarityMultiplier = ItemFactory.GetRarityMultiplier(itemRarity);
    // itemLevel drives only the stat multiplier. The name and Rank still use GameSession.GetInstance().stage.
    double levelMultiplier = 1.0 + (double) itemLevel * 0.1;
    double baseValue = 0.0;
    int iconIndex = ItemFactory.Rng.Next(0, 100);
    Texture2D icon = GameSession.GetInstance().textures.GetTextureList()[iconIndex];
    int level = GameSession.GetInstance().stage;
    string name = ItemFactory.BuildItemName(itemRarity, level);
    int stock = 0;
    ItemFactory.RollStats(special, rarityMultiplier, levelMultiplier, out float bonusA, out float bonusB, out int flatBonus, out float bonusC, out float cappedBonus, out float bonusD, out float sharpness, (string?) null);
    ItemDefinition item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 0, 5f, null, null, null, bonusA, bonusC, bonusD);
    (Callback? model, string? modelName, string? modelDescription, int modelIndex) = ItemFactory.RollTreasure(itemRarity);
    // As in CreateItem, a callback means a rebuild with 20 and 10f, and MaxCharges records the
    // pool index, here 0 to 4 for FallbackPool or 100 and up for TreasurePool.
    if (model != null)
    {
      item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 20, 10f, model, modelName, modelDescription, bonusA, bonusC, bonusD);
      item.MaxCharges = new int?(modelIndex);
    }
    item.Sockets = seed;
    item.Charges = iconIndex;
    item.Sharpness = sharpness;
    item.Traits = TraitUtility.RollTraitWithChance(itemRarity, ItemFactory.Rng);
    item.Rank = level;
    ItemFactory.ApplyRandomDrawback(item);
    ElementalEffects.TryApplyRandomEffect(item, ItemFactory.Rng);
    // Rarity here always comes from RollRarity, so every CURSED result gets the random tier.
    if (itemRarity == rarity.CURSED)
      ItemFactory.AssignRandomTier(item);
    ItemFactory.ItemsById[seed] = (IItem) item;
    return (IItem) item;
  }

  /// <summary>
  /// Uses the caller's rarity and level multiplier, with the same callback roll as
  /// CreateItemForLevel. It never calls AssignRandomTier, even for CURSED; CreateCursedItem adds
  /// that step on top.
  /// </summary>
  public static IItem CreateItemOfRarity(int itemLevel, rarity itemRarity, bool forceSpecial = false)
  {
    int seed = ItemFactory.CreateSeed();
    bool special = forceSpecial || ItemFactory.Rng.Next(5) == 0;
    double rarityMultiplier = ItemFactory.GetRarityMultiplier(itemRarity);
    double levelMultiplier = 1.0 + (double) itemLevel * 0.1;
    double baseValue = 0.0;
    int iconIndex = ItemFactory.Rng.Next(0, 100);
    Texture2D icon = GameSession.GetInstance().textures.GetTextureList()[iconIndex];
    int level = GameSession.GetInstance().stage;
    string name = ItemFactory.BuildItemName(itemRarity, level);
    int stock = 0;
    ItemFactory.RollStats(special, rarityMultiplier, levelMultiplier, out float bonusA, out float bonusB, out int flatBonus, out float bonusC, out float cappedBonus, out float bonusD, out float sharpness, (string?) null);
    ItemDefinition item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 0, 5f, null, null, null, bonusA, bonusC, bonusD);
    (Callback? model, string? modelName, string? modelDescription, int modelIndex) = ItemFactory.RollTreasure(itemRarity);
    if (model != null)
    {
      item = new ItemDefinition(iconIndex, name, itemRarity, baseValue, icon, bonusB, flatBonus, stock, cappedBonus, 20, 10f, model, modelName, modelDescription, bonusA, bonusC, bonusD);
      item.MaxCharges = new int?(modelIndex);
    }
    item.Sockets = seed;
    item.Charges = iconIndex;
    item.Sharpness = sharpness;
    item.Traits = TraitUtility.RollTraitWithChance(itemRarity, ItemFactory.Rng);
    item.Rank = level;
    ItemFactory.ApplyRandomDrawback(item);
    ElementalEffects.TryApplyRandomEffect(item, ItemFactory.Rng);
    ItemFactory.ItemsById[seed] = (IItem) item;
    return (IItem) item;
  }

  /// <summary>
  /// Returns null when either input is null. The merged item is neither upgraded nor registered, so
  /// its Sockets is not given a new seed and FindItemById cannot find it.
  /// </summary>
  public static IItem? CombineItems(IItem first, IItem second, int upgradeChance, IItem? pendant = null, IItem? ring = null, IItem? charm = null)
  {
    return first == null || second == null ? (IItem?) null : ItemFactory.Combine(first, second, false, upgradeChance, false, pendant, ring, charm);
  }

  /// <summary>
  /// Same null rule as CombineItems, but the result can move up one rarity with probability
  /// upgradeChance percent and is registered under a new seed.
  /// </summary>
  public static IItem? CombineAndUpgrade(IItem first, IItem second, int upgradeChance, IItem? pendant = null, IItem? ring = null, IItem? charm = null)
  {
    return first == null || second == null ? (IItem?) null : ItemFactory.Combine(first, second, true, upgradeChance, true, pendant, ring, charm);
  }

  /// <summary>
  /// Merges two items into a new one. Rarity, icon and level come from the higher side, numeric
  /// stats are summed, and the callback, traits and element follow fixed priority chains in which
  /// the pendant, ring and charm arguments come first. Neither input is modified.
  /// </summary>
  private static IItem Combine(
    IItem first,
    IItem second,
    bool allowUpgrade,
    int upgradeChance,
    bool register,
    IItem? pendant = null,
    IItem? ring = null,
    IItem? charm = null)
  {
    // Higher enum value wins and a tie keeps first, so two equal items always treat first as
    // primary.
    IItem primary = (int) second.Rarity > (int) first.Rarity ? second : first;
    rarity itemRarity = (rarity) Math.Max((int) first.Rarity, (int) second.Rarity);
    // Next(0, 100) returns 0 to 99, so an upgradeChance of 30 upgrades 30 times in 100. A value of
    // 100 or more always upgrades, 0 or less never does, and GODLY or any higher value is never
    // raised.
    if (allowUpgrade && itemRarity < rarity.GODLY && ItemFactory.Rng.Next(0, 100) < upgradeChance)
      ++itemRarity;
    // Stats add with no scaling for rarity or level, except MinDamage, which is capped below.
    float value = first.Value + second.Value;
    int maxStack = first.MaxStack + second.MaxStack;
    int durability = first.Durability + second.Durability;
    float minDamage = first.MinDamage + second.MinDamage;
    // The 0.6 cap matches the cap RollStats puts on cappedBonus, which goes into the same
    // constructor slot. Example: 0.35 + 0.4 = 0.75 becomes 0.6.
    if (minDamage > 0.6f)
      minDamage = 0.6f;
    float maxDamage = first.MaxDamage + second.MaxDamage;
    float range = first.Range + second.Range;
    float speed = first.Speed + second.Speed;
    // Sharpness only exists on ItemDefinition, so any other IItem adds 0.
    float sharpness = (!(first is ItemDefinition firstDefinition) ? 0.0f : firstDefinition.Sharpness) + (!(second is ItemDefinition secondDefinition) ? 0.0f : secondDefinition.Sharpness);
    // The creation paths store the icon index in Charges, so the merged item keeps the primary's
    // icon index.
    int iconIndex = primary.Charges;
    // The texture list is only read when the primary has no Icon, using the index taken from its
    // Charges.
    Texture2D icon = primary.Icon ?? GameSession.GetInstance().textures.GetTextureList()[iconIndex];
    int level = Math.Max(first.Rank, second.Rank);
    // The name is rebuilt for the merged rarity and the higher Rank, so it gets a new random
    // prefix even when rarity did not change.
    string name = ItemFactory.BuildItemName(itemRarity, level);
    ItemDefinition item = new ItemDefinition(iconIndex, name, itemRarity, 0.0, icon, value, maxStack, durability, minDamage, 0, 5f, null, null, null, maxDamage, range, speed);
    // Callback source priority: a pendant that has one, then primary, then first, then second.
    // When none has a callback, the result keeps Tier 0 and Radius 5f from the line above.
    IItem? modelSource = pendant != null && pendant.HasModel ? pendant : (primary.HasModel ? primary : (first.HasModel ? first : (second.HasModel ? second : (IItem?) null)));
    if (modelSource != null && modelSource.HasModel)
    {
      // Tier, Radius, Model, Tooltip and Subtitle are copied as a set from the one source, so the
      // merged item casts with that source's cooldown Radius.
      item = new ItemDefinition(iconIndex, name, itemRarity, 0.0, icon, value, maxStack, durability, minDamage, modelSource.Tier, modelSource.Radius, modelSource.Model, modelSource.Tooltip, modelSource.Subtitle, maxDamage, range, speed);
      item.MaxCharges = modelSource.MaxCharges;
      // IsEnabled is only copied when the source is an ItemDefinition; otherwise it stays as the
      // constructor sets it.
      if (modelSource is ItemDefinition modelDefinition)
        item.IsEnabled = modelDefinition.IsEnabled;
    }
    item.Charges = iconIndex;
    item.Rank = level;
    item.Sharpness = sharpness;
    // Trait priority: a ring with a nonzero trait, then a nonzero primary trait, then the other
    // input's trait, which may itself be zero. Example: primary first with trait 0 and second with
    // trait 3 gives 3.
    item.Traits = ring != null && (byte) ring.Traits != (byte) 0 ? ring.Traits : ((byte) primary.Traits != (byte) 0 ? primary.Traits : ((object) primary == (object) first ? second.Traits : first.Traits));
    // Effect is only carried over for a CURSED result: from primary if it is CURSED, else from
    // first if CURSED, else from second whatever its rarity.
    if (item.Rarity == rarity.CURSED)
      item.Effect = primary.Rarity == rarity.CURSED ? primary.Effect : (first.Rarity == rarity.CURSED ? first.Effect : second.Effect);
    // Element follows the same chain as traits, with a charm whose element is nonzero at the top.
    item.Element = charm != null && (int) charm.Element != 0 ? charm.Element : ((int) primary.Element != 0 ? primary.Element : ((object) primary == (object) first ? second.Element : first.Element));
    // An input with tags takes over the look of the result, first before second. Its Tags, Icon,
    // Charges and Name replace what was built above, including the new rarity name.
    ItemDefinition? tagSource = first is ItemDefinition firstTagged && firstTagged.HasTags ? firstTagged : (second is ItemDefinition secondTagged && secondTagged.HasTags ? secondTagged : (ItemDefinition?) null);
    if (tagSource != null)
    {
      item.Tags = tagSource.Tags;
      item.SetIcon(tagSource.Icon);
      item.Charges = tagSource.Charges;
      item.SetName(tagSource.Name);
      // EquipSlot is only filled from the tagged item's Subtitle when the result has no Subtitle
      // from a callback source.
      if (string.IsNullOrEmpty(item.Subtitle))
        item.EquipSlot = tagSource.Subtitle;
    }
    // Only CombineAndUpgrade passes true, so only its results get a seed in Sockets and a registry
    // entry.
    if (register)
    {
      int seed = ItemFactory.CreateSeed();
      item.Sockets = seed;
      ItemFactory.ItemsById[seed] = (IItem) item;
    }
    return (IItem) item;
  }

  /// <summary>
  /// Order matters: a hazardous biome always yields CURSED before any roll, and a submerged biome
  /// first tries a 15 percent CURSED roll. The base table then gives COMMON for 0 to 59 (60
  /// percent), RARE for 60 to 89 (30 percent), MYTHIC for 90 to 98 (9 percent) and LEGENDARY for 99
  /// (1 percent).
  /// </summary>
  private static rarity RollRarity()
  {
    if (BiomeData.IsHazardous)
      return rarity.CURSED;
    bool submerged = BiomeData.IsSubmerged;
    if (submerged && ItemFactory.Rng.Next(100) < 15)
      return rarity.CURSED;
    int roll = ItemFactory.Rng.Next(0, 100);
    rarity itemRarity = roll < 60 ? rarity.COMMON : (roll < 90 ? rarity.RARE : (roll < 99 ? rarity.MYTHIC : rarity.LEGENDARY));
    // Submerged only: any result below CURSED has a 25 percent chance to move one enum value up.
    // Example: a roll of 70 gives RARE, which may then become the next value.
    if (submerged && itemRarity < rarity.CURSED && ItemFactory.Rng.Next(100) < 25)
      ++itemRarity;
    return itemRarity;
  }

  /// <summary>
  /// The as cast yields null when CreateItemOfRarity returns something other than an
  /// ItemDefinition; that item would still be registered, but this method returns null for it.
  /// </summary>
  public static IItem? CreateCursedItem(int itemLevel)
  {
    ItemDefinition? item = ItemFactory.CreateItemOfRarity(itemLevel, rarity.CURSED, false) as ItemDefinition;
    if (item == null)
      return (IItem?) null;
    ItemFactory.AssignRandomTier(item);
    return (IItem) item;
  }

  /// <summary>
  /// A null item is ignored. Otherwise the item is scaled by 2 and its Effect is set to one of the
  /// ItemGrade values 0 to 4, each equally likely.
  /// </summary>
  internal static void AssignRandomTier(ItemDefinition item)
  {
    if (item == null)
      return;
    item.Scale(2f);
    item.Effect = (ItemGrade) (byte) ItemFactory.Rng.Next(5);
  }

  private static void ApplyRandomDrawback(ItemDefinition item)
  {
    GameSession session = GameSession.GetInstance();
    // There is no drawback without a session, when HasActiveLayout() is false, when StreakBonus is 0 or less, for
    // tagged items, or for CURSED items.
    if (session == null || !session.HasActiveLayout() || session.StreakBonus <= 0 || item == null || item.HasTags || item.Rarity == rarity.CURSED)
      return;
    // Same shape as the scale in RollStats, but the level part comes from the item's Rank.
    // Example: RARE at Rank 10 gives 1.7 + (1.0 + 1.0) × 0.75 = 3.2.
    double scale = ItemFactory.GetRarityMultiplier(item.Rarity) + (1.0 + (double) item.Rank * 0.1) * 0.75;
    // Exactly one of three penalties, each one time in three. The first two take away (0.03 to
    // 0.09) × scale, so with NextDouble 0.5 and scale 3.2 that is 0.06 × 3.2 = 0.192. The third
    // takes away a fixed 0.01 to 0.05 with no scaling.
    switch (ItemFactory.Rng.Next(3))
    {
      case 0:
        item.AddBonuses(-(float) Math.Round((0.03 + ItemFactory.Rng.NextDouble() * 0.06) * scale, 3), 0.0f, 0.0f);
        break;
      case 1:
        item.AddBonuses(0.0f, -(float) Math.Round((0.03 + ItemFactory.Rng.NextDouble() * 0.06) * scale, 3), 0.0f);
        break;
      default:
        item.AddBonuses(0.0f, 0.0f, -(0.01f + (float) Math.Round(ItemFactory.Rng.NextDouble() * 0.04, 3)));
        break;
    }
  }

  private static string PickBaseStat()
  {
    // When HasActiveLayout() is true, one extra slot is added past the end of BaseNames; landing on it picks
    // the sharpness stat.
    int length = ItemFactory.BaseNames.Length + (GameSession.GetInstance()?.HasActiveLayout() ?? false ? 1 : 0);
    // Example: with six names and the extra slot, Next(7) returns 0 to 6, each about one time in
    // seven, and only 6 reaches the extra key.
    int index = ItemFactory.Rng.Next(length);
    return index >= ItemFactory.BaseNames.Length ? StringTable.asL() : ItemFactory.BaseNames[index];
  }

  /// <summary>
  /// Chooses one stat key and fills only its out value. A forced stat wins. Otherwise a special
  /// item gets the third BaseNames key one time in three and the fourth the rest of the time, and
  /// these are the two branches that double when special. A non-special item takes
  /// BiomeData.RandomPhrase, or PickBaseStat when that returns null.
  /// </summary>
  private static void RollStats(
    bool special,
    double rarityMultiplier,
    double levelMultiplier,
    out float bonusA,
    out float bonusB,
    out int flatBonus,
    out float bonusC,
    out float cappedBonus,
    out float bonusD,
    out float sharpness,
    string? stat = null)
  {
    bonusA = 0.0f;
    bonusB = 0.0f;
    flatBonus = 0;
    bonusC = 0.0f;
    cappedBonus = 0.0f;
    bonusD = 0.0f;
    sharpness = 0.0f;
    // A key that matches no branch below, such as a phrase from BiomeData that is not one of these
    // keys, leaves every out value at 0.
    string? chosen = stat ?? (!special ? BiomeData.RandomPhrase(ItemFactory.Rng) ?? ItemFactory.PickBaseStat() : (ItemFactory.Rng.Next(3) == 0 ? StringTable.EM() : StringTable.Fh()));
    // Example: COMMON at stage 0 gives 1.0 + 1.0 × 0.75 = 1.75.
    double scale = rarityMultiplier + levelMultiplier * 0.75;
    if (chosen == null)
      return;
    if (chosen == StringTable.Em())
    {
      // The range is (0.06 to 0.18) × scale, rounded to three places. With scale 1.75 and
      // NextDouble 0.5 that is 0.12 × 1.75 = 0.21.
      bonusA = (float) Math.Round((0.06 + ItemFactory.Rng.NextDouble() * 0.12) * scale, 3);
    }
    else if (chosen == StringTable.aFC())
    {
      // levelMultiplier is truncated to an int, so stages 0 to 9 count as 1 and 10 to 19 as 2.
      // Example: COMMON at stage 5 gives 0.02 plus up to 0.08 × 2 = 0.16. The 0.02 is added after
      // rounding.
      bonusB = 0.02f + (float) Math.Round(ItemFactory.Rng.NextDouble() * 0.08 * (rarityMultiplier + (int) levelMultiplier), 3);
    }
    else if (chosen == StringTable.EM())
    {
      // Next(1, 4) gives 1 to 3, so the base is 3 to 5 times scale, rounded and at least 1.
      // Example: base 4 with scale 1.75 gives 7; special doubles it to 14, and an active layout
      // then divides by 4 with integer division to give 3, never below 1.
      flatBonus = (int) Math.Max(1.0, Math.Round((double) (2 + ItemFactory.Rng.Next(1, 4)) * scale));
      if (special)
        flatBonus *= 2;
      if (GameSession.GetInstance()?.HasActiveLayout() ?? false)
        flatBonus = Math.Max(1, flatBonus / 4);
    }
    else if (chosen == StringTable.Fh())
    {
      bonusC = (float) Math.Round((0.06 + ItemFactory.Rng.NextDouble() * 0.12) * scale, 3);
      if (special)
        bonusC *= 2f;
    }
    else if (chosen == StringTable.aFb())
    {
      // Here the multipliers combine by product, not by sum. Example: LEGENDARY (4.0) at stage 10
      // (2.0) with NextDouble 1 gives 0.12 × 4 × 2 × 0.6 = 0.576, just under the 0.6 cap.
      cappedBonus = (float) Math.Min(0.6, Math.Round((0.05 + ItemFactory.Rng.NextDouble() * 0.07) * rarityMultiplier * levelMultiplier * 0.6, 3));
    }
    else if (chosen == StringTable.aeu())
    {
      bonusD = (float) Math.Round((0.06 + ItemFactory.Rng.NextDouble() * 0.12) * scale, 3);
    }
    else if (chosen == StringTable.asL())
    {
      // Only rarity scales this, not level. Example: LEGENDARY with NextDouble 1 gives 0.08 × 4 =
      // 0.32, which the cap cuts to 0.3.
      sharpness = (float) Math.Min(0.3, Math.Round((0.05 + ItemFactory.Rng.NextDouble() * 0.03) * rarityMultiplier, 3));
    }
  }

  /// <summary>
  /// COMMON and any rarity not listed fall to 1.0; LEGENDARY, GODLY and CURSED all share the top
  /// value.
  /// </summary>
  private static double GetRarityMultiplier(rarity itemRarity)
  {
    switch (itemRarity)
    {
      case rarity.RARE:
        return 1.7;
      case rarity.MYTHIC:
        return 2.7;
      case rarity.LEGENDARY:
      case rarity.GODLY:
      case rarity.CURSED:
        return 4.0;
      default:
        return 1.0;
    }
  }

  /// <summary>
  /// The tier number is appended after a separator string, so the level can be seen in the name.
  /// </summary>
  private static string BuildItemName(rarity equipmentRarity, int tier) => $"{ItemFactory.GenerateBaseName(equipmentRarity)}{StringTable.asl()}{tier}";

  /// <summary>
  /// The prefix pool depends on rarity and the suffix pool has one entry. Both Next calls still
  /// advance Rng, even though the suffix draw always returns 0.
  /// </summary>
  private static string GenerateBaseName(rarity itemRarity)
  {
    string[] prefixes;
    switch (itemRarity)
    {
      case rarity.COMMON:
        prefixes = new string[8]
        {
          StringTable.asM(),
          StringTable.asm(),
          StringTable.asN(),
          StringTable.asn(),
          StringTable.asO(),
          StringTable.aso(),
          StringTable.asP(),
          StringTable.asp()
        };
        break;
      case rarity.RARE:
        prefixes = new string[8]
        {
          StringTable.asQ(),
          StringTable.asq(),
          StringTable.asR(),
          StringTable.asr(),
          StringTable.asS(),
          StringTable.ass(),
          StringTable.asT(),
          StringTable.ast()
        };
        break;
      case rarity.MYTHIC:
        prefixes = new string[7]
        {
          StringTable.asU(),
          StringTable.asu(),
          StringTable.asV(),
          StringTable.asv(),
          StringTable.asW(),
          StringTable.asw(),
          StringTable.eV()
        };
        break;
      case rarity.LEGENDARY:
        prefixes = new string[6]
        {
          StringTable.asX(),
          StringTable.asx(),
          StringTable.aHx(),
          StringTable.asY(),
          StringTable.asy(),
          StringTable.FK()
        };
        break;
      case rarity.GODLY:
        prefixes = new string[6]
        {
          StringTable.aHy(),
          StringTable.asZ(),
          StringTable.asz(),
          StringTable.aTA(),
          StringTable.aTa(),
          StringTable.aTB()
        };
        break;
      case rarity.CURSED:
        prefixes = new string[6]
        {
          StringTable.aTb(),
          StringTable.aTC(),
          StringTable.aTc(),
          StringTable.aTD(),
          StringTable.zW(),
          StringTable.aTd()
        };
        break;
      default:
        // A rarity outside the six cases gets a one-entry pool, so the prefix is fixed.
        prefixes = new string[1]{ StringTable.aqR() };
        break;
    }
    string[] suffixes = new string[1]{ StringTable.aTE() };
    return prefixes[ItemFactory.Rng.Next(prefixes.Length)] + StringTable.DL() + suffixes[ItemFactory.Rng.Next(suffixes.Length)];
  }

  /// <summary>
  /// Returns null for an id that was never registered, including items from CombineItems.
  /// </summary>
  public static IItem? FindItemById(int id) => !ItemFactory.ItemsById.TryGetValue(id, out IItem? item) ? (IItem?) null : item;

  /// <summary>
  /// Below LEGENDARY in enum order only one roll in five gets a callback; LEGENDARY and above
  /// always get one. With an active layout, half of those come from TreasurePool and the rest come
  /// from FallbackPool.
  /// </summary>
  private static (Callback? Model, string? Name, string? Description, int Index) RollTreasure(rarity itemRarity)
  {
    if (ItemFactory.Rng.Next(5) != 0 && itemRarity < rarity.LEGENDARY)
      return ((Callback?) null, (string?) null, (string?) null, -1);
    if ((GameSession.GetInstance()?.HasActiveLayout() ?? false) && ItemFactory.Rng.Next(2) == 0)
    {
      int index;
      do
      {
        // Rejection sampling: draws until the name is outside ExcludedTreasureNames, so the pool
        // must hold at least one such name for the loop to end.
        index = ItemFactory.Rng.Next(ItemFactory.TreasurePool.Count);
      }
      while (ItemFactory.ExcludedTreasureNames.Contains(ItemFactory.TreasurePool[index].Item2));
      (Func<Callback> factory, string name, string description) = ItemFactory.TreasurePool[index];
      // The offset of 100 keeps treasure indices apart from FallbackPool indices 0 to 4 when read
      // back from MaxCharges.
      return (factory(), name, description, 100 + index);
    }
    int fallbackIndex = ItemFactory.Rng.Next(ItemFactory.FallbackPool.Count);
    (Func<Callback>, string, string) entry = ItemFactory.FallbackPool[fallbackIndex];
    return (entry.Item1(), entry.Item2, entry.Item3, fallbackIndex);
  }

  /// <summary>
  /// Like FallbackEntries, this hands out the live list that RollTreasure and IsTreasureName read.
  /// </summary>
  public static List<(Func<Callback>, string, string)> TreasureEntries => ItemFactory.TreasurePool;

  /// <summary>
  /// Null or empty returns false. Otherwise this is a linear scan with ordinal string equality, and
  /// it also matches the excluded names, which RollTreasure never hands out.
  /// </summary>
  public static bool IsTreasureName(string? name)
  {
    if (string.IsNullOrEmpty(name))
      return false;
    foreach ((Func<Callback>, string, string) entry in ItemFactory.TreasurePool)
    {
      if (entry.Item2 == name)
        return true;
    }
    return false;
  }

  /// <summary>
  /// Every TreasurePool entry maps to this, so all treasure items cast CastIgnite.
  /// </summary>
  private static Callback DefaultSpell() => new Callback(ItemFactory.CastIgnite);

  /// <summary>
  /// Same gate as RollTreasure: below LEGENDARY only one call in five returns a callback.
  /// Successful calls pick each of the five entries with equal chance.
  /// </summary>
  private static (Callback? Model, string? Name, string? Description, int Index) RollConsumable(rarity itemRarity)
  {
    if (ItemFactory.Rng.Next(5) != 0 && itemRarity < rarity.LEGENDARY)
      return ((Callback?) null, (string?) null, (string?) null, -1);
    int index = ItemFactory.Rng.Next(ItemFactory.ConsumablePool.Count);
    (Func<Callback>, string, string) entry = ItemFactory.ConsumablePool[index];
    return (entry.Item1(), entry.Item2, entry.Item3, index);
  }

  /// <summary>
  /// A target must be non-null and pass IsAlive(). When there is a caster, the target's Lane must also
  /// differ from the caster's Group.
  /// </summary>
  private static bool IsValidTarget(Building? caster, Enemy? enemy) => enemy != null && enemy.IsAlive() && (caster == null || enemy.Lane != caster.Group);

  /// <summary>
  /// Range uses a strict less-than on distance from origin to Position.
  /// </summary>
  private static List<Enemy> FindTargetsInRange(Building caster, Vector2 origin, float radius) => GameSession.GetInstance().ActiveLevel.GetEnemies().Values.Where<Enemy>((Func<Enemy, bool>) (enemy => ItemFactory.IsValidTarget(caster, enemy) && Vector2.Distance(enemy.Position, origin) < radius)).ToList<Enemy>();

  /// <summary>
  /// Each factory builds a new Callback on every call, so two items never share a delegate
  /// instance.
  /// </summary>
  private static Callback InfernoSpell() => new Callback(ItemFactory.CastInferno);

  private static Callback FrostStormSpell() => new Callback(ItemFactory.CastFrostStorm);

  private static Callback ArcaneLanceSpell() => new Callback(ItemFactory.CastArcaneLance);

  private static Callback DivinePillarSpell() => new Callback(ItemFactory.CastDivinePillar);

  private static Callback BlastBarrageSpell() => new Callback(ItemFactory.CastBlastBarrage);

  private static Callback SolarNovaSpell() => new Callback(ItemFactory.CastSolarNova);

  private static Callback HealingBurstSpell() => new Callback(ItemFactory.CastHealingBurst);

  private static Callback VoidImplosionSpell() => new Callback(ItemFactory.CastVoidImplosion);

  private static Callback ChainLightningSpell() => new Callback(ItemFactory.CastChainLightning);

  private static Callback MeteorRainSpell() => new Callback(ItemFactory.CastMeteorRain);

  /// <summary>
  /// The anchor point serves as the source of beams and labels, while caster.Position serves as the
  /// centre for range checks.
  /// </summary>
  private static Vector2 GetCasterPosition(Building caster) => caster.GetAnchorPoint();

  /// <summary>
  /// Does no targeting and no damage, and takes no armor: it shows a label when there is a caster
  /// and always resets the cooldown. The item argument is dereferenced and must not be null.
  /// </summary>
  private static void CastIgnite(Building caster, int cost, ItemDefinition item)
  {
    if (caster != null)
      FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6731()}", StringTable.GetString6732(), caster.GetAnchorPoint() + new Vector2(0f, 55f), Color.Gray, false, false, null, false, false, 1f, false, 0f);
    item.CooldownTimer = item.Radius;
  }

  /// <summary>
  /// Hits every valid enemy within AttackRange of the caster's Position for 3 times Damage, scaled
  /// by the item. Unlike most casts, armor is absorbed only after the hits land.
  /// </summary>
  private static void CastInferno(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, caster.AttackRange());
    if (targets.Count <= 0)
      return;
    long baseDamage = (long) (caster.Damage() * 3f);
    long damage = item.ScaleLong(caster, baseDamage);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    // The particle budget is shared across targets. Example: 4 targets give 48 / 4 = 12, clamped
    // to 8; 10 give 4; 30 give 1, raised to 2.
    int particles = Math.Clamp(48 / targets.Count, 2, 8);
    foreach (Enemy target in targets)
    {
      // Uses ComputeDamageAgainst, which returns no critical flag, so every hit here passes false
      // for it.
      long dealt = caster.ComputeDamageAgainst(damage, target);
      target.TakeHit(dealt, ElementType.Fire, caster, false, default (Color?), 1f, false, (Enemy?) null, false);
      GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(target.Position, particles, Color.OrangeRed, 0.4f, 1f);
      FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6733()}", StringTable.GetString6734(), target.Position, Color.MonoGameOrange, false, false, null, false, false, 1f, false, 0f);
    }
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    GameSession.GetInstance().GetParticleSystem().SpawnFireNova(center, caster.AttackRange(), 70);
    GameSession.GetInstance().GetParticleSystem().SpawnFlameJet(origin, 28);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6735()}", StringTable.e(), labelPosition, Color.Orange, false, false, null, false, false, 1f, false, 0f);
  }

  /// <summary>
  /// Area hit for 2 times Damage on every target, and each target also gets ApplyChill with 0.4 and
  /// a duration of 4 seconds scaled by the item. Armor is absorbed after the loop, as in
  /// CastInferno.
  /// </summary>
  private static void CastFrostStorm(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, caster.AttackRange());
    if (targets.Count <= 0)
      return;
    long baseDamage = (long) (caster.Damage() * 2f);
    long damage = item.ScaleLong(caster, baseDamage);
    float freezeDuration = item.ScaleFloat(caster, 4f);
    // Example: 5 targets give 40 / 5 = 8, clamped to 6.
    int particles = Math.Clamp(40 / targets.Count, 2, 6);
    foreach (Enemy target in targets)
    {
      long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
      target.TakeHit(dealt, ElementType.Ice, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
      target.ApplyChill(0.4f, freezeDuration);
      GameSession.GetInstance().GetParticleSystem().SpawnFrostShards(target.Position, particles, Color.AliceBlue);
      FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6736()}", StringTable.GetString6737(), target.Position, Color.LightBlue, false, false, null, false, false, 1f, false, 0f);
    }
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    GameSession.GetInstance().GetParticleSystem().SpawnSnowflakeBurst(center, caster.AttackRange(), Color.LightBlue, 6);
    GameSession.GetInstance().GetParticleSystem().SpawnSnowfall(center, caster.AttackRange(), 35);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6738()}", StringTable.F(), labelPosition, Color.LightBlue, false, false, null, false, false, 1f, false, 0f);
  }

  /// <summary>
  /// Hits a single target chosen at random from the session's random, not Rng, so spell casts do
  /// not change later item rolls.
  /// </summary>
  private static void CastArcaneLance(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, caster.AttackRange());
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    Random random = GameSession.GetInstance().random;
    Enemy target = targets[random.Next(targets.Count)];
    long baseDamage = (long) (caster.Damage() * 2f);
    long damage = item.ScaleLong(caster, baseDamage);
    long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
    float freezeDuration = item.ScaleFloat(caster, 1.5f);
    target.TakeHit(dealt, ElementType.Ice, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
    // The first argument here is 0 where CastFrostStorm passes 0.4; the scaled 1.5 second duration
    // also sets how long the crystal cage lasts.
    target.ApplyChill(0f, freezeDuration);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    GameSession.GetInstance().GetParticleSystem().SpawnTracerLine(origin, target.Position, Color.Cyan, 24);
    GameSession.GetInstance().GetParticleSystem().SpawnCrystalCage(target.Position, freezeDuration, Color.Cyan, 8, 26f, 46f);
    GameSession.GetInstance().GetParticleSystem().SpawnImplosion(target.Position, 90f, 16, Color.AliceBlue);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 45f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6739()}", StringTable.g(), labelPosition, Color.Cyan, false, false, null, false, false, 1f, false, 0f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6740()}", StringTable.GetString6741(), target.Position, Color.Cyan, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(origin, 10, Color.Cyan, 2f, 1f);
  }

  /// <summary>
  /// Wounded allies are those within AttackRange whose MaxHealth() is below ComputeSurvivability().
  /// The caster is not excluded, unlike in CastVoidImplosion. The list is built before the
  /// empty-target check, so with no enemies nothing is applied to allies either.
  /// </summary>
  private static void CastDivinePillar(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, caster.AttackRange());
    List<Building> woundedAllies = GameSession.GetInstance().BuildingsByCell.Values.Where<Building>((Func<Building, bool>) (ally => Vector2.Distance(ally.Position, center) < caster.AttackRange() && ally.MaxHealth() < ally.ComputeSurvivability())).ToList<Building>();
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    Random random = GameSession.GetInstance().random;
    Enemy target = targets[random.Next(targets.Count)];
    long baseAmount = (long) (caster.Damage() * 2f);
    long amount = item.ScaleLong(caster, baseAmount);
    // The same scaled amount goes to every ally through ApplyIncomingDamage and to the enemy
    // through TakeHit. It skips ComputeDamageFull, so this enemy hit is never critical.
    woundedAllies.ForEach((Action<Building>) (ally => ally.ApplyIncomingDamage(amount)));
    target.TakeHit(amount, ElementType.Energy, caster, false, default (Color?), 1f, false, (Enemy?) null, false);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    GameSession.GetInstance().GetParticleSystem().SpawnDivinePillar(target.Position, 70, Color.White, Color.Gold, 550f, 44f);
    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 12, Color.White, 1f);
    // Max(1, …) stops a division by zero when no ally qualifies; then the budget is 30, clamped to
    // 8, but the loop spawns nothing.
    int particles = Math.Clamp(30 / Math.Max(1, woundedAllies.Count), 3, 8);
    foreach (Building ally in woundedAllies)
      GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ally.GetAnchorPoint(), particles, Color.LightGreen, 0.4f, 1f);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6742()}", StringTable.f(), labelPosition, Color.White, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(origin, 15, Color.White, 2f, 1f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6743()}", StringTable.WY(), target.Position, Color.White, false, false, null, false, false, 1f, false, 0f);
  }

  /// <summary>
  /// Single-target hit for 4 times Damage on the enemy with the highest Health, with
  /// ElementType.None.
  /// </summary>
  private static void CastBlastBarrage(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, caster.AttackRange());
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    // OrderByDescending is a stable sort, so among enemies with equal Health the first in the
    // dictionary's enumeration order is chosen.
    Enemy target = targets.OrderByDescending<Enemy, long>((Func<Enemy, long>) (enemy => enemy.get_Health())).First<Enemy>();
    long baseDamage = (long) (caster.Damage() * 4f);
    long damage = item.ScaleLong(caster, baseDamage);
    long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
    target.TakeHit(dealt, ElementType.None, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(origin, 6, Color.White, 0.4f);
    GameSession.GetInstance().GetParticleSystem().SpawnTracerLine(origin, target.Position, Color.YellowGreen, 24);
    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 14, Color.YellowGreen, 1.1f);
    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 6, Color.White, 0.5f);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6744()}", StringTable.GetString6745(), labelPosition, Color.YellowGreen, false, false, null, false, false, 1f, false, 0f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6746()}", StringTable.WZ(), target.Position, Color.YellowGreen, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(origin, 10, Color.YellowGreen, 3f, 1f);
  }

  /// <summary>
  /// Reaches AttackRange + 600. Besides the area hit for 2.5 times Damage, it raises the caster's
  /// NextActionTick value by a stage-based amount, up to GetHalfSurvivability().
  /// </summary>
  private static void CastSolarNova(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    float radius = caster.AttackRange() + 600f;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, radius);
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    // Example: at stage 10 the base restore is 20 + 10 × 2 = 40, before item scaling.
    int baseRestore = 20 + GameSession.GetInstance().stage * 2;
    int restore = (int) item.ScaleFloat(caster, (float) baseRestore);
    // The restore is clamped to GetHalfSurvivability(), so restored is the actual gain and may be 0.
    long newValue = Math.Min(caster.NextActionTick() + restore, caster.GetHalfSurvivability());
    // If the current value already exceeds the cap, newValue is below it and restored is negative,
    // so the call below lowers the value to the cap.
    long restored = newValue - caster.NextActionTick();
    // restored is read before this setter runs; reversing the two lines would always yield 0.
    caster.NextActionTick(newValue);
    long baseDamage = (long) (caster.Damage() * 2.5f);
    long damage = item.ScaleLong(caster, baseDamage);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    int particles = Math.Clamp(45 / targets.Count, 2, 6);
    foreach (Enemy target in targets)
    {
      long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
      target.TakeHit(dealt, ElementType.Energy, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
      GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, particles, Color.Gold, 0.8f);
    }
    // The visual radius stops at 500 even though targets can be hit farther out.
    GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(origin, Math.Min(radius, 500f), Color.Gold, 60, 380f, 20, 0.9f);
    GameSession.GetInstance().GetParticleSystem().SpawnImplosion(caster.GetAnchorPoint(), 150f, 24, Color.DeepSkyBlue);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6747()}", StringTable.H(), labelPosition, Color.Gold, false, false, null, false, false, 1f, false, 0f);
    string restoreKey = $"{caster.CurrentIndex}{StringTable.GetString6748()}";
    FloatingTextManager.Show(restoreKey, $"{StringTable.bm()}{restored}{StringTable.ahD()}", caster.GetAnchorPoint(), Color.DeepSkyBlue, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(caster.GetAnchorPoint(), 15, Color.DeepSkyBlue, 1f);
  }

  /// <summary>
  /// Hits all enemies within AttackRange + 400 for 2 times Damage, then passes a share of the total
  /// dealt to the caster's ApplyIncomingDamage.
  /// </summary>
  private static void CastHealingBurst(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    float radius = caster.AttackRange() + 400f;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, radius);
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    long baseDamage = (long) (caster.Damage() * 2f);
    long damage = item.ScaleLong(caster, baseDamage);
    long totalDealt = 0L;
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    // Example: 5 targets give 50 / 5 = 10, clamped to 7.
    int particles = Math.Clamp(50 / targets.Count, 2, 7);
    foreach (Enemy target in targets)
    {
      long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
      target.TakeHit(dealt, ElementType.None, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
      totalDealt += dealt;
      GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(target.Position, origin, particles, Color.Crimson);
    }
    GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(origin, Math.Min(radius, 450f), Color.DarkViolet, 45, 380f, 15, 0.7f);
    float leech = item.ScaleFloat(caster, 0.1f);
    // Example: 1000 total dealt with a leech of 0.1 gives 100; the cast to long truncates any
    // fraction.
    long healed = (long) (totalDealt * leech);
    caster.ApplyIncomingDamage(healed);
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6749()}", StringTable.h(), labelPosition, Color.Purple, false, false, null, false, false, 1f, false, 0f);
    string healKey = $"{caster.CurrentIndex}{StringTable.aEW()}";
    FloatingTextManager.Show(healKey, $"{StringTable.bm()}{healed}{StringTable.hn()}", caster.GetAnchorPoint(), Color.Crimson, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ItemFactory.GetCasterPosition(caster), 20, Color.DarkViolet, 2f, 1f);
    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(caster.GetAnchorPoint(), 15, Color.Crimson, 1f);
  }

  /// <summary>
  /// Hits all enemies within AttackRange + 500 for 3 times Damage, with ApplyChill of 0.1 for a
  /// scaled 3 seconds, then sets to zero every running cooldown on other buildings in the same
  /// radius.
  /// </summary>
  private static void CastVoidImplosion(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    float radius = caster.AttackRange() + 500f;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, radius);
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    long baseDamage = (long) (caster.Damage() * 3f);
    long damage = item.ScaleLong(caster, baseDamage);
    float slowDuration = item.ScaleFloat(caster, 3f);
    Vector2 origin = ItemFactory.GetCasterPosition(caster);
    int particles = Math.Clamp(40 / targets.Count, 2, 5);
    foreach (Enemy target in targets)
    {
      long dealt = caster.ComputeDamageFull(damage, out bool critical, target);
      target.TakeHit(dealt, ElementType.Energy, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
      target.ApplyChill(0.1f, slowDuration);
      GameSession.GetInstance().GetParticleSystem().SpawnParticles(target.Position, particles, Color.LightSteelBlue, 0.25f);
    }
    GameSession.GetInstance().GetParticleSystem().SpawnImplosion(origin, Math.Min(radius, 420f), 45, Color.MediumPurple);
    // The caster is left out by reference, so this cast never clears its own item's cooldown,
    // which was just set.
    List<Building> allies = GameSession.GetInstance().BuildingsByCell.Values.Where<Building>((Func<Building, bool>) (ally => Vector2.Distance(ally.Position, center) < radius && !ReferenceEquals(ally, caster))).ToList<Building>();
    int resets = 0;
    foreach (Building ally in allies)
    {
      // The explicit ItemDefinition type in foreach casts each element, so every entry in Effects2
      // must be an ItemDefinition or the loop throws.
      foreach (ItemDefinition equipped in ally.Effects2)
      {
        if (equipped.CooldownTimer > 0f)
        {
          equipped.CooldownTimer = 0f;
          ++resets;
        }
      }
    }
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6750()}", StringTable.I(), labelPosition, Color.MediumPurple, false, false, null, false, false, 1f, false, 0f);
    // The reset count label is only shown when at least one cooldown was cleared.
    if (resets > 0)
    {
      string resetKey = $"{caster.CurrentIndex}{StringTable.GetString6751()}";
      FloatingTextManager.Show(resetKey, $"{resets}{StringTable.GetString6752()}", caster.GetAnchorPoint(), Color.Cyan, false, false, null, false, false, 1f, false, 0f);
    }
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ItemFactory.GetCasterPosition(caster), 25, Color.MediumPurple, 2f, 1f);
    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(caster.GetAnchorPoint(), 20, Color.DarkViolet, 1f);
  }

  /// <summary>
  /// Chains up to 7 hits. It starts at the enemy nearest the caster's Position and then jumps to
  /// the nearest enemy not yet hit within 250 of the last target. The damage factor grows by 0.25
  /// per jump, so the multiplier on Damage runs 2, 2.5, 3 up to 5 on the seventh hit.
  /// </summary>
  private static void CastChainLightning(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    float radius = caster.AttackRange() + 300f;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, radius);
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    Random random = GameSession.GetInstance().random;
    int maxJumps = 7;
    float jumpRange = 250f;
    float damageMultiplier = 1f;
    float multiplierStep = 0.25f;
    float stunChance = 0.15f;
    float stunDuration = item.ScaleFloat(caster, 1f);
    HashSet<Enemy> hit = new HashSet<Enemy>();
    // targets is non-empty at this point, so First always finds an element.
    Enemy? current = targets.OrderBy<Enemy, float>((Func<Enemy, float>) (enemy => Vector2.Distance(enemy.Position, center))).First<Enemy>();
    Vector2 lastPosition = caster.GetAnchorPoint();
    for (int jump = 0; jump < maxJumps && current != null; ++jump)
    {
      hit.Add(current);
      long baseDamage = (long) (caster.Damage() * 2f * damageMultiplier);
      long damage = item.ScaleLong(caster, baseDamage);
      long dealt = caster.ComputeDamageFull(damage, out bool critical, current);
      current.TakeHit(dealt, ElementType.Energy, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
      // Each hit has a 15 percent chance of ApplyChill with 0 and a scaled 1 second duration. The
      // jump number is appended to the label key so that labels from different jumps stay apart.
      if (random.NextDouble() < stunChance)
      {
        current.ApplyChill(0f, stunDuration);
        FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6753()}{jump}", StringTable.GetString6754(), current.Position, Color.Yellow, false, false, null, false, false, 1f, false, 0f);
      }
      GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(lastPosition, current.Position, Color.Cyan, 1f);
      GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(current.Position, 8, Color.Cyan, 0.8f);
      lastPosition = current.Position;
      damageMultiplier += multiplierStep;
      // lastPosition is updated before this query runs, so the lambda measures distance from the
      // enemy just hit. A null result ends the loop early.
      current = ItemFactory.FindTargetsInRange(caster, lastPosition, jumpRange).Where<Enemy>((Func<Enemy, bool>) (enemy => !hit.Contains(enemy))).OrderBy<Enemy, float>((Func<Enemy, float>) (enemy => Vector2.Distance(enemy.Position, lastPosition))).FirstOrDefault<Enemy>();
    }
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6755()}", StringTable.GetString6756(), labelPosition, Color.Cyan, false, false, null, false, false, 1f, false, 0f);
    string countKey = $"{caster.CurrentIndex}{StringTable.GetString6757()}";
    FloatingTextManager.Show(countKey, $"{hit.Count}{StringTable.GetString6758()}", caster.GetAnchorPoint(), Color.Yellow, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ItemFactory.GetCasterPosition(caster), 20, Color.Cyan, 2f, 1f);
    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(caster.GetAnchorPoint(), 15, Color.Yellow, 1f);
  }

  /// <summary>
  /// Picks between 3 and 7 random enemies within AttackRange + 400 as impact points. Each impact
  /// hits valid enemies within 120 of it, which may lie outside the first list, and each enemy
  /// takes damage at most once per cast.
  /// </summary>
  private static void CastMeteorRain(Building caster, int cost, ItemDefinition item)
  {
    Vector2 center = caster.Position;
    float radius = caster.AttackRange() + 400f;
    List<Enemy> targets = ItemFactory.FindTargetsInRange(caster, center, radius);
    if (targets.Count <= 0)
      return;
    caster.AbsorbArmor(cost);
    item.CooldownTimer = item.Radius;
    Random random = GameSession.GetInstance().random;
    long baseDamage = (long) (caster.Damage() * 3.5f);
    long damage = item.ScaleLong(caster, baseDamage);
    int baseMeteors = 3;
    int meteorCount = (int) item.ScaleFloat(caster, (float) baseMeteors);
    // Example: a scaled value of 4.6 truncates to 4; 9 clamps to 7; 2 is raised to 3. Fewer
    // targets than this simply mean fewer impacts.
    meteorCount = Math.Max(3, Math.Min(meteorCount, 7));
    float impactRadius = 120f;
    // Sorting by random.Next() shuffles the targets before Take, so the impact points differ
    // between casts.
    List<Enemy> impactTargets = targets.OrderBy<Enemy, int>((Func<Enemy, int>) (enemy => random.Next())).Take<Enemy>(meteorCount).ToList<Enemy>();
    int meteorsFallen = 0;
    HashSet<Enemy> hit = new HashSet<Enemy>();
    foreach (Enemy impactTarget in impactTargets)
    {
      Vector2 impact = impactTarget.Position;
      // Each meteor starts 500 to 650 units above its impact point, shifted sideways by -50 to 50.
      float height = 500f + (float) random.NextDouble() * 150f;
      float drift = ((float) random.NextDouble() - 0.5f) * 100f;
      Vector2 start = impact + new Vector2(drift, -height);
      GameSession.GetInstance().GetParticleSystem().SpawnMeteorFallParticles(start, impact, 20, Color.Yellow, Color.OrangeRed);
      GameSession.GetInstance().GetParticleSystem().SpawnMeteorShockwave(impact, impactRadius * 1.5f, Color.Orange, Color.DarkOrange, 0.9f);
      foreach (Enemy victim in ItemFactory.FindTargetsInRange(caster, impact, impactRadius))
      {
        if (!hit.Contains(victim))
        {
          long dealt = caster.ComputeDamageFull(damage, out bool critical, victim);
          victim.TakeHit(dealt, ElementType.Fire, caster, false, default (Color?), 1f, critical, (Enemy?) null, false);
          hit.Add(victim);
          // The victim's hash code goes into the label key so that each victim gets its own label.
          FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6759()}{victim.GetHashCode()}", StringTable.GetString6734(), victim.Position, Color.OrangeRed, false, false, null, false, false, 1f, false, 0f);
        }
      }
      // This counts impact points, not enemies hit; an impact whose area was already cleared still
      // counts.
      ++meteorsFallen;
    }
    Vector2 labelPosition = caster.GetAnchorPoint() + new Vector2(0f, 55f);
    FloatingTextManager.Show($"{caster.CurrentIndex}{StringTable.GetString6760()}", StringTable.GetString6761(), labelPosition, Color.Orange, false, false, null, false, false, 1f, false, 0f);
    string countKey = $"{caster.CurrentIndex}{StringTable.GetString6762()}";
    FloatingTextManager.Show(countKey, $"{meteorsFallen}{StringTable.GetString6763()}", caster.GetAnchorPoint(), Color.Yellow, false, false, null, false, false, 1f, false, 0f);
    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ItemFactory.GetCasterPosition(caster), 25, Color.OrangeRed, 2f, 1f);
    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(caster.GetAnchorPoint(), 20, Color.Orange, 1f);
  }
}
