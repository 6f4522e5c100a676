/*
 * Aggregates a list of Modifier objects into combined stats and caches the result. Recalculate
 * multiplies the four multipliers, sums the counts, damage over time and durations, and ORs the
 * two flags; with no modifiers this gives multipliers of 1, counts of 0 and both flags false. Each
 * stat getter calls RefreshIfStale first, which recomputes only when the list length differs from
 * the length cached at the last recalculation, so replacing an element or changing a Modifier in
 * place without changing the count leaves the cached values unchanged. Add2 and Clear2 recompute
 * immediately.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Boss;

public class ModifierStack
{
	private const float MaxRateMultiplier = 1.5f;

	/// <summary>
	/// Starts at -1 so the first getter call always recomputes, even when the list is empty.
	/// </summary>
	private int cachedCount = -1;

	private float powerMultiplier = 1f;

	private float rateMultiplier = 1f;

	private float speedMultiplier = 1f;

	private float rangeMultiplier = 1f;

	private int shotCount;

	private int pierceCount;

	private int chainCount;

	private float damageOverTime;

	private bool isStunning;

	private long duration;

	private bool isSilencing;

	public int Level { get; set; }

	/// <summary>
	/// The list itself is exposed, so callers can add or remove entries directly; such changes are
	/// picked up on the next getter call only because the count changes.
	/// </summary>
	public List<Modifier> Modifiers { get; private set; } = new List<Modifier>();

	private void RefreshIfStale()
	{
		if (cachedCount == this.Modifiers.Count)
		{
			return;
		}

		this.Recalculate();
	}

	private void Recalculate()
	{
		float power = 1f;
		float rate = 1f;
		float speed = 1f;
		float range = 1f;
		// Summed as double and narrowed to float only when stored.
		double damage = 0d;
		int shots = 0;
		int pierce = 0;
		int chain = 0;
		long totalDuration = 0L;
		bool stunning = false;
		bool silencing = false;
		for (int index = 0; index < this.Modifiers.Count; index++)
		{
			Modifier modifier = this.Modifiers[index];
			power *= modifier.PowerMultiplier;
			rate *= modifier.RateMultiplier;
			speed *= modifier.SpeedMultiplier;
			range *= modifier.RangeMultiplier;
			shots += modifier.ShotCount;
			pierce += modifier.PierceCount;
			chain += modifier.ChainCount;
			damage += modifier.DamageOverTime;
			totalDuration += modifier.Duration;
			if (modifier.IsStunning)
			{
				stunning = true;
			}

			if (modifier.IsSilencing)
			{
				silencing = true;
			}
		}

		powerMultiplier = power;
		rateMultiplier = rate;
		speedMultiplier = speed;
		rangeMultiplier = range;
		shotCount = shots;
		pierceCount = pierce;
		chainCount = chain;
		damageOverTime = (float)damage;
		duration = totalDuration;
		isStunning = stunning;
		isSilencing = silencing;
		cachedCount = this.Modifiers.Count;
	}

	public float PowerMultiplier
	{
		get
		{
			this.RefreshIfStale();
			return powerMultiplier;
		}
	}

	public float RateMultiplier
	{
		get
		{
			if (this.Modifiers.Count == 0)
			{
				return 1f;
			}

			this.RefreshIfStale();
			// Capped at 1.5 with no lower bound: modifiers of 1.2 and 1.4 multiply to 1.68 and
			// return 1.5, while 0.5 returns 0.5 unchanged. An empty list returns 1 above without
			// touching the cache.
			return Math.Min(rateMultiplier, 1.5f);
		}
	}

	public float SpeedMultiplier
	{
		get
		{
			this.RefreshIfStale();
			return speedMultiplier;
		}
	}

	public float RangeMultiplier
	{
		get
		{
			this.RefreshIfStale();
			return rangeMultiplier;
		}
	}

	public int ShotCount
	{
		get
		{
			this.RefreshIfStale();
			return shotCount;
		}
	}

	public int PierceCount
	{
		get
		{
			this.RefreshIfStale();
			return pierceCount;
		}
	}

	public int ChainCount
	{
		get
		{
			this.RefreshIfStale();
			return chainCount;
		}
	}

	public float DamageOverTime
	{
		get
		{
			this.RefreshIfStale();
			return damageOverTime;
		}
	}

	public bool IsStunning
	{
		get
		{
			this.RefreshIfStale();
			return isStunning;
		}
	}

	public long Duration
	{
		get
		{
			this.RefreshIfStale();
			return duration;
		}
	}

	public bool IsSilencing
	{
		get
		{
			this.RefreshIfStale();
			return isSilencing;
		}
	}

	public bool HasModifiers
	{
		get
		{
			return this.Modifiers.Count > 0;
		}
	}

	public void Add2(Modifier modifier)
	{
		// A null modifier is ignored and triggers no recalculation.
		if (modifier != null)
		{
			this.Modifiers.Add(modifier);
			this.Recalculate();
		}
	}

	public void Clear2()
	{
		this.Modifiers.Clear();
		this.Recalculate();
	}

	public string DescribeNames()
	{
		if (this.Modifiers.Count == 0)
		{
			return Localization.LocalizedText.NoModifierNames();
		}

		// Joins names in list order with a localized separator; an empty list returns a localized
		// placeholder instead of an empty string.
		return string.Join(Localization.LocalizedText.NameSeparator(), this.Modifiers.Select((Modifier modifier) => modifier.Name));
	}

	public string DescribeLabels()
	{
		if (this.Modifiers.Count == 0)
		{
			return Localization.LocalizedText.NoModifierLabels();
		}

		// Each label gets a localized bullet prefix before the labels are joined with the
		// localized label separator.
		return string.Join(Localization.LocalizedText.LabelSeparator(), this.Modifiers.Select((Modifier modifier) => Localization.LocalizedText.LabelBullet() + modifier.Label));
	}
}
