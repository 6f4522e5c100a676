using System.Diagnostics;
using System.Reflection;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using EvvaBex.MapEditor;
using EvvaBex.Settings;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests;

/// <summary>
/// Drives a started GameSession the way a player does: real mouse clicks go through the X server
/// (xdotool under xvfb-run) and SDL's event pump, keys through MonoGame's key list, so the game's
/// own Update reads them. Private members are reached by name.
/// </summary>
internal static class T2
{
    private const BindingFlags AnyMember = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        MethodInfo method = null;
        for (Type t = type; t != null && method == null; t = t.BaseType)
        {
            method = t.GetMethods(AnyMember | BindingFlags.DeclaredOnly).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length);
        }
        Assert.True(method != null, name);
        return method.Invoke(target is Type ? null : target, args);
    }

    public static T Get<T>(object target, string name)
    {
        Type type = target as Type ?? target.GetType();
        object instance = target is Type ? null : target;
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, AnyMember | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                return (T)field.GetValue(instance);
            }
            PropertyInfo property = t.GetProperty(name, AnyMember | BindingFlags.DeclaredOnly);
            if (property != null)
            {
                return (T)property.GetValue(instance);
            }
        }
        throw new MissingMemberException(type.Name, name);
    }

    public static void Set(object target, string name, object value)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo field = t.GetField(name, AnyMember | BindingFlags.DeclaredOnly);
            if (field != null)
            {
                field.SetValue(target, value);
                return;
            }
            PropertyInfo property = t.GetProperty(name, AnyMember | BindingFlags.DeclaredOnly);
            if (property != null)
            {
                property.SetValue(target, value);
                return;
            }
        }
        throw new MissingMemberException(target.GetType().Name, name);
    }

    /// <summary>
    /// The game keeps some graphics objects in static fields (Myra's UI rasterizer state, cached
    /// textures); a session started after another one was disposed would meet them bound to the
    /// old, disposed device. They are dropped (the rasterizer state replaced) so that this session
    /// makes its own.
    /// </summary>
    internal static void ForgetOldDevice()
    {
        foreach (Assembly assembly in new[] { typeof(GameSession).Assembly, typeof(Myra.Graphics2D.UI.Desktop).Assembly })
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                types = e.Types.Where(t => t != null).ToArray();
            }
            foreach (Type type in types.Where(t => !t.ContainsGenericParameters))
            {
                foreach (FieldInfo field in type.GetFields(AnyMember | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsStatic || field.IsInitOnly || field.IsLiteral || !typeof(Microsoft.Xna.Framework.Graphics.GraphicsResource).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (field.GetValue(null) is not Microsoft.Xna.Framework.Graphics.GraphicsResource resource || (!resource.IsDisposed && resource.GraphicsDevice == null))
                    {
                        continue;
                    }
                    if (resource is Microsoft.Xna.Framework.Graphics.RasterizerState old)
                    {
                        field.SetValue(null, new Microsoft.Xna.Framework.Graphics.RasterizerState { CullMode = old.CullMode, FillMode = old.FillMode, ScissorTestEnable = old.ScissorTestEnable, MultiSampleAntiAlias = old.MultiSampleAntiAlias, DepthBias = old.DepthBias, SlopeScaleDepthBias = old.SlopeScaleDepthBias, DepthClipEnable = old.DepthClipEnable });
                    }
                    else
                    {
                        field.SetValue(null, null);
                    }
                }
            }
        }
    }

    private static GameSession Start()
    {
        // One update per frame: a fixed step would catch up with several updates after a slow
        // frame and read one key press as several.
        GameSession game = new GameSession { IsFixedTimeStep = false };
        game.RunOneFrame();
        Release(game);
        return game;
    }

    /// <summary>Runs body on the game thread with a started session, stopped cleanly after.</summary>
    public static void Play(Action<GameSession> body)
    {
        GameThread.Run(() =>
        {
            GameSession game = Start();
            try
            {
                body(game);
            }
            finally
            {
                Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating = false;
                Microsoft.Xna.Framework.Media.MediaPlayer.Stop();
                game.Dispose();
            }
        });
    }

    public static void Frames(GameSession game, int count)
    {
        for (int i = 0; i < count; i++)
        {
            game.RunOneFrame();
        }
    }

    /// <summary>Runs the loading dialog of StartSequence to its end; returns the steps it ran.</summary>
    public static int FinishSequence(GameSession game)
    {
        // A frame can run several updates, so the dialog may already be under way.
        int steps = Get<int>(game, "ProgressMax");
        Assert.True(steps > 0, "no loading dialog started");
        for (int i = 0; i < 200 && Get<bool>(game, "confirmAccepted"); i++)
        {
            game.RunOneFrame();
        }
        Assert.False(Get<bool>(game, "confirmAccepted"), "loading dialog never finished");
        Assert.Equal(StringTable.SequenceDoneStatus(), Get<string>(game, "Footer"));
        Assert.Equal(steps, Get<int>(game, "ProgressValue"));
        return steps;
    }

    private static void Pump(GameSession game)
    {
        object platform = typeof(Microsoft.Xna.Framework.Game).GetField("Platform", AnyMember).GetValue(game);
        platform.GetType().GetMethod("SdlRunLoop", AnyMember).Invoke(platform, null);
    }

    private static void Xdotool(string arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false });
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    /// <summary>Moves the pointer to a point in UI units and releases the button (one frame).</summary>
    public static void Release(GameSession game, Point? at = null)
    {
        if (at.HasValue)
        {
            float scale = GameSession.GetUiScale();
            Xdotool($"mousemove {(int)(at.Value.X * scale)} {(int)(at.Value.Y * scale)}");
        }
        Xdotool("mouseup 1");
        Pump(game);
        game.RunOneFrame();
    }

    /// <summary>A left click at a point in UI units: one frame pressed, one frame released.</summary>
    public static void Click(GameSession game, Point at)
    {
        Release(game, at);
        Xdotool("mousedown 1");
        Pump(game);
        game.RunOneFrame();
        Release(game);
    }

    /// <summary>One frame with the key down, one with it up.</summary>
    public static void Key(GameSession game, Keys key)
    {
        List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", AnyMember).GetValue(null);
        keys.Add(key);
        game.RunOneFrame();
        keys.Remove(key);
        game.RunOneFrame();
    }
}

public class PlayTests
{
    private static void OpenPlayMenu(GameSession game)
    {
        // The main menu's Play button runs ShowInventory.
        T2.Call(game, "ShowInventory");
        Assert.True(T2.Get<MapSelectMenu>(game, "mapSelect").IsActive);
        T2.Release(game);
    }

    private static void ClickMenu(GameSession game, string button)
    {
        MapSelectMenu menu = T2.Get<MapSelectMenu>(game, "mapSelect");
        T2.Click(game, T2.Get<Rectangle>(menu, button).Center);
    }

    [Fact]
    public void PlayMenuTogglesRenderingAndStartsAStandardLevelThroughItsLoadingDialog()
    {
        T2.Play(game =>
        {
            OpenPlayMenu(game);
            ClickMenu(game, "toggle3DBounds");
            Assert.True(SettingsManager.Current.Render3D);
            ClickMenu(game, "toggle2DBounds");
            Assert.False(SettingsManager.Current.Render3D);

            // Play opens the level submenu; its first entry is the standard generated level.
            ClickMenu(game, "playButton");
            Assert.True(T2.Get<bool>(T2.Get<MapSelectMenu>(game, "mapSelect"), "showingEditorMenu"));
            ClickMenu(game, "playMapButton");
            Assert.Equal(5, T2.FinishSequence(game));

            Assert.True(game.IsTyping);
            Assert.NotNull(game.ActiveLevel);
            Assert.True(game.Grid.IsBuilt);
            Assert.True(game.Quest.GetIsOpen());
            Assert.False(T2.Get<MapSelectMenu>(game, "mapSelect").IsActive);
        });
    }

    [Theory]
    [InlineData("newMapButton")]
    [InlineData("editMapButton")]
    [InlineData("deleteMapButton")]
    [InlineData("browseButton")]
    [InlineData("duplicateMapButton")]
    public void EveryPlayMenuModeStartsItsOwnLevel(string button)
    {
        T2.Play(game =>
        {
            OpenPlayMenu(game);
            if (button != "browseButton")
            {
                ClickMenu(game, "playButton");
            }
            ClickMenu(game, button);
            switch (button)
            {
                case "newMapButton":
                    // Four-corridor room level: four zones, difficulty choice next.
                    Assert.Equal(5, T2.FinishSequence(game));
                    Assert.Equal(4, game.Grid.GetZones().Count);
                    Assert.True(game.Quest.GetIsOpen());
                    break;
                case "editMapButton":
                    // Maze level: 30x30, an HQ on the anchor, ends at stage 300.
                    Assert.Equal(5, T2.FinishSequence(game));
                    Assert.Equal(30, game.Grid.GetWidth());
                    Assert.True(game.BuildingsByCell.TryGetValue(game.Grid.GetAnchor(), out var hq));
                    Assert.Equal(StringTable.fH(), hq.Kind);
                    Assert.Contains(StringTable.jw() + 300 + StringTable.jX(), game.Messages);
                    break;
                case "deleteMapButton":
                    // Battle mode: a 12x12 grid and the battle screen takes the input.
                    Assert.Equal(3, T2.FinishSequence(game));
                    Assert.Equal(12, game.Grid.GetWidth());
                    Assert.NotNull(game.InputController);
                    Assert.Contains(StringTable.KA(), game.Messages);
                    break;
                case "browseButton":
                    // Tutorial: Easy without asking, the overlay on.
                    Assert.Equal(5, T2.FinishSequence(game));
                    Assert.NotNull(game.Tutorial);
                    Assert.False(game.Quest.GetIsOpen());
                    Assert.Equal(DifficultyLevel.Easy, game.Quest.GetSelectedDifficulty());
                    break;
                case "duplicateMapButton":
                    // Roguelike needs an account: signed out, the account screen opens instead.
                    Assert.False(T2.Get<bool>(game, "confirmAccepted"));
                    Assert.False(Menus.PlayerProfile.HasToken, Menus.PlayerProfile.Token);
                    Assert.True(T2.Get<bool>(game, "accountMenuOpen"));
                    Assert.Contains(StringTable.CharacterLoginRequiredMessage(), game.Messages);
                    break;
            }
            T2.Frames(game, 30);
        });
    }

    [Fact]
    public void PlayMenuLoadsASavedCustomMap()
    {
        string name = "t2-load-" + Environment.ProcessId;
        CustomMapData map = new CustomMapData { Name = name, Author = "t2" };
        int[,] grid = new int[20, 16];
        for (int x = 0; x < 20; x++)
        {
            grid[x, 0] = grid[x, 15] = 1;
        }
        map.SetGridFromArray(grid);
        map.MobSpawners.Add(new PointData { X = 2, Y = 3 });
        map.PlayerSpawns.Add(new PointData { X = 10, Y = 8 });
        Assert.True(MapEditorSaveLoad.SaveMap(map));
        try
        {
            T2.Play(game =>
            {
                OpenPlayMenu(game);
                ClickMenu(game, "loadButton");
                MapSelectMenu menu = T2.Get<MapSelectMenu>(game, "mapSelect");
                Assert.True(T2.Get<bool>(menu, "showingMapList"));
                int index = T2.Get<List<MapListEntry>>(menu, "maps").FindIndex(entry => entry.Name == name);
                Assert.True(index >= 0);
                for (int i = 0; i < index; i++)
                {
                    T2.Key(game, Keys.Down);
                }
                ClickMenu(game, "confirmButton");
                Assert.Equal(10, T2.FinishSequence(game));

                Assert.Equal(name, game.CurrentMap.Name);
                Assert.Equal(20, game.Grid.GetWidth());
                Assert.Equal(16, game.Grid.GetHeight());
                Assert.Contains(new Point(2, 3), game.Grid.DecorBounds.Keys);
                Assert.Contains(StringTable.CustomMapStartedPrefix() + name, game.Messages);
                T2.Frames(game, 30);
            });
        }
        finally
        {
            MapEditorSaveLoad.DeleteMap(name);
        }
    }

    /// <summary>A free cell up to six tiles right of, below or left of the hero, where a generated level has one.</summary>
    internal static Point FreeCellNextToHero(GameSession game)
    {
        Point heroCell = new Point((int)(game.LocalPlayer.Position.X / game.Grid.GetTileSize()), (int)(game.LocalPlayer.Position.Y / game.Grid.GetTileSize()));
        return Enumerable.Range(1, 6).SelectMany(d => new[] { new Point(heroCell.X + d, heroCell.Y), new Point(heroCell.X, heroCell.Y + d), new Point(heroCell.X - d, heroCell.Y) })
            .First(p => game.Grid.IsFree(p.X, p.Y) && !game.BuildingsByCell.ContainsKey(p));
    }

    /// <summary>Waits out the menu's opening guard, then clicks the card of that tier.</summary>
    internal static void PickDifficulty(GameSession game, DifficultyLevel level)
    {
        T2.Frames(game, 40);
        List<LevelSelection> cards = T2.Get<List<LevelSelection>>(game.Quest, "cards");
        T2.Click(game, cards.Single(card => card.Difficulty == level).Bounds.Center);
    }

    [Fact]
    public void DifficultyPickAppliesTheTierThenOffersTheStartingChoice()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            Assert.True(game.Quest.GetIsOpen());
            long target = game.LocalPlayer.Gold;
            PickDifficulty(game, DifficultyLevel.Hard);

            Assert.False(game.Quest.GetIsOpen());
            Assert.Equal(DifficultyLevel.Hard, game.Quest.GetSelectedDifficulty());
            Assert.Equal(StringTable.HardName(), game.Difficulty.FontName);
            Assert.Equal((int)(target * 0.75f), game.LocalPlayer.Gold);
            Assert.True(T2.Get<bool>(game, "IsBossSpawned"));
            // A standard level offers the starting item; other levels the level-up panel.
            Assert.True(game.Lobby.IsShowing || T2.Get<Hud.LevelUpPanel>(game, "ActionPanel").IsOpen());
            T2.Frames(game, 20);
        });
    }

    [Fact]
    public void RoguelikeRunOpensHeroPickerRouteShrineAndTheJKHScreens()
    {
        T2.Play(game =>
        {
            // The character panel's new-run button calls StartRoguelikeRun with no stored character.
            T2.Call(game, "StartRoguelikeRun", 0L, false);
            Assert.Equal(5, T2.FinishSequence(game));
            Assert.True(game.HasActiveLayout());
            T2.Frames(game, 5);
            Assert.True(game.Quest.GetIsOpen());
            PickDifficulty(game, DifficultyLevel.Normal);
            LoadoutPanel loadout = T2.Get<LoadoutPanel>(game, "AnimationQueue");
            Assert.True(loadout.IsOpen);
            T2.Key(game, Keys.H);
            Assert.False(loadout.IsOpen);

            T2.Key(game, Keys.J);
            Assert.True(game.OverlayMenu.IsOpen);
            T2.Key(game, Keys.J);
            Assert.False(game.OverlayMenu.IsOpen);
            // No hero picked yet: the skill tree refuses and says why.
            T2.Key(game, Keys.K);
            Assert.False(game.Economy.IsOpen());
            Assert.Contains(StringTable.ayP(), game.Messages);
            T2.Key(game, Keys.H);
            Assert.True(loadout.IsOpen);
            T2.Key(game, Keys.H);

            // Between stages the route map opens; confirming a room applies it through the shrine panel.
            game.HintPanel.Open(2);
            T2.Frames(game, 40);
            Assert.True(game.HintPanel.IsOpen);
            var areas = T2.Get<System.Collections.IList>(game.HintPanel, "slotHitAreas");
            Assert.NotEmpty(areas);
            Rectangle node = T2.Get<Rectangle>(areas[0], "Item1");
            T2.Click(game, node.Center);
            T2.Frames(game, 5);
            T2.Click(game, node.Center);
            Assert.False(game.HintPanel.IsOpen);
            // The chosen room's blessing is applied for that floor (the shrine's own kinds keep
            // the panel open on a sub-choice).
            Assert.True(game.CommandBar.WasChosenAt(2));
            Assert.Equal(T2.Get<Effects2.LevelPlanner.Slot>(areas[0], "Item2").Kind, game.CurrentRoomKind);
            T2.Frames(game, 20);
        });
    }

    [Fact]
    public void RoguelikeStartingPickOfASummonItemSendsItsCreatureOrbitingTheHero()
    {
        T2.Play(game =>
        {
            T2.Call(game, "StartRoguelikeRun", 0L, false);
            T2.FinishSequence(game);
            T2.Frames(game, 5);
            PickDifficulty(game, DifficultyLevel.Normal);
            // The hero picker spawns the hero; the run's opening loot offer follows.
            game.SpawnHero(EvvaBex.HeroClass.Tank, null);
            Assert.True(game.Lobby.IsShowing);
            // The first card is a summon item as the loot table deals it, and it is picked.
            T2.Get<List<Items.ItemDefinition>>(game.Lobby, "offers")[0] = Hud.LootTable.CreateItem(Hud.LootTable.Entries[0], 1);
            T2.Call(game.Lobby, "Pick", 0);
            // Its creature joins the hero's orbit and is drawn with the sprite of its kind.
            T2.Frames(game, 60);
            var spirit = Assert.Single(T2.Get<System.Collections.IList>(typeof(App.Rendering.OrbitalEffects), "spirits").Cast<object>());
            Assert.NotNull(T2.Get<App.Rendering.Building>(spirit, "Monster").Sprite);
            // Wave 1's clock runs with the game's time (the draw's own timer is not the heal pause).
            game.StartRound(1);
            T2.Frames(game, 5);
            float left = game.ShieldStrength;
            T2.Frames(game, 60);
            Assert.True(left - game.ShieldStrength >= 0.9f, "the clock ran " + (left - game.ShieldStrength) + " s in 60 frames");
        });
    }

    /// <summary>
    /// Job 8: combine-all merges the backpack only on a second click; a first click armed in an
    /// earlier opening of the CombinePanel does not carry over to the next one.
    /// </summary>
    [Fact]
    public void CombineAllAsksAgainAfterTheCombinePanelIsReopened()
    {
        T2.Play(game =>
        {
            T2.Call(game, "StartRoguelikeRun", 0L, false);
            T2.FinishSequence(game);
            T2.Frames(game, 5);
            PickDifficulty(game, DifficultyLevel.Normal);
            game.SpawnHero(EvvaBex.HeroClass.Tank, null);
            game.Lobby.Close();
            game.LocalPlayer.Items.Add(ItemFactory.CreateItemOfRarity(1, rarity.COMMON));
            game.LocalPlayer.Items.Add(ItemFactory.CreateItemOfRarity(1, rarity.COMMON));
            game.LocalPlayer.Gold = 100000;
            Hud.CombinePanel panel = game.BannerOverlay;
            App.Rendering.Building building = game.BuildingsByCell.Values.First(b => b.HasHealth());
            void ClickCombineAll()
            {
                panel.Open(building);
                // Clicks count 0.2 s after the panel opens.
                Drive.Until(game, () => T2.Get<float>(panel, "openTime") >= 0.2f);
                T2.Click(game, T2.Get<Rectangle>(panel, "combineAllButtonRect").Center);
                Assert.True(panel.IsOpen());
            }
            ClickCombineAll();
            panel.Close();
            ClickCombineAll();
            Assert.Equal(2, game.LocalPlayer.Items.Count);
            Assert.Equal(100000, game.LocalPlayer.Gold);
        });
    }

    [Fact]
    public void StandardLevelPlaysForManyFramesWithBuildingHeroAndEnemies()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            PickDifficulty(game, DifficultyLevel.Normal);
            game.Lobby.Close();

            // The HQ goes on a free cell next to the hero; selecting at its position (what a left
            // click on the world runs) selects it.
            Point heroCell = new Point((int)(game.LocalPlayer.Position.X / game.Grid.GetTileSize()), (int)(game.LocalPlayer.Position.Y / game.Grid.GetTileSize()));
            Point cell = Enumerable.Range(1, 6).SelectMany(d => new[] { new Point(heroCell.X + d, heroCell.Y), new Point(heroCell.X, heroCell.Y + d), new Point(heroCell.X - d, heroCell.Y) })
                .First(p => game.Grid.IsFree(p.X, p.Y) && !game.BuildingsByCell.ContainsKey(p));
            Assert.True(game.TryPlaceBuilding(cell, StringTable.fH(), game.LocalPlayer.Level, false, out var hq));
            game.SelectAt(hq.Position + new Vector2(5f, 5f));
            Assert.Same(hq, game.GetPendingEntity());
            T2.Key(game, Keys.Escape);
            Assert.Null(game.GetPendingEntity());

            // The camera follows the hero: the middle of the screen shows the hero's cell.
            T2.Frames(game, 100);
            Vector2 middle = game.Camera2.ScreenToWorld(new Vector2(game.ScreenWidth, game.ScreenHeight) / 2f / GameSession.GetUiScale());
            Assert.Equal(heroCell, Effects2.IsoGrid.WorldToTile(middle.X, middle.Y));

            // The hero walks where a right click sends it (its MoveTo); enemies from the level's
            // spawn areas walk.
            Vector2 start = game.LocalPlayer.Position;
            Vector2 goal = start + new Vector2(0f, -2 * game.Grid.GetTileSize());
            game.LocalPlayer.SetDestination(goal);
            Vector2 spawn = game.ActiveLevel.RandomSpawnPoint();
            game.ActiveLevel.SpawnEnemy(spawn, -1, 100, 300, 1);
            var enemy = game.ActiveLevel.GetLastEnemy();
            T2.Frames(game, 200);
            Assert.True(Vector2.Distance(game.LocalPlayer.Position, goal) < Vector2.Distance(start, goal) - 1f);
            Assert.True(enemy.Position != spawn || !enemy.IsAlive());
        });
    }

    [Fact]
    public void MinimapTakesAClickOnAnyDrawnCellOfAWideMap()
    {
        T2.Play(game =>
        {
            // A 40x10 map draws as a flat, skewed diamond: its far right cell lies outside the
            // rhombus inscribed in the map area, and a click there still leads somewhere.
            TileMap map = new TileMap(game.Content, game.GraphicsDevice);
            map.LoadTiles(new int[40, 10]);
            Effects2.MinimapPanel minimap = new Effects2.MinimapPanel(map, game.textures.GetTexture01());
            minimap.UpdateLayout(game.ScreenWidth, game.ScreenHeight);
            Vector2 cell = (Vector2)T2.Call(minimap, "ToMinimap", 39.5f, 0.5f);
            Assert.NotNull(minimap.ToWorldPosition(new Point((int)cell.X, (int)cell.Y)));
        });
    }

    [Fact]
    public void ActivateButtonClickedAfterItsTowerFellDoesNothing()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            PickDifficulty(game, DifficultyLevel.Normal);
            game.Lobby.Close();
            // A tower next to the hero puts the activate button in the corner; once it falls the
            // button's place stays.
            Point cell = FreeCellNextToHero(game);
            Assert.True(game.TryPlaceBuilding(cell, StringTable.eT(), game.LocalPlayer.Level, false, out _));
            game.RunOneFrame();
            Rectangle button = game.ViewportBounds;
            Assert.NotEqual(Rectangle.Empty, button);
            foreach (var tower in game.BuildingsByCell.Values.Where(b => b.Kind == StringTable.eT()))
            {
                tower.MaxHealth(0);
            }
            game.RunOneFrame();
            Assert.DoesNotContain(game.BuildingsByCell.Values, b => b.Kind == StringTable.eT());
            T2.Click(game, button.Center);
        });
    }

    [Fact]
    public void EnemyBouncingBetweenTwoTilesWalksOnAfterItsRetarget()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            PickDifficulty(game, DifficultyLevel.Normal);
            game.Lobby.Close();
            // An HQ next to the hero gives the enemy something to walk to.
            Point hqCell = FreeCellNextToHero(game);
            Assert.True(game.TryPlaceBuilding(hqCell, StringTable.fH(), game.LocalPlayer.Level, false, out _));

            // The enemy's last cells alternate between its own tile and the next one; after its
            // 1.5 s retarget it walks on.
            game.ActiveLevel.SpawnEnemy(game.ActiveLevel.RandomSpawnPoint(), -1, 100, 300, 1);
            var enemy = game.ActiveLevel.GetLastEnemy();
            Vector2 start = enemy.Position;
            Point cell = new Point((int)(start.X / game.Grid.GetTileSize()), (int)(start.Y / game.Grid.GetTileSize()));
            Queue<Point> recent = T2.Get<Queue<Point>>(enemy, "recentCells");
            foreach (Point step in new[] { cell, new Point(cell.X + 1, cell.Y), cell, new Point(cell.X + 1, cell.Y) })
            {
                recent.Enqueue(step);
            }
            T2.Frames(game, 200);
            Assert.True(enemy.Position != start || !enemy.IsAlive());
        });
    }
}

/// <summary>Bolts and projectiles in a running level.</summary>
public class ShotTests
{
    /// <summary>
    /// A splitter that reaches its split time while the bolt list is full bursts once: the pellets
    /// evict the oldest bolts, and the splitter itself is the bolt that is retired.
    /// </summary>
    [Fact]
    public void SplitterAtTheBoltCapBurstsOnceAndIsRetired()
    {
        T2.Play(game =>
        {
            T2.Call(game, "StartRoguelikeRun", 0L, false);
            T2.FinishSequence(game);
            Assert.True(game.HasActiveLayout());
            // Still bolts in the middle of the arena, away from the hero.
            Vector2 spot = game.Grid.GetOrigin();
            Assert.True(game.player == null || Vector2.Distance(spot, game.player.Position) > 300f, "hero at " + game.player?.Position + ", arena " + spot);
            Effects2.BoltEffects.Clear();
            for (int i = 0; i < 900; i++)
            {
                bool splitter = i == 450;
                Effects2.BoltEffects.FireBolt(spot, Vector2.UnitX, 0f, Effects2.BoltEffects.BoltKind.Frost, splitter ? 10 : 1000, 60f, 22f, (byte)(splitter ? 1 : 0), 0, 0f, splitter ? 0.001f : 0f);
            }
            Effects2.BoltEffects.Update(1f / 60f);
            var bolts = T2.Get<List<Effects2.BoltEffects.Bolt>>(typeof(Effects2.BoltEffects), "SpiralProjectiles");
            Assert.Equal(900, bolts.Count);
            Assert.DoesNotContain(bolts, b => b.Damage == 10);
            Assert.Equal(6, bolts.Count(b => b.Damage == 5));
        });
    }

    /// <summary>A standard level with a tower next to the hero and one enemy walking in.</summary>
    private static (App.Rendering.Building Tower, Effects2.Enemy Enemy) TowerAndEnemy(GameSession game)
    {
        T2.Call(game, "ShowObjectives");
        T2.FinishSequence(game);
        PlayTests.PickDifficulty(game, DifficultyLevel.Normal);
        game.Lobby.Close();
        Point cell = PlayTests.FreeCellNextToHero(game);
        Assert.True(game.TryPlaceBuilding(cell, StringTable.eT(), game.LocalPlayer.Level, false, out var tower));
        game.ActiveLevel.SpawnEnemy(game.ActiveLevel.RandomSpawnPoint(), -1, 1000, 300, 1);
        return (tower, game.ActiveLevel.GetLastEnemy());
    }

    private static GameTime Frame => new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60.0));

    /// <summary>
    /// A piercing homing fragment (as a chain orb sends them) that meets an enemy at once hits it:
    /// the pause between piercing hits counts from a hit, and there has been none yet.
    /// </summary>
    [Fact]
    public void PiercingHomingShotHitsAnEnemyItMeetsRightAfterLaunch()
    {
        T2.Play(game =>
        {
            var (tower, enemy) = TowerAndEnemy(game);
            long health = enemy.Health;
            var shot = new Effects.HomingProjectile(enemy.Position, Vector2.UnitX, enemy, 500f, 800f, 20, tower.ProjectileTexture(), tower);
            shot.Piercing = true;
            shot.Update(Frame, new List<Effects2.Enemy> { enemy }, new Dictionary<Point, Rectangle>());
            Assert.True(enemy.Health < health, "no hit: " + enemy.Health + " of " + health);
        });
    }

    /// <summary>
    /// A tower's shot that flies down and right into the left face of a wall bounces back to the
    /// left and keeps going down: the side it hit is judged from its centre, where its hit box is.
    /// </summary>
    [Fact]
    public void ShotGrazingAWallFaceReflectsOnThatFaceAxisOnly()
    {
        T2.Play(game =>
        {
            var (tower, _) = TowerAndEnemy(game);
            using var sprite = new Microsoft.Xna.Framework.Graphics.Texture2D(game.GraphicsDevice, 40, 40);
            var walls = new Dictionary<Point, Rectangle> { [new Point(1, 0)] = new Rectangle(300, 0, 300, 900) };
            var shot = new Effects2.Projectile(new Vector2(281f, 450f), new Vector2(0.6f, 0.8f), 60f, 1000f, 10, sprite, tower);
            Assert.False(shot.Update(Frame, new List<Effects2.Enemy>(), walls));
            Assert.True(shot.Direction.X < 0f && shot.Direction.Y > 0f, "bounced to " + shot.Direction);
        });
    }
}
