/*
 * Loads the catalog's image files from disk into GPU textures and keeps one shared copy of each
 * loaded set, reused while the same GraphicsDevice is passed in. Most loaders follow one path:
 * ReadPixelData decodes a file under the application's base directory into a Color array,
 * PremultiplyColors scales colours by alpha, a new Texture2D receives the pixels, and the result
 * goes both into a shared field and onto the instance through a property or setter. On the next
 * call, a matching device and a texture that passes the usability check skip the disk work. Other
 * helpers recolour pixels (hue-shifted variants, a red/blue swap, a brightness-to-alpha pass),
 * measure transparent margins, and size a render target to the viewport.
 */
using App.Strings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Core;

public partial class ArtCatalog
{
    /// <summary>
    /// Keeps lightTarget matching the viewport size. A null device or a zero-sized viewport leaves
    /// the current target and the stored size untouched. A new target is built only when the size
    /// changed or no target exists yet, and the old one is disposed first.
    /// </summary>
    public void EnsureViewportTarget(GraphicsDevice device)
    {
        if (device == null)
        {
            return;
        }

        int width = device.Viewport.Width;
        int height = device.Viewport.Height;
        if (width <= 0 || height <= 0)
        {
            return;
        }

        if (width == TargetWidth && height == TargetHeight && lightTarget != null)
        {
            return;
        }

        TargetWidth = width;
        TargetHeight = height;
        lightTarget?.Dispose();
        lightTarget = new RenderTarget2D(device, width, height);
    }

    /// <summary>
    /// Turns brightness into opacity in place, once per texture, since the LoadedTextures set
    /// rejects a texture it already holds. Each pixel's factor is its brightest channel times its
    /// alpha. For example, (100, 50, 0, 255) gives 100/255 = 0.392 and becomes (39, 19, 0, 100),
    /// because byte casts truncate. Black pixels become fully transparent, and opaque pure colours
    /// stay opaque.
    /// </summary>
    private static void PremultiplyTexture(Texture2D texture)
    {
        if (texture == null)
        {
            return;
        }

        if (!LoadedTextures.Add(texture))
        {
            return;
        }

        var pixels = new Color[texture.Width * texture.Height];
        texture.GetData(pixels);
        for (int index = 0; index < pixels.Length; index++)
        {
            var color = pixels[index];
            float brightness = System.Math.Max(color.R, System.Math.Max(color.G, color.B)) / 255f
                          * (color.A / 255f);
            pixels[index] = new Color((byte)(color.R * brightness), (byte)(color.G * brightness),
                                  (byte)(color.B * brightness), (byte)(255f * brightness));
        }

        texture.SetData(pixels);
    }

    /// <summary>
    /// Builds three recoloured copies of one image and stores them in FallbackFrames. The hue list
    /// entry -1 leaves variant 0 at its original colours, while 279 and 44 set an absolute hue
    /// through ShiftHue. Alpha is premultiplied along the way. If the file is missing,
    /// FallbackFrames is set to null and nothing is cached.
    /// </summary>
    private void BuildHueVariants(GraphicsDevice device)
    {
        if (sharedTextureArray01 != null && sharedDevice02 == device && IsTextureUsable(sharedTextureArray01[0], device))
        {
            FallbackFrames = sharedTextureArray01;
            return;
        }

        var source = ReadPixelData(device, StringTable.nL(), out var width, out var height);
        if (source == null)
        {
            FallbackFrames = null;
            return;
        }

        var hues = new float[] { -1f, 279f, 44f };
        var variants = new Texture2D[3];
        // One pixel buffer serves all three variants. This works because every index is rewritten
        // on each pass before SetData copies it into the new texture.
        var pixels = new Color[width * height];
        for (int variant = 0; variant < 3; variant++)
        {
            float hue = hues[variant];
            for (int index = 0; index < source.Length; index++)
            {
                var color = source[index];
                byte alpha = color.A;
                if (alpha == 0)
                {
                    pixels[index] = Color.Transparent;
                }
                else
                {
                    if (hue >= 0f)
                    {
                        color = ShiftHue(color, hue);
                    }
                    if (alpha == 255)
                    {
                        pixels[index] = new Color(color.R, color.G, color.B, (byte)255);
                    }
                    else
                    {
                        float factor = alpha / 255f;
                        pixels[index] = new Color((byte)(color.R * factor), (byte)(color.G * factor),
                                              (byte)(color.B * factor), alpha);
                    }
                }
            }
            var texture = new Texture2D(device, width, height);
            texture.SetData(pixels);
            variants[variant] = texture;
        }

        sharedTextureArray01 = variants;
        sharedDevice02 = device;
        FallbackFrames = variants;
    }

    /// <summary>
    /// The next five loaders share one pattern and differ only in the file read and the setter
    /// called. A missing file hands null to the setter and leaves the cached texture and device as
    /// they were, so the next call tries the disk again.
    /// </summary>
    private void LoadPlainTexture(GraphicsDevice device)
    {
        if (sharedDevice03 == device && IsTextureUsable(sharedTexture03, device))
        {
            SetSprite03(sharedTexture03);
            return;
        }

        var pixels = ReadPixelData(device, StringTable.nl(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite03(null);
            return;
        }

        // Premultiplying here matters because the same pixels go straight into the texture with no
        // later pass.
        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture03 = texture;
        sharedDevice03 = device;
        SetSprite03(texture);
    }

    private void LoadAltTexture(GraphicsDevice device)
    {
        if (sharedDevice04 == device && IsTextureUsable(sharedTexture04, device))
        {
            SetSprite04(sharedTexture04);
            return;
        }

        var pixels = ReadPixelData(device, StringTable.nM(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite04(null);
            return;
        }

        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture04 = texture;
        sharedDevice04 = device;
        SetSprite04(texture);
    }

    private void LoadSecondaryTexture(GraphicsDevice device)
    {
        if (sharedDevice05 == device && IsTextureUsable(sharedTexture05, device))
        {
            SetSprite08(sharedTexture05);
            return;
        }

        var pixels = ReadPixelData(device, StringTable.nm(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite08(null);
            return;
        }

        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture05 = texture;
        sharedDevice05 = device;
        SetSprite08(texture);
    }

    private void LoadTertiaryTexture(GraphicsDevice device)
    {
        if (sharedDevice06 == device && IsTextureUsable(sharedTexture06, device))
        {
            SetSprite05(sharedTexture06);
            return;
        }

        var pixels = ReadPixelData(device, StringTable.nN(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite05(null);
            return;
        }

        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture06 = texture;
        sharedDevice06 = device;
        SetSprite05(texture);
    }

    private void LoadQuaternaryTexture(GraphicsDevice device)
    {
        if (sharedDevice07 == device && IsTextureUsable(sharedTexture07, device))
        {
            SetSprite06(sharedTexture07);
            return;
        }

        var pixels = ReadPixelData(device, StringTable.nn(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite06(null);
            return;
        }

        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture07 = texture;
        sharedDevice07 = device;
        SetSprite06(texture);
    }

    private void LoadQuinaryTexture(GraphicsDevice device)
    {
        if (sharedDevice08 == device && IsTextureUsable(sharedTexture08, device))
        {
            SetSprite07(sharedTexture08);
            return;
        }

        // Unlike the four loaders above, this one uploads the pixels as read, with no
        // PremultiplyColors step.
        var pixels = ReadPixelData(device, StringTable.nO(), out var width, out var height);
        if (pixels == null)
        {
            SetSprite07(null);
            return;
        }

        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        sharedTexture08 = texture;
        sharedDevice08 = device;
        SetSprite07(texture);
    }

    /// <summary>
    /// Loads three textures into Tiles in a fixed order. A missing file leaves a null at its index,
    /// so the array always has length 3 and callers must expect null entries. The cache test looks
    /// only at element 0.
    /// </summary>
    private void LoadTripleTextures(GraphicsDevice device)
    {
        if (sharedDevice09 == device && sharedTextureArray02 != null && IsTextureUsable(sharedTextureArray02[0], device))
        {
            Tiles = sharedTextureArray02;
            return;
        }

        string[] names = { StringTable.no(), StringTable.nP(), StringTable.np() };
        var textures = new Texture2D[names.Length];
        for (int index = 0; index < names.Length; index++)
        {
            var pixels = ReadPixelData(device, names[index], out var width, out var height);
            if (pixels != null)
            {
                var texture = new Texture2D(device, width, height);
                texture.SetData(pixels);
                textures[index] = texture;
            }
        }

        sharedTextureArray02 = textures;
        sharedDevice09 = device;
        Tiles = textures;
    }

    /// <summary>
    /// Reads eight files whose names are a prefix, a number from 1 to 8 and a suffix, so number 3
    /// lands at index 2. Missing files leave null slots at their positions rather than shifting
    /// later entries down.
    /// </summary>
    private void LoadNumberedTextures(GraphicsDevice device)
    {
        if (sharedDevice10 == device && sharedTextureArray03 != null && sharedTextureArray03.Length != 0
            && IsTextureUsable(sharedTextureArray03[0], device))
        {
            SetOverlays(sharedTextureArray03);
            return;
        }

        var textures = new Texture2D[8];
        for (int number = 1; number <= 8; number++)
        {
            var pixels = ReadPixelData(device, $"{StringTable.nQ()}{number}{StringTable.mB()}", out var width, out var height);
            if (pixels != null)
            {
                PremultiplyColors(pixels);
                var texture = new Texture2D(device, width, height);
                texture.SetData(pixels);
                textures[number - 1] = texture;
            }
        }

        sharedTextureArray03 = textures;
        sharedDevice10 = device;
        SetOverlays(sharedTextureArray03);
    }

    public Texture2D HeaderTexture { get => texture282; private set => texture282 = value; }
    public Texture2D[] HeaderFrames { get => textureArray08; private set => textureArray08 = value; }
    public Texture2D[] ButtonFrames { get => textureArray09; private set => textureArray09 = value; }
    public Texture2D[] ToggleFrames { get => textureArray10; private set => textureArray10 = value; }
    public Texture2D[] SliderFrames { get => textureArray11; private set => textureArray11 = value; }
    public Texture2D[] ScrollFrames { get => textureArray12; private set => textureArray12 = value; }
    public Texture2D CornerTexture { get => texture283; private set => texture283 = value; }
    public Texture2D[] EdgeFrames { get => textureArray13; private set => textureArray13 = value; }
    public Texture2D[] FillFrames { get => textureArray14; private set => textureArray14 = value; }

    /// <summary>
    /// Chooses a frame grid from the texture width alone. A width of 500 divides by 5 and gives 5
    /// columns by 2 rows, while 480 gives 4 by 3.
    /// </summary>
    public static (int X, int Y) GetGridLayout(Texture2D texture)
    {
        if (texture.Width % 5 != 0)
        {
            return (4, 3);
        }

        return (5, 2);
    }

    /// <summary>
    /// Counts fully transparent rows at the bottom of the texture, where a pixel counts as visible
    /// once its alpha exceeds 16. The scan runs upward from the last row and stops at the first row
    /// holding a visible pixel. With height 32 and the last visible row at 27, the margin is 32 - 1
    /// - 27 = 4. An all-transparent image gives 0. The result is cached per texture, and a failed
    /// GetData is stored as 0 too. A null or disposed texture returns 0 without being cached.
    /// </summary>
    public static int MeasureBottomMargin(Texture2D texture, int maxWidth = 0, int maxHeight = 0)
    {
        if (texture == null || texture.IsDisposed)
        {
            return 0;
        }

        if (TextureIndices.TryGetValue(texture, out int cached))
        {
            return cached;
        }

        int margin = 0;
        try
        {
            // A limit of zero or less means the whole dimension. A positive limit is clamped to
            // the texture size, so only the top-left region is read.
            int width = maxWidth <= 0 ? texture.Width : System.Math.Min(maxWidth, texture.Width);
            int height = maxHeight <= 0 ? texture.Height : System.Math.Min(maxHeight, texture.Height);
            var pixels = new Color[width * height];
            texture.GetData(0, new Rectangle(0, 0, width, height), pixels, 0, pixels.Length);
            int lastRow = -1;
            for (int row = height - 1; row >= 0 && lastRow < 0; row--)
            {
                for (int column = 0; column < width; column++)
                {
                    if (pixels[row * width + column].A > 16)
                    {
                        lastRow = row;
                        break;
                    }
                }
            }

            margin = lastRow < 0 ? 0 : height - 1 - lastRow;
        }
        catch
        {
            margin = 0;
        }

        TextureIndices[texture] = margin;
        return margin;
    }

    /// <summary>
    /// Loads the UI frame sets together. The cached arrays are reused only when the device matches
    /// and every element of all six arrays passes the loader's per-set check. CornerTexture is
    /// restored from its shared field but is not part of that check.
    /// </summary>
    private void LoadButtonSets(GraphicsDevice device)
    {
        var loader = new TextureLoader();
        loader.Device = device;
        if (sharedDevice11 == loader.Device
            && sharedTextureArray04 != null && sharedTextureArray04.All(loader.IsOnDevice1)
            && sharedTextureArray05 != null && sharedTextureArray05.All(loader.IsOnDevice2)
            && sharedTextureArray06 != null && sharedTextureArray06.All(loader.IsOnDevice3)
            && sharedTextureArray07 != null && sharedTextureArray07.All(loader.IsOnDevice4)
            && sharedTextureArray08 != null && sharedTextureArray08.All(loader.IsOnDevice5)
            && sharedTextureArray09 != null && sharedTextureArray09.All(loader.IsOnDevice6))
        {
            ButtonFrames = sharedTextureArray04;
            ToggleFrames = sharedTextureArray05;
            SliderFrames = sharedTextureArray06;
            ScrollFrames = sharedTextureArray07;
            CornerTexture = sharedTexture09;
            EdgeFrames = sharedTextureArray08;
            FillFrames = sharedTextureArray09;
            return;
        }

        ButtonFrames = loader.LoadSequence(StringTable.nq(), 4);
        ToggleFrames = loader.LoadSequence(StringTable.nR(), 5);
        // SliderFrames is read through LoadNumbered from the same StringTable.nq() value that
        // LoadSequence uses for ButtonFrames, with a count of 3.
        SliderFrames = loader.LoadNumbered(StringTable.nq(), 3);
        CornerTexture = LoadTexture(loader.Device, Path.Combine(StringTable.nr(), StringTable.nS()));
        // ScrollFrames appends CornerTexture after the numbered frames, so it has one extra
        // element whenever the corner file loaded.
        ScrollFrames = loader.LoadNumbered(StringTable.ns(), 3)
            .Concat(CornerTexture != null ? new[] { CornerTexture } : Array.Empty<Texture2D>())
            .ToArray();
        // Frame numbers 1 to 6 for EdgeFrames and 1 to 30 for FillFrames are loaded and null
        // results are filtered out. Both arrays can be shorter than their ranges, and later frames
        // shift down to fill the gaps.
        EdgeFrames = Enumerable.Range(1, 6)
            .Select(loader.LoadFrame)
            .Where(PredicateCache.Instance.IsNotNull3)
            .ToArray();
        FillFrames = Enumerable.Range(1, 30)
            .Select(loader.LoadFrameWithPadding)
            .Where(PredicateCache.Instance.IsNotNull4)
            .ToArray();
        sharedTextureArray04 = ButtonFrames;
        sharedTextureArray05 = ToggleFrames;
        sharedTextureArray06 = SliderFrames;
        sharedTextureArray07 = ScrollFrames;
        sharedTexture09 = CornerTexture;
        sharedTextureArray08 = EdgeFrames;
        sharedTextureArray09 = FillFrames;
        sharedDevice11 = loader.Device;
    }

    public Texture2D[] IconFrames { get => textureArray15; private set => textureArray15 = value; }

    /// <summary>
    /// Derives a strip layout with ten-pixel-wide columns. Widths under 10 and a null texture fall
    /// back to a single cell, and the row value is held to at least 1.
    /// </summary>
    public static (int X, int Y) GetStripLayout(Texture2D texture)
    {
        if (texture == null || texture.Width < 10)
        {
            return (1, 1);
        }

        int columns = texture.Width / 10;
        return (columns, System.Math.Max(1, texture.Height / columns * 10));
    }

    /// <summary>
    /// Loads ten icon frames in the order of the names list, each through the loader's fallback
    /// path. The cached array is reused only if every element passes the loader's check.
    /// </summary>
    private void LoadSliderSet(GraphicsDevice device)
    {
        var loader = new OptionalLoader();
        loader.Graphics = device;
        if (sharedDevice12 == loader.Graphics
            && sharedTextureArray10 != null
            && sharedTextureArray10.All(loader.IsMissingOrLoaded))
        {
            IconFrames = sharedTextureArray10;
            return;
        }

        string[] names =
        {
            StringTable.nT(), StringTable.nt(), StringTable.nU(), StringTable.nu(), StringTable.nV(),
            StringTable.nv(), StringTable.nW(), StringTable.nw(), StringTable.nX(), StringTable.nx()
        };
        IconFrames = names.Select(loader.LoadFallback).ToArray();
        sharedTextureArray10 = IconFrames;
        sharedDevice12 = loader.Graphics;
    }

    public Texture2D PanelTexture { get => texture284; private set => texture284 = value; }
    public Texture2D ShadowTexture { get => texture285; private set => texture285 = value; }

    private static Texture2D[] sharedHeaderFrames;

    /// <summary>
    /// Loads the header frames, header, panel and shadow textures as one group. The header frames
    /// list drops missing files, so it holds 0 to 3 textures.
    /// </summary>
    private void LoadCornerSet(GraphicsDevice device)
    {
        if (sharedDevice13 == device
            && IsTextureUsable(sharedTexture10, device)
            && IsTextureUsable(sharedTexture11, device)
            && IsTextureUsable(sharedTexture12, device))
        {
            HeaderFrames = sharedHeaderFrames;
            HeaderTexture = sharedTexture10;
            PanelTexture = sharedTexture11;
            ShadowTexture = sharedTexture12;
            return;
        }

        HeaderFrames = new[]
            {
                LoadTexture(device, StringTable.nY()),
                LoadTexture(device, StringTable.ny()),
                LoadTexture(device, StringTable.nZ())
            }
            .Where(PredicateCache.Instance.IsNotNull5)
            .ToArray();
        HeaderTexture = LoadTexture(device, StringTable.nz());
        PanelTexture = LoadTexture(device, StringTable.OA());
        // The shadow is built from the already premultiplied panel pixels. Swapping red and blue
        // leaves alpha alone, so the copy stays premultiplied.
        ShadowTexture = SwapRedBlueCopy(device, PanelTexture);
        sharedHeaderFrames = HeaderFrames;
        sharedTexture10 = HeaderTexture;
        sharedTexture11 = PanelTexture;
        sharedTexture12 = ShadowTexture;
        sharedDevice13 = device;
    }

    /// <summary>
    /// Returns a new texture with the red and blue channels exchanged in every pixel and leaves the
    /// source unchanged. A null source gives null.
    /// </summary>
    private static Texture2D SwapRedBlueCopy(GraphicsDevice device, Texture2D source)
    {
        if (source == null)
        {
            return null;
        }

        var pixels = new Color[source.Width * source.Height];
        source.GetData(pixels);
        for (int index = 0; index < pixels.Length; index++)
        {
            byte red = pixels[index].R;
            pixels[index].R = pixels[index].B;
            pixels[index].B = red;
        }

        var copy = new Texture2D(device, source.Width, source.Height);
        copy.SetData(pixels);
        return copy;
    }

    /// <summary>
    /// Reads one file and returns a premultiplied texture, or null when the file does not exist.
    /// Unlike the cached loaders, it creates a new texture on every call.
    /// </summary>
    private static Texture2D LoadTexture(GraphicsDevice device, string relativePath)
    {
        var pixels = ReadPixelData(device, relativePath, out int width, out int height);
        if (pixels == null)
        {
            return null;
        }

        PremultiplyColors(pixels);
        var texture = new Texture2D(device, width, height);
        texture.SetData(pixels);
        return texture;
    }

    /// <summary>
    /// Converts straight alpha to premultiplied alpha in place. Alpha 0 becomes all-zero
    /// Transparent whatever the colour was, and alpha 255 is left unchanged. For alpha 128 and red
    /// 200, the factor 0.502 gives red 100.
    /// </summary>
    private static void PremultiplyColors(Color[] pixels)
    {
        for (int index = 0; index < pixels.Length; index++)
        {
            var color = pixels[index];
            if (color.A == 0)
            {
                pixels[index] = Color.Transparent;
            }
            else if (color.A != 255)
            {
                float factor = color.A / 255f;
                pixels[index] = new Color((byte)(color.R * factor), (byte)(color.G * factor), (byte)(color.B * factor), color.A);
            }
        }
    }

    /// <summary>
    /// Returns the decoded pixels of a file under the base directory's StringTable.Cf() folder,
    /// plus its size. A missing file gives null with width and height at 0. Decode or read errors
    /// are not caught here.
    /// </summary>
    private static Color[] ReadPixelData(GraphicsDevice device, string relativePath, out int width, out int height)
    {
        width = 0;
        height = 0;
        string fullPath = Path.Combine(System.AppContext.BaseDirectory, StringTable.Cf(), relativePath);
        if (!File.Exists(fullPath))
        {
            return null;
        }

        using var stream = File.OpenRead(fullPath);
        // The decoded texture only carries the pixels into a CPU array and is disposed when the
        // method returns. Callers build their own texture from the returned data.
        using var texture
            = Microsoft.Xna.Framework.Graphics.Texture2D.FromStream(device, stream);
        width = texture.Width;
        height = texture.Height;
        var pixels = new Color[width * height];
        texture.GetData(pixels);
        return pixels;
    }

    /// <summary>
    /// Replaces the colour's hue with the given angle in degrees through an HSV conversion. The
    /// value stays at the largest channel and alpha is preserved. Black and near-grey colours
    /// (saturation under 0.1) are returned unchanged.
    /// </summary>
    private static Color ShiftHue(Color color, float hue)
    {
        float red = color.R / 255f,
              green = color.G / 255f,
              blue = color.B / 255f;
        float max = System.Math.Max(red, System.Math.Max(green, blue));
        float min = System.Math.Min(red, System.Math.Min(green, blue));
        float delta = max - min;
        if (max <= 0f)
        {
            return color;
        }

        float saturation = delta / max;
        if (saturation < 0.1f)
        {
            return color;
        }

        // Dark colours lose saturation in proportion to brightness. At max 0.275 the multiplier is
        // 0.15 + 0.55 × 0.5 = 0.425, and at max 0.55 and above no damping applies.
        if (max < 0.55f)
        {
            saturation *= 0.15f + 0.55f * (max / 0.55f);
        }

        // The angle is split into a 60-degree sector and a fraction within it. With hue 279 the
        // sector value is 4.65, giving sector 4 and fraction 0.65. Sector 4 then sets red to t,
        // green to p and blue to max. Negative sectors are wrapped into 0 to 5.
        float sector = hue / 60f;
        int sectorIndex = (int)System.Math.Floor((double)sector) % 6;
        if (sectorIndex < 0)
        {
            sectorIndex += 6;
        }

        float fraction = sector - (float)System.Math.Floor((double)sector);
        float p = max * (1f - saturation);
        float q = max * (1f - saturation * fraction);
        float t = max * (1f - saturation * (1f - fraction));
        float outRed, outGreen, outBlue;
        switch (sectorIndex)
        {
            case 0: outRed = max; outGreen = t; outBlue = p; break;
            case 1: outRed = q; outGreen = max; outBlue = p; break;
            case 2: outRed = p; outGreen = max; outBlue = t; break;
            case 3: outRed = p; outGreen = q; outBlue = max; break;
            case 4: outRed = t; outGreen = p; outBlue = max; break;
            default: outRed = max; outGreen = p; outBlue = q; break;
        }

        return new Color((byte)(outRed * 255f), (byte)(outGreen * 255f), (byte)(outBlue * 255f), color.A);
    }

    /// <summary>
    /// Loads every matching image file under a content subfolder into a dictionary keyed by path,
    /// using a case-insensitive comparer. A missing folder leaves the dictionary empty, and that
    /// empty result is still cached for the device.
    /// </summary>
    private void LoadTextureDirectory()
    {
        if (sharedTextureCache != null && sharedDevice01 == graphicsDevice && AllTexturesValid(sharedTextureCache, graphicsDevice))
        {
            SetNamedTextures(sharedTextureCache);
            return;
        }

        var textures = new Dictionary<string, Texture2D>(StringComparer.OrdinalIgnoreCase);
        string root = Path.Combine(System.AppContext.BaseDirectory, StringTable.Cf(),
            StringTable.Oa());
        if (Directory.Exists(root))
        {
            foreach (string file in Directory.GetFiles(root, StringTable.OB(),
                         SearchOption.AllDirectories))
            {
                // The key is the path relative to the root, without extension and with forward
                // slashes, so "ui\Button.png" becomes "ui/Button". Files that differ only by
                // extension get the same key, and the last one read replaces the earlier one.
                string key = Path.ChangeExtension(
                    Path.GetRelativePath(root, file), null).Replace('\\', '/');
                using var stream = File.OpenRead(file);
                var texture = Texture2D.FromStream(graphicsDevice, stream);
                // Only keys starting with the StringTable.Ob() prefix are premultiplied. All other
                // files are kept with the pixels as decoded.
                if (key.StartsWith(StringTable.Ob(), StringComparison.OrdinalIgnoreCase))
                {
                    var pixels = new Color[texture.Width * texture.Height];
                    texture.GetData(pixels);
                    PremultiplyColors(pixels);
                    texture.SetData(pixels);
                }

                textures[key] = texture;
            }
        }

        sharedTextureCache = textures;
        sharedDevice01 = graphicsDevice;
        SetNamedTextures(textures);
    }

    /// <summary>
    /// An empty dictionary counts as valid and returns true.
    /// </summary>
    private static bool AllTexturesValid(Dictionary<string, Texture2D> textures, GraphicsDevice device)
    {
        foreach (var texture in textures.Values)
        {
            return IsTextureUsable(texture, device);
        }

        return true;
    }
}
