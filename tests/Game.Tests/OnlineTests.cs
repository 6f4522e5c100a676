/*
 * Tests the multiplayer menus, the online session browser, direct joining and chat commands by
 * clicking menu buttons by index and reading private members by name through Drive. Most tests run
 * inside WithSignedInGame, which makes a session, signs in, and afterwards stops any network
 * manager the session opened and signs out. The hosting test makes a real loopback UDP connection
 * to port 25565 with a second, client-side GameNetwork in the same process and ticks it from
 * inside Drive.Until. The direct-join test stands up a bare LiteNetLib NetManager as the host and
 * polls its events by hand. The xUnit collection keeps these tests from running in parallel with
 * the other tests in ServerCollection.
 */
using App.Rendering;
using App.Strings;
using Core;
using LiteNetLib;
using LiteNetLib.Utils;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests;

/// <summary>Jobs 11–15: the multiplayer menus, the online session browser, direct play and chat commands.</summary>
[Collection(ServerCollection.Name)]
public class OnlineTests
{
    /// <summary>
    /// Runs body on the game thread with a fresh, signed-in session; the finally block runs even
    /// when an assertion fails.
    /// </summary>
    private static void WithSignedInGame(Action<GameSession> body)
    {
        GameThread.Run(() =>
        {
            using GameSession game = Drive.NewGame();
            Drive.SignIn();
            try
            {
                body(game);
            }
            finally
            {
                // The pattern match skips the stop when no GameNetwork was made; stopping it shuts
                // its socket so it does not outlive this test.
                if (Drive.Get<GameNetwork>(game, "ActiveDialog") is GameNetwork network)
                {
                    Drive.Get<NetManager>(network, "netManager").Stop();
                }
                Drive.SignOut();
            }
        });
    }

    /// <summary>
    /// True when no active UDP listener on this machine uses the port, judged from the system's IP
    /// statistics.
    /// </summary>
    private static bool UdpPortIsFree(int port) =>
        !System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().Any(e => e.Port == port);

    private static string[] Labels(GameSession game) => Drive.Buttons(game).Select(b => b.label).ToArray();

    [Fact]
    public void MultiplayerMenuAOffersBrowseHostJoinAndBack()
    {
        WithSignedInGame(game =>
        {
            // Main-menu button 1 opens multiplayer menu A, which replaces the seven main buttons
            // with four.
            Drive.Click(Drive.Buttons(game)[1]);
            Assert.Equal(new[] { StringTable.TitlePrimaryLabel(), StringTable.SharedButtonLabel1(), StringTable.SharedButtonLabel2(), StringTable.SharedButtonLabel3() }, Labels(game));

            Drive.Click(Drive.Buttons(game)[0]);
            Assert.True(Drive.Get<VersusPanel>(game, "versusPanel").IsOpen());
            // Closing the browser returns to menu A's four buttons rather than the main menu.
            Drive.Get<VersusPanel>(game, "versusPanel").CloseRequested();
            Assert.Equal(4, Drive.Buttons(game).Count);

            // Menu A's second entry opens the map menu (isConfirmShown set); closing it returns to
            // menu A again.
            Drive.Click(Drive.Buttons(game)[1]);
            Assert.True(Drive.Get<bool>(game, "isConfirmShown"));
            Drive.Get<MapSelectMenu>(game, "mapSelect").OnClose();
            Assert.Equal(4, Drive.Buttons(game).Count);
            // The third entry makes a non-host GameNetwork and shows a message.
            Drive.Click(Drive.Buttons(game)[2]);
            GameNetwork joining = Drive.Get<GameNetwork>(game, "ActiveDialog");
            Assert.False(joining.IsHost);
            Assert.True(Drive.Get<bool>(game, "showMessage"));

            // After ResetGame, menu A is opened again so that its fourth entry, Back, can be
            // checked to restore the seven main buttons.
            game.ResetGame();
            Drive.Click(Drive.Buttons(game)[1]);
            Drive.Click(Drive.Buttons(game)[3]);
            Assert.Equal(7, Drive.Buttons(game).Count);
            Assert.Equal(Alignment.MainMenu, game.Mode);
        });
    }

    [Fact]
    public void MultiplayerMenuBOffersOnlineAndDirectPlayAndBack()
    {
        WithSignedInGame(game =>
        {
            // Main-menu button 2 opens menu B with six buttons and starts a transition, which ends
            // once Back (index 5) leaves it.
            Drive.Click(Drive.Buttons(game)[2]);
            Assert.Equal(new[] { StringTable.ExtendedPrimaryLabel(), StringTable.ExtendedSecondLabel(), StringTable.ExtendedThirdLabel(), StringTable.SharedButtonLabel1(), StringTable.SharedButtonLabel2(), StringTable.SharedButtonLabel3() }, Labels(game));
            Assert.True(game.IsTransitionActive());

            Drive.Click(Drive.Buttons(game)[0]);
            VersusPanel panel = Drive.Get<VersusPanel>(game, "versusPanel");
            Assert.True(panel.IsOpen());
            // Closing the browser in menu B comes back to menu B.
            panel.CloseRequested();
            Assert.Equal(6, Drive.Buttons(game).Count);

            Drive.Click(Drive.Buttons(game)[5]);
            Assert.Equal(7, Drive.Buttons(game).Count);
            Assert.False(game.IsTransitionActive());
        });
    }

    [Fact]
    public void SessionBrowserReportsTheServiceUnavailableAndRefreshesAfterItsCooldown()
    {
        WithSignedInGame(game =>
        {
            Drive.Click(Drive.Buttons(game)[1]);
            Drive.Click(Drive.Buttons(game)[0]);
            VersusPanel panel = Drive.Get<VersusPanel>(game, "versusPanel");
            PeerSession session = Drive.Get<PeerSession>(game, "SaveSlotSource");
            Assert.False(session.IsConnected());
            Assert.Equal(StringTable.NotConnectedStatus(), Drive.Get<string>(panel, "statusText"));

            // The browser's refresh control is the panel's startButton; clicks go to panel.Update
            // directly.
            Point refresh = Drive.Get<Rectangle>(panel, "startButton").Center;
            // First an idle update advancing the clock by the given seconds with the button up in
            // both states, then one zero-length update with the button down now and up before,
            // which the panel reads as a click.
            void ClickRefresh(double seconds)
            {
                panel.Update(Drive.Elapsed(seconds), Drive.Mouse(refresh, false), Drive.Mouse(refresh, false), default, default);
                panel.Update(Drive.Elapsed(0), Drive.Mouse(refresh, true), Drive.Mouse(refresh, false), default, default);
            }

            // A click one second in is ignored (busy stays false); one after three more seconds
            // starts a refresh, still with no connection.
            ClickRefresh(1);
            Assert.False(Drive.Get<bool>(panel, "busy"));
            ClickRefresh(3);
            Assert.True(Drive.Get<bool>(panel, "busy"));
            Assert.False(session.IsConnected());
            game.RunOneFrame();
            Assert.True(panel.IsOpen());
            // The next frame answers the refresh: busy ends with the not-connected status.
            Assert.False(Drive.Get<bool>(panel, "busy"));
            // The answer replaces the earlier not-connected status text with a different table
            // string.
            Assert.Equal(StringTable.KC(), Drive.Get<string>(panel, "statusText"));
            // A later refresh is also answered within one frame.
            ClickRefresh(3);
            game.RunOneFrame();
            Assert.False(Drive.Get<bool>(panel, "busy"));
        });
    }

    [Fact]
    public void SessionBrowserOpenedAfterMenuBsMapMenuAnswersItsRefresh()
    {
        WithSignedInGame(game =>
        {
            // Menu B's map menu makes the online session; the browser opened after it reuses it.
            Drive.Click(Drive.Buttons(game)[2]);
            // Menu B's second entry opens the map menu; after closing it, the first entry opens
            // the browser.
            Drive.Click(Drive.Buttons(game)[1]);
            Drive.Get<MapSelectMenu>(game, "mapSelect").OnClose();
            Drive.Click(Drive.Buttons(game)[0]);
            VersusPanel panel = Drive.Get<VersusPanel>(game, "versusPanel");
            // StartRequested starts a refresh without a click, so busy is set before any frame
            // runs.
            panel.StartRequested();
            Assert.True(Drive.Get<bool>(panel, "busy"));
            game.RunOneFrame();
            Assert.False(Drive.Get<bool>(panel, "busy"));
        });
    }

    [Fact]
    public void HostListensOnItsPortAndAClientOnLoopbackTalksToIt()
    {
        WithSignedInGame(game =>
        {
            // Checked first because the host binds only 25565; a taken port would otherwise fail
            // later on LocalPort with a less clear cause.
            Assert.True(UdpPortIsFree(25565), "UDP 25565 is taken by another process (a running game?); the host listens only there");
            // Multiplayer A → host → new map.
            Drive.Click(Drive.Buttons(game)[1]);
            // Menu A's second entry is the host choice; OnPlay on its map menu starts hosting.
            Drive.Click(Drive.Buttons(game)[1]);
            Drive.Get<MapSelectMenu>(game, "mapSelect").OnPlay();
            GameNetwork host = Drive.Get<GameNetwork>(game, "ActiveDialog");
            Assert.True(host.IsHost);
            NetManager listener = Drive.Get<NetManager>(host, "netManager");
            Drive.Until(game, () => listener.IsRunning);
            Assert.Equal(25565, listener.LocalPort);

            // The joining client gets every building's state; in this one process it lands on the
            // host's own buildings, so a faithful packet leaves their stats as they were.
            var stats = game.BuildingsByCell.Values.Select(b => (b.Health(), b.MaxHealth(), b.Experience(), b.Regen())).ToList();
            // false makes a joining GameNetwork; it has no frames of its own, so every wait below
            // ticks it.
            GameNetwork client = new GameNetwork(false);
            try
            {
                // Waits until the host lists a connected player and the client's server peer
                // reports Connected.
                client.ConnectAsync("127.0.0.1:25565");
                Drive.Until(game, () =>
                {
                    client.Tick();
                    return host.ConnectedPlayerIds().Any() && Drive.Get<NetPeer>(client, "serverPeer")?.ConnectionState == ConnectionState.Connected;
                });

                // What a client's session sends once it has the map (the shared session already
                // holds the id that the host gave the client).
                client.RequestRoster();

                // The line is built from two table strings around a player id; the wait ends when
                // the host's log holds it exactly.
                string toHost = StringTable.GL() + "2" + StringTable.Fx() + "hello host";
                client.BroadcastLog(toHost);
                Drive.Until(game, () => { client.Tick(); return host.GetLogLines().Contains(toHost); });

                string toClient = StringTable.GL() + "1" + StringTable.Fx() + "hello client";
                host.BroadcastLog(toClient);
                Drive.Until(game, () => { client.Tick(); return client.GetLogLines().Contains(toClient); });
                // No client log line carries the packet-failure prefix, so every packet received
                // was read.
                Assert.DoesNotContain(client.GetLogLines(), line => line.StartsWith(StringTable.PacketFailedPrefix()));
                // Only the first stats.Count buildings are compared, those counted before the
                // client joined, in the dictionary's order.
                Assert.Equal(stats, game.BuildingsByCell.Values.Take(stats.Count).Select(b => (b.Health(), b.MaxHealth(), b.Experience(), b.Regen())));

                // The host's countdown ends the team lobby; then a building that the client
                // places (what its placement sends) stands on the host.
                game.StartTimer();
                // StartTimer begins the countdown; frames run until the session turns on
                // isAutoPlay.
                Drive.Until(game, () => { client.Tick(); return game.isAutoPlay; });
                Point heroCell = new Point((int)(game.LocalPlayer.Position.X / game.Grid.GetTileSize()), (int)(game.LocalPlayer.Position.Y / game.Grid.GetTileSize()));
                // Searches one to six tiles right, below and left of the hero, in that order per
                // distance: for a hero at (10,10) the first tries are (11,10), (10,11), (9,10),
                // (12,10). First throws if no cell is free.
                Point cell = Enumerable.Range(1, 6).SelectMany(d => new[] { new Point(heroCell.X + d, heroCell.Y), new Point(heroCell.X, heroCell.Y + d), new Point(heroCell.X - d, heroCell.Y) })
                    .First(p => game.Grid.IsFree(p.X, p.Y) && !game.BuildingsByCell.ContainsKey(p));
                client.SendObjectDamage(cell, StringTable.fH(), 2, 77, false, 0f);
                // Placement succeeds when the host's building at that cell has the sent kind and
                // index 77.
                Drive.Until(game, () => { client.Tick(); return game.BuildingsByCell.TryGetValue(cell, out var placed) && placed.Kind == StringTable.fH() && placed.CurrentIndex == 77; });

                // Leaving the game (the pause menu's quit) closes the host's socket.
                game.ResetGame();
                // ResetGame stopping the listener frees port 25565 for later runs.
                Assert.False(listener.IsRunning);
            }
            finally
            {
                // Stops the client's socket even when an assertion above failed.
                Drive.Get<NetManager>(client, "netManager").Stop();
            }
        });
    }

    [Fact]
    public void DirectClientThatTheHostTurnsAwayIsBackOnTheMainMenu()
    {
        GameThread.Run(() =>
        {
            // Signed out, the game joins as a guest, which this host turns away.
            Drive.SignOut();
            using GameSession game = Drive.NewGame();
            // A host outside menu B: it tells each player who joins that hub mode is off (packet 110).
            EventBasedNetListener events = new EventBasedNetListener();
            // Every connection request is accepted so that the refusal comes from packet 110, not
            // from the handshake.
            events.ConnectionRequestEvent += request => request.Accept();
            events.PeerConnectedEvent += peer =>
            {
                NetDataWriter writer = new NetDataWriter();
                // Packet id 110 followed by false, sent reliable and ordered so it arrives whole
                // and first.
                writer.Put((byte)110);
                writer.Put(false);
                peer.Send(writer, DeliveryMethod.ReliableOrdered);
            };
            NetManager host = new NetManager(events);
            // Start with no port binds any free one; LocalPort supplies it to the address below.
            host.Start();
            try
            {
                // Multiplayer B → direct join → the address, then Enter.
                Drive.Click(Drive.Buttons(game)[2]);
                // Menu B's fifth entry is direct join; the address goes into Caption and Enter
                // submits it.
                Drive.Click(Drive.Buttons(game)[4]);
                Drive.Set(game, "Caption", "localhost:" + host.LocalPort);
                Hidden.Press(game, Keys.Enter);
                Assert.NotNull(Drive.Get<GameNetwork>(game, "ActiveDialog"));

                // A guest is refused: the notice, and the game goes on in the main menu.
                Drive.Until(game, () => { host.PollEvents(); return Drive.Get<GameNetwork>(game, "ActiveDialog") == null; });
                Assert.Contains(StringTable.SessionLostNotice(), game.Messages);
                // Thirty frames let the return to the main menu finish before the mode and buttons
                // are checked.
                T2.Frames(game, 30);
                Assert.Equal(Alignment.MainMenu, game.Mode);
                Assert.Equal(7, Drive.Buttons(game).Count);
            }
            finally
            {
                // Stops the host socket whatever the outcome.
                host.Stop();
            }
        });
    }

    [Fact]
    public void ChatCommandsGiveGoldStartAWaveAndListHelp()
    {
        WithSignedInGame(game =>
        {
            // Play → standard level: commands run locally, with or without peers.
            Drive.Click(Drive.Buttons(game)[0]);
            // Play then OnPlay starts a standard level; frames run until its quest and local
            // player exist.
            Drive.Get<MapSelectMenu>(game, "mapSelect").OnPlay();
            Drive.Until(game, () => game.Quest != null && game.LocalPlayer != null);
            // Calls the private RunChatCommand; true means the line was taken as a command, false
            // that it would go out as chat.
            bool Run(string line) => (bool)Drive.Call(game, "RunChatCommand", line);
            string command = StringTable.bS();

            long gold = game.LocalPlayer.Gold;
            // A number adds that much gold; a non-numeric amount is still taken as a command but
            // leaves gold unchanged.
            Assert.True(Run(command + StringTable.GR() + " 250"));
            Assert.Equal(gold + 250, game.LocalPlayer.Gold);
            Assert.True(Run(command + StringTable.GR() + " lots"));
            Assert.Equal(gold + 250, game.LocalPlayer.Gold);

            // Stage 7 is set with a message built around the number; stage 0 gets a different
            // message and stage stays 7.
            Assert.True(Run(command + StringTable.GS() + " 7"));
            Assert.Equal(7, game.stage);
            Assert.Equal(StringTable.gS() + 7 + StringTable.BL(), game.Messages.Last());
            Assert.True(Run(command + StringTable.GS() + " 0"));
            Assert.Equal(StringTable.gR(), game.Messages.Last());
            Assert.Equal(7, game.stage);

            // Help adds seven messages and seven times, so the two lists stay the same length.
            int before = game.Messages.Count, times = game.MessageTimes.Count;
            Assert.True(Run(command + StringTable.Gt()));
            Assert.Equal(before + 7, game.Messages.Count);
            Assert.Equal(times + 7, game.MessageTimes.Count);

            // A line without the prefix, or with an unknown command, is chat for the peers.
            Assert.False(Run(StringTable.GR() + " 250"));
            // Both lines return false: one lacks the command prefix, the other names no known
            // command.
            Assert.False(Run(command + "nosuchcommand"));
        });
    }
}
