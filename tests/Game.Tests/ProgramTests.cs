using System.Reflection;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Game.Tests;

public class ProgramTests
{
    private static readonly string CrashFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringTable.GetCrashFolderName());

    /// <summary>
    /// The program's Main, run once for the process (MonoGame's Run loop does not start twice in
    /// one process): path options on its command line, and the game's button list taken away
    /// once the menu is up, so that the next Update throws out of Run as a fatal error would.
    /// Gives the report Main wrote.
    /// </summary>
    private static readonly Lazy<string> FatalRun = new Lazy<string>(() =>
    {
        if (Directory.Exists(CrashFolder))
        {
            Directory.Delete(CrashFolder, true);
        }
        GameSession before = GameSession.GetInstance();
        Thread watcher = new Thread(() =>
        {
            GameSession game;
            while ((game = GameSession.GetInstance()) == before || Hidden.Get<object>(game, "Embers") == null)
            {
                Thread.Sleep(10);
            }
            typeof(GameSession).GetField("Embers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, null);
        }) { IsBackground = true };
        watcher.Start();
        string[] args = { StringTable.GetPathOptionLong(), "first", StringTable.GetPathOptionShort(), "second", StringTable.GetPathOptionLong() };
        GameThread.Run(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
        watcher.Join();
        return SingleReport();
    });

    private static string SingleReport() => File.ReadAllText(Assert.Single(Directory.GetFiles(CrashFolder)));

    /// <summary>Job 1: the path option takes the next argument, the last one wins, a trailing one is ignored.</summary>
    [Fact]
    public void LastPathOptionWinsAndATrailingOptionIsIgnored()
    {
        _ = FatalRun.Value;
        Assert.Equal("second", Program.TargetPath);
    }

    /// <summary>
    /// Job 3: an exception out of the game loop ends Main with a report under the Desktop; an
    /// unobserved task exception writes one too.
    /// </summary>
    [Fact]
    public void CrashesWriteAReportUnderTheDesktop()
    {
        string report = FatalRun.Value;
        Assert.Contains(StringTable.GetFatalErrorContext(), report);
        Assert.Contains("GameSession.Update", report);

        // Faulted tasks left by earlier tests report first; then only this one is left to report.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Directory.Delete(CrashFolder, true);
        FaultAndForget();
        GC.Collect();
        GC.WaitForPendingFinalizers();
        report = SingleReport();
        Assert.Contains(StringTable.GetString6720(), report);
        Assert.Contains("unobserved", report);
    }

    private static void FaultAndForget()
    {
        Task.Run(() => throw new InvalidOperationException("unobserved")).ContinueWith(_ => { }).Wait();
    }

    private static void SetStatus(UpdateChecker.UpdateStatus status) => typeof(UpdateChecker).GetProperty(nameof(UpdateChecker.Status)).SetValue(null, status);

    /// <summary>
    /// Job 2: after Main's update hooks, the check that LoadContent starts finds no installed copy:
    /// Unavailable, no panel. A failed download shows the panel, and its button dismisses it.
    /// </summary>
    [Fact]
    public void UpdateCheckFindsNoInstallAndAFailedDownloadShowsThePanel()
    {
        _ = FatalRun.Value;
        SetStatus(UpdateChecker.UpdateStatus.Idle);
        UpdateChecker.HasError = false;
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            game.RunOneFrame();
            Assert.True(SpinWait.SpinUntil(() => UpdateChecker.Status != UpdateChecker.UpdateStatus.Checking, 10000));
            game.RunOneFrame();
            Assert.Equal(UpdateChecker.UpdateStatus.Unavailable, UpdateChecker.Status);
            Assert.Null(Hidden.Get<GameOverDialog>(game, "gameOverDialog"));

            try
            {
                SetStatus(UpdateChecker.UpdateStatus.Failed);
                game.RunOneFrame();
                GameOverDialog panel = Hidden.Get<GameOverDialog>(game, "gameOverDialog");
                Assert.NotNull(panel);
                Point button = Hidden.Get<Rectangle>(panel, "_cancelRect").Center;
                panel.Update(new GameTime(), Hidden.Mouse(button, true), Hidden.Mouse(button, false));
                Assert.False(UpdateChecker.IsUpdatePending);
            }
            finally
            {
                SetStatus(UpdateChecker.UpdateStatus.Unavailable);
                UpdateChecker.HasError = false;
            }
        });
    }
}
