/*
 * Builds and caches a tileable 256×256 texture whose four colour channels each hold an independent
 * layer of fractal value noise, with every mip level filled by box-filtering. RenderFractalLevel
 * sums four octaves of ValueNoise, which blends hashed lattice values from NoiseValue at lattice
 * coordinates wrapped by Mod, so each octave repeats exactly across the texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

internal static class NoiseTexture
{
    public const int TextureSize = 256;

    private static Texture2D _fractalTexture;

    public static Texture2D BuildNoiseTexture(GraphicsDevice graphicsDevice)
    {
        // Returns the cached texture while it is alive, so the device passed on later calls is
        // ignored; a disposed texture triggers a full rebuild.
        if (_fractalTexture != null && !_fractalTexture.IsDisposed) { return _fractalTexture; }

        float[][] levels = new float[4][];
        // Each channel gets its own base frequency and seed (101, 138, 175, 212), so the four
        // layers are uncorrelated.
        int[] frequencies = { 3, 4, 6, 8 };
        for (int level = 0; level < 4; level++)
        {
            levels[level] = RenderFractalLevel(frequencies[level], 101 + level * 37);
        }

        Color[] pixels = new Color[TextureSize * TextureSize];
        for (int i = 0; i < pixels.Length; i++)
        {
            // The float Color constructor maps each 0..1 layer value to a byte, so R, G, B and A
            // carry one layer each.
            pixels[i] = new Color(levels[0][i], levels[1][i], levels[2][i], levels[3][i]);
        }

        // A mipmapped 256×256 texture has nine levels; level 0 is set here and the loop below
        // fills levels 1 to 8.
        _fractalTexture = new Texture2D(graphicsDevice, TextureSize, TextureSize, true, SurfaceFormat.Color);
        _fractalTexture.SetData(0, null, pixels, 0, pixels.Length);

        int mipSize = TextureSize;
        int level2 = 1;
        while (mipSize > 1)
        {
            int next = mipSize / 2;
            Color[] downscaled = new Color[next * next];
            for (int row = 0; row < next; row++)
            {
                for (int column = 0; column < next; column++)
                {
                    Color p00 = pixels[(row * 2) * mipSize + column * 2];
                    Color p01 = pixels[(row * 2) * mipSize + column * 2 + 1];
                    Color p10 = pixels[(row * 2 + 1) * mipSize + column * 2];
                    Color p11 = pixels[(row * 2 + 1) * mipSize + column * 2 + 1];
                    // Rounded box average of the 2×2 block: channel values 10, 11, 12 and 13 give
                    // (46 + 2) / 4 = 12.
                    downscaled[row * next + column] = new Color(
                        (byte)((p00.R + p01.R + p10.R + p11.R + 2) / 4),
                        (byte)((p00.G + p01.G + p10.G + p11.G + 2) / 4),
                        (byte)((p00.B + p01.B + p10.B + p11.B + 2) / 4),
                        (byte)((p00.A + p01.A + p10.A + p11.A + 2) / 4));
                }
            }
            _fractalTexture.SetData(level2, null, downscaled, 0, downscaled.Length);
            // Each level is built from the previous downscaled level, not from the full image.
            pixels = downscaled;
            mipSize = next;
            level2++;
        }

        return _fractalTexture;
    }

    private static float[] RenderFractalLevel(int baseFrequency, int seed)
    {
        float[] data = new float[TextureSize * TextureSize];
        float minimum = float.MaxValue;
        float maximum = float.MinValue;
        for (int row = 0; row < TextureSize; row++)
        {
            for (int column = 0; column < TextureSize; column++)
            {
                float u = column / (float)TextureSize;
                float v = row / (float)TextureSize;
                float amplitude = 0f;
                float octave = 0.5f;
                int frequency = baseFrequency;
                for (int i = 0; i < 4; i++)
                {
                    // Octave weights are 0.5, 0.25, 0.125 and 0.0625 as the frequency doubles;
                    // passing the frequency as the period keeps each octave seamless at the
                    // texture edge, because u and v span 0..1.
                    amplitude += octave * ValueNoise(u * frequency, v * frequency, frequency, seed + i * 13);
                    octave *= 0.5f;
                    frequency *= 2;
                }
                data[row * TextureSize + column] = amplitude;
                if (amplitude < minimum) { minimum = amplitude; }
                if (amplitude > maximum) { maximum = amplitude; }
            }
        }
        // Stretches the layer to exactly 0..1; the 1e-5 floor avoids dividing by zero when the
        // layer is flat.
        float inverseRange = 1f / Math.Max(1e-5f, maximum - minimum);
        for (int i = 0; i < data.Length; i++)
        {
            data[i] = (data[i] - minimum) * inverseRange;
        }
        return data;
    }

    private static float ValueNoise(float x, float y, int period, int seed)
    {
        int left = (int)MathF.Floor(x);
        int top = (int)MathF.Floor(y);
        float fx = x - left;
        float fy = y - top;
        // Smoothstep easing of the fractional offsets hides creases at lattice cell borders.
        fx = fx * fx * (3f - 2f * fx);
        fy = fy * fy * (3f - 2f * fy);

        int x0 = Mod(left, period);
        int x1 = Mod(left + 1, period);
        int y0 = Mod(top, period);
        int y1 = Mod(top + 1, period);

        float v00 = NoiseValue(x0, y0, seed);
        float v10 = NoiseValue(x1, y0, seed);
        float v01 = NoiseValue(x0, y1, seed);
        float v11 = NoiseValue(x1, y1, seed);
        float w0 = MathHelper.Lerp(v00, v10, fx);
        float w1 = MathHelper.Lerp(v01, v11, fx);
        return MathHelper.Lerp(w0, w1, fy);
    }

    /// <summary>
    /// Non-negative modulo: Mod(-1, 3) gives ((-1 % 3) + 3) % 3 = 2.
    /// </summary>
    private static int Mod(int value, int modulus) => ((value % modulus) + modulus) % modulus;

    private static float NoiseValue(int x, int y, int seed)
    {
        int hash = x * 374761393 + y * 668265263 + seed * 1442695041;
        int n = (hash ^ (hash >>> 13)) * 1274126177;
        // Keeps the low 24 bits and divides by 2^24, giving a value in [0, 1).
        return ((uint)((n ^ (n >>> 16)) & 0x00FFFFFF)) / 16777216f;
    }
}
