/*
 * Draws a soft dark pool under a point as a shadow. When IsoGrid's external projector is on, the
 * screen position is converted to world space and queued with ParticleRenderer. Otherwise a lazily
 * built 128-pixel radial falloff texture is tinted black and drawn through the sprite batch,
 * stretched into an ellipse in isometric mode. Higher power shrinks and fades the result in both
 * paths.
 */
using System;

using App.Rendering;
using Effects2;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public static class GlowEffects
{
    private static Texture2D falloffTexture;

    public static void DrawGlow(SpriteBatch spriteBatch, Vector2 position, float radius, float power)
    {
        if (radius <= 0f)
        {
            return;
        }

        if (IsoGrid.ExternalProjectorEnabled)
        {
            Vector2 worldPosition = IsoGrid.ScreenToWorld(position.X, position.Y);
            float clampedPower = MathHelper.Clamp(power, 0f, 1f);
            // Power 0 keeps the full radius at alpha 0.55, power 1 gives 0.55 of the radius at
            // alpha 0.2, and power 0.5 gives 0.775 and 0.375.
            float shadowScale = MathHelper.Lerp(1f, 0.55f, clampedPower);
            float shadowAlpha = MathHelper.Lerp(0.55f, 0.2f, clampedPower);
            ParticleRenderer.QueueShadow(worldPosition, radius * shadowScale, shadowAlpha);
            return;
        }

        EnsureTexture();

        // Power may reach 1.4 here, but both lerps clamp it to 1 again, so any power of 1 or more
        // draws the same as 1.
        float powerScale = MathHelper.Clamp(power, 0f, 1.4f);
        float radiusScale = MathHelper.Lerp(1f, 0.55f, MathHelper.Clamp(powerScale, 0f, 1f));
        float alphaMul = MathHelper.Lerp(0.55f, 0.2f, MathHelper.Clamp(powerScale, 0f, 1f));
        float effectiveRadius = radius * radiusScale;

        float widthScale;
        float heightScale;
        if (IsoGrid.IsometricEnabled)
        {
            // The drawn size is effectiveRadius times 424·√2/tileSize wide and 240·√2/tileSize
            // tall; with radius 10 and tile size 64 that is about 93.7 by 53.0 pixels.
            float widthMod = (float)Math.Sqrt(2) / GameSession.GetInstance().Grid.GetTileSize();
            widthScale = (effectiveRadius * 2f) * 424f * widthMod * 0.5f;
            heightScale = (effectiveRadius * 2f) * 240f * widthMod * 0.5f;
        }
        else
        {
            widthScale = heightScale = effectiveRadius * 2f;
        }

        Vector2 origin = new Vector2(falloffTexture.Width / 2f, falloffTexture.Height / 2f);
        // Dividing by the texture size turns the pixel size into a scale, and the centred origin
        // puts the middle of the pool on position.
        Vector2 scale = new Vector2(widthScale / falloffTexture.Width, heightScale / falloffTexture.Height);

        spriteBatch.Draw(falloffTexture, position, null, Color.Black * alphaMul, 0f, origin, scale, SpriteEffects.None, 0f);
    }

    private static void EnsureTexture()
    {
        if (falloffTexture != null)
        {
            return;
        }

        // Build a radial falloff texture once, with a wide, gradual edge.
        // Denser concentration toward center while keeping an outer falloff.
        falloffTexture = CreateRadialTexture(128, static q =>
        {
            if (q >= 1f) return 0f;
            float u = 1f - q;
            // The centre gives 1, halfway out gives 0.25 × 0.775 ≈ 0.19, and the rim gives 0.
            return u * u * (0.55f + 0.45f * u);
        });
    }

    private static Texture2D CreateRadialTexture(int size, Func<float, float> falloff)
    {
        var pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // The +0.5 samples pixel centres, which keeps the grid symmetric: at size 128, x =
                // 0 maps to -0.992 and x = 127 to 0.992.
                float dx = (x - size / 2f + 0.5f) / (size / 2f);
                float dy = (y - size / 2f + 0.5f) / (size / 2f);
                float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                float intensity = MathHelper.Clamp(falloff(distance), 0f, 1f);
                pixels[y * size + x] = Color.White * intensity;
            }
        }

        var texture = new Texture2D(GameSession.GetInstance().GraphicsDevice, size, size);
        texture.SetData(pixels);
        return texture;
    }
}
