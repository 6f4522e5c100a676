/*
 * Builds the three kinds of play level (a generated dungeon, a level from map-editor data, and a
 * bare level) and tears play state down again to rebuild the seven-button main menu. Each builder
 * replaces tileMap first and then derives the enemy spawner, battle object, tile grid and painters
 * from it, so the map has to exist before those steps run. Spawn positions go from
 * tileMap.Hotspots through FindNearestOpenTile and TileToScreen into Player.lte. The name box and
 * the chat line both use the Keyboard field as the previous-frame snapshot, so a key acts only on
 * the frame it goes down. In this file each Messages.Add is paired with a LogTimes.Add of 0, so
 * the two lists grow together.
 */
namespace Gameplay
{
    using Buffers;
    using Game.Ui;
    using Boss;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework;
    using Myra.Graphics2D.UI;
    using Microsoft.Xna.Framework.Graphics;
    using EvvaBex.MapEditor;
    using Microsoft.Xna.Framework.Media;
    using System.Runtime.InteropServices;
    using System.Net.Sockets;
    using Open.Nat;
    using LiteNetLib;
    using LiteNetLib.Utils;
    using Velopack;
    using EvvaBex.Interfaces;
    using System.Net.Http;
    using System.Text.Json;
    using System.Timers;
    
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Win32 import of SystemParametersInfo, which writes its result into the WorkAreaRect
        /// passed by reference and returns whether the call succeeded.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref MainGame.WorkAreaRect rect, int winIni);

        /// <summary>
        /// Queues the custom-map load as named steps rather than doing the work inline. Each step
        /// is a method on one MapLoadActions object, so state one step leaves on that object is
        /// visible to the later steps.
        /// </summary>
        public void LoadCustomMap(EvvaBex.MapEditor.CustomMapData mapData, bool isPreview = false)
        {
            // This single instance is shared by all ten delegates below. Owner and map data must
            // be set on it before RunSequence receives those delegates.
            MainGame.MapLoadActions actions = new MainGame.MapLoadActions();
            actions.owner = this;
            actions.mapData = mapData;
            if ((actions.mapData == null))
            {
                // A null map returns before isCustomMapPreview is touched, so the preview flag
                // keeps whatever value the last successful call left.
                return;
            }
            this.isCustomMapPreview = isPreview;
            // Ten label/action pairs, each label taken from the localization table. The array
            // order is the order the steps are handed to RunSequence, and the null second argument
            // is passed through unchanged.
            this.RunSequence(new System.ValueTuple<string, System.Action>[] {
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.GG(), new System.Action(actions.ApplyMapLayout)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.Gg(), new System.Action(actions.LoadTmxMap)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.GH(), new System.Action(actions.BuildMobSpawns)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.Gh(), new System.Action(actions.BuildPlayerSpawns)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.GI(), new System.Action(actions.BuildTileGridAndSpawns)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.Gi(), new System.Action(actions.InitializeTextureAndMode)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.GJ(), new System.Action(actions.PlaceCameraOnSpawn)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.Gj(), new System.Action(actions.CreateEntityPainter)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.GK(), new System.Action(actions.SpawnTowers)),
                        new System.ValueTuple<string, System.Action>(Localization.LocalizedText.Gk(), new System.Action(actions.InitializeBackgroundAndMessage))}, null);
        }

        /// <summary>
        /// Sets up a procedurally generated level. The map is generated first, then the tile grid
        /// is sized from its Tiles array, and after that the player is placed on a hotspot and the
        /// drawing helpers are created.
        /// </summary>
        private void BuildDefaultLevel()
        {
            // The mode and the reset run before any new objects are built, so nothing built below
            // is cleared by ResetGameState.
            this.Mode = global::Gameplay.GameState.A;
            ResetGameState();
            this.ScreenManager = new global::Game.Ui.DesktopMenu(this.UiDesktop, 6, default(System.Nullable<Microsoft.Xna.Framework.Point>), default(System.Nullable<Myra.Graphics2D.Thickness>));
            this.Camera = new d(base.GraphicsDevice.Viewport);
            this.menuButtons.Clear();
            this.tileMap = new global::Game.DungeonMap(base.Content, base.GraphicsDevice);
            // The spawner receives the map's AltRects dictionary before Generate runs below.
            this.Enemies = new global::Game.EnemySpawner(this.tileMap.AltRects);
            // An account session is used only when hasAccount is also true. That path also posts
            // the fz message to the log, and the other path passes only the hasAccount flag.
            if ((this.hasAccount && (this.accountSession != null)))
            {
                this.ActiveBattle = new global::Gameplay.Ui.Battle(true, this.accountSession);
                this.Messages.Add(Localization.LocalizedText.fz());
                this.LogTimes.Add(0);
            }
            else
            {
                this.ActiveBattle = new global::Gameplay.Ui.Battle(true, this.hasAccount);
            }
            this.ActiveBattle.a(Localization.LocalizedText.Ga());
            this.tileMap.Generate();
            // Grid dimensions come from the generated Tiles array. If Generate were moved below
            // this line, the grid would be sized from the ungenerated map.
            this.tileGrid = new global::Game.Tile[this.tileMap.Tiles.GetLength(0), this.tileMap.Tiles.GetLength(1)];
            this.tileMap.BuildRoomBounds();
            RefreshEncounter();
            this.ActiveBattle.A(this.tileMap);
            this.chatVisible = true;
            // With no hotspots the player is left wherever it already was and only the later
            // fields are set.
            if (((this.tileMap.Hotspots != null) 
                        && (this.tileMap.Hotspots.Count > 0)))
            {
                // The hotspot is picked with Player.A() modulo the hotspot count. For example,
                // with 3 hotspots and Player.A() equal to 5, index 2 is used, so different A()
                // values spread over the list.
                Microsoft.Xna.Framework.Point hotspot = this.tileMap.Hotspots[(this.Player.A() % this.tileMap.Hotspots.Count)];
                Microsoft.Xna.Framework.Point spawnTile = this.tileMap.FindNearestOpenTile(hotspot, 12);
                // The open tile found near the hotspot is turned into a screen position by
                // TileToScreen and stored in Player.lte.
                this.Player.lte = this.TileToScreen(spawnTile);
            }
            // A 1×1 white texture that SpriteBatch can stretch and tint to draw solid rectangles,
            // such as the name box and its borders. A new one is created on every level build.
            this.pixelTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(base.GraphicsDevice, 1, 1);
            this.pixelTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[] {
                        Microsoft.Xna.Framework.Color.White});
            // Background renderer sized to the current screen, with an RGB(33, 28, 28) color, the
            // 1×1 texture, pixelTexture2 and the font.
            this.Board = new global::Gameplay.Ui.BackgroundRenderer(this.pixelTexture, this.ScreenWidth, this.ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), this.pixelTexture2, this.Font);
            if ((this.ActiveBattle != null))
            {
                this.Player.ltg = 2000;
            }
            // The entity painter is tied to this level's tileMap, so it is rebuilt whenever the
            // map is replaced.
            this.entityPainter = new global::Game.EntityPainter(this.tileMap, this.pixelTexture2.A());
            this.entityPainter.A(this.ScreenWidth, this.ScreenHeight);
            this.backgroundPainter = new global::Buffers.BackgroundPainter();
            this.backgroundPainter.A(this.pixelTexture2.A(), this.Font);
        }
        
        /// <summary>
        /// Builds a level from map-editor data instead of generating one. Mob spawners become
        /// AltRects and player spawns become Hotspots. If the data has no usable mob spawner, a
        /// fallback open tile is chosen. A null map falls back to BuildDefaultLevel.
        /// </summary>
        private void BuildCustomLevel(EvvaBex.MapEditor.CustomMapData mapData)
        {
            if ((mapData == null))
            {
                this.BuildDefaultLevel();
                return;
            }
            this.Mode = global::Gameplay.GameState.A;
            ResetGameState();
            this.ScreenManager = new global::Game.Ui.DesktopMenu(this.UiDesktop, 6, default(System.Nullable<Microsoft.Xna.Framework.Point>), default(System.Nullable<Myra.Graphics2D.Thickness>));
            this.Camera = new d(base.GraphicsDevice.Viewport);
            this.menuButtons.Clear();
            this.tileMap = new global::Game.DungeonMap(base.Content, base.GraphicsDevice);
            // Loads the grid and sub-grid from the editor data. The map is then flagged as
            // generated and its grids are allocated, with no call to Generate.
            this.tileMap.LoadWithBlockers(mapData.GetGridAsArray(), mapData.GetSubGridAsArray());
            this.tileMap.IsGenerated = true;
            this.tileMap.AllocateGrids();
            // Clears before filling, so only the editor's spawners are present afterwards.
            this.tileMap.AltRects.Clear();
            System.Collections.Generic.IEnumerator<EvvaBex.MapEditor.PointData> mobSpawners = mapData.MobSpawners.GetEnumerator();
            try
            {
                for (
                ; mobSpawners.MoveNext(); 
                )
                {
                    EvvaBex.MapEditor.PointData spawner = mobSpawners.Current;
                    Microsoft.Xna.Framework.Point spawnerTile = spawner.ToPoint();
                    // Points with a negative X or Y are skipped. Duplicate points overwrite the
                    // same dictionary key, so each tile holds at most one rectangle.
                    if (((spawnerTile.X >= 0) 
                                && (spawnerTile.Y >= 0)))
                    {
                        // Converts the tile into a pixel rectangle one tile wide and high. For
                        // example, tile (3, 4) with a TileSize of 32 becomes (96, 128, 32, 32).
                        this.tileMap.AltRects[spawnerTile] = new Microsoft.Xna.Framework.Rectangle((spawnerTile.X * this.tileMap.TileSize()), (spawnerTile.Y * this.tileMap.TileSize()), this.tileMap.TileSize(), this.tileMap.TileSize());
                    }
                }
            }
            finally
            {
                // The enumerator is disposed in finally, so it is released even if a spawner
                // conversion throws.
                mobSpawners.Dispose();
            }
            // Fallback when no valid mob spawner exists. The scan skips the outer border and takes
            // the first tile whose value is 0, so exactly one spawn rect is added if any such tile
            // exists and none otherwise.
            if ((this.tileMap.AltRects.Count == 0))
            {
                int x = 1;
                for (
                ; (x < (this.tileMap.Rows() - 1)); 
                )
                {
                    int y = 1;
                    for (
                    ; (y < (this.tileMap.Columns() - 1)); 
                    )
                    {
                        // x runs over Rows and is the first Tiles index, and y runs over Columns
                        // and is the second.
                        if ((this.tileMap.Tiles[x, y] == 0))
                        {
                            Microsoft.Xna.Framework.Point openTile = new Microsoft.Xna.Framework.Point(x, y);
                            this.tileMap.AltRects[openTile] = new Microsoft.Xna.Framework.Rectangle((x * this.tileMap.TileSize()), (y * this.tileMap.TileSize()), this.tileMap.TileSize(), this.tileMap.TileSize());
                            // This break leaves only the inner loop. The count check below then
                            // stops the outer loop at the same tile.
                            break;
                        }
                        y = (y + 1);
                    }
                    if ((this.tileMap.AltRects.Count > 0))
                    {
                        break;
                    }
                    x = (x + 1);
                }
            }
            // Hotspots are rebuilt from the editor's player spawns in their stored order. Negative
            // points are dropped, and duplicates are kept.
            this.tileMap.Hotspots.Clear();
            System.Collections.Generic.IEnumerator<EvvaBex.MapEditor.PointData> playerSpawns = mapData.PlayerSpawns.GetEnumerator();
            try
            {
                for (
                ; playerSpawns.MoveNext(); 
                )
                {
                    EvvaBex.MapEditor.PointData playerSpawn = playerSpawns.Current;
                    Microsoft.Xna.Framework.Point playerTile = playerSpawn.ToPoint();
                    if (((playerTile.X >= 0) 
                                && (playerTile.Y >= 0)))
                    {
                        this.tileMap.Hotspots.Add(playerTile);
                    }
                }
            }
            finally
            {
                playerSpawns.Dispose();
            }
            // Decorations are applied only when the list is present and non-empty. Otherwise the
            // map keeps whatever decorations it had after loading.
            if (((mapData.Decorations != null) 
                        && (mapData.Decorations.Count > 0)))
            {
                this.tileMap.SetDecorations(mapData.Decorations);
            }
            // Built after AltRects is filled, so the spawner sees the editor spawners or the
            // fallback tile.
            this.Enemies = new global::Game.EnemySpawner(this.tileMap.AltRects);
            if ((this.hasAccount && (this.accountSession != null)))
            {
                this.ActiveBattle = new global::Gameplay.Ui.Battle(true, this.accountSession);
                this.Messages.Add(Localization.LocalizedText.fz());
                this.LogTimes.Add(0);
            }
            else
            {
                this.ActiveBattle = new global::Gameplay.Ui.Battle(true, this.hasAccount);
            }
            this.ActiveBattle.a(Localization.LocalizedText.Ga());
            // The grid is sized from Rows() and Columns() rather than from the Tiles array
            // lengths.
            this.tileGrid = new global::Game.Tile[this.tileMap.Rows(), this.tileMap.Columns()];
            this.tileMap.BuildRoomBounds();
            // Here the battle receives the map before RefreshEncounter runs, which is the reverse
            // of the order in BuildDefaultLevel.
            this.ActiveBattle.A(this.tileMap);
            RefreshEncounter();
            // Kept until ResetGame clears it. The map data is also handed to the tower spawner
            // right after.
            this.CurrentMap = mapData;
            EvvaBex.MapEditor.CustomMapTowerSpawner.SpawnAll(mapData);
            this.chatVisible = true;
            // Custom levels always start the player near the first player spawn, whatever
            // Player.A() returns.
            if ((this.tileMap.Hotspots.Count > 0))
            {
                Microsoft.Xna.Framework.Point spawnTile = this.tileMap.FindNearestOpenTile(this.tileMap.Hotspots[0], 12);
                this.Player.lte = this.TileToScreen(spawnTile);
            }
            this.pixelTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(base.GraphicsDevice, 1, 1);
            this.pixelTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[] {
                        Microsoft.Xna.Framework.Color.White});
            this.Board = new global::Gameplay.Ui.BackgroundRenderer(this.pixelTexture, this.ScreenWidth, this.ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), this.pixelTexture2, this.Font);
            // Set without the null check used in the other builders, because ActiveBattle was
            // assigned just above.
            this.Player.ltg = 2000;
            this.entityPainter = new global::Game.EntityPainter(this.tileMap, this.pixelTexture2.A());
            this.entityPainter.A(this.ScreenWidth, this.ScreenHeight);
            this.backgroundPainter = new global::Buffers.BackgroundPainter();
            this.backgroundPainter.A(this.pixelTexture2.A(), this.Font);
            // Adds the GL text followed by the map's name to the log, paired with a 0 in LogTimes.
            this.Messages.Add((Localization.LocalizedText.GL() + mapData.Name));
            this.LogTimes.Add(0);
        }
        
        /// <summary>
        /// Creates a playable shell with no generated or loaded map. It uses an empty spawner
        /// dictionary, a battle built with false as its first argument, and no entity painter.
        /// Unlike the other builders, it also clears effects and sets isInitialized.
        /// </summary>
        private void BuildEmptyLevel()
        {
            this.Mode = global::Gameplay.GameState.A;
            this.effects.Clear();
            ResetGameState();
            this.ScreenManager = new global::Game.Ui.DesktopMenu(this.UiDesktop, 6, default(System.Nullable<Microsoft.Xna.Framework.Point>), default(System.Nullable<Myra.Graphics2D.Thickness>));
            this.Camera = new d(base.GraphicsDevice.Viewport);
            this.menuButtons.Clear();
            this.tileMap = new global::Game.DungeonMap(base.Content, base.GraphicsDevice);
            // The grid is sized from a freshly constructed DungeonMap that has not been generated
            // or loaded.
            this.tileGrid = new global::Game.Tile[this.tileMap.Rows(), this.tileMap.Columns()];
            this.Enemies = new global::Game.EnemySpawner(new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, Microsoft.Xna.Framework.Rectangle>());
            this.ActiveBattle = new global::Gameplay.Ui.Battle(false, this.hasAccount);
            this.isInitialized = true;
            // The map name is set to the t text, the same text used elsewhere in this file to
            // empty the chat line.
            this.currentMapName = Localization.LocalizedText.t();
            this.pixelTexture = new Microsoft.Xna.Framework.Graphics.Texture2D(base.GraphicsDevice, 1, 1);
            this.pixelTexture.SetData<Microsoft.Xna.Framework.Color>(new Microsoft.Xna.Framework.Color[] {
                        Microsoft.Xna.Framework.Color.White});
            this.Board = new global::Gameplay.Ui.BackgroundRenderer(this.pixelTexture, this.ScreenWidth, this.ScreenHeight, new Microsoft.Xna.Framework.Color(33, 28, 28), this.pixelTexture2, this.Font);
            if ((this.ActiveBattle != null))
            {
                this.Player.ltg = 2000;
            }
            // The entity painter is left null here, while the other two builders always create
            // one.
            this.entityPainter = null;
            this.backgroundPainter = new global::Buffers.BackgroundPainter();
            this.backgroundPainter.A(this.pixelTexture2.A(), this.Font);
        }
        
        /// <summary>
        /// Returns to the main menu. It sets mode b and clears session, score and UI state. If a
        /// level was built, meaning tileMap is set, it also discards every level object and
        /// restores the per-level counters and collections to their starting values. Finally it
        /// rebuilds the seven menu buttons centered on screen.
        /// </summary>
        public void ResetGame()
        {
            this.Mode = global::Gameplay.GameState.b;
            this.effects.Clear();
            Instance().ScoreChanged = false;
            this.SetLoadingScreen(false);
            this.IsDirty = false;
            ResetGameState2();
            EndMission();
            this.Hero = null;
            this.PendingHero = null;
            this.Abilities.Clear();
            this.FrameCount = 0;
            this.bestScore2 = 0;
            this.Scoreboard?.C();
            this.awaitingChoice = false;
            this.accountScreen?.B();
            this.hoverActive = false;
            this.achievements?.b();
            this.idleTimer = 0;
            this.initialized = false;
            this.bossTrigger = null;
            this.isBusy = false;
            this.isCrafting = false;
            this.comboCount = 0;
            this.IsTutorialActive = false;
            // Slot, character and ranking state are cleared on every reset, even when no level
            // exists.
            this.ClearSlots();
            this.CharacterId = 0;
            this.IsRanked = false;
            this.IsFallen = false;
            this.CharacterPoints = 0;
            this.isAwaitingInput = false;
            this.lootByCell.Clear();
            global::Boss.MenuRenderer.A();
            this.glowOrbs.Clear();
            this.fades.Clear();
            this.ashes.Clear();
            // The old button list is emptied and dropped before a new list is built at the end of
            // the method.
            menuButtons.Clear();
            this.menuButtons = null;
            // Level teardown runs only when a map exists, so a reset from the menu skips this
            // whole block.
            if ((this.tileMap != null))
            {
                this.isSuspended = false;
                this.tileMap = null;
                this.Camera = null;
                this.HudVisible = false;
                this.Enemies = null;
                this.currentStage = 1;
                this.CanSpawn = false;
                this.bossTimer = 10;
                this.IsEndless = true;
                this.CanSpawn2 = true;
                this.HudVisible = false;
                this.Camera = null;
                this.Player = null;
                this.tileMap = null;
                this.Enemies = null;
                // The battle's I() runs before the reference is dropped, and the null-conditional
                // call skips it when no battle exists.
                this.ActiveBattle?.I();
                this.ActiveBattle = null;
                this.Board = null;
                this.SetTarget(null);
                this.Cells.Clear();
                this.chatVisible = false;
                // Editor trigger state is static, so it is cleared explicitly instead of being
                // released with the map.
                EvvaBex.MapEditor.TriggerRunner.Clear();
                this.CurrentMap = null;
                this.isCustomMapPreview = false;
                this.entityPainter = null;
                this.WorldRenderer?.g();
                this.effects2?.b();
                this.ComboCount = 0;
                this.MinCombo = 60;
                this.ControlsLocked = false;
                this.cooldownTimer = 0;
                this.hasShield = false;
                // The per-level values are restored here: HealthCurrent to 3, MinCombo to 60,
                // defaultCapacity to 500, GoldMineCost to 1000, and activeLayer to int.MinValue.
                this.HealthCurrent = 3;
                this.ShowTimer = false;
                this.ParticleFactory = null;
                this.DialogBox?.D();
                this.inventory = null;
                this.LootTable = null;
                this.lockedTarget = null;
                this.AchievementTracker = null;
                this.CutsceneDirector = null;
                this.Achievements = null;
                this.WeaponWheel?.F();
                this.WeaponWheel = null;
                this.Journal?.a();
                this.Journal = null;
                this.MapLegend?.a();
                this.MapLegend = null;
                this.Compass?.c();
                this.Compass = null;
                this.ChatBox?.Hide();
                this.ChatBox = null;
                this.Dispatcher = null;
                global::Boss.ObjectPool.B();
                this.Synchronizer?.d();
                ResetState();
                this.GameSettings = null;
                this.GetLighting().c();
                this.defaultCapacity = 500;
                this.AttackDamage = 0;
                this.GoldMineCost = 1000;
                this.Level = 0;
                this.Wave = 0;
                this.IsWaveActive = false;
                this.IsRespawning = false;
                this.activeLayer = int.MinValue;
                this.hasScaledTimer = false;
                this.IsPurchased = false;
                this.visitedCells.Clear();
                this.cooldowns.Clear();
                this.countByKind.Clear();
                this.damageByEntity.Clear();
                this.costByKind.Clear();
                this.rangeByEntity.Clear();
                this.lockedIds.Clear();
                this.cooldowns2.Clear();
                this.activeIds.Clear();
                this.ActiveIds.Clear();
                this.CompletedIds.Clear();
                this.FailedIds.Clear();
                this.SeenIds.Clear();
                this.LockedIds.Clear();
                this.StackCounts.Clear();
                this.ResistLevels.Clear();
                this.BuffCounts.Clear();
                this.HasPendingAction = false;
                // Cells was cleared earlier in this block and is then replaced with a new, empty
                // dictionary.
                this.Cells = new System.Collections.Generic.Dictionary<Microsoft.Xna.Framework.Point, global::Boss.Unit>();
            }
            // Board and tileMap are cleared again outside the if, so both are null after every
            // reset.
            this.Board = null;
            this.tileMap = null;
            int buttonWidth = 320;
            int buttonHeight = 60;
            int buttonSpacing = 12;
            int buttonLeft = ((this.ScreenWidth - buttonWidth) 
                        / 2);
            // Total height of seven 60-pixel buttons with 12-pixel gaps, with no gap after the
            // last one: 72 × 7 − 12 = 492.
            int totalHeight = (((buttonHeight + buttonSpacing) 
                        * 7) 
                        - buttonSpacing);
            // Centers the stack vertically and then shifts it 60 pixels down. On a 1280×720
            // screen, the left edge is (1280 − 320) / 2 = 480 and the top is (720 − 492) / 2 + 60
            // = 174.
            int buttonTop = (((this.ScreenHeight - totalHeight) 
                        / 2) 
                        + 60);
            // Button i is placed at buttonTop + 72 × i. In the 720-pixel example the last button
            // starts at 606 and ends at 666.
            this.menuButtons = new System.Collections.Generic.List<global::Game.Ui.MenuButton>() {
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.EA(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)(buttonTop))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.Ea(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + (buttonHeight + buttonSpacing))))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.EB(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + ((buttonHeight + buttonSpacing) 
                                            * 2))))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.Eb(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + ((buttonHeight + buttonSpacing) 
                                            * 3))))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.EC(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + ((buttonHeight + buttonSpacing) 
                                            * 4))))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.Ec(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + ((buttonHeight + buttonSpacing) 
                                            * 5))))), buttonWidth, buttonHeight, false),
                    new global::Game.Ui.MenuButton(this.buttonTexture, this.Font, Localization.LocalizedText.ED(), new Microsoft.Xna.Framework.Vector2(((float)(buttonLeft)), ((float)((buttonTop + ((buttonHeight + buttonSpacing) 
                                            * 6))))), buttonWidth, buttonHeight, false)};
            // Handlers are attached by list index, so reordering the buttons above also requires
            // reordering these seven lines.
            this.menuButtons[0].A(new System.Action(RunBkStep));
            this.menuButtons[1].A(new System.Action(RunBnStep));
            this.menuButtons[2].A(new System.Action(RunBoStep));
            this.menuButtons[3].A(new System.Action(RunBvStep));
            this.menuButtons[4].A(new System.Action(RunBuStep));
            this.menuButtons[5].A(new System.Action(RunBsStep));
            this.menuButtons[6].A(new System.Action(RunCxStep));
            // Audio settings are applied last, once the menu is in place.
            this.ApplyAudioSettings();
        }
        
        /// <summary>
        /// Edits nameInput with keys pressed this frame. A key counts only if it is down now and
        /// was up in the Keyboard snapshot. Enter drops focus, Backspace deletes one character, and
        /// Space or a printable key appends text while the name is under 20 characters.
        /// </summary>
        private void UpdateNameInput()
        {
            Microsoft.Xna.Framework.Input.KeyboardState state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            Microsoft.Xna.Framework.Input.Keys[] pressedKeys = state.GetPressedKeys();
            bool shift = (state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift) 
                        || state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift));
            Microsoft.Xna.Framework.Input.Keys[] keys = pressedKeys;
            int index = 0;
            for (
            ; (index < keys.Length); 
            )
            {
                Microsoft.Xna.Framework.Input.Keys key = keys[index];
                // This edge check stops a held key from repeating every frame. Only the transition
                // from up to down adds text.
                if ((this.Keyboard.IsKeyDown(key) == false))
                {
                    if ((key == Microsoft.Xna.Framework.Input.Keys.Enter))
                    {
                        this.hasFocus = false;
                    }
                    else
                    {
                        // Backspace on an empty name falls through to the last branch, which
                        // excludes Back, so nothing happens.
                        if (((key == Microsoft.Xna.Framework.Input.Keys.Back) 
                                    && (this.nameInput.Length > 0)))
                        {
                            nameInput = this.nameInput.Substring(0, (this.nameInput.Length - 1));
                        }
                        else
                        {
                            // The 20-character limit is checked before appending, against the
                            // current length.
                            if (((key == Microsoft.Xna.Framework.Input.Keys.Space) 
                                        && (this.nameInput.Length < 20)))
                            {
                                this.nameInput = (this.nameInput + Localization.LocalizedText.DK());
                            }
                            else
                            {
                                if ((((key != Microsoft.Xna.Framework.Input.Keys.Enter) 
                                                && (key != Microsoft.Xna.Framework.Input.Keys.Back)) 
                                                && (this.nameInput.Length < 20)))
                                {
                                    // GetKeyLabel maps the key with the shift state. Keys that
                                    // produce a null or empty label add nothing.
                                    string label = this.GetKeyLabel(key, shift);
                                    if ((string.IsNullOrEmpty(label) == false))
                                    {
                                        this.nameInput = (this.nameInput + label);
                                    }
                                }
                            }
                        }
                    }
                }
                index = (index + 1);
            }
            // Saving the snapshot after the loop is what makes the edge detection work next frame.
            // UpdateChatInput writes the same field.
            this.Keyboard = state;
        }
        
        /// <summary>
        /// Draws the name-entry box and its title to the right of a centered 378-pixel panel. It is
        /// drawn only with no active screen, in endless mode, on Impossible or Legendary
        /// difficulty, and before hudReady is set. SpriteBatch draws need Begin to have been called
        /// first.
        /// </summary>
        private void DrawNameBanner()
        {
            // Exits early when a screen is showing, when DifficultyState is null, or when the game
            // is not in endless mode.
            if ((((this.HasNoScreen() == false) 
                        || (this.DifficultyState == null)) 
                        || (this.DifficultyState.IsEndless() == false)))
            {
                return;
            }
            if ((((this.DifficultyState.GetSelectedDifficulty() != EvvaBex.Interfaces.DifficultyLevel.Impossible) 
                            && (this.DifficultyState.GetSelectedDifficulty() != EvvaBex.Interfaces.DifficultyLevel.Legendary)) 
                            || this.hudReady))
            {
                return;
            }
            int boxWidth = 300;
            int boxHeight = 50;
            int panelWidth = 378;
            // The panel's right edge plus 80 pixels. With a 1280-pixel-wide screen, (1280 − 378) /
            // 2 + 378 + 80 = 909.
            int panelLeft = ((((this.ScreenWidth - panelWidth) 
                        / 2) 
                        + panelWidth) 
                        + 80);
            int boxTop = ((this.ScreenHeight 
                        / 2) 
                        - 60);
            // The 300-pixel box is centered within a 378-pixel span starting at panelLeft. In the
            // 1280 example, X = 909 + 39 = 948, and on a 720-pixel-high screen Y = 360 − 60 = 300.
            // The bounds are stored in a field on every draw.
            this.nameBoxBounds = new Microsoft.Xna.Framework.Rectangle((panelLeft + ((panelWidth - boxWidth) 
                            / 2)), boxTop, boxWidth, boxHeight);
            string title = Localization.LocalizedText.Gl();
            float titleScale = 1.2f;
            Microsoft.Xna.Framework.Vector2 titleSize = (this.Font.MeasureString(title) * titleScale);
            int titleGap = 25;
            // The title is centered over the box at 1.2× scale and sits 25 pixels above it.
            Microsoft.Xna.Framework.Vector2 titlePosition = new Microsoft.Xna.Framework.Vector2((nameBoxBounds.X + (((float)(boxWidth - titleSize.X)) 
                                / 2)), (boxTop - (titleSize.Y + titleGap)));
            // A 60%-opaque black backing, padded 10 pixels left and right and 5 pixels top and
            // bottom, drawn before the text so it sits underneath.
            Microsoft.Xna.Framework.Rectangle titleBackground = new Microsoft.Xna.Framework.Rectangle(((int)(titlePosition.X - 10)), ((int)(titlePosition.Y - 5)), ((int)(titleSize.X + 20)), ((int)(titleSize.Y + 10)));
            this.spriteBatch.Draw(this.PixelTexture, titleBackground, (Microsoft.Xna.Framework.Color.Black * 0.6f));
            this.spriteBatch.DrawString(this.Font, title, titlePosition, Microsoft.Xna.Framework.Color.Gold, 0, Microsoft.Xna.Framework.Vector2.Zero, titleScale, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0);
            // Focus is shown by a darker fill and a gold border, and an unfocused box uses gray.
            Microsoft.Xna.Framework.Color fillColor = (this.hasFocus ? Microsoft.Xna.Framework.Color.DarkSlateGray : Microsoft.Xna.Framework.Color.DarkGray);
            this.spriteBatch.Draw(this.PixelTexture, this.nameBoxBounds, fillColor);
            int border = 2;
            Microsoft.Xna.Framework.Color borderColor = (this.hasFocus ? Microsoft.Xna.Framework.Color.Gold : Microsoft.Xna.Framework.Color.Gray);
            // The border is four 2-pixel strips laid inside the box edges: top, bottom, left and
            // right.
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(this.nameBoxBounds.X, this.nameBoxBounds.Y, this.nameBoxBounds.Width, border), borderColor);
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(this.nameBoxBounds.X, (this.nameBoxBounds.Bottom - border), this.nameBoxBounds.Width, border), borderColor);
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle(this.nameBoxBounds.X, this.nameBoxBounds.Y, border, this.nameBoxBounds.Height), borderColor);
            this.spriteBatch.Draw(this.PixelTexture, new Microsoft.Xna.Framework.Rectangle((this.nameBoxBounds.Right - border), this.nameBoxBounds.Y, border, this.nameBoxBounds.Height), borderColor);
            // An empty name shows the GM text in gray. The FZ suffix is added only when the box
            // has focus and holds text.
            string text = (string.IsNullOrEmpty(this.nameInput) ? Localization.LocalizedText.GM() : this.nameInput);
            if ((this.hasFocus 
                        && (string.IsNullOrEmpty(this.nameInput) == false)))
            {
                text = (text + Localization.LocalizedText.FZ());
            }
            Microsoft.Xna.Framework.Color textColor = (string.IsNullOrEmpty(this.nameInput) ? Microsoft.Xna.Framework.Color.Gray : Microsoft.Xna.Framework.Color.White);
            Microsoft.Xna.Framework.Vector2 textSize = this.Font.MeasureString(text);
            // Centers the final string, including any suffix, in both directions inside the box.
            Microsoft.Xna.Framework.Vector2 textPosition = new Microsoft.Xna.Framework.Vector2((nameBoxBounds.X + ((nameBoxBounds.Width - textSize.X) 
                                / 2)), (nameBoxBounds.Y + ((nameBoxBounds.Height - textSize.Y) 
                                / 2)));
            this.spriteBatch.DrawString(this.Font, text, textPosition, textColor);
        }
        
        /// <summary>
        /// Handles the chat line. It does nothing while Highlight.z() is true or chat is hidden.
        /// When unlocked, an Enter press only opens typing. When locked, keys edit chatInput and
        /// Enter either runs a command or posts a line.
        /// </summary>
        private void UpdateChatInput(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (((this.Highlight != null) 
                        && this.Highlight.z()))
            {
                // The early returns here leave the Keyboard snapshot unchanged.
                return;
            }
            if ((this.chatVisible == false))
            {
                return;
            }
            Microsoft.Xna.Framework.Input.KeyboardState state = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            // While unlocked, chatInput is reset on every frame, so no text can build up before
            // typing is opened.
            if ((this.inputLocked == false))
            {
                if ((state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Enter) 
                            && (this.Keyboard.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Enter) == false)))
                {
                    // The snapshot is saved on the opening frame, so the same Enter press is not
                    // read again as a submit on the next frame.
                    this.inputLocked = true;
                    chatInput = Localization.LocalizedText.t();
                    this.Keyboard = state;
                    return;
                }
                chatInput = Localization.LocalizedText.t();
                this.Keyboard = state;
                return;
            }
            Microsoft.Xna.Framework.Input.Keys[] pressedKeys = state.GetPressedKeys();
            bool shift = (state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift) 
                        || state.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.RightShift));
            Microsoft.Xna.Framework.Input.Keys[] keys = pressedKeys;
            int index = 0;
            for (
            ; (index < keys.Length); 
            )
            {
                Microsoft.Xna.Framework.Input.Keys key = keys[index];
                if ((this.Keyboard.IsKeyDown(key) == false))
                {
                    if ((key == Microsoft.Xna.Framework.Input.Keys.Enter))
                    {
                        // Enter on an empty line closes typing, and Enter with text keeps typing
                        // open after sending.
                        if ((chatInput.Length > 0))
                        {
                            // A line that HandleCommand accepts is consumed and never posted. The
                            // return also skips any other keys pressed on that frame.
                            if (this.HandleCommand(chatInput))
                            {
                                chatInput = Localization.LocalizedText.t();
                                this.Keyboard = state;
                                return;
                            }
                            // The stripped account name is used when AccountSession.B() is true
                            // and the name is not blank. Otherwise the sender is the Gm text
                            // followed by Player.A().
                            string sender = (((global::Game.Ui.AccountSession.B() 
                                        && (string.IsNullOrWhiteSpace(global::Game.Ui.AccountSession.pqc) == false)) 
                                        ? StripNonPrintable(global::Game.Ui.AccountSession.pqc) 
                                        : $"{Localization.LocalizedText.Gm()}{Player.A()}"));
                            string line = (Localization.LocalizedText.GN() + (sender + (Localization.LocalizedText.Fz() + chatInput)));
                            // Lines go to the active battle when there is one. Otherwise they go
                            // to the local log with a LogTimes entry of 0.
                            if ((this.ActiveBattle != null))
                            {
                                ActiveBattle?.B(line);
                            }
                            else
                            {
                                this.Messages.Add(line);
                                this.LogTimes.Add(0);
                            }
                            chatInput = Localization.LocalizedText.t();
                        }
                        else
                        {
                            inputLocked = false;
                        }
                    }
                    else
                    {
                        // Escape discards the text and closes typing.
                        if ((key == Microsoft.Xna.Framework.Input.Keys.Escape))
                        {
                            chatInput = Localization.LocalizedText.t();
                            inputLocked = false;
                        }
                        else
                        {
                            if (((key == Microsoft.Xna.Framework.Input.Keys.Back) 
                                        && (chatInput.Length > 0)))
                            {
                                chatInput = this.chatInput.Substring(0, (this.chatInput.Length - 1));
                            }
                            else
                            {
                                // Space appends the DK text. The 50-character limit is checked
                                // only in the printable-key branch below.
                                if ((key == Microsoft.Xna.Framework.Input.Keys.Space))
                                {
                                    chatInput = (chatInput + Localization.LocalizedText.DK());
                                }
                                else
                                {
                                    if (((((key != Microsoft.Xna.Framework.Input.Keys.Enter) 
                                                    && (key != Microsoft.Xna.Framework.Input.Keys.Back)) 
                                                    && (key != Microsoft.Xna.Framework.Input.Keys.Escape)) 
                                                    && (this.chatInput.Length < 50)))
                                    {
                                        // GetKeyLabel output is appended directly, without the
                                        // empty check used for the name box.
                                        chatInput = (chatInput + this.GetKeyLabel(key, shift));
                                    }
                                }
                            }
                        }
                    }
                }
                index = (index + 1);
            }
            this.Keyboard = state;
            return;
        }
        
        /// <summary>
        /// Replaces the map's hotspots with the given positions and moves the player to one of
        /// them. With no map it does nothing, and with no tile array it logs Gn. An empty or null
        /// list only moves the player to the middle tile.
        /// </summary>
        public void CollectCreepPositions(System.Collections.Generic.List<Microsoft.Xna.Framework.Point> positions)
        {
            if ((this.tileMap == null))
            {
                return;
            }
            if ((this.tileMap.Tiles == null))
            {
                this.Messages.Add(Localization.LocalizedText.Gn());
                this.LogTimes.Add(0);
                return;
            }
            if (((positions == null) 
                        || (positions.Count == 0)))
            {
                // The middle tile is Rows / 2 by Columns / 2. For example, a 40×30 map gives tile
                // (20, 15).
                Microsoft.Xna.Framework.Point center = new Microsoft.Xna.Framework.Point((this.tileMap.Rows() 
                                / 2), (this.tileMap.Columns() 
                                / 2));
                this.CenterCameraOn(center);
                return;
            }
            this.tileMap.Hotspots.Clear();
            // The incoming positions replace the old hotspots entirely, keeping their order.
            this.tileMap.Hotspots.AddRange(positions);
            this.Messages.Add((Localization.LocalizedText.GO() + (this.Player.A().ToString() + Localization.LocalizedText.Go())));
            this.LogTimes.Add(0);
            global::Game.Ui.Notifier.A((Localization.LocalizedText.Gm() + (this.Player.A().ToString() + Localization.LocalizedText.GP())), null, global::Game.Ui.Kind.Kind1, 4.5f, null);
            if (((this.tileMap.Hotspots != null) 
                        && (this.tileMap.Hotspots.Count > 0)))
            {
                // Picks hotspot Player.A() − 1, clamped to the list. With 2 positions, an A() of 3
                // gives index 1 and an A() of 0 gives index 0.
                int spawnIndex = Microsoft.Xna.Framework.MathHelper.Clamp((Player.A() - 1), 0, (this.tileMap.Hotspots.Count - 1));
                Microsoft.Xna.Framework.Point hotspot = this.tileMap.Hotspots[spawnIndex];
                Microsoft.Xna.Framework.Point spawnTile = this.tileMap.FindNearestOpenTile(hotspot, 12);
                this.Player.lte = this.TileToScreen(spawnTile);
                this.Player.ltg = 2000;
            }
        }
        
        /// <summary>
        /// Places the player at the pixel center of a tile and sets ltg to 2000. The Camera object
        /// itself is not changed.
        /// </summary>
        private void CenterCameraOn(Microsoft.Xna.Framework.Point tile)
        {
            float tileSize = this.tileMap.TileSize();
            // Adding 0.5 before scaling gives the tile's center. For example, tile (10, 7) with a
            // TileSize of 32 gives (336, 240).
            this.Player.lte = new Microsoft.Xna.Framework.Vector2(((tile.X + 0.5f) 
                            * tileSize), ((tile.Y + 0.5f) 
                            * tileSize));
            this.Player.ltg = 2000;
        }
    }
}
