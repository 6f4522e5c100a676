/*
 * Moves and fades one sprite particle. Reset sets every motion and look setting, and the
 * constructor calls it. Update advances the particle by the frame's elapsed seconds with drag and
 * gravity. In 3D mode it maps Position3D to Position through IsoProjection.A. Draw fades the tint
 * as life runs out and can stretch the sprite along its velocity.
 */
using System;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

internal class Particle
{
	public Particle(Vector2 position, Vector2 velocity, float life, Color tint, float size, Texture2D texture)
	{
		this.Reset(position, velocity, life, tint, size, texture);
	}

	public Texture2D Texture
	{
		get
		{
			return this.texture;
		}
	}

	public bool IsDead
	{
		get
		{
			return this.Life <= 0f;
		}
	}

	public void Reset(Vector2 position, Vector2 velocity, float life, Color tint, float size, Texture2D texture)
	{
		this.Position = position;
		this.Velocity = velocity;
		this.Life = life;
		this.MaxLife = life;
		this.Tint = tint;
		this.Size = size;
		this.texture = texture;
		this.IsHidden = false;
		this.Scale = 1f;
		this.Drag = 0f;
		this.Gravity = 0f;
		this.Stretch = 0f;
		this.Uses3D = false;
	}

	public virtual void Update(GameTime gameTime)
	{
		float num = (float)gameTime.ElapsedGameTime.TotalSeconds;
		if (this.Drag > 0f)
		{
			// Exponential decay keeps drag independent of frame rate: Drag 2 over 0.5 s scales
			// velocity by e^-1, about 0.37.
			float num2 = MathF.Exp(-this.Drag * num);
			this.Velocity *= num2;
			this.Velocity3D *= num2;
		}
		if (this.Gravity != 0f)
		{
			this.Velocity.Y = this.Velocity.Y + this.Gravity * num;
			// In 3D, Y points up, so gravity is subtracted and scaled by 1/Weight.
			this.Velocity3D.Y = this.Velocity3D.Y - this.Gravity / this.Weight * num;
		}
		if (this.Uses3D)
		{
			this.Position3D += this.Velocity3D * num;
			// On reaching the ground plane, Y is clamped to 0 and the particle bounces up at 20%
			// of its impact speed.
			if (this.Position3D.Y < 0f)
			{
				this.Position3D.Y = 0f;
				this.Velocity3D.Y = Math.Abs(this.Velocity3D.Y) * 0.2f;
			}
			this.Position = IsoProjection.A(this.Position3D.X, this.Position3D.Z, this.Position3D.Y);
		}
		else
		{
			this.Position += this.Velocity * num;
		}
		this.Life -= num;
	}

	public void Draw(SpriteBatch spriteBatch)
	{
		// The fade factor is the fraction of life left, clamped to 0..1: Life 0.25 of MaxLife 1
		// gives a tint at quarter strength.
		float num = MathHelper.Clamp(this.Life / this.MaxLife, 0f, 1f);
		Color color = this.Tint * num;
		Vector2 vector = new Vector2((float)this.texture.Width / 2f, (float)this.texture.Height / 2f);
		if (this.Stretch > 0f)
		{
			float num2 = this.Velocity.Length();
			if (num2 > 1f)
			{
				float rotation = MathF.Atan2(this.Velocity.Y, this.Velocity.X);
				// Length grows with speed times Stretch. Width shrinks from Size toward 45% of it
				// as life runs out, never below 1.
				Vector2 scale = new Vector2(this.Size + num2 * this.Stretch, Math.Max(1f, this.Size * (0.45f + 0.55f * num)));
				spriteBatch.Draw(this.texture, this.Position, null, color, rotation, vector, scale, SpriteEffects.None, 0f);
				return;
			}
		}
		spriteBatch.Draw(this.texture, this.Position, null, color, 0f, vector, this.Size, SpriteEffects.None, 0f);
	}

	public Vector2 Position;

	public Vector2 Velocity;

	public float Life;

	public float MaxLife;

	public Color Tint;

	public float Size;

	private Texture2D texture;

	public bool IsHidden;

	public float Scale = 1f;

	public float Gravity;

	public float Spin;

	public float Drag;

	public float Stretch;

	public float Weight = 1f;

	public bool Uses3D;

	public Vector3 Position3D;

	public Vector3 Velocity3D;
}
