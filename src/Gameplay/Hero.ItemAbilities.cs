/*
 * Runs the active effect of an item for the hero. It first gathers the item, the hero, the map,
 * the particle system and the aimed point into one TargetContext, shows the item's g() name as
 * floating text and plays a sound. It then compares that name with a long series of localized
 * strings. The first match runs its branch and returns, so at most one branch acts per call. Each
 * branch either acts at once through ApplyDamage, ApplyHealing, MoveEntity and particle calls, or
 * queues work in DelayedActions and the hero's pulse, orb, totem and streak lists, or only sets
 * hero timer fields that this method never reads back. With no target, an empty name, or no
 * matching string, a generic area hit at the aimed point runs instead.
 */
using System;
using System.Collections.Generic;
using Boss;
using f;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// target decides whether any named branch can run: when it is null, control skips straight
        /// to the generic hit at the end. targetPoint is stored in the context as kca and is where
        /// aimed branches act. range is the base reach that many branches pass to FindTargetsNear,
        /// sometimes widened by a fixed amount. map is only stored in the context, and later
        /// branches read it through context.kbz.
        /// </summary>
        private void UseItemAbility(Item item, Creature target, Vector2 targetPoint, float range, DungeonMap map)
        {
            // One context object is shared by every branch. Helper objects such as PullEffect,
            // TimeHolder and StrikeHolder keep a reference to it, so work queued for later can
            // still reach the item, the map and the aimed point after this method returns.
            TargetContext context = new TargetContext();
            context.kbw = item;
            context.kbx = this;
            context.kbz = map;
            context.kca = targetPoint;
            context.kby = MainGame.Instance().Particles();
            // The tint comes from the item, using its own g() value as the argument. It colours
            // the announcement text and is reused by the generic hit at the end.
            Color tint = context.kbw.B(context.kbw.g());
            // The announcement and the Animator call only happen when g() is non-empty. An item
            // with an empty name still plays the sound and still falls through to the generic hit.
            if (!string.IsNullOrEmpty(context.kbw.g()))
            {
                // The text key is a localized prefix joined with the hero's level. The text is
                // placed 150 units above the hero.
                FloatingText.A($"{Localization.LocalizedText.Yv()}{GetLevel()}", context.kbw.g(), Position + new Vector2(0f, -150f), tint, false, false, null, false, false, 1f, false, 0f);
                MainGame.Instance().Animator?.A(context.kbw.g(), tint);
            }
            // Hud may be null, and so may the sound it returns. Both cases silently skip playback
            // instead of throwing.
            SoundEffect sound = MainGame.Instance().Hud?.k();
            if (sound != null)
            {
                // The sound plays at volume 0.9 from the hero's position, with the camera value
                // and 5000 passed as the listening reference and distance.
                SoundPlayer.A(sound, 0.9f, Position, MainGame.Instance().Camera.A(), 5000f);
            }
            // Every branch below ends in return, so the order of the comparisons matters. If two
            // localized strings were ever equal, the earlier branch would always win and the later
            // one would never run.
            if (target != null && !string.IsNullOrEmpty(context.kbw.g()))
            {
                string abilityName = context.kbw.g();
                if (abilityName == Localization.LocalizedText.e())
                {
                    // When IsWorldReady() is true the radius is pinned to DefaultRange. Otherwise
                    // the larger of DefaultRange and range is used, so the nova never gets smaller
                    // than DefaultRange.
                    float novaRadius = MainGame.Instance().IsWorldReady() ? DefaultRange : Math.Max(DefaultRange, range);
                    long novaDamage = context.A(3f);
                    List<Creature> burned = FindTargetsNear(Position, novaRadius);
                    // Spark count per enemy shrinks as more enemies are hit, which keeps the total
                    // particle count roughly bounded. With 0 or 1 enemies it is 48, clamped to 8.
                    // With 10 enemies it is 4. With 30 enemies it is 1, raised to the floor of 2.
                    int sparkCount = Math.Clamp(48 / Math.Max(1, burned.Count), 2, 8);
                    foreach (Creature enemy in burned)
                    {
                        ApplyDamage(enemy, novaDamage);
                        context.kby?.SpawnUpwardParticles(GetAnchorPosition(enemy), sparkCount, Color.OrangeRed, 0.4f, 1f);
                    }
                    context.kby?.SpawnFireNova(Position, novaRadius, 90);
                    context.kby?.SpawnFlameJet(Position, 22);
                    // The burst and its queued hits use the same radius as the damage pass, so the
                    // visual ring matches the area that was actually hit.
                    SpawnBurstAndQueueHits(Position, novaRadius, Color.OrangeRed);
                    return;
                }
                if (abilityName == Localization.LocalizedText.F())
                {
                    // Unlike the nova, range here is used as given when the world is not ready. It
                    // can therefore be smaller than DefaultRange.
                    float frostRadius = MainGame.Instance().IsWorldReady() ? DefaultRange : range;
                    long frostDamage = context.A(2f);
                    foreach (Creature enemy in FindTargetsNear(Position, frostRadius))
                    {
                        ApplyDamage(enemy, frostDamage);
                        // Only enemies that survived the damage are passed to MoveEntity. Dead
                        // ones are not moved.
                        if (enemy.HasHealth())
                        {
                            MainGame.Instance().MoveEntity(enemy, 0.4f, 4f);
                        }
                    }
                    Color frostColor = new Color(150, 225, 255);
                    // The snowflake burst is drawn at 80% of the frost radius, so it stays inside
                    // the outer ring spawned on the burst line below.
                    context.kby?.SpawnSnowflakeBurst(Position, frostRadius * 0.8f, frostColor, 6);
                    context.kby?.SpawnFrostShards(Position, 24, Color.LightCyan);
                    SpawnBurstAndQueueHits(Position, frostRadius, frostColor);
                    return;
                }
                if (abilityName == Localization.LocalizedText.f())
                {
                    // blessing carries the context and the colour. This lets the delegate
                    // blessing.A, queued further down, reach them after this method has returned.
                    PullEffect blessing = new PullEffect();
                    blessing.kcc = context;
                    blessing.kcb = new Color(140, 255, 170);
                    long healAmount = blessing.kcc.A(2f);
                    // The same amount goes both to the target through ApplyDamage and to the hero
                    // through ApplyHealing.
                    ApplyDamage(target, healAmount);
                    ApplyHealing(healAmount);
                    // When the map is null, 300 is used as the cell size. It only serves to find
                    // each cell's centre from its myf corner.
                    int cellSize = blessing.kcc.kbz?.TileSize() ?? 300;
                    foreach (GameContext cell in MainGame.Instance().Cells.Values)
                    {
                        // Null cells are skipped, as are cells whose W() is false or whose mxu is
                        // negative.
                        if (cell != null && cell.W() && cell.mxu >= 0)
                        {
                            Vector2 cellCenter = cell.myf + new Vector2(cellSize / 2f, cellSize / 2f);
                            // The negated comparison includes cells at exactly 450 units. For
                            // example, with a cell size of 300 and myf at (1000, 1000), the centre
                            // is (1150, 1150).
                            if (!(Vector2.Distance(Position, cellCenter) > 450f))
                            {
                                long healed = cell.G(healAmount);
                                // G's return value decides everything after this. The bolt, the
                                // upward particles and the ActiveBattle report only happen when it
                                // is positive, and the report receives that returned amount rather
                                // than healAmount.
                                if (healed > 0L)
                                {
                                    blessing.kcc.kby?.SpawnHealingBoltParticles(Position, cellCenter, 14, blessing.kcb);
                                    blessing.kcc.kby?.SpawnUpwardParticles(cellCenter, 6, Color.LightGreen, 0.7f, 1f);
                                    MainGame.Instance().ActiveBattle?.a(cell.a(), healed);
                                }
                            }
                        }
                    }
                    // Pillar, explosion and floating text are placed at the aimed point, not at
                    // the hero. The following bolt runs from the aimed point back to the hero.
                    blessing.kcc.kby?.SpawnDivinePillar(blessing.kcc.kca, 60, Color.White, Color.Gold, 550f, 44f);
                    blessing.kcc.kby?.SpawnExplosionParticles(blessing.kcc.kca, 12, Color.White, 1f);
                    FloatingText.A($"{Localization.LocalizedText.yl()}{GetLevel()}", Localization.LocalizedText.yM(), blessing.kcc.kca, Color.White, false, false, null, false, false, 1f, false, 0f);
                    blessing.kcc.kby?.SpawnHealingBoltParticles(blessing.kcc.kca, Position, 30, blessing.kcb);
                    blessing.kcc.kby?.SpawnDivinePillar(Position, 34, Color.White, blessing.kcb, 520f, 55f);
                    blessing.kcc.kby?.SpawnGlowingSpiralParticles(Position, 18, blessing.kcb, 1.5f);
                    blessing.kcc.kby?.SpawnGlowingUpwardParticles(Position, 16, new Color(255, 240, 170), 1.8f);
                    SpawnRadialBurst(Position, 220f, blessing.kcb);
                    // blessing.A is queued with A set to 0.18, in the same way the meteor branch
                    // later queues its calls with a delay in A.
                    DelayedActions.Add(new DelayedAction
                    {
                        A = 0.18f,
                        jyd = new Action(blessing.A)
                    });
                    // The character '+' and healAmount are passed separately here, unlike the
                    // title/detail text overload used elsewhere.
                    FloatingText.A($"{Localization.LocalizedText.ym()}{GetLevel()}", '+', healAmount, Position + new Vector2(0f, -110f), blessing.kcb, false, false, null, false, false, 1f, false);
                    return;
                }
                if (abilityName == Localization.LocalizedText.G())
                {
                    // The search starts from the given target. Because the comparison is strict,
                    // the target is kept on ties, and among enemies with equal highest health the
                    // first one in the list wins.
                    Creature strongest = target;
                    foreach (Creature enemy in FindTargetsNear(Position, range))
                    {
                        if (enemy.GetHealth() > strongest.GetHealth())
                        {
                            strongest = enemy;
                        }
                    }
                    // The strike point is read before damage is applied, so the effects are placed
                    // where the creature stood when it was hit.
                    Vector2 strikePoint = GetAnchorPosition(strongest);
                    ApplyDamage(strongest, context.A(4f));
                    context.kby?.SpawnExplosionParticles(Position, 6, Color.White, 0.4f);
                    context.kby?.SpawnTracerLine(Position, strikePoint, Color.YellowGreen, 24);
                    context.kby?.SpawnExplosionParticles(strikePoint, 14, Color.YellowGreen, 1.1f);
                    FloatingText.A($"{Localization.LocalizedText.yl()}{GetLevel()}", Localization.LocalizedText.yN(), strikePoint, Color.YellowGreen, false, false, null, false, false, 1f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.g())
                {
                    List<Creature> candidates = FindTargetsNear(Position, range);
                    // With no candidates in range, the passed target is used. This is never null
                    // here, because the branch is only reached when target is non-null.
                    Creature victim = candidates.Count > 0 ? candidates[MainGame.Instance().Rng.Next(candidates.Count)] : target;
                    Vector2 victimPosition = GetAnchorPosition(victim);
                    ApplyDamage(victim, context.A(2f));
                    if (victim.HasHealth())
                    {
                        // MoveEntity is called only on a survivor. The cage and shards below are
                        // still spawned at the stored position even when the victim died.
                        MainGame.Instance().MoveEntity(victim, 0.01f, 1.5f);
                    }
                    context.kby?.SpawnCrystalCage(victimPosition, 1.5f, Color.Cyan, 8, 90f, RingRadius);
                    context.kby?.SpawnFrostShards(victimPosition, 14, Color.Cyan);
                    return;
                }
                if (abilityName == Localization.LocalizedText.H())
                {
                    long blastDamage = context.A(2.5f);
                    // This branch reaches 600 units beyond range, and the burst on the line below
                    // uses the same widened radius.
                    foreach (Creature enemy in FindTargetsNear(Position, range + 600f))
                    {
                        ApplyDamage(enemy, blastDamage);
                    }
                    // The bonus is the larger of a stage-based floor and 5% of max health. At
                    // stage 10 the floor is 40. With 2000 max health, 5% is 100, so 100 is added.
                    long bonus = Math.Max((long)(20 + MainGame.Instance().currentStage * 2), (long)(GetMaxHealth() * 0.05));
                    BonusAccumulator += bonus;
                    // Math.Max only extends DrainTimer to at least 10 seconds. A longer timer that
                    // is already running is never cut short.
                    DrainTimer = Math.Max(DrainTimer, 10f);
                    SpawnBurstAndQueueHits(Position, range + 600f, new Color(255, 200, 90));
                    SpawnBossAura(new Color(255, 200, 90));
                    return;
                }
                if (abilityName == Localization.LocalizedText.h())
                {
                    long drainDamage = context.A(2f);
                    long totalDrained = 0L;
                    foreach (Creature enemy in FindTargetsNear(Position, range + 600f))
                    {
                        ApplyDamage(enemy, drainDamage);
                        // The total counts the nominal drainDamage once per enemy, not what
                        // ApplyDamage actually removed. With 5 enemies and 40 per hit the total is
                        // 200, and 10% of that, 20, is healed.
                        totalDrained += drainDamage;
                    }
                    // With no enemies in reach the total is 0, and Math.Max still heals 1.
                    ApplyHealing(Math.Max(1L, (long)(totalDrained * 0.1)));
                    Color bloodColor = new Color(220, 40, 60);
                    SpawnBurstAndQueueHits(Position, range + 600f, bloodColor);
                    context.kby?.SpawnImplosion(Position, 260f, 28, bloodColor);
                    return;
                }
                if (abilityName == Localization.LocalizedText.I())
                {
                    long purgeDamage = context.A(3f);
                    foreach (Creature enemy in FindTargetsNear(Position, range))
                    {
                        ApplyDamage(enemy, purgeDamage);
                        if (enemy.HasHealth())
                        {
                            MainGame.Instance().MoveEntity(enemy, 0.01f, 3f);
                        }
                    }
                    // Keys are first copied into the reusable expiredKeys list. The loop below
                    // then writes to statusTimers while walking that separate list, not the
                    // dictionary's own key collection.
                    expiredKeys.Clear();
                    foreach (string key in statusTimers.Keys)
                    {
                        expiredKeys.Add(key);
                    }
                    foreach (string key in expiredKeys)
                    {
                        // A key is zeroed when FindUnitByName returns null or the unit's jet is
                        // not true. Only timers whose unit has jet equal to true keep their value.
                        if (UnitRoster.FindUnitByName(key)?.jet != true)
                        {
                            statusTimers[key] = 0f;
                        }
                    }
                    Color purgeColor = new Color(180, 120, 255);
                    // The implosion is drawn at 80% of range, while the burst uses the full range.
                    context.kby?.SpawnImplosion(Position, range * 0.8f, 40, purgeColor);
                    SpawnBurstAndQueueHits(Position, range, purgeColor);
                    return;
                }
                if (abilityName == Localization.LocalizedText.i())
                {
                    Color arcColor = new Color(140, 210, 255);
                    Vector2 arcFrom = Position;
                    Creature current = target;
                    // Ids collected here stop the chain from returning to a creature it already
                    // struck.
                    HashSet<int> struck = new HashSet<int>();
                    // The multiplier goes up by 0.25 after each hit, so seven hits use 1, 1.25,
                    // 1.5, 1.75, 2, 2.25 and 2.5.
                    float multiplier = 1f;
                    // The chain is capped at 7 hits, and it also stops as soon as no next creature
                    // is found.
                    for (int jump = 0; jump < 7 && current != null; jump++)
                    {
                        Vector2 arcTo = GetAnchorPosition(current);
                        // Only the first arc is drawn at width 2. Every later jump uses 1.5.
                        context.kby?.SpawnLightningArc(arcFrom, arcTo, arcColor, jump == 0 ? 2f : 1.5f);
                        context.kby?.SpawnShockedStatic(arcTo);
                        ApplyDamage(current, context.A(multiplier));
                        // Each surviving creature has an independent 15% chance to be moved.
                        if (current.HasHealth() && MainGame.Instance().Rng.NextDouble() < 0.15)
                        {
                            MainGame.Instance().MoveEntity(current, 0.01f, 0.8f);
                        }
                        // Struck creatures are recorded by their Id() value, and candidates
                        // with a recorded value are skipped. Each jump goes to the nearest such
                        // candidate within 300 of the last hit. The chain ends early when none
                        // qualifies.
                        struck.Add(current.Id());
                        multiplier += 0.25f;
                        arcFrom = arcTo;
                        Creature next = null;
                        float bestDistance = 300f;
                        // Candidates come from every unit in GetUnitsById, not from
                        // FindTargetsNear. Range therefore does not limit the jumps; only the
                        // 300-unit cap and the checks below do.
                        foreach (Creature candidate in GetUnitsById().Values)
                        {
                            if (candidate.HasHealth() && IsValidTarget(candidate) && !struck.Contains(candidate.Id()))
                            {
                                float distance = Vector2.Distance(arcFrom, GetAnchorPosition(candidate));
                                // The comparison is strict, so a candidate at exactly 300 units is
                                // never chosen, and on equal distance the earlier unit in the
                                // dictionary is kept.
                                if (distance < bestDistance)
                                {
                                    bestDistance = distance;
                                    next = candidate;
                                }
                            }
                        }
                        current = next;
                    }
                    return;
                }
                if (abilityName == Localization.LocalizedText.Yw())
                {
                    // meteorShower holds the context and one shared value from context.A(2f).
                    // Every queued fall reads them through its kcf reference.
                    TimeHolder meteorShower = new TimeHolder();
                    meteorShower.kcd = context;
                    Random rng = MainGame.Instance().Rng;
                    List<Creature> enemies = FindTargetsNear(Position, range);
                    meteorShower.A = meteorShower.kcd.A(2f);
                    for (int i = 0; i < 8; i++)
                    {
                        MeteorFallEffect fall = new MeteorFallEffect();
                        fall.kcf = meteorShower;
                        // Each impact position is fixed now as a Vector2 value, so enemies that
                        // move later are not followed. Picks are random with repeats allowed. With
                        // no enemies, points fall within 250 units of the aimed point on each
                        // axis.
                        fall.kce = enemies.Count > 0 ? GetAnchorPosition(enemies[rng.Next(enemies.Count)]) : fall.kcf.kcd.kca + new Vector2((float)(rng.NextDouble() - 0.5) * 500f, (float)(rng.NextDouble() - 0.5) * 500f);
                        // Falls start 0.25 s apart, from 0 to 1.75 s. Each fall's second call,
                        // fall.a, comes 0.4 s after its first, from 0.4 to 2.15 s.
                        float delay = i * 0.25f;
                        DelayedActions.Add(new DelayedAction
                        {
                            A = delay,
                            jyd = new Action(fall.A)
                        });
                        DelayedActions.Add(new DelayedAction
                        {
                            A = delay + 0.4f,
                            jyd = new Action(fall.a)
                        });
                    }
                    FloatingText.A($"{Localization.LocalizedText.yn()}{GetLevel()}", Localization.LocalizedText.yO(), Position + new Vector2(0f, -190f), Color.OrangeRed, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yC())
                {
                    // This branch only arms fields on the hero. SpinDamage is computed now, so
                    // later uses of it do not depend on this context.
                    SpinTimer = 1.5f;
                    SpinAngle = 0f;
                    ChargeTimer = 0f;
                    // HitEnemyIds is cleared so that no ids from an earlier spin carry over into
                    // this one.
                    HitEnemyIds.Clear();
                    SpinDamage = context.A(3f);
                    Color spinColor = new Color(255, 120, 200);
                    context.kby?.SpawnShockwaveRing(Position, 400f, spinColor, 0.5f, 12f);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 20, spinColor, 1.6f);
                    FloatingText.A($"{Localization.LocalizedText.yo()}{GetLevel()}", Localization.LocalizedText.yP(), Position + new Vector2(0f, -190f), spinColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.YZ())
                {
                    StrikeHolder volley = new StrikeHolder();
                    volley.kch = context;
                    List<Creature> enemies = FindTargetsNear(Position, range);
                    // The list is ordered with the comparison volley.kch.A before the first ten
                    // are taken. That ordering decides which enemies receive strikes when more
                    // than ten are in range.
                    enemies.Sort(new Comparison<Creature>(volley.kch.A));
                    volley.kcg = new Color(255, 150, 60);
                    // Both values are computed once and kept on volley, so every queued strike
                    // shares them.
                    volley.A = volley.kch.A(1.5f);
                    volley.a = volley.kch.A(0.75f);
                    // With no enemies, strikeCount is 0, and only the floating text appears.
                    int strikeCount = Math.Min(10, enemies.Count);
                    for (int i = 0; i < strikeCount; i++)
                    {
                        StrikeEffect strike = new StrikeEffect();
                        strike.kcj = volley;
                        strike.kci = enemies[i];
                        strike.kcj.kch.kby?.SpawnGlowingSpiralParticles(GetAnchorPosition(strike.kci), 6, strike.kcj.kcg, 0.9f);
                        // Strikes are staggered 0.1 s apart starting at 0.3 s, so ten strikes land
                        // from 0.3 to 1.2 s. The spiral particles, by contrast, appear on each
                        // enemy at once.
                        DelayedActions.Add(new DelayedAction
                        {
                            A = 0.3f + i * 0.1f,
                            jyd = new Action(strike.A)
                        });
                    }
                    FloatingText.A($"{Localization.LocalizedText.yp()}{GetLevel()}", Localization.LocalizedText.yQ(), Position + new Vector2(0f, -190f), volley.kcg, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yf())
                {
                    Color snowColor = new Color(150, 225, 255);
                    int caged = 0;
                    // The reach is a fixed 800 units, independent of range. Every enemy in it is
                    // passed to MoveEntity.
                    foreach (Creature enemy in FindTargetsNear(Position, 800f))
                    {
                        MainGame.Instance().MoveEntity(enemy, 0.01f, 2.5f);
                        // The post-increment lets the first 12 enemies (counts 0 through 11) get a
                        // cage. Later enemies are still moved but get no cage.
                        if (caged++ < 12)
                        {
                            context.kby?.SpawnCrystalCage(GetAnchorPosition(enemy), 2.5f, snowColor, 8, 90f, RingRadius);
                        }
                    }
                    // SnowCenter, SnowTimer and SnowInterval are only set here, so the effect
                    // stays where the hero stood at cast time even if the hero moves.
                    SnowCenter = Position;
                    SnowTimer = 6.5f;
                    SnowInterval = 0f;
                    context.kby?.SpawnSnowflakeBurst(Position, 800f, snowColor, 6);
                    context.kby?.SpawnFrostShards(Position, 30, Color.LightCyan);
                    SpawnBurstAndQueueHits(Position, 800f, snowColor);
                    FloatingText.A($"{Localization.LocalizedText.yq()}{GetLevel()}", Localization.LocalizedText.yR(), Position + new Vector2(0f, -190f), snowColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yc())
                {
                    Color wellColor = new Color(170, 90, 255);
                    // This branch is centred on the aimed point, not on the hero. The damage is
                    // fixed now in ImplodeDamage.
                    ImplodeCenter = context.kca;
                    ImplodeTimer = 2f;
                    ImplodeInterval = 0f;
                    ImplodeDamage = context.A(3f);
                    context.kby?.SpawnImplosion(context.kca, 900f, 50, wellColor);
                    context.kby?.SpawnGlowingSpiralParticles(context.kca, 16, wellColor, 1.6f);
                    context.kby?.SpawnShockwaveRing(context.kca, 300f, wellColor, 0.5f, 8f);
                    FloatingText.A($"{Localization.LocalizedText.YS()}{GetLevel()}", Localization.LocalizedText.yr(), context.kca + new Vector2(0f, -120f), wellColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yh())
                {
                    Color shockColor = new Color(255, 235, 150);
                    // The shockwave centre is captured now, so later pulses stay at the cast
                    // position.
                    ShockCenter = Position;
                    ShockwaveTimer = 6f;
                    ShockwaveInterval = 0f;
                    context.kby?.SpawnDivinePillar(Position, 60, Color.White, shockColor, 640f, 80f);
                    SpawnBurstAndQueueHits(Position, 700f, shockColor);
                    FloatingText.A($"{Localization.LocalizedText.XR()}{GetLevel()}", Localization.LocalizedText.yS(), Position + new Vector2(0f, -190f), shockColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yD())
                {
                    Color toxinColor = new Color(120, 220, 90);
                    // The result of context.A(0.3f) is divided by 3 and truncated, with a floor of
                    // 1. For example, 100 gives 33, and anything up to 5 gives 1.
                    long poisonDamage = Math.Max(1L, (long)(context.A(0.3f) / 3f));
                    long splashDamage = context.A(0.35f);
                    List<Creature> enemies = FindTargetsNear(Position, range);
                    int caged = 0;
                    foreach (Creature enemy in enemies)
                    {
                        Vector2 enemyPosition = GetAnchorPosition(enemy);
                        MainGame.Instance().MoveEntity(enemy, 0.01f, 1.5f);
                        MainGame.Instance().ApplyHealing(enemy, 3f, poisonDamage);
                        if (caged++ < 12)
                        {
                            context.kby?.SpawnCrystalCage(enemyPosition, 1.5f, toxinColor, 8, 85f, 120f);
                        }
                        int splashed = 0;
                        // Splash hits up to 4 other living enemies within 200 units of this one,
                        // counted in list order. An enemy near several others can take splash more
                        // than once in one cast.
                        foreach (Creature other in enemies)
                        {
                            if (!ReferenceEquals(other, enemy) && other.HasHealth() && !(Vector2.Distance(enemyPosition, GetAnchorPosition(other)) > 200f))
                            {
                                ApplyDamage(other, splashDamage);
                                if (++splashed >= 4)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // The implosion and the burst use the smaller of range and DefaultRange, even
                    // though enemies were gathered using range.
                    context.kby?.SpawnImplosion(Position, Math.Min(range, DefaultRange), 40, toxinColor);
                    SpawnBurstAndQueueHits(Position, Math.Min(range, DefaultRange), toxinColor);
                    FloatingText.A($"{Localization.LocalizedText.ys()}{GetLevel()}", Localization.LocalizedText.yT(), Position + new Vector2(0f, -190f), toxinColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yd())
                {
                    Color pulseColor = new Color(190, 120, 255);
                    Vector2 direction = context.kca - Position;
                    // A zero vector would have no length to divide by in Normalize. Falling back
                    // to +X keeps the direction defined when the aimed point equals the hero's
                    // position.
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(1f, 0f);
                    }
                    direction.Normalize();
                    // The offset is perpendicular to the aim, so the two pulses sit 260 units to
                    // either side of the hero, 520 apart.
                    Vector2 offset = new Vector2(-direction.Y, direction.X) * 260f;
                    TimedPulse leftPulse = new TimedPulse
                    {
                        A = Position + offset,
                        jyb = 4f,
                        jyc = context.A(2f)
                    };
                    TimedPulse rightPulse = new TimedPulse
                    {
                        A = Position - offset,
                        jyb = 4f,
                        jyc = context.A(2f)
                    };
                    // Both pulses go into PendingBlasts2 with the same value from context.A(2f) in
                    // jyc and 4 in jyb.
                    PendingBlasts2.Add(leftPulse);
                    PendingBlasts2.Add(rightPulse);
                    int index = 0;
                    foreach (Creature enemy in FindTargetsNear(Position, DefaultRange))
                    {
                        // Enemies alternate in list order: the first, third, fifth and so on are
                        // passed leftPulse.A, and the others rightPulse.A.
                        MainGame.Instance().KnockBack(enemy, index++ % 2 == 0 ? leftPulse.A : rightPulse.A, 4f);
                    }
                    context.kby?.SpawnShockwaveRing(leftPulse.A, 400f, pulseColor, 0.5f, 10f);
                    context.kby?.SpawnShockwaveRing(rightPulse.A, 400f, pulseColor, 0.5f, 10f);
                    context.kby?.SpawnGlowingSpiralParticles(leftPulse.A, 12, pulseColor, 1.3f);
                    context.kby?.SpawnGlowingSpiralParticles(rightPulse.A, 12, pulseColor, 1.3f);
                    FloatingText.A($"{Localization.LocalizedText.yt()}{GetLevel()}", Localization.LocalizedText.yU(), Position + new Vector2(0f, -190f), pulseColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yi())
                {
                    Color stunColor = new Color(140, 210, 255);
                    // The stun branch only sets a timer. Any effect of StunTimer happens outside
                    // this method.
                    StunTimer = 4f;
                    context.kby?.SpawnShockedStatic(Position);
                    context.kby?.SpawnNovaPulse(Position, 500f, stunColor, 60, 480f, 30, 1.2f);
                    context.kby?.SpawnShockwaveRing(Position, 500f, stunColor, GlowAlpha, 12f);
                    context.kby?.SpawnDivinePillar(Position, 24, Color.White, stunColor, 480f, 45f);
                    FloatingText.A($"{Localization.LocalizedText.yu()}{GetLevel()}", Localization.LocalizedText.yV(), Position + new Vector2(0f, -190f), stunColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.YX())
                {
                    Color arcaneColor = new Color(200, 150, 255);
                    ArcaneTimer = 3f;
                    ArcaneInterval = 0f;
                    context.kby?.SpawnImplosion(Position, 300f, 24, arcaneColor);
                    context.kby?.SpawnGlowingExplosionParticles(Position, 16, arcaneColor, 1.2f);
                    context.kby?.SpawnShockwaveRing(Position, 400f, arcaneColor, 0.5f, 10f);
                    FloatingText.A($"{Localization.LocalizedText.yv()}{GetLevel()}", Localization.LocalizedText.yW(), Position + new Vector2(0f, -190f), arcaneColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yG())
                {
                    Color surgeColor = new Color(255, 200, 90);
                    // This is 30% of max health with a floor of 1. For example, 2000 max health
                    // adds 600 to BonusAccumulator.
                    long surgeBonus = Math.Max(1L, (long)(GetMaxHealth() * 0.3));
                    BonusAccumulator += surgeBonus;
                    // DrainTimer and FlashTimer are only raised to at least 6 seconds, never
                    // lowered.
                    DrainTimer = Math.Max(DrainTimer, 6f);
                    IsDetonating = true;
                    // The pending amount restarts at 0 whenever this branch arms IsDetonating,
                    // even if a previous detonation was still pending.
                    pendingDetonationDamage = 0L;
                    FlashTimer = Math.Max(FlashTimer, 6f);
                    context.kby?.SpawnNovaPulse(Position, 400f, surgeColor, 50, 440f, 24, 1f);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 16, surgeColor, 1.4f);
                    FloatingText.A($"{Localization.LocalizedText.yw()}{GetLevel()}", Localization.LocalizedText.yX(), Position + new Vector2(0f, -190f), surgeColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yE())
                {
                    Color rewindColor = new Color(120, 220, 255);
                    long recovered = 0L;
                    // The loop walks timedEvents from newest to oldest and stops at the first
                    // entry older than 3 seconds. It relies on the list being in time order. For
                    // example, events at 1, 2.5 and 4 seconds ago worth 50, 30 and 100 recover 80.
                    for (int i = timedEvents.Count - 1; i >= 0; i--)
                    {
                        // The comparison is strict, so an entry exactly 3 seconds old is still
                        // counted.
                        if (Clock - timedEvents[i].Item1 > 3f)
                        {
                            break;
                        }
                        recovered += timedEvents[i].Item2;
                    }
                    // ApplyHealing is skipped when nothing was recovered. The "+" text below uses
                    // the same check.
                    if (recovered > 0L)
                    {
                        ApplyHealing(recovered);
                    }
                    foreach (Creature enemy in FindTargetsNear(Position, 600f))
                    {
                        MainGame.Instance().MoveEntity(enemy, 0.3f, 2f);
                    }
                    context.kby?.SpawnImplosion(Position, 600f, 40, rewindColor);
                    context.kby?.SpawnShockwaveRing(Position, 600f, rewindColor, 0.8f, 14f);
                    context.kby?.SpawnGlowingUpwardParticles(Position, 16, Color.White, 1.8f);
                    if (recovered > 0L)
                    {
                        FloatingText.A($"{Localization.LocalizedText.yx()}{GetLevel()}", '+', recovered, Position + new Vector2(0f, -120f), rewindColor, false, false, null, false, false, 1f, false);
                    }
                    FloatingText.A($"{Localization.LocalizedText.yY()}{GetLevel()}", Localization.LocalizedText.yy(), Position + new Vector2(0f, -190f), rewindColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.Yz())
                {
                    Color auraColor = new Color(160, 255, 220);
                    auraTimer = 3f;
                    context.kby?.SpawnShockwaveRing(Position, 260f, auraColor, 0.5f, 8f);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 14, auraColor, 1.3f);
                    FloatingText.A($"{Localization.LocalizedText.yZ()}{GetLevel()}", Localization.LocalizedText.yz(), Position + new Vector2(0f, -190f), auraColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yA())
                {
                    Color implosionColor = new Color(120, 160, 255);
                    implosionTimer = 2f;
                    // implosionDamage is reset to 0 while implosionStrength takes the value from
                    // context.A(1f). Both are hero fields used outside this method.
                    implosionDamage = 0;
                    implosionStrength = context.A(1f);
                    context.kby?.SpawnImplosion(Position, 500f, 40, implosionColor);
                    context.kby?.SpawnShockwaveRing(Position, 500f, implosionColor, 0.5f, 10f);
                    FloatingText.A($"{Localization.LocalizedText.ZA()}{GetLevel()}", Localization.LocalizedText.Za(), Position + new Vector2(0f, -190f), implosionColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yg())
                {
                    Color beamColor = new Color(140, 210, 255);
                    Vector2 direction = context.kca - Position;
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(1f, 0f);
                    }
                    direction.Normalize();
                    // The beam is a 600-unit segment that crosses the aim direction at right
                    // angles. Its midpoint is 300 units in front of the hero.
                    Vector2 beamCenter = Position + direction * 300f;
                    Vector2 span = new Vector2(-direction.Y, direction.X) * 300f;
                    beamStart = beamCenter - span;
                    beamEnd = beamCenter + span;
                    chainTimer = 4f;
                    chainPulseTimer = 0f;
                    // hitIds is cleared so no ids from an earlier beam carry over to this one.
                    hitIds.Clear();
                    chainDamage = context.A(2f);
                    context.kby?.SpawnLightningArc(beamStart, beamEnd, beamColor, 2.4f);
                    context.kby?.SpawnShockedStatic(beamCenter);
                    FloatingText.A($"{Localization.LocalizedText.ZB()}{GetLevel()}", Localization.LocalizedText.Zb(), beamCenter + new Vector2(0f, -120f), beamColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.ya())
                {
                    Color moteColor = new Color(150, 200, 255);
                    // Motes is cleared first, so casting again replaces the orbs instead of adding
                    // more.
                    Motes.Clear();
                    for (int i = 0; i < 3; i++)
                    {
                        // The three orbs are spaced evenly, a third of a full turn apart, 220
                        // units from the hero. Their a values are 0, 0.3 and 0.6.
                        float angle = MathHelper.TwoPi * i / 3f;
                        Motes.Add(new OrbitingOrb
                        {
                            A = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 220f,
                            jxv = 6f,
                            a = 0.3f * i,
                            B = angle
                        });
                    }
                    context.kby?.SpawnShockwaveRing(Position, 400f, moteColor, 0.5f, 10f);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 18, moteColor, 1.5f);
                    FloatingText.A($"{Localization.LocalizedText.ZC()}{GetLevel()}", Localization.LocalizedText.Zc(), Position + new Vector2(0f, -190f), moteColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.ye())
                {
                    Color totemColor = new Color(255, 200, 90);
                    // Totems is not cleared, so each cast adds one more to those already there.
                    Totems.Add(new Bomb
                    {
                        A = Position,
                        jxw = 8f,
                        a = 0.2f
                    });
                    context.kby?.SpawnUpwardParticles(Position, 14, totemColor, 1f, 1f);
                    context.kby?.SpawnShockwaveRing(Position, 220f, totemColor, 0.4f, 8f);
                    FloatingText.A($"{Localization.LocalizedText.ZD()}{GetLevel()}", Localization.LocalizedText.Zd(), Position + new Vector2(0f, -190f), totemColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yJ())
                {
                    Color streakColor = new Color(255, 120, 40);
                    Vector2 direction = context.kca - Position;
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(1f, 0f);
                    }
                    direction.Normalize();
                    float baseAngle = MathF.Atan2(direction.Y, direction.X);
                    // Four headings fan out around the aim angle, each offset by one of these
                    // values.
                    float[] spreads = new float[] { -0.45f, -0.15f, 0.15f, RingThickness };
                    long streakDamage = context.A(0.5f);
                    foreach (float spread in spreads)
                    {
                        Vector2 heading = new Vector2(MathF.Cos(baseAngle + spread), MathF.Sin(baseAngle + spread));
                        // Each streak starts BeamLength units out along its own heading and
                        // carries the same damage value in jya.
                        Streaks.Add(new ChainLink
                        {
                            A = Position + heading * BeamLength,
                            a = heading,
                            jxx = 3f,
                            jya = streakDamage
                        });
                    }
                    context.kby?.SpawnFlameJet(Position, 16);
                    FloatingText.A($"{Localization.LocalizedText.ZE()}{GetLevel()}", Localization.LocalizedText.Ze(), Position + new Vector2(0f, -190f), streakColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yj())
                {
                    Color infernoColor = new Color(255, 90, 30);
                    flameTimer = 5f;
                    flameTickTimer = 0f;
                    flameDamage = context.A(3f);
                    DungeonMap stageMap = MainGame.Instance().tileMap;
                    // When there is a map with positive Zoom(), the inferno uses the map's
                    // Origin2() and Zoom() as its centre and radius. Otherwise it uses the hero's
                    // position and 1600 units.
                    Vector2 infernoCenter = stageMap != null && stageMap.Zoom() > 0f ? stageMap.Origin2() : Position;
                    float infernoRadius = stageMap != null && stageMap.Zoom() > 0f ? stageMap.Zoom() : 1600f;
                    context.kby?.SpawnFireNova(infernoCenter, infernoRadius, 120);
                    // The ring is drawn 400 units inside the fire radius. With the 1600 fallback,
                    // that is 1200.
                    context.kby?.SpawnShockwaveRing(infernoCenter, infernoRadius - 400f, infernoColor, 0.9f, 24f);
                    MainGame.Instance().Camera?.A(6f, 0.4f);
                    FloatingText.A($"{Localization.LocalizedText.ZF()}{GetLevel()}", Localization.LocalizedText.Zf(), Position + new Vector2(0f, -190f), infernoColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yK())
                {
                    Color quakeColor = new Color(210, 175, 110);
                    Vector2 direction = context.kca - Position;
                    // The length is measured before the zero check. An aimed point on the hero
                    // therefore gives length 0, and the line collapses to the hero's position.
                    float length = Math.Min(DefaultRange, direction.Length());
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(1f, 0f);
                    }
                    direction.Normalize();
                    Vector2 lineStart = Position;
                    Vector2 lineEnd = Position + direction * length;
                    Vector2 normal = new Vector2(-direction.Y, direction.X);
                    long quakeDamage = context.A(4f);
                    int pushed = 0;
                    foreach (Creature enemy in FindTargetsNear(Position, 2000f))
                    {
                        Vector2 enemyPosition = GetAnchorPosition(enemy);
                        // Each enemy's position is projected onto the line and clamped to the
                        // segment, so enemies beyond either end measure their distance to the
                        // nearest endpoint.
                        float along = MathHelper.Clamp(Vector2.Dot(enemyPosition - lineStart, direction), 0f, length);
                        Vector2 closest = lineStart + direction * along;
                        float distance = Vector2.Distance(enemyPosition, closest);
                        // The hit band grows with the enemy's width. An enemy 80 wide is hit
                        // within 160 units of the line.
                        if (distance <= 120f + enemy.GetWidth() * 0.5f)
                        {
                            ApplyDamage(enemy, quakeDamage);
                            context.kby?.SpawnUpwardParticles(enemyPosition, 8, quakeColor, 1f, 1f);
                        }
                        else if (distance <= 600f)
                        {
                            // The sign of the dot product with the normal gives the enemy's side
                            // of the line, so each enemy is pushed 500 units farther out on its
                            // own side. An enemy exactly on the line counts as the positive side.
                            float side = Math.Sign(Vector2.Dot(enemyPosition - closest, normal));
                            if (side == 0f)
                            {
                                side = 1f;
                            }
                            MainGame.Instance().MoveToPoint(enemy, normal * side * 500f);
                            // Every enemy in the push band is moved, but only the first 14 get
                            // particles.
                            if (pushed++ < 14)
                            {
                                context.kby?.SpawnGlowingParticles(enemyPosition, 3, quakeColor, 0.7f);
                            }
                        }
                    }
                    context.kby?.SpawnTracerLine(lineStart, lineEnd, Color.White, 22);
                    context.kby?.SpawnTracerLine(lineStart + normal * 30f, lineEnd + normal * 30f, quakeColor, 16);
                    context.kby?.SpawnTracerLine(lineStart - normal * 30f, lineEnd - normal * 30f, quakeColor, 16);
                    // Shockwaves are placed at one quarter, one half and three quarters of the
                    // length and at the far end. None is placed at the hero.
                    for (int i = 1; i <= 4; i++)
                    {
                        Vector2 shockPoint = lineStart + direction * (length * i / 4f);
                        context.kby?.SpawnMeteorShockwave(shockPoint, 260f, quakeColor, new Color(120, 90, 50), 0.9f);
                    }
                    MainGame.Instance().Camera?.A(9f, RingThickness);
                    FloatingText.A($"{Localization.LocalizedText.ZG()}{GetLevel()}", Localization.LocalizedText.Zg(), Position + new Vector2(0f, -190f), quakeColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.Yx())
                {
                    Color meteorColor = new Color(255, 150, 60);
                    // The meteor branch only loads a count of 20, a timer and a damage value. Any
                    // meteors fall outside this method.
                    meteorsRemaining = 20;
                    meteorTimer = 0f;
                    meteorDamage = context.A(2f);
                    context.kby?.SpawnGlowingUpwardParticles(Position, 20, meteorColor, 2f);
                    FloatingText.A($"{Localization.LocalizedText.ZH()}{GetLevel()}", Localization.LocalizedText.Zh(), Position + new Vector2(0f, -190f), meteorColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.YY())
                {
                    Color dazeColor = new Color(200, 190, 160);
                    DazeTimer = 5f;
                    FrostTimer2 = 0f;
                    freezeTimer = 0f;
                    // Besides starting DazeTimer, this branch zeroes two other timers and
                    // pushVelocity.
                    pushVelocity = Vector2.Zero;
                    context.kby?.SpawnMeteorShockwave(Position, 400f, dazeColor, new Color(120, 90, 50), 1.2f);
                    context.kby?.SpawnUpwardParticles(Position, 20, dazeColor, 1.4f, 1f);
                    MainGame.Instance().Camera?.A(7f, 0.4f);
                    FloatingText.A($"{Localization.LocalizedText.ZI()}{GetLevel()}", Localization.LocalizedText.Zi(), Position + new Vector2(0f, -260f), dazeColor, false, false, null, false, false, 1.6f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.YW())
                {
                    Color zoneColor = new Color(120, 120, 200);
                    // AttackCooldown is set to 4 outright, not raised with Math.Max, and the frost
                    // zone list is emptied.
                    AttackCooldown = 4f;
                    frostPulseTimer = 0f;
                    frostSlowTimer = 0f;
                    frostZones.Clear();
                    context.kby?.SpawnImplosion(Position, 300f, 24, zoneColor);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 14, zoneColor, 1.3f);
                    FloatingText.A($"{Localization.LocalizedText.ZJ()}{GetLevel()}", Localization.LocalizedText.Zj(), Position + new Vector2(0f, -190f), zoneColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yF())
                {
                    Color burnColor = new Color(220, 40, 60);
                    BurnTimer = 6f;
                    drainAccumulator = 0f;
                    context.kby?.SpawnImplosion(Position, 260f, 24, burnColor);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 12, burnColor, 1.2f);
                    context.kby?.SpawnShockwaveRing(Position, 300f, burnColor, 0.5f, 10f);
                    FloatingText.A($"{Localization.LocalizedText.ZK()}{GetLevel()}", Localization.LocalizedText.Zk(), Position + new Vector2(0f, -190f), burnColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yL())
                {
                    Color rallyColor = new Color(255, 215, 90);
                    int rallied = 0;
                    foreach (GameContext cell in MainGame.Instance().Cells.Values)
                    {
                        // A cell takes part only if W() is true, its mxu equals the hero's level
                        // and GetAbilityMultiplier accepts it.
                        if (cell != null && cell.W() && cell.mxu == GetLevel() && GetAbilityMultiplier(cell))
                        {
                            Vector2 cellPosition = cell.ah();
                            Creature nearest = null;
                            float bestDistance = 2500f;
                            // The search covers all living units that IsValidTarget accepts,
                            // within a strict 2500 units of the cell.
                            foreach (Creature candidate in GetUnitsById().Values)
                            {
                                if (candidate.HasHealth() && IsValidTarget(candidate))
                                {
                                    float distance = Vector2.Distance(cellPosition, GetAnchorPosition(candidate));
                                    if (distance < bestDistance)
                                    {
                                        bestDistance = distance;
                                        nearest = candidate;
                                    }
                                }
                            }
                            // nan is only raised to at least 5, never lowered. This is done even
                            // when no unit was found.
                            cell.nan = Math.Max(cell.nan, 5f);
                            if (nearest != null)
                            {
                                cell.A(nearest, 5);
                            }
                            // The counter goes up for every qualifying cell, but only the first 16
                            // get particles and a tracer. The count also chooses the text below.
                            if (rallied++ < 16)
                            {
                                context.kby?.SpawnGlowingUpwardParticles(cellPosition, 8, rallyColor, 1.4f);
                                context.kby?.SpawnTracerLine(Position, cellPosition, rallyColor, 8);
                            }
                        }
                    }
                    context.kby?.SpawnShockwaveRing(Position, 700f, rallyColor, 0.7f, 14f);
                    context.kby?.SpawnNovaPulse(Position, 700f, rallyColor, 60, 500f, 30, 1.2f);
                    FloatingText.A($"{Localization.LocalizedText.ZL()}{GetLevel()}", rallied > 0 ? Localization.LocalizedText.ZM() : Localization.LocalizedText.Zl(), Position + new Vector2(0f, -190f), rallyColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yk())
                {
                    Color healAuraColor = new Color(140, 255, 170);
                    HealAuraTimer = 5f;
                    HealPulseCooldown = 0f;
                    context.kby?.SpawnShockwaveRing(Position, 600f, healAuraColor, GlowAlpha, 10f);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 12, healAuraColor, 1.2f);
                    FloatingText.A($"{Localization.LocalizedText.Zm()}{GetLevel()}", Localization.LocalizedText.ZN(), Position + new Vector2(0f, -190f), healAuraColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.YQ())
                {
                    Color blinkColor = new Color(120, 220, 255);
                    DungeonMap stageMap = MainGame.Instance().tileMap;
                    // Enemies are gathered within 6000 units so that nearly all of them count when
                    // judging the landing spot.
                    List<Creature> enemies = FindTargetsNear(Position, 6000f);
                    Vector2 destination = Position;
                    float bestClearance = -1f;
                    if (stageMap != null && stageMap.Zoom() > 0f)
                    {
                        Vector2 arenaCenter = stageMap.Origin2();
                        float arenaRadius = stageMap.Zoom();
                        // There are three rings at 28%, 56% and 84% of the arena radius, with 24
                        // points each, giving 72 candidates. An arena radius of 2000 gives rings
                        // at 560, 1120 and 1680.
                        for (int ring = 1; ring <= 3; ring++)
                        {
                            float ringRadius = arenaRadius * 0.28f * ring;
                            for (int step = 0; step < 24; step++)
                            {
                                float angle = MathHelper.TwoPi * step / 24f;
                                Vector2 candidate = arenaCenter + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * ringRadius;
                                float clearance = float.MaxValue;
                                foreach (Creature enemy in enemies)
                                {
                                    clearance = Math.Min(clearance, Vector2.Distance(candidate, GetAnchorPosition(enemy)));
                                }
                                // With no enemies, the score becomes the distance from the hero
                                // instead, so the farthest candidate is chosen.
                                if (enemies.Count == 0)
                                {
                                    clearance = Vector2.Distance(candidate, Position);
                                }
                                // bestClearance starts at -1, so the first candidate is always
                                // accepted. Later ones must beat the best score strictly, so on a
                                // tie the first one scored is kept.
                                if (clearance > bestClearance)
                                {
                                    bestClearance = clearance;
                                    destination = candidate;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without an arena, the hero jumps 600 units directly away from the
                        // target. The fallback direction (0, -1) covers a missing target or one
                        // standing on the hero.
                        Vector2 away = target != null ? Position - GetAnchorPosition(target) : new Vector2(0f, -1f);
                        if (away == Vector2.Zero)
                        {
                            away = new Vector2(0f, -1f);
                        }
                        away.Normalize();
                        destination = Position + away * 600f;
                    }
                    if (stageMap != null)
                    {
                        // The destination is turned into tile coordinates, moved to an open tile
                        // found by FindNearestOpenTile with a limit of 12, and then centred on
                        // that tile. With tile size 300, (1000, 450) becomes tile (3, 1) and then
                        // (1050, 450).
                        Point destinationTile = new Point((int)(destination.X / stageMap.TileSize()), (int)(destination.Y / stageMap.TileSize()));
                        Point openTile = stageMap.FindNearestOpenTile(destinationTile, 12);
                        destination = new Vector2(openTile.X * stageMap.TileSize() + stageMap.TileSize() / 2f, openTile.Y * stageMap.TileSize() + stageMap.TileSize() / 2f);
                    }
                    // The departure point is stored before Teleport changes Position. This lets
                    // the tracer below run from the old spot to the new one.
                    Vector2 departure = Position;
                    context.kby?.SpawnImplosion(departure, 300f, 24, blinkColor);
                    Teleport(destination);
                    warmupTimer = 2f;
                    context.kby?.SpawnTracerLine(departure, Position, Color.White, 14);
                    context.kby?.SpawnDivinePillar(Position, 30, Color.White, blinkColor, 520f, BaseSpeed);
                    FloatingText.A($"{Localization.LocalizedText.Zn()}{GetLevel()}", Localization.LocalizedText.ZO(), Position + new Vector2(0f, -190f), blinkColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yH())
                {
                    Color siphonColor = new Color(175, 205, 235);
                    List<Creature> enemies = FindTargetsNear(Position, 700f);
                    long stolen = 0L;
                    // Every enemy hit in this cast shares one expiry time, 8 seconds after the
                    // current elapsed time.
                    double expiresAt = MainGame.Instance().Elapsed().TotalSeconds + 8d;
                    foreach (Creature enemy in enemies)
                    {
                        // Integer division halves each enemy's damage output, rounding down. Each
                        // enemy also adds 10. Outputs of 50 and 31 give 35 and 25, so 60 is stolen
                        // in total.
                        long burn = enemy.GetDamageOutput() / 2L;
                        enemy.BurnDamage2 = burn;
                        enemy.BurnUntil = expiresAt;
                        enemy.AddCombo(4);
                        stolen += burn + 10L;
                        Vector2 enemyPosition = GetAnchorPosition(enemy);
                        context.kby?.SpawnTracerLine(enemyPosition, Position, siphonColor, 10);
                        context.kby?.SpawnGlowingExplosionParticles(enemyPosition, 5, siphonColor, 0.8f);
                    }
                    // StackCount is replaced, not added to, so an earlier stack is discarded.
                    StackCount = stolen;
                    StackResetTimer = 8f;
                    context.kby?.SpawnImplosion(Position, 420f, 22, siphonColor);
                    context.kby?.SpawnShockwaveRing(Position, 700f, siphonColor, GlowAlpha, 14f);
                    context.kby?.SpawnDivinePillar(Position, 24, Color.White, siphonColor, 460f, 45f);
                    MainGame.Instance().Camera?.A(4f, 0.25f);
                    string title = $"{Localization.LocalizedText.Zo()}{GetLevel()}";
                    // A total of 0 or less, which happens for example when no enemy was in reach,
                    // shows the ZP text instead of the number.
                    string detail = stolen <= 0L ? Localization.LocalizedText.ZP() : $"{Localization.LocalizedText.Zp()}{stolen}";
                    FloatingText.A(title, detail, Position + new Vector2(0f, -190f), siphonColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yI())
                {
                    OrbitTimer = 5f;
                    Color orbitColor = new Color(130, 255, 150);
                    Color shadowColor = new Color(90, 60, 140);
                    context.kby?.SpawnNovaPulse(Position, 800f, shadowColor, 40, 420f, 24, 1f);
                    context.kby?.SpawnShockwaveRing(Position, 600f, orbitColor, 0.7f, ArcSegmentCount);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 24, orbitColor, 1.6f);
                    context.kby?.SpawnDivinePillar(Position, 26, orbitColor, shadowColor, 520f, BaseSpeed);
                    MainGame.Instance().Camera?.A(4f, 0.3f);
                    FloatingText.A($"{Localization.LocalizedText.ZQ()}{GetLevel()}", Localization.LocalizedText.Zq(), Position + new Vector2(0f, -190f), orbitColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yB())
                {
                    Color linkColor = new Color(200, 40, 70);
                    // Enemies are gathered around the aimed point, not the hero. The comparison
                    // context.a decides which six are linked.
                    List<Creature> enemies = FindTargetsNear(context.kca, 900f);
                    enemies.Sort(new Comparison<Creature>(context.a));
                    ChainTargets.Clear();
                    for (int i = 0; i < enemies.Count && ChainTargets.Count < 6; i++)
                    {
                        ChainTargets.Add(enemies[i]);
                    }
                    // Fewer than two links cannot form a chain, so the list is cleared and only a
                    // small ring is shown. ChainTimer stays untouched.
                    if (ChainTargets.Count < 2)
                    {
                        ChainTargets.Clear();
                        context.kby?.SpawnShockwaveRing(context.kca, 300f, linkColor, 0.4f, 8f);
                        return;
                    }
                    ChainTimer = 5f;
                    ChainInterval = 0f;
                    foreach (Creature linked in ChainTargets)
                    {
                        Vector2 linkedPosition = GetAnchorPosition(linked);
                        context.kby?.SpawnImplosion(linkedPosition, 160f, 8, linkColor);
                        context.kby?.SpawnGlowingExplosionParticles(linkedPosition, 6, linkColor, 0.9f);
                        // Each linked creature gets its own text, keyed by its Id() rather than
                        // the hero's level.
                        FloatingText.A($"{Localization.LocalizedText.ZR()}{linked.Id()}", Localization.LocalizedText.Zr(), linkedPosition + new Vector2(0f, -110f), linkColor, false, false, null, false, false, 1f, false, 0f);
                    }
                    MainGame.Instance().Camera?.A(3f, 0.2f);
                    FloatingText.A($"{Localization.LocalizedText.ZS()}{GetLevel()}", Localization.LocalizedText.Zs(), Position + new Vector2(0f, -190f), linkColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.yb())
                {
                    DoubleXpTimer = 6f;
                    Color xpColor = new Color(255, 215, 90);
                    context.kby?.SpawnGlowingSpiralParticles(Position, 28, xpColor, 1.8f);
                    context.kby?.SpawnDivinePillar(Position, 24, Color.White, xpColor, 480f, 45f);
                    context.kby?.SpawnGlowingUpwardParticles(Position, 14, xpColor, 1.5f);
                    FloatingText.A($"{Localization.LocalizedText.ZT()}{GetLevel()}", Localization.LocalizedText.Zt(), Position + new Vector2(0f, -190f), xpColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.Yy())
                {
                    // Difficulty is set to 4 outright, whatever value it had before.
                    MainGame.Instance().Difficulty = 4f;
                    Color stillColor = new Color(120, 230, 255);
                    context.kby?.SpawnImplosion(Position, 600f, 30, stillColor);
                    context.kby?.SpawnShockwaveRing(Position, 900f, stillColor, 0.8f, 20f);
                    context.kby?.SpawnShockwaveRing(Position, 1400f, Color.White, 1.1f, 14f);
                    context.kby?.SpawnNovaPulse(Position, DefaultRange, stillColor, 50, 520f, 30, 1.2f);
                    context.kby?.SpawnDivinePillar(Position, 34, Color.White, stillColor, 620f, BeamLength);
                    MainGame.Instance().Camera?.A(6f, 0.4f);
                    FloatingText.A($"{Localization.LocalizedText.ZU()}{GetLevel()}", Localization.LocalizedText.Zu(), Position + new Vector2(0f, -190f), stillColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                if (abilityName == Localization.LocalizedText.J())
                {
                    long meteorHit = context.A(3.5f);
                    Random rng = MainGame.Instance().Rng;
                    for (int i = 0; i < 5; i++)
                    {
                        float angle = (float)(rng.NextDouble() * MathHelper.TwoPi);
                        // Radii are drawn uniformly between 0 and 220, so impacts cluster toward
                        // the aimed point. These meteors are only particles, each falling from 160
                        // units right of and 560 units above its impact.
                        Vector2 impact = context.kca + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (float)(rng.NextDouble() * 220d);
                        context.kby?.SpawnMeteorFallParticles(impact + new Vector2(160f, -560f), impact, 6, Color.White, Color.OrangeRed);
                    }
                    // Damage comes from this single area hit of radius 300 at the aimed point, not
                    // from the five visual meteors.
                    ApplyAreaHit(context.kca, 300f, meteorHit, 0f, context.kbz, 8);
                    SpawnBurstAndQueueHits(context.kca, 300f, Color.Orange);
                    MainGame.Instance().Camera?.A(6f, 0.35f);
                    return;
                }
            }
            // This code runs when target is null, the name is empty or no branch matched. The
            // damage is the larger of three times kbw.B() and the hero's damage output. For
            // example, B() of 40 gives 120, so an output of 150 wins.
            long fallbackDamage = (long)Math.Max(context.kbw.B() * 3d, (double)GetDamageOutput());
            SpawnTetherEffect(Position, context.kca, tint);
            PlayExplosionEffect(context.kca, tint, 1.6f);
            SpawnBurstAndQueueHits(context.kca, 170f, tint);
            // The burst and the hit share the 170 radius, and both are centred on the aimed point
            // rather than on the target creature.
            ApplyAreaHit(context.kca, 170f, fallbackDamage, 0f, context.kbz, 5);
        }
    }
}
