using App.Strings;
using EvvaBex;

namespace Core;

/// <summary>
/// A hero card with its class, element, power and the ranks it may appear at.
/// </summary>
internal class HeroDefinition
{
	public string DisplayName;

	public string Description;

	public HeroClass Role;

	public Layer Element;

	public int Level;

	/// <summary>
	/// HasRank loops over Ranks without a null check, so every card must set it.
	/// </summary>
	public int[] Ranks;

	public int[] ExcludedRanks;

	public bool IsSignature;

	public float Power = 1f;

	public bool IsStackable = true;

	public string Flavor = StringTable.t();

	/// <summary>
	/// Returns true when the card may be offered at the provided rank.
	/// </summary>
	public bool HasRank(int rank)
	{
		int[] array = Ranks;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == rank)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true when no rank list is set or the list contains the provided rank.
	/// </summary>
	public bool AllowsRank(int rank)
	{
		// A card without ExcludedRanks passes for every rank.
		if (ExcludedRanks == null)
		{
			return true;
		}
		int[] array = ExcludedRanks;
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] == rank)
			{
				return true;
			}
		}
		return false;
	}
}
