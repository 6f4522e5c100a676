/*
 * Holds one tile's index and layout geometry as public mutable fields; nothing here derives or
 * checks any value, so keeping Bounds, Origin, Size and Center consistent falls to the code that
 * fills them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;
using Myra.Graphics2D.UI;
using Myra.Graphics2D.UI.Styles;
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using Color = Microsoft.Xna.Framework.Color;
using Point = Microsoft.Xna.Framework.Point;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

using System.Net.Http;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Security.Authentication;
using TextCopy;
using Velopack;
using Velopack.Sources;
using System.ComponentModel.Design;
namespace Game
{
    /// <summary>
    /// As a class, an instance is shared by reference, so a change made through one holder is seen
    /// by all.
    /// </summary>
    public sealed class TileLayout
    {
        public int Index;
        /// <summary>
        /// These struct fields can be edited in place, as in Bounds.X = 5, but a copy taken into a
        /// local does not write back.
        /// </summary>
        public Rectangle Bounds;
        public Point Origin;
        public Point Size;
        public Point Anchor;
        public Point Padding;
        public Point Center;
    }
}
