/*
 * Resolves one ability cast for a Caster. CastSpell checks whether the named upgrade may be used,
 * stamps its cooldown and builds one damage figure from trait and stat bonuses. It then clamps the
 * aim point to a reach and runs the branch chosen by the upgrade's Profile. A CasterContext built
 * at the start carries the owner, map, particle system, tint and range multiplier into every
 * branch and into the helper objects queued on delayedActions, so delayed hits read the same
 * values as the instant ones. Branches deal damage at once, queue timed callbacks or set timer
 * fields on the Caster; shared follow-ups then run against one chosen center.
 */
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using static System.Formats.Asn1.AsnWriter;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Xna.Framework.Media;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using Myra.Graphics2D.Brushes;
using Myra.Graphics2D.TextureAtlases;

namespace Core;

public partial class Caster
{
    /// <summary>
    /// Returns false when the upgrade is null, the caster is dead, the name is not unlocked or
    /// GetTraitMultiplier for the name is positive. A curse or FrostTimer4 also refuses, but shows
    /// feedback first. Every refusal happens before buffTimers is written, and every other path
    /// returns true at the end. The target may be pulled toward the caster by the reach clamp. The
    /// map becomes context.Source, which the wall sliding, targeting and area damage below receive.
    /// </summary>
    public bool CastSpell(Upgrade upgrade, Vector2 target, TileMap map)
    {
        // The context is created before the guard checks, so Owner and Source are already set when
        // later branches hand it on. On a refused cast it is simply dropped.
        CasterContext context = new CasterContext();
        context.Owner = this;
        context.Source = map;
        if (upgrade is null || IsDead2())
        {
            return false;
        }
        if (!UnlockedAbilities.Contains(upgrade.Name))
        {
            return false;
        }
        // Any positive value here blocks this name. This check is separate from the buffTimers
        // entry written further down.
        if (GetTraitMultiplier(upgrade.Name) > 0f)
        {
            return false;
        }
        // From here on, upgrade is the value returned by WithLevel for the caster's current rank.
        // Cooldown, Damage, Range and Duration read below are therefore the ranked figures.
        upgrade = upgrade.WithLevel(GetAbilityRank(upgrade.Name));
        // Either status refuses the cast before the cooldown is stamped, so a blocked attempt
        // costs no cooldown. Frost decides the color and text when both timers run.
        if (curseTimer > 0f || FrostTimer4 > 0f)
        {
            bool frozen = FrostTimer4 > 0f;
            Color color = (frozen ? new Color(150, 215, 255) : new Color(170, 90, 255));
            GameSession.GetInstance().GetParticleSystem()?.SpawnImplosion(Position, 160f, 10, color);
            FloatingTextManager.Show($"{StringTable.Xq()}{GetLevel()}", frozen ? StringTable.bY() : StringTable.Vp(), Position, color);
            return false;
        }
        // Any number of TimeDilation stacks counts once. The stored cooldown becomes 60%, so a 10
        // s cooldown is written as 6 s, and the damage doubles with a floor of 1.
        bool overdrive = CountTrait(ItemTrait.TimeDilation) > 0;
        // The cooldown is stamped before damage is built. Even a branch that later finds no target
        // has still consumed it.
        buffTimers[upgrade.Name] = (overdrive ? (upgrade.Cooldown * 0.6f) : upgrade.Cooldown);
        // Bonus order matters because each multiplier compounds on the previous result:
        // TimeDilation, TyrantsFocus, Unyielding, ArchmagesPact, then the additive Overflow term,
        // then the shared amplify factor, then the blood ritual. For example, base 100 with
        // overdrive and a 0.3 focus bonus gives 200, then 260, before the next step.
        long damage = GetCriticalDamage();
        if (overdrive)
        {
            damage = Math.Max(1L, (long)(damage * 2.0));
        }
        context.Particles = GameSession.GetInstance().GetParticleSystem();
        context.Tint = GetHeroColor(upgrade);
        // timedModifiers holds a per-name value that scales this bonus. It is reset to 0 for this
        // name right after, whether or not the trait is owned.
        int patience = CountTrait(ItemTrait.TyrantsFocus);
        if (patience > 0 && timedModifiers.TryGetValue(upgrade.Name, out var waited) && waited > 0f)
        {
            // The bonus is 0.1 per stack times the stored value, capped at 50%. With 2 stacks and
            // a stored 1.5 the bonus is 0.3, so damage 1000 becomes 1300. The 0.49 test fires the
            // extra effect only at the cap, with room for float rounding.
            float bonus = Math.Min(0.5f, 0.1f * patience * waited);
            damage = Math.Max(1L, (long)(damage * (1.0 + bonus)));
            if (bonus >= 0.49f)
            {
                context.Particles?.SpawnGlowingSpiralParticles(Position, 10, new Color(200, 140, 255), 1.3f);
                FloatingTextManager.Show($"{StringTable.XR()}{GetLevel()}", StringTable.Xr(), Position + new Vector2(0f, -230f), new Color(200, 140, 255), false, false, null, false, false, 1.5f, false, 0f);
            }
        }
        // Clearing after the read means the next cast of the same name starts again from zero.
        timedModifiers[upgrade.Name] = 0f;
        int vigor = CountTrait(ItemTrait.Unyielding);
        // Unyielding applies when elapsed ticks are at least 80% of spawn ticks; with spawn 1000
        // the caster needs 800 or more. The GetSpawnTicks() > 0 test stops a zero spawn count from
        // passing trivially. Each stack adds BetaFactor to the multiplier.
        if (vigor > 0 && GetSpawnTicks() > 0 && GetElapsedTicks() >= (long)(GetSpawnTicks() * 0.8f))
        {
            damage = Math.Max(1L, (long)(damage * (1.0 + BetaFactor * vigor)));
            context.Particles?.SpawnGlowingUpwardParticles(Position, 8, new Color(255, 240, 170), 1.4f);
        }
        // SpiralAuraShown is one-shot. It is cleared on every cast that sees it, even without
        // ArchmagesPact stacks, so the bonus cannot be saved for a later cast. Each stack adds
        // 50%.
        if (SpiralAuraShown)
        {
            SpiralAuraShown = false;
            int sigil = CountTrait(ItemTrait.ArchmagesPact);
            if (sigil > 0)
            {
                damage = Math.Max(1L, (long)(damage * (1.0 + 0.5f * sigil)));
                context.Particles?.SpawnGlowingSpiralParticles(Position, 10, AuraColor, 1.3f);
                FloatingTextManager.Show($"{StringTable.XS()}{GetLevel()}", StringTable.Xs(), Position + new Vector2(0f, -210f), AuraColor, false, false, null, false, false, 1.3f, false, 0f);
            }
        }
        // Overflow adds a flat term rather than a multiplier. The term is the time offset times
        // 0.12 with an active layout, or 0.08 without, times the stat multiplier, and at least 1.
        // An offset of 500 at multiplier 1 adds 60 or 40. Amplify runs afterward, so this term is
        // scaled too.
        if (IsStatUnlocked(Direction.Overflow) && GetTimeOffset() > 0)
        {
            damage += Math.Max(1L, (long)(GetTimeOffset() * (GameSession.GetInstance().HasActiveLayout() ? 0.12 : 0.08) * GetStatMultiplier(Direction.Overflow)));
        }
        // Amplify from the stat and from an active Empower buff are summed and applied once.
        // Empower's FrostTimer2 and empowerBonus are set by the Empower case further down. Summing
        // means 0.2 and 0.3 give ×1.5, not ×1.56.
        float amplify = 0f;
        if (IsStatUnlocked(Direction.Amplify))
        {
            amplify += BetaFactor * GetStatMultiplier(Direction.Amplify);
        }
        if (FrostTimer2 > 0f)
        {
            amplify += empowerBonus;
        }
        if (amplify > 0f)
        {
            damage = Math.Max(1L, (long)(damage * (1.0 + amplify)));
            if (FrostTimer2 > 0f)
            {
                context.Particles?.SpawnGlowingSpiralParticles(Position, 8, ArcaneColor, 1.1f);
            }
        }
        // Conductor cuts the remaining time of each other ability still cooling down. The cut is
        // 15% of that ability's catalog cooldown per stack, with 10 s assumed when the name is not
        // found. Two stacks take 3 s off a 10 s ability, clamped at 0. Casts with isEchoCast set
        // skip the refund.
        int cascade = CountTrait(ItemTrait.Conductor);
        if (cascade > 0 && !isEchoCast)
        {
            string[] keys = AbilityKeys;
            foreach (string key in keys)
            {
                // Skips empty slots, the ability being cast (its timer was just set) and names
                // with no positive time left.
                if (!string.IsNullOrEmpty(key) && !(key == upgrade.Name) && buffTimers.TryGetValue(key, out var remaining) && !(remaining <= 0f))
                {
                    float reduction = (UpgradeCatalog.FindByName(key)?.Cooldown ?? 10f) * 0.15f * cascade;
                    buffTimers[key] = Math.Max(0f, remaining - reduction);
                }
            }
            context.Particles?.SpawnGlowingSpiralParticles(Position, 6, new Color(200, 140, 255), 1f);
        }
        // The blood ritual raises damage by 60% on every cast, isEchoCast included. Only a cast
        // without isEchoCast pays its cost.
        if (HasBloodRitual)
        {
            damage = Math.Max(1L, (long)(damage * 1.6));
            if (!isEchoCast)
            {
                // The cost is 5% of spawn ticks, at least 1, but never more than elapsed minus 1,
                // so elapsed ticks cannot drop below 1. Spawn 1000 and elapsed 30 cost 29. Elapsed
                // 1 costs 0, which skips the payment and its effects.
                long cost = Math.Min(Math.Max(1L, (long)(GetSpawnTicks() * 0.05)), Math.Max(0L, GetElapsedTicks() - 1));
                if (cost > 0)
                {
                    SetElapsedTicks(GetElapsedTicks() - cost);
                    Color bloodColor = new Color(200, 30, 50);
                    context.Particles?.SpawnImplosion(Position, 220f, 22, bloodColor);
                    context.Particles?.SpawnGlowingSpiralParticles(Position, 8, bloodColor, 1f);
                    FloatingTextManager.Show($"{StringTable.XT()}{GetLevel()}", '-', cost, Position + new Vector2(0f, -130f), bloodColor, false, false, null, false, false, 1f, false);
                }
            }
        }
        ShowHeroLabel(upgrade, context.Tint);
        // Only archers scale range from ScaledDamage, at 600 per ×1.0; ScaledDamage 900 gives
        // range ×1.5. Other classes use the upgrade's Range as given.
        bool isArcher = GetHeroClass() == HeroClass.Archer;
        float rangeScale = (isArcher ? (ScaledDamage() / 600f) : 1f);
        float radius = upgrade.Range * rangeScale;
        // IsCritical records whether a layout is active. It widens the reach below and travels on
        // the context into every later helper.
        context.IsCritical = GameSession.GetInstance().HasActiveLayout();
        // Each WideCast stack adds 0.15 to the context multiplier. It is set before radius passes
        // through ScaleDamage, and the cases that later pass upgrade.Range to ScaleDamage use this
        // same context.
        context.Multiplier = 1f + 0.15f * CountTrait(ItemTrait.WideCast);
        radius = context.ScaleDamage(radius);
        // Reach follows ScaledDamage, and the listed movement and targeted profiles get a floor.
        // Blink gets 450, Dash and VoidZone 700, LeapSlam 650, and the rest listed 500. Unlisted
        // profiles use ScaledDamage alone.
        float maxReach = upgrade.Profile switch
        {
            Category.Blink => Math.Max(ScaledDamage(), 450f),
            Category.Dash => Math.Max(ScaledDamage(), 700f),
            Category.VoidZone => Math.Max(ScaledDamage(), 700f),
            Category.Assault => Math.Max(ScaledDamage(), 500f),
            Category.Implosion => Math.Max(ScaledDamage(), 500f),
            Category.ChainBolt => Math.Max(ScaledDamage(), 500f),
            Category.Tether => Math.Max(ScaledDamage(), 500f),
            Category.LeapSlam => Math.Max(ScaledDamage(), 650f),
            Category.Execute => Math.Max(ScaledDamage(), 500f),
            _ => ScaledDamage(),
        };
        if (context.IsCritical)
        {
            maxReach = Math.Max(maxReach, ChainRange);
        }
        // A target beyond reach is moved back along the same direction to exactly maxReach; a
        // point 1000 away with reach 500 lands halfway. Targets within reach, including one on the
        // caster, are left as they are, so Normalize never sees a zero vector.
        Vector2 offset = target - Position;
        if (offset.Length() > maxReach)
        {
            offset.Normalize();
            target = Position + offset * maxReach;
        }
        // The layout-only chain call and the two dialog notifications get the clamped target,
        // matching the point the branches below use.
        if (GameSession.GetInstance().HasActiveLayout())
        {
            global::Core.ChainLightning.ChainFrom(target);
        }
        GameSession.GetInstance().ActiveDialog?.SendNamedEffect(GetLevel(), upgrade.Name, Position, target);
        GameSession.GetInstance().ActiveDialog2?.SendEffectAt(upgrade.Name, Position, target);
        // EchoActive stays true from here to the end, covering the branch and all follow-ups. The
        // earlier returns leave it unchanged.
        EchoActive = true;
        // The Singularity pre-pull runs only for the listed area profiles and only when the radius
        // is positive. Self-centred profiles pull toward the caster, the rest toward the target.
        bool pullFirst = CountTrait(ItemTrait.Singularity) > 0 && radius > 0f;
        if (pullFirst)
        {
            pullFirst = upgrade.Profile is Category.Blast or Category.Blizzard or Category.Inferno or Category.Thunderbolt or Category.Blink or Category.Taunt or Category.Earthquake or Category.BloodPact;
        }
        if (pullFirst)
        {
            bool selfCentered = upgrade.Profile is Category.Inferno or Category.Taunt or Category.Earthquake or Category.BloodPact;
            Vector2 pullCenter = (selfCentered ? Position : target);
            Color pullColor = new Color(170, 90, 255);
            int pulled = 0;
            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (!enemy.IsAlive() || !IsTargetable(enemy))
                {
                    continue;
                }
                Vector2 enemyPosition = GetPosition(enemy);
                float distance = Vector2.Distance(pullCenter, enemyPosition);
                // Enemies within 60 units are skipped, which also keeps 60/distance bounded. The
                // velocity covers the gap less 60 units: at distance 300 it is 0.8 of the offset,
                // 240 units toward the center.
                if (!(distance > radius) && !(distance < 60f))
                {
                    GameSession.GetInstance().SetActorVelocity(enemy, (pullCenter - enemyPosition) * (1f - 60f / distance));
                    // The post-increment counts every pulled enemy but draws tracers only for the
                    // first 12.
                    if (pulled++ < 12)
                    {
                        context.Particles?.SpawnTracerLine(enemyPosition, pullCenter, pullColor, 6);
                    }
                }
            }
            if (pulled > 0)
            {
                context.Particles?.SpawnImplosion(pullCenter, radius, 40, pullColor);
                context.Particles?.SpawnShockwaveRing(pullCenter, radius, pullColor, 0.5f, 10f);
                FloatingTextManager.Show($"{StringTable.Xt()}{GetLevel()}", StringTable.XU(), pullCenter + new Vector2(0f, -120f), pullColor, false, false, null, false, false, 1.4f, false, 0f);
            }
        }
        // Each case reads the prepared damage, the radius, the clamped target and the context. A
        // Profile with no case gets no branch effect but still reaches the follow-ups after the
        // switch.
        switch (upgrade.Profile)
        {
            case Category.Smite:
            {
                FlashPulseEffect flash = new FlashPulseEffect();
                flash.Context = context;
                // The named Smite variant splits its damage over four beams fired along the aim.
                // Every other Smite strikes the nearest target at the point.
                if (upgrade.Name == StringTable.aG())
                {
                    FlashPulseData data = new FlashPulseData();
                    data.Flash = flash;
                    PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects08(), Position, 0.9f);
                    // A target on the caster would give no angle, so the beams default to the
                    // positive X axis.
                    Vector2 direction = target - Position;
                    if (direction == Vector2.Zero)
                    {
                        direction = new Vector2(1f, 0f);
                    }
                    float angle = MathF.Atan2(direction.Y, direction.X);
                    // Each beam carries a quarter of the total, at least 1. Damage 1000 at
                    // upgrade.Damage 2 gives 500 per beam.
                    data.Damage = Math.Max(1L, (long)(damage * upgrade.Damage / 4f));
                    for (int i = 0; i < 4; i++)
                    {
                        BeamProjectileSpawner spawner = new BeamProjectileSpawner();
                        spawner.Flash = data;
                        // Offsets of -1.5, -0.5, 0.5 and 1.5 times 0.05 rad fan the beams ±0.075
                        // rad around the aim. The beams fire at 0, 0.12, 0.24 and 0.36 s.
                        float beamAngle = angle + (i - 1.5f) * 0.05f;
                        spawner.Direction = new Vector2(MathF.Cos(beamAngle), MathF.Sin(beamAngle));
                        // All four spawners share one FlashPulseData, so they read the same damage
                        // and the same flash.
                        delayedActions.Add(new DelayedAction
                        {
                            Delay = i * 0.12f,
                            Callback = spawner.Execute
                        });
                    }
                    SpawnBurstEffect(Position, data.Flash.Context.Tint, 0.8f);
                    data.Flash.Context.Particles?.SpawnNovaPulse(Position, 130f, data.Flash.Context.Tint, 30, 420f, 16, 0.7f);
                }
                else
                {
                    // Target priority within 260 units of the point is enemy, then building, then
                    // hazard Hero, then the closest HeroActor by id. Only the first match is hit.
                    var (enemy, building) = FindNearestTarget(target, 260f, flash.Context.Source);
                    if (enemy != null)
                    {
                        ApplyHitDamage(enemy, (long)(damage * upgrade.Damage));
                    }
                    else if (building != null)
                    {
                        ApplyProjectileDamage(building, (long)(damage * upgrade.Damage));
                    }
                    else
                    {
                        Hero hero = FindNearestHazard(target, 260f);
                        if (hero != null)
                        {
                            hero.TakeDamage((long)(damage * upgrade.Damage));
                            // Hazard hits also pass the same amount to ProcessPassiveEffects.
                            // Enemy and building hits go through their own helpers.
                            ProcessPassiveEffects((long)(damage * upgrade.Damage));
                        }
                        else
                        {
                            KeyValuePair<int, HeroActor>? actor = FindClosestTarget(target, 260f);
                            if (actor.HasValue)
                            {
                                ApplyDamageToId(actor.Value.Key, (long)(damage * upgrade.Damage));
                            }
                        }
                    }
                    SpawnTetherBeam(Position, target, flash.Context.Tint);
                    SpawnBurstEffect(target, flash.Context.Tint, 1.5f);
                    flash.Context.Particles?.SpawnDivinePillar(target, 36, Color.White, flash.Context.Tint, 480f, 55f);
                    flash.Context.Particles?.SpawnNovaPulse(target, 190f, flash.Context.Tint, 50, 400f, 26, 1f);
                    GameSession.GetInstance().Camera2?.StartShake(4f, 0.22f);
                    // The flash resolves 0.15 s after the direct hit, centred on the clamped
                    // target.
                    flash.Center = target;
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.15f,
                        Callback = flash.Execute
                    });
                }
                break;
            }
            case Category.FrostBolt:
            {
                Color frostColor = new Color(150, 225, 255);
                // Uses the same target priority as Smite. Only a surviving enemy gets the
                // knockback with the upgrade's Duration.
                var (enemy, building) = FindNearestTarget(target, 260f, context.Source);
                if (enemy != null)
                {
                    ApplyHitDamage(enemy, (long)(damage * upgrade.Damage));
                    if (enemy.IsAlive())
                    {
                        GameSession.GetInstance().ApplyKnockback(enemy, 0.1f, upgrade.Duration);
                    }
                }
                else if (building != null)
                {
                    ApplyProjectileDamage(building, (long)(damage * upgrade.Damage));
                }
                else
                {
                    Hero hero = FindNearestHazard(target, 260f);
                    if (hero != null)
                    {
                        hero.TakeDamage((long)(damage * upgrade.Damage));
                        ProcessPassiveEffects((long)(damage * upgrade.Damage));
                    }
                    else
                    {
                        KeyValuePair<int, HeroActor>? actor = FindClosestTarget(target, 260f);
                        if (actor.HasValue)
                        {
                            ApplyDamageToId(actor.Value.Key, (long)(damage * upgrade.Damage));
                        }
                    }
                }
                SpawnTetherBeam(Position, target, frostColor);
                SpawnBurstEffect(target, frostColor, 1.6f);
                context.Particles?.SpawnSnowflakeBurst(target, 230f, frostColor, 6);
                context.Particles?.SpawnFrostShards(target, 24, Color.LightCyan);
                context.Particles?.SpawnCrystalCage(target, Math.Max(1f, upgrade.Duration), frostColor, 10, 95f, 150f);
                TriggerNovaBurst(target, 200f, frostColor);
                break;
            }
            case Category.Blast:
                // The named Blast variant defers its area damage. The SustainedPulse holds center,
                // radius and damage and resolves 0.45 s later, after CastSpellEffect has shown the
                // cast. The default Blast hits its area at once.
                if (upgrade.Name == StringTable.ae())
                {
                    SustainedPulse pulse = new SustainedPulse();
                    pulse.Context = context;
                    pulse.Center = target;
                    pulse.Radius = radius;
                    pulse.Damage = (long)(damage * upgrade.Damage);
                    CastSpellEffect(upgrade, Position, pulse.Center, this, pulse.Radius, 0f);
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.45f,
                        Callback = pulse.Execute
                    });
                }
                else
                {
                    // Every direct DamageInArea call in this method passes int.MaxValue as its
                    // final argument.
                    DamageInArea(target, radius, (long)(damage * upgrade.Damage), 0f, context.Source, int.MaxValue);
                    SpawnBurstEffect(target, context.Tint, 2.1f);
                    context.Particles?.SpawnNovaPulse(target, radius, context.Tint, 80, 420f, 44, 1.2f);
                    TriggerNovaBurst(target, radius, context.Tint);
                    GameSession.GetInstance().Camera2?.StartShake(6f, BetaFactor);
                }
                break;
            case Category.Blizzard:
                // Damage lands first, with the upgrade's Duration passed along. The fallback
                // visuals run only when CastSpellEffect returns false.
                DamageInArea(target, radius, (long)(damage * upgrade.Damage), upgrade.Duration, context.Source, int.MaxValue);
                if (!CastSpellEffect(upgrade, Position, target, this, radius, 0f))
                {
                    Color frostTint = Color.Lerp(context.Tint, new Color(150, 225, 255), 0.4f);
                    SpawnBurstEffect(target, frostTint, 1.7f);
                    context.Particles?.SpawnNovaPulse(target, radius, frostTint, 60, 380f, 30, 1f);
                    context.Particles?.SpawnSnowfall(target, radius, 36);
                    context.Particles?.SpawnFrostShards(target, 18, Color.LightCyan);
                    TriggerNovaBurst(target, radius, frostTint);
                }
                break;
            case Category.Inferno:
            {
                // Inferno hits each living, targetable enemy within radius of the caster, not of
                // the target. It passes Duration and a per-enemy amount of at least 1.
                long burnDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && Vector2.Distance(Position, GetPosition(enemy)) <= radius)
                    {
                        GameSession.GetInstance().ApplyDamage(enemy, upgrade.Duration, burnDamage);
                        context.Particles?.SpawnFlameJet(GetPosition(enemy), 8);
                    }
                }
                SpawnBurstEffect(Position, context.Tint, 1.8f);
                context.Particles?.SpawnFireNova(Position, radius, 90);
                context.Particles?.SpawnFlameJet(Position, 18);
                TriggerNovaBurst(Position, radius, new Color(255, 110, 30));
                GameSession.GetInstance().Camera2?.StartShake(5f, 0.28f);
                break;
            }
            case Category.Thunderbolt:
            {
                // The first hit goes to the nearest enemy or building near the target. Arcs then
                // start from its position, or from the target when nothing was found.
                var (struck, building) = FindNearestTarget(target, 260f, context.Source);
                Vector2 origin = target;
                int hits = 0;
                Color arcColor = Color.Lerp(context.Tint, new Color(140, 210, 255), 0.5f);
                if (struck != null)
                {
                    origin = GetPosition(struck);
                    ApplyHitDamage(struck, (long)(damage * upgrade.Damage));
                    hits++;
                }
                else if (building != null)
                {
                    origin = building.Position;
                    ApplyProjectileDamage(building, (long)(damage * upgrade.Damage));
                    hits++;
                }
                CastSpellEffect(upgrade, Position, origin, this, 0f, 0f);
                context.Particles?.SpawnShockedStatic(origin);
                // Hits are capped at 4 including the first, so a primary hit allows 3 arcs and no
                // primary allows 4. The primary enemy is excluded by reference; a building primary
                // excludes no enemy.
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (hits >= 4)
                    {
                        break;
                    }
                    if (!ReferenceEquals(enemy, struck) && enemy.IsAlive() && IsTargetable(enemy) && !(Vector2.Distance(origin, GetPosition(enemy)) > radius))
                    {
                        context.Particles?.SpawnLightningArc(origin, GetPosition(enemy), arcColor, 1.6f);
                        context.Particles?.SpawnShockedStatic(GetPosition(enemy));
                        ApplyHitDamage(enemy, (long)(damage * upgrade.Damage));
                        hits++;
                    }
                }
                break;
            }
            // Rage, Focus and Barrier mostly set value-and-timer pairs on the caster for later
            // code to read. Warriors also queue a shockwave for Rage.
            case Category.Rage:
                StaggerValue = upgrade.Damage;
                StaggerTimer = upgrade.Duration;
                if (GetHeroClass() == HeroClass.Warrior)
                {
                    QueueShockwave(0.25f, upgrade.Duration);
                }
                SpawnHeroAura(new Color(255, 120, 50));
                context.Particles?.SpawnFlameJet(Position, 20);
                context.Particles?.SpawnFireNova(Position, 170f, 40);
                break;
            case Category.Focus:
                FreezeValue = upgrade.Damage;
                FreezeTimer = upgrade.Duration;
                // Archers get a second pair: ShockedValue 0.5 for the same Duration.
                if (isArcher)
                {
                    ShockedValue = 0.5f;
                    ShockedTimer = upgrade.Duration;
                }
                SpawnHeroAura(context.Tint);
                context.Particles?.SpawnGlowingSpiralParticles(Position, 22, Color.Lerp(context.Tint, Color.White, BetaFactor), 1.4f);
                context.Particles?.SpawnNovaPulse(Position, 200f, context.Tint, 40, 420f, 20, 0.8f);
                break;
            case Category.Barrier:
                // Warriors get a shield of at least 30% of spawn ticks; spawn 2000 with
                // upgrade.Damage 300 banks 600. Warriors also get CloakTimer and have frostTimer,
                // healingTimer and pushVelocity cleared.
                DivineBank = ((GetHeroClass() == HeroClass.Warrior) ? Math.Max((long)upgrade.Damage, (long)(GetSpawnTicks() * 0.3)) : (long)upgrade.Damage);
                DivineTimer = upgrade.Duration;
                if (GetHeroClass() == HeroClass.Warrior)
                {
                    CloakTimer = upgrade.Duration;
                    frostTimer = 0f;
                    healingTimer = 0f;
                    pushVelocity = Vector2.Zero;
                }
                SpawnHeroAura(new Color(255, 170, 60));
                context.Particles?.SpawnNovaPulse(Position, 260f, new Color(255, 200, 90), 50, 400f, 24, 1f);
                TriggerNovaBurst(Position, 260f, new Color(255, 200, 90));
                break;
            case Category.Heal:
            {
                // upgrade.Damage of 1 or more means a full refill (spawn minus elapsed). Below 1
                // it is a fraction of spawn, so 0.25 of 1000 gives 250. The amount is floored at
                // 0, passed through ScaleCostWithBuffs and clamped so elapsed never exceeds spawn.
                long healAmount = ((upgrade.Damage >= 1f) ? (GetSpawnTicks() - GetElapsedTicks()) : ((long)(GetSpawnTicks() * upgrade.Damage)));
                SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs(Math.Max(0L, healAmount))));
                // Every heal, whatever its variant, clears the listed status timers, push velocity
                // and the spirit flag in one step.
                FireTimer = 0f;
                poisonTimer = 0f;
                frostTimer2 = 0f;
                ChainTimer2 = 0f;
                curseTimer = 0f;
                healingTimer = 0f;
                frostTimer = 0f;
                FrostTimer4 = 0f;
                pushVelocity = Vector2.Zero;
                hadSpiritBuff = false;
                FloatingTextManager.Show($"{StringTable.Xu()}{GetLevel()}", StringTable.XV(), Position + new Vector2(0f, -190f), new Color(255, 245, 190), false, false, null, false, false, 1.2f, false, 0f);
                // The named heal variant halves the remaining time of every other ability with
                // time left. Keys are copied into expiredStatuses first, so the loop that writes
                // buffTimers does not enumerate the dictionary it changes.
                if (upgrade.Name == StringTable.ab() && buffTimers.Count > 0)
                {
                    expiredStatuses.Clear();
                    foreach (string key in buffTimers.Keys)
                    {
                        expiredStatuses.Add(key);
                    }
                    foreach (string item in expiredStatuses)
                    {
                        if (item != upgrade.Name && buffTimers[item] > 0f)
                        {
                            buffTimers[item] *= 0.5f;
                        }
                    }
                    FloatingTextManager.Show($"{StringTable.Xv()}{GetLevel()}", StringTable.XW(), Position + new Vector2(0f, -230f), ArcaneColor, false, false, null, false, false, 1.3f, false, 0f);
                }
                // The aura and pillar run only when CastSpellEffect returns false. The upward
                // particles run either way.
                if (!CastSpellEffect(upgrade, Position, Position, this, 0f, 0f))
                {
                    SpawnHeroAura(context.Tint);
                    context.Particles?.SpawnDivinePillar(Position, 46, Color.White, context.Tint, 600f, 60f);
                }
                context.Particles?.SpawnGlowingUpwardParticles(Position, 12, Color.White, 1.6f);
                break;
            }
            case Category.Blink:
            {
                // SlideAlongWalls gives the destination against the map. The tether and trail
                // effects are drawn from the old position before Position moves.
                Vector2 destination = SlideAlongWalls(context.Source, target);
                context.Particles?.SpawnImplosion(Position, 160f, 22, context.Tint);
                SpawnTetherBeam(Position, destination, context.Tint);
                // The path is cut into sixths, and particles go at the five inner points, 1/6 to
                // 5/6 of the way.
                Vector2 step = (destination - Position) / 6f;
                for (int i = 1; i < 6; i++)
                {
                    context.Particles?.SpawnGlowingExplosionParticles(Position + step * i, 6, Color.Lerp(context.Tint, Color.White, BetaFactor), 0.6f);
                }
                SpawnTrail(Position, destination);
                Position = destination;
                // Damage is applied after the move, centred on the arrival point. Its range is the
                // context-scaled upgrade.Range, not radius.
                DamageInArea(destination, context.ScaleDamage(upgrade.Range), (long)(damage * upgrade.Damage), 0f, context.Source, int.MaxValue);
                SpawnBurstEffect(destination, context.Tint, 1.8f);
                context.Particles?.SpawnNovaPulse(destination, context.ScaleDamage(upgrade.Range), context.Tint, 70, 460f, 36, 1.1f);
                TriggerNovaBurst(destination, context.ScaleDamage(upgrade.Range), context.Tint);
                GameSession.GetInstance().Camera2?.StartShake(5f, 0.25f);
                break;
            }
            case Category.Dash:
            {
                Vector2 dashStart = Position;
                // ResetHeroState gets the slid destination and the map, and is what moves the
                // caster here. dashStart keeps the old position for the trail, while the landing
                // blast uses the updated Position.
                ResetHeroState(SlideAlongWalls(context.Source, target), context.Source);
                SpawnLeapTrail(dashStart, Position);
                float blastRadius = context.ScaleDamage(upgrade.Range);
                DamageInArea(Position, blastRadius, (long)(damage * upgrade.Damage), 0f, context.Source, int.MaxValue);
                SpawnBurstEffect(Position, context.Tint, 1.4f);
                context.Particles?.SpawnNovaPulse(Position, blastRadius, context.Tint, 50, 440f, 26, 1f);
                TriggerNovaBurst(Position, blastRadius, context.Tint);
                GameSession.GetInstance().Camera2?.StartShake(3f, 0.18f);
                break;
            }
            case Category.Assault:
            {
                ProjectileTargetData strike = new ProjectileTargetData();
                strike.Context = context;
                var (enemy, building) = FindNearestTarget(target, 260f, strike.Context.Source);
                strike.Target = enemy;
                strike.Minion = building;
                // Hazards are searched only when neither an enemy nor a building was found, so at
                // most one of the three fields is set.
                strike.Weapon = ((strike.Target == null && strike.Minion == null) ? FindNearestHazard(target, 260f) : null);
                // With nothing to strike, Assault becomes a plain leap toward the target and skips
                // the hit sequence.
                if (strike.Target == null && strike.Minion == null && strike.Weapon == null)
                {
                    Vector2 leapFrom = Position;
                    ResetHeroState(SlideAlongWalls(strike.Context.Source, target), strike.Context.Source);
                    SpawnLeapTrail(leapFrom, Position);
                    break;
                }
                // With no map the tile size defaults to 300. It sets both the building's center
                // offset and the building stand-off.
                int tileSize = strike.Context.Source?.GetTileSize() ?? 300;
                strike.Fallback = ((strike.Target != null) ? GetPosition(strike.Target) : ((strike.Minion != null) ? (strike.Minion.Position + new Vector2(tileSize / 2f, tileSize / 2f)) : strike.Weapon.Position));
                // The caster stops short of the aim point. The gap is enemy Level × 0.5 + 70, half
                // a tile + 70 for a building (220 at size 300), and 150 for a hazard.
                float standOff = ((strike.Target != null) ? (strike.Target.Level * 0.5f + 70f) : ((strike.Minion == null) ? 150f : (tileSize * 0.5f + 70f)));
                Vector2 approach = strike.Fallback - Position;
                // If the caster already stands on the aim point, the approach defaults to (0, 1),
                // so Normalize never sees a zero vector.
                if (approach != Vector2.Zero)
                {
                    approach.Normalize();
                }
                else
                {
                    approach = new Vector2(0f, 1f);
                }
                Vector2 dashFrom = Position;
                ResetHeroState(SlideAlongWalls(strike.Context.Source, strike.Fallback - approach * standOff), strike.Context.Source);
                SpawnLeapTrail(dashFrom, Position);
                strike.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                // Five strikes share one ProjectileTargetData and fire at 0.05, 0.14, 0.23, 0.32
                // and 0.41 s. Only the fifth is flagged IsEmpowered.
                for (int i = 0; i < 5; i++)
                {
                    ProjectileStrike hit = new ProjectileStrike();
                    hit.Data = strike;
                    hit.IsEmpowered = i == 4;
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.05f + i * 0.09f,
                        Callback = hit.Execute
                    });
                }
                break;
            }
            case Category.Frostbite:
                // Frostbite only sets caster timers and a multiplier. DecayTimer outlasts
                // ChillTimer2 by 4 s.
                ChillTimer2 = upgrade.Duration;
                DecayTimer = upgrade.Duration + 4f;
                divineMultiplier = upgrade.Damage;
                sparkTimer = 0f;
                context.Particles?.SpawnImplosion(Position, 260f, 34, ChillColor);
                context.Particles?.SpawnGlowingSpiralParticles(Position, 18, AuraTint, 1.3f);
                context.Particles?.SpawnUpwardParticles(Position, 20, ChillColor, 1.6f, 1f);
                context.Particles?.SpawnShockwaveRing(Position, 260f, ChillColor, 0.5f, 10f);
                TriggerNovaBurst(Position, 220f, context.Tint);
                break;
            case Category.Implosion:
            {
                ImplosionBlast blast = new ImplosionBlast();
                blast.Context = context;
                blast.Center = target;
                blast.Radius = radius;
                // The pull works like the Singularity one, with a 50-unit dead zone and tracers
                // for the first 14. The blast damage lands 0.45 s later at the same center and
                // radius.
                int pulled = 0;
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy))
                    {
                        continue;
                    }
                    Vector2 enemyPosition = GetPosition(enemy);
                    float distance = Vector2.Distance(blast.Center, enemyPosition);
                    if (!(distance > blast.Radius) && !(distance < 50f))
                    {
                        GameSession.GetInstance().SetActorVelocity(enemy, (blast.Center - enemyPosition) * (1f - 50f / distance));
                        if (pulled++ < 14)
                        {
                            blast.Context.Particles?.SpawnTracerLine(enemyPosition, blast.Center, AuraTint, 6);
                        }
                    }
                }
                blast.Context.Particles?.SpawnImplosion(blast.Center, blast.Radius, 56, AuraTint);
                blast.Context.Particles?.SpawnImplosion(blast.Center, blast.Radius * 0.6f, 30, ChillColor);
                blast.Context.Particles?.SpawnShockwaveRing(blast.Center, blast.Radius, ChillColor, 0.5f, 12f);
                blast.Context.Particles?.SpawnGlowingSpiralParticles(blast.Center, 22, AuraTint, 1.7f);
                blast.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                delayedActions.Add(new DelayedAction
                {
                    Delay = 0.45f,
                    Callback = blast.Execute
                });
                break;
            }
            case Category.ChainBolt:
            {
                ChainLightning chain = new ChainLightning();
                chain.Context = context;
                // A fresh ExcludedIds set per cast means no enemy is excluded from the first jump.
                // ChainTo(0) starts the chain from the clamped target.
                chain.ExcludedIds = new HashSet<int>();
                chain.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                chain.Range = radius;
                chain.Origin = target;
                chain.ChainTo(0);
                break;
            }
            case Category.Tether:
            {
                // Only the enemy part of the search is used. With no enemy near the point, the
                // living targetable enemy nearest the caster within max(500, maxReach) is taken
                // instead.
                Enemy tethered = FindNearestTarget(target, 260f, context.Source).Item1;
                if (tethered == null)
                {
                    float nearest = Math.Max(500f, maxReach);
                    foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                    {
                        if (enemy.IsAlive() && IsTargetable(enemy))
                        {
                            float distance = Vector2.Distance(Position, GetPosition(enemy));
                            if (distance < nearest)
                            {
                                nearest = distance;
                                tethered = enemy;
                            }
                        }
                    }
                }
                // With no enemy found, the cast shows an implosion and sets no tether state,
                // although the cooldown is already spent.
                if (tethered == null)
                {
                    context.Particles?.SpawnImplosion(target, 140f, 12, ChillColor);
                }
                else
                {
                    // The tether starts fresh: bonus damage and tick timer are zeroed, and base
                    // damage is at least 1.
                    LockedTarget = tethered;
                    tetherTimer2 = upgrade.Duration;
                    tetherBonusDamage = 0L;
                    tetherBaseDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                    tetherTickTimer2 = 0f;
                    Vector2 tetherPosition = GetPosition(tethered);
                    SpawnTetherBeam(Position, tetherPosition, context.Tint);
                    context.Particles?.SpawnGlowingSpiralParticles(tetherPosition, 18, AuraTint, 1.2f);
                    context.Particles?.SpawnImplosion(tetherPosition, 200f, 20, ChillColor);
                    context.Particles?.SpawnShockwaveRing(tetherPosition, 180f, AuraTint, 0.4f, 8f);
                    FloatingTextManager.Show($"{StringTable.Xw()}{GetLevel()}", StringTable.bx(), tetherPosition + new Vector2(0f, -110f), AuraTint, false, false, null, false, false, 1.3f, false, 0f);
                }
                break;
            }
            case Category.VoidZone:
            {
                RadialBlastData voidBlast = new RadialBlastData();
                voidBlast.Context = context;
                Vector2 voidStart = Position;
                // The caster leaps first, and the zone is centred where it lands, not on the
                // target. VoidCenter, VoidRadius and VoidTimer keep the zone for later ticks.
                ResetHeroState(SlideAlongWalls(voidBlast.Context.Source, target), voidBlast.Context.Source);
                SpawnLeapTrail(voidStart, Position);
                voidBlast.Center = Position;
                voidBlast.Radius = radius;
                VoidTimer = upgrade.Duration;
                VoidCenter = voidBlast.Center;
                VoidRadius = voidBlast.Radius;
                quakeTickTimer = 0f;
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && Vector2.Distance(voidBlast.Center, GetPosition(enemy)) <= voidBlast.Radius)
                    {
                        GameSession.GetInstance().ApplyKnockback(enemy, 0.2f, upgrade.Duration);
                    }
                }
                voidBlast.Context.Particles?.SpawnImplosion(voidBlast.Center, voidBlast.Radius, 60, ChillColor);
                voidBlast.Context.Particles?.SpawnShockwaveRing(voidBlast.Center, voidBlast.Radius, ChillColor, 0.8f, 24f);
                voidBlast.Context.Particles?.SpawnShockwaveRing(voidBlast.Center, voidBlast.Radius * 0.6f, AuraTint, 0.6f, 12f);
                voidBlast.Context.Particles?.SpawnNovaPulse(voidBlast.Center, voidBlast.Radius, AuraTint, 80, 520f, 40, 1.3f);
                voidBlast.Context.Particles?.SpawnDivinePillar(voidBlast.Center, 36, Color.White, AuraTint, 600f, 60f);
                GameSession.GetInstance().Camera2?.StartShake(7f, 0.4f);
                voidBlast.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                // Three bursts share the zone data and fire at 0.4, 0.75 and 1.1 s, each given its
                // Step index.
                for (int i = 0; i < 3; i++)
                {
                    RadialTracerBurst burst = new RadialTracerBurst();
                    burst.Data = voidBlast;
                    burst.Step = i;
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.4f + i * 0.35f,
                        Callback = burst.Execute
                    });
                }
                break;
            }
            case Category.LeapSlam:
                // LeapSlam does not move the caster here. It stores start, slid end, damage,
                // radius and Duration in fields and starts KnockbackTimer from KnockbackDuration.
                // Any queued target and pending effects are dropped.
                leapStart = Position;
                leapEnd = SlideAlongWalls(context.Source, target);
                KnockbackTimer = KnockbackDuration;
                leapDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                leapRadius = radius;
                leapBonusHit = upgrade.Duration;
                queuedTarget = null;
                pendingEffects?.Clear();
                Appearance?.PlayOverride(StringTable.XX(), 0.47f, false);
                context.Particles?.SpawnImplosion(Position, 150f, 16, ArcaneGlow);
                context.Particles?.SpawnUpwardParticles(Position, 14, new Color(180, 150, 110), 1.4f, 1f);
                SpawnRingParticles(Position, 120f, ArcaneGlow);
                break;
            case Category.Nova:
                // Nova stores its timer, per-tick damage and radius and resets its tick timer. The
                // pulses themselves come from later code that reads these fields.
                novaTimer = upgrade.Duration;
                novaTickTimer = 0f;
                novaDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                novaRadius = radius;
                QueueShockwave(0.15f, upgrade.Duration);
                SpawnBurstEffect(Position, context.Tint, 1.4f);
                context.Particles?.SpawnSpiralParticles(Position, 30, ArcaneGlow, 1.5f);
                context.Particles?.SpawnShockwaveRing(Position, radius, context.Tint, 0.5f, 10f);
                break;
            case Category.WarCry:
            {
                // Each pair keeps the larger of its current and new value, so WarCry never
                // shortens a longer buff already running.
                StaggerValue = Math.Max(StaggerValue, upgrade.Damage);
                StaggerTimer = Math.Max(StaggerTimer, upgrade.Duration);
                FreezeValue = Math.Max(FreezeValue, BetaFactor);
                FreezeTimer = Math.Max(FreezeTimer, upgrade.Duration);
                int nearby = 0;
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && Vector2.Distance(Position, GetPosition(enemy)) <= radius)
                    {
                        nearby++;
                    }
                }
                // Nearby enemies are capped at 10 for the shield. Damage 200 with 3 enemies nearby
                // adds 300 × 3 = 900 to DivineBank. With none nearby, the bank and its timer are
                // untouched.
                nearby = Math.Min(nearby, 10);
                if (nearby > 0)
                {
                    DivineBank += Math.Max(1L, (long)(damage * 1.5f)) * nearby;
                    DivineTimer = Math.Max(DivineTimer, upgrade.Duration);
                }
                Appearance?.PlayOverride(StringTable.Xx(), 0.7f, false);
                SpawnHeroAura(ArcaneGlow);
                SpawnBurstEffect(Position, context.Tint, 1.6f);
                context.Particles?.SpawnNovaPulse(Position, radius, ArcaneGlow, 70, 480f, 36, 1.2f);
                TriggerNovaBurst(Position, radius, context.Tint);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                break;
            }
            case Category.Execute:
            {
                var (enemy, building) = FindNearestTarget(target, 260f, context.Source);
                // Uses the same target priority as Assault; when nothing is found, only a burst is
                // shown.
                Hero hero = ((enemy == null && building == null) ? FindNearestHazard(target, 260f) : null);
                if (enemy == null && building == null && hero == null)
                {
                    SpawnBurstEffect(target, context.Tint, 1f);
                    break;
                }
                int tileSize = context.Source?.GetTileSize() ?? 300;
                Vector2 strikePoint = ((enemy != null) ? GetPosition(enemy) : ((building != null) ? (building.Position + new Vector2(tileSize / 2f, tileSize / 2f)) : hero.Position));
                long strikeDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                // The finisher test uses 35%: an enemy at 300 of 1000 health qualifies. Buildings
                // compare MaxHealth() with 35% of ComputeSurvivability(), and heroes compare Hp
                // with MaxHp.
                bool finisher = ((enemy != null) ? (enemy.Health <= (long)(enemy.MaxHealth * 0.35f)) : ((building != null) ? (building.MaxHealth() <= (long)(building.ComputeSurvivability() * 0.35f)) : (hero.Hp <= (long)(hero.MaxHp * 0.35f))));
                if (finisher)
                {
                    // A finisher doubles the strike through SaturatingAdd rather than plain
                    // addition.
                    strikeDamage = EnemySpawner.SaturatingAdd(strikeDamage, strikeDamage);
                }
                if (enemy != null)
                {
                    ApplyHitDamage(enemy, strikeDamage);
                    ApplyElements(enemy);
                }
                else if (building != null)
                {
                    ApplyProjectileDamage(building, strikeDamage);
                }
                else
                {
                    hero.TakeDamage(strikeDamage);
                    ProcessPassiveEffects(strikeDamage);
                }
                // The caster regains half the strike damage, at least 1, passed through
                // ScaleCostWithBuffs and clamped to spawn ticks.
                SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs(Math.Max(1L, strikeDamage / 2))));
                Appearance.StartMoving(ToScreenOffset(Position, strikePoint), 0.25f);
                SpawnRipple(strikePoint, false);
                SpawnBurstEffect(strikePoint, context.Tint, finisher ? 2.4f : 1.8f);
                context.Particles?.SpawnTracerLine(Position, strikePoint, EmberColor, 10);
                context.Particles?.SpawnGlowingExplosionParticles(strikePoint, finisher ? 26 : 16, finisher ? Color.White : EmberColor, 1.4f);
                context.Particles?.SpawnShockwaveRing(strikePoint, 220f, EmberColor, 0.45f, 9f);
                if (finisher)
                {
                    FloatingTextManager.Show($"{StringTable.WA()}{GetLevel()}", StringTable.XY(), strikePoint + new Vector2(0f, -140f), Color.White, false, false, null, false, false, 1.5f, false, 0f);
                }
                GameSession.GetInstance().Camera2?.StartShake(finisher ? 7f : 4f, BetaFactor);
                break;
            }
            case Category.Shockwave:
            {
                AreaSweepData sweep = new AreaSweepData();
                sweep.Context = context;
                sweep.Center = Position;
                // Three rings sweep outward from the caster over 0–40%, 40–70% and 70–100% of
                // radius. They fire at 0.05, 0.27 and 0.49 s and share one AreaSweepData, with
                // Duration as its Strength.
                float sweepRadius = radius;
                sweep.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                sweep.Strength = upgrade.Duration;
                sweep.Tint = new Color(210, 175, 110);
                GameSession.GetInstance().Camera2?.StartShake(8f, 0.5f);
                sweep.Context.Particles?.SpawnMeteorShockwave(sweep.Center, sweepRadius * 0.45f, sweep.Tint, new Color(140, 105, 60), 1.2f);
                for (int i = 0; i < 3; i++)
                {
                    AreaSweepStrike ring = new AreaSweepStrike();
                    ring.Data = sweep;
                    ring.MinRange = sweepRadius * ((i == 1) ? 0.4f : ((i == 0) ? 0f : 0.7f));
                    ring.MaxRange = sweepRadius * ((i == 1) ? 0.7f : ((i == 0) ? 0.4f : 1f));
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.05f + i * 0.22f,
                        Callback = ring.Execute
                    });
                }
                break;
            }
            case Category.Ascension:
            {
                // Ascension only starts BuffTimer and resets beamTickTimer; everything after is
                // effects and text.
                BuffTimer = upgrade.Duration;
                beamTickTimer = 0f;
                Appearance?.PlayOverride(StringTable.Xx(), 0.9f, false);
                SpawnHeroAura(EmberColor);
                SpawnBurstEffect(Position, EmberColor, 2.2f);
                context.Particles?.SpawnDivinePillar(Position, 44, Color.White, EmberColor, 620f, 70f);
                context.Particles?.SpawnNovaPulse(Position, 420f, EmberColor, 80, 500f, 40, 1.3f);
                TriggerNovaBurst(Position, 420f, EmberColor);
                GameSession.GetInstance().Camera2?.StartShake(8f, 0.45f);
                FloatingTextManager.Show($"{StringTable.Xy()}{GetLevel()}", StringTable.Wc(), Position + new Vector2(0f, -220f), EmberColor, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Taunt:
            {
                Color tauntColor = new Color(255, 70, 60);
                int tethered = 0;
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    // Taunt measures the scaled upgrade.Range from the caster, not radius. It
                    // passes Duration to SetActorSpeed for every enemy inside and draws tethers
                    // for the first 8.
                    if (enemy.IsAlive() && IsTargetable(enemy) && !(Vector2.Distance(Position, GetPosition(enemy)) > context.ScaleDamage(upgrade.Range)))
                    {
                        GameSession.GetInstance().SetActorSpeed(enemy, upgrade.Duration);
                        if (tethered++ < 8)
                        {
                            context.Particles?.SpawnTetherParticles(GetPosition(enemy), Position, tauntColor, 0.4f, 1f);
                        }
                    }
                }
                SpawnBurstEffect(Position, tauntColor, 1.6f);
                context.Particles?.SpawnNovaPulse(Position, context.ScaleDamage(upgrade.Range), tauntColor, 80, 480f, 40, 1.2f);
                TriggerNovaBurst(Position, context.ScaleDamage(upgrade.Range), tauntColor);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                break;
            }
            case Category.Earthquake:
            {
                BeamFlash quake = new BeamFlash();
                quake.Context = context;
                quake.Center = Position;
                quake.Tint = new Color(210, 175, 110);
                // Earthquake hits at once over the scaled upgrade.Range. Warriors get a damage
                // floor of 6% of spawn ticks.
                float quakeRadius = quake.Context.ScaleDamage(upgrade.Range);
                long quakeDamage = (long)(damage * upgrade.Damage);
                if (GetHeroClass() == HeroClass.Warrior)
                {
                    quakeDamage = Math.Max(quakeDamage, (long)(GetSpawnTicks() * 0.06));
                }
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && !(Vector2.Distance(quake.Center, GetPosition(enemy)) > quakeRadius))
                    {
                        ApplyHitDamage(enemy, quakeDamage);
                        if (enemy.IsAlive())
                        {
                            GameSession.GetInstance().ApplyKnockback(enemy, 0.01f, upgrade.Duration);
                        }
                    }
                }
                SpawnBurstEffect(quake.Center, quake.Tint, 2f);
                quake.Context.Particles?.SpawnMeteorShockwave(quake.Center, quakeRadius, quake.Tint, new Color(140, 105, 60), 1.3f);
                GameSession.GetInstance().Camera2?.StartShake(9f, 0.45f);
                SpawnRingParticles(quake.Center, quakeRadius * 0.45f, quake.Tint);
                // The BeamFlash then runs twice: at 0.12 s over 75% of the range, and at 0.26 s
                // through ExecuteSecondary over the full range.
                quake.Radius = quakeRadius * 0.75f;
                quake.SecondaryRadius = quakeRadius;
                delayedActions.Add(new DelayedAction
                {
                    Delay = 0.12f,
                    Callback = quake.Execute
                });
                delayedActions.Add(new DelayedAction
                {
                    Delay = 0.26f,
                    Callback = quake.ExecuteSecondary
                });
                break;
            }
            case Category.Immolation:
            {
                // Immolation resets storedDamage and its tick timer, and keeps damageMultiplier at
                // 1 or more.
                BurnTimer = upgrade.Duration;
                storedDamage = 0L;
                flameTickTimer = 0f;
                damageMultiplier = Math.Max(1f, upgrade.Damage);
                Color burnColor = new Color(255, 140, 60);
                SpawnHeroAura(burnColor);
                context.Particles?.SpawnShockwaveRing(Position, 300f, burnColor, 0.5f, 10f);
                context.Particles?.SpawnUpwardParticles(Position, 16, new Color(200, 190, 170), 1.6f, 1f);
                TriggerNovaBurst(Position, 300f, burnColor);
                break;
            }
            case Category.BloodPact:
            {
                Color sacrificeColor = new Color(200, 30, 50);
                // The sacrifice is 10% of current elapsed ticks, at least 1, but never leaves
                // fewer than 1. Elapsed 500 costs 50; elapsed 1 costs nothing.
                long sacrifice = Math.Min(Math.Max(1L, (long)(GetElapsedTicks() * 0.1)), Math.Max(0L, GetElapsedTicks() - 1));
                if (sacrifice > 0)
                {
                    SetElapsedTicks(GetElapsedTicks() - sacrifice);
                    FloatingTextManager.Show($"{StringTable.XZ()}{GetLevel()}", '-', sacrifice, Position + new Vector2(0f, -130f), sacrificeColor, false, false, null, false, false, 1f, false);
                }
                // Damage scales with the sacrifice and upgrade.Damage, not with the prepared
                // damage: 50 × 4 = 200. When nothing was paid, it still uses 1 × upgrade.Damage.
                long sacrificeDamage = Math.Max(1L, (long)(Math.Max(1L, sacrifice) * upgrade.Damage));
                DamageInArea(Position, radius, sacrificeDamage, 0f, context.Source, int.MaxValue);
                SpawnBurstEffect(Position, sacrificeColor, 2f);
                context.Particles?.SpawnImplosion(Position, 200f, 20, sacrificeColor);
                context.Particles?.SpawnNovaPulse(Position, radius, sacrificeColor, 70, 460f, 36, 1.2f);
                context.Particles?.SpawnGlowingSpiralParticles(Position, 12, sacrificeColor, 1.2f);
                TriggerNovaBurst(Position, radius, sacrificeColor);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                break;
            }
            case Category.Vortex:
            {
                Color vortexColor = new Color(110, 220, 150);
                // Vortex damage is a share of the caster's spawn ticks rather than the prepared
                // damage, with the same floor of 1.
                long vortexDamage = Math.Max(1L, (long)(GetSpawnTicks() * upgrade.Damage));
                int drawn = 0;
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!enemy.IsAlive() || !IsTargetable(enemy))
                    {
                        continue;
                    }
                    Vector2 enemyPosition = GetPosition(enemy);
                    float distance = Vector2.Distance(Position, enemyPosition);
                    // Enemies within 120 units are neither pulled nor hit. The rest are pulled to
                    // 120 from the caster and hit, and are knocked back only if still alive.
                    // Tethers are drawn for the first 14.
                    if (!(distance > radius) && !(distance < 120f))
                    {
                        GameSession.GetInstance().SetActorVelocity(enemy, (Position - enemyPosition) * (1f - 120f / distance));
                        ApplyHitDamage(enemy, vortexDamage);
                        if (enemy.IsAlive())
                        {
                            GameSession.GetInstance().ApplyKnockback(enemy, 0.5f, upgrade.Duration);
                        }
                        if (drawn++ < 14)
                        {
                            context.Particles?.SpawnTetherParticles(enemyPosition, Position, vortexColor, 0.4f, 1.2f);
                        }
                    }
                }
                SpawnBurstEffect(Position, vortexColor, 1.6f);
                context.Particles?.SpawnImplosion(Position, radius, 40, vortexColor);
                context.Particles?.SpawnShockwaveRing(Position, radius, vortexColor, 0.5f, 10f);
                TriggerNovaBurst(Position, radius * 0.5f, vortexColor);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                break;
            }
            case Category.SolarFlare:
            {
                // SolarFlare stores radius, ratio and timers for later ticks; novaRatio is at
                // least 1.
                ActiveTimer = upgrade.Duration;
                novaTickTimer2 = 0f;
                glowTickTimer = 0f;
                flareRadius = radius;
                novaRatio = Math.Max(1f, upgrade.Damage);
                Color flareColor = new Color(255, 150, 70);
                SpawnHeroAura(flareColor);
                SpawnBurstEffect(Position, flareColor, 2f);
                context.Particles?.SpawnDivinePillar(Position, 40, Color.White, flareColor, 600f, 65f);
                context.Particles?.SpawnShockwaveRing(Position, radius, flareColor, 0.5f, 12f);
                TriggerNovaBurst(Position, radius * 0.6f, flareColor);
                GameSession.GetInstance().Camera2?.StartShake(6f, 0.35f);
                FloatingTextManager.Show($"{StringTable.vp()}{GetLevel()}", StringTable.Xz(), Position + new Vector2(0f, -220f), flareColor, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Barrage:
            {
                ChainTargetData barrage = new ChainTargetData();
                barrage.Context = context;
                barrage.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                Color barrageColor = Color.Lerp(barrage.Context.Tint, Color.White, 0.2f);
                SpawnHeroAura(barrageColor);
                // Twelve selectors share one ChainTargetData and are spread evenly over Duration
                // at 0.05 + Duration × i / 12. Duration 3 gives 0.05, 0.30, …, 2.80 s.
                for (int i = 0; i < 12; i++)
                {
                    ChainTargetSelector selector = new ChainTargetSelector();
                    selector.Data = barrage;
                    selector.Index = i;
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = 0.05f + upgrade.Duration * selector.Index / 12f,
                        Callback = selector.Execute
                    });
                }
                FloatingTextManager.Show($"{StringTable.xA()}{GetLevel()}", StringTable.xa(), Position + new Vector2(0f, -220f), barrageColor, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Overcharge:
            {
                PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects08(), Position, 0.9f);
                // Both pairs keep the larger value, so Overcharge never shortens existing Freeze
                // or Shocked buffs.
                tetherTimer = upgrade.Duration;
                tetherTickTimer = 0f;
                FreezeValue = Math.Max(FreezeValue, 1f);
                FreezeTimer = Math.Max(FreezeTimer, upgrade.Duration);
                ShockedValue = Math.Max(ShockedValue, 0.5f);
                ShockedTimer = Math.Max(ShockedTimer, upgrade.Duration);
                SpawnHeroAura(context.Tint);
                context.Particles?.SpawnGlowingSpiralParticles(Position, 26, Color.Lerp(context.Tint, Color.White, 0.4f), 1.5f);
                context.Particles?.SpawnNovaPulse(Position, 260f, context.Tint, 50, 460f, 26, 0.9f);
                for (int i = 0; i < 12; i++)
                {
                    // Draws twelve rays at 30° steps, each from 50 to 360 units out, alternating
                    // white and tint.
                    float angle = MathF.PI * 2f * i / 12f;
                    Vector2 ray = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                    context.Particles?.SpawnTracerLine(Position + ray * 50f, Position + ray * 360f, (i % 2 == 0) ? Color.White : context.Tint, 10);
                }
                FloatingTextManager.Show($"{StringTable.xB()}{GetLevel()}", StringTable.xb(), Position + new Vector2(0f, -220f), context.Tint, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Orbs:
            {
                // The orb state is rebuilt: the queue is cleared and two points are added at ±60
                // units in x. Angle is 0.25 on the left and 0.5 on the right, Length holds the
                // side (−1 or 1), and Segments is the third item of the current frame info.
                orbTimer = upgrade.Duration;
                orbSearchRange = radius;
                orbDamageScale = Math.Max(0.1f, upgrade.Damage);
                healingQueue.Clear();
                int segments = Appearance.GetFrameInfo().Item3;
                for (int side = -1; side <= 1; side += 2)
                {
                    healingQueue.Add(new ArcPoint
                    {
                        Position = Position + new Vector2(side * 60f, 0f),
                        Angle = 0.25f + ((side > 0) ? 0.25f : 0f),
                        Length = side,
                        Segments = segments
                    });
                    context.Particles?.SpawnImplosion(Position + new Vector2(side * 150f, 0f), 200f, 18, ChillColor);
                }
                context.Particles?.SpawnGlowingSpiralParticles(Position, 20, AuraTint, 1.4f);
                context.Particles?.SpawnShockwaveRing(Position, 260f, ChillColor, 0.5f, 10f);
                TriggerNovaBurst(Position, 220f, AuraTint);
                FloatingTextManager.Show($"{StringTable.xC()}{GetLevel()}", StringTable.xc(), Position + new Vector2(0f, -220f), AuraTint, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Concentration:
            {
                // Concentration resets its stacks and tick timer, keeps implosionScale at least
                // 0.01 and extends CloakTimer to at least BetaFactor.
                focusCharge = upgrade.Duration;
                focusStacks = 0;
                implosionTickTimer = 0f;
                implosionScale = Math.Max(0.01f, upgrade.Damage);
                CloakTimer = Math.Max(CloakTimer, BetaFactor);
                frostTimer = 0f;
                healingTimer = 0f;
                pushVelocity = Vector2.Zero;
                QueueShockwave(0.6f, BetaFactor);
                Appearance?.PlayOverride(StringTable.Xx(), 0.9f, false);
                SpawnHeroAura(EmberColor);
                SpawnBurstEffect(Position, EmberColor, 2f);
                context.Particles?.SpawnNovaPulse(Position, 400f, EmberColor, 70, 500f, 36, 1.2f);
                context.Particles?.SpawnDivinePillar(Position, 36, Color.White, EmberColor, 560f, 60f);
                TriggerNovaBurst(Position, 380f, EmberColor);
                GameSession.GetInstance().Camera2?.StartShake(7f, 0.4f);
                FloatingTextManager.Show($"{StringTable.vq()}{GetLevel()}", StringTable.xD(), Position + new Vector2(0f, -220f), EmberColor, false, false, null, false, false, 1.6f, false, 0f);
                break;
            }
            case Category.Cataclysm:
            {
                // Cataclysm stores its timer and a ratio of at least 0.03. It extends CloakTimer
                // to its Duration and clears frost, healing and push state, like the Warrior
                // barrier.
                FrostTimer3 = upgrade.Duration;
                pulseTickTimer = 0f;
                pulseFlameTimer = 0f;
                flameRatio = Math.Max(0.03f, upgrade.Damage);
                CloakTimer = Math.Max(CloakTimer, upgrade.Duration);
                frostTimer = 0f;
                healingTimer = 0f;
                pushVelocity = Vector2.Zero;
                Color earthColor = new Color(210, 175, 110);
                SpawnBurstEffect(Position, context.Tint, 2.2f);
                context.Particles?.SpawnDivinePillar(Position, 44, Color.White, earthColor, 620f, 70f);
                context.Particles?.SpawnMeteorShockwave(Position, 420f, earthColor, new Color(140, 105, 60), 1.3f);
                context.Particles?.SpawnUpwardParticles(Position, 24, earthColor, 2f, 1f);
                TriggerNovaBurst(Position, 420f, earthColor);
                GameSession.GetInstance().Camera2?.StartShake(8f, 0.45f);
                break;
            }
            case Category.Volley:
            {
                DelayedBurstData volley = new DelayedBurstData();
                volley.Context = context;
                Vector2 aim = target - Position;
                // A zero aim defaults to the positive X axis; any other aim is normalised for both
                // variants.
                if (aim == Vector2.Zero)
                {
                    aim = new Vector2(1f, 0f);
                }
                else
                {
                    aim.Normalize();
                }
                volley.Damage = Math.Max(1L, (long)(damage * upgrade.Damage));
                // The named variant releases six bursts at 60° steps starting from the aim, at
                // BetaFactor + 0.05·i s. Each release's Center holds a unit direction, not a world
                // point. The default variant fires one bolt at once.
                if (upgrade.Name == StringTable.qk())
                {
                    float baseAngle = MathF.Atan2(aim.Y, aim.X);
                    volley.Radius = ComputeStrike(150f);
                    CastSpellEffect(upgrade, Position, target, this, 0f, volley.Radius);
                    for (int i = 0; i < 6; i++)
                    {
                        DelayedBurstRelease release = new DelayedBurstRelease();
                        release.Data = volley;
                        float releaseAngle = baseAngle + MathF.PI * 2f * i / 6f;
                        release.Center = new Vector2(MathF.Cos(releaseAngle), MathF.Sin(releaseAngle));
                        delayedActions.Add(new DelayedAction
                        {
                            Delay = BetaFactor + i * 0.05f,
                            Callback = release.Execute
                        });
                    }
                }
                else
                {
                    float boltRange = ComputeStrike(500f);
                    Appearance.StartMoving(ToScreenOffset(Position, target), 0.25f);
                    SpawnSlash(target, 0.28f);
                    PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects02(), Position, 0.95f);
                    FireBolt(aim, volley.Damage, 3f, boltRange, 999, false, 0f);
                    CastSpellEffect(upgrade, Position, target, this, 0f, boltRange);
                    GameSession.GetInstance().Camera2?.StartShake(3f, 0.15f);
                }
                break;
            }
            case Category.Empower:
                // Empower sets the FrostTimer2 and empowerBonus that the amplify step reads on
                // later casts. The bonus is at least 0.1.
                FrostTimer2 = upgrade.Duration;
                empowerBonus = Math.Max(0.1f, upgrade.Damage);
                lightningTickTimer = 0f;
                QueueShockwave(0.2f, upgrade.Duration);
                CastSpellEffect(upgrade, Position, Position, this, 0f, 0f);
                context.Particles?.SpawnGlowingUpwardParticles(Position, 14, ArcaneColor, 1.6f);
                break;
            case Category.StormField:
                // StormField anchors on the target. Its radius argument is 650 with an active
                // layout and 300 otherwise.
                ArcCenter = target;
                ArcTimer = upgrade.Duration;
                auraTickTimer = 0f;
                CastSpellEffect(upgrade, Position, target, this, GameSession.GetInstance().HasActiveLayout() ? 650f : 300f, 0f);
                break;
            case Category.Bulwark:
                StunTimer = upgrade.Duration;
                bulwarkTimer = 0f;
                QueueShockwave(0.4f, upgrade.Duration);
                SpawnHeroAura(new Color(255, 235, 150));
                context.Particles?.SpawnDivinePillar(Position, 40, Color.White, new Color(255, 235, 150), 520f, 55f);
                TriggerNovaBurst(Position, 170f, new Color(255, 235, 150));
                break;
            case Category.Sanctuary:
            {
                Color holyColor = new Color(255, 240, 160);
                // Sanctuary first heals the caster by a share of spawn ticks, passed through
                // ScaleCostWithBuffs and clamped to spawn.
                SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + ScaleCostWithBuffs((long)(GetSpawnTicks() * upgrade.Damage))));
                int tileSize = context.Source?.GetTileSize() ?? 300;
                foreach (Building building in GameSession.GetInstance().BuildingsByCell.Values)
                {
                    // A building counts when it is non-null, has health and has Group ≥ 0;
                    // distance is measured from its tile center against the scaled range. Only a
                    // positive return from ApplyIncomingDamage shows particles and reports the
                    // amount to the dialog.
                    if (building != null && building.HasHealth() && building.Group >= 0)
                    {
                        Vector2 buildingCenter = building.Position + new Vector2(tileSize / 2f, tileSize / 2f);
                        if (!(Vector2.Distance(Position, buildingCenter) > context.ScaleDamage(upgrade.Range)))
                        {
                            long restored = building.ApplyIncomingDamage((long)(building.ComputeSurvivability() * upgrade.Damage));
                            if (restored > 0)
                            {
                                context.Particles?.SpawnUpwardParticles(buildingCenter, 10, holyColor, 1.4f, 1f);
                                GameSession.GetInstance().ActiveDialog?.AddPendingGold(building.TilePoint(), restored);
                            }
                        }
                    }
                }
                for (int i = 0; i < 12; i++)
                {
                    float angle = MathF.PI * 2f * i / 12f;
                    Vector2 ray = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                    context.Particles?.SpawnTetherParticles(Position, Position + ray * 450f, holyColor, 0.7f, 1.6f);
                }
                context.Particles?.SpawnDivinePillar(Position, 70, Color.White, holyColor, 680f, 90f);
                context.Particles?.SpawnNovaPulse(Position, context.ScaleDamage(upgrade.Range), holyColor, 80, 460f, 40, 1.2f);
                context.Particles?.SpawnGlowingUpwardParticles(Position, 24, Color.White, 2.2f);
                context.Particles?.SpawnExplosionParticles(Position, 22, holyColor, 1.5f);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                break;
            }
            case Category.PulseField:
            {
                NovaPulseStrike pulse = new NovaPulseStrike();
                pulse.Context = context;
                PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects08(), Position, 0.9f);
                pulse.Center = target;
                pulse.Radius = radius;
                pulse.Damage = (long)(damage * upgrade.Damage);
                // Runs three cycles at 0, 0.7 and 1.4 s, each followed 0.35 s later by
                // ExecuteWithEffects. OnFinished and FollowUp are assigned on first use when null
                // and reused for the later entries.
                for (int i = 0; i < 3; i++)
                {
                    float delay = i * 0.7f;
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = delay,
                        Callback = pulse.OnFinished ?? (pulse.OnFinished = pulse.Execute)
                    });
                    delayedActions.Add(new DelayedAction
                    {
                        Delay = delay + 0.35f,
                        Callback = pulse.FollowUp ?? (pulse.FollowUp = pulse.ExecuteWithEffects)
                    });
                }
                TriggerNovaBurst(pulse.Center, pulse.Radius, new Color(150, 240, 170));
                break;
            }
            case Category.Lance:
            {
                Vector2 heading = target - Position;
                if (heading == Vector2.Zero)
                {
                    heading = new Vector2(1f, 0f);
                }
                heading.Normalize();
                // Lance adds one projectile to the caster's list. It starts at the caster's
                // position with the normalized heading, speed 1700, a 999-hit limit and Piercing
                // set.
                projectiles.Add(new ProjectileData
                {
                    Position = Position,
                    Direction = heading,
                    Speed = 1700f,
                    Range = ComputeStrike(400f),
                    Damage = (long)(damage * upgrade.Damage),
                    MaxHits = 999,
                    Scale = 2.4f,
                    Piercing = true
                });
                SpawnBurstEffect(Position, new Color(150, 240, 170), 1.2f);
                context.Particles?.SpawnNovaPulse(Position, 150f, new Color(150, 240, 170), 40, 460f, 20, 0.9f);
                context.Particles?.SpawnTracerLine(Position, Position + heading * 700f, new Color(150, 240, 170), 30);
                GameSession.GetInstance().Camera2?.StartShake(4f, 0.2f);
                break;
            }
            case Category.PoisonCloud:
            {
                Color poisonColor = new Color(90, 200, 80);
                long poisonDamage = Math.Max(1L, (long)(damage * upgrade.Damage));
                // Every enemy within radius of the target gets a knockback with Duration and
                // ApplyStatus with 3 and the poison damage. PoisonCenter and PoisonTimer keep the
                // cloud for later ticks.
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && !(Vector2.Distance(target, GetPosition(enemy)) > radius))
                    {
                        GameSession.GetInstance().ApplyKnockback(enemy, 0.01f, upgrade.Duration);
                        GameSession.GetInstance().ApplyStatus(enemy, 3f, poisonDamage);
                        context.Particles?.SpawnCrystalCage(GetPosition(enemy), upgrade.Duration, poisonColor, 8, 85f, 120f);
                        context.Particles?.SpawnUpwardParticles(GetPosition(enemy), 8, poisonColor, 1f, 1f);
                    }
                }
                PoisonCenter = target;
                PoisonTimer = upgrade.Duration;
                spikeTickTimer = 0f;
                context.Particles?.SpawnImplosion(target, radius, 36, poisonColor);
                TriggerNovaBurst(target, radius, poisonColor);
                SpawnBurstEffect(target, poisonColor, 1.3f);
                break;
            }
        }
        // This list picks the follow-up center: these profiles act around the caster, all others
        // around the clamped target. It is separate from the Singularity list.
        bool castOnSelf = upgrade.Profile is Category.Inferno or Category.Rage or Category.Focus or Category.Barrier or Category.Heal or Category.Taunt or Category.Earthquake or Category.Aura or Category.Bulwark or Category.Sanctuary or Category.Frostbite or Category.Immolation or Category.BloodPact or Category.Vortex or Category.Cataclysm or Category.Empower;
        Vector2 center = (castOnSelf ? Position : target);
        // Upgrades of every hero class except Holy trigger the shockwave, sized by the larger of
        // radius and upgrade.Range.
        if (upgrade.Hero != HeroClass.Holy)
        {
            TriggerShockwave(center, context.Tint, Math.Max(radius, upgrade.Range));
        }
        // Aftershock repeats half the damage per stack 1 s later at the same center, with a radius
        // of at least 300. Damage 400 at upgrade.Damage 1.5 with 2 stacks gives 600. Upgrades with
        // no damage skip it.
        int aftershock = CountTrait(ItemTrait.Aftershock);
        if (aftershock > 0 && upgrade.Damage > 0f)
        {
            ShockwaveTextStrike echo = new ShockwaveTextStrike();
            echo.Context = context;
            echo.Center = center;
            echo.Radius = Math.Max(radius, 300f);
            echo.Damage = Math.Max(1L, (long)(damage * upgrade.Damage * 0.5f * aftershock));
            echo.Tint = Color.Lerp(echo.Context.Tint, Color.White, BetaFactor);
            delayedActions.Add(new DelayedAction
            {
                Delay = 1f,
                Callback = echo.Execute
            });
        }
        if (HasGravityWell)
        {
            Color wellColor = new Color(170, 90, 255);
            // The well reaches 300 beyond the larger of radius and 450, so it is always at least
            // 750.
            float wellRadius = Math.Max(radius, 450f) + 300f;
            foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
            {
                if (enemy.IsAlive() && IsTargetable(enemy))
                {
                    Vector2 enemyPosition = GetPosition(enemy);
                    Vector2 pull = center - enemyPosition;
                    float distance = pull.Length();
                    if (!(distance > wellRadius) && !(distance < 60f))
                    {
                        // Positions are moved directly rather than through velocity, by min(150,
                        // distance − 40) toward the center. An enemy 100 away moves 60 and ends 40
                        // from the center; one 500 away moves 150.
                        enemy.Position += pull / distance * Math.Min(150f, distance - 40f);
                    }
                }
            }
            context.Particles?.SpawnImplosion(center, wellRadius, 46, wellColor);
            context.Particles?.SpawnShockwaveRing(center, wellRadius * 0.6f, wellColor, 0.5f, 8f);
            context.Particles?.SpawnGlowingSpiralParticles(center, 12, wellColor, 1.3f);
        }
        // HasEchoCast takes precedence over the Echo trait: 30% rather than 25%, and the two never
        // add up. The roll is skipped while isEchoCast is set. The recast fires 0.4s later at the
        // clamped target.
        double echoChance = (HasEchoCast ? 0.3 : ((CountTrait(ItemTrait.EchoCrown) > 0) ? 0.25 : 0.0));
        // The recast gets this cast's context, so it reuses the same tint and multiplier. Its
        // Status holds the ranked upgrade, and the roll uses the session's shared random source.
        if (echoChance > 0.0 && !isEchoCast && GameSession.GetInstance().random.NextDouble() < echoChance)
        {
            DamageTextPopup recast = new DamageTextPopup();
            recast.Context = context;
            recast.Status = upgrade;
            recast.Center = target;
            delayedActions.Add(new DelayedAction
            {
                Delay = 0.4f,
                Callback = recast.Execute
            });
        }
        // EchoActive is cleared only on this successful path.
        EchoActive = false;
        return true;
    }
}
