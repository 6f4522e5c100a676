/*
 * Builds an enemy from explicit stats. It starts not ready, with clamped Damage and BasePower and
 * a sprite chosen by index.
 */
using System;
using App.Strings;
using Core;

namespace Hud;

internal class Enemy : Combatant
{
	public enum EnemyPhase
	{
		Idle,
		Attacking,
		Dying,
		Dead
	}

	public string Tag = StringTable.t();

	public int Index;

	public bool IsBoss;

	public bool IsElite;

	public EnemyPhase Phase;

	public Enemy(int index, string title, long damage, double basePower, int evasion, float critChance, float duration)
	{
		IsReady = false;
		Index = index;
		Title = title;
		// Damage is raised to at least 1, and Combo starts equal to that clamped value.
		Combo = (Damage = Math.Max(1L, damage));
		// Values below 1 are raised to 1.
		BasePower = Math.Max(1.0, basePower);
		Evasion = evasion;
		CritChance = critChance;
		Duration = duration;
		Items = new AnimatedSprite(index);
		Items.SetDirection(12);
	}
}
