using System.Collections.Concurrent;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests;

/// <summary>
/// MonoGame ties its graphics device to the first thread that makes one, so every test that
/// starts the game runs its body on this one long-lived thread, one after another, each after the
/// graphics objects that an earlier session left in static fields are dropped.
/// </summary>
internal static class GameThread
{
    private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

    static GameThread()
    {
        Thread thread = new Thread(() =>
        {
            foreach (Action action in Work.GetConsumingEnumerable())
            {
                action();
            }
        }) { IsBackground = true, Name = "game" };
        thread.Start();
    }

    public static void Run(Action body)
    {
        System.Runtime.ExceptionServices.ExceptionDispatchInfo failure = null;
        using ManualResetEventSlim done = new ManualResetEventSlim();
        Work.Add(() =>
        {
            try
            {
                T2.ForgetOldDevice();
                body();
            }
            catch (Exception ex)
            {
                failure = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex);
            }
            finally
            {
                done.Set();
            }
        });
        done.Wait();
        failure?.Throw();
    }
}
