using System;
using System.Collections.Generic;
using Menus;
using Core;
using App.Strings;
using EvvaBex.Interfaces;
using Microsoft.Xna.Framework.Graphics;
using static App.Strings.StringTable;
using Items;

namespace Hud;

internal static class LootTable
{
	internal static readonly List<LootEntry> Entries;

	static LootTable()
	{
		List<LootEntry> list = new List<LootEntry>();
		list.Add(new LootEntry
		{
			ItemName = je(),
			ItemType = G.b,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.Ba()
		});
		list.Add(new LootEntry
		{
			ItemName = jj(),
			ItemType = G.c,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.BC()
		});
		list.Add(new LootEntry
		{
			ItemName = jD(),
			ItemType = G.d,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.Bc()
		});
		list.Add(new LootEntry
		{
			ItemName = jF(),
			ItemType = G.J,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.BK()
		});
		list.Add(new LootEntry
		{
			ItemName = jf(),
			ItemType = G.m,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.BB()
		});
		list.Add(new LootEntry
		{
			ItemName = jJ(),
			ItemType = G.D,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.Bg()
		});
		list.Add(new LootEntry
		{
			ItemName = jg(),
			ItemType = G.O,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.BT()
		});
		list.Add(new LootEntry
		{
			ItemName = jA(),
			ItemType = G.R,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.bB()
		});
		list.Add(new LootEntry
		{
			ItemName = fB(),
			ItemType = G.p,
			Value = 150,
			IconFactory = () => GameSession.GetInstance().hiv.BW()
		});
		list.Add(new LootEntry
		{
			ItemName = ja(),
			ItemType = G.g,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BH()
		});
		list.Add(new LootEntry
		{
			ItemName = jG(),
			ItemType = G.H,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BF()
		});
		list.Add(new LootEntry
		{
			ItemName = jd(),
			ItemType = G.h,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BG()
		});
		list.Add(new LootEntry
		{
			ItemName = jk(),
			ItemType = G.i,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BJ()
		});
		list.Add(new LootEntry
		{
			ItemName = jB(),
			ItemType = G.j,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BL()
		});
		list.Add(new LootEntry
		{
			ItemName = jb(),
			ItemType = G.K,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BM()
		});
		list.Add(new LootEntry
		{
			ItemName = jE(),
			ItemType = G.L,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BO()
		});
		list.Add(new LootEntry
		{
			ItemName = jH(),
			ItemType = G.o,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BU()
		});
		list.Add(new LootEntry
		{
			ItemName = jK(),
			ItemType = G.n,
			Value = 7500,
			IconFactory = () => GameSession.GetInstance().hiv.BP()
		});
		list.Add(new LootEntry
		{
			ItemName = jh(),
			ItemType = G.P,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BV()
		});
		list.Add(new LootEntry
		{
			ItemName = jI(),
			ItemType = G.q,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.bA()
		});
		list.Add(new LootEntry
		{
			ItemName = jc(),
			ItemType = G.Q,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BZ()
		});
		list.Add(new LootEntry
		{
			ItemName = ER(),
			ItemType = G.e,
			Value = 1000,
			IconFactory = () => GameSession.GetInstance().hiv.Bf()
		});
		list.Add(new LootEntry
		{
			ItemName = JZ(),
			ItemType = G.l,
			Value = 5000,
			IconFactory = () => GameSession.GetInstance().hiv.BQ()
		});
		list.Add(new LootEntry
		{
			ItemName = jC(),
			ItemType = G.N,
			Value = 500,
			IconFactory = () => GameSession.GetInstance().hiv.BS()
		});
		list.Add(new LootEntry
		{
			ItemName = Hu(),
			ItemType = G.F,
			Value = 800,
			IconFactory = () => GameSession.GetInstance().hiv.Bd(),
			Weight = 3,
			RarityOverride = rarity.LEGENDARY
		});
		list.Add(new LootEntry
		{
			ItemName = HV(),
			ItemType = G.f,
			Value = 800,
			IconFactory = () => GameSession.GetInstance().hiv.BD(),
			Weight = 3,
			RarityOverride = rarity.LEGENDARY
		});
		Entries = list;
	}

	internal static LootEntry FindEntry(string name)
	{
		foreach (LootEntry item in Entries)
		{
			// Plain ordinal string match; on duplicate names the first entry in list order wins,
			// and null comes back when none matches.
			if (item.ItemName == name)
			{
				return item;
			}
		}
		return null;
	}

	internal static ItemDefinition CreateItem(LootEntry entry, int rank)
	{
		// An explicit override wins over worth. Otherwise 7500 and up is MYTHIC, 5000 to 7499 is
		// EPIC, and anything lower is COMMON; for example, worth 1000 gives COMMON.
		rarity value = entry.RarityOverride ?? ((entry.Value >= 7500) ? rarity.MYTHIC : ((entry.Value >= 5000) ? rarity.EPIC : rarity.COMMON));
		// The description is picked by name: names containing the marker text get one wrapped
		// form, two entries get fixed texts of their own, and all others get the default wrapped
		// form.
		string text = (entry.ItemName.Contains(ci()) ? (BEe() + entry.ItemName + BEF()) : ((entry.ItemName == ER()) ? BEE() : ((entry.ItemName == jC()) ? BEd() : (BEc() + entry.ItemName + BED()))));
		// The icon factory runs here, so the game session's icon source must be ready whenever an
		// item is created.
		ItemDefinition item = new ItemDefinition(0, entry.ItemName + BEf(), value, 0.0, entry.IconFactory(), 0f, 0, 0, 0f, 0, 5f, null, null, text, 0f, 0f, 0f);
		item.Sockets(ItemFactory.CreateSeed());
		item.Tags(entry.ItemName);
		item.Rank(rank);
		return item;
	}

	internal static ItemDefinition RollItem(Random random, HashSet<string> excluded, int rank)
	{
		List<LootEntry> list = new List<LootEntry>();
		int num = 0;
		foreach (LootEntry item in Entries)
		{
			// A null exclusion set means every entry is a candidate.
			if (excluded == null || !excluded.Contains(item.ItemName))
			{
				list.Add(item);
				// A weight of zero or below still counts as 1, so no listed entry is ever
				// unreachable.
				num += Math.Max(1, item.Weight);
			}
		}
		// Returns null when every entry is excluded, so callers must handle a null item.
		if (list.Count == 0)
		{
			return null;
		}
		// Draws a ticket in [0, total weight); each candidate owns a run of tickets as long as its
		// weight. With two weight-3 entries and 22 weight-1 entries the total is 28, so each
		// weight-3 entry comes up 3 times in 28.
		int num2 = random.Next(num);
		foreach (LootEntry item2 in list)
		{
			// Uses the same Math.Max(1, Weight) as the total above; if the two ever differ, the
			// ticket can land past the last run or never reach later entries.
			num2 -= Math.Max(1, item2.Weight);
			if (num2 < 0)
			{
				return CreateItem(item2, rank);
			}
		}
		// Only reached if the loop above runs out without the ticket going negative; falls back to
		// the last candidate rather than returning null.
		return CreateItem(list[list.Count - 1], rank);
	}

	/// <summary>
	/// Entries take a weight of 1 unless one is set.
	/// </summary>
	internal class LootEntry
	{
		public string ItemName;

		public G ItemType;

		public int Value;

		public Func<Texture2D> IconFactory;

		public rarity? RarityOverride;

		public int Weight = 1;
	}
}
