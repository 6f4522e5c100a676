using Microsoft.Xna.Framework.Graphics;

namespace Core;

public partial class ArtCatalog
{
    /// <summary>
    /// The 1×1 white pixel made first in the constructor (GetTexture01). Drawn stretched with a
    /// tint it gives a solid rectangle; GetPixel, Pixel, GetWhiteTexture and A are the names the
    /// draw code asks for it by.
    /// </summary>
    public Texture2D GetPixel() => GetTexture01();

    public Texture2D Pixel() => GetTexture01();

    public Texture2D GetWhiteTexture() => GetTexture01();

    public Texture2D A() => GetTexture01();

    /// <summary>
    /// The soft white radial gradient built for the light map (circleTexture). Drawn tinted and
    /// scaled it gives a glow; GetGlow and n are the names the effects ask for it by.
    /// </summary>
    public Texture2D GetGlow() => circleTexture;

    public Texture2D n() => circleTexture;
}
