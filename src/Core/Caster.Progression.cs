/*
 * Handles a caster's per-frame trait effects, its status and flame drawing, its level and ability
 * progression, its ability hotbar, its item inventory, and the copying of run state to and from a
 * save record. The Tick methods run timed effects from counters that count down by the frame
 * delta. The Draw methods use a single pixel texture stretched into rectangles. Progression
 * methods change level, tier, experience and rank through getters and setters, then call
 * RecalculateStats and UnlockReadyAbilities so derived stats and unlocks stay current. The same
 * counters are written by SaveTo and restored by LoadFrom.
 */
using EvvaBex;
using EvvaBex.SaveLoad;
using App.Strings;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Damages nearby enemies every 0.5 s for each stack of the StaticField trait. Each pulse
        /// also takes a tenth of the pulse damage from the caster's elapsed ticks. With no stacks,
        /// or while dead, the pulse timer is reset to zero, so the first pulse after stacks return
        /// fires at once.
        /// </summary>
        private void TickEmberAura(float delta)
        {
            int conduit = CountTrait(ItemTrait.StaticField);
            if (conduit <= 0 || IsDead2())
            {
                pulseTimer = 0f;
                return;
            }
            pulseTimer -= delta;
            // burnTimer counts down every frame, even between pulses. So the floating text below
            // appears on the first pulse after at least 2 s have passed.
            burnTimer -= delta;
            if (pulseTimer > 0f) return;
            pulseTimer = 0.5f;

            // Pulse damage is critical damage times stacks over two, with a floor of 1. For
            // example, crit 40 with 3 stacks gives 60.
            long hits = Math.Max(1L, (long)(GetCriticalDamage() * conduit / 2d));

            ParticleSystem fx = GameSession.GetInstance().GetParticleSystem();
            int hitFx = 0;
            foreach (Enemy c in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (!c.IsAlive() || !IsTargetable(c)) continue;
                Vector2 cp = GetPosition(c);
                // An enemy's level widens the reach by half its level. A level-20 enemy is hit up
                // to 270 units away.
                if (Vector2.Distance(Position, cp) - c.Level * 0.5f > 260f) continue;
                ApplyHitDamage(c, hits);
                // hitFx is incremented for every enemy hit, so it counts all hits. Only the first
                // eight hits get a flame jet, which caps particle spawning.
                if (hitFx++ < 8) fx?.SpawnFlameJet(cp, 3);
            }
            if (hitFx > 0) fx?.SpawnShockwaveRing(Position, 260f, new Color(255, 120, 40), 0.25f, 4f);
            // Self-drain is 10% of pulse damage, floored at 1. A 60-damage pulse drains 6.
            long armor = Math.Max(1L, (long)(hits * 0.1f));
            if (GetElapsedTicks() > 1L)
            {
                // Elapsed ticks are lowered but never below 1. The outer check stops the pulse
                // from draining once the value is 1 or less.
                SetElapsedTicks(Math.Max(1L, GetElapsedTicks() - armor));
                if (burnTimer <= 0f)
                {
                    burnTimer = 2f;
                    FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.VW()}", '-', armor, Position + new Vector2(0, -90), new Color(255, 140, 60), false, false, null, false, false, 1f, false);
                }
            }
        }

        /// <summary>
        /// Runs two queues. The Corrosion trait keeps a trail of recent snapshots in
        /// ShockwaveQueue. PillarQueue holds stationary blasts that detonate when an enemy comes
        /// near, or fizzle when they expire.
        /// </summary>
        private void TickSeekingBlasts(float delta)
        {
            if (CountTrait(ItemTrait.Corrosion) > 0)
            {
                trailTimer -= delta;
                if (trailTimer <= 0f)
                {
                    trailTimer = 0.25f;
                    // Every 0.25 s a snapshot of the current pulsePhase, position and elapsed
                    // ticks is appended. Entries are added in phase order, so the oldest are at
                    // the front.
                    ShockwaveQueue.Add((pulsePhase, Position, GetElapsedTicks()));
                    while (ShockwaveQueue.Count > 0 && ShockwaveQueue[0].Item1 < pulsePhase - 6f) ShockwaveQueue.RemoveAt(0);
                }
            }
            else if (ShockwaveQueue.Count > 0)
            {
                ShockwaveQueue.Clear();
            }
            if (PillarQueue.Count == 0) return;

            ParticleSystem fx = GameSession.GetInstance().GetParticleSystem();
            // The loop walks backwards so that RemoveAt(i) does not shift the entries still to be
            // visited.
            for (int i = PillarQueue.Count - 1; i >= 0; i--)
            {
                // Each entry is a value tuple of position, remaining life, damage and particle
                // timer. Changes to the locals are written back at the end, or they would be lost.
                var bolt = PillarQueue[i];
                Vector2 p = bolt.Item1;
                float expire = bolt.Item2;
                long lvl = bolt.Item3;
                float fxTimer = bolt.Item4;
                expire -= delta;
                fxTimer -= delta;
                if (fxTimer <= 0f)
                {
                    // Each pillar emits a rising particle and a glow every 0.12 s while it waits.
                    fxTimer = 0.12f;
                    fx?.SpawnCustomParticle(p + new Vector2(0, -20), new Vector2(0, -60), BetaFactor, GetHeroColor(), 6f, 1f, 0f);
                    fx?.SpawnGlowingParticles(p, 1, GetHeroColor(), 0.5f);
                }

                bool hitMonster = false;
                foreach (Enemy c in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!c.IsAlive() || !IsTargetable(c)) continue;
                    // The trigger radius is 120 plus half the enemy's level. The first match ends
                    // the search.
                    if (Vector2.Distance(p, GetPosition(c)) - c.Level * 0.5f <= 120f) { hitMonster = true; break; }
                }
                if (hitMonster)
                {
                    // A triggered pillar deals its stored damage in a 180-unit area, which is
                    // wider than the 120-unit trigger radius, so enemies just outside the trigger
                    // are hit too.
                    DamageInArea(p, 180f, lvl, 0f, GameSession.GetInstance().Grid, 8);
                    fx?.SpawnGlowingExplosionParticles(p, 14, GetHeroColor(), 1.0f);
                    fx?.SpawnShockwaveRing(p, 180f, GetHeroColor(), 0.4f, 8f);
                    PillarQueue.RemoveAt(i);
                }
                else if (expire <= 0f)
                {
                    fx?.SpawnCustomParticle(p, new Vector2(0, -40f), BetaFactor, GetHeroColor() * 0.6f, 5f, 1f, 0f);
                    PillarQueue.RemoveAt(i);
                }
                else
                {
                    PillarQueue[i] = (p, expire, lvl, fxTimer);
                }
            }
        }

        private void DrawFlameGlow(SpriteBatch spriteBatch, Vector2 basePos)
        {
            // && binds tighter than ||. Drawing therefore happens only when the caster is alive
            // and either FireTimer is positive or CanEchoStrike returns true.
            if (FireTimer <= 0f && !CanEchoStrike() || IsDead2()) return;
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            if (pixel == null) return;

            float time = pulsePhase;
            float height = 273.35f;
            float width = 129.22f;
            Vector2 anchor = basePos + GetAuraOffset();
            // Five translucent bands are stacked upward from the anchor. Their width shrinks from
            // 1.6× to 0.8× of width (206 px down to 103 px) and their alpha fades from 0.1 to 0.
            // Each band is 60 px tall.
            for (int layer = 0; layer < 5; layer++)
            {
                float t = layer / 4f;
                int w = (int)(width * (1.6f - 0.8f * t));
                int h = (int)(height * 0.22f);
                // The horizontal position uses basePos.X, while the vertical position uses
                // anchor.Y. So the aura offset shifts the glow only vertically.
                spriteBatch.Draw(pixel, new Rectangle((int)(basePos.X - w / 2f), (int)(anchor.Y - height * (0.15f + t * 0.9f)), w, h), new Color(255, 110, 30) * (0.1f * (1f - t)));
            }
            for (int flame = 0; flame < 12; flame++)
            {
                // Each flame gets its own speed (5, 6 or 7 cycles per unit of phase) and a 1.9
                // offset, so neighbouring flames do not flicker in step.
                float phase = time * (5f + flame % 3) + flame * 1.9f;
                float flicker = 0.6f + 0.4f * MathF.Sin(phase);
                float x = basePos.X + MathF.Sin(flame * 2.39f) * width * 0.55f + MathF.Sin(time * 7f + flame) * 6f;
                // (flame × 0.37) mod 1 scatters the starting heights. For example, flame 3 gives
                // 0.11 and flame 4 gives 0.48, spread over the lower 5–70% of the height.
                float y = anchor.Y - height * (0.05f + 0.65f * (flame * 0.37f % 1f));
                float length = (height * 0.28f + 30f) * flicker;
                const int segments = 6;
                // Six squares run from the flame's base up to its tip. Each one shrinks (floored
                // at 3 px), shifts from yellow through orange to red, and fades from alpha 0.95 to
                // 0.35.
                for (int s = 0; s < segments; s++)
                {
                    float st = (float)s / (segments - 1);
                    int size = Math.Max(3, (int)(18f * (1f - st) * flicker));
                    Color color = st < 0.35f ? new Color(255, 230, 120) : st < 0.7f ? new Color(255, 140, 30) : new Color(220, 50, 20);
                    float alpha = 0.95f - 0.6f * st;
                    float sy = y - st * length;
                    // The sideways sway is scaled by st, so the base stays put and the tip waves
                    // by up to 8 px.
                    float sx = x + MathF.Sin(time * 9f + flame + st * 5f) * 8f * st;
                    spriteBatch.Draw(pixel, new Rectangle((int)(sx - size / 2f), (int)(sy - size / 2f), size, size), color * alpha);
                }
            }
        }

        /// <summary>
        /// Stacks one labelled box per active status timer above the caster, from the bottom upward
        /// in the order listed. A bar along the bottom edge shows the time left.
        /// </summary>
        private void DrawStatusBars(SpriteBatch spriteBatch, Vector2 basePos)
        {
            Texture2D pixel = GameSession.GetInstance().textures.GetTexture01();
            SpriteFont font = GameSession.GetInstance().Font;
            if (pixel == null || font == null) return;

            var bars = new List<(string, Color, float)>();
            if (FireTimer > 0f) bars.Add((StringTable.Vq(), new Color(255, 120, 40), FireTimer));
            if (poisonTimer > 0f) bars.Add((StringTable.Vs(), new Color(120, 255, 100), poisonTimer));
            if (frostTimer2 > 0f) bars.Add((StringTable.Vr(), new Color(150, 220, 255), frostTimer2));
            if (frostTimer > 0f) bars.Add((StringTable.Vn(), new Color(140, 220, 255), frostTimer));
            if (FrostTimer4 > 0f) bars.Add((StringTable.bY(), new Color(150, 215, 255), FrostTimer4));
            if (curseTimer > 0f) bars.Add((StringTable.Vp(), new Color(170, 90, 255), curseTimer));
            if (ChainTimer2 > 0f) bars.Add((StringTable.Vt(), new Color(255, 80, 200), ChainTimer2));
            if (bars.Count == 0) return;

            float y = basePos.Y - 208.73999f - 26f;
            foreach (var (label, color, remaining) in bars)
            {
                Vector2 textSize = font.MeasureString(label) * 0.6f;
                Rectangle box = new Rectangle((int)(basePos.X - textSize.X / 2f) - 6, (int)y - 2, (int)textSize.X + 12, (int)textSize.Y + 4);
                spriteBatch.Draw(pixel, box, Color.Black * 0.75f);
                spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), color);
                // The bar is scaled to 4 s, and anything longer shows full. For example, 1 s left
                // fills 25% of the box width.
                float fill = MathHelper.Clamp(remaining / 4f, 0f, 1f);
                spriteBatch.Draw(pixel, new Rectangle(box.X, box.Bottom - 2, (int)(box.Width * fill), 2), color * 0.9f);
                spriteBatch.DrawString(font, label, new Vector2(box.X + 6, box.Y + 2), color, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                // The next box is placed above this one with a 4 px gap.
                y -= box.Height + 4;
            }
        }

        /// <summary>
        /// Gives 0.5 per berserker stack, shrinking linearly as elapsed ticks approach spawn ticks.
        /// For example, 2 stacks at 25/100 give 0.75. It is 0 when elapsed reaches spawn ticks, and
        /// the division is skipped when spawn ticks are zero.
        /// </summary>
        private float BerserkerBonus() => BerserkerStacks > 0 && GetSpawnTicks() > 0 ? BerserkerStacks * 0.5f * (1f - MathHelper.Clamp((float)GetElapsedTicks() / GetSpawnTicks(), 0f, 1f)) : 0f;
        /// <summary>
        /// Returns an interval, not a rate. The base timer is lengthened 15% per HoundQuickness
        /// item, then divided by one plus every active bonus. For example, a timer of 1.0 with one
        /// HoundQuickness item, BuffTimer active and HasNovaFired set, and the other terms zero,
        /// gives 1.15 / 1.5 ≈ 0.77.
        /// </summary>
        public float AttackSpeed() => GetTimer() * (1f + 0.15f * CountCategory(ItemGrade.HoundQuickness)) / (1f + FreezeValue + ComputeDamageMultiplier() + BerserkerBonus() + (drainBonus > 0f ? 1f : 0f) + (empowerTimer > 0f ? BetaFactor : 0f) + (BuffTimer > 0f ? 0.25f : 0f) + (HasNovaFired ? 0.25f : 0f));
        public float ScaledDamage() => GetTotalPower() * (1f + ShockedValue);
        /// <summary>
        /// The strike value is doubled while the session has an active layout.
        /// </summary>
        private float ComputeStrike(float pct) => (ScaledDamage() + pct) * (GameSession.GetInstance().HasActiveLayout() ? 2f : 1f);

        public long GetLifetimeXp() => DivineBank;

        /// <summary>
        /// Replaces the current route. pathIndex restarts at 0, and pendingEffects receives a new
        /// path from the grid pathfinder. Without a grid, the old path is cleared instead.
        /// </summary>
        public void SetMoveTarget(Vector2 pos)
        {
            if (IsDead2()) return;
            queuedTarget = pos;
            pathIndex = 0;
            TileMap map = GameSession.GetInstance().Grid;
            if (map?.grid != null) pendingEffects = Enemy.PathFinder.FindPath(Position, pos, map, null, GetLevel(), pendingEffects);
            else pendingEffects?.Clear();
        }

        /// <summary>
        /// Returns false, changing nothing, while the caster is dead, locked out, mid-animation,
        /// chilled, or holding a Windborne item. Otherwise it starts an attack toward the target
        /// and returns true.
        /// </summary>
        public bool TryAttackAt(Vector2 target)
        {
            if (IsDead2() || LockoutTimer > 0f || Appearance.IsPlaying) return false;
            if (ChillTimer > 0f) return false;
            if (CountTrait(ItemTrait.Windborne) > 0) return false;

            aimTarget = target;
            SetLastMoveDirection(target - Position);
            float cd = (CountTrait(ItemTrait.Windborne) > 0 ? 0.09f : 0.2f);
            // The animation time is 90% of the attack interval, clamped between the minimum and
            // 0.55 s. For example, an interval of 0.8 gives 0.72, clamped to 0.55, and
            // attackCooldown becomes min(0.45, 0.22) = 0.22.
            float tme = MathHelper.Clamp(AttackSpeed() * 0.9f, cd, 0.55f);
            Appearance.StartMoving(ToScreenOffset(Position, target), tme);
            // The lockout uses the unclamped interval. Further calls are refused while it stays
            // above zero.
            LockoutTimer = AttackSpeed();
            isCastQueued = true;
            attackCooldown = Math.Min(0.45f, tme * 0.4f);

            if (!ShouldStopTimers() || GetHeroClass() == HeroClass.Holy)
                SpawnSlash(target, tme);

            if (IsNotSupportClass())
                PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects03(), Position, 0.9f);

            // The attack is forwarded to the active dialogs, when present, after the local
            // effects.
            GameSession.GetInstance().ActiveDialog?.SendHeroToggle(GetLevel(), target, ShouldStopTimers());
            GameSession.GetInstance().ActiveDialog2?.SendForce(target);
            return true;
        }

        public void PreviewMove(Vector2 moveTo)
        {
            // TargetPoint is stored before the guard, so it is recorded even when the caster
            // cannot turn.
            TargetPoint = moveTo;
            if (IsDead2() || IsStealthed() || Appearance.IsPlaying)
            {
                return;
            }

            SetLastMoveDirection(moveTo - Position);
            Appearance.FaceTowards(ToScreenOffset(Position, moveTo));
        }

        /// <summary>
        /// Adds XP to the tier counter, doubled while GlowTimer runs. Each full level's worth is
        /// turned into a level, carrying the remainder. For example, tier 80 with a budget of 100
        /// and an increment of 50 gives 130, which is one level with tier 30.
        /// </summary>
        public void GainXp(int increment)
        {
            if (isLocked) return;
            if (IsDead2() || GetLevel2() >= int.MaxValue || increment <= 0) return;
            if (GlowTimer > 0f) increment *= 2;
            SetTier(GetTier() + increment);

            // GetEffectBudget is read again on each pass, after ProcessLevelUp recalculates stats.
            // So one large gain can cross several levels whose budgets differ.
            while (GetTier() >= GetEffectBudget() && GetLevel2() < int.MaxValue)
            {
                SetTier(GetTier() - GetEffectBudget());
                int lvl = GetLevel2();
                SetCurrentLevel(lvl + 1);
                lvl = GetExperience();
                // Each level adds one point to the counter that SaveTo stores as AbilityPoints.
                // The same counter is spent by TryUnlockAbility and TryRankUpAbility.
                SetExperience(lvl + 1);
                ProcessLevelUp();
            }
            // At the level cap, leftover tier progress is discarded.
            if (GetLevel2() >= int.MaxValue) SetTier(0);
        }

        /// <summary>
        /// Raises the level by one outside the XP flow. A dead caster is reactivated with the stat
        /// point, recalculation, message and unlocks, but skips the tick refill, boost and
        /// particles that ProcessLevelUp adds.
        /// </summary>
        public void LevelUp()
        {
            if (isLocked) return;
            if (GetLevel2() >= int.MaxValue) return;
            int lvl = GetLevel2();
            SetCurrentLevel(lvl + 1);
            lvl = GetExperience();
            SetExperience(lvl + 1);
            if (IsDead2())
            {
                SetIsActive(true);
                SetRank(GetRank() + 1);
                RecalculateStats();
                GameSession.GetInstance().Messages.Add($"{StringTable.iO()}{GetClassName()}{StringTable.Vw()}{GetLevel2()}{StringTable.VX()}{1}{StringTable.Vx()}");
                GameSession.GetInstance().MessageTimes.Add(0f);
                UnlockReadyAbilities(true);
                return;
            }
            ProcessLevelUp();
        }

        /// <summary>
        /// Applies one level's gains. It adds a rank point (saved as StatPoints), recalculates
        /// stats, restores up to 250 elapsed ticks (capped at spawn ticks), starts the 1.8 s boost,
        /// posts a message and unlocks newly eligible abilities with toasts.
        /// </summary>
        private void ProcessLevelUp()
        {
            SetIsActive(true);
            SetRank(GetRank() + 1);
            RecalculateStats();
            SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + 250L));
            BoostTimer = 1.8f;
            GameSession.GetInstance().GetParticleSystem()?.SpawnExplosionParticles(Position, 36, new Color(255, 225, 120), 1.8f);
            GameSession.GetInstance().Messages.Add($"{StringTable.iO()}{GetClassName()}{StringTable.Vw()}{GetLevel2()}{StringTable.VX()}{1}{StringTable.Vx()}");
            // Messages and MessageTimes are appended together so that their indexes stay paired.
            GameSession.GetInstance().MessageTimes.Add(0f);
            UnlockReadyAbilities(true);
        }

        /// <summary>
        /// Sets the level directly, clamped to at least 1. Only an increase grants points: going
        /// from 3 to 7 adds 4 ability points and 4 rank points, while lowering the level keeps the
        /// points already earned. Tier progress resets, and elapsed ticks refill fully.
        /// </summary>
        public void SetLevel2(int newLevel)
        {
            newLevel = Math.Clamp(newLevel, 1, int.MaxValue);
            int gained = newLevel - GetLevel2();
            if (gained > 0)
            {
                SetExperience(GetExperience() + gained);
                SetRank(GetRank() + gained);
            }
            SetCurrentLevel(newLevel);
            SetTier(0);
            RecalculateStats();
            SetElapsedTicks(GetSpawnTicks());
            SetIsActive(true);
            BoostTimer = 1.8f;
            GameSession.GetInstance().GetParticleSystem()?.SpawnExplosionParticles(Position, 36, new Color(255, 225, 120), 1.8f);
            UnlockReadyAbilities(false);
        }

        /// <summary>
        /// Unlocks one upgrade row for this caster's class by spending row.Tier ability points. It
        /// fails without side effects if the row is null, belongs to another class, is already
        /// unlocked, or the level or points are too low.
        /// </summary>
        public bool TryUnlockAbility(Upgrade row)
        {
            if (row == null || row.Hero != GetHeroClass()) return false;
            if (UnlockedAbilities.Contains(row.Name)) return false;
            if (GetLevel2() < row.Level) return false;
            if (GetExperience() < row.Tier) return false;
            UnlockedAbilities.Add(row.Name);
            SetExperience(GetExperience() - row.Tier);
            // Only special rows change stats, so others skip the recalculation.
            if (row.IsSpecial)
                RecalculateStats();
            SetIsActive(true);
            return true;
        }

        public int GetAbilityRank(string id)
        {
            return id != null && AbilityRanks.TryGetValue(id, out int r) ? r : 0;
        }

        public int GetStatBonusSteps(Direction axis)
        {
            // Inverts GetStatMultiplier's 1 + 0.1 × rank formula. A multiplier of 1.3 gives 3
            // steps, and rounding absorbs float error such as 2.9999.
            return (int)Math.Round((GetStatMultiplier(axis) - 1f) / 0.1f);
        }

        /// <summary>
        /// Raises an unlocked ability's rank by one, up to 10. Each rank costs
        /// Upgrade.StepsForLevel of the new rank in ability points, and ranking works only while a
        /// layout is active.
        /// </summary>
        public bool TryRankUpAbility(Upgrade row)
        {
            if (!(GameSession.GetInstance()?.HasActiveLayout() ?? false)) return false;
            if (row == null || row.Hero != GetHeroClass()) return false;
            if (!UnlockedAbilities.Contains(row.Name)) return false;
            int rank = GetAbilityRank(row.Name);
            if (rank >= 10) return false;
            int cost = Upgrade.StepsForLevel(rank + 1);
            if (GetExperience() < cost) return false;
            SetExperience(GetExperience() - cost);
            AbilityRanks[row.Name] = rank + 1;
            // autoCast acts as the dirty flag for GetStatMultiplier's cache, so the new rank is
            // reflected there.
            autoCast = true;
            if (row.IsSpecial)
                RecalculateStats();
            SetIsActive(true);
            return true;
        }

        /// <summary>
        /// Returns 1 + 0.1 × rank for the special upgrade of this class with the given kind (rank 4
        /// gives 1.4), or 1 if none matches. Results are cached in damageByType and rebuilt only
        /// when the flag is set or the hero class changes.
        /// </summary>
        public float GetStatMultiplier(Direction axis)
        {
            if (AbilityRanks.Count == 0) return 1f;
            if (autoCast || lastHeroClass != GetHeroClass())
            {
                damageByType.Clear();
                foreach (Upgrade row in UpgradeCatalog.SpecialUpgrades)
                {
                    if (row.Hero != GetHeroClass()) continue;
                    // If two special rows of a class share a Kind, the one later in the catalog
                    // overwrites the earlier.
                    damageByType[row.Kind] = 1f + 0.1f * GetAbilityRank(row.Name);
                }
                autoCast = false;
                lastHeroClass = GetHeroClass();
            }
            return damageByType.TryGetValue(axis, out float result) ? result : 1f;
        }

        /// <summary>
        /// Unlocks every upgrade whose level requirement the caster now meets, in the comparer's
        /// sort order, and places new ordinary abilities on the hotbar. Only a session with an
        /// active layout does this.
        /// </summary>
        public void UnlockReadyAbilities(bool announce)
        {
            if (!(GameSession.GetInstance()?.HasActiveLayout() ?? false)) return;
            bool needsRecalc = false;
            bool changed = false;
            var candidates = new List<Upgrade>();
            foreach (Upgrade row in UpgradeCatalog.AllUpgrades())
            {
                if (row.Hero == GetHeroClass() && GetLevel2() >= row.Level && !UnlockedAbilities.Contains(row.Name))
                    candidates.Add(row);
            }
            if (candidates.Count == 0) return;
            // The comparison delegate is created once and kept in CompareBySortKey for later
            // calls.
            candidates.Sort(Comparers.CompareBySortKey ??= Comparers.Instance.Compare);
            foreach (Upgrade row in candidates)
            {
                UnlockedAbilities.Add(row.Name);
                changed = true;
                needsRecalc |= row.IsSpecial;
                if (!row.IsSpecial && !IsInHotbar(row.Name))
                {
                    // Rare abilities take the last hotbar slot. Whatever was there moves to the
                    // first empty earlier slot. If none is free, it leaves the hotbar but stays
                    // unlocked.
                    if (row.IsRare)
                    {
                        int last = AbilityKeys.Length - 1;
                        string displaced = AbilityKeys[last];
                        AbilityKeys[last] = row.Name;
                        if (!string.IsNullOrEmpty(displaced))
                        {
                            for (int i = 0; i < last; i++)
                            {
                                if (string.IsNullOrEmpty(AbilityKeys[i]))
                                {
                                    AbilityKeys[i] = displaced;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Ordinary abilities go in the first empty slot, leaving out the last slot
                        // kept for rare ones. With no room they are unlocked but not placed.
                        for (int i = 0; i < AbilityKeys.Length - 1; i++)
                        {
                            if (string.IsNullOrEmpty(AbilityKeys[i]))
                            {
                                AbilityKeys[i] = row.Name;
                                break;
                            }
                        }
                    }
                }
                if (announce) ToastOverlay.Enqueue(row);
            }
            if (!changed) return;
            if (needsRecalc) RecalculateStats();
            SetIsActive(true);
        }

        /// <summary>
        /// Writes progression and run state into the save record. Arrays are cloned and collections
        /// copied into new instances, so later changes to the caster do not alter the saved record.
        /// The counters map as tier to Xp, experience to AbilityPoints and rank to StatPoints.
        /// </summary>
        internal void SaveTo(RoguelikeSaveData data)
        {
            data.HeroClass = (int)GetHeroClass();
            data.Level = GetLevel2();
            data.Xp = GetTier();
            data.AbilityPoints = GetExperience();
            data.StatPoints = GetRank();
            data.StatAlloc = (int[])StatValues.Clone();
            data.AbilityRanks = new Dictionary<string, int>(AbilityRanks);
            data.UnlockedAbilities = new List<string>(UnlockedAbilities);
            data.Hotbar = (string[])AbilityKeys.Clone();
            data.TalentRanks = new Dictionary<string, int>(HitCounters);
            data.TalentTraitBonus = (int[])ItemCounts.Clone();
            data.TalentSpecials = new List<string>(AppliedTags);
            data.RunDamageMult = BonusHealing;
            data.RunHealthMult = MaxHealthMultiplier;
            data.RunSpeedMult = SpeedMultiplier;
            data.RunAttackSpeedMult = AttackSpeedMultiplier;
            data.RunCritBonus = BonusFlatArmor;
            data.RunRegenPct = HealthScale;
            data.RunRangeFlat = BonusPower;
            data.RunBerserkerStacks = BerserkerStacks;
            data.RunSplinterStacks = ChainLevel;
            data.RunWindfuryStacks = ExtraStrikes;
            data.RunBrandStacks = BrandStacks;
            data.RunVampStacks = PulseCount;
            data.RunStonePactStacks = MarkCount;
            data.RunBonusArmor = BonusArmor;
            data.RunConduitStacks = ChainCount;
            data.RunOrbitalStacks = ExplosionTally;
            data.RunTimeBubbleStacks = ArrowTally;
            data.RunEngineerStacks = EngineerStacks;
            data.RunGuardianAngel = HasGuardianAngel;
            data.RunStaticCharge = HasPaladinFlag;
            data.RunMomentum = HasBleedFlag;
            data.RunGlassDancer = HasGlassDancer;
            data.RunBulwark = HasBulwark;
            data.RunDeadeye = HasCurseFlag;
            data.RunBloodRitual = HasBloodRitual;
            data.RunRampage = HasRampage;
            data.RunGravityWell = HasGravityWell;
            data.RunThornAura = HasFreezeFlag;
            data.RunWarlordBanner = HasShieldFlag;
            data.RunLastLaugh = HasLastLaugh;
            data.RunEchoCast = HasEchoCast;
            data.RunSecondWindPending = HasSecondWindPending;
            data.MonsterEdgeHealth = BonusDamageFlat;
        }

        /// <summary>
        /// Restores state from a save record and cleans it on the way in. Level is at least 1,
        /// point counts are non-negative, missing collections become empty, and empty ids and
        /// non-positive ranks are dropped.
        /// </summary>
        internal void LoadFrom(RoguelikeSaveData data)
        {
            SetCurrentLevel(Math.Clamp(data.Level, 1, int.MaxValue));
            SetTier(Math.Max(0, data.Xp));
            SetExperience(Math.Max(0, data.AbilityPoints));
            SetRank(Math.Max(0, data.StatPoints));

            // Arrays are cleared first. Only the overlap with the saved array is copied, so a
            // shorter or longer save leaves the extra slots zero or ignores them.
            Array.Clear(StatValues, 0, StatValues.Length);
            if (data.StatAlloc != null)
            {
                for (int i = 0; i < StatValues.Length && i < data.StatAlloc.Length; i++)
                    StatValues[i] = Math.Max(0, data.StatAlloc[i]);
            }

            UnlockedAbilities.Clear();
            if (data.UnlockedAbilities != null)
            {
                foreach (string id in data.UnlockedAbilities)
                    if (!string.IsNullOrEmpty(id)) UnlockedAbilities.Add(id);
            }

            AbilityRanks.Clear();
            if (data.AbilityRanks != null)
            {
                foreach (KeyValuePair<string, int> kv in data.AbilityRanks)
                    if (!string.IsNullOrEmpty(kv.Key) && kv.Value > 0) AbilityRanks[kv.Key] = Math.Min(10, kv.Value);
            }
            // Setting the dirty flag makes GetStatMultiplier rebuild from the loaded ranks.
            autoCast = true;

            // Hotbar slots beyond the saved length are set to null.
            for (int i = 0; i < AbilityKeys.Length; i++)
                AbilityKeys[i] = data.Hotbar != null && i < data.Hotbar.Length ? data.Hotbar[i] : null;

            HitCounters.Clear();
            if (data.TalentRanks != null)
            {
                foreach (KeyValuePair<string, int> kv in data.TalentRanks)
                    if (kv.Value > 0) HitCounters[kv.Key] = kv.Value;
            }

            Array.Clear(ItemCounts, 0, ItemCounts.Length);
            if (data.TalentTraitBonus != null)
            {
                for (int i = 0; i < ItemCounts.Length && i < data.TalentTraitBonus.Length; i++)
                    ItemCounts[i] = Math.Max(0, data.TalentTraitBonus[i]);
            }

            AppliedTags.Clear();
            if (data.TalentSpecials != null)
            {
                foreach (string flag in data.TalentSpecials)
                    if (!string.IsNullOrEmpty(flag)) AppliedTags.Add(flag);
            }

            BonusHealing = data.RunDamageMult;
            MaxHealthMultiplier = data.RunHealthMult;
            SpeedMultiplier = data.RunSpeedMult;
            AttackSpeedMultiplier = data.RunAttackSpeedMult;
            BonusFlatArmor = data.RunCritBonus;
            HealthScale = data.RunRegenPct;
            BonusPower = data.RunRangeFlat;
            BerserkerStacks = data.RunBerserkerStacks;
            ChainLevel = data.RunSplinterStacks;
            ExtraStrikes = data.RunWindfuryStacks;
            BrandStacks = data.RunBrandStacks;
            PulseCount = data.RunVampStacks;
            MarkCount = data.RunStonePactStacks;
            BonusArmor = data.RunBonusArmor;
            ChainCount = data.RunConduitStacks;
            ExplosionTally = data.RunOrbitalStacks;
            ArrowTally = data.RunTimeBubbleStacks;
            EngineerStacks = data.RunEngineerStacks;
            HasGuardianAngel = data.RunGuardianAngel;
            HasPaladinFlag = data.RunStaticCharge;
            HasBleedFlag = data.RunMomentum;
            HasGlassDancer = data.RunGlassDancer;
            HasBulwark = data.RunBulwark;
            HasCurseFlag = data.RunDeadeye;
            HasBloodRitual = data.RunBloodRitual;
            HasRampage = data.RunRampage;
            HasGravityWell = data.RunGravityWell;
            HasFreezeFlag = data.RunThornAura;
            HasShieldFlag = data.RunWarlordBanner;
            HasLastLaugh = data.RunLastLaugh;
            HasEchoCast = data.RunEchoCast;
            HasSecondWindPending = data.RunSecondWindPending;
            BonusDamageFlat = Math.Max(0L, data.MonsterEdgeHealth);

            // Stats are recalculated from the loaded state. Abilities the saved level qualifies
            // for but that are missing from the save are unlocked without toasts, and elapsed
            // ticks are refilled.
            RecalculateStats();
            UnlockReadyAbilities(false);
            SetElapsedTicks(GetSpawnTicks());
            SetIsActive(true);
        }

        /// <summary>
        /// Returns the special upgrades unlocked for the current class. The list is cached and
        /// rebuilt when the unlock count or class changes. The same list instance is returned each
        /// time and is cleared on rebuild.
        /// </summary>
        public List<Upgrade> GetUnlockedAbilityList()
        {
            if (cachedUnlockCount != UnlockedAbilities.Count || cachedClass != GetHeroClass())
            {
                cachedUnlocks.Clear();
                foreach (Upgrade row in UpgradeCatalog.SpecialUpgrades)
                    if (row.Hero == GetHeroClass() && UnlockedAbilities.Contains(row.Name)) cachedUnlocks.Add(row);
                cachedUnlockCount = UnlockedAbilities.Count;
                cachedClass = GetHeroClass();
            }
            return cachedUnlocks;
        }

        /// <summary>
        /// Checks special upgrades of every class, not only the caster's own.
        /// </summary>
        public bool IsStatUnlocked(Direction axis)
        {
            foreach (Upgrade row in UpgradeCatalog.SpecialUpgrades)
                if (row.Kind == axis && UnlockedAbilities.Contains(row.Name)) return true;
            return false;
        }

        public bool IsInHotbar(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            foreach (var slot in AbilityKeys)
                if (slot == id) return true;
            return false;
        }

        /// <summary>
        /// Removes the id from any other slot before placing it, so an ability occupies at most one
        /// slot. Out-of-range indexes are ignored.
        /// </summary>
        public void SetHotbarSlot(int index, string id)
        {
            if (index < 0 || index >= AbilityKeys.Length) return;
            for (int i = 0; i < AbilityKeys.Length; i++)
                if (AbilityKeys[i] == id) AbilityKeys[i] = null;
            AbilityKeys[index] = id;
        }

        public void ClearHotbarSlot(int index)
        {
            if (index >= 0 && index < AbilityKeys.Length)
                AbilityKeys[index] = null;
        }

        private int BaseInventoryCapacity()
        {
            // Base capacity is 2 without an active layout, or 4 plus the session's extra lives
            // with one. For example, 1 extra life gives 5.
            return !GameSession.GetInstance().HasActiveLayout() ? 2 : 4 + GameSession.GetInstance().ExtraLives;
        }

        /// <summary>
        /// A KitBag item adds 3 slots while a layout is active, so 1 extra life plus KitBag gives
        /// 8.
        /// </summary>
        public int GetInventoryCapacity() => BaseInventoryCapacity() + (GameSession.GetInstance().HasActiveLayout() && CountTrait(ItemTrait.KitBag) > 0 ? 3 : 0);

        public bool HasInventorySpace() => Abilities.Count < GetInventoryCapacity();

        /// <summary>
        /// Counts non-null items without tags. Only these count against the base capacity.
        /// </summary>
        private int CountActiveItems()
        {
            int count = 0;
            foreach (var r in Abilities)
                if (r != null && !r.HasTags) count++;
            return count;
        }

        /// <summary>
        /// While a layout is active and a level is running, inventory changes are refused. This
        /// posts a notice and returns true, which the callers treat as the lock.
        /// </summary>
        private static bool ShowLockedMessage()
        {
            var gm = GameSession.GetInstance();
            if (gm == null || !gm.HasActiveLayout() || !gm.IsLevelActive) return false;
            gm.Messages.Add(StringTable.VY());
            gm.MessageTimes.Add(0f);
            return true;
        }

        public bool TryAddItem(Items.ItemDefinition r)
        {
            if (r == null || !HasInventorySpace()) return false;
            if (ShowLockedMessage()) return false;
            // Untagged items are limited to the base capacity. Slots added by KitBag therefore
            // only take tagged items.
            if (!r.HasTags && CountActiveItems() >= BaseInventoryCapacity())
            {
                var gm = GameSession.GetInstance();
                gm.Messages.Add(StringTable.Vy());
                gm.MessageTimes.Add(0f);
                return false;
            }
            Abilities.Add(r);
            RecalculateStats();
            SetIsActive(true);
            return true;
        }

        public bool TryRemoveItem(Items.ItemDefinition r)
        {
            if (r == null || !Abilities.Contains(r)) return false;
            if (ShowLockedMessage()) return false;
            Abilities.Remove(r);
            RecalculateStats();
            SetIsActive(true);
            // Removing an item can lower capacity, for example when it was the KitBag, so any
            // overflow is handled after stats are recalculated.
            EnforceInventoryCapacity();
            return true;
        }

        /// <summary>
        /// While the inventory is over capacity, it removes the last tagged item, or the last item
        /// if none is tagged. Each removed item is offered to the local player, or dropped as a
        /// loot beacon at the caster's position if refused. Stats are recalculated and the overlay
        /// closed once afterward.
        /// </summary>
        private void EnforceInventoryCapacity()
        {
            var gm = GameSession.GetInstance();
            bool weStashed = false;
            while (Abilities.Count > GetInventoryCapacity())
            {
                Items.ItemDefinition dest = null;
                for (int i = Abilities.Count - 1; i >= 0; i--)
                    if (Abilities[i] != null && Abilities[i].HasTags) { dest = Abilities[i]; break; }
                if (dest == null) dest = Abilities[Abilities.Count - 1];
                Abilities.Remove(dest);
                if (!gm.LocalPlayer.TryAddItem(dest))
                    gm.Rewards.Add(new LootBeacon(dest, Position, dest.Icon));
                gm.Messages.Add(StringTable.iO() + dest.Name + StringTable.VZ());
                gm.MessageTimes.Add(0f);
                weStashed = true;
            }
            if (weStashed)
            {
                RecalculateStats();
                gm.CloseOverlay();
            }
        }

        public bool HasTalent(string id) => UnlockedAbilities.Contains(id);

        public float GetTraitMultiplier(string id)
        {
            // Returns the value stored for the id in buffTimers, floored at 0. A missing id gives
            // 0.
            if (!buffTimers.TryGetValue(id, out float value)) return 0f;
            return Math.Max(0f, value);
        }
    }
}
