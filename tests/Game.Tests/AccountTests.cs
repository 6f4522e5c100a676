/*
 * Drives the game's account features end to end against the local server: the account menu's
 * register, login and logout forms, the check of a saved token at start, a ranked run that reports
 * its result and score, and the roguelike character panel. The helpers open the account menu and
 * reach its private state by reflection through Drive: the nested MenuState enum, the field arrays
 * and the busy flag. Every test begins and ends signed out, because PlayerProfile and AccountStore
 * hold one global account that carries over between tests. The collection attribute makes xUnit
 * run these tests one at a time, so they never share that global account at once.
 */
using System.Reflection;
using App.Strings;
using Core;
using EvvaBex.Interfaces;
using EvvaBex.Leaderboard;
using EvvaBex.SaveLoad;
using Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Menus;
using Xunit;

namespace Game.Tests;

/// <summary>Jobs 18 (account) and 19 (ranked results, score submission) against the stand-in server.</summary>
[Collection(ServerCollection.Name)]
public class AccountTests
{
    private static AccountMenu OpenAccountMenu(GameSession game)
    {
        // Index 4 is the account button only while the main menu keeps its current button order;
        // reordering the menu breaks every test that uses this helper.
        Drive.Click(Drive.Buttons(game)[4]);
        AccountMenu menu = Drive.Get<AccountMenu>(game, "accountMenu");
        Assert.True(menu.IsOpen);
        return menu;
    }

    private static void Switch(AccountMenu menu, string mode)
    {
        // MenuState is private and nested, so it is found by name; Enum.Parse throws if the mode
        // string is not one of its members.
        Type modes = typeof(AccountMenu).GetNestedType("MenuState", BindingFlags.NonPublic);
        Drive.Call(menu, "SwitchTo", Enum.Parse(modes, mode));
    }

    /// <summary>
    /// Each form is a private array of field objects, and Cast&lt;object&gt; lets the helper read
    /// them without knowing the element type.
    /// </summary>
    private static object[] Fields(AccountMenu menu, string form) => Drive.Get<Array>(menu, form).Cast<object>().ToArray();

    private static void Fill(AccountMenu menu, string form, params string[] texts)
    {
        object[] fields = Fields(menu, form);
        // Only the first texts.Length fields are written, so any fields after those keep the text
        // they already had.
        for (int i = 0; i < texts.Length; i++)
        {
            Drive.Set(fields[i], "Text", texts[i]);
        }
    }

    private static void SubmitAndWait(GameSession game, AccountMenu menu)
    {
        Drive.Call(menu, "Submit");
        Drive.Until(game, () => !Drive.Get<bool>(menu, "busy"));
        // The answer is applied on the thread the request finished on, just after busy clears.
        Thread.Sleep(300);
    }

    [Fact]
    public void RegisterLogoutWrongPasswordAndLoginThroughTheAccountMenu()
    {
        GameThread.Run(() =>
        {
            Drive.SignOut();
            using GameSession game = Drive.NewGame();
            try
            {
                AccountMenu menu = OpenAccountMenu(game);
                // The server keeps accounts in memory for its whole run and answers 409 to a
                // username that matches an existing one regardless of case, or to a repeated
                // email. A fresh name of "u" plus 10 hex digits is 11 characters, inside the 3 to
                // 20 the server requires.
                string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 10);
                Switch(menu, "Register");
                Fill(menu, "registerFields", name, name + "@example.org", "secret123", "secret123");
                SubmitAndWait(game, menu);
                Assert.Equal(name, PlayerProfile.PrimaryLabel);
                Assert.Equal(PlayerProfile.Token, AccountStore.Load()?.Token);

                Drive.Call(menu, "Logout");
                Assert.False(PlayerProfile.HasToken);
                Assert.Null(AccountStore.Load());

                // A one-letter change to the password gives a different PBKDF2 hash, so the server
                // answers 403 and no token may be kept or stored.
                Fill(menu, "loginFields", name, "secret124");
                SubmitAndWait(game, menu);
                Assert.True(Drive.Get<bool>(menu, "realError"));
                Assert.False(PlayerProfile.HasToken);
                Assert.Null(AccountStore.Load());

                Fill(menu, "loginFields", name, "secret123");
                SubmitAndWait(game, menu);
                Assert.Equal(name, PlayerProfile.PrimaryLabel);
                Assert.Equal(PlayerProfile.Token, AccountStore.Load()?.Token);
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }

    [Fact]
    public void RegisterChecksEveryFieldBeforeAskingTheServer()
    {
        GameThread.Run(() =>
        {
            Drive.SignOut();
            using GameSession game = Drive.NewGame();
            try
            {
                AccountMenu menu = OpenAccountMenu(game);
                Switch(menu, "Register");
                object[] fields = Fields(menu, "registerFields");
                string[] Errors() => fields.Select(f => Drive.Get<string>(f, "ErrorText")).ToArray();

                // Each value breaks a different field: the name has 2 characters, and the
                // confirmation does not match the password. No request may start, so busy must
                // stay false while every field reports its own error.
                Fill(menu, "registerFields", "ab", "user@nodot", "lettersonly", "other");
                Drive.Call(menu, "Submit");
                Assert.False(Drive.Get<bool>(menu, "busy"));
                Assert.Equal(new[] { StringTable.GetString6789(), StringTable.GetString6786(), StringTable.GetString5064(), StringTable.GetString6790() }, Errors());

                // The password "short1" has 6 characters, which the server's own check would
                // accept, so this rejection comes from the menu's own check. The three valid
                // fields all show the same string, GetString39, and only the password field
                // differs.
                Fill(menu, "registerFields", "good_name", "a@b.co", "short1", "short1");
                Drive.Call(menu, "Submit");
                Assert.False(Drive.Get<bool>(menu, "busy"));
                Assert.Equal(new[] { StringTable.GetString39(), StringTable.GetString39(), StringTable.GetString5063(), StringTable.GetString39() }, Errors());
                Assert.False(PlayerProfile.HasToken);
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }

    [Fact]
    public void SavedTokenIsCheckedAtStart()
    {
        GameThread.Run(() =>
        {
            try
            {
                // A token the server knows fills the profile from the server.
                string name = Drive.SignIn();
                AccountData saved = AccountStore.Load();
                PlayerProfile.Reset();
                using (GameSession game = Drive.NewGame())
                {
                    Drive.Until(game, () => PlayerProfile.HasRankData);
                    Assert.Equal(name, PlayerProfile.PrimaryLabel);
                    Assert.Equal(saved.Token, PlayerProfile.Token);

                    // The Account menu signs out too once the server has forgotten the token.
                    Assert.True(EvvabexAccountApi.LogoutAsync(saved.Token).Result.Success);
                    AccountMenu menu = OpenAccountMenu(game);
                    Drive.Until(game, () => AccountStore.Load() == null);
                    Thread.Sleep(300);
                    Assert.False(PlayerProfile.HasToken);
                    Assert.Equal("Login", Drive.Get<object>(menu, "mode").ToString());
                }

                // A token the server no longer knows signs the player out and forgets it.
                PlayerProfile.Reset();
                // The server issues 64-character hex tokens made from 32 random bytes, so this
                // 4-character token can never be in its sessions. The start check gets a 401 for
                // it.
                AccountStore.Save(new AccountData { Username = name, Email = saved.Email, Token = "0BAD" });
                using (GameSession game = Drive.NewGame())
                {
                    Drive.Until(game, () => AccountStore.Load() == null);
                    Assert.False(PlayerProfile.HasToken);
                }
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }

    [Fact]
    public void RankedRunReportsItsResultAndSubmitsItsScore()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            try
            {
                Drive.SignIn();
                // Play → standard level → Legendary, option level 2: a boosted ranked match opens.
                Drive.Click(Drive.Buttons(game)[0]);
                Drive.Get<MapSelectMenu>(game, "mapSelect").OnPlay();
                Drive.Until(game, () => game.Quest != null);
                Drive.Call(game.Quest, "OpenOptions", DifficultyLevel.Legendary);
                Drive.Call(game.Quest, "ChooseOptionLevel", 2);
                Drive.Until(game, () => Drive.Get<int>(game, "saveAttempts") > 0);
                Assert.Contains(game.Messages, m => m.StartsWith(StringTable.RankedMatchStartedPrefix()));

                // The run ends: the win is reported (boosted level 2: +60 RP) and the score sent.
                game.EndRun();
                Drive.Until(game, () => game.Messages.Any(m => m.StartsWith(StringTable.ResultPrefix() + StringTable.RankedTag())));
                Assert.Equal(60, PlayerProfile.Rp);
                Assert.Equal(1, PlayerProfile.Wins);
                Assert.Equal(0, Drive.Get<int>(game, "saveAttempts"));
                Drive.Until(game, () => game.Messages.Any(m => m.StartsWith(StringTable.ScoreSubmittedPrefix())));
                string submitting = game.Messages.First(m => m.StartsWith(StringTable.ScoreSubmittingPrefix()));
                // The submitted score is the text between the submitting prefix and suffix.
                string score = submitting.Substring(StringTable.ScoreSubmittingPrefix().Length, submitting.Length - StringTable.ScoreSubmittingPrefix().Length - StringTable.ScoreSubmittingSuffix().Length);
                // The stand-in answers with the points it kept for this account.
                Assert.Contains(score, game.Messages.First(m => m.StartsWith(StringTable.ScoreSubmittedPrefix())));
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }

    [Fact]
    public void RoguelikeCharactersAreListedDeletedOnSecondClickAndPlayed()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            try
            {
                Drive.SignIn();
                string token = PlayerProfile.Token;
                // A characterId of 0 makes the server create a new character, up to 6 per account.
                // The character is created directly through the API, so the panel must pick it up
                // from the server.
                long Seed(bool ranked) => EvvabexAccountApi.SaveRoguelikeCharacterAsync(token, 0, 1, ranked, 2, 0, 1, 5, 3, 100, 4, false, false, "", "").Result.CharacterId;
                long first = Seed(true), second = Seed(false);

                Drive.Call(game, "ShowCharacterSelect");
                CharacterSelectPanel panel = Drive.Get<CharacterSelectPanel>(game, "characterSelect");
                List<RoguelikeCharacterInfo> shown = Drive.Get<List<RoguelikeCharacterInfo>>(panel, "characters");
                MouseState up = Drive.Mouse(Point.Zero, false);
                void Frame() => panel.Update(Drive.Elapsed(1 / 60.0), up, up, default, default);
                // A frame with the button up, then a frame with it down at the rectangle's center,
                // gives the panel one fresh press.
                void Click(Rectangle at)
                {
                    Frame();
                    panel.Update(Drive.Elapsed(1 / 60.0), Drive.Mouse(at.Center, true), up, default, default);
                }
                Rectangle Card(int i) => (Rectangle)Drive.Call(panel, "CardRect", i);
                Rectangle Delete(int i) => (Rectangle)Drive.Call(typeof(CharacterSelectPanel), "DeleteRect", Card(i));
                // Frames have to keep running while the list loads, since the panel only updates
                // when Update is called.
                Drive.Until(game, () => { Frame(); return shown.Count == 2; });

                // Delete asks twice: the first click only arms it.
                int doomed = shown.FindIndex(c => c.Id == second);
                Click(Delete(doomed));
                // The server still has both characters after the first click, which shows that the
                // first click sends no delete.
                Assert.Equal(2, EvvabexAccountApi.ListRoguelikeCharactersAsync(token).Result.Characters.Count);
                Click(Delete(doomed));
                Drive.Until(game, () => { Frame(); return shown.Count == 1; });
                // The unranked character is the one deleted, so only the ranked one must remain.
                Assert.Equal(first, Assert.Single(EvvabexAccountApi.ListRoguelikeCharactersAsync(token).Result.Characters).Id);

                // Play on a character starts its run, loading its cloud save.
                Click(Card(0));
                Click(Drive.Get<Rectangle>(panel, "modalPlayButton"));
                Assert.False(panel.IsOpen);
                // After Play, the game's sessionStartTicks field holds the chosen character's id.
                // This is what the assertion checks.
                Assert.Equal(first, Drive.Get<long>(game, "sessionStartTicks"));
                Assert.True(Drive.Get<bool>(game, "sessionChecked"));
                Assert.NotNull(Drive.Get<Task<AccountApiResult>>(game, "sessionTask"));
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }

    [Fact]
    public void NewRankedCharacterStartsAFreshRun()
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            try
            {
                Drive.SignIn();
                Drive.Call(game, "ShowCharacterSelect");
                CharacterSelectPanel panel = Drive.Get<CharacterSelectPanel>(game, "characterSelect");
                MouseState up = Drive.Mouse(Point.Zero, false);
                void Frame() => panel.Update(Drive.Elapsed(1 / 60.0), up, up, default, default);
                void Click(Rectangle at)
                {
                    Frame();
                    panel.Update(Drive.Elapsed(1 / 60.0), Drive.Mouse(at.Center, true), up, default, default);
                }
                // Clicks are sent only after the panel's loading flag has cleared.
                Drive.Until(game, () => { Frame(); return !Drive.Get<bool>(panel, "loading"); });
                // The field is set to -1 first, so the 0 checked below can only have been written
                // by the Play click for the new, not yet saved character.
                Drive.Set(game, "sessionStartTicks", -1L);
                Click(Drive.Get<Rectangle>(panel, "rankedButton"));
                Click(Drive.Get<Rectangle>(panel, "modalPlayButton"));
                Assert.False(panel.IsOpen);
                Assert.Equal(0L, Drive.Get<long>(game, "sessionStartTicks"));
                Assert.True(Drive.Get<bool>(game, "sessionChecked"));
            }
            finally
            {
                Drive.SignOut();
            }
        });
    }
}
