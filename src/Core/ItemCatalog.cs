/*
 * Supplies fixed data per hero class: three strings from GetAbilityIds, a display Color from
 * GetClassColor, and a list of item definitions from GetItems. Each class's item list is built
 * once, by its Create method, the first time GetItems asks for it, and is then kept in a static
 * field. FindItem searches that same cached list. Every Create method lays out three prerequisite
 * chains of six entries plus four entries that join neighbouring chains, and Requires names the
 * first arguments of earlier entries. Any HeroClass value not named in the switches gets the
 * default ids, colour and list.
 */
using System.Collections.Generic;
using App.Strings;
using EvvaBex;
using Microsoft.Xna.Framework;

namespace Core;

/// <summary>
/// The only state is the five list fields, and the shown code assigns them only inside GetItems
/// while they are null. Each list is therefore built at most once and then shared by every caller.
/// </summary>
internal static class ItemCatalog
{
	/// <summary>
	/// Cache for HeroClass.Tank; null until the first GetItems call for that class.
	/// </summary>
	private static List<ItemDefinition> tankItems;

	private static List<ItemDefinition> holyItems;

	/// <summary>
	/// Backs every HeroClass value that GetItems does not name, not just one class.
	/// </summary>
	private static List<ItemDefinition> defaultItems;

	private static List<ItemDefinition> shadowItems;

	private static List<ItemDefinition> warriorItems;

	/// <summary>
	/// Returns the params array unchanged, so Requires(a, b) yields the array { a, b }. Chain roots
	/// pass null instead of calling Requires with no arguments, which would give an empty array.
	/// </summary>
	private static string[] Requires(params string[] ids)
	{
		return ids;
	}

	/// <summary>
	/// Builds a new three-element array on every call, so a caller that changes the array does not
	/// affect later results. The discard arm answers for every value other than Tank, Holy, Shadow
	/// and Warrior.
	/// </summary>
	public static string[] GetAbilityIds(HeroClass heroClass)
	{
		return heroClass switch
		{
			HeroClass.Tank => new string[3]
			{
				StringTable.Sn(),
				StringTable.SO(),
				StringTable.So()
			},
			HeroClass.Holy => new string[3]
			{
				StringTable.SP(),
				StringTable.Sp(),
				StringTable.SQ()
			},
			HeroClass.Shadow => new string[3]
			{
				StringTable.Sq(),
				StringTable.SR(),
				StringTable.Sr()
			},
			HeroClass.Warrior => new string[3]
			{
				StringTable.SS(),
				StringTable.Ss(),
				StringTable.ST()
			},
			_ => new string[3]
			{
				StringTable.St(),
				StringTable.SU(),
				StringTable.Su()
			},
		};
	}

	/// <summary>
	/// Each arm uses the three-int Color constructor, which gives an opaque RGB colour. A new value
	/// is made per call, and unnamed class values get the green default.
	/// </summary>
	public static Color GetClassColor(HeroClass heroClass)
	{
		return heroClass switch
		{
			HeroClass.Tank => new Color(235, 120, 55),
			HeroClass.Holy => new Color(125, 170, 255),
			HeroClass.Shadow => new Color(185, 110, 255),
			HeroClass.Warrior => new Color(235, 70, 45),
			_ => new Color(130, 220, 150),
		};
	}

	/// <summary>
	/// Each arm uses ?? so that the Create method runs only while its field is null. The first call
	/// stores the new list and later calls return that same instance. Any change a caller makes to
	/// the returned list is therefore seen by every later caller and by FindItem.
	/// </summary>
	public static List<ItemDefinition> GetItems(HeroClass heroClass)
	{
		return heroClass switch
		{
			HeroClass.Tank => tankItems ?? (tankItems = CreateTankItems()),
			HeroClass.Holy => holyItems ?? (holyItems = CreateHolyItems()),
			HeroClass.Shadow => shadowItems ?? (shadowItems = CreateShadowItems()),
			HeroClass.Warrior => warriorItems ?? (warriorItems = CreateWarriorItems()),
			_ => defaultItems ?? (defaultItems = CreateDefaultItems()),
		};
	}

	/// <summary>
	/// Does a linear search over GetItems, so it also builds the class list if this is the first
	/// request for that class.
	/// </summary>
	public static ItemDefinition FindItem(HeroClass heroClass, string key)
	{
		foreach (ItemDefinition item in GetItems(heroClass))
		{
			// Compares with ==. If two entries share a key, only the earliest one in list order is
			// ever returned.
			if (item.Key == key)
			{
				return item;
			}
		}
		// Reached for an unknown key, and also for a key that exists only in another class's list,
		// so callers must handle null.
		return null;
	}

	/// <summary>
	/// The list has three chains of six entries. The first integer is 0, 2 or 4 and the third
	/// integer matches it as 0, 1 or 2. Along each chain the second integer steps 0, 1, 2, 3, 4, 6,
	/// and every entry after the root requires the entry just before it. The last four entries use
	/// odd first integers and a second integer of 2 or 5. Each of them requires one entry from each
	/// of two neighbouring chains.
	/// </summary>
	private static List<ItemDefinition> CreateTankItems()
	{
		List<ItemDefinition> list = new List<ItemDefinition>();
		// In this list the fourth argument always repeats the first. The first argument is the
		// string that later entries pass to Requires, and null marks this entry as the root of
		// chain 0.
		list.Add(new ItemDefinition(StringTable.SV(), StringTable.Sv(), StringTable.SW(), StringTable.SV(), 0, 0, 0, null, new Grant[1]
		{
			Grant.FromTrait(ItemTrait.PhaseCloak, 1)
		}));
		// Requires(SV()) names the entry directly above, so list order follows prerequisite order
		// within the chain. The grant reuses the entry's own first argument as its text.
		list.Add(new ItemDefinition(StringTable.Sw(), StringTable.SX(), StringTable.Sx(), StringTable.Sw(), 0, 1, 0, Requires(StringTable.SV()), new Grant[1]
		{
			Grant.FromText(StringTable.Sw())
		}));
		// The list stores whatever WithQuantity returns, not the bare constructed definition.
		// Entries either omit the call or pass 2 or 3.
		list.Add(new ItemDefinition(StringTable.SY(), StringTable.Sy(), StringTable.SZ(), StringTable.SY(), 0, 2, 0, Requires(StringTable.Sw()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.DodgeRoll, 1)
		}).WithQuantity(2));
		// A Grant array can hold several grants; this one pairs a trait grant with a label grant
		// that reuses the entry's own string.
		list.Add(new ItemDefinition(StringTable.Sz(), StringTable.sA(), StringTable.sa(), StringTable.Sz(), 0, 3, 0, Requires(StringTable.SY()), new Grant[2]
		{
			Grant.FromTrait(ItemTrait.SeismicSteps, 1),
			Grant.FromLabel(StringTable.Sz())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.sB(), StringTable.sb(), StringTable.sC(), StringTable.sB(), 0, 4, 0, Requires(StringTable.Sz()), new Grant[1]
		{
			Grant.FromText(StringTable.sB())
		}));
		// The top of chain 0 jumps from second value 4 to 6, because 5 is used only by the
		// cross-chain entries below. The two amounts, 0.5 and -0.2, go to different StringTable
		// keys, and the same pair appears again at the top of the Warrior list.
		list.Add(new ItemDefinition(StringTable.sc(), StringTable.sD(), StringTable.sd(), StringTable.sc(), 0, 6, 0, Requires(StringTable.sB()), new Grant[2]
		{
			Grant.FromTextAmount(StringTable.Mj(), 0.5f),
			Grant.FromTextAmount(StringTable.ML(), -0.2f)
		}));
		// Root of chain 2: first integer 2, third integer 1, and no prerequisites.
		list.Add(new ItemDefinition(StringTable.sE(), StringTable.@as(), StringTable.se(), StringTable.sE(), 2, 0, 1, null, new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Cleave, 1)
		}));
		list.Add(new ItemDefinition(StringTable.sF(), StringTable.sf(), StringTable.sG(), StringTable.sF(), 2, 1, 1, Requires(StringTable.sE()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TwinStrike, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.sg(), StringTable.sH(), StringTable.sh(), StringTable.sg(), 2, 2, 1, Requires(StringTable.sF()), new Grant[1]
		{
			Grant.FromText(StringTable.sI())
		}));
		// One of the few entries that uses a quantity of 3.
		list.Add(new ItemDefinition(StringTable.si(), StringTable.sJ(), StringTable.sj(), StringTable.si(), 2, 3, 1, Requires(StringTable.sg()), new Grant[1]
		{
			Grant.FromText(StringTable.sK())
		}).WithQuantity(3));
		list.Add(new ItemDefinition(StringTable.sk(), StringTable.sL(), StringTable.sl(), StringTable.sk(), 2, 4, 1, Requires(StringTable.si()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.ExecutionersMark, 1)
		}));
		list.Add(new ItemDefinition(StringTable.sM(), StringTable.sm(), StringTable.sN(), StringTable.sM(), 2, 6, 1, Requires(StringTable.sk()), new Grant[1]
		{
			Grant.FromLabel(StringTable.sM())
		}));
		// Root of chain 4, the third chain: first integer 4, third integer 2, and it starts with a
		// quantity of 2.
		list.Add(new ItemDefinition(StringTable.sn(), StringTable.sO(), StringTable.so(), StringTable.sn(), 4, 0, 2, null, new Grant[1]
		{
			Grant.FromTrait(ItemTrait.SecondSkin, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.sP(), StringTable.sp(), StringTable.sQ(), StringTable.sP(), 4, 1, 2, Requires(StringTable.sn()), new Grant[1]
		{
			Grant.FromText(StringTable.sP())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.cB(), StringTable.sq(), StringTable.sR(), StringTable.cB(), 4, 2, 2, Requires(StringTable.sP()), new Grant[1]
		{
			Grant.FromText(StringTable.cB())
		}));
		list.Add(new ItemDefinition(StringTable.sr(), StringTable.sS(), StringTable.ss(), StringTable.sr(), 4, 3, 2, Requires(StringTable.cB()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Unyielding, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.sT(), StringTable.st(), StringTable.sU(), StringTable.sT(), 4, 4, 2, Requires(StringTable.sr()), new Grant[1]
		{
			Grant.FromText(StringTable.sT())
		}));
		list.Add(new ItemDefinition(StringTable.su(), StringTable.sV(), StringTable.sv(), StringTable.su(), 4, 6, 2, Requires(StringTable.sT()), new Grant[1]
		{
			Grant.FromLabel(StringTable.su())
		}));
		// First cross-chain entry, at (1, 2, 0). It requires SY(), which is chain 0 at second
		// value 2, and sg(), which is chain 2 at second value 2. Both parents must therefore exist
		// earlier in this list under those exact first arguments.
		list.Add(new ItemDefinition(StringTable.sW(), StringTable.sw(), StringTable.sX(), StringTable.sW(), 1, 2, 0, Requires(StringTable.SY(), StringTable.sg()), new Grant[1]
		{
			Grant.FromText(StringTable.sx())
		}).WithQuantity(2));
		// At (3, 2, 2) the entry sits between chains 2 and 4 and needs sg() and cB(), both at
		// second value 2.
		list.Add(new ItemDefinition(StringTable.cA(), StringTable.sY(), StringTable.sy(), StringTable.cA(), 3, 2, 2, Requires(StringTable.sg(), StringTable.cB()), new Grant[1]
		{
			Grant.FromText(StringTable.sZ())
		}));
		// The cross entries at second value 5 require the second-value-4 entries of two chains:
		// here sB() from chain 0 and sk() from chain 2.
		list.Add(new ItemDefinition(StringTable.sz(), StringTable.TA(), StringTable.Ta(), StringTable.sz(), 1, 5, 0, Requires(StringTable.sB(), StringTable.sk()), new Grant[1]
		{
			Grant.FromText(StringTable.sz())
		}));
		// Joins chains 2 and 4 through sk() and sT(), the last pair before the chain tops.
		list.Add(new ItemDefinition(StringTable.TB(), StringTable.Tb(), StringTable.TC(), StringTable.TB(), 3, 5, 2, Requires(StringTable.sk(), StringTable.sT()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TimeDilation, 1)
		}));
		// GetItems stores this instance in tankItems and hands out the same list from then on.
		return list;
	}

	/// <summary>
	/// Uses the same chain and cross-entry layout as Tank, and every entry has its own first
	/// argument. The second to fourth arguments and the grants often repeat Tank's strings: the
	/// second entry, for example, takes Sx() and Sw() from Tank's Sw() entry. Requires here must
	/// therefore name Warrior first arguments such as Tc(), not the borrowed Tank strings, or
	/// FindItem-style lookups by those keys would land on nothing in this list.
	/// </summary>
	private static List<ItemDefinition> CreateWarriorItems()
	{
		List<ItemDefinition> list = new List<ItemDefinition>();
		// The fourth argument TE() is the first argument of Holy's root entry, which shows that
		// the fourth argument is not tied to this list's own keys.
		list.Add(new ItemDefinition(StringTable.Tc(), StringTable.TD(), StringTable.Td(), StringTable.TE(), 0, 0, 0, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.Mj(), 0.15f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Te(), StringTable.TF(), StringTable.Sx(), StringTable.Sw(), 0, 1, 0, Requires(StringTable.Tc()), new Grant[1]
		{
			Grant.FromText(StringTable.Sw())
		}));
		list.Add(new ItemDefinition(StringTable.Tf(), StringTable.TG(), StringTable.sC(), StringTable.sB(), 0, 2, 0, Requires(StringTable.Te()), new Grant[1]
		{
			Grant.FromText(StringTable.sB())
		}));
		list.Add(new ItemDefinition(StringTable.Tg(), StringTable.sf(), StringTable.sG(), StringTable.sF(), 0, 3, 0, Requires(StringTable.Tf()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TwinStrike, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.TH(), StringTable.TA(), StringTable.Ta(), StringTable.sz(), 0, 4, 0, Requires(StringTable.Tg()), new Grant[1]
		{
			Grant.FromText(StringTable.sz())
		}));
		// The top of chain 0 repeats Tank's 0.5 and -0.2 amount pair and its fourth argument,
		// sc().
		list.Add(new ItemDefinition(StringTable.Th(), StringTable.sD(), StringTable.TI(), StringTable.sc(), 0, 6, 0, Requires(StringTable.TH()), new Grant[2]
		{
			Grant.FromTextAmount(StringTable.Mj(), 0.5f),
			Grant.FromTextAmount(StringTable.ML(), -0.2f)
		}));
		list.Add(new ItemDefinition(StringTable.Ti(), StringTable.@as(), StringTable.se(), StringTable.sE(), 2, 0, 1, null, new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Cleave, 1)
		}));
		list.Add(new ItemDefinition(StringTable.TJ(), StringTable.Sy(), StringTable.SZ(), StringTable.SY(), 2, 1, 1, Requires(StringTable.Ti()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.DodgeRoll, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Tj(), StringTable.sA(), StringTable.sa(), StringTable.Sz(), 2, 2, 1, Requires(StringTable.TJ()), new Grant[2]
		{
			Grant.FromTrait(ItemTrait.SeismicSteps, 1),
			Grant.FromLabel(StringTable.Sz())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.TK(), StringTable.sJ(), StringTable.sj(), StringTable.si(), 2, 3, 1, Requires(StringTable.Tj()), new Grant[1]
		{
			Grant.FromText(StringTable.sK())
		}).WithQuantity(3));
		list.Add(new ItemDefinition(StringTable.Tk(), StringTable.sL(), StringTable.sl(), StringTable.sk(), 2, 4, 1, Requires(StringTable.TK()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.ExecutionersMark, 1)
		}));
		list.Add(new ItemDefinition(StringTable.TL(), StringTable.sm(), StringTable.sN(), StringTable.sM(), 2, 6, 1, Requires(StringTable.Tk()), new Grant[1]
		{
			Grant.FromLabel(StringTable.sM())
		}));
		// Root of chain 4, with a 0.15 amount on MK(), a key that no other list grants.
		list.Add(new ItemDefinition(StringTable.Tl(), StringTable.TM(), StringTable.Tm(), StringTable.TN(), 4, 0, 2, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.MK(), 0.15f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Tn(), StringTable.TO(), StringTable.so(), StringTable.sn(), 4, 1, 2, Requires(StringTable.Tl()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.SecondSkin, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.To(), StringTable.sp(), StringTable.sQ(), StringTable.sP(), 4, 2, 2, Requires(StringTable.Tn()), new Grant[1]
		{
			Grant.FromText(StringTable.sP())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.TP(), StringTable.Tp(), StringTable.TQ(), StringTable.sW(), 4, 3, 2, Requires(StringTable.To()), new Grant[1]
		{
			Grant.FromText(StringTable.sx())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Tq(), StringTable.sS(), StringTable.ss(), StringTable.sr(), 4, 4, 2, Requires(StringTable.TP()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Unyielding, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.TR(), StringTable.Tr(), StringTable.TS(), StringTable.sT(), 4, 6, 2, Requires(StringTable.Tq()), new Grant[1]
		{
			Grant.FromText(StringTable.sT())
		}));
		// Cross entry at (1, 2, 0). It requires Tf() and Tj(), the second-value-2 entries of
		// chains 0 and 2.
		list.Add(new ItemDefinition(StringTable.Ts(), StringTable.TT(), StringTable.sy(), StringTable.cA(), 1, 2, 0, Requires(StringTable.Tf(), StringTable.Tj()), new Grant[1]
		{
			Grant.FromText(StringTable.sZ())
		}));
		// Joins chain 2 and chain 4 through Tj() and To(), and borrows Holy's Overflow entry
		// strings (Tu(), TV()).
		list.Add(new ItemDefinition(StringTable.Tt(), StringTable.TU(), StringTable.Tu(), StringTable.TV(), 3, 2, 2, Requires(StringTable.Tj(), StringTable.To()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Overflow, 1)
		}));
		// Requires TH() and Tk(), the second-value-4 entries of chains 0 and 2.
		list.Add(new ItemDefinition(StringTable.Tv(), StringTable.TW(), StringTable.Tw(), StringTable.TX(), 1, 5, 0, Requires(StringTable.TH(), StringTable.Tk()), new Grant[1]
		{
			Grant.FromText(StringTable.Tx())
		}).WithQuantity(2));
		// The last cross entry links Tk() and Tq(), and it reuses the same second to fourth
		// arguments and grant as Tank's TimeDilation entry.
		list.Add(new ItemDefinition(StringTable.TY(), StringTable.Tb(), StringTable.TC(), StringTable.TB(), 3, 5, 2, Requires(StringTable.Tk(), StringTable.Tq()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TimeDilation, 1)
		}));
		return list;
	}

	/// <summary>
	/// Uses the same layout. Most entries have matching first and fourth arguments, except those
	/// that borrow from another class. For example, the tE() entry's fourth argument is sk(), the
	/// first argument of Tank's ExecutionersMark entry.
	/// </summary>
	private static List<ItemDefinition> CreateHolyItems()
	{
		List<ItemDefinition> list = new List<ItemDefinition>();
		list.Add(new ItemDefinition(StringTable.TE(), StringTable.Ty(), StringTable.TZ(), StringTable.TE(), 0, 0, 0, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.Mj(), 0.15f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Tz(), StringTable.tA(), StringTable.ta(), StringTable.Tz(), 0, 1, 0, Requires(StringTable.TE()), new Grant[1]
		{
			Grant.FromLabel(StringTable.Tz())
		}));
		list.Add(new ItemDefinition(StringTable.tB(), StringTable.tb(), StringTable.tC(), StringTable.tB(), 0, 2, 0, Requires(StringTable.Tz()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Spellblade, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.tc(), StringTable.tD(), StringTable.td(), StringTable.tc(), 0, 3, 0, Requires(StringTable.tB()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Combustion, 1)
		}));
		list.Add(new ItemDefinition(StringTable.tE(), StringTable.te(), StringTable.tF(), StringTable.sk(), 0, 4, 0, Requires(StringTable.tc()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.ExecutionersMark, 1)
		}));
		// The top of chain 0 is the only entry in the catalogue that grants Aftershock.
		list.Add(new ItemDefinition(StringTable.Cy(), StringTable.tf(), StringTable.tG(), StringTable.Cy(), 0, 6, 0, Requires(StringTable.tE()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Aftershock, 1)
		}));
		list.Add(new ItemDefinition(StringTable.TX(), StringTable.tg(), StringTable.Tw(), StringTable.TX(), 2, 0, 1, null, new Grant[1]
		{
			Grant.FromText(StringTable.Tx())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.tH(), StringTable.th(), StringTable.tI(), StringTable.tH(), 2, 1, 1, Requires(StringTable.TX()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.WideCast, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.TV(), StringTable.ti(), StringTable.Tu(), StringTable.TV(), 2, 2, 1, Requires(StringTable.tH()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Overflow, 1)
		}));
		list.Add(new ItemDefinition(StringTable.tJ(), StringTable.tj(), StringTable.tK(), StringTable.tJ(), 2, 3, 1, Requires(StringTable.TV()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.CooldownCascade, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.tk(), StringTable.tL(), StringTable.tl(), StringTable.tk(), 2, 4, 1, Requires(StringTable.tJ()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.EmpoweredCasting, 1)
		}));
		list.Add(new ItemDefinition(StringTable.tM(), StringTable.tm(), StringTable.tN(), StringTable.tM(), 2, 6, 1, Requires(StringTable.tk()), new Grant[1]
		{
			Grant.FromText(StringTable.tn())
		}));
		// Root of chain 4. Its amount of 0.005 is the smallest in the catalogue; other amounts
		// range from -0.2 up to 300 in the default list.
		list.Add(new ItemDefinition(StringTable.TN(), StringTable.tO(), StringTable.to(), StringTable.TN(), 4, 0, 2, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.tP(), 0.005f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.cc(), StringTable.tp(), StringTable.tQ(), StringTable.cc(), 4, 1, 2, Requires(StringTable.TN()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.SecondSkin, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.tq(), StringTable.tR(), StringTable.tr(), StringTable.tq(), 4, 2, 2, Requires(StringTable.cc()), new Grant[1]
		{
			Grant.FromLabel(StringTable.tq())
		}));
		// Uses a quantity of 3, so in this list chain 4 rather than chain 2 holds the
		// triple-quantity entry.
		list.Add(new ItemDefinition(StringTable.tS(), StringTable.ts(), StringTable.tT(), StringTable.tS(), 4, 3, 2, Requires(StringTable.tq()), new Grant[1]
		{
			Grant.FromText(StringTable.tS())
		}).WithQuantity(3));
		list.Add(new ItemDefinition(StringTable.tt(), StringTable.tU(), StringTable.TC(), StringTable.TB(), 4, 4, 2, Requires(StringTable.tS()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TimeDilation, 1)
		}));
		list.Add(new ItemDefinition(StringTable.CX(), StringTable.tu(), StringTable.TS(), StringTable.CX(), 4, 6, 2, Requires(StringTable.tt()), new Grant[1]
		{
			Grant.FromText(StringTable.sT())
		}));
		// Cross entry at (1, 2, 0). It requires tB() from chain 0 and TV() from chain 2, and it
		// grants text equal to its own first argument.
		list.Add(new ItemDefinition(StringTable.CY(), StringTable.tV(), StringTable.tv(), StringTable.CY(), 1, 2, 0, Requires(StringTable.tB(), StringTable.TV()), new Grant[1]
		{
			Grant.FromText(StringTable.CY())
		}));
		// Its 0.08 amount on tx() is also the root grant of the default and Shadow lists.
		list.Add(new ItemDefinition(StringTable.tW(), StringTable.tw(), StringTable.tX(), StringTable.tW(), 3, 2, 2, Requires(StringTable.TV(), StringTable.tq()), new Grant[1]
		{
			Grant.FromTextAmount(StringTable.tx(), 0.08f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.tY(), StringTable.sw(), StringTable.sX(), StringTable.sW(), 1, 5, 0, Requires(StringTable.tE(), StringTable.tk()), new Grant[1]
		{
			Grant.FromText(StringTable.sx())
		}).WithQuantity(2));
		// Requires tk() and tt() at second value 4, and borrows Tank's Unyielding strings through
		// fourth argument sr().
		list.Add(new ItemDefinition(StringTable.ty(), StringTable.tZ(), StringTable.tz(), StringTable.sr(), 3, 5, 2, Requires(StringTable.tk(), StringTable.tt()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Unyielding, 1)
		}));
		// Cached in holyItems by GetItems after the first call.
		return list;
	}

	/// <summary>
	/// Used for every HeroClass value that GetItems does not name. It has the same layout, and
	/// first and fourth arguments match on every entry except ud(), which borrows Tank's sz()
	/// fourth argument and grant.
	/// </summary>
	private static List<ItemDefinition> CreateDefaultItems()
	{
		List<ItemDefinition> list = new List<ItemDefinition>();
		list.Add(new ItemDefinition(StringTable.UA(), StringTable.Ua(), StringTable.tX(), StringTable.UA(), 0, 0, 0, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.tx(), 0.08f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.UB(), StringTable.Ub(), StringTable.UC(), StringTable.UB(), 0, 1, 0, Requires(StringTable.UA()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.PiercingShots, 1)
		}).WithQuantity(2));
		// The amount of 300 is the largest in the catalogue, far above the fractional amounts used
		// elsewhere, so each amount has to be read together with its own key.
		list.Add(new ItemDefinition(StringTable.Uc(), StringTable.UD(), StringTable.Ud(), StringTable.Uc(), 0, 2, 0, Requires(StringTable.UB()), new Grant[1]
		{
			Grant.FromTextAmount(StringTable.UE(), 300f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Ue(), StringTable.UF(), StringTable.Uf(), StringTable.Ue(), 0, 3, 0, Requires(StringTable.Uc()), new Grant[1]
		{
			Grant.FromText(StringTable.Ue())
		}));
		list.Add(new ItemDefinition(StringTable.Cz(), StringTable.UG(), StringTable.Ug(), StringTable.Cz(), 0, 4, 0, Requires(StringTable.Ue()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.MarkOfTheHunt, 1)
		}));
		list.Add(new ItemDefinition(StringTable.UH(), StringTable.Uh(), StringTable.UI(), StringTable.UH(), 0, 6, 0, Requires(StringTable.Cz()), new Grant[1]
		{
			Grant.FromLabel(StringTable.UH())
		}));
		list.Add(new ItemDefinition(StringTable.Ui(), StringTable.UJ(), StringTable.Uj(), StringTable.Ui(), 2, 0, 1, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.UK(), 0.1f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.dN(), StringTable.Uk(), StringTable.UL(), StringTable.dN(), 2, 1, 1, Requires(StringTable.Ui()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Volley, 1)
		}));
		list.Add(new ItemDefinition(StringTable.Ul(), StringTable.UM(), StringTable.Um(), StringTable.Ul(), 2, 2, 1, Requires(StringTable.dN()), new Grant[1]
		{
			Grant.FromText(StringTable.Ul())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.UN(), StringTable.Un(), StringTable.UO(), StringTable.UN(), 2, 3, 1, Requires(StringTable.Ul()), new Grant[1]
		{
			Grant.FromText(StringTable.UN())
		}));
		list.Add(new ItemDefinition(StringTable.Uo(), StringTable.UP(), StringTable.Up(), StringTable.Uo(), 2, 4, 1, Requires(StringTable.UN()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.DoubleDash, 1)
		}));
		list.Add(new ItemDefinition(StringTable.UQ(), StringTable.Uq(), StringTable.UR(), StringTable.UQ(), 2, 6, 1, Requires(StringTable.Uo()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.NovaDash, 1)
		}));
		list.Add(new ItemDefinition(StringTable.Ur(), StringTable.US(), StringTable.Us(), StringTable.Ur(), 4, 0, 2, null, new Grant[1]
		{
			Grant.FromText(StringTable.Ur())
		}).WithQuantity(2));
		// Pairs a trait grant with a text grant whose string differs from the entry's first
		// argument.
		list.Add(new ItemDefinition(StringTable.UT(), StringTable.Ut(), StringTable.UU(), StringTable.UT(), 4, 1, 2, Requires(StringTable.Ur()), new Grant[2]
		{
			Grant.FromTrait(ItemTrait.Corrosion, 1),
			Grant.FromText(StringTable.Uu())
		}));
		list.Add(new ItemDefinition(StringTable.UV(), StringTable.Uv(), StringTable.UW(), StringTable.UV(), 4, 2, 2, Requires(StringTable.UT()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.FrostbiteEdge, 1)
		}));
		list.Add(new ItemDefinition(StringTable.Uw(), StringTable.UX(), StringTable.Ux(), StringTable.Uw(), 4, 3, 2, Requires(StringTable.UV()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Shatter, 1)
		}));
		list.Add(new ItemDefinition(StringTable.UY(), StringTable.Uy(), StringTable.UZ(), StringTable.UY(), 4, 4, 2, Requires(StringTable.Uw()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.ChainReaction, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.Uz(), StringTable.uA(), StringTable.ua(), StringTable.Uz(), 4, 6, 2, Requires(StringTable.UY()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.StaticField, 1)
		}));
		// Cross entry at (1, 2, 0). It requires Uc() from chain 0 and Ul() from chain 2.
		list.Add(new ItemDefinition(StringTable.uB(), StringTable.ub(), StringTable.uC(), StringTable.uB(), 1, 2, 0, Requires(StringTable.Uc(), StringTable.Ul()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.BouncingBolts, 1)
		}).WithQuantity(2));
		// Joins chain 2 (Ul()) and chain 4 (UV()) at second value 2.
		list.Add(new ItemDefinition(StringTable.cb(), StringTable.uc(), StringTable.uD(), StringTable.cb(), 3, 2, 2, Requires(StringTable.Ul(), StringTable.UV()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.AdrenalSurge, 1)
		}));
		// Its second and third arguments are the same TA() and Ta() used by Tank's sz() entry.
		list.Add(new ItemDefinition(StringTable.ud(), StringTable.TA(), StringTable.Ta(), StringTable.sz(), 1, 5, 0, Requires(StringTable.Cz(), StringTable.Uo()), new Grant[1]
		{
			Grant.FromText(StringTable.sz())
		}));
		// Requires Uo() and UY(), the second-value-4 entries of chains 2 and 4, and Shadow's list
		// later reuses uE() as a fourth argument.
		list.Add(new ItemDefinition(StringTable.uE(), StringTable.ue(), StringTable.uF(), StringTable.uE(), 3, 5, 2, Requires(StringTable.Uo(), StringTable.UY()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Afterimage, 1)
		}).WithQuantity(2));
		// Stored in defaultItems and shared by every class value that falls to the default arm.
		return list;
	}

	/// <summary>
	/// Same layout again, but here almost every fourth argument and grant comes from another
	/// class's list; the root's fourth argument, for instance, is UA(), the default root's first
	/// argument. The first arguments (uf(), uH() and the rest) appear only in this list, and
	/// Requires refers to them.
	/// </summary>
	private static List<ItemDefinition> CreateShadowItems()
	{
		List<ItemDefinition> list = new List<ItemDefinition>();
		list.Add(new ItemDefinition(StringTable.uf(), StringTable.uG(), StringTable.ug(), StringTable.UA(), 0, 0, 0, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.tx(), 0.08f)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uH(), StringTable.uh(), StringTable.sG(), StringTable.sF(), 0, 1, 0, Requires(StringTable.uf()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TwinStrike, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uI(), StringTable.ui(), StringTable.uJ(), StringTable.SY(), 0, 2, 0, Requires(StringTable.uH()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.DodgeRoll, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uj(), StringTable.uK(), StringTable.sl(), StringTable.sk(), 0, 3, 0, Requires(StringTable.uI()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.ExecutionersMark, 1)
		}));
		list.Add(new ItemDefinition(StringTable.uk(), StringTable.uL(), StringTable.Ta(), StringTable.sz(), 0, 4, 0, Requires(StringTable.uj()), new Grant[1]
		{
			Grant.FromText(StringTable.sz())
		}));
		list.Add(new ItemDefinition(StringTable.ul(), StringTable.uM(), StringTable.um(), StringTable.UH(), 0, 6, 0, Requires(StringTable.uk()), new Grant[1]
		{
			Grant.FromLabel(StringTable.UH())
		}));
		list.Add(new ItemDefinition(StringTable.uN(), StringTable.UJ(), StringTable.Uj(), StringTable.Ui(), 2, 0, 1, null, new Grant[1]
		{
			Grant.FromTextAmount(StringTable.UK(), 0.1f)
		}).WithQuantity(2));
		// Root-adjacent entry in chain 2 that borrows SV(), the first argument of Tank's chain 0
		// root, together with its PhaseCloak grant.
		list.Add(new ItemDefinition(StringTable.un(), StringTable.uO(), StringTable.uo(), StringTable.SV(), 2, 1, 1, Requires(StringTable.uN()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.PhaseCloak, 1)
		}));
		list.Add(new ItemDefinition(StringTable.uP(), StringTable.up(), StringTable.uQ(), StringTable.Uo(), 2, 2, 1, Requires(StringTable.un()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.DoubleDash, 1)
		}));
		list.Add(new ItemDefinition(StringTable.uq(), StringTable.Un(), StringTable.UO(), StringTable.UN(), 2, 3, 1, Requires(StringTable.uP()), new Grant[1]
		{
			Grant.FromText(StringTable.UN())
		}));
		list.Add(new ItemDefinition(StringTable.uR(), StringTable.ur(), StringTable.uD(), StringTable.cb(), 2, 4, 1, Requires(StringTable.uq()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.AdrenalSurge, 1)
		}));
		list.Add(new ItemDefinition(StringTable.uS(), StringTable.us(), StringTable.uT(), StringTable.UQ(), 2, 6, 1, Requires(StringTable.uR()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.NovaDash, 1)
		}));
		// Root of chain 4, and like Warrior's second-value-5 entry it borrows Holy's TX() root
		// strings and Tx() text grant.
		list.Add(new ItemDefinition(StringTable.ut(), StringTable.uU(), StringTable.Tw(), StringTable.TX(), 4, 0, 2, null, new Grant[1]
		{
			Grant.FromText(StringTable.Tx())
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uu(), StringTable.uV(), StringTable.tI(), StringTable.tH(), 4, 1, 2, Requires(StringTable.ut()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.WideCast, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uv(), StringTable.uW(), StringTable.tK(), StringTable.tJ(), 4, 2, 2, Requires(StringTable.uu()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.CooldownCascade, 1)
		}).WithQuantity(2));
		list.Add(new ItemDefinition(StringTable.uw(), StringTable.uX(), StringTable.Tu(), StringTable.TV(), 4, 3, 2, Requires(StringTable.uv()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Overflow, 1)
		}));
		list.Add(new ItemDefinition(StringTable.ux(), StringTable.uY(), StringTable.tv(), StringTable.CY(), 4, 4, 2, Requires(StringTable.uw()), new Grant[1]
		{
			Grant.FromText(StringTable.CY())
		}));
		list.Add(new ItemDefinition(StringTable.uy(), StringTable.uZ(), StringTable.tN(), StringTable.tM(), 4, 6, 2, Requires(StringTable.ux()), new Grant[1]
		{
			Grant.FromText(StringTable.tn())
		}));
		// Cross entry at (1, 2, 0). It requires uI() from chain 0 and uP() from chain 2.
		list.Add(new ItemDefinition(StringTable.uz(), StringTable.sw(), StringTable.sX(), StringTable.sW(), 1, 2, 0, Requires(StringTable.uI(), StringTable.uP()), new Grant[1]
		{
			Grant.FromText(StringTable.sx())
		}).WithQuantity(2));
		// Links uP() and uv() at second value 2, and borrows the default list's Afterimage entry
		// uE() as its fourth argument.
		list.Add(new ItemDefinition(StringTable.VA(), StringTable.Va(), StringTable.VB(), StringTable.uE(), 3, 2, 2, Requires(StringTable.uP(), StringTable.uv()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Afterimage, 1)
		}).WithQuantity(2));
		// The only Cleave grant outside the Tank and Warrior chain-2 roots. It requires uk() and
		// uR().
		list.Add(new ItemDefinition(StringTable.Vb(), StringTable.VC(), StringTable.se(), StringTable.sE(), 1, 5, 0, Requires(StringTable.uk(), StringTable.uR()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.Cleave, 1)
		}));
		// The final cross entry requires uR() and ux() at second value 4, matching the pattern of
		// every other list.
		list.Add(new ItemDefinition(StringTable.Vc(), StringTable.VD(), StringTable.TC(), StringTable.TB(), 3, 5, 2, Requires(StringTable.uR(), StringTable.ux()), new Grant[1]
		{
			Grant.FromTrait(ItemTrait.TimeDilation, 1)
		}));
		// Kept in shadowItems once GetItems first builds it.
		return list;
	}
}
