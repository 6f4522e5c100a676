/*
 * Holds the shared fields for every unit in combat and derives two values from them: Power scales
 * BasePower by ShieldBonus, and DamageReduction turns Armor into a capped fraction.
 */
using System;
using App.Strings;
using Microsoft.Xna.Framework;

namespace Core;

internal abstract class Combatant
{
	public string Title = StringTable.t();

	public AnimatedSprite Items;

	public long Damage = 1L;

	public long Combo = 1L;

	public double BasePower = 1.0;

	public float CritChance;

	public int Armor;

	public int Evasion;

	public long BonusGold;

	public int Rank;

	public long BonusXp;

	public int Lives;

	public float ShieldBonus;

	public int ShieldLevel;

	public float Speed;

	public int Stage;

	public Combatant Parent;

	public int Depth;

	public int Level;

	public bool AutoBoost = true;

	public float Luck;

	public Vector2 Position;

	public float Scale;

	public float Rotation;

	public float Duration = 330f;

	public bool IsReady;

	public double Power()
	{
		// ShieldBonus applies only while ShieldLevel is positive. For example, BasePower 10 with
		// ShieldBonus 0.2 gives 12 at ShieldLevel 1 and 10 at ShieldLevel 0.
		return BasePower * (1.0 + ((ShieldLevel > 0) ? ShieldBonus : 0f));
	}

	public float DamageReduction()
	{
		// Armor 150 gives 150/300 = 0.5, and from Armor 225 upward the result stays at the 0.6
		// cap.
		return Math.Min(0.6f, (float)Armor / ((float)Armor + 150f));
	}
}
