/*
 * Converts accumulated points into a level, a star step within that level, a rank number and a
 * title, and computes experience rewards scaled by difficulty, biome and bonus steps. Thresholds
 * defines six ascending bands, and LevelOf picks the band. StarsWithinLevel, RankIndex,
 * NextThreshold and LevelTitle then split that band into five equal fifths using the same
 * arithmetic, so they must change together. The last band has no upper bound, and each of these
 * methods handles it separately.
 */
using System;
using App.Rendering;
using App.Strings;

namespace Effects2;

internal static class ProgressionTable
{
	public const int MaxLevel = 20;

	public const float LevelBonusPerStep = 0.15f;

	public static readonly long[] Thresholds = new long[6] { 0L, 3000L, 10000L, 25000L, 60000L, 120000L };

	public static readonly string[] LevelTitles = new string[6]
	{
		StringTable.RankTitle0(),
		StringTable.RankTitle1(),
		StringTable.RankTitle2(),
		StringTable.RankTitle3(),
		StringTable.RankTitle4(),
		StringTable.RankTitle5()
	};

	private static readonly string[] StepNames = new string[6]
	{
		StringTable.RankStep0(),
		StringTable.RankStep1(),
		StringTable.RankStep2(),
		StringTable.RankStep3(),
		StringTable.RankStep4(),
		StringTable.RankStep5()
	};

	public static float GetMultiplier(int difficulty)
	{
		// Values not listed here, such as 4 or a negative number, fall through to the neutral 1.
		return difficulty switch
		{
			1 => 1f, 
			2 => 1.4f, 
			3 => 1.8f, 
			5 => 2.5f, 
			0 => 0.5f, 
			_ => 1f, 
		};
	}

	public static float GetTypeMultiplier(Core.BiomeKind type)
	{
		return type switch
		{
			Core.BiomeKind.Toxic => 1f, 
			Core.BiomeKind.Inferno => 1.1f, 
			Core.BiomeKind.Bloom => 1.1f, 
			Core.BiomeKind.Frost => 1.2f, 
			Core.BiomeKind.Cursed => 1.4f, 
			Core.BiomeKind.Tidal => 1.1f, 
			Core.BiomeKind.Volcanic => 1.3f, 
			Core.BiomeKind.Radiant => 1.1f, 
			Core.BiomeKind.Dune => 1.2f, 
			Core.BiomeKind.Void => 1.6f, 
			_ => 1f, 
		};
	}

	public static long ExperienceFor(int level)
	{
		// Negative levels clamp to 0. For example, level 3 gives 300 + 5·3·4 = 360.
		long value = Math.Max(0, level);
		return 100 * value + 5 * value * (value + 1);
	}

	public static long ComputeReward(int level, int difficulty, Core.BiomeKind type, int bonusSteps)
	{
		// Example: difficulty 2, Void, 2 bonus steps gives 1.4 · 1.6 · 1.3 = 2.912 times the
		// level's experience, floored.
		double factor = GetMultiplier(difficulty) * GetTypeMultiplier(type) * (1.0 + LevelBonusPerStep * Math.Max(0, bonusSteps));
		return (long)Math.Floor((double)ExperienceFor(level) * factor);
	}

	public static int LevelOf(long points)
	{
		int level = 0;
		// Thresholds ascends, so the last band reached wins. Points below 3000, including negative
		// points, stay at 0. For example, 12000 points gives level 2.
		for (int i = 1; i < Thresholds.Length; i++)
		{
			if (points >= Thresholds[i])
			{
				level = i;
			}
		}
		return level;
	}

	public static int StarsWithinLevel(long points)
	{
		int level = LevelOf(points);
		if (level >= 5)
		{
			return 0;
		}
		long start = Thresholds[level];
		long end = Thresholds[level + 1];
		// For example, 12000 points is in band 2 (10000 to 25000): 2000/15000·5 = 0.67, which
		// floors to step 0 and gives 5 stars. Step 4 gives 1 star.
		int step = (int)Math.Floor((double)(points - start) / (double)Math.Max(1L, end - start) * 5.0);
		return Math.Clamp(5 - step, 1, 5);
	}

	public static int RankIndex(long points)
	{
		int level = LevelOf(points);
		if (level >= 5)
		{
			return 26;
		}
		// Levels 0 to 4 map to ranks 1 to 25. For example, 12000 points gives 2·5 + 0 + 1 = 11.
		return level * 5 + (5 - StarsWithinLevel(points)) + 1;
	}

	public static long NextThreshold(long points)
	{
		int level = LevelOf(points);
		if (level >= 5)
		{
			return -1L;
		}
		long start = Thresholds[level];
		long end = Thresholds[level + 1];
		long span = Math.Max(1L, end - start);
		int step = (int)Math.Floor((double)(points - start) / (double)span * 5.0);
		if (step < 4)
		{
			// This returns the next fifth boundary, rounded up. For example, 12000 points gives
			// 10000 + ceil(15000·1/5) = 13000.
			return start + (long)Math.Ceiling((double)span * (double)(step + 1) / 5.0);
		}
		return end;
	}

	public static string LevelTitle(long points)
	{
		int level = LevelOf(points);
		if (level >= 5)
		{
			return StringTable.RankTitle5();
		}
		// StarsWithinLevel returns 1 to 5 here, so StepNames[0] is never read.
		return LevelTitles[level] + StringTable.Separator() + StepNames[StarsWithinLevel(points)];
	}

	public static string GetCategoryName(int category)
	{
		return category switch
		{
			0 => StringTable.Category0(), 
			1 => StringTable.Category1(), 
			2 => StringTable.Category2(), 
			3 => StringTable.Category3(), 
			4 => StringTable.Category4(), 
			5 => StringTable.Category5(), 
			_ => StringTable.Category1(), 
		};
	}
}
