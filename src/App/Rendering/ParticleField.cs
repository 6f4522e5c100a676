using System;
using System.Collections.Generic;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
    /// <summary>
    /// Client-only manager for ambient screen particles.
    /// The kind of each particle follows the map cell under its spawn point:
    /// - 0: drifting flakes
    /// - 1: fast falling streaks
    /// - 2: rising wisps
    /// - 3 and others: falling motes
    /// Total particle count scales with the on-screen view area.
    /// Does not affect gameplay logic.
    /// </summary>
    public static class ParticleField
    {
        /// <summary>
        /// Off by default; while false, Update and Draw return at once and the live list is left as
        /// it is.
        /// </summary>
        public static bool Enabled = false;

        /// <summary>
        /// Target particles per megapixel of view area.
        /// </summary>
        private const float LootEffectsTargetPerMegapixelScreen = 600f;

        /// <summary>
        /// Hard ceiling on simultaneously live particles.
        /// </summary>
        private const int LootEffectsAbsoluteMaxParticles = 4000;

        /// <summary>
        /// How many fresh particles may appear per client tick.
        /// </summary>
        private const int LootEffectsSpawnDrip = 80;

        /// <summary>
        /// Mutable struct kept in a List, so each update copies it out, changes the copy and writes
        /// it back by index.
        /// </summary>
        private struct Particle
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Life;
            public float MaxLife;
            public float Size;
            public float Phase;
            public int Kind;
            public Color Tint;
        }

        private static readonly List<Particle> _particles = new List<Particle>(2048);
        private static readonly Random _rand = new Random();

        public static void Update(GameTime gameTime)
        {
            if (!Enabled) return;
            var gm = GameSession.GetInstance();
            // Particles are updated and spawned only while the canvas reports IsTrialOfDestiny and
            // a local player exists.
            if (gm == null || gm.Grid == null || !gm.Grid.IsTrialOfDestiny)
                return;
            if (gm.Camera2 == null)
                return;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Rectangle viewBounds = gm.Camera2.GetVisibleBounds();
            // A zero or negative view would make the spawn area and particle target meaningless,
            // so the tick is skipped.
            if (viewBounds.Width <= 0 || viewBounds.Height <= 0)
                return;

            // Iterates backwards so RemoveAt does not shift the particles still to be visited.
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.Life -= dt;

                float windSpeed;
                // Only kinds 0, 2 and 3 sway sideways; kind 1 and any other kind keep a straight
                // path.
                switch (p.Kind)
                {
                    case 3: windSpeed = 12f; break;
                    case 2: windSpeed = 18f; break;
                    case 0: windSpeed = 8f; break;
                    default:
                        windSpeed = 0; break;
                }

                p.Phase += dt * 1.5f;

                // Sideways sway is a sine of the phase, so a kind-2 wisp swings up to 18 px/s left
                // and right with a period of about 4.2 s.
                float swing = windSpeed * (float)Math.Sin(p.Phase);
                p.Position += new Vector2(p.Velocity.X + swing, p.Velocity.Y) * dt;

                // A particle dies when its life runs out or it drifts more than 64 px outside the
                // view on any side.
                bool dead = p.Life <= 0
                            || p.Position.Y > viewBounds.Bottom + 64
                            || p.Position.Y < viewBounds.Top - 64
                            || p.Position.X < viewBounds.Left - 64
                            || p.Position.X > viewBounds.Right + 64;

                // Writing the changed copy back is required, since Particle is a struct.
                if (dead)
                    _particles.RemoveAt(i);
                else
                    _particles[i] = p;
            }

            // Example: a 1920x1080 view is about 2.07 megapixels, giving a target of about 1244
            // particles.
            float areaMegapixels = (viewBounds.Width * viewBounds.Height) / 1_000_000f;
            int desiredTotal = (int)Math.Min(LootEffectsAbsoluteMaxParticles, LootEffectsTargetPerMegapixelScreen * areaMegapixels);
            // The deficit is capped at 80 per tick; when the list is already over target this is
            // negative and nothing spawns.
            int maxSpawnBurst = Math.Min(desiredTotal - _particles.Count, LootEffectsSpawnDrip);
            for (int burst = 0; burst < maxSpawnBurst; burst++)
            {
                // Spawn across the full screen width so effects cover the entire canvas,
                // not just the tiny zone directly above the player.
                float x = viewBounds.Left + (float)_rand.NextDouble() * viewBounds.Width;
                // Spawn slightly above and below the visible edge for natural motion as they enter.
                float y = viewBounds.Top - 16f + (float)_rand.NextDouble() * (viewBounds.Height + 32f);

                // The particle kind comes from the map cell under the spawn point.
                Point tilePos = IsoGrid.WorldToTile(x, y);
                // A negative value means there is no kind for that cell; the slot is dropped and
                // not retried, so fewer than the burst may appear.
                int ltCfid = gm.Grid.GetLootTokenCfidAt(tilePos.X, tilePos.Y);
                if (ltCfid < 0) continue;

                _particles.Add(CreateParticle(ltCfid, new Vector2(x, y)));
            }
        }

        /// <summary>
        /// The map value is stored as Kind as given, so a value above 3 gets the mote look but no
        /// sway.
        /// </summary>
        private static Particle CreateParticle(int ltCfid, Vector2 pos)
        {
            Particle p = new Particle
            {
                Position = pos,
                Phase = (float)(_rand.NextDouble() * Math.PI * 2d),
                Kind = ltCfid
            };

            // Speeds are in pixels per second and lifetimes in seconds; positive Y is downward.
            switch (ltCfid)
            {
                case 0: // Drifting flakes
                    p.Velocity = new Vector2(-10, 25 + (float)_rand.NextDouble() * 20);
                    p.MaxLife = 4f + (float)_rand.NextDouble() * 3f;
                    p.Life = p.MaxLife;
                    p.Size = 2f + (float)_rand.NextDouble() * 2f;
                    p.Tint = new Color(170, 160, 150) * 0.55f;
                    break;

                case 1: // Fast falling streaks
                    // Streaks fall 700 to 900 px/s and live 1.2 s, so most leave the view's 64 px
                    // margin before their life runs out.
                    p.Velocity = new Vector2(-120, 700f + (float)_rand.NextDouble() * 200f);
                    p.MaxLife = 1.2f;
                    p.Life = p.MaxLife;
                    p.Size = 2f;
                    p.Tint = new Color(140, 170, 220) * 0.7f;
                    break;

                case 2: // Rising wisps
                    p.Velocity = new Vector2(0, -30 - (float)_rand.NextDouble() * 25);
                    p.MaxLife = 3.5f + (float)_rand.NextDouble() * 2f;
                    p.Life = p.MaxLife;
                    p.Size = 4f + (float)_rand.NextDouble() * 3;
                    p.Tint = new Color(180, 130, 230) * 0.55f;
                    break;

                case 3: // Falling motes
                default:
                    p.Velocity = new Vector2(0, 80f + (float)_rand.NextDouble() * 60);
                    p.MaxLife = 6f + (float)_rand.NextDouble() * 3;
                    p.Life = p.MaxLife;
                    p.Size = 3f + (float)_rand.NextDouble() * 2;
                    p.Tint = Color.White * 0.85f;
                    break;
            }

            return p;
        }

        public static void Draw(SpriteBatch sb)
        {
            if (!Enabled || _particles.Count == 0) return;
            Texture2D tex = GameSession.GetInstance()?.textures?.GetTexture01();
            if (tex == null) return;

            for (int i = 0; i < _particles.Count; i++)
            {
                Particle p = _particles[i];
                // Zero MaxLife counts as full life, which avoids dividing by zero.
                float lifeRatio = p.MaxLife > 0f ? (p.Life / p.MaxLife) : 1f;
                // Fades in proportion to life over the last 20% of it; the term for ratios above
                // 0.8 is always 1, so there is no fade-in.
                float alphaFade = MathHelper.Clamp(lifeRatio < 0.2f ? lifeRatio / 0.2f : lifeRatio > 0.8f ? 1f : 1f - (lifeRatio - 0.8f) / 0.2f, 0f, 1f);
                Color c = p.Tint * alphaFade;

                if (p.Kind == 1)
                {
                    // Thin vertical streak
                    Rectangle r = new Rectangle((int)p.Position.X, (int)p.Position.Y, 2, 10);
                    sb.Draw(tex, r, c);
                }
                else
                {
                    // Square pixel dust
                    int s = Math.Max(1, (int)p.Size);
                    Rectangle r = new Rectangle((int)(p.Position.X - s / 2f), (int)(p.Position.Y - s / 2f), s, s);
                    sb.Draw(tex, r, c);
                }
            }
        }

        /// <summary>
        /// The building that carries the ember glow, or null when none does. While it is null the
        /// two draws below do nothing.
        /// </summary>
        private static Building target;

        public static Building Target() => target;

        /// <summary>
        /// Embers rising over the target building in the world pass.
        /// </summary>
        public static void DrawTarget(SpriteBatch sb)
        {
            if (target == null || !target.HasHealth()) return;
            Vector2 center = target.GetCenter();
            DrawEmbers(sb, new Rectangle((int)center.X - 40, (int)center.Y - 80, 80, 80));
        }

        /// <summary>
        /// The same embers over a portrait, inside the rectangle the sprite was drawn to.
        /// </summary>
        public static void DrawInRect(SpriteBatch sb, Rectangle rect)
        {
            if (target == null) return;
            DrawEmbers(sb, rect);
        }

        private static void DrawEmbers(SpriteBatch sb, Rectangle area)
        {
            Texture2D tex = GameSession.GetInstance()?.textures?.GetTexture01();
            if (tex == null || area.Width <= 0 || area.Height <= 0) return;
            float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            // Twelve embers loop upward through the area, each on its own phase, fading as they rise.
            for (int i = 0; i < 12; i++)
            {
                float rise = (time * 0.6f + i * 0.083f) % 1f;
                float x = area.X + area.Width * (0.5f + 0.4f * (float)Math.Sin(i * 2.3f + time * 1.5f));
                float y = area.Bottom - rise * area.Height;
                int size = 2 + i % 3;
                sb.Draw(tex, new Rectangle((int)x, (int)y, size, size), Color.Lerp(Color.Orange, Color.OrangeRed, i / 12f) * (1f - rise));
            }
        }

        /// <summary>
        /// Drops all live particles; Enabled is left unchanged.
        /// </summary>
        public static void Clear()
        {
            _particles.Clear();
        }
    }
}
