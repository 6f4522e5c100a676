using System.Reflection;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Xunit;

namespace Game.Tests;

public class ProgramTests
{
    private static readonly string CrashFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringTable.GetCrashFolderName());

    /// <summary>
    /// Runs the program's Main on the game thread; once the game's first frame is up, the watcher
    /// hands it to <paramref name="once"/> (which ends it) from its own thread.
    /// </summary>
    private static void RunMain(Action<GameSession> once, params string[] args)
    {
        GameSession before = GameSession.GetInstance();
        Thread watcher = new Thread(() =>
        {
            GameSession game;
            while ((game = GameSession.GetInstance()) == before || Hidden.Get<object>(game, "Embers") == null)
            {
                Thread.Sleep(20);
            }
            once(game);
        }) { IsBackground = true };
        watcher.Start();
        GameThread.Run(() => typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args }));
        watcher.Join();
    }

    private static string SingleReport()
    {
        return File.ReadAllText(Assert.Single(Directory.GetFiles(CrashFolder)));
    }

    /// <summary>Job 1: the path option takes the next argument, the last one wins, a trailing one is ignored.</summary>
    [Fact]
    public void LastPathOptionWinsAndATrailingOptionIsIgnored()
    {
        RunMain(game => game.Exit(), StringTable.GetPathOptionLong(), "first", StringTable.GetPathOptionShort(), "second", StringTable.GetPathOptionLong());
        Assert.Equal("second", Program.TargetPath);
    }

    /// <summary>Job 2: not installed here, so the check started by LoadContent ends Unavailable and shows no panel.</summary>
    [Fact]
    public void UpdateCheckFindsNoInstallAndShowsNoPanel()
    {
        GameThread.Run(() =>
        {
            using var game = new GameSession();
            game.RunOneFrame();
            SpinWait.SpinUntil(() => UpdateChecker.Status != UpdateChecker.UpdateStatus.Checking, 10000);
            game.RunOneFrame();
            Assert.Equal(UpdateChecker.UpdateStatus.Unavailable, UpdateChecker.Status);
            Assert.Null(Hidden.Get<object>(game, "gameOverDialog"));
        });
    }

    /// <summary>
    /// Job 3: an exception out of the game loop ends Main with a report under the Desktop; an
    /// unobserved task exception writes one too.
    /// </summary>
    [Fact]
    public void CrashesWriteAReportUnderTheDesktop()
    {
        if (Directory.Exists(CrashFolder))
        {
            Directory.Delete(CrashFolder, true);
        }
        // The menu's button list gone makes the next Update throw out of Run.
        RunMain(game => typeof(GameSession).GetField("Embers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(game, null));
        string report = SingleReport();
        Assert.Contains(StringTable.GetFatalErrorContext(), report);
        Assert.Contains("GameSession.Update", report);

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
}
