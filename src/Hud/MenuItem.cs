/*
 * Holds the state of one HUD menu entry: the label, level, tint, callback, flags, bounds and
 * opacity behind properties, plus several public fields. Caption builds its text from Level on
 * demand and caches it, rebuilding only when Level has changed since the last read.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud {
	public class MenuItem {
		public string Label { get { return label; } set { label = value; } }
		public int Level { get { return level; } set { level = value; } }
		public Color Tint { get { return tint; } set { tint = value; } }
		public Action Callback { get { return callback; } set { callback = value; } }
		public bool IsVisible { get { return isVisible; } set { isVisible = value; } }
		public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
		public Rectangle Bounds { get { return bounds; } set { bounds = value; } }
		public float Opacity { get { return opacity; } set { opacity = value; } }

		private string label;
		private int level;
		private Color tint;
		private Action callback;
		/// <summary>
		/// Items start visible but, unless the constructor is told otherwise, disabled.
		/// </summary>
		private bool isVisible = true;
		private bool isEnabled;
		private Rectangle bounds;
		private float opacity;
		public string name;
		public string subtitle;
		public Func<int> getCount;
		public int sortOrder = int.MinValue;
		public string url;
		public Texture2D icon;
		public bool selected;
		public string tooltip;
		public bool highlighted;
		private string captionCache;
		/// <summary>
		/// This starting value forces the first Caption read to build the text for any Level other
		/// than int.MinValue.
		/// </summary>
		private int captionLevel = int.MinValue;
		/// <summary>
		/// The Level is followed by a literal dollar sign, so Level 5 gives "5$". The cached string
		/// is reused until Level changes.
		/// </summary>
		public string Caption { get { if (this.captionLevel != this.Level) { this.captionLevel = this.Level; this.captionCache = $"{this.Level}{"$"}"; } return this.captionCache; } }

		public MenuItem(string label, int level, Color tint, Action callback,
			bool isEnabled = false) {
			this.Label = label; this.Level = level; this.Tint = tint; this.Callback = callback; this.IsEnabled = isEnabled;
		}
	}
}
