using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Input;

namespace Game.Tests;

internal static class TestHome
{
    /// <summary>
    /// Settings, saves, maps and crash reports go under the user's home folders; the tests give
    /// the process a home of its own so that they never touch the real ones.
    /// </summary>
    [ModuleInitializer]
    internal static void Initialize()
    {
        string home = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, ".local", "share"));
        Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(home, "Desktop"));
        // .NET gives no folder path for a known folder that doesn't exist yet.
        Directory.CreateDirectory(Path.Combine(home, ".config"));
        Directory.CreateDirectory(Path.Combine(home, ".local", "share"));
        Directory.CreateDirectory(Path.Combine(home, "Desktop"));
    }
}

/// <summary>Reads and calls the game's private members, and holds keys down as the window would.</summary>
internal static class Hidden
{
    private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;

    public static T Get<T>(object target, string name)
    {
        for (Type type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
        {
            object owner = target is Type ? null : target;
            if (type.GetField(name, Any | BindingFlags.DeclaredOnly) is FieldInfo field)
            {
                return (T)field.GetValue(owner);
            }
            if (type.GetProperty(name, Any | BindingFlags.DeclaredOnly) is PropertyInfo property)
            {
                return (T)property.GetValue(owner);
            }
        }
        throw new MissingMemberException(name);
    }

    public static object Call(object target, string name, params object[] args)
    {
        Type type = target as Type ?? target.GetType();
        return type.GetMethod(name, Any, args.Select(a => a.GetType()).ToArray()).Invoke(target is Type ? null : target, args);
    }

    /// <summary>The mouse at <paramref name="at"/>, its left button up or down.</summary>
    public static MouseState Mouse(Microsoft.Xna.Framework.Point at, bool down)
    {
        return new MouseState(at.X, at.Y, 0, down ? ButtonState.Pressed : ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
    }

    /// <summary>What a click on the button runs (its handlers, without the hover and cooldown test).</summary>
    public static void Click(Menus.HoverButton button) => Get<Action>(button, "clicked").Invoke();

    /// <summary>The key list that SDL's key events fill and Keyboard.GetState reads.</summary>
    public static void Hold(Keys key, bool down)
    {
        List<Keys> keys = Get<List<Keys>>(typeof(Keyboard), "_keys");
        keys.Remove(key);
        if (down)
        {
            keys.Add(key);
        }
    }

    /// <summary>A press of the key spread over two frames: down on the first, up on the second.</summary>
    public static void Press(Core.GameSession game, Keys key)
    {
        Hold(key, true);
        game.RunOneFrame();
        Hold(key, false);
        game.RunOneFrame();
    }
}

/// <summary>Levels started the way the Play menu starts them.</summary>
internal static class Level
{
    /// <summary>Play, then the maze level with its HQ (the menu's Edit entry); frames until it has loaded.</summary>
    public static void StartMaze(Core.GameSession game)
    {
        game.RunOneFrame();
        Hidden.Click(Hidden.Get<List<Menus.HoverButton>>(game, "Embers")[0]);
        Hidden.Get<Menus.MapSelectMenu>(game, "mapSelect").OnEdit();
        for (int frame = 0; frame < 300 && Hidden.Get<bool>(game, "confirmAccepted"); frame++)
        {
            game.RunOneFrame();
        }
        game.RunOneFrame();
        Xunit.Assert.Equal(Core.Alignment.Playing, game.Mode);
    }
}
