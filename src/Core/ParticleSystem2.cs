using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

// Sprite bursts at kill spots: each burst plays one sheet once, holds its last frame, then fades out.
public static class ParticleSystem2
{
    private class Particle
    {
        public int Sheet; // sprite set index

        public string clip; // animation sheet

        public int Direction; // direction index

        public Vector2 Position; // world position

        public float Scale; // sprite size in pixels

        public Color Tint;

        public int FrameIndex; // current frame

        public float frameTimer; // seconds toward the next frame

        public bool Finished; // the sheet has ended and its last frame is held

        public float fadeTimer; // seconds elapsed since the sheet ended
    }

    private const float FrameInterval = 0.06f; // frame interval

    private const float HoldSeconds = 2f; // seconds the last frame holds before fading

    private const float FadeSeconds = 1.2f; // fade-out duration

    private const int MaxParticles = 120; // burst cap; the oldest is replaced once it is reached

    private static readonly List<Particle> particles = new List<Particle>();

    // Adds a burst at the enemy's position using a random animation of its sprite.
    public static void Spawn(Effects2.Enemy enemy)
    {
        if (!SpriteCache.IsInitialized)
        {
            return;
        }
        AnimatedSprite sprite = enemy?.Controller;
        if (sprite == null)
        {
            return;
        }
        string[] array = sprite.Sheet.AnimationNames;
        // Once 120 bursts exist the oldest, at index 0, is dropped before adding, so the list
        // never exceeds the cap.
        if (particles.Count >= 120)
        {
            particles.RemoveAt(0);
        }
        particles.Add(new Particle
        {
            Sheet = sprite.Index,
            clip = array[GameSession.GetInstance().random.Next(array.Length)],
            Direction = sprite.Direction,
            Position = enemy.Position,
            Scale = Math.Max(enemy.Level, enemy.Charges) * sprite.Scale,
            // Gold-tinted burst when Lane is set, plain white otherwise.
            Tint = ((enemy.Lane >= 0) ? Color.Lerp(Color.White, Color.Gold, 0.45f) : Color.White)
        });
    }

    public static void Update(GameTime gameTime)
    {
        if (particles.Count == 0)
        {
            return;
        }
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Iterates backwards so RemoveAt does not skip the next burst.
        for (int num = particles.Count - 1; num >= 0; num--)
        {
            Particle particle = particles[num];
            if (!particle.Finished)
            {
                int frameCount = SpriteCache.GetEntry(particle.Sheet, particle.clip).EnsureWidth();
                particle.frameTimer += elapsed;
                // The Finished check stops the loop on the last frame so the leftover time does
                // not count toward the fade.
                while (particle.frameTimer >= 0.06f && !particle.Finished)
                {
                    particle.frameTimer -= 0.06f;
                    // A burst stops on the last frame instead of wrapping; a zero-frame sheet
                    // finishes on the first tick.
                    if (particle.FrameIndex < frameCount - 1)
                    {
                        particle.FrameIndex++;
                    }
                    else
                    {
                        particle.Finished = true;
                    }
                }
            }
            else
            {
                particle.fadeTimer += elapsed;
                // Removal at 3.2 s is the 2 s hold plus the 1.2 s fade, matching the alpha
                // reaching zero.
                if (particle.fadeTimer >= 3.2f)
                {
                    particles.RemoveAt(num);
                }
            }
        }
    }

    // One entry per live burst in draw order: sprite set, direction value, position, size,
    // sheet progress (0..1), alpha and tint.
    internal static IEnumerable<(int Sheet, float Angle, Vector2 Position, float Scale, float Progress, float Alpha, Color Tint)> EnumerateFrames()
    {
        if (!SpriteCache.IsInitialized)
        {
            yield break;
        }
        foreach (Particle item in particles)
        {
            // Alpha stays 1 during the sheet and the 2 s hold, then falls linearly: 0.6 s into the
            // fade gives 0.5.
            float alpha = ((!item.Finished || !(item.fadeTimer > 2f)) ? 1f : MathHelper.Clamp(1f - (item.fadeTimer - 2f) / 1.2f, 0f, 1f));
            float sheetTime;
            if (!item.Finished)
            {
                // Progress assumes eight frames regardless of the sheet, including the fraction
                // toward the next frame; e.g. frame 4 with half an interval elapsed gives 0.5625.
                sheetTime = Math.Min(1f, ((float)item.FrameIndex + item.frameTimer / 0.06f) / 8f);
            }
            else
            {
                sheetTime = 1f;
            }
            float progress = sheetTime;
            float num;
            // An out-of-range sprite set index yields a direction value of 0 instead of throwing.
            if (item.Sheet < 0 || item.Sheet >= SpriteCache.Sprites.Length)
            {
                num = 0f;
            }
            else
            {
                num = SpriteCache.Sprites[item.Sheet].ValueAt(item.Direction);
            }
            float angle = num;
            yield return (item.Sheet, angle, item.Position, item.Scale, progress, alpha, item.Tint);
        }
    }

    public static void Draw(SpriteBatch spriteBatch)
    {
        if (particles.Count == 0 || Effects2.IsoGrid.ExternalProjectorEnabled)
        {
            return;
        }
        TileMap map = GameSession.GetInstance().Grid;
        foreach (Particle item in particles)
        {
            // Bursts outside the map grid are skipped before indexing kam, which would otherwise
            // throw.
            Point point = new Point((int)(item.Position.X / (float)map.GetTileSize()), (int)(item.Position.Y / (float)map.GetTileSize()));
            if (point.X < 0 || point.Y < 0 || point.X >= map.Width() || point.Y >= map.Height())
            {
                continue;
            }
            if (GameSession.GetInstance().ActiveDialog == null && map.kam[point.X, point.Y] != Effects2.TileKind.B)
            {
                continue;
            }
            Vector2 vec = (Effects2.IsoGrid.IsometricEnabled ? Effects2.IsoGrid.WorldToScreen(item.Position.X, item.Position.Y) : item.Position);
            float num = 1f;
            if (item.Finished && item.fadeTimer > 2f)
            {
                num = MathHelper.Clamp(1f - (item.fadeTimer - 2f) / 1.2f, 0f, 1f);
            }
            FrameTextureCache cache = SpriteCache.GetEntry(item.Sheet, item.clip);
            Texture2D texture2D = cache.GetFrame(item.Direction);
            AnimatedSprite.DrawFrame(spriteBatch, texture2D, cache, item.FrameIndex, vec, item.Scale, item.Tint * num, 1f);
        }
    }

    public static void Clear()
    {
        particles.Clear();
    }
}
