/*
 * Handles how the Caster takes damage, dies, respawns and moves each frame. TakeDamage runs a hit
 * through a fixed order of steps: early exits (already dead, active timers, the Ward block, a
 * dodge), multipliers on the raw amount, side effects such as the curse, burst stacks and thorns,
 * then reductions to a `taken` amount. DivineBank absorbs from that amount next, and a lethal hit
 * can still be saved by a TimeLoop rewind or a one-time guardian save before health drops. When
 * health reaches zero, PickRandomText marks the caster dead and picks a death animation. Respawn
 * clears the timers, stacks and collections these paths use and restores full health. Update
 * advances effects, buff timers, regeneration and drains, then moves the caster toward keyboard
 * input, a queued target or the choice of a targeting helper, sliding along walls.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using EvvaBex;
using Effects2;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// The code treats the value from GetElapsedTicks as current health, with GetSpawnTicks as
        /// its maximum. Steps that scale `damage` run before the flat reduction, so they also
        /// change thorns reflection and storedDamage. Later steps scale `taken`. Almost every step
        /// clamps the amount to at least 1, so only DivineBank can cut a hit to zero.
        /// </summary>
        public void TakeDamage(long damage, Enemy attacker = null, Building source = null)
        {
            // A dead caster ignores hits, so the death path in PickRandomText never runs twice
            // from here.
            if (IsDead2())
                return;

            // While any timer reported by HasActiveTimers runs, the whole hit is negated. Only a
            // particle burst plays, tinted with AuraTint while ChillTimer2 runs. The cast sound
            // plays only when one of the four listed timers is the active one.
            if (HasActiveTimers())
            {
                GameSession.GetInstance().GetParticleSystem()?.SpawnExplosionParticles(Position, 6, ChillTimer2 > 0f ? AuraTint : new Color(255, 235, 150), 0.6f);
                if (StunTimer > 0f || ChillTimer2 > 0f || ArcaneTimer > 0f || ChillTimer > 0f)
                    TryPlayCastSound(true);
                return;
            }

            // The result is truncated to an integer. For example, 100 becomes 115, but 3 stays 3
            // because 3.45 truncates back. Damage of 1 is skipped entirely.
            if (vulnerableTimer > 0f && damage > 1L)
                damage = (long)(damage * 1.15);

            // Each Lavawalker stack gives 15% off, capped at 60% from four stacks on. With 2
            // stacks, 200 becomes 200 × 0.7 = 140. The result never drops below 1.
            if (IsBlessed && damage > 1L)
            {
                int sanctified = CountTrait(ItemTrait.Lavawalker);
                if (sanctified > 0)
                    damage = Math.Max(1L, (long)(damage * (1d - Math.Min(0.6, 0.15 * sanctified))));
            }

            // When Ward is unlocked and PulseTimer is at or below zero, the entire hit is blocked.
            // PulseTimer is then set to 8 divided by the Ward multiplier: a multiplier of 2 gives
            // 4. Another block can only happen once PulseTimer is back at or below zero.
            if (PulseTimer <= 0f && IsStatUnlocked(Direction.Ward))
            {
                PulseTimer = 8f / GetStatMultiplier(Direction.Ward);
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                particles?.SpawnImplosion(Position, 160f, 14, ChillColor);
                particles?.SpawnGlowingSpiralParticles(Position, 12, AuraTint, 1f);
                particles?.SpawnCustomParticle(Position, new Vector2(0f, -120f), BetaFactor, AuraTint, 10f, 1f, 0f);
                // labelCounter cycles through 0 to 5 and is appended to the text key. Texts shown
                // close together therefore get up to six different keys.
                FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.Vz()}{labelCounter}", StringTable.vA(), Position + new Vector2(0f, -110f), AuraTint, false, false, null, false, false, 1f, false, 0f);
                labelCounter = (labelCounter + 1) % 6;
                return;
            }

            // Each DodgeRoll stack gives a 10% chance, plus 30% while RecoilTimer runs, capped at
            // 80%. For example, 3 stacks with recoil give 0.3 + 0.3 = 0.6. A successful dodge
            // consumes the whole hit, so no later step runs.
            int evasion = CountTrait(ItemTrait.DodgeRoll);
            if (evasion > 0)
            {
                double dodgeChance = Math.Min(0.8, 0.1f * evasion + (RecoilTimer > 0f ? 0.3f : 0d));
                if (GameSession.GetInstance().random.NextDouble() < dodgeChance)
                {
                    ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                    particles?.SpawnGlowingSpiralParticles(Position, 10, Color.White, 1f);
                    particles?.SpawnCustomParticle(Position, new Vector2(0f, -120f), BetaFactor, Color.White, 10f, 1f, 0f);
                    FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.va()}{labelCounter}", StringTable.vB(), Position + new Vector2(0f, -110f), Color.White, false, false, null, false, false, 1f, false, 0f);
                    labelCounter = (labelCounter + 1) % 6;
                    return;
                }
            }

            // DamageOverTime is keyed by attacker.Id and holds an expiry time. While that is
            // later than pulsePhase, this attacker's hits lose 40%.
            if (attacker != null && DamageOverTime.TryGetValue(attacker.Id, out float markedUntil) && markedUntil > pulsePhase)
                damage = Math.Max(1L, (long)(damage * (1d - 0.4f)));

            // The curse is applied on every enemy hit that gets past the dodge, whatever the hit
            // is later reduced to. Building-only hits do not curse.
            if (attacker != null && BiomeData.Gloom > 0f)
                ApplyCurse(BiomeData.Gloom);

            // Every hit that reaches this point adds one burst stack, up to 10, and resets
            // BurstTimer to 4 seconds.
            if (IsStatUnlocked(Direction.Fortify))
            {
                BurstCount = Math.Min(10, BurstCount + 1);
                BurstTimer = 4f;
                GameSession.GetInstance().GetParticleSystem()?.SpawnParticles(Position, 4, new Color(200, 190, 160), 0.5f);
            }

            if (IsStatUnlocked(Direction.Thorns))
            {
                float thorns = GetStatMultiplier(Direction.Thorns);
                // Reflection is 20% of the scaled damage plus 1% of max health, both times the
                // Thorns multiplier. For example, damage 100, max 1000 and multiplier 1 give 20 +
                // 10 = 30. It goes to the attacker if alive, otherwise to the building source if
                // it still has health. It is computed before the flat reduction below.
                long reflected = Math.Max(1L, (long)(damage * 0.2 * thorns) + (long)(GetSpawnTicks() * 0.01 * thorns));
                if (attacker != null && attacker.IsAlive())
                    ApplyHitDamage(attacker, reflected);
                else if (source != null && source.HasHealth())
                    ApplyProjectileDamage(source, reflected);
            }

            // From here the code works on `taken`. ComputeTotalDivineBonus is subtracted as a flat
            // reduction with a floor of 1: 30 damage against a bonus of 50 gives 1.
            long taken = Math.Max(1L, damage - ComputeTotalDivineBonus());
            // CoinScale is applied only when it is above 1 and a layout is active. That way it can
            // only increase the hit.
            if (GameSession.GetInstance().CoinScale > 1f && GameSession.GetInstance().HasActiveLayout())
                taken = Math.Max(1L, (long)(taken * GameSession.GetInstance().CoinScale));
            // The biome weight is applied in either direction, still floored at 1.
            if (BiomeData.Weight != 1f)
                taken = Math.Max(1L, (long)(taken * BiomeData.Weight));
            if (GameSession.GetInstance().HasActiveLayout() && GameSession.GetInstance().SpawnLimit > 0)
                taken = Math.Max(1L, (long)(taken * 1.15));

            // Each Fragile item adds 15% with no cap. Two items multiply the hit by 1.3.
            int fragile = CountCategory(ItemGrade.Fragile);
            if (fragile > 0)
                taken = Math.Max(1L, (long)(taken * (1d + 0.15f * fragile)));

            // Integer halving, so 5 becomes 2 and 1 stays 1.
            if (cooldownTimer > 0f)
                taken = Math.Max(1L, taken / 2L);

            int lastStand = CountTrait(ItemTrait.LastStand);
            // LastStand applies only while health is at or below BetaFactor times max health. The
            // GetSpawnTicks check skips a zero maximum. Each stack gives 25% off, capped at 50%.
            if (lastStand > 0 && GetSpawnTicks() > 0L && GetElapsedTicks() <= (long)(GetSpawnTicks() * BetaFactor))
            {
                double reduction = Math.Min(0.5f, 0.25f * lastStand);
                taken = Math.Max(1L, (long)(taken * (1d - reduction)));
                GameSession.GetInstance().GetParticleSystem()?.SpawnShockwaveRing(Position, 260f, new Color(190, 190, 200), 0.4f, 6f);
            }

            if (BurnTimer > 0f)
            {
                // The raw damage, before the flat and later reductions, is added to storedDamage.
                // The amount actually taken is halved.
                storedDamage += Math.Max(1L, damage);
                taken = Math.Max(1L, taken / 2L);
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(Position, 3, new Color(255, 140, 60), 0.5f);
            }

            // This caps any single hit at 5% of max health. With a maximum of 2000, no hit takes
            // more than 100.
            if (FrostTimer3 > 0f && GetSpawnTicks() > 0L)
                taken = Math.Min(taken, Math.Max(1L, (long)(GetSpawnTicks() * 0.05)));

            // bankBefore records the bank so the sound step can tell whether it absorbed anything.
            // For example, a bank of 30 against 50 taken absorbs 30, leaves 20 taken and an empty
            // bank. DrainReserve is kept no larger than the remaining bank.
            long bankBefore = DivineBank;
            if (DivineBank > 0L)
            {
                long absorbed = Math.Min(DivineBank, taken);
                DivineBank -= absorbed;
                taken -= absorbed;
                if (DrainReserve > DivineBank)
                    DrainReserve = DivineBank;
                if (absorbed > 0L)
                    FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.vb()}{labelCounter}", '-', absorbed, Position + new Vector2(0f, -80f), Color.LightSkyBlue, false, false, null, false, false, 1f, false);
                if (HasPendingRelease)
                {
                    // With a release pending, absorbed damage builds up in storedCharge.
                    // ReleaseStoredCharge fires as soon as the bank is empty.
                    storedCharge += absorbed;
                    if (DivineBank <= 0L)
                        ReleaseStoredCharge();
                }
            }

            // The sound's flag is true if any mitigating timer ran or the bank absorbed something.
            // It plays even when the whole hit was absorbed. A fully absorbed hit ends here,
            // before the lethal-hit checks.
            TryPlayCastSound(BurnTimer > 0f || FrostTimer3 > 0f || cooldownTimer > 0f || ActiveTimer > 0f || DivineBank < bankBefore);
            if (taken <= 0L)
                return;

            // The TimeLoop rewind is checked before the guardian save, so it takes priority. It
            // applies only to a lethal hit (taken at least current health) and only while
            // IsDivineActive is false. The search runs from newest to oldest for the latest entry
            // recorded at least 3 seconds before pulsePhase. If no entry qualifies, it falls back
            // to the oldest one at index 0.
            if (taken >= GetElapsedTicks() && !IsDivineActive && CountTrait(ItemTrait.TimeLoop) > 0 && ShockwaveQueue.Count > 0)
            {
                int snapshotIndex = -1;
                for (int i = ShockwaveQueue.Count - 1; i >= 0; i--)
                {
                    if (ShockwaveQueue[i].Item1 <= pulsePhase - 3f)
                    {
                        snapshotIndex = i;
                        break;
                    }
                }
                if (snapshotIndex < 0)
                    snapshotIndex = 0;

                var snapshot = ShockwaveQueue[snapshotIndex];
                // Item1 is the recorded time, Item2 the position and Item3 the health to restore.
                // A snapshot with health of 1 or less does not rewind, and the hit then goes on to
                // the guardian check.
                if (snapshot.Item3 > 1L)
                {
                    IsDivineActive = true;
                    Color rewindColor = new Color(120, 220, 255);
                    ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                    Vector2 origin = Position;
                    particles?.SpawnImplosion(origin, 300f, 30, rewindColor);
                    particles?.SpawnShockwaveRing(origin, 420f, rewindColor, 0.6f, 12f);
                    // Position and Anchor both move back to the snapshot. Queued movement and its
                    // path are dropped, and health is restored but capped at the current maximum.
                    // Setting IsDivineActive blocks another rewind while it stays set.
                    Position = snapshot.Item2;
                    Anchor = snapshot.Item2;
                    queuedTarget = null;
                    pendingEffects?.Clear();
                    SetElapsedTicks(Math.Min(GetSpawnTicks(), snapshot.Item3));
                    EchoTimer = Math.Max(EchoTimer, 0.6f);
                    particles?.SpawnTracerLine(origin, Position, Color.White, 16);
                    particles?.SpawnDivinePillar(Position, 40, Color.White, rewindColor, 600f, 60f);
                    particles?.SpawnNovaPulse(Position, 500f, rewindColor, 60, 480f, 30, 1.2f);
                    GameSession.GetInstance().Camera2?.StartShake(6f, 0.4f);
                    FloatingTextManager.Show($"{StringTable.vC()}{GetLevel()}", StringTable.vc(), Position + new Vector2(0f, -200f), rewindColor, false, false, null, false, false, 1.9f, false, 0f);
                    return;
                }
            }

            // The guardian save works once per life: needsReset blocks it again until Respawn
            // clears the flag. Health is left at 1, the stun lasts at least 2 seconds, and the hit
            // is not applied.
            if (taken >= GetElapsedTicks() && HasGuardianAngel && !needsReset)
            {
                needsReset = true;
                SetElapsedTicks(1L);
                StunTimer = Math.Max(StunTimer, 2f);
                bulwarkTimer = 0f;
                FlashTimer = 2f;
                Color angelColor = new Color(255, 225, 120);
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                particles?.SpawnDivinePillar(Position, 50, Color.White, angelColor, 600f, 60f);
                particles?.SpawnNovaPulse(Position, 260f, angelColor, 60, 440f, 30, 1f);
                GameSession.GetInstance().Camera2?.StartShake(6f, 0.35f);
                FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.vD()}", StringTable.vd(), Position + new Vector2(0f, -180f), angelColor, false, false, null, false, false, 1.8f, false, 0f);
                return;
            }

            // Health can go negative here. The end of the method clamps it to 0 and handles death.
            SetElapsedTicks(GetElapsedTicks() - taken);
            // While ActiveTimer runs, health cannot fall below 1, so this hit cannot kill.
            if (ActiveTimer > 0f && GetElapsedTicks() < 1L)
            {
                SetElapsedTicks(1L);
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingParticles(Position, 4, new Color(255, 150, 70), 0.7f);
            }

            HasPendingRefresh = true;
            if (GameSession.GetInstance().HasActiveLayout())
            {
                isFlashing = true;
                // Knockback is skipped while ChannelTimer or CloakTimer runs. The length check
                // avoids normalizing a near-zero vector when the two positions overlap.
                if (attacker != null && ChannelTimer <= 0f && CloakTimer <= 0f)
                {
                    Vector2 push = Position - GetPosition(attacker);
                    if (push.LengthSquared() > 1f)
                    {
                        push.Normalize();
                        // Each hit adds 26 units of push. The total velocity is capped at a length
                        // of 40, since 1600 is 40 squared.
                        knockbackVelocity += push * 26f;
                        if (knockbackVelocity.LengthSquared() > 1600f)
                            knockbackVelocity = Vector2.Normalize(knockbackVelocity) * 40f;
                    }
                }
            }
            else
            {
                // Without an active layout, AfterglowEnd is set to 0.35 seconds past pulsePhase
                // instead.
                AfterglowEnd = pulsePhase + 0.35f;
            }

            int retaliation = CountTrait(ItemTrait.Thornmail);
            if (retaliation > 0 && attacker != null && attacker.IsAlive())
            {
                // Thornmail reflects the post-mitigation amount times BetaFactor times the stack
                // count. This differs from Thorns above, which uses the raw damage.
                long reflected = Math.Max(1L, (long)(taken * BetaFactor * retaliation));
                ApplyHitDamage(attacker, reflected);
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                Color reflectColor = new Color(200, 230, 120);
                particles?.SpawnTracerLine(Position, GetPosition(attacker), reflectColor, 6);
                particles?.SpawnExplosionParticles(GetPosition(attacker), 5, reflectColor, 0.5f);
            }

            if (HasEchoFlag && HasFlag(StringTable.su()) && attacker != null && attacker.IsAlive() && taken > 0L)
            {
                // The echo sends 30% of the amount taken back to a living attacker. It needs both
                // HasEchoFlag and the flag named by StringTable.su().
                long echoed = Math.Max(1L, (long)(taken * 0.3));
                ApplyHitDamage(attacker, echoed);
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                Color echoColor = new Color(200, 190, 170);
                particles?.SpawnShockwaveRing(Position, 260f, echoColor, 0.35f, 6f);
                particles?.SpawnLightningArc(Position, GetPosition(attacker), echoColor, 1.2f);
            }

            // delayedDamage keeps a history of (time, amount) pairs. Once it passes 128 entries
            // the oldest 64 are removed, leaving 65.
            delayedDamage.Add((pulsePhase, taken));
            if (delayedDamage.Count > 128)
                delayedDamage.RemoveRange(0, 64);

            if (CountTrait(ItemTrait.AdrenalSurge) > 0)
            {
                // EchoTimer2 runs for 1.5 seconds. While it runs, Update applies a speed bonus
                // based on the number of AdrenalSurge stacks.
                EchoTimer2 = 1.5f;
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 8, new Color(255, 220, 120), 1f);
            }

            // There is a 25% chance per hit to take 1 second off each ability that has a model and
            // a running cooldown, with a floor of 0. The text shows only if at least one cooldown
            // changed.
            if (CountTrait(ItemTrait.Quickening) > 0 && GameSession.GetInstance().random.NextDouble() < 0.25)
            {
                bool reduced = false;
                foreach (Items.ItemDefinition ability in Abilities)
                {
                    if (ability.HasModel && ability.CooldownTimer > 0f)
                    {
                        ability.CooldownTimer = Math.Max(0f, ability.CooldownTimer - 1f);
                        reduced = true;
                    }
                }
                if (reduced)
                {
                    GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingSpiralParticles(Position, 6, new Color(255, 235, 150), 0.9f);
                    FloatingTextManager.Show($"{StringTable.vE()}{GetLevel()}", StringTable.ve(), Position + new Vector2(0f, -170f), new Color(255, 235, 150), false, false, null, false, false, 1f, false, 0f);
                }
            }

            // This triggers when health is below 40% of the maximum and SlowTimer is idle. Setting
            // SlowTimer to 8 blocks a repeat until it runs out. Every living, targetable enemy
            // within 600 units gets knocked back.
            if (CountTrait(ItemTrait.CrystalShielding) > 0 && SlowTimer <= 0f && GetSpawnTicks() > 0L && GetElapsedTicks() < (long)(GetSpawnTicks() * 0.4f))
            {
                SlowTimer = 8f;
                Color frostColor = new Color(120, 220, 255);
                ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
                foreach (Enemy enemy in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (enemy.IsAlive() && IsTargetable(enemy) && Vector2.Distance(Position, GetPosition(enemy)) <= 600f)
                        GameSession.GetInstance().ApplyKnockback(enemy, 0.5f, 2f);
                }
                particles?.SpawnShockwaveRing(Position, 600f, frostColor, 0.9f, RingWidth);
                particles?.SpawnNovaPulse(Position, 600f, frostColor, 60, 420f, 30, 1.1f);
                particles?.SpawnImplosion(Position, 360f, 30, frostColor);
                GameSession.GetInstance().Camera2?.StartShake(4f, BetaFactor);
                FloatingTextManager.Show($"{StringTable.vF()}{GetLevel()}", StringTable.vf(), Position + new Vector2(0f, -190f), frostColor, false, false, null, false, false, 1.5f, false, 0f);
            }

            if (HasGlassDancer && explosionTimer <= 0f)
            {
                // Being hit sets explosionTimer to 3. While it runs, Update withholds the 25%
                // GlassDancer speed bonus, and another hit does not show this effect again.
                explosionTimer = 3f;
                GameSession.GetInstance().GetParticleSystem()?.SpawnFrostShards(Position, 18, new Color(220, 240, 255));
                FloatingTextManager.Show($"{StringTable.vG()}{GetLevel()}", StringTable.vg(), Position + new Vector2(0f, -150f), new Color(200, 230, 255), false, false, null, false, false, 1f, false, 0f);
            }

            if (HasRampage && OverchargeStacks > 0)
            {
                GameSession.GetInstance().GetParticleSystem()?.SpawnExplosionParticles(Position, 10, new Color(180, 60, 60), 0.8f);
                FloatingTextManager.Show($"{StringTable.vH()}{GetLevel()}", StringTable.vh(), Position + new Vector2(0f, -170f), new Color(255, 120, 120), false, false, null, false, false, 1f, false, 0f);
                // Any hit that gets through with Rampage wipes every overcharge stack and clears
                // the triggered flag.
                OverchargeStacks = 0;
                OverchargeTriggered = false;
            }

            // The counter advances before the damage number so that it does not reuse the key of
            // the previous label.
            labelCounter = (labelCounter + 1) % 6;
            FloatingTextManager.Show($"{StringTable.hm()}{GetLevel()}{StringTable.cy()}{labelCounter}", '-', taken, Position + new Vector2(0f, -90f), new Color(255, 90, 80), false, false, null, false, false, 1f, false);
            // Health at or below zero is stored as exactly 0, and PickRandomText puts the caster
            // into the dead state.
            if (GetElapsedTicks() <= 0L)
            {
                SetElapsedTicks(0L);
                PickRandomText();
            }
        }

        /// <summary>
        /// The caster is un-dead first, then RecalculateStats runs before health is refilled, so
        /// GetSpawnTicks reflects the current stats. The reset list must cover every per-life
        /// timer, stack and collection that TakeDamage and Update read. Anything left out carries
        /// into the next life.
        /// </summary>
        public void Respawn(Vector2 position)
        {
            SetIsDead(false);
            SetIsInvulnerable(false);
            RecalculateStats();
            SetElapsedTicks(GetSpawnTicks());
            DivineBank = 0L;
            StaggerValue = 0f;
            FreezeValue = 0f;
            ShockedValue = 0f;
            empowerTimer = 0f;
            ComboCount = 0;
            ComboTimer = 0f;
            BurstCount = 0;
            BurstTimer = 0f;
            StackCount = 0;
            StackTimer = 0f;
            StunTimer = 0f;
            FrostTimer2 = 0f;
            RallyTimer = 0f;
            BurnTimer = 0f;
            storedDamage = 0L;
            FrostTimer3 = 0f;
            ArcTimer = 0f;
            PoisonTimer = 0f;
            // Clearing needsReset re-arms the one-time guardian save.
            needsReset = false;
            FlashTimer = 0f;
            ChargeAmount = 0f;
            chargeTime = 0f;
            chargeAmount = 0f;
            explosionTimer = 0f;
            HasEchoFlag = false;
            IsChargeReady = false;
            OverchargeStacks = 0;
            OverchargeTimer = 0f;
            OverchargeTriggered = false;
            chargeLocked = false;
            AuraTimer = 0f;
            FrostTimer = 0f;
            ShockTimer = 0f;
            ArcaneTimer = 0f;
            HasPendingRelease = false;
            storedCharge = 0L;
            ImplosionTimer = 0f;
            SpinTimer = 0f;
            ArcaneMotes.Clear();
            delayedDamage.Clear();
            delayedActions.Clear();
            PendingBonus = 0f;
            HasLifeLeechFlag = false;
            DrainStacks = 0;
            DrainTimer = 0f;
            ReflectTimer = 0f;
            CloakTimer = 0f;
            stormCounter = 0;
            ActiveTimer = 0f;
            tetherTimer = 0f;
            orbTimer = 0f;
            healingQueue.Clear();
            focusCharge = 0f;
            focusStacks = 0;
            pulseTimer = 0f;
            BlindTimer = 0f;
            idleTimer = 0f;
            hadSpiritBuff = false;
            DrainReserve = 0L;
            ShockwaveQueue.Clear();
            PillarQueue.Clear();
            DamageOverTime.Clear();
            stackCounts.Clear();
            NovaTimer = 0f;
            implosionTimer = 0f;
            implosionCharge = 0;
            arcTimer = 0f;
            hitEnemyIds.Clear();
            FrostMotes.Clear();
            TargetMarkers.Clear();
            SpinningBolts.Clear();
            frostZones.Clear();
            flameTimer = 0f;
            meteorsToSpawn = 0;
            ChannelTimer = 0f;
            ChillTimer = 0f;
            drainBonus = 0f;
            drainAccumulator = 0f;
            healAuraLevel = 0f;
            cooldownTimer = 0f;
            ChillTimer2 = 0f;
            DecayTimer = 0f;
            LockedTarget = null;
            VoidTimer = 0f;
            PulseTimer = 0f;
            hitIds.Clear();
            shadowTrailTimer = 0f;
            // Position and Anchor both move to the spawn point. An attackCooldown of -1 means no
            // pending cast, because Update only counts it down while it is at or above zero.
            Position = position;
            Anchor = position;
            IsAiming = false;
            queuedTarget = null;
            attackCooldown = -1f;
            isCastQueued = false;
            projectiles.Clear();
            DyingElapsed = 0f;
            FrameIndex = 0;
            SetIsStealthed(false);
        }

        /// <summary>
        /// Calling this on an already dead caster does nothing. Otherwise it stops movement and
        /// pending casts, empties DivineBank and picks a random animation name from the sheet. The
        /// frame and dying clocks restart, so the chosen animation plays from the start.
        /// </summary>
        public void PickRandomText()
        {
            if (IsDead2())
                return;

            SetIsDead(true);
            queuedTarget = null;
            attackCooldown = -1f;
            isCastQueued = false;
            DivineBank = 0L;
            string[] animations = Appearance.Sheet.AnimationNames;
            AnimationName = animations[GameSession.GetInstance().random.Next(animations.Length)];
            FrameIndex = 0;
            FrameTimer = 0f;
            DyingElapsed = 0f;
        }

        public void Update(GameTime gameTime, TileMap map, List<Enemy> enemies)
        {
            // Bolts, Tick, status effects and pending targets update even while the caster is
            // dead.
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            UpdateBolts(dt, map);
            Tick(dt);
            UpdateStatusEffects(dt, map);
            ProcessPendingTargets();

            // Both lists are walked backwards so RemoveAt does not skip entries. Orbit runes
            // expire after BetaFactor seconds, and slashes after their own Duration.
            for (int i = OrbitRunes.Count - 1; i >= 0; i--)
            {
                OrbitRunes[i].Age += dt;
                if (OrbitRunes[i].Age >= BetaFactor)
                    OrbitRunes.RemoveAt(i);
            }

            for (int i = Slashes.Count - 1; i >= 0; i--)
            {
                Slashes[i].Elapsed += dt;
                if (Slashes[i].Elapsed >= Slashes[i].Duration)
                    Slashes.RemoveAt(i);
            }

            // A dead caster only advances its animation. Regeneration, drains and movement all
            // stop.
            if (IsDead2())
            {
                UpdateAnimation(dt);
                return;
            }

            // The keys are copied into a separate list first, because writing buffTimers[key]
            // while enumerating buffTimers.Keys would invalidate the enumerator.
            expiredStatuses.Clear();
            foreach (string key in buffTimers.Keys)
                expiredStatuses.Add(key);

            // Buff timers count down 3 times faster during ShockTimer and 2 times faster during
            // FrostTimer2, or 6 times faster with both.
            float buffRate = ShockTimer > 0f ? 3f : 1f;
            if (FrostTimer2 > 0f)
                buffRate *= 2f;

            foreach (string key in expiredStatuses)
            {
                if (buffTimers[key] > 0f)
                    buffTimers[key] -= dt * buffRate;
            }

            for (int i = 0; i < AbilityKeys.Length; i++)
            {
                string key = AbilityKeys[i];
                if (string.IsNullOrEmpty(key))
                    continue;

                // For each non-empty ability key, timedModifiers counts the seconds during which
                // GetTraitMultiplier is 0 or less. A positive multiplier resets the count to 0.
                if (GetTraitMultiplier(key) <= 0f)
                    timedModifiers[key] = (timedModifiers.TryGetValue(key, out float held) ? held : 0f) + dt;
                else
                    timedModifiers[key] = 0f;
            }

            // Regeneration runs only below max health and never with a Bloodpact item. Fractional
            // healing builds up in regenAccumulator: at 2.5 per second and dt = 0.25 each frame
            // adds 0.625. On the second frame the accumulator holds 1.25, so 1 point heals and
            // 0.25 carries over. Healing never exceeds the maximum.
            if (GetElapsedTicks() < GetSpawnTicks() && CountTrait(ItemTrait.Bloodpact) == 0)
            {
                float regen = GetStamina();
                if (IsStatUnlocked(Direction.Regeneration))
                    regen += GetSpawnTicks() * 0.01f * GetStatMultiplier(Direction.Regeneration);
                if (IsBlessed)
                {
                    int sanctified = CountTrait(ItemTrait.Lavawalker);
                    if (sanctified > 0)
                        regen += GetSpawnTicks() * 0.01f * sanctified;
                }
                if (GameSession.GetInstance().HasActiveLayout())
                    regen *= GameSession.GetInstance().GemScale * BiomeData.Volatility;

                regenAccumulator += regen * dt;
                if (regenAccumulator >= 1f)
                {
                    int healed = (int)regenAccumulator;
                    regenAccumulator -= healed;
                    SetElapsedTicks(Math.Min(GetSpawnTicks(), GetElapsedTicks() + healed));
                }
            }

            if (GameSession.GetInstance().HasActiveLayout() && GameSession.GetInstance().SpawnedCount > 0)
            {
                // With an active layout and a positive SpawnedCount, health is held at no more
                // than 70% of the maximum. A maximum of 1000 caps it at 700.
                long cap = Math.Max(1L, (long)(GetSpawnTicks() * 0.7));
                if (GetElapsedTicks() > cap)
                    SetElapsedTicks(cap);
            }

            if (GameSession.GetInstance().HasActiveLayout() && GameSession.GetInstance().SpawnWave > 0 && GameSession.GetInstance().IsLevelActive && !IsDead2())
            {
                // Every 0.5 seconds the bleed removes 0.75% of max health, truncated, so 1000
                // loses 7. Health never drops below 1, so the bleed cannot kill. Subtracting 0.5
                // keeps the leftover time, and the timer resets once the conditions stop.
                bleedTimer += dt;
                if (bleedTimer >= 0.5f)
                {
                    bleedTimer -= 0.5f;
                    long bleed = Math.Max(1L, (long)(GetSpawnTicks() * 0.0075));
                    SetElapsedTicks(Math.Max(1L, GetElapsedTicks() - bleed));
                    GameSession.GetInstance().GetParticleSystem()?.SpawnCustomParticle(Position + new Vector2(((float)GameSession.GetInstance().random.NextDouble() - 0.5f) * 90f, 0f), new Vector2(0f, 35f), 0.6f, new Color(150, 40, 60), 6f, 1f, 0f);
                }
            }
            else
            {
                bleedTimer = 0f;
            }

            ProcessStatusEffects(dt);
            TickEmberAura(dt);
            TickSeekingBlasts(dt);
            UpdateCooldowns(dt);
            LockoutTimer -= dt;
            // attackCooldown counts down only while it is at or above zero. Crossing below zero
            // calls CastSpells exactly once.
            if (attackCooldown >= 0f)
            {
                attackCooldown -= dt;
                if (attackCooldown < 0f)
                    CastSpells();
            }

            bool manualControl = GameSession.GetInstance().GetIsFading();
            bool levelActive = GameSession.GetInstance().IsLevelActive;
            // While AutoAttack is on and GetIsFading is false, the caster jumps to its anchor on
            // the frame IsLevelActive turns from true to false. wasLevelActive holds the previous
            // frame's value.
            if (AutoAttack && wasLevelActive && !levelActive && !manualControl)
                JumpToAnchor();
            wasLevelActive = levelActive;

            Vector2 input = Vector2.Zero;
            // Movement uses WASD in screen space while GetIsFading is true. The vector is not
            // normalized, so a diagonal is (1, 1).
            if (manualControl)
            {
                KeyboardState keyboard = Keyboard.GetState();
                if (keyboard.IsKeyDown(Keys.A))
                    input.X--;
                if (keyboard.IsKeyDown(Keys.D))
                    input.X++;
                if (keyboard.IsKeyDown(Keys.W))
                    input.Y--;
                if (keyboard.IsKeyDown(Keys.S))
                    input.Y++;

                bool shiftDown = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);
                // Teleport fires only on the frame a Shift key goes down, not while it is held.
                if (shiftDown && !wasShiftDown)
                    Teleport(input, map);
                wasShiftDown = shiftDown;

                if (HasRecallFlag)
                    ChaseNearestTarget(enemies);
            }
            else if (AutoAttack & levelActive)
            {
                AcquireTarget(enemies, dt);
            }
            else
            {
                TrackNearestTarget(enemies);
            }

            // In the isometric modes, the direction is converted to grid space while `facing`
            // keeps the screen-space input. Any direct input cancels the queued target and its
            // path.
            Vector2 direction = IsoGrid.ExternalProjectorEnabled || IsoGrid.IsometricEnabled ? IsoGrid.ScreenToGrid(input) : input;
            Vector2? destination = null;
            Vector2 facing = Vector2.Zero;
            if (direction != Vector2.Zero)
            {
                queuedTarget = null;
                pendingEffects?.Clear();
                destination = Position + direction;
                facing = input;
            }
            else if (queuedTarget.HasValue)
            {
                // Arrival radii grow with this frame's step length, GetAlpha() × dt. At 300 and dt
                // = 1/60 the step is 5, so waypoints are passed within 60 units and the target is
                // reached within 20.
                float arriveDistance = Math.Max(20f, GetAlpha() * dt);
                if (pendingEffects != null && pathIndex < pendingEffects.Count)
                {
                    float waypointDistance = Math.Max(60f, GetAlpha() * dt * 2f);
                    while (pathIndex < pendingEffects.Count && Vector2.Distance(Position, pendingEffects[pathIndex].Position) <= waypointDistance)
                        pathIndex++;

                    // Once every waypoint has been passed, the code falls back to heading straight
                    // for queuedTarget.
                    if (pathIndex < pendingEffects.Count)
                    {
                        destination = pendingEffects[pathIndex].Position;
                        facing = ToScreenOffset(Position, destination.Value);
                    }
                }

                if (!destination.HasValue)
                {
                    if (Vector2.Distance(Position, queuedTarget.Value) <= arriveDistance)
                    {
                        queuedTarget = null;
                    }
                    else
                    {
                        destination = queuedTarget.Value;
                        facing = ToScreenOffset(Position, queuedTarget.Value);
                    }
                }
            }

            UpdateSparks(dt);
            float speed = 0f;
            if (destination.HasValue)
            {
                Vector2 heading = destination.Value - Position;
                if (heading != Vector2.Zero)
                    heading.Normalize();

                // Each StackCount adds 10% times the Momentum multiplier. The other factors
                // multiply together, for example 0.5 while channeling and about 0.53 while
                // ChillTimer runs.
                float speedScale = 1f + 0.1f * GetStatMultiplier(Direction.Momentum) * StackCount;
                if (HasGlassDancer && explosionTimer <= 0f)
                    speedScale *= 1.25f;
                if (ChannelTimer > 0f)
                    speedScale *= 0.5f;
                if (ChillTimer > 0f)
                    speedScale *= 0.53333336f;
                if (ChillTimer2 > 0f)
                    speedScale *= 1.6f;
                if (EchoTimer2 > 0f)
                    speedScale *= 1f + Math.Min(0.6f, 0.2f * CountTrait(ItemTrait.AdrenalSurge));
                if (HasNovaFired)
                    speedScale *= 1.25f;
                if (ReflectTimer > 0f)
                    speedScale *= 1f + ShockwaveSource;

                float weightScale = Appearance.HasOverride ? 0.7f : 1f;
                // healingTimer or FrostTimer4 stop movement completely. Otherwise a running
                // frostTimer subtracts slowAmount from the scale.
                float slowScale = healingTimer > 0f || FrostTimer4 > 0f ? 0f : frostTimer > 0f ? 1f - slowAmount : 1f;
                // SlideAlongWalls decides where the caster actually ends up. The reported speed
                // comes from that real displacement, not from the intended step.
                Vector2 next = SlideAlongWalls(map, Position + heading * GetAlpha() * speedScale * weightScale * slowScale * dt);
                speed = Vector2.Distance(next, Position) / Math.Max(dt, 0.0001f);
                // If a queued move travels less than 0.1 units (squared distance under 0.01), the
                // target and its path are dropped.
                if (queuedTarget.HasValue && Vector2.DistanceSquared(next, Position) < 0.01f)
                {
                    queuedTarget = null;
                    pendingEffects?.Clear();
                }
                Position = next;

                // Sparks are emitted only while an override animation plays and the caster moves
                // faster than 1 unit per second. Otherwise their accumulator resets.
                if (Appearance.HasOverride && speed > 1f)
                    EmitSparks(heading, dt);
                else
                    spawnAccumulator = 0f;

                // While an override animation plays, the hero does not update their move direction or facing here.
                if (!Appearance.HasOverride)
                {
                    SetLastMoveDirection(heading);
                    Appearance.FaceTowards(facing);
                }
            }

            // The stealth flag follows this frame's measured speed. A caster that did not move,
            // including one with no destination, gets false.
            SetIsStealthed(speed > 1f);
            UpdateAbilities(dt, speed);
            Appearance.Update(dt, speed);
        }
    }
}
