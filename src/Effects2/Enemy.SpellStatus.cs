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

	internal void SetPosition(Vector2 position) => Position = position;

	/// <summary>
	/// Height the body is lifted above the ground, set by effects that toss the enemy (chain
	/// lightning arcs) and read by the 3D renderer.
	/// </summary>
	internal float Elevation;

	internal int Hits { get => chargeHits; set => chargeHits = value; }
}
