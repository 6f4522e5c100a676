/*
 * Renders one frame, first choosing among screens that take over the display completely: new-map
 * name entry, the title map list, the options map editor, the in-game settings over an active
 * board, and the title menu while the HUD is hidden. Each of those screens draws in its own
 * UI-matrix sprite batches and returns early. Otherwise it runs the world pipeline. Effects from
 * pixelTexture2 are attached lazily, optional prepasses run (fog, ripples, lighting, shadows,
 * grading, terrain relief), and then one camera-transformed batch draws map, entities, units,
 * particles and overlays. After that come composite, effect, bloom and grade passes, and one
 * UI-matrix batch for HUD and panels. UiDesktop renders last.
 */
using System;
using EvvaBex.Settings;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gameplay;

public partial class MainGame
{
    /// <summary>
    /// Every early-return branch ends the sprite batches it began before calling base.Draw, so no
    /// batch is left open when the method returns.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        RenderOverlaySurface();
        GraphicsDevice.Clear(Color.Black);
        UpdateRender3DState();

        // The scale is read before ClampUiScale so that a clamp which changes the value also
        // counts as a scale change and triggers the relayout below.
        float previousScale = GetUiScale();
        ClampUiScale();
        // Screen size is kept in UI units, not pixels: a 1920x1080 viewport at scale 1.5 gives
        // ScreenWidth 1280 and ScreenHeight 720.
        ScreenWidth = (int)Math.Round((double)(GraphicsDevice.Viewport.Width / GetUiScale()));
        ScreenHeight = (int)Math.Round((double)(GraphicsDevice.Viewport.Height / GetUiScale()));
        // Layout and component sizes are only recomputed when the scale actually differs from last
        // frame's; otherwise the previous layout stays in use.
        if (GetUiScale() != previousScale)
        {
            LayoutMenuButtons();
            entityPainter?.Resize(ScreenWidth, ScreenHeight);
            SelectionListener?.Resize(ScreenWidth, ScreenHeight);
        }

        // While isNewMap holds, only the name entry panel is drawn, and isMapLoaded is set to true
        // on every such frame.
        if (isNewMap)
        {
            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            DrawNameEntryPanel();
            spriteBatch.End();
            isMapLoaded = true;
            base.Draw(gameTime);
            return;
        }

        if (Mode == GameState.Title && mapList != null && mapList.IsActive)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            DrawBackdrop();
            mapList.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        // The options map editor clears to its own dark tint instead of black and draws nothing
        // else.
        if (Mode == GameState.Options && mapEditor != null && mapEditor.IsActive)
        {
            GraphicsDevice.Clear(new Color(20, 15, 30));
            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            mapEditor.Draw(spriteBatch);
            spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        // In this settings view the world is not drawn. The light map is invalidated, as in every
        // path here that skips rendering it.
        if (HudVisible && Mode == GameState.Gameplay && HasActiveBoard() && GameSettings != null)
        {
            GraphicsDevice.Clear(Color.Black);
            GetLighting().InvalidateLightMap();
            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            GameSettings.Draw(spriteBatch);
            DrawTooltip();
            spriteBatch.End();
            base.Draw(gameTime);
            return;
        }

        // The title menu is drawn when the HUD is hidden. The light map is rendered with
        // DrawLogoBloom as its callback, lights are cleared, and the backbuffer is cleared again
        // before any menu art is drawn.
        if (!HudVisible)
        {
            GraphicsDevice.Clear(Color.Black);
            if (SettingsManager.Current.DynamicLighting)
            {
                GetLighting().AmbientColor = new Color(74, 64, 98);
                RenderLights();
                GetLighting().RenderLightMap(GraphicsDevice, spriteBatch, ScreenWidth, ScreenHeight, null,
                    DrawLogoBloom);
                GetLighting().ClearLights();
                GraphicsDevice.Clear(Color.Black);
            }
            else
            {
                GetLighting().InvalidateLightMap();
            }

            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            DrawBackdrop();
            DrawSparks();
            DrawGlowOrbs();
            DrawMotes();
            spriteBatch.End();
            // The lighting composite is laid over the backdrop, sparks, orbs and motes. The logo
            // and menu are drawn in the next batch, so they sit above it.
            GetLighting().DrawComposite(spriteBatch, ScreenWidth, ScreenHeight, null, null, GetUiMatrix());

            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            DrawLogo();
            DrawMenu();
            DrawFocusedButton();
            DrawStatusPanel();
            spriteBatch.End();

            // Menu glows are drawn between two batches, after the menu batch has ended and before
            // the particle batch begins.
            Particles().DrawMenuGlows(spriteBatch, glowTexture);
            spriteBatch.Begin(transformMatrix: GetUiMatrix());
            Particles().Draw(spriteBatch);
            // Each modal panel below draws only while its own flag is set and the panel exists.
            if (ammoBar != null && isLoadingShown)
                ammoBar.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            if (achievements != null && hoverActive)
                achievements.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            if (errorDialog != null && ignoreInput)
                errorDialog.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            if (leaderboardPanel != null && isAwaitingInput)
                leaderboardPanel.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            if (customMapPending && mapPreview != null && mapPreview.IsVisible())
                mapPreview.Draw(spriteBatch);
            if (awaitingChoice && accountScreen != null && accountScreen.IsVisible())
                accountScreen.Draw(spriteBatch);
            // The crafting menu is created on the first frame the toggle reports open and is kept
            // for later frames.
            if (global::Boss.CraftingToggle.IsOpen())
            {
                if (craftingMenu == null)
                    craftingMenu = new global::Buffers.CraftingMenu(Font, PixelTexture);
                craftingMenu.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            }
            spriteBatch.End();

            base.Draw(gameTime);
            return;
        }

        // HudVisible is always true at this point, because the hidden-HUD branch returned. World
        // effects therefore depend only on having a tile map and a camera.
        bool useWorldEffects = HudVisible && tileMap != null && Camera != null;
        bool useLighting = useWorldEffects && SettingsManager.Current.DynamicLighting;
        bool useBloom = useWorldEffects && SettingsManager.Current.BloomEnabled;
        // The bloom effects are attached the first time both are available. useBloom is then
        // narrowed by HasEffects, so a missing effect turns bloom off for the frame instead of
        // passing null effects.
        if (useBloom && !pathFinder.HasEffects())
        {
            if (pixelTexture2?.BloomExtractEffect != null && pixelTexture2.BloomCombineEffect != null)
                pathFinder.SetEffects(pixelTexture2.BloomExtractEffect, pixelTexture2.BloomCombineEffect);
        }
        useBloom &= pathFinder.HasEffects();

        // Grading follows the same pattern as bloom: attach the effect once, then require that it
        // is present.
        bool useGrading = useWorldEffects && SettingsManager.Current.ColorGradingEnabled;
        if (useGrading && !hitTester.HasEffect())
        {
            if (pixelTexture2?.ColorGradeEffect != null)
                hitTester.SetEffect(pixelTexture2.ColorGradeEffect);
        }
        useGrading &= hitTester.HasEffect();

        // The particle and glow effects are attached once loaded. They have no setting gate here.
        if (!global::Game.ParticleRenderer.IsEffectLoaded())
        {
            if (pixelTexture2?.ParticleEffect != null)
                global::Game.ParticleRenderer.SetEffect(pixelTexture2.ParticleEffect);
        }

        if (!global::Boss.GlowRenderer.IsReady())
        {
            if (pixelTexture2?.GlowEffect != null)
                global::Boss.GlowRenderer.SetEffect(pixelTexture2.GlowEffect);
        }

        // Terrain relief needs dynamic lighting, its own setting, an isometric non-3D camera and a
        // loaded effect. The lighting's BloomEnabled flag is driven by this result, not by the
        // bloom setting.
        bool useTerrainRelief = useLighting
                                && SettingsManager.Current.TerrainReliefEnabled
                                && global::Game.Camera.IsIsometric
                                && !global::Game.Camera.Is3D
                                && pixelTexture2?.TerrainReliefEffect != null;
        GetLighting().BloomEnabled = useTerrainRelief;

        // This frame delta in seconds feeds every animated pass below.
        float elapsedSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

        if (useGrading)
        {
            // The grade stays Neutral unless the tile map has an override. With an override, Ice
            // maps to Cool, Desert to Vivid, Water to Neutral and any other biome to Warm.
            global::Game.ColorGrading.GradeSettings grade = global::Game.ColorGrading.Neutral;
            if (tileMap.HasOverride())
            {
                grade = tileMap.Biome switch
                {
                    EvvaBex.RoguelikeBiome.Ice => global::Game.ColorGrading.Cool,
                    EvvaBex.RoguelikeBiome.Desert => global::Game.ColorGrading.Vivid,
                    EvvaBex.RoguelikeBiome.Water => global::Game.ColorGrading.Neutral,
                    _ => global::Game.ColorGrading.Warm
                };
            }

            // A target is set and then advanced by the frame delta on every frame that grading is
            // on.
            hitTester.SetTarget(in grade);
            hitTester.Advance(elapsedSeconds);
        }

        if (!global::Game.LightRenderer.HasEffect())
        {
            if (pixelTexture2?.GroundFogEffect != null)
                global::Game.LightRenderer.SetEffect(pixelTexture2.GroundFogEffect);
        }
        // Ground fog needs world effects, its setting, a loaded fog effect and an isometric camera
        // that is not 3D.
        bool useGroundFog = useWorldEffects
                            && SettingsManager.Current.GroundFogEnabled
                            && global::Game.LightRenderer.HasEffect()
                            && global::Game.Camera.IsIsometric
                            && !global::Game.Camera.Is3D;

        if (!global::Boss.FogOfWar.IsReady())
        {
            if (pixelTexture2?.WaterRippleEffect != null)
                global::Boss.FogOfWar.SetEffect(pixelTexture2.WaterRippleEffect);
        }
        // Ripples need both the ripple and flowing-liquid settings, a loaded effect, an isometric
        // non-3D camera, and a tile map whose IsHighlighted returns true.
        bool useWaterRipples = useWorldEffects
                               && SettingsManager.Current.WaterRipplesEnabled
                               && SettingsManager.Current.FlowingLiquidEnabled
                               && global::Boss.FogOfWar.IsReady()
                               && global::Game.Camera.IsIsometric
                               && !global::Game.Camera.Is3D
                               && tileMap != null
                               && tileMap.IsHighlighted();

        // Range overlays are drawn once if either fog or ripples are active, before either pass
        // runs.
        if (useGroundFog || useWaterRipples) DrawRangeOverlays();

        // The backbuffer is cleared after the fog pass so the frame starts black again. When fog
        // is off, the renderer is reset every frame instead.
        if (useGroundFog)
        {
            Profiler.Begin(Localization.LocalizedText.GroundFogLabel());
            global::Game.LightRenderer.RenderLights(
                GraphicsDevice,
                spriteBatch,
                Camera,
                GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height,
                elapsedSeconds,
                CanPause());
            Profiler.End();
            GraphicsDevice.Clear(Color.Black);
        }
        else
        {
            global::Game.LightRenderer.Reset();
        }

        if (useWaterRipples)
        {
            Profiler.Begin(Localization.LocalizedText.WaterRipplesLabel());
            Rectangle viewRect = Camera.GetViewBounds();
            // The center of the view is converted to isometric space and divided by 300. For
            // example, an isometric point (900, 450) becomes (3, 1.5).
            Vector2 rippleCenter = global::Game.Camera.ToIsometric(viewRect.Center.X, viewRect.Center.Y) / 300f;
            bool rippled = global::Boss.FogOfWar.Update(GraphicsDevice, spriteBatch, tileMap.WalkPredicate(),
                rippleCenter, elapsedSeconds, CanPause());
            Profiler.End();
            // The clear runs only when the ripple update reports that it drew something.
            if (rippled) GraphicsDevice.Clear(Color.Black);
        }
        else
        {
            global::Boss.FogOfWar.Reset();
        }

        // These lights are reset before the world batch. ApplyLightTarget uses them during the
        // batch, and MarkTargetNotReady follows the batch.
        global::Boss.LightRenderer.ResetLights();

        // The active hero falls back to PendingHero. If neither exists, shakeOffset keeps its
        // previous value.
        var activeHero = Hero ?? PendingHero;
        if (activeHero != null)
            shakeOffset = activeHero.Position;

        // Shadow casting also requires no active board, an active hero, CanSpawn, a non-endless
        // run and an isometric non-3D camera.
        bool castShadows = useWorldEffects
                           && IsWorldReady()
                           && !HasActiveBoard()
                           && activeHero != null
                           && CanSpawn
                           && !IsEndless
                           && global::Game.Camera.IsIsometric
                           && !global::Game.Camera.Is3D;

        // Without a ready world, map and camera, particles3 is reset. Otherwise it is rebuilt with
        // the mouse position converted to world space.
        if (!IsWorldReady() || tileMap == null || Camera == null)
        {
            particles3.Reset();
        }
        else
        {
            MouseState mouse = global::Boss.MouseInput.GetState();
            Vector2 pointer = Camera.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            // In isometric view the world-space pointer is also converted to isometric
            // coordinates, so it matches shakeOffset.
            if (global::Game.Camera.IsIsometric)
                pointer = global::Game.Camera.ToIsometric(pointer.X, pointer.Y);
            particles3.Rebuild(Camera, tileMap, shakeOffset, pointer, castShadows, elapsedSeconds,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        if (useLighting)
        {
            Profiler.Begin(Localization.LocalizedText.LightingLabel());
            Color ambient;
            // Before the world is ready, the ambient colour is sampled from ambientLight using the
            // frame delta, the total elapsed time and hasActiveLights.
            if (!IsWorldReady())
            {
                ambient = ambientLight.Sample(elapsedSeconds, Elapsed().TotalSeconds, hasActiveLights);
            }
            else
            {
                Color? bossTint = global::Boss.BossAttacks.GetBackgroundTint();
                Color baseColor;
                // A boss background tint takes priority. Without one, a non-interactive view uses
                // HighlightColor or (30, 24, 46), and an interactive view uses (7, 6, 14).
                if (!bossTint.HasValue)
                {
                    baseColor = !IsInteractive2()
                        ? HighlightColor ?? new Color(30, 24, 46)
                        : new Color(7, 6, 14);
                }
                else
                {
                    baseColor = bossTint.Value;
                }
                // Scaling brightens every channel; for example, (30, 24, 46) becomes about (34,
                // 27, 52), with alpha capped at 255.
                ambient = baseColor * 1.15f;
            }

            GetLighting().AmbientColor = ambient;
            DrawLighting();
            // The map's DrawEffects callback is passed only when the world is ready and a tile map
            // exists; otherwise the lighting render gets null.
            Action<SpriteBatch, Camera2D> drawMapEffects = null;
            if (IsWorldReady() && tileMap != null)
                drawMapEffects = tileMap.DrawEffects;
            GetLighting().RenderWithCallback(GraphicsDevice, spriteBatch, Camera,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, null, drawMapEffects);
            GetLighting().ClearLights();
            Profiler.End();
            GraphicsDevice.Clear(Color.Black);
        }
        else
        {
            GetLighting().InvalidateLightMap();
        }

        // The shadow light map is rendered only when particles3 is enabled, and the backbuffer is
        // cleared only if it reports drawing.
        if (particles3.IsEnabled())
        {
            Profiler.Begin(Localization.LocalizedText.ShadowsLabel());
            bool shadowsDrawn = particles3.RenderLightMap(GraphicsDevice, spriteBatch, Camera,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            Profiler.End();
            if (shadowsDrawn) GraphicsDevice.Clear(Color.Black);
        }

        // WaterRipples renders only while grading is on; otherwise it is invalidated. Splashes are
        // cleared on every frame either way.
        if (useGrading && Camera != null)
        {
            global::Game.WaterRipples.Render(GraphicsDevice, spriteBatch, Camera,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, null);
            global::Game.WaterRipples.ClearSplashes();
        }
        else
        {
            global::Game.WaterRipples.Invalidate();
            global::Game.WaterRipples.ClearSplashes();
        }

        // Terrain relief output from inputMapper is used later by the composite, and only when
        // inputMapper.IsReady. The mapper is reset on frames without relief.
        if (useTerrainRelief && Camera != null)
        {
            Profiler.Begin(Localization.LocalizedText.TerrainReliefLabel());
            inputMapper.Render(GraphicsDevice, spriteBatch, Camera, tileMap,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, null);
            Profiler.End();
        }
        else
        {
            inputMapper.Reset();
        }

        // The grader gets WaterRipples' accumulation target as its LUT only when that target needs
        // redrawing; otherwise it gets null.
        hitTester.SetLut(global::Game.WaterRipples.NeedsRedraw() ? global::Game.WaterRipples.AccumulationTarget() : null, 9f);

        // This must run before the world batch begins so that the batch draws into the captured
        // scene. When bloom is on, grading's own begin is skipped, and bloom writes into the grade
        // result target later.
        if (useBloom)
        {
            pathFinder.CaptureScene(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }
        else if (useGrading)
        {
            hitTester.BeginGrade(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        if (particles3.IsEnabled())
        {
            // particles3 draws here only when bloom or grading is active or the backbuffer has a
            // Depth24Stencil8 depth format.
            if (useBloom || useGrading
                || GraphicsDevice.PresentationParameters.DepthStencilFormat == DepthFormat.Depth24Stencil8)
            {
                particles3.Draw(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            }
        }

        if (global::Game.Camera.Is3D && useWorldEffects && InputMapper != null)
        {
            Profiler.Begin(Localization.LocalizedText.SceneLabel());
            InputMapper.RenderScene(GraphicsDevice, Camera, tileMap, (float)Elapsed().TotalSeconds);
            Profiler.End();
        }

        // The world batch uses deferred sorting and point-clamp sampling with the camera
        // transform, or no transform when there is no camera.
        Profiler.Begin(Localization.LocalizedText.MapLabel());
        if (Camera != null)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null,
                Camera.GetTransform());
        }
        else
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, null);
        }

        if (tileMap != null)
        {
            tileMap.DrawMap(spriteBatch, Camera);
            tileMap.DrawRoomOutlines(spriteBatch, Camera, pixelTexture2.RoomOutlineTexture());
            if (Board != null)
                DrawPlacementPreview();
            // The Map section ends here when a tile map exists, and Pieces begins. Without a map,
            // the End after this block closes Map instead, so begins and ends stay paired.
            Profiler.End();
            Profiler.Begin(Localization.LocalizedText.PiecesLabel());
            if (Cells != null)
            {
                DrawWorld();
                DrawPlacementPreview(spriteBatch);
                DrawPieces(spriteBatch);
            }
            tileMap?.DrawDecorations(spriteBatch, (float)Elapsed().TotalSeconds);
        }
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.EntitiesLabel());
        // Dropped items get the camera's view bounds, or the whole viewport when there is no
        // camera.
        Rectangle viewBounds = Camera != null ? Camera.GetViewBounds() : GraphicsDevice.Viewport.Bounds;
        foreach (DroppedItem item in DroppedItems)
            item.Draw(spriteBatch, Font, viewBounds);
        for (int i = 0; i < Listeners.Count; i++)
            Listeners[i].Draw(spriteBatch);
        global::Boss.ScreenShake.DrawWorld(spriteBatch);
        if (Enemies != null)
            Enemies.DrawShadows(spriteBatch);
        // The boss light target is applied over the entities at a 0.4 factor, and only when a
        // camera exists.
        if (Camera != null)
            global::Boss.LightRenderer.ApplyLightTarget(spriteBatch, Camera.GetTransform(), 0.4f);
        cursor.DrawBelow(spriteBatch);
        global::Boss.AuraSystem.DrawBelow(spriteBatch);
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.UnitsLabel());
        if (global::Game.Camera.IsIsometric && tileMap != null)
        {
            // The draw queue and overlay are prepared before DrawScene, and commands is sorted
            // with nodeComparer after DrawScene returns.
            tileMap.RebuildDrawQueue();
            global::Boss.Overlay.Prepare();
            DrawScene(gameTime);
            commands.Sort(nodeComparer);
            bool fullyLit = particles3.IsFullyLit();
            bool shadowBatchOpen = false;
            for (int i = 0; i < commands.Count; i++)
            {
                ParticleData command = commands[i];
                // A command is shaded only when particles3 is fully lit, its Index is 0, its Tag
                // creature can move and its position is not lit. Short-circuiting means Tag is
                // cast only when Index is 0.
                bool shaded = fullyLit
                              && command.Index == 0
                              && ((global::Game.Creature)command.Tag).CanMove()
                              && !particles3.IsPointLit(((global::Game.Creature)command.Tag).Position);
                if (shadowBatchOpen)
                {
                    // An open shaded batch is switched back to normal for an unshaded command, or
                    // when a wave is near that command's timer.
                    if (!shaded || IsWaveNear(command.Timer))
                    {
                        BeginSpriteBatch(false);
                        shadowBatchOpen = false;
                    }
                }

                // Budgeted rendering runs between any batch switch-back and any reopen. For shaded
                // commands A, B then unshaded C, A opens the shaded batch, B reuses it, and C
                // closes it before drawing.
                RenderWithinBudget(command.Timer);
                if (shaded && !shadowBatchOpen)
                {
                    BeginSpriteBatch(true);
                    shadowBatchOpen = true;
                }

                DrawCommand(spriteBatch, in command);
            }

            // After the loop the normal batch is restored, and a MaxValue budget lets all
            // remaining budgeted work render.
            if (shadowBatchOpen)
                BeginSpriteBatch(false);
            RenderWithinBudget(float.MaxValue);
        }
        else
        {
            // Without an isometric camera, units draw in a fixed order: player and effects (unless
            // interaction is locked), enemies, heroes, allies, abilities, the animator clip, then
            // opponents.
            if (Player != null && !IsInteractionLocked())
            {
                Player.Draw(spriteBatch);
                DrawEffects(gameTime);
            }

            if (Enemies != null)
            {
                foreach (global::Game.Creature enemy in Enemies.GetCreatures())
                    enemy.Draw(spriteBatch);
            }

            Hero?.Render(spriteBatch);
            PendingHero?.Render(spriteBatch);
            if (ActiveBattle != null)
            {
                foreach (Hero2 ally in ActiveBattle.GetAllies().Values)
                    ally.Draw(spriteBatch);
            }

            foreach (var ability in Abilities)
                ability.Draw(spriteBatch);
            Animator?.CurrentClip()?.Draw(spriteBatch);
            if (ActiveBattle != null)
            {
                foreach (Hero2 opponent in ActiveBattle.GetOpponents().Values)
                    opponent.Draw(spriteBatch);
            }
        }

        Enemies?.DrawOverlays(spriteBatch);
        CameraShaker.Draw(spriteBatch);
        global::Boss.BeamSystem.Draw(spriteBatch);
        global::Boss.Achievements.Draw(spriteBatch);
        global::Boss.ImplosionEffects.Draw(spriteBatch);
        global::Boss.TrapSystem.Draw(spriteBatch);
        global::Boss.BossAttacks.DrawWorld(spriteBatch);
        global::Boss.ObjectPool.Draw(spriteBatch);
        global::Boss.TrialManager.DrawShockwaves(spriteBatch);
        cursor.DrawAbove(spriteBatch);
        global::Boss.AuraSystem.DrawAbove(spriteBatch);
        // Queued projectile draws are drawn and then cleared, so each one appears in a single
        // frame.
        for (int i = 0; i < global::Game.Projectile.PendingDraws.Count; i++)
            global::Game.Projectile.PendingDraws[i].Draw(spriteBatch);
        global::Game.Projectile.PendingDraws.Clear();
        global::Boss.MenuRenderer.Draw(spriteBatch);
        // Each cell draws its base, body and badge in turn before the next cell, so layers
        // interleave per cell rather than across all cells.
        if (Cells != null)
        foreach (var cell in Cells.Values)
        {
            cell.DrawBase(spriteBatch);
            cell.DrawBody(spriteBatch);
            cell.DrawBadge(spriteBatch);
        }
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.ParticlesLabel());
        // In 3D, particles are skipped here because they are drawn after the world batch through
        // InputMapper.RenderParticles.
        if (!global::Game.Camera.Is3D)
            Particles().Draw(spriteBatch);
        global::Boss.EmberField.Draw(spriteBatch);
        global::Game.Sparkles.Draw(spriteBatch);
        if (!global::Game.Camera.Is3D)
            global::Boss.CardPreview.Draw(spriteBatch);
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.OverlaysLabel());
        Hero?.RenderOverlay(spriteBatch);
        Animator?.CurrentClip()?.DrawOverlay(spriteBatch);
        // Allies and opponents get their body pass here, after the earlier Draw pass of the
        // non-isometric path.
        if (ActiveBattle != null)
        {
            foreach (Hero2 ally in ActiveBattle.GetAllies().Values)
                ally.DrawBody(spriteBatch);
            foreach (Hero2 opponent in ActiveBattle.GetOpponents().Values)
                opponent.DrawBody(spriteBatch);
        }
        foreach (var ability in Abilities)
            ability.DrawOverlay(spriteBatch);
        global::Gameplay.Ui.FloatingText.DrawWorld(spriteBatch, FontMedium);
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.WorldFlushLabel());
        // The world batch ends here. The light flags set up before the batch are then deactivated
        // and marked not ready.
        spriteBatch.End();
        global::Game.LightRenderer.DeactivateLights();
        global::Boss.LightRenderer.MarkTargetNotReady();
        Profiler.End();

        if (global::Game.Camera.Is3D && useWorldEffects && InputMapper != null)
        {
            Profiler.Begin(Localization.LocalizedText.SceneParticlesLabel());
            InputMapper.RenderParticles(GraphicsDevice, Particles(), (float)Elapsed().TotalSeconds);
            Profiler.End();
        }

        // The lighting composite is drawn only when the lighting reports a redraw is needed. It
        // uses the terrain relief effect and texture only when inputMapper is ready.
        if (GetLighting().GetNeedsRedraw())
        {
            Profiler.Begin(Localization.LocalizedText.CompositeLabel());
            GetLighting().DrawComposite(
                spriteBatch,
                GraphicsDevice.Viewport.Width,
                GraphicsDevice.Viewport.Height,
                inputMapper.IsReady() ? pixelTexture2?.TerrainReliefEffect : null,
                inputMapper.IsReady() ? inputMapper.OutputTexture() : null,
                null);
            Profiler.End();
        }

        if (particles3.IsEnabled())
        {
            particles3.ApplyLighting(GraphicsDevice, spriteBatch,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        Profiler.Begin(Localization.LocalizedText.EffectsLabel());
        global::Game.TrailRenderer.Draw(GraphicsDevice, Camera,
            GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        if (Camera != null)
        {
            global::Boss.GlowRenderer.Render(GraphicsDevice, Camera.GetTransform(),
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }
        global::Game.ParticleRenderer.Draw(GraphicsDevice, Camera,
            GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        Profiler.End();

        // When grading is on, bloom writes into the grader's result target, which must exist
        // before ApplyGrade reads it below. Without grading, bloom gets null.
        if (pathFinder.IsEnabled())
        {
            Profiler.Begin(Localization.LocalizedText.BloomLabel());
            RenderTarget2D gradeTarget = useGrading
                ? hitTester.EnsureResultTarget(GraphicsDevice, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height)
                : null;
            pathFinder.ApplyBloom(GraphicsDevice, spriteBatch,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height, gradeTarget);
            Profiler.End();
        }

        if (useGrading)
        {
            Profiler.Begin(Localization.LocalizedText.GradingLabel());
            hitTester.ApplyGrade(GraphicsDevice, spriteBatch,
                GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
            Profiler.End();
        }

        Profiler.Begin(Localization.LocalizedText.HudLabel());
        // The HUD batch uses the UI matrix, so positions below are in ScreenWidth by ScreenHeight
        // units.
        spriteBatch.Begin(transformMatrix: GetUiMatrix());
        global::Boss.ScreenShake.DrawScreen(spriteBatch);

        // The vignette gets a health fraction, for example 30 of 120 health gives 0.25. It gets -1
        // when there is no living hero or no HUD, and the check on max health above zero prevents
        // division by zero.
        float healthFraction = IsWorldReady() && HudVisible && Hero != null && !Hero.IsDead() && Hero.GetMaxHealth() > 0L
            ? (float)((double)Hero.GetHealth() / Hero.GetMaxHealth())
            : -1f;
        global::Game.Vignette.DrawVignette(spriteBatch, pixelTexture2?.Pixel(), ScreenWidth, ScreenHeight,
            healthFraction, Elapsed().TotalSeconds);

        if (isCustomMapPreview && HudVisible && !isSuspended)
        {
            if (pixelTexture2?.Pixel() != null)
            {
                // The button border is the button inflated by 2 pixels on each side. It is gold at
                // 0.9 opacity when hovered and 0.55 otherwise.
                Rectangle button = GetButtonBounds2();
                bool hovered = button.Contains(global::Boss.MouseInput.GetState().Position);
                Rectangle border = button;
                border.Inflate(2, 2);
                spriteBatch.Draw(pixelTexture2.Pixel(), border, Color.Gold * (hovered ? 0.9f : 0.55f));
                spriteBatch.Draw(pixelTexture2.Pixel(), button,
                    (hovered ? new Color(90, 60, 150) : new Color(45, 32, 80)) * 0.95f);
                string label = Localization.LocalizedText.CustomMapButtonText();
                Vector2 labelSize = Font.MeasureString(label);
                // The label is centred on the button: a 200x40 button with a 120x20 label places
                // it 40 across and 10 down from the button's corner.
                spriteBatch.DrawString(Font, label,
                    new Vector2(button.X + (button.Width - labelSize.X) / 2f, button.Y + (button.Height - labelSize.Y) / 2f),
                    hovered ? Color.White : new Color(230, 220, 255));
            }
        }

        // While suspended, an open profile is drawn; otherwise the screen is dimmed to 70% black
        // and the settings and name banner are drawn.
        if (isSuspended)
        {
            if (profile != null && profile.IsOpen())
            {
                profile.Draw(spriteBatch, ScreenWidth, ScreenHeight, false);
                if (ammoBar != null && isLoadingShown)
                    ammoBar.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            }
            else
            {
                spriteBatch.Draw(PixelTexture, new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.7f);
                DrawSettings();
                DrawNameBanner();
            }
        }

        if (Board != null)
        {
            Board.Draw(spriteBatch);
            // && binds tighter than ||, so the difficulty view shows with no screen, or on a
            // loading screen once an active battle is finished.
            bool showDifficulty = HasNoScreen() || IsLoadingScreen() && ActiveBattle != null && ActiveBattle.IsFinished;
            if (DifficultyState != null && showDifficulty)
            {
                DifficultyState.Draw(spriteBatch);
                DifficultyState.DrawOverlay(spriteBatch);
            }
            SelectionListener.Draw(spriteBatch);
            Resources.Draw(spriteBatch);
            timer.DrawBar(spriteBatch);
            progressPanel.Draw(spriteBatch);
            DrawHud2();
        }

        // With no modal open, overlays, tile details and the highlight backdrop draw here, beneath
        // the panels. With a modal open, they draw later, above the panels.
        bool modalOpen = Highlight?.IsOpen() ?? false;
        if (!modalOpen)
        {
            DrawOverlays();
            DrawTileDetails();
            Highlight?.DrawBackdrop(spriteBatch);
        }

        PositionPanel();
        if (Mode == GameState.Gameplay2)
            DrawSavingOverlay();
        DrawElementOverlay();
        DrawEffects();
        DrawTooltip();
        DrawHeroPanel();
        DrawHeroPanel2();
        DrawHud3();
        DrawHealthBar();
        DrawMissionUi();
        DrawBanner();
        global::Boss.BossAttacks.DrawHud(spriteBatch);
        DrawMessages();
        RefreshPlacementPreview();
        Board?.DrawTop(spriteBatch);

        // The dragged item's icon is drawn with its top-left corner at the mouse position.
        if (DraggedItem != null)
        {
            MouseState mouse = global::Boss.MouseInput.GetState();
            Texture2D icon = ((Item)DraggedItem).GetIcon();
            if (icon != null)
                spriteBatch.Draw(icon, new Vector2(mouse.X, mouse.Y), Color.White);
        }

        extraPanelOne?.Draw(spriteBatch, ScreenWidth, ScreenHeight);
        DialogBox?.Draw(spriteBatch);
        Scoreboard?.Draw(spriteBatch, ScreenWidth, ScreenHeight);
        WeaponWheel?.Draw(spriteBatch);
        Journal?.Draw(spriteBatch);
        MapLegend?.Draw(spriteBatch);
        ActionQueue.Draw(spriteBatch);
        // The sound bank panel is hidden while the game is suspended.
        if (!isSuspended)
            soundBank.Draw(spriteBatch);
        inventory?.Draw(spriteBatch);
        LootTable?.Draw(spriteBatch);
        Compass?.Draw(spriteBatch);
        ChatBox?.Draw(spriteBatch);
        Dispatcher?.Draw(spriteBatch);
        Achievements?.Draw(spriteBatch);
        AchievementTracker?.Draw(spriteBatch);
        CutsceneDirector?.Draw(spriteBatch);
        dialogue?.Draw(spriteBatch);

        // The minimap draws only before the world is ready, with no targets and the setting on.
        // When targets exist, the dimmed full-screen version further down draws instead.
        if (entityPainter != null && !IsWorldReady() && !HasTargets() && SettingsManager.Current.ShowMinimap)
            entityPainter.Draw(spriteBatch, Player.Position);
        backgroundPainter?.Draw(spriteBatch, ScreenWidth, ScreenHeight);

        // During Gameplay2 an open modal suppresses overlays entirely, because neither this block
        // nor the earlier one runs.
        if (modalOpen && Mode != GameState.Gameplay2)
        {
            DrawOverlays();
            if (Highlight.ShowsDetails())
                DrawTileDetails();
            if (Highlight.HasBody())
                Highlight.DrawBody(spriteBatch);
        }

        // Synchronizer draws when there is no highlight or when the highlight shows details.
        if (Highlight?.ShowsDetails() ?? true)
            Synchronizer?.Draw(spriteBatch);
        Highlight?.Draw(spriteBatch);
        Highlight?.DrawButtons(spriteBatch);
        Highlight?.DrawTitle(spriteBatch);
        Highlight?.DrawCursor(spriteBatch);
        actionTimer.Draw(spriteBatch);
        manaPanel.Draw(spriteBatch);
        chatPanel.Draw(spriteBatch);
        CommitPendingPlacement();
        effects2?.Draw(spriteBatch, ScreenWidth, ScreenHeight);
        DrawHud();
        DrawMissionHints();
        global::Game.Ui.Notifier.Draw(spriteBatch);
        global::Game.Ui.Achievements.Draw(spriteBatch);
        global::Game.Ui.NotificationPopup.Draw(spriteBatch);
        global::Gameplay.Ui.FloatingText.DrawScreen(spriteBatch, FontMedium);
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.MenuLabel());
        DrawDragRectangle(spriteBatch);
        if (entityPainter != null && !IsWorldReady() && HasTargets())
        {
            spriteBatch.Draw(pixelTexture2.Pixel(), new Rectangle(0, 0, ScreenWidth, ScreenHeight), Color.Black * 0.55f);
            entityPainter.Draw(spriteBatch, Player.Position);
        }

        if (MessageLog != null && MessageLog.IsVisible() && !isSuspended)
            MessageLog.Draw(spriteBatch);

        DrawBiomeTitle();
        if (SettingsManager.Current.ShowFps)
            DrawFrameRate(gameTime);
        if (isBusy && Mode != GameState.Gameplay2 && !isSuspended)
            DrawTitleCard();

        // When the timer popup draws, the tooltip and any open suspended profile are drawn again
        // so they sit above the popup.
        if (timer.DrawPopup(spriteBatch))
        {
            DrawTooltip();
            if (isSuspended && profile != null && profile.IsOpen())
            {
                profile.Draw(spriteBatch, ScreenWidth, ScreenHeight, false);
                if (ammoBar != null && isLoadingShown)
                    ammoBar.Draw(spriteBatch, ScreenWidth, ScreenHeight);
            }
        }
        Profiler.End();

        Profiler.Begin(Localization.LocalizedText.UiLabel());
        // UiDesktop renders after the HUD batch ends, so it lies on top of everything else.
        // EndFrame closes profiling only after every section has ended.
        spriteBatch.End();
        UiDesktop.Render();
        Profiler.End();
        Profiler.EndFrame();

        base.Draw(gameTime);
    }
}
