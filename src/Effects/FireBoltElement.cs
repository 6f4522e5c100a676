/*
 * Fire bolt whose damage grows with flight time: over rampTime seconds it climbs to (1 + rampBonus
 * × caster level) times its base damage. Its color shifts from white through orange to red as it
 * charges. When any target reference on the base is set, the base Update handles the frame.
 * Otherwise the bolt flies straight and ends on a foe hitbox (unless the playfield is locked), on
 * a living enemy, or past Range. Enemy hits add a bonus below a health threshold and may splash
 * nearby enemies. The trail and core are drawn only over tiles of kind TileKind.B.
 */
using System.Collections.Generic;
using App.Rendering;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects
{
    internal class FireBoltElement : Projectile
    {
        /// <summary>
        /// Seconds since spawn; drives both the damage ramp and the charge color.
        /// </summary>
        private float elapsed = 0f;
        private float rampTime = 3f;
        private float rampBonus = 0.05f;
        private float lowHealthBonus = 0.2f;
        private float lowHealthThreshold = 0.5f;
        private float trailTimer = 0f;
        private List<TrailPoint> trail = new List<TrailPoint>();
        private const int MaxTrailPoints = 25;
        private const float TrailLife = 0.6f;
        private float trailInterval = 0.02f;
        /// <summary>
        /// Damage at spawn; the ramp always multiplies from this, so per-frame updates do not
        /// compound.
        /// </summary>
        private long baseDamage;
        /// <summary>
        /// Caster's Level2 at spawn, or 1 with no caster; it scales the ramp bonus.
        /// </summary>
        private int casterLevel;
        private float scale = 1f;

        /// <summary>
        /// Each getter pairs with the setter on the following line: Target and Duration use
        /// rampTime, TurnRate and GrowthRate use rampBonus, TrackingEnd and BonusDamage use
        /// lowHealthBonus, RetargetOnLoss and LowHealthThreshold use lowHealthThreshold, and
        /// SeekRange and Scale use scale.
        /// </summary>
        public float Target() => this.rampTime;
        public void Duration(float value) => this.rampTime = value;
        public float TurnRate() => this.rampBonus;
        public void GrowthRate(float value) => this.rampBonus = value;
        public float TrackingEnd() => this.lowHealthBonus;
        public void BonusDamage(float value) => this.lowHealthBonus = value;
        public float RetargetOnLoss() => this.lowHealthThreshold;
        public void LowHealthThreshold(float value) => this.lowHealthThreshold = value;
        public float SeekRange() => this.scale;
        public void Scale(float value) => this.scale = value;

        public FireBoltElement(Vector2 forward, Vector2 initial_position, float projectile_radius, float projectile_speed, long projectile_damage, Texture2D projectile_texture, Building cast)
            : base(forward, initial_position, projectile_radius, projectile_speed, projectile_damage, projectile_texture, cast)
        {
            this.baseDamage = projectile_damage;
            this.casterLevel = (cast != null) ? cast.Level2 : 1;
        }

        public override bool Update(GameTime game_tyme, List<Enemy> hit_tiles, Dictionary<Point, Rectangle> foe_hitboxes)
        {
            float delta = (float)game_tyme.ElapsedGameTime.TotalSeconds;
            this.elapsed += delta;
            this.trailTimer += delta;
            if (this.trailTimer >= this.trailInterval)
            {
                this.trailTimer = 0f;
                AddTrailPoint();
            }

            // Trail points are aged from the end backwards so RemoveAt does not skip entries.
            // TrailPoint is a struct, so the changed copy must be written back into the list.
            for (var i = trail.Count - 1; i >= 0; i--)
            {
                var point = trail[i];
                point.Life -= delta;
                trail[i] = point;
                if (point.Life <= 0f)
                {
                    this.trail.RemoveAt(i);
                }
            }

            // Recomputed every frame before either path below, so Damage always reflects the
            // current charge.
            UpdateChargeDamage();

            // With any target reference set, the base class handles the rest of the frame, and the
            // straight flight, particles and ApplyHit below are skipped.
            if (this.TargetBuilding != null || this.TargetSeeker != null || this.TargetCaster != null || this.TargetHero != null)
            {
                return base.Update(game_tyme, hit_tiles, foe_hitboxes);
            }

            if (this.HeightOffset > 0f)
            {
                this.HeightOffset = System.Math.Max(0f, this.HeightOffset - 200f * delta);
            }

            float step = this.Speed * delta;
            this.Position += this.Direction * step;
            this.DistanceTravelled += step;
            Color color = GetChargeColor();
            if (GameSession.GetInstance().random.NextDouble() < 0.3)
            {
                GameSession.GetInstance().GetParticleSystem().SpawnParticles(this.Position, 1, color, 0.4f);
            }

            // The hit test uses an 8×8 square centered on the bolt.
            Rectangle bounds = new Rectangle((int)(this.Position.X - 4f), (int)(this.Position.Y - 4f), 8, 8);
            // A foe hitbox ends the bolt with sound and particles but applies no damage here.
            // Empty rectangles are skipped, and the whole check is skipped while the playfield is
            // locked.
            if (!Projectile.IsPlayfieldLocked)
            {
                foreach (var hitbox in foe_hitboxes.Values)
                {
                    if (hitbox.Width > 0 && hitbox.Height > 0 && bounds.Intersects(hitbox))
                    {
                        PlayImpactSound();
                        this.SpawnImpactParticles();
                        return true;
                    }
                }
            }

            // Walking backwards lets dead enemies be pruned from the shared hit_tiles list during
            // the scan. The first living enemy intersected takes the hit, and the bolt ends.
            for (int j = hit_tiles.Count - 1; j >= 0; j--)
            {
                if (!hit_tiles[j].IsAlive())
                {
                    hit_tiles.RemoveAt(j);
                    continue;
                }
                if (bounds.Intersects(hit_tiles[j].GetBounds()))
                {
                    this.ApplyHit(hit_tiles[j], hit_tiles);
                    this.PlayImpactSound();
                    this.SpawnImpactParticles();
                    return true;
                }
            }

            // Otherwise the bolt ends only once it has flown farther than Range.
            return this.DistanceTravelled > this.Range;
        }

        private void AddTrailPoint()
        {
            // Each point lives 0.6 s, and at most 25 are kept, oldest first out. Points are at
            // least 0.02 s apart, so up to 30 could be alive at once, and the cap can drop points
            // before they expire.
            this.trail.Add(new TrailPoint(this.Position, 0.6f));
            while (this.trail.Count > 25)
            {
                this.trail.RemoveAt(0);
            }
        }

        private void UpdateChargeDamage()
        {
            // With base 100, rampBonus 0.05 and caster level 4, the multiplier after 3 s is 1 + 1
            // × 0.05 × 4 = 1.2, giving Damage 120. Halfway, at 1.5 s, it is 1.1, giving 110.
            float charge = System.Math.Clamp(this.elapsed / this.Target(), 0f, 1f);
            float multiplier = 1f + charge * this.TurnRate() * (float)this.casterLevel;
            this.Damage = (long)((double)this.baseDamage * (double)multiplier);
        }

        private Color GetChargeColor()
        {
            // Charge from 0 to 0.5 blends white to orange, and from 0.5 to 1 orange to red; at
            // 0.75 the color is halfway between orange and red.
            float charge = System.Math.Clamp(this.elapsed / this.Target(), 0f, 1f);
            if (charge < 0.5f)
            {
                float t = charge * 2f;
                return Color.Lerp(Color.White, Color.Orange, t);
            }
            else
            {
                float t2 = (charge - 0.5f) * 2f;
                return Color.Lerp(Color.Orange, Color.Red, t2);
            }
        }

        private void ApplyHit(Enemy hit_tile, List<Enemy> hit_tiles)
        {
            // A piercing bolt applies no damage here, though Update still ends it after this call.
            if (this.Piercing)
            {
                return;
            }

            long damage = this.Damage;
            // Below the threshold, the bonus scales with how far under it the enemy is. With
            // threshold 0.5 and bonus 0.2, an enemy at 25% of MaxHealth has ratio 0.5 and takes 1.1×
            // damage.
            if (hit_tile.get_Health() < hit_tile.MaxHealth * this.RetargetOnLoss())
            {
                float healthRatio = hit_tile.get_Health() / (float)(hit_tile.MaxHealth * this.RetargetOnLoss());
                float multiplier = 1f + this.TrackingEnd() * (1f - healthRatio);
                damage = (int)((float)damage * multiplier);
            }

            // When base.Target is set, each living enemy in hit_tiles within base.TurnRate of the
            // bolt takes a splash hit. The splash starts from the struck enemy's already adjusted
            // damage and adds the enemy's own low-health bonus. The struck enemy is hit only if it
            // passes the same distance test.
            if (base.Target)
            {
                foreach (Enemy item in hit_tiles)
                {
                    if (item.IsAlive() && Vector2.Distance(item.Position, this.Position) <= base.TurnRate)
                    {
                        long splashDamage = damage;
                        if (item.get_Health() < item.MaxHealth * this.RetargetOnLoss())
                        {
                            float itemHealthRatio = item.get_Health() / (float)(item.MaxHealth * this.RetargetOnLoss());
                            float itemMultiplier = 1f + this.TrackingEnd() * (1f - itemHealthRatio);
                            splashDamage = (int)((float)splashDamage * itemMultiplier);
                        }

                        item.TakeHit(splashDamage, base.TrackingEnd, this.Tint, false, null, 1f, this.HitInterval);
                    }
                }
            }
            else
            {
                hit_tile.TakeHit(damage, base.TrackingEnd, this.Tint, false, null, 1f, this.HitInterval);
            }
        }

        private void SpawnImpactParticles()
        {
            Color color = this.GetChargeColor();
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(this.Position, 15, color, 1f);
        }

        internal override Body BuildInfo()
        {
            Body body = base.BuildInfo();
            body.Owner = Shape.e;
            body.Tint = this.GetChargeColor();
            // mva follows scale but never drops below 9 × 0.5 = 4.5.
            body.mva = 9f * System.Math.Max(0.5f, SeekRange());
            return body;
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            if (IsoGrid.ExternalProjectorEnabled)
            {
                ParticleRenderer.Emit(BuildInfo());
                return;
            }

            // The bolt is drawn only while its position lies inside the map on a tile of kind
            // TileKind.B. Elsewhere it is hidden but still flies and hits.
            TileMap map = GameSession.GetInstance().Grid;
            int tileSize = map.GetTileSize();
            Point tile = new Point((int)(Position.X / tileSize), (int)(Position.Y / tileSize));
            if (tile.X < 0 || tile.Y < 0 || tile.X >= map.kam.GetLength(0) || tile.Y >= map.kam.GetLength(1) || map.kam[tile.X, tile.Y] != TileKind.B)
            {
                return;
            }

            Vector2 savedPosition = Position;
            if (IsoGrid.IsometricEnabled)
            {
                Position = IsoGrid.WorldToScreen(savedPosition.X, savedPosition.Y);
            }
            if (HeightOffset != 0f)
            {
                Position.Y -= HeightOffset;
            }
            for (int j = 0; j < trail.Count; j++)
            {
                TrailPoint point = trail[j];
                float lifeRatio = point.Life / point.MaxLife;
                // Each trail point is colored by the charge at the moment it was laid. Its age is
                // 0.6 minus its remaining life, so a point 0.3 s old uses elapsed − 0.3.
                float charge = System.Math.Clamp((this.elapsed - (0.6f - point.Life)) / this.Target(), 0f, 1f);
                Color trailColor;
                if (charge < 0.5f)
                {
                    float t = charge * 2f;
                    trailColor = Color.Lerp(Color.White, Color.Orange, t);
                }
                else
                {
                    float t2 = (charge - 0.5f) * 2f;
                    trailColor = Color.Lerp(Color.Orange, Color.Red, t2);
                }
                trailColor *= lifeRatio * 0.7f;
                // As a point fades, its size shrinks from 5 to 3 pixels times scale, never below
                // 1, and its alpha falls from 0.7 to 0.
                int trailSize = System.Math.Max(1, (int)((3f + 2f * lifeRatio) * (this.SeekRange())));
                Vector2 screenPoint = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(point.Position.X, point.Position.Y) : point.Position;
                Rectangle trailRect = new Rectangle((int)(screenPoint.X - (float)trailSize / 2f), (int)(screenPoint.Y - (float)trailSize / 2f), trailSize, trailSize);
                sprite_batch.Draw(GameSession.GetInstance().textures.GetTexture01(), trailRect, trailColor);
            }

            Color color = this.GetChargeColor();
            // The core is 6 and the glow 12 pixels times scale, each at least 1. The glow is drawn
            // after the core at 30% alpha and overlays it.
            int coreSize = System.Math.Max(1, (int)(6f * SeekRange()));
            Rectangle coreRect = new Rectangle((int)(Position.X - (float)coreSize / 2f), (int)(Position.Y - (float)coreSize / 2f), coreSize, coreSize);
            sprite_batch.Draw(GameSession.GetInstance().textures.GetTexture01(), coreRect, color);
            int glowSize = System.Math.Max(1, (int)(12f * SeekRange()));
            Rectangle glowRect = new Rectangle((int)(Position.X - (float)glowSize / 2f), (int)(Position.Y - (float)glowSize / 2f), glowSize, glowSize);
            sprite_batch.Draw(GameSession.GetInstance().textures.GetTexture01(), glowRect, color * 0.3f);
            Position = savedPosition;
        }

        /// <summary>
        /// Value type, so any change to Life must be written back into the list. MaxLife keeps the
        /// starting life for the fade ratio.
        /// </summary>
        private struct TrailPoint
        {
            public Vector2 Position;

            public float Life;

            public float MaxLife;

            public TrailPoint(Vector2 pos, float life)
            {
                Position = pos;
                Life = life;
                MaxLife = life;
            }
        }
    }
}
