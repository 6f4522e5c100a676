/*
 * Computes and describes elemental item effects: rolls an element onto untagged items, derives
 * per-element scaling ratios from an item's rarity tier and speed, turns those ratios into damage
 * from a caster's critical damage, and builds tooltip text. The scaling getters feed ScaleDamage
 * through the Calculate methods, and BuildTooltip calls both, so changing a getter changes damage
 * and tooltip together. GetElementalBonusMultiplier reads the caster's attunement traits and the
 * current biome, so results depend on that shared game state at call time.
 */
using System;
using EvvaBex;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework;
using App.Strings;
using Effects2;
using Items;

namespace Core;

internal static class ElementalEffects
{
        public const float ProcChance = 0.25f;

        public const float MinorMultiplier = 2f;

        public const float FireDuration = 3f;

        public const float PoisonTicks = 6f;

        public const float BloodTicks = 4f;

        public const float IceSlowPercent = 2.5f;

        public const float HolyDuration = 3f;

        public const int HolyTickCount = 3;

        public const float LightningRange = 450f;

        public const float HolyHealRatio = 0.2f;

        public const int EarthTickCount = 3;

        public const float EarthBonusRatio = 0.5f;

        public const float RadiationDuration = 4f;

        /// <summary>
        /// Lists the eight elements ToElementType accepts; a value missing here maps to None even
        /// if the enum defines it.
        /// </summary>
        public static readonly ElementType[] AllElements = new ElementType[8]
		{
			ElementType.Fire,
			ElementType.Ice,
			ElementType.Poison,
			ElementType.Lightning,
			ElementType.Blood,
			ElementType.Holy,
			ElementType.Earth,
			ElementType.Radiation
		};

	/// <summary>
	/// Shifts the rarity enum's value up by one, so a rarity whose value is 0 scales as tier 1 and
	/// every rarity term in the getters stays above zero.
	/// </summary>
	public static int RarityTier(rarity value)
	{
		return (int)value + 1;
	}

	public static void TryApplyRandomEffect(Items.ItemDefinition item, Random random)
	{
		// Only untagged items can roll an element; a null item is ignored.
		if (item != null && !item.HasTags)
		{
			// Returns early unless a session exists with an active layout and the roll is below
			// the value from BiomeData.BiomeValueOr(0.25f); a null session counts as no layout.
			if (!(GameSession.GetInstance()?.HasActiveLayout() == true) || !(random.NextDouble() < BiomeData.BiomeValueOr(0.25f)))
			{
				return;
			}
			// Overwrites any element the item already had.
			item.Element = BiomeData.RandomElement(random);
		}
	}

	/// <summary>
	/// Casts the byte and returns it only if it is one of AllElements; any other byte yields None
	/// rather than an undefined enum value.
	/// </summary>
	public static ElementType ToElementType(byte value)
	{
		ElementType elementType = (ElementType)value;
		ElementType[] array = AllElements;
		foreach (ElementType elementType2 in array)
		{
			if (elementType2 == elementType)
			{
				return elementType;
			}
		}
		return ElementType.None;
	}

	public static Color GetElementColor(ElementType element)
	{
		return ElementSpread.ElementColor(element);
	}

	public static string GetElementName(ElementType element)
	{
		// Elements outside the eight, such as None, fall to the default string.
		return element switch
		{
			ElementType.Fire => StringTable.yn(), 
			ElementType.Ice => StringTable.yO(), 
			ElementType.Poison => StringTable.yo(), 
			ElementType.Lightning => StringTable.yP(), 
			ElementType.Blood => StringTable.yp(), 
			ElementType.Holy => StringTable.aa(), 
			ElementType.Earth => StringTable.yQ(), 
			ElementType.Radiation => StringTable.yq(), 
			_ => StringTable.t(), 
		};
	}

	/// <summary>
	/// Scales a ratio to percent before formatting, e.g. 0.34 becomes 34 and then gets the suffix
	/// string.
	/// </summary>
	internal static string FormatPercent(float value)
	{
		return $"{(value * 100f).ToString(StringTable.DQ())}{StringTable.Dq()}";
	}

	public static string DescribeElement(Items.ItemDefinition item)
	{
		return $"{item.Element.ToString().ToUpperInvariant()}{StringTable.q()}{GetElementName(item.Element)}{StringTable.yR()}{RarityTier(item.Rarity)}{StringTable.cd()}";
	}

	/// <summary>
	/// Builds one element's description; with a null caster the damage figures are computed as 0
	/// and FormatDamage/FormatDamageOverTime replace them with the default string, so only ratios
	/// show.
	/// </summary>
	public static string BuildTooltip(Items.ItemDefinition item, Caster caster)
	{
		ElementType elementType = item.Element;
		string text = elementType switch
		{
			ElementType.Fire => $"{StringTable.yr()}{FormatPercent(GetPrimaryScaling(item))}{StringTable.yS()}{FormatDamageOverTime((caster != null) ? CalculateFireDamage(caster, item) : 0)}{StringTable.bU()}{3f.ToString(StringTable.DS())}{StringTable.IS()}", 
			ElementType.Ice => $"{StringTable.ys()}{FormatPercent(GetCappedScaling(item))}{StringTable.bU()}{2.5f.ToString(StringTable.DQ())}{StringTable.yT()}{FormatPercent(GetBaseScaling(item))}{StringTable.yt()}{FormatDamage((caster != null) ? CalculateLightningDamage(caster, item) : 0)}{StringTable.BL()}", 
			ElementType.Poison => $"{StringTable.yU()}{FormatPercent(GetSecondaryScaling(item))}{StringTable.yS()}{FormatDamageOverTime((caster != null) ? CalculateIceDamage(caster, item) : 0)}{StringTable.bU()}{6f.ToString(StringTable.DS())}{StringTable.yu()}", 
			ElementType.Lightning => $"{StringTable.yV()}{FormatPercent(GetCappedBonus(item))}{StringTable.yv()}{FormatDamage((caster != null) ? ScaleDamage(caster, item, GetCappedBonus(item)) : 0)}{StringTable.yW()}{450f.ToString(StringTable.DS())}{StringTable.yw()}{3f.ToString(StringTable.DS())}{StringTable.IS()}", 
			ElementType.Blood => $"{StringTable.yX()}{FormatPercent(GetTertiaryScaling(item))}{StringTable.yS()}{FormatDamageOverTime((caster != null) ? CalculatePoisonDamage(caster, item) : 0)}{StringTable.bU()}{4f.ToString(StringTable.DS())}{StringTable.yx()}{FormatPercent(GetMinorScaling(item))}{StringTable.yY()}", 
			ElementType.Holy => $"{StringTable.yy()}{3}{StringTable.yZ()}{FormatPercent(GetHeavyScaling(item))}{StringTable.yt()}{FormatDamage((caster != null) ? CalculateBloodDamage(caster, item) : 0)}{StringTable.yz()}{FormatPercent(0.2f)}{StringTable.ZA()}", 
			ElementType.Earth => $"{StringTable.yy()}{3}{StringTable.Za()}{FormatPercent(GetCappedMinor(item))}{StringTable.ZB()}{FormatPercent(GetRawBonus(item))}{StringTable.yt()}{FormatDamage((caster != null) ? CalculateHolyDamage(caster, item) : 0)}{StringTable.Zb()}{0.5f.ToString(StringTable.DQ())}{StringTable.IS()}", 
			ElementType.Radiation => $"{StringTable.ZC()}{FormatPercent(GetCappedTotal(item))}{StringTable.Zc()}{4f.ToString(StringTable.DS())}{StringTable.ZD()}", 
			_ => StringTable.t(), 
		};
		// The attunement bonus line is appended only when the multiplier exceeds 1, shown as its
		// excess in percent: 1.6 gives 60.
		float num = GetElementalBonusMultiplier(caster, item.Element);
		if (!(num <= 1f))
		{
			string prefix = text;
			text = prefix + $"{StringTable.Zd()}{((num - 1f) * 100f).ToString(StringTable.DS())}{StringTable.ZE()}";
		}
		return text + StringTable.Ze();

		string FormatDamage(long amount)
		{
			if (caster == null)
			{
				return StringTable.t();
			}
			return $"{StringTable.ZF()}{amount.ToString(StringTable.DO())}{StringTable.Zf()}";
		}

		string FormatDamageOverTime(long amount)
		{
			if (caster == null)
			{
				return StringTable.t();
			}
			return $"{StringTable.ZF()}{amount.ToString(StringTable.DO())}{StringTable.ZG()}";
		}
	}

	/// <summary>
	/// Negative speed is clamped to 0 before doubling, so speed 0.1 adds 0.2 and speed -0.3 adds
	/// nothing.
	/// </summary>
	private static float SpeedBonus(Items.ItemDefinition item)
	{
		return Math.Max(0f, item.Speed) * 2f;
	}

	/// <summary>
	/// Example: tier 2 and speed 0.1 give 0.06 + 0.08 + 0.2 = 0.34.
	/// </summary>
	public static float GetPrimaryScaling(Items.ItemDefinition item)
	{
		return 0.06f + 0.04f * RarityTier(item.Rarity) + SpeedBonus(item);
	}

	public static float GetSecondaryScaling(Items.ItemDefinition item)
	{
		return 0.04f + 0.025f * RarityTier(item.Rarity) + SpeedBonus(item);
	}

	public static float GetTertiaryScaling(Items.ItemDefinition item)
	{
		return 0.05f + 0.03f * RarityTier(item.Rarity) + SpeedBonus(item);
	}

	/// <summary>
	/// Ignores speed and caps at 0.6, reached from tier 14 (0.06 + 0.56 = 0.62, clamped).
	/// </summary>
	public static float GetCappedScaling(Items.ItemDefinition item)
	{
		return Math.Min(0.6f, 0.06f + 0.04f * RarityTier(item.Rarity));
	}

	public static float GetBaseScaling(Items.ItemDefinition item)
	{
		return 0.02f * RarityTier(item.Rarity) + SpeedBonus(item);
	}

	/// <summary>
	/// The 0.6 cap applies after speed is added, so a fast item can hit it at a low tier.
	/// </summary>
	public static float GetCappedBonus(Items.ItemDefinition item)
	{
		return Math.Min(0.6f, 0.03f * RarityTier(item.Rarity) + SpeedBonus(item));
	}

	/// <summary>
	/// Speed counts one and a half times here: tier 1 with speed 0.1 gives 0.1 + 0.3 = 0.4.
	/// </summary>
	public static float GetHeavyScaling(Items.ItemDefinition item)
	{
		return 0.1f * RarityTier(item.Rarity) + 1.5f * SpeedBonus(item);
	}

	public static float GetMinorScaling(Items.ItemDefinition item)
	{
		return 0.01f * RarityTier(item.Rarity);
	}

	/// <summary>
	/// Reaches its 0.15 cap at tier 10.
	/// </summary>
	public static float GetCappedMinor(Items.ItemDefinition item)
	{
		return Math.Min(0.15f, 0.015f * RarityTier(item.Rarity));
	}

	/// <summary>
	/// Depends on speed alone, so a zero or negative speed gives 0 and ScaleDamage then falls back
	/// to its floor of 1.
	/// </summary>
	public static float GetRawBonus(Items.ItemDefinition item)
	{
		return SpeedBonus(item);
	}

	/// <summary>
	/// Speed is weighted by 0.05 and the total capped at 0.25.
	/// </summary>
	public static float GetCappedTotal(Items.ItemDefinition item)
	{
		return Math.Min(0.25f, 0.01f * RarityTier(item.Rarity) + 0.05f * SpeedBonus(item));
	}

	/// <summary>
	/// Returns 1 unless the caster is non-null, holds at least one ElementalAttunement trait and
	/// the current biome's lib array contains the element; then each trait adds 0.3, so two traits
	/// give 1.6.
	/// </summary>
	public static float GetElementalBonusMultiplier(Caster caster, ElementType element)
	{
		if (caster == null)
		{
			return 1f;
		}
		int num = caster.CountTrait(ItemTrait.ElementalAttunement);
		if (num <= 0)
		{
			return 1f;
		}
		Modifiers modifiers = BiomeData.CurrentBiome;
		if (modifiers == null || Array.IndexOf(modifiers.lib, element) < 0)
		{
			return 1f;
		}
		return 1f + 0.3f * (float)num;
	}

	/// <summary>
	/// Multiplies critical damage by the ratio and the attunement multiplier in double, truncates
	/// toward zero and never returns below 1: 1000 × 0.34 × 1.6 = 544. A null caster throws here.
	/// </summary>
	private static long ScaleDamage(Caster caster, Items.ItemDefinition item, float scaling)
	{
		return Math.Max(1L, (long)((double)caster.GetCriticalDamage() * (double)scaling * (double)GetElementalBonusMultiplier(caster, item.Element)));
	}

	public static long CalculateFireDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetPrimaryScaling(item));
	}

	public static long CalculateIceDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetSecondaryScaling(item));
	}

	public static long CalculatePoisonDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetTertiaryScaling(item));
	}

	public static long CalculateLightningDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetBaseScaling(item));
	}

	public static long CalculateBloodDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetHeavyScaling(item));
	}

	public static long CalculateHolyDamage(Caster caster, Items.ItemDefinition item)
	{
		return ScaleDamage(caster, item, GetRawBonus(item));
	}
}
