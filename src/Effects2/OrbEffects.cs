/*
 * Spawns large orbs on a random timer while a level runs with no boss, in a standard or absent
 * biome. Each orb moves straight across the circular arena, strikes the target once as it passes
 * and is removed at the far edge. The spawn timer and the orb list are shared by Update, Draw and
 * AddLights. Reset, or leaving the active layout, empties the list and restarts the five-second
 * countdown.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// Large elemental orbs that now and then cross the arena. An orb that passes close
    /// to the target burns, chills or drains it once, then pops at the far edge.
    /// </summary>
    internal static class OrbEffects
    {
        /// <summary>
        /// Trail scatter width in units. The vertical scatter is 60% of it, and each particle
        /// starts 40% of it behind the orb.
        /// </summary>
        private const float TrailSpread = 120f;
        /// <summary>
        /// Drawing radius before breathing. The hit test does not use it; it uses a fixed 167
        /// units.
        /// </summary>
        private const float OrbRadius = 95f;
        /// <summary>
        /// Built lazily by GlowTexture and kept afterwards.
        /// </summary>
        private static Texture2D glowTexture;

        private static readonly List<Orb> SupersonicProjectiles = new List<Orb>();
        /// <summary>
        /// Seconds until the next spawn. It starts at 5 and is refilled with 6 to 10 after each
        /// spawn.
        /// </summary>
        private static float SupersonicSpawnTimer = 5f;

        public enum OrbKind : byte
        {
            Flame = 0,
            Ice = 1,
            Void = 2
        }

        /// <summary>Drop all live orbs and restart the spawn countdown.</summary>
        public static void Reset()
        {
            SupersonicProjectiles.Clear();
            SupersonicSpawnTimer = 5f;
        }

        /// Six-step palette of an orb, from its white core outwards.
        private static Color[] Palette(OrbKind kind)
        {
            // A new array is allocated on every call. Index 0 is the white core and index 5 the
            // darkest rim, and Void and any unnamed kind use the default purple set.
            Color[] result;
            switch (kind)
            {
                case OrbKind.Flame:
                    result = new Color[]
                    {
                        Color.White,
                        new Color(255, 230, 120),
                        new Color(255, 160, 50),
                        new Color(255, 90, 30),
                        new Color(190, 30, 10),
                        new Color(120, 15, 5)
                    };
                    break;
                case OrbKind.Ice:
                    result = new Color[]
                    {
                        Color.White,
                        new Color(210, 240, 255),
                        new Color(150, 215, 255),
                        new Color(90, 160, 255),
                        new Color(50, 90, 220),
                        new Color(25, 45, 140)
                    };
                    break;
                default:
                    result = new Color[]
                    {
                        Color.White,
                        new Color(235, 200, 255),
                        new Color(200, 140, 255),
                        new Color(160, 80, 255),
                        new Color(110, 40, 190),
                        new Color(60, 20, 110)
                    };
                    break;
            }
            return result;
        }

        /// <summary>
        /// Index 2 is the mid tone used for hits, pops and lights.
        /// </summary>
        private static Color MainColor(OrbKind kind) => Palette(kind)[2];

        public static void Update(float elapsedTimeInSeconds)
        {
            var game = GameSession.GetInstance();
            if (!game.HasActiveLayout())
            {
                if (SupersonicProjectiles.Count > 0) { Reset(); }
                return;
            }
            var arena = game.Grid;
            var battle = game.player;
            var particles = game.GetParticleSystem();
            Vector2 arenaCenter = arena.GetOrigin();
            float arenaRadius = arena.GetParallax();
            Random rng = game.random;
            bool biomeAllows = BiomeData.CurrentBiome == null || BiomeData.CurrentKind == BiomeKind.Standard;
            // While a boss is present or the biome is not standard, spawning stops, but existing
            // orbs still move.
            if (game.IsLevelActive && !BossController.HasBoss && biomeAllows)
            {
                SupersonicSpawnTimer -= elapsedTimeInSeconds;
                if (SupersonicSpawnTimer <= 0f)
                {
                    SupersonicSpawnTimer = 6f + (float)rng.NextDouble() * 4f;
                    // Enter at a random point of the edge and aim roughly across the arena.
                    float entryAngle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                    // The exit point lies opposite the entry, shifted by up to one radian either
                    // way, so paths cross near the centre but not always through it.
                    float exitAngle = entryAngle + MathHelper.Pi + ((float)rng.NextDouble() - 0.5f) * 2f;
                    // Starting 80 units inside the rim keeps the orb short of the 40-unit pop
                    // distance. It aims 60 units inside the far side and keeps going until it
                    // pops.
                    Vector2 start = arenaCenter + new Vector2(MathF.Cos(entryAngle), MathF.Sin(entryAngle)) * (arenaRadius - 80f);
                    Vector2 direction = arenaCenter + new Vector2(MathF.Cos(exitAngle), MathF.Sin(exitAngle)) * (arenaRadius - 60f) - start;
                    if (direction == Vector2.Zero) { direction = arenaCenter - start; }
                    direction.Normalize();
                    // Twice the level's base speed, with a floor of 300 and a default of 430 when
                    // no level is set. A base speed of 430 gives 860 units per second, and 200
                    // gives 600.
                    float speed = 2f * Math.Max(300f, (float)(game.ActiveLevel?.baseSpeed ?? 430));
                    OrbKind kind = (OrbKind)rng.Next(3);
                    SupersonicProjectiles.Add(new Orb
                    {
                        Position = start,
                        Velocity = direction * speed,
                        Kind = kind,
                        Phase = (float)rng.NextDouble() * 6f
                    });
                    Color color = MainColor(kind);
                    particles?.SpawnShockwaveRing(start, 420f, color, 0.6f, 10f);
                    particles?.SpawnGlowingExplosionParticles(start, 20, color, 1.3f);
                    string announcement;
                    switch (kind)
                    {
                        case OrbKind.Flame:
                            announcement = StringTable.aeE();
                            break;
                        case OrbKind.Ice:
                            announcement = StringTable.aee();
                            break;
                        default:
                            announcement = StringTable.aeF();
                            break;
                    }
                    // Messages and MessageTimes are appended together so their indices stay
                    // paired.
                    game.Messages.Add(announcement);
                    game.MessageTimes.Add(0f);
                }
            }

            for (int i = SupersonicProjectiles.Count - 1; i >= 0; i--)
            {
                var orb = SupersonicProjectiles[i];
                orb.Position += orb.Velocity * elapsedTimeInSeconds;
                orb.Phase += elapsedTimeInSeconds * 3f;
                orb.Pulse += elapsedTimeInSeconds * 5f;
                orb.Age += elapsedTimeInSeconds;
                // Age works as a trail accumulator with one particle owed per 0.03 s. A 0.1 s
                // frame spawns three particles and carries 0.01 s over.
                while (orb.Age >= 0.03f && particles != null)
                {
                    orb.Age -= 0.03f;
                    // Trail colours are picked at random from palette indices 2 to 4.
                    Color trail = Palette(orb.Kind)[2 + rng.Next(3)];
                    Vector2 jitter = new Vector2(((float)rng.NextDouble() - 0.5f) * TrailSpread, ((float)rng.NextDouble() - 0.5f) * TrailSpread * 0.6f);
                    particles.SpawnCustomParticle(
                        orb.Position + jitter - Vector2.Normalize(orb.Velocity) * TrailSpread * 0.4f,
                        -orb.Velocity * 0.06f + new Vector2(0f, -50f - (float)rng.NextDouble() * 60f),
                        0.5f + (float)rng.NextDouble() * 0.4f, trail, 10f + (float)rng.NextDouble() * 10f, 1f, 0f);
                    particles.MakeRecentParticlesGlow(1);
                }

                // Passing close to the target hits it once.
                if (!orb.Ignited && battle != null && !battle.IsDead2() && Vector2.Distance(orb.Position, battle.Position) <= 167f)
                {
                    // Ignited is set first, so the orb cannot strike again on later frames while
                    // still within 167 units.
                    orb.Ignited = true;
                    Color hit = MainColor(orb.Kind);
                    particles?.SpawnShockwaveRing(battle.Position, 300f, hit, 0.5f, 9f);
                    particles?.SpawnGlowingExplosionParticles(battle.Position, 24, hit, 1.4f);
                    game.Camera2?.StartShake(8f, 0.35f);
                    // Visuals and camera shake play even on an invulnerable target; only damage
                    // and status effects are skipped.
                    if (!battle.IsInvulnerable())
                    {
                        // In the standard biome every kind adds this fire damage of the level's
                        // base damage on top of its own effect.
                        if (BiomeData.CurrentKind == BiomeKind.Standard)
                        {
                            battle.ApplyFireDamage(Math.Max(1L, game.ActiveLevel?.baseDamage ?? 1L), 3f);
                        }
                        // With a base damage of 20, a Flame orb passes 60 to TakeDamage and 20 to
                        // ApplyFireDamage. Without an active level the base is 1.
                        switch (orb.Kind)
                        {
                            case OrbKind.Flame:
                                battle.TakeDamage(Math.Max(1L, (game.ActiveLevel?.baseDamage ?? 1L) * 3L), null, (Building)null);
                                battle.ApplyFireDamage(Math.Max(1L, game.ActiveLevel?.baseDamage ?? 1L), 2f);
                                break;
                            case OrbKind.Ice:
                                battle.ApplyIceCage(3f);
                                break;
                            default:
                                battle.ApplyCurse(10f);
                                break;
                        }
                    }
                }

                // Pop once the orb reaches the far edge moving outwards.
                Vector2 offset = orb.Position - arenaCenter;
                // Removal needs both a distance past arenaRadius − 40 and a velocity pointing away
                // from the centre, so only the exit side pops an orb.
                if (offset.Length() >= arenaRadius - 40f && Vector2.Dot(orb.Velocity, offset) > 0f)
                {
                    Color pop = MainColor(orb.Kind);
                    particles?.SpawnGlowingExplosionParticles(orb.Position, 30, pop, 1.6f);
                    particles?.SpawnShockwaveRing(orb.Position, 360f, pop, 0.5f, 10f);
                    SupersonicProjectiles.RemoveAt(i);
                }
                else
                {
                    // Stores this frame's movement and timers back onto the list entry, since orb
                    // is a copy.
                    SupersonicProjectiles[i] = orb;
                }
            }
        }

        /// <summary>
        /// Position and size are truncated to int.
        /// </summary>
        private static Rectangle CenteredRect(Vector2 center, float width, float height)
        {
            return new Rectangle((int)(center.X - width / 2f), (int)(center.Y - height / 2f), (int)width, (int)height);
        }

        /// Soft round glow, built once on first use.
        private static Texture2D GlowTexture
        {
            get
            {
                if (glowTexture == null)
                {
                    var texture = new Texture2D(GameSession.GetInstance().GraphicsDevice, 128, 128);
                    var pixels = new Color[128 * 128];
                    float half = 64f;
                    for (int y = 0; y < 128; y++)
                    {
                        for (int x = 0; x < 128; x++)
                        {
                            // Pixel centres map to -1..1, so distance is 0 at the centre and 1 at
                            // the inscribed circle's rim. The corners fall outside it and stay
                            // transparent.
                            float dx = (x + 0.5f - half) / half;
                            float dy = (y + 0.5f - half) / half;
                            float distance = MathF.Sqrt(dx * dx + dy * dy);
                            float falloff = MathF.Max(0f, 1f - distance);
                            // Smoothstep eases the linear falloff: at distance 0.5 the value stays
                            // 0.5, giving a byte of 127, while it flattens near the centre and the
                            // rim.
                            falloff = falloff * falloff * (3f - 2f * falloff);
                            byte value = (byte)(falloff * 255f);
                            // All four channels carry the same value, so a colour tint yields a
                            // soft disc of that colour fading to nothing.
                            pixels[y * 128 + x] = new Color(value, value, value, value);
                        }
                    }
                    texture.SetData(pixels);
                    glowTexture = texture;
                }
                return glowTexture;
            }
        }

        /// <summary>
        /// Stacks glow sprites from back to front: a flattened dark shadow, three halos shrinking
        /// through palette 4, 3 and 2, three orbiting blobs, two bright cores and a flare toward
        /// the heading. The sprite check is only a guard; the glow texture does all the drawing.
        /// </summary>
        public static void Draw(SpriteBatch batch)
        {
            if (SupersonicProjectiles.Count == 0) { return; }
            if (GameSession.GetInstance().textures.GetTexture01() == null) { return; }
            foreach (var orb in SupersonicProjectiles)
            {
                Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(orb.Position.X, orb.Position.Y) : orb.Position;
                Color[] palette = Palette(orb.Kind);
                // Breathing scales the size between 85% and 115%, about 81 to 109 units before the
                // multipliers.
                float breathe = 1f + MathF.Sin(orb.Phase) * 0.15f;
                float size = OrbRadius * breathe;
                Texture2D glow = GlowTexture;
                batch.Draw(glow, CenteredRect(center + new Vector2(0f, size * 0.55f), size * 1.6f, size * 0.5f), Color.Black * 0.45f);
                batch.Draw(glow, CenteredRect(center, size * 2.6f, size * 2.6f), palette[4] * 0.45f);
                batch.Draw(glow, CenteredRect(center, size * 1.8f, size * 1.8f), palette[3] * 0.6f);
                batch.Draw(glow, CenteredRect(center, size * 1.25f, size * 1.25f), palette[2] * 0.85f);
                for (int j = 0; j < 3; j++)
                {
                    // Blobs sit 120 degrees apart and circle the centre as Pulse grows. Their
                    // vertical offset is squashed to 70%.
                    float angle = orb.Pulse * 1.6f + j * MathHelper.TwoPi / 3f;
                    float wobble = 0.75f + 0.25f * MathF.Sin(orb.Phase * 3.1f + j * 2.4f);
                    Vector2 blob = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.7f) * size * 0.34f;
                    float blobSize = size * 0.72f * wobble;
                    batch.Draw(glow, CenteredRect(blob, blobSize, blobSize), palette[1] * (0.55f * wobble));
                }
                batch.Draw(glow, CenteredRect(center, size * 0.62f, size * 0.62f), palette[1] * 0.9f);
                batch.Draw(glow, CenteredRect(center, size * 0.36f, size * 0.36f), palette[0]);
                // In isometric mode the heading is measured on screen by projecting a point one
                // velocity step ahead.
                Vector2 heading = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(orb.Position.X + orb.Velocity.X, orb.Position.Y + orb.Velocity.Y) - center : orb.Velocity;
                if (heading != Vector2.Zero)
                {
                    heading.Normalize();
                    float flare = 0.7f + 0.3f * MathF.Sin(orb.Pulse * 2.2f);
                    Vector2 nose = center + heading * size * 0.45f;
                    batch.Draw(glow, CenteredRect(nose, size * 0.55f * flare, size * 0.55f * flare), palette[1] * (0.5f * flare));
                }
            }
        }

        /// <summary>
        /// One light per orb with a radius of 1900. Flicker makes the intensity range from about
        /// 0.77 to 1.21.
        /// </summary>
        public static void AddLights(LightRenderer lights)
        {
            if (lights == null) { return; }
            foreach (var orb in SupersonicProjectiles)
            {
                float flicker = 0.9f + 0.2f * MathF.Sin(orb.Phase * 2.3f);
                lights.AddLight(orb.Position, 1900f, MainColor(orb.Kind), 1.1f * flicker);
            }
        }

        /// <summary>
        /// Age is the trail accumulator, not a lifetime. Phase drives breathing and blob wobble,
        /// Pulse drives the blob orbit and the flare, and Ignited marks the single hit as spent.
        /// </summary>
        private struct Orb
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public OrbKind Kind;
            public float Phase;
            public float Pulse;
            public float Age;
            public bool Ignited;
        }
    }
}
