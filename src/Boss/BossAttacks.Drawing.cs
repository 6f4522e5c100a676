/*
 * Renders a boss fight in three passes that share the partial class's static state. DrawWorld
 * paints world-space markers for lingering hazards and for the attack pattern now running. DrawHud
 * paints a screen-space health bar with a title, a footer, a value label and an optional banner.
 * DrawLights adds light sources for the same hazards and attacks to a LightLayer. DrawRing and
 * DrawBeam build every shape from small squares of one pixel texture, passing world positions
 * through ToScreen. The only fields this file assigns are pendingText and lastHealTick, in
 * DrawHud. DrawWorld and DrawHud only issue SpriteBatch Draw calls, so the caller must have begun
 * the batch.
 */
using System.Collections.Generic;
using mW = System.MathF;

namespace Boss
{
    internal static partial class BossAttacks
    {
        /// <summary>
        /// Draws in a fixed order, and later draws land on top: hazards, flakes, motes and marked
        /// cells first, then the boss-dependent pattern markers, orbs, pillars and pending waves.
        /// Everything drawn before the A() null check still shows when A() returns null.
        /// </summary>
        public static void DrawWorld(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            global::Gameplay.MainGame game = global::Gameplay.MainGame.Instance();
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = game.pixelTexture2?.A();
            // Every shape here is made of tinted squares of this texture, so without it nothing
            // can be drawn and the method exits at once.
            if (pixel is null)
            {
                return;
            }

            float time = (float)game.Elapsed().TotalSeconds;
            // Shared breathing factor that every blinking marker below multiplies into its alpha.
            // It oscillates around 0.65 with amplitude SlowFactor at 9 rad/s, a period of about
            // 0.7 s. At a zero crossing of the sine it equals exactly 0.65.
            float pulse = 0.65f + SlowFactor * mW.Sin(time * 9f);

            // Each spark gets a fixed 300-unit outer ring and an inner rim ring that shrinks as
            // spark.Life grows. Locked sparks swap to FlashColor and white so they stand out.
            foreach (Spark spark in hazards)
            {
                // Fades with age and never drops below a quarter. Life 0 gives 1, Life 1.0 gives
                // 0.6, and any Life of 1.35 or more gives the 0.25 floor.
                float fade = Microsoft.Xna.Framework.MathHelper.Clamp(1.6f - spark.Life, 0.25f, 1f);
                Microsoft.Xna.Framework.Color ringColor = spark.IsLocked ? FlashColor : AccentColor;
                Microsoft.Xna.Framework.Color rimColor = spark.IsLocked ? Microsoft.Xna.Framework.Color.White : MainColor;
                DrawRing(spriteBatch, pixel, spark.Position, 300f, ringColor * (0.55f * fade * pulse), 5);
                // The rim radius is 300 times (1 - Life/1.6), but never under 0.08 of 300. Life
                // 0.8 gives 150, and Life 1.6 or more gives 300 * 0.08 = 24, so the rim never
                // collapses to a point.
                DrawRing(spriteBatch, pixel, spark.Position,
                  300f * (spark.Life <= 1.6f ? System.Math.Max(0.08f, 1f - spark.Life / 1.6f) : 0.08f),
                  rimColor * (HalfwayMark * fade), 4);
            }

            foreach (Flake flake in flakes)
            {
                // Same floor-and-ceiling fade as the sparks, with flake.Size as the age input and
                // a 0.3 floor.
                float fade = Microsoft.Xna.Framework.MathHelper.Clamp(ChargeTime - flake.Size, 0.3f, 1f);
                // Rings grow with flake.Frame. Frame 1 gives an outer radius of 370 and an inner
                // ring of 0.4 * 370 = 148.
                float radius = 150f + flake.Frame * 220f;
                DrawRing(spriteBatch, pixel, flake.Position, radius, MainColor * (0.55f * fade * pulse), 5);
                DrawRing(spriteBatch, pixel, flake.Position, radius * 0.4f, AccentColor * (0.6f * fade), 4);
            }

            foreach (Mote mote in EmberSpots)
            {
                // Brightness 0.5 gives a fade of 0.8. Brightness at or above 1.05 holds the fade
                // at 0.25.
                float fade = Microsoft.Xna.Framework.MathHelper.Clamp(1.3f - mote.Brightness, 0.25f, 1f);
                DrawRing(spriteBatch, pixel, mote.Position, MinChaseDistance, FlashColor * (0.55f * fade * pulse), 5);
                DrawRing(spriteBatch, pixel, mote.Position, 87.5f, Microsoft.Xna.Framework.Color.White * (0.5f * fade), 3);
            }

            // cellDensity maps tile coordinates to a density value. Each entry is drawn as an X
            // centred on its tile.
            if (cellDensity.Count > 0)
            {
                float tileSize = game.tileMap.B();
                foreach (System.Collections.Generic.KeyValuePair<Microsoft.Xna.Framework.Point, float> cell in cellDensity)
                {
                    // Adding 0.5 before scaling puts the mark at the tile centre rather than its
                    // top-left corner.
                    Microsoft.Xna.Framework.Vector2 center = new Microsoft.Xna.Framework.Vector2((cell.Key.X + 0.5f) * tileSize,
                        (cell.Key.Y + 0.5f) * tileSize);
                    // Values ramp visibility linearly up to 0.8, then hold. A value of 0.4 gives
                    // reveal 0.5 and an alpha factor of 0.3 * 0.5 = 0.15.
                    float reveal = cell.Value < 0.8f ? cell.Value / 0.8f : 1f;
                    Microsoft.Xna.Framework.Color markColor = num * (0.3f * reveal);
                    // With half = 0.4 * tileSize, the two diagonals span 80% of the tile, leaving
                    // a margin so neighbouring marks don't touch.
                    float half = tileSize * 0.4f;
                    DrawBeam(spriteBatch, pixel, center + new Microsoft.Xna.Framework.Vector2(-half, -half),
                      center + new Microsoft.Xna.Framework.Vector2(half, half), markColor, 3);
                    DrawBeam(spriteBatch, pixel, center + new Microsoft.Xna.Framework.Vector2(-half, half),
                      center + new Microsoft.Xna.Framework.Vector2(half, -half), markColor, 3);
                }
            }

            // Every marker below is anchored on A() or tied to its attack, so the rest is skipped
            // when it is null. The shared lists drawn above still appear.
            if (A() is null)
            {
                return;
            }

            // Most blocks below draw only when attackMode is Layer.MiddleAlt and currentPattern
            // selects a specific pattern. Each pattern block is independent of the others, so at
            // most the one matching currentPattern adds its markers.
            bool isDashing = attackMode == Layer.MiddleAlt;

            if (isDashing && currentPattern == Tile.Dirt)
            {
                // Before PulseScale seconds the three arms are thin pulsing warnings. After that
                // they turn into a wide beam with a brighter 11-pixel core drawn over it.
                bool charging = ElapsedTime < PulseScale;
                for (int arm = 0; arm < 3; arm++)
                {
                    // The arms sit 120 degrees apart and rotate together with OrbitAngle. Each one
                    // runs from 300 units outside A().kzu to the arena radius.
                    float angle = OrbitAngle + Microsoft.Xna.Framework.MathHelper.TwoPi * arm / 3f;
                    Microsoft.Xna.Framework.Vector2 direction = new Microsoft.Xna.Framework.Vector2(mW.Cos(angle), mW.Sin(angle));
                    Microsoft.Xna.Framework.Vector2 start = A().kzu + direction * 300f;
                    Microsoft.Xna.Framework.Vector2 end = A().kzu + direction * GetArenaRadius();
                    if (charging)
                    {
                        DrawBeam(spriteBatch, pixel, start, end, LightColor * (0.3f * pulse), 8);
                    }
                    else
                    {
                        DrawBeam(spriteBatch, pixel, start, end, AccentColor * 0.45f, 30);
                        DrawBeam(spriteBatch, pixel, start, end,
                          Microsoft.Xna.Framework.Color.Lerp(LightColor, Microsoft.Xna.Framework.Color.White, 0.6f) * 0.95f, 11);
                    }
                }
            }

            if (isDashing && currentPattern == Tile.DirtDark && ElapsedTime < OrbitUnlockTime)
            {
                // Shows the dash path from the boss to its landing point, plus a 220-unit ring at
                // the end. It draws only until OrbitUnlockTime.
                Microsoft.Xna.Framework.Vector2 chargeEnd = A().kzu + chargeDirection * chargeDistance;
                DrawBeam(spriteBatch, pixel, A().kzu, chargeEnd, MainColor * (0.5f * pulse), 22);
                DrawRing(spriteBatch, pixel, chargeEnd, 220f, MainColor * (0.6f * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.ClayDark)
            {
                // Lane markers repeat every 220 units outward along five directions from
                // rowOffsets until they pass the map size from tileMap.Q().
                float mapSize = game.tileMap.Q();
                bool warming = ElapsedTime < 1.25f;
                // During the first 1.25 s the markers start 300 units out. After that they start
                // at accumulator, so the nearest marker advances as accumulator grows. For
                // example, accumulator 740 places markers at 740, 960, 1180 and so on.
                float startDistance = warming ? 300f : accumulator;
                for (int lane = 0; lane < 5; lane++)
                {
                    Microsoft.Xna.Framework.Vector2 laneDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(rowOffsets[lane]),
                        mW.Sin(rowOffsets[lane]));
                    for (float distance = startDistance; distance < mapSize; distance += 220f)
                    {
                        Microsoft.Xna.Framework.Vector2 screen = ToScreen(arenaCenter + laneDirection * distance);
                        // The flattened rectangle is size by size/2, centred on the point. When
                        // pulse is 0.65 the size is 10 + 2 = 12, so the marker is 12x6 with its
                        // corner at (x-6, y-3).
                        int size = 10 + (int)(4f * pulse);
                        spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)screen.X - size / 2, (int)screen.Y - size / 4, size, size / 2),
                                AccentColor * (warming ? 0.55f * pulse : SlowFactor));
                    }
                }
            }

            if (isDashing && currentPattern == Tile.Grass && !BurstFired)
            {
                // A shockwave ring of ShockwaveRadius around LastAnchor, plus an inner 180-unit
                // ring. Both stay up until BurstFired is set.
                DrawRing(spriteBatch, pixel, LastAnchor, ShockwaveRadius, MainColor * (0.6f * pulse), 5);
                DrawRing(spriteBatch, pixel, LastAnchor, 180f, AccentColor * (HalfwayMark * pulse), 4);
            }

            // The cone is aimed along ntn. A zero ntn has no direction, so nothing is drawn until
            // it is set.
            if (isDashing && (currentPattern == Tile.Ice || currentPattern == Tile.Ember) && ntn != Microsoft.Xna.Framework.Vector2.Zero)
            {
                bool firing = ElapsedTime >= PulseScale;
                Microsoft.Xna.Framework.Color beamColor = currentPattern == Tile.Ember ? FlashColor : MainColor;
                float beamAngle = mW.Atan2(ntn.Y, ntn.X);
                Microsoft.Xna.Framework.Color edgeColor = firing ? beamColor * HalfwayMark : beamColor * (SlowFactor * pulse);
                // side takes only -1 and +1, giving the two cone edges at 0.5 rad either side of
                // the aim, from 400 to 2300 units out. The edges thicken from 8 to 14 pixels once
                // firing.
                for (int side = -1; side <= 1; side += 2)
                {
                    float edgeAngle = beamAngle + side * 0.5f;
                    Microsoft.Xna.Framework.Vector2 edgeDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(edgeAngle), mW.Sin(edgeAngle));
                    DrawBeam(spriteBatch, pixel, A().kzu + edgeDirection * 400f, A().kzu + edgeDirection * 2300f, edgeColor, firing ? 14 : 8);
                }

                // Dots trace the cone's far arc at 2300 units in steps of 0.125 rad from -0.5 to
                // 0.5. Both ends are included, giving 9 dots; 0.125 is exact in binary, so the
                // float loop does not drift past 0.5.
                for (float offset = -0.5f; offset <= 0.5f; offset += 0.125f)
                {
                    Microsoft.Xna.Framework.Vector2 arcDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(beamAngle + offset), mW.Sin(beamAngle + offset));
                    Microsoft.Xna.Framework.Vector2 arcPoint = ToScreen(A().kzu + arcDirection * 2300f);
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)arcPoint.X - 5, (int)arcPoint.Y - 3, 10, 6), edgeColor);
                }
            }

            if (isDashing && currentPattern == Tile.SnowDark && ElapsedTime < 1.1999999f)
            {
                // The target ring brightens and thickens once 0.63 s have passed. The whole marker
                // disappears at about 1.2 s.
                bool armed = ElapsedTime >= 0.63f;
                Microsoft.Xna.Framework.Color markColor = armed ? LightColor * (0.8f * pulse) : LightColor * SlowFactor;
                DrawRing(spriteBatch, pixel, ntx, 280f, markColor, armed ? 6 : 4);
                DrawBeam(spriteBatch, pixel, A().kzu, ntx, MainColor * (0.4f * pulse), 8);
            }

            // Pulsing ring of LargeRadius around the boss, shown only before ShockThreshold
            // seconds.
            if (isDashing && currentPattern == Tile.Rock && ElapsedTime < ShockThreshold)
            {
                DrawRing(spriteBatch, pixel, A().kzu, LargeRadius, MainColor * (0.5f * pulse), 5);
            }

            if (isDashing && currentPattern == Tile.Moss && ElapsedTime < SlamThreshold)
            {
                // Same arm-then-expire pattern as above, with 0.6 s as the arming point and
                // SlamThreshold as the end. The ring marks safeZone, and a thinner line joins it
                // to the boss.
                bool armed = ElapsedTime >= 0.6f;
                Microsoft.Xna.Framework.Color markColor = armed ? num * (0.8f * pulse) : num * SlowFactor;
                DrawRing(spriteBatch, pixel, safeZone, 300f, markColor, armed ? 6 : 4);
                DrawBeam(spriteBatch, pixel, A().kzu, safeZone, num * (0.4f * pulse), 6);
            }

            if (isDashing && currentPattern == Tile.MossDark && !nuo)
            {
                // Line from the boss along windDirection, scaled by ab, with a ring at the far
                // end. It is shown until nuo becomes true.
                Microsoft.Xna.Framework.Vector2 windEnd = A().kzu + windDirection * ab;
                DrawBeam(spriteBatch, pixel, A().kzu, windEnd, FlashColor * (0.5f * pulse), 18);
                DrawRing(spriteBatch, pixel, windEnd, 200f, FlashColor * (0.6f * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.Reed)
            {
                // For the first 1.3 s each of the nus rows is a thin pulsing warning from
                // rowPositions to rowVelocities. After that it becomes a 26-pixel beam with a
                // white core.
                bool warning = ElapsedTime < 1.3f;
                for (int row = 0; row < nus; row++)
                {
                    if (warning)
                    {
                        DrawBeam(spriteBatch, pixel, rowPositions[row], rowVelocities[row], FlashColor * (SlowFactor * pulse), 8);
                    }
                    else
                    {
                        DrawBeam(spriteBatch, pixel, rowPositions[row], rowVelocities[row], FlashColor * 0.5f, 26);
                        DrawBeam(spriteBatch, pixel, rowPositions[row], rowVelocities[row], Microsoft.Xna.Framework.Color.White * PulseScale, 10);
                    }
                }
            }

            if (isDashing && currentPattern == Tile.ReedDark && !nux)
            {
                // A single ring of ProjectileOffset radius around pullPoint while nux is false.
                DrawRing(spriteBatch, pixel, pullPoint, ProjectileOffset, LightColor * (0.5f * pulse), 4);
            }

            // Orbs are drawn on every frame where A() is set, whatever the current pattern. Each
            // one is a flattened outer rectangle plus a white inner rectangle of half the size.
            foreach (Streak orb in orbs)
            {
                Microsoft.Xna.Framework.Vector2 orbScreen = ToScreen(orb.Start);
                int orbSize = 16 + (int)(4f * pulse);
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)orbScreen.X - orbSize / 2, (int)orbScreen.Y - orbSize / 4, orbSize, orbSize / 2),
                        mintGreen * OrbitUnlockTime);
                spriteBatch.Draw(pixel,
                        new Microsoft.Xna.Framework.Rectangle((int)orbScreen.X - orbSize / 4, (int)orbScreen.Y - orbSize / 8, orbSize / 2, orbSize / 4),
                        Microsoft.Xna.Framework.Color.White * HalfwayMark);
            }

            if (isDashing && currentPattern == Tile.Coral && nvb < 2)
            {
                // Arms at 0.525 s, switching from a dim seaFoam ring to a pulsing mintGreen one.
                // Shown while nvb is below 2.
                bool armed = ElapsedTime >= 0.525f;
                Microsoft.Xna.Framework.Color markColor = armed ? mintGreen * (OrbitUnlockTime * pulse) : seaFoam * SlowFactor;
                DrawRing(spriteBatch, pixel, nvc, BeamLength, markColor, armed ? 6 : 4);
                DrawRing(spriteBatch, pixel, nvc, 119f, markColor, 3);
            }

            if (isDashing && currentPattern == Tile.CoralDark && !nve)
            {
                // Heading line from the boss, with length am and a ring at its tip, until nve
                // becomes true.
                Microsoft.Xna.Framework.Vector2 headingEnd = A().kzu + heading * am;
                DrawBeam(spriteBatch, pixel, A().kzu, headingEnd, seaFoam * (0.5f * pulse), 18);
                DrawRing(spriteBatch, pixel, headingEnd, 200f, mintGreen * (0.6f * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.Ash)
            {
                // Before FanWidth seconds each corner path is a thin warning line. Afterwards only
                // a moving streak is drawn, and only while its progress is strictly between 0 and
                // 1.
                bool warning = ElapsedTime < FanWidth;
                for (int corner = 0; corner < nvl; corner++)
                {
                    if (warning)
                    {
                        DrawBeam(spriteBatch, pixel, cornerPoints[corner], cornerVelocities[corner], seaFoam * (SlowFactor * pulse), 8);
                    }
                    else
                    {
                        // cornerAngles holds each path's progress fraction. The head sits at that
                        // fraction between cornerPoints and cornerVelocities.
                        float progress = cornerAngles[corner];
                        if (progress > 0f && progress < 1f)
                        {
                            Microsoft.Xna.Framework.Vector2 head = Microsoft.Xna.Framework.Vector2.Lerp(cornerPoints[corner], cornerVelocities[corner], progress);
                            // The tail trails the head by 0.08 of the path, clamped at the start.
                            // Progress 0.05 puts the tail at the path start, giving a shorter
                            // streak.
                            Microsoft.Xna.Framework.Vector2 tail = Microsoft.Xna.Framework.Vector2.Lerp(cornerPoints[corner], cornerVelocities[corner],
                                System.Math.Max(0f, progress - 0.08f));
                            DrawBeam(spriteBatch, pixel, tail, head, mintGreen * PulseScale, 20);
                            DrawRing(spriteBatch, pixel, head, ProjectileOffset, seaFoam * (0.45f * pulse), 3);
                        }
                    }
                }
            }

            if (isDashing && currentPattern == Tile.AshDark && !nvs)
            {
                // Landing marker at dashEnd made of a SafeRadius ring and a 170-unit ring, shown
                // until nvs is set.
                DrawRing(spriteBatch, pixel, dashEnd, SafeRadius, mintGreen * (0.6f * pulse), 5);
                DrawRing(spriteBatch, pixel, dashEnd, 170f, seaFoam * (HalfwayMark * pulse), 4);
            }

            // This check ignores attackMode. It depends only on currentShape, so the leap ring can
            // appear outside the dashing patterns.
            if (currentShape == Shape.RoundAlt)
            {
                DrawRing(spriteBatch, pixel, leapTarget, 240f, mintGreen * (0.5f * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.Lava && ElapsedTime < 1.1999999f)
            {
                // Same 0.63 s arming and roughly 1.2 s cutoff as the earlier target ring. This one
                // marks healPoint and turns white once armed.
                bool armed = ElapsedTime >= 0.63f;
                Microsoft.Xna.Framework.Color markColor = armed ? Microsoft.Xna.Framework.Color.White * (0.8f * pulse) : FlashColor * SlowFactor;
                DrawRing(spriteBatch, pixel, healPoint, 300f, markColor, armed ? 6 : 4);
                DrawBeam(spriteBatch, pixel, A().kzu, healPoint, FlashColor * (0.4f * pulse), 8);
            }

            if (isDashing && currentPattern == Tile.Mud && ElapsedTime < ShockThreshold)
            {
                // Same as the earlier LargeRadius ring around the boss, but in FlashColor for this
                // pattern.
                DrawRing(spriteBatch, pixel, A().kzu, LargeRadius, FlashColor * (0.5f * pulse), 5);
            }

            if (isDashing && currentPattern == Tile.MudDark && !BurstFired)
            {
                // Same shockwave marker as the earlier anchor ring, recoloured, and also hidden
                // once BurstFired is set.
                DrawRing(spriteBatch, pixel, LastAnchor, ShockwaveRadius, FlashColor * (0.6f * pulse), 5);
                DrawRing(spriteBatch, pixel, LastAnchor, 180f, Microsoft.Xna.Framework.Color.White * (HalfwayMark * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.PineDark && !nvy)
            {
                // Pull line from the boss along gravity, scaled by ay, with a ring at the end,
                // until nvy becomes true.
                Microsoft.Xna.Framework.Vector2 pullEnd = A().kzu + gravity * ay;
                DrawBeam(spriteBatch, pixel, A().kzu, pullEnd, MainColor * (0.5f * pulse), 26);
                DrawRing(spriteBatch, pixel, pullEnd, ProjectileOffset, AccentColor * (0.6f * pulse), 5);
            }

            if (isDashing && currentPattern == Tile.Oak && !BurstFired)
            {
                // Arms after about 1.725 s. The outer ring then thickens from 4 to 7 pixels and
                // changes colour.
                bool armed = ElapsedTime >= 1.7249999f;
                Microsoft.Xna.Framework.Color markColor = armed ? AccentColor * (OrbitUnlockTime * pulse) : MainColor * 0.4f;
                DrawRing(spriteBatch, pixel, LastAnchor, ImplosionRadius, markColor, armed ? 7 : 4);
                DrawRing(spriteBatch, pixel, LastAnchor, 184f, markColor, 4);
            }

            if (isDashing && currentPattern == Tile.Birch && ElapsedTime < SlamThreshold)
            {
                // Target ring at ImplosionCenter that arms at 0.6 s and disappears at
                // SlamThreshold, with a line back to the boss.
                bool armed = ElapsedTime >= 0.6f;
                Microsoft.Xna.Framework.Color markColor = armed ? AccentColor * (OrbitUnlockTime * pulse) : LightColor * 0.4f;
                DrawRing(spriteBatch, pixel, ImplosionCenter, 330f, markColor, armed ? 6 : 4);
                DrawBeam(spriteBatch, pixel, A().kzu, ImplosionCenter, LightColor * (0.45f * pulse), 10);
            }

            // Keyed only on phaseState, not on attackMode, so this dash-target marker can show in
            // any attack mode.
            if (phaseState == Mood.CalmAlt)
            {
                DrawRing(spriteBatch, pixel, DashTarget, ProjectileOffset, DarkColor * (0.55f * pulse), 4);
                DrawRing(spriteBatch, pixel, DashTarget, 110f, LightColor * (0.6f * pulse), 3);
            }

            if (isDashing && currentPattern == Tile.FernDark)
            {
                // A single rotating spoke, where the three-arm block uses three. It starts at
                // MinChaseDistance rather than 300 and switches to the firing look at
                // OrbitUnlockTime.
                Microsoft.Xna.Framework.Vector2 spinDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(OrbitAngle), mW.Sin(OrbitAngle));
                Microsoft.Xna.Framework.Vector2 spinStart = A().kzu + spinDirection * MinChaseDistance;
                Microsoft.Xna.Framework.Vector2 spinEnd = A().kzu + spinDirection * GetArenaRadius();
                if (ElapsedTime < OrbitUnlockTime)
                {
                    DrawBeam(spriteBatch, pixel, spinStart, spinEnd, AccentColor * (0.3f * pulse), 8);
                }
                else
                {
                    DrawBeam(spriteBatch, pixel, spinStart, spinEnd, AccentColor * 0.5f, 30);
                    DrawBeam(spriteBatch, pixel, spinStart, spinEnd,
                      Microsoft.Xna.Framework.Color.Lerp(AccentColor, Microsoft.Xna.Framework.Color.White, 0.65f) * 0.95f, 11);
                }
            }

            // Drawn only in charge phase 1 and only before the charge fires. Once ElapsedTime
            // reaches ArcSweep, both rings switch to the pulsing white look.
            if (isDashing && currentPattern == Tile.Vine && ChargePhase == 1 && !ChargeFired)
            {
                bool armed = ElapsedTime >= ArcSweep;
                Microsoft.Xna.Framework.Color markColor = armed ? Microsoft.Xna.Framework.Color.White * (OrbitUnlockTime * pulse) : FlashColor * 0.4f;
                DrawRing(spriteBatch, pixel, ChargeCenter, HitRadius, markColor, armed ? 6 : 4);
                DrawRing(spriteBatch, pixel, ChargeCenter, 112f, markColor, 3);
            }

            if (isDashing && currentPattern == Tile.WillowDark && ElapsedTime < 1.3f)
            {
                // Arms at 0.69 s and disappears at 1.3 s.
                bool armed = ElapsedTime >= 0.69f;
                Microsoft.Xna.Framework.Color markColor = armed ? LightColor * (OrbitUnlockTime * pulse) : LightColor * SlowFactor;
                DrawRing(spriteBatch, pixel, SlamCenter, 330f, markColor, armed ? 6 : 4);
                DrawBeam(spriteBatch, pixel, A().kzu, SlamCenter, DarkColor * (0.4f * pulse), 8);
            }

            if (isDashing && currentPattern == Tile.Maple && burstCount == 2)
            {
                // The dash line reuses chargeDirection and chargeDistance like the earlier dash
                // marker, but is shown only while burstCount is exactly 2.
                Microsoft.Xna.Framework.Vector2 chargeEnd = A().kzu + chargeDirection * chargeDistance;
                DrawBeam(spriteBatch, pixel, A().kzu, chargeEnd, AccentColor * (0.5f * pulse), 24);
                DrawRing(spriteBatch, pixel, chargeEnd, 240f, LightColor * (0.6f * pulse), 4);
            }

            if (isDashing && currentPattern == Tile.MapleDark)
            {
                // The ring grows from 640 to 710 units once chainCount reaches 2.
                DrawRing(spriteBatch, pixel, A().kzu, chainCount >= 2 ? 710f : 640f, AccentColor * (0.4f * pulse), 4);
            }

            // Pillars show while PillarTimer is positive. Their alpha fades linearly as the timer
            // runs down relative to ArcSpread and is clamped to [0,1].
            if (PillarTimer > 0f)
            {
                float pillarRadius = GetPillarRadius();
                float strength = Microsoft.Xna.Framework.MathHelper.Clamp(PillarTimer / ArcSpread, 0f, 1f);
                DrawRing(spriteBatch, pixel, A().kzu, pillarRadius, DarkColor * (0.3f * strength), 3);
                // Draws a fixed 10 pillars placed by GetPillarPoint on one shared radius. Each is
                // a flattened rectangle with a white core.
                for (int pillar = 0; pillar < 10; pillar++)
                {
                    Microsoft.Xna.Framework.Vector2 pillarScreen = ToScreen(GetPillarPoint(pillar, pillarRadius));
                    int pillarSize = 24 + (int)(6f * pulse);
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)pillarScreen.X - pillarSize / 2, (int)pillarScreen.Y - pillarSize / 4, pillarSize, pillarSize / 2),
                            DarkColor * (PulseScale * strength));
                    spriteBatch.Draw(pixel,
                            new Microsoft.Xna.Framework.Rectangle((int)pillarScreen.X - pillarSize / 4, (int)pillarScreen.Y - pillarSize / 8, pillarSize / 2, pillarSize / 4),
                            Microsoft.Xna.Framework.Color.White * (ShockThreshold * strength));
                }
            }

            foreach (Puff wave in PendingWaves)
            {
                Microsoft.Xna.Framework.Vector2 waveScreen = ToScreen(wave.Position);
                // Wave visibility scales with wave.Radius up to 2.4. A radius of 1.2 gives
                // strength 0.5.
                float strength = Microsoft.Xna.Framework.MathHelper.Clamp(wave.Radius / 2.4f, 0f, 1f);
                int waveSize = (int)(90f * (HalfwayMark + 0.3f * pulse));
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle((int)waveScreen.X - waveSize / 2, (int)waveScreen.Y - waveSize / 4, waveSize, waveSize / 2),
                        MainColor * (0.28f * strength));
                spriteBatch.Draw(pixel,
                        new Microsoft.Xna.Framework.Rectangle((int)waveScreen.X - waveSize / 4, (int)waveScreen.Y - waveSize / 8, waveSize / 2, waveSize / 4),
                        Microsoft.Xna.Framework.Color.White * (0.18f * strength));
            }
        }

        /// <summary>
        /// Draws nothing unless a() is true, the game mode is m.A, and both the pixel texture and
        /// the font exist.
        /// </summary>
        public static void DrawHud(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (!a())
            {
                return;
            }

            global::Gameplay.MainGame game = global::Gameplay.MainGame.Instance();
            if (game.Mode != global::Gameplay.m.A)
            {
                return;
            }

            Microsoft.Xna.Framework.Graphics.Texture2D pixel = game.pixelTexture2?.A();
            Microsoft.Xna.Framework.Graphics.SpriteFont font = game.Font;
            if (pixel is null || font is null)
            {
                return;
            }

            // The bar takes 46% of the screen width, capped at 900 pixels, and is centred
            // horizontally 96 pixels from the top. At a width of 1920 the bar is 883 pixels wide
            // with its left edge at 518.
            int width = System.Math.Min((int)(game.ScreenWidth * 0.46f), 900);
            int height = 26, left = (game.ScreenWidth - width) / 2, top = 96;

            string title = bossNamePrefix;
            float titleScale = 0.95f;
            Microsoft.Xna.Framework.Vector2 titleSize = font.MeasureString(title) * titleScale;
            // The title sits on the bar's left, above it with a 4-pixel gap, and turns AccentColor
            // while enraged.
            DrawShadowedText(spriteBatch, font, title, new Microsoft.Xna.Framework.Vector2(left, top - titleSize.Y - 4f),
              IsEnraged ? AccentColor : new Microsoft.Xna.Framework.Color(255, 200, 120), titleScale);

            float footerScale = 0.8f;
            Microsoft.Xna.Framework.Vector2 footerSize = font.MeasureString(footerText) * footerScale;
            // The footer is right-aligned to the bar's right edge by subtracting its measured
            // width.
            DrawShadowedText(spriteBatch, font, footerText, new Microsoft.Xna.Framework.Vector2(left + width - footerSize.X, top - footerSize.Y - 6f),
              new Microsoft.Xna.Framework.Color(120, 205, 255), footerScale);

            // A black drop shadow offset 3 pixels down and right is drawn first, so the dark
            // background covers all but its bottom and right edges.
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left + 3, top + 3, width, height),
                    Microsoft.Xna.Framework.Color.Black * 0.4f);
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left, top, width, height), new Microsoft.Xna.Framework.Color(20, 10, 14));

            // Current value divided by maximum, computed in double and clamped to [0,1]. A maximum
            // of 0 or less shows an empty bar instead of dividing by zero. For example, 750 out of
            // 1000 on an 883-pixel bar gives a fill width of 662.
            float fill = A().lac > 0L
                ? Microsoft.Xna.Framework.MathHelper.Clamp((float)((double)A().A() / A().lac), 0f, 1f)
                : 0f;
            int fillWidth = (int)(width * fill);

            // Splits the filled width into 12 colour bands that shade from AccentColor to
            // MainColor. Each band's edges come from the same integer formula, so adjacent bands
            // meet exactly and together cover fillWidth with no gaps. With fillWidth 100 the bands
            // start at 0, 8, 16, 25 and so on.
            for (int segment = 0; segment < 12; segment++)
            {
                int segmentStart = fillWidth * segment / 12;
                int segmentWidth = (fillWidth * (segment + 1) / 12) - segmentStart;
                // Bands can round to zero width when the fill is small, and those are skipped.
                if (segmentWidth > 0)
                {
                    spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left + segmentStart, top, segmentWidth, height),
                            Microsoft.Xna.Framework.Color.Lerp(AccentColor, MainColor, segment / 11f));
                }
            }

            // A 3-pixel highlight strip along the top of the filled part only.
            spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left, top, fillWidth, 3), Microsoft.Xna.Framework.Color.White * 0.3f);
            // Below a quarter of the bar, but not when empty, the fill flickers with a white
            // overlay. Its alpha swings between 0 and 0.24 at 10 rad/s.
            if (fill < 0.25f && fill > 0f)
            {
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left, top, fillWidth, height),
                        Microsoft.Xna.Framework.Color.White * (0.12f + (0.12f * mW.Sin((float)game.Elapsed().TotalSeconds * 10f))));
            }

            // Nine 1-pixel dividers mark each tenth of the full bar width, drawn over the fill.
            for (int tick = 1; tick < 10; tick++)
            {
                spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(left + (width * tick / 10), top, 1, height),
                        Microsoft.Xna.Framework.Color.Black * SlowFactor);
            }

            // The rectangle is grown by 2 pixels on every side with a thickness of 2, so the
            // border sits just outside the bar instead of covering it.
            DrawRectBorder(spriteBatch, pixel, new Microsoft.Xna.Framework.Rectangle(left - 2, top - 2, width + 4, height + 4), 2, AccentColor * PulseScale);

            // The value label is rebuilt only when the current value differs from the one cached
            // in lastHealTick. Otherwise the cached pendingText is reused and the string is not
            // rebuilt every frame.
            if (pendingText is null || lastHealTick != A().A())
            {
                // Builds current value, a localized separator and the maximum, in that order. The
                // constructor arguments are the literal-length hint and the count of formatted
                // parts.
                System.Runtime.CompilerServices.DefaultInterpolatedStringHandler builder =
                    new System.Runtime.CompilerServices.DefaultInterpolatedStringHandler(3, 2);
                builder.AppendFormatted(A().A());
                builder.AppendLiteral(Localization.LocalizedText.Dn());
                builder.AppendFormatted(A().lac);
                pendingText = builder.ToStringAndClear();
                lastHealTick = A().A();
            }

            float valueScale = 0.72f;
            Microsoft.Xna.Framework.Vector2 valueSize = font.MeasureString(pendingText) * valueScale;
            // Centres the label both ways inside the bar using its scaled measured size.
            DrawShadowedText(spriteBatch, font, pendingText, new Microsoft.Xna.Framework.Vector2(left + ((width - valueSize.X) / 2f), top + ((height - valueSize.Y) / 2f)),
              Microsoft.Xna.Framework.Color.White, valueScale);
            // Shown only while bannerTime is positive and a banner text exists. The localized
            // prefix and suffix wrap the text, which is centred 8 pixels below the bar.
            if (bannerTime > 0f && bannerText is not null)
            {
                float bannerScale = OrbitUnlockTime;
                string banner = Localization.LocalizedText.aQo() + bannerText + Localization.LocalizedText.aQP();
                Microsoft.Xna.Framework.Vector2 bannerSize = font.MeasureString(banner) * bannerScale;
                // Blink factor oscillating around HalfwayMark with amplitude 0.3 at 12 rad/s,
                // applied to the banner colour.
                float blink = HalfwayMark + (0.3f * mW.Sin((float)game.Elapsed().TotalSeconds * 12f));
                DrawShadowedText(spriteBatch, font, banner,
                  new Microsoft.Xna.Framework.Vector2(left + ((width - bannerSize.X) / 2f), (float)(top + height + 8)), bannerColor * blink, bannerScale);
            }
        }

        /// <summary>
        /// Adds lights for the shared hazard lists first, then returns early if A() is null, then
        /// adds the boss glow and the pattern-specific lights. The list lights therefore still
        /// appear without A().
        /// </summary>
        public static void DrawLights(global::Game.LightLayer lights)
        {
            if (hazards.Count > 0)
            {
                foreach (Spark spark in hazards)
                {
                    lights.AddLight(spark.Position, 500f, AccentColor, HalfwayMark);
                }
            }

            if (cellWeights.Count > 0)
            {
                float tileSize = global::Gameplay.MainGame.Instance().tileMap.B();
                // Caps light count by sampling every step-th cell. With 30 cells the step is 2,
                // giving 15 lights; with 14 or fewer cells every cell gets a light.
                int step = System.Math.Max(1, cellWeights.Count / 14);
                int index = 0;
                foreach (System.Collections.Generic.KeyValuePair<Microsoft.Xna.Framework.Point, float> cell in cellWeights)
                {
                    // index is incremented on every cell, so the sampling stride holds across the
                    // whole enumeration.
                    if (index++ % step == 0)
                    {
                        lights.AddLight(new Microsoft.Xna.Framework.Vector2((cell.Key.X + 0.5f) * tileSize, (cell.Key.Y + 0.5f) * tileSize),
                            SafeRadius, MainColor, 0.6f);
                    }
                }
            }

            foreach (Flake flake in flakes)
            {
                lights.AddLight(flake.Position, ShockwaveRadius, AccentColor, 0.55f);
            }

            foreach (Puff wave in PendingWaves)
            {
                // Intensity uses the same radius/2.4 ramp as the drawn wave, so light and sprite
                // fade together.
                lights.AddLight(wave.Position, HitRadius, MainColor,
                    0.55f * Microsoft.Xna.Framework.MathHelper.Clamp(wave.Radius / 2.4f, 0f, 1f));
            }

            foreach (Drop burst in PendingBursts)
            {
                // Bursts with Age 0 or less add no light. Otherwise four lights sit at right
                // angles, pushed outward by Age, so they spread apart as the burst ages.
                if (!(burst.Age <= 0f))
                {
                    for (int spoke = 0; spoke < 4; spoke++)
                    {
                        float spokeAngle = Microsoft.Xna.Framework.MathHelper.TwoPi * spoke / 4f;
                        lights.AddLight(burst.Position + new Microsoft.Xna.Framework.Vector2(mW.Cos(spokeAngle), mW.Sin(spokeAngle)) * burst.Age,
                            ShockwaveRadius, MainColor, 0.5f);
                    }
                }
            }

            foreach (Mote mote in EmberSpots)
            {
                lights.AddLight(mote.Position, SafeRadius, FlashColor, 0.55f);
            }

            if (orbs.Count > 0)
            {
                // Same sampling idea as the cells, with a divisor of 8. With 20 orbs the step is
                // 2, lighting orbs 0, 2, ... 18 for 10 lights.
                int orbStep = System.Math.Max(1, orbs.Count / 8);
                for (int orb = 0; orb < orbs.Count; orb += orbStep)
                {
                    lights.AddLight(orbs[orb].Start, ProjectileOffset, mintGreen, 0.55f);
                }
            }

            if (A() is null)
            {
                return;
            }

            // Enraged always wins. Otherwise bossKind picks the colour, and any kind not listed
            // falls through to a default warm orange.
            Microsoft.Xna.Framework.Color glowColor = IsEnraged ? AccentColor
                : bossKind == Quality.Medium ? LightColor
                : bossKind == Quality.MediumAlt ? mintGreen
                : bossKind == Quality.High ? FlashColor
                : bossKind == Quality.HighAlt ? new Microsoft.Xna.Framework.Color(255, 70, 45)
                : bossKind == Quality.Ultra ? DarkColor
                : new Microsoft.Xna.Framework.Color(255, 120, 80);
            // For two of the kinds, intensity follows A().lkl clamped to [0.1, 1], so the glow
            // dims but never goes out. The other kinds use the full OrbitUnlockTime value.
            float glowIntensity = OrbitUnlockTime * (bossKind == Quality.MediumAlt || bossKind == Quality.Ultra
                ? Microsoft.Xna.Framework.MathHelper.Clamp(A().lkl, 0.1f, 1f)
                : 1f);
            // A positive af overrides the radius to 1700 regardless of kind.
            float glowRadius = af > 0f ? 1700f : bossKind == Quality.HighAlt ? 1600f : 1300f;
            lights.AddLight(A().kzu, glowRadius, glowColor, glowIntensity);

            if (PillarTimer > 0f)
            {
                float pillarRadius = GetPillarRadius();
                // Lights only even-indexed pillars, 5 of the 10 drawn in DrawWorld.
                for (int pillar = 0; pillar < 10; pillar += 2)
                {
                    lights.AddLight(GetPillarPoint(pillar, pillarRadius), ProjectileOffset, DarkColor, 0.55f);
                }
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.FernDark && ElapsedTime >= OrbitUnlockTime)
            {
                Microsoft.Xna.Framework.Vector2 spinDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(OrbitAngle), mW.Sin(OrbitAngle));
                // Lights are placed along the spinning spoke every 700 units starting at 500,
                // matching the beam drawn once it fires.
                for (float distance = 500f; distance < GetArenaRadius(); distance += 700f)
                {
                    lights.AddLight(A().kzu + spinDirection * distance, SafeRadius, AccentColor, 0.65f);
                }
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Vine && ChargePhase == 1 && !ChargeFired)
            {
                lights.AddLight(ChargeCenter, 560f, FlashColor, HalfwayMark);
            }

            // A wide light centred on the boss during the first 8 seconds of this pattern, which
            // has no world marker in DrawWorld.
            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Cedar && ElapsedTime < 8f)
            {
                lights.AddLight(A().kzu, 2000f, LightColor, PulseScale);
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Coral && nvb < 2)
            {
                lights.AddLight(nvc, 620f, mintGreen, HalfwayMark);
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Reed)
            {
                bool firing = ElapsedTime >= 1.3f;
                for (int row = 0; row < nus; row++)
                {
                    for (int step = 1; step <= 3; step++)
                    {
                        // Three lights per row at quarter points along the line, excluding both
                        // ends. They brighten to 0.8 once the 1.3 s warning ends, matching the
                        // beam change in DrawWorld.
                        lights.AddLight(Microsoft.Xna.Framework.Vector2.Lerp(rowPositions[row], rowVelocities[row], step / 4f),
                            ShockwaveRadius, FlashColor, firing ? 0.8f : SlowFactor);
                    }
                }
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Dirt && ElapsedTime >= PulseScale)
            {
                for (int arm = 0; arm < 3; arm++)
                {
                    float armAngle = OrbitAngle + Microsoft.Xna.Framework.MathHelper.TwoPi * arm / 3f;
                    Microsoft.Xna.Framework.Vector2 armDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(armAngle), mW.Sin(armAngle));
                    // Lights along each of the three rotating arms every 700 units from 600 out,
                    // only after the arms start firing.
                    for (float distance = 600f; distance < GetArenaRadius(); distance += 700f)
                    {
                        lights.AddLight(A().kzu + armDirection * distance, SafeRadius, LightColor, 0.6f);
                    }
                }
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.ClayDark && ElapsedTime >= 1.25f)
            {
                for (int lane = 0; lane < 5; lane++)
                {
                    Microsoft.Xna.Framework.Vector2 laneDirection = new Microsoft.Xna.Framework.Vector2(mW.Cos(rowOffsets[lane]), mW.Sin(rowOffsets[lane]));
                    // One light per lane at the current accumulator distance, which is the nearest
                    // marker drawn for that lane once the 1.25 s warm-up is over.
                    lights.AddLight(arenaCenter + laneDirection * accumulator, 520f, MainColor, 0.8f);
                }
            }

            if (attackMode == Layer.MiddleAlt && currentPattern == Tile.Ice && ElapsedTime >= PulseScale && ntn != Microsoft.Xna.Framework.Vector2.Zero)
            {
                // Lights down the middle of the cone at 500, 1100 and 1700 units. The next step,
                // 2300, fails the strict less-than test.
                for (float distance = 500f; distance < 2300f; distance += 600f)
                {
                    lights.AddLight(A().kzu + ntn * distance, ImplosionRadius, MainColor, ShockThreshold);
                }
            }
        }

        /// <summary>
        /// Draws a dotted circle of 44 square dots, one every 2π/44 radians, each size pixels wide
        /// and centred on its point. The radius is applied before ToScreen, so it is in the
        /// same units as center. A radius of 0 stacks all 44 dots on one spot.
        /// </summary>
        private static void DrawRing(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D texture,
            Microsoft.Xna.Framework.Vector2 center, float radius, Microsoft.Xna.Framework.Color color, int size)
        {
            for (int point = 0; point < 44; point++)
            {
                float angle = Microsoft.Xna.Framework.MathHelper.TwoPi * point / 44f;
                Microsoft.Xna.Framework.Vector2 screen = ToScreen(center + new Microsoft.Xna.Framework.Vector2(mW.Cos(angle), mW.Sin(angle)) * radius);
                // Integer halving means odd sizes centre exactly. With size 5 the square spans x-2
                // to x+2.
                spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle((int)screen.X - size / 2, (int)screen.Y - size / 2, size, size), color);
            }
        }

        /// <summary>
        /// Draws a line as steps+1 evenly spaced squares from start to end inclusive, about one
        /// every ArcMinRadius world units. There are never fewer than 3 squares, so even a
        /// zero-length beam draws three overlapping dots at the point.
        /// </summary>
        private static void DrawBeam(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D texture,
            Microsoft.Xna.Framework.Vector2 start, Microsoft.Xna.Framework.Vector2 end, Microsoft.Xna.Framework.Color color, int size)
        {
            float length = Microsoft.Xna.Framework.Vector2.Distance(start, end);
            int steps = System.Math.Max(2, (int)(length / ArcMinRadius));
            for (int step = 0; step <= steps; step++)
            {
                Microsoft.Xna.Framework.Vector2 screen = ToScreen(Microsoft.Xna.Framework.Vector2.Lerp(start, end, (float)step / steps));
                spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle((int)screen.X - size / 2, (int)screen.Y - size / 2, size, size), color);
            }
        }

        private static void DrawShadowedText(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.SpriteFont font,
            string text, Microsoft.Xna.Framework.Vector2 position, Microsoft.Xna.Framework.Color color, float scale)
        {
            // The black copy is drawn first at a 1-pixel down-right offset so the coloured text
            // lands over it. Swapping the two calls would hide the text under its shadow.
            spriteBatch.DrawString(font, text, position + Microsoft.Xna.Framework.Vector2.One, Microsoft.Xna.Framework.Color.Black * 0.8f, 0f,
                Microsoft.Xna.Framework.Vector2.Zero, scale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, position, color, 0f, Microsoft.Xna.Framework.Vector2.Zero, scale,
                Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Draws four strips that all lie inside bounds. The thickness grows inward, and the
        /// corners are painted twice where strips overlap, which doubles the alpha there for
        /// translucent colours.
        /// </summary>
        private static void DrawRectBorder(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch, Microsoft.Xna.Framework.Graphics.Texture2D texture,
            Microsoft.Xna.Framework.Rectangle bounds, int thickness, Microsoft.Xna.Framework.Color color)
        {
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
            spriteBatch.Draw(texture, new Microsoft.Xna.Framework.Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
        }
    }
}
