/*
 * Holds the data for one menu row: title, description, icon, tint, screen bounds, scale, a select
 * action and an enabled check. All values are plain get/set pairs except DisplayText, which builds
 * the wrapped description lazily and keeps it until Description changes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using App.Strings;

namespace Menus
{
    class MenuEntry
    {
        private string title;
        private string description;
        private string cachedDescription;
        private string displayText;
        private Texture2D icon;
        /// <summary>
        /// Starts as white, so an entry with no tint set draws untinted; scale has no initializer
        /// and starts at 0.
        /// </summary>
        private Color tint = Color.White;
        private Action onSelect;
        private Rectangle bounds;
        private float scale;
        private Func<bool> isEnabled;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string DisplayText
        {
            get
            {
                // Uses reference comparison: a new string instance with the same content still
                // triggers a rebuild, which is cheap. A null Description builds once to just the
                // two StringTable parts and is then cached.
                if (displayText == null || (object)cachedDescription != (object)Description)
                {
                    cachedDescription = Description;
                    displayText = StringTable.GL() + Description + StringTable.Hh();
                }
                return displayText;
            }
        }

        public Texture2D Icon
        {
            get { return icon; }
            set { icon = value; }
        }

        public Color Tint
        {
            get { return tint; }
            set { tint = value; }
        }

        public Action OnSelect
        {
            get { return onSelect; }
            set { onSelect = value; }
        }

        public Rectangle Bounds
        {
            get { return bounds; }
            set { bounds = value; }
        }

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Func<bool> IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

    }
}
