/*
 * Rebuilds a hero's stats from its class base values, Tier and held items. Power recomputes
 * everything from scratch, and DamageReduction raises Tier before rebuilding. Both hide the
 * Combatant methods, so calls made through a Combatant reference reach the base versions instead.
 */
using System;
using System.Collections.Generic;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Hud;

internal class HeroUnit : Combatant
{
	public readonly List<ItemDefinition> Units = new List<ItemDefinition>();

	public HeroClass Kind;

	public int Tier = 1;

	public const int MaxUnits = 4;

	public List<HeroDefinition> Upgrades;

	public readonly Dictionary<string, int> NameIndex = new Dictionary<string, int>();

	public bool IsDirty;

	public float Multiplier;

	public HeroUnit(HeroClass heroClass)
	{
		IsReady = true;
		Kind = heroClass;
		Title = Caster.GetHeroNameKey(heroClass);
		Upgrades = HeroCatalog.ForRole(heroClass);
		Items = new AnimatedSprite(Caster.GetPortraitId(heroClass));
		Items.SetDirection(4);
		Duration = 540f;
		// Runs while Damage and Combo are still 1, then Combo is set to the full new Damage.
		Power();
		Combo = Damage;
	}

	public int GetCount(string name)
	{
		int count;
		return NameIndex.TryGetValue(name, out count) ? count : 0;
	}

	public new void Power()
	{
		var (basePower, baseDamage, _, _, _) = Caster.GetClassStats(Kind);
		// Tier 1 gives 1.0 and Tier 3 gives 1.2.
		float tierScale = 1f + 0.1f * (float)(Tier - 1);
		double itemPower = 0.0;
		long itemDamage = 0L;
		int itemArmor = 0;
		float powerBonus = 0f;
		float damageBonus = 0f;
		float evasionBonus = 0f;
		float critBonus = 0f;
		float multiplier = 0f;
		foreach (ItemDefinition item in Units)
		{
			if (item != null && !item.HasTags)
			{
				itemPower += item.Weight;
				itemDamage += item.Durability;
				itemArmor += item.MaxStack;
				powerBonus += item.MaxDamage;
				damageBonus += item.Range;
				evasionBonus += item.MinDamage;
				critBonus += item.Value;
				multiplier += item.Speed;
			}
		}
		int baseArmor = ((Kind == HeroClass.Tank) ? 30 : ((Kind == HeroClass.Warrior) ? 18 : ((Kind == HeroClass.Holy) ? 10 : 6)));
        int baseEvasion = ((Kind == HeroClass.Shadow) ? 8 : ((Kind == HeroClass.Archer) ? 6 : ((Kind == HeroClass.Warrior) ? 5 : ((Kind == HeroClass.Holy) ? 4 : 3))));
        float baseCrit = ((Kind == HeroClass.Shadow) ? 0.15f : ((Kind == HeroClass.Archer) ? 0.1f : 0.05f));
		long previousDamage = Damage;
		// Base damage 10 at Tier 3, with item damage 4 and bonus 0.5, gives (12 + 4) × 1.5 = 24.
		// The result is never below 1.
		Damage = Math.Max(1L, (long)(((float)baseDamage * tierScale + (float)itemDamage) * (1f + damageBonus)));
		BasePower = Math.Max(1.0, ((double)basePower * (double)tierScale + itemPower) * (double)(1f + powerBonus));
		Armor = baseArmor + itemArmor + (Tier - 1);
		CritChance = MathHelper.Clamp(baseCrit + critBonus, 0f, 0.75f);
		Evasion = baseEvasion + (int)(evasionBonus * 4f);
		Multiplier = multiplier;
		// If Damage rises from 20 to 24, Combo gains 4, capped at Damage. If Damage falls, Combo
		// is only lowered to the new Damage.
		if (previousDamage > 0 && Damage != previousDamage && Combo > 0)
		{
			Combo = Math.Min(Damage, Combo + Math.Max(0L, Damage - previousDamage));
		}
	}

	public new void DamageReduction()
	{
		Tier++;
		Power();
		if (AutoBoost)
		{
			// Adds a truncated 15% of the new Damage, capped at Damage; for Damage 40 that adds 6.
			Combo = Math.Min(Damage, Combo + (long)(Damage * 0.15f));
		}
	}
}
