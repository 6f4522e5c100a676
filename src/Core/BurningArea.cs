/*
 * Models a timed circular area that runs a callback on each living enemy of the active level
 * inside its radius every Interval seconds, and requests a burning particle effect over the same
 * circle every half second. Update must be called each frame, and it counts down the lifetime and
 * both timers together.
 */
using System;

using App.Rendering;
using Effects2;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

internal class BurningArea
{
    public Vector2 Center;
    public float Radius, Remaining, Duration, Interval;
    private float tickTimer;
    public Color Tint;
    public Action<Enemy> OnTick;
    public Building Source;
    private float particleTimer;
    private const float ParticleInterval = 0.5f;

    public bool IsExpired => Remaining <= 0;

    public int SourceId = -1;

    public BurningArea(Vector2 center, float radius, float duration, float interval, Color tint, Action<Enemy> onTick, Building source = null)
    {
        Center = center;
        this.Radius = radius;
        this.Remaining = duration;
        this.Duration = duration;
        this.Interval = interval;
        // The first callback round waits a full Interval, whereas particleTimer starts at zero, so
        // particles appear on the first Update.
        this.tickTimer = interval;
        this.Tint = tint;
        this.OnTick = onTick;
        this.Source = source;
        this.SourceId = source != null ? source.Group : -1;
    }

    public void Update(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Remaining drops before the checks below, so the update that takes it to zero or below
        // still runs a tick round and spawns particles.
        Remaining -= elapsed;
        tickTimer -= elapsed;
        particleTimer -= elapsed;

        // Apply the tick callback every Interval seconds
        if (tickTimer <= 0 && OnTick != null)
        {
            // Resetting to Interval drops any overshoot. With Interval 1, a timer at 0.1 and a
            // 0.3-second frame, the timer lands at -0.2 and the next round comes a full second
            // later.
            tickTimer = Interval;

            EnemySpawner inst = GameSession.GetInstance().ActiveLevel;
            if (inst != null)
            {
                // Iterate over all mobs
                foreach (Enemy mob in inst.ActiveEnemies)
                {
                    if (mob != null)
                        if (mob.IsAlive())
                        {
                            // The inclusive squared test skips a square root; with Radius 3, an
                            // enemy exactly 3 units away is hit.
                            if (Vector2.DistanceSquared(mob.Position, this.Center) <= Radius * Radius)
                            {
                                OnTick(mob);
                            }
                        }
                }
            }
        }

        // Spawn burning particles within the area
        if (particleTimer <= 0)
        {
            particleTimer = 0.5f;
            ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
            if (particleSystem != null)
            {
                particleSystem.SpawnAOEBurningEffect(Center, Radius, Tint, 0.6f);
            }
        }
    }

    public void DrawArea(SpriteBatch spriteBatch)
    {
    }
}
