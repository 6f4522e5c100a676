/*
 * Keeps a list of live CPU particles and a list of expanding ring waves, and offers many spawn
 * helpers that build effects out of randomized particles. Most helpers project world positions to
 * screen space when the isometric grid is on, take instances from a per-type stack pool through
 * AcquireParticle or AcquireSpiral, and pass them to Add. Add turns a particle into a 3D particle
 * when the external projector is on, and recycles it instead of adding it once 4000 are live. Each
 * frame, Update ages the ring waves and particles, returns dead particles to their pool and
 * compacts the list; Draw then renders ring waves, normal particles and glow-flagged particles in
 * that order. Glow is applied by flagging the newest list entries after a spawn, so
 * MakeRecentParticlesGlow must run right after the spawn it refers to. The static add3DBakedOffset
 * flag is raised by some helpers only while they spawn, and it changes how Convert3D maps screen
 * velocity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using Core;
using Effects;
using Effects2;

// CPU particle pool with spawn helpers for spell and combat effects, plus expanding
// ring waves. Capped at 4000 live particles; expired ones are recycled.

internal class ParticleSystem
{
    /// <summary>
    /// Live particles in spawn order. Add and Spawn3D append, and Update compacts in place without
    /// reordering, so the newest particles are always at the end of the list.
    /// </summary>
    private List<Particle> activeParticles = new List<Particle>();
    private readonly Stack<Particle> spiralParticlePool = new Stack<Particle>();               // Recycled Particle instances not currently in use
    private readonly Stack<OrbitingSprite> spiralSpiralPool = new Stack<OrbitingSprite>();   // Recycled OrbitingSprite instances not currently in use
    /// <summary>
    /// The texture given to the constructor; every spawn helper hands it to new or recycled
    /// particles, and Draw compares glow particles against it to decide whether one TexSize value
    /// fits the whole glow pass.
    /// </summary>
    private Texture2D particleTexture;
    /// <summary>
    /// Set true only while SpawnNovaPulse, SpawnMeteorShockwave, SpawnImplosion, SpawnFireNova,
    /// SpawnSnowflakeBurst or SpawnTracerLine run, and reset before each returns. While it is set,
    /// Convert3D keeps screen-Y velocity on the ground plane instead of lifting it into height.
    /// Being static, it is shared by every ParticleSystem instance.
    /// </summary>
    private static bool add3DBakedOffset;
    /// <summary>
    /// Caps the live list in Add and Spawn3D, and also caps each recycle pool separately in
    /// Recycle.
    /// </summary>
    private const int MaxActiveParticles = 4000;
    private const int CpuRingMaxPerRing = 24;

    /// <summary>
    /// One expanding circle. Age grows by frame time in UpdateRingWaves until it reaches Duration,
    /// and then the ring is removed; DrawRingWaves and RingWaves3D both derive radius and fade from
    /// Age / Duration.
    /// </summary>
    private sealed class RingWave
    {
        /// <summary>
        /// World coordinates; DrawRingWaves projects each point of the circle separately through
        /// RingWavePoint.
        /// </summary>
        public Vector2 Center;
        /// <summary>
        /// World radius the ring reaches when Age equals Duration.
        /// </summary>
        public float MaxRadius;
        /// <summary>
        /// Seconds. SpawnShockwaveRing never stores less than 0.15.
        /// </summary>
        public float Duration;
        public float Age;
        public Color Color;
        public float Thickness;
    }

    /// <summary>
    /// Oldest first. New rings are appended and removals keep the order, so index 0 is the ring
    /// SpawnShockwaveRing drops when 24 are live.
    /// </summary>
    private readonly List<RingWave> ringWaves = new List<RingWave>();

    /// <summary>
    /// A null texture makes Draw treat the glow textures as mixed, because allGlowsShareTexture
    /// then starts false.
    /// </summary>
    public ParticleSystem(Texture2D texture)
    {
        particleTexture = texture;
    }

    /// <summary>
    /// Exposes the live list itself rather than a snapshot. Dead particles are pushed back into the
    /// pools during Update and can be reinitialized by later spawns, so a reference kept across
    /// frames may change meaning.
    /// </summary>
    internal IReadOnlyList<Particle> Particles => activeParticles;

    /// <summary>
    /// Moves a screen-space particle into the 3D simulation. The screen position is mapped onto the
    /// ground, the local pixel scale converts screen speed and size into world units, and the
    /// particle starts 2 units above the ground. Setting UseGravity marks the particle as
    /// converted, so Add never converts it twice.
    /// </summary>
    private static void Convert3D(Particle p)
    {
        Vector2 world = OrbitCamera.ScreenToGround(p.Position.X, p.Position.Y);
        // The 0.05 floor keeps the divisions below from blowing up. For example, a scale of 0.01
        // is treated as 0.05, so converted speeds grow at most twentyfold.
        float tileScale = Math.Max(0.05f, OrbitCamera.GetPixelScale(world.X, world.Y));
        p.UseGravity = true;
        p.Intensity = tileScale;
        p.Position3D = new Vector3(world.X, 2f, world.Y);
        if (p is OrbitingSprite)
        {
            // Orbiting sprites drop their packed angle/speed velocity and simply rise 28 world
            // units per second.
            p.Velocity3D = new Vector3(0f, 28f, 0f);
        }
        else
        {
            // Example: Velocity (40, -90) at tileScale 2 gives along -45. When the flag is not
            // raised, the upward branch yields Velocity3D (20, 40.5, 0).
            float along = p.Velocity.Y / tileScale;
            if (add3DBakedOffset)
            {
                // Ring-style bursts: screen-Y motion stays on the ground plane.
                p.Velocity3D = new Vector3(p.Velocity.X / tileScale, 0f, along / 0.8f);
            }
            else if (along < 0f)
            {
                // Upward screen motion becomes upward world motion.
                p.Velocity3D = new Vector3(p.Velocity.X / tileScale, -along * 0.9f, 0f);
            }
            else
            {
                // Downward screen motion splits into a slight drop and motion along Z. Example:
                // along 20 gives Y of -7 and Z of 10.
                p.Velocity3D = new Vector3(p.Velocity.X / tileScale, -along * 0.35f, along * 0.5f);
            }
        }
        // Depth holds the size in world units. Example: scale 12 at tileScale 2 gives 6.
        p.Depth = p.Scale / tileScale;
    }

    /// <summary>
    /// Spawns one particle directly in world space, with pos.Y as height. It bypasses Add, so
    /// Convert3D never runs on it, and at the cap the call returns before touching a pool. size is
    /// in world units and is multiplied by the local pixel scale to get the screen scale. glow sets
    /// the glow-pass flag, and lightBoost is stored in Alpha, as in the screen-space helpers.
    /// </summary>
    public void Spawn3D(Vector3 pos, Vector3 vel, float life, Color color, float size, bool glow,
        float lightBoost = 1f)
    {
        if (activeParticles.Count >= MaxActiveParticles) return;
        // The projection takes the ground coordinates X and Z first and the height Y last.
        Vector2 scr = OrbitCamera.WorldToScreen(pos.X, pos.Z, pos.Y);
        float tileScale = Math.Max(0.05f, OrbitCamera.GetPixelScale(pos.X, pos.Z));
        Particle p = spiralParticlePool.Count > 0
            ? spiralParticlePool.Pop()
            : new Particle(scr, Vector2.Zero, life, color, size * tileScale, particleTexture);
        // Initialize runs even on a freshly constructed particle, with the same arguments, so the
        // pooled and new paths end in the same state.
        p.Initialize(scr, Vector2.Zero, life, color, size * tileScale, particleTexture);
        p.UseGravity = true;
        p.Position3D = pos;
        p.Velocity3D = vel;
        p.Depth = size;
        p.Intensity = tileScale;
        p.IsSpawned = glow;
        p.Alpha = lightBoost;
        activeParticles.Add(p);
    }

    /// <summary>
    /// Emits one particle through SpawnCustomParticle, so world is projected only when the
    /// isometric grid is on. halfSize is doubled into a full size, and the brightness boost is 1.2.
    /// MakeRecentParticlesGlow(1) then flags the last list entry, which is this particle when Add
    /// accepted it.
    /// </summary>
    public void SpawnGpuRedirect(Vector2 world, Vector2 screenVelocity, float life, float halfSize, Color color)
    {
        SpawnCustomParticle(world, screenVelocity, life, color, halfSize * 2f, lightBoost: 1.2f);
        MakeRecentParticlesGlow(1);
    }

    // Live ring waves for the 3D renderer: center, current radius, thickness, color and alpha.
    internal IEnumerable<(Vector2 worldCenter, float radius, float thickness, Color color, float alpha)> RingWaves3D()
    {
        // Computed lazily on each enumeration from the current Age values, so the results reflect
        // the state of the rings at the moment they are read.
        foreach (RingWave w in ringWaves)
        {
            // Example: Duration 0.85 and Age 0.425 give k 0.5 and progress 0.875, so the ring sits
            // at 87.5% of MaxRadius at half alpha. The 0.01 floor guards a zero duration.
            float k = MathHelper.Clamp(w.Age / Math.Max(0.01f, w.Duration), 0f, 1f);
            // Ease-out-cubic expansion, linear fade.
            float progress = 1f - (1f - k) * (1f - k) * (1f - k);
            // Thickness is widened by 25% here, whereas DrawRingWaves narrows it as the ring ages.
            yield return (w.Center, w.MaxRadius * progress, w.Thickness * 1.25f, w.Color, 1f - k);
        }
    }

    // Screen position of a world anchor plus offset: projected through the world when the
    // external projector is on, otherwise the offset is applied in screen space.
    private static Vector2 Scr3(Vector2 worldC, Vector2 screenC, Vector2 offset)
    {
        // Callers pass the unprojected center as worldC and the isometric-projected center as
        // screenC; the offset is in the caller's radius units either way.
        if (!IsoGrid.ExternalProjectorEnabled) return screenC + offset;
        return IsoGrid.WorldToScreen(worldC.X + offset.X, worldC.Y + offset.Y);
    }

    private void Add(Particle p)
    {
        // Particles already in 3D form (UseGravity set, as from Spawn3D or an earlier conversion)
        // are left alone. Conversion happens before the cap check, so even a particle about to be
        // recycled has been converted.
        if (IsoGrid.ExternalProjectorEnabled && !p.UseGravity) Convert3D(p);

        // At the cap the new particle is never shown and goes straight back to its pool, so spawn
        // helpers can be called freely without the list growing past 4000.
        if (activeParticles.Count >= MaxActiveParticles)
        {
            Recycle(p);
            return;
        }

        activeParticles.Add(p);
    }
    /// <summary>
    /// Each pool keeps at most 4000 instances. Beyond that, or for any other subclass, the instance
    /// is simply not kept.
    /// </summary>
    private void Recycle(Particle p)
    {
        // Exact-type check so subclasses only go back to their own pool.
        Type t = p.GetType();
        if (t == typeof(Particle))
        {
            if (spiralParticlePool.Count < MaxActiveParticles) spiralParticlePool.Push((Particle)p);
        }
        else if (t == typeof(OrbitingSprite))
        {
            if (spiralSpiralPool.Count < MaxActiveParticles) spiralSpiralPool.Push((OrbitingSprite)p);
        }
    }

    /// <summary>
    /// Every screen-space helper builds its particles here and then passes them to Add. A pooled
    /// instance is fully reset through Initialize with the same arguments a new one would get.
    /// </summary>
    private Particle AcquireParticle(Vector2 position, Vector2 velocity, float life, Color color, float scale, Texture2D texture)
    {
        if (spiralParticlePool.Count > 0)
        {
            Particle recycled = spiralParticlePool.Pop();
            recycled.Initialize(position, velocity, life, color, scale, texture);
            return recycled;
        }

        return new Particle(position, velocity, life, color, scale, texture);
    }

    /// <summary>
    /// Same reuse scheme for OrbitingSprite, which also carries an angular speed. Only
    /// SpawnSpiralParticles draws from this pool.
    /// </summary>
    private OrbitingSprite AcquireSpiral(Vector2 position, Vector2 velocity, float life, Color color, float scale, Texture2D texture, float angularSpeed)
    {
        if (spiralSpiralPool.Count > 0)
        {
            OrbitingSprite recycled = spiralSpiralPool.Pop();
            recycled.Reinitialize(position, velocity, life, color, scale, texture, angularSpeed);
            return recycled;
        }

        return new OrbitingSprite(position, velocity, life, color, scale, texture, angularSpeed);
    }

    /// <summary>
    /// Radial burst. Each particle starts displaced from the center by its own random speed in a
    /// random direction, and then moves four times that vector per second. Example: spread 1 and a
    /// speed of 25 place it 25 px out, moving 100 px/s outward. A count of zero or less spawns
    /// nothing.
    /// </summary>
    public void SpawnParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        // When the isometric grid is on, position arrives in world coordinates and is projected
        // once before the loop.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);

        for (int i = 0; i < count; i++)
        {
            // Random direction
            float angle = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);
            float speed = (float)(GameSession.GetInstance().random.NextDouble() * 50 * spread); // slightly faster
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;
            Vector2 velocity = offset * 4f;  // very fast, burst!

            float life = 0.7f + (float)GameSession.GetInstance().random.NextDouble() * 0.7f;           // 0.7–1.4s
            float scale = 8.5f + (float)GameSession.GetInstance().random.NextDouble() * 8.5f;          // 8.5 – 17 px

            Add(AcquireParticle(position + offset, velocity, life, color, scale, particleTexture));
        }
    }

    // Particles rising straight up from a horizontal spread.
    public void SpawnUpwardParticles(Vector2 position, int count, Color color, float spread = 1.0f, float lightBoost = 1f)
    {
        // The loop mirrors SpawnParticles, but with a flat spawn line and purely vertical motion.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);

        for (int i = 0; i < count; i++)
        {
            // Despite its name, hSpeed is a horizontal spawn offset of up to ±65×spread pixels;
            // the velocity itself is straight up at 60–160 px/s.
            float hSpeed = ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * 130f * spread;
            Vector2 offset = new Vector2(hSpeed, 0f);
            float upward = 60f + (float)GameSession.GetInstance().random.NextDouble() * 100f;
            Vector2 velocity = new Vector2(0f, -upward);

            float life = 0.7f + (float)GameSession.GetInstance().random.NextDouble() * 0.7f;
            float scale = 7f + (float)GameSession.GetInstance().random.NextDouble() * 6f;

            Particle p = AcquireParticle(position + offset, velocity, life, color, scale, particleTexture);
            // Alpha carries the brightness boost that RegisterLights and DrawMenuGlows read.
            p.Alpha = lightBoost;
            Add(p);
        }
    }

    // Soft additive glow balls behind every live particle (menu screens).
    public void DrawMenuGlows(SpriteBatch sb, Texture2D glowTex)
    {
        // Opens and closes its own additive batch with the UI scale matrix, so it must be called
        // while sb has no Begin pending. It draws nothing when there is no glow texture or no live
        // particle.
        if (glowTex == null || activeParticles.Count == 0) return;

        sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp,
            null, null, null, GameSession.GetUiScaleMatrix());

        int total = activeParticles.Count;
        for (int i = 0; i < total; i++)
        {
            Particle p = activeParticles[i];
            if (p.IsDead) continue;

            // Treats a MaxLife of zero as full life, which avoids a division by zero.
            float lifeRatio = p.MaxLife > 0f ? MathHelper.Clamp(p.Life / p.MaxLife, 0f, 1f) : 1f;
            float boost = MathHelper.Clamp(p.Alpha, 1f, 3f);
            // Example: scale 10 and Alpha 1 give boost 1 and halo 46, so a 92-pixel square drawn
            // at alpha 0.15 that falls to 0.0375 as life runs out. With boost 3 the halo grows to
            // 69 and the alpha to 0.45.
            float halo = (12f + p.Scale * 3.4f) * (0.75f + 0.25f * boost);
            float alpha = 0.3f * (0.25f + 0.75f * lifeRatio) * boost * 0.5f;
            sb.Draw(glowTex,
                    new Rectangle((int)(p.Position.X - halo), (int)(p.Position.Y - halo),
                                  (int)(halo * 2f), (int)(halo * 2f)),
                    p.Tint * alpha);
        }

        sb.End();
    }

    // A thin upward sparkle.
    // screenYOffset shifts the spawn point vertically (e.g. upward for cage bars above the particle anchor).
    public void SpawnFenceSparkle(Vector2 position, Color color, float screenYOffset = 0f)
    {
        // The grid projection happens before screenYOffset is added, so the offset is always in
        // screen pixels.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        position.Y += screenYOffset;
        var rng = GameSession.GetInstance().random;
        // Despite its name, hSpeed is a ±4 px spawn offset. deltaX is a ±12.5 px/s sideways drift,
        // and the particle rises at 110–220 px/s.
        float hSpeed = ((float)rng.NextDouble() - 0.5f) * 8f;     // mostly straight up
        float deltaX = ((float)rng.NextDouble() - 0.5f) * 25f;
        float upward = 110f + (float)rng.NextDouble() * 110f;
        Vector2 velocity = new Vector2(deltaX, -upward);

        float life = 0.9f + (float)rng.NextDouble() * 0.9f;
        float scale = 2f + (float)rng.NextDouble() * 2.5f;

        Add(AcquireParticle(position + new Vector2(hSpeed, 0f), velocity, life, color, scale, particleTexture));
    }

    // Single particle with explicit pos, velocity, lifetime & color (screenYOffset shifts spawn point up).
    // lightBoost is stored on the particle as its brightness boost; default 1f.
    public void SpawnCustomParticle(Vector2 position,
                                    Vector2 velocity,
                                    float lifetime,
                                    Color color,
                                    float scale,
                                    float lightBoost = 1f,
                                    float screenYOffset = 0f)
    {
        // Projection happens before screenYOffset is applied, so the offset is in screen pixels
        // even in isometric mode.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        position.Y += screenYOffset;

        Particle p = AcquireParticle(position, velocity, lifetime, color, scale, particleTexture);
        p.Alpha = lightBoost;
        Add(p);
    }
    /// <summary>
    /// Unlike the other helpers, position is never projected and is used as given in screen
    /// coordinates. rise scales only the upward speed; for example, rise 2 gives 56–140 px/s.
    /// </summary>
    public void SpawnMenuSmoke(Vector2 position, int count, Color color, float spread = 1f, float rise = 1f)
    {
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            float hSpeed = ((float)rng.NextDouble() - 0.5f) * 40f * spread;
            float driftX = ((float)rng.NextDouble() - 0.5f) * 22f;
            float upward = (28f + (float)rng.NextDouble() * 42f) * rise;
            Vector2 velocity = new Vector2(driftX, -upward);

            float life = 0.8f + (float)rng.NextDouble() * 1.1f;
            float scale = 3f + (float)rng.NextDouble() * 5f;

            Add(AcquireParticle(position + new Vector2(hSpeed, 0f), velocity, life, color, scale, particleTexture));
        }
    }

    // Spiral particles explode in a circling outward pattern (per-particle angular speed).
    public void SpawnSpiralParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        // Spiral particles come from the OrbitingSprite pool rather than the plain Particle pool.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        for (int i = 0; i < count; i++)
        {
            // Position in a little ring; velocity carries the angle and the outward speed.
            float angle = MathHelper.TwoPi * ((float)i / count);
            float radius = 5f + (float)GameSession.GetInstance().random.NextDouble() * 10f;
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * radius;

            float outward = 60f + (float)GameSession.GetInstance().random.NextDouble() * 60f;   // radial push
            float angularSpeed = 2f + (float)GameSession.GetInstance().random.NextDouble() * 2f;            // rad/s circling
            Vector2 velocity = new Vector2(angle, outward);

            float life = 1.5f + (float)GameSession.GetInstance().random.NextDouble() * 0.5f;
            float scale = 5f + (float)GameSession.GetInstance().random.NextDouble() * 5f;

            // Under the external projector, Convert3D replaces this packed velocity with a plain
            // upward rise.
            Add(AcquireSpiral(position + offset, velocity, life, color, scale, particleTexture, angularSpeed));
        }
    }

    /// <summary>
    /// Lays single-particle bursts along start→end in the coordinates SpawnParticles expects, and
    /// SpawnParticles projects each point itself. Example: length 200 and density 0.2 give 40
    /// points 5 units apart, while length 1000 is held at 50 points spaced 20 apart.
    /// </summary>
    public void SpawnTetherParticles(Vector2 start, Vector2 end, Color color,
                                     float density = 0.2f, float spread = 3f)
    {
        Vector2 dir = end - start;
        float len = dir.Length();
        dir.Normalize();

        int n = (int)(len * density);
        var rng = GameSession.GetInstance().random;

        n = Math.Min(n, 50); // hard cap

        // When n is zero, step is infinite in float arithmetic, but the loop then runs zero times.
        float step = len / n;

        for (int i = 0; i < n; i++)
        {
            Vector2 p = start + dir * (i * step);
            Vector2 jitter = new(
                (float)(rng.NextDouble() * spread - spread / 2),
                (float)(rng.NextDouble() * spread - spread / 2)
            );
            // Spread 0.1 keeps each burst tight: the offset stays under 5 units and the speed
            // under 20.
            SpawnParticles(p + jitter, 1, color, 0.1f);
        }
    }

    /// <summary>
    /// t runs from 0 to (count-1)/count, so particles fill the line from start and stop one step
    /// short of end. Each particle drifts toward end at 30–50 px/s plus up to ±10 px/s of random
    /// motion on each axis.
    /// </summary>
    public void SpawnHealingBoltParticles(Vector2 start, Vector2 end, int count, Color color)
    {
        if (IsoGrid.IsometricEnabled)
        {
            start = IsoGrid.WorldToScreen(start.X, start.Y);
            end = IsoGrid.WorldToScreen(end.X, end.Y);
        }
        Vector2 dir = Vector2.Normalize(end - start);
        for (int i = 0; i < count; i++)
        {
            float t = i / (float)count;
            Vector2 pos = Vector2.Lerp(start, end, t);

            float jitterAmt = 10f;
            Vector2 jitter = new(
                ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * jitterAmt,
                ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * jitterAmt
            );

            Vector2 pos2 = pos + jitter;
            Vector2 velocity = dir * (30f + (float)GameSession.GetInstance().random.NextDouble() * 20f) + new Vector2(
                ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * 20f,
                ((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * 20f
            );

            float life = 0.5f + (float)GameSession.GetInstance().random.NextDouble() * 0.5f;
            float scale = 4f + (float)GameSession.GetInstance().random.NextDouble() * 4f;

            Add(AcquireParticle(pos2, velocity, life, color, scale, particleTexture));
        }
    }

    // radial spark burst for a darker, more explosive feel
    public void SpawnExplosionParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        // Compared with SpawnParticles, the offset reaches 40×spread and the velocity is 4–7 times
        // it, so a particle 30 px out flies at 120–210 px/s. Life is shorter (0.3–0.9 s) and size
        // larger (10–22 px).
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        for (int i = 0; i < count; i++)
        {
            // random direction
            float angle = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi);
            float speed = (float)(GameSession.GetInstance().random.NextDouble() * 40 * spread);
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;

            // stronger velocity and short lifetime for drama
            Vector2 velocity = offset * (4f + (float)GameSession.GetInstance().random.NextDouble() * 3f);
            float life = 0.3f + (float)GameSession.GetInstance().random.NextDouble() * 0.6f;
            float scale = 10f + (float)GameSession.GetInstance().random.NextDouble() * 12f;

            Add(AcquireParticle(position + offset, velocity, life, color, scale, particleTexture));
        }
    }

    // An "energy dissipation" burst that radiates outward from a body of the given radius.
    // Some particles run white-hot and every third one is drawn in the glow pass.
    public void SpawnEnergyDissipation(Vector2 position, float bodyRadius, Color color, int count)
    {
        // Directions are flattened vertically to 80%, and every particle gets an extra 25–70 px/s
        // upward push. Start points lie between 35% and 100% of bodyRadius from the center, in the
        // projected space.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle) * 0.8f);
            float startRadius = bodyRadius * (0.35f + 0.65f * (float)rng.NextDouble());
            float outward = 45f + (float)rng.NextDouble() * 85f;
            float upward = 25f + (float)rng.NextDouble() * 45f;
            Vector2 velocity = dir * outward + new Vector2(0f, -upward);
            float life = 0.35f + (float)rng.NextDouble() * 0.4f;
            float scale = 2.5f + (float)rng.NextDouble() * 3.5f;
            // About 30% of the particles are blended 75% of the way toward white.
            Color c = rng.NextDouble() < 0.3 ? Color.Lerp(color, Color.White, 0.75f) : color;
            Particle p = AcquireParticle(position + dir * startRadius, velocity, life, c, scale, particleTexture);
            // i % 3 == 0 selects indices 0, 3, 6 and so on, so a count of 10 yields 4 glow
            // particles.
            p.IsSpawned = i % 3 == 0;
            Add(p);
        }
    }

    // Burning ground area: embers rising from random points inside the radius.
    public void SpawnAOEBurningEffect(Vector2 center, float radius, Color color, float intensity = 1f)
    {
        // The unprojected center is kept for Scr3's projector path. total truncates 80×intensity,
        // so intensity 0.5 gives 40 embers and anything below 0.0125 gives none.
        Vector2 unscaledCenter = center;
        if (IsoGrid.IsometricEnabled) center = IsoGrid.WorldToScreen(center.X, center.Y);
        var rng = GameSession.GetInstance().random;
        int total = (int)(80f * intensity);
        for (int i = 0; i < total; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            // A distance uniform in radius crowds embers toward the center, unlike SpawnSnowfall,
            // which takes a square root for even area coverage.
            float dist = (float)(rng.NextDouble() * radius);
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * dist;
            Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 40f, -40f - (float)rng.NextDouble() * 60f);
            float life = 0.6f + (float)rng.NextDouble() * 0.4f;
            float scale = 4f + (float)rng.NextDouble() * 6f;
            Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, color, scale, particleTexture));
        }
    }

    // Nova pulse: a screen ripple and GPU burst, a bright core flash, an expanding ring and fast sparks.
    public void SpawnNovaPulse(Vector2 center, float maxRadius, Color coreColor, int ringParticles = 80,
                               float ringSpeed = 380f, int sparkCount = 50, float intensity = 1f)
    {
        // The raw center is kept for Scr3, and the ripple and GPU burst below also receive it
        // before any isometric projection.
        Vector2 unscaledCenter = center;
        // Raised for the whole spawn so that every particle Add converts keeps its screen-Y
        // velocity on the ground plane; it is lowered again at the end.
        add3DBakedOffset = true;
        RippleSystem.AddShockwave(center, maxRadius * 1.1f, 0.55f, MathHelper.Clamp(intensity * 0.8f, 0.35f, 1f));
        ParticleBatch.AddBurst(center, 80, Color.Lerp(coreColor, Color.White, 0.55f), coreColor,
            180f, 620f, 0.35f, 1f, 2f, 4.5f, 240f);
        if (IsoGrid.IsometricEnabled) center = IsoGrid.WorldToScreen(center.X, center.Y);
        var rng = GameSession.GetInstance().random;

        // Core flash.
        int coreCount = Math.Max(10, (int)(12f * intensity));
        // At least 10 core particles, and intensity 2 gives 24. Velocity is 5–8 times the start
        // offset, so particles spawned farther out fly faster.
        for (int i = 0; i < coreCount; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            float startRadius = (float)(rng.NextDouble() * (maxRadius * 0.1f));
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;
            Vector2 velocity = offset * (5f + (float)rng.NextDouble() * 3f);
            float life = 0.22f + (float)rng.NextDouble() * 0.2f;
            float scale = 22f * intensity + (float)rng.NextDouble() * 12f;
            Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, coreColor, scale, particleTexture));
        }

        // Expanding ring.
        for (int i = 0; i < ringParticles; i++)
        {
            // Ring particles are evenly spaced, with up to ±0.01 rad of jitter.
            float progress = (float)i / ringParticles;
            float angle = MathHelper.TwoPi * progress + (float)(rng.NextDouble() - 0.5) * 0.02f;
            float startRadius = maxRadius * 0.12f;
            Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;
            // Speed is the distance left to maxRadius divided by life, then scaled by 0.85–1.25.
            // Example: maxRadius 200 gives start 24 and remaining 176, so life 1 s yields 176 px/s
            // before scaling and the ring ends near the full radius. The floor of 1 keeps the
            // speed positive for tiny radii.
            float remaining = Math.Max(1f, maxRadius - startRadius);
            float life = 0.85f + (float)rng.NextDouble() * 0.6f;
            float speed = remaining / life;
            speed *= 0.85f + (float)rng.NextDouble() * 0.4f;
            // A maxRadius of 0 makes the offset zero, so a fixed +X direction replaces it before
            // normalizing.
            Vector2 dir = Vector2.Normalize(offset == Vector2.Zero ? new Vector2(1f, 0f) : offset);
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            // After the 0.01 factor, the tangential swirl is at most ±0.45×intensity px/s.
            float swirl = (float)(rng.NextDouble() - 0.5) * 90f * intensity;
            Vector2 velocity = dir * speed + perp * swirl * 0.01f;
            float scale = 8f + (float)rng.NextDouble() * 10f;
            Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, coreColor, scale, particleTexture));
        }

        // Fast sparks that overshoot the ring.
        for (int i = 0; i < sparkCount; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            float startRadius = maxRadius * 0.06f;
            // Sparks start from the projected center directly rather than through Scr3. Their
            // speed is 1.4–2.2 times what would just reach maxRadius, so they pass the ring's edge
            // before dying.
            Vector2 pos = center + dir * startRadius;
            float remaining = Math.Max(1f, maxRadius - startRadius);
            float life = 0.5f + (float)rng.NextDouble() * 0.7f;
            float speed = remaining / life * (1.4f + (float)rng.NextDouble() * 0.8f);
            Vector2 velocity = dir * speed + new Vector2(((float)rng.NextDouble() - 0.5f) * 40f, ((float)rng.NextDouble() - 0.5f) * 40f);
            float scale = 5f + (float)rng.NextDouble() * 6f;
            Add(AcquireParticle(pos, velocity, life, coreColor, scale, particleTexture));
        }
        add3DBakedOffset = false;
    }

    // Jagged lightning arc from start to end, built from short particle segments.
    public void SpawnLightningArc(Vector2 start, Vector2 end, Color color, float intensity = 1f)
    {
        // Once projected, an arc shorter than one pixel draws nothing.
        if (IsoGrid.IsometricEnabled)
        {
            start = IsoGrid.WorldToScreen(start.X, start.Y);
            end = IsoGrid.WorldToScreen(end.X, end.Y);
        }
        Vector2 line = end - start;
        float length = line.Length();
        if (length < 1f) return;
        Vector2 direction = line / length;
        Vector2 normal = new Vector2(-direction.Y, direction.X);
        var rng = GameSession.GetInstance().random;
        // One segment per 55 px, kept between 3 and 10; a length of 330 gives 6.
        int segments = Math.Clamp((int)(length / 55f), 3, 10);
        // Intensity below 1 is treated as 1, so the particle budget is at least 60.
        int budget = (int)(60f * Math.Max(1f, intensity));
        float sizeMul = Math.Max(1f, intensity);
        // Example: intensity 2 doubles particle size and multiplies life by 1.4.
        float lifeMul = 1f + 0.4f * (Math.Max(1f, intensity) - 1f);
        Vector2 prev = start;
        for (int s = 1; s <= segments && budget > 0; s++)
        {
            float t = (float)s / segments;
            // Inner vertices are kinked up to ±8% of the length along the normal, and the last
            // vertex has no kink, so the arc ends exactly on end.
            float kink = s == segments ? 0f : ((float)rng.NextDouble() - 0.5f) * length * 0.16f;
            Vector2 next = start + direction * (length * t) + normal * kink;
            // One particle per 13 px, at least 2, never more than the remaining budget. Once the
            // budget is spent the outer loop stops, so a long arc can end early. A 55 px segment
            // gets 4 particles.
            int n = Math.Min(Math.Max((int)(Vector2.Distance(prev, next) / 13f), 2), budget);
            budget -= n;
            for (int i = 0; i < n; i++)
            {
                // i/n stops short of next, which the following segment starts on, so joint points
                // are not doubled.
                Vector2 pos = Vector2.Lerp(prev, next, (float)i / n)
                    + new Vector2(((float)rng.NextDouble() - 0.5f) * 4f, ((float)rng.NextDouble() - 0.5f) * 4f);
                bool hot = rng.NextDouble() < 0.3;
                float life = (0.1f + (float)rng.NextDouble() * 0.14f) * lifeMul;
                float scale = (hot ? 7f + (float)rng.NextDouble() * 3f : 4f + (float)rng.NextDouble() * 2.5f) * sizeMul;
                Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, ((float)rng.NextDouble() - 0.5f) * 30f);
                Add(AcquireParticle(pos, velocity, life, hot ? Color.White : color, scale, particleTexture));
            }
            prev = next;
        }
    }

    // Small crackling static around a shocked unit.
    public void SpawnShockedStatic(Vector2 worldPos)
    {
        // Two or three bolts, since Next(2) returns 0 or 1. Each is a three-step zigzag, followed
        // by four fast radial sparks.
        Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldPos.X, worldPos.Y) : worldPos;
        var rng = GameSession.GetInstance().random;
        int bolts = 2 + rng.Next(2);
        for (int b = 0; b < bolts; b++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            float dist = 12f + (float)rng.NextDouble() * 20f;
            // Each bolt starts on an ellipse flattened to 60% vertically, 12–32 px out and raised
            // 8–34 px.
            Vector2 pos = center + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle) * 0.6f) * dist
                + new Vector2(0f, -8f - (float)rng.NextDouble() * 26f);
            float heading = (float)(rng.NextDouble() * MathHelper.TwoPi);
            Vector2 dir = new Vector2((float)Math.Cos(heading), (float)Math.Sin(heading));
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            for (int s = 0; s < 3; s++)
            {
                // pos accumulates, so each step advances 4–9 px along the heading with up to ±4.5
                // px of sideways jitter, chaining the three particles into a short zigzag.
                pos += dir * (4f + (float)rng.NextDouble() * 5f) + perp * (((float)rng.NextDouble() - 0.5f) * 9f);
                bool hot = rng.NextDouble() < 0.35;
                float life = 0.07f + (float)rng.NextDouble() * 0.1f;
                float scale = hot ? 5f + (float)rng.NextDouble() * 2.5f : 3.5f + (float)rng.NextDouble() * 2f;
                Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 40f, ((float)rng.NextDouble() - 0.5f) * 40f);
                Add(AcquireParticle(pos, velocity, life, hot ? Color.White : meteorDebrisMute, scale, particleTexture));
            }
        }
        // Four sparks leave from 8 px out and 18 px above the center at 120–260 px/s.
        for (int i = 0; i < 4; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            Vector2 velocity = dir * (120f + (float)rng.NextDouble() * 140f);
            float life = 0.1f + (float)rng.NextDouble() * 0.12f;
            float scale = 2.5f + (float)rng.NextDouble() * 2f;
            Add(AcquireParticle(center + dir * 8f + new Vector2(0f, -18f), velocity, life, meteorDebrisMute, scale, particleTexture));
        }
    }

    // Upward static sparks on a charging tower; more and taller as charge01 rises.
    public void SpawnTowerChargeStatic(Vector2 worldCenter, float charge01)
    {
        // The grid projection is applied only when the isometric grid is on; the clamped charge
        // then drives bolt count, height and size.
        Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldCenter.X, worldCenter.Y) : worldCenter;
        var rng = GameSession.GetInstance().random;
        float charge = MathHelper.Clamp(charge01, 0f, 1f);
        // Charge 0 gives 2 bolts, 0.5 gives 3 and 1 gives 5.
        int bolts = 2 + (int)(3f * charge);
        for (int b = 0; b < bolts; b++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            float dist = 18f + (float)rng.NextDouble() * 26f;
            Vector2 pos = center + new Vector2((float)Math.Cos(angle) * dist, (float)Math.Sin(angle) * dist * 0.5f)
                + new Vector2(0f, -20f - (float)rng.NextDouble() * 70f * charge);
            // Mostly upward: X is up to ±0.6 before normalizing against a Y of -1.
            Vector2 dir = new Vector2(((float)rng.NextDouble() - 0.5f) * 1.2f, -1f);
            dir.Normalize();
            Vector2 perp = new Vector2(-dir.Y, dir.X);
            int steps = 3 + rng.Next(2);
            for (int s = 0; s < steps; s++)
            {
                pos += dir * (5f + (float)rng.NextDouble() * 6f) + perp * (((float)rng.NextDouble() - 0.5f) * 10f);
                bool hot = rng.NextDouble() < 0.3;
                float life = 0.08f + (float)rng.NextDouble() * 0.12f;
                // Example: a hot particle at full charge gets 5.5 × 1.3 = 7.15, plus up to 2.
                float scale = (hot ? 5.5f : 4f) * (0.8f + 0.5f * charge) + (float)rng.NextDouble() * 2f;
                Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 34f, ((float)rng.NextDouble() - 0.5f) * 34f);
                Add(AcquireParticle(pos, velocity, life, hot ? Color.White : meteorDebrisMute, scale, particleTexture));
            }
        }
    }

    // Short static arc jumping from one target to the next.
    public void SpawnShockSpreadArc(Vector2 start, Vector2 end)
    {
        // Smaller form of SpawnLightningArc: 2–5 segments at one per 60 px, a fixed 16-particle
        // budget, one particle per 22 px and kinks up to ±7%. Example: length 150 gives 2 segments
        // of about 75 px with 3 particles each.
        if (IsoGrid.IsometricEnabled)
        {
            start = IsoGrid.WorldToScreen(start.X, start.Y);
            end = IsoGrid.WorldToScreen(end.X, end.Y);
        }
        Vector2 line = end - start;
        float length = line.Length();
        if (length < 1f) return;
        Vector2 direction = line / length;
        Vector2 normal = new Vector2(-direction.Y, direction.X);
        var rng = GameSession.GetInstance().random;
        int segments = Math.Clamp((int)(length / 60f), 2, 5);
        int budget = 16;
        Vector2 prev = start;
        for (int s = 1; s <= segments && budget > 0; s++)
        {
            float t = (float)s / segments;
            float kink = s == segments ? 0f : ((float)rng.NextDouble() - 0.5f) * length * 0.14f;
            Vector2 next = start + direction * (length * t) + normal * kink;
            int n = Math.Min(Math.Max((int)(Vector2.Distance(prev, next) / 22f), 2), budget);
            budget -= n;
            for (int i = 0; i < n; i++)
            {
                Vector2 pos = Vector2.Lerp(prev, next, (float)i / n)
                    + new Vector2(((float)rng.NextDouble() - 0.5f) * 3f, ((float)rng.NextDouble() - 0.5f) * 3f);
                bool hot = rng.NextDouble() < 0.3;
                float life = 0.08f + (float)rng.NextDouble() * 0.1f;
                float scale = hot ? 5f + (float)rng.NextDouble() * 2f : 3.5f + (float)rng.NextDouble() * 2f;
                Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 26f, ((float)rng.NextDouble() - 0.5f) * 26f);
                Add(AcquireParticle(pos, velocity, life, hot ? Color.White : meteorDebrisMute, scale, particleTexture));
            }
            prev = next;
        }
    }

    /// <summary>
    /// Side signs for SpawnSnowflakeBurst: each rotates a branch by ±0.7 rad off its spoke.
    /// </summary>
    private static readonly float[] meteorShockwaveShear = { -1f, 1f };

    // Cold blue-white used by the static and shock arcs.
    private static readonly Color meteorDebrisMute = new Color(140, 210, 255);
    public void Update(GameTime gameTime)
    {
        UpdateRingWaves(gameTime);

        // Update every live particle, then recycle the expired ones and compact the
        // survivors in place, keeping their relative order.
        int total = activeParticles.Count;
        // total is read once, so only the particles present when Update starts are updated and
        // compacted.
        for (int i = 0; i < total; i++) activeParticles[i].Update(gameTime);
        int write = 0;
        for (int read = 0; read < total; read++)
        {
            Particle p = activeParticles[read];
            if (p.IsDead)
            {
                Recycle(p);
                continue;
            }
            if (write != read) activeParticles[write] = p;
            write++;
        }
        // Trim instead of Clear so the list's grown capacity survives.
        if (write < total) activeParticles.RemoveRange(write, total - write);
    }
    /// <summary>
    /// The caller must have spriteBatch begun. When glow particles exist and the effect and camera
    /// are available, the batch is ended and reopened, so afterwards it runs Deferred, AlphaBlend,
    /// PointClamp with Camera2's transform rather than the caller's settings.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch)
    {
        // Ring waves first so the particles render on top of them.
        DrawRingWaves(spriteBatch);

        // Pass 1 — every non-glow particle, in spawn order.
        bool hasGlow = false;
        // Starts true only when a default texture exists; any glow particle with a different
        // texture clears it.
        bool allGlowsShareTexture = particleTexture != null;
        foreach (Particle p in activeParticles)
        {
            if (p.IsSpawned)
            {
                hasGlow = true;
                if (p.Texture != particleTexture) allGlowsShareTexture = false;
            }
            else
            {
                p.Draw(spriteBatch);
            }
        }
        // Without glow particles the caller's batch is left exactly as it was.
        if (!hasGlow) return;

        GameSession game = GameSession.GetInstance();
        Effect fx = game != null ? game.textures?.postEffect01 : null;
        // The fallback draws glow particles with whatever blend state the caller's batch uses, so
        // they are not additive there.
        if (fx == null || game.Camera2 == null)
        {
            // Fallback without the effect: draw the glows in the current batch.
            foreach (Particle p in activeParticles) if (p.IsSpawned) p.Draw(spriteBatch);
            return;
        }

        // Close the current batch and reopen it as the additive glow pass.
        spriteBatch.End();
        // The null-conditional skips any parameter the effect does not declare.
        fx.Parameters["Time"]?.SetValue((float)game.GetElapsedTime().TotalSeconds);
        fx.Parameters["DepthBlend"]?.SetValue(0.2f);
        fx.Parameters["GradientStrength"]?.SetValue(1.2f);
        if (allGlowsShareTexture)
        {
            fx.Parameters["TexSize"]?.SetValue(new Vector2(particleTexture.Width, particleTexture.Height));
            // Deferred order draws glow particles in spawn order with a single TexSize value.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive,
                SamplerState.PointClamp, null, null, fx, game.Camera2.Transform);
            foreach (Particle p in activeParticles) if (p.IsSpawned) p.Draw(spriteBatch);
        }
        else
        {
            // Mixed glow textures: sort by texture and set TexSize per group.
            spriteBatch.Begin(SpriteSortMode.Texture, BlendState.Additive,
                SamplerState.PointClamp, null, null, fx, game.Camera2.Transform);
            // boundTex tracks the previous glow particle's texture, so TexSize is written only
            // when the texture differs from it.
            Texture2D boundTex = null;
            foreach (Particle p in activeParticles)
            {
                if (!p.IsSpawned) continue;
                if (p.Texture != boundTex)
                {
                    boundTex = p.Texture;
                    fx.Parameters["TexSize"]?.SetValue(new Vector2(boundTex.Width, boundTex.Height));
                }
                p.Draw(spriteBatch);
            }
        }
        spriteBatch.End();

        // Reopen the regular alpha-blended scene batch.
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
            SamplerState.PointClamp, null, null, null, game.Camera2.Transform);
    }

    /// <summary>
    /// Flips the glow flag on the NEWEST <paramref name="count"/>
    /// particles (-1 = all).  Call it right after a SpawnXXX method
    /// so the particles created in that call render
    /// in the additive glow pass in Draw().
    /// </summary>
    public void MakeRecentParticlesGlow(int count = -1)
    {
        // Walks backward from the end of the list. A count of 0 flags nothing, and a count larger
        // than the list flags every particle.
        for (int i = 0, idx = activeParticles.Count - 1;
             idx >= 0 && (count < 0 || i < count);
             i++, idx--)
        {
            activeParticles[idx].IsSpawned = true;
        }
    }


    /// <summary>
    /// The glowing variants pass the same count to MakeRecentParticlesGlow, so the flagged entries
    /// are the last count particles in the list right after the spawn.
    /// </summary>
    public void SpawnGlowingParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        SpawnParticles(position, count, color, spread);
        MakeRecentParticlesGlow(count);
    }

    public void SpawnGlowingUpwardParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        SpawnUpwardParticles(position, count, color, spread);
        MakeRecentParticlesGlow(count);
    }

    public void SpawnGlowingSpiralParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        SpawnSpiralParticles(position, count, color, spread);
        MakeRecentParticlesGlow(count);
    }

    public void SpawnGlowingExplosionParticles(Vector2 position, int count, Color color, float spread = 1.0f)
    {
        SpawnExplosionParticles(position, count, color, spread);
        MakeRecentParticlesGlow(count);
    }


    public void RegisterLights(LightRenderer ls)
    {
        // A null renderer registers nothing.
        if (ls == null) return;
        for (int total = activeParticles.Count, i = 0; i < total; i++)
        {
            Particle q = activeParticles[i];
            // && binds tighter than ||, so dead particles are skipped, and so are small ones
            // (scale under 3) unless their Alpha boost exceeds 1.
            if (q.IsDead || q.Scale < 3f && q.Alpha <= 1f) continue;
            float t = q.MaxLife > 0f ? MathHelper.Clamp(q.Life / q.MaxLife, 0f, 1f) : 1f;
            // Example: scale 10 gives a light radius of 230, or 345 for a glow particle. At full
            // life with Alpha 1, intensity is 0.4 for normal particles and 0.75 for glow
            // particles, falling to 35% of that as life runs out.
            float f = 110f + q.Scale * 12f;
            float l = (q.IsSpawned ? 0.75f : 0.4f) * (0.35f + 0.65f * t)
                * q.Alpha;
            ls.AddLightDirect(q.Position, q.IsSpawned ? f * 1.5f : f, q.Tint, l);
        }
    }
    public void SpawnMeteorFallParticles(Vector2 skyStart, Vector2 targetEnd, int count,
                                  Color coreColor, Color trailColor)
    {
        // Both endpoints are projected together so the fall direction is measured in screen space.
        if (IsoGrid.IsometricEnabled)
        {
            skyStart = IsoGrid.WorldToScreen(skyStart.X, skyStart.Y);
            targetEnd = IsoGrid.WorldToScreen(targetEnd.X, targetEnd.Y);
        }
        var rng = GameSession.GetInstance().random;
        Vector2 dir = Vector2.Normalize(targetEnd - skyStart);
        float totalDist = Vector2.Distance(skyStart, targetEnd);

        // One base speed per call, so the whole meteor falls as a group.
        float baseSpeed = 800f + (float)rng.NextDouble() * 400f; // Faster fall for game feel

        for (int i = 0; i < count; i++)
        {
            // Progressive Segment placement along the fall path
            float progress = (float)i / count;
            // Index order places particles along the first 50 px of the path.
            Vector2 pos = skyStart + dir * (progress * 50f); // Add some buffer at start
            
            // Small jitter (tighter than sparks to keep meteor silhouette)
            float jitter = 8f + (float)rng.NextDouble() * 12f;
            // Vertical jitter is 30% of the horizontal jitter.
            pos += new Vector2(((float)rng.NextDouble() - 0.5f) * jitter, ((float)rng.NextDouble() - 0.5f) * jitter * 0.3f);

            // Downward speed + slight random lateral  
            float speedFactor = 0.85f + (float)rng.NextDouble() * 0.30f;
            Vector2 vel = dir * baseSpeed * speedFactor;
            vel += new Vector2(((float)rng.NextDouble() - 0.5f) * 50f, ((float)rng.NextDouble() - 0.5f) * 30f);

            // Life is the time to cover totalDist at baseSpeed, times 1.2, plus up to 0.3 s.
            // Example: 600 px at 1000 px/s gives 0.72–1.02 s.
            float life = (totalDist / baseSpeed) * 1.2f + (float)rng.NextDouble() * 0.3f;
            
            // Color mix: leading part core hot, rest trail
            bool isCore = progress < 0.3f;
            Color particleColor = isCore ? coreColor : trailColor;
            
            // Size: larger meteor core
            float scale = isCore ? (14f + (float)rng.NextDouble() * 8f) : (6f + (float)rng.NextDouble() * 6f);

            Add(AcquireParticle(pos, vel, life, particleColor, scale, particleTexture));
        }

        // Add a few extreme bright white center ones for "punch"
        for (int i = 0; i < 8; i++)
        {
            // Eight white particles move at 1.1 times baseSpeed and live 1.1 times the base travel
            // time.
            Vector2 pos = skyStart + new Vector2(((float)rng.NextDouble() - 0.5f) * 10f, ((float)rng.NextDouble() - 0.5f) * 10f);
            Vector2 vel = dir * (baseSpeed * 1.1f);
            float life = (totalDist / baseSpeed) * 1.1f;
            float scale = 18f + (float)rng.NextDouble() * 10f;
            Add(AcquireParticle(pos, vel, life, Color.White, scale, particleTexture));
        }
    }

    public void SpawnMeteorShockwave(Vector2 center, float maxRadius, Color shockwaveColor,
                                  Color debrisColor, float intensity = 1.0f)
    {
        Vector2 unscaledCenter = center;
        // Raised for all four layers below and lowered after the last one.
        add3DBakedOffset = true;
        if (IsoGrid.IsometricEnabled) center = IsoGrid.WorldToScreen(center.X, center.Y);

        var rng = GameSession.GetInstance().random;

        { // shockwaveHaze
            // 15×intensity white flash particles. Speed is 8–12 times the start offset, so those
            // spawned farther out expand faster.
            int shockwaveHaze = (int)(15 * intensity);

            // Rapid expanding flash of shockwave particles
            for (int i = 0; i < shockwaveHaze; i++)
            {
                float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                float startRadius = (float)(rng.NextDouble() * (maxRadius * 0.15f));
                Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;

                float speed = 8f + (float)rng.NextDouble() * 4f; // High speed outwards
                Vector2 velocity = offset * speed;

                float life = 0.15f + (float)rng.NextDouble() * 0.15f;
                float scale = 25f * intensity + (float)rng.NextDouble() * 15f;

                Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, Color.White, scale, particleTexture));
            }
        }
        { // shockwaveRing
            // 100×intensity particles evenly spaced with ±0.025 rad jitter, starting at 10% of
            // maxRadius.
            int shockwaveSemicircle = (int)(100 * intensity);

            // Continuous ground shockwave circle
            for (int i = 0; i < shockwaveSemicircle; i++)
            {
                float progress = (float)i / shockwaveSemicircle;
                float angle = MathHelper.TwoPi * progress + (float)(rng.NextDouble() - 0.5) * 0.05f;
                float startRadius = maxRadius * 0.10f;
                Vector2 kickBitmap = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;

                float remainingRadius = maxRadius - startRadius;
                float life = 0.6f + (float)rng.NextDouble() * 0.4f;
                // Speed covers the remaining radius over the particle's life, scaled 0.9–1.2.
                // Example: maxRadius 150 gives remaining 135, so life 0.75 s yields 180 px/s
                // before scaling.
                float expansionSpeed = (remainingRadius / life) * (0.9f + (float)rng.NextDouble() * 0.3f);
                // A zero start offset (maxRadius 0) falls back to +X before normalizing.
                Vector2 velocity = Vector2.Normalize(kickBitmap == Vector2.Zero ? new Vector2(1, 0) : kickBitmap) * expansionSpeed;

                float scale = 10f + (float)rng.NextDouble() * 8f;
                Add(AcquireParticle(Scr3(unscaledCenter, center, kickBitmap), velocity, life, shockwaveColor, scale, particleTexture));
            }
        }
        { // shockwaveDebris
            int shockwaveDebris = (int)(60 * intensity);

            // Debris shooting outwards and upwards
            for (int i = 0; i < shockwaveDebris; i++)
            {
                float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                float startRadius = (float)(rng.NextDouble() * maxRadius * 0.3f);
                Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;

                float outwardSpeed = 80f + (float)rng.NextDouble() * 120f;
                // Negative Y is upward on screen. Under the projector, the raised flag keeps this
                // motion on the ground plane rather than as height.
                float upwardSpeed = -100f - (float)rng.NextDouble() * 150f;
                
                // X is outward plus ±20 px/s jitter. Y is the upward push plus 30% of the outward
                // component.
                Vector2 velocity = new Vector2(
                    (float)Math.Cos(angle) * outwardSpeed + ((float)rng.NextDouble() - 0.5f) * 40f,
                    upwardSpeed + (float)Math.Sin(angle) * outwardSpeed * 0.3f
                );

                float life = 0.8f + (float)rng.NextDouble() * 0.6f;
                float scale = 6f + (float)rng.NextDouble() * 10f;
                Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, debrisColor, scale, particleTexture));
            }
        }
        { // shockwaveLift
            int shockwaveSpew = (int)(40 * intensity);

            // Punchy ground dust kicks
            for (int i = 0; i < shockwaveSpew; i++)
            {
                float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                float startRadius = (float)(rng.NextDouble() * maxRadius * 0.5f);
                Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * startRadius;

                Vector2 velocity = new Vector2(
                    ((float)rng.NextDouble() - 0.5f) * 30f,
                    -30f - (float)rng.NextDouble() * 50f
                );

                float life = 1.0f + (float)rng.NextDouble() * 0.8f;
                float scale = 8f + (float)rng.NextDouble() * 8f;
                // An even split between OrangeRed and Orange.
                Color dustColor = rng.NextDouble() > 0.5 ? Color.OrangeRed : Color.Orange;
                Add(AcquireParticle(Scr3(unscaledCenter, center, offset), velocity, life, dustColor, scale, particleTexture));
            }
        }
        add3DBakedOffset = false;
    }

    /// <summary>
    /// Expanding shockwave ring at <paramref name="worldCenter"/>, drawn by DrawRingWaves
    /// (at most 24 live; the oldest is dropped), plus a heat burst and a screen ripple.
    /// <paramref name="maxRadius"/> is the world radius the ring grows to.
    /// </summary>
    public void SpawnShockwaveRing(Vector2 worldCenter, float maxRadius, Color color,
                                   float duration = 0.85f, float thickness = 16f)
    {
        // A non-positive radius adds nothing, not even the light or the ripple.
        if (maxRadius <= 0f) return;
        // Works because rings are appended in order, so index 0 is the oldest live ring.
        if (ringWaves.Count >= 24)
        {
            // Oldest dies — drop the front of the list.
            ringWaves.RemoveAt(0);
        }
        // The 0.15 floor on Duration keeps DrawRingWaves' division by Duration away from zero.
        ringWaves.Add(new RingWave { Center = worldCenter, MaxRadius = maxRadius,
                                      Duration = Math.Max(0.15f, duration), Color = color, Thickness = thickness });
        // The light radius is capped at 1400 and the light lasts at least 0.3 s.
        GameSession.GetInstance()?.GetCamera()?.AddTrail(worldCenter, Math.Min(maxRadius, 1400f), color,
            Math.Max(0.3f, duration * 0.8f));
        // The ripple gets the world center and the full radius, with its duration capped at 0.7 s
        // and strength 0.85.
        RippleSystem.AddShockwave(worldCenter, maxRadius, Math.Min(duration, 0.7f), 0.85f);
    }

    // Ring waves: advance their age and reap finished rings each frame.
    private void UpdateRingWaves(GameTime gameTime)
    {
        // Nothing to do when no ring is live.
        if (ringWaves.Count == 0) return;
        float rwDt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Iterates backward so RemoveAt does not skip the ring that shifts into the removed slot.
        for (int ri = ringWaves.Count - 1; ri >= 0; ri--)
        {
            ringWaves[ri].Age += rwDt;
            // A ring is removed in the same frame its age reaches Duration, so drawing never sees
            // a finished ring.
            if (ringWaves[ri].Age >= ringWaves[ri].Duration) ringWaves.RemoveAt(ri);
        }
    }

    /// <summary>
    /// Finds the point at angle ang on the world circle and projects it when the isometric grid is
    /// on, so the drawn ring follows the grid projection.
    /// </summary>
    private static Vector2 RingWavePoint(Vector2 worldCenter, float radius, float ang)
    {
        Vector2 world = worldCenter + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * radius;
        if (!IsoGrid.IsometricEnabled) return world;
        return IsoGrid.WorldToScreen(world.X, world.Y);
    }

    // Each ring is drawn as a polyline of stretched pixel sprites: a colored band with a thin white core.
    private void DrawRingWaves(SpriteBatch sb)
    {
        // Rings are drawn into the caller's current batch, before any particle in Draw. With no
        // pixel texture they are skipped.
        if (ringWaves.Count == 0) return;
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        if (pixel == null) return;

        foreach (RingWave w in ringWaves)
        {
            // Uses the same ease-out as RingWaves3D, but without a floor on Duration, which
            // SpawnShockwaveRing already keeps at 0.15 or more.
            float k = MathHelper.Clamp(w.Age / w.Duration, 0f, 1f);
            float progress = 1f - (1f - k) * (1f - k) * (1f - k);
            // The 8 px minimum makes a new ring visible on its first frame.
            float radius = Math.Max(8f, w.MaxRadius * progress);
            float alpha = 1f - k;
            // Thickness shrinks to 45% by the end, with a minimum of 2; for example, 16 ends at
            // 7.2.
            float thickness = Math.Max(2f, w.Thickness * (1f - 0.55f * k));
            // One segment per 10 units of radius, kept between 36 and 110: radius 200 gives 36,
            // 800 gives 80 and 2000 gives 110.
            int segments = (int)MathHelper.Clamp(radius / 10f, 36f, 110f);
            Vector2 prev = RingWavePoint(w.Center, radius, 0f);
            for (int s = 1; s <= segments; s++)
            {
                float ang = MathHelper.TwoPi * s / segments;
                Vector2 next = RingWavePoint(w.Center, radius, ang);
                Vector2 seg = next - prev;
                float len = seg.Length();
                // Very short segments are skipped, but prev still advances so the polyline stays
                // continuous.
                if (len > 0.25f)
                {
                    float rot = MathF.Atan2(seg.Y, seg.X);
                    // Origin (0, 0.5) and rotation rot stretch the texture from prev along the
                    // segment. The scale is in texels, so the band is len+1 by thickness pixels
                    // for a one-texel texture, and the extra unit overlaps the joints.
                    sb.Draw(pixel, prev, null, w.Color * (0.85f * alpha), rot, new Vector2(0f, 0.5f),
                        new Vector2(len + 1f, thickness), SpriteEffects.None, 0f);
                    // The white core is 35% of the band's thickness, but at least 1.5.
                    sb.Draw(pixel, prev, null, Color.White * (0.7f * alpha), rot, new Vector2(0f, 0.5f),
                        new Vector2(len + 1f, Math.Max(1.5f, thickness * 0.35f)), SpriteEffects.None, 0f);
                }
                prev = next;
            }
        }
    }

    /// <summary>
    /// Divine pillar: a column of particles raining onto the target with a hot core line,
    /// a fan blooming up at the base, a flat ground ring and a lingering shimmer.
    /// </summary>
    public void SpawnDivinePillar(Vector2 target, int count, Color coreColor, Color glowColor,
                                  float height = 550f, float width = 44f)
    {
        // Position arrives in world coordinates when the isometric grid is on and is projected
        // once before all five layers.
        if (IsoGrid.IsometricEnabled) target = IsoGrid.WorldToScreen(target.X, target.Y);
        var rng = GameSession.GetInstance().random;
        // Inner column.
        for (int i = 0; i < count; i++)
        {
            float along = (float)rng.NextDouble() - 0.5f;
            // Column particles start 20 to 20+height px above the target and fall at 600–900 px/s.
            float y0 = -(20f + (float)rng.NextDouble() * height);
            float speed = 600f + (float)rng.NextDouble() * 300f;
            // Example: y0 -300 at speed 750 gives life 0.44 s, so the particle reaches the target
            // at 0.4 s and runs about 30 px past it.
            float life = -y0 / speed + 0.04f; // travel clears the column top a little past
            bool hot = rng.NextDouble() < 0.4;
            float scale = hot ? 10f + (float)rng.NextDouble() * 7f : 6f + (float)rng.NextDouble() * 5f;
            Add(AcquireParticle(target + new Vector2(along * width, y0),
                new Vector2(0f, speed), life, hot ? coreColor : glowColor, scale, particleTexture));
        }
        // Hot core line up the middle.
        for (int i = 0; i < 8; i++)
        {
            float y0 = -(40f + (float)rng.NextDouble() * height * 0.9f);
            float speed = 750f + (float)rng.NextDouble() * 250f;
            // The core line uses the same timing, with a 0.05 s margin, up to 90% of the height
            // and faster speeds.
            float life = -y0 / speed + 0.05f;
            float scale = 16f + (float)rng.NextDouble() * 9f;
            Add(AcquireParticle(target + new Vector2(((float)rng.NextDouble() - 0.5f) * 10f, y0),
                new Vector2(0f, speed), life, coreColor, scale, particleTexture));
        }
        // Outward fan at the base — the column blooms onto the ground.
        for (int i = 0; i < 18; i++)
        {
            // The fan at the base has 18 particles rising at 70–210 px/s with up to ±65 px/s
            // sideways.
            Vector2 vel = new Vector2(((float)rng.NextDouble() - 0.5f) * 130f,
                -(70f + (float)rng.NextDouble() * 140f));
            float life = 0.35f + (float)rng.NextDouble() * 0.4f;
            float scale = 4f + (float)rng.NextDouble() * 5f;
            Add(AcquireParticle(target, vel, life, glowColor, scale, particleTexture));
        }
        // Flat ground ring (isometric ellipse: Y×0.5).
        for (int i = 0; i < 16; i++)
        {
            float ang = MathHelper.TwoPi * i / 16f;
            Vector2 n = new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang) * 0.5f);
            float life = 0.4f + (float)rng.NextDouble() * 0.2f;   // slow, lingering
            // Speed is set from life so that each ring particle travels 110 × (0.8–1.2) = 88–132
            // px while alive.
            float speed = 110f / life * (0.8f + (float)rng.NextDouble() * 0.4f);
            float scale = 6f + (float)rng.NextDouble() * 4f;
            Add(AcquireParticle(target + n * 8f, n * speed, life, glowColor, scale, particleTexture));
        }
        // Shimmer at the ground: a soft bloom hugging the base.
        for (int i = 0; i < 10; i++)
        {
            // Ten shimmer particles spread over 1.2 times the width, up to 60 px above the base,
            // and they last 1.1–1.8 s.
            Vector2 p0 = target + new Vector2(((float)rng.NextDouble() - 0.5f) * width * 1.2f, -(float)rng.NextDouble() * 60f);
            Add(AcquireParticle(p0, new Vector2(((float)rng.NextDouble() - 0.5f) * 15f, -(25f + (float)rng.NextDouble() * 35f)),
                1.1f + (float)rng.NextDouble() * 0.7f, glowColor, 3.5f + (float)rng.NextDouble() * 3.0f, particleTexture));
        }
    }

    /// <summary>Frost burst: radial shard shatter plus a lingering cyan nucleus.</summary>
    public void SpawnFrostShards(Vector2 position, int count, Color shardColor)
    {
        // Position arrives in world coordinates when the isometric grid is on and is projected
        // once for both the shards and the nucleus.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
            float speed = 120f + (float)rng.NextDouble() * 160f;
            // Every radial shard velocity gets an extra 60 px/s downward, since screen Y grows
            // downward.
            Vector2 velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed
                             + new Vector2(0f, 60f); 
            float life = 0.25f + (float)rng.NextDouble() * 0.3f;
            float scale = 3f + (float)rng.NextDouble() * 3f;
            Add(AcquireParticle(position, velocity, life, shardColor, scale, particleTexture));
        }
        // Bright spark nucleus
        {
            // One third of count, at least 1; count 10 gives 3, and count 0 still gives 1.
            int corePart = Math.Max(1, count / 3);
            for (int i = 0; i < corePart; i++)
            {
                Vector2 off = new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, ((float)rng.NextDouble() - 0.5f) * 18f);
                Vector2 vel = new Vector2(((float)rng.NextDouble() - 0.5f) * 15f, -12f - (float)rng.NextDouble() * 15f);
                float life = 0.9f + (float)rng.NextDouble() * 0.6f;
                Add(AcquireParticle(position + off, vel, life, Color.LightCyan, 7f + (float)rng.NextDouble() * 6f, particleTexture));
            }
        }
    }

    // Clean vertical pillar cage.

    /// <summary>Crystal cage: vertical bars of particles around the target, brightest at the top.</summary>
    public void SpawnCrystalCage(Vector2 target, float duration, Color color,
                               int bars = 8, float radius = 26f, float height = 46f)
    {
        // target is projected once when the isometric grid is on; the bar positions are then laid
        // out around it in screen space.
        if (IsoGrid.IsometricEnabled) target = IsoGrid.WorldToScreen(target.X, target.Y);
        var rng = GameSession.GetInstance().random;
        for (int b = 0; b < bars; b++)
        {
            float angle = MathHelper.TwoPi * b / bars;
            // Bars stand on an ellipse flattened to half height around the target.
            Vector2 bar = target + new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius * 0.5f);
            for (int s = 0; s < 5; s++)
            {
                // Five points per bar run from the ground (s 0) to the full height (s 4), spaced
                // height/4 apart; a height of 46 gives 11.5 px.
                Vector2 pos = bar + new Vector2(0f, -height * s / 4f);
                Vector2 jitter = new Vector2(((float)rng.NextDouble() - 0.5f) * 4f, ((float)rng.NextDouble() - 0.5f) * 4f);
                // Each point lives 85–115% of duration.
                float life = duration * (0.85f + (float)rng.NextDouble() * 0.3f);
                float scale = 3f + (float)rng.NextDouble() * 2.5f;
                Color c = s == 4 ? Color.Lerp(color, Color.White, 0.5f) : color;
                // The jitter is passed as velocity, so each point drifts by at most ±2 px/s and
                // the bars stay in place.
                Add(AcquireParticle(pos, jitter, life, c, scale, particleTexture));
            }
        }
    }

    /// <summary>Charge implosion: streaks converging into the target.</summary>
    public void SpawnImplosion(Vector2 center, float radius, int count, Color color)
    {
        // The raw center is kept so Scr3 can project the ring points from world space when the
        // external projector is on.
        Vector2 unscaledCenter = center;
        add3DBakedOffset = true;
        if (IsoGrid.IsometricEnabled) center = IsoGrid.WorldToScreen(center.X, center.Y);
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            // Evenly spaced angles with ±0.15 rad of jitter.
            float angle = MathHelper.TwoPi * i / count + ((float)rng.NextDouble() - 0.5f) * 0.3f;
            float r0 = radius * (0.7f + (float)rng.NextDouble() * 0.3f);
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            Vector2 pos = Scr3(unscaledCenter, center, dir * r0);
            float life = 0.35f + (float)rng.NextDouble() * 0.25f;
            // Example: r0 30 and life 0.5 give 60 px/s inward, covering the start distance exactly
            // over the particle's life.
            Vector2 vel = -dir * (r0 / life); // reach the center as life ends
            float scale = 5f + (float)rng.NextDouble() * 4f;
            Add(AcquireParticle(pos, vel, life, color, scale, particleTexture));
        }
        add3DBakedOffset = false;
    }

    /// <summary>Fire nova: flame particles start near the center and race out to a ring of
    /// roughly <paramref name="worldRadius"/>, drifting upward as they go.</summary>
    public void SpawnFireNova(Vector2 worldCenter, float worldRadius, int ringParticles = 70)
    {
        // The flag is raised before any particle is added and lowered after the loop.
        add3DBakedOffset = true;
        Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldCenter.X, worldCenter.Y) : worldCenter;
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < ringParticles; i++)
        {
            float angle = MathHelper.TwoPi * i / ringParticles + ((float)rng.NextDouble() - 0.5f) * 0.1f;
            // Ring radii vary from 85% to 110% of worldRadius.
            float r0 = worldRadius * (0.85f + (float)rng.NextDouble() * 0.25f);
            Vector2 spawnWorld = worldCenter + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * r0;
            Vector2 spawnScr = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(spawnWorld.X, spawnWorld.Y) : spawnWorld;
            // The offset is the screen vector to the projected ring point, so the ring takes the
            // projected shape.
            Vector2 offset = spawnScr - center;
            float life = 0.55f + (float)rng.NextDouble() * 0.45f;
            // Starting at 8% of the offset and moving offset/life, a particle ends at 108% of the
            // offset, plus 20–65 px/s of upward drift.
            Vector2 velocity = offset / life + new Vector2(0f, -(20f + (float)rng.NextDouble() * 45f));
            double r = rng.NextDouble();
            // About 15% pale yellow, 35% orange, 35% orange-red and 15% dark red.
            Color flame = r < 0.15 ? new Color(255, 245, 180)
                        : r < 0.5  ? Color.Orange
                        : r < 0.85 ? Color.OrangeRed
                        :            new Color(150, 30, 20);
            float scale = 8f + (float)rng.NextDouble() * 8f;
            Add(AcquireParticle(center + offset * 0.08f, velocity, life, flame, scale, particleTexture));
        }
        add3DBakedOffset = false;
    }

    /// <summary>Flame jet: a dense column of fire streaming straight up from a point,
    /// with a few slow dark smoke puffs lingering above it.</summary>
    public void SpawnFlameJet(Vector2 position, int count)
    {
        // position is projected once when the isometric grid is on; flames and smoke are then
        // placed relative to it.
        if (IsoGrid.IsometricEnabled) position = IsoGrid.WorldToScreen(position.X, position.Y);
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            // Flames rise at 180–440 px/s with up to ±17.5 px/s sideways, from a base up to ±13 px
            // wide.
            Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 35f,
                -(180f + (float)rng.NextDouble() * 260f));
            float life = 0.35f + (float)rng.NextDouble() * 0.5f;
            double r = rng.NextDouble();
            Color c = r < 0.2   ? new Color(255, 245, 180)   // bright core
                    : r < 0.6   ? Color.Orange
                    :             Color.OrangeRed;
            float scale = 6f + (float)rng.NextDouble() * 8f;
            Add(AcquireParticle(position + new Vector2(((float)rng.NextDouble() - 0.5f) * 26f, 0f),
                velocity, life, c, scale, particleTexture));
        }
        {
            // count/4 smoke puffs, at least 2; count 12 gives 3. They start 20 px above the base
            // and last 1–1.7 s.
            int hoverCount = Math.Max(2, count / 4);
            for (int i = 0; i < hoverCount; i++)
            {
                Vector2 hoverVel = new Vector2(((float)rng.NextDouble() - 0.5f) * 20f,
                    -(35f + (float)rng.NextDouble() * 40f));
                float life = 1f + (float)rng.NextDouble() * 0.7f;
                float scale = 8f + (float)rng.NextDouble() * 7f;
                Add(AcquireParticle(position + new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, -20f),
                    hoverVel, life, new Color(75, 72, 80), scale, particleTexture)); // dark smoke gray
            }
        }
    }

    /// <summary>Snowflake burst: arms spreading out from the center, each with two side branches.</summary>
    public void SpawnSnowflakeBurst(Vector2 worldCenter, float worldRadius, Color color, int arms = 6)
    {
        // The flag is raised before any arm is spawned and lowered after the last.
        add3DBakedOffset = true;
        Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(worldCenter.X, worldCenter.Y) : worldCenter;
        var rng = GameSession.GetInstance().random;
        for (int arm = 0; arm < arms; arm++)
        {
            float angle = MathHelper.TwoPi * arm / arms;
            Vector2 tipWorld = worldCenter + new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * worldRadius;
            // spoke is the screen vector to the projected arm tip, so arms follow the grid
            // projection.
            Vector2 spoke = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(tipWorld.X, tipWorld.Y) : tipWorld) - center;

            // Main arm: particles spread along the spoke, white at the tip.
            for (int s = 0; s < 8; s++)
            {
                float t = (s + 1f) / 8f;
                float life = 0.7f + (float)rng.NextDouble() * 0.2f;
                // Each particle spawns at 5% of the spoke and covers t times the spoke over its
                // life, so the eight stops end between 17.5% and 105% of the spoke.
                Vector2 velocity = spoke * (t / life);
                // Size falls from 7.5 at the innermost stop to 4 at the tip.
                float scale = 4f + (1f - t) * 4f;
                // t > 0.85 holds for the last two stops (0.875 and 1), which turn white.
                Color c = t > 0.85f ? Color.White : color;
                Add(AcquireParticle(center + spoke * 0.05f, velocity, life, c, scale, particleTexture));
            }

            // Side branches from the middle of the arm.
            Vector2 branchRoot = center + spoke * 0.55f;
            foreach (float side in meteorShockwaveShear)
            {
                float rot = side * 0.7f;
                // Standard 2D rotation of the spoke by rot, shortened to 22%. Branches grow from
                // 55% along the arm.
                Vector2 branch = new Vector2(spoke.X * (float)Math.Cos(rot) - spoke.Y * (float)Math.Sin(rot),
                                             spoke.X * (float)Math.Sin(rot) + spoke.Y * (float)Math.Cos(rot)) * 0.22f;
                for (int s = 0; s < 3; s++)
                {
                    float t = (s + 1f) / 3f;
                    float life = 0.55f + (float)rng.NextDouble() * 0.2f;
                    // Three particles per branch end at 1/3, 2/3 and the full branch length,
                    // giving 14 particles per arm and 84 for six arms.
                    Add(AcquireParticle(branchRoot, branch * (t / life), life, color, 3.5f, particleTexture));
                }
            }
        }
        add3DBakedOffset = false;
    }

    /// <summary>Snowfall: flakes drifting down over a circular area.</summary>
    public void SpawnSnowfall(Vector2 worldCenter, float worldRadius, int count)
    {
        // Each flake is placed in world space and then projected when the isometric grid is on.
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            float ang = (float)(rng.NextDouble() * MathHelper.TwoPi);
            // The square root spreads flakes evenly over the disc's area instead of crowding the
            // center.
            float r = worldRadius * (float)Math.Sqrt(rng.NextDouble());
            Vector2 world = worldCenter + new Vector2((float)Math.Cos(ang), (float)Math.Sin(ang)) * r;
            Vector2 pos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(world.X, world.Y) : world;
            // Flakes start 60–150 px above their ground point and fall at 35–65 px/s.
            pos.Y -= 60f + (float)rng.NextDouble() * 90f;
            Vector2 vel = new Vector2(((float)rng.NextDouble() - 0.5f) * 22f, 35f + (float)rng.NextDouble() * 30f);
            float life = 1.2f + (float)rng.NextDouble() * 0.9f;
            float scale = 3f + (float)rng.NextDouble() * 3f;
            Color flake = rng.NextDouble() < 0.6 ? Color.White : Color.LightCyan;
            Add(AcquireParticle(pos, vel, life, flake, scale, particleTexture));
        }
    }

    /// <summary>
    /// The flag is raised for the whole spawn, and both exits below lower it again.
    /// </summary>
    public void SpawnTracerLine(Vector2 start, Vector2 end, Color color, int count = 24)
    {
        add3DBakedOffset = true;
        if (IsoGrid.IsometricEnabled)
        {
            start = IsoGrid.WorldToScreen(start.X, start.Y);
            end = IsoGrid.WorldToScreen(end.X, end.Y);
        }
        Vector2 line = end - start;
        float length = line.Length();
        // A degenerate line returns early, and the flag is lowered on this path as well.
        if (length < 1f)
        {
            add3DBakedOffset = false;
            return;
        }
        Vector2 direction = line / length;
        var rng = GameSession.GetInstance().random;
        for (int i = 0; i < count; i++)
        {
            // Positions run from start up to (count-1)/count of the line, so a count of zero
            // spawns nothing.
            float progress = (float)i / count;
            Vector2 offset = new Vector2(((float)rng.NextDouble() - 0.5f) * 3f,
                ((float)rng.NextDouble() - 0.5f) * 3f);
            bool hot = rng.NextDouble() < 0.25;
            float life = 0.10f + (float)rng.NextDouble() * 0.12f;
            float scale = hot ? 5.5f + (float)rng.NextDouble() * 2.5f : 3.5f + (float)rng.NextDouble() * 2f;
            // Every particle streaks along the line at 900 px/s; with 0.1–0.22 s of life, each
            // covers 90–198 px.
            Add(AcquireParticle(Vector2.Lerp(start, end, progress) + offset,
                direction * 900f, life, hot ? Color.White : color, scale, particleTexture));
        }
        add3DBakedOffset = false;
    }
}
