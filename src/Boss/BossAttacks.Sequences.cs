/*
 * Time-scripted boss attacks, each run once per frame, that compare ElapsedTime against fixed
 * thresholds to fire effects, projectiles, minion spawns and hero damage. Most attacks keep a
 * counter or flag in shared static state (StageIndex, NovaWaveCount, NovaStage, StompStage,
 * ChargePhase, BurstFired, ChargeFired). That state lets each threshold fire exactly once, even
 * when one long frame crosses several thresholds. Each attack then calls FinishAttack once its own
 * duration has passed. UpdateAttackState is separate: a three-state dash machine (Aim, Dash2, then
 * the default recover state) that fades the boss out, teleports it near the hero and fades it back
 * in. UpdatePillars keeps ticking a pillar ring that StartPillars arms.
 */
using Game;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Boss;

internal static partial class BossAttacks
{
	/// <summary>
	/// Progress num runs from 0 to 1 over 2.3 of ElapsedTime. The boss rises during the first 35%
	/// of that (Ease over num2), follows the hero's clamped position until 0.75, then drops onto
	/// that anchor between 0.8 and 1.0. Between 0.75 and 0.8 the anchor is frozen, which gives a
	/// short window to move off the landing spot.
	/// </summary>
	private static void RunCollapsePhase()
	{
		MainGame game = MainGame.Instance();
		Hero hero = game.Hero;
		float num = ElapsedTime / 2.3f;
		float num2 = MathHelper.Clamp(num / 0.35f, 0f, 1f);
		if (num < 0.8f)
		{
			// For example, at num 0.175 the value num2 is 0.5, so FallHeight is 1400 * Ease(0.5);
			// from num 0.35 onward it stays at 1400 * Ease(1).
			GetBoss().FallHeight = 1400f * Ease(num2);
		}
		if (num < 0.75f && hero != null && !hero.IsDead())
		{
			LastAnchor = ClampToArena(hero.Position, 350f);
		}
		if (num >= 0.8f)
		{
			GetBoss().Position = LastAnchor;
			// This is a linear descent: at num 0.9 the fraction (0.9 - 0.8) / 0.2 is 0.5, so
			// FallHeight is 700; it reaches 0 at num 1.0.
			GetBoss().FallHeight = 1400f * (1f - MathHelper.Clamp((num - 0.8f) / 0.2f, 0f, 1f));
		}
		// BurstFired keeps the landing burst to one frame. It starts at 0.98 and forces FallHeight
		// to 0, so impact does not wait for the descent to finish.
		if (!BurstFired && num >= 0.98f)
		{
			BurstFired = true;
			GetBoss().FallHeight = 0f;
			Vector2 origin = GetBoss().Position;
			ParticleSystem particleSystem = game.Particles();
			particleSystem?.SpawnMeteorShockwave(origin, 1300f, MainColor, new Color(90, 30, 15), 2f);
			particleSystem?.SpawnNovaPulse(origin, 1100f, AccentColor, 100, 600f, 60, 1.5f);
			particleSystem?.SpawnShockwaveRing(origin, 1600f, Color.White, 0.8f, 16f);
			particleSystem?.SpawnDivinePillar(origin, 40, Color.White, MainColor, 900f, 120f);
			game.Camera?.Shake(26f, 0.9f);
			MarkWarningRadius(origin, IsPhaseTwo ? 3 : 2, 8f);
			// Three Drops share the origin, with Age 0, -400 and -800, so the later rings start
			// behind the first.
			for (int i = 0; i < 3; i++)
			{
				PendingBursts.Add(new Drop
				{
					Position = origin,
					Age = -i * 400f,
					Speed = 2600f
				});
			}
			// ApplyBurn runs only when TryDamageTarget reports a hit, for a hero within 460 of the
			// landing point.
			if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, origin) < 460f && TryDamageTarget(1.8, hero.Position))
			{
				hero.ApplyBurn(ComputeScaledDamage(0.15), 4f);
			}
		}
		if (num >= 1f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// The while loop fires every threshold passed since the last frame. A frame that jumps over
	/// two thresholds still gets both bursts, in order. StageIndex carries across frames, so no
	/// burst repeats.
	/// </summary>
	private static void TriggerStagedWaves()
	{
		float[] array = new float[5] { 0.35f, 0.75f, 1.15f, 1.55f, 1.95f };
		while (StageIndex < array.Length && ElapsedTime >= array[StageIndex])
		{
			SpawnRadialBurst(StageIndex);
			StageIndex++;
		}
		if (ElapsedTime >= 2.3f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Thirty spokes 12 degrees apart start 300 out from the boss. Spokes within 0.3 rad of angle
	/// num, or of the opposite direction, are skipped, leaving two escape lanes. num turns 0.55 rad
	/// per stage, so the lanes move between waves. At stage 0 the lane sits at 0.7 rad, which
	/// removes spokes 2, 3 and 4. Even stages use Fire and odd stages Frost. Speed rises 60 per
	/// stage, from 520 to 760 at stage 4.
	/// </summary>
	private static void SpawnRadialBurst(int stage)
	{
		MainGame game = MainGame.Instance();
		Vector2 origin = GetBoss().Position;
		float num = (float)stage * 0.55f + 0.7f;
		BossProjectiles.ProjectileKind arg = ((stage % 2 == 0) ? BossProjectiles.ProjectileKind.Fire : BossProjectiles.ProjectileKind.Frost);
		float num2 = 520f + (float)stage * 60f;
		long num3 = ComputeScaledDamage(0.75);
		for (int i = 0; i < 30; i++)
		{
			float num4 = (float)Math.PI * 2f * (float)i / 30f;
			float num5 = MathHelper.WrapAngle(num4 - num);
			float num6 = MathHelper.WrapAngle(num4 - num - (float)Math.PI);
			if (!(System.Math.Abs(num5) < 0.3f) && !(System.Math.Abs(num6) < 0.3f))
			{
				Vector2 vector = new Vector2(MathF.Cos(num4), MathF.Sin(num4));
				// This calls BossProjectiles.Spawn directly rather than FireProjectile, so speed
				// and size get no 1.18 or size multipliers. Spokes 0, 8, 16 and 24 pass true as
				// the last argument.
				BossProjectiles.Spawn(origin + vector * 300f, vector, num2, arg, num3, 5f, 24f, 0, 0, 0f, 0f, i % 8 == 0);
			}
		}
		Hero hero = game.Hero;
		if (IsPhaseTwo && hero != null)
		{
			Vector2 vector2 = hero.Position - origin;
			BossProjectiles.Spawn(origin, vector2, 320f, BossProjectiles.ProjectileKind.Shadow, ComputeScaledDamage(1.0), 6f, 30f, 0, 0, 1f, 0f, true);
		}
		game.Particles()?.SpawnNovaPulse(origin, 750f, BossProjectiles.GetColor(arg), 50, 500f, 30, 1f);
		game.Camera?.Shake(7f, 0.25f);
	}

	/// <summary>
	/// The target follows the hero until 0.6, then stays fixed until the strike at 1.0. Until then
	/// the method only sets the focus and returns.
	/// </summary>
	private static void UpdateImplosionAttack(float deltaTime)
	{
		MainGame game = MainGame.Instance();
		Hero hero = game.Hero;
		if (ElapsedTime < 0.6f && hero != null && !hero.IsDead())
		{
			ImplosionCenter = hero.Position;
		}
		if (ElapsedTime < 1f)
		{
			SetFocusOffset(ImplosionCenter);
			return;
		}
		// ElapsedTime - deltaTime < 1 is true only on the frame that crosses 1.0, so the strike
		// happens once without a flag.
		if (ElapsedTime - deltaTime < 1f)
		{
			ParticleSystem particleSystem = game.Particles();
			particleSystem?.SpawnImplosion(ImplosionCenter, 460f, 30, LightColor);
			particleSystem?.SpawnShockwaveRing(ImplosionCenter, 460f, AccentColor, 0.5f, 10f);
			particleSystem?.SpawnLightningArc(GetBoss().Position, ImplosionCenter, AccentColor, 1.4f);
			particleSystem?.SpawnLightningArc(GetBoss().Position, ImplosionCenter, LightColor, 1f);
			if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, ImplosionCenter) < 330f && TryDamageTarget(1.0, hero.Position))
			{
				Vector2 vector = GetBoss().Position - hero.Position;
				float num = vector.Length();
				// The hero is pulled only by the distance beyond 250. At 400 from the boss,
				// ApplyKnockback gets the hero-to-boss vector and 150.
				if (num > 250f)
				{
					hero.ApplyKnockback(vector, num - 250f);
				}
				hero.ApplyTimeSlow(0.35f, 3f);
				hero.ApplyBurn(ComputeScaledDamage(0.1), 3f);
				FloatingText.Spawn(Localization.LocalizedText.PulledInText(), Localization.LocalizedText.PulledInSubText(), hero.Position + new Vector2(0f, -160f), LightColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
				game.Camera?.Shake(10f, 0.4f);
			}
		}
		if (ElapsedTime >= 1.4f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Waves come at 0.5 and 1.0. The count is raised before num is chosen, so NovaWaveCount == 1
	/// means the first wave. That wave always spawns two bolts; the second spawns two in phase two
	/// and one otherwise.
	/// </summary>
	private static void RunNovaStages()
	{
		float[] array = new float[2] { 0.5f, 1f };
		while (NovaWaveCount < array.Length && ElapsedTime >= array[NovaWaveCount])
		{
			NovaWaveCount++;
			MainGame game = MainGame.Instance();
			game.Particles()?.SpawnNovaPulse(GetBoss().Position, 500f, AccentColor, 28, 400f, 20, 0.9f);
			game.Camera?.Shake(5f, 0.2f);
			int num = ((NovaWaveCount == 1) ? 2 : (IsPhaseTwo ? 2 : 1));
			for (int i = 0; i < num; i++)
			{
				SpawnBolt(GetBoss().Position);
			}
		}
		if (ElapsedTime >= 1.6f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Does nothing without a boss, or once ActiveBolts holds 5. Spawn points are a random offset
	/// of up to 260 on each axis, then passed through ClampToArena.
	/// </summary>
	private static void SpawnBolt(Vector2 origin)
	{
		if (!(GetBoss() == null) && ActiveBolts.Count < 5)
		{
			MainGame game = MainGame.Instance();
			Vector2 vector = ClampToArena(origin + new Vector2(random.Next(-260, 261), random.Next(-260, 261)), 220f);
			// Health is 2% of the boss's MaxHealth, but never below 1. A MaxHealth of 30 gives
			// 0.6, which truncates to 0 and is raised to 1.
			long num = Math.Max(1L, (long)((double)GetBoss().MaxHealth * 0.02));
			long num2 = ComputeScaledDamage(0.5);
			int num3 = (int)Math.Round((double)GetBoss().MoveSpeed * 1.2);
			Creature bolt = game.Enemies.Spawn(vector, num, num3, num2, 3, 260);
			// A null spawn is not tracked, but the spawn effects below still play at that point.
			if (bolt != null)
			{
				ActiveBolts.Add(bolt);
			}
			game.Particles()?.SpawnMeteorShockwave(vector, 260f, MainColor, new Color(90, 30, 15), 0.9f);
			game.Particles()?.SpawnGlowingUpwardParticles(vector, 8, AccentColor, 1.5f);
		}
	}

	/// <summary>
	/// Shared scaling for most attacks: speed times 1.18, and size times 1.4 when homing is
	/// positive, otherwise times 2.5. A non-homing 4.5-size shot at 400 becomes 11.25 at 472.
	/// </summary>
	private static void FireProjectile(Vector2 origin, Vector2 direction, float speed, BossProjectiles.ProjectileKind kind, long damage, float size = 3.5f, float radius = 22f, float homing = 0f, bool manual = false)
	{
		BossProjectiles.Spawn(origin, direction, speed * 1.18f, kind, damage, size * ((homing > 0f) ? 1.4f : 2.5f), radius, 0, 0, homing, 0f, manual);
	}

	/// <summary>
	/// Returns true while the dash machine owns the frame. It returns false only in Aim, when the
	/// hero is absent or dead or no dash starts.
	/// </summary>
	private static bool UpdateAttackState(float deltaTime)
	{
		Hero hero = MainGame.Instance().Hero;
		switch (phaseState)
		{
		case PhaseState.Aim:
			// While aiming, the boss's CooldownTimer is held at no less than 0.1. During the dash
			// it is set to 99, and recovery puts it back to 0.1.
			if (GetBoss().CooldownTimer < 0.1f)
			{
				GetBoss().CooldownTimer = 0.1f;
			}
			// DashCooldown counts down even while the hero is dead. AttackCooldown, which paces
			// the taunts, counts down only while the hero lives.
			DashCooldown -= deltaTime;
			if (hero == null || hero.IsDead())
			{
				return false;
			}
			AttackCooldown -= deltaTime;
			if (AttackCooldown <= 0f)
			{
				AttackCooldown = 6f + (float)random.NextDouble() * 5f;
				if (GetBoss().ActiveSprite()?.IsShowing() != true && Tension > 1.6f)
				{
					GetBoss().ActiveSprite()?.Show((random.Next(2) == 0) ? Localization.LocalizedText.BossTauntA() : Localization.LocalizedText.BossTauntB(), 1.4f, false);
				}
			}
			Vector2 vector = GetBoss().Position - hero.Position;
			float num = vector.Length();
			// A distant hero (over 1500) allows a dash 3.5 early. flag2 always implies flag3, so
			// it only changes where the dash lands.
			bool flag = num > 1500f && DashCooldown <= 3.5f;
			bool flag2 = num < 380f && DashCooldown <= 0f;
			bool flag3 = DashCooldown <= 0f;
			if (!flag && !flag2 && !flag3)
			{
				return false;
			}
			float num2 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			if (flag2 && num > 1f)
			{
				// When close, the angle follows the hero-to-boss direction give or take 0.6 rad,
				// and the distance is 950. The boss reappears on its own side of the hero, 950
				// away. Otherwise the angle is random and the distance is 600 to 880.
				num2 = MathF.Atan2(vector.Y, vector.X) + ((float)random.NextDouble() - 0.5f) * 1.2f;
			}
			float num3 = (flag2 ? 950f : (600f + (float)random.NextDouble() * 280f));
			DashTarget = ClampToArena(hero.Position + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3, 320f);
			phaseState = PhaseState.Dash2;
			StateTimer = 0f;
			GetBoss().CooldownTimer = 99f;
			GetBoss().ActiveSprite()?.Show(Localization.LocalizedText.BossVanishLine(), 0.5f, false);
			return true;
		case PhaseState.Dash2:
			StateTimer += deltaTime;
			// The boss fades linearly over 0.5. The impact effect plays at the old position before
			// the teleport, and the implosion effect plays at the new one.
			GetBoss().Opacity = 1f - MathHelper.Clamp(StateTimer / 0.5f, 0f, 1f);
			if (StateTimer >= 0.5f)
			{
				PlayDashImpact(GetBoss().Position);
				GetBoss().Position = DashTarget;
				GetBoss().ResetPath();
				FocusTarget();
				PlayImplosionEffects(GetBoss().Position);
				GetBoss().ActiveSprite()?.Show(Localization.LocalizedText.BossReappearLine(), 0.4f, false);
				phaseState = PhaseState.Recover;
				StateTimer = 0f;
			}
			return true;
		// Recover state: the boss fades in over 0.4, then goes back to Aim. DashCooldown restarts
		// at 3 to 5 when enraged, otherwise 5.5 to 7.5.
		default:
			StateTimer += deltaTime;
			GetBoss().Opacity = MathHelper.Clamp(StateTimer / 0.4f, 0f, 1f);
			if (StateTimer >= 0.4f)
			{
				GetBoss().Opacity = 1f;
				GetBoss().CooldownTimer = 0.1f;
				phaseState = PhaseState.Aim;
				DashCooldown = (IsEnraged ? 3f : 5.5f) + (float)random.NextDouble() * 2f;
			}
			return true;
		}
	}

	private static void PlayDashImpact(Vector2 position)
	{
		ParticleSystem particleSystem = MainGame.Instance().Particles();
		particleSystem?.SpawnShockwaveRing(position, 620f, DarkColor, 0.6f, 12f);
		particleSystem?.SpawnShockwaveRing(position, 380f, LightColor, 0.45f, 8f);
		particleSystem?.SpawnGlowingUpwardParticles(position, 22, LightColor, 2.2f);
		particleSystem?.SpawnGlowingUpwardParticles(position, 10, DarkColor, 3f);
	}

	private static void PlayImplosionEffects(Vector2 position)
	{
		ParticleSystem particleSystem = MainGame.Instance().Particles();
		particleSystem?.SpawnImplosion(position, 480f, 26, LightColor);
		particleSystem?.SpawnGlowingSpiralParticles(position, 10, DarkColor, 1.1f);
	}

	/// <summary>
	/// Four volleys 0.35 apart. The attack ends at 1.6, after the last volley at 1.4.
	/// </summary>
	private static void RunSpiralStages()
	{
		float[] array = new float[4] { 0.35f, 0.7f, 1.05f, 1.4f };
		while (StageIndex < array.Length && ElapsedTime >= array[StageIndex])
		{
			FireSpiralVolley(StageIndex);
			StageIndex++;
		}
		if (ElapsedTime >= 1.6f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Eleven shots fan 2.1 rad (about 120 degrees) around the hero's direction, 0.21 rad apart.
	/// Shot 5 points straight at the hero and is the only one passing manual. Odd stages shift the
	/// fan by 0.105 rad, half a spacing, so alternate volleys cover each other's gaps.
	/// </summary>
	private static void FireSpiralVolley(int stage)
	{
		MainGame game = MainGame.Instance();
		Hero hero = game.Hero;
		Vector2 origin = GetBoss().Position;
		// +X is the fallback aim when there is no hero or the hero sits on the boss, so the fan
		// always has a direction.
		Vector2 vector = ((hero != null) ? (hero.Position - origin) : new Vector2(1f, 0f));
		if (vector == Vector2.Zero)
		{
			vector = new Vector2(1f, 0f);
		}
		float num = MathF.Atan2(vector.Y, vector.X);
		float num2 = (float)(stage % 2) * 0.105f;
		BossProjectiles.ProjectileKind arg = ((stage % 2 == 0) ? BossProjectiles.ProjectileKind.Frost : BossProjectiles.ProjectileKind.Fire);
		long num3 = ComputeScaledDamage(0.65);
		// At stage 3 the base speed is 725, which FireProjectile raises to 855.5.
		float num4 = 560f + (float)stage * 55f;
		for (int i = 0; i < 11; i++)
		{
			float num5 = num - 1.05f + 2.1f * (float)i / 10f + num2;
			Vector2 vector2 = new Vector2(MathF.Cos(num5), MathF.Sin(num5));
			FireProjectile(origin + vector2 * 240f, vector2, num4, arg, num3, 4.5f, 22f, 0f, i == 5);
		}
		game.Particles()?.SpawnNovaPulse(origin, 520f, BossProjectiles.GetColor(arg), 30, 420f, 20, 0.8f);
		game.Camera?.Shake(4f, 0.2f);
	}

	/// <summary>
	/// A four-armed cross turns at 1.75 rad/s (2.2 when enraged), signed by SpinDirection.
	/// Subtracting the interval keeps the leftover, so the fire rate does not depend on frame time.
	/// A 0.2 frame at 0.095 fires twice and carries 0.01.
	/// </summary>
	private static void UpdateSpinAttack(float deltaTime)
	{
		SpinAngle += (IsEnraged ? 2.2f : 1.75f) * (float)SpinDirection * deltaTime;
		SpinTick += deltaTime;
		float num = (IsEnraged ? 0.08f : 0.095f);
		while (SpinTick >= num)
		{
			SpinTick -= num;
			long num2 = ComputeScaledDamage(0.55);
			for (int i = 0; i < 4; i++)
			{
				float num3 = SpinAngle + (float)Math.PI * 2f * (float)i / 4f;
				Vector2 vector = new Vector2(MathF.Cos(num3), MathF.Sin(num3));
				FireProjectile(GetBoss().Position + vector * 230f, vector, 340f, (i % 2 == 0) ? BossProjectiles.ProjectileKind.Frost : BossProjectiles.ProjectileKind.Shadow, num2, 6f, 20f, 0f, manual: false);
			}
		}
		if (ElapsedTime >= 3.2f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Three stages, each firing a homing, manual Fire shot at the hero plus two faster Arcane
	/// shots either side. The side shots are offset by 0.22 of the perpendicular, about 12.4
	/// degrees.
	/// </summary>
	private static void RunBeamStages()
	{
		float[] array = new float[3] { 0.45f, 0.85f, 1.25f };
		while (StageIndex < array.Length && ElapsedTime >= array[StageIndex])
		{
			StageIndex++;
			MainGame game = MainGame.Instance();
			Hero hero = game.Hero;
			Vector2 origin = GetBoss().Position;
			Vector2 vector = ((hero != null) ? (hero.Position - origin) : new Vector2(1f, 0f));
			if (vector == Vector2.Zero)
			{
				vector = new Vector2(1f, 0f);
			}
			// The direction must be unit length so that the 0.22 perpendicular offset and the 260
			// spawn distance stay fixed, whatever the hero's range.
			vector.Normalize();
			FireProjectile(origin + vector * 260f, vector, 400f, BossProjectiles.ProjectileKind.Fire, ComputeScaledDamage(1.0), 6f, 30f, 0.95f, manual: true);
			Vector2 vector2 = new Vector2(0f - vector.Y, vector.X);
			for (int i = -1; i <= 1; i += 2)
			{
				Vector2 vector3 = vector + vector2 * (0.22f * (float)i);
				vector3.Normalize();
				FireProjectile(origin + vector3 * 260f, vector3, 640f, BossProjectiles.ProjectileKind.Arcane, ComputeScaledDamage(0.6), 4.5f, 22f, 0f, manual: false);
			}
			game.Particles()?.SpawnGlowingExplosionParticles(origin + vector * 300f, 10, MainColor, 1f);
			game.Camera?.Shake(4f, 0.2f);
		}
		if (ElapsedTime >= 1.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Nothing happens before 0.85. After that, a ray from the boss sweeps at OrbitSpeed. Every
	/// 0.16 a Shadow shot appears somewhere along it, between 500 and 500 + 0.7 times the arena
	/// radius, moving perpendicular to it in a random direction.
	/// </summary>
	private static void UpdateOrbitShots(float deltaTime)
	{
		MainGame game = MainGame.Instance();
		if (!(ElapsedTime < 0.85f))
		{
			OrbitAngle += OrbitSpeed * deltaTime;
			Vector2 vector = new Vector2(MathF.Cos(OrbitAngle), MathF.Sin(OrbitAngle));
			ShotTimer += deltaTime;
			if (ShotTimer >= 0.16f)
			{
				// The timer is reset to 0 instead of having 0.16 subtracted, so any overshoot in a
				// frame is dropped.
				ShotTimer = 0f;
				float num = 500f + (float)random.NextDouble() * (GetArenaRadius() * 0.7f);
				Vector2 vector2 = new Vector2(0f - vector.Y, vector.X) * ((random.Next(2) == 0) ? 1f : (-1f));
				FireProjectile(GetBoss().Position + vector * num, vector2, 260f, BossProjectiles.ProjectileKind.Shadow, ComputeScaledDamage(0.5), 4f, 20f, 0f, manual: false);
			}
			OrbitShotTimer -= deltaTime;
			Hero hero = game.Hero;
			if (OrbitShotTimer <= 0f && hero != null && !hero.IsDead())
			{
				Vector2 vector3 = hero.Position - GetBoss().Position;
				float num2 = Vector2.Dot(vector3, vector);
				// Projects the hero onto the ray. A hit needs an along-ray distance between 250
				// and the arena radius and a sideways distance under 110. For example, 600 along
				// and 80 off hits. A hit arms a 0.28 pause before the next check can damage.
				if (num2 > 250f && num2 < GetArenaRadius() && (vector3 - vector * num2).Length() < 110f)
				{
					OrbitShotTimer = 0.28f;
					if (TryDamageTarget(0.5, hero.Position))
					{
						hero.ApplyBurn(ComputeScaledDamage(0.08), 2f);
					}
				}
			}
			if (ElapsedTime >= 3.15f)
			{
				FinishAttack();
			}
		}
	}

	/// <summary>
	/// Random angle plus the square root of a uniform value spreads points evenly over a disk of
	/// radius map.Zoom() * 0.92 around map.Origin2(). Brightness rises with index, so with 18 motes
	/// the last is 2.67.
	/// </summary>
	private static void SpawnEmbers(Vector2 focus)
	{
		DungeonMap map = MainGame.Instance().tileMap;
		Vector2 vector = map.Origin2();
		float num = map.Zoom() * 0.92f;
		int num2 = (IsEnraged ? 18 : 14);
		for (int i = 0; i < num2; i++)
		{
			float num3 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			float num4 = MathF.Sqrt((float)random.NextDouble()) * num;
			EmberSpots.Add(new Mote
			{
				Position = vector + new Vector2(MathF.Cos(num3), MathF.Sin(num3)) * num4,
				Brightness = 0.8f + (float)i * 0.11f
			});
		}
		// Four more motes go in a ring 130 to 460 around focus, clamped by ClampToArena with 200,
		// at brightness 1.0, 1.3, 1.6 and 1.9.
		for (int j = 0; j < 4; j++)
		{
			float num5 = (float)random.NextDouble() * ((float)Math.PI * 2f);
			EmberSpots.Add(new Mote
			{
				Position = ClampToArena(focus + new Vector2(MathF.Cos(num5), MathF.Sin(num5)) * (130f + (float)random.NextDouble() * 330f), 200f),
				Brightness = 1f + (float)j * 0.3f
			});
		}
	}

	/// <summary>
	/// At 1.4 the line shows and ChargePhase becomes 1. The strike point then follows the hero
	/// until 2.1 and is fixed for the last 0.4 before the bolt at 2.5. Before 1.4, neither
	/// ChargeCenter nor the focus is touched.
	/// </summary>
	private static void RunChargeSequence()
	{
		MainGame game = MainGame.Instance();
		Hero hero = game.Hero;
		if (ChargePhase == 0 && ElapsedTime >= 1.4f)
		{
			ChargePhase = 1;
			GetBoss().ActiveSprite()?.Show(Localization.LocalizedText.BossChargeLine(), 1.45f, false);
		}
		if (ChargePhase == 1 && !ChargeFired)
		{
			if (ElapsedTime < 2.1f && hero != null && !hero.IsDead())
			{
				ChargeCenter = hero.Position;
			}
			SetFocusOffset(ChargeCenter);
		}
		if (!ChargeFired && ElapsedTime >= 2.5f)
		{
			ChargeFired = true;
			ParticleSystem particleSystem = game.Particles();
			// The arcs start from a point offset (-300, -1400) from the target.
			Vector2 vector = ChargeCenter + new Vector2(-300f, -1400f);
			particleSystem?.SpawnLightningArc(vector, ChargeCenter, FlashColor, 1.7f);
			particleSystem?.SpawnLightningArc(vector, ChargeCenter, Color.White, 1.2f);
			particleSystem?.SpawnNovaPulse(ChargeCenter, 620f, FlashColor, 40, 480f, 26, 0.9f);
			particleSystem?.SpawnShockwaveRing(ChargeCenter, 520f, Color.White, 0.5f, 10f);
			game.Camera?.Shake(12f, 0.45f);
			if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, ChargeCenter) < 320f)
			{
				TryDamageTarget(1.4, hero.Position);
			}
			for (int i = 0; i < 10; i++)
			{
				float num = (float)Math.PI*2f * (float)i / 10f;
				Vector2 vector2 = new Vector2(MathF.Cos(num), MathF.Sin(num));
				FireProjectile(ChargeCenter + vector2 * 60f, vector2, 480f, BossProjectiles.ProjectileKind.Lightning, ComputeScaledDamage(0.6), 3.5f, 20f, 0f, manual: false);
			}
		}
		if (ElapsedTime >= 2.9f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Pulses at 0.6 and 1.2 each try to summon two bolts. SpawnSummonedBolt's cap of 6 can stop
	/// some of them.
	/// </summary>
	private static void RunNovaPulseStages()
	{
		float[] array = new float[2] { 0.6f, 1.2f };
		while (NovaStage < array.Length && ElapsedTime >= array[NovaStage])
		{
			NovaStage++;
			MainGame game = MainGame.Instance();
			game.Particles()?.SpawnNovaPulse(GetBoss().Position, 460f, LightColor, 26, 390f, 18, 0.8f);
			game.Camera?.Shake(4f, 0.2f);
			for (int i = 0; i < 2; i++)
			{
				SpawnSummonedBolt();
			}
		}
		if (ElapsedTime >= 1.8f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// A variant of SpawnBolt with a cap of 6, a spread of up to 320 on each axis, 1.8% of
	/// MaxHealth (at least 1), 1.3 times the boss speed and different trailing spawn arguments.
	/// </summary>
	private static void SpawnSummonedBolt()
	{
		if (!(GetBoss() == null) && ActiveBolts.Count < 6)
		{
			MainGame game = MainGame.Instance();
			Vector2 vector = ClampToArena(GetBoss().Position + new Vector2(random.Next(-320, 321), random.Next(-320, 321)), 220f);
			long num = Math.Max(1L, (long)((double)GetBoss().MaxHealth * 0.018));
			long num2 = ComputeScaledDamage(0.4);
			int num3 = (int)Math.Round((double)GetBoss().MoveSpeed * 1.3);
			Creature bolt = game.Enemies.Spawn(vector, num, num3, num2, 14, 230);
			if (bolt != null)
			{
				ActiveBolts.Add(bolt);
			}
			game.Particles()?.SpawnMeteorShockwave(vector, 220f, LightColor, new Color(30, 20, 50), 0.8f);
			game.Particles()?.SpawnGlowingUpwardParticles(vector, 8, DarkColor, 1.4f);
		}
	}

	/// <summary>
	/// Arms the pillar ring once after 0.6, unless one is still running. PillarTimer is counted
	/// down only by UpdatePillars, so the ring lasts 7 and outlives this attack, which ends at 1.3.
	/// </summary>
	private static void StartPillars()
	{
		if (PillarTimer <= 0f && ElapsedTime >= 0.6f)
		{
			PillarTimer = 7f;
			PillarAngle = (float)random.NextDouble() * ((float)Math.PI * 2f);
			PillarCooldown = 0f;
			MainGame game = MainGame.Instance();
			game.Particles()?.SpawnShockwaveRing(GetBoss().Position, 700f, DarkColor, 0.7f, 12f);
			game.Particles()?.SpawnGlowingSpiralParticles(GetBoss().Position, 16, DarkColor, 1.4f);
		}
		if (ElapsedTime >= 1.3f)
		{
			FinishAttack();
		}
	}

	private static void UpdatePillars(float deltaTime)
	{
		// A boss that is missing or out of health cancels the ring at once.
		if (!(PillarTimer <= 0f))
		{
			if (GetBoss() == null || !GetBoss().HasHealth())
			{
				PillarTimer = 0f;
				return;
			}
			PillarTimer -= deltaTime;
			PillarAngle += 1.6f * deltaTime;
			// During PillarCooldown the timer and angle keep advancing. Only the hit test is
			// skipped.
			if (PillarCooldown > 0f)
			{
				PillarCooldown -= deltaTime;
				return;
			}
			Hero hero = MainGame.Instance().Hero;
			if (hero == null || hero.IsDead())
			{
				return;
			}
			float num = GetPillarRadius();
			for (int i = 0; i < 10; i++)
			{
				Vector2 vector = GetPillarPoint(i, num);
				// The first pillar within 120 of the hero ends the scan. Damage is applied at the
				// pillar's point, and slow follows only a hit. The 0.5 cooldown is set even when
				// TryDamageTarget fails.
				if (!(Vector2.Distance(hero.Position, vector) >= 120f))
				{
					if (TryDamageTarget(0.5, vector))
					{
						hero.ApplyTimeSlow(0.2f, 2f);
					}
					PillarCooldown = 0.5f;
					break;
				}
			}
		}
	}

	/// <summary>
	/// progress runs 0 to 1 over the ring's 7. sin(3π·progress) gives one and a half cycles: 340 at
	/// the start, 450 at progress 1/6, 230 at 1/2, 450 at 5/6, and back to 340 at the end.
	/// </summary>
	private static float GetPillarRadius()
	{
		float progress = 1f - PillarTimer / 7f;
		return 340f + MathF.Sin(progress * (float)Math.PI * 3f) * 110f;
	}

	/// <summary>
	/// Ten points 36 degrees apart, offset by the turning PillarAngle.
	/// </summary>
	private static Vector2 GetPillarPoint(int index, float radius)
	{
		float num = PillarAngle + (float)Math.PI * 2f * (float)index / 10f;
		return GetBoss().Position + new Vector2(MathF.Cos(num), MathF.Sin(num)) * radius;
	}

	/// <summary>
	/// The stage number doubles as the wave count. Stage 1 fires one wave of 18 shots with no gaps;
	/// stage 3 fires three waves of 26 shots with two gaps.
	/// </summary>
	private static void RunStompSequence()
	{
		if (StompStage == 0 && ElapsedTime >= 0.55f)
		{
			FireStomp(StompStage = 1, 18, 0);
		}
		if (StompStage == 1 && ElapsedTime >= 1f)
		{
			StompStage = 2;
			GetBoss().ActiveSprite()?.Show(Localization.LocalizedText.BossStompLine(), 1.2f, false);
		}
		if (StompStage == 2 && ElapsedTime >= 1.65f)
		{
			FireStomp(StompStage = 3, 26, 2);
		}
		if (ElapsedTime >= 2.5f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Gaps are spaced evenly from a random gapAngle, π apart when there are two. Each removes
	/// shots within 0.3 rad of it. With gaps 0 the inner loop never runs and the ring is full.
	/// </summary>
	private static void FireStomp(int waves, int shots, int gaps)
	{
		MainGame game = MainGame.Instance();
		Vector2 origin = GetBoss().Position;
		ParticleSystem particleSystem = game.Particles();
		particleSystem?.SpawnMeteorShockwave(origin, 900f, DarkColor, new Color(60, 40, 20), 1.5f);
		particleSystem?.SpawnShockwaveRing(origin, 900f, Color.White, 0.6f, 12f);
		game.Camera?.Shake((waves > 1) ? 20f : 12f, (waves > 1) ? 0.7f : 0.4f);
		for (int i = 0; i < waves; i++)
		{
			// Each extra wave starts 420 further back in Age, so rings follow one another outward.
			PendingBursts.Add(new Drop
			{
				Position = origin,
				Age = (float)(-i) * 420f,
				Speed = 2400f
			});
		}
		float gapAngle = (float)random.NextDouble() * ((float)Math.PI * 2f);
		long num = ComputeScaledDamage(0.7);
		for (int j = 0; j < shots; j++)
		{
			float num2 = (float)Math.PI * 2f * (float)j / (float)shots;
			bool flag = false;
			for (int l = 0; l < gaps && !flag; l++)
			{
				flag = System.Math.Abs(MathHelper.WrapAngle(num2 - gapAngle - (float)Math.PI * 2f * (float)l / (float)gaps)) < 0.3f;
			}
			if (!flag)
			{
				Vector2 vector = new Vector2(MathF.Cos(num2), MathF.Sin(num2));
				FireProjectile(origin + vector * 260f, vector, 500f, BossProjectiles.ProjectileKind.Lightning, num, 4.5f, 22f, 0f, j % 8 == 0);
			}
		}
	}

	/// <summary>
	/// num keeps the stage before the increment. Stage 0 also places seven Puffs on a 520 ring. The
	/// single gap of ±0.32 rad turns 0.8 per stage from SpinAngle, which the spin attack also
	/// changes.
	/// </summary>
	private static void RunBurstWaves()
	{
		float[] array = new float[3] { 0.5f, 0.95f, 1.4f };
		while (StageIndex < array.Length && ElapsedTime >= array[StageIndex])
		{
			int num = StageIndex++;
			MainGame game = MainGame.Instance();
			Vector2 origin = GetBoss().Position;
			if (num == 0)
			{
				for (int i = 0; i < 7; i++)
				{
					float num2 = (float)Math.PI * 2f * (float)i / 7f;
					PendingWaves.Add(new Puff
					{
						Position = origin + new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * 520f,
						Radius = 4f,
						Opacity = 0.3f
					});
				}
			}
			float num3 = SpinAngle + (float)num * 0.8f;
			// Stage 1 is Arcane and the others Fire. Speed grows 65 per stage, from 480 to 610.
			BossProjectiles.ProjectileKind arg = ((num == 1) ? BossProjectiles.ProjectileKind.Arcane : BossProjectiles.ProjectileKind.Fire);
			float num4 = 480f + (float)num * 65f;
			long num5 = ComputeScaledDamage(0.7);
			for (int j = 0; j < 26; j++)
			{
				float num6 = (float)Math.PI * 2f * (float)j / 26f;
				if (!(System.Math.Abs(MathHelper.WrapAngle(num6 - num3)) < 0.32f))
				{
					Vector2 vector = new Vector2(MathF.Cos(num6), MathF.Sin(num6));
					FireProjectile(origin + vector * 250f, vector, num4, arg, num5, 5f, 23f, 0f, j % 9 == 0);
				}
			}
			game.Particles()?.SpawnFireNova(origin, 480f, 36);
			game.Camera?.Shake(6f, 0.25f);
		}
		if (ElapsedTime >= 1.7f)
		{
			FinishAttack();
		}
	}

	/// <summary>
	/// Follows the hero until 0.69, then holds SlamCenter until 1.15. The ElapsedTime - deltaTime
	/// test makes the slam fire only on the crossing frame.
	/// </summary>
	private static void RunSlamPhase(float deltaTime)
	{
		MainGame game = MainGame.Instance();
		Hero hero = game.Hero;
		if (ElapsedTime < 0.69f && hero != null && !hero.IsDead())
		{
			SlamCenter = hero.Position;
		}
		if (ElapsedTime < 1.15f)
		{
			SetFocusOffset(SlamCenter);
			return;
		}
		if (ElapsedTime - deltaTime < 1.15f)
		{
			ParticleSystem particleSystem = game.Particles();
			particleSystem?.SpawnImplosion(SlamCenter, 420f, 26, LightColor);
			particleSystem?.SpawnShockwaveRing(SlamCenter, 420f, DarkColor, 0.5f, 10f);
			particleSystem?.SpawnLightningArc(GetBoss().Position, SlamCenter, LightColor, 1.2f);
			if (hero != null && !hero.IsDead() && Vector2.Distance(hero.Position, SlamCenter) < 330f && TryDamageTarget(0.9, hero.Position))
			{
				Vector2 vector = GetBoss().Position - hero.Position;
				float num = vector.Length();
				// The pull is the distance beyond 300. A hero 450 away gets 150 toward the boss.
				if (num > 300f)
				{
					hero.ApplyKnockback(vector, num - 300f);
				}
				hero.ApplyTimeSlow(0.3f, 2.5f);
				FloatingText.Spawn(Localization.LocalizedText.SlamPullText(), Localization.LocalizedText.SlamPullSubText(), hero.Position + new Vector2(0f, -160f), LightColor, false, false, (Texture2D)null, false, false, 1.6f, false, 0f);
				game.Camera?.Shake(9f, 0.35f);
			}
			for (int i = 0; i < 8; i++)
			{
				// Eight Frost shots 45 degrees apart, rotated 0.2 rad, always fire from the slam
				// point, whether or not the hero was hit.
				float num2 = (float)Math.PI * 2f * (float)i / 8f + 0.2f;
				Vector2 vector2 = new Vector2(MathF.Cos(num2), MathF.Sin(num2));
				FireProjectile(SlamCenter + vector2 * 60f, vector2, 420f, BossProjectiles.ProjectileKind.Frost, ComputeScaledDamage(0.55), 3.5f, 20f, 0f, manual: false);
			}
		}
		if (ElapsedTime >= 1.65f)
		{
			FinishAttack();
		}
	}
}
