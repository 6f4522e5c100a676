/*
 * Places buildings from build mode when the mouse clicks a grid tile, draws the placement preview,
 * and keeps per-player boost and block state keyed by player id, where -500 means no target. A
 * left click passes a chain of rejections before a GameContext is charged for, initialized and
 * stored in Cells. The Boost methods raise integer counters in dictionaries, ResetTimedBoosts
 * counts them down, and the Is*Boosted and Get*Factor queries read them. The Block methods add ids
 * to sets. Nearly every outcome adds one entry to Messages and a 0 to LogTimes, keeping both lists
 * the same length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Boss;
using EvvaBex;
using Game.Ui;
using Gameplay.Ui;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{

    /// <summary>
    /// Acts only in build mode and only on the frame the left button goes down. Each rejection adds
    /// a message, and most also leave build mode. A click that passes is paid with gold or with the
    /// held item (ParticleFactory), and the building is registered in Cells. The method then plays
    /// the build sound and sends the placement to ActiveBattle.
    /// </summary>
    public void ProcessLeftClick()
    {
        if (Board.IsBuildMode())
        {
            MouseState mouse = MouseInput.GetState();
            Vector2 mouseWorldPos = Camera.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            Point mouseGridPos = ToTileCoordinate(mouseWorldPos);

            // This bounds check returns before SkipNextClick is looked at, so clicks off the map
            // neither place anything nor clear that flag.
            if (mouseGridPos.X < 0 || mouseGridPos.X >= tileMap.Width() || mouseGridPos.Y < 0 || mouseGridPos.Y >= tileMap.Height()) return;
            // While SkipNextClick is set, no click places anything. The flag clears only on a
            // frame where the button is up, and that frame also returns, so the next real press is
            // the first one counted.
            if (Board.SkipNextClick) { if (mouse.LeftButton == ButtonState.Released) Board.SkipNextClick = false; return; }

            // Comparing with PreviousMouse makes a held button place once, not once per frame.
            if (mouse.LeftButton == ButtonState.Pressed && PreviousMouse.LeftButton == ButtonState.Released)
            {
                KeyboardState keyboard = Keyboard.GetState();
                // Shift only matters after a gold-paid placement, where it keeps build mode on for
                // more placements.
                bool shiftHeld = keyboard.IsKeyDown(Keys.LeftShift) || keyboard.IsKeyDown(Keys.RightShift);

                if (Board.SelectedType() == Localization.LocalizedText.fJ())
                {
                    // On the loading screen any cell of this type blocks a second one, whoever
                    // owns it. Otherwise only cells matching IsOwnedActiveTower count.
                    bool alreadyBuilt = IsLoadingScreen() ? Cells.Values.Any(cell => cell.BuildingType == Localization.LocalizedText.fJ()) : Cells.Values.Any(IsOwnedActiveTower);
                    if (alreadyBuilt) { var message = IsLoadingScreen() ? Localization.LocalizedText.Hp() : Localization.LocalizedText.HP(); Messages.Add(message); LogTimes.Add(0.0f); Board.SetBuildMode(false); return; }
                }
                if (Board.SelectedType() == Localization.LocalizedText.ee() && Cells.Values.Any(IsOwnedTypeA))
                {
                    Messages.Add(Localization.LocalizedText.HQ()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return;
                }


                // maxCount is also reused further down to cap AttackDamage. GetCostMultiplier
                // gives 2 for ids added by MarkSelected, otherwise 1. For example, an unmarked
                // player who already owns one active spawn is refused with the single-limit
                // message.
                int ownedCount = Cells.Values.Count(IsOwnedActiveSpawn);
                int maxCount = GetCostMultiplier(Player.Id());
                if (Board.SelectedType() == Localization.LocalizedText.eV() && ownedCount >= maxCount)
                {
                    Messages.Add(maxCount == 1 ? Localization.LocalizedText.HR() : Localization.LocalizedText.Hq());
                    LogTimes.Add(0.0f);
                    Board.SetBuildMode(false);
                    return;
                }

                int heroMatchCount = Cells.Values.Count(IsOwnedHeroMatch);
                // At most 3 owned cells matching IsOwnedHeroMatch; a fourth is refused.
                if (Board.SelectedType() == Localization.LocalizedText.Hr()) { if (heroMatchCount >= 3) { Messages.Add(Localization.LocalizedText.HS()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return; } }

                if (Board.SelectedType() == Localization.LocalizedText.Hs()) { if (Cells.Values.Any(IsOwnedBossMatch)) { Messages.Add(Localization.LocalizedText.HT()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return; } }
                // While HasLevel is true every special-action kind is refused outright, before the
                // count check below.
                if (HasLevel() && IsSpecialAction(Board.SelectedType())) { Messages.Add(Localization.LocalizedText.Ht()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return; }

                // Otherwise at most 3 owned music objects are allowed, and the message splices in
                // the kind's label from GetSpecialLabel.
                if (IsSpecialAction(Board.SelectedType()) && Cells.Values.Count(IsOwnedMusicObject) >= 3)
                {
                    Messages.Add(Localization.LocalizedText.HU() + GetSpecialLabel(Board.SelectedType()) + Localization.LocalizedText.Hu()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return;
                }

                // The player's tile comes from integer division of the position by the tile size.
                Point playerTile = new((int)(Player.Position.X / tileMap.TileSize()), (int)(Player.Position.Y / tileMap.TileSize()));
                // Manhattan reach of 10 tiles. With the player on (5,5), a click on (12,8) gives
                // 7+3=10 and is allowed, while (12,9) gives 11 and is ignored with no message.
                // Tiles that are unbuildable or already in Cells are also ignored silently.
                if (Math.Abs(mouseGridPos.X - playerTile.X) + Math.Abs(mouseGridPos.Y - playerTile.Y) <= 10)
                {
                    // One building per grid point. Dictionary.Add further down would throw on a
                    // duplicate key, so this check has to come first.
                    if (tileMap.IsBuildable(mouseGridPos.X, mouseGridPos.Y) && !Cells.ContainsKey(mouseGridPos))
                    {


                        // These four refusals keep build mode on so another tile can be tried. The
                        // HasLevel/CanPlaceUnits refusal just below does leave build mode.
                        if (IsOccupied(mouseGridPos)) { Messages.Add(Localization.LocalizedText.HV()); LogTimes.Add(0.0f); return; }
                        // Placement is refused while CanPlaceUnits is true unless IsDefending is
                        // set.
                        if (CanPlaceUnits() && !IsDefending) { Messages.Add(Localization.LocalizedText.Hv()); LogTimes.Add(0.0f); return; }
                        if (IsPlacementBlocked(mouseGridPos, Player.Id())) { Messages.Add(Localization.LocalizedText.HW()); LogTimes.Add(0.0f); return; }
                        if (IsTileOutside(mouseGridPos)) { Messages.Add(Localization.LocalizedText.Hw()); LogTimes.Add(0.0f); return; }
                        if ((HasLevel() || CanPlaceUnits()) && Board.SelectedType() == Localization.LocalizedText.Hs()) { Messages.Add(CanPlaceUnits() ? Localization.LocalizedText.Hx() : Localization.LocalizedText.HX()); LogTimes.Add(0.0f); Board.SetBuildMode(false); return; }
                        // Pixel position of the tile's top-left corner, passed to GameContext as
                        // integers.
                        Vector2 tilePosition = new(mouseGridPos.X * tileMap.TileSize(), mouseGridPos.Y * tileMap.TileSize());
                        GameContext building;
                        // For these two types the selected texture goes in as the fifth
                        // constructor argument. Every other type gets it as the fourth.
                        if (Board.SelectedType() == Localization.LocalizedText.HY() || Board.SelectedType() == Localization.LocalizedText.Hy())
                            building = new GameContext((int)tilePosition.X, (int)tilePosition.Y, Board.SelectedType(), null, Board.SelectedTexture());
                        else
                            building = new GameContext((int)tilePosition.X, (int)tilePosition.Y, Board.SelectedType(), Board.SelectedTexture(), null);
                        // When the held item's ItemId equals the selected type, the item pays
                        // instead of gold and the gold check is skipped.
                        bool fromItem = ParticleFactory != null && ParticleFactory.ItemId() == Board.SelectedType();
                        if (fromItem || Player.Gold >= building.Cost())
                        {
                            // Placing a spawn-type building raises AttackDamage by one, up to
                            // maxCount, whether paid by gold or by item.
                            if (building.BuildingType == Localization.LocalizedText.eV() && AttackDamage < maxCount) { AttackDamage++; }
                            // A gold-paid ER building also needs at least defaultCapacity gold on
                            // hand. Only Cost() is deducted, but each such purchase raises the
                            // threshold by 1000. A refusal here returns with build mode still on.
                            if (!fromItem && building.BuildingType == Localization.LocalizedText.ER())
                            {
                                if (Player.Gold < defaultCapacity)
                                {
                                    Messages.Add(Localization.LocalizedText.HZ());
                                    LogTimes.Add(0f);
                                    return;
                                }
                                defaultCapacity += 1000;
                            }
                            // Gold is deducted only after every check has passed.
                            if (!fromItem) Player.Gold -= building.Cost();
                            // Tile and Initialize run before the building enters Cells; the scale
                            // follows cameraZoom only when ScoreChanged is set.
                            building.SetTile(mouseGridPos);
                            building.Initialize();
                            if (ScoreChanged) building.SetScale(cameraZoom);
                            Cells.Add(mouseGridPos, building);
                            // The hero link is set only when IsWorldReady is true.
                            if (IsWorldReady()) building.SetHero(Hero);
                            if (fromItem)
                            {
                                // The item leaves the inventory, but ParticleFactory is still read
                                // for the message and the lullaby roll until it is cleared below.
                                Player.Items().Remove(ParticleFactory);
                                Messages.Add(Localization.LocalizedText.Hz() + ParticleFactory.Name() + Localization.LocalizedText.hA() + building.BuildingType + Localization.LocalizedText.ha());
                                int lullabyCount = Hero?.CountTrait(ItemTrait.GoblinLullaby) ?? 0;
                                // Chance is 0.3 per GoblinLullaby stack, capped at 0.9. One stack
                                // gives 0.3, two give 0.6, and four would give 1.2 but are held to
                                // 0.9.
                                if (lullabyCount > 0 && Rng.NextDouble() < Math.Min(0.9, 0.3f * lullabyCount))
                                {
                                    ItemRegistry.ItemDefinition definition = ItemRegistry.Find(ParticleFactory.ItemId());
                                    if (definition != null)
                                    {
                                        // The copy is made at tier 1 or higher. If TryAddItem
                                        // fails, it is dropped on the ground at the hero's
                                        // position, or at the player's if there is no hero.
                                        f.Item copy = ItemRegistry.Create(definition, Math.Max(1, ParticleFactory.Tier()));
                                        Vector2 dropPosition = Hero?.Position ?? Player.Position;
                                        if (!Player.TryAddItem(copy)) DroppedItems.Add(new DroppedItem(copy, dropPosition, copy.Rarity()));
                                        StopArena();
                                        Particles()?.SpawnGlowingSpiralParticles(dropPosition, 10, new Color(255, 215, 90), 1f);
                                        FloatingText.Spawn(Localization.LocalizedText.hB(), Localization.LocalizedText.hb(), dropPosition + new Vector2(0f, -170f), new Color(255, 215, 90), false, false, null, false, false, 1.3f);
                                        Messages.Add(Localization.LocalizedText.hC() + copy.Name() + Localization.LocalizedText.hc());
                                        LogTimes.Add(0f);
                                    }
                                }
                                // This time entry matches the placement message added before the
                                // lullaby roll, so Messages and LogTimes stay the same length.
                                LogTimes.Add(0.0f);
                                // Item placements always end build mode and clear the held item.
                                // Gold placements end it only when shift is not held.
                                ParticleFactory = null; StopArena(); Board.SetBuildMode(false);
                                int engineerStacks = Hero?.EngineerStacks ?? 0;
                                // Each engineer stack gives three level-ups; for example, 2 stacks
                                // call LevelUp(false, true) six times. The message then reports
                                // the resulting Level.
                                if (engineerStacks > 0) { int step; for (step = 0; step < engineerStacks * 3; step++) building.LevelUp(false, true); Vector2 center = building.Center(); Particles()?.SpawnDivinePillar(center, 40, Color.White, new Color(255, 200, 90), 560f, 60f); Particles()?.SpawnShockwaveRing(center, 400f, new Color(255, 200, 90), 0.7f, 12f); Messages.Add(Localization.LocalizedText.hD() + building.BuildingType + Localization.LocalizedText.hd() + building.Level + Localization.LocalizedText.bS()); LogTimes.Add(0.0f); }
                            }
                            else if (!shiftHeld) Board.SetBuildMode(false);
                            // The sound is placed at the building, heard relative to the camera,
                            // with 5000 as the distance argument.
                            SoundPlayer.Play(Instance().Hud.BuildSound(), 3.7f, building.WorldPosition, Camera.Position(), 5000f);
                            // Placement is sent only when ActiveBattle is non-null, carrying the
                            // new building's Id, ScoreChanged and the zoom.
                            ActiveBattle?.SendPlacement(mouseGridPos, Board.SelectedType(), Player.Id(), building.Id, ScoreChanged, cameraZoom);
                        }
                        else { Messages.Add(Localization.LocalizedText.hE() + Board.SelectedType()); LogTimes.Add(0.0f); }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns 0 for the no-target id and for any player other than activeLayer. While the Wave
    /// countdown is positive it returns -50, and once TickRitual has set IsWaveActive it returns
    /// 100.
    /// </summary>
    internal int GetAttackModifier(int playerId)
    {
        if (IsNoTarget(playerId)) return 0;
        if (playerId != activeLayer) return 0;
        if (Wave > 0) return -50;
        if (IsWaveActive) return 100;
        return 0;
    }

    /// <summary>
    /// Only the first call acts while IsRespawning is set. It makes playerId the activeLayer and
    /// starts a 10-step countdown in Wave.
    /// </summary>
    internal void BeginRitual(int playerId)
    {
        if (IsRespawning) return;
        IsRespawning = true; activeLayer = playerId; Wave = 10; IsWaveActive = false;
        Messages.Add(Localization.LocalizedText.he());
        LogTimes.Add(0.0f);
    }

    internal bool IsRitualActive()
    {
        return IsRespawning;
    }

    /// <summary>
    /// Each call lowers Wave by one. The call that reaches 0 sets IsWaveActive and posts the
    /// message, and later calls do nothing, so ten calls after BeginRitual finish the countdown.
    /// </summary>
    private void TickRitual()
    {
        if (Wave <= 0) return;
        Wave--;
        if (Wave == 0)
        {
            IsWaveActive = true;
            Messages.Add(Localization.LocalizedText.hF());
            LogTimes.Add(0.0f);
        }
    }

    /// <summary>
    /// Ignores the no-target id and raises the counter to at least 1 without lowering a larger one:
    /// a missing entry becomes 1, while an existing 3 stays 3. IsRangeBoosted and RollCritical read
    /// this cooldowns dictionary.
    /// </summary>
    internal void BoostRange(int playerId)
    {
        if (playerId == -500) return;
        cooldowns[playerId] = Math.Max(GetOrZero(cooldowns, playerId), 1);
        Messages.Add(Localization.LocalizedText.hf());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same pattern on countByKind, which IsSpeedBoosted and GetSlowFactor read.
    /// </summary>
    internal void BoostSpeed(int playerId)
    {
        if (playerId == -500) return;
        countByKind[playerId] = Math.Max(GetOrZero(countByKind, playerId), 1);
        Messages.Add(Localization.LocalizedText.hG());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same pattern on damageByEntity, which IsDamageBoosted and GetDamageFactor read.
    /// </summary>
    internal void BoostDamage(int playerId)
    {
        if (playerId == -500) return;
        damageByEntity[playerId] = Math.Max(GetOrZero(damageByEntity, playerId), 1);
        Messages.Add(Localization.LocalizedText.hg());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same pattern on costByKind, which IsCooldownBoosted reads.
    /// </summary>
    internal void BoostCooldown(int playerId)
    {
        if (playerId == -500) return;
        costByKind[playerId] = Math.Max(GetOrZero(costByKind, playerId), 1);
        Messages.Add(Localization.LocalizedText.hH());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same pattern on rangeByEntity, which IsArmorBoosted and GetArmorFactor read.
    /// </summary>
    internal void BoostArmor(int playerId)
    {
        if (playerId == -500) return;
        rangeByEntity[playerId] = Math.Max(GetOrZero(rangeByEntity, playerId), 1);
        Messages.Add(Localization.LocalizedText.hh());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Adding the id to lockedIds lets CanTriggerEffect fire for it, and zeroing its ready time
    /// makes the first trigger pass at once. Each living building of that owner then loses 10%,
    /// rounded up with a minimum of 1 and floored at 0: health 25 loses 3, health 5 loses 1.
    /// </summary>
    internal void ApplyFreezeDebuff(int playerId)
    {
        if (playerId == -500) return;
        lockedIds.Add(playerId);
        cooldowns2[playerId] = 0.0;
        foreach (var building in Cells.Values)
        {
            if (building.OwnerId == playerId && building.Health() > 0)
            {
                int loss = Math.Max(1, (int)Math.Ceiling(building.Health() * 0.1f));
                building.SetHealth(Math.Max(0L, building.Health() - loss));
            }
        }
        Messages.Add(Localization.LocalizedText.hI());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same counter pattern on limitByKind, which IsShieldBoosted reads.
    /// </summary>
    internal void BoostShield(int playerId, int amount)
    {
        if (playerId == -500) return;
        limitByKind[playerId] = Math.Max(GetOrZero(limitByKind, playerId), 1);
        Messages.Add(Localization.LocalizedText.hi());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Same as the freeze damage but 15%: health 100 drops to 85, and health 3 loses ceil(0.45)=1.
    /// This one has no no-target check, so -500 only matches buildings with that OwnerId.
    /// </summary>
    internal void ApplyDecayDebuff(int playerId)
    {
        foreach (var building in Cells.Values)
        {
            if (building.OwnerId == playerId && building.Health() > 0)
            {
                int loss = Math.Max(1, (int)Math.Ceiling(building.Health() * 0.15f));
                building.SetHealth(Math.Max(0L, building.Health() - loss));
            }
        }
        Messages.Add(Localization.LocalizedText.hJ());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Each Block method ignores the no-target id and adds the player to its own collection.
    /// activeIds and ActiveIds are different members, as are lockedIds and LockedIds.
    /// </summary>
    internal void BlockRange(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        activeIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hj());
        LogTimes.Add(0.0f);
    }

    internal void BlockSpeed(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        ActiveIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hK());
        LogTimes.Add(0.0f);
    }

    internal void BlockDamage(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        CompletedIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hk());
        LogTimes.Add(0.0f);
    }

    internal void BlockArmor(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        FailedIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hL());
        LogTimes.Add(0.0f);
    }

    internal void BlockCooldown(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        SeenIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hl());
        LogTimes.Add(0.0f);
    }

    internal void BlockShield(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        LockedIds.Add(playerId);
        Messages.Add(Localization.LocalizedText.hM());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Adds at least 1 stack even when amount is 0 or negative. The message shows stacks × 2, the
    /// percentage ApplyGoldInterest pays per stack.
    /// </summary>
    internal void AddCooldownBonus(int playerId, int amount)
    {
        if (IsNoTarget(playerId)) return;
        StackCounts[playerId] = GetStackCount(playerId) + Math.Max(1, amount);
        Messages.Add(Localization.LocalizedText.hm() + GetStackCount(playerId) * 2 + Localization.LocalizedText.hN());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Resist level is capped at 4: level 3 plus amount 2 gives 4, and the message shows 40.
    /// </summary>
    internal void AddDamageBonus(int playerId, int amount)
    {
        if (IsNoTarget(playerId)) return;
        int level = Math.Min(4, GetResistLevel(playerId) + Math.Max(1, amount));
        ResistLevels[playerId] = level;
        Messages.Add(Localization.LocalizedText.hn() + level * 10 + Localization.LocalizedText.hO());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// A BuffCounts entry is one of the counters ResetTimedBoosts counts down.
    /// </summary>
    internal void BoostTargeting(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        BuffCounts[playerId] = Math.Max(GetOrZero(BuffCounts, playerId), 1);
        Messages.Add(Localization.LocalizedText.ho());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Acts only when playerId is the local player's id, and only sets HasPendingAction.
    /// </summary>
    internal void MarkPrimaryTarget(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        if (Player == null || playerId != Player.Id()) return;
        HasPendingAction = true;
        Messages.Add(Localization.LocalizedText.hP());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Takes 25% of the hero's max health, at least 1, but never leaves less than 1 health, and
    /// reports the amount actually lost. With max 200 and health 30, the drain of 50 is clamped to
    /// health 1, so 29 is lost.
    /// </summary>
    internal void DrainPlayerGold(int playerId)
    {
        if (IsNoTarget(playerId)) return;
        if (Player == null || playerId != Player.Id()) return;
        Hero hero = Hero;
        if (hero == null || hero.IsDead())
        {
            Messages.Add(Localization.LocalizedText.hp());
            LogTimes.Add(0.0f);
            return;
        }
        long drain = Math.Max(1L, (long)(hero.GetMaxHealth() * 0.25));
        long before = hero.GetHealth();
        hero.SetHealth(Math.Max(1L, hero.GetHealth() - drain));
        long lost = before - hero.GetHealth();
        FloatingText.Spawn(Localization.LocalizedText.hQ() + hero.GetLevel() + Localization.LocalizedText.hq(), Localization.LocalizedText.bZ() + lost + Localization.LocalizedText.hR(), hero.Position + new Vector2(40f, -150f), new Color(220, 60, 60), false, false, null, false);
        Messages.Add(Localization.LocalizedText.hr() + lost + Localization.LocalizedText.hS());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Uses hero.GetLevel() as the owner id for both the IsSeen check and the building match.
    /// Active buildings within 600 units of the hero (compared as squared distance, 360000) get
    /// BuffTimer set to 5.
    /// </summary>
    internal void BuffNearbyUnits()
    {
        Hero hero = Hero;
        if (hero == null || hero.IsDead()) return;
        if (!IsSeen(hero.GetLevel())) return;
        if (Cells == null) return;
        foreach (var building in Cells.Values)
        {
            if (building == null || !building.IsActive()) continue;
            if (building.OwnerId != hero.GetLevel()) continue;
            if (Vector2.DistanceSquared(building.Center(), hero.Position) > 600f * 600f) continue;
            building.BuffTimer = 5f;
        }
    }

    public Rectangle ViewArea()
    {
        return minimapBounds;
    }

    private void SetViewArea(Rectangle area)
    {
        minimapBounds = area;
    }

    /// <summary>
    /// Pays 2% of current gold per stack, truncated, and clamped to int.MaxValue minus Gold so the
    /// addition cannot overflow. 1000 gold with 3 stacks gives 60, while 20 gold with 1 stack gives
    /// 0.4, which truncates to 0 and returns with no message.
    /// </summary>
    private void ApplyGoldInterest()
    {
        if (Player == null) return;
        int tiers = GetStackCount(Player.Id());
        if (tiers <= 0 || Player.Gold <= 0)
            return;

        // 2% of your current balance per tier
        int interest = (int)Math.Min((double)Player.Gold * 0.02 * tiers, int.MaxValue - Player.Gold);
        if (interest <= 0) return;

        Player.Gold += interest;
        Messages.Add(Localization.LocalizedText.hm() + interest + Localization.LocalizedText.Bm());
        LogTimes.Add(0.0f);
    }

    /// <summary>
    /// Each Is*Boosted query is true while its counter is above zero, that is, until
    /// ResetTimedBoosts removes the entry.
    /// </summary>
    internal bool IsCooldownBoosted(int playerId)
    {
        return GetOrZero(costByKind, playerId) > 0;
    }

    internal bool IsDamageBoosted(int playerId)
    {
        return GetOrZero(damageByEntity, playerId) > 0;
    }

    internal bool IsArmorBoosted(int playerId)
    {
        return GetOrZero(rangeByEntity, playerId) > 0;
    }

    internal bool IsShieldBoosted(int playerId)
    {
        return GetOrZero(limitByKind, playerId) > 0;
    }

    internal bool IsRangeBoosted(int playerId)
    {
        return GetOrZero(cooldowns, playerId) > 0;
    }

    internal bool IsSpeedBoosted(int playerId)
    {
        return GetOrZero(countByKind, playerId) > 0;
    }

    /// <summary>
    /// Scales by 0.7 while the speed counter is active, and by 1 otherwise or for the no-target id.
    /// </summary>
    internal float GetSlowFactor(int playerId)
    {
        return IsNoTarget(playerId) ? 1f : IsSpeedBoosted(playerId) ? 0.7f : 1f;
    }

    internal bool IsSelected(int playerId)
    {
        return visitedCells.Contains(playerId);
    }

    /// <summary>
    /// Also refreshes IsPurchased for the local player. A marked id gets multiplier 2, which
    /// doubles its spawn cap in ProcessLeftClick.
    /// </summary>
    internal void MarkSelected(int playerId)
    {
        if (playerId == -500) return;
        visitedCells.Add(playerId);
        IsPurchased = Player != null && visitedCells.Contains(Player.Id());
    }

    internal int GetCostMultiplier(int playerId)
    {
        return IsSelected(playerId) ? 2 : 1;
    }

    /// <summary>
    /// The four kinds that ProcessLeftClick limits by HasLevel and by the music-object count.
    /// </summary>
    internal static bool IsSpecialAction(string kind)
    {
        return kind == Localization.LocalizedText.Ek() || kind == Localization.LocalizedText.EL() || kind == Localization.LocalizedText.El() || kind == Localization.LocalizedText.hs();
    }

    /// <summary>
    /// Maps each special kind to its display label and returns any other kind unchanged.
    /// </summary>
    internal static string GetSpecialLabel(string kind)
    {
        return kind == Localization.LocalizedText.Ek() ? Localization.LocalizedText.hT() : kind == Localization.LocalizedText.EL() ? Localization.LocalizedText.ht() : kind == Localization.LocalizedText.El() ? Localization.LocalizedText.hU() : kind == Localization.LocalizedText.hs() ? Localization.LocalizedText.hu() : kind;
    }

    /// <summary>
    /// -500 is the id that every per-player method here ignores or treats as neutral.
    /// </summary>
    private static bool IsNoTarget(int playerId)
    {
        return playerId == -500;
    }

    internal float GetDamageFactor(int playerId)
    {
        return IsNoTarget(playerId) ? 1f : IsDamageBoosted(playerId) ? 0.85f : 1f;
    }

    internal float GetArmorFactor(int playerId)
    {
        return IsNoTarget(playerId) ? 1f : IsArmorBoosted(playerId) ? 0.9f : 1f;
    }

    /// <summary>
    /// An 8% roll, made only while the range counter is active for that player.
    /// </summary>
    internal bool RollCritical(int playerId)
    {
        return !IsNoTarget(playerId) && IsRangeBoosted(playerId) && Rng.NextDouble() < 0.08;
    }

    /// <summary>
    /// Fires at most once every 6 seconds per player, and only for ids in lockedIds. A true result
    /// also sets the next ready time, so call it only when the effect will really run: a pass at
    /// 10s blocks until 16s, so 15s fails and 16s passes.
    /// </summary>
    internal bool CanTriggerEffect(int playerId)
    {
        if (IsNoTarget(playerId) || !lockedIds.Contains(playerId)) return false;
        double now = Elapsed().TotalSeconds;
        double readyAt;
        // A player with no stored time counts as ready from 0.
        readyAt = cooldowns2.TryGetValue(playerId, out readyAt) ? readyAt : 0;
        if (now < readyAt) return false;
        cooldowns2[playerId] = now + 6.0;
        return true;
    }

    /// <summary>
    /// Each call counts every entry in the seven counter dictionaries down by one. A boost set to 1
    /// therefore ends on the next call.
    /// </summary>
    private void ResetTimedBoosts()
    {
        ApplyUpgrades(cooldowns);
        ApplyUpgrades(countByKind);
        ApplyUpgrades(damageByEntity);
        ApplyUpgrades(costByKind);
        ApplyUpgrades(rangeByEntity);
        ApplyUpgrades(limitByKind);
        ApplyUpgrades(BuffCounts);
    }

    private static int GetOrZero(Dictionary<int, int> values, int key)
    {
        return !values.TryGetValue(key, out var value) ? 0 : value;
    }

    /// <summary>
    /// Keys are copied with ToList because removing or changing entries while enumerating the live
    /// key collection would throw.
    /// </summary>
    private static void ApplyUpgrades(Dictionary<int, int> values)
    {
        if (values.Count == 0)
            return;
        foreach (var key in values.Keys.ToList())
        {
            int remaining = values[key] - 1;
            if (remaining <= 0)
                values.Remove(key);
            else
                values[key] = remaining;
        }
    }

    /// <summary>
    /// Leaving build mode with a held item only clears ParticleFactory. The item stays in the
    /// inventory, since it is removed only on placement.
    /// </summary>
    public void HandleRightClick(MouseState mouse)
    {
        // cancel build mode if player right clicks with mouse and in build mode
        if (Board.IsBuildMode() && mouse.RightButton == ButtonState.Pressed && PreviousMouse.RightButton == ButtonState.Released)
        {
            Board.SetBuildMode(false);
            if (ParticleFactory != null) { Messages.Add(Localization.LocalizedText.Hz() + ParticleFactory.Name() + Localization.LocalizedText.hV()); LogTimes.Add(0.0f); ParticleFactory = null; }
            return;
        }
    }

    /// <summary>
    /// Shows the range circle, a red or green tile tint, a faint sprite and a label at the hovered
    /// tile. The tint checks only some of the click rules, not reach, buildability or Cells. It
    /// ends and restarts spriteBatch, so a batch must already be begun.
    /// </summary>
    public void DrawPlacementPreview()
    {
        if (Board.IsBuildMode())
        {
            MouseState mouse = MouseInput.GetState();
            Vector2 worldPos = Camera.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            // Isometric cameras map through WorldToTile; flat ones divide by the tile size.
            Point tile = Game.Camera.IsIsometric ? Game.Camera.WorldToTile(worldPos.X, worldPos.Y) : new Point((int)(worldPos.X / tileMap.TileSize()), (int)(worldPos.Y / tileMap.TileSize()));
            Rectangle tileRect = new(tile.X * tileMap.TileSize(), tile.Y * tileMap.TileSize(), tileMap.TileSize(), tileMap.TileSize());
            // The preview GameContext is rebuilt only when the selected type changes, not every
            // frame.
            if (lastTarget == null || lastMessage != Board.SelectedType()) { lastMessage = Board.SelectedType(); lastTarget = new GameContext(0, 0, Board.SelectedType(), null, null); }
            GameContext preview = lastTarget;
            Vector2 center = Game.Camera.IsIsometric ? Game.Camera.TileCenter(tile.X, tile.Y) : new Vector2(tile.X * tileMap.TileSize() + tileMap.TileSize() / 2f, tile.Y * tileMap.TileSize() + tileMap.TileSize() / 2f);
            // Circle radius is the building's Range scaled by GetTierMultiplier.
            float range = preview.Range() * GetTierMultiplier();
            Game.EffectRenderer.DrawRangeCircle(spriteBatch, center, range, new Color(130, 205, 255));
            // The tile shows red when any placement rule would reject it. A true result from
            // IsPlacementBlocked blocks placement, as in ProcessLeftClick.
            Color tint = IsTileOutside(tile) || IsPlacementBlocked(tile, Player.Id()) || IsOccupied(tile) ? Color.Red * 0.35f : Color.Green * 0.35f;
            if (Game.Camera.IsIsometric) Game.Camera.DrawTile(spriteBatch, Assets.IsoPixel(), tile.X, tile.Y, tint);
            else spriteBatch.Draw(Assets.Pixel(), tileRect, tint);
            if (Board.SelectedTexture() != null)
            {
                Texture2D texture = Board.SelectedTexture();
                Vector2 origin = Game.Camera.IsIsometric ? new Vector2(texture.Width / 2f, texture.Height) : new Vector2(texture.Width / 2f, texture.Height / 2f);
                // In isometric view the sprite's bottom-centre origin is moved 79.2 units below
                // the tile centre. The scale fits the larger texture side into 240 (isometric) or
                // 300 units.
                Vector2 drawPos = Game.Camera.IsIsometric ? center + new Vector2(0f, 79.200005f) : center;
                float scale = (Game.Camera.IsIsometric ? 240f : 300f) / Math.Max(texture.Width, texture.Height);
                // Created once and reused. It discards pixels with alpha 5 or less, so the
                // 15%-alpha sprite shows no box from its faint edges.
                if (alphaEffect == null) alphaEffect = new AlphaTestEffect(GraphicsDevice) { AlphaFunction = CompareFunction.Greater, ReferenceAlpha = 5 };
                // World carries the camera transform and the projection maps viewport pixels
                // straight to the screen.
                Viewport viewport = GraphicsDevice.Viewport; alphaEffect.World = Camera.Transform(); alphaEffect.View = Matrix.Identity; alphaEffect.Projection = Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f);
                // A different effect needs its own Begin. The batch is afterwards restarted with
                // the camera transform so drawing that follows continues in world space.
                spriteBatch.End(); spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, alphaEffect);
                spriteBatch.Draw(texture, drawPos, null, Color.White * 0.15f, 0f, origin, scale, SpriteEffects.None, 0f);
                spriteBatch.End(); spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, Camera.Transform());
            }

            if (Font != null)
            {
                float previewHeight = Game.Camera.IsIsometric ? 240 : 300;
                // previewTop matches the top of the drawn sprite, so the label sits 18 units above
                // it.
                float previewTop = Game.Camera.IsIsometric ? center.Y + 79.200005f - previewHeight : center.Y - previewHeight / 2f;
                string label = Localization.LocalizedText.dw();
                float textScale = 1.2f;
                // MeasureLabels fills exitPoint, which is taken as the label's unscaled size.
                MeasureLabels(); Vector2 textSize = exitPoint * textScale; Vector2 textPos = new(center.X - textSize.X / 2f, previewTop - textSize.Y - 18f);
                Rectangle background = new((int)(textPos.X - 10f), (int)(textPos.Y - 5f), (int)(textSize.X + 20f), (int)(textSize.Y + 10f));
                spriteBatch.Draw(Assets.Pixel(), background, Color.Black * 0.6f);
                // The same string is drawn first 2 units down-right in dark as a shadow, then in
                // colour on top.
                spriteBatch.DrawString(Font, label, textPos + new Vector2(2f, 2f), Color.Black * 0.7f, 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, label, textPos, new Color(255, 225, 150), 0f, Vector2.Zero, textScale, SpriteEffects.None, 0f);
            }
        }
    }

    public void UpdateScene(GameTime gameTime)
    {
        Enemies?.Update(gameTime, Player.Position);
    }

    /// <summary>
    /// When the first guard returns, previousKeyboard is not updated, so M held through that state
    /// counts as a press once the guard lifts. Otherwise M is read on its key-down edge.
    /// </summary>
    public void HandleKeyboard()
    {
        if (ScreenManager == null || inputLocked || IsLoadingScreen() || IsWorldReady() || IsEndlessMode()) return;
        KeyboardState keyboard = Keyboard.GetState();
        bool menuPressed = keyboard.IsKeyDown(Keys.M) && previousKeyboard.IsKeyUp(Keys.M);
        if (CanPlaceUnits())
        {
            // In unit-placement state M toggles the progress panel instead, unless a session is
            // active, and the menu screen is skipped.
            if (menuPressed && !HasActiveSession()) { progressPanel.Toggle(); }
            previousKeyboard = keyboard;
            return;
        }

        if (menuPressed && !ScreenManager.IsOpen())
            DesktopMenu.Open(UiDesktop, ScreenManager);
        if (ScreenManager.IsOpen())
        {
            ScreenManager.Update();
            ScreenManager.Refresh();
        }
        previousKeyboard = keyboard;
    }

    /// <summary>
    /// float.MaxValue from both timers means nothing is scheduled, which this treats as not near.
    /// </summary>
    private bool IsWaveNear(float threshold)
    {
        float nextTime = Math.Min(tileMap.TimeUntilEvent(), BossTimer.TimeUntilSpawn());
        return nextTime != float.MaxValue && nextTime <= threshold;
    }

    /// <summary>
    /// Ends the current batch and begins one with the camera transform, reading the stencil only
    /// when asked, so a batch must already be open.
    /// </summary>
    private void BeginSpriteBatch(bool useStencil)
    {
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, useStencil ? Game.LightField.StencilReadOne : DepthStencilState.None, null, null, Camera.Transform());
    }

    /// <summary>
    /// Selectable only while the light field is partly lit, the creature can move, and its position
    /// is neither in shadow nor counted as lit by IsPointLit.
    /// </summary>
    internal bool CanSelect(Game.Creature creature)
    {
        return creature != null && particles3.IsPartiallyLit() && creature.CanMove() && !particles3.IsInShadow(creature.Position) && !particles3.IsPointLit(creature.Position);
    }

    internal Game.LightField GetSelectionManager()
    {
        return particles3;
    }
}
