/*
 * Runs the endless-mode match loop for MainGame. Once per frame, UpdateLogic does four things: it
 * derives a wave level from player levels, keeps each side's unit cells placed and levelled,
 * schedules lane creep waves and ownerless room groups, and updates the local hero's aim, income,
 * buffs, death and respawn. Creatures are created through Enemies.A, and AssignCreepTarget tags
 * each one with a lane or a home room that HandleCreepDeath later reads to price gold and
 * experience. Match events go through BroadcastEvent, which applies them locally through
 * HandleEvent and forwards them to ActiveBattle when one exists. difficultyTimer, spawnTimer and
 * healthRegen are one-second countdowns, while idleLimit, nextSpawnTimes and countdownTotal are
 * absolute elapsed-time deadlines.
 */
#nullable disable

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra.Graphics2D.UI;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Point = Microsoft.Xna.Framework.Point;

namespace Gameplay
{
    public partial class MainGame : global::Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Per-frame endless-mode step. Outside endless mode, or before the tile map has tiles, only
    /// the ActionQueue.a()/b() pair runs and every timer below stays frozen. The wave level is
    /// refreshed before TickSpawners reads it, and UpdateHero plus ActionQueue.A run on every
    /// endless frame, even when spawning is paused.
    /// </summary>
    private void UpdateLogic(GameTime gameTime)
    {
		if (!IsEndlessMode() || (tileMap == null || tileMap.Tiles == null))
		{
		        if (ActionQueue.a())
		        {
		            ActionQueue.b();
		        }
		        return;
		}
		float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
		// difficultyTimer is reset to exactly 1 rather than having 1 added, so a long frame
		// triggers one recalculation, not several, and any overshoot is dropped.
		difficultyTimer -= elapsed;
		if (difficultyTimer <= 0f)
		{
			difficultyTimer = 1f;
            UpdateDifficulty();
		}
		// The comparison with true is false when ActiveBattle is null, so cell upkeep needs a
		// battle object. Shots and room groups also stop for good once SelectedLane is set by
		// event 3, or while Active is false.
		if (ActiveBattle?.pbw == true)
        {
            TickSpawners(elapsed);
            if (Active && SelectedLane < 0)
            {
                SpawnScheduledShots();
                TickWaves(elapsed);
            }
        }
		UpdateHero(elapsed);
        ActionQueue.A(gameTime);
    }
    
    /// <summary>
    /// Sets the wave to the rounded average of the local hero's TierLevel and every non-null remote
    /// hero's level, with remote levels raised to at least 1. Example: tier 10 plus remote levels 7
    /// and 0 gives toplam 10+7+1 = 18 and sayac 3.
    /// </summary>
    private void UpdateDifficulty()
    {
        long toplam = 0L; int sayac = 0;
        Hero en = GetScreen();
        if (en != null)
        {
            toplam += en.TierLevel();
            sayac++;
        }
        if (ActiveBattle != null)
        {
            foreach (Hero2 remoteHero in ActiveBattle.G().Values)
            {
                if (remoteHero != null)
                {
                    toplam += global::System.Math.Max(1, remoteHero.level);
                    sayac++;
                }
            }
        }
        // Adding sayac/2 before the integer division rounds halves up: (18 + 1) / 3 = 6. With no
        // heroes at all, both sums are 0, the divisor becomes 1, and the clamp lifts the result to
        // wave 1; the cap is 100.
        SetCurrentWave((int)global::System.Math.Clamp((toplam + sayac / 2) / global::System.Math.Max(1, sayac), 1L, 100L));
    }
    
    [global::System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
    private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect workArea, int winIni);

    /// <summary>
    /// Once per second, walks both sides' fixed map points and lets ProcessCell place, level or
    /// retire the unit on each. spawnTimer is reset to 1 rather than accumulated, so a long frame
    /// gives a single pass.
    /// </summary>
    private void TickSpawners(float delta)
    {
        spawnTimer -= delta;
        if (spawnTimer > 0f)
        {
            return;
        }
        spawnTimer = 1f;
        // Placed units are levelled one above the current wave, e.g. wave 6 gives level 7.
        int level = GetCurrentWave() + 1;
        for (int side = 0; side < 2; side++)
        {
            int ownerCode = GetOwnerCode(side);
            // South and east points pass applyLevel false, so their units are never levelled and
            // their loss is recorded silently. North, west and corner points are levelled and
            // announce their loss through event 2.
            ProcessCell(tileMap.GetSouthPoints()[side], Localization.LocalizedText.ER(), ownerCode, side, level, false);
            ProcessCell(tileMap.GetEastPoints()[side], Localization.LocalizedText.eE(), ownerCode, side, level, false);
            ProcessCell(tileMap.GetNorthPoints()[side], Localization.LocalizedText.fE(), ownerCode, side, level, true);
            ProcessCell(tileMap.GetWestPoints()[side], Localization.LocalizedText.fd(), ownerCode, side, level, true);
            // Corner points are indexed [side][lane] over three lanes, and every point in each
            // lane array is handled with the same kind string as the west point.
            for (int lane = 0; lane < 3; lane++)
            {
                foreach (global::Microsoft.Xna.Framework.Point cell in tileMap.GetCornerPoints()[side][lane])
                {
                    ProcessCell(cell, Localization.LocalizedText.fd(), ownerCode, side, level, true);
                }
            }
        }
    }

    /// <summary>
    /// Keeps one cell in step using two sets. visibleCells holds cells that have had the expected
    /// unit; highlightCells holds cells whose unit was later lost, and a cell enters it only once.
    /// A cell is placed until it first succeeds. After that, it is either refreshed while the
    /// matching unit stands, or moved once to highlightCells and never placed again.
    /// </summary>
    private void ProcessCell(global::Microsoft.Xna.Framework.Point cell, string kind, int ownerCode, int side, int level, bool applyLevel)
    {
        global::Boss.GameContext existing;
        if (Cells.TryGetValue(cell, out existing) && existing != null)
        {
            // A standing unit of the expected kind and owner counts as present; it is re-levelled
            // on every pass so it follows the wave.
            if (existing.W() && existing.myh == kind && existing.mxu == ownerCode)
            {
                visibleCells.Add(cell);
                if (applyLevel)
                {
                    SetLevel(existing, level);
                }
                return;
            }
            // Any other unit for which W() is true occupies the cell, so nothing is placed over it
            // and it is not treated as lost.
            if (existing.W())
            {
                return;
            }
        }
        // Already retired: no second announcement and no re-placement.
        if (highlightCells.Contains(cell))
        {
            return;
        }
        global::Boss.GameContext placed;
        // The cell had its unit before and no longer passes the first check, so it is retired
        // here. The event fires only for levelled kinds.
        if (visibleCells.Contains(cell))
        {
            highlightCells.Add(cell);
            if (!applyLevel)
            {
                return;
            }
            // Losing the north point's kind sends event 2 with other = 1. While no lane is
            // selected yet, it also sends event 3 naming the opposite side, and the first such
            // event locks SelectedLane.
            bool isCore = kind == Localization.LocalizedText.fE();
            BroadcastEvent((byte)2, side, isCore ? 1 : 0, 0L);
            if (isCore && SelectedLane < 0)
            {
                BroadcastEvent((byte)3, 1 - side, 0, 0L);
            }
            return;
        }
        // The first placement only marks the cell visible when TryPlaceUnit succeeds, so a failed
        // attempt is simply retried on the next one-second pass.
        if (TryPlaceUnit(cell, kind, ownerCode, true, out placed, false))
        {
            visibleCells.Add(cell);
            if (applyLevel)
            {
                SetLevel(placed, level);
            }
        }
    }

    /// <summary>
    /// Only creatures with IsFocusing set are given a target slot; all others get null.
    /// </summary>
    internal global::Game.DamageZone FindTowerSlot(global::Game.Creature creep, List<global::Game.DamageZone> zones)
    {
        if (creep == null || !creep.IsFocusing)
        {
            return null;
        }
        return FindAdjacentSlot(creep, zones);
    }

    /// <summary>
    /// Picks the enemy side's first acceptable zone in a fixed order: the creature's lane corner
    /// point 0, then corner point 1, then the west point, and last the north point. Returns null
    /// for creatures without a lane (OrderSlot below 0) or whose owner has no side.
    /// </summary>
    private global::Game.DamageZone FindAdjacentSlot(global::Game.Creature creep, List<global::Game.DamageZone> zones)
    {
        if (creep == null || creep.OrderSlot < 0 || tileMap == null)
        {
            return null;
        }
        int ownSide = GetOwnerSlot(creep.OwnerId);
        if (ownSide < 0)
        {
            return null;
        }
        int enemySide = 1 - ownSide;
        // Indexes 0 and 1 are read directly, so each corner lane array needs at least two points.
        global::Microsoft.Xna.Framework.Point[] lanePoints = tileMap.GetCornerPoints()[enemySide][creep.OrderSlot];
        global::Game.DamageZone first = FindSlotAt(lanePoints[0], enemySide, zones);
        if (first != null)
        {
            return first;
        }
        global::Game.DamageZone second = FindSlotAt(lanePoints[1], enemySide, zones);
        if (second != null)
        {
            return second;
        }
        global::Game.DamageZone west = FindSlotAt(tileMap.GetWestPoints()[enemySide], enemySide, zones);
        if (west != null)
        {
            return west;
        }
        return FindSlotAt(tileMap.GetNorthPoints()[enemySide], enemySide, zones);
    }

    /// <summary>
    /// Finds the zone on a tile and accepts it only if its Status exists, W() is true, C() is above
    /// 0, and its mxu equals the owner code of the side being searched. The Enemies.e() map is
    /// preferred whenever it exists, even if it has no entry; the zones list is scanned only when
    /// the map is null.
    /// </summary>
    private global::Game.DamageZone FindSlotAt(global::Microsoft.Xna.Framework.Point cell, int side, List<global::Game.DamageZone> zones)
    {
        global::Game.DamageZone found = null;
        Dictionary<Point, global::Game.DamageZone> zoneMap = Enemies?.e();
        if (zoneMap != null)
        {
            zoneMap.TryGetValue(cell, out found);
        }
        else if (zones != null)
        {
            float tileSize = tileMap.TileSize();
            foreach (global::Game.DamageZone zone in zones)
            {
                // A zone matches when its origin, divided by tile size and truncated, equals the
                // cell. With 64-pixel tiles, origin (200, 130) maps to (3, 2). The first match in
                // list order wins.
                if ((int)(zone.Origin.X / tileSize) == cell.X && (int)(zone.Origin.Y / tileSize) == cell.Y)
                {
                    found = zone;
                    break;
                }
            }
        }
        global::Boss.GameContext status = found?.Status;
        if (status == null || !status.W() || status.C() <= 0L)
        {
            return null;
        }
        if (status.mxu != GetOwnerCode(side))
        {
            return null;
        }
        return found;
    }

    /// <summary>
    /// Builds per-side, per-lane polylines in world space from GetInnerPoints, plus cumulative arc
    /// lengths. The result is cached until tileMap refers to a different object.
    /// </summary>
    private void BuildLanePaths()
    {
        if (pathPoints != null && cachedBoard == tileMap)
        {
            return;
        }
        cachedBoard = tileMap;
        pathPoints = new Microsoft.Xna.Framework.Vector2[2][][] { new Microsoft.Xna.Framework.Vector2[3][], new Microsoft.Xna.Framework.Vector2[3][] };
        pathLengths = new float[2][][] { new float[3][], new float[3][] };
        for (int side = 0; side < 2; side++)
        {
            for (int lane = 0; lane < 3; lane++)
            {
                Point[] route = tileMap.GetInnerPoints()[lane];
                int count = route.Length;
                Microsoft.Xna.Framework.Vector2[] points = new Microsoft.Xna.Framework.Vector2[count];
                for (int i = 0; i < count; i++)
                {
                    // Side 1 walks each route in reverse, so both sides measure progress from
                    // their own end of the same lane.
                    points[i] = TileToWorld(route[side == 0 ? i : count - 1 - i]);
                }
                float[] lengths = new float[count];
                for (int i = 1; i < count; i++)
                {
                    // lengths[0] stays 0 and each entry adds one segment. Points (0,0), (3,4),
                    // (3,10) give lengths 0, 5, 11.
                    lengths[i] = lengths[i - 1] + Vector2.Distance(points[i - 1], points[i]);
                }
                pathPoints[side][lane] = points;
                pathLengths[side][lane] = lengths;
            }
        }
    }

    /// <summary>
    /// Returns how far along the polyline the point nearest to position lies. Using the path above,
    /// (3,7) projects onto the second segment with t = 0.5 at distance 0, giving 5 + 6 × 0.5 = 8. A
    /// path with a single point returns 0.
    /// </summary>
    private static float ProjectDistanceOnPath(Microsoft.Xna.Framework.Vector2[] points, float[] lengths, Microsoft.Xna.Framework.Vector2 position)
    {
        float bestDistance = float.MaxValue;
        float along = 0f;
        for (int i = 0; i + 1 < points.Length; i++)
        {
            Microsoft.Xna.Framework.Vector2 start = points[i];
            Microsoft.Xna.Framework.Vector2 segment = points[i + 1] - start;
            float lengthSquared = segment.LengthSquared();
            // t is clamped to the segment, so points beyond either end snap to the endpoint. A
            // zero-length segment uses its start.
            float t = (lengthSquared <= 0f) ? 0f : MathHelper.Clamp(Vector2.Dot(position - start, segment) / lengthSquared, 0f, 1f);
            float distance = Vector2.DistanceSquared(position, start + segment * t);
            // The comparison is strict, so on equal distances the earlier segment wins.
            if (distance < bestDistance)
            {
                bestDistance = distance;
                along = lengths[i] + MathF.Sqrt(lengthSquared) * t;
            }
        }
        return along;
    }

    /// <summary>
    /// Inverse of ProjectDistanceOnPath: returns the world point at an arc distance, clamped to the
    /// path ends, plus the unit direction of the segment it falls on. Needs at least two points.
    /// Distance 8 on the example path lands on segment 1, direction (0,1), giving (3,4) + 3 × (0,1)
    /// = (3,7).
    /// </summary>
    private static Microsoft.Xna.Framework.Vector2 PointAlongPath(Microsoft.Xna.Framework.Vector2[] points, float[] lengths, float distance, out Microsoft.Xna.Framework.Vector2 direction)
    {
        int last = points.Length - 1;
        distance = MathHelper.Clamp(distance, 0f, lengths[last]);
        int index = 0;
        // The search stops at the last segment, so a distance equal to the total length stays on
        // it instead of indexing past the end.
        while (index < last - 1 && distance > lengths[index + 1])
        {
            index++;
        }
        Microsoft.Xna.Framework.Vector2 segment = points[index + 1] - points[index];
        float length = segment.Length();
        // A zero-length segment falls back to the +X direction, avoiding division by zero.
        direction = (length > 0f) ? (segment / length) : Vector2.UnitX;
        return points[index] + direction * (distance - lengths[index]);
    }

    /// <summary>
    /// Steering for lane creatures. It returns false, leaving the outputs at default, unless the
    /// map reports IsFlipped, the creature has a lane and side, and FindAdjacentSlot finds a live
    /// enemy zone. Otherwise it either flags atTarget or aims at a point ahead on the lane, pushed
    /// sideways by a per-creature offset.
    /// </summary>
    internal bool TryGetAimPoint(global::Game.Creature creep, out global::Microsoft.Xna.Framework.Vector2 aimPoint, out bool atTarget)
    {
        aimPoint = default(global::Microsoft.Xna.Framework.Vector2);
        atTarget = false;
        if (creep == null || creep.OrderSlot < 0 || tileMap == null || !tileMap.IsFlipped())
        {
            return false;
        }
        int side = GetOwnerSlot(creep.OwnerId);
        if (side < 0)
        {
            return false;
        }
        BuildLanePaths();
        Microsoft.Xna.Framework.Vector2[] points = pathPoints[side][creep.OrderSlot];
        float[] lengths = pathLengths[side][creep.OrderSlot];
        float tileSize = tileMap.TileSize();
        // With zones passed as null, FindSlotAt relies only on Enemies.e(); if that map is absent,
        // no target is found and steering returns false.
        global::Game.DamageZone target = FindAdjacentSlot(creep, null);
        if (target == null)
        {
            return false;
        }
        float progress = ProjectDistanceOnPath(points, lengths, creep.Position);
        Microsoft.Xna.Framework.Vector2 targetCenter = target.Origin + new Microsoft.Xna.Framework.Vector2(tileSize * 0.5f, tileSize * 0.5f);
        float reach = 5f * tileSize;
        // The creature counts as arrived when it is within 5 tiles of the target's centre in a
        // straight line, or when the target lies at most 5 tiles further along the path. A target
        // already behind the creature gives a negative difference and so also counts.
        if (Vector2.DistanceSquared(creep.Position, targetCenter) <= reach * reach || ProjectDistanceOnPath(points, lengths, targetCenter) - progress <= reach)
        {
            atTarget = true;
            return true;
        }
        // The look-ahead point is 6 tiles past the creature's projected progress, clamped to the
        // path end by PointAlongPath.
        Microsoft.Xna.Framework.Vector2 ahead = PointAlongPath(points, lengths, progress + 6f * tileSize, out var direction);
        // Multiplying by this odd constant scatters neighbouring Id() values. Bit 9 picks the
        // side of the lane and bits 12–19 an offset of 1.2 to 2.6 tiles, so the same creep always
        // gets the same lateral slot.
        uint hash = (uint)(creep.Id() * -1640531535);
        float sideSign = (((hash >> 9) & 1u) == 0) ? 1f : (-1f);
        float offset = (1.2f + (float)((hash >> 12) & 0xFFu) / 255f * 1.4f) * tileSize;
        // Rotating the direction by 90 degrees gives the lateral axis, and sideSign chooses which
        // side of the lane to use.
        Microsoft.Xna.Framework.Vector2 normal = new Microsoft.Xna.Framework.Vector2(0f - direction.Y, direction.X) * sideSign;
        aimPoint = ahead;
        // Up to three tries halve the offset, e.g. 2.0, 1.0 and then 0.5 tiles, until the tile
        // under the candidate is open. If none is open, the aim stays on the lane itself.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            Microsoft.Xna.Framework.Vector2 candidate = ahead + normal * offset;
            if (tileMap.IsOpen((int)(candidate.X / tileSize), (int)(candidate.Y / tileSize)))
            {
                aimPoint = candidate;
                break;
            }
            offset *= 0.5f;
        }
        return true;
    }

    /// <summary>
    /// Every 30 seconds of elapsed time, queues a burst for each side and lane, then launches any
    /// queued entries whose time has come. Entries wait in pendingCounts while Enemies is null.
    /// </summary>
    private void SpawnScheduledShots()
    {
        double now = GetElapsedSeconds();
        if (now >= idleLimit)
        {
            // idleLimit moves by exactly 30, so after a stall the missed bursts are queued one per
            // call until the deadline catches up with now.
            idleLimit += 30.0;
            ammo++;
            // ammo counts bursts. From the twelfth burst on, each lane gets two heavy entries
            // instead of one.
            int heavyCount = ((ammo >= 12) ? 2 : 1);
            for (int side = 0; side < 2; side++)
            {
                for (int lane = 0; lane < 3; lane++)
                {
                    // The check uses only the side's north point, so all three lanes of a side
                    // stop together once that point is retired.
                    if (!highlightCells.Contains(tileMap.GetNorthPoints()[side]))
                    {
                        // Entries are spaced 0.45 s apart: three light ones at +0, +0.45 and +0.9,
                        // then heavy ones at +1.35 and, from burst twelve, +1.8.
                        double time = now;
                        for (int i = 0; i < 3; i++)
                        {
                            pendingCounts.Add((time, side, lane, false));
                            time += 0.45;
                        }
                        for (int i = 0; i < heavyCount; i++)
                        {
                            pendingCounts.Add((time, side, lane, true));
                            time += 0.45;
                        }
                    }
                }
            }
        }
        if (pendingCounts.Count == 0 || Enemies == null)
        {
            return;
        }
        // Walking backwards keeps RemoveAt from shifting entries that have not been visited. An
        // entry is due when its time is at most now.
        for (int i = pendingCounts.Count - 1; i >= 0; i--)
        {
            var entry = pendingCounts[i];
            if (!(entry.Item1 > now))
            {
                pendingCounts.RemoveAt(i);
                LaunchProjectile(entry.Item2, entry.Item3, entry.Item4);
            }
        }
    }

    /// <summary>
    /// Spawns one lane creature at the side's edge point for that lane. Base values are scaled by
    /// the wave's growth factor and truncated: with growth 1.5, a light creature gets 270 hit
    /// points and 13 power.
    /// </summary>
    private void LaunchProjectile(int side, int lane, bool heavy)
    {
        double growth = GetLinearGrowth(GetCurrentWave());
        long hitPoints = (long)((double)(heavy ? 110 : 180) * growth);
        long power = (long)((double)(heavy ? 12 : 9) * growth);
        // Light creatures use sprite 63 and heavy ones 65, plus 1 for side 1. If the sprite is
        // unavailable, -1 is passed instead.
        int sprite = (heavy ? 65 : 63) + ((side == 1) ? 1 : 0);
        // Next(-70, 71) returns values from -70 to 70, so each spawn lands up to 70 units from the
        // edge point on each axis.
        Microsoft.Xna.Framework.Vector2 spawn = TileToWorld(tileMap.GetEdgePoints()[side][lane]) + new Microsoft.Xna.Framework.Vector2(Rng.Next(-70, 71), Rng.Next(-70, 71));
        Enemies.A(spawn, GetToggleId(side), hitPoints, 400, power, heavy, 780f, SpriteLibrary.IsUnitAvailable(sprite) ? sprite : (-1));
    }

    /// <summary>
    /// Once per second, maintains one creature group per room descriptor: it drops dead or missing
    /// members and spawns a new group when a room is empty and its deadline has passed.
    /// nodeLinks[i] holds the creature ids of room i, and nextSpawnTimes[i] is that room's absolute
    /// elapsed-time deadline.
    /// </summary>
    private void TickWaves(float delta)
    {
        healthRegen -= delta;
        if (healthRegen > 0f)
        {
            return;
        }
        healthRegen = 1f;
        if (Enemies == null)
        {
            return;
        }
        List<global::Game.TileEntry> rooms = tileMap.GetRoomDescriptors();
        // The per-room state is rebuilt only when the room count changes. This also resets every
        // deadline.
        if (nodeLinks == null || nodeLinks.Length != rooms.Count)
        {
            nodeLinks = new List<int>[rooms.Count];
            nextSpawnTimes = new double[rooms.Count];
            for (int i = 0; i < rooms.Count; i++)
            {
                nodeLinks[i] = new List<int>();
                // Deadlines are absolute elapsed seconds: rooms of kind c first spawn 240 s into
                // the match, and all others at 30 s.
                nextSpawnTimes[i] = ((rooms[i].Kind == global::Game.CreepKind.c) ? 240.0 : 30.0);
            }
        }
        double now = GetElapsedSeconds();
        Dictionary<int, global::Game.Creature> creeps = Enemies.J();
        for (int i = 0; i < rooms.Count; i++)
        {
            List<int> members = nodeLinks[i];
            if (members.Count > 0)
            {
                // A member is dropped when it is no longer in Enemies.J(), is null, or has no
                // health left.
                for (int j = members.Count - 1; j >= 0; j--)
                {
                    global::Game.Creature member;
                    if (!creeps.TryGetValue(members[j], out member) || member == null || !member.HasHealth())
                    {
                        members.RemoveAt(j);
                    }
                }
                // The respawn delay starts only on the pass where the last member is dropped: 240
                // s for kind c, 75 s for the others.
                if (members.Count == 0)
                {
                    nextSpawnTimes[i] = now + ((rooms[i].Kind == global::Game.CreepKind.c) ? 240.0 : 75.0);
                }
            }
            else if (!(now < nextSpawnTimes[i]))
            {
                // If Enemies.A returns null for every creature, the list stays empty and the room
                // tries again on the next one-second pass.
                SpawnCreepGroup(rooms[i], members);
            }
        }
    }

    /// <summary>
    /// Creates the creatures for one room by kind, scaling hit points and power by the wave's
    /// growth factor. Kind A gives three creatures, B gives two ranged ones, and every other kind
    /// gives one. Kinds without their own case, including c, take the 6000 hit-point defaults.
    /// </summary>
    private void SpawnCreepGroup(global::Game.TileEntry room, List<int> spawned)
    {
        double growth = GetLinearGrowth(GetCurrentWave());
        Microsoft.Xna.Framework.Vector2 origin = TileToWorld(room.Cell);
        int count;
        long hitPoints;
        long power;
        int stat;
        int sprite;
        bool ranged = false;
        global::Game.CreepKind kind = room.Kind;
        switch (kind)
        {
        case global::Game.CreepKind.A:
            count = 3;
            hitPoints = (long)(150.0 * growth);
            power = (long)(8.0 * growth);
            stat = 520;
            sprite = 23;
            break;
        case global::Game.CreepKind.a:
            count = 1;
            hitPoints = (long)(900.0 * growth);
            power = (long)(26.0 * growth);
            stat = 300;
            sprite = 12;
            break;
        case global::Game.CreepKind.B:
            count = 2;
            hitPoints = (long)(220.0 * growth);
            power = (long)(16.0 * growth);
            stat = 380;
            ranged = true;
            sprite = 10;
            break;
        case global::Game.CreepKind.b:
            count = 1;
            hitPoints = (long)(1500.0 * growth);
            power = (long)(30.0 * growth);
            stat = 340;
            sprite = 6;
            break;
        case global::Game.CreepKind.C:
            count = 1;
            hitPoints = (long)(1500.0 * growth);
            power = (long)(30.0 * growth);
            stat = 340;
            sprite = 11;
            break;
        default:
            count = 1;
            hitPoints = (long)(6000.0 * growth);
            power = (long)(70.0 * growth);
            stat = 320;
            sprite = 13;
            break;
        }
        // A resolved variant replaces the base sprite only when it is available; otherwise the
        // base sprite is kept and, if that is also unavailable, -1 is passed.
        int variant = SpriteLibrary.ResolveVariant(sprite);
        if (SpriteLibrary.IsUnitAvailable(variant))
        {
            sprite = variant;
        }
        // Creatures are lined up along +X, or along the normalised (1, -1) diagonal when
        // Camera.lxv is set.
        Microsoft.Xna.Framework.Vector2 spread = (global::Game.Camera.lxv ? Vector2.Normalize(new Microsoft.Xna.Framework.Vector2(1f, -1f)) : Vector2.UnitX);
        float spacing = ((room.Kind == global::Game.CreepKind.B) ? 340 : 300);
        for (int i = 0; i < count; i++)
        {
            // Offsets are centred on the room cell. Three creatures at spacing 300 sit at -300, 0
            // and +300; two at spacing 340 sit at -170 and +170; a single creature sits on the
            // cell.
            Microsoft.Xna.Framework.Vector2 offset = spread * ((float)i - ((float)count - 1f) * 0.5f) * spacing;
            global::Game.Creature creep = Enemies.A(origin + offset, -1, hitPoints, stat, power, ranged, 600f, SpriteLibrary.IsUnitAvailable(sprite) ? sprite : (-1));
            if (creep != null)
            {
                // Id() is stored, matching the keys TickWaves looks up in
                // Enemies.J().
                spawned.Add(creep.Id());
            }
        }
    }

    /// <summary>
    /// Tags a creature, in endless mode only, with the current wave and either a lane or a home
    /// room based on where it appears. HandleCreepDeath later reads these tags.
    /// </summary>
    internal void AssignCreepTarget(global::Game.Creature creep, Microsoft.Xna.Framework.Vector2 position)
    {
        if (creep == null || !IsEndlessMode())
        {
            return;
        }
        // Ticks records the wave at assignment, and HandleCreepDeath uses it to scale rewards.
        creep.Ticks = GetCurrentWave();
        float tileSize = tileMap.TileSize();
        if (IsToggleId(creep.OwnerId))
        {
            int side = GetOwnerSlot(creep.OwnerId);
            int bestLane = 0;
            float bestDistance = float.MaxValue;
            // Creatures owned by a toggle id take the lane whose edge point on their side is
            // nearest, with ties going to the lower lane.
            for (int lane = 0; lane < 3; lane++)
            {
                float distance = Vector2.DistanceSquared(position, TileToWorld(tileMap.GetEdgePoints()[side][lane]));
                if (distance < bestDistance)
                {
                    bestDistance = distance;
                    bestLane = lane;
                }
            }
            creep.OrderSlot = bestLane;
            creep.ScaleRange(1.68f);
            int aura = creep.GetAuraId();
            // Sprites 63 to 66 are the lane creature sprites set by LaunchProjectile, which adds 1
            // for side 1. Here they are re-chosen relative to the local player's side, defaulting
            // to side 0, so the +1 sprite marks the side that is not the viewer's.
            if (aura >= 63 && aura < 67)
            {
                int baseSprite = ((aura >= 65) ? 65 : 63);
                int localSide = ((CurrentOwnerSlot() >= 0) ? CurrentOwnerSlot() : 0);
                int sprite = baseSprite + ((side != localSide) ? 1 : 0);
                if (sprite != aura && SpriteLibrary.IsUnitAvailable(sprite))
                {
                    creep.ApplyAura(sprite);
                }
            }
        }
        else if (creep.OwnerId < 0)
        {
            global::Game.TileEntry nearest = null;
            // Only rooms within 2.5 tiles count. With 64-pixel tiles, the limit is 160 units,
            // compared squared as 25600. With no room in range, the creature gets no home and no
            // range scaling.
            float nearestDistance = tileSize * 2.5f * (tileSize * 2.5f);
            foreach (global::Game.TileEntry room in tileMap.GetRoomDescriptors())
            {
                float distance = Vector2.DistanceSquared(position, TileToWorld(room.Cell));
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = room;
                }
            }
            if (nearest == null)
            {
                return;
            }
            // HandleCreepDeath uses HomeAreaId as an index into GetRoomDescriptors(), so this Id
            // has to line up with that list.
            creep.HomeAreaId = nearest.Id;
            creep.Hover = position;
            switch (nearest.Kind)
            {
            case global::Game.CreepKind.A:
                creep.ScaleRange(1.25f);
                break;
            case global::Game.CreepKind.B:
                creep.ScaleRange(1.45f);
                break;
            case global::Game.CreepKind.a:
                creep.ScaleRange(1.85f);
                break;
            case global::Game.CreepKind.b:
            case global::Game.CreepKind.C:
                creep.ScaleRange(2.05f);
                break;
            case global::Game.CreepKind.c:
                creep.ScaleRange(2.7f);
                break;
            }
        }
    }

    /// <summary>
    /// Prices a creature's death from its lane or home room and its recorded wave. Gold goes out as
    /// event 5 to the credited killer; experience goes directly to the local hero when nearby. Room
    /// kinds b, C and c also start a timed buff through ShowFloatingBanner.
    /// </summary>
    private void HandleCreepDeath(global::Game.Creature creep)
    {
        if (creep == null || !Active)
        {
            return;
        }
        // Rewards grow by 4% per wave after the first. Ticks 26 gives a scale of 2.0, so a lane
        // creature is worth 32 gold and 28 experience before the experience cut below.
        double scale = 1.0 + 0.04 * ((global::System.Math.Clamp(creep.Ticks, 1, 100)) - 1);
        int goldReward;
        int xpReward;
        global::Game.CreepKind? kind = null;
        if (creep.OrderSlot >= 0)
        {
            goldReward = (int)(16.0 * scale);
            xpReward = (int)(14.0 * scale);
        }
        else
        {
            // A room creature whose home index is out of range yields no gold, no experience and
            // no buff.
            if (creep.HomeAreaId < 0 || creep.HomeAreaId >= tileMap.GetRoomDescriptors().Count)
            {
                return;
            }
            kind = tileMap.GetRoomDescriptors()[creep.HomeAreaId].Kind;
            switch (kind)
            {
            case global::Game.CreepKind.A:
                goldReward = (int)(22.0 * scale);
                xpReward = (int)(20.0 * scale);
                break;
            case global::Game.CreepKind.a:
                goldReward = (int)(85.0 * scale);
                xpReward = (int)(70.0 * scale);
                break;
            case global::Game.CreepKind.B:
                goldReward = (int)(42.0 * scale);
                xpReward = (int)(35.0 * scale);
                break;
            case global::Game.CreepKind.c:
                goldReward = (int)(320.0 * scale);
                xpReward = (int)(350.0 * scale);
                break;
            default:
                goldReward = (int)(130.0 * scale);
                xpReward = (int)(120.0 * scale);
                break;
            }
        }
        // Experience is cut to about a third and rounded, but never drops below 1. In the example,
        // 28 becomes 9.
        xpReward = global::System.Math.Max(1, (int)global::System.Math.Round((double)(float)xpReward * 0.33333333730697632));
        // Gold is broadcast only when there is no battle object or pbw is true. It is withheld
        // when the killer is on the same side as a lane creature.
        if (ActiveBattle == null || ActiveBattle.pbw)
        {
            int killer = GetKillerId(creep);
            bool sameSide = creep.OrderSlot >= 0 && GetOwnerSlot(killer) == GetOwnerSlot(creep.OwnerId);
            if (killer >= 0 && goldReward > 0 && !sameSide)
            {
                // X goes in the high 32 bits and Y, as an unsigned 32-bit value, in the low bits,
                // so negative Y survives the unpacking in event 5.
                long packedPosition = ((long)(int)creep.Position.X << 32) | (uint)(int)creep.Position.Y;
                BroadcastEvent((byte)5, killer, goldReward, packedPosition);
            }
        }
        Hero hero = Hero;
        if (hero == null || hero.IsDead())
        {
            return;
        }
        // Experience needs a living local hero within 1600 units of the death, whoever landed the
        // kill.
        if (Vector2.Distance(hero.Position, creep.Position) > 1600f)
        {
            return;
        }
        // Lane creatures on the local player's own side give no experience.
        if (creep.OrderSlot >= 0 && GetOwnerSlot(creep.OwnerId) == CurrentOwnerSlot())
        {
            return;
        }
        RewardHero(0, xpReward, creep.Position);
        if (!kind.HasValue)
        {
            return;
        }
        // Each buff kind sets its own timer: ambientR for b, ambientG for C and ambientB for c.
        // UpdateHero turns a running timer into stat bonuses.
        switch (kind.GetValueOrDefault())
        {
        case global::Game.CreepKind.b:
            ShowFloatingBanner(ref ambientR, Localization.LocalizedText.Kw(), new Microsoft.Xna.Framework.Color(255, 140, 60));
            break;
        case global::Game.CreepKind.C:
            ShowFloatingBanner(ref ambientG, Localization.LocalizedText.KX(), new Microsoft.Xna.Framework.Color(130, 215, 255));
            break;
        case global::Game.CreepKind.c:
            ShowFloatingBanner(ref ambientB, Localization.LocalizedText.Kx(), new Microsoft.Xna.Framework.Color(220, 150, 255), 120f);
            break;
        }
    }

    /// <summary>
    /// Returns the creature's Focus as the killer only when IsReady2 is false, Focus is not
    /// negative, and the focus was set within the last 6 seconds; otherwise it returns -1.
    /// </summary>
    private int GetKillerId(global::Game.Creature creep)
    {
        if (creep == null || creep.IsReady2 || creep.Focus < 0)
        {
            return -1;
        }
        if ((double)(Elapsed().TotalSeconds - creep.FocusTime) > 6.0)
        {
            return -1;
        }
        return creep.Focus;
    }

    /// <summary>
    /// Handles event 5 for the local player. Unlike RewardHero, it does not require a living hero;
    /// the amount is amplified by GetScreen() when that exists.
    /// </summary>
    private void AwardGold(int amount, Microsoft.Xna.Framework.Vector2 position)
    {
        if (amount <= 0 || Player == null)
        {
            return;
        }
        Hero screen = GetScreen();
        if (screen != null)
        {
            amount = screen.AmplifyValue(amount);
        }
        // Gold is summed in 64 bits and capped at int.MaxValue, so large rewards saturate instead
        // of wrapping negative.
        Player.ltd = (int)global::System.Math.Min((long)Player.ltd + (long)amount, 2147483647L);
        // comboIndex cycles through 0 to 7 and is appended to the popup's first argument, so
        // consecutive popups get values that repeat only every eight.
        comboIndex = (comboIndex + 1) % 8;
        global::Gameplay.Ui.FloatingText.A(Localization.LocalizedText.KY() + comboIndex.ToString(), Localization.LocalizedText.bm() + amount + Localization.LocalizedText.Ky(), position + new Vector2(0f, -90f), new Microsoft.Xna.Framework.Color(255, 215, 90), false, false, null, false, false, 1.25f, false, 0f);
        Particles()?.SpawnParticles(position, 6, new Color(255, 215, 90), 0.9f);
        global::Boss.SoundPlayer.A(Hud.Effect27() ?? Hud.Effect15(), 0.5f, null, null, 5000f);
    }

    /// <summary>
    /// Starts or restarts a buff timer, measured in seconds because UpdateHero counts it down by
    /// frame time, and shows a popup and particles above the hero. The timer is set even when there
    /// is no hero.
    /// </summary>
    private void ShowFloatingBanner(ref float timer, string text, Microsoft.Xna.Framework.Color color, float duration = 90f)
    {
        timer = duration;
        Hero hero = Hero;
        if (hero == null)
        {
            return;
        }
        global::Gameplay.Ui.FloatingText.A(Localization.LocalizedText.KZ(), text, hero.Position + new Vector2(0f, -200f), color, false, false, null, false, false, 1.6f, false, 0f);
        Particles()?.SpawnGlowingSpiralParticles(hero.Position, 16, color, 1.4f);
    }

    /// <summary>
    /// Grants gold and/or experience to the local hero. Nothing is granted while the hero is absent
    /// or dead, and zero amounts are skipped.
    /// </summary>
    private void RewardHero(int gold, int xp, Microsoft.Xna.Framework.Vector2 position)
    {
        Hero hero = Hero;
        if (hero == null || hero.IsDead())
        {
            return;
        }
        if (gold > 0)
        {
            gold = hero.AmplifyValue(gold);
            Player.ltd = (int)global::System.Math.Min((long)Player.ltd + (long)gold, 2147483647L);
            comboIndex = (comboIndex + 1) % 8;
            global::Gameplay.Ui.FloatingText.A(Localization.LocalizedText.KY() + comboIndex.ToString(), Localization.LocalizedText.bm() + gold + Localization.LocalizedText.Ky(), position + new Vector2(0f, -90f), new Microsoft.Xna.Framework.Color(255, 215, 90), false, false, null, false, false, 1f, false, 0f);
        }
        if (xp > 0)
        {
            hero.GainXp(xp, true);
        }
    }

    /// <summary>
    /// Remembers the last hotkey and when it was recorded. If the hero dies within 10 seconds,
    /// UpdateHero reports this value as the killer.
    /// </summary>
    internal void RecordHotkey(int hotkey)
    {
        if (!IsEndlessMode())
        {
            return;
        }
        lastHotkey = hotkey;
        cooldownLeft = Elapsed().TotalSeconds;
    }

    /// <summary>
    /// The event is handled locally first, so it takes effect even without a battle object, and is
    /// then passed to ActiveBattle when there is one.
    /// </summary>
    private void BroadcastEvent(byte eventType, int subject, int other, long payload)
    {
        HandleEvent(eventType, subject, other, payload);
        ActiveBattle?.A(eventType, subject, other, payload);
    }

    /// <summary>
    /// Applies match events in endless mode only. Type 1 is a hero death, 2 is a retired cell, 3
    /// locks SelectedLane, 4 and 5 are local-player deliveries, and 6 bumps a layer counter.
    /// </summary>
    internal void HandleEvent(byte eventType, int subject, int other, long payload)
    {
        if (!IsEndlessMode())
        {
            return;
        }
        switch (eventType)
        {
        // For type 1, subject is the victim's id and other is the killer's id, or negative when
        // none was credited. The opposite side of the victim's side is counted.
        case 1:
        {
            int victimSide = GetOwnerSlot(subject);
            if (victimSide < 0)
            {
                return;
            }
            int killerSide = 1 - victimSide;
            SideAttacks[killerSide]++;
            GetOrCreateCounter(subject).row++;
            if (other >= 0)
            {
                GetOrCreateCounter(other).column++;
            }
            string killerLabel = ((other >= 0) ? (Localization.LocalizedText.Gm() + other) : Localization.LocalizedText.Kz());
            Messages.Add($"{Localization.LocalizedText.iA()}{killerLabel}{Localization.LocalizedText.kA()}{subject}{Localization.LocalizedText.FL()}{GetOwnerTag(victimSide)}{Localization.LocalizedText.gi()}");
            LogTimes.Add(0f);
            if (Player == null || CurrentOwnerSlot() != killerSide)
            {
                break;
            }
            // The credited killer, if it is the local player, gets the full 400 gold and a kill.
            // Otherwise a living local hero within 1600 units of the victim's remote hero gets
            // 160.
            int bounty = 400;
            if (other == Player.A())
            {
                Kills++;
                RewardHero(bounty, 0, Hero?.Position ?? Player.lte);
                Hero?.TickRefresh();
            }
            else if (Hero != null && !Hero.IsDead() && ActiveBattle != null && ActiveBattle.G().TryGetValue(subject, out var remoteHero) && remoteHero != null && Vector2.Distance(Hero.Position, remoteHero.Position) <= 1600f)
            {
                RewardHero(bounty * 2 / 5, 0, Hero.Position);
                // The assist is sent as event 6, which also runs locally and raises this player's
                // layer counter.
                BroadcastEvent((byte)6, Player.A(), subject, 0L);
            }
            break;
        }
        case 6:
            GetOrCreateCounter(subject).layer++;
            break;
        // subject is clamped to side 0 or 1. other equal to 1 selects the label used for the north
        // point's loss.
        case 2:
        {
            int side = global::System.Math.Clamp(subject, 0, 1);
            SideBreaches[side]++;
            string structureLabel = ((other == 1) ? Localization.LocalizedText.kB() : Localization.LocalizedText.ka());
            Messages.Add($"{Localization.LocalizedText.iA()}{GetOwnerTag(side)}{Localization.LocalizedText.kb()}{structureLabel}{Localization.LocalizedText.kC()}");
            LogTimes.Add(0f);
            global::Game.Ui.Notifier.A(GetOwnerTag(side) + Localization.LocalizedText.DK() + structureLabel + Localization.LocalizedText.kc(), null, ((side == CurrentOwnerSlot()) ? global::Game.Ui.Kind.Kind3 : global::Game.Ui.Kind.Kind2), 5f, null);
            if (other == 0 && CurrentOwnerSlot() == 1 - side && Hero != null && !Hero.IsDead())
            {
                // When a levelled cell other than the north point falls, the local hero on the
                // opposing side gets 150 + 8 × wave gold, e.g. 230 at wave 10, plus TierStat()
                // experience.
                RewardHero(150 + 8 * GetCurrentWave(), Hero.TierStat(), Hero.Position);
            }
            break;
        }
        case 5:
            if (Player != null && subject == Player.A())
            {
                // Reverses HandleCreepDeath's packing: the high half gives X and the low half,
                // cast back to int, gives Y.
                AwardGold(other, new Vector2((float)(int)(payload >> 32), (float)(int)(payload & 0xFFFFFFFFu)));
            }
            break;
        case 4:
            if (Player != null && subject == Player.A())
            {
                // other carries one value in its low byte and another in the bits above it, and
                // payload carries two 32-bit values, all passed to ApplyTowerEvent.
                ApplyTowerEvent(other & 0xFF, other >> 8, (int)(payload >> 32), (int)(payload & 0xFFFFFFFFu));
            }
            break;
        case 3:
            // The first type 3 event wins; later ones are ignored, so the selected side cannot
            // change.
            if (SelectedLane >= 0)
            {
                break;
            }
            SelectedLane = global::System.Math.Clamp(subject, 0, 1);
            ActionQueue.b();
            Messages.Add(Localization.LocalizedText.iA() + GetOwnerTag(SelectedLane) + Localization.LocalizedText.kD());
            LogTimes.Add(0f);
            break;
        }
    }

    /// <summary>
    /// Frame update for the local hero: aim marking, passive gold, buff timers and bonuses,
    /// unsticking from blocked tiles, and the death-to-respawn cycle.
    /// </summary>
    private void UpdateHero(float delta)
    {
		double now = Elapsed().TotalSeconds;
		UpdateStatsSnapshot(delta);
		// The target mark is refreshed only while the hero lives and no UI state from
		// ActionQueue.a() or actionTimer is open. The mouse position goes through Camera.b and,
		// when Camera.lxv is set, also through Camera.B.
		if (IsActive2() && Hero != null && !Hero.IsDead() && tileMap != null && Camera != null && !ActionQueue.a() && !actionTimer.IsOpen())
		{
		        MouseState mouseState2 = Mouse.GetState();
		        Vector2 vector = Camera.b(new Vector2(mouseState2.X, mouseState2.Y));
		        Vector2 aimPoint = (global::Game.Camera.lxv ? global::Game.Camera.B(vector.X, vector.Y) : vector);
		        Hero.RefreshTargetMark(vector, aimPoint, tileMap);
		}
		// Passive income is 2 gold per second, with the fractional part carried between frames. At
		// 60 frames per second, each frame adds about 0.033, so one gold is paid roughly every 30
		// frames.
		if (Active && SelectedLane < 0 && Player != null)
        {
            manaRegen += 2f * delta;
            int income = (int)manaRegen;
            if (income > 0)
            {
                manaRegen -= (float)income;
                Player.ltd = (int)global::System.Math.Min((long)Player.ltd + (long)income, 2147483647L);
            }
        }
        // Buff timers can end slightly below zero; only their sign is read.
        if (ambientR > 0f)
        {
            ambientR -= delta;
        }
        if (ambientG > 0f)
        {
            ambientG -= delta;
        }
        if (ambientB > 0f)
        {
            ambientB -= delta;
        }
        Hero hero = Hero;
        if (hero != null && !hero.IsDead())
        {
            deathHandled = false;
            // Bonuses are rebuilt from the timers every frame, so an expired timer removes its
            // bonus at once. ambientB adds 0.15 to both crit and armour on top of the other two
            // timers.
            hero.CritBonus = ((ambientR > 0f) ? 0.2f : 0f) + ((ambientB > 0f) ? 0.15f : 0f);
            hero.ArmorFlat = ((ambientG > 0f) ? 0.25f : 0f) + ((ambientB > 0f) ? 0.15f : 0f);
            hero.CV = ((ambientG > 0f) ? 0.12f : 0f);
            Vector2 anchor = hero.AnchorPosition();
            // A hero anchored on a blocked tile is moved to the nearest open tile, searched with
            // limit 12, with its HeroOffset subtracted so the anchor lands on that tile.
            if (tileMap.IsBlockedAt(anchor.X, anchor.Y))
            {
                Point cell = new Point((int)(anchor.X / tileMap.TileSize()), (int)(anchor.Y / tileMap.TileSize()));
                hero.Position = TileToWorld(tileMap.FindNearestOpenTile(cell, 12)) - hero.HeroOffset();
            }
            UpdateCoreAura(hero, delta);
            return;
        }
        // Dead or absent hero: the death is processed once, guarded by deathHandled, which resets
        // only while a living hero is present. GetScreen() supplies the stats for it.
        Hero screen = GetScreen();
        if (screen == null)
        {
            return;
        }
        if (!deathHandled)
        {
            deathHandled = true;
            Deaths++;
            // The respawn delay is 5 s plus 0.3 s per tier, capped at 40 s. Tier 50 waits 20 s;
            // tier 120 would give 41 and is capped.
            countdownTotal = now + global::System.Math.Min(40.0, 5.0 + 0.3 * (screen.TierLevel()));
            ambientR = (ambientG = (ambientB = 0f));
            screen.CritBonus = (screen.ArmorFlat = (screen.CV = 0f));
            screen.ClearTransientEffects();
            screen.SecondWindPending = screen.CountTrait(global::EvvaBex.ItemTrait.TaxSnowball) > 0f;
            // The remembered hotkey counts as the killer only if it was recorded within the last
            // 10 seconds, and it is consumed either way.
            int killer = ((now - cooldownLeft <= 10.0) ? lastHotkey : (-1));
            lastHotkey = -1;
            if (Active)
            {
                BroadcastEvent((byte)1, Player.A(), killer, (long)screen.TierLevel());
            }
            Player.lte = GetSpawnPosition(CurrentOwnerSlot(), Player.A());
        }
        // Respawn needs the deadline to have passed, Hero to be null with a PendingHero waiting,
        // and no lane selected. countdownTotal is set to -1 so this runs once per death.
        if (countdownTotal >= 0.0 && now >= countdownTotal && Hero == null && PendingHero != null && SelectedLane < 0)
        {
            countdownTotal = -1.0;
            Vector2 spawn = GetSpawnPosition(CurrentOwnerSlot(), Player.A()) - PendingHero.HeroOffset();
            PendingHero.ResetState(spawn);
            Hero = PendingHero;
            PendingHero = null;
            Hero.ResetSpecialEffects();
            SetPlacementMode(true);
            ActiveBattle?.A(Player.A(), (byte)(int)Hero.Class(), spawn);
            ActiveBattle?.a(Player.A(), Hero);
            Messages.Add(Localization.LocalizedText.iA() + Hero.ClassTitle() + Localization.LocalizedText.kd());
            LogTimes.Add(0f);
        }
    }
}
}
