/*
 * A moving particle whose position advances by velocity times elapsed time and whose age counts
 * toward a fixed lifetime.
 */
using Microsoft.Xna.Framework;

namespace Hud;

class Particle
{
    public Vector2 Position;

    public float Size;

    public float Lifetime;

    public float Age;

    public Vector2 Velocity;

    public Color Tint;

    /// <summary>
    /// Goes from 1 at spawn to 0 at expiry; for example, lifetime 2 and age 0.5 give 0.75.
    /// </summary>
    public float RemainingFraction => 1f - Age / Lifetime;

    public bool IsExpired => Age >= Lifetime;

    public Particle(Vector2 position, float size, float lifetime, Vector2 velocity, Color tint)
    {
        Position = position;
        Size = size;
        Lifetime = lifetime;
        Age = 0f;
        Velocity = velocity;
        Tint = tint;
    }

    public void Advance(float delta)
    {
        Age += delta;
        Position += Velocity * delta;
    }
}
