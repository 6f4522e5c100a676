using App.Strings;
using Xunit;

namespace Game.Tests;

public class StringTableTests
{
    [Fact]
    public void PlaceholdersAreDistinctAndServeAsFormats()
    {
        // Program builds its run id from a date format and the HUD formats numbers the same way.
        Assert.NotEqual(StringTable.GetTimestampFormat(), StringTable.GetSessionSeparator());
        Assert.NotNull(new DateTime(2026, 1, 2).ToString(StringTable.GetTimestampFormat()));
        Assert.NotNull(12.5f.ToString(StringTable.DQ()));
    }
}
