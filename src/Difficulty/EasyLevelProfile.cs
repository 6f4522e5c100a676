/*
 * Easy profile that raises the values behind Radius, Speed and ScoreValue and lowers SpawnChance.
 * It also cuts the enemy tag list to three names, replaces the spawn rules with three weighted
 * entries and picks the Exclusions list by level band. Hooks it does not override keep the base
 * defaults, and the base class caches whatever these return per level.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using EvvaBex.Interfaces;
using Menus;
using App.Strings;

namespace Difficulty;

internal sealed class EasyLevelProfile : Abilities.DifficultyProfileBase
{
	public override DifficultyLevel Difficulty => DifficultyLevel.Easy;

	protected override float ProjectileSpeed(int k)
	{
		return 11f;
	}

	protected override float EnemySpeed(int k)
	{
		return 9f;
	}

	protected override int PackSize(int k)
	{
		return 1;
	}

	protected override float SpawnChance(int k)
	{
		return 0.5f;
	}

	protected override int StartHealth(int k)
	{
		return 600;
	}

	protected override int MinCount(int k)
	{
		return 1;
	}

	protected override float AggroRange(int k)
	{
		return 0.5f;
	}

	/// <summary>
	/// Only Reinforce is capped, at Limit 10; the other two entries use int.MaxValue, and the
	/// weights 0.55, 1 and 0.45 are stored as given.
	/// </summary>
	protected override List<SpawnEntry> SpawnRules(int k)
	{
		List<SpawnEntry> list = new List<SpawnEntry>();
		List<SpawnEntry> list2 = list;
		SpawnEntry entry = new SpawnEntry();
		entry.Kind = SpawnKind.Reinforce;
		entry.Count = 1;
		entry.Limit = 10;
		entry.Weight = 0.55f;
		list2.Add(entry);
		List<SpawnEntry> list3 = list;
		SpawnEntry entry2 = new SpawnEntry();
		entry2.Kind = SpawnKind.None2;
		entry2.Count = 1;
		entry2.Limit = int.MaxValue;
		entry2.Weight = 1f;
		list3.Add(entry2);
		List<SpawnEntry> list4 = list;
		SpawnEntry entry3 = new SpawnEntry();
		entry3.Kind = SpawnKind.Merge;
		entry3.Count = 8;
		entry3.Limit = int.MaxValue;
		entry3.Weight = 0.45f;
		list4.Add(entry3);
		return list;
	}

	protected override List<string> EnemyNames(int k)
	{
		return new List<string>
		{
			StringTable.jD(),
			StringTable.jF(),
			StringTable.jf()
		};
	}

	/// <summary>
	/// Bands are tested top down, so k = 10 skips the first two and gets the three-name list. Any k
	/// at or below 3, negatives included, gets the first list, and k above 25 gets an empty one, so
	/// SpawnPicker finds no exclusion to choose from.
	/// </summary>
	protected override List<string> PriorityNames(int k)
	{
		return k switch
		{
			<= 3 => new List<string>
			{
				StringTable.Ek(),
				StringTable.fB()
			}, 
			<= 8 => new List<string> { StringTable.jD() }, 
			<= 12 => new List<string>
			{
				StringTable.eT(),
				StringTable.ER(),
				StringTable.jF()
			}, 
			<= 25 => new List<string>
			{
				StringTable.El(),
				StringTable.jD()
			}, 
			_ => new List<string>(), 
		};
	}
}
