/*
 * Defines the minion spell behaviour of an enemy unit: timed buffs and debuffs, damage scaling,
 * target searches and about thirty spell effects. UpdateAura counts calls and, every CastThreshold
 * calls, hands the unit's Label to ApplySpellEffect. ApplySpellEffect matches the Label against
 * StringTable strings and runs one effect method. Most effects read their reach from SpellRange,
 * their damage from ScaledDamage (which runs through ModifyDamage) and their targets from
 * GetOpponentsInRange or FindNearestEnemy. The Add* methods share one rule: each keeps the larger
 * percent and the longer timer on its own, and AttackInterval, CastInterval and ModifyDamage read
 * those values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Menus;

namespace Effects2;

public partial class Enemy
{
    /// <summary>
    /// Hits up to three random opponents within 300 units with fire explosions of radius 120. When
    /// there are no opponents, it damages every building within 300 units instead. The damage comes
    /// from ComputeDamage(3.5f) rather than ScaledDamage.
    /// </summary>
    private void ChainOutburst()
	{
		long damage = ComputeDamage(3.5f);
		Random rnd = GameSession.GetInstance().random;
		List<Enemy> opponents = GetOpponentsInRange(300f);
		// Explosions can overlap, so this set keeps each enemy from being hit more than once
		// across all three blasts.
		HashSet<Enemy> alreadyHit = new HashSet<Enemy>();
		if (opponents.Count == 0)
		{
			foreach (Building item in GetObjectsInRange(300f))
			{
				ApplyDamageToObject(item, damage);
			}
			ShowSpellLabel(StringTable.ChainOutburstLabel(), Color.Orange);
			return;
		}
		// Fisher–Yates shuffle: num runs from Count-1 down to 1 and swaps with a random index in
		// [0, num], so the first num2 entries are a uniform random pick.
		for (int num = opponents.Count - 1; num > 0; num--)
		{
			int index = rnd.Next(num + 1);
			(opponents[num], opponents[index]) = (opponents[index], opponents[num]);
		}
		int num2 = Math.Min(3, opponents.Count);
		for (int i = 0; i < num2; i++)
		{
			Vector2 center = opponents[i].Position;
			// The 300-unit list is fetched again for every centre, and the 120-unit test picks out
			// the opponents caught by that blast. Particles still spawn for a centre even when
			// every nearby enemy was already hit.
			foreach (Enemy item2 in GetOpponentsInRange(300f))
			{
				if (!alreadyHit.Contains(item2) && !(Vector2.Distance(center, item2.Position) > 120f))
				{
					ApplyElementalDamage(item2, damage, ElementType.Fire);
					alreadyHit.Add(item2);
				}
			}
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 10, Color.Orange, 1f);
		}
		ShowSpellLabel(StringTable.ChainOutburstLabel(), Color.Orange);
	}

	/// <summary>
	/// When the unit is not marked or GetDecayRate() is not positive, the range is BaseRange plus
	/// half the larger sprite side. For example, BaseRange 200 with a 64x40 sprite gives 232.
	/// Otherwise GetDecayRate() itself is used as the range.
	/// </summary>
	private float SpellRange()
	{
        if (!IsMarked() || !(GetDecayRate() > 0f))
        {

            return BaseRange + (float)Math.Max(width, height) * 0.5f;

        }

        return GetDecayRate();
	}

	/// <summary>
	/// The bonus and the reduction multiply one after the other, each only while its timer and
	/// percent are both positive. For example, 200 with a 25% bonus gives 250, and a 40% reduction
	/// then gives 150. The long cast truncates, and the result never drops below 1.
	/// </summary>
	internal long ModifyDamage(long damage)
	{
		if (DamageBonusTimer > 0f && DamageBonusPercent > 0f)
		{
			damage = (long)((double)damage * (1.0 + (double)DamageBonusPercent / 100.0));
		}
		if (DamageReductionTimer > 0f && DamageReductionPercent > 0f)
		{
			damage = (long)((double)damage * (1.0 - (double)DamageReductionPercent / 100.0));
		}
		return Math.Max(1L, damage);
	}

	internal float CurrentAttackInterval()
	{
		return AttackInterval();
	}

	public bool IsResisting()
	{
		return ResistanceTimer > 0f && ResistancePercent > 0f;
	}

	/// <summary>
	/// ResistancePercent is a fraction (AddResistance clamps it to 0..0.95), not a percent out of
	/// 100. The multiplier therefore never falls below 0.05, so the intervals grow at most
	/// twentyfold.
	/// </summary>
	private float ResistanceMultiplier()
	{
		if (!IsResisting())
		{
			return 1f;
		}
		return Math.Max(0.05f, 1f - ResistancePercent);
	}

	/// <summary>
	/// The speed bonus divides first, then 1 + TraitBonus, then the resistance multiplier, which is
	/// at most 1 and so can only lengthen the interval. For example, base 2.0 with a 25% bonus
	/// gives 1.6, TraitBonus 0.6 gives 1.0, and resistance 0.5 gives 2.0.
	/// </summary>
	private float AttackInterval()
	{
		return ((SpeedBonusTimer > 0f) ? (BaseAttackInterval / (1f + SpeedBonusPercent / 100f)) : BaseAttackInterval) / (1f + TraitBonus) / ResistanceMultiplier();
	}

	private float CastInterval()
	{
		return ((SpeedBonusTimer > 0f) ? (BaseCastInterval / (1f + SpeedBonusPercent / 100f)) : BaseCastInterval) / (1f + TraitBonus) / ResistanceMultiplier();
	}

	/// <summary>
	/// Percent and duration are each kept at their maximum on their own. A strong short buff
	/// followed by a weak long one therefore leaves the strong percent running for the long
	/// duration, and nothing adds up.
	/// </summary>
	public void AddDamageReduction(float percent, float duration)
	{
		DamageReductionPercent = Math.Max(DamageReductionPercent, percent);
		DamageReductionTimer = Math.Max(DamageReductionTimer, duration);
	}

	public void AddDamageBonus(float percent, float duration)
	{
		DamageBonusPercent = Math.Max(DamageBonusPercent, percent);
		DamageBonusTimer = Math.Max(DamageBonusTimer, duration);
	}

	public void AddSpeedBonus(float percent, float duration)
	{
		SpeedBonusPercent = Math.Max(SpeedBonusPercent, percent);
		SpeedBonusTimer = Math.Max(SpeedBonusTimer, duration);
	}

	/// <summary>
	/// The clamp applies only to the incoming percent. The stored value is then the larger of it
	/// and the current one.
	/// </summary>
	public void AddResistance(float percent, float duration)
	{
		float clamped = Math.Clamp(percent, 0f, 0.95f);
		ResistancePercent = Math.Max(ResistancePercent, clamped);
		float newDuration = duration;
		ResistanceTimer = Math.Max(ResistanceTimer, newDuration);
	}

	public void AddSlow(float percent, float duration)
	{
		SlowPercent = Math.Max(SlowPercent, percent);
		SlowTimer = Math.Max(SlowTimer, duration);
	}

	/// <summary>
	/// A new stun replaces the current one only if it is longer. Shorter stuns are absorbed and do
	/// not extend it.
	/// </summary>
	public void ApplyStun(int duration)
	{
		StunDuration = Math.Max(StunDuration, duration);
	}

	/// <summary>
	/// The shield is capped at 45% of MaxHealth, for example 450 at 1000 MaxHealth. SaturatingAdd
	/// keeps the sum from overflowing. Because Min is taken against the cap, a shield already above
	/// the cap is pulled down to it.
	/// </summary>
	public void AddBarrier(long amount)
	{
		long cap = (long)((double)MaxHealth * 0.45);
		Shield = Math.Min(cap, EnemySpawner.SaturatingAdd(Shield, amount));
	}

	/// <summary>
	/// Reflects a share of the damage taken back to a living attacker. The share is CurrentBonus()
	/// as a fraction, with at least 1 point: 80 damage at 0.25 returns 20. Nothing happens if
	/// either side is dead or the bonus is not positive.
	/// </summary>
	internal void Retaliate(Enemy attacker, long damage)
	{
		if (attacker == null || !attacker.IsAlive() || !IsAlive())
		{
			return;
		}
		float num = CurrentBonus();
		if (!(num <= 0f))
		{
			long num2 = Math.Max(1L, (long)((double)damage * (double)num));
			attacker.TakeHit(num2, ElementType.None, null, false, Color.Orange, 0.8f, false, null, false);
		}
	}

	/// <summary>
	/// Collects living, non-opposing units within range. The unit itself bypasses the distance test
	/// and is added only when includeSelf is true. With no active level the list comes back empty.
	/// </summary>
	private List<Enemy> FindNearbyUnits(float range, bool includeSelf = true)
	{
		List<Enemy> list = new List<Enemy>();
		EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
		if (spawner == null)
		{
			return list;
		}
		foreach (Enemy item in spawner.ActiveEnemies)
		{
			if (item != null && item.IsAlive())
			{
				if (item == this)
				{
					if (includeSelf)
					{
						list.Add(item);
					}
				}
				else if (!IsOpposingUnit(item) && Vector2.Distance(Position, item.Position) <= range)
				{
					list.Add(item);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the closest opposing unit within range, or null if there is none. The strict '&lt;'
	/// means that when distances tie, the one found first in ActiveEnemies wins.
	/// </summary>
	private Enemy FindNearestEnemy(float range)
	{
		Enemy nearest = null;
		float num = float.MaxValue;
		EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
		if (spawner == null)
		{
			return null;
		}
		foreach (Enemy item in spawner.ActiveEnemies)
		{
			if (!IsOpposingUnit(item))
			{
				continue;
			}
			float num2 = Vector2.Distance(Position, item.Position);
			if (num2 <= range && num2 < num)
			{
				nearest = item;
				num = num2;
			}
		}
		return nearest;
	}

	/// <summary>
	/// Applies the buff and debuff state to BaseDamage, then the factor, with a floor of 1. For
	/// example, BaseDamage 100 with no buffs and a factor of 0.25 gives 25.
	/// </summary>
	private long ScaledDamage(float factor)
	{
		return Math.Max(1L, (long)((double)ModifyDamage(BaseDamage) * (double)factor));
	}

	/// <summary>
	/// Each stack adds 5%, capped at +100% from 20 stacks onward. Seven stacks give 1.35.
	/// </summary>
	internal float FervorMultiplier()
	{
		return 1f + Math.Min(1f, (float)FervorStacks * 0.05f);
	}
	
	private void AddFervor(Color color)
	{
		FervorStacks++;
		GameSession.GetInstance().GetParticleSystem().SpawnGlowingUpwardParticles(Position, 8, color, 1.2f);
	}

	/// <summary>
	/// Tint and aura colour are refreshed on every call. The cast counter only advances when Label
	/// resolves to a MinionDefinition. With CastThreshold 4, calls one to three return early and
	/// the fourth resets the counter and casts.
	/// </summary>
	private void UpdateAura()
	{
		TintBlend = 0.35f;
		AuraColor = ((GetPrimaryElement() != ElementType.None) ? ElementSpread.ElementColor(GetPrimaryElement()) : DefaultAuraColor);
		if (string.IsNullOrEmpty(Label))
		{
			return;
		}

		MinionDefinition definition = MinionRegistry.Find(Label);
		if (definition == null)
		{
			return;
		}

		CastCounter++;
		if (CastCounter < CastThreshold)
		{
			return;
		}
		CastCounter = 0;
		ApplySpellEffect(definition);
	}

	/// <summary>
	/// The title is shown before the effect runs. A Label that matches no case still shows its
	/// title and still runs the marked-target and network steps below.
	/// </summary>
	private void ApplySpellEffect(MinionDefinition definition)
	{
		ShowSpellLabel(definition.Title, definition.Color);
		switch (Label)
		{
		case var _ when Label == StringTable.EmberShieldSpell():
			ApplyEmberShield();
			break;
		case var _ when Label == StringTable.DrainHealthSpell():
			DrainHealth();
			break;
		case var _ when Label == StringTable.ShockwaveBlastSpell():
			ShockwaveBlast();
			break;
		case var _ when Label == StringTable.WaterBlastSpell():
			ApplyWaterBlast();
			break;
		case var _ when Label == StringTable.LightningChainSpell():
			LightningChain();
			break;
		case var _ when Label == StringTable.FireNovaSpell():
			FireNova();
			break;
		case var _ when Label == StringTable.FrostBurstSpell():
			FrostBurst();
			break;
		case var _ when Label == StringTable.EarthShatterSpell():
			EarthShatter();
			break;
		case var _ when Label == StringTable.BurnAreaSpell():
			BurnArea();
			break;
		case var _ when Label == StringTable.BloodDrainSpell():
			BloodDrain();
			break;
		case var _ when Label == StringTable.DivinePillarSpell():
			DivinePillar();
			break;
		case var _ when Label == StringTable.NovaPulseSpell():
			NovaPulse();
			break;
		case var _ when Label == StringTable.MeteorImpactSpell():
			MeteorImpact();
			break;
		case var _ when Label == StringTable.ImplodeSpell():
			ImplodeAndFervor();
			break;
		case var _ when Label == StringTable.ShockStaticSpell():
			ShockStatic();
			break;
		case var _ when Label == StringTable.BurnAllNearbySpell():
			BurnAllNearby();
			break;
		case var _ when Label == StringTable.SpiralNovaSpell():
			SpiralNova();
			break;
		case var _ when Label == StringTable.DelayedStrikesSpell():
			DelayedStrikes();
			break;
		case var _ when Label == StringTable.EnergyNovaSpell():
			EnergyNova();
			break;
		case var _ when Label == StringTable.AbsorbBarrierSpell():
			AbsorbBarrier();
			break;
		case var _ when Label == StringTable.LinkedSpell():
			CastLinkedSpell();
			break;
		case var _ when Label == StringTable.LightningStrikeSpell():
			LightningStrike();
			break;
		case var _ when Label == StringTable.MeteorFallSpell():
			MeteorFall();
			break;
		case var _ when Label == StringTable.FrostNovaSpreadSpell():
			FrostNovaSpread();
			break;
		case var _ when Label == StringTable.HealingBoltSpell():
			HealingBolt();
			break;
		case var _ when Label == StringTable.DivineSmiteSpell():
			ApplyDivineSmite();
			break;
		case var _ when Label == StringTable.SpiralBlastSpell():
			ApplySpiralBlast();
			break;
		case var _ when Label == StringTable.TimeDrainSpell():
			ApplyTimeDrain();
			break;
		case var _ when Label == StringTable.ElementalPulseSpell():
			ApplyElementalPulse();
			break;
		}
		// After any spell, a living marked target whose Kind equals the absorb-barrier string
		// gains an upgrade.
		if (MarkedTarget != null && MarkedTarget.HasHealth() && MarkedTarget.Kind == StringTable.AbsorbBarrierSpell())
		{
			MarkedTarget.AddUpgrade();
		}
		GameNetwork network = GameSession.GetInstance().ActiveDialog;
		if (network != null && network.IsHost)
		{
			// Only the host broadcasts the cast. The marked target's index is sent, or -1 when
			// there is none or it has no health.
			network.SendStatusText(Id, Label, MarkedTarget != null && MarkedTarget.HasHealth() ? MarkedTarget.CurrentIndex : -1);
		}
	}
	
	/// <summary>
	/// Label is overwritten before the definition lookup, so an unknown spell name still replaces
	/// the current Label even though nothing is cast.
	/// </summary>
	internal void CastSpell(string spellName)
	{
		if (string.IsNullOrEmpty(spellName) || !IsAlive())
		{
			return;
		}
		Label = spellName;
		MinionDefinition definition = MinionRegistry.Find(spellName);
		if (definition == null)
		{
			return;
		}
		ApplySpellEffect(definition);
	}

	private void ApplyEmberShield()
	{
		ApplyStagger(0.3f, 4f, false);
		GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 14, new Color(145, 92, 46), 1.1f);
	}

	/// <summary>
	/// MaxHealth and Health both grow by the modified base damage, and Health stays no higher than
	/// the new MaxHealth. Each cast also adds one fervor stack.
	/// </summary>
	private void DrainHealth()
	{
		long amount = Math.Max(1L, ModifyDamage(BaseDamage));
		MaxHealth = EnemySpawner.SaturatingAdd(MaxHealth, amount);
		Health = Math.Min(MaxHealth, EnemySpawner.SaturatingAdd(Health, amount));
		string key = string.Concat(StringTable.PopupKeyPrefix(), Id, StringTable.DrainPopupSuffix());
		string text = $"{StringTable.ValuePrefix()}{amount}{StringTable.DrainTextSuffix()}";
		FloatingTextManager.Show(key, text, Position + new Vector2(0f, -60f), new Color(220, 60, 80), false, false, null, false, false, 1f, false, 0f);
		GameSession.GetInstance().GetParticleSystem().SpawnImplosion(Position, 70f, 14, new Color(180, 40, 60));
		AddFervor(new Color(220, 60, 80));
	}

	private void ShockwaveBlast()
	{
		float range = SpellRange();
		long num = ScaledDamage(1.5f);
		List<Enemy> list = GetOpponentsInRange(range);
		foreach (Enemy item in list)
		{
			ApplyElementalDamage(item, num, GetPrimaryElement());
			item.ApplyChill(0f, 0.3f);
		}
		foreach (Building item2 in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item2, num);
		}
		// The visual radius is capped at 260 even when the hit range is larger.
		GameSession.GetInstance().GetParticleSystem().SpawnMeteorShockwave(Position, Math.Min(range, 260f), Color.Tan, Color.SaddleBrown, 0.7f);
	}

	private void ApplyWaterBlast()
	{
		FindChainTargets(3, ScaledDamage(0.75f), ElementType.None, Color.Cyan, true);
	}

	private void LightningChain()
	{
		float range = SpellRange();
		List<Enemy> list = GetOpponentsInRange(range);
		long num = ScaledDamage(0.25f);
		Vector2 from = Position;
		int num2 = 0;
		// Takes the first four opponents in list order, not the nearest four. Each arc starts from
		// the previous target, which draws a chain.
		foreach (Enemy item in list)
		{
			if (num2 >= 4)
			{
				break;
			}
			ApplyElementalDamage(item, num, ElementType.Lightning);
			item.ApplyChill(0f, 0.2f);
			GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(from, item.Position, Color.Yellow, 2.5f);
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(item.Position, 12, Color.White, 1.5f);
			from = item.Position;
			num2++;
		}
		if (num2 == 0)
		{
			// The fallback strikes only the first building returned, because of the break.
			foreach (Building item2 in GetObjectsInRange(range))
			{
				ApplyDamageToObject(item2, num);
				GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(Position, item2.GetAnchorPoint(), Color.Yellow, 2.5f);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(item2.GetAnchorPoint(), 12, Color.White, 1.5f);
				break;
			}
		}
	}

	private void FireNova()
	{
		float range = SpellRange();
		long hitDamage = ScaledDamage(1.25f);
		long burnDamage = ScaledDamage(0.25f);
		Enemy target = FindNearestEnemy(range);
		// This radius only shapes the particles. At range 600 it is 90, at range 300 the 45 is
		// raised to 70, and at range 1000 the 150 is capped at 130.
		int novaRadius = Math.Clamp((int)(range * 0.15f), 70, 130);
		if (target != null)
		{
			Vector2 center = target.Position;
			foreach (Enemy other in GetOpponentsInRange(range))
			{
				// Opponents are filtered by their distance from the target's position, measured
				// against the full spell range.
				if (!(Vector2.Distance(center, other.Position) > range))
				{
					ApplyElementalDamage(other, hitDamage, ElementType.Fire);
					other.ApplyBurn(3f, burnDamage, null, int.MinValue);
				}
			}
			GameSession.GetInstance().GetParticleSystem().SpawnFireNova(center, range, novaRadius);
			return;
		}
		foreach (Building item in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item, hitDamage);
			GameSession.GetInstance().GetParticleSystem().SpawnFireNova(item.GetAnchorPoint(), range, novaRadius);
			break;
		}
	}

	private void FrostBurst()
	{
		float range = SpellRange();
		long damage = ScaledDamage(1f);
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			Vector2 center = target.Position;
			foreach (Enemy other in GetOpponentsInRange(range))
			{
				if (!(Vector2.Distance(center, other.Position) > range))
				{
					ApplyElementalDamage(other, damage, ElementType.Ice);
					// Resistance 0.4 makes ResistanceMultiplier 0.6 for those opponents, so their
					// attack and cast intervals grow about 1.67 times for 3 seconds.
					other.AddResistance(0.4f, 3f);
				}
			}
			GameSession.GetInstance().GetParticleSystem().SpawnSnowflakeBurst(center, range, Color.LightBlue, 8);
			GameSession.GetInstance().GetParticleSystem().SpawnFrostShards(center, 14, Color.AliceBlue);
			return;
		}
		foreach (Building item in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item, damage);
			GameSession.GetInstance().GetParticleSystem().SpawnFrostShards(item.GetAnchorPoint(), 14, Color.AliceBlue);
			break;
		}
	}

	private void EarthShatter()
	{
		float range = SpellRange();
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			// Damage is 10% of the target's own MaxHealth and does not depend on this unit's
			// damage stats: a target with 5000 MaxHealth takes 500. Buildings take
			// ScaledDamage(2f) instead.
			long damage = Math.Max(1L, (long)((double)target.MaxHealth * 0.1));
			ApplyElementalDamage(target, damage, ElementType.Earth);
			GameSession.GetInstance().GetParticleSystem().SpawnImplosion(target.Position, 90f, 14, new Color(160, 120, 70));
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 12, new Color(120, 90, 50), 1.2f);
			return;
		}
		foreach (Building building in GetObjectsInRange(range))
		{
			ApplyDamageToObject(building, ScaledDamage(2f));
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(building.GetAnchorPoint(), 12, new Color(120, 90, 50), 1.2f);
			break;
		}
	}

	private void BurnArea()
	{
		float range = SpellRange();
		long num = ScaledDamage(0.25f);
		foreach (Enemy other in GetOpponentsInRange(range))
		{
			other.ApplyPoison(4f, num);
			// A 30% reduction for 4 seconds cuts what these opponents deal through their own
			// ModifyDamage.
			other.AddDamageReduction(30f, 4f);
		}
		GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, Math.Min(range, 300f), Color.GreenYellow, 0.6f);
	}

	private void BloodDrain()
	{
		float range = SpellRange();
		Enemy target = FindNearestEnemy(range);
		long num = ScaledDamage(0.6f);
		if (target != null)
		{
			// Three separate hits go to the same target. The particles step sideways and upward
			// with i so the hits can be told apart.
			for (int i = 0; i < 3; i++)
			{
				ApplyElementalDamage(target, num, ElementType.Blood);
				GameSession.GetInstance().GetParticleSystem().SpawnParticles(target.Position + new Vector2((float)(i - 1) * 20f, -10f * (float)i), 4, Color.Silver, 1.4f);
			}
			target.ApplySlow(4f, Math.Max(1L, ScaledDamage(0.15f)), 40);
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(target.Position, 6, Color.DarkRed, 1f);
			return;
		}
		foreach (Building building in GetObjectsInRange(range))
		{
			for (int j = 0; j < 3; j++)
			{
				ApplyDamageToObject(building, num);
			}
			break;
		}
	}

	/// <summary>
	/// A single stunned target, with no building fallback. If no opponent is in range the spell
	/// does nothing beyond the label.
	/// </summary>
	private void DivinePillar()
	{
		float range = SpellRange();
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			target.ApplyStun(3);
			GameSession.GetInstance().GetParticleSystem().SpawnDivinePillar(target.Position, 40, Color.Gold, Color.LightYellow, 550f, 44f);
		}
	}

	private void NovaPulse()
	{
		float range = SpellRange();
		// The unit itself is excluded. Each ally adds 10%, up to double damage at ten allies, so
		// four allies give a factor of 1.4.
		int allyCount = FindNearbyUnits(range, false).Count;
		float factor = 1f + Math.Min(1f, (float)allyCount * 0.1f);
		long damage = ScaledDamage(factor);
		foreach (Enemy item in GetOpponentsInRange(range))
		{
			ApplyElementalDamage(item, damage, ElementType.Fire);
		}
		foreach (Building item2 in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item2, damage);
		}
		GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, Math.Min(range, 320f), Color.Gold, 60, 340f, 30, 0.9f);
	}

	private void MeteorImpact()
	{
		float range = SpellRange();
		long damage = ScaledDamage(2f);
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			Vector2 center = target.Position;
			foreach (Enemy other in GetOpponentsInRange(range))
			{
				// The splash radius is a fixed 200 around the target, but only opponents already
				// within the spell range of this unit are checked.
				if (!(Vector2.Distance(center, other.Position) > 200f))
				{
					ApplyElementalDamage(other, damage, ElementType.Fire);
				}
			}
			GameSession.GetInstance().GetParticleSystem().SpawnMeteorShockwave(center, 200f, Color.OrangeRed, Color.Gray, 1f);
			return;
		}
		foreach (Building item in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item, damage);
			GameSession.GetInstance().GetParticleSystem().SpawnMeteorShockwave(item.GetAnchorPoint(), 200f, Color.OrangeRed, Color.Gray, 1f);
			break;
		}
	}

	/// <summary>
	/// Raises BaseDamage permanently by 5%, and by at least 1 when 5% truncates to zero. For
	/// example, BaseDamage 10 gives 0.5, which truncates to 0, so it gains 1.
	/// </summary>
	private void ImplodeAndFervor()
	{
		long bonus = (long)((double)BaseDamage * 0.05);
		BaseDamage = EnemySpawner.SaturatingAdd(BaseDamage, Math.Max(1L, bonus));
		GameSession.GetInstance().GetParticleSystem().SpawnImplosion(Position, 55f, 10, Color.Gray);
		AddFervor(Color.Silver);
	}

	private void ShockStatic()
	{
		// This is measured before the division below, so the cap popup shows only on a cast where
		// both intervals were already at the 0.4 floor.
		bool flag = BaseAttackInterval <= 0.4f && BaseCastInterval <= 0.4f;
		BaseAttackInterval = Math.Max(0.4f, BaseAttackInterval / 1.05f);
		BaseCastInterval = Math.Max(0.4f, BaseCastInterval / 1.05f);
		Color color = new Color(140, 210, 255);
		GameSession.GetInstance().GetParticleSystem().SpawnShockedStatic(Position);
		GameSession.GetInstance().GetParticleSystem().SpawnGlowingUpwardParticles(Position, 8, color, 1.2f);
		if (flag)
		{
			string key = $"{StringTable.SpeedCapPopupPrefix()}{Id}";
			FloatingTextManager.Show(key, StringTable.SpeedCapText(), Position + new Vector2(0f, -60f), color, false, false, null, false, false, 1f, false, 0f);
		}
	}

	private void BurnAllNearby()
	{
		float range = SpellRange();
		foreach (Enemy item in GetOpponentsInRange(range))
		{
			item.AddSlow(0.2f, 5f);
		}
		GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, Math.Min(range, 300f), new Color(120, 255, 100), 0.6f);
	}

	private void SpiralNova()
	{
		float range = SpellRange();
		long damage = ScaledDamage(1.25f);
		foreach (Enemy item in GetOpponentsInRange(range))
		{
			ApplyElementalDamage(item, damage, ElementType.None);
		}
		foreach (Building item2 in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item2, damage);
		}
		GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 24, Color.HotPink, 2.2f);
		GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, Math.Min(range, 280f), Color.Pink, 40, 300f, 16, 0.6f);
	}

	private void DelayedStrikes()
	{
		float range = SpellRange();
		long num = ScaledDamage(0.8f);
		List<Enemy> list = GetOpponentsInRange(range);
		if (list.Count > 0)
		{
			Random rnd = GameSession.GetInstance().random;
			for (int i = 0; i < 3; i++)
			{
				Enemy target = list[rnd.Next(list.Count)];
				// The three picks are random with replacement, so one target can take all three
				// strikes. They start after delays of 0, 0.12 and 0.24. The damage is fixed before
				// launch, and each closure captures its own target.
				AttackEffects.Launch(Position, target, (float)i * 0.12f, delegate
				{
					ApplyElementalDamage(target, num, ElementType.None);
				});
			}
			return;
		}

		foreach (Building building in GetObjectsInRange(range))
		{
			for (int n = 0; n < 3; n++)
			{
				AttackEffects.Launch(Position, building, (float)n * 0.12f, delegate
				{
					ApplyDamageToObject(building, num);
				});
			}
			break;
		}
	}

	private void EnergyNova()
	{
		float range = SpellRange();
		long damage = ScaledDamage(1.75f);
		foreach (Enemy item in GetOpponentsInRange(range))
		{
			ApplyElementalDamage(item, damage, ElementType.Energy);
		}
		foreach (Building item2 in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item2, damage);
		}
		GameSession.GetInstance().GetParticleSystem().SpawnNovaPulse(Position, Math.Min(range, 340f), Color.White, 70, 380f, 36, 1f);
	}

	private void AbsorbBarrier()
	{
		// 15% of MaxHealth per cast under AddBarrier's 45% cap, so three casts from zero fill it:
		// 150 three times reaches 450 at 1000 MaxHealth.
		long num = (long)((double)MaxHealth * 0.15);
		AddBarrier(num);
		GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 14, Color.CornflowerBlue, 1.4f);
	}

	private void CastLinkedSpell()
	{
		string linkedSpell = GetDisplayName();
		if (!string.IsNullOrEmpty(linkedSpell))
		{
			// The linked spell runs at half TimeScale. The finally block restores 1 even if
			// DispatchSpell throws.
			TimeScale = 0.5f;
			try
			{
				DispatchSpell(linkedSpell);
			}
			finally
			{
				TimeScale = 1f;
			}
			GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 12, Color.MediumPurple, 1.5f);
			return;
		}

		Enemy target = FindNearestEnemy(SpellRange());
		long damage = ScaledDamage(1.5f);
		if (target != null)
		{
			ApplyElementalDamage(target, damage, ElementType.None);
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 10, Color.MediumPurple, 1f);
		}
		else
		{
			foreach (Building item in GetObjectsInRange(SpellRange()))
			{
				ApplyDamageToObject(item, damage);
				break;
			}
		}
	}

	private void LightningStrike()
	{
		float range = SpellRange();
		long damage = ScaledDamage(2f);
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			ApplyElementalDamage(target, damage, ElementType.Lightning);
			GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(Position, target.Position, Color.Yellow, 1f);
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 12, Color.Yellow, 1.1f);
			return;
		}
		foreach (Building item in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item, damage);
			GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(Position, item.GetAnchorPoint(), Color.Yellow, 1f);
			break;
		}
	}

	private void MeteorFall()
	{
		float range = SpellRange();
		Enemy target = FindNearestEnemy(range);
		if (target != null)
		{
			Vector2 center = target.Position;
			// The main target takes double damage and is skipped in the splash loop. Other
			// opponents within 120 units of it take ScaledDamage(1f).
			ApplyElementalDamage(target, ScaledDamage(2f), ElementType.None);
			long splashDamage = ScaledDamage(1f);
			foreach (Enemy other in GetOpponentsInRange(range))
			{
				if (other != target && !(Vector2.Distance(center, other.Position) > 120f))
				{
					ApplyElementalDamage(other, splashDamage, ElementType.None);
				}
			}
			GameSession.GetInstance().GetParticleSystem().SpawnMeteorFallParticles(center + new Vector2(0f, -420f), center, 18, Color.LightGreen, Color.White);
			GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 10, Color.LightGreen, 0.9f);
			return;
		}
		foreach (Building item in GetObjectsInRange(range))
		{
			ApplyDamageToObject(item, ScaledDamage(2f));
			GameSession.GetInstance().GetParticleSystem().SpawnMeteorFallParticles(item.GetAnchorPoint() + new Vector2(0f, -420f), item.GetAnchorPoint(), 18, Color.LightGreen, Color.White);
			break;
		}
	}

	private void FrostNovaSpread()
	{
		// FindChainTargets deals the damage and returns the enemies it hit, and each of those is
		// then chilled.
		foreach (Enemy item in FindChainTargets(3, ScaledDamage(0.75f), ElementType.Ice, Color.Violet, true))
		{
			item.ApplyChill(0.75f, 2f);
		}
	}

	
	/// <summary>
	/// Heals every allied unit in range, this unit included, for 10% of that ally's MaxHealth
	/// scaled by its SlowMultiplier. The pulse time and range are recorded afterwards.
	/// </summary>
	private void HealingBolt()
	{
		float range = SpellRange();
		int num = 0;
		foreach (Enemy ally in FindNearbyUnits(range, true))
		{
			long num2 = Math.Max(1L, (long)((double)ally.MaxHealth * 0.1 * ally.SlowMultiplier()));
			ally.Charge(num2);
			string key = string.Concat(StringTable.PopupKeyPrefix(), ally.Id, StringTable.HealPopupSuffix());
			string text = $"{StringTable.ValuePrefix()}{num2}";
			FloatingTextManager.Show(key, text, ally.Position + new Vector2(0f, -50f), Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
			// The post-increment lets values 0 through 7 pass, so only the first eight allies get
			// beam particles. Every ally is still healed and shown a number.
			if (num++ < 8)
			{
				GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(Position, ally.Position, 6, Color.LimeGreen);
			}
		}
		GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(Position, 10, Color.LimeGreen, 1.5f, 1f);
		AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect14(), 0.6f, Position, GameSession.GetInstance().Camera2.GetCenter(), 5000f);
		LastPulseTime = GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		LastPulseRange = range;
	}

}
