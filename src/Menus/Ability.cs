/*
 * Abstract base for abilities. Subclasses set Name, Description, Cooldown and Tint in their
 * constructors and implement Trigger. Its bool result is false from ProximityBlast when no
 * creature is hit, while SpiralBurst always returns true.
 */
using System.Collections.Generic;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    /// <summary>
    /// Base type for abilities with a name, description, cooldown, cost and tint.
    /// </summary>
    public abstract class Ability
    {
        public abstract bool Trigger(Enemy p, List<Creature> e);

        public string Name { get; protected set; }

        public string Description { get; protected set; }

        public int Cooldown { get; protected set; } = 8;

        public float Cost { get; protected set; }

        public Color Tint { get; protected set; } = Color.Gold;

        /// <summary>
        /// These are empty virtual per-frame hooks, and neither ProximityBlast nor SpiralBurst
        /// overrides them.
        /// </summary>
        public virtual void Update(GameTime gameTime, Enemy owner)
        {
        }

        public virtual void Draw(SpriteBatch spriteBatch, Enemy owner)
        {
        }
    }
}
