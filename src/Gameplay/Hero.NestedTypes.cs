/*
 * Keeps the hero's movement state and the helpers that pick a walkable goal, ask
 * Creature.PathFinder for a route and then shorten it by line of sight. It also holds static skill
 * lookup tables, shared colors and small state arrays. The rest is small nested classes that carry
 * captured values for damage and particle effects, each exposing parameterless methods to run
 * later. Movement runs in a fixed order: ComputePath fills AttachedMarks and resets PathIndex,
 * then SmoothPath rewrites AttachedMarks in place, using SmoothedPath as scratch space.
 */
using System;
using System.Collections.Generic;
using Boss;
using f;
using Game;
using Microsoft.Xna.Framework;
using EvvaBex;
using Gameplay.Ui;

namespace Gameplay
{
	public partial class Hero
	{
		public Vector2 Position;

		/// <summary>
		/// Null means there is no destination, and ComputePath then does nothing.
		/// </summary>
		private Vector2? MoveTarget = null;

		/// <summary>
		/// Holds the current route and is rewritten by ComputePath and SmoothPath. An empty list
		/// after SmoothPath means the start can see the end directly.
		/// </summary>
		private List<Creature.PathNode> AttachedMarks;

		/// <summary>
		/// Index of the next node to follow, reset to 0 whenever a new path is computed.
		/// </summary>
		private int PathIndex = 0;

		/// <summary>
		/// Also used as the Assassin w skill duration in GetSkillInfo.
		/// </summary>
		internal const float RingThickness = 0.45f;

		/// <summary>
		/// Scratch list that SmoothPath fills and then copies back into AttachedMarks.
		/// </summary>
		private readonly List<Creature.PathNode> SmoothedPath;

		/// <summary>
		/// Returns the target unchanged unless the hero is suspended and the target is not clear of
		/// walls. In that case it searches rings outward from the target for the first clear point.
		/// </summary>
		private Vector2 FindUnblockedPoint(DungeonMap map, Vector2 target)
		{
			if (!this.IsSuspended() || this.IsClearOfWalls(map, target))
			{
				return target;
			}
			// Points from the target back toward the hero's offset position, so the search tries
			// the side facing the hero first. A zero vector falls back to angle 0.
			Vector2 away = this.Position + this.HeroOffset() - target;
			float baseAngle = ((away == Vector2.Zero) ? 0f : MathF.Atan2(away.Y, away.X));
			// There are 50 rings at radii 30, 60, …, 1500. If none has a clear point, the original
			// target is returned at the end.
			for (float radius = 30f; radius <= 1500f; radius += 30f)
			{
				// Small rings get 12 samples (30° apart) and larger rings get 20 (18° apart), so
				// the spacing along the arc stays closer.
				int steps = ((radius < 240f) ? 12 : 20);
				for (int step = 0; step < steps; step++)
				{
					// The offsets alternate around the base angle: steps 0..4 give 0, +1, −1, +2,
					// −2. With 12 steps they run up to +6 (180°), so every direction is tried
					// exactly once, nearest to the base angle first.
					int offset = (step + 1) / 2 * ((step % 2 == 0) ? -1 : 1);
					float angle = baseAngle + (float)offset * (MathF.PI * 2f / (float)steps);
					Vector2 candidate = target + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;
					if (this.IsClearOfWalls(map, candidate))
					{
						return candidate;
					}
				}
			}
			return target;
		}

		/// <summary>
		/// Does nothing without tiles or a MoveTarget. Otherwise it passes the current list to
		/// FindPath and stores the result.
		/// </summary>
		private void ComputePath(DungeonMap map)
		{
			if (map?.Tiles == null || !this.MoveTarget.HasValue)
			{
				return;
			}
			// Both endpoints are shifted by the same HeroOffset, so the path is found for the
			// hero's offset point rather than its raw Position.
			Vector2 offset = this.HeroOffset();
			this.AttachedMarks = Creature.PathFinder.FindPath(this.Position + offset, this.MoveTarget.Value + offset, map, null, this.GetLevel(), this.AttachedMarks);
			// Following restarts at the first node of the new path.
			this.PathIndex = 0;
		}

		/// <summary>
		/// Greedy line-of-sight thinning: from the current point, it jumps to the farthest node it
		/// can see within a 14-node window, then repeats from that node.
		/// </summary>
		private void SmoothPath(DungeonMap map, Vector2 start, Vector2 end)
		{
			if (map?.Tiles == null || this.AttachedMarks == null)
			{
				return;
			}
			// A clear straight line makes every node redundant, so the list is emptied.
			if (this.HasClearLine(map, start, end))
			{
				this.AttachedMarks.Clear();
				return;
			}
			int count = this.AttachedMarks.Count;
			if (count == 0)
			{
				return;
			}
			int index;
			int first;
			// Node 0 is skipped when the start already sees node 1. With a single node there is
			// nothing to skip.
			if (count <= 1 || !this.HasClearLine(map, start, this.AttachedMarks[1].Center))
			{
				first = 0;
				index = first;
			}
			else
			{
				first = 1;
				index = first;
			}
			this.SmoothedPath.Clear();
			Vector2 from = start;
			while (index < count)
			{
				int best = index;
				// This probes a window of up to 14 nodes ahead, halving the gap each time, and
				// stops at the first visible node. For example, index 3 with 30 nodes tries 17,
				// 10, 6 and 4. If none is visible, best stays at index and the node itself is
				// kept, so the walk always advances.
				for (int probe = Math.Min(count - 1, index + 14); probe > index; probe = index + (probe - index) / 2)
				{
					if (this.HasClearLine(map, from, this.AttachedMarks[probe].Center))
					{
						best = probe;
						break;
					}
				}
				this.SmoothedPath.Add(this.AttachedMarks[best]);
				from = this.AttachedMarks[best].Center;
				index = best + 1;
			}
			// The last kept node is dropped if the point before it (or the start, when only one
			// remains) can see the end.
			int smoothedCount = this.SmoothedPath.Count;
			if (smoothedCount > 0)
			{
				Vector2 previous = ((smoothedCount >= 2) ? this.SmoothedPath[smoothedCount - 2].Center : start);
				if (this.HasClearLine(map, previous, end))
				{
					this.SmoothedPath.RemoveAt(smoothedCount - 1);
				}
			}
			this.AttachedMarks.Clear();
			this.AttachedMarks.AddRange(this.SmoothedPath);
		}

		/// <summary>
		/// Maps a class and skill-kind pair to a label and duration, returning true on a match. The
		/// out values are reset first, so a false result always leaves null, 0 and false.
		/// </summary>
		internal static bool GetSkillInfo(HeroAbility ability, out string label, out float duration, out bool usesAbilityValue)
		{
			label = null;
			duration = 0f;
			usesAbilityValue = false;
			if (ability == null)
			{
				return false;
			}
			switch (ability.jej)
			{
			case HeroClass.Assassin:
				switch (ability.jem)
				{
				case SkillKind.w:
					label = Localization.LocalizedText.XH();
					duration = RingThickness;
					return true;
				case SkillKind.X:
					label = Localization.LocalizedText.Xh();
					duration = 0.5f;
					return true;
				case SkillKind.x:
					label = Localization.LocalizedText.XI();
					duration = 0.47f;
					return true;
				case SkillKind.Y:
					label = Localization.LocalizedText.Xj();
					duration = 0.3f;
					return true;
				case SkillKind.y:
					label = Localization.LocalizedText.EA();
					// Only this skill reads the ability value, with a floor of 0.5. For example, a
					// jep of 0.2 gives 0.5 and a jep of 1.4 gives 1.4. It is also the only case
					// that sets usesAbilityValue.
					duration = Math.Max(0.5f, ability.jep);
					usesAbilityValue = true;
					return true;
				case SkillKind.Z:
					label = Localization.LocalizedText.XH();
					duration = 0.7f;
					return true;
				}
				break;
			case HeroClass.Warrior:
				switch (ability.jem)
				{
				case SkillKind.n:
					label = Localization.LocalizedText.XI();
					duration = 0.47f;
					return true;
				case SkillKind.o:
					label = Localization.LocalizedText.zj();
					duration = 0.7f;
					return true;
				// Q and u share the same label and duration.
				case SkillKind.Q:
				case SkillKind.u:
					label = Localization.LocalizedText.zj();
					duration = 0.9f;
					return true;
				}
				break;
			}
			return false;
		}

		internal static float GetAbilityDuration(HeroAbility ability)
		{
			// A missing ability or a non-positive value always gives duration 0, whatever the skill
			// kind.
			if (ability == null || ability.jep <= 0f)
			{
				return 0f;
			}
			// Each listed kind reports the ability value itself as its duration.
			switch (ability.jem)
			{
			case SkillKind.B:
			case SkillKind.H:
			case SkillKind.h:
			case SkillKind.j:
			case SkillKind.L:
			case SkillKind.m:
			case SkillKind.N:
			case SkillKind.O:
			case SkillKind.o:
			case SkillKind.Q:
			case SkillKind.q:
			case SkillKind.S:
			case SkillKind.s:
			case SkillKind.T:
			case SkillKind.t:
			case SkillKind.U:
			case SkillKind.u:
			case SkillKind.v:
			case SkillKind.w:
			case SkillKind.y:
			case SkillKind.Z:
				return ability.jep;
			default:
				// Kinds 6 through 8 also report the ability value as their duration. All other
				// unlisted kinds report 0.
				return (ability.jem >= (SkillKind)6 && ability.jem <= (SkillKind)8) ? ability.jep : 0f;
			}
		}

		internal static readonly Color AssassinColor = new Color(255, 80, 165);

		internal static readonly Color BloodColor = new Color(175, 220, 255);

		private static readonly Color DarkPurpleColor = new Color(40, 30, 90);

		internal static readonly bool DebugDrawEnabled = true;

		/// <summary>
		/// Static, so this list is shared by every Hero instance rather than kept per hero.
		/// </summary>
		private static readonly List<ProjectileState> ActiveEffects = [];

		private static long NextEffectId = -1L;

		private static readonly Color holyColor = new Color(255, 150, 70);

		private static readonly Color hellColor = new Color(235, 70, 45);

		private static readonly Color sacredColor = new Color(255, 80, 165);

		internal static readonly Color WarriorColor = new Color(235, 70, 45);

		internal static readonly Color EmberColor = new Color(255, 160, 70);

		internal static readonly Color HolyColor = new Color(110, 175, 255);

		internal static readonly Color AccentColor = new Color(190, 120, 255);

		private static readonly Color ChargeColor = new Color(190, 170, 255);

		internal static readonly Color ShadowColor = new Color(185, 110, 255);

		internal static readonly Color GlowColor = new Color(70, 25, 120);

		/// <summary>
		/// Cooldowns, Timers and Labels have 8 slots each, and Tooltips has 256. All are static and
		/// shared.
		/// </summary>
		private static readonly long[] Cooldowns = new long[8];

		private static readonly long[] Timers = new long[8];

		private static readonly string[] Labels = new string[8];

		private static readonly string[] Tooltips = new string[256];

		internal static readonly Color OrangeColor = new Color(255, 120, 70);

		internal static readonly Color RedColor = new Color(255, 62, 48);

		private static readonly Color MintColor = new Color(110, 255, 150);

		private static readonly Color DeepGreenColor = new Color(8, 44, 22);

		/// <summary>
		/// Scales only downward: a scale of 1 or more returns the duration unchanged. Otherwise the
		/// product is truncated with a floor of 1. For example, 10 at 0.25 gives 2, and 3 at 0.1
		/// gives 0.3, which truncates to 0 and is raised to 1.
		/// </summary>
		private static long ScaleDuration(long duration, ref ScalarValue scale)
		{
			if (scale.Value >= 1f)
			{
				return duration;
			}
			return Math.Max(1L, (long)((double)duration * (double)scale.Value));
		}

		/// <summary>
		/// Tests an 80×56 box centred on position plus point.Position. It reports blocked if any of
		/// the four corners or the centre hits IsBlockedAt on point.Owner.
		/// </summary>
		private static bool IsHitBoxOverlapping(Vector2 position, ref TrackedPoint point)
		{
			// position is a value parameter, so this shift does not reach the caller.
			position += point.Position;
			float left = position.X - 40f;
			float right = position.X + 40f;
			float top = position.Y - 28f;
			float bottom = position.Y + 28f;
			return point.Owner.IsBlockedAt(left, top) || point.Owner.IsBlockedAt(right, top) || point.Owner.IsBlockedAt(left, bottom) || point.Owner.IsBlockedAt(right, bottom) || point.Owner.IsBlockedAt(position.X, position.Y);
		}

		/// <summary>
		/// Traces a flattened ellipse around the anchor: 135 units horizontally and 135 × 0.55 =
		/// 74.25 vertically. Angle 0 gives anchor + (135, 0).
		/// </summary>
		private static Vector2 GetOrbitPoint(float angle, ref AnchorPoint2 anchor)
		{
			return anchor.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle) * 0.55f) * 135f;
		}

		/// <summary>
		/// Returns the position untouched when the flag is inactive. Otherwise it passes the
		/// coordinates through Camera.a.
		/// </summary>
		private static Vector2 ApplyAnchor(Vector2 position, ref ActiveFlag flag)
		{
			if (!flag.Active)
			{
				return position;
			}
			return Camera.a(position.X, position.Y);
		}

		private class ProjectileState
		{
			public Tier Kind;

			public Vector2 Origin;

			public Vector2 Target;

			public double StartTime;

			public float Duration;

			public float Size;

			public float Rotation;

			public int Seed;

			public Hero Owner;

			/// <summary>
			/// Alpha starts fully opaque.
			/// </summary>
			public float Alpha = 1f;
		}

		private class OrbitingOrb
		{
			public Vector2 Position;

			public float Angle;

			public float Speed;

			public float Age;
		}

		private class Bomb
		{
			public Vector2 Position;

			public float Timer;

			public float Radius;
		}

		private class ChainLink
		{
			public Vector2 Start;

			public Vector2 End;

			public float Life;

			public Creature Target;

			public float Delay;

			public long Damage;
		}

		private class TimedPulse
		{
			public Vector2 Position;

			public float Timer;

			public long Damage;
		}

		private class DelayedAction
		{
			public float Delay;

			public Action Callback;
		}

		private class FadingOrb
		{
			public Vector2 Position;

			public float Life;

			public float Size;

			public Color Tint;

			public bool Additive;
		}

		internal class ImpactSettings
		{
			public float Radius;

			public float Duration;

			public float Intensity;

			public bool Enabled;

			public Color PrimaryColor;

			public float Thickness;

			public Color SecondaryColor;

			public float Delay;

			/// <summary>
			/// The defaults for Range and Scale apply unless a caller overrides them.
			/// </summary>
			public float Range = 200f;

			public float Scale = 1.15f;
		}

		public struct EffectSpec
		{
			/// <summary>
			/// A default-constructed spec has Range 0 and so counts as invalid. Create relies on
			/// this to signal rejected input.
			/// </summary>
			public bool IsValid()
			{
				return this.Range > 0f;
			}

			public static EffectSpec Create(float range, float arc, uint primaryColor, uint secondaryColor)
			{
				// Non-finite values or a non-positive range return default, which IsValid reports
				// as false.
				if (!float.IsFinite(range) || !float.IsFinite(arc) || range <= 0f)
				{
					return default;
				}
				// Range is clamped to [BeamLength, 1500] and arc to [0.2, π]. Both colours have
				// alpha forced to 255, so the alpha bits of the packed inputs are ignored.
				return new EffectSpec
				{
					Range = MathHelper.Clamp(range, BeamLength, 1500f),
					Arc = MathHelper.Clamp(arc, 0.2f, MathF.PI),
					PrimaryColor = new Color(primaryColor)
					{
						A = byte.MaxValue
					},
					SecondaryColor = new Color(secondaryColor)
					{
						A = byte.MaxValue
					}
				};
			}

			public float Range;

			public float Arc;

			public Color PrimaryColor;

			public Color SecondaryColor;
		}

		private class ProjectileSettings
		{
			/// <summary>
			/// Each construction increments the shared static spawnCounter and keeps the new value
			/// as this instance's Id.
			/// </summary>
			public readonly ushort Id = Hero.spawnCounter += (ushort)1;

			public Vector2 Position;

			public Vector2 Velocity;

			public float Speed;

			public float Lifetime;

			public float Age;

			public long Damage;

			/// <summary>
			/// Pierce starts at 1, and Scale and DamageMultiplier at 1, so an untouched projectile
			/// is unscaled.
			/// </summary>
			public int Pierce = 1;

			public int HitCount;

			public bool IsCritical;

			public Creature Target;

			public GameContext Context;

			public float Scale = 1f;

			public float Rotation;

			public float DamageMultiplier = 1f;

			public float Delay;

			public Color? Tint;

			/// <summary>
			/// These sets are created per instance and are readonly references, so callers add to
			/// them rather than replace them.
			/// </summary>
			public readonly HashSet<int> HitIds = [];

			public readonly HashSet<int> ChainedIds = [];

			public readonly HashSet<int> ExcludedIds = [];

			public int BounceCount;

			public bool Homing;

			public readonly List<Vector2> Trail = [];

			public int Generation;

			public bool Split;

			public bool Expired;
		}

		[Serializable]
		private sealed class PathComparer
		{
			/// <summary>
			/// Orders abilities by B(), breaking ties with jeq.
			/// </summary>
			internal int Compare(HeroAbility first, HeroAbility second)
			{
				int result = first.B().CompareTo(second.B());
				if (result == 0)
				{
					return first.jeq.CompareTo(second.jeq);
				}
				return result;
			}

			internal bool IsMissing(Creature creature)
			{
				// Treats a null creature the same as one without health.
				return creature == null || !creature.HasHealth();
			}

			public static readonly PathComparer Instance = new PathComparer();

			/// <summary>
			/// Both cached delegates start out null.
			/// </summary>
			public static Comparison<HeroAbility> CompareCache;

			public static Predicate<Creature> MissingCache;
		}

		private sealed class ChainStrikeState
		{
			internal void Execute()
			{
				// Does nothing if the owner is dead or the target has no health left.
				if (this.Owner.IsDead() || !this.Target.HasHealth())
				{
					return;
				}
				// The target position is read before damage is applied, so the effects below still
				// use where the target stood.
				Vector2 targetPosition = Hero.GetAnchorPosition(this.Target);
				this.Owner.ApplyDamage(this.Target, this.Damage);
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				Vector2 direction = targetPosition - this.Owner.Position;
				// Normalizing a zero vector is avoided by falling back to +X when the owner stands
				// on the target.
				if (direction != Vector2.Zero)
				{
					direction.Normalize();
				}
				else
				{
					direction = new Vector2(1f, 0f);
				}
				// The effect entry point lies 120 units beyond the target, on the side away from
				// the owner.
				Vector2 entryPoint = targetPosition + direction * 120f;
				// Particle calls are skipped when there is no particle system, but SpawnPulse and
				// the floating text still run.
				particleSystem?.SpawnImplosion(entryPoint, 120f, 12, Hero.GlowColor);
				particleSystem?.SpawnTracerLine(entryPoint, targetPosition, Hero.ShadowColor, 8);
				particleSystem?.SpawnGlowingExplosionParticles(targetPosition, 10, Hero.ShadowColor, 0.9f);
				this.Owner.SpawnPulse(targetPosition, false);
				// The text is placed 100 units above the target.
				FloatingText.A(Localization.LocalizedText.BVJ() + this.Owner.GetLevel(), Localization.LocalizedText.BVj(), targetPosition + new Vector2(0f, -100f), Hero.ShadowColor, false, false, null, false, false, 1f, false, 0f);
			}

			public Hero Owner;

			public Creature Target;

			public long Damage;
		}

		private sealed class AftershockState
		{
			/// <summary>
			/// The echo uses 80% of the radius with the tint moved 45% toward white. Finish then
			/// uses the full radius and plain tint.
			/// </summary>
			internal void Echo()
			{
				Hero.SpawnRadialBurst(this.Position, this.Radius * 0.8f, Color.Lerp(this.Tint, Color.White, 0.45f));
			}

			internal void Finish()
			{
				Hero.SpawnRadialBurst(this.Position, this.Radius, this.Tint);
			}

			public Vector2 Position;

			public float Radius;

			public Color Tint;
		}

		private sealed class HolyNovaState
		{
			internal void Ring()
			{
				this.Particles.SpawnShockwaveRing(this.Center, this.Radius, this.Tint, 1f, 10f);
			}

			public ParticleSystem Particles;

			public Vector2 Center;

			public float Radius;

			public Color Tint;
		}

		private sealed class EffectDriver
		{
			/// <summary>
			/// Defers through the caster when there is one. Without a caster the action runs at
			/// once, so every scheduled step of an effect fires together.
			/// </summary>
			internal void Schedule(float delay, Action action)
			{
				if (this.Caster != null)
				{
					this.Caster.ScheduleAction(delay, action);
					return;
				}
				action();
			}

			/// <summary>
			/// Plays three stages: an immediate burst at half radius, then the echo after a 0.12
			/// delay and the finish after 0.24. The flash object carries the values for the
			/// deferred calls.
			/// </summary>
			internal void Burst(Vector2 center, float radius, Color tint)
			{
				Hero.ColorFlashEffect flash = new Hero.ColorFlashEffect();
				flash.Center = center;
				flash.Radius = radius;
				flash.Tint = tint;
				Hero.SpawnRadialBurst(flash.Center, flash.Radius * 0.5f, flash.Tint);
				this.Schedule(0.12f, new Action(flash.Echo));
				this.Schedule(0.24f, new Action(flash.Finish));
			}

			internal float ScaleRadius(float radius)
			{
				// When the world is ready, the radius grows by 1.75× with a floor of 750: 300
				// becomes 750 and 600 becomes 1050. Otherwise it is unchanged. Either way the
				// result is multiplied by Scale.
				return ((MainGame.Instance().IsWorldReady() ? Math.Max(radius * 1.75f, 750f) : radius) * this.Scale);
			}

			internal void Flash()
			{
				Hero.PlayExplosionEffect(this.Center, Color.Lerp(this.Tint, Color.White, 0.5f), 0.9f);
			}

			public Hero2 Caster;

			public float Scale;

			public Color Tint;

			public Vector2 Center;

			public Vector2 Target;
		}

		private sealed class ColorFlashEffect
		{
			internal void Echo()
			{
				Hero.SpawnRadialBurst(this.Center, this.Radius * 0.8f, Color.Lerp(this.Tint, Color.White, 0.45f));
			}

			internal void Finish()
			{
				Hero.SpawnRadialBurst(this.Center, this.Radius, this.Tint);
			}

			public Vector2 Center;

			public float Radius;

			public Color Tint;
		}

		/// <summary>
		/// Lets several effect objects share one tint and driver.
		/// </summary>
		private sealed class ColorHolder
		{
			public Color Tint;

			public EffectDriver Driver;
		}

		private sealed class UpwardSparkEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				// All bursts and particles are centred on the driver's Target, not its Center.
				Hero.SpawnRadialBurst(this.Holder.Driver.Target, this.Radius, this.Holder.Tint);
				Hero.SpawnRadialBurst(this.Holder.Driver.Target, this.Radius, Color.White * 0.7f);
				particleSystem?.SpawnUpwardParticles(this.Holder.Driver.Target, 14, this.Holder.Tint, 1.8f, 1f);
				particleSystem?.SpawnShockwaveRing(this.Holder.Driver.Target, this.Radius, Hero.EmberColor, 0.4f, 8f);
			}

			public float Radius;

			public Hero.ColorHolder Holder;
		}

		private sealed class WaveHolder
		{
			public float Power;

			public Hero.EffectDriver Driver;
		}

		private sealed class ForceWaveEffect
		{
			internal void Play()
			{
				// Requires Driver.Caster to be non-null, since it is dereferenced without a check,
				// unlike EffectDriver.Schedule.
				this.Holder.Driver.Caster.Nudge(this.Direction, 0.12f);
				// Sends a projectile along Direction at 3300 with the shared Power as its strength
				// argument.
				this.Holder.Driver.Caster.EmitProjectile(this.Direction, 3300f, this.Holder.Power, 1.3f, null);
				MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(this.Holder.Driver.Caster.Position, 6, this.Holder.Driver.Tint, 0.5f);
			}

			public Vector2 Direction;

			public Hero.WaveHolder Holder;
		}

		private sealed class NovaEffect
		{
			internal void Sparkle()
			{
				Hero.SpawnHealingSparkles(this.Driver.Center, this.Radius);
			}

			internal void Pulse()
			{
				Hero.PlayExplosionEffect(this.Driver.Center, this.Tint, 1.1f);
				MainGame.Instance().Particles()?.SpawnNovaPulse(this.Driver.Center, this.Radius, this.Tint, 40, 400f, 20, 0.8f);
			}

			public float Radius;

			public Color Tint;

			public Hero.EffectDriver Driver;

			public Action First;

			public Action Second;
		}

		private sealed class RadiusHolder
		{
			public float Radius;

			public Hero.EffectDriver Driver;
		}

		private sealed class RadialTracerEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				for (int i = 0; i < 8; i++)
				{
					float angle = (float)this.Step * AngleSpread + 6.2831855f * (float)i / 8f;
					Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
					particleSystem?.SpawnTracerLine(this.Holder.Driver.Center + direction * BaseSpeed, this.Holder.Driver.Center + direction * this.Holder.Radius, (i % 2 == 0) ? Color.White : Hero.ShadowColor, 10);
				}
				particleSystem?.SpawnShockwaveRing(this.Holder.Driver.Center, this.Holder.Radius, Hero.ShadowColor, 0.45f, 9f);
				particleSystem?.SpawnGlowingExplosionParticles(this.Holder.Driver.Center, 14, Hero.ShadowColor, 1.3f);
			}

			public int Step;

			public Hero.RadiusHolder Holder;
		}

		private sealed class TetherEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				// The caster part is skipped when there is no caster, while the burst at Center
				// still plays.
				bool hasCaster = this.Driver.Caster != null;
				if (hasCaster)
				{
					Vector2 offset = this.Driver.Center - this.Driver.Caster.Position;
					// Comparing the squared length with 1 means a distance over 1. It also
					// prevents normalizing a zero offset when the caster already stands at the
					// center.
					bool farEnough = offset.LengthSquared() > 1f;
					if (farEnough)
					{
						this.Driver.Caster.Nudge(Vector2.Normalize(offset), 0.18f);
					}
					particleSystem?.SpawnTracerLine(this.Driver.Caster.Position, this.Driver.Center, Hero.ShadowColor, 6);
				}
				// The final pulse is larger and white, and it adds an explosion and a 200-unit
				// ring below.
				particleSystem?.SpawnGlowingExplosionParticles(this.Driver.Center, this.Final ? 16 : 6, this.Final ? Color.White : Hero.ShadowColor, this.Final ? 1.2f : 0.7f);
				if (this.Final)
				{
					Hero.PlayExplosionEffect(this.Driver.Center, this.Driver.Tint, 1.2f);
					particleSystem?.SpawnShockwaveRing(this.Driver.Center, 200f, Hero.ShadowColor, 0.4f, 8f);
				}
			}

			public bool Final;

			public Hero.EffectDriver Driver;
		}

		private sealed class DivinePillarEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				Hero.PlayExplosionEffect(this.Driver.Center, this.Driver.Tint, 2.2f);
				particleSystem?.SpawnNovaPulse(this.Driver.Center, this.Radius, Hero.ShadowColor, 70, 500f, 36, 1.2f);
				particleSystem?.SpawnDivinePillar(this.Driver.Center, 30, Color.White, Hero.ShadowColor, 520f, BaseSpeed);
				particleSystem?.SpawnGlowingExplosionParticles(this.Driver.Center, 24, Hero.GlowColor, 1.6f);
				Hero.SpawnRadialBurst(this.Driver.Center, this.Radius, this.Driver.Tint);
			}

			public float Radius;

			public Hero.EffectDriver Driver;
		}

		private sealed class MeteorEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				Hero.PlayExplosionEffect(this.Driver.Center, Hero.WarriorColor, 2f);
				particleSystem?.SpawnMeteorShockwave(this.Driver.Center, this.Radius, this.Tint, new Color(140, 105, 60), 1.25f);
				particleSystem?.SpawnNovaPulse(this.Driver.Center, this.Radius, Hero.EmberColor, 60, 460f, 30, 1.1f);
				Hero.SpawnRadialBurst(this.Driver.Center, this.Radius * 0.5f, Hero.EmberColor);
				Hero.SpawnRadialBurst(this.Driver.Center, this.Radius, this.Tint);
			}

			public float Radius;

			public Color Tint;

			public Hero.EffectDriver Driver;
		}

		private sealed class HolyNovaEffect
		{
			internal void Play()
			{
				ParticleSystem particleSystem = MainGame.Instance().Particles();
				// The HUD may be null, in which case null is passed as the sound argument.
				Hero.PlaySound(MainGame.Instance().Hud?.V(), this.Center, 0.9f);
				Hero.PlayExplosionEffect(this.Center, Hero.AssassinColor, 1.8f);
				particleSystem?.SpawnNovaPulse(this.Center, this.Radius, Hero.AssassinColor, 60, 480f, 30, 1.1f);
				particleSystem?.SpawnShockwaveRing(this.Center, this.Radius, Hero.BloodColor, 0.45f, 10f);
				Hero.SpawnRadialBurst(this.Center, this.Radius * 0.5f, Hero.BloodColor);
			}

			public Vector2 Center;

			public float Radius;
		}

		private sealed class SpiralEffect
		{
			/// <summary>
			/// Unlike most effects here, these stages call Particles without a null check, so it
			/// must be set before any of them runs.
			/// </summary>
			internal void Ring()
			{
				this.Particles.SpawnShockwaveRing(this.Center, this.Radius, this.Tint, 1f, 10f);
			}

			internal void Spiral()
			{
				Hero.SpawnRadialBurst(this.Center, this.Radius * 0.75f, this.Accent);
				this.Particles.SpawnGlowingSpiralParticles(this.Center, 10, this.Tint, 1.2f);
			}

			internal void Burst()
			{
				Hero.SpawnRadialBurst(this.Center, this.Radius, Color.Lerp(this.Accent, Color.White, 0.7f));
				Hero.SpawnRadialBurst(this.Center, this.Radius, this.Accent);
			}

			internal void Pulse()
			{
				this.Particles.SpawnNovaPulse(this.Center, this.Radius, this.Accent, 50, 560f, 24, 0.9f);
			}

			public ParticleSystem Particles;

			public Vector2 Center;

			public float Radius;

			public Color Tint;

			public Color Accent;
		}

		/// <summary>
		/// The radius is fixed at 900, centred on the owner's ImplodeCenter as read when Play runs.
		/// </summary>
		private sealed class ShockwaveNova
		{
			internal void Play()
			{
				this.Particles?.SpawnShockwaveRing(this.Owner.ImplodeCenter, 900f, this.Tint, 0.8f, 22f);
				this.Particles?.SpawnNovaPulse(this.Owner.ImplodeCenter, 900f, Color.Lerp(this.Tint, Color.White, 0.3f), 80, 540f, 40, 1.3f);
			}

			public ParticleSystem Particles;

			public Hero Owner;

			public Color Tint;
		}

		private sealed class DistanceComparer
		{
			/// <summary>
			/// Compares the true distances from the owner to each creature's anchor point. An
			/// ascending sort therefore puts the nearest first.
			/// </summary>
			internal int Compare(Creature first, Creature second)
			{
				return Vector2.Distance(this.Owner.Position, Hero.GetAnchorPosition(first)).CompareTo(Vector2.Distance(this.Owner.Position, Hero.GetAnchorPosition(second)));
			}

			/// <summary>
			/// FlameBurstEffect uses this class as its context to reach Owner and Particles.
			/// </summary>
			public Hero Owner;

			public ParticleSystem Particles;
		}

		private sealed class FlameBurstEffect
		{
			internal void Play()
			{
				// Applies area damage in a 250 radius using the game's tileMap, then plays the
				// visuals, each skipped if Particles is null.
				this.Context.Owner.ApplyAreaHit(this.Center, 250f, this.Damage, 0f, MainGame.Instance().tileMap, 8);
				this.Context.Particles?.SpawnDivinePillar(this.Center, 14, Color.White, new Color(255, 150, 60), 420f, 36f);
				this.Context.Particles?.SpawnShockwaveRing(this.Center, 250f, new Color(255, 150, 60), 0.4f, 10f);
				this.Context.Particles?.SpawnFlameJet(this.Center, 8);
				MainGame.Instance().Camera?.A(2.2f, 0.15f);
			}

			public Vector2 Center;

			public long Damage;

			public Hero.DistanceComparer Context;
		}

		private sealed class TargetContext
		{
			internal long ScaleDamage(float multiplier)
			{
				// Takes the larger of Item.B() and the owner's damage output, scales it, truncates
				// it and floors the result at 1. For example, 40 and 55 at ×1.5 give 82, and any
				// multiplier of 0 gives 1.
				return Math.Max(1L, (long)(Math.Max((double)this.Item.B(), (double)this.Owner.GetDamageOutput()) * (double)multiplier));
			}

			internal int CompareByOwnerDistance(Creature first, Creature second)
			{
				return Vector2.Distance(this.Owner.Position, Hero.GetAnchorPosition(first)).CompareTo(Vector2.Distance(this.Owner.Position, Hero.GetAnchorPosition(second)));
			}

			internal int CompareByOriginDistance(Creature first, Creature second)
			{
				// Squared distances give the same order as true distances while skipping the
				// square root.
				return Vector2.DistanceSquared(this.Origin, Hero.GetAnchorPosition(first)).CompareTo(Vector2.DistanceSquared(this.Origin, Hero.GetAnchorPosition(second)));
			}

			public Item Item;

			public Hero Owner;

			public ParticleSystem Particles;

			public DungeonMap Map;

			public Vector2 Origin;
		}

		private sealed class PullEffect
		{
			internal void Play()
			{
				// The burst is centred on the owner's position when Play runs, not when the effect
				// was created.
				Hero.SpawnRadialBurst(this.Context.Owner.Position, 300f, Color.Lerp(this.Tint, Color.White, 0.5f));
			}

			public Color Tint;

			public Hero.TargetContext Context;
		}

		private sealed class TimeHolder
		{
			public long Damage;

			public Hero.TargetContext Context;
		}

		private sealed class MeteorFallEffect
		{
			internal void Fall()
			{
				// Particles fall from a point 200 units right of and 720 units above the center
				// down to the center.
				this.Holder.Context.Particles?.SpawnMeteorFallParticles(this.Center + new Vector2(200f, -720f), this.Center, 6, Color.White, Color.OrangeRed);
			}

			internal void Impact()
			{
				// Uses the context's Map for the area hit, where FlameBurstEffect and StrikeEffect
				// use MainGame's tileMap.
				this.Holder.Context.Owner.ApplyAreaHit(this.Center, 260f, this.Holder.Damage, 0f, this.Holder.Context.Map, 8);
				this.Holder.Context.Particles?.SpawnShockwaveRing(this.Center, 260f, Color.OrangeRed, 0.5f, 12f);
				this.Holder.Context.Particles?.SpawnMeteorShockwave(this.Center, 260f, Color.Orange, new Color(150, 60, 20), 1f);
				this.Holder.Context.Particles?.SpawnFlameJet(this.Center, 10);
				MainGame.Instance().Camera?.A(3f, 0.2f);
			}

			public Vector2 Center;

			public Hero.TimeHolder Holder;
		}

		private sealed class StrikeHolder
		{
			public long Damage;

			public long AreaDamage;

			public Color Tint;

			public Hero.TargetContext Context;
		}

		private sealed class StrikeEffect
		{
			internal void Play()
			{
				// A target with no health left makes the whole strike a no-op, including the area
				// hit.
				bool gone = !this.Target.HasHealth();
				if (gone)
				{
					return;
				}
				// The position is captured before damage so the area hit and effects stay centred
				// on the target's spot.
				Vector2 targetPosition = Hero.GetAnchorPosition(this.Target);
				this.Holder.Context.Owner.ApplyDamage(this.Target, this.Holder.Damage);
				// Besides the single-target Damage, AreaDamage is applied in a 220 radius around
				// that spot.
				this.Holder.Context.Owner.ApplyAreaHit(targetPosition, 220f, this.Holder.AreaDamage, 0f, MainGame.Instance().tileMap, 6);
				this.Holder.Context.Particles?.SpawnShockwaveRing(targetPosition, 220f, this.Holder.Tint, 0.4f, 10f);
				this.Holder.Context.Particles?.SpawnGlowingExplosionParticles(targetPosition, 10, this.Holder.Tint, 1f);
				MainGame.Instance().Camera?.A(2f, 0.12f);
			}

			public Creature Target;

			public Hero.StrikeHolder Holder;
		}

		private sealed partial class DamageScaling
		{
			public bool Boosted;

			public float Multiplier;

			public Hero Owner;

			public Color Tint;

			public ParticleSystem Particles;

			public DungeonMap Map;
		}
	}
}
