using App.Rendering;
using Core;
using EvvaBex;
using EvvaBex.Bosses;
using Microsoft.Xna.Framework;

namespace Effects2;

public partial class Enemy
{
	/// <summary>
	/// Seconds until this enemy may cast its next environment spell (SpellEffects waits 9 to
	/// 14 s between casts).
	/// </summary>
	internal float SpellCooldown;

	/// <summary>
	/// Seconds left on the lock a nova or charge cast puts on the enemy; SpellEffects counts it
	/// down.
	/// </summary>
	internal float SpellLockTimer;

	/// <summary>
	/// Seconds left on the status held in SpellStatus; the status is cleared when it runs out.
	/// </summary>
	internal float SpellStatusTimer;

	/// <summary>
	/// Status set by a spell cast: 3 is the frost self-buff that regenerates health.
	/// </summary>
	internal int SpellStatus;

	/// <summary>
	/// Game time, in seconds, of the last damage taken. Regeneration waits three seconds after it.
	/// </summary>
	internal double LastHitTime = double.MinValue;

	/// <summary>
	/// Fraction of a health point carried between regeneration frames.
	/// </summary>
	internal float RegenBuffer;

	/// <summary>
	/// Spawn kind tag; 10 marks a boss totem, which also has no lane.
	/// </summary>
	internal int Kind;

	// Short names that other classes read these members by.

	internal long A() => get_Health();

	internal void A(long value) => set_Health(value);

	internal int a() => Level;

	internal int B() => Charges;

	internal AnimatedSprite g() => Controller;

	internal void SetHealth(long value) => set_Health(value);

	internal void SetStats(long health, int speed, long damage, long lastHitTick = 0L) => SetBaseStats(health, speed, damage, lastHitTick);

	internal void MakeBoss(BossType bossType) => InitializeBoss(bossType);

	internal int Width() => Level;

	internal int Height() => Charges;

	internal void SetPosition(Vector2 position) => Position = position;

	internal void SetTarget(Vector2 target) => SetMoveTarget(target);

	internal void Stun(float duration, long damage, Caster caster, int casterId) => ApplyBurn(duration, damage, caster, casterId);

	internal void Pull(Vector2 direction, float duration) => ApplyKnockback(direction, duration);

	internal AnimatedSprite Definition() => Controller;

	/// <summary>
	/// Height the body is lifted above the ground, set by effects that toss the enemy (chain
	/// lightning arcs) and read by the 3D renderer.
	/// </summary>
	internal float Elevation;

	internal void ApplyStats(long health, int speed, long damage, long lastHitTick) => SetBaseStats(health, speed, damage, lastHitTick);

	internal void SetLoreKey(LoreKey status) => SetElementStatus(status);

	internal void Transform(int tier, SpecialType specialType, ElementType primary, ElementType secondary) => Initialize(tier, specialType, primary, secondary);

	internal int Hits { get => chargeHits; set => chargeHits = value; }
}
