/*
 * Builds a fixed catalogue of loot entries once, in the static constructor, each pairing a
 * localized name with a tower kind, a value, a deferred icon lookup and an optional weight and
 * rarity. FindEntry finds an entry by name. RollItem makes a weighted random pick among the
 * entries that are not excluded and passes it to CreateItem, which turns it into an ItemDefinition
 * whose rarity comes from the entry's value. Icons are fetched only when an item is created, so
 * the session's textures must be ready at that point rather than when the table is built.
 */
using System;
using System.Collections.Generic;
using Menus;
using Core;
using App.Strings;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework.Graphics;
using static App.Strings.StringTable;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Hud;

internal static class LootTable
{
	/// <summary>
	/// Filled by the static constructor. List order decides which entry FindEntry returns first for
	/// a name and the order in which RollItem walks its weights.
	/// </summary>
	internal static readonly List<LootEntry> Entries;

	static LootTable()
	{
		List<LootEntry> list = new List<LootEntry>();
		// IconFactory is a lambda, so the texture lookup through GameSession runs only when
		// CreateItem invokes it.
		list.Add(new LootEntry
		{
			ItemName = je(),
			ItemType = TowerKind.Kind03,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite33()
		});
		list.Add(new LootEntry
		{
			ItemName = jj(),
			ItemType = TowerKind.Kind05,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite36()
		});
		list.Add(new LootEntry
		{
			ItemName = jD(),
			ItemType = TowerKind.Kind07,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite37()
		});
		list.Add(new LootEntry
		{
			ItemName = jF(),
			ItemType = TowerKind.Kind18,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite52()
		});
		list.Add(new LootEntry
		{
			ItemName = jf(),
			ItemType = TowerKind.Kind25,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite34()
		});
		list.Add(new LootEntry
		{
			ItemName = jJ(),
			ItemType = TowerKind.Kind06,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite45()
		});
		list.Add(new LootEntry
		{
			ItemName = jg(),
			ItemType = TowerKind.Kind28,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture012()
		});
		list.Add(new LootEntry
		{
			ItemName = jA(),
			ItemType = TowerKind.Kind34,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture172()
		});
		list.Add(new LootEntry
		{
			ItemName = fB(),
			ItemType = TowerKind.Kind31,
			Value = 150,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture07()
		});
		list.Add(new LootEntry
		{
			ItemName = ja(),
			ItemType = TowerKind.Kind13,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite46()
		});
		list.Add(new LootEntry
		{
			ItemName = jG(),
			ItemType = TowerKind.Kind14,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite42()
		});
		list.Add(new LootEntry
		{
			ItemName = jd(),
			ItemType = TowerKind.Kind15,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite44()
		});
		list.Add(new LootEntry
		{
			ItemName = jk(),
			ItemType = TowerKind.Kind17,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite50()
		});
		list.Add(new LootEntry
		{
			ItemName = jB(),
			ItemType = TowerKind.Kind19,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite54()
		});
		list.Add(new LootEntry
		{
			ItemName = jb(),
			ItemType = TowerKind.Kind20,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite56()
		});
		list.Add(new LootEntry
		{
			ItemName = jE(),
			ItemType = TowerKind.Kind22,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite60()
		});
		list.Add(new LootEntry
		{
			ItemName = jH(),
			ItemType = TowerKind.Kind29,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture032()
		});
		list.Add(new LootEntry
		{
			ItemName = jK(),
			ItemType = TowerKind.Kind27,
			Value = 7500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite62()
		});
		list.Add(new LootEntry
		{
			ItemName = jh(),
			ItemType = TowerKind.Kind30,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture05()
		});
		list.Add(new LootEntry
		{
			ItemName = jI(),
			ItemType = TowerKind.Kind33,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture152()
		});
		list.Add(new LootEntry
		{
			ItemName = jc(),
			ItemType = TowerKind.Kind32,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetTexture13()
		});
		list.Add(new LootEntry
		{
			ItemName = ER(),
			ItemType = TowerKind.Kind09,
			Value = 1000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite43()
		});
		list.Add(new LootEntry
		{
			ItemName = JZ(),
			ItemType = TowerKind.Kind23,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite64()
		});
		list.Add(new LootEntry
		{
			ItemName = jC(),
			ItemType = TowerKind.Kind26,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite68()
		});
		// Weight 3 with 26 entries gives a total of 24 + 3 + 3 = 30 when nothing is excluded, so
		// this entry is rolled with chance 3/30. RarityOverride skips the value-based rarity.
		list.Add(new LootEntry
		{
			ItemName = Hu(),
			ItemType = TowerKind.Kind10,
			Value = 800,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite39(),
			Weight = 3,
			RarityOverride = rarity.LEGENDARY
		});
		list.Add(new LootEntry
		{
			ItemName = HV(),
			ItemType = TowerKind.Kind11,
			Value = 800,
			IconFactory = () => GameSession.GetInstance().textures.GetSprite38(),
			Weight = 3,
			RarityOverride = rarity.LEGENDARY
		});
		Entries = list;
	}

	/// <summary>
	/// Linear scan with ordinal string equality. It returns the first match, or null when no entry
	/// has that name.
	/// </summary>
	internal static LootEntry FindEntry(string name)
	{
		foreach (LootEntry item in Entries)
		{
			if (item.ItemName == name)
			{
				return item;
			}
		}
		return null;
	}

	internal static ItemDefinition CreateItem(LootEntry entry, int rank)
	{
		// Override first, then thresholds on Value: 7500 gives MYTHIC, 5000 gives RARE, and 1000,
		// 800, 500 and 150 all give COMMON.
		rarity value = entry.RarityOverride ?? ((entry.Value >= 7500) ? rarity.MYTHIC : ((entry.Value >= 5000) ? rarity.RARE : rarity.COMMON));
		// Names containing the ci() text get one wrapper, the ER() and jC() entries get fixed
		// texts, and every other name gets the BEc()/BED() wrapper.
		string text = (entry.ItemName.Contains(ci()) ? (BEe() + entry.ItemName + BEF()) : ((entry.ItemName == ER()) ? BEE() : ((entry.ItemName == jC()) ? BEd() : (BEc() + entry.ItemName + BED()))));
		// Calling IconFactory here loads the texture, so this call needs a live GameSession
		// instance.
		ItemDefinition item = new ItemDefinition(0, entry.ItemName + BEf(), value, 0.0, entry.IconFactory(), 0f, 0, 0, 0f, 0, 5f, null, null, text, 0f, 0f, 0f);
		item.Sockets = ItemFactory.CreateSeed();
		// Tags keeps the bare entry name, without the BEf() suffix, in the same form FindEntry
		// matches on.
		item.Tags = entry.ItemName;
		item.Rank = rank;
		return item;
	}

	/// <summary>
	/// Returns null when every entry is excluded. A null excluded set means all entries are
	/// eligible.
	/// </summary>
	internal static ItemDefinition RollItem(Random random, HashSet<string> excluded, int rank)
	{
		List<LootEntry> list = new List<LootEntry>();
		int num = 0;
		foreach (LootEntry item in Entries)
		{
			if (excluded == null || !excluded.Contains(item.ItemName))
			{
				list.Add(item);
				// Weights below 1 count as 1, so every kept entry can be picked and the total
				// stays positive.
				num += Math.Max(1, item.Weight);
			}
		}
		// Also keeps random.Next from being called with a total of 0.
		if (list.Count == 0)
		{
			return null;
		}
		// Rolls a value in [0, total). Example: with no exclusions, a roll of 29 is reduced to 5
		// after the 24 weight-1 entries, then to 2, then to -1, which selects the last entry.
		int num2 = random.Next(num);
		foreach (LootEntry item2 in list)
		{
			// Subtracts weights using the same Math.Max rule as the total, so the walk lines up
			// exactly with the sum.
			num2 -= Math.Max(1, item2.Weight);
			if (num2 < 0)
			{
				return CreateItem(item2, rank);
			}
		}
		// Returns the last candidate if the loop finishes without the remaining roll going below
		// zero.
		return CreateItem(list[list.Count - 1], rank);
	}

	internal class LootEntry
	{
		public string ItemName;

		public TowerKind ItemType;

		public int Value;

		public Func<Texture2D> IconFactory;

		/// <summary>
		/// Null means the rarity is derived from Value in CreateItem.
		/// </summary>
		public rarity? RarityOverride;

		/// <summary>
		/// Defaults to 1, so only entries that set a larger Weight are favoured in RollItem.
		/// </summary>
		public int Weight = 1;
	}
}
