/*
 * A sprite that moves each frame and fades as its remaining life runs down, either drifting in
 * screen space or moving in world space and being projected onto the screen. Update advances
 * position and life, Draw uses the life fraction as opacity, and IsDead tells the owner when to
 * drop or reuse it.
 */
using System;
using App.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

/// <summary>Fading sprite particle, moving on screen or in 3D world space.</summary>
internal class Particle
{
    public Vector2 Position;
    public Vector2 Velocity;
    public float Life;
    public float MaxLife;
    public Color Tint;
    public float Scale;
    private Texture2D _texture;
    public bool IsSpawned;
    public bool UseGravity;
    public Vector3 Position3D;
    public Vector3 Velocity3D;
    public float Depth;

    public Texture2D Texture => _texture;

    public float Alpha = 1f;
    public float Intensity = 1f;

    public Particle(Vector2 pos, Vector2 vel, float lifetime, Color tint, float scale, Texture2D texture)
    {
        Initialize(pos, vel, lifetime, tint, scale, texture);
    }

    /// <summary>
    /// Resets the particle for reuse, but Position3D, Velocity3D, Depth and Intensity keep their
    /// earlier values.
    /// </summary>
    public void Initialize(Vector2 pos, Vector2 vel, float lifetime, Color tint, float scale, Texture2D texture)
    {
        Position = pos;
        Velocity = vel;
        Life = lifetime;
        MaxLife = lifetime;
        Tint = tint;
        Scale = scale;
        _texture = texture;
        IsSpawned = false;
        Alpha = 1f;
        UseGravity = false;
    }

    public virtual void Update(GameTime gameTime)
    {
        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (UseGravity)
        {
            Position3D += Velocity3D * dt;
            // Floor bounce: a Velocity3D.Y of -10 at impact becomes an upward 2, keeping 20% of
            // the speed.
            if (Position3D.Y < 0f)
            {
                Position3D.Y = 0f;
                Velocity3D.Y = Math.Abs(Velocity3D.Y) * 0.2f;
            }
            // World Z is passed as the second argument and height Y as the third.
            Position = OrbitCamera.WorldToScreen(Position3D.X, Position3D.Z, Position3D.Y);
        }
        else
        {
            Position += Velocity * dt;
        }
        Life -= dt;
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        // Fades linearly: Life 0.5 with MaxLife 2 draws at 25% opacity, and the clamp holds
        // overdue particles at zero.
        float alpha = MathHelper.Clamp(Life / MaxLife, 0f, 1f);
        Color drawCol = Tint * alpha;
        Vector2 origin = new Vector2(_texture.Width / 2f, _texture.Height / 2f);
        spriteBatch.Draw(_texture, Position, null, drawCol, 0f, origin, Scale, SpriteEffects.None, 0f);
    }

    public bool IsDead => Life <= 0f;
}
