/*
 * Builds three procedural white alpha masks once, then draws animated element overlays confined to
 * a target rectangle. Draw and DrawElements both call EnsureTextures first, turn the intensity
 * field into a phase value by multiplying it by 0.01, and pass it to DrawElement. DrawElement
 * switches on the element and calls one or more effect routines. The effects in this file place
 * their sprites from Hash01 values keyed by a seed plus per-sprite offsets, so a given seed always
 * gives the same layout. The phase then carries the sprites through looping cycles, and opacity
 * scales with the strength factor passed down.
 */
using System;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

internal partial class TooltipRenderer
{
    /// <summary>
    /// Each texture is built only while its field is null, so after the first call the cost is just
    /// the null checks. Pixel arrays are row-major, indexed row * width + column. Each pixel is
    /// Color.White multiplied by an alpha, which scales all four channels and gives premultiplied
    /// colour.
    /// </summary>
    private void EnsureTextures()
    {
        this.EnsureGlowTexture();
        GraphicsDevice u = GameSession.GetInstance().GraphicsDevice;
        if (cornerTexture == null)
        {
            // flame shape: narrow at the top, widening downwards.
            // alpha falls off towards top and both sides.
            Color[] v = new Color[32 * 48];
            for (int w = 0; w < 48; w++)
            {
                // x runs from 0 at row 0 to 1 at row 47, so the top row is the narrowest.
                float x = (float)w / 47f;
                // z is the half-width in pixels. The 0.55 power widens it quickly near the top and
                // slowly further down, reaching 15 at the bottom. For example, row 23 gives x ≈
                // 0.489, 0.489^0.55 ≈ 0.675, so the half-width is about 10.1.
                float z = (float)Math.Pow(x, 0.55) * 15f;
                for (int aa = 0; aa < 32; aa++)
                {
                    // This is the distance from the column centre 15.5, measured in half-widths.
                    // Row 0 has z = 0, so the guard uses 2 instead, which gives zero alpha and
                    // avoids a division by zero.
                    float ab = z > 0.01f ? Math.Abs((float)aa - 15.5f) / z : 2f;
                    float ac = MathHelper.Clamp(1f - ab, 0f, 1f);
                    // The 1.6 power softens the sides. The 0.35 + 0.65x factor dims upper rows
                    // relative to the bottom one.
                    ac = (float)Math.Pow((double)ac, 1.6) * (0.35f + 0.65f * x);
                    v[w * 32 + aa] = Color.White * ac;
                }
            }

            cornerTexture = new Texture2D(u, 32, 48);
            cornerTexture.SetData<Color>(v);
        }

        if (edgeTexture == null)
        {
            // six overlapping soft blobs for smoke/cloud shapes,
            // faded out towards the edge of the texture
            Color[] ad = new Color[64 * 64];
            for (int ae = 0; ae < 64; ae++)
            {
                for (int af = 0; af < 64; af++)
                {
                    // Pixel centres in normalised 0..1 coordinates.
                    float ag = ((float)af + 0.5f) / 64f;
                    float ah = ((float)ae + 0.5f) / 64f;
                    float ai = 0f;
                    for (int ak = 0; ak < 6; ak++)
                    {
                        // Fixed hash keys give the same six blobs on every build. A hash result h
                        // puts the centre at 0.5 + (h − 0.5) * 0.55, so h = 0 or h = 1 would shift
                        // it by 0.275 from the middle.
                        float al = 0.5f + (Hash01(ak * 3 + 1) - 0.5f) * 0.55f;
                        float am = 0.5f + (Hash01(ak * 3 + 2) - 0.5f) * 0.45f;
                        float an = 0.16f + Hash01(ak * 3 + 3) * 0.14f;
                        // Distance to the blob centre measured in blob radii, so 1 is the blob's
                        // rim.
                        float ao = (float)Math.Sqrt((double)((ag - al) * (ag - al) + (ah - am) * (ah - am))) / an;
                        // Taking the maximum rather than a sum keeps overlapping blobs from going
                        // past full alpha.
                        ai = Math.Max(ai, MathHelper.Clamp(1f - ao, 0f, 1f));
                    }

                    // Distance from the texture centre, scaled so the edge of the inscribed circle
                    // is 1.
                    float aj = (float)Math.Sqrt((double)((ag - 0.5f) * (ag - 0.5f) + (ah - 0.5f) * (ah - 0.5f))) * 2f;
                    // The mask is 1 out to distance 0.15 and 0 from 1.15 onward. It is 0.15 at the
                    // inscribed circle and zero in the corners, where the distance is about 1.41.
                    ai *= MathHelper.Clamp(1.15f - (float)aj, 0f, 1f);
                    ad[ae * 64 + af] = Color.White * (ai * 0.9f);
                }
            }

            edgeTexture = new Texture2D(u, 64, 64);
            edgeTexture.SetData<Color>(ad);
        }

        if (fillTexture == null)
        {
            // pulse ring: soft thin ring around the centre
            Color[] ap = new Color[48 * 48];
            for (int aq = 0; aq < 48; aq++)
            {
                for (int ar = 0; ar < 48; ar++)
                {
                    // Offsets from the centre in units of the 24-pixel radius, sampled at pixel
                    // centres.
                    float av = ((float)ar - 24f + 0.5f) / 24f;
                    float @as = ((float)aq - 24f + 0.5f) / 24f;
                    // A Gaussian of the radial distance around 0.68 with width 0.16. At r = 0.68
                    // alpha is 1, and at r = 0.84 it is e^-1 ≈ 0.37. At the centre (0.68/0.16)^2 ≈
                    // 18, so alpha is about 1.5e-8.
                    float at = (float)Math.Exp(-Math.Pow((double)(((float)Math.Sqrt((double)(av * av + @as * @as)) - 0.68f) / 0.16f), 2d));
                    ap[aq * 48 + ar] = Color.White * at;
                }
            }

            fillTexture = new Texture2D(u, 48, 48);
            fillTexture.SetData<Color>(ap);
        }
    }

    /// <summary>
    /// Draws one element into any rectangle. x offsets every hash key and z is the strength.
    /// Nothing is drawn for None, for a rectangle with no width or height, or for a strength at or
    /// below 0.01.
    /// </summary>
    public void Draw(SpriteBatch u, Rectangle v, ElementType w, int x = 0, float z = 1f)
    {
        if (w == ElementType.None || v.Width <= 0 || v.Height <= 0 || z <= 0.01f)
        {
            return;
        }

        this.EnsureTextures();
        // Phase value: for example, intensity 250 gives 2.5. The effects feed this into sine terms
        // and modulo-1 cycles.
        float aa = intensity * 0.01f;
        this.DrawElement(u, v, aa, w, x, z);
    }

    /// <summary>
    /// Draws the actor's primary and secondary elements. The secondary is skipped when it is None
    /// or equals the primary, so the same effect is never layered twice.
    /// </summary>
    private void DrawElements(SpriteBatch u, Rectangle v)
    {
        if (Actor == null || v.Width <= 0 || v.Height <= 0)
        {
            return;
        }

        bool w = Actor.PrimaryElement() != ElementType.None;
        bool x = Actor.SecondaryElement() != ElementType.None && Actor.SecondaryElement() != Actor.PrimaryElement();
        if (!w && !x)
        {
            return;
        }

        this.EnsureTextures();
        float z = intensity * 0.01f;
        // When both elements are drawn, each gets 0.6 strength, so the combined overlay is 1.2
        // rather than 2 times as dense.
        float aa = w && x ? 0.6f : 1f;
        if (w)
        {
            this.DrawElement(u, v, z, Actor.PrimaryElement(), 0, aa);
        }

        if (x)
        {
            // Seed offset 1013 gives the secondary element hash keys far from the primary's seed
            // 0, so its layout is independent.
            this.DrawElement(u, v, z, Actor.SecondaryElement(), 1013, aa);
        }
    }

    /// <summary>
    /// w is the phase, z the seed and aa the strength. Mote counts are multiplied by the strength
    /// and truncated: for example, Fire at 0.6 gives (int)3.6 = 3 motes. Motes use seed z + 7 so
    /// their keys are shifted from the main effect's. Element values without a case draw nothing.
    /// </summary>
    private void DrawElement(SpriteBatch u, Rectangle v, float w, ElementType x, int z, float aa)
    {
        switch (x)
        {
            case ElementType.Fire:
                this.DrawFlames(u, v, w, z, aa);
                this.DrawMotes(u, v, w, MotionKind.Primary, Color.OrangeRed, Color.Gold, (int)(6f * aa), z + 7);
                break;
            case ElementType.Ice:
                this.DrawTintedOrbs(u, v, w, z, aa, new Color(200, 225, 255), Color.White);
                this.DrawMotes(u, v, w, MotionKind.Secondary, Color.LightBlue, Color.White, (int)(8f * aa), z + 7);
                break;
            case ElementType.Poison:
                this.DrawPoisonClouds(u, v, w, z, aa);
                this.DrawMotes(u, v, w, MotionKind.Primary, Color.GreenYellow, Color.LimeGreen, (int)(7f * aa), z + 7);
                break;
            case ElementType.Lightning:
                this.DrawLightningArcs(u, v, w, z, aa);
                this.DrawMotes(u, v, w, MotionKind.Quaternary, Color.Yellow, Color.White, (int)(6f * aa), z + 7);
                break;
            case ElementType.Radiation:
                this.DrawRadiationPulses(u, v, w, z, aa);
                this.DrawMotes(u, v, w, MotionKind.Tertiary, Color.LimeGreen, Color.LightSeaGreen, (int)(6f * aa), z + 7);
                break;
            case ElementType.Energy:
                this.DrawEnergy(u, v, w, z, aa);
                break;
            case ElementType.Ethereal:
                this.DrawEtherealWisps(u, v, w, z, aa);
                break;
            case ElementType.Spirit:
                this.DrawSpiritWisps(u, v, w, z, aa);
                break;
            case ElementType.Earth:
                this.DrawCracks(u, v, w, z, aa);
                break;
            case ElementType.Blood:
                this.DrawBloodDrips(u, v, w, z, aa);
                break;
            case ElementType.Holy:
                this.DrawHolyRays(u, v, w, z, aa);
                this.DrawMotes(u, v, w, MotionKind.Primary, Color.Gold, Color.White, (int)(5f * aa), z + 7);
                break;
            case ElementType.Nature:
                this.DrawTintedOrbs(u, v, w, z, aa, new Color(120, 210, 110), new Color(70, 160, 70));
                // The leaves get seed z + 13, shifted from the seed the orbs use.
                this.DrawNatureLeaves(u, v, w, z + 13, aa);
                break;
        }
    }

    /// <summary>
    /// Each mote reads four hash values keyed by seed + index * 7. x selects the motion: Primary
    /// rises bottom to top, Secondary falls, Tertiary drifts left to right, and any other kind
    /// flashes at a fresh random spot each cycle. Each mote fades in and out through a sine of its
    /// progress.
    /// </summary>
    private void DrawMotes(SpriteBatch u, Rectangle v, float w, MotionKind x, Color z, Color aa, int ab, int ac)
    {
        for (int ad = 0; ad < ab; ad++)
        {
            float ae = Hash01(ac + ad * 7 + 1);
            float af = Hash01(ac + ad * 7 + 2);
            float ag = Hash01(ac + ad * 7 + 3);
            float ah = Hash01(ac + ad * 7 + 4);
            float ai;
            float aj;
            float ak;
            float al = 0.38f;
            // am is how much of a cycle a mote covers per unit of phase.
            float am = 0.05f + ae * 0.06f;
            switch (x)
            {
                case MotionKind.Primary:
                    aj = 1f - (af + w * am) % 1f;
                    // Horizontal sway of ±0.03 of the width around the mote's base column.
                    ai = ae + (float)Math.Sin((double)(w * (0.5f + ag) + ah * ((float)Math.PI * 2f))) * 0.03f;
                    ak = (float)Math.Sin((double)(1f - aj) * Math.PI);
                    break;
                case MotionKind.Secondary:
                    aj = (af + w * am) % 1f;
                    ai = ae + (float)Math.Sin((double)(w * (0.5f + ag) + ah * ((float)Math.PI * 2f))) * 0.03f;
                    ak = (float)Math.Sin((double)aj * Math.PI);
                    break;
                case MotionKind.Tertiary:
                    ai = (af + w * am) % 1f;
                    // In Tertiary motion the vertical line is fixed per mote with a small sway,
                    // kept between 0.05 and 0.95 of the height.
                    aj = MathHelper.Clamp(0.15f + ae * 0.7f + (float)Math.Sin((double)(w * (0.4f + ag * 0.5f) + ah * ((float)Math.PI * 2f))) * 0.05f, 0.05f, 0.95f);
                    ak = (float)Math.Sin((double)ai * Math.PI);
                    break;
                default:
                    // an is a per-mote cycle counter. Its integer part ao picks a new position for
                    // each cycle, and its fractional part ap is the time within that cycle.
                    float an = w * (0.6f + ae * 0.5f) + ah;
                    int ao = (int)Math.Floor((double)an);
                    float ap = an - (float)ao;
                    // A blinking mote is visible only in the first 22% of each cycle. For example,
                    // an = 3.1 gives ap = 0.1, drawn at sin(0.1/0.22·π) ≈ 0.99 of full opacity,
                    // while an = 3.5 is skipped.
                    if (ap > 0.22f)
                    {
                        continue;
                    }

                    ai = Hash01(ac + ad * 131 + ao * 17 + 5);
                    aj = Hash01(ac + ad * 131 + ao * 17 + 6);
                    ak = (float)Math.Sin((double)(ap / 0.22f) * Math.PI);
                    // Blinking motes use a base opacity of 0.55 instead of the 0.38 used by moving
                    // ones.
                    al = 0.55f;
                    break;
            }

            // The sway terms can push x outside 0..1, so it is clamped here before the rectangle
            // is clamped below.
            ai = MathHelper.Clamp(ai, 0f, 1f);
            // Size grows with ag: for example, ag = 0.5 gives 8 + 7 = 15 pixels.
            int aq = 8 + (int)(ag * 14f);
            Rectangle ar = new Rectangle(v.X + (int)(ai * (float)v.Width) - aq / 2, v.Y + (int)(aj * (float)v.Height) - aq / 2, aq, aq);
            // Inline form of ClampToBounds. If v is smaller than the square, Math.Max wins and the
            // square aligns with v's left and top edges.
            ar.X = Math.Max(v.X, Math.Min(ar.X, v.Right - aq));
            ar.Y = Math.Max(v.Y, Math.Min(ar.Y, v.Bottom - aq));
            // af, which also sets the cycle offset, chooses the blend between the two colours.
            Color @as = Color.Lerp(z, aa, af);
            u.Draw(borderTexture, ar, @as * (al * MathHelper.Clamp(ak, 0f, 1f)));
        }
    }

    /// <summary>
    /// Moves u, without resizing it, so it lies inside v. When u is larger than v, its left and top
    /// edges align with v's and it overhangs on the right and bottom.
    /// </summary>
    private static void ClampToBounds(ref Rectangle u, Rectangle v)
    {
        u.X = Math.Max(v.X, Math.Min(u.X, v.Right - u.Width));
        u.Y = Math.Max(v.Y, Math.Min(u.Y, v.Bottom - u.Height));
    }

    /// <summary>
    /// w is the phase, x the seed and z the strength. A pulsing band covers the bottom 80 pixels.
    /// Above it, (int)(34z) + 4 embers each cycle upward: for example, strength 0.6 gives 20 + 4 =
    /// 24 embers.
    /// </summary>
    private void DrawFlames(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        // ground heat glow pulsing under the rising embers
        float aa = 0.85f + 0.15f * (float)Math.Sin((double)(w * 2.3f));
        Rectangle ab = new Rectangle(v.X, v.Bottom - 80, v.Width, 80);
        u.Draw(borderTexture, ab, new Color(255, 90, 20) * (0.45f * z * aa));
        int ac = (int)(34f * z) + 4;
        for (int ad = 0; ad < ac; ad++)
        {
            float ae = Hash01(x + ad * 11 + 1);
            float af = Hash01(x + ad * 11 + 2);
            float ag = Hash01(x + ad * 11 + 3);
            // aq is a per-ember cycle counter. Its integer part ah re-rolls the column ar for each
            // cycle, and its fractional part ai is the ember's age.
            float aq = w * (0.55f + ae * 0.5f) + af * 8f;
            int ah = (int)Math.Floor((double)aq);
            float ai = aq - (float)ah;
            float ar = Hash01(x + ad * 173 + ah * 29);
            // spawn near the bottom edge, then rise and fade out
            float aj = 0.98f - 0.06f * Hash01(x + ad * 173 + ah * 29 + 1) - ai * (0.2f + ag * 0.18f);
            // The column is the re-rolled base plus an age-driven wobble and a phase-driven
            // wobble, clamped to 0.02..0.98.
            float ak = MathHelper.Clamp(ar
                + (float)Math.Sin((double)(ai * 9f + ag * ((float)Math.PI * 2f))) * 0.02f
                + (float)Math.Sin((double)(w * 3.1f + (float)ad * 1.7f)) * 0.012f, 0.02f, 0.98f);
            // embers shrink as they rise
            float al = (26f + ag * 22f) * (1f - ai * 0.6f);
            // am is heat: 1 at birth, falling to 0 once the age passes 1/1.15 ≈ 0.87.
            float am = MathHelper.Clamp(1f - ai * 1.15f, 0f, 1f);
            // Heat above 0.6 blends from orange-red toward pale yellow, and below it from dark red
            // toward orange-red, so embers cool as they climb.
            Color an = am > 0.6f
                ? Color.Lerp(Color.OrangeRed, new Color(255, 235, 160), (am - 0.6f) / 0.4f)
                : Color.Lerp(new Color(140, 20, 8), Color.OrangeRed, am / 0.6f);
            // Opacity peaks at age 0.385, where ai * 1.3 reaches 0.5. It is zero from age 0.77
            // onward, and its peak is 0.4 times the strength.
            float ao = (float)Math.Sin((double)Math.Min(1f, ai * 1.3f) * Math.PI) * 0.4f * z;
            Rectangle ap = new Rectangle(v.X + (int)(ak * (float)v.Width) - (int)(al / 2f), v.Y + (int)(aj * (float)v.Height) - (int)(al / 2f), (int)al, (int)al);
            ClampToBounds(ref ap, v);
            u.Draw(borderTexture, ap, an * ao);
        }
    }

    /// <summary>
    /// Four edgeTexture orbs drift slowly left to right at 0.012 + 0.012·ad of the width per unit
    /// of phase. Each orb's size breathes by ±15%, and its colour is the aa/ab blend set by ad.
    /// </summary>
    private void DrawTintedOrbs(SpriteBatch u, Rectangle v, float w, int x, float z, Color aa, Color ab)
    {
        for (int ac = 0; ac < 4; ac++)
        {
            float ad = Hash01(x + ac * 13 + 1);
            float ae = Hash01(x + ac * 13 + 2);
            float af = Hash01(x + ac * 13 + 3);
            float ag = (ae + w * (0.012f + ad * 0.012f)) % 1f;
            // The vertical centre sits at 0.55 + 0.4·ad of the height, with a slow ±0.03 bob.
            float ah = 0.55f + ad * 0.4f + (float)Math.Sin((double)(w * (0.3f + af * 0.3f))) * 0.03f;
            float ai = 1f + 0.15f * (float)Math.Sin((double)(w * (0.5f + af * 0.4f) + ae * ((float)Math.PI * 2f)));
            // The base diameter is 90 + 70·af pixels, scaled by the breathing factor ai.
            int aj = (int)((90f + af * 70f) * ai);
            // sin(ag·π) is zero at both sides, so an orb fades out before it wraps from the right
            // edge back to the left.
            float ak = (float)Math.Sin((double)ag * Math.PI);
            Rectangle al = new Rectangle(v.X + (int)(ag * (float)v.Width) - aj / 2, (int)((float)v.Y + ah * (float)v.Height) - aj / 2, aj, aj);
            ClampToBounds(ref al, v);
            u.Draw(edgeTexture, al, Color.Lerp(aa, ab, ad) * (0.26f * z * ak));
        }
    }

    /// <summary>
    /// Seven edgeTexture clouds rise from bottom to top, each on its own cycle. They sway
    /// horizontally by ±0.08 and are tinted between green-yellow and dark olive by ad.
    /// </summary>
    private void DrawPoisonClouds(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        for (int aa = 0; aa < 7; aa++)
        {
            float ab = Hash01(x + aa * 13 + 1);
            float ac = Hash01(x + aa * 13 + 2);
            float ad = Hash01(x + aa * 13 + 3);
            float ae = (ac + w * (0.025f + ab * 0.02f)) % 1f;
            float af = 1f - ae;
            float ag = MathHelper.Clamp(ab + (float)Math.Sin((double)(w * (0.3f + ad * 0.3f) + ac * 7f)) * 0.08f, 0f, 1f);
            // The diameter adds 40·ae, so a cloud is 40 pixels wider at the end of its rise than
            // at the start.
            int ah = (int)(60f + ad * 100f + ae * 40f);
            // Opacity peaks at 0.3 times the strength halfway through the rise and is zero at both
            // ends.
            float ai = (float)Math.Sin((double)ae * Math.PI) * 0.3f * z;
            Rectangle aj = new Rectangle(v.X + (int)(ag * (float)v.Width) - ah / 2, (int)((float)v.Y + af * (float)v.Height) - ah / 2, ah, ah);
            ClampToBounds(ref aj, v);
            u.Draw(edgeTexture, aj, Color.Lerp(Color.GreenYellow, Color.DarkOliveGreen, ad) * ai);
        }
    }

    /// <summary>
    /// Two independent bolts, each with a cycle 1.1 + 0.9·ab phase units long. Each bolt flashes
    /// only during the first 16% of its cycle and is skipped for the rest.
    /// </summary>
    private void DrawLightningArcs(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        for (int aa = 0; aa < 2; aa++)
        {
            float ab = Hash01(x + aa * 17 + 1);
            float ap = w / (1.1f + ab * 0.9f) + Hash01(x + aa * 17 + 2);
            int ac = (int)Math.Floor((double)ap);
            float ad = ap - (float)ac;
            if (ad > 0.16f)
            {
                continue;
            }

            // Brightness ae fades linearly from 1 to 0 across the flash window: for example, ad =
            // 0.08 gives 0.5.
            float ae = 1f - ad / 0.16f;
            // A faint flash tints the whole rectangle while a bolt is lit.
            u.Draw(PixelTexture, v, Color.LightYellow * (0.06f * ae * z));
            // The bolt's starting column is re-rolled for each cycle ac, at 0.15 + 0.7 × hash of
            // the width.
            float af = (float)v.X + (float)v.Width * (0.15f + 0.7f * Hash01(x + aa * 917 + ac * 31));
            float ag = (float)v.Y + 4;
            // Seven equal-height segments span from 4 pixels below the top to 4 pixels above the
            // bottom.
            float ah = (float)(v.Height - 8) / 7f;
            for (int ai = 0; ai < 7; ai++)
            {
                // Each joint is offset by (hash − 0.5) × 44 pixels horizontally, then clamped to
                // stay 6 pixels inside the sides.
                float aq = MathHelper.Clamp(af + (Hash01(x + aa * 917 + ac * 31 + ai * 7 + 3) - 0.5f) * 44f, (float)(v.X + 6), (float)(v.Right - 6));
                float aj = ag + ah;
                float ak = aq - af;
                float al = aj - ag;
                float am = (float)Math.Sqrt(ak * ak + al * al);
                float an = (float)Math.Atan2(al, ak);
                // PixelTexture is rotated to the segment's angle at the current joint and scaled
                // by the segment length along X and by 3 along Y.
                u.Draw(PixelTexture, new Vector2(af, ag), default(Rectangle?), Color.White * (0.6f * ae * z), an, Vector2.Zero, new Vector2(am, 3f), SpriteEffects.None, 0f);
                u.Draw(borderTexture, new Rectangle((int)af - 8, (int)ag - 8, 16, 16), Color.Yellow * (0.35f * ae * z));
                // The end of this segment becomes the start of the next.
                af = aq;
                ag = aj;
            }
        }
    }

    /// <summary>
    /// Three rings, each with its own cycle of 2 + 1.2·ab phase units. Within a cycle a ring grows
    /// from 14 to 78 pixels while its opacity falls linearly from 0.4 times the strength to 0. Each
    /// new cycle ac moves the ring to a centre at 0.1 + 0.8 × hash on each axis.
    /// </summary>
    private void DrawRadiationPulses(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        for (int aa = 0; aa < 3; aa++)
        {
            float ab = Hash01(x + aa * 19 + 1);
            float aj = w / (2f + ab * 1.2f) + Hash01(x + aa * 19 + 2);
            int ac = (int)Math.Floor((double)aj);
            float ad = aj - (float)ac;
            float ae = 0.1f + 0.8f * Hash01(x + aa * 411 + ac * 23 + 3);
            float af = 0.1f + 0.8f * Hash01(x + aa * 411 + ac * 23 + 4);
            int ag = (int)(14f + ad * 64f);
            float ah = (1f - ad) * 0.4f * z;
            Rectangle ai = new Rectangle(v.X + (int)(ae * (float)v.Width) - ag / 2, v.Y + (int)(af * (float)v.Height) - ag / 2, ag, ag);
            ClampToBounds(ref ai, v);
            u.Draw(fillTexture, ai, Color.LimeGreen * ah);
        }
    }

    /// <summary>
    /// A charge-and-burst loop: ac advances 0.35 of a cycle per unit of phase. The first 80% of the
    /// cycle charges linearly (ad from 0 to 1), and the last 20% adds a sine burst ae.
    /// </summary>
    private void DrawEnergy(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        Color aa = Color.PaleVioletRed;
        Color ab = new Color(255, 180, 235);
        float ac = (w * 0.35f + Hash01(x + 3)) % 1f;
        float ad = MathHelper.Clamp(ac / 0.8f, 0f, 1f);
        float ae = ac > 0.8f ? (float)Math.Sin((double)((ac - 0.8f) / 0.2f) * Math.PI) : 0f;
        // Brightness factor: 0.35 at the start of a cycle, 0.75 at full charge, and 1.65 at the
        // burst peak (ac = 0.9).
        float af = 0.35f + 0.4f * ad + 0.9f * ae;
        // The glow band is 38% of v's height, but never less than 24 pixels.
        int ag = Math.Max(24, (int)((float)v.Height * 0.38f));
        Rectangle ah = new Rectangle(v.X, v.Bottom - ag, v.Width, ag);
        u.Draw(borderTexture, ah, aa * (0.42f * z * af));
        // A brighter inner band covers the middle two thirds of the width and the lower half of
        // the outer band.
        Rectangle ai = new Rectangle(v.X + v.Width / 6, v.Bottom - ag / 2, v.Width * 2 / 3, ag / 2);
        u.Draw(borderTexture, ai, ab * (0.5f * z * af));
        // Flicker between 0.4 and 1.0; the seed shifts its phase.
        float aj = 0.7f + 0.3f * (float)Math.Sin((double)(w * 11f + (float)x));
        u.Draw(PixelTexture, new Rectangle(v.X + 4, v.Bottom - 3, v.Width - 8, 2), ab * (0.55f * z * af * aj));
        int ak = (int)(10f * z) + 2;
        for (int al = 0; al < ak; al++)
        {
            float am = Hash01(x + al * 31 + 1);
            float an = Hash01(x + al * 31 + 2);
            float ao = Hash01(x + al * 31 + 3);
            float ap = 0.35f + am * 0.45f;
            float aq = (an + w * ap) % 1f;
            float ar = MathHelper.Clamp(ao + (float)Math.Sin((double)(w * 2f + am * ((float)Math.PI * 2f))) * 0.01f, 0.02f, 0.98f);
            // Over one cycle a spark rises 0.72 + 0.2·am of the height from the bottom.
            float @as = 1f - aq * (0.72f + am * 0.2f);
            int at = (int)(12f + am * 18f);
            // Sparks are narrow and tall: 2 to 3 pixels wide and 12 + 18·am pixels high.
            int au = 2 + (int)(ao * 2f);
            // Opacity reaches zero at cycle fraction 1/1.2 ≈ 0.83 and is stronger during the
            // burst.
            float av = (float)Math.Sin((double)Math.Min(1f, aq * 1.2f) * Math.PI) * (0.55f + 0.45f * ae) * z;
            Rectangle aw = new Rectangle(v.X + (int)(ar * (float)v.Width) - au / 2, v.Y + (int)(@as * (float)v.Height) - at / 2, au, at);
            ClampToBounds(ref aw, v);
            u.Draw(borderTexture, aw, Color.Lerp(aa, Color.White, an * 0.4f + ae * 0.4f) * av);
        }

        // (int)(3z) + 1 orbs cross from left to right at 0.12 + 0.5·az of the height, with a
        // pulsing diameter.
        int ax = (int)(3f * z) + 1;
        for (int ay = 0; ay < ax; ay++)
        {
            float az = Hash01(x + ay * 23 + 1);
            float ba = Hash01(x + ay * 23 + 2);
            float bb = Hash01(x + ay * 23 + 3);
            float bc = (ba + w * (0.02f + az * 0.02f)) % 1f;
            float bd = 0.12f + 0.5f * az + (float)Math.Sin((double)(w * (0.5f + bb * 0.4f))) * 0.04f;
            float be = (float)Math.Sin((double)bc * Math.PI);
            int bf = (int)(14f + 9f * bb + 5d * Math.Sin((double)(w * (1.6f + az) + ba * ((float)Math.PI * 2f))));
            Vector2 bg = new Vector2((float)v.X + bc * (float)v.Width, (float)v.Y + bd * (float)v.Height);
            Rectangle bh = new Rectangle((int)bg.X - bf / 2, (int)bg.Y - bf / 2, bf, bf);
            ClampToBounds(ref bh, v);
            u.Draw(borderTexture, bh, Color.Lerp(aa, Color.HotPink, bb) * (0.55f * z * be));
            for (int bi = 0; bi < 2; bi++)
            {
                // Two satellites half a turn apart (bi × π) circle each orb at 0.9 of its
                // diameter.
                float bj = w * (1.4f + az) + (float)bi * (float)Math.PI + ba * ((float)Math.PI * 2f);
                Vector2 bk = bg + new Vector2((float)Math.Cos((double)bj), (float)Math.Sin((double)bj)) * ((float)bf * 0.9f);
                Rectangle bl = new Rectangle((int)bk.X - 3, (int)bk.Y - 3, 6, 6);
                ClampToBounds(ref bl, v);
                u.Draw(borderTexture, bl, Color.White * (0.55f * z * be));
            }
        }
    }

    /// <summary>
    /// Comet trails: each of (int)(3z) + 1 streaks is a head plus five squares, each 0.022 of the
    /// cycle further behind. The squares shrink and fade toward the tail and are coloured from aa
    /// to ab by ah.
    /// </summary>
    private void DrawStreaks(SpriteBatch u, Rectangle v, float w, int x, float z, Color aa, Color ab, bool ac)
    {
        for (int ad = (int)(3f * z) + 1, ae = 0; ae < ad; ae++)
        {
            float af = Hash01(x + ae * 29 + 1);
            float ag = Hash01(x + ae * 29 + 2);
            float ah = Hash01(x + ae * 29 + 3);
            for (int ai = 0; ai < 6; ai++)
            {
                float aj = (ag + w * (0.045f + af * 0.03f)) % 1f - (float)ai * 0.022f;
                // Tail squares behind a head that has just restarted would go negative, so they
                // wrap to the end of the previous pass instead.
                if (aj < 0f)
                {
                    aj += 1f;
                }

                // streaks travel sideways when set, otherwise they rise
                float ak, al;
                if (ac)
                {
                    ak = aj;
                    al = 0.2f + 0.6f * af + (float)Math.Sin((double)(aj * 12f + ah * ((float)Math.PI * 2f))) * 0.05f;
                }
                else
                {
                    al = 1f - aj;
                    ak = 0.15f + 0.7f * af + (float)Math.Sin((double)(aj * 10f + ah * ((float)Math.PI * 2f))) * 0.05f;
                }

                // Opacity falls by one sixth per tail step and is multiplied by sin(aj·π), so the
                // whole trail vanishes at both ends of its path.
                float am = (1f - (float)ai / 6f) * (float)Math.Sin((double)aj * Math.PI);
                // The head is 14 pixels and each tail step is 1.6 smaller, so the last square is 6
                // pixels; all sizes are then scaled by 0.8 + 0.4·ah.
                int an = (int)((14f - (float)ai * 1.6f) * (0.8f + (float)ah * 0.4f));
                Rectangle ao = new Rectangle(v.X + (int)(ak * (float)v.Width) - an / 2, v.Y + (int)(al * (float)v.Height) - an / 2, an, an);
                ClampToBounds(ref ao, v);
                u.Draw(borderTexture, ao, Color.Lerp(aa, ab, ah) * (0.38f * z * am));
            }
        }
    }

    /// <summary>
    /// Draws three layers in order: vertical purple ribbons of 9 stacked slices, sparkles that show
    /// only in the positive half of their sine, and sideways trails of 7 squares each.
    /// </summary>
    private void DrawEtherealWisps(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        Color aa = new Color(120, 80, 220);
        Color ab = new Color(200, 160, 255);
        // At least two ribbons are drawn even at low strength.
        int ac = Math.Max(2, (int)(3f * z) + 1);
        int ad = 9;
        for (int ag = 0; ag < ac; ag++)
        {
            float ah = Hash01(x + ag * 41 + 1);
            float ai = Hash01(x + ag * 41 + 2);
            float aj = 0.18f + 0.64f * ah;
            float ak = 0.55f + 0.45f * (float)Math.Sin((double)(w * (0.35f + ai * 0.3f) + ah * ((float)Math.PI * 2f)));
            // Ribbon width is 16% to 26% of v's width, set by ai.
            int al = (int)((float)v.Width * (0.16f + ai * 0.1f));
            for (int am = 0; am < ad; am++)
            {
                float an = ((float)am + 0.5f) / (float)ad;
                // Each slice's sway phase advances 3.2 radians down the ribbon, so the ribbon
                // bends instead of shifting rigidly.
                float ao = (float)Math.Sin((double)(w * (0.5f + ai * 0.4f) + an * 3.2f + ah * ((float)Math.PI * 2f))) * 0.06f;
                float ap = MathHelper.Clamp(aj + ao, 0.05f, 0.95f);
                // sin(an·π) tapers each ribbon toward its top and bottom.
                float aq = (float)Math.Sin((double)an * Math.PI);
                // Each slice is 6 pixels taller than its share of the height, so neighbouring
                // slices overlap.
                int ar = v.Height / ad + 6;
                Rectangle @as = new Rectangle(v.X + (int)(ap * (float)v.Width) - al / 2, v.Y + (int)(an * (float)v.Height) - ar / 2, al, ar);
                ClampToBounds(ref @as, v);
                Color at = Color.Lerp(aa, ab, an * 0.5f + ai * 0.3f);
                u.Draw(borderTexture, @as, at * (0.22f * z * ak * aq));
            }
        }

        int ae = (int)(8f * z) + 3;
        for (int au = 0; au < ae; au++)
        {
            float av = Hash01(x + au * 53 + 1);
            float aw = Hash01(x + au * 53 + 2);
            float ax = Hash01(x + au * 53 + 3);
            float ay = (float)Math.Sin((double)(w * (0.7f + av * 0.8f) + aw * ((float)Math.PI * 2f)));
            // A sparkle is drawn only while its sine is positive, so it grows, peaks and vanishes
            // before staying hidden for the negative half.
            if (!(ay <= 0f))
            {
                // Size grows with the sine, from 5 pixels up to 5 + 8·ax at the peak.
                int az = 5 + (int)(ax * 8f * ay);
                Rectangle ba = new Rectangle(v.X + (int)(av * (float)v.Width) - az / 2, v.Y + (int)(aw * (float)v.Height) - az / 2, az, az);
                ClampToBounds(ref ba, v);
                u.Draw(borderTexture, ba, Color.Lerp(ab, Color.White, ay * 0.6f) * (0.5f * z * ay));
            }
        }

        int af = (int)(2f * z) + 1;
        for (int bb = 0; bb < af; bb++)
        {
            float bc = Hash01(x + bb * 29 + 1);
            float bd = Hash01(x + bb * 29 + 2);
            float be = Hash01(x + bb * 29 + 3);
            for (int bf = 0; bf < 7; bf++)
            {
                // Same wrapping trail scheme as DrawStreaks, with 0.024 spacing and sideways
                // motion.
                float bg = (bd + w * (0.06f + bc * 0.04f)) % 1f - (float)bf * 0.024f;
                if (bg < 0f)
                {
                    bg += 1f;
                }

                float bh = bg;
                float bi = 0.2f + 0.6f * bc + (float)Math.Sin((double)(bg * 10f + be * ((float)Math.PI * 2f))) * 0.07f;
                float bj = (1f - (float)bf / 7f) * (float)Math.Sin((double)bg * Math.PI);
                int bk = (int)((17f - (float)bf * 1.8f) * (0.8f + (float)be * 0.4f));
                Rectangle bl = new Rectangle(v.X + (int)(bh * (float)v.Width) - bk / 2, v.Y + (int)(bi * (float)v.Height) - bk / 2, bk, bk);
                ClampToBounds(ref bl, v);
                // The head square is a lighter violet and the tail squares are purple blends.
                Color bm = bf == 0 ? Color.Lerp(Color.Violet, Color.White, 0.35f) : Color.Lerp(Color.MediumPurple, Color.Violet, be);
                u.Draw(borderTexture, bl, bm * (0.55f * z * bj));
            }
        }
    }

    /// <summary>
    /// Six edgeTexture wisps rise from the bottom almost to the top (ae goes from 1 to 0.05) with a
    /// ±0.07 sideways sway. Each grows by 60 pixels over its rise and fades in and out, peaking at
    /// 0.26 times the strength.
    /// </summary>
    private void DrawSpiritWisps(SpriteBatch u, Rectangle v, float w, int x, float z)
    {
        for (int aa = 0; aa < 6; aa++)
        {
            float ab = Hash01(x + aa * 13 + 1);
            float aj = Hash01(x + aa * 13 + 2);
            float ac = Hash01(x + aa * 13 + 3);
            float ad = (aj + w * (0.03f + ab * 0.02f)) % 1f;
            float ae = 1f - ad * 0.95f;
            float af = MathHelper.Clamp(ab + (float)Math.Sin((double)(ad * 5f + ac * ((float)Math.PI * 2f))) * 0.07f, 0f, 1f);
            int ag = (int)(46f + ac * 60f + ad * 60f);
            float ah = (float)Math.Sin((double)ad * Math.PI) * 0.26f * z;
            Rectangle ai = new Rectangle(v.X + (int)(af * (float)v.Width) - ag / 2, (int)((float)v.Y + ae * (float)v.Height) - ag / 2, ag, ag);
            ClampToBounds(ref ai, v);
            u.Draw(edgeTexture, ai, Color.Lerp(new Color(170, 225, 230), Color.White, ac) * ah);
        }
    }
}
