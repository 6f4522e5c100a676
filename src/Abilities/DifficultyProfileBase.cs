/*
 * Turns a level number k into a WaveSettings object by calling one overridable hook for each
 * field. A subclass changes only the hooks it overrides and inherits the rest. BuildSettings keeps
 * the last result together with its k. A repeat call with the same k returns that same object
 * without calling any hook, while a different k rebuilds the object and replaces it. Most default
 * hooks ignore k; MaxEnemies grows by one every ten levels.
 */
using System.Collections.Generic;
using Menus;
using App.Strings;

namespace Abilities;

internal abstract class DifficultyProfileBase : DifficultyProfiles.LevelProviderBase
{
	private WaveSettings cachedSettings;

	/// <summary>
	/// Starts at int.MinValue, but on the first call cachedSettings is still null, so the cache
	/// misses whatever k is.
	/// </summary>
	private int cachedLevel = int.MinValue;

	public abstract override EvvaBex.Interfaces.DifficultyLevel Difficulty { get; }

	/// <summary>
	/// Callers share the returned instance, so changing its fields or lists changes what later
	/// calls with the same k return.
	/// </summary>
	public override WaveSettings BuildSettings(int k)
	{
		if (cachedSettings != null && cachedLevel == k)
		{
			return cachedSettings;
		}
		List<string> list = PriorityNames(k);
		DifficultyProfileBase profile = this;
		WaveSettings settings = new WaveSettings();
		settings.Count = k;
		// Hook names do not match field names, so the assignments below decide the pairing: Radius
		// takes ProjectileSpeed, ScoreValue takes StartHealth, Cooldown takes MaxPerWave, and so
		// on.
		settings.Radius = ProjectileSpeed(k);
		settings.Speed = EnemySpeed(k);
		settings.Capacity = MaxEnemies(k);
		settings.ScoreValue = StartHealth(k);
		settings.Repeats = MinCount(k);
		settings.Priority = MinPerWave(k);
		settings.Cooldown = MaxPerWave(k);
		settings.Stacks = PackSize(k);
		settings.Falloff = SpawnChance(k);
		settings.Damping = AggroRange(k);
		settings.IsEnabled = AllowRespawn(k);
		settings.DurationMs = MaxScore(k);
		settings.IsRepeating = IsBossWave(k);
		settings.MaxTargets = ScoreReward(k);
		settings.Tolerance = DropRate(k);
		settings.Name = DefaultName(k);
		settings.Tags = EnemyNames(k);
		settings.Exclusions = list;
		settings.Entries = SpawnRules(k);
		profile.cachedSettings = settings;
		cachedLevel = k;
		return cachedSettings;
	}

	protected virtual float ProjectileSpeed(int k)
	{
		return 8f;
	}

	protected virtual float EnemySpeed(int k)
	{
		return 6f;
	}

	protected virtual int MaxEnemies(int k)
	{
		// Integer division makes this step once every ten levels: k = 25 gives 5 + 2 = 7, and k =
		// 9 gives 5.
		return 5 + k / 10;
	}

	protected virtual int StartHealth(int k)
	{
		return 400;
	}

	protected virtual int MinCount(int k)
	{
		return 1;
	}

	protected virtual int MinPerWave(int k)
	{
		return 1;
	}

	protected virtual int MaxPerWave(int k)
	{
		return 3;
	}

	protected virtual int PackSize(int k)
	{
		return 1;
	}

	protected virtual float SpawnChance(int k)
	{
		return 0.6f;
	}

	protected virtual float AggroRange(int k)
	{
		return 0.5f;
	}

	protected virtual bool AllowRespawn(int k)
	{
		return false;
	}

	protected virtual int MaxScore(int k)
	{
		return 15000;
	}

	protected virtual bool IsBossWave(int k)
	{
		return false;
	}

	protected virtual int ScoreReward(int k)
	{
		return 200;
	}

	protected virtual float DropRate(int k)
	{
		return 0.01f;
	}

	protected virtual string DefaultName(int k)
	{
		return StringTable.Ek();
	}

	protected virtual List<string> EnemyNames(int k)
	{
		return new List<string>
		{
			StringTable.jD(),
			StringTable.jF(),
			StringTable.jj(),
			StringTable.jJ(),
			StringTable.jf(),
			StringTable.ja(),
			StringTable.jb(),
			StringTable.jE()
		};
	}

	protected virtual List<string> PriorityNames(int k)
	{
		return new List<string>();
	}

	/// <summary>
	/// The default has one None2 entry whose Limit of int.MaxValue leaves it effectively uncapped.
	/// </summary>
	protected virtual List<SpawnEntry> SpawnRules(int k)
	{
		List<SpawnEntry> list = new List<SpawnEntry>();
		List<SpawnEntry> list2 = list;
		SpawnEntry entry = new SpawnEntry();
		entry.Kind = SpawnKind.None2;
		entry.Count = 1;
		entry.Limit = int.MaxValue;
		entry.Weight = 1f;
		list2.Add(entry);
		return list;
	}
}
