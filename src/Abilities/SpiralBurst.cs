using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;

namespace Abilities
{
    /// <summary>
    /// Applies a short effect to the user and shows a spiral burst with a ring of particles.
    /// </summary>
    public class SpiralBurst : Ability
    {
        public SpiralBurst()
        {
            Name = StringTable.GetString6774();
            Description = StringTable.GetString6775();
            Cooldown = 8;
            Tint = new Color(180, 100, 255);
        }

        /// <summary>
        /// Always returns true, since nothing here can cause it to fail.
        /// </summary>
        public override bool Trigger(Enemy p, List<Creature> e)
        {
            p.ApplyDamageReduction(0.5f, 0.5f, 5f);

            // The spiral centre is offset from p.Position by 125 on each axis; the ring below uses the
            // same centre.
            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(p.Position + new Vector2(125f, 125f),
                25, Tint, 1f);

            // Eight bursts are placed a quarter pi apart on a circle of radius 100; for example, i
            // of 2 gives an angle of pi/2, so the offset is (0, 100).
            for (int i = 0; i < 8; i++)
            {
                float angle = i * MathHelper.TwoPi / 8f;
                Vector2 offset = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle)) * 100f;
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(p.Position + new Vector2(125f, 125f) + offset,
                    5, Color.Cyan, 0.5f);
            }

            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect25(), 1.5f, p.Position, GameSession.GetInstance().Camera2.GetCenter(), 5000f);

            return true;
        }
    }
}
