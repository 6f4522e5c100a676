using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Menus;

namespace Effects
{

    // Projectile that accelerates and steers toward its target
    internal class HomingProjectile : Projectile
    {
        public Enemy Target { get; private set; }
        public float TurnRate { get; set; } = 8f; // Homing turn speed (radians per second)
        public float TrackingEnd { get; set; } = 5f; // Time after which homing stops (seconds)
        public bool RetargetOnLoss { get; set; } = true; // Can find new target after loss
        public float SeekRange { get; set; } = 600f; // Search radius for a new target (pixels)
        public float TrackingStart { get; set; } = 0.1f; // Delay before homing starts (seconds)

        // Accelerating projectile properties
        public float Acceleration { get; set; } = 50f;  // Acceleration (pixels/s²)
        public float MaxSpeed { get; set; } = 1200f; // Maximum speed (pixels/s)
        public float MinSpeed { get; set; } = 400f;  // Minimum speed (pixels/s)

        // Piercing
        public float HitInterval { get; set; } = 0.2f;    // Minimum time between hits while piercing (seconds)
        public bool Piercing { get; set; }    // Passes through targets instead of stopping

        // Target tracking
        private float elapsedTime; // Time elapsed since projectile creation
        private float currentSpeed; // Tracks current speed

        // Homing state
        private Vector2 velocity; // Current velocity vector
        private bool hasLockedOn = false; // Has found a target
        private float trailTimer = 0f; // Time since the last trail particle
        private const float TrailInterval = 0.02f; // Time between trail particles (~50Hz)
        private float hitCooldownTimer = float.MaxValue; // Time since the last hit while piercing (none yet at launch)
        public Color? Tint { get; set; } // Optional custom color for particles and sprite

        // Setters by the names other classes call them; these reach this class's own homing
        // settings rather than the base projectile's.
        internal new void Duration(float turnRate) => TurnRate = turnRate;

        internal new void SetPiercing(bool piercing) => Piercing = piercing;

        internal new void SetTint(Color color) => Tint = color;

        internal void SetSeekRadius(float radius) => SeekRange = radius;

        internal void SetTrackingDelay(float delay) => TrackingStart = delay;

        internal void SetHoming(bool retarget) => RetargetOnLoss = retarget;

        internal void SetRange(float range) => Range = range;

        internal void SetSpeed(float speed) => MaxSpeed = speed;

        public HomingProjectile(Vector2 position, Enemy initialTarget, float initialSpeed, float damage, long ownerPuid, Texture2D texture, Building owner) : base(position, Vector2.Zero, initialSpeed, damage, ownerPuid, texture, owner)
        {
            Target = initialTarget;
            currentSpeed = initialSpeed;

            // Calculate initial trajectory
            if (initialTarget != null && initialTarget.IsAlive())
            {
                Vector2 direction = initialTarget.GetBounds().Center.ToVector2() - position;
                if (direction != Vector2.Zero)
                {
                    direction.Normalize();
                    Direction = direction;
                }
                else
                {
                    Direction = new Vector2(0, -1); // Default upward if target is exactly at spawn
                }
            }
            else
            {
                Direction = new Vector2(0, -1); // Default upward if no initial target
            }

            velocity = Direction * currentSpeed;
        }

        // Alternative constructor for specifying initial velocity vector and homing target
        public HomingProjectile(Vector2 position, Vector2 initialVelocity, Enemy initialTarget, float initialSpeed, float damage, long ownerPuid, Texture2D texture, Building owner) : base(position, initialVelocity, initialSpeed, damage, ownerPuid, texture, owner)
        {
            Target = initialTarget;
            currentSpeed = initialSpeed;
            Direction = initialVelocity;
            velocity = Direction * currentSpeed;
        }

        public override bool Update(GameTime gameTime, List<Enemy> allMonsters, Dictionary<Point, Rectangle> obstacleTiles)
        {
            float deltaTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            elapsedTime += deltaTime;

            // Descend from the launch height
            if (this.HeightOffset > 0f)
            {
                // Sinks 200 pixels per second and clamps at zero, so a launch height of 50 is gone
                // after 0.25 s.
                this.HeightOffset = Math.Max(0f, this.HeightOffset - 200f * deltaTime);
            }

            // Accelerate the projectile up to its maximum speed
            if (this.Acceleration > 0 && this.currentSpeed < this.MaxSpeed)
            {
                // Math.Min caps the gain, so one long frame cannot push the speed past MaxSpeed.
                this.currentSpeed = Math.Min(this.currentSpeed + this.Acceleration * deltaTime, this.MaxSpeed);
            }
            // Runs after acceleration and on every tick, so the speed is at least MinSpeed even
            // with zero acceleration or a slower initial speed.
            this.currentSpeed = Math.Max(this.currentSpeed, this.MinSpeed);

            // A dead target is replaced or dropped before steering, so the steering step never
            // aims at a corpse.
            if (this.Target != null && !this.Target.IsAlive())
            {
                // Target dead
                if (this.RetargetOnLoss)
                {
                    // Find new target
                    FindNewTarget(allMonsters);
                }
                else
                {
                    // Target lost permanently
                    this.Target = null;
                    // With retargeting off, losing the target removes the projectile at once,
                    // without impact effects or damage.
                    return true; // Despawn if no target and cannot find a new one
                }
            }

            // Apply homing steering if within time limits
            if (this.elapsedTime >= this.TrackingStart && this.elapsedTime <= this.TrackingEnd && this.Target != null && this.Target.IsAlive())
            {
                // Set on every steered tick but never cleared here.
                this.hasLockedOn = true;

                Vector2 directionToTarget = this.Target.GetBounds().Center.ToVector2() - this.Position;

                if (directionToTarget != Vector2.Zero)
                {
                    directionToTarget.Normalize();

                    float currentAngle = (float)Math.Atan2(this.Direction.Y, this.Direction.X);
                    // The wrapped difference picks the shorter turn; going from 170° to -170°
                    // gives +20°, not -340°.
                    float angleDifference = NormalizeAngle((float)Math.Atan2(directionToTarget.Y, directionToTarget.X) - currentAngle);

                    // At the default 8 rad/s and 60 fps, one tick turns at most about 0.133 rad,
                    // roughly 7.6°.
                    float maxTurnThisTick = this.TurnRate * deltaTime;
                    float clampedTurn = MathHelper.Clamp(angleDifference, -maxTurnThisTick, maxTurnThisTick);

                    float newAngle = currentAngle + clampedTurn;

                    this.Direction = new Vector2((float)Math.Cos(newAngle), (float)Math.Sin(newAngle));
                }
            }

            // --- Update Position based on new/current velocity ---
            this.velocity = Direction * currentSpeed; // Velocity follows the steered direction
            // Distance is counted from the scalar speed, which equals the length of the velocity
            // because Direction is unit length after steering.
            float tickMovement = this.currentSpeed * deltaTime;
            this.Position += this.velocity * deltaTime;
            this.DistanceTravelled += tickMovement;
            this.EmitTrail(deltaTime);

            // Check collision with obstacle tiles
            if (!base.BeamIgnoresWalls && !Projectile.IsPlayfieldLocked)
            {
                Rectangle projectileBBox = this.GetBounds();
                foreach (var rect in obstacleTiles.Values)
                {
                    // Zero-sized entries in the obstacle map are skipped, because they can never
                    // block a projectile.
                    if (rect.Width <= 0 || rect.Height <= 0) continue;
                    if (projectileBBox.Intersects(rect))
                    {
                        // A wall hit plays the impact effect with no enemy and deals no damage.
                        this.InitiateRetreat(null);
                        return true;
                    }
                }
            }

            // --- Monster Collision Logic ---
            hitCooldownTimer += deltaTime;
            Rectangle currentBoundingBox = this.GetBounds();

            foreach (var monster in allMonsters)
            {
                if (!monster.IsAlive()) continue;
                // Units on the owner's side are ignored, so a projectile never collides with a
                // friendly unit.
                if (base.Tint != null && AutoBuilder.AreAllies(monster.Lane, base.Tint.Lane)) continue;

                if (currentBoundingBox.Intersects(monster.GetBounds()))
                {
                    // While piercing, any overlap during the cooldown is ignored, so one enemy
                    // cannot be hit on every frame it overlaps.
                    if (this.Piercing && hitCooldownTimer < this.HitInterval)
                    {
                        continue;
                    }
                    this.InitiateRetreat(monster);

                    if (base.Target)
                    {
                        this.ApplyDamageAOE(allMonsters);
                    }
                    else if (!base.Piercing)
                    {
                        this.ApplyHit(monster, base.Tint);
                    }
                    PlayImpactSound();

                    if (this.Piercing)
                    {
                        // One shared timer covers every enemy, so a piercing shot hits at most one
                        // enemy per HitInterval, even when several overlap.
                        hitCooldownTimer = 0f;
                    }
                    else
                    {
                        // A non-piercing projectile stops at the first enemy in list order that
                        // overlaps it.
                        return true; // Projectile despawns after hitting the first valid target
                    }
                }
            }

            // --- Distance-based Despawn ---
            return this.DistanceTravelled > this.Range;
        }

        private void FindNewTarget(List<Enemy> allMonsters)
        {
            // Takes the nearest living enemy inside SeekRange; when none is valid the target
            // becomes null and the shot flies straight on.
            Enemy newBestTarget = allMonsters
           .Where(isValidTarget)
           .OrderBy(calculateDistance)
           .FirstOrDefault();
            this.Target = newBestTarget;
        }

        private void InitiateRetreat(Enemy hitTarget)
        {
            Color explosionColor;
            var customColor = this.Tint;
            if (customColor != null)
            {
                explosionColor = customColor.Value;
            }
            else
            {
                // Without a custom tint, the colour comes from the owner's theme, or from the
                // default theme when there is no owner.
                explosionColor = ColorForBuilding(base.Tint?.Kind ?? StringTable.DefaultTheme());
            }

            if (this.Piercing) // If piercing
            {
                // A piercing hit uses a smaller, shorter burst, since it can fire many times
                // during one flight.
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 6, explosionColor, 0.4f);
            }
            else // Standard hit
            {
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 15, explosionColor, 0.8f);
            }

            if (base.Target)
            {
                // Spawn a burning zone particle effect at the current location
                GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, base.TurnRate, explosionColor, 0.5f);
            }
        }

        private void ApplyDamageAOE(List<Enemy> allMonsters)
        {
            if (base.Piercing)
            {
                return;
            }

            foreach (var monster in allMonsters)
            {
                if (!monster.IsAlive()) continue;
                // This test compares owner ids directly, unlike the side check used for collision.
                if (base.Tint != null && monster.Lane == base.Tint.Lane) continue;
                // The radius check uses the enemy Position, not the centre of its bounds as the
                // collision test does.
                if (Vector2.Distance(monster.Position, Position) <= base.TurnRate)
                {
                    this.ApplyHit(monster, base.Tint);
                }
            }
        }

        private void EmitTrail(float deltaTime)
        {
            this.trailTimer += deltaTime;
            if (this.trailTimer >= TrailInterval)
            {
                this.trailTimer = 0f;
                Color trailColor;
                Color? customColor = this.Tint;
                // Colour priority is the custom tint, then the owner theme, then orange; BuildInfo
                // uses the same order.
                trailColor = (customColor.HasValue ? customColor.Value : (base.Tint != null ? ColorForBuilding(base.Tint.Kind) : Color.Orange));
                // Particles appear 10 pixels behind the head, along the flight direction.
                Vector2 spawnPosition = this.Position - this.Direction * 10f;
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(spawnPosition, 2, trailColor * 0.7f, 0.3f);
            }
        }

        // Helper to get projectile's Rectangle
        private Rectangle GetBounds()
        {
            // A fixed 16×16 box centred on the position is used for both wall and enemy tests.
            return new Rectangle((int)(this.Position.X - 8f), (int)(this.Position.Y - 8f), 16, 16);
        }

        // Normalize angle to the range -PI to PI
        private static float NormalizeAngle(float angle)
        {
            while (angle > MathHelper.Pi) angle -= MathHelper.TwoPi;
            while (angle < -MathHelper.Pi) angle += MathHelper.TwoPi;
            return angle;
        }

        internal override Body BuildInfo()
        {
            Body info = base.BuildInfo();
            info.Owner = Shape.Bolt;
            Color? customColor = this.Tint;
            info.Tint = (customColor.HasValue ? customColor.Value : (base.Tint != null ? ColorForBuilding(base.Tint.Kind) : Color.Orange));
            info.Size = 9f;
            return info;
        }

        public override void Draw(SpriteBatch spriteBatch)
        {
            if (IsoGrid.ExternalProjectorEnabled)
            {
                Body info = this.BuildInfo();
                // With the external projector on, this draws only through the particle renderer
                // and skips the sprite.
                ParticleRenderer.Emit(in info);
                return;
            }
            TileMap map = GameSession.GetInstance().Grid;
            if (map == null) return;
            int tileSize = map.GetTileSize();
            Point point = new Point((int)(this.Position.X / tileSize), (int)(this.Position.Y / tileSize));
            // Drawn only over floor tiles inside the map, so shots over walls or outside the grid
            // are not shown.
            if (point.X >= 0 && point.Y >= 0 && point.X < map.Tiles.GetLength(0) && point.Y < map.Tiles.GetLength(1) && map.Tiles[point.X, point.Y] == TileKind.Floor)
            {
                Vector2 originalPosition = Position;

                if (IsoGrid.IsometricEnabled)
                {
                    // Position is swapped for screen space only while drawing and is restored
                    // below.
                    this.Position = IsoGrid.WorldToScreen(originalPosition.X, originalPosition.Y);
                }

                // Height is subtracted after the isometric projection, so it lifts the sprite on
                // screen only.
                if (this.HeightOffset != 0f)
                    this.Position.Y -= this.HeightOffset;

                // Calculate rotation based on direction
                float rotation = (float)Math.Atan2(this.Direction.Y, this.Direction.X);
                Texture2D texture = GameSession.GetInstance().textures.GetTexture282();
                Color color;
                Color? customColor = this.Tint;
                color = (customColor.HasValue ? customColor.Value : Color.White);
                Vector2 origin = new Vector2(texture.Width / 2f, texture.Height / 2f); // Origin is the center
                spriteBatch.Draw(texture: texture, position: this.Position, sourceRectangle: null, color: color, rotation: rotation,
                                origin: origin, scale: 1f, effects: SpriteEffects.None, layerDepth: 0f);
                // Restore position in case something else uses it this frame
                this.Position = originalPosition;
            }
        }

        // Helper function to check if a monster is a valid target within range
        private bool isValidTarget(Enemy monster)
        {
            if (!monster.IsAlive()) return false;
            if (base.Tint != null && AutoBuilder.AreAllies(monster.Lane, base.Tint.Lane)) return false;
            return Vector2.Distance(this.Position, monster.Position) <= this.SeekRange;
        }

        // Helper for ordering by distance
        private float calculateDistance(Enemy monster)
        {
            return Vector2.Distance(this.Position, monster.Position);
        }
    }
}
