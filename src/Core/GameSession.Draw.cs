/*
 * Renders one frame for the game, choosing among mutually exclusive screens by early return: the
 * level dialog after a confirmation, the map list, the map editor, a reduced screen for the Ended
 * mode, the main menu when IsTyping is false, and otherwise the full in-game world. The world path
 * first runs offscreen passes (light map, ripple distortion, terrain relief), then draws the world
 * in a sprite batch under Camera2's transform. It then runs bloom and colour grading, and finally
 * draws HUD and dialogs in a second batch under the UI scale matrix. Every branch closes the
 * batches it opens before calling base.Draw. Small helpers sit below: an FPS readout averaged over
 * half-second windows, placement of a notice rectangle, label text measuring, and a key-to-string
 * lookup.
 */
using System;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Settings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core
{
public partial class GameSession : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Called by the framework once per frame. ScreenWidth and ScreenHeight are recomputed here in
    /// UI units, not pixels, and every UI batch below uses GetUiScaleMatrix so its coordinates
    /// match those units.
    /// </summary>
    protected override void Draw(GameTime gameTime)
    {
        this.DrawPanel();
        base.GraphicsDevice.Clear(Color.Black);
        this.ApplyRenderSettings();
        // The scale is sampled before and after RefreshUiScale(), so layout is redone only on frames where it
        // differs.
        float previousScale = GameSession.GetUiScale();
        RefreshUiScale();
        bool scaleChanged = previousScale != GameSession.GetUiScale();
        this.ScreenWidth = (int)Math.Round(base.GraphicsDevice.Viewport.Width / GameSession.GetUiScale());
        this.ScreenHeight = (int)Math.Round(base.GraphicsDevice.Viewport.Height / GameSession.GetUiScale());
        // Only on frames where the scale changed do items, the minimap and the leaderboard re-lay
        // out to the new logical size; this avoids repeating the layout every frame.
        if (scaleChanged)
        {
            this.LayoutItems();
            this.Minimap?.UpdateLayout(this.ScreenWidth, this.ScreenHeight);
            this.Leaderboard?.SetViewport(this.ScreenWidth, this.ScreenHeight);
        }
        // Once confirmAccepted is set, only the level dialog is drawn and isProgressVisible is
        // raised. World, menu and HUD drawing are skipped for the frame.
        if (this.confirmAccepted)
        {
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.DrawLevelDialog();
            this.spriteBatch.End();
            this.isProgressVisible = true;
            base.Draw(gameTime);
            return;
        }
        // The map list takes over only when Mode is MapList, the list exists and it reports itself
        // active; otherwise control falls through to the later checks.
        if (this.Mode == Alignment.MapList && this.mapList != null && this.mapList.IsActive)
        {
            base.GraphicsDevice.Clear(Color.Black);
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.DrawBackdrop();
            this.mapList.Draw(this.spriteBatch);
            this.spriteBatch.End();
            base.Draw(gameTime);
            return;
        }
        if (this.Mode == Alignment.MapEditor && this.mapEditor != null && this.mapEditor.IsActive)
        {
            // The editor clears to a dark purple instead of black and draws nothing but the editor
            // itself.
            base.GraphicsDevice.Clear(new Color(20, 15, 30));
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.mapEditor.Draw(this.spriteBatch);
            this.spriteBatch.End();
            base.Draw(gameTime);
            return;
        }
        // In Ended mode while IsTyping, with a board and an input controller, only the input
        // controller and chat panel are drawn. ResetRedraw stands in for the light pass that this
        // branch skips.
        if (this.IsTyping && this.Mode == Alignment.Ended && this.HasBoard() && this.InputController != null)
        {
            base.GraphicsDevice.Clear(Color.Black);
            this.GetCamera().ResetRedraw();
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.InputController.Draw(this.spriteBatch);
            this.DrawChatPanel();
            this.spriteBatch.End();
            base.Draw(gameTime);
            return;
        }
        // Main-menu path. With dynamic lighting, DrawLightPass queues lights, RenderLightMap
        // renders them with DrawLogoBloom as a callback, and ClearLights empties the queue so the
        // lights do not carry into the next frame. The back buffer is cleared again before the
        // sprite passes.
        if (!this.IsTyping)
        {
            base.GraphicsDevice.Clear(Color.Black);
            if (SettingsManager.Current.DynamicLighting)
            {
                this.GetCamera().ClearColor = new Color(74, 64, 98);
                this.DrawLightPass();
                this.GetCamera().RenderLightMap(base.GraphicsDevice, this.spriteBatch, this.ScreenWidth, this.ScreenHeight, null, this.DrawLogoBloom);
                this.GetCamera().ClearLights();
                base.GraphicsDevice.Clear(Color.Black);
            }
            else
            {
                // Without lighting the camera still gets ResetRedraw, the same counterpart used by
                // the world path.
                this.GetCamera().ResetRedraw();
            }
            // The backdrop layers are drawn first. Composite then lays the light map over them,
            // and the logo, slot cards and portrait are drawn afterwards so they sit above the lit
            // backdrop.
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.DrawBackdrop();
            this.DrawSparkles();
            this.DrawOrbs();
            this.DrawMotes();
            this.spriteBatch.End();
            this.GetCamera().Composite(this.spriteBatch, this.ScreenWidth, this.ScreenHeight, null, null, GameSession.GetUiScaleMatrix());
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.DrawLogo();
            this.DrawSlotCards();
            this.DrawSelectedSlot();
            this.DrawPortrait();
            this.spriteBatch.End();
            // DrawMenuGlows is called while no batch of this method is open, between one End and
            // the next Begin.
            this.GetParticleSystem().DrawMenuGlows(this.spriteBatch, this.glowTexture);
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
            this.GetParticleSystem().Draw(this.spriteBatch);
            // The menu overlays are drawn in a fixed order inside one batch, so each later one
            // covers the earlier ones where they overlap. Each overlay is drawn only while its own
            // flag is set.
            if (this.SettingsDialog != null && this.settingsChanged)
            {
                this.SettingsDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
            }
            if (this.credits != null && this.creditsOpen)
            {
                this.credits.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
            }
            if (this.accountMenu != null && this.accountMenuOpen)
            {
                this.accountMenu.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
            }
            if (this.characterSelect != null && this.isWaitingInput)
            {
                this.characterSelect.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
            }
            if (this.isConfirmShown && this.mapSelect != null && this.mapSelect.IsActive)
            {
                this.mapSelect.Draw(this.spriteBatch);
            }
            if (this.versusOpen && this.versusPanel != null && this.versusPanel.IsOpen())
            {
                this.versusPanel.Draw(this.spriteBatch);
            }
            // The dialog is created lazily the first time UpdateChecker reports a pending update
            // and is then reused on every later frame.
            if (UpdateChecker.IsUpdatePending)
            {
                if (this.gameOverDialog == null)
                {
                    this.gameOverDialog = new global::Hud.GameOverDialog(this.Font, this.pixelTexture);
                }
                this.gameOverDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
            }
            this.spriteBatch.End();
            base.Draw(gameTime);
            return;
        }
        // World rendering needs IsTyping, a Grid and Camera2. Lighting and bloom are both gated on
        // this, together with their user settings.
        bool hasWorld = this.IsTyping && this.Grid != null && this.Camera2 != null;
        bool useLighting = hasWorld && SettingsManager.Current.DynamicLighting;
        bool useBloom = hasWorld && SettingsManager.Current.BloomEnabled;
        if (useBloom && !this.Scoring.EffectsLoaded)
        {
            if (this.textures?.postEffect03 != null && this.textures.postEffect04 != null)
            {
                this.Scoring.SetEffects(this.textures.postEffect03, this.textures.postEffect04);
            }
        }
        useBloom = (useBloom && this.Scoring.EffectsLoaded);
        bool useGrading = hasWorld && SettingsManager.Current.ColorGradingEnabled;
        if (useGrading && !this.Achievements.HasEffect && this.textures?.postEffect05 != null)
        {
            this.Achievements.SetEffect(this.textures.postEffect05);
        }
        useGrading = (useGrading && this.Achievements.HasEffect);
        // The particle batch effect is set once postEffect06 exists. This does not depend on
        // hasWorld.
        if (!ParticleBatch.IsAvailable && this.textures?.postEffect06 != null)
        {
            ParticleBatch.SetEffect(this.textures.postEffect06);
        }
        // Terrain relief needs lighting, its setting, isometric mode, no external projector, and
        // postEffect07. The result also switches the camera's UseBlur for this frame.
        bool useRelief = useLighting && SettingsManager.Current.TerrainReliefEnabled && IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled && this.textures?.postEffect07 != null;
        this.GetCamera().UseBlur = useRelief;
        float deltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // The grade is Neutral unless the grid reports IsAmbient. In that case Desert maps to
        // Vivid, Ice to Cool, Water to Neutral, and any other biome to Warm. SetTargetGrade stores
        // the choice and Interpolate is then advanced by the frame's elapsed seconds.
        if (useGrading)
        {
            ColorGrader.ColorGrade grade = ColorGrader.Neutral;
            if (this.Grid.IsAmbient())
            {
                switch (this.Grid.Biome)
                {
                    case RoguelikeBiome.Desert:
                        grade = ColorGrader.Vivid;
                        break;
                    case RoguelikeBiome.Ice:
                        grade = ColorGrader.Cool;
                        break;
                    case RoguelikeBiome.Water:
                        grade = ColorGrader.Neutral;
                        break;
                    default:
                        grade = ColorGrader.Warm;
                        break;
                }
            }
            this.Achievements.SetTargetGrade(in grade);
            this.Achievements.Interpolate(deltaSeconds);
        }
        // The light map is rendered at the full pixel viewport, not the UI size.
        // Grid.DrawEffectLayer is passed as an extra draw callback only while a layout is active.
        // ClearLights then empties the queue for the next frame. Profiler sample labels come from
        // StringTable.
        if (useLighting)
        {
            Profiler.BeginSample(StringTable.eJ());
            LightRenderer lights = this.GetCamera();
            // With an active layout, the boss ambient colour wins, then the fixed dark colour when
            // placing, then OverrideTint, then the default. The result is brightened by 1.15 on every
            // channel, e.g. (30, 24, 46) becomes about (34, 27, 52); alpha stays clamped at 255.
            Color clearColor = !this.HasActiveLayout() ? this.LightingSource.ComputeTint(deltaSeconds, this.GetElapsedTime().TotalSeconds, this.hasLights) : ((App.Rendering.BossController.GetAmbientColor ?? (this.CanPlace ? new Color(7, 6, 14) : (this.OverrideTint ?? new Color(30, 24, 46)))) * 1.15f);
            lights.ClearColor = clearColor;
            this.DrawLighting();
            Action<SpriteBatch, GameCamera> drawEffects = null;
            // drawEffects stays null without an active layout or grid, so Render gets no extra
            // effect callback.
            if (this.HasActiveLayout() && this.Grid != null)
            {
                drawEffects = this.Grid.DrawEffectLayer;
            }
            this.GetCamera().Render(base.GraphicsDevice, this.spriteBatch, this.Camera2, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, null, drawEffects);
            this.GetCamera().ClearLights();
            Profiler.EndSample();
            base.GraphicsDevice.Clear(Color.Black);
        }
        else
        {
            // ResetRedraw is the no-lighting counterpart of the render above.
            this.GetCamera().ResetRedraw();
        }
        // Ripples are rendered only when grading is on and Camera2 exists; otherwise the system is
        // invalidated. ClearRipples runs on both paths, so ripples must be submitted again every
        // frame.
        if (useGrading && this.Camera2 != null)
        {
            RippleSystem.Render(base.GraphicsDevice, this.spriteBatch, this.Camera2, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, null);
            RippleSystem.ClearRipples();
        }
        else
        {
            RippleSystem.Invalidate();
            RippleSystem.ClearRipples();
        }
        // Relief renders only when useRelief holds and a camera exists. Otherwise EndFrame is
        // called so Options still closes its frame.
        if (useRelief && this.Camera2 != null)
        {
            Profiler.BeginSample(StringTable.ej());
            this.Options.Render(base.GraphicsDevice, this.spriteBatch, this.Camera2, this.Grid, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, null);
            Profiler.EndSample();
        }
        else
        {
            this.Options.EndFrame();
        }
        // The distortion target is handed to the grading effect only while RippleSystem.IsDirty;
        // otherwise null is passed.
        this.Achievements.SetBlend((RippleSystem.IsDirty ? RippleSystem.DistortionTarget : null), 9f);
        if (useBloom)
        {
            this.Scoring.BeginCapture(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
        }
        else if (useGrading)
        {
            this.Achievements.BeginCapture(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
        }
        // The 3D renderer draws before the world sprite batch opens, so every sprite below lands
        // on top of it.
        if (IsoGrid.ExternalProjectorEnabled && hasWorld && this.Renderer3D != null)
        {
            Profiler.BeginSample(StringTable.eK());
            this.Renderer3D.Draw(base.GraphicsDevice, this.Camera2, this.Grid, (float)this.GetElapsedTime().TotalSeconds);
            Profiler.EndSample();
        }
        Profiler.BeginSample(StringTable.ek());
        // The world batch uses point sampling with clamping and Camera2's transform. Without a
        // camera it draws untransformed.
        if (this.Camera2 != null)
        {
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, this.Camera2.Transform);
        }
        else
        {
            this.spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, null);
        }
        if (this.Grid != null)
        {
            this.Grid.DrawMap(this.spriteBatch, this.Camera2);
            this.Grid.DrawRoomTextures(this.spriteBatch, this.Camera2, this.textures.GetTexture052());
            if (this.Board != null)
            {
                this.DrawHoverOverlay();
            }
            Profiler.EndSample();
            Profiler.BeginSample(StringTable.eL());
            // World objects, the cursor tile and waypoints are drawn only once BuildingsByCell
            // exists.
            if (this.BuildingsByCell != null)
            {
                this.DrawWorld();
                this.DrawCursorTile(this.spriteBatch);
                this.DrawWaypoints(this.spriteBatch);
            }
            this.Grid?.DrawDecorations(this.spriteBatch, (float)this.GetElapsedTime().TotalSeconds);
        }
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.el());
        // Loot beacons receive the camera's visible bounds. Without a camera they fall back to the
        // viewport bounds.
        Rectangle visibleBounds = this.Camera2 != null ? this.Camera2.GetVisibleBounds() : base.GraphicsDevice.Viewport.Bounds;
        foreach (LootBeacon beacon in this.Rewards)
        {
            beacon.Draw(this.spriteBatch, this.Font, visibleBounds);
        }
        for (int k = 0; k < this.Spawners.Count; k++)
        {
            this.Spawners[k].DrawArea(this.spriteBatch);
        }
        AmbientEffects.DrawAuraRings(this.spriteBatch);
        this.ActiveLevel?.DrawWorld(this.spriteBatch);
        this.HitTester.DrawItems(this.spriteBatch);
        OrbitalEffects.DrawShadows(this.spriteBatch);
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.eM());
        // Isometric path. The grid's draw queue and fence segments are built first, then the world
        // is drawn. Projectiles are then sorted with entryComparer, and AdvanceTime is called with
        // each entry's Scale before that entry is drawn. The final float.MaxValue call passes a
        // value no Scale can exceed.
        if (IsoGrid.IsometricEnabled && this.Grid != null)
        {
            this.Grid.BuildDrawQueue();
            FenceRenderer.BuildSegments();
            this.DrawWorld(gameTime);
            this.Projectiles.Sort(GameSession.entryComparer);
            for (int j = 0; j < this.Projectiles.Count; j++)
            {
                this.AdvanceTime(this.Projectiles[j].Scale);
                this.DrawCommand(this.spriteBatch, this.Projectiles[j]);
            }
            this.AdvanceTime(float.MaxValue);
        }
        else
        {
            // Flat path. The local player renders only without an active layout. Enemies, heroes,
            // dialog heroes and agents follow in that order, and pending dialog heroes come last
            // so they overlap the rest.
            if (this.LocalPlayer != null && !this.HasActiveLayout())
            {
                this.LocalPlayer.Render(this.spriteBatch);
                this.UpdateParticles(gameTime);
            }
            if (this.ActiveLevel != null)
            {
                foreach (Enemy enemy in this.ActiveLevel.ActiveEnemies)
                {
                    enemy.Draw(this.spriteBatch);
                }
            }
            this.player?.DrawHero(this.spriteBatch);
            this.FallbackScreen?.DrawHero(this.spriteBatch);
            if (this.ActiveDialog != null)
            {
                foreach (HeroActor actor in this.ActiveDialog.GetHeroesById().Values)
                {
                    actor.Draw(this.spriteBatch);
                }
            }
            foreach (Hero hero in this.Agents)
            {
                hero.Draw(this.spriteBatch);
            }
            this.ActiveDialog2?.Hero()?.Draw(this.spriteBatch);
            if (this.ActiveDialog != null)
            {
                foreach (HeroActor actor in this.ActiveDialog.GetPendingHeroes().Values)
                {
                    actor.Draw(this.spriteBatch);
                }
            }
        }
        this.ActiveLevel?.DrawOverlays(this.spriteBatch);
        ChainLightning.DrawTrails(this.spriteBatch);
        BonusHud.Draw(this.spriteBatch);
        BoltEffects.Draw(this.spriteBatch);
        OrbEffects.Draw(this.spriteBatch);
        App.Rendering.BossController.DrawBossEffects(this.spriteBatch);
        ShockwaveEffect.Draw(this.spriteBatch);
        this.HitTester.Draw(this.spriteBatch);
        OrbitalEffects.DrawOrbitals(this.spriteBatch);
        // The static projectile list is drawn and then emptied, so its entries must be added again
        // each frame before Draw.
        for (int l = 0; l < Projectile.ActiveProjectiles.Count; l++)
        {
            Projectile.ActiveProjectiles[l].Draw(this.spriteBatch);
        }
        Projectile.ActiveProjectiles.Clear();
        PopupEffect.DrawAll(this.spriteBatch);
        // Titles, hints and labels for every building are drawn after all world sprites so the
        // text stays above them.
        if (this.BuildingsByCell != null)
        {
            foreach (Building building in this.BuildingsByCell.Values)
            {
                building.DrawTitle(this.spriteBatch);
                building.DrawHint(this.spriteBatch);
                building.DrawLabel(this.spriteBatch);
            }
        }
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.em());
        // With the external projector, the particle system is drawn by Renderer3D.DrawEffects after the
        // batch ends, so it is skipped here to avoid drawing it twice.
        if (!IsoGrid.ExternalProjectorEnabled)
        {
            this.GetParticleSystem().Draw(this.spriteBatch);
        }
        // ParticleField and Sparkles are drawn on both paths; only the particle system and the
        // field target are left to the external projector.
        ParticleField.Draw(this.spriteBatch);
        Sparkles.Draw(this.spriteBatch);
        if (!IsoGrid.ExternalProjectorEnabled)
        {
            ParticleField.DrawTarget(this.spriteBatch);
        }
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.eN());
        // Charge bars and overlays come after all bodies, so they sit above every character drawn
        // earlier.
        this.player?.DrawOverlay(this.spriteBatch);
        this.ActiveDialog2?.Hero()?.DrawCharge(this.spriteBatch);
        if (this.ActiveDialog != null)
        {
            foreach (HeroActor actor in this.ActiveDialog.GetHeroesById().Values)
            {
                actor.DrawCharge(this.spriteBatch);
            }
            foreach (HeroActor actor in this.ActiveDialog.GetPendingHeroes().Values)
            {
                actor.DrawCharge(this.spriteBatch);
            }
        }
        foreach (Hero hero in this.Agents)
        {
            hero.DrawOverlay(this.spriteBatch);
        }
        FloatingTextManager.DrawWorld(this.spriteBatch, this.HudFont);
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.en());
        // The world batch ends here, before any device-level pass, so none of the following passes
        // run inside an open batch.
        this.spriteBatch.End();
        Profiler.EndSample();
        if (IsoGrid.ExternalProjectorEnabled && hasWorld && this.Renderer3D != null)
        {
            Profiler.BeginSample(StringTable.eO());
            this.Renderer3D.DrawEffects(base.GraphicsDevice, this.GetParticleSystem(), (float)this.GetElapsedTime().TotalSeconds);
            Profiler.EndSample();
        }
        // The light map is composited over the world when ready. The relief texture and relief
        // output are supplied only while Options.IsRendering; otherwise both are null.
        if (this.GetCamera().LightMapReady)
        {
            Profiler.BeginSample(StringTable.eo());
            this.GetCamera().Composite(this.spriteBatch, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, this.Options.IsRendering ? this.textures?.postEffect07 : null, this.Options.IsRendering ? this.Options.OutputTexture : null, null);
            Profiler.EndSample();
        }
        Profiler.BeginSample(StringTable.eP());
        // Trails and the particle batch draw directly to the device after the light composite, so
        // they appear above it.
        TrailRenderer.DrawTrails(base.GraphicsDevice, this.Camera2, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
        ParticleBatch.Draw(base.GraphicsDevice, this.Camera2, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
        Profiler.EndSample();
        if (this.Scoring.IsCaptured)
        {
            Profiler.BeginSample(StringTable.ep());
            this.Scoring.ApplyBloom(base.GraphicsDevice, this.spriteBatch, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height, useGrading ? this.Achievements.EnsureTarget(base.GraphicsDevice, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height) : null);
            Profiler.EndSample();
        }
        // Grading applies its result after bloom has written into its target, or from its own
        // capture when bloom is off.
        if (useGrading)
        {
            Profiler.BeginSample(StringTable.eQ());
            this.Achievements.Apply(base.GraphicsDevice, this.spriteBatch, base.GraphicsDevice.Viewport.Width, base.GraphicsDevice.Viewport.Height);
            Profiler.EndSample();
        }
        Profiler.BeginSample(StringTable.eq());
        // The HUD batch uses the UI scale matrix, so coordinates here are in the
        // ScreenWidth/ScreenHeight units computed at the top.
        this.spriteBatch.Begin(SpriteSortMode.Deferred, null, null, null, null, null, GameSession.GetUiScaleMatrix());
        AmbientEffects.DrawFrostOverlay(this.spriteBatch);
        // The pulse progress is elapsed ticks over spawn ticks while a living player is spawning
        // under an active layout, e.g. 300 of 1200 gives 0.25. Otherwise -1 is passed.
        PulseOverlay.Draw(this.spriteBatch, this.textures?.GetTexture01(), this.ScreenWidth, this.ScreenHeight, (this.HasActiveLayout() && this.IsTyping && this.player != null && !this.player.IsDead2() && this.player.GetSpawnTicks() > 0L) ? (float)((double)this.player.GetElapsedTicks() / (double)this.player.GetSpawnTicks()) : -1f, this.GetElapsedTime().TotalSeconds);
        // Bottom button. The frame is inflated by 2 on each side, making it 4 wider and taller
        // than the button. Gold alpha is 0.9 on hover and 0.55 otherwise. The label is centred,
        // e.g. a 200-wide button with an 80-wide label starts the text 60 in.
        if (this.inputConsumed && this.IsTyping && !this.isDialogPending && this.textures?.GetTexture01() != null)
        {
            Rectangle buttonBounds = this.GetBottomButtonBounds();
            // ScaledMouse returns the position in UI units, matching the bounds from
            // GetBottomButtonBounds.
            bool hovered = buttonBounds.Contains(ScaledMouse.GetScaledState().Position);
            Rectangle frameBounds = buttonBounds;
            frameBounds.Inflate(2, 2);
            this.spriteBatch.Draw(this.textures.GetTexture01(), frameBounds, Color.Gold * (hovered ? 0.9f : 0.55f));
            this.spriteBatch.Draw(this.textures.GetTexture01(), buttonBounds, (hovered ? new Color(90, 60, 150) : new Color(45, 32, 80)) * 0.95f);
            string label = StringTable.eR();
            Vector2 labelSize = this.Font.MeasureString(label);
            this.spriteBatch.DrawString(this.Font, label, new Vector2(buttonBounds.X + (buttonBounds.Width - labelSize.X) / 2f, buttonBounds.Y + (buttonBounds.Height - labelSize.Y) / 2f), hovered ? Color.White : new Color(230, 220, 255));
        }
        // While a dialog is pending, a visible name input is drawn with the settings dialog over
        // it. Otherwise the screen is dimmed with 70% black before the settings and name box are
        // drawn.
        if (this.isDialogPending)
        {
            if (this.NameInputDialog != null && this.NameInputDialog.IsVisible())
            {
                this.NameInputDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight, false);
                if (this.SettingsDialog != null && this.settingsChanged)
                {
                    this.SettingsDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
                }
            }
            else
            {
                this.spriteBatch.Draw(this.pixelTexture, new Rectangle(0, 0, this.ScreenWidth, this.ScreenHeight), Color.Black * 0.7f);
                this.DrawSettings();
                this.DrawNameBox();
            }
        }
        if (this.Board != null)
        {
            this.Board.Draw(this.spriteBatch);
            // The quest panel is shown when IsNoDialog holds, or when ready with an active dialog
            // whose IsHost is true.
            bool showQuest = this.IsNoDialog() || (this.GetIsReady() && this.ActiveDialog != null && this.ActiveDialog.IsHost);
            if (this.Quest != null && showQuest)
            {
                this.Quest.Draw(this.spriteBatch);
                this.Quest.DrawOverlay(this.spriteBatch);
            }
            this.Leaderboard.Draw(this.spriteBatch);
            this.Economy.Draw(this.spriteBatch);
            this.Shop.DrawSlotSelection(this.spriteBatch);
            this.Hud3.Draw(this.spriteBatch);
            this.DrawHud();
        }
        bool canShowActions = this.Actions?.CanShow() ?? false;
        if (!canShowActions)
        {
            this.DrawOverlayPanels();
            this.DrawUnitCard();
            this.Actions?.DrawDropdownToggle(this.spriteBatch);
        }
        this.PositionNotice();
        if (this.Mode == Alignment.Ended)
        {
            this.DrawPaused();
        }
        this.DrawEmbers();
        this.DrawChatPanel();
        this.DrawAbilityButton();
        this.DrawHotbar();
        this.DrawSlotMeter();
        this.DrawDialogPanel();
        this.DrawBanner();
        App.Rendering.BossController.DrawBossHud(this.spriteBatch);
        this.DrawMessage();
        this.UpdateTurnState();
        this.Board?.DrawTooltip(this.spriteBatch);
        // The dragged item's icon is drawn with its top-left corner at the mouse position, and
        // only when it has an icon.
        if (this.DraggedItem != null)
        {
            MouseState mouse = ScaledMouse.GetScaledState();
            Texture2D icon = this.DraggedItem.Icon;
            if (icon != null)
            {
                Vector2 position = new Vector2(mouse.X, mouse.Y);
                this.spriteBatch.Draw(icon, position, Color.White);
            }
        }
        this.ActionPanel?.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
        this.Lobby?.Draw(this.spriteBatch);
        this.quests?.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
        this.BannerOverlay?.Draw(this.spriteBatch);
        this.MusicPlayer?.Draw(this.spriteBatch);
        this.EventBanner?.Draw(this.spriteBatch);
        this.helmet?.Draw(this.spriteBatch);
        this.AnimationPlayer?.DrawDialog(this.spriteBatch);
        this.CommandBar?.Draw(this.spriteBatch);
        this.HintPanel?.Draw(this.spriteBatch);
        this.Sidebar?.Draw(this.spriteBatch);
        this.OverlayMenu?.Draw(this.spriteBatch);
        this.Sound?.Draw(this.spriteBatch);
        this.ScoreBoard?.Draw(this.spriteBatch);
        this.InfoPanel?.Draw(this.spriteBatch);
        if (this.Minimap != null && !this.HasActiveLayout() && !this.HasListeners() && SettingsManager.Current.ShowMinimap)
        {
            this.Minimap.Draw(this.spriteBatch, this.LocalPlayer.Position);
        }
        this.AudioManager?.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
        if (canShowActions && this.Mode != Alignment.Ended)
        {
            this.DrawOverlayPanels();
            if (this.Actions.IsFinished())
            {
                this.DrawUnitCard();
            }
            if (this.Actions.IsBlurring())
            {
                this.Actions.DrawBlur(this.spriteBatch);
            }
        }
        // Hud's A call runs when Actions is null or reports IsFinished.
        if (this.Actions?.IsFinished() ?? true)
        {
            this.Hud?.A(this.spriteBatch);
        }
        this.Actions?.Draw(this.spriteBatch);
        this.Actions?.Draw3(this.spriteBatch);
        this.Actions?.DrawAnimated(this.spriteBatch);
        this.Actions?.DrawFront(this.spriteBatch);
        this.AnimationQueue.Draw(this.spriteBatch);
        this.ClickHandler.Draw(this.spriteBatch);
        this.Collision.Draw(this.spriteBatch);
        this.ProcessPointerRelease();
        this.Hud2?.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
        Toasts.Draw(this.spriteBatch);
        ToastOverlay.Draw(this.spriteBatch);
        FloatingTextManager.DrawOverlay(this.spriteBatch, this.HudFont);
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.er());
        this.DrawSelectionBox(this.spriteBatch);
        if (this.Minimap != null && !this.HasActiveLayout() && this.HasListeners())
        {
            this.spriteBatch.Draw(this.textures.GetTexture01(), new Rectangle(0, 0, this.ScreenWidth, this.ScreenHeight), Color.Black * 0.55f);
            this.Minimap.Draw(this.spriteBatch, this.LocalPlayer.Position);
        }
        // The tutorial is hidden while a dialog is pending so it does not cover the name input.
        if (this.Tutorial != null && this.Tutorial.IsEnabled && !this.isDialogPending)
        {
            this.Tutorial.Draw(this.spriteBatch);
        }
        this.DrawBanner2();
        if (SettingsManager.Current.ShowFps)
        {
            this.DrawFpsCounter(gameTime);
        }
        // The menu overlay appears when IsGameOver2 is set, outside Ended mode, and with no dialog
        // pending.
        if (this.IsGameOver2 && this.Mode != Alignment.Ended && !this.isDialogPending)
        {
            this.DrawMenuOverlay();
        }
        // While the shop reports true, DrawChatPanel and the name input are drawn again so they sit above it.
        if (this.Shop.DrawMenu(this.spriteBatch))
        {
            this.DrawChatPanel();
            if (this.isDialogPending && this.NameInputDialog != null && this.NameInputDialog.IsVisible())
            {
                this.NameInputDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight, false);
                if (this.SettingsDialog != null && this.settingsChanged)
                {
                    this.SettingsDialog.Draw(this.spriteBatch, this.ScreenWidth, this.ScreenHeight);
                }
            }
        }
        Profiler.EndSample();
        Profiler.BeginSample(StringTable.eS());
        // The HUD batch ends before Desktop.Render, which draws outside it. EndFrame closes the
        // profiler frame after the last sample.
        this.spriteBatch.End();
        this.Desktop.Render();
        Profiler.EndSample();
        Profiler.EndFrame();
        base.Draw(gameTime);
    }

    /// <summary>
    /// lastScore counts frames and textPulse accumulates seconds. Once at least 0.5 s have passed,
    /// scoreAnim becomes frames over elapsed time, e.g. 31 frames in 0.51 s gives about 60.8. Both
    /// counters are then reset.
    /// </summary>
    private void DrawFpsCounter(GameTime gameTime)
    {
        this.lastScore++;
        this.textPulse += (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (this.textPulse >= 0.5f)
        {
            this.scoreAnim = this.lastScore / this.textPulse;
            this.lastScore = 0;
            this.textPulse = 0f;
            // Clearing the cached text forces it to be rebuilt and measured again only once per
            // averaging window, not every frame.
            this.lastStatusText = null;
        }
        if (this.lastStatusText == null)
        {
            this.lastStatusText = $"{StringTable.es()}{this.scoreAnim.ToString(StringTable.DX())}";
            this.HeaderSize = this.Font.MeasureString(this.lastStatusText);
        }
        string text = this.lastStatusText;
        Vector2 position = new Vector2(10f, 10f);
        // The text is drawn at 0.8 scale, so the cached size is scaled to match. For example, a
        // 100x20 measure gives 80x16, a box at (5, 7, 90, 22), and an outline at (4, 6, 92, 24).
        Vector2 size = this.HeaderSize * 0.8f;
        Rectangle bounds = new Rectangle((int)position.X - 5, (int)position.Y - 3, (int)size.X + 10, (int)size.Y + 6);
        Color background = new Color(12, 10, 22) * 0.8f;
        Color border = new Color(138, 43, 226) * 0.5f;
        // Rates of 55 or more are green, 30 up to 55 are gold, and anything lower is red.
        Color textColor = (this.scoreAnim >= 55f) ? new Color(100, 255, 100) : ((this.scoreAnim >= 30f) ? new Color(255, 215, 0) : new Color(255, 80, 80));
        Rectangle outline = bounds;
        outline.Inflate(1, 1);
        // The outline is drawn first and the background over it, leaving a one-unit border visible
        // around the box.
        this.spriteBatch.Draw(this.pixelTexture, outline, border);
        this.spriteBatch.Draw(this.pixelTexture, bounds, background);
        this.spriteBatch.DrawString(this.Font, text, position, textColor, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Sets ViewportBounds only when a matching building exists; otherwise it keeps its last value.
    /// </summary>
    public void PositionNotice()
    {
        // The search stops at the first building whose Kind equals the StringTable value. With no
        // match, ViewportBounds keeps its previous value.
        bool found = false;
        foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
        {
            if (building.Kind == StringTable.eT())
            {
                found = true;
                break;
            }
        }
        if (found)
        {
            int screenWidth = GameSession.GetInstance().ScreenWidth;
            int screenHeight = GameSession.GetInstance().ScreenHeight;
            int width = 280;
            int height = 50;
            int margin = 20;
            // The rectangle sits 20 from the right edge and 100 above the bottom. On a 1280x720
            // logical screen it is (980, 570, 280, 50).
            Rectangle bounds = new Rectangle(screenWidth - width - margin, screenHeight - height - 100, width, height);
            GameSession.GetInstance().ViewportBounds = bounds;
        }
    }

    /// <summary>
    /// Non-printable characters are stripped first, so the stored text and the measured size
    /// describe the same string. The measured size is written to the anchor's Position field.
    /// </summary>
    private void SetLabelText(ref TextAnchor anchor, string text)
    {
        text = GameSession.StripNonPrintable(text);
        anchor.Text = text;
        anchor.Position = this.Font.MeasureString(text);
    }

    /// <summary>
    /// Each of the ten LoreKey members listed, upper and lower case being distinct, maps to its own
    /// StringTable string. Any other value falls back to the enum member's name via ToString.
    /// </summary>
    private static string LocalizeBiomeName(LoreKey key)
    {
        string name;
        switch (key)
        {
            case LoreKey.A:
                name = StringTable.et();
                break;
            case LoreKey.a:
                name = StringTable.bg();
                break;
            case LoreKey.B:
                name = StringTable.bf();
                break;
            case LoreKey.b:
                name = StringTable.bI();
                break;
            case LoreKey.C:
                name = StringTable.eU();
                break;
            case LoreKey.c:
                name = StringTable.bQ();
                break;
            case LoreKey.D:
                name = StringTable.eu();
                break;
            case LoreKey.d:
                name = StringTable.eV();
                break;
            case LoreKey.E:
                name = StringTable.ev();
                break;
            case LoreKey.e:
                name = StringTable.eW();
                break;
            default:
                name = key.ToString();
                break;
        }
        return name;
    }
}
}
