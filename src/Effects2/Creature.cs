/*
 * Tracks a creature whose life is its Building's MaxHealth; once damage brings that to zero or
 * below, targets on it are cleared and every active-level enemy is disabled.
 */
using App.Rendering;
using Core;
using Microsoft.Xna.Framework;

namespace Effects2;

public class Creature
{
	public Vector2 Position;

	public Building Vitality;

	internal int SpawnGroup;

	public long RemainingLife()
	{
		return Vitality == null ? 0 : Vitality.MaxHealth();
	}

	internal void TakeDamage(long amount, Enemy attacker)
	{
		Vitality?.TakeDamage(amount, attacker);
		if (Vitality?.MaxHealth() <= 0L)
		{
			GameSession.GetInstance().ActiveLevel.ClearTargetsAt(this);
			foreach (Enemy item in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
			{
				item.Disable();
			}
		}
	}
}
