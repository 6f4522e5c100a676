/*
 * Keeps a small static pool of drifting sparkles over qualifying tiles in view. Update ages and
 * moves them, then tries up to four spawns per call until the count reaches a share of 16 set by
 * strength. Draw renders each sparkle as a faint square with a brighter core lifted above its
 * point, and DrawGlow feeds the same sparkles to a light layer scaled by the strength stored in
 * Update.
 */
using System;
using System.Collections.Generic;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game;

/// <summary>Sparse floating sparkle particles over open floor tiles in view.</summary>
internal static class Sparkles
{
    private class Sparkle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public float BobPhase;
        public float TwinklePhase;
        public float Spin;
        public float Age;
        public float Lifetime;
    }

    private const int MaxSparkles = 16;
    private static readonly List<Sparkle> sparkles = new(MaxSparkles);
    private static readonly Random random = new();
    private static readonly Color coreColor = new(255, 255, 205);
    private static readonly Color glowColor = new(185, 255, 130);
    private const float FadeTime = 1.6f;
    private static float glowStrength;

    public static void Clear() => sparkles.Clear();

    public static void Update(float deltaSeconds, float strength, DungeonMap map, Gameplay.Camera camera)
    {
        glowStrength = strength;
        // Without a generated map and a camera every sparkle is discarded, so nothing is drawn
        // until both are available.
        if (map is null || camera is null || !map.IsGenerated)
        {
            sparkles.Clear();
            return;
        }

        float time = (float)MainGame.Instance().Elapsed().TotalSeconds;
        for (int i = sparkles.Count - 1; i >= 0; i--)
        {
            var sparkle = sparkles[i];
            sparkle.Age += deltaSeconds;
            if (sparkle.Age >= sparkle.Lifetime)
            {
                sparkles.RemoveAt(i);
                continue;
            }

            Vector2 velocity = sparkle.Velocity;
            // Rotates the velocity by a small angle that swings with global time and each
            // sparkle's Spin, turning at most 1.1 radians per second while keeping the speed.
            float angle = MathF.Sin(time * 0.35f + sparkle.Spin) * 1.1f * deltaSeconds;
            float cos = MathF.Cos(angle);
            float sin = MathF.Sin(angle);
            sparkle.Velocity = new(velocity.X * cos - velocity.Y * sin, velocity.X * sin + velocity.Y * cos);
            sparkle.Position += sparkle.Velocity * deltaSeconds;
        }

        // Strength is clamped to 0..1 and truncated, so 0.5 gives 8 and 0.99 gives 15; lowering it
        // stops spawning, but existing sparkles live out their lifetime.
        int targetCount = (int)(MaxSparkles * MathHelper.Clamp(strength, 0f, 1f));
        if (sparkles.Count >= targetCount)
        {
            return;
        }

        Camera.GetTileRange(camera.GetViewBounds(), out int minX, out int minY, out int maxX, out int maxY);
        minX = Math.Max(0, minX);
        minY = Math.Max(0, minY);
        // X is bounded by Rows() and Y by Columns(), matching the Tiles[tileX, tileY] indexing
        // below.
        maxX = Math.Min(map.Rows() - 1, maxX);
        maxY = Math.Min(map.Columns() - 1, maxY);
        if (maxX < minX || maxY < minY)
        {
            return;
        }

        int tileSize = map.TileSize();
        for (int attempt = 0; attempt < 4 && sparkles.Count < targetCount; attempt++)
        {
            int tileX = random.Next(minX, maxX + 1);
            int tileY = random.Next(minY, maxY + 1);
            // A tile qualifies only when Tiles is 0 and Tiles2 is not; a miss simply waits for a
            // later call.
            if (map.Tiles[tileX, tileY] != 0 || map.Tiles2[tileX, tileY] == 0)
            {
                continue;
            }

            // Spawns at a random point inside the tile with a random vector from the unit square
            // scaled by 28 to 68, so diagonal starts can be up to about 1.41 times faster, and
            // with a lifetime of 9 to 17 seconds.
            sparkles.Add(new()
            {
                Position = new(tileX * tileSize + (float)random.NextDouble() * tileSize, tileY * tileSize + (float)random.NextDouble() * tileSize),
                Velocity = new Vector2((float)random.NextDouble() * 2f - 1f, (float)random.NextDouble() * 2f - 1f) * (28f + (float)random.NextDouble() * 40f),
                BobPhase = (float)random.NextDouble() * MathF.PI * 2f,
                TwinklePhase = (float)random.NextDouble() * MathF.PI * 2f,
                Spin = (float)random.NextDouble() * MathF.PI * 2f,
                Lifetime = 9f + (float)random.NextDouble() * 8f
            });
        }
    }

    private static float GetAlpha(Sparkle sparkle, float time)
    {
        // Ramps in over the first 1.6 s and out over the last 1.6 s. For example, age 0.8 gives a
        // fade of 0.5, and with the sine at zero the twinkle is 0.65, so alpha is 0.325.
        float fade = Math.Min(1f, Math.Min(sparkle.Age / FadeTime, (sparkle.Lifetime - sparkle.Age) / FadeTime));
        float twinkle = 0.3f + 0.7f * MathHelper.Clamp(0.5f + 0.5f * MathF.Sin(time * 2.1f + sparkle.TwinklePhase), 0f, 1f);
        return twinkle * fade;
    }

    public static void Draw(SpriteBatch spriteBatch)
    {
        if (sparkles.Count == 0)
        {
            return;
        }

        var pixel = MainGame.Instance().pixelTexture2?.GetTexture();
        if (pixel is null)
        {
            return;
        }

        float time = (float)MainGame.Instance().Elapsed().TotalSeconds;
        foreach (Sparkle sparkle in sparkles)
        {
            float alpha = GetAlpha(sparkle, time);
            if (alpha <= 0.02f)
            {
                continue;
            }

            Vector2 screen = Camera.IsIsometric ? Camera.ToScreen(sparkle.Position.X, sparkle.Position.Y) : sparkle.Position;
            // Lifts the drawing between 14 and 54 pixels above the point, bobbing with BobPhase.
            screen.Y -= 34f + 20f * MathF.Sin(time * 0.9f + sparkle.BobPhase);
            spriteBatch.Draw(pixel, new((int)screen.X - 6, (int)screen.Y - 6, 12, 12), glowColor * (0.28f * alpha));
            spriteBatch.Draw(pixel, new((int)screen.X - 2, (int)screen.Y - 2, 5, 5), coreColor * alpha);
        }
    }

    public static void DrawGlow(LightLayer lights)
    {
        if (sparkles.Count == 0 || lights is null)
        {
            return;
        }

        float time = (float)MainGame.Instance().Elapsed().TotalSeconds;
        foreach (Sparkle sparkle in sparkles)
        {
            float alpha = GetAlpha(sparkle, time) * glowStrength;
            if (alpha <= 0.05f)
            {
                continue;
            }

            // Lights use the world position, not the projected and lifted one used by Draw.
            lights.AddLight(sparkle.Position, 230f, glowColor, 0.45f * alpha);
        }
    }
}
