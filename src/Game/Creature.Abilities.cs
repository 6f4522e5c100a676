/*
 * Gives a creature its extra behaviours: trail particles, one-time size and stat changes, target
 * searches over damage zones, creatures and units, and timed abilities driven by a stored label.
 * The transformations (CalculateCellSpan, Shrink, Ascend and the resize in ApplySpecialType) are
 * each guarded by a boolean flag, so each applies at most once, and their multipliers stack on
 * BodyWidth and BodyHeight. The per-frame methods count their timers down by the frame's elapsed
 * seconds. IsHostileTo and IsValidTarget apply different rules depending on which game mode they
 * test first. The range queries and the Cast methods build on those rules, and ExecuteAbility
 * routes a label to the matching cast.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Boss;
using Gameplay;
using Gameplay.Ui;
using MathHelper = Microsoft.Xna.Framework.MathHelper;

namespace Game
{
    public partial class Creature
    {
        /// <summary>
        /// Runs only while the creature is highlighted (set by Ascend) and has health. Smoke and
        /// embers come from the particle-effect branch when it is usable; otherwise red sparks come
        /// from the particle system. Both branches use Turbulence as a time accumulator that turns
        /// elapsed seconds into a spawn count.
        /// </summary>
        private void EmitTrailParticles(float dt)
        {
            if (!this.IsHighlighted() || !this.HasHealth()) return;

            // Rebound decays by 2.2 per second and never goes below zero. For example, 0.5 reaches
            // 0 after about 0.23 s.
            Rebound = Math.Max(0f, Rebound - dt * 2.2f);

            ParticleSystem particles = MainGame.Instance().Particles();
            if (particles == null) return;

            // Facing holds the position from the previous frame, so step is this frame's movement.
            // Ascend resets Facing to Position so that the first frame sees no movement.
            Vector2 step = Position - Facing;
            Facing = Position;
            // The direction changes only after a move longer than 0.5 units (squared length above
            // 0.25). Otherwise the last direction in facing is kept.
            if (step.LengthSquared() > 0.25f)
            {
                Vector2 current = Camera.a(Position.X, Position.Y);
                Vector2 ahead = Camera.a(Position.X + step.X, Position.Y + step.Y);
                // Both points are passed through Camera.a. The difference runs from the projected
                // ahead point back to the current one, which is opposite to the motion as drawn. A
                // zero result is skipped because Normalize would fail on it.
                Vector2 away = current - ahead;
                if (away != Vector2.Zero)
                {
                    away.Normalize();
                    facing = away;
                }
            }

            // The base size is the larger body side times 1.1 and the stack bonus, times the
            // controller scale only when a sprite is present. For example, a 100 by 80 body with
            // bonus 1 and no sprite gives 110, so spreadX is 35.2 and the Y band runs from -46.2
            // to 33.
            float size = Math.Max(BodyWidth, BodyHeight) * 1.1f * GetStackBonus() * (HasSprite() ? Controller.Scale() : 1f);
            float spreadX = size * 0.32f;
            float minY = -size * 0.42f;
            float maxY = size * 0.30f;
            Vector2 origin = Camera.a(Position.X, Position.Y);
            Random rng = MainGame.Instance().Rng;

            // Smoke and embers when the particle effect is available.
            if (ParticleRenderer.IsEffectLoaded() && !Camera.lxw)
            {
                // Particle size scales with the body: size/430 is clamped to between 0.8 and 2. A
                // size of 110 gives 0.26, which is raised to 0.8, and a size of 1000 gives 2.
                float scale = MathHelper.Clamp(size / 430f, 0.8f, 2f);
                float smokeSpread = size * 0.22f;
                float smokeMinY = -size * 0.5f;
                float smokeMaxY = size * 0.28f;
                // Emission speeds up with Rebound: at Rebound 1 the accumulator fills three times
                // as fast.
                Turbulence += dt * (1f + 2f * Rebound);
                int budget = 8;
                // One particle is emitted per 0.025 s banked, with at most 8 per frame. With dt
                // 0.1 and Rebound 0 that is 4 particles. With Rebound 1, 0.3 s is banked, 8 are
                // emitted and 0.1 s remains.
                while (Turbulence >= 0.025f && budget-- > 0)
                {
                    Turbulence -= 0.025f;
                    float offsetX = ((float)(rng.NextDouble() * 2.0 - 1.0)) * smokeSpread;
                    float offsetY = MathHelper.Lerp(smokeMinY, smokeMaxY, (float)rng.NextDouble());
                    Vector2 spawn = origin + new Vector2(offsetX, offsetY);
                    Vector2 velocity = new Vector2(((float)rng.NextDouble() - 0.5f) * 36f, -(34f + (float)rng.NextDouble() * 70f));
                    double roll = rng.NextDouble();
                    // Colour split by the roll: 55% for the first colour, 27% for the second and
                    // 18% for the third.
                    Color color = (roll < 0.55) ? new Color(255, 206, 110)
                               : (roll < 0.82) ? new Color(255, 246, 220)
                               : new Color(255, 96, 84);
                    // About one particle in seven is large, with a longer life and a 24 to 34 base
                    // size instead of 9 to 18.
                    bool large = rng.Next(7) == 0;
                    ParticleRenderer.A(spawn, velocity, -(18f + 30f * (float)rng.NextDouble()),
                        (large ? 1.7f : 1.1f) + (float)rng.NextDouble() * 0.9f,
                        ((large ? (24f + 10f * (float)rng.NextDouble()) : (9f + 9f * (float)rng.NextDouble())) * scale),
                        color, new Color(color.R, color.G, color.B, (byte)110),
                        6f + 12f * (float)rng.NextDouble(), ((float)rng.NextDouble() - 0.5f) * 1.6f, 0f);

                    // About one particle in three also gets a fading quad that moves at 70% of the
                    // main particle's velocity.
                    if (rng.Next(3) == 0)
                    {
                        ParticleRenderer.SpawnQuad(Camera.lxv ? Camera.B(spawn.X, spawn.Y) : spawn,
                            velocity * 0.7f, -14f,
                            1.2f + (float)rng.NextDouble() * 0.8f,
                            (10f + 10f * (float)rng.NextDouble()) * scale,
                            0f,
                            new Color(255, 170, 80, 70), new Color(255, 90, 50, 0),
                            0f, 0f);
                    }
                }
                // Any backlog above 0.2 s left after the 8-particle cap is dropped, so a long
                // frame does not cause a burst of particles on later frames.
                if (Turbulence > 0.2f) Turbulence = 0f;
                return;
            }

            // The spark branch has no per-frame cap: every roughly 1/45 s banked produces three
            // sparks. For example, dt 0.1 gives 4 ticks and 12 sparks.
            Turbulence += dt;

            int spawned = 0;
            while (Turbulence >= 0.022222223f)
            {
                Turbulence -= 0.022222223f;
                for (int i = 0; i < 3; i++)
                {
                    float offsetX = ((float)(rng.NextDouble() * 2.0 - 1.0)) * spreadX;
                    float offsetY = MathHelper.Lerp(minY, maxY, (float)rng.NextDouble());
                    // Sparks start half of spreadX along facing, on the side away from the
                    // direction of travel.
                    Vector2 spawn = origin + new Vector2(offsetX, offsetY) + facing * (spreadX * 0.5f);

                    Vector2 screenPos = Camera.lxv ? Camera.B(spawn.X, spawn.Y) : spawn;

                    // Velocity pushes along facing at 70 to 180 units per second, plus a sideways
                    // jitter of up to ±25 and an upward term of 40 to 110.
                    Vector2 velocity = facing * (70f + (float)rng.NextDouble() * 110f)
                                + new Vector2(((float)rng.NextDouble() - 0.5f) * 50f, -40f - (float)rng.NextDouble() * 70f);
                    float life = 0.55f + (float)rng.NextDouble() * 0.6f;
                    float particleSize = 6f + (float)rng.NextDouble() * 9f;
                    double roll = rng.NextDouble();
                    // Colour split by the roll: 45% for the first red, 35% for the second and 20%
                    // for the darkest.
                    Color color = (roll < 0.45) ? new Color(255, 60, 40)
                                 : (roll < 0.8) ? new Color(255, 120, 60)
                                 :                new Color(190, 25, 25);
                    particles.SpawnCustomParticle(screenPos, velocity, life, color, particleSize, 1f, 0f);
                    spawned++;
                }
            }

            // A third of the fresh particles get the glow.
            if (spawned > 0) particles.MakeRecentParticlesGlow(Math.Max(1, spawned / 3));
        }

        /// <summary>
        /// IsEmpowered and SetEmpowered read and write IsOverdrive under another name.
        /// </summary>
        public bool IsEmpowered() { return IsOverdrive; }

        private void SetEmpowered(bool value) { IsOverdrive = value; }

        /// <summary>
        /// Runs at most once, because the IsOverdrive flag is set before anything else. It stuns
        /// the creature and scales both body sides by scale, with the result cut to an int. With
        /// the default 2.5, a width of 40 becomes 100.
        /// </summary>
        public void CalculateCellSpan(int auraIndex, float scale = 2.5f)
        {
            if (this.IsEmpowered()) return;
            this.SetEmpowered(true);
            this.Stun();
            this.BodyWidth = (int)(this.BodyWidth * scale);
            this.BodyHeight = (int)(this.BodyHeight * scale);
            // The aura is applied only when a unit sprite exists for auraIndex. ApplyAura checks
            // this again on its own.
            if (SpriteLibrary.IsUnitAvailable(auraIndex)) this.ApplyAura(auraIndex);
        }

        /// <summary>
        /// IsShrunk and SetShrunk reuse the IsDying field as the shrink flag.
        /// </summary>
        public bool IsShrunk() { return IsDying; }

        private void SetShrunk(bool value) { IsDying = value; }

        /// <summary>
        /// Runs at most once, guarded by that flag. Both body sides drop to 65% and are truncated,
        /// so 100 becomes 65. Shrinking after CalculateCellSpan stacks with it.
        /// </summary>
        public void Shrink(int auraIndex)
        {
            if (this.IsShrunk()) return;
            this.SetShrunk(true);
            this.BodyWidth = (int)(this.BodyWidth * 0.65f);
            this.BodyHeight = (int)(this.BodyHeight * 0.65f);
            if (SpriteLibrary.IsUnitAvailable(auraIndex)) this.ApplyAura(auraIndex);
        }

        /// <summary>
        /// Runs at most once, guarded by the highlight flag, which also switches on
        /// EmitTrailParticles. Width and height grow 4x. Burst and Tally grow 4x only when Burst is
        /// non-zero.
        /// </summary>
        public void Ascend()
        {
            if (this.IsHighlighted()) return;
            this.SetHighlighted(true);
            Facing = Position;

            BodyWidth = (int)(BodyWidth * 4f);
            BodyHeight = (int)(BodyHeight * 4f);
            if (this.Burst != 0) { Burst = (int)(Burst * 4f); Tally = (int)(Tally * 4f); }
            // MaxHealth is multiplied by 100 in double precision and clamped to long.MaxValue
            // before the cast, so very large health does not wrap. Health is then refilled to the
            // new maximum.
            double scaledHealth = MaxHealth * 100d;
            this.MaxHealth = scaledHealth >= 9.223372036854776e+18 ? long.MaxValue : (long)scaledHealth;
            this.SetHealth(MaxHealth);
            // Attack grows 8x with the same clamp, so 50 becomes 400.
            double scaledAttack = Attack * 8d;
            this.Attack = scaledAttack >= 9.223372036854776e+18 ? long.MaxValue : (long)scaledAttack;

            ParticleSystem particles = MainGame.Instance().Particles();
            Color red = new Color(255, 70, 50);
            Color gold = new Color(255, 200, 90);
            // The effects use null-conditional calls, so a missing particle system skips them and
            // the stat changes still apply.
            particles?.SpawnDivinePillar(this.Position, 70, gold, red, 900f, 140f);
            particles?.SpawnShockwaveRing(this.Position, 900f, red, 0.8f, 12f);
            particles?.SpawnShockwaveRing(this.Position, 600f, gold, 0.6f, 8f);
            particles?.SpawnGlowingUpwardParticles(this.Position, 40, red, 3f);
            FloatingText.A(Localization.LocalizedText.aHe() + GetHashCode(), Localization.LocalizedText.aHF(), this.Position + new Vector2(0f, -260f), red, false, false, null, false, false, 2.2f, false, 0f);

            // A message and a 0 are added to Messages and LogTimes in the same step.
            MainGame.Instance().Messages.Add(Localization.LocalizedText.aHf());
            MainGame.Instance().LogTimes.Add(0f);
            MainGame.Instance().Camera?.A(14f, 0.6f);
        }

        private void DrawNameLabel(SpriteBatch spriteBatch, Vector2 position, float height)
        {
            // Drawing stops early when pixelTexture2.A() returns null. Nothing is drawn without a
            // font.
            if (MainGame.Instance().pixelTexture2.A() is null) return;
            // time runs from the system tick count in seconds and wraps every 100 s.
            float time = (Environment.TickCount64 % 100000L) / 1000f;
            Color gold = new Color(255, 200, 90);
            SpriteFont font = MainGame.Instance().Font;
            if (font != null)
            {
                string label = Localization.LocalizedText.aHF();
                float textScale = 1.1f;
                Vector2 textSize = font.MeasureString(label) * textScale;
                // The label is centred horizontally on position and sits above it by 0.55 of
                // height plus the text's own height.
                Vector2 textPos = position + new Vector2(-textSize.X / 2f, -height * 0.55f - textSize.Y);
                // pulse swings between 0.5 and 1.0 at 5 radians per second and blends the text
                // from gold toward white.
                float pulse = 0.75f + 0.25f * MathF.Sin(time * 5f);
                for (int i = 0; i < 4; i++)
                {
                    // Four black copies at the diagonal offsets (±2, ±2) form an outline before
                    // the coloured label is drawn on top.
                    Vector2 shadowOffset = new Vector2(i < 2 ? -2f : 2f, (i & 1) == 0 ? -2f : 2f);
                    spriteBatch.DrawString(font, label, textPos + shadowOffset, Color.Black, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                }
                spriteBatch.DrawString(font, label, textPos, Color.Lerp(gold, Color.White, pulse), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Every value is clamped to be non-negative and health is filled to the new maximum.
        /// </summary>
        public void SetStats(long health, int moveSpeed, long attack, long installTick = 0L)
        {
            this.SetHealth(Math.Max(0L, health));
            this.MaxHealth = Math.Max(0L, health);
            this.MoveSpeed = Math.Max(0, moveSpeed);
            this.Attack = Math.Max(0L, attack);
            this.SetInstallTick(Math.Max(0L, installTick));
            // Only the first call, while IsCorrupted is false, copies the values into
            // baseMaxHealth, Stacks and Cost. Later calls change the live stats but leave those
            // copies as they were.
            if (!this.IsCorrupted)
            {
                this.baseMaxHealth = this.MaxHealth;
                this.Stacks = this.MoveSpeed;
                this.Cost = this.Attack;
                this.IsCorrupted = true;
            }
        }

        public void ApplySpecialType(SpecialType type)
        {
            this.SetSpecial(type);
            // Clearing Haste, Rage and DashBoostTimer lets the new special act on its first
            // update, because its checks fire at zero or below.
            this.Haste = 0f; this.Rage = 0f; this.DashBoostTimer = 0f;
            // The 1.3x size growth happens once, guarded by IsRespawning. Switching to another
            // special later does not grow the creature again, and setting None never undoes it.
            if (type != SpecialType.None && !this.IsRespawning)
            {
                this.IsRespawning = true;
                this.BodyWidth = (int)(this.BodyWidth * 1.3f);
                this.BodyHeight = (int)(this.BodyHeight * 1.3f);
                if (this.Burst != 0) { this.Burst = (int)(this.Burst * 1.3f); this.Tally = (int)(this.Tally * 1.3f); }
            }
            if (type == SpecialType.ShadowBlink)
            {
                int spriteIndex = SpriteLibrary.FindSpecialIndex(type);
                // The animator is swapped only when a sprite index is found. A negative index
                // keeps the current controller.
                if (spriteIndex >= 0) { this.Controller = new SpriteAnimator(spriteIndex); this.useWhiteTint = true; }
            }
        }

        public int GetAuraId() { return auraId; }

        private void SetAuraId(int value) { auraId = value; }

        public void ApplyAura(int auraIndex)
        {
            if (!SpriteLibrary.IsUnitAvailable(auraIndex)) return;
            this.SetAuraId(auraIndex);
            this.Controller = new SpriteAnimator(auraIndex);
            this.useWhiteTint = true;
        }

        private Color GetAuraColor()
        {
            // Specials without a case here, including None, use white.
            switch (this.Special2())
            {
                case SpecialType.ShadowBlink: return new Color(95, 95, 120);
                case SpecialType.FlameDasher: return new Color(255, 110, 80);
                case SpecialType.Juggernaut: return new Color(205, 140, 60);
                default: return Color.White;
            }
        }

        /// <summary>
        /// The special acts only when a target exists. If there is none, the method returns before
        /// any timer is decremented.
        /// </summary>
        private void UpdateSpecialAbility(GameTime gameTime, List<DamageZone> zones, DungeonMap map)
        {
            if (this.Special2() == SpecialType.None) return;
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector2 target;
            // A host with a positive remaining amount takes priority over searching. Otherwise the
            // nearest hostile creature within 2000 units is used.
            if (this.Host != null && this.Host.GetRemaining() > 0L) target = this.Host.Origin;
            else
            {
                Creature nearest = this.FindNearestMonster(2000f);
                if (nearest == null) return;
                target = nearest.Position;
            }

            if (this.Special2() == SpecialType.ShadowBlink)
            {
                // Haste is the teleport cooldown. While it is at zero or below, the range check
                // repeats every frame until the target falls between 280 and 2000 units.
                this.Haste -= dt;
                if (this.Haste <= 0f)
                {
                    float distance = Vector2.Distance(this.Position, target);
                    if (distance <= 2000f && distance >= 280f)
                    {
                        MainGame.Instance().Particles().SpawnSpiralParticles(this.Position, 12, Color.DarkSlateGray, 1.2f);
                        Vector2 landing = this.SnapToGrid(target, map.TileSize());

                        // The tile check runs only outside an active battle and when Tiles2
                        // exists. The landing cell must be inside the bounds and hold Tile.B, or
                        // the teleport is retried after 1 s.
                        if (MainGame.Instance().ActiveBattle == null && map.Tiles2 != null)
                        {
                            int column = (int)(landing.X / map.TileSize());
                            int row = (int)(landing.Y / map.TileSize());
                            if (column < 0 || row < 0 || column >= map.Rows() || row >= map.Columns() || map.Tiles2[column, row] != Tile.B)
                            {
                                Haste = 1f; // no valid landing tile; retry shortly
                                return;
                            }
                        }

                        // After the teleport the old path no longer fits, so the waypoints and the
                        // step index are reset before the 6 s cooldown begins.
                        this.Position = landing;
                        this.waypoints.Clear();
                        this.pathStep = 0;
                        this.IsStuck = true;
                        MainGame.Instance().Particles().SpawnExplosionParticles(this.Position, 28, Color.Black, 1.4f);
                        MainGame.Instance().Particles().SpawnSpiralParticles(this.Position, 16, Color.MediumPurple, 1.2f);
                        this.Haste = 6f;
                    }
                }
                return;
            }

            if (this.Special2() == SpecialType.FlameDasher)
            {
                // Rage is the dash cooldown, and it keeps counting down during the dash. A 3.5 s
                // cooldown therefore allows the next dash about 3.05 s after the 0.45 s dash ends.
                this.Rage -= dt;
                if (this.DashBoostTimer > 0f) // mid-dash: trailing flame
                {
                    this.DashBoostTimer -= dt;
                    MainGame.Instance().Particles().SpawnParticles(this.Position, 2, Color.OrangeRed, 0.6f);
                    return;
                }
                // A new dash starts only when the target is at least 220 units away.
                if (this.Rage <= 0f && Vector2.Distance(this.Position, target) >= 220f)
                {
                    this.DashBoostTimer = 0.45f;
                    this.Rage = 3.5f;
                    MainGame.Instance().Particles().SpawnAOEBurningEffect(this.Position, 90f, Color.OrangeRed, 0.45f);
                }
            }
        }

        /// <summary>
        /// Ids come from a post-increment, so the first creature gets the current nextId. A
        /// repeated id overwrites the earlier entry.
        /// </summary>
        public void Register(Creature creature)
        {
            // The new creature is stored in monstersById under the id it was just given.
            creature.SetId(this.nextId++);
            this.monstersById[creature.Id()] = creature;
        }

        private bool IsValidTarget(DamageZone zone)
        {
            // A zone is rejected when it is null, when Status.C() is zero or below, or when ncm is
            // set. The game modes are then checked in a fixed order, and the first one that
            // applies decides the result.
            if (zone == null || zone.Status == null) return false;
            if (zone.Status.C() <= 0L) return false;
            if (zone.Status.ncm) return false;
            if (MainGame.Instance().HasLevel())
            {
                return zone.Status.myh == Localization.LocalizedText.fJ() && zone.Status.mxu != this.OwnerId;
            }
            if (MainGame.Instance().IsEndlessMode())
            {
                // In endless mode a creature with a home area, or one with no owner, never targets
                // a zone. Otherwise both owner slots must resolve to zero or above and must
                // differ.
                if (this.HomeAreaId >= 0 || this.OwnerId < 0) return false;
                if (zone.Status.Bl()) return false;
                int ownSlot = MainGame.GetOwnerSlot(this.OwnerId);
                int targetSlot = MainGame.GetOwnerSlot(zone.Status.mxu);
                return ownSlot >= 0 && targetSlot >= 0 && ownSlot != targetSlot;
            }
            // Ownerless creatures take any zone whose mxu does not pass BossTrigger.D.
            if (this.OwnerId < 0)
            {
                return !BossTrigger.D(zone.Status.mxu);
            }
            if (MainGame.Instance().CanPlaceUnits())
            {
                int ownSlot = MainGame.GetOwnerSlot(this.OwnerId);
                int targetSlot = MainGame.GetOwnerSlot(zone.Status.mxu);
                return ownSlot >= 0 && targetSlot >= 0 && ownSlot != targetSlot;
            }
            // By default, any zone not owned by this creature's owner is valid.
            return zone.Status.mxu != this.OwnerId;
        }

        /// <summary>
        /// Returns how many cells to scan in each direction for the given range, measured from a
        /// zone origin offset by 150. For range 100 and tile 64, forward is floor(250/64) = 3 and
        /// backward is ceil(14/64) - 1 = 0, so the result is 3. A tile size of zero or below gives
        /// 0.
        /// </summary>
        private static int CellRadius(float range, int tileSize)
        {
            if (tileSize <= 0) return 0;
            int forward = (int)Math.Floor((double)((150f + range) / tileSize));
            int backward = (int)Math.Ceiling((double)((tileSize - 150f + range) / tileSize)) - 1;
            return Math.Max(0, Math.Max(forward, backward));
        }

        private DamageZone FindNearestTarget(List<DamageZone> zones, DungeonMap map)
        {
            // Without the cell dictionary, the method scans the list and returns the first valid
            // zone in list order whose centre lies within lat plus half a tile.
            Dictionary<Point, DamageZone> byCell;
            byCell = MainGame.Instance().Enemies?.e();
            if (byCell == null)
            {
                foreach (DamageZone zone in zones)
                {
                    if (!this.IsValidTarget(zone)) continue;
                    // A zone's centre is its Origin plus (150, 150). The reach allows half a tile
                    // of slack beyond lat.
                    Vector2 center = zone.Origin + new Vector2(150f, 150f);
                    if (Vector2.Distance(Position, center) - map.TileSize() * 0.5f <= this.lat) return zone;
                }
                return null;
            }
            // The indexed scan covers a square of cells around the creature's own cell. Among the
            // zones in range it keeps the one with the smallest ticks, and on a tie the first one
            // visited wins.
            int radius = CellRadius(this.lat + map.TileSize() * 0.5f, map.TileSize());
            int cellX = (int)Math.Floor((double)(Position.X / map.TileSize()));
            int cellY = (int)Math.Floor((double)(Position.Y / map.TileSize()));
            DamageZone best = null;
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    if (!byCell.TryGetValue(new Point(cellX + dx, cellY + dy), out DamageZone candidate) || !this.IsValidTarget(candidate)) continue;
                    Vector2 center = candidate.Origin + new Vector2(150f, 150f);
                    if (Vector2.Distance(Position, center) - map.TileSize() * 0.5f > this.lat) continue;
                    if (best == null || candidate.ticks < best.ticks) best = candidate;
                }
            }
            return best;
        }

        private bool IsHostileTo(Creature other)
        {
            // The checks run in this order: self, dead or null; both creatures ownerless;
            // BossTrigger.A; world-ready mode; unit placement; and finally the BossTrigger.D
            // flags.
            if (other == null || other == this) return false;
            if (!other.HasHealth()) return false;
            int ownId = this.OwnerId;
            int otherId = other.OwnerId;
            if (ownId < 0 && otherId < 0) return false;
            if (BossTrigger.A(ownId, otherId)) return false;
            // When the world is ready, creatures are hostile exactly when one has an owner (zero
            // or above) and the other does not.
            if (MainGame.Instance().IsWorldReady()) return (ownId >= 0) != (otherId >= 0);
            if (MainGame.Instance().CanPlaceUnits())
            {
                int ownSlot = MainGame.GetOwnerSlot(ownId);
                int otherSlot = MainGame.GetOwnerSlot(otherId);
                return ownSlot >= 0 && otherSlot >= 0 && ownSlot != otherSlot;
            }
            bool ownFlag = BossTrigger.D(ownId);
            bool otherFlag = BossTrigger.D(otherId);
            // Otherwise an owned creature is hostile to one whose owner passes BossTrigger.D, and
            // the same applies the other way round.
            return (ownId >= 0 && otherFlag) || (otherId >= 0 && ownFlag);
        }

        private Creature FindNearestMonster(float range)
        {
            EnemySpawner spawner = MainGame.Instance().Enemies;
            if (spawner == null) return null;
            // An ownerless creature gets no target when spawner.f() is true and spawner.g() is 0.
            if (this.OwnerId < 0 && spawner.f() && spawner.g() == 0) return null;

            Creature best = null;
            float bestDistance = float.MaxValue;
            int bestOrder = int.MaxValue;
            // Distances are compared squared to avoid square roots. A range of 2000 becomes
            // 4,000,000.
            float rangeSquared = range * range;
            if (!spawner.f())
            {
                foreach (Creature candidate in spawner.d())
                {
                    if (!this.IsHostileTo(candidate)) continue;
                    float distance = Vector2.DistanceSquared(this.Position, candidate.Position);
                    if (distance > rangeSquared) continue;
                    // In the linear scan a tie keeps the first candidate, because the comparison
                    // is strict.
                    if (distance < bestDistance) { bestDistance = distance; best = candidate; }
                }
                return best;
            }

            // Indexed route: only the grid cells within range are visited.
            int cellRadius = EnemySpawner.a(range);
            int cellX = spawner.B(this.Position.X);
            int cellY = spawner.b(this.Position.Y);
            for (int x = cellX - cellRadius; x <= cellX + cellRadius; x++)
            {
                for (int y = cellY - cellRadius; y <= cellY + cellRadius; y++)
                {
                    int index = spawner.A(x, y);
                    // Each cell gives a starting index, and spawner.a steps through the chain from
                    // there until it returns a negative index.
                    while (index >= 0)
                    {
                        // Equal distance: the earlier registration wins.
                        Creature candidate = spawner.B(index);
                        if (this.IsHostileTo(candidate))
                        {
                            float distance = Vector2.DistanceSquared(this.Position, candidate.Position);
                            if (distance <= rangeSquared)
                            {
                                // CellY is used as the tie-break order.
                                int order = candidate.CellY;
                                if (distance < bestDistance || (distance == bestDistance && order < bestOrder)) { bestDistance = distance; bestOrder = order; best = candidate; }
                            }
                        }
                        index = spawner.a(index);
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Every hostile creature within 180 units, other than source, takes half the damage, with
        /// a minimum of 1. Damage 7 gives 3, and damage 1 gives 1. The fire effect is spawned only
        /// if something was hit.
        /// </summary>
        private void SpreadBurn(Creature source, long damage)
        {
            EnemySpawner spawner = MainGame.Instance()?.Enemies;
            if (spawner == null) return;

            long splash = Math.Max(1L, (long)(damage * 0.5f));
            bool hitAny = false;
            foreach (Creature candidate in spawner.d())
            {
                if (object.ReferenceEquals(candidate, source) || !this.IsHostileTo(candidate)) continue;
                if (Vector2.Distance(this.Position, candidate.Position) > 180f) continue;
                candidate.TakeDamage(splash, this.PrimaryElement(), null, false, Color.OrangeRed, 1f, false, this, false);
                hitAny = true;
            }
            if (hitAny) MainGame.Instance().Particles().SpawnAOEBurningEffect(this.Position, 180f, Color.OrangeRed, 0.4f);
        }

        /// <summary>
        /// An interval of zero or below falls back to 5 s. The countdown starts full, so the first
        /// cast happens one interval after the call.
        /// </summary>
        public void SayLine(string label, float interval)
        {
            this.SetLabel(label);
            this.SetSight(interval > 0f ? interval : 5f);
            this.Wetness = this.Sight();
        }

        /// <summary>
        /// Wetness counts down to the next cast of the stored label. Nothing happens without a
        /// label or without health.
        /// </summary>
        private void UpdateSpeech(GameTime gameTime)
        {
            if (string.IsNullOrEmpty(this.Label()) || !this.HasHealth()) return;
            this.Wetness -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (this.Wetness > 0f) return;
            // When no enemy is within 300 units, the method checks again every 0.25 s and does not
            // wait a full interval.
            if (!this.HasEnemyInRange(300f))
            {
                this.Wetness = 0.25f; // nothing in range; poll again shortly
                return;
            }
            this.ExecuteAbility(this.Label());
            // After a cast the wait is at least 1 s, so an interval of 0.5 still waits 1 s.
            this.Wetness = Math.Max(1f, this.Sight());
        }

        private bool IsValidUnitTarget(GameContext unit)
        {
            // Rejects null units, units where W() is false and units with ncm set. Ownerless
            // creatures then apply BossTrigger.D to mxu; owned ones target any other owner.
            if (unit == null || !unit.W() || unit.ncm) return false;
            if (OwnerId < 0) return !BossTrigger.D(unit.mxu);
            return unit.mxu != OwnerId;
        }

        /// <summary>
        /// Returns every hostile creature within range, inclusive, in the spawner's order. The
        /// result is an empty list when there is no spawner.
        /// </summary>
        private List<Creature> GetMonstersInRange(float range)
        {
            var result = new List<Creature>();
            EnemySpawner spawner = MainGame.Instance()?.Enemies;
            if (spawner == null) return result;
            foreach (Creature candidate in spawner.d())
            {
                if (!this.IsHostileTo(candidate)) continue;
                if (Vector2.Distance(Position, candidate.Position) > range) continue;
                result.Add(candidate);
            }
            return result;
        }

        /// <summary>
        /// Uses the same filter as IsValidUnitTarget and measures distance to the point returned by
        /// ah(). The result is empty when there is no cell map.
        /// </summary>
        private List<GameContext> GetUnitsInRange(float range)
        {
            var result = new List<GameContext>();
            var cells = MainGame.Instance()?.Cells;
            if (cells == null) return result;
            foreach (GameContext unit in cells.Values)
            {
                if (!this.IsValidUnitTarget(unit)) continue;
                if (Vector2.Distance(Position, unit.ah()) > range) continue;
                result.Add(unit);
            }
            return result;
        }

        /// <summary>
        /// Uses the same rules as the two range lists and returns true on the first match, so it is
        /// true exactly when either list would be non-empty.
        /// </summary>
        private bool HasEnemyInRange(float range)
        {
            var spawner = MainGame.Instance()?.Enemies;
            if (spawner != null)
            {
                foreach (Creature candidate in spawner.d())
                {
                    if (!this.IsHostileTo(candidate)) continue;
                    if (Vector2.Distance(Position, candidate.Position) <= range) return true;
                }
            }
            var cells = MainGame.Instance()?.Cells;
            if (cells != null)
            {
                foreach (GameContext unit in cells.Values)
                {
                    if (!this.IsValidUnitTarget(unit)) continue;
                    if (Vector2.Distance(Position, unit.ah()) <= range) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Attack times factor times alpha, truncated and raised to at least 1. For example, Attack
        /// 10, factor 3 and alpha 1 give 30, and Attack 0 gives 1.
        /// </summary>
        private long ComputeAbilityPower(float factor)
        {
            return Math.Max(1L, (long)(Attack * factor * alpha));
        }

        /// <summary>
        /// Unlike SpreadBurn, the hit is passed no attacking creature and uses the default colour.
        /// </summary>
        private void ApplyElementalHit(Creature target, long damage, EvvaBex.ElementType element)
        {
            target.TakeDamage(damage, element, null, false, default, 1f, false, null, false);
        }

        private void ApplyHitToUnit(GameContext target, long damage) => target.A(damage, this);

        /// <summary>
        /// Heals are scaled by GetBleedMultiplier and capped at MaxHealth. The floating text shows
        /// the scaled amount even when the cap cuts it: at 90 of 100 with a heal of 30, health
        /// becomes 100 and the text shows 30.
        /// </summary>
        private void Heal2(long amount)
        {
            if (amount <= 0L) return;
            long healed = (long)(amount * GetBleedMultiplier());
            this.SetHealth(Math.Min(this.GetHealth() + healed, this.MaxHealth));
            FloatingText.A(Localization.LocalizedText.aHG() + this.Id() + Localization.LocalizedText.aHg(), Localization.LocalizedText.bm() + healed, this.Position + new Vector2(0f, -50f), Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
        }

        private void ShowFloatingText(string text, Color color)
        {
            FloatingText.A(Localization.LocalizedText.aHG() + this.Id() + Localization.LocalizedText.aHH(), text, this.Position + new Vector2(0f, -80f), color, false, false, null, false, false, 1f, false, 0f);
        }

        /// <summary>
        /// Compares the label with each localized ability name in turn. A label that matches none
        /// of them does nothing.
        /// </summary>
        private void ExecuteAbility(string ability)
        {
            if (ability == Localization.LocalizedText.e()) CastFireNova();
            else if (ability == Localization.LocalizedText.F()) CastFrostShards();
            else if (ability == Localization.LocalizedText.f()) CastEnergyBolt();
            else if (ability == Localization.LocalizedText.G()) CastExecute();
            else if (ability == Localization.LocalizedText.g()) CastFrostBolt();
            else if (ability == Localization.LocalizedText.H()) CastEnergyBurst();
            else if (ability == Localization.LocalizedText.h()) CastChainBlast();
            else if (ability == Localization.LocalizedText.I()) CastStunStrike();
            else if (ability == Localization.LocalizedText.i()) CastChainLightning2();
            else if (ability == Localization.LocalizedText.J()) CastFireVolley();
        }

        /// <summary>
        /// Deals 3x power to every hostile creature and unit within 300 units.
        /// </summary>
        private void CastFireNova()
        {
            long power = this.ComputeAbilityPower(3f);
            foreach (Creature monster in this.GetMonstersInRange(300f)) this.ApplyElementalHit(monster, power, EvvaBex.ElementType.Fire);
            foreach (GameContext unit in this.GetUnitsInRange(300f)) this.ApplyHitToUnit(unit, power);
            MainGame.Instance().Particles().SpawnFireNova(this.Position, 300f, 70);
            this.ShowFloatingText(Localization.LocalizedText.e(), Color.Orange);
        }

        /// <summary>
        /// Deals 2x power to all targets within 300 units, and only creatures also receive
        /// ApplyFreezeOrStun(0.4, 3).
        /// </summary>
        private void CastFrostShards()
        {
            long power = this.ComputeAbilityPower(2f);
            foreach (Creature monster in this.GetMonstersInRange(300f))
            {
                this.ApplyElementalHit(monster, power, EvvaBex.ElementType.Ice);
                monster.ApplyFreezeOrStun(0.4f, 3f);
            }
            foreach (GameContext unit in this.GetUnitsInRange(300f)) this.ApplyHitToUnit(unit, power);
            MainGame.Instance().Particles().SpawnFrostShards(this.Position, 12, Color.AliceBlue);
            this.ShowFloatingText(Localization.LocalizedText.F(), Color.LightBlue);
        }

        /// <summary>
        /// Hits one creature chosen at random. Units are tried only when no creature is in range.
        /// The caster heals by power even if nothing was hit.
        /// </summary>
        private void CastEnergyBolt()
        {
            long power = this.ComputeAbilityPower(2f);
            List<Creature> monsters = this.GetMonstersInRange(300f);
            if (monsters.Count > 0)
            {
                var pick = monsters[MainGame.Instance().Rng.Next(monsters.Count)];
                this.ApplyElementalHit(pick, power, EvvaBex.ElementType.Energy);
                MainGame.Instance().Particles().SpawnExplosionParticles(pick.Position, 10, Color.White, 1f);
            }
            else
            {
                List<GameContext> units = this.GetUnitsInRange(300f);
                if (units.Count > 0) this.ApplyHitToUnit(units[MainGame.Instance().Rng.Next(units.Count)], power);
            }
            this.Heal2(power);
            this.ShowFloatingText(Localization.LocalizedText.f(), Color.White);
        }

        /// <summary>
        /// Deals 4x power to the creature with the most health. On a tie the first one found stays
        /// chosen. When no creature is in range, the unit with the largest C() is hit instead.
        /// </summary>
        private void CastExecute()
        {
            long power = ComputeAbilityPower(4f);
            List<Creature> monsters = GetMonstersInRange(300f);
            if (monsters.Count > 0)
            {
                var pick = monsters[0];
                foreach (var monster in monsters) if (monster.GetHealth() > pick.GetHealth()) pick = monster;
                this.ApplyElementalHit(pick, power, EvvaBex.ElementType.None);
                MainGame.Instance().Particles().SpawnExplosionParticles(pick.Position, 12, Color.YellowGreen, 1f);
            }
            else
            {
                var units = GetUnitsInRange(300f);
                if (units.Count > 0)
                {
                    var pick = units[0];
                    foreach (var unit in units) if (unit.C() > pick.C()) pick = unit;
                    this.ApplyHitToUnit(pick, power);
                }
            }
            ShowFloatingText(Localization.LocalizedText.G(), Color.YellowGreen);
        }

        /// <summary>
        /// Deals 2x power as ice to one random creature and applies ApplyFreezeOrStun(0, 1.5). When
        /// there are no creatures, a random unit is hit instead.
        /// </summary>
        private void CastFrostBolt()
        {
            long power = this.ComputeAbilityPower(2f);
            List<Creature> monsters = this.GetMonstersInRange(300f);
            if (monsters.Count > 0)
            {
                var pick = monsters[MainGame.Instance().Rng.Next(monsters.Count)];
                this.ApplyElementalHit(pick, power, EvvaBex.ElementType.Ice);
                pick.ApplyFreezeOrStun(0f, 1.5f);
                MainGame.Instance().Particles().SpawnExplosionParticles(pick.Position, 8, Color.Cyan, 0.9f);
            }
            else
            {
                List<GameContext> units = this.GetUnitsInRange(300f);
                if (units.Count > 0) this.ApplyHitToUnit(units[MainGame.Instance().Rng.Next(units.Count)], power);
            }
            this.ShowFloatingText(Localization.LocalizedText.g(), Color.Cyan);
        }
    }
}
