/*
 * Draws the hero and all of its short-lived visual effects in screen space, plus a separate
 * overlay with status text. Render draws beams, arcs and active effects first, then stops if the
 * hero is invisible, and otherwise projects the hero's position once and passes that point to
 * every later step. Dead heroes get only a fading sprite; living heroes get auras, pulses, motes,
 * totems and streaks, then a tint and alpha picked from status timers, then the outlined sprite
 * with bolt effects behind it and bolt streaks in front, then charge, tier and flash glows.
 * Footstep dust is spawned by EmitParticles into the shared Particles list, aged and pruned by
 * UpdateParticles, and drawn by DrawParticles. The class offset helpers turn a per-class height
 * factor into screen offsets and a depth value.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using Game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class Hero
    {
        // ================================================================ //
        //  DRAW
        // ================================================================ //

        public void Render( SpriteBatch spriteBatch )
        {
            // These three draw before the invisibility check, so beams, arcs and effects stay on
            // screen while the hero is hidden.
            DrawActiveEffects( spriteBatch );
            DrawBeams( spriteBatch );
            DrawArcs( spriteBatch );

            if ( IsInvisible() )
                return;

            // In isometric mode the world position is projected to screen; otherwise it is used as
            // is. Every world position drawn below follows the same pattern.
            Vector2 screenPos = Camera.IsIsometric ? Camera.Project( Position.X, Position.Y ) : Position;

            if ( LiftTimer > 0f )
            {
                // The hop height follows a half sine over the ratio LiftTimer/DashDuration: at
                // ratio 1 or 0 the offset is zero, and at ratio 0.5 lift is 0.5, sin(π/2) = 1, so
                // the sprite rises the full 190 pixels.
                float lift = 1f - MathHelper.Clamp( LiftTimer / DashDuration, 0f, 1f );
                screenPos.Y -= (float) Math.Sin( lift * Math.PI ) * 190f;
            }

            if ( IsDead() )
            {
                // A dead hero in first-person view draws nothing at all.
                if ( Camera.IsFirstPerson )
                    return;

                // Linear fade over 1.6 seconds: FadeTime 0 gives full opacity, 0.8 gives 0.5, and
                // 1.6 or more gives 0.
                float fade = MathHelper.Clamp( 1f - FadeTime / 1.6f, 0f, 1f );
                FrameCache frames = SpriteLibrary.GetLoadedSprite( AttackController.SheetIndex(), TextureName );
                Texture2D sheet = frames.GetFrame( AttackController.Direction() );
                // The corpse is drawn without outline or status bars, and the early return skips
                // every other layer.
                SpriteAnimator.DrawFrame( spriteBatch, sheet, frames, FrameIndex, screenPos, 497f, Color.White * fade, 1f );
                return;
            }

            if ( AuraTimer3 > 0f )
            {
                // Alpha is AuraTimer3/2 clamped to 0..1 and scaled by 0.75, so a timer of 1 gives
                // 0.375 and any timer of 2 or more gives 0.75.
                float auraAlpha = MathHelper.Clamp( AuraTimer3 / 2f, 0f, 1f ) * 0.75f;
                // The aura is drawn at AuraPosition, not at the hero's own position.
                Vector2 auraPos = Camera.IsIsometric ? Camera.Project( AuraPosition.X, AuraPosition.Y ) : AuraPosition;
                AttackController.Draw( spriteBatch, auraPos, 497f, new Color( 190, 120, 255 ) * auraAlpha, 1f );
            }

            foreach ( TimedPulse pulse in PendingBlasts2 )
            {
                // Remaining/4 is clamped to a floor of 0.25, so a pulse never drops below 0.2
                // alpha; Remaining 2 gives 0.5 × 0.8 = 0.4.
                float pulseAlpha = MathHelper.Clamp( pulse.Remaining / 4f, 0.25f, 1f ) * 0.8f;
                Vector2 pulsePos = Camera.IsIsometric ? Camera.Project( pulse.Position.X, pulse.Position.Y ) : pulse.Position;
                AttackController.Draw( spriteBatch, pulsePos, 497f, new Color( 190, 120, 255 ) * pulseAlpha, 1f );
            }

            foreach ( OrbitingOrb mote in Motes )
            {
                // Motes fade with Life over 1.5 seconds but keep at least 0.2 of GlowAlpha. They
                // are drawn at 447.3, slightly smaller than the hero's 497.
                float moteAlpha = MathHelper.Clamp( mote.Life / 1.5f, 0.2f, 1f ) * GlowAlpha;
                Vector2 motePos = Camera.IsIsometric ? Camera.Project( mote.Position.X, mote.Position.Y ) : mote.Position;
                AttackController.Draw( spriteBatch, motePos, 447.3f, new Color( 150, 200, 255 ) * moteAlpha, 1f );
            }

            // Both textures are fetched once for the totem and streak loops; each can be null, and
            // each block that uses one checks it first.
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();

            foreach ( Bomb totem in Totems )
            {
                Vector2 totemPos = Camera.IsIsometric ? Camera.Project( totem.Position.X, totem.Position.Y ) : totem.Position;
                // Fuse is clamped to 0.3..1, so a totem stays at least 30% visible until it leaves
                // the list.
                float totemAlpha = MathHelper.Clamp( totem.Fuse / 1f, 0.3f, 1f );

                if ( pixel != null )
                {
                    Color trim = new Color( 255, 200, 90 );
                    // The totem is built from the pixel texture: a 68×20 base, a 52×40 body on top
                    // of it, a 3-pixel trim strip along the body's top edge, and a 6×34 pole
                    // reaching 78 pixels above the base.
                    spriteBatch.Draw( pixel, new Rectangle( (int) totemPos.X - 34, (int) totemPos.Y - 10, 68, 20 ), new Color( 60, 45, 20 ) * totemAlpha );
                    spriteBatch.Draw( pixel, new Rectangle( (int) totemPos.X - 26, (int) totemPos.Y - 46, 52, 40 ), new Color( 90, 70, 35 ) * totemAlpha );
                    spriteBatch.Draw( pixel, new Rectangle( (int) totemPos.X - 26, (int) totemPos.Y - 46, 52, 3 ), trim * totemAlpha );
                    spriteBatch.Draw( pixel, new Rectangle( (int) totemPos.X - 3, (int) totemPos.Y - 78, 6, 34 ), trim * totemAlpha );
                }
                if ( glow != null )
                {
                    // The scale throbs between 0.88 and 1.12 at 9 radians per second of game time.
                    float throb = 1f + 0.12f * MathF.Sin( (float) MainGame.Instance().Elapsed().TotalSeconds * 9f );
                    Vector2 origin = new Vector2( glow.Width / 2f, glow.Height / 2f );
                    // The glow sits 60 pixels above the base, inside the pole, which spans 44 to
                    // 78 pixels up.
                    Vector2 top = totemPos + new Vector2( 0f, -60f );
                    spriteBatch.Draw( glow, top, null, new Color( 255, 200, 90 ) * ( 0.5f * totemAlpha ), 0f, origin, 1.6f * throb, SpriteEffects.None, 0f );
                    spriteBatch.Draw( glow, top, null, Color.White * ( 0.8f * totemAlpha ), 0f, origin, 0.8f, SpriteEffects.None, 0f );
                }
            }

            if ( glow != null )
            {
                // Each streak is drawn twice, rotated to its travel direction: a wide orange glow
                // stretched 2.2 by 1.2, and a thinner white core whose height is GlowAlpha.
                Vector2 origin = new Vector2( glow.Width / 2f, glow.Height / 2f );
                foreach ( ChainLink streak in Streaks )
                {
                    Vector2 streakPos = Camera.IsIsometric ? Camera.Project( streak.Position.X, streak.Position.Y ) : streak.Position;
                    float rotation = MathF.Atan2( streak.Direction.Y, streak.Direction.X );
                    spriteBatch.Draw( glow, streakPos, null, new Color( 255, 120, 40 ) * GlowAlpha, rotation, origin, new Vector2( 2.2f, 1.2f ), SpriteEffects.None, 0f );
                    spriteBatch.Draw( glow, streakPos, null, Color.White * 0.9f, rotation, origin, new Vector2( 1.1f, GlowAlpha ), SpriteEffects.None, 0f );
                }
            }

            // FlashTimer2 fades the sprite in over 0.35 seconds: a timer of 0.35 or more gives
            // alpha 0, 0.175 gives 0.5, and an inactive timer gives 1.
            float alpha = FlashTimer2 > 0f ? MathHelper.Clamp( 1f - FlashTimer2 / 0.35f, 0f, 1f ) : 1f;
            // Later checks override earlier tints, so the order of priority is Daze, Shadow,
            // Curse, cooldown, Frost, Arcane. The alpha factors multiply together: cooldown plus
            // curse gives 0.55 × 0.35 ≈ 0.19.
            Color tint = ArcaneTimer > 0f ? new Color( 200, 150, 255 ) : Color.White;
            if ( FrostTimer > 0f )
                tint = new Color( 145, 205, 255 );
            if ( ArcaneTimer > 0f )
                alpha *= GlowAlpha;
            if ( AttackCooldown > 0f )
            {
                tint = new Color( 140, 140, 220 );
                alpha *= 0.55f;
            }
            if ( CurseTimer2 > 0f )
            {
                tint = new Color( 150, 90, 220 );
                alpha *= 0.35f;
            }
            if ( ShadowTimer > 0f )
            {
                tint = BloodColor;
                // Shadow alpha flickers between 0.15 and 0.25 at 19 radians per second of Clock.
                alpha *= 0.2f + 0.05f * MathF.Sin( Clock * 19f );
            }
            if ( DazeTimer > 0f )
                tint = new Color( 225, 215, 190 );

            // ColorFadeTime is a point on Clock, and the hit flash runs during the last 0.35
            // seconds before it. The first 30% of that window blends toward white with a weight
            // falling from 0.9 to 0, and the rest blends toward red along a sine with a peak of
            // 0.8. For example, 0.1 seconds left gives progress ≈ 0.714 and a red weight of 0.8 ×
            // sin(0.59π) ≈ 0.77.
            float colorFade = ColorFadeTime - Clock;
            if ( colorFade > 0f )
            {
                float fadeProgress = 1f - colorFade / 0.35f;
                tint = fadeProgress < 0.3f
                    ? Color.Lerp( tint, Color.White, 0.9f * ( 1f - fadeProgress / 0.3f ) )
                    : Color.Lerp( tint, Color.Red, 0.8f * MathF.Sin( ( fadeProgress - 0.3f ) / 0.7f * MathF.PI ) );
            }
            if ( BurnTimer2 > 0f )
            {
                float burn = BurnTimer2;
                // The red weight uses the smoothstep curve burn²(3 − 2·burn): BurnTimer2 0.5 gives
                // 0.5, scaled to 0.35; a value of 1 gives the full 0.7.
                tint = Color.Lerp( tint, new Color( 255, 45, 45 ), 0.7f * burn * burn * ( 3f - 2f * burn ) );
            }
            // From here the draw order sets the layering: trail, dust, orbiters and back bolt
            // effects go under the sprite, and bolt streaks, auras and status bars go over it.
            // Every hero-sized draw is scaled by GetRangeScale.
            DrawTrail( spriteBatch, Embers, 497f * GetRangeScale() );
            DrawParticles( spriteBatch );
            DrawOrbiters( spriteBatch );
            DrawBoltEffects( spriteBatch, Bolts, screenPos );
            // First-person view skips the outlined sprite, but DrawAt on the next line is still
            // called.
            if ( !Camera.IsFirstPerson )
                DrawOutlined( AttackController, spriteBatch, screenPos, 497f * GetRangeScale(), tint, alpha );
            AttackController.DrawAt( screenPos, 497f * GetRangeScale(), 0.24f, 0f, alpha );
            DrawBolts( spriteBatch, screenPos );
            DrawAura( spriteBatch, screenPos );
            DrawAura2( spriteBatch, screenPos );
            DrawStatusBars( spriteBatch, screenPos );

            // The charge glow starts above a ChargeLevel of 450.
            if ( IsCharged && ChargeLevel > 450f )
            {
                Texture2D chargeGlow = MainGame.Instance().pixelTexture2.Glow();
                if ( chargeGlow != null )
                {
                    // Charge is normalized against 3000. For example, ChargeLevel 1500 gives
                    // charge 0.5, a throb rate of 17 radians per second, and layer alphas of 0.355
                    // and 0.225.
                    float charge = MathHelper.Clamp( ChargeLevel / 3000f, 0f, 1f );
                    float throb = 1f + 0.08f * MathF.Sin( (float) MainGame.Instance().Elapsed().TotalSeconds * ( 10f + 14f * charge ) );
                    Vector2 origin = new Vector2( chargeGlow.Width / 2f, chargeGlow.Height / 2f );
                    Color chargeColor = new Color( 140, 210, 255 );
                    // Dividing by the texture width makes the glow about 497 pixels wide at factor
                    // 1, whatever the texture's size, before the charge factor and throb are
                    // applied.
                    float scale = 497f / chargeGlow.Width * ( 0.35f + RingThickness * charge ) * throb;
                    spriteBatch.Draw( chargeGlow, screenPos, null, chargeColor * ( 0.18f + 0.35f * charge ), 0f, origin, scale * 1.3f, SpriteEffects.None, 0f );
                    spriteBatch.Draw( chargeGlow, screenPos, null, Color.White * ( 0.1f + 0.25f * charge ), 0f, origin, scale * 0.7f, SpriteEffects.None, 0f );
                }
            }

            // ---------------------------------------------------------- //

            if ( MainGame.Instance().HasTierFive() )
            {
                Texture2D tierGlow = MainGame.Instance().pixelTexture2.Glow();
                if ( tierGlow != null )
                {
                    // The tier-five halo throbs slowly, at 2.2 radians per second with ±10% scale,
                    // using ShadowColor at 30% on the outer ring and white at 12% inside.
                    float seconds = (float) MainGame.Instance().Elapsed().TotalSeconds;
                    float throb = 1f + 0.1f * MathF.Sin( seconds * 2.2f );
                    Vector2 origin = new Vector2( tierGlow.Width / 2f, tierGlow.Height / 2f );
                    float scale = 497f / tierGlow.Width * GlowAlpha * throb;
                    spriteBatch.Draw( tierGlow, screenPos, null, ShadowColor * 0.3f, 0f, origin, scale * 1.35f, SpriteEffects.None, 0f );
                    spriteBatch.Draw( tierGlow, screenPos, null, Color.White * 0.12f, 0f, origin, scale * 0.65f, SpriteEffects.None, 0f );
                }
            }

            // ---------------------------------------------------------- //

            if ( FlashTimer > 0f )
            {
                Texture2D flashGlow = MainGame.Instance().pixelTexture2.Glow();
                if ( flashGlow != null )
                {
                    // Three nested layers at scales 1.25, 1 and 0.65 share one intensity:
                    // FlashTimer 1 gives flash 0.5 and alphas of 0.175, 0.275 and 0.175.
                    float flash = MathHelper.Clamp( FlashTimer / 2f, 0f, 1f );
                    float throb = 1f + 0.1f * MathF.Sin( (float) MainGame.Instance().Elapsed().TotalSeconds * 14f );
                    Vector2 origin = new Vector2( flashGlow.Width / 2f, flashGlow.Height / 2f );
                    Color flashColor = new Color( 255, 225, 120 );
                    float scale = 497f / flashGlow.Width * 0.62f * throb;
                    spriteBatch.Draw( flashGlow, screenPos, null, flashColor * ( 0.35f * flash ), 0f, origin, scale * 1.25f, SpriteEffects.None, 0f );
                    spriteBatch.Draw( flashGlow, screenPos, null, flashColor * ( 0.55f * flash ), 0f, origin, scale, SpriteEffects.None, 0f );
                    spriteBatch.Draw( flashGlow, screenPos, null, Color.White * ( 0.35f * flash ), 0f, origin, scale * 0.65f, SpriteEffects.None, 0f );
                }
            }
        }

        // ---------------------------------------------------------- //

        public void RenderOverlay( SpriteBatch spriteBatch )
        {
            // The overlay is hidden for dead or invisible heroes, even though Render still draws
            // the corpse.
            if ( IsDead() || IsInvisible() )
                return;

            DrawPulse( spriteBatch );

            Vector2 screenPos = Camera.IsIsometric ? Camera.Project( Position.X, Position.Y ) : Position;

            // The status panel is drawn only while IsActive2 returns false.
            if ( !MainGame.Instance().IsActive2() )
                DrawStatusPanel( spriteBatch, screenPos, GetHealth(), GetMaxHealth(), BonusAccumulator, TierLevel(), false, Outline );

            DrawPopupText( spriteBatch, screenPos );
        }

        // ---------------------------------------------------------- //
        //  Sprite with a dark outline
        // ---------------------------------------------------------- //

        internal static void DrawOutlined( SpriteAnimator animator, SpriteBatch spriteBatch, Vector2 position, float size, Color color, float alpha = 1f )
        {
            // Zero alpha exits before any of the nine draws; partial alpha is multiplied into the
            // fill color here and into the outline below.
            if ( alpha <= 0f )
                return;
            if ( alpha < 1f )
                color *= alpha;

            Color outline = Color.Black * ( 0.9f * alpha );

            // Eight copies offset by 4 pixels in every direction, diagonals included, are drawn in
            // black at 0.9 × alpha. The sprite drawn on top of them then shows a 4-pixel dark
            // border.
            for ( int x = -1; x <= 1; x++ )
            {
                for ( int y = -1; y <= 1; y++ )
                {
                    if ( x == 0 && y == 0 )
                        continue;

                    animator.Draw( spriteBatch, position + new Vector2( x * 4f, y * 4f ), size, outline, 1f );
                }
            }

            animator.Draw( spriteBatch, position, size, color, 1f );
        }

        // ---------------------------------------------------------- //
        //  DRAW - Slash arcs
        // ---------------------------------------------------------- //

        private void DrawArcs( SpriteBatch spriteBatch )
        {
            if ( Arcs.Count == 0 )
                return;

            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            // Without the pixel texture no arcs are drawn. Without the glow texture, burst arcs
            // fall through to the blade branch.
            if ( pixel == null )
                return;

            foreach ( FadingOrb arc in Arcs )
            {
                // Each arc lasts 0.3 seconds with a quadratic fade: Age 0.15 gives progress 0.5
                // and fade 0.75; Age 0.3 gives fade 0.
                float progress = arc.Age / 0.3f;
                float fade     = 1f - progress * progress;
                Vector2 center = Camera.IsIsometric ? Camera.Project( arc.Position.X, arc.Position.Y ) : arc.Position;

                if ( arc.IsBurst && glow != null )
                {
                    Vector2 origin = new Vector2( glow.Width / 2f, glow.Height / 2f );
                    // The outer burst grows from scale 1.6 by GlowHeight × progress and turns 2
                    // radians over its life; the white core counter-rotates and shrinks from 1.2
                    // to 0.6.
                    float scale    = 1.6f + GlowHeight * progress;
                    spriteBatch.Draw( glow, center, null, arc.Tint * ( 0.55f * fade ),
                        arc.Angle + progress * 2f, origin, scale, SpriteEffects.None, 0f );
                    spriteBatch.Draw( glow, center, null, Color.White * ( 0.9f * fade ),
                        -arc.Angle, origin, 1.2f * ( 1f - progress * 0.5f ), SpriteEffects.None, 0f );
                }
                else
                {
                    // The seed comes from the arc's position, so sparks keep the same layout frame
                    // to frame without calling the random generator.
                    int seed = (int) ( arc.Position.X * 13f + arc.Position.Y * 7f );

                    for ( int blade = 0; blade < 2; blade++ )
                    {
                        // The main blade is offset +0.35 radians and the second −0.5 radians at
                        // 70% of the size; the two spread apart as progress rises, while length
                        // grows from 95 to 150 and thickness shrinks from 9 to 2.5.
                        float angle     = arc.Angle + ( blade == 0 ? 0.35f : -0.5f ) + progress * 0.25f * ( blade == 0 ? 1f : -1f );
                        float length    = ( 95f + 55f * progress ) * ( blade == 0 ? 1f : 0.7f );
                        float thickness = MathHelper.Lerp( 9f, 2.5f, progress ) * ( blade == 0 ? 1f : 0.7f );

                        Vector2 dir   = new Vector2( MathF.Cos( angle ), MathF.Sin( angle ) );
                        // Starting half a length back centers the blade on the arc, and the (0,
                        // 0.5) origin centers its thickness on the line.
                        Vector2 start = center - dir * length * 0.5f;

                        spriteBatch.Draw( pixel, start, null, arc.Tint * ( 0.85f * fade ), angle,
                            new Vector2( 0f, 0.5f ), new Vector2( length, thickness ), SpriteEffects.None, 0f );
                        spriteBatch.Draw( pixel, start, null, Color.White * ( 0.9f * fade ), angle,
                            new Vector2( 0f, 0.5f ), new Vector2( length, Math.Max( 1.5f, thickness * 0.35f ) ), SpriteEffects.None, 0f );

                        // A 5×5 tip dot sits at the blade's end and drifts up to 8 pixels further
                        // out over the arc's life.
                        Vector2 tip = center + dir * ( length * 0.5f + 8f * progress );
                        spriteBatch.Draw( pixel, new Rectangle( (int) tip.X - 2, (int) tip.Y - 2, 5, 5 ), Color.White * fade );
                    }

                    Vector2 normal = new Vector2( -MathF.Sin( arc.Angle ), MathF.Cos( arc.Angle ) );
                    for ( int i = 0; i < 6; i++ )
                    {
                        // Bits of the hash pick each spark's values: the low 8 bits give jitter,
                        // the low 5 give extra distance, the low 2 give size, and bit 4 picks the
                        // color. For seed 0 and i = 1, hash 131 gives jitter ≈ 0.012, extra
                        // distance 3, size 5 and a white spark.
                        int hash = ( seed + i * 131 ) & 32767;
                        // Sparks alternate sides of the arc along its normal.
                        float side = i % 2 == 0 ? 1f : -1f;
                        float jitter = ( ( hash & 255 ) / 255f - 0.5f ) * 0.9f;
                        Vector2 sparkDir = normal * side + new Vector2( MathF.Cos( arc.Angle ), MathF.Sin( arc.Angle ) ) * jitter;
                        sparkDir.Normalize();
                        // Sparks start 14 pixels out and travel a further 46 to 77 pixels as
                        // progress reaches 1.
                        Vector2 sparkPos = center + sparkDir * ( 14f + progress * ( 46f + ( hash & 31 ) ) );
                        int size = 2 + ( hash & 3 );
                        Color sparkColor = ( hash & 4 ) == 0 ? Color.White : arc.Tint;

                        spriteBatch.Draw( pixel, new Rectangle( (int) sparkPos.X, (int) sparkPos.Y, size, size ), sparkColor * ( 0.9f * fade ) );
                    }
                }
            }
        }

        // ================================================================ //
        //  Helpers
        // ================================================================ //

        private float VerticalFraction()
        {
            return ClassHeightFactor( Class() );
        }

        private Vector2 VerticalOffset()
        {
            // This is a per-class vertical offset around the sprite's middle: the default factor
            // 0.75 gives (0.75 − 0.5) × 497 = 124.25 pixels down.
            return new Vector2( 0f, ( VerticalFraction() - 0.5f ) * 497f );
        }

        internal static float ClassHeightFactor( HeroClass heroClass )
        {
            // Classes without their own case use 0.75.
            float factor;
            switch ( heroClass )
            {
                case HeroClass.Tank:
                    factor = 0.73f;
                    break;
                case HeroClass.Holy:
                    factor = 0.66f;
                    break;
                case HeroClass.Shadow:
                    factor = 0.74f;
                    break;
                case HeroClass.Warrior:
                    factor = 0.74f;
                    break;
                case HeroClass.Assassin:
                    factor = 0.64f;
                    break;
                default:
                    factor = 0.75f;
                    break;
            }
            return factor;
        }

        internal static Vector2 ClassOffset( HeroClass heroClass )
        {
            float offset = ( ClassHeightFactor( heroClass ) - 0.5f ) * 497f;
            // In flat view the offset is vertical only; in first person it is zero.
            if ( !Camera.IsIsometric )
                return new Vector2( 0f, offset );
            if ( Camera.IsFirstPerson )
                return Vector2.Zero;

            // In isometric view the offset is split into equal x and y parts scaled by 300/240;
            // the default class gets 124.25 / 240 × 300 ≈ 155.3 on each axis.
            float diagonal = offset / 240f * 300f;
            return new Vector2( diagonal, diagonal );
        }

        internal static float ClassDepth( HeroClass heroClass )
        {
            Vector2 offset = ClassOffset( heroClass );
            // Isometric depth sums both axes, while flat view uses only y, each divided by 300.
            // The default class gets about 1.035 isometric and about 0.414 flat.
            return ( Camera.IsIsometric && !Camera.IsFirstPerson ? offset.X + offset.Y : offset.Y ) / 300f;
        }

        internal Vector2 HeroOffset() { return ClassOffset( Class() ); }
        internal Vector2 AnchorPosition() { return Position + HeroOffset(); }
        internal float DepthFactor() { return ClassDepth( Class() ); }

        // ================================================================ //
        //  Footstep dust
        // ================================================================ //

        private void UpdateParticles( float deltaTime )
        {
            // Ring intensity decays at 4 per second, from full to zero in 0.25 seconds, while
            // EmitParticles raises it at 8 per second during movement.
            RingIntensity = MathHelper.Clamp( RingIntensity - deltaTime * 4f, 0f, 1f );

            // Particles reuse BeamSegment fields: MinWidth is age, MaxWidth is lifespan, Start is
            // position, End is velocity and Life is pixel size. The backwards loop keeps RemoveAt
            // from skipping the next element, and surviving particles are written back to their
            // slot.
            for ( int i = Particles.Count - 1; i >= 0; i-- )
            {
                BeamSegment particle = Particles[ i ];
                particle.MinWidth += deltaTime;
                particle.Start    += particle.End * deltaTime;
                // Velocity is damped by 2.5 × deltaTime per step, for example to 96% at 16
                // milliseconds.
                particle.End      *= 1f - 2.5f * deltaTime;
                if ( particle.MinWidth >= particle.MaxWidth )
                    Particles.RemoveAt( i );
                else
                    Particles[ i ] = particle;
            }
        }

        private void EmitParticles( Vector2 direction, float deltaTime )
        {
            // Standing still spawns no dust and leaves the ring to decay.
            if ( direction == Vector2.Zero )
                return;

            RingIntensity = MathHelper.Clamp( RingIntensity + deltaTime * 8f, 0f, 1f );
            // Elapsed time accumulates, and one batch is emitted per full SpawnInterval, so a long
            // frame can emit several batches in one call.
            SpawnAccumulator += deltaTime;
            Random rng = MainGame.Instance().Rng;
            Vector2 perp = new Vector2( -direction.Y, direction.X );

            while ( SpawnAccumulator >= SpawnInterval )
            {
                SpawnAccumulator -= SpawnInterval;

                // Each batch spawns four particles at each of two feet 26 units either side of the
                // movement line, eight in all.
                for ( int side = -1; side <= 1; side += 2 )
                {
                    Vector2 foot = Position + perp * ( side * 26f );
                    for ( int i = 0; i < 4; i++ )
                    {
                        float angle = (float) ( rng.NextDouble() * MathF.PI * 2f );
                        Vector2 dir = new Vector2( MathF.Cos( angle ), MathF.Sin( angle ) );
                        float speed = 90f + (float) rng.NextDouble() * RingRadius;

                        BeamSegment particle = default( BeamSegment );
                        particle.Start    = foot + dir * ( 6f + (float) rng.NextDouble() * 14f );
                        // The velocity points in a random direction at 90 to 90 + RingRadius,
                        // minus the movement direction times BeamLength, so dust drifts behind the
                        // hero.
                        particle.End      = dir * speed - direction * BeamLength;
                        particle.MinWidth = 0f;
                        // Lifespans run 0.75 to 1.1 units of the deltaTime that UpdateParticles
                        // adds to age; sizes run 4 to 9 pixels; about 30% of particles take the
                        // Fading palette.
                        particle.MaxWidth = 1f * ( 0.75f + (float) rng.NextDouble() * 0.35f );
                        particle.Life     = 4f + (float) rng.NextDouble() * 5f;
                        particle.Fading   = rng.NextDouble() < 0.3;
                        Particles.Add( particle );
                    }
                }

                // New particles are appended, so dropping from the front removes the oldest ones
                // once the list exceeds 420.
                while ( Particles.Count > 420 )
                    Particles.RemoveAt( 0 );
            }
        }

        private void DrawParticles( SpriteBatch spriteBatch )
        {
            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            if ( pixel == null )
                return;

            Color classColor = SkillDatabase.GetClassColor( Class() );
            // The class's vertical offset is added to every ring row, rim dot and dust particle.
            Vector2 offset = VerticalOffset();

            if ( RingIntensity > 0.01f && !IsDead() )
            {
                Vector2 center = ( Camera.IsIsometric ? Camera.Project( Position.X, Position.Y ) : Position ) + offset;
                // The ring pulses between 0.8 and 1.0 of its size and is half as tall as it is
                // wide. At full intensity and full pulse that gives radii of 95 and 47.5, drawn as
                // 95 one-pixel rows.
                float pulse   = 0.9f + 0.1f * MathF.Sin( Clock * 9f );
                float radiusX = 95f * pulse * RingIntensity;
                float radiusY = radiusX * 0.5f;
                int rows = (int) radiusY;

                for ( int y = -rows; y <= rows; y++ )
                {
                    float v = y / radiusY;
                    // The half-width follows the ellipse equation, and rows narrower than one
                    // pixel are skipped.
                    float halfWidth = radiusX * MathF.Sqrt( Math.Max( 0f, 1f - v * v ) );
                    if ( halfWidth < 1f )
                        continue;

                    // The center row is brightest, and brightness falls linearly toward the top
                    // and bottom.
                    float falloff = 1f - MathF.Abs( v );
                    spriteBatch.Draw( pixel, new Rectangle( (int) ( center.X - halfWidth ), (int) center.Y + y, (int) ( halfWidth * 2f ), 1 ),
                        classColor * ( CurveStart * RingIntensity * ( 0.4f + GlowAlpha * falloff ) ) );
                }

                // Forty evenly spaced 3×3 dots, half-blended toward white, outline the ellipse
                // rim.
                int dotCount = 40;
                for ( int i = 0; i < dotCount; i++ )
                {
                    float angle = MathHelper.TwoPi * i / dotCount;
                    Vector2 dot = center + new Vector2( MathF.Cos( angle ) * radiusX, MathF.Sin( angle ) * radiusY );
                    spriteBatch.Draw( pixel, new Rectangle( (int) dot.X - 1, (int) dot.Y - 1, 3, 3 ),
                        Color.Lerp( classColor, Color.White, 0.5f ) * ( RingThickness * RingIntensity ) );
                }
            }

            foreach ( BeamSegment particle in Particles )
            {
                // Age runs from 0 to 1 over the particle's lifespan, and opacity falls as it
                // rises.
                float age = particle.MinWidth / particle.MaxWidth;
                float remaining = 1f - age;
                Vector2 pos = ( Camera.IsIsometric ? Camera.Project( particle.Start.X, particle.Start.Y ) : particle.Start ) + offset;
                // Size shrinks to half over the lifespan with a minimum of 2: Life 6 at age 0.5
                // gives 6 × 0.75 = 4.5, truncated to 4.
                int size = Math.Max( 2, (int) ( particle.Life * ( 1f - 0.5f * age ) ) );
                // Fading particles start white and move toward the class color; the rest start
                // from a lightened class color and move toward the class color times GlowAlpha.
                Color color = particle.Fading
                    ? Color.Lerp( Color.White, classColor, age * 0.7f )
                    : Color.Lerp( Color.Lerp( classColor, Color.White, 0.25f ), classColor * GlowAlpha, age );
                spriteBatch.Draw( pixel, new Rectangle( (int) pos.X - size / 2, (int) pos.Y - size / 2, size, size ), color * ( 0.95f * remaining ) );
            }
        }

        // ================================================================ //
        //  Bolts
        // ================================================================ //

        private void DrawBolts( SpriteBatch spriteBatch, Vector2 screenPos )
        {
            // This is the front pass, drawn after the sprite; DrawBoltEffects is the back pass,
            // drawn before it.
            DrawBoltStreaks( spriteBatch, Bolts, screenPos );
        }

        private static bool IsExpired( ImpactSettings bolt )
        {
            // A bolt counts as expired once its Sweep reaches GlowHeight.
            return bolt.Sweep >= GlowHeight;
        }

        private static bool IsFacingUp( ImpactSettings bolt )
        {
            // True when the angle lies between π/6 and 5π/6, where its sine is at least 0.5.
            return MathF.Sin( bolt.Angle ) >= 0.5f;
        }

        internal static void DrawBoltEffects( SpriteBatch spriteBatch, List<ImpactSettings> bolts, Vector2 origin )
        {
            // This pass needs GlowRenderer and a view other than first person; unlike the front
            // pass it has no pixel fallback.
            if ( bolts.Count == 0 || !GlowRenderer.IsReady() || Camera.IsFirstPerson )
                return;

            foreach ( ImpactSettings bolt in bolts )
            {
                bool expired = IsExpired( bolt );
                // Bolts that are not facing up go here, and expired bolts go in both passes,
                // clipped Above here and Below in the front pass.
                if ( expired || !IsFacingUp( bolt ) )
                {
                    // Duration is floored at 0.01 so a zero duration cannot divide by zero.
                    GlowRenderer.AddSecondaryGlow( origin, bolt.Radius, bolt.Height, bolt.Sweep,
                        bolt.Age / Math.Max( 0.01f, bolt.Duration ), bolt.Reversed, bolt.Tint, bolt.GlowTint, bolt.Width,
                        expired ? GlowRenderer.ClipMode.Above : GlowRenderer.ClipMode.None, 0.2f, 0.56f, 1f );
                }
            }

            // All glows queued in the loop are drawn in a single flush.
            GlowRenderer.Flush( spriteBatch );
        }

        internal static void DrawBoltStreaks( SpriteBatch spriteBatch, List<ImpactSettings> bolts, Vector2 origin )
        {
            // The anchor holds the origin for GetOrbitPoint, which takes it by reference in the
            // fallback path.
            AnchorPoint2 anchor;
            anchor.Position = origin;
            if ( bolts.Count == 0 )
                return;

            // With GlowRenderer available outside first person, only facing-up or expired bolts
            // are queued, and the pixel fallback below is skipped.
            if ( GlowRenderer.IsReady() && !Camera.IsFirstPerson )
            {
                foreach ( ImpactSettings bolt in bolts )
                {
                    bool expired = IsExpired( bolt );
                    if ( expired || IsFacingUp( bolt ) )
                    {
                        GlowRenderer.AddGlow( anchor.Position, bolt.Radius, bolt.Height, bolt.Sweep,
                            bolt.Age / Math.Max( 0.01f, bolt.Duration ), bolt.Reversed, bolt.Tint, bolt.GlowTint, bolt.Width,
                            expired ? GlowRenderer.ClipMode.Below : GlowRenderer.ClipMode.None, 0.2f, 0.56f, 1f );
                    }
                }
                return;
            }

            // The fallback draws every bolt as a tapered ribbon of pixel segments along the orbit.
            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            if ( pixel == null )
                return;

            foreach ( ImpactSettings bolt in bolts )
            {
                float progress = MathHelper.Clamp( bolt.Age / bolt.Duration, 0f, 1f );
                // Ease-out curve: progress 0.5 gives 0.75, so the head moves fastest at the start.
                float eased = 1f - ( 1f - progress ) * ( 1f - progress );
                float sign = bolt.Reversed ? -1f : 1f;
                // The head sweeps 2.5 radians, from Angle − 1.25 to Angle + 1.25, with Reversed
                // flipping the direction. The trail grows behind it up to 1.9 radians and is
                // skipped while it is under 0.05.
                float headAngle = bolt.Angle - sign * 2.5f * 0.5f + sign * eased * 2.5f;
                float trailLength = Math.Min( eased * 2.5f, 1.9f );
                if ( trailLength < 0.05f )
                    continue;

                // Full opacity until 70% of the duration, then linear down to zero: progress 0.85
                // gives 0.5.
                float fade = progress < 0.7f ? 1f : 1f - ( progress - 0.7f ) / 0.3f;
                Vector2 previous = GetOrbitPoint( headAngle, ref anchor );

                // Eighteen segments step backwards along the trail; taper falls from 17/18 to 0,
                // and width from about 24 down to 3.
                for ( int i = 1; i <= 18; i++ )
                {
                    float taper = 1f - i / 18f;
                    Vector2 next = GetOrbitPoint( headAngle - sign * trailLength * i / 18f, ref anchor );
                    Vector2 segment = next - previous;
                    float length = segment.Length();
                    // Segments under 0.3 pixels are skipped, and one pixel of extra length
                    // overlaps the joints.
                    if ( length > 0.3f )
                    {
                        float rotation = MathF.Atan2( segment.Y, segment.X );
                        float width = 3f + 24f * taper * taper;
                        spriteBatch.Draw( pixel, previous, null, bolt.Tint * ( 0.8f * fade * taper ), rotation,
                            new Vector2( 0f, 0.5f ), new Vector2( length + 1f, width ), SpriteEffects.None, 0f );
                        spriteBatch.Draw( pixel, previous, null, Color.White * ( 0.75f * fade * taper * taper ), rotation,
                            new Vector2( 0f, 0.5f ), new Vector2( length + 1f, Math.Max( 2f, width * 0.35f ) ), SpriteEffects.None, 0f );
                    }
                    previous = next;
                }

                if ( glow != null )
                {
                    Vector2 glowOrigin = new Vector2( glow.Width / 2f, glow.Height / 2f );
                    // Head glows are drawn only when the glow texture exists.
                    Vector2 head = GetOrbitPoint( headAngle, ref anchor );
                    spriteBatch.Draw( glow, head, null, bolt.Tint * ( GlowAlpha * fade ), 0f, glowOrigin, 1.5f, SpriteEffects.None, 0f );
                    spriteBatch.Draw( glow, head, null, Color.White * ( 0.9f * fade ), 0f, glowOrigin, 0.8f, SpriteEffects.None, 0f );
                }
            }
        }

        // ================================================================ //
        //  Beams
        // ================================================================ //

        private void DrawBeams( SpriteBatch spriteBatch )
        {
            if ( Projectiles.Count == 0 )
                return;

            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            // One elapsed-time value is shared by all beams, and the textures are passed on even
            // when null.
            float time = (float) MainGame.Instance().Elapsed().TotalSeconds;

            foreach ( ProjectileSettings beam in Projectiles )
            {
                DrawChargedBeam( spriteBatch, pixel, glow, time, beam.Start, beam.End, beam.Width, beam.Charged,
                    beam.Intensity, beam.Tint, beam.Points, beam.Segments, beam.Age, beam.Duration, beam.Flicker );
            }
        }
    }
}
