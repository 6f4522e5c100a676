/*
 * Animates arcing projectiles from a point to an enemy or a building, and runs a callback when
 * each one lands. Launch queues a Flight in one shared static list. Update advances every flight
 * each frame, trailing particles along the curve from GetPositionAt, then spawns an explosion and
 * calls OnArrive on arrival. Callbacks run only while Update is being called, and Clear drops
 * queued flights without invoking them.
 */
using System;
using System.Collections.Generic;
using Core;
using App.Rendering;
using Microsoft.Xna.Framework;

namespace Effects2
{
	internal static class AttackEffects
	{
		/// <summary>
		/// Cap on concurrent flights. Once the cap is reached, Launch skips the visual and calls
		/// Landed at once, so the hit still resolves.
		/// </summary>
		private const int MaxActive       = 96;
		/// <summary>
		/// Trail interval. One burst of four particles is spawned per 1/60 s of flight, so a 1/30 s
		/// frame emits two bursts.
		/// </summary>
		private const float EmitStep      = 1f / 60f;

		public static void Launch(Vector2 FromWorld, Enemy To, float DurationSeconds, Action Landed)
		{
			Launch(FromWorld, To, null, To.Position, DurationSeconds, Landed);
		}

		public static void Launch(Vector2 FromWorld, Building To, float DurationSeconds, Action Landed)
		{
			Launch(FromWorld, null, To, To.GetCenter(), DurationSeconds, Landed);
		}

		/// <summary>
		/// DurationSeconds becomes a start delay, not the flight time. A distance of 450 gives a
		/// flight time of 450/900 = 0.5 s, which is inside the 0.45–1.1 clamp and is then scaled by
		/// 0.9–1.1. The same distance gives an arc height of 140 + 112.5 + 0–60.
		/// </summary>
		private static void Launch(Vector2 FromWorld, Enemy HitTarget, Building BossTarget, Vector2 FallbackPos, float DurationSeconds, Action Landed)
		{
			if (_active.Count >= MaxActive)
			{
				Landed?.Invoke();
				return;
			}

			Random Rng = GameSession.GetInstance().random;
			float Distance = Vector2.Distance(FromWorld, FallbackPos);
			_active.Add(new Flight
			{
				Origin = FromWorld,
				Source = HitTarget,
				Target = BossTarget,
				Destination = FallbackPos,
				Delay = DurationSeconds,
				Duration = MathHelper.Clamp(Distance / 900f, 0.45f, 1.1f) * (0.9f + (float)Rng.NextDouble() * 0.2f),
				ArcHeight = 140f + Distance * 0.25f + (float)Rng.NextDouble() * 60f,
				Sway = ((float)Rng.NextDouble() - 0.5f) * 180f,
				OnArrive = Landed,
			});
		}

		public static void Clear()
		{
			_active.Clear();
		}

		public static void Update(GameTime GameTime)
		{
			if (_active.Count == 0)
			{
				return;
			}

			float Dt = (float)GameTime.ElapsedGameTime.TotalSeconds;
			ParticleSystem Particles = GameSession.GetInstance()?.GetParticleSystem();
			Random Rng = GameSession.GetInstance().random;

			// Iterates backwards so that RemoveAt does not shift flights that are still to be
			// visited.
			for (int i = _active.Count - 1; i >= 0; i--)
			{
				Flight P = _active[i];
				if (P.Delay > 0f)
				{
					P.Delay -= Dt;
					if (P.Delay > 0f)
					{
						continue;
					}
				}

				// Re-aims the flight every frame: first at the living enemy, otherwise at the
				// building while it has health, otherwise at the last stored destination.
				if (P.Source != null && P.Source.IsAlive())
				{
					P.Destination = P.Source.Position;
				}
				else if (P.Target != null && P.Target.HasHealth())
				{
					P.Destination = P.Target.GetCenter();
				}
				P.Elapsed += Dt;
				float t = MathHelper.Clamp(P.Elapsed / P.Duration, 0f, 1f);
				Vector2 Pos = GetPositionAt(P, t);

				if (Particles != null)
				{
					P.SpawnTimer += Dt;
					while (P.SpawnTimer >= EmitStep)
					{
						P.SpawnTimer -= EmitStep;
						Particles.SpawnCustomParticle(Pos, Vector2.Zero, 0.14f, Color.White, 10f + (float)Rng.NextDouble() * 4f, 1f, 0f);
						Particles.SpawnCustomParticle(Pos, RandomOffset(Rng, 30f), 0.28f, Color.DarkOrange, 16f + (float)Rng.NextDouble() * 6f, 1f, 0f);
						Particles.SpawnCustomParticle(Pos, RandomOffset(Rng, 45f), 0.4f, Color.OrangeRed, 9f + (float)Rng.NextDouble() * 5f, 1f, 0f);
						Particles.SpawnCustomParticle(Pos, RandomOffset(Rng, 25f) + new Vector2(0f, -20f), 0.6f, Color.DimGray * 0.7f, 8f + (float)Rng.NextDouble() * 5f, 1f, 0f);
					}
				}

				if (t >= 1f)
				{
					if (Particles != null)
					{
						Particles.SpawnExplosionParticles(Pos, 8, Color.White, 0.7f);
						Particles.SpawnExplosionParticles(Pos, 18, Color.OrangeRed, 1.4f);
						Particles.SpawnNovaPulse(Pos, 90f, Color.Orange, 18, 260f, 8, 0.5f);
					}

					// The flight is removed before its callback runs. A Launch made inside
					// OnArrive is appended beyond i, and the check below stops the loop if the
					// callback shrank the list.
					_active.RemoveAt(i);
					P.OnArrive?.Invoke();
					if (i > _active.Count)
					{
						break;
					}
				}
			}
		}

		private static Vector2 GetPositionAt(Flight P, float t)
		{
			Vector2 Pos = Vector2.Lerp(P.Origin, P.Destination, t);
			// Lift is 0 at t = 0 and t = 1 and peaks at 1 when t = 0.5. At mid-flight the point is
			// therefore offset by ArcHeight in -Y and by Sway sideways.
			float Lift = 4f * (t - t * t);

			Vector2 Dir = P.Destination - P.Origin;
			// Uses UnitX when the endpoints are within one unit of each other, because normalizing
			// a near-zero vector would be unsafe.
			Vector2 PerpDir = (Dir.LengthSquared() > 1f) ? Vector2.Normalize(new Vector2(-Dir.Y, Dir.X)) : Vector2.UnitX;
			return Pos + PerpDir * (P.Sway * Lift) + new Vector2(0f, -P.ArcHeight * Lift);
		}

		private static Vector2 RandomOffset(Random Rng, float Extent)
		{
			return new Vector2(((float)Rng.NextDouble() - 0.5f) * Extent, ((float)Rng.NextDouble() - 0.5f) * Extent);
		}

		private static readonly List<Flight> _active = new List<Flight>();

		private class Flight
		{
			public Vector2 Origin;
			public Enemy Source;
			public Building Target;
			public Vector2 Destination;
			public float Delay;
			public float Elapsed;
			public float Duration;
			public float ArcHeight;
			public float Sway;
			public float SpawnTimer;
			public Action OnArrive;
		}
	}
}
