/*
 * Places tiles into the Cells dictionary, brings heroes into play, and runs several per-frame
 * stage mechanics for the game. Spawning, recruiting and relocating a hero set Hero, clear
 * PendingHero, and notify ActiveBattle when one exists. Each Messages.Add here is followed by
 * LogTimes.Add(0f), so these additions keep the two lists index-aligned. The update methods take a
 * frame delta `de` and advance fields that persist between calls: accumulators (aimAngle2,
 * bounce), countdowns (aimSpeed, implosionTimer, elementSwapTimer, fireNovaTimer, arcTimer,
 * TimerSeconds) and queued strikes in offsets. ChangeElement resets the element timers that
 * UpdateElementEffects counts down, and DrawElementOverlay tints the screen with the active
 * element's colour.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Localization;
using EvvaBex;
using Boss;
using Game;
using Game.Ui;
using Gameplay.Ui;

namespace Gameplay;

public partial class MainGame : Microsoft.Xna.Framework.Game
{
    /// <summary>
    /// Win32 SystemParametersInfo import from user32. The rectangle is passed by ref so the call
    /// can write into it, and the bool return reports whether the call succeeded.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
    private static extern bool SystemParametersInfo(int action, int param, ref WorkAreaRect area, int flags);

    private void DrawSelection(GameContext context)
    {
        // context.A(spriteBatch) runs for every context, before the target check, so only the
        // highlight depends on being the target.
        context.A(spriteBatch);
        // ReferenceEquals compares instances, so only the exact object Target() returns gets the
        // green highlight, not an equal-looking copy.
        if (!ReferenceEquals(context, Target()))
            return;

        if (global::Game.Camera.lxv)
        {
            // With Camera.lxv set, the highlight is drawn through Camera.A at 0.35 alpha. It is
            // skipped for contexts whose myh matches LocalizedText.fE(), which is also one of the
            // two kinds TryPlaceTile treats as special.
            if (context.myh != LocalizedText.fE())
                global::Game.Camera.A(spriteBatch, pixelTexture2.a(), context.myf.X, context.myf.Y, Color.LimeGreen * 0.35f);
        }
        else
        {
            // Otherwise one tile-sized square at myf is filled at 0.1 alpha. The float position is
            // truncated to int, so fractional positions snap toward zero.
            var bounds = new Rectangle((int)context.myf.X, (int)context.myf.Y, tileMap.TileSize(), tileMap.TileSize());
            spriteBatch.Draw(pixelTexture2.A(), bounds, Color.LimeGreen * 0.1f);
        }
    }

    public void TryPlaceTile(Point cell, string kind, int owner, int tier, bool timed, float duration)
    {
        // The two special kinds skip the occupancy and IsPlacementBlocked checks, but the Cells key check
        // below still applies to them.
        bool isSpecial = kind == LocalizedText.fd() || kind == LocalizedText.fE();
        // Guards run in order and any failure returns silently. The two special kinds skip only
        // these first two checks; the endless, unit-placement and duplicate-key checks still apply
        // to every kind.
        if (!isSpecial && IsOccupied(cell))
            return;
        if (!isSpecial && IsPlacementBlocked(cell, owner))
            return;
        // In endless mode only negative owner values may place; any owner of 0 or more is refused.
        if (IsEndlessMode() && owner >= 0)
            return;
        // While CanPlaceUnits() is true, the Hs kind is refused outright, and any non-negative
        // owner is refused unless IsDefending.
        if (CanPlaceUnits() && kind == LocalizedText.Hs())
            return;
        if (CanPlaceUnits() && !IsDefending && owner >= 0)
            return;

        // The first placement at a cell wins. Checking first stops Dictionary.Add from throwing
        // ArgumentException on a duplicate key.
        if (Cells.ContainsKey(cell))
            return;

        // Grid cell to pixel position: with a tile size of 32, cell (3,5) becomes (96,160), the
        // tile's top-left corner.
        var position = new Vector2(cell.X * tileMap.TileSize(), cell.Y * tileMap.TileSize());
        Texture2D texture = LoadTextureForKind(kind);
        var context = new GameContext((int)position.X, (int)position.Y, kind, texture, null);
        context.mxu = owner;
        context.A(cell);
        context.mxv = tier;
        // Duration is applied only for timed placements; otherwise `duration` is ignored.
        if (timed)
            context.d(duration);
        // ExtendEffectDuration sees the context before it is added to Cells.
        ExtendEffectDuration(context);
        Cells.Add(cell, context);
    }

    public void Enqueue(GameContext context)
    {
        // Opens actionTimer with the given context. CanPlaceTower below reports whether that timer
        // is currently open.
        actionTimer.Open(context);
    }

    internal bool CanPlaceTower() => actionTimer.IsOpen();

    internal void ProcessBuildQueue()
    {
        // Nothing happens until the world is ready and a ChatBox exists.
        if (!IsWorldReady() || ChatBox == null)
            return;

        // An active ChatBox is only hidden once confirmed. The method then returns, so hiding and
        // re-activating never happen in the same call.
        if (ChatBox.IsActive())
        {
            if (ChatBox.IsConfirmed())
                ChatBox.Hide();
            return;
        }

        // Activation happens only when AreAllSystemsIdle returns false, that is, when nothing it
        // checks is busy.
        if (AreAllSystemsIdle())
            return;

        // The stage is floored at 1, so a currentStage of 0 activates with 1.
        ChatBox.Activate(Math.Max(1, currentStage));
    }

    internal bool AreAllSystemsIdle()
    {
        // Returns true when the game is playable or when any listed panel reports open or active.
        // It stops at the first true. Null panels count as not open through `?. == true`, and
        // DialogBox likewise through `?? false`. ActionQueue is called without a null check, so it
        // must exist.
        return IsPlayable()
            || actionTimer?.IsOpen() == true
            || manaPanel?.A() == true
            || chatPanel?.A() == true
            || Resources?.IsShowing() == true
            || progressPanel?.A() == true
            || Achievements?.A() == true
            || SelectionListener?.B() == true
            || inventory?.a() == true
            || Dispatcher?.A() == true
            || LootTable?.A() == true
            || WeaponWheel?.E() == true
            || Journal?.A() == true
            || MapLegend?.A() == true
            || ActionQueue.a()
            || Compass?.B() == true
            || ChatBox?.IsActive() == true
            || AchievementTracker?.A() == true
            || CutsceneDirector?.A() == true
            || Scoreboard?.A() == true
            || extraPanelOne?.IsActive() == true
            || (DialogBox?.a() ?? false);
    }

    public void QueueSpawn(GameContext context)
    {
        // Ignored while HasLevel() is true; otherwise the context is forwarded to manaPanel.A,
        // which has no null check.
        if (HasLevel())
            return;
        manaPanel.A(context);
    }

    public void SpawnHero(HeroClass heroClass, GameContext building)
    {
        if (tileMap == null)
            return;
        // A null building is accepted only while IsInteractionLocked() is true; otherwise the call
        // is ignored.
        if (building == null && !IsInteractionLocked())
            return;

        // When units can be placed outside endless mode, spawning is refused with a message and no
        // hero is created.
        if (CanPlaceUnits() && !IsEndlessMode())
        {
            Messages.Add(LocalizedText.Ei());
            LogTimes.Add(0f);
            return;
        }

        // Spawn point priority: the open tile next to the building; in endless mode, the
        // owner-slot spawn position minus the class offset; otherwise the map's centre pixel.
        Vector2 spawn = building != null
            ? GetTileCenter(building)
            : IsEndlessMode()
                ? GetSpawnPosition(CurrentOwnerSlot(), Player.A()) - Hero.ClassOffset(heroClass)
                : tileMap.GetCenterPixel();

        var hero = new Hero(heroClass, spawn, building);
        hero.SetLevel2(Player.A());
        // The new hero replaces any current one, and any pending hero is discarded.
        Hero = hero;
        PendingHero = null;

        // bestScore2 carries the tier saved by TryRecruitHero. It is applied once and reset to 0.
        // Values of 1 or less are neither applied nor reset.
        if (bestScore2 > 1)
        {
            Hero.SetLevel(bestScore2);
            bestScore2 = 0;
        }

        if (IsWorldReady())
        {
            global::Game.Ui.Achievements.B();
            NotificationPopup.Reset();
            Hero.ApplyUnlocks(false);
            Hero.hasRapidSpirit = true;
            // The hotbar hint is posted only when slot 0 holds a name that UnitRoster can resolve.
            SpellData firstSpell = Hero.Hotbar[0] != null ? UnitRoster.FindUnitByName(Hero.Hotbar[0]) : null;
            if (firstSpell != null)
            {
                Messages.Add(LocalizedText.JI() + firstSpell.jeh + LocalizedText.Ji()
                    + EvvaBex.Settings.HeroKeybinds.Label(EvvaBex.Settings.HeroBindKind.Ability, 0) + LocalizedText.JJ());
                LogTimes.Add(0f);
            }
        }

        Messages.Add(LocalizedText.JI() + Hero.ClassTitle() + LocalizedText.Jj());
        LogTimes.Add(0f);
        // ActiveBattle receives the class as a byte together with the spawn point, then the hero
        // itself.
        ActiveBattle?.A(Player.A(), (byte)heroClass, spawn);
        ActiveBattle?.a(Player.A(), Hero);

        // Endless mode repeats the unlock step with hasRapidSpirit false, resends the hero,
        // enables placement and starts a round if not ready. It returns so the one-time stage
        // intro below never runs in endless mode.
        if (IsEndlessMode())
        {
            global::Game.Ui.Achievements.B();
            Hero.ApplyUnlocks(false);
            Hero.hasRapidSpirit = false;
            ActiveBattle?.a(Player.A(), Hero);
            actionTimer.Close();
            SetPlacementMode(true);
            if (!IsReady())
                StartRound();
            return;
        }

        if (IsWorldReady())
        {
            actionTimer.Close();
            SetPlacementMode(true);
            // IsRestored latches the intro dialog so it shows at most once. It needs CanSpawn to
            // be false and a stage of 1 or lower. The count is 2 when HasTierFour() is true and 1
            // otherwise.
            if (!IsRestored && !CanSpawn && currentStage <= 1)
            {
                IsRestored = true;
                int count = HasTierFour() ? 2 : 1;
                Messages.Add(count > 1 ? LocalizedText.Jk() : LocalizedText.JK());
                LogTimes.Add(0f);
                DialogBox?.A(Math.Max(1, currentStage), count, (Action)null, true);
            }
        }
    }

    internal bool TryRecruitHero()
    {
        // Recruiting fails with a message in endless mode, without a hero from GetScreen(), or
        // when Player.ltd is below 100000.
        if (IsEndlessMode())
        {
            Messages.Add(LocalizedText.JL());
            LogTimes.Add(0f);
            return false;
        }

        Hero hero = GetScreen();
        if (hero == null)
        {
            Messages.Add(LocalizedText.Jl());
            LogTimes.Add(0f);
            return false;
        }

        if (Player.ltd < 100000)
        {
            Messages.Add(LocalizedText.JM() + 100000.ToString(LocalizedText.DN()) + LocalizedText.Bm());
            LogTimes.Add(0f);
            return false;
        }

        // Costs a flat 100000; for example, 250000 becomes 150000. The hero's tier is stored in
        // bestScore2 for the next SpawnHero, and its allies move into Player.g() before the hero
        // is cleared.
        Player.ltd -= 100000;
        bestScore2 = hero.TierLevel();
        foreach (global::f.Item ally in hero.Allies)
            Player.g().Add((Item)ally);

        StopArena();
        Hero = null;
        PendingHero = null;
        Messages.Add(LocalizedText.JI() + hero.ClassTitle() + LocalizedText.Jm() + bestScore2 + LocalizedText.JN());
        LogTimes.Add(0f);
        return true;
    }

    internal Vector2 GetTileCenter(GameContext context)
    {
        // The search starts one row below the context's cell, with 12 as the search argument, and
        // returns the pixel centre. With tile size 32, cell (4,7) gives (144,240).
        Point cell = tileMap.FindNearestOpenTile(new Point(context.a().X, context.a().Y + 1), 12);
        return new Vector2(cell.X * tileMap.TileSize() + tileMap.TileSize() / 2f, cell.Y * tileMap.TileSize() + tileMap.TileSize() / 2f);
    }

    public void MoveHeroToTarget()
    {
        // Promotes PendingHero to Hero. Without a pending hero nothing happens.
        if (PendingHero == null)
            return;

        // When the world is ready, the hero is placed at tileMap.Offset2() and placement mode is
        // enabled. ActiveBattle is not notified on this path.
        if (IsWorldReady())
        {
            Vector2 start = tileMap.Offset2();
            PendingHero.ResetState(start);
            Hero = PendingHero;
            PendingHero = null;
            SetPlacementMode(true);
            Messages.Add(LocalizedText.JI() + Hero.ClassTitle() + LocalizedText.Jn());
            LogTimes.Add(0f);
            return;
        }

        GameContext target = PendingHero.GetEquippedItem();
        // The equipped context is used only if it passes W() and is still a value in Cells.
        // Otherwise the first Cells value matching IsOwnedBossTarget, in dictionary enumeration
        // order, is used and passed to GetAbilityBonusSteps.
        if (target == null || !target.W() || !Cells.ContainsValue(target))
        {
            target = Cells.Values.FirstOrDefault(IsOwnedBossTarget);
            // With no usable target, PendingHero stays set and Hero is unchanged.
            if (target == null)
                return;
            PendingHero.GetAbilityBonusSteps(target);
        }

        Vector2 position = GetTileCenter(target);
        PendingHero.ResetState(position);
        Hero = PendingHero;
        PendingHero = null;
        Messages.Add(LocalizedText.JI() + Hero.ClassTitle() + LocalizedText.Jn());
        LogTimes.Add(0f);
        ActiveBattle?.A(Player.A(), (byte)Hero.Class(), position);
        ActiveBattle?.a(Player.A(), Hero);
    }

    private void UpdateDrainAura(float de)
    {
        // Acts on lockedTarget. aimAngle2 accumulates fractional health so only whole points are
        // applied, and aimSpeed is a one-second cooldown for the floating text and particles.
        GameContext target = lockedTarget;
        if (!IsWorldReady() || target == null || !target.W())
            return;

        Hero hero = Hero;
        bool draining = ProfileStore.A()?.mos ?? false;
        // Since && binds tighter than ||, a living hero returns here only when not draining and
        // already at full health. Both accumulators are then reset.
        if (hero == null || hero.IsDead() || !draining && hero.GetHealth() >= hero.GetMaxHealth())
        {
            aimAngle2 = 0f;
            aimSpeed = 0f;
            return;
        }

        float tile = tileMap.TileSize();
        Vector2 center = target.myf + new Vector2(tile / 2f, tile / 2f);
        // The range is seven tiles (224 px at tile size 32). Comparing squared distances avoids a
        // square root.
        float range = 7f * tile;
        if (Vector2.DistanceSquared(hero.Position, center) > range * range)
        {
            aimAngle2 = 0f;
            aimSpeed = 0f;
            return;
        }

        if (draining)
        {
            // Drain mode removes 2% of current health per second but never goes below half of max
            // health, with a minimum of 1. At 1000 health and de 0.016 that adds 0.32 per frame,
            // so about one point is removed every fourth frame.
            long floor = Math.Max(1L, hero.GetMaxHealth() / 2L);
            if (hero.GetHealth() > floor)
            {
                aimAngle2 += (float)(hero.GetHealth() * 0.02) * de;
                long drained = (long)aimAngle2;
                if (drained > 0L)
                {
                    aimAngle2 -= drained;
                    hero.SetHealth(Math.Max(floor, hero.GetHealth() - drained));
                }

                aimSpeed -= de;
                if (aimSpeed <= 0f)
                {
                    aimSpeed = 1f;
                    FloatingText.A(LocalizedText.JO(), LocalizedText.Jo(), hero.Position, new Color(200, 80, 235), false, false, null, false, false, 1f, false, 0f);
                    Particles()?.SpawnUpwardParticles(hero.Position, 6, new Color(160, 60, 200), 0.7f, 1f);
                }
            }
            // In drain mode the method always returns here, even when health is already at the
            // floor and nothing was drained.
            return;
        }

        // Heal mode restores 1000 health per second, capped at max. With de 0.25, 250 points are
        // applied and the remainder stays in aimAngle2.
        aimAngle2 += 1000f * de;
        long healed = (long)aimAngle2;
        if (healed > 0L)
        {
            aimAngle2 -= healed;
            hero.SetHealth(Math.Min(hero.GetMaxHealth(), hero.GetHealth() + healed));
        }

        aimSpeed -= de;
        if (aimSpeed <= 0f)
        {
            aimSpeed = 1f;
            FloatingText.A(LocalizedText.JO(), LocalizedText.JP(), hero.Position, Color.LimeGreen, false, false, null, false, false, 1f, false, 0f);
            Particles()?.SpawnExplosionParticles(hero.Position, 8, new Color(120, 255, 150), 0.8f);
        }
    }

    internal void TriggerDetonation(Creature creature)
    {
        GameContext target = focus;
        // Requires a focus context, tracking enabled and CanSpawn. The creature argument is not
        // read here.
        if (target == null || !IsTrackingEnabled() || !CanSpawn)
            return;

        // Deducts 10 from Player.ltd, clamped at 0.
        Player.ltd = Math.Max(0, Player.ltd - 10);
        Vector2 position = target.myf + new Vector2(tileMap.TileSize() / 2f, tileMap.TileSize() / 2f);
        // castCount is appended and incremented, so each floating-text key differs from the
        // previous one.
        string key = LocalizedText.Jp() + castCount++;
        FloatingText.A(key, LocalizedText.bZ() + 10 + LocalizedText.JQ(), position + new Vector2(0f, -140f), new Color(255, 200, 60), false, false, null, false, false, 1.3f, false, 0f);
        Particles()?.SpawnGlowingExplosionParticles(position, 6, Color.Gold, 0.7f);
    }

    internal void HandleTileSelect(int slot)
    {
        if (!IsWorldReady() || tileMap == null || !tileMap.IsPreview())
            return;

        // Without a living hero, camera.b gets the first slot entry's A value, or 3 when the slot
        // array is empty, and Compass is set to Choice0.
        if (Hero == null || Hero.IsDead())
        {
            Bounds.Slot[] slots = camera.c(slot);
            camera.b(slot, slots.Length != 0 ? slots[0].A : 3);
            Compass?.A(Selection.Choice0, slot);
            return;
        }

        // With a living hero, three panels are called, Boss.I gets the slot, the hero teleports to
        // tileMap.Velocity(), and the camera follows the hero's new position.
        WeaponWheel?.F();
        Journal?.a();
        MapLegend?.a();
        global::Boss.I.A(slot);
        Hero.Teleport(tileMap.Velocity());
        SetPlacementMode(true);
        Camera?.a(Hero.Position);
        Messages.Add(Bounds.A(slot) ? LocalizedText.JR() : LocalizedText.Jq());
        LogTimes.Add(0f);
    }

    internal void ApplyPlacementMode(Selection selection, int value, bool useDefault)
    {
        // Uses Boss.I.a() as the slot when it is positive and falls back to currentStage
        // otherwise. useDefault forces Choice0 regardless of selection.
        int slot = global::Boss.I.a() > 0 ? global::Boss.I.a() : currentStage;
        camera.b(slot, value);
        Compass?.A(useDefault ? Selection.Choice0 : selection, slot);
    }

    private void ClearSelection2()
    {
        GameContext selected = focus;
        // focus is cleared before the lookup, so it ends up null even when no Cells entry is
        // removed.
        focus = null;
        if (selected == null)
            return;

        // The entry is removed only if the context stored under that key is this same instance, so
        // a different context at the same cell is kept.
        if (Cells.TryGetValue(selected.a(), out GameContext existing) && ReferenceEquals(existing, selected))
            Cells.Remove(selected.a());
    }

    private void UpdateImplosion(float de)
    {
        // Runs only with EmoteWheel set to Choice12, CanSpawn true and an Enemies collection.
        if (!IsWorldReady() || EmoteWheel != Selection.Choice12 || !CanSpawn)
            return;
        if (Enemies == null)
            return;

        int fixedCount = 0;
        int stunnedCount = 0;
        foreach (Creature creature in Enemies.d())
        {
            if (creature != null && creature.HasHealth())
            {
                // Only living creatures are counted. A creature that is both fixed and stunned
                // counts as fixed only.
                if (creature.IsFixed)
                    fixedCount++;
                else if (creature.IsStunned3)
                    stunnedCount++;
            }
        }

        // With stunned enemies present, implosionTimer counts down. At expiry every living stunned
        // creature takes the same large fixed damage and the method returns. The timer is not
        // reset here, so while it stays at or below zero each call with stunned enemies repeats
        // this.
        if (stunnedCount > 0)
        {
            implosionTimer -= de;
            if (implosionTimer <= 0f)
            {
                Messages.Add(LocalizedText.Jr());
                LogTimes.Add(0f);
                foreach (Creature creature in Enemies.d())
                {
                    if (creature != null && creature.HasHealth() && creature.IsStunned3)
                    {
                        Particles()?.SpawnImplosion(creature.Position, 420f, 24, new Color(150, 230, 120));
                        creature.TakeDamage(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                    }
                }
                return;
            }
        }

        // With no stunned enemies, every living fixed creature takes that damage and the method
        // ends. The spawn loop below is therefore reached only while stunned enemies exist and the
        // timer is still positive.
        if (stunnedCount == 0)
        {
            if (fixedCount > 0)
            {
                foreach (Creature creature in Enemies.d())
                {
                    if (creature != null && creature.HasHealth() && creature.IsFixed)
                    {
                        Particles()?.SpawnGlowingExplosionParticles(creature.Position, 5, new Color(150, 230, 120), 0.8f);
                        creature.TakeDamage(2305843009213693951L, ElementType.None, null, true, null, 1f, false, null, false);
                    }
                }
            }
            return;
        }

        foreach (Creature creature in Enemies.d())
        {
            if (creature == null || !creature.HasHealth() || !creature.IsStunned3)
                continue;

            // Each stunned creature has its own Charge countdown. At zero it rearms to 1.3
            // seconds.
            creature.Charge -= de;
            if (creature.Charge > 0f)
                continue;

            creature.Charge = 1.3f;
            // Spawns stop once 34 fixed creatures are counted, and fixedCount rises with each
            // spawn within this call. A spawn has 25% of the source's max health and 1.5 times its
            // attack (each at least 1), a reward of 430 plus 4 per stage (470 at stage 10), and a
            // random offset of ±60 px on each axis.
            if (fixedCount < 34)
            {
                long health = Math.Max(1L, (long)(creature.MaxHealth * 0.25));
                long attack = Math.Max(1L, (long)(creature.Attack * 1.5f));
                int reward = 430 + currentStage * 4;
                var jitter = new Vector2(Rng.Next(-60, 61), Rng.Next(-60, 61));
                Enemies.A(creature.Position + jitter, health, reward, attack, -1, 190);
                fixedCount++;
                Particles()?.SpawnGlowingExplosionParticles(creature.Position, 5, new Color(150, 230, 120), 0.7f);
            }
        }
    }

    internal Choice GetCurrentElement() => currentElement;

    private void SetElement(Choice value) => currentElement = value;

    /// <summary>
    /// Primary maps to Fire, Secondary to Ice, and any other value to Lightning. GetElementColor
    /// uses the same three-way split.
    /// </summary>
    internal ElementType GetElementType() => GetCurrentElement() switch
    {
        Choice.Primary => ElementType.Fire,
        Choice.Secondary => ElementType.Ice,
        _ => ElementType.Lightning
    };

    private static Color GetElementColor(Choice kind) => kind switch
    {
        Choice.Primary => new Color(255, 120, 40),
        Choice.Secondary => new Color(150, 215, 255),
        _ => new Color(190, 170, 255)
    };

    private void ChangeElement(Choice kind, bool announce)
    {
        SetElement(kind);
        // Switching resets the 20-second swap timer and both strike timers, and clears queued
        // lightning strikes so strikes from the previous element never land.
        elementSwapTimer = 20f;
        fireNovaTimer = 1.5f;
        arcTimer = 1.5f;
        friction = 0f;
        offsets.Clear();

        // Resetting lastHeroPosition and friction makes the fire element's standing-still timer
        // start fresh.
        if (Hero != null)
            lastHeroPosition = Hero.Position;

        HighlightColor = kind switch
        {
            Choice.Primary => new Color(70, 28, 16),
            Choice.Secondary => new Color(28, 46, 74),
            _ => new Color(20, 20, 42)
        };
        bannerColor = GetElementColor(kind);
        switch (kind)
        {
            case Choice.Primary:
                bannerTitle = LocalizedText.JS();
                bannerSubtitle = LocalizedText.Js();
                break;
            case Choice.Secondary:
                bannerTitle = LocalizedText.JT();
                bannerSubtitle = LocalizedText.Jt();
                break;
            default:
                bannerTitle = LocalizedText.JU();
                bannerSubtitle = LocalizedText.Ju();
                break;
        }

        // Without announce, only the state and banner are updated; the camera call, floating text
        // and message are skipped.
        if (!announce)
            return;

        Camera?.A(5f, 0.35f);
        if (Hero != null && !Hero.IsDead())
            FloatingText.A(LocalizedText.JV(), kind == Choice.Secondary ? LocalizedText.JW() : kind == Choice.Primary ? LocalizedText.Jw() : LocalizedText.Jv(),
                Hero.Position + new Vector2(0f, -260f), GetElementColor(kind), false, false, null, false, false, 2f, false, 0f);

        // The slice drops the first Jx().Length characters of bannerTitle, so the title must be at
        // least that long or the range throws.
        Messages.Add(LocalizedText.JX() + bannerTitle[LocalizedText.Jx().Length..] + LocalizedText.JY() + bannerSubtitle);
        LogTimes.Add(0f);
    }

    private void UpdateElementEffects(float de)
    {
        // The flash fades at 3.5 per second even while the rest is gated, so a full flash of 1
        // clears in about 0.29 seconds.
        if (flashIntensity > 0f)
            flashIntensity = Math.Max(0f, flashIntensity - de * 3.5f);

        if (!CanUseAbility() || !CanSpawn || tileMap == null || !tileMap.IsPreview())
            return;

        elementSwapTimer -= de;
        if (elementSwapTimer <= 0f)
        {
            // Cycles through three elements by integer value modulo 3, with an announcement each
            // time.
            ChangeElement((Choice)(((int)GetCurrentElement() + 1) % 3), true);
        }

        Hero player = Hero;
        if (player == null || player.IsDead())
            return;

        // Element damage is based on BossAttacks.FrameCount, with a minimum of 1.
        long strike = Math.Max(1L, BossAttacks.FrameCount);
        ParticleSystem ps = Particles();
        Color kindColor = GetElementColor(GetCurrentElement());

        // Ambient themed weather falling across the battlefield
        bounce += de * 45f;
        // bounce accumulates 45 weather particles per second. With de 0.1 it gains 4.5, so 4 spawn
        // and 0.5 carries over. While ps is null the loop does not run and bounce keeps growing.
        while (bounce >= 1f && ps != null)
        {
            bounce -= 1f;
            Vector2 off = new(Rng.Next(-1500, 1501), Rng.Next(-1100, 1101));
            switch (GetCurrentElement())
            {
                case Choice.Primary:
                    ps.SpawnCustomParticle(player.Position + off, new Vector2(Rng.Next(-40, 41), -150f), 1.3f,
                        Rng.Next(3) == 0 ? new Color(255, 220, 120) : kindColor, 7f, 1.6f, 0f);
                    break;
                case Choice.Secondary:
                    ps.SpawnCustomParticle(player.Position + off, new Vector2(-260f, 170f), 1.5f,
                        Rng.Next(4) == 0 ? kindColor : Color.White, 6f, 1.2f, 0f);
                    break;
                default:
                    ps.SpawnCustomParticle(player.Position + off, new Vector2(-70f, 620f), 0.55f,
                        new Color(150, 170, 230), 4f, 1f, 0f);
                    break;
            }
        }

        switch (GetCurrentElement())
        {
            case Choice.Primary:
                // friction measures time spent within 70 px of lastHeroPosition. Moving farther
                // restarts it from the new position.
                if (Vector2.Distance(player.Position, lastHeroPosition) > 70f) { lastHeroPosition = player.Position; friction = 0f; }
                else friction += de;

                fireNovaTimer -= de;
                // fireNovaTimer keeps falling while the hero moves, so the burn fires as soon as
                // the hero has stood still for 0.7 seconds. It deals 80% of strike and then waits
                // at least 1.5 seconds.
                if (friction >= 0.7f && fireNovaTimer <= 0f)
                {
                    fireNovaTimer = 1.5f;
                    player.ApplyBurn(Math.Max(1L, (long)(strike * 0.8)), 2f);
                    ps?.SpawnFireNova(player.Position, 170f, 18);
                }
                break;
            case Choice.Secondary:
                fireNovaTimer -= de;
                if (fireNovaTimer <= 0f)
                {
                    // Every 2.5 seconds the hero is slowed and shocked for 30% of strike.
                    fireNovaTimer = 2.5f;
                    player.ApplySlow(0.35f, 2.8f);
                    player.ApplyShock(Math.Max(1L, (long)(strike * 0.3)), 2.5f);
                    ps?.SpawnSnowflakeBurst(player.Position, 200f, kindColor, 6);
                }
                break;
            default:
                arcTimer -= de;
                if (arcTimer <= 0f)
                {
                    // The strike interval shortens by 0.01 seconds per stage within [1.1, 1.7]:
                    // stage 30 gives 1.4, and stage 60 or later gives 1.1.
                    arcTimer = MathHelper.Clamp(1.7f - currentStage * 0.01f, 1.1f, 1.7f);
                    float a = (float)(Rng.NextDouble() * MathHelper.TwoPi);
                    Vector2 close = player.Position + new Vector2(MathF.Cos(a), MathF.Sin(a)) * Rng.Next(0, 110);
                    float b = (float)(Rng.NextDouble() * MathHelper.TwoPi);
                    Vector2 far = player.Position + new Vector2(MathF.Cos(b), MathF.Sin(b)) * Rng.Next(350, 900);
                    // One strike is queued within 110 px of the hero and one 350–900 px away.
                    // Their delays of 0.95 and 1.15 seconds match the warning rings spawned for
                    // them.
                    offsets.Add((close, 0.95f));
                    offsets.Add((far, 1.15f));
                    ps?.SpawnShockwaveRing(close, 190f, kindColor, 0.95f, 8f);
                    ps?.SpawnShockwaveRing(far, 190f, kindColor, 1.15f, 8f);
                }
                // Iterating backwards lets RemoveAt run during the loop without skipping entries.
                // The tuples are reassigned because list elements are copies.
                for (int i = offsets.Count - 1; i >= 0; i--)
                {
                    (Vector2 pos, float t) = offsets[i];
                    t -= de;
                    if (t > 0f) { offsets[i] = (pos, t); continue; }
                    offsets.RemoveAt(i);
                    ps?.SpawnLightningArc(pos + new Vector2(-260f, -1100f), pos, Color.White, 1.6f);
                    ps?.SpawnGlowingExplosionParticles(pos, 14, kindColor, 1.2f);
                    GetLighting()?.b(pos, 900f, Color.Lerp(kindColor, Color.White, 0.6f), 0.35f);
                    flashIntensity = 1f;
                    Camera?.A(4f, 0.2f);
                    // A landed strike hits the hero for twice strike only within 190 px, the same
                    // radius as its warning ring.
                    if (Vector2.Distance(player.Position, pos) <= 190f)
                        player.TakeDamage(Math.Max(1L, strike * 2L), null, null);
                }
                break;
        }
    }

    private void DrawElementOverlay()
    {
        // Drawn only when abilities are usable, spawning is on, the HUD is visible and Mode is
        // default.
        if (!CanUseAbility() || !CanSpawn || !HudVisible || Mode != default)
            return;

        Texture2D tex = pixelTexture2.A();
        if (tex == null)
            return;

        var screen = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
        // Soft breathing themed overlay matching the active kind
        float pulse = 0.85f + 0.15f * MathF.Sin((float)Elapsed().TotalSeconds * 1.3f);
        spriteBatch.Draw(tex, screen, GetElementColor(GetCurrentElement()) * (0.07f * pulse));
        if (flashIntensity > 0f)
            spriteBatch.Draw(tex, screen, Color.White * (0.22f * flashIntensity));
    }

    private void UpdateCombatTurn(float de)
    {
        if (!IsWorldReady())
            return;

        if (IsMissionActive())
            return;

        // The countdown set after a lost life ends here. When it runs out while spawning, the
        // combo is raised to at least MinCombo and controls are locked.
        if (TimerSeconds > 0f)
        {
            TimerSeconds -= de;
            if (TimerSeconds <= 0f && CanSpawn)
            {
                ComboCount = Math.Max(ComboCount, MinCombo);
                ControlsLocked = true;
                Enemies?.n();
                CameraShaker.A();
                isSelected = true;
            }
        }

        // ShowTimer latches a handled death, so later calls return here until it is cleared again.
        if (ShowTimer)
            return;

        Hero player = GetScreen();
        if (player == null || !player.IsDead())
            return;

        ShowTimer = true;
        bool message_linger_extension = false;
        // Sacrifice needs the trait and at least 50 items. It removes the item with the highest
        // C(), the first of any ties, and the life is not lost.
        if (player.CountTrait(ItemTrait.Sacrifice) > 0 && Player.g().Count >= 50)
        {
            Item chosen = null;
            foreach (var item in Player.g())
            {
                if (item == null)
                    continue;
                if (chosen == null || item.C() > chosen.C())
                    chosen = item;
            }

            if (chosen != null)
            {
                Player.g().Remove(chosen);
                StopArena();
                message_linger_extension = true;
                var colour = new Color(200, 120, 255);
                Particles()?.SpawnImplosion(player.Position, 400f, 40, colour);
                Particles()?.SpawnDivinePillar(player.Position, 40, Color.White, colour, 600f, 60f);
                FloatingText.A(LocalizedText.Jy(), LocalizedText.JZ(), player.Position + new Vector2(0f, -200f), colour, false, false, null, false, false, 2f, false, 0f);
                Messages.Add(LocalizedText.Jz() + chosen.b() + LocalizedText.jA());
                LogTimes.Add(0f);
            }
        }

        // Without a sacrifice one life is lost, and SecondWind marks a pending revive.
        if (!message_linger_extension)
        {
            HealthCurrent--;
            if (player.CountTrait(ItemTrait.SecondWind) > 0)
                player.SecondWindPending = true;
        }

        TrialManager.OnRoomCleared();

        if (player.LastLaugh)
        {
            Vector2 origin = player.Position;
            // Last Laugh damage is the hero's output times 25 with the BitThirtyTwo flag and times
            // 10 without, minimum 1. It hits living creatures within 1000 px, inclusive, whose
            // OwnerId differs from the hero's level.
            long damage = Math.Max(1L, player.GetDamageOutput() * (player.HasHeroFlag(PixelFlags.BitThirtyTwo) ? 25 : 10));

            foreach (Creature mob in Enemies.J().Values)
            {
                if (mob.HasHealth() && mob.OwnerId != player.GetLevel() && !(Vector2.Distance(origin, mob.Position) > 1000f))
                    DispatchUnit(mob, damage);
            }

            var catastropheColor = new Color(255, 90, 40);
            Particles()?.SpawnShockwaveRing(origin, 1000f, catastropheColor, 0.9f, 26f);
            Particles()?.SpawnShockwaveRing(origin, 650f, Color.White, 0.6f, 12f);
            Particles()?.SpawnMeteorShockwave(origin, 1000f, catastropheColor, new Color(120, 30, 10), 1.6f);
            Particles()?.SpawnNovaPulse(origin, 1000f, Color.Lerp(catastropheColor, Color.White, 0.4f), 100, 560f, 60, 1.5f);
            Particles()?.SpawnDivinePillar(origin, 60, Color.White, catastropheColor, 700f, 80f);
            Camera?.A(12f, 0.55f);
            FloatingText.A(LocalizedText.ja(), LocalizedText.jB(), origin + new Vector2(0f, -200f), catastropheColor, false, false, null, false, false, 2.2f, false, 0f);
            Messages.Add(LocalizedText.jb());
            LogTimes.Add(0f);
        }

        // At zero lives, spawning stops, Mode switches to Gameplay2 and ProcessWaveAsync(true) is
        // started without awaiting. The method returns before the lives message.
        if (HealthCurrent <= 0)
        {
            Messages.Add(LocalizedText.jC());
            LogTimes.Add(0f);
            CutsceneDirector?.A(currentStage);
            Enemies?.n();
            CanSpawn = false;
            Mode = GameState.Gameplay2;
            Animator?.ResetToLobby();
            ProcessWaveAsync(true);
            return;
        }

        Messages.Add(LocalizedText.jc() + HealthCurrent + LocalizedText.DK() + (HealthCurrent == 1 ? LocalizedText.jd() : LocalizedText.jD()) + LocalizedText.jE() + currentStage + LocalizedText.BL());
        LogTimes.Add(0f);

        // While spawning continues, a 3-second TimerSeconds is set, and the countdown at the top
        // of this method acts on it when it expires.
        if (CanSpawn)
        {
            TimerSeconds = 3f;
            SkipNextTick = true;
        }
    }
}
