/*
 * Handles the hero's incoming damage, revival, death and per-frame update. TakeDamage first tries
 * to negate a hit outright and scales the raw amount, which also feeds thorns and rebound. It then
 * derives the taken amount through a chain of reductions and multipliers and lets the shield
 * absorb part of it. Lethal hits can be turned into a rewind or a guardian save before health is
 * subtracted, on-hit reactions run, and zero health hands off to BeginDeath. ResetState restores
 * the fields TakeDamage and Update mutate and places the hero. Update ages effects, then decays
 * timers, regenerates, reads input or picks targets, and moves the hero.
 */
using System;
using System.Collections.Generic;
using Boss;
using EvvaBex;
using EvvaBex.Settings;
using Game;
using Game.Ui;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using LocalizedText = Localization.LocalizedText;

namespace Gameplay;

public partial class Hero
{
    /// <summary>
    /// Works with two amounts: damage is the incoming value, scaled early and used for thorns and
    /// rebound charge, and taken is what reaches shield and health. Nearly every scaling step
    /// truncates to long and floors at 1, so a hit keeps at least 1 point until the shield absorbs
    /// it. attacker and source may each be null; steps that need them are skipped.
    /// </summary>
    public void TakeDamage(long damage, Creature attacker = null, GameContext source = null)
    {
        // A dead hero ignores hits entirely, with no effects, popups or sound.
        if (IsDead())
        {
            return;
        }

        // While HasActiveEffect is true the hit is fully negated with a particle burst. The sound
        // plays only if one of the listed timers is running, but the return happens either way.
        if (HasActiveEffect())
        {
            MainGame.Instance().Particles()?.SpawnExplosionParticles(Position, 6, CurseTimer2 > 0f ? ShadowColor : new Color(255, 235, 150), GlowAlpha);
            if (RingTimer > 0f || CurseTimer2 > 0f || ArcaneTimer > 0f || AttackCooldown > 0f)
            {
                TryPlayAttackSound(true);
            }

            return;
        }

        // Adds 15% while BurnChance is positive, for example 100 to 115; hits of exactly 1 are
        // left alone.
        if (BurnChance > 0f && damage > 1L)
        {
            damage = (long)(damage * 1.15);
        }

        // HazardWard cuts damage by 15% per ward, capped at 60%: two wards turn 100 into 70, and
        // four or more wards give the full 60%.
        if (HasHazard && damage > 1L)
        {
            int wardCount = CountTrait(ItemTrait.HazardWard);
            if (wardCount > 0)
            {
                damage = Math.Max(1L, (long)(damage * (1d - Math.Min(0.6, 0.15 * wardCount))));
            }
        }

        // When HasteTimer2 has run out, the Evasion ability negates the whole hit and restarts its
        // cooldown at 8 seconds divided by the multiplier, so a multiplier of 2 gives 4 seconds.
        // It returns before marks, stasis, grit and thorns, so none of those fire on an evaded
        // hit.
        if (HasteTimer2 <= 0f && HasAbility(Skill.Evasion))
        {
            HasteTimer2 = 8f / GetAbilityMultiplier(Skill.Evasion);
            ParticleSystem particles = MainGame.Instance().Particles();
            particles?.SpawnImplosion(Position, 160f, 14, GlowColor);
            particles?.SpawnGlowingSpiralParticles(Position, 12, ShadowColor, 1f);
            particles?.SpawnCustomParticle(Position, new Vector2(0f, -120f), 0.3f, ShadowColor, 10f, 1f, 0f);
            FloatingText.Show($"{LocalizedText.HeroKeyPrefix()}{GetLevel()}{LocalizedText.DodgeKeyInfix()}{popupIndex}", LocalizedText.DodgeText(), Position + new Vector2(0f, -110f), ShadowColor, false, false, null, false, false, 1f, false, 0f);
            // popupIndex cycles 0 to 5 and is part of the popup key, so consecutive popups get
            // different keys.
            popupIndex = (popupIndex + 1) % 6;
            return;
        }

        // Dodge chance is 10% per Dodge item plus 30% while ReticleTimer runs, capped at 80%; for
        // example, three items with the reticle give 0.6. A successful roll negates the hit like
        // Evasion, without starting any cooldown.
        int dodgeCount = CountTrait(ItemTrait.Dodge);
        if (dodgeCount > 0)
        {
            double dodgeChance = Math.Min(0.8, 0.1f * dodgeCount + (ReticleTimer > 0f ? 0.3f : 0d));
            if (MainGame.Instance().Rng.NextDouble() < dodgeChance)
            {
                ParticleSystem particles = MainGame.Instance().Particles();
                particles?.SpawnGlowingSpiralParticles(Position, 10, Color.White, 1f);
                particles?.SpawnCustomParticle(Position, new Vector2(0f, -120f), 0.3f, Color.White, 10f, 1f, 0f);
                FloatingText.Show($"{LocalizedText.HeroKeyPrefix()}{GetLevel()}{LocalizedText.EvadeKeyInfix()}{popupIndex}", LocalizedText.EvadeText(), Position + new Vector2(0f, -110f), Color.White, false, false, null, false, false, 1f, false, 0f);
                popupIndex = (popupIndex + 1) % 6;
                return;
            }
        }

        // Marks are keyed by attacker.Id(). A marked attacker whose mark has not expired deals
        // 60%.
        if (attacker != null && markExpiry.TryGetValue(attacker.Id(), out float expiry) && expiry > Clock)
        {
            damage = Math.Max(1L, (long)(damage * (double)0.6f));
        }

        // Stasis needs a non-null attacker; hits that arrive only through source do not trigger
        // it.
        if (attacker != null && ProfileStore.StasisDuration() > 0f)
        {
            ApplyStasis(ProfileStore.StasisDuration());
        }

        // Each hit adds one Grit stack up to 10 and restarts the 4-second MarkTimer.
        if (HasAbility(Skill.Grit))
        {
            MarkCount = Math.Min(10, MarkCount + 1);
            MarkTimer = 4f;
            MainGame.Instance().Particles()?.SpawnParticles(Position, 4, new Color(200, 190, 160), 0.5f);
        }

        // Thorns deal 20% of the scaled damage plus 1% of max health, both times the multiplier;
        // with damage 200, max health 1000 and multiplier 1 that is 40 + 10 = 50. The attacker is
        // preferred if alive, the source minion otherwise, and nobody is hit if neither qualifies.
        if (HasAbility(Skill.Thorns))
        {
            float thornsMultiplier = GetAbilityMultiplier(Skill.Thorns);
            long thornsDamage = Math.Max(1L, (long)(damage * 0.2 * thornsMultiplier) + (long)(GetMaxHealth() * 0.01 * thornsMultiplier));
            if (attacker != null && attacker.HasHealth())
            {
                ApplyDamage(attacker, thornsDamage);
            }
            else if (source != null && source.IsAlive())
            {
                ApplyMinionDamage(source, thornsDamage);
            }
        }

        // Flat reduction comes first: with damage 50 and GetTotalDamage 60 the result is the floor
        // of 1. ReduceDamage then applies its own reduction before the multipliers below.
        long taken = Math.Max(1L, damage - GetTotalDamage());
        taken = ReduceDamage(taken);
        // The multipliers below each truncate and floor at 1 separately, so their order affects
        // only rounding.
        if (MainGame.Instance().gainK > 1f && MainGame.Instance().IsWorldReady())
        {
            taken = Math.Max(1L, (long)(taken * MainGame.Instance().gainK));
        }

        // SpeedMultiplier adds directly to the factor: 0.5 makes taken 1.5 times larger.
        if (MainGame.Instance().SpeedMultiplier() > 0f)
        {
            taken = Math.Max(1L, (long)(taken * (1d + MainGame.Instance().SpeedMultiplier())));
        }

        if (MainGame.Instance().IsActiveAbility(MainGame.Slot.Sixth))
        {
            taken = Math.Max(1L, taken * 2L);
        }

        // The profile multiplier is skipped only when it is exactly 1; values below 1 reduce
        // damage taken.
        if (ProfileStore.DamageTakenMultiplier() != 1f)
        {
            taken = Math.Max(1L, (long)(taken * ProfileStore.DamageTakenMultiplier()));
        }

        if (MainGame.Instance().IsWorldReady() && MainGame.Instance().CooldownShield > 0)
        {
            taken = Math.Max(1L, (long)(taken * 1.15));
        }

        // Each Vulnerability item adds 15%, uncapped: two items give 1.3 times.
        int vulnerability = CountItemsOfCategory(EffectKind.Vulnerability);
        if (vulnerability > 0)
        {
            taken = Math.Max(1L, (long)(taken * (1d + 0.15f * vulnerability)));
        }

        // warmupTimer here is the lowercase field, distinct from the WarmupTimer property that
        // speeds movement in Update; both are cleared in ResetState.
        if (warmupTimer > 0f)
        {
            taken = Math.Max(1L, taken / 2L);
        }

        // Last Stand applies at or below 30% of max health: with max 1000, a health of 300
        // qualifies. Each item cuts 25%, capped at 50%, so one item turns 80 into 60. The
        // max-health check keeps the threshold meaningful when max health is zero.
        int lastStand = CountTrait(ItemTrait.LastStand);
        if (lastStand > 0 && GetMaxHealth() > 0L && GetHealth() <= (long)(GetMaxHealth() * 0.3f))
        {
            double reduction = Math.Min(0.5f, 0.25f * lastStand);
            taken = Math.Max(1L, (long)(taken * (1d - reduction)));
            MainGame.Instance().Particles()?.SpawnShockwaveRing(Position, 260f, new Color(190, 190, 200), 0.4f, 6f);
        }

        // Rebound banks the scaled damage, not the reduced taken value, into ReboundCharge, and
        // halves what the hero takes.
        if (ReboundTimer > 0f)
        {
            ReboundCharge += Math.Max(1L, damage);
            taken = Math.Max(1L, taken / 2L);
            MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(Position, 3, new Color(255, 140, 60), 0.5f);
        }

        // Blast caps any single hit at 5% of max health: with max 2000 no hit exceeds 100.
        if (BlastTimer > 0f && GetMaxHealth() > 0L)
        {
            taken = Math.Min(taken, Math.Max(1L, (long)(GetMaxHealth() * 0.05)));
        }

        // shieldBefore lets the sound call below detect absorption. The shield absorbs first:
        // shield 30 against taken 50 absorbs 30, leaves 20 and empties the shield. PendingDrain is
        // clamped so it never exceeds the shield that remains.
        long shieldBefore = BonusAccumulator;
        if (BonusAccumulator > 0L)
        {
            long absorbed = Math.Min(BonusAccumulator, taken);
            BonusAccumulator -= absorbed;
            taken -= absorbed;
            if (PendingDrain > BonusAccumulator)
            {
                PendingDrain = BonusAccumulator;
            }

            if (absorbed > 0L)
            {
                FloatingText.Show($"{LocalizedText.HeroKeyPrefix()}{GetLevel()}{LocalizedText.ShieldKeyInfix()}{popupIndex}", '-', absorbed, Position + new Vector2(0f, -80f), Color.LightSkyBlue, false, false, null, false, false, 1f, false);
            }

            // While detonating, absorbed amounts accumulate, and the stored total is released once
            // the shield is empty.
            if (IsDetonating)
            {
                pendingDetonationDamage += absorbed;
                if (BonusAccumulator <= 0L)
                {
                    ReleasePendingDetonation();
                }
            }
        }

        TryPlayAttackSound(ReboundTimer > 0f || BlastTimer > 0f || warmupTimer > 0f || ChargeTimer2 > 0f || BonusAccumulator < shieldBefore);
        // A hit fully absorbed by the shield ends here, with no health change, on-hit reactions,
        // log entry or death check.
        if (taken <= 0L)
        {
            return;
        }

        // Rewind can rescue a lethal hit once; isRefreshing is set when it fires and blocks it
        // afterwards. The search runs newest to oldest for the latest snapshot at least 3 seconds
        // old. At Clock 10 with entries at 6.5, 7.2 and 8, it picks 6.5. If none is that old, the
        // oldest entry, index 0, is used.
        if (taken >= GetHealth() && !isRefreshing && CountTrait(ItemTrait.Rewind) > 0 && RecentPositions.Count > 0)
        {
            int snapshotIndex = -1;
            for (int i = RecentPositions.Count - 1; i >= 0; i--)
            {
                if (RecentPositions[i].Item1 <= Clock - 3f)
                {
                    snapshotIndex = i;
                    break;
                }
            }

            if (snapshotIndex < 0)
            {
                snapshotIndex = 0;
            }

            (float, Vector2, long) snapshot = RecentPositions[snapshotIndex];
            // A snapshot with health of 1 or less is not used, and the hit falls through to the
            // guardian and normal paths. Otherwise the hero moves back, drops the move target and
            // path, gets the snapshot health capped at max, and the hit is discarded.
            if (snapshot.Item3 > 1L)
            {
                isRefreshing = true;
                Color rewindColor = new Color(120, 220, 255);
                ParticleSystem particles = MainGame.Instance().Particles();
                Vector2 origin = Position;
                particles?.SpawnImplosion(origin, 300f, 30, rewindColor);
                particles?.SpawnShockwaveRing(origin, 420f, rewindColor, GlowAlpha, 12f);
                Position = snapshot.Item2;
                Anchor = snapshot.Item2;
                MoveTarget = null;
                AttachedMarks?.Clear();
                SetHealth(Math.Min(GetMaxHealth(), snapshot.Item3));
                PullTimer = Math.Max(PullTimer, GlowAlpha);
                particles?.SpawnTracerLine(origin, Position, Color.White, 16);
                particles?.SpawnDivinePillar(Position, 40, Color.White, rewindColor, 600f, BeamLength);
                particles?.SpawnNovaPulse(Position, 500f, rewindColor, 60, 480f, 30, 1.2f);
                MainGame.Instance().Camera?.Shake(6f, 0.4f);
                FloatingText.Show($"{LocalizedText.RewindKeyPrefix()}{GetLevel()}", LocalizedText.RewindText(), Position + new Vector2(0f, -200f), rewindColor, false, false, null, false, false, 1.9f, false, 0f);
                return;
            }
        }

        // The guardian save fires once while isPaused is false, and ResetState clears isPaused.
        // Empowered by BitSixteen, it leaves 30% of max health (150 of 500) and a 4-second ring;
        // otherwise 1 health and 2 seconds. The hit itself is discarded.
        if (taken >= GetHealth() && GuardianAngel && !isPaused)
        {
            isPaused = true;
            bool empowered = HasHeroFlag(PixelFlags.BitSixteen);
            SetHealth(empowered ? Math.Max(1L, (long)(GetMaxHealth() * 0.3)) : 1L);
            float guardDuration = empowered ? 4f : 2f;
            RingTimer = Math.Max(RingTimer, guardDuration);
            RingTickTimer = 0f;
            FlashTimer = guardDuration;
            Color guardianColor = new Color(255, 225, 120);
            ParticleSystem particles = MainGame.Instance().Particles();
            particles?.SpawnDivinePillar(Position, 50, Color.White, guardianColor, 600f, BeamLength);
            particles?.SpawnNovaPulse(Position, 260f, guardianColor, 60, 440f, 30, 1f);
            MainGame.Instance().Camera?.Shake(6f, 0.35f);
            FloatingText.Show($"{LocalizedText.HeroKeyPrefix()}{GetLevel()}{LocalizedText.GuardianKeySuffix()}", LocalizedText.GuardianText(), Position + new Vector2(0f, -180f), guardianColor, false, false, null, false, false, 1.8f, false, 0f);
            return;
        }

        SetHealth(GetHealth() - taken);
        // Trial progress counts only hits on the main hero and not during a chain reaction.
        if (!isChainReacting && ReferenceEquals(this, MainGame.Instance().Hero))
        {
            TrialManager.TickProgress();
        }

        EmitBloodTrail(taken, attacker, source);
        // While ChargeTimer2 runs the hero cannot drop below 1 health, and since this happens
        // before the death check at the end, the hero survives.
        if (ChargeTimer2 > 0f && GetHealth() < 1L)
        {
            SetHealth(1L);
            MainGame.Instance().Particles()?.SpawnGlowingParticles(Position, 4, new Color(255, 150, 70), 0.7f);
        }

        hasMovedThisTurn = true;
        // In a ready world each hit pushes the hero 26 units away from the attacker, and the
        // accumulated recoil is clamped to length 40 (1600 squared). Two quick hits give 52, which
        // is clamped to 40. There is no push when the attacker is under 1 unit away or while dazed
        // or cloaked. Outside a ready world, only ColorFadeTime is set 0.35 seconds ahead.
        if (MainGame.Instance().IsWorldReady())
        {
            isFlashing = true;
            if (attacker != null && DazeTimer <= 0f && CloakTimer <= 0f)
            {
                Vector2 away = Position - GetAnchorPosition(attacker);
                if (away.LengthSquared() > 1f)
                {
                    away.Normalize();
                    recoilVelocity += away * 26f;
                    if (recoilVelocity.LengthSquared() > 1600f)
                    {
                        recoilVelocity = Vector2.Normalize(recoilVelocity) * 40f;
                    }
                }
            }
        }
        else
        {
            ColorFadeTime = Clock + 0.35f;
        }

        // Retaliation reflects 30% of the final taken amount per item, uncapped: two items with
        // taken 100 reflect 60.
        int retaliation = CountTrait(ItemTrait.Retaliation);
        if (retaliation > 0 && attacker != null && attacker.HasHealth())
        {
            long reflected = Math.Max(1L, (long)(taken * 0.3f * retaliation));
            ApplyDamage(attacker, reflected);
            ParticleSystem particles = MainGame.Instance().Particles();
            Color thornColor = new Color(200, 230, 120);
            particles?.SpawnTracerLine(Position, GetAnchorPosition(attacker), thornColor, 6);
            particles?.SpawnExplosionParticles(GetAnchorPosition(attacker), 5, thornColor, 0.5f);
        }

        // This second reflection needs IsGlowing and the unique item found by its localized name.
        // It is a flat 30% and stacks with Retaliation.
        if (IsGlowing && HasUniqueItem(LocalizedText.ReflectItemName()) && attacker != null && attacker.HasHealth() && taken > 0L)
        {
            long reflected = Math.Max(1L, (long)(taken * 0.3));
            ApplyDamage(attacker, reflected);
            ParticleSystem particles = MainGame.Instance().Particles();
            Color stoneColor = new Color(200, 190, 170);
            particles?.SpawnShockwaveRing(Position, 260f, stoneColor, 0.35f, 6f);
            particles?.SpawnLightningArc(Position, GetAnchorPosition(attacker), stoneColor, 1.2f);
        }

        // Logs the time and amount of each hit. Past 128 entries the oldest 64 are dropped,
        // leaving 65.
        timedEvents.Add((Clock, taken));
        if (timedEvents.Count > 128)
        {
            timedEvents.RemoveRange(0, 64);
        }

        // Adrenaline starts LinkTimer, which Update turns into a speed bonus for 1.5 seconds.
        if (CountTrait(ItemTrait.Adrenaline) > 0)
        {
            LinkTimer = 1.5f;
            MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 8, new Color(255, 220, 120), 1f);
        }

        // On a 25% roll, each ally item with a running cooldown loses 1 second, floored at 0; the
        // popup appears only if some cooldown changed.
        if (CountTrait(ItemTrait.Quickening) > 0 && MainGame.Instance().Rng.NextDouble() < 0.25)
        {
            bool reduced = false;
            foreach (global::f.Item item in Allies)
            {
                if (item.HasCooldown() && !(item.Cooldown() <= 0f))
                {
                    item.SetCooldown(Math.Max(0f, item.Cooldown() - 1f));
                    reduced = true;
                }
            }

            if (reduced)
            {
                MainGame.Instance().Particles()?.SpawnGlowingSpiralParticles(Position, 6, new Color(255, 235, 150), 0.9f);
                FloatingText.Show($"{LocalizedText.QuickenKeyPrefix()}{GetLevel()}", LocalizedText.QuickenText(), Position + new Vector2(0f, -170f), new Color(255, 235, 150), false, false, null, false, false, 1f, false, 0f);
            }
        }

        // Frozen Heart fires below 40% of max health, with EchoTimer gating it to once per 8
        // seconds. It calls MoveEntity on every living, valid enemy within 600 units of the hero.
        if (CountTrait(ItemTrait.FrozenHeart) > 0 && EchoTimer <= 0f && GetMaxHealth() > 0L && GetHealth() < (long)(GetMaxHealth() * 0.4f))
        {
            EchoTimer = 8f;
            Color frostColor = new Color(120, 220, 255);
            ParticleSystem particles = MainGame.Instance().Particles();
            foreach (Creature enemy in GetUnitsById().Values)
            {
                if (enemy.HasHealth() && IsValidTarget(enemy) && !(Vector2.Distance(Position, GetAnchorPosition(enemy)) > 600f))
                {
                    MainGame.Instance().MoveEntity(enemy, 0.5f, 2f);
                }
            }

            particles?.SpawnShockwaveRing(Position, 600f, frostColor, 0.9f, ArcSegmentCount);
            particles?.SpawnNovaPulse(Position, 600f, frostColor, 60, 420f, 30, 1.1f);
            particles?.SpawnImplosion(Position, 360f, 30, frostColor);
            MainGame.Instance().Camera?.Shake(4f, 0.3f);
            FloatingText.Show($"{LocalizedText.FrostKeyPrefix()}{GetLevel()}", LocalizedText.FrostText(), Position + new Vector2(0f, -190f), frostColor, false, false, null, false, false, 1.5f, false, 0f);
        }

        // Update gives the Glass Dancer speed bonus only while auraStrength is at or below zero,
        // so a hit withdraws that bonus for as long as auraStrength stays positive.
        if (GlassDancer && auraStrength <= 0f)
        {
            auraStrength = HasHeroFlag(PixelFlags.BitTwo) ? 1.5f : 3f;
            MainGame.Instance().Particles()?.SpawnFrostShards(Position, 18, new Color(220, 240, 255));
            FloatingText.Show($"{LocalizedText.GlassKeyPrefix()}{GetLevel()}", LocalizedText.GlassText(), Position + new Vector2(0f, -150f), new Color(200, 230, 255), false, false, null, false, false, 1f, false, 0f);
        }

        // Being hit while IsCharging3 with stored charges discards all charges and the triggered
        // flag.
        if (IsCharging3 && ChargeCount > 0)
        {
            MainGame.Instance().Particles()?.SpawnExplosionParticles(Position, 10, new Color(180, 60, 60), 0.8f);
            FloatingText.Show($"{LocalizedText.ChargeLostKeyPrefix()}{GetLevel()}", LocalizedText.ChargeLostText(), Position + new Vector2(0f, -170f), new Color(255, 120, 120), false, false, null, false, false, 1f, false, 0f);
            ChargeCount = 0;
            ChargeTriggered = false;
        }

        // DamageNumbers.TrySpawn is tried only for the living main hero while interaction is
        // locked. Short-circuiting skips it otherwise, and both that case and a false return fall
        // back to a FloatingText popup. Here popupIndex advances before the key is built, unlike
        // the dodge popups.
        MainGame game = MainGame.Instance();
        if (GetHealth() <= 0L || !game.IsInteractionLocked() || !ReferenceEquals(game.Hero, this) || !DamageNumbers.TrySpawn(Position, taken, GetMaxHealth()))
        {
            popupIndex = (popupIndex + 1) % 6;
            FloatingText.Show($"{LocalizedText.HeroKeyPrefix()}{GetLevel()}{LocalizedText.DamageKeyInfix()}{popupIndex}", '-', taken, Position + new Vector2(0f, -90f), new Color(255, 90, 80), false, false, null, false, false, 1f, false);
        }

        // Negative health is clamped to 0 before BeginDeath, which ignores a hero already dead.
        if (GetHealth() <= 0L)
        {
            SetHealth(0L);
            BeginDeath();
        }
    }

    /// <summary>
    /// Revives the hero and clears the combat state that TakeDamage and Update build up, then
    /// places the hero at position, with Position and Anchor both set there.
    /// </summary>
    public void ResetState(Vector2 position)
    {
        SetDead(false);
        SetInvisible(false);
        // Stats are recalculated before health is set, so the hero starts at the freshly computed
        // maximum.
        RecalculateStats();
        SetHealth(GetMaxHealth());
        BonusAccumulator = 0L;
        DamageBonusRatio = 0f;
        ChillStrength = 0f;
        FreezeStrength = 0f;
        EmpowerTimer = 0f;
        ComboCount = 0;
        ComboTimer = 0f;
        MarkCount = 0;
        MarkTimer = 0f;
        GuardStacks = 0;
        GuardTimer = 0f;
        RingTimer = 0f;
        ArcTimer = 0f;
        HasteTimer = 0f;
        ReboundTimer = 0f;
        ReboundCharge = 0L;
        BlastTimer = 0f;
        AnchorTimer = 0f;
        HealPulseTimer = 0f;
        isPaused = false;
        FlashTimer = 0f;
        ChargeLevel = 0f;
        elapsedTime2 = 0f;
        StackedCharge = 0f;
        auraStrength = 0f;
        IsGlowing = false;
        IsReady = false;
        ChargeCount = 0;
        ChargeTimer3 = 0f;
        ChargeTriggered = false;
        stackingDisabled = false;
        ShockwaveTimer = 0f;
        SnowTimer = 0f;
        StunTimer = 0f;
        ArcaneTimer = 0f;
        IsDetonating = false;
        pendingDetonationDamage = 0L;
        ImplodeTimer = 0f;
        SpinTimer = 0f;
        PendingBlasts2.Clear();
        timedEvents.Clear();
        DelayedActions.Clear();
        Charge = 0f;
        hasFocusRing = false;
        BurstCount = 0;
        BurstTimer = 0f;
        WarmupTimer = 0f;
        CloakTimer = 0f;
        lightningCounter = 0;
        ChargeTimer2 = 0f;
        BarrageTimer = 0f;
        OrbitTimer2 = 0f;
        Orbiters.Clear();
        EnrageTimer = 0f;
        HolyStacks = 0;
        flameTickTimer2 = 0f;
        AuraTimer = 0f;
        calmTimer = 0f;
        wasPurified = false;
        PendingDrain = 0L;
        RecentPositions.Clear();
        PendingBlasts.Clear();
        markExpiry.Clear();
        HitStacks.Clear();
        auraTimer = 0f;
        implosionTimer = 0f;
        implosionDamage = 0;
        chainTimer = 0f;
        hitIds.Clear();
        Motes.Clear();
        Totems.Clear();
        Streaks.Clear();
        frostZones.Clear();
        flameTimer = 0f;
        meteorsRemaining = 0;
        DazeTimer = 0f;
        AttackCooldown = 0f;
        BurnTimer = 0f;
        drainAccumulator = 0f;
        HealAuraTimer = 0f;
        warmupTimer = 0f;
        CurseTimer2 = 0f;
        ReflectTimer = 0f;
        LockedTarget = null;
        SplitTimer = 0f;
        HasteTimer2 = 0f;
        MarkedIds.Clear();
        trailTimer = 0f;
        ResetState();
        ResetState3();
        ClearLocks();
        ClearHoldTimer();
        Position = position;
        Anchor = position;
        IsAnchored = false;
        MoveTarget = null;
        // -1 marks no pending cast, because Update counts down and casts only while AimWindup is
        // at or above zero.
        AimWindup = -1f;
        CastPending = false;
        Projectiles.Clear();
        FadeTime = 0f;
        FrameIndex = 0;
        SetStunned(false);
    }

    /// <summary>
    /// Can be called more than once and acts only the first time. It stops movement and casting,
    /// drops the shield and picks a random death texture, with Next(length) returning an index from
    /// 0 to length minus 1. It also restarts the animation frame, tick and fade counters.
    /// </summary>
    public void BeginDeath()
    {
        if (IsDead())
        {
            return;
        }

        SetDead(true);
        MoveTarget = null;
        AimWindup = -1f;
        CastPending = false;
        BonusAccumulator = 0L;
        string[] deathTextures = AttackController.Animations().DeathFrames;
        TextureName = deathTextures[MainGame.Instance().Rng.Next(deathTextures.Length)];
        FrameIndex = 0;
        tickAccumulator = 0f;
        FadeTime = 0f;
    }

    /// <summary>
    /// Per-frame order: projectiles, the base update, status effects and pending targets run even
    /// for a dead hero. Arcs and bolts are then aged and removed.
    /// </summary>
    public void Update(GameTime gameTime, DungeonMap map, List<Creature> enemies)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        AdvanceProjectiles(elapsed, map);
        Update(elapsed);
        TickStatusEffects(elapsed, map);
        ProcessPendingTargets();
        // The backwards loops let RemoveAt run without skipping the element that shifts into the
        // freed index. Arcs last 0.3 seconds; bolts use their own Lifetime.
        for (int i = Arcs.Count - 1; i >= 0; i--)
        {
            Arcs[i].Age += elapsed;
            if (Arcs[i].Age >= 0.3f)
            {
                Arcs.RemoveAt(i);
            }
        }

        for (int i = Bolts.Count - 1; i >= 0; i--)
        {
            Bolts[i].Age += elapsed;
            if (Bolts[i].Age >= Bolts[i].Lifetime)
            {
                Bolts.RemoveAt(i);
            }
        }

        // A dead hero runs only Tick2 and skips regeneration, input and movement.
        if (IsDead())
        {
            Tick2(elapsed);
            return;
        }

        // Copies every key into the reusable expiredKeys list and iterates that, so the
        // dictionary's values are written outside an enumeration of the dictionary itself. Timers
        // decay at 3 times speed under StunTimer, and ArcTimer doubles that again, up to 6 times;
        // at elapsed 0.016 with both, 0.096 comes off per frame. Only positive timers decrement,
        // so one may end slightly below zero.
        expiredKeys.Clear();
        foreach (string key in statusTimers.Keys)
        {
            expiredKeys.Add(key);
        }

        float decayRate = StunTimer > 0f ? 3f : 1f;
        if (ArcTimer > 0f)
        {
            decayRate *= 2f;
        }

        foreach (string key in expiredKeys)
        {
            if (statusTimers[key] > 0f)
            {
                statusTimers[key] -= elapsed * decayRate;
            }
        }

        // For each non-empty hotbar slot, statBonuses counts the seconds its trait value has
        // stayed at or below zero and resets to 0 when the value turns positive.
        for (int i = 0; i < Hotbar.Length; i++)
        {
            string slot = Hotbar[i];
            if (!string.IsNullOrEmpty(slot))
            {
                if (GetTraitValue(slot) <= 0f)
                {
                    statBonuses[slot] = (statBonuses.TryGetValue(slot, out float held) ? held : 0f) + elapsed;
                }
                else
                {
                    statBonuses[slot] = 0f;
                }
            }
        }

        // Withering blocks regeneration. The per-second rate adds 1% of max health per
        // Regeneration multiplier and 1% per HazardWard while HasHazard is set, then is scaled in
        // a ready world. Fractions accumulate: at 2.5 per second and 60 frames a second, 1 point
        // heals about every 24 frames, and the remainder carries over.
        if (GetHealth() < GetMaxHealth() && CountTrait(ItemTrait.Withering) == 0)
        {
            float regenPerSecond = AttackSpeed();
            if (HasAbility(Skill.Regeneration))
            {
                regenPerSecond += GetMaxHealth() * 0.01f * GetAbilityMultiplier(Skill.Regeneration);
            }

            if (HasHazard)
            {
                int wardCount = CountTrait(ItemTrait.HazardWard);
                if (wardCount > 0)
                {
                    regenPerSecond += GetMaxHealth() * 0.01f * wardCount;
                }
            }

            if (MainGame.Instance().IsWorldReady())
            {
                regenPerSecond *= MainGame.Instance().gainL * ProfileStore.RegenMultiplier() * MainGame.Instance().GetDamageMultiplier2();
            }

            regenAccumulator += regenPerSecond * elapsed;
            if (regenAccumulator >= 1f)
            {
                int healed = (int)regenAccumulator;
                regenAccumulator -= healed;
                SetHealth(Math.Min(GetMaxHealth(), GetHealth() + healed));
            }
        }

        // While CooldownRally is positive, health is cut back to 70% of max every frame: with max
        // 1000, health stays at 700 or below.
        if (MainGame.Instance().IsWorldReady() && MainGame.Instance().CooldownRally > 0)
        {
            long healthCap = Math.Max(1L, (long)(GetMaxHealth() * 0.7));
            if (GetHealth() > healthCap)
            {
                SetHealth(healthCap);
            }
        }

        // Bleeds 0.75% of max health every half second, truncated (7 of 1000), never below 1
        // health. Subtracting 0.5 instead of zeroing keeps the leftover time, and the timer resets
        // whenever the conditions fail.
        if (MainGame.Instance().IsWorldReady() && MainGame.Instance().CooldownBlink > 0 && MainGame.Instance().CanSpawn && !IsDead())
        {
            bleedTimer += elapsed;
            if (bleedTimer >= 0.5f)
            {
                bleedTimer -= 0.5f;
                long bleed = Math.Max(1L, (long)(GetMaxHealth() * 0.0075));
                SetHealth(Math.Max(1L, GetHealth() - bleed));
                MainGame.Instance().Particles()?.SpawnCustomParticle(Position + new Vector2(((float)MainGame.Instance().Rng.NextDouble() - 0.5f) * 90f, 0f), new Vector2(0f, 35f), GlowAlpha, new Color(150, 40, 60), 6f, 1f, 0f);
            }
        }
        else
        {
            bleedTimer = 0f;
        }

        AutoCastItems(elapsed);
        TickFlameAura(elapsed);
        TickBlastTrail(elapsed);
        UpdateCooldowns(elapsed);
        CastCooldown -= elapsed;
        TickHold(elapsed);
        // The cast fires on the frame the windup crosses below zero and leaves it negative, so it
        // fires once.
        if (AimWindup >= 0f)
        {
            AimWindup -= elapsed;
            if (AimWindup < 0f)
            {
                CastSpell();
            }
        }

        bool manualControl = MainGame.Instance().IsActive2();
        bool canSpawn = MainGame.Instance().CanSpawn;
        // Snaps to the anchor only on the frame CanSpawn turns from true to false, with
        // autoAdvance on and no manual control; wasSpawning stores the previous frame's value.
        if (autoAdvance && wasSpawning && !canSpawn && !manualControl)
        {
            SnapToAnchor();
        }

        wasSpawning = canSpawn;
        // A taunt suppresses WASD and dash input, but the lock or link logic below still runs.
        bool taunted = UpdateTauntTarget(elapsed);
        Vector2 input = Vector2.Zero;
        if (manualControl)
        {
            KeyboardState keyboard = Keyboard.GetState();
            if (!taunted)
            {
                if (keyboard.IsKeyDown(Keys.A))
                {
                    input.X--;
                }

                if (keyboard.IsKeyDown(Keys.D))
                {
                    input.X++;
                }

                if (keyboard.IsKeyDown(Keys.W))
                {
                    input.Y--;
                }

                if (keyboard.IsKeyDown(Keys.S))
                {
                    input.Y++;
                }
            }

            bool dashDown = HeroKeybinds.IsDown(keyboard, HeroKeybinds.Get(HeroBindKind.Dash, 0));
            // Dash is edge-triggered: dashHeld remembers the previous frame, so holding the key
            // calls Unleash once.
            if (dashDown && !dashHeld && !taunted)
            {
                Unleash(input, map);
            }

            dashHeld = dashDown;

            if (input != Vector2.Zero)
            {
                ClearLocks();
            }

            bool moving = input != Vector2.Zero;
            // In endless mode, TryRelease runs only on the frame the hero goes from still to
            // moving.
            if (moving && !wasMoving && MainGame.Instance().IsEndlessMode())
            {
                TryRelease();
            }

            wasMoving = moving;

            if (HasLock())
            {
                UpdateLock(elapsed);
            }
            else if (hasRapidSpirit && !IsActive())
            {
                AcquireLink(enemies);
            }
        }
        else if (autoAdvance & canSpawn)
        {
            RetargetNearest(enemies, elapsed);
        }
        else
        {
            SelectTarget(enemies);
        }

        // Input is converted for a rotated or mirrored camera, while facing keeps the raw input.
        Vector2 direction = global::Game.Camera.IsRotated || global::Game.Camera.IsMirrored ? global::Game.Camera.ToScreenDirection(input) : input;
        Vector2? waypoint = null;
        Vector2 facing = Vector2.Zero;
        // Manual input wins: it drops the move target and path and aims one step ahead.
        if (direction != Vector2.Zero)
        {
            MoveTarget = null;
            AttachedMarks?.Clear();
            waypoint = Position + direction;
            facing = input;
        }
        else if (MoveTarget.HasValue)
        {
            // The hero arrives within 20 units or one frame's travel, whichever is larger. Path
            // marks are skipped while within reach, which is the larger of BeamLength and two
            // frames' travel, with HeroOffset subtracted from each mark center. Once the path is
            // used up, the hero heads straight for MoveTarget.
            float arriveDistance = Math.Max(20f, MoveSpeed() * elapsed);
            if (AttachedMarks != null && PathIndex < AttachedMarks.Count)
            {
                float reachDistance = Math.Max(BeamLength, MoveSpeed() * elapsed * 2f);
                Vector2 offset = HeroOffset();
                while (PathIndex < AttachedMarks.Count
                    && Vector2.Distance(Position, AttachedMarks[PathIndex].Center - offset) <= reachDistance)
                {
                    PathIndex++;
                }

                if (PathIndex < AttachedMarks.Count)
                {
                    waypoint = AttachedMarks[PathIndex].Center - offset;
                    facing = ComputeDisplacement(Position, waypoint.Value);
                }
            }

            if (!waypoint.HasValue)
            {
                if (Vector2.Distance(Position, MoveTarget.Value) <= arriveDistance)
                {
                    MoveTarget = null;
                }
                else
                {
                    waypoint = MoveTarget.Value;
                    facing = ComputeDisplacement(Position, MoveTarget.Value);
                }
            }
        }

        UpdateParticles(elapsed);
        // speed stays 0 when there is no waypoint, so SetStunned below receives false.
        float speed = 0f;
        if (waypoint.HasValue)
        {
            Vector2 heading = waypoint.Value - Position;
            if (heading != Vector2.Zero)
            {
                heading.Normalize();
            }

            // Momentum adds 10% per guard stack times its multiplier: three stacks at multiplier 1
            // give 1.3. The multipliers that follow compound on that value.
            float speedFactor = 1f + 0.1f * GetAbilityMultiplier(Skill.Momentum) * GuardStacks;
            if (GlassDancer && auraStrength <= 0f)
            {
                speedFactor *= HasHeroFlag(PixelFlags.BitTwo) ? 1.4f : 1.25f;
            }

            if (DazeTimer > 0f)
            {
                speedFactor *= 0.5f;
            }

            if (AttackCooldown > 0f)
            {
                speedFactor *= 0.53333336f;
            }

            if (CurseTimer2 > 0f)
            {
                speedFactor *= 1.6f;
            }

            if (ShadowTimer > 0f)
            {
                speedFactor *= 1f + rateScale;
            }

            if (LinkTimer > 0f)
            {
                speedFactor *= 1f + Math.Min(GlowAlpha, 0.2f * CountTrait(ItemTrait.Adrenaline));
            }

            if (IsEmpowered)
            {
                speedFactor *= 1.25f;
            }

            if (WarmupTimer > 0f)
            {
                speedFactor *= 1f + barrierPriority;
            }

            // Attacking slows movement to 70%. In endless mode a held, pending cast stops movement
            // entirely, and otherwise any attack is cancelled and full speed applies.
            float attackSlow = AttackController.IsAttacking() ? 0.7f : 1f;
            bool holding = false;
            if (MainGame.Instance().IsEndlessMode())
            {
                holding = CastPending && AimWindup >= 0f;
                if (holding)
                {
                    attackSlow = 0f;
                }
                else
                {
                    if (AttackController.IsAttacking())
                    {
                        AttackController.Cancel();
                    }

                    attackSlow = 1f;
                }
            }

            // Freeze or FrostTimer stops movement. FrostTimer2 alone scales speed by 1 minus
            // burnDamage, so 0.3 gives 0.7.
            float frostFactor = freezeTimer > 0f || FrostTimer > 0f ? 0f : FrostTimer2 > 0f ? 1f - burnDamage : 1f;
            // The step is resolved against the map. speed is the real distance moved per second,
            // with elapsed floored at 0.0001 to avoid dividing by zero.
            Vector2 next = ResolveMovement(map, Position + heading * MoveSpeed() * (1f + speedBonus) * speedFactor * attackSlow * frostFactor * elapsed);
            speed = Vector2.Distance(next, Position) / Math.Max(elapsed, 0.0001f);
            // The hero counts as stuck when it moves under 0.1 units (0.01 squared) toward a
            // target. After 0.06 seconds a path is computed, once per IsSettled, and after 0.5
            // seconds the target is abandoned. Frozen or holding frames do not count.
            if (MoveTarget.HasValue && Vector2.DistanceSquared(next, Position) < 0.01f)
            {
                if (frostFactor > 0f && !holding)
                {
                    PathTimer += elapsed;
                    if (!IsSettled && PathTimer > 0.06f)
                    {
                        IsSettled = true;
                        ComputePath(map);
                    }
                    else if (PathTimer > 0.5f)
                    {
                        MoveTarget = null;
                        AttachedMarks?.Clear();
                    }
                }
            }
            else
            {
                PathTimer = 0f;
            }

            Position = next;
            if (AttackController.IsAttacking() && speed > 1f)
            {
                EmitParticles(heading, elapsed);
            }
            else
            {
                SpawnAccumulator = 0f;
            }

            // The facing direction is updated only when not attacking, so it stays fixed during an
            // attack.
            if (!AttackController.IsAttacking())
            {
                SetFacingDirection(heading);
                AttackController.Face(facing);
            }
        }

        SetStunned(speed > 1f);
        Tick(elapsed, speed);
        AttackController.Update(elapsed, speed);
    }
}
