/*
 * Builds each frame's lighting by adding light sources to the layer returned by GetLighting: map
 * lanterns, spawns, stars, actors, candles, heroes, enemies, boss effects and particles, and it
 * sometimes spawns sparkle particles. A short biome-change sequence shares biomeTimer and
 * biomeChanged. AdvanceBiomeTimer moves it forward, picks a new biome halfway through and then
 * goes idle. DrawBiomeTitle turns the same timer into a fade to black with a title, and
 * ResetState2 restarts it. DrawHealthBar also records the bottom of its HUD panel in hudBottom,
 * which GetHudBottom returns; it clears that value first, so a skipped draw leaves 0.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Boss;
using Buffers;
using Game;
using EvvaBex;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        private void DrawLighting()
        {
            LightLayer lm = GetLighting();
            int ts = tileMap.TileSize();
            float time = (float)Elapsed().TotalSeconds;
            // When IsInteractive2 is true, lightDim (0.35) scales the radius and intensity of the
            // lantern, star, actor and hero-trait lights and the candle intensity. Enemy
            // highlights only test whether it is below 1.
            float lightDim = IsInteractive2() ? 0.35f : 1f;
            for (int i = 0; i < DroppedItems.Count; i++)
            {
                DroppedItems[i].DrawAura(lm);
            }
            // The base colour depends on map readiness and flip state. An override replaces it
            // only for Ice and Desert; every other biome keeps the base colour.
            Color biomeLightColor = tileMap.IsReady() && !tileMap.IsFlipped()
                ? new Color(95, 165, 255) : new Color(255, 150, 60);
            if (tileMap.HasOverride()) biomeLightColor = tileMap.Biome switch
            {
                RoguelikeBiome.Ice => new Color(120, 190, 255),
                RoguelikeBiome.Desert => new Color(210, 120, 255),
                _ => biomeLightColor,
            };
            foreach (Point lanternTile in tileMap.Occupied())
            {
                var lightCenter = new Vector2(lanternTile.X * ts + ts / 2f, lanternTile.Y * ts + ts / 2f);
                // The seed gives each tile its own phase, so nearby lanterns do not flicker
                // together. Example: tile (2,1) gives (146 + 131) % 37 = 18.
                float seed = (lanternTile.X * 73 + lanternTile.Y * 131) % 37;
                // Each sine lies in [-1,1], so the product does too. The flicker factor stays
                // within 0.93 to 1.07 and the pulse within 0.96 to 1.04.
                float flicker = 1f + 0.07f * MathF.Sin((float)time * 6.3f + seed) * MathF.Sin((float)time * 2.7f + seed * 1.7f);
                float pulse = 1f + 0.04f * MathF.Sin((float)time * 4.1f + seed);
                // Each lantern adds a wide light tinted 18% toward white and a smaller core tinted
                // 40% toward white.
                lm.AddLight(lightCenter, 1850f * pulse * lightDim, Color.Lerp(biomeLightColor, Color.White, 0.18f), 0.97f * flicker * lightDim);
                lm.AddLight(lightCenter, 500f * pulse * lightDim, Color.Lerp(biomeLightColor, Color.White, 0.4f), flicker * lightDim);
            }
            if (IsWorldReady())
            {
                if (ProfileStore.IsHardMode() && tileMap.IsPreview())
                {
                    // The glow radii follow the boss vignette radius but never fall below 1500 and
                    // 700. Example: a vignette radius of 2000 gives 2600 and 1400, each times
                    // voidGlow (0.85 to 1.15).
                    float voidGlow = 1f + 0.15f * MathF.Sin((float)time * 1.3f);
                    float vigR = BossVignette.GetRadius();
                    lm.AddLight(tileMap.Origin2(), Math.Max(1500f, vigR * 1.3f) * voidGlow, new Color(150, 80, 255), 0.85f);
                    lm.AddLight(tileMap.Origin2(), Math.Max(700f,  vigR * 0.7f) * voidGlow, new Color(205, 160, 255), 0.9f);
                }
                // Each spawn tuple carries a tile, a stage and a strength; the loop below ignores
                // the stage.
                IReadOnlyList<(Point Tile, int Stage, float Con)> deadlyOnes = tileMap.Spawns;
                if (deadlyOnes.Count > 0)
                {
                    // Without a current biome definition a default flame profile is used.
                    // Level.Seven and Level.Nine have fixed profiles, and any other definition
                    // takes a profile by element with its colour blended toward the definition's
                    // Tint.
                    ItemDefinition bd = ProfileStore.GetCurrentBiome();
                    (Color flameColor, float threshold, float freq, float amp, float intensity) = bd == null
                        ? (new Color(255, 190, 110), -0.25f, 5.3f, 0.1f, 0.8f)
                        : bd.Id switch
                        {
                            Level.Seven => (new Color(255, 225, 140), -0.7f, 2f, 0.05f, 0.85f),
                            Level.Nine => (new Color(185, 110, 255), 0.45f, 1.1f, 0.3f, 0.9f),
                            _ => bd.Element switch
                            {
                                RoguelikeBiome.Lava => (Color.Lerp(new Color(255, 150, 60), bd.Tint, 0.35f), -0.35f, 7.5f, 0.22f, 0.85f),
                                RoguelikeBiome.Ice => (Color.Lerp(new Color(170, 215, 255), bd.Tint, 0.4f), -0.3f, 1.4f, 0.12f, 0.8f),
                                RoguelikeBiome.Water => (Color.Lerp(new Color(255, 205, 130), bd.Tint, 0.3f), -0.4f, 2.6f, 0.15f, 0.8f),
                                _ => (Color.Lerp(new Color(255, 185, 95), bd.Tint, 0.25f), -0.25f, 3.2f, 0.08f, 0.8f),
                            },
                        };
                    foreach ((Point tile, int _, float con) in deadlyOnes)
                    {
                        float phase = tile.X * 7.13f + tile.Y * 3.71f;
                        // The gate is a slow sine with a period of about 28.6 s, and a tile is
                        // unlit whenever the gate falls below threshold. A threshold of -0.25
                        // leaves a tile lit about 58% of the time; 0.45 leaves it lit about 35%.
                        float gate = MathF.Sin((float)time * 0.22f + phase);
                        if (gate < threshold) { continue; }
                        var flickerCenter = new Vector2(tile.X * ts + ts / 2f, tile.Y * ts + ts / 2f);
                        float swell = 1f + (amp * MathF.Sin((float)time * freq + phase * 2.1f));
                        // The radius grows with con relative to 0.65. Example: con 0.65 gives 170
                        // × swell, and con 1.3 gives 340 × swell.
                        lm.AddLight(flickerCenter, 170f * swell * (con / 0.65f), flameColor, intensity);
                    }
                }
                if (tileMap.IsPreview())
                {
                    Vector2 pl = tileMap.Offset2();
                    // These radii are in tiles (14.5 and 7 tile sizes), so they grow with the tile
                    // size.
                    lm.AddLight(pl, 14.5f * ts, new Color(255, 218, 170), 0.55f);
                    lm.AddLight(pl, 7f    * ts, new Color(255, 232, 195), 0.5f);
                }
                Color starColor = new Color(215, 225, 255);
                // Each decal key gets a steady bluish pair of lights; its seed, 0 to 30 for
                // non-negative coordinates, offsets the glow phase.
                foreach (Point starTile in tileMap.Decals().Keys)
                {
                    var lightCenter = new Vector2(starTile.X * ts + ts / 2f, starTile.Y * ts + ts / 2f);
                    float seed = (starTile.X * 59 + starTile.Y * 97) % 31;
                    float glow = 1f + 0.08f * MathF.Sin((float)time * 1.9f + seed);
                    lm.AddLight(lightCenter, 560f * glow * lightDim, starColor, 0.85f * lightDim);
                    lm.AddLight(lightCenter, 260f * glow * lightDim, Color.Lerp(starColor, Color.White, 0.45f), 0.9f * lightDim);
                }
                // The hero falls back to PendingHero, so the Starlight glow also shows before the
                // hero is assigned.
                Hero hero = Hero ?? PendingHero;
                if (hero != null && hero.CountTrait(ItemTrait.Starlight) > 0)
                {
                    float pulse = 1f + 0.08f * MathF.Sin((float)time * 2.3f);
                    lm.AddLight(hero.Position, 560f * pulse * lightDim, starColor, 0.9f * lightDim);
                    lm.AddLight(hero.Position, 240f * pulse * lightDim, Color.Lerp(starColor, Color.White, 0.5f), 0.95f * lightDim);
                }
                // Computed once per frame and blended 75% toward the biome glow; every Item3 actor
                // below shares it.
                Color enderIglow = Color.Lerp(new Color(255, 220, 140), ProfileStore.GetBiomeGlow(), 0.75f);
                bool showSparkles = ParticleRenderer.IsEffectLoaded() && !CanPause() && Camera != null;
                // The outer view rectangle is fetched only when sparkles are possible. Otherwise
                // it stays empty, and its Contains test rejects every point.
                Rectangle viewPad = showSparkles ? Camera.WorldOuterViewRect() : Rectangle.Empty;
                foreach (var kvp in tileMap.Actors)
                {
                    Point tile = kvp.Key;
                    Vector2 lightCenter = new Vector2(tile.X * ts + ts / 2f, tile.Y * ts + ts / 2f);
                    float seed = (tile.X * 53 + tile.Y * 89) % 29;
                    // When Item3 is false, light comes only from Item4, and a zero-alpha Item4
                    // gives no light. When Item3 is true, the actor gets the shared glow plus
                    // occasional sparkles.
                    if (!kvp.Value.Item3)
                    {
                        if (kvp.Value.Item4.A != 0)
                        {
                            float pulseApricot = 1f + 0.12f * MathF.Sin((float)time * 2.3f + seed * 1.7f);
                            Color c = Color.Lerp(kvp.Value.Item4, ProfileStore.GetBiomeGlow(), 0.5f);
                            lm.AddLight(lightCenter, 800f * pulseApricot * lightDim, c, 0.85f * lightDim);
                            lm.AddLight(lightCenter, 320f * pulseApricot * lightDim, Color.Lerp(c, Color.White, 0.35f), 0.95f * lightDim);
                        }
                    }
                    else
                    {
                        float glow = 1f + 0.1f * MathF.Sin((float)time * 1.4f + seed);
                        lm.AddLight(lightCenter, 620f * glow * lightDim, enderIglow, 0.8f * lightDim);
                        lm.AddLight(lightCenter, 280f * glow * lightDim, Color.Lerp(enderIglow, Color.White, 0.4f), 0.85f * lightDim);
                        // Each Item3 tile has about a 4% chance per frame to try a sparkle.
                        if (showSparkles && Rng.NextDouble() < 0.04)
                        {
                            // In isometric mode the view test uses the camera's tile centre. The
                            // particle itself still starts near the flat lightCenter, within ±0.8
                            // tile, and moves upward at 25 to 65 units per second.
                            Vector2 center = global::Game.Camera.IsIsometric
                                ? global::Game.Camera.WorldCenterOfTile(tile.X, tile.Y) : lightCenter;
                            if (viewPad.Contains((int)center.X, (int)center.Y))
                                ParticleRenderer.SpawnQuad(lightCenter + new Vector2(((float)Rng.NextDouble() - 0.5f) * ts * 1.6f, ((float)Rng.NextDouble() - 0.5f) * ts * 1.6f), new Vector2(((float)Rng.NextDouble() - 0.5f) * 20f, -(25f + (float)Rng.NextDouble() * 40f)), -6f, 2f + (float)Rng.NextDouble() * 2.5f, 5f + (float)Rng.NextDouble() * 4.5f, ((float)Rng.NextDouble() - 0.5f) * 3f, new Color(255, 236, 150), new Color(110, 200, 130), 0f, 0f);
                        }
                    }
                }
            }

            // The map overlay adds its lights after the world-only sources and before the candles.
            DrawMapOverlay(lm, time);

            Color candelabraSpark = new Color(255, 95, 30);
            if (tileMap.HasSpecialState())
            {
                // Under the special state the spark colour first follows the biome. A current
                // biome definition's CandleColor then replaces it unless that lookup yields null.
                candelabraSpark = tileMap.Biome switch
                {
                    RoguelikeBiome.Ice    => new Color(80, 160, 255),
                    RoguelikeBiome.Desert => new Color(170, 85, 255),
                    RoguelikeBiome.Water  => new Color(60, 165, 175),
                    _ => candelabraSpark,
                };
                ItemDefinition bossBD = ProfileStore.GetCurrentBiome();
                candelabraSpark = bossBD?.CandleColor ?? candelabraSpark;
            }
            // Candles burn at 60% when the world is ready or the map is underground, and lightDim
            // scales that again.
            float candleGlow = (IsWorldReady() || tileMap.IsUnderground() ? 0.6f : 1f) * lightDim;
            // Sparks and splashes are allowed outside the special state, or inside it only for the
            // Lava biome.
            bool lavaSparks = !tileMap.HasSpecialState() || tileMap.Biome == RoguelikeBiome.Lava;
            bool sparkVfx = lavaSparks && ParticleRenderer.IsEffectLoaded() && !CanPause() && Camera != null;
            Rectangle sparkPad = sparkVfx ? Camera.WorldOuterViewRect() : Rectangle.Empty;
            Random sparkRng = Rng;
            foreach (Point tile in tileMap.PlacedTiles())
            {
                // The hash picks which tiles burn. Only tiles with hash % 3 == 0 get a candle, and
                // of those only hash % 9 == 0 also gets a splash and sparks. Example: tile (3,0)
                // has hash 21, so it is lit without sparks; tile (0,9) has hash 117, so it gets
                // both.
                int hash = tile.X * 7 + tile.Y * 13;
                if (hash % 3 != 0) { continue; }
                var lightCenter = new Vector2(tile.X * ts + ts / 2f, tile.Y * ts + ts / 2f);
                // The flicker stays between 0.5 and 0.7 and is then scaled by candleGlow. The 900
                // radius is not scaled by lightDim.
                float flicker = 0.6f + 0.1f * MathF.Sin((float)time * 1.6f + tile.X * 3.7f + tile.Y * 2.3f);
                lm.AddLight(lightCenter, 900f, candelabraSpark, flicker * candleGlow);
                if (hash % 9 != 0) { continue; }
                if (lavaSparks) { WaterRipples.AddSplash(lightCenter, 1150f, 0.8f); }
                // Each spark tile has a 6% chance per frame to emit one particle; sparkRng is the
                // same shared Rng instance.
                if (sparkVfx && sparkRng.NextDouble() < 0.06)
                {
                    Vector2 center = global::Game.Camera.IsIsometric
                        ? global::Game.Camera.WorldCenterOfTile(tile.X, tile.Y) : lightCenter;
                    if (sparkPad.Contains((int)center.X, (int)center.Y))
                        ParticleRenderer.SpawnQuad(lightCenter + new Vector2(((float)sparkRng.NextDouble() - 0.5f) * ts, ((float)sparkRng.NextDouble() - 0.5f) * ts), new Vector2(((float)sparkRng.NextDouble() - 0.5f) * 32f, -(50f + (float)sparkRng.NextDouble() * 75f)), -14f, 2.2f + (float)sparkRng.NextDouble() * 2f, 3.5f + (float)sparkRng.NextDouble() * 4.5f, ((float)sparkRng.NextDouble() - 0.5f) * 4f, new Color(255, 195, 95), new Color(215, 60, 15), 0f, 0f);
                }
            }

            if (IsWorldReady())
            {
                // Ambient map lights are added only when the world is ready.
                tileMap.DrawAmbient(lm, time);
            }

            if (Player != null && !IsInteractionLocked())
            {
                // The player's light is dropped while interaction is locked.
                lm.AddLight(Player.Position, 1500f, new Color(235, 225, 255), 1f);
            }

            Hero?.DrawLight(lm);

            // The local hero lights up only while alive, with warmer reddish tones when isAlly is
            // set.
            Hero2 localHero = Animator?.LocalHero();
            if (localHero != null && !localHero.isDead)
            {
                bool ally = localHero.isAlly;
                lm.AddLight(localHero.Position, 1100f, ally ? new Color(255, 190, 170) : new Color(255, 235, 190), 0.9f);
                lm.AddLight(localHero.Position, 420f, ally ? new Color(255, 110, 90) : new Color(255, 215, 120), 0.8f);
            }

            BossFlames.DrawLights(lm);
            ImplosionEffects.DrawLights(lm);
            BossTraps.DrawLights(lm);
            BossAttacks.DrawLights(lm);
            BossOrbs.DrawLights(lm);
            BossAuras.DrawLights(lm);

            // Records whether any living enemy is stunned or empowered. The result goes to
            // hasActiveLights after the loop, and it stays false when Enemies is null.
            bool anyEmpowered = false;
            if (Enemies != null)
            {
                Tile[,] tiles = tileMap.Tiles2;
                int width = tiles?.GetLength(0) ?? 0;
                int height = tiles?.GetLength(1) ?? 0;
                Color baseGlow = new Color(255, 205, 150);
                Color flashGlow = new Color(255, 240, 215);
                bool dimmed = lightDim < 1f && Hero != null;
                Vector2 heroPos = Hero?.Position ?? Vector2.Zero;
                foreach (Creature enemy in Enemies.GetAll().Values)
                {
                    if (!enemy.HasHealth()) { continue; }
                    anyEmpowered |= enemy.IsStunned() || enemy.IsEmpowered();
                    bool visible = true;
                    // Without a tile grid every enemy counts as visible. With one, an enemy is
                    // visible only when its truncated tile index lies inside the grid and is
                    // Floor.
                    if (tiles != null)
                    {
                        int tx = (int)(enemy.Position.X / ts);
                        int ty = (int)(enemy.Position.Y / ts);
                        visible = tx >= 0 && ty >= 0 && tx < width && ty < height && tiles[tx, ty] == Tile.Floor;
                    }
                    // Enemies for which CanSelect is true get no glow.
                    if (visible && CanSelect(enemy))
                    {
                        visible = false;
                    }
                    float fade = 1f;
                    if (visible && dimmed)
                    {
                        float dist = Vector2.Distance(enemy.Position, heroPos);
                        // The fade is full up to 1450 units from the hero and reaches zero at
                        // 1900. Example: a distance of 1675 gives (1900 - 1675) / 450 = 0.5.
                        fade = MathHelper.Clamp((1900f - dist) / 450f, 0f, 1f);
                        if (fade <= 0f)
                        {
                            visible = false;
                        }
                    }
                    if (visible)
                    {
                        float glow = 1f + 0.08f * MathF.Sin(time * 2.9f + enemy.Id() % 31 * 0.7f);
                        Color c = enemy.ElementKind != default ? Color.Lerp(ElementPalette.GetColor(enemy.ElementKind), Color.White, 0.35f) : baseGlow;
                        // The highlight radius is 380 plus 0.4 × the enemy's width. Example: width
                        // 100 gives 420 × glow, cut to 45% with 60% intensity while dimmed.
                        lm.AddHighlight(enemy.Position, (380f + enemy.GetWidth() * 0.4f) * glow * (lightDim < 1f ? 0.45f : 1f), c, 0.9f * (lightDim < 1f ? 0.6f : 1f) * fade);
                        float flash = enemy.HitFlashStrength();
                        if (flash > 0f)
                        {
                            lm.AddLight(enemy.Position, 420f + enemy.GetWidth() * 0.6f, flashGlow, flash * fade);
                        }
                    }
                    // A zero fade for hidden enemies suppresses the highlight and element lights
                    // below. The charge-goal light is still added regardless of visibility.
                    if (!visible)
                    {
                        fade = 0f;
                    }
                    if (enemy.IsHighlighted() && fade > 0f)
                    {
                        lm.AddLight(enemy.Position, 1700f, new Color(255, 90, 60), fade);
                    }
                    if (enemy.Element != default)
                    {
                        Color elementColor = Creature.GetElementColor(enemy.Element);
                        if (fade > 0f)
                        {
                            lm.AddLight(enemy.Position, 450f, elementColor, 0.7f * fade);
                        }
                        Vector2? goal = enemy.GetChargeGoal();
                        if (goal.HasValue)
                        {
                            lm.AddLight(goal.Value, 650f, new Color(255, 60, 30), 0.9f);
                            // The squared distance avoids a square root. The extra particle light
                            // appears only when the goal is more than 170 units from the enemy.
                            if (Vector2.DistanceSquared(goal.Value, enemy.Position) > 170f * 170f)
                            {
                                particles3.AddLight(goal.Value, 340f, 1f);
                            }
                        }
                    }
                }
            }
            hasActiveLights = anyEmpowered;

            // Null cell entries are skipped.
            if (Cells != null)
            {
                foreach (GameContext cell in Cells.Values)
                {
                    cell?.DrawLights(lm);
                }
            }

            // Particles() may return null, in which case no particle lights are registered.
            Particles()?.RegisterLights(lm);
            Sparkles.DrawGlow(lm);
        }

        /// <summary>
        /// Setting biomeTimer to 0 and biomeChanged to false restarts the biome-change sequence, so
        /// a new biome is picked again 1.5 s later.
        /// </summary>
        private void ResetState2()
        {
            biomeTimer = 0f;
            biomeChanged = false;
            BossFlames.Clear();
            ImplosionEffects.Clear();
            BossTraps.Clear();
            ResetHelper.Reset();
        }

        /// <summary>
        /// A negative timer means idle. Once started, the timer counts up, picks the next biome and
        /// runs RunTick once at 1.5 s, then goes idle at 3 s; DrawBiomeTitle reads the same
        /// timeline.
        /// </summary>
        private void AdvanceBiomeTimer(float dt)
        {
            if (biomeTimer < 0f)
            {
                return;
            }
            biomeTimer += dt;
            if (!biomeChanged && biomeTimer >= 1.5f)
            {
                biomeChanged = true;
                ChooseNextBiome();
                RunTick();
            }
            if (biomeTimer >= 3f)
            {
                biomeTimer = -1f;
            }
        }

        /// <summary>
        /// Does nothing while a biome definition is current. Seeding from currentStage makes the
        /// same stage always give the same pick, and the loop rejects the current biome. It ends
        /// because rng.Next(3) yields three distinct values.
        /// </summary>
        private void ChooseNextBiome()
        {
            if (ProfileStore.GetCurrentBiome() != null)
            {
                return;
            }
            Random rng = new Random(currentStage * 7919 + 4507);
            RoguelikeBiome next;
            do
            {
                next = (RoguelikeBiome)rng.Next(3);
            } while (next == tileMap.Biome);
            tileMap.Biome = next;
            // Any biome other than Ice or Desert uses the Lava message. A 0 is added to LogTimes
            // alongside each message.
            Messages.Add(next switch
            {
                RoguelikeBiome.Ice => Localization.LocalizedText.BiomeShiftIce(),
                RoguelikeBiome.Desert => Localization.LocalizedText.BiomeShiftDesert(),
                _ => Localization.LocalizedText.BiomeShiftLava(),
            });
            LogTimes.Add(0f);
        }

        private void DrawBiomeTitle()
        {
            if (!IsWorldReady() || biomeTimer < 0f)
            {
                return;
            }
            Texture2D pixel = pixelTexture2?.GetPixel();
            if (pixel == null)
            {
                return;
            }
            float half = 1.5f;
            // The fade rises from 0 to 1 over the first 1.5 s and falls back to 0 by 3 s. Example:
            // a timer of 0.75 or 2.25 gives 0.5.
            float fade = biomeTimer < half ? biomeTimer / half : 1f - (biomeTimer - half) / half;
            fade = MathHelper.Clamp(fade, 0f, 1f);
            spriteBatch.Draw(pixel, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * fade);
            // The title needs fade above 0.6, which means a timer between 0.9 and 2.1 s. It also
            // needs biomeChanged, which only becomes true at 1.5 s, so in practice it shows from
            // 1.5 to 2.1 s.
            if (biomeChanged && fade > 0.6f && Font != null)
            {
                ItemDefinition biome = ProfileStore.GetCurrentBiome();
                string title;
                Color titleColor;
                if (biome != null)
                {
                    title = biome.Name.ToUpperInvariant();
                    titleColor = biome.Tint;
                }
                else
                {
                    (title, titleColor) = tileMap.Biome switch
                    {
                        RoguelikeBiome.Ice => (Localization.LocalizedText.BiomeTitleIce(), new Color(140, 210, 255)),
                        RoguelikeBiome.Desert => (Localization.LocalizedText.BiomeTitleDesert(), new Color(215, 140, 255)),
                        _ => (Localization.LocalizedText.BiomeTitleLava(), new Color(255, 160, 80)),
                    };
                }
                // Maps fade values 0.6 to 1 onto alpha 0 to 1. The text is scaled 1.6 and centred,
                // and a shadow is drawn 2 pixels down and right.
                float alpha = (fade - 0.6f) / 0.4f;
                Vector2 size = Font.MeasureString(title) * 1.6f;
                Vector2 pos = new Vector2((ScreenWidth - size.X) / 2f, (ScreenHeight - size.Y) / 2f);
                spriteBatch.DrawString(Font, title, pos + new Vector2(2f, 2f), Color.Black * (0.8f * alpha), 0f, Vector2.Zero, 1.6f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, title, pos, titleColor * alpha, 0f, Vector2.Zero, 1.6f, SpriteEffects.None, 0f);
            }
        }

        internal int GetHudBottom()
        {
            return hudBottom;
        }

        private void SetHudBottom(int value)
        {
            hudBottom = value;
        }

        private void DrawHealthBar()
        {
            // Cleared first so that every early return leaves hudBottom at 0.
            SetHudBottom(0);
            if (!IsWorldReady() || !HudVisible || Mode != default)
            {
                return;
            }
            Texture2D pixel = pixelTexture2.GetPixel();
            SpriteFont font = Font;
            if (pixel == null || font == null)
            {
                return;
            }
            // With slot 0 active, extra health beyond HealthMax adds hearts; otherwise at least
            // three hearts are shown.
            int slots = IsSlotActive(0) ? Math.Max(HealthMax, HealthCurrent) : Math.Max(HealthMax, 3);
            Rectangle view = ViewArea();
            // The bar sits under the view area when it has width; otherwise it falls back to a
            // fixed position.
            int x = view.Width > 0 ? view.X + 16 : 34;
            int y = view.Width > 0 ? view.Bottom + 10 : 380;
            string label = Localization.LocalizedText.LivesLabel();
            Vector2 labelSize = font.MeasureString(label) * 0.72f;
            int heartsX = x + (int)labelSize.X + 12;
            // Each heart is 24 pixels wide with a 10-pixel gap, and the last gap is dropped.
            // Example: 3 slots take 3 × 34 - 10 = 92 pixels after the label.
            int width = (int)labelSize.X + 12 + slots * 34 - 10;
            Rectangle panel = new Rectangle(x - 10, y - 6, width + 20, 36);
            SetHudBottom(panel.Bottom);
            spriteBatch.Draw(pixel, panel, new Color(10, 16, 34) * 0.7f);
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), new Color(64, 132, 222) * 0.7f);
            DrawShadowedText(label, new Vector2((float)x, y + (24f - labelSize.Y) / 2f), 0.72f, new Color(255, 120, 110));
            for (int i = 0; i < slots; i++)
            {
                int heartX = heartsX + i * 34;
                bool filled = i < HealthCurrent;
                Color color = filled ? new Color(230, 60, 60) : new Color(60, 30, 35);
                // Each heart is a diamond of 24 one-pixel rows. Row widths grow by 2 from 2 to 24
                // at rows 11 and 12 and then shrink, centred in the 24-pixel cell.
                for (int row = 0; row < 24; row++)
                {
                    int distance = row < 12 ? row : 23 - row;
                    int rowWidth = 2 + distance * 2;
                    spriteBatch.Draw(pixel, new Rectangle(heartX + (24 - rowWidth) / 2, y + row, rowWidth, 1), color);
                }
                if (filled)
                {
                    // A small highlight on each filled heart marks current health.
                    spriteBatch.Draw(pixel, new Rectangle(heartX + 12 - 4, y + 8, 3, 3), Color.White * 0.8f);
                }
            }
        }

        private void DrawBanner()
        {
            if (!IsWorldReady() || !HudVisible || Mode != default)
            {
                return;
            }
            // The banner needs CanSpawn and a non-empty title.
            if (!CanSpawn || string.IsNullOrEmpty(bannerTitle))
            {
                return;
            }
            Texture2D pixel = pixelTexture2.GetPixel();
            SpriteFont font = Font;
            if (pixel == null || font == null)
            {
                return;
            }
            string subtitle = bannerSubtitle ?? Localization.LocalizedText.BannerSubtitle();
            Vector2 titleSize = font.MeasureString(bannerTitle) * 1.05f;
            // An empty subtitle adds no height and is not drawn.
            Vector2 subtitleSize = subtitle.Length > 0 ? font.MeasureString(subtitle) * 0.72f : Vector2.Zero;
            int width = (int)Math.Max(titleSize.X, subtitleSize.X) + 56;
            int height = (int)(titleSize.Y + subtitleSize.Y) + 20;
            int x = (ScreenWidth - width) / 2;
            int y = 72;
            Director director = effects2;
            // The banner starts at y 72. When a visible director panel starts above 120, the
            // banner moves to at least 18 pixels below its bottom.
            if (director != null && director.IsVisible())
            {
                Rectangle bounds = director.Bounds();
                if (bounds.Height > 0 && bounds.Y < 120)
                {
                    y = Math.Max(y, bounds.Bottom + 18);
                }
            }
            // The pulse runs between 0.6 and 1.0 and brightens only the top and bottom edges and
            // the title tint; the side edges stay at 35%.
            float pulse = 0.8f + 0.2f * MathF.Sin((float)Elapsed().TotalSeconds * 2.4f);
            Color color = bannerColor;
            spriteBatch.Draw(pixel, new Rectangle(x, y, width, height), new Color(8, 8, 16) * 0.72f);
            spriteBatch.Draw(pixel, new Rectangle(x, y, width, 2), color * (0.9f * pulse));
            spriteBatch.Draw(pixel, new Rectangle(x, y + height - 2, width, 2), color * (0.9f * pulse));
            spriteBatch.Draw(pixel, new Rectangle(x, y, 2, height), color * 0.35f);
            spriteBatch.Draw(pixel, new Rectangle(x + width - 2, y, 2, height), color * 0.35f);
            DrawShadowedText(bannerTitle, new Vector2((ScreenWidth - titleSize.X) / 2f, (float)(y + 8)), 1.05f, Color.Lerp(color, Color.White, 0.25f * pulse));
            if (subtitle.Length > 0)
            {
                DrawShadowedText(subtitle, new Vector2((ScreenWidth - subtitleSize.X) / 2f, y + 8 + titleSize.Y + 2f), 0.72f, Color.White * 0.92f);
            }
        }
    }
}
