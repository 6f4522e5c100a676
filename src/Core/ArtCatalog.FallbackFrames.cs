using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class ArtCatalog
{
    /// <summary>
    /// The three hue variants BuildHueVariants makes (unshifted, 279 and 44 degrees), as the
    /// stored array itself, so callers can pick one by index and check Length. Null when the
    /// source image could not be read. GetFallbackFrame(int) is the clamped single-frame read.
    /// </summary>
    public Texture2D[] GetFallbackFrames() => FallbackFrames;
}
