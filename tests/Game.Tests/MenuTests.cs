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
            PlayerProfile.SetLabels(string.Empty, string.Empty, string.Empty);
            using var game = new GameSession();
            game.RunOneFrame();
            Assert.Equal(new[] { StringTable.MenuButton1(), StringTable.MenuButton2(), StringTable.MenuButton3(), StringTable.MenuButton4(), StringTable.MenuButton5(), StringTable.MenuButton6(), StringTable.MenuButton7() }, Labels(game));
            // The corner Credits button (and the rank portrait) are offered only on this menu.
            Assert.True((bool)Hidden.Call(game, "IsStartSelected"));
            List<HoverButton> menu = Buttons(game).ToList();

            Hidden.Click(menu[0]);
            Assert.True(Hidden.Get<MapSelectMenu>(game, "mapSelect").IsActive);

            // Multiplayer A asks for an account first, then shows its own menu.
            Hidden.Click(menu[1]);
            Assert.True(Hidden.Get<AccountMenu>(game, "accountMenu").IsOpen);
            Assert.Contains(StringTable.LoginRequiredMessage(), game.Messages);
            PlayerProfile.SetLabels(string.Empty, string.Empty, "token");
            Hidden.Click(menu[1]);
            Assert.Equal(new[] { StringTable.TitlePrimaryLabel(), StringTable.SharedButtonLabel1(), StringTable.SharedButtonLabel2(), StringTable.SharedButtonLabel3() }, Labels(game));
            PlayerProfile.SetLabels(string.Empty, string.Empty, string.Empty);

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
        });
    }
}
