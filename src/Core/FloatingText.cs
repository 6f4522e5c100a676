/*
 * A reusable popup label for text or numbers that moves, fades and pulses in scale over a short
 * lifetime. ShowText or ShowNumber first calls Initialize to reset the shared animation state,
 * then fills in and measures the content. Update advances the lifetime and moves an offset, either
 * by rising with light gravity or by bounce physics with floor impacts. Draw adds the offset (and
 * an isometric projection) to Position, lays out an optional icon and the text, draws outline
 * copies before the tinted text, and then restores Position.
 */
using EvvaBex;

using Effects2;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System;

namespace Core {

internal class FloatingText {
    public string Text { get; private set; }

    public string DisplayText { get; private set; }

    public bool IsScreenFixed { get; private set; }

    public bool IsActive { get; private set; }

    public Vector2 Position;

    public Color Tint;

    private Vector2 velocity;
    /// <summary>
    /// Displacement that Update accumulates and Draw adds to Position. Position itself is never
    /// moved by Update.
    /// </summary>
    Vector2 offset = new(0, 0);
    const float lifetimeStartFadingOut = 1.2f;
    /// <summary>
    /// Set by StartBounce. Switches Update to the bounce physics and makes Draw start fading later.
    /// </summary>
    bool bouncing;
    private int bounceCount;
    /// <summary>
    /// Set on each floor impact to the impact speed / 700, capped at 1, and decayed by MeasureGlow.
    /// Draw turns it into a wide, flat squash of the text.
    /// </summary>
    private float glow;

    /// <summary>
    /// Lifetime in seconds for bouncing numbers, assigned to lifetimeEnd by StartBounce.
    /// </summary>
    const float maxBounceHeight = 1.9f;

    const float initialScale = 1.2f;

    const float explodeDistance = 2200;

    /// <summary>
    /// Example: a downward impact at 600 rebounds upward at 270.
    /// </summary>
    const float explodeForce = 0.45f; // Fraction of velocity after collision

    /// <summary>
    /// Update stops moving the popup on the impact that makes bounceCount exceed this value, which
    /// is the fourth floor hit.
    /// </summary>
    const int maxBounces = 3;

    /// <summary>
    /// For the first 0.15 s of lifetime, Draw grows the scale from 0.545 toward the peak.
    /// </summary>
    const float popDuration = 0.15f;

    /// <summary>
    /// Divisor for outline and shadow offsets, so they measure exactly 2 pixels when the current
    /// scale is 1.09.
    /// </summary>
    const float baseScale = 1.09f;

    const float popPeakScale = 1.4f;

    const float majorPopPeakScale = 1.7f;

    const float outlineThickness = 2f;

    const float shadowThickness = 2f;

    bool showIcon;

    Texture2D icon;

    /// <summary>
    /// Holds number text built by ShowNumber, so Draw can pass the StringBuilder straight to
    /// DrawString.
    /// </summary>
    private readonly System.Text.StringBuilder textBuilder = new(24);
    private Vector2 textSize;
    /// <summary>
    /// Centred horizontally and placed 35% down from the top of the measured text.
    /// </summary>
    private Vector2 textOrigin;
    /// <summary>
    /// True after ShowNumber and false after ShowText. Draw uses it to choose between textBuilder
    /// and DisplayText.
    /// </summary>
    private bool useNumericCache;
    private static readonly System.Random popupRandom = new();

    /// <summary>
    /// One cache shared by all instances: the height of "012345" in the most recently passed font.
    /// It is re-measured only when a different font object arrives.
    /// </summary>
    private static SpriteFont cachedIconMeasureFont;
    private static float cachedIconMeasureHeight;


    public bool IsExpired {
        get => lifetime >= lifetimeEnd;
    }
    float scale = 1;
    /// <summary>
    /// The default is 1.2 s. Initialize resets it, and StartBounce changes it to 1.9 s.
    /// </summary>
    float lifetimeEnd = 1.2f;

    float lifetime = 0;

    public void ShowText(string text, string displayText, Vector2 position, Color color, SpriteFont spriteFont, bool random = false, bool showIcon = false, Texture2D icon = null, bool stationary = false, bool screenFixed = false, float scale = 1, bool major = false, float offsetY = 0) {
        Initialize(text, position, color, spriteFont, random, showIcon, icon, stationary, screenFixed, scale, major, offsetY);
        this.useNumericCache = false;
        // Major text gets the damage suffix unless it already ends with '!'. A null displayText
        // would throw here only when major is true.
        this.DisplayText = major && !EndsWithBang(displayText) ? displayText + App.Strings.StringTable.DamageSuffix() : displayText;
        this.textSize = spriteFont.MeasureString(this.DisplayText);
        // An empty string also counts as numeric, because IsNumeric finds no bad character.
        this.isNumeric = IsNumeric(this.DisplayText);
        this.textOrigin = new Vector2(this.textSize.X / 2f, this.textSize.Y * 0.35f);
    }

    /// <summary>
    /// Builds the optional prefix character (skipped when '\0'), then the digits, then '!' if the
    /// number is major. For example, '+', 125 and major give "+125!". StartBounce must run after
    /// Initialize because it overrides the velocity, lifetimeEnd and scale that Initialize sets.
    /// </summary>
    public void ShowNumber(string text, char dot, long damage, Vector2 position, Color color, SpriteFont spriteFont, bool random = false, bool showIcon = false, Texture2D icon = null, bool stationary = false, bool screenFixed = false, float scale = 1f, bool major = false, bool bounce = false) {
        Initialize(text, position, color, spriteFont, random, showIcon, icon, stationary, screenFixed, scale, major, 0f);
        if (bounce) {
            StartBounce();
        }

        this.useNumericCache = true;
        // Cleared so that only the builder holds the drawn text for this popup.
        this.DisplayText = null;

        this.textBuilder.Clear();
        if (dot != '\0') {
            this.textBuilder.Append(dot);
        }

        this.textBuilder.Append(damage);
        if (major) {
            this.textBuilder.Append('!');
        }

        this.textSize = spriteFont.MeasureString(this.textBuilder);

        this.isNumeric = true;

        this.textOrigin = new Vector2(this.textSize.X / 2f, this.textSize.Y * 0.35f);
    }

    float textHeight;

    bool isNumeric;

    bool isMajor;

    /// <summary>
    /// Resets every per-show field, so a deactivated instance can be reused. If both random and
    /// stationary are set, random wins. Otherwise the text rises at 50 units per second.
    /// </summary>
    private void Initialize(string text, Vector2 position, Color color, SpriteFont spriteFont, bool random, bool showIcon, Texture2D icon, bool stationary, bool screenFixed, float scale, bool major, float offsetY = 0f) {
        Text = text;
        isMajor = major;
        Position = position;
        Tint = color;
        // Major popups never show an icon, even if one is passed.
        this.showIcon = showIcon && !major;
        this.icon = major ? null : icon;
        IsScreenFixed = screenFixed;
        IsActive = true;
        lifetime = 0;
        lifetimeEnd = 1.2f;
        bouncing = false;
        glow = 0;
        this.scale = scale;
        offset = new Vector2(0f, offsetY);
        textHeight = MeasureFontHeight(spriteFont);

        if (random) {
            velocity = GetRandomVelocity();
        } else if (stationary) {
            velocity = Vector2.Zero;
        } else {
            velocity = new Vector2(0, -50);
        }
    }

    private static float MeasureFontHeight(SpriteFont spriteFont) {
        if (!ReferenceEquals(spriteFont, cachedIconMeasureFont)) {
            cachedIconMeasureFont = spriteFont;
            cachedIconMeasureHeight = spriteFont.MeasureString("012345").Y;
        }

        return cachedIconMeasureHeight;
    }

    /// <summary>
    /// Launches sideways at 70–180 units/s to a random side and upward at 620–760 units/s. The
    /// floor is placed 95–130 units below the starting offset, and the text is enlarged by 20%.
    /// </summary>
    private void StartBounce() {
        bouncing = true;
        bounceCount = 0;
        lifetimeEnd = maxBounceHeight;
        var angle = popupRandom.Next(2) == 0 ? -1f : 1f;
        var magnitude = 70f + (float)popupRandom.NextDouble() * 110f;
        velocity = new Vector2(angle * magnitude, -(620f + (float)popupRandom.NextDouble() * 140f));
        scale *= 1.2f;
        floorY = 95 + (float)popupRandom.NextDouble() * 35;
    }

    /// <summary>
    /// Returns false for an empty string.
    /// </summary>
    private static bool EndsWithBang(string text) {
        return text.Length > 0 && text[text.Length - 1] == '!';
    }

    /// <summary>
    /// Accepts only digits, '+', '-' and '!'.
    /// </summary>
    private static bool IsNumeric(string text) {
        for (int i = 0; i < text.Length; i++) {
            var c = text[i];
            if (!char.IsDigit(c) && c != '-' && c != '+' && c != '!') {
                return false;
            }

        }

        return true;
    }

    public void Deactivate() {
        IsActive = false;
    }

    private static Vector2 GetRandomVelocity() {
        // The upper bound of Next is exclusive, so the angle is 45–135 degrees. Y is negated so
        // that 90 degrees points straight up the screen at 80–120 units/s.
        float radians = MathHelper.ToRadians(popupRandom.Next(45, 136));
        float speed = 80f + (float)popupRandom.NextDouble() * 40f;

        return new Vector2((float)Math.Cos(radians), -(float)Math.Sin(radians)) * speed;
    }

    public void Update(GameTime gameTime) {
        var elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        lifetime += elapsedSeconds;

        if (bouncing) {
            // Glow keeps decaying even after the motion has stopped.
            MeasureGlow(elapsedSeconds);

            // After the last bounce the text stays put, while lifetime still runs toward expiry.
            if (bounceCount > maxBounces) {
                return;
            }

            // Gravity of 2200 units/s² pulls the popup back toward floorY.
            velocity.Y += 2200 * elapsedSeconds;

            offset += velocity * elapsedSeconds;

            // Only a downward crossing counts as an impact, so a text leaving the floor upward is
            // not caught again.
            if (offset.Y >= floorY && velocity.Y > 0) {
                offset.Y = floorY;
                bounceCount++;
                glow = Math.Min(1f, velocity.Y / 700f);
                if (bounceCount > maxBounces) {
                    velocity = Vector2.Zero;
                    return;
                } else {
                    velocity.Y = -velocity.Y * explodeForce;

                    velocity.X *= 0.65f; // Reduce horizontal velocity after collision to simulate friction
                }
            }
            return;
        }

        // Light gravity slows the default rise: the initial -50 reaches zero after about 0.83 s.
        velocity.Y += 60 * elapsedSeconds;

        offset += velocity * elapsedSeconds;
    }
    /// <summary>
    /// Decays glow at 9 per second, stopping at 0. A value of 1 fades out in about 0.11 s.
    /// </summary>
    void MeasureGlow(float delta) {
        if (!(glow > 0))
            return;

        glow = Math.Max(0, glow - (delta * 9f));
    }

    /// <summary>
    /// Position is overwritten for layout and restored in finally, so offsets never pile up across
    /// frames, even if drawing throws.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch, SpriteFont spriteFont) {
        var originalPosition = Position;

        // Screen-fixed popups skip the world-to-screen projection.
        if (IsoGrid.IsometricEnabled && !this.IsScreenFixed) {
            Position = IsoGrid.WorldToScreen(originalPosition.X, originalPosition.Y);
        }

        Position += offset;

        try {
            // Example: with lifetimeEnd 1.2 and fadeStart 0.4, fading begins at 0.48 s. At 0.84 s,
            // normalized is 0.7, the ease input is 0.5, the ease gives 0.75, and the fade is 0.25.
            var normalized = lifetime / lifetimeEnd;
            var fadeStart = bouncing ? 0.78f : 0.4f;
            var fadeFactor = normalized < fadeStart
                ? 1f
                : 1f - EaseInQuadFade((normalized - fadeStart) / (1 - fadeStart));
            // Keeps the fade within 0..1 before it multiplies colours.
            fadeFactor = MathHelper.Clamp(fadeFactor, 0f, 1f);

            var peakScale = isMajor ? majorPopPeakScale : popPeakScale;

            // Determine the scale of the text
            float currentScale;
            // EaseOutBack passes 1 before settling, so the scale briefly overshoots the peak.
            if (lifetime < popDuration) {
                float t = lifetime / popDuration;
                currentScale = MathHelper.Lerp(0.545f, peakScale, EaseOutBack(t));
            } else {
                // After the pop, the scale shrinks from the peak to 0.981 over the rest of the
                // lifetime.
                float t = (lifetime - popDuration) / (lifetimeEnd - popDuration);
                currentScale = MathHelper.Lerp(peakScale, 0.981f, EaseInQuadFade(t));
            }

            currentScale *= scale;

            // Numeric text uses the shared digit height, so every number gets the same height
            // whatever its glyphs.
            var finalTextHeight = (isNumeric ? textHeight : textSize.Y) * 0.85f * currentScale;

            var textWidth = textSize.X * currentScale;

            float iconScale = 0;
            float iconWidth = 0;
            float iconSpacing = 4;

            if (showIcon && icon != null) {
                // The icon is scaled to 80% of the digit height.
                iconScale = textHeight * 0.8f * currentScale / icon.Height;
                iconWidth = icon.Width * iconScale;
            }

            var iconPadding = 3 * currentScale;
            var verticalPadding = 2 * currentScale;

            // Compute full drawn dimensions (icon + spacing + text + padding)
            var totalDrawnWidth = textWidth + iconPadding * 2 + (iconWidth > 0 ? iconWidth + iconSpacing : 0);
            var totalDrawnHeight = finalTextHeight + verticalPadding;

            // Compute top-left of the whole block
            var topLeftX = Position.X - totalDrawnWidth / 2f;
            var topLeftY = Position.Y - totalDrawnHeight / 2f;

            // Adjust actual Position for drawing (center of the icon+text block)
            var drawPosX = topLeftX + iconPadding + (iconWidth > 0 ? iconWidth + iconSpacing : 0) + textWidth / 2f;
            var drawPosY = topLeftY + totalDrawnHeight / 2f;

            // Rounded to whole pixels, and used as the anchor for all text passes below.
            Position.X = MathF.Round(drawPosX);
            Position.Y = MathF.Round(drawPosY);

            // Draw icon on left side, centered vertically
            if (showIcon && icon != null) {
                // Moves the icon up by half the difference between the measured text height and
                // 85% of the digit height.
                var iconDrawY = -(textSize.Y - this.textHeight * 0.85f) * currentScale * 0.5f;

                // position for the icon center:
                var iconCenter = new Vector2(
                    topLeftX + iconPadding + iconWidth / 2f,
                    Position.Y + iconDrawY
                );

                iconCenter.X = MathF.Round(iconCenter.X);
                iconCenter.Y = MathF.Round(iconCenter.Y);

                var iconOrigin = new Vector2(icon.Width / 2f, icon.Height / 2f);


                // Draw shadow
                spriteBatch.Draw(icon, iconCenter + new Vector2(1, 1), null, Color.Black * (0.5f * fadeFactor), 0f, iconOrigin, iconScale, SpriteEffects.None, 0f);

                // Draw actual icon
                spriteBatch.Draw(icon, iconCenter, null, Color.White * fadeFactor, 0f, iconOrigin, iconScale, SpriteEffects.None, 0f);
            }

            var shadowOffset = 2 * (currentScale / baseScale);

            var darkOutlineColor = Color.Black * (fadeFactor * 0.8f);

            var shineColor = MultiplyColorBrightness(Tint, 1.1f) * fadeFactor;

            // At glow 1, the text is 1.22 times as wide and 0.7 times as tall.
            var textScaleVec = new Vector2(currentScale * (1 + 0.22f * glow), currentScale * (1 - 0.3f * glow));
            var pixel = 2 * (currentScale / baseScale);

            var edgeColor = Color.Black * fadeFactor;

            // Outline offsets for 4 directions
            for (int i = 0; i < 4; i++) {
                var offsetVec = i switch {
                    0 => new Vector2(-pixel, -pixel),
                    1 => new Vector2(pixel, -pixel),
                    2 => new Vector2(-pixel , pixel),
                    _ => new Vector2(pixel + shadowOffset * 0.5f, pixel + shadowOffset * 0.5f)
                };

                var edgePosition = Position + offsetVec;

                if (useNumericCache) {
                    spriteBatch.DrawString(spriteFont, this.textBuilder, edgePosition, i == 3 ? darkOutlineColor : edgeColor, 0, textOrigin, textScaleVec, SpriteEffects.None, 0f);
                } else {
                    spriteBatch.DrawString(spriteFont, this.DisplayText, edgePosition, i == 3 ? darkOutlineColor : edgeColor, 0, textOrigin, textScaleVec, SpriteEffects.None, 0f);
                }

            }

            if (useNumericCache) {
                spriteBatch.DrawString(spriteFont, this.textBuilder, Position, shineColor, 0, textOrigin, textScaleVec, SpriteEffects.None, 0f);
            } else {
                spriteBatch.DrawString(spriteFont, this.DisplayText, Position, shineColor, 0, textOrigin, textScaleVec, SpriteEffects.None, 0f);
            }
        } finally {
            Position = originalPosition;
        }
    }

    /// <summary>
    /// Computes 1-(1-t)², which is 0 at t=0 and 1 at t=1 and rises fastest at the start. For
    /// example, t=0.5 gives 0.75.
    /// </summary>
    static float EaseInQuadFade(float t) {
        return 1 - (1 - t) * (1 - t);
    }

    /// <summary>
    /// Returns 0 at t=0 and 1 at t=1, and goes above 1 in between.
    /// </summary>
    static float EaseOutBack(float t) {
        return 1f + 2.70158f * MathF.Pow(t - 1f, 3f) + 1.70158f * MathF.Pow(t - 1f, 2f);
    }

    /// <summary>
    /// The Y offset where bounce impacts happen, set by StartBounce.
    /// </summary>
    float floorY;

    private static Color LerpColor(Color color1, Color color2, float scale) {
        scale = MathHelper.Clamp(scale, 0, 1);
        return new(
            (int)MathHelper.Lerp(color1.R, color2.R, scale),
            (int)MathHelper.Lerp(color1.G, color2.G, scale),
            (int)MathHelper.Lerp(color1.B, color2.B, scale),
            255
        );
    }

    /// <summary>
    /// Scales RGB and clamps each channel, keeping alpha. For example, 200 becomes 220, while 240
    /// would be 264 and is clamped to 255.
    /// </summary>
    private static Color MultiplyColorBrightness(Color color, float brightness) => new(
        (int)MathHelper.Clamp(color.R * brightness, 0, 255),
        (int)MathHelper.Clamp(color.G * brightness, 0, 255),
        (int)MathHelper.Clamp(color.B * brightness, 0, 255),
        color.A
    );
}

}
