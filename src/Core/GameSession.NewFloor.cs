/*
 * Prepares each new floor and runs a two-team building mode beside it. AdvanceTurn resets
 * per-floor state and picks at most one banner for the floor's event or room kind. It then
 * regenerates the grid, moves the player, derives enemy health, attack, speed and defense from the
 * level through stacked multipliers, and spawns pulses, guardians, bosses or an elite with those
 * numbers, so the stat block must run before every spawn branch. The later helpers map the team
 * codes -100 and -101 to sides 0 and 1. On the host, a one-second timer refills four fixed cells,
 * and HintedTiles, CostMap and FrontierCells record which cells wait on a respawn delay or are
 * closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Bosses;
using Effects2;
using Hud;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BossController = App.Rendering.BossController;

namespace Core
{
    public partial class GameSession : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Runs once per new floor. It reads pending flags set elsewhere (ColdPhase, FirePhase,
        /// IcePhase, RollPending, ImplosionPending, LootPending, PendingSpawns) and consumes most
        /// of them, so calling it twice for the same floor would use up those flags early.
        /// </summary>
        private void AdvanceTurn(int level)
        {
            SpawnTileByCode(level);
            // Messages and MessageTimes are parallel lists, and each message added in this file
            // gets a matching 0f start time so both lists stay the same length.
            if (IsTransitionActive() && ActiveDialog != null && ActiveDialog.IsHost)
            {
                Messages.Add($"{StringTable.hS()}{level}{StringTable.hs()}");
                MessageTimes.Add(0f);
            }
            // Cleared so this floor's boss-rush, boss-floor and elite branches below can each
            // claim the single special spawn.
            SpecialSpawned = false;
            PlaceHeroCandidate();
            DrawGoldBonus();
            ApplyInterest();
            // Every event shares one guard: an active layout, a level above 1, and a level that is
            // not a multiple of 5. Level 10 therefore never gets a shop, even with ColdPhase set.
            // A shop opens for the Shop room kind or a pending ColdPhase.
            IsShopOpen = HasActiveLayout() && level > 1 && level % 5 != 0 && (CurrentRoomKind == Setting.Shop || ColdPhase);
            if (IsShopOpen)
            {
                // The pending phase is consumed only when the shop actually opens. A ColdPhase set
                // before a boss floor carries over to the next eligible floor.
                ColdPhase = false;
            }
            // Tutorial depends only on the room kind and has no pending flag.
            IsTutorialActive = HasActiveLayout() && level > 1 && level % 5 != 0 && CurrentRoomKind == Setting.Tutorial;
            JumpHeight = 2.5f;
            // Drag follows the same pattern as the shop, with FirePhase as its pending flag.
            IsDragging = HasActiveLayout() && level > 1 && level % 5 != 0 && (CurrentRoomKind == Setting.Drag || FirePhase);
            if (IsDragging)
            {
                FirePhase = false;
            }
            // The locked event uses IcePhase as its pending flag. More than one of these four
            // flags can be true at once, for example Shop room kind plus a pending FirePhase.
            IsSelectionLocked = HasActiveLayout() && level > 1 && level % 5 != 0 && (CurrentRoomKind == Setting.Locked || IcePhase);
            if (IsSelectionLocked)
            {
                IcePhase = false;
            }
            bool hasRoomKind = CurrentRoomKind != Setting.None;
            // The inventory event may start only on a floor with no other event and no room kind
            // at all.
            bool anyEvent = (IsShopOpen || IsTutorialActive || IsDragging || IsSelectionLocked) | hasRoomKind;
            // RollPending forces the inventory event. Otherwise it has a 14% chance per eligible
            // floor, and a TurnLocked floor blocks it entirely.
            IsInventoryOpen = HasActiveLayout() && level > 1 && level % 5 != 0 && !TurnLocked && !anyEvent && (RollPending || random.NextDouble() < 0.14);
            if (IsInventoryOpen)
            {
                RollPending = false;
            }
            // TurnLocked is read above before being cleared, so it blocks the inventory roll for
            // exactly one floor.
            TurnLocked = false;
            // Title and subtitle are cleared first so a floor with no event and no listed room
            // kind shows no banner. BannerColor keeps its old value in that case.
            BannerTitle = null;
            BannerSubtitle = null;
            // The chain runs in priority order: shop, tutorial, inventory, drag, locked, then room
            // kinds. Only the first match sets the banner when several flags are true.
            if (IsShopOpen)
            {
                BannerTitle = StringTable.hT();
                BannerSubtitle = StringTable.ht();
                BannerColor = new Color(200, 120, 255);
            }
            else if (IsTutorialActive)
            {
                BannerTitle = StringTable.hU();
                BannerSubtitle = StringTable.hu();
                BannerColor = new Color(255, 150, 60);
            }
            else if (IsInventoryOpen)
            {
                BannerTitle = StringTable.hV();
                BannerSubtitle = StringTable.hv();
                BannerColor = new Color(255, 210, 70);
            }
            else if (IsDragging)
            {
                BannerTitle = StringTable.hW();
                BannerSubtitle = StringTable.hw();
                BannerColor = new Color(150, 130, 255);
            }
            else if (IsSelectionLocked)
            {
                BannerTitle = StringTable.hX();
                BannerSubtitle = StringTable.hx();
                BannerColor = new Color(120, 230, 200);
            }
            else if (CurrentRoomKind == Setting.BossRush)
            {
                BannerTitle = StringTable.hY();
                BannerSubtitle = StringTable.hy();
                BannerColor = new Color(255, 90, 70);
            }
            else if (CurrentRoomKind == Setting.Siege)
            {
                BannerTitle = StringTable.hZ();
                BannerSubtitle = StringTable.hz();
                BannerColor = new Color(120, 220, 120);
            }
            else if (CurrentRoomKind == Setting.Treasure)
            {
                BannerTitle = StringTable.IA();
                BannerSubtitle = StringTable.Ia();
                BannerColor = new Color(255, 225, 120);
            }
            else if (CurrentRoomKind == Setting.Forge)
            {
                BannerTitle = StringTable.IB();
                BannerSubtitle = StringTable.Ib();
                BannerColor = new Color(210, 120, 90);
            }
            else if (CurrentRoomKind == Setting.Crypt)
            {
                BannerTitle = StringTable.IC();
                BannerSubtitle = StringTable.Ic();
                BannerColor = new Color(160, 150, 160);
            }
            // Ages one building kind owned by the local player's group by one step per floor,
            // stopping at 100. A building at 99 reaches 100 and then stays there.
            if (HasActiveLayout())
            {
                foreach (Building building in BuildingsByCell.Values)
                {
                    if (building != null && building.HasHealth() && building.Kind == StringTable.ee() && building.Group == LocalPlayer.Level && building.Level2 < 100)
                    {
                        building.Level2++;
                    }
                }
            }
            if (HasActiveLayout())
            {
                // The grid is rebuilt from a fresh seed before towers are relocated, so relocation
                // checks against the new layout.
                Grid.Regenerate(random.Next());
                RelocateBlockedTowers();
            }
            // Everything in this block needs a living player, because positions, floating text and
            // stat application all read from the player.
            if (HasActiveLayout() && player != null && !player.IsDead2())
            {
                // Spawn point: tutorial floors use the grid's last position, inventory floors its
                // target, and all other floors the center.
                player.Relocate(IsTutorialActive ? Grid.GetLastPosition() : IsInventoryOpen ? Grid.GetTarget() : Grid.GetCenterPosition());
                player.ClearHold();
                player.ResetTransientState();
                BannerOverlay?.Close();
                MusicPlayer?.Close();
                EventBanner?.Close();
                CommandBar?.Close();
                // Open panels are closed and aim mode is turned on before the camera moves to the
                // new player position.
                SetAimMode(true);
                Camera2?.MoveTo(player.Position);
                // Announces the room kind in that room's accent color. An event announcement below
                // can appear on the same floor, since a room kind and an event are chosen
                // separately.
                if (CurrentRoomKind != Setting.None)
                {
                    Color roomColor = ShrinePanel.GetAccent(CurrentRoomKind);
                    FloatingTextManager.Show($"{StringTable.ID()}{level}", ShrinePanel.GetName(CurrentRoomKind).ToUpperInvariant(), player.Position + new Vector2(0f, -260f), roomColor, false, false, null, false, false, 2.4f, false, 0f);
                    GetParticleSystem()?.SpawnShockwaveRing(player.Position, 520f, roomColor, 0.7f, 14f);
                    GetParticleSystem()?.SpawnGlowingSpiralParticles(player.Position, 20, roomColor, 1.6f);
                }
                if (IsTutorialActive)
                {
                    FloatingTextManager.Show($"{StringTable.Id()}{level}", StringTable.IE(), player.Position + new Vector2(0f, -260f), new Color(255, 150, 60), false, false, null, false, false, 2.4f, false, 0f);
                    GetParticleSystem()?.SpawnShockwaveRing(player.Position, 520f, new Color(255, 150, 60), 0.7f, 14f);
                    Messages.Add(StringTable.Ie());
                    MessageTimes.Add(0f);
                }
                else if (IsInventoryOpen)
                {
                    FloatingTextManager.Show($"{StringTable.IF()}{level}", StringTable.If(), player.Position + new Vector2(0f, -260f), new Color(255, 210, 70), false, false, null, false, false, 2.4f, false, 0f);
                    GetParticleSystem()?.SpawnShockwaveRing(player.Position, 520f, new Color(255, 210, 70), 0.7f, 14f);
                    // This message embeds the literal number 10 rather than a value computed here.
                    Messages.Add($"{StringTable.IG()}{10}{StringTable.Bm()}");
                    MessageTimes.Add(0f);
                }
                else if (IsDragging)
                {
                    FloatingTextManager.Show($"{StringTable.Ig()}{level}", StringTable.IH(), player.Position + new Vector2(0f, -260f), new Color(150, 130, 255), false, false, null, false, false, 2.4f, false, 0f);
                    GetParticleSystem()?.SpawnShockwaveRing(player.Position, 520f, new Color(150, 130, 255), 0.7f, 14f);
                    Messages.Add(StringTable.Ih());
                    MessageTimes.Add(0f);
                }
                else if (IsSelectionLocked)
                {
                    FloatingTextManager.Show($"{StringTable.II()}{level}", StringTable.hX(), player.Position + new Vector2(0f, -260f), new Color(120, 230, 200), false, false, null, false, false, 2.4f, false, 0f);
                    GetParticleSystem()?.SpawnShockwaveRing(player.Position, 520f, new Color(120, 230, 200), 0.7f, 14f);
                    Messages.Add(StringTable.Ii());
                    MessageTimes.Add(0f);
                }
                // Buildings whose group equals the player's level take the player's stats again
                // after the relocation above.
                foreach (Building building in BuildingsByCell.Values)
                {
                    if (building != null && building.HasHealth() && building.Group == player.GetLevel())
                    {
                        building.ApplyStats(player);
                    }
                }
            }
            // Chain, shockwave and hint state from the previous floor is cleared, and deferred
            // grid work is flushed, before agents are told the wave started.
            if (HasActiveLayout())
            {
                ChainLightning.Reset();
                ShockwaveEffect.Clear();
                HintPanel?.Close();
                Grid?.FlushDeferred();
            }
            foreach (Hero agent in Agents)
            {
                agent.OnWaveStarted(level);
            }
            // Level 1 skips this pass.
            if (level != 1)
            {
                ClearDeadEnemies();
            }
            // Runs on every building in BuildingsByCell with no null check, unlike the earlier
            // loops.
            foreach (Building building in BuildingsByCell.Values)
            {
                building.ResolveRewards();
            }
            RefreshVisibility(level);
            ScaleNeighbors();

            // DifficultyScale compounds per step from 2 up to the effective level, capped at 180:
            // ×1.06 through step 10, ×1.09 through step 40, ×1.07 after that. For effectiveLevel
            // 12 this gives 1.06^9 × 1.09^2 ≈ 1.689 × 1.188 ≈ 2.007.
            DifficultyScale = 1f;
            // Each point of score adds 1% to health and attack. A score of 50 gives ×1.5.
            float scoreBonus = 1f + LocalPlayer.Score * 0.01f;
            // With a layout, floors count 1.3× faster. Level 10 gives 1 + round(9 × 1.3) = 1 +
            // round(11.7) = 13, and level 1 stays 1.
            int effectiveLevel = HasActiveLayout() ? 1 + (int)Math.Round((double)((level - 1) * 1.3f)) : level;
            for (int step = 2, lastStep = Math.Min(effectiveLevel, 180); step <= lastStep; step++)
            {
                if (step <= 10)
                {
                    DifficultyScale *= 1.06f;
                }
                else if (step <= 40)
                {
                    DifficultyScale *= 1.09f;
                }
                else
                {
                    DifficultyScale *= 1.07f;
                }
            }
            float lateFactor = 1f;
            int extraDefense = 0;
            // The late bonus starts only above 130, but excess is counted from 120, so it jumps in
            // at once. At effectiveLevel 131, excess is 11, baseBonus is 50 + 132 = 182, growth is
            // 1.04^11 ≈ 1.539, extraDefense is 280, and lateFactor is 1.03^11 ≈ 1.384.
            if (effectiveLevel > 130)
            {
                int excess = effectiveLevel - 120;
                float baseBonus = 50f + excess * 12f;
                float growth = (float)Math.Pow(1.04f, excess);
                extraDefense = (int)(baseBonus * growth);
                lateFactor = (float)Math.Pow(1.03f, excess);
            }
            // Base health grows by 10 per effective level up to 120. Effective level 13 gives 140,
            // or 190 with the layout's flat +50.
            int baseHealth = 10 + Math.Min(effectiveLevel, 120) * 10;
            if (HasActiveLayout())
            {
                baseHealth += 50;
            }
            // Effective level 13 gives base attack 14 and speed 430 + 12 × 4 = 478.
            int baseAttack = 1 + effectiveLevel;
            int speed = 430 + (effectiveLevel - 1) * 4;
            // This default is overwritten when a layout is active. There the limit is min(50, 12 +
            // 3 × level): level 5 gets 27 and level 13 onward gets 50.
            ActionLimit = level >= 4 ? 50 : 60;
            if (HasActiveLayout())
            {
                // ImplosionPending is consumed once and sets the living player's elapsed ticks to
                // 10% of its spawn ticks, never below 1.
                if (ImplosionPending)
                {
                    ImplosionPending = false;
                    Caster target = player;
                    if (target != null && !target.IsDead2())
                    {
                        target.SetElapsedTicks(Math.Max(1L, (long)(target.GetSpawnTicks() * 0.1)));
                        GetParticleSystem()?.SpawnImplosion(target.Position, 300f, 24, new Color(120, 30, 40));
                        FloatingTextManager.Show(StringTable.IJ(), StringTable.CB(), target.Position + new Vector2(0f, -180f), new Color(255, 110, 110), false, false, null, false, false, 1.4f, false, 0f);
                        Messages.Add(StringTable.Ij());
                        MessageTimes.Add(0f);
                    }
                }
                // This method reads ImplodeQueued but does not reset it, so the halving to spawn
                // ticks / 2 (at least 1) repeats every floor while the flag stays set.
                if (ImplodeQueued)
                {
                    Caster target = player;
                    if (target != null && !target.IsDead2())
                    {
                        target.SetElapsedTicks(Math.Max(1L, target.GetSpawnTicks() / 2L));
                        Messages.Add(StringTable.IK());
                        MessageTimes.Add(0f);
                    }
                }
                ActionLimit = Math.Min(50, 12 + level * 3);
            }
            ActionTaken = false;
            SpawnCooldown = 0f;
            // A null Difficulty leaves both scales at 1.
            float healthScale = Difficulty?.Spacing ?? 1f;
            float attackScale = Difficulty?.Opacity ?? 1f;
            // Health uses the speed multiplier but not lateFactor. Attack uses lateFactor instead.
            double health = (double)baseHealth * (double)DifficultyScale * scoreBonus * healthScale * GetSpeedMultiplier();
            double attack = (double)baseAttack * (double)DifficultyScale * scoreBonus * attackScale * lateFactor;
            if (HasActiveLayout())
            {
                // Layout-only growth uses the real level rather than the effective one:
                // 1.04^(level − 1), so level 11 multiplies health and attack by about 1.48.
                double floorGrowth = Math.Pow(1.04f, level - 1);
                health *= floorGrowth;
                attack *= floorGrowth;
                health *= HpMultiplier * DamageMultiplier;
                attack *= AttackMultiplier2 * 1.55f;
                // The product is capped at int.MaxValue in double arithmetic before the cast, so a
                // large multiplier cannot overflow speed.
                speed = (int)Math.Min((double)speed * (double)DropChance, int.MaxValue);
                health *= BiomeData.MoveSpeed;
                attack *= BiomeData.Density;
                speed = (int)Math.Min((double)speed * (double)BiomeData.Resistance, int.MaxValue);
                health *= GetRageMultiplier();
                attack *= GetRageMultiplier();
            }
            long enemyHealth = ToTicks(health);
            long enemyAttack = ToTicks(attack);
            // Sprite files for this level are queued before any enemy or boss is spawned.
            SpriteCache.QueueSpriteFiles(SpriteCache.SpriteSetForLevel(level));
            // Boss floors exist only with an active layout. Without one, the multiples of 5 fall
            // to the elite branch further down.
            bool bossFloor = HasActiveLayout() && level % 5 == 0;
            bool extraShots = false;
            // A modifier stack is rolled for ordinary floors and scales the stats computed above:
            // health by the damage multiplier, attack by the range multiplier, speed by the speed
            // multiplier.
            if (Encounter2 != null && (IsNoDialog() || IsTransitionActive()) && !bossFloor)
            {
                ModifierStack stack = Encounter2.RollForLevel(level);
                extraShots = stack.TotalExtraShots > 0;
                double scaledHealth = (double)enemyHealth * (double)stack.TotalDamageMultiplier;
                double scaledAttack = (double)enemyAttack * (double)stack.TotalRangeMultiplier;
                double scaledSpeed = (double)speed * (double)stack.TotalSpeedMultiplier;
                enemyHealth = ToTicks(scaledHealth);
                enemyAttack = ToTicks(scaledAttack);
                // The inner Min clamps the double before the long cast, so a huge speed multiplier
                // becomes int.MaxValue instead of overflowing.
                speed = (int)Math.Min((long)Math.Min(scaledSpeed, int.MaxValue), int.MaxValue);
                extraDefense = Math.Max(0, extraDefense + stack.TotalExtraPierce);
                ActiveLevel.SetChainCount(stack.TotalExtraChains);
                ActiveLevel.SetCooldown(stack.TotalCooldown);
                ActiveLevel.SetHoming(stack.HasHoming);
                ActiveLevel.SetLifetime(stack.TotalLifetime);
                ActiveLevel.SetExplosive(stack.HasExplosive);
                Hud2?.Open(stack, false);
                // Extra shots are added before the host sends the roster, so clients receive the
                // final ActionLimit.
                ActionLimit += stack.TotalExtraShots;
                if (IsTransitionActive() && ActiveDialog != null && ActiveDialog.IsHost)
                {
                    ActiveDialog.SendHeroRoster(level, stack, ActionLimit);
                }
            }
            else
            {
                // With no stack rolled, the chain, cooldown, homing, lifetime and explosive
                // settings return to neutral so the last floor's modifiers do not carry over.
                ActiveLevel.SetChainCount(0);
                ActiveLevel.SetCooldown(0f);
                ActiveLevel.SetHoming(false);
                ActiveLevel.SetLifetime(0L);
                ActiveLevel.SetExplosive(false);
            }
            // Clamped to zero so negative multipliers or pierce values cannot reach SetStats.
            enemyHealth = Math.Max(0L, enemyHealth);
            enemyAttack = Math.Max(0L, enemyAttack);
            extraDefense = Math.Max(0, extraDefense);
            ActiveLevel.SetStats(enemyHealth, speed, enemyAttack, (long)extraDefense);
            // Tutorial and inventory floors override the spawn value with the grid's velocity.
            // Other floors clear it.
            ActiveLevel.spawnOverride = IsTutorialActive || IsInventoryOpen ? Grid.GetVelocity() : (Vector2?)null;
            // Reward is half the enemy attack with integer division, at least 1. An attack of 7
            // gives 3, and an attack of 0 or 1 gives 1.
            Reward = Math.Max(1L, enemyAttack / 2L);
            // An inventory floor needs a living guard building. If none exists and placement
            // fails, the event is switched off for the rest of this method.
            if (IsInventoryOpen)
            {
                if (GuardEnemy == null || !GuardEnemy.HasHealth())
                {
                    ClearPendingTower();
                    TryPlaceEntity(Grid.GetCell(), StringTable.eT(), LocalPlayer.Level, false, out Building guard, true);
                    if (guard != null)
                    {
                        guard.IsCollidable = true;
                        guard.CustomLabel = StringTable.Ik();
                        GuardEnemy = guard;
                    }
                }
                if (GuardEnemy == null)
                {
                    IsInventoryOpen = false;
                }
            }
            Modifiers biome = BiomeData.CurrentBiome;
            bool hazardousBiome = biome != null && (biome.BurnsTiles || biome.Radius > 1f);
            // The static bonus pool equals enemy attack (at least 1) when shielded or in a biome
            // that burns tiles or has a radius above 1. Otherwise it is zero.
            BossController.bonusHealthPool = IsShielded() | hazardousBiome ? Math.Max(1L, enemyAttack) : 0L;
            SpawnRate = 3f;
            SpawnLane = random.Next(3);
            // Random waves run every third floor, or when forced or flag 4 is set. The count is
            // drawn from [1, max(2, ActionLimit/2)), so ActionLimit 27 gives 1 to 12. Swarm rooms
            // run two waves.
            if (HasActiveLayout() && level > 0 && (level % 3 == 0 || ForceSpecial || IsFlagUnlocked(4)))
            {
                int waves = CurrentRoomKind == Setting.Swarm ? 2 : 1;
                ActiveLevel.StartWave(random.Next(1, Math.Max(2, ActionLimit / 2)), waves);
            }
            else
            {
                ActiveLevel.StopWave();
            }
            // Shop pulses scale from the player's spawn ticks, so the shop is dropped when there
            // is no living player.
            if (IsShopOpen && (player == null || player.IsDead2()))
            {
                IsShopOpen = false;
            }
            // A shop floor replaces the wave with one pulse, or two when the stack granted extra
            // shots. Each pulse has 160× the player's spawn ticks as health, 1.5× enemy attack,
            // and speed rounded from 1.2×, so 478 becomes 574.
            if (IsShopOpen)
            {
                int pulses = extraShots ? 2 : 1;
                ActionLimit = pulses;
                ActionTaken = true;
                ActiveLevel.StopWave();
                long pulseHealth = ToTicks(player.GetSpawnTicks() * 160d);
                long pulseAttack = ToTicks(enemyAttack * 1.5);
                int pulseSpeed = (int)Math.Round(speed * 1.2);
                for (int i = 0; i < pulses; i++)
                {
                    SpawnPulse(pulseHealth, pulseSpeed, pulseAttack);
                }
                Messages.Add(pulses == 2 ? StringTable.Il() : StringTable.IL());
                MessageTimes.Add(0f);
            }
            // Levels 6, 11, 16 and so on take the next element from Particles and reload the list
            // when it runs out. Levels 1 to 5 use A, and all other levels keep the element already
            // set.
            if (level >= 6 && (level - 1) % 5 == 0)
            {
                if (Particles.Count == 0 || RoomIndex >= Particles.Count)
                {
                    LoadEnemyOrder();
                }
                if (Particles.Count > 0 && RoomIndex < Particles.Count)
                {
                    ActiveLevel.element = Particles[RoomIndex];
                    RoomIndex++;
                }
                else
                {
                    ActiveLevel.element = LoreKey.A;
                }
            }
            else if (level <= 5)
            {
                ActiveLevel.element = LoreKey.A;
            }
            // Base spawn interval 0.8 s. A stack scale of 2 halves it to 0.4 (floor 0.2).
            // EnemyScale above 1 divides it again (floor 0.15), and flag 1 divides by 1.5 more, so
            // 0.4 becomes about 0.267.
            double spawnInterval = 0.8;
            if (Encounter2?.CurrentStack != null && (IsNoDialog() || IsTransitionActive()))
            {
                spawnInterval /= Encounter2.CurrentStack.TotalScaleMultiplier;
                spawnInterval = Math.Max(0.2, spawnInterval);
            }
            if (HasActiveLayout() && EnemyScale > 1f)
            {
                spawnInterval = Math.Max(0.15, spawnInterval / EnemyScale);
            }
            if (IsFlagUnlocked(1))
            {
                spawnInterval = Math.Max(0.15, spawnInterval / 1.5);
            }
            ActiveLevel.SetSpawnInterval(spawnInterval);

            Texture2D bossTexture = textures.GetTexture59();
            float healthFactor = 7f;
            float attackFactor = 5f;
            BossType bossType = BossType.Golem;
            // One of four boss looks is picked at random on every floor. Its health and attack
            // factors are used only by the elite spawn below. Boss-rush and boss-floor bosses
            // share the texture but compute their own stats.
            switch (random.Next(0, 4))
            {
                case 0:
                    bossTexture = textures.GetTexture59();
                    healthFactor = 11f;
                    attackFactor = 1.7f;
                    bossType = BossType.Golem;
                    break;
                case 1:
                    bossTexture = textures.GetSprite21();
                    healthFactor = 10f;
                    attackFactor = 2.5f;
                    bossType = BossType.Crystal;
                    break;
                case 2:
                    bossTexture = textures.GetSprite22();
                    healthFactor = 12f;
                    attackFactor = 1.25f;
                    bossType = BossType.Stone;
                    break;
                case 3:
                    bossTexture = textures.GetSprite23();
                    healthFactor = 13f;
                    attackFactor = 1.5f;
                    bossType = BossType.Tree;
                    break;
                default:
                    bossTexture = textures.GetTexture59();
                    bossType = BossType.Golem;
                    break;
            }
            // Boss-rush floors widen the pool with depth: tierCount = clamp((level − 1)/5, 1, 6).
            // Level 3 allows only Standard, level 17 adds Glacial and Ember, and level 31 onward
            // can roll Ultimate.
            if (HasActiveLayout() && CurrentRoomKind == Setting.BossRush && level % 5 != 0 && !SpecialSpawned)
            {
                ActionLimit = 1;
                ActionTaken = true;
                int tierCount = Math.Max(1, Math.Min(6, (level - 1) / 5));
                BossController.BossKind kind;
                switch (random.Next(tierCount))
                {
                    case 0:
                        kind = BossController.BossKind.Standard;
                        break;
                    case 1:
                        kind = BossController.BossKind.Glacial;
                        break;
                    case 2:
                        kind = BossController.BossKind.Ember;
                        break;
                    case 3:
                        kind = BossController.BossKind.Verdant;
                        break;
                    case 4:
                        kind = BossController.BossKind.Radiant;
                        break;
                    default:
                        kind = BossController.BossKind.Ultimate;
                        break;
                }
                // Boss-rush bosses get 200 × 0.25 = 50× enemy health, 1× enemy attack, twice the
                // extra defense, and 1.1× speed.
                long bossHealth = ToTicks(enemyHealth * 200d * 0.25);
                long bossAttack = ToTicks(enemyAttack * 4d * 0.25);
                long bossDefense = ToTicks(extraDefense * 2d);
                Effects2.Enemy boss = ActiveLevel.SpawnBoss(bossTexture, 8, 128, 128, true, bossHealth, (int)Math.Round(speed * 1.1), bossAttack, bossDefense);
                if (boss != null)
                {
                    BossController.StartBoss(boss, level, kind, true);
                }
                SpecialSpawned = true;
                Messages.Add(StringTable.IM() + BossController.GetBossTitle(kind) + StringTable.Im());
                MessageTimes.Add(0f);
            }
            // A siege places three guardian clouds 120° apart on a ring of 5.5 tiles around the
            // grid origin, starting at −90°, then 30° and 150°. Each has 8× health and half
            // attack, and the floor gets a 60 s timer. It does not set SpecialSpawned, so an elite
            // can still appear on the same floor.
            if (HasActiveLayout() && CurrentRoomKind == Setting.Siege && level % 5 != 0 && !SpecialSpawned)
            {
                ActionLimit = 3;
                ActionTaken = true;
                CooldownTimer = 60f;
                ActiveLevel.StopWave();
                long guardianHealth = ToTicks(enemyHealth * 8d);
                long guardianAttack = ToTicks(enemyAttack * 0.5);
                float tileSize = Grid.GetTileSize();
                Vector2 origin = Grid.GetOrigin();
                for (int i = 0; i < 3; i++)
                {
                    float angle = MathHelper.TwoPi * i / 3f - MathHelper.PiOver2;
                    Vector2 spot = origin + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * (5.5f * tileSize);
                    ActiveLevel.QueuePoisonCloud(spot, guardianHealth, guardianAttack, 300);
                }
            }
            // Rest floors allow no actions and stop the wave.
            if (HasActiveLayout() && CurrentRoomKind == Setting.Rest && level % 5 != 0)
            {
                ActionLimit = 0;
                ActionTaken = true;
                ActiveLevel.StopWave();
                Messages.Add(StringTable.IN());
                MessageTimes.Add(0f);
            }
            // Boss floors use a planned boss kind for the checkpoint (3 when none is given) or
            // fall back to PickBossKind.
            if (bossFloor && !SpecialSpawned)
            {
                ActionLimit = 1;
                ActionTaken = true;
                int checkpoint = Lighting.GetCheckpoint(level).GetValueOrDefault(3);
                BossController.BossKind? plannedKind = Lighting.FindReward(level, checkpoint);
                BossController.BossKind kind = plannedKind ?? BossController.PickBossKind(level);
                bool ultimate = kind == BossController.BossKind.Ultimate;
                // Health scale grows by 0.5 per five floors past 5: level 5 gives 1, level 10
                // gives 1.5, level 20 gives 2.5. Ultimate bosses take a further 1.5× health and 5×
                // attack instead of 4×.
                double floorScale = level <= 5 ? 1d : 1d + 0.5 * ((level - 5) / 5d);
                long bossHealth = ToTicks(enemyHealth * 200d * floorScale * (ultimate ? 1.5 : 1d));
                long bossAttack = ToTicks(enemyAttack * (ultimate ? 5d : 4d));
                long bossDefense = ToTicks(extraDefense * 2d);
                Effects2.Enemy boss = ActiveLevel.SpawnBoss(bossTexture, 8, 128, 128, true, bossHealth, (int)Math.Round(speed * 1.1), bossAttack, bossDefense);
                if (boss != null)
                {
                    BossController.StartBoss(boss, level, kind, false);
                }
                SpecialSpawned = true;
            }
            if (HasActiveLayout())
            {
                // Damage is allowed on boss encounters, or when no branch above marked an action
                // as taken (shop, boss rush, siege, rest and boss floor all do).
                bool bossEncounter = bossFloor || CurrentRoomKind == Setting.BossRush;
                IsBossTurn = bossEncounter;
                CanDamage = bossEncounter || !ActionTaken;
                Invulnerable = false;
                float shieldBonus = 0f;
                // Bonuses apply only on ordinary damage floors, and ShieldTurns ticks down only
                // there. One shield turn plus HudScale above 1 gives 90 + 60 = 150, while HudScale
                // below 1 alone gives 60.
                if (CanDamage && !bossEncounter)
                {
                    if (ShieldTurns > 0)
                    {
                        shieldBonus += 30f;
                        ShieldTurns--;
                    }
                    if (HudScale > 1f)
                    {
                        shieldBonus += 30f;
                    }
                    else if (HudScale < 1f)
                    {
                        shieldBonus -= 30f;
                    }
                    if (IsFlagUnlocked(1))
                    {
                        shieldBonus += 30f;
                    }
                }
                // Boss encounters use 300, or 150 if the player carries any Crownbane trait.
                // Floors where damage is not allowed get 0 before the biome factor.
                float bossShield = (player?.CountTrait(ItemTrait.Crownbane) ?? 0) > 0 ? 150f : 300f;
                ShieldStrength = bossEncounter ? bossShield : CanDamage ? Math.Max(45f, 90f + shieldBonus) : 0f;
                ShieldStrength *= BiomeData.Damage;
                // FieldOfView follows ShieldStrength but never drops below 1, even when the
                // strength is 0.
                FieldOfView = Math.Max(1f, ShieldStrength);
                if (bossFloor && Hud2 != null)
                {
                    ModifierStack bossStack = new ModifierStack();
                    bossStack.Rank = level;
                    Hud2.Open(bossStack, true);
                }
            }
            // The elite appears every fifth floor below 60, every even floor from 60, or with
            // fortified defense, but only if no boss claimed SpecialSpawned. With a layout, boss
            // floors already did, so this mainly covers other cases. A Stone elite gets 12× health
            // and 1.25× attack.
            if (level % 5 == 0 && level < 60 || level % 2 == 0 && level >= 60 || HasFortifiedDefense())
            {
                if (!SpecialSpawned)
                {
                    long eliteHealth = ToTicks((double)enemyHealth * (double)healthFactor);
                    long eliteAttack = ToTicks((double)enemyAttack * (double)attackFactor);
                    long eliteDefense = ToTicks(extraDefense * 2d);
                    Effects2.Enemy elite = ActiveLevel.SpawnBoss(bossTexture, 8, 128, 128, true, eliteHealth, speed, eliteAttack, eliteDefense);
                    if (elite != null)
                    {
                        elite.InitializeBoss(bossType);
                    }
                    SpecialSpawned = true;
                }
            }
            // Boss floors in a timed biome queue a loot pulse, which the next block spawns right
            // away.
            if (HasActiveLayout() & bossFloor)
            {
                if (BiomeData.CurrentBiome?.IsTimed ?? false)
                {
                    LootPending = true;
                }
            }
            // LootPending is cleared even when no pulse can spawn. The pulse is skipped on shop
            // floors, which already spawned their own.
            if (HasActiveLayout() && LootPending)
            {
                LootPending = false;
                if (player != null && !player.IsDead2() && !IsShopOpen)
                {
                    long pulseHealth = ToTicks(player.GetSpawnTicks() * 160d);
                    SpawnPulse(pulseHealth, (int)Math.Round(speed * 1.2), ToTicks(enemyAttack * 1.5));
                    Messages.Add(StringTable.In());
                    MessageTimes.Add(0f);
                }
            }
            // Queued shockwaves are consumed in full and spawned with this floor's final enemy
            // stats, so queued spawns scale to the floor they appear on.
            if (HasActiveLayout() && PendingSpawns > 0)
            {
                int count = PendingSpawns;
                PendingSpawns = 0;
                for (int i = 0; i < count; i++)
                {
                    SpawnShockwave(enemyHealth, speed, enemyAttack);
                }
                Messages.Add(count <= 1 ? StringTable.IO() : $"{StringTable.Io()}{count}{StringTable.IP()}");
                MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Collects buildings matching the cached predicate into a list first, so BuildingsByCell
        /// is not being enumerated while each building's action runs. The delegate is created once
        /// and reused from DelegateCache.
        /// </summary>
        public void ClearDeadEnemies()
        {
            List<Building> stale = GetInstance().BuildingsByCell.Values
                .Where(DelegateCache.matchActorOther ?? (DelegateCache.matchActorOther = DelegateCache.Instance.IsLivingTower))
                .ToList();
            foreach (Building building in stale)
            {
                building.TryRunAction(false, true);
            }
        }

        internal bool HasPlayerAgents()
        {
            // True only when a grid exists, is marked, and has at least one zone.
            return Grid != null && Grid.IsMarked() && Grid.GetZones().Count > 0;
        }

        internal bool CanSpawnEnemies()
        {
            // Gate for all team-mode helpers below: a dialog must exist, no transition may be
            // active, and the grid's dirty flag must be set.
            return ActiveDialog != null && !IsTransitionActive() && Grid != null && Grid.GetIsDirty();
        }

        internal static bool IsSpecialRoom(int team)
        {
            // -100 and -101 are the two team codes used by the timed spawns.
            return team == -100 || team == -101;
        }

        /// <summary>
        /// Maps a team code to side 0 or 1: -100 gives 0 and -101 gives 1. Other non-negative codes
        /// use StockById first and otherwise parity, so 3 gives 0 and 4 gives 1. Any other negative
        /// code gives -1.
        /// </summary>
        internal static int ToTileIndex(int team)
        {
            if (team == -100)
            {
                return 0;
            }
            if (team == -101)
            {
                return 1;
            }
            if (team >= 0)
            {
                GameSession session = GetInstance();
                if (session != null && session.StockById.TryGetValue(team, out int index))
                {
                    return index;
                }
                return team % 2 == 1 ? 0 : 1;
            }
            return -1;
        }

        /// <summary>
        /// Maps a side back to a team code: 0 gives -100 and any other value gives -101.
        /// </summary>
        internal static int FlipSide(int side)
        {
            if (side != 0)
            {
                return -101;
            }
            return -100;
        }

        /// <summary>
        /// Side 0 gets one label and every other side the other.
        /// </summary>
        internal static string GetTeamLabel(int side)
        {
            if (side != 0)
            {
                return StringTable.Ip();
            }
            return StringTable.IQ();
        }

        internal int GetPlayerTeam()
        {
            // Without a local player this becomes ToTileIndex(-1), which is -1.
            return ToTileIndex(LocalPlayer?.Level ?? -1);
        }

        /// <summary>
        /// Negative teams, including -100 and -101, are never walkable. Otherwise side 0 is blocked
        /// inside the camera bounds and side 1 inside the safe area.
        /// </summary>
        internal bool IsWalkable(Point cell, int team)
        {
            if (!CanSpawnEnemies())
            {
                return false;
            }
            if (team < 0)
            {
                return false;
            }
            return !(ToTileIndex(team) == 0 ? Grid.GetCameraBounds() : Grid.GetSafeArea()).Contains(cell);
        }

        /// <summary>
        /// Side 0 looks at the sample origin and any other side at the sample end. A building
        /// counts only if it is alive, of kind fC, and owned by FlipSide(side).
        /// </summary>
        internal Building FindTargetAt(int side)
        {
            if (!CanSpawnEnemies())
            {
                return null;
            }
            Point cell = side == 0 ? Grid.GetSampleOrigin() : Grid.GetSampleEnd();
            if (!BuildingsByCell.TryGetValue(cell, out Building building) || building == null || !building.HasHealth())
            {
                return null;
            }
            if (building.Kind != StringTable.fC() || building.Group != FlipSide(side))
            {
                return null;
            }
            return building;
        }

        /// <summary>
        /// Host-only refill tick. WaveTimer is reset to exactly 1 s, so any overshoot from a long
        /// frame is dropped rather than carried forward.
        /// </summary>
        private void TickWaveTimers(GameTime gameTime)
        {
            if (!CanSpawnEnemies())
            {
                return;
            }
            if (ActiveDialog == null || !ActiveDialog.IsHost)
            {
                return;
            }
            WaveTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (WaveTimer > 0f)
            {
                return;
            }
            WaveTimer = 1f;
            // The spawn level rises by one every two minutes of elapsed time minus FadeTimer. Five
            // minutes gives 1 + 2 = 3, and it stays 1 until a start time exists.
            double minutes = HasStartTime ? Math.Max(0d, (GetElapsedTime().TotalSeconds - FadeTimer) / 60d) : 0d;
            int spawnLevel = 1 + (int)(minutes / 2d);
            // Each tick tries both building kinds for both teams at four fixed grid cells.
            TrySpawnAt(Grid.GetSampleOrigin(), StringTable.fC(), -100, spawnLevel);
            TrySpawnAt(Grid.GetStepSize(), StringTable.fb(), -100, spawnLevel);
            TrySpawnAt(Grid.GetSampleEnd(), StringTable.fC(), -101, spawnLevel);
            TrySpawnAt(Grid.GetGridOffset(), StringTable.fb(), -101, spawnLevel);
        }

        /// <summary>
        /// An occupied cell is never replaced. A matching living building is only re-marked and
        /// raised to the new level, and any other occupant leaves the cell alone.
        /// </summary>
        private void TrySpawnAt(Point cell, string kind, int team, int level)
        {
            if (BuildingsByCell.TryGetValue(cell, out Building existing) && existing != null)
            {
                if (existing.HasHealth() && existing.Kind == kind && existing.Group == team)
                {
                    HintedTiles.Add(cell);
                    RemoveTimedMarker(cell);
                    SetLevel(existing, level);
                }
                return;
            }
            // An fb cell recorded in FrontierCells is closed for good, and nothing here removes it
            // from that set.
            if (kind == StringTable.fb() && FrontierCells.Contains(cell))
            {
                return;
            }
            // A cell that held a building before but has no ready time gets its delay or frontier
            // entry now and is retried on a later tick.
            if (HintedTiles.Contains(cell) && !CostMap.ContainsKey(cell))
            {
                QueueHint(cell, kind, GetTeamLabel(ToTileIndex(team)));
                return;
            }
            // While a ready time exists and has not passed, placement waits.
            if (CostMap.TryGetValue(cell, out double readyAt))
            {
                if (GetElapsedTime().TotalSeconds < readyAt)
                {
                    return;
                }
            }
            // Only a successful placement marks the cell and sets the new building's level.
            if (TryPlaceEntity(cell, kind, team, true, out Building placed, false))
            {
                HintedTiles.Add(cell);
                RemoveTimedMarker(cell);
                SetLevel(placed, level);
            }
        }

        /// <summary>
        /// Requires team mode, and a host when a dialog exists, which CanSpawnEnemies already
        /// demands. Only fb and fC buildings of the two special teams queue a hint.
        /// </summary>
        private void ApplyEffect(Building building, Point cell)
        {
            if (!CanSpawnEnemies() || building == null)
            {
                return;
            }
            if (building.Kind != StringTable.fb() && building.Kind != StringTable.fC())
            {
                return;
            }
            if (!IsSpecialRoom(building.Group))
            {
                return;
            }
            if (ActiveDialog != null && !ActiveDialog.IsHost)
            {
                return;
            }
            QueueHint(cell, building.Kind, GetTeamLabel(ToTileIndex(building.Group)));
        }

        private void QueueHint(Point cell, string kind, string teamLabel)
        {
            // fb cells join FrontierCells once. A second hint for the same cell returns without a
            // message.
            if (kind == StringTable.fb())
            {
                if (!FrontierCells.Add(cell))
                {
                    return;
                }
                Messages.Add(StringTable.Iq() + teamLabel + StringTable.IR());
                MessageTimes.Add(0f);
                return;
            }
            // Other kinds wait 60 s from now before TrySpawnAt may place again, and the same 60 is
            // sent to peers and shown in the message.
            CostMap[cell] = GetElapsedTime().TotalSeconds + 60d;
            ActiveDialog?.SendObjectSetScale(cell, 60f);
            Messages.Add($"{StringTable.Iq()}{teamLabel}{StringTable.Ir()}{60}{StringTable.IS()}");
            MessageTimes.Add(0f);
        }
    }
}
