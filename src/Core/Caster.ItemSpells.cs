/*
 * Casts the spell named by an item's tooltip from this caster and resolves its immediate effects.
 * A TargetingState is built once and handed to every branch. Branches that act at once find
 * enemies with FindEnemiesInRange and damage them through ComputeDamage and ApplyHitDamage. Other
 * branches queue callbacks in delayedActions or only set timers, centres, damage values and lists
 * on the caster, leaving the rest of the effect to code that reads those fields later. Each
 * matched case returns early. With no target, an empty tooltip or an unmatched tooltip, control
 * reaches a generic tether-and-blast area hit at the origin.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Core;

public partial class Caster
{
    /// <summary>
    /// Parameters: item supplies the tooltip that picks the branch and the Weight used by the
    /// fallback. target must be non-null for any named branch to run, and some branches also use it
    /// as a default or anchor enemy. targetPoint becomes the shared Origin, radius is the base
    /// search range for many branches, and source is the map whose tile size and area damage the
    /// heal and fallback paths use.
    /// </summary>
    private void CastSpell(Items.ItemDefinition item, Enemy target, Vector2 targetPoint, float radius, TileMap source)
    {
        // The shared state carries stats, owner, map, origin and particle system. Helper objects
        // built below (AreaFlashEffect, DamageCarrier, MeteorDamageState) keep a reference to it,
        // so delayed callbacks see the same values after this method returns.
        var targeting = new TargetingState();
        targeting.Stats = item;
        targeting.Owner = this;
        targeting.Source = source;
        targeting.Origin = targetPoint;
        // The particle system may be null, and every particle call below goes through ?., so a
        // missing system skips visuals without affecting damage or state.
        targeting.Particles = GameSession.GetInstance().GetParticleSystem();
        // The colour is worked out before the tooltip is checked because the fallback path at the
        // end also tints its beam, burst and blast with it, even when the tooltip is empty.
        Color textColor = targeting.Stats.ColorFor(targeting.Stats.Tooltip);
        // Announcing only happens for a named spell; an empty tooltip still casts, but silently
        // and through the fallback.
        if (!string.IsNullOrEmpty(targeting.Stats.Tooltip))
        {
            // The first argument joins a StringTable value with GetLevel(). The text sits 150
            // units above the caster.
            FloatingTextManager.Show(StringTable.Wh() + GetLevel(), targeting.Stats.Tooltip, Position + new Vector2(0f, -150f), textColor, false, false, null, false, false, 1f, false, 0f);
            // The banner goes to ActiveDialog2 only when one is open; a null dialog skips it.
            GameSession.GetInstance().ActiveDialog2?.SendBanner(targeting.Stats.Tooltip, textColor);
        }
        // Both EffectHost and the returned sound may be null, and in either case the cast makes no
        // sound.
        SoundEffect cast = GameSession.GetInstance().EffectHost?.Effect22();
        // The sound is positioned relative to the camera centre, with 5000 passed as the distance
        // argument and 0.9 as the volume.
        if (cast != null) AudioManager.PlaySoundAt(cast, 0.9f, Position, GameSession.GetInstance().Camera2.GetCenter(), 5000f);
        // Named branches need both a target and a tooltip. If either is missing, the switch is
        // skipped entirely and the fallback area hit runs instead.
        if (target != null && !string.IsNullOrEmpty(targeting.Stats.Tooltip))
            switch (targeting.Stats.Tooltip)
            {
                // Every case is a var pattern with a when guard comparing the tooltip to a
                // StringTable value. Guards are tested top to bottom and the first equal one wins,
                // so if two table values were equal only the earlier branch could ever run.
                case var spell when spell == StringTable.e():
                {
                    // With an active layout the reach is fixed at ChainRange. Otherwise it is the
                    // larger of ChainRange and radius. For example, ChainRange 400 and radius 600
                    // gives 600, while radius 300 still gives 400.
                    float effectiveRadius = GameSession.GetInstance().HasActiveLayout() ? ChainRange : Math.Max(ChainRange, radius);
                    // Damage is computed once at 3x and every enemy in reach takes the same
                    // amount.
                    long burnDamage = targeting.ComputeDamage(3f);
                    var chained = FindEnemiesInRange(Position, effectiveRadius);
                    // Spreads about 48 particles across all hit enemies, clamped to 2..8 each. Ten
                    // enemies get 48/10 = 4 each, thirty get 1, which is raised to 2, and one
                    // enemy gets 48, which is cut to 8. Math.Max(1, …) keeps an empty list from
                    // dividing by zero.
                    int burstPerTarget = Math.Clamp(48 / Math.Max(1, chained.Count), 2, 8);
                    foreach (var t in chained)
                    {
                        ApplyHitDamage(t, burnDamage);
                        targeting.Particles?.SpawnUpwardParticles(GetPosition(t), burstPerTarget, Color.OrangeRed, 0.4f, 1f);
                    }
                    // The nova, flame jet and blast wave are centred on the caster, not on
                    // targetPoint, and play even when no enemy was in reach.
                    targeting.Particles?.SpawnFireNova(Position, effectiveRadius, 90);
                    targeting.Particles?.SpawnFlameJet(Position, 22);
                    SpawnBlastWave(Position, effectiveRadius, Color.OrangeRed);
                    return;
                }
                case var spell when spell == StringTable.F():
                {
                    // Unlike the fire branch, the layout-free reach here is radius itself, not the
                    // larger of radius and ChainRange.
                    float effectiveReach = GameSession.GetInstance().HasActiveLayout() ? ChainRange : radius;
                    long freezeDamage = targeting.ComputeDamage(2f);
                    foreach (var t in FindEnemiesInRange(Position, effectiveReach))
                    {
                        ApplyHitDamage(t, freezeDamage);
                        // Knockback is applied only to enemies that survived the hit, after their
                        // damage.
                        if (t.IsAlive()) GameSession.GetInstance().ApplyKnockback(t, 0.4f, 4f);
                    }
                    var ice = new Color(150, 225, 255);
                    // The snowflake burst covers 80% of the reach, while the blast wave below uses
                    // the full reach.
                    targeting.Particles?.SpawnSnowflakeBurst(Position, effectiveReach * 0.8f, ice, 6);
                    targeting.Particles?.SpawnFrostShards(Position, 24, Color.LightCyan);
                    SpawnBlastWave(Position, effectiveReach, ice);
                    return;
                }
                case var spell when spell == StringTable.f():
                {
                    // The flash effect keeps the shared targeting state and the green tint. Its
                    // Execute is queued below to run 0.18 s after the cast.
                    var areaFlash = new AreaFlashEffect();
                    areaFlash.Targeting = targeting;
                    areaFlash.Tint = new Color(140, 255, 170);
                    // One value at 2x feeds three uses: damage to the target, AbsorbDamage on the
                    // caster, and the amount passed to each nearby building's ApplyIncomingDamage.
                    long selfH = areaFlash.Targeting.ComputeDamage(2f);
                    ApplyHitDamage(target, selfH);
                    AbsorbDamage(selfH);
                    // The tile size comes from the source map, or 300 when there is no map. Half a
                    // tile is added in both axes to each building's Position to get the point used
                    // for range checks and visuals.
                    int aoeHeal = areaFlash.Targeting.Source?.GetTileSize() ?? 300;
                    foreach (Building heroAlly in GameSession.GetInstance().BuildingsByCell.Values)
                    {
                        // Buildings are skipped when null, without health, or with a negative
                        // Group.
                        if (heroAlly == null || !heroAlly.HasHealth() || heroAlly.Group < 0) continue;
                        var tp = heroAlly.Position + new Vector2(aoeHeal / 2f, aoeHeal / 2f);
                        // Only buildings whose offset point lies within 450 units of the caster
                        // are affected, measured from the caster and not from targetPoint.
                        if (Vector2.Distance(Position, tp) > 450f) continue;
                        // The return value decides what follows. A result of zero or less skips
                        // both the visuals and the pending gold for that building.
                        long healed = heroAlly.ApplyIncomingDamage(selfH);
                        if (healed <= 0) continue;
                        areaFlash.Targeting.Particles?.SpawnHealingBoltParticles(Position, tp, 14, areaFlash.Tint);
                        areaFlash.Targeting.Particles?.SpawnUpwardParticles(tp, 6, Color.LightGreen, 0.7f, 1f);
                        // The returned amount is credited through AddPendingGold at the building's
                        // tile. This is skipped when no ActiveDialog exists.
                        GameSession.GetInstance().ActiveDialog?.AddPendingGold(heroAlly.TilePoint(), healed);
                    }
                    // Pillar, explosion and label mark targetPoint (Origin), while the bolt,
                    // second pillar, spirals and ring that follow mark the caster.
                    areaFlash.Targeting.Particles?.SpawnDivinePillar(areaFlash.Targeting.Origin, 60, Color.White, Color.Gold, 550f, 44f);
                    areaFlash.Targeting.Particles?.SpawnExplosionParticles(areaFlash.Targeting.Origin, 12, Color.White, 1f);
                    FloatingTextManager.Show(StringTable.Wx() + GetLevel(), StringTable.WY(), areaFlash.Targeting.Origin, Color.White, false, false, null, false, false, 1f, false, 0f);
                    areaFlash.Targeting.Particles?.SpawnHealingBoltParticles(areaFlash.Targeting.Origin, Position, 30, areaFlash.Tint);
                    areaFlash.Targeting.Particles?.SpawnDivinePillar(Position, 34, Color.White, areaFlash.Tint, 520f, 55f);
                    areaFlash.Targeting.Particles?.SpawnGlowingSpiralParticles(Position, 18, areaFlash.Tint, 1.5f);
                    areaFlash.Targeting.Particles?.SpawnGlowingUpwardParticles(Position, 16, new Color(255, 240, 170), 1.8f);
                    SpawnRingParticles(Position, 220f, areaFlash.Tint);
                    // The flash's Execute runs 0.18 s later from delayedActions and sees the same
                    // targeting state.
                    delayedActions.Add(new() { Delay = 0.18f, Callback = areaFlash.Execute });
                    // This overload of Show takes a '+' sign and the numeric amount selfH, placed
                    // 110 units above the caster.
                    FloatingTextManager.Show(StringTable.Wy() + GetLevel(), '+', selfH, Position + new Vector2(0f, -110f), areaFlash.Tint, false, false, null, false, false, 1f, false);
                    return;
                }
                case var spell when spell == StringTable.G():
                {
                    // The search starts from target and replaces it only with an enemy of strictly
                    // greater health, so ties keep the earlier one. The target counts even if it
                    // is outside the search radius.
                    var strongest = target;
                    foreach (var u in FindEnemiesInRange(Position, radius))
                        if (u.get_Health() > strongest.get_Health()) strongest = u;
                    var tp = GetPosition(strongest);
                    // Only the chosen enemy takes damage, at 4x.
                    ApplyHitDamage(strongest, targeting.ComputeDamage(4f));
                    targeting.Particles?.SpawnExplosionParticles(Position, 6, Color.White, 0.4f);
                    targeting.Particles?.SpawnTracerLine(Position, tp, Color.YellowGreen, 24);
                    targeting.Particles?.SpawnExplosionParticles(tp, 14, Color.YellowGreen, 1.1f);
                    FloatingTextManager.Show(StringTable.Wx() + GetLevel(), StringTable.WZ(), tp, Color.YellowGreen, false, false, null, false, false, 1f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.g():
                {
                    var list = FindEnemiesInRange(Position, radius);
                    // A uniformly random enemy in radius is picked, since Next(count) returns
                    // 0..count-1. With none in range, target is used.
                    var u = list.Count > 0 ? list[GameSession.GetInstance().random.Next(list.Count)] : target;
                    var up = GetPosition(u);
                    ApplyHitDamage(u, targeting.ComputeDamage(2f));
                    // This knockback uses much smaller arguments (0.01, 1.5) than the fire and ice
                    // branches, and only hits a survivor.
                    if (u.IsAlive()) GameSession.GetInstance().ApplyKnockback(u, 0.01f, 1.5f);
                    targeting.Particles?.SpawnCrystalCage(up, 1.5f, Color.Cyan, 8, 90f, 140f);
                    targeting.Particles?.SpawnFrostShards(up, 14, Color.Cyan);
                    return;
                }
                case var spell when spell == StringTable.H():
                {
                    long smiteDamage = targeting.ComputeDamage(2.5f);
                    // Reach is radius plus 600, and every enemy in it takes the same 2.5x damage.
                    foreach (var u in FindEnemiesInRange(Position, radius + 600f))
                        ApplyHitDamage(u, smiteDamage);
                    // The gain is the larger of 20 + 2·stage and 5% of GetSpawnTicks(). At stage
                    // 10 with 1000 ticks that is max(40, 50) = 50.
                    long tithe = Math.Max((long)(20 + GameSession.GetInstance().stage * 2), (long)(GetSpawnTicks() * 0.05));
                    DivineBank += tithe;
                    // Math.Max only lengthens the divine timer to at least 10 s; a longer timer
                    // already running is kept.
                    DivineTimer = Math.Max(DivineTimer, 10f);
                    SpawnBlastWave(Position, radius + 600f, new Color(255, 200, 90));
                    SpawnHeroAura(new Color(255, 200, 90));
                    return;
                }
                case var spell when spell == StringTable.h():
                {
                    long drainDamage = targeting.ComputeDamage(2f);
                    long drained = 0;
                    foreach (var u in FindEnemiesInRange(Position, radius + 600f))
                    {
                        ApplyHitDamage(u, drainDamage);
                        // drained adds up the nominal damage per enemy, not what ApplyHitDamage
                        // actually removed.
                        drained += drainDamage;
                    }
                    // The caster absorbs 10% of the total, but at least 1. Five enemies at 200
                    // each gives 1000 and absorbs 100; no enemies still absorbs 1.
                    AbsorbDamage(Math.Max(1L, (long)(drained * 0.1)));
                    var drainColor = new Color(220, 40, 60);
                    SpawnBlastWave(Position, radius + 600f, drainColor);
                    targeting.Particles?.SpawnImplosion(Position, 260f, 28, drainColor);
                    return;
                }
                case var spell when spell == StringTable.I():
                {
                    long purgeDamage = targeting.ComputeDamage(3f);
                    foreach (var u in FindEnemiesInRange(Position, radius))
                    {
                        ApplyHitDamage(u, purgeDamage);
                        if (u.IsAlive()) GameSession.GetInstance().ApplyKnockback(u, 0.01f, 3f);
                    }
                    // The keys of buffTimers are copied into the reused expiredStatuses list
                    // first, and the zeroing pass walks that copy instead of the dictionary's own
                    // key collection.
                    expiredStatuses.Clear();
                    foreach (string key in buffTimers.Keys)
                        expiredStatuses.Add(key);
                    foreach (string key in expiredStatuses)
                        if (UpgradeCatalog.FindByName(key)?.IsRare != true) buffTimers[key] = 0f;
                    var dispelColor = new Color(180, 120, 255);
                    targeting.Particles?.SpawnImplosion(Position, radius * 0.8f, 40, dispelColor);
                    SpawnBlastWave(Position, radius, dispelColor);
                    return;
                }
                case var spell when spell == StringTable.i():
                {
                    var boltColor = new Color(140, 210, 255);
                    Vector2 from = Position;
                    // Starts the chain at target. Up to 7 hops run, with multipliers 1, 1.25 …
                    // 2.5. The chain stops early when no next enemy qualifies.
                    Enemy current = target;
                    var struck = new HashSet<int>();
                    float multiplier = 1f;
                    for (int hop = 0; hop < 7 && current != null; hop++)
                    {
                        var to = GetPosition(current);
                        // The first arc is drawn thicker (2) than later hops (1.5), and each arc
                        // starts where the previous hit landed.
                        targeting.Particles?.SpawnLightningArc(from, to, boltColor, hop == 0 ? 2f : 1.5f);
                        targeting.Particles?.SpawnShockedStatic(to);
                        ApplyHitDamage(current, targeting.ComputeDamage(multiplier));
                        // After the hit, a surviving enemy has a 15% chance of a small knockback.
                        if (current.IsAlive() && GameSession.GetInstance().random.NextDouble() < 0.15)
                            GameSession.GetInstance().ApplyKnockback(current, 0.01f, 0.8f);
                        // Ids of hit enemies go into struck so the chain never returns to an enemy
                        // it already hit during this cast.
                        struck.Add(current.Id);
                        multiplier += 0.25f;
                        from = to;
                        Enemy next = null;
                        // Only candidates strictly closer than 300 units to the last hit position
                        // can be chosen, and the nearest of them wins.
                        float best = 300f;
                        // Candidates come from the whole active level, not from radius, and must
                        // be alive, targetable and not yet struck.
                        foreach (Enemy candidate in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                        {
                            if (!candidate.IsAlive() || !IsTargetable(candidate) || struck.Contains(candidate.Id)) continue;
                            float gap = Vector2.Distance(from, GetPosition(candidate));
                            if (gap < best) { best = gap; next = candidate; }
                        }
                        current = next;
                    }
                    return;
                }
                case var spell when spell == StringTable.Wi():
                {
                    // One carrier holds a single 2x damage value, computed once, that all eight
                    // meteors share.
                    var carrier = new DamageCarrier();
                    carrier.Targeting = targeting;
                    Random rng = GameSession.GetInstance().random;
                    var inRange = FindEnemiesInRange(Position, radius);
                    carrier.Damage = carrier.Targeting.ComputeDamage(2f);
                    for (int meteor = 0; meteor < 8; meteor++)
                    {
                        var strike = new MeteorStrike();
                        strike.Carrier = carrier;
                        // Each impact is fixed now at the position of a random in-range enemy.
                        // Repeats are possible. With no enemies in range it is a random point
                        // within ±250 units of Origin on each axis.
                        strike.Center = inRange.Count > 0
                            ? GetPosition(inRange[rng.Next(inRange.Count)])
                            : strike.Carrier.Targeting.Origin + new Vector2((float)(rng.NextDouble() - 0.5) * 500f, (float)(rng.NextDouble() - 0.5) * 500f);
                        // Meteor i fires at i × 0.25 s (0 to 1.75 s). Its ApplyEffects is queued
                        // 0.4 s after its Execute.
                        float delay = meteor * 0.25f;
                        delayedActions.Add(new() { Delay = delay, Callback = strike.Execute });
                        delayedActions.Add(new() { Delay = delay + 0.4f, Callback = strike.ApplyEffects });
                    }
                    FloatingTextManager.Show(StringTable.Wz() + GetLevel(), StringTable.wA(), Position + new Vector2(0f, -190f), Color.OrangeRed, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WO():
                {
                    // This branch only arms the spin: 1.5 s of timer, zero angle and tick timer,
                    // an empty HitEnemyIds set and 3x damage stored in SpinDamage. No enemy is
                    // damaged here.
                    SpinTimer = 1.5f;
                    SpinAngle = 0f;
                    SpinTickTimer = 0f;
                    HitEnemyIds.Clear();
                    SpinDamage = targeting.ComputeDamage(3f);
                    var spinColor = new Color(255, 120, 200);
                    targeting.Particles?.SpawnShockwaveRing(Position, 400f, spinColor, 0.5f, 12f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 20, spinColor, 1.6f);
                    FloatingTextManager.Show(StringTable.wa() + GetLevel(), StringTable.wB(), Position + new Vector2(0f, -190f), spinColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WL():
                {
                    var meteorState = new MeteorDamageState();
                    meteorState.Targeting = targeting;
                    // Enemies in radius are ordered with the targeting state's CompareByDistance.
                    // At most the first 10 of that order get a delayed hit.
                    var ordered = FindEnemiesInRange(Position, radius);
                    ordered.Sort(meteorState.Targeting.CompareByDistance);
                    meteorState.Tint = new Color(255, 150, 60);
                    meteorState.BaseDamage = meteorState.Targeting.ComputeDamage(1.5f);
                    // Both damage values (1.5x and 0.75x) are stored on the shared state that each
                    // ChainHitEffect keeps.
                    meteorState.ScaledDamage = meteorState.Targeting.ComputeDamage(0.75f);
                    for (int hitCount = Math.Min(10, ordered.Count), hitIndex = 0; hitIndex < hitCount; hitIndex++)
                    {
                        var hit = new ChainHitEffect();
                        hit.State = meteorState;
                        hit.Target = ordered[hitIndex];
                        hit.State.Targeting.Particles?.SpawnGlowingSpiralParticles(GetPosition(hit.Target), 6, hit.State.Tint, 0.9f);
                        // Hit k runs at BetaFactor + 0.1·k seconds, so the ten hits follow the
                        // sorted order at 0.1 s steps.
                        delayedActions.Add(new() { Delay = BetaFactor + hitIndex * 0.1f, Callback = hit.Execute });
                    }
                    FloatingTextManager.Show(StringTable.wb() + GetLevel(), StringTable.wC(), Position + new Vector2(0f, -190f), meteorState.Tint, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wr():
                {
                    var frostColor = new Color(150, 225, 255);
                    int caged = 0;
                    // Every enemy within a fixed 800 units is knocked back, whatever radius is
                    // passed in.
                    foreach (var u in FindEnemiesInRange(Position, 800f))
                    {
                        GameSession.GetInstance().ApplyKnockback(u, 0.01f, 2.5f);
                        // The post-increment lets values 0..11 pass, so at most 12 cages are drawn
                        // however many enemies were affected.
                        if (caged++ < 12) targeting.Particles?.SpawnCrystalCage(GetPosition(u), 2.5f, frostColor, 8, 90f, 140f);
                    }
                    // Arms the frost field at the caster's current position for 6.5 s, with its
                    // interval timer at zero.
                    FrostCenter = Position;
                    FrostTimer = 6.5f;
                    FrostInterval = 0f;
                    targeting.Particles?.SpawnSnowflakeBurst(Position, 800f, frostColor, 6);
                    targeting.Particles?.SpawnFrostShards(Position, 30, Color.LightCyan);
                    SpawnBlastWave(Position, 800f, frostColor);
                    FloatingTextManager.Show(StringTable.wc() + GetLevel(), StringTable.wD(), Position + new Vector2(0f, -190f), frostColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wo():
                {
                    var implodeColor = new Color(170, 90, 255);
                    // The implosion is anchored at targetPoint, not the caster. It runs 2 s with
                    // damage fixed now at 3x.
                    ImplosionCenter = targeting.Origin;
                    ImplosionTimer = 2f;
                    ImplosionTickTimer = 0f;
                    ImplosionDamage = targeting.ComputeDamage(3f);
                    targeting.Particles?.SpawnImplosion(targeting.Origin, 900f, 50, implodeColor);
                    targeting.Particles?.SpawnGlowingSpiralParticles(targeting.Origin, 16, implodeColor, 1.6f);
                    targeting.Particles?.SpawnShockwaveRing(targeting.Origin, 300f, implodeColor, 0.5f, 8f);
                    FloatingTextManager.Show(StringTable.WE() + GetLevel(), StringTable.wd(), targeting.Origin + new Vector2(0f, -120f), implodeColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wt():
                {
                    var coreColor = new Color(255, 235, 150);
                    // The aura centre is the caster's position at cast time, and the aura lasts 6
                    // s from phase zero.
                    BlastCenter = Position;
                    AuraTimer = 6f;
                    AuraPhase = 0f;
                    targeting.Particles?.SpawnDivinePillar(Position, 60, Color.White, coreColor, 640f, 80f);
                    SpawnBlastWave(Position, 700f, coreColor);
                    FloatingTextManager.Show(StringTable.VF() + GetLevel(), StringTable.wE(), Position + new Vector2(0f, -190f), coreColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WP():
                {
                    var chillColor = new Color(120, 220, 90);
                    // ComputeDamage(BetaFactor) divided by 3, at least 1, is passed as the last
                    // argument of ApplyStatus, together with 3 seconds.
                    long severDuration = Math.Max(1L, (long)(targeting.ComputeDamage(BetaFactor) / 3f));
                    long halfBonus = targeting.ComputeDamage(0.35f);
                    var chilled = FindEnemiesInRange(Position, radius);
                    int caged = 0;
                    foreach (var u in chilled)
                    {
                        var up = GetPosition(u);
                        GameSession.GetInstance().ApplyKnockback(u, 0.01f, 1.5f);
                        GameSession.GetInstance().ApplyStatus(u, 3f, severDuration);
                        if (caged++ < 12) targeting.Particles?.SpawnCrystalCage(up, 1.5f, chillColor, 8, 85f, 120f);
                        // Each chilled enemy splashes halfBonus onto up to 4 other living enemies
                        // of the same list within 200 units. In a tight group of 5, each enemy can
                        // take 4 splashes.
                        int halved = 0;
                        foreach (var v in chilled)
                        {
                            // ReferenceEquals skips the source enemy itself. Dead enemies and ones
                            // farther than 200 units are passed over without using up one of the 4
                            // slots.
                            if (ReferenceEquals(v, u) || !v.IsAlive() || Vector2.Distance(up, GetPosition(v)) > 200f) continue;
                            ApplyHitDamage(v, halfBonus);
                            if (++halved >= 4) break;
                        }
                    }
                    // Visuals use the smaller of radius and ChainRange. Damage and status used the
                    // full radius.
                    float rootRadius = Math.Min(radius, ChainRange);
                    targeting.Particles?.SpawnImplosion(Position, rootRadius, 40, chillColor);
                    SpawnBlastWave(Position, rootRadius, chillColor);
                    FloatingTextManager.Show(StringTable.we() + GetLevel(), StringTable.wF(), Position + new Vector2(0f, -190f), chillColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wp():
                {
                    var arcColor = new Color(190, 120, 255);
                    Vector2 far = targeting.Origin - Position;
                    // A zero offset would normalise to NaN, so a caster standing on targetPoint
                    // aims along +X instead.
                    if (far == Vector2.Zero) far = new Vector2(1f, 0f);
                    far.Normalize();
                    // The two motes sit 260 units to either side of the caster, perpendicular to
                    // the aim direction.
                    Vector2 perp = new Vector2(-far.Y, far.X) * 260f;
                    ArcaneMote weaver = new() { Position = Position + perp, Timer = 4f, Damage = targeting.ComputeDamage(2f) };
                    ArcaneMote twin = new() { Position = Position - perp, Timer = 4f, Damage = targeting.ComputeDamage(2f) };
                    // The motes are appended without clearing ArcaneMotes, so motes from earlier
                    // casts stay in the list.
                    ArcaneMotes.Add(weaver);
                    ArcaneMotes.Add(twin);
                    int weaverIndex = 0;
                    // Enemies within ChainRange alternate between the motes: even positions in the
                    // list are pulled to weaver, odd ones to twin.
                    foreach (var u in FindEnemiesInRange(Position, ChainRange))
                        GameSession.GetInstance().MoveActorTo(u, weaverIndex++ % 2 == 0 ? weaver.Position : twin.Position, 4f);
                    targeting.Particles?.SpawnShockwaveRing(weaver.Position, 400f, arcColor, 0.5f, 10f);
                    targeting.Particles?.SpawnShockwaveRing(twin.Position, 400f, arcColor, 0.5f, 10f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(weaver.Position, 12, arcColor, 1.3f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(twin.Position, 12, arcColor, 1.3f);
                    FloatingTextManager.Show(StringTable.wf() + GetLevel(), StringTable.wG(), Position + new Vector2(0f, -190f), arcColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wu():
                {
                    var pulseColor = new Color(140, 210, 255);
                    // This branch and several like it only set timers on the caster and play
                    // visuals; no damage is dealt here.
                    ShockTimer = 4f;
                    targeting.Particles?.SpawnShockedStatic(Position);
                    targeting.Particles?.SpawnNovaPulse(Position, 500f, pulseColor, 60, 480f, 30, 1.2f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 500f, pulseColor, 0.6f, 12f);
                    targeting.Particles?.SpawnDivinePillar(Position, 24, Color.White, pulseColor, 480f, 45f);
                    FloatingTextManager.Show(StringTable.wg() + GetLevel(), StringTable.wH(), Position + new Vector2(0f, -190f), pulseColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WJ():
                {
                    var recallColor = new Color(200, 150, 255);
                    ArcaneTimer = 3f;
                    CurseTickTimer = 0f;
                    targeting.Particles?.SpawnImplosion(Position, 300f, 24, recallColor);
                    targeting.Particles?.SpawnGlowingExplosionParticles(Position, 16, recallColor, 1.2f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 400f, recallColor, 0.5f, 10f);
                    FloatingTextManager.Show(StringTable.wh() + GetLevel(), StringTable.wI(), Position + new Vector2(0f, -190f), recallColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WS():
                {
                    var chorusColor = new Color(255, 200, 90);
                    // Adds 30% of GetSpawnTicks() to the bank, at least 1, and keeps the divine
                    // timer at no less than 6 s.
                    long tithe = Math.Max(1L, (long)(GetSpawnTicks() * 0.3));
                    DivineBank += tithe;
                    DivineTimer = Math.Max(DivineTimer, 6f);
                    // Flags a pending release, zeroes storedCharge, and raises FlashTimer to at
                    // least 6 s.
                    HasPendingRelease = true;
                    storedCharge = 0L;
                    FlashTimer = Math.Max(FlashTimer, 6f);
                    targeting.Particles?.SpawnNovaPulse(Position, 400f, chorusColor, 50, 440f, 24, 1f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 16, chorusColor, 1.4f);
                    FloatingTextManager.Show(StringTable.wi() + GetLevel(), StringTable.wJ(), Position + new Vector2(0f, -190f), chorusColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WQ():
                {
                    var purgeColor = new Color(120, 220, 255);
                    long stored = 0;
                    // Walks delayedDamage from the newest entry back, summing Item2 while the
                    // entry is at most 3 behind pulsePhase. The early break only gives the right
                    // window if Item1 does not decrease toward the end of the list.
                    for (int i = delayedDamage.Count - 1; i >= 0; i--)
                    {
                        if (pulsePhase - delayedDamage[i].Item1 > 3f) break;
                        stored += delayedDamage[i].Item2;
                    }
                    // Only a positive total is absorbed, and only then is the '+' amount shown.
                    if (stored > 0) AbsorbDamage(stored);
                    foreach (var u in FindEnemiesInRange(Position, 600f))
                        GameSession.GetInstance().ApplyKnockback(u, BetaFactor, 2f);
                    targeting.Particles?.SpawnImplosion(Position, 600f, 40, purgeColor);
                    targeting.Particles?.SpawnShockwaveRing(Position, 600f, purgeColor, 0.8f, 14f);
                    targeting.Particles?.SpawnGlowingUpwardParticles(Position, 16, Color.White, 1.8f);
                    if (stored > 0) FloatingTextManager.Show(StringTable.wj() + GetLevel(), '+', stored, Position + new Vector2(0f, -120f), purgeColor, false, false, null, false, false, 1f, false);
                    FloatingTextManager.Show(StringTable.wK() + GetLevel(), StringTable.wk(), Position + new Vector2(0f, -190f), purgeColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wl():
                {
                    var hailColor = new Color(160, 255, 220);
                    // Only arms NovaTimer for 3 s and plays the ring and spiral.
                    NovaTimer = 3f;
                    targeting.Particles?.SpawnShockwaveRing(Position, 260f, hailColor, 0.5f, 8f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 14, hailColor, 1.3f);
                    FloatingTextManager.Show(StringTable.wL() + GetLevel(), StringTable.wl(), Position + new Vector2(0f, -190f), hailColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WM():
                {
                    var veilColor = new Color(120, 160, 255);
                    implosionTimer = 2f;
                    implosionCharge = 0;
                    // Resets the implosion timer and charge, and stores 1x damage as the per-hit
                    // nova damage.
                    novaDamagePerHit = targeting.ComputeDamage(1f);
                    targeting.Particles?.SpawnImplosion(Position, 500f, 40, veilColor);
                    targeting.Particles?.SpawnShockwaveRing(Position, 500f, veilColor, 0.5f, 10f);
                    FloatingTextManager.Show(StringTable.wM() + GetLevel(), StringTable.wm(), Position + new Vector2(0f, -190f), veilColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Ws():
                {
                    var lineColor = new Color(140, 210, 255);
                    Vector2 axis = targeting.Origin - Position;
                    if (axis == Vector2.Zero) axis = new Vector2(1f, 0f);
                    axis.Normalize();
                    // The strike line is 600 units long, centred 300 units ahead and perpendicular
                    // to the aim. With targetPoint due right of the caster it runs from (300,
                    // −300) to (300, 300) relative to the caster.
                    Vector2 strikePoint = Position + axis * 300f;
                    Vector2 strikeNormal = new Vector2(-axis.Y, axis.X) * 300f;
                    arcStart = strikePoint - strikeNormal;
                    arcEnd = strikePoint + strikeNormal;
                    arcTimer = 4f;
                    arcPulseTimer = 0f;
                    // hitEnemyIds (lower case) belongs to the arc and is a separate field from
                    // HitEnemyIds used by the spin.
                    hitEnemyIds.Clear();
                    arcDamage = targeting.ComputeDamage(2f);
                    targeting.Particles?.SpawnLightningArc(arcStart, arcEnd, lineColor, 2.4f);
                    targeting.Particles?.SpawnShockedStatic(strikePoint);
                    FloatingTextManager.Show(StringTable.wN() + GetLevel(), StringTable.wn(), strikePoint + new Vector2(0f, -120f), lineColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wm():
                {
                    var thornColor = new Color(150, 200, 255);
                    // Clearing FrostMotes first makes a recast replace the previous motes instead
                    // of adding three more.
                    FrostMotes.Clear();
                    for (int tIndex = 0; tIndex < 3; tIndex++)
                    {
                        // Three motes sit 120° apart on a 220-unit circle. Each starts with
                        // BetaFactor × index of cooldown, so they are staggered.
                        float angle = MathF.PI * 2f * tIndex / 3f;
                        FrostMotes.Add(new() { Position = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * 220f, Lifetime = 6f, Cooldown = BetaFactor * tIndex, Angle = angle });
                    }
                    targeting.Particles?.SpawnShockwaveRing(Position, 400f, thornColor, 0.5f, 10f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 18, thornColor, 1.5f);
                    FloatingTextManager.Show(StringTable.wO() + GetLevel(), StringTable.wo(), Position + new Vector2(0f, -190f), thornColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wq():
                {
                    var brandColor = new Color(255, 200, 90);
                    // A marker is appended at the caster's position with an 8 s lifetime and 0.2 s
                    // cooldown. Earlier markers are kept.
                    TargetMarkers.Add(new() { Position = Position, Lifetime = 8f, Cooldown = 0.2f });
                    targeting.Particles?.SpawnUpwardParticles(Position, 14, brandColor, 1f, 1f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 220f, brandColor, 0.4f, 8f);
                    FloatingTextManager.Show(StringTable.wP() + GetLevel(), StringTable.wp(), Position + new Vector2(0f, -190f), brandColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WV():
                {
                    var breathColor = new Color(255, 120, 40);
                    Vector2 seek = targeting.Origin - Position;
                    if (seek == Vector2.Zero) seek = new Vector2(1f, 0f);
                    seek.Normalize();
                    // The aim angle comes from Atan2. Four bolts leave at offsets of ±0.15 and
                    // ±0.45 radians (about ±8.6° and ±25.8°), each starting 60 units ahead.
                    float baseAngle = MathF.Atan2(seek.Y, seek.X);
                    float[] jetAngles = [-0.45f, -0.15f, 0.15f, 0.45f];
                    // This 0.5x value is stored as each bolt's Damage.
                    long burnDuration = targeting.ComputeDamage(0.5f);
                    foreach (float offset in jetAngles)
                    {
                        var dir = new Vector2(MathF.Cos(baseAngle + offset), MathF.Sin(baseAngle + offset));
                        SpinningBolts.Add(new() { Position = Position + dir * 60f, Velocity = dir, Lifetime = 3f, Damage = burnDuration });
                    }
                    targeting.Particles?.SpawnFlameJet(Position, 16);
                    FloatingTextManager.Show(StringTable.wQ() + GetLevel(), StringTable.wq(), Position + new Vector2(0f, -190f), breathColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wv():
                {
                    var stormColor = new Color(255, 90, 30);
                    // Arms a 5 s timer with pulse timer zero and 3x damage stored in
                    // flameNovaDamage.
                    flameTimer = 5f;
                    flamePulseTimer = 0f;
                    flameNovaDamage = targeting.ComputeDamage(3f);
                    TileMap grid = GameSession.GetInstance().Grid;
                    // A grid with positive parallax supplies its origin and parallax as centre and
                    // radius. Otherwise the caster's position and 1600 are used. The ring is drawn
                    // 400 inside that radius.
                    Vector2 epicenter = grid != null && grid.GetParallax() > 0f ? grid.GetOrigin() : Position;
                    float stormRadius = grid != null && grid.GetParallax() > 0f ? grid.GetParallax() : 1600f;
                    targeting.Particles?.SpawnFireNova(epicenter, stormRadius, 120);
                    targeting.Particles?.SpawnShockwaveRing(epicenter, stormRadius - 400f, stormColor, 0.9f, 24f);
                    GameSession.GetInstance().Camera2?.StartShake(6f, 0.4f);
                    FloatingTextManager.Show(StringTable.wR() + GetLevel(), StringTable.wr(), Position + new Vector2(0f, -190f), stormColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WW():
                {
                    var kiloColor = new Color(210, 175, 110);
                    Vector2 heading = targeting.Origin - Position;
                    // The length is taken before the zero check: the distance to targetPoint,
                    // capped at ChainRange. A zero heading gives a beam of length 0 along +X.
                    float span = Math.Min(ChainRange, heading.Length());
                    if (heading == Vector2.Zero) heading = new Vector2(1f, 0f);
                    heading.Normalize();
                    Vector2 beamStart = Position;
                    Vector2 beamEnd = Position + heading * span;
                    Vector2 perpendicular = new Vector2(-heading.Y, heading.X);
                    long chasmDuration = targeting.ComputeDamage(4f);
                    int glimmered = 0;
                    foreach (var u in FindEnemiesInRange(Position, 2000f))
                    {
                        var up = GetPosition(u);
                        // Projecting onto the heading and clamping to [0, span] gives the nearest
                        // point on the beam segment.
                        float along = MathHelper.Clamp(Vector2.Dot(up - beamStart, heading), 0f, span);
                        var nearest = beamStart + heading * along;
                        float across = Vector2.Distance(up, nearest);
                        // Enemies within 120 + 0.5·Level of the beam take 4x damage, so level 40
                        // widens the band to 140. Those farther out but within 600 are pushed away
                        // from the beam instead.
                        if (across <= 120f + u.Level * 0.5f) { ApplyHitDamage(u, chasmDuration); targeting.Particles?.SpawnUpwardParticles(up, 8, kiloColor, 1f, 1f); }
                        else if (across <= 600f)
                        {
                            // The sign of the dot product with the perpendicular picks the side to
                            // push toward. An enemy exactly on the line (sign 0) is pushed to the
                            // positive side.
                            float side = Math.Sign(Vector2.Dot(up - nearest, perpendicular));
                            if (side == 0f) side = 1f;
                            GameSession.GetInstance().SetActorVelocity(u, perpendicular * side * 500f);
                            if (glimmered++ < 14) targeting.Particles?.SpawnGlowingParticles(up, 3, kiloColor, 0.7f);
                        }
                    }
                    targeting.Particles?.SpawnTracerLine(beamStart, beamEnd, Color.White, 22);
                    targeting.Particles?.SpawnTracerLine(beamStart + perpendicular * 30f, beamEnd + perpendicular * 30f, kiloColor, 16);
                    targeting.Particles?.SpawnTracerLine(beamStart - perpendicular * 30f, beamEnd - perpendicular * 30f, kiloColor, 16);
                    for (int segment = 1; segment <= 4; segment++)
                    {
                        // Shockwaves are placed at 1/4, 2/4, 3/4 and the full span along the beam.
                        Vector2 blossom = beamStart + heading * (span * segment / 4f);
                        targeting.Particles?.SpawnMeteorShockwave(blossom, 260f, kiloColor, new Color(120, 90, 50), 0.9f);
                    }
                    GameSession.GetInstance().Camera2?.StartShake(9f, 0.45f);
                    FloatingTextManager.Show(StringTable.wS() + GetLevel(), StringTable.ws(), Position + new Vector2(0f, -190f), kiloColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wj():
                {
                    var verdantColor = new Color(255, 150, 60);
                    // Queues 20 meteors from a zero timer, with damage fixed now at 2x.
                    meteorsToSpawn = 20;
                    meteorTimer = 0f;
                    meteorDamage = targeting.ComputeDamage(2f);
                    targeting.Particles?.SpawnGlowingUpwardParticles(Position, 20, verdantColor, 2f);
                    FloatingTextManager.Show(StringTable.wT() + GetLevel(), StringTable.wt(), Position + new Vector2(0f, -190f), verdantColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WK():
                {
                    var meteorColor = new Color(200, 190, 160);
                    // Starts a 5 s channel, zeroing frostTimer and healingTimer and clearing
                    // pushVelocity.
                    ChannelTimer = 5f;
                    frostTimer = 0f;
                    healingTimer = 0f;
                    pushVelocity = Vector2.Zero;
                    targeting.Particles?.SpawnMeteorShockwave(Position, 400f, meteorColor, new Color(120, 90, 50), 1.2f);
                    targeting.Particles?.SpawnUpwardParticles(Position, 20, meteorColor, 1.4f, 1f);
                    GameSession.GetInstance().Camera2?.StartShake(7f, 0.4f);
                    FloatingTextManager.Show(StringTable.wU() + GetLevel(), StringTable.wu(), Position + new Vector2(0f, -260f), meteorColor, false, false, null, false, false, 1.6f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WI():
                {
                    var coldColor = new Color(120, 120, 200);
                    ChillTimer = 4f;
                    frostSpawnTimer = 0f;
                    frostDamageTimer = 0f;
                    // Resets the chill spawn and damage timers and empties frostZones, so zones
                    // from an earlier cast are dropped.
                    frostZones.Clear();
                    targeting.Particles?.SpawnImplosion(Position, 300f, 24, coldColor);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 14, coldColor, 1.3f);
                    FloatingTextManager.Show(StringTable.wV() + GetLevel(), StringTable.wv(), Position + new Vector2(0f, -190f), coldColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WR():
                {
                    var surgeColor = new Color(220, 40, 60);
                    // drainBonus is set to 6 and the accumulator is reset to zero.
                    drainBonus = 6f;
                    drainAccumulator = 0f;
                    targeting.Particles?.SpawnImplosion(Position, 260f, 24, surgeColor);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 12, surgeColor, 1.2f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 300f, surgeColor, 0.5f, 10f);
                    FloatingTextManager.Show(StringTable.wW() + GetLevel(), StringTable.ww(), Position + new Vector2(0f, -190f), surgeColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WX():
                {
                    var wrathColor = new Color(255, 215, 90);
                    int lashed = 0;
                    foreach (Building ally in GameSession.GetInstance().BuildingsByCell.Values)
                    {
                        // Only buildings that have health, whose Group equals the caster's level
                        // and that pass IsOrdinaryBuilding take part.
                        if (ally == null || !ally.HasHealth() || ally.Group != GetLevel() || !IsOrdinaryBuilding(ally)) continue;
                        var ap = ally.GetAnchorPoint();
                        Enemy nearest = null;
                        // Each building looks for the nearest living targetable enemy strictly
                        // within 2500 units of its anchor point.
                        float best = 2500f;
                        foreach (Enemy u in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                        {
                            if (!u.IsAlive() || !IsTargetable(u)) continue;
                            float gap = Vector2.Distance(ap, GetPosition(u));
                            if (gap < best) { best = gap; nearest = u; }
                        }
                        // Every eligible building gets Aggro of at least 5, even when no enemy was
                        // found. Only a found enemy receives the volley.
                        ally.Aggro = Math.Max(ally.Aggro, 5f);
                        if (nearest != null) ally.FireVolley(nearest, 5);
                        // lashed rises for every eligible building but visuals stop after 16. The
                        // final text checks only whether any building was eligible.
                        if (lashed++ < 16)
                        {
                            targeting.Particles?.SpawnGlowingUpwardParticles(ap, 8, wrathColor, 1.4f);
                            targeting.Particles?.SpawnTracerLine(Position, ap, wrathColor, 8);
                        }
                    }
                    targeting.Particles?.SpawnShockwaveRing(Position, 700f, wrathColor, 0.7f, 14f);
                    targeting.Particles?.SpawnNovaPulse(Position, 700f, wrathColor, 60, 500f, 30, 1.2f);
                    FloatingTextManager.Show(StringTable.wX() + GetLevel(), lashed > 0 ? StringTable.wY() : StringTable.wx(), Position + new Vector2(0f, -190f), wrathColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Ww():
                {
                    var aegisColor = new Color(140, 255, 170);
                    // healAuraLevel is set to 5 and the bolt cooldown to zero.
                    healAuraLevel = 5f;
                    healBoltCooldown = 0f;
                    targeting.Particles?.SpawnShockwaveRing(Position, 600f, aegisColor, 0.6f, 10f);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 12, aegisColor, 1.2f);
                    FloatingTextManager.Show(StringTable.wy() + GetLevel(), StringTable.wZ(), Position + new Vector2(0f, -190f), aegisColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WD():
                {
                    var citadelColor = new Color(120, 220, 255);
                    TileMap keep = GameSession.GetInstance().Grid;
                    // Enemies within 6000 units are gathered once and reused for all 72 sample
                    // points below.
                    var citadelSweep = FindEnemiesInRange(Position, 6000f);
                    Vector2 kernel = Position;
                    float farthest = -1f;
                    if (keep != null && keep.GetParallax() > 0f)
                    {
                        var keepCenter = keep.GetOrigin();
                        float keepRadius = keep.GetParallax();
                        for (int ring = 1; ring <= 3; ring++)
                        {
                            // Samples 3 rings at 0.28, 0.56 and 0.84 of the grid radius, with 24
                            // spokes each, 15° apart.
                            float glimpse = keepRadius * 0.28f * ring;
                            for (int spoke = 0; spoke < 24; spoke++)
                            {
                                float dial = MathF.PI * 2f * spoke / 24f;
                                var glance = keepCenter + new Vector2(MathF.Cos(dial), MathF.Sin(dial)) * glimpse;
                                // For each sample, the distance to its nearest enemy is found, and
                                // the sample with the largest such distance becomes the
                                // destination. Starting farthest at −1 makes the first sample win
                                // before any comparison fails. With no enemies, distance to the
                                // caster is used instead.
                                float faintest = float.MaxValue;
                                foreach (var u in citadelSweep)
                                    faintest = Math.Min(faintest, Vector2.Distance(glance, GetPosition(u)));
                                if (citadelSweep.Count == 0) faintest = Vector2.Distance(glance, Position);
                                if (faintest > farthest) { farthest = faintest; kernel = glance; }
                            }
                        }
                    }
                    else
                    {
                        // Without a grid radius the caster moves 600 units directly away from
                        // target, or straight up (0, −1) when there is no target or it stands on
                        // the caster.
                        Vector2 wander = target != null ? Position - GetPosition(target) : new Vector2(0f, -1f);
                        if (wander == Vector2.Zero) wander = new Vector2(0f, -1f);
                        wander.Normalize();
                        kernel = Position + wander * 600f;
                    }
                    if (keep != null)
                    {
                        // The destination is snapped to its tile by truncating division. The
                        // nearest open cell is found, with 12 passed as the search argument, and
                        // the caster lands at that cell's centre.
                        var inHall = new Point((int)(kernel.X / keep.GetTileSize()), (int)(kernel.Y / keep.GetTileSize()));
                        var exit = keep.FindNearestOpenCell(inHall, 12);
                        kernel = new Vector2(exit.X * keep.GetTileSize() + keep.GetTileSize() / 2f, exit.Y * keep.GetTileSize() + keep.GetTileSize() / 2f);
                    }
                    // The start position is captured before Relocate so the tracer can join the
                    // old and new positions. cooldownTimer is set to 2 s after the move.
                    var start = Position;
                    targeting.Particles?.SpawnImplosion(start, 300f, 24, citadelColor);
                    Relocate(kernel);
                    cooldownTimer = 2f;
                    targeting.Particles?.SpawnTracerLine(start, Position, Color.White, 14);
                    targeting.Particles?.SpawnDivinePillar(Position, 30, Color.White, citadelColor, 520f, 50f);
                    FloatingTextManager.Show(StringTable.wz() + GetLevel(), StringTable.XA(), Position + new Vector2(0f, -190f), citadelColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WT():
                {
                    var quarryColor = new Color(175, 205, 235);
                    var marks = FindEnemiesInRange(Position, 700f);
                    long seized = 0;
                    // The session's elapsed seconds plus 8 are stored on each enemy's ChainSpread.
                    double haltSeconds = GameSession.GetInstance().GetElapsedTime().TotalSeconds + 8;
                    foreach (var u in marks)
                    {
                        // Integer division halves NetValue. Each enemy adds its half plus 10 to
                        // seized, so a NetValue of 101 gives 50 and adds 60.
                        long extracted = u.NetValue() / 2;
                        u.ArmorPiercing = extracted;
                        u.ChainSpread = haltSeconds;
                        u.AddStacks(4);
                        seized += extracted + 10;
                        var up = GetPosition(u);
                        targeting.Particles?.SpawnTracerLine(up, Position, quarryColor, 10);
                        targeting.Particles?.SpawnGlowingExplosionParticles(up, 5, quarryColor, 0.8f);
                    }
                    // ComboCounter is replaced by this cast's total, not added to, and
                    // EmpowerTimer runs for 8 s.
                    ComboCounter = seized;
                    EmpowerTimer = 8f;
                    targeting.Particles?.SpawnImplosion(Position, 420f, 22, quarryColor);
                    targeting.Particles?.SpawnShockwaveRing(Position, 700f, quarryColor, 0.6f, 14f);
                    targeting.Particles?.SpawnDivinePillar(Position, 24, Color.White, quarryColor, 460f, 45f);
                    GameSession.GetInstance().Camera2?.StartShake(4f, 0.25f);
                    // seized can only be zero or less when no enemy was marked, or when extracted
                    // values are negative, and then the other message is shown.
                    FloatingTextManager.Show(StringTable.Xa() + GetLevel(), seized <= 0 ? StringTable.XB() : StringTable.Xb() + seized, Position + new Vector2(0f, -190f), quarryColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WU():
                {
                    OrbitTimer = 5f;
                    var coreColor = new Color(130, 255, 150);
                    var rimColor = new Color(90, 60, 140);
                    targeting.Particles?.SpawnNovaPulse(Position, 800f, rimColor, 40, 420f, 24, 1f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 600f, coreColor, 0.7f, RingWidth);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 24, coreColor, 1.6f);
                    targeting.Particles?.SpawnDivinePillar(Position, 26, coreColor, rimColor, 520f, 50f);
                    GameSession.GetInstance().Camera2?.StartShake(4f, BetaFactor);
                    FloatingTextManager.Show(StringTable.XC() + GetLevel(), StringTable.Xc(), Position + new Vector2(0f, -190f), coreColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.WN():
                {
                    var executeColor = new Color(200, 40, 70);
                    // Up to the 6 enemies nearest to targetPoint within 900 units are chained,
                    // after sorting with CompareByDistanceSquared.
                    var victims = FindEnemiesInRange(targeting.Origin, 900f);
                    victims.Sort(targeting.CompareByDistanceSquared);
                    ChainedEnemies.Clear();
                    for (int victimIndex = 0; victimIndex < victims.Count && ChainedEnemies.Count < 6; victimIndex++)
                        ChainedEnemies.Add(victims[victimIndex]);
                    // With fewer than 2 enemies the chain is cleared and only a small ring plays.
                    // The timers stay unarmed.
                    if (ChainedEnemies.Count < 2)
                    {
                        ChainedEnemies.Clear();
                        targeting.Particles?.SpawnShockwaveRing(targeting.Origin, 300f, executeColor, 0.4f, 8f);
                        return;
                    }
                    ChainTimer = 5f;
                    ChainTickTimer = 0f;
                    foreach (var u in ChainedEnemies)
                    {
                        var up = GetPosition(u);
                        targeting.Particles?.SpawnImplosion(up, 160f, 8, executeColor);
                        targeting.Particles?.SpawnGlowingExplosionParticles(up, 6, executeColor, 0.9f);
                        // Each chained enemy's label uses a StringTable value joined with that
                        // enemy's Id.
                        FloatingTextManager.Show(StringTable.XD() + u.Id, StringTable.Xd(), up + new Vector2(0f, -110f), executeColor, false, false, null, false, false, 1f, false, 0f);
                    }
                    GameSession.GetInstance().Camera2?.StartShake(3f, 0.2f);
                    FloatingTextManager.Show(StringTable.XE() + GetLevel(), StringTable.Xe(), Position + new Vector2(0f, -190f), executeColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wn():
                {
                    GlowTimer = 6f;
                    var jubilantColor = new Color(255, 215, 90);
                    targeting.Particles?.SpawnGlowingSpiralParticles(Position, 28, jubilantColor, 1.8f);
                    targeting.Particles?.SpawnDivinePillar(Position, 24, Color.White, jubilantColor, 480f, 45f);
                    targeting.Particles?.SpawnGlowingUpwardParticles(Position, 14, jubilantColor, 1.5f);
                    FloatingTextManager.Show(StringTable.XF() + GetLevel(), StringTable.Xf(), Position + new Vector2(0f, -190f), jubilantColor, false, false, null, false, false, 1.4f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.Wk():
                {
                    // Sets the session-wide glowTimer, not a field of the caster.
                    GameSession.GetInstance().glowTimer = 4f;
                    var siegeColor = new Color(120, 230, 255);
                    targeting.Particles?.SpawnImplosion(Position, 600f, 30, siegeColor);
                    targeting.Particles?.SpawnShockwaveRing(Position, 900f, siegeColor, 0.8f, 20f);
                    targeting.Particles?.SpawnShockwaveRing(Position, 1400f, Color.White, 1.1f, 14f);
                    targeting.Particles?.SpawnNovaPulse(Position, ChainRange, siegeColor, 50, 520f, 30, 1.2f);
                    targeting.Particles?.SpawnDivinePillar(Position, 34, Color.White, siegeColor, 620f, 60f);
                    GameSession.GetInstance().Camera2?.StartShake(6f, 0.4f);
                    FloatingTextManager.Show(StringTable.XG() + GetLevel(), StringTable.Xg(), Position + new Vector2(0f, -190f), siegeColor, false, false, null, false, false, 1.5f, false, 0f);
                    return;
                }
                case var spell when spell == StringTable.J():
                {
                    long firebreakDamage = targeting.ComputeDamage(3.5f);
                    var rng = GameSession.GetInstance().random;
                    for (int bolt = 0; bolt < 5; bolt++)
                    {
                        // The five falling meteors are visuals only. Each lands at a random point
                        // within 220 units of targetPoint and starts 160 right and 560 above its
                        // impact.
                        float heading = (float)(rng.NextDouble() * MathHelper.TwoPi);
                        var impact = targeting.Origin + new Vector2(MathF.Cos(heading), MathF.Sin(heading)) * (float)(rng.NextDouble() * 220);
                        targeting.Particles?.SpawnMeteorFallParticles(impact + new Vector2(160f, -560f), impact, 6, Color.White, Color.OrangeRed);
                    }
                    // All damage is one 3.5x area hit of radius 300 around targetPoint, passing
                    // the source map and 8 as the last argument.
                    DamageInArea(targeting.Origin, 300f, firebreakDamage, 0f, targeting.Source, 8);
                    SpawnBlastWave(targeting.Origin, 300f, Color.Orange);
                    GameSession.GetInstance().Camera2?.StartShake(6f, 0.35f);
                    return;
                }
                // An unmatched tooltip breaks out of the switch and reaches the same fallback as a
                // null target or empty tooltip.
                default:
                    break;
            }
        // Fallback damage is the larger of three times the item's Weight and GetCriticalDamage(),
        // truncated to long. Weight 50 with critical damage 120 gives 150.
        long fallbackDamage = (long)Math.Max(targeting.Stats.Weight * 3d, (double)GetCriticalDamage());
        SpawnTetherBeam(Position, targeting.Origin, textColor);
        SpawnBurstEffect(targeting.Origin, textColor, 1.6f);

        // The fallback blast and damage share a 170-unit radius around targetPoint. The last
        // DamageInArea argument is 5 here, against 8 in the branch above.
        SpawnBlastWave(targeting.Origin, 170f, textColor);
        DamageInArea(targeting.Origin, 170f, fallbackDamage, 0f, targeting.Source, 5);
    }
}
