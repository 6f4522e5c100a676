/*
 * Builds and runs a local game server process on a free loopback port for the tests that need
 * accounts, and gives tests a reflection-based driver for a GameSession. The port is fixed in a
 * static field and published as EVVABEX_SERVER while the assembly loads. xUnit makes one
 * ServerFixture for the collection: it builds the server project into a temp folder, starts it and
 * blocks until it reports listening, and Dispose kills it and deletes the build output. Drive
 * reaches private fields, properties and methods by name up the class hierarchy and builds game
 * times, mouse states and signed-in accounts.
 */
using System.Diagnostics;
using System.Reflection;
using EvvaBex.Leaderboard;
using EvvaBex.SaveLoad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Xunit;

namespace Game.Tests;

/// <summary>
/// The stand-in game server (stubs/Server) on a free 127.0.0.1 port for the account, character,
/// ranked and score tests. The port is chosen and EVVABEX_SERVER set when the test assembly loads,
/// before anything can touch the game's account client, which reads the address once.
/// </summary>
public sealed class ServerFixture : IDisposable
{
    /// <summary>
    /// Set when the type is initialised, which the module initializer triggers; the constructor
    /// later passes the same value to the server.
    /// </summary>
    private static readonly int Port = FreePort();
    private readonly Process server;
    /// <summary>
    /// One build folder per test process id, so two test processes never build into the same
    /// folder.
    /// </summary>
    private readonly string output = Path.Combine(Path.GetTempPath(), "game-tests-server-" + Environment.ProcessId);

    /// <summary>
    /// The runtime calls a [ModuleInitializer] once when the test assembly loads, before any test
    /// class is created.
    /// </summary>
    [ModuleInitializer]
    internal static void PointClientAtStandIn()
    {
        Environment.SetEnvironmentVariable("EVVABEX_SERVER", "http://127.0.0.1:" + Port + "/");
    }

    public ServerFixture()
    {
        // RepositoryRoot finds the folder holding Game.csproj; the server project is under it at
        // stubs/Server.
        string project = Path.Combine(RepositoryRoot(), "stubs", "Server");
        // Builds quietly into the temp folder; Run throws with the build log when dotnet exits
        // non-zero, so no process is started after a failed build.
        Run("dotnet", "build \"" + project + "\" -nologo -v q -o \"" + output + "\"");
        // Runs the built dll with the port as its only argument; both streams are redirected so
        // they can be read asynchronously below.
        server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(output, "EvvabexServerStandIn.dll") + "\" " + Port)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        });
        // The server prints its "listening" line once its listener has started; a port taken in
        // the meantime makes it exit instead.
        ManualResetEventSlim listening = new ManualResetEventSlim();
        // Called once per output line; Data is null at end of stream, which the == true check
        // skips.
        server.OutputDataReceived += (_, e) => { if (e.Data?.Contains("listening") == true) listening.Set(); };
        // Standard error is read and thrown away, which keeps its redirected pipe drained.
        server.ErrorDataReceived += (_, _) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        // Waits at most 30 s; the error says whether the process had already exited.
        if (!listening.Wait(TimeSpan.FromSeconds(30)))
        {
            throw new InvalidOperationException("The stand-in server did not start on port " + Port + (server.HasExited ? " (it exited)" : ""));
        }
    }

    public void Dispose()
    {
        // Kill is only tried on a live process, and it is given up to five seconds to exit before
        // its handle is disposed.
        if (!server.HasExited)
        {
            server.Kill();
            server.WaitForExit(5000);
        }
        server.Dispose();
        try
        {
            // Recursive delete of the build output; an IOException, such as a file still held by
            // the exiting process, is ignored so teardown goes on.
            Directory.Delete(output, true);
        }
        catch (IOException)
        {
        }
    }

    private static int FreePort()
    {
        // Binding port 0 on loopback makes the system choose a free TCP port, read back from the
        // endpoint; the listener stops at once so the server can bind it.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static string RepositoryRoot()
    {
        // Walks up from the test binaries' folder; reaching the root without finding Game.csproj
        // throws.
        DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.csproj")))
        {
            dir = dir.Parent;
        }
        return dir?.FullName ?? throw new DirectoryNotFoundException("Game.csproj not found above " + AppContext.BaseDirectory);
    }

    private static void Run(string file, string arguments)
    {
        using Process process = Process.Start(new ProcessStartInfo(file, arguments) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
        // All of stdout, then all of stderr, joined into the text shown if the build fails.
        string log = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
        process.WaitForExit();
        if (process.ExitCode != 0)
        {
            throw new InvalidOperationException("Building the stand-in server failed:\n" + log);
        }
    }
}

/// <summary>
/// Every test class marked [Collection(Name)] shares one ServerFixture, created before the first of
/// its tests and disposed after the last, and xUnit runs those tests one at a time.
/// </summary>
[CollectionDefinition(Name)]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>
{
    public const string Name = "stand-in server";
}

/// <summary>Drives a started GameSession the way its input would: clicks, frames, private members.</summary>
internal static class Drive
{
    /// <summary>
    /// Instance and static, public and non-public; the lookups add DeclaredOnly so that they walk
    /// the base types one by one themselves.
    /// </summary>
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// The field or property value is cast to T, so a wrong T throws InvalidCastException.
    /// </summary>
    public static T Get<T>(object target, string name) => (T)(Member(target, name, out object owner) switch
    {
        FieldInfo f => f.GetValue(owner),
        PropertyInfo p => p.GetValue(owner),
        _ => throw new MissingMemberException(name),
    });

    /// <summary>
    /// Member throws for an unknown name, so the switch always gets a field or a property.
    /// </summary>
    public static void Set(object target, string name, object value)
    {
        switch (Member(target, name, out object owner))
        {
            case FieldInfo f: f.SetValue(owner, value); break;
            case PropertyInfo p: p.SetValue(owner, value); break;
        }
    }

    /// <summary>
    /// A Type target calls a static method, anything else an instance one; the first method with
    /// that name and argument count wins, searched from the most derived type upward, so overloads
    /// with equal counts are not told apart.
    /// </summary>
    public static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        object owner = target is Type ? null : target;
        for (Type t = type; t != null; t = t.BaseType)
        {
            foreach (MethodInfo m in t.GetMethods(Any | BindingFlags.DeclaredOnly))
            {
                if (m.Name == name && m.GetParameters().Length == args.Length)
                {
                    try
                    {
                        return m.Invoke(owner, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        // Rethrows the called method's own exception with its original stack trace
                        // instead of the reflection wrapper.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
        }
        throw new MissingMethodException(type.Name, name);
    }

    /// <summary>
    /// Checks each type from the target's own up to object, a field before a property; the first
    /// match is returned, so a derived member hides a base one with the same name.
    /// </summary>
    private static MemberInfo Member(object target, string name, out object owner)
    {
        Type type = target as Type ?? target.GetType();
        owner = target is Type ? null : target;
        for (Type t = type; t != null; t = t.BaseType)
        {
            MemberInfo member = (MemberInfo)t.GetField(name, Any | BindingFlags.DeclaredOnly) ?? t.GetProperty(name, Any | BindingFlags.DeclaredOnly);
            if (member != null)
            {
                return member;
            }
        }
        throw new MissingMemberException(type.Name, name);
    }

    /// <summary>
    /// A started game. Myra keeps its scissor rasterizer state in a static bound to the first
    /// graphics device; a later game (new device) needs it rebuilt.
    /// </summary>
    public static Core.GameSession NewGame()
    {
        // Sets the private static to null so Myra builds it again; the ?. leaves everything alone
        // when the field does not exist.
        typeof(Myra.Graphics2D.RenderContext).GetField("_uiRasterizerState", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, null);
        Core.GameSession game = new Core.GameSession();
        // One frame runs the game's start-up, so menus and fields exist before a test reads them.
        game.RunOneFrame();
        return game;
    }

    /// <summary>The main menu's (or the current menu's) buttons.</summary>
    public static List<Menus.HoverButton> Buttons(Core.GameSession game) => Get<List<Menus.HoverButton>>(game, "Embers");

    /// <summary>A click that a HoverButton's Update would fire on release.</summary>
    public static void Click(Menus.HoverButton button) => Get<Action>(button, "clicked").Invoke();

    /// <summary>Runs frames until the condition holds (async answers land between frames).</summary>
    public static void Until(Core.GameSession game, Func<bool> condition, double seconds = 10)
    {
        Stopwatch waited = Stopwatch.StartNew();
        while (!condition())
        {
            // A timeout fails the test with the last six messages; with a null game no frames run
            // and the message list is empty.
            Assert.True(waited.Elapsed.TotalSeconds < seconds, "timed out waiting; last messages: " + string.Join(" | ", game?.Messages.TakeLast(6) ?? []));
            game?.RunOneFrame();
            // 10 ms between checks gives background network and HTTP work time to progress.
            Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Both the total and the elapsed time are the given span, so Elapsed(2) reports 2 s for each.
    /// </summary>
    public static GameTime Elapsed(double seconds) => new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(seconds));

    /// <summary>
    /// Only the left button can be down; the wheel is 0 and every other button stays released.
    /// </summary>
    public static MouseState Mouse(Point at, bool down) =>
        new MouseState(at.X, at.Y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);

    /// <summary>A signed-in player as the account menu leaves one (new account on the stand-in server).</summary>
    public static string SignIn()
    {
        // Twelve hex digits of a new GUID make a fresh account on every call, and the same name
        // forms the email.
        string name = "p" + Guid.NewGuid().ToString("N").Substring(0, 12);
        // Blocks on the registration task; an unsuccessful result fails the test with the server's
        // error text.
        AccountApiResult result = EvvabexAccountApi.RegisterAsync(name, name + "@example.org", "secret123").Result;
        Assert.True(result.Success, result.Error);
        // Signs in both in memory, through the profile labels, and on disk, through the account
        // store.
        Menus.PlayerProfile.SetLabels(result.Username, result.Email, result.Token);
        AccountStore.Save(new AccountData { Username = result.Username, Email = result.Email, Token = result.Token });
        return name;
    }

    public static void SignOut()
    {
        // Clears the in-memory profile and the saved account, undoing both steps of SignIn.
        Menus.PlayerProfile.Reset();
        AccountStore.Clear();
    }
}
