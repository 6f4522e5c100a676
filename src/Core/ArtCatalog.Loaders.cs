using App.Strings;
using Microsoft.Xna.Framework.Graphics;
using System.IO;
using System.Linq;

namespace Core;

public partial class ArtCatalog
{
    /// <summary>
    /// Loads the button, toggle, slider, scroll, edge and fill frame sets for one device, and tells
    /// whether a cached frame is still usable on it.
    /// </summary>
    private sealed class TextureLoader
    {
        public GraphicsDevice Device;

        internal bool IsOnDevice1(Texture2D texture) => IsTextureUsable(texture, Device);

        internal bool IsOnDevice2(Texture2D texture) => IsTextureUsable(texture, Device);

        internal bool IsOnDevice3(Texture2D texture) => IsTextureUsable(texture, Device);

        internal bool IsOnDevice4(Texture2D texture) => IsTextureUsable(texture, Device);

        internal bool IsOnDevice5(Texture2D texture) => IsTextureUsable(texture, Device);

        internal bool IsOnDevice6(Texture2D texture) => IsTextureUsable(texture, Device);

        /// <summary>
        /// Frames prefix + 1 to prefix + count; missing files are left out.
        /// </summary>
        internal Texture2D[] LoadSequence(string prefix, int count)
        {
            return Enumerable.Range(1, count)
                .Select(index => LoadTexture(Device, prefix + index))
                .Where(texture => texture != null)
                .ToArray();
        }

        /// <summary>
        /// Frames prefix + 0 to prefix + (count - 1); missing files are left out.
        /// </summary>
        internal Texture2D[] LoadNumbered(string prefix, int count)
        {
            return Enumerable.Range(0, count)
                .Select(index => LoadTexture(Device, prefix + index))
                .Where(texture => texture != null)
                .ToArray();
        }

        /// <summary>
        /// Edge frame number index in the scroll frames' folder; null when the file is missing.
        /// </summary>
        internal Texture2D LoadFrame(int index)
        {
            return LoadTexture(Device, Path.Combine(StringTable.nr(), StringTable.ns() + index));
        }

        /// <summary>
        /// Fill frame number index, written with two digits (1 is 01), in the same folder; null
        /// when the file is missing.
        /// </summary>
        internal Texture2D LoadFrameWithPadding(int index)
        {
            return LoadTexture(Device, Path.Combine(StringTable.nr(), StringTable.ns() + index.ToString().PadLeft(2, '0')));
        }
    }

    /// <summary>
    /// Loads the optional icon frames: a frame that is missing stays null and counts as valid.
    /// </summary>
    private sealed class OptionalLoader
    {
        public GraphicsDevice Graphics;

        internal bool IsMissingOrLoaded(Texture2D texture) => texture == null || IsTextureUsable(texture, Graphics);

        internal Texture2D LoadFallback(string name) => LoadTexture(Graphics, name);
    }

    /// <summary>
    /// The shared predicates the frame queries filter with.
    /// </summary>
    private sealed class PredicateCache
    {
        public static readonly PredicateCache Instance = new PredicateCache();

        internal bool IsNotNull3(Texture2D texture) => texture != null;

        internal bool IsNotNull4(Texture2D texture) => texture != null;

        internal bool IsNotNull5(Texture2D texture) => texture != null;
    }
}
