/*
 * Draws the hero's spell visuals and adjusts hit damage from item traits. DrawBolt renders a flare
 * made of arcs and spikes from a centre, direction and power. DrawActiveEffects walks
 * ActiveEffects once per distinct elapsed tick, drops expired entries and draws each one by its
 * Kind from its age in seconds; the Tier.First case draws through DrawBolt. The trait properties
 * chain into one another, so some traits imply others. ApplyStackBonus and ApplyTargetBonus scale
 * a damage value; ApplyStackBonus also updates the combo fields that ResetState3 zeroes, so each
 * call counts as one hit.
 */
using System;
using EvvaBex;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay
{
    public partial class Hero
    {
        // Shared flare: a four-point star with a white lens core.
        // Draws one flare centred on center along the cast direction (unit vector, or zero
        // for the default direction). Extra layers stack behind the core for stronger effects.
        internal static void DrawBolt(SpriteBatch spriteBatch, Texture2D pixel, Texture2D glow, Vector2 center, Vector2 direction,
                               float power, Color color, float time, float alpha = 1f, float angleOffset = 0f,
                               float lengthScale = 1f, int layers = 1, int seed = 0)
        {
            // Returns before any drawing when there is no pixel texture or the flare would be
            // almost invisible.
            if (pixel == null || alpha <= 0.01f) { return; }
            // A zero direction falls back to +X. Vector2 is a struct, so Normalize only changes
            // this local copy and leaves the caller's vector as it was.
            if (direction == Vector2.Zero) { direction = new Vector2(1f, 0f); } else { direction.Normalize(); }
            // The direction rotated by 90 degrees, used to push spikes and sparks sideways from
            // the cast line.
            Vector2 normal = new Vector2(-direction.Y, direction.X);
            // Size terms grow with power. At power 1 and lengthScale 1: sizeFactor 1, halfLength
            // 80, tipWidth 38. At power 4: sizeFactor 2, halfLength 320, tipWidth (30+32)*2 = 124.
            float sizeFactor = MathF.Sqrt(power);
            float halfLength = 80f * power * lengthScale; // path half-length
            float tipWidth = (30f + 8f * power) * sizeFactor * lengthScale; // tip width
            // Angle of the direction, plus the caller's offset
            float baseAngle = MathF.Atan2(direction.Y, direction.X) + angleOffset;
            // Time is cut into steps of 1/22 s, so the noise inputs below change in steps rather
            // than every frame. The lateral offset uses timeSeed/2, which is integer division, so
            // it steps half as often.
            int timeSeed = (int)(time * 22f);

            // Energy spikes along the cast line
            for (int i = 0; i < 6; i++)
            {
                // Sideways offset of each of the six spikes, scaled by 1.5*halfLength. Distinct
                // second arguments (i, i+11, i+23) give each spike property its own noise input.
                float lateral = (HashNoise(seed + timeSeed / 2, i) - 0.5f) * 1.5f * halfLength;
                // Each spike starts behind the centre (minus direction) by at least
                // 0.55*halfLength, plus a noisy extra.
                float back = halfLength * (0.55f + 0.9f * HashNoise(seed + timeSeed, i + 11));
                // Spike length scales with sizeFactor rather than power, so spikes lengthen more
                // slowly than the lens itself.
                float spikeLength = (50f + 110f * HashNoise(seed + timeSeed, i + 23)) * sizeFactor;
                Vector2 spikeStart = center + normal * lateral - direction * back;
                // Spikes extend further backward from their start, with even indices white and odd
                // ones in the caller's color, all at 45% of alpha.
                DrawBeamSegment(spriteBatch, pixel, spikeStart, spikeStart - direction * spikeLength, ((i % 2 == 0 ? Color.White : color)) * (0.45f * alpha), 2f);
            }

            // Lens layers: the core is drawn last, fainter echoes are pushed back along the path.
            for (int layer = layers; layer >= 0; layer--)
            {
                // The core (layer 0) gets full alpha and echo layer n gets 0.2/n: layer 1 is 0.2,
                // layer 2 is 0.1. The loop counts down, so the core is painted over the echoes.
                float layerAlpha = alpha * (layer == 0 ? 1f : 0.2f / layer);
                // Each lens sits 0.6*halfLength behind the centre, and each echo layer moves a
                // further 0.38*halfLength back. At halfLength 80, layer 1 sits 78.4 behind.
                Vector2 lensOrigin = center - direction * (halfLength * 0.6f + layer * halfLength * 0.38f);
                // Stroke count tracks the flare's current width
                int strokes = Math.Clamp((int)(tipWidth / 3f), 6, 30);
                // Example at tipWidth 38: 38/3 = 12 strokes, each 38/12 + 1.3 ≈ 4.47 wide. The
                // +1.3 makes neighbouring strokes overlap so no gaps show.
                float strokeWidth = tipWidth / strokes + 1.3f;
                for (int s = 0; s < strokes; s++)
                {
                    // t runs from 1/strokes up to exactly 1. The last stroke therefore has radius
                    // halfLength and the widest sweep.
                    float t = (s + 1f) / strokes;
                    // Radii step inward from halfLength by up to tipWidth, which stacks the
                    // strokes into a crescent of that thickness.
                    float radius = halfLength - tipWidth * (1f - t);
                    // A power below 1 widens inner strokes more quickly than linear, so the sweep
                    // does not pinch toward the inside.
                    float spread = MathF.Pow(t, 0.58823526f);
                    Color strokeColor;
                    if (layer > 0)
                    {
                        // Echo strokes are plain color, fading toward the inner strokes where t is
                        // small.
                        strokeColor = color * (layerAlpha * t);
                    }
                    else if (t > 0.82f)
                    {
                        // Core graduates from color to white, so there is no hard line
                        strokeColor = Color.Lerp(color, Color.White, (t - 0.82f) / 0.18f) * layerAlpha;
                    }
                    else
                    {
                        // Inner core strokes blend from AccentColor to color, and their alpha
                        // rises with t² from 0.1 toward 0.95. At t = 0.5 the alpha factor is 0.1 +
                        // 0.85*0.25 ≈ 0.31.
                        strokeColor = Color.Lerp(AccentColor, color, t / 0.82f) * (layerAlpha * (0.1f + 0.85f * t * t));
                    }
                    // Wider sweeps get more segments, up to 26, with at least 4 so short arcs
                    // still look curved.
                    int segments = Math.Max(4, (int)(26f * spread));
                    // The placeholder is never drawn, because segments are only emitted from k = 1
                    // onward.
                    Vector2 previous = Vector2.Zero;
                    for (int k = 0; k <= segments; k++)
                    {
                        // The sweep runs from -1.3*spread to +1.3*spread radians around baseAngle.
                        // At t = 1 that is about ±74.5 degrees.
                        float angle = baseAngle + ((-1f + 2f * k / segments) * spread * 1.3f);
                        // The Y component is squashed to 0.86, which turns each arc into a
                        // slightly flattened ellipse in screen Y, whatever the cast direction.
                        Vector2 point = lensOrigin + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.86f) * radius;
                        if (k > 0)
                        {
                            DrawBeamSegment(spriteBatch, pixel, previous, point, strokeColor, strokeWidth);
                        }
                        previous = point;
                    }
                }
                // The outline and horn details are drawn only once, for the core.
                if (layer <= 0)
                {
                    // Soft glow outline around the core lens
                    Vector2 previousEdge = Vector2.Zero;
                    // 27 points trace the core's widest arc, pushed out by 4*sizeFactor beyond
                    // halfLength.
                    for (int k = 0; k <= 26; k++)
                    {
                        float offset = -1f + 2f * k / 26f;
                        float edgeAngle = baseAngle + offset * 1.3f;
                        Vector2 edgePoint = lensOrigin + new Vector2(MathF.Cos(edgeAngle), MathF.Sin(edgeAngle) * 0.86f) * (halfLength + 4f * sizeFactor);
                        if (k > 0)
                        {
                            // Alpha is scaled by 1 - |offset|, so the glow is strongest at the
                            // middle of the arc and zero at both horns. The width is 9*sizeFactor.
                            DrawBeamSegment(spriteBatch, pixel, previousEdge, edgePoint, color * (0.3f * layerAlpha * (1f - MathF.Abs(offset))), 9f * sizeFactor);
                        }
                        previousEdge = edgePoint;
                    }
                    // Bright points with trailing sparks at both horns
                    for (int side = -1; side <= 1; side += 2)
                    {
                        // The horns sit at the ends of the widest sweep, ±1.3 radians from
                        // baseAngle.
                        float hornAngle = baseAngle + side * 1.3f;
                        Vector2 hornTip = lensOrigin + new Vector2(MathF.Cos(hornAngle), MathF.Sin(hornAngle) * 0.86f) * halfLength;
                        // The bright square is 5 px at sizeFactor 1; the int cast truncates
                        // fractional sizes.
                        int size = (int)(3f + 2f * sizeFactor);
                        spriteBatch.Draw(pixel, new Rectangle((int)hornTip.X - size / 2, (int)hornTip.Y - size / 2, size, size), Color.White * layerAlpha);
                        for (int k = 0; k < 3; k++)
                        {
                            // Each of the three sparks trails behind its horn, 10 plus a noisy
                            // share of 26 units times sizeFactor, and is jittered sideways. The
                            // side term in the index keeps the two horns' noise apart.
                            Vector2 sparkOffset = -direction * (10f + 26f * HashNoise(seed + timeSeed, k + side * 7 + 40)) * sizeFactor
                                + normal * ((HashNoise(seed + timeSeed, k + side * 5 + 60) - 0.5f) * 22f);
                            spriteBatch.Draw(pixel, new Rectangle((int)(hornTip.X + sparkOffset.X), (int)(hornTip.Y + sparkOffset.Y), 3, 3), color * (0.8f * layerAlpha));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each call advances every effect in ActiveEffects by its age on the game clock rather
        /// than by frame count. Ring, arc and disc helpers receive world positions such as anchor,
        /// while beam helpers and sprite draws receive points passed through ToViewSpace.
        /// </summary>
        internal static void DrawActiveEffects(SpriteBatch spriteBatch)
        {
            if (ActiveEffects.Count == 0)
            {
                return;
            }

            // The elapsed tick count is stored in NextEffectId. A second call with the same tick
            // count returns here, so effects are drawn at most once per distinct tick.
            long ticks = MainGame.Instance().Elapsed().Ticks;
            if (ticks == NextEffectId)
            {
                return;
            }
            NextEffectId = ticks;

            // Both textures are read on every call. A missing pixel texture skips all effects,
            // while a missing glow only skips the glow sprites in FifthAlt.
            Texture2D pixel = MainGame.Instance().pixelTexture2.Pixel();
            Texture2D glow = MainGame.Instance().pixelTexture2.Glow();
            if (pixel == null)
            {
                return;
            }

            // All effect ages come from this single clock read, so every effect in one pass shares
            // the same time.
            double now = GameSeconds();
            Color primary = HolyColor;
            Color accent = AccentColor;

            // Iterates backward so RemoveAt on the current index does not shift entries that have
            // not been visited yet.
            for (int index = ActiveEffects.Count - 1; index >= 0; index--)
            {
                ProjectileState effect = ActiveEffects[index];
                float age = (float)(now - effect.StartTime);
                // Once its age reaches Duration, an effect is removed instead of drawn, including
                // one with zero Duration.
                if (age >= effect.Duration)
                {
                    ActiveEffects.RemoveAt(index);
                    continue;
                }
                // A StartTime in the future makes age negative; that effect is kept but not drawn
                // until its start.
                if (age < 0f)
                {
                    continue;
                }
                // Fraction of the lifetime used so far, from 0 up to (but not reaching) 1.
                float progress = age / effect.Duration;
                // Effects with an Owner follow it as it moves; those without stay at their fixed
                // Origin.
                Vector2 anchor = effect.Owner != null ? effect.Owner.Position : effect.Origin;

                switch (effect.Kind)
                {
                    // Degenerate case: when Target equals Origin there is no heading, so nothing
                    // is drawn.
                    case Tier.First: // near-instant piercing shaft
                    {
                        Vector2 travel = effect.Target - effect.Origin;
                        if (travel == Vector2.Zero)
                        {
                            break;
                        }
                        travel.Normalize();
                        // The flare head moves at 1250 world units per second from Origin along
                        // the heading. It is not stopped at Target; Duration ends it.
                        Vector2 head = effect.Origin + travel * 1250f * age;
                        Vector2 screenHead = ToViewSpace(head);
                        // The direction is taken as the difference of two points converted to view
                        // space, so it follows whatever ToViewSpace does to orientation. The alpha
                        // is 1 until progress 0.8, then falls to 0; at progress 0.9 it is (0.1*5)
                        // = 0.5.
                        DrawBolt(spriteBatch, pixel, glow, screenHead, ToViewSpace(head + travel) - screenHead, effect.Scale,
                          primary, age, MathHelper.Clamp((1f - progress) * 5f, 0f, 1f));
                        break;
                    }
                    case Tier.FirstAlt: // jagged bolt with side forks
                    {
                        // Targets closer than 1 unit are skipped, which also keeps the divide by
                        // length below safe.
                        Vector2 span = effect.Target - effect.Origin;
                        float length = span.Length();
                        if (length < 1f)
                        {
                            break;
                        }
                        Vector2 side = new Vector2(-span.Y, span.X) / length;
                        // The time the bolt takes to reach Target at 1250 units per second. A
                        // 625-unit span takes 0.5 s.
                        float travelTime = length / 1250f; // shaft travel duration
                        float reach = Math.Min(1f, age / travelTime);
                        // The bolt stays fully bright until it arrives, then fades out over the
                        // next 0.7 s.
                        float fade = 1f - MathHelper.Clamp((age - travelTime) / 0.7f, 0f, 1f);
                        // Roughly one joint per 110 units, and never fewer than 6. A 625-unit span
                        // gives 5, which becomes 6.
                        int joints = Math.Max(6, (int)(length / 110f));
                        Vector2 previous = ToViewSpace(effect.Origin);
                        for (int joint = 1; joint <= joints; joint++)
                        {
                            float along = joint / (float)joints;
                            // Joints past the current reach are not drawn yet, which makes the
                            // bolt grow toward the target.
                            if (along > reach)
                            {
                                break;
                            }
                            // The final joint has no jitter, so the bolt ends exactly at Target.
                            float jitter = joint == joints ? 0f : (HashNoise(effect.Seed, joint) - 0.5f) * 70f;
                            Vector2 current = ToViewSpace(effect.Origin + span * along + side * jitter);
                            // Segments behind the front dim by 2.5 per unit of path but keep at
                            // least 25%. With reach 1, a joint at along 0.5 gives 1 - 1.25, which
                            // is clamped to 0.25.
                            float strength = MathHelper.Clamp(1f - (reach - along) * 2.5f, 0.25f, 1f) * fade;
                            DrawBeamSegment(spriteBatch, pixel, previous, current, accent * (0.35f * strength), 22f); // outer aura
                            DrawGlowBeam(spriteBatch, pixel, previous, current, primary, 7f, strength);             // body
                            if (joint < joints)
                            {
                                // Forks alternate sides by joint parity and reach 60 units plus up
                                // to 90 times the noise value. They end a little further along the
                                // path (+0.02) than their joint.
                                float forkOffset = (joint % 2 == 0 ? 1f : -1f) * (60f + 90f * HashNoise(effect.Seed, joint + 50));
                                Vector2 forkEnd = ToViewSpace(effect.Origin + span * (along + 0.02f) + side * (jitter + forkOffset));
                                DrawBeamSegment(spriteBatch, pixel, current, forkEnd, primary * (0.7f * strength), 3f);
                                // The white inner line covers only the first 60% of each fork, so
                                // the fork tips stay colored.
                                DrawBeamSegment(spriteBatch, pixel, current, Vector2.Lerp(current, forkEnd, 0.6f),
                                  Color.White * (0.7f * strength), 1.5f);
                            }
                            previous = current;
                        }
                        break;
                    }
                    case Tier.Second: // sigil on the caster
                    {
                        float radius = effect.Radius;
                        // RingThickness is used here as the build-up time in seconds; grow runs
                        // from 0 to 1 over it.
                        float grow = MathHelper.Clamp(age / RingThickness, 0f, 1f);
                        // Fades out over the last 0.5 s of Duration.
                        float fade = MathHelper.Clamp((effect.Duration - age) / 0.5f, 0f, 1f);
                        float spin = age * 0.5f;
                        float flicker = 0.75f + 0.25f * MathF.Sin(age * 6f);
                        DrawRing(spriteBatch, pixel, anchor, radius, primary * (0.9f * fade), 5f, spin, grow); // slow outer ring
                        DrawRing(spriteBatch, pixel, anchor, radius, Color.White * (0.7f * fade), 1.5f, spin, grow);
                        DrawRing(spriteBatch, pixel, anchor, radius * 0.86f, accent * (0.8f * fade), 2.5f, -spin, grow);
                        // The inner arcs, ticks and ripple appear only after the three rings have
                        // fully built up.
                        if (grow < 1f)
                        {
                            break;
                        }
                        // The inner arcs then scale up from the centre over a further 0.25 s.
                        float inner = MathHelper.Clamp((age - RingThickness) / 0.25f, 0f, 1f);
                        DrawArc(spriteBatch, pixel, anchor, radius * 0.86f * inner, 3, spin, primary, 4f, fade * flicker);
                        // The second pair of arcs is offset by π so the two face each other across
                        // the sigil.
                        DrawArc(spriteBatch, pixel, anchor, radius * 0.86f * inner, 3, spin + MathF.PI, primary, 4f, fade * flicker);
                        // The inner arcs spin 2.2 times faster than the rings and in the opposite
                        // direction.
                        DrawArc(spriteBatch, pixel, anchor, radius * 0.36f * inner, 4, -spin * 2.2f, accent, 3f, fade); // inner
                        // Twelve ticks between 0.89 and 0.97 of the radius, rotating with -spin.
                        // Ticks 0, 3, 6 and 9 are drawn twice as thick.
                        for (int tick = 0; tick < 12; tick++)
                        {
                            float tickAngle = -spin + 6.2831855f * tick / 12f;
                            DrawBeamSegment(spriteBatch, pixel, ToViewSpace(PointOnCircle(anchor, radius * 0.89f, tickAngle)), ToViewSpace(PointOnCircle(anchor, radius * 0.97f, tickAngle)),
                              Color.White * (0.8f * fade), tick % 3 == 0 ? 4f : 2f);
                        }
                        // Repeats every 1.25 s, growing from the centre to the full radius and
                        // fading as it grows.
                        float crawl = age * 0.8f % 1f; // ripple crawls outward
                        DrawRing(spriteBatch, pixel, anchor, radius * crawl, primary * (0.45f * fade * (1f - crawl)), 3f);
                        break;
                    }
                    case Tier.SecondAlt: // lash flying to the target, sparks along it
                    {
                        // Computed in view space, so length and offsets here are screen distances.
                        Vector2 start = ToViewSpace(effect.Origin);
                        Vector2 heading = ToViewSpace(effect.Target) - start;
                        float length = heading.Length();
                        if (length < 1f)
                        {
                            break;
                        }
                        heading /= length;
                        Vector2 side = new Vector2(-heading.Y, heading.X);
                        // The lash reaches its target over ComboWindowSeconds.
                        float reach = MathHelper.Clamp(age / ComboWindowSeconds, 0f, 1f);
                        // Full strength for 0.12 s, then a fade to zero by 0.42 s.
                        float fade = 1f - MathHelper.Clamp((age - 0.12f) / 0.3f, 0f, 1f);
                        Vector2 tip = start + heading * length * reach;
                        // Lash: wide soft accent, body, hard core
                        DrawBeamSegment(spriteBatch, pixel, start, tip, accent * (0.35f * fade), 30f * fade + 4f);
                        DrawGlowBeam(spriteBatch, pixel, start, tip, primary, 13f * fade + 2f, fade);
                        // Forked split near the tip
                        for (int fork = -1; fork <= 1; fork += 2)
                        {
                            // Two strokes run back 60 px and out ±30 px from the tip, forming a V.
                            DrawGlowBeam(spriteBatch, pixel, tip, tip - heading * 60f + side * (fork * 30f), primary, 7f * fade + 1f, fade);
                        }
                        // The spark pattern changes 40 times per second.
                        int sparkSeed = (int)(age * 40f);
                        // Sparks sit at 1/7 to 6/7 of the full length, and only those already
                        // behind the tip are drawn.
                        for (int spark = 1; spark <= 6; spark++)
                        {
                            float along = spark / 7f;
                            if (along > reach)
                            {
                                break;
                            }
                            // bend is the noise value mapped to a signed offset by subtracting 0.5
                            // and doubling it. Each spark then zigzags: out by 34*bend, then back
                            // past the line by 26*bend.
                            float bend = (HashNoise(effect.Seed + sparkSeed, spark) - 0.5f) * 2f;
                            Vector2 sparkStart = start + heading * length * along;
                            Vector2 sparkMid = sparkStart + side * bend * 34f + heading * 14f;
                            DrawBeamSegment(spriteBatch, pixel, sparkStart, sparkMid, Color.White * (0.85f * fade), 2.5f);
                            DrawBeamSegment(spriteBatch, pixel, sparkMid, sparkMid + side * bend * 26f - heading * 10f, primary * (0.8f * fade), 2f);
                        }
                        break;
                    }
                    case Tier.Third: // dark bloom, shockwave, rising column
                    {
                        float radius = effect.Radius;
                        // Fade-in over 0.2 s and fade-out over the last 0.5 s. Taking the minimum
                        // means whichever is lower wins.
                        float fade = Math.Min(MathHelper.Clamp(age / 0.2f, 0f, 1f),
                            MathHelper.Clamp((effect.Duration - age) / 0.5f, 0f, 1f));
                        // A dim, dark-blue disc forms the bloom's base.
                        DrawDisc(spriteBatch, pixel, anchor, radius, new Color(20, 30, 70) * (0.22f * fade));
                        DrawRing(spriteBatch, pixel, anchor, radius, primary * (0.55f * fade), 3f, age * 0.15f, 1f, 4);
                        for (int wave = 0; wave < 3; wave++)
                        {
                            // Three waves, a third of a cycle apart, each with a 1/0.45 ≈ 2.2 s
                            // cycle.
                            float phase = (age * 0.45f + wave / 3f) % 1f;
                            // The radius shrinks as phase grows while alpha grows with it, so each
                            // wave brightens as it closes inward.
                            DrawRing(spriteBatch, pixel, anchor, radius * (1f - phase), accent * (0.6f * fade * phase), 2.5f,
                              wave * 0.7f);
                        }
                        // Rotating hands from the centre
                        float handAngle = 7f * MathF.Sqrt(age);
                        // The hand angle grows with sqrt(age), so the hands spin fast at first and
                        // slow down later.
                        DrawGlowBeam(spriteBatch, pixel, ToViewSpace(anchor), ToViewSpace(PointOnCircle(anchor, radius * 0.72f, handAngle)),
                          primary, 5f, fade);
                        // The shorter hand turns at one fifth of that angle, offset by 2 radians.
                        DrawGlowBeam(spriteBatch, pixel, ToViewSpace(anchor), ToViewSpace(PointOnCircle(anchor, radius * 0.45f, handAngle / 5f + 2f)),
                          accent, 6f, fade);
                        for (int tick = 0; tick < 12; tick++)
                        {
                            float tickAngle = 6.2831855f * tick / 12f;
                            DrawBeamSegment(spriteBatch, pixel, ToViewSpace(PointOnCircle(anchor, radius * 0.9f, tickAngle)), ToViewSpace(PointOnCircle(anchor, radius * 0.99f, tickAngle)),
                              Color.White * (0.6f * fade), tick % 3 == 0 ? 4f : 2f);
                        }
                        // Column rising from the burst.
                        Vector2 baseCenter = ToViewSpace(anchor);
                        // The column rises over 0.25 s with a quadratic ease-out. At rise 0.5 it
                        // is 1 - 0.25 = 0.75, so height is 225 of 300.
                        float rise = MathHelper.Clamp(age / 0.25f, 0f, 1f);
                        rise = 1f - (1f - rise) * (1f - rise);
                        float height = 300f * rise;
                        float pulse = 0.8f + 0.2f * MathF.Sin(age * 9f);
                        // Drawing starts at the column's top. Negative Y is upward on screen, and
                        // this top point has no sway.
                        Vector2 previous = baseCenter + new Vector2(0f, -height);
                        for (int step = 1; step <= 9; step++)
                        {
                            float along = step / 9f;
                            // The ninth step has no sway, so the column ends exactly on the burst
                            // centre.
                            float sway = step == 9 ? 0f : (HashNoise(effect.Seed, step) - 0.5f) * 44f;
                            Vector2 current = baseCenter + new Vector2(sway, -height * (1f - along));
                            // sin(π*along) makes the column thickest at mid-height.
                            float bulge = MathF.Sin(along * 3.1415927f);
                            // Three passes, wide to narrow: accent aura, dark core and a thin
                            // white line. The first two widths pulse with age.
                            DrawBeamSegment(spriteBatch, pixel, previous, current, accent * (0.4f * fade), (10f + 26f * bulge) * pulse);
                            DrawBeamSegment(spriteBatch, pixel, previous, current, new Color(10, 5, 30) * (0.9f * fade), (4f + 12f * bulge) * pulse);
                            DrawBeamSegment(spriteBatch, pixel, previous, current, Color.White * (0.8f * fade), 1.5f);
                            previous = current;
                        }
                        break;
                    }
                    case Tier.ThirdAlt: // orbiting diamonds above the caster
                    {
                        // Fade-in over 0.25 s and fade-out over the last 0.4 s.
                        float fade = Math.Min(MathHelper.Clamp(age / 0.25f, 0f, 1f),
                            MathHelper.Clamp((effect.Duration - age) / 0.4f, 0f, 1f));
                        DrawRing(spriteBatch, pixel, anchor, 190f, accent * (0.6f * fade), 3f, -age * 1.4f, 1f, 3);
                        for (int orb = 0; orb < 3; orb++)
                        {
                            // Three orbs 120 degrees apart, circling at 3.6 rad/s.
                            float orbAngle = age * 3.6f + 6.2831855f * orb / 3f;
                            // A short ring section drawn just behind each orb, 0.9 rad back, acts
                            // as its trail.
                            DrawRing(spriteBatch, pixel, anchor, OrbitRadius, primary * (0.55f * fade), 3f, orbAngle - 0.9f, 0.14f);
                            // Each diamond floats 70 px above its orbit point and bobs ±12 px,
                            // with the bob phase offset per orb.
                            Vector2 orbCenter = ToViewSpace(PointOnCircle(anchor, OrbitRadius, orbAngle)) + new Vector2(0f, -70f + 12f * MathF.Sin(age * 5f + orb * 2f));
                            // The diamond is 48 px tall and 18 px wide. The upper-right edges use
                            // primary, the lower-left edges use accent, and a white spine runs
                            // through the middle.
                            Vector2 top = orbCenter + new Vector2(0f, -24f);
                            Vector2 bottom = orbCenter + new Vector2(0f, 24f);
                            Vector2 left = orbCenter + new Vector2(-9f, 0f);
                            Vector2 right = orbCenter + new Vector2(9f, 0f);
                            DrawGlowBeam(spriteBatch, pixel, top, right, primary, 4f, fade); DrawGlowBeam(spriteBatch, pixel, right, bottom, primary, 4f, fade);
                            DrawGlowBeam(spriteBatch, pixel, bottom, left, accent, 4f, fade); DrawGlowBeam(spriteBatch, pixel, left, top, accent, 4f, fade);
                            DrawBeamSegment(spriteBatch, pixel, top, bottom, Color.White * (0.7f * fade), 2f);
                        }
                        break;
                    }
                    case Tier.Fourth: // shrinking ring at ground level
                    {
                        // Quadratic ease-out over the effect's life. At progress 0.5, ease is 0.75
                        // and the radius is 360 - 290*0.75 = 142.5.
                        float ease = 1f - (1f - progress) * (1f - progress);
                        float radius = MathHelper.Lerp(360f, 70f, ease);
                        // sin(π*progress)*1.6 reaches 1 at about progress 0.22 and stays clamped
                        // at 1 until about 0.78, which fades both the start and the end.
                        float fade = MathHelper.Clamp(MathF.Sin(progress * 3.1415927f) * 1.6f, 0f, 1f);
                        float spin = -age * 7f;
                        DrawRing(spriteBatch, pixel, anchor, radius, accent * (0.8f * fade), 4f, spin); // outer
                        DrawRing(spriteBatch, pixel, anchor, radius * 0.8f, primary * (0.5f * fade), 2f, -spin, 1f, 2); // inner
                        // Twelve ticks on the outer band rotate with the outer ring. Every third
                        // one is thicker.
                        for (int tick = 0; tick < 12; tick++)
                        {
                            float tickAngle = spin + 6.2831855f * tick / 12f;
                            DrawGlowBeam(spriteBatch, pixel, ToViewSpace(PointOnCircle(anchor, radius * 0.86f, tickAngle)), ToViewSpace(PointOnCircle(anchor, radius, tickAngle)),
                              primary, tick % 3 == 0 ? 6f : 3f, fade);
                        }
                        // Two hands of different length and speed sweep from the centre.
                        DrawGlowBeam(spriteBatch, pixel, ToViewSpace(anchor), ToViewSpace(PointOnCircle(anchor, radius * 0.78f, -age * 15f)), primary, 5f, fade);
                        DrawGlowBeam(spriteBatch, pixel, ToViewSpace(anchor), ToViewSpace(PointOnCircle(anchor, radius * 0.5f, -age * 4f + 1f)), accent, 7f, fade);
                        break;
                    }
                    case Tier.FourthAlt: // blades splitting outward
                    {
                        for (int blade = 0; blade < 6; blade++)
                        {
                            // Blade n starts at 0.04*n s and holds until 0.3 + 0.05*n s. The
                            // condition shows each blade for a further 0.1 s after that.
                            float startTime = blade * 0.04f;
                            float endTime = 0.3f + blade * 0.05f;
                            if (age < startTime || age > endTime + 0.1f)
                            {
                                continue;
                            }
                            // A blade extends fully within 0.12 s of its start.
                            float extend = MathHelper.Clamp((age - startTime) / 0.12f, 0f, 1f);
                            // Before endTime the alpha follows the extension. After endTime it
                            // falls linearly from 1 to 0 over 0.1 s.
                            float bladeAlpha = age > endTime ? 1f - (age - endTime) / 0.1f : extend;
                            // Six blades 60 degrees apart, with the whole fan rotated by
                            // effect.Angle.
                            float bladeAngle = effect.Angle + 6.2831855f * blade / 6f;
                            Vector2 outward = new Vector2(MathF.Cos(bladeAngle), MathF.Sin(bladeAngle));
                            Vector2 across = new Vector2(-outward.Y, outward.X);
                            Vector2 lift = new Vector2(0f, -50f); // blades split above the owner
                            // The lift is added after view conversion, so it is a screen-space
                            // shift of 50 px up.
                            Vector2 root = ToViewSpace(anchor + outward * 80f) + lift;
                            Vector2 tip = ToViewSpace(anchor + outward * (80f + 190f * extend)) + lift;
                            // Blade faces offset to either side of the travel line
                            Vector2 leftEdge = ToViewSpace(anchor + outward * 130f + across * 20f) + lift;
                            // The edges stay fixed at 130 units out while the tip moves from 80 to
                            // 270. Below extend ≈ 0.26 the tip is still nearer the centre than the
                            // edges.
                            Vector2 rightEdge = ToViewSpace(anchor + outward * 130f - across * 20f) + lift;
                            DrawGlowBeam(spriteBatch, pixel, root, leftEdge, accent, 3f, bladeAlpha); DrawGlowBeam(spriteBatch, pixel, root, rightEdge, accent, 3f, bladeAlpha);
                            DrawGlowBeam(spriteBatch, pixel, leftEdge, tip, primary, 4f, bladeAlpha); DrawGlowBeam(spriteBatch, pixel, rightEdge, tip, primary, 4f, bladeAlpha);
                            DrawBeamSegment(spriteBatch, pixel, root, tip, Color.White * (0.6f * bladeAlpha), 2f);
                        }
                        break;
                    }
                    case Tier.Fifth: // impact falling onto the caster
                    {
                        // Ground warning ring before the impact
                        float radius = effect.Radius;
                        // The first 0.45 s is the warning phase; everything after it draws the
                        // impact.
                        if (age < 0.45f)
                        {
                            float charge = age / 0.45f;
                            DrawRing(spriteBatch, pixel, anchor, radius, accent * (0.5f * charge), 2f, age * 2f, 1f, 2);
                            for (int wave = 0; wave < 3; wave++)
                            {
                                // 1.6 wave cycles over the charge phase. The rings close inward
                                // and brighten as they shrink.
                                float phase = (charge * 1.6f + wave / 3f) % 1f;
                                DrawRing(spriteBatch, pixel, anchor, radius * (1f - phase), primary * (0.7f * charge * phase), 3f);
                            }
                            for (int streak = 0; streak < 12; streak++)
                            {
                                // Twelve streaks at fixed noisy angles per effect seed. Each
                                // streak's phase offset is noisy too.
                                float streakAngle = HashNoise(effect.Seed, streak) * 6.2831855f;
                                float phase = (charge * 2f + HashNoise(effect.Seed, streak + 40)) % 1f;
                                // Streaks travel from the radius in to 0.15*radius. Their inner
                                // ends sit 0.2*radius further in, clamped at the centre.
                                float distance = radius * (1f - phase * 0.85f);
                                DrawBeamSegment(spriteBatch, pixel, ToViewSpace(PointOnCircle(anchor, distance, streakAngle)), ToViewSpace(PointOnCircle(anchor, Math.Max(0f, distance - radius * 0.2f), streakAngle)),
                                  Color.White * (0.7f * charge), 2.5f);
                            }
                            // The dark core grows to 0.38 of the radius, with an accent halo 1.25
                            // times its size behind it.
                            float core = radius * 0.38f * charge;
                            DrawDisc(spriteBatch, pixel, anchor, core * 1.25f, accent * (0.35f * charge));
                            DrawDisc(spriteBatch, pixel, anchor, core, new Color(12, 4, 28) * 0.95f);
                            DrawRing(spriteBatch, pixel, anchor, core, Color.White * (0.9f * charge), 2.5f);
                            break;
                        }
                        // Impact wave: core flash, expanding bright ring and shards.
                        float impact = (age - 0.45f) / 0.5f;
                        // Quadratic ease-out, so the ring expands fast and then settles. At impact
                        // 0.5, spread is 0.75.
                        float spread = 1f - (1f - impact) * (1f - impact);
                        float fade = 1f - impact;
                        // The core flash shrinks to half size and fades with fade², so it vanishes
                        // sooner than the rings.
                        DrawDisc(spriteBatch, pixel, anchor, radius * 0.55f * (1f - impact * 0.5f), Color.White * (0.75f * fade * fade));
                        DrawRing(spriteBatch, pixel, anchor, radius * spread, primary * fade, 16f * fade + 3f);
                        DrawRing(spriteBatch, pixel, anchor, radius * spread, Color.White * fade, 5f * fade + 1f);
                        DrawRing(spriteBatch, pixel, anchor, radius * spread * 0.72f, accent * (0.8f * fade), 8f * fade + 1f);
                        for (int shard = 0; shard < 16; shard++)
                        {
                            // Sixteen shards at even angles, each nudged by up to 0.3 rad of
                            // noise. They run from 0.45 of the ring radius out to between 0.85 and
                            // 1.15 of it.
                            float shardAngle = 6.2831855f * shard / 16f + HashNoise(effect.Seed, shard) * 0.3f;
                            float shardReach = 0.85f + HashNoise(effect.Seed, shard + 20) * 0.3f;
                            DrawGlowBeam(spriteBatch, pixel, ToViewSpace(PointOnCircle(anchor, radius * spread * 0.45f, shardAngle)), ToViewSpace(PointOnCircle(anchor, radius * spread * shardReach, shardAngle)),
                              shard % 2 == 0 ? primary : accent, 5f * fade + 1f, fade);
                        }
                        break;
                    }
                    case Tier.FifthAlt: // descending star, then a burst
                    {
                        Vector2 target = ToViewSpace(anchor);
                        if (age < 0.22f)
                        {
                            float fall = age / 0.22f;
                            // The star starts 190 px left of and 620 px above the target's screen
                            // position.
                            Vector2 from = target + new Vector2(-190f, -620f);
                            Vector2 fallDirection = Vector2.Normalize(target - from);
                            // Snaps onto the target rather than easing into it.
                            Vector2 head = Vector2.Lerp(from, target, fall * fall);
                            // The tail grows from 120 to 280 px as the star falls.
                            Vector2 tail = head - fallDirection * (120f + 160f * fall);
                            DrawBeamSegment(spriteBatch, pixel, tail, head, accent * 0.4f, 26f);
                            DrawGlowBeam(spriteBatch, pixel, tail, head, primary, 11f, 1f);
                            // The glow sprites are skipped when there is no glow texture; the
                            // streak is still drawn.
                            if (glow != null)
                            {
                                // The sprite is centred on the head and drawn twice, as a large
                                // tinted halo and a smaller white core.
                                Vector2 origin = new Vector2(glow.Width / 2f, glow.Height / 2f);
                                spriteBatch.Draw(glow, head, null, primary * 0.7f, 0f, origin, 2.6f,
                                    SpriteEffects.None, 0f);
                                spriteBatch.Draw(glow, head, null, Color.White, 0f, origin, 1.3f, SpriteEffects.None, 0f);
                            }
                        }
                        else
                        {
                            // The burst lasts 0.3 s after the fall and eases out like the Fifth
                            // impact.
                            float burst = (age - 0.22f) / 0.3f;
                            float spread = 1f - (1f - burst) * (1f - burst);
                            float fade = 1f - burst;
                            DrawRing(spriteBatch, pixel, anchor, 190f * spread, primary * fade, 7f * fade + 1f);
                            DrawRing(spriteBatch, pixel, anchor, 190f * spread, Color.White * fade, 2f);
                            // Rays fanning upward from the impact point.
                            for (int ray = 0; ray < 7; ray++)
                            {
                                // Angles run from -0.12π to -0.88π. With screen Y pointing down,
                                // the seven rays fan across the upper half.
                                float rayAngle = -3.1415927f * (0.12f + 0.76f * ray / 6f);
                                Vector2 rayDirection = new Vector2(MathF.Cos(rayAngle), MathF.Sin(rayAngle));
                                float rayLength = (60f + 80f * HashNoise(effect.Seed, ray)) * spread;
                                // Each ray starts at 40% of its noisy length, which leaves the
                                // impact point itself clear.
                                DrawGlowBeam(spriteBatch, pixel, target + rayDirection * rayLength * 0.4f, target + rayDirection * rayLength, ray % 2 == 0 ? primary : accent,
                                  4f * fade + 1f, fade);
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A trait counts as present when CountTrait reports at least one. The properties below
        /// chain: the echo trait also enables surge, pulse, pulse-alt and echo-alt, and the plain
        /// veil and rune traits enable every later property in their own groups.
        /// </summary>
        private bool HasTrait(ItemTrait item) => CountTrait(item) > 0;
        private bool HasEchoTrait => HasTrait(ItemTrait.Buff25AttackSpeed);
        private bool HasSurgeTrait => HasTrait(ItemTrait.Buff15DamageOnKill) || HasEchoTrait;
        private bool HasPulseTrait => HasTrait(EvvaBex.ItemTrait.Buff10DropChance) || HasSurgeTrait;
        private bool HasPulseAltTrait => HasTrait(ItemTrait.Buff10ExperienceOnKill) || HasSurgeTrait;
        private bool HasEchoAltTrait => HasTrait(ItemTrait.Buff20AttackSpeed) || HasEchoTrait;
        private bool HasVeilTrait => HasTrait(ItemTrait.Buff12DamageOnHit);
        private bool HasVeilTierTwo => HasTrait(EvvaBex.ItemTrait.Buff20DamageOnHit) || HasVeilTrait;
        private bool HasVeilTierThree => HasTrait(ItemTrait.Buff08DropChance) || HasVeilTierTwo;
        private bool HasVeilAltTrait => HasTrait(ItemTrait.Buff15ExperienceOnKill) || HasVeilTierTwo;
        private bool HasVeilAltTwo => HasTrait(ItemTrait.Buff20ExperienceOnHit) || HasVeilTrait;
        private bool HasRuneTrait => HasTrait(ItemTrait.Buff30DropChance);
        private bool HasRuneTierTwo => HasTrait(ItemTrait.Buff18DamageOnKill) || HasRuneTrait;
        private bool HasRuneTierThree => HasTrait(EvvaBex.ItemTrait.Buff25DamageOnKill) || HasRuneTierTwo;
        private bool HasRuneAltTrait => HasTrait(ItemTrait.Buff18DamageOnLowHealth) || HasRuneTierTwo;
        private bool HasRuneAltTwo => HasTrait(ItemTrait.Buff25ExperienceOnKill) || HasRuneTrait;
        /// <summary>
        /// With veil tier two, the cap is 8 stacks at 5% each (+40% at full). Without it, 6 stacks
        /// at 4% each (+24%).
        /// </summary>
        private int GetMaxStacks => HasVeilTierTwo ? 8 : 6;  // max stack count
        private float GetStackBonusRate => HasVeilTierTwo ? 0.05f : 0.04f;
        internal int GetStackCount => comboStacks;
        /// <summary>
        /// Clears every combo, stack, timer and charge field at once, so no trait effect carries
        /// over.
        /// </summary>
        private void ResetState3()
        {
            comboCount = 0;
            burstPending = false;
            auraTimer2 = 0f;
            comboStacks = 0;
            chargeRate = 0f;

            decayTimer = 0f;
            bonusTimer = 0f;
            healAccumulator = 0f;
            explosionCharge = 0f;
            auraTimer3 = 0f;
            hasAura = false;
        }
        /// <summary>
        /// Zero without allies or without the pulse-alt trait. Otherwise it is twice GetGoldTotal,
        /// truncated to a long.
        /// </summary>
        private long GetBonusYield()
        {
            if (Allies.Count <= 0 || !HasPulseAltTrait)
            {
                return 0L;
            }
            return (long)(GetGoldTotal() * 2.0);
        }

        /// <summary>
        /// Each call counts as one hit. It applies stack scaling, the explosion bonus, a flat
        /// health-based bonus and the surge counter, in that order, so later bonuses act on
        /// already-scaled damage.
        /// </summary>
        private long ApplyStackBonus(long damage)
        {
            // Without allies, damage passes through unchanged and no combo state moves.
            if (Allies.Count == 0)
            {
                return damage;
            }

            if (HasVeilTierThree)
            {
                // The bonus uses the stacks held before this hit, so the first hit after a reset
                // gets none. Example: 3 stacks at 4% turn 1000 into 1120. The cast truncates any
                // fraction.
                if (comboStacks > 0)
                {
                    // Linear scaling: multiplier = 1.0 + rate * stacks
                    damage = (long)(damage * (1.0 + ((double)GetStackBonusRate * comboStacks)));
                }

                int maxStacks = GetMaxStacks;
                // Stacks increase by one per hit and stop at the cap.
                if (comboStacks < maxStacks)
                {
                    comboStacks++; // Increase stack count
                    // Fires only on the hit that fills the stacks, and only with veil tier two.
                    if (comboStacks == maxStacks && HasVeilTierTwo)
                    {
                        // Full-stack celebration: spiral particles plus floating text.
                        MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 12, hellColor, 1.2f);
                        FloatingText.Spawn($"{Localization.LocalizedText.StackMaxPrefix()}{GetLevel()}", Localization.LocalizedText.StackMaxTitle(),
                            Position + new Vector2(0, -170f), hellColor, false, false, null, false, false, 1.5f, false, 0f);
                    }
                }
                // Set again on every qualifying hit, even when the stacks are already full.
                chargeRate = HasVeilTierTwo ? 5f : 4f; // reset buff timer (5s enhanced)
            }

            // The stored charge is used up on the first qualifying hit, which is why it is zeroed
            // before the damage is raised.
            if (explosionCharge > 0f && HasRuneAltTrait)
            {
                explosionCharge = 0.0f;
                // The multiplier is 2.0 with the rune trait, 1.8 with tier two, and 1.6 otherwise.
                float bonus = HasRuneTrait ? 1.0f : (HasRuneTierTwo ? 0.8f : 0.6f);
                damage = (long)(damage * (1.0 + bonus));
                // Emit glowing explosion particles on trigger
                MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(Position, 5, sacredColor, 0.7f);
            }

            if (HasPulseTrait)
            {
                // A flat addition, never less than 1. At 5000 max health it is 75, or 100 with the
                // echo trait.
                long extra = Math.Max(1L, (long)((double)GetMaxHealth() * 0.015f)); // 1.5% of max health
                if (HasEchoTrait)
                {
                    extra = Math.Max(1L, (long)((double)GetMaxHealth() * 0.02f));
                }
                damage += extra;
            }

            if (HasSurgeTrait)
            {
                // Every 4th counted hit, or every 3rd with echo, resets the counter and sets
                // burstPending. This hit's damage is unchanged.
                int threshold = HasEchoTrait ? 3 : 4;
                if (++comboCount >= threshold)
                {
                    comboCount = 0;
                    burstPending = true;
                }
            }

            return damage;
        }

        private long ApplyTargetBonus(global::Game.Creature target, long damage)
        {
            // Without allies or a target, nothing changes.
            if (Allies.Count == 0 || target == null)
            {
                return damage;
            }

            // Applies only while the target is strictly below half of its max health: at 1000 max,
            // 499 qualifies and 500 does not. Targets with zero max health are excluded.
            if (HasRuneTierThree && target.MaxHealth > 0L && target.GetHealth() < (long)((double)target.MaxHealth * 0.5))
            {
                // The bonus is +20% with the rune trait, +18% with tier two, and +12% otherwise.
                float bonus = (HasRuneTrait ? 0.2f : (HasRuneTierTwo ? 0.18f : 0.12f));
                damage = (long)((double)damage * (1.0 + (double)bonus));
            }

            if (HasVeilAltTwo && MainGame.Instance().IsTowerLive(target))
            {
                // Targets that IsTowerLive reports as true take about 15% more damage, applied
                // after the low-health bonus.
                damage = (long)((double)damage * 1.1500000059604645);
            }

            return damage;
        }
    }
}
