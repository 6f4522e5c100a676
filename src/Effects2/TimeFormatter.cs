/*
 * Converts a ratio to a rate or a remainder value and formats it with fixed strings.
 */
using App.Strings;

namespace Effects2;

public static class TimeFormatter
{
    public const float UnitScale = 1f;

    public static float ToRate(float ratio)
    {
        // The floor of 0.01 caps the result at 100; e.g. 0.5 gives 2.
        return 1f / System.Math.Max(0.01f, ratio);
    }

    public static string FormatRate(float ratio)
    {
        return ToRate(ratio).ToString(StringTable.aHF()) + StringTable.aHf();
    }

    public static float ToRemainder(float ratio)
    {
        // For example, 0.5 gives 1. Any ratio of 0.95 or more gives 19.
        return 1f / System.Math.Max(0.05f, 1f - ratio) - 1f;
    }

    public static string FormatRemainder(float ratio)
    {
        float value = ToRemainder(ratio);
        // Negative values and NaN take this branch without the prefix.
        if (!(value >= 0f))
        {
            return value.ToString(StringTable.aHF()) + StringTable.aHf();
        }
        return StringTable.bm() + value.ToString(StringTable.aHF()) + StringTable.aHf();
    }
}
