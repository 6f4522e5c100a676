/*
 * Resolves the caster's hits on enemies, buildings and id-keyed heroes. ApplyHitDamage runs damage
 * through a fixed order of trait and stat multipliers and hands the result to
 * GameSession.ApplyEntityEffect. When that call returns true, it runs the on-success effects:
 * loot, novas, mark projectiles, stat growth and TickAbilities. ProcessPassiveEffects turns each
 * dealt amount into sustain and building effects, and TickAbilities advances per-hit counters and
 * timers. QueueHitTarget fills the enemies list, which ProcessPendingTargets later drains. The
 * markedIds, stackCounts, novaDepth and counter fields carry state between calls.
 */
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Strikes at most two other living, targetable enemies within 300 units of ca, in
        /// dictionary enumeration order rather than by distance. Each strike goes through
        /// ApplyHitDamage, so the whole modifier chain and the on-success effects apply to each
        /// linked target.
        /// </summary>
        private void LinkNearbyTargets(Enemy ca)
        {
            ParticleSystem cb = GameSession.GetInstance().GetParticleSystem();
            Vector2 cc = GetPosition(ca);
            // Damage is 60% of critical damage times the Chain multiplier, with a floor of 1. For
            // example, critical 1000 with multiplier 1.5 gives 900.
            long cd = System.Math.Max(1L, (long)(GetCriticalDamage() * 0.6f * GetStatMultiplier(Direction.Chain)));
            int ce = 0;
            foreach (Enemy cg in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (ce >= 2)
                    break;
                // ReferenceEquals keeps the source enemy out of its own links. The distance test
                // is inclusive at 300.
                if (!ReferenceEquals(cg, ca) && cg.IsAlive() && IsTargetable(cg) && Vector2.Distance(cc, GetPosition(cg)) <= 300f)
                {
                    cb?.SpawnTetherParticles(cc, GetPosition(cg), new Color(120, 205, 255), 0.5f, 1.2f);
                    ApplyHitDamage(cg, cd);
                    ce++;
                }
            }
        }

        /// <summary>
        /// An enemy is targetable when it is non-null and AutoBuilder.AreAllies does not pair its
        /// Lane with the caster's level cast to int.
        /// </summary>
        private bool IsTargetable(Enemy ca)
        {
            return ca != null && !AutoBuilder.AreAllies(ca.Lane, (int)GetLevel());
        }

        private bool IsIdTargetable(int ca)
        {
            GameSession cb = GameSession.GetInstance();
            // Id targets exist only while an ActiveDialog is present and no transition is active.
            return cb.ActiveDialog != null && !cb.IsTransitionActive() && !AutoBuilder.AreAllies(ca, (int)GetLevel());
        }

        /// <summary>
        /// The checks run in order: null or no health gives false, allied gives false, an auto-team
        /// group gives true whatever the dialog state, and otherwise the group must be non-negative
        /// and pass IsIdTargetable.
        /// </summary>
        private bool IsOwnedProjectile(Building ca)
        {
            if (ca == null || !ca.HasHealth())
                return false;
            if (AutoBuilder.AreAllies(ca.Group, (int)GetLevel()))
                return false;
            if (AutoBuilder.IsAutoTeam(ca.Group))
                return true;
            return ca.Group >= 0 && IsIdTargetable(ca.Group);
        }

        /// <summary>
        /// Scans every hero in the active dialog and returns the nearest living, id-targetable one
        /// strictly closer than cb. It returns null when there is no dialog, a transition is
        /// running, or nothing qualifies. For example, with cb 500 and heroes at 300 and 200, the
        /// one at 200 wins.
        /// </summary>
        private KeyValuePair<int, HeroActor>? FindClosestTarget(Vector2 ca, float cb)
        {
            GameNetwork cc = GameSession.GetInstance().ActiveDialog;
            if (cc == null || GameSession.GetInstance().IsTransitionActive())
                return null;
            int cd = -1;
            HeroActor ce = default(HeroActor);
            float cf = cb;
            foreach (KeyValuePair<int, HeroActor> ci in cc.GetHeroesById())
            {
                HeroActor cj = ci.Value;
                if (cj != null && !cj.IsDead && IsIdTargetable(ci.Key))
                {
                    float ck = Vector2.Distance(ca, cj.Position);
                    // The comparison is strict, so a hero exactly at distance cb is never chosen,
                    // and on a tie the first hero enumerated is kept.
                    if (ck < cf)
                    {
                        cf = ck;
                        ce = cj;
                        cd = ci.Key;
                    }
                }
            }
            if (ce != null)
                return new KeyValuePair<int, HeroActor>(cd, ce);
            return null;
        }

        /// <summary>
        /// Zero or negative amounts return early. Otherwise the amount is sent with the caster's
        /// level and the target id, and passive effects run even when ActiveDialog is null and
        /// nothing is sent.
        /// </summary>
        private void ApplyDamageToId(int ca, long cb)
        {
            if (cb <= 0)
                return;
            GameSession.GetInstance().ActiveDialog?.SendEntityRevive((int)(GetLevel()), ca, cb);
            ProcessPassiveEffects(cb);
        }

        /// <summary>
        /// Returns false with no side effects for a null, dead or untargetable enemy. Otherwise
        /// each multiplier below applies to the result of the one before it, so their order changes
        /// the final number. The return value is the result of ApplyEntityEffect, and it gates
        /// every on-success effect.
        /// </summary>
        private bool ApplyHitDamage(Enemy ca, long cb)
        {
            if (ca == null || !ca.IsAlive() || !IsTargetable(ca))
                return false;
            // Multiplies before dividing, so integer rounding happens once. For example, 1000
            // becomes 1500.
            if (ca.GetIsBoss() && CountTrait(ItemTrait.GodslayersReach) > 0)
                cb = System.Math.Min(4611686018427387903L, cb) * 3 / 2;
            // Impaired enemies take more damage once Exploit is unlocked. With a multiplier of 1,
            // damage is scaled by 1.3.
            if (IsStatUnlocked(Direction.Exploit) && ca.IsImpaired)
                cb = (long)((float)cb * (1f + 0.3f * GetStatMultiplier(Direction.Exploit)));
            int cc;
            // Momentum, growth, CullTheWeak and StormCaller apply only when the caster has at
            // least one ability.
            if (this.Abilities.Count > 0)
            {
                // Streak keys add 2^33 to the enemy's Id; buildings use 2^32 plus CurrentIndex,
                // which keeps the two key ranges apart while the ids fit in an int.
                TraitUtility.UpdateStreak(Balance, CountTrait(ItemTrait.Momentum), (long)ca.Id + 8589934592L);
                int ch = CountTrait(ItemTrait.FirstStrike);
                int ci = CountTrait(ItemTrait.Execute);
                int cj = CountTrait(ItemTrait.Bully);
                // The health fraction passed to ApplyGrowth falls back to 1.0 when MaxHealth is 0,
                // which avoids a division by zero.
                if (ch > 0 || ci > 0 || cj > 0)
                    cb = TraitUtility.ApplyGrowth(cb, ch, ci, cj, GetSeedBase(), ref ca.ChainedIds, ca.MaxHealth > 0 ? (double)ca.Health / (double)ca.MaxHealth : 1.0);
                int ck = CountTrait(ItemTrait.CullTheWeak);
                // Adds 30% per stack against impaired enemies. For example, two stacks turn 1000
                // into 1600.
                if (ck > 0 && ca.IsImpaired)
                    cb += (long)((double)cb * (double)(0.3f * ck));
                int cl = CountTrait(ItemTrait.StormCaller);
                // The chain lightning deals half the current damage times the stack count, only on
                // ticks where TickFourStack returns true. It does not change cb.
                if (cl > 0 && TraitUtility.TickFourStack(Balance, cl))
                    TraitUtility.ChainLightning(ca, (long)((double)cb * 0.5f * (double)cl), ElementType.None);
            }
            // cc keeps the MarkOfTheHunt count for the mark-consuming burst in the on-success
            // block.
            cc = CountTrait(ItemTrait.MarkOfTheHunt);
            if (cc > 0)
            {
                // The first hit on an enemy only marks it. Later hits while Echo is inactive gain
                // 20% per stack. The set is emptied completely once it passes 600 entries, which
                // forgets every mark at once.
                if (!markedIds.Contains(ca.Id))
                {
                    markedIds.Add(ca.Id);
                    if (markedIds.Count > 600) markedIds.Clear();
                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(GetPosition(ca), 6, GetHeroColor(), 0.8f);
                }
                else if (!EchoActive)
                {
                    cb = (long)((double)cb * (1.0 + 0.2f * cc));
                }
            }
            bool cd = false;
            // Shatter doubles damage against blinded enemies, and cd defers the shatter splash
            // until after the main hit.
            if (CountTrait(ItemTrait.Shatter) > 0 && ca.IsBlinded)
            {
                cb = (long)((double)cb * 2.0);
                cd = true;
            }
            int ce = CountTrait(ItemTrait.ArmorShred);
            if (ce > 0)
            {
                // The bonus uses the stack count from before this hit, so the first hit gets none.
                // It adds 5% per trait per stack, capped at 40%. For example, ce 2 and cm 3 give
                // +30%.
                int cm = stackCounts.TryGetValue(ca.Id, out int cn) ? cn : 0;
                if (cm > 0)
                    cb = (long)((double)cb * (1.0 + System.Math.Min(0.4f, 0.05f * ce * cm)));
                // Stacks cap at 8, and this map is also cleared wholesale past 600 entries.
                stackCounts[ca.Id] = System.Math.Min(cm + 1, 8);
                if (stackCounts.Count > 600) stackCounts.Clear();
                // The text shows only on the hit that raises stacks from 7 to 8. Later hits see cm
                // 8, so it does not repeat.
                if (cm == 7)
                    FloatingTextManager.Show($"{StringTable.XH()}{ca.Id}", StringTable.Xh(), GetPosition(ca) + new Vector2(0f, -80f), new Color(255, 200, 120), false, false, null, false, false, 1f);
            }
            // Scales by one plus the cooldown timer, with a floor of 1. For example, a timer of
            // 0.5 gives 1.5 times the damage.
            if ((EchoActive || BuffActive) && GetCooldownTimer() > 0f && GameSession.GetInstance().HasActiveLayout())
                cb = System.Math.Max(1L, (long)((double)cb * (1.0 + GetCooldownTimer())));
            if (EchoActive && BiomeData.CurrentBiome != null)
                cb = ApplyStatusEffect(ca, cb);
            // Health before the hit is kept so OverkillSplash can measure the excess.
            long cf = ca.Health;
            // ProcCounter holds the Conductor count only for the duration of ApplyEntityEffect.
            // The finally block resets it even if that call throws.
            TraitUtility.ProcCounter = CountTrait(ItemTrait.Conductor);
            bool cg;
            try
            {
                cg = GameSession.GetInstance().ApplyEntityEffect(ca, cb);
            }
            finally
            {
                TraitUtility.ProcCounter = 0;
            }
            // Passive effects run on the final damage whether or not ApplyEntityEffect returned
            // true.
            ProcessPassiveEffects(cb);
            if (LockedTarget != null && ReferenceEquals(ca, LockedTarget))
                tetherBonusDamage += cb;
            if (cd)
            {
                Color cp = new Color(150, 225, 255);
                Vector2 cq = GetPosition(ca);
                ParticleSystem ei = GameSession.GetInstance().GetParticleSystem();
                ei?.SpawnFrostShards(cq, 22, Color.LightCyan);
                ei?.SpawnShockwaveRing(cq, 240f, cp, 0.4f, 8f);
                // The splash deals half damage within 240 units, inclusive. The post-increment
                // check breaks after the seventh enemy hit. It calls ApplyEntityEffect directly,
                // so it skips this method's modifiers and passive effects.
                long cr = System.Math.Max(1L, (long)((float)cb * 0.5f));
                int cs = 0;
                foreach (Enemy cu in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!ReferenceEquals(cu, ca) && cu.IsAlive() && IsTargetable(cu) && !(Vector2.Distance(cq, GetPosition(cu)) > 240f))
                    {
                        GameSession.GetInstance().ApplyEntityEffect(cu, cr);
                        if (cs++ >= 6) break;
                    }
                }
                FloatingTextManager.Show($"{StringTable.XI()}{ca.Id}", StringTable.Xi(), cq + new Vector2(0f, -90f), cp, false, false, null, false, false, 1f);
            }
            // Execute marks the enemy burning when the hit did not return true, the enemy is alive
            // and not doubled, and its health is at most a quarter of max. For example, MaxHealth
            // 1000 gives a threshold of 250.
            if (!cg && ca.IsAlive() && !ca.isDoubled && CountTrait(ItemTrait.Execute) > 0 && ca.MaxHealth > 0 && ca.Health <= (long)(ca.MaxHealth * 0.25f))
            {
                GameSession.GetInstance().MarkBurning(ca);
                ParticleSystem el = GameSession.GetInstance().GetParticleSystem();
                Color cw = new Color(230, 40, 60);
                Vector2 cx = GetPosition(ca);
                el?.SpawnShockwaveRing(cx, 240f, cw, 0.5f, 10f);
                el?.SpawnDivinePillar(cx, 16, Color.White, cw, 360f, 30f);
                FloatingTextManager.Show($"{StringTable.XJ()}{ca.Id}", StringTable.bx(), cx + new Vector2(0f, -80f), cw, false, false, null, false, false, 1f);
            }
            // Every effect below runs only when ApplyEntityEffect returned true.
            if (cg)
            {
                // Bounty loot uses the current stage, with a minimum of 1.
                if (CountTrait(ItemTrait.BountyHunter) > 0 && (ca.IsEmittingEmbers() || ca.GetIsBoss()))
                {
                    IItem dd = ItemFactory.CreateItemForLevel(System.Math.Max(1, GameSession.GetInstance().stage));
                    if (dd != null)
                    {
                        Vector2 de = GetPosition(ca);
                        GameSession.GetInstance().Rewards.Add(new LootBeacon(dd, de, dd.Icon));
                        GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(de, 12, new Color(255, 215, 90), 1.2f);
                        FloatingTextManager.Show($"{StringTable.Xj()}{ca.Id}", StringTable.XK(), de + new Vector2(0f, -110f), new Color(255, 215, 90), false, false, null, false, false, 1.3f);
                        GameSession.GetInstance().Messages.Add($"{StringTable.Xk()}{dd.Summarize()}{StringTable.DL()}{dd.Name}{StringTable.XL()}");
                        // MessageTimes gets an entry for each message added, which keeps the two
                        // lists index-aligned.
                        GameSession.GetInstance().MessageTimes.Add(0f);
                    }
                }
                if (CountTrait(ItemTrait.Combustion) > 0 && ca.IsDisabled)
                {
                    Vector2 dh = GetPosition(ca);
                    // Uses GetTimeOffset when it is positive, otherwise 20% of critical damage,
                    // with a floor of 1. Every targetable enemy within 1000 units is hit, with no
                    // count cap.
                    long di = System.Math.Max(1L, GetTimeOffset() > 0 ? GetTimeOffset() : (long)(GetCriticalDamage() * 0.2));
                    ParticleSystem dj = GameSession.GetInstance().GetParticleSystem();
                    int dk = 0;
                    foreach (Enemy dl in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (ReferenceEquals(dl, ca) || !dl.IsAlive() || !IsTargetable(dl))
                            continue;
                        Vector2 dm = GetPosition(dl);
                        if (Vector2.Distance(dh, dm) > 1000f)
                            continue;
                        GameSession.GetInstance().ApplyDamage(dl, 3f, di);
                        // Only the first ten enemies hit get a flame jet. The damage itself is not
                        // limited.
                        if (dk++ < 10) dj?.SpawnFlameJet(dm, 5);
                    }
                    dj?.SpawnFireNova(dh, 1000f, 90);
                    dj?.SpawnShockwaveRing(dh, 1000f, Color.OrangeRed, 0.8f, 18f);
                    dj?.SpawnDivinePillar(dh, 24, Color.White, Color.OrangeRed, 480f, 45f);
                    GameSession.GetInstance().Camera2?.StartShake(5f, 0.3f);
                    FloatingTextManager.Show($"{StringTable.Xl()}{GetLevel()}", StringTable.XM(), dh + new Vector2(0f, -120f), Color.OrangeRed, false, false, null, false, false, 1.4f);
                }
                // Remove succeeds only for a marked enemy, so the mark is used up here. The six
                // projectiles then spread evenly at 60-degree steps.
                if (cc > 0 && markedIds.Remove(ca.Id))
                {
                    Vector2 @do = GetPosition(ca);
                    // Each projectile carries half the hit damage, with a floor of 1.
                    long dp = System.Math.Max(1L, (long)(cb * 0.5));
                    for (int dq = 0; dq < 6; dq++)
                    {
                        float dr = MathF.Tau * dq / 6f;
                        projectiles.Add(new ProjectileData
                        {
                            Position = @do,
                            Direction = new Vector2(MathF.Cos(dr), MathF.Sin(dr)),
                            Speed = 1300f,
                            Range = 700f,
                            Damage = dp,
                            MaxHits = 1,
                            Scale = 0.8f
                        });
                    }
                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(@do, 12, GetHeroColor(), 1f);
                }
                int cz = CountTrait(ItemTrait.ChainReaction);
                // novaDepth goes up around the DamageInArea call and is checked against 4, so
                // nested entries during that call stop after four levels. Damage is 40% of the hit
                // per stack. For example, 1000 with two stacks gives 800.
                if (cz > 0 && novaDepth < 4)
                {
                    novaDepth++;
                    Vector2 ds = GetPosition(ca);
                    long dt = System.Math.Max(1L, (long)((float)cb * 0.4f * cz));
                    ParticleSystem ew = GameSession.GetInstance().GetParticleSystem();
                    Color du = new Color(255, 150, 60);
                    ew?.SpawnShockwaveRing(ds, 200f, du, 0.45f, 12f);
                    ew?.SpawnNovaPulse(ds, 200f, du, 30, 460f, 16, 0.9f);
                    ew?.SpawnGlowingExplosionParticles(ds, 10, du, 1f);
                    DamageInArea(ds, 200f, dt, 0f, GameSession.GetInstance().Grid, 8);
                    novaDepth--;
                }
                // The damage beyond the enemy's pre-hit health chains onward as lightning.
                if (CountTrait(ItemTrait.OverkillSplash) > 0 && cb > cf)
                    TraitUtility.ChainLightning(ca, cb - cf, ElementType.None);
                if (!ca.IsAirborne)
                    GainXp(1);
                int da = CountTrait(ItemTrait.RedHarvest);
                // Each stack adds 1% of GetEndTicks, capped at 1.15e18, to BonusDamageFlat and to
                // spawn ticks. Elapsed ticks rise by the same amount but stay at or below spawn
                // ticks. Growth stops once BonusDamageFlat reaches 2^61 - 1.
                if (da > 0 && GameSession.GetInstance().HasActiveLayout() && !ca.GetIsBoss() && !ca.IsBoosted() && BonusDamageFlat < 2305843009213693951L)
                {
                    long dv = System.Math.Max(1L, (long)System.Math.Min(1.152921504606847E+18, GetEndTicks() * 0.01 * da));
                    BonusDamageFlat += dv;
                    SetSpawnTicks(GetSpawnTicks() + dv);
                    SetElapsedTicks(System.Math.Min(GetSpawnTicks(), GetElapsedTicks() + dv));
                }
                int db = CountTrait(ItemTrait.IronWill);
                if (db > 0)
                {
                    // Each successful hit adds 0.02 per stack, up to 0.6 per stack. With one stack
                    // it takes 30 hits to reach the cap. Stats are recalculated only while the
                    // bonus is still below the cap.
                    float dw = 0.6f * db;
                    if (ArmorBonus < dw)
                    {
                        ArmorBonus = System.Math.Min(dw, ArmorBonus + 0.02f * db);
                        RecalculateStats();
                    }
                }
                int dc = CountTrait(ItemTrait.BloodFrenzy);
                if (dc > 0)
                {
                    // Uses the same per-hit growth and cap as IronWill, applied to attack speed.
                    float dx = 0.6f * dc;
                    if (AttackSpeedBonus < dx)
                    {
                        AttackSpeedBonus = System.Math.Min(dx, AttackSpeedBonus + 0.02f * dc);
                        RecalculateStats();
                    }
                }
                // Imploded copies stop spawning once ten exist.
                if (OrbitTimer > 0f && !ca.IsVisibleToEnemies && !ca.IsVisible && !ca.IsBoosted() && ImplodedEnemies.Count < 10)
                    SpawnImplodedCopy(ca);
                TickAbilities();
                // sigilIndex cycles through 0 to 4 on each successful hit.
                sigilIndex = (sigilIndex + 1) % 5;
                FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.Xm()}{sigilIndex}", StringTable.XN(), Position + new Vector2(40f, -130f), new Color(255, 215, 90), false, false, null, false, false, 1f);
            }
            return cg;
        }

        /// <summary>
        /// Mirrors the trait block of ApplyHitDamage for buildings. The streak key is 2^32 plus
        /// CurrentIndex. The ratio passed to ApplyGrowth falls back to 1.0 when survivability is
        /// not positive. Unlike enemy hits, passive effects run only when TryApplyTargetEffect
        /// returns true.
        /// </summary>
        private void ApplyProjectileDamage(Building ca, long cb)
        {
            if (ca == null || !ca.HasHealth())
                return;
            if (this.Abilities.Count > 0)
            {
                TraitUtility.UpdateStreak(Balance, CountTrait(ItemTrait.Momentum), 4294967296L + ca.CurrentIndex);
                int cc = CountTrait(ItemTrait.FirstStrike);
                int cd = CountTrait(ItemTrait.Execute);
                int ce = CountTrait(ItemTrait.Bully);
                if (cc > 0 || cd > 0 || ce > 0)
                    cb = TraitUtility.ApplyGrowth(cb, cc, cd, ce, GetSeedBase(), ref ca.SeenTicks, ca.ComputeSurvivability() > 0 ? (double)ca.MaxHealth() / (double)ca.ComputeSurvivability() : 1.0);
            }
            if (GameSession.GetInstance().TryApplyTargetEffect(ca, cb))
                ProcessPassiveEffects(cb);
        }

        /// <summary>
        /// Returns false with no changes while the caster is dead or a release is pending.
        /// Otherwise it reports whether the bank was below the cap cb, and if so adds ca without
        /// going past cb. For example, bank 80, ca 50 and cb 100 give 100 and true. The timer is
        /// raised to at least 1.5 in both cases.
        /// </summary>
        public bool TryConsumeBarrier(long ca, long cb)
        {
            if (IsDead2() || HasPendingRelease)
                return false;
            bool cc = DivineBank < cb;
            if (cc)
                DivineBank = System.Math.Min((long)(cb), DivineBank + (long)(ca));
            DivineTimer = System.Math.Max(DivineTimer, 1.5f);
            return cc;
        }

        /// <summary>
        /// A dead caster or a non-positive amount is ignored. When cc is set and ca is non-null,
        /// the hit grants XP and ticks abilities without queuing. Otherwise, with MonsterEdge, the
        /// enemy is queued once, since Contains filters duplicates.
        /// </summary>
        public void QueueHitTarget(Enemy ca, long cb, bool cc)
        {
            if (IsDead2() || cb <= 0)
                return;
            ProcessPassiveEffects(cb);
            if (cc && ca != null)
            {
                if (!ca.IsAirborne)
                    GainXp(1);
                TickAbilities();
                return;
            }
            if (ca != null && CountTrait(ItemTrait.MonsterEdge) > 0 && !enemies.Contains(ca))
                enemies.Add(ca);
        }

        /// <summary>
        /// The list is cleared even when the caster is dead or no layout is active, so those queued
        /// targets are dropped without effect. Each live target adds one chain step, then takes
        /// every untagged ability that has an element at 0.5 scale, stopping as soon as it dies.
        /// </summary>
        void ProcessPendingTargets()
        {
            if (enemies.Count == 0)
                return;
            if (!IsDead2() && GameSession.GetInstance().HasActiveLayout())
            {
                for (int ca = 0; ca < enemies.Count; ca++)
                {
                    Enemy cb = enemies[ca];
                    if (cb != null && cb.IsAlive())
                    {
                        ChainStepCount++;
                        foreach (Items.ItemDefinition cd in Abilities)
                        {
                            if (cd != null && !cd.HasTags && cd.Element != ElementType.None)
                            {
                                ApplyElement(cd, cb, 0.5f);
                                if (!cb.IsAlive())
                                    break;
                            }
                        }
                    }
                }
            }
            enemies.Clear();
        }

        /// <summary>
        /// Turns a dealt amount into sustain and building effects. Each block checks its own
        /// condition and runs independently.
        /// </summary>
        private void ProcessPassiveEffects(long ca)
        {
            if (IsDead2())
                return;
            int cb = CountTrait(ItemTrait.VampiricEdge);
            // VampiricEdge absorbs 10% per stack, only while elapsed ticks are at most 30% of
            // spawn ticks. For example, 1000 damage with two stacks absorbs 200.
            if (cb > 0 && GetSpawnTicks() > 0 && GetElapsedTicks() <= (long)(GetSpawnTicks() * 0.3f))
                AbsorbDamage(System.Math.Max(1L, (long)((double)ca * 0.01 * 10.0 * cb)));
            // Leech adds 25% of the damage times its multiplier to elapsed ticks, clamped to spawn
            // ticks.
            if (IsStatUnlocked(Direction.Leech))
                SetElapsedTicks(System.Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs(System.Math.Max(1L, (long)((float)ca * 0.25f * GetStatMultiplier(Direction.Leech))))));
            if (GetHeroClass() == HeroClass.Warrior)
            {
                // Warriors recover 8% of the damage, or 24% while BuffTimer runs.
                float cc = BuffTimer > 0f ? 0.24f : 0.08f;
                SetElapsedTicks(System.Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs(System.Math.Max(1L, (long)((float)ca * cc)))));
            }
            if (PulseCount > 0)
                AbsorbDamage(System.Math.Max(1L, (long)(ca * 0.03 * PulseCount)));
            if (drainBonus > 0f)
                AbsorbDamage(System.Math.Max(1L, (long)(ca * 0.05)));
            // The heal aura passes 10% of the damage to own-group ordinary buildings within 600
            // units, and positive results become pending gold. The tile size defaults to 300
            // without a grid.
            if (healAuraLevel > 0f)
            {
                long cd = System.Math.Max(1L, (long)(ca * 0.1));
                int ce = GameSession.GetInstance().Grid?.GetTileSize() ?? 300;
                foreach (Building cg in GameSession.GetInstance().BuildingsByCell.Values)
                {
                    if (cg == null || !cg.HasHealth() || cg.Group != (int)GetLevel() || !IsOrdinaryBuilding(cg))
                        continue;
                    // Distances are measured from Position offset by half a tile on each axis.
                    Vector2 ch = cg.Position + new Vector2(ce / 2f, ce / 2f);
                    if (Vector2.Distance(Position, ch) > 600f)
                        continue;
                    long ci = cg.ApplyIncomingDamage(cd);
                    if (ci <= 0) continue;
                    GameSession.GetInstance().ActiveDialog?.AddPendingGold(cg.TilePoint(), ci);
                    if (healBoltCooldown <= 0f)
                        GameSession.GetInstance().GetParticleSystem()?.SpawnHealingBoltParticles(Position, ch, 6, new Color(140, 255, 170));
                }
                // The cooldown resets only after the loop, so every building reached in the same
                // pass gets a bolt.
                if (healBoltCooldown <= 0f) healBoltCooldown = BetaFactor;
            }
            // Mending reaches any non-negative-group building within 450 units. It has no floor of
            // 1, so small amounts can round to 0 and be skipped.
            if (IsStatUnlocked(Direction.Mending))
            {
                int cj = GameSession.GetInstance().Grid?.GetTileSize() ?? 300;
                bool ck = false;
                foreach (Building cl in GameSession.GetInstance().BuildingsByCell.Values)
                {
                    if (cl == null || !cl.HasHealth() || cl.Group < 0)
                        continue;
                    Vector2 cm = cl.Position + new Vector2(cj / 2f, cj / 2f);
                    if (Vector2.Distance(Position, cm) > 450f)
                        continue;
                    long cn = cl.ApplyIncomingDamage((long)((float)ca * GetStatMultiplier(Direction.Mending)));
                    if (cn <= 0) continue;
                    ck = true;
                    GameSession.GetInstance().ActiveDialog?.AddPendingGold(cl.TilePoint(), cn);
                }
                // The 0.35-second InvulnTimer starts only when some building returned a positive
                // amount and the timer had already run out.
                if (ck && InvulnTimer <= 0f)
                {
                    InvulnTimer = 0.35f;
                    GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(Position, 8, new Color(255, 230, 130), 1.2f, 1f);
                }
            }
        }

        /// <summary>
        /// Runs once for each successful hit, from ApplyHitDamage and QueueHitTarget. Every block
        /// checks its own condition.
        /// </summary>
        private void TickAbilities()
        {
            if (IsDead2())
                return;
            if (focusCharge > 0f)
            {
                // focusCharge grows by 1 per hit, capped at RingWidth.
                focusCharge = System.Math.Min((float)RingWidth, focusCharge + 1f);
                focusStacks++;
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 5, EmberColor, 0.9f);
                FloatingTextManager.Show($"{StringTable.Xn()}{GetLevel()}", StringTable.XO(), Position + new Vector2(30f, -160f), EmberColor, false, false, null, false, false, 1f);
            }
            if (ChainCount > 0 && EchoActive && buffTimers.Count > 0)
            {
                // Timers are updated from a snapshot of the keys, so buffTimers is written only
                // outside its own enumeration. Each timer drops by ChainCount, with a floor of 0.
                expiredStatuses.Clear();
                foreach (string ce in buffTimers.Keys)
                    expiredStatuses.Add(ce);
                foreach (string cg in expiredStatuses)
                    buffTimers[cg] = System.Math.Max(0f, buffTimers[cg] - 1f * (float)ChainCount);
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 6, new Color(180, 120, 255), 0.8f);
            }
            // SpiralAuraShown makes this visual play only once.
            if (!SpiralAuraShown && CountTrait(ItemTrait.MoonlitWard) > 0)
            {
                SpiralAuraShown = true;
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 5, AuraColor, 0.8f);
            }
            int ca = CountTrait(ItemTrait.HeartOfTheSpire);
            // The && short-circuit advances pulseCounter only while the trait is held. On every
            // tenth hit, the bank gains 3% of spawn ticks per stack and the timer is raised to at
            // least 12.
            if (ca > 0 && ++pulseCounter >= 10)
            {
                pulseCounter = 0;
                DivineBank += System.Math.Max(1L, (long)((float)GetSpawnTicks() * 0.03f * ca));
                DivineTimer = System.Math.Max(DivineTimer, 12f);
                GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(Position, 320f, new Color(255, 200, 90), 0.5f, 10f);
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 12, new Color(255, 200, 90), 1.2f);
                FloatingTextManager.Show($"{StringTable.Xo()}{GetLevel()}", StringTable.XP(), Position + new Vector2(0f, -170f), new Color(255, 200, 90), false, false, null, false, false, 1f);
            }
            int cb = CountTrait(ItemTrait.BulletTime);
            // Fires on every 25th counted hit. It raises StunTimer to at least 1 second per stack
            // and zeroes bulwarkTimer.
            if (cb > 0 && ++implosionCounter >= 25)
            {
                implosionCounter = 0;
                StunTimer = System.Math.Max(StunTimer, 1f * cb);
                bulwarkTimer = 0f;
                GameSession.GetInstance().GetParticleSystem()?.SpawnImplosion(Position, 320f, 26, new Color(170, 255, 230));
                GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(Position, 300f, new Color(170, 255, 230), 0.5f, 10f);
                FloatingTextManager.Show($"{StringTable.Xa()}{GetLevel()}", StringTable.Xp(), Position + new Vector2(0f, -170f), new Color(170, 255, 230), false, false, null, false, false, 1.3f);
            }
            if (HasRampage)
            {
                // Stacks cap at 20 and every hit refreshes the 4-second timer. The burst plays
                // only while OverchargeTriggered is false.
                OverchargeStacks = System.Math.Min(20, OverchargeStacks + 1);
                OverchargeTimer = 4f;
                if (OverchargeStacks >= 20 && !OverchargeTriggered)
                {
                    OverchargeTriggered = true;
                    GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(Position, 500f, new Color(255, 70, 50), 0.7f, 14f);
                    GameSession.GetInstance().GetParticleSystem()?.SpawnNovaPulse(Position, 500f, new Color(255, 70, 50), 60, 480f, 30, 1f);
                    FloatingTextManager.Show($"{StringTable.vH()}{GetLevel()}", StringTable.XQ(), Position + new Vector2(0f, -190f), new Color(255, 70, 50), false, false, null, false, false, 1.8f);
                }
            }
            if (IsStatUnlocked(Direction.Bloodlust))
            {
                // This gain has no floor of 1, so it can be 0. ComboCount caps at 25 and its timer
                // resets to 6.
                SetElapsedTicks(System.Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs((long)((float)GetSpawnTicks() * 0.05f * GetStatMultiplier(Direction.Bloodlust)))));
                ComboCount = System.Math.Min(ComboCount + 1, 25);
                ComboTimer = 6f;
            }
            if (IsStatUnlocked(Direction.Fortify))
            {
                // StackCount caps at 3 and its timer resets to 3 seconds.
                StackCount = System.Math.Min(3, StackCount + 1);
                StackTimer = 3f;
                GameSession.GetInstance().GetParticleSystem()?.SpawnUpwardParticles(Position, 6, new Color(180, 240, 220), 1f, 1f);
            }
            if (IsStatUnlocked(Direction.Renewal))
            {
                float co = GetStatMultiplier(Direction.Renewal);
                // Renewal restores 3% of spawn ticks times its multiplier and cuts the named
                // upgrade's remaining cooldown by 20% of its Cooldown. For example, a 10-second
                // cooldown with multiplier 1 loses 2 seconds, never below 0.
                SetElapsedTicks(System.Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs(System.Math.Max(1L, (long)((float)GetSpawnTicks() * 0.03f * co)))));
                Upgrade cp = UpgradeCatalog.FindByName(StringTable.an());
                if (cp != null && buffTimers.TryGetValue(cp.Name, out var cq) && cq > 0f)
                    buffTimers[cp.Name] = System.Math.Max(0f, cq - (float)cp.Cooldown * 0.2f * co);
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 6, AuraTint, 0.8f);
            }
            GameSession.GetInstance().HighlightNearby();
        }
    }
}
