/*
 * Drives an enemy's per-frame behaviour: choosing what to pursue, moving towards it, leaping over
 * tiles, getting out of blocked cells, and drawing it with a shader. UpdateAI picks a goal (the
 * cursor, a hero, the player or a dialog hero) and hands it to SeekGoal. SeekGoal either walks
 * towards the goal, using PathFinder for the next step, or starts a dash through TryLeapAcross and
 * StartDash. RetargetNearest instead picks the nearest opposing enemy and hands it to ChaseTarget,
 * which mixes in ComputeSeparation. Dash state (DashStart, DashEnd, DashTimer, DashDuration,
 * DashArcHeight) is shared: StartDash and ResolveOverlap fill it, AdvanceDash consumes it, and
 * SeekGoal and ChaseTarget do nothing while DashTimer is positive.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra.Graphics2D.UI;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace Effects2;

public partial class Enemy
{
	/// <summary>
	/// Goal fields are rebuilt on every call: HasGoal and GoalTarget are cleared, then set again
	/// only if a target is found this frame. hadGoal keeps last frame's result, which widens search
	/// ranges once engaged. Trail, pathIndex and RepathTimer are reset only on the frame a goal is
	/// lost.
	/// </summary>
	private void UpdateAI(GameTime gameTime, List<Creature> creatures, global::Core.TileMap map)
	{
		// With a board present the goal is dropped and nothing else runs, so none of the timers
		// below count down.
		if (global::Core.GameSession.GetInstance().HasBoard())
		{
			HasGoal = false;
			GoalTarget = null;
		}
		else
		{
			// Max with 1 followed by the decrement below leaves FreezeTimer just under 1 each
			// frame, so these enemies read as frozen for as long as the condition holds.
			if (Lane < 0 && global::Core.GameSession.GetInstance().HasActiveLayout() && !FollowsCursor)
			{
				FreezeTimer = Math.Max(FreezeTimer, 1f);
			}
			float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Each timer counts down only while positive and may end slightly below zero; every
			// check treats any value of zero or less as expired.
			if (RepathTimer > 0f)
			{
				RepathTimer -= elapsed;
			}
			if (FreezeTimer > 0f)
			{
				FreezeTimer -= elapsed;
			}
			if (Cooldown > 0f)
			{
				Cooldown -= elapsed;
			}
			bool hadGoal = HasGoal;
			HasGoal = false;
			GoalTarget = null;
			// Cursor followers head straight for HoverCenter and return early, skipping every
			// other target; if HoverCenter is null they fall through to the normal search.
			if (FollowsCursor && global::Core.GameSession.GetInstance().IsInventoryOpen)
			{
				Vector2? hover = global::Core.GameSession.GetInstance().HoverCenter;
				if (hover.HasValue)
				{
					Vector2 cursor = hover.GetValueOrDefault();
					HasGoal = true;
					GoalPosition = cursor;
					GoalIsEntity = false;
					GoalTarget = null;
					SeekGoal(gameTime, map);
					return;
				}
			}
			bool frozen = FreezeTimer > 0f;
			// Chasing is set by RetargetNearest; while it holds and the enemy is not frozen, no
			// goal is set here.
			if (IsChasing && !frozen)
			{
				if (hadGoal)
				{
					Trail.Clear();
					pathIndex = 0;
					RepathTimer = 0f;
				}
			}
			else if (Lane >= 0)
			{
				global::Core.Hero nearestHero = null;
				// Hysteresis: a hero 600 units away is picked only if a goal already existed last
				// frame, since a fresh search stops at 500.
				float bestDistance = (hadGoal ? 650f : 500f);
				foreach (global::Core.Hero hero in global::Core.GameSession.GetInstance().Agents)
				{
					if (!hero.IsDead)
					{
						float distance = Vector2.Distance(Position, hero.Position);
						// Strict less-than, so on equal distances the hero found first is kept.
						if (!(distance >= bestDistance))
						{
							bestDistance = distance;
							nearestHero = hero;
						}
					}
				}
				if (nearestHero == null)
				{
					if (hadGoal)
					{
						Trail.Clear();
						pathIndex = 0;
						RepathTimer = 0f;
					}
				}
				else
				{
					HasGoal = true;
					GoalPosition = nearestHero.Position;
					GoalIsEntity = false;
					GoalId = nearestHero.Id;
					GoalTarget = nearestHero;
					// RepathTimer is started only when a goal is newly acquired, so an ongoing
					// pursuit does not restart it.
					if (!hadGoal)
					{
						RepathTimer = 1.5f;
					}
					SeekGoal(gameTime, map);
				}
			}
			else
			{
				// While frozen the range is unlimited, so the nearest living player or dialog hero
				// is taken at any distance. The player is checked first, and dialog heroes replace
				// it only when strictly closer. The player sets GoalIsEntity, which makes SeekGoal
				// pass -1 to PathFinder instead of GoalId.
				float bestDistance = (frozen ? float.MaxValue : (hadGoal ? 650f : 500f));
				global::Core.GameSession session = global::Core.GameSession.GetInstance();
				if (session.player != null && !session.player.IsDead2())
				{
					float playerDistance = Vector2.Distance(Position, session.player.Position);
					if (!(playerDistance >= bestDistance))
					{
						bestDistance = playerDistance;
						HasGoal = true;
						GoalPosition = session.player.Position;
						GoalIsEntity = true;
					}
				}
				// Dialog heroes are considered only on the host side of the active dialog; each
				// one carries its dictionary key as GoalId.
				if (session.ActiveDialog != null && session.ActiveDialog.IsHost)
				{
					foreach (var entry in session.ActiveDialog.GetHeroesById())
					{
						global::Core.HeroActor actor = entry.Value;
						if (!actor.IsDead)
						{
							float actorDistance = Vector2.Distance(Position, actor.Position);
							if (!(actorDistance >= bestDistance))
							{
								bestDistance = actorDistance;
								HasGoal = true;
								GoalPosition = actor.Position;
								GoalIsEntity = false;
								GoalId = entry.Key;
							}
						}
					}
				}
				if (!HasGoal)
				{
					if (hadGoal)
					{
						Trail.Clear();
						pathIndex = 0;
						RepathTimer = 0f;
					}
				}
				else
				{
					// Once engaged, the blocking radius shrinks to 70% of the target distance.
					// Example: with a target 400 units away, the radius is 280 when hadGoal is set
					// and 400 when it is not.
					float blockRange = (hadGoal ? (bestDistance * 0.7f) : bestDistance);
					bool blocked = false;
					if (!frozen)
					{
						foreach (Creature creature in creatures)
						{
							// A creature counts only if it has life left, passes IsValidEnemy, is
							// not disabled, and the point offset by (150, 150) from its position
							// lies inside blockRange. The scan is skipped while frozen.
							if (!(creature.RemainingLife() <= 0) && IsValidEnemy(creature) && !creature.Vitality.IsDisabled && !(Vector2.Distance(Position, creature.Position + new Vector2(150f)) >= blockRange))
							{
								blocked = true;
								break;
							}
						}
					}
					if (blocked)
					{
						// A block drops the goal unless the enemy was already engaged and its
						// RepathTimer is still running. A goal found this frame is dropped at
						// once, but one with 0.5 s left on the timer is kept. Returning here skips
						// SeekGoal.
						if (!hadGoal || !(RepathTimer > 0f))
						{
							HasGoal = false;
							if (hadGoal)
							{
								Trail.Clear();
								pathIndex = 0;
								RepathTimer = 0f;
							}
							return;
						}
					}
					if (!hadGoal)
					{
						RepathTimer = 1.5f;
					}
					// While Cooldown runs, the enemy moves towards FallbackGoal instead of the
					// chosen target.
					if (Cooldown > 0f)
					{
						GoalPosition = FallbackGoal;
					}
					SeekGoal(gameTime, map);
				}
			}
		}
	}

	public bool IsDashing()
	{
		return DashTimer > 0f;
	}

	/// <summary>
	/// The sine of dash progress gives zero height at both ends and DashArcHeight at the midpoint.
	/// Example: duration 0.5 with 0.25 left gives progress 0.5, sin(π/2) = 1, so full height. A
	/// zero duration returns 0, which avoids dividing by zero.
	/// </summary>
	private float DashArcOffset()
	{
		if (!(DashTimer > 0f) || !(DashDuration > 0f))
		{
			return 0f;
		}
		return MathF.Sin((1f - DashTimer / DashDuration) * (float)Math.PI) * DashArcHeight;
	}

	/// <summary>
	/// Returns true only for an in-bounds cell whose grid value is 0, or that is editor-painted,
	/// and that IsOccupied reports as empty. Out-of-bounds points return false. TryLeapAcross and
	/// TryFindClearPoint treat a true result as a possible landing cell.
	/// </summary>
	private static bool IsTileBlocked(global::Core.TileMap map, Vector2 point)
	{
		int tileSize = map.GetTileSize();
		int column = (int)(point.X / (float)tileSize);
		int row = (int)(point.Y / (float)tileSize);
		if (column < 0 || row < 0 || column >= map.GetWidth() || row >= map.GetHeight())
		{
			return false;
		}
		if (map.grid[column, row] != 0 && !map.IsEditorPainted(column, row))
		{
			return false;
		}
		return !map.IsOccupied(new Point(column, row));
	}

	/// <summary>
	/// Refused while LeapCooldown runs or without a direction. Then, one tile out to min(distance,
	/// 16 tiles), it probes in half-tile steps. Example: 64-pixel tiles and a goal 500 away probe
	/// at 64, 96, 128 and so on up to 480.
	/// </summary>
	private bool TryLeapAcross(global::Core.TileMap map, Vector2 direction, float distance)
	{
		if (LeapCooldown > 0f || direction == Vector2.Zero)
		{
			return false;
		}
		int tileSize = map.GetTileSize();
		// If both near probes, at 0.3 and 0.6 of a tile ahead, return true, the way ahead counts
		// as walkable and no leap is made.
		if (IsTileBlocked(map, Position + direction * ((float)tileSize * 0.3f)) && IsTileBlocked(map, Position + direction * ((float)tileSize * 0.6f)))
		{
			return false;
		}
		float maxReach = Math.Min(distance, (float)tileSize * 16f);
		Vector2 fallback = Vector2.Zero;
		bool hasFallback = false;
		float step = (float)tileSize * 1f;
		while (step <= maxReach)
		{
			Vector2 probe = Position + direction * step;
			if (IsTileBlocked(map, probe))
			{
				Point cell = new Point((int)(probe.X / (float)tileSize), (int)(probe.Y / (float)tileSize));
				Vector2 center = new Vector2((float)cell.X * (float)tileSize + (float)tileSize / 2f, (float)cell.Y * (float)tileSize + (float)tileSize / 2f);
				// The dot product keeps only cells whose centre is at least 0.75 tile ahead along
				// the direction, so the enemy never lands in its own cell or one behind it.
				if (!(Vector2.Dot(center - Position, direction) < (float)tileSize * 0.75f))
				{
					// A candidate well short of the goal, whose cell beyond is also landable, is
					// only remembered as the first fallback. A candidate within a tile of the
					// goal, or one followed by a non-landable cell, is dashed to at once.
					if (step + (float)tileSize < distance && !IsTileBlocked(map, center + direction * ((float)tileSize * 0.6f)))
					{
						if (!hasFallback)
						{
							fallback = center;
							hasFallback = true;
						}
					}
					else
					{
						this.StartDash(center);
						return true;
					}
				}
			}
			step += (float)tileSize * 0.5f;
		}
		if (hasFallback)
		{
			this.StartDash(fallback);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Dash time follows 2200 units per second, clamped to 0.3–1 s; arc height is 22% of distance,
	/// clamped to 80–300. Example: 1100 units gives 0.5 s and a height of 242. Distance is floored
	/// at 1.
	/// </summary>
	private void StartDash(Vector2 destination)
	{
		DashStart = Position;
		DashEnd = destination;
		float distance = Math.Max(1f, Vector2.Distance(DashStart, DashEnd));
		DashDuration = MathHelper.Clamp(distance / 2200f, 0.3f, 1f);
		DashTimer = DashDuration;
		DashArcHeight = MathHelper.Clamp(distance * 0.22f, 80f, 300f);
		LeapCooldown = 0.8f;
		global::Core.GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(Position, 5, new Color(255, 200, 120), 0.7f);
	}

	/// <summary>
	/// Runs the same scan and ahead-of-self filter as TryLeapAcross, but returns the first
	/// candidate without checking cooldown or starting a dash.
	/// </summary>
	private bool TryFindClearPoint(global::Core.TileMap map, Vector2 direction, float maxDistance, out Vector2 landing)
	{
		int tileSize = map.GetTileSize();
		float step = (float)tileSize * 1f;
		while (step <= maxDistance)
		{
			Vector2 probe = Position + direction * step;
			if (IsTileBlocked(map, probe))
			{
				Point cell = new Point((int)(probe.X / (float)tileSize), (int)(probe.Y / (float)tileSize));
				Vector2 center = new Vector2((float)cell.X * (float)tileSize + (float)tileSize / 2f, (float)cell.Y * (float)tileSize + (float)tileSize / 2f);
				if (!(Vector2.Dot(center - Position, direction) < (float)tileSize * 0.75f))
				{
					landing = center;
					return true;
				}
			}
			step += (float)tileSize * 0.5f;
		}
		landing = default(Vector2);
		return false;
	}

	/// <summary>
	/// Smoothstep easing (3p² − 2p³) starts and ends the move slowly. Example: p = 0.25 gives
	/// 0.15625. A zero or negative duration counts as finished.
	/// </summary>
	private void AdvanceDash(float elapsed)
	{
		DashTimer -= elapsed;
		float progress = ((!(DashDuration <= 0f)) ? MathHelper.Clamp(1f - DashTimer / DashDuration, 0f, 1f) : 1f);
		float eased = progress * progress * (3f - 2f * progress);
		Position = Vector2.Lerp(DashStart, DashEnd, eased);
		// On landing, the position snaps exactly to DashEnd so rounding in the lerp leaves no gap,
		// and the impact effects spawn once.
		if (DashTimer <= 0f)
		{
			DashTimer = 0f;
			Position = DashEnd;
			ParticleSystem particles = global::Core.GameSession.GetInstance().GetParticleSystem();
			particles?.SpawnExplosionParticles(Position, 8, new Color(140, 110, 90), 0.8f);
			particles?.SpawnShockwaveRing(Position, 160f, new Color(200, 180, 150), 0.3f, 6f);
		}
	}

	/// <summary>
	/// While ImmobileTime runs the call returns before Trail is touched. Otherwise Trail is cleared
	/// on each call, since movement here steers directly rather than following a stored path.
	/// </summary>
	private void SeekGoal(GameTime gameTime, global::Core.TileMap map)
	{
		if (ImmobileTime > 0f)
		{
			return;
		}
		Trail.Clear();
		pathIndex = 0;
		if (DashTimer > 0f)
		{
			return;
		}
		float distance = Vector2.Distance(Position, GoalPosition);
		// The stop range is 85% of the decay rate when marked with a positive rate, else
		// BaseRange, plus 70. Example: a BaseRange of 100 stops the enemy at 170.
		float stopRange = ((IsMarked() && GetDecayRate() > 0f) ? (GetDecayRate() * 0.85f) : BaseRange) + 70f;
		if (!(distance <= stopRange))
		{
			Vector2 waypoint;
			// Within 1.2 tiles, or with an active layout, the enemy heads straight at the goal.
			// Otherwise it uses PathFinder's next step, falling back to the goal itself if no step
			// is found.
			if (distance <= map.GetTileSize() * 1.2f)
			{
				waypoint = GoalPosition;
			}
			else if (global::Core.GameSession.GetInstance().HasActiveLayout())
			{
				waypoint = GoalPosition;
			}
			else if (global::Core.PathFinder.TryGetNextStep((!GoalIsEntity) ? GoalId : (-1), GoalPosition, Position, map, out var nextStep))
			{
				waypoint = nextStep;
			}
			else
			{
				waypoint = GoalPosition;
			}
			Vector2 direction = waypoint - Position;
			if (direction != Vector2.Zero)
			{
				direction.Normalize();
			}
			// With a layout active a leap is tried first; if a dash starts, no walking happens
			// this frame.
			if (global::Core.GameSession.GetInstance().HasActiveLayout() && TryLeapAcross(map, direction, distance))
			{
				return;
			}
			float step = (float)BaseSpeed * SpeedMultiplier * (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Capping the move at distance − 0.9·stopRange lets the enemy end inside the stop
			// range instead of overshooting. Example: distance 200 and stopRange 170 allow at most
			// 47 units.
			Position += direction * MathF.Min(step, distance - stopRange * 0.9f);
		}
	}

	/// <summary>
	/// IsChasing and Target are cleared each call and reacquired from scratch. Freezing, or finding
	/// no opposing unit, drops the chase and resets path state. The search radius is 1000 while
	/// already chasing and 800 otherwise.
	/// </summary>
	private void RetargetNearest(GameTime gameTime, global::Core.TileMap map)
	{
		float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
		if (RetargetTimer > 0f)
		{
			RetargetTimer -= elapsed;
		}
		bool wasChasing = IsChasing;
		IsChasing = false;
		Target = null;
		if (FreezeTimer > 0f)
		{
			if (wasChasing)
			{
				Trail.Clear();
				pathIndex = 0;
				RetargetTimer = 0f;
				isDisabled = true;
				RepathDelay = BaseRepathDelay;
			}
			return;
		}
		EnemySpawner spawner = global::Core.GameSession.GetInstance().ActiveLevel;
		if (spawner == null)
		{
			return;
		}
		float searchRadius = (wasChasing ? 1000f : 800f);
		Enemy nearest = null;
		float radiusSq = searchRadius * searchRadius;
		float bestDistanceSq = float.MaxValue;
		int bestSerial = int.MaxValue;
		// Without a grid every active enemy is scanned and, on ties, the first found is kept.
		if (!spawner.IsGridReady)
		{
			foreach (Enemy candidate in spawner.ActiveEnemies)
			{
				if (IsOpposingUnit(candidate))
				{
					float distanceSq = Vector2.DistanceSquared(Position, candidate.Position);
					if (!(distanceSq >= radiusSq) && !(distanceSq >= bestDistanceSq))
					{
						bestDistanceSq = distanceSq;
						nearest = candidate;
					}
				}
			}
		}
		else
		{
			// With the grid ready, a square of cells around this enemy is walked. Each cell's
			// occupants form a chain followed by GetNextInCell until a negative index. Ties are
			// broken by the lower Serial, so the result does not depend on cell order.
			int cellRange = EnemySpawner.CellCount(searchRadius);
			int centerColumn = spawner.GetColumn(Position.X);
			int centerRow = spawner.GetRow(Position.Y);
			for (int column = centerColumn - cellRange; column <= centerColumn + cellRange; column++)
			{
				for (int row = centerRow - cellRange; row <= centerRow + cellRange; row++)
				{
					int index = spawner.GetCellOccupant(column, row);
					while (index >= 0)
					{
						Enemy candidate = spawner.GetEntityAt(index);
						if (IsOpposingUnit(candidate))
						{
							float distanceSq = Vector2.DistanceSquared(Position, candidate.Position);
							if (!(distanceSq >= radiusSq))
							{
								int serial = candidate.Serial;
								if (distanceSq < bestDistanceSq || (distanceSq == bestDistanceSq && serial < bestSerial))
								{
									bestDistanceSq = distanceSq;
									bestSerial = serial;
									nearest = candidate;
								}
							}
						}
						index = spawner.GetNextInCell(index);
					}
				}
			}
		}
		if (nearest == null)
		{
			if (wasChasing)
			{
				Trail.Clear();
				pathIndex = 0;
				RetargetTimer = 0f;
				isDisabled = true;
				RepathDelay = BaseRepathDelay;
				IdleTimer = 0f;
			}
			return;
		}
		IsChasing = true;
		Target = nearest;
		// The one-second RetargetTimer starts only when a chase begins.
		if (!wasChasing)
		{
			RetargetTimer = 1f;
		}
		ChaseTarget(gameTime, nearest, map);
	}

	/// <summary>
	/// Reach is the decay rate when marked, else BaseRange plus half the larger dimension; the hold
	/// distance is 85% of decay or 90% of reach. Example: BaseRange 100 with a 40×60 body gives a
	/// reach of 130 and a hold of 117.
	/// </summary>
	private void ChaseTarget(GameTime gameTime, Enemy target, global::Core.TileMap map)
	{
		if (DashTimer > 0f)
		{
			return;
		}
		Trail.Clear();
		pathIndex = 0;
		bool useDecayRange = IsMarked() && GetDecayRate() > 0f;
		float reach = (useDecayRange ? GetDecayRate() : (BaseRange + (float)Math.Max(width, height) * 0.5f));
		float holdDistance = (useDecayRange ? (GetDecayRate() * 0.85f) : (reach * 0.9f));
		float distance = Vector2.Distance(Position, target.Position);
		float step = (float)BaseSpeed * SpeedMultiplier * (float)gameTime.ElapsedGameTime.TotalSeconds;
		Vector2 separation = this.ComputeSeparation(target);
		if (distance > reach)
		{
			Vector2 toTarget = target.Position - Position;
			if (toTarget != Vector2.Zero)
			{
				toTarget.Normalize();
			}
			// Separation is blended in at 75% weight; if the blend cancels out to zero, the plain
			// direction is used instead.
			Vector2 heading = toTarget + separation * 0.75f;
			if (heading == Vector2.Zero)
			{
				heading = toTarget;
			}
			else
			{
				heading.Normalize();
			}
			float moveLength = MathF.Min(step, distance - holdDistance);
			// Movement happens only towards points for which IsPathBlocked returns true. If the
			// blended heading fails, the direct heading is tried, then horizontal-only, then
			// vertical-only; if none passes, the move length becomes zero.
			if (!IsPathBlocked(map, Position + heading * moveLength))
			{
				Vector2 horizontal = new Vector2(toTarget.X, 0f);
				Vector2 vertical = new Vector2(0f, toTarget.Y);
				if (IsPathBlocked(map, Position + toTarget * moveLength))
				{
					heading = toTarget;
				}
				else if (horizontal != Vector2.Zero && IsPathBlocked(map, Position + horizontal * moveLength))
				{
					heading = horizontal;
				}
				else if (vertical != Vector2.Zero && IsPathBlocked(map, Position + vertical * moveLength))
				{
					heading = vertical;
				}
				else
				{
					moveLength = 0f;
				}
			}
			Position += heading * moveLength;
			if (CanUseController)
			{
				// In isometric mode facing uses the screen-space difference, so the sprite turns
				// to match how the target appears on screen.
				Vector2 facing = (global::Effects2.IsoGrid.IsometricEnabled ? (global::Effects2.IsoGrid.WorldToScreen(target.Position.X, target.Position.Y) - global::Effects2.IsoGrid.WorldToScreen(Position.X, Position.Y)) : heading);
				AnimatedSprite.FaceTowards(facing);
			}
			return;
		}
		// Inside reach, the enemy only drifts apart from neighbours, and only when separation is
		// longer than 0.05 (a squared length above 0.0025). The step is scaled by min(1, length).
		if (!(separation.LengthSquared() > 0.0025000002f))
		{
			return;
		}
		float separationLength = separation.Length();
		Vector2 offset = separation / separationLength * step * MathF.Min(1f, separationLength);
		Vector2 destination = Position + offset;
		Vector2 fromTarget = destination - target.Position;
		float fromTargetLength = fromTarget.Length();
		// A destination that leaves the reach circle is pulled back onto it. Example: 150 from the
		// target with a reach of 130 is scaled by 130/150.
		if (!(fromTargetLength <= reach))
		{
			destination = target.Position + fromTarget * (reach / fromTargetLength);
		}
		if (!IsPathBlocked(map, destination))
		{
			Vector2 horizontalOnly = new Vector2(destination.X, Position.Y);
			Vector2 verticalOnly = new Vector2(Position.X, destination.Y);
			if (IsPathBlocked(map, horizontalOnly))
			{
				destination = horizontalOnly;
			}
			else if (IsPathBlocked(map, verticalOnly))
			{
				destination = verticalOnly;
			}
			else
			{
				destination = Position;
			}
		}
		if (!(destination == Position))
		{
			Vector2 moved = destination - Position;
			Position = destination;
			if (CanUseController)
			{
				Vector2 facing = (global::Effects2.IsoGrid.IsometricEnabled ? (global::Effects2.IsoGrid.WorldToScreen(target.Position.X, target.Position.Y) - global::Effects2.IsoGrid.WorldToScreen(Position.X, Position.Y)) : moved);
				AnimatedSprite.FaceTowards(facing);
			}
		}
	}

	/// <summary>
	/// Returns early when the current cell is in bounds and free, or while dashing.
	/// </summary>
	private void ResolveOverlap(global::Core.TileMap map)
	{
		SearchState state = default(SearchState);
		state.Map = map;
		state.Origin = this;
		int column = (int)(Position.X / (float)state.Map.GetTileSize());
		int row = (int)(Position.Y / (float)state.Map.GetTileSize());
		if (column >= 0 && row >= 0 && column < state.Map.GetWidth() && row < state.Map.GetHeight() && state.Map.IsFree(column, row))
		{
			return;
		}
		if (IsDashing())
		{
			return;
		}
		EnemySpawner spawner;
		// With a layout active, the enemy dashes to a clear point along its goal direction,
		// searching up to min(goal distance + 1 tile, 16 tiles). Without one, it dashes to the
		// open cell FindNearestOpenCell returns from the clamped cell with 12. This dash is set up
		// inline, with a 0.25 s minimum, a 70 minimum arc and no launch particles.
		if (global::Core.GameSession.GetInstance().HasActiveLayout())
		{
			Vector2 landing = default(Vector2);
			Vector2 toGoal = (HasGoal ? (GoalPosition - Position) : Vector2.Zero);
			float goalDistance = toGoal.Length();
			if (!(goalDistance > 0.001f && TryFindClearPoint(state.Map, toGoal / goalDistance, System.Math.Min(goalDistance + (float)state.Map.GetTileSize(), (float)state.Map.GetTileSize() * 16f), out landing)))
			{
				Point clampedCell = new Point(System.Math.Clamp(column, 0, state.Map.GetWidth() - 1), System.Math.Clamp(row, 0, state.Map.GetHeight() - 1));
				Point openCell = state.Map.FindNearestOpenCell(clampedCell, 12);
				landing = new Vector2((float)openCell.X * (float)state.Map.GetTileSize() + (float)state.Map.GetTileSize() / 2f, (float)openCell.Y * (float)state.Map.GetTileSize() + (float)state.Map.GetTileSize() / 2f);
			}
			DashStart = Position;
			DashEnd = landing;
			float dashDistance = Math.Max(1f, Vector2.Distance(DashStart, DashEnd));
			DashDuration = MathHelper.Clamp(dashDistance / 2200f, 0.25f, 1f);
			DashTimer = DashDuration;
			DashArcHeight = MathHelper.Clamp(dashDistance * 0.22f, 70f, 300f);
			LeapCooldown = 0.8f;
			return;
		}
		spawner = global::Core.GameSession.GetInstance().ActiveLevel;
		state.Nearest = null;
		state.SameKind = null;
		state.NearestDistanceSq = float.MaxValue;
		state.SameKindDistanceSq = float.MaxValue;
		// Otherwise nearby enemies (a 5×5 cell block, or every enemy without a grid) are fed to
		// ConsiderNearest. The enemy snaps to the SameKind result first, then Nearest, and as a
		// last resort to the centre of the nearest open cell.
		if (spawner != null && spawner.IsGridReady)
		{
			int centerColumn = spawner.GetColumn(Position.X);
			int centerRow = spawner.GetRow(Position.Y);
			for (int cellColumn = centerColumn - 2; cellColumn <= centerColumn + 2; cellColumn++)
			{
				for (int cellRow = centerRow - 2; cellRow <= centerRow + 2; cellRow++)
				{
					int index = spawner.GetCellOccupant(cellColumn, cellRow);
					while (index >= 0)
					{
						ConsiderNearest(spawner.GetEntityAt(index), ref state);
						index = spawner.GetNextInCell(index);
					}
				}
			}
		}
		else if (spawner != null)
		{
			foreach (Enemy other in spawner.ActiveEnemies)
			{
				ConsiderNearest(other, ref state);
			}
		}
		if (state.SameKind != null)
		{
			Position = state.SameKind.Position;
			// Only a non-boss, ground-bound enemy sets HitWall when snapped onto a same-kind
			// neighbour.
			if (!GetIsBoss() && !IsAirborne)
			{
				HitWall = true;
			}
		}
		else if (state.Nearest != null)
		{
			Position = state.Nearest.Position;
		}
		else
		{
			Point clampedCell = new Point(System.Math.Clamp(column, 0, state.Map.GetWidth() - 1), System.Math.Clamp(row, 0, state.Map.GetHeight() - 1));
			Point openCell = state.Map.FindNearestOpenCell(clampedCell, 12);
			Position = new Vector2((float)openCell.X * (float)state.Map.GetTileSize() + (float)state.Map.GetTileSize() / 2f, (float)openCell.Y * (float)state.Map.GetTileSize() + (float)state.Map.GetTileSize() / 2f);
		}
		// Any relocation leaves stale path state, so the trail is cleared and repathing is delayed
		// by BaseRepathDelay.
		Trail.Clear();
		pathIndex = 0;
		isDisabled = true;
		RepathDelay = BaseRepathDelay;
		IdleTimer = 0f;
	}

	/// <summary>
	/// Returns false for an out-of-bounds point and true when the point's cell is free. Otherwise
	/// it returns true only when this enemy's own cell is out of bounds or not free.
	/// </summary>
	private bool IsPathBlocked(global::Core.TileMap map, Vector2 point)
	{
		int column = (int)(point.X / (float)map.GetTileSize());
		int row = (int)(point.Y / (float)map.GetTileSize());
		if (column < 0 || row < 0 || column >= map.GetWidth() || row >= map.GetHeight())
		{
			return false;
		}
		if (map.IsFree(column, row))
		{
			return true;
		}
		int currentColumn = (int)(Position.X / (float)map.GetTileSize());
		int currentRow = (int)(Position.Y / (float)map.GetTileSize());
		return !(currentColumn >= 0 && currentRow >= 0 && currentColumn < map.GetWidth() && currentRow < map.GetHeight() && map.IsFree(currentColumn, currentRow));
	}

	/// <summary>
	/// Sums PushApart over neighbours, skipping nothing itself; the Excluded field carries the
	/// chase target into PushApart. With a grid, neighbours come from CellCount(400) cells around
	/// the enemy; without one, from every active enemy. With no active level it returns zero.
	/// </summary>
	private Vector2 ComputeSeparation(Enemy excluded)
	{
		SteeringState state = default(SteeringState);
		state.Owner = this;
		state.Excluded = excluded;
		EnemySpawner spawner = global::Core.GameSession.GetInstance().ActiveLevel;
		if (spawner == null)
		{
			return Vector2.Zero;
		}
		state.Radius = System.Math.Max(width, height) * 0.5f;
		state.Steering = Vector2.Zero;
		if (!spawner.IsGridReady)
		{
			foreach (Enemy other in spawner.ActiveEnemies)
			{
				PushApart(other, ref state);
			}
		}
		else
		{
			int cellRange = EnemySpawner.CellCount(400f);
			int centerColumn = spawner.GetColumn(Position.X);
			int centerRow = spawner.GetRow(Position.Y);
			for (int column = centerColumn - cellRange; column <= centerColumn + cellRange; column++)
			{
				for (int row = centerRow - cellRange; row <= centerRow + cellRange; row++)
				{
					int index = spawner.GetCellOccupant(column, row);
					while (index >= 0)
					{
						PushApart(spawner.GetEntityAt(index), ref state);
						index = spawner.GetNextInCell(index);
					}
				}
			}
		}
		return state.Steering;
	}

	/// <summary>
	/// The enemy is not targetable if dead, frozen or IsDirty, or if it is a boss with a primary
	/// element other than None. Negative lanes are targetable only for the auto team; all other
	/// lanes are targetable.
	/// </summary>
	internal bool IsTargetable()
	{
		if (!IsAlive() || IsFrozen() || IsDirty)
		{
			return false;
		}
		if (GetPrimaryElement() != EvvaBex.ElementType.None && GetIsBoss())
		{
			return false;
		}
		if (Lane < 0)
		{
			return global::Menus.AutoBuilder.IsAutoTeam(Lane);
		}
		return true;
	}

	/// <summary>
	/// Drawing is skipped with the external projector, outside the map, or when no dialog is active
	/// and the cell is not Visible.
	/// </summary>
	internal void Draw(SpriteBatch spriteBatch, Effect effect)
	{
		if (global::Effects2.IsoGrid.ExternalProjectorEnabled)
		{
			return;
		}
		global::Core.TileMap map = global::Core.GameSession.GetInstance().Grid;
		Point cell = new Point((int)(Position.X / (float)map.GetTileSize()), (int)(Position.Y / (float)map.GetTileSize()));
		if (cell.X < 0 || cell.Y < 0 || cell.X >= map.GetWidth() || cell.Y >= map.GetHeight())
		{
			return;
		}
		if (global::Core.GameSession.GetInstance().ActiveDialog == null && map.Cells[cell.X, cell.Y] != global::Effects2.TileKind.Visible)
		{
			return;
		}
		BindEffect(effect);
		TimeParam?.SetValue((float)global::Core.GameSession.GetInstance().GetElapsedTime().TotalSeconds);
		float intensity = 0.85f;
		// A negative lane uses AlertTint for the auto team and AuraColor otherwise; other lanes
		// take GlowRenderer's state colour.
		Color tint = ((Lane < 0) ? (global::Menus.AutoBuilder.IsAutoTeam(Lane) ? AlertTint : AuraColor) : global::Core.GlowRenderer.GetStateColor(this));
		// Pulsing shifts the tint towards a 35% white-lightened aura and raises intensity from
		// 0.85 by 2.55 per unit of pulse, reaching 3.4 at a pulse of 1.
		if (IsPulsing())
		{
			float pulse = GetPulseValue();
			tint = Color.Lerp(tint, Color.Lerp(AuraColor, Color.White, 0.35f), pulse);
			intensity += 2.55f * pulse;
		}
		ScaleParam?.SetValue(intensity);
		OffsetParam?.SetValue(0f);
		FlashParam?.SetValue(1f);
		ColorParam?.SetValue(tint.ToVector4());
		Vector2 frameSize = ((!CanUseController) ? new Vector2((float)Sprite.FrameWidth, (float)Sprite.FrameHeight) : AnimatedSprite.FrameSize);
		offsetParam?.SetValue(frameSize);
		// Every parameter has to be set before Apply, which commits them for the draw call below.
		ShaderPass.Apply();
		Vector2 screenPosition = (global::Effects2.IsoGrid.IsometricEnabled ? global::Effects2.IsoGrid.WorldToScreen(Position.X, Position.Y) : Position);
		float scaleMultiplier = GetScaleMultiplier();
		if (CanUseController)
		{
			// The drawn size is the larger body dimension × 1.1 × fervor × scale, further
			// multiplied by the animation scale when the controller sprite is used.
			AnimatedSprite.Draw(spriteBatch, screenPosition, System.Math.Max(width, height) * AnimatedSprite.Scale * 1.1f * FervorMultiplier() * scaleMultiplier, Color.White, 1f);
		}
		else
		{
			Sprite.Draw(spriteBatch, screenPosition, false, System.Math.Max(width, height) * 1.1f * FervorMultiplier() * scaleMultiplier, Color.White, 1f);
		}
	}
}
