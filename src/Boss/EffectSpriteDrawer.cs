/*
 * Draws one frame of an animated sprite through a custom shader effect. IsEffectReady loads the
 * effect and its parameter handles once, on first use. DrawAnimatedSprite finds the frame's cell
 * in a sprite-sheet grid, widens that rectangle by a margin on every side, and passes frame,
 * lighting, shadow, time and noise values to the effect. It then ends the caller's sprite batch,
 * draws the frame in an immediate batch bound to the effect, and begins a new deferred point-clamp
 * batch with the same transform. The caller's batch must therefore be begun on entry, and it is
 * left begun on return.
 */
using System;
using Game;
using Gameplay;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Boss;

internal static class EffectSpriteDrawer
{
    /// <summary>
    /// Margin added on every side, as a fraction of frame width: a 64 px frame gets ceil(64 × 0.19)
    /// = ceil(12.16) = 13 px.
    /// </summary>
    private const float PaddingFraction = 0.19f;
    private static Effect effect;
    /// <summary>
    /// Ensures only one load attempt; after a failed load, IsEffectReady keeps returning false and
    /// never retries.
    /// </summary>
    private static bool loadAttempted;
    /// <summary>
    /// Handles are looked up once by name; any of them may be null if the effect lacks that
    /// parameter, which is why each SetValue below uses ?. .
    /// </summary>
    private static EffectParameter timeParam;
    private static EffectParameter frameBoundsParam;
    private static EffectParameter texelSizeParam;
    private static EffectParameter lightPositionParam;
    private static EffectParameter shadowScaleParam;
    private static EffectParameter paddingParam;
    private static EffectParameter lightAngleParam;
    private static EffectParameter noiseParam;

    public static bool IsEffectReady()
    {
        if (!loadAttempted)
        {
            loadAttempted = true;
            try
            {
                effect = MainGame.Instance().Content.Load<Effect>(LocalizedText.aig());
                timeParam = effect.Parameters[LocalizedText.a()];
                frameBoundsParam = effect.Parameters[LocalizedText.aiH()];
                texelSizeParam = effect.Parameters[LocalizedText.aih()];
                lightPositionParam = effect.Parameters[LocalizedText.aiI()];
                shadowScaleParam = effect.Parameters[LocalizedText.aii()];
                paddingParam = effect.Parameters[LocalizedText.aiJ()];
                lightAngleParam = effect.Parameters[LocalizedText.aij()];
                noiseParam = effect.Parameters[LocalizedText.aeE()];
            }
            catch
            {
                // Any exception while loading or looking up parameters leaves effect null, so
                // every later draw is skipped.
                effect = null;
            }
        }
        // Also turns false if the effect has since been disposed, even though it loaded
        // successfully.
        return effect != null && !((GraphicsResource)effect).IsDisposed;
    }

    public static void DrawAnimatedSprite(SpriteBatch spriteBatch, SpriteAnimator renderer, Vector2 screenPosition, float spriteScale, Color color, float opacity, float lightAngle, float lightHeight, float shadowStrength = 1f)
    {
        // Nearly invisible sprites (opacity at most 0.01), a null renderer, or an unavailable
        // effect produce no draw and leave the batch untouched.
        if (!(opacity <= 0.01f) && renderer != null && IsEffectReady())
        {
            d camera = MainGame.Instance().Camera;
            if (camera != null)
            {
                var (texture, animation, frame) = renderer.GetFrameInfo();
                if (texture != null && !((GraphicsResource)texture).IsDisposed && animation != null)
                {
                    int frameWidth = animation.SizeX();
                    int frameHeight = animation.SizeY();
                    // OriginY() is used below as the number of frames per sheet row, so it must be
                    // positive or the % and / would divide by zero.
                    if (!(frameWidth <= 0) && frameHeight > 0 && animation.OriginY() > 0)
                    {
                        // OriginX() bounds the frame index. Example: OriginY 4, frame 6, 32×48
                        // frames gives sourceX = (6 % 4) × 32 = 64 and sourceY = (6 / 4) × 48 =
                        // 48.
                        frame = Math.Clamp(frame, 0, Math.Max(0, animation.OriginX() - 1));
                        int sourceX = frame % animation.OriginY() * frameWidth;
                        int sourceY = frame / animation.OriginY() * frameHeight;
                        int padding = (int)MathF.Ceiling((float)frameWidth * PaddingFraction);
                        // For frames on the sheet's left or top edge, the padded rectangle starts
                        // at negative coordinates. The exact frame extent is passed separately
                        // through frameBoundsParam.
                        Rectangle paddedSource = new Rectangle(sourceX - padding, sourceY - padding, frameWidth + padding * 2, frameHeight + padding * 2);
                        // Scales the frame so its width becomes Scale() × spriteScale units; for
                        // example, Scale 64, width 32 and spriteScale 1 give 2.
                        float drawScale = spriteScale * (float)animation.Scale() / (float)frameWidth;
                        float textureWidth = texture.Width;
                        float textureHeight = texture.Height;
                        // Frame bounds in UV space, inset by half a texel so each edge falls on a
                        // texel centre.
                        frameBoundsParam?.SetValue(new Vector4(((float)sourceX + 0.5f) / textureWidth, ((float)sourceY + 0.5f) / textureHeight, ((float)sourceX + (float)frameWidth - 0.5f) / textureWidth, ((float)sourceY + (float)frameHeight - 0.5f) / textureHeight));
                        // A 256 px wide frame gives a step of one texel; a 128 px frame gives half
                        // a texel.
                        float texelStep = (float)frameWidth / 256f;
                        texelSizeParam?.SetValue(new Vector2(texelStep / textureWidth, texelStep / textureHeight));
                        lightPositionParam?.SetValue(new Vector2(0.5f, 0.5f + lightHeight));
                        shadowScaleParam?.SetValue(new Vector2(0.15f, 0.075f * (float)frameWidth / (float)frameHeight) * shadowStrength);
                        paddingParam?.SetValue(new Vector2((float)padding / (float)frameWidth, (float)padding / (float)frameHeight));
                        lightAngleParam?.SetValue(MathHelper.Clamp(lightAngle, 0f, 1f));
                        // Wraps at one hour so the float stays small and keeps its fractional
                        // precision over long sessions.
                        timeParam?.SetValue((float)(MainGame.Instance().Elapsed().TotalSeconds % 3600.0));
                        noiseParam?.SetValue(NoiseTexture.BuildNoiseTexture(((GraphicsResource)spriteBatch).GraphicsDevice));
                        Matrix transformationMatrix = camera.a();
                        // Opacity replaces the colour's alpha rather than multiplying it.
                        Color color2 = new Color(color.R, color.G, color.B, (byte)(MathHelper.Clamp(opacity, 0f, 1f) * 255f));
                        // The effect can only be attached at Begin, so the caller's batch is ended
                        // here, which flushes its queued sprites first.
                        spriteBatch.End();
                        ((GraphicsResource)spriteBatch).GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;
                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, effect, transformationMatrix);
                        // The origin adds the padding to half the frame size, so screenPosition
                        // marks the centre of the real frame, not of the padded rectangle.
                        spriteBatch.Draw(texture, screenPosition, paddedSource, color2, 0f, new Vector2((float)frameWidth / 2f + (float)padding, (float)frameHeight / 2f + (float)padding), drawScale, SpriteEffects.None, 0f);
                        spriteBatch.End();
                        // Restarts a deferred, point-clamp batch with the same matrix so the
                        // caller can keep drawing.
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, transformationMatrix);
                    }
                }
            }
        }
    }
}
