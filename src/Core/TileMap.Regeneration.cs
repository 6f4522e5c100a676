/*
 * Builds, resets and decorates the tile grid, and maps cells to textures. Grid codes are 0 for
 * walkable floor, 1 for walls (tracked in Openings) and 2 for filler. BuildMap makes a seeded cave
 * in the 74×74 square centred on tile (45,81): it carves ellipses, keeps only floor connected to
 * the centre, wraps the floor in a wall band via ReserveNearby, sorts border-connected walls into
 * Markers or filler, then scatters overlays. ResetLayout instead builds a fixed circular arena in
 * the same square. Decorate edits a region around (22,18). Random draw order decides every later
 * roll, so reordering draws changes the whole output for a seed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Effects2;

namespace Core;

public partial class TileMap
{
    /// <summary>
    /// Returns without work outside editing mode. The fixed seed makes repeated calls on the same
    /// grid give the same result. Phase one erodes a ring of walls into blocked animated floor;
    /// phase two places crystals, glows, decorations and props.
    /// </summary>
    internal void Decorate()
    {
        if (!IsEditing()) return;
        Random random = new Random(20261111);
        Texture2D[] crystals = BiomeData.WeatherKind switch
        {
            WeatherType.Ash => textures.SliderFrames,
            WeatherType.Frost => textures.ScrollFrames,
            WeatherType.Storm => textures.EdgeFrames,
            _ => textures.ButtonFrames
        };
        // Falls back to the button frames when the weather-specific set is null or empty.
        // hasCrystals still guards the case where that fallback is empty too.
        if (crystals == null || crystals.Length == 0) crystals = textures.ButtonFrames;
        bool hasCrystals = !IsoGrid.ExternalProjectorEnabled && (crystals != null ? crystals.Length : 0) > 0;
        bool hasGlows = !IsoGrid.ExternalProjectorEnabled && (textures.ToggleFrames?.Length ?? 0) > 0;
        animatedProps.Clear();
        blockedCells.Clear();
        // The erosion phase runs only when fill frames exist. frameCount below is their length, so
        // random.Next(frameCount) is always a valid frame index.
        if (GameSession.GetInstance().textures?.FillFrames is { Length: > 0 })
        {
            // With centre (22,18) and reach 20: minX = max(2,2) = 2, maxX = min(width-3,42), minY
            // = max(2,-2) = 2, maxY = min(41,38) = 38.
            int minX = Math.Max(2, 22 - 20), maxX = Math.Min(width - 3, 22 + 20);
            int minY = Math.Max(2, 18 - 20), maxY = Math.Min(41, 18 + 20);
            int frameCount = GameSession.GetInstance().textures.FillFrames.Length;
            for (int x = minX; x <= maxX; x++)
            {
                for (int y = minY; y <= maxY; y++)
                {
                    Point cell = new Point(x, y);
                    // A cell qualifies if it is a wall still listed in Openings, or was eroded
                    // before, and lies outside the spawn zone. Eroded cells stay candidates on
                    // later calls even though they are now floor.
                    if (!(grid[x, y] == 1 && Openings.Contains(cell) || erodedCells.Contains(cell)) || IsInSpawnZone(x, y)) continue;
                    float distance = Vector2.Distance(new Vector2(x, y), new Vector2(22f, 18f));
                    // Only the ring between 13.5 and 18 tiles from (22,18) is eroded.
                    if (distance < 13.5f || distance > 18f) continue;
                    grid[x, y] = 0;
                    Openings.Remove(cell);
                    erodedCells.Add(cell);
                    // 65% of eroded cells become blocked and get an animated prop with a random
                    // frame and a scale in [0.52, 0.80).
                    if (random.NextDouble() <= 0.65)
                    {
                        blockedCells.Add(cell);
                        animatedProps.Add((cell, random.Next(frameCount), 0.52f + (float)random.NextDouble() * 0.28f));
                    }
                    else
                    {
                        // These two draws match the two draws of the other branch, so each eroded
                        // cell uses the same number of rolls. Later rolls stay aligned whatever
                        // the outcome.
                        random.Next();
                        random.Next();
                    }
                }
            }
            // Sorts the props with the shared comparer once all of them are collected.
            animatedProps.Sort(SortHelpers.Instance.CompareWeightedSums);
            // The padded area runs from minX-5 to maxX+5, and likewise for y. The wall band then
            // also covers floor opened at the edge of the ring.
            ReserveNearby(minX - 5, minY - 5, maxX - minX + 11, maxY - minY + 11);
            // Re-lists every wall in the padded area in Openings, including walls that
            // ReserveNearby just created.
            for (int x = Math.Max(0, minX - 5); x <= Math.Min(width - 1, maxX + 5); x++)
                for (int y = Math.Max(0, minY - 5); y <= Math.Min(height - 1, maxY + 5); y++)
                    if (grid[x, y] == 1) Openings.Add(new Point(x, y));
        }
        // startX = max(0,-3) = 0, endX = min(width-1,47), startY = max(0,-7) = 0, endY =
        // min(41,43) = 41.
        int startX = Math.Max(0, 22 - 25), endX = Math.Min(width - 1, 22 + 25);
        int startY = Math.Max(0, 18 - 25), endY = Math.Min(41, 18 + 25);
        for (int x = startX; x <= endX; x++)
        {
            for (int y = startY; y <= endY; y++)
            {
                if (IsInSpawnZone(x, y)) continue;
                Point cell = new Point(x, y);
                int tile = grid[x, y];
                float distance = Vector2.Distance(new Vector2(x, y), new Vector2(22f, 18f));
                if (tile == 1)
                {
                    // Targets walls with no open tile within radius 2 but one within radius 4, as
                    // tested by HasOpenTileNearby. They move from Openings to Markers, and the
                    // duplicate check keeps Markers unique.
                    if (!HasOpenTileNearby(x, y, 2) && HasOpenTileNearby(x, y, 4))
                    {
                        if (!Markers.Contains(cell)) Markers.Add(cell);
                        Openings.Remove(cell);
                        // A 55% roll places a crystal. CornerTexture is drawn larger at 1.9, the
                        // rest at 1.32. A failed roll removes any older crystal from the cell.
                        if (hasCrystals && random.NextDouble() <= 0.55)
                        {
                            Texture2D crystal = crystals[random.Next(crystals.Length)];
                            float scale = crystal == textures.CornerTexture ? 1.9f : 1.32f;
                            Highlights[cell] = (crystal, scale, true, default(Color));
                        }
                        else Highlights.Remove(cell);
                    }
                    else if (distance <= 15.0 && Openings.Contains(cell) && random.NextDouble() <= 0.12)
                        decorations[cell] = PickRandomTexture(random);
                }
                else if (tile == 0 && distance <= 12.0)
                {
                    // The glow ring spans distances 10.1 to 11.2.
                    if (distance >= 10.1f && distance <= 11.2f)
                    {
                        // All three values are drawn before any check. The draw count is then
                        // fixed whether or not hasGlows or occupancy allow a glow.
                        bool hit = random.NextDouble() <= 0.100; int colorPick = random.Next(3), frameRoll = random.Next(1000);
                        if (hit && hasGlows && !IsOccupied(cell))
                            Highlights[cell] = (textures.ToggleFrames[frameRoll % textures.ToggleFrames.Length], 0.96f, false, colorPick == 0 ? new Color(255, 60, 50) : colorPick == 1 ? new Color(190, 80, 255) : new Color(90, 255, 110));
                    }
                    else if (distance < 10.1f)
                    {
                        // Floor inside radius 10.1 draws two values, then places a prop on a 10%
                        // roll if the cell is free. A null prop texture leaves the cell empty.
                        bool hit = random.NextDouble() <= 0.100; int propPick = random.Next(6);
                        if (hit && !IsOccupied(cell))
                        {
                            Texture2D prop = propPick switch { 0 => textures.GetTexture69(), 1 => textures.GetTexture70(), 2 => textures.GetTexture71(), 3 => textures.GetTexture72(), 4 => textures.GetSprite01(), _ => textures.GetSprite02() };
                            if (prop is not null) Props[cell] = prop;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Covers x 8..81 and y 44..117, the same square the rebuild loops clear and fill.
    /// </summary>
    public Rectangle MapBounds() => new Rectangle(45 - 37, 81 - 37, 74, 74);

    /// <summary>
    /// BuildMap must finish the grid before room rectangles and edge flags are built from it.
    /// </summary>
    public void Regenerate(int seed)
    {
        if (!IsEditing()) return;
        BuildMap(seed); BuildRoomRects(); BuildEdgeFlags();
    }

    /// <summary>
    /// Column 39 or 51 on row 81, with 0.5 added so the pixel position is the tile's centre.
    /// </summary>
    public Vector2 GetSidePosition(bool left) => new Vector2((45 + (left ? -6 : 6) + 0.5f) * tileSize, (81 + 0.5f) * tileSize);

    /// <summary>
    /// Builds a fixed arena with no randomness: a floor disc of radius 12 with two small pillars, a
    /// wall band, and a pattern of blocked tiles near the rim.
    /// </summary>
    public void ResetLayout()
    {
        if (!IsEditing()) return;
        // Drops markers inside the playable area before the square is reset.
        Markers.RemoveAll(SortHelpers.Instance.IsInPlayableArea);
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
            {
                // Resets every cell to filler and strips all overlays, so nothing from the earlier
                // layout survives.
                Point cell = new Point(x, y); grid[x, y] = 2;
                Openings.Remove(cell); decorations.Remove(cell); floorTextures.Remove(cell); Highlights.Remove(cell); blockedTiles.Remove(cell); Props.Remove(cell);
            }
        // The 33..57 by 69..93 box is the bounding box of the radius-12 disc around (45,81).
        for (int x = 33; x <= 57; x++)
            for (int y = 69; y <= 93; y++)
            {
                int dx = x - 45, dy = y - 81;
                if (dx * dx + dy * dy <= 12 * 12) grid[x, y] = 0;
            }
        (int, int)[] pillars = [(0, -6), (0, 6)];
        foreach (var (dx, dy) in pillars)
        {
            for (int offsetX = -1; offsetX <= 1; offsetX++)
                for (int offsetY = -1; offsetY <= 1; offsetY++)
                    if (Math.Abs(offsetX) + Math.Abs(offsetY) <= 1) grid[45 + dx + offsetX, 81 + dy + offsetY] = 1;
        }
        // Turns filler within 4 cells of the disc into walls. The loop after it lists those walls
        // in Openings.
        ReserveNearby(45 - 37, 81 - 37, 74, 74);
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
                if (grid[x, y] == 1) Openings.Add(new Point(x, y));
        // Blocks floor cells where (3x+5y) % 7 == 0 and the squared distance is at least 121,
        // leaving only the rim between radius 11 and 12. For example, (34,79) gives 102+395 = 497
        // = 7·71 and 121+4 = 125 ≥ 121, so it is blocked.
        for (int x = 33; x <= 57; x++)
            for (int y = 69; y <= 93; y++)
                if (grid[x, y] == 0 && (x * 3 + y * 5) % 7 == 0)
                {
                    int dx = x - 45, dy = y - 81;
                    if (dx * dx + dy * dy >= 121) blockedTiles.Add(new Point(x, y));
                }
        // Origin is the pixel centre of tile (45,81). The parallax of 12 tiles matches the disc
        // radius.
        SetOrigin(new Vector2((45 + 0.5f) * tileSize, (81 + 0.5f) * tileSize));
        SetParallax(12 * tileSize);
        homePosition = new Vector2(45 * tileSize + tileSize / 2f, 81 * tileSize + tileSize / 2f);
        BuildRoomRects(); BuildEdgeFlags();
    }

    // ── seeded map generation ──

    private void BuildMap(int seed)
    {
        // context carries the owner and the seeded Random into each CarveEllipse, ScatterBlob and
        // FloodEnqueueTile call. random is the same object, so every draw in this method comes
        // from one sequence.
        GenerationContext context = default;
        context.Owner = this;
        context.Random = new Random(seed);
        Random random = context.Random;
        bool special = BiomeData.IsSpecial;
        // Clears markers in the playable bounds before the square is reset, as ResetLayout does.
        Markers.RemoveAll(SortHelpers.Instance.IsInPlayableBounds);
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
            {
                Point cell = new Point(x, y); grid[x, y] = 2;
                Openings.Remove(cell); decorations.Remove(cell); floorTextures.Remove(cell); Highlights.Remove(cell); blockedTiles.Remove(cell); Props.Remove(cell);
            }
        // Core radius is in [10,13). Each axis of the core ellipse is scaled by a factor in
        // [0.85,1.25).
        float coreRadius = 10 + (float)random.NextDouble() * 3f;
        CarveEllipse(45, 81, coreRadius * (0.85f + (float)random.NextDouble() * 0.4f), coreRadius * (0.85f + (float)random.NextDouble() * 0.4f), ref context);
        // Next's upper bound is exclusive, so there are six to nine arms.
        int armCount = random.Next(6, 10);
        for (int arm = 0; arm < armCount; arm++)
        {
            float size = 6 + (float)random.NextDouble() * 6, angle = (float)(random.NextDouble() * Math.PI * 2);
            // An arm's reach runs from 8 up to 8 + (23 − size). A size of 6 gives a reach in
            // [8,25); a size of 12 gives [8,19).
            float reach = 8 + (float)random.NextDouble() * (34 - size - 3 - 8);
            float armX = 45 + MathF.Cos(angle) * reach, armY = 81 + MathF.Sin(angle) * reach;
            CarveEllipse(armX, armY, size * (0.8f + (float)random.NextDouble() * 0.5f), size * (0.8f + (float)random.NextDouble() * 0.5f), ref context);
            float pathWidth = 2.5f + (float)random.NextDouble() * 1.2f;
            // steps is floor(reach·1.5)+1, so the stamps sit less than 0.67 tiles apart, while the
            // corridor circles have radius 2.5 to 3.7. They overlap into a continuous corridor
            // from the centre (t=0) to the arm centre (t=1).
            for (int steps = (int)(reach * 1.5f) + 1, step = 0; step <= steps; step++)
            {
                float t = (float)step / steps;
                CarveEllipse(45 + (armX - 45) * t, 81 + (armY - 81) * t, pathWidth, pathWidth, ref context);
            }
        }
        int blobCount = random.Next(3, 6);
        // Three to five scattered blobs of radius 2 to 4.5, then two or three small ones. Special
        // biomes add ten to fourteen more.
        for (int blob = 0; blob < blobCount; blob++) { float radius = 2 + (float)random.NextDouble() * 2.5f; ScatterBlob(radius, 8, 34 - radius - 8, ref context); }
        int smallBlobCount = random.Next(2, 4);
        for (int blob = 0; blob < smallBlobCount; blob++) ScatterBlob(1.5f + (float)random.NextDouble(), 7, 17, ref context);
        int extraBlobCount = special ? random.Next(10, 15) : 0;
        for (int blob = 0; blob < extraBlobCount; blob++) ScatterBlob(1.2f + (float)random.NextDouble() * 1.8f, 7, 29, ref context);
        HashSet<Point> reachable = new HashSet<Point>();
        Queue<Point> queue = new Queue<Point>();
        // The centre is forced to floor so the flood always has a start cell.
        Point center = new Point(45, 81); grid[center.X, center.Y] = 0; reachable.Add(center); queue.Enqueue(center);
        // Breadth-first flood over 4-connected floor inside the square. reachable.Add returns
        // false for cells already seen, so no cell is queued twice.
        while (queue.Count > 0)
        {
            var current = queue.Dequeue();
            Span<Point> neighbours = [new Point(current.X + 1, current.Y), new Point(current.X - 1, current.Y), new Point(current.X, current.Y + 1), new Point(current.X, current.Y - 1)];
            foreach (var next in neighbours)
                if (next.X >= 45 - 37 && next.Y >= 81 - 37 && next.X < 45 + 37 && next.Y < 81 + 37 && grid[next.X, next.Y] == 0 && reachable.Add(next))
                    queue.Enqueue(next);
        }
        // Floor the centre cannot reach becomes wall, so no isolated pocket stays walkable.
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
                if (grid[x, y] == 0 && !reachable.Contains(new Point(x, y))) grid[x, y] = 1;
        ReserveNearby(45 - 37, 81 - 37, 74, 74);
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
                if (grid[x, y] == 1) Openings.Add(new Point(x, y));
        // A second flood starts from every border cell of the square through FloodEnqueueTile. It
        // then spreads through non-floor cells, marking walls and filler connected to the outside.
        FrontierState frontier = default;
        frontier.Visited = new HashSet<Point>();
        frontier.Frontier = new Queue<Point>();
        for (int x = 45 - 37; x < 45 + 37; x++) { FloodEnqueueTile(x, 81 - 37, ref context, ref frontier); FloodEnqueueTile(x, 81 + 37 - 1, ref context, ref frontier); }
        for (int y = 81 - 37; y < 81 + 37; y++) { FloodEnqueueTile(45 - 37, y, ref context, ref frontier); FloodEnqueueTile(45 + 37 - 1, y, ref context, ref frontier); }
        while (frontier.Frontier.Count > 0)
        {
            var current = frontier.Frontier.Dequeue();
            Span<Point> neighbours = [new Point(current.X + 1, current.Y), new Point(current.X - 1, current.Y), new Point(current.X, current.Y + 1), new Point(current.X, current.Y - 1)];
            foreach (var next in neighbours)
                if (next.X >= 45 - 37 && next.Y >= 81 - 37 && next.X < 45 + 37 && next.Y < 81 + 37 && grid[next.X, next.Y] != 0 && frontier.Visited.Add(next))
                    frontier.Frontier.Enqueue(next);
        }
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
            {
                Point cell = new Point(x, y);
                // An outside-connected wall keeps its wall status and joins Markers only if floor
                // lies within the 5×5 box around it. Otherwise it becomes filler. Both cases leave
                // Openings.
                if (grid[x, y] == 1 && frontier.Visited.Contains(cell))
                {
                    bool nearOpen = false;
                    for (int dx = -2; dx <= 2 && !nearOpen; dx++)
                        for (int dy = -2; dy <= 2 && !nearOpen; dy++)
                        {
                            int nx = x + dx, ny = y + dy;
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height && grid[nx, ny] == 0) nearOpen = true;
                        }
                    if (nearOpen) { Markers.Add(cell); Openings.Remove(cell); }
                    else { grid[x, y] = 2; Openings.Remove(cell); }
                }
            }
        // Header frames are preferred; GetTextureArray2 is the fallback.
        Texture2D[] floorVariants = textures.HeaderFrames != null && textures.HeaderFrames.Length > 0 ? textures.HeaderFrames : textures.GetTextureArray2();
        Texture2D[] crystals = BiomeData.WeatherKind switch
        {
            WeatherType.Ash => textures.SliderFrames,
            WeatherType.Frost => textures.ScrollFrames,
            WeatherType.Storm => textures.EdgeFrames,
            _ => textures.ButtonFrames
        };
        if (crystals == null || crystals.Length == 0) crystals = textures.ButtonFrames;
        bool hasCrystals = !IsoGrid.ExternalProjectorEnabled && (crystals != null ? crystals.Length : 0) > 0;
        bool hasGlows = !IsoGrid.ExternalProjectorEnabled && (textures.ToggleFrames?.Length ?? 0) > 0;
        // Copies Markers into a set for fast lookups. It stays null without crystals, and the
        // hasCrystals check before Contains means it is never read then.
        HashSet<Point> wallEdges = hasCrystals ? new HashSet<Point>(Markers) : null;
        for (int x = 45 - 37; x < 45 + 37; x++)
            for (int y = 81 - 37; y < 81 + 37; y++)
            {
                Point cell = new Point(x, y);
                if (grid[x, y] == 1)
                {
                    // Edge walls get a crystal on a 70% roll. Other walls still in Openings get a
                    // decoration on a 3% roll.
                    if (hasCrystals && wallEdges.Contains(cell) && random.NextDouble() <= 0.7)
                    {
                        Texture2D crystal = crystals[random.Next(crystals.Length)];
                        float scale = crystal == textures.CornerTexture ? 1.9f : 1.32f;
                        Highlights[cell] = (crystal, scale, true, default(Color));
                    }
                    else if (Openings.Contains(cell) && random.NextDouble() <= 0.03) decorations[cell] = PickRandomTexture(random);
                }
                else if (grid[x, y] == 0)
                {
                    // Counts floor among all eight neighbours. touchesWall only considers
                    // orthogonal neighbours, and cells outside the grid count as neither.
                    int openNeighbours = 0; bool touchesWall = false;
                    for (int dx = -1; dx <= 1; dx++)
                        for (int dy = -1; dy <= 1; dy++)
                        {
                            if (dx == 0 && dy == 0) continue;
                            int nx = x + dx, ny = y + dy; bool inside = nx >= 0 && ny >= 0 && nx < width && ny < height;
                            if (inside && grid[nx, ny] == 0) openNeighbours++;
                            if (inside && grid[nx, ny] == 1 && (dx == 0 || dy == 0)) touchesWall = true;
                        }
                    int distX = Math.Abs(x - 45), distY = Math.Abs(y - 81);
                    // nearCenter is the 13×13 box around the centre. Blocked tiles, glows and
                    // floor variants are kept out of it, but props can still land there.
                    bool nearCenter = Math.Max(distX, distY) <= 6;
                    // The blocked-tile rule uses no random draw. The glow (3%), floor variant
                    // (3.5%) and prop (12%) branches each draw only when reached, so their order
                    // affects every later roll.
                    if (touchesWall && (x * 3 + y * 5) % 9 == 0 && !nearCenter) blockedTiles.Add(cell);
                    else if (openNeighbours == 8 && !nearCenter && hasGlows && random.NextDouble() <= 0.03)
                    {
                        int colorPick = random.Next(3);
                        Color glow = colorPick switch { 0 => new Color(255, 60, 50), 1 => new Color(190, 80, 255), _ => new Color(90, 255, 110) };
                        Highlights[cell] = (textures.ToggleFrames[random.Next(textures.ToggleFrames.Length)], 0.96f, false, glow);
                    }
                    else if (openNeighbours == 8 && !nearCenter && floorVariants != null && floorVariants.Length > 0 && random.NextDouble() <= 0.035) floorTextures[cell] = floorVariants[random.Next(floorVariants.Length)];
                    else if (random.NextDouble() <= 0.12)
                    {
                        int propPick = random.Next(6);
                        Texture2D prop = propPick switch { 0 => textures.GetTexture69(), 1 => textures.GetTexture70(), 2 => textures.GetTexture71(), 3 => textures.GetTexture72(), 4 => textures.GetSprite01(), _ => textures.GetSprite02() };
                        if (prop is not null) Props[cell] = prop;
                    }
                }
            }
        // Casts ten rays at evenly spaced angles, each jittered by up to 0.3 radians. Each ray
        // marches inward from distance 33 to 4 and records the tile rectangle of the first free,
        // unused floor cell, so a ray adds at most one entry.
        DecorBounds.Clear();
        for (int ray = 0; ray < 10; ray++)
        {
            float angle = MathHelper.TwoPi * ray / 10f + (float)random.NextDouble() * 0.3f;
            for (float distance = 37 - 4; distance >= 4; distance--)
            {
                int px = 45 + (int)Math.Round(Math.Cos(angle) * distance), py = 81 + (int)Math.Round(Math.Sin(angle) * distance);
                Point spot = new Point(px, py);
                if (px >= 0 && py >= 0 && px < width && py < height && grid[px, py] == 0 && !IsOccupied(spot) && !DecorBounds.ContainsKey(spot))
                { DecorBounds[spot] = new Rectangle(px * tileSize, py * tileSize, tileSize, tileSize); break; }
            }
        }
        // If no ray found a spot, tile (48,81) is used so DecorBounds is never empty.
        if (DecorBounds.Count == 0) { Point fallback = new Point(45 + 3, 81 + 0); DecorBounds[fallback] = new Rectangle(fallback.X * tileSize, fallback.Y * tileSize, tileSize, tileSize); }
        SetOrigin(new Vector2((45 + 0.5f) * tileSize, (81 + 0.5f) * tileSize));
        SetParallax(34f * tileSize);
        // Special biomes put the home position 5 tiles below the centre.
        int homeY = special ? 81 + 5 : 81;
        homePosition = new Vector2(45 * tileSize + tileSize / 2f, homeY * tileSize + tileSize / 2f);
    }

    /// <summary>
    /// For each floor cell in the rectangle, clipped to the grid, turns filler within 4 cells in
    /// both axes into wall. Floor and existing walls are never changed. For example, floor at
    /// (10,50) converts filler across 6..14 by 46..54.
    /// </summary>
    private void ReserveNearby(int left, int top, int areaWidth, int areaHeight)
    {
        int x0 = Math.Max(0, left), y0 = Math.Max(0, top), x1 = Math.Min(width, left + areaWidth), y1 = Math.Min(height, top + areaHeight);
        for (int x = x0; x < x1; x++)
            for (int y = y0; y < y1; y++)
                if (grid[x, y] == 0)
                    for (int dx = -4; dx <= 4; dx++)
                        for (int dy = -4; dy <= 4; dy++)
                        {
                            int nx = x + dx, ny = y + dy;
                            if (nx >= 0 && ny >= 0 && nx < width && ny < height && grid[nx, ny] == 2) grid[nx, ny] = 1;
                        }
    }

    // ── auto-tiling ──

    internal Texture2D GetCellTexture(int x, int y) => (IsAmbient() ? GetTopTexture() ?? GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(x, y), x, y)
        : IsLocked() ? PickEdgeTexture(x, y) ?? GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(x, y), x, y)
        : IsMarked() ? PickTileTexture(x, y) ?? GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(x, y), x, y)
        : GetIsDirty() ? PickCornerTexture(x, y) ?? GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(x, y), x, y) : GameSession.GetInstance().textures.PickTileInGroupByHash(GetTile(x, y), x, y));

    /// <summary>
    /// Uses one random draw only when variants exist. The GetTexture63 fallback draws nothing,
    /// which shifts later rolls.
    /// </summary>
    private Texture2D PickRandomTexture(Random random)
    {
        Texture2D[] variants = textures.GetTextureArray1();
        if (variants == null || variants.Length == 0) return textures.GetTexture63();
        return variants[random.Next(variants.Length)];
    }

    /// <summary>
    /// Counts orthogonal neighbours that are not floor, treating off-grid sides as blocked. For
    /// example, north and south blocked with east and west open gives region 2. The south-west and
    /// south-east corners reuse regions 6 and 7, flipped vertically. Three-sided cells fall through
    /// to region 1, as isolated cells do.
    /// </summary>
    private Rectangle GetTileSource(int x, int y, out SpriteEffects effects)
    {
        effects = SpriteEffects.None;
        bool north = y <= 0 || grid[x, y - 1] != 0;
        bool south = y >= height - 1 || grid[x, y + 1] != 0;
        bool west = x <= 0 || grid[x - 1, y] != 0;
        bool east = x >= width - 1 || grid[x + 1, y] != 0;
        int count = (north ? 1 : 0) + (south ? 1 : 0) + (west ? 1 : 0) + (east ? 1 : 0);
        if (count == 4) return ArtCatalog.SpriteSheetRegions[8]; if (count == 0) return ArtCatalog.SpriteSheetRegions[1];
        if (north && south && !east && !west) return ArtCatalog.SpriteSheetRegions[2]; if (east && west && !north && !south) return ArtCatalog.SpriteSheetRegions[3];
        if (north && west && !south && !east) return ArtCatalog.SpriteSheetRegions[4]; if (north && east && !south && !west) return ArtCatalog.SpriteSheetRegions[5];
        if (south && west && !north && !east) { effects = SpriteEffects.FlipVertically; return ArtCatalog.SpriteSheetRegions[6]; }
        if (south && east && !north && !west) { effects = SpriteEffects.FlipVertically; return ArtCatalog.SpriteSheetRegions[7]; }
        return ArtCatalog.SpriteSheetRegions[1];
    }

    /// <summary>
    /// Occupancy is checked first, then bounds, so only unoccupied in-grid floor counts as
    /// walkable.
    /// </summary>
    public bool IsWalkable(Point cell) { if (IsOccupied(cell)) return false; return cell.X >= 0 && cell.Y >= 0 && cell.X < width && cell.Y < height && grid[cell.X, cell.Y] == 0; }

    /// <summary>
    /// Gives a column: 44 for one lane, 41 and 47 for two, and for three lanes 41, 44 and 47 for
    /// lanes 0, 1 and any other.
    /// </summary>
    private static int GetLaneY(int lane, int laneCount) => laneCount <= 1 ? 44 : laneCount == 2 ? (lane == 0 ? 41 : 47) : lane == 1 ? 44 : lane == 0 ? 41 : 47;
    /// <summary>
    /// The lane's column centre, on the centre of row 13.
    /// </summary>
    public Vector2 GetLanePosition(int lane, int laneCount) => new Vector2((GetLaneY(lane, laneCount) + 0.5f) * tileSize, 13.5f * tileSize);

    /// <summary>
    /// Clears the lane paths: a base block, then rows 23 up to 13 as a straight strip and/or a
    /// fork, then a 3×3 pad at each lane's column on rows 12–14.
    /// </summary>
    public void SpreadFill(int laneCount)
    {
        if (!IsEditing() || grid is null) return;
        // Deferred spawn points are written as walls first, so the clearing below overrides any
        // that lie on the paths.
        FlushDeferred();
        laneCount = Math.Max(1, Math.Min(3, laneCount));
        for (int y = 24; y <= 29; y++) for (int x = 43; x <= 45; x++) ClearTile(x, y);
        // One lane gets the straight strip only, two lanes the fork only, three lanes both.
        bool straight = laneCount != 2, forked = laneCount >= 2;
        int length = 10;
        for (int step = 0; step <= length; step++)
        {
            int row = 23 - step;
            if (straight) for (int x = 43; x <= 45; x++) ClearTile(x, row);
            if (forked)
            {
                // spread goes 0, 1, 1, 2, 2, 2, 3… by step, capped at 3. At step 10 (row 13) the
                // strips are centred on 41 and 47, the two outer lane columns.
                int spread = Math.Min(3, step / 3 + (step > 0 ? 1 : 0)), leftX = 44 - spread;
                for (int x = -1; x <= 1; x++) { ClearTile(leftX + x, row); ClearTile(44 + spread + x, row); }
            }
        }
        for (int lane = 0; lane < laneCount; lane++)
        {
            int laneX = GetLaneY(lane, laneCount);
            for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++) ClearTile(laneX + dx, 13 + dy);
        }
    }

    /// <summary>
    /// Writes each deferred point as a wall and lists it in Openings, then empties the list, so a
    /// second call does nothing.
    /// </summary>
    public void FlushDeferred()
    {
        if (spawnPoints.Count == 0) return;
        foreach (Point cell in spawnPoints) { grid[cell.X, cell.Y] = 1; Openings.Add(cell); }
        spawnPoints.Clear();
    }
}
