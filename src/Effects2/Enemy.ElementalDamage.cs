/*
 * Runs the enemy side of a hit. TakeDamage turns raw damage into final damage through lane,
 * element, armor, damage-reduction, freeze, shield-cap and shield steps. It then credits the
 * attacking building, triggers kill-time effects and loot, and hands off to ApplyElementalEffect
 * once or twice for element side effects. GetElementMultiplier maps the enemy's current element
 * status to a weakness or resistance factor. The last methods set the boss flags and the stagger
 * and damage-reduction timers that TakeDamage later reads.
 */
using System;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Bosses;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

public partial class Enemy
{
	public void TakeDamage(long damage, ElementType element, Building source = null, Enemy attacker = null)
	{
		// When the source shares a lane with this enemy, the hit is dropped before any state
		// changes: no flash, no hit time and no credit.
		if (SharesLane(source, this))
		{
			return;
		}
		hitFlashTimer = 0.4f;
		LastHitTime = GameSession.GetInstance().GetElapsedTime().TotalSeconds;
		float sourceMultiplier = 1f;
		float armorPierce = 0f;
		ElementType hitElement = element;
		// A building source overrides the element argument with its own primary element. The
		// element parameter is then only used for the overkill chain at 123. Each source stack
		// adds 1% to the multiplier used by the element effects, so 20 stacks give 1.2.
		if (source != null)
		{
			hitElement = source.PrimaryElement();
			Source = source;
			sourceMultiplier = 1f + (float)Source.Stacks() * 0.01f;
			armorPierce = source.GetStatPower();
			if (HasElement(source, ElementType.Energy) && SpellKeys.HasSkill(source, StringTable.adI()))
			{
				// An Energy source with this skill replaces its stat power with a flat armor
				// pierce of 10.
				armorPierce = 10f;
			}
		}
		else if (attacker != null)
		{
			// An enemy attacker's Resistance is clamped to 0..40 and turned into a 0..0.4 pierce
			// fraction. For example, 55 becomes 0.4.
			armorPierce = (float)Math.Clamp(attacker.Resistance, 0, 40) / 100f;
		}
		float elementMultiplier = GetElementMultiplier(hitElement);
		long rawDamage = (long)((float)damage * elementMultiplier);
		long finalDamage = ReduceDamage(rawDamage, armorPierce);
		// While a damage-reduction window set by ApplyDamageReduction is active, only (1 -
		// beamWidth) of the damage lands. With 0.25 and 200 damage, 150 lands. The result is at
		// least 1 even when the incoming damage was 0, and each landed amount is added to
		// bossHealth.
		if (detonateTimer > 0f && beamWidth > 0f)
		{
			long reduced = (long)((double)finalDamage * (1.0 - (double)beamWidth));
			reduced = Math.Max(1L, reduced);
			bossHealth += reduced;
			finalDamage = reduced;
		}
		if (IsFrozen() && finalDamage > 0)
		{
			// Frozen enemies take 20% less, with a floor of 1. For example, 10 becomes 8, and 1
			// stays 1.
			finalDamage = Math.Max(1L, (long)(finalDamage * (double)0.8f));
		}
		// Leech per hit is finalDamage times CurrentBonus, capped at 50. Each source index can
		// draw at most 100 in total, tracked in damageByAttacker. With 400 damage and a bonus of
		// 0.2, the raw value is 80, capped to 50. Two such hits use up the 100, and a third gives
		// nothing.
		if (source != null && CurrentBonus() > 0f)
		{
			long leech = (long)((double)finalDamage * (double)CurrentBonus());
			leech = Math.Min(leech, 50L);
			if (!damageByAttacker.ContainsKey(source.CurrentIndex))
			{
				damageByAttacker[source.CurrentIndex] = 0f;
			}
			float leechRoom = 100f - damageByAttacker[source.CurrentIndex];
			if (leechRoom > 0f && leech > 0)
			{
				leech = (long)Math.Min(leech, leechRoom);
				damageByAttacker[source.CurrentIndex] += leech;
				source.TakeDamage(leech, null);
				Vector2 sourceCenter = source.GetCenter2();
				FloatingTextManager.Show(source.CurrentIndex + StringTable.adi(), StringTable.bZ() + leech + StringTable.adJ(), sourceCenter + new Vector2(0f, -90f), Color.MediumPurple, false, false, null, false, false, 1f, false, 0f);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(sourceCenter, 5, new Color(180, 100, 255), 0.3f);
				if (source.MaxHealth() <= 0)
				{
					source.MaxHealth(0L);
				}
			}
		}
		// Under a strong shield, a single hit can take at most 10% of MaxHealth, with a floor of
		// 1. A MaxHealth of 1000 caps hits at 100.
		if (GameSession.GetInstance().HasStrongShield() && MaxHealth > 0L)
		{
			long damageCap = Math.Max(1L, (long)((float)MaxHealth * 0.1f));
			if (finalDamage > damageCap)
			{
				finalDamage = damageCap;
			}
		}
		if (source != null)
		{
			// Credit to the source is limited to the health left, so overkill is not counted. This
			// happens before the shield step below.
			long credited = Math.Min(finalDamage, Health);
			Source.startTick += credited;
		}
		// The shield absorbs damage first, and only the remainder reaches Health.
		if (Shield > 0 && finalDamage > 0)
		{
			long absorbed = Math.Min(Shield, finalDamage);
			Shield -= absorbed;
			finalDamage -= absorbed;
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 3, Color.LightSkyBlue, 0.7f);
		}
		long healthBefore = Health;
		Health = Health - finalDamage;
		Vector2 textPosition = Position + new Vector2(0f, 0f);
		// Lane < 0 enemies chained to a pursuing player report the hit and whether it was lethal.
		// isDebugMode is set around the call so that a nested TakeDamage on this enemy during
		// QueueHitTarget skips this block. The finally clears the flag even if the call throws.
		if (!isDebugMode && finalDamage > 0 && Lane < 0)
		{
			Caster player = GameSession.GetInstance().player;
			if (player != null && player.IsPursuing() && player.IsChainedTarget(this))
			{
				isDebugMode = true;
				try
				{
					player.QueueHitTarget(this, finalDamage, healthBefore > 0 && !(Health > 0));
				}
				finally
				{
					isDebugMode = false;
				}
			}
		}
		// Health is clamped at 0 before kill effects run.
		if (Health <= 0)
		{
			Health = 0L;
			// OverkillSplash from either the building or the enemy attacker chains the excess
			// damage onward. For example, a 300 hit on 120 health passes 180 on.
			if ((source?.CountItemTrait(ItemTrait.OverkillSplash) ?? 0) + (attacker?.CountTrait(ItemTrait.OverkillSplash) ?? 0) > 0 && finalDamage > healthBefore)
			{
				TraitUtility.ChainLightning(this, finalDamage - healthBefore, element);
			}
			SpreadStatusDamage();
			// The loot chance is 0.0033 per kill, scaled by BossScale × (1 + SpeedBonus) when a
			// layout is active. With 2 and 0.5, the chance is 0.0099. No drop can happen while
			// bonus slots exist.
			if (!GameSession.GetInstance().HasBonusSlots() && GameSession.GetInstance().random.NextDouble() < 0.0033 * (double)(GameSession.GetInstance().HasActiveLayout() ? (GameSession.GetInstance().BossScale * (1f + GameSession.GetInstance().SpeedBonus)) : 1f))
			{
				IItem item = ItemFactory.CreateItemForLevel(GameSession.GetInstance().stage);
				// item.Quantity is used as the index into the texture list for the beacon icon.
				Texture2D icon = GameSession.GetInstance().textures.GetTextureList()[item.Quantity];
				LootBeacon beacon = new LootBeacon(item, Position, icon);
				GameSession.GetInstance().Rewards.Add(beacon);
				GameSession.GetInstance().Messages.Add(string.Concat(StringTable.add(), item.Summarize(), StringTable.adE()));
				GameSession.GetInstance().MessageTimes.Add(0f);
			}
		}
		if (source != null && source.IsPinned)
		{
			// Pinned sources report to the player the damage capped at the health before the hit,
			// plus whether the hit killed.
			long dealt = Math.Min(finalDamage, healthBefore);
			GameSession.GetInstance().player?.QueueHitTarget(this, dealt, healthBefore > 0 && !(Health > 0));
		}
		// Shock spreads only from hexed enemies, and only when no dialog is open or the local side
		// hosts it. Each Conductor proc adds 5% of finalDamage. A hit with no source or attacker
		// uses TraitUtility.ProcCounter instead, so 3 procs give 0.15.
		if (isHexed && finalDamage > 0 && !ShowDebug && (GameSession.GetInstance().ActiveDialog == null || GameSession.GetInstance().ActiveDialog.IsHost))
		{
			int procCount = (source?.CountItemTrait(ItemTrait.Conductor) ?? 0) + (attacker?.CountTrait(ItemTrait.Conductor) ?? 0);
			if (source == null && attacker == null)
			{
				procCount += TraitUtility.ProcCounter;
			}
			SpreadShock(finalDamage, 0.05f * (float)procCount);
		}
		ApplyElementalEffect(hitElement, damage, finalDamage, sourceMultiplier, source, textPosition);
		// A secondary element runs its effect too, with the same damage numbers, unless it is None
		// or equals the primary.
		if (source != null && source.SecondaryElement() != ElementType.None && source.SecondaryElement() != hitElement)
		{
			ApplyElementalEffect(source.SecondaryElement(), damage, finalDamage, sourceMultiplier, source, textPosition);
		}
	}

	/// <summary>
	/// dealtDamage is the post-shield amount from TakeDamage. baseDamage is the unmodified input,
	/// and multiplier is the source-stack multiplier. Several branches change Health directly, so
	/// their extra damage does not pass through the shield, the cap or the kill handling in
	/// TakeDamage.
	/// </summary>
	private void ApplyElementalEffect(ElementType element, long baseDamage, long dealtDamage, float multiplier, Building source, Vector2 textPosition)
	{
		switch (element)
		{
		case ElementType.Fire:
		{
			ActiveElement = ElementType.Fire;
			float burnDuration = 3f;
			// Burn damage is 15% of dealt damage × multiplier × (1 + poison level + armor rating).
			// With 200, 1.2 and 1.5, that is 54. A sized source then scales it by (1 +
			// NatureBonus).
			float burnScale = 1f + ((source == null) ? 0f : source.Stats().PoisonLevel) + ((source == null) ? 0f : source.ArmorRating());
			long burnDamage = Math.Max(1L, (long)(dealtDamage * 0.15 * multiplier * burnScale));
			if (source != null && source.HasSize())
			{
				burnDamage = Math.Max(1L, (long)((double)burnDamage * (1.0 + (double)source.NatureBonus)));
			}
			ApplyBurn(burnDuration, burnDamage, null, int.MinValue);
			// With this skill a second burn of 6 seconds is applied on top of the 3-second one.
			if (SpellKeys.HasSkill(source, StringTable.adj()))
			{
				burnDuration = 6f;
				ApplyBurn(burnDuration, burnDamage, null, int.MinValue);
			}
			UpdateLabels();
			// The floating number leaves out burnScale and NatureBonus, so it can differ from the
			// burn actually applied.
			FloatingTextManager.Show(displayName, '\0', Math.Max(1L, (long)(dealtDamage * 0.15 * multiplier)), textPosition + new Vector2(0f, -40f), Color.MonoGameOrange, true, false, null, false, false, 1.35f, false);
			if (source != null)
			{
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, source.DetectRange(), Color.OrangeRed);
			}
			break;
		}
		case ElementType.Ice:
		{
			ActiveElement = ElementType.Ice;
			float resistDuration = (SpellKeys.HasSkill(source, StringTable.adK()) ? 4f : 2f);
			AddResistance(ArmorReduction(source?.Stacks() ?? 0), resistDuration);
			// Chill stacks grow by one per Ice hit, capped at 999.
			chillStacks = Math.Min(999, chillStacks + 1);
			// Area effects in the Ice, Poison, Radiation and Holy branches share auraTimer.
			// Placing one sets it to 0.5, which blocks the others until it is back at 0 or below.
			if (SpellKeys.HasSkill(source, StringTable.adk()) && auraTimer <= 0f)
			{
				float force = ArmorReduction(source?.Stacks() ?? 0);
				PlaceOnGrid(new BurningArea(Position, 130f, 4f, 0.25f, Color.LightCyan, delegate(Enemy target)
				{
					// The range test reads this enemy's Position each time the delegate runs, so
					// the zone is measured from where this enemy currently is.
					if (!(Vector2.Distance(Position, target.Position) > 130f) && target.IsAlive())
					{
						target.ReduceAttackSpeed(force);
					}
				}, source));
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 130f, Color.LightCyan);
				auraTimer = 0.5f;
			}
			// The 1% roll is only reached with the skill.
			if (SpellKeys.HasSkill(source, StringTable.adL()) && GameSession.GetInstance().random.NextDouble() < 0.01)
			{
				ApplyChill(0f, 1f);
				GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 12, Color.LightCyan);
			}
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 4, Color.Blue);
			UpdateLabels();
			FloatingTextManager.Show(damageLabel, '\0', dealtDamage, textPosition + new Vector2(0f, -40f), Color.LightBlue, true, false, null, false, false, 1.35f, false);
			break;
		}
		case ElementType.Poison:
		{
			ActiveElement = ElementType.Poison;
			// Poison lasts 8 seconds with the skill, otherwise 4. It deals 10% of dealt damage ×
			// (1 + poison level + armor rating), with a minimum of 1.
			float poisonDuration = (SpellKeys.HasSkill(source, StringTable.adl()) ? 8f : 4f);
			float poisonScale = 1f + ((source == null) ? 0f : source.Stats().PoisonLevel) + ((source == null) ? 0f : source.ArmorRating());
			long poisonDamage = Math.Max(1L, (long)((double)dealtDamage * 0.1 * (double)poisonScale));
			ApplyPoison(poisonDuration, poisonDamage);
			// This skill pulls the last-hit tick back by 2, never below 0.
			if (SpellKeys.HasSkill(source, StringTable.adM()) && GetLastHitTick() > 0)
			{
				SetLastHitTick(Math.Max(0L, GetLastHitTick() - 2));
			}
			if (SpellKeys.HasSkill(source, StringTable.adm()))
			{
				ApplySlow(4f, 0L, 30);
			}
			if (SpellKeys.HasSkill(source, StringTable.adN()))
			{
				// Poison spreads to at most 3 other living enemies within 160, each taking half
				// the dealt damage for 3 seconds. Which ones are picked depends on the enemy
				// dictionary's order.
				int spreadCount = 0;
				foreach (Enemy other in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
				{
					if (other != this && other.IsAlive() && !(Vector2.Distance(other.Position, Position) > 160f))
					{
						other.ApplyPoison(3f, Math.Max(1L, dealtDamage / 2));
						if (++spreadCount >= 3)
						{
							break;
						}
					}
				}
			}
			if (SpellKeys.HasSkill(source, StringTable.adn()) && auraTimer <= 0f)
			{
				long slowAmount = Math.Max(1L, dealtDamage / 3);
				PlaceOnGrid(new BurningArea(Position, 120f, 5f, 0.5f, Color.MediumPurple, delegate(Enemy target)
				{
					if (!(Vector2.Distance(Position, target.Position) > 120f) && target.IsAlive())
					{
						target.ApplySlow(3f, slowAmount, 30);
					}
				}, source));
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 120f, Color.MediumPurple, 1.5f);
				auraTimer = 0.5f;
			}
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 4, Color.Green);
			UpdateLabels();
			// The shown number is a flat 10% of dealt damage, without poisonScale.
			FloatingTextManager.Show(iconKey, '\0', Math.Max(1L, (long)((double)dealtDamage * 0.1)), textPosition + new Vector2(0f, -40f), Color.GreenYellow, true, false, null, false, false, 1.35f, false);
			if (source != null)
			{
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, source.DetectRange(), Color.MediumPurple);
			}
			break;
		}
		case ElementType.Lightning:
			ActiveElement = ElementType.Lightning;
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 4, Color.Yellow);
			// The charge text and chill fire only while isCharged is false. Setting it afterwards
			// keeps later Lightning hits from repeating them. The chill grows by 5% per source
			// stack.
			if (source != null && !isCharged)
			{
				FloatingTextManager.Show(source.CurrentIndex + StringTable.adO(), StringTable.ado(), source.GetCenter2() + new Vector2(0f, -70f), Color.Yellow, false, false, null, true, false, 1f, false, 0f);
				ApplyChill(0f, 1f + (float)source.Stacks() * 0.05f);
				isCharged = true;
			}
			if (source != null)
			{
				if (SpellKeys.HasSkill(source, StringTable.adP()))
				{
					// Charge stacks are capped at 10.
					source.ChargeStacks = Math.Min(10, source.ChargeStacks + 1);
					source.Armor = 4f;
				}
				if (SpellKeys.HasSkill(source, StringTable.adp()))
				{
					ApplyChill(0.6f, 1.5f);
					// This extra fifth of dealt damage is taken straight off Health.
					Health = Health - Math.Max(1L, dealtDamage / 5);
				}
				if (SpellKeys.HasSkill(source, StringTable.adQ()) && GetBossType() == BossType.None && GameSession.GetInstance().random.NextDouble() < 0.01)
				{
					ApplyChill(0f, 1.5f);
					GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 18, Color.Yellow, 1.4f);
				}
				if (SpellKeys.HasSkill(source, StringTable.adq()))
				{
					// The chain hits at most 2 other living enemies within 220 for half the dealt
					// damage each, with a minimum of 1, directly on Health.
					int chainCount = 0;
					foreach (Enemy other in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
					{
						if (other != this && other.IsAlive() && !(Vector2.Distance(other.Position, Position) > 220f))
						{
							other.Health = other.Health - Math.Max(1L, dealtDamage / 2);
							GameSession.GetInstance().GetParticleSystem().SpawnTetherParticles(Position, other.Position, Color.Yellow, 0.4f, 2f);
							if (++chainCount >= 2)
							{
								break;
							}
						}
					}
				}
			}
			break;
		case ElementType.None:
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 5, Color.Red);
			break;
		case ElementType.Energy:
			if (source != null)
			{
				// Execute threshold is 0.5 + range stat, plus NatureBonus when sized. At MaxHealth
				// 1000 and a threshold of 0.5, the bonus damage applies below 500 health. That
				// bonus is source.Damage() / 2, using integer division, times multiplier.
				float threshold = 0.5f + source.GetStatRange() + (source.HasSize() ? source.NatureBonus : 0f);
				if ((float)Health < (float)MaxHealth * threshold)
				{
					FloatingTextManager.Show(source.CurrentIndex + StringTable.adR(), StringTable.aX(), textPosition + new Vector2(0f, -70f), Color.Gold, false, false, null, true, false, 1f, false, 0f);
					GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 5, Color.Gold);
					Health = Health - (long)((float)(source.Damage() / 2) * multiplier);
				}
			}
			break;
		case ElementType.Ethereal:
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 5, Color.MediumPurple);
			if (source != null)
			{
				if (SpellKeys.HasSkill(source, StringTable.adr()))
				{
					// With this skill, 15% of dealt damage is passed to the source's
					// ApplyIncomingDamage.
					long drain = Math.Max(1L, (long)((double)dealtDamage * 0.15));
					source.ApplyIncomingDamage(drain);
				}
				if (SpellKeys.HasSkill(source, StringTable.adS()))
				{
					ApplyChill(0.2f, 0.5f);
				}
				if (source.HasSize())
				{
					double roll = GameSession.GetInstance().random.NextDouble();
					float natureBonus = source.NatureBonus;
					// NatureBonus serves as the echo probability. An echo repeats dealt damage, at
					// least 1. The credit is capped at the health held before the echo, since
					// Health + echo is that amount.
					if (roll < (double)natureBonus)
					{
						long echo = Math.Max(1L, dealtDamage);
						Health = Health - echo;
						source.startTick += Math.Min(echo, Math.Max(0L, Health + echo));
						FloatingTextManager.Show(Id.ToString() + StringTable.bZ() + source.CurrentIndex + StringTable.ads(), StringTable.adT() + echo, textPosition + new Vector2(0f, -55f), Color.MediumPurple, true, false, null, false, false, 1.2f, false, 0f);
						GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 6, Color.MediumPurple);
					}
				}
				// MaxHealth / 10 uses integer division, so this fires below 10% of max health.
				if (Health < MaxHealth / 10)
				{
					FloatingTextManager.Show(source.CurrentIndex + StringTable.adt(), StringTable.adU(), textPosition + new Vector2(0f, -70f), Color.LightSkyBlue, false, false, null, true, false, 1f, false, 0f);
					GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 5, Color.LightSkyBlue);
					// ArmorValue only rises when it is at least 5 below Damage2. It then grows by
					// 5 plus stacks, which can carry it past Damage2.
					if (source.ArmorValue() < source.Damage2() && source.Damage2() - source.ArmorValue() >= 5)
					{
						Building building = source;
						building.ArmorValue(building.ArmorValue() + 5 + source.Stacks());
					}
				}
			}
			break;
		case ElementType.Spirit:
			if (source != null)
			{
				if (SpellKeys.HasSkill(source, StringTable.adu()))
				{
					// Each ally in the source's group within 220 of this enemy, excluding the
					// source, gets 10% of dealt damage with a minimum of 2.
					long share = Math.Max(2L, (long)((double)dealtDamage * 0.1));
					foreach (Building ally in GameSession.GetInstance().BuildingsByCell.Values)
					{
						if (ally.HasHealth() && ally.Group == source.Group && ally != source && Vector2.Distance(ally.Position, Position) <= 220f)
						{
							ally.ApplyIncomingDamage(share);
						}
					}
				}
				string message = source.CurrentIndex + StringTable.adV();
				// This amount is based on baseDamage, the raw input, not dealtDamage. The rate is
				// 1% per stack plus speed stat: 10 stacks and 0.05 give 15%, so 1000 base damage
				// gives 150.
				float healRate = (float)source.Stacks() * 0.01f + source.GetStatSpeed();
				long heal = (long)((float)baseDamage * healRate);
				if (heal > 0)
				{
					FloatingTextManager.Show(message, StringTable.bm() + heal + StringTable.hn(), source.GetCenter2() + new Vector2(0f, -70f), Color.LimeGreen, false, false, null, true, false, 1f, false, 0f);
					source.ApplyIncomingDamage(heal);
				}
				if (source.HasSize())
				{
					// groupHeal has a floor of 1, so it still reaches allies within 450 of the
					// source even when heal is 0.
					long groupHeal = Math.Max(1L, (long)((float)heal * source.NatureBonus));
					foreach (Building ally in GameSession.GetInstance().BuildingsByCell.Values)
					{
						if (ally != source && ally.HasHealth() && ally.Group == source.Group && !(Vector2.Distance(ally.Position, source.Position) > 450f))
						{
							ally.ApplyIncomingDamage(groupHeal);
						}
					}
				}
			}
			break;
		case ElementType.Radiation:
			if (source != null)
			{
				// Radiation strength is 1% per source stack, counting at least 1 stack. Its
				// duration is 4 seconds with the skill, otherwise 2.
				float radiationAmount = 0.01f * (float)Math.Max(1, source.Stacks());
				float radiationDuration = (SpellKeys.HasSkill(source, StringTable.adv()) ? 4f : 2f);
				if (SpellKeys.HasSkill(source, StringTable.adW()) && auraTimer <= 0f)
				{
					PlaceOnGrid(new BurningArea(Position, 140f, 5f, 0.5f, Color.LimeGreen, delegate(Enemy target)
					{
						if (!(Vector2.Distance(Position, target.Position) > 140f) && target.IsAlive())
						{
							target.AddResistance(radiationAmount, radiationDuration);
						}
					}, source));
					GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 140f, Color.LimeGreen, 1.2f);
					auraTimer = 0.5f;
				}
				if (SpellKeys.HasSkill(source, StringTable.adw()))
				{
					int falloutCount = 0;
					foreach (Enemy other in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
					{
						if (other != this && other.IsAlive() && !(Vector2.Distance(other.Position, Position) > 180f))
						{
							// Fallout adds the entry straight to the other enemy's Effects list
							// instead of calling AddResistance, and reaches at most 3 enemies
							// within 180.
							other.Effects.Add((radiationAmount, radiationDuration));
							if (++falloutCount >= 3)
							{
								break;
							}
						}
					}
				}
			}
			break;
		case ElementType.Earth:
			ActiveElement = ElementType.Earth;
			if (source != null)
			{
				if (SpellKeys.HasSkill(source, StringTable.adX()))
				{
					ApplyChill(0.1f, 0.4f);
				}
				if (SpellKeys.HasSkill(source, StringTable.adx()) && GameSession.GetInstance().random.NextDouble() < 0.01)
				{
					ApplyChill(0f, 1.5f);
					GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 14, Color.SaddleBrown, 1.2f);
				}
				// Earth keeps a hit counter per source index. Every third hit resets the counter
				// and crushes this enemy.
				if (!earthHitCounts.ContainsKey(source.CurrentIndex))
				{
					earthHitCounts[source.CurrentIndex] = 0;
				}
				earthHitCounts[source.CurrentIndex]++;
				if (earthHitCounts[source.CurrentIndex] >= 3)
				{
					earthHitCounts[source.CurrentIndex] = 0;
					// The crush takes a fraction of current Health: 1% per stack, at most 10%,
					// then × (1 + NatureBonus) when sized. With 5 stacks and 2000 health, that is
					// 100. The damage is at least 1, and Health is clamped at 0.
					float crushRatio = Math.Min((float)source.Stacks() * 0.01f, 0.1f);
					if (source.HasSize())
					{
						crushRatio *= 1f + source.NatureBonus;
					}
					long crushDamage = Math.Max(1L, (long)((float)Health * crushRatio));
					Health = Health - crushDamage;
					if (Health < 0)
					{
						Health = 0L;
					}
					if (Source != null)
					{
						Source.startTick += crushDamage;
					}
					FloatingTextManager.Show(source.CurrentIndex + StringTable.adY(), StringTable.ady() + crushDamage, textPosition + new Vector2(0f, -60f), Color.LightGoldenrodYellow, true, false, null, false, false, 1.35f, false, 0f);
					GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 15, Color.SaddleBrown, 1.5f);
				}
				else
				{
					GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 5, Color.SaddleBrown);
				}
			}
			break;
		case ElementType.Blood:
		{
			ActiveElement = ElementType.Blood;
			// Bleed is half of dealt damage, plus 0.5% of MaxHealth with the skill, then × (1 +
			// poison level + armor rating). The result is passed as the second argument of
			// ApplySlow together with the source's stack count, or 1 when there is no source.
			long bleedDamage = (long)((double)dealtDamage * 0.5);
			if (SpellKeys.HasSkill(source, StringTable.adZ()))
			{
				bleedDamage += Math.Max(1L, (long)((float)MaxHealth * 0.005f));
			}
			float bleedScale = 1f + ((source == null) ? 0f : source.Stats().PoisonLevel) + ((source == null) ? 0f : source.ArmorRating());
			bleedDamage = Math.Max(1L, (long)((double)bleedDamage * (double)bleedScale));
			ApplySlow(4f, bleedDamage, source?.Stacks() ?? 1);
			if (source != null && SpellKeys.HasSkill(source, StringTable.adz()))
			{
				// With this skill, 20% of dealt damage is passed to the source's
				// ApplyIncomingDamage.
				long lifesteal = Math.Max(1L, (long)((double)dealtDamage * 0.2));
				source.ApplyIncomingDamage(lifesteal);
			}
			if (source != null && SpellKeys.HasSkill(source, StringTable.aEA()))
			{
				ApplyChill(0.5f, 4f);
			}
			if (source != null && source.HasSize())
			{
				long pactHeal = Math.Max(1L, (long)((double)dealtDamage * (double)source.NatureBonus));
				source.ApplyIncomingDamage(pactHeal);
			}
			GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 6, Color.DarkRed);
			UpdateLabels();
			FloatingTextManager.Show(bloodLabel, $"{bleedDamage}", textPosition + new Vector2(0f, -40f), Color.PaleVioletRed, true, false, null, false, false, 1.35f, false, 0f);
			if (source != null)
			{
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, source.DetectRange(), Color.DarkRed, 0.8f);
			}
			break;
		}
		case ElementType.Holy:
		{
			ActiveElement = ElementType.Holy;
			// Holy effects need a building source and a living enemy. The ActiveElement assignment
			// still happens either way.
			if (source == null || !IsAlive())
			{
				break;
			}
			if (SpellKeys.HasSkill(source, StringTable.aEa()))
			{
				int cleared = ClearStatuses();
				if (cleared > 0)
				{
					// Smite is 10% of source damage per status cleared, at least 1. Credit is
					// capped at the remaining health. For example, 3 cleared statuses with 500
					// source damage deal 150.
					long smite = Math.Max(1L, (long)((float)source.Damage() * 0.1f * (float)cleared));
					long smiteDealt = Math.Min(smite, Health);
					Health = Health - smite;
					if (source != null)
					{
						source.startTick += smiteDealt;
					}
					FloatingTextManager.Show(Id.ToString() + StringTable.bZ() + source.CurrentIndex + StringTable.aEB(), StringTable.bm() + smiteDealt, textPosition + new Vector2(0f, -82f), Color.Gold, true, false, null, false, false, 1.2f, false, 0f);
					GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 10, Color.Gold, 1.1f);
					if (Health <= 0)
					{
						Health = 0L;
						SpreadStatusDamage();
					}
				}
			}
			if (SpellKeys.HasSkill(source, StringTable.aEb()) && auraTimer <= 0f)
			{
				PlaceOnGrid(new BurningArea(Position, 130f, 5f, 0.25f, Color.Gold, delegate(Enemy target)
				{
					// This zone measures from the source's center, not from this enemy. Because
					// the nested TakeDamage receives a source, its hit element becomes the
					// source's primary element and not Holy.
					if (!(Vector2.Distance(source.GetCenter2(), target.Position) > 130f) && target.IsAlive())
					{
						target.TakeDamage(source.Damage(), ElementType.Holy, source);
					}
				}, source));
				GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 130f, Color.Gold, 1.15f);
				auraTimer = 0.5f;
			}
			break;
		}
		}
	}

	/// <summary>
	/// Each element status listed resists one element at 0.7 and is weak to another at 1.3. Any
	/// other pairing, or a status not listed, gives 1. For example, status B turns 100 Fire damage
	/// into 130 and 100 Ice damage into 70.
	/// </summary>
	private float GetElementMultiplier(ElementType element)
	{
		switch (GetElementStatus())
		{
		case LoreKey.a:
			if (element == ElementType.Fire)
			{
				return 0.7f;
			}
			if (element == ElementType.Poison)
			{
				return 1.3f;
			}
			break;
		case LoreKey.B:
			if (element == ElementType.Ice)
			{
				return 0.7f;
			}
			if (element == ElementType.Fire)
			{
				return 1.3f;
			}
			break;
		case LoreKey.b:
			if (element == ElementType.Poison)
			{
				return 0.7f;
			}
			if (element == ElementType.Lightning)
			{
				return 1.3f;
			}
			break;
		case LoreKey.C:
			if (element == ElementType.Lightning)
			{
				return 0.7f;
			}
			if (element == ElementType.Ice)
			{
				return 1.3f;
			}
			break;
		case LoreKey.c:
			if (element == ElementType.Radiation)
			{
				return 0.7f;
			}
			if (element == ElementType.Energy)
			{
				return 1.3f;
			}
			break;
		case LoreKey.D:
			if (element == ElementType.Energy)
			{
				return 0.7f;
			}
			if (element == ElementType.Fire)
			{
				return 1.3f;
			}
			break;
		case LoreKey.d:
			if (element == ElementType.Ethereal)
			{
				return 0.7f;
			}
			if (element == ElementType.Spirit)
			{
				return 1.3f;
			}
			break;
		case LoreKey.E:
			if (element == ElementType.Spirit)
			{
				return 0.7f;
			}
			if (element == ElementType.Ethereal)
			{
				return 1.3f;
			}
			break;
		case LoreKey.e:
			if (element == ElementType.Earth)
			{
				return 0.7f;
			}
			if (element == ElementType.Lightning)
			{
				return 1.3f;
			}
			break;
		}
		return 1f;
	}

	public bool GetIsBoss()
	{
		return isBoss;
	}

	public void SetIsBoss(bool value)
	{
		isBoss = value;
	}

	public void EnableBoss()
	{
		this.SetIsBoss(value: true);
	}

	/// <summary>
	/// Sets the boss flag and type first, then attaches a boss controller built for that type.
	/// </summary>
	public void InitializeBoss(BossType bossType)
	{
		this.SetIsBoss(value: true);
		SetBossType(bossType);
		SetStatus(new Menus.BossController(this, bossType));
	}

	/// <summary>
	/// Stores the bonus and its timer. markDirty lets callers skip flagging the enemy for update.
	/// </summary>
	public void ApplyStagger(float bonus, float duration, bool markDirty = true)
	{
		Bonus = bonus;
		BonusTimer = duration;
		if (markDirty)
		{
			IsDirty = true;
		}
	}

	/// <summary>
	/// The reduction is clamped to 0..0.99, so TakeDamage's (1 - beamWidth) factor stays at least
	/// 0.01. The angle is floored at 0, and bossHealth is reset so each window tallies only its own
	/// reduced hits.
	/// </summary>
	public void ApplyDamageReduction(float reduction, float angle, float duration)
	{
		beamWidth = MathHelper.Clamp(reduction, 0f, 0.99f);
		beamAngle = Math.Max(0f, angle);
		detonateTimer = duration;
		bossHealth = 0L;
		IsDirty = true;
	}
}
