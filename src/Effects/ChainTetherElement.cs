/*
 * Instant chain that, in one Update, hops from the caster to the nearest eligible enemy and then
 * from each struck enemy to the next. It damages each enemy it reaches and records each hop as a
 * segment. It then fades over 0.25 s, and Update returns true when the fade ends. Candidates come
 * from the hit_tiles list passed to Update; enemies already hit or allied with the tint's Group
 * are skipped. IsLightningChain decides the look: lightning chains draw as jagged yellow bolts,
 * and the others as layered aquamarine beams with tether particles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Effects
{
    internal class ChainTetherElement : Projectile
    {
        /// <summary>
        /// Set after the single chain pass; from then on Update only counts down the fade.
        /// </summary>
        private bool finished;
        private const float FadeDuration = 0.25f;
        public int ChainLength = 4;
        /// <summary>
        /// Enemies already struck in this pass, so no enemy is hit twice in one chain.
        /// </summary>
        private List<Enemy> hitEnemies = new List<Enemy>();
        /// <summary>
        /// One entry per hop in world coordinates; the flag marks the hop that starts from the
        /// caster.
        /// </summary>
        private List<(Vector2 start, Vector2 end, bool start_from_caster)> segments = new List<(Vector2, Vector2, bool)>();
        /// <summary>
        /// Counts down once finished; draw alpha is fadeTimer / 0.25 clamped to 0..1.
        /// </summary>
        private float fadeTimer = 0.25f;

        public ChainTetherElement(Vector2 forward, Vector2 initial_position, float projectile_radius, float projectile_speed, long projectile_damage, Texture2D projectile_texture, Building cast)
            : base(forward, initial_position, projectile_radius, projectile_speed, projectile_damage, projectile_texture, cast)
        {
            // Starts at the caster's anchor point; in isometric mode it is shifted by −60 on both
            // axes.
            Position = cast.GetAnchorPoint();
            if (IsoGrid.IsometricEnabled)
            {
                float offset = 60f;
                Position -= new Vector2(offset, offset);
            }
        }

        /// <summary>
        /// True when TrackingEnd is Lightning, or the tint's primary element is Lightning, or its
        /// Kind equals StringTable.jj(). A null tint with any other TrackingEnd gives false.
        /// </summary>
        bool IsLightningChain()
        {
            if (TrackingEnd == EvvaBex.ElementType.Lightning)
            {
                return true;
            }
            if (Tint != null && (Tint.PrimaryElement() == EvvaBex.ElementType.Lightning || Tint.Kind == StringTable.jj()))
            {
                return true;
            }
            return false;
        }


        public override bool Update(GameTime game_tyme, List<Enemy> hit_tiles, Dictionary<Point, Rectangle> foe_hitboxes)
        {
            if (finished)
            {
                hitEnemies.Clear();
                // After the chain, each frame subtracts elapsed time. At 60 fps the 0.25 s fade
                // lasts about 15 frames before Update returns true.
                fadeTimer -= (float)game_tyme.ElapsedGameTime.TotalSeconds;
                return fadeTimer <= 0f;
            }
            // from moves to each struck enemy's center, so every hop is measured from the previous
            // victim.
            Vector2 from = Position;
            bool lightning = IsLightningChain();
            // The bound is inclusive, so up to ChainLength + 1 enemies are hit (5 with the default
            // 4). The loop stops at the first hop that finds no eligible enemy.
            for (int m = 0; m <= ChainLength; m++)
            {
                // Range is read again on every hop and applies from the previous enemy, not from
                // the caster.
                float range = (Tint != null) ? Tint.EffectiveRange() : 900f;
                Enemy next = Enumerable.Where(hit_tiles, delegate (Enemy enemy)
                {
                    if (!enemy.IsAlive())
                    {
                        return false;
                    }
                    if (Tint != null && AutoBuilder.AreAllies(enemy.Lane, Tint.Group))
                    {
                        return false;
                    }
                    if (hitEnemies.Contains(enemy))
                    {
                        return false;
                    }
                    return Vector2.Distance(from, enemy.GetBounds().Center.ToVector2()) <= range;
                }).OrderBy(delegate (Enemy enemy)
                {
                    return Vector2.Distance(from, enemy.GetBounds().Center.ToVector2());
                }).FirstOrDefault();
                if (next != null)
                {
                    Vector2 to = next.GetBounds().Center.ToVector2();
                    next.TakeHit(Damage, Tint.PrimaryElement(), Tint, false, null, 1f, HitInterval);
                    Tint.startTick += Damage;
                    hitEnemies.Add(next);
                    // Only the first hop plays a sound, chosen by the tint's resolved display
                    // name, so a long chain does not stack sounds.
                    if (m == 0)
                    {
                        Core.SoundBank sounds = GameSession.GetInstance().EffectHost;
                        SoundEffect sound;
                        string kind = Tint?.ResolveDisplayName();
                        if (kind == StringTable.jj())
                        {
                            sound = sounds.Effect12();
                        }
                        else if (kind == StringTable.je())
                        {
                            sound = sounds.Effect17();
                        }
                        else
                        {
                            sound = sounds.Effect01();
                        }
                        AudioManager.PlaySoundAt(sound, 0.9f, Position, GameSession.GetInstance().Camera2.Position, 5000f);
                    }
                    // Both branches record the same segment; they differ only in particles, since
                    // lightning chains skip the tether and burning effects.
                    if (lightning)
                    {
                        segments.Add((from, to, m == 0));
                        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(to, 18, Color.White, 0.9f);
                    }
                    else
                    {
                        segments.Add((from, to, m == 0));
                        GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(from, to, Color.Aquamarine, 1.5f, 4f);
                        GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(to, 120f, Color.Aquamarine, 1.5f);
                        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(to, 18, Color.White, 0.9f);
                    }
                    from = to;
                    continue;
                }
                break;
            }
            // finished is set even when no enemy was found, so an empty chain still fades and ends
            // 0.25 s later; this frame returns false.
            finished = true;
            return false;
        }

        /// <summary>
        /// Gives the external projector the segments, the lightning flag, the matching tint and the
        /// same fade alpha that Draw uses.
        /// </summary>
        internal override Body BuildInfo()
        {
            Body p = base.BuildInfo();
            p.Owner = Shape.i;
            p.Segments = segments;
            p.mvd = IsLightningChain();
            p.Tint = (IsLightningChain() ? Color.Yellow : Color.Aquamarine);
            p.C = (finished ? Math.Clamp(fadeTimer / 0.25f, 0f, 1f) : 1f);
            p.mvb = 210f;
            p.mvc = 50f;
            p.mva = 10f;
            return p;
        }

        public override void Draw(SpriteBatch sprite_batch)
        {
            if (IsoGrid.ExternalProjectorEnabled)
            {
                ParticleRenderer.Emit(BuildInfo());
            }
            else if (IsLightningChain() && segments.Count > 0)
            {
                // Alpha reaches 0 when fadeTimer does, and from then on nothing is drawn.
                float alpha = (finished ? Math.Clamp(fadeTimer / 0.25f, 0f, 1f) : 1f);
                if (alpha <= 0f)
                {
                    return;
                }
                bool first = true;
                foreach (var segment in segments)
                {
                    Vector2 start = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(segment.start.X, segment.start.Y) : segment.start);
                    Vector2 end = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(segment.end.X, segment.end.Y) : segment.end);
                    // Only the first segment, which starts at the caster, is lifted by
                    // HeightOffset; later ones start at enemy centers.
                    if (first && HeightOffset != 0f)
                    {
                        start.Y -= HeightOffset;
                        first = false;
                    }
                    Projectile.DrawLightning(sprite_batch, start, end, Color.Yellow, alpha);
                }
            }
            else
            {
                // Non-lightning chains, and lightning chains with no segments, reach this branch.
                // With no segments yet, or none found, the plain projectile sprite is drawn.
                if (segments.Count <= 0)
                {
                    base.Draw(sprite_batch);
                    return;
                }
                float beamAlpha = (finished ? Math.Clamp(fadeTimer / 0.25f, 0f, 1f) : 1f);
                if (beamAlpha <= 0f)
                {
                    return;
                }
                Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
                if (pixel == null)
                {
                    base.Draw(sprite_batch);
                    return;
                }
                Color beamColor = Color.Aquamarine;
                bool firstBeam = true;
                foreach (var beam in segments)
                {
                    var (beamStart, beamEnd, _) = beam;
                    Vector2 start = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(beamStart.X, beamStart.Y) : beamStart);
                    Vector2 end = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(beamEnd.X, beamEnd.Y) : beamEnd);
                    if (firstBeam && HeightOffset != 0f)
                    {
                        start.Y -= HeightOffset;
                        firstBeam = false;
                    }
                    Vector2 delta = end - start;
                    float length = delta.Length();
                    // Zero-length beams are skipped so Atan2 and the scale get no degenerate
                    // input.
                    if (!(length < 0.0001f))
                    {
                        float rotation = (float)Math.Atan2(delta.Y, delta.X);
                        // Origin (0, 0.5) on the one-pixel texture anchors each beam at its start,
                        // vertically centered, so scaling by (length, width) stretches it to the
                        // end point. Passes of width 14, 6 and 2 form an outer glow, a body and a
                        // white core.
                        Vector2 origin = new Vector2(0f, 0.5f);
                        sprite_batch.Draw(pixel, start, null, beamColor * (0.25f * beamAlpha), rotation, origin, new Vector2(length, 14f), SpriteEffects.None, 0f);
                        sprite_batch.Draw(pixel, start, null, beamColor * (0.6f * beamAlpha), rotation, origin, new Vector2(length, 6f), SpriteEffects.None, 0f);
                        sprite_batch.Draw(pixel, start, null, Color.White * beamAlpha, rotation, origin, new Vector2(length, 2f), SpriteEffects.None, 0f);
                    }
                }
            }
        }
    }
}
