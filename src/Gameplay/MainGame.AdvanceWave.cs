/*
 * Sets up every new wave. It resets the per-wave flags, decides which special modes apply from
 * EmoteWheel and pending flags, picks a banner, and moves and refreshes the hero. It then derives
 * enemy health, damage, count and bonus from a scaled wave number and a chain of multipliers, and
 * passes them to Enemies. Last it decides which bosses, strikes, encampments or bursts to spawn.
 * hasShield is cleared at the start and set by the branches that spawn a boss, so a later boss
 * branch finds it set and spawns nothing. MinCombo and ControlsLocked are overwritten by later
 * branches, so the order of the blocks decides their final values. RemoveDeadUnits removes units
 * by owner code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Ambience = global::Game.Ui.Ambience;
using BossAttacks = global::Boss.BossAttacks;
using Creature = global::Game.Creature;
using GameContext = global::Boss.GameContext;
using LocalizedText = global::Localization.LocalizedText;
using ModifierStack = global::Boss.ModifierStack;
using ProfileStore = global::Boss.ProfileStore;
using Selection = global::Game.Ui.Selection;

namespace Gameplay
{
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        private void AdvanceWave(int wave)
        {
            ApplyCategory(wave);

            // Every message added in this method is paired with a LogTimes entry of 0.
            if (IsLoadingScreen() && ActiveBattle != null && ActiveBattle.IsRunning)
            {
                Messages.Add(LocalizedText.ServerWavePrefix() + wave + LocalizedText.ServerWaveSuffix());
                LogTimes.Add(0f);
            }

            // Cleared here so that, further down, a boss branch that finds hasShield already set
            // this wave spawns nothing.
            hasShield = false;
            MoveHeroToTarget();
            ShowIncomePopup();
            ApplyGoldInterest();

            // Selecting, paused, hovered and overlay modes all need a ready world, a wave above 1
            // and a wave that is not a multiple of 5, so waves 1, 5 and 10 never get them. A
            // pending flag such as isHealingLocked also turns its mode on and is consumed once the
            // mode is set.
            SetSelecting(IsWorldReady() && wave > 1 && wave % 5 != 0 && (EmoteWheel == Selection.Choice7 || isHealingLocked));
            if (IsSelecting()) isHealingLocked = false;

            SetPaused(IsWorldReady() && wave > 1 && wave % 5 != 0 && EmoteWheel == Selection.Choice8);

            alpha = 2.5f;
            SetHovered(IsWorldReady() && wave > 1 && wave % 5 != 0 && (EmoteWheel == Selection.Choice10 || isPublic));
            if (IsHovered()) isPublic = false;

            SetOverlayVisible(IsWorldReady() && wave > 1 && wave % 5 != 0 && (EmoteWheel == Selection.Choice11 || isRecording));
            if (IsOverlayVisible()) isRecording = false;

            bool hasSpecialSelection = EmoteWheel != Selection.Choice0;
            bool otherModeActive = IsSelecting() || IsPaused() || IsHovered() || IsOverlayVisible() || hasSpecialSelection;
            // Tracking needs no other mode or EmoteWheel choice and isSelected false. It then
            // fires from the pending isConnected flag or a 14% random roll. isSelected is cleared
            // every wave whatever the outcome.
            SetTrackingEnabled(IsWorldReady() && wave > 1 && wave % 5 != 0 && !isSelected && !otherModeActive && (isConnected || Rng.NextDouble() < 0.14));
            if (IsTrackingEnabled()) isConnected = false;
            isSelected = false;

            // The first matching case sets the banner, so active modes win over EmoteWheel
            // choices. When nothing matches, title and subtitle stay null and bannerColor keeps
            // its previous value. The Choice5 subtitle shows PendingSpawns times 3, so 4 pending
            // gives 12. The Choice2 subtitle shows 0.8 formatted with PercentFormat.
            bannerTitle = null;
            bannerSubtitle = null;
            if (IsSelecting()) { bannerTitle = LocalizedText.SelectingBannerTitle(); bannerSubtitle = LocalizedText.SelectingBannerSubtitle(); bannerColor = new Color(200, 120, 255); } // Purple
            else if (IsPaused()) { bannerTitle = LocalizedText.PausedBannerTitle(); bannerSubtitle = LocalizedText.PausedBannerSubtitle(); bannerColor = new Color(255, 150, 60); } // Orange
            else if (IsTrackingEnabled()) { bannerTitle = LocalizedText.TrackingBannerTitle(); bannerSubtitle = LocalizedText.TrackingBannerSubtitle(); bannerColor = new Color(255, 210, 70); } // Yellow
            else if (IsHovered()) { bannerTitle = LocalizedText.HoveredBannerTitle(); bannerSubtitle = LocalizedText.HoveredBannerSubtitle(); bannerColor = new Color(150, 130, 255); } // Blue
            else if (IsOverlayVisible()) { bannerTitle = LocalizedText.OverlayBannerTitle(); bannerSubtitle = LocalizedText.OverlayBannerSubtitle(); bannerColor = new Color(120, 230, 200); } // Teal
            else if (EmoteWheel == Selection.Choice9) { bannerTitle = LocalizedText.Choice9BannerTitle(); bannerSubtitle = LocalizedText.Choice9BannerSubtitle(); bannerColor = new Color(255, 90, 70); }
            else if (EmoteWheel == Selection.Choice12) { bannerTitle = LocalizedText.Choice12BannerTitle(); bannerSubtitle = LocalizedText.Choice12BannerSubtitle(); bannerColor = new Color(120, 220, 120); }
            else if (EmoteWheel == Selection.Choice13) { bannerTitle = LocalizedText.Choice13BannerTitle(); bannerSubtitle = LocalizedText.Choice13BannerSubtitle(); bannerColor = new Color(255, 225, 120); }
            else if (EmoteWheel == Selection.Choice14) { bannerTitle = LocalizedText.Choice14BannerTitle(); bannerSubtitle = LocalizedText.Choice14BannerSubtitle(); bannerColor = new Color(170, 120, 220); }
            else if (EmoteWheel == Selection.Choice5 && PendingSpawns > 0 && PhysicsBody != 0) { bannerTitle = LocalizedText.Choice5BannerPrefix() + GetAbilityName(PhysicsBody); bannerSubtitle = GetAbilityDescription(PhysicsBody) + LocalizedText.Choice5BannerMiddle() + $"{PendingSpawns * 3}" + LocalizedText.AmountSuffix(); bannerColor = new Color(110, 220, 255); }
            else if (EmoteWheel == Selection.Choice17) { bannerTitle = LocalizedText.Choice17BannerTitle(); bannerSubtitle = LocalizedText.Choice17BannerSubtitle(); bannerColor = new Color(235, 40, 50); }
            else if (EmoteWheel == Selection.Choice2) { bannerTitle = LocalizedText.Choice2BannerTitle(); bannerSubtitle = $"{0.8f.ToString(LocalizedText.PercentFormat())}" + LocalizedText.Choice2BannerSubtitle(); bannerColor = new Color(200, 225, 80); }
            else if (EmoteWheel == Selection.Choice15) { bannerTitle = LocalizedText.Choice15BannerTitle(); bannerSubtitle = LocalizedText.Choice15BannerSubtitle(); bannerColor = new Color(160, 150, 160); }

            // Living boosted-kind units owned by the player gain one stack per wave, up to 100 (99
            // becomes 100, and 100 stays).
            if (IsWorldReady())
                foreach (GameContext unit in Cells.Values)
                {
                    if (unit == null || !unit.IsAlive()) continue;
                    if (unit.Kind != LocalizedText.BoostedUnitKind()) continue;
                    if (unit.Owner != Player.OwnerCode()) continue;
                    if (unit.Stacks < 100) unit.Stacks++;
                }

            if (IsWorldReady())
            {
                // The map is reseeded with a fresh random seed before towers are relocated.
                tileMap.Reseed(Rng.Next());
                RelocateTowers();
            }

            if (IsWorldReady() && Hero != null && !Hero.IsDead())
            {
                // Paused beats tracking when both are set, and otherwise the default spawn point
                // is used.
                Hero.Teleport(IsPaused() ? tileMap.PausedSpawnPoint() : IsTrackingEnabled() ? tileMap.TrackingSpawnPoint() : tileMap.DefaultSpawnPoint());
                Hero.ResetState2();
                Hero.ResetSpecialEffects();

                WeaponWheel?.Refresh();
                Journal?.Refresh();
                MapLegend?.Refresh();
                Compass?.Refresh();
                SetPlacementMode(true);
                Camera?.Focus(Hero.Position);

                // Any EmoteWheel choice other than Choice0 shows a wave title 260 units above the
                // hero, plus a ring and spiral in the choice's color.
                if (EmoteWheel != Selection.Choice0)
                {
                    Color selectionColor = Ambience.GetColor(EmoteWheel);
                    global::Gameplay.Ui.FloatingText.Show(LocalizedText.WaveLabelPrefix() + wave, Ambience.GetTitle(EmoteWheel).ToUpperInvariant(), Hero.Position + new Vector2(0, -260), selectionColor, false, false, null, false, false, 2.4f, false, 0.0f);
                    Particles()?.SpawnShockwaveRing(Hero.Position, 520f, selectionColor, 0.7f, 14f);
                    Particles()?.SpawnGlowingSpiralParticles(Hero.Position, 20, selectionColor, 1.6f);
                }

                // At most one of these four announcements fires, with paused first. Selecting has
                // no announcement here and gets its message later in the strike block.
                if (IsPaused()) { global::Gameplay.Ui.FloatingText.Show(LocalizedText.PausedWaveLabel() + wave, LocalizedText.PausedWaveTitle(), Hero.Position + new Vector2(0, -260), new Color(255, 150, 60), false, false, null, false, false, 2.4f, false, 0.0f); Particles()?.SpawnShockwaveRing(Hero.Position, 520f, new Color(255, 150, 60), 0.7f, 14f); Messages.Add(LocalizedText.PausedWaveMessage()); LogTimes.Add(0f); }
                else if (IsTrackingEnabled()) { global::Gameplay.Ui.FloatingText.Show(LocalizedText.TrackingWaveLabel() + wave, LocalizedText.TrackingWaveTitle(), Hero.Position + new Vector2(0, -260), new Color(255, 210, 70), false, false, null, false, false, 2.4f, false, 0.0f); Particles()?.SpawnShockwaveRing(Hero.Position, 520f, new Color(255, 210, 70), 0.7f, 14f); Messages.Add(LocalizedText.TrackingWaveMessage() + 10 + LocalizedText.AmountSuffix()); LogTimes.Add(0f); }
                else if (IsHovered()) { global::Gameplay.Ui.FloatingText.Show(LocalizedText.HoveredWaveLabel() + wave, LocalizedText.HoveredWaveTitle(), Hero.Position + new Vector2(0, -260), new Color(150, 130, 255), false, false, null, false, false, 2.4f, false, 0.0f); Particles()?.SpawnShockwaveRing(Hero.Position, 520f, new Color(150, 130, 255), 0.7f, 14f); Messages.Add(LocalizedText.HoveredWaveMessage()); LogTimes.Add(0f); }
                else if (IsOverlayVisible()) { global::Gameplay.Ui.FloatingText.Show(LocalizedText.OverlayWaveLabel() + wave, LocalizedText.OverlayBannerTitle(), Hero.Position + new Vector2(0, -260), new Color(120, 230, 200), false, false, null, false, false, 2.4f, false, 0.0f); Particles()?.SpawnShockwaveRing(Hero.Position, 520f, new Color(120, 230, 200), 0.7f, 14f); Messages.Add(LocalizedText.OverlayWaveMessage()); LogTimes.Add(0f); }

                foreach (GameContext unit in Cells.Values)
                {
                    if (unit == null || !unit.IsAlive()) continue;
                    // Living units whose Owner equals the hero's GetLevel value are attached to
                    // the hero.
                    if (unit.Owner == Hero.GetLevel())
                        unit.AttachHero(Hero);
                }
            }

            if (IsWorldReady())
            {
                WaveEvents.Trigger();
                global::Boss.Hazards.Advance();
                ChatBox?.Clear();
                tileMap?.Refresh();
            }

            foreach (var ability in Abilities)
                ability.OnWaveStart(wave);

            // Wave 1 skips the removal.
            if (wave != 1)
                RemoveDeadUnits();

            foreach (GameContext unit in Cells.Values)
                unit.OnWaveStart();

            UpdateRanges(wave);

            MergeNeighbourLevels();

            // fadeTimer is the compounding difficulty factor from here on. Steps 2–10 multiply by
            // 1.06, 11–40 by 1.09, and 41–180 by 1.07. A cappedWave of 3 gives 1.06² ≈ 1.124.
            fadeTimer = 1.0f;

            // A BonusPercent of 25 gives 1.25.
            float playerScale = 1 + (Player.BonusPercent * 0.01f);

            // With a ready world, wave 11 becomes 1 + round(13) = 14. The loop then stops at 180.
            int scaledWave = IsWorldReady() ? 1 + (int)Math.Round((wave - 1) * 1.3f) : wave;
            int cappedWave = Math.Min(scaledWave, 180);
            for (int step = 2; step <= cappedWave; step++)
            {
                if (step <= 5) fadeTimer *= 1.06f;
                else if (step <= 10) fadeTimer *= 1.06f;
                else if (step <= 20) fadeTimer *= 1.09f;
                else if (step <= 30) fadeTimer *= 1.09f;
                else if (step <= 40) fadeTimer *= 1.09f;
                else if (step <= 50) fadeTimer *= 1.07f;
                else if (step <= 60) fadeTimer *= 1.07f;
                else if (step <= 70) fadeTimer *= 1.07f;
                else if (step <= 80) fadeTimer *= 1.07f;
                else if (step <= 90) fadeTimer *= 1.07f;
                else if (step <= 100) fadeTimer *= 1.07f;
                else if (step <= 110) fadeTimer *= 1.07f;
                else if (step <= 120) fadeTimer *= 1.07f;
                else if (step <= 130) fadeTimer *= 1.07f;
                else if (step <= 140) fadeTimer *= 1.07f;
                else if (step <= 150) fadeTimer *= 1.07f;
                else if (step <= 160) fadeTimer *= 1.07f;
                else if (step <= 170) fadeTimer *= 1.07f;
                else if (step <= 180) fadeTimer *= 1.07f;
            }

            float lateDamageScale = 1.0f;
            int bonus = 0;
            // Above scaledWave 130, extra waves count from 120. At 131 that gives 11 extra waves:
            // linear bonus 50 + 132 = 182, times 1.04¹¹ ≈ 1.54, so bonus is 280 and
            // lateDamageScale ≈ 1.03¹¹ ≈ 1.38.
            if (scaledWave > 130)
            {
                int extraWaves = (scaledWave - 120);
                float bonusBase = 50f;
                float bonusPerWave = 12f;
                float bonusGrowth = 1.04f;
                float linearBonus = bonusBase + (extraWaves * bonusPerWave);
                float growthFactor = (float)Math.Pow(bonusGrowth, extraWaves);
                bonus = (int)(linearBonus * growthFactor);
                lateDamageScale = (float)Math.Pow(1.03f, extraWaves);
            }

            // Health stops growing with the wave at 120, so scaledWave 14 gives 150, plus 50 with
            // a ready world. Damage is 15 and count is 430 + 52 = 482.
            int baseHealth = 10 + Math.Min(scaledWave, 120) * 10;
            if (IsWorldReady())
                baseHealth += 50;

            int baseDamage = 1 + scaledWave;
            int count = 430 + ((scaledWave - 1) * 4);

            // MinCombo is 60 on waves 1–3 and 50 after that. A ready world replaces it with
            // min(50, 12 + 3·wave), so wave 5 gives 27 and wave 13 onward gives 50.
            MinCombo = wave >= 4 ? 50 : 60;

            if (IsWorldReady())
            {
                // The flag is consumed even when the hero is dead. A living hero drops to 10% of
                // max health, never below 1.
                if (IsWallSliding)
                {
                    IsWallSliding = false;
                    Hero drained = Hero;
                    if (drained != null && !drained.IsDead())
                    {
                        drained.SetHealth(Math.Max(1L, (long)(drained.GetMaxHealth() * 0.1)));
                        Particles()?.SpawnImplosion(drained.Position, 300f, 24, new Color(120, 30, 40));
                        global::Gameplay.Ui.FloatingText.Show(LocalizedText.DrainTitle(), LocalizedText.DrainSubtitle(), drained.Position + new Vector2(0, -180.0f), new Color(255, 110, 110), false, false, null, false, false, 1.4f, false, 0.0f);
                        Messages.Add(LocalizedText.DrainMessage());
                        LogTimes.Add(0f);
                    }
                }
                // IsSkillTreeOpen is not cleared here, so halving repeats every wave while it
                // stays set.
                if (IsSkillTreeOpen)
                {
                    Hero halved = Hero;
                    if (halved != null && !halved.IsDead())
                    {
                        halved.SetHealth(Math.Max(1L, halved.GetMaxHealth() / 2L));
                        Messages.Add(LocalizedText.HalvedHealthMessage());
                        LogTimes.Add(0f);
                    }
                }

                MinCombo = Math.Min(50, 12 + wave * 3);
            }

            ControlsLocked = false;
            cooldownTimer = 0f;

            // A missing profile leaves both scales at 1.
            float profileHealthScale = CurrentProfile?.HealthScale() ?? 1f;
            float profileDamageScale = CurrentProfile?.DamageScale() ?? 1f;

            // Only health takes GetSpeedMultiplier, and only damage takes lateDamageScale.
            double healthValue = (double)baseHealth * fadeTimer * playerScale * profileHealthScale * GetSpeedMultiplier();
            double damageValue = (double)baseDamage * fadeTimer * playerScale * profileDamageScale * lateDamageScale;
            if (IsWorldReady())
            {
                // These factors use the real wave, not scaledWave. Waves 6–14 each add ×1.15 and
                // waves past 14 each add ×1.2. Wave 16 gives 9 early and 2 late waves: 1.15⁹·1.2²
                // ≈ 5.07.
                double waveGrowth = Math.Pow(1.04f, wave - 1);
                healthValue *= waveGrowth;
                damageValue *= waveGrowth;

                int lateWaves = Math.Max(0, wave - 14);
                int earlyWaves = Math.Max(0, wave - 5) - lateWaves;
                if (earlyWaves > 0 || lateWaves > 0)
                {
                    double waveBoost = Math.Pow(1.15, Math.Max(0, earlyWaves)) * Math.Pow(1.2, lateWaves);
                    healthValue *= waveBoost;
                    damageValue *= waveBoost;
                }

                healthValue *= gainH * gainC;
                damageValue *= gainI * 1.55f;

                // The product is clamped to int.MaxValue before the cast, so a large multiplier
                // cannot wrap the count negative.
                count = (int)Math.Min((double)count * gainJ, int.MaxValue);

                healthValue *= ProfileStore.HealthMultiplier();
                damageValue *= ProfileStore.DamageMultiplier();
                count = (int)Math.Min((double)count * ProfileStore.CountMultiplier(), int.MaxValue);

                healthValue *= GetDamageMultiplier();
                damageValue *= GetDamageMultiplier();
            }

            long health = ToTicks(healthValue);
            long damage = ToTicks(damageValue);

            // Loads for this wave's unit sprite are queued before any spawning.
            SpriteLibrary.QueueUnitLoads(SpriteLibrary.GetWaveUnit(wave));

            // With a ready world, every fifth wave is a ticket wave.
            bool isTicketWave = IsWorldReady() && (wave % 5 == 0);
            bool doubleStrike = false;
            // Wave modifiers apply only with a renderer, on no screen or the loading screen, and
            // outside ticket waves. Otherwise every enemy effect setter is reset, so an earlier
            // wave's pierce, stun or silence does not carry over.
            if (WorldRenderer != null && (HasNoScreen() || IsLoadingScreen()) && !isTicketWave)
            {
                ModifierStack modifiers = WorldRenderer.GetWaveModifiers(wave);
                // A ShotCount above zero later doubles the holy strike.
                doubleStrike = modifiers.ShotCount() > 0;
                double modifiedHealth = (double)health * modifiers.PowerMultiplier();
                double modifiedDamage = (double)damage * modifiers.SpeedMultiplier();
                double modifiedCount = (double)count * modifiers.RateMultiplier();
                health = ToTicks(modifiedHealth);
                damage = ToTicks(modifiedDamage);
                count = (int)Math.Min((long)Math.Min(modifiedCount, int.MaxValue), int.MaxValue);
                // A negative ChainCount can lower the bonus, but never below zero.
                bonus = Math.Max(0, bonus + modifiers.ChainCount());
                Enemies.SetPierce(modifiers.PierceCount());
                Enemies.SetDamageOverTime(modifiers.DamageOverTime());
                Enemies.SetStunning(modifiers.IsStunning());
                Enemies.SetDuration(modifiers.Duration());
                Enemies.SetSilencing(modifiers.IsSilencing());
                effects2?.Broadcast(modifiers, false);
                // The battle announcement receives this raised MinCombo, and later branches may
                // still overwrite it.
                MinCombo += modifiers.ShotCount();
                if (IsLoadingScreen() && ActiveBattle != null && ActiveBattle.IsRunning)
                {
                    ActiveBattle.AnnounceWave(wave, modifiers, MinCombo);
                }
            }
            else
            {
                Enemies.SetPierce(0);
                Enemies.SetDamageOverTime(0f);
                Enemies.SetStunning(false);
                Enemies.SetDuration(0L);
                Enemies.SetSilencing(false);
            }

            health = Math.Max(0L, health);
            damage = Math.Max(0L, damage);
            bonus = Math.Max(0, bonus);

            Enemies.SetWaveStats(health, count, damage, (long)bonus);

            // A forced spawn point exists only in paused or tracking mode. Its presence later
            // disables the spread spawner.
            Enemies.forcedSpawn = (IsPaused() || IsTrackingEnabled()) ? tileMap.ForcedSpawnPoint() : null;
            // Half of damage, at least 1, so a damage of 7 gives 3.
            lastFrameTicks = Math.Max(1L, damage / 2L);

            if (IsTrackingEnabled())
            {
                // A missing or dead focus is replaced by a miniboss placed at the map's miniboss
                // cell for the player's owner. If no miniboss ends up in focus, tracking is
                // switched off for this wave.
                if (focus == null || !focus.IsAlive())
                {
                    ClearSelection2();
                    GameContext miniboss;
                    TryPlaceUnit(tileMap.MinibossCell(), LocalizedText.MinibossKind(), Player.OwnerCode(), false, out miniboss, true);
                    if (miniboss != null)
                    {
                        miniboss.IsMiniboss = true;
                        miniboss.Title = LocalizedText.MinibossTitle();
                        focus = miniboss;
                    }
                }
                if (focus == null)
                {
                    SetTrackingEnabled(false);
                }
            }

            global::Boss.ItemDefinition relic = ProfileStore.Current();
            // A relic counts when it is active or its Strength exceeds 1.
            bool relicActive = relic != null && (relic.IsActive || relic.Strength > 1f);

            // FrameCount is at least 1 when abilities or a relic are in play, and 0 otherwise.
            BossAttacks.FrameCount = CanUseAbility() || relicActive ? Math.Max(1L, damage) : 0L;

            flashIntensity = 0f;
            offsets.Clear();

            if (CanUseAbility())
            {
                // The element is chosen at random from the first three Choice values.
                ChangeElement((Choice)Rng.Next(3), false);
            }

            // Interludes come every third wave, or when chat is open or slot 4 is active. Rng.Next
            // excludes its upper bound, so MinCombo 50 gives 1–24 interludes, and MinCombo 5 or
            // less always gives 1. Choice6 doubles their scale.
            if (IsWorldReady() && wave > 0 && (wave % 3 == 0 || IsChatOpen || IsSlotActive(4)))
            {
                int interludeScale = EmoteWheel == Selection.Choice6 ? 2 : 1;
                Enemies.ScheduleInterludes(Rng.Next(1, Math.Max(2, MinCombo / 2)), interludeScale);
            }
            else
            {
                Enemies.ResetWave();
            }

            if (IsSelecting())
            {
                // Selecting mode needs a living hero for the holy strike.
                if (Hero is null || Hero.IsDead())
                    SetSelecting(false);
            }

            if (IsSelecting())
            {
                // The strike replaces the regular wave: MinCombo becomes the strike count,
                // controls lock and the wave is cleared. Each strike has 64× health, 1.5× damage
                // and 1.2× count, rounded.
                int strikeCount = doubleStrike ? 2 : 1;

                MinCombo = strikeCount;
                ControlsLocked = true;

                Enemies.ResetWave();

                long strikeHealth = ToTicks(health * 64d);
                long strikeDamage = ToTicks(damage * 1.5);
                int strikeCount2 = (int)Math.Round(count * 1.2);

                for (int i = 0; i < strikeCount; i++)
                {
                    SpawnHolyStrike(strikeHealth, strikeCount2, strikeDamage);
                }

                Messages.Add(strikeCount == 2 ? LocalizedText.DoubleHolyStrikeMessage() : LocalizedText.HolyStrikeMessage());
                LogTimes.Add(0f);
            }
            // The faction rotates on waves 6, 11, 16 and so on. The list is reloaded when it is
            // empty or used up, and falls back to None if it is still empty. Waves 1–5 are None,
            // and all other waves keep the previous faction.
            if (wave >= 6 && (wave - 1) % 5 == 0)
            {
                if (Effects.Count == 0 || selectedIndex >= Effects.Count) LoadEnemyKinds();
                if (Effects.Count > 0 && selectedIndex < Effects.Count)
                {
                    Enemies.faction = Effects[selectedIndex];
                    selectedIndex++;
                }
                else
                {
                    Enemies.faction = global::Game.Affinity.None;
                }
            }
            else if (wave <= 5)
            {
                Enemies.faction = global::Game.Affinity.None;
            }

            // Payout starts at 0.8 and is divided by the renderer's RangeMultiplier with a floor
            // of 0.2. A gainD above 1 and an active slot 1 each divide it again, with a floor of
            // 0.15. A RangeMultiplier of 2 gives 0.4, and slot 1 then gives about 0.267.
            double payout = 0.8;
            if (WorldRenderer?.CurrentModifiers() != null)
            {
                if (HasNoScreen() || IsLoadingScreen())
                {
                    payout /= WorldRenderer.CurrentModifiers().RangeMultiplier();
                    payout = Math.Max(0.20, payout);
                }
            }
            if (IsWorldReady() && gainD > 1f)
                payout = Math.Max(0.15, payout / gainD);
            if (IsSlotActive(1))
                payout = Math.Max(0.15, payout / 1.5);
            Enemies.SetPayoutScale(payout);

            Texture2D bossTexture = pixelTexture2.GolemTexture();
            float bossHealthScale = 7f;
            float bossDamageScale = 5f;
            EvvaBex.Bosses.BossType bossType = EvvaBex.Bosses.BossType.Golem;

            // The boss is rolled every wave, even when no boss spawns. Rng.Next(0, 4) yields only
            // 0 to 3.
            int bossRoll = Rng.Next(0, 4);
            switch (bossRoll)
            {
                case 0:
                    bossTexture = pixelTexture2.GolemTexture();
                    bossHealthScale = 11f;
                    bossDamageScale = 1.7f;
                    bossType = EvvaBex.Bosses.BossType.Golem;
                    break;
                case 1:
                    bossTexture = pixelTexture2.CrystalTexture();
                    bossHealthScale = 10f;
                    bossDamageScale = 2.5f;
                    bossType = EvvaBex.Bosses.BossType.Crystal;
                    break;
                case 2:
                    bossTexture = pixelTexture2.StoneTexture();
                    bossHealthScale = 12f;
                    bossDamageScale = 1.25f;
                    bossType = EvvaBex.Bosses.BossType.Stone;
                    break;
                case 3:
                    bossTexture = pixelTexture2.TreeTexture();
                    bossHealthScale = 13f;
                    bossDamageScale = 1.5f;
                    bossType = EvvaBex.Bosses.BossType.Tree;
                    break;
                default:
                    bossTexture = pixelTexture2.GolemTexture();
                    bossType = EvvaBex.Bosses.BossType.Golem;
                    break;
            }

            // The Choice9 boss draws its quality from the first clamp((wave − 1) / 5, 1, 7)
            // qualities. Wave 12 can roll only Low or Medium, and wave 36 onward can reach
            // HighAlt. Its health is 50× and its damage 1×, from 200·0.25 and 4·0.25.
            if (IsWorldReady() && EmoteWheel == Selection.Choice9 && wave % 5 != 0 && !hasShield)
            {
                MinCombo = 1;
                ControlsLocked = true;
                int qualityRange = Math.Max(1, Math.Min(7, (wave - 1) / 5));
                BossAttacks.Quality quality;
                switch (Rng.Next(qualityRange))
                {
                    case 0: quality = BossAttacks.Quality.Low; break;
                    case 1: quality = BossAttacks.Quality.Medium; break;
                    case 2: quality = BossAttacks.Quality.LowAlt; break;
                    case 3: quality = BossAttacks.Quality.MediumAlt; break;
                    case 4: quality = BossAttacks.Quality.High; break;
                    case 5: quality = BossAttacks.Quality.Ultra; break;
                    default: quality = BossAttacks.Quality.HighAlt; break;
                }
                long specialHealth = ToTicks(health * 200.0 * 0.25);
                long specialDamage = ToTicks(damage * 4.0 * 0.25);
                long specialBonus = ToTicks(bonus * 2.0);
                Creature specialBoss = Enemies.SpawnBoss(bossTexture, 8, 128, 128, true, specialHealth, (int)Math.Round(count * 1.1), specialDamage, specialBonus);
                if (specialBoss != null)
                {
                    BossAttacks.Apply(specialBoss, wave, quality, true);
                }
                hasShield = true;
                Messages.Add(LocalizedText.SpecialBossPrefix() + BossAttacks.Describe(quality) + LocalizedText.SpecialBossSuffix());
                LogTimes.Add(0f);
            }
            // Three encampments sit 120° apart, 5.5 tiles from the map center, the first straight
            // above it. They have 8× health and 0.5× damage. hasShield stays unset, so a regular
            // wave boss can still follow.
            if (IsWorldReady() && EmoteWheel == Selection.Choice12 && wave % 5 != 0 && !hasShield)
            {
                MinCombo = 3;
                ControlsLocked = true;
                implosionTimer = 60f;
                Enemies.ResetWave();
                long campHealth = ToTicks(health * 8.0);
                long campDamage = ToTicks(damage * 0.50);
                float tileSize = tileMap.TileSize();
                Vector2 center = tileMap.Center();
                for (int i = 0; i < 3; i++)
                {
                    float angle = MathF.PI * 2f * i / 3f - MathF.PI * 0.5f;
                    Vector2 campPosition = center + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (5.5f * tileSize);
                    Enemies.SpawnEncampment(campPosition, campHealth, campDamage, 300);
                }
            }
            // Choice16 leaves the wave empty with a MinCombo of 0.
            if (IsWorldReady() && EmoteWheel == Selection.Choice16 && wave % 5 != 0)
            {
                MinCombo = 0;
                ControlsLocked = true;
                Enemies.ResetWave();
                Messages.Add(LocalizedText.NoBossMessage());
                LogTimes.Add(0f);
            }

            if (isTicketWave && !hasShield)
            {
                MinCombo = 1;
                ControlsLocked = true;

                // The mask defaults to 3, and the quality falls back to the wave's default. A
                // pending isReady upgrades one ticket boss to Ultra.
                int mask = camera.PickMask(wave) ?? 3;
                BossAttacks.Quality ticketQuality = camera.PickQuality(wave, mask) ?? BossAttacks.QualityForWave(wave);

                if (isReady)
                {
                    isReady = false;
                    ticketQuality = BossAttacks.Quality.Ultra;
                }

                bool isHighAlt = ticketQuality == BossAttacks.Quality.HighAlt;
                // Past wave 5, each further five waves add 0.5, so wave 10 gives 1.5 and wave 15
                // gives 2.0. HighAlt raises health another 1.5× and damage from 4× to 5×.
                double cycleScale = wave <= 5 ? 1.0 : 1.0 + 0.5 * ((wave - 5) / 5.0);

                long ticketHealth = ToTicks(health * 200.0 * cycleScale * (isHighAlt ? 1.5 : 1.0));
                long ticketDamage = ToTicks(damage * (isHighAlt ? 5.0 : 4.0));
                long ticketBonus = ToTicks(bonus * 2.0);
                Creature ticketBoss = Enemies.SpawnBoss(bossTexture, 8, 128, 128, true, ticketHealth, (int)Math.Round(count * 1.1), ticketDamage, ticketBonus);
                if (ticketBoss != null)
                {
                    BossAttacks.Apply(ticketBoss, wave, ticketQuality, false);
                }
                hasShield = true;
            }

            if (IsWorldReady())
            {
                bool forcedBossWave = isTicketWave || EmoteWheel == Selection.Choice9;
                IsRetreating = forcedBossWave;
                // Forced boss waves always charge. Other waves charge only when controls stayed
                // unlocked.
                IsCharging = forcedBossWave || !ControlsLocked;
                IsBlocking = false;
                float staminaBonus = 0f;
                if (IsCharging && !forcedBossWave)
                {
                    // One CooldownAvatar charge is spent per charging wave, for +30.
                    if (CooldownAvatar > 0)
                    {
                        staminaBonus += 30f;
                        CooldownAvatar--;
                    }
                    if (gainA > 1f)
                        staminaBonus += 30f;
                    else if (gainA < 1f)
                        staminaBonus -= 30f;
                    if (IsSlotActive(1))
                        staminaBonus += 30f;
                }
                float bossStamina = (Hero?.CountTrait(EvvaBex.ItemTrait.QuickCharge) ?? 0) > 0 ? 150f : 300f;
                // Forced boss waves get 300 stamina, or 150 with a QuickCharge trait. A charging
                // wave gets 90 plus its bonuses, at least 45: +30 from CooldownAvatar and −30 from
                // a low gainA give 90. Anything else gets 0.
                Stamina = forcedBossWave ? bossStamina : IsCharging ? Math.Max(45f, 90f + staminaBonus) : 0f;
                Stamina *= ProfileStore.TimerMultiplier();
                fieldOfView = Math.Max(1f, Stamina);
                // Ticket waves broadcast a fresh ModifierStack set to this wave's level.
                if (isTicketWave)
                {
                    global::Buffers.Director director = effects2;
                    if (director != null)
                    {
                        ModifierStack ticketModifiers = new ModifierStack();
                        ticketModifiers.Level(wave);
                        director.Broadcast(ticketModifiers, true);
                    }
                }
            }

            // The spreader gets stamina only while charging, not retreating, with controls
            // unlocked and no forced spawn point. Otherwise it gets 0.
            bool spreadActive = IsWorldReady() && IsCharging && !IsRetreating && !ControlsLocked && !Enemies.forcedSpawn.HasValue;
            global::Boss.SpreadSpawner.Begin(wave, spreadActive ? Stamina : 0f, Enemies.SpawnInterval());
            if (IsWorldReady())
            {
                global::Boss.TrialManager.AdvanceWave(wave, spreadActive, isTicketWave);
            }

            // && binds tighter than ||, so this covers every fifth wave below 60, every even wave
            // from 60, or any wave with the level-five bonus. Wave 65 qualifies only through the
            // bonus. The rolled type's scales apply, for example 12× health and 1.25× damage for
            // Stone.
            if (wave % 5 == 0 && wave < 60 || wave % 2 == 0 && wave >= 60 || HasBonusLevelFive())
            {
                if (!hasShield)
                {
                    long waveBossHealth = ToTicks((double)health * bossHealthScale);
                    long waveBossDamage = ToTicks((double)damage * bossDamageScale);
                    long waveBossBonus = ToTicks(bonus * 2.0);
                    Creature waveBoss = Enemies.SpawnBoss(bossTexture, 8, 128, 128, true, waveBossHealth, count, waveBossDamage, waveBossBonus);
                    if (waveBoss != null)
                    {
                        waveBoss.ApplyBossEffect(bossType);
                    }
                    hasShield = true;
                }
            }

            if (IsWorldReady() && isTicketWave)
            {
                // A wildcard profile sets IsGrounded, which the next block consumes.
                if (ProfileStore.Current()?.GrantsWildcard ?? false)
                {
                    IsGrounded = true;
                }
            }

            if (IsWorldReady() && IsGrounded)
            {
                IsGrounded = false;
                // The flag is cleared even when no strike spawns, and selecting mode suppresses
                // this extra strike.
                if (Hero != null && !Hero.IsDead() && !IsSelecting())
                {
                    long wildcardHealth = ToTicks(health * 64d);
                    SpawnHolyStrike(wildcardHealth, (int)Math.Round(count * 1.2), ToTicks(damage * 1.5));
                    Messages.Add(LocalizedText.WildcardBossMessage());
                    LogTimes.Add(0f);
                }
            }

            if (IsWorldReady() && SlideCount > 0)
            {
                // Pending bursts are all consumed at once and each spawns at the base wave stats.
                int burstCount = SlideCount;
                SlideCount = 0;
                for (int i = 0; i < burstCount; i++)
                    SpawnBurst(health, count, damage);
                Messages.Add(burstCount > 1 ? LocalizedText.BurstPrefix() + burstCount + LocalizedText.BurstSuffix() : LocalizedText.SingleBurstMessage());
                LogTimes.Add(0f);
            }
        }

        public void RemoveDeadUnits()
        {
            // Selects units whose Owner is 1, 2, 0 or -1, whatever their alive state. ToList takes
            // a snapshot, so the loop walks a list rather than the live dictionary view.
            List<GameContext> list = Instance().Cells.Values.Where((GameContext n) => n.Owner == 1 || n.Owner == 2 || n.Owner == 0 || n.Owner == -1).ToList();
            if (list.Count <= 0)
            {
                return;
            }

            foreach (GameContext item in list)
            {
                item.Remove(false, true);
            }
        }
    }
}
