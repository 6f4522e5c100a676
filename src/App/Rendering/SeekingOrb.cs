/*
 * Fires an orb that homes toward a point 150 units right of and below its owner Building's
 * position, and damages that building on arrival unless it is a spell caster. Update steers with a
 * 0.15 blend and snaps on arrival. It also keeps up to 14 world-space trail points and emits
 * sparkles on a timer. The orb expires after 5 seconds, or when the owner is null or has no
 * health. Draw renders the fading trail and then a pulsing layered core. To do this it converts
 * Position to screen space for the duration of the call and restores it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using Core;
using Effects2;
using Menus;

namespace App.Rendering
{
    internal partial class SeekingOrb
    {
        public Vector2 Position;
        private Vector2 direction;
        private readonly float speed;
        /// <summary>
        /// Holds world positions with the newest first; Update adds them and Draw converts each one
        /// to the screen.
        /// </summary>
        private readonly LinkedList<Vector2> trail;
        private readonly int attackerId;
        private bool expired;
        private readonly long ownerPuid;
        private readonly Building owner;
        private readonly Enemy attacker;

        private const int TrailLength = 14;
        private float trailTimer;
        private const float TrailInterval = 0.012f;
        private float lifetime;
        private const float SparkleInterval = 0.04f;
        private float sparkleTimer;
        private readonly bool spellCaster;

        public bool Expired => this.expired;

        public bool SpellCaster => this.spellCaster;

        public SeekingOrb(Vector2 texturePosition, Building owner, Enemy attacker, long ownerPuid, float speed = 600f, bool spellCaster = false)
        {
            this.lifetime = 5f;
            this.trail = new LinkedList<Vector2>();
            this.Position = texturePosition;
            this.owner = owner;
            this.attacker = attacker;
            this.attackerId = attacker != null ? attacker.Id : 0;
            this.ownerPuid = ownerPuid;
            this.speed = speed;
            this.spellCaster = spellCaster;

            // With no owner the target point is the orb itself, so the direction stays zero and
            // Update expires the orb on its first frame.
            Vector2 vector = this.TargetPosition() - this.Position;
            if (vector.LengthSquared() > 0.001f)
            {
                vector.Normalize();
            }
            this.direction = vector;

            try
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(this.Position, 10, new Color(190, 130, 255), 0.7f);
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(this.Position, 6, new Color(220, 170, 255), 1f);
            }
            catch { }
        }

        private Vector2 TargetPosition()
        {
            // The aim point is the owner's position offset by (150,150), not the owner's position
            // itself.
            return (this.owner != null) ? (this.owner.Position + new Vector2(150f, 150f)) : this.Position;
        }

        public void Update(GameTime gameTime)
        {
            if (this.expired)
            {
                return;
            }

            float num = (float)gameTime.ElapsedGameTime.TotalSeconds;
            this.lifetime -= num;
            
            // The lifetime starts at 5 seconds; an owner that is lost or destroyed also ends the
            // flight without an impact.
            if (this.lifetime <= 0f || this.owner == null || !this.owner.HasHealth())
            {
                this.expired = true;
                return;
            }

            Vector2 targetPos = this.TargetPosition();
            Vector2 direction = targetPos - this.Position;
            float distance = direction.Length();
            float distanceThisFrame = this.speed * num;

            // For example, speed 600 at 0.016 s gives a 9.6-unit step; anything closer than that
            // snaps to the target and impacts.
            if (distance <= distanceThisFrame)
            {
                this.Position = targetPos;
                this.Impact();
                return;
            }

            if (distance > 0.001f)
            {
                direction /= distance;
                // A weaker blend than ElementalBolt's 0.2. Heading (1,0) with the target straight
                // up becomes (1,0.15) normalized, a turn of about 8.5° per frame.
                this.direction = Vector2.Normalize(this.direction + direction * 0.15f);
            }
            this.Position += this.direction * distanceThisFrame;

            // Save trail position
            this.trailTimer += num;
            if (this.trailTimer >= TrailInterval)
            {
                // The timer resets to 0 rather than subtracting the interval, so at most one point
                // is added per frame. At 60 fps (0.0167 s frames), that is one point every frame.
                this.trailTimer = 0f;
                this.trail.AddFirst(this.Position);
                // The oldest points are dropped from the back to keep at most 14.
                while (this.trail.Count > TrailLength)
                {
                    this.trail.RemoveLast();
                }
            }

            // Emit small purple sparkles along the path periodically
            this.sparkleTimer += num;
            if (this.sparkleTimer >= SparkleInterval)
            {
                this.sparkleTimer = 0f;
                try
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnParticles(this.Position, 1, new Color(200, 140, 255), 0.5f);
                }
                catch { }
            }
        }

        private void Impact()
        {
            // Marked expired before the owner check, so an impact on a dead owner still ends the
            // orb.
            this.expired = true;
            
            if (this.owner == null || !this.owner.HasHealth())
            {
                return;
            }

            var network = GameSession.GetInstance()?.ActiveDialog;
            // Spell-caster orbs deal no damage and heal no one; they only spawn the burst.
            if (!SpellCaster)
            {
                // Only offline play or the host applies damage and healing.
                if (network == null || network.IsHost)
                {
                    try
                    {
                        this.owner.TakeDamage(this.ownerPuid, this.attacker);
                        this.attacker?.ApplyHealing(this.ownerPuid);
                    }
                    catch { }
                }
            }

            try
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(this.Position, 12, new Color(180, 100, 255), 0.9f);
            }
            catch { }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            if (this.expired)
            {
                return;
            }

            var cache = GameSession.GetInstance()?.textures;
            if (cache == null)
            {
                return;
            }

            Texture2D texture = cache.GetTexture282() ?? cache.GetTexture01();
            if (texture == null)
            {
                return;
            }

            // Position is overwritten with screen coordinates for the main-orb math below and put
            // back at the end of Draw. This keeps Update working in world space.
            Vector2 originalTexturePosition = this.Position;
            if (IsoGrid.IsometricEnabled)
            {
                this.Position = IsoGrid.WorldToScreen(originalTexturePosition.X, originalTexturePosition.Y);
            }

            // Draw fading trail first
            int histIndex = 0;
            int histCount = this.trail.Count;
            foreach (Vector2 pos in this.trail)
            {
                // t runs from 1 for the newest point down toward 0. With 14 points, index 7 gives
                // t = 0.5, alpha 0.275 and size (int)(13 + 6) = 19.
                float t = 1f - (float)histIndex / Math.Max(1, histCount);
                float alpha = t * 0.55f;
                int size = (int)(26f * t + 6f);
                Vector2 drawPos = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(pos.X, pos.Y) : pos;
                Rectangle rect = new Rectangle((int)(drawPos.X - size / 2f), (int)(drawPos.Y - size / 2f), size, size);
                // The glow square extends 4 pixels past the trail square on each side.
                Rectangle glow = new Rectangle(rect.X - 4, rect.Y - 4, rect.Width + 8, rect.Height + 8);
                spriteBatch.Draw(texture, glow, new Color(138, 43, 226) * alpha * 0.45f);
                spriteBatch.Draw(texture, rect, new Color(200, 140, 255) * alpha);
                histIndex++;
            }

            // Draw main projectile with layered glows
            Rectangle mainRect = new Rectangle((int)(this.Position.X - 14f), (int)(this.Position.Y - 14f), 28, 28);
            // Pulse swings between 0.7 and 1.0 at 12 radians per second of elapsed game time,
            // about 1.9 Hz; it is 1 when the session is missing.
            float pulse = 0.85f + 0.15f * (float)Math.Sin((GameSession.GetInstance()?.GetElapsedTime().TotalSeconds ?? 0.0) * 12.0);
            Rectangle outerGlow = new Rectangle(mainRect.X - 10, mainRect.Y - 10, mainRect.Width + 20, mainRect.Height + 20);
            spriteBatch.Draw(texture, outerGlow, new Color(138, 43, 226) * 0.30f * pulse);
            Rectangle midGlow = new Rectangle(mainRect.X - 6, mainRect.Y - 6, mainRect.Width + 12, mainRect.Height + 12);
            spriteBatch.Draw(texture, midGlow, new Color(138, 43, 226) * 0.55f);
            spriteBatch.Draw(texture, mainRect, new Color(220, 170, 255));
            // An 8-pixel inset leaves a 12×12 white center inside the 28×28 orb.
            Rectangle core = new Rectangle(mainRect.X + 8, mainRect.Y + 8, mainRect.Width - 16, mainRect.Height - 16);
            spriteBatch.Draw(texture, core, Color.White * 0.9f);

            this.Position = originalTexturePosition;
        }
    }
}
