using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;

namespace Abilities
{
    /// <summary>
    /// Damages every target within range and shows explosion effects; does nothing when no target is in range.
    /// </summary>
    public class ProximityBlast : Ability
    {
        private const float Range = 800f;
        private const float Damage = 0.3f;

        public ProximityBlast()
        {
            Name = StringTable.GetString6772();
            Description = StringTable.GetString6773();
            Cooldown = 8;
            Tint = new Color(255, 180, 80);
        }

        /// <summary>
        /// Returns true only when at least one target was hit, so a miss can be treated as not
        /// used.
        /// </summary>
        public override bool Trigger(Enemy p, List<Creature> e)
        {
            int num = 0;

            foreach (var enemyBullet in e)
            {
                // A target is hit only if Vitality is not null, RemainingLife() is above zero, and it lies within
                // Range, inclusive of the edge.
                if (enemyBullet.Vitality != null && enemyBullet.RemainingLife() > 0 && Vector2.Distance(p.Position, enemyBullet.Position) <= Range)
                {
                    enemyBullet.Vitality.ApplyEffect(Damage, 3f);
                    num++;

                    // The particles are offset from each target's position by 150 on each axis.
                    Vector2 effectPos = enemyBullet.Position + new Vector2(150f, 150f);
                    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(effectPos, 15, Tint, 0.8f);
                }
            }

            // Without a hit, the central burst and the sound are skipped.
            if (num == 0)
            {
                return false;
            }

            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(p.Position, 30, Tint, 1.2f);
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect09(), 2f, p.Position, GameSession.GetInstance().Camera2.GetCenter(), 5000f);

            return true;
        }
    }
}
