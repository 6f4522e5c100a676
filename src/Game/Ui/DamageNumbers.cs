/*
 * Animates floating damage numbers as a small ring buffer of up to eight live entries, each
 * passing from pop to glide to arrival by the time since its pop ended. TrySpawn either starts a
 * new entry or merges the hit into the newest one, and it rebuilds that entry's text and scale.
 * DrawAll prunes expired entries and then makes two passes. The first pass computes per-frame
 * visuals and draws the additive glows, rings and rays, then DrawFadeLayer restarts the sprite
 * batch with a shader for one strip per entry. The second pass draws the numerals on top.
 */
using System;
using System.Text;
using EvvaBex.Settings;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Ui;

/// <summary>
/// Floating combat numbers for the HUD: each number pops above the hero, merges further hits while it
/// is still popping, glides along a cubic Bezier into the gauge, and lands there with a swell, a glow,
/// rings and a burst of rays. A shader-driven fade layer is drawn beneath the text when available.
/// </summary>
internal static class DamageNumbers {
    private const int SlotCapacity = 8;
    /// <summary>
    /// Phase timings in seconds: a number pops until its EndTime, glides for GlideDuration after
    /// that, then lands over ArrivalDuration, so Prune keeps it until EndTime plus 1.55 seconds.
    /// </summary>
    private const float PopGrowTime = 0.15f;
    private const float PopDuration = 0.42f;
    private const float GlideDuration = 1.05f;
    private const float ArrivalDuration = 0.5f;
    /// <summary>
    /// Screen-space height of the pop point above the anchor, before zoom and UI scale adjust it;
    /// MinLift is the floor on that result.
    /// </summary>
    private const float BaseLift = 505f;
    private const float MinLift = 225f;
    private const float MinScreenY = 96f;
    private const float BaseScale = 1.1f;
    /// <summary>
    /// Caps the growth factor that UpdateScale applies to BaseScale, so no number is drawn larger
    /// than 2.2 times font size from scaling alone.
    /// </summary>
    private const float MaxScaleFactor = 2f;
    private const float HitScaleStep = 0.2f;
    private const float ArrivalScale = 0.62f;
    /// <summary>
    /// The glide's sideways bulge is 12% to 19.2% of screen width, picked per number by its Seed.
    /// </summary>
    private const float GlideSpreadBase = 0.12f;
    private const float GlideSpreadRange = 0.072f;
    private const int RayCount = 6;
    private const int GlowSize = 128;
    private const float RingRadius = 0.78f;
    /// <summary>
    /// The fade strip is this many digit heights tall; its width follows from the noise row chosen
    /// in DrawFadeLayer.
    /// </summary>
    private const float FadeHeightFactor = 5.2f;

    public static readonly bool IsEnabled = true;

    private static readonly Color PopColor = new Color(255, 72, 60);
    private static readonly Color EmberColor = new Color(255, 176, 124);
    private static readonly Color GlowColor = new Color(255, 64, 40);

    /// <summary>
    /// Slots and texts are indexed by ring position, while visuals are indexed by draw order within
    /// one DrawAll call, so the two do not share an index.
    /// </summary>
    private static readonly DamageSlot[] slots = new DamageSlot[SlotCapacity];
    private static readonly DamageVisual[] visuals = new DamageVisual[SlotCapacity];
    private static readonly StringBuilder[] texts = new StringBuilder[SlotCapacity];

    /// <summary>
    /// The oldest live entry sits at firstSlot and the newest at (firstSlot + slotCount - 1) modulo
    /// the capacity.
    /// </summary>
    private static int firstSlot;
    private static int slotCount;
    /// <summary>
    /// State of the linear congruential generator behind NextRandom; it is never reseeded, so spawn
    /// variations follow one fixed sequence from start-up.
    /// </summary>
    private static uint randomState = 2654435769u;

    private static Texture2D glowTexture;
    /// <summary>
    /// The generated texture is twice as wide as it is tall: these rectangles select its glow half
    /// and its ring half, and both share the same centre origin.
    /// </summary>
    private static readonly Rectangle GlowSource = new Rectangle(0, 0, GlowSize, GlowSize);
    private static readonly Rectangle RingSource = new Rectangle(GlowSize, 0, GlowSize, GlowSize);
    private static readonly Vector2 GlowOrigin = new Vector2(GlowSize * 0.5f);

    private static Effect fadeEffect;
    /// <summary>
    /// Set before the first load attempt so that the shader is requested only once, whether or not
    /// loading succeeds.
    /// </summary>
    private static bool fadeEffectLoaded;
    private static EffectParameter timeParameter;

    private static SpriteFont measuredFont;
    /// <summary>
    /// Defaults used until MeasureDigitMetrics reads the real glyph metrics of the font in use.
    /// </summary>
    private static float digitHeight = 34f;
    private static float digitCenterY = 22f;

    /// <summary>
    /// Drops every live entry by clearing the ring counters; the slot data stays and is overwritten
    /// by later spawns.
    /// </summary>
    public static void Reset() {
        firstSlot = 0;
        slotCount = 0;
    }

    /// <summary>
    /// Returns false when nothing is shown: zero or negative damage, no font, the setting off, or
    /// the gauge window closed; reference is the amount that UpdateScale measures TotalDamage
    /// against.
    /// </summary>
    public static bool TrySpawn(Vector2 position, long amount, long reference) {
        if (!IsEnabled || amount <= 0L) return false;

        MainGame game = MainGame.Instance();
        SpriteFont font = game?.FontMedium;
        if (font == null || !SettingsManager.Current.ShowDamageNumbers) return false;

        double now = game.Elapsed()
            .TotalSeconds;
        if (!GaugeRenderer.IsWithinWindow(now)) return false;

        // Pruning first frees the slots of expired numbers, so the capacity check below only
        // counts live ones.
        Prune(now);

        int index;
        if (slotCount > 0) {
            // Only the newest entry can absorb a hit; older ones are already gliding or landing.
            int lastIndex = (firstSlot + slotCount - 1) % SlotCapacity;
            ref DamageSlot last = ref slots[lastIndex];
            bool stillPopping = now < last.EndTime;
            // A hit while the newest number is still popping, or with every slot taken, is added to it.
            if (stillPopping || slotCount == SlotCapacity) {
                // Saturating add: a sum that would pass long.MaxValue is held at long.MaxValue
                // instead of wrapping negative.
                last.TotalDamage = last.TotalDamage > long.MaxValue - amount ? long.MaxValue : last.TotalDamage + amount;
                if (stillPopping) {
                    last.HitCount++;
                    if (now > last.StartTime) last.LastHitTime = now;
                    // Each merged hit extends the pop, but never past one second after it began: a
                    // pop started at 10.0 and hit at 10.3 ends at 10.72, while a hit at 10.7 ends
                    // it at 11.0 rather than 11.12.
                    last.EndTime = Math.Min(last.StartTime + 1.0, now + PopDuration);
                    last.Anchor = position;
                }

                UpdateScale(ref last, reference);
                BuildText(lastIndex, font);
                return true;
            }
        }

        // The full-buffer case merged above, so a free slot exists here and appending cannot
        // overwrite a live entry.
        index = (firstSlot + slotCount) % SlotCapacity;
        slotCount++;
        ref DamageSlot slot = ref slots[index];
        slot.StartTime = now;
        slot.EndTime = now + PopDuration;
        // A value below any StartTime means no follow-up hit yet, so DrawAll applies no punch to a
        // fresh number.
        slot.LastHitTime = -1.0;
        slot.Anchor = position;
        slot.TotalDamage = amount;
        slot.HitCount = 1;
        slot.HasAnchor = false;
        slot.HasFinished = false;
        // Per-number variation drawn in this order: Seed for the glide spread, a rise of 20 to 90
        // pixels, sideways drift of plus or minus 28 pixels and a vertical offset of up to 22
        // pixels.
        slot.Seed = NextRandom();
        slot.RiseSpeed = 20f + 70f * NextRandom();
        slot.DriftX = (NextRandom() - 0.5f) * 56f;
        slot.OffsetY = NextRandom() * 22f;

        // A random angle in radians that picks the fade-layer noise cell, phases the embers and
        // orients the first arrival ray.
        slot.Angle = NextRandom() * 6.28318548f;
        slot.Direction = new Vector2(MathF.Cos(slot.Angle), MathF.Sin(slot.Angle));

        UpdateScale(ref slot, reference);
        BuildText(index, font);
        return true;
    }

    /// <summary>
    /// Must be called inside an active SpriteBatch, because DrawFadeLayer ends that batch and
    /// begins a new one; now must use the same clock as TrySpawn.
    /// </summary>
    public static void DrawAll(SpriteBatch spriteBatch, double now) {
        if (slotCount == 0) return;

        // Pruning can empty the buffer, hence the second check before any drawing work.
        Prune(now);
        if (slotCount == 0) return;

        MainGame game = MainGame.Instance();
        SpriteFont font = game?.FontMedium;
        // Without a font no text can be measured or drawn, so every entry is dropped.
        if (font == null) {
            Reset();
            return;
        }

        EnsureGlowTexture(spriteBatch.GraphicsDevice);
        Vector2 gaugeOrigin = GaugeRenderer.Origin();
        float gaugeScale = GaugeRenderer.Scale();
        bool hasGlow = glowTexture != null;
        // First pass: phase logic and the additive effects; the numerals are left to the second
        // pass so they sit above the fade layer.
        for (int i = 0; i < slotCount; i++) {
            ref DamageSlot slot = ref slots[(firstSlot + i) % SlotCapacity];
            ref DamageVisual visual = ref visuals[i];

            float age = (float)(now - slot.StartTime);
            float sinceEnd = (float)(now - slot.EndTime);

            // Per-frame values read by the fade layer and the fill; cleared so a phase that skips them
            // draws nothing left over from an earlier frame.
            visual.Rotation = 0f;
            visual.TextAlpha = 0f;
            visual.LayerScale = 1f;
            visual.FadeAlpha = 0f;

            // sinceEnd picks the phase: negative while popping, under GlideDuration while gliding,
            // otherwise arriving.
            if (sinceEnd < 0f) {
                // POP — the number bursts above the hero; low health makes it heavier.
                Hero hero = game.Hero;
                float danger = 0f;
                if (hero != null && !hero.IsDead()) {
                    // While popping, the number follows the living hero; if the hero is null or
                    // dead it keeps the last anchor.
                    slot.Anchor = hero.Position;
                    // Danger rises from 0 at 45% health to 1 at 10%; for example, 27.5% health
                    // gives 0.5.
                    if (hero.GetMaxHealth() > 0L)
                        danger = Clamp01((0.45f - (float)((double)hero.GetHealth() / hero.GetMaxHealth())) / 0.35f);
                }

                // Weight feeds the fade shader's red channel: a first hit with zero intensity and
                // no danger gives 0.16, and large hits, merged hits and low health push it up to
                // 1.
                slot.Weight = Clamp01(0.16f + 0.5f * slot.Intensity + 0.07f * (slot.HitCount - 1) + 0.5f * danger);
                Vector2 anchor = GetScreenAnchor(game, ref slot);
                // Drifts the number up by as much as 14 pixels over its first second.
                anchor.Y -= 14f * Clamp01(age / 1f);
                slot.ScreenAnchor = anchor;
                slot.HasAnchor = true;

                // The scale grows from 0.35 to 1.5 with overshoot in the first 0.15 s and then
                // eases to 1; at age 0.12 it is about 1.55, and at 0.285 it is 1.125.
                float scale = age < PopGrowTime
                    ? MathHelper.Lerp(0.35f, 1.5f, EaseOutBack(age / PopGrowTime))
                    : MathHelper.Lerp(1.50f, 1f, EaseOutQuad(Clamp01((age - PopGrowTime) / (PopDuration - PopGrowTime))));

                float flash = 1f - Clamp01(age / 0.14f);
                float shade = 1f - Clamp01(age / 0.30f);
                // Only set when a later hit was merged; each hit adds up to 25% size, fading over
                // 0.2 s, and briefly restores flash and shade.
                if (slot.LastHitTime > slot.StartTime) {
                    // Each further hit punches the number again.
                    float sinceHit = (float)(now - slot.LastHitTime);
                    if (sinceHit < 0.2f)
                        scale *= 1f + 0.25f * (1f - sinceHit / 0.2f);

                    flash = MathF.Max(flash, 0.6f * (1f - Clamp01(sinceHit / 0.14f)));
                    shade = MathF.Max(shade, 1f - Clamp01(sinceHit / 0.30f));
                }

                scale *= slot.Scale;

                visual.BasePosition = anchor;
                visual.Pulse = slot.Scale;
                visual.FadeAlpha = Clamp01(age / 0.1f);
                visual.Shade = shade;
                // Glow ramps from 0 to 1 over the last 0.28 s of the pop, handing the shader a
                // rising value just before the glide.
                visual.Glow = Clamp01(1f + sinceEnd / 0.28f);
                visual.Position = anchor;
                visual.TextScale = scale;
                visual.ShadowAlpha = Clamp01(age / 0.04f);
                visual.TextColor = Color.Lerp(PopColor, Color.White, flash);
                if (hasGlow) {
                    // Radial glow behind the number.
                    float glowWidth = slot.TextWidth * scale * 1.7f;
                    float glowHeight = digitHeight * scale * 2.6f;
                    spriteBatch.Draw(glowTexture, anchor, GlowSource, Additive(GlowColor, 0.32f + 0.5f * flash), 0f, GlowOrigin,
                        new Vector2(glowWidth / 128f, glowHeight / 128f), SpriteEffects.None, 0f);

                    // One thin expanding shock ring.
                    float ringProgress = age / 0.26f;
                    // The ring widens from 24 pixels to between 120 and 190 over 0.26 s, and its
                    // strength falls off with the square of the remaining time.
                    if (ringProgress < 1f)
                        DrawRing(spriteBatch, anchor, MathHelper.Lerp(24f, 120f + 70f * slot.Intensity, EaseOutCubic(ringProgress)) * slot.Scale,
                            Additive(EmberColor, (1f - ringProgress) * (1f - ringProgress) * 0.85f));
                }
            } else if (sinceEnd < GlideDuration) {
                // GLIDE — cubic Bezier from the pop point to the gauge, shrinking and tilting on the way.
                if (!slot.HasAnchor) {
                    // Covers an entry that never drew a pop frame, for example when frames were
                    // skipped, so the glide still has a start point.
                    slot.ScreenAnchor = GetScreenAnchor(game, ref slot);
                    slot.HasAnchor = true;
                }

                // t runs from 0 to 1 across the glide and drives the path, scale, tilt and colour.
                float t = sinceEnd / GlideDuration;
                float screenWidth = game.ScreenWidth;
                // The bulge points away from screen centre, toward the side of the gauge: a gauge
                // in the left half bends the path leftward.
                float side = gaugeOrigin.X <= screenWidth * 0.5f ? -1f : 1f;
                // On a 1920-pixel-wide screen a Seed of 0.5 gives a spread of about 300 pixels.
                float spread = screenWidth * (GlideSpreadBase + GlideSpreadRange * slot.Seed);
                Vector2 start = slot.ScreenAnchor, control1 = start + new Vector2(side * spread, -slot.RiseSpeed), control2 = gaugeOrigin + new Vector2(side * spread * 0.9f, -(gaugeScale * 1.2f + slot.RiseSpeed * 1.4f));
                // Keeps both control points at least 40 pixels inside the screen edges.
                control1.X = MathHelper.Clamp(control1.X, 40f, screenWidth - 40f);
                control2.X = MathHelper.Clamp(control2.X, 40f, screenWidth - 40f);
                // EaseIn starts at a speed of 0.45 and accelerates into the gauge; trailEnd is the
                // same curve 0.045 of t earlier and serves as the tail of the smear.
                Vector2 lead = Bezier(start, control1, control2, gaugeOrigin, EaseIn(t));
                Vector2 trailEnd = Bezier(start, control1, control2, gaugeOrigin, EaseIn(MathF.Max(0f, t - 0.045f)));
                // The cubic keeps nearly full size until late in the glide, then shrinks to
                // ArrivalScale at the gauge.
                float glideScale = slot.Scale * MathHelper.Lerp(1f, ArrivalScale, t * t * t);
                float trail = Clamp01(t * 5f);

                visual.Position = lead;
                visual.TextScale = glideScale;
                visual.Rotation = side * 0.08f * MathF.Sin(MathHelper.Pi * t);
                // The shadow fades out before the number arrives.
                visual.ShadowAlpha = 1f - Clamp01((t - 0.55f) / 0.4f);
                visual.TextColor = Color.Lerp(PopColor, EmberColor, t * t);
                // For the first 0.3 s the fade layer stays at the pop point and fades out; after
                // that FadeAlpha stays at its cleared zero and the layer skips this entry.
                if (sinceEnd < 0.3f) {
                    visual.BasePosition = slot.ScreenAnchor;
                    visual.Pulse = slot.Scale;
                    visual.Shade = 1f - sinceEnd / 0.3f;
                    visual.FadeAlpha = visual.Shade;
                    visual.Glow = 0f;
                }

                if (hasGlow) {
                    // Glow at the head, a smear along the path and three swaying embers behind it.
                    Vector2 toTail = trailEnd - lead;
                    float tailLength = toTail.Length();
                    // The head glow scales with the numeral width plus a 30-pixel margin.
                    float headSize = (slot.TextWidth * 1.5f + 30f) * glideScale;
                    spriteBatch.Draw(glowTexture, lead, GlowSource, Additive(GlowColor, 0.50f),
                        0f, GlowOrigin, headSize / 128f, SpriteEffects.None, 0f);

                    if (tailLength > 1f) {
                        float tailAngle = MathF.Atan2(toTail.Y, toTail.X);
                        spriteBatch.Draw(glowTexture, lead + toTail * 0.6f, GlowSource, Additive(GlowColor, 0.6f * trail),
                            tailAngle, GlowOrigin, new Vector2((tailLength * 2.1f + 30f * glideScale) / 128f, 34f * glideScale / 128f), SpriteEffects.None, 0f);
                        // Unit normal to the tail, used to sway the embers sideways; the length
                        // check above avoids a division by zero.
                        Vector2 normal = new Vector2(-toTail.Y, toTail.X) / tailLength;
                        for (int dot = 0; dot < 3; dot++) {
                            // Each ember samples the path a little further back, and sways
                            // sideways with an amplitude that grows by ember: 7, 10 and 13 pixels.
                            Vector2 dotPosition = Bezier(start, control1, control2, gaugeOrigin, EaseIn(MathF.Max(0f, t - 0.03f * (dot + 1)))) + normal * (MathF.Sin(age * 22f + dot * 2.3f + slot.Angle) * (7f + 3f * dot));
                            spriteBatch.Draw(glowTexture, dotPosition, GlowSource, Additive(Color.White,
                                    (0.8f - 0.2f * dot) * trail), 0f,
                                GlowOrigin, (11f - 2.5f * dot) * slot.Scale / 128f, SpriteEffects.None, 0f);
                        }
                    }
                }
            } else {
                // ARRIVAL — the number lands on the gauge, kicks it and swells away.
                if (!slot.HasFinished) {
                    // HasFinished makes the gauge kick exactly once per number, however many
                    // arrival frames are drawn.
                    slot.HasFinished = true;
                    GaugeRenderer.Kick(0.6f + 0.8f * slot.Intensity);
                }

                float progress = Clamp01((sinceEnd - GlideDuration) / ArrivalDuration);
                float eased = EaseOutCubic(progress);
                float fade = (1f - progress) * (1f - progress);
                visual.Position = gaugeOrigin;
                float landScale = slot.Scale * ArrivalScale;
                // The landed numeral swells from its arrival size to at least 2 plus 1.2 times
                // intensity, or 1.6 times the arrival size, while the quadratic fade removes it.
                visual.TextScale = MathHelper.Lerp(landScale, MathF.Max(2f + 1.2f * slot.Intensity, landScale * 1.6f), eased);
                visual.ShadowAlpha = 0f;
                // A premultiplied colour: every channel, alpha included, shrinks with fade, so the
                // numeral dims and becomes transparent at the same rate.
                visual.TextColor = new Color((byte)(255f * fade), (byte)(196f * fade), (byte)(160f * fade), (byte)(70f * fade));
                visual.TextPosition = gaugeOrigin;
                visual.TextAlpha = 0.4f * fade;
                visual.LayerScale = 1.22f;

                // The arrival burst is skipped when the gauge scale is 1 or below.
                if (hasGlow && gaugeScale > 1f) {
                    spriteBatch.Draw(glowTexture, gaugeOrigin, GlowSource, Additive(GlowColor, 0.7f * fade * (1f - progress)), 0f, GlowOrigin,
                        gaugeScale * (1.5f + 0.7f * eased) / 128f, SpriteEffects.None, 0f);
                    DrawRing(spriteBatch, gaugeOrigin, gaugeScale * MathHelper.Lerp(0.85f, 1.9f + 0.5f * slot.Intensity, eased), Additive(PopColor, fade));
                    if (progress > 0.16f) {
                        // A second, later ring.
                        float late = (progress - 0.16f) / 0.84f;
                        DrawRing(spriteBatch, gaugeOrigin, gaugeScale * MathHelper.Lerp(0.6f, 1.5f, EaseOutCubic(late)), Additive(EmberColor, 0.6f * (1f - late) * (1f - late)));
                    }

                    // Six rays fanning out from the gauge, alternating long and short.
                    float rayStep = MathHelper.Pi / 3f;
                    // Each ray is rotated 60 degrees from the last by a rotation matrix, and
                    // rayAngle turns the sprite by the same amount so the stretched glow lies
                    // along its ray.
                    float stepCos = MathF.Cos(rayStep);
                    float stepSin = MathF.Sin(rayStep);
                    Vector2 rayDirection = slot.Direction;
                    float rayAngle = slot.Angle;
                    float rayDistance = gaugeScale * (0.46f + 0.66f * eased);
                    Color rayColor = Additive(EmberColor, 0.9f * fade);
                    for (int ray = 0; ray < RayCount; ray++) {
                        // Even rays are long and odd rays short, and all of them shrink to nothing
                        // as progress reaches 1.
                        float rayLength = gaugeScale * ((ray & 1) == 0 ? 0.4f : 0.26f) * (1f - progress);
                        spriteBatch.Draw(glowTexture, gaugeOrigin + rayDirection * rayDistance, GlowSource, rayColor, rayAngle, GlowOrigin,
                            new Vector2(rayLength / 128f, gaugeScale * 0.05f / 128f), SpriteEffects.None, 0f);
                        rayDirection = new Vector2(rayDirection.X * stepCos - rayDirection.Y * stepSin, rayDirection.X * stepSin + rayDirection.Y * stepCos);
                        rayAngle += rayStep;
                    }
                }
            }
        }

        // Drawn after the glows and before the text, so the shader strips sit between the two.
        DrawFadeLayer(spriteBatch, now);

        // Second pass: numerals in draw order, using the visuals computed above for the same i.
        for (int i = 0; i < slotCount; i++) {
            int index = (firstSlot + i) % SlotCapacity;
            ref DamageSlot slot = ref slots[index];
            ref DamageVisual visual = ref visuals[i];
            StringBuilder text = texts[index];
            // The origin centres the text horizontally and on the digits' vertical middle, so
            // scaling and rotation pivot about the numeral itself.
            var origin = new Vector2(slot.TextWidth * 0.5f, digitCenterY);

            // Enlarged additive copy of the numeral at the gauge while the number lands.
            if (visual.TextAlpha > 0.01f)
                spriteBatch.DrawString(font, text, visual.TextPosition, Additive(EmberColor, visual.TextAlpha), visual.Rotation, origin,
                    visual.TextScale * visual.LayerScale, SpriteEffects.None, 0f);

            if (visual.ShadowAlpha > 0.03f) {
                // Drop shadow around the glyphs.
                float offset = MathF.Max(1f, 2f * visual.TextScale);
                Color shadow = Color.Black * visual.ShadowAlpha;
                spriteBatch.DrawString(font, text, visual.Position + new Vector2(-offset, -offset), shadow, visual.Rotation, origin, visual.TextScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, visual.Position + new Vector2(offset, -offset), shadow, visual.Rotation, origin, visual.TextScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, visual.Position + new Vector2(-offset, offset), shadow, visual.Rotation, origin, visual.TextScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, text, visual.Position + new Vector2(offset * 1.5f, offset * 1.5f), shadow, visual.Rotation, origin, visual.TextScale, SpriteEffects.None, 0f);
            }

            // The flat fill of the numeral.
            spriteBatch.DrawString(font, text, visual.Position, visual.TextColor, visual.Rotation, origin, visual.TextScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Draws one noise strip per entry whose FadeAlpha is visible through the fade shader, then
    /// restores a UI batch; it does nothing when no entry needs it or the shader is unavailable.
    /// </summary>
    private static void DrawFadeLayer(SpriteBatch spriteBatch, double now) {
        bool anyVisible = false;
        for (int i = 0; i < slotCount; i++) {
            if (visuals[i].FadeAlpha > 0.004f) {
                anyVisible = true;
                break;
            }
        }

        // Checking for a visible entry first avoids the two batch restarts on frames that have
        // nothing to shade.
        if (!anyVisible || !EnsureFadeEffect()) return;

        Texture2D noise = NoiseTexture.BuildNoiseTexture(spriteBatch.GraphicsDevice);
        // Wrapping the time at an hour keeps it small enough that the float passed to the shader
        // keeps its precision.
        timeParameter?.SetValue((float)(now % 3600d));
        // Ends the caller's batch to switch to the shader, wrapping sampling and no transform
        // matrix.
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearWrap, null, null, fadeEffect, null);
        // No transform is set, so positions and sizes are multiplied by the UI scale by hand here.
        float uiScale = MainGame.GetUiScale();
        for (int i = 0; i < slotCount; i++) {
            ref DamageVisual visual = ref visuals[i];
            if (visual.FadeAlpha <= 0.004f) continue;

            ref DamageSlot slot = ref slots[(firstSlot + i) % SlotCapacity];
            float height = digitHeight * visual.Pulse * uiScale;
            float textWidth = slot.TextWidth * visual.Pulse * uiScale;
            float stripHeight = height * FadeHeightFactor;
            // The row encodes the strip's aspect in sixteenths, clamped to 16 to 63; with a width
            // of 60 and a height of 34 the strip is 176.8 tall and the row is 18, giving a width
            // of about 199.
            int row = Math.Clamp((int)MathF.Round((textWidth + height * 4.2f) / stripHeight * 16f), 16, 63);
            float stripWidth = row / 16f * stripHeight;
            // Picks a 256-pixel cell: the column comes from the slot's angle, with angles up to
            // two pi mapping into 0 to 31, and the row is the aspect computed above.
            Rectangle source = new Rectangle(((int)(slot.Angle * 5f) & 31) * 256, row * 256, 256, 256);
            // The shader reads its inputs from the color channels.
            Color channels = new Color((byte)(slot.Weight * 255f), (byte)(Clamp01(visual.Glow) * 255f), (byte)(Clamp01(visual.Shade) * 255f), (byte)(Clamp01(visual.FadeAlpha) * 255f));
            // The strip is centred on BasePosition; the colour carries Weight, Glow, Shade and
            // FadeAlpha in its red, green, blue and alpha channels.
            spriteBatch.Draw(noise, visual.BasePosition * uiScale - new Vector2(stripWidth, stripHeight) * 0.5f, source, channels, 0f, Vector2.Zero,
                new Vector2(stripWidth / 256f, stripHeight / 256f), SpriteEffects.None, 0f);
        }

        spriteBatch.End();
        // Reopens a batch with the UI matrix and the default states, so the numerals drawn next
        // share the coordinate space of the glows drawn before.
        spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, MainGame.GetUiMatrix());
    }

    /// <summary>
    /// Loads the shader and its time parameter on first use; an exception leaves the effect null.
    /// </summary>
    private static bool EnsureFadeEffect() {
        if (!fadeEffectLoaded) {
            fadeEffectLoaded = true;
            try {
                fadeEffect = MainGame.Instance().Content.Load<Effect>(Localization.LocalizedText.BIq());
                timeParameter = fadeEffect.Parameters[Localization.LocalizedText.a()];
            } catch {
                fadeEffect = null;
            }
        }

        // Also reports false once the effect has been disposed, since no reload is attempted after
        // the first try.
        return fadeEffect != null && !fadeEffect.IsDisposed;
    }

    /// <summary>
    /// Drops entries from the oldest end only; it stops at the first live entry, so newer expired
    /// entries behind it wait for a later call.
    /// </summary>
    private static void Prune(double now) {
        while (slotCount > 0) {
            ref DamageSlot oldest = ref slots[firstSlot];
            // An entry is live from its start until the end of its arrival; a clock reading before
            // StartTime also counts as expired.
            if (now >= oldest.StartTime && now < oldest.EndTime + GlideDuration + ArrivalDuration) break;

            firstSlot = (firstSlot + 1) % SlotCapacity;
            slotCount--;
        }
    }

    /// <summary>
    /// Converts the world anchor with ToWorldPosition, then lifts it and applies the slot's drift
    /// and offset.
    /// </summary>
    private static Vector2 GetScreenAnchor(MainGame game, ref DamageSlot slot) {
        float zoom = game.Camera != null ? game.Camera.B() : 1f;
        // With a camera value of 1, a UI scale of 2 gives a lift of 252.5, and a UI scale of 3
        // would give 168, which is raised to the 225 floor.
        float lift = MathF.Max(MinLift, BaseLift * zoom / MainGame.GetUiScale());
        Vector2 anchor = game.ToWorldPosition(slot.Anchor) + new Vector2(slot.DriftX, -(lift + slot.OffsetY));
        // Keeps the pop point at least 96 pixels below the top of the screen.
        if (anchor.Y < MinScreenY) anchor.Y = MinScreenY;

        return anchor;
    }

    /// <summary>
    /// Intensity reaches 1 once TotalDamage is 30% of reference; a reference of 1000 with 150
    /// damage over three hits gives 0.5 intensity, a factor of 1.9 and a scale of 2.09.
    /// </summary>
    private static void UpdateScale(ref DamageSlot slot, long reference) {
        // A non-positive reference gives zero intensity, which avoids dividing by it.
        slot.Intensity = reference > 0L ? Clamp01((float)((double)slot.TotalDamage / reference) / 0.3f) : 0f;
        float factor = 1f + 1f * slot.Intensity + HitScaleStep * (slot.HitCount - 1);
        slot.Scale = BaseScale * MathF.Min(factor, MaxScaleFactor);
    }

    /// <summary>
    /// Rebuilds the slot's text as a minus sign followed by the compact amount, and stores the
    /// unscaled width that positions the text and sizes the glows.
    /// </summary>
    private static void BuildText(int index, SpriteFont font) {
        ref StringBuilder entry = ref texts[index];
        // Each slot keeps one builder and reuses it across spawns; DrawString can draw a
        // StringBuilder directly.
        StringBuilder text = entry ??= new StringBuilder(16);
        text.Clear();
        text.Append('-');
        AppendCompact(text, slots[index].TotalDamage);
        // Width is measured at scale 1; every draw multiplies it by the current scale.
        slots[index].TextWidth = font.MeasureString(text).X;
        MeasureDigitMetrics(font);
    }

    /// <summary>
    /// Caches the height and vertical centre of the glyph '0' per font, so the work reruns only
    /// when the font changes.
    /// </summary>
    private static void MeasureDigitMetrics(SpriteFont font) {
        if (font == measuredFont) return;

        measuredFont = font;
        try {
            // The lookup throws when the font has no glyph for '0', which sends control to the
            // fallback.
            SpriteFont.Glyph glyph = font.GetGlyphs()['0'];
            digitHeight = Math.Max(1f, (float)glyph.BoundsInTexture.Height);
            digitCenterY = glyph.Cropping.Y + digitHeight * 0.5f;
        } catch {
            // Without the glyph, the metrics are estimated as fixed fractions of the font's line
            // spacing.
            digitHeight = font.LineSpacing * 0.44f;
            digitCenterY = font.LineSpacing * 0.29f;
        }
    }

    /// <summary>
    /// Amounts below a million are written in full; larger ones get one to three significant digits
    /// and a magnitude suffix.
    /// </summary>
    private static void AppendCompact(StringBuilder text, long value) {
        if (value < 1000000L) {
            text.Append(value);
            return;
        }

        long unit = 1000000L;
        int magnitude = 0;
        // Each step divides by a further thousand, up to four steps; 5,000,000,000 stops at one
        // step and prints 5.00B.
        while (magnitude < 4 && value / unit >= 1000L) {
            unit *= 1000L;
            magnitude++;
        }

        long whole = value / unit;
        text.Append(whole);
        // Decimals keep about three significant digits: 1,234,567 prints 1.23M, 12,345,678 prints
        // 12.3M, and 123,456,789 prints 123M with no decimals.
        if (whole < 100L) {
            long hundredths = value % unit / (unit / 100L);
            text.Append('.');
            text.Append((char)('0' + hundredths / 10L));
            if (whole < 10L) text.Append((char)('0' + hundredths % 10L));
        }

        switch (magnitude) {
            case 0:
                text.Append('M');
                return;
            case 1:
                text.Append('B');
                return;
            case 2:
                text.Append('T');
                return;
            case 3:
                text.Append(Localization.LocalizedText.BeW());
                return;
            default:
                text.Append(Localization.LocalizedText.Bew());
                return;
        }
    }

    /// <summary>
    /// The ring in the texture has a diameter of RingRadius times 128 pixels, so this scale makes
    /// the drawn ring exactly diameter pixels across.
    /// </summary>
    private static void DrawRing(SpriteBatch spriteBatch, Vector2 center, float diameter, Color color) {
        spriteBatch.Draw(glowTexture, center, RingSource, color, 0f, GlowOrigin, diameter / RingRadius / 128f, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// With SpriteBatch's default premultiplied alpha blending, a zero alpha adds the scaled colour
    /// onto what is beneath instead of covering it.
    /// </summary>
    private static Color Additive(Color color, float strength) {
        strength = Clamp01(strength);
        return new Color((byte)(color.R * strength), (byte)(color.G * strength), (byte)(color.B * strength), (byte)0);
    }

    /// <summary>
    /// A cubic Bezier in Bernstein form: it passes through p0 at t 0 and p3 at t 1, with p1 and p2
    /// shaping the path.
    /// </summary>
    private static Vector2 Bezier(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t) {
        float u = 1f - t;
        return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
    }

    /// <summary>
    /// Maps 0 to 0 and 1 to 1, with a starting slope of 0.45 and a finishing slope of 1.55.
    /// </summary>
    private static float EaseIn(float t) {
        return t * (0.45f + 0.55f * t);
    }

    private static float EaseOutQuad(float t) {
        return 1f - (1f - t) * (1f - t);
    }

    private static float EaseOutCubic(float t) {
        float u = 1f - t;
        return 1f - u * u * u;
    }

    /// <summary>
    /// Overshoots above 1 before settling: t of 0.8 gives about 1.047, while t of 0 gives 0 and t
    /// of 1 gives 1.
    /// </summary>
    private static float EaseOutBack(float t) {
        float u = t - 1f;
        return 1f + 2.70158f * u * u * u + 1.70158f * u * u;
    }

    private static float Clamp01(float value) {
        if (value < 0f) return 0f;
        if (value > 1f) return 1f;
        return value;
    }

    /// <summary>
    /// Advances the 32-bit state, letting the multiply and add wrap, and returns a float in [0, 1).
    /// </summary>
    private static float NextRandom() {
        randomState = randomState * 1664525u + 1013904223u;
        // Drops the low eight bits and scales the remaining 24 bits into the unit interval.
        return (randomState >> 8) * 5.9604645e-08f;
    }

    /// <summary>
    /// Builds the glow and ring texture once and rebuilds it only if it has been disposed; a
    /// failure leaves it null, and DrawAll then skips every glow effect.
    /// </summary>
    private static void EnsureGlowTexture(GraphicsDevice device) {
        if (glowTexture != null && !glowTexture.IsDisposed) return;

        try {
            // Left half: soft radial glow; right half: thin ring.
            var pixels = new Color[GlowSize * 2 * GlowSize];
            for (int y = 0; y < GlowSize; y++) {
                for (int x = 0; x < GlowSize; x++) {
                    // dx and dy map pixel centres to the range -1 to 1, so distance is 1 at the
                    // edge of each half.
                    float dx = (x + 0.5f) / GlowSize * 2f - 1f;
                    float dy = (y + 0.5f) / GlowSize * 2f - 1f;
                    float distance = MathF.Sqrt(dx * dx + dy * dy);
                    // Edge fades the last 0.12 of the radius to zero, so neither shape is cut off
                    // at the square's border.
                    float edge = Clamp01((1f - distance) / 0.12f);
                    float glow = MathF.Exp(-distance * distance / 0.16f) * edge;
                    pixels[y * GlowSize * 2 + x] = new Color(glow, glow, glow, glow);
                    float ringOffset = distance - RingRadius;
                    // A sharp Gaussian at RingRadius plus a wider, weaker halo, clamped to 1;
                    // colour and alpha are equal, which suits premultiplied blending.
                    float ring = Clamp01(MathF.Exp(-ringOffset * ringOffset / 0.002025f) + 0.32f * MathF.Exp(-ringOffset * ringOffset / 0.0169f)) * edge;
                    pixels[y * GlowSize * 2 + GlowSize + x] = new Color(ring, ring, ring, ring);
                }
            }

            var texture = new Texture2D(device, GlowSize * 2, GlowSize);
            texture.SetData(pixels);
            glowTexture = texture;
        } catch {
            glowTexture = null;
        }
    }

    /// <summary>
    /// Persistent state of one live number, kept from spawn until Prune drops it.
    /// </summary>
    private struct DamageSlot {
        public double StartTime;
        /// <summary>
        /// StartTime and EndTime bound the pop; LastHitTime is later than StartTime only after a
        /// merged hit.
        /// </summary>
        public double LastHitTime;
        public double EndTime;
        /// <summary>
        /// Anchor is the world position of the hero or hit, while ScreenAnchor is the fixed pop
        /// point on screen that starts the glide.
        /// </summary>
        public Vector2 Anchor;
        public Vector2 ScreenAnchor;
        public Vector2 Direction;
        public long TotalDamage;
        public int HitCount;
        public float TextWidth;
        public float Scale;
        /// <summary>
        /// Intensity is damage relative to reference in 0 to 1; Weight is the shader input computed
        /// from it during the pop.
        /// </summary>
        public float Intensity;
        public float Weight;
        public float Seed;
        public float RiseSpeed;
        public float DriftX;
        public float OffsetY;
        public float Angle;
        public bool HasAnchor;
        public bool HasFinished;
    }

    /// <summary>
    /// Values recomputed every frame in the first pass and read by the fade layer and the text pass
    /// of the same frame.
    /// </summary>
    private struct DamageVisual {
        public Vector2 Position;
        public Vector2 TextPosition;
        public float TextScale;
        public float Rotation;
        public float ShadowAlpha;
        public float TextAlpha;
        public float LayerScale;
        public Vector2 BasePosition;
        public float FadeAlpha;
        public float Pulse;
        public float Glow;
        public float Shade;
        public Color TextColor;
    }
}
