/*
 * Tracks a zone whose remaining amount is its GameContext's health, with 0 when there is no
 * context. Drain forwards damage to that context. Once health reaches zero, the zone leaves the
 * enemy collection and every listed enemy creature is marked for removal.
 */
using Boss;
using Gameplay;
using Microsoft.Xna.Framework;

namespace Game;

public class DamageZone
{
    public Vector2 Origin;
    public GameContext Status;
    internal int ticks;

    public long GetRemaining()
    {
        if (Status == null)
        {
            return 0L;
        }
        return Status.GetHealth();
    }

    internal void Drain(long amount, Creature source)
    {
        Status?.TakeDamage(amount, source);
        if (Status?.GetHealth() <= 0L)
        {
            MainGame.Instance.Enemies.Remove(this);
            foreach (Creature creature in MainGame.Instance.Enemies.GetAll())
            {
                creature.MarkForRemoval();
            }
        }
    }
}
