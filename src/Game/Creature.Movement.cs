/*
 * Drives a creature's movement each frame. UpdateTarget counts down the delay, stun and empower
 * timers, then picks something to approach: the tracked target centre, the nearest unfinished
 * ability, the hero or battle heroes, or, in endless mode, whatever ChooseTarget picks. It then
 * calls MoveTowardTarget. RetargetCreature and ChaseCreature are a separate loop: they find the
 * nearest hostile creature through the spawner's spatial grid or its full list, then steer toward
 * it, adding a push from ComputeSeparation. When the world is ready, a blocked move turns into an
 * arc jump: BeginJump or PlaceOnFreeTile set the start, end, duration and height, and AdvanceJump
 * eases Position along that arc. Whenever a chase ends, the waypoints list, pathStep and Delay are
 * reset together.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Gameplay;
using Gameplay.Ui;

namespace Game;

public partial class Creature
{
	/// <summary>
	/// Frame seconds come from ba, hazard zones from bb and the map from bc. While HasLevel() is
	/// true, the method clears aggro and does nothing else.
	/// </summary>
	private void UpdateTarget(GameTime ba, List<DamageZone> bb, DungeonMap bc)
	{
		if (MainGame.Instance().HasLevel())
		{
			IsAggro = false;
			Ability = null;
			return;
		}

		// For unowned creatures in a ready world that cannot empower, the stun is raised to at
		// least one second every frame. At normal frame times this keeps ambientLockRemain true,
		// so they search with an unlimited radius below.
		if (OwnerId < 0 && MainGame.Instance().IsWorldReady() && !CanEmpowerAttack)
		{
			StunTimer = Math.Max(StunTimer, 1f);
		}

		// Each timer counts down only while it is positive, so it can end a frame slightly below
		// zero.
		float num = (float)ba.ElapsedGameTime.TotalSeconds;
		if (Delay > 0f)
		{
			Delay -= num;
		}
		if (StunTimer > 0f)
		{
			StunTimer -= num;
		}
		if (EmpowerCooldown > 0f)
		{
			EmpowerCooldown -= num;
		}

		// IsAggro and Ability are cleared every frame and must be earned again below. wasTargeting
		// carries the previous frame's state: it widens the search radius from 500 to 650 and
		// decides whether losing the target resets the path.
		bool wasTargeting = IsAggro;
		IsAggro = false;
		Ability = null;

		// An empowered creature with tracking enabled locks onto TargetCenter and skips every
		// later rule.
		if (CanEmpowerAttack && MainGame.Instance().IsTrackingEnabled())
		{
			Vector2? playerPos = MainGame.Instance().TargetCenter();
			if (playerPos.HasValue)
			{
				IsAggro = true;
				Anchor = playerPos.GetValueOrDefault();
				IsDormant = false;
				Ability = null;
				MoveTowardTarget(ba, bc);
				return;
			}
		}

		bool ambientLockRemain = StunTimer > 0f;
		// While IsEngaged, which RetargetCreature sets when chasing another creature, and not
		// stunned, this method yields. The path is cleared only on the frame targeting is lost.
		if (IsEngaged && !ambientLockRemain)
		{
			if (wasTargeting)
			{
				waypoints.Clear();
				pathStep = 0;
				Delay = 0f;
			}
			return;
		}

		if (MainGame.Instance().IsEndlessMode())
		{
			ChooseTarget(ba, bc, wasTargeting, num);
			return;
		}

		if (OwnerId >= 0)
		{
			AbilityInstance nearest = null;
			// num2 shrinks to each closer hit, so the loop ends holding the closest unfinished
			// ability inside the radius.
			float num2 = wasTargeting ? 650f : 500f;

			foreach (AbilityInstance item2 in MainGame.Instance().Abilities)
			{
				if (!item2.IsFinished())
				{
					float num3 = Vector2.Distance(Position, item2.Position);
					if (num3 < num2)
					{
						num2 = num3;
						nearest = item2;
					}
				}
			}
			if (nearest == null)
			{
				if (wasTargeting)
				{
					waypoints.Clear();
					pathStep = 0;
					Delay = 0f;
				}
				return;
			}
			IsAggro = true;
			Anchor = nearest.Position;
			IsDormant = false;
			SlotIndex = nearest.GetOwnerSlot();
			Ability = nearest;
			// A fresh acquisition arms the 1.5 s Delay. A chase already in progress keeps its
			// remaining Delay.
			if (!wasTargeting)
			{
				Delay = 1.5f;
			}
			MoveTowardTarget(ba, bc);
		}
		else
		{
			// Stunned unowned creatures take float.MaxValue, so any eligible hero counts however
			// far away it is.
			float atkDist = ambientLockRemain ? float.MaxValue : (wasTargeting ? 650f : 500f);
			MainGame t = MainGame.Instance();
			// The hero counts only while alive and not IsActive(). It marks IsDormant, which makes
			// MoveTowardTarget pass -1 as the reachability slot. A battle hero replaces it only
			// when strictly closer.
			if (t.Hero != null && !t.Hero.IsDead() && !t.Hero.IsActive())
			{
				float num4 = Vector2.Distance(Position, t.Hero.Position);
				if (num4 < atkDist)
				{
					atkDist = num4;
					IsAggro = true;
					Anchor = t.Hero.Position;
					IsDormant = true;
				}
			}
			if (t.ActiveBattle != null && t.ActiveBattle.IsRunning)
			{
				foreach (KeyValuePair<int, Hero2> h2 in t.ActiveBattle.GetHeroes())
				{
					Hero2 value = h2.Value;
					if (!value.isDead && !value.IsChanneling())
					{
						float num5 = Vector2.Distance(Position, value.Position);
						if (num5 < atkDist)
						{
							atkDist = num5;
							IsAggro = true;
							Anchor = value.Position;
							IsDormant = false;
							SlotIndex = h2.Key;
						}
					}
				}
			}

			if (!IsAggro)
			{
				if (wasTargeting)
				{
					waypoints.Clear();
					pathStep = 0;
					Delay = 0f;
				}
				return;
			}
			// While already targeting, a hazard must lie within 70% of the target distance to
			// count. For example, a target 400 away lets zones whose centre, Origin plus
			// (150,150), is within 280 cancel the chase.
			float num6 = (wasTargeting ? (atkDist * 0.7f) : atkDist);
			bool flag2 = false;
			if (!ambientLockRemain)
			{
				foreach (DamageZone item in bb)
				{
					if (item.GetRemaining() > 0 && IsValidTarget(item) && !item.Status.IsSuppressed && Vector2.Distance(Position, item.Origin + new Vector2(150f, 150f)) < num6)
					{
						flag2 = true;
						break;
					}
				}
			}
			if (flag2)
			{
				// A qualifying zone drops aggro on a fresh acquisition or once Delay has run out.
				// During Delay, an existing chase ignores zones.
				if (!wasTargeting || Delay <= 0f)
				{
					IsAggro = false;
					if (wasTargeting)
					{
						waypoints.Clear();
						pathStep = 0;
						Delay = 0f;
					}
					return;
				}
			}
			if (!wasTargeting)
			{
				Delay = 1.5f;
			}
			// While EmpowerCooldown runs, movement aims at ImpactPoint, but IsAggro and SlotIndex
			// still describe the chosen target.
			if (EmpowerCooldown > 0f) Anchor = ImpactPoint;
			MoveTowardTarget(ba, bc);
		}
	}

	/// <summary>
	/// Endless-mode targeting. Parameter bc is the previous targeting state and bd is the frame
	/// seconds. A creature with HomeAreaId &gt;= 0 is leashed to Hover through item.IsRelevant.
	/// </summary>
	private void ChooseTarget(GameTime ba, DungeonMap bb, bool bc, float bd)
	{
		MoveContext item = default(MoveContext); item.Self = this;
		MainGame t = MainGame.Instance();
		item.IsRelevant = HomeAreaId >= 0;
		item.ElementKey = MainGame.GetOwnerSlot(OwnerId);

		float num = (bc ? 650f : 500f);
		if (item.IsRelevant)
		{
			float num2 = Vector2.Distance(Position, Hover);
			// The leash flips to IsBlocked beyond 1500 units from Hover and clears only within one
			// tile of Hover. While it is set, the search radius is 0 and no target can be taken.
			if (num2 > 1500f) IsBlocked = true;
			else if (IsBlocked && num2 <= bb.TileSize()) IsBlocked = false;
			// For the first 4 s after Duration, the radius is 1500. After that it is 560, or 760
			// when already targeting.
			num = t.Elapsed().TotalSeconds - Duration < 4.0 ? 1500f : bc ? 760f : 560f;
			if (IsBlocked) num = 0f;
		}
		float num3 = num;
		bool flag = false;
		Vector2 vector = Vector2.Zero;
		bool flag2 = false;
		int num4 = -1;

		// The hero is aimed at through AnchorPosition and must pass CanTarget for the player's
		// slot and IsInRange. flag2 records that the hero won, which later sets IsDormant.
		if (num > 0f && t.Hero != null && !t.Hero.IsDead() && !t.Hero.IsActive() && t.Player != null && CanTarget(t.Player.GetSlotIndex(), ref item) && IsInRange(t.Hero.AnchorPosition(), ref item))
		{
			Vector2 vector2 = t.Hero.AnchorPosition();
			float num5 = Vector2.Distance(Position, vector2);
			if (num5 < num3)
			{
				num3 = num5;
				flag = true;
				vector = vector2;
				flag2 = true;
			}
		}
		if (num > 0f && t.ActiveBattle != null && t.ActiveBattle.IsRunning)
		{
			foreach (KeyValuePair<int, Hero2> item2 in t.ActiveBattle.GetHeroes())
			{
				Hero2 value = item2.Value;
				if (value != null && !value.isDead && !value.IsChanneling() && CanTarget(item2.Key, ref item))
				{
					// Battle heroes are aimed at their position plus a class offset. A later hero
					// wins only when strictly closer, so ties keep the earlier one.
					Vector2 vector3 = value.Position + Hero.ClassOffset(value.GetHeroClass());
					if (IsInRange(vector3, ref item))
					{
						float num6 = Vector2.Distance(Position, vector3);
						if (num6 < num3)
						{
							num3 = num6;
							flag = true;
							vector = vector3;
							flag2 = false;
							num4 = item2.Key;
						}
					}
				}
			}
		}

		if (!flag)
		{
			if (bc)
			{
				waypoints.Clear();
				pathStep = 0;
				Delay = 0f;
			}
			if (item.IsRelevant)
			{
				// With nothing to chase, a leashed creature with no FocusPoint heads back to Hover
				// once more than about 1.3 tiles away, since the squared distance is compared with
				// 1.7 tile².
				if (!FocusPoint.HasValue && Vector2.DistanceSquared(Position, Hover) > (float)bb.TileSize() * (float)bb.TileSize() * 1.7f)
				{
					SetFocusPoint(Hover);
				}
				// After 4 s it regenerates 12% of MaxHealth per second into Reach and applies only
				// whole units, keeping the fraction. For example, MaxHealth 50 at 0.1 s frames
				// adds 0.6 per frame: the second frame reaches 1.2, heals 1 and keeps 0.2.
				if (GetHealth() < MaxHealth && t.Elapsed().TotalSeconds - Duration >= 4.0)
				{
					Reach += (float)MaxHealth * 0.12f * bd;
					long num7 = (long)Reach;
					if (num7 > 0)
					{
						Reach -= num7;
						SetHealth(Math.Min(MaxHealth, GetHealth() + num7));
					}
				}
			}
		}
		else
		{
			IsAggro = true;
			Anchor = vector;
			IsDormant = flag2;
			if (!flag2)
			{
				SlotIndex = num4;
			}
			Ability = null;
			if (item.IsRelevant)
			{
				FocusPoint = null;
			}
			if (!bc)
			{
				Delay = 1.5f;
			}
			MoveTowardTarget(ba, bb);
		}
	}

	public bool IsJumping()
	{
		return ChannelTimer > 0f;
	}

	/// <summary>
	/// The arc height is sin(progress·π)·Drone, so it is 0 at both ends and equals Drone at the
	/// midpoint. For example, Glimmer 0.5 with ChannelTimer 0.25 gives progress 0.5 and the full
	/// Drone.
	/// </summary>
	private float JumpArcOffset()
	{
		if (!(ChannelTimer > 0f) || !(Glimmer > 0f))
		{
			return 0f;
		}
		return MathF.Sin((1f - ChannelTimer / Glimmer) * (float)Math.PI) * Drone;
	}

	/// <summary>
	/// The X cell is checked against Rows() and the Y cell against Columns(). Off-map cells are not
	/// walkable. A nonzero tile passes only if IsRestrictedAt, and the cell must also have no
	/// content.
	/// </summary>
	private static bool IsWalkable(DungeonMap ba, Vector2 bb)
	{
		int num = ba.TileSize();
		int num2 = (int)(bb.X / (float)num);
		int num3 = (int)(bb.Y / (float)num);
		if (num2 < 0 || num3 < 0 || num2 >= ba.Rows() || num3 >= ba.Columns())
		{
			return false;
		}
		if (ba.Tiles[num2, num3] != 0 && !ba.IsRestrictedAt(num2, num3))
		{
			return false;
		}
		return !ba.HasContent(new Point(num2, num3));
	}

	private bool TryLeapOverObstacle(DungeonMap ba, Vector2 bb, float bc)
	{
		// BuffTimer, set to 0.8 by BeginJump, blocks a new leap right after one. A zero direction
		// never leaps.
		if (BuffTimer > 0f || bb == Vector2.Zero)
		{
			return false;
		}
		int num = ba.TileSize();
		// If the points 0.3 and 0.6 tiles ahead are both walkable, the path is clear and no leap
		// is needed.
		if (IsWalkable(ba, Position + bb * ((float)num * 0.3f)) && IsWalkable(ba, Position + bb * ((float)num * 0.6f)))
		{
			return false;
		}
		float num2 = Math.Min(bc, (float)num * 16f);
		Vector2 ba2 = Vector2.Zero;
		bool flag = false;
		// Samples the direction bb every half tile, from one tile out to min(bc, 16 tiles). Each
		// walkable sample snaps to its tile centre, which must lie at least 0.75 tile forward
		// along bb.
		for (float num3 = (float)num * 1f; num3 <= num2; num3 += (float)num * 0.5f)
		{
			Vector2 vector = Position + bb * num3;
			if (!IsWalkable(ba, vector))
			{
				continue;
			}
			Point point = new Point((int)(vector.X / num), (int)(vector.Y / num));
			Vector2 vector2 = new Vector2((float)point.X * (float)num + (float)num / 2f, (float)point.Y * (float)num + (float)num / 2f);
			if (!(Vector2.Dot(vector2 - Position, bb) < (float)num * 0.75f))
			{
				// A landing more than a tile short of the target that faces a blocked tile 0.6
				// tile beyond it is kept only as the first fallback. Any other landing is taken at
				// once. For example, with 32-unit tiles and a target 300 away, a spot at 64 with a
				// wall ahead is kept, and open floor at 96 wins.
				if (num3 + (float)num < bc && !IsWalkable(ba, vector2 + bb * ((float)num * 0.6f)))
				{
					if (!flag)
					{
						ba2 = vector2;
						flag = true;
					}
				}
				else
				{
					BeginJump(vector2);
					return true;
				}
			}
		}
		if (flag)
		{
			BeginJump(ba2);
			return true;
		}
		return false;
	}

	private void BeginJump(Vector2 m)
	{
		Gust = Position;
		Waypoint = m;
		// Gust is the start and Waypoint the end. Duration is distance/2200 clamped to 0.3–1 s,
		// and height is 22% of distance clamped to 80–300. For example, 1100 units gives 0.5 s and
		// 242 height.
		float length = Math.Max(1f, Vector2.Distance(Gust, Waypoint));
		Glimmer = MathHelper.Clamp(length / 2200f, 0.3f, 1f);
		ChannelTimer = Glimmer;
		Drone = MathHelper.Clamp(length * 0.22f, 80f, 300f);
		BuffTimer = 0.8f;
		MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(Position, 5, new Color(255, 200, 120), 0.7f);
	}

	/// <summary>
	/// Uses the same forward sampling as TryLeapOverObstacle, but with no 16-tile cap and no
	/// look-ahead. It returns the first qualifying tile centre.
	/// </summary>
	private bool FindClearPoint(DungeonMap ba, Vector2 bb, float bc, out Vector2 bd)
	{
		int num = ba.TileSize();
		for (float num2 = (float)num * 1f; num2 <= bc; num2 += (float)num * 0.5f)
		{
			Vector2 vector = Position + bb * num2;
			if (!IsWalkable(ba, vector))
			{
				continue;
			}
			Point point = new Point((int)(vector.X / num), (int)(vector.Y / num));
			Vector2 vector2 = new Vector2((float)point.X * (float)num + (float)num / 2f, (float)point.Y * (float)num + (float)num / 2f);
			if (!(Vector2.Dot(vector2 - Position, bb) < (float)num * 0.75f))
			{
				bd = vector2;
				return true;
			}
		}
		bd = default(Vector2);
		return false;
	}

	private void AdvanceJump(float ba)
	{
		ChannelTimer -= ba;
		// Progress is eased with smoothstep 3t²−2t³, so the creature leaves and lands slowly; t
		// 0.25 moves it 15.6% of the way. A zero Glimmer finishes immediately.
		float num = ((Glimmer <= 0f) ? 1f : MathHelper.Clamp(1f - ChannelTimer / Glimmer, 0f, 1f));
		float amount = num * num * (3f - 2f * num);
		Position = Vector2.Lerp(Gust, Waypoint, amount);
		// On finishing, it snaps exactly to Waypoint so easing error cannot leave it short, then
		// spawns landing effects.
		if (ChannelTimer <= 0f)
		{
			ChannelTimer = 0f;
			Position = Waypoint;
			ParticleSystem particleSystem = MainGame.Instance().Particles();
			particleSystem?.SpawnExplosionParticles(Position, 8, new Color(140, 110, 90), 0.8f);
			particleSystem?.SpawnShockwaveRing(Position, 160f, new Color(200, 180, 150), 0.3f, 6f);
		}
	}

	private void MoveTowardTarget(GameTime ba, DungeonMap bb)
	{
		if (CooldownTimer > 0f)
		{
			return;
		}
		waypoints.Clear();
		pathStep = 0;
		// Clearing the path happens before this check, so even during a jump or dash the old
		// waypoints are dropped.
		if (!(ChannelTimer <= 0f) || !(DashTimer <= 0f))
		{
			return;
		}
		float num = Vector2.Distance(Position, Anchor);
		// The stopping radius is lat plus 70, or 85% of SlowFactor plus 70 when IsHidden2 with a
		// positive SlowFactor. Inside it the creature does not step, but homing still runs.
		float num2 = ((IsHidden2() && SlowFactor() > 0f) ? (SlowFactor() * 0.85f) : lat) + 70f;
		if (!(num <= num2))
		{
			Vector2 vector;
			// It heads straight at Anchor when within 1.2 tiles or the world is ready. Otherwise
			// it uses the reachable tile centre for the slot, -1 for dormant targets, falling back
			// to Anchor if none is found.
			if (num <= bb.TileSize() * 1.2f || MainGame.Instance().IsWorldReady() || !TileReachability.TryGetReachableCenter(IsDormant ? (-1) : SlotIndex, Anchor, Position, bb, out vector))
			{
				vector = Anchor;
			}
			Vector2 vector2 = vector - Position;
			if (vector2 != Vector2.Zero)
			{
				vector2.Normalize();
			}
			float num3 = (float)MoveSpeed * SpeedFactor() * (float)ba.ElapsedGameTime.TotalSeconds;
			if (MainGame.Instance().IsWorldReady())
			{
				if (TryLeapOverObstacle(bb, vector2, num))
				{
					return;
				}
			}
			// The step is capped so the creature halts 0.9·num2 from Anchor. For example, at
			// distance 200 with num2 100 the step is at most 110.
			Position += vector2 * MathF.Min(num3, num - num2 * 0.9f);
		}
		if (MainGame.Instance().IsWorldReady())
		{
			UpdateHoming((float)ba.ElapsedGameTime.TotalSeconds, bb);
		}
	}

	private void RetargetCreature(GameTime ba, DungeonMap bb)
	{
		float num = (float)ba.ElapsedGameTime.TotalSeconds;
		if (Momentum > 0f)
		{
			Momentum -= num;
		}
		// IsEngaged and Leader are rebuilt every frame. A stun ends any chase, and on the frame
		// engagement is lost the creature is marked IsStuck with Bounce reset to MoveInterval.
		bool wasAttracting = IsEngaged;
		IsEngaged = false;
		Leader = null;
		if (StunTimer > 0f)
		{
			if (wasAttracting)
			{
				waypoints.Clear();
				pathStep = 0;
				Momentum = 0f;
				IsStuck = true;
				Bounce = MoveInterval;
			}
			return;
		}
		EnemySpawner t = MainGame.Instance().Enemies;
		if (t == null)
		{
			return;
		}
		// The radius is 800, or 1000 when already engaged, compared as squared distances. The grid
		// scan breaks distance ties by the lower CellY, while the list scan keeps the first found.
		float num2 = (wasAttracting ? 1000f : 800f);
		Creature g2 = null;
		float num3 = num2 * num2;
		float num4 = float.MaxValue;
		int num5 = int.MaxValue;

		if (!t.HasSpatialGrid())
		{
			foreach (Creature slimeOther in t.All())
			{
				if (IsHostileTo(slimeOther))
				{
					float num6 = Vector2.DistanceSquared(Position, slimeOther.Position);
					if (!(num6 >= num3) && num6 < num4)
					{
						num4 = num6;
						g2 = slimeOther;
					}
				}
			}
		}
		else
		{
			int num7 = EnemySpawner.CellRadius(num2);
			int num8 = t.CellX(Position.X);
			int num9 = t.CellY(Position.Y);
			for (int num10 = num8 - num7; num10 <= num8 + num7; num10++)
			{
				for (int num11 = num9 - num7; num11 <= num9 + num7; num11++)
				{
					int num12 = t.FirstInCell(num10, num11);
					while (num12 >= 0)
					{
						Creature g3 = t.Get(num12);
						if (IsHostileTo(g3))
						{
							float num13 = Vector2.DistanceSquared(Position, g3.Position);
							if (!(num13 >= num3))
							{
								int num14 = g3.CellY;
								if (num13 < num4 || (num13 == num4 && num14 < num5))
								{
									num4 = num13;
									num5 = num14;
									g2 = g3;
								}
							}
						}
						num12 = t.NextInCell(num12);
					}
				}
			}
		}
		if (g2 == null)
		{
			if (wasAttracting)
			{
				waypoints.Clear();
				pathStep = 0;
				Momentum = 0f;
				IsStuck = true;
				Bounce = MoveInterval;
				SpawnTimer = 0f;
			}
			return;
		}
		IsEngaged = true;
		Leader = g2;
		if (!wasAttracting)
		{
			// A new chase arms one second of Momentum.
			Momentum = 1f;
		}
		ChaseCreature(ba, g2, bb);
	}

	private void ChaseCreature(GameTime ba, Creature bb, DungeonMap bc)
	{
		if (ChannelTimer > 0f)
		{
			return;
		}
		waypoints.Clear();
		pathStep = 0;
		bool flag = IsHidden2() && SlowFactor() > 0f;
		// num is the engage range: SlowFactor when hidden, otherwise lat plus half the larger body
		// side. num2 is the gap kept from the target, 85% or 90% of that.
		float num = (flag ? SlowFactor() : (lat + (float)Math.Max(BodyWidth, BodyHeight) * 0.5f));
		float num2 = (flag ? (SlowFactor() * 0.85f) : (num * 0.9f));
		float num3 = Vector2.Distance(Position, bb.Position);
		float num4 = (float)MoveSpeed * SpeedFactor() * (float)ba.ElapsedGameTime.TotalSeconds;
		Vector2 vector = ComputeSeparation(bb);
		if (num3 > num)
		{
			Vector2 vector2 = bb.Position - Position;
			if (vector2 != Vector2.Zero)
			{
				vector2.Normalize();
			}
			// The heading blends the direction to the target with 0.75 of the separation push,
			// then renormalises. If the two cancel out, the plain direction is used.
			Vector2 vector3 = vector2 + vector * 0.75f;
			if (vector3 == Vector2.Zero)
			{
				vector3 = vector2;
			}
			else
			{
				vector3.Normalize();
			}
			float num5 = MathF.Min(num4, num3 - num2);
			// IsBlockedAt returns true for steps onto open tiles. If the blended step fails, it
			// tries the pure direction, then X-only, then Y-only slides, and otherwise stands
			// still.
			if (!IsBlockedAt(bc, Position + vector3 * num5))
			{
				Vector2 vector4 = new Vector2(vector2.X, 0f);
				Vector2 vector5 = new Vector2(0f, vector2.Y);
				if (IsBlockedAt(bc, Position + vector2 * num5))
				{
					vector3 = vector2;
				}
				else if (vector4 != Vector2.Zero && IsBlockedAt(bc, Position + vector4 * num5))
				{
					vector3 = vector4;
				}
				else if (vector5 != Vector2.Zero && IsBlockedAt(bc, Position + vector5 * num5))
				{
					vector3 = vector5;
				}
				else
				{
					num5 = 0f;
				}
			}
			Position += vector3 * num5;
			if (HasSprite())
			{
				// With camera projection on, facing uses the screen-space offset to the target
				// rather than the move vector.
				Vector2 vector6 = (Camera.UseProjection ? (Camera.Project(bb.Position.X, bb.Position.Y) - Camera.Project(Position.X, Position.Y)) : vector3);
				Controller.UpdateDirection(vector6);
			}
		}
		else if (vector.LengthSquared() > 0.0025000002f)
		{
			float num6 = vector.Length();
			Vector2 value = vector / num6 * num4 * MathF.Min(1f, num6);
			Vector2 vector7 = Position + value;
			Vector2 vector8 = vector7 - bb.Position;
			float num7 = vector8.Length();
			if (num7 > num)
			{
				vector7 = bb.Position + vector8 * (num / num7);
			}
			if (!IsBlockedAt(bc, vector7))
			{
				Vector2 bb2 = new Vector2(vector7.X, Position.Y);
				Vector2 bb3 = new Vector2(Position.X, vector7.Y);
				if (IsBlockedAt(bc, bb2))
				{
					vector7 = bb2;
				}
				else if (IsBlockedAt(bc, bb3))
				{
					vector7 = bb3;
				}
				else
				{
					vector7 = Position;
				}
			}
			if (vector7 != Position)
			{
				Vector2 vector9 = vector7 - Position;
				Position = vector7;
				if (HasSprite())
				{
					Vector2 bb4 = (Camera.UseProjection ? (Camera.Project(bb.Position.X, bb.Position.Y) - Camera.Project(Position.X, Position.Y)) : vector9);
					Controller.UpdateDirection(bb4);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing when the current tile is open or a jump is underway.
	/// </summary>
	private void PlaceOnFreeTile(DungeonMap ba)
	{
		NearestSearch item = default;
		item.Map = ba;
		item.Nearest = this;
		int num = (int)(Position.X / item.Map.TileSize());
		int num2 = (int)(Position.Y / item.Map.TileSize());
		if (num >= 0 && num2 >= 0 && num < item.Map.Rows() && num2 < item.Map.Columns() && item.Map.IsOpen(num, num2))
		{
			return;
		}
		if (IsJumping())
		{
			return;
		}
		if (MainGame.Instance().IsWorldReady())
		{
			Vector2 target = default(Vector2);
			Vector2 toAnchor = IsAggro ? Anchor - Position : Vector2.Zero;
			float length = toAnchor.Length();
			// Aggro creatures jump toward Anchor, with a range of distance plus one tile capped at
			// 16 tiles. Failing that, or without aggro, they jump to the nearest open tile within
			// 12. Timing matches BeginJump but uses floors of 0.25 s and 70 height and spawns no
			// particles.
			if (!(length > 0.001f) || !FindClearPoint(item.Map, toAnchor / length, Math.Min(length + item.Map.TileSize(), item.Map.TileSize() * 16f), out target))
			{
				Point cell = new Point(Math.Clamp(num, 0, item.Map.Rows() - 1), Math.Clamp(num2, 0, item.Map.Columns() - 1));
				Point open = item.Map.FindNearestOpenTile(cell, 12);
				target = new Vector2((float)open.X * item.Map.TileSize() + (float)item.Map.TileSize() / 2f, (float)open.Y * item.Map.TileSize() + (float)item.Map.TileSize() / 2f);
			}
			Gust = Position;
			Waypoint = target;
			float distance = Math.Max(1f, Vector2.Distance(Gust, Waypoint));
			Glimmer = MathHelper.Clamp(distance / 2200f, 0.25f, 1f);
			ChannelTimer = Glimmer;
			Drone = MathHelper.Clamp(distance * 0.22f, 70f, 300f);
			BuffTimer = 0.8f;
			return;
		}
		// Otherwise the creature teleports. TryNearest collects candidates from the 5×5 cells
		// around it, or from all creatures without a grid. Sibling is preferred and sets IsBumping
		// unless stunned or fixed, then Second, then the nearest open tile centre.
		EnemySpawner t = MainGame.Instance().Enemies;
		item.Second = null;
		item.Sibling = null;
		item.NearestDistance = float.MaxValue;
		item.SecondDistance = float.MaxValue;
		if (t != null && t.HasSpatialGrid())
		{
			int num3 = t.CellX(Position.X);
			int num4 = t.CellY(Position.Y);
			for (int i = num3 - 2; i <= num3 + 2; i++)
			{
				for (int j = num4 - 2; j <= num4 + 2; j++)
				{
					int num5 = t.FirstInCell(i, j);
					while (num5 >= 0)
					{
						TryNearest(t.Get(num5), ref item);
						num5 = t.NextInCell(num5);
					}
				}
			}
		}
		else if (t != null)
		{
			foreach (Creature other in t.All())
			{
				TryNearest(other, ref item);
			}
		}
		if (item.Sibling != null)
		{
			Position = item.Sibling.Position;
			if (!IsStunned() && !IsFixed)
			{
				IsBumping = true;
			}
		}
		else if (item.Second != null)
		{
			Position = item.Second.Position;
		}
		else
		{
			Point cell = new Point(Math.Clamp(num, 0, item.Map.Rows() - 1), Math.Clamp(num2, 0, item.Map.Columns() - 1));
			Point point = item.Map.FindNearestOpenTile(cell, 12);
			Position = new Vector2((float)point.X * item.Map.TileSize() + (float)item.Map.TileSize() / 2f, (float)point.Y * item.Map.TileSize() + (float)item.Map.TileSize() / 2f);
		}
		// Every teleport outcome resets the path and the stuck state.
		waypoints.Clear();
		pathStep = 0;
		IsStuck = true;
		Bounce = MoveInterval;
		SpawnTimer = 0f;
	}

	/// <summary>
	/// Returns false off-map and true for an open tile. For a closed tile it returns true only when
	/// the creature's own tile is not open, which lets a creature already inside a closed tile move
	/// anywhere on the map.
	/// </summary>
	private bool IsBlockedAt(DungeonMap ba, Vector2 bb)
	{
		int num = (int)(bb.X / ba.TileSize());
		int num2 = (int)(bb.Y / ba.TileSize());
		if (num < 0 || num2 < 0 || num >= ba.Rows() || num2 >= ba.Columns())
		{
			return false;
		}
		if (ba.IsOpen(num, num2))
		{
			return true;
		}
		int num3 = (int)(Position.X / ba.TileSize());
		int num4 = (int)(Position.Y / ba.TileSize());
		return !(num3 >= 0 && num4 >= 0 && num3 < ba.Rows() && num4 < ba.Columns() && ba.IsOpen(num3, num4));
	}

	private Vector2 ComputeSeparation(Creature ba)
	{
		AvoidanceContext item = default(AvoidanceContext);
		item.Source = this;
		item.Other = ba;
		EnemySpawner t = MainGame.Instance().Enemies;
		if (t == null)
		{
			return Vector2.Zero;
		}
		// The radius is half the larger body side. PushApart accumulates into item.Push for every
		// creature in range, and the grid scan covers CellRadius(400).
		item.Radius = Math.Max(BodyWidth, BodyHeight) * 0.5f;
		item.Push = Vector2.Zero;
		if (!t.HasSpatialGrid())
		{
			foreach (Creature other in t.All())
			{
				PushApart(other, ref item);
			}
		}
		else
		{
			int num = EnemySpawner.CellRadius(400f);
			int num2 = t.CellX(Position.X);
			int num3 = t.CellY(Position.Y);
			for (int i = num2 - num; i <= num2 + num; i++)
			{
				for (int j = num3 - num; j <= num3 + num; j++)
				{
					int num4 = t.FirstInCell(i, j);
					while (num4 >= 0)
					{
						PushApart(t.Get(num4), ref item);
						num4 = t.NextInCell(num4);
					}
				}
			}
		}
		return item.Push;
	}

	internal bool CanBeTargeted()
	{
		// A stun disqualifies a creature only when its PrimaryElement is not None. Unowned
		// creatures qualify only with a boss id.
		if (HasHealth() && !IsPlaced() && !IsDisabled && (PrimaryElement() == ElementType.None || !IsStunned()))
		{
			if (OwnerId < 0)
			{
				return BossTrigger.IsBossId(OwnerId);
			}
			return true;
		}
		return false;
	}

	internal void Draw(SpriteBatch ba, Effect bb)
	{
		if (Camera.HideEntities)
		{
			return;
		}
		DungeonMap t = MainGame.Instance().tileMap;
		Point point = new Point((int)(Position.X / (float)t.TileSize()), (int)(Position.Y / (float)t.TileSize()));
		if (point.X < 0 || point.Y < 0 || point.X >= t.Rows() || point.Y >= t.Columns())
		{
			return;
		}
		// Outside battles, creatures on tiles not marked Visible are not drawn.
		if (MainGame.Instance().ActiveBattle == null && t.Tiles2[point.X, point.Y] != Tile.Visible)
		{
			return;
		}
		LoadShader(bb);
		ParamTint?.SetValue((float)MainGame.Instance().Elapsed().TotalSeconds);
		float num = 0.85f;
		Color color = ((OwnerId >= 0) ? TeamPalette.GetColor(this) : (BossTrigger.IsBossId(OwnerId) ? LightningColor : AuraColor));
		// Shaking blends the colour toward a brightened AuraColor and raises the time value from
		// 0.85 up to 3.4 at full strength.
		if (IsShaking())
		{
			float num2 = ShakeStrength();
			color = Color.Lerp(color, Color.Lerp(AuraColor, Color.White, 0.35f), num2);
			num += 2.55f * num2;
		}
		ParamTime?.SetValue(num);
		ParamGlow?.SetValue(0f);
		ParamScale?.SetValue(1f);
		ParamOffset?.SetValue(color.ToVector4());
		Vector2 value = (HasSprite() ? Controller.FrameSize() : new Vector2(Animator.FrameWidth(), Animator.FrameHeight()));
		ParamAlpha?.SetValue(value);
		// All parameters must be set before Apply, which commits them for the following draw.
		shaderPass.Apply();
		Vector2 vector = (Camera.UseProjection ? Camera.Project(Position.X, Position.Y) : Position);
		float num3 = PulseScale();
		if (HasSprite())
		{
			// The size is the larger body side × 1.1 × stack bonus × pulse; the sprite path also
			// multiplies by the controller scale.
			Controller.Draw(ba, vector, (float)Math.Max(BodyWidth, BodyHeight) * Controller.Scale() * 1.1f * GetStackBonus() * num3, Color.White, 1f);
			return;
		}
		Animator.Draw(ba, vector, false, (float)Math.Max(BodyWidth, BodyHeight) * 1.1f * GetStackBonus() * num3, Color.White, 1f);
	}
}
