/*
 * Runs boss implosion projectiles from spawn to removal, all held in one static list. Spawn adds
 * an entry aimed at the hero. Update moves each entry through three stages: a charge phase that
 * rides along with its source, a single re-aim when the charge ends, and an accelerating straight
 * flight. The flight ends when Detonate hits the hero, or when the entry runs out of travel or
 * time. Draw renders entries as stacked glow sprites from a texture built on first use, and
 * DrawLights adds their lights.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Game;
using Gameplay;

namespace Boss
{
    internal static class ImplosionEffects
    {
        private const int MaxActive = 96;
        /// <summary>
        /// Seconds spent charging before the entry re-aims and flies; Draw and DrawLights also ramp
        /// size and light over this span.
        /// </summary>
        private const float ChargeTime = 0.22f;
        /// <summary>
        /// Flight speed eases from StartSpeed to CruiseSpeed over AccelTime, then gains SpeedRamp
        /// per second up to MaxSpeed.
        /// </summary>
        private const float StartSpeed = 360f;
        private const float CruiseSpeed = 740f;
        private const float AccelTime = 0.45f;
        private const float SpeedRamp = 120f;
        private const float MaxSpeed = 950f;
        /// <summary>
        /// Flight ends after max(MinTravel, distance to hero at trigger + TravelMargin) units.
        /// </summary>
        private const float TravelMargin = 450f;
        private const float MinTravel = 500f;
        private const float HitRadius = 46f;
        /// <summary>
        /// Entries older than this are removed whatever their phase.
        /// </summary>
        private const float MaxLifetime = 6f;
        private const float BaseScale = 1f;
        private const float LightRadius = 300f;
        private const float CritLightRadius = 380f;
        private const float LightIntensity = 0.42f;
        private const float GlowRadius = 170f;
        private const float CritRadius = 210f;
        private const float CrossAlpha = 0.7f;
        private const float HaloAlpha = 0.26f;
        private const float SparkInterval = 0.09f;

        private sealed class Implosion
        {
            public Vector2 Position;
            public Vector2 Direction;
            /// <summary>
            /// Captured at spawn so the charging entry keeps its spot relative to a moving source.
            /// </summary>
            public Vector2 PositionOffset;
            public float Age;
            public float SparkTimer;
            /// <summary>
            /// Random radians that offset pulse, spark orbit and cross rotation between entries.
            /// </summary>
            public float Phase;
            public float Spin;
            public float Travelled;
            public float TravelLimit;
            /// <summary>
            /// Set once when charging ends; Direction is fixed from then on.
            /// </summary>
            public bool Triggered;
            public bool IsLarge;
            public long Damage;
            public long Score;
            public Creature Source;
            public Color Tint;
        }

        private static readonly List<Implosion> active = new List<Implosion>(32);
        private static uint noiseState = 1374496523u;
        private static Texture2D glowTexture;

        /// <summary>
        /// Linear congruential step on the shared 32-bit state, wrapping on overflow; the top 24
        /// bits are scaled into [0, 1).
        /// </summary>
        private static float NextNoise()
        {
            noiseState = noiseState * 1664525u + 1013904223u;
            return (float)(noiseState >> 8) * (1f / 16777216f);
        }

        public static int ActiveCount
        {
            get { return active.Count; }
        }

        public static void Clear()
        {
            active.Clear();
        }

        /// <summary>
        /// Returns false and adds nothing when there is no live hero, no source, or MaxActive
        /// entries already exist.
        /// </summary>
        public static bool Spawn(Creature source, Vector2 position, long damage, long score, bool isLarge, Color tint)
        {
            MainGame game = MainGame.Instance;
            Hero hero = game != null ? game.Hero : null;
            if (hero == null || hero.IsDead() || source == null || active.Count >= MaxActive)
            {
                return false;
            }

            Implosion implosion = new Implosion
            {
                Position = position,
                PositionOffset = position - source.Position,
                Source = source,
                Damage = damage,
                Score = score,
                IsLarge = isLarge,
                Tint = tint,
                Phase = NextNoise() * MathF.PI * 2f,
                Spin = NextNoise() < 0.5f ? -1f : 1f,
            };
            Vector2 toHero = hero.Position - position;
            // 起点 == 目标：回退到 +X
            implosion.Direction = toHero.LengthSquared() > 0.001f ? Vector2.Normalize(toHero) : Vector2.UnitX;
            active.Add(implosion);
            game.Particles?.SpawnImplosion(position, 110f, 10, tint);
            return true;
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an entry not yet visited.
        /// </summary>
        public static void Update(float deltaSeconds)
        {
            if (active.Count == 0)
            {
                return;
            }

            MainGame game = MainGame.Instance;
            Hero hero = game != null ? game.Hero : null;
            ParticleSystem particles = game?.Particles;

            for (int index = active.Count - 1; index >= 0; index--)
            {
                Implosion implosion = active[index];
                implosion.Age += deltaSeconds;

                // The hero check repeats for each entry, so a missing, dead or invisible hero
                // clears every entry this frame.
                if (hero == null || hero.IsDead() || hero.IsInvisible() || implosion.Age > MaxLifetime)
                {
                    particles?.SpawnGlowingExplosionParticles(implosion.Position, 6, implosion.Tint, 0.6f);
                    active.RemoveAt(index);
                }
                else if (implosion.Age < ChargeTime)
                {
                    // 蓄力期间跟随来源
                    if (implosion.Source != null && implosion.Source.HasHealth())
                    {
                        // A source without health leaves the entry where it last was until the
                        // charge ends.
                        implosion.Position = implosion.Source.Position + implosion.PositionOffset;
                    }
                }
                else
                {
                    // First flying frame only: re-aims at the hero's current position, and the
                    // path stays straight afterwards. A hero on top of the entry keeps the
                    // spawn-time direction.
                    if (!implosion.Triggered)
                    {
                        implosion.Triggered = true;

                        Vector2 toHero = hero.Position - implosion.Position;
                        float distance = toHero.Length();
                        if (distance > 0.001f)
                        {
                            implosion.Direction = toHero / distance;
                        }

                        // Example: a hero 200 units away gives 650; one 30 units away gives the
                        // 500 floor.
                        implosion.TravelLimit = MathF.Max(MinTravel, distance + TravelMargin);
                        implosion.Travelled = 0f;

                        ad(particles, implosion);
                    }

                    // Example: 0.225 s into flight the speed is 550 per second, halfway from 360
                    // to 740; the 950 cap is reached at 2.2 s of flight. The step is speed times
                    // frame time.
                    float flightTime = implosion.Age - ChargeTime;
                    float step = (flightTime < AccelTime
                        ? MathHelper.Lerp(StartSpeed, CruiseSpeed, flightTime / AccelTime)
                        : MathF.Min(MaxSpeed, CruiseSpeed + (flightTime - AccelTime) * SpeedRamp)) * deltaSeconds;
                    // Projects the hero onto this frame's path segment, so the hit test uses the
                    // closest point passed this frame and a fast step cannot jump over the hero.
                    float along = MathHelper.Clamp(Vector2.Dot(hero.Position - implosion.Position, implosion.Direction), 0f, step);

                    if (Vector2.DistanceSquared(hero.Position, implosion.Position + implosion.Direction * along) <= HitRadius * HitRadius)
                    {
                        Detonate(game, hero, implosion);
                        active.RemoveAt(index);
                        continue;
                    }

                    implosion.Position += implosion.Direction * step;
                    implosion.Travelled += step;

                    // Running out of travel ends the entry with the same fizzle burst as expiry.
                    if (implosion.Travelled >= implosion.TravelLimit)
                    {
                        particles?.SpawnGlowingExplosionParticles(implosion.Position, 6, implosion.Tint, 0.6f);
                        active.RemoveAt(index);
                        continue;
                    }

                    implosion.SparkTimer += deltaSeconds;
                    // Spends accumulated time in 0.09 s units, so a long frame emits several
                    // sparks.
                    while (implosion.SparkTimer >= SparkInterval)
                    {
                        implosion.SparkTimer -= SparkInterval;
                        particles?.SpawnGlowingParticles(implosion.Position, 1, implosion.Tint, 0.35f);
                    }
                }
            }
        }

        // 释放瞬间光效：环形冲击和中心光溅
        private static void ad(ParticleSystem particles, Implosion implosion)
        {
            // Called once per entry from the trigger step in Update, where flight begins.
            particles?.SpawnShockwaveRing(implosion.Position, 95f, implosion.Tint, 0.28f, 7f);
            particles?.SpawnGlowingExplosionParticles(implosion.Position, 5, implosion.Tint, 0.55f);
        }

        private static void Detonate(MainGame game, Hero hero, Implosion implosion)
        {
            // The source is passed along and drained only while it still has health.
            Creature source = implosion.Source != null && implosion.Source.HasHealth() ? implosion.Source : null;
            // Exceptions from the damage or drain are discarded so the impact effects below still
            // play.
            try
            {
                hero.TakeDamage(implosion.Damage, source, (GameContext)null);
                source?.ApplySpiritDrain(implosion.Damage);
            }
            catch
            {
            }

            ParticleSystem particles = game.Particles;
            Vector2 impact = hero.Position;
            particles?.SpawnGlowingExplosionParticles(impact, implosion.IsLarge ? 20 : 12, implosion.Tint, implosion.IsLarge ? 1.2f : 0.9f);
            particles?.SpawnShockwaveRing(impact, implosion.IsLarge ? CritRadius : 150f, implosion.Tint, 0.3f, 9f);

            // Large entries also show critical-hit text carrying Score, 70 units above the hero.
            if (implosion.IsLarge)
            {
                global::Gameplay.Ui.FloatingText.Show(Localization.LocalizedText.CriticalHit(), '\0', implosion.Score, impact + new Vector2(0f, -70f), new Color(234, 143, 0), true, false, null, false, false, 1.5f, true);
            }
        }

        /// <summary>
        /// Draws back to front: shadow, halo, then a trail when flying or four orbiting sparks when
        /// charging, then a spinning cross and three nested core discs.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch)
        {
            if (active.Count == 0)
            {
                return;
            }

            EnsureTexture(spriteBatch.GraphicsDevice);
            if (glowTexture == null)
            {
                return;
            }

            float time = (float)MainGame.Instance.Elapsed.TotalSeconds;

            for (int index = 0; index < active.Count; index++)
            {
                Implosion implosion = active[index];
                Vector2 screen = ToScreen(implosion.Position);
                // Heading comes from projecting a point 20 units ahead, so rotation follows the
                // camera transform.
                Vector2 heading = ToScreen(implosion.Position + implosion.Direction * 20f) - screen;
                heading = heading.LengthSquared() > 0.0001f ? Vector2.Normalize(heading) : Vector2.UnitX;
                float rotation = MathF.Atan2(heading.Y, heading.X);

                float charge = MathHelper.Clamp(implosion.Age / ChargeTime, 0f, 1f);
                // Charging size follows EaseOutBack and overshoots, e.g. about 1.046 at charge
                // 0.8.
                float grow = implosion.Triggered ? 1f : EaseOutBack(charge);
                float pulse = 0.9f + 0.1f * MathF.Sin(time * 18f + implosion.Phase);
                // Pulse varies from 0.8 to 1.0, so a large entry peaks at scale 1.3.
                float scale = BaseScale * grow * pulse * (implosion.IsLarge ? 1.3f : 1f);
                Color tint = implosion.Tint;
                // 中央白色核
                Color core = Color.Lerp(tint, Color.White, 0.65f);

                DrawGlow(spriteBatch, screen, 230f * scale, 230f * scale, 0f, new Color(0, 0, 0, 70));
                DrawGlow(spriteBatch, screen, 250f * scale, 250f * scale, 0f, Additive(tint, HaloAlpha));

                if (implosion.Triggered)
                {
                    DrawGlow(spriteBatch, screen - heading * (72f * scale), 260f * scale, 62f * scale, rotation, WithAlpha(tint, 0.55f));
                    DrawGlow(spriteBatch, screen - heading * (72f * scale), 270f * scale, 70f * scale, rotation, Additive(tint, 0.6f));
                    DrawGlow(spriteBatch, screen - heading * (30f * scale), 150f * scale, 46f * scale, rotation, Additive(core, 0.8f));
                    global::Game.TrailRenderer.AddPoint(implosion, screen, 30f * scale, tint, 0.34f);
                }
                else
                {
                    // 火花点绕中心旋转
                    float orbit = SpeedRamp * (1f - charge);
                    // Spark orbit shrinks from 120 units to 0 as charge completes while their
                    // alpha rises; the 0.6 factor flattens it into an ellipse.
                    for (int sparkIdx = 0; sparkIdx < 4; sparkIdx++)
                    {
                        float angle = implosion.Phase + time * 9f + sparkIdx * MathHelper.PiOver2;
                        DrawGlow(spriteBatch, screen + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.6f) * orbit, 26f, 26f, 0f, Additive(core, 0.9f * charge));
                    }
                }

                float crossRot = time * 5f + implosion.Phase;
                DrawGlow(spriteBatch, screen, 180f * scale, 12f * scale, crossRot, Additive(core, CrossAlpha));
                DrawGlow(spriteBatch, screen, 180f * scale, 12f * scale, crossRot + MathHelper.PiOver2, Additive(core, CrossAlpha));

                // 核心光球
                DrawGlow(spriteBatch, screen, 136f * scale, 136f * scale, 0f, WithAlpha(tint, 0.9f));
                DrawGlow(spriteBatch, screen, 92f * scale, 92f * scale, 0f, Additive(core, 1f));
                DrawGlow(spriteBatch, screen, 48f * scale, 48f * scale, 0f, new Color(255, 255, 255, 215));

                global::Game.LightRenderer.AddLight(screen, 80f, 4f);
            }
        }

        /// <summary>
        /// Lights at most the first 40 entries, using world positions. Radius grows with charge,
        /// e.g. halfway through, a normal entry gets 150 of its 300.
        /// </summary>
        public static void DrawLights(LightLayer layer)
        {
            if (layer == null)
            {
                return;
            }

            for (int index = 0; index < active.Count && index < 40; index++)
            {
                Implosion implosion = active[index];
                float strength = implosion.Triggered ? 1f : MathHelper.Clamp(implosion.Age / ChargeTime, 0f, 1f);
                layer.AddLight(implosion.Position, (implosion.IsLarge ? CritLightRadius : LightRadius) * strength, implosion.Tint, LightIntensity);

                // The extra jittered light is skipped while a flying entry is within GlowRadius of
                // its source.
                if (implosion.Triggered && (implosion.Source == null || Vector2.DistanceSquared(implosion.Position, implosion.Source.Position) > GlowRadius * GlowRadius))
                {
                    MainGame.Instance?.GetSelectionManager()?.AddJitteredLight(implosion.Position, implosion.IsLarge ? CritRadius : GlowRadius, CrossAlpha);
                }
            }
        }

        // 世界坐标 → 屏幕坐标
        private static Vector2 ToScreen(Vector2 world)
        {
            // With the camera disabled, world coordinates pass through as screen coordinates.
            if (!global::Game.Camera.Enabled)
            {
                return world;
            }

            return global::Game.Camera.WorldToScreen(world.X, world.Y);
        }

        /// <summary>
        /// Centres the texture on position and scales it to width by height; a glow 230 wide on the
        /// 128 pixel texture uses a scale of about 1.8.
        /// </summary>
        private static void DrawGlow(SpriteBatch spriteBatch, Vector2 position, float width, float height, float rotation, Color color)
        {
            spriteBatch.Draw(
                glowTexture,
                position,
                null,
                color,
                rotation,
                new Vector2(glowTexture.Width * 0.5f, glowTexture.Height * 0.5f),
                new Vector2(width / glowTexture.Width, height / glowTexture.Height),
                SpriteEffects.None,
                0f);
        }

        /// <summary>
        /// Premultiplied colour with zero alpha: under premultiplied alpha blending it adds light
        /// without darkening the background.
        /// </summary>
        private static Color Additive(Color color, float alpha)
        {
            alpha = MathHelper.Clamp(alpha, 0f, 1f);
            return new Color((byte)(color.R * alpha), (byte)(color.G * alpha), (byte)(color.B * alpha), (byte)0);
        }

        /// <summary>
        /// Premultiplied colour with matching alpha, so it also covers what lies beneath.
        /// </summary>
        private static Color WithAlpha(Color color, float alpha)
        {
            alpha = MathHelper.Clamp(alpha, 0f, 1f);
            return new Color((byte)(color.R * alpha), (byte)(color.G * alpha), (byte)(color.B * alpha), (byte)(255f * alpha));
        }

        /// <summary>
        /// Returns 0 at 0 and 1 at 1, overshooting above 1 just before the end.
        /// </summary>
        private static float EaseOutBack(float progress)
        {
            float shifted = progress - 1f;
            return 1f + 2.70158f * shifted * shifted * shifted + 1.70158f * shifted * shifted;
        }

        // 小型 GPU 纹理：柔和发光球
        private static void EnsureTexture(GraphicsDevice device)
        {
            // Also rebuilds after disposal; a failed build leaves the field null, so the next Draw
            // tries again.
            if (glowTexture != null && !glowTexture.IsDisposed)
            {
                return;
            }

            try
            {
                const int size = 128;
                Color[] pixels = new Color[size * size];
                for (int y = 0; y < size; y++)
                {
                    for (int x = 0; x < size; x++)
                    {
                        float nx = (x + 0.5f) / size * 2f - 1f;
                        float ny = (y + 0.5f) / size * 2f - 1f;
                        float radius = MathF.Sqrt(nx * nx + ny * ny);
                        // Gaussian falloff times an edge fade from 1 at radius 0.88 to 0 at 1, so
                        // the disc ends inside the square; at radius 0.5 the value is about 0.17.
                        // Equal channels make premultiplied white.
                        float value = MathF.Exp(-radius * radius / 0.14f) * MathHelper.Clamp((1f - radius) / 0.12f, 0f, 1f);
                        pixels[y * size + x] = new Color(value, value, value, value);
                    }
                }

                Texture2D texture = new Texture2D(device, size, size);
                texture.SetData(pixels);
                glowTexture = texture;
            }
            catch
            {
                glowTexture = null;
            }
        }
    }
}
