/*
 * Holds the display and behaviour data for one toolbar button: caption, icon, colours, tooltip
 * text and lines, screen bounds, a click callback, and selection and visibility flags.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud
{
    public class ToolbarButton
    {
        public Option Owner { get; set; }

        public string Name { get; set; }

        public int Id { get; set; }

        public string Caption { get; set; }

        public Color Background { get; set; } = Color.White;

        public Action Callback { get; set; }

        public bool IsSelected { get; set; }

        public bool IsVisible { get; set; }

        public Texture2D Icon { get; set; }

        public Color HoverColor { get; set; } = Color.White;

        public string Tooltip { get; set; }

        public Color BorderColor { get; set; } = Color.White;

        public List<TextRun> Lines { get; set; }

        public Rectangle Bounds { get; set; }

        /// <summary>
        /// True only when a callback is set and the button is not selected, so the currently
        /// selected button stops taking clicks.
        /// </summary>
        public bool IsClickable => Callback != null && !IsSelected;
    }
}
