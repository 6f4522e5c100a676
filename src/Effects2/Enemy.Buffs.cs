/*
 * Nearby allies get buffs and opponents take chain damage from this partial Enemy class, which
 * also picks a target creature, searches the tile grid for a free spawn cell and runs the
 * per-frame updates for stat growth, timed effects, charge stacks, boss timers and movement
 * animation. The ally buffs and the chain all draw on SpellRange, and each caps its particle
 * bursts so large groups do not flood the particle system. The stat growth in UpdateGrowth and the
 * one-time rescale in ApplyScaling share the captured base stats, so growth recomputed later keeps
 * any rescale already applied. Each update method is meant to be called once per frame with that
 * frame's GameTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    public partial class Enemy
    {
        /// <summary>
        /// Gives every unit returned by FindNearbyUnits(range, true) a damage bonus of 20 for 5
        /// seconds, then draws one pillar at the caster. The post-increment test lets shown values
        /// 0 to 7 through, so only the first 8 allies get particles while all of them get the
        /// bonus.
        /// </summary>
        private void ApplyDivineSmite()
        {
            float range = SpellRange();
            int shown = 0;
            foreach (Enemy ally in FindNearbyUnits(range, true))
            {
                ally.AddDamageBonus(20f, 5f);
                if (shown++ < 8)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ally.Position, 5, Color.Gold, 1f, 1f);
                }
            }
            GameSession.GetInstance().GetParticleSystem().SpawnDivinePillar(Position, 30, Color.Gold, Color.LightYellow, 380f, 36f);
        }

        /// <summary>
        /// Same pattern as the damage buff but with a speed bonus of 25 for 5 seconds. Particles
        /// appear for at most 8 allies.
        /// </summary>
        private void ApplySpiralBlast()
        {
            float range = SpellRange();
            int shown = 0;
            foreach (Enemy ally in FindNearbyUnits(range, true))
            {
                ally.AddSpeedBonus(25f, 5f);
                if (shown++ < 8)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(ally.Position, 6, Color.MediumPurple, 1.2f);
                }
            }
        }

        /// <summary>
        /// Grants each nearby unit a barrier of 15% of its own MaxHealth, truncated toward zero.
        /// For example, MaxHealth 1000 gives a barrier of 150, and MaxHealth 6 gives 0.
        /// </summary>
        private void ApplyTimeDrain()
        {
            float range = SpellRange();
            int shown = 0;
            foreach (Enemy ally in FindNearbyUnits(range, true))
            {
                ally.AddBarrier((long)(ally.MaxHealth * 0.15));
                if (shown++ < 8)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnParticles(ally.Position, 8, Color.LightSkyBlue, 1.6f);
                }
            }
        }

        /// <summary>
        /// Only allies whose primary element equals this unit's own get the 15/15 damage and speed
        /// bonuses. The particle counter advances only for those matches, so up to 8 matching
        /// allies get particles.
        /// </summary>
        private void ApplyElementalPulse()
        {
            float range = SpellRange();
            Color color = ElementSpread.ElementColor(GetPrimaryElement());
            int shown = 0;
            foreach (Enemy ally in FindNearbyUnits(range, true))
            {
                if (ally.GetPrimaryElement() == GetPrimaryElement())
                {
                    ally.AddDamageBonus(15f, 5f);
                    ally.AddSpeedBonus(15f, 5f);
                    if (shown++ < 8)
                    {
                        GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(ally.Position, 5, color, 1f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Hops from target to target: each pass picks the opponent nearest to the previous hit's
        /// position, not to the caster, damages it and moves the origin there. No opponent is hit
        /// twice, and the loop stops early when none are left, so the returned list can be shorter
        /// than count. For example, with count 3 and only two opponents in range, it returns two.
        /// </summary>
        private List<Enemy> FindChainTargets(int count, long damage, ElementType element, Color color, bool showTracer)
        {
            float range = SpellRange();
            List<Enemy> opponents = GetOpponentsInRange(range);
            List<Enemy> hit = new List<Enemy>();
            Vector2 from = Position;
            while (hit.Count < count)
            {
                Enemy nearest = null;
                float nearestDistance = float.MaxValue;
                foreach (Enemy opponent in opponents)
                {
                    if (!hit.Contains(opponent))
                    {
                        float distance = Vector2.Distance(from, opponent.Position);
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            nearest = opponent;
                        }
                    }
                }
                if (nearest == null)
                {
                    break;
                }
                ApplyElementalDamage(nearest, damage, element);
                if (showTracer)
                {
                    GameSession.GetInstance().GetParticleSystem().SpawnTracerLine(from, nearest.Position, color, 18);
                }
                GameSession.GetInstance().GetParticleSystem().SpawnParticles(nearest.Position, 5, color, 1.2f);
                from = nearest.Position;
                hit.Add(nearest);
            }
            // If no opponent was hit, the damage goes to the first building in range instead, with
            // a tracer only when showTracer is set. Both branches break, so at most one building
            // is damaged.
            if (hit.Count == 0)
            {
                foreach (Building building in GetObjectsInRange(range))
                {
                    ApplyDamageToObject(building, damage);
                    if (!showTracer)
                    {
                        break;
                    }
                    GameSession.GetInstance().GetParticleSystem().SpawnTracerLine(Position, building.GetAnchorPoint(), color, 18);
                    break;
                }
            }
            return hit;
        }

        /// <summary>
        /// Chooses a living valid candidate in tiers and returns the first tier that yields one.
        /// Returns null when the list is null or no candidate qualifies. Squared distances are
        /// enough here because only their order matters.
        /// </summary>
        private Creature ApplyItems(List<Creature> candidates)
        {
            if (candidates == null)
            {
                return null;
            }
            // First tier: when player agents exist and this unit stands in a zone cell, prefer the
            // nearest candidate inside that zone. Zone bounds are in tile units, so positions are
            // divided by tileSize; with tileSize 32, position (100, 70) maps to tile (3, 2).
            if (GameSession.GetInstance().HasPlayerAgents())
            {
                int zoneIndex = GameSession.GetInstance().GetCellAt(Position);
                if (zoneIndex >= 0)
                {
                    Rectangle zone = GameSession.GetInstance().Grid.GetZones()[zoneIndex].Bounds;
                    float tileSize = GameSession.GetInstance().Grid.GetTileSize();
                    Creature zoneTarget = null;
                    float zoneDistance = float.MaxValue;
                    foreach (Creature candidate in candidates)
                    {
                        if (IsValidEnemy(candidate) && candidate.RemainingLife() > 0L && zone.Contains((int)(candidate.Position.X / tileSize), (int)(candidate.Position.Y / tileSize)))
                        {
                            float distance = Vector2.DistanceSquared(Position, candidate.Position);
                            if (distance < zoneDistance)
                            {
                                zoneDistance = distance;
                                zoneTarget = candidate;
                            }
                        }
                    }
                    if (zoneTarget != null)
                    {
                        return zoneTarget;
                    }
                }
            }
            // Second tier applies only if this unit's own tile lies inside the view bounds. It
            // then considers only candidates whose tiles are also inside the view.
            if (GameSession.GetInstance().CanSpawnEnemies())
            {
                TileMap map = GameSession.GetInstance().Grid;
                float tileSize = map.GetTileSize();
                Rectangle view = map.GetViewBounds();
                if (view.Contains((int)(Position.X / tileSize), (int)(Position.Y / tileSize)))
                {
                    Creature viewTarget = null;
                    float viewDistance = float.MaxValue;
                    foreach (Creature candidate in candidates)
                    {
                        if (IsValidEnemy(candidate) && candidate.RemainingLife() > 0L && view.Contains((int)(candidate.Position.X / tileSize), (int)(candidate.Position.Y / tileSize)))
                        {
                            float distance = Vector2.DistanceSquared(Position, candidate.Position);
                            if (distance < viewDistance)
                            {
                                viewDistance = distance;
                                viewTarget = candidate;
                            }
                        }
                    }
                    if (viewTarget != null)
                    {
                        return viewTarget;
                    }
                }
            }
            // Last tier: the nearest candidate overall. When Lane is at least 0, the nearest
            // candidate passing the Vitality group and kind check wins instead, even if another
            // candidate is closer.
            Creature nearest = null;
            float nearestDistance = float.MaxValue;
            bool preferPriority = Lane >= 0;
            Creature priority = null;
            float priorityDistance = float.MaxValue;
            foreach (Creature candidate in candidates)
            {
                if (IsValidEnemy(candidate) && candidate.RemainingLife() > 0L)
                {
                    float distance = Vector2.DistanceSquared(Position, candidate.Position);
                    if (distance < nearestDistance)
                    {
                        nearestDistance = distance;
                        nearest = candidate;
                    }
                    if (preferPriority && distance < priorityDistance && candidate.Vitality != null && AutoBuilder.IsAutoTeam(candidate.Vitality.Group) && candidate.Vitality.Kind == StringTable.fH())
                    {
                        priorityDistance = distance;
                        priority = candidate;
                    }
                }
            }
            return priority ?? nearest;
        }

        public void Disable()
        {
            isDisabled = true;
        }

        /// <summary>
        /// Scans a square of cells from (-radius, -radius) outward, with dx in the outer loop, and
        /// returns the centre of the first cell that qualifies. A cell qualifies if it is inside
        /// the grid, at least minDistance away in Manhattan distance, free on the map, and matched
        /// by no occupant. With the defaults of 20 and 20, only cells on or outside the diamond
        /// |dx|+|dy|=20 qualify. Returns null when no cell qualifies.
        /// </summary>
        private Vector2? FindOpenSpawnPoint(Vector2 origin, TileMap map, List<Creature> occupants, int minDistance = 20, int radius = 20)
        {
            MapContext context = new MapContext();
            context.Map = map;
            int originX = (int)(origin.X / context.Map.GetTileSize());
            int originY = (int)(origin.Y / context.Map.GetTileSize());
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    // A fresh filter is built per cell because its Matches predicate reads CellX
                    // and CellY. Reusing one filter across cells would make the occupant test see
                    // the wrong cell.
                    CellFilter filter = new CellFilter();
                    filter.Context = context;
                    filter.CellX = originX + dx;
                    filter.CellY = originY + dy;
                    if (filter.CellX >= 0 && filter.CellY >= 0 && filter.CellX < filter.Context.Map.grid.GetLength(0) && filter.CellY < filter.Context.Map.grid.GetLength(1) && Math.Abs(dx) + Math.Abs(dy) >= minDistance && filter.Context.Map.IsFree(filter.CellX, filter.CellY) && !occupants.Any(new Func<Creature, bool>(filter.Matches)))
                    {
                        // Converts the cell back to world space at the cell's centre. For example,
                        // cell (5, 3) with tileSize 32 becomes (176, 112).
                        return new Vector2(filter.CellX * filter.Context.Map.GetTileSize() + filter.Context.Map.GetTileSize() / 2f, filter.CellY * filter.Context.Map.GetTileSize() + filter.Context.Map.GetTileSize() / 2f);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the centre of the cell containing the position. cellSize / 2 is integer
        /// division, so with cellSize 32, point (70, 10) snaps to (80, 16). The int casts truncate
        /// toward zero, so a small negative coordinate such as -10 also lands in cell 0.
        /// </summary>
        public static Vector2 SnapToGrid(Vector2 position, int cellSize)
        {
            int x = (int)(position.X / cellSize);
            int y = (int)(position.Y / cellSize);
            return new Vector2((float)(x * cellSize + cellSize / 2), (float)(y * cellSize + cellSize / 2));
        }

        /// <summary>
        /// Growth is paused while a dialog is open, because elapsedTime does not advance then.
        /// </summary>
        private void UpdateGrowth(GameTime gameTime)
        {
            if (GameSession.GetInstance().ActiveDialog != null)
            {
                return;
            }
            // Base values are captured on the first call only, and every later growth step
            // multiplies these captured values, not the current ones.
            if (!baseStatsCaptured)
            {
                baseGold = MaxHealth;
                baseExperience = BaseSpeed;
                baseAttackPower = BaseDamage;
                baseStatsCaptured = true;
            }
            float previous = elapsedTime;
            elapsedTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedTime < 300f)
            {
                return;
            }
            // Nothing changes for the first 300 seconds. After that, a step counts each full 60
            // seconds, and previousStep is -1 before the threshold, so crossing 300 seconds fires
            // step 0. If one frame skips several steps, only the latest factor is applied, which
            // is enough because the factor is computed from the base values.
            int previousStep = previous >= 300f ? (int)((previous - 300f) / 60f) : -1;
            int step = (int)((elapsedTime - 300f) / 60f);
            if (step > previousStep)
            {
                // Factor is 1 + (step+1) times 0.1, where 0.1f is widened to double, so it is very
                // slightly above a tenth. Step 0 at 300 seconds gives about 1.1, and step 1 at 360
                // seconds gives about 1.2.
                double factor = 1d + (step + 1) * (double)0.1f;
                long newMaxHealth = (long)(baseGold * factor);
                long gained = newMaxHealth - MaxHealth;
                MaxHealth = newMaxHealth;
                // Current health rises by the same amount MaxHealth grew, capped at the new
                // maximum.
                Health = Math.Min(Health + gained, MaxHealth);
                // The scaled speed is computed as a long and clamped to int.MaxValue before
                // narrowing.
                BaseSpeed = (int)Math.Min((long)(baseExperience * factor), 2147483647L);
                BaseDamage = (long)(baseAttackPower * factor);
            }
        }

        /// <summary>
        /// Each effect is a pair: Item1 is kept as is and Item2 is the remaining seconds. The loop
        /// runs backwards so RemoveAt does not shift entries that are still to be visited. Tuples
        /// are value types, so the element is replaced whole, not edited in place.
        /// </summary>
        public void UpdateEffects(GameTime gameTime)
        {
            for (int i = Effects.Count - 1; i >= 0; i--)
            {
                Effects[i] = new ValueTuple<float, float>(Effects[i].Item1, Effects[i].Item2 - (float)gameTime.ElapsedGameTime.TotalSeconds);
                if (Effects[i].Item2 <= 0f)
                {
                    Effects.RemoveAt(i);
                }
            }
        }

        public void UpdateCharge(GameTime gameTime)
        {
            // While the timer runs, it emits one pink particle per frame at a point offset by half
            // of Level and half of Charges. When the timer reaches zero, both stack counters reset
            // and that frame's particle is skipped.
            if (chargeTimer > 0f)
            {
                chargeTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (chargeTimer <= 0f)
                {
                    chargeHits = 0;
                    chargeStacks = 0;
                    return;
                }
                Vector2 center = Position + new Vector2(Level / 2f, Charges / 2f);
                GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(center, 1, Color.Pink, 0.5f, 1f);
            }
        }

        /// <summary>
        /// Returns 0 when there are no stacks. Otherwise it reads the bonus before clearing hits,
        /// stacks and the timer, so the caller gets the value that existed at detonation.
        /// </summary>
        public float Detonate()
        {
            if (!HasStacks())
            {
                return 0f;
            }
            float bonus = GetStackBonus();
            Vector2 center = Position + new Vector2(Level / 2f, Charges / 2f);
            GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 15, Color.HotPink, 1.5f);
            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(center, 10, Color.LightPink, 1f);
            chargeHits = 0;
            chargeStacks = 0;
            chargeTimer = 0f;
            return bonus;
        }

        /// <summary>
        /// The transformed flag is stored in isCollidable, and SetTransformed writes the same
        /// field.
        /// </summary>
        public bool IsTransformed()
        {
            return isCollidable;
        }

        private void SetTransformed(bool value)
        {
            isCollidable = value;
        }

        /// <summary>
        /// Runs at most once per unit and never on a dead unit. It scales both the current and the
        /// captured base stats, so later UpdateGrowth steps keep the factor; without scaling the
        /// base values, the next growth step would undo it. Each result is floored at 1, so
        /// BaseDamage 3 with factor 0.2 becomes 1, not 0.
        /// </summary>
        public void ApplyScaling(double damageFactor, double speedFactor, bool announce)
        {
            if (IsTransformed() || !IsAlive())
            {
                return;
            }
            SetTransformed(true);
            BaseDamage = (long)Math.Max(1d, BaseDamage * damageFactor);
            baseAttackPower = (long)Math.Max(1d, baseAttackPower * damageFactor);
            BaseSpeed = (int)Math.Max(1d, BaseSpeed * speedFactor);
            baseExperience = (int)Math.Max(1d, baseExperience * speedFactor);
            if (announce)
            {
                // Freezing adds 300 to BonusScore only when the unit was not already frozen, so
                // the score is not added twice if UpdateTimers froze it first.
                if (!IsFrozen())
                {
                    SetFrozen(true);
                    BonusScore += 300;
                }
                Vector2 top = Position + new Vector2(Level / 2f, 0f);
                FloatingTextManager.Show($"{Id}{StringTable.aDU()}", StringTable.aDu(), top + new Vector2(0f, -100f), Color.Red, true, false, (Texture2D)null, false, false, 1.8f, false, 0f);
                GameSession.GetInstance().GetParticleSystem()?.SpawnExplosionParticles(Position + new Vector2(Level / 2f, Charges / 2f), 24, Color.OrangeRed, 1.6f);
            }
        }

        /// <summary>
        /// Every timer here runs only for boss units. A timer already at or below zero is left
        /// alone, and each one clears its paired value on the frame it expires.
        /// </summary>
        private void UpdateTimers(GameTime gameTime)
        {
            if (!GetIsBoss())
            {
                return;
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The boss freezes once when health first drops below half of MaxHealth, unless a
            // layout is active. The check repeats every frame until it fires, and afterwards
            // IsFrozen blocks it.
            if (!IsFrozen() && Health > 0L && Health < MaxHealth * 0.5f && !GameSession.GetInstance().HasActiveLayout())
            {
                SetFrozen(true);
                BonusScore += 300;
                Vector2 top = Position + new Vector2(Level / 2f, 0f);
                FloatingTextManager.Show($"{Id}{StringTable.aDU()}", StringTable.aDu(), top + new Vector2(0f, -100f), Color.Red, true, false, (Texture2D)null, false, false, 1.8f, false, 0f);
                GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(Position + new Vector2(Level / 2f, Charges / 2f), 20, Color.OrangeRed, 1.5f);
                GameSession.GetInstance().Messages.Add(StringTable.aDV());
                GameSession.GetInstance().MessageTimes.Add(0f);
            }
            if (BonusTimer > 0f)
            {
                BonusTimer -= dt;
                if (BonusTimer <= 0f)
                {
                    Bonus = 0f;
                    IsDirty = false;
                }
            }
            if (detonateTimer > 0f)
            {
                detonateTimer -= dt;
                if (detonateTimer <= 0f)
                {
                    // On expiry, damage is bossHealth times beamAngle, truncated. For example,
                    // 1000 times 0.25 gives 250. It is passed to Charge and announced only when
                    // positive, and all four related fields are reset either way.
                    long damage = (long)(bossHealth * beamAngle);
                    if (damage > 0L)
                    {
                        Charge(damage);
                        Vector2 top = Position + new Vector2(Level / 2f, 0f);
                        string title = $"{Id}{StringTable.aDv()}";
                        string text = $"{StringTable.bm()}{damage}{StringTable.aDW()}";
                        FloatingTextManager.Show(title, text, top + new Vector2(0f, -80f), Color.MediumPurple, true, false, (Texture2D)null, false, false, 1.4f, false, 0f);
                        GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(Position + new Vector2(125f, 125f), 20, new Color(180, 100, 255), 1f);
                        List<string> messages = GameSession.GetInstance().Messages;
                        messages.Add($"{StringTable.aDw()}{bossHealth.ToString(StringTable.DO())}{StringTable.aDX()}{damage.ToString(StringTable.DO())}{StringTable.bS()}");
                        GameSession.GetInstance().MessageTimes.Add(0f);
                    }
                    bossHealth = 0L;
                    beamWidth = 0f;
                    beamAngle = 0f;
                    IsDirty = false;
                }
            }
            // damageByAttacker is cleared about once per second of accumulated frame time.
            beamTimer += dt;
            if (beamTimer >= 1f)
            {
                damageByAttacker.Clear();
                beamTimer = 0f;
            }
            if (BoostTime > 0f)
            {
                BoostTime -= dt;
                if (BoostTime <= 0f)
                {
                    BoostAmount = 0;
                }
            }
            if (DamageReductionTimer > 0f)
            {
                DamageReductionTimer -= dt;
                if (DamageReductionTimer <= 0f)
                {
                    DamageReductionPercent = 0f;
                }
            }
            if (DamageBonusTimer > 0f)
            {
                DamageBonusTimer -= dt;
                if (DamageBonusTimer <= 0f)
                {
                    DamageBonusPercent = 0f;
                }
            }
            if (SpeedBonusTimer > 0f)
            {
                SpeedBonusTimer -= dt;
                if (SpeedBonusTimer <= 0f)
                {
                    SpeedBonusPercent = 0f;
                }
            }
            if (SlowTimer > 0f)
            {
                SlowTimer -= dt;
                if (SlowTimer <= 0f)
                {
                    SlowPercent = 0f;
                }
            }
            if (ResistanceTimer > 0f)
            {
                ResistanceTimer -= dt;
                if (ResistanceTimer <= 0f)
                {
                    ResistancePercent = 0f;
                    // Expiry of the resistance timer also clears chillStacks along with the
                    // percentage.
                    chillStacks = 0;
                }
            }
        }

        /// <summary>
        /// Drives the sprite animation from how far the unit actually moved since the last frame,
        /// and does nothing when the controller is off or dt is zero or negative. On the first
        /// call, previous equals Position, so speed is 0 and the anchor starts at the current
        /// position.
        /// </summary>
        private void UpdateMotion(GameTime gameTime)
        {
            if (!CanUseController)
            {
                return;
            }
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (dt <= 0f)
            {
                return;
            }
            Vector2 previous = hasLastPosition ? lastPosition : Position;
            if (!hasLastPosition)
            {
                anchorPosition = Position;
            }
            Vector2 delta = Position - previous;
            lastPosition = Position;
            hasLastPosition = true;
            float speed = delta.Length() / dt;
            // A displacement faster than the larger of 600 and four times BaseSpeed is treated as
            // a jump, not walking. In that case the anchor resets and the sprite updates with
            // speed 0. For example, BaseSpeed 100 gives a threshold of 600, and BaseSpeed 200
            // gives 800.
            if (speed > Math.Max(600f, BaseSpeed * 4f))
            {
                anchorPosition = Position;
                AnimatedSprite.Update(dt, 0f);
                return;
            }
            // While an animation is playing, the anchor follows the unit so no facing change
            // builds up.
            if (AnimatedSprite.IsPlaying)
            {
                anchorPosition = Position;
            }
            else
            {
                Vector2 moved = Position - anchorPosition;
                // Facing changes only after 20 units of movement from the anchor, which stops
                // small jitters from flipping direction. In isometric mode the direction is taken
                // in screen space so it matches what is drawn.
                if (moved.Length() >= 20f)
                {
                    Vector2 facing = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) - IsoGrid.WorldToScreen(anchorPosition.X, anchorPosition.Y) : moved;
                    AnimatedSprite.FaceTowards(facing);
                    anchorPosition = Position;
                }
            }
            AnimatedSprite.Update(dt, speed);
        }
    }
}
