/*
 * Resolves damage that this hero deals and the reactions it triggers. ChainLightning and
 * ApplyDamage hit creatures, ApplyMinionDamage hits buildings and ApplyDrain hits other heroes.
 * Each of these then runs ApplyOnHitEffects, which heals the hero and repairs buildings in
 * proportion to the damage dealt. A kill inside ApplyDamage, or one reported through
 * ApplyHitEvent, runs TickStatusEffects; counters such as PulseCounter2 and ImplodeCounter
 * therefore advance once per kill. ApplyHitEvent queues attackers in PendingTargets, and
 * ProcessPendingTargets later answers each of them with elemental item effects and empties the
 * queue.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using LocalizedText = Localization.LocalizedText;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// Arcs from the target to at most two other living hostile creatures within 300 units of
        /// the target's anchor. They are taken in the dictionary's enumeration order, not by
        /// distance. Damage is GetDamageOutput × GlowAlpha × the ChainSpark multiplier, with a
        /// floor of 1; for example, 100 × 0.5 × 1.2 gives 60. Each arc goes through ApplyDamage, so
        /// every jump gets the full set of modifiers and kill effects.
        /// </summary>
        private void ChainLightning(Creature target)
        {
            ParticleSystem particles = MainGame.Instance().Particles();
            Vector2 origin = GetAnchorPosition(target);
            long damage = Math.Max(1L, (long)(GetDamageOutput() * GlowAlpha * GetAbilityMultiplier(Skill.ChainSpark)));
            int jumps = 0;
            foreach (Creature other in GetUnitsById().Values)
            {
                // The check runs before the next candidate is examined, so the method returns as
                // soon as two jumps have landed.
                if (jumps >= 2) { return; }
                if (!ReferenceEquals(other, target) && other.HasHealth() && IsValidTarget(other) && Vector2.Distance(origin, GetAnchorPosition(other)) <= 300f)
                {
                    particles?.SpawnTetherParticles(origin, GetAnchorPosition(other), new Color(120, 205, 255), 0.5f, 1.2f);
                    ApplyDamage(other, damage);
                    jumps++;
                }
            }
        }
        /// <summary>
        /// Hostility for creatures depends only on the owner's team compared with this hero's level
        /// value, as reported by BossTrigger.
        /// </summary>
        private bool IsValidTarget(Creature creature) => creature != null && !BossTrigger.IsSameTeam(creature.OwnerId, GetLevel());
        /// <summary>
        /// Player ids are targetable only during an active battle outside the loading screen, and
        /// only when they are on another team.
        /// </summary>
        private bool CanTargetId(int id)
        {
            MainGame game = MainGame.Instance();
            return game.ActiveBattle != null && !game.IsLoadingScreen() && !BossTrigger.IsSameTeam(id, GetLevel());
        }
        /// <summary>
        /// The checks run in order, and the first match decides. Dead or missing buildings and
        /// same-team buildings are rejected. Always-hostile owners are accepted. In endless mode a
        /// special owner's building counts only while it is unprotected. Any other building needs a
        /// non-negative owner that passes CanTargetId.
        /// </summary>
        private bool IsHostileBuilding(GameContext building)
        {
            if (building == null || !building.IsAlive()) { return false; }
            if (BossTrigger.IsSameTeam(building.OwnerId, GetLevel())) { return false; }
            if (BossTrigger.IsAlwaysHostile(building.OwnerId)) { return true; }
            if (MainGame.Instance().IsEndlessMode() && MainGame.IsSpecialOwner(building.OwnerId)) { return !building.IsProtected(); }
            return building.OwnerId >= 0 && CanTargetId(building.OwnerId);
        }
        /// <summary>
        /// Returns the id and hero of the closest living enemy hero strictly closer than
        /// maxDistance, or null. It also returns null when there is no battle, during loading, and
        /// in endless mode. Channeling heroes are skipped unless includeChanneling is set.
        /// </summary>
        private KeyValuePair<int, Hero2>? FindNearestEnemy(Vector2 position, float maxDistance, bool includeChanneling = false)
        {
            Battle battle = MainGame.Instance().ActiveBattle;
            if (battle == null || MainGame.Instance().IsLoadingScreen()) { return null; }
            if (MainGame.Instance().IsEndlessMode()) { return null; }
            int nearestId = -1;
            Hero2 nearest = null;
            // Starting at maxDistance with a strict less-than means a hero exactly at maxDistance
            // is excluded; on a tie, the first hero enumerated is kept.
            float nearestDistance = maxDistance;
            foreach (KeyValuePair<int, Hero2> entry in battle.Heroes())
            {
                Hero2 hero = entry.Value;
                if (hero == null || hero.isDead) { continue; }
                if (hero.IsChanneling() && !includeChanneling) { continue; }
                if (!CanTargetId(entry.Key)) { continue; }
                float distance = Vector2.Distance(position, hero.Position);
                if (distance < nearestDistance) { nearestDistance = distance; nearest = hero; nearestId = entry.Key; }
            }
            if (nearest != null) { return new KeyValuePair<int, Hero2>(nearestId, nearest); }
            return null;
        }
        /// <summary>
        /// Non-positive amounts do nothing. Otherwise the battle damages the target hero, and
        /// on-hit effects still run even when there is no active battle.
        /// </summary>
        private void ApplyDrain(int targetId, long amount)
        {
            if (amount <= 0L) { return; }
            MainGame.Instance().ActiveBattle?.DamageHero(GetLevel(), targetId, amount);
            ApplyOnHitEffects(amount);
        }
        /// <summary>
        /// Applies the main damage pipeline to one creature and returns whether the hit killed it.
        /// Each multiplier is applied in sequence to the running value, so their order matters.
        /// Only after all of them does the damage reach MainGame.DispatchUnit, and then the on-hit,
        /// near-death and kill effects follow. It returns false without any effect for null, dead
        /// or non-hostile targets.
        /// </summary>
        private bool ApplyDamage(Creature target, long damage)
        {
            if (target == null || !target.HasHealth() || !IsValidTarget(target)) { return false; }
            // A stunned target takes 1.5× damage with integer truncation: 100 becomes 150, and 101
            // becomes 151.
            if (target.IsStunned() && CountTrait(ItemTrait.BonusVsStunned) > 0) { damage = Math.Min(long.MaxValue / 2, damage) * 3 / 2; }
            damage = ApplyTargetBonus(target, damage);
            if (HasAbility(Skill.ExploitWeakness) && target.IsImpaired()) { damage = (long)(damage * (1f + 0.3f * GetAbilityMultiplier(Skill.ExploitWeakness))); }
            // The item-trait scaling below (charge streak, percent, flat and over-time scaling,
            // the slowed bonus and the shock procs) applies only while the Allies collection has
            // entries.
            if (Allies.Count > 0)
            {
                Core.UpdateStreakCounter(ItemBag, CountTrait(ItemTrait.Charge), 8589934592L + target.Id());
                int percent = CountTrait(ItemTrait.DamagePercent);
                int flat = CountTrait(ItemTrait.FlatDamage);
                int overTime = CountTrait(ItemTrait.OverTime);
                if (percent > 0 || flat > 0 || overTime > 0)
                {
                    // The target's health fraction is passed in, with 1 used when MaxHealth is
                    // zero so the division is avoided. VisitedIds is passed by reference and may
                    // be updated by the call.
                    damage = Core.ApplyScalingDamage(damage, percent, flat, overTime, GetUniqueSeed(), ref target.VisitedIds, target.MaxHealth > 0L ? (double)target.GetHealth() / target.MaxHealth : 1d);
                }
                int slowedBonus = CountTrait(ItemTrait.BonusVsSlowed);
                if (slowedBonus > 0 && target.IsImpaired())
                {
                    // Adds 30% per BonusVsSlowed stack: 200 damage with 2 stacks becomes 200 + 120
                    // = 320.
                    damage += (long)((double)damage * (0.3f * slowedBonus));
                }
                int shock = CountTrait(ItemTrait.ShockTargets);
                if (shock > 0 && Core.TickQuadCounter(ItemBag, shock))
                {
                    // When the shared counter fires, a secondary chain is launched for 50% of the
                    // current damage per ShockTargets stack.
                    Core.ChainLightning(target, (long)((double)damage * (0.5f * shock)), ElementType.None);
                }
            }
            int marked = CountTrait(ItemTrait.MarkedOnDamage);
            if (marked > 0)
            {
                // The first hit on a target only marks it and shows a spiral. Later hits, when not
                // chaining, deal +20% per MarkedOnDamage stack; 2 stacks turn 100 into 140.
                if (!RecentHitIds.Contains(target.Id()))
                {
                    RecentHitIds.Add(target.Id());
                    // The set is emptied wholesale once it passes 600 ids, so every mark is lost
                    // at once and those targets must be marked again.
                    if (RecentHitIds.Count > 600) { RecentHitIds.Clear(); }
                    MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(GetAnchorPosition(target), 6, CurrentColor(), 0.8f);
                }
                else if (!IsChaining)
                {
                    damage = (long)(damage * (1d + 0.2f * marked));
                }
            }
            bool shattered = false;
            // A frozen-state target takes double damage, and the flag triggers the splash after
            // dispatch.
            if (CountTrait(ItemTrait.BonusVsFrozenMechanic) > 0 && target.IsStunned2()) { damage = (long)(damage * 2d); shattered = true; }
            int stacking = CountTrait(ItemTrait.StackingPerHit);
            if (stacking > 0)
            {
                // The bonus uses the stacks recorded before this hit and is capped at +40%. For
                // example, 1 StackingPerHit stack with 3 stored stacks gives +15%.
                int stacks = HitStacks.TryGetValue(target.Id(), out int stored) ? stored : 0;
                if (stacks > 0)
                {
                    damage = (long)(damage * (1d + Math.Min(0.4f, 0.05f * stacking * stacks)));
                }
                // Stored stacks are capped at 8. The cap message appears on the hit that raises
                // them from 7 to 8, and later hits read 8, so it does not repeat until the
                // dictionary is cleared.
                HitStacks[target.Id()] = Math.Min(stacks + 1, 8);
                if (HitStacks.Count > 600) { HitStacks.Clear(); }
                if (stacks == 7)
                {
                    FloatingText.Show(LocalizedText.StackCapKey() + target.Id(), LocalizedText.StackCapText(), GetAnchorPosition(target) + new Vector2(0f, -80f), new Color(255, 200, 120), false, false, null, false, false, 1f, false, 0f);
                }
            }
            if (IsChaining || IsOverdrive)
            {
                // While the aura is active, CooldownTimer2's value is used directly as an extra
                // multiplier: 0.5 gives 1.5× damage.
                if (CooldownTimer2() > 0f && IsAuraActive()) { damage = Math.Max(1L, (long)(damage * (1d + CooldownTimer2()))); }
            }
            if (IsChaining && ProfileStore.Current() != null)
            {
                damage = ApplyElementalDamage(target, damage);
            }
            // Health is captured after all modifiers and before dispatch, so the Overkill check
            // below measures how far the final damage exceeded the remaining health.
            long healthBefore = target.GetHealth();
            // SharedCounter carries the Piercing count only for the duration of this dispatch. The
            // finally block resets it to 0 even when DispatchUnit throws.
            Core.SharedCounter = CountTrait(ItemTrait.Piercing);
            bool killed;
            try
            {
                killed = MainGame.Instance().DispatchUnit(target, damage);
            }
            finally
            {
                Core.SharedCounter = 0;
            }
            ApplyOnHitEffects(damage);
            ShowHolyNova(target);
            // Damage against the locked target is accumulated separately in MarkedDamage.
            if (LockedTarget != null && ReferenceEquals(target, LockedTarget))
            {
                MarkedDamage += damage;
            }
            if (shattered)
            {
                Color frost = new Color(150, 225, 255);
                Vector2 center = GetAnchorPosition(target);
                ParticleSystem particles = MainGame.Instance().Particles();
                particles?.SpawnFrostShards(center, 22, Color.LightCyan);
                particles?.SpawnShockwaveRing(center, 240f, frost, 0.4f, 8f);
                // The splash is half of the final damage, with a floor of 1.
                long splash = Math.Max(1L, (long)(damage * 0.5f));
                int hits = 0;
                foreach (Creature other in GetUnitsById().Values)
                {
                    if (ReferenceEquals(other, target)) { continue; }
                    if (!other.HasHealth() || !IsValidTarget(other)) { continue; }
                    if (Vector2.Distance(center, GetAnchorPosition(other)) > 240f) { continue; }
                    MainGame.Instance().DispatchUnit(other, splash);
                    // The count is checked after incrementing, so the loop breaks after the
                    // seventh splash hit. Up to seven other creatures within 240 units are
                    // damaged.
                    if (hits++ >= 6) { break; }
                }
                FloatingText.Show(LocalizedText.ShatterKey() + target.Id(), LocalizedText.ShatterText(), center + new Vector2(0f, -90f), frost, false, false, null, false, false, 1f, false, 0f);
            }
            // A target that survives, is not rooted, and sits at or below 25% of its maximum
            // health is passed to MarkRevealed, with execute visuals, when the hero has
            // PreventDeath. MaxHealth must be positive for the threshold to apply.
            if (!killed && target.HasHealth() && !target.IsRooted && CountTrait(ItemTrait.PreventDeath) > 0 && target.MaxHealth > 0L && target.GetHealth() <= (long)(target.MaxHealth * 0.25f))
            {
                MainGame.Instance().MarkRevealed(target);
                ParticleSystem particles = MainGame.Instance().Particles();
                Color executeColor = new Color(230, 40, 60);
                Vector2 center = GetAnchorPosition(target);
                particles?.SpawnShockwaveRing(center, 240f, executeColor, 0.5f, 10f);
                particles?.SpawnDivinePillar(center, 16, Color.White, executeColor, 360f, 30f);
                FloatingText.Show(LocalizedText.ExecuteKey() + target.Id(), LocalizedText.ExecuteText(), center + new Vector2(0f, -80f), executeColor, false, false, null, false, false, 1f, false, 0f);
            }
            if (killed)
            {
                // Loot drops only from highlighted or stunned targets. The stage passed to the
                // factory is at least 1.
                if (CountTrait(ItemTrait.DropsLoot) > 0 && (target.IsHighlighted() || target.IsStunned()))
                {
                    Item drop = ItemFactory.CreateForStage(Math.Max(1, MainGame.Instance().currentStage));
                    if (drop != null)
                    {
                        Vector2 dropAt = GetAnchorPosition(target);
                        MainGame.Instance().DroppedItems.Add(new DroppedItem(drop, dropAt, drop.Rarity()));
                        MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(dropAt, 12, new Color(255, 215, 90), 1.2f);
                        FloatingText.Show(LocalizedText.LootDropKey() + target.Id(), LocalizedText.LootDropText(), dropAt + new Vector2(0f, -110f), new Color(255, 215, 90), false, false, null, false, false, 1.3f, false, 0f);
                        List<string> messages = MainGame.Instance().Messages;
                        messages.Add(LocalizedText.LootLogPrefix() + drop.Name() + LocalizedText.LootLogSeparator() + drop.RarityName() + LocalizedText.LootLogSuffix());
                        // A timer entry is added alongside each message added just above, so the
                        // two lists grow together.
                        MainGame.Instance().LogTimes.Add(0f);
                    }
                }
                if (CountTrait(ItemTrait.DetonatesBurns) > 0 && target.ReadBerserk())
                {
                    Vector2 center = GetAnchorPosition(target);
                    // Burn damage is the kill count when it is positive, and otherwise 20% of
                    // damage output, with a floor of 1. It reaches every hostile creature within
                    // 1000 units, but flame jets are spawned only for the first ten.
                    long burnDamage = Math.Max(1L, GetKillCount() > 0L ? GetKillCount() : (long)(GetDamageOutput() * 0.2));
                    ParticleSystem particles = MainGame.Instance().Particles();
                    int flames = 0;
                    foreach (Creature other in GetUnitsById().Values)
                    {
                        if (ReferenceEquals(other, target)) { continue; }
                        if (!other.HasHealth() || !IsValidTarget(other)) { continue; }
                        Vector2 otherPosition = GetAnchorPosition(other);
                        if (Vector2.Distance(center, otherPosition) > 1000f) { continue; }
                        MainGame.Instance().ApplyDamage(other, 3f, burnDamage);
                        if (flames++ < 10) { particles?.SpawnFlameJet(otherPosition, 5); }
                    }
                    particles?.SpawnFireNova(center, 1000f, 90);
                    particles?.SpawnShockwaveRing(center, 1000f, Color.OrangeRed, 0.8f, 18f);
                    particles?.SpawnDivinePillar(center, 24, Color.White, Color.OrangeRed, 480f, 45f);
                    MainGame.Instance().Camera?.Shake(5f, 0.3f);
                    FloatingText.Show(LocalizedText.DetonateKey() + GetLevel(), LocalizedText.DetonateText(), center + new Vector2(0f, -120f), Color.OrangeRed, false, false, null, false, false, 1.4f, false, 0f);
                }
                // Remove succeeds only for a target that was marked and has not been cleared. In
                // that case it fires six projectiles spaced 60 degrees apart, each carrying half
                // the final damage.
                if (marked > 0 && RecentHitIds.Remove(target.Id()))
                {
                    Vector2 center = GetAnchorPosition(target);
                    long burstDamage = Math.Max(1L, (long)(damage * 0.5));
                    for (int index = 0; index < 6; index++)
                    {
                        float angle = 2f * float.Pi * index / 6f;
                        Projectiles.Add(new ProjectileSettings
                        {
                            Position = center,
                            Direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle)),
                            Speed = 2600f,
                            MaxDistance = 700f,
                            Damage = burstDamage,
                            Pierce = 1,
                            Scale = 0.8f
                        });
                    }
                    MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(center, 12, CurrentColor(), 1f);
                }
                int explode = CountTrait(ItemTrait.ExplodeOnKill);
                // NovaDepth is raised before ApplyAreaHit and lowered after it. A kill during the
                // area hit that reaches this code again can therefore nest at most four explosions
                // deep.
                if (explode > 0 && NovaDepth < 4)
                {
                    NovaDepth++;
                    Vector2 center = GetAnchorPosition(target);
                    // Blast damage is 40% of the final damage per ExplodeOnKill stack: 1000 damage
                    // with 2 stacks gives 800.
                    long blastDamage = Math.Max(1L, (long)(damage * 0.4f * explode));
                    ParticleSystem particles = MainGame.Instance().Particles();
                    Color blastColor = new Color(255, 150, 60);
                    particles?.SpawnShockwaveRing(center, 200f, blastColor, RingThickness, 12f);
                    particles?.SpawnNovaPulse(center, 200f, blastColor, 30, 460f, 16, 0.9f);
                    particles?.SpawnGlowingExplosionParticles(center, 10, blastColor, 1f);
                    ApplyAreaHit(center, 200f, blastDamage, 0f, MainGame.Instance().tileMap, 8);
                    NovaDepth--;
                }
                // The excess over the pre-hit health is chained onward: 500 damage against 320
                // health sends 180.
                if (CountTrait(ItemTrait.Overkill) > 0 && damage > healthBefore)
                {
                    Core.ChainLightning(target, damage - healthBefore, ElementType.None);
                }
                if (!target.IsFixed) { GainXp(1, true); }
                int growth = CountTrait(ItemTrait.MaxHealthOnKill);
                // BonusDamageFlat must stay below a fixed ceiling. Each gain is 1% of the
                // experience total per stack, clamped and with a floor of 1, and is added to
                // BonusDamageFlat, to maximum health and to current health, which is capped at the
                // new maximum.
                if (growth > 0 && IsAuraActive() && !target.IsStunned() && !target.IsEmpowered() && BonusDamageFlat < 2305843009213693951L)
                {
                    long gain = Math.Max(1L, (long)Math.Min(1.152921504606847e+18, GetExperienceTotal() * 0.01 * growth));
                    BonusDamageFlat += gain;
                    SetMaxHealth(GetMaxHealth() + gain);
                    SetHealth(Math.Min(GetMaxHealth(), GetHealth() + gain));
                }
                int defense = CountTrait(ItemTrait.DefenseOnKill);
                if (defense > 0)
                {
                    // Each kill adds 0.02 per stack up to GlowAlpha × stacks. With GlowAlpha 0.5
                    // and 2 stacks, the cap is 1.0 and each kill adds 0.04. Stats are recalculated
                    // only while the bonus is below its cap.
                    float cap = GlowAlpha * defense;
                    if (BonusDefense < cap) { BonusDefense = Math.Min(cap, BonusDefense + 0.02f * defense); RecalculateStats(); }
                }
                int attackSpeed = CountTrait(ItemTrait.AttackSpeedOnKill);
                if (attackSpeed > 0)
                {
                    float cap = GlowAlpha * attackSpeed;
                    if (AttackSpeedBonus < cap) { AttackSpeedBonus = Math.Min(cap, AttackSpeedBonus + 0.02f * attackSpeed); RecalculateStats(); }
                }
                // Implosions are queued only while OrbitTimer runs, and only while fewer than ten
                // are pending.
                if (OrbitTimer > 0f && !target.IsDebug && !target.IsStunned3 && !target.IsEmpowered() && ImplodeQueue.Count < 10)
                {
                    TriggerImplosion(target);
                }
                TickStatusEffects();
            }
            return killed;
        }
        /// <summary>
        /// Applies the same Allies-gated scaling as ApplyDamage to a building, using the building's
        /// HitIds and health fraction. On-hit effects run only when DamageBuilding reports true.
        /// </summary>
        private void ApplyMinionDamage(GameContext building, long damage)
        {
            if (building == null || !building.IsAlive()) { return; }
            if (Allies.Count > 0)
            {
                Core.UpdateStreakCounter(ItemBag, CountTrait(ItemTrait.Charge), 4294967296L + building.Key);
                int percent = CountTrait(ItemTrait.DamagePercent);
                int flat = CountTrait(ItemTrait.FlatDamage);
                int overTime = CountTrait(ItemTrait.OverTime);
                if (percent > 0 || flat > 0 || overTime > 0)
                {
                    damage = Core.ApplyScalingDamage(damage, percent, flat, overTime, GetUniqueSeed(), ref building.HitIds, building.MaxHealth() > 0L ? (double)building.Health() / building.MaxHealth() : 1d);
                }
            }
            if (MainGame.Instance().DamageBuilding(building, damage))
            {
                ApplyOnHitEffects(damage);
            }
        }
        /// <summary>
        /// Adds amount to BonusAccumulator without exceeding cap. It returns whether there was room
        /// before the add; for example, 90 with a cap of 100 and an amount of 20 yields 100 and
        /// true. DrainTimer is raised to at least 1.5 even when the accumulator is full. A dead or
        /// detonating hero gets false and no change.
        /// </summary>
        public bool TryConsumeDodge(long amount, long cap)
        {
            if (IsDead() || IsDetonating) { return false; }
            bool belowCap = BonusAccumulator < cap;
            if (belowCap) { BonusAccumulator = Math.Min(cap, BonusAccumulator + amount); }
            DrainTimer = Math.Max(DrainTimer, 1.5f);
            return belowCap;
        }
        /// <summary>
        /// Non-positive damage and a dead hero are ignored. A kill with a known source grants XP,
        /// unless the source is fixed, and runs the per-kill tick. Otherwise, with Retaliate, the
        /// source is queued once in PendingTargets.
        /// </summary>
        public void ApplyHitEvent(Creature source, long damage, bool killed)
        {
            if (IsDead() || damage <= 0L) { return; }
            ApplyOnHitEffects(damage);
            if (killed && source != null)
            {
                if (!source.IsFixed) { GainXp(1, false); }
                TickStatusEffects();
                return;
            }
            if (source != null && CountTrait(ItemTrait.Retaliate) > 0 && !PendingTargets.Contains(source)) { PendingTargets.Add(source); }
        }
        /// <summary>
        /// Each living pending creature is hit with every unbroken ally item that has a non-zero
        /// element, at 0.5 strength, stopping once it dies. PulseCounter rises once per living
        /// target.
        /// </summary>
        private void ProcessPendingTargets()
        {
            if (PendingTargets.Count == 0) { return; }
            if (!IsDead() && MainGame.Instance().IsWorldReady())
            {
                for (int index = 0; index < PendingTargets.Count; index++)
                {
                    Creature pending = PendingTargets[index];
                    if (pending == null || !pending.HasHealth()) { continue; }
                    PulseCounter++;
                    foreach (global::f.Item item in Allies)
                    {
                        if (item == null || item.IsBroken() || (int)item.Element() == 0) { continue; }
                        ApplyElementEffect(item, pending, 0.5f);
                        if (!pending.HasHealth()) { break; }
                    }
                }
            }
            // The queue is cleared even when the hero is dead or the world is not ready, so those
            // queued targets are dropped rather than kept for later.
            PendingTargets.Clear();
        }
        /// <summary>
        /// Converts dealt damage into healing and building repair. Each heal source checks its own
        /// condition and adds to the others, so several can apply from one hit.
        /// </summary>
        private void ApplyOnHitEffects(long damage)
        {
            if (IsDead()) { return; }
            ApplyRegeneration(damage);
            int leech = CountTrait(ItemTrait.LowHealthLeech);
            // Below 30% of maximum health, each LowHealthLeech stack heals 10% of the damage: 400
            // damage with 2 stacks heals 80.
            if (leech > 0 && GetMaxHealth() > 0L && GetHealth() <= (long)(GetMaxHealth() * 0.3f)) { ApplyHealing(Math.Max(1L, (long)(damage * 0.01 * 10d * leech))); }
            if (HasAbility(Skill.Lifesteal)) { SetHealth(Math.Min(GetMaxHealth(), GetHealth() + ApplyDamageModifiers(Math.Max(1L, (long)(damage * 0.25f * GetAbilityMultiplier(Skill.Lifesteal)))))); }
            if (Class() == HeroClass.Warrior)
            {
                // Warriors heal 8% of the damage, or 24% while DashTimer runs, after
                // ApplyDamageModifiers and capped at maximum health.
                float share = DashTimer > 0f ? 0.24f : 0.08f;
                SetHealth(Math.Min(GetMaxHealth(), GetHealth() + ApplyDamageModifiers(Math.Max(1L, (long)(damage * share)))));
            }
            if (RegenPerHit > 0) { ApplyHealing(Math.Max(1L, (long)(damage * 0.03 * RegenPerHit))); }
            if (BurnTimer > 0f) { ApplyHealing(Math.Max(1L, (long)(damage * 0.05))); }
            if (HealAuraTimer > 0f)
            {
                long repair = Math.Max(1L, (long)(damage * 0.1));
                // The tile size falls back to 300 when there is no tile map. A building's center
                // is its position plus half a tile on each axis.
                int tileSize = MainGame.Instance().tileMap?.TileSize() ?? 300;
                foreach (GameContext building in MainGame.Instance().Cells.Values)
                {
                    // Only living buildings owned by this hero's level value that pass CanRepair
                    // are repaired, each by 10% of the damage if within 600 units.
                    if (building == null || !building.IsAlive() || building.OwnerId != GetLevel() || !CanRepair(building)) { continue; }
                    Vector2 center = building.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    if (Vector2.Distance(Position, center) > 600f) { continue; }
                    long repaired = building.Repair(repair);
                    if (repaired <= 0L) { continue; }
                    MainGame.Instance().ActiveBattle?.ReportRepair(building.Id(), repaired);
                    if (HealPulseCooldown <= 0f) { MainGame.Instance().Particles()?.SpawnHealingBoltParticles(Position, center, 6, new Color(140, 255, 170)); }
                }
                // The cooldown is set only after the loop, so every building repaired in the same
                // call gets healing bolts before throttling starts.
                if (HealPulseCooldown <= 0f) { HealPulseCooldown = 0.3f; }
            }
            if (HasAbility(Skill.Restoration))
            {
                int tileSize = MainGame.Instance().tileMap?.TileSize() ?? 300;
                bool repairedAny = false;
                foreach (GameContext building in MainGame.Instance().Cells.Values)
                {
                    // Restoration repairs any living building with a non-negative owner, whatever
                    // its team, within 450 units. Each is repaired by the damage times the
                    // Restoration multiplier.
                    if (building == null || !building.IsAlive() || building.OwnerId < 0) { continue; }
                    Vector2 center = building.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                    if (Vector2.Distance(Position, center) > 450f) { continue; }
                    long repaired = building.Repair((long)(damage * GetAbilityMultiplier(Skill.Restoration)));
                    if (repaired <= 0L) { continue; }
                    repairedAny = true;
                    MainGame.Instance().ActiveBattle?.ReportRepair(building.Id(), repaired);
                }
                // Visuals are throttled by CooldownTimer, 0.35 seconds, and shown only when
                // something was actually repaired.
                if (repairedAny && CooldownTimer <= 0f)
                {
                    CooldownTimer = 0.35f;
                    MainGame.Instance().Particles()?.SpawnUpwardParticles(Position, 8, new Color(255, 230, 130), 1.2f, 1f);
                }
            }
        }
        /// <summary>
        /// Runs once per kill, from ApplyDamage or ApplyHitEvent, and advances every kill-driven
        /// passive. Nothing happens if the hero is dead. BuffNearbyUnits runs at the end of every
        /// live call.
        /// </summary>
        private void TickStatusEffects()
        {
            if (IsDead()) { return; }
            UpdateAssassinPassives();
            if (EnrageTimer > 0f)
            {
                // Each kill while enraged extends EnrageTimer by one, up to ArcSegmentCount, and
                // adds a HolyStack.
                EnrageTimer = Math.Min(ArcSegmentCount, EnrageTimer + 1f);
                HolyStacks++;
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 5, WarriorColor, 0.9f);
                FloatingText.Show(LocalizedText.EnrageKey() + GetLevel(), LocalizedText.EnrageText(), Position + new Vector2(30f, -160f), WarriorColor, false, false, null, false, false, 1f, false, 0f);
            }
            if (ConduitStacks > 0 && IsChaining && statusTimers.Count > 0)
            {
                expiredKeys.Clear();
                // Keys are copied into expiredKeys first, so statusTimers is not written while its
                // Keys collection is being enumerated.
                foreach (string key in statusTimers.Keys) { expiredKeys.Add(key); }
                foreach (string key in expiredKeys)
                {
                    // Every status timer is reduced by ConduitStacks per kill, with a floor of 0:
                    // 5 stacks take a 12-second timer to 7.
                    statusTimers[key] = Math.Max(0f, statusTimers[key] - 1f * ConduitStacks);
                }
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 6, new Color(180, 120, 255), 0.8f);
            }
            // AuraActivated is a one-time latch; later kills skip this block.
            if (!AuraActivated && CountTrait(ItemTrait.KillAura) > 0)
            {
                AuraActivated = true;
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 5, ChargeColor, 0.8f);
            }
            int barrier = CountTrait(ItemTrait.KillBarrier);
            if (barrier > 0)
            {
                PulseCounter2++;
                // Every tenth kill with KillBarrier adds 3% of maximum health per stack to
                // BonusAccumulator and keeps DrainTimer at least 12.
                if (PulseCounter2 >= 10)
                {
                    PulseCounter2 = 0;
                    BonusAccumulator += Math.Max(1L, (long)(GetMaxHealth() * 0.03f * barrier));
                    DrainTimer = Math.Max(DrainTimer, 12f);
                    ParticleSystem particles = MainGame.Instance().Particles();
                    Color barrierColor = new Color(255, 200, 90);
                    particles?.SpawnShockwaveRing(Position, 320f, barrierColor, 0.5f, 10f);
                    particles?.SpawnGlowingSpiralParticles(Position, 12, barrierColor, 1.2f);
                    FloatingText.Show(LocalizedText.KillBarrierKey() + GetLevel(), LocalizedText.KillBarrierText(), Position + new Vector2(0f, -170f), barrierColor, false, false, null, false, false, 1f, false, 0f);
                }
            }
            int ring = CountTrait(ItemTrait.KillRing);
            if (ring > 0)
            {
                ImplodeCounter++;
                // Every 25th kill with KillRing raises RingTimer to at least the stack count and
                // restarts RingTickTimer.
                if (ImplodeCounter >= 25)
                {
                    ImplodeCounter = 0;
                    RingTimer = Math.Max(RingTimer, 1f * ring);
                    RingTickTimer = 0f;
                    Color ringColor = new Color(170, 255, 230);
                    ParticleSystem particles = MainGame.Instance().Particles();
                    particles?.SpawnImplosion(Position, 320f, 26, ringColor);
                    particles?.SpawnShockwaveRing(Position, 300f, ringColor, 0.5f, 10f);
                    FloatingText.Show(LocalizedText.KillRingKey() + GetLevel(), LocalizedText.KillRingText(), Position + new Vector2(0f, -170f), ringColor, false, false, null, false, false, 1.3f, false, 0f);
                }
            }
            if (IsCharging3)
            {
                // ChargeCount grows by one per kill up to GetHitWindow, and each kill resets
                // ChargeTimer3 to 4. The full-charge burst fires only once, while ChargeTriggered
                // is unset.
                ChargeCount = Math.Min(GetHitWindow(), ChargeCount + 1);
                ChargeTimer3 = 4f;
                if (ChargeCount >= GetHitWindow() && !ChargeTriggered)
                {
                    ChargeTriggered = true;
                    Color chargeColor = new Color(255, 70, 50);
                    ParticleSystem particles = MainGame.Instance().Particles();
                    particles?.SpawnShockwaveRing(Position, 500f, chargeColor, 0.7f, 14f);
                    particles?.SpawnNovaPulse(Position, 500f, chargeColor, 60, 480f, 30, 1f);
                    FloatingText.Show(LocalizedText.ChargeFullKey() + GetLevel(), LocalizedText.ChargeFullText(), Position + new Vector2(0f, -190f), chargeColor, false, false, null, false, false, 1.8f, false, 0f);
                }
            }
            if (HasAbility(Skill.Bloodlust))
            {
                // Heals 5% of maximum health times the Bloodlust multiplier, and builds ComboCount
                // up to 25 with a 6-second timer.
                SetHealth(Math.Min(GetMaxHealth(), GetHealth() + ApplyDamageModifiers((long)(GetMaxHealth() * 0.05f * GetAbilityMultiplier(Skill.Bloodlust)))));
                ComboCount = Math.Min(ComboCount + 1, 25);
                ComboTimer = 6f;
            }
            if (HasAbility(Skill.Fortify))
            {
                // Fortify adds a guard stack up to 3 and resets GuardTimer to 3.
                GuardStacks = Math.Min(3, GuardStacks + 1);
                GuardTimer = 3f;
                MainGame.Instance().Particles()?.SpawnUpwardParticles(Position, 6, new Color(180, 240, 220), 1f, 1f);
            }
            if (HasAbility(Skill.Renewal))
            {
                float renewal = GetAbilityMultiplier(Skill.Renewal);
                SetHealth(Math.Min(GetMaxHealth(), GetHealth() + ApplyDamageModifiers(Math.Max(1L, (long)(GetMaxHealth() * 0.03f * renewal)))));
                SpellData spell = UnitRoster.FindUnitByName(LocalizedText.RenewalSpellName());
                if (spell != null && statusTimers.TryGetValue(spell.Key, out float remaining) && remaining > 0f)
                {
                    // Renewal also cuts the Renewal spell's remaining timer by 20% of its cooldown
                    // times the multiplier: a 10-second cooldown with a multiplier of 1 removes 2
                    // seconds, with a floor of 0.
                    statusTimers[spell.Key] = Math.Max(0f, remaining - spell.Cooldown * 0.2f * renewal);
                }
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 6, ShadowColor, 0.8f);
            }
            MainGame.Instance().BuffNearbyUnits();
        }
    }
}
