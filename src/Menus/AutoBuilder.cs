/*
 * Runs computer-controlled building teams on the session grid. SpawnInitialSlots turns each
 * decor-bound tile into a slot with one of four negative team ids and places starter buildings
 * there. Update must follow it. Each frame, Update gives every enabled slot income, periodically
 * places new buildings near the slot, and spends the surplus on upgrades. The strategy comes from
 * weighted entries in a WaveSettings object, which is built from the difficulty profile and
 * tightened, then cached, when a progression level is set. Two shared maps link the world to the
 * slots: _tileRoster maps each origin tile to its slot, and _userTiles maps each building index
 * back to a slot origin. When a slot's headquarters is released the slot is disabled. The last
 * slot left gets a one-time bonus, and losing every slot ends the run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using DifficultyProfiles;
using EvvaBex;
using EvvaBex.Interfaces;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Microsoft.Xna.Framework;

namespace Menus
{
    /// <summary>
    /// Holds all per-slot state in ActorState records keyed by origin tile. The balance a slot
    /// spends is kept in ActorState.Delay: income is added to it and every build or upgrade cost is
    /// subtracted from it.
    /// </summary>
    internal sealed class AutoBuilder
    {
        /// <summary>
        /// Auto teams use ids counting down from this base, one per AutoTeamCount. With four teams
        /// the ids are -500, -501, -502 and -503, and IsAutoTeam accepts exactly that range.
        /// </summary>
        public const int SpecialIdBase = -500;
        private const int AutoTeamCount = 4;
        private const int ProgressionPowerStep = 2;
        /// <summary>
        /// Upgrade steps from ShouldTryCrit are only offered while the building's Speed() value is
        /// below this cap.
        /// </summary>
        private const float CritChanceCap = 0.45f;
        /// <summary>
        /// Each tier change grows an auto-team core building's health by this factor minus one;
        /// 1.15 adds 15 percent.
        /// </summary>
        private const float CoreHealthGrowth = 1.15f;
        private const float SupportPowerPerWave = 1.35f;
        private const int HeroDispatchMinWave = 5;
        private const int LegendaryCorePowerBonus = 10;
        private const int LegendarySupportPowerBonus = 10;
        private const int MaxBuildingsPerSlot = 40;
        /// <summary>
        /// Seconds between the throttled recounts in Update. The same value seeds
        /// _aggressionUpdateTimer, so the first Update already recounts.
        /// </summary>
        private const float RecountInterval = 0.5f;
        /// <summary>
        /// Flat bonuses applied by ApplyLastStandBonus. They are also printed in the last-stand
        /// message, so the message and the effect stay in step.
        /// </summary>
        private const long LastStandAttackBonus = 50L;
        private const long LastStandHealthBonus = 10000L;

        /// <summary>
        /// Indexed by the clamped progression level. SetUpgradeLevel keeps that level in 0..5, so
        /// every index it uses is inside these six entries.
        /// </summary>
        private static readonly string[] _endgameTemperingTaunts = new[]
        {
            StringTable.ProgressionRank0(),
            StringTable.ProgressionRank1(),
            StringTable.ProgressionRank2(),
            StringTable.ProgressionRank3(),
            StringTable.ProgressionRank4(),
            StringTable.ProgressionRank5()
        };

        private readonly GameSession _world;
        private readonly Random _random;
        /// <summary>
        /// Read on every cost and strategy decision. It is replaced only by SetDifficulty and
        /// starts as the normal profile.
        /// </summary>
        private LevelProviderBase _activeDifficulty;
        private bool _activated;
        /// <summary>
        /// The _last*Wave fields remember the tier each once-per-tier action last ran for, so a
        /// frame-driven Update does not repeat that action every frame.
        /// </summary>
        private int _lastPromotionWave;
        private int _lastGrowthWave;
        private int _lastBonusBuildWave;
        private int _lastLapBossProgressionLevel;
        private bool _endgameTemperingAnnounced;
        /// <summary>
        /// Cache for ResolveTierSettings. It is valid only while the source tier below matches the
        /// requested tier. int.MinValue marks it empty, and it is reset whenever difficulty or
        /// progression level changes.
        /// </summary>
        private WaveSettings _endgameProgressionProfileCache;
        private int _endgameProgressionProfileSourceTier = int.MinValue;
        /// <summary>
        /// Slot state keyed by the slot's origin tile. Entries are never removed; a lost slot only
        /// has IsEnabled cleared.
        /// </summary>
        private readonly Dictionary<Point, ActorState> _tileRoster = new();
        /// <summary>
        /// Maps a building's CurrentIndex to the origin tile of the slot that placed it. Counting
        /// and ownership checks go through this map to tell which slot a building belongs to when
        /// several slots share a team id.
        /// </summary>
        private readonly Dictionary<int, Point> _userTiles = new();
        /// <summary>
        /// Case-insensitive cache of halved build costs. Kinds that Building.Create cannot resolve
        /// are cached as int.MaxValue, so callers test for that value to skip them.
        /// </summary>
        private readonly Dictionary<string, int> _accessoryCostCache = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Scratch lists and sets below are reused between calls to avoid allocating every frame.
        /// Each user clears its buffer before filling it.
        /// </summary>
        private readonly List<string> _equipmentCandidateBuffer = new();
        private float _aggressionUpdateTimer = RecountInterval;
        private readonly HashSet<Point> _visitedBuffer = new();
        /// <summary>
        /// Initial delay in seconds before the first automatic hero dispatch. DispatchHeroes counts
        /// it down only once the stage is at least HeroDispatchMinWave.
        /// </summary>
        private float _heroDispatchTimer = 30f;
        private readonly List<Hero> _heroCandidates = new();
        /// <summary>
        /// Set once when exactly one slot survives. From then on RegisterBuilding gives the
        /// last-stand bonus to new core buildings placed at _endgameHomeTile.
        /// </summary>
        private bool _endgamePhaseTransitionDone;
        private Point _endgameHomeTile;

        private static long ClampNonNegative(long value) => Math.Max(0L, value);
        private bool IsLegendary => _activeDifficulty != null && _activeDifficulty.Difficulty == DifficultyLevel.Legendary;
        private bool IsHardOrHarder => _activeDifficulty != null && _activeDifficulty.Difficulty >= DifficultyLevel.Hard;
        /// <summary>
        /// Shortens the hero dispatch cooldown as the progression level rises. At level 5 the scale
        /// is 1 - 0.4 = 0.6, so a rolled 20 second cooldown becomes 12 seconds.
        /// </summary>
        private float ProgressionCooldownScale => 1f - (0.08f * _lastLapBossProgressionLevel);
        /// <summary>
        /// Hard and above report 8, easier profiles 3.
        /// </summary>
        internal int Capacity => IsHardOrHarder ? 8 : 3;

        public AutoBuilder(GameSession world)
        {
            _world = world;
            _random = world.random;
            // A profile exists from construction on, so ResolveTierSettings works even if
            // SetDifficulty is never called.
            _activeDifficulty = new NormalProfile();
        }

        /// <summary>
        /// Maps a level to its profile; unknown values fall back to the normal profile.
        /// </summary>
        public void SetDifficulty(DifficultyLevel level)
        {
            LevelProviderBase diff = level switch
            {
                DifficultyLevel.Easy => new global::Difficulty.EasyLevelProfile(),
                DifficultyLevel.Normal => new NormalProfile(),
                DifficultyLevel.Hard => new global::Difficulty.HardProfile(),
                DifficultyLevel.Nightmare => new NightmareProfile(),
                DifficultyLevel.Impossible => new ImpossibleProfile(),
                DifficultyLevel.Legendary => new LegendaryProfile(),
                _ => new NormalProfile(),
            };
            _activeDifficulty = diff;
            // The cached tier settings were derived from the old profile, so they must be dropped
            // or ResolveTierSettings would keep serving them.
            _endgameProgressionProfileCache = null;
            _endgameProgressionProfileSourceTier = int.MinValue;
        }

        /// <summary>
        /// Stores the progression level clamped to 0..5, invalidates the cached settings when it
        /// changes, scales the global Hero.Difficulty, and announces the first nonzero level once.
        /// </summary>
        public void SetUpgradeLevel(int currentProgressionLevel)
        {
            // Out-of-range input is clamped, not rejected: 7 becomes 5 and -2 becomes 0.
            int clampedLevel = Math.Clamp(currentProgressionLevel, 0, 5);
            if (clampedLevel != _lastLapBossProgressionLevel)
            {
                _lastLapBossProgressionLevel = clampedLevel;
                _endgameProgressionProfileCache = null;
                _endgameProgressionProfileSourceTier = int.MinValue;
            }

            // Applied on every call, even when the level did not change. At level 2
            // Hero.Difficulty is 1 + 0.16 = 1.16.
            Hero.Difficulty = 1f + (0.08f * _lastLapBossProgressionLevel);
            // The announcement flag is never cleared, so a later change to another nonzero level
            // produces no second message.
            if (_lastLapBossProgressionLevel > 0 && !_endgameTemperingAnnounced)
            {
                _endgameTemperingAnnounced = true;
                _world.Messages.Add(StringTable.ProgressionNoticePrefix() + _endgameTemperingTaunts[_lastLapBossProgressionLevel] + StringTable.ProgressionNoticeSuffix());
                _world.MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Returns the profile's settings for a tier unchanged at progression level 0. Above that,
        /// it derives a harder copy and caches it for the tier. The profile's BuildSettings is
        /// still called on every request, even when the cached copy is returned.
        /// </summary>
        private WaveSettings ResolveTierSettings(int invasionTierValue)
        {
            WaveSettings baseConfig = _activeDifficulty.BuildSettings(invasionTierValue);
            if (_lastLapBossProgressionLevel <= 0)
            {
                return baseConfig;
            }

            // The cache holds one tier only. Asking for a different tier rebuilds it and replaces
            // the cached copy.
            if (_endgameProgressionProfileCache != null && _endgameProgressionProfileSourceTier == invasionTierValue)
            {
                return _endgameProgressionProfileCache;
            }

            int level = _lastLapBossProgressionLevel;
            // Extra build kinds unlocked by the progression level are appended to the profile's
            // Tags without duplicates. The copy leaves the profile's own list untouched.
            List<string> combinedLoot = new(baseConfig.Tags);
            foreach (string unlockItem in DeriveProgressionEquipmentCatalog(level))
            {
                if (!combinedLoot.Contains(unlockItem))
                {
                    combinedLoot.Add(unlockItem);
                }
            }

            // Each field is scaled by the level and floored or capped. At level 3, Radius 3.0
            // becomes 3.0 × 0.82 = 2.46, ScoreValue 400 becomes (int)(400 × 0.64) = 256, and
            // Stacks gains 3 / 2 = 1. Repeats gains 1 and IsEnabled is forced on. Entries and
            // Exclusions are shared with the base settings, not copied.
            WaveSettings levelingProfile = new()
            {
                Count = baseConfig.Count,
                Radius = Math.Max(1.2f, baseConfig.Radius * (1f - (0.06f * level))),
                Speed = Math.Max(0.8f, baseConfig.Speed * (1f - (0.06f * level))),
                Capacity = baseConfig.Capacity + (level >= 4 ? 1 : 0),
                ScoreValue = Math.Max(50, (int)(baseConfig.ScoreValue * (1f - (0.12f * level)))),
                Repeats = baseConfig.Repeats + (level >= 3 ? 1 : 0),
                Priority = baseConfig.Priority + (level >= 2 ? 1 : 0) + (level >= 4 ? 1 : 0),
                Cooldown = baseConfig.Cooldown + (level >= 4 ? 1 : 0),
                Stacks = baseConfig.Stacks + level / 2,
                Falloff = Math.Min(0.98f, baseConfig.Falloff + (0.02f * level)),
                Damping = Math.Max(0.3f, baseConfig.Damping * (1f - (0.05f * level))),
                IsEnabled = baseConfig.IsEnabled || level >= 3,
                DurationMs = baseConfig.DurationMs,
                IsRepeating = baseConfig.IsRepeating || level >= 2,
                MaxTargets = baseConfig.MaxTargets,
                Tolerance = baseConfig.Tolerance,
                Name = baseConfig.Name,
                Tags = combinedLoot,
                Exclusions = baseConfig.Exclusions,
                Entries = baseConfig.Entries
            };

            _endgameProgressionProfileCache = levelingProfile;
            _endgameProgressionProfileSourceTier = invasionTierValue;
            return _endgameProgressionProfileCache;
        }

        /// <summary>
        /// Yields the unlock kinds cumulatively: level 2 gives three kinds, level 3 adds two more,
        /// and level 4 or 5 adds the last two, for seven in total.
        /// </summary>
        private static IEnumerable<string> DeriveProgressionEquipmentCatalog(int level)
        {
            if (level >= 2)
            {
                yield return StringTable.UnlockTier2A();
                yield return StringTable.UnlockTier2B();
                yield return StringTable.UnlockTier2C();
            }

            if (level >= 3)
            {
                yield return StringTable.UnlockTier3A();
                yield return StringTable.UnlockTier3B();
            }

            if (level >= 4)
            {
                yield return StringTable.UnlockTier4A();
                yield return StringTable.UnlockTier4B();
            }
        }

        /// <summary>
        /// Creates one slot per decor-bound tile, places each slot's starter buildings, then starts
        /// the round. The _activated flag makes later calls no-ops, and Update does nothing until
        /// this has run.
        /// </summary>
        public void SpawnInitialSlots()
        {
            if (_activated || _world.Grid == null || _world.ActiveLevel == null)
            {
                return;
            }

            // Every slot starts with the local player's current gold as its balance, or 0 when
            // there is no local player.
            int startingGold = _world.LocalPlayer?.Gold ?? 0;

            int invasionTierValue = 0;
            // Sorting by X, then Y makes the team-id assignment independent of dictionary order
            // for the same layout.
            foreach (Point coordinate in _world.Grid.DecorBounds.Keys.OrderBy(point => point.X).ThenBy(point => point.Y))
            {
                // Team ids cycle with the slot index: slots 0..3 get -500..-503 and slot 4 gets
                // -500 again. Slots beyond four therefore share team ids, and only _userTiles
                // tells their buildings apart.
                int assignedUser = SpecialIdBase - invasionTierValue % AutoTeamCount;
                _tileRoster[coordinate] = new ActorState(coordinate)
                {
                    Cutoff = assignedUser,
                    Delay = startingGold
                };
                invasionTierValue++;
            }

            _world.ActiveLevel.SetSpawnType(SpecialIdBase);
            foreach (ActorState deployedTower in _tileRoster.Values)
            {
                PlaceStarterBuildings(deployedTower);
            }

            _activated = true;
            // The round starts at stage 1 or later, even when the session stage is still 0.
            _world.StartRound(Math.Max(1, _world.stage));
            _world.Messages.Add(StringTable.AutoSlotsActivatedPrefix() + _tileRoster.Count + StringTable.AutoSlotsActivatedSuffix());
            _world.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Returns the team id of the slot at a tile, or int.MinValue when no slot exists there.
        /// </summary>
        public int GetSlotTier(Point point)
        {
            if (!_tileRoster.TryGetValue(point, out ActorState tower))
            {
                return int.MinValue;
            }

            return tower.Cutoff;
        }

        /// <summary>
        /// Team ids repeat across slots, so this reports the enabled state of the first enumerated
        /// slot with the id and ignores any later slot that shares it.
        /// </summary>
        public bool HasActiveSlot(int invaderClassId)
        {
            foreach (ActorState value in _tileRoster.Values)
            {
                if (value.Cutoff == invaderClassId)
                {
                    return value.IsEnabled;
                }
            }

            return false;
        }

        /// <summary>
        /// Per-frame driver. It first runs the once-per-tier promotion and growth and the hero
        /// dispatch. Then, for each enabled slot, it handles outpost and hero setup, throttled
        /// recounts, income, timed placement, bonus and tag builds, and upgrade spending.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (!_activated || _world.IsGameOver)
            {
                return;
            }

            if (_world.Grid == null || _world.ActiveLevel == null)
            {
                return;
            }

            // Tier is the session stage floored at 1, so stage 0 behaves like tier 1.
            int activeTier = Math.Max(1, _world.stage);
            PromoteSlots(activeTier);
            GrowBuildings(activeTier);
            DispatchHeroes(gameTime);
            // Recounts are throttled to once per RecountInterval for all slots together. The flag
            // is computed once so every slot in this frame sees the same decision.
            _aggressionUpdateTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            bool shouldRefreshAggressionChecks = _aggressionUpdateTimer >= RecountInterval;
            if (shouldRefreshAggressionChecks)
            {
                _aggressionUpdateTimer = 0f;
            }

            foreach (ActorState tower in _tileRoster.Values)
            {
                if (!tower.IsEnabled)
                {
                    continue;
                }

                // Does real work only on the first frame for each slot. After that both of its
                // flags are set and it returns at once.
                EnsureOutpostAndHero(tower);

                if (shouldRefreshAggressionChecks)
                {
                    RecountSlot(tower);
                }

                WaveSettings currentMission = ResolveTierSettings(activeTier);
                // Only at tier 1 does every frame try to add a worker to slots that lack one.
                if (activeTier <= 1)
                {
                    EnsureWorker(tower, currentMission);
                }

                // Income is paid once per second of accumulated time. Longer frames still pay only
                // once, because the timer is reset to 0 and not reduced by 1.
                tower.Chance += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (tower.Chance >= 1f)
                {
                    tower.Chance = 0f;
                    int workerCount = CountWorkers(tower.Origin);
                    // Worked example with 2 workers: 20 + 24 = 44. On legendary this becomes 44 ×
                    // 2 + 40 = 128. At progression level 3 it then becomes (int)(128 × 1.24) =
                    // 158.
                    int income = 20 + (workerCount * 12);
                    if (IsLegendary)
                    {
                        income = (income * 2) + 40;
                    }

                    if (_lastLapBossProgressionLevel > 0)
                    {
                        income = (int)(income * (1f + (0.08f * _lastLapBossProgressionLevel)));
                    }

                    tower.Delay += income;
                }

                // The placement interval follows the settings' Radius with a 1.2 second floor.
                // Radius 2.46 gives 1.77 seconds; Radius 1.0 would give 0.72 seconds, which is
                // raised to 1.2.
                float deliveryInterval = Math.Max(1.2f, currentMission.Radius * 0.72f);

                tower.Weight += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (tower.Weight >= deliveryInterval)
                {
                    tower.Weight = 0f;
                    RecountSlot(tower);
                    // Budget is the balance above the ScoreValue reserve, floored at 0. It is set
                    // just before SpawnPicker.ChooseEnemy receives the slot, and that call is the
                    // only one here that can read the fresh value.
                    tower.Budget = Math.Max(0, tower.Delay - currentMission.ScoreValue);
                    string invocation;
                    // At tier 1 a slot without a worker always chooses the worker kind instead of
                    // consulting the picker.
                    if (activeTier <= 1 && !tower.IsLocked)
                    {
                        invocation = StringTable.WorkerBuilding();
                    }
                    else
                    {
                        invocation = SpawnPicker.ChooseEnemy(tower, currentMission, _random, GetBuildCost);
                    }

                    // Swaps the choice for an affordable, under-cap tag when the chosen kind
                    // already has its cap reached. The checks below still require the balance to
                    // cover the cost, a free slot below 40 buildings, and a cell within Capacity +
                    // Steps.
                    invocation = ResolveAffordableChoice(tower, currentMission, invocation);
                    if (!string.IsNullOrEmpty(invocation)
                        && tower.Delay >= GetBuildCost(invocation)
                        && !IsSlotFull(tower)
                        && TryFindPlacement(tower, currentMission.Capacity + tower.Steps, out Point invocationCell)
                        && _world.TryPlaceBuilding(invocationCell, invocation, tower.Cutoff, true, out Building placed, false))
                    {
                        int releaseCost = GetBuildCost(invocation);
                        tower.Delay = Math.Max(0, tower.Delay - releaseCost);
                        RegisterBuilding(tower, placed);
                        if (invocation != StringTable.CoreBuildingA()
                            && invocation != StringTable.CoreBuildingB()
                            && invocation != StringTable.CoreBuildingC())
                        {
                            // Every non-core placement widens later placement range by one, up to
                            // 8 extra tiles.
                            tower.Steps = Math.Min(8, tower.Steps + 1);
                        }
                    }
                }

                // Receives the tier settings resolved for this frame, so a bonus build uses the
                // same cap and range as the timed placement.
                TryBonusBuild(tower, currentMission, activeTier);

                // Depth holds the last tier that triggered a tag build for this slot. On Hard and
                // above each slot gets one such build per tier rise.
                if (IsHardOrHarder && activeTier > tower.Depth)
                {
                    tower.Depth = activeTier;
                    TryPlaceTagBuilding(tower, currentMission);
                }

                SpendUpgradePoints(tower, currentMission, (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Counts by team id, not by slot. Slots sharing an id therefore count toward the same
        /// MaxBuildingsPerSlot total.
        /// </summary>
        private int CountTeamBuildings(ActorState tower)
        {
            int count = 0;
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building != null && building.HasHealth() && building.Group == tower.Cutoff)
                {
                    count++;
                }
            }

            return count;
        }

        private bool IsSlotFull(ActorState tower)
        {
            return CountTeamBuildings(tower) >= MaxBuildingsPerSlot;
        }

        /// <summary>
        /// Places one building chosen at random from the tier's tags, its named kind and the basic
        /// tower. It makes up to six draws and skips kinds without a known cost. If the balance is
        /// short, it is first raised to the cost, so a successful placement ends at a balance of at
        /// least 0.
        /// </summary>
        private void TryPlaceTagBuilding(ActorState tower, WaveSettings invasionSettings)
        {
            if (!tower.IsEnabled || IsSlotFull(tower))
            {
                return;
            }

            _equipmentCandidateBuffer.Clear();
            if (invasionSettings.Tags != null)
            {
                _equipmentCandidateBuffer.AddRange(invasionSettings.Tags);
            }

            if (!string.IsNullOrWhiteSpace(invasionSettings.Name))
            {
                _equipmentCandidateBuffer.Add(invasionSettings.Name);
            }

            _equipmentCandidateBuffer.Add(StringTable.BasicTowerBuilding());

            if (_equipmentCandidateBuffer.Count == 0)
            {
                return;
            }

            // Each attempt redraws both the kind and the cell. A failed TryPlaceBuilding leads to
            // another draw, while failing to find any cell ends the search at once.
            for (int attempt = 0; attempt < 6; attempt++)
            {
                string invocationKey = _equipmentCandidateBuffer[_random.Next(_equipmentCandidateBuffer.Count)];
                int issueCost = GetBuildCost(invocationKey);
                if (issueCost == int.MaxValue)
                {
                    continue;
                }

                if (!TryFindPlacement(tower, invasionSettings.Capacity + tower.Steps + 2, out Point invocationCell))
                {
                    return;
                }

                if (tower.Delay < issueCost)
                {
                    tower.Delay = issueCost;
                }

                if (_world.TryPlaceBuilding(invocationCell, invocationKey, tower.Cutoff, true, out Building spawned, false))
                {
                    tower.Delay = Math.Max(0, tower.Delay - issueCost);
                    RegisterBuilding(tower, spawned);
                    return;
                }
            }
        }

        /// <summary>
        /// Gives one extra build on tiers divisible by 5, such as 5, 10 and 15. The balance is
        /// raised to the cost when it is lower, so the build does not depend on savings.
        /// </summary>
        private void TryBonusBuild(ActorState tower, WaveSettings invasionSettings, int activeTierValue)
        {
            if (activeTierValue <= 0 || activeTierValue % 5 != 0)
            {
                return;
            }

            // _lastBonusBuildWave is shared by all slots and is set before the per-slot checks.
            // Within one tier, only the first enabled slot reached in Update's loop gets past this
            // check, even when that slot turns out to be full.
            if (_lastBonusBuildWave == activeTierValue)
            {
                return;
            }

            _lastBonusBuildWave = activeTierValue;
            if (IsSlotFull(tower))
            {
                return;
            }

            RecountSlot(tower);
            string invocation = ResolveAffordableChoice(tower, invasionSettings, SpawnPicker.ChooseEnemy(tower, invasionSettings, _random, GetBuildCost));
            if (string.IsNullOrWhiteSpace(invocation))
            {
                return;
            }

            int issueCost = GetBuildCost(invocation);
            if (issueCost == int.MaxValue)
            {
                return;
            }

            if (tower.Delay < issueCost)
            {
                tower.Delay = issueCost;
            }

            if (!TryFindPlacement(tower, invasionSettings.Capacity + tower.Steps + 2, out Point invocationCell))
            {
                return;
            }

            if (_world.TryPlaceBuilding(invocationCell, invocation, tower.Cutoff, true, out Building spawned, false))
            {
                tower.Delay = Math.Max(0, tower.Delay - issueCost);
                RegisterBuilding(tower, spawned);
            }
        }

        /// <summary>
        /// Called when a building leaves the world. For auto-team buildings it drops the tile from
        /// the slot's anchors and removes the index mapping. Losing a headquarters disables the
        /// whole slot.
        /// </summary>
        public void ReleaseBuilding(Building building, Point position)
        {
            if (building == null || !IsAutoTeam(building.Group))
            {
                return;
            }

            if (_userTiles.TryGetValue(building.CurrentIndex, out Point slotPoint) && _tileRoster.TryGetValue(slotPoint, out ActorState tower))
            {
                tower.Visited.Remove(position);
                _userTiles.Remove(building.CurrentIndex);
                if (building.Kind == StringTable.HeadquartersBuilding())
                {
                    ReleaseSlot(tower, slotPoint);
                }
            }
        }

        /// <summary>
        /// Places one worker near the slot when the slot has none. The balance is raised to the
        /// worker's cost first, so the placement itself is never blocked by funds. The search range
        /// is at least 5 tiles.
        /// </summary>
        private void EnsureWorker(ActorState tower, WaveSettings invasionSettings)
        {
            if (tower == null || tower.IsLocked || !tower.IsEnabled)
            {
                return;
            }

            int issueCost = GetBuildCost(StringTable.WorkerBuilding());
            if (issueCost == int.MaxValue)
            {
                return;
            }

            if (tower.Delay < issueCost)
            {
                tower.Delay = issueCost;
            }

            int spawnRange = Math.Max(5, invasionSettings.Capacity + tower.Steps);
            if (!TryFindPlacement(tower, spawnRange, out Point invocationCell))
            {
                return;
            }

            if (_world.TryPlaceBuilding(invocationCell, StringTable.WorkerBuilding(), tower.Cutoff, true, out Building spawned, false))
            {
                tower.Delay = Math.Max(0, tower.Delay - issueCost);
                RegisterBuilding(tower, spawned);
            }
        }

        /// <summary>
        /// Places, in order, a headquarters, two workers, the tier's named kind or the first core
        /// kind, and one random starter. Each is placed only if the balance covers it and a cell is
        /// found. A worker is then forced in if none was placed.
        /// </summary>
        private void PlaceStarterBuildings(ActorState tower)
        {
            WaveSettings invasionSettings = ResolveTierSettings(Math.Max(1, _world.stage));
            string coreBuilding = string.IsNullOrWhiteSpace(invasionSettings.Name) ? StringTable.CoreBuildingA() : invasionSettings.Name;
            string[] starterOptions = new[] { StringTable.StarterBuildingA(), StringTable.StarterBuildingB(), StringTable.StarterBuildingC() };
            string starter = starterOptions[_random.Next(starterOptions.Length)];
            foreach (string invocationKey in new[] { StringTable.HeadquartersBuilding(), StringTable.WorkerBuilding(), StringTable.WorkerBuilding(), coreBuilding, starter })
            {
                int issueCost = GetBuildCost(invocationKey);
                if (tower.Delay >= issueCost)
                {
                    // The headquarters is searched for within 3 tiles of the origin, the others
                    // within 5. IsValidPlacement never allows less than 3.
                    int spawnRange = invocationKey == StringTable.HeadquartersBuilding() ? 3 : 5;
                    if (TryFindPlacement(tower, spawnRange, out Point invocationCell)
                        && _world.TryPlaceBuilding(invocationCell, invocationKey, tower.Cutoff, true, out Building spawned, false))
                    {
                        tower.Delay -= issueCost;
                        RegisterBuilding(tower, spawned);
                    }
                }
            }

            // IsLocked is set by RegisterBuilding when a worker lands, so this fallback runs only
            // when both worker placements failed.
            if (!tower.IsLocked)
            {
                EnsureWorker(tower, invasionSettings);
            }
        }

        /// <summary>
        /// Counts live workers of the slot's team whose index maps back to this slot's origin. A
        /// tile without a slot yields 0.
        /// </summary>
        private int CountWorkers(Point point)
        {
            if (!_tileRoster.TryGetValue(point, out ActorState tower))
            {
                return 0;
            }

            int count = 0;
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building.HasHealth()
                    && building.Group == tower.Cutoff
                    && building.Kind == StringTable.WorkerBuilding()
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == point)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Updates the slot's counters in place after a placement, so the next decision in the same
        /// frame sees the new building without waiting for a full recount.
        /// </summary>
        private void RegisterBuilding(ActorState tower, Building building)
        {
            if (building == null)
            {
                return;
            }

            // Every registered tile becomes an anchor for TryFindPlacement, which grows the
            // cluster outward from existing buildings.
            tower.Visited.Add(building.TilePoint());
            _userTiles[building.CurrentIndex] = tower.Origin;
            if (building.Kind == StringTable.HeadquartersBuilding())
            {
                tower.IsReady = true;
                tower.Slot = building.CurrentIndex;
                return;
            }

            if (building.Kind == StringTable.WorkerBuilding())
            {
                tower.IsLocked = true;
                return;
            }

            // Core kinds raise Rank and every other kind raises Limit. The headquarters and worker
            // cases return above, so they never reach these counters.
            if (IsCoreName(building.Kind))
            {
                tower.Rank++;
                if (_endgamePhaseTransitionDone && tower.Origin == _endgameHomeTile && building.HasHealth())
                {
                    ApplyLastStandBonus(building);
                }
            }
            else
            {
                tower.Limit++;
            }
        }

        /// <summary>
        /// Rebuilds the slot's flags, counters and anchor tiles from the live buildings mapped to
        /// it. This corrects any drift from buildings lost since they were registered.
        /// </summary>
        private void RecountSlot(ActorState tower)
        {
            tower.IsReady = false;
            tower.IsLocked = false;
            tower.Rank = 0;
            tower.Limit = 0;
            HashSet<Point> positions = _visitedBuffer;
            positions.Clear();
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building.HasHealth()
                    && building.Group == tower.Cutoff
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == tower.Origin)
                {
                    positions.Add(building.TilePoint());
                    if (building.Kind == StringTable.HeadquartersBuilding())
                    {
                        tower.IsReady = true;
                    }
                    else if (building.Kind == StringTable.WorkerBuilding())
                    {
                        tower.IsLocked = true;
                    }
                    else if (IsCoreName(building.Kind))
                    {
                        tower.Rank++;
                    }
                    else
                    {
                        tower.Limit++;
                    }
                }
            }

            // Anchors are replaced only when at least one live building was found. A slot with
            // nothing left keeps its old anchors.
            if (positions.Count > 0)
            {
                tower.Visited.Clear();
                foreach (Point position in positions)
                {
                    tower.Visited.Add(position);
                }
            }
        }

        /// <summary>
        /// Finds an empty cell for a new building. It first tries the four orthogonal neighbours of
        /// existing buildings in random order, so a slot grows as a cluster. It then scans squares
        /// of growing radius around the origin. All candidates pass IsValidPlacement with the same
        /// range.
        /// </summary>
        private bool TryFindPlacement(ActorState tower, int range, out Point cell)
        {
            cell = default;
            if (_world.Grid == null)
            {
                return false;
            }

            List<Point> anchors;
            // A slot with no buildings yet uses its origin as the only anchor.
            if (tower.Visited.Count <= 0)
            {
                anchors = new List<Point> { tower.Origin };
            }
            else
            {
                anchors = tower.Visited.ToList();
            }

            // Shuffling by random keys gives a different neighbour order each call, so repeated
            // builds do not always extend the same side.
            anchors = anchors.OrderBy(_ => _random.Next()).ToList();
            Point[] directions = new[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) };
            foreach (Point anchor in anchors)
            {
                foreach (Point direction in directions.OrderBy(_ => _random.Next()))
                {
                    Point candidate = new Point(anchor.X + direction.X, anchor.Y + direction.Y);
                    if (IsValidPlacement(candidate, tower.Origin, range))
                    {
                        cell = candidate;
                        return true;
                    }
                }
            }

            // This fallback scan runs in a fixed order, lowest X first and then lowest Y, so the
            // first fitting cell it finds is deterministic. Its square corners lie beyond the
            // Manhattan limit and are rejected by IsValidPlacement.
            for (int radius = 1; radius <= range; radius++)
            {
                for (int x = tower.Origin.X - radius; x <= tower.Origin.X + radius; x++)
                {
                    for (int y = tower.Origin.Y - radius; y <= tower.Origin.Y + radius; y++)
                    {
                        Point candidate = new Point(x, y);
                        if (IsValidPlacement(candidate, tower.Origin, range))
                        {
                            cell = candidate;
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Keeps the chosen kind while its per-slot count is below the cap. Otherwise it returns a
        /// random tag that is both under the cap and affordable, or null when none qualifies. A
        /// kept original choice is not checked for cost here.
        /// </summary>
        private string ResolveAffordableChoice(ActorState tower, WaveSettings invasionSettings, string invocation)
        {
            if (string.IsNullOrEmpty(invocation))
            {
                return null;
            }

            if (IsUnderCap(tower, invocation, invasionSettings))
            {
                return invocation;
            }

            // The cap for every kind is the settings' Cooldown value, applied per slot.
            List<string> candidates = invasionSettings.Tags
                .Where(item => IsUnderCap(tower, item, invasionSettings))
                .Where(item => tower.Delay >= GetBuildCost(item))
                .ToList();

            if (candidates.Count == 0)
            {
                return null;
            }

            return candidates[_random.Next(candidates.Count)];
        }

        private bool IsUnderCap(ActorState tower, string invocation, WaveSettings invasionSettings)
        {
            if (string.IsNullOrWhiteSpace(invocation))
            {
                return false;
            }

            return CountNamedInSlot(tower.Origin, invocation) < invasionSettings.Cooldown;
        }

        /// <summary>
        /// Counts live auto-team buildings of the given kind, compared case-insensitively, that map
        /// to the slot at this tile. Any of the four auto-team ids counts.
        /// </summary>
        private int CountNamedInSlot(Point point, string invocation)
        {
            int count = 0;
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building.HasHealth()
                    && IsAutoTeam(building.Group)
                    && string.Equals(building.Kind, invocation, StringComparison.OrdinalIgnoreCase)
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == point)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Every max(1.5, Speed) seconds, recounts the slot and repeats one chosen strategy up to
        /// maxActions times. It stops once the balance falls to the ScoreValue reserve or an action
        /// fails. For example, a balance of 900 with ScoreValue 400 leaves 500 above the reserve to
        /// spend.
        /// </summary>
        private void SpendUpgradePoints(ActorState tower, WaveSettings invasionSettings, float elapsedSeconds)
        {
            float upgradeInterval = Math.Max(1.5f, invasionSettings.Speed);
            tower.Threshold += elapsedSeconds;
            if (tower.Threshold < upgradeInterval)
            {
                return;
            }

            tower.Threshold = 0f;
            RecountSlot(tower);
            // On Hard and above the action count is at least the number of team buildings. A slot
            // with 12 buildings and Stacks 2 may act 12 times in one interval.
            int maxActions = Math.Max(1, invasionSettings.Stacks);
            if (IsHardOrHarder)
            {
                maxActions = Math.Max(maxActions, CountTeamBuildings(tower));
            }

            // The strategy is chosen once per interval, so all actions in this burst follow the
            // same strategy.
            SpawnKind strategy = ChooseStrategy(tower, invasionSettings).Kind;
            for (int attempt = 0; attempt < maxActions; attempt++)
            {
                if (tower.Delay <= invasionSettings.ScoreValue)
                {
                    break;
                }

                bool resolvedAction = ExecuteStrategy(tower, invasionSettings, strategy);
                // A failed action falls back to the balanced upgrade path before the burst gives
                // up.
                if (!resolvedAction && strategy != SpawnKind.None2)
                {
                    resolvedAction = ExecuteStrategy(tower, invasionSettings, SpawnKind.None2);
                }

                if (!resolvedAction)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Maps each strategy to its upgrade routine. None2 and any unlisted kind use the balanced
        /// path, and Merge falls back to support upgrades when no merge is possible.
        /// </summary>
        private bool ExecuteStrategy(ActorState tower, WaveSettings invasionSettings, SpawnKind strategy)
        {
            bool resolvedAction;
            switch (strategy)
            {
                case SpawnKind.Defend:
                    resolvedAction = UpgradeSupportBuildings(tower, invasionSettings);
                    break;
                case SpawnKind.Reinforce:
                    resolvedAction = ReinforceCoreBuildings(tower, invasionSettings);
                    break;
                case SpawnKind.Repair:
                    resolvedAction = FocusTopSupportBuilding(tower, invasionSettings);
                    break;
                case SpawnKind.Merge:
                    resolvedAction = TryMergeBuildings(tower, invasionSettings) || UpgradeSupportBuildings(tower, invasionSettings);
                    break;
                default:
                    resolvedAction = UpgradeBalanced(tower, invasionSettings);
                    break;
            }

            return resolvedAction;
        }

        /// <summary>
        /// Keeps only entries whose Count..Limit range contains the settings' Count. It then
        /// prefers reinforcement when cores are short or damaged, support when support buildings
        /// are short or low level, and merging when enabled and affordable. Otherwise it draws by
        /// weight. Within each preference, the highest-weight matching entry wins.
        /// </summary>
        private SpawnEntry ChooseStrategy(ActorState tower, WaveSettings invasionSettings)
        {
            List<SpawnEntry> entries = invasionSettings.Entries
                .Where(entry => invasionSettings.Count >= entry.Count && invasionSettings.Count <= entry.Limit)
                .ToList();
            if (entries.Count == 0)
            {
                return new SpawnEntry { Kind = SpawnKind.None2 };
            }

            if (NeedsReinforcement(tower, invasionSettings))
            {
                SpawnEntry reinforce = entries
                    .Where(entry => entry.Kind == SpawnKind.Reinforce)
                    .OrderByDescending(entry => entry.Weight)
                    .FirstOrDefault();
                if (reinforce != null)
                {
                    return reinforce;
                }
            }

            if (NeedsSupport(tower, invasionSettings))
            {
                SpawnEntry support = entries
                    .Where(entry => entry.Kind == SpawnKind.Defend || entry.Kind == SpawnKind.Repair)
                    .OrderByDescending(entry => entry.Weight)
                    .FirstOrDefault();
                if (support != null)
                {
                    return support;
                }
            }

            // Uses the same two conditions TryMergeBuildings checks, so a chosen Merge entry can
            // still fail only when no same-kind pair exists or a building moved.
            if (invasionSettings.IsEnabled && tower.Delay >= invasionSettings.DurationMs)
            {
                SpawnEntry merge = entries
                    .Where(entry => entry.Kind == SpawnKind.Merge)
                    .OrderByDescending(entry => entry.Weight)
                    .FirstOrDefault();
                if (merge != null)
                {
                    return merge;
                }
            }

            return PickWeighted(entries);
        }

        /// <summary>
        /// Draws an entry with probability proportional to its weight. Weights below 0.01 count as
        /// 0.01 so no entry is unreachable. With weights 1 and 3 the total is 4; a roll of 2.5
        /// passes the first cumulative bound 1 and stops at the second, 4.
        /// </summary>
        private SpawnEntry PickWeighted(List<SpawnEntry> entries)
        {
            if (entries == null || entries.Count == 0)
            {
                return new SpawnEntry { Kind = SpawnKind.None2 };
            }

            float totalWeight = entries.Sum(entry => Math.Max(0.01f, entry.Weight));
            float roll = (float)(_random.NextDouble() * totalWeight);
            float cumulative = 0f;
            foreach (SpawnEntry entry in entries)
            {
                cumulative += Math.Max(0.01f, entry.Weight);
                if (roll <= cumulative)
                {
                    return entry;
                }
            }

            // Reached only if float rounding leaves the roll above the final cumulative sum.
            return entries[entries.Count - 1];
        }

        /// <summary>
        /// True when the slot has fewer core buildings than Repeats, or when the average health
        /// ratio of its core buildings, the basic tower included, is below 72 percent.
        /// </summary>
        private bool NeedsReinforcement(ActorState tower, WaveSettings invasionSettings)
        {
            if (tower.Rank < invasionSettings.Repeats)
            {
                return true;
            }

            List<Building> coreBuildings = ActiveBuildingsInSlot(tower.Origin).Where(IsCoreBuilding).ToList();
            if (coreBuildings.Count == 0)
            {
                return false;
            }

            // Buildings with no max health count as full. Ratios of 0.5 and 0.9 average 0.7, which
            // is below 0.72, so reinforcement is needed.
            return coreBuildings.Average(building => building.MaxHealth() <= 0L ? 1f : (float)building.Health() / (float)building.MaxHealth()) < 0.72f;
        }

        /// <summary>
        /// True when support buildings number fewer than Priority, when there are none, or when
        /// their average level is below a target.
        /// </summary>
        private bool NeedsSupport(ActorState tower, WaveSettings invasionSettings)
        {
            if (tower.Limit < invasionSettings.Priority)
            {
                return true;
            }

            List<Building> supportBuildings = ActiveBuildingsInSlot(tower.Origin).Where(IsSupportBuilding).ToList();
            if (supportBuildings.Count == 0)
            {
                return true;
            }

            float averageLevel = (float)supportBuildings.Average(building => building.Level());
            // The level target is a quarter of the settings' Count, with a floor of 2. Count 12
            // gives 3; Count 4 gives 1, which is raised to 2.
            float levelTarget = Math.Max(2f, invasionSettings.Count / 4f);
            return averageLevel < levelTarget;
        }

        /// <summary>
        /// Lazily yields live buildings of the slot's team that map to this slot. A tile without a
        /// slot yields nothing. Because it scans the live dictionary, callers materialise it with
        /// ToList before changing buildings.
        /// </summary>
        private IEnumerable<Building> ActiveBuildingsInSlot(Point position)
        {
            if (!_tileRoster.TryGetValue(position, out ActorState tower))
            {
                yield break;
            }

            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building.HasHealth()
                    && building.Group == tower.Cutoff
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == position
                    && building.HasHealth())
                {
                    yield return building;
                }
            }
        }

        /// <summary>
        /// Core here includes the basic tower as well as the three core kinds, unlike IsCoreName,
        /// which Rank counting uses.
        /// </summary>
        private static bool IsCoreBuilding(Building building)
        {
            if (building == null)
            {
                return false;
            }

            return building.Kind == StringTable.BasicTowerBuilding() || IsCoreName(building.Kind);
        }

        /// <summary>
        /// Support means any kind that is not core, not the basic tower, and not the headquarters,
        /// worker or vault kind.
        /// </summary>
        private static bool IsSupportBuilding(Building building)
        {
            if (building == null)
            {
                return false;
            }

            return !IsCoreBuilding(building)
                && building.Kind != StringTable.HeadquartersBuilding()
                && building.Kind != StringTable.WorkerBuilding()
                && building.Kind != StringTable.VaultBuilding();
        }

        private static bool IsCoreName(string name)
        {
            return name == StringTable.CoreBuildingA() || name == StringTable.CoreBuildingB() || name == StringTable.CoreBuildingC();
        }

        /// <summary>
        /// With probability Falloff, level-ups are tried before upgrade steps; otherwise upgrade
        /// steps come first. Falloff 0.9 puts level-ups first nine times in ten.
        /// </summary>
        private bool UpgradeBalanced(ActorState tower, WaveSettings invasionSettings)
        {
            if (!(_random.NextDouble() < invasionSettings.Falloff))
            {
                return ApplyActionsToBuildings(tower, invasionSettings, SpawnKind.None2) || LevelUpCommonBuildings(tower, invasionSettings);
            }

            return LevelUpCommonBuildings(tower, invasionSettings) || ApplyActionsToBuildings(tower, invasionSettings, SpawnKind.None2);
        }

        /// <summary>
        /// Walks support buildings from most experienced, then lowest level. For each it tries an
        /// enhancement, then defend-style upgrade steps, then a level-up, and stops at the first
        /// success.
        /// </summary>
        private bool UpgradeSupportBuildings(ActorState tower, WaveSettings invasionSettings)
        {
            List<Building> candidates = ActiveBuildingsInSlot(tower.Origin)
                .Where(IsSupportBuilding)
                .OrderByDescending(building => building.Experience())
                .ThenBy(building => building.Level())
                .ToList();
            foreach (Building building in candidates)
            {
                if (TryEnhance(building, tower, invasionSettings))
                {
                    return true;
                }

                if (TryApplyActions(building, tower, invasionSettings, SpawnKind.Defend))
                {
                    return true;
                }

                if (TryLevelUp(building, tower, invasionSettings))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works on core buildings, including the basic tower, from the lowest health ratio up,
        /// then from the lowest level. It tries reinforce upgrade steps, then a level-up.
        /// </summary>
        private bool ReinforceCoreBuildings(ActorState tower, WaveSettings invasionSettings)
        {
            List<Building> candidates = ActiveBuildingsInSlot(tower.Origin)
                .Where(IsCoreBuilding)
                .OrderBy(building => building.MaxHealth() <= 0L ? 1f : (float)building.Health() / (float)building.MaxHealth())
                .ThenBy(building => building.Level())
                .ToList();
            foreach (Building building in candidates)
            {
                if (TryApplyActions(building, tower, invasionSettings, SpawnKind.Reinforce))
                {
                    return true;
                }

                if (TryLevelUp(building, tower, invasionSettings))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Spends only on the single most experienced, highest-level support building. It tries an
        /// enhancement, a level-up, then repair-style upgrade steps.
        /// </summary>
        private bool FocusTopSupportBuilding(ActorState tower, WaveSettings invasionSettings)
        {
            Building candidate = ActiveBuildingsInSlot(tower.Origin)
                .Where(IsSupportBuilding)
                .OrderByDescending(building => building.Experience())
                .ThenByDescending(building => building.Level())
                .FirstOrDefault();
            if (candidate == null)
            {
                return false;
            }

            if (TryEnhance(candidate, tower, invasionSettings))
            {
                return true;
            }

            if (TryLevelUp(candidate, tower, invasionSettings))
            {
                return true;
            }

            if (TryApplyActions(candidate, tower, invasionSettings, SpawnKind.Repair))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges two support buildings of the same kind in the slot. The group whose best member
        /// has the highest level, then the most experience, is chosen. Its best member is kept and
        /// its weakest member is consumed. Each merge costs DurationMs.
        /// </summary>
        private bool TryMergeBuildings(ActorState tower, WaveSettings invasionSettings)
        {
            if (!invasionSettings.IsEnabled)
            {
                return false;
            }

            if (tower.Delay < invasionSettings.DurationMs)
            {
                return false;
            }

            // Groups need at least two members. Each group is sorted best-first, so index 0 is the
            // keeper and the last index is the weakest.
            Pair<string, List<Building>> group = ActiveBuildingsInSlot(tower.Origin)
                .Where(IsSupportBuilding)
                .GroupBy(building => building.Kind)
                .Select(grouping => new Pair<string, List<Building>>(grouping.Key, grouping
                    .OrderByDescending(building => building.Level())
                    .ThenByDescending(building => building.Experience())
                    .ToList()))
                .Where(pair => pair.Second.Count >= 2)
                .OrderByDescending(pair => pair.Second[0].Level())
                .ThenByDescending(pair => pair.Second[0].Experience())
                .FirstOrDefault();
            if (group == null)
            {
                return false;
            }

            Building keeper = group.Second[0];
            Building consumed = group.Second[group.Second.Count - 1];
            if (keeper == null || consumed == null || (object)keeper == (object)consumed)
            {
                return false;
            }

            // Both buildings must still sit in the world at their own tiles as the same objects.
            // Otherwise the candidates are out of date and nothing is charged.
            if (!_world.BuildingsByCell.TryGetValue(keeper.TilePoint(), out Building placedKeeper) || (object)placedKeeper != (object)keeper)
            {
                return false;
            }

            if (!_world.BuildingsByCell.TryGetValue(consumed.TilePoint(), out Building placedConsumed) || (object)placedConsumed != (object)consumed)
            {
                return false;
            }

            // When this session is the host, the merge is also sent to peers, which keeps their
            // grids in step.
            _world.MergeBuildingsAt(keeper.TilePoint(), consumed.TilePoint());
            if (_world.ActiveDialog != null && _world.ActiveDialog.IsHost)
            {
                _world.ActiveDialog.SendTileSwap(keeper.TilePoint(), consumed.TilePoint());
            }

            tower.Delay -= invasionSettings.DurationMs;
            return true;
        }

        /// <summary>
        /// Charges MaxTargets for a Shrink(Tolerance) call on a support building. This requires
        /// IsRepeating, enough balance, and a charge ratio above 0.2. The balance changes only when
        /// Shrink reports success.
        /// </summary>
        private bool TryEnhance(Building building, ActorState tower, WaveSettings invasionSettings)
        {
            if (building == null || !invasionSettings.IsRepeating)
            {
                return false;
            }

            if (tower.Delay < invasionSettings.MaxTargets)
            {
                return false;
            }

            if (!IsSupportBuilding(building))
            {
                return false;
            }

            if (building.GetChargeRatio() <= 0.2f)
            {
                return false;
            }

            if (!building.Shrink(invasionSettings.Tolerance))
            {
                return false;
            }

            tower.Delay -= invasionSettings.MaxTargets;
            SyncEnhancement(building);
            return true;
        }

        /// <summary>
        /// Level-ups stop at level 100 and never apply to the headquarters. The cost is charged
        /// only after TryRunAction succeeds, so a refused action costs nothing.
        /// </summary>
        private bool TryLevelUp(Building building, ActorState tower, WaveSettings invasionSettings)
        {
            if (building == null || building.Level() >= 100 || building.Kind == StringTable.HeadquartersBuilding())
            {
                return false;
            }

            int issueCost = GetLevelUpCost(building, invasionSettings);
            if (tower.Delay < issueCost)
            {
                return false;
            }

            if (!building.TryRunAction(true, true))
            {
                return false;
            }

            tower.Delay -= issueCost;
            SendEffect(building, StringTable.LevelUpEffect());
            return true;
        }

        /// <summary>
        /// Prefers kinds the slot has many of, then the lowest level among them, so common kinds
        /// are levelled evenly.
        /// </summary>
        private bool LevelUpCommonBuildings(ActorState tower, WaveSettings invasionSettings)
        {
            List<Building> candidates = ActiveBuildingsInSlot(tower.Origin)
                .Where(building => building.Level() < 100)
                .Where(building => building.Kind != StringTable.HeadquartersBuilding())
                .OrderByDescending(building => CountNamedInSlot(tower.Origin, building.Kind))
                .ThenBy(building => building.Level())
                .ToList();
            foreach (Building building in candidates)
            {
                if (TryLevelUp(building, tower, invasionSettings))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same ordering as LevelUpCommonBuildings, but it spends on upgrade steps instead of
        /// level-ups.
        /// </summary>
        private bool ApplyActionsToBuildings(ActorState tower, WaveSettings invasionSettings, SpawnKind strategy)
        {
            List<Building> candidates = ActiveBuildingsInSlot(tower.Origin)
                .Where(building => building.Kind != StringTable.HeadquartersBuilding())
                .OrderByDescending(building => CountNamedInSlot(tower.Origin, building.Kind))
                .ThenBy(building => building.Level())
                .ToList();
            foreach (Building building in candidates)
            {
                if (TryApplyActions(building, tower, invasionSettings, strategy))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries the building's upgrade steps in order and takes the first one that is affordable
        /// and whose callback reports a real increase. The callback runs only when the cost is
        /// covered, and the balance is charged only after it succeeds.
        /// </summary>
        private bool TryApplyActions(Building building, ActorState tower, WaveSettings invasionSettings, SpawnKind strategy)
        {
            foreach (ActionStep step in GetActionSteps(building, strategy))
            {
                int issueCost = ScaleCost(step.Delay, invasionSettings.Damping);
                if (tower.Delay >= issueCost && step.Callback())
                {
                    tower.Delay -= issueCost;
                    SendEffect(building, step.Label);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Vault and worker kinds cost 5000 per level and every other kind 1000, all scaled by
        /// Damping. Damping 0.8 makes a normal level-up cost 800.
        /// </summary>
        private int GetLevelUpCost(Building building, WaveSettings invasionSettings)
        {
            if (building == null)
            {
                return int.MaxValue;
            }

            int baseCost;
            string name = building.Kind;
            if (name == StringTable.VaultBuilding())
            {
                baseCost = 5000;
            }
            else if (name == StringTable.WorkerBuilding())
            {
                baseCost = 5000;
            }
            else
            {
                baseCost = 1000;
            }

            return ScaleCost(baseCost, invasionSettings.Damping);
        }

        /// <summary>
        /// Scales a base cost by a factor floored at 0.05 and rounds up to at least 1. 2000 at 0.6
        /// gives 1200; 2000 at 0.01 uses 0.05 and gives 100.
        /// </summary>
        private static int ScaleCost(int baseCost, float scale)
        {
            float effectiveScale = Math.Max(0.05f, scale);
            return Math.Max(1, (int)MathF.Ceiling(baseCost * effectiveScale));
        }

        /// <summary>
        /// Sends an upgrade label for a building to peers. Only a host with an active dialog sends
        /// it; otherwise nothing happens.
        /// </summary>
        private void SendEffect(Building building, string effect)
        {
            if (building == null || string.IsNullOrWhiteSpace(effect))
            {
                return;
            }

            if (_world.ActiveDialog != null && _world.ActiveDialog.IsHost)
            {
                _world.ActiveDialog.SendObjectTag(building.TilePoint(), effect, building.CurrentIndex);
            }
        }

        /// <summary>
        /// Sends the building's new enhancement count to peers when this session is the host.
        /// </summary>
        private void SyncEnhancement(Building building)
        {
            if (building == null)
            {
                return;
            }

            if (_world.ActiveDialog != null && _world.ActiveDialog.IsHost)
            {
                _world.ActiveDialog.SendEnhancement(building.CurrentIndex, building.EnhanceCount);
            }
        }

        /// <summary>
        /// On even tiers, once per tier, tries to give every enabled slot one item, and posts a
        /// message counting the slots that received one. Odd tiers and repeats of the last promoted
        /// tier do nothing.
        /// </summary>
        private void PromoteSlots(int invasionTierValue)
        {
            if (invasionTierValue <= 0 || invasionTierValue == _lastPromotionWave || invasionTierValue % 2 != 0)
            {
                return;
            }

            _lastPromotionWave = invasionTierValue;
            int promotedSlots = 0;

            foreach (ActorState tower in _tileRoster.Values.Where(tower => tower.IsEnabled))
            {
                if (TryEquipSlotBuilding(tower, invasionTierValue))
                {
                    promotedSlots++;
                }
            }

            if (promotedSlots > 0)
            {
                _world.Messages.Add(
                    StringTable.SlotPromotionPrefix() + promotedSlots +
                    StringTable.SlotPromotionMiddle() + invasionTierValue +
                    StringTable.SlotPromotionSuffix());
                _world.MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Runs once each time the tier differs from the last handled one. It grows every live
        /// auto-team core building's health and attack-related values, and every support building's
        /// positive power, with bonuses for legendary difficulty and the progression level.
        /// </summary>
        private void GrowBuildings(int invasionTierValue)
        {
            if (invasionTierValue <= 0 || invasionTierValue == _lastGrowthWave)
            {
                return;
            }

            _lastGrowthWave = invasionTierValue;

            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building == null || !building.HasHealth() || !IsAutoTeam(building.Group))
                {
                    continue;
                }

                if (IsCoreNamedBuilding(building))
                {
                    long baseHealth = building.Health();
                    // Health 1000 gains round(150) = 150, so Health becomes 1150 and MaxHealth
                    // becomes 1150 + 150 = 1300. Health 3 would gain round(0.45) = 0, which is
                    // raised to the minimum gain of 1.
                    int healthBoost = Math.Max(1, (int)MathF.Round(baseHealth * (CoreHealthGrowth - 1f), MidpointRounding.AwayFromZero));
                    long grownHealth = ClampNonNegative(baseHealth + healthBoost);
                    long addedHealth = Math.Max(0L, grownHealth - baseHealth);
                    if (addedHealth > 0L)
                    {
                        building.Health(grownHealth);
                        building.MaxHealth(ClampNonNegative(building.Health() + addedHealth));
                    }

                    // On legendary at level 2 the boost is 10 + 4 = 14; on other difficulties at
                    // level 0 it is 0 and this block is skipped.
                    int specialPowerBoost = (IsLegendary ? LegendaryCorePowerBonus : 0) + (_lastLapBossProgressionLevel * ProgressionPowerStep);
                    if (specialPowerBoost > 0)
                    {
                        long increasedAttack = ClampNonNegative(building.Attack() + specialPowerBoost);
                        if (increasedAttack > building.Attack())
                        {
                            building.Experience(increasedAttack);
                        }

                        if (building.Power > 0L)
                        {
                            building.SetPower(ClampNonNegative((long)building.Power + (IsLegendary ? LegendaryCorePowerBonus : 0) + (_lastLapBossProgressionLevel * ProgressionPowerStep)));
                        }
                    }
                }
                else if (IsSupportBuilding(building) && building.Power > 0L)
                {
                    long currentPower = (long)building.Power;
                    // Support power grows with the tier. Tier 6 gives round(8.1) = 8, legendary
                    // adds 10, and level 2 adds 4, for 22 in total.
                    int powerBoost = Math.Max(1, (int)MathF.Round(invasionTierValue * SupportPowerPerWave, MidpointRounding.AwayFromZero));
                    if (IsLegendary)
                    {
                        powerBoost += LegendarySupportPowerBonus;
                    }

                    powerBoost += _lastLapBossProgressionLevel * ProgressionPowerStep;
                    long grownPower = ClampNonNegative(currentPower + powerBoost);
                    if (grownPower > currentPower)
                    {
                        building.SetPower(grownPower);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the support building in the slot with the fewest effects and the most experience
        /// among those with a free effect capacity. It creates an item scaled to the tier at the
        /// highest rarity and adds it, syncing peers when hosting. Returns false if no building
        /// qualifies or the item is rejected.
        /// </summary>
        private bool TryEquipSlotBuilding(ActorState tower, int activeTierValue)
        {
            List<Building> withFreeSockets = BuildingsInSlot(tower.Origin)
                .Where(building => building.Effects2.Count < building.GetCapacity())
                .ToList();
            if (withFreeSockets.Count == 0)
            {
                return false;
            }

            List<Building> supportBuildings = withFreeSockets.Where(IsSupportBuilding).ToList();
            if (supportBuildings.Count == 0)
            {
                return false;
            }

            Building target = supportBuildings
                .OrderBy(building => building.Effects2.Count)
                .ThenByDescending(building => building.Experience())
                .FirstOrDefault();
            if (target == null)
            {
                return false;
            }

            ItemDefinition item = ItemFactory.CreateItemOfRarity(Math.Max(1, activeTierValue), rarity.GODLY, false) as ItemDefinition;
            if (item == null || !target.TryAddEffect(item))
            {
                return false;
            }

            if (_world.ActiveDialog != null && _world.ActiveDialog.IsHost)
            {
                _world.ActiveDialog.SendItemSpawn(target.TilePoint(), item.Sockets, item);
            }

            return true;
        }

        /// <summary>
        /// Same filter as ActiveBuildingsInSlot: live buildings of the slot's team mapped to this
        /// slot.
        /// </summary>
        private IEnumerable<Building> BuildingsInSlot(Point position)
        {
            if (!_tileRoster.TryGetValue(position, out ActorState tower))
            {
                yield break;
            }

            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building.HasHealth()
                    && building.Group == tower.Cutoff
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == position)
                {
                    yield return building;
                }
            }
        }

        /// <summary>
        /// From stage 5 on, and only while the session can act and no menu is visible, counts down
        /// a cooldown and sends one random ready hero toward the first hero target building, or
        /// else toward the player.
        /// </summary>
        private void DispatchHeroes(GameTime gameTime)
        {
            if (_world.stage < HeroDispatchMinWave)
            {
                return;
            }

            if (!_world.CanAct())
            {
                return;
            }

            if (_world.GetMenuAlpha() > 0f)
            {
                return;
            }

            _heroDispatchTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (_heroDispatchTimer > 0f)
            {
                return;
            }

            List<Hero> readyHeroes = _heroCandidates;
            readyHeroes.Clear();

            // One hero already chasing cancels the dispatch. The timer stays expired, so the check
            // repeats on the next frame until no hero is chasing.
            foreach (Hero hero in _world.Agents)
            {
                if (hero.IsChasing)
                {
                    return;
                }

                if (hero.IsReady)
                {
                    readyHeroes.Add(hero);
                }
            }

            if (readyHeroes.Count == 0)
            {
                return;
            }

            // Targets are live buildings with a non-negative group, so auto-team buildings, whose
            // ids are negative, are never chosen.
            Building target = _world.BuildingsByCell.Values.FirstOrDefault(IsHeroTarget);
            Vector2 destination;
            if (target != null)
            {
                destination = target.GetCenter();
            }
            else if (_world.player != null)
            {
                destination = _world.player.Position;
            }
            else
            {
                return;
            }

            readyHeroes[_random.Next(readyHeroes.Count)].ChaseTarget(destination, _world.Grid);
            // The next cooldown is random between 16 and 28 seconds, scaled by
            // ProgressionCooldownScale. At level 5 that range becomes 9.6 to 16.8 seconds.
            _heroDispatchTimer = (16f + ((float)_random.NextDouble() * 12f)) * ProgressionCooldownScale;
        }

        /// <summary>
        /// Immediate dispatch that skips the stage, menu and chasing checks. It resets the cooldown
        /// to a flat 16 seconds and reports whether the chosen hero actually started chasing.
        /// </summary>
        public bool TrySpawnHero()
        {
            List<Hero> readyHeroes = _world.Agents.Where(hero => hero.IsReady).ToList();
            if (readyHeroes.Count == 0)
            {
                return false;
            }

            Building target = _world.BuildingsByCell.Values.FirstOrDefault(IsHeroTarget);
            Vector2 destination;
            if (target != null)
            {
                destination = target.GetCenter();
            }
            else if (_world.player != null)
            {
                destination = _world.player.Position;
            }
            else
            {
                return false;
            }

            Hero selected = readyHeroes[_random.Next(readyHeroes.Count)];
            selected.ChaseTarget(destination, _world.Grid);
            _heroDispatchTimer = 16f;
            return selected.IsChasing;
        }

        private static bool IsHeroTarget(Building building)
        {
            return building != null
                && building.HasHealth()
                && building.Group >= 0
                && (building.Kind == StringTable.HeroTargetBuildingA()
                    || building.Kind == StringTable.HeadquartersBuilding()
                    || building.Kind == StringTable.HeroTargetBuildingB());
        }

        /// <summary>
        /// First-frame setup for a slot. It places one outpost on the nearest ring around the
        /// origin, up to four tiles out, that accepts it, then spawns one hero of a random class at
        /// the origin tile's centre.
        /// </summary>
        private void EnsureOutpostAndHero(ActorState tower)
        {
            int tileSize = _world.Grid.GetTileSize();
            if (!tower.IsHidden)
            {
                // Rings are Chebyshev squares: ring 1 is the eight cells around the origin and
                // ring 2 the sixteen cells around those. The outer loops stop once a placement
                // succeeds.
                for (int ring = 1; ring <= 4 && !tower.IsHidden; ring++)
                {
                    for (int dx = -ring; dx <= ring && !tower.IsHidden; dx++)
                    {
                        for (int dy = -ring; dy <= ring; dy++)
                        {
                            if (Math.Max(Math.Abs(dx), Math.Abs(dy)) == ring)
                            {
                                Point cell = new Point(tower.Origin.X + dx, tower.Origin.Y + dy);
                                if (_world.TryPlaceBuilding(cell, StringTable.OutpostBuilding(), tower.Cutoff, true, out Building _, false))
                                {
                                    tower.IsHidden = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // The flag is set even when no ring cell accepted the outpost, so the outpost is
                // attempted only once per slot.
                tower.IsHidden = true;
            }

            if (!tower.IsDone)
            {
                tower.IsDone = true;
                HeroClass heroClass = (HeroClass)_random.Next(5);
                // The hero stands at the centre of the origin tile. With tile size 32 and origin
                // (3, 4) that is (112, 144).
                Vector2 spawnPosition = new Vector2((tower.Origin.X * tileSize) + (tileSize / 2f), (tower.Origin.Y * tileSize) + (tileSize / 2f));
                _world.Agents.Add(new Hero(heroClass, tower.Cutoff, spawnPosition));
                _world.Messages.Add(StringTable.HeroArrivalPrefix() + Caster.GetHeroNameKey(heroClass) + StringTable.HeroArrivalSuffix());
                _world.MessageTimes.Add(0f);
            }
        }

        /// <summary>
        /// Returns a random reloaded auto-team building, or null before activation or when none
        /// qualifies. Buildings are excluded only when they map to an existing slot that is
        /// disabled; unmapped buildings and those of enabled slots are included.
        /// </summary>
        internal Building PickUnassignedBuilding()
        {
            if (!_activated)
            {
                return null;
            }

            List<Building> candidates = null;
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building != null && building.IsReloaded() && IsAutoTeam(building.Group))
                {
                    if (!_userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                        || !_tileRoster.TryGetValue(coordinate, out ActorState tower)
                        || tower.IsEnabled)
                    {
                        candidates ??= new List<Building>();
                        candidates.Add(building);
                    }
                }
            }

            if (candidates == null || candidates.Count == 0)
            {
                return null;
            }

            return candidates[_random.Next(candidates.Count)];
        }

        /// <summary>
        /// An id is an auto team when it lies in the SpecialIdBase..SpecialIdBase - AutoTeamCount +
        /// 1 range. -500 and -503 qualify; -504 and -499 do not.
        /// </summary>
        public static bool IsAutoTeam(int team)
        {
            return team <= SpecialIdBase && team > SpecialIdBase - AutoTeamCount;
        }

        /// <summary>
        /// Teams are allies when equal, when both are auto teams, or, while the current session can
        /// spawn enemies, when both map to the same non-negative tile index.
        /// </summary>
        public static bool AreAllies(int firstTeam, int secondTeam)
        {
            if (firstTeam == secondTeam)
            {
                return true;
            }

            if (IsAutoTeam(firstTeam) && IsAutoTeam(secondTeam))
            {
                return true;
            }

            GameSession session = GameSession.GetInstance();
            if (session != null && session.CanSpawnEnemies())
            {
                int alliance = GameSession.ToTileIndex(firstTeam);
                if (alliance >= 0 && alliance == GameSession.ToTileIndex(secondTeam))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsCoreNamedBuilding(Building building)
        {
            if (building == null)
            {
                return false;
            }

            return IsCoreName(building.Kind);
        }

        /// <summary>
        /// Lists the affordable upgrade steps for a building in the order TryApplyActions tries
        /// them. The list depends on the building's kind and, for support kinds, on the strategy.
        /// Workers and vaults get none. Each step carries a base cost that is scaled by Damping
        /// later.
        /// </summary>
        private IEnumerable<ActionStep> GetActionSteps(Building building, SpawnKind strategy)
        {
            if (building == null)
            {
                yield break;
            }

            // Basic towers get a range step while fewer than two enhancements exist, then an
            // attack-speed step, whatever the strategy.
            if (building.Kind == StringTable.BasicTowerBuilding())
            {
                if (building.EnhanceCount < 2)
                {
                    yield return new ActionStep { Delay = 500, Label = StringTable.RangeUpgradeEffect(), Callback = () => TryRaiseRange(building) };
                }

                yield return new ActionStep { Delay = 2000, Label = StringTable.AttackSpeedUpgradeEffect(), Callback = () => TryRaiseAttackSpeed(building) };
                yield break;
            }

            if (IsCoreName(building.Kind))
            {
                yield return new ActionStep { Delay = 2000, Label = StringTable.HealthUpgradeEffect(), Callback = () => TryRaiseHealth(building) };
                yield return new ActionStep { Delay = 2000, Label = StringTable.AttackUpgradeEffect(), Callback = () => TryRaiseAttack(building) };
                yield break;
            }

            if (building.Kind == StringTable.WorkerBuilding() || building.Kind == StringTable.VaultBuilding())
            {
                yield break;
            }

            if (strategy == SpawnKind.Reinforce)
            {
                yield return new ActionStep { Delay = 2000, Label = StringTable.HealthUpgradeEffect(), Callback = () => TryRaiseHealth(building) };
                if (building.EnhanceCount < 2)
                {
                    yield return new ActionStep { Delay = 500, Label = StringTable.RangeUpgradeEffect(), Callback = () => TryRaiseRange(building) };
                }

                yield break;
            }

            if (strategy == SpawnKind.Defend || strategy == SpawnKind.Repair)
            {
                // The tier step's cost rises with the current tier: at tier 3 the base is 2000 +
                // 600 = 2600 before Damping.
                yield return new ActionStep { Delay = 2000 + (building.Tier() * 200), Label = StringTable.TierUpgradeEffect(), Callback = () => TryRaiseTier(building) };
                if (building.EnhanceCount < 2)
                {
                    yield return new ActionStep { Delay = 500, Label = StringTable.RangeUpgradeEffect(), Callback = () => TryRaiseRange(building) };
                }

                yield return new ActionStep { Delay = 2000, Label = StringTable.HealthUpgradeEffect(), Callback = () => TryRaiseHealth(building) };
                if (ShouldTryCrit(building, strategy))
                {
                    yield return new ActionStep { Delay = 750, Label = StringTable.CritUpgradeEffect(), Callback = () => TryRaiseCritChance(building) };
                }

                yield break;
            }

            if (building.EnhanceCount < 2)
            {
                yield return new ActionStep { Delay = 500, Label = StringTable.RangeUpgradeEffect(), Callback = () => TryRaiseRange(building) };
            }

            yield return new ActionStep { Delay = 2000 + (building.Tier() * 200), Label = StringTable.TierUpgradeEffect(), Callback = () => TryRaiseTier(building) };
            yield return new ActionStep { Delay = 2000, Label = StringTable.HealthUpgradeEffect(), Callback = () => TryRaiseHealth(building) };
            if (ShouldTryCrit(building, strategy))
            {
                yield return new ActionStep { Delay = 750, Label = StringTable.CritUpgradeEffect(), Callback = () => TryRaiseCritChance(building) };
            }
        }

        /// <summary>
        /// Each TryRaise helper compares one stat before and after the upgrade call. A building
        /// that is already capped reports false, and TryApplyActions then charges nothing.
        /// </summary>
        private static bool TryRaiseRange(Building building)
        {
            int before = building.EnhanceCount;
            building.UpgradeRange(true, false);
            return building.EnhanceCount > before;
        }

        private static bool TryRaiseAttackSpeed(Building building)
        {
            float before = building.Speed();
            building.UpgradeSpeed(true);
            return building.Speed() > before;
        }

        private static bool TryRaiseHealth(Building building)
        {
            long before = building.MaxHealth();
            building.UpgradeFirepower(true, false);
            return building.MaxHealth() > before;
        }

        private static bool TryRaiseAttack(Building building)
        {
            long before = building.Attack();
            building.Upgrade(true);
            return building.Attack() > before;
        }

        private static bool TryRaiseTier(Building building)
        {
            int before = building.Tier();
            building.UpgradeDamage(true, false);
            return building.Tier() > before;
        }

        private static bool TryRaiseCritChance(Building building)
        {
            float before = building.Speed();
            building.UpgradeSpeed(true, false);
            return building.Speed() > before;
        }

        /// <summary>
        /// Offers the extra step only while Speed() is below CritChanceCap, and then only with
        /// probability 25 percent for Defend, 20 percent for Repair and 15 percent otherwise.
        /// </summary>
        private bool ShouldTryCrit(Building building, SpawnKind strategy)
        {
            if (building == null)
            {
                return false;
            }

            if (building.Speed() >= CritChanceCap)
            {
                return false;
            }

            float chance;
            switch (strategy)
            {
                case SpawnKind.Defend:
                    chance = 0.25f;
                    break;
                case SpawnKind.Repair:
                    chance = 0.2f;
                    break;
                default:
                    chance = 0.15f;
                    break;
            }

            return _random.NextDouble() < chance;
        }

        /// <summary>
        /// A cell is valid when it is on the grid, holds no building, is free on the grid, is not
        /// next to a path tile, and lies within the Manhattan range of the slot origin.
        /// </summary>
        private bool IsValidPlacement(Point cell, Point origin, int range)
        {
            if (_world.Grid == null)
            {
                return false;
            }

            if (cell.X < 0 || cell.Y < 0 || cell.X >= _world.Grid.Width() || cell.Y >= _world.Grid.Height())
            {
                return false;
            }

            if (_world.BuildingsByCell.ContainsKey(cell))
            {
                return false;
            }

            if (!_world.Grid.IsFree(cell.X, cell.Y))
            {
                return false;
            }

            // Radius 1 checks the 3×3 block, diagonals included, so buildings never touch a path
            // tile even at a corner.
            if (IsNearPath(cell, 1))
            {
                return false;
            }

            // The range is never below 3. A requested range of 2 still allows cells at Manhattan
            // distance 3, such as (2, 1) from the origin.
            if (Math.Abs(cell.X - origin.X) + Math.Abs(cell.Y - origin.Y) > Math.Max(3, range))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the (2r+1)² cells around the given cell against the path tiles. A grid without
        /// path tiles never counts as near a path.
        /// </summary>
        private bool IsNearPath(Point cell, int radius)
        {
            if (_world.Grid == null || _world.Grid.PathTiles == null || _world.Grid.PathTiles.Count == 0)
            {
                return false;
            }

            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    if (_world.Grid.PathTiles.Contains(new Point(cell.X + dx, cell.Y + dy)))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Disables a slot once. It removes the tile from the decor bounds and the level's spawn
        /// areas, announces the loss and syncs peers when hosting. The run ends when no slot is
        /// left; otherwise the last-stand check runs.
        /// </summary>
        private void ReleaseSlot(ActorState tower, Point position)
        {
            if (!tower.IsEnabled)
            {
                return;
            }

            tower.IsEnabled = false;
            _world.Grid?.DecorBounds.Remove(position);
            _world.ActiveLevel?.RemoveSpawnArea(position);
            _world.Messages.Add(StringTable.SlotLostPrefix() + position.X + StringTable.SlotLostSeparator() + position.Y + StringTable.SlotLostSuffix());
            _world.MessageTimes.Add(0f);
            // Computed before the network send so peers learn in the same message whether the run
            // is over.
            bool allSlotsLost = _tileRoster.Values.All(slot => !slot.IsEnabled);
            if (_world.ActiveDialog != null && _world.ActiveDialog.IsHost)
            {
                _world.ActiveDialog.SendSlotReleased(position, allSlotsLost);
            }

            if (allSlotsLost)
            {
                _world.EndRun();
                return;
            }

            TriggerLastStand();
        }

        /// <summary>
        /// When exactly one enabled slot remains, runs once to give every live, acting building
        /// mapped to that slot the last-stand bonus. It stores the slot origin so later core
        /// buildings there receive it too.
        /// </summary>
        private void TriggerLastStand()
        {
            if (_endgamePhaseTransitionDone)
            {
                return;
            }

            ActorState lastSlot = null;
            int activeSlots = 0;
            foreach (ActorState tower in _tileRoster.Values)
            {
                if (tower.IsEnabled)
                {
                    activeSlots++;
                    lastSlot = tower;
                }
            }

            // With two or more slots still enabled this returns without setting the done flag, so
            // a later slot loss tries again.
            if (activeSlots != 1)
            {
                return;
            }

            _endgamePhaseTransitionDone = true;
            _endgameHomeTile = lastSlot.Origin;
            int boostedBuildings = 0;
            foreach (Building building in _world.BuildingsByCell.Values)
            {
                if (building != null
                    && building.HasHealth()
                    && building.CanAct()
                    && _userTiles.TryGetValue(building.CurrentIndex, out Point coordinate)
                    && coordinate == lastSlot.Origin)
                {
                    ApplyLastStandBonus(building);
                    boostedBuildings++;
                }
            }

            _world.Messages.Add(
                StringTable.LastStandPrefix() + boostedBuildings +
                StringTable.LastStandAttackLabel() + LastStandAttackBonus +
                StringTable.LastStandHealthLabel() + LastStandHealthBonus +
                StringTable.LastStandSuffix());
            _world.MessageTimes.Add(0f);
        }

        /// <summary>
        /// Writes Attack() + 50 through Experience(...) and adds 10000 to Health. MaxHealth is set
        /// from the raised health plus another 10000: health 500 becomes 10500 and max health
        /// 20500. Floating text and spiral particles mark the building.
        /// </summary>
        private void ApplyLastStandBonus(Building building)
        {
            building.Experience(building.Attack() + LastStandAttackBonus);
            building.Health(building.Health() + LastStandHealthBonus);
            building.MaxHealth(building.Health() + LastStandHealthBonus);
            Vector2 position = building.GetCenter();
            FloatingTextManager.Show(building.CurrentIndex + StringTable.LastStandTextSuffix(), StringTable.LastStandTextKey(), position + new Vector2(0f, -40f), Color.OrangeRed, false, false, null, false, false, 1f, false, 0f);
            GameSession.GetInstance().GetParticleSystem().SpawnSpiralParticles(position, 15, Color.OrangeRed, 1f);
        }

        /// <summary>
        /// Returns half of a kind's template Cost rounded up, with a minimum of 1, and caches it.
        /// Cost 300 gives 150 and Cost 1 gives 1. Blank names and kinds without a template give
        /// int.MaxValue, which callers treat as unbuildable.
        /// </summary>
        private int GetBuildCost(string invocation)
        {
            if (string.IsNullOrWhiteSpace(invocation))
            {
                return int.MaxValue;
            }

            if (_accessoryCostCache.TryGetValue(invocation, out int cachedCost))
            {
                return cachedCost;
            }

            Building template = Building.Create(invocation);
            int baseCost = Math.Max(0, template?.Cost ?? int.MaxValue);
            // int.MaxValue is passed through unhalved so the unbuildable marker survives. Any
            // other value, 0 included, becomes at least 1.
            int issueCost = baseCost == int.MaxValue ? int.MaxValue : Math.Max(1, (int)MathF.Ceiling(baseCost * 0.5f));
            _accessoryCostCache[invocation] = issueCost;
            return issueCost;
        }

        /// <summary>
        /// One upgrade option: Delay is the base cost before Damping scaling, Label the effect sent
        /// to peers, and Callback runs the upgrade and reports whether the stat rose.
        /// </summary>
        private readonly struct ActionStep
        {
            public int Delay { get; init; }
            public string Label { get; init; }
            public Func<bool> Callback { get; init; }
        }
    }
}
