/*
 * Draws a glow around a disc as a soft halo under a pulsing ring. Both textures are built together
 * on first use, and each is stretched to an ellipse when isometric mode is on. In the projector
 * path no texture is drawn: only the ring is sent to ParticleRenderer in world coordinates,
 * without a halo.
 */
using System;
using App.Rendering;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Effects2;

/// <summary>
/// Two-layer glow around a disc: a wide soft falloff underneath and a brighter
/// pulsing ring on top. When the external projector is active the ring is queued
/// to the particle renderer instead.
/// </summary>
public static class GlowRenderer
{
    private static Texture2D ringTexture;
    private static Texture2D haloTexture;

    public static void DrawGlow(SpriteBatch spriteBatch, Vector2 position, float radius, Color color)
    {
        if (radius <= 0f) return;

        if (IsoGrid.ExternalProjectorEnabled)
        {
            Vector2 lvWorld = IsoGrid.ScreenToWorld(position.X, position.Y);
            float lvTime = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // The ring keeps the same 5% pulse and white tint as the texture path. Its thickness
            // is 12% of the radius, at least 6.
            ParticleRenderer.QueueRing(lvWorld, radius * (1f + 0.05f * (float)Math.Sin(lvTime * 3.2f)), Math.Max(6f, radius * 0.12f), Color.Lerp(color, Color.White, 0.35f) * 0.8f, 0f);
            return;
        }

        EnsureTextures();

        float lsOuterA, lsOuterB;
        if (IsoGrid.IsometricEnabled)
        {
            // In isometric mode the axes are stretched in a 424 to 240 ratio. For 32-pixel tiles
            // and a radius of 32, this gives about 300 by 170.
            float lsSquashRatio = (float)Math.Sqrt(2.0) / GameSession.GetInstance().Grid.GetTileSize();
            lsOuterA = radius * 424f * lsSquashRatio * 0.5f;
            lsOuterB = radius * 240f * lsSquashRatio * 0.5f;
        }
        else
        {
            lsOuterA = lsOuterB = radius;
        }

        float lsTime = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        float lsNorm = 0.5f + 0.5f * (float)Math.Sin(lsTime * 3.2f);
        // The pulse grows both axes by up to 5%.
        float lsScale = 1f + 0.05f * lsNorm;
        lsOuterA *= lsScale;
        lsOuterB *= lsScale;

        Color lsHot = Color.Lerp(color, Color.White, 0.35f);

        // The halo extends 1.2 times beyond the ring at 28% of the colour. The ring uses the
        // colour moved 35% toward white, at 70% to 100% brightness.
        Draw(spriteBatch, haloTexture, position, lsOuterA * 1.2f, lsOuterB * 1.2f, color * 0.28f);
        Draw(spriteBatch, ringTexture, position, lsOuterA, lsOuterB, lsHot * (0.7f + 0.3f * lsNorm));
    }

    private static void Draw(SpriteBatch spriteBatch, Texture2D texture, Vector2 position, float radiusX, float radiusY, Color color)
    {
        Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f);
        // A non-uniform scale stretches the square texture to fill a radiusX by radiusY ellipse.
        Vector2 scale = new Vector2(radiusX * 2f / texture.Width, radiusY * 2f / texture.Height);
        spriteBatch.Draw(texture, position, null, color, 0f, origin, scale, SpriteEffects.None, 0f);
    }

    private static void EnsureTextures()
    {
        // Both textures are created in the same call, so checking the ring alone is enough.
        if (ringTexture != null) return;
        ringTexture = CreateRadialTexture(256, (lvRatio) =>
        {
            if (lvRatio >= 1f) return 0f;
            float lvOffset = lvRatio - 0.88f;
            // The ring is fully opaque within 0.02 of 0.88 of the radius and falls off as a
            // Gaussian, more widely toward the centre.
            if (Math.Abs(lvOffset) < 0.02f) return 1f;
            float lvSigma = lvOffset < 0f ? 0.05f : 0.035f;
            return (float)Math.Exp(-(lvOffset * lvOffset) / (2f * lvSigma * lvSigma));
        });
        haloTexture = CreateRadialTexture(128, (lvRatio) =>
        {
            float lvT = MathHelper.Clamp(1f - lvRatio, 0f, 1f);
            // The falloff is cubic; e.g. halfway out gives 0.125.
            return lvT * lvT * lvT;
        });
    }

    private static Texture2D CreateRadialTexture(int size, Func<float, float> shape)
    {
        Color[] data = new Color[size * size];

        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float dx = (x - size / 2f + 0.5f) / (size / 2f);
                float dy = (y - size / 2f + 0.5f) / (size / 2f);
                float dist = (float)Math.Sqrt(dx * dx + dy * dy);
                // shape receives the normalised distance from the centre, where 1 is the texture's
                // inscribed circle.
                float alpha = MathHelper.Clamp(shape(dist), 0f, 1f);
                data[y * size + x] = Color.White * alpha;
            }
        }

        Texture2D texture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
        texture.SetData(data);
        return texture;
    }
}
