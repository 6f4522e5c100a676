/*
 * Draws an animated aura around a point: a flattened, pulsing glow ellipse plus up to seven
 * streaks that rise upward, all tinted with the caller's colour. On first use, EnsureTextures
 * builds two white textures in code. Timing comes from the session's elapsed time, and every
 * random-looking choice comes from Hash applied to the seed, so the same seed gives the same
 * pattern at the same moment.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public static class AuraRenderer
    {
        private static Texture2D streakTexture;

        private static Texture2D glowTexture;

        private const int StreakCount = 7;

        public static void DrawAura(SpriteBatch spriteBatch, Vector2 center, float size, Color auraColor, int seed)
        {
            // A size of zero or less draws nothing and creates no textures.
            if (!(size <= 0f))
            {
                EnsureTextures();
                float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
                // The pulse swings between 0 and 1 at 2.2 radians per second. The low eight bits
                // of the seed shift its phase, so auras with different seeds do not pulse in step.
                float pulse = 0.5f + 0.5f * (float)Math.Sin((double)(time * 2.2f + (float)(seed & 0xFF) * 0.245f));
                Vector2 glowOrigin = new Vector2((float)glowTexture.Width / 2f, (float)glowTexture.Height / 2f);
                Vector2 glowScale = new Vector2(size * 0.7f / (float)glowTexture.Width, size * 0.22f / (float)glowTexture.Height);
                spriteBatch.Draw(glowTexture, center, null, auraColor * (0.18f + 0.08f * pulse), 0f, glowOrigin, glowScale, SpriteEffects.None, 0f);
                Color coreColor = Color.Lerp(auraColor, Color.White, 0.65f);
                // The origin is the top centre of the streak texture, so each streak hangs down
                // from its (x, y) by streakLength.
                Vector2 streakOrigin = new Vector2((float)streakTexture.Width / 2f, 0f);
                float riseHeight = size * 1.15f;
                float streakLength = size * 0.32f;
                for (int i = 0; i < StreakCount; i++)
                {
                    // Each streak gets its own period of 1.1 to 2 seconds and its own phase
                    // offset. The variable cycle counts completed periods, and the hash check
                    // below skips about 30% of cycles, so streaks appear irregularly. Example:
                    // period 1.5 and phaseTime 4.2 give cycle 2 and progress 0.8, so fade is
                    // sin(0.8π), about 0.59.
                    float period = 1.1f + 0.9f * Hash(seed * 31 + i * 7 + 1);
                    float phaseTime = time + Hash(seed * 17 + i * 13 + 5) * period * 10f;
                    int cycle = (int)(phaseTime / period);
                    if (!(Hash(seed ^ (i * 97) ^ (cycle * 193 + 11)) < 0.3f))
                    {
                        float progress = (phaseTime - (float)cycle * period) / period;
                        float offset = Hash(seed ^ (i * 41) ^ (cycle * 149 + 3)) * 2f - 1f;
                        float x = center.X + offset * size * 0.26f;
                        float y = center.Y - progress * riseHeight;
                        // Fade is 0 at the start and end of a rise and 1 halfway through, so each
                        // streak appears and vanishes softly.
                        float fade = (float)Math.Sin(progress * Math.PI);
                        Vector2 outerScale = new Vector2(size * 0.1f / (float)streakTexture.Width, streakLength / (float)streakTexture.Height);
                        Vector2 innerScale = new Vector2(size * 0.045f / (float)streakTexture.Width, streakLength * 0.85f / (float)streakTexture.Height);
                        spriteBatch.Draw(streakTexture, new Vector2(x, y), null, auraColor * (0.6f * fade), 0f, streakOrigin, outerScale, SpriteEffects.None, 0f);
                        spriteBatch.Draw(streakTexture, new Vector2(x, y), null, coreColor * (0.7f * fade), 0f, streakOrigin, innerScale, SpriteEffects.None, 0f);
                    }
                }
            }
        }

        private static float Hash(int value)
        {
            // This integer hash relies on wrapping arithmetic. Masking off the sign bit and
            // dividing by 2^31 maps the result into the range 0 to 1.
            value = (value << 13) ^ value;
            return ((value * (value * value * 15731 + 789221) + 1376312589) & int.MaxValue) / 2147483648f;
        }

        private static void EnsureTextures()
        {
            // Both textures are created together, so checking one of them is enough. The session's
            // GraphicsDevice must exist by the first draw.
            if (streakTexture != null)
            {
                return;
            }
            Color[] streakData = new Color[4096];
            for (int i = 0; i < 128; i++)
            {
                float t = (float)i / 127f;
                // Along the streak's length, brightness rises smoothly over the first 12% and then
                // decays by a 1.8 power to zero at the last row. Across its width it follows a
                // Gaussian bell.
                float falloff = ((t < 0.12f) ? (t / 0.12f * (t / 0.12f) * (3f - 2f * (t / 0.12f))) : ((float)Math.Pow(1f - (t - 0.12f) / 0.88f, 1.8)));
                for (int j = 0; j < 32; j++)
                {
                    float dx = ((float)j - 32f / 2f + 0.5f) / (32f / 2f);
                    float width = (float)Math.Exp(-(dx * dx) / 0.1568f);
                    streakData[i * 32 + j] = Color.White * (falloff * width);
                }
            }
            streakTexture = new Texture2D(GameSession.GetInstance().GraphicsDevice, 32, 128);
            streakTexture.SetData(streakData);
            Color[] glowData = new Color[4096];
            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dx = ((float)x - 64f / 2f + 0.5f) / (64f / 2f);
                    float dy = ((float)y - 64f / 2f + 0.5f) / (64f / 2f);
                    float distance = (float)Math.Sqrt(dx * dx + dy * dy);
                    // The radial falloff is cubed and reaches zero at the inscribed circle, so the
                    // square's corners stay transparent.
                    float intensity = MathHelper.Clamp(1f - distance, 0f, 1f);
                    intensity *= intensity * intensity;
                    glowData[y * 64 + x] = Color.White * intensity;
                }
            }
            glowTexture = new Texture2D(GameSession.GetInstance().GraphicsDevice, 64, 64);
            glowTexture.SetData(glowData);
        }
    }
}
