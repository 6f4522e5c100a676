/*
 * Holds plain data for grouped entries: a Group has a title, tint and list of Item objects, and
 * each Item carries display text, an icon, rank, source kind and layout values. The constructors
 * fill only some of these fields, and the rest are left for other code to set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra.Graphics2D.UI;
using Menus;
using Core;
using Effects2;

namespace Hud
{
    internal class Group
    {
        public string Title;
        public Color Tint;
        public List<Item> Items;
        internal string Identifier;
        /// <summary>
        /// Starts at -1 instead of the default 0.
        /// </summary>
        internal int Index = -1;

        public Group(string title, Color tint)
        {
            Title = title;
            Tint = tint;
            Items = new List<Item>();
        }
    }
    internal class Item
    {
        public string Name;
        public string Description;
        public Texture2D Icon;
        public int Rank;
        public TowerKind Source;
        public Rectangle Bounds;
        public float Progress;
        /// <summary>
        /// Each segment pairs a texture with an optional caption and optional caption colour; the
        /// constructor starts the list empty.
        /// </summary>
        public List<(Texture2D Texture, string Caption, Color? CaptionColor)> Segments;
        public EvvaBex.ElementType Kind;
        public MinionDefinition Anchor;
        internal string Subtitle;
        internal string Tooltip;
        internal string Hint;
        /// <summary>
        /// The three cached values start at int.MinValue rather than 0.
        /// </summary>
        internal int CachedX = int.MinValue;
        internal int CachedY = int.MinValue;
        internal int CachedScale = int.MinValue;

        public Item(string name, string description, Texture2D icon, int rank, TowerKind source)
        {
            Name = name;
            Description = description;
            Icon = icon;
            Rank = rank;
            Source = source;
            Progress = 0f;
            Segments = new List<(Texture2D, string, Color?)>();
        }
    }
}
