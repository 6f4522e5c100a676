/*
 * Runs several timed boss attacks and the hazards they leave, each advanced by deltaSeconds
 * against shared static state such as ElapsedTime, the orbs list, PendingBursts, hazards and the
 * cellWeights table. Most update methods compare ElapsedTime with thresholds. They fire one-shot
 * effects on the call where a threshold is first crossed, found by ElapsedTime - deltaSeconds
 * still being below it, and call EndAttack once a final time has passed. cellWeights maps tile
 * cells to remaining seconds: UpdateScorchMarks ticks them down and burns the hero, and IsHazardAt
 * and GetHazardTint read them for drawing. TriggerCataclysm handles the boss's defeat and, unless
 * showLabel is set, hands out rewards through SummonReinforcements.
 */
using System;
using System.Collections.Generic;
using Game;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;

namespace Boss
{
	internal static partial class BossAttacks
	{

		/// <summary>
		/// Ages every marked cell by deltaSeconds and drops the expired ones. It then damages and
		/// burns the hero while they stand on a marked cell, at most once per 0.5 seconds.
		/// </summary>
		private static void UpdateScorchMarks(float deltaSeconds)
		{
			// When nothing is marked, the method returns here, so scorchDamageTimer keeps whatever
			// value it already had.
			if (cellWeights.Count == 0)
			{
				return;
			}
			MainGame game;
			Hero hero;
			float tileSize;
			Point heroCell;
			float remaining;
			double difficulty;

			game = MainGame.Instance();
			// Keys are copied into a reusable buffer first, because values are changed and removed
			// below and the dictionary cannot be changed while it is itself being enumerated.
			cellKeysBuffer.Clear();
			foreach (KeyValuePair<Point, float> entry in cellWeights)
			{
				cellKeysBuffer.Add(entry.Key);
			}
			foreach (Point cell in cellKeysBuffer)
			{
				// Example: a cell with 0.2 s left and deltaSeconds of 0.25 reaches -0.05 and is
				// removed; a cell with 1.0 s left becomes 0.75.
				remaining = cellWeights[cell] - deltaSeconds;
				if (remaining <= 0f)
				{
					cellWeights.Remove(cell);
				}
				else
				{
					cellWeights[cell] = remaining;
				}
			}
			hero = game.Hero;
			if (hero != null && !hero.IsDead())
			{
				tileSize = game.tileMap.TileSize();
				// The anchor is turned into tile indices by dividing by the tile size and
				// truncating toward zero. Example: anchor (130, 70) with tile size 64 gives cell
				// (2, 1). Values between -1 and 0 tiles also map to cell 0.
				heroCell = new Point((int)(hero.AnchorPosition().X / tileSize), (int)(hero.AnchorPosition().Y / tileSize));
				if (cellWeights.ContainsKey(heroCell))
				{
					// The timer counts down only while the hero stays on a marked cell. When it
					// reaches zero, damage is applied and the timer resets to 0.5 seconds.
					scorchDamageTimer -= deltaSeconds;
					if (scorchDamageTimer <= 0f)
					{
						scorchDamageTimer = 0.5f;
						// Both the hit and the burn scale with the profile difficulty. With a
						// multiplier of 1.5 they are 0.45 and 0.15. The burn is applied only if
						// TryDamageTarget reports a hit.
						difficulty = ProfileStore.GetDifficultyMultiplier();
						if (TryDamageTarget(0.3 * difficulty, hero.Position))
						{
							hero.ApplyBurn(ComputeScaledDamage(0.1 * difficulty), 3f);
						}
					}
				}
				else
				{
					// Stepping off the marks zeroes the timer, so the next step onto a mark
					// damages the hero on that same call.
					scorchDamageTimer = 0f;
				}
			}
		}
		/// <summary>
		/// Returns true if any of the four hazard collections still has entries.
		/// </summary>
		public static bool HasActiveHazards()
		{
			return ( PendingBursts.Count > 0 || cellWeights.Count > 0 || cellDensity.Count > 0 || cellHeat.Count > 0 );
		}
		/// <summary>
		/// Cell coordinates are the same tile indices that UpdateScorchMarks derives from the
		/// hero's anchor position.
		/// </summary>
		public static bool IsHazardAt(int x, int y)
		{
			return cellWeights.ContainsKey(new Point(x, y));
		}
		public static Color GetHazardTint(int x, int y)
		{
			float remaining;
			float time;
			float fade;
			float pulse;
			float brightness;
			// For an unmarked cell, TryGetValue leaves remaining at 0, so the tint still comes out
			// in its most faded form instead of failing.
			cellWeights.TryGetValue(new Point(x, y), out remaining);
			time = (float)MainGame.Instance().Elapsed().TotalSeconds;
			// The sine phase mixes time with x and y, so neighbouring cells pulse out of step.
			// Pulse stays between 0.72 and 1.0.
			pulse = 0.86f + 0.14f * MathF.Sin(time * 5f + x * 1.7f + y * 2.3f);
			// Cells with less than PulseScale seconds left scale linearly from SlowFactor + 0.65
			// down to SlowFactor as remaining nears zero; other cells get full strength.
			fade = remaining < PulseScale ? SlowFactor + 0.65f * (remaining / PulseScale) : 1f;
			brightness = pulse * fade;
			// Channels are truncated to ints. Example: a brightness of 0.8 gives (204, 192, 188).
			return new Color((int)(255f * brightness), (int)(240f * brightness), (int)(235f * brightness));
		}

		/// <summary>
		/// Marks the boss defeated, notifies TrialManager, and layers large particle effects with a
		/// camera shake. It shows a banner and a log line chosen by bossKind and destroys every
		/// live bolt. If showLabel is false, it then grants rewards.
		/// </summary>
		private static void TriggerCataclysm()
		{
			// defeated is set before anything else, so it is already true during every call that
			// follows in this method.
			defeated = true;
			Vector2 center;
			Quality kind;
			List<string> messages;
			string text;
			MainGame game = MainGame.Instance();
			TrialManager.OnBossSlain((int)bossKind);
			center = GetBoss().Position;
			ParticleSystem particles = game.Particles();
			// Each particle call is null-conditional. With no particle system, the visuals are
			// skipped and the rest of the sequence still runs.
			particles?.SpawnNovaPulse(center, 1800f, Color.White, 120, 640f, 80, 1.6f);
			particles?.SpawnMeteorShockwave(center, 1400f, MainColor, new Color(90, 30, 15), 1.8f);
			particles?.SpawnShockwaveRing(center, 2200f, AccentColor, FanWidth, 22f);
			particles?.SpawnDivinePillar(center, 100, Color.White, MainColor, 1600f, 240f);
			particles?.SpawnImplosion(center, LargeRadius, 60, LightColor);
			game.Camera?.Shake(24f, 1f);
			kind = bossKind;
			// Any kind not listed falls through to the default boss name. The log text below uses
			// the same mapping.
			switch (kind)
			{
				case Quality.LowAlt:
					text = Localization.LocalizedText.BossNameLowAlt();
					break;
				case Quality.Medium:
					text = Localization.LocalizedText.BossNameMedium();
					break;
				case Quality.MediumAlt:
					text = Localization.LocalizedText.BossNameMediumAlt();
					break;
				case Quality.High:
					text = Localization.LocalizedText.BossNameHigh();
					break;
				case Quality.HighAlt:
					text = Localization.LocalizedText.BossNameHighAlt();
					break;
				case Quality.Ultra:
					text = Localization.LocalizedText.BossNameUltra();
					break;
				default:
					text = Localization.LocalizedText.BossNameDefault();
					break;
			}
			// The banner is placed 600 units above the boss's position.
			FloatingText.Spawn(Localization.LocalizedText.BossDefeatedBanner(), text, center + new Vector2(0f, -600f), new Color(255, 215, 100), false, false, null, false, false, 2.6f, false, 0f);
			messages = game.Messages;
			kind = bossKind;
			switch (kind)
			{
				case Quality.LowAlt:
					text = Localization.LocalizedText.BossLogLowAlt();
					break;
				case Quality.Medium:
					text = Localization.LocalizedText.BossLogMedium();
					break;
				case Quality.MediumAlt:
					text = Localization.LocalizedText.BossLogMediumAlt();
					break;
				case Quality.High:
					text = Localization.LocalizedText.BossLogHigh();
					break;
				case Quality.HighAlt:
					text = Localization.LocalizedText.BossLogHighAlt();
					break;
				case Quality.Ultra:
					text = Localization.LocalizedText.BossLogUltra();
					break;
				default:
					text = Localization.LocalizedText.BossLogDefault();
					break;
			}
			messages.Add(text);
			// A log time of 0 is added together with the message just appended.
			game.LogTimes.Add(0f);
			attackTimer = 0f;
			// Only bolts that still have health get the implosion effect and the damage call. The
			// whole list is cleared afterward in every case.
			foreach (Creature bolt in ActiveBolts)
			{
				if (bolt != null && bolt.HasHealth())
				{
					game.Particles()?.SpawnImplosion(bolt.Position, 160f, 8, LightColor);
					bolt.TakeDamage(2305843009213693951L, global::EvvaBex.ElementType.None, null, true, null, 1f, false, null, false);
				}
			}
			ActiveBolts.Clear();
			if (!showLabel)
			{
				SummonReinforcements(game, center);
			}
		}
		/// <summary>
		/// Grants gold, plus a GODLY item when the player holds fewer than 50 items. It restores
		/// one life point if below the maximum, then announces the reward in the message log and
		/// with a banner and particles.
		/// </summary>
		private static void SummonReinforcements(MainGame game, Vector2 center)
		{
			Color gold;
			int goldAmount;
			string message;
			Item reward;

			gold = new Color(255, 215, 100);
			// Example: at level 4 the gold is 2500 + 1000 = 3500, or 7000 for HighAlt. With a full
			// inventory, 2000 more is added, giving 5500 or 9000.
			goldAmount = 2500 + level * 250;
			if (bossKind == Quality.HighAlt)
			{
				goldAmount *= 2;
			}
			// Only the item branch calls game.StopArena. The full-inventory branch gives gold
			// alone.
			if (game.Player.Items().Count < 50)
			{
				reward = ItemFactory.Create(level, global::EvvaBex.Interfaces.rarity.GODLY, false);
				game.Player.Items().Add(reward);
				game.StopArena();
				message = ($"{Localization.LocalizedText.RewardItemPrefix()}{reward.GetName()}{Localization.LocalizedText.RewardItemGoldPrefix()}{goldAmount}{Localization.LocalizedText.GoldSuffix()}");
			}
			else
			{
				goldAmount += 2000;
				message = ($"{Localization.LocalizedText.RewardGoldPrefix()}{goldAmount}{Localization.LocalizedText.RewardGoldSuffix()}");
			}
			game.Player.Gold += goldAmount;
			// At most one point is restored, and only when current health is below the maximum.
			// The message gets the suffix only in that case.
			if (game.HealthCurrent < game.HealthMax)
			{
				game.HealthCurrent++;
				message += Localization.LocalizedText.LifeRestoredSuffix();
			}
			game.Messages.Add(message);
			game.LogTimes.Add(0f);
			FloatingText.Spawn(Localization.LocalizedText.RewardBannerTitle(), Localization.LocalizedText.RewardBannerSubtitle(), center + new Vector2(0f, -350f), gold, false, false, null, false, false, 2.2f, false, 0f);
			game.Particles()?.SpawnDivinePillar(center, 60, Color.White, gold, LargeRadius, 120f);
			game.Particles()?.SpawnGlowingUpwardParticles(center, 30, gold, 3f);
		}
		/// <summary>
		/// Runs a vanish-and-reappear strike in three stages held in vanishStage. Stage 0 fades the
		/// boss out over HalfwayMark seconds. Stage 1 waits hidden until 1.25 s, then teleports and
		/// strikes. Stage 2 waits until 1.75 s and ends the attack.
		/// </summary>
		private static void UpdateChargePhase(float deltaSeconds)
		{
			MainGame game;
			Hero hero;

			game = MainGame.Instance();
			hero = game.Hero;
			if (vanishStage == 0)
			{
				// Opacity falls linearly with time. Halfway through HalfwayMark it is 0.5, and it
				// reaches 0 at HalfwayMark.
				GetBoss().Opacity = 1f - MathHelper.Clamp(ElapsedTime / HalfwayMark, 0f, 1f);
				// After 0.525 s vanishTarget stops following the hero, so the strike aims at where
				// the hero was at that moment.
				if (ElapsedTime < 0.525f && hero != null && !hero.IsDead())
				{
					vanishTarget = hero.Position;
				}
				// On about half of the calls, a rising particle spawns at a random point within a
				// 280-unit square centred on the boss.
				if (random.Next(2) == 0)
				{
					game.Particles()?.SpawnCustomParticle(GetBoss().Position + new Vector2(((float)random.NextDouble() - 0.5f) * 280f, ((float)random.NextDouble() - 0.5f) * 280f), new Vector2(0f, -80f), 0.5f, seaFoam, 9f, 1f, 0f);
				}
				if (ElapsedTime >= HalfwayMark)
				{
					vanishStage = 1;
					GetBoss().Opacity = 0f;
					PlayVanishEffect(GetBoss().Position);
				}
				return;
			}
			if (vanishStage == 1)
			{
				if (ElapsedTime >= 1.25f)
				{
					vanishStage = 2;
					// The reappearance point is vanishTarget clamped to the arena with a 300
					// margin. The path is reset so the boss does not resume an old route.
					GetBoss().Position = ClampToArena(vanishTarget, 300f);
					GetBoss().ResetPath();
					GetBoss().Opacity = 1f;
					FocusTarget();
					GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationReappear(), 0.45f, false);
					PlayReappearEffect(GetBoss().Position);
					game.Particles()?.SpawnNovaPulse(GetBoss().Position, 520f, mintGreen, 40, ShockwaveRadius, 26, 1f);
					game.Camera?.Shake(10f, SlowFactor);
					// The hit test measures distance to vanishTarget, not to the clamped position
					// where the boss actually appears.
					if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, vanishTarget) < BeamLength && TryDamageTarget(1.3, hero.Position))
					{
						OnHeroHit();
					}
				}
				return;
			}
			if (ElapsedTime >= 1.75f)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Alternates a windup and a dash until dashesRemaining runs out. During the windup,
		/// heading and dashDistance are recomputed on every call, so they are fixed only on the
		/// call where the dash begins (0.4 s of accumulated windup).
		/// </summary>
		private static void UpdateDashPhase(float deltaSeconds)
		{
			MainGame game;
			Hero hero;
			float step;

			game = MainGame.Instance();
			hero = game.Hero;
			if (!isDashing)
			{
				dashWindup += deltaSeconds;
				Vector2 aimPoint = ((hero != null) ? hero.Position : (GetBoss().Position + new Vector2(1f, 0f)));
				Vector2 offset = aimPoint - GetBoss().Position;
				float distance = offset.Length();
				// If the aim point is within 1 unit, the heading falls back to +X instead of
				// dividing by a near-zero length. With no hero, the aim point is already 1 unit to
				// +X.
				heading = ((distance > 1f) ? (offset / distance) : new Vector2(1f, 0f));
				// The dash overshoots the aim point by 500 but stops 220 short of the arena exit
				// along the heading. Example: distance 800 with an exit at 1000 gives min(1300,
				// 780) = 780.
				dashDistance = System.Math.Min(distance + 500f, ComputeArenaExit(GetBoss().Position, heading) - 220f);
				SetFocusOffset(aimPoint);
				if (dashWindup < 0.4f)
				{
					return;
				}
				isDashing = true;
				dashHitApplied = false;
				dashTravelled = 0f;
				dashTrailDistance = 0f;
				GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationDash(), 0.5f, true);
				return;
			}
			step = DashSpeed * deltaSeconds;
			// The last step is trimmed so dashTravelled lands exactly on dashDistance, which the
			// completion check below compares against.
			if (dashTravelled + step > dashDistance)
			{
				step = dashDistance - dashTravelled;
			}
			GetBoss().Position += heading * step;
			dashTravelled += step;
			SetFocusOffset(GetBoss().Position + heading);
			dashTrailDistance += step;
			// One trail particle pair is emitted per 110 units moved. The remainder carries over,
			// so a long step emits several.
			while (dashTrailDistance >= 110f)
			{
				dashTrailDistance -= 110f;
				game.Particles()?.SpawnCustomParticle(GetBoss().Position, Vector2.Zero, 0.4f, seaFoam, 12f, 1f, 0f);
				game.Particles()?.SpawnGlowingExplosionParticles(GetBoss().Position, 2, mintGreen, 0.6f);
			}
			// dashHitApplied allows one contact check per dash, even if TryDamageTarget rejects
			// the hit.
			if (!dashHitApplied && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, GetBoss().Position) < 300f)
			{
				dashHitApplied = true;
				if (TryDamageTarget(0.8, hero.Position))
				{
					OnHeroHit();
					hero.ApplyKnockback(heading, 300f);
					game.Camera?.Shake(8f, 0.25f);
				}
			}
			if (dashTravelled >= dashDistance)
			{
				dashesRemaining--;
				game.Particles()?.SpawnNovaPulse(GetBoss().Position, BeamLength, seaFoam, 18, BeamLength, 12, 0.6f);
				if (dashesRemaining <= 0)
				{
					GetBoss().ActiveSprite()?.StopAnimation();
					EndAttack();
				}
				else
				{
					// Clearing isDashing and dashWindup starts the next windup, which aims at the
					// hero again.
					isDashing = false;
					dashWindup = 0f;
					GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationRecover(), 0.4f, false);
				}
			}
		}

		/// <summary>
		/// spreadIndex persists between calls, so each of the three scheduled times fires once. The
		/// while loop fires every time already passed, so a long frame that crosses two times fires
		/// both, in order.
		/// </summary>
		private static void TriggerScheduledBursts()
		{
			float[] times;

			times = new float[3] { SlowFactor, HalfwayMark, SweepOffset };
			while (spreadIndex < times.Length && ElapsedTime >= times[spreadIndex])
			{
				FireRadialSpread();
				spreadIndex++;
			}
			if (ElapsedTime >= NovaScale)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Fires five orbs in a fan centred on the direction to the hero, spaced 0.17 rad apart,
		/// which puts the offsets from -0.34 to +0.34 rad.
		/// </summary>
		private static void FireRadialSpread()
		{
			Hero hero;
			Vector2 direction;
			float baseAngle;

			hero = MainGame.Instance().Hero;
			direction = ((hero != null) ? hero.Position : (GetBoss().Position + new Vector2(1f, 0f))) - GetBoss().Position;
			// Normalizing a zero vector would give NaN, so a hero standing exactly on the boss
			// falls back to +X.
			if (direction == Vector2.Zero)
			{
				direction = new Vector2(1f, 0f);
			}
			direction.Normalize();
			SetFocusOffset(GetBoss().Position + direction);
			baseAngle = MathF.Atan2(direction.Y, direction.X);
			for (int index = 0; index < 5; index++)
			{
				float angle = baseAngle + (index - 2) * 0.17f;
				Vector2 orbDirection = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
				// For orbs, End holds a velocity (direction times speed), not a point:
				// UpdateSpikeParticles adds End * deltaSeconds to Start. Width counts down as the
				// remaining lifetime in seconds.
				orbs.Add(new Streak
				{
					Start = GetBoss().Position + orbDirection * ProjectileOffset,
					End = orbDirection * LungeDistance,
					Width = 3f
				});
			}
			MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(GetBoss().Position + direction * ProjectileOffset, 6, mintGreen, 0.8f);
		}
		private static void UpdateSpikeParticles(float deltaSeconds)
		{
			MainGame game;
			Hero hero;
			Streak orb;

			if (orbs.Count == 0)
			{
				return;
			}
			game = MainGame.Instance();
			hero = game.Hero;
			// The loop runs backward so that RemoveAt does not shift entries that are still to be
			// visited.
			for (int index = orbs.Count - 1; index >= 0; index--)
			{
				orb = orbs[index];
				orb.Start += orb.End * deltaSeconds;
				orb.Width -= deltaSeconds;
				if (random.Next(3) == 0)
				{
					game.Particles()?.SpawnCustomParticle(orb.Start, Vector2.Zero, 0.3f, mintGreen, 6f, 1f, 0f);
				}
				// An orb is removed when its Width runs out, when it moves farther than Zoom()
				// from Origin2(), or when it touches the hero. Each surviving orb is written back
				// at the end of the loop.
				bool remove = orb.Width <= 0f;
				if (!remove && game.tileMap != null && game.tileMap.Zoom() > 0f)
				{
					remove = Vector2.Distance(orb.Start, game.tileMap.Origin2()) > game.tileMap.Zoom();
				}
				// Touching the hero removes the orb even if TryDamageTarget does not report a hit.
				if (!remove && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, orb.Start) < OrbHitRadius)
				{
					remove = true;
					if (TryDamageTarget(0.5, hero.Position))
					{
						OnHeroHit();
					}
				}
				if (remove)
				{
					orbs.RemoveAt(index);
					continue;
				}
				orbs[index] = orb;
			}
		}

		/// <summary>
		/// Fires once, guarded by spiralFired, after 0.45 s. It adds effects, three PendingBursts
		/// whose Age is 0, -SafeRadius and -2*SafeRadius, and a ring of 12 orbs spaced 30 degrees
		/// apart moving at 760. The attack ends at NovaScale.
		/// </summary>
		private static void StartSpiralBarrage()
		{
			MainGame game;
			Vector2 center;

			game = MainGame.Instance();
			if (!spiralFired && ElapsedTime >= 0.45f)
			{
				spiralFired = true;
				center = GetBoss().Position;
				ParticleSystem particles = game.Particles();
				particles?.SpawnNovaPulse(center, LargeRadius, seaFoam, 70, 520f, 50, 1.3f);
				particles?.SpawnShockwaveRing(center, 1000f, mintGreen, 0.8f, 14f);
				particles?.SpawnGlowingUpwardParticles(center, 26, seaFoam, 3f);
				game.Camera?.Shake(14f, 0.5f);
				for (int index = 0; index < 3; index++)
				{
					PendingBursts.Add(new Drop
					{
						Position = center,
						Age = -index * SafeRadius,
						Speed = 2300f
					});
				}
				for (int index = 0; index < 12; index++)
				{
					float angle = MathF.PI * 2f * index / 12f;
					Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					orbs.Add(new Streak
					{
						Start = center + direction * ProjectileOffset,
						End = direction * 760f,
						Width = 3f
					});
				}
				leapCooldown = 0f;
			}
			if (ElapsedTime >= NovaScale)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Lays out four parallel lines at a random angle, spaced ImplosionRadius apart across the
		/// direction and centred on center. Each runs from 150 units inside the arena exit behind
		/// to 150 units inside the exit ahead.
		/// </summary>
		private static void BuildLaserLines(Vector2 center)
		{
			float angle;
			Vector2 direction;
			Vector2 side;

			MainGame.Instance().tileMap.Origin2();
			angle = (float)random.NextDouble() * (2f * MathF.PI);
			direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
			side = new Vector2(0f - direction.Y, direction.X);
			laserCount = 4;
			for (int index = 0; index < laserCount; index++)
			{
				// Line offsets are -1.5, -0.5, 0.5 and 1.5 times ImplosionRadius.
				Vector2 laserCenter = center + side * ((index - (laserCount - 1) / 2f) * ImplosionRadius);
				float backReach = ComputeArenaExit(laserCenter, -direction);
				float frontReach = ComputeArenaExit(laserCenter, direction);
				// cornerPoints holds each line's start and cornerVelocities its end point.
				// cornerAngles is reset to 0 as the line's progress fraction, and cornerFlags as
				// its hit flag. Max(0, ...) keeps an end from passing the line's centre when the
				// exit is closer than 150.
				cornerPoints[index] = laserCenter - direction * System.Math.Max(0f, backReach - 150f);
				cornerVelocities[index] = laserCenter + direction * System.Math.Max(0f, frontReach - 150f);
				cornerAngles[index] = 0f;
				cornerFlags[index] = false;
			}
		}
		/// <summary>
		/// After FanWidth seconds, each line's tip travels from start to end at LaserSpeed, with
		/// each line starting 0.12 s after the one before. The tip emits particles and can hit the
		/// hero once per line.
		/// </summary>
		private static void UpdateLaserLines(float deltaSeconds)
		{
			float length;
			MainGame game;
			Hero hero;
			bool anyActive;
			float travelTime;
			float previousProgress;
			float progress;
			Vector2 tip;

			if (ElapsedTime < FanWidth)
			{
				return;
			}
			game = MainGame.Instance();
			hero = game.Hero;
			anyActive = false;
			for (int index = 0; index < laserCount; index++)
			{
				if (!(cornerAngles[index] >= 1f))
				{
					length = Vector2.Distance(cornerPoints[index], cornerVelocities[index]);
					// A line shorter than 1 unit is marked complete at once and does not keep the
					// attack running.
					if (length < 1f)
					{
						cornerAngles[index] = 1f;
						continue;
					}
					// anyActive is set before the stagger check, so a line that has not started
					// yet still keeps the attack alive.
					anyActive = true;
					travelTime = ElapsedTime - FanWidth - index * 0.12f;
					if (travelTime < 0f)
					{
						continue;
					}
					previousProgress = cornerAngles[index];
					// Progress is the distance covered divided by the line's length. Example:
					// travelTime 0.5, LaserSpeed 2000 and length 1600 gives min(1, 0.625) = 0.625.
					cornerAngles[index] = System.Math.Min(1f, travelTime * LaserSpeed / length);
					progress = cornerAngles[index];
					tip = Vector2.Lerp(cornerPoints[index], cornerVelocities[index], progress);
					if (progress > previousProgress)
					{
						game.Particles()?.SpawnCustomParticle(tip, Vector2.Zero, SlowFactor, seaFoam, 11f, 1f, 0f);
						if (random.Next(2) == 0)
						{
							game.Particles()?.SpawnGlowingExplosionParticles(tip, 1, mintGreen, 0.5f);
						}
					}
					if (!cornerFlags[index] && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, tip) < ProjectileOffset)
					{
						cornerFlags[index] = true;
						if (TryDamageTarget(0.9, hero.Position))
						{
							OnHeroHit();
						}
					}
				}
			}
			// A line that reaches 1 during this call still counted as active, so EndAttack happens
			// on a later call once all lines start at 1 and NovaScale has passed.
			if (!anyActive && ElapsedTime >= NovaScale)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// The attack lasts one second. The boss stays at dashStart until 0.2 s, flies along a sine
		/// arc to dashEnd between 0.2 and 0.8 s, then lands.
		/// </summary>
		private static void UpdateLeapSlam()
		{
			float progress;
			MainGame game;
			Hero hero;
			Vector2 impact;

			game = MainGame.Instance();
			progress = ElapsedTime / 1f;
			// Example: progress 0.5 gives flight 0.5, the middle of the path, where FallHeight
			// peaks at ShockwaveRadius.
			float flight = MathHelper.Clamp((progress - 0.2f) / 0.6f, 0f, 1f);
			GetBoss().Position = Vector2.Lerp(dashStart, dashEnd, flight);
			GetBoss().FallHeight = MathF.Sin(flight * MathF.PI) * ShockwaveRadius;
			SetFocusOffset(dashEnd);
			// leapLanded makes the landing effects and the hit check run only once per leap.
			if (!leapLanded && flight >= 1f)
			{
				leapLanded = true;
				GetBoss().FallHeight = 0f;
				impact = GetBoss().Position;
				ParticleSystem particles = game.Particles();
				particles?.SpawnShockwaveRing(impact, 800f, mintGreen, HalfwayMark, 12f);
				particles?.SpawnNovaPulse(impact, 700f, seaFoam, 50, 480f, 36, FanWidth);
				particles?.SpawnGlowingUpwardParticles(impact, 18, mintGreen, 2.4f);
				game.Camera?.Shake(16f, 0.5f);
				hero = game.Hero;
				if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, impact) < SafeRadius && TryDamageTarget(1.5, hero.Position))
				{
					OnHeroHit();
					// On a hit, DrainHeal is also called with the scaled damage at the hero's
					// position.
					DrainHeal(ComputeScaledDamage(1.5), hero.Position);
				}
			}
			if (progress >= 1f)
			{
				EndAttack();
			}
		}

		/// <summary>
		/// Aims at the hero until PulseScale seconds, then breathes until 2.6 s. The breath fires
		/// projectile volleys, marks cells along a growing line, and checks a damage cone.
		/// </summary>
		private static void UpdateFrostBreath(float deltaSeconds)
		{
			MainGame game;
			Hero hero;
			Vector2 toHero;
			float spread;
			float baseAngle;
			float reach;
			float distance;

			game = MainGame.Instance();
			hero = game.Hero;
			if (ElapsedTime < PulseScale)
			{
				if (hero != null && !hero.IsDead())
				{
					toHero = hero.Position - GetBoss().Position;
					if (toHero != Vector2.Zero)
					{
						toHero.Normalize();
						breathDirection = toHero;
					}
				}
				// If the hero is missing or exactly on the boss, the previous breathDirection is
				// kept.
				SetFocusOffset(GetBoss().Position + breathDirection);
				return;
			}
			// This is true only on the first call after PulseScale is crossed, so the opening
			// effects and the breathReach reset happen once.
			if (ElapsedTime - deltaSeconds < PulseScale)
			{
				GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationBreath(), 1.7f, false);
				game.Particles()?.SpawnSnowflakeBurst(GetBoss().Position + breathDirection * 450f, HitRadius, FlashColor, 6);
				game.Camera?.Shake(8f, 0.4f);
				breathReach = 400f;
			}
			breathVolleyTimer -= deltaSeconds;
			// Two projectiles are fired per 0.12 s interval, and the loop catches up on long
			// frames. breathVolleyTimer is not reset in this method.
			while (breathVolleyTimer <= 0f)
			{
				breathVolleyTimer += 0.12f;
				for (int index = 0; index < 2; index++)
				{
					// The spread is uniform within ±0.5 * OrbitUnlockTime radians of the breath
					// direction.
					spread = ((float)random.NextDouble() * 2f - 1f) * 0.5f * OrbitUnlockTime;
					baseAngle = MathF.Atan2(breathDirection.Y, breathDirection.X);
					Vector2 direction = new Vector2(MathF.Cos(baseAngle + spread), MathF.Sin(baseAngle + spread));
					BossProjectiles.Spawn(GetBoss().Position + direction * ShockwaveRadius, direction, LungeDistance, ScreenOverlay.ProjectileSide.Enemy, ComputeScaledDamage(0.4), 2.4210527f, 26f, 0, 0, 0f, 0f, false);
				}
			}
			// Reach grows by 1400 units per second up to 2300. Cells are marked every 150 units
			// from the previous reach to the new one, each with 4.5.
			reach = System.Math.Min(2300f, breathReach + 1400f * deltaSeconds);
			for (float step = breathReach; step < reach; step += 150f)
			{
				MarkCellAt(GetBoss().Position + breathDirection * step, 4.5f);
			}
			breathReach = reach;
			breathDamageTimer -= deltaSeconds;
			if (breathDamageTimer <= 0f && hero != null && !hero.IsDead())
			{
				breathDamageTimer = SlowFactor;
				distance = (hero.Position - GetBoss().Position).Length();
				// In the cone check, the angle between the breath direction and the direction to
				// the hero must be under 0.5 rad. The dot product is clamped before Acos so that
				// rounding cannot produce NaN.
				if (distance > 1f && distance < 2300f && MathF.Acos(MathHelper.Clamp(Vector2.Dot((hero.Position - GetBoss().Position) / distance, breathDirection), -1f, 1f)) < 0.5f && TryDamageTarget(0.45, hero.Position))
				{
					hero.ApplyShock(ComputeScaledDamage(0.12), 3f);
					hero.ApplySlow(0.5f, NovaScale);
				}
			}
			if (ElapsedTime >= 2.6f)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Adds eight locked hazards at random points inside a disc of radius Zoom() * PulseScale
		/// around the arena centre, then two more around target.
		/// </summary>
		private static void SpawnIceZones(Vector2 target)
		{
			DungeonMap map;
			Vector2 arenaCenter;
			float arenaRadius;
			Spark zone;

			map = MainGame.Instance().tileMap;
			arenaCenter = map.Origin2();
			arenaRadius = map.Zoom() * PulseScale;
			for (int index = 0; index < 8; index++)
			{
				float angle = (float)random.NextDouble() * 6.2831855f;
				// Taking the square root of a uniform value spreads points evenly over the disc's
				// area instead of bunching them at the centre.
				float radius = MathF.Sqrt((float)random.NextDouble()) * arenaRadius;
				var zones = hazards;
				zone = default(Spark);
				zone.Position = arenaCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
				// Lifetimes are staggered by 0.22 s per zone, from FanWidth upward.
				zone.Life = FanWidth + index * 0.22f;
				zone.IsLocked = true;
				zones.Add(zone);
			}
			for (int index = 0; index < 2; index++)
			{
				float angle = (float)random.NextDouble() * 6.2831855f;
				var zones = hazards;
				zone = default(Spark);
				// The two zones near target sit 120 and 120 + ProjectileOffset away from it, in
				// random directions.
				zone.Position = target + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (120f + index * ProjectileOffset);
				zone.Life = ArcSpread + index * SlowFactor;
				zone.IsLocked = true;
				zones.Add(zone);
			}
		}

		/// <summary>
		/// healPoint follows the hero until 0.63 s. The strike lands once, on the call that crosses
		/// SweepOffset, and the attack ends at about 1.35 s.
		/// </summary>
		private static void UpdateFrozenStrike(float deltaSeconds)
		{
			MainGame game;
			Hero hero;

			game = MainGame.Instance();
			hero = game.Hero;
			if (ElapsedTime < 0.63f && hero != null && !hero.IsDead())
			{
				healPoint = hero.Position;
			}
			if (ElapsedTime < SweepOffset)
			{
				SetFocusOffset(healPoint);
				return;
			}
			if (ElapsedTime - deltaSeconds < SweepOffset)
			{
				ParticleSystem particles = game.Particles();
				particles?.SpawnImplosion(healPoint, ShockwaveRadius, 26, FlashColor);
				particles?.SpawnShockwaveRing(healPoint, ShockwaveRadius, Color.White, 0.5f, 10f);
				particles?.SpawnFrostShards(healPoint, 24, Color.LightCyan);
				MarkDisc(healPoint, 2, 7f);
				// A hit within 300 units of healPoint cages the hero for 1.3 and applies a shock.
				if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, healPoint) < 300f && TryDamageTarget(0.8, hero.Position))
				{
					hero.ApplyCrystalCage(1.3f);
					hero.ApplyShock(ComputeScaledDamage(0.1), 3f);
				}
			}
			if (ElapsedTime >= 1.3499999f)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// StageIndex is both the cursor into the three times and the wave number passed to
		/// SpawnFrostWave. The while loop fires every wave already due.
		/// </summary>
		private static void TriggerFrostWaves()
		{
			float[] times;

			times = new float[3] { 0.4f, 0.8f, ArcSpread };

			while (StageIndex < times.Length && ElapsedTime >= times[StageIndex])
			{
				SpawnFrostWave(StageIndex);
				StageIndex++;
			}
			if (ElapsedTime >= NovaScale)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Sends 26 evenly spaced projectiles around the boss, skipping those whose angle is within
		/// gapWidth of a random gap angle. Later waves get a wider gap and more speed (480, 550,
		/// 620).
		/// </summary>
		private static void SpawnFrostWave(int wave)
		{
			MainGame game;
			Vector2 center;
			float gapAngle;
			float gapWidth;
			float speed;
			long damage;

			game = MainGame.Instance();
			center = GetBoss().Position;
			gapAngle = (float)random.NextDouble() * 6.2831855f;
			gapWidth = 0.34f + wave * 0.04f;
			speed = 480f + wave * 70f;
			damage = ComputeScaledDamage(0.6);
			for (int index = 0; index < 26; index++)
			{
				float angle = 6.2831855f * index / 26f;
				// Example: wave 2 has gapWidth 0.42 rad. With a spacing of about 0.242 rad, three
				// or four projectiles fall inside the gap.
				if (!(System.Math.Abs(MathHelper.WrapAngle(angle - gapAngle)) < gapWidth))
				{
					Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					// The final argument is true for indices 0, 9 and 18, if they are not skipped.
					BossProjectiles.Spawn(center + direction * ProjectileOffset, direction, speed, ScreenOverlay.ProjectileSide.Enemy, damage, 5f, 24f, 0, 0, 0f, 0f, index % 9 == 0);
				}
			}
			game.Particles()?.SpawnNovaPulse(center, 700f, FlashColor, 50, 480f, 30, 1f);
			game.Particles()?.SpawnSnowflakeBurst(center, ShockwaveRadius, Color.LightCyan, 6);
			game.Camera?.Shake(6f, 0.25f);
		}
		/// <summary>
		/// Waits until ShockThreshold. On the crossing call it adds effects and two hidden bursts
		/// with Age 0 and -ShockwaveRadius, then ends once SweepOffset is reached.
		/// </summary>
		private static void UpdateMeteorPhase(float deltaSeconds)
		{
			if (ElapsedTime < ShockThreshold)
			{
				return;
			}

			if (ElapsedTime - deltaSeconds < ShockThreshold)
			{
				MainGame game;
				game = MainGame.Instance();
				game.Particles()?.SpawnNovaPulse(GetBoss().Position, 800f, FlashColor, 60, 500f, 40, ArcSpread);
				game.Particles()?.SpawnSnowflakeBurst(GetBoss().Position, 600f, Color.LightCyan, 6);
				game.Camera?.Shake(12f, 0.5f);

				for (int index = 0; index < 2; index++)
				{
					Vector2 center = GetBoss().Position;
					Drop ring = new Drop
					{
						Position = center,
						Age = -index * ShockwaveRadius,
						Speed = ChargeLifetime,
						IsHidden = true
					};
					PendingBursts.Add(ring);
				}
			}

			if (ElapsedTime >= SweepOffset)
			{
				EndAttack();
			}

		}

		/// <summary>
		/// Spans SummonDelay seconds. The flight fraction runs from 0 at progress 0.3 to 1 at 0.85,
		/// moving the boss from startPoint to LastAnchor with an arc up to 560.
		/// </summary>
		private static void UpdateMeteorFall()
		{
			MainGame game;
			float progress;
			float flight;
			ParticleSystem particles;

			game = MainGame.Instance();
			progress = ElapsedTime / SummonDelay;
			flight = MathHelper.Clamp((progress - 0.3f) / 0.55f, 0f, 1f);
			GetBoss().Position = Vector2.Lerp(startPoint, LastAnchor, flight);
			GetBoss().FallHeight = MathF.Sin(flight * MathF.PI) * 560f;
			SetFocusOffset(LastAnchor);
			// The leap animation is requested on every call whose progress falls in [0.3, 0.36).
			if (progress >= 0.3f && progress - 0.3f < 0.06f)
			{
				GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationLeap(), 0.7975f, true);
			}
			// BurstFired makes the impact effects, the cell marks, the two hidden bursts and the
			// hit check run once.
			if (!BurstFired && flight >= 1f)
			{
				BurstFired = true;
				GetBoss().FallHeight = 0f;
				Vector2 impact = GetBoss().Position;
				particles = game.Particles();
				GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationLand(), 0.4f, false);
				particles?.SpawnMeteorShockwave(impact, 1000f, FlashColor, new Color(30, 60, 110), 1.7f);
				particles?.SpawnNovaPulse(impact, LargeRadius, Color.White, 80, 540f, 50, 1.3f);
				particles?.SpawnFrostShards(impact, 32, Color.LightCyan);
				game.Camera?.Shake(22f, ShockThreshold);
				MarkDisc(impact, 3, 8f);
				for (int index = 0; index < 2; index++)
				{
					PendingBursts.Add(new Drop
					{
						Position = impact,
						Age = -index * ShockwaveRadius,
						Speed = 2000f,
						IsHidden = true
					});
				}
				Hero hero = game.Hero;
				if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, impact) < ShockwaveRadius && TryDamageTarget(1.4, hero.Position))
				{
					hero.ApplyShock(ComputeScaledDamage(0.15), 3f);
					hero.ApplySlow(0.6f, 2.5f);
				}
			}
			if (progress >= 1f)
			{
				EndAttack();
			}
		}
		/// <summary>
		/// Fills the arena with parallel lanes of hazards at a random orientation: four lanes, or
		/// five in phase two, across a radius of 0.95 * Zoom().
		/// </summary>
		private static void SpawnStormHazards()
		{
			DungeonMap map;
			Vector2 arenaCenter;
			float arenaRadius;
			float angle;
			Vector2 across;
			Vector2 along;
			int laneCount;
			int lane;

			map = MainGame.Instance().tileMap;
			arenaCenter = map.Origin2();
			arenaRadius = map.Zoom() * 0.95f;
			angle = (float)random.NextDouble() * 6.2831855f;
			across = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
			along = new Vector2(0f - across.Y, across.X);
			laneCount = (IsPhaseTwo ? 5 : 4);
			for (lane = 0; lane < laneCount; lane++)
			{
				// Lane centres sit in the middle of equal slices. Example: radius 1000 with four
				// lanes gives offsets -750, -250, 250 and 750.
				float laneOffset = 0f - arenaRadius + (lane + 0.5f) * (2f * arenaRadius / laneCount);
				for (float step = 0f - arenaRadius; step <= arenaRadius; step += SafeRadius)
				{
					Vector2 point = arenaCenter + across * laneOffset + along * step;
					// Points are placed every SafeRadius along the lane, and only points inside
					// the circle are kept.
					if (!(Vector2.Distance(point, arenaCenter) > arenaRadius))
					{
						// Lane lifetimes are staggered by 0.6 s per lane from FanWidth.
						hazards.Add(new Spark
						{
							Position = point,
							Life = FanWidth + lane * 0.6f
						});
					}
				}
			}
		}
		/// <summary>
		/// Works like UpdateDashPhase: a 0.8 s windup aims the charge at the hero, then the boss
		/// moves at ChargeLifetime per second. This repeats until chargesRemaining runs out.
		/// </summary>
		private static void UpdateSweepCharge(float deltaSeconds)
		{
			MainGame game;
			Hero hero;
			float step;

			game = MainGame.Instance();
			hero = game.Hero;

			if (!isCharging)
			{
				chargeWindup += deltaSeconds;
				Vector2 aimPoint = ((hero != null) ? hero.Position : (GetBoss().Position + new Vector2(1f, 0f)));
				Vector2 offset = aimPoint - GetBoss().Position;
				float distance = offset.Length();
				// gravity holds the charge direction in this method. It falls back to +X when the
				// hero is within 1 unit.
				gravity = ((distance > 1f) ? (offset / distance) : new Vector2(1f, 0f));
				// The charge overshoots the aim point by 600 and stops ProjectileOffset short of
				// the arena exit.
				chargeDistance = System.Math.Min(distance + 600f, ComputeArenaExit(GetBoss().Position, gravity) - ProjectileOffset);
				SetFocusOffset(aimPoint);
				if (chargeWindup < 0.8f)
				{
					return;
				}
				isCharging = true;
				chargeHitApplied = false;
				chargeTravelled = 0f;
				chargeTrailDistance = 0f;
				GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationDash(), 0.6f, true);
				game.Camera?.Shake(6f, 0.25f);
				return;
			}
			step = ChargeLifetime * deltaSeconds;
			if (chargeTravelled + step > chargeDistance)
			{
				step = chargeDistance - chargeTravelled;
			}
			GetBoss().Position += gravity * step;
			chargeTravelled += step;
			SetFocusOffset(GetBoss().Position + gravity);
			chargeTrailDistance += step;
			// For every 240 units travelled, a puff is added to PendingWaves with Radius 2.4 and
			// Opacity 0. The remainder carries over.
			while (chargeTrailDistance >= 240f)
			{
				chargeTrailDistance -= 240f;
				PendingWaves.Add(new Puff
				{
					Position = GetBoss().Position,
					Radius = 2.4f,
					Opacity = 0f
				});
				game.Particles()?.SpawnGlowingExplosionParticles(GetBoss().Position, 3, MainColor, 0.8f);
			}
			// chargeHitApplied allows one contact check per charge within 400 units. A hit adds
			// knockback, burn and a camera shake.
			if (!chargeHitApplied && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, GetBoss().Position) < 400f)
			{
				chargeHitApplied = true;
				if (TryDamageTarget(1.2, hero.Position))
				{
					hero.ApplyKnockback(gravity, 450f);
					hero.ApplyBurn(ComputeScaledDamage(0.12), 3f);
					game.Camera?.Shake(12f, 0.4f);
				}
			}
			if (chargeTravelled >= chargeDistance)
			{
				chargesRemaining--;
				game.Particles()?.SpawnNovaPulse(GetBoss().Position, ImplosionRadius, MainColor, 24, 400f, 16, 0.8f);
				if (chargesRemaining <= 0)
				{
					GetBoss().ActiveSprite()?.StopAnimation();
					EndAttack();
				}
				else
				{
					// Clearing isCharging and chargeWindup starts a new windup, which aims at the
					// hero again.
					isCharging = false;
					chargeWindup = 0f;
					GetBoss().ActiveSprite()?.PlayAnimation(Localization.LocalizedText.AnimationCharge(), 0.8f, false);
				}
			}
		}

	}
}
