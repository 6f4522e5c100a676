/*
 * Draws a grid of up to fourteen animated cards and, when the pointer rests on one, a tooltip
 * panel for it. DrawCards runs once per frame with the caller's card array and a FrameInput. First
 * it updates each slot's persistent CardState (fade, grid position, flash, glow, shake, peak) and
 * builds the compact list of visible slots. When a usable shader effect is given, it then draws
 * the icon atlas in its own batch pass. After that it draws portraits, badges, value lines and
 * timers, and finally the tooltip. The caller's batch must already be begun, because the effect
 * pass ends it and begins it again.
 */
using System;
using System.Globalization;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game.Ui
{
    // Renderer for the ability card roster.
    //
    // Each slot is a card: a portrait or class icon, a stack badge, a value line and a
    // cooldown timer.  Cards fade in and out, ease towards their grid position and flash
    // when their cooldown is refreshed.  Per-slot text is cached in string builders and
    // only rebuilt when the shown value changes.
    internal static class CardHud
    {
        // Roster capacity (one card per slot).
        private const int SlotCount = 14;

        /// <summary>
        /// SlotSpacingX and SlotSpacingY are the grid pitch in unscaled units, so a card in column
        /// 2, row 1 sits at Origin + (140, 104); DrawTooltip also uses SlotSpacingY to place its
        /// panel below a card.
        /// </summary>
        public const float CardTextHeight = 52f, SlotSpacingX = 70f, SlotSpacingY = 104f;

        // Drawn size of the ready (infinity) icon.
        private const float InfinityIconSize = 34f;

        /// <summary>
        /// The "time" parameter lookup is repeated only when a different Effect instance arrives,
        /// so the same effect reuses timeParameter across frames.
        /// </summary>
        private static Effect cachedEffect;
        /// <summary>
        /// This may be null when the effect has no parameter with the looked-up name; SetValue is
        /// then skipped through the null-conditional call.
        /// </summary>
        private static EffectParameter timeParameter;
        /// <summary>
        /// This is the font whose glyph metrics are currently held in digitHeight and digitCenterY;
        /// a different font triggers a new measurement.
        /// </summary>
        private static SpriteFont metricsFont;

        // Baked infinity glyph shown on ready cards.
        private static Texture2D infinityIcon;

        /// <summary>
        /// Indexed by slot number, like CardNames, CardDescriptions, FixedValueTexts and
        /// ValuePrefixes. All of these tables need at least SlotCount entries in the same slot
        /// order.
        /// </summary>
        private static readonly Color[] CardColors =
        {
            new Color(255, 120, 40),
            new Color(120, 255, 100),
            new Color(120, 200, 255),
            new Color(200, 238, 255),
            new Color(110, 235, 130),
            new Color(110, 160, 255),
            new Color(170, 95, 255),
            new Color(255, 80, 200),
            new Color(205, 85, 235),
            new Color(190, 225, 255),
            new Color(225, 45, 85),
            new Color(255, 150, 60),
            new Color(130, 215, 255),
            new Color(220, 150, 255),
        };

        /// <summary>
        /// Only the first character of each name is used on a card that has no portrait; the full
        /// name heads the tooltip.
        /// </summary>
        private static readonly string[] CardNames =
        {
            Localization.LocalizedText.xD(),
            Localization.LocalizedText.xF(),
            Localization.LocalizedText.xE(),
            Localization.LocalizedText.bY(),
            Localization.LocalizedText.xB(),
            Localization.LocalizedText.xA(),
            Localization.LocalizedText.ii(),
            Localization.LocalizedText.xG(),
            Localization.LocalizedText.BFC(),
            Localization.LocalizedText.BFc(),
            Localization.LocalizedText.BFD(),
            Localization.LocalizedText.Kw(),
            Localization.LocalizedText.KX(),
            Localization.LocalizedText.Kx(),
        };

        private static readonly string[] CardDescriptions =
        {
            Localization.LocalizedText.BFd(),
            Localization.LocalizedText.BFE(),
            Localization.LocalizedText.BFe(),
            Localization.LocalizedText.BFF(),
            Localization.LocalizedText.BFf(),
            Localization.LocalizedText.BFG(),
            Localization.LocalizedText.BFg(),
            Localization.LocalizedText.BFH(),
            Localization.LocalizedText.BFh(),
            Localization.LocalizedText.BFI(),
            Localization.LocalizedText.BFi(),
            Localization.LocalizedText.BFJ(),
            Localization.LocalizedText.BFj(),
            Localization.LocalizedText.BFK(),
        };

        // Slots whose value line is a fixed text instead of a percentage.
        private static readonly string[] FixedValueTexts =
        {
            null, null, null, Localization.LocalizedText.bY(), Localization.LocalizedText.xB(), null,
            Localization.LocalizedText.BFk(), null, null, null, null, null, null, null,
        };

        // Sign shown in front of each slot's percentage.
        private static readonly char[] ValuePrefixes =
        {
            ' ', ' ', ' ', ' ', ' ', '-', ' ', '-', '+', '-', '-', '+', '+', '+',
        };

        /// <summary>
        /// These are parallel per-slot arrays. States keeps animation memory between frames, and
        /// the three builder arrays hold cached text that is rebuilt only when its key value
        /// changes.
        /// </summary>
        private static readonly CardState[] States = new CardState[SlotCount];
        private static readonly StringBuilder[] ValueTexts = new StringBuilder[SlotCount];
        private static readonly StringBuilder[] TimerTexts = new StringBuilder[SlotCount];
        private static readonly StringBuilder[] StackTexts = new StringBuilder[SlotCount];
        /// <summary>
        /// Rebuilt every frame as a compact list of the slot indices being drawn; only the first
        /// visibleCount entries are valid.
        /// </summary>
        private static readonly int[] VisibleSlots = new int[SlotCount];

        // Previous frame time; -1 means no frame has been drawn yet.
        private static double lastTime = -1d;

        // Vertical centre and height of the digit glyphs of the label font.
        private static float digitCenterY = 22f;
        /// <summary>
        /// These defaults hold until UpdateDigitMetrics first measures a font.
        /// </summary>
        private static float digitHeight = 34f;

        /// <summary>
        /// One shared buffer for the string overload of DrawOutlinedText, so drawing a string
        /// allocates no builder. It is overwritten by every such call.
        /// </summary>
        private static readonly StringBuilder ScratchText = new StringBuilder(8);

        // Slots that show a counter instead of a percentage.
        private static bool ShowsCounter(int slot)
        {
            // Slots 0, 1 and 2 show the counter jfo with a unit suffix, bob their portrait and use
            // a different atlas row.
            return slot <= 2;
        }

        // Resets per-slot animation memory when the roster is rebuilt.
        public static void Reset()
        {
            // Only ValueTexts is cleared here; the zeroed LastValue/LastLevel/LastStack alone
            // would not force a rebuild, but a null builder does.
            for (int i = 0; i < SlotCount; i++)
            {
                States[i] = default;
                ValueTexts[i] = null;
            }

            // With lastTime at -1 the next frame uses a zero step, so the first frame after a
            // reset does not jump the animations forward.
            lastTime = -1d;
        }

        /// <summary>
        /// Per-frame inputs passed by reference. Positions are in unscaled units; only the effect
        /// pass multiplies them by Scale.
        /// </summary>
        public struct FrameInput
        {
            // Title font; also used for the card names and stack badges.
            public SpriteFont LabelFont;

            // Font used for the timers and the tooltip lines.
            public SpriteFont ValueFont;
            /// <summary>
            /// Stretched into every solid rectangle: plates, badges and the tooltip panel. It is
            /// required, and DrawCards draws nothing without it.
            /// </summary>
            public Texture2D PixelTexture;

            // Icon atlas drawn through the shader effect.
            public Texture2D IconTexture;

            // Per-slot portrait; null entries fall back to the first letter of the name.
            public Texture2D[] CardTextures;

            // Optional effect for the icon atlas; null or disposed draws plain plates.
            public Effect ShaderEffect;
            /// <summary>
            /// This factor is applied only in the effect pass, which draws without ViewTransform.
            /// </summary>
            public float Scale;

            // Transform of the screen batch.
            public Matrix ViewTransform;
            /// <summary>
            /// This is the top-left of the grid; card positions are this point plus a column and
            /// row offset.
            /// </summary>
            public Vector2 Origin;
            /// <summary>
            /// Sets the column count as (PanelWidth - Origin.X + 18) / SlotSpacingX and bounds the
            /// tooltip's right edge.
            /// </summary>
            public float PanelWidth;
            /// <summary>
            /// This is compared directly with unscaled card positions, so it has to be in the same
            /// space as Origin.
            /// </summary>
            public Point MousePosition;
            /// <summary>
            /// The animation step is this value minus the previous frame's value. The same value
            /// also drives the pulse and bob sines and the shader time.
            /// </summary>
            public double Time;
        }

        /// <summary>
        /// Expects cards to hold at least SlotCount entries, indexed by slot. When card.A is false,
        /// the slot's last stored card data keeps being drawn while it fades out.
        /// </summary>
        public static void DrawCards(SpriteBatch batch, Gameplay.Q[] cards, in FrameInput frame)
        {
            // Missing fonts, pixel texture or a short array skip the whole frame without touching
            // any state, lastTime included.
            if (cards == null || cards.Length < SlotCount || frame.PixelTexture == null || frame.LabelFont == null ||
                frame.ValueFont == null)
            {
                return;
            }

            // The step is clamped to 0..0.1, so a stall or a backward jump in time moves each
            // animation by at most a tenth of a unit. For example, a jump from 5.0 to 7.0 gives
            // 0.1.
            float dt = lastTime < 0d ? 0f : (float)Math.Clamp(frame.Time - lastTime, 0d, 0.1);
            lastTime = frame.Time;
            int visibleCount = 0;
            // Example: with PanelWidth 300 and Origin.X 20, (280 + 18) / 70 = 4.25 gives 4
            // columns. A narrow panel still gets one column, so the column count never becomes
            // zero.
            int columns = Math.Max(1, (int)((frame.PanelWidth - frame.Origin.X + 18f) / SlotSpacingX));

            for (int i = 0; i < SlotCount; i++)
            {
                // This is a ref, so every change below writes straight into the persistent States
                // entry.
                ref CardState state = ref States[i];
                Gameplay.Q card = cards[i];

                if (card.A)
                {
                    // On the frame a slot turns active it starts with a full flash and glow, and
                    // its peak restarts at the current jfn.
                    if (!state.IsActive)
                    {
                        state.Flash = 1f;
                        state.Glow = 1f;
                        state.Shake = 0f;
                        state.PeakValue = card.jfn;
                    }
                    else
                    {
                        // A rise in jfn of more than 0.25 since the last frame counts as a
                        // refresh. It flashes at least to 0.7 and moves the peak, so the cooldown
                        // bar restarts from full.
                        if (card.jfn > state.Card.jfn + 0.25f)
                        {
                            state.Flash = MathF.Max(state.Flash, 0.7f);
                            state.Glow = MathF.Max(state.Glow, 0.6f);
                            state.PeakValue = card.jfn;
                        }

                        // Any increase of a over the stored card's value restarts the badge shake.
                        if (card.a > state.Card.a)
                        {
                            state.Shake = 1f;
                        }
                    }

                    // PeakValue only grows between refreshes. It is the denominator of
                    // CooldownFraction, so the bar never shows more than full.
                    if (card.jfn > state.PeakValue)
                    {
                        state.PeakValue = card.jfn;
                    }

                    // The card is stored only while active. This preserves the old card for
                    // comparison next frame and for drawing during the fade-out.
                    state.Card = card;
                }

                state.IsActive = card.A;
                // Exponential easing that does not depend on frame rate: it is 14 per unit when
                // fading in and 9 when fading out. At a step of 1/60 it closes about 21% of the
                // gap in each frame while fading in.
                state.Visibility += ((card.A ? 1f : 0f) - state.Visibility) *
                                    (1f - MathF.Exp(-(card.A ? 14f : 9f) * dt));
                // Once nearly invisible, an inactive slot is snapped to zero and dropped from the
                // layout. Its position memory is cleared so it reappears directly in its new cell.
                if (!card.A && state.Visibility < 0.02f)
                {
                    state.Visibility = 0f;
                    state.HasPosition = false;
                    continue;
                }

                // The card's target is its cell in the list of visible cards, not its slot number,
                // so later cards move up to close gaps. Example: the 6th visible card with 4
                // columns goes to Origin + (70, 104).
                Vector2 target = frame.Origin + new Vector2(
                    visibleCount % columns * SlotSpacingX,
                    visibleCount / columns * SlotSpacingY);
                if (!state.HasPosition)
                {
                    state.Position = target;
                    state.HasPosition = true;
                }
                else
                {
                    // The card glides toward its cell at rate 16, using the same easing as
                    // Visibility.
                    state.Position += (target - state.Position) * (1f - MathF.Exp(-16f * dt));
                }

                // Flash, glow and shake decay linearly. From 1 they reach zero after about 0.31,
                // 0.2 and 0.25 units of time.
                state.Flash = MathF.Max(0f, state.Flash - dt * 3.2f);
                state.Glow = MathF.Max(0f, state.Glow - dt * 5f);
                state.Shake = MathF.Max(0f, state.Shake - dt * 4f);

                VisibleSlots[visibleCount++] = i;
            }

            if (visibleCount == 0)
            {
                return;
            }

            // The glyph metrics are needed before any DrawOutlinedText call that centres on
            // digits.
            UpdateDigitMetrics(frame.LabelFont);
            // The effect path also needs the atlas. Without it, DrawPlate draws a flat plate for
            // each card in the second loop.
            bool useEffect = frame.ShaderEffect != null && !frame.ShaderEffect.IsDisposed &&
                             frame.IconTexture != null;
            if (useEffect)
            {
                if (cachedEffect != frame.ShaderEffect)
                {
                    cachedEffect = frame.ShaderEffect;
                    timeParameter = frame.ShaderEffect.Parameters[Localization.LocalizedText.a()];
                }

                // Reducing the time modulo 3600 keeps it small enough for single-precision shader
                // math.
                timeParameter?.SetValue((float)(frame.Time % 3600d));

                // The icon atlas is drawn in screen space through the effect.
                batch.End();
                // This pass has no ViewTransform, which is why the positions below are multiplied
                // by frame.Scale by hand.
                batch.Begin(
                    SpriteSortMode.Deferred,
                    BlendState.AlphaBlend,
                    SamplerState.LinearWrap,
                    null,
                    null,
                    frame.ShaderEffect,
                    null);
                for (int n = 0; n < visibleCount; n++)
                {
                    int slot = VisibleSlots[n];
                    ref CardState state = ref States[slot];

                    // A card counts as ready when jfn is zero or below; it then draws with a full
                    // fill instead of a partial cooldown fill.
                    bool ready = state.Card.jfn <= 0f;
                    float fill = ready ? 1f : CooldownFraction(ref state);
                    // Example: at full visibility with no glow, CardScale is 1, so the icon is
                    // 88.4 × Scale wide. With glow 1 it is 12% larger.
                    float size = 88.4f * CardScale(ref state) * frame.Scale;
                    // The card's centre is its top-left plus half of the 52-unit card.
                    Vector2 center = (state.Position + new Vector2(26f)) * frame.Scale;
                    // Flash and fade are quantised to frames 0..15. For example, a Flash of 0.4
                    // gives round(6.0) = frame 6.
                    int flashFrame = (int)MathF.Round(Saturate(state.Flash) * 15f);
                    int fadeFrame = (int)MathF.Round(Saturate(state.Visibility) * 15f);
                    // The row picks one of four bands: 0 is a plain cooldown, 1 a counter slot, 2
                    // a ready card and 3 a ready counter slot.
                    int row = (ShowsCounter(slot) ? 1 : 0) + (ready ? 2 : 0);
                    int cell = frame.IconTexture.Width;
                    // Every coordinate is a multiple of the atlas width. Example: slot 10 with
                    // flash frame 6 gives x = ((10 & 7) + 48) = 50 cells, and fade frame 15 in row
                    // 2 gives y = 47 cells.
                    Rectangle sourceRectangle = new Rectangle(
                        ((slot & 7) + 8 * flashFrame) * cell,
                        (fadeFrame + 16 * row) * cell, cell, cell);
                    Color color = CardColors[slot];
                    // The cooldown fill goes to the shader through the tint's alpha byte, for
                    // example 0.5 becomes 127. Visibility goes only through the fade frame.
                    batch.Draw(
                        frame.IconTexture,
                        center - new Vector2(size * 0.5f),
                        sourceRectangle,
                        new Color(color.R, color.G, color.B, (byte)(Saturate(fill) * 255f)),
                        0f,
                        Vector2.Zero,
                        size / cell, SpriteEffects.None, 0f);
                }

                // The batch is restarted with default states and the caller's ViewTransform so the
                // remaining draws share the caller's space.
                batch.End();
                batch.Begin(
                    SpriteSortMode.Deferred,
                    null,
                    null,
                    null,
                    null,
                    null,
                    frame.ViewTransform);
            }

            // If hit boxes overlap, the card drawn last wins, and only one tooltip is drawn after
            // all cards.
            int hovered = -1;
            for (int n = 0; n < visibleCount; n++)
            {
                int slot = VisibleSlots[n];
                ref CardState state = ref States[slot];
                Color color = CardColors[slot];
                float alpha = Saturate(state.Visibility);
                float scale = CardScale(ref state);
                Vector2 center = state.Position + new Vector2(26f);
                bool ready = state.Card.jfn <= 0f;
                // The timer pulses only in the final unit of a cooldown whose peak was above 1.6.
                // The pulse swings between 0.5 and 1 with a period of π/12.
                bool almostReady = !ready && state.Card.jfn < 1f && state.PeakValue > 1.6f;
                float pulse = almostReady
                    ? 0.5f + 0.5f * MathF.Abs(MathF.Sin((float)frame.Time * 12f))
                    : 1f;
                if (!useEffect)
                {
                    DrawPlate(batch, frame.PixelTexture, state.Position, color, alpha,
                        ready ? 1f : CooldownFraction(ref state));
                }

                // A null or short CardTextures array falls back to the letter for the slots it
                // does not cover.
                Texture2D portrait = frame.CardTextures != null && slot < frame.CardTextures.Length
                    ? frame.CardTextures[slot]
                    : null;
                if (portrait != null && !portrait.IsDisposed)
                {
                    // Counter slots bob by ±5% in size. The phase step of slot × 1.3 keeps their
                    // bobbing out of step with each other.
                    float bob = ShowsCounter(slot)
                        ? 0.05f * MathF.Sin((float)frame.Time * 7.5f + slot * 1.3f)
                        : 0f;
                    // The larger side of the portrait is fitted to 36.4 units. For example, a
                    // 64-pixel portrait at scale 1 draws at 0.569.
                    float portraitScale = 36.4f * scale * (1f + bob) / Math.Max(portrait.Width, portrait.Height);
                    Vector2 portraitOrigin = new Vector2(portrait.Width * 0.5f, portrait.Height * 0.5f);
                    // A darkened copy offset by (1, 2) is drawn first as a drop shadow.
                    batch.Draw(
                        portrait,
                        center + new Vector2(1f, 2f),
                        null,
                        Color.Black * (0.55f * alpha),
                        0f, portraitOrigin, portraitScale, SpriteEffects.None,
                        0f);
                    batch.Draw(
                        portrait, center, null,
                        Color.White * (alpha * pulse), 0f, portraitOrigin, portraitScale,
                        SpriteEffects.None,
                        0f);
                }
                else
                {
                    // Without a portrait, the first letter of the name is drawn instead and capped
                    // at 52 units wide.
                    DrawOutlinedText(
                        batch, frame.LabelFont, CardNames[slot].Substring(0, 1), center,
                        0.62f * scale,
                        color * alpha,
                        alpha, true, 52f);
                }

                // A badge is shown only when a is above 1, and its text is rebuilt only when a
                // changes.
                if (state.Card.a > 1)
                {
                    if (state.LastStack != state.Card.a || StackTexts[slot] == null)
                    {
                        state.LastStack = state.Card.a;
                        StringBuilder stackText = StackTexts[slot] ??= new StringBuilder(4);
                        stackText.Clear().Append('x').Append(state.Card.a);
                    }

                    // A shake of 1 enlarges the badge text by 55%, and the border brightens toward
                    // white in the same proportion.
                    float badgeScale = 0.36f * (1f + 0.55f * state.Shake);
                    Vector2 badgeSize = new Vector2(
                                            frame.LabelFont.MeasureString(StackTexts[slot]).X,
                                            digitHeight) *
                                        badgeScale;
                    Vector2 badgeCenter = state.Position + new Vector2(49f, 3f);
                    // The dark badge box pads the text by 4 units horizontally and 3 vertically
                    // around badgeCenter, then gets a one-unit border.
                    Rectangle badge = new Rectangle(
                        (int)(badgeCenter.X - badgeSize.X * 0.5f - 4f),
                        (int)(badgeCenter.Y - badgeSize.Y * 0.5f - 3f),
                        (int)badgeSize.X + 8, (int)badgeSize.Y + 6);
                    Rectangle border = badge;
                    border.Inflate(1, 1);
                    batch.Draw(
                        frame.PixelTexture,
                        border,
                        Color.Lerp(color, Color.White, 0.25f + 0.6f * state.Shake) * alpha);
                    batch.Draw(
                        frame.PixelTexture, badge,
                        new Color(10, 10, 20) * alpha);
                    DrawOutlinedText(
                        batch, frame.LabelFont, StackTexts[slot], badgeCenter, badgeScale,
                        Color.White * alpha, alpha, true, 0f);
                }

                // Counter slots key their text cache on jfo and the others on jfp. A fixed text is
                // rebuilt only when jfp changes, although its content does not depend on jfp.
                long value = ShowsCounter(slot) ? state.Card.jfo : state.Card.jfp;
                if (state.LastValue != value || ValueTexts[slot] == null)
                {
                    state.LastValue = value;
                    StringBuilder valueText = ValueTexts[slot] ??= new StringBuilder(12);
                    valueText.Clear();
                    if (ShowsCounter(slot))
                    {
                        // Negative counters are shown as 0.
                        AppendCompact(valueText, Math.Max(0L, state.Card.jfo));
                        valueText.Append(Localization.LocalizedText.aMJ());
                    }
                    else if (FixedValueTexts[slot] != null)
                    {
                        valueText.Append(FixedValueTexts[slot]);
                    }
                    else
                    {
                        // Example: for slot 5, a jfp of 12 gives "-12%", because that slot's
                        // prefix is '-'. Slots with a space prefix get a leading space.
                        valueText.Append(ValuePrefixes[slot]).Append(state.Card.jfp).Append('%');
                    }
                }

                Color valueColor = Color.Lerp(color, Color.White, 0.4f);
                DrawOutlinedText(
                    batch, frame.LabelFont, ValueTexts[slot],
                    new Vector2(center.X, state.Position.Y + 52f + 16f), 0.43f,
                    valueColor * alpha, alpha, true,
                    64f);

                // The level is the countdown in tenths, rounded up: a jfn of 2.34 gives 24. Ready
                // cards use the negative value -1 - slot, which never equals a countdown level, so
                // switching to or from ready always rebuilds the text.
                int level = ready
                    ? -1 - slot
                    : (int)MathF.Ceiling(state.Card.jfn * 10f);
                if (state.LastLevel != level || TimerTexts[slot] == null)
                {
                    state.LastLevel = level;
                    StringBuilder timerText = TimerTexts[slot] ??= new StringBuilder(8);
                    timerText.Clear();
                    if (ready)
                    {
                        timerText.Append(Localization.LocalizedText.BeX());
                    }
                    else if (level >= 100)
                    {
                        // From 10 units up, whole numbers are shown rounded up: a level of 121
                        // gives (130) / 10 = "13s".
                        timerText.Append((level + 9) / 10).Append('s');
                    }
                    else
                    {
                        // Below 10 units one decimal is kept: a level of 24 gives "2.4s".
                        timerText.Append(level / 10).Append('.').Append(level % 10).Append('s');
                    }
                }

                // While near ready, the timer blends from red toward white as the pulse weakens.
                Color timerColor = almostReady
                    ? Color.Lerp(new Color(255, 90, 80), Color.White, 1f - pulse)
                    : new Color(214, 222, 236);
                Vector2 timerPosition = new Vector2(center.X, state.Position.Y + 52f + 35f);
                // Only slot 10, once ready, shows the baked glyph. If the glyph could not be
                // built, it falls back to the ready text.
                Texture2D readyIcon = ready && ShowsReadyIcon(slot)
                    ? GetInfinityIcon(batch.GraphicsDevice)
                    : null;
                if (readyIcon != null)
                {
                    // The position is rounded to whole pixels, and the glyph is scaled to 34 units
                    // wide whatever its texture size.
                    batch.Draw(
                        readyIcon,
                        new Vector2(MathF.Round(timerPosition.X), MathF.Round(timerPosition.Y)),
                        null, Color.White * alpha, 0f,
                        new Vector2(readyIcon.Width * 0.5f, readyIcon.Height * 0.5f),
                        InfinityIconSize / readyIcon.Width,
                        SpriteEffects.None,
                        0f);
                }
                else
                {
                    DrawOutlinedText(
                        batch, frame.ValueFont, TimerTexts[slot], timerPosition, 0.86f,
                        timerColor * alpha, alpha, false, 66f);
                }

                // Hovering needs the card to be more than half faded in and the pointer inside its
                // 52×52 box.
                if (alpha > 0.5f && frame.MousePosition.X >= state.Position.X &&
                    frame.MousePosition.X < state.Position.X + 52f &&
                    frame.MousePosition.Y >= state.Position.Y &&
                    frame.MousePosition.Y < state.Position.Y + 52f)
                {
                    hovered = slot;
                }
            }

            if (hovered >= 0)
            {
                DrawTooltip(batch, in frame, hovered);
            }
        }

        // Remaining cooldown relative to the longest cooldown seen; 1 when there is none.
        private static float CooldownFraction(ref CardState state)
        {
            // The negated test also returns 1 when PeakValue is NaN, because every comparison with
            // NaN is false.
            if (!(state.PeakValue > 0.01f))
            {
                return 1f;
            }

            // Example: a jfn of 3 with a peak of 12 gives 0.25.
            return Saturate(state.Card.jfn / state.PeakValue);
        }

        private static float CardScale(ref CardState state)
        {
            // The range runs from 0.8 when invisible to 1.0 when fully shown, plus up to 0.12 from
            // glow.
            return 0.8f + 0.2f * Saturate(state.Visibility) + 0.12f * state.Glow;
        }

        private static bool ShowsReadyIcon(int slot)
        {
            return slot == 10;
        }

        // Infinity glyph baked once into a 128x64 texture: a filled lemniscate with a
        // soft dark outline.  Rebuilt lazily when the texture was lost.
        private static Texture2D GetInfinityIcon(GraphicsDevice device)
        {
            // A cached glyph is reused until its texture is disposed.
            if (infinityIcon != null && !infinityIcon.IsDisposed)
            {
                return infinityIcon;
            }

            try
            {
                // The per-pixel search below costs 128 × 64 × 160, about 1.3 million distance
                // checks, but runs only when the glyph is rebuilt.
                const int sampleCount = 160, width = 128, height = 64;
                float[] curveX = new float[sampleCount];
                float[] curveY = new float[sampleCount];
                for (int i = 0; i < sampleCount; i++)
                {
                    // 160 evenly spaced angles over a full turn sample a lemniscate of half-width
                    // 0.84.
                    float angle = i * 6.2831855f / sampleCount;
                    float sin = MathF.Sin(angle);
                    float cos = MathF.Cos(angle);
                    float denominator = 1f + sin * sin;
                    curveX[i] = 0.84f * cos / denominator;
                    curveY[i] = 0.84f * sin * cos / denominator;
                }

                Color[] pixels = new Color[width * height];
                for (int py = 0; py < height; py++)
                {
                    for (int px = 0; px < width; px++)
                    {
                        // Pixel centres map to x in -1..1 and y in -0.5..0.5, matching the 2:1
                        // texture, so the shape is not stretched.
                        float x = (px + 0.5f) / width * 2f - 1f;
                        float y = ((py + 0.5f) / height * 2f - 1f) * 0.5f;
                        float nearest = float.MaxValue;
                        for (int i = 0; i < sampleCount; i++)
                        {
                            float dx = x - curveX[i];
                            float dy = y - curveY[i];
                            float distanceSquared = dx * dx + dy * dy;
                            if (distanceSquared < nearest)
                            {
                                nearest = distanceSquared;
                            }
                        }

                        // The distance to the nearest sample stands in for the distance to the
                        // curve, so it is exact only to the sample spacing.
                        float distance = MathF.Sqrt(nearest);
                        // The fill is solid within 0.074 of the curve, half at 0.085 and gone by
                        // 0.096. The outline alpha ramps the same way around 0.145.
                        float fill = Saturate((0.085f - distance) / 0.022f + 0.5f);
                        float outline = Saturate((0.145f - distance) / 0.022f + 0.5f);
                        // Colour channels are scaled by fill and alpha is the outline, so the
                        // texture is premultiplied. The outer band, where fill is 0 but alpha is
                        // not, draws as dark.
                        pixels[py * width + px] = new Color(
                            0.8392157f * fill, 0.87058824f * fill, 0.9254902f * fill, outline);
                    }
                }

                Texture2D texture = new Texture2D(device, width, height);
                texture.SetData(pixels);
                infinityIcon = texture;
            }
            catch
            {
                // A failure leaves the cache empty, so the caller falls back to text and the build
                // is tried again on the next request.
                infinityIcon = null;
            }

            return infinityIcon;
        }

        // Plain card plate used when the shader effect is unavailable.
        private static void DrawPlate(
            SpriteBatch batch, Texture2D pixel, Vector2 position,
            Color color, float alpha, float fill)
        {
            // The plate is a fixed 52×52 box with a 2-unit coloured border. A 3-unit bar along the
            // bottom shows the fill fraction.
            Rectangle rectangle = new Rectangle((int)position.X, (int)position.Y, 52, 52);
            Rectangle border = rectangle;
            border.Inflate(2, 2);
            batch.Draw(pixel, border, color * (0.85f * alpha));
            batch.Draw(
                pixel, rectangle,
                new Color(10, 12, 24) * (0.94f * alpha));
            batch.Draw(
                pixel,
                new Rectangle(rectangle.X, rectangle.Bottom - 3,
                    (int)(rectangle.Width * Saturate(fill)), 3),
                Color.Lerp(color, Color.White, 0.3f) * alpha);
        }

        // Tooltip for the hovered card: name, description, value, stack and timer lines.
        private static void DrawTooltip(SpriteBatch batch, in FrameInput frame, int slot)
        {
            // LabelLayout carries the batch, a copy of the frame, the pen position and the
            // measured size between MeasureLine and DrawLine.
            LabelLayout layout = default;
            layout.Batch = batch;
            layout.Frame = frame;
            ref CardState state = ref States[slot];
            Color color = CardColors[slot];
            string name = CardNames[slot];
            string description = CardDescriptions[slot];

            string valueLine = null;
            if (ShowsCounter(slot))
            {
                // Negative counters show as 0 here as well.
                StringBuilder stringBuilder = new StringBuilder(48);
                AppendCompact(stringBuilder, Math.Max(0L, state.Card.jfo));
                stringBuilder.Append(Localization.LocalizedText.Bex());
                valueLine = stringBuilder.ToString();
            }
            else if (slot == 10)
            {
                // Slot 10 combines jfp, a, and jfp divided by a using integer division. Treating a
                // as at least 1 keeps the division from dividing by zero.
                valueLine = state.Card.jfp.ToString() + Localization.LocalizedText.BeY() + state.Card.a.ToString() +
                            Localization.LocalizedText.axI() +
                            (state.Card.jfp / Math.Max(1, state.Card.a)).ToString() +
                            Localization.LocalizedText.Bey();
            }
            else if (FixedValueTexts[slot] == null)
            {
                // Slots that have a fixed text get no value line at all.
                valueLine = string.Concat(
                    ValuePrefixes[slot].ToString(),
                    state.Card.jfp.ToString(),
                    Localization.LocalizedText.iz());
            }

            // The stack line appears only for counter slots where a is above 1.
            string stackLine = ShowsCounter(slot) && state.Card.a > 1
                ? Localization.LocalizedText.BeZ() + state.Card.a.ToString() + Localization.LocalizedText.Bez()
                : null;
            // A running cooldown is rounded up to tenths, so 2.34 gives 2.4, formatted with the
            // invariant culture. Ready cards show one of two texts depending on whether the slot
            // is 10.
            string timerLine = state.Card.jfn > 0f
                ? (MathF.Ceiling(state.Card.jfn * 10f) / 10f).ToString(
                      Localization.LocalizedText.jX(), CultureInfo.InvariantCulture) +
                  Localization.LocalizedText.BFB()
                : slot == 10
                    ? Localization.LocalizedText.BFa()
                    : Localization.LocalizedText.BFA();
            // Every measurement and draw below has to use the same 0.82 line scale, so the panel
            // size matches what DrawLine prints.
            layout.LineHeight = layout.Frame.ValueFont.LineSpacing * 0.82f;
            // The panel starts as wide as the name drawn at 0.95 scale. MeasureLine then only
            // widens it.
            layout.MaxWidth = layout.Frame.ValueFont.MeasureString(name).X * 0.95f;
            layout.LineCount = 0;
            MeasureLine(description, ref layout);
            MeasureLine(valueLine, ref layout);
            MeasureLine(stackLine, ref layout);
            MeasureLine(timerLine, ref layout);
            // The height is the name line plus 4 units, plus one LineHeight per non-null line.
            float contentHeight = layout.Frame.ValueFont.LineSpacing * 0.95f + 4f + layout.LineCount * layout.LineHeight;
            // The panel is centred under the card but held between 8 and the panel's right edge.
            // If the panel is wider than the space, the lower bound of 8 wins.
            float x = MathHelper.Clamp(
                state.Position.X + 26f - (layout.MaxWidth + 20f) * 0.5f, 8f,
                MathF.Max(8f, layout.Frame.PanelWidth - (layout.MaxWidth + 20f)));
            // The panel starts 6 units above the next grid row.
            float y = state.Position.Y + SlotSpacingY - 6f;
            Rectangle panel = new Rectangle(
                (int)x, (int)y, (int)(layout.MaxWidth + 20f), (int)(contentHeight + 20f));
            Rectangle border = panel;
            border.Inflate(1, 1);
            layout.Batch.Draw(layout.Frame.PixelTexture, border, Color.Black * 0.9f);
            layout.Batch.Draw(layout.Frame.PixelTexture, panel, new Color(12, 14, 26) * 0.96f);
            // A 2-unit strip in the card colour runs along the top edge of the panel.
            layout.Batch.Draw(layout.Frame.PixelTexture, new Rectangle(panel.X, panel.Y, panel.Width, 2), color);
            layout.Pen = new Vector2(panel.X + 10f, panel.Y + 10f);
            layout.Batch.DrawString(layout.Frame.ValueFont, name, layout.Pen, color, 0f,
                Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
            // The pen advance has to match the height counted in contentHeight.
            layout.Pen.Y += layout.Frame.ValueFont.LineSpacing * 0.95f + 4f;
            DrawLine(description, new Color(222, 228, 240), ref layout);
            DrawLine(valueLine, Color.Lerp(color, Color.White, 0.5f), ref layout);
            DrawLine(stackLine, new Color(170, 178, 196), ref layout);
            DrawLine(timerLine, new Color(170, 178, 196), ref layout);
        }

        // Draws text with a four-way black outline, shrinking it to fit maxWidth when set.
        private static void DrawOutlinedText(
            SpriteBatch batch, SpriteFont font, StringBuilder text, Vector2 position, float scale,
            Color color, float alpha, bool centerOnDigits, float maxWidth)
        {
            // The size is measured at scale 1. Example: 200 units of text at 0.43 would be 86 wide
            // against a maximum of 64, so the scale drops to 0.32.
            Vector2 size = font.MeasureString(text);
            if (maxWidth > 0f && size.X * scale > maxWidth)
            {
                scale = maxWidth / size.X;
            }

            // The origin is in unscaled font units. Centring on digitCenterY puts a number's
            // digits on the given point, whatever the font's line spacing.
            Vector2 origin = new Vector2(size.X * 0.5f, centerOnDigits ? digitCenterY : size.Y * 0.5f);
            position = new Vector2(MathF.Round(position.X), MathF.Round(position.Y));
            // Digit-centred text gets an outline offset of 2.2 times the scale, but at least 1.
            // For example, a scale of 0.62 gives 1.364.
            float offset = centerOnDigits ? MathF.Max(1f, 2.2f * scale) : 1f;
            Color outline = Color.Black * alpha;
            // Four diagonal copies in the outline colour are drawn before the main text.
            batch.DrawString(font, text, position + new Vector2(-offset, -offset), outline, 0f, origin, scale,
                SpriteEffects.None, 0f);
            batch.DrawString(font, text, position + new Vector2(offset, -offset), outline, 0f, origin, scale,
                SpriteEffects.None, 0f);
            batch.DrawString(font, text, position + new Vector2(-offset, offset), outline, 0f, origin, scale,
                SpriteEffects.None, 0f);
            batch.DrawString(font, text, position + new Vector2(offset, offset), outline, 0f, origin, scale,
                SpriteEffects.None, 0f);
            batch.DrawString(font, text, position, color, 0f, origin, scale, SpriteEffects.None, 0f);
        }

        private static void DrawOutlinedText(
            SpriteBatch batch, SpriteFont font, string text, Vector2 position, float scale,
            Color color, float alpha, bool centerOnDigits, float maxWidth)
        {
            // The string is copied into the shared ScratchText builder, so the result must be
            // drawn before any other string call reuses it.
            ScratchText.Clear().Append(text);
            DrawOutlinedText(batch, font, ScratchText, position, scale, color, alpha, centerOnDigits, maxWidth);
        }

        // Caches the digit glyph metrics of the label font so numbers centre on their digits.
        private static void UpdateDigitMetrics(SpriteFont font)
        {
            // Metrics are measured only when a different font arrives.
            if (font == metricsFont)
            {
                return;
            }

            metricsFont = font;
            try
            {
                // If the font has no '0' glyph, the dictionary lookup throws and the fallback
                // ratios below are used.
                SpriteFont.Glyph glyph = font.GetGlyphs()['0'];
                digitHeight = Math.Max(1f, glyph.BoundsInTexture.Height);
                digitCenterY = glyph.Cropping.Y + digitHeight * 0.5f;
            }
            catch
            {
                digitHeight = font.LineSpacing * 0.44f;
                digitCenterY = font.LineSpacing * 0.29f;
            }
        }

        // Appends a number, shortened with a unit suffix from ten thousand upwards.
        private static void AppendCompact(StringBuilder builder, long value)
        {
            // Values below 10000 are appended in full.
            if (value < 10000L)
            {
                builder.Append(value);
                return;
            }

            long divisor = 1000L;
            int unit = 0;
            // The divisor steps by 1000 while the quotient still has four or more digits, up to
            // unit 3. Example: 5,678,901 ends with a divisor of 1,000,000 and unit 1.
            while (unit < 3 && value / divisor >= 1000L)
            {
                divisor *= 1000L;
                unit++;
            }

            long whole = value / divisor;
            builder.Append(whole);
            if (whole < 100L)
            {
                // Two fraction digits are taken. The second one is shown only when the whole part
                // has one digit. So 12,345 gives "12.3", 5,678,901 gives "5.67", and 250,000 gives
                // "250" with no fraction.
                long fraction = value % divisor / (divisor / 100L);
                builder.Append('.').Append((char)('0' + fraction / 10L));
                if (whole < 10L)
                {
                    builder.Append((char)('0' + fraction % 10L));
                }
            }

            // The suffix is the character at position unit of a localized string, so that string
            // needs at least four characters.
            builder.Append(Localization.LocalizedText.BFb()[unit]);
        }

        private static float Saturate(float value)
        {
            if (value < 0f)
            {
                return 0f;
            }

            if (value > 1f)
            {
                return 1f;
            }

            return value;
        }

        private static void MeasureLine(string text, ref LabelLayout layout)
        {
            // Null lines are skipped in both measuring and drawing, so they take no space.
            if (text == null)
            {
                return;
            }

            // Each line can widen the panel, measured at the same 0.82 scale that DrawLine uses.
            layout.MaxWidth = MathF.Max(layout.MaxWidth, layout.Frame.ValueFont.MeasureString(text).X * 0.82f);
            layout.LineCount++;
        }

        private static void DrawLine(string text, Color color, ref LabelLayout layout)
        {
            if (text == null)
            {
                return;
            }

            layout.Batch.DrawString(layout.Frame.ValueFont, text, layout.Pen, color, 0f, Vector2.Zero, 0.82f,
                SpriteEffects.None, 0f);
            layout.Pen.Y += layout.LineHeight;
        }

        private struct LabelLayout
        {
            public float MaxWidth;
            public FrameInput Frame;
            public int LineCount;
            public SpriteBatch Batch;
            public Vector2 Pen;
            public float LineHeight;
        }

        /// <summary>
        /// Animation and cache state that persists for each slot between frames. It is zeroed by
        /// Reset.
        /// </summary>
        private struct CardState
        {
            public bool IsActive;
            public bool HasPosition;
            /// <summary>
            /// Eases toward 1 while the card is active and toward 0 after; the slot is dropped
            /// below 0.02.
            /// </summary>
            public float Visibility;
            public Vector2 Position;
            /// <summary>
            /// The largest jfn since activation or the last detected refresh.
            /// </summary>
            public float PeakValue;
            public float Flash;
            public float Glow;
            public float Shake;
            public Gameplay.Q Card;
            /// <summary>
            /// LastValue, LastLevel and LastStack are the cache keys for ValueTexts, TimerTexts and
            /// StackTexts.
            /// </summary>
            public long LastValue;
            public int LastLevel;
            public int LastStack;
        }
    }
}
