using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    /// <summary>
    /// One piece of tooltip text with its colour and an optional icon.
    /// </summary>
    public struct TextRun
    {
        public string Text { get; set; }

        public Color Tint { get; set; }

        /// <summary>
        /// Null when the run has no icon; the two-argument constructor always sets it so.
        /// </summary>
        public Texture2D Icon { get; set; }

        public TextRun(string text, Color tint)
        {
            Text = text;
            Tint = tint;
            Icon = null;
        }

        public TextRun(string text, Color tint, Texture2D icon)
        {
            Text = text;
            Tint = tint;
            Icon = icon;
        }
    }
}
