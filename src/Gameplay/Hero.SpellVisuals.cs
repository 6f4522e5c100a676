/*
 * Plays the visual side of a spell cast and moves the hero without letting its hit box overlap
 * walls. CastSpell looks up the spell, applies two early handlers, and otherwise runs a per-kind
 * set of particle, explosion, tether and burst calls. Some kinds put their state on a small holder
 * object and schedule timed follow-ups through the EffectDriver. Tick2 steps a sprite's frames on
 * a fixed 0.06 second clock and then fades it out. ResolveMovement first frees a stuck hero with a
 * ring search, then slides the move along each axis on its own.
 */
using System;
using EvvaBex;
using Game;
using Gameplay.Ui;
using Microsoft.Xna.Framework;

namespace Gameplay
{
    public partial class Hero
    {
        /// <summary>
        /// Caster may be null, as for a preview or scripted cast. Only then is the floating level
        /// label shown. Several kinds also switch between a caster-driven form and a plain visual
        /// form on the same null check. The variant picks which of the unit's spells is used.
        /// </summary>
        internal static void CastSpell(string spellName, int level, Vector2 origin, Vector2 target, Hero2 caster = null, int variant = 0)
        {
            // One driver per cast carries caster, origin, target, colour and power scale. Every
            // scheduled follow-up reads its state from this same driver through the holder objects
            // below.
            EffectDriver driver = new EffectDriver();
            driver.Caster = caster;
            driver.Target = target;
            driver.Origin = origin;

            // The null-conditional turns an unknown unit name into a null spell, which the next
            // check handles as a silent no-op.
            SpellData spell = UnitRoster.FindUnitByName(spellName)?.GetSpell(variant);

            if (spell == null)
            {
                return;
            }

            // A caster whose target tile is blocked gets no visuals at all. The check comes before
            // any particle is spawned.
            if (driver.Caster != null && driver.Caster.IsTileBlocked(driver.Target))
            {
                return;
            }

            driver.Color = GetHeroColor(spell);

            ParticleSystem particles = MainGame.Instance().Particles();

            // The label joins the localized level prefix with the level number, and shows it over
            // the upper-case spell name. Its colour is the spell colour lerped 35% toward white.
            if (driver.Caster == null)
            {
                FloatingText.Show($"{Localization.LocalizedText.SpellLevelLabel()}{level}", spell.DisplayName.ToUpperInvariant(), driver.Origin, Color.Lerp(driver.Color, Color.White, 0.35f), false, false, null, false, false, 1.5f, false, FloatingTextOffset);
            }

            // Each SpellFocus trait instance on the caster's items adds 15%. For example, two
            // instances give 1 + 0.15 × 2 = 1.3. With no caster the scale stays at 1.
            driver.PowerScale = 1f + 0.15f * (driver.Caster != null ? Core.CountTraitInstances(driver.Caster.itemList, ItemTrait.SpellFocus) : 0);

            // Holy spells are first offered to TryCastAbility. Only if it returns false does the
            // generic path below run.
            if (spell.Class == HeroClass.Holy)
            {
                bool boosted = MainGame.Instance().IsWorldReady();
                // For the short-range spell the range is 650 when the world is ready and 300 when
                // it is not. For any other Holy spell the range is spell.Radius when the world is
                // not ready. When it is ready the range becomes max(Radius × 1.75, 750), so a
                // radius of 400 gives max(700, 750) = 750.
                float range = spell.Name == Localization.LocalizedText.ShortRangeSpellName() ? (boosted ? 650f : 300f) : (boosted ? Math.Max(spell.Radius * 1.75f, 750f) : spell.Radius);
                // The low-reach spell uses 750 and all other Holy spells use 1100, doubled once
                // the world is ready (1500 or 2200).
                float height = (spell.Name == Localization.LocalizedText.LowReachSpellName() ? 750f : 1100f) * (boosted ? 2f : 1f);

                if (TryCastAbility(spell, driver.Origin, driver.Target, null, range, height))
                {
                    return;
                }
            }

            // ExecuteSpell gets the driver-scaled radius. A true result means the spell was fully
            // handled and the per-kind fallback is skipped.
            if (ExecuteSpell(spell, driver.Origin, driver.Target, driver.Color, driver.Caster, driver.ScaleRadius(spell.Radius)))
            {
                return;
            }

            // The fallback branches on the spell kind. Kinds not listed fall to the default
            // spiral-and-burst at the origin.
            switch (spell.Kind)
            {
                case SkillKind.DivineLight:
                    // Only the wave spell cast by a real caster gets the four-beam fan. Every
                    // other DivineLight cast, and a caster-less wave, takes the tether-and-pillar
                    // branch.
                    if (spell.Name == Localization.LocalizedText.WaveSpellName() && driver.Caster != null)
                    {
                        WaveHolder wave = new WaveHolder();
                        wave.Driver = driver;
                        Vector2 direction = wave.Driver.Target - wave.Driver.Origin;
                        // A zero aim vector is given angle 0, so the fan points along +X rather
                        // than relying on the direction's components.
                        float angle = direction == Vector2.Zero ? 0f : MathF.Atan2(direction.Y, direction.X);
                        // Reach reaches 450 past the target and is never under 900, then doubles
                        // when the world is ready. A target 600 away gives max(900, 1050) = 1050,
                        // or 2100 when ready.
                        wave.Reach = Math.Max(900f, direction.Length() + 450f) * (MainGame.Instance().IsWorldReady() ? 2f : 1f);

                        // Each iteration creates its own ForceWaveEffect, so each scheduled Launch
                        // keeps its own Direction. All four share the one WaveHolder and its
                        // reach.
                        for (int i = 0; i < 4; i++)
                        {
                            ForceWaveEffect effect = new ForceWaveEffect();
                            effect.Wave = wave;
                            // The offsets (i − 1.5) × 0.05 give −0.075, −0.025, 0.025 and 0.075
                            // radians, a fan centred on the aim. The launches fire 0.12 s apart,
                            // from 0 to 0.36 s.
                            float waveAngle = angle + (i - 1.5f) * 0.05f;
                            effect.Direction = new Vector2(MathF.Cos(waveAngle), MathF.Sin(waveAngle));
                            effect.Wave.Driver.Schedule(i * 0.12f, new Action(effect.Launch));
                        }

                        PlayExplosionEffect(wave.Driver.Origin, wave.Driver.Color, 0.8f);
                        particles?.SpawnNovaPulse(wave.Driver.Origin, 130f, wave.Driver.Color, 30, 420f, 16, 0.7f);
                    }
                    else
                    {
                        SpawnTetherEffect(driver.Origin, driver.Target, driver.Color);
                        PlayExplosionEffect(driver.Target, driver.Color, 1.5f);
                        particles?.SpawnDivinePillar(driver.Target, 30, Color.White, driver.Color, 480f, 55f);
                        particles?.SpawnNovaPulse(driver.Target, 190f, driver.Color, 40, 400f, 20, 1f);
                        // The follow-up runs 0.15 s after the impact visuals that were spawned
                        // right away.
                        driver.Schedule(0.15f, new Action(driver.FollowUp));
                    }
                    break;

                case SkillKind.Lightning:
                    particles?.SpawnLightningArc(driver.Origin, driver.Target, Color.Lerp(driver.Color, new Color(140, 210, 255), 0.5f), 2f);
                    particles?.SpawnShockedStatic(driver.Target);
                    PlayExplosionEffect(driver.Target, driver.Color, 1.5f);
                    break;

                case SkillKind.FrostBolt:
                    {
                        // The fixed icy colour replaces the spell colour for every frost visual
                        // and for the burst.
                        Color frost = new Color(150, 225, 255);
                        SpawnTetherEffect(driver.Origin, driver.Target, frost);
                        PlayExplosionEffect(driver.Target, frost, 1.6f);
                        particles?.SpawnSnowflakeBurst(driver.Target, 230f, frost, 6);
                        particles?.SpawnFrostShards(driver.Target, 20, Color.LightCyan);
                        driver.ApplyBurst(driver.Target, 200f, frost);
                        break;
                    }

                case SkillKind.Blizzard:
                    PlayExplosionEffect(driver.Target, driver.Color, 1.8f);
                    // Radius is floored at 200. Blizzard spawns pulse and snowfall but no burst.
                    particles?.SpawnNovaPulse(driver.Target, Math.Max(200f, spell.Radius), Color.Lerp(driver.Color, new Color(150, 225, 255), 0.4f), 50, 380f, 24, 1f);
                    particles?.SpawnSnowfall(driver.Target, Math.Max(200f, spell.Radius), 28);
                    break;

                case SkillKind.Rejuvenation:
                    {
                        // The nova holder gives the scheduled Pulse and Echo callbacks a shared
                        // radius and colour, floored at 200 after driver scaling.
                        NovaEffect nova = new NovaEffect();
                        nova.Driver = driver;
                        nova.Radius = Math.Max(200f, nova.Driver.ScaleRadius(spell.Radius));
                        nova.Color = new Color(150, 240, 170);

                        // Pulses fire at 0, 0.7 and 1.4 s, and each has an echo 0.35 s later
                        // (0.35, 1.05, 1.75 s).
                        for (int i = 0; i < 3; i++)
                        {
                            float delay = i * 0.7f;
                            nova.Driver.Schedule(delay, new Action(nova.Pulse));
                            nova.Driver.Schedule(delay + 0.35f, new Action(nova.Echo));
                        }

                        // The burst is applied at once, not tied to the first scheduled pulse.
                        nova.Driver.ApplyBurst(nova.Driver.Target, nova.Radius, nova.Color);
                        break;
                    }

                case SkillKind.Plague:
                    {
                        Color plague = new Color(90, 200, 80);
                        // The scaled radius is computed once so the implosion and the burst use
                        // the same value.
                        float radius = Math.Max(200f, driver.ScaleRadius(spell.Radius));
                        particles?.SpawnImplosion(driver.Target, radius, 36, plague);
                        PlayExplosionEffect(driver.Target, plague, 1.3f);
                        driver.ApplyBurst(driver.Target, radius, plague);
                        break;
                    }

                case SkillKind.Nova:
                    PlayExplosionEffect(driver.Target, driver.Color, 1.8f);
                    particles?.SpawnNovaPulse(driver.Target, Math.Max(200f, driver.ScaleRadius(spell.Radius)), driver.Color, 60, 420f, 30, 1f);
                    driver.ApplyBurst(driver.Target, Math.Max(200f, driver.ScaleRadius(spell.Radius)), driver.Color);
                    break;

                case SkillKind.Judgement:
                    PlayExplosionEffect(driver.Target, driver.Color, 1.8f);
                    particles?.SpawnDivinePillar(driver.Target, 46, Color.White, new Color(255, 235, 150), 620f, 80f);
                    driver.ApplyBurst(driver.Target, Math.Max(200f, spell.Radius), driver.Color);
                    break;

                // FireNova and Inferno share one origin-centred fire visual with no burst applied.
                case SkillKind.FireNova:
                case SkillKind.Inferno:
                    PlayExplosionEffect(driver.Origin, driver.Color, 1.8f);
                    particles?.SpawnFireNova(driver.Origin, Math.Max(250f, spell.Radius), 70);
                    particles?.SpawnFlameJet(driver.Origin, 16);
                    break;

                case SkillKind.Earthquake:
                    PlayExplosionEffect(driver.Origin, driver.Color, 1.8f);
                    particles?.SpawnMeteorShockwave(driver.Origin, Math.Max(250f, spell.Radius), new Color(210, 175, 110), new Color(140, 105, 60), 1.2f);
                    driver.ApplyBurst(driver.Origin, Math.Max(250f, spell.Radius), driver.Color);
                    break;

                case SkillKind.BloodNova:
                    PlayExplosionEffect(driver.Origin, driver.Color, 1.8f);
                    particles?.SpawnNovaPulse(driver.Origin, Math.Max(250f, spell.Radius), new Color(255, 70, 60), 60, 480f, 30, 1f);
                    driver.ApplyBurst(driver.Origin, Math.Max(250f, spell.Radius), driver.Color);
                    break;

                case SkillKind.WindLance:
                    // With a caster, WindLance fires a real projectile plus origin visuals.
                    // Without one it falls back to a tether and impact at the target.
                    if (driver.Caster != null)
                    {
                        Vector2 direction = driver.Target - driver.Origin;
                        float length = direction.Length();
                        // Normalizing a length of 0.01 or less is avoided by falling back to +X,
                        // so the projectile always gets a unit direction.
                        direction = length > 0.01f ? direction / length : new Vector2(1f, 0f);
                        Color lance = new Color(150, 240, 170);
                        // The projectile travels 400 past the target with a minimum of 1000,
                        // doubled when the world is ready. A target 800 away gives 1200, or 2400.
                        driver.Caster.EmitProjectile(direction, 3400f, Math.Max(1000f, length + 400f) * (MainGame.Instance().IsWorldReady() ? 2f : 1f), 2.4f, null);
                        PlayExplosionEffect(driver.Origin, lance, 1.2f);
                        particles?.SpawnNovaPulse(driver.Origin, OrbitRadius, lance, 40, 460f, 20, 0.9f);
                        particles?.SpawnTracerLine(driver.Origin, driver.Origin + direction * 700f, lance, 30);
                    }
                    else
                    {
                        SpawnTetherEffect(driver.Origin, driver.Target, driver.Color);
                        PlayExplosionEffect(driver.Target, driver.Color, 1.6f);
                        particles?.SpawnNovaPulse(driver.Target, Math.Max(OrbitRadius, spell.Radius), driver.Color, 50, 440f, 24, 1f);
                    }
                    break;

                case SkillKind.ArcaneBlast:
                    {
                        // The radius has OrbitRadius as its lower bound, and the same value sizes
                        // both the nova pulse and the burst.
                        float radius = Math.Max(OrbitRadius, driver.ScaleRadius(spell.Radius));
                        particles?.SpawnImplosion(driver.Origin, 160f, 22, driver.Color);
                        SpawnTetherEffect(driver.Origin, driver.Target, driver.Color);
                        PlayExplosionEffect(driver.Target, driver.Color, 1.8f);
                        particles?.SpawnNovaPulse(driver.Target, radius, driver.Color, 70, 460f, 36, 1.1f);
                        driver.ApplyBurst(driver.Target, radius, driver.Color);
                        break;
                    }

                // These three kinds share one origin-centred pillar, spiral and burst.
                case SkillKind.Blessing:
                case SkillKind.Sanctuary:
                case SkillKind.Consecration:
                    particles?.SpawnDivinePillar(driver.Origin, 40, Color.White, new Color(255, 240, 170), 600f, BeamLength);
                    particles?.SpawnSpiralParticles(driver.Origin, 30, driver.Color, 1.5f);
                    particles?.SpawnUpwardParticles(driver.Origin, 26, Color.Lerp(driver.Color, Color.White, 0.35f), 1.9f, 1f);
                    driver.ApplyBurst(driver.Origin, 220f, driver.Color);
                    break;

                case SkillKind.ChainBeam:
                case SkillKind.SoulLink:
                    SpawnChainBeamEffect(driver.Origin, driver.Target);
                    PlayExplosionEffect(driver.Target, driver.Color, 1.5f);
                    particles?.SpawnNovaPulse(driver.Target, Math.Max(220f, spell.Radius), driver.Color, 50, 440f, 26, 1f);
                    break;

                case SkillKind.Eclipse:
                    {
                        // The holder's radius is floored at 220 and shared by every ring and by
                        // the scheduled tracers. The second ring and pulse are scaled by
                        // GlowAlpha.
                        RadiusHolder holder = new RadiusHolder();
                        holder.Driver = driver;
                        holder.Radius = Math.Max(220f, holder.Driver.ScaleRadius(spell.Radius));
                        SpawnChainBeamEffect(holder.Driver.Origin, holder.Driver.Target);
                        particles?.SpawnImplosion(holder.Driver.Target, holder.Radius, 60, GlowColor);
                        particles?.SpawnShockwaveRing(holder.Driver.Target, holder.Radius, GlowColor, 0.8f, 24f);
                        particles?.SpawnShockwaveRing(holder.Driver.Target, holder.Radius * GlowAlpha, ShadowColor, GlowAlpha, 12f);
                        particles?.SpawnNovaPulse(holder.Driver.Target, holder.Radius, ShadowColor, 80, 520f, 40, 1.3f);
                        particles?.SpawnDivinePillar(holder.Driver.Target, 36, Color.White, ShadowColor, 600f, BeamLength);

                        // Three tracers, each with its own Index, fire at 0.4, 0.75 and 1.1 s on
                        // the shared holder.
                        for (int i = 0; i < 3; i++)
                        {
                            RadialTracerEffect tracer = new RadialTracerEffect();
                            tracer.Holder = holder;
                            tracer.Index = i;
                            tracer.Holder.Driver.Schedule(0.4f + i * 0.35f, new Action(tracer.Fire));
                        }
                        break;
                    }

                case SkillKind.ShadowTether:
                    SpawnChainBeamEffect(driver.Origin, driver.Target);

                    // Five tether pulses fire 0.09 s apart, from 0.05 to 0.41 s.
                    for (int i = 0; i < 5; i++)
                    {
                        TetherEffect tether = new TetherEffect();
                        tether.Driver = driver;
                        // Only the fifth pulse (i == 4) is flagged as last, so Fire can tell the
                        // final pulse from the others.
                        tether.IsLast = i == 4;
                        tether.Driver.Schedule(0.05f + i * 0.09f, new Action(tether.Fire));
                    }
                    break;

                case SkillKind.ShadowVeil:
                    particles?.SpawnImplosion(driver.Origin, 260f, 34, GlowColor);
                    particles?.SpawnGlowingSpiralParticles(driver.Origin, 18, driver.Color, 1.3f);
                    driver.ApplyBurst(driver.Origin, 220f, driver.Color);
                    break;

                case SkillKind.VoidCollapse:
                    {
                        // The collapse radius is floored at 200. The inner implosion is scaled by
                        // GlowAlpha.
                        DivinePillarEffect collapse = new DivinePillarEffect();
                        collapse.Driver = driver;
                        collapse.Radius = Math.Max(200f, collapse.Driver.ScaleRadius(spell.Radius));
                        particles?.SpawnImplosion(collapse.Driver.Target, collapse.Radius, 56, ShadowColor);
                        particles?.SpawnImplosion(collapse.Driver.Target, collapse.Radius * GlowAlpha, 30, GlowColor);
                        particles?.SpawnShockwaveRing(collapse.Driver.Target, collapse.Radius, GlowColor, 0.5f, 12f);
                        particles?.SpawnGlowingSpiralParticles(collapse.Driver.Target, 22, ShadowColor, 1.7f);
                        // The RingThickness constant is used here as the delay before Collapse
                        // runs.
                        collapse.Driver.Schedule(RingThickness, new Action(collapse.Collapse));
                        break;
                    }

                case SkillKind.Drain:
                    SpawnTetherEffect(driver.Origin, driver.Target, driver.Color);
                    particles?.SpawnGlowingSpiralParticles(driver.Target, 18, driver.Color, 1.2f);
                    particles?.SpawnImplosion(driver.Target, 200f, 20, GlowColor);
                    break;

                case SkillKind.Shadowstep:
                    particles?.SpawnImplosion(driver.Origin, 180f, 16, AccentColor);
                    particles?.SpawnTracerLine(driver.Origin, driver.Target, Color.Lerp(driver.Color, Color.White, 0.5f), 16);
                    particles?.SpawnNovaPulse(driver.Origin, OrbitRadius, driver.Color, 36, 440f, 18, 0.8f);
                    PlayExplosionEffect(driver.Target, driver.Color, 1.1f);
                    break;

                case SkillKind.Meteor:
                    {
                        // The meteor holder stores the floored radius and an earth colour for the
                        // delayed Impact.
                        MeteorEffect meteor = new MeteorEffect();
                        meteor.Driver = driver;
                        meteor.Radius = Math.Max(220f, meteor.Driver.ScaleRadius(spell.Radius));
                        meteor.Color = new Color(210, 175, 110);
                        particles?.SpawnImplosion(meteor.Driver.Origin, OrbitRadius, 16, EmberColor);
                        particles?.SpawnUpwardParticles(meteor.Driver.Origin, 14, new Color(180, 150, 110), 1.4f, 1f);
                        SpawnRadialBurst(meteor.Driver.Origin, 120f, EmberColor);
                        // With a caster the impact lands 0.5 s after the wind-up visuals. Without
                        // one it is scheduled with no delay.
                        meteor.Driver.Schedule(meteor.Driver.Caster != null ? 0.5f : 0f, new Action(meteor.Impact));
                        break;
                    }

                case SkillKind.EmberWard:
                    PlayExplosionEffect(driver.Origin, driver.Color, 1.4f);
                    particles?.SpawnSpiralParticles(driver.Origin, 30, EmberColor, 1.5f);
                    particles?.SpawnShockwaveRing(driver.Origin, Math.Max(220f, spell.Radius), driver.Color, 0.5f, 10f);
                    break;

                case SkillKind.EmberNova:
                    PlayExplosionEffect(driver.Origin, driver.Color, 1.6f);
                    particles?.SpawnNovaPulse(driver.Origin, Math.Max(250f, spell.Radius), EmberColor, 70, 480f, 36, 1.2f);
                    driver.ApplyBurst(driver.Origin, Math.Max(250f, spell.Radius), driver.Color);
                    break;

                case SkillKind.Snipe:
                    particles?.SpawnTracerLine(driver.Origin, driver.Target, driver.Color, 10);
                    PlayExplosionEffect(driver.Target, driver.Color, 2f);
                    particles?.SpawnShockwaveRing(driver.Target, 220f, driver.Color, RingThickness, 9f);
                    break;

                case SkillKind.Tremor:
                    {
                        // The holder is shared by all sparks. Each spark keeps its own radius.
                        ColorHolder holder = new ColorHolder();
                        holder.Driver = driver;
                        float radius = Math.Max(250f, holder.Driver.ScaleRadius(spell.Radius));
                        holder.Color = new Color(210, 175, 110);
                        // The opening shockwave uses the base radius scaled by RingThickness, not
                        // the full radius.
                        particles?.SpawnMeteorShockwave(holder.Driver.Origin, radius * RingThickness, holder.Color, new Color(140, 105, 60), 1.2f);

                        for (int i = 0; i < 3; i++)
                        {
                            UpwardSparkEffect spark = new UpwardSparkEffect();
                            spark.Holder = holder;
                            // The sparks grow outward at 40%, 70% and 100% of the radius. A 250
                            // radius gives 100, 175 and 250, fired at 0.05, 0.27 and 0.49 s.
                            float scale = i == 0 ? 0.4f : i == 1 ? 0.7f : 1f;
                            spark.Radius = radius * scale;
                            spark.Holder.Driver.Schedule(0.05f + i * 0.22f, new Action(spark.Fire));
                        }
                        break;
                    }

                case SkillKind.Apocalypse:
                    PlayExplosionEffect(driver.Origin, driver.Color, 2.2f);
                    particles?.SpawnDivinePillar(driver.Origin, 44, Color.White, driver.Color, 620f, 70f);
                    particles?.SpawnNovaPulse(driver.Origin, 420f, driver.Color, 80, 500f, 40, 1.3f);
                    driver.ApplyBurst(driver.Origin, 420f, driver.Color);
                    break;

                case SkillKind.WarCry:
                    particles?.SpawnShockwaveRing(driver.Origin, 300f, new Color(255, 140, 60), 0.5f, 10f);
                    particles?.SpawnUpwardParticles(driver.Origin, 16, new Color(200, 190, 170), 1.6f, 1f);
                    driver.ApplyBurst(driver.Origin, 300f, driver.Color);
                    break;

                case SkillKind.Bloodlust:
                    PlayExplosionEffect(driver.Origin, new Color(200, 30, 50), 2f);
                    particles?.SpawnImplosion(driver.Origin, 200f, 20, new Color(200, 30, 50));
                    particles?.SpawnNovaPulse(driver.Origin, Math.Max(250f, spell.Radius), new Color(200, 30, 50), 60, 460f, 30, 1.1f);
                    driver.ApplyBurst(driver.Origin, Math.Max(250f, spell.Radius), new Color(200, 30, 50));
                    break;

                case SkillKind.Regrowth:
                    particles?.SpawnImplosion(driver.Origin, Math.Max(300f, spell.Radius), 40, new Color(110, 220, 150));
                    particles?.SpawnShockwaveRing(driver.Origin, Math.Max(300f, spell.Radius), new Color(110, 220, 150), 0.5f, 10f);
                    PlayExplosionEffect(driver.Origin, new Color(110, 220, 150), 1.5f);
                    break;

                case SkillKind.Cataclysm:
                    PlayExplosionEffect(driver.Origin, driver.Color, 2.2f);
                    particles?.SpawnDivinePillar(driver.Origin, 44, Color.White, new Color(210, 175, 110), 620f, 70f);
                    particles?.SpawnMeteorShockwave(driver.Origin, 420f, new Color(210, 175, 110), new Color(140, 105, 60), 1.3f);
                    driver.ApplyBurst(driver.Origin, 420f, new Color(210, 175, 110));
                    break;

                case SkillKind.Sunfire:
                    {
                        Color sun = new Color(255, 150, 70);
                        float radius = Math.Max(300f, driver.ScaleRadius(spell.Radius));
                        PlayExplosionEffect(driver.Origin, sun, 2f);
                        particles?.SpawnDivinePillar(driver.Origin, 40, Color.White, sun, 600f, 65f);
                        particles?.SpawnShockwaveRing(driver.Origin, radius, sun, 0.5f, 12f);
                        driver.ApplyBurst(driver.Origin, radius * GlowAlpha, sun);
                        break;
                    }

                case SkillKind.Radiance:
                    particles?.SpawnSpiralParticles(driver.Origin, 30, driver.Color, 1.5f);
                    particles?.SpawnGlowingSpiralParticles(driver.Origin, 26, Color.Lerp(driver.Color, Color.White, 0.4f), 1.5f);
                    particles?.SpawnNovaPulse(driver.Origin, 260f, driver.Color, 50, 460f, 26, 0.9f);

                    // Twelve rays are spaced 2π/12 (30°) apart.
                    for (int i = 0; i < 12; i++)
                    {
                        float angle = 6.2831855f * i / 12f;
                        Vector2 ray = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                        // Each ray runs from BaseSpeed out to 360 along its direction.
                        // Even-indexed rays are white and odd ones use the spell colour.
                        particles?.SpawnTracerLine(driver.Origin + ray * BaseSpeed, driver.Origin + ray * 360f, i % 2 == 0 ? Color.White : driver.Color, 10);
                    }
                    break;

                case SkillKind.Twinshadow:
                    // Two implosions sit OrbitRadius to the right and left of the origin, mirrored
                    // on the X axis.
                    particles?.SpawnImplosion(driver.Origin + new Vector2(OrbitRadius, 0f), 200f, 18, GlowColor);
                    particles?.SpawnImplosion(driver.Origin - new Vector2(OrbitRadius, 0f), 200f, 18, GlowColor);
                    particles?.SpawnGlowingSpiralParticles(driver.Origin, 20, ShadowColor, 1.4f);
                    particles?.SpawnShockwaveRing(driver.Origin, 260f, GlowColor, 0.5f, 10f);
                    driver.ApplyBurst(driver.Origin, 220f, ShadowColor);
                    break;

                case SkillKind.Rally:
                    PlayExplosionEffect(driver.Origin, WarriorColor, 2f);
                    particles?.SpawnNovaPulse(driver.Origin, 400f, WarriorColor, 70, 500f, 36, 1.2f);
                    particles?.SpawnDivinePillar(driver.Origin, 36, Color.White, WarriorColor, 560f, BeamLength);
                    driver.ApplyBurst(driver.Origin, 380f, WarriorColor);
                    break;

                case SkillKind.Immolate:
                    particles?.SpawnSpiralParticles(driver.Origin, 36, new Color(255, 120, 50), 1.7f);
                    particles?.SpawnUpwardParticles(driver.Origin, 34, new Color(255, 170, 110), 2.2f, 1f);
                    particles?.SpawnFlameJet(driver.Origin, 20);
                    particles?.SpawnFireNova(driver.Origin, 170f, 40);
                    driver.ApplyBurst(driver.Origin, 240f, new Color(255, 120, 50));
                    break;

                case SkillKind.Empower:
                    particles?.SpawnSpiralParticles(driver.Origin, 36, driver.Color, 1.7f);
                    particles?.SpawnUpwardParticles(driver.Origin, 34, Color.Lerp(driver.Color, Color.White, 0.35f), 2.2f, 1f);
                    particles?.SpawnGlowingSpiralParticles(driver.Origin, 22, Color.Lerp(driver.Color, Color.White, 0.3f), 1.4f);
                    particles?.SpawnNovaPulse(driver.Origin, 200f, driver.Color, 40, 420f, 20, 0.8f);
                    driver.ApplyBurst(driver.Origin, 240f, driver.Color);
                    break;

                case SkillKind.Ascend:
                    particles?.SpawnSpiralParticles(driver.Origin, 36, new Color(255, 170, 60), 1.7f);
                    particles?.SpawnUpwardParticles(driver.Origin, 34, new Color(255, 200, 130), 2.2f, 1f);
                    particles?.SpawnNovaPulse(driver.Origin, 260f, new Color(255, 200, 90), 50, 400f, 24, 1f);
                    driver.ApplyBurst(driver.Origin, 260f, new Color(255, 200, 90));
                    break;

                default:
                    particles?.SpawnSpiralParticles(driver.Origin, 30, driver.Color, 1.5f);
                    particles?.SpawnGlowingSpiralParticles(driver.Origin, 14, Color.Lerp(driver.Color, Color.White, 0.4f), 1f);
                    particles?.SpawnUpwardParticles(driver.Origin, 26, Color.Lerp(driver.Color, Color.White, 0.35f), 1.9f, 1f);
                    driver.ApplyBurst(driver.Origin, 220f, driver.Color);
                    break;
            }
        }

        /// <summary>
        /// Advances a sprite animation on a fixed 0.06 s step and hides the sprite once its fade
        /// time reaches 1.6 s. Once invisible it returns early, so the accumulator stops growing.
        /// </summary>
        private void Tick2(float deltaTime)
        {
            if (IsInvisible())
            {
                return;
            }

            // The frame count is read from the loaded sprite on every call, before any steps run.
            int frameCount = SpriteLibrary.GetLoadedSprite(AttackController.SheetIndex(), TextureName).FrameCount();

            tickAccumulator += deltaTime;

            // The loop lets one large deltaTime catch up several steps. A 0.2 s delta runs three
            // steps and leaves about 0.02 s for the next call.
            while (tickAccumulator >= 0.06f)
            {
                tickAccumulator -= 0.06f;

                // Frames advance until the last index. After that, each step adds to FadeTime
                // instead. With 1 or 0 frames the sprite goes straight to fading.
                if (FrameIndex < frameCount - 1)
                {
                    ++FrameIndex;
                }

                else
                {
                    FadeTime += 0.06f;
                }
            }

            // At 1.6 / 0.06 ≈ 26.7, it takes about 27 steps past the last frame before the sprite
            // is hidden. A 5-frame sprite therefore stays visible for roughly (4 + 27) × 0.06 ≈
            // 1.86 s.
            if (FadeTime >= 1.6f)
            {
                SetInvisible(true);
            }
        }

        private static Vector2 GetAnchorPosition(Creature target)
        {
            return target.Position;
        }

        /// <summary>
        /// Gives the vector from one point to another in world space when the camera is flat. In
        /// isometric view it gives the difference of both points after projection, which is a
        /// screen-space offset.
        /// </summary>
        internal static Vector2 ComputeDisplacement(Vector2 from, Vector2 to)
        {
            if (!Camera.IsIsometric)
            {
                return to - from;
            }

            return Camera.Project(to.X, to.Y) - Camera.Project(from.X, from.Y);
        }

        /// <summary>
        /// Returns the position the hero can actually reach toward desired. It may also move the
        /// hero first to get it out of an overlap.
        /// </summary>
        private Vector2 ResolveMovement(DungeonMap map, Vector2 desired)
        {
            TrackedPoint probe = default;
            probe.Owner = map;

            // With no map, or during a battle outside endless mode, no collision is done and
            // desired is returned as is.
            if (probe.Owner == null || (MainGame.Instance().ActiveBattle != null && !MainGame.Instance().IsEndlessMode()))
            {
                return desired;
            }

            // The probe carries the hero's hit-box offset, so every overlap test checks the box
            // rather than the raw position.
            probe.Position = HeroOffset();

            Vector2 resolved;

            if (IsHitBoxOverlapping(Position, ref probe))
            {
                bool freed = false;

                // Search rings start 12 apart and go out to 360, which makes 30 rings. Each ring
                // tries 16 directions at π/8 (22.5°) steps, and the first free spot wins.
                for (float radius = 12f; radius <= 360f && !freed; radius += 12f)
                {
                    for (int step = 0; step < 16; step++)
                    {
                        float angle = step * 0.3926991f;
                        Vector2 candidate = Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * radius;

                        if (!IsHitBoxOverlapping(candidate, ref probe))
                        {
                            // Desired is shifted by the same amount as the hero, so the requested
                            // motion stays the same relative to the new position.
                            desired += candidate - Position;
                            Position = candidate;
                            freed = true;
                            break;
                        }
                    }
                }

                // If no free spot exists within 360, the unchecked desired position is returned.
                if (!freed)
                {
                    return desired;
                }
            }

            resolved = Position;

            // X is tested alone at the current Y. The Y test below then uses the already-resolved
            // X. Moving diagonally into a wall on X therefore keeps X and still applies Y, so the
            // hero slides along it.
            if (!IsHitBoxOverlapping(new Vector2(desired.X, resolved.Y), ref probe))
            {
                resolved.X = desired.X;
            }

            if (!IsHitBoxOverlapping(new Vector2(resolved.X, desired.Y), ref probe))
            {
                resolved.Y = desired.Y;
            }

            return resolved;
        }
    }
}
