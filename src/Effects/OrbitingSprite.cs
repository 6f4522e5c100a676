/*
 * Particle that reads its velocity as a heading and a speed rather than a vector, turning the
 * heading by turnRate each second so it moves along a circular arc. The constructor and
 * Reinitialize set the same state, so an existing instance can be restarted in place.
 */
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Effects;

// Particle whose heading turns at a steady rate, so it travels along a curve.
internal class OrbitingSprite : Particle
{
    private float angle;

    private float speed;

    private float turnRate;

    private float travelled;

    public OrbitingSprite(Vector2 pos, Vector2 vel, float life, Color color, float size, Texture2D texture, float turnRate)
        : base(pos, vel, life, color, size, texture)
    {
        // vel is not a velocity here: X is the starting heading in radians and Y is the speed.
        angle = vel.X;
        speed = vel.Y;
        this.turnRate = turnRate;
        travelled = 0f;
    }

    public void Reinitialize(Vector2 pos, Vector2 vel, float life, Color color, float size, Texture2D texture, float turnRate)
    {
        Initialize(pos, vel, life, color, size, texture);
        angle = vel.X;
        speed = vel.Y;
        this.turnRate = turnRate;
        travelled = 0f;
    }

    public override void Update(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        angle += turnRate * elapsed;
        travelled += speed * elapsed;
        if (UseGravity)
        {
            // In this branch the motion is in the 3D X/Z plane and the step is divided by
            // Intensity, with a floor of 0.05 so a zero Intensity cannot divide by zero; e.g.
            // speed 10 over 0.1 s with Intensity 0.5 gives a step of 2.
            float step = speed * elapsed / Math.Max(0.05f, Intensity);
            Position3D += new Vector3((float)Math.Cos(angle) * step, 0f, (float)Math.Sin(angle) * step);
            base.Update(gameTime);
            return;
        }
        Vector2 position = Position;
        Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * (speed * elapsed);
        Position = position + offset;
        base.Update(gameTime);
    }
}
