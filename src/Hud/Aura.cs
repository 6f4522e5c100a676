/*
 * Ties a combatant to one hero and one item. It counts as active only while that hero has
 * AutoBoost on and still holds the item.
 */
using App.Strings;
using Core;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Hud;

internal class Aura : Combatant
{
	public HeroUnit Owner;

	public ItemDefinition Unit;

	public new bool Power()
	{
		return Owner != null && Owner.AutoBoost && Unit != null && Owner.Units.Contains(Unit);
	}

	public Aura(HeroUnit owner, ItemDefinition unit)
	{
		IsReady = true;
		Owner = owner;
		Unit = unit;
		string text = unit.Tags ?? StringTable.BMk();
		// Takes at most the first 12 characters of Tags, or of the fallback string when Tags is
		// null.
		Title = ((text.Length > 12) ? text.Substring(0, 12) : text);
		Evasion = owner.Evasion;
		Combo = (Damage = 1L);
	}
}
