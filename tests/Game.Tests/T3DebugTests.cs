using Core;
using EvvaBex.MapEditor;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests;
public class T3DebugTests
{
    private readonly ITestOutputHelper o;
    public T3DebugTests(ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Dbg()
    {
        GameThread.Run(() =>
        {
            using GameSession game = new GameSession();
            game.RunOneFrame();
            var map = new CustomMapData { Name = "dbg" };
            int[,] g = new int[20, 20];
            map.SetGridFromArray(g);
            map.Triggers.Add(new MapTriggerData { Event = "AfterSeconds", EventSeconds = 1, Actions = { new TriggerActionData { Type = "GiveGold", A = 321 } } });
            Drive.Call(game, "StartCustomMap", map);
            for (int i = 0; i < 200; i++)
            {
                try { game.RunOneFrame(); } catch (Exception e) { o.WriteLine("frame " + i + ": " + e); break; }
                if (i % 20 == 0) o.WriteLine($"{i} mode={game.Mode} lp={(game.LocalPlayer == null ? "null" : game.LocalPlayer.Gold.ToString())} cur={game.CurrentMap?.Name} q={Drive.Get<System.Collections.IEnumerable>(game, "Actions2").Cast<object>().Count()} map={game.Map != null} act={TriggerRunner.Active} msgs={string.Join("|", game.Messages.TakeLast(3))}");
            }
        });
    }
}
