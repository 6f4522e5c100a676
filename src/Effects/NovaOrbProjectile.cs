using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Rendering;
using Core;
using Effects2;

namespace Effects
{
    /// <summary>
    /// Star orb projectile
    /// Flies straight forward, damages enemies it overlaps and bursts into a nova at the end of its range
    /// </summary>
    internal class NovaOrbProjectile : Projectile
    {
        /// <summary>
        /// Advances at three times real time and drives every pulse and orbit below. Rotation is
        /// tracked separately in _rotation.
        /// </summary>
        private float _time;
        private float _rotation;
        private float _particleTimer;
        private const float PARTICLE_SPAWN_INTERVAL = 0.02f;

        // Auxiliary effect timer - spawn auxiliary effects every 0.05 seconds
        private float _auxiliaryEffectTimer;
        private const float AUXILIARY_EFFECT_INTERVAL = 0.05f;

        // Additional burst effect timer - every 0.25 seconds show burst effects around projectile
        private float _burstEffectTimer;
        private const float BURST_EFFECT_INTERVAL = 0.25f;

        // Damage cooldown timer
        private float _damageTimer;
        /// <summary>
        /// At 60 frames per second (dt about 0.0167 s) the cooldown is reached about every 9 to 10
        /// frames.
        /// </summary>
        private const float DAMAGE_COOLDOWN = 0.15f;

        // Star texture
        private Microsoft.Xna.Framework.Graphics.Texture2D _starTexture;
        
        // Star size scale
        private float _starScale = 80f;

        public NovaOrbProjectile(
            Vector2 startPosition,
            Vector2 direction,
            float damage,
            float speed,
            long bulletID,
            Microsoft.Xna.Framework.Graphics.Texture2D texture,
            Building philosophy)
            : base(startPosition, direction, damage, speed, bulletID, texture, philosophy)
        {
            // Load star texture
            _starTexture = GameSession.GetInstance().textures.GetTexture01();
            
            Target = true;

            BeamIgnoresWalls = true;
        }

        /// <summary>
        /// Returns true when the projectile should be removed, which happens only after the nova
        /// burst.
        /// </summary>
        public override bool Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> spatialGrid)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            _time += dt * 3f;

            // Update star rotation
            _rotation += dt * 4f;

            // Update damage cooldown timer
            _damageTimer += dt;

            // Movement is left to the base class when any of these is set
            if (TargetBuilding != null || TargetSeeker != null || TargetCaster != null || TargetHero != null)
            {
                // Trail effects keep spawning on this path so the orb stays visible. Overlap
                // damage and the range check happen only on the straight-flight path below.
                SpawnFlashParticles(dt);
                SpawnAuxiliaryEffects(dt);
                SpawnBurstEffects(dt);
                return base.Update(gameTime, enemies, spatialGrid);
            }

            // Lower the projectile towards the ground
            if (HeightOffset > 0f)
            {
                // Sinks at 200 units per second, so an offset of 40 reaches the ground in 0.2 s.
                // Max keeps it from going negative.
                HeightOffset = Math.Max(0f, HeightOffset - 200f * dt);
            }

            // Move forward
            float step = Speed * dt;
            Position += Direction * step;
            DistanceTravelled += step;

            SpawnFlashParticles(dt);
            SpawnAuxiliaryEffects(dt);
            SpawnBurstEffects(dt);

            // Taken after the move so overlap is tested at this frame's position.
            Rectangle starBounds = GetHitBounds();
            // Sampled once before the loop so every enemy overlapping this frame can be hit, not
            // only the first one.
            bool canDamage = _damageTimer >= DAMAGE_COOLDOWN;

            foreach (var enemy in enemies)
            {
                if (!enemy.IsAlive()) continue;

                // Condition: star bounds intersect with enemy bounds
                if (starBounds.Intersects(enemy.GetBounds()))
                {
                    // Only damage is gated by the cooldown. The cosmetic hit effect below can fire
                    // on any overlapping frame.
                    if (canDamage && !Piercing)
                    {
                        ApplyHit(enemy, Tint);
                    }

                    // Enemy hit effect (cosmetic only)
                    if (GameSession.GetInstance().random.NextDouble() < 0.3f)
                    {
                        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(enemy.Position + new Vector2(0f, -20f), 6, _starColors[GameSession.GetInstance().random.Next(_starColors.Length)], 0.4f);
                    }
                }
            }

            // Reset whenever the cooldown allowed damage, even if nothing overlapped. The damage
            // window therefore ticks every 0.15 s regardless of hits.
            if (canDamage)
            {
                // Reset damage timer
                _damageTimer = 0;
            }

            // End of range reached: burst and remove projectile
            if (DistanceTravelled >= Range)
            {
                // Bursts at the final position before the projectile is removed.
                Explode(enemies);
                return true; // Remove projectile
            }

            return false;
        }

        /// <summary>
        /// Nova burst at the end of the flight, damaging enemies in its radius
        /// </summary>
        private void Explode(List<Enemy> enemies)
        {
            // TurnRate() is the burst radius here. The second pulse uses 70% of it.
            GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, TurnRate, Color.White, 120, 600f, 80, 2f);
            GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, TurnRate * 0.7f, new Color(150, 180, 255), 80, 400f, 40, 1.5f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 60, Color.White, 2.5f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 40, new Color(150, 180, 255), 2f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 30, new Color(255, 200, 150), 1.8f);
            GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, TurnRate, Color.White, 1.5f);
            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 25, Color.White, 1.2f);

            // Every live enemy inside the radius is hit once by the burst, independent of the
            // flight cooldown.
            if (!Piercing)
            {
                foreach (var enemy in enemies)
                {
                    // Uses the enemy's Position point and a circular radius, while in-flight hits test
                    // GetBounds() bounds against a square.
                    if (enemy.IsAlive() && Vector2.Distance(enemy.Position, Position) <= TurnRate)
                    {
                        ApplyHit(enemy, Tint);
                    }
                }
            }

            PlayImpactSound();
        }

        /// <summary>
        /// Spawn flash particles behind the star
        /// </summary>
        private void SpawnFlashParticles(float dt)
        {
            _particleTimer += dt;
            if (_particleTimer >= PARTICLE_SPAWN_INTERVAL)
            {
                // Reset to zero rather than subtracting, so leftover time is dropped and at most
                // one batch spawns per frame.
                _particleTimer = 0;
                Random rng = GameSession.GetInstance().random;
                for (int i = 0; i < 3; i++)
                {
                    Vector2 side = new Vector2(-Direction.Y, Direction.X);
                    // The offset lies in [-50, 50) across the flight line. Particles start 60
                    // units behind the orb.
                    float sideOffset = (float)(rng.NextDouble() - 0.5) * 100f;
                    Vector2 particlePos = Position - Direction * 60f + side * sideOffset;

                    Color sparkleColor = _starColors[rng.Next(_starColors.Length)] * 0.8f;

                    GameSession.GetInstance().GetParticleSystem()
                              .SpawnExplosionParticles(particlePos, 4, sparkleColor, 0.5f);
                }
            }
        }

        /// <summary>
        /// Spawn rising particles around the star
        /// </summary>
        private void SpawnAuxiliaryEffects(float dt)
        {
            _auxiliaryEffectTimer += dt;
            if (_auxiliaryEffectTimer >= AUXILIARY_EFFECT_INTERVAL)
            {
                _auxiliaryEffectTimer = 0;
                Random rng = GameSession.GetInstance().random;
                // The spawn distance oscillates between 20 and 60 units from the orb.
                float particleAngle = _rotation * 2f + (float)(rng.NextDouble() * MathHelper.TwoPi);
                float distance = 40f + (float)Math.Sin(_time * 2f) * 20f;
                Vector2 particlePos = Position + new Vector2(
                    (float)Math.Cos(particleAngle) * distance,
                    (float)Math.Sin(particleAngle) * distance
                );
                Color particleColor = _starColors[rng.Next(_starColors.Length)];
                GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(particlePos, 2, particleColor, 0.4f, 1f);
            }
        }

        /// <summary>
        /// Spawn a pulse and burst particles around the star
        /// </summary>
        private void SpawnBurstEffects(float dt)
        {
            _burstEffectTimer += dt;
            if (_burstEffectTimer >= BURST_EFFECT_INTERVAL)
            {
                _burstEffectTimer = 0;
                Random rng = GameSession.GetInstance().random;
                Color pulseColor = _starColors[rng.Next(_starColors.Length)];
                GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, 120f, pulseColor, 24, 200f, 12, 0.6f);

                for (int i = 0; i < 4; i++)
                {
                    // Four points 90° apart on a 50-unit circle that turns with the orb.
                    float burstAngle = i * MathHelper.PiOver2 + _rotation;
                    Vector2 burstPos = Position + new Vector2(
                        (float)Math.Cos(burstAngle) * 50f,
                        (float)Math.Sin(burstAngle) * 50f
                    );
                    Color burstColor = _starColors[rng.Next(_starColors.Length)];
                    GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(burstPos, 8, burstColor, 0.8f);
                }

                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 15, Color.White, 0.6f);
            }
        }

        /// <summary>
        /// Square hit area around the star
        /// </summary>
        private Rectangle GetHitBounds()
        {
            // A 180-unit square centered on the orb. Position (500, 300) gives Rectangle(410, 210,
            // 180, 180).
            int size = 180;
            return new Rectangle((int)(Position.X - size / 2), (int)(Position.Y - size / 2), size, size);
        }

        /// <summary>
        /// Particle-renderer description of the star (larger star size)
        /// </summary>
        internal override Body BuildInfo()
        {
            Body data = base.BuildInfo();
            data.Owner = Shape.F;
            data.mva = _starScale * 1.1f; // Star is larger
            data.Rotation = 70f;
            return data;
        }

        /// <summary>
        /// Star colors: Snow white/light blue crystal
        /// </summary>
        private static readonly Microsoft.Xna.Framework.Color[] _starColors = new[]
        {
            new Color(255, 255, 255),  // Pure white center
            new Color(200, 220, 255),  // Light white blue
            new Color(150, 180, 255),  // Ice blue
            new Color(100, 150, 255),  // Light blue
            new Color(180, 150, 255),  // Light purple
            new Color(255, 200, 150),  // Warm gold mix
        };

        /// <summary>
        /// Draw star projectile, only while it is over a floor tile
        /// </summary>
        public override void Draw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            // External projector: hand the star to the particle renderer
            if (IsoGrid.ExternalProjectorEnabled)
            {
                // This path returns before the floor-tile check and the height lift, so both are
                // left to the particle renderer.
                Body data = BuildInfo();
                ParticleRenderer.Emit(in data);
                return;
            }
            TileMap flag = GameSession.GetInstance().Grid;
            if (flag == null)
                return;
            // The cast truncates toward zero, so positions between -width and 0 map to tile 0 and
            // pass the bounds check.
            int width = flag.GetTileSize();
            Point pt = new Point(
                (int)(Position.X / width),
                (int)(Position.Y / width)
            );

            // If position is not on a floor tile or out of bounds, don't draw
            if (pt.X < 0 || pt.Y < 0 || pt.X >= flag.kam.GetLength(0) || pt.Y >= flag.kam.GetLength(1))
                return;
            // Only TileKind.B tiles count as floor for drawing.
            if (flag.kam[pt.X, pt.Y] != TileKind.B)
                return;

            // Draw at the screen position, restore the world position afterwards
            Vector2 vector = Position;
            if (IsoGrid.IsometricEnabled)
            {
                Position = IsoGrid.WorldToScreen(vector.X, vector.Y);
            }

            // Lift by height offset
            if (HeightOffset != 0f)
            {
                // Applied after the isometric projection, so the lift is in screen space.
                Position.Y -= HeightOffset;
            }

            DrawStar(spriteBatch);
            Position = vector;
        }

        /// <summary>
        /// Draw star effect
        /// </summary>
        private void DrawStar(SpriteBatch spriteBatch)
        {
            // pulse stays in 0.8..1.2, so size ranges from 64 to 96 with the default scale of 80.
            float pulse = 1 + (float)Math.Sin(_time * 1.0f) * 0.2f;
            float size = _starScale * pulse;
            Vector2 center = new Vector2(_starTexture.Width / 2f, _starTexture.Height / 2f);

            // 1. Outer glow layer (outer side, multiple layer gradient)
            for (int layer = 5; layer >= 0; layer--)
            {
                // Layer 5 is 0.85 × size and layer 0 is 1.6 × size. The small layers are drawn
                // first, and the largest and faintest (opacity 0.1) is drawn last.
                float layerSize = size * (1.6f - layer * 0.15f);
                float opacity = 0.1f + layer * 0.04f;
                float rotation = _rotation * (1 + layer * 0.2f);
                // layer % 6 uses each of the six colours exactly once across layers 0..5.
                Color layerColor = _starColors[layer % _starColors.Length] * opacity;
                
                // Draw glow layer
                spriteBatch.Draw(_starTexture, Position, null, layerColor, rotation, center, layerSize, SpriteEffects.None, 0f);
                
                // Add reverse rotation glow
                spriteBatch.Draw(_starTexture, Position, null, layerColor * 0.5f, -rotation, center, layerSize * 0.95f, SpriteEffects.None, 0f);
            }

            // 2. 8 directional glow particles (around star)
            int starPoints = 8;
            for (int i = 0; i < starPoints; i++)
            {
                float pointAngle = _rotation * 2 + (i * MathHelper.TwoPi / starPoints);
                float glowIntensity = 1f + (float)Math.Sin(_time * 3f + i * 0.8f) * 0.3f;
                Color glowColor = _starColors[i % _starColors.Length] * 0.7f;
                
                // Draw single glow point near each point
                for (int pointLayer = 0; pointLayer < 3; pointLayer++)
                {
                    // The three points sit at 0.4, 0.65 and 0.9 × size, scaled by an intensity in
                    // 0.7..1.3.
                    float pointDistance = size * (0.4f + pointLayer * 0.25f) * glowIntensity;
                    Vector2 pointPos = Position + new Vector2(
                        (float)Math.Cos(pointAngle) * pointDistance,
                        (float)Math.Sin(pointAngle) * pointDistance
                    );
                    float pointSize = (15f - pointLayer * 3f) * glowIntensity;
                    
                    spriteBatch.Draw(_starTexture, pointPos, null, glowColor * (1f - pointLayer * 0.2f), pointAngle, center, pointSize, SpriteEffects.None, 0f);
                }
            }

            // 3. Multiple rotating polygon outlines
            for (int polygon = 4; polygon >= 0; polygon--)
            {
                float polygonSize = size * (0.7f - polygon * 0.1f);
                // Even polygons turn one way and odd ones the other. Polygon 0 is the smallest
                // (0.7 × size) and the fastest (2.5 × rotation).
                float polygonRotation = _rotation * (2.5f - polygon * 0.4f) * (polygon % 2 == 0 ? 1 : -1);
                float polygonPulse = 1f + (float)Math.Sin(_time * 2f + polygon) * 0.15f;
                
                // Polygon stroke color (brighter inside)
                Color polygonColor = polygon == 0 
                    ? new Color(255, 255, 255) // Innermost white
                    : _starColors[polygon % _starColors.Length] * (0.5f + polygon * 0.1f);
                
                spriteBatch.Draw(_starTexture, Position, null, polygonColor, polygonRotation, center, polygonSize * polygonPulse, SpriteEffects.None, 0f);
            }

            // 4. Central bright core (most important)
            float coreSize = size * 0.35f;
            // corePulse ranges from 0.6 to 1.4.
            float corePulse = 1f + (float)Math.Sin(_time * 5f) * 0.4f;
            
            // Core outer glow
            spriteBatch.Draw(_starTexture, Position, null, new Color(255, 255, 255), _rotation * 3, center, coreSize * corePulse, SpriteEffects.None, 0f);
            
            // Core inner bright layer
            spriteBatch.Draw(_starTexture, Position, null, new Color(220, 240, 255) * 0.9f, -_rotation * 4, center, coreSize * corePulse * 0.7f, SpriteEffects.None, 0f);
            
            // 5. Spokes from center to edge (extending outward)
            int spokes = 12;
            for (int i = 0; i < spokes; i++)
            {
                float spokeAngle = _rotation * 2.5f + (i * MathHelper.TwoPi / spokes);
                float spokePulse = 1f + (float)Math.Sin(_time * 2f + i * 0.5f) * 0.2f;
                float spokeLength = size * 0.85f * spokePulse;
                
                Vector2 spokeEnd = Position + new Vector2(
                    (float)Math.Cos(spokeAngle) * spokeLength,
                    (float)Math.Sin(spokeAngle) * spokeLength
                );
                
                Color spokeColor = _starColors[i % _starColors.Length];
                // Used as the sprite scale and ranges from 6 to 14.
                float spokeWidth = 10f + (float)Math.Sin(_time * 4f + i) * 4f;
                
                spriteBatch.Draw(_starTexture, spokeEnd, null, spokeColor, spokeAngle * 2f, center, spokeWidth, SpriteEffects.None, 0f);
            }
            
            // 6. Six light points around the core, 60° apart
            int rays = 6;
            for (int i = 0; i < rays; i++)
            {
                // The negative rotation makes these points counter-rotate against the spokes.
                float rayAngle = -_rotation * 4 + (i * MathHelper.TwoPi / rays);
                float rayStartDistance = size * 0.45f;
                Vector2 rayStart = Position + new Vector2(
                    (float)Math.Cos(rayAngle) * rayStartDistance,
                    (float)Math.Sin(rayAngle) * rayStartDistance
                );
                float rayWidth = 6f + (float)Math.Sin(_time * 5f + i) * 2f;
                
                // Cross light point color (white)
                spriteBatch.Draw(_starTexture, rayStart, null, Color.White * 0.9f, rayAngle, center, rayWidth, SpriteEffects.None, 0f);
            }
        }
    }
}
