/*
 * Runs the game's CPU particles. Most spawn methods take particles from one of two reuse pools
 * (plain and spiral), may first remap positions through Camera.a when Camera.lxv is set, and pass
 * them to Add. Add converts them to world space when Camera.lxw is set and enforces the
 * 4000-particle cap. Once per frame, Update advances every particle and ring wave, resets the
 * flash and spark budgets, and compacts the list, returning dead particles to their pools. Draw
 * and RegisterLights read the same list, where particles flagged IsHidden form the glow set.
 * Several burst methods hold the static planarBurst flag true around their Add calls so Convert3D
 * lays velocities flat.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Game;
using Gameplay;
using Gameplay.Ui;
using Projectiles;

internal class ParticleSystem
{
	/// <summary>
	/// State of one expanding ring. Elapsed grows in UpdateRingWaves until it reaches Duration, and
	/// then the ring is removed.
	/// </summary>
	private class RingWave
	{
		public Vector2 Center;

		/// <summary>
		/// Final radius in world units. The drawn radius eases toward it as Elapsed approaches
		/// Duration.
		/// </summary>
		public float MaxRadius;

		public float Duration;

		public float Elapsed;

		public Color Tint;

		/// <summary>
		/// Starting line width. DrawRingWaves narrows it to 45% by the end of the ring's life.
		/// </summary>
		public float Thickness;
	}

	/// <summary>
	/// Upper bound on live particles, checked in Add and Spawn3D. The pools are capped at the same
	/// size.
	/// </summary>
	private const int MaxParticles = 4000;

	private Texture2D particleTexture;

	private List<Particle> particles = new List<Particle>();

	/// <summary>
	/// Dead plain particles waiting to be reused. Recycle pushes onto it, and AcquireParticle and
	/// Spawn3D pop from it.
	/// </summary>
	private readonly Stack<Particle> particlePool = new Stack<Particle>();

	/// <summary>
	/// Dead SpiralParticle instances, kept apart so AcquireSpiral always gets the right type back.
	/// </summary>
	private readonly Stack<SpiralParticle> spiralPool = new Stack<SpiralParticle>();

	private const int MaxFlashesPerFrame = 4;

	private const int MaxSparksPerFrame = 60;

	/// <summary>
	/// Light flashes still allowed this frame. Update resets it to MaxFlashesPerFrame, and
	/// SpawnSpentShot and SpawnImpactSparks each spend one.
	/// </summary>
	private int flashBudget = 4;

	/// <summary>
	/// CPU spark and blood particles still allowed this frame. Update resets it to
	/// MaxSparksPerFrame, and each call spends its particle count.
	/// </summary>
	private int sparkBudget = 60;

	private readonly List<RingWave> ringWaves = new List<RingWave>();

	/// <summary>
	/// The two rotation signs for the side branches of each snowflake arm, shared by every
	/// SpawnSnowflakeBurst call.
	/// </summary>
	private static readonly float[] branchSigns = new float[2] { -1f, 1f };

	/// <summary>
	/// When a new ring arrives and this many are already queued, SpawnShockwaveRing drops the
	/// oldest one.
	/// </summary>
	private const int MaxRingWaves = 24;

	/// <summary>
	/// When true, Convert3D maps screen-space Y velocity onto the world Z axis with no vertical
	/// lift. Burst methods set it before spawning and clear it afterwards, and because it is static
	/// it affects every instance during that window.
	/// </summary>
	private static bool planarBurst;

	private static readonly Color shockColor = new Color(140, 210, 255);

	public ParticleSystem(Texture2D texture)
	{
		particleTexture = texture;
	}

	/// <summary>
	/// Read-only view of the live list, in spawn order with the newest particles at the end.
	/// </summary>
	internal IReadOnlyList<Particle> ParticleList
	{
		get
		{
			return particles;
		}
	}

	/// <summary>
	/// Moves a particle created in screen space into world space so it can be
	/// drawn in the 3-D view.
	/// </summary>
	private static void Convert3D(Particle p)
	{
		// The screen position is passed to IsoProjection.A, and the result supplies the world X
		// and Z. Every converted particle starts at height 2.
		Vector2 vector = IsoProjection.A(p.Position.X, p.Position.Y);
		// Floored at 0.05 because velocity and size are divided by it below. This keeps tiny
		// values from producing huge world speeds.
		float num = Math.Max(0.05f, IsoProjection.a(vector.X, vector.Y));
		p.btn = true;
		p.Weight = num;
		p.Position3D = new Vector3(vector.X, 2f, vector.Y);
		// Spiral particles ignore their screen velocity and just rise at 28 units per second.
		if (p is SpiralParticle)
		{
			p.Velocity3D = new Vector3(0f, 28f, 0f);
		}
		else
		{
			// Screen Y velocity divided by the weight. Negative means moving up on screen.
			float num2 = p.Velocity.Y / num;
			// Example: Velocity (40, -100) with num 2 gives num2 -50. Planar mode gives (20, 0,
			// -62.5). Otherwise it gives (20, 45, 0), so upward screen motion becomes lift.
			// Positive Y instead becomes a shallow drop plus forward Z.
			if (planarBurst)
			{
				p.Velocity3D = new Vector3(p.Velocity.X / num, 0f, num2 / 0.8f);
			}
			else if (num2 < 0f)
			{
				p.Velocity3D = new Vector3(p.Velocity.X / num, (0f - num2) * 0.9f, 0f);
			}
			else
			{
				p.Velocity3D = new Vector3(p.Velocity.X / num, (0f - num2) * 0.35f, num2 * 0.5f);
			}
		}
		// Size scaled back by the same weight, so larger screen particles at a smaller weight get
		// a proportionally bigger world size.
		p.Spin = p.Size / num;
	}

	/// <summary>
	/// Spawn a particle that lives in 3-D world space.  Use this from
	/// callers that already have a world position.
	/// </summary>
	public void Spawn3D(Vector3 pos, Vector3 vel, float life, Color color, float size, bool glow, float lightBoost = 1f)
	{
		// At the cap the request is simply dropped, unlike Add, which returns the particle to its
		// pool.
		if (particles.Count >= 4000)
		{
			return;
		}
		// The screen position comes from IsoProjection.A using X, Z and then the height Y. It lets
		// the particle be drawn before its first update.
		Vector2 vector = IsoProjection.A(pos.X, pos.Z, pos.Y);
		float num = Math.Max(0.05f, IsoProjection.a(pos.X, pos.Z));
		Particle p;
		if (particlePool.Count > 0)
		{
			p = particlePool.Pop();
			// The screen scale is size times the projection weight. Spin keeps the unscaled world
			// size and Weight keeps the factor.
			p.Reset(vector, Vector2.Zero, life, color, size * num, particleTexture);
		}
		else
		{
			p = new Particle(vector, Vector2.Zero, life, color, size * num, particleTexture);
		}
		// Set directly and added straight to the list, bypassing Add, so Convert3D never runs on
		// these particles.
		p.btn = true;
		p.Position3D = pos;
		p.Velocity3D = vel;
		p.Spin = size;
		p.Weight = num;
		// IsHidden is the glow flag: Draw renders these in the additive glow pass, and
		// RegisterLights gives them stronger, wider light.
		p.IsHidden = glow;
		// Scale carries the light boost read by RegisterLights and DrawMenuGlows, not a draw size.
		p.Scale = lightBoost;
		particles.Add(p);
	}

	/// <summary>
	/// Spawns a single glowing spark at a world position.
	/// </summary>
	public void SpawnGpuRedirect(Vector2 world, Vector2 screenVelocity, float life, float halfSize, Color color)
	{
		// halfSize is doubled into a full size, and the 1.2 light boost makes the spark light up
		// its surroundings a little more than a default particle.
		SpawnCustomParticle(world, screenVelocity, life, color, halfSize * 2f, 1.2f);
		// Marks the last particle in the list as a glow particle. Add appends, so that is normally
		// the one just spawned.
		MakeRecentParticlesGlow(1);
	}

	/// <summary>
	/// Lazily yields each ring's current shape for a 3-D renderer. Enumeration must finish before
	/// Update removes expired rings, because the underlying list cannot change mid-enumeration.
	/// </summary>
	internal IEnumerable<(Vector2 center, float radius, float thickness, Color color, float alpha)> RingWaves3D()
	{
		foreach (RingWave ring in ringWaves)
		{
			// Duration is floored at 0.01 so the division cannot blow up, and age is clamped to
			// 0..1.
			float age = MathHelper.Clamp(ring.Elapsed / Math.Max(0.01f, ring.Duration), 0f, 1f);
			// Cubic ease-out: age 0.5 gives 1 - 0.5³ = 0.875, so rings cover most of their radius
			// early and slow down near the end.
			float eased = 1f - (1f - age) * (1f - age) * (1f - age);
			// Thickness is scaled by 1.25 for this path, and alpha fades linearly from 1 to 0 with
			// age.
			yield return (ring.Center, ring.MaxRadius * eased, ring.Thickness * 1.25f, ring.Tint, 1f - age);
		}
	}

	/// <summary>
	/// Picks the spawn position for bursts. Without Camera.lxw it adds the offset to the
	/// precomputed screen center; with it, it passes world center plus offset to Camera.a, so each
	/// point is mapped on its own.
	/// </summary>
	private static Vector2 Scr3(Vector2 worldC, Vector2 screenC, Vector2 offset)
	{
		if (!Camera.lxw)
		{
			return screenC + offset;
		}
		return Camera.a(worldC.X + offset.X, worldC.Y + offset.Y);
	}

	private void Add(Particle p)
	{
		// Particles already marked with btn (such as those from Spawn3D) are not converted a
		// second time.
		if (Camera.lxw && !p.btn)
		{
			Convert3D(p);
		}
		// A full list means the new particle goes back to its pool instead of being shown.
		// Spawning never grows the list past the cap.
		if (particles.Count >= 4000)
		{
			Recycle(p);
		}
		else
		{
			particles.Add(p);
		}
	}

	private void Recycle(Particle p)
	{
		// Exact type check, so a subclass of Particle other than SpiralParticle is never pooled,
		// and each pool only ever holds its own type.
		Type type = p.GetType();
		if (type == typeof(Particle))
		{
			// Pools are capped at 4000. Extra particles are left for the garbage collector.
			if (particlePool.Count < 4000)
			{
				particlePool.Push(p);
			}
		}
		else if (type == typeof(SpiralParticle) && spiralPool.Count < 4000)
		{
			spiralPool.Push((SpiralParticle)(object)p);
		}
	}

	/// <summary>
	/// Reuses a pooled particle through Reset when one exists, so steady bursts allocate nothing
	/// once the pool has filled.
	/// </summary>
	private Particle AcquireParticle(Vector2 position, Vector2 velocity, float life, Color color, float scale, Texture2D texture)
	{
		if (particlePool.Count > 0)
		{
			Particle p = particlePool.Pop();
			p.Reset(position, velocity, life, color, scale, texture);
			return p;
		}
		return new Particle(position, velocity, life, color, scale, texture);
	}

	private SpiralParticle AcquireSpiral(Vector2 position, Vector2 velocity, float life, Color color, float scale, Texture2D texture, float angularSpeed)
	{
		if (spiralPool.Count > 0)
		{
			SpiralParticle p = spiralPool.Pop();
			// Pooled spirals are reinitialised through their A method with the same arguments as
			// the constructor below.
			p.A(position, velocity, life, color, scale, texture, angularSpeed);
			return p;
		}
		return new SpiralParticle(position, velocity, life, color, scale, texture, angularSpeed);
	}

	public void SpawnParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		if (Camera.lxv)
		{
			// Maps the spawn point through Camera.a when Camera.lxv is set. Offsets and velocities
			// below are then added in that mapped space.
			position = Camera.a(position.X, position.Y);
		}
		for (int i = 0; i < count; i++)
		{
			// Random angle over a full circle (2π).
			float num = (float)(MainGame.Instance.Rng.NextDouble() * 6.2831854820251465);
			float num2 = (float)(MainGame.Instance.Rng.NextDouble() * 50.0 * (double)spread);
			// The offset from the center doubles as the velocity direction, so particles move
			// radially outward.
			Vector2 vector = new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2;
			// Speed is four times the offset. A particle spawned 25 units out moves at 100 units
			// per second, which makes farther particles faster.
			Vector2 velocity = vector * 4f;
			// Lifetime 0.7–1.4 s and size 8.5–17.
			float num3 = 0.7f + (float)MainGame.Instance.Rng.NextDouble() * 0.7f;
			float num4 = 8.5f + (float)MainGame.Instance.Rng.NextDouble() * 8.5f;
			Add(AcquireParticle(position + vector, velocity, num3, color, num4, particleTexture));
		}
	}

	public void SpawnUpwardParticles(Vector2 position, int count, Color color, float spread = 1f, float lightBoost = 1f)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		for (int i = 0; i < count; i++)
		{
			// Horizontal scatter of ±65 × spread around the point, with no vertical offset.
			float num = ((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * 130f * spread;
			Vector2 vector = new Vector2(num, 0f);
			float num2 = 60f + (float)MainGame.Instance.Rng.NextDouble() * 100f;
			// Screen Y grows downward, so the negative Y speed of 60–160 makes the particles rise.
			Vector2 velocity = new Vector2(0f, 0f - num2);
			float life = 0.7f + (float)MainGame.Instance.Rng.NextDouble() * 0.7f;
			float scale = 7f + (float)MainGame.Instance.Rng.NextDouble() * 6f;
			Particle p = AcquireParticle(position + vector, velocity, life, color, scale, particleTexture);
			// Stored in Scale as a light multiplier for RegisterLights.
			p.Scale = lightBoost;
			Add(p);
		}
	}

	/// <summary>
	/// Draws every live particle as a soft additive glow in UI space, for the menu.
	/// </summary>
	public void DrawMenuGlows(SpriteBatch sb, Texture2D glowTex)
	{
		if (glowTex == null || particles.Count == 0)
		{
			return;
		}
		// Opens and closes its own batch, so the caller must not have this SpriteBatch begun when
		// calling.
		sb.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.LinearClamp, null, null, null, MainGame.GetUiMatrix());
		int count = particles.Count;
		for (int i = 0; i < count; i++)
		{
			Particle p = particles[i];
			if (p.IsDead)
			{
				continue;
			}
			// Remaining life fraction. Particles with no MaxLife are treated as full.
			float num = ((p.MaxLife > 0f) ? MathHelper.Clamp(p.Life / p.MaxLife, 0f, 1f) : 1f);
			// The light boost, limited to 1..3, enlarges and brightens the glow.
			float num2 = MathHelper.Clamp(p.Scale, 1f, 3f);
			// Half-size of the glow square. Example: Size 10 and Scale 1 give (12 + 34) × 1 = 46,
			// so the square is 92 pixels wide.
			float num3 = (12f + p.Size * 3.4f) * (0.75f + 0.25f * num2);
			// Alpha at full life and Scale 1 is 0.3 × 1 × 1 × 0.5 = 0.15. It falls to a quarter of
			// that as life runs out.
			float num4 = 0.3f * (0.25f + 0.75f * num) * num2 * 0.5f;
			sb.Draw(glowTex, new Rectangle((int)(p.Position.X - num3), (int)(p.Position.Y - num3), (int)(num3 * 2f), (int)(num3 * 2f)), p.Tint * num4);
		}
		sb.End();
	}

	public void SpawnFenceSparkle(Vector2 position, Color color, float screenYOffset = 0f)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		// The extra Y offset is applied after any camera mapping, so it shifts in screen space.
		position.Y += screenYOffset;
		Random rng = MainGame.Instance.Rng;
		// A tight ±4 horizontal scatter with a sideways drift of ±12.5 and a fast rise of 110–220,
		// giving thin, tall sparkles.
		float num = ((float)rng.NextDouble() - 0.5f) * 8f;
		float num2 = ((float)rng.NextDouble() - 0.5f) * 25f;
		float num3 = 110f + (float)rng.NextDouble() * 110f;
		Vector2 velocity = new Vector2(num2, 0f - num3);
		float life = 0.9f + (float)rng.NextDouble() * 0.9f;
		float scale = 2f + (float)rng.NextDouble() * 2.5f;
		Add(AcquireParticle(position + new Vector2(num, 0f), velocity, life, color, scale, particleTexture));
	}

	public void SpawnCustomParticle(Vector2 position, Vector2 velocity, float lifetime, Color color, float scale, float lightBoost = 1f, float screenYOffset = 0f)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		// Applied after the camera mapping, so the offset is in screen units.
		position.Y += screenYOffset;
		Particle p = AcquireParticle(position, velocity, lifetime, color, scale, particleTexture);
		p.Scale = lightBoost;
		Add(p);
	}

	/// <summary>
	/// Soft smoke rising from a point.  Spawn over time, a few per frame.
	/// </summary>
	public void SpawnMenuSmoke(Vector2 position, int count, Color color, float spread = 1f, float rise = 1f)
	{
		// Unlike most spawners, the position is used as given, with no camera mapping.
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			// Horizontal scatter of ±20 × spread. The rise speed of 28–70 is multiplied by rise,
			// and sideways drift is ±11.
			float num = ((float)rng.NextDouble() - 0.5f) * 40f * spread;
			float num2 = ((float)rng.NextDouble() - 0.5f) * 22f;
			float num3 = (28f + (float)rng.NextDouble() * 42f) * rise;
			Vector2 velocity = new Vector2(num2, 0f - num3);
			float life = 0.8f + (float)rng.NextDouble() * 1.1f;
			float scale = 3f + (float)rng.NextDouble() * 5f;
			Add(AcquireParticle(position + new Vector2(num, 0f), velocity, life, color, scale, particleTexture));
		}
	}

	public void SpawnSpiralParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		for (int i = 0; i < count; i++)
		{
			// Angles are evenly spaced by index rather than random, so the particles start on a
			// ring of radius 5–15.
			float num = 6.2831855f * ((float)i / (float)count);
			float num2 = 5f + (float)MainGame.Instance.Rng.NextDouble() * 10f;
			Vector2 vector = new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2;
			float num3 = 60f + (float)MainGame.Instance.Rng.NextDouble() * 60f;
			float angularSpeed = 2f + (float)MainGame.Instance.Rng.NextDouble() * 2f;
			// The velocity vector carries the ring angle in X and a speed of 60–120 in Y, not a
			// screen-space motion. It is passed on as is to the SpiralParticle.
			Vector2 velocity = new Vector2(num, num3);
			float life = 1.5f + (float)MainGame.Instance.Rng.NextDouble() * 0.5f;
			float scale = 5f + (float)MainGame.Instance.Rng.NextDouble() * 5f;
			Add(AcquireSpiral(position + vector, velocity, life, color, scale, particleTexture, angularSpeed));
		}
	}

	public void SpawnTetherParticles(Vector2 start, Vector2 end, Color color, float density = 0.2f, float spread = 3f)
	{
		// No camera mapping here, because SpawnParticles maps each point itself.
		Vector2 vector = end - start;
		float num = vector.Length();
		vector.Normalize();
		// Example: a 100-unit tether at density 0.2 gives 20 particles spaced 5 units apart. The
		// count is capped at 50, and a zero-length tether spawns nothing.
		int num2 = (int)(num * density);
		Random rng = MainGame.Instance.Rng;
		num2 = Math.Min(num2, 50);
		// Spacing between points. With a count of zero the loop below never runs.
		float num3 = num / (float)num2;
		for (int i = 0; i < num2; i++)
		{
			Vector2 position = start + vector * ((float)i * num3);
			Vector2 vector2 = new Vector2((float)(rng.NextDouble() * (double)spread - (double)(spread / 2f)), (float)(rng.NextDouble() * (double)spread - (double)(spread / 2f)));
			// Each point spawns one radial particle with spread 0.1, so it drifts at most 5 units
			// from its jittered position.
			SpawnParticles(position + vector2, 1, color, 0.1f);
		}
	}

	public void SpawnHealingBoltParticles(Vector2 start, Vector2 end, int count, Color color)
	{
		if (Camera.lxv)
		{
			start = Camera.a(start.X, start.Y);
			end = Camera.a(end.X, end.Y);
		}
		Vector2 vector = Vector2.Normalize(end - start);
		for (int i = 0; i < count; i++)
		{
			// Points run from start toward end at i / count, so the last one falls one step short
			// of end.
			float amount = (float)i / (float)count;
			Vector2 vector2 = Vector2.Lerp(start, end, amount);
			float num = 10f;
			Vector2 vector3 = new Vector2(((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * num, ((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * num);
			Vector2 position = vector2 + vector3;
			// Moves along the bolt at 30–50 units per second, plus a ±10 random wobble on each
			// axis.
			Vector2 velocity = vector * (30f + (float)MainGame.Instance.Rng.NextDouble() * 20f) + new Vector2(((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * 20f, ((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * 20f);
			float life = 0.5f + (float)MainGame.Instance.Rng.NextDouble() * 0.5f;
			float scale = 4f + (float)MainGame.Instance.Rng.NextDouble() * 4f;
			Add(AcquireParticle(position, velocity, life, color, scale, particleTexture));
		}
	}

	public void SpawnExplosionParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		for (int i = 0; i < count; i++)
		{
			float num = (float)(MainGame.Instance.Rng.NextDouble() * 6.2831854820251465);
			// Like SpawnParticles but with a smaller radius (up to 40 × spread), a faster radial
			// multiplier of 4–7, shorter lives of 0.3–0.9 s and larger sizes of 10–22.
			float num2 = (float)(MainGame.Instance.Rng.NextDouble() * 40.0 * (double)spread);
			Vector2 vector = new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2;
			Vector2 velocity = vector * (4f + (float)MainGame.Instance.Rng.NextDouble() * 3f);
			float life = 0.3f + (float)MainGame.Instance.Rng.NextDouble() * 0.6f;
			float scale = 10f + (float)MainGame.Instance.Rng.NextDouble() * 12f;
			Add(AcquireParticle(position + vector, velocity, life, color, scale, particleTexture));
		}
	}

	public void SpawnSpentShot(Vector2 position, Vector2 worldDir, Color color, float power = 1f, float lift = 0f)
	{
		// Uses the ParticleRenderer path when its effect is loaded and Camera.lxw is off.
		// Otherwise it falls back to four glowing CPU particles.
		if (ParticleRenderer.IsEffectLoaded && !Camera.lxw)
		{
			// A light flash is only added when SpawnDust returns true and a flash is still left in
			// this frame's budget.
			if (ParticleRenderer.SpawnDust(position, worldDir, color, power, lift) && flashBudget > 0)
			{
				flashBudget--;
				MainGame game = MainGame.Instance;
				if (game == null)
				{
					// The budget has already been spent at this point, even though no light is
					// added.
					return;
				}
				LightLayer lighting = game.GetLighting();
				if (lighting != null)
				{
					// Light radius grows with power: 230 at power 1.
					lighting.AddParticle(position, 170f + 60f * power, color, 0.16f);
				}
			}
		}
		else
		{
			SpawnGlowingParticles(position, 4, color, 0.5f);
		}
	}

	public void SpawnImpactSparks(Vector2 position, Vector2 worldDir, Color color, float power = 1f)
	{
		// The flash is spent on either path, so at most MaxFlashesPerFrame impact lights appear
		// per frame.
		if (flashBudget > 0)
		{
			flashBudget--;
			MainGame.Instance?.GetLighting()?.AddParticle(position, 300f + 140f * power, Color.Lerp(color, Color.White, 0.35f), 0.2f);
		}
		if (ParticleRenderer.IsEffectLoaded && !Camera.lxw)
		{
			ParticleRenderer.SpawnSparks(position, worldDir, color, power);
			return;
		}
		// The CPU fallback is limited by the shared per-frame spark budget. Once it is used up,
		// later impacts this frame show only the flash.
		if (sparkBudget <= 0)
		{
			return;
		}
		// Example: power 1 gives 14 sparks, and power 3 gives 42, clamped to 28. The result is
		// then cut to whatever budget remains.
		int num = Math.Min(sparkBudget, (int)MathHelper.Clamp(14f * power, 10f, 28f));
		sparkBudget -= num;
		Vector2 vector = position;
		Vector2 vector2 = worldDir;
		if (Camera.lxv)
		{
			vector = Camera.a(position.X, position.Y);
			// The direction is remapped by passing a point 40 units along it through Camera.a and
			// subtracting the mapped origin.
			vector2 = Camera.a(position.X + worldDir.X * 40f, position.Y + worldDir.Y * 40f) - vector;
		}
		// A zero direction defaults to +X so Normalize and Atan2 stay defined.
		if (vector2.LengthSquared() < 0.0001f)
		{
			vector2 = new Vector2(1f, 0f);
		}
		vector2.Normalize();
		float rotation = MathF.Atan2(vector2.Y, vector2.X);
		// Clamped only after the count is chosen, so the count uses the raw power and the motion
		// uses 0.6..2.2.
		power = MathHelper.Clamp(power, 0.6f, 2.2f);
		Random rng = MainGame.Instance.Rng;
		Color color2 = Color.Lerp(color, Color.White, 0.55f);
		for (int i = 0; i < num; i++)
		{
			// Every fourth spark (i = 3, 7, …) kicks backward in a wider ±1.1 rad cone at 220–480.
			// The rest fly forward within ±0.65 rad at 380–900.
			bool flag = i % 4 == 3;
			float num2 = (flag ? (rotation + (float)Math.PI + ((float)rng.NextDouble() - 0.5f) * 2.2f) : (rotation + ((float)rng.NextDouble() - 0.5f) * 1.3f));
			float num3 = (flag ? (220f + (float)rng.NextDouble() * 260f) : (380f + (float)rng.NextDouble() * 520f));
			num3 *= 0.75f + 0.25f * power;
			Vector2 vector3 = new Vector2(MathF.Cos(num2), MathF.Sin(num2)) * num3;
			// An upward kick of 90–250 on top of the direction, which gravity then pulls back
			// down.
			vector3.Y -= 90f + (float)rng.NextDouble() * 160f;
			float life = 0.22f + (float)rng.NextDouble() * 0.3f;
			float scale = (3f + (float)rng.NextDouble() * 3f) * (0.8f + 0.2f * power);
			// Colors cycle white, then the color lightened toward white, then the base color.
			Color color3 = i % 3 switch
			{
				0 => Color.White, 
				1 => color2, 
				_ => color, 
			};
			// Starts 1.2% of the velocity ahead of the impact, so sparks do not all overlap on the
			// first frame.
			Particle p = AcquireParticle(vector + vector3 * 0.012f, vector3, life, color3, scale, particleTexture);
			p.Drag = 3.2f;
			p.Gravity = 1100f;
			// Heavy drag and gravity give short arcs. Stretch elongates the sprite along its
			// motion.
			p.Stretch = 0.045f;
			// Every even-indexed spark is a glow particle, and the first one also gets a 1.8 light
			// boost.
			p.IsHidden = i % 2 == 0;
			if (i == 0)
			{
				p.Scale = 1.8f;
			}
			Add(p);
		}
	}

	public void SpawnBlood(Vector2 position, Vector2 worldDir, float power, Vector2 screenOffset, float floorDrop)
	{
		if (ParticleRenderer.IsEffectLoaded && !Camera.lxw)
		{
			ParticleRenderer.SpawnBlood(position, worldDir, power, screenOffset, floorDrop);
			return;
		}
		if (sparkBudget <= 0)
		{
			return;
		}
		// Example: power 1 gives 8 droplets, and power 2 gives 16. The count is bounded by 6..16
		// and by the remaining spark budget.
		int num = Math.Min(sparkBudget, (int)MathHelper.Clamp(8f * power, 6f, 16f));
		sparkBudget -= num;
		Vector2 vector = position;
		Vector2 vector2 = worldDir;
		if (Camera.lxv)
		{
			vector = Camera.a(position.X, position.Y);
			vector2 = Camera.a(position.X + worldDir.X * 40f, position.Y + worldDir.Y * 40f) - vector;
		}
		if (!Camera.lxw)
		{
			// The screen offset applies only when Camera.lxw is off.
			vector += screenOffset;
		}
		// With no usable direction, every droplet gets a fully random angle. Otherwise three of
		// every four stay within ±0.85 rad of the direction.
		bool flag = vector2.LengthSquared() > 0.0001f;
		if (flag)
		{
			vector2.Normalize();
		}
		float num2 = ((!flag) ? 0f : MathF.Atan2(vector2.Y, vector2.X));
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < num; i++)
		{
			float num3 = ((!(flag && i % 4 != 3)) ? ((float)rng.NextDouble() * MathF.PI * 2f) : (num2 + ((float)rng.NextDouble() - 0.5f) * 1.7f));
			float num4 = 110f + (float)rng.NextDouble() * 330f;
			// Vertical speed is squashed to 60%, then lifted by 130–370 so droplets arc up before
			// gravity of 1500 pulls them down.
			Vector2 vector3 = new Vector2(MathF.Cos(num3) * num4, MathF.Sin(num3) * num4 * 0.6f);
			vector3.Y -= 130f + (float)rng.NextDouble() * 240f;
			float num5 = (float)rng.NextDouble();
			// One random value drives all three channels, giving reds between (128, 4, 10) and
			// (190, 14, 22).
			Color color = new Color(128 + (int)(62f * num5), 4 + (int)(10f * num5), 10 + (int)(12f * num5));
			Particle p = AcquireParticle(vector, vector3, 0.45f + (float)rng.NextDouble() * 0.35f, color, 3f + (float)rng.NextDouble() * 3f, particleTexture);
			p.Gravity = 1500f;
			p.Stretch = 0.02f;
			Add(p);
		}
	}

	public void SpawnEnergyDissipation(Vector2 position, float bodyRadius, Color color, int count)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float num = (float)(rng.NextDouble() * 6.2831854820251465);
			// Unit direction squashed vertically by 0.8, so the shell is an ellipse.
			Vector2 vector = new Vector2((float)Math.Cos(num), (float)Math.Sin(num) * 0.8f);
			// Starts between 35% and 100% of bodyRadius out from the center along that direction.
			float num2 = bodyRadius * (0.35f + 0.65f * (float)rng.NextDouble());
			float num3 = 45f + (float)rng.NextDouble() * 85f;
			float num4 = 25f + (float)rng.NextDouble() * 45f;
			// Moves outward at 45–130 plus an upward drift of 25–70.
			Vector2 velocity = vector * num3 + new Vector2(0f, 0f - num4);
			float life = 0.35f + (float)rng.NextDouble() * 0.4f;
			float scale = 2.5f + (float)rng.NextDouble() * 3.5f;
			// About 30% of particles are lightened three-quarters of the way toward white.
			Color color2 = ((rng.NextDouble() < 0.3) ? Color.Lerp(color, Color.White, 0.75f) : color);
			Particle p = AcquireParticle(position + vector * num2, velocity, life, color2, scale, particleTexture);
			// Every third particle is a glow particle.
			p.IsHidden = i % 3 == 0;
			Add(p);
		}
	}

	public void SpawnAOEBurningEffect(Vector2 center, float radius, Color color, float intensity = 1f)
	{
		// Keeps the unmapped world center for Scr3, which needs it when Camera.lxw is set.
		Vector2 vec = center;
		if (Camera.lxv)
		{
			center = Camera.a(center.X, center.Y);
		}
		// Particle count truncates: intensity 0.5 gives 40, and 1 gives 80.
		int num = (int)(80f * intensity);
		for (int i = 0; i < num; i++)
		{
			float num2 = (float)(MainGame.Instance.Rng.NextDouble() * 6.2831854820251465);
			// Radius is uniform rather than area-weighted, so particles cluster toward the center.
			float num3 = (float)(MainGame.Instance.Rng.NextDouble() * (double)radius);
			Vector2 vector = new Vector2((float)Math.Cos(num2), (float)Math.Sin(num2)) * num3;
			Vector2 velocity = new Vector2(((float)MainGame.Instance.Rng.NextDouble() - 0.5f) * 40f, -40f - (float)MainGame.Instance.Rng.NextDouble() * 60f);
			float life = 0.6f + (float)MainGame.Instance.Rng.NextDouble() * 0.4f;
			float scale = 4f + (float)MainGame.Instance.Rng.NextDouble() * 6f;
			Add(AcquireParticle(Scr3(vec, center, vector), velocity, life, color, scale, particleTexture));
		}
	}

	public void SpawnNovaPulse(Vector2 center, float maxRadius, Color coreColor, int ringParticles = 80, float ringSpeed = 380f, int sparkCount = 50, float intensity = 1f)
	{
		Vector2 vec = center;
		// Set before the ripple and GPU burst so every particle added here is converted with flat,
		// planar velocity. It is cleared at the end.
		planarBurst = true;
		// The ripple reaches 10% past the blast radius, with strength intensity × 0.8 limited to
		// 0.35..1.
		WaterRipples.AddRipple(center, maxRadius * 1.1f, 0.55f, MathHelper.Clamp(intensity * 0.8f, 0.35f, 1f));
		ParticleRenderer.SpawnBurst(center, 80, Color.Lerp(coreColor, Color.White, 0.55f), coreColor, 180f, 620f, 0.35f, 1f, 2f, 4.5f, 240f);
		if (Camera.lxv)
		{
			center = Camera.a(center.X, center.Y);
		}
		Random rng = MainGame.Instance.Rng;
		// At least ten core-flash particles. With intensity 2 there are 24.
		int num = Math.Max(10, (int)(12f * intensity));
		for (int i = 0; i < num; i++)
		{
			float num2 = (float)(rng.NextDouble() * 6.2831854820251465);
			float num3 = (float)(rng.NextDouble() * (double)(maxRadius * 0.1f));
			Vector2 vector = new Vector2((float)Math.Cos(num2), (float)Math.Sin(num2)) * num3;
			// Radial speed is 5–8 times the offset, and the offset reaches at most 10% of
			// maxRadius.
			Vector2 velocity = vector * (5f + (float)rng.NextDouble() * 3f);
			float life = 0.22f + (float)rng.NextDouble() * 0.2f;
			float scale = 22f * intensity + (float)rng.NextDouble() * 12f;
			Add(AcquireParticle(Scr3(vec, center, vector), velocity, life, coreColor, scale, particleTexture));
		}
		for (int j = 0; j < ringParticles; j++)
		{
			float num4 = (float)j / (float)ringParticles;
			float num5 = 6.2831855f * num4 + (float)(rng.NextDouble() - 0.5) * 0.02f;
			// Ring particles start at 12% of the radius and cover the rest during their life.
			// Example: maxRadius 200 gives a start of 24 and 176 units to travel, so a 1 s life
			// gives a base speed of 176, then scaled by 0.85–1.25.
			float num6 = maxRadius * 0.12f;
			Vector2 vector2 = new Vector2((float)Math.Cos(num5), (float)Math.Sin(num5)) * num6;
			float num7 = Math.Max(1f, maxRadius - num6);
			float num8 = 0.85f + (float)rng.NextDouble() * 0.6f;
			float num9 = num7 / num8;
			num9 *= 0.85f + (float)rng.NextDouble() * 0.4f;
			// Guards Normalize against a zero offset, which happens only when maxRadius is 0.
			Vector2 vector3 = Vector2.Normalize(vector2 == Vector2.Zero ? new Vector2(1f, 0f) : vector2);
			Vector2 vector4 = new Vector2(0f - vector3.Y, vector3.X);
			float num10 = (float)(rng.NextDouble() - 0.5) * 90f * intensity;
			// The tangential jitter is scaled by 0.01, so it barely bends the ring.
			Vector2 velocity2 = vector3 * num9 + vector4 * num10 * 0.01f;
			float scale2 = 8f + (float)rng.NextDouble() * 10f;
			Add(AcquireParticle(Scr3(vec, center, vector2), velocity2, num8, coreColor, scale2, particleTexture));
		}
		for (int k = 0; k < sparkCount; k++)
		{
			float num11 = (float)(rng.NextDouble() * 6.2831854820251465);
			Vector2 vector5 = new Vector2((float)Math.Cos(num11), (float)Math.Sin(num11));
			float num12 = maxRadius * 0.06f;
			// Sparks start at 6% of the radius and move at 1.4–2.2 times the speed needed to reach
			// the edge, so they overshoot the ring. They use the mapped center directly, not Scr3.
			Vector2 position = center + vector5 * num12;
			float num13 = Math.Max(1f, maxRadius - num12);
			float num14 = 0.5f + (float)rng.NextDouble() * 0.7f;
			float num15 = num13 / num14 * (1.4f + (float)rng.NextDouble() * 0.8f);
			Vector2 velocity3 = vector5 * num15 + new Vector2(((float)rng.NextDouble() - 0.5f) * 40f, ((float)rng.NextDouble() - 0.5f) * 40f);
			float scale3 = 5f + (float)rng.NextDouble() * 6f;
			Add(AcquireParticle(position, velocity3, num14, coreColor, scale3, particleTexture));
		}
		planarBurst = false;
	}

	public void SpawnLightningArc(Vector2 start, Vector2 end, Color color, float intensity = 1f)
	{
		if (Camera.lxv)
		{
			start = Camera.a(start.X, start.Y);
			end = Camera.a(end.X, end.Y);
		}
		Vector2 vector = end - start;
		float num = vector.Length();
		if (num < 1f)
		{
			return;
		}
		Vector2 vector2 = vector / num;
		Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
		Random rng = MainGame.Instance.Rng;
		// Example: a 300-unit arc gives 5 segments. The count is clamped to 3..10.
		int num2 = Math.Clamp((int)(num / 55f), 3, 10);
		// Total particle budget for the arc. Intensity below 1 is treated as 1.
		int num3 = (int)(60f * Math.Max(1f, intensity));
		float num4 = Math.Max(1f, intensity);
		// Lifetime multiplier: intensity 2 gives 1.4. Intensity at or below 1 gives 1.
		float num5 = 1f + 0.4f * (Math.Max(1f, intensity) - 1f);
		Vector2 vector4 = start;
		for (int i = 1; i <= num2 && num3 > 0; i++)
		{
			float num6 = (float)i / (float)num2;
			// Each joint is pushed sideways by up to ±8% of the arc length. The final joint gets
			// no offset, so the arc ends exactly at end.
			float num7 = ((i == num2) ? 0f : (((float)rng.NextDouble() - 0.5f) * num * 0.16f));
			Vector2 vector5 = start + vector2 * (num * num6) + vector3 * num7;
			// About one particle per 13 units of segment, at least 2, and never more than the
			// remaining budget. The outer loop stops once the budget runs out.
			int num8 = Math.Min(Math.Max((int)(Vector2.Distance(vector4, vector5) / 13f), 2), num3);
			num3 -= num8;
			for (int j = 0; j < num8; j++)
			{
				Vector2 position = Vector2.Lerp(vector4, vector5, (float)j / (float)num8) + new Vector2(((float)rng.NextDouble() - 0.5f) * 4f, ((float)rng.NextDouble() - 0.5f) * 4f);
				// About 30% of points are larger white particles and the rest use color.
				bool flag = rng.NextDouble() < 0.3;
				float life = (0.1f + (float)rng.NextDouble() * 0.14f) * num5;
				float scale = ((flag ? (7f + (float)rng.NextDouble() * 3f) : (4f + (float)rng.NextDouble() * 2.5f)) * num4);
				Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, ((float)rng.NextDouble() - 0.5f) * 30f);
				Add(AcquireParticle(position, velocity, life, flag ? Color.White : color, scale, particleTexture));
			}
			// The next segment starts where this one ended, keeping the bolt continuous.
			vector4 = vector5;
		}
	}

	/// <summary>
	/// Brief static crackle around a shocked target.
	/// </summary>
	public void SpawnShockedStatic(Vector2 worldPos)
	{
		Vector2 value = (Camera.lxv ? Camera.a(worldPos.X, worldPos.Y) : worldPos);
		Random rng = MainGame.Instance.Rng;
		// Two or three short crackle chains.
		int num = 2 + rng.Next(2);
		for (int i = 0; i < num; i++)
		{
			float num2 = (float)(rng.NextDouble() * 6.2831854820251465);
			float num3 = 12f + (float)rng.NextDouble() * 20f;
			// Each chain starts on a flattened ring 12–32 out and is raised 8–34 above the target.
			Vector2 vector = value + new Vector2((float)Math.Cos(num2), (float)Math.Sin(num2) * 0.6f) * num3 + new Vector2(0f, -8f - (float)rng.NextDouble() * 26f);
			float num4 = (float)(rng.NextDouble() * 6.2831854820251465);
			Vector2 vector2 = new Vector2((float)Math.Cos(num4), (float)Math.Sin(num4));
			Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
			for (int j = 0; j < 3; j++)
			{
				// Each step walks 4–9 units along the chain's direction with up to ±4.5 sideways
				// jitter, so the chain zigzags.
				vector += vector2 * (4f + (float)rng.NextDouble() * 5f) + vector3 * (((float)rng.NextDouble() - 0.5f) * 9f);
				bool flag = rng.NextDouble() < 0.35;
				float life = 0.07f + (float)rng.NextDouble() * 0.1f;
				float scale = (flag ? (5f + (float)rng.NextDouble() * 2.5f) : (3.5f + (float)rng.NextDouble() * 2f));
				Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 40f, ((float)rng.NextDouble() - 0.5f) * 40f);
				Add(AcquireParticle(vector, velocity, life, flag ? Color.White : shockColor, scale, particleTexture));
			}
		}
		// Four fast flecks burst radially from a point 18 above the target.
		for (int k = 0; k < 4; k++)
		{
			float num5 = (float)(rng.NextDouble() * 6.2831854820251465);
			Vector2 vector4 = new Vector2((float)Math.Cos(num5), (float)Math.Sin(num5));
			Vector2 velocity2 = vector4 * (120f + (float)rng.NextDouble() * 140f);
			float life2 = 0.1f + (float)rng.NextDouble() * 0.12f;
			float scale2 = 2.5f + (float)rng.NextDouble() * 2f;
			Add(AcquireParticle(value + vector4 * 8f + new Vector2(0f, -18f), velocity2, life2, shockColor, scale2, particleTexture));
		}
	}

	/// <summary>
	/// Crackling static around a charging tower, charge01 running from 0 to 1.
	/// </summary>
	public void SpawnTowerChargeStatic(Vector2 worldCenter, float charge01)
	{
		Vector2 value = (Camera.lxv ? Camera.a(worldCenter.X, worldCenter.Y) : worldCenter);
		Random rng = MainGame.Instance.Rng;
		float num = MathHelper.Clamp(charge01, 0f, 1f);
		// charge01 0 gives 2 chains, 0.5 gives 3 (2 + 1.5 truncated), and 1 gives 5.
		int num2 = 2 + (int)(3f * num);
		for (int i = 0; i < num2; i++)
		{
			float num3 = (float)(rng.NextDouble() * 6.2831854820251465);
			float num4 = 18f + (float)rng.NextDouble() * 26f;
			// The start rises 20 plus up to 70 × charge above the center, so the static climbs as
			// the charge builds.
			Vector2 vector = value + new Vector2((float)Math.Cos(num3) * num4, (float)Math.Sin(num3) * num4 * 0.5f) + new Vector2(0f, -20f - (float)rng.NextDouble() * 70f * num);
			// The direction is mostly upward, tilted sideways by up to about ±0.6, then
			// normalised.
			Vector2 vector2 = new Vector2(((float)rng.NextDouble() - 0.5f) * 1.2f, -1f);
			vector2.Normalize();
			Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
			int num5 = 3 + rng.Next(2);
			for (int j = 0; j < num5; j++)
			{
				vector += vector2 * (5f + (float)rng.NextDouble() * 6f) + vector3 * (((float)rng.NextDouble() - 0.5f) * 10f);
				bool flag = rng.NextDouble() < 0.3;
				float life = 0.08f + (float)rng.NextDouble() * 0.12f;
				// Size grows with charge: a base of 4 becomes 3.2 at 0 and 5.2 at 1, before the
				// random extra.
				float scale = ((flag ? 5.5f : 4f) * (0.8f + 0.5f * num) + (float)rng.NextDouble() * 2f);
				Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 34f, ((float)rng.NextDouble() - 0.5f) * 34f);
				Add(AcquireParticle(vector, velocity, life, flag ? Color.White : shockColor, scale, particleTexture));
			}
		}
	}

	/// <summary>
	/// A short static arc spreading from one target to another.
	/// </summary>
	public void SpawnShockSpreadArc(Vector2 start, Vector2 end)
	{
		if (Camera.lxv)
		{
			start = Camera.a(start.X, start.Y);
			end = Camera.a(end.X, end.Y);
		}
		Vector2 vector = end - start;
		float num = vector.Length();
		if (num < 1f)
		{
			return;
		}
		Vector2 vector2 = vector / num;
		Vector2 vector3 = new Vector2(0f - vector2.Y, vector2.X);
		Random rng = MainGame.Instance.Rng;
		// Same jagged-segment scheme as SpawnLightningArc, with 2–5 segments, a fixed budget of 16
		// particles, and about one particle per 22 units.
		int num2 = Math.Clamp((int)(num / 60f), 2, 5);
		int num3 = 16;
		Vector2 vector4 = start;
		for (int i = 1; i <= num2 && num3 > 0; i++)
		{
			float num4 = (float)i / (float)num2;
			float num5 = ((i == num2) ? 0f : (((float)rng.NextDouble() - 0.5f) * num * 0.14f));
			Vector2 vector5 = start + vector2 * (num * num4) + vector3 * num5;
			int num6 = Math.Min(Math.Max((int)(Vector2.Distance(vector4, vector5) / 22f), 2), num3);
			num3 -= num6;
			for (int j = 0; j < num6; j++)
			{
				Vector2 position = Vector2.Lerp(vector4, vector5, (float)j / (float)num6) + new Vector2(((float)rng.NextDouble() - 0.5f) * 3f, ((float)rng.NextDouble() - 0.5f) * 3f);
				bool flag = rng.NextDouble() < 0.3;
				float life = 0.08f + (float)rng.NextDouble() * 0.1f;
				float scale = (flag ? (5f + (float)rng.NextDouble() * 2f) : (3.5f + (float)rng.NextDouble() * 2f));
				Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 26f, ((float)rng.NextDouble() - 0.5f) * 26f);
				Add(AcquireParticle(position, velocity, life, flag ? Color.White : shockColor, scale, particleTexture));
			}
			vector4 = vector5;
		}
	}

	/// <summary>
	/// Fast tracer line from hitscan origin to impact point.
	/// </summary>
	public void SpawnTracerLine(Vector2 start, Vector2 end, Color color, int count = 24)
	{
		// Set before the early return below, so that path also clears it.
		planarBurst = true;
		if (Camera.lxv)
		{
			start = Camera.a(start.X, start.Y);
			end = Camera.a(end.X, end.Y);
		}
		Vector2 vector = end - start;
		float num = vector.Length();
		if (num < 1f)
		{
			planarBurst = false;
			return;
		}
		Vector2 vector2 = vector / num;
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float amount = (float)i / (float)count;
			Vector2 position = Vector2.Lerp(start, end, amount) + new Vector2(((float)rng.NextDouble() - 0.5f) * 3f, ((float)rng.NextDouble() - 0.5f) * 3f);
			bool flag = rng.NextDouble() < 0.25;
			float life = 0.1f + (float)rng.NextDouble() * 0.12f;
			float scale = (flag ? (5.5f + (float)rng.NextDouble() * 2.5f) : (3.5f + (float)rng.NextDouble() * 2f));
			// Every particle shares the same 900 units per second along the line, so the whole
			// tracer slides forward together.
			Add(AcquireParticle(position, vector2 * 900f, life, flag ? Color.White : color, scale, particleTexture));
		}
		planarBurst = false;
	}

	public void SpawnDivinePillar(Vector2 target, int count, Color coreColor, Color glowColor, float height = 550f, float width = 44f)
	{
		if (Camera.lxv)
		{
			target = Camera.a(target.X, target.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float num = ((float)rng.NextDouble() - 0.5f) * width;
			// Column particles start 20 to 20 + height above the target and fall at 600–900.
			float num2 = -(20f + (float)rng.NextDouble() * height);
			float num3 = 600f + (float)rng.NextDouble() * 300f;
			// Life is the fall time plus 0.04, so each particle dies roughly as it reaches the
			// target. Example: 400 up at 800 per second lives 0.54 s.
			float life = (0f - num2) / num3 + 0.04f;
			bool flag = rng.NextDouble() < 0.4;
			float scale = (flag ? (10f + (float)rng.NextDouble() * 7f) : (6f + (float)rng.NextDouble() * 5f));
			Add(AcquireParticle(target + new Vector2(num, num2), new Vector2(0f, num3), life, flag ? coreColor : glowColor, scale, particleTexture));
		}
		// Eight larger core beams fall the same way from up to 90% of the height, with a tighter
		// ±5 spread.
		for (int j = 0; j < 8; j++)
		{
			float num4 = -(40f + (float)rng.NextDouble() * height * 0.9f);
			float velY = 750f + (float)rng.NextDouble() * 250f;
			float life2 = (0f - num4) / velY + 0.05f;
			float scale2 = 16f + (float)rng.NextDouble() * 9f;
			Add(AcquireParticle(target + new Vector2(((float)rng.NextDouble() - 0.5f) * 10f, num4), new Vector2(0f, velY), life2, coreColor, scale2, particleTexture));
		}
		// Eighteen splash particles spray up and out from the impact point.
		for (int k = 0; k < 18; k++)
		{
			Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 130f, -(70f + (float)rng.NextDouble() * 140f));
			float life3 = 0.35f + (float)rng.NextDouble() * 0.4f;
			float scale3 = 4f + (float)rng.NextDouble() * 5f;
			Add(AcquireParticle(target, velocity, life3, glowColor, scale3, particleTexture));
		}
		for (int l = 0; l < 16; l++)
		{
			// Sixteen evenly spaced particles on a flattened ground ring.
			float num5 = 6.2831855f * (float)l / 16f;
			Vector2 vector = new Vector2((float)Math.Cos(num5), (float)Math.Sin(num5) * 0.5f);
			float life4 = 0.4f + (float)rng.NextDouble() * 0.2f;
			// Speed is 110 / life, scaled by 0.8–1.2, so each covers about 110 units before dying.
			Vector2 velocity2 = vector * (110f / life4) * (0.8f + (float)rng.NextDouble() * 0.4f);
			float scale4 = 6f + (float)rng.NextDouble() * 4f;
			Add(AcquireParticle(target + vector * 8f, velocity2, life4, glowColor, scale4, particleTexture));
		}
		for (int m = 0; m < 10; m++)
		{
			// Ten slow, long-lived motes linger over a band 1.2 times the pillar width.
			Vector2 position = target + new Vector2(((float)rng.NextDouble() - 0.5f) * width * 1.2f, -(float)rng.NextDouble() * 60f);
			Vector2 velocity3 = new Vector2(((float)rng.NextDouble() - 0.5f) * 15f, -(25f + (float)rng.NextDouble() * 35f));
			float life5 = 1.1f + (float)rng.NextDouble() * 0.7f;
			float scale5 = 3.5f + (float)rng.NextDouble() * 3f;
			Add(AcquireParticle(position, velocity3, life5, glowColor, scale5, particleTexture));
		}
	}

	public void SpawnFrostShards(Vector2 position, int count, Color shardColor)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float num = (float)(rng.NextDouble() * 6.2831854820251465);
			float num2 = 120f + (float)rng.NextDouble() * 160f;
			// Radial shards at 120–280, with a fixed +60 downward bias so they fall as they
			// spread.
			Vector2 velocity = new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2 + new Vector2(0f, 60f);
			float life = 0.25f + (float)rng.NextDouble() * 0.3f;
			float scale = 3f + (float)rng.NextDouble() * 3f;
			Add(AcquireParticle(position, velocity, life, shardColor, scale, particleTexture));
		}
		// One mist particle per three shards, at least one.
		int num3 = Math.Max(1, count / 3);
		for (int j = 0; j < num3; j++)
		{
			Vector2 position2 = new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, ((float)rng.NextDouble() - 0.5f) * 18f);
			Vector2 velocity2 = new Vector2(((float)rng.NextDouble() - 0.5f) * 15f, -12f - (float)rng.NextDouble() * 15f);
			float life2 = 0.9f + (float)rng.NextDouble() * 0.6f;
			float scale2 = 7f + (float)rng.NextDouble() * 6f;
			Add(AcquireParticle(position + position2, velocity2, life2, Color.LightCyan, scale2, particleTexture));
		}
	}

	public void SpawnCrystalCage(Vector2 target, float duration, Color color, int bars = 8, float radius = 26f, float height = 46f)
	{
		if (Camera.lxv)
		{
			target = Camera.a(target.X, target.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < bars; i++)
		{
			float num = 6.2831855f * (float)i / (float)bars;
			// Bars stand on an ellipse of the given radius, flattened to half height.
			Vector2 vector = target + new Vector2((float)Math.Cos(num) * radius, (float)Math.Sin(num) * radius * 0.5f);
			for (int j = 0; j < 5; j++)
			{
				// Five particles per bar at heights 0, ¼, ½, ¾ and 1 of height. Only the top one
				// is lightened.
				Vector2 position = vector + new Vector2(0f, (0f - height) * (float)j / 4f);
				Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 4f, ((float)rng.NextDouble() - 0.5f) * 4f);
				// Life is 85–115% of duration, so the cage lasts about as long as requested.
				float life = duration * (0.85f + (float)rng.NextDouble() * 0.3f);
				float scale = 3f + (float)rng.NextDouble() * 2.5f;
				Color color2 = ((j == 4) ? Color.Lerp(color, Color.White, 0.5f) : color);
				Add(AcquireParticle(position, velocity, life, color2, scale, particleTexture));
			}
		}
	}

	public void SpawnImplosion(Vector2 center, float radius, int count, Color color)
	{
		Vector2 vec = center;
		planarBurst = true;
		if (Camera.lxv)
		{
			center = Camera.a(center.X, center.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float num = 6.2831855f * (float)i / (float)count + ((float)rng.NextDouble() - 0.5f) * 0.3f;
			// Particles start at 70–100% of radius on evenly spaced, slightly jittered angles.
			float num2 = radius * (0.7f + (float)rng.NextDouble() * 0.3f);
			Vector2 vector = new Vector2((float)Math.Cos(num), (float)Math.Sin(num));
			Vector2 position = Scr3(vec, center, vector * num2);
			float num3 = 0.35f + (float)rng.NextDouble() * 0.25f;
			// Velocity points inward at distance / life, so each particle reaches about the center
			// as it dies.
			Vector2 velocity = -vector * (num2 / num3);
			float scale = 5f + (float)rng.NextDouble() * 4f;
			Add(AcquireParticle(position, velocity, num3, color, scale, particleTexture));
		}
		planarBurst = false;
	}

	public void SpawnFireNova(Vector2 worldCenter, float worldRadius, int ringParticles = 70)
	{
		planarBurst = true;
		// Center mapped once. Each ring point below is mapped on its own, so the ring follows the
		// camera transform rather than a plain scaled circle.
		Vector2 vec = (Camera.lxv ? Camera.a(worldCenter.X, worldCenter.Y) : worldCenter);
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < ringParticles; i++)
		{
			float num = 6.2831855f * (float)i / (float)ringParticles + ((float)rng.NextDouble() - 0.5f) * 0.1f;
			float num2 = worldRadius * (0.85f + (float)rng.NextDouble() * 0.25f);
			Vector2 vector = worldCenter + new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2;
			// Screen offset from the mapped center to the mapped ring point.
			Vector2 vector2 = (Camera.lxv ? Camera.a(vector.X, vector.Y) : vector) - vec;
			float num3 = 0.55f + (float)rng.NextDouble() * 0.45f;
			// Velocity is offset / life plus an upward lift of 20–65. Starting 8% out, each
			// particle reaches about the ring edge when it dies.
			Vector2 velocity = vector2 / num3 + new Vector2(0f, -(20f + (float)rng.NextDouble() * 45f));
			double num4 = rng.NextDouble();
			// Color bands: 15% pale yellow, 35% orange, 35% orange-red and 15% dark red.
			Color color = ((num4 < 0.15) ? new Color(255, 245, 180) : ((num4 < 0.5) ? Color.Orange : ((num4 < 0.85) ? Color.OrangeRed : new Color(150, 30, 20))));
			float scale = 8f + (float)rng.NextDouble() * 8f;
			Add(AcquireParticle(vec + vector2 * 0.08f, velocity, num3, color, scale, particleTexture));
		}
		planarBurst = false;
	}

	public void SpawnFlameJet(Vector2 position, int count)
	{
		if (Camera.lxv)
		{
			position = Camera.a(position.X, position.Y);
		}
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			// Flames rise fast at 180–440 with only ±17.5 sideways drift.
			Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 35f, -(180f + (float)rng.NextDouble() * 260f));
			float life = 0.35f + (float)rng.NextDouble() * 0.5f;
			double num = rng.NextDouble();
			Color color = ((num < 0.2) ? new Color(255, 245, 180) : ((num < 0.6) ? Color.Orange : Color.OrangeRed));
			float scale = 6f + (float)rng.NextDouble() * 8f;
			Add(AcquireParticle(position + new Vector2(((float)rng.NextDouble() - 0.5f) * 26f, 0f), velocity, life, color, scale, particleTexture));
		}
		// Smoke count is a quarter of the flames, at least 2. Smoke starts 20 higher, rises slower
		// and lives longer.
		int num2 = Math.Max(2, count / 4);
		for (int j = 0; j < num2; j++)
		{
			Vector2 velocity2 = new Vector2(((float)rng.NextDouble() - 0.5f) * 20f, -(35f + (float)rng.NextDouble() * 40f));
			float life2 = 1f + (float)rng.NextDouble() * 0.7f;
			float scale2 = 8f + (float)rng.NextDouble() * 7f;
			Add(AcquireParticle(position + new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, -20f), velocity2, life2, new Color(75, 72, 80), scale2, particleTexture));
		}
	}

	public void SpawnSnowflakeBurst(Vector2 worldCenter, float worldRadius, Color color, int arms = 6)
	{
		planarBurst = true;
		Vector2 vec = (Camera.lxv ? Camera.a(worldCenter.X, worldCenter.Y) : worldCenter);
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < arms; i++)
		{
			float num = 6.2831855f * (float)i / (float)arms;
			Vector2 vector = worldCenter + new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * worldRadius;
			// Each arm tip is mapped separately so the arms follow the camera transform.
			Vector2 vector2 = (Camera.lxv ? Camera.a(vector.X, vector.Y) : vector) - vec;
			for (int j = 0; j < 8; j++)
			{
				float num2 = (float)(j + 1) / 8f;
				float num3 = 0.7f + (float)rng.NextDouble() * 0.2f;
				// Eight particles per arm travel (j + 1) / 8 of the arm over their life, spreading
				// evenly along it.
				Vector2 velocity = vector2 * (num2 / num3);
				float scale = 4f + (1f - num2) * 4f;
				// Only the outermost particle (fraction 1) is white, and sizes shrink from 7.5
				// near the center to 4 at the tip.
				Color color2 = ((num2 > 0.85f) ? Color.White : color);
				Add(AcquireParticle(vec + vector2 * 0.05f, velocity, num3, color2, scale, particleTexture));
			}
			// Side branches start 55% along the arm.
			Vector2 position = vec + vector2 * 0.55f;
			float[] array = branchSigns;
			foreach (float num4 in array)
			{
				float num5 = num4 * 0.7f;
				// The arm vector is rotated by ±0.7 rad and shortened to 22%, giving two short
				// branches per arm.
				Vector2 vector3 = new Vector2(vector2.X * (float)Math.Cos(num5) - vector2.Y * (float)Math.Sin(num5), vector2.X * (float)Math.Sin(num5) + vector2.Y * (float)Math.Cos(num5)) * 0.22f;
				for (int k = 0; k < 3; k++)
				{
					float num6 = (float)(k + 1) / 3f;
					float num7 = 0.55f + (float)rng.NextDouble() * 0.2f;
					Vector2 velocity2 = vector3 * (num6 / num7);
					Add(AcquireParticle(position, velocity2, num7, color, 3.5f, particleTexture));
				}
			}
		}
		planarBurst = false;
	}

	public void SpawnSnowfall(Vector2 worldCenter, float worldRadius, int count)
	{
		Random rng = MainGame.Instance.Rng;
		for (int i = 0; i < count; i++)
		{
			float num = (float)(rng.NextDouble() * 6.2831854820251465);
			// The square root spreads points evenly over the disc's area rather than bunching them
			// at the center.
			float num2 = worldRadius * (float)Math.Sqrt(rng.NextDouble());
			Vector2 vector = worldCenter + new Vector2((float)Math.Cos(num), (float)Math.Sin(num)) * num2;
			Vector2 position = (Camera.lxv ? Camera.a(vector.X, vector.Y) : vector);
			// Flakes start 60–150 above their ground point and drift down at 35–65.
			position.Y -= 60f + (float)rng.NextDouble() * 90f;
			Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 22f, 35f + (float)rng.NextDouble() * 30f);
			float life = 1.2f + (float)rng.NextDouble() * 0.9f;
			float scale = 3f + (float)rng.NextDouble() * 3f;
			Color color = ((rng.NextDouble() < 0.6) ? Color.White : Color.LightCyan);
			Add(AcquireParticle(position, velocity, life, color, scale, particleTexture));
		}
	}

	/// <summary>
	/// Queues an expanding shockwave ring at a world position, with a matching
	/// light flash and ripple.
	/// </summary>
	public void SpawnShockwaveRing(Vector2 worldCenter, float maxRadius, Color color, float duration = 0.85f, float thickness = 16f)
	{
		// A radius of zero or less is ignored: no ring, light or ripple.
		if (maxRadius <= 0f)
		{
			return;
		}
		// Removes the oldest queued ring so the list never exceeds 24.
		if (ringWaves.Count >= 24)
		{
			ringWaves.RemoveAt(0);
		}
		ringWaves.Add(new RingWave
		{
			Center = worldCenter,
			MaxRadius = maxRadius,
			Duration = Math.Max(0.15f, duration),
			Tint = color,
			Thickness = thickness
		});
		// Light radius is capped at 1400, and the light lasts 80% of the ring's duration, at least
		// 0.3 s.
		MainGame.Instance?.GetLighting()?.AddParticle(worldCenter, Math.Min(maxRadius, 1400f), color, Math.Max(0.3f, duration * 0.8f));
		// The ripple lasts at most 0.7 s.
		WaterRipples.AddRipple(worldCenter, maxRadius, Math.Min(duration, 0.7f), 0.85f);
	}

	private void UpdateRingWaves(GameTime gameTime)
	{
		if (ringWaves.Count == 0)
		{
			return;
		}
		float num = (float)gameTime.ElapsedGameTime.TotalSeconds;
		// Runs backward so RemoveAt does not shift unvisited rings.
		for (int num2 = ringWaves.Count - 1; num2 >= 0; num2--)
		{
			RingWave ring = ringWaves[num2];
			ring.Elapsed += num;
			if (ring.Elapsed >= ring.Duration)
			{
				ringWaves.RemoveAt(num2);
			}
		}
	}

	private static Vector2 RingWavePoint(Vector2 worldCenter, float radius, float ang)
	{
		Vector2 vector = worldCenter + new Vector2(MathF.Cos(ang), MathF.Sin(ang)) * radius;
		// Mapped through Camera.a only when Camera.lxv is set, matching how the spawners map
		// positions.
		if (!Camera.lxv)
		{
			return vector;
		}
		return Camera.a(vector.X, vector.Y);
	}

	private void DrawRingWaves(SpriteBatch sb)
	{
		if (ringWaves.Count == 0)
		{
			return;
		}
		// Draws into the caller's already-begun batch using the texture from pixelTexture2.A, and
		// skips drawing if that is null.
		Texture2D texture = MainGame.Instance.pixelTexture2.A();
		if (texture == null)
		{
			return;
		}
		foreach (RingWave ring in ringWaves)
		{
			float num = MathHelper.Clamp(ring.Elapsed / ring.Duration, 0f, 1f);
			float num2 = 1f - (1f - num) * (1f - num) * (1f - num);
			// Same cubic ease-out as RingWaves3D, but the radius is at least 8 so a new ring is
			// visible.
			float num3 = Math.Max(8f, ring.MaxRadius * num2);
			float num4 = 1f - num;
			// Width shrinks to 45% of Thickness by the end, never below 2.
			float num5 = Math.Max(2f, ring.Thickness * (1f - 0.55f * num));
			// About one chord per 10 units of radius, limited to 36..110. A radius of 600 gives 60
			// chords.
			int num6 = (int)MathHelper.Clamp(num3 / 10f, 36f, 110f);
			Vector2 vector = RingWavePoint(ring.Center, num3, 0f);
			for (int j = 1; j <= num6; j++)
			{
				float ang = 6.2831855f * (float)j / (float)num6;
				Vector2 vector2 = RingWavePoint(ring.Center, num3, ang);
				Vector2 vector3 = vector2 - vector;
				float length = vector3.Length();
				// Skips chords too short to orient reliably, but still advances the start point.
				if (length > 0.25f)
				{
					float rotation = MathF.Atan2(vector3.Y, vector3.X);
					// Each chord is a rotated texture stretched to length + 1, so adjacent chords
					// overlap and leave no gaps. Origin (0, 0.5) centers the width on the line.
					sb.Draw(texture, vector, null, ring.Tint * (0.85f * num4), rotation, new Vector2(0f, 0.5f), new Vector2(length + 1f, num5), SpriteEffects.None, 0f);
					// A second, thinner white core (35% width, at least 1.5) is drawn on top.
					sb.Draw(texture, vector, null, Color.White * (0.7f * num4), rotation, new Vector2(0f, 0.5f), new Vector2(length + 1f, Math.Max(1.5f, num5 * 0.35f)), SpriteEffects.None, 0f);
				}
				vector = vector2;
			}
		}
	}

	/// <summary>
	/// Feeds bright particles into the light layer and, when it is enabled, the
	/// light field, so they light the scene around them.
	/// </summary>
	public void RegisterLights(LightLayer ls)
	{
		if (ls == null)
		{
			return;
		}
		LightField field = MainGame.Instance?.GetSelectionManager();
		// A field that exists but is disabled is treated as absent.
		if (field != null && !field.IsEnabled)
		{
			field = null;
		}
		// The spawner is looked up only when the field is used.
		EnemySpawner spawner = ((field != null) ? MainGame.Instance.Enemies : null);
		int count = particles.Count;
		for (int i = 0; i < count; i++)
		{
			Particle p = particles[i];
			// Skips dead particles and small ones with no light boost, which keeps the light count
			// down.
			if (p.IsDead || (p.Size < 3f && p.Scale <= 1f))
			{
				continue;
			}
			float num = ((p.MaxLife > 0f) ? MathHelper.Clamp(p.Life / p.MaxLife, 0f, 1f) : 1f);
			float num2 = 110f + p.Size * 12f;
			// Glow particles get 0.75 base strength, others 0.4. The value fades to 35% with life
			// and is multiplied by the boost. Example: a glow particle with Size 5, full life and
			// boost 1 gives radius 255 and strength 0.75.
			float num3 = (p.IsHidden ? 0.75f : 0.4f) * (0.35f + 0.65f * num) * p.Scale;
			float num4 = (p.IsHidden ? (num2 * 1.5f) : num2);
			ls.AddLightAt(p.Position, num4, p.Tint, num3);
			if (field != null)
			{
				// A particle feeds the field only when spawner.A returns false for its world point
				// with 170, or when there is no spawner.
				if (spawner == null || !spawner.A(LightField.ToWorldPoint(p.Position), 170f))
				{
					field.AddLightDirect(p.Position, num4 * 0.85f, num3 * 1.3f);
				}
			}
		}
	}

	public void Update(GameTime gameTime)
	{
		UpdateRingWaves(gameTime);
		// Budgets refill here, so flash and spark limits apply per Update call.
		flashBudget = MaxFlashesPerFrame;
		sparkBudget = MaxSparksPerFrame;
		// Count is taken once, so both passes cover the same particles.
		int count = particles.Count;
		for (int i = 0; i < count; i++)
		{
			particles[i].Update(gameTime);
		}
		// Stable in-place compaction: live particles slide down in their original order and dead
		// ones go back to the pools. One RemoveRange at the end trims the tail. Order is kept
		// because MakeRecentParticlesGlow relies on the newest particles being last.
		int kept = 0;
		for (int i = 0; i < count; i++)
		{
			Particle p = particles[i];
			if (p.IsDead)
			{
				Recycle(p);
			}
			else
			{
				if (kept != i)
				{
					particles[kept] = p;
				}
				kept++;
			}
		}
		if (kept < count)
		{
			particles.RemoveRange(kept, count - kept);
		}
	}

	public void Draw(SpriteBatch spriteBatch)
	{
		// Rings and non-glow particles go into the caller's already-begun batch first.
		DrawRingWaves(spriteBatch);
		bool anyGlow = false;
		// Becomes false if any glow particle uses another texture, or if there is no shared
		// texture at all.
		bool sharedTexture = particleTexture != null;
		foreach (Particle p in particles)
		{
			if (p.IsHidden)
			{
				anyGlow = true;
				if (p.Texture != particleTexture)
				{
					sharedTexture = false;
				}
			}
			else
			{
				p.Draw(spriteBatch);
			}
		}
		if (!anyGlow)
		{
			return;
		}
		MainGame game = MainGame.Instance;
		Effect glowEffect = ((game != null) ? game.pixelTexture2?.jak : null);
		// With no glow effect or camera, glow particles are drawn in the current batch like the
		// rest.
		if (glowEffect == null || game.Camera == null)
		{
			foreach (Particle p in particles)
			{
				if (p.IsHidden)
				{
					p.Draw(spriteBatch);
				}
			}
			return;
		}
		// Ends the caller's batch so the glow pass can use additive blending and the effect.
		spriteBatch.End();
		glowEffect.Parameters[Localization.LocalizedText.a()]?.SetValue((float)game.Elapsed.TotalSeconds);
		glowEffect.Parameters[Localization.LocalizedText.B()]?.SetValue(0.2f);
		glowEffect.Parameters[Localization.LocalizedText.b()]?.SetValue(1.2f);
		// With one texture, its size is set once and a deferred batch can be used.
		if (sharedTexture)
		{
			glowEffect.Parameters[Localization.LocalizedText.C()]?.SetValue(new Vector2(particleTexture.Width, particleTexture.Height));
			spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null, glowEffect, game.Camera.a());
			foreach (Particle p in particles)
			{
				if (p.IsHidden)
				{
					p.Draw(spriteBatch);
				}
			}
		}
		else
		{
			// Immediate mode applies parameter changes to each draw, so the size can change
			// whenever the texture does.
			spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, glowEffect, game.Camera.a());
			Texture2D currentTexture = null;
			foreach (Particle p in particles)
			{
				if (p.IsHidden)
				{
					if (p.Texture != currentTexture)
					{
						currentTexture = p.Texture;
						glowEffect.Parameters[Localization.LocalizedText.C()]?.SetValue(new Vector2(currentTexture.Width, currentTexture.Height));
					}
					p.Draw(spriteBatch);
				}
			}
		}
		spriteBatch.End();
		// Reopens a deferred alpha-blend batch with the camera matrix, so the caller's later draws
		// and End still work.
		spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, game.Camera.a());
	}

	public void MakeRecentParticlesGlow(int count = -1)
	{
		// Walks backward from the newest particle. A negative count marks the whole list, and zero
		// marks none.
		for (int num = 0, num2 = particles.Count - 1; num2 >= 0 && (count < 0 || num < count); num++, num2--)
		{
			particles[num2].IsHidden = true;
		}
	}

	public void SpawnGlowingParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		// Spawns normally, then flags the last count particles in the list as glow particles.
		SpawnParticles(position, count, color, spread);
		MakeRecentParticlesGlow(count);
	}

	public void SpawnGlowingUpwardParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		SpawnUpwardParticles(position, count, color, spread);
		MakeRecentParticlesGlow(count);
	}

	public void SpawnGlowingSpiralParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		SpawnSpiralParticles(position, count, color, spread);
		MakeRecentParticlesGlow(count);
	}

	public void SpawnGlowingExplosionParticles(Vector2 position, int count, Color color, float spread = 1f)
	{
		SpawnExplosionParticles(position, count, color, spread);
		MakeRecentParticlesGlow(count);
	}

	/// <summary>
	/// Spawn a falling fire trail from <paramref name="skyStart" /> toward
	/// <paramref name="targetEnd" />, for meteor visuals.  Particles move along
	/// the trajectory with little lateral scatter; the first part of the trail
	/// uses the core color and is larger, the rest uses the trail color.
	/// </summary>
	public void SpawnMeteorFallParticles(Vector2 skyStart, Vector2 targetEnd, int count, Color coreColor, Color trailColor)
	{
		if (Camera.lxv)
		{
			skyStart = Camera.a(skyStart.X, skyStart.Y);
			targetEnd = Camera.a(targetEnd.X, targetEnd.Y);
		}
		// Direction and length are taken after any mapping, so they are in the same space as the
		// particles.
		Vector2 vector = Vector2.Normalize(targetEnd - skyStart);
		float num = Vector2.Distance(skyStart, targetEnd);
		Random rng = MainGame.Instance.Rng;
		// One speed of 800–1200 is chosen for the whole call, so the trail moves together.
		float num2 = 800f + (float)rng.NextDouble() * 400f;
		for (int i = 0; i < count; i++)
		{
			// Trail points start within the first 50 units along the path.
			float num3 = (float)i / (float)count * 50f;
			Vector2 position = skyStart + vector * num3;
			float num4 = 8f + (float)rng.NextDouble() * 12f;
			Vector2 vector2 = new Vector2(((float)rng.NextDouble() - 0.5f) * num4, ((float)rng.NextDouble() - 0.5f) * num4 * 0.3f);
			position += vector2;
			float num5 = 0.85f + (float)rng.NextDouble() * 0.3f;
			Vector2 velocity = vector * num2 * num5;
			velocity += new Vector2(((float)rng.NextDouble() - 0.5f) * 50f, ((float)rng.NextDouble() - 0.5f) * 30f);
			float num6 = (float)i / (float)count;
			// The first 30% of indices use the core color and larger sizes, and the rest use the
			// trail color.
			Color color = ((num6 < 0.3f) ? coreColor : trailColor);
			// Life is 1.2 times the travel time plus up to 0.3 s, so the trail outlasts the trip
			// to the target.
			float life = num / num2 * 1.2f + (float)rng.NextDouble() * 0.3f;
			float scale = ((num6 < 0.3f) ? (14f + (float)rng.NextDouble() * 8f) : (6f + (float)rng.NextDouble() * 6f));
			Add(AcquireParticle(position, velocity, life, color, scale, particleTexture));
		}
		for (int j = 0; j < 8; j++)
		{
			Vector2 position2 = skyStart + new Vector2(((float)rng.NextDouble() - 0.5f) * 10f, ((float)rng.NextDouble() - 0.5f) * 10f);
			// Eight white head particles move 10% faster and live 1.1 times the travel time.
			Vector2 velocity2 = vector * (num2 * 1.1f);
			float life2 = num / num2 * 1.1f;
			float scale2 = 18f + (float)rng.NextDouble() * 10f;
			Add(AcquireParticle(position2, velocity2, life2, Color.White, scale2, particleTexture));
		}
	}

	public void SpawnMeteorShockwave(Vector2 center, float maxRadius, Color shockwaveColor, Color debrisColor, float intensity = 1f)
	{
		Vector2 vec = center;
		planarBurst = true;
		if (Camera.lxv)
		{
			center = Camera.a(center.X, center.Y);
		}
		Random rng = MainGame.Instance.Rng;
		// Every group count scales with intensity and truncates: intensity 1 gives 15 flashes, 100
		// ring particles, 60 debris particles and 40 embers.
		int num = (int)(15f * intensity);
		for (int i = 0; i < num; i++)
		{
			float num2 = (float)(rng.NextDouble() * 6.2831854820251465);
			float num3 = (float)(rng.NextDouble() * (double)(maxRadius * 0.15f));
			Vector2 vector = new Vector2((float)Math.Cos(num2), (float)Math.Sin(num2)) * num3;
			Vector2 velocity = vector * (8f + (float)rng.NextDouble() * 4f);
			float life = 0.15f + (float)rng.NextDouble() * 0.15f;
			float scale = 25f * intensity + (float)rng.NextDouble() * 15f;
			Add(AcquireParticle(Scr3(vec, center, vector), velocity, life, Color.White, scale, particleTexture));
		}
		int num4 = (int)(100f * intensity);
		for (int j = 0; j < num4; j++)
		{
			float num5 = (float)j / (float)num4;
			float num6 = 6.2831855f * num5 + (float)(rng.NextDouble() - 0.5) * 0.05f;
			float num7 = maxRadius * 0.1f;
			Vector2 vector2 = new Vector2((float)Math.Cos(num6), (float)Math.Sin(num6)) * num7;
			// Ring particles start at 10% of the radius and travel the remaining 90% in 0.6–1.0 s,
			// scaled by 0.9–1.2.
			float num8 = maxRadius - num7;
			float num9 = 0.6f + (float)rng.NextDouble() * 0.4f;
			float num10 = num8 / num9;
			num10 *= 0.9f + (float)rng.NextDouble() * 0.3f;
			Vector2 velocity2 = Vector2.Normalize(vector2 == Vector2.Zero ? new Vector2(1f, 0f) : vector2) * num10;
			float scale2 = 10f + (float)rng.NextDouble() * 8f;
			Add(AcquireParticle(Scr3(vec, center, vector2), velocity2, num9, shockwaveColor, scale2, particleTexture));
		}
		int num11 = (int)(60f * intensity);
		for (int k = 0; k < num11; k++)
		{
			float num12 = (float)(rng.NextDouble() * 6.2831854820251465);
			// Debris starts within 30% of the radius and is thrown up by 100–250, spreading
			// outward at 80–200 with the vertical part squashed to 30%.
			float num13 = (float)(rng.NextDouble() * (double)maxRadius * 0.30000001192092896);
			Vector2 vector3 = new Vector2((float)Math.Cos(num12), (float)Math.Sin(num12)) * num13;
			float num14 = 80f + (float)rng.NextDouble() * 120f;
			float num15 = -100f - (float)rng.NextDouble() * 150f;
			Vector2 velocity3 = new Vector2((float)Math.Cos(num12) * num14 + ((float)rng.NextDouble() - 0.5f) * 40f, num15 + (float)Math.Sin(num12) * num14 * 0.3f);
			float life = 0.8f + (float)rng.NextDouble() * 0.6f;
			float scale3 = 6f + (float)rng.NextDouble() * 10f;
			Add(AcquireParticle(Scr3(vec, center, vector3), velocity3, life, debrisColor, scale3, particleTexture));
		}
		int num16 = (int)(40f * intensity);
		for (int l = 0; l < num16; l++)
		{
			float num17 = (float)(rng.NextDouble() * 6.2831854820251465);
			// Embers start within half the radius and float up slowly for 1–1.8 s, each either
			// orange-red or orange.
			float num18 = (float)(rng.NextDouble() * ((double)maxRadius * 0.5));
			Vector2 vector4 = new Vector2((float)Math.Cos(num17), (float)Math.Sin(num17)) * num18;
			Vector2 velocity4 = new Vector2(((float)rng.NextDouble() - 0.5f) * 30f, -30f - (float)rng.NextDouble() * 50f);
			float life2 = 1f + (float)rng.NextDouble() * 0.8f;
			float scale4 = 8f + (float)rng.NextDouble() * 8f;
			Color color = ((rng.NextDouble() > 0.5) ? Color.OrangeRed : Color.Orange);
			Add(AcquireParticle(Scr3(vec, center, vector4), velocity4, life2, color, scale4, particleTexture));
		}
		planarBurst = false;
	}
}
