/*
 * Moves a piercing orb in a straight line each frame, hits creatures whose bounds overlap a fixed
 * square around it at a steady cadence, and, once its travelled distance reaches lifespan, runs a
 * radial burst and destroys itself. Update advances the shared clocks _visualTime and
 * _spiralAngle, which both the particle spawners and DrawOrb read, so the drawn orb and its
 * particles stay in phase. While a lock, pull, anchor or carrier target is set, only the effects
 * run here and the base class handles the rest. Damage is applied only when IsRemote() is false,
 * but particles spawn either way.
 */
using System;
using System.Collections.Generic;
using Boss;
using Game;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Projectiles
{
    /// <summary>
    /// A slow-traveling glowing orb. Every entity it passes through is hit at a steady
    /// rate, and when its lifespan runs out it bursts, hitting every entity within its radius.
    /// </summary>
    internal class NovaProjectile : Projectile
    {
        /// <summary>
        /// Seconds between trail batches. Each spawner resets its timer to zero rather than
        /// subtracting, so leftover time is dropped and at most one batch fires per frame.
        /// </summary>
        private const float TRAIL_INTERVAL = 0.02f;
        private const float ORBIT_INTERVAL = 0.05f;
        private const float PULSE_INTERVAL = 0.25f;
        /// <summary>
        /// Minimum seconds between damage passes over overlapping creatures.
        /// </summary>
        private const float COLLISION_DELAY = 0.15f;

        /// <summary>
        /// Six colours, picked at random for particles and cycled by index modulo six for drawn
        /// layers, so loops with more than six members repeat colours.
        /// </summary>
        private static readonly Color[] Palette =
        {
            new Color(255, 255, 255),
            new Color(200, 220, 255),
            new Color(150, 180, 255),
            new Color(100, 150, 255),
            new Color(180, 150, 255),
            new Color(255, 200, 150)
        };

        /// <summary>
        /// Animation clock running at three times real time; it feeds the orbit radius and every
        /// sine-based pulse in DrawOrb.
        /// </summary>
        private float _visualTime;
        /// <summary>
        /// Rotation in radians, advancing 4 per second; every rotating layer and burst position is
        /// a multiple of it.
        /// </summary>
        private float _spiralAngle;
        private float _trailTimer;
        private float _orbitTimer;
        private float _pulseTimer;
        /// <summary>
        /// Seconds since the last damage pass. It keeps advancing while the orb is held but is
        /// reset only on the free-travel path, so a pass is ready as soon as the orb is released.
        /// </summary>
        private float _impactTimer;
        private Texture2D _orbTexture;
        /// <summary>
        /// Nominal orb size in drawing units; breathing in DrawOrb scales it between 64 and 96.
        /// </summary>
        private float _baseSize = 80f;

        public NovaProjectile(Vector2 cords, Vector2 velocity, float speed, float lifespan, long OwnerID,
                              Texture2D spriteTexture, GameContext spriteEffect) :
            base(cords, velocity, speed, lifespan, OwnerID, spriteTexture, spriteEffect)
        {
            // Every layer in DrawOrb stamps this one texture, scaled and tinted.
            _orbTexture = MainGame.Instance().pixelTexture2.Get();
            SetPiercing(true);
            SetIgnoresTerrain(true);
        }

        public override bool Update(GameTime gameTime, List<Creature> entities, Dictionary<Point, Rectangle> stoneColliders)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // ── Visual animation ──
            _visualTime += deltaTime * 3.0f;
            _spiralAngle += deltaTime * 4.0f;
            _impactTimer += deltaTime;

            // ── Held by another behaviour: keep the effects running, let the base move it ──
            if (LockedTarget() != null || PullTarget() != null || AnchorTarget() != null || CarrierTarget() != null)
            {
                // Effects still spawn at the current position, but the base Update decides
                // movement and whether the projectile ends.
                SpawnTrail(deltaTime);
                SpawnOrbitParticles(deltaTime);
                SpawnPulse(deltaTime);
                return base.Update(gameTime, entities, stoneColliders);
            }

            // Height sinks by 200 units per second and stops at zero; Draw lifts the sprite by
            // this amount.
            if (elevation > 0)
                elevation = Math.Max(0, elevation - 200f * deltaTime);

            // ── Normal travel ──
            float distanceThisFrame = speed * deltaTime;
            // Velocity is scaled by speed times delta, and lifespan is compared with
            // distanceTraveled, so lifespan is a distance, not a time.
            position += velocity * distanceThisFrame;
            distanceTraveled += distanceThisFrame;

            SpawnTrail(deltaTime);
            SpawnOrbitParticles(deltaTime);
            SpawnPulse(deltaTime);

            // Overlap uses a 180-unit square, while the final burst uses the circular GetRadius().
            Rectangle orbBounds = GetHitBox();

            // Entities inside the orb are hit once per collision window.
            bool collisionReady = _impactTimer >= COLLISION_DELAY;

            foreach (Creature entity in entities)
            {
                if (!entity.HasHealth() || !orbBounds.Intersects(entity.GetBounds()))
                    continue;

                // Remote copies skip the damage but still run the particle roll below.
                if (collisionReady && !IsRemote())
                    HitEntity(entity, Owner());

                // A 30% roll per overlapping creature every frame, independent of the hit cadence.
                if (MainGame.Instance().Rng.NextDouble() < 0.3f)
                {
                    MainGame.Instance().Particles().SpawnExplosionParticles(
                        entity.Position + new Vector2(0f, -20f), 6,
                        Palette[MainGame.Instance().Rng.Next(Palette.Length)], 0.4f);
                }
            }

            // The timer resets whenever the window opens, even if nothing overlapped, so passes
            // land about every 0.15 s plus up to one frame of overshoot.
            if (collisionReady)
                _impactTimer = 0f;

            // ── Coalescing check ──
            if (distanceTraveled >= lifespan)
            {
                // Coalesce calls Destroy(), and Update returns true on the same frame.
                Coalesce(entities);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Final burst: large pulse and particle effects, then every entity within the
        /// radius is hit once before the orb is removed.
        /// </summary>
        private void Coalesce(List<Creature> entities)
        {
            // Two expanding pulses: full radius in white, then 70% of the radius in blue.
            MainGame.Instance().Particles().SpawnNovaPulse(position, GetRadius(), Color.White, 120, 600f, 80, 2f);
            MainGame.Instance().Particles().SpawnNovaPulse(position, GetRadius() * 0.7f, new Color(150, 180, 255), 80, 400f, 40, 1.5f);

            // Big coalesce burst
            MainGame.Instance().Particles().SpawnExplosionParticles(position, 60, Color.White, 2.5f);
            MainGame.Instance().Particles().SpawnExplosionParticles(position, 40, new Color(150, 180, 255), 2.0f);
            MainGame.Instance().Particles().SpawnExplosionParticles(position, 30, new Color(255, 200, 150), 1.8f);
            MainGame.Instance().Particles().SpawnAOEBurningEffect(position, GetRadius(), Color.White, 1.5f);

            MainGame.Instance().Particles().SpawnSpiralParticles(position, 25, Color.White, 1.2f);

            // Remote copies play the burst but skip damage. Distance is measured from
            // entity.Position, not from the bounds used during travel.
            if (!IsRemote())
            {
                foreach (Creature entity in entities)
                {
                    if (entity.HasHealth() && Vector2.Distance(entity.Position, position) <= GetRadius())
                        HitEntity(entity, Owner());
                }
            }

            Destroy();
        }

        private void SpawnTrail(float deltaTime)
        {
            // Every 0.02 s, three motes are placed 60 velocity-lengths behind the orb and offset
            // up to ±50 along the perpendicular of velocity.
            _trailTimer += deltaTime;
            if (_trailTimer < TRAIL_INTERVAL)
                return;

            _trailTimer = 0f;
            for (int i = 0; i < 3; i++)
            {
                Vector2 side = new Vector2(-velocity.Y, velocity.X);
                float lateral = (float)(MainGame.Instance().Rng.NextDouble() - 0.5) * 100f;
                Vector2 spawnPos = position - velocity * 60f + side * lateral;
                // Multiplying a Color by 0.8 scales all four channels, alpha included, so the mote
                // is both dimmer and more transparent.
                Color color = Palette[MainGame.Instance().Rng.Next(Palette.Length)] * 0.8f;
                MainGame.Instance().Particles().SpawnExplosionParticles(spawnPos, 4, color, 0.5f);
            }
        }

        private void SpawnOrbitParticles(float deltaTime)
        {
            _orbitTimer += deltaTime;
            if (_orbitTimer < ORBIT_INTERVAL)
                return;

            _orbitTimer = 0f;
            // Adding a random full turn makes the angle effectively random; the spiral term only
            // shifts it.
            float angle = _spiralAngle * 2f + (float)(MainGame.Instance().Rng.NextDouble() * MathHelper.TwoPi);
            // The radius swings between 20 and 60 around a mean of 40.
            float radius = 40f + (float)Math.Sin(_visualTime * 2f) * 20f;
            Vector2 spawnPos = position + new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
            Color color = Palette[MainGame.Instance().Rng.Next(Palette.Length)];
            MainGame.Instance().Particles().SpawnUpwardParticles(spawnPos, 2, color, 0.4f, 1f);
        }

        private void SpawnPulse(float deltaTime)
        {
            _pulseTimer += deltaTime;
            if (_pulseTimer < PULSE_INTERVAL)
                return;

            _pulseTimer = 0f;
            Color pulseColor = Palette[MainGame.Instance().Rng.Next(Palette.Length)];
            // Every 0.25 s this spawns a 120-radius pulse, then four bursts 90° apart on a 50-unit
            // circle that turns with _spiralAngle, then a white burst at the centre.
            MainGame.Instance().Particles().SpawnNovaPulse(position, 120f, pulseColor, 24, 200f, 12, 0.6f);

            for (int i = 0; i < 4; i++)
            {
                float angle = i * MathHelper.PiOver2 + _spiralAngle;
                Vector2 burstPos = position + new Vector2((float)Math.Cos(angle) * 50f, (float)Math.Sin(angle) * 50f);
                Color burstColor = Palette[MainGame.Instance().Rng.Next(Palette.Length)];
                MainGame.Instance().Particles().SpawnExplosionParticles(burstPos, 8, burstColor, 0.8f);
            }

            MainGame.Instance().Particles().SpawnExplosionParticles(position, 15, Color.White, 0.6f);
        }

        private Rectangle GetHitBox()
        {
            // size / 2 is integer 90 and the cast truncates toward zero, so position (100.7, 50.2)
            // gives a 180-square rectangle at (10, -39).
            int size = 180;
            return new Rectangle((int)(position.X - size / 2), (int)(position.Y - size / 2), size, size);
        }

        internal override ProjectileVisuals BuildVisuals()
        {
            ProjectileVisuals visuals = base.BuildVisuals();
            visuals.Kind = SpriteBlend.Nova;
            // Width is 88 (80 × 1.1). Breathing is not applied on this path.
            visuals.Width = _baseSize * 1.1f;
            visuals.Length = 70f;
            return visuals;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (Camera.UseBatchedRenderer)
            {
                // The batched renderer draws from BuildVisuals alone, so neither tile culling nor
                // the DrawOrb layers run.
                ProjectileVisuals visuals = BuildVisuals();
                ProjectileRenderer.Submit(in visuals);
                return;
            }

            DungeonMap map = MainGame.Instance().tileMap;
            if (map == null)
                return;

            int tileSize = map.TileSize();
            Point cell = new Point((int)(position.X / tileSize), (int)(position.Y / tileSize));
            // Culling uses the unprojected world position: an off-map cell, or one not marked
            // Tile.Visible, draws nothing.
            if (cell.X < 0 || cell.Y < 0 || cell.X >= map.Tiles2.GetLength(0) || cell.Y >= map.Tiles2.GetLength(1))
                return;
            if (map.Tiles2[cell.X, cell.Y] != Tile.Visible)
                return;

            // Draw at the projected, lifted position, then restore the world position.
            Vector2 worldPosition = position;
            if (Camera.IsIsometric)
                position = Camera.ToIsometric(worldPosition.X, worldPosition.Y);
            if (elevation != 0f)
                position.Y -= elevation;

            DrawOrb(spriteBatch);
            // This restore is needed because Update moves and hit-tests with position. Leaving the
            // screen value in place would displace the orb on the next frame.
            position = worldPosition;
        }

        private void DrawOrb(SpriteBatch spriteBatch)
        {
            // The breathing factor ranges from 0.8 to 1.2, so size runs from 64 to 96.
            float breathing = 1f + (float)Math.Sin(_visualTime) * 0.2f;
            float size = _baseSize * breathing;
            Vector2 origin = new Vector2(_orbTexture.Width / 2f, _orbTexture.Height / 2f);

            // Soft outer halo, largest layer first
            for (int layer = 5; layer >= 0; layer--)
            {
                // Layer 5 is drawn first at 0.85× size and alpha 0.3, and layer 0 last at 1.6×
                // size and alpha 0.1. Each layer is stamped twice, the second counter-rotated at
                // 95% scale and half strength.
                float haloScale = size * (1.6f - layer * 0.15f);
                float haloAlpha = 0.1f + layer * 0.04f;
                float haloRotation = _spiralAngle * (1f + layer * 0.2f);
                Color haloColor = Palette[layer % Palette.Length] * haloAlpha;
                spriteBatch.Draw(_orbTexture, position, null, haloColor, haloRotation, origin, haloScale, SpriteEffects.None, 0f);
                spriteBatch.Draw(_orbTexture, position, null, haloColor * 0.5f, -haloRotation, origin, haloScale * 0.95f, SpriteEffects.None, 0f);
            }

            // Spiral arms of three dots each
            const int armCount = 8;
            for (int arm = 0; arm < armCount; arm++)
            {
                // Eight arms 45° apart, turning at twice the spiral rate. armWave varies each
                // arm's reach and dot size by ±30%, with a per-arm phase.
                float armAngle = _spiralAngle * 2f + arm * MathHelper.TwoPi / armCount;
                float armWave = 1f + (float)Math.Sin(_visualTime * 3f + arm * 0.8f) * 0.3f;
                Color armColor = Palette[arm % Palette.Length] * 0.7f;
                for (int dot = 0; dot < 3; dot++)
                {
                    // Dots sit at 0.4, 0.65 and 0.9 of size, with sizes 15, 12 and 9 and strength
                    // 100%, 80% and 60% of the arm colour.
                    float dotDistance = size * (0.4f + dot * 0.25f) * armWave;
                    Vector2 dotPos = position + new Vector2((float)Math.Cos(armAngle) * dotDistance, (float)Math.Sin(armAngle) * dotDistance);
                    float dotSize = (15f - dot * 3f) * armWave;
                    spriteBatch.Draw(_orbTexture, dotPos, null, armColor * (1f - dot * 0.2f), armAngle, origin, dotSize, SpriteEffects.None, 0f);
                }
            }

            // Counter-rotating core rings
            for (int ring = 4; ring >= 0; ring--)
            {
                float ringScale = size * (0.7f - ring * 0.1f);
                // Even rings turn in the positive direction and odd rings the other way. Speed
                // falls from 2.5× for ring 0 to 0.9× for ring 4, while scale grows from 0.3× (ring
                // 4) to 0.7× (ring 0).
                float ringRotation = _spiralAngle * (2.5f - ring * 0.4f) * (ring % 2 == 0 ? 1 : -1);
                float ringPulse = 1f + (float)Math.Sin(_visualTime * 2f + ring) * 0.15f;
                // Ring 0 is pure white; ring 4, for example, uses Palette[4] at 0.9 strength.
                Color ringColor = ring == 0 ? Color.White : Palette[ring % Palette.Length] * (0.5f + ring * 0.1f);
                spriteBatch.Draw(_orbTexture, position, null, ringColor, ringRotation, origin, ringScale * ringPulse, SpriteEffects.None, 0f);
            }

            // Bright flickering core
            float coreSize = size * 0.35f;
            // Flicker spans 0.6 to 1.4. The second, smaller layer spins the opposite way at 4× the
            // spiral rate.
            float coreFlicker = 1f + (float)Math.Sin(_visualTime * 5f) * 0.4f;
            spriteBatch.Draw(_orbTexture, position, null, Color.White, _spiralAngle * 3f, origin, coreSize * coreFlicker, SpriteEffects.None, 0f);
            spriteBatch.Draw(_orbTexture, position, null, new Color(220, 240, 255) * 0.9f, -_spiralAngle * 4f, origin, coreSize * coreFlicker * 0.7f, SpriteEffects.None, 0f);

            // Outer ring of sparks
            const int sparkCount = 12;
            for (int spark = 0; spark < sparkCount; spark++)
            {
                // Twelve sparks 30° apart at 0.85× size, with distance varying ±20% and sizes from
                // 6 to 14; their colours run through the palette twice.
                float sparkAngle = _spiralAngle * 2.5f + spark * MathHelper.TwoPi / sparkCount;
                float sparkWave = 1f + (float)Math.Sin(_visualTime * 2f + spark * 0.5f) * 0.2f;
                float sparkDistance = size * 0.85f * sparkWave;
                Vector2 sparkPos = position + new Vector2((float)Math.Cos(sparkAngle) * sparkDistance, (float)Math.Sin(sparkAngle) * sparkDistance);
                Color sparkColor = Palette[spark % Palette.Length];
                float sparkSize = 10f + (float)Math.Sin(_visualTime * 4f + spark) * 4f;
                spriteBatch.Draw(_orbTexture, sparkPos, null, sparkColor, sparkAngle * 2f, origin, sparkSize, SpriteEffects.None, 0f);
            }

            // Inner ring of white motes
            const int moteCount = 6;
            for (int mote = 0; mote < moteCount; mote++)
            {
                // Motes orbit against the spiral at 4× its rate, at a fixed 0.45× size, with sizes
                // between 4 and 8.
                float moteAngle = -_spiralAngle * 4f + mote * MathHelper.TwoPi / moteCount;
                float moteDistance = size * 0.45f;
                Vector2 motePos = position + new Vector2((float)Math.Cos(moteAngle) * moteDistance, (float)Math.Sin(moteAngle) * moteDistance);
                float moteSize = 6f + (float)Math.Sin(_visualTime * 5f + mote) * 2f;
                spriteBatch.Draw(_orbTexture, motePos, null, Color.White * 0.9f, moteAngle, origin, moteSize, SpriteEffects.None, 0f);
            }
        }
    }
}
