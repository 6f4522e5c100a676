/*
 * Homing pink projectile that locks onto the nearest living non-allied enemy, flies straight at
 * its center each frame, and on arrival damages it and sends piercing homing bolts at up to
 * MaxChainTargets other enemies within ChainRange. The first target is sought in the constructor
 * from the caster's anchor point and attack range. If that target dies, a new one is sought from
 * the bolt's own position within 800. Update returns true once the hit lands or no target remains.
 * Draw renders a fading trail and a pulsing layered core, or emits a Body when an external
 * projector is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects
{
    internal class ChainLightningElement : Projectile
    {
        /// <summary>
        /// Enemy being chased; null until AcquireTarget finds one, and replaced whenever it dies
        /// before the hit lands.
        /// </summary>
        private Enemy target;
        public int MaxChainTargets = 5;
        public float ChainRange = 400f;
        private Color coreColor = new Color(255, 182, 193);
        /// <summary>
        /// Set once the hit lands; afterwards Update returns true at once and Draw draws nothing.
        /// </summary>
        private bool hasHit;
        /// <summary>
        /// Accumulates frame time; Update adds a trail point each time it reaches 0.02 s, the same
        /// value as TrailInterval.
        /// </summary>
        private float trailTimer = 0f;
        private const float TrailInterval = 0.02f;
        /// <summary>
        /// Phase of the core's size oscillation; it grows by 10 per second, so the sine completes a
        /// pulse about every 0.63 s.
        /// </summary>
        private float pulse = 0f;
        private float coreSize = 24f;
        /// <summary>
        /// Past world positions, oldest first, capped at 15 entries by dropping the oldest.
        /// </summary>
        private List<Vector2> trail = new List<Vector2>();
        private const int MaxTrailPoints = 15;

        public ChainLightningElement(Vector2 forward, Vector2 initial_position, float projectile_radius, float projectile_speed, long projectile_damage, Texture2D projectile_texture, Building cast)
            : base(forward, initial_position, projectile_radius, projectile_speed, projectile_damage, projectile_texture, cast)
        {
            // After the base constructor runs, position, direction and speed are reassigned from
            // the first three arguments. A target is then sought from the caster's anchor point
            // within its attack range. The result is ignored, so a failed search leaves target
            // null for Update to retry.
            Position = forward;
            Direction = initial_position;
            Speed = projectile_radius;
            AcquireTarget(cast.GetAnchorPoint(), cast.AttackRange());
        }

        /// <summary>
        /// Picks the living enemy closest to origin that is not an ally of the tint's Group and
        /// lies within range (inclusive), measured center to center. On success it stores the
        /// target, aims Direction at its center and returns true. On failure it changes nothing and
        /// returns false.
        /// </summary>
        private bool AcquireTarget(Vector2 origin, float range)
        {
            Enemy found = Enumerable.FirstOrDefault(Enumerable.OrderBy(Enumerable.Where(GameSession.GetInstance().ActiveLevel.GetEnemies().Values, delegate (Enemy enemy)
            {
                if (!enemy.IsAlive())
                {
                    return false;
                }
                return (!AutoBuilder.AreAllies(enemy.Lane, Tint.Group)) ? (Vector2.Distance(origin, enemy.GetBounds().Center.ToVector2()) <= range) : false;
            }), (Enemy enemy) => Vector2.Distance(origin, enemy.GetBounds().Center.ToVector2())));
            if (found != null)
            {
                target = found;
                Vector2 targetCenter = target.GetBounds().Center.ToVector2();
                Direction = Vector2.Normalize(targetCenter - Position);
                return true;
            }
            return false;
        }

        public override bool Update(GameTime game_tyme, List<Enemy> hit_tiles, Dictionary<Point, Rectangle> foe_hitboxes)
        {
            if (hasHit)
            {
                return true;
            }
            float delta = (float)game_tyme.ElapsedGameTime.TotalSeconds;
            pulse += delta * 10f;
            // The height offset sinks at 200 units per second toward zero; an offset of 50 reaches
            // 0 after 0.25 s.
            if (HeightOffset > 0f)
            {
                HeightOffset = Math.Max(0f, HeightOffset - 200f * delta);
            }
            // Retargeting searches from the bolt's current position with a fixed 800 range, not
            // the caster's attack range. If nothing is found the bolt fizzles and is removed
            // without dealing damage.
            if (target == null || !target.IsAlive())
            {
                if (!AcquireTarget(Position, 800f))
                {
                    Fizzle(Position);
                    return true;
                }
            }
            Vector2 targetCenter = target.GetBounds().Center.ToVector2();
            Vector2 toTarget = targetCenter - Position;
            float distance = toTarget.Length();
            // Direction is only refreshed when the bolt is not already at the center, so a zero
            // vector is never normalized here.
            if (distance > 0f)
            {
                Direction = Vector2.Normalize(toTarget);
            }
            float step = Speed * delta;
            trailTimer += delta;
            // The trail is sampled on a timer, not every frame; because the timer resets to zero,
            // a long frame still adds only one point. Each sample also spawns one upward particle
            // tinted between pink and halfway to white.
            if (trailTimer >= 0.02f)
            {
                trailTimer = 0f;
                trail.Add(Position);
                if (trail.Count > 15)
                {
                    trail.RemoveAt(0);
                }
                Color color = Color.Lerp(Color.Pink, Color.White, (float)GameSession.GetInstance().random.NextDouble() * 0.5f);
                GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(Position, 1, color, 0.4f, 1f);
            }
            // Arrival is detected when this frame's step covers the remaining distance, so the
            // bolt snaps onto the center instead of overshooting. At speed 600 and 1/60 s the step
            // is 10, so the hit lands once within 10 units.
            if (step >= distance)
            {
                Position = targetCenter;
                HitTarget();
                hasHit = true;
                return true;
            }
            Position += Direction * step;
            return false;
        }

        /// <summary>
        /// Deals damage with the tint's primary element and adds a stack of Tint.Level2 only if the
        /// enemy survives. It adds Damage to Tint.startTick, plays a positional sound and
        /// particles, then spawns chain bolts from the impact point.
        /// </summary>
        private void HitTarget()
        {
            if (target == null)
            {
                return;
            }
            // Enemies that match the tint's Group value take no damage and spawn no fragments.
            if (target.Lane != Tint.Group)
            {
                Vector2 hitPosition = Position;
                target.TakeHit(Damage, Tint.PrimaryElement(), Tint, false, null, 1f, HitInterval);
                if (target.IsAlive())
                {
                    target.AddStack(Tint.Level2);
                }
                Tint.startTick += Damage;
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect10(), 0.4f, hitPosition, GameSession.GetInstance().Camera2.Position, 5000f);
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(hitPosition, 15, Color.Pink, 1f);
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(hitPosition, 8, Color.LightPink, 0.8f);
                SpawnChainBolts(hitPosition);
            }
        }

        private void SpawnChainBolts(Vector2 center)
        {
            // Chain targets are living enemies other than the struck one whose Lane differs from
            // Tint.Group, within ChainRange of the impact, nearest first, capped at
            // MaxChainTargets. With the defaults that is up to 5 enemies within 400 units.
            List<Enemy> targets = Enumerable.ToList(Enumerable.Take(Enumerable.OrderBy(Enumerable.Where(Enumerable.Where(GameSession.GetInstance().ActiveLevel.GetEnemies().Values, delegate (Enemy enemy)
            {
                if (!enemy.IsAlive())
                {
                    return false;
                }
                return enemy != target && enemy.Lane != Tint.Group;
            }), (Enemy enemy) => Vector2.Distance(center, enemy.GetBounds().Center.ToVector2()) <= ChainRange), (Enemy enemy) => Vector2.Distance(center, enemy.GetBounds().Center.ToVector2())), MaxChainTargets));
            if (targets.Count == 0)
            {
                return;
            }
            // Fragments are attached to the building whose CurrentIndex matches the tint's; if none is
            // found, no fragments spawn.
            Building caster = Enumerable.FirstOrDefault(GameSession.GetInstance().BuildingsByCell.Values, (Building building) => building.CurrentIndex == Tint.CurrentIndex);
            if (caster == null)
            {
                return;
            }
            // Each bolt leaves in a random direction and carries half the damage by integer
            // division, so 25 becomes 12. Each bolt is handed to the caster building through
            // AddProjectile.
            Random random = GameSession.GetInstance().random;
            foreach (Enemy victim in targets)
            {
                float angle = (float)(random.NextDouble() * Math.PI * 2.0);
                Vector2 forward = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                HomingProjectile bolt = new HomingProjectile(center, forward, victim, 500f, 800f, Damage / 2, Tint.ProjectileTexture(), caster);
                bolt.TurnRate = 12f;
                bolt.TrackingStart = 0.05f;
                bolt.Acceleration = 100f;
                bolt.MaxSpeed = 900f;
                ((Projectile)bolt).TrackingEnd = Tint.PrimaryElement();
                bolt.Tint = (Color?)Color.HotPink;
                bolt.Piercing = true;
                caster.AddProjectile(bolt);
            }
            // One extra burst marks the split point; it plays only when at least one bolt was
            // spawned.
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 8, Color.HotPink, 0.6f);
        }

        /// <summary>
        /// Visual only: a few faint pink particles where the bolt gave up.
        /// </summary>
        private void Fizzle(Vector2 position)
        {
            GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(position, 5, Color.Pink * 0.6f, 0.5f, 1f);
        }

        /// <summary>
        /// Describes the bolt for ParticleRenderer.Emit in Draw, overriding Owner, Tint and mva on
        /// the base body.
        /// </summary>
        internal override Body BuildInfo()
        {
            Body p = base.BuildInfo();
            p.Owner = Shape.G;
            p.Tint = Color.HotPink;
            p.mva = 12f;
            return p;
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            // With the external projector on, drawing is delegated entirely and the hasHit check
            // below is skipped.
            if (IsoGrid.ExternalProjectorEnabled)
            {
                ParticleRenderer.Emit(BuildInfo());
                return;
            }
            if (hasHit)
            {
                return;
            }
            // Position is temporarily swapped for its screen value so the math below can use it,
            // and it is restored at the end. Trail points are converted one by one because they
            // are stored in world space.
            Vector2 savedPosition = Position;
            if (IsoGrid.IsometricEnabled)
            {
                Position = IsoGrid.WorldToScreen(savedPosition.X, savedPosition.Y);
            }
            if (HeightOffset != 0f)
            {
                Position.Y -= HeightOffset;
            }
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            for (int i = 0; i < trail.Count; i++)
            {
                // Older points, at lower indices, are dimmer and smaller. With 15 points the
                // newest has alpha 15/16 × 0.6 ≈ 0.56 and size 8.4, while the oldest has alpha
                // 0.0375 and size 0.56, which truncates to a zero-width rectangle.
                float trailAlpha = (float)(i + 1) / (float)(trail.Count + 1) * 0.6f;
                float trailSize = coreSize * 0.35f * ((float)(i + 1) / (float)trail.Count);
                Color trailColor = Color.Lerp(Color.White, coreColor, 0.5f) * trailAlpha;
                Vector2 point = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(trail[i].X, trail[i].Y) : trail[i]);
                Rectangle trailRect = new Rectangle((int)(point.X - trailSize / 2f), (int)(point.Y - trailSize / 2f), (int)trailSize, (int)trailSize);
                sprite_batch.Draw(pixel, trailRect, trailColor);
            }
            // pulseScale ranges from 0.7 to 1.0, so the core is 16.8 to 24 pixels, with the halo
            // at 2.2 times and the glow at 1.4 times that. The squares are drawn largest first so
            // the smaller, brighter ones sit on top.
            float pulseScale = 0.85f + 0.15f * (float)Math.Sin(pulse);
            float core = coreSize * pulseScale;
            float halo = core * 2.2f;
            Rectangle haloRect = new Rectangle((int)(Position.X - halo / 2f), (int)(Position.Y - halo / 2f), (int)halo, (int)halo);
            sprite_batch.Draw(pixel, haloRect, Color.HotPink * 0.2f);
            float glow = core * 1.4f;
            Rectangle glowRect = new Rectangle((int)(Position.X - glow / 2f), (int)(Position.Y - glow / 2f), (int)glow, (int)glow);
            sprite_batch.Draw(pixel, glowRect, Color.Pink * 0.35f);
            Rectangle coreRect = new Rectangle((int)(Position.X - core / 2f), (int)(Position.Y - core / 2f), (int)core, (int)core);
            sprite_batch.Draw(pixel, coreRect, coreColor);
            float highlight = core * 0.45f;
            Rectangle highlightRect = new Rectangle((int)(Position.X - highlight / 2f), (int)(Position.Y - highlight / 2f), (int)highlight, (int)highlight);
            sprite_batch.Draw(pixel, highlightRect, Color.White * pulseScale);
            Position = savedPosition;
        }
    }
}
