/*
 * Renders the spell effects queued in ActiveEffects using line, glow-line, ring and disc helpers.
 * Each effect kind picks its own animation from the seconds elapsed since its StartTime. Draw
 * first checks the elapsed-time tick stamp, then fetches a pixel texture (required) and a glow
 * texture (optional), and walks the list from the end so that RemoveAt never shifts an entry not
 * yet visited. Jitter comes from HashToUnitFloat keyed on each cast's Seed, so a cast keeps the
 * same shape from frame to frame. The rest of the class is accessors over Caster's fields and
 * counts over Abilities, ItemCounts, HitCounters and AppliedTags.
 */
using System;
using EvvaBex;
using App.Rendering;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core {
    public partial class Caster {
        // Draws every active spell effect at most once per frame and drops
        // effects whose time has run out.
        internal static void Draw(SpriteBatch spriteBatch) {
            // An empty list returns before any session or texture lookup.
            if (ActiveEffects.Count == 0) return;
            long frameTicks = GameSession.GetInstance().GetElapsedTime().Ticks;
            // lastCastId is shared static state holding the last tick stamp drawn. A repeated call
            // with an unchanged GetElapsedTime().Ticks returns here. The stamp is stored before
            // the texture check, so a frame that fails that check still counts as handled.
            if (frameTicks == lastCastId) return;
            lastCastId = frameTicks;

            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            Texture2D glow = GameSession.GetInstance().textures.GetTexture282();
            // Nothing can be drawn without the pixel texture. The glow texture may be null and is
            // checked only where FourAlt uses it.
            if (pixel == null) return;

            // The clock and colours are read once, so every effect this frame uses the same time
            // and palette.
            double now = CurrentTimeSeconds;
            Color arcColor = ArcColor;
            Color arcaneColor = ArcaneColor;

            for (int i = ActiveEffects.Count - 1; i >= 0; i--) {
                SpellCast cast = ActiveEffects[i];
                float elapsed = (float)(now - cast.StartTime);
                // This check also keeps the progress division below from ever dividing by a zero
                // Duration. With Duration 0, any elapsed of 0 or more removes the cast, and a
                // negative elapsed is skipped.
                if (elapsed >= cast.Duration) { ActiveEffects.RemoveAt(i); continue; }
                // A cast whose StartTime is still in the future stays queued but draws nothing
                // yet.
                if (elapsed < 0f) continue;
                float progress = elapsed / cast.Duration;
                // An Anchor makes the effect follow that object's Position. Otherwise the effect
                // stays at Origin. center is passed through ToScreenPoint or the ring and disc
                // helpers before drawing.
                Vector2 center = cast.Anchor == null ? cast.Origin : cast.Anchor.Position;

                switch (cast.Kind) {
                case SlotRank.Zero: {
                    // A projectile travelling at 1250 units per second from Origin toward Target.
                    // The zero-direction check prevents Normalize from dividing by a zero length.
                    // Example: after 0.4 s the head is 500 units along.
                    Vector2 dir = cast.Target - cast.Origin;
                    if (dir == Vector2.Zero) break;
                    dir.Normalize();
                    Vector2 head = cast.Origin + dir * 1250f * elapsed;
                    Vector2 headScreen = ToScreenPoint(head);
                    // The direction handed to DrawFireburst is the screen-space difference between
                    // head and head plus dir, so it follows ToScreenPoint's mapping. The alpha
                    // argument (1 - progress) * 5, clamped to 0..1, stays at 1 until the last
                    // fifth of the duration and then falls linearly. Example: progress 0.9 gives
                    // 0.5.
                    DrawFireburst(spriteBatch, pixel, glow, headScreen, ToScreenPoint(head + dir) - headScreen, cast.Width, arcColor, elapsed,
                        MathHelper.Clamp((1f - progress) * 5f, 0f, 1f), 0f, 1f, 1, 0);
                    break;
                }
                case SlotRank.ZeroAlt: {
                    // A bolt drawn from Origin to Target that advances at the same 1250 units per
                    // second and fades over 0.7 s after arriving. Example: with length 625,
                    // travelTime is 0.5, so reach is 0.5 at elapsed 0.25, and fade is 0.5 at
                    // elapsed 0.85.
                    Vector2 span = cast.Target - cast.Origin;
                    float length = span.Length();
                    if (length < 1f) break;
                    // Dividing the perpendicular by length makes normal a unit vector, so the
                    // offsets below are in world units.
                    Vector2 normal = new(-span.Y, span.X);
                    normal /= length;
                    float travelTime = length / 1250f;
                    float reach = Math.Min(1f, elapsed / travelTime);
                    float fade = 1f - MathHelper.Clamp((elapsed - travelTime) / 0.7f, 0f, 1f);

                    // There is one step per 110 units, but never fewer than six. Example: length
                    // 1100 gives 10 steps and length 300 gives 6.
                    int steps = Math.Max(6, (int)(length / 110f));
                    Vector2 prev = ToScreenPoint(cast.Origin);
                    for (int step = 1; step <= steps; step++) {
                        float frac = (float)step / steps;
                        // Only steps at or behind the advancing front are drawn.
                        if (frac > reach) break;
                        // The final step has no offset, so the bolt ends exactly on Target.
                        // Earlier points shift along the normal by a Seed-and-step hash, which
                        // keeps their zigzag identical every frame.
                        float offset = step == steps ? 0f : (HashToUnitFloat(cast.Seed, step) - 0.5f) * 70f;
                        Vector2 point = ToScreenPoint(cast.Origin + span * frac + normal * offset);
                        // Segments near the front are brightest and older ones dim, with a floor
                        // of 0.25. Example: at reach 1, a point at frac 0.9 gets 0.75, while one
                        // at frac 0.6 computes 0 and is clamped to 0.25.
                        float strength = MathHelper.Clamp(1f - (reach - frac) * 2.5f, 0.25f, 1f) * fade;
                        DrawSegment(spriteBatch, pixel, prev, point, arcaneColor * (0.35f * strength), 22f);
                        DrawGlowSegment(spriteBatch, pixel, prev, point, arcColor, 7f, strength);
                        if (step < steps) {
                            // Forks alternate sides by step parity. Their offset is 60 plus 90
                            // times a hash keyed step + 50, so it is independent of the main
                            // offset hash.
                            float forkOffset = (step % 2 == 0 ? 1f : -1f) * (60f + 90f * HashToUnitFloat(cast.Seed, step + 50));
                            Vector2 forkEnd = ToScreenPoint(cast.Origin + span * (frac + 0.02f) + normal * (offset + forkOffset));
                            DrawSegment(spriteBatch, pixel, point, forkEnd, arcColor * (0.7f * strength), 3f);
                            // The white core covers only the first 60% of each fork.
                            DrawSegment(spriteBatch, pixel, point, Vector2.Lerp(point, forkEnd, 0.6f), Color.White * (0.7f * strength), 1.5f);
                        }
                        prev = point;
                    }
                    break;
                }
                case SlotRank.One: {
                    float ringRadius = cast.Radius;
                    // The ring grows in over 0.45 s and fades over the last 0.5 s of Duration. It
                    // spins at 0.5 rad/s and pulses between 0.5 and 1.0.
                    float grow = MathHelper.Clamp(elapsed / 0.45f, 0f, 1f);
                    float fade = MathHelper.Clamp((cast.Duration - elapsed) / 0.5f, 0f, 1f);
                    float spin = elapsed * 0.5f;
                    float pulse = 0.75f + 0.25f * MathF.Sin(elapsed * 6f);

                    DrawRing(spriteBatch, pixel, center, ringRadius, arcColor * (0.9f * fade), 5f, spin, grow);
                    DrawRing(spriteBatch, pixel, center, ringRadius, Color.White * (0.7f * fade), 1.5f, spin, grow);
                    // The inner ring turns opposite to the outer ones.
                    DrawRing(spriteBatch, pixel, center, ringRadius * 0.86f, arcaneColor * (0.8f * fade), 2.5f, -spin, grow);

                    // Inner detail appears only after growth completes. flash then expands it from
                    // the centre between 0.45 s and 0.7 s.
                    if (grow >= 1f) {
                        float flash = MathHelper.Clamp((elapsed - 0.45f) / 0.25f, 0f, 1f);
                        DrawRingSegments(spriteBatch, pixel, center, ringRadius * 0.86f * flash, 3, spin, arcColor, 4f, fade * pulse);
                        // The same three segments are drawn again rotated by pi, mirroring the
                        // first set.
                        DrawRingSegments(spriteBatch, pixel, center, ringRadius * 0.86f * flash, 3, spin + MathHelper.Pi, arcColor, 4f, fade * pulse);
                        DrawRingSegments(spriteBatch, pixel, center, ringRadius * 0.36f * flash, 4, -spin * 2.2f, arcaneColor, 3f, fade);
                        // Twelve ticks run between 0.89 and 0.97 of the radius. Every third tick
                        // is drawn thicker.
                        for (int tick = 0; tick < 12; tick++) {
                            float angle = -spin + MathHelper.TwoPi * tick / 12f;
                            DrawSegment(spriteBatch, pixel, ToScreenPoint(PointOnCircle(center, ringRadius * 0.89f, angle)), ToScreenPoint(PointOnCircle(center, ringRadius * 0.97f, angle)),
                                Color.White * (0.8f * fade), tick % 3 == 0 ? 4f : 2f);
                        }
                        // A wave repeats every 1.25 s, growing from the centre and dimming as it
                        // widens. Example: elapsed 1.0 gives wave 0.8, so the ring is at 0.8
                        // radius with 20% of its alpha factor.
                        float wave = elapsed * 0.8f % 1f;
                        DrawRing(spriteBatch, pixel, center, ringRadius * wave, arcColor * (0.45f * fade * (1f - wave)), 3f);
                    }
                    break;
                }
                case SlotRank.OneAlt: {
                    // Unlike the bolt, this beam is laid out directly in screen coordinates, so
                    // its 60, 34 and 14 offsets are pixel sizes.
                    Vector2 start = ToScreenPoint(cast.Origin);
                    Vector2 dir = ToScreenPoint(cast.Target) - start;
                    float length = dir.Length();
                    if (length < 1f) break;
                    dir /= length;
                    Vector2 normal = new(-dir.Y, dir.X);
                    // The beam extends over 0.07 s, holds fully until 0.12 s, then fades over
                    // BetaFactor seconds.
                    float extend = MathHelper.Clamp(elapsed / 0.07f, 0f, 1f);
                    float fade = 1f - MathHelper.Clamp((elapsed - 0.12f) / BetaFactor, 0f, 1f);
                    Vector2 tip = start + dir * length * extend;
                    // Widths shrink with fade but keep a minimum of a few pixels until the cast is
                    // removed.
                    DrawSegment(spriteBatch, pixel, start, tip, arcaneColor * (0.35f * fade), 30f * fade + 4f);
                    DrawGlowSegment(spriteBatch, pixel, start, tip, arcColor, 13f * fade + 2f, fade);
                    // side takes the values -1 and +1, drawing two strokes back from the tip that
                    // form an arrowhead.
                    for (int side = -1; side <= 1; side += 2)
                        DrawGlowSegment(spriteBatch, pixel, tip, tip - dir * 60f + normal * (side * 30f), arcColor, 7f * fade + 1f, fade);
                    // jitterSeed changes 40 times per second, so the barbs flicker, while Seed
                    // keeps different casts distinct.
                    int jitterSeed = (int)(elapsed * 40f);
                    for (int barb = 1; barb <= 6; barb++) {
                        // The six barbs sit at sevenths of the length and appear only once extend
                        // has passed their fraction.
                        float frac = barb / 7f;
                        if (frac > extend) break;
                        float jitter = (HashToUnitFloat(cast.Seed + jitterSeed, barb) - 0.5f) * 2f;
                        Vector2 basePoint = start + dir * length * frac;
                        Vector2 barbTip = basePoint + normal * jitter * 34f + dir * 14f;
                        DrawSegment(spriteBatch, pixel, basePoint, barbTip, Color.White * (0.85f * fade), 2.5f);
                        DrawSegment(spriteBatch, pixel, barbTip, barbTip + normal * jitter * 26f - dir * 10f, arcColor * (0.8f * fade), 2f);
                    }
                    break;
                }
                case SlotRank.Two: {
                    float ringRadius = cast.Radius;
                    // Taking the minimum combines a 0.2 s fade-in with a 0.5 s fade-out.
                    float fade = Math.Min(MathHelper.Clamp(elapsed / 0.2f, 0f, 1f),
                        MathHelper.Clamp((cast.Duration - elapsed) / 0.5f, 0f, 1f));
                    DrawDisc(spriteBatch, pixel, center, ringRadius, new Color(20, 30, 70) * (0.22f * fade));
                    DrawRing(spriteBatch, pixel, center, ringRadius, arcColor * (0.55f * fade), 3f, elapsed * 0.15f, 1f, 4);

                    for (int wave = 0; wave < 3; wave++) {
                        // Three waves, a third of a cycle apart, contract from the edge toward the
                        // centre, brightening as they shrink. Each cycle lasts about 2.22 s.
                        float waveFrac = (elapsed * 0.45f + wave / 3f) % 1f;
                        DrawRing(spriteBatch, pixel, center, ringRadius * (1f - waveFrac), arcaneColor * (0.6f * fade * waveFrac), 2.5f, wave * 0.7f, 1f);
                    }
                    // The square root makes the sweep turn quickly at first and then slow.
                    // Example: 7 rad at 1 s and 14 rad at 4 s.
                    float sweep = 7f * MathF.Sqrt(elapsed);
                    DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(center), ToScreenPoint(PointOnCircle(center, ringRadius * 0.72f, sweep)), arcColor, 5f, fade);
                    DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(center), ToScreenPoint(PointOnCircle(center, ringRadius * 0.45f, sweep / 5f + 2f)), arcaneColor, 6f, fade);
                    for (int tick = 0; tick < 12; tick++) {
                        float angle = MathHelper.TwoPi * tick / 12f;
                        DrawSegment(spriteBatch, pixel, ToScreenPoint(PointOnCircle(center, ringRadius * 0.9f, angle)), ToScreenPoint(PointOnCircle(center, ringRadius * 0.99f, angle)),
                            Color.White * (0.6f * fade), tick % 3 == 0 ? 4f : 2f);
                    }

                    Vector2 groundPoint = ToScreenPoint(center);
                    float rise = MathHelper.Clamp(elapsed / 0.25f, 0f, 1f);
                    // This is an ease-out, so the column rises fast and settles. Example: rise 0.5
                    // becomes 0.75, and the column reaches its 300 px height at 0.25 s.
                    rise = 1f - (1f - rise) * (1f - rise);
                    float height = 300f * rise;
                    float flicker = 0.8f + 0.2f * MathF.Sin(elapsed * 9f);
                    // The column is drawn from its top, height pixels above groundPoint, down to
                    // the ground. Screen y grows downward, hence the negative offsets.
                    Vector2 prev = groundPoint + new Vector2(0f, -height);
                    for (int step = 1; step <= 9; step++) {
                        float frac = step / 9f;
                        // The last step has no sway, so the column meets the ground point exactly.
                        float sway = step == 9 ? 0f : (HashToUnitFloat(cast.Seed, step) - 0.5f) * 44f;
                        Vector2 point = groundPoint + new Vector2(sway, -height * (1f - frac));
                        // bulge peaks halfway up, widening the middle. flicker scales the widths
                        // between 0.6 and 1.0.
                        float bulge = MathF.Sin(frac * MathHelper.Pi);
                        DrawSegment(spriteBatch, pixel, prev, point, arcaneColor * (0.4f * fade), (10f + 26f * bulge) * flicker);
                        DrawSegment(spriteBatch, pixel, prev, point, new Color(10, 5, 30) * (0.9f * fade), (4f + 12f * bulge) * flicker);
                        DrawSegment(spriteBatch, pixel, prev, point, Color.White * (0.8f * fade), 1.5f);
                        prev = point;
                    }
                    break;
                }
                case SlotRank.TwoAlt: {
                    float fade = Math.Min(MathHelper.Clamp(elapsed / 0.25f, 0f, 1f),
                        MathHelper.Clamp((cast.Duration - elapsed) / 0.4f, 0f, 1f));
                    // The radii here are fixed, so cast.Radius has no effect on this kind.
                    DrawRing(spriteBatch, pixel, center, 190f, arcaneColor * (0.6f * fade), 3f, -elapsed * 1.4f, 1f, 3);
                    for (int bead = 0; bead < 3; bead++) {
                        // Three beads orbit at 3.6 rad/s, spaced a third of a turn apart.
                        float angle = elapsed * 3.6f + MathHelper.TwoPi * bead / 3f;
                        // This trailing arc starts 0.9 rad behind each bead and passes 0.14 in the
                        // same argument position where the One case passes grow.
                        DrawRing(spriteBatch, pixel, center, 150f, arcColor * (0.55f * fade), 3f, angle - 0.9f, 0.14f);
                        // Each bead floats 70 px above its orbit point and bobs by up to 12 px.
                        // Its phase is offset per bead so the beads do not move in step.
                        Vector2 beadCenter = ToScreenPoint(PointOnCircle(center, 150f, angle)) + new Vector2(0f, -70f + 12f * MathF.Sin(elapsed * 5f + bead * 2f));
                        // The four points form a diamond 48 px tall and 18 px wide.
                        Vector2 top = beadCenter + new Vector2(0f, -24f);
                        Vector2 bottom = beadCenter + new Vector2(0f, 24f);
                        Vector2 left = beadCenter + new Vector2(-9f, 0f);
                        Vector2 right = beadCenter + new Vector2(9f, 0f);
                        DrawGlowSegment(spriteBatch, pixel, top, right, arcColor, 4f, fade);
                        DrawGlowSegment(spriteBatch, pixel, right, bottom, arcColor, 4f, fade);
                        DrawGlowSegment(spriteBatch, pixel, bottom, left, arcaneColor, 4f, fade);
                        DrawGlowSegment(spriteBatch, pixel, left, top, arcaneColor, 4f, fade);
                        DrawSegment(spriteBatch, pixel, top, bottom, Color.White * (0.7f * fade), 2f);
                    }
                    break;
                }
                case SlotRank.Three: {
                    // An ease-out over the full Duration shrinks the ring from 360 to 70. Example:
                    // progress 0.5 gives ease 0.75 and radius 142.5.
                    float ease = 1f - (1f - progress) * (1f - progress);
                    float ringRadius = MathHelper.Lerp(360f, 70f, ease);
                    // The sine of progress, scaled by 1.6 and clamped, is zero at both ends and
                    // full through the middle. Example: progress 0.1 gives about 0.49.
                    float fade = MathHelper.Clamp(MathF.Sin(progress * MathHelper.Pi) * 1.6f, 0f, 1f);
                    float spin = -elapsed * 7f;
                    DrawRing(spriteBatch, pixel, center, ringRadius, arcaneColor * (0.8f * fade), 4f, spin);
                    DrawRing(spriteBatch, pixel, center, ringRadius * 0.8f, arcColor * (0.5f * fade), 2f, -spin, 1f, 2);
                    for (int tick = 0; tick < 12; tick++) {
                        float angle = spin + MathHelper.TwoPi * tick / 12f;
                        DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(PointOnCircle(center, ringRadius * 0.86f, angle)), ToScreenPoint(PointOnCircle(center, ringRadius, angle)),
                            arcColor, tick % 3 == 0 ? 6f : 3f, fade);
                    }
                    DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(center), ToScreenPoint(PointOnCircle(center, ringRadius * 0.78f, -elapsed * 15f)), arcColor, 5f, fade);
                    DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(center), ToScreenPoint(PointOnCircle(center, ringRadius * 0.5f, -elapsed * 4f + 1f)), arcaneColor, 7f, fade);
                    break;
                }
                case SlotRank.ThreeAlt: {
                    // Six rays spaced a sixth of a turn from cast.Angle start 0.04 s apart. Ray r
                    // ends at BetaFactor + 0.05 r and then fades over 0.1 s. Each ray grows over
                    // 0.12 s. Example: ray 3 starts at 0.12 s.
                    for (int ray = 0; ray < 6; ray++) {
                        float rayStart = ray * 0.04f;
                        float rayEnd = BetaFactor + ray * 0.05f;
                        if (elapsed < rayStart || elapsed > rayEnd + 0.1f) continue;
                        float extend = MathHelper.Clamp((elapsed - rayStart) / 0.12f, 0f, 1f);
                        // Before its end time a ray's brightness follows its growth. After that it
                        // falls linearly to zero over 0.1 s.
                        float fade = elapsed > rayEnd ? 1f - (elapsed - rayEnd) / 0.1f : extend;
                        float angle = cast.Angle + MathHelper.TwoPi * ray / 6f;
                        Vector2 dir = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        Vector2 normal = new Vector2(-dir.Y, dir.X);
                        // The fixed -50 px shift raises every ray above the centre's screen point.
                        const float lift = -50f;
                        Vector2 rayBase = ToScreenPoint(center + dir * 80f) + new Vector2(0f, lift);
                        Vector2 rayTip = ToScreenPoint(center + dir * (80f + 190f * extend)) + new Vector2(0f, lift);
                        // The side points at 130 units, plus or minus 20 across the ray, form a
                        // diamond with the base and tip.
                        Vector2 sideA = ToScreenPoint(center + dir * 130f + normal * 20f) + new Vector2(0f, lift);
                        Vector2 sideB = ToScreenPoint(center + dir * 130f - normal * 20f) + new Vector2(0f, lift);
                        DrawGlowSegment(spriteBatch, pixel, rayBase, sideA, arcaneColor, 3f, fade);
                        DrawGlowSegment(spriteBatch, pixel, rayBase, sideB, arcaneColor, 3f, fade);
                        DrawGlowSegment(spriteBatch, pixel, sideA, rayTip, arcColor, 4f, fade);
                        DrawGlowSegment(spriteBatch, pixel, sideB, rayTip, arcColor, 4f, fade);
                        DrawSegment(spriteBatch, pixel, rayBase, rayTip, Color.White * (0.6f * fade), 2f);
                    }
                    break;
                }
                case SlotRank.Four: {
                    float ringRadius = cast.Radius;
                    // The first 0.45 s is a gather phase, which leaves the switch through its own
                    // break. The burst phase follows.
                    if (elapsed < 0.45f) {
                        float gather = elapsed / 0.45f;
                        DrawRing(spriteBatch, pixel, center, ringRadius, arcaneColor * (0.5f * gather), 2f, elapsed * 2f, 1f, 2);
                        for (int wave = 0; wave < 3; wave++) {
                            // Three waves contract toward the centre, completing 1.6 cycles during
                            // the gather.
                            float waveFrac = (gather * 1.6f + wave / 3f) % 1f;
                            DrawRing(spriteBatch, pixel, center, ringRadius * (1f - waveFrac), arcColor * (0.7f * gather * waveFrac), 3f);
                        }
                        for (int mote = 0; mote < 12; mote++) {
                            // Twelve motes get a fixed angle and a travel phase from Seed hashes
                            // (keys mote and mote + 40). They move inward from the full radius to
                            // 0.15 of it. Each streak is 0.2 radius long, clamped so it never
                            // passes the centre.
                            float angle = HashToUnitFloat(cast.Seed, mote) * MathHelper.TwoPi;
                            float travel = (gather * 2f + HashToUnitFloat(cast.Seed, mote + 40)) % 1f;
                            float moteRadius = ringRadius * (1f - travel * 0.85f);
                            DrawSegment(spriteBatch, pixel, ToScreenPoint(PointOnCircle(center, moteRadius, angle)), ToScreenPoint(PointOnCircle(center, Math.Max(0f, moteRadius - ringRadius * 0.2f), angle)),
                                Color.White * (0.7f * gather), 2.5f);
                        }
                        // The core grows to 0.38 of the radius by 0.45 s. It is a dark fill over
                        // an arcane halo 1.25 times larger.
                        float coreRadius = ringRadius * 0.38f * gather;
                        DrawDisc(spriteBatch, pixel, center, coreRadius * 1.25f, arcaneColor * (0.35f * gather));
                        DrawDisc(spriteBatch, pixel, center, coreRadius, new Color(12, 4, 28) * 0.95f);
                        DrawRing(spriteBatch, pixel, center, coreRadius, Color.White * (0.9f * gather), 2.5f);
                        break;
                    }

                    // The burst is timed over 0.5 s after the gather. Example: elapsed 0.7 gives
                    // burst 0.5, ease 0.75 and fade 0.5.
                    float burst = (elapsed - 0.45f) / 0.5f;
                    float ease = 1f - (1f - burst) * (1f - burst);
                    float fade = 1f - burst;
                    // The white flash shrinks toward half size and fades with fade squared, so it
                    // vanishes faster than the rings.
                    DrawDisc(spriteBatch, pixel, center, ringRadius * 0.55f * (1f - burst * 0.5f), Color.White * (0.75f * fade * fade));
                    DrawRing(spriteBatch, pixel, center, ringRadius * ease, arcColor * fade, RingWidth * fade + 3f);
                    DrawRing(spriteBatch, pixel, center, ringRadius * ease, Color.White * fade, 5f * fade + 1f);
                    DrawRing(spriteBatch, pixel, center, ringRadius * ease * 0.72f, arcaneColor * (0.8f * fade), 8f * fade + 1f);
                    // Sixteen shards alternate colours. Their angles and reach vary per shard
                    // through Seed hashes keyed shard and shard + 20, so the pattern is stable for
                    // a cast.
                    for (int shard = 0; shard < 16; shard++) {
                        float angle = MathHelper.TwoPi * shard / RingWidth + HashToUnitFloat(cast.Seed, shard) * BetaFactor;
                        float reach = 0.85f + HashToUnitFloat(cast.Seed, shard + 20) * BetaFactor;
                        DrawGlowSegment(spriteBatch, pixel, ToScreenPoint(PointOnCircle(center, ringRadius * ease * 0.45f, angle)), ToScreenPoint(PointOnCircle(center, ringRadius * ease * reach, angle)),
                            shard % 2 == 0 ? arcColor : arcaneColor, 5f * fade + 1f, fade);
                    }
                    break;
                }
                case SlotRank.FourAlt: {
                    Vector2 impact = ToScreenPoint(center);
                    // For the first 0.22 s a meteor falls from 190 px left and 620 px above the
                    // impact point. Using fall squared makes it accelerate, and its tail lengthens
                    // from 120 to 280 px.
                    if (elapsed < 0.22f) {
                        float fall = elapsed / 0.22f;
                        Vector2 from = impact + new Vector2(-190f, -620f);
                        Vector2 dir = Vector2.Normalize(impact - from);
                        Vector2 headPoint = Vector2.Lerp(from, impact, fall * fall);
                        Vector2 tailPoint = headPoint - dir * (120f + 160f * fall);
                        DrawSegment(spriteBatch, pixel, tailPoint, headPoint, arcaneColor * 0.4f, 26f);
                        DrawGlowSegment(spriteBatch, pixel, tailPoint, headPoint, arcColor, 11f, 1f);
                        // The glow sprite is optional. Setting origin to its centre places it on
                        // the head point at scales 2.6 and 1.3.
                        if (glow != null) {
                            var origin = new Vector2(glow.Width / 2f, glow.Height / 2f);
                            spriteBatch.Draw(glow, headPoint, null, arcColor * 0.7f, 0f, origin, 2.6f, SpriteEffects.None, 0f);
                            spriteBatch.Draw(glow, headPoint, null, Color.White, 0f, origin, 1.3f, SpriteEffects.None, 0f);
                        }
                    } else {
                        // The impact ring expands to 190 units with an ease-out over BetaFactor
                        // seconds.
                        float burst = (elapsed - 0.22f) / BetaFactor;
                        float ease = 1f - (1f - burst) * (1f - burst);
                        float fade = 1f - burst;
                        DrawRing(spriteBatch, pixel, center, 190f * ease, arcColor * fade, 7f * fade + 1f);
                        DrawRing(spriteBatch, pixel, center, 190f * ease, Color.White * fade, 2f);
                        for (int spark = 0; spark < 7; spark++) {
                            // Seven sparks fan across the upper half, from -0.12 pi to -0.88 pi.
                            // Negative angles point up on the y-down screen. Each spark is drawn
                            // from 40% of its length outward, and the length is 60 plus 80 times a
                            // Seed hash, scaled by ease.
                            float angle = -MathHelper.Pi * (0.12f + 0.76f * spark / 6f);
                            Vector2 dir = new(MathF.Cos(angle), MathF.Sin(angle));
                            float length = (60f + 80f * HashToUnitFloat(cast.Seed, spark)) * ease;
                            DrawGlowSegment(spriteBatch, pixel, impact + dir * length * 0.4f, impact + dir * length,
                                spark % 2 == 0 ? arcColor : arcaneColor, 4f * fade + 1f, fade);
                        }
                    }
                    break;
                }
                }
            }
        }

        /// <summary>
        /// Returns 80 while no session exists or it has no active layout, and 120 otherwise.
        /// </summary>
        public static int GetEffectBudget() {
            if (GameSession.GetInstance() == null || !GameSession.GetInstance().HasActiveLayout())
                return 80;
            return 120;
        }

        public HeroClass GetHeroClass() {
            return heroClass;
        }

        public Building GetCaster() {
            return caster;
        }

        public void SetCaster(Building value) {
            caster = value;
        }

        public int GetLevel() {
            return level;
        }
        public void SetLevel(int value) {
            level = value;
        }

        public long GetSpawnTicks() {
            return attackTickRate;
        }
        /// <summary>
        /// Several setters in this file are private, so only Caster's own code can change those
        /// fields. Level, caster, elapsed ticks and time offset have public setters.
        /// </summary>
        private void SetSpawnTicks(long value) {
            attackTickRate = value;
        }
        public long GetElapsedTicks() {
            return elapsedTicks;
        }
        public void SetElapsedTicks(long value) {
            elapsedTicks = value;
        }
        public long GetStartTicks() {
            return startTicks;
        }
        private void SetStartTicks(long value) {
            startTicks = value;
        }
        public long GetEndTicks() {
            return endTicks;
        }
        private void SetEndTicks(long value) {
            endTicks = value;
        }

        public float GetTimer() {
            return attackSpeedFactor;
        }
        private void SetTimer(float value) {
            attackSpeedFactor = value;
        }
        public float GetCharge() {
            return charge;
        }
        private void SetCharge(float value) {
            charge = value;
        }
        public float GetCooldown() {
            return cooldown;
        }
        private void SetCooldown(float value) {
            cooldown = value;
        }
        /// <summary>
        /// Returns only the part of the cooldown above 1. Example: cooldown 1.4 gives 0.4, and 0.8
        /// gives 0.
        /// </summary>
        private float GetExcessCooldown() {
            return Math.Max(0f, GetCooldown() - 1f);
        }
        public float GetDamage() {
            return damage;
        }
        private void SetDamage(float value) {
            damage = value;
        }
        public float GetRadius() {
            return radius;
        }
        private void SetRadius(float value) {
            radius = value;
        }
        public long GetTimeOffset() {
            return timeOffset;
        }
        public void SetTimeOffset(long value) {
            timeOffset = value;
        }
        public float GetTotalPower() {
            // Each Power count adds 5, capped at 200, so counts above 40 add nothing more.
            // Example: 30 gives 150 and 50 gives 200.
            return basePower + Math.Min(200, CountStat(Priority.Power) * 5) + BonusPower;
        }
        public float GetAlpha() {
            return alpha;
        }
        private void SetAlpha(float value) {
            alpha = value;
        }

        internal long GetSeedBase() {
            // Adds the level to a fixed constant, so casters at different levels get different
            // seed bases.
            return 12884901888L + GetLevel();
        }
        internal int CountTrait(ItemTrait trait) {
            // Sums traits found on Abilities with the per-trait entry in ItemCounts, indexed by
            // the trait's byte value. ItemCounts must therefore have an entry for every trait
            // value used.
            return TraitUtility.CountTrait(Abilities, trait) + ItemCounts[(byte)trait];
        }
        internal int CountCategory(ItemGrade grade) {
            // Only non-null abilities that are cursed and whose Effect equals grade are counted.
            // Null entries are skipped.
            int count = 0;

            foreach (Items.ItemDefinition item in Abilities)
                if (item != null && item.IsCursed && item.Effect == grade)
                    count++;

            return count;
        }

        public int GetCount(string key) {
            // A missing key reads as 0 instead of throwing.
            return HitCounters.TryGetValue(key, out int count) ? count : 0;
        }

        public bool HasFlag(string tag) {
            // Membership is tested on the exact tag string.
            return AppliedTags.Contains(tag);
        }

        public int GetTotalCount() {
            // Sums every counter, and returns 0 when HitCounters is empty.
            int total = 0;

            foreach (var count in HitCounters.Values)
                total += count;

            return total;
        }
    }
}
