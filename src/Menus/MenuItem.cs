/*
 * Holds plain data for one menu entry: index, text, hint, shortcut, tint color and screen area,
 * without validation.
 */
namespace Menus
{
    internal class MenuItem
    {
        public int Index { get; set; }

        public string Text { get; set; }

        public string Hint { get; set; }

        public string Shortcut { get; set; }

        public global::Microsoft.Xna.Framework.Color Tint { get; set; }

        public global::Microsoft.Xna.Framework.Rectangle Area { get; set; }
    }
}
