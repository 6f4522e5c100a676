/*
 * Draws the in-game HUD pieces (the slot meter, the level banner and the aim-mode button). It
 * routes every enemy and building effect either straight to the object when offline or hosting, or
 * as a network message through ActiveDialog when running as a client. It also runs the per-frame
 * world update, which ticks remote heroes, agents, timers and effect systems before handling the
 * local player, and that update drives the timed enemy bolts. Player feedback goes into the shared
 * Messages and MessageTimes lists. Aim mode (GetIsFading) and pendingTarget tie hotkeys, taps,
 * UseAbility and the ability button together.
 */
using System;
using System.Runtime.InteropServices;
using App.Rendering;
using App.Strings;
using Effects2;
using Hud;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Enemy = Effects2.Enemy;
using BossController = App.Rendering.BossController;

namespace Core;
public partial class GameSession : Game
{
    /// <summary>
    /// Gates DrawSlotMeter, DrawBanner and DrawAbilityButton; when false none of the three draws
    /// anything.
    /// </summary>
    internal bool IsHudVisible;

    /// <summary>
    /// SetStage(0) runs before any early return, so the recorded value is cleared whenever the
    /// meter is skipped. It is set to the panel's bottom edge only once the panel has been laid
    /// out.
    /// </summary>
    private void DrawSlotMeter()
    {
        SetStage(0);
        if (!HasActiveLayout() || !IsHudVisible || Mode != default)
        {
            return;
        }
        var pixel = textures.GetTexture01();
        var font = Font;
        if (pixel == null || font == null)
        {
            return;
        }
        // With the flag unlocked the meter is as wide as the larger of MaxRerolls and MaxLives,
        // otherwise at least 3. For example, MaxRerolls 2 and MaxLives 5 give 5 slots when
        // unlocked and 3 when not. In the locked case with 5 lives, all 3 slots draw filled.
        var slotCount = IsFlagUnlocked(default) ? Math.Max(MaxRerolls, MaxLives) : Math.Max(MaxRerolls, 3);
        var anchor = Bounds;
        // A Bounds with positive width anchors the meter 16px right of its left edge and 10px
        // below it. A zero-width Bounds falls back to the fixed point (34, 380).
        var left = anchor.Width > 0 ? anchor.X + 16 : 34;
        var top = anchor.Width > 0 ? anchor.Bottom + 10 : 380;
        var label = StringTable.LivesLabel();
        var labelSize = font.MeasureString(label) * 0.72f;
        var iconsLeft = left + (int)labelSize.X + 12;
        // Each icon is 24px wide with a 10px gap, so 34px per slot minus the trailing gap. For
        // example, a 60px label and 3 slots give 60+12+102-10 = 164, and the panel adds 10px of
        // padding per side for 184px.
        var width = (int)labelSize.X + 12 + (slotCount * 34) - 10;
        var panel = new Rectangle(left - 10, top - 6, width + 20, 36);
        SetStage(panel.Bottom);
        spriteBatch.Draw(pixel, panel, new Color(10, 16, 34) * 0.7f);
        spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), new Color(64, 132, 222) * 0.7f);
        // Centers the scaled label vertically within the 24px icon row.
        DrawOutlinedText(label, new Vector2(left, top + ((24f - labelSize.Y) / 2f)), 0.72f, new Color(255, 120, 110));
        for (var slot = 0; slot < slotCount; slot++)
        {
            var x = iconsLeft + (slot * 34);
            // Slots at or beyond MaxLives draw in the dark empty color and skip the highlight.
            var filled = slot < MaxLives;
            var color = filled ? new Color(230, 60, 60) : new Color(60, 30, 35);
            // Builds a 24-row diamond from 1px-high strips. The width grows 2px per row from 2 at
            // row 0 to 24 at rows 11 and 12, then shrinks back to 2 at row 23, with each strip
            // centered in the 24px cell.
            for (var row = 0; row < 24; row++)
            {
                var fromEdge = row < 12 ? row : 23 - row;
                var rowWidth = 2 + (fromEdge * 2);
                spriteBatch.Draw(pixel, new Rectangle(x + ((24 - rowWidth) / 2), top + row, rowWidth, 1), color);
            }

            if (!filled)
            {
                continue;
            }
            // Small 3x3 highlight in the upper-left part of filled icons only.
            spriteBatch.Draw(pixel, new Rectangle(x + 12 - 4, top + 8, 3, 3), Color.White * 0.8f);
        }
    }
    /// <summary>
    /// Draws only while a level is active and BannerTitle is non-empty.
    /// </summary>
    private void DrawBanner()
    {
        if (!HasActiveLayout() || !IsHudVisible || Mode != default)
        {
            return;
        }
        if (!IsLevelActive || string.IsNullOrEmpty(BannerTitle))
        {
            return;
        }
        var pixel = textures.GetTexture01();
        var font = Font;
        if (pixel == null || font == null)
        {
            return;
        }
        // A null subtitle falls back to the default string table text. An explicitly empty one
        // suppresses the second line, so its size stays zero and the box shrinks to the title
        // alone.
        var subtitle = BannerSubtitle ?? StringTable.BannerDefaultSubtitle();
        var titleSize = font.MeasureString(BannerTitle) * 1.05f;
        var subtitleSize = subtitle.Length > 0 ? font.MeasureString(subtitle) * 0.72f : Vector2.Zero;
        // The box is the wider of the two lines plus 56px and their combined height plus 20px. It
        // is centered horizontally at a fixed top of 72.
        var width = (int)Math.Max(titleSize.X, subtitleSize.X) + 56;
        var height = (int)(titleSize.Y + subtitleSize.Y) + 20;
        var left = (ScreenWidth - width) / 2;
        var top = 72;
        // pulse swings between 0.6 and 1.0 on a sine of elapsed seconds times 2.4, one cycle about
        // every 2.6 seconds. Only the top and bottom borders and the title tint pulse; the side
        // borders stay at 0.35.
        var pulse = 0.8f + (0.2f * MathF.Sin((float)GetElapsedTime().TotalSeconds * 2.4f));
        var color = BannerColor;
        spriteBatch.Draw(pixel, new Rectangle(left, top, width, height), new Color(8, 8, 16) * 0.72f);
        spriteBatch.Draw(pixel, new Rectangle(left, top, width, 2), color * (0.9f * pulse));
        spriteBatch.Draw(pixel, new Rectangle(left, top + height - 2, width, 2), color * (0.9f * pulse));
        spriteBatch.Draw(pixel, new Rectangle(left, top, 2, height), color * 0.35f);
        spriteBatch.Draw(pixel, new Rectangle(left + width - 2, top, 2, height), color * 0.35f);
        // The title color moves toward white by up to 25%, following the pulse.
        DrawOutlinedText(BannerTitle, new Vector2((ScreenWidth - titleSize.X) / 2f, top + 8), 1.05f, Color.Lerp(color, Color.White, 0.25f * pulse));
        if (subtitle.Length > 0)
        {
            DrawOutlinedText(subtitle, new Vector2((ScreenWidth - subtitleSize.X) / 2f, top + 8 + titleSize.Y + 2f), 0.72f, Color.White * 0.92f);
        }
    }

    /// <summary>
    /// Draws a black copy offset by one pixel down and right first, then the colored text over it.
    /// This order keeps the shadow behind the text.
    /// </summary>
    private void DrawOutlinedText(string text, Vector2 position, float scale, Color color)
    {
        spriteBatch.DrawString(Font, text, position + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(Font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    /// <summary>
    /// Needs an item with tags and a Board. Unknown tags only post a message and leave Held
    /// unchanged.
    /// </summary>
    internal void UseItem(global::Items.ItemDefinition item)
    {
        if (item == null || !item.HasTags || Board == null)
        {
            return;
        }
        var entry = LootTable.FindEntry(item.Tags);
        if (entry == null)
        {
            // Each Messages.Add in this file is paired with MessageTimes.Add(0f), which keeps the
            // two lists index-aligned.
            Messages.Add(StringTable.UnknownItemPrefix() + item.Tags);
            MessageTimes.Add(0f);
            return;
        }
        Held = item;
        Board.ShowStat(entry.ItemType);
        Messages.Add(StringTable.ItemOpenedPrefix() + entry.ItemName + StringTable.ItemOpenedSuffix());
        MessageTimes.Add(0f);
    }

    /// <summary>
    /// Grants 10 XP per SelectedIndex step and shows it as floating text. For example,
    /// SelectedIndex 3 gives 30 XP. The title reads the level after the XP has been added.
    /// </summary>
    private void DrawGoldBonus()
    {
        if (SelectedIndex <= 0 || player == null || player.IsDead2())
        {
            return;
        }
        var bonus = 10 * SelectedIndex;
        player.GainXp(bonus);
        var title = $"{StringTable.LevelBonusPrefix()}{player.GetLevel()}{StringTable.LevelBonusSuffix()}";
        var text = $"{StringTable.PlusPrefix()}{bonus}{StringTable.XpSuffix()}";
        FloatingTextManager.Show(title, text, player.Position + new Vector2(40f, -150f), new Color(255, 215, 90), false, false, null, false, false, 1f, false, 0f);
    }

    /// <summary>
    /// Returns true when this hit counts as the kill.
    /// </summary>
    public bool ApplyEntityEffect(Enemy enemy, long amount)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return false;
        }
        // Offline or hosting: apply the hit directly.
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            // On the host or offline, the hit lands immediately and the result is read from the
            // enemy's state after TakeHit.
            var wasAlive = enemy.IsAlive();
            enemy.TakeHit(amount, EvvaBex.ElementType.None, null, false, null, 1f, false, null, false);
            return wasAlive && !enemy.IsAlive();
        }

        // Online: send the hit to the host and predict the kill locally.
        var isFirstDeath = !enemy.isAirborne && enemy.Health - amount <= 0L;
        if (isFirstDeath)
        {
            enemy.isAirborne = true;
        }

        ActiveDialog.SendItemDrop(enemy.Id, amount);
        return isFirstDeath;
    }

    /// <summary>Clamps a double into long range (0 for values ≤ 0).</summary>
    internal static long ToTicks(double value)
    {
        if (value <= 0d)
        {
            return 0L;
        }
        // 9.2e18 sits just under long.MaxValue (about 9.22e18), so the cast never sees an
        // out-of-range value. For example, 1.5e19 gives long.MaxValue, and 12.7 truncates to 12.
        return value >= 9.2e18 ? long.MaxValue : (long)value;
    }

    public bool CanAct()
    {
        // All three conditions must hold; a loading screen blocks actions even inside an active
        // level.
        return IsPendingStart && IsLevelActive && !IsLoading;
    }

    /// <summary>
    /// Same routing as the other effect methods: no ActiveDialog or hosting applies the effect
    /// locally, and a client sends SendEntityImpulse with a numeric code. In this file the codes
    /// are 0 chill, 1 burn, 2 poison, 3 isAmplified mark, 4 ExtendEvade, 5 isDoubled mark, 6
    /// knockback, 7 nudge and 8 stacks.
    /// </summary>
    public void ApplyKnockback(Enemy enemy, float amount, float duration)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.ApplyChill(amount, duration);
            return;
        }

        ActiveDialog.SendEntityImpulse(enemy.Id, 0, amount, duration, 0L);
    }

    public void ApplyDamage(Enemy enemy, float duration, long amount)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.ApplyBurn(duration, amount, player, int.MinValue);
            return;
        }

        // On a client, duration goes in the first float slot and amount in the long slot, matching
        // ApplyBurn's arguments on the host.
        ActiveDialog.SendEntityImpulse(enemy.Id, 1, duration, 0f, amount);
    }

    public void ApplyStatus(Enemy enemy, float duration, long amount)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.ApplyPoison(duration, amount);
            return;
        }

        ActiveDialog.SendEntityImpulse(enemy.Id, 2, duration, 0f, amount);
    }

    /// <summary>
    /// The flag is set locally in every mode before sending, so repeated calls return early at the
    /// guard. Only clients send code 3; the host and offline play just set the flag.
    /// </summary>
    public void MarkStunned(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive() || enemy.isAmplified)
        {
            return;
        }

        enemy.isAmplified = true;
        if (ActiveDialog != null && !ActiveDialog.IsHost)
        {
            ActiveDialog.SendEntityImpulse(enemy.Id, 3, 0f, 0f, 0L);
        }
    }

    /// <summary>
    /// Same once-only pattern as MarkStunned, using isDoubled and code 5.
    /// </summary>
    public void MarkBurning(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive() || enemy.isDoubled)
        {
            return;
        }

        enemy.isDoubled = true;
        if (ActiveDialog != null && !ActiveDialog.IsHost)
        {
            ActiveDialog.SendEntityImpulse(enemy.Id, 5, 0f, 0f, 0L);
        }
    }

    public void MoveActorTo(Enemy enemy, Vector2 direction, float strength)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.ApplyKnockback(direction, strength);
            return;
        }

        // strength travels as a long scaled by 1000, keeping three decimal places; for example,
        // 2.5 becomes 2500.
        ActiveDialog.SendEntityImpulse(enemy.Id, 6, direction.X, direction.Y, (long)(strength * 1000f));
    }

    public void SetActorVelocity(Enemy enemy, Vector2 offset)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }

        // Scaling by BiomeData.Range happens before the branch, so the host nudges by the scaled
        // offset and a client sends the already-scaled value.
        offset *= BiomeData.Range;
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.Nudge(offset);
            return;
        }

        ActiveDialog.SendEntityImpulse(enemy.Id, 7, offset.X, offset.Y, 0L);
    }

    public void RestoreActorHealth(Enemy enemy, int stacks)
    {
        // Zero or negative stacks are ignored in both the local and the networked path.
        if (enemy == null || !enemy.IsAlive() || stacks <= 0)
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.AddStacks(stacks);
            return;
        }

        ActiveDialog.SendEntityImpulse(enemy.Id, 8, 0f, 0f, stacks);
    }

    public void SetActorSpeed(Enemy enemy, float duration)
    {
        if (enemy == null || !enemy.IsAlive())
        {
            return;
        }
        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            enemy.ExtendEvade(duration);
            return;
        }

        ActiveDialog.SendEntityImpulse(enemy.Id, 4, duration, 0f, 0L);
    }

    /// <summary>
    /// Returns true when damage was applied or sent, and false for missing or healthless buildings
    /// or a locked action.
    /// </summary>
    public bool TryApplyTargetEffect(Building building, long amount)
    {
        if (building == null || !building.HasHealth())
        {
            return false;
        }

        // Auto-team buildings can only be hit while CanAct holds. The lock warning is rate-limited
        // by warningCooldown: one message, then silence for 4 seconds while UpdateWorld counts the
        // cooldown down.
        if (AutoBuilder.IsAutoTeam(building.Group) && !CanAct())
        {
            if (warningCooldown <= 0f)
            {
                Messages.Add(StringTable.ActionLockedMessage());
                MessageTimes.Add(0f);
                warningCooldown = 4f;
            }

            return false;
        }

        if (AutoBuilder.IsAutoTeam(building.Group))
        {
            ResetMenuAlpha();
        }

        if (AutoBuilder.IsAutoTeam(building.Group) && player != null && !player.IsDead2())
        {
            // Without a Grid a 300-unit tile is assumed. The burst is scheduled using the distance
            // from the tile's center, not its corner, to the player.
            var tileSize = Grid?.GetTileSize() ?? 300;
            var center = building.Position + new Vector2(tileSize / 2f, tileSize / 2f);
            building.ScheduleBurst(Vector2.Distance(center, player.Position));
        }

        if (ActiveDialog == null || ActiveDialog.IsHost)
        {
            building.TakeDamage(amount, null);
        }
        else
        {
            ActiveDialog.SendObjectHit(building.TilePoint(), amount);
        }

        return true;
    }

    public void TrackKill(Enemy enemy)
    {
        if (enemy == null)
        {
            return;
        }

        // Scoring needs CanSpawnEnemies and a grounded enemy. A kill in the player's own team lane
        // raises RivalScore, any other valid lane raises PlayerScore, and a negative lane index
        // scores nothing.
        if (CanSpawnEnemies() && !enemy.IsAirborne)
        {
            var team = ToTileIndex(enemy.Lane);
            if (team >= 0)
            {
                if (team == GetPlayerTeam())
                {
                    RivalScore++;
                }
                else
                {
                    PlayerScore++;
                }
            }
        }

        if (enemy.IsAirborne)
        {
            return;
        }
        // Airborne kills never give XP. Grounded kills give 1 XP only if the live player is within
        // 1000 units.
        if (player != null && !player.IsDead2() && Vector2.Distance(player.Position, enemy.Position) <= 1000f)
        {
            player.GainXp(1);
        }
    }

    /// <summary>
    /// Only agents whose Id equals the building's Group react, each knocked back using the
    /// building's anchor point.
    /// </summary>
    public void NotifyCompanions(Building building)
    {
        foreach (var agent in Agents)
        {
            if (agent.Id == building.Group)
            {
                agent.Knockback(building.GetAnchorPoint());
            }
        }
    }

    /// <summary>
    /// Requires GetLevel2 of at least 50 and 5000 gold, and trades that gold for 2 skill points.
    /// LocalPlayer must be non-null, because the null-forgiving operator performs no check.
    /// </summary>
    public bool TryBuyUpgrade()
    {
        if (player == null || player.GetLevel2() < 50)
        {
            return false;
        }
        if (LocalPlayer!.Gold < 5000)
        {
            Messages.Add(StringTable.NotEnoughGoldMessage());
            MessageTimes.Add(0f);
            return false;
        }
        LocalPlayer.Gold -= 5000;
        player.AddSkillPoints(2);
        Messages.Add(StringTable.SkillPointsPurchasedMessage());
        MessageTimes.Add(0f);
        return true;
    }

    /// <summary>
    /// Enabling needs a live player; disabling always goes through. Both directions clear
    /// pendingTarget.
    /// </summary>
    public void SetAimMode(bool enabled)
    {
        if (enabled)
        {
            if (player == null || player.IsDead2())
            {
                return;
            }
        }

        SetIsFading(enabled);
        pendingTarget = null;
        if (enabled)
        {
            // Entering aim mode drops any pending entity, dismisses Actions, clears the board
            // selection without the flag and centers the camera on the player.
            SetPendingEntity(null);
            Actions?.Dismiss();
            Board!.ClearSelection(false);
            Camera2.MoveTo(player.Position);
        }
        else
        {
            if (player != null && !player.IsDead2())
            {
                // Leaving aim mode pins the player's Anchor at its current position. Outside an
                // active layout the camera goes back to following LocalPlayer.
                player.Anchor = player.Position;
            }

            if (LocalPlayer != null && !HasActiveLayout())
            {
                Camera2.Follow(LocalPlayer);
            }
        }
    }

    /// <summary>
    /// Update order matters: remote heroes, agents and pending heroes tick first, then timers and
    /// effect systems, and the local player comes last so it sees this frame's world.
    /// </summary>
    private void UpdateWorld(GameTime gameTime)
    {
        if (ActiveDialog != null)
        {
            foreach (var actor in ActiveDialog.GetHeroesById().Values)
            {
                actor.Update(gameTime);
            }
        }

        foreach (var agent in Agents)
        {
            agent.Update(gameTime, Grid);
        }

        if (ActiveDialog != null)
        {
            foreach (var pending in ActiveDialog.GetPendingHeroes().Values)
            {
                pending.Update(gameTime);
            }

            if (ActiveDialog.IsHost && Agents.Count > 0)
            {
                // The host broadcasts every agent's stats about every 0.1 seconds. The timer
                // resets to zero instead of subtracting, so leftover time is dropped and the
                // interval rounds up to whole frames.
                rosterTimer += gameTime.ElapsedGameTime.TotalSeconds;
                if (rosterTimer >= 0.1)
                {
                    rosterTimer = 0d;
                    foreach (var agent in Agents)
                    {
                        ActiveDialog.SendHeroStats(agent);
                    }
                }
            }
        }

        // Notification rate-limit clock.
        if (warningCooldown > 0f)
        {
            warningCooldown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        if (GetMenuAlpha() > 0f)
        {
            // Menu alpha fades at 1 per second until it is no longer positive.
            SetMenuAlpha(GetMenuAlpha() - (float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        UpdateCombatRound((float)gameTime.ElapsedGameTime.TotalSeconds);
        UpdateHeroAura((float)gameTime.ElapsedGameTime.TotalSeconds);
        if (HasActiveLayout() && !IsDialogOpen())
        {
            AmbientEffects.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        // These systems run only while a layout is active.
        if (HasActiveLayout())
        {
            if (glowTimer > 0f)
            {
                glowTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                // While glowTimer runs, each frame has a 35% chance to spawn one glow particle at
                // a random angle, 200 to 1100 units from the player.
                if (player != null && random.NextDouble() < 0.35)
                {
                    var angle = (float)(random.NextDouble() * MathHelper.TwoPi);
                    var distance = 200f + (float)random.NextDouble() * 900f;
                    GetParticleSystem()?.SpawnGlowingExplosionParticles(player.Position + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * distance, 1, new Color(120, 230, 255), 0.5f);
                }
            }

            SpawnEnemyWave((float)gameTime.ElapsedGameTime.TotalSeconds);
            UpdateBombardment((float)gameTime.ElapsedGameTime.TotalSeconds);
            UpdateDetonators((float)gameTime.ElapsedGameTime.TotalSeconds);
            ShockwaveEffect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            ChainLightning.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            BonusHud.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            // Bolts, orbs and spells are frozen while a heal is pending. Boss, orbitals, banner
            // and countdown keep advancing.
            if (!HasPendingHeal())
            {
                BoltEffects.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                OrbEffects.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                SpellEffects.UpdateSpells((float)gameTime.ElapsedGameTime.TotalSeconds);
            }

            BossController.UpdateBoss((float)gameTime.ElapsedGameTime.TotalSeconds);
            OrbitalEffects.UpdateOrbitals((float)gameTime.ElapsedGameTime.TotalSeconds);
            AdvanceBanner((float)gameTime.ElapsedGameTime.TotalSeconds);
            UpdateCountdown((float)gameTime.ElapsedGameTime.TotalSeconds);
        }

        if (player == null)
        {
            return;
        }

        // Once invulnerable, the player is moved to FallbackScreen and nulled before
        // SetAimMode(false). That skips its re-anchoring branch, and the early return skips
        // player.Update for this frame.
        if (player.IsInvulnerable())
        {
            FallbackScreen = player;
            player = null;
            if (GetIsFading())
            {
                SetAimMode(false);
            }
            ActiveDialog?.NotifyHeroDied(LocalPlayer!.Level);
            return;
        }

        // Outside a layout, a caster that is missing, has no health or is no longer in
        // BuildingsByCell posts a target-lost message and calls PickRandomText.
        if (!HasActiveLayout() && !player.IsDead2() && !player.IsLeaping)
        {
            if (player.GetCaster() == null || !player.GetCaster().HasHealth() || !BuildingsByCell.ContainsValue(player.GetCaster()))
            {
                Messages.Add(StringTable.TargetLostMessage());
                MessageTimes.Add(0f);
                player.PickRandomText();
            }
        }

        if (GetIsFading() && player.IsDead2())
        {
            SetAimMode(false);
        }

        player.Update(gameTime, Grid, Animations);
        // Inside a layout, LocalPlayer mirrors the player's position after the update, which
        // applies only while the player is alive.
        if (HasActiveLayout() && LocalPlayer != null && !player.IsDead2())
        {
            LocalPlayer.Position = player.Position;
        }

        if (GetIsFading() && !player.IsDead2())
        {
            // Same screen-to-world chain as HandleHotkeys: scaled mouse, then camera, then the
            // isometric grid when enabled.
            var mouse = ScaledMouse.GetScaledState();
            var world = Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
            var target = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(world.X, world.Y) : world;
            player.PreviewMove(target);
        }

        if (ActiveDialog != null)
        {
            syncTimer += gameTime.ElapsedGameTime.TotalSeconds;
            // Hero state is sent every 0.05 seconds. The inventory is sent once per raised
            // GetIsActive flag, which is cleared before sending.
            if (syncTimer >= 0.05)
            {
                syncTimer = 0d;
                ActiveDialog.SendHeroState(LocalPlayer!.Level, player);
            }

            if (player.GetIsActive())
            {
                player.SetIsActive(false);
                ActiveDialog.SendInventory(LocalPlayer!.Level, player);
            }
        }
    }

    /// <summary>
    /// Fires one bolt at the player each time the JumpHeight countdown runs out, only during the
    /// tutorial, while CanAct holds and with a live player.
    /// </summary>
    private void SpawnEnemyWave(float elapsed)
    {
        if (!IsTutorialActive || !CanAct() || player == null || player.IsDead2())
        {
            return;
        }

        var view = Grid.GetViewBounds2();
        // A zero-width view returns before the clamps below could get a left bound greater than
        // the right.
        if (view.Width <= 0)
        {
            return;
        }

        JumpHeight -= elapsed;
        if (JumpHeight > 0f)
        {
            return;
        }
        // The interval is 1.1 - 0.015 × stage, clamped to [0.55, 1.1]. For example, stage 0 gives
        // 1.1 s and stage 20 gives 0.8 s; from stage 37 on it stays at 0.55 s.
        JumpHeight = MathHelper.Clamp(1.1f - (stage * 0.015f), 0.55f, 1.1f);
        // x lands within 1400 units either side of the player, kept 150 units inside the view. The
        // origin is 60 units inside the top or bottom edge, chosen with even odds.
        var x = MathHelper.Clamp(player.Position.X + (float)(random.NextDouble() * 2d - 1d) * 1400f, view.Left + 150f, view.Right - 150f);
        var fromTop = random.Next(2) == 0;
        var origin = new Vector2(x, fromTop ? view.Top + 60f : view.Bottom - 60f);
        var direction = player.Position - origin;
        // Picks one of the first six BoltKind values; the speed falls between 520 and 700.
        var kind = (BoltEffects.BoltKind)(byte)random.Next(6);
        BoltEffects.FireBolt(origin, direction, 520f + (float)random.NextDouble() * 180f, kind, Reward, 4f, 22f, 0, 0, 0f, 0f, false);
    }

    internal void SpawnBonusItem()
    {
        // The stage passed in is at least 1. A result that isn't an ItemDefinition makes the cast
        // yield null, and nothing is granted.
        var item = ItemFactory.CreateCursedItem(Math.Max(1, stage)) as global::Items.ItemDefinition;
        if (item == null)
        {
            return;
        }

        LootPicker.TakeItem(item);
        Messages.Add(StringTable.BonusItemMessage());
        MessageTimes.Add(0f);
        // The message is always posted; particles and floating text need a player.
        if (player != null)
        {
            GetParticleSystem()?.SpawnGlowingSpiralParticles(player.Position, 20, Color.DarkOrchid, 1.5f);
            var title = $"{StringTable.BonusItemTitlePrefix()}{stage}";
            FloatingTextManager.Show(title, StringTable.BonusItemSubtitle(), player.Position + new Vector2(0f, -200f), Color.DarkOrchid, false, false, null, false, false, 1.8f, false, 0f);
        }
    }

    private void SpawnShockwave(long health, int attack, long reward)
    {
        var texture = random.Next(4) switch
        {
            0 => textures.GetTexture59(),
            1 => textures.GetSprite21(),
            2 => textures.GetSprite22(),
            _ => textures.GetSprite23(),
        };
        // Health is scaled 25 times and the reward doubled, both capped by ToTicks. Attack rises
        // 5% and is rounded. For example, health 1000 becomes 25000 and attack 40 becomes 42.
        var scaledHealth = ToTicks(health * 25d);
        var scaledReward = ToTicks(reward * 2d);
        var enemy = ActiveLevel.SpawnBoss(texture, 8, 128, 128, true, scaledHealth, (int)Math.Round(attack * 1.05), scaledReward, 0L);
        if (enemy == null)
        {
            return;
        }

        var position = enemy.Position;
        GetParticleSystem()?.SpawnShockwaveRing(position, 480f, new Color(255, 110, 70), 0.7f, 10f);
        GetParticleSystem()?.SpawnGlowingUpwardParticles(position, 18, new Color(255, 110, 70), 1.6f);
        var title = $"{StringTable.ShockwaveTitlePrefix()}{position.X}{StringTable.CoordinateSeparator()}{position.Y}";
        FloatingTextManager.Show(title, StringTable.ShockwaveSubtitle(), position + new Vector2(0f, -220f), new Color(255, 140, 80), false, false, null, false, false, 2f, false, 0f);
    }

    private void SpawnPulse(long health, int attack, long reward)
    {
        if (player == null)
        {
            return;
        }

        // Unlike SpawnShockwave, stats pass through unscaled. The spawned enemy is then slowed by
        // the player's class portrait id and attached to ChainLightning.
        var enemy = ActiveLevel.SpawnBoss(textures.GetTexture56(), 8, 128, 128, false, health, attack, reward, 0L);
        if (enemy == null)
        {
            return;
        }

        enemy.Slow(Caster.GetPortraitId(player.GetHeroClass()));
        ChainLightning.Attach(enemy);
        var position = enemy.Position;
        GetParticleSystem()?.SpawnShockwaveRing(position, 420f, Caster.AuraTint, 0.6f, 10f);
        GetParticleSystem()?.SpawnGlowingSpiralParticles(position, 16, Caster.AuraTint, 1.4f);
        var title = $"{StringTable.PulseTitlePrefix()}{enemy.Position.X}";
        FloatingTextManager.Show(title, StringTable.PulseSubtitle(), position + new Vector2(0f, -200f), Caster.AuraTint, false, false, null, false, false, 1.8f, false, 0f);
    }

    private void HandleTap(Vector2 worldPosition)
    {
        if (player == null || player.IsDead2())
        {
            return;
        }

        // A pending ability takes the tap as its target and is consumed; otherwise the tap becomes
        // a basic attack.
        if (pendingTarget != null)
        {
            player.CastSpell(pendingTarget, worldPosition, Grid);
            pendingTarget = null;
            return;
        }

        player.TryAttackAt(worldPosition);
    }

    /// <summary>
    /// Active only in aim mode. Comparing with previousKeyboard makes each press of keys 1 to 4
    /// fire once, however long it is held. The loop expects AbilityKeys to hold at least four
    /// entries.
    /// </summary>
    private void HandleHotkeys(KeyboardState keyboard)
    {
        if (!GetIsFading() || player == null || player.IsDead2())
        {
            return;
        }

        var keys = new[] { Keys.D1, Keys.D2, Keys.D3, Keys.D4 };
        for (var slot = 0; slot < 4 && slot < keys.Length; slot++)
        {
            var abilityName = player.AbilityKeys[slot];
            if (abilityName != null && keyboard.IsKeyDown(keys[slot]) && previousKeyboard.IsKeyUp(keys[slot]))
            {
                var ability = UpgradeCatalog.FindByName(abilityName);
                if (ability != null)
                {
                    var mouse = ScaledMouse.GetScaledState();
                    var world = Camera2.ScreenToWorld(new Vector2(mouse.X, mouse.Y));
                    var target = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(world.X, world.Y) : world;
                    UseAbility(ability, target);
                }
            }
        }
    }

    /// <summary>
    /// The cast is skipped if the ability isn't on the hotbar or GetTraitMultiplier is positive.
    /// </summary>
    private void UseAbility(Upgrade ability, Vector2? target = default)
    {
        if (player == null || ability == null)
        {
            return;
        }

        if (!player.IsInHotbar(ability.Name))
        {
            return;
        }

        if (player.GetTraitMultiplier(ability.Name) > 0f)
        {
            return;
        }

        switch (ability.Profile)
        {
            // These categories always cast at the player's own position and ignore target.
            case Category.Heal:
            case Category.Shield:
            case Category.Nova:
            case Category.Aura:
            case Category.Haste:
            case Category.Ward:
            case Category.Rally:
            case Category.Cleanse:
            case Category.Barrier:
            case Category.Rage:
                player.CastSpell(ability, player.Position, Grid);
                pendingTarget = null;
                return;
            default:
                if (target.HasValue)
                {
                    player.CastSpell(ability, target.Value, Grid);
                    pendingTarget = null;
                    return;
                }

                // Without a target, the call toggles selection: the same ability again cancels it,
                // and a different one replaces it. HandleTap later consumes the selection.
                pendingTarget = ReferenceEquals(pendingTarget, ability) ? null : ability;
                return;
        }
    }

    /// <summary>
    /// Hidden states reset abilityBarBounds to Empty, so the stored bounds never describe a button
    /// that wasn't drawn this frame.
    /// </summary>
    private void DrawAbilityButton()
    {
        if (player == null || player.IsDead2() || !IsHudVisible || isDialogPending || HasActiveLayout())
        {
            abilityBarBounds = Rectangle.Empty;
            return;
        }

        Rectangle button;
        // Preferred spot is 10px below CameraBounds. If that would pass 8px above the screen
        // bottom, the button moves to the left of the bounds, bottom-aligned. Without bounds it
        // sits 20px in from the bottom-right corner.
        if (CameraBounds != Rectangle.Empty)
        {
            button = new Rectangle(CameraBounds.X, CameraBounds.Bottom + 10, 240, 52);
            if (button.Bottom > ScreenHeight - 8)
            {
                button = new Rectangle(CameraBounds.X - 240 - 12, CameraBounds.Bottom - 52, 240, 52);
            }
        }
        else
        {
            button = new Rectangle(ScreenWidth - 240 - 20, ScreenHeight - 52 - 20, 240, 52);
        }

        abilityBarBounds = button;
        var hovered = button.Contains(ScaledMouse.GetScaledState().Position);
        var accent = new Color(64, 132, 222);
        var highlight = new Color(120, 205, 255);
        var background = new Color(11, 16, 30);
        if (GetIsFading())
        {
            // In aim mode the halo pulses between 0.12 and 0.32 alpha; otherwise a thinner halo
            // brightens only on hover.
            var glow = 0.22f + (0.1f * (float)Math.Sin(GetElapsedTime().TotalSeconds * 4d));
            var halo = button;
            halo.Inflate(5, 5);
            spriteBatch.Draw(textures.GetTexture01(), halo, highlight * glow);
        }
        else
        {
            var halo = button;
            halo.Inflate(3, 3);
            spriteBatch.Draw(textures.GetTexture01(), halo, accent * (hovered ? 0.3f : 0.15f));
        }

        spriteBatch.Draw(textures.GetTexture01(), button, background * 0.95f);
        var border = GetIsFading() ? highlight : accent;
        var thickness = hovered || GetIsFading() ? 2 : 1;
        spriteBatch.Draw(textures.GetTexture01(), new Rectangle(button.X, button.Y, button.Width, thickness), border);
        spriteBatch.Draw(textures.GetTexture01(), new Rectangle(button.X, button.Bottom - thickness, button.Width, thickness), border);
        spriteBatch.Draw(textures.GetTexture01(), new Rectangle(button.X, button.Y, thickness, button.Height), border);
        spriteBatch.Draw(textures.GetTexture01(), new Rectangle(button.Right - thickness, button.Y, thickness, button.Height), border);
        spriteBatch.Draw(textures.GetTexture01(), new Rectangle(button.X, button.Y, button.Width, 3), Color.White * 0.05f);
        var label = GetIsFading() ? StringTable.ActiveButtonLabel() : StringTable.IdleButtonLabel();
        // The cached sizes are picked by the same aim flag as the label text and refreshed by
        // MeasureLabels just before use.
        MeasureLabels();
        var labelSize = GetIsFading() ? HintSize : TimerLabelSize;
        var labelPosition = new Vector2(button.X + ((button.Width - labelSize.X) / 2f), button.Y + ((button.Height - labelSize.Y) / 2f));
        spriteBatch.DrawString(Font, label, labelPosition + Vector2.One, Color.Black * 0.6f);
        spriteBatch.DrawString(Font, label, labelPosition, hovered ? Color.White : highlight);
    }

    /// <summary>
    /// Prebuilds the strings "0" through "255".
    /// </summary>
    private static string[] BuildNumberStrings()
    {
        var numbers = new string[256];
        for (var i = 0; i < numbers.Length; i++)
        {
            numbers[i] = i.ToString();
        }
        return numbers;
    }

    private static string NumberToString(int value)
    {
        // The uint cast turns negatives into huge values, so one comparison rejects both negative
        // and too-large indexes. For example, -1 becomes 4294967295 and falls back to ToString.
        if ((uint)value >= (uint)labelNames.Length)
        {
            return value.ToString();
        }
        return labelNames[value];
    }
}
