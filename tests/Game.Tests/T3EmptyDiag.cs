using System.Reflection;
using System.Runtime.CompilerServices;
namespace Game.Tests;
internal static class T3EmptyDiag
{
    [ModuleInitializer]
    internal static void Init()
    {
        var cache = (string[])typeof(App.Strings.StringTable).GetField("CachedStrings", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        cache[6819] = ""; cache[39] = "";
    }
}
