using App.Strings;
using Core;
using EvvaBex.Settings;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests;

public class MenuTests
{
    private static List<HoverButton> Buttons(GameSession game) => Hidden.Get<List<HoverButton>>(game, "Embers");

    private static string[] Labels(GameSession game) => Buttons(game).Select(b => b.label).ToArray();

    /// <summary>Job 4: the seven main-menu buttons and the corner Credits button each open their screen.</summary>
    [Fact]
    public void MainMenuButtonsOpenTheirScreens()
    {
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            game.RunOneFrame();
            Assert.Equal(new[] { StringTable.MenuButton1(), StringTable.MenuButton2(), StringTable.MenuButton3(), StringTable.MenuButton4(), StringTable.MenuButton5(), StringTable.MenuButton6(), StringTable.MenuButton7() }, Labels(game));
            // The corner Credits button (and the rank portrait) are offered only on this menu.
            Assert.True((bool)Hidden.Call(game, "IsStartSelected"));
            List<HoverButton> menu = Buttons(game).ToList();

            Hidden.Click(menu[0]);
            Assert.True(Hidden.Get<MapSelectMenu>(game, "mapSelect").IsActive);

            Hidden.Click(menu[2]);
            Assert.Equal(new[] { StringTable.ExtendedPrimaryLabel(), StringTable.ExtendedSecondLabel(), StringTable.ExtendedThirdLabel(), StringTable.SharedButtonLabel1(), StringTable.SharedButtonLabel2(), StringTable.SharedButtonLabel3() }, Labels(game));

            Hidden.Click(menu[3]);
            Assert.Equal(Alignment.MapList, game.Mode);
            Assert.True(Hidden.Get<EvvaBex.MapEditor.MapListScreen>(game, "mapList").IsActive);

            Hidden.Click(menu[4]);
            Assert.True(Hidden.Get<AccountMenu>(game, "accountMenu").IsOpen);

            Hidden.Click(menu[5]);
            Assert.True(Hidden.Get<SettingsOverlay>(game, "SettingsDialog").IsOpen);

            Hidden.Click(Hidden.Get<HoverButton>(game, "selectedSlot"));
            Assert.True(Hidden.Get<CreditsDialog>(game, "credits").IsVisible);

            // ResetGame brings the seven buttons back.
            game.ResetGame();
            Assert.Equal(7, Buttons(game).Count);
            Assert.True((bool)Hidden.Call(game, "IsStartSelected"));

            // Multiplayer A sends a signed-out player (as a logout leaves the profile) to the
            // account screen first, and shows its own menu once signed in.
            PlayerProfile.Reset();
            Hidden.Click(menu[1]);
            Assert.Contains(StringTable.LoginRequiredMessage(), game.Messages);
            Assert.Equal(7, Buttons(game).Count);
            PlayerProfile.SetLabels(string.Empty, string.Empty, "token");
            Hidden.Click(menu[1]);
            Assert.Equal(new[] { StringTable.TitlePrimaryLabel(), StringTable.SharedButtonLabel1(), StringTable.SharedButtonLabel2(), StringTable.SharedButtonLabel3() }, Labels(game));
            PlayerProfile.Reset();
        });
    }

    private static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0));

    /// <summary>Job 22: the Quit button ends the game.</summary>
    [Fact]
    public void QuitButtonEndsTheGame()
    {
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            bool exiting = false;
            game.Exiting += (_, _) => exiting = true;
            game.RunOneFrame();
            Hidden.Click(Buttons(game)[6]);
            game.RunOneFrame();
            Assert.True(exiting);
        });
    }

    /// <summary>
    /// Job 20: the settings overlay switches tabs, a toggle changes the setting, and Escape (as the
    /// game passes it on) writes settings.json and closes the overlay.
    /// </summary>
    [Fact]
    public void SettingsTabToggleAndEscapeSaveAndClose()
    {
        GameThread.Run(() =>
        {
            string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EvvaBex", "settings.json");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            using var game = new GameSession();
            game.RunOneFrame();
            Hidden.Click(Buttons(game)[5]);
            SettingsOverlay overlay = Hidden.Get<SettingsOverlay>(game, "SettingsDialog");
            Assert.True(overlay.IsOpen);
            bool reduced = SettingsManager.Current.ReducedMotion;
            // The panel is 700 x 550 in the middle; five tabs 140 wide under its title; rows of 60
            // below them, sliders first: Accessibility's first toggle is its second row.
            Point panel = new Point((game.ScreenWidth - 700) / 2, (game.ScreenHeight - 550) / 2);
            foreach (Point at in new[] { panel + new Point(4 * 140 + 70, 70), panel + new Point(575, 110 + 60 + 30) })
            {
                overlay.Update(Frame, Hidden.Mouse(at, true), Hidden.Mouse(at, false), new KeyboardState());
            }
            Assert.Equal(!reduced, SettingsManager.Current.ReducedMotion);
            Assert.False(File.Exists(file));

            Hidden.Press(game, Keys.Escape);
            Assert.False(overlay.IsOpen);
            Assert.False(Hidden.Get<bool>(game, "settingsChanged"));
            Assert.Equal(!reduced, SettingsManager.Load().ReducedMotion);
        });
    }

    /// <summary>
    /// Job 20: with the Display tab scrolled so that a row sits at the content's lower edge, its
    /// switch reaches under the Back button; Back closes the overlay and leaves that setting.
    /// </summary>
    [Fact]
    public void SettingsBackOverAPartlyShownRowLeavesItsSetting()
    {
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            game.RunOneFrame();
            Hidden.Click(Buttons(game)[5]);
            SettingsOverlay overlay = Hidden.Get<SettingsOverlay>(game, "SettingsDialog");
            bool lighting = SettingsManager.Current.DynamicLighting;
            Point panel = new Point((game.ScreenWidth - 700) / 2, (game.ScreenHeight - 550) / 2);
            Point display = panel + new Point(140 + 70, 70);
            overlay.Update(Frame, Hidden.Mouse(display, true), Hidden.Mouse(display, false), new KeyboardState());
            // A wheel step of 80 scrolls 24 px: Dynamic Lighting, the tab's seventh row, then
            // starts 10 px above the content's lower edge.
            Point back = panel + new Point(575, 485);
            overlay.Update(Frame, new MouseState(back.X, back.Y, -80, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released), Hidden.Mouse(back, false), new KeyboardState());
            overlay.Update(Frame, Hidden.Mouse(back, true), Hidden.Mouse(back, false), new KeyboardState());
            Assert.False(overlay.IsOpen);
            Assert.Equal(lighting, SettingsManager.Current.DynamicLighting);
        });
    }

    /// <summary>Job 21: Credits opens from the corner button, its link goes to the shell, Escape closes it.</summary>
    [Fact]
    public void CreditsOpenTheLinkInTheShellAndCloseOnEscape()
    {
        GameThread.Run(() =>
        {
            // The shell opener is a script here that writes down what it was given.
            string bin = Path.Combine(Path.GetTempPath(), "game-tests-opener-" + Environment.ProcessId);
            string opened = Path.Combine(bin, "opened");
            Directory.CreateDirectory(bin);
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\nprintf %s \"$1\" > " + opened + "\n");
            if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
            string path = Environment.GetEnvironmentVariable("PATH");
            using var game = new GameSession();
            game.RunOneFrame();
            Hidden.Click(Hidden.Get<HoverButton>(game, "selectedSlot"));
            CreditsDialog credits = Hidden.Get<CreditsDialog>(game, "credits");
            Assert.True(credits.IsVisible);
            game.RunOneFrame();

            Rectangle panel = (Rectangle)Hidden.Call(credits, "GetPanelBounds", game.ScreenWidth, game.ScreenHeight);
            Point link = ((Rectangle)Hidden.Call(credits, "GetLicenseLinkBounds", panel)).Center;
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                credits.Update(Frame, Hidden.Mouse(link, true), Hidden.Mouse(link, false), new KeyboardState());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            Assert.True(SpinWait.SpinUntil(() => File.Exists(opened) && File.ReadAllText(opened).Length > 0, 5000));
            Assert.Equal(StringTable.aXG(), File.ReadAllText(opened));
            Assert.True(credits.IsVisible);

            Hidden.Press(game, Keys.Escape);
            Assert.False(credits.IsVisible);
            Assert.False(Hidden.Get<bool>(game, "creditsOpen"));
        });
    }

    /// <summary>
    /// Job 10: Escape in a level opens the pause menu, which follows the pointer and whose entries
    /// each do their part: stats page, settings, fullscreen, music mute, SFX slider, continue,
    /// quit to the main menu. (The name field is drawn only for solo runs, which this is not.)
    /// </summary>
    [Fact]
    public void PauseMenuOpensOnEscapeAndItsEntriesWork()
    {
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            Level.StartMaze(game);
            MenuScreen menu = Hidden.Get<MenuScreen>(game, "NameInputDialog");
            void Open()
            {
                Hidden.Press(game, Keys.Escape);
                Assert.True(menu.IsVisible());
                // The panel slides up into place while it fades in (a quarter second of updates,
                // however many the last frames caught up on); its entries are clicked where it stops.
                Drive.Until(game, () => Hidden.Get<float>(menu, "fadeIn") >= 1f);
            }
            Open();
            // Entries, in order: continue, settings, stats page, fullscreen, quit to menu.
            Rectangle[] entries = Hidden.Get<System.Collections.IList>(menu, "entries").Cast<object>().Select(e => (Rectangle)Hidden.Call(e, "Bounds")).ToArray();
            Assert.Equal(5, entries.Length);
            // The game hands the pointer to the menu.
            Mouse.SetPosition(entries[2].Center.X, entries[2].Center.Y);
            game.RunOneFrame();
            Assert.Equal(2, Hidden.Get<int>(menu, "hoveredIndex"));

            void Click(Rectangle at)
            {
                menu.Update(Frame, Hidden.Mouse(at.Center, true), Hidden.Mouse(at.Center, false), new KeyboardState());
                menu.Update(Frame, Hidden.Mouse(at.Center, false), Hidden.Mouse(at.Center, true), new KeyboardState());
            }
            Click(entries[2]);
            Assert.True(menu.IsOpen());
            Click(Rectangle.Empty);
            Assert.False(menu.IsOpen());

            Click(entries[1]);
            SettingsOverlay settings = Hidden.Get<SettingsOverlay>(game, "SettingsDialog");
            Assert.True(settings.IsOpen);
            Hidden.Press(game, Keys.Escape);
            Assert.False(settings.IsOpen);
            Assert.True(menu.IsVisible());

            bool muted = SettingsManager.Current.IsMusicMuted;
            Click(Hidden.Get<Rectangle>(menu, "toggleButton"));
            Assert.Equal(!muted, SettingsManager.Current.IsMusicMuted);

            Rectangle slider = Hidden.Get<Rectangle>(menu, "sliderBar");
            Click(new Rectangle(slider.X + slider.Width / 2, slider.Y, slider.Width / 2, slider.Height));
            Assert.Equal(0.75f, Effects2.AudioManager.GetSfxVolume(), 0.02f);

            Click(entries[0]);
            Assert.False(menu.IsVisible());
            Assert.False(Hidden.Get<bool>(game, "isDialogPending"));

            Open();
            // Last of the Escape presses: a window-mode change can take the focus for a while.
            bool fullscreen = SettingsManager.Current.IsFullscreen;
            Click(entries[3]);
            Assert.Equal(!fullscreen, SettingsManager.Load().IsFullscreen);

            Click(entries[4]);
            Assert.Equal(Alignment.MainMenu, game.Mode);
            Assert.Equal(7, Buttons(game).Count);
            // The new window mode is drawn before the game is disposed, as a running game always
            // does: closing the display with the mode change's drawing still queued can hang
            // Mesa's software renderer (llvmpipe) in XCloseDisplay.
            game.RunOneFrame();
        });
    }
}
