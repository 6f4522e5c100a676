/*
 * Holds one modifier's display text, tint and stat effects, and can copy them into a separate
 * instance. The roller scales these values per level, and a stack combines them.
 */
using Microsoft.Xna.Framework;

namespace App.Rendering
{
    public class Modifier
    {
        public Mode Kind { get; set; }

        public string Label { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public Color Tint { get; set; }

        public string Footnote { get; set; }

        /// <summary>
        /// Multipliers start at the neutral value 1. A modifier that sets only some of them leaves
        /// the others unchanged when a stack multiplies them together.
        /// </summary>
        public float DamageMultiplier { get; set; } = 1f;

        public float SpeedMultiplier { get; set; } = 1f;

        public float RangeMultiplier { get; set; } = 1f;

        public float ScaleMultiplier { get; set; } = 1f;

        public int ExtraShots { get; set; }

        public int ExtraChains { get; set; }

        public int ExtraPierce { get; set; }

        public float Cooldown { get; set; }

        public bool Homing { get; set; }

        public long Lifetime { get; set; }

        public bool Explosive { get; set; }

        /// <summary>
        /// Copies each property one by one. Every property is a value type or a string, so changing
        /// a property on the copy leaves the source untouched. A new property must be added here
        /// too.
        /// </summary>
        public Modifier Clone()
        {
            Modifier copy = new Modifier();
            copy.Kind = this.Kind;
            copy.Label = this.Label;
            copy.Title = this.Title;
            copy.Description = this.Description;
            copy.Tint = this.Tint;
            copy.Footnote = this.Footnote;
            copy.DamageMultiplier = this.DamageMultiplier;
            copy.SpeedMultiplier = this.SpeedMultiplier;
            copy.RangeMultiplier = this.RangeMultiplier;
            copy.ScaleMultiplier = this.ScaleMultiplier;
            copy.ExtraShots = this.ExtraShots;
            copy.ExtraChains = this.ExtraChains;
            copy.ExtraPierce = this.ExtraPierce;
            copy.Cooldown = this.Cooldown;
            copy.Homing = this.Homing;
            copy.Lifetime = this.Lifetime;
            copy.Explosive = this.Explosive;
            return copy;
        }
    }
}
