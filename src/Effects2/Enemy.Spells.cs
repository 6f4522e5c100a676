/*
 * Gives an enemy its power-up states, its choice of targets and its spell casting.
 * ActivateDivineAscension and ApplySpecialType enlarge the unit and raise its stats.
 * UpdateSpecialAbility runs the blink and dash timers toward a target that is either the current
 * one or the nearest opponent from FindNearestOpponent. BeginCast stores a spell name and
 * interval, and UpdateCasting counts the interval down and passes the name to DispatchSpell, whose
 * cast methods damage opposing units and buildings within 300 units. IsOpposingUnit and
 * IsValidObjectTarget apply the lane rules that decide what counts as an opponent.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using Core;
using App.Rendering;
using Menus;
using App.Strings;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace Effects2;

public partial class Enemy
{
    public void ActivateDivineAscension()
    {
        // The ember flag also guards against a second run. Without this check each call would
        // multiply size, health and damage again.
        if (IsEmittingEmbers())
        {
            return;
        }

        SetEmittingEmbers(true);
        lastPosition2 = Position;
        width = (int)((float)width * 4f);
        height = (int)((float)height * 4f);
        // Range and height are scaled only when baseRange is nonzero. A zero baseRange leaves both
        // of them unchanged.
        if (baseRange != 0)
        {
            baseRange = (int)((float)baseRange * 4f);
            baseHeight = (int)((float)baseHeight * 4f);
        }
        // The product is computed in double and pinned to long.MaxValue once it reaches 2^63, so
        // the cast back to long cannot overflow. Example: MaxHealth 500 becomes 50000.
        double scaledHealth = (double)MaxHealth * 100.0;
        MaxHealth = (scaledHealth >= 9.2233720368547758E+18) ? long.MaxValue : (long)scaledHealth;
        // Health is refilled to the new maximum, so the ascended unit starts at full strength.
        Health = MaxHealth;
        // Damage gets the same clamp at a factor of 8. Example: BaseDamage 120 becomes 960.
        double scaledDamage = (double)BaseDamage * 8.0;
        BaseDamage = (scaledDamage >= 9.2233720368547758E+18) ? long.MaxValue : (long)scaledDamage;
        ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
        Color red = new Color(255, 70, 50);
        Color gold = new Color(255, 200, 90);
        // The particle system can be null. The null-conditional calls then skip the effects and
        // leave the stat changes in place.
        particleSystem?.SpawnDivinePillar(Position, 70, gold, red, 900f, 140f);
        particleSystem?.SpawnShockwaveRing(Position, 900f, red, 0.8f, 12f);
        particleSystem?.SpawnShockwaveRing(Position, 600f, gold, 0.6f, 8f);
        particleSystem?.SpawnGlowingUpwardParticles(Position, 40, red, 3f);
        FloatingTextManager.Show($"{StringTable.aDo()}{GetHashCode()}", StringTable.aDP(), Position + new Vector2(0f, -260f), red, false, false, null, false, false, 2.2f, false, 0f);
        // One message and one start time of 0 are appended together, which keeps the Messages and
        // MessageTimes lists the same length.
        GameSession.GetInstance().Messages.Add(StringTable.aDp());
        GameSession.GetInstance().MessageTimes.Add(0f);
        // Camera2 may be absent. In that case no shake happens.
        GameSession.GetInstance().Camera2?.StartShake(14f, 0.6f);
    }

    private void DrawAura(SpriteBatch spriteBatch, Vector2 center, float size)
    {
        Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
        if (pixel == null)
        {
            return;
        }
        // Gives a time in seconds that wraps every 100 seconds, in the range 0 to 99.999. All the
        // animation phases below are derived from it.
        float time = (float)(Environment.TickCount64 % 100000L) / 1000f;
        // The pulse swings between 0.84 and 1.0 at 4 radians per second.
        float pulse = 0.92f + 0.08f * MathF.Sin(time * 4f);
        Color red = new Color(255, 70, 50);
        Color gold = new Color(255, 200, 90);
        // The ellipse sits below the center point by 28% of size, near the unit's feet.
        Vector2 ringCenter = center + new Vector2(0f, size * 0.28f);
        // Example: size 200 with pulse 1 gives radiusX 84 and radiusY 42. That makes rows 42, so
        // the loop draws 43 bars, i = -42, -40, ..., 42.
        float radiusX = size * 0.42f * pulse;
        float radiusY = radiusX * 0.5f;
        int rows = (int)radiusY;
        for (int i = -rows; i <= rows; i += 2)
        {
            // offset runs from -1 to 1 across the ellipse's height. The ellipse equation gives
            // each row's half width, and Math.Max keeps the square root from receiving a small
            // negative caused by rounding.
            float offset = (float)i / radiusY;
            float halfWidth = radiusX * MathF.Sqrt(Math.Max(0f, 1f - offset * offset));
            // Bars narrower than one pixel, at the top and bottom tips, are skipped. Alpha falls
            // from 0.18 at the middle row to 0.1 at the edges.
            if (!(halfWidth < 1f))
            {
                spriteBatch.Draw(pixel, new Rectangle((int)(ringCenter.X - halfWidth), (int)ringCenter.Y + i, (int)(halfWidth * 2f), 2), red * (0.1f + 0.08f * (1f - MathF.Abs(offset))));
            }
        }
        // 72 dots circle the ellipse and turn at 0.8 radians per second. Every sixth dot, 12 in
        // all, is a larger white marker.
        int dotCount = 72;
        for (int j = 0; j < dotCount; j++)
        {
            float angle = MathHelper.TwoPi * (float)j / (float)dotCount + time * 0.8f;
            Vector2 dot = ringCenter + new Vector2(MathF.Cos(angle) * radiusX, MathF.Sin(angle) * radiusY);
            bool major = j % 6 == 0;
            int dotSize = (major ? 6 : 3);
            spriteBatch.Draw(pixel, new Rectangle((int)dot.X - dotSize / 2, (int)dot.Y - dotSize / 2, dotSize, dotSize), (major ? Color.White : gold) * 0.85f);
        }
        for (int k = 0; k < 14; k++)
        {
            // Each spark has a rise phase from 0 to 1 that repeats every 2 seconds and is offset
            // by 0.173 per spark. As the phase grows the spark climbs, turns from gold to red,
            // shrinks after the halfway point and fades to full transparency.
            float rise = (time * 0.5f + (float)k * 0.173f) % 1f;
            float angle = (float)k * 2.4f + time * 0.3f;
            Vector2 spark = ringCenter + new Vector2(MathF.Cos(angle) * radiusX * 0.8f, MathF.Sin(angle) * radiusY * 0.8f - rise * size * 0.9f);
            int sparkSize = ((rise < 0.5f) ? 4 : 3);
            spriteBatch.Draw(pixel, new Rectangle((int)spark.X, (int)spark.Y, sparkSize, sparkSize), Color.Lerp(gold, red, rise) * (1f - rise));
        }
        SpriteFont font = GameSession.GetInstance().Font;
        if (font != null)
        {
            string text = StringTable.aDP();
            float textScale = 1.1f;
            Vector2 textSize = font.MeasureString(text) * textScale;
            // The label is centered horizontally and its bottom edge sits 0.55 × size above the
            // center.
            Vector2 textPosition = center + new Vector2((0f - textSize.X) / 2f, (0f - size) * 0.55f - textSize.Y);
            float blend = 0.75f + 0.25f * MathF.Sin(time * 5f);
            // The dark copy, offset by 2 pixels, is drawn first so the colored text lands on top
            // as a drop shadow.
            spriteBatch.DrawString(font, text, textPosition + Vector2.One * 2f, Color.Black * 0.85f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, textPosition, Color.Lerp(red, gold, blend), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
        }
    }

    public void SetBaseStats(long maxHealth, int speed, long damage, long lastHitTick = 0L)
    {
        // Negative inputs are clamped to zero. Health is set to the new maximum, not kept from
        // before.
        Health = Math.Max(0L, maxHealth);
        MaxHealth = Math.Max(0L, maxHealth);
        BaseSpeed = Math.Max(0, speed);
        BaseDamage = Math.Max(0L, damage);
        SetLastHitTick(Math.Max(0L, lastHitTick));
        // Only the first call records the snapshot into baseGold, baseExperience and
        // baseAttackPower. Later calls change the live stats but leave the snapshot alone.
        if (!baseStatsCaptured)
        {
            baseGold = MaxHealth;
            baseExperience = BaseSpeed;
            baseAttackPower = BaseDamage;
            baseStatsCaptured = true;
        }
    }

    public void ApplySpecialType(SpecialType type)
    {
        SetSpecialType(type);
        // Resetting the three timers makes the new type's ability available on the next update,
        // subject to its distance checks.
        blinkCooldown = 0f;
        attackTimer = 0f;
        burnTimer2 = 0f;
        // The empowered flag limits the 1.3x growth to one application, even when the type changes
        // again. Example: width 40 becomes 52. Setting the type back to None does not shrink the
        // unit.
        if (type != SpecialType.None && !empowered)
        {
            empowered = true;
            width = (int)((float)width * 1.3f);
            height = (int)((float)height * 1.3f);
            if (baseRange != 0)
            {
                baseRange = (int)((float)baseRange * 1.3f);
                baseHeight = (int)((float)baseHeight * 1.3f);
            }
        }
        // Only ShadowBlink swaps the sprite, and only when SpriteCache returns a non-negative
        // index for it.
        if (type == SpecialType.ShadowBlink)
        {
            int spriteIndex = SpriteCache.IndexOfSpecialType(type);
            if (spriteIndex >= 0)
            {
                AnimatedSprite = new AnimatedSprite(spriteIndex);
                hasStatusEffect = true;
            }
        }
    }

    public int GetSpellId()
    {
        return anchorId;
    }

    private void SetSpellId(int spellId)
    {
        anchorId = spellId;
    }

    /// <summary>
    /// Ids with no cached sprite are ignored and leave the current spell and sprite as they were.
    /// Otherwise the id is stored and the sprite is rebuilt from it.
    /// </summary>
    public void EquipSpell(int spellId)
    {
        if (!SpriteCache.HasSprite(spellId))
        {
            return;
        }
        SetSpellId(spellId);
        AnimatedSprite = new AnimatedSprite(spellId);
        hasStatusEffect = true;
    }

    /// <summary>
    /// Types without a case fall back to white.
    /// </summary>
    private Color GetTypeColor()
    {
        return GetSpecialType() switch
        {
            SpecialType.ShadowBlink => new Color(95, 95, 120),
            SpecialType.FlameDasher => new Color(255, 110, 80),
            SpecialType.Juggernaut => new Color(205, 140, 60),
            _ => Color.White,
        };
    }

    private void UpdateSpecialAbility(GameTime gameTime, List<Creature> creatures, TileMap map)
    {
        if (GetSpecialType() == SpecialType.None)
        {
            return;
        }
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        Vector2 targetPosition;
        // A current target that is still alive is preferred. Otherwise the nearest opponent within
        // 2000 is used, and the method exits if there is none.
        if (currentTarget != null && currentTarget.RemainingLife() > 0)
        {
            targetPosition = currentTarget.Position;
        }
        else
        {
            Enemy opponent = FindNearestOpponent(2000f);
            if (opponent == null)
            {
                return;
            }
            targetPosition = opponent.Position;
        }
        if (GetSpecialType() == SpecialType.ShadowBlink)
        {
            blinkCooldown -= elapsed;
            // A blink fires only when the cooldown has expired and the target is between 280 and
            // 2000 units away, so it never teleports onto a target that is already close.
            if (blinkCooldown <= 0f && Vector2.Distance(Position, targetPosition) <= 2000f && Vector2.Distance(Position, targetPosition) >= 280f)
            {
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 12, Color.DarkSlateGray, 1.2f);
                Vector2 destination = SnapToGrid(targetPosition, map.GetTileSize());
                // The landing cell is checked only when no dialog is open and the map has cells.
                // An out-of-bounds cell, or one that is not TileKind.B, cancels the blink and
                // retries after 1 second instead of 6.
                if (GameSession.GetInstance().ActiveDialog == null && map.Cells != null)
                {
                    int cellX = (int)(destination.X / map.GetTileSize());
                    int cellY = (int)(destination.Y / map.GetTileSize());
                    if (cellX < 0 || cellY < 0 || cellX >= map.GetWidth() || cellY >= map.GetHeight() || map.Cells[cellX, cellY] != TileKind.B)
                    {
                        blinkCooldown = 1f;
                        return;
                    }
                }
                // After the teleport, the trail is cleared and path progress restarts at index 0,
                // isDisabled is set and the full 6-second cooldown begins.
                Position = destination;
                Trail.Clear();
                pathIndex = 0;
                isDisabled = true;
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 28, Color.Black, 1.4f);
                GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position, 16, Color.MediumPurple, 1.2f);
                blinkCooldown = 6f;
            }
        }
        else
        {
            if (GetSpecialType() != SpecialType.FlameDasher)
            {
                return;
            }
            // attackTimer keeps counting down during a burn. After a 0.45-second burn, the next
            // dash can come about 3.05 seconds later.
            attackTimer -= elapsed;
            if (burnTimer2 > 0f)
            {
                burnTimer2 -= elapsed;
                GameSession.GetInstance().GetParticleSystem().SpawnParticles(Position, 2, Color.OrangeRed, 0.6f);
            }
            else if (attackTimer <= 0f && Vector2.Distance(Position, targetPosition) >= 220f)
            {
                burnTimer2 = 0.45f;
                attackTimer = 3.5f;
                GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 90f, Color.OrangeRed, 0.45f);
            }
        }
    }

    public void RegisterUnit(Enemy unit)
    {
        // Each call hands out the next id from idCounter. The id is stored in the unit's Id and
        // used as its key in companionsById.
        unit.Id = idCounter++;
        // Registering the same unit twice gives it a new id and leaves its old key in
        // companionsById pointing to it as well.
        companionsById[unit.Id] = unit;
    }

    private bool IsValidEnemy(Creature creature)
    {
        // Creatures with no vitality, no maximum health or a disabled state never count as
        // enemies, under any lane mode.
        if (creature == null || creature.Vitality == null)
        {
            return false;
        }
        if (creature.Vitality.MaxHealth() <= 0)
        {
            return false;
        }
        if (creature.Vitality.IsDisabled)
        {
            return false;
        }
        if (GameSession.GetInstance().HasBoard())
        {
            // In board mode the creature must also have the kind from the string table and a group
            // different from this unit's lane.
            return creature.Vitality.Kind == StringTable.fH() && creature.Vitality.Group != Lane;
        }
        // With a negative lane everything is an enemy except groups for which AutoBuilder.IsAutoTeam is
        // true.
        if (Lane < 0)
        {
            if (AutoBuilder.IsAutoTeam(creature.Vitality.Group))
            {
                return false;
            }
            return true;
        }
        // With enemy spawning on, lanes are compared by tile index. If either index is negative,
        // the creature is not treated as an enemy.
        if (GameSession.GetInstance().CanSpawnEnemies())
        {
            int ownTile = GameSession.ToTileIndex(Lane);
            int otherTile = GameSession.ToTileIndex(creature.Vitality.Group);
            if (ownTile >= 0 && otherTile >= 0)
            {
                return ownTile != otherTile;
            }
            return false;
        }
        return creature.Vitality.Group != Lane;
    }

    /// <summary>
    /// Returns how many cells to scan in each direction. The 150 offset matches the +150 shift to a
    /// candidate's center used in FindClosestTarget.
    /// </summary>
    private static int GetCellRange(float range, int cellSize)
    {
        if (cellSize <= 0)
        {
            return 0;
        }
        // Example: range 250 with cellSize 100 gives forward floor(400/100) = 4 and backward
        // ceil(200/100) - 1 = 1. The method returns 4. A cellSize of 0 or less returns 0 before
        // any division.
        int forward = (int)Math.Floor((double)((150f + range) / cellSize));
        int backward = (int)Math.Ceiling((double)((cellSize - 150f + range) / cellSize)) - 1;
        return Math.Max(0, Math.Max(forward, backward));
    }

    private Creature FindClosestTarget(List<Creature> creatures, TileMap map)
    {
        Dictionary<Point, Creature> slotMap = GameSession.GetInstance().ActiveLevel?.GetSlotMap;
        // Without a slot map, the first valid creature in list order that is within range is
        // returned, which is not necessarily the closest one.
        if (slotMap == null)
        {
            foreach (Creature candidate in creatures)
            {
                if (IsValidEnemy(candidate))
                {
                    Vector2 candidateCenter = candidate.Position + new Vector2(150f, 150f);
                    // Distance is measured to the candidate's position shifted by (150, 150). Half
                    // a tile is subtracted as slack before the comparison with BaseRange.
                    if (Vector2.Distance(Position, candidateCenter) - (float)map.GetTileSize() * 0.5f <= BaseRange)
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }
        // Half a tile is added to the range so the cell scan covers the same slack the distance
        // test allows.
        int cellRange = GetCellRange(BaseRange + (float)map.GetTileSize() * 0.5f, map.GetTileSize());
        int cellX = (int)Math.Floor(Position.X / (float)map.GetTileSize());
        int cellY = (int)Math.Floor(Position.Y / (float)map.GetTileSize());
        Creature best = null;
        for (int i = -cellRange; i <= cellRange; i++)
        {
            for (int j = -cellRange; j <= cellRange; j++)
            {
                if (slotMap.TryGetValue(new Point(cellX + i, cellY + j), out var candidate) && IsValidEnemy(candidate))
                {
                    Vector2 candidateCenter = candidate.Position + new Vector2(150f, 150f);
                    // Among candidates in range, the one with the lowest SpawnGroup wins. On a tie
                    // the one scanned first stays.
                    if (Vector2.Distance(Position, candidateCenter) - (float)map.GetTileSize() * 0.5f <= BaseRange && (best == null || candidate.SpawnGroup < best.SpawnGroup))
                    {
                        best = candidate;
                    }
                }
            }
        }
        return best;
    }

    private bool IsOpposingUnit(Enemy other)
    {
        // Null, this unit itself and dead units are never opponents.
        if (other == null || other == this || !other.IsAlive())
        {
            return false;
        }
        int ownLane = Lane;
        int otherLane = other.Lane;
        // Two units both on negative lanes never oppose each other, whatever mode is active.
        if (ownLane < 0 && otherLane < 0)
        {
            return false;
        }
        if (AutoBuilder.AreAllies(ownLane, otherLane))
        {
            return false;
        }
        if (GameSession.GetInstance().HasActiveLayout())
        {
            // With an active layout only the sign of the lane matters: negative lanes form one
            // side and non-negative lanes the other.
            int ownSide = ((ownLane < 0) ? (-1) : 1);
            int otherSide = ((otherLane < 0) ? (-1) : 1);
            return ownSide != otherSide;
        }
        if (GameSession.GetInstance().CanSpawnEnemies())
        {
            int ownTile = GameSession.ToTileIndex(ownLane);
            int otherTile = GameSession.ToTileIndex(otherLane);
            if (ownTile >= 0 && otherTile >= 0)
            {
                return ownTile != otherTile;
            }
            return false;
        }
        bool ownFlag = AutoBuilder.IsAutoTeam(ownLane);
        bool otherFlag = AutoBuilder.IsAutoTeam(otherLane);
        // Otherwise a unit on a non-negative lane opposes one whose lane passes AutoBuilder.IsAutoTeam, and
        // the reverse.
        return (ownLane >= 0 && otherFlag) || (otherLane >= 0 && ownFlag);
    }

    private Enemy FindNearestOpponent(float range)
    {
        EnemySpawner spawner = GameSession.GetInstance().ActiveLevel;
        if (spawner == null)
        {
            return null;
        }
        Enemy nearest = null;
        float bestDistance = float.MaxValue;
        int bestSerial = int.MaxValue;
        // Squared distances avoid a square root. A candidate exactly at range still counts because
        // the test only rejects distances greater than range squared.
        float rangeSquared = range * range;
        if (!spawner.IsGridReady)
        {
            foreach (Enemy candidate in spawner.ActiveEnemies)
            {
                if (!IsOpposingUnit(candidate))
                {
                    continue;
                }
                float distance = Vector2.DistanceSquared(Position, candidate.Position);
                // This path has no Serial tie-break. On equal distances the first unit in
                // spawner.ActiveEnemies order wins.
                if (!(distance > rangeSquared) && distance < bestDistance)
                {
                    bestDistance = distance;
                    nearest = candidate;
                }
            }
            return nearest;
        }
        // When the grid is ready, only cells within CellCount(range) of this unit's cell are
        // visited, not every active enemy.
        int cellRange = EnemySpawner.CellCount(range);
        int column = spawner.GetColumn(Position.X);
        int row = spawner.GetRow(Position.Y);
        for (int i = column - cellRange; i <= column + cellRange; i++)
        {
            for (int j = row - cellRange; j <= row + cellRange; j++)
            {
                // Each cell holds a linked chain of indices. GetNextInCell moves along it, and a
                // negative index ends the chain.
                int index = spawner.GetCellOccupant(i, j);
                while (index >= 0)
                {
                    Enemy candidate = spawner.GetEntityAt(index);
                    if (IsOpposingUnit(candidate))
                    {
                        float distance = Vector2.DistanceSquared(Position, candidate.Position);
                        if (!(distance > rangeSquared))
                        {
                            int serial = candidate.Serial;
                            // On equal distances the lower Serial wins, so the result does not
                            // depend on the order in which cells are scanned.
                            if (distance < bestDistance || (distance == bestDistance && serial < bestSerial))
                            {
                                bestDistance = distance;
                                bestSerial = serial;
                                nearest = candidate;
                            }
                        }
                    }
                    index = spawner.GetNextInCell(index);
                }
            }
        }
        return nearest;
    }

    private void SpreadBurn(Enemy origin, long damage)
    {
        EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
        if (spawner == null)
        {
            return;
        }
        // Splash damage is half the hit, with a minimum of 1. Example: 25 gives 12, and 1 gives 1.
        long splashDamage = Math.Max(1L, (long)((float)damage * 0.5f));
        bool hitAny = false;
        foreach (Enemy item in spawner.ActiveEnemies)
        {
            // The origin is excluded so it does not take the splash on top of the hit that started
            // it. The radius of 180 is inclusive.
            if (item != origin && IsOpposingUnit(item) && !(Vector2.Distance(Position, item.Position) > 180f))
            {
                item.TakeHit(splashDamage, GetPrimaryElement(), null, false, Color.OrangeRed, 1f, false, this, false);
                hitAny = true;
            }
        }
        // The burning effect is spawned only when at least one unit was hit.
        if (hitAny)
        {
            GameSession.GetInstance().GetParticleSystem().SpawnAOEBurningEffect(Position, 180f, Color.OrangeRed, 0.4f);
        }
    }

    public void BeginCast(string spell, float duration)
    {
        SetDisplayName(spell);
        // A duration of zero or less falls back to 5 seconds. The timer starts full, so the first
        // cast comes one whole interval after BeginCast.
        SetHitDuration(duration > 0f ? duration : 5f);
        castTimer2 = GetHitDuration();
    }

    private void UpdateCasting(GameTime gameTime)
    {
        // No spell name or a dead caster means the timer is not advanced at all.
        if (string.IsNullOrEmpty(GetDisplayName()) || !IsAlive())
        {
            return;
        }
        castTimer2 -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (!(castTimer2 > 0f))
        {
            // With nothing to hit within 300, which is the spells' own radius, the cast is held
            // back and checked again every 0.25 seconds.
            if (!HasOpponentInRange(300f))
            {
                castTimer2 = 0.25f;
            }
            else
            {
                DispatchSpell(GetDisplayName());
                // Later casts repeat at the stored duration, with a minimum of 1 second. Example:
                // a duration of 0.5 recasts every 1 second.
                castTimer2 = Math.Max(1f, GetHitDuration());
            }
        }
    }

    private bool IsValidObjectTarget(Building building)
    {
        if (building == null || !building.HasHealth() || building.IsDisabled)
        {
            return false;
        }
        // Buildings follow the same lane rules as units, except that this method has no board or
        // tile-index branch.
        if (Lane < 0)
        {
            if (AutoBuilder.IsAutoTeam(building.Group))
            {
                return false;
            }
            return true;
        }
        return building.Group != Lane;
    }

    private List<Enemy> GetOpponentsInRange(float range)
    {
        // Units in range are returned in ActiveEnemies order, and the 300 range is inclusive. An
        // empty list is returned when there is no active level.
        List<Enemy> list = new List<Enemy>();
        EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
        if (spawner == null)
        {
            return list;
        }
        foreach (Enemy item in spawner.ActiveEnemies)
        {
            if (IsOpposingUnit(item) && !(Vector2.Distance(Position, item.Position) > range))
            {
                list.Add(item);
            }
        }
        return list;
    }

    private List<Building> GetObjectsInRange(float range)
    {
        List<Building> list = new List<Building>();
        Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
        if (buildings == null)
        {
            return list;
        }
        // Buildings are measured from their anchor point, not from a position.
        foreach (Building value in buildings.Values)
        {
            if (IsValidObjectTarget(value) && !(Vector2.Distance(Position, value.GetAnchorPoint()) > range))
            {
                list.Add(value);
            }
        }
        return list;
    }

    private bool HasOpponentInRange(float range)
    {
        EnemySpawner spawner = GameSession.GetInstance()?.ActiveLevel;
        // Opposing units are checked first and buildings second. The first match returns true.
        if (spawner != null)
        {
            foreach (Enemy item in spawner.ActiveEnemies)
            {
                if (IsOpposingUnit(item) && !(Vector2.Distance(Position, item.Position) > range))
                {
                    return true;
                }
            }
        }
        Dictionary<Point, Building> buildings = GameSession.GetInstance()?.BuildingsByCell;
        if (buildings != null)
        {
            foreach (Building value in buildings.Values)
            {
                if (IsValidObjectTarget(value) && !(Vector2.Distance(Position, value.GetAnchorPoint()) > range))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private long ComputeDamage(float multiplier)
    {
        // The result is computed in float and is at least 1. Example: BaseDamage 40 × multiplier 3
        // × TimeScale 1 gives 120.
        return Math.Max(1L, (long)((float)BaseDamage * multiplier * TimeScale));
    }

    private void ApplyElementalDamage(Enemy target, long damage, ElementType element)
    {
        // No source unit is passed here, unlike SpreadBurn, which names this unit as the attacker.
        target.TakeHit(damage, element, null, false, null, 1f, false, null, false);
    }

    private void ApplyDamageToObject(Building building, long damage)
    {
        building.TakeDamage(damage, this);
    }

    internal void Heal(long amount)
    {
        // A zero or negative amount does nothing, and no text is shown.
        if (amount <= 0)
        {
            return;
        }
        // The amount is scaled by SlowMultiplier and then capped at MaxHealth. Example: 50 × 0.5
        // heals 25. The floating text shows the scaled amount even when the cap cuts it short.
        long healed = (long)((float)amount * SlowMultiplier());
        Health = Math.Min(Health + healed, MaxHealth);
        FloatingTextManager.Show($"{StringTable.aDQ()}{Id}{StringTable.aDq()}", $"{StringTable.bm()}{healed}", Position + new Vector2(0f, -50f), Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
    }

    private void ShowSpellLabel(string text, Color color)
    {
        FloatingTextManager.Show($"{StringTable.aDQ()}{Id}{StringTable.aDR()}", text, Position + new Vector2(0f, -80f), color, false, false, null, false, false, 1f, false, 0f);
    }

    private void DispatchSpell(string spell)
    {
        if (spell != null)
        {
            // Candidates are narrowed by length and then by one character before the exact
            // comparison with the string table. A name that matches nothing casts nothing.
            switch (spell.Length)
            {
                case 11:
                    switch (spell[1])
                    {
                        case 'l':
                            if (spell == StringTable.e())
                            {
                                CastFireNova();
                            }
                            break;
                        case 'r':
                            if (spell == StringTable.F())
                            {
                                CastFrostShards();
                            }
                            break;
                        case 'n':
                            if (spell == StringTable.G())
                            {
                                CastHighestHealthBlast();
                            }
                            break;
                        case 'a':
                            if (spell == StringTable.g())
                            {
                                CastIceBolt();
                            }
                            break;
                    }
                    break;
                case 13:
                    switch (spell[0])
                    {
                        case 'D':
                            if (spell == StringTable.f())
                            {
                                CastRandomStrike();
                            }
                            break;
                        case 'V':
                            if (spell == StringTable.h())
                            {
                                CastLifeDrain();
                            }
                            break;
                        case 'T':
                            if (spell == StringTable.I())
                            {
                                CastArcaneBurst();
                            }
                            break;
                        case 'M':
                            if (spell == StringTable.J())
                            {
                                ChainOutburst();
                            }
                            break;
                    }
                    break;
                case 16:
                    if (spell == StringTable.H())
                    {
                        CastEnergyPulse();
                    }
                    break;
                case 15:
                    if (spell == StringTable.i())
                    {
                        CastChainLightningArc();
                    }
                    break;
            }
        }
    }

    private void CastFireNova()
    {
        // Every opposing unit and every valid building within 300 takes 3x damage.
        long damage = ComputeDamage(3f);
        foreach (Enemy item in GetOpponentsInRange(300f))
        {
            ApplyElementalDamage(item, damage, ElementType.Fire);
        }
        foreach (Building item2 in GetObjectsInRange(300f))
        {
            ApplyDamageToObject(item2, damage);
        }
        GameSession.GetInstance().GetParticleSystem().SpawnFireNova(Position, 300f, 70);
        ShowSpellLabel(StringTable.e(), Color.Orange);
    }

    private void CastFrostShards()
    {
        long damage = ComputeDamage(2f);
        foreach (Enemy item in GetOpponentsInRange(300f))
        {
            ApplyElementalDamage(item, damage, ElementType.Ice);
            // Each unit hit is also chilled with the arguments (0.4, 3).
            item.ApplyChill(0.4f, 3f);
        }
        foreach (Building item2 in GetObjectsInRange(300f))
        {
            ApplyDamageToObject(item2, damage);
        }
        GameSession.GetInstance().GetParticleSystem().SpawnFrostShards(Position, 12, Color.AliceBlue);
        ShowSpellLabel(StringTable.F(), Color.LightBlue);
    }

    private void CastRandomStrike()
    {
        long damage = ComputeDamage(2f);
        List<Enemy> list = GetOpponentsInRange(300f);
        if (list.Count > 0)
        {
            // One opposing unit is picked at random. Buildings are a fallback only when there are
            // no units in range.
            Enemy target = list[GameSession.GetInstance().random.Next(list.Count)];
            ApplyElementalDamage(target, damage, ElementType.Energy);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 10, Color.White, 1f);
        }
        else
        {
            List<Building> list2 = GetObjectsInRange(300f);
            if (list2.Count > 0)
            {
                ApplyDamageToObject(list2[GameSession.GetInstance().random.Next(list2.Count)], damage);
            }
        }
        // The caster heals by the computed damage even when nothing was in range.
        Heal(damage);
        ShowSpellLabel(StringTable.f(), Color.White);
    }

    private void CastHighestHealthBlast()
    {
        long damage = ComputeDamage(4f);
        List<Enemy> list = GetOpponentsInRange(300f);
        if (list.Count > 0)
        {
            // The unit with the highest current Health is picked. On a tie the earlier unit in the
            // list stays. The building fallback compares MaxHealth instead of current health.
            Enemy strongest = list[0];
            foreach (Enemy item in list)
            {
                if (item.Health > strongest.Health)
                {
                    strongest = item;
                }
            }
            ApplyElementalDamage(strongest, damage, ElementType.None);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(strongest.Position, 12, Color.YellowGreen, 1f);
        }
        else
        {
            List<Building> list2 = GetObjectsInRange(300f);
            if (list2.Count > 0)
            {
                Building strongestBuilding = list2[0];
                foreach (Building item2 in list2)
                {
                    if (item2.MaxHealth() > strongestBuilding.MaxHealth())
                    {
                        strongestBuilding = item2;
                    }
                }
                ApplyDamageToObject(strongestBuilding, damage);
            }
        }
        ShowSpellLabel(StringTable.G(), Color.YellowGreen);
    }

    private void CastIceBolt()
    {
        long damage = ComputeDamage(2f);
        List<Enemy> list = GetOpponentsInRange(300f);
        if (list.Count > 0)
        {
            Enemy target = list[GameSession.GetInstance().random.Next(list.Count)];
            ApplyElementalDamage(target, damage, ElementType.Ice);
            target.ApplyChill(0f, 1.5f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(target.Position, 8, Color.Cyan, 0.9f);
        }
        else
        {
            List<Building> list2 = GetObjectsInRange(300f);
            if (list2.Count > 0)
            {
                ApplyDamageToObject(list2[GameSession.GetInstance().random.Next(list2.Count)], damage);
            }
        }
        ShowSpellLabel(StringTable.g(), Color.Cyan);
    }

    private void CastEnergyPulse()
    {
        long damage = ComputeDamage(2.5f);
        foreach (Enemy item in GetOpponentsInRange(300f))
        {
            ApplyElementalDamage(item, damage, ElementType.Energy);
        }
        foreach (Building item2 in GetObjectsInRange(300f))
        {
            ApplyDamageToObject(item2, damage);
        }
        // Heals 10% of MaxHealth before the SlowMultiplier scaling. Example: 800 gives 80.
        Heal((long)((double)MaxHealth * 0.1));
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 12, Color.Gold, 0.9f);
        ShowSpellLabel(StringTable.H(), Color.Gold);
    }

    private void CastLifeDrain()
    {
        long damage = ComputeDamage(2f);
        long total = 0L;
        foreach (Enemy item in GetOpponentsInRange(300f))
        {
            ApplyElementalDamage(item, damage, ElementType.None);
            // total adds up the computed damage per target, not the health actually lost. Example:
            // 3 targets at 60 give 180, which heals 18.
            total += damage;
        }
        foreach (Building item2 in GetObjectsInRange(300f))
        {
            ApplyDamageToObject(item2, damage);
            total += damage;
        }
        Heal((long)((double)total * 0.1));
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 12, Color.DarkViolet, 0.9f);
        ShowSpellLabel(StringTable.h(), Color.Purple);
    }

    private void CastArcaneBurst()
    {
        long damage = ComputeDamage(3f);
        foreach (Enemy item in GetOpponentsInRange(300f))
        {
            ApplyElementalDamage(item, damage, ElementType.Energy);
            item.ApplyChill(0.1f, 3f);
        }
        foreach (Building item2 in GetObjectsInRange(300f))
        {
            ApplyDamageToObject(item2, damage);
        }
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position, 14, Color.MediumPurple, 1f);
        ShowSpellLabel(StringTable.I(), Color.MediumPurple);
    }

    private void CastChainLightningArc()
    {
        List<Enemy> list = GetOpponentsInRange(300f);
        // Without units in range, only the first building in range is struck, and then the method
        // returns.
        if (list.Count == 0)
        {
            List<Building> list2 = GetObjectsInRange(300f);
            if (list2.Count > 0)
            {
                ApplyDamageToObject(list2[0], ComputeDamage(2f));
            }
            ShowSpellLabel(StringTable.i(), Color.Cyan);
            return;
        }
        Random random = GameSession.GetInstance().random;
        HashSet<Enemy> struck = new HashSet<Enemy>();
        // The chain starts at the opposing unit closest to the caster.
        Enemy current = list[0];
        foreach (Enemy item in list)
        {
            if (Vector2.Distance(Position, item.Position) < Vector2.Distance(Position, current.Position))
            {
                current = item;
            }
        }
        Vector2 arcStart = Position;
        float multiplier = 1f;
        // The chain hits at most 7 times. Its multiplier grows by 0.25 per hop, so damage runs
        // from 2x up to 5x BaseDamage.
        for (int i = 0; i < 7 && current != null; i++)
        {
            struck.Add(current);
            ApplyElementalDamage(current, ComputeDamage(2f * multiplier), ElementType.Energy);
            // Each hit has a 15% chance of also chilling the target.
            if (random.NextDouble() < 0.15)
            {
                current.ApplyChill(0f, 1f);
            }
            GameSession.GetInstance().GetParticleSystem().SpawnLightningArc(arcStart, current.Position, Color.Cyan, 1f);
            arcStart = current.Position;
            multiplier += 0.25f;
            Enemy next = null;
            float nearestDistance = float.MaxValue;
            // The next hop is the nearest unit not yet struck within 300 of the last target. Only
            // units from the list gathered around the caster are candidates, and the chain ends
            // when none qualifies.
            foreach (Enemy item2 in list)
            {
                if (!struck.Contains(item2))
                {
                    float distance = Vector2.Distance(arcStart, item2.Position);
                    if (distance <= 300f && distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        next = item2;
                    }
                }
            }
            current = next;
        }
        ShowSpellLabel(StringTable.i(), Color.Cyan);
    }
}
