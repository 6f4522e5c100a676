/*
 * Exercises the map list and map editor screens by feeding them clicks and key presses and by
 * reaching their private fields by name through Drive. The tests check that maps made or dropped
 * in save, show in the list, share, delete, import and load back intact. Each test body runs on
 * GameThread with a new GameSession that its using disposes at the end. Input helpers split every
 * key press or mouse click into two Update frames: down, then up. Map names get a random suffix so
 * they cannot collide with maps already in the shared maps folder.
 */
using System.Text.Json;
using Core;
using EvvaBex.Interfaces;
using EvvaBex.MapEditor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests;

/// <summary>Jobs 16 (map list) and 17 (map editor).</summary>
public class EditorTests
{
    private static MapListScreen OpenMapList(GameSession game)
    {
        // Clicks the fourth button that Drive.Buttons reports for the game. The assert fails the
        // test at once if that click does not activate the map list.
        Drive.Click(Drive.Buttons(game)[3]);
        MapListScreen list = Drive.Get<MapListScreen>(game, "mapList");
        Assert.True(list.IsActive);
        return list;
    }

    /// <summary>
    /// The list's private _maps holds the shown entries in row order. Select turns an entry's
    /// position here into a click height.
    /// </summary>
    private static List<MapListEntry> Shown(MapListScreen list) => Drive.Get<List<MapListEntry>>(list, "_maps");

    private static void ClickAt(MapListScreen list, string button) =>
        Drive.Call(list, "HandleClick", Drive.Get<Rectangle>(list, button).Center);

    private static void Select(MapListScreen list, string name)
    {
        // Only the first six entries are reachable. Any entry further down fails here instead of
        // clicking the wrong row.
        int index = Shown(list).FindIndex(m => m.Name == name);
        Assert.True(index >= 0 && index < 6, name + " is not on the first page");
        Rectangle rows = Drive.Get<Rectangle>(list, "_listBounds");
        // Rows are taken as 80 px tall from the top of _listBounds, and the click lands mid-row.
        // For example, index 2 clicks at rows.Y + 200, the middle of the third row.
        Drive.Call(list, "HandleClick", new Point(rows.Center.X, rows.Y + index * 80 + 40));
    }

    private static void Press(MapEditorScreen editor, params Keys[] keys)
    {
        MouseState idle = Drive.Mouse(Point.Zero, false);
        // The keys go in the first keyboard argument on this frame and in the second on the next,
        // with the mouse idle both times. Called with no keys, Press just runs two empty frames.
        editor.Update(Drive.Elapsed(1 / 60.0), idle, new KeyboardState(keys), default);
        editor.Update(Drive.Elapsed(1 / 60.0), idle, default, new KeyboardState(keys));
    }

    private static void ClickTile(MapEditorScreen editor, Point screen)
    {
        // Mouse down and then up at the same screen point, with no keys, so the click begins and
        // ends on the same tile or button.
        editor.Update(Drive.Elapsed(1 / 60.0), Drive.Mouse(screen, true), default, default);
        editor.Update(Drive.Elapsed(1 / 60.0), Drive.Mouse(screen, false), default, default);
    }

    [Fact]
    public void MapMadeInTheEditorSavesShowsInTheListAndLoadsBackWhole()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            MapListScreen list = OpenMapList(game);
            ClickAt(list, "_createButtonBounds");
            MapEditorScreen editor = Drive.Get<MapEditorScreen>(game, "mapEditor");
            Assert.True(editor.IsActive);
            Assert.False(list.IsActive);

            // Eight hex characters of a fresh Guid keep the name unique, so the save cannot match
            // or overwrite a map from an earlier run.
            string name = "map" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Drive.Set(editor, "_mapNameInput", name);
            Point centre = new Point(game.ScreenWidth / 2, game.ScreenHeight / 2);
            Press(editor);
            // These three key-and-click pairs at three different points produce what the asserts
            // below count: three cells of value 0, one player spawn and one mob spawner.
            Press(editor, Keys.D2);
            ClickTile(editor, centre);
            Press(editor, Keys.D3);
            ClickTile(editor, centre + new Point(0, 120));
            Press(editor, Keys.D4);
            ClickTile(editor, centre + new Point(120, 0));
            // A trigger as the trigger panel adds one: gold when play starts.
            Drive.Get<List<MapTriggerData>>(editor, "_triggers").Add(new MapTriggerData
            {
                Event = "GameStart",
                Actions = { new TriggerActionData { Type = "GiveGold", A = 321 } },
            });
            // Ctrl+S saves under the name set in _mapNameInput, which is why LoadMap(name) can
            // read the map back right after.
            Press(editor, Keys.LeftControl, Keys.S);

            CustomMapData made = Drive.Get<CustomMapData>(editor, "_currentMap");
            CustomMapData loaded = MapEditorSaveLoad.LoadMap(name);
            Assert.NotNull(loaded);
            Assert.Equal(3, made.Grid.Count(cell => cell == 0));
            Assert.Single(made.PlayerSpawns);
            Assert.Single(made.MobSpawners);
            // Comparing the JSON of both maps catches any field lost in the save and load,
            // including the GiveGold trigger added above.
            Assert.Equal(JsonSerializer.Serialize(made), JsonSerializer.Serialize(loaded));

            // Escape goes back to the list, which shows the map; editing it restores it whole.
            Press(editor, Keys.Escape);
            Assert.False(editor.IsActive);
            Assert.True(list.IsActive);
            Select(list, name);
            ClickAt(list, "_editButtonBounds");
            Assert.True(editor.IsActive);
            // Reopening the map must rebuild the editor's _grid cell for cell from the saved map.
            Assert.Equal(made.GetGridAsArray(), Drive.Get<int[,]>(editor, "_grid"));
            Assert.Equal(name, Drive.Get<string>(editor, "_mapNameInput"));

            // Played, the map's trigger runs.
            Press(editor, Keys.Escape);
            // The loaded map is started directly, not from the list. The game waits, with a limit
            // of 20, until the quest exists and the current map is this one.
            Drive.Call(game, "StartCustomMap", loaded);
            Drive.Until(game, () => game.Quest != null && game.CurrentMap == loaded, 20);
            Drive.Call(game.Quest, "OnCardClicked", DifficultyLevel.Normal);
            int gold = game.LocalPlayer.Gold;
            // Picking Normal starts play. Gold must then rise by exactly 321, the A value of the
            // GameStart trigger.
            Drive.Until(game, () => game.LocalPlayer.Gold == gold + 321, 20);
        });
    }

    [Fact]
    public void MapListSharesDeletesAndPicksUpAMapDroppedIntoItsFolder()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            string kept = "keep" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string gone = "gone" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Both maps are saved straight through MapEditorSaveLoad, without the editor, before
            // the list opens, so the list shows them on its first page.
            Assert.True(MapEditorSaveLoad.SaveMap(new CustomMapData { Name = kept }));
            Assert.True(MapEditorSaveLoad.SaveMap(new CustomMapData { Name = gone }));
            MapListScreen list = OpenMapList(game);
            // DoNotVerify returns the Desktop path even if the folder is missing, and
            // CreateDirectory then makes sure the share has somewhere to write.
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify);
            Directory.CreateDirectory(desktop);

            Select(list, kept);
            ClickAt(list, "_shareButtonBounds");
            string shared = Path.Combine(desktop, "EvvaBex Maps", kept + ".evvabexmap");
            // Sharing writes the map as JSON under an "EvvaBex Maps" folder on the Desktop, named
            // after the map with the .evvabexmap extension.
            Assert.Equal(kept, JsonSerializer.Deserialize<CustomMapData>(File.ReadAllText(shared)).Name);

            Select(list, gone);
            ClickAt(list, "_deleteButtonBounds");
            // Deleting removes both the saved map and its list row, while the other map stays
            // listed.
            Assert.Null(MapEditorSaveLoad.LoadMap(gone));
            Assert.DoesNotContain(Shown(list), m => m.Name == gone);
            Assert.Contains(Shown(list), m => m.Name == kept);

            // A friend's shared file dropped into the maps folder shows at the next refresh and
            // becomes a map of its own.
            string friend = "friend" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string dropped = Path.Combine(MapEditorSaveLoad.MapsFolderPath, friend + ".evvabexmap");
            File.WriteAllText(dropped, JsonSerializer.Serialize(new CustomMapData { Name = friend }));
            // A two-second Update lets the list refresh. The dropped file is then gone from the
            // folder, and the map loads by its own name.
            list.Update(Drive.Elapsed(2), default, default, default);
            Assert.Contains(Shown(list), m => m.Name == friend);
            Assert.False(File.Exists(dropped));
            Assert.NotNull(MapEditorSaveLoad.LoadMap(friend));

            // One that the map's own file is newer than (left there when its removal failed) is
            // not saved over the map again.
            string stale = Path.Combine(MapEditorSaveLoad.MapsFolderPath, kept + ".evvabexmap");
            File.WriteAllText(stale, JsonSerializer.Serialize(new CustomMapData { Name = kept, Author = "stale" }));
            // The file is backdated by an hour so that the map's own saved file is newer. The
            // stale copy, whose Author is "stale", must then be ignored.
            File.SetLastWriteTimeUtc(stale, DateTime.UtcNow.AddHours(-1));
            list.Update(Drive.Elapsed(2), default, default, default);
            Assert.NotEqual("stale", MapEditorSaveLoad.LoadMap(kept).Author);

            // From TMX without its file: the failed load is told and a blank map opens; Esc goes back.
            ClickAt(list, "_fromTmxButtonBounds");
            MapEditorScreen editor = Drive.Get<MapEditorScreen>(game, "mapEditor");
            Assert.True(editor.IsActive);
            // No file exists for the TMX button to load, so the editor still opens, and a message
            // containing "Failed to load TMX" is posted.
            Assert.Contains(game.Messages, m => m.Contains("Failed to load TMX"));
            Press(editor, Keys.Escape);
            Assert.True(list.IsActive);

            // Back returns to the main menu.
            ClickAt(list, "_backButtonBounds");
            Assert.False(list.IsActive);
            // Leaving the list must return the game mode to Alignment.MainMenu.
            Assert.Equal(Alignment.MainMenu, game.Mode);
        });
    }

    [Fact]
    public void AClickOnTheItemCreatorCardLeavesThePanelRowUnderItAlone()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            MapListScreen list = OpenMapList(game);
            ClickAt(list, "_createButtonBounds");
            MapEditorScreen editor = Drive.Get<MapEditorScreen>(game, "mapEditor");
            Press(editor);
            Press(editor, Keys.D9);
            ClickTile(editor, new Point(game.ScreenWidth / 2, game.ScreenHeight / 2));
            HeroEditorPanel panel = Drive.Get<HeroEditorPanel>(editor, "_heroPanel");
            PlacedHeroData hero = panel.Selected;
            Assert.NotNull(hero);
            Drive.Set(panel, "_showItemCreator", true);

            // The card's Cancel button (y 481 to 515) reaches over the hero's Bonus HP + button
            // (y 485 to 509, 340 to 370 px into the panel, which starts 400 px from the right).
            ClickTile(editor, new Point(game.ScreenWidth - 400 + 345, 498));
            Assert.False(Drive.Get<bool>(panel, "_showItemCreator"));
            Assert.Equal(0L, hero.BonusHealth);
        });
    }

    [Fact]
    public void ANewMapMadeAfterABackdropMapIsSavedWithoutThatBackdrop()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            string tmx = Path.Combine(MapEditorSaveLoad.MapsFolderPath, "backdrop" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".tmx");
            // A minimal TMX file: 4 by 4 tiles of 32 px with no layers. It is enough to set the
            // editor's TmxPath.
            File.WriteAllText(tmx, "<map width=\"4\" height=\"4\" tilewidth=\"32\" tileheight=\"32\"/>");
            game.ShowMapFromTmx(tmx);
            MapEditorScreen editor = Drive.Get<MapEditorScreen>(game, "mapEditor");
            Assert.Equal(tmx, Drive.Get<CustomMapData>(editor, "_currentMap").TmxPath);
            Press(editor, Keys.Escape);

            ClickAt(Drive.Get<MapListScreen>(game, "mapList"), "_createButtonBounds");
            string name = "map" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Drive.Set(editor, "_mapNameInput", name);
            Press(editor, Keys.LeftControl, Keys.S);
            // The new map must come out with an empty TmxPath, not the path of the backdrop opened
            // earlier.
            Assert.Equal("", MapEditorSaveLoad.LoadMap(name).TmxPath);
        });
    }

    [Fact]
    public void ATowerWhoseElementsAreCycledBackToNoneIsSavedWithoutItsOldAbilities()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            MapListScreen list = OpenMapList(game);
            ClickAt(list, "_createButtonBounds");
            MapEditorScreen editor = Drive.Get<MapEditorScreen>(game, "mapEditor");
            string name = "map" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Drive.Set(editor, "_mapNameInput", name);
            Press(editor);
            Press(editor, Keys.D6);
            // The tower picker's first type, then a tile for the tower; its panel opens.
            Rectangle picker = Drive.Get<Rectangle>(editor, "_decorationPopupBounds");
            // The point 60 px right of and 90 px below the picker's corner picks the tower type.
            // The next click places the tower and selects it in the tower panel.
            ClickTile(editor, new Point(picker.X + 60, picker.Y + 90));
            ClickTile(editor, new Point(game.ScreenWidth / 2, game.ScreenHeight / 2));
            PlacedTowerData tower = Drive.Get<TowerEditorPanel>(editor, "_towerPanel").Selected;
            Assert.NotNull(tower);

            // The panel starts 400 px from the right at y 195: the Element row's arrows sit at
            // y 537 to 561, the first ability's box at y 659 to 677.
            int panelX = game.ScreenWidth - 400;
            // x +359 on the Element row changes the element. x +100 at y 668 then adds one
            // ability. x +131 on the same row brings the element back to "None".
            ClickTile(editor, new Point(panelX + 359, 549));
            ClickTile(editor, new Point(panelX + 100, 668));
            Assert.Single(tower.Abilities);
            ClickTile(editor, new Point(panelX + 131, 549));
            Assert.Equal("None", tower.Element);

            Press(editor, Keys.LeftControl, Keys.S);
            // The single saved tower must carry no abilities, even though one was added while it
            // had an element.
            Assert.Empty(MapEditorSaveLoad.LoadMap(name).Towers.Single().Abilities);
        });
    }
}
