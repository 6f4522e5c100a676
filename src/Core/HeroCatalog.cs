/*
 * Builds a fixed catalog of twenty hero cards in a static constructor and lets callers pick the
 * cards of one role. Definitions is filled once, on first use of the class, and ForRole then scans
 * it in list order. The catalog holds four cards for each of five roles: Tank, Holy, Archer,
 * Shadow and Warrior. Fields an entry leaves out keep the HeroDefinition defaults, such as Power
 * 1, IsStackable true and a null ExcludedRanks.
 */
using System.Collections.Generic;
using App.Strings;
using EvvaBex;

namespace Core;

internal static class HeroCatalog
{
	/// <summary>
	/// Readonly fixes only the reference; the list is assigned once, at the end of the static
	/// constructor.
	/// </summary>
	internal static readonly List<HeroDefinition> Definitions;

	/// <summary>
	/// The params keyword gathers the comma-separated arguments into a new array, which is returned
	/// as is, so each entry gets its own array.
	/// </summary>
	private static int[] RankList(params int[] ranks)
	{
		return ranks;
	}

	/// <summary>
	/// Builds a new list on every call, so callers can change it without touching Definitions; it
	/// is empty when no card has the role.
	/// </summary>
	internal static List<HeroDefinition> ForRole(HeroClass role)
	{
		// A capacity of 4 matches the four cards per role defined below; more matches simply grow
		// the list.
		List<HeroDefinition> list = new List<HeroDefinition>(4);
		foreach (HeroDefinition item in Definitions)
		{
			if (item.Role == role)
			{
				list.Add(item);
			}
		}
		return list;
	}

	/// <summary>
	/// Fills a local list and publishes it only after every entry is added, so Definitions is never
	/// seen half built.
	/// </summary>
	static HeroCatalog()
	{
		List<HeroDefinition> list = new List<HeroDefinition>();
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.U(),
			Description = StringTable.u(),
			Role = HeroClass.Tank,
			Element = Layer.b,
			Power = 0.95f,
			Level = 0,
			Ranks = RankList(1, 2),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.V()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.v(),
			Description = StringTable.W(),
			Role = HeroClass.Tank,
			Element = Layer.c,
			Power = 0.8f,
			Level = 3,
			Ranks = RankList(1, 2),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.w()
		});
		// ExcludedRanks is left null here, so AllowsRank returns true for every rank while HasRank
		// still checks all four Ranks.
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.X(),
			Description = StringTable.x(),
			Role = HeroClass.Tank,
			Element = Layer.d,
			Power = 0f,
			Level = 3,
			Ranks = RankList(1, 2, 3, 4),
			IsSignature = true,
			Flavor = StringTable.Y()
		});
		// IsStackable is set false explicitly, overriding the true default; the same is done for
		// two other cards below.
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.y(),
			Description = StringTable.Z(),
			Role = HeroClass.Tank,
			Element = Layer.E,
			Power = 0f,
			Level = 4,
			Ranks = RankList(1, 2, 3, 4),
			IsStackable = false,
			Flavor = StringTable.z()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aA(),
			Description = StringTable.aa(),
			Role = HeroClass.Holy,
			Element = Layer.A,
			Power = 1.1f,
			Level = 0,
			Ranks = RankList(1, 2, 3, 4),
			ExcludedRanks = RankList(1, 2, 3, 4),
			Flavor = StringTable.aB()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.ab(),
			Description = StringTable.aC(),
			Role = HeroClass.Holy,
			Element = Layer.D,
			Power = 1.6f,
			Level = 2,
			Ranks = RankList(1, 2, 3, 4),
			IsSignature = true,
			Flavor = StringTable.ac()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aD(),
			Description = StringTable.ad(),
			Role = HeroClass.Holy,
			Element = Layer.e,
			Power = 0.25f,
			Level = 4,
			Ranks = RankList(1, 2, 3, 4),
			IsStackable = false,
			Flavor = StringTable.aE()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.ae(),
			Description = StringTable.aF(),
			Role = HeroClass.Holy,
			Element = Layer.B,
			Power = 0.7f,
			Level = 4,
			Ranks = RankList(2, 3, 4),
			Flavor = StringTable.af()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aG(),
			Description = StringTable.ag(),
			Role = HeroClass.Archer,
			Element = Layer.A,
			Power = 1.15f,
			Level = 0,
			Ranks = RankList(1, 2, 3, 4),
			ExcludedRanks = RankList(1, 2, 3, 4),
			Flavor = StringTable.aH()
		});
		// Ranks and ExcludedRanks overlap only at 3: for rank 3 both HasRank and AllowsRank return
		// true, for rank 4 HasRank is true but AllowsRank is false, and for rank 1 it is the other
		// way round.
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.ah(),
			Description = StringTable.aI(),
			Role = HeroClass.Archer,
			Element = Layer.a,
			Power = 0.9f,
			Level = 2,
			Ranks = RankList(3, 4),
			ExcludedRanks = RankList(1, 2, 3),
			Flavor = StringTable.ai()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aJ(),
			Description = StringTable.aj(),
			Role = HeroClass.Archer,
			Element = Layer.B,
			Power = 0.6f,
			Level = 3,
			Ranks = RankList(3, 4),
			Flavor = StringTable.aK()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.ak(),
			Description = StringTable.aL(),
			Role = HeroClass.Archer,
			Element = Layer.c,
			Power = 0.75f,
			Level = 4,
			Ranks = RankList(2, 3, 4),
			ExcludedRanks = RankList(1, 2, 3, 4),
			Flavor = StringTable.al()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aM(),
			Description = StringTable.am(),
			Role = HeroClass.Shadow,
			Element = Layer.A,
			Power = 1.2f,
			Level = 0,
			Ranks = RankList(1, 2),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.aN()
		});
		// AllowsRank looks only at ExcludedRanks, so ranks 1 and 2 return false here even though
		// Ranks lists them.
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.an(),
			Description = StringTable.aO(),
			Role = HeroClass.Shadow,
			Element = Layer.A,
			Power = 1.1f,
			Level = 2,
			Ranks = RankList(1, 2, 3, 4),
			ExcludedRanks = RankList(3, 4),
			Flavor = StringTable.ao()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aP(),
			Description = StringTable.ap(),
			Role = HeroClass.Shadow,
			Element = Layer.F,
			Power = 0.6f,
			Level = 3,
			Ranks = RankList(1, 2, 3, 4),
			ExcludedRanks = RankList(1, 2, 3, 4),
			Flavor = StringTable.aQ()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aq(),
			Description = StringTable.aR(),
			Role = HeroClass.Shadow,
			Element = Layer.C,
			Power = 0.5f,
			Level = 4,
			Ranks = RankList(1, 2, 3, 4),
			Flavor = StringTable.ar()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aS(),
			Description = StringTable.@as(),
			Role = HeroClass.Warrior,
			Element = Layer.a,
			Power = 0.8f,
			Level = 0,
			Ranks = RankList(1, 2),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.aT()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.at(),
			Description = StringTable.aU(),
			Role = HeroClass.Warrior,
			Element = Layer.G,
			Power = 1f,
			Level = 3,
			Ranks = RankList(2, 3, 4),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.au()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aV(),
			Description = StringTable.av(),
			Role = HeroClass.Warrior,
			Element = Layer.e,
			Power = 0.2f,
			Level = 4,
			Ranks = RankList(1, 2, 3, 4),
			IsStackable = false,
			Flavor = StringTable.aW()
		});
		list.Add(new HeroDefinition
		{
			DisplayName = StringTable.aw(),
			Description = StringTable.aX(),
			Role = HeroClass.Warrior,
			Element = Layer.f,
			Power = 1f,
			Level = 3,
			Ranks = RankList(1, 2),
			ExcludedRanks = RankList(1, 2),
			Flavor = StringTable.ax()
		});
		// Assigned last, after all twenty Add calls; ForRole reads this list and never the local
		// one.
		Definitions = list;
	}
}
