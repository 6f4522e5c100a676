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
    /// Other classes ask for the first textures by their short names, given in declaration order
    /// (A, a, B, b, ...): A is texture01, a texture02, B texture03 and so on, so n is texture28, the
    /// soft glow the effects draw with, which GetGlow also returns.
    /// </summary>
    public Texture2D GetGlow() => GetTexture282();

    public Texture2D n() => GetTexture282();

    public Texture2D a() => GetTexture022();

    public Texture2D B() => GetTexture03();

    public Texture2D C() => GetTexture052();

    public Texture2D O() => GetTexture29();

    public Texture2D P() => GetTexture31();

    public Texture2D p() => GetTexture322();

    public Texture2D T() => GetTexture39();

    public Texture2D Z() => GetTexture51();

    public Texture2D z() => GetTexture522();
}
