/*
 * Moves a glowing bolt toward either an Enemy or a Seeker, depending on which constructor built
 * it. Each frame it turns part of the way toward the target and moves one step. It hits once the
 * target is within that step, and sets done when its target is gone or its lifetime runs out. Only
 * an offline game or the host applies damage and healing; every peer spawns the particles. Draw
 * shows nothing once done, and lifts seeker bolts by a height that grows as they close in.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using Core;
using Effects2;
using Menus;

namespace App.Rendering
{
    internal class ElementalBolt
    {
        public Vector2 Position;
        private Vector2 direction;
        private readonly float speed;
        private float lifetime;
        private readonly long ownerPuid;
        private readonly Enemy target;
        private readonly Enemy attacker;
        private readonly ElementType element;
        private readonly Color color;
        private readonly bool isSpecial;

        public bool Done => this.done;
        private bool done;

        // Seeking a hovering target
        private readonly Seeker seekerTarget;
        private readonly float startDistance;
        private float height;

        /// <summary>
        /// If the target is null or sits at the start point, the direction stays a zero vector, and
        /// the first Update steers it from the live target position.
        /// </summary>
        public ElementalBolt(Vector2 startPosition, Enemy target, Enemy attacker, long ownerPuid, float speed, ElementType element, Color color, bool isSpecial = false)
        {
            this.isSpecial = isSpecial;
            this.Position = startPosition;
            this.target = target;
            this.attacker = attacker;
            this.ownerPuid = ownerPuid;
            this.speed = speed;
            this.element = element;
            this.color = color;
            this.lifetime = 4f; // Flight cap for safety
            var dir = (target != null ? target.Position : startPosition) - startPosition;
            if (dir.LengthSquared() > 0.001f) dir.Normalize();
            this.direction = dir;
        }

        // Constructor for a hovering target
        public ElementalBolt(Vector2 startPosition, Seeker target, Enemy attacker, long ownerPuid, float baseSpeed, ElementType element, Color color, bool isSpecial = false)
        {
            this.isSpecial = isSpecial;
            this.Position = startPosition;
            this.seekerTarget = target;
            this.attacker = attacker;
            this.ownerPuid = ownerPuid;
            this.speed = baseSpeed;
            this.element = element;
            this.color = color;
            this.lifetime = 4f; // Flight cap for safety
            Vector2 direction = (target != null ? target.Position : startPosition) - startPosition;
            // Clamped to at least 1 because UpdateSeeker divides by it to get the height ratio.
            this.startDistance = System.Math.Max(1f, direction.Length());
            if (direction.LengthSquared() > 0.001f) direction.Normalize();
            this.direction = direction;
        }

        public void Update(GameTime gameTime)
        {
            if (this.done)
            {
                return;
            }
            float num = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.lifetime -= num;
            // A seeker bolt never checks the enemy target; the lifetime check for this mode
            // happens inside UpdateSeeker.
            if (this.seekerTarget != null)
            {
                this.UpdateSeeker(num);
                return;
            }
            if (this.lifetime <= 0f || this.target == null || !this.target.IsAlive())
            {
                this.done = true;
                return;
            }
            Vector2 targetPosition = this.target.Position;
            Vector2 vector = targetPosition - this.Position;
            float num2 = vector.Length();
            // Step length for this frame; for example, speed 600 at 1/60 s gives 10 units.
            float num3 = this.speed * num;
            // If the target is within one step, the bolt snaps onto it, so it cannot overshoot and
            // circle.
            if (num2 <= num3)
            {
                this.Position = targetPosition;
                this.HitEnemy();
                return;
            }
            if (num2 > 0.001f)
            {
                vector /= num2;
                // Adds 20% of the unit vector to the target and renormalizes, so the bolt turns
                // gradually. For example, heading (1,0) with the target straight up gives (1,0.2),
                // about (0.98,0.20), which is roughly an 11° turn.
                this.direction = Vector2.Normalize(this.direction + vector * 0.2f);
            }
            this.Position += this.direction * num3;
            try
            {
                // Any exception from the particle system is swallowed, so the bolt keeps moving.
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(this.Position, 2, this.color, 0.3f);
            }
            catch { }
        }

        private void UpdateSeeker(float deltaTime)
        {
            if (this.lifetime <= 0f || !this.seekerTarget.IsAlive)
            {
                this.done = true;
                return;
            }

            Vector2 targetPosition = this.seekerTarget.Position;
            Vector2 vector = targetPosition - this.Position;
            float num2 = vector.Length();

            // Rise toward the target's height as the bolt closes in
            this.height = this.seekerTarget.VisualTop * MathHelper.Clamp(1f - num2 / this.startDistance, 0f, 1f);

            float step = this.speed * deltaTime;
            if (num2 <= step)
            {
                this.Position = targetPosition;
                this.height = this.seekerTarget.VisualTop;
                this.HitSeeker();
                return;
            }

            // num2 is greater than step, which is at least 0 here, so the division cannot be by
            // zero.
            vector /= num2;
            this.direction = Vector2.Normalize(this.direction + vector * 0.2f);
            this.Position += this.direction * step;
            try
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(this.Position, this.height), 2, this.color, 0.3f);
            }
            catch { }
        }

        private void HitSeeker()
        {
            // Done is set first so the bolt ends even if the target has already died.
            this.done = true;

            if (this.seekerTarget == null || !this.seekerTarget.IsAlive)
            return;

            var network = GameSession.GetInstance()?.ActiveDialog;
            // With no ActiveDialog (offline), or on the host, this peer applies damage and
            // healing; other peers only show the burst.
            if (network == null || network.IsHost)
            {
                // Unlike an enemy hit, this passes no element and does not trigger retaliation.
                try { this.seekerTarget.TakeHit(this.ownerPuid, (Building)null, this.isSpecial); this.attacker?.ApplyHealing(this.ownerPuid); } catch { }
            }

            try
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Projectile.ApplyHeightOffset(this.Position, this.height), 12, this.color, 0.9f);
            }
            catch { }
        }

        private void HitEnemy()
        {
            this.done = true;

            if (this.target == null || !this.target.IsAlive())
        return;

            var network = GameSession.GetInstance()?.ActiveDialog;
            if (network == null || network.IsHost)
            {
                try
                {
                // Applies the element hit, then heals the attacker, then lets the target retaliate
                // against the attacker.
                this.target.TakeHit(this.ownerPuid, this.element, (Building)null, false, null, 1f, this.isSpecial, this.attacker, false);
                    this.attacker?.ApplyHealing(this.ownerPuid);
                    this.target.Retaliate(this.attacker, this.ownerPuid);
                } catch { }
            }

            try
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(this.Position, 12, this.color, 0.9f);
            }
            catch { }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (this.done)
            {
                return;
            }

            var cache = GameSession.GetInstance()?.textures;
            // Falls back from GetTexture282 to GetTexture01 and draws nothing if both are null.
            var pixel = cache?.GetTexture282() ?? cache?.GetTexture01();
            if (pixel == null)
            {
                return;
            }

            Vector2 pos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(this.Position.X, this.Position.Y) : this.Position;
            // Height is only set in seeker mode, so enemy bolts draw at their plain position.
            pos.Y -= height; // Visual-only height shift

            // Rotates the sprite to face the current heading.
            float rotation = (float)Math.Atan2(this.direction.Y, this.direction.X);
            Vector2 origin = new Vector2(pixel.Width / 2f, pixel.Height / 2f);
            // Soft outer glow
            spriteBatch.Draw(pixel, pos, null, this.color * 0.4f, rotation, origin, 1.35f, SpriteEffects.None, 0f);
            // The core is drawn at full color and scale 0.9 over the 40%-alpha glow at scale 1.35.
            spriteBatch.Draw(pixel, pos, null, this.color, rotation, origin, 0.9f, SpriteEffects.None, 0f);
        }
    }
}
