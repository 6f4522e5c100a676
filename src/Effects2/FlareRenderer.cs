/*
 * Draws a pulsing flare centred on a point and sized to a radius. On its first call it builds a
 * 256 by 256 alpha texture on the game's GraphicsDevice. Each later call scales and tints that
 * texture with a sine pulse, and phase shifts the pulse so separate flares do not beat in step.
 */
using System;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Effects2;

/// <summary>
/// Pulsing cool-white flare behind a disc: a faint body, a bright rim and one
/// off-centre lobe, built once into a texture on first use.
/// </summary>
public static class FlareRenderer
{
    private static Texture2D flareTexture;

    public static void DrawFlare(SpriteBatch spriteBatch, Vector2 position, float radius, int phase)
    {
        if (radius <= 0f) return;

        EnsureTexture();

        float lsTime = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        // lsNorm cycles between 0 and 1, growing the size by up to 3.5% and the tint alpha from
        // 0.3 to 0.38.
        float lsNorm = 0.5f + 0.5f * (float)Math.Sin(lsTime * 2.4f + phase * 1.7f);
        // The texture width is mapped to the diameter; e.g. a radius of 64 gives 128 / 256 = 0.5
        // at the pulse minimum.
        float lsScale = radius * 2f * (1f + 0.035f * lsNorm) / flareTexture.Width;
        Vector2 lsOrigin = new Vector2(flareTexture.Width / 2f, flareTexture.Height / 2f);
        Color lsTint = new Color(235, 245, 255) * (0.3f + 0.08f * lsNorm);

        spriteBatch.Draw(flareTexture, position, null, lsTint, 0f, lsOrigin, lsScale, SpriteEffects.None, 0f);
    }

    private static void EnsureTexture()
    {
        if (flareTexture != null) return;

        const int size = 256;
        Vector2 lvLobe = new Vector2(-0.38f, -0.42f);
        float lvSigma = 0.3f;

        Color[] lvData = new Color[size * size];

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // dx and dy are pixel centres normalised to -1..1, so dist reaches 1 at the disc
                // edge.
                float dx = (x - size / 2f + 0.5f) / (size / 2f);
                float dy = (y - size / 2f + 0.5f) / (size / 2f);
                float dist = (float)Math.Sqrt(dx * dx + dy * dy);

                float alpha = 0f;
                if (dist < 1f)
                {
                    alpha = 0.1f + 0.1f * dist * dist;

                    // The rim is a Gaussian peak at 0.93 of the radius, wider inside (0.035) than
                    // outside (0.02).
                    float dDisc = dist - 0.93f;
                    float discSigma = dDisc < 0f ? 0.035f : 0.02f;
                    alpha += 0.85f * (float)Math.Exp(-(dDisc * dDisc) / (2f * discSigma * discSigma));

                    float dLobe = Vector2.Distance(new Vector2(dx, dy), lvLobe) / lvSigma;
                    // The lobe is centred up and to the left and falls off quadratically to zero
                    // at 0.3 from its centre.
                    if (dLobe < 1f) alpha += 0.45f * (1f - dLobe) * (1f - dLobe);

                    // The outer 3% fades linearly to zero, so the disc edge has no hard cut.
                    if (dist > 0.97f) alpha *= (1f - dist) / 0.03f;
                }

                lvData[y * size + x] = Color.White * MathHelper.Clamp(alpha, 0f, 1f);
            }
        }

        flareTexture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
        flareTexture.SetData(lvData);
    }
}
