/*
 * Wraps texture fields in properties with private setters and checks whether a texture can still
 * be used on a given graphics device.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Core {
public partial class ArtCatalog
{
    private Texture2D FirstTexture { set => firstTexture = value; }

    public Texture2D SecondTexture
    {
        get => secondTexture;
        private set => secondTexture = value;
    }

    public Texture2D ThirdTexture
    {
        get => texture279;
        private set => texture279 = value;
    }

    public Texture2D FourthTexture
    {
        get => fourthTexture;
        private set => fourthTexture = value;
    }

    /// <summary>
    /// Fails for null, disposed, or textures created on a device other than fb.
    /// </summary>
    private static bool IsTextureUsable(Texture2D fa, GraphicsDevice fb)
    {
        return fa != null && !fa.IsDisposed && fa.GraphicsDevice == fb;
    }
}
}
