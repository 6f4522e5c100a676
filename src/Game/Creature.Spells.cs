/*
 * Spell routines and per-frame updates for a creature. Damage spells pick the nearest enemy within
 * CastRange(), apply scaled damage and spawn particles, and fall back to the first unit from
 * GetUnitsInRange when no enemy is found. Support spells apply the same effect to every unit
 * returned by FindUnitsInRange(range, true), but draw particles for at most eight of them.
 * ApplyItems and FindFreeTileNear choose a target zone or a free cell on the dungeon map. The
 * update methods count down timer fields, and when a timer runs out they clear the values tied to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boss;
using EvvaBex;
using Gameplay;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class Creature
    {
        /// <summary>
        /// A non-empty Label() replaces the bolt entirely. The ability runs at half alpha, and the
        /// finally block restores full alpha even if ExecuteAbility throws.
        /// </summary>
        private void CastArcaneBolt()
        {
            if (!string.IsNullOrEmpty(Label()))
            {
                alpha = 0.5f;
                try { ExecuteAbility(Label()); }
                finally { alpha = 1f; }
                MainGame.Instance().Particles().SpawnSpiralParticles(Position, 12, Color.MediumPurple, 1.5f);
                return;
            }
            Creature mob = FindNearestEnemy(CastRange());
            long v = ScaledDamage(1.5f);
            if (mob != null) { ApplyElementalHit(mob, v, EvvaBex.ElementType.None); MainGame.Instance().Particles().SpawnExplosionParticles(mob.Position, 10, Color.MediumPurple, 1f); }
            else { foreach (GameContext tile in GetUnitsInRange(CastRange())) { ApplyHitToUnit(tile, v); break; } }
        }
        /// <summary>
        /// Only one target is struck: the nearest enemy takes 2x scaled Lightning damage, or else
        /// the first unit in range. The arc is drawn from the caster.
        /// </summary>
        private void CastChainLightning()
        {
            float range = CastRange(); long v = ScaledDamage(2f);
            Creature mob = FindNearestEnemy(range);
            if (mob != null) { ApplyElementalHit(mob, v, EvvaBex.ElementType.Lightning); MainGame.Instance().Particles().SpawnLightningArc(Position, mob.Position, Color.Yellow, 1f); MainGame.Instance().Particles().SpawnExplosionParticles(mob.Position, 12, Color.Yellow, 1.1f); }
            else { foreach (GameContext tile in GetUnitsInRange(range)) { ApplyHitToUnit(tile, v); MainGame.Instance().Particles().SpawnLightningArc(Position, tile.ah(), Color.Yellow, 1f); break; } }
        }

        /// <summary>
        /// The pivot takes 2x damage. Other monsters take 1x if they are within the caster's cast
        /// range and also within 120 units of the pivot, so the splash is centred on the impact
        /// point, not on the caster.
        /// </summary>
        private void CastMeteorImpact()
        {
            float range = CastRange(); Creature pivot = FindNearestEnemy(range);
            if (pivot != null)
            {
                Vector2 pos = pivot.Position;
                ApplyElementalHit(pivot, ScaledDamage(2f), EvvaBex.ElementType.None);
                long v = ScaledDamage(1f);
                // The pivot is skipped here so it is not hit a second time by the splash.
                foreach (Creature mob in GetMonstersInRange(range)) { if (mob == pivot) continue; if (Vector2.Distance(pos, mob.Position) <= 120f) ApplyElementalHit(mob, v, EvvaBex.ElementType.None); }
                // The meteor's visual path starts 420 units above the impact point, at a smaller
                // Y, and ends on it.
                MainGame.Instance().Particles().SpawnMeteorFallParticles(pos + new Vector2(0f, -420f), pos, 18, Color.LightGreen, Color.White);
                MainGame.Instance().Particles().SpawnExplosionParticles(pos, 10, Color.LightGreen, 0.9f);
            }
            else { foreach (GameContext tile in GetUnitsInRange(range)) { ApplyHitToUnit(tile, ScaledDamage(2f)); MainGame.Instance().Particles().SpawnMeteorFallParticles(tile.ah() + new Vector2(0f, -420f), tile.ah(), 18, Color.LightGreen, Color.White); break; } }
        }

        /// <summary>
        /// ChainToNearest hits up to three monsters. Only creatures in its returned list are
        /// frozen, so when it falls back to a unit, nothing is frozen.
        /// </summary>
        private void CastFrostVolley()
        {
            List<Creature> hit = ChainToNearest(3, ScaledDamage(0.75f), EvvaBex.ElementType.Ice, Color.Violet, true);
            foreach (Creature mob in hit) mob.ApplyFreezeOrStun(0.75f, 2f);
        }

        /// <summary>
        /// Besides healing, this stores the cast time in hitEffectStart and the range in Brace for
        /// other code to read.
        /// </summary>
        private void CastHealingWave()
        {
            float range = CastRange(); int fxBudget = 0;
            foreach (Creature ally in FindUnitsInRange(range, true))
            {
                // Heals 10% of MaxHealth, scaled by the ally's bleed multiplier and never below 1.
                // For example, MaxHealth 5000 with a multiplier of 1 heals 500, while MaxHealth 5
                // gives 0.5, which truncates to 0 and is raised to 1.
                long heal = System.Math.Max(1L, (long)(ally.MaxHealth * 0.1 * ally.GetBleedMultiplier()));
                ally.Heal(heal);
                FloatingText.A(Localization.LocalizedText.aHG() + ally.Id() + Localization.LocalizedText.aHj(), Localization.LocalizedText.bm() + heal, ally.Position + new Vector2(0f, -50f), Color.LimeGreen);
                // The post-increment lets fxBudget values 0 to 7 pass, so healing bolts are drawn
                // for the first eight allies only. Every ally is still healed and gets floating
                // text.
                if (fxBudget++ < 8) MainGame.Instance().Particles().SpawnHealingBoltParticles(Position, ally.Position, 6, Color.LimeGreen);
            }
            MainGame.Instance().Particles().SpawnUpwardParticles(Position, 10, Color.LimeGreen, 1.5f, 1f);
            SoundPlayer.A(MainGame.Instance().Hud.g(), 0.6f, Position, MainGame.Instance().Camera.A(), 5000f);
            hitEffectStart = MainGame.Instance().Elapsed().TotalSeconds;
            Brace = range;
        }
        /// <summary>
        /// Every unit in range receives the same AddBoost(20, 5) call; fxBudget limits only the
        /// particles.
        /// </summary>
        private void CastDivineBlessing()
        {
            float range = CastRange(); int fxBudget = 0;
            foreach (Creature ally in FindUnitsInRange(range, true))
            {
                ally.AddBoost(20f, 5f);
                if (fxBudget++ < 8) MainGame.Instance().Particles().SpawnUpwardParticles(ally.Position, 5, Color.Gold, 1f, 1f);
            }
            MainGame.Instance().Particles().SpawnDivinePillar(Position, 30, Color.Gold, Color.LightYellow, 380f, 36f);
        }
        /// <summary>
        /// Every unit in range receives AddIgnore(25, 5), with spiral particles for the first
        /// eight.
        /// </summary>
        private void CastSlowField()
        {
            float range = CastRange(); int fxBudget = 0;
            foreach (Creature ally in FindUnitsInRange(range, true))
            {
                ally.AddIgnore(25f, 5f);
                if (fxBudget++ < 8) MainGame.Instance().Particles().SpawnSpiralParticles(ally.Position, 6, Color.MediumPurple, 1.2f);
            }
        }
        /// <summary>
        /// No damage is dealt. Each unit in range gains a shield of 15% of its MaxHealth, truncated
        /// with no minimum, so a MaxHealth of 6 gives 0.
        /// </summary>
        private void CastDrainLife()
        {
            float range = CastRange(); int fxBudget = 0;
            foreach (Creature ally in FindUnitsInRange(range, true))
            {
                ally.AddShield((long)(ally.MaxHealth * 0.15));
                if (fxBudget++ < 8) MainGame.Instance().Particles().SpawnParticles(ally.Position, 8, Color.LightSkyBlue, 1.6f);
            }
        }
        /// <summary>
        /// Only units whose PrimaryElement() matches the caster's get both calls. The continue
        /// comes before the fxBudget increment, so the eight-particle cap counts matching units
        /// only.
        /// </summary>
        private void CastElementalRally()
        {
            float range = CastRange(); Color group = Gameplay.C.a(PrimaryElement());
            int fxBudget = 0;
            foreach (Creature ally in FindUnitsInRange(range, true))
            {
                if (ally.PrimaryElement() != PrimaryElement()) continue;
                ally.AddBoost(15f, 5f);
                ally.AddIgnore(15f, 5f);
                if (fxBudget++ < 8) MainGame.Instance().Particles().SpawnUpwardParticles(ally.Position, 5, group, 1f, 1f);
            }
        }
        /// <summary>
        /// A greedy chain: each step hits the unhit monster nearest to the previous target,
        /// starting from the caster. The pool is fixed once from the caster's range, and hops
        /// between targets have no distance limit. The loop stops at maxTargets or when the pool is
        /// used up.
        /// </summary>
        private List<Creature> ChainToNearest(int maxTargets, long damage, EvvaBex.ElementType element, Color tinge, bool bolt)
        {
            float range = CastRange();
            List<Creature> pool = GetMonstersInRange(range);
            List<Creature> hit = new List<Creature>();
            Vector2 from = Position;
            while (hit.Count < maxTargets)
            {
                Creature next = null; float best = float.MaxValue;
                // The strict < keeps the earlier monster in the pool on a tie. hit.Contains is a
                // linear scan, which is cheap for chains this short.
                foreach (Creature m in pool) { if (hit.Contains(m)) continue; float d = Vector2.Distance(from, m.Position); if (d < best) { best = d; next = m; } }
                if (next == null) break;
                ApplyElementalHit(next, damage, element);
                if (bolt) MainGame.Instance().Particles().SpawnTracerLine(from, next.Position, tinge, 18);
                MainGame.Instance().Particles().SpawnParticles(next.Position, 5, tinge, 1.2f);
                from = next.Position;
                hit.Add(next);
            }
            // This fallback also runs when maxTargets is 0 or less. The unit struck here is not
            // added to hit, so callers get an empty list.
            if (hit.Count == 0) foreach (GameContext tile in GetUnitsInRange(range)) { ApplyHitToUnit(tile, damage); if (bolt) MainGame.Instance().Particles().SpawnTracerLine(Position, tile.ah(), tinge, 18); break; }
            return hit;
        }
        /// <summary>
        /// Picks a target zone through ordered stages, and each stage falls through when it finds
        /// nothing. Endless mode delegates the choice entirely. With queued spawns, zones must lie
        /// in the sprite bounds for the caster's cell. When units can be placed and the caster is
        /// inside the viewport, zones must lie in the viewport. Zones must be valid and have
        /// remaining above 0 in every stage.
        /// </summary>
        private DamageZone ApplyItems(List<DamageZone> zones)
        {
            if (zones == null) return null;
            if (MainGame.Instance().IsEndlessMode()) return MainGame.Instance().FindTowerSlot(this, zones);
            if (MainGame.Instance().HasQueuedSpawns())
            {
                int l1Idx = MainGame.Instance().GetCellIndexAt(Position);
                if (l1Idx >= 0)
                {
                    Rectangle l1b = MainGame.Instance().tileMap.Sprites()[l1Idx].Bounds;
                    float l1t = MainGame.Instance().tileMap.TileSize();
                    DamageZone l1c = null; float l1d = float.MaxValue;
                    foreach (DamageZone n1 in zones)
                    {
                        if (!IsValidTarget(n1) || n1.GetRemaining() <= 0L) continue;
                        // Origins are converted to tile coordinates before the test, so the bounds
                        // are treated as tile units. For example, with a tile size of 32, an
                        // origin of (320, 96) is tested as cell (10, 3).
                        if (!l1b.Contains((int)(n1.Origin.X / l1t), (int)(n1.Origin.Y / l1t))) continue;
                        // Squared distance orders zones the same way as true distance, without a
                        // square root.
                        float l1td = Vector2.DistanceSquared(Position, n1.Origin);
                        if (l1td < l1d) { l1d = l1td; l1c = n1; }
                    }
                    if (l1c != null) return l1c;
                }
            }
            if (MainGame.Instance().CanPlaceUnits())
            {
                DungeonMap uk = MainGame.Instance().tileMap;
                float tt = uk.TileSize();
                Rectangle tb = uk.Viewport();
                if (tb.Contains((int)(Position.X / tt), (int)(Position.Y / tt)))
                {
                    DamageZone tg = null; float td = float.MaxValue;
                    foreach (DamageZone n in zones)
                    {
                        if (!IsValidTarget(n) || n.GetRemaining() <= 0L) continue;
                        if (!tb.Contains((int)(n.Origin.X / tt), (int)(n.Origin.Y / tt))) continue;
                        float dt = Vector2.DistanceSquared(Position, n.Origin);
                        if (dt < td) { td = dt; tg = n; }
                    }
                    if (tg != null) return tg;
                }
            }
            // Otherwise, nearest living enemy
            DamageZone na = null; float kb = float.MaxValue;
            // When OwnerId is non-negative, a second candidate is tracked: the nearest zone whose
            // Status passes both extra checks.
            bool kc = OwnerId >= 0; DamageZone ke = null; float kf = float.MaxValue;
            foreach (DamageZone mg in zones)
            {
                if (!IsValidTarget(mg) || mg.GetRemaining() <= 0L) continue;
                float kd = Vector2.DistanceSquared(Position, mg.Origin);
                if (kd < kb) { kb = kd; na = mg; }
                if (kc && kd < kf && mg.Status != null && BossTrigger.D(mg.Status.mxu) && mg.Status.myh == Localization.LocalizedText.fJ()) { kf = kd; ke = mg; }
            }
            // The tracked candidate wins even if it is farther than the nearest zone; na is used
            // only when none passed.
            return ke ?? na;
        }
        public void MarkForRemoval()
        {
            // Sets IsStuck and nothing else.
            IsStuck = true;
        }

        /// <summary>
        /// Scans a square of (2 * radius + 1) squared cells around the origin's cell and returns
        /// the centre of the first acceptable cell. The scan goes column by column from the
        /// top-left corner, so the result is the first match in scan order, not the nearest cell.
        /// It returns null when no cell qualifies.
        /// </summary>
        private Vector2? FindFreeTileNear(Vector2 origin, DungeonMap map, List<DamageZone> zones, int minDistance = 20, int radius = 20)
        {
            GridContext context = new GridContext { Level = map };
            int cellX = (int)(origin.X / context.Level.TileSize());
            int cellY = (int)(origin.Y / context.Level.TileSize());
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    CellMatcher matcher = new CellMatcher
                    {
                        Context = context,
                        CellX = cellX + dx,
                        CellY = cellY + dy
                    };
                    // A cell qualifies if it is inside the tile array, at least minDistance away
                    // in Manhattan steps, open, and not matched by any zone through matcher.A.
                    // With the defaults of 20 and 20, the origin's neighbourhood is excluded and
                    // only the outer corner regions of the square remain.
                    if (matcher.CellX >= 0 && matcher.CellY >= 0 && matcher.CellX < matcher.Context.Level.Tiles.GetLength(0) && matcher.CellY < matcher.Context.Level.Tiles.GetLength(1) && Math.Abs(dx) + Math.Abs(dy) >= minDistance && matcher.Context.Level.IsOpen(matcher.CellX, matcher.CellY) && !zones.Any(matcher.A))
                    {
                        // For example, with a tile size of 32, cell (3, 1) yields its centre (112,
                        // 48).
                        return new Vector2((float)matcher.CellX * matcher.Context.Level.TileSize() + matcher.Context.Level.TileSize() / 2f, (float)matcher.CellY * matcher.Context.Level.TileSize() + matcher.Context.Level.TileSize() / 2f);
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Truncating toward zero sends small negative coordinates to cell 0. The integer cellSize
        /// / 2 rounds the centre down for odd sizes. For example, (70, 40) with size 32 snaps to
        /// (80, 48).
        /// </summary>
        public static Vector2 SnapToGrid(Vector2 position, int cellSize)
        {
            int cellX = (int)(position.X / (float)cellSize);
            int cellY = (int)(position.Y / (float)cellSize);
            return new Vector2(cellX * cellSize + cellSize / 2, cellY * cellSize + cellSize / 2);
        }
        /// <summary>
        /// Does nothing while a battle is active. On the first call it captures base stats, with
        /// Stacks holding the base MoveSpeed and Cost the base Attack, and IsCorrupted marks them
        /// as captured. From 300 seconds of Rhythm onward, each full 60 seconds multiplies the base
        /// stats by 1 + 0.1 * (step + 1). For example, step 0 at 300 seconds gives 1.1, and step 1
        /// at 360 seconds gives 1.2.
        /// </summary>
        private void UpdateScaling(GameTime gameTime)
        {
            if (MainGame.Instance().ActiveBattle != null) return;
            if (!IsCorrupted)
            {
                baseMaxHealth = MaxHealth;
                Stacks = MoveSpeed;
                Cost = Attack;
                IsCorrupted = true;
            }
            float previous = Rhythm;
            Rhythm += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (Rhythm < 300f) return;
            // Before 300 seconds, previousStep is -1, so the first frame past 300 seconds always
            // triggers step 0. If a frame jumps several steps, only the latest is applied; this is
            // safe because the factor is computed from the base stats, not compounded.
            int previousStep = ((previous >= 300f) ? ((int)((previous - 300f) / 60f)) : (-1));
            int step = (int)((Rhythm - 300f) / 60f);
            if (step > previousStep)
            {
                // (double)0.1f is slightly above 0.1, so factors land a hair above round values
                // before the long casts truncate.
                double factor = 1.0 + (double)(step + 1) * (double)0.1f;
                long newMax = (long)((double)baseMaxHealth * factor);
                long delta = newMax - MaxHealth;
                MaxHealth = newMax;
                // Current health rises by the same amount as the maximum, capped at the new
                // maximum.
                SetHealth(System.Math.Min(GetHealth() + delta, MaxHealth));
                // The clamp keeps MoveSpeed within int.MaxValue.
                MoveSpeed = (int)System.Math.Min((long)((double)Stacks * factor), 2147483647L);
                Attack = (long)((double)Cost * factor);
            }
        }
        public void UpdateTimedBuffs(GameTime gameTime)
        {
            // Iterating backwards keeps RemoveAt from skipping the next entry. Each tuple is
            // rebuilt because it is a value stored in the list.
            for (int index = Buffs.Count - 1; index >= 0; index--)
            {
                Buffs[index] = (Buffs[index].Item1, Buffs[index].Item2 - (float)gameTime.ElapsedGameTime.TotalSeconds);
                if (Buffs[index].Item2 <= 0f)
                {
                    Buffs.RemoveAt(index);
                }
            }
        }
        /// <summary>
        /// While Spread is positive, one pink particle rises from the creature's centre each frame.
        /// When Spread expires, Hits and Shots are reset.
        /// </summary>
        public void UpdateBurn(GameTime gameTime)
        {
            if (Spread > 0f)
            {
                Spread -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (Spread <= 0f)
                {
                    Hits = 0;
                    Shots = 0;
                }
                else
                {
                    Vector2 position = Position + new Vector2(GetWidth() / 2f, GetHeight() / 2f);
                    MainGame.Instance().Particles().SpawnUpwardParticles(position, 1, Color.Pink, 0.5f, 1f);
                }
            }
        }
        public float Detonate()
        {
            if (!HasHitBonus())
            {
                return 0f;
            }
            // The bonus is taken before the counters are cleared. Setting Spread to 0 also stops
            // UpdateBurn's particles.
            float result = DamageBonus();
            Vector2 position = Position + new Vector2(GetWidth() / 2f, GetHeight() / 2f);
            MainGame.Instance().Particles().SpawnExplosionParticles(position, 15, Color.HotPink, 1.5f);
            MainGame.Instance().Particles().SpawnSpiralParticles(position, 10, Color.LightPink, 1f);
            Hits = 0;
            Shots = 0;
            Spread = 0f;
            return result;
        }
        /// <summary>
        /// Reports IsHighlighted2, which Empower sets through SetDead(true).
        /// </summary>
        public bool IsDead()
        {
            return IsHighlighted2;
        }

        private void SetDead(bool value)
        {
            IsHighlighted2 = value;
        }
        /// <summary>
        /// Runs at most once per creature, because it sets the very flag it checks. It scales both
        /// the current stats and the base copies that UpdateScaling uses, so later scaling steps
        /// keep the empowerment. Each value is floored at 1; for example, Attack 150 with a factor
        /// of 1.5 becomes 225, and Attack 0 becomes 1.
        /// </summary>
        public void Empower(double attackFactor, double speedFactor, bool announce)
        {
            if (IsDead() || !HasHealth())
            {
                return;
            }
            SetDead(true);
            Attack = (long)global::System.Math.Max(1.0, (double)Attack * attackFactor);
            Cost = (long)global::System.Math.Max(1.0, (double)Cost * attackFactor);
            MoveSpeed = (int)global::System.Math.Max(1.0, (double)MoveSpeed * speedFactor);
            Stacks = (int)global::System.Math.Max(1.0, (double)Stacks * speedFactor);
            if (announce)
            {
                // The IsPlaced guard means the 300 bounty is added only once, whether it comes
                // from here or from UpdateStatusEffects.
                if (!IsPlaced())
                {
                    SetPlaced(true);
                    Bounty += 300;
                }
                Vector2 position = Position + new Vector2(GetWidth() / 2f, 0f);
                FloatingText.A(Id() + Localization.LocalizedText.aHK(), Localization.LocalizedText.aHk(), position + new Vector2(0f, -100f), Color.Red, true, false, null, false, false, 1.8f, false, 0f);
                MainGame.Instance().Particles()?.SpawnExplosionParticles(Position + new Vector2(GetWidth() / 2f, GetHeight() / 2f), 24, Color.OrangeRed, 1.6f);
            }
        }
        private void UpdateStatusEffects(GameTime gameTime)
        {
            // Everything below ticks only while IsStunned() is true.
            if (!IsStunned()) return;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // The check fires when health is above 0 and below half of MaxHealth. For example,
            // with MaxHealth 1000, health 499 triggers it and 500 does not.
            if (!IsPlaced() && GetHealth() > 0L && (float)GetHealth() < (float)MaxHealth * 0.5f && !MainGame.Instance().IsWorldReady())
            {
                SetPlaced(true);
                Bounty += 300;
                Vector2 lifepos = Position + new Vector2(GetWidth() / 2f, 0f);
                FloatingText.A(Id() + Localization.LocalizedText.aHK(), Localization.LocalizedText.aHk(), lifepos + new Vector2(0f, -100f), Color.Red, true, false, null, false, false, 1.8f, false, 0f);
                MainGame.Instance().Particles().SpawnExplosionParticles(Position + new Vector2(GetWidth() / 2f, GetHeight() / 2f), 20, Color.OrangeRed, 1.5f);
                MainGame.Instance().Messages.Add(Localization.LocalizedText.aHL());
                MainGame.Instance().LogTimes.Add(0f);
            }
            if (Lull > 0f)
            {
                Lull -= elapsed;
                if (Lull <= 0f) { Dread = 0f; IsDisabled = false; }
            }
            if (ArmorBreakTimer > 0f)
            {
                ArmorBreakTimer -= elapsed;
                if (ArmorBreakTimer <= 0f)
                {
                    // The refund is ArmorBreakDamage times Chill; for example, 400 * 0.25 heals
                    // 100. The fields are reset whether or not a refund was paid.
                    long refund = (long)(ArmorBreakDamage * Chill);
                    if (refund > 0L)
                    {
                        Heal(refund);
                        Vector2 pos = Position + new Vector2(GetWidth() / 2f, 0f);
                        FloatingText.A(Id() + Localization.LocalizedText.aHl(), Localization.LocalizedText.bm() + refund + Localization.LocalizedText.aHM(), pos + new Vector2(0f, -80f), Color.MediumPurple, true, false, null, false, false, 1.4f, false, 0f);
                        MainGame.Instance().Particles().SpawnSpiralParticles(Position + new Vector2(125f, 125f), 20, new Color(180, 100, 255), 1f);
                        MainGame.Instance().Messages.Add(Localization.LocalizedText.aHm() + ArmorBreakDamage.ToString(Localization.LocalizedText.DN()) + Localization.LocalizedText.aHN() + refund.ToString(Localization.LocalizedText.DN()) + Localization.LocalizedText.bS());
                        MainGame.Instance().LogTimes.Add(0f);
                    }
                    ArmorBreakDamage = 0L; ArmorBreakFraction = 0f; Chill = 0f; IsDisabled = false;
                }
            }
            Stability += elapsed;
            // SpiritLinkDamage is cleared about once per second. Stability is reset to 0 rather
            // than reduced by 1, so the overshoot is dropped.
            if (Stability >= 1f) { SpiritLinkDamage.Clear(); Stability = 0f; }
            if (BonusTimer > 0f)
            {
                BonusTimer -= elapsed;
                if (BonusTimer <= 0f) BonusDamage = 0;
            }
            // Each of these timers clears its paired value when it reaches zero.
            if (Wind > 0f) { Wind -= elapsed; if (Wind <= 0f) Spin = 0f; }
            if (Drag > 0f) { Drag -= elapsed; if (Drag <= 0f) Gravity = 0f; }
            if (Jitter > 0f) { Jitter -= elapsed; if (Jitter <= 0f) Bias = 0f; }
            if (ReductionRate > 0f) { ReductionRate -= elapsed; if (ReductionRate <= 0f) Flow = 0f; }
            if (ShockCharge > 0f)
            {
                ShockCharge -= elapsed;
                if (ShockCharge <= 0f) { Pulse = 0f; ChillStacks = 0; }
            }
        }
        /// <summary>
        /// Speed is derived from the displacement since the last call, using Offset as the previous
        /// position. On the first call, IsRetreating is false, so start equals Position and the
        /// speed is 0. Heading holds the position where the facing direction was last updated.
        /// </summary>
        private void UpdateMovement(GameTime gameTime)
        {
            if (!HasSprite()) return;
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // This guard also prevents a division by zero when computing speed.
            if (elapsed <= 0f) return;
            Vector2 start = (IsRetreating ? Offset : Position);
            if (!IsRetreating) { Heading = Position; }
            Vector2 vector = Position - start;
            Offset = Position;
            IsRetreating = true;
            float speed = vector.Length() / elapsed;
            if (DashTimer > 0f)
            {
                Heading = Position;
                // During a dash, the animation speed is capped at MoveSpeed.
                Controller.Update(elapsed, Math.Min(speed, MoveSpeed));
                return;
            }
            // Movement faster than max(600, 4 * MoveSpeed) is treated as a jump and animates at
            // speed 0. For example, MoveSpeed 200 sets the limit at 800.
            if (speed > Math.Max(600f, (float)MoveSpeed * 4f)) { Heading = Position; Controller.Update(elapsed, 0f); return; }
            if (Controller.IsPlaying()) { Heading = Position; }
            else
            {
                Vector2 moved = Position - Heading;
                // The direction changes only after 20 units of travel from Heading, and only while
                // the controller is not playing. When Camera.lxv is set, the difference of
                // Camera.a at both points is used instead of the raw movement.
                if (moved.Length() >= 20f)
                {
                    Vector2 direction = (Camera.lxv ? (Camera.a(Position.X, Position.Y) - Camera.a(Heading.X, Heading.Y)) : moved);
                    Controller.UpdateDirection(direction); Heading = Position;
                }
            }
            Controller.Update(elapsed, speed);
        }
    }
}
