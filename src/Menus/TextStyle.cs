namespace Menus
{
    public class TextStyle
    {
        public string FontName { get; set; }

        public string FontVariant { get; set; }

        public global::Microsoft.Xna.Framework.Color Foreground { get; set; }

        /// <summary>
        /// Scale, Spacing, Opacity and Outline start at 1, so an unset style keeps them at 1;
        /// Thickness starts at 0.
        /// </summary>
        public float Scale { get; set; } = 1f;

        public float Spacing { get; set; } = 1f;

        public float Opacity { get; set; } = 1f;

        public float Outline { get; set; } = 1f;

        public float Thickness { get; set; }

        // A difficulty profile received from the host fills the name and the three scales that
        // the host sends: gold (Scale), health (Spacing) and speed (Opacity).
        public void SetName(string name) { FontName = name; }

        public void SetGoldScale(float scale) { Scale = scale; }

        public void SetPrimaryScale(float scale) { Spacing = scale; }

        public void SetSecondaryScale(float scale) { Opacity = scale; }
    }
}
