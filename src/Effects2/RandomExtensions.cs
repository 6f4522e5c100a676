/*
 * Adds NextFloat, scaling NextDouble into a float from min toward max.
 */
using System;

namespace Effects2;

internal static class RandomExtensions
{
    public static float NextFloat(this Random random, float min, float max)
    {
        return (float)(min + random.NextDouble() * (max - min));
    }
}
