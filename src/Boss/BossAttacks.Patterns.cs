/*
 * Starts and advances the boss's attack patterns. BeginAttack picks the aim point (the hero, or
 * the boss itself when there is no hero), then sets up the pattern named by currentPattern: its
 * timers, cast bar, banner and the static fields its updater reads later. UpdateAttack runs every
 * frame and sends control to that pattern's updater, which reads ElapsedTime and calls EndAttack
 * when the pattern is done. Three shared lists can outlive a single attack: PendingBursts holds
 * expanding rings, hazards holds falling meteors and PendingWaves holds trail spots.
 * UpdateShockwaves, UpdateMeteors and UpdateSpikes advance them, and SampleShockwaveDamage reads
 * the rings to give a value per tile.
 */
using Gameplay;
using Gameplay.Ui;
using Game;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Runtime.CompilerServices;

namespace Boss
{
	internal static partial class BossAttacks
	{
		/// <summary>
		/// Sets up the pattern in currentPattern. Each case sets the fields its updater in
		/// UpdateAttack reads, so this must run before the first UpdateAttack of an attack.
		/// </summary>
		private static void BeginAttack()
		{
			MainGame game = MainGame.Instance();
			// With no hero the aim point is the boss's own position, so any direction built from
			// it can be zero. The Ice and Ember cases guard against that.
			Vector2 vector = game.Hero?.Position ?? GetBoss().Position;
			FocusTarget();
			// MapleDark changes to Cactus when there is no hero or the aim point is farther than
			// LargeRadius. The check runs before the switch, so the setup that runs is the Cactus
			// one.
			if (currentPattern == Tile.MapleDark && (game.Hero == null || Vector2.Distance(vector, GetBoss().Position) > LargeRadius))
			{
				currentPattern = Tile.Cactus;
			}
			switch (currentPattern)
			{
				case Tile.Grass:
				{
					// UpdateLeapImpact measures its progress against 1.55 seconds, the same length
					// as this cast bar.
					GetBoss().AttackTimer = 1.9499999f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastLeap(), 1.55f, false);
					startPoint = GetBoss().Position;
					// The landing point is the aim point passed through ClampToArena with 400.
					// UpdateLeapImpact moves the boss from startPoint to this point.
					LastAnchor = ClampToArena(vector, 400f);
					BurstFired = false;
					ShowBanner(LocalizedText.BannerLeap(), MainColor);
					break;
				}
				case Tile.GrassDark:
				{
					GetBoss().AttackTimer = ArcSpread;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastChannel(), ArcSpread, false);
					SpawnMeteorBarrage(vector);
					ShowBanner(LocalizedText.BannerMeteorBarrage(), AccentColor);
					break;
				}
				case Tile.Dirt:
				{
					GetBoss().AttackTimer = 5.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastSweepingRays(), ChargeTime, true);
					// This is the random starting angle, in radians from 0 up to 2π, of the three
					// rotating rays in UpdateSweepingRays.
					OrbitAngle = (float)random.NextDouble() * 6.2831855f;
					// A coin flip picks the direction of rotation, and OrbitUnlockTime sets the
					// size of the speed.
					OrbitSpeed = (float)(random.Next(2) == 0 ? 1 : -1) * OrbitUnlockTime;
					OrbitShotTimer = 0f;
					ShowBanner(LocalizedText.BannerSweepingRays(), LightColor);
					break;
				}
				case Tile.DirtDark:
				{
					// The dash ends itself: UpdateDashCharge calls EndAttack once chargeProgress
					// reaches chargeDistance. These resets have to happen here because the same
					// fields keep their values from the previous dash.
					GetBoss().AttackTimer = 99f;
					playerPushed = false;
					chargeStarted = false;
					chargeProgress = 0f;
					waveTimer = 0f;
					ShowBanner(LocalizedText.BannerDashCharge(), MainColor);
					break;
				}
				case Tile.Clay:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastChannel(), NovaScale, false);
					// StageIndex goes back to 0 so that TriggerStagedBursts fires its three stages
					// again from the first one.
					StageIndex = 0;
					ShowBanner(LocalizedText.BannerRadialBursts(), LightColor);
					break;
				}
				case Tile.ClayDark:
				{
					GetBoss().AttackTimer = 1.25f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastPillarRing(), 1.25f, false);
					arenaCenter = GetBoss().Position;
					accumulator = 300f;
					ringClosed = false;
					// There are five pillar angles, 2π/5 apart, starting from a random base angle,
					// and each one is shifted by up to ±0.2 rad. For example, a base of 0 puts
					// pillar 1 between about 1.057 and 1.457 rad.
					float num = (float)random.NextDouble() * 6.2831855f;
					for (int i = 0; i < 5; i++)
					{
						rowOffsets[i] = num + 6.2831855f * (float)i / 5f + ((float)random.NextDouble() - 0.5f) * 0.4f;
						rowScales[i] = 300f;
					}
					ShowBanner(LocalizedText.BannerPillarRing(), MainColor);
					break;
				}
				case Tile.Ice:
				{
					GetBoss().AttackTimer = 2.8f;
					aimTimer = 0f;
					aimTravel = 0f;
					aimCooldown = 0f;
					// The aim starts along the line from the boss to the aim point. A zero vector
					// is replaced by (1,0) before Normalize, because normalizing a zero vector
					// gives NaN components.
					aimDirection = vector - GetBoss().Position;
					if (aimDirection == Vector2.Zero)
					{
						aimDirection = new Vector2(1f, 0f);
					}
					aimDirection.Normalize();
					ShowBanner(LocalizedText.BannerSeekerCharge(), MainColor);
					break;
				}
				case Tile.IceDark:
				{
					GetBoss().AttackTimer = ArcSpread;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), ArcSpread, false);
					QueueHazardZones(vector);
					ShowBanner(LocalizedText.BannerHazardZones(), AccentColor);
					break;
				}
				case Tile.Snow:
				{
					GetBoss().AttackTimer = 99f;
					beamTint = Tint.Plain;
					diveElapsed = 0f;
					// The phase shift starts with 16 pulses left to run.
					remainingPulses = 16;
					pulseTimer = 0f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastPhaseShift(), 0.8f, false);
					ShowBanner(LocalizedText.BannerPhaseShift(), AccentColor);
					break;
				}
				case Tile.SnowDark:
				{
					GetBoss().AttackTimer = 1.3499999f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), 1.3499999f, false);
					cageCenter = vector;
					ShowBanner(LocalizedText.BannerCrystalCage(), LightColor);
					break;
				}
				case Tile.Rock:
				{
					GetBoss().AttackTimer = SweepOffset;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastShockwave(), ShockThreshold, false);
					// fireRingMarked lets UpdateShockwaves mark the warning ring of an IsFalling
					// burst only once. It is cleared here so each new attack can mark it again.
					fireRingMarked = false;
					ShowBanner(LocalizedText.BannerShockwaveBurst(), MainColor);
					break;
				}
				case Tile.RockDark:
				{
					GetBoss().AttackTimer = 3.6000001f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), ArcSpread, true);
					SpareTimer = 0f;
					timer = (float)random.NextDouble() * 6.2831855f;
					ShowBanner(LocalizedText.BannerAuraPulses(), MainColor);
					break;
				}
				case Tile.Sand:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastChannel(), NovaScale, false);
					NovaStage = 0;
					ShowBanner(LocalizedText.BannerBurstThresholds(), LightColor);
					break;
				}
				case Tile.SandDark:
				{
					GetBoss().AttackTimer = ArcSpread;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastOrbs(), ArcSpread, false);
					QueueOrbPattern(vector);
					ShowBanner(LocalizedText.BannerOrbs(), FlashColor);
					break;
				}
				case Tile.Moss:
				{
					GetBoss().AttackTimer = 1.3f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastCrystalSlam(), 1.3f, false);
					safeZone = vector;
					ShowBanner(LocalizedText.BannerCrystalSlam(), safeZoneColor);
					break;
				}
				case Tile.MossDark:
				{
					GetBoss().AttackTimer = 99f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastDashes(), 0.5f, false);
					// The dash attack makes 4 dashes when enraged and 3 otherwise.
					dashesLeft = (IsEnraged ? 4 : 3);
					dashActive = false;
					dashTimer = 0f;
					ShowBanner(LocalizedText.BannerDashAttack(), FlashColor);
					break;
				}
				case Tile.Reed:
				{
					GetBoss().AttackTimer = 1.8f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastLightning(), 1.8f, false);
					PlanLightningLanes(vector);
					ShowBanner(LocalizedText.BannerLightningLanes(), FlashColor);
					break;
				}
				case Tile.ReedDark:
				{
					GetBoss().AttackTimer = 1.55f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastLeap(), 1.25f, false);
					shieldPoint = GetBoss().Position;
					float num = (float)random.NextDouble() * 6.2831855f;
					// The pull point lies LargeRadius from the aim point in a random direction and
					// is then passed through ClampToArena with 400.
					pullPoint = ClampToArena(vector + new Vector2(MathF.Cos(num), MathF.Sin(num)) * LargeRadius, 400f);
					movementLanded = false;
					ShowBanner(LocalizedText.BannerPull(), LightColor);
					break;
				}
				case Tile.Coral:
				{
					GetBoss().AttackTimer = 99f;
					chargeStep = 0;
					chargeTarget = vector;
					ShowBanner(LocalizedText.BannerChargePhase(), mintGreen);
					break;
				}
				case Tile.CoralDark:
				{
					GetBoss().AttackTimer = 99f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastFrost(), 0.4f, false);
					dashCount = (IsEnraged ? 4 : 3);
					dashing = false;
					dashPhaseTimer = 0f;
					ShowBanner(LocalizedText.BannerDashPhase(), seaFoam);
					break;
				}
				case Tile.Brine:
				{
					GetBoss().AttackTimer = NovaScale;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastFrost(), ChargeTime, false);
					scheduledBurstIndex = 0;
					ShowBanner(LocalizedText.BannerScheduledBursts(), mintGreen);
					break;
				}
				case Tile.BrineDark:
				{
					GetBoss().AttackTimer = NovaScale;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastFrost(), 1.3f, false);
					barrageStarted = false;
					ShowBanner(LocalizedText.BannerSpiralBarrage(), seaFoam);
					break;
				}
				case Tile.Ash:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastFrost(), FanWidth, false);
					BuildLaserLines(vector);
					ShowBanner(LocalizedText.BannerLaserLines(), seaFoam);
					break;
				}
				case Tile.AshDark:
				{
					GetBoss().AttackTimer = ChargeTime;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastShockwave(), 1f, false);
					dashStart = GetBoss().Position;
					// The slam's landing point is clamped with a margin of 350, which is smaller
					// than the 400 used by the other leaps.
					dashEnd = ClampToArena(vector, 350f);
					dashImpacted = false;
					ShowBanner(LocalizedText.BannerLeapSlam(), mintGreen);
					break;
				}
				case Tile.Ember:
				{
					GetBoss().AttackTimer = 2.8f;
					aimTimer = 0f;
					aimTravel = 0f;
					aimCooldown = 0f;
					// This is the same aim setup as the Ice case, including the fallback to (1,0)
					// when the aim point is on the boss.
					aimDirection = vector - GetBoss().Position;
					if (aimDirection == Vector2.Zero)
					{
						aimDirection = new Vector2(1f, 0f);
					}
					aimDirection.Normalize();
					ShowBanner(LocalizedText.BannerFrostBreath(), FlashColor);
					break;
				}
				case Tile.EmberDark:
				{
					GetBoss().AttackTimer = ArcSpread;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), ArcSpread, false);
					SpawnIceZones(vector);
					ShowBanner(LocalizedText.BannerIceZones(), FlashColor);
					break;
				}
				case Tile.Lava:
				{
					GetBoss().AttackTimer = 1.3499999f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), 1.3499999f, false);
					healPoint = vector;
					ShowBanner(LocalizedText.BannerFrozenStrike(), Color.White);
					break;
				}
				case Tile.LavaDark:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastEruption(), NovaScale, false);
					StageIndex = 0;
					ShowBanner(LocalizedText.BannerFrostWaves(), FlashColor);
					break;
				}
				case Tile.Mud:
				{
					GetBoss().AttackTimer = SweepOffset;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastShockwave(), ShockThreshold, false);
					// This is the frost version of the Rock reset. It lets UpdateShockwaves mark
					// the ring of an IsHidden burst once per attack.
					frostRingMarked = false;
					ShowBanner(LocalizedText.BannerMeteorPhase(), FlashColor);
					break;
				}
				case Tile.MudDark:
				{
					GetBoss().AttackTimer = 1.85f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastPhaseShift(), 0.725f, false);
					startPoint = GetBoss().Position;
					LastAnchor = ClampToArena(vector, 400f);
					BurstFired = false;
					ShowBanner(LocalizedText.BannerMeteorFall(), Color.White);
					break;
				}
				case Tile.Pine:
				{
					GetBoss().AttackTimer = ChargeTime;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastStorm(), ChargeTime, false);
					SpawnStormHazards();
					ShowBanner(LocalizedText.BannerStorm(), AccentColor);
					break;
				}
				case Tile.PineDark:
				{
					GetBoss().AttackTimer = 99f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastStorm(), 0.8f, false);
					// The sweep charge makes 3 sweeps in phase two and 2 otherwise.
					sweepsLeft = (IsPhaseTwo ? 3 : 2);
					sweeping = false;
					sweepTimer = 0f;
					ShowBanner(LocalizedText.BannerSweepCharge(), MainColor);
					break;
				}
				case Tile.Oak:
				{
					GetBoss().AttackTimer = 2.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastCollapse(), 2.3f, false);
					startPoint = GetBoss().Position;
					LastAnchor = ClampToArena(vector, 400f);
					BurstFired = false;
					ShowBanner(LocalizedText.BannerCollapse(), AccentColor);
					break;
				}
				case Tile.OakDark:
				{
					GetBoss().AttackTimer = 2.4f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastStorm(), 2.2f, true);
					StageIndex = 0;
					ShowBanner(LocalizedText.BannerStagedWaves(), LightColor);
					break;
				}
				case Tile.Birch:
				{
					GetBoss().AttackTimer = ChargeTime;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastImplosion(), 1.3f, false);
					ImplosionCenter = vector;
					ShowBanner(LocalizedText.BannerImplosion(), LightColor);
					break;
				}
				case Tile.BirchDark:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastStorm(), 1.6f, false);
					NovaWaveCount = 0;
					ShowBanner(LocalizedText.BannerNovaStages(), AccentColor);
					break;
				}
				case Tile.Cactus:
				{
					GetBoss().AttackTimer = 1.7f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastSpiral(), 1.55f, false);
					StageIndex = 0;
					ShowBanner(LocalizedText.BannerSpiralStages(), DarkColor);
					break;
				}
				case Tile.CactusDark:
				{
					GetBoss().AttackTimer = 3.4f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastSpin(), ArcSpread, true);
					SpinAngle = (float)random.NextDouble() * 6.2831855f;
					SpinDirection = ((random.Next(2) == 0) ? 1 : (-1));
					SpinTick = 0f;
					ShowBanner(LocalizedText.BannerSpin(), LightColor);
					break;
				}
				case Tile.Fern:
				{
					GetBoss().AttackTimer = 1.6f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastBeam(), SummonDelay, false);
					StageIndex = 0;
					ShowBanner(LocalizedText.BannerBeamStages(), MainColor);
					break;
				}
				case Tile.FernDark:
				{
					GetBoss().AttackTimer = 3.3500001f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastOrbitShots(), FanWidth, true);
					// The orbit starts 0.95 rad away from the hero's bearing, on the side opposite
					// to the sign of num2, and its speed uses that same sign. For example, with
					// the hero due east (angle 0) and num2 = 1, the orbit starts at −0.95 rad.
					Vector2 vector2 = vector - GetBoss().Position;
					float num2 = ((random.Next(2) == 0) ? 1 : (-1));
					OrbitAngle = MathF.Atan2(vector2.Y, vector2.X) - 0.95f * num2;
					OrbitSpeed = OrbitUnlockTime * num2;
					OrbitShotTimer = 0f;
					ShotTimer = 0f;
					ShowBanner(LocalizedText.BannerOrbitShots(), AccentColor);
					break;
				}
				case Tile.Vine:
				{
					GetBoss().AttackTimer = 3f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastChargeSequence(), ChargeTime, false);
					SpawnEmbers(vector);
					ChargePhase = 0;
					ChargeFired = false;
					ChargeCenter = vector;
					ShowBanner(LocalizedText.BannerChargeSequence(), FlashColor);
					break;
				}
				case Tile.VineDark:
				{
					GetBoss().AttackTimer = 1.9f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastNovaPulse(), 1.8f, false);
					NovaStage = 0;
					ShowBanner(LocalizedText.BannerNovaPulse(), LightColor);
					break;
				}
				case Tile.Lotus:
				{
					GetBoss().AttackTimer = ChargeTime;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastPillars(), 1.3f, false);
					PillarTimer = 0f;
					ShowBanner(LocalizedText.BannerPillars(), DarkColor);
					break;
				}
				case Tile.LotusDark:
				{
					GetBoss().AttackTimer = 2.6f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastStomp(), 1f, false);
					StompStage = 0;
					ShowBanner(LocalizedText.BannerStomp(), MainColor);
					break;
				}
				case Tile.Willow:
				{
					GetBoss().AttackTimer = 1.8f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastBurstWaves(), 1.7f, false);
					StageIndex = 0;
					SpinAngle = (float)random.NextDouble() * 6.2831855f;
					ShowBanner(LocalizedText.BannerBurstWaves(), MainColor);
					break;
				}
				case Tile.WillowDark:
				{
					GetBoss().AttackTimer = 1.65f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastSlam(), 1.55f, false);
					SlamCenter = vector;
					ShowBanner(LocalizedText.BannerSlam(), LightColor);
					break;
				}
				case Tile.Maple:
				{
					GetBoss().AttackTimer = 99f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastCharge(), 0.5f, false);
					burstCount = 0;
					phaseTimer = 0f;
					// There are two charges when enraged and one otherwise.
					chargesLeft = (IsEnraged ? 2 : 1);
					ShowBanner(LocalizedText.BannerCharge(), AccentColor);
					break;
				}
				case Tile.MapleDark:
				{
					GetBoss().AttackTimer = 99f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastSweep(), 0.55f, false);
					chainCount = 0;
					stageElapsed = 0f;
					stageTriggered = false;
					ShowBanner(LocalizedText.BannerSweep(), AccentColor);
					break;
				}
				case Tile.Cedar:
				{
					GetBoss().AttackTimer = 11.2f;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastFinale(), 8f, false);
					StageIndex = 0;
					burstTimer = 0f;
					spawnTimer = 1f;
					homingTimer = 2.2f;
					crystalSpawnTimer = 0.8f;
					SpinAngle = (float)random.NextDouble() * 6.2831855f;
					// The finale starts with particle effects, a camera shake, a banner and
					// floating text. The message is added to Messages together with a 0 in
					// LogTimes, so the entry added here has a matching time.
					ParticleSystem particleSystem = game.Particles();
					particleSystem?.SpawnNovaPulse(GetBoss().Position, 1600f, LightColor, 110, 620f, 70, 1.6f);
					particleSystem?.SpawnDivinePillar(GetBoss().Position, 90, Color.White, DarkColor, 1500f, 220f);
					game.Camera?.Shake(16f, 0.8f);
					SetBannerText(LocalizedText.FinaleTitle(), AccentColor, 4f);
					FloatingText.Spawn(LocalizedText.FinaleSubtitle(), LocalizedText.FinaleTitle(), GetBoss().Position + new Vector2(0f, -600f), AccentColor, false, false, null, false, false, 2.6f, false, 0f);
					game.Messages.Add(LocalizedText.FinaleLog());
					game.LogTimes.Add(0f);
					break;
				}
			}
		}

		/// <summary>
		/// Runs once per frame and passes deltaTime to the updater of the current pattern.
		/// GrassDark, IceDark, SandDark and EmberDark only wait for ArcSpread, and Pine waits for
		/// ChargeTime. Their effects were queued in BeginAttack and are advanced elsewhere: for
		/// example, the meteors go into hazards and UpdateMeteors handles them.
		/// </summary>
		private static void UpdateAttack(float deltaTime)
		{
			switch (currentPattern)
			{
				case Tile.Grass:
					UpdateLeapImpact();
					break;
				case Tile.GrassDark:
					if (ElapsedTime >= ArcSpread)
					{
						EndAttack();
					}
					break;
				case Tile.Dirt:
					UpdateSweepingRays(deltaTime);
					break;
				case Tile.DirtDark:
					UpdateDashCharge(deltaTime);
					break;
				case Tile.Clay:
					TriggerStagedBursts();
					break;
				case Tile.ClayDark:
					UpdatePillarRing(deltaTime);
					break;
				case Tile.Ice:
					UpdateSeekerCharge(deltaTime);
					break;
				case Tile.IceDark:
					if (ElapsedTime >= ArcSpread)
					{
						EndAttack();
					}
					break;
				case Tile.Snow:
					UpdatePhaseStates(deltaTime);
					break;
				case Tile.SnowDark:
					UpdateCrystalCage(deltaTime);
					break;
				case Tile.Rock:
					UpdateShockwaveBurst(deltaTime);
					break;
				case Tile.RockDark:
					UpdateAuraPulses(deltaTime);
					break;
				case Tile.Sand:
					UpdateBurstThresholds();
					break;
				case Tile.SandDark:
					if (ElapsedTime >= ArcSpread)
					{
						EndAttack();
					}
					break;
				case Tile.Moss:
					UpdateCrystalSlam(deltaTime);
					break;
				case Tile.MossDark:
					UpdateDashAttack(deltaTime);
					break;
				case Tile.Reed:
					UpdateLightningLanes(deltaTime);
					break;
				case Tile.ReedDark:
					UpdateBossMovement();
					break;
				case Tile.Coral:
					UpdateChargePhase(deltaTime);
					break;
				case Tile.CoralDark:
					UpdateDashPhase(deltaTime);
					break;
				case Tile.Brine:
					TriggerScheduledBursts();
					break;
				case Tile.BrineDark:
					StartSpiralBarrage();
					break;
				case Tile.Ash:
					UpdateLaserLines(deltaTime);
					break;
				case Tile.AshDark:
					UpdateLeapSlam();
					break;
				case Tile.Ember:
					UpdateFrostBreath(deltaTime);
					break;
				case Tile.EmberDark:
					if (ElapsedTime >= ArcSpread)
					{
						EndAttack();
					}
					break;
				case Tile.Lava:
					UpdateFrozenStrike(deltaTime);
					break;
				case Tile.LavaDark:
					TriggerFrostWaves();
					break;
				case Tile.Mud:
					UpdateMeteorPhase(deltaTime);
					break;
				case Tile.MudDark:
					UpdateMeteorFall();
					break;
				case Tile.Pine:
					if (ElapsedTime >= ChargeTime)
					{
						EndAttack();
					}
					break;
				case Tile.PineDark:
					UpdateSweepCharge(deltaTime);
					break;
				case Tile.Oak:
					RunCollapsePhase();
					break;
				case Tile.OakDark:
					TriggerStagedWaves();
					break;
				case Tile.Birch:
					UpdateImplosionAttack(deltaTime);
					break;
				case Tile.BirchDark:
					RunNovaStages();
					break;
				case Tile.Cactus:
					RunSpiralStages();
					break;
				case Tile.CactusDark:
					UpdateSpinAttack(deltaTime);
					break;
				case Tile.Fern:
					RunBeamStages();
					break;
				case Tile.FernDark:
					UpdateOrbitShots(deltaTime);
					break;
				case Tile.Vine:
					RunChargeSequence();
					break;
				case Tile.VineDark:
					RunNovaPulseStages();
					break;
				case Tile.Lotus:
					StartPillars();
					break;
				case Tile.LotusDark:
					RunStompSequence();
					break;
				case Tile.Willow:
					RunBurstWaves();
					break;
				case Tile.WillowDark:
					RunSlamPhase(deltaTime);
					break;
				case Tile.Maple:
					UpdateCharge(deltaTime);
					break;
				case Tile.MapleDark:
					UpdateSweepAttack(deltaTime);
					break;
				case Tile.Cedar:
					UpdateEnrage(deltaTime);
					break;
			}
		}

		/// <summary>
		/// Moves the boss along the leap and sets its height, fires the landing effect once, then
		/// ends the attack. num runs from 0 to 1 over 1.55 s. The movement fraction value stays at
		/// 0 until num reaches 0.25 and reaches 1 at num 0.8. For example, ElapsedTime 0.775 gives
		/// num 0.5 and value (0.5−0.25)/0.55 ≈ 0.4545.
		/// </summary>
		private static void UpdateLeapImpact()
		{
			MainGame game = MainGame.Instance();
			float num = ElapsedTime / 1.55f;
			float value = MathHelper.Clamp((num - 0.25f) / 0.55f, 0f, 1f);
			GetBoss().Position = Vector2.Lerp(startPoint, LastAnchor, value);
			// The height follows a sine arc from 0 to 0 and peaks at 500 when value is 0.5.
			GetBoss().Elevation = MathF.Sin(value * 3.1415927f) * 500f;
			SetFocusOffset(LastAnchor);
			// BurstFired makes the landing happen only once. It comes before the end check, so a
			// long frame that jumps num past 1 still lands before EndAttack.
			if (!BurstFired && value >= 1f)
			{
				BurstFired = true;
				GetBoss().Elevation = 0f;
				Vector2 vector = GetBoss().Position;
				ParticleSystem particleSystem = game.Particles();
				particleSystem?.SpawnMeteorShockwave(vector, 1000f, MainColor, new Color(90, 30, 15), 1.7f);
				particleSystem?.SpawnNovaPulse(vector, LargeRadius, MainColor, 80, 540f, 50, 1.3f);
				particleSystem?.SpawnShockwaveRing(vector, 800f, Color.White, 0.6f, 12f);
				game.Camera?.Shake(22f, ShockThreshold);
				// Three rings start at the landing point with Age 0, −ShockwaveRadius and
				// −2·ShockwaveRadius. UpdateShockwaves ignores rings until their Age is above 0,
				// so these three start expanding one after another. Speed 2600 is the radius at
				// which each ring is removed.
				for (int i = 0; i < 3; i++)
				{
					PendingBursts.Add(new Drop
					{
						Position = vector,
						Age = (float)(-i) * ShockwaveRadius,
						Speed = 2600f
					});
				}
			}
			if (num >= 1f)
			{
				EndAttack();
			}
		}

		/// <summary>
		/// Grows every ring in PendingBursts by LungeDistance per second and removes it once Age
		/// reaches Speed. A ring with Age above 0 also shows particles, marks its ground ring and
		/// can hit the hero. The loop runs from the end of the list so that RemoveAt does not skip
		/// an entry.
		/// </summary>
		private static void UpdateShockwaves(float deltaTime)
		{
			if (PendingBursts.Count == 0)
			{
				return;
			}
			MainGame game = MainGame.Instance();
			Hero hero = game.Hero;
			for (int num = PendingBursts.Count - 1; num >= 0; num--)
			{
				Drop value = PendingBursts[num];
				value.Age += LungeDistance * deltaTime;
				if (value.Age >= value.Speed)
				{
					PendingBursts.RemoveAt(num);
					continue;
				}
				if (value.Age > 0f)
				{
					for (int i = 0; i < 2; i++)
					{
						float num2 = (float)random.NextDouble() * 6.2831855f;
						// Two particles go at random points on the ring's current radius, which is
						// Age.
						Vector2 position = value.Position + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * value.Age;
						game.Particles()?.SpawnParticles(position, 1, value.IsHidden ? FlashColor : MainColor, 0.6f);
					}
					// Once an IsFalling ring grows past LargeRadius it marks a warning ring, only
					// once per attack because of fireRingMarked. IsHidden rings do the same
					// through frostRingMarked.
					if (value.IsFalling && !fireRingMarked && value.Age >= LargeRadius)
					{
						fireRingMarked = true;
						MarkWarningRing(value.Position, 740f, 1060f, 6f);
					}
					if (value.IsHidden && !frostRingMarked && value.Age >= LargeRadius)
					{
						frostRingMarked = true;
						MarkRing(value.Position, 740f, 1060f, 6f);
					}
					// The hero is hit when their distance from the ring's center is within
					// ArcMinRadius of the ring's radius. IsSplash is set before the damage
					// attempt, so each ring tries to hit only once, even when the damage fails.
					if (!value.IsSplash && hero != null && !hero.IsDead() && Math.Abs(Vector2.Distance(hero.Position, value.Position) - value.Age) < ArcMinRadius)
					{
						value.IsSplash = true;
						// Elemental rings use a damage factor of 0.9 and plain rings 1.0. The
						// burn, or the shock and slow, are applied only when TryDamageTarget
						// succeeds.
						if (TryDamageTarget((value.IsFalling || value.IsHidden) ? 0.9 : 1.0, hero.Position))
						{
							if (value.IsFalling)
							{
								hero.ApplyBurn(ComputeScaledDamage(0.12), 4f);
							}
							if (value.IsHidden)
							{
								hero.ApplyShock(ComputeScaledDamage(0.12), 3f);
								hero.ApplySlow(0.45f, 2f);
							}
						}
					}
				}
				// The changed entry is stored back at its index, so the new Age and IsSplash
				// values are kept for the next frame.
				PendingBursts[num] = value;
			}
		}

		[SpecialName]
		public static bool HasShockwaves()
		{
			return PendingBursts.Count > 0;
		}

		/// <summary>
		/// Gives the combined ring strength at the center of a tile. For column 3 with a tile size
		/// of 64, the x coordinate is 3.5·64 = 224. Each ring with Age above 0 adds to the total
		/// when the tile lies within ±280 of the ring's edge. Its share is cos(d/280·π/2)·58,
		/// scaled by how much life the ring has left.
		/// </summary>
		public static float SampleShockwaveDamage(int column, int row)
		{
			float tileSize = (float)MainGame.Instance().tileMap.TileSize();
			Vector2 vector = new Vector2(((float)column + 0.5f) * tileSize, ((float)row + 0.5f) * tileSize);
			float num = 0f;
			for (int i = 0; i < PendingBursts.Count; i++)
			{
				Drop drop = PendingBursts[i];
				if (!(drop.Age <= 0f))
				{
					float num2 = Vector2.Distance(vector, drop.Position) - drop.Age;
					if (!(num2 < -280f) && !(num2 > 280f))
					{
						// For example, with Age 1300, Speed 2600 and d = 140, the share is
						// cos(π/4)·58·0.5 ≈ 20.5. A ring adds nothing at d = ±280.
						float num3 = 1f - drop.Age / drop.Speed;
						num += MathF.Cos(num2 / 280f * 3.1415927f / 2f) * 58f * num3;
					}
				}
			}
			// The total is clamped to the range 0 to 80, so rings that overlap cannot go above 80.
			return MathHelper.Clamp(num, 0f, 80f);
		}

		/// <summary>
		/// Adds 11 meteors spread over the whole arena and 3 more around the target to hazards. The
		/// square root of a uniform random number makes the 11 meteors evenly spread by area over a
		/// disc of radius Zoom·0.92 around Origin2, rather than bunched near the center.
		/// </summary>
		private static void SpawnMeteorBarrage(Vector2 target)
		{
			DungeonMap map = MainGame.Instance().tileMap;
			Vector2 vector = map.Origin2();
			float num = map.Zoom() * 0.92f;
			for (int i = 0; i < 11; i++)
			{
				float num2 = (float)random.NextDouble() * 6.2831855f;
				float num3 = MathF.Sqrt((float)random.NextDouble()) * num;
				hazards.Add(new Spark
				{
					Position = vector + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3,
					Life = FanWidth + (float)i * 0.18f
				});
			}
			for (int j = 0; j < 3; j++)
			{
				float num4 = (float)random.NextDouble() * 6.2831855f;
				// The three meteors near the target land 150 to 150 + HitRadius away from it in
				// random directions. Their positions are clamped with MinChaseDistance, and they
				// hit at 1.3, 1.6 and 1.9 s.
				float num5 = 150f + (float)random.NextDouble() * HitRadius;
				hazards.Add(new Spark
				{
					Position = ClampToArena(target + new Vector2(MathF.Cos(num4), MathF.Sin(num4)) * num5, MinChaseDistance),
					Life = 1.3f + (float)j * 0.3f
				});
			}
		}

		/// <summary>
		/// Counts down each meteor's Life. With 0.5 s left it shows a fall that comes in from 850
		/// units up and to the left. At 0 it shows the impact, marks the ground, may damage the
		/// hero and removes the meteor. Meteors still falling are stored back at their index.
		/// </summary>
		private static void UpdateMeteors(float deltaTime)
		{
			if (hazards.Count == 0)
			{
				return;
			}
			MainGame game = MainGame.Instance();
			ParticleSystem particleSystem = game.Particles();
			for (int num = hazards.Count - 1; num >= 0; num--)
			{
				Spark value = hazards[num];
				value.Life -= deltaTime;
				// IsVisible makes the fall effect start only once, even though Life stays below
				// 0.5 for several frames.
				if (!value.IsVisible && value.Life <= 0.5f)
				{
					value.IsVisible = true;
					particleSystem?.SpawnMeteorFallParticles(value.Position + new Vector2(-850f, -850f), value.Position, 26, Color.White, value.IsLocked ? FlashColor : MainColor);
				}
				if (value.Life <= 0f)
				{
					particleSystem?.SpawnMeteorShockwave(value.Position, SafeRadius, value.IsLocked ? FlashColor : MainColor, value.IsLocked ? new Color(30, 60, 110) : new Color(90, 30, 15), 1f);
					if (value.IsLocked)
					{
						particleSystem?.SpawnFrostShards(value.Position, 18, Color.LightCyan);
					}
					game.Camera?.Shake(6f, 0.25f);
					if (value.IsFlipped)
					{
						MarkWarningRadius(value.Position, 1, 6f);
					}
					if (value.IsLocked)
					{
						MarkDisc(value.Position, 1, 6f);
					}
					Hero hero = game.Hero;
					// An impact hits a hero closer than 300, with a damage factor of 1.4, or 1.1
					// for locked (frost-colored) meteors. The extra effects apply only when the
					// damage succeeds.
					if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, value.Position) < 300f && TryDamageTarget(value.IsLocked ? 1.1 : 1.4, hero.Position))
					{
						if (value.IsFlipped)
						{
							hero.ApplyBurn(ComputeScaledDamage(0.12), 4f);
						}
						if (value.IsLocked)
						{
							hero.ApplyShock(ComputeScaledDamage(0.12), 3f);
							hero.ApplySlow(0.4f, 2f);
						}
					}
					hazards.RemoveAt(num);
				}
				else
				{
					hazards[num] = value;
				}
			}
		}

		/// <summary>
		/// Returns the map's Zoom as a float. UpdateSweepingRays uses it as the farthest reach of a
		/// ray.
		/// </summary>
		[SpecialName]
		private static float GetArenaRadius()
		{
			return (float)MainGame.Instance().tileMap.Zoom();
		}

		/// <summary>
		/// Does nothing until PulseScale has passed. After that, three rays 120° apart rotate at
		/// OrbitSpeed. Every 0.3 s the hero is tested against each ray. The attack ends at 5.5 s,
		/// with the cast bar hidden first.
		/// </summary>
		private static void UpdateSweepingRays(float deltaTime)
		{
			MainGame game = MainGame.Instance();
			if (!(ElapsedTime < PulseScale))
			{
				OrbitAngle += OrbitSpeed * deltaTime;
				OrbitShotTimer -= deltaTime;
				Hero hero = game.Hero;
				if (OrbitShotTimer <= 0f && hero != null && !hero.IsDead())
				{
					OrbitShotTimer = 0.3f;
					Vector2 vector = hero.Position - GetBoss().Position;
					for (int i = 0; i < 3; i++)
					{
						float num = OrbitAngle + 6.2831855f * (float)i / 3f;
						Vector2 vector2 = new Vector2(MathF.Cos(num), MathF.Sin(num));
						// The dot product gives how far along the ray the hero is. A ray only
						// counts between MinChaseDistance and the arena radius.
						float num2 = Vector2.Dot(vector, vector2);
						if (!(num2 < MinChaseDistance) && !(num2 > GetArenaRadius()))
						{
							// The cross product with the unit ray direction gives the hero's
							// distance from the ray's line. For example, a hero 500 units straight
							// down the ray gives a dot of 500 and a cross of 0, which is a hit.
							// The break stops after the first successful hit, so each check hits
							// at most once.
							float num3 = Math.Abs(vector.X * vector2.Y - vector.Y * vector2.X);
							if (num3 < 110f && TryDamageTarget(0.45, hero.Position))
							{
								break;
							}
						}
					}
				}
			}
			if (ElapsedTime >= 5.5f)
			{
				GetBoss().GetCastBar()?.Hide();
				EndAttack();
			}
		}

		/// <summary>
		/// The boss tracks the hero until OrbitUnlockTime, then dashes in a straight line at 2700
		/// units/s. While tracking, the dash length is the hero's distance ·1.7 + 400, capped at
		/// the distance to the arena's edge minus MinChaseDistance. For example, a hero 600 away
		/// gives 1420 unless the edge is closer.
		/// </summary>
		private static void UpdateDashCharge(float deltaTime)
		{
			MainGame game = MainGame.Instance();
			Hero hero = game.Hero;
			if (ElapsedTime < OrbitUnlockTime)
			{
				// With no hero, the aim is a point one unit to the right of the boss, so the dash
				// direction becomes (1,0).
				Vector2 vector = ((hero != null) ? hero.Position : (GetBoss().Position + new Vector2(1f, 0f)));
				Vector2 vector2 = vector - GetBoss().Position;
				float num = vector2.Length();
				chargeDirection = ((num > 1f) ? (vector2 / num) : new Vector2(1f, 0f));
				chargeDistance = Math.Min(num * 1.7f + 400f, ComputeArenaExit(GetBoss().Position, chargeDirection) - MinChaseDistance);
				SetFocusOffset(vector);
			}
			else
			{
				if (!chargeStarted)
				{
					chargeStarted = true;
					GetBoss().GetCastBar()?.Show(LocalizedText.CastDash(), 0.55f, true);
				}
				float num2 = 2700f * deltaTime;
				// The last step is shortened so chargeProgress lands exactly on chargeDistance and
				// the boss never goes past the planned end.
				if (chargeProgress + num2 > chargeDistance)
				{
					num2 = chargeDistance - chargeProgress;
				}
				GetBoss().Position += chargeDirection * num2;
				chargeProgress += num2;
				SetFocusOffset(GetBoss().Position + chargeDirection);
				// waveTimer adds up the distance travelled, and a trail spot is dropped each time
				// it passes trailSpacing. The while loop drops several spots when a fast frame
				// covers more than one spacing. Radius 2.4 is the spot's life in seconds, which
				// UpdateSpikes counts down.
				waveTimer += num2;
				while (waveTimer >= trailSpacing)
				{
					waveTimer -= trailSpacing;
					PendingWaves.Add(new Puff
					{
						Position = GetBoss().Position,
						Radius = 2.4f
					});
					game.Particles()?.SpawnGlowingExplosionParticles(GetBoss().Position, 3, MainColor, PulseScale);
				}
				// playerPushed allows only one hit per dash. It is set before the damage attempt,
				// and the knockback and shake happen only when the damage succeeds.
				if (!playerPushed && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, GetBoss().Position) < BeamLength)
				{
					playerPushed = true;
					if (TryDamageTarget(1.4, hero.Position))
					{
						hero.ApplyKnockback(chargeDirection, 480f);
						game.Camera?.Shake(12f, 0.4f);
					}
				}
				if (chargeProgress >= chargeDistance)
				{
					GetBoss().GetCastBar()?.Hide();
					game.Particles()?.SpawnShockwaveRing(GetBoss().Position, 600f, MainColor, 0.6f, 12f);
					game.Camera?.Shake(10f, 0.4f);
					EndAttack();
				}
			}
		}

		/// <summary>
		/// Counts down the life of each trail spot, stored in Radius, and removes the spot when it
		/// runs out. Opacity works as a hit cooldown: a hero within 170 of a spot takes 0.35 damage
		/// when it reaches 0, and it resets to 0.45. So a spot hits at most once every 0.45 s. The
		/// loop runs from the end of the list for safe removal.
		/// </summary>
		private static void UpdateSpikes(float deltaTime)
		{
			if (PendingWaves.Count == 0)
			{
				return;
			}
			MainGame game = MainGame.Instance();
			Hero hero = game.Hero;
			for (int num = PendingWaves.Count - 1; num >= 0; num--)
			{
				Puff value = PendingWaves[num];
				value.Radius -= deltaTime;
				if (value.Radius <= 0f)
				{
					PendingWaves.RemoveAt(num);
					continue;
				}
				// There is a one-in-four chance per frame of showing a rising particle, which
				// keeps the particle count low.
				if (random.Next(4) == 0)
				{
					game.Particles()?.SpawnUpwardParticles(value.Position, 1, MainColor, 0.5f, 1f);
				}
				value.Opacity -= deltaTime;
				if (value.Opacity <= 0f && hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, value.Position) < 170f)
				{
					value.Opacity = 0.45f;
					TryDamageTarget(0.35, hero.Position);
				}
				PendingWaves[num] = value;
			}
		}

		/// <summary>
		/// Fires radial bursts at 0.4, 0.8 and ArcSpread seconds and ends the attack at NovaScale.
		/// The while loop fires every stage already passed, in order. For example, a frame that
		/// jumps from 0.3 to 0.85 fires stages 0 and 1 in the same call. StageIndex is reset by
		/// BeginAttack.
		/// </summary>
		private static void TriggerStagedBursts()
		{
			float[] array = new float[3] { 0.4f, 0.8f, ArcSpread };
			while (StageIndex < array.Length && ElapsedTime >= array[StageIndex])
			{
				FireRadialBurst(StageIndex);
				StageIndex++;
			}
			if (ElapsedTime >= NovaScale)
			{
				EndAttack();
			}
		}

		/// <summary>
		/// Shoots a ring of 26 projectiles with a gap at a random angle, plus one orb aimed at the
		/// hero. index sets the element (fire, frost, then arcane), the speed (500, 570 or 640) and
		/// the gap's half-width (0.34, 0.38 or 0.42 rad).
		/// </summary>
		private static void FireRadialBurst(int index)
		{
			MainGame game = MainGame.Instance();
			Vector2 vector = GetBoss().Position;
			float num = (float)random.NextDouble() * 6.2831855f;
			float num2 = 0.34f + (float)index * 0.04f;
			BossProjectiles.ProjectileKind kind = index switch
			{
				0 => BossProjectiles.ProjectileKind.Fire,
				1 => BossProjectiles.ProjectileKind.Frost,
				_ => BossProjectiles.ProjectileKind.Arcane,
			};
			float num3 = 500f + (float)index * 70f;
			long damage = ComputeScaledDamage(0.7);
			for (int i = 0; i < 26; i++)
			{
				// The directions are 2π/26 ≈ 0.242 rad apart. A direction within the half-width of
				// the gap angle is skipped. WrapAngle keeps the difference between −π and π so the
				// gap works across the 0/2π boundary.
				float num4 = 6.2831855f * (float)i / 26f;
				if (!(Math.Abs(MathHelper.WrapAngle(num4 - num)) < num2))
				{
					Vector2 vector2 = new Vector2(MathF.Cos(num4), MathF.Sin(num4));
					// The last argument is true for every ninth projectile, i = 0, 9 and 18.
					BossProjectiles.Spawn(vector + vector2 * ProjectileOffset, vector2, num3, kind, damage, 5f, 24f, 0, 0, 0f, 0f, i % 9 == 0);
				}
			}
			Hero hero = game.Hero;
			// With no hero, the orb goes along (1,0).
			Vector2 direction = ((hero != null) ? (hero.Position - vector) : new Vector2(1f, 0f));
			BossProjectiles.Spawn(vector, direction, 300f, BossProjectiles.ProjectileKind.Orb, ComputeScaledDamage(1.0), 6f, 30f, 0, 0, PulseScale, 0f, true);
			game.Particles()?.SpawnNovaPulse(vector, 700f, BossProjectiles.GetColor(kind), 50, 480f, 30, 1f);
			game.Camera?.Shake(6f, 0.25f);
		}
	}
}
